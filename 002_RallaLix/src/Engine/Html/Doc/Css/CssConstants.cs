/*
 * Holds, as string constants, the names of CSS properties, HTML attributes, keyword values, length
 * and angle units and CSS colour names, plus one routine that classifies an attribute name. Most
 * members are const and keep no state. The few static readonly members are set by the static
 * constructor, which the runtime runs before the first use of any non-const member; const reads
 * are compiled into callers and never trigger it. IsPresentational reads only the private list A
 * that this constructor builds, so the list is in place before the method's first call. ORIGIN,
 * THOUSANDS, MILLIONS and BILLIONS read the private slots array each time they are read.
 */
using RallaLix.Engine.Html.Parser;
using RallaLix.Java.Util;
using JString = RallaLix.Java.Lang.JString;

namespace RallaLix.Engine.Html.Doc.Css
{
    /// <summary>
    /// Inherits HtmlConstants, whose tag fields LI, OL and UL are used by IsPresentational. The
    /// compiler copies const values into every caller, so changing a value here has no effect on
    /// other compiled assemblies until they are rebuilt.
    /// </summary>
    public class CssConstants : HtmlConstants
    {
        /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
        private static string[] slots;

        public const string FONT_FAMILY = "font-family";

        public const string FONT_STYLE = "font-style";

        public const string FONT_VARIANT = "font-variant";

        public const string FONT_WEIGHT = "font-weight";

        public const string FONT_SIZE = "font-size";

        public const string FONT_SIZE_ADJUST = "font-size-adjust";

        public const string FONT_STRETCH = "font-stretch";

        /// <summary>
        /// FONT is the shorthand name and the longhand names above are the parts it sets. FONT_SIZE
        /// is also one of the entries of list A, so IsPresentational returns false for an attribute
        /// named font-size.
        /// </summary>
        public const string FONT = "font";

        public const string TARGET_EMBED_RANGE = "embed-character-range";

        public const string UNICODE_RANGE = "unicode-range";

        public const string HANGING_PUNCTUATION = "hanging-punctuation";

        /// <summary>
        /// DIRECTION and UNICODE_BIDI take the LTR and RTL values defined with the keywords further
        /// down. LTR and RTL are both in list A, but direction and unicode-bidi are not, so
        /// IsPresentational returns true for those two names.
        /// </summary>
        public const string DIRECTION = "direction";

        public const string UNICODE_BIDI = "unicode-bidi";

        //XHTML table attributes
        public const string RULES = "rules";

        public const string FRAME = "frame";

        /// <summary>
        /// COLOR and TEXT sit in the table-attribute group but hold plain words. TEXT is an entry
        /// of list A, so IsPresentational returns false for an attribute named text, while color is
        /// absent from A and returns true.
        /// </summary>
        public const string COLOR = "color";

        public const string TEXT = "text";

        /// <summary>
        /// cellpadding, cellspacing, marginwidth and marginheight are not in list A, so
        /// IsPresentational returns true for each of them on any tag.
        /// </summary>
        public const string CELLPADDING = "cellpadding";

        public const string CELLSPACING = "cellspacing";

        public const string MARGINWIDTH = "marginwidth";

        public const string MARGINHEIGHT = "marginheight";

        //CSS Background property constants
        public const string BACKGROUND_COLOR = "background-color";

        public const string BACKGROUND_IMAGE = "background-image";

        /// <summary>
        /// BACKGROUND_REPEAT is one of the property names the static constructor places in list A,
        /// together with BACKGROUND_POSITION and its X and Y forms. IsPresentational therefore
        /// returns false for these four names but true for background-color, background-image and
        /// the other background names.
        /// </summary>
        public const string BACKGROUND_REPEAT = "background-repeat";

        public const string BACKGROUND_SIZE = "background-size";

        /// <summary>
        /// background-size, background-size-x and background-size-y are three distinct strings, so
        /// a table keyed by one of them never matches the other two. The same applies to the
        /// position names further down.
        /// </summary>
        public const string BACKGROUND_SIZE_X = "background-size-x";

        public const string BACKGROUND_SIZE_Y = "background-size-y";

        public const string BACKGROUND_ATTACHMENT = "background-attachment";

        public const string BACKGROUND_POSITION = "background-position";

        /// <summary>
        /// BACKGROUND is a different string from BGCOLOR, the older attribute name defined among
        /// the keyword values. Only bgcolor is in list A, so IsPresentational returns true for
        /// background and false for bgcolor.
        /// </summary>
        public const string BACKGROUND = "background";

        public const string BACKGROUND_POSITION_X = "background-position-x";

        public const string BACKGROUND_POSITION_Y = "background-position-y";

        //CSS Text property constants
        public const string WORD_SPACING = "word-spacing";

        /// <summary>
        /// In CSS, word-break takes values such as BREAK_ALL and KEEP_ALL, and overflow-wrap takes
        /// BREAK_WORD. All three values are in list A, while the property names word-break and
        /// overflow-wrap are not.
        /// </summary>
        public const string WORD_BREAK = "word-break";

        public const string OVERFLOW_WRAP = "overflow-wrap";

        public const string LETTER_SPACING = "letter-spacing";

        public const string TEXT_DECORATION = "text-decoration";

        public const string TEXT_JUSTIFY = "text-justify";

        public const string TEXT_SHADOW = "text-shadow";

        /// <summary>
        /// ELLIPSIS is a value word, not a property name. In CSS it is a value of TEXT_OVERFLOW,
        /// which is defined further down.
        /// </summary>
        public const string ELLIPSIS = "ellipsis";

        public const string JUSTIFY_CONTENT = "justify-content";

        public const string TEXT_DECORATION_U = "text-decoration-u";

        public const string TEXT_DECORATION_S = "text-decoration-s";

        public const string TEXT_DECORATION_O = "text-decoration-o";

        public const string VERTICAL_ALIGN = "vertical-align";

        public const string TEXT_TRANSFORM = "text-transform";

        public const string DATE_FORMAT = "date-format";

        public const string TEXT_ALIGN = "text-align";

        /// <summary>
        /// In CSS, text-align and text-align-last take LEFT, RIGHT, CENTER, JUSTIFY and
        /// MATCH_PARENT from the keyword group below. All of those values are in list A; neither
        /// property name is.
        /// </summary>
        public const string TEXT_ALIGN_LAST = "text-align-last";

        public const string TEXT_INDENT = "text-indent";

        public const string LINE_HEIGHT = "line-height";

        //CSS2 generated content property constants
        public const string CONTENT = "content";

        public const string QUOTES = "quotes";

        public const string TAB_SIZE = "tab-size";

        //CSS Marging property constants
        public const string MARGIN_TOP = "margin-top";

        public const string MARGIN_RIGHT = "margin-right";

        public const string MARGIN_BOTTOM = "margin-bottom";

        public const string MARGIN_LEFT = "margin-left";

        /// <summary>
        /// MARGIN is the shorthand. In CSS a four-value margin or padding lists the sides in top,
        /// right, bottom, left order. For example, margin: 1px 2px 3px 4px gives top 1px, right
        /// 2px, bottom 3px and left 4px.
        /// </summary>
        public const string MARGIN = "margin";

