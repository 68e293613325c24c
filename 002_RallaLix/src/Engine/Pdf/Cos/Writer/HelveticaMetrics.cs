using RallaLix.Java.Lang;

namespace RallaLix.Engine.Pdf.Cos.Writer;

/// <summary>
/// Метрики ширины символов Helvetica (PDF 32000-1:2008, §9.6) в 1/1000 em.
/// Используется для приближённого измерения ширины строки.
/// </summary>
public sealed class HelveticaMetrics
{
    private const int DEFAULT_WIDTH = 556;

    /// <summary>
    /// 95 entries indexed by code minus 32. The last row covers 112 to 126 and so has 15 values.
    /// </summary>
    private static readonly int[] Widths =
    {
        /* 32-47  */
        278, 278, 355, 556, 556, 889, 667, 191, 333, 333, 389, 584, 278, 333, 278, 278,
        /* 48-63  */
        556, 556, 556, 556, 556, 556, 556, 556, 556, 556, 278, 278, 584, 584, 584, 556,
        /* 64-79  */
        1015, 667, 667, 722, 722, 667, 611, 778, 722, 278, 500, 667, 556, 833, 722, 778,
        /* 80-95  */
        667, 778, 722, 667, 611, 722, 667, 944, 667, 667, 611, 278, 278, 278, 469, 556,
        /* 96-111 */
        333, 556, 556, 500, 556, 556, 278, 556, 556, 222, 222, 500, 222, 833, 556, 556,
        /* 112-126 */
        556, 556, 333, 500, 278, 556, 500, 722, 500, 500, 500, 334, 260, 334, 584
    };

    private HelveticaMetrics()
    {
    }

    /// <summary>Ширина (в 1/1000 em) для символа. Символы вне диапазона 32-126 возвращают 556 (средняя ширина).</summary>
    public static int CharWidth(char c)
    {
        if (c >= 32 && c <= 126)
        {
            return Widths[c - 32];
        }

        return DEFAULT_WIDTH;
    }

    /// <summary>Ширина строки в условных пунктах при данной кегле.</summary>
    public static float StringWidth(string text, float fontSize)
    {
        var total = 0;
        for (var i = 0; i < text.Length; i++)
        {
            total += CharWidth(text[i]);
        }

        // Example: "Hi" at size 12 gives (722 + 222) / 1000 * 12 = 11.328. An empty string gives
        // 0.
        return total / 1000f * fontSize;
    }
}
