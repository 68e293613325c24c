/*
 * Defines the name type that the CSS engine uses for property names and keyword values, along with
 * a large set of shared instances of it. Each instance holds one trimmed, interned text, and
 * equality, hashing, ordering, printing and serialization all read only that text. The static
 * constructor enters the predefined instances into the shared synchronized names map, keyed by
 * their text. GetCSSName trims its input, looks it up in that map, and returns the registered
 * instance or creates and registers a new one, so repeated lookups of one text return one object.
 * Two further groups of static properties read fixed slots of private arrays instead of holding
 * instances of their own.
 */
using System;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using baa;
using RallaLix.Java.Io;

namespace RallaLix.Engine.Css {

    /**
    CSSName represents string constants which resemble CSS names. The CSSName
    class extends {@link CSSValue} and is used to define parameters for style
    methods and classes. CSSName guaranties the reuse for constant names what
    pays the performance gain in form of garbage reduction.
    */

    public class CSSName : CSSValue , Comparable<object>
    {
        /// <summary>
        /// The only per-instance state. Only the constructor assigns it, with the trimmed, interned
        /// text or with null. Equals, GetHashCode, ToString, Serialize and CompareTo all derive
        /// their results from this field alone.
        /// </summary>
        private string _name;

        /// <summary>
        /// Map containing all predefined CSS names.
        /// </summary>
        public static readonly Map<string, CSSName> names =
	        Collections.SynchronizedMap(new HashMap<string,CSSName>(200));

        /// <summary>
        /// Declared first among the constants. Like every constant below, it is built through the
        /// public constructor, so its text is trimmed and interned. The instance does not enter the
        /// names map until the static constructor body runs.
        /// </summary>
        public static readonly CSSName NOT_A_NAME = new CSSName(bgq.BOc());
        
        /// <summary>
        /// Each constant's text comes from a bgq call that runs once, during type initialization.
        /// If any of these calls throws, the runtime wraps the exception in a
        /// TypeInitializationException, and every later use of CSSName fails the same way.
        /// </summary>
        public static readonly CSSName FONT_FAMILY = new CSSName(bgq.jH());

        public static readonly CSSName FONT_STYLE = new CSSName(bgq.ji());

        public static readonly CSSName FONT_VARIANT = new CSSName(bgq.atK());

        public static readonly CSSName FONT_WEIGHT = new CSSName(bgq.jI());

        public static readonly CSSName FONT_SIZE = new CSSName(bgq.jh());

        public static readonly CSSName FONT = new CSSName(bgq.aqD());

        public static readonly CSSName RULES = new CSSName(bgq.asA());

        public static readonly CSSName FRAME = new CSSName(bgq.aQu());

        public static readonly CSSName COLOR = new CSSName(bgq.qf());

        public static readonly CSSName TEXT = new CSSName(bgq.KF());

        public static readonly CSSName PASSWORD = new CSSName(bgq.ahW());

        public static readonly CSSName SIGNATURE = new CSSName(bgq.BlD());

        public static readonly CSSName CELLPADDING = new CSSName(bgq.BOD());

        public static readonly CSSName CELLSPACING = new CSSName(bgq.aSZ());

        public static readonly CSSName MARGINWIDTH = new CSSName(bgq.aSv());

        public static readonly CSSName MARGINHEIGHT = new CSSName(bgq.aSU());

        /// <summary>
        /// Shorthand names such as BACKGROUND and longhand names such as BACKGROUND_COLOR are
        /// independent instances. Nothing in this class links a shorthand to its parts.
        /// </summary>
        public static readonly CSSName BACKGROUND_COLOR = new CSSName(bgq.aar());

        public static readonly CSSName BACKGROUND_IMAGE = new CSSName(bgq.aHa());

        public static readonly CSSName BACKGROUND_REPEAT = new CSSName(bgq.aJJ());

        public static readonly CSSName BACKGROUND_ATTACHMENT = new CSSName(bgq.asP());

        public static readonly CSSName BACKGROUND_POSITION = new CSSName(bgq.arv());

        public static readonly CSSName BACKGROUND = new CSSName(bgq.asd());

        public static readonly CSSName BACKGROUND_POSITION_X = new CSSName(bgq.aJI());

        public static readonly CSSName BACKGROUND_POSITION_Y = new CSSName(bgq.aJi());

        public static readonly CSSName WORD_SPACING = new CSSName(bgq.aPv());

        public static readonly CSSName LETTER_SPACING = new CSSName(bgq.aHr());

        public static readonly CSSName TEXT_DECORATION = new CSSName(bgq.att());

        public static readonly CSSName TEXT_DECORATION_U = new CSSName(bgq.BLc());

        public static readonly CSSName TEXT_DECORATION_S = new CSSName(bgq.BLD());

        public static readonly CSSName TEXT_DECORATION_O = new CSSName(bgq.BLd());

        public static readonly CSSName VERTICAL_ALIGN = new CSSName(bgq.ahO());

        public static readonly CSSName TEXT_TRANSFORM = new CSSName(bgq.aMk());

        public static readonly CSSName DATE_FORMAT = new CSSName(bgq.BOd());

        public static readonly CSSName TEXT_ALIGN = new CSSName(bgq.aHA());

        public static readonly CSSName TEXT_INDENT = new CSSName(bgq.apa());

        public static readonly CSSName LINE_HEIGHT = new CSSName(bgq.aMG());

        /// <summary>
        /// The four side names and the MARGIN shorthand are separate constants, each with its own
        /// Put in the static constructor. Code can therefore look up each side by its own text.
        /// </summary>
        public static readonly CSSName MARGIN_TOP = new CSSName(bgq.aLc());

        public static readonly CSSName MARGIN_RIGHT = new CSSName(bgq.aLD());

        public static readonly CSSName MARGIN_BOTTOM = new CSSName(bgq.aLd());

        public static readonly CSSName MARGIN_LEFT = new CSSName(bgq.aLE());

        public static readonly CSSName MARGIN = new CSSName(bgq.arz());

        public static readonly CSSName PADDING_TOP = new CSSName(bgq.aLu());

        public static readonly CSSName PADDING_RIGHT = new CSSName(bgq.aLW());

        public static readonly CSSName PADDING_BOTTOM = new CSSName(bgq.aLV());

        public static readonly CSSName PADDING_LEFT = new CSSName(bgq.aLv());

        public static readonly CSSName PADDING = new CSSName(bgq.aSA());

        /// <summary>
        /// The per-side width names here and the per-side color and style names further down are
        /// all registered separately. Changing one group does not affect the others.
        /// </summary>
        public static readonly CSSName BORDER_TOP_WIDTH = new CSSName(bgq.aht());

        public static readonly CSSName BORDER_RIGHT_WIDTH = new CSSName(bgq.ahV());

        public static readonly CSSName BORDER_BOTTOM_WIDTH = new CSSName(bgq.ahU());

        public static readonly CSSName BORDER_LEFT_WIDTH = new CSSName(bgq.ahu());