        //CSS Padding property constants
        public const string PADDING_TOP = "padding-top";

        public const string PADDING_RIGHT = "padding-right";

        public const string PADDING_BOTTOM = "padding-bottom";

        public const string PADDING_LEFT = "padding-left";

        /// <summary>
        /// PADDING uses the same four-side order as MARGIN. None of the margin or padding names is
        /// in list A, so IsPresentational returns true for every one of them.
        /// </summary>
        public const string PADDING = "padding";

        //CSS Vertical block margin property constants
        public const string MARGIN_BLOCK_START = "margin-block-start";

        /// <summary>
        /// The block-start and block-end names are separate strings from margin-top and
        /// margin-bottom. In CSS they resolve to physical sides through WRITING_MODE and DIRECTION;
        /// in a horizontal writing mode, for example, block-start is the top side.
        /// </summary>
        public const string MARGIN_BLOCK_END = "margin-block-end";

        //CSS Vertical block padding property constants
        public const string PADDING_BLOCK_START = "padding-block-start";

        public const string PADDING_BLOCK_END = "padding-block-end";

        //CSS Border property constants
        public const string BORDER_TOP_WIDTH = "border-top-width";

        public const string BORDER_RIGHT_WIDTH = "border-right-width";

        public const string BORDER_BOTTOM_WIDTH = "border-bottom-width";

        public const string BORDER_LEFT_WIDTH = "border-left-width";

        /// <summary>
        /// BORDER_WIDTH, BORDER_COLOR and BORDER_STYLE each set one aspect on all four sides. The
        /// per-side colour and style names are defined further down, after SELF_H_ALIGN.
        /// </summary>
        public const string BORDER_WIDTH = "border-width";

        public const string BORDER_COLOR = "border-color";

        public const string CAPTION_SIDE = "caption-side";

        public const string CARET_COLOR = "caret-color";

        //Browser-specific
        public const string SCROLLBAR = "scrollbar";

        /// <summary>
        /// None of the scrollbar names is in list A, so IsPresentational returns true for each of
        /// them.
        /// </summary>
        public const string SCROLLBAR_WIDTH = "scrollbar-width";

        public const string SCROLLBAR_HIGHLIGHT_COLOR = "scrollbar-highlight-color";

        public const string SCROLLBAR_BASE_COLOR = "scrollbar-base-color";

        public const string SCROLLBAR_ARROW_COLOR = "scrollbar-arrow-color";

        public const string BOX_SHADOW = "box-shadow";

        public const string BOX_SIZING = "box-sizing";

        public const string BORDER_SPACING = "border-spacing";

        /// <summary>
        /// border-spacing-vertical and border-spacing-horizontal are distinct strings from
        /// border-spacing. In CSS a two-value border-spacing gives the horizontal spacing first, so
        /// border-spacing: 2px 4px means 2px between columns and 4px between rows.
        /// </summary>
        public const string BORDER_SPACING_VERTICAL = "border-spacing-vertical";

        public const string BORDER_SPACING_HORIZONTAL = "border-spacing-horizontal";

        public const string BORDER_STYLE = "border-style";

        /// <summary>
        /// BORDER_RADIUS is the shorthand. The four corner names follow it in clockwise order,
        /// starting at top-left.
        /// </summary>
        public const string BORDER_RADIUS = "border-radius";

        public const string BORDER_TOP_LEFT_RADIUS = "border-top-left-radius";

        public const string BORDER_TOP_RIGHT_RADIUS = "border-top-right-radius";

        public const string BORDER_BOTTOM_LEFT_RADIUS = "border-bottom-left-radius";

        public const string BORDER_BOTTOM_RIGHT_RADIUS = "border-bottom-right-radius";

        /// <summary>
        /// Each _2 name is its plain corner name with a -2 suffix, so a lookup under
        /// border-top-left-radius never returns a value stored under border-top-left-radius-2.
        /// </summary>
        public const string BORDER_TOP_LEFT_RADIUS_2 = "border-top-left-radius-2";

        public const string BORDER_TOP_RIGHT_RADIUS_2 = "border-top-right-radius-2";

        public const string BORDER_BOTTOM_LEFT_RADIUS_2 = "border-bottom-left-radius-2";

        public const string BORDER_BOTTOM_RIGHT_RADIUS_2 = "border-bottom-right-radius-2";

        //CSS Border shorthand property constants
        public const string BORDER_TOP = "border-top";

        public const string BORDER_RIGHT = "border-right";

        public const string BORDER_BOTTOM = "border-bottom";

        public const string BORDER_LEFT = "border-left";

        public const string BORDER_COLLAPSE = "border-collapse";

        public const string BORDER = "border";

        /// <summary>
        /// WIDTH, HEIGHT and their min and max forms are not in list A, so IsPresentational returns
        /// true for width or height on any tag.
        /// </summary>
        public const string WIDTH = "width";

        public const string HEIGHT = "height";

        public const string MAX_WIDTH = "max-width";

        public const string MAX_HEIGHT = "max-height";

        public const string MIN_WIDTH = "min-width";

        public const string MIN_HEIGHT = "min-height";

        /// <summary>
        /// FLOAT, CLEAR, DISPLAY and VISIBILITY are absent from list A, but the values they take,
        /// such as NONE, BLOCK, HIDDEN and VISIBLE, are members of it.
        /// </summary>
        public const string FLOAT = "float";

        public const string CLEAR = "clear";

        public const string DISPLAY = "display";

        public const string VISIBILITY = "visibility";

        public const string VISIBILITY_EXTRA = "visibility-extra";

        /// <summary>
        /// WHITE_SPACE values NOWRAP, PRE, PRE_WRAP, PRE_LINE and BREAK_SPACES are all in list A.
        /// WORD_WRAP, the next name, is also in list A, but white-space is not.
        /// </summary>
        public const string WHITE_SPACE = "white-space";

        public const string WORD_WRAP = "word-wrap";

        /// <summary>
        /// LIST_STYLE_TYPE takes DISC, CIRCLE, SQUARE, DECIMAL and the roman and alpha counter
        /// names defined below. All of those values are in list A; the list-style property names
        /// are not.
        /// </summary>
        public const string LIST_STYLE_TYPE = "list-style-type";

        public const string LIST_STYLE_IMAGE = "list-style-image";

        public const string LIST_STYLE_POSITION = "list-style-position";

        public const string LIST_STYLE = "list-style";

        public const string EMPTY_CELLS = "empty-cells";

        /// <summary>
        /// The POSITION values ABSOLUTE, RELATIVE, FIXED and STICKY are in list A. The names
        /// position and z-index are not.
        /// </summary>
        public const string POSITION = "position";

        public const string Z_INDEX = "z-index";

        public const string TRANSFORM = "transform";

        public const string WRITING_MODE = "writing-mode";

        public const string RELATIVE_OFFSET_Y = "relative-offset-y";

        public const string RELATIVE_OFFSET_X = "relative-offset-x";

        //CSS Box Layout Module
        public const string BOX = "box";

        public const string BOX_FLEX = "box-flex";

        /// <summary>
        /// In CSS, the one-number form flex: 2 expands to flex-grow 2, flex-shrink 1 and flex-basis
        /// 0%, and flex: auto expands to 1 1 auto. The longhand names for those three parts are
        /// FLEX_GROW, FLEX_SHRINK and FLEX_BASIS below.
        /// </summary>
        public const string FLEX = "flex";

