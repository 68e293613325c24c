namespace RallaLix.Engine.Html.Engine.Css;

/// <summary>
/// The texts CssParser compares tokens with and builds values from: at-rule, property, function and
/// keyword names, and punctuation.
/// </summary>
public static class Strings
{
    /// <summary>Hidden strings (names that do not state their text); never filled.</summary>
    private static string[] slots;

    public const string at = "@";

    public const string ATRULE_font_DASH_face = "font-face";

    public const string ATRULE_font_DASH_feature_DASH_values = "font-feature-values";

    public const string ATRULE_format = "format";

    /// <summary>
    /// Despite the prefix, this and several neighbours (hsla, format, local, normal) are function
    /// or keyword names; their text carries no parenthesis.
    /// </summary>
    public const string ATRULE_hsl = "hsl";

    public const string ATRULE_hsla = "hsla";

    public const string ATRULE_import = "import";

    public const string ATRULE_local = "local";

    public const string ATRULE_media = "media";

    public const string ATRULE_normal = "normal";

    public const string ATRULE_page = "page";

    public static string ATRULE_page_DASH_blank => slots[2];

    /// <summary>
    /// Holds only the word "first", without the colon that precedes it in a page selector.
    /// </summary>
    public const string ATRULE_page_DASH_first = "first";

    public const string ATRULE_supports = "supports";

    public const string backgroundPosition = "background-position";

    public const string baselineShift = "baseline-shift";

    public const string bold = "bold";

    public const string border_spacing = "border-spacing";

    public const string borderBottomWidth = "border-bottom-width";

    public const string borderLeftWidth = "border-left-width";

    public const string borderRightWidth = "border-right-width";

    public const string borderTopWidth = "border-top-width";

    public const string borderWidth = "border-width";

    public const string bottom = "bottom";

    /// <summary>
    /// Page-margin box names; the corner ones are boxes of their own, distinct from top-left and
    /// the like.
    /// </summary>
    public const string bottomCenter = "bottom-center";

    public const string bottomLeft = "bottom-left";

    public const string bottomLeftCorner = "bottom-left-corner";

    public const string bottomRight = "bottom-right";

    public const string bottomRightCorner = "bottom-right-corner";

    /// <summary>
    /// Internal and read from a slot, so it cannot be a switch case label, unlike the const names.
    /// </summary>
    internal static string bracketPropertyPrefix => slots[0];

    public const string calc = "calc";

    public const string clip = "clip";

    public const string colon = ":";

    public const string columnGap = "column-gap";

    public const string columnWidth = "column-width";

    public const string comma = ",";

    /// <summary>
    /// Same text as Ident.currentcolor; both must stay lower case to match lowered input.
    /// </summary>
    public const string currentColor = "currentcolor";

    public const string display = "display";

    public const string doubleQuote = "\"";

    public const string empty = "";

    public const string font_DASH_family = "font-family";

    public const string font_DASH_size = "font-size";

    public const string font_DASH_style = "font-style";

    public const string font_DASH_weight = "font-weight";

    public const string gap = "gap";

    public const string hash = "#";

    public const string height = "height";

    /// <summary>
    /// The text lacks the leading "!".
    /// </summary>
    public const string important = "important";

    public const string Italic = "italic";

    public const string left = "left";

    /// <summary>
    /// Side first, then position: the reverse order of the margin box names, so the two sets never
    /// share a text.
    /// </summary>
    public const string leftBottom = "left-bottom";

    public const string leftBracket = "[";

    public const string leftMiddle = "left-middle";

    public const string leftParen = "(";

    public const string leftTop = "left-top";

    public const string letterSpacing = "letter-spacing";

    public const string lineHeight = "line-height";

    public const string margin = "margin";

    public const string marginBottom = "margin-bottom";

    public const string marginLeft = "margin-left";

    public const string marginRight = "margin-right";

    public const string marginTop = "margin-top";

    public const string maxHeight = "max-height";

    public const string maxWidth = "max-width";

    public const string minHeight = "min-height";

    public const string minWidth = "min-width";

    public const string Oblique = "oblique";

    public const string outlineWidth = "outline-width";

    public const string padding = "padding";

    public const string paddingBottom = "padding-bottom";

    public const string paddingLeft = "padding-left";

    public const string paddingRight = "padding-right";

    public const string paddingTop = "padding-top";

    internal static string pageNamePattern => slots[1];

    public const string percent = "%";

    public const string rgb = "rgb";

    public const string rgba = "rgba";

    public const string right = "right";

    public const string rightBottom = "right-bottom";

    public const string rightBracket = "]";

    public const string rightMiddle = "right-middle";

    public const string rightParen = ")";

    public const string rightTop = "right-top";

    public const string rowGap = "row-gap";

    public const string singleQuote = "'";

    public const string slash = "/";

    public const string space = " ";

    public const string src = "src";

    public const string textIndent = "text-indent";

    public const string top = "top";

    public const string topCenter = "top-center";

    public const string topLeft = "top-left";

    public const string topLeftCorner = "top-left-corner";

    public const string topRight = "top-right";

    public const string topRightCorner = "top-right-corner";

    public const string unicode_DASH_range = "unicode-range";

    public const string url = "url";

    /// <summary>
    /// Equals url + leftParen; change one and the others must follow.
    /// </summary>
    public const string urlOpen = "url(";

    public const string verticalAlign = "vertical-align";

    public const string width = "width";

    public const string wordSpacing = "word-spacing";
}