        public static readonly CSSName BORDER_WIDTH = new CSSName(bgq.arw());

        public static readonly CSSName BORDER_COLOR = new CSSName(bgq.ate());

        public static readonly CSSName BORDER_SPACING = new CSSName(bgq.arW());

        public static readonly CSSName BORDER_STYLE = new CSSName(bgq.aSy());

        public static readonly CSSName BORDER_TOP = new CSSName(bgq.arx());

        public static readonly CSSName BORDER_RIGHT = new CSSName(bgq.arY());

        public static readonly CSSName BORDER_BOTTOM = new CSSName(bgq.ary());

        public static readonly CSSName BORDER_LEFT = new CSSName(bgq.arZ());

        public static readonly CSSName BORDER_COLLAPSE = new CSSName(bgq.ahS());

        public static readonly CSSName BORDER = new CSSName(bgq.arX());

        public static readonly CSSName WIDTH = new CSSName(bgq.jX());

        public static readonly CSSName HEIGHT = new CSSName(bgq.jx());

        public static readonly CSSName MAX_WIDTH = new CSSName(bgq.ala());

        public static readonly CSSName MAX_CONTENT = new CSSName(bgq.aLY());

        public static readonly CSSName MAX_HEIGHT = new CSSName(bgq.alD());

        public static readonly CSSName FLOAT = new CSSName(bgq.akf());

        public static readonly CSSName CLEAR = new CSSName(bgq.ald());

        public static readonly CSSName DISPLAY = new CSSName(bgq.jb());

        public static readonly CSSName VISIBILITY = new CSSName(bgq.Km());

        public static readonly CSSName WHITE_SPACE = new CSSName(bgq.aMt());

        public static readonly CSSName WORD_WRAP = new CSSName(bgq.atW());

        public static readonly CSSName LIST_STYLE_TYPE = new CSSName(bgq.ajo());

        public static readonly CSSName LIST_STYLE_IMAGE = new CSSName(bgq.aMS());

        public static readonly CSSName LIST_STYLE_POSITION = new CSSName(bgq.aKi());

        public static readonly CSSName LIST_STYLE = new CSSName(bgq.atL());

        public static readonly CSSName EMPTY_CELLS = new CSSName(bgq.asV());

        public static readonly CSSName POSITION = new CSSName(bgq.aaP());

        public static readonly CSSName WRITING_MODE = new CSSName(bgq.aMz());
        
        // html attribs
        public static readonly CSSName RELATIVE_OFFSET_Y = new CSSName(bgq.BOE());

        /// <summary>
        /// These attribute-like names share the single names map with the property and value names.
        /// The map records no kind, so a given text can map to only one instance, whichever role it
        /// plays.
        /// </summary>
        public static readonly CSSName RELATIVE_OFFSET_X = new CSSName(bgq.BOe());

        public static readonly CSSName ID_ATTR = new CSSName(bgq.jl());

        public static readonly CSSName CLASS_ATTR = new CSSName(bgq.aII());

        public static readonly CSSName STYLE_ATTR = new CSSName(bgq.hR());
        
        public static readonly CSSName SELF_H_ALIGN = new CSSName(bgq.BOF());
        
        public static readonly CSSName BORDER_TOP_COLOR = new CSSName(bgq.aJM());

        public static readonly CSSName BORDER_RIGHT_COLOR = new CSSName(bgq.aJO());

        public static readonly CSSName BORDER_BOTTOM_COLOR = new CSSName(bgq.aJo());

        public static readonly CSSName BORDER_LEFT_COLOR = new CSSName(bgq.aJP());

        public static readonly CSSName BORDER_TOP_STYLE = new CSSName(bgq.aJl());

        public static readonly CSSName BORDER_RIGHT_STYLE = new CSSName(bgq.aJm());

        public static readonly CSSName BORDER_BOTTOM_STYLE = new CSSName(bgq.aJN());

        public static readonly CSSName BORDER_LEFT_STYLE = new CSSName(bgq.aJn());
        
        // PD4ML's page break indicatorTable properties
        public static readonly CSSName PD4ML_PAGE_BREAK_BORDER_TOP = new CSSName(bgq.BOf());

        /// <summary>
        /// The top and bottom variants each have their own color, style and width names. The static
        /// constructor registers all eight, so looking up any one of them returns the constant
        /// itself.
        /// </summary>
        public static readonly CSSName PD4ML_PAGE_BREAK_BORDER_BOTTOM = new CSSName(bgq.BOG());

        public static readonly CSSName PD4ML_PAGE_BREAK_BORDER_TOP_COLOR = new CSSName(bgq.BOg());

        public static readonly CSSName PD4ML_PAGE_BREAK_BORDER_BOTTOM_COLOR = new CSSName(bgq.BOH());

        public static readonly CSSName PD4ML_PAGE_BREAK_BORDER_TOP_STYLE = new CSSName(bgq.BOh());

        public static readonly CSSName PD4ML_PAGE_BREAK_BORDER_BOTTOM_STYLE = new CSSName(bgq.BOI());

        public static readonly CSSName PD4ML_PAGE_BREAK_BORDER_TOP_WIDTH = new CSSName(bgq.BOi());

        public static readonly CSSName PD4ML_PAGE_BREAK_BORDER_BOTTOM_WIDTH = new CSSName(bgq.BOJ());

        public static readonly CSSName PD4ML_NEW_PAGE_TABLE_HEADER_COPY = new CSSName(bgq.aiH());

        public static readonly CSSName TABLE_BORDER = new CSSName(bgq.BOj());
        
        // A links
        public static readonly CSSName ANCHOR_HREF = new CSSName(bgq.BOK());

        public static readonly CSSName ANCHOR_NAME = new CSSName(bgq.avd());

        public static readonly CSSName DESTINATION_NAME = new CSSName(bgq.avE());

        public static readonly CSSName ANCHOR_TITLE = new CSSName(bgq.BOk());

        public static readonly CSSName PD4ML_VISIBILITY = new CSSName(bgq.aiG());

        public static readonly CSSName PD4ML_DISPLAY = new CSSName(bgq.aif());

        public static readonly CSSName PD4ML_BOOKMARK_VISIBILITY = new CSSName(bgq.aig());

        public static readonly CSSName PD4ML_TOC_VISIBILITY = new CSSName(bgq.BOL());
        
        /// <summary>
        /// The three page-break names are registered like the others. A lookup of their text
        /// through GetCSSName returns these objects rather than fresh ones.
        /// </summary>
        public static readonly CSSName PAGE_BREAK_INSIDE = new CSSName(bgq.aac());

        public static readonly CSSName PAGE_BREAK_BEFORE = new CSSName(bgq.aks());

        public static readonly CSSName PAGE_BREAK_AFTER = new CSSName(bgq.akU());
        
        public static readonly CSSName OVERFLOW = new CSSName(bgq.atT());
        
        public static readonly CSSName TRANSFORM = new CSSName(bgq.BOl());
        
