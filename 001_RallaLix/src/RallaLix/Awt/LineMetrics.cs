/*
 * Captures ascent, descent and leading from a strike's LeftOffset, TopOffset and AdvanceWidth at
 * construction, along with a caller-supplied character count.
 */
using Adapters;

namespace RallaLix.Awt
{
    /// <summary>
    /// Returns information about the layout of a line of text.
    /// </summary>
    public class LineMetrics
    {
        private readonly float ascent;
        private readonly float descent;
        private readonly float leading;
        private readonly int numChars;

        internal LineMetrics(GlyphTransform metrics, int count)
        {
            ascent = metrics.LeftOffset();
            descent = metrics.TopOffset();
            leading = metrics.AdvanceWidth();
            this.numChars = count;
        }

        public int GetNumChars() => numChars;
        public float GetAscent() => ascent;
        public float GetDescent() => descent;
        public float GetLeading() => leading;
        public float GetHeight() => ascent + descent + leading;
        public int GetBaselineIndex() => Font.ROMAN_BASELINE;
        /// <summary>
        /// Offsets are relative to the roman baseline: roman 0, center (descent - ascent) / 2,
        /// hanging -ascent. So ascent 10 and descent 4 give 0, -3 and -10.
        /// </summary>
        public float[] GetBaselineOffsets() =>
            new[] { 0f, (descent - ascent) / 2, -ascent };
    }
}
