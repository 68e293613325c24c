/*
 * A text-area branch element, built with no display value. GetType returns the raw type attribute,
 * which may be null, and IsChecked is true whenever one style attribute is present at all,
 * whatever its value.
 */
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Parser;
using baa;

namespace RallaLix.Engine.Html.Doc.Elements
{
    public class TextareaElement : BranchElement
    {
        public TextareaElement(BranchElement parent, Style props,
                               HtmlTag tag, Document document)
            : base(parent, props, tag, null, document)
        {
        }

        public virtual CSSValue GetType()
        {
            return style.GetAttribute(bgq.aal());
        }

        public virtual bool IsChecked()
        {
            return style.GetAttribute(bgq.aHH()) != null;
        }
    }
}