        public static readonly CSSName INLINE_AXIS = new CSSName(bgq.BOM());

        public static readonly CSSName BLOCK_AXIS = new CSSName(bgq.BOm());

        /// <summary>
        /// The writing-direction values are registered in the static constructor as well. Their
        /// lookups share instances in the same way as property names.
        /// </summary>
        public static readonly CSSName HORIZONTAL = new CSSName(bgq.BON());

        public static readonly CSSName HORIZONTAL_TB = new CSSName(bgq.ass());

        public static readonly CSSName HORIZONTAL_BT = new CSSName(bgq.BOn());

        public static readonly CSSName VERTICAL = new CSSName(bgq.amA());

        public static readonly CSSName VERTICAL_LR = new CSSName(bgq.aQB());

        public static readonly CSSName VERTICAL_RL = new CSSName(bgq.aQb());
        
        /// <summary>
        /// Value keywords from here on live in the same map as the property names above. CSSName
        /// does not distinguish a property name from a value, so one type serves both as a style
        /// key and as a style value.
        /// </summary>
        public static readonly CSSName AUTO = new CSSName(bgq.mf());

        public static readonly CSSName FIXED = new CSSName(bgq.aap());

        public static readonly CSSName INHERIT = new CSSName(bgq.aSb());

        public static readonly CSSName BASELINE = new CSSName(bgq.amf());

        public static readonly CSSName UNSET = new CSSName(bgq.aSC());

        public static readonly CSSName INITIAL = new CSSName(bgq.alG());

        public static readonly CSSName HIDDEN = new CSSName(bgq.KM());

        public static readonly CSSName NONE = new CSSName(bgq.jB());

        public static readonly CSSName AVOID = new CSSName(bgq.aab());

        public static readonly CSSName ALWAYS = new CSSName(bgq.akW());

        public static readonly CSSName NEVER = new CSSName(bgq.aih());

        public static readonly CSSName STATIC = new CSSName(bgq.are());

        public static readonly CSSName BOTH = new CSSName(bgq.mC());

        public static readonly CSSName CONTAIN = new CSSName(bgq.aJK());

        public static readonly CSSName COVER = new CSSName(bgq.aJj());

        public static readonly CSSName RELATIVE = new CSSName(bgq.alI());

        public static readonly CSSName ABSOLUTE = new CSSName(bgq.arF());

        public static readonly CSSName STICKY = new CSSName(bgq.aUO());

        public static readonly CSSName MIDDLE = new CSSName(bgq.Kt());

        public static readonly CSSName LEFT = new CSSName(bgq.mb());

        public static readonly CSSName RIGHT = new CSSName(bgq.Lg());

        public static readonly CSSName INLINE_START = new CSSName(bgq.BOO());

        public static readonly CSSName INLINE_END = new CSSName(bgq.BOo());

        public static readonly CSSName BOTTOM = new CSSName(bgq.Mn());

        public static readonly CSSName TOP = new CSSName(bgq.Mm());

        public static readonly CSSName CENTER = new CSSName(bgq.Lf());

        public static readonly CSSName JUSTIFY = new CSSName(bgq.aHg());

        public static readonly CSSName MATCH_PARENT = new CSSName(bgq.aUL());

        public static readonly CSSName NORMAL = new CSSName(bgq.akc());

        public static readonly CSSName PLAINTEXT = new CSSName(bgq.aqA());

        public static readonly CSSName ITALIC = new CSSName(bgq.KX());

        public static readonly CSSName THIN = new CSSName(bgq.aJq());

        public static readonly CSSName BOLD = new CSSName(bgq.Kx());

        public static readonly CSSName BOLDER = new CSSName(bgq.arD());

        public static readonly CSSName MEDIUM = new CSSName(bgq.amF());

        public static readonly CSSName LARGER = new CSSName(bgq.aUH());

        public static readonly CSSName SMALLER = new CSSName(bgq.aUg());

        public static readonly CSSName PRE = new CSSName(bgq.aMU());

        public static readonly CSSName NOWRAP = new CSSName(bgq.amC());

        public static readonly CSSName PRE_WRAP = new CSSName(bgq.aMu());

        public static readonly CSSName PRE_LINE = new CSSName(bgq.aPW());

        public static readonly CSSName BREAK_SPACES = new CSSName(bgq.aMV());

        public static readonly CSSName ELLIPSIS = new CSSName(bgq.up());

        public static readonly CSSName SUB = new CSSName(bgq.gw());

        public static readonly CSSName SUPER = new CSSName(bgq.mU());

        public static readonly CSSName LINE_THROUGH = new CSSName(bgq.ahG());

        public static readonly CSSName UNDERLINE = new CSSName(bgq.QU());

        public static readonly CSSName OVERLINE = new CSSName(bgq.aKF());

        public static readonly CSSName TRANSPARENT = new CSSName(bgq.ajb());

        public static readonly CSSName SOLID = new CSSName(bgq.qU());

        public static readonly CSSName OUTSET = new CSSName(bgq.ahq());

        public static readonly CSSName INSET = new CSSName(bgq.qV());

        public static readonly CSSName BLINK = new CSSName(bgq.BOP());

        public static readonly CSSName DOTTED = new CSSName(bgq.aDt());

        public static readonly CSSName IMAGE = new CSSName(bgq.gB());

        public static readonly CSSName CHECKBOX = new CSSName(bgq.aHJ());

        public static readonly CSSName RADIO = new CSSName(bgq.aHh());

        public static readonly CSSName REPEAT = new CSSName(bgq.aPE());

        public static readonly CSSName REPEAT_X = new CSSName(bgq.aJg());

        public static readonly CSSName REPEAT_Y = new CSSName(bgq.aJH());

        public static readonly CSSName NO_REPEAT = new CSSName(bgq.aJh());

        public static readonly CSSName SCALE_X = new CSSName(bgq.BOp());

        public static readonly CSSName SCALE_Y = new CSSName(bgq.BOQ());

        public static readonly CSSName SCALE_XY = new CSSName(bgq.BOq());

        public static readonly CSSName SUBMIT = new CSSName(bgq.aKQ());

        public static readonly CSSName RESET = new CSSName(bgq.aIW());

        public static readonly CSSName ROTATE = new CSSName(bgq.aIX());

        public static readonly CSSName LANDSCAPE = new CSSName(bgq.aIx());

        public static readonly CSSName PORTRAIT = new CSSName(bgq.aIY());

        public static readonly CSSName BUTTON = new CSSName(bgq.aKE());

        public static readonly CSSName EMBED = new CSSName(bgq.aKL());

        public static readonly CSSName RTL = new CSSName(bgq.aHG());

        public static readonly CSSName LTR = new CSSName(bgq.asS());

        public static readonly CSSName ISOLATE = new CSSName(bgq.aPt());

        public static readonly CSSName BIDI_OVERRIDE = new CSSName(bgq.BOR());

        public static readonly CSSName CITE = new CSSName(bgq.aRA());