        public const string BOX_ORIENT = "box-orient";

        public const string BOX_ALIGN = "box-align";

        public const string BOX_PACK = "box-pack";

        public const string BOX_DIRECTION = "box-direction";

        //CSS3 Flexible Box Layout
        public const string FLEX_BASIS = "flex-basis";

        public const string FLEX_DIRECTION = "flex-direction";

        /// <summary>
        /// In CSS, FLEX_FLOW is a shorthand for flex-direction followed by flex-wrap; flex-flow:
        /// row wrap sets direction row and wrap wrap.
        /// </summary>
        public const string FLEX_FLOW = "flex-flow";

        public const string FLEX_GROW = "flex-grow";

        public const string FLEX_SHRINK = "flex-shrink";

        public const string FLEX_WRAP = "flex-wrap";
        /// <summary>
        /// The flex basis that flex: 2 or flex: auto implies.
        /// </summary>
        public static string ORIGIN => slots[0];

        public const string ORDER = "order";

        //CSS 3 Grid Layout
        public const string GRID_TEMPLATE_COLUMNS = "grid-template-columns";

        public const string GRID_TEMPLATE_ROWS = "grid-template-rows";

        public const string GRID_TEMPLATE_AREAS = "grid-template-areas";

        public const string GRID_TEMPLATE = "grid-template";

        public const string GRID_AUTO_COLUMNS = "grid-auto-columns";

        public const string GRID_AUTO_ROWS = "grid-auto-rows";

        public const string GRID_AUTO_FLOW = "grid-auto-flow";

        public const string GRID = "grid";

        public const string GRID_ROW_START = "grid-row-start";

        public const string GRID_COLUMN_START = "grid-column-start";

        public const string GRID_ROW_END = "grid-row-end";

        public const string GRID_COLUMN_END = "grid-column-end";

        /// <summary>
        /// GRID_ROW and GRID_COLUMN are CSS shorthands over the start and end names above. For
        /// example, grid-row: 1 / 3 sets row start 1 and row end 3, and the slash there has the
        /// same text as SLASH below.
        /// </summary>
        public const string GRID_ROW = "grid-row";

        public const string GRID_COLUMN = "grid-column";

        public const string GRID_AREA = "grid-area";

        public const string ROW_GAP = "row-gap";

        public const string COLUMN_GAP = "column-gap";

        /// <summary>
        /// In CSS, GAP gives ROW_GAP first and COLUMN_GAP second, so gap: 4px 8px means row-gap 4px
        /// and column-gap 8px.
        /// </summary>
        public const string GAP = "gap";

        /// <summary>
        /// ID_ATTR, CLASS_ATTR and STYLE_ATTR hold the same text as ID, CLASS and STYLE further
        /// down, so a string comparison cannot tell which constant was used. CLASS is in list A, so
        /// IsPresentational returns false for class and true for id and style.
        /// </summary>
        public const string ID_ATTR = "id";

        public const string CLASS_ATTR = "class";

        public const string STYLE_ATTR = "style";

        /// <summary>
        /// the JDeveloper Studio DataForm component uses this attribute to align
        /// the
        /// component
        /// </summary>
        public const string SELF_H_ALIGN = "self-h-align";

        /// <summary>
        /// These per-side colour and style names are distinct strings from BORDER_COLOR and
        /// BORDER_STYLE. No hyphenated border name is in list A; only the unhyphenated bordercolor
        /// is.
        /// </summary>
        public const string BORDER_TOP_COLOR = "border-top-color";

        public const string BORDER_RIGHT_COLOR = "border-right-color";

        public const string BORDER_BOTTOM_COLOR = "border-bottom-color";

        public const string BORDER_LEFT_COLOR = "border-left-color";

        public const string BORDER_TOP_STYLE = "border-top-style";

        public const string BORDER_RIGHT_STYLE = "border-right-style";

        public const string BORDER_BOTTOM_STYLE = "border-bottom-style";

        public const string BORDER_LEFT_STYLE = "border-left-style";

        /// <summary>
        /// the sections bellow added just for Page-Breaks
        /// </summary>
        public const string PD4ML_PAGE_BREAK_BORDER_TOP = "pd4ml-page-break-border-top";

        /// <summary>
        /// The page-break border names copy the plain top and bottom border names with a prefix
        /// added, so they are separate keys: a value stored under border-top-color is not found
        /// under the prefixed top colour name. This group has entries only for the top and bottom
        /// sides.
        /// </summary>
        public const string PD4ML_PAGE_BREAK_BORDER_BOTTOM = "pd4ml-page-break-border-bottom";

        public const string PD4ML_PAGE_BREAK_BORDER_TOP_COLOR = "pd4ml-page-break-border-top-color";

        public const string PD4ML_PAGE_BREAK_BORDER_BOTTOM_COLOR = "pd4ml-page-break-border-bottom-color";

        public const string PD4ML_PAGE_BREAK_BORDER_TOP_STYLE = "pd4ml-page-break-border-top-style";

        public const string PD4ML_PAGE_BREAK_BORDER_BOTTOM_STYLE = "pd4ml-page-break-border-bottom-style";

        public const string PD4ML_PAGE_BREAK_BORDER_TOP_WIDTH = "pd4ml-page-break-border-top-width";

        public const string PD4ML_PAGE_BREAK_BORDER_BOTTOM_WIDTH = "pd4ml-page-break-border-bottom-width";

        public const string PD4ML_NEW_PAGE_TABLE_HEADER_COPY = "pd4ml-new-page-table-header-copy";

        /// <summary>
        /// the sections above added just for Page-Breaks
        /// </summary>
        public const string TABLE_BORDER = "table-border";

        public const string TABLE_LAYOUT = "table-layout";

        /// <summary>
        /// ANCHOR_HREF, ANCHOR_NAME, DESTINATION_NAME and ANCHOR_TITLE carry the same prefix as the
        /// page-break group, so they never equal the plain HREF, NAME or TITLE attribute constants
        /// further down.
        /// </summary>
        public const string ANCHOR_HREF = "pd4ml-anchor-href";

        public const string ANCHOR_NAME = "pd4ml-anchor-name";

        public const string DESTINATION_NAME = "pd4ml-destination-name";

        public const string ANCHOR_TITLE = "pd4ml-anchor-title";

        public const string DATA_RTF_CONVERT = "data-rtf-convert";

        public const string PD4ML_VISIBILITY = "pd4ml-visibility";

        public const string PD4ML_DISPLAY = "pd4ml-display";

        /// <summary>
        /// this like visibility but works for bookmark (outline entry)
        /// </summary>
        public const string PD4ML_BOOKMARK_VISIBILITY = "pd4ml-bookmark-visibility";

        /// <summary>
        /// this like visibility but works for bookmark (outline entry)
        /// </summary>
        public const string PD4ML_TOC_VISIBILITY = "pd4ml-toc-visibility";

        /// <summary>
        /// The three page-break names take values such as AUTO, which is in list A. The property
        /// names themselves are not in it.
        /// </summary>
        public const string PAGE_BREAK_INSIDE = "page-break-inside";

