/*
 * Holds the text presentation values of one SVG text or span element, read from a Properties
 * lookup with a Context for colors and the inherited font size. Nullable fields stay null when
 * their attribute is missing. TextSpan's getters rely on that null to fall back to the parent
 * element. CloneStyle copies only appearance, so a generated span looks like its source but
 * carries no position.
 */
using System;
using RallaLix.Awt;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Svg.Parser;

public class TextProperties
{
    /***
     * The x.
     */
    public float? x;

    /***
     * The y.
     */
    public float? y;

    /***
     * The dx.
     */
    public float? dx;

    /***
     * The dy.
     */
    public float? dy;

    /***
     * The fill color.
     */
    public Color fillColor;

    /***
     * The stroke color.
     */
    public Color strokeColor;

    /***
     * The stroke width.
     */
    public float? strokeWidth;

    /***
     * The font name.
     */
    public String fontName;

    /***
     * The font size.
     */
    public float? fontSize;

    /***
     * The font weight.
     */
    public String fontWeight;

    /***
     * The font style.
     */
    public String fontStyle;

    /***
     * The text anchor.
     */
    public String textAnchor;

    /***
     * The start offset.
     */
    public String startOffset;

    /***
     * The text length.
     */
    public float? textLength;

    /***
     * The length adjust.
     */
    public String lengthAdjust;

    /***
     * The preserve space.
     */
    public bool preserveSpace;

    public TextProperties()
    {
    }

    /// <summary>
    /// Reads every attribute once at construction, then fills in stroke defaults so a stroke is
    /// always complete, with both a color and a width, or has neither a color nor a positive width.
    /// </summary>
    public TextProperties(Properties props, Context ctx)
    {
        x = props.GetFloat(baa.bgq.BQ());
        y = props.GetFloat(baa.bgq.jw());
        dx = props.GetFloat(baa.bgq.KY());
        dy = props.GetFloat(baa.bgq.Ky());
        fillColor = props.GetColor(baa.bgq.Jv(), ctx);
        strokeColor = props.GetColor(baa.bgq.Jw(), ctx);
        strokeWidth = props.GetFloat(baa.bgq.jD());
        // A stroke color without a width gets a width of 1.
        if (!strokeWidth.HasValue && strokeColor != null)
        {
            strokeWidth = 1.0f;
        }
        // For example, a width of 2 with no stroke color and a red fill gives a red stroke, and
        // with no fill it gives black. A width of 0 leaves the stroke color null.
        if (strokeColor == null && strokeWidth.HasValue && strokeWidth.Value > 0)
        {
            if (fillColor != null)
            {
                strokeColor = fillColor;
            }
            else
            {
                strokeColor = Color.BLACK;
            }
        }
        fontName = props.GetString(baa.bgq.jH());
        // The size falls back to the context's font size when a context is given.
        fontSize = props.GetFloat(baa.bgq.jh(), ctx != null ? ctx.fontSize : null);
        fontWeight = props.GetString(baa.bgq.jI());
        fontStyle = props.GetString(baa.bgq.ji());
        textAnchor = props.GetString(baa.bgq.jJ());
        startOffset = props.GetString(baa.bgq.KZ());
        textLength = props.GetFloat(baa.bgq.Kz());
        lengthAdjust = props.GetString(baa.bgq.kA());
        // True only when that string attribute equals one fixed value.
        preserveSpace = JString.Equals(baa.bgq.ka(), props.GetStringAttr(baa.bgq.kB()));
    }

    /// <summary>
    /// Copies colors, stroke width, font fields and anchor. Positions, offsets, text length, length
    /// adjust and preserveSpace stay unset, so a span made from the clone has no x, y, dx or dy of
    /// its own.
    /// </summary>
    public virtual TextProperties CloneStyle()
    {
        return new TextProperties
        {
            fillColor = fillColor,
            strokeColor = strokeColor,
            strokeWidth = strokeWidth,
            fontName = fontName,
            fontSize = fontSize,
            fontWeight = fontWeight,
            fontStyle = fontStyle,
            textAnchor = textAnchor
        };
    }
}