        public static readonly CSSName SEPARATE = new CSSName(bgq.asu());

        public static readonly CSSName START = new CSSName(bgq.Ku());

        public static readonly CSSName END = new CSSName(bgq.KU());

        public static readonly CSSName COLLAPSE = new CSSName(bgq.ahs());

        public static readonly CSSName CONTENT_BOX = new CSSName(bgq.aJk());

        public static readonly CSSName BORDER_BOX = new CSSName(bgq.aJf());

        public static readonly CSSName OPEN_QUOTE = new CSSName(bgq.aMp());

        public static readonly CSSName CLOSE_QUOTE = new CSSName(bgq.aMQ());

        public static readonly CSSName DISC = new CSSName(bgq.aMr());

        public static readonly CSSName CIRCLE = new CSSName(bgq.jT());

        public static readonly CSSName SQUARE = new CSSName(bgq.je());

        /// <summary>
        /// Each list-numbering style is its own instance. Code that tests which style applies can
        /// compare against these constants, using Equals or object identity for texts obtained
        /// through GetCSSName.
        /// </summary>
        public static readonly CSSName DECIMAL = new CSSName(bgq.akC());

        public static readonly CSSName DECIMAL_LEADING_ZERO = new CSSName(bgq.apI());

        public static readonly CSSName LOWER_ROMAN = new CSSName(bgq.apk());

        public static readonly CSSName UPPER_ROMAN = new CSSName(bgq.apL());

        public static readonly CSSName LOWER_GREEK = new CSSName(bgq.apl());

        public static readonly CSSName LOWER_LATIN = new CSSName(bgq.apJ());

        public static readonly CSSName UPPER_LATIN = new CSSName(bgq.apK());

        public static readonly CSSName LOWER_ALPHA = new CSSName(bgq.api());

        public static readonly CSSName UPPER_ALPHA = new CSSName(bgq.apj());

        public static readonly CSSName a = new CSSName(bgq.Ut());

        public static readonly CSSName erf = new CSSName(bgq.UO());

        public static readonly CSSName i = new CSSName(bgq.UW());

        public static readonly CSSName I = new CSSName(bgq.qq());

        public static readonly CSSName OUTSIDE = new CSSName(bgq.asU());

        public static readonly CSSName INSIDE = new CSSName(bgq.aKJ());

        public static readonly CSSName FILL_AVAILABLE_INLINE = new CSSName(bgq.BOr());

        public static readonly CSSName INLINE = new CSSName(bgq.alj());

        public static readonly CSSName BLOCK = new CSSName(bgq.ali());

        public static readonly CSSName FLEX = new CSSName(bgq.alL());

        public static readonly CSSName BOX = new CSSName(bgq.asL());

        public static readonly CSSName BOX_FLEX = new CSSName(bgq.BOS());

        public static readonly CSSName GRID = new CSSName(bgq.alM());

        public static readonly CSSName TABLE = new CSSName(bgq.alJ());

        public static readonly CSSName TABLE_ROW = new CSSName(bgq.alo());

        public static readonly CSSName TABLE_CAPTION = new CSSName(bgq.alp());

        public static readonly CSSName TABLE_COLUMN = new CSSName(bgq.alQ());

        public static readonly CSSName TABLE_COLUMN_GROUP = new CSSName(bgq.alq());

        public static readonly CSSName TABLE_ROW_GROUP = new CSSName(bgq.alN());

        public static readonly CSSName TABLE_HEADER_GROUP = new CSSName(bgq.aln());

        public static readonly CSSName TABLE_FOOTER_GROUP = new CSSName(bgq.alO());

        public static readonly CSSName TABLE_CELL = new CSSName(bgq.alP());

        public static readonly CSSName LIST_ITEM = new CSSName(bgq.alR());

        public static readonly CSSName INLINE_BLOCK = new CSSName(bgq.als());

        public static readonly CSSName INLINE_FLEX = new CSSName(bgq.all());

        public static readonly CSSName INLINE_TABLE = new CSSName(bgq.alK());

        public static readonly CSSName INLINE_GRID = new CSSName(bgq.alm());

        public static readonly CSSName RUN_IN = new CSSName(bgq.aUI());

        /// <summary>
        /// The flex-layout values follow the same pattern: they are built through the constructor
        /// and registered in the static constructor.
        /// </summary>
        public static readonly CSSName ROW = new CSSName(bgq.ajQ());

        public static readonly CSSName ROW_REVERSE = new CSSName(bgq.BOs());

        public static readonly CSSName COLUMN = new CSSName(bgq.aDe());

        public static readonly CSSName COLUMN_REVERSE = new CSSName(bgq.apg());

        public static readonly CSSName WRAP = new CSSName(bgq.atM());

        public static readonly CSSName WRAP_REVERSE = new CSSName(bgq.amc());

        public static readonly CSSName STRETCH = new CSSName(bgq.alC());

        public static readonly CSSName FLEX_START = new CSSName(bgq.akg());

        public static readonly CSSName FLEX_END = new CSSName(bgq.akG());

        public static readonly CSSName SPACE_AROUND = new CSSName(bgq.amJ());

        public static readonly CSSName SPACE_BETWEEN = new CSSName(bgq.ami());

        public static readonly CSSName SPACE_EVENLY = new CSSName(bgq.amj());

        /// <summary>
        /// Registers each predefined constant under its own text, so that GetCSSName hands back
        /// these very instances instead of building new ones. C# runs every static field
        /// initializer, in textual order, before this body, so the map and all constants already
        /// exist when these Put calls run. A constant's constructor never touches the map, so a
        /// constant declared above counts as registered only if it has a Put here. Without one,
        /// looking up its text through GetCSSName creates and registers a separate instance that
        /// matches it only through Equals. When adding a constant, add its Put here as well. If two
        /// constants ever carried the same text, the later Put would replace the earlier entry, and
        /// only the later instance would be shared.
        /// </summary>
        /// <summary>
        /// Names the renderers read whose texts are hidden like the bgq ones above; nothing fills
        /// these slots in this source.
        /// </summary>
        private static CSSName[] hidden;

