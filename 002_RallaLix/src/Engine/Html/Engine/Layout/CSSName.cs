namespace RallaLix.Engine.Html.Engine.Layout;

/// <summary>
/// Property names, sides and keywords that the intrinsic sizing and the Word export look up in a
/// computed style. The border names stand for the side that is passed on.
/// </summary>
public static class CSSName
{
    public const string ASC = " ";
    public const string BACKGROUND_COLOR = "background-color";
    public const string BACKGROUND_IMAGE = "background-image";
    public const string BGCOLOR = "background-color";
    public const string BORDER_BOTTOM_COLOR = "bottom";
    public const string BORDER_BOTTOM_LEFT_RADIUS = "border-bottom-left-radius";
    public const string BORDER_BOTTOM_RIGHT_RADIUS = "border-bottom-right-radius";
    public const string BORDER_BOTTOM_STYLE = "bottom";
    public const string BORDER_LEFT_COLOR = "left";
    public const string BORDER_LEFT_STYLE = "left";
    public const string BORDER_RIGHT_COLOR = "right";
    public const string BORDER_RIGHT_STYLE = "right";
    public const string BORDER_TOP_COLOR = "top";
    public const string BORDER_TOP_LEFT_RADIUS = "border-top-left-radius";
    public const string BORDER_TOP_RIGHT_RADIUS = "border-top-right-radius";
    public const string BORDER_TOP_STYLE = "top";
    public const string BOX_SIZING = "box-sizing";
    public const string FLEX_DIRECTION = "flex-direction";
    public const string FLEX_WRAP = "flex-wrap";
    public const string HEIGHT = "height";
    public const string HORIZONTAL_TB = "checkbox";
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
    public const string ROW_GAP = "column-gap";
    public const string SELECT = "select";
    public const string TB = "radio";
    public const string TEXTAREA = "textarea";
    public const string WHITE_SPACE = "white-space";
    public const string WIDTH = "width";
    public const string WORD_SPACING = "word-spacing";
}
