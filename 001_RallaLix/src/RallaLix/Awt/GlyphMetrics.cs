
/*
 * Holds a glyph's horizontal and vertical advances, its bounds, and whether it is laid out
 * horizontally.
 */
namespace RallaLix.Awt
{
    public class GlyphMetrics
    {
        private readonly float advanceX;
        private readonly float advanceY;
        private readonly Rectangle2D bounds;
        private readonly bool horizontal;

        /// <summary>
        /// Builds a horizontal glyph with a vertical advance of 0.
        /// </summary>
        public GlyphMetrics(float advance, Rectangle2D bounds,
            byte glyphType) : this(true, advance, 0, bounds, glyphType)
        {
        }

        public GlyphMetrics(bool horizontal, float advanceX,
            float advanceY, Rectangle2D bounds, byte glyphType)
        {
            this.advanceX = advanceX;
            this.advanceY = advanceY;
            this.bounds = bounds;
            this.horizontal = horizontal;
        }

        /// <summary>
        /// Horizontal glyphs report advanceX; others report advanceY.
        /// </summary>
        public float GetAdvance() => horizontal ? advanceX : advanceY;
        public float GetAdvanceX() => advanceX;
        public float GetAdvanceY() => advanceY;
        /// <summary>
        /// Returns a clone, so callers cannot change the stored bounds.
        /// </summary>
        public Rectangle2D GetBounds2D() => (Rectangle2D)bounds.Clone();
    }

}
