using RallaLix.Java.Lang;

namespace RallaLix.Dom
{
	/// <summary>
	/// Exposes an engine comment node; every access goes through A.A.bhb.
	/// </summary>
	public class Comment : Node
	{
		internal Comment(object node, global::A.A.bab aBridge) : base(node, aBridge)
		{
		}

		private Engine.Dom.Comment AsComment()
		{
			return (Engine.Dom.Comment)Delegate;
		}

		public string GetData()
		{
			return global::A.A.bhb(() => AsComment().GetData());
		}

		public void SetData(string data)
		{
			global::A.A.bhb(() => AsComment().SetData(data));
		}
	}
}
