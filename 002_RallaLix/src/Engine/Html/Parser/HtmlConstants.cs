/*
 * Defines shared HtmlTag instances, string constants (mostly HTML attribute names) and a registry,
 * tags, that maps a name to its HtmlTag. During type initialization the field initializers build
 * each HtmlTag in declaration order, and the static constructor then puts them into tags. Each is
 * keyed by its ToString, and several also get an extra lowercase alias key. GetTagForName reads
 * the registry under a lock on tags. For a name not yet present, it builds a new HtmlTag whose
 * constructor arguments depend only on whether the given parent is SELECT or OPTGROUP. It then
 * registers that tag, so later lookups of the name return the same object.
 */
namespace RallaLix.Engine.Html.Parser;

public class HtmlConstants : Util.Base
{
    /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
    private static string[] slots;

    /// <summary>
    /// Each tag is created once during type initialization. After the static constructor puts it
    /// into tags, GetTagForName returns this same object for its key, so other code can test a tag
    /// with == against these fields. The six numeric arguments go straight to the HtmlTag
    /// constructor, and their meaning lives in HtmlTag, not here. Changing them changes every
    /// lookup that resolves to this instance.
    /// </summary>
    public static readonly HtmlTag        HTML              = new HtmlTag(NAMES.HTML, 1, 0, 0, 0, 1, 0);

    /// <summary>
    /// TITLE and PD4ML_TITLE are built with identical numeric arguments, so whatever HtmlTag
    /// derives from those values is the same for both.
    /// </summary>
    public static readonly HtmlTag        TITLE             = new HtmlTag(NAMES.TITLE, 1, 0, 0, 1, 0, 1);

    public static readonly HtmlTag        ISINDEX           = new HtmlTag(NAMES.ISINDEX, 0, 0, 1, 1, 0, 0);

    public static readonly HtmlTag        META              = new HtmlTag(NAMES.META, 0, 0, 1, 1, 0, 0);

    public static readonly HtmlTag        LINK              = new HtmlTag(NAMES.LINK, 0, 0, 1, 1, 0, 0);

    public static readonly HtmlTag        BASE              = new HtmlTag(NAMES.BASE, 0, 0, 1, 1, 0, 0);

    /// <summary>
    /// SCRIPT and STYLE share one argument list; editing only one of them makes the two diverge
    /// wherever HtmlTag reads these values.
    /// </summary>
    public static readonly HtmlTag        SCRIPT            = new HtmlTag(NAMES.SCRIPT, 0, 0, 0, 1, 0, 0);

    public static readonly HtmlTag        STYLE             = new HtmlTag(NAMES.STYLE, 0, 0, 0, 1, 0, 0);

