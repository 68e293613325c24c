/*
 * Turns a GlyphTransform from the font's glyph strike into integer font metrics. Vertical values
 * use a 0.95 bias, so any fraction of at least 0.05 counts as a whole pixel. Widths use half-up
 * rounding of the transform's per-glyph x advances.
 */
using Adapters;
using RallaLix.Awt;

namespace App.Rendering;

internal sealed class GlyphFontMetrics : FontMetrics
{
    private const float RoundingBias = 0.95f;

    private readonly GlyphTransform transform;

    private readonly float ascent;

    private readonly float descent;

    private readonly float leading;

    private int[] widthsCache;

    public GlyphFontMetrics(RallaLix.Awt.Font font)
        : this(font, new FontRenderContext((AffineTransform)null, false, false))
    {
    }

    public GlyphFontMetrics(RallaLix.Awt.Font font, FontRenderContext context)
        : base(font)
    {
        transform = font.GetGlyphStrike(context);
        ascent = transform.LeftOffset();
        descent = transform.TopOffset();
        leading = transform.AdvanceWidth();
    }

    public override int GetAscent()
    {
        return (int)(0.95f + ascent);
    }

    public override int GetDescent()
    {
        return (int)(0.95f + descent);
    }

    public override int GetLeading()
    {
        // Leading is a difference of two rounded sums, so GetHeight, which adds the same rounded
        // sum to the ascent, equals ascent plus descent plus leading.
        int num = (int)(0.95f + descent + leading);
        return num - (int)(0.95f + descent);
    }

    public override int GetHeight()
    {
        return GetAscent() + (int)(0.95f + descent + leading);
    }

    private float GetGlyphWidth(int codePoint)
    {
        return transform.GetXOffset(font.nativeFont.GetGlyphIndex(codePoint));
    }

    public override int CharWidth(char ch)
    {
        return (int)(0.5 + (double)GetGlyphWidth(ch));
    }

    public override int CharWidth(int codePoint)
    {
        return (int)(0.5 + (double)GetGlyphWidth(codePoint));
    }

    public override int StringWidth(string str)
    {
        float num = 0f;
        // Widths are summed as floats and rounded once, so fractions are not lost per character.
        for (int i = 0; i < str.Length; i++)
        {
            int num2 = CodePointReader.CodePointAt(str, i);
            num += GetGlyphWidth(num2);
            // Skips the low surrogate of a pair; an unpaired surrogate is measured as its own
            // unit.
            if (num2 > 65535)
            {
                i++;
            }
        }

        return (int)(0.5 + (double)num);
    }

    public override int CharsWidth(char[] data, int off, int len)
    {
        return StringWidth(new string(data, off, len));
    }

    public override int[] GetWidths()
    {
        if (widthsCache == null)
        {
            int[] array = new int[256];
            for (int i = 0; i < 256; i++)
            {
                array[i] = (int)(0.5 + (double)GetGlyphWidth(i));
            }

            widthsCache = array;
        }

        // Returns a copy so callers cannot change the cached table.
        return (int[])widthsCache.Clone();
    }
}