        public const string PAGE_BREAK_BEFORE = "page-break-before";

        public const string PAGE_BREAK_AFTER = "page-break-after";

        /// <summary>
        /// In CSS, OVERFLOW is a shorthand over OVERFLOW_X and OVERFLOW_Y, which are defined among
        /// the keyword values below; overflow: hidden auto sets x to hidden and y to auto. VISIBLE,
        /// HIDDEN and SCROLL are in list A.
        /// </summary>
        public const string OVERFLOW = "overflow";

        public const string TEXT_OVERFLOW = "text-overflow";

        /// <summary>
        /// Each of these four names adds a direction suffix to a side. They are distinct from
        /// MARGIN_LEFT and MARGIN_RIGHT, so a lookup under margin-left never reaches a value stored
        /// under either suffixed form.
        /// </summary>
        public const string MARGIN_LEFT_LTR = "margin-left-ltr";

        public const string MARGIN_LEFT_RTL = "margin-left-rtl";

        public const string MARGIN_RIGHT_LTR = "margin-right-ltr";

        public const string MARGIN_RIGHT_RTL = "margin-right-rtl";
        /// <summary>
        /// From here to VERSION the constants are HTML attribute names. Only CLASS and VERSION
        /// among them are in list A, so IsPresentational returns false for class and version and
        /// true for every other name in this run, such as href or colspan.
        /// </summary>
        public const string ABBR = "abbr";
        public const string ACCEPT_CHARSET = "accept-charset";
        public const string ACCEPT = "accept";
        public const string ACCESSKEY = "accesskey";
        public const string ACTION = "action";
        public const string ALT = "alt";
        public const string ARCHIVE = "archive";
        public const string AXIS = "axis";
        public const string CHARSET = "charset";
        public const string CHECKED = "checked";
        public const string CITE = "cite";
        public const string CLASS = "class";
        public const string CLASSID = "classid";
        public const string CODE = "code";
        public const string CODEBASE = "codebase";
        public const string CODETYPE = "codetype";
        public const string COLSPAN = "colspan";
        public const string COORDS = "coords";
        public const string DATA = "data";
        public const string DATETIME = "datetime";
        public const string DECLARE = "declare";
        public const string DEFER = "defer";
        public const string DIR = "dir";
        public const string DISABLED = "disabled";
        public const string ENCTYPE = "enctype";
        public const string FOR = "for";
        public const string HEADERS = "headers";
        public const string HREF = "href";
        public const string OF = "of";
        public const string HREFLANG = "hreflang";
        public const string HTTP_EQUIV = "http-equiv";
        public const string ID = "id";
        public const string ISMAP = "ismap";
        public const string LABEL = "label";
        public const string LANG = "lang";
        public const string LANGUAGE = "language";
        public const string LONGDESC = "longdesc";
        public const string MAXLENGTH = "maxlength";
        public const string MEDIA = "media";
        public const string METHOD = "method";
        public const string MULTIPLE = "multiple";
        public const string NAME = "name";
        public const string LEVEL = "level";
        public const string NOHREF = "nohref";
        public const string OBJECT = "object";
        /// <summary>
        /// None of the on- event attribute names is in list A, so IsPresentational returns true for
        /// each of them on any tag.
        /// </summary>
        public const string ONBLUR = "onblur";
        public const string ONCHANGE = "onchange";
        public const string ONCLICK = "onclick";
        public const string ONDBLCLICK = "ondblclick";
        public const string ONFOCUS = "onfocus";
        public const string ONKEYDOWN = "onkeydown";
        public const string ONKEYPRESS = "onkeypress";
        public const string ONKEYUP = "onkeyup";
        public const string ONLOAD = "onload";
        public const string ONMOUSEDOWN = "onmousedown";
        public const string ONMOUSEMOVE = "onmousemove";
        public const string ONMOUSEOUT = "onmouseout";
        public const string ONMOUSEOVER = "onmouseover";
        public const string ONMOUSEUP = "onmouseup";
        public const string ONRESET = "onreset";
        public const string ONSELECT = "onselect";
        public const string ONSUBMIT = "onsubmit";
        public const string ONUNLOAD = "onunload";
        public const string PROFILE = "profile";
        public const string PROMPT = "prompt";
        public const string READONLY = "readonly";
        public const string REL = "rel";
        public const string REV = "rev";
        public const string ROWSPAN = "rowspan";
        public const string SCHEME = "scheme";
        public const string SCOPE = "scope";
        public const string SELECTED = "selected";
        public const string SIZES = "sizes";
        public const string SHAPE = "shape";
        public const string SPAN = "span";
        public const string SRC = "src";
        public const string DESCRIPTION = "description";
        public const string STANDBY = "standby";
        public const string START = "start";
        public const string END = "end";
        public const string STYLE = "style";
        public const string SUMMARY = "summary";
        public const string TARGET = "target";
        public const string TITLE = "title";
        /// <summary>
        /// The input type values CHECKBOX, RADIO, PASSWORD, HIDDEN, SUBMIT, RESET and BUTTON are
        /// defined with the keyword values below and are all in list A. The name type itself is
        /// not.
        /// </summary>
        public const string TYPE = "type";
        public const string USEMAP = "usemap";
        public const string VALUE = "value";
        public const string VALUETYPE = "valuetype";
        public const string VERSION = "version";
        // Form Element Attributes
        //HTML5
        public const string FORMACTION = "formaction";
        /// <summary>
        /// None of the HTML5 form attribute names from formaction to novalidate is in list A, so
        /// IsPresentational returns true for all of them.
        /// </summary>
        public const string FORMENCTYPE = "formenctype";
        public const string FORMMETHOD = "formmethod";
        public const string FORMNOVALIDATE = "formvalidate";
        public const string FORMTARGET = "formtarget";
        public const string AUTOCOMPLETE = "autocomplete";
        public const string AUTOFOCUS = "autofocus";
        public const string REQUIRED = "required";
        public const string DIRNAME = "dirname";
        public const string COLS = "cols";
        public const string ROWS = "rows";
        public const string PLACEHOLDER = "placeholder";
        public const string INPUTMODE = "inputmode";
        public const string WRAP = "wrap";
        public const string CHALLENGE = "challenge";
        public const string KEYTYPE = "keytype";
        public const string MAX = "max";
        public const string MIN = "min";
        public const string LOW = "low";
        public const string HIGH = "high";
        public const string OPTIMUM = "optimum";
        public const string OPEN = "open";
        public const string ICON = "icon";
        public const string PATTERN = "pattern";
        public const string LIST = "list";
        public const string STEP = "step";
        public const string NOVALIDATE = "novalidate";

