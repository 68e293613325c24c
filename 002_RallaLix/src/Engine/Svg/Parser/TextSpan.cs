/*
 * Represents one run of SVG text together with its properties and cached font metrics. The
 * incoming string is stored twice: rawText gets one pattern replacement, and text gets two others
 * and is what width measurement uses. Font name, size, style, weight and fill color are resolved
 * upward: a span without its own value asks its parent Text, and so on to the root, ending in null
 * when none sets it. Metrics come from SVGParser.SetFont once and are then cached.
 */
using System;
using RallaLix.Awt;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Svg.Parser;

public class TextSpan
{
    /***
     * The parent.
     */
    public Text parent;

    /***
     * The text.
     */
    public String text;

    /***
     * The raw text.
     */
    public String rawText;

    /***
     * The props.
     */
    public TextProperties props;

    /***
     * The font metrics.
     */
    public FontMetrics fontMetrics;

    public TextSpan()
    {
    }

    public TextSpan(TextProperties pp)
    {
        props = pp;
    }

    /// <summary>
    /// Replaces any earlier text instead of extending it. Both fields derive from the same input,
    /// not from each other.
    /// </summary>
    public virtual void SetText(String str)
    {
        rawText = JString.ReplaceAll(str, baa.bgq.kb(), baa.bgq.ba());
        str = JString.ReplaceAll(str, baa.bgq.kC(), baa.bgq.ba());
        str = JString.ReplaceAll(str, baa.bgq.kc(), baa.bgq.ba());
        text = str;
    }

    /// <summary>
    /// Called by Text.Append for continuation text. It applies only the first of SetText's two
    /// replacements to text, whereas Append below applies both.
    /// </summary>
    public void AppendText(String str)
    {
        var rawPart = JString.ReplaceAll(str, baa.bgq.kb(), baa.bgq.ba());
        rawText = rawText == null ? rawPart : rawText + rawPart;
        str = JString.ReplaceAll(str, baa.bgq.kC(), baa.bgq.ba());
        text = text == null ? str : text + str;
    }

    /// <summary>
    /// A null text or rawText starts fresh with the new part; otherwise the part is added at the
    /// end.
    /// </summary>
    public virtual void Append(String str)
    {
        var rawPart = JString.ReplaceAll(str, baa.bgq.kb(), baa.bgq.ba());
        rawText = rawText == null ? rawPart : rawText + rawPart;
        str = JString.ReplaceAll(str, baa.bgq.kC(), baa.bgq.ba());
        str = JString.ReplaceAll(str, baa.bgq.kc(), baa.bgq.ba());
        if (text == null)
        {
            text = str;
            return;
        }
        text += str;
    }

    /// <summary>
    /// Builds a readable form from x, y, fill color and text joined by separators. A null fill adds
    /// nothing for the color.
    /// </summary>
    public virtual String AsString()
    {
        return JString.ValueOf(props.x) + baa.bgq.Ba() + JString.ValueOf(props.y) + baa.bgq.ba() +
               props.fillColor?.ToString() + baa.bgq.A() + text;
    }

    /// <summary>
    /// Returns 0 until both metrics and text exist. Otherwise it measures text after
    /// ContentElement.SupressWhitespaces, not the raw string.
    /// </summary>
    public virtual float StringWidth()
    {
        if (fontMetrics == null || text == null)
        {
            return 0.0f;
        }
        var compacted = ContentElement.SupressWhitespaces(text, false, true);
        return fontMetrics.StringWidth(compacted);
    }

    /// <summary>
    /// Metrics are fetched only while none are cached. Because SetFont returns null in idle mode or
    /// without text, a later call tries again. The call also leaves the chosen font set on the
    /// canvas.
    /// </summary>
    public virtual void InitFontMetrics(Context co, Graphics2D canvas, SVGParser parser, bool idleMode)
    {
        if (fontMetrics == null)
        {
            fontMetrics = parser.SetFont(canvas, GetFontName(), GetFontSize(), GetFontStyle(), GetFontWeight(), text, idleMode);
        }
    }

    /// <summary>
    /// Inherited lookup: the span's own value comes first, then the parent chain. For example, a
    /// span without a name inside a Text naming a family reports that family.
    /// </summary>
    public virtual String GetFontName()
    {
        if (props.fontName != null)
        {
            return props.fontName;
        }
        if (parent != null)
        {
            return parent.GetFontName();
        }
        return null;
    }

    /// <summary>
    /// A span with no size of its own inside a Text of size 12 reports 12. It reports null if no
    /// element up the chain sets a size.
    /// </summary>
    public virtual float? GetFontSize()
    {
        if (props.fontSize.HasValue)
        {
            return props.fontSize;
        }
        if (parent != null)
        {
            return parent.GetFontSize();
        }
        return null;
    }

    public virtual String GetFontStyle()
    {
        if (props.fontStyle != null)
        {
            return props.fontStyle;
        }
        if (parent != null)
        {
            return parent.GetFontStyle();
        }
        return null;
    }

    public virtual String GetFontWeight()
    {
        if (props.fontWeight != null)
        {
            return props.fontWeight;
        }
        if (parent != null)
        {
            return parent.GetFontWeight();
        }
        return null;
    }

    /// <summary>
    /// Fill follows the same upward lookup, ending in null when no element sets one.
    /// </summary>
    public virtual Color GetFillColor()
    {
        if (props.fillColor != null)
        {
            return props.fillColor;
        }
        if (parent != null)
        {
            return parent.GetFillColor();
        }
        return null;
    }

    public virtual FontMetrics GetFontMetrics()
    {
        return fontMetrics;
    }

    public virtual void SetFontMetrics(FontMetrics fontMetrics)
    {
        this.fontMetrics = fontMetrics;
    }
}
