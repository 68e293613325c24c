/*
 * Holds layout and style values for one table cell as plain public fields, plus nested holders for
 * each side's border colour and border style.
 */
using static RallaLix.Engine.Html.Doc.Style;
using BoxWidths = RallaLix.Engine.Html.Doc.Util.BoxWidths;

namespace RallaLix.Engine.Rtf
{
    /// <summary>
    /// Compilation of information about the <TD> element.
    /// </summary>
    public class TableCellDescription
    {
        public int edge;
        public int width;
        public int height;
        /// <summary>
        /// Box widths start at zero on all four sides, so a side that is never set adds nothing.
        /// </summary>
        public BoxWidths margins = new BoxWidths(0, 0, 0, 0);
        public BoxWidths borders = new BoxWidths(0, 0, 0, 0);
        public BoxWidths paddings = new BoxWidths(0, 0, 0, 0);
        public string? valign;
        public TextAlign? halign;
        public TextAlign? tableHalign;
        public bool colspanned;
        public bool rowspanned;
        public bool rowspannedFirst;
        public Html.Doc.Color? bgcolor;
        /// <summary>
        /// Unlike borderstyles, which starts as an empty Styles with null sides, bordercolors stays
        /// null until assigned.
        /// </summary>
        public Colors? bordercolors;
        public Styles? borderstyles = new Styles();
        public int colspan;
        public int rowspan;
        public bool inline;
        /// <summary>
        /// -1 is the starting outline level.
        /// </summary>
        public int outlineLevel = -1;
        public bool verticalWritingMode;
        public bool lastParInBlock;
        public bool markupMode;
        public float lineHeight;

        public class Colors
        {
            public Html.Doc.Color? top;
            public Html.Doc.Color? left;
            public Html.Doc.Color? bottom;
            public Html.Doc.Color? right;
        }

        public class Styles
        {
            public string? top;
            public string? left;
            public string? bottom;
            public string? right;
        }
    }
}
