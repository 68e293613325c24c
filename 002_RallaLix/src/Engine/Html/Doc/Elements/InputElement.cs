/*
 * A form-input branch element, built with no display value, that reads its type and checked state
 * from style attributes. It builds border lengths in which a side whose border attribute holds
 * either of two keyword values gets zero width. The borders are computed on the first call and
 * cached in the inherited borders field.
 */
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Parser;
using RallaLix.Java.Lang;
using baa;
namespace RallaLix.Engine.Html.Doc.Elements
{
    public class InputElement : BranchElement
    {
        public InputElement(BranchElement parent, Style props, HtmlTag tag, Document document)
            : base(parent, props, tag, null, document)
        {
        }

        /// <summary>
        /// Falls back to the text value when the attribute is absent, so this never returns null.
        /// </summary>
        public virtual CSSValue GetType()
        {
            CSSValue type = style.GetAttribute(bgq.aal());
            if (type == null)
                type = CSSName.TEXT;
            return type;
        }

        public virtual bool IsChecked()
        {
            return style.GetAttribute(bgq.aHH()) != null;
        }

        public override BoxLengths GetBorders()
        {
            if (borders == null)
            {
                BoxLengths baseBorders = base.GetBorders();
                // Each side comes from the base borders unless HasZeroBorder matches that side, in
                // which case Length.DEFAULT_0 replaces it.
                borders = GetLengthFactory().Instance(HasZeroBorder(bgq.aJn()) ? Length.DEFAULT_0 : baseBorders.left,
                    HasZeroBorder(bgq.aJl()) ? Length.DEFAULT_0 : baseBorders.top,
                    HasZeroBorder(bgq.aJm()) ? Length.DEFAULT_0 : baseBorders.right,
                    HasZeroBorder(bgq.aJN()) ? Length.DEFAULT_0 : baseBorders.bottom);
            }
            return borders;
        }

        /// <summary>
        /// The first keyword is passed as the default, so a side with no attribute also counts as
        /// zero.
        /// </summary>
        private bool HasZeroBorder(string whichSide)
        {
            string border = style.GetAttributeValue(whichSide, bgq.jB());
            return JString.EqualsIgnoreCase(bgq.jB(), border) || JString.EqualsIgnoreCase(bgq.KM(), border);
        }
    }
}
