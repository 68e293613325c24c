/*
 * Wraps a parsed comment node so its data can be read and replaced, and maps the inherited
 * text-content accessors onto that same data.
 */
using RallaLix.Engine.Html.Engine.Dom;

namespace RallaLix.Engine.Dom
{
    public class Comment : Node
    {
        public Comment(CommentNode node) : base(node) { }

        public virtual string GetData() => ((CommentNode)node).GetData();

        public virtual void SetData(string data) => ((CommentNode)node).SetData(data);

        public override string GetTextContent() => GetData();

        public override void SetTextContent(string text) => SetData(text);
    }
}
