/*
 * An empty block element tied to the page-break tag that is created with no display value and adds
 * no behavior.
 */
using RallaLix.Engine.Html.Parser;

namespace RallaLix.Engine.Html.Doc.Elements
{
    public sealed class PageBreakElement : EmptyBlockElement
    {
        public PageBreakElement(BranchElement parent,
                                Style props, Document document)
            : base(parent, props, HtmlConstants.PAGE_BREAK, null, document)
        {
        }
    }
}