        public const string PING = "ping";
        //<iframe> seamless srcdoc
        public const string SRCDOC = "srcdoc";
        /// <summary>
        /// The iframe, time and ol attribute names below are plain string consts. The global
        /// attribute names after them are the only names in this class typed as object.
        /// </summary>
        public const string SANDBOX = "sandbox";
        public const string SEAMLESS = "seamless";
        public const string SRCSET = "srcset";
        public const string CROSSORIGIN = "crossorigin";
        public const string TYPEMUSTMATCH = "typemustmatch";
        //<time>
        public const string PUBDATE = "pubdate";
        //<ol>
        public const string REVERSED = "reversed";
        //Global attributes for HTML5.
        public static readonly object CONTEXTMENU;
        /// <summary>
        /// CONTEXTMENU through TRANSLATE are ten object-typed fields set by the static constructor,
        /// so reading any of them runs that constructor first. When one operand of == has the
        /// static type object, C# compares references, so a match needs the same instance; Equals
        /// compares contents.
        /// </summary>
        public static readonly object INERT;
        public static readonly object ITEMID;
        public static readonly object ITEMPROP;
        public static readonly object ITEMREF;
        public static readonly object ITEMSCOPE;
        public static readonly object ITEMTYPE;
        public static readonly object ROLE;
        public static readonly object TABINDEX;
        public static readonly object TRANSLATE;
        public const string RADIOGROUP = "radiogroup";

        public const string PAGEFORMAT_ATTR = "pageformat";

        public const string HTML_WIDTH_ATTR = "htmlwidth";

        public const string NEXT_ATTR = "next";

        public const string SPACE_BELOW_ATTR = "ifspacebelowlessthan";

        public const string BELOW_LESS_ATTR = "if-below-less";

        public const string PAGE_COUNTER_ATTR = "pagecounter";

        /// <summary>
        /// A holds the value words, plus a few property and attribute names, for which
        /// IsPresentational returns false, unless the align rule for LI, OL or UL applies first.
        /// Being private, it is touched only by this class: the static constructor fills it and
        /// IsPresentational reads it. readonly fixes the reference, not the list's contents.
        /// </summary>
        private static readonly ArrayList<string> A;