        /// <summary>
        /// Each of these properties is expression-bodied, so every read indexes the array afresh at
        /// call time. The slot number is the only link between a property and its value, so
        /// renumbering slots changes what existing properties return. A new entry needs its own
        /// unused index.
        /// </summary>
        public static CSSName BOOKMARK_LEVEL => hidden[0];
        public static CSSName BOOKMARK_OPEN => hidden[1];
        public static CSSName BOOKMARK_REF => hidden[2];
        public static CSSName DEFAULT => hidden[3];
        public static CSSName DOCX_ENDNOTE_REF_RUN_ENVELOPMENT => hidden[4];
        public static CSSName DOCX_FOOTNOTE_REF_RUN_ENVELOPMENT => hidden[5];
        public static CSSName DOCX_HAS_FOOT_OR_END_NOTE_REFS => hidden[6];
        public static CSSName DefaultsReferenceIdAttribute => hidden[7];
        public static CSSName ENDNOTE_ID => hidden[8];
        public static CSSName EXCLUDE_FROM_BOOKMARKS => hidden[9];
        public static CSSName FOOTNOTE_ID => hidden[10];
        public static CSSName INDENT => hidden[11];
        public static CSSName INTERNAL_ID => hidden[12];
        public static CSSName INTERNAL_OPACITY => hidden[13];
        public static CSSName LISTENER => hidden[14];
        public static CSSName LIST_ITEM_NUMBER => hidden[15];
        public static CSSName PD4ML_FORM_FIELD_FONT_NAME => hidden[16];
        public static CSSName RENDERER_NAME => hidden[17];
        public static CSSName XREF_ID => hidden[18];
        public static CSSName BGWMRCF => hidden[19];
        public static CSSName COUNTER_RESET => hidden[20];
        public static CSSName DESTINATION => hidden[21];
        public static CSSName MARGIN_INLINE_END => hidden[22];
        public static CSSName MARGIN_INLINE_START => hidden[23];
        public static CSSName PADDING_INLINE_END => hidden[24];
        public static CSSName PADDING_INLINE_START => hidden[25];
        public static CSSName SCROLLBAR_COLOR => hidden[26];

        /// <summary>
        /// Hidden texts the renderers compare or append as strings; nothing fills these slots either.
        /// </summary>
        private static string[] hiddenText;

        /// <summary>
        /// These properties hand back plain strings, not CSSName instances. Their values therefore
        /// skip the constructor's trimming and interning and never enter the names map. Each slot
        /// index is fixed, just as for the CSSName slots above.
        /// </summary>
        public static string ABSBOTTOM => hiddenText[0];
        public static string ALIGN_TEXT_TOP => hiddenText[1];
        public static string ALIGN_TOP => hiddenText[2];
        public static string AlignMiddle => hiddenText[3];
        public static string CELL_TAG_END => hiddenText[4];
        public static string CNT_IMG => hiddenText[5];
        public static string Center => hiddenText[6];
        public static string DUMP_LINE_END => hiddenText[7];
        public static string Desc => hiddenText[8];
        public static string Footer => hiddenText[9];
        public static string GREATER_THAN_SIGN => hiddenText[10];
        public static string HEIGHT_LABEL => hiddenText[11];
        public static string NEW => hiddenText[12];
        public static string NULL_TAG => hiddenText[13];
        public static string SMALLER_THAN_SIGN => hiddenText[14];
        public static string TEXTTOP => hiddenText[15];
        public static string Track => hiddenText[16];
        public static string UTF_8 => hiddenText[17];
        public static string Xmp => hiddenText[18];
        public static string Y => hiddenText[19];

