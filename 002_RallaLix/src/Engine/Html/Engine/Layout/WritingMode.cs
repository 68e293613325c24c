/*
 * Answers layout questions about vertical text from a computed style's writing-mode and
 * text-orientation values, returning false for a null style. Separately, it decides per code point
 * whether a glyph stays upright, by binary search over a sorted table of inclusive ranges.
 */
using RallaLix.Engine.Html.Engine.Css;

namespace RallaLix.Engine.Html.Engine.Layout;

/// <summary>
/// Answers whether a style asks for vertical, sideways or upright text, and
/// which code points stay upright in vertical text.
/// </summary>
public sealed class WritingMode
{
    private WritingMode()
    {
    }

    /// <summary>
    /// Holders for the CSS keywords that the style checks compare against.
    /// </summary>
    private static class WritingVerticalLr { public const string CSS_VALUE = "vertical-lr"; }

    private static class WritingVerticalRl { public const string CSS_VALUE = "vertical-rl"; }

    private static class WritingSidewaysLr { public const string CSS_VALUE = "sideways-lr"; }

    private static class WritingSidewaysRl { public const string CSS_VALUE = "sideways-rl"; }

    private static class TextOrientationSideways { public const string CSS_VALUE = "sideways"; }

    private static class TextOrientationUpright { public const string CSS_VALUE = "upright"; }

    public static bool IsVertical(ComputedStyle style)
    {
        // The two sideways writing modes count as vertical too.
        return style != null && style.IsAny("writing-mode", WritingVerticalLr.CSS_VALUE, WritingVerticalRl.CSS_VALUE, WritingSidewaysRl.CSS_VALUE, WritingSidewaysLr.CSS_VALUE);
    }

    public static bool IsVerticalRL(ComputedStyle style)
    {
        return style != null && style.IsAny("writing-mode", WritingVerticalRl.CSS_VALUE, WritingSidewaysRl.CSS_VALUE);
    }

    public static bool IsSidewaysLR(ComputedStyle style)
    {
        return style != null && style.Is_("writing-mode", WritingSidewaysLr.CSS_VALUE);
    }

    public static bool IsSideways(ComputedStyle style)
    {
        // Either a sideways writing mode or text-orientation sideways is enough.
        return style != null && (style.IsAny("writing-mode", WritingSidewaysRl.CSS_VALUE, WritingSidewaysLr.CSS_VALUE) || style.Is_("text-orientation", TextOrientationSideways.CSS_VALUE));
    }

    public static bool IsUpright(ComputedStyle style)
    {
        // text-orientation upright is ignored under either sideways writing mode.
        return style != null && style.Is_("text-orientation", TextOrientationUpright.CSS_VALUE) && !style.IsAny("writing-mode", WritingSidewaysRl.CSS_VALUE, WritingSidewaysLr.CSS_VALUE);
    }

    public static bool RotatesUnderMixed(int codePoint)
    {
        // Complement of the upright table: a code point outside every range rotates.
        return !IsUpright(codePoint);
    }

    /// <summary>
    /// Flat list of inclusive start/end pairs; it must stay ascending, non-overlapping and of even
    /// length, because IsUpright binary-searches it pair by pair.
    /// </summary>
    private static readonly int[] UprightRanges = new[] { 167, 167, 169, 169, 174, 174, 177, 177, 188, 190, 215, 215, 247, 247, 746, 747, 4352, 4607, 5121, 5759, 6320, 6399, 8214, 8214, 8216, 8217, 8220, 8221, 8224, 8225, 8240, 8241, 8251, 8252, 8258, 8258, 8263, 8265, 8273, 8273, 8293, 8293, 8413, 8416, 8418, 8420, 8448, 8449, 8451, 8457, 8463, 8463, 8467, 8468, 8470, 8471, 8478, 8483, 8485, 8485, 8487, 8487, 8489, 8489, 8494, 8494, 8501, 8511, 8517, 8522, 8524, 8525, 8527, 8585, 8588, 8591, 8734, 8734, 8756, 8757, 8960, 8967, 8972, 8991, 8996, 9003, 9085, 9114, 9150, 9165, 9167, 9167, 9169, 9179, 9186, 9250, 9252, 9471, 9632, 9753, 9760, 10087, 10102, 10131, 11026, 11055, 11088, 11097, 11159, 11159, 11192, 11217, 11219, 11243, 11248, 11263, 11856, 11857, 11904, 42191, 43360, 43391, 44032, 55295, 57344, 64255, 65040, 65055, 65072, 65096, 65104, 65111, 65113, 65122, 65127, 65135, 65281, 65292, 65294, 65307, 65311, 65376, 65504, 65511, 65520, 65528, 65532, 65533, 67968, 67999, 71040, 71167, 72192, 72383, 77824, 83583, 94176, 102879, 110576, 111359, 118464, 118492, 118496, 118512, 118526, 118735, 118784, 119295, 119376, 119425, 119520, 119679, 120832, 121519, 126976, 129023, 129280, 129791, 131072, 196605, 196608, 262141, 983040, 1048573, 1048576, 1114109 };

    public static bool IsUpright(int cp)
    {
        int lo = 0;
        // hi indexes the last pair, not the last array element.
        int hi = UprightRanges.Length / 2 - 1;
        while (lo <= hi)
        {
            int mid = (lo + hi) >> 1;
            // Below the pair's start search left, above its end search right, otherwise the point
            // is inside; e.g. 177 hits the pair (177, 177) and returns true, while 176 falls
            // between (174, 174) and (177, 177) and ends with false.
            if (cp < UprightRanges[mid * 2])
            {
                hi = mid - 1;
            }
            else if (cp > UprightRanges[mid * 2 + 1])
            {
                lo = mid + 1;
            }
            else
            {
                return true;
            }
        }
        return false;
    }
}
