/*
 * A leaf element fixed to the BR tag that reports no borders and sets itself as owner of its style
 * on every Style call before returning it.
 */
namespace RallaLix.Engine.Html.Doc.Elements
{
    public sealed class LineBreakElement : LeafElement
    {
        public LineBreakElement(BranchElement parent, Style props, Document document)
            : base(parent, props, RallaLix.Engine.Html.Parser.HtmlConstants.BR, document)
        {
        }

        public override Style Style()
        {
            style.SetOwner(this);
            return style;
        }

        public override bool HasBorders()
        {
            return false;
        }
    }
}