        /// <summary>
        /// SCREEN through STYLESHEET are the first six entries of list A, in the same order as
        /// declared here.
        /// </summary>
        public const string SCREEN = "screen";
        public const string PRINT = "print";
        public const string PDF = "pdf";
        public const string PD4ML_MEDIA = "pd4ml";
        public const string ALL = "all";
        public const string STYLESHEET = "stylesheet";
        public const string AUTO = "auto";
        /// <summary>
        /// INITIAL, INHERIT and UNSET are the CSS-wide keywords. INHERITED and UNDEFINED below are
        /// different strings from inherit, so they never equal a declaration value of inherit.
        /// </summary>
        public const string INITIAL = "initial";
        public const string INHERIT = "inherit";
        public const string BLOCK = "block";
        public const string LTR = "ltr";
        public const string RTL = "rtl";
        public const string OUTSIDE = "outside";
        public const string SHOW = "show";
        public const string HIDE = "hide";
        public const string ABSOLUTE = "absolute";
        public const string RELATIVE = "relative";
        public const string SIZE = "size";
        public const string LANDSCAPE = "landscape";
        /// <summary>
        /// FACE, BORDERCOLOR, ALIGN, HSPACE, VSPACE, BGCOLOR and VALIGN are attribute names kept
        /// among the values. All are in list A, so IsPresentational returns false for them, except
        /// that align returns true on LI, OL or UL.
        /// </summary>
        public const string FACE = "face";
        public const string BORDERCOLOR = "bordercolor";
        public const string ALIGN = "align";
        public const string NOWRAP = "nowrap";
        public const string PRE_WRAP = "pre-wrap";
        public const string PRE_LINE = "pre-line";
        public const string BREAK_SPACES = "break-spaces";
        public const string PRE = "pre";
        public const string BREAK_WORD = "break-word";
        public const string BREAK_ALL = "break-all";
        public const string KEEP_ALL = "keep-all";
        public const string HSPACE = "hspace";
        public const string VSPACE = "vspace";
        public const string BGCOLOR = "bgcolor";
        public const string VALIGN = "valign";
        public const string UNSET = "unset";
        /// <summary>
        /// OUTSET, INSET, RIDGE, GROOVE, DOUBLE, DOTTED, DASHED and SOLID are border-style values,
        /// and all of them are in list A.
        /// </summary>
        public const string OUTSET = "outset";
        public const string INSET = "inset";
        public const string RIDGE = "ridge";
        public const string GROOVE = "groove";
        public const string DOUBLE = "double";
        public const string DOTTED = "dotted";
        public const string DASHED = "dashed";
        /// <summary>
        /// THICK, THIN and MEDIUM are the CSS border-width keywords. MEDIUM is also a font-size
        /// keyword, so one string serves both uses.
        /// </summary>
        public const string THICK = "thick";
        public const string THIN = "thin";
        /// <summary>
        /// Same text as BLANK_LIST_ITEM. The static constructor adds none to list A three times,
        /// once through BLANK_LIST_ITEM and twice as a literal, which changes nothing for a
        /// membership test.
        /// </summary>
        public const string NONE = "none";
        public const string TRANSPARENT = "transparent";
        public const string FIXED = "fixed";
        public const string STICKY = "sticky";
        public const string SCROLL = "scroll";
        public const string SCALE = "scale";
        /// <summary>
        /// REPEAT_X, REPEAT_Y, REPEAT and NO_REPEAT are background-repeat values. In CSS, repeat-x
        /// is equivalent to repeat no-repeat.
        /// </summary>
        public const string REPEAT_Y = "repeat-y";
        public const string NO_REPEAT = "no-repeat";
        public const string REPEAT_X = "repeat-x";
        public const string REPEAT = "repeat";
        /// <summary>
        /// LIGHTER, BOLDER, BOLD and NORMAL are font-weight keywords. In CSS, bold equals numeric
        /// weight 700 and normal equals 400.
        /// </summary>
        public const string LIGHTER = "lighter";
        public const string OBLIQUE = "oblique";
        public const string ITALIC = "italic";
        public const string SOLID = "solid";
        public const string SMALL_CAPS = "small-caps";
        public const string BOLDER = "bolder";
        public const string BOLD = "bold";
        public const string NORMAL = "normal";
        /// <summary>
        /// The absolute font-size keywords, from smallest to largest, are xx-small, x-small, small,
        /// medium, large, x-large and xx-large. LARGER and SMALLER are relative to the parent's
        /// size.
        /// </summary>
        public const string XX_LARGE = "xx-large";
        public const string MEDIUM = "medium";
        public const string LARGE = "large";
        public const string LARGER = "larger";
        public const string SMALLER = "smaller";
        public const string X_LARGE = "x-large";
        public const string SMALL = "small";
        public const string X_SMALL = "x-small";
        public const string XX_SMALL = "xx-small";
        public const string MIDDLE = "middle";
        public const string ABSMIDDLE = "absmiddle";
        public const string TEXT_TOP = "text-top";
        public const string TEXT_BOTTOM = "text-bottom";
        public const string CENTER = "center";
        public const string RIGHT = "right";
        public const string LEFT = "left";
        /// <summary>
        /// In a horizontal writing mode, INLINE_START and INLINE_END depend on DIRECTION: with ltr,
        /// inline-start is the left side, and with rtl it is the right side.
        /// </summary>
        public const string INLINE_START = "inline-start";
        public const string INLINE_END = "inline-end";
        public const string BOTTOM = "bottom";
        public const string BASELINE = "baseline";
        public const string JUSTIFY = "justify";
        public const string MATCH_PARENT = "match-parent";
        public const string TOP = "top";
        public const string ANGLE = "angle";
        public const string OPACITY = "opacity";
        public const string FALSE = "false";
        public const string CHECKBOX = "checkbox";
        public const string RADIO = "radio";
        public const string PASSWORD = "password";
        public const string HIDDEN = "hidden";
        public const string VISIBLE = "visible";
        public const string RESET = "reset";
        public const string BUTTON = "button";
        public const string SUBMIT = "submit";
        public const string SIGNATURE = "signature";
        public const string UNDEFINED = "undefined";
        public const string INHERITED = "inherited";
        public const string BLANK_LIST_ITEM = "none";
        public const string DISC = "disc";
        public const string CIRCLE = "circle";
        public const string SQUARE = "square";
        public const string DECIMAL = "decimal";
        public const string LOWER_ROMAN = "lower-roman";
        public const string UPPER_ROMAN = "upper-roman";
        public const string LOWER_ALPHA = "lower-alpha";
        public const string UPPER_ALPHA = "upper-alpha";
        /// <summary>
        /// These have the same text as SCROLL and FIXED. The static constructor adds both forms to
        /// list A, so each of these words appears there twice.
        /// </summary>
        public const string BACKGROUND_SCROLL = "scroll";
        public const string BACKGROUND_FIXED = "fixed";
        /// <summary>
        /// OUTLINE and COLUMN_RULE are shorthands over the width, style and colour names that
        /// follow each of them, the same three parts as a border side.
        /// </summary>
        public const string OUTLINE = "outline";
        public const string OUTLINE_WIDTH = "outline-width";
        public const string OUTLINE_STYLE = "outline-style";
        public const string OUTLINE_COLOR = "outline-color";
        public const string COLUMN_RULE = "column-rule";
        public const string COLUMN_RULE_WIDTH = "column-rule-width";
        public const string COLUMN_RULE_STYLE = "column-rule-style";
        public const string COLUMN_RULE_COLOR = "column-rule-color";
        /// <summary>
        /// CONTAIN and COVER are background-size keywords: contain scales the image to fit inside
        /// the box, and cover scales it to fill the box.
        /// </summary>
        public const string CONTAIN = "contain";
        public const string COVER = "cover";
        public const string UNDERLINE = "underline";
        public const string OVERLINE = "overline";
        public const string LINE_THROUGH = "line-through";
        public const string ROUND = "round";
        /// <summary>
        /// In CSS shorthands such as grid-row: 1 / 3 or border-radius: 4px / 8px, the slash
        /// separates groups of values; in the radius case, values before it are horizontal radii
        /// and values after it are vertical radii.
        /// </summary>
        public const string SLASH = "/";
        /// <summary>
        /// The ending of the gradient function names, such as linear-gradient.
        /// </summary>
        public const string GRADIENT = "gradient";
        public const string HYPHENS = "hyphens";
        public const string OVERFLOW_X = "overflow-x";
        public const string OVERFLOW_Y = "overflow-y";
        public const string TEXT_DECORATION_COLOR = "text-decoration-color";
        public const string TEXT_DECORATION_LINE = "text-decoration-line";
        public const string TEXT_DECORATION_STYLE = "text-decoration-style";
        public const string INLINE = "inline";
        public const string BLACK = "black";
        public const string ZERO = "0";
        public const string EIGHT = "8";
        public const string EMPTY = "";
        public const string DOT = ".";
        /// <summary>
        /// Units of FormatNumber: kilo, mega and giga.
        /// </summary>
        public static string THOUSANDS => slots[1];
        /// <summary>
        /// MILLIONS reads slots[2] and BILLIONS reads slots[3] every time they are read, with no
        /// caching. These units need slots to be non-null with at least four entries.
        /// </summary>
        public static string MILLIONS => slots[2];
        public static string BILLIONS => slots[3];
        /// <summary>
        /// The units of CSSLength values.
        /// </summary>
        public const string CSS_PX = "px";
        /// <summary>
        /// In CSS, 1in equals 96px, 72pt, 6pc, 2.54cm and 25.4mm, so 12pt is 16px. em and ex are
        /// relative to the element's font, and rem is relative to the root element's font size.
        /// </summary>
        public const string CSS_EM = "em";
        public const string CSS_REM = "rem";
        public const string CSS_EX = "ex";
        public const string CSS_PERCENTAGE = "%";
        public const string CSS_CM = "cm";
        public const string CSS_MM = "mm";
        public const string CSS_IN = "in";
        public const string CSS_PT = "pt";
        public const string CSS_PC = "pc";
        public const string CSS_PICA = "pica";
        /// <summary>
        /// A full circle is 360deg, 400grad or 1turn, or about 6.2832rad, so 90deg equals 100grad
        /// and 0.25turn.
        /// </summary>
        public const string CSS_DEG = "deg";
        public const string CSS_RAD = "rad";
        public const string CSS_GRAD = "grad";
        public const string CSS_TURN = "turn";
        /// <summary>
        /// fr is the grid fraction unit. With grid-template-columns: 1fr 2fr, the width left after
        /// fixed tracks is split one third and two thirds.
        /// </summary>
        public const string CSS_FR = "fr";
        /// <summary>
        /// CSS_PIXEL is a complete length, the number 1 with the px unit, not a unit suffix like
        /// the names above it.
        /// </summary>
        public const string CSS_PIXEL = "1px";
        /// <summary>Hidden strings, like slots: never filled.</summary>
        public static readonly string[] BOX_CHAR;
        /// <summary>
        /// The CSS colour names, keys of CssRuntime.COLOR_MAP.
        /// </summary>
        public const string CSS_ALICE_BLUE = "aliceblue";
        /// <summary>
        /// Colour names are lower-case with no spaces or hyphens, as CSS writes them. Several pairs
        /// differ only in gray and grey spelling, such as CSS_DARK_GRAY and CSS_DARK_GREY, and name
        /// the same colour in CSS.
        /// </summary>
        public const string CSS_ANTIQUE_WHITE = "antiquewhite";
        public const string CSS_AQUA = "aqua";
        public const string CSS_AQUAMARINE = "aquamarine";
        public const string CSS_AZURE = "azure";
        public const string CSS_BEIGE = "beige";
        public const string CSS_BISQUE = "bisque";
        /// <summary>
        /// Same text as BLACK above.
        /// </summary>
        public const string CSS_BLACK = "black";
        public const string CSS_BLANCHED_ALMOND = "blanchedalmond";
        public const string CSS_BLUE = "blue";
        public const string CSS_BLUEVIOLET = "blueviolet";
        public const string CSS_BROWN = "brown";
        public const string CSS_BURLYWOOD = "burlywood";
        public const string CSS_CADETBLUE = "cadetblue";
        public const string CSS_CHARTREUSE = "chartreuse";
        public const string CSS_CHOCOLATE = "chocolate";
        public const string CSS_CORAL = "coral";
        public const string CSS_CORNFLOWER_BLUE = "cornflowerblue";
        public const string CSS_CORNSILK = "cornsilk";
        public const string CSS_CRIMSON = "crimson";
        /// <summary>
        /// In CSS, cyan and aqua are the same colour, as are magenta and fuchsia.
        /// </summary>
        public const string CSS_CYAN = "cyan";
        public const string CSS_DARK_BLUE = "darkblue";
        public const string CSS_DARK_CYAN = "darkcyan";
        public const string CSS_DARK_GOLDENROD = "darkgoldenrod";
        public const string CSS_DARK_GRAY = "darkgray";
        public const string CSS_DARK_GREEN = "darkgreen";
        public const string CSS_DARK_GREY = "darkgrey";
        public const string CSS_DARK_KHAKI = "darkkhaki";
        public const string CSS_DARK_MAGENTA = "darkmagenta";
        public const string CSS_DARK_OLIVE_GREEN = "darkolivegreen";
        public const string CSS_DARK_ORANGE = "darkorange";
        public const string CSS_DARK_ORCHID = "darkorchid";
        public const string CSS_DARK_RED = "darkred";
        public const string CSS_DARK_SALMON = "darksalmon";
        public const string CSS_DARK_SEAGREEN = "darkseagreen";
        public const string CSS_DARK_SLATE_BLUE = "darkslateblue";
        public const string CSS_DARK_SLATE_GRAY = "darkslategray";
        public const string CSS_DARK_SLATE_GREY = "darkslategrey";
        public const string CSS_DARK_TURQUOISE = "darkturquoise";
        public const string CSS_DARK_VIOLET = "darkviolet";
        public const string CSS_DEEP_PINK = "deeppink";
        public const string CSS_DEEP_SKY_BLUE = "deepskyblue";
        public const string CSS_DIM_GRAY = "dimgray";
        public const string CSS_DIM_GREY = "dimgrey";
        public const string CSS_DODGER_BLUE = "dodgerblue";
        public const string CSS_FIREBRICK = "firebrick";
        public const string CSS_FLORAL_WHITE = "floralwhite";
        public const string CSS_FOREST_GREEN = "forestgreen";
        public const string CSS_FUCHSIA = "fuchsia";
        public const string CSS_GAINSBORO = "gainsboro";
        public const string CSS_GHOST_WHITE = "ghostwhite";
        public const string CSS_GOLD = "gold";
        public const string CSS_GOLDENROD = "goldenrod";
        public const string CSS_GRAY = "gray";
        public const string CSS_GREEN = "green";
        public const string CSS_GREEN_YELLOW = "greenyellow";
        public const string CSS_GREY = "grey";
        public const string CSS_HONEYDEW = "honeydew";
        public const string CSS_HOT_PINK = "hotpink";
        public const string CSS_INDIAN_RED = "indianred";
        public const string CSS_INDIGO = "indigo";
        public const string CSS_IVORY = "ivory";
        public const string CSS_KHAKI = "khaki";
        public const string CSS_LAVENDER = "lavender";
        public const string CSS_LAVENDER_BLUSH = "lavenderblush";
        public const string CSS_LAWN_GREEN = "lawngreen";
        public const string CSS_LEMON_CHIFFON = "lemonchiffon";
        public const string CSS_LIGHTSLATE_GRAY = "lightslategray";
        public const string CSS_LIGHTSLATE_GREY = "lightslategrey";
        public const string CSS_LIGHT_BLUE = "lightblue";
        public const string CSS_LIGHT_CORAL = "lightcoral";
        public const string CSS_LIGHT_CYAN = "lightcyan";
        public const string CSS_LIGHT_GOLDENROD_YELLOW = "lightgoldenrodyellow";
        public const string CSS_LIGHT_GRAY = "lightgray";
        public const string CSS_LIGHT_GREEN = "lightgreen";
        public const string CSS_LIGHT_GREY = "lightgrey";
        public const string CSS_LIGHT_PINK = "lightpink";
        public const string CSS_LIGHT_SALMON = "lightsalmon";
        public const string CSS_LIGHT_SEAGREEN = "lightseagreen";
        public const string CSS_LIGHT_SKY_BLUE = "lightskyblue";
        public const string CSS_LIGHT_STEEL_BLUE = "lightsteelblue";
        public const string CSS_LIGHT_YELLOW = "lightyellow";
        public const string CSS_LIME = "lime";
        public const string CSS_LIME_GREEN = "limegreen";
        public const string CSS_LINEN = "linen";
        public const string CSS_MAGENTA = "magenta";
        public const string CSS_MAROON = "maroon";
        public const string CSS_MEDIUM_AQUAMARINE = "mediumaquamarine";
        public const string CSS_MEDIUM_BLUE = "mediumblue";
        public const string CSS_MEDIUM_ORCHID = "mediumorchid";
        public const string CSS_MEDIUM_PURPLE = "mediumpurple";
        public const string CSS_MEDIUM_SEAGREEN = "mediumseagreen";
        public const string CSS_MEDIUM_SLATE_BLUE = "mediumslateblue";
        public const string CSS_MEDIUM_SPRING_GREEN = "mediumspringgreen";
        public const string CSS_MEDIUM_TURQUOISE = "mediumturquoise";
        public const string CSS_MEDIUM_VIOLET_RED = "mediumvioletred";
        public const string CSS_MIDNIGHT_BLUE = "midnightblue";
        public const string CSS_MINT_CREAM = "mintcream";
        public const string CSS_MISTY_ROSE = "mistyrose";
        public const string CSS_MOCCASIN = "moccasin";
        public const string CSS_NAVAJO_WHITE = "navajowhite";
        public const string CSS_NAVY = "navy";
        public const string CSS_OLD_LACE = "oldlace";
        public const string CSS_OLIVE = "olive";
        public const string CSS_OLIVE_DRAB = "olivedrab";
        public const string CSS_ORANGE = "orange";
        public const string CSS_ORANGE_RED = "orangered";
        public const string CSS_ORCHID = "orchid";
        public const string CSS_PALE_GOLDENROD = "palegoldenrod";
        public const string CSS_PALE_GREEN = "palegreen";
        public const string CSS_PALE_TURQUOISE = "paleturquoise";
        public const string CSS_PALE_VIOLET_RED = "palevioletred";
        public const string CSS_PAPAYA_WHIP = "papayawhip";
        public const string CSS_PEACHPUFF = "peachpuff";
        public const string CSS_PERU = "peru";
        public const string CSS_PINK = "pink";
        public const string CSS_PLUM = "plum";
        public const string CSS_POWDER_BLUE = "powderblue";
        public const string CSS_PURPLE = "purple";
        public const string CSS_RED = "red";
        public const string CSS_ROSY_BROWN = "rosybrown";
        public const string CSS_ROYAL_BLUE = "royalblue";
        public const string CSS_SADDLE_BROWN = "saddlebrown";
        public const string CSS_SALMON = "salmon";
        public const string CSS_SANDY_BROWN = "sandybrown";
        public const string CSS_SEAGREEN = "seagreen";
        public const string CSS_SEASHELL = "seashell";
        public const string CSS_SIENNA = "sienna";
        public const string CSS_SILVER = "silver";
        public const string CSS_SKY_BLUE = "skyblue";
        public const string CSS_SLATE_BLUE = "slateblue";
        public const string CSS_SLATE_GRAY = "slategray";
        public const string CSS_SLATE_GREY = "slategrey";
        public const string CSS_SNOW = "snow";
        public const string CSS_SPRING_GREEN = "springgreen";
        public const string CSS_STEEL_BLUE = "steelblue";
        public const string CSS_TAN = "tan";
        public const string CSS_TEAL = "teal";
        public const string CSS_THISTLE = "thistle";
        public const string CSS_TOMATO = "tomato";
        public const string CSS_TURQUOISE = "turquoise";
        public const string CSS_VIOLET = "violet";
        public const string CSS_WHEAT = "wheat";
        public const string CSS_WHITE = "white";
        public const string CSS_WHITE_SMOKE = "whitesmoke";
        public const string CSS_YELLOW = "yellow";
        public const string CSS_YELLOW_GREEN = "yellowgreen";

