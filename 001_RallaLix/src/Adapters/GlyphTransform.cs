/*
 * Converts a FontFace's font-unit metrics and glyph advances into pixels for one size. It can also
 * apply synthetic bold, whole-pixel rounding, a width factor or a 2x2 matrix. The other two
 * constructors chain to the four-argument one, which derives a 16.16 fixed-point scale from the
 * size and units per em and precomputes the line metrics. Those constructors then replace the
 * scale or add a factor afterwards. ComputeAdvance turns a glyph advance into pixels with that
 * scale and backs both GetXOffset and GetYOffset.
 */
using RallaLix;

namespace Adapters;

internal sealed class GlyphTransform
{
    private readonly FontFace face;

    private readonly bool syntheticBold;

    private readonly bool fractionalMetrics;

    /// <summary>
    /// Fixed-point 16.16 factor from font units to 26.6 pixel units; size 12 at 2048 units per em
    /// gives (768 &lt;&lt; 16) / 2048 = 24576.
    /// </summary>
    private readonly long scale;

    /// <summary>
    /// Synthetic-bold widening in 26.6 units, one thirty-second of the pixel size: 768 / 32 = 24,
    /// so 0.375 px at size 12.
    /// </summary>
    private readonly int boldExtra;

    private readonly float pointSize;

    private readonly float advanceScale;

    private readonly float ascent;

    private readonly float descent;

    private readonly float leading;

    /// <summary>
    /// Null unless the matrix constructor ran; when set it switches ComputeAdvance and GetYOffset
    /// to the transformed path.
    /// </summary>
    private readonly double[] matrix;

    private readonly long xFactor;

    private readonly long yFactor;

    public float PointSize() => pointSize;

    public float AdvanceScale() => advanceScale;

    public float LeftOffset() => ascent;

    public float TopOffset() => descent;

    public float AdvanceWidth() => leading;

    /// <summary>
    /// Builds every metric at size times widthFactor, and widthScale later divides unmatrixed
    /// advances by the same factor.
    /// </summary>
    public GlyphTransform(FontFace face, float size, bool bold, bool fractional, double widthFactor)
        : this(face, (float)((double)size * widthFactor), bold, fractional)
    {
        widthScale = widthFactor;
    }

    public GlyphTransform(FontFace face, float size, bool bold, bool fractional, double m00, double m10, double m01, double m11)
        : this(face, size, bold, fractional)
    {
        // yScale is size times the length of the transformed vertical unit vector; the scale is
        // rebuilt from it, with at least one 26.6 unit, replacing the chained constructor's scale.
        double yScale = Math.Sqrt((double)size * m01 * ((double)size * m01) + (double)size * m11 * ((double)size * m11));
        uint scaledSize = (uint)(yScale * 64.0);
        scale = FixedDivide(Math.Max(1u, scaledSize), face.UnitsPerEm());
        // The first matrix column relative to yScale, stored as 16.16 values, with the y part
        // negated.
        xFactor = (long)((double)size * m00 / yScale * 65536.0);
        yFactor = (long)(0.0 - (double)size * m10 / yScale * 65536.0);
        matrix = new double[4] { m00, m10, m01, m11 };
        boldExtra = (int)(FixedMultiply(face.UnitsPerEm(), scale) / 32);
    }

    /// <summary>
    /// Set to 1.0 through the four-argument constructor and overwritten only by the width-factor
    /// constructor; 1.0 leaves advances undivided.
    /// </summary>
    private readonly double widthScale = 1.0;

    public GlyphTransform(FontFace face, float size, bool bold, bool fractional)
    {
        this.face = face;
        pointSize = size;
        syntheticBold = bold;
        fractionalMetrics = fractional;
        advanceScale = size;
        uint size64 = (uint)(size * 64f);
        // A size below 1/64 would truncate to zero and give a zero scale, so it is raised to one
        // unit.
        if (size64 == 0) size64 = 1u;
        scale = FixedDivide((long)size64, face.UnitsPerEm());
        // Rounds the 26.6 size to a whole pixel, e.g. 12.3: 787 + 32 = 819, masked to 768.
        long roundedSize = (long)(size64 + 32u) & (-64L);
        foreach (var (first, second) in face.RecordPairs)
        {
            // A record pair whose two values both equal the rounded pixel size snaps scale and
            // advanceScale to that whole size; the first match wins.
            if (second << 6 == roundedSize && first << 6 == roundedSize)
            {
                scale = FixedDivide((long)second << 6, face.UnitsPerEm());
                advanceScale = second;
                break;
            }
        }

        float negativeAscent = (0f - (float)ScaleToPoints(face.Ascender(), scale));
        float descentValue = (0f - (float)ScaleToPoints(face.Descender(), scale));
        float leadingValue = (float)ScaleToPoints(face.LineGap(), scale) + negativeAscent - descentValue;
        ascent = 0f - negativeAscent;
        descent = descentValue;
        leading = leadingValue;
        boldExtra = (int)(FixedMultiply(face.UnitsPerEm(), scale) / 32);
    }

