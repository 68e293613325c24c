namespace RallaLix.Engine.Html.Parser;

/// <summary>
/// The tag names HtmlConstants builds its tags from, in lower case as the parser and the cascade
/// compare them.
/// </summary>
public static class NAMES
{
    /// <summary>
    /// These are const fields, so their text is copied into every assembly that uses them when it
    /// is compiled. After changing one, rebuild those callers, or they keep the old text.
    /// </summary>
    public const string A = "a";

    public const string ABBR = "abbr";

    /// <summary>
    /// ACRONYM, like APPLET, BASEFONT, BIG, CENTER, DIR, FONT, ISINDEX, NOBR, STRIKE, TT and XMP,
    /// is obsolete or non-standard in current HTML, yet still has a name here for HtmlConstants to
    /// build a tag from.
    /// </summary>
    public const string ACRONYM = "acronym";

    public const string ADDRESS = "address";

    public const string APPLET = "applet";

    public const string AREA = "area";

    public const string ARTICLE = "article";

    public const string ASIDE = "aside";

    /// <summary>
    /// ATTACHMENT is not an element of the HTML standard. Neither are BOOKMARK, DOTS, EMPTYBLOCK,
    /// LAYOUTBOX, TOC, WATERMARK or the footnote and endnote names. They share this table with the
    /// standard names.
    /// </summary>
    public const string ATTACHMENT = "attachment";

    public const string AUDIO = "audio";

    public const string B = "b";

    public const string BASE = "base";

    public const string BASEFONT = "basefont";

    public const string BIG = "big";

    public const string BLOCKQUOTE = "blockquote";

    public const string BODY = "body";

    public const string BOOKMARK = "bookmark";

    public const string BR = "br";

    public const string BUTTON = "button";

    public const string CANVAS = "canvas";

    public const string CAPTION = "caption";

    public const string CENTER = "center";

    public const string CITE = "cite";

    public const string CODE = "code";

    public const string COL = "col";

    public const string COLGROUP = "colgroup";

    public const string COMMAND = "command";

    public const string CONTENT = "content";

    public const string DATA = "data";

    public const string DATALIST = "datalist";

    public const string DD = "dd";

    public const string DEL = "del";

    public const string DETAILS = "details";

    public const string DFN = "dfn";

    public const string DIALOG = "dialog";

    public const string DIR = "dir";

    public const string DIV = "div";

    public const string DL = "dl";

    public const string DOTS = "dots";

    public const string DT = "dt";

    public const string EM = "em";

    public const string EMBED = "embed";

    public const string EMPTYBLOCK = "emptyblock";

    public const string ENDNOTE = "endnote";

    public const string ENDNOTECAPTION = "endnotecaption";

    public const string ENDNOTEDEST = "endnotedest";

    public const string ENDNOTEREF = "endnoteref";

    public const string FIELDSET = "fieldset";

    public const string FIGCAPTION = "figcaption";

    public const string FIGURE = "figure";

    public const string FONT = "font";

    public const string FOOTER = "footer";

    public const string FOOTNOTE = "footnote";

    public const string FOOTNOTECAPTION = "footnotecaption";

    public const string FOOTNOTEDEST = "footnotedest";

    public const string FOOTNOTEREF = "footnoteref";

    public const string FORM = "form";

    public const string H1 = "h1";

    public const string H2 = "h2";

    public const string H3 = "h3";

    public const string H4 = "h4";

    public const string H5 = "h5";

    public const string H6 = "h6";

    public const string HEAD = "head";

    public const string HEADER = "header";

    public const string HGROUP = "hgroup";

    public const string HR = "hr";

    public const string HTML = "html";

    public const string I = "i";

    public const string IFRAME = "iframe";

    public const string IMG = "img";

    public const string INPUT = "input";

    public const string INS = "ins";

    public const string ISINDEX = "isindex";

    public const string KBD = "kbd";

    public const string KEYGEN = "keygen";

    public const string LABEL = "label";

    public const string LAYOUTBOX = "layoutbox";

    public const string LEGEND = "legend";

    public const string LI = "li";

    public const string LINK = "link";

    public const string MAIN = "main";

    public const string MAP = "map";

    public const string MARK = "mark";

    public const string MENU = "menu";

    public const string META = "meta";

    public const string METER = "meter";

    public const string NAV = "nav";

    public const string NOBR = "nobr";

    public const string NOFRAMES = "noframes";

    public const string NOSCRIPT = "noscript";

    public const string OBJECT = "object";

    public const string OL = "ol";

    public const string OPTGROUP = "optgroup";

    public const string OPTION = "option";

    public const string OUTPUT = "output";

    /// <summary>
    /// P is one letter, as are A, B, I, Q, S and U. Compare against the whole constant: a prefix
    /// test on "p" would also match "pre" and "param".
    /// </summary>
    public const string P = "p";

    public const string PAGE_BACKGROUND = "page_background";

    public const string PAGE_BREAK = "page_break";

    public const string PAGE_FOOTER = "page_footer";

    public const string PAGE_HEADER = "page_header";

    public const string PAGE_NUMBER = "page_number";

    public const string PARAM = "param";

    public const string PD4ML_INCLUDE = "pd4ml_include";

    public const string PD4ML_TITLE = "pd4ml_title";

    public const string PRE = "pre";

    public const string PROGRESS = "progress";

    /// <summary>
    /// Members follow the ordinal order of their C# names. That puts P_IMPLIED after PROGRESS,
    /// because the underscore sorts after capital letters. Like the PAGE_ names, it is not an HTML
    /// element name.
    /// </summary>
    public const string P_IMPLIED = "p_implied";

    public const string Q = "q";

    public const string RUBY = "ruby";

    public const string S = "s";

    public const string SAMP = "samp";

    public const string SCRIPT = "script";

    public const string SECTION = "section";

    public const string SELECT = "select";

    public const string SMALL = "small";

    public const string SOURCE = "source";

    public const string SPACER = "spacer";

    public const string SPAN = "span";

    public const string STRIKE = "strike";

    public const string STRONG = "strong";

    public const string STYLE = "style";

    public const string SUB = "sub";

    public const string SUP = "sup";

    public const string SVG = "svg";

    public const string TABLE = "table";

    public const string TBODY = "tbody";

    public const string TD = "td";

    public const string TEXTAREA = "textarea";

    public const string TFOOT = "tfoot";

    public const string TH = "th";

    public const string THEAD = "thead";

    public const string TIME = "time";

    public const string TITLE = "title";

    public const string TOC = "toc";

    public const string TR = "tr";

    public const string TRACK = "track";

    public const string TT = "tt";

    public const string U = "u";

    public const string UL = "ul";

    public const string VAR = "var";

    public const string VIDEO = "video";

    public const string WATERMARK = "watermark";

    public const string WBR = "wbr";

    public const string XMP = "xmp";
}
