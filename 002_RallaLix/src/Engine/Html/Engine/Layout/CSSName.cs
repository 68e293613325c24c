namespace RallaLix.Engine.Html.Engine.Layout;

/// <summary>
/// Property names, sides and keywords that the intrinsic sizing and the Word export look up in a
/// computed style.
/// </summary>
public static class CSSName
{
    /// <summary>Never filled: the members read from here are hidden strings.</summary>
    private static string[] slots;

    /// <summary>
    /// Each internal member reads one index of slots, numbered 0 to 12 in declaration order with no
    /// gaps or repeats; a new member takes the next free index.
    /// </summary>
    internal static string ASC => slots[0];
    /// <summary>
    /// Public members are compile-time constants, so other assemblies copy their text in at build
    /// time and must be rebuilt to see a changed value.
    /// </summary>
    public const string BACKGROUND_COLOR = "background-color";
    public const string BACKGROUND_IMAGE = "background-image";
    internal static string BGCOLOR => slots[1];
    internal static string BORDER_BOTTOM_COLOR => slots[2];
    public const string BORDER_BOTTOM_LEFT_RADIUS = "border-bottom-left-radius";
    public const string BORDER_BOTTOM_RIGHT_RADIUS = "border-bottom-right-radius";
    internal static string BORDER_BOTTOM_STYLE => slots[3];
    internal static string BORDER_LEFT_COLOR => slots[4];
    internal static string BORDER_LEFT_STYLE => slots[5];
    internal static string BORDER_RIGHT_COLOR => slots[6];
    internal static string BORDER_RIGHT_STYLE => slots[7];
    internal static string BORDER_TOP_COLOR => slots[8];
    public const string BORDER_TOP_LEFT_RADIUS = "border-top-left-radius";
    public const string BORDER_TOP_RIGHT_RADIUS = "border-top-right-radius";
    internal static string BORDER_TOP_STYLE => slots[9];
    public const string BOX_SIZING = "box-sizing";
    public const string COLUMN_GAP = "column-gap";
    public const string FLEX_DIRECTION = "flex-direction";
    public const string FLEX_WRAP = "flex-wrap";
    public const string HEIGHT = "height";
    internal static string HORIZONTAL_TB => slots[10];
    /// <summary>
    /// INPUT has the same text as HtmlValues.INPUT_ELEMENT, so either one matches the input element
    /// name.
    /// </summary>
    public const string INPUT = "input";
    public const string LETTER_SPACING = "letter-spacing";
    public const string LIST_STYLE_POSITION = "list-style-position";
    public const string MARGIN_LEFT = "margin-left";
    public const string MARGIN_RIGHT = "margin-right";
    public const string MAX_CONTENT = "max-content";
    public const string MAX_HEIGHT = "max-height";
    public const string MAX_WIDTH = "max-width";
    public const string MIN_CONTENT = "min-content";
    public const string MIN_HEIGHT = "min-height";
    public const string MIN_WIDTH = "min-width";
    public const string PADDING_BOTTOM = "padding-bottom";
    public const string PADDING_LEFT = "padding-left";
    public const string PADDING_RIGHT = "padding-right";
    public const string PADDING_TOP = "padding-top";
    internal static string ROW_GAP => slots[11];
    public const string SELECT = "select";
    internal static string TB => slots[12];
    public const string TEXTAREA = "textarea";
    public const string WHITE_SPACE = "white-space";
    public const string WIDTH = "width";
    public const string WORD_SPACING = "word-spacing";
}