    private static long FixedDivide(long value, long divisor)
    {
        // Rounded (value << 16) / divisor, giving 16.16 fixed point; the divisor must be nonzero.
        return ((value << 16) + (divisor >> 1)) / divisor;
    }

    private static long FixedMultiply(long value, long factor)
    {
        // Rounds the 16.16 product to nearest, treating negatives symmetrically so halves round
        // away from zero on both sides.
        long product = value * factor;
        if (product < 0)
        {
            return -(-product + 32768 >> 16);
        }

        return product + 32768 >> 16;
    }

    private static long MultiplyDivide(long value, long factor, long divisor)
    {
        return (value * factor + (divisor >> 1)) / divisor;
    }

    private static double ScaleToPoints(long units, long factor)
    {
        // Units times the 16.16 factor give 26.6, so dividing by 65536 and 64 yields pixels.
        return (float)units * (float)factor / 65536.0 / 64.0;
    }

    public float GetXOffset(int glyph)
    {
        return this.ComputeAdvance(glyph).Item1;
    }

    public float GetYOffset(int glyph)
    {
        if (matrix != null)
        {
            return this.ComputeAdvance(glyph).Item2;
        }

        return 0f;
    }

    private (float, float) ComputeAdvance(int glyph)
    {
        // Glyph ids whose low 16 bits are 0xFFFE or 0xFFFF have no advance.
        if ((glyph & 0xFFFE) == 65534)
        {
            return new ValueTuple<float, float>(0f, 0f);
        }

        // A 16.16 pixel advance: 1229 units at scale 24576 gives 1229 * 24576 / 64 = 471936, about
        // 7.2 px.
        long advance = MultiplyDivide(face.GetAdvance(glyph), scale, 64L);
        bool embolden = syntheticBold && face.HasOutline(glyph);
        if (!fractionalMetrics)
        {
            // Whole-pixel mode rounds the 26.6 advance to full pixels and shifts it to 16.16: 461
            // becomes 448, so 7 px.
            advance = ((FixedMultiply(face.GetAdvance(glyph), scale) + 32) & (-64L)) << 10;
        }

        if (embolden)
        {
            advance += (long)boldExtra << 10;
        }

        if (matrix != null)
        {
            float dx;
            float dy;
            if (fractionalMetrics)
            {
                double advanceValue = (double)advance / 65536.0;
                dx = (float)(advanceValue * ((double)xFactor / 65536.0));
                dy = (float)(0.0 - advanceValue * ((double)yFactor / 65536.0));
            }
            else
            {
                // Shifting right by 10 returns to 26.6, which FixedMultiply scales by the 16.16
                // factors before dividing by 64 for pixels.
                long pixels = advance >> 10;
                dx = (float)((double)FixedMultiply(pixels, xFactor) / 64.0);
                dy = (float)(0.0 - (double)FixedMultiply(pixels, yFactor) / 64.0);
            }

            double m00 = matrix[0];
            double m10 = matrix[1];
            double m01 = matrix[2];
            double m11 = matrix[3];
            // The vector is mapped back through the inverse of the 2x2 matrix; a zero determinant
            // yields infinite or NaN offsets.
            double determinant = m00 * m11 - m01 * m10;
            return new ValueTuple<float, float>((float)((m11 * (double)dx - m01 * (double)dy) / determinant),
                (float)((0.0 - m10 * (double)dx + m00 * (double)dy) / determinant));
        }

        float width = advance / 65536f;
        return new ValueTuple<float, float>(widthScale == 1.0 ? width : (float)((double)width / widthScale), 0f);
    }

    public FontFace Source() => face;
}
