using RallaLix.Engine.Utils;
using RallaLix.Java.Lang;

namespace RallaLix.Dom
{
	/// <summary>
	/// Exposes an engine comment node; every access goes through ABridge.
	/// </summary>
	public class Comment : Node
	{
		internal Comment(object node, ABridge aBridge) : base(node, aBridge)
		{
		}

		private Engine.Dom.Comment AsComment()
		{
			return (Engine.Dom.Comment)eyi;
		}

		public string GetData()
		{
			return ABridge.GetValue(() => AsComment().GetData());
		}

		public void SetData(string data)
		{
			ABridge.RunVoid(() => AsComment().SetData(data));
		}
	}
}
