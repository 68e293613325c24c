/*
 * Adds nothing to InlineElement, so it differs from it only in its runtime type.
 */
using RallaLix.Engine.Html.Parser;

namespace RallaLix.Engine.Html.Doc.Elements
{
    public class InlineElementAppend : InlineElement
    {
        public InlineElementAppend(BranchElement parent, Style props,
                HtmlTag tag, Document document)
            : base(parent, props, tag, document)
        {
        }
    }
}
