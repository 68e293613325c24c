namespace RallaLix.Engine.Html.Engine.Css;

/// <summary>
/// CSS property names the computed style reads, in lower case.
/// </summary>
public static class PropertyNames
{
    public const string aspectratio = "aspect-ratio";

    public const string color = "color";

    public const string display = "display";

    public const string FONT_FAMILY = "font-family";

    /// <summary>
    /// The font shorthand sets family, style, weight, size and line height together, so it must be
    /// read alongside the longhands.
    /// </summary>
    public const string FONT_SHORTHAND = "font";

    public const string FONT_STYLE = "font-style";

    public const string FONT_WEIGHT = "font-weight";

    public const string fontvariant = "font-variant";

    public const string LINE_HEIGHT = "line-height";

    public const string opacity = "opacity";

    /// <summary>
    /// Not a property name: the text is a single plus sign, although it sits in this list.
    /// </summary>
    public const string PLUS_SIGN = "+";

    public const string position = "position";

    public const string STYLE_FLOAT = "float";

    public const string transform = "transform";

    public const string VISIBILITY = "visibility";

    public const string zindex = "z-index";
}
