using HtmlTextNode = RallaLix.Engine.Html.Engine.Dom.TextNode;

namespace RallaLix.Engine.Dom
{
    public class Text : Node
    {
        public Text(HtmlTextNode node) : base(node) { }

        /// <summary>
        /// The cast assumes the wrapped node is a text node; any other node type throws
        /// InvalidCastException.
        /// </summary>
        public virtual string GetData() => ((HtmlTextNode)node).GetData();

        public virtual void SetData(string data) => ((HtmlTextNode)node).SetData(data);

        public virtual bool IsWhitespace() => ((HtmlTextNode)node).IsBlank();
    }
}
