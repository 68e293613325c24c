using RallaLix.Awt;

namespace RallaLix.Engine.Svg.Parser;

/// <summary>
/// The paint, stroke and font settings an element hands down to its children.
/// </summary>
public class Context
{
    public string fontName;

    public float? fontSize;

    public string fontWeight;

    public string fontStyle;

    public string textAnchor;

    public Color fillColor;

    public float? fillOpacity;

    /// <summary>The gradient the element fills with, instead of fillColor.</summary>
    public Gradient gr;

    public Color strokeColor;

    public float? strokeWidth;

    public float? strokeOpacity;

    /// <summary>A BasicStroke cap constant.</summary>
    public int strokeCapStyle;

    /// <summary>A BasicStroke join constant.</summary>
    public int strokeJoinStyle;

    public Numbers dasharray;
}