        /// <summary>
        /// Runs once, before the first read of any static readonly field or static property and
        /// before the first call to IsPresentational, but never for const reads. It sets the ten
        /// object-typed global attribute names and then builds A. If any step here throws, the type
        /// fails to initialise and later uses of its non-const members throw as well.
        /// </summary>
        static CssConstants()
        {
            CONTEXTMENU = JString.Intern("contextmenu");
            INERT = JString.Intern("inert");
            ITEMID = JString.Intern("itemid");
            ITEMPROP = JString.Intern("itemprop");
            ITEMREF = JString.Intern("itemref");
            ITEMSCOPE = JString.Intern("itemscope");
            ITEMTYPE = JString.Intern("itemtype");
            ROLE = JString.Intern("role");
            TABINDEX = JString.Intern("tabindex");
            TRANSLATE = JString.Intern("translate");
            // Mixes literal strings with constants that hold the same text, such as the literal
            // "screen" next to PRINT used by name. Both forms give equal text, so the choice does
            // not affect membership. Besides value words, A holds version, word-wrap,
            // background-repeat, font-size, class, the three background-position names and the
            // IMAGE constant, so IsPresentational returns false for all of those names.
            A = new ArrayList<string>(Arrays.AsList(new string[] { JString.Intern("screen"), JString.Intern(PRINT), JString.Intern(PDF), JString.Intern(PD4ML_MEDIA), JString.Intern("all"), JString.Intern("stylesheet"), JString.Intern("auto"), JString.Intern("initial"), JString.Intern("inherit"), JString.Intern(BLOCK), JString.Intern(LTR), JString.Intern(RTL), JString.Intern("outside"), JString.Intern("show"), JString.Intern("hide"), JString.Intern("absolute"), JString.Intern("relative"), JString.Intern("size"), JString.Intern(VERSION), JString.Intern("landscape"), JString.Intern("face"),
            JString.Intern("bordercolor"), JString.Intern("align"), JString.Intern("nowrap"), JString.Intern("pre-wrap"), JString.Intern("pre-line"), JString.Intern(WORD_WRAP), JString.Intern("break-spaces"), JString.Intern("pre"), JString.Intern("break-word"), JString.Intern("break-all"), JString.Intern("keep-all"), JString.Intern("hspace"), JString.Intern("vspace"), JString.Intern(BACKGROUND_REPEAT), JString.Intern("bgcolor"), JString.Intern("valign"), JString.Intern("unset"), JString.Intern("outset"), JString.Intern("inset"),
            JString.Intern(RIDGE), JString.Intern(GROOVE), JString.Intern(DOUBLE), JString.Intern(DOTTED), JString.Intern(DASHED), JString.Intern(THICK), JString.Intern(THIN), JString.Intern("none"), JString.Intern(TRANSPARENT), JString.Intern(X_LARGE), JString.Intern("fixed"), JString.Intern("sticky"), JString.Intern("scroll"), JString.Intern("scale"), JString.Intern(REPEAT_Y), JString.Intern(NO_REPEAT), JString.Intern(REPEAT_X), JString.Intern(REPEAT),
            JString.Intern(LIGHTER), JString.Intern(OBLIQUE), JString.Intern(ITALIC), JString.Intern(FONT_SIZE), JString.Intern(SOLID), JString.Intern(SMALL_CAPS), JString.Intern(BOLDER), JString.Intern(BOLD), JString.Intern(VISIBLE), JString.Intern("normal"), JString.Intern(X_LARGE), JString.Intern("medium"), JString.Intern("large"), JString.Intern("larger"), JString.Intern(SMALL), JString.Intern(XX_SMALL), JString.Intern("smaller"), JString.Intern("x-small"),
            JString.Intern("xx-small"), JString.Intern("middle"), JString.Intern("absmiddle"), JString.Intern(TEXT_TOP), JString.Intern(TEXT_BOTTOM), JString.Intern("center"), JString.Intern(RIGHT), JString.Intern("left"), JString.Intern("inline-start"), JString.Intern("inline-end"), JString.Intern("bottom"), JString.Intern("baseline"), JString.Intern("justify"), JString.Intern("match-parent"), JString.Intern("top"), JString.Intern("text"), JString.Intern("angle"), JString.Intern("opacity"), JString.Intern(CLASS), JString.Intern("false"),
            JString.Intern(CHECKBOX), JString.Intern("radio"), JString.Intern("password"), JString.Intern("hidden"), JString.Intern("submit"), JString.Intern("reset"), JString.Intern("button"), JString.Intern(IMAGE), JString.Intern("file"), JString.Intern(SUBMIT), JString.Intern("signature"), JString.Intern("undefined"), JString.Intern("inherited"), JString.Intern(BLANK_LIST_ITEM), JString.Intern("none"), JString.Intern("disc"), JString.Intern("circle"), JString.Intern("square"), JString.Intern("decimal"),
            JString.Intern("lower-roman"), JString.Intern("upper-roman"), JString.Intern("lower-alpha"), JString.Intern("upper-alpha"), JString.Intern(BACKGROUND_SCROLL),
            JString.Intern(BACKGROUND_FIXED), JString.Intern(BACKGROUND_POSITION), JString.Intern(BACKGROUND_POSITION_X), JString.Intern(BACKGROUND_POSITION_Y)}));
        }

        /// <summary>
        /// Answers in three steps: align is presentational on LI, OL and UL; any other name found
        /// in A is not presentational; everything else is. Traces: (LI, "align") gives true. Any
        /// other tag with "align" falls through to A, which contains align, and gives false. Any
        /// tag with "onclick" is absent from A and gives true. Any tag with "bgcolor" gives false.
        /// </summary>
        public static bool IsPresentational(HtmlTag tag, string attName)
        {
            // The align check has to run before the A lookup. Because align is itself in A,
            // checking A first would return false for list tags too.
            if ((JString.Equals(ALIGN, ((string)attName))))
            {
                // Tags are compared with ==, so the match needs tag to be the same instance as the
                // shared LI, OL or UL field, unless HtmlTag defines its own == operator.
                if ((tag == HtmlConstants.LI) || (tag == HtmlConstants.OL) || (tag == HtmlConstants.UL))
                {
                    return true;
                }
            }
            // The lookup is a membership test over A, so the repeated entries in A make no
            // difference to the result.
            if ((CssConstants.A.Contains(((string)attName))))
            {
                return false;
            }
            // Reached for every name not in A, whatever the tag, including width, style and every
            // on- event name.
            return true;
        }
    }
}
