using RallaLix.Engine.Html.Doc.Css;

namespace RallaLix.Engine.Html.Doc
{
    /// <summary>
    /// Property names and keyword values the style reads; property names are those of
    /// CssConstants.
    /// </summary>
    internal static class PropKeys
    {
        /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
        private static string[] slots;

        /// <summary>
        /// These keys are aliases of CssConstants, so changing a name there changes the key here
        /// too.
        /// </summary>
        public const string WIDTH_KEY = CssConstants.WIDTH;
        public const string MIN_WIDTH_KEY = CssConstants.MIN_WIDTH;
        public const string MAX_WIDTH_KEY = CssConstants.MAX_WIDTH;
        public const string HEIGHT_KEY = CssConstants.HEIGHT;
        public const string MIN_HEIGHT_KEY = CssConstants.MIN_HEIGHT;
        public const string MAX_HEIGHT_KEY = CssConstants.MAX_HEIGHT;
        public const string MARGIN_TOP_KEY = CssConstants.MARGIN_TOP;
        public const string MARGIN_RIGHT_KEY = CssConstants.MARGIN_RIGHT;
        public const string MARGIN_BOTTOM_KEY = CssConstants.MARGIN_BOTTOM;
        public const string MARGIN_LEFT_KEY = CssConstants.MARGIN_LEFT;
        public const string TOP_KEY = CssConstants.TOP;
        public const string RIGHT_KEY = CssConstants.RIGHT;
        public const string BOTTOM_KEY = CssConstants.BOTTOM;
        public const string LEFT_KEY = CssConstants.LEFT;
        public const string POSITION_KEY = CssConstants.POSITION;
        public const string DISPLAY_KEY = CssConstants.DISPLAY;
        public const string FLOAT_KEY = CssConstants.FLOAT;
        public const string OVERFLOW_KEY = CssConstants.OVERFLOW;
        public const string BOX_SIZING_KEY = CssConstants.BOX_SIZING;
        public const string DIRECTION_KEY = CssConstants.DIRECTION;
        public const string WRITING_MODE_KEY = CssConstants.WRITING_MODE;
        public const string FONT_SIZE_KEY = CssConstants.FONT_SIZE;
        public const string LINE_HEIGHT_KEY = CssConstants.LINE_HEIGHT;
        public const string TEXT_ALIGN_KEY = CssConstants.TEXT_ALIGN;
        public const string TEXT_TRANSFORM_KEY = CssConstants.TEXT_TRANSFORM;
        public const string WHITE_SPACE_KEY = CssConstants.WHITE_SPACE;
        public const string NOWRAP_KEY = CssConstants.NOWRAP;
        public const string TEXT_DECORATION_KEY = CssConstants.TEXT_DECORATION;
        public const string TEXT_DECORATION_UNDERLINE_KEY = CssConstants.TEXT_DECORATION_U;
        public const string TEXT_DECORATION_OVERLINE_KEY = CssConstants.TEXT_DECORATION_O;
        public const string TEXT_DECORATION_LINE_THROUGH_KEY = CssConstants.TEXT_DECORATION_S;
        public const string FLEX_BASIS_KEY = CssConstants.FLEX_BASIS;
        public const string FLEX_DIRECTION_KEY = CssConstants.FLEX_DIRECTION;
        public const string FLEX_GROW_KEY = CssConstants.FLEX_GROW;
        public const string FLEX_SHRINK_KEY = CssConstants.FLEX_SHRINK;
        public const string FLEX_WRAP_KEY = CssConstants.FLEX_WRAP;
        public const string JUSTIFY_CONTENT_KEY = CssConstants.JUSTIFY_CONTENT;
        public const string ALIGN_KEY = CssConstants.ALIGN;
        /// <summary>
        /// These three are literals rather than CssConstants names. They must match the property
        /// names the style stores, or lookups find nothing.
        /// </summary>
        public const string ALIGN_SELF_KEY = "align-self";
        public const string ALIGN_ITEMS_KEY = "align-items";
        public const string ALIGN_CONTENT_KEY = "align-content";

        /// <summary>Box-level key that content styles drop besides display and float.</summary>
        public static string CLONE_REMOVED_KEY => slots[0];

        /// <summary>Keys with this part pass from an inline element to its inline parent.</summary>
        public static string INLINE_INHERITED_PREFIX => slots[1];

        public const string VISIBLE = CssConstants.VISIBLE;
        public const string HIDDEN = CssConstants.HIDDEN;
        public const string INLINE = CssConstants.INLINE;
        /// <summary>
        /// Holds the same text as INLINE, so a test against either one matches the same value.
        /// </summary>
        public const string INLINE_OUTER_DISPLAY = CssConstants.INLINE;
        public const string INLINE_BLOCK = "inline-block";
        public const string INLINE_FLEX = "inline-flex";
        public const string BLOCK_INLINE = "block-inline";
        public const string BLOCK_ = CssConstants.BLOCK;
        public const string FLEXVALUE = CssConstants.FLEX;
        public const string RTLVALUE = CssConstants.RTL;
        public const string BDSOLID = CssConstants.SOLID;
        public const string BDDASHED = CssConstants.DASHED;
        public const string BDDOTTED = CssConstants.DOTTED;

        public const string ALIGN_AUTO = CssConstants.AUTO;
        public const string ALIGN_NORMAL = CssConstants.NORMAL;
        public const string ALIGN_STRETCH = "stretch";
        public const string ALIGN_BASELINE = CssConstants.BASELINE;
        public static string ALIGN_ITEM_BASELINE => slots[2];
        /// <summary>
        /// A two-word value written with one space; only that exact spelling matches.
        /// </summary>
        public const string ALIGN_LAST_BASELINE = "last baseline";
        public const string ALIGN_CENTER = CssConstants.CENTER;
        public const string ALIGN_START = CssConstants.START;
        public const string ALIGN_END = CssConstants.END;
        public const string ALIGN_SELF_START = "self-start";
        public const string ALIGN_SELF_END = "self-end";
        public const string ALIGN_FLEX_START = "flex-start";
        public const string ALIGN_FLEX_END = "flex-end";
        /// <summary>
        /// ALIGN_LEFT and ALIGN_RIGHT hold the same text as LEFT_KEY and RIGHT_KEY, so the same
        /// word serves both as a property name and as a keyword value.
        /// </summary>
        public const string ALIGN_LEFT = CssConstants.LEFT;
        public const string ALIGN_RIGHT = CssConstants.RIGHT;
        public const string ALIGN_SPACE_AROUND = "space-around";
        public const string ALIGN_SPACE_BETWEEN = "space-between";
        public const string ALIGN_SPACE_EVENLY = "space-evenly";

        /// <summary>
        /// The prefix includes the colon, unlike DATA. Because of that, a prefix test does not
        /// match values that only begin with that word.
        /// </summary>
        public const string DATA_URL_PREFIX = "data:";
        public const string DATA = CssConstants.DATA;
        public static string COLOR_COMPONENTS_GLUE => slots[3];

        public static string INVALID_ARGUMENT_FOR => slots[4];
        public static string IN_STYLE => slots[5];
        public static string INVALID_ARGUMENT_DEFAULT_VALUE_FOR => slots[6];
    }
}
