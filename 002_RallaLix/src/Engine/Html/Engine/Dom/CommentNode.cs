/*
 * Holds the text of an HTML comment as a leaf node that adds nothing to collected text content;
 * SetData stores an empty string for null, and a copy keeps the same text.
 */
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Html.Engine.Dom
{
	public class CommentNode : Node
	{
		private string data;

		protected internal override bool IsLeaf()
		{
			return true;
		}

		public CommentNode(string data)
		{
			this.data = data;
		}

		public virtual string GetData()
		{
			return this.data;
		}

		public virtual void SetData(string data)
		{
			this.data = data == null ? "" : data;
		}

		protected internal override Node ShallowCopy()
		{
			return new CommentNode(this.data);
		}

		public override void CollectText(StringBuilder sb)
		{
		}

		public override string GetNodeName()
		{
			return "#comment";
		}
	}
}
