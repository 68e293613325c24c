/*
 * A branch element whose constructor fixes the display to inline, so callers pass no display
 * value.
 */
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Parser;

namespace RallaLix.Engine.Html.Doc.Elements
{
    public class InlineElement : BranchElement
    {
        public InlineElement(BranchElement parent, Style props,
                             HtmlTag tag, Document document)
            : base(parent, props, tag, CSSName.INLINE, document)
        {
        }
    }
}
