/*
 * A branch element for options, built with no display value. GetType returns the raw attribute,
 * which may be null, and IsSelected is true whenever one style attribute is present at all,
 * whatever its value.
 */
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Parser;
using baa;

namespace RallaLix.Engine.Html.Doc.Elements
{
    public class OptionElement : BranchElement
    {
        public OptionElement(BranchElement parent, Style props,
                             HtmlTag tag, Document document)
            : base(parent, props, tag, null, document)
        {
        }

        public virtual CSSValue GetType()
        {
            return style.GetAttribute(bgq.aal());
        }

        public virtual bool IsSelected()
        {
            return style.GetAttribute(bgq.apr()) != null;
        }
    }
}
