/*
 * Renders a table caption as a block, adding a short dump form and a test for whether the caption
 * sits below the table.
 */
using System.Linq;
using RallaLix.Engine.Html.Doc.Css;
using RallaLix.Engine.Css;
using RallaLix.Engine.Html;
using RallaLix.Engine.Html.Doc;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Parser;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Doc.Render
{
    public sealed class TableCaptionRenderer : BlockRenderer
    {
        public TableCaptionRenderer(Element element) : base(element)
        {
        }

        /// <summary>
        /// Writes the tag, or "caption" when there is no element, between the start and end
        /// markers, whatever the mode.
        /// </summary>
        public override StringBuilder Dump(int mode, int indent)
        {
            var sb = new StringBuilder(GetIndent(indent)
                .ToString());
            sb.Append(HtmlConstants.ELSTART)
                .Append(element != null
                    ? element.GetTag()
                    : "caption");
            sb.Append(HtmlConstants.ELEND);
            return sb;
        }

        /// <summary>
        /// True only when the element's own caption-side is the very CSSName.BOTTOM object; an
        /// equal but distinct value gives false.
        /// </summary>
        public bool BelowTable()
        {
            return (object) element.Style().GetOwnAttribute(CssConstants.CAPTION_SIDE)
                   == (object) CSSName.BOTTOM;
        }
    }
}
