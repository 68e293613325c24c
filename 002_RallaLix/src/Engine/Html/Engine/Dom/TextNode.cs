/*
 * Holds character data that can grow cheaply. Append calls write to a lazily created
 * StringBuilder, and GetData folds that buffer back into the string and drops it. Length reads
 * whichever form is current without folding.
 */
using RallaLix.Java.Lang;
using JavaString = RallaLix.Java.Lang.JString;
using Tokens = baa.bgq;
namespace RallaLix.Engine.Html.Engine.Dom
{
	public class TextNode : Node
	{
		private string data;

		private StringBuilder buffer;

		public TextNode(string data)
		{
			// Null input is stored as Tokens.M(), so data is never null.
			this.data = data == null ? Tokens.M() : data;
		}


		/// <summary>
		/// Being a leaf makes Node's constructor give this node the shared empty child list.
		/// </summary>
		protected internal override bool IsLeaf()
		{
			return true;
		}
		public virtual string GetData()
		{
			if (this.buffer != null)
			{
				this.data = this.buffer.ToString();
				this.buffer = null;
			}
			return this.data;
		}

		public virtual void SetData(string s)
		{
			this.data = s == null ? Tokens.M() : s;
			// Discards any pending buffer so a later fold cannot overwrite the new value.
			this.buffer = null;
		}

		public virtual void Append(string s)
		{
			this.EnsureBuffer().Append(s);
		}

		public virtual void Append(char c)
		{
			this.EnsureBuffer().Append(c);
		}

		private StringBuilder EnsureBuffer()
		{
			if (this.buffer == null)
			{
				// Seeds the buffer with the current data plus 16 spare characters.
				this.buffer = new StringBuilder(JavaString.Length(this.data) + 16).Append
					(this.data);
			}
			return this.buffer;
		}

		public virtual int Length()
		{
			if (this.buffer == null)
			{
				return JavaString.Length(this.data);
			}
			return this.buffer.Length();
		}

		public virtual bool IsBlank()
		{
			// Folds any pending buffer first; empty text counts as blank.
			string text = this.GetData();
			for (int i = 0; i < JavaString.Length(text); i++)
			{
				char c = JavaString.CharAt(text, i);
				if (c != ' ' && c != '\t' && c != '\n' && c != '\r' && c != '\f')
				{
					return false;
				}
			}
			return true;
		}

		public override void CollectText(StringBuilder sb)
		{
			sb.Append(this.GetData());
		}

		protected internal override Node ShallowCopy()
		{
			// The copy starts from folded data and has no buffer of its own.
			return new TextNode(this.GetData());
		}

		public override string GetNodeName()
		{
			return Tokens.Bkp();
		}

		public override string ToString()
		{
			return Tokens.BkQ() + this.GetData() + Tokens.eQ();
		}
	}
}