    /// <summary>
    /// H1 through H6 are built with the same numeric arguments apart from the name. Editing one
    /// heading's list without the others makes that level behave unlike its siblings wherever
    /// HtmlTag reads these values.
    /// </summary>
    public static readonly HtmlTag        H1                = new HtmlTag(NAMES.H1, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        H2                = new HtmlTag(NAMES.H2, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        H3                = new HtmlTag(NAMES.H3, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        H4                = new HtmlTag(NAMES.H4, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        H5                = new HtmlTag(NAMES.H5, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        H6                = new HtmlTag(NAMES.H6, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        UL                = new HtmlTag(NAMES.UL, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        OL                = new HtmlTag(NAMES.OL, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        DIR               = new HtmlTag(NAMES.DIR, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        MENU              = new HtmlTag(NAMES.MENU, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        LI                = new HtmlTag(NAMES.LI, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        DL                = new HtmlTag(NAMES.DL, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        DT                = new HtmlTag(NAMES.DT, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        DD                = new HtmlTag(NAMES.DD, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        P                 = new HtmlTag(NAMES.P, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        PRE               = new HtmlTag(NAMES.PRE, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        XMP               = new HtmlTag(NAMES.XMP, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        BLOCKQUOTE        = new HtmlTag(NAMES.BLOCKQUOTE, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        ADDRESS           = new HtmlTag(NAMES.ADDRESS, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        DIV               = new HtmlTag(NAMES.DIV, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        MAIN              = new HtmlTag(NAMES.MAIN, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        SECTION           = new HtmlTag(NAMES.SECTION, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        ARTICLE           = new HtmlTag(NAMES.ARTICLE, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        ASIDE             = new HtmlTag(NAMES.ASIDE, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        HGROUP            = new HtmlTag(NAMES.HGROUP, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        HEADER            = new HtmlTag(NAMES.HEADER, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        FOOTER            = new HtmlTag(NAMES.FOOTER, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        NAV               = new HtmlTag(NAMES.NAV, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        FIGURE            = new HtmlTag(NAMES.FIGURE, 0, 1, 0, 0, 1, 0);

    public static readonly HtmlTag        FIGCAPTION        = new HtmlTag(NAMES.FIGCAPTION, 0, 1, 0, 0, 1, 0);

    public static readonly HtmlTag        VIDEO             = new HtmlTag(NAMES.VIDEO, 0, 0, 1, 0, 1, 0);

    public static readonly HtmlTag        AUDIO             = new HtmlTag(NAMES.AUDIO, 0, 0, 1, 0, 1, 0);

    public static readonly HtmlTag        MARK              = new HtmlTag(NAMES.MARK, 0, 1, 0, 0, 1, 0);

    public static readonly HtmlTag        PROGRESS          = new HtmlTag(NAMES.PROGRESS, 0, 1, 0, 0, 1, 0);

    public static readonly HtmlTag        METER             = new HtmlTag(NAMES.METER, 0, 1, 0, 0, 1, 0);

    public static readonly HtmlTag        TIME              = new HtmlTag(NAMES.TIME, 0, 1, 0, 0, 1, 0);

    public static readonly HtmlTag        OUTPUT            = new HtmlTag(NAMES.OUTPUT, 0, 0, 1, 0, 1, 0);

    public static readonly HtmlTag        RUBY              = new HtmlTag(NAMES.RUBY, 0, 1, 0, 0, 1, 0);

    /// <summary>
    /// Same argument list that GetTagForName uses for an unknown name whose parent is SELECT or
    /// OPTGROUP; IMG, BR, AREA, SVG and DOTS share it too.
    /// </summary>
    public static readonly HtmlTag        WBR               = new HtmlTag(NAMES.WBR, 0, 0, 1, 0, 0, 0);

    public static readonly HtmlTag        CANVAS            = new HtmlTag(NAMES.CANVAS, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        COMMAND           = new HtmlTag(NAMES.COMMAND, 0, 1, 0, 0, 1, 0);

    public static readonly HtmlTag        DETAILS           = new HtmlTag(NAMES.DETAILS, 0, 1, 0, 0, 1, 0);

    public static readonly HtmlTag        CENTER            = new HtmlTag(NAMES.CENTER, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        Q                 = new HtmlTag(NAMES.Q, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        EM                = new HtmlTag(NAMES.EM, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        STRONG            = new HtmlTag(NAMES.STRONG, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        DFN               = new HtmlTag(NAMES.DFN, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        CODE              = new HtmlTag(NAMES.CODE, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        SAMP              = new HtmlTag(NAMES.SAMP, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        KBD               = new HtmlTag(NAMES.KBD, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        VAR               = new HtmlTag(NAMES.VAR, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        CITE              = new HtmlTag(NAMES.CITE, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        TT                = new HtmlTag(NAMES.TT, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        I                 = new HtmlTag(NAMES.I, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        B                 = new HtmlTag(NAMES.B, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        U                 = new HtmlTag(NAMES.U, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        INS               = new HtmlTag(NAMES.INS, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        STRIKE            = new HtmlTag(NAMES.STRIKE, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        S                 = new HtmlTag(NAMES.S, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        DEL               = new HtmlTag(NAMES.DEL, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        BIG               = new HtmlTag(NAMES.BIG, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        SMALL             = new HtmlTag(NAMES.SMALL, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        SUB               = new HtmlTag(NAMES.SUB, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        SUP               = new HtmlTag(NAMES.SUP, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        NOBR              = new HtmlTag(NAMES.NOBR, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        FONT              = new HtmlTag(NAMES.FONT, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        A                 = new HtmlTag(NAMES.A, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        LABEL             = new HtmlTag(NAMES.LABEL, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        BASEFONT          = new HtmlTag(NAMES.BASEFONT, 0, 1, 1, 0, 0, 0);

    public static readonly HtmlTag        IMG               = new HtmlTag(NAMES.IMG, 0, 0, 1, 0, 0, 0);

    public static readonly HtmlTag        APPLET            = new HtmlTag(NAMES.APPLET, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        PARAM             = new HtmlTag(NAMES.PARAM, 1, 0, 1, 0, 0, 0);

    public static readonly HtmlTag        OBJECT            = new HtmlTag(NAMES.OBJECT, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        EMBED             = new HtmlTag(NAMES.EMBED, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        KEYGEN            = new HtmlTag(NAMES.KEYGEN, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        DATA              = new HtmlTag(NAMES.DATA, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        DATALIST          = new HtmlTag(NAMES.DATALIST, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        DIALOG            = new HtmlTag(NAMES.DIALOG, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        SOURCE            = new HtmlTag(NAMES.SOURCE, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        TRACK             = new HtmlTag(NAMES.TRACK, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        IFRAME            = new HtmlTag(NAMES.IFRAME, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        SVG               = new HtmlTag(NAMES.SVG, 0, 0, 1, 0, 0, 0);

    public static readonly HtmlTag        HR                = new HtmlTag(NAMES.HR, 1, 0, 1, 0, 0, 0);

    public static readonly HtmlTag        BR                = new HtmlTag(NAMES.BR, 0, 0, 1, 0, 0, 0);

    public static readonly HtmlTag        MAP               = new HtmlTag(NAMES.MAP, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        AREA              = new HtmlTag(NAMES.AREA, 0, 0, 1, 0, 0, 0);

    public static readonly HtmlTag        FORM              = new HtmlTag(NAMES.FORM, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        FIELDSET          = new HtmlTag(NAMES.FIELDSET, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        LEGEND            = new HtmlTag(NAMES.LEGEND, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        INPUT             = new HtmlTag(NAMES.INPUT, 0, 0, 1, 0, 1, 0);

    /// <summary>
    /// GetTagForName compares its parent argument against this exact field by reference when it
    /// builds a tag for an unknown name.
    /// </summary>
    public static readonly HtmlTag        SELECT            = new HtmlTag(NAMES.SELECT, 1, 0, 0, 0, 1, 0);

    /// <summary>
    /// OPTION is not among the parents GetTagForName checks, so an unknown name created under
    /// OPTION gets the all-zero argument list rather than the SELECT/OPTGROUP one.
    /// </summary>
    public static readonly HtmlTag        OPTION            = new HtmlTag(NAMES.OPTION, 1, 0, 0, 0, 1, 1);

    /// <summary>
    /// Compared by reference in GetTagForName alongside SELECT; only this instance, not another tag
    /// that happens to share the name, triggers the alternative argument list.
    /// </summary>
    public static readonly HtmlTag        OPTGROUP          = new HtmlTag(NAMES.OPTGROUP, 1, 0, 0, 0, 0, 1);

    public static readonly HtmlTag        TEXTAREA          = new HtmlTag(NAMES.TEXTAREA, 1, 0, 0, 0, 1, 1);

    public static readonly HtmlTag        BUTTON            = new HtmlTag(NAMES.BUTTON, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        TABLE             = new HtmlTag(NAMES.TABLE, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        CAPTION           = new HtmlTag(NAMES.CAPTION, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        TR                = new HtmlTag(NAMES.TR, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        TH                = new HtmlTag(NAMES.TH, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        TD                = new HtmlTag(NAMES.TD, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        COL               = new HtmlTag(NAMES.COL, 0, 0, 1, 0, 1, 0);

    public static readonly HtmlTag        COLGROUP          = new HtmlTag(NAMES.COLGROUP, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        P_IMPLIED         = new HtmlTag(NAMES.P_IMPLIED, 0, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        SPAN              = new HtmlTag(NAMES.SPAN, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        BODY              = new HtmlTag(NAMES.BODY, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        HEAD              = new HtmlTag(NAMES.HEAD, 1, 0, 0, 0, 1, 0);

    /// <summary>
    /// TBODY, THEAD and TFOOT are the only tags here with 1 in both the first and second numeric
    /// positions.
    /// </summary>
    public static readonly HtmlTag        TBODY             = new HtmlTag(NAMES.TBODY, 1, 1, 0, 0, 1, 0);

    public static readonly HtmlTag        THEAD             = new HtmlTag(NAMES.THEAD, 1, 1, 0, 0, 1, 0);

    public static readonly HtmlTag        TFOOT             = new HtmlTag(NAMES.TFOOT, 1, 1, 0, 0, 1, 0);

    public static readonly HtmlTag        ABBR              = new HtmlTag(NAMES.ABBR, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        ACRONYM           = new HtmlTag(NAMES.ACRONYM, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        NOSCRIPT          = new HtmlTag(NAMES.NOSCRIPT, 0, 1, 0, 0, 1, 0);

    public static readonly HtmlTag        NOFRAMES          = new HtmlTag(NAMES.NOFRAMES, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        SPACER            = new HtmlTag(NAMES.SPACER, 0, 0, 1, 0, 1, 0);

    /// <summary>
    /// All six numeric arguments are zero, the same list GetTagForName gives an unknown name whose
    /// parent is neither SELECT nor OPTGROUP.
    /// </summary>
    public static readonly HtmlTag        CONTENT           = new HtmlTag(NAMES.CONTENT, 0, 0, 0, 0, 0, 0);

    /// <summary>
    /// PAGE_BREAK and PAGE_NUMBER share one argument list; both are also registered under an extra
    /// lowercase alias in the static constructor.
    /// </summary>
    public static readonly HtmlTag        PAGE_BREAK        = new HtmlTag(NAMES.PAGE_BREAK, 1, 0, 1, 0, 1, 0);

    public static readonly HtmlTag        PAGE_NUMBER       = new HtmlTag(NAMES.PAGE_NUMBER, 1, 0, 1, 0, 1, 0);

    public static readonly HtmlTag        TOC               = new HtmlTag(NAMES.TOC, 0, 0, 1, 0, 1, 0);

    public static readonly HtmlTag        ATTACHMENT        = new HtmlTag(NAMES.ATTACHMENT, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        DOTS              = new HtmlTag(NAMES.DOTS, 0, 0, 1, 0, 0, 0);

    public static readonly HtmlTag        PAGE_HEADER       = new HtmlTag(NAMES.PAGE_HEADER, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        PAGE_FOOTER       = new HtmlTag(NAMES.PAGE_FOOTER, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        PAGE_BACKGROUND   = new HtmlTag(NAMES.PAGE_BACKGROUND, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        WATERMARK         = new HtmlTag(NAMES.WATERMARK, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        PD4ML_TITLE       = new HtmlTag(NAMES.PD4ML_TITLE, 1, 0, 0, 1, 0, 1);

    public static readonly HtmlTag        FOOTNOTE          = new HtmlTag(NAMES.FOOTNOTE, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        FOOTNOTEREF       = new HtmlTag(NAMES.FOOTNOTEREF, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        FOOTNOTEDEST      = new HtmlTag(NAMES.FOOTNOTEDEST, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        FOOTNOTECAPTION   = new HtmlTag(NAMES.FOOTNOTECAPTION, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        ENDNOTE           = new HtmlTag(NAMES.ENDNOTE, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        ENDNOTEREF        = new HtmlTag(NAMES.ENDNOTEREF, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        ENDNOTEDEST       = new HtmlTag(NAMES.ENDNOTEDEST, 0, 1, 0, 0, 0, 0);

    public static readonly HtmlTag        ENDNOTECAPTION    = new HtmlTag(NAMES.ENDNOTECAPTION, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        LAYOUTBOX         = new HtmlTag(NAMES.LAYOUTBOX, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        BOOKMARK          = new HtmlTag(NAMES.BOOKMARK, 1, 0, 0, 0, 0, 0);

    public static readonly HtmlTag        PD4ML_INCLUDE     = new HtmlTag(NAMES.PD4ML_INCLUDE, 1, 0, 0, 0, 1, 0);

    public static readonly HtmlTag        EMPTYBLOCK        = new HtmlTag(NAMES.EMPTYBLOCK, 1, 0, 0, 0, 1, 0);

    /// <summary>
    /// Keyed by tag name, filled first by the static constructor and later by GetTagForName;
    /// nothing in this class removes entries. Its declaration comes after the tag fields, but C#
    /// runs every static field initializer before the static constructor body, so the map exists
    /// before the first Put. The field is readonly, but that fixes only the reference; the map's
    /// contents still change at run time. The same object also serves as the lock in GetTagForName.
    /// </summary>
    public static readonly RallaLix.Java.Util.Map<string, HtmlTag> tags = new RallaLix.Java.Util.HashMap<string, HtmlTag>();

    /// <summary>
    /// These are compile-time constants, so the compiler copies each value into every caller. A
    /// changed value reaches other assemblies only when they are recompiled, and reading one of
    /// these does not trigger the class's static initialization.
    /// </summary>
    public const string SIZE_ATTR = "size";

    public const string COLOR_ATTR = "color";

    public const string CLEAR_ATTR = "clear";

    public const string BACKGROUND_ATTR = "background";

    public const string BGCOLOR_ATTR = "bgcolor";

    public const string TEXT_ATTR = "text";

    public const string LINK_ATTR = "link";

    public const string VLINK_ATTR = "vlink";

    public const string ALINK_ATTR = "alink";

    public const string WIDTH_ATTR = "width";

    public const string HEIGHT_ATTR = "height";

    public const string ALIGN_ATTR = "align";

    public const string NAME_ATTR = "name";

    public const string HREF_ATTR = "href";

    public const string REL_ATTR = "rel";

    public const string STYLESHEET_ATTR = "stylesheet";

    public const string REV_ATTR = "rev";

    public const string TITLE_ATTR = "title";

    public const string TARGET_ATTR = "target";

    public const string SHAPE_ATTR = "shape";

    public const string COORDS_ATTR = "coords";

    public const string ISMAP_ATTR = "ismap";

    public const string NOHREF_ATTR = "nohref";

    public const string ALT_ATTR = "alt";

    public const string ID_ATTR = "id";

    public const string SRC_ATTR = "src";

    public const string SRCDOC_ATTR = "srcdoc";

    public const string HSPACE_ATTR = "hspace";

    public const string VSPACE_ATTR = "vspace";

    public const string USEMAP_ATTR = "usemap";

    public const string LOWSRC_ATTR = "lowsrc";

    public const string CODEBASE_ATTR = "codebase";

    public const string CODE_ATTR = "code";

    public const string ARCHIVE_ATTR = "archive";

    public const string VALUE_ATTR = "value";

    public const string VALUETYPE_ATTR = "valuetype";

    public const string TYPE_ATTR = "type";

    public const string CLASS_ATTR = "class";

    public const string STYLE_ATTR = "style";

    public const string LANG_ATTR = "lang";

    public const string FACE_ATTR = "face";

    public const string DIR_ATTR = "dir";

    public const string DECLARE_ATTR = "declare";

    public const string CLASSID_ATTR = "classid";

    public const string DATA_ATTR = "data";

    public const string CODETYPE_ATTR = "codetype";

    public const string STANDBY_ATTR = "standby";

    public const string BORDER_ATTR = "border";

    public const string SHAPES_ATTR = "shapes";

    public const string NOSHADE_ATTR = "noshade";

    public const string COMPACT_ATTR = "compact";

    public const string START_ATTR = "start";

    public const string ACTION_ATTR = "action";

    public const string METHOD_ATTR = "method";

    public const string ENCTYPE_ATTR = "enctype";

    public const string CHECKED_ATTR = "checked";

    public const string MAXLENGTH_ATTR = "maxlength";

    public const string MULTIPLE_ATTR = "multiple";

    public const string SELECTED_ATTR = "selected";

    public const string ROWS_ATTR = "rows";

    public const string COLS_ATTR = "cols";

    public const string RULES_ATTR = "rules";

    public const string SUMMARY_ATTR = "summary";

    public const string ABBR_ATTR = "abbr";

    public const string AXIS_ATTR = "axis";

    public const string HEADERS_ATTR = "headers";

    public const string DUMMY_ATTR = "dummy";

    public const string CELLSPACING_ATTR = "cellspacing";

    public const string CELLPADDING_ATTR = "cellpadding";

    public const string VALIGN_ATTR = "valign";

    public const string HALIGN_ATTR = "halign";

    public const string NOWRAP_ATTR = "nowrap";

    public const string ROWSPAN_ATTR = "rowspan";

    public const string COLSPAN_ATTR = "colspan";

    public const string PROMPT_ATTR = "prompt";

    public const string HTTPEQUIV_ATTR = "http-equiv";

    public const string CONTENT_ATTR = "content";

    public const string LANGUAGE_ATTR = "language";

    public const string VERSION_ATTR = "version";

    public const string N_ATTR = "n";

    public const string FRAMEBORDER_ATTR = "frameborder";

    public const string MARGINWIDTH_ATTR = "marginwidth";

    public const string MARGINHEIGHT_ATTR = "marginheight";

    public const string SCROLLING_ATTR = "scrolling";

    public const string NORESIZE_ATTR = "noresize";

    public const string ENDTAG_ATTR = "endtag";

    public const string COMMENT_ATTR = "comment";

    public const string MEDIA_ATTR = "media";
    /// <summary>
    /// The image type of an input element.
    /// </summary>
    public const string IMAGE = "image";
    public const string EMPTY_STRING = "";
    /// <summary>
    /// Holds exactly one space character; tabs and line breaks are not part of this value.
    /// </summary>
    public const string DELIM_WHITESPACE = " ";
    /// <summary>
    /// Open and close an element's start tag in the dumps of the render tree.
    /// </summary>
    public static string ELSTART => slots[0];
    /// <summary>
    /// Like ELSTART, each of these reads slots at a fixed index on every access. The index alone
    /// ties a property to its text, so reordering the entries changes what every property returns.
    /// </summary>
    public static string ELEND => slots[1];
    public static string REQUIRED_GAP => slots[2];
    public static string REQUIRED_CLOSE => slots[3];
    public static string BOOKMARK_STRUCTURAL_LEVEL => slots[4];
    public static string BOOKMARK_LABEL => slots[5];

    /// <summary>
    /// The runtime runs this once per process and makes other threads wait until it finishes. The
    /// Put calls therefore need no lock, and GetTagForName cannot observe a half-filled map. If two
    /// Put calls use the same key, the later one replaces the earlier entry.
    /// </summary>
    static HtmlConstants()
    {
        // Each tag is keyed by its own ToString, so the key is whatever HtmlTag produces from the
        // name it was given, and lookups must use that same spelling.
        tags.Put(HTML.ToString(), HTML);
        tags.Put(TITLE.ToString(), TITLE);
        tags.Put(ISINDEX.ToString(), ISINDEX);
        tags.Put(META.ToString(), META);
        tags.Put(LINK.ToString(), LINK);
        tags.Put(BASE.ToString(), BASE);
        tags.Put(SCRIPT.ToString(), SCRIPT);
        tags.Put(STYLE.ToString(), STYLE);
        tags.Put(H1.ToString(), H1);
        tags.Put(H2.ToString(), H2);
        tags.Put(H3.ToString(), H3);
        tags.Put(H4.ToString(), H4);
        tags.Put(H5.ToString(), H5);
        tags.Put(H6.ToString(), H6);
        tags.Put(UL.ToString(), UL);
        tags.Put(OL.ToString(), OL);
        tags.Put(DIR.ToString(), DIR);
        tags.Put(MENU.ToString(), MENU);
        tags.Put(LI.ToString(), LI);
        tags.Put(DL.ToString(), DL);
        tags.Put(DT.ToString(), DT);
        tags.Put(DD.ToString(), DD);
        tags.Put(P.ToString(), P);
        tags.Put(PRE.ToString(), PRE);
        tags.Put(BLOCKQUOTE.ToString(), BLOCKQUOTE);
        tags.Put(ADDRESS.ToString(), ADDRESS);
        tags.Put(DIV.ToString(), DIV);
        tags.Put(CENTER.ToString(), CENTER);
        tags.Put(EM.ToString(), EM);
        tags.Put(STRONG.ToString(), STRONG);
        tags.Put(DFN.ToString(), DFN);
        tags.Put(CODE.ToString(), CODE);
        tags.Put(SAMP.ToString(), SAMP);
        tags.Put(KBD.ToString(), KBD);
        tags.Put(VAR.ToString(), VAR);
        tags.Put(CITE.ToString(), CITE);
        tags.Put(XMP.ToString(), XMP);
        tags.Put(TT.ToString(), TT);
        tags.Put(I.ToString(), I);
        tags.Put(B.ToString(), B);
        tags.Put(U.ToString(), U);
        tags.Put(INS.ToString(), INS);
        tags.Put(STRIKE.ToString(), STRIKE);
        tags.Put(S.ToString(), S);
        tags.Put(DEL.ToString(), DEL);
        tags.Put(BIG.ToString(), BIG);
        tags.Put(SMALL.ToString(), SMALL);
        tags.Put(SUB.ToString(), SUB);
        tags.Put(SUP.ToString(), SUP);
        tags.Put(FONT.ToString(), FONT);
        tags.Put(A.ToString(), A);
        tags.Put(BASEFONT.ToString(), BASEFONT);
        tags.Put(IMG.ToString(), IMG);
        tags.Put(APPLET.ToString(), APPLET);
        tags.Put(PARAM.ToString(), PARAM);
        tags.Put(OBJECT.ToString(), OBJECT);
        tags.Put(EMBED.ToString(), EMBED);
        tags.Put(HR.ToString(), HR);
        tags.Put(BR.ToString(), BR);
        tags.Put(MAP.ToString(), MAP);
        tags.Put(AREA.ToString(), AREA);
        tags.Put(FORM.ToString(), FORM);
        tags.Put(FIELDSET.ToString(), FIELDSET);
        tags.Put(LEGEND.ToString(), LEGEND);
        tags.Put(INPUT.ToString(), INPUT);
        tags.Put(SELECT.ToString(), SELECT);
        tags.Put(OPTION.ToString(), OPTION);
        tags.Put(TEXTAREA.ToString(), TEXTAREA);
        tags.Put(BUTTON.ToString(), BUTTON);
        tags.Put(TABLE.ToString(), TABLE);
        tags.Put(CAPTION.ToString(), CAPTION);
        tags.Put(TR.ToString(), TR);
        tags.Put(TH.ToString(), TH);
        tags.Put(TD.ToString(), TD);
        tags.Put(COL.ToString(), COL);
        tags.Put(COLGROUP.ToString(), COLGROUP);
        tags.Put(P_IMPLIED.ToString(), P_IMPLIED);
        tags.Put(SPAN.ToString(), SPAN);
        tags.Put(TBODY.ToString(), TBODY);
        tags.Put(THEAD.ToString(), THEAD);
        tags.Put(TFOOT.ToString(), TFOOT);
        tags.Put(BODY.ToString(), BODY);
        tags.Put(HEAD.ToString(), HEAD);
        tags.Put(NOSCRIPT.ToString(), NOSCRIPT);
        tags.Put(NOFRAMES.ToString(), NOFRAMES);
        tags.Put(SPACER.ToString(), SPACER);
        tags.Put(CONTENT.ToString(), CONTENT);
        tags.Put(PAGE_BREAK.ToString(), PAGE_BREAK);
        // Adds a second key for the same instance, so both spellings resolve to one object. If
        // this alias equals the ToString key, the Put just replaces the entry with the identical
        // tag.
        tags.Put("pagebreak", PAGE_BREAK);
        tags.Put(PAGE_NUMBER.ToString(), PAGE_NUMBER);
        tags.Put("pagenumber", PAGE_NUMBER);
        tags.Put(PAGE_HEADER.ToString(), PAGE_HEADER);
        tags.Put("pageheader", PAGE_HEADER);
        tags.Put(PAGE_FOOTER.ToString(), PAGE_FOOTER);
        tags.Put("pagefooter", PAGE_FOOTER);
        tags.Put(PAGE_BACKGROUND.ToString(), PAGE_BACKGROUND);
        tags.Put("pagebackground", PAGE_BACKGROUND);
        tags.Put(WATERMARK.ToString(), WATERMARK);
        tags.Put("watermark", WATERMARK);
        tags.Put(ATTACHMENT.ToString(), ATTACHMENT);
        tags.Put("attachment", ATTACHMENT);
        tags.Put(FOOTNOTE.ToString(), FOOTNOTE);
        tags.Put("footnote", FOOTNOTE);
        tags.Put(FOOTNOTEREF.ToString(), FOOTNOTEREF);
        tags.Put("footnoteref", FOOTNOTEREF);
        tags.Put(FOOTNOTEDEST.ToString(), FOOTNOTEDEST);
        tags.Put("footnotedest", FOOTNOTEDEST);
        tags.Put(FOOTNOTECAPTION.ToString(), FOOTNOTECAPTION);
        tags.Put("footnotecaption", FOOTNOTECAPTION);
        tags.Put(ENDNOTE.ToString(), ENDNOTE);
        tags.Put("endnote", ENDNOTE);
        tags.Put(ENDNOTEREF.ToString(), ENDNOTEREF);
        tags.Put("endnoteref", ENDNOTEREF);
        tags.Put(ENDNOTEDEST.ToString(), ENDNOTEDEST);
        tags.Put("endnotedest", ENDNOTEDEST);
        tags.Put(ENDNOTECAPTION.ToString(), ENDNOTECAPTION);
        tags.Put("endnotecaption", ENDNOTECAPTION);
        tags.Put(PD4ML_INCLUDE.ToString(), PD4ML_INCLUDE);
        // The alias here contains a hyphen, so a name arriving with the hyphen still finds this
        // shared instance instead of creating a new tag through GetTagForName.
        tags.Put("pd4ml-include", PD4ML_INCLUDE);
        tags.Put(LAYOUTBOX.ToString(), LAYOUTBOX);
        tags.Put("layoutbox", LAYOUTBOX);
        tags.Put(BOOKMARK.ToString(), BOOKMARK);
        tags.Put("bookmark", BOOKMARK);
        tags.Put(NOBR.ToString(), NOBR);
        tags.Put(LABEL.ToString(), LABEL);
        tags.Put(ABBR.ToString(), ABBR);
        tags.Put(ACRONYM.ToString(), ACRONYM);
        tags.Put(TOC.ToString(), TOC);
        // TOC gets both its ToString key and this lowercase alias, like the other document-layout
        // tags registered just above.
        tags.Put("toc", TOC);
        tags.Put(PD4ML_TITLE.ToString(), PD4ML_TITLE);
        tags.Put("pd4ml-title", PD4ML_TITLE);
        tags.Put(DOTS.ToString(), DOTS);
        tags.Put(MAIN.ToString(), MAIN);
        tags.Put(SECTION.ToString(), SECTION);
        tags.Put(ARTICLE.ToString(), ARTICLE);
        tags.Put(ASIDE.ToString(), ASIDE);
        tags.Put(HGROUP.ToString(), HGROUP);
        tags.Put(HEADER.ToString(), HEADER);
        tags.Put(FOOTER.ToString(), FOOTER);
        tags.Put(NAV.ToString(), NAV);
        tags.Put(FIGURE.ToString(), FIGURE);
        tags.Put(FIGCAPTION.ToString(), FIGCAPTION);
        tags.Put(VIDEO.ToString(), VIDEO);
        tags.Put(AUDIO.ToString(), AUDIO);
        tags.Put(MARK.ToString(), MARK);
        tags.Put(PROGRESS.ToString(), PROGRESS);
        tags.Put(METER.ToString(), METER);
        tags.Put(TIME.ToString(), TIME);
        tags.Put(RUBY.ToString(), RUBY);
        tags.Put(WBR.ToString(), WBR);
        tags.Put(CANVAS.ToString(), CANVAS);
        tags.Put(COMMAND.ToString(), COMMAND);
        tags.Put(DETAILS.ToString(), DETAILS);
        tags.Put(OUTPUT.ToString(), OUTPUT);
        tags.Put(SVG.ToString(), SVG);
        tags.Put(KEYGEN.ToString(), KEYGEN);
        tags.Put(DATA.ToString(), DATA);
        tags.Put(DATALIST.ToString(), DATALIST);
        tags.Put(DIALOG.ToString(), DIALOG);
        tags.Put(SOURCE.ToString(), SOURCE);
        tags.Put(TRACK.ToString(), TRACK);
        tags.Put(IFRAME.ToString(), IFRAME);
        tags.Put(OPTGROUP.ToString(), OPTGROUP);
        // Last registration. Any tag declared above but not put into tags here is not returned by
        // GetTagForName, which would build a separate instance for that name.
        tags.Put(Q.ToString(), Q);
    }

    /// <summary>
    /// Returns the shared HtmlTag for a name and creates and registers one the first time an
    /// unknown name is seen. The first lookup also takes the lock, because the map is not safe to
    /// read during a write. Callers may compare the result by reference, because each name maps to exactly one
    /// instance once it has been registered.
    /// </summary>
    public static HtmlTag GetTagForName(string name, HtmlTag parent)
    {
        HtmlTag tag;
        // The lock object is the public tags map itself, so any other code that locks on tags
        // waits for, and is waited on by, these lookups.
        lock (tags)
        {
            // Fast path: a name already in tags, whether put there by the static constructor or by
            // an earlier call, is returned without building anything.
            tag = tags.Get(name);
        }
        // Another thread may register the same name between the release of the first lock and the
        // acquisition of the second, which is why the lookup is repeated inside the second lock.
        if (tag == null)
        {
            lock (tags)
            {
                tag = tags.Get(name);
                // Returning the other thread's instance here keeps one object per name. Without
                // this check, two callers could receive different HtmlTag objects for one name,
                // and the later Put would replace the earlier entry.
                if (tag != null) return tag;
                // The parent is compared by reference, so only the exact SELECT or OPTGROUP fields
                // match; a null parent, OPTION or any other tag takes the else branch. The parent
                // matters only on the call that creates the entry. For example,
                // GetTagForName("foo", SELECT) stores "foo" built with 0,0,1,0,0,0, and a later
                // GetTagForName("foo", DIV) returns that same instance from the first lock without
                // looking at DIV.
                if (parent == OPTGROUP || parent == SELECT)
                {
                    // Same argument list as BR, IMG, AREA, WBR, DOTS and SVG.
                    tag = new HtmlTag(name, 0, 0, 1, 0, 0, 0);
                }
                else
                {
                    // Same all-zero argument list as CONTENT.
                    tag = new HtmlTag(name, 0, 0, 0, 0, 0, 0);
                }
                // The write happens inside the lock, so a reader in the first lock never sees the
                // map mid-write. Because nothing here removes entries, each distinct unknown name
                // passed in adds one entry, and the map grows with the number of different names
                // seen.
                tags.Put(name, tag);
            }
        }
        // On the fast path this is the instance found in the first lookup. On the slow path it is
        // the instance just stored, or the one another thread registered first.
        return tag;
    }
}