        /// <summary>
        /// Because this class declares an explicit static constructor, the runtime runs it exactly
        /// once, after all static field initializers and before the first instance is created or
        /// any static member is used. Other threads touching the type meanwhile wait for it. The
        /// keys come from ToString, that is, from the text the constructor already trimmed.
        /// Example: a constant built from "  foo " is stored and keyed as "foo", and
        /// GetCSSName("foo ") trims to "foo" and finds it.
        /// </summary>
        static CSSName() {
            // Each Put uses the constant's own ToString as the key. The key therefore always
            // equals the text that Equals and GetHashCode read for that instance.
            names.Put(NORMAL.ToString(), NORMAL);
            names.Put(PRE.ToString(), PRE);
            names.Put(SUB.ToString(), SUB);
            names.Put(SUPER.ToString(), SUPER);
            names.Put(LINE_THROUGH.ToString(), LINE_THROUGH);
            names.Put(DECIMAL.ToString(), DECIMAL);
            names.Put(DECIMAL_LEADING_ZERO.ToString(), DECIMAL_LEADING_ZERO);
            names.Put(LOWER_ROMAN.ToString(), LOWER_ROMAN);
            names.Put(UPPER_ROMAN.ToString(), UPPER_ROMAN);
            names.Put(LOWER_GREEK.ToString(), LOWER_GREEK);
            names.Put(LOWER_LATIN.ToString(), LOWER_LATIN);
            names.Put(UPPER_LATIN.ToString(), UPPER_LATIN);
            names.Put(LOWER_ALPHA.ToString(), LOWER_ALPHA);
            names.Put(UPPER_ALPHA.ToString(), UPPER_ALPHA);
            names.Put(a.ToString(), a);
            names.Put(erf.ToString(), erf);
            names.Put(i.ToString(), i);
            names.Put(I.ToString(), I);
            names.Put(INSIDE.ToString(), INSIDE);
            names.Put(OUTSIDE.ToString(), OUTSIDE);
            names.Put(CONTAIN.ToString(), CONTAIN);
            names.Put(COVER.ToString(), COVER);
            names.Put(TRANSPARENT.ToString(), TRANSPARENT);
            names.Put(UNDERLINE.ToString(), UNDERLINE);
            names.Put(OVERLINE.ToString(), OVERLINE);
            names.Put(CENTER.ToString(), CENTER);
            names.Put(JUSTIFY.ToString(), JUSTIFY);
            names.Put(MATCH_PARENT.ToString(), MATCH_PARENT);
            names.Put(NONE.ToString(), NONE);
            names.Put(SOLID.ToString(), SOLID);
            names.Put(AVOID.ToString(), AVOID);
            names.Put(NEVER.ToString(), NEVER);
            names.Put(ALWAYS.ToString(), ALWAYS);
            names.Put(IMAGE.ToString(), IMAGE);
            names.Put(CHECKBOX.ToString(), CHECKBOX);
            names.Put(RADIO.ToString(), RADIO);
            names.Put(SUBMIT.ToString(), SUBMIT);
            names.Put(RESET.ToString(), RESET);
            names.Put(ROTATE.ToString(), ROTATE);
            names.Put(BUTTON.ToString(), BUTTON);
            names.Put(OUTSET.ToString(), OUTSET);
            names.Put(HIDDEN.ToString(), HIDDEN);
            names.Put(REPEAT.ToString(), REPEAT);
            names.Put(REPEAT_X.ToString(), REPEAT_X);
            names.Put(REPEAT_Y.ToString(), REPEAT_Y);
            names.Put(NO_REPEAT.ToString(), NO_REPEAT);
            names.Put(SCALE_X.ToString(), SCALE_X);
            names.Put(SCALE_Y.ToString(), SCALE_Y);
            names.Put(SCALE_XY.ToString(), SCALE_XY);
            names.Put(RTL.ToString(), RTL);
            names.Put(EMBED.ToString(), EMBED);
            names.Put(LTR.ToString(), LTR);
            names.Put(ISOLATE.ToString(), ISOLATE);
            names.Put(BIDI_OVERRIDE.ToString(), BIDI_OVERRIDE);
            names.Put(PLAINTEXT.ToString(), PLAINTEXT);
            names.Put(BLOCK.ToString(), BLOCK);
            names.Put(ITALIC.ToString(), ITALIC);
            names.Put(CITE.ToString(), CITE);
            names.Put(THIN.ToString(), THIN);
            names.Put(BOLD.ToString(), BOLD);
            names.Put(MEDIUM.ToString(), MEDIUM);
            names.Put(SEPARATE.ToString(), SEPARATE);
            names.Put(LEFT.ToString(), LEFT);
            names.Put(RIGHT.ToString(), RIGHT);
            names.Put(INLINE_START.ToString(), INLINE_START);
            names.Put(INLINE_END.ToString(), INLINE_END);
            names.Put(END.ToString(), END);
            names.Put(START.ToString(), START);
            names.Put(INSET.ToString(), INSET);
            names.Put(COLLAPSE.ToString(), COLLAPSE);
            names.Put(TABLE_CAPTION.ToString(), TABLE_CAPTION);
            names.Put(BORDER_BOX.ToString(), BORDER_BOX);
            names.Put(CONTENT_BOX.ToString(), CONTENT_BOX);
            names.Put(FIXED.ToString(), FIXED);
            names.Put(RELATIVE.ToString(), RELATIVE);
            names.Put(ABSOLUTE.ToString(), ABSOLUTE);
            names.Put(STICKY.ToString(), STICKY);
            names.Put(AUTO.ToString(), AUTO);
            names.Put(INLINE.ToString(), INLINE);
            names.Put(INLINE_TABLE.ToString(), INLINE_TABLE);
            names.Put(INLINE_BLOCK.ToString(), INLINE_BLOCK);
            names.Put(INLINE_FLEX.ToString(), INLINE_FLEX);
            names.Put(FLEX.ToString(), FLEX);
            names.Put(BOX.ToString(), BOX);
            names.Put(BOX_FLEX.ToString(), BOX_FLEX);
            names.Put(INLINE_GRID.ToString(), INLINE_GRID);
            names.Put(GRID.ToString(), GRID);
            names.Put(RUN_IN.ToString(), RUN_IN);
            names.Put(TABLE.ToString(), TABLE);
            names.Put(TABLE_ROW.ToString(), TABLE_ROW);
            names.Put(INHERIT.ToString(), INHERIT);
            names.Put(UNSET.ToString(), UNSET);
            names.Put(INITIAL.ToString(), INITIAL);
            names.Put(BASELINE.ToString(), BASELINE);
            names.Put(TABLE_COLUMN.ToString(), TABLE_COLUMN);
            names.Put(TABLE_COLUMN_GROUP.ToString(), TABLE_COLUMN_GROUP);
            names.Put(TABLE_ROW_GROUP.ToString(), TABLE_ROW_GROUP);
            names.Put(MIDDLE.ToString(), MIDDLE);
            names.Put(TABLE_HEADER_GROUP.ToString(), TABLE_HEADER_GROUP);
            names.Put(TABLE_FOOTER_GROUP.ToString(), TABLE_FOOTER_GROUP);
            names.Put(TABLE_CELL.ToString(), TABLE_CELL);
            names.Put(OPEN_QUOTE.ToString(), OPEN_QUOTE);
            names.Put(CLOSE_QUOTE.ToString(), CLOSE_QUOTE);
            names.Put(BOLDER.ToString(), BOLDER);
            names.Put(BLINK.ToString(), BLINK);
            names.Put(LARGER.ToString(), LARGER);
            names.Put(SMALLER.ToString(), SMALLER);
            names.Put(NOWRAP.ToString(), NOWRAP);
            names.Put(PRE_WRAP.ToString(), PRE_WRAP);
            names.Put(PRE_LINE.ToString(), PRE_LINE);
            names.Put(BREAK_SPACES.ToString(), BREAK_SPACES);
            names.Put(DOTTED.ToString(), DOTTED);
            names.Put(DISC.ToString(), DISC);
            names.Put(LIST_ITEM.ToString(), LIST_ITEM);
            names.Put(CIRCLE.ToString(), CIRCLE);
            names.Put(SQUARE.ToString(), SQUARE);
            names.Put(STATIC.ToString(), STATIC);
            names.Put(BOTTOM.ToString(), BOTTOM);
            names.Put(TOP.ToString(), TOP);
            names.Put(BOTH.ToString(), BOTH);
            names.Put(FONT_FAMILY.ToString(), FONT_FAMILY);
            names.Put(FONT_STYLE.ToString(), FONT_STYLE);
            names.Put(FONT_VARIANT.ToString(), FONT_VARIANT);
            names.Put(FONT_WEIGHT.ToString(), FONT_WEIGHT);
            names.Put(FONT_SIZE.ToString(), FONT_SIZE);
            names.Put(FONT.ToString(), FONT);
            names.Put(RULES.ToString(), RULES);
            names.Put(FRAME.ToString(), FRAME);
            names.Put(INLINE_AXIS.ToString(), INLINE_AXIS);
            names.Put(BLOCK_AXIS.ToString(), BLOCK_AXIS);
            names.Put(HORIZONTAL.ToString(), HORIZONTAL);
            names.Put(HORIZONTAL_BT.ToString(), HORIZONTAL_BT);
            names.Put(HORIZONTAL_TB.ToString(), HORIZONTAL_TB);
            names.Put(VERTICAL.ToString(), VERTICAL);
            names.Put(VERTICAL_LR.ToString(), VERTICAL_LR);
            names.Put(VERTICAL_RL.ToString(), VERTICAL_RL);
            names.Put(COLOR.ToString(), COLOR);
            names.Put(TEXT.ToString(), TEXT);
            names.Put(PASSWORD.ToString(), PASSWORD);
            names.Put(SIGNATURE.ToString(), SIGNATURE);
            names.Put(CELLPADDING.ToString(), CELLPADDING);
            names.Put(CELLSPACING.ToString(), CELLSPACING);
            names.Put(MARGINWIDTH.ToString(), MARGINWIDTH);
            names.Put(MARGINHEIGHT.ToString(), MARGINHEIGHT);
            names.Put(BACKGROUND_COLOR.ToString(), BACKGROUND_COLOR);
            names.Put(BACKGROUND_IMAGE.ToString(), BACKGROUND_IMAGE);
            names.Put(BACKGROUND_REPEAT.ToString(), BACKGROUND_REPEAT);
            names.Put(BACKGROUND_ATTACHMENT.ToString(), BACKGROUND_ATTACHMENT);
            names.Put(BACKGROUND_POSITION.ToString(), BACKGROUND_POSITION);
            names.Put(BACKGROUND.ToString(), BACKGROUND);
            names.Put(BACKGROUND_POSITION_X.ToString(), BACKGROUND_POSITION_X);
            names.Put(BACKGROUND_POSITION_Y.ToString(), BACKGROUND_POSITION_Y);
            names.Put(WORD_SPACING.ToString(), WORD_SPACING);
            names.Put(LETTER_SPACING.ToString(), LETTER_SPACING);
            names.Put(TEXT_DECORATION.ToString(), TEXT_DECORATION);
            names.Put(TEXT_DECORATION_U.ToString(), TEXT_DECORATION_U);
            names.Put(TEXT_DECORATION_S.ToString(), TEXT_DECORATION_S);
            names.Put(TEXT_DECORATION_O.ToString(), TEXT_DECORATION_O);
            names.Put(VERTICAL_ALIGN.ToString(), VERTICAL_ALIGN);
            names.Put(TEXT_TRANSFORM.ToString(), TEXT_TRANSFORM);
            names.Put(DATE_FORMAT.ToString(), DATE_FORMAT);
            names.Put(TEXT_ALIGN.ToString(), TEXT_ALIGN);
            names.Put(TEXT_INDENT.ToString(), TEXT_INDENT);
            names.Put(LINE_HEIGHT.ToString(), LINE_HEIGHT);
            names.Put(MARGIN_TOP.ToString(), MARGIN_TOP);
            names.Put(MARGIN_RIGHT.ToString(), MARGIN_RIGHT);
            names.Put(MARGIN_BOTTOM.ToString(), MARGIN_BOTTOM);
            names.Put(MARGIN_LEFT.ToString(), MARGIN_LEFT);
            names.Put(MARGIN.ToString(), MARGIN);
            names.Put(PADDING_TOP.ToString(), PADDING_TOP);
            names.Put(PADDING_RIGHT.ToString(), PADDING_RIGHT);
            names.Put(PADDING_BOTTOM.ToString(), PADDING_BOTTOM);
            names.Put(PADDING_LEFT.ToString(), PADDING_LEFT);
            names.Put(PADDING.ToString(), PADDING);
            names.Put(BORDER_TOP_WIDTH.ToString(), BORDER_TOP_WIDTH);
            names.Put(BORDER_RIGHT_WIDTH.ToString(), BORDER_RIGHT_WIDTH);
            names.Put(BORDER_BOTTOM_WIDTH.ToString(), BORDER_BOTTOM_WIDTH);
            names.Put(BORDER_LEFT_WIDTH.ToString(), BORDER_LEFT_WIDTH);
            names.Put(BORDER_WIDTH.ToString(), BORDER_WIDTH);
            names.Put(BORDER_COLOR.ToString(), BORDER_COLOR);
            names.Put(BORDER_SPACING.ToString(), BORDER_SPACING);
            names.Put(BORDER_STYLE.ToString(), BORDER_STYLE);
            names.Put(BORDER_TOP.ToString(), BORDER_TOP);
            names.Put(BORDER_RIGHT.ToString(), BORDER_RIGHT);
            names.Put(BORDER_BOTTOM.ToString(), BORDER_BOTTOM);
            names.Put(BORDER_LEFT.ToString(), BORDER_LEFT);
            names.Put(BORDER_COLLAPSE.ToString(), BORDER_COLLAPSE);
            names.Put(BORDER.ToString(), BORDER);
            names.Put(WIDTH.ToString(), WIDTH);
            names.Put(HEIGHT.ToString(), HEIGHT);
            names.Put(MAX_WIDTH.ToString(), MAX_WIDTH);
            names.Put(MAX_CONTENT.ToString(), MAX_CONTENT);
            names.Put(MAX_HEIGHT.ToString(), MAX_HEIGHT);
            names.Put(FLOAT.ToString(), FLOAT);
            names.Put(CLEAR.ToString(), CLEAR);
            names.Put(DISPLAY.ToString(), DISPLAY);
            names.Put(VISIBILITY.ToString(), VISIBILITY);
            names.Put(WHITE_SPACE.ToString(), WHITE_SPACE);
            names.Put(WORD_WRAP.ToString(), WORD_WRAP);
            names.Put(LIST_STYLE_TYPE.ToString(), LIST_STYLE_TYPE);
            names.Put(LIST_STYLE_IMAGE.ToString(), LIST_STYLE_IMAGE);
            names.Put(LIST_STYLE_POSITION.ToString(), LIST_STYLE_POSITION);
            names.Put(LIST_STYLE.ToString(), LIST_STYLE);
            names.Put(EMPTY_CELLS.ToString(), EMPTY_CELLS);
            names.Put(POSITION.ToString(), POSITION);
            names.Put(WRITING_MODE.ToString(), WRITING_MODE);
            names.Put(RELATIVE_OFFSET_Y.ToString(), RELATIVE_OFFSET_Y);
            names.Put(RELATIVE_OFFSET_X.ToString(), RELATIVE_OFFSET_X);
            names.Put(ID_ATTR.ToString(), ID_ATTR);
            names.Put(CLASS_ATTR.ToString(), CLASS_ATTR);
            names.Put(STYLE_ATTR.ToString(), STYLE_ATTR);
            names.Put(SELF_H_ALIGN.ToString(), SELF_H_ALIGN);
            names.Put(BORDER_TOP_COLOR.ToString(), BORDER_TOP_COLOR);
            names.Put(BORDER_RIGHT_COLOR.ToString(), BORDER_RIGHT_COLOR);
            names.Put(BORDER_BOTTOM_COLOR.ToString(), BORDER_BOTTOM_COLOR);
            names.Put(BORDER_LEFT_COLOR.ToString(), BORDER_LEFT_COLOR);
            names.Put(BORDER_TOP_STYLE.ToString(), BORDER_TOP_STYLE);
            names.Put(BORDER_RIGHT_STYLE.ToString(), BORDER_RIGHT_STYLE);
            names.Put(BORDER_BOTTOM_STYLE.ToString(), BORDER_BOTTOM_STYLE);
            names.Put(BORDER_LEFT_STYLE.ToString(), BORDER_LEFT_STYLE);
            names.Put(PD4ML_PAGE_BREAK_BORDER_TOP.ToString(), PD4ML_PAGE_BREAK_BORDER_TOP);
            names.Put(PD4ML_PAGE_BREAK_BORDER_BOTTOM.ToString(), PD4ML_PAGE_BREAK_BORDER_BOTTOM);
            names.Put(PD4ML_PAGE_BREAK_BORDER_TOP_COLOR.ToString(), PD4ML_PAGE_BREAK_BORDER_TOP_COLOR);
            names.Put(PD4ML_PAGE_BREAK_BORDER_BOTTOM_COLOR.ToString(), PD4ML_PAGE_BREAK_BORDER_BOTTOM_COLOR);
            names.Put(PD4ML_PAGE_BREAK_BORDER_TOP_STYLE.ToString(), PD4ML_PAGE_BREAK_BORDER_TOP_STYLE);
            names.Put(PD4ML_PAGE_BREAK_BORDER_BOTTOM_STYLE.ToString(), PD4ML_PAGE_BREAK_BORDER_BOTTOM_STYLE);
            names.Put(PD4ML_PAGE_BREAK_BORDER_TOP_WIDTH.ToString(), PD4ML_PAGE_BREAK_BORDER_TOP_WIDTH);
            names.Put(PD4ML_PAGE_BREAK_BORDER_BOTTOM_WIDTH.ToString(), PD4ML_PAGE_BREAK_BORDER_BOTTOM_WIDTH);
            // This call is split over two lines but follows the same key-from-ToString pattern as
            // every other entry.
            names.Put(PD4ML_NEW_PAGE_TABLE_HEADER_COPY.ToString(),
                PD4ML_NEW_PAGE_TABLE_HEADER_COPY);
            names.Put(TABLE_BORDER.ToString(), TABLE_BORDER);
            names.Put(ANCHOR_HREF.ToString(), ANCHOR_HREF);
            names.Put(ANCHOR_NAME.ToString(), ANCHOR_NAME);
            names.Put(DESTINATION_NAME.ToString(), DESTINATION_NAME);
            names.Put(ANCHOR_TITLE.ToString(), ANCHOR_TITLE);
            names.Put(PD4ML_VISIBILITY.ToString(), PD4ML_VISIBILITY);
            names.Put(PD4ML_DISPLAY.ToString(), PD4ML_DISPLAY);
            names.Put(PD4ML_BOOKMARK_VISIBILITY.ToString(), PD4ML_BOOKMARK_VISIBILITY);
            names.Put(PD4ML_TOC_VISIBILITY.ToString(), PD4ML_TOC_VISIBILITY);
            names.Put(PAGE_BREAK_INSIDE.ToString(), PAGE_BREAK_INSIDE);
            names.Put(PAGE_BREAK_BEFORE.ToString(), PAGE_BREAK_BEFORE);
            names.Put(PAGE_BREAK_AFTER.ToString(), PAGE_BREAK_AFTER);
            names.Put(OVERFLOW.ToString(), OVERFLOW);
            names.Put(ELLIPSIS.ToString(), ELLIPSIS);
            names.Put(FILL_AVAILABLE_INLINE.ToString(), FILL_AVAILABLE_INLINE);
            names.Put(TRANSFORM.ToString(), TRANSFORM);
            names.Put(ROW.ToString(), ROW);
            names.Put(ROW_REVERSE.ToString(), ROW_REVERSE);
            names.Put(COLUMN.ToString(), COLUMN);
            names.Put(COLUMN_REVERSE.ToString(), COLUMN_REVERSE);
            names.Put(WRAP.ToString(), WRAP);
            names.Put(WRAP_REVERSE.ToString(), WRAP_REVERSE);
            names.Put(STRETCH.ToString(), STRETCH);
            names.Put(FLEX_START.ToString(), FLEX_START);
            names.Put(FLEX_END.ToString(), FLEX_END);
            names.Put(SPACE_AROUND.ToString(), SPACE_AROUND);
            names.Put(SPACE_BETWEEN.ToString(), SPACE_BETWEEN);
            names.Put(SPACE_EVENLY.ToString(), SPACE_EVENLY);
        }

        /// <summary>
        /// Because the constructor is public, callers can build instances outside the map. Such an
        /// instance is Equal to the registered one with the same text and has the same hash, but it
        /// is a different object, so only Equals can match them.
        /// </summary>
        public CSSName(string name) {
            // The text is trimmed first and then passed through JString.Intern. For example, "
            // foo " is stored as the same interned "foo" that "foo" would give. A null argument
            // stays null, and Equals handles that case in its own branch.
            this._name = name != null ? JString.Intern(JString.Trim(name)) : null;
        }

        /// <summary>
        /// Writes the stored text exactly, with no quoting or escaping. The output is the trimmed
        /// form, not the text the caller originally passed in.
        /// </summary>
        public override void Serialize(PrintWriter out_) {
            out_.Print(_name);
        }

        /// <summary>
        /// The hash derives only from _name, as Equals does. Two instances with equal text, such as
        /// a registered constant and one built directly with the constructor, therefore land in the
        /// same hash bucket and match.
        /// </summary>
        public override int GetHashCode() {
            return JObject.HashCodeOf(_name);
        }

        /// <summary>
        /// Returns the stored, trimmed text, or null for an instance built from null. The static
        /// constructor uses this value as each constant's map key.
        /// </summary>
        public override string ToString() {
            return _name;
        }

        public override bool Equals(object obj) {
            // The identity shortcut returns true without reading _name. This is the usual path
            // when both sides came from the names map.
            if (obj == this) {
                return true;
            }

            // A null argument also lands here, because the is test is false for null. Equals(null)
            // therefore returns false and never reads the other object's name.
            if (!(obj is CSSName)) {
                return false;
            }

            // The cast cannot fail, because the is check above has already accepted the object as
            // a CSSName.
            CSSName anObj = (CSSName) obj;
            // A null name is equal only to another null name. Otherwise the texts are compared
            // through JString.Equals. Example: an instance built from "  foo " equals one built
            // from "foo", because both stored "foo".
            return this._name != null
                ? JString.Equals(_name, anObj._name)
                : anObj._name == null;
        }

        /// <summary>
        /// Returns unique copy of CSSName for given string.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static CSSName GetCSSName(string name) {
            // A null input is replaced by the text that bgq.M returns before any trimming or
            // lookup. A null argument therefore reaches the map under that text and never as a
            // null key.
            if (name == null) {
                name = bgq.M();
            }

            // Trimming before the lookup makes " foo", "foo " and "foo" share one map entry. That
            // key matches the trimmed text the constructor stores in a new instance.
            name = JString.Trim(name);
            // The lookup and the Put below are two separate calls on the synchronized map, not a
            // single combined operation.
            CSSName constName = (CSSName) names.Get(name);

            // A miss creates and registers a new instance under the trimmed key. Example: the
            // first GetCSSName(" foo ") trims to "foo", misses, creates an instance and stores it.
            // A later GetCSSName("foo") hits and returns that same object.
            if (constName == null) {
                // The constructor trims again, which has no effect on text that is already
                // trimmed, and interns the text before storing it.
                constName = new CSSName(name);
                // Nothing in this class removes entries, so each distinct text passed to this
                // method stays in the map from then on.
                names.Put(name, constName);
            }

            // The result comes either from the map or from the constructor on a miss. Text
            // registered by the static constructor therefore returns the predefined constant
            // itself.
            return constName;
        }

        /// <summary>
        /// Implements Comparable&lt;object&gt;, so an instance can be ordered against any object,
        /// not only against another CSSName.
        /// </summary>
        public virtual int CompareTo(object o) {
            // The same instance compares as 0 without reading either name.
            if (o == this) {
                return 0;
            }

            if (o is CSSName) {
                // Two names are ordered by their stored texts through JString.CompareTo. Their
                // order therefore depends only on the trimmed text, not on which constant or
                // lookup produced them.
                return JString.CompareTo(_name, ((CSSName) o)._name);
            }

            // Any other object is compared by its ToString text, so a CSSName can be ordered
            // against a plain string. A null argument is not a CSSName, so it reaches o.ToString()
            // here and throws a NullReferenceException.
            return JString.CompareTo(_name, o.ToString());
        }

    }
}
