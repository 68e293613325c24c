/*
 * Holds an optional rendering transform plus anti-aliasing and fractional-metrics flags, which
 * Font reads to pick and cache glyph strikes.
 */
using System;

namespace RallaLix.Awt
{
    public class FontRenderContext
    {
        private readonly AffineTransform transform;
        private readonly bool antiAliased;
        private readonly bool fractionalMetrics;

        /// <summary>
        /// No transform, and both flags are false.
        /// </summary>
        public FontRenderContext() { }

        public FontRenderContext(AffineTransform tx,
            bool isAntiAliased, bool usesFractionalMetrics)
        {
            // A null or identity transform is stored as null, so IsTransformed is true only for a
            // non-identity transform.
            if (tx != null && !tx.IsIdentity())
            {
                this.transform = new AffineTransform(tx);
            }
            antiAliased = isAntiAliased;
            fractionalMetrics = usesFractionalMetrics;
        }

        public AffineTransform GetTransform()
        {
            if (this.transform != null)
            {
                return new AffineTransform(this.transform);
            }
            // Without a transform, a new default AffineTransform is returned rather than null.
            return new AffineTransform();
        }

        public bool IsTransformed() => this.transform != null;

        public bool IsAntiAliased() => antiAliased;

        public bool UsesFractionalMetrics() => fractionalMetrics;

        public override bool Equals(object obj)
        {
            // A missing transform on either side is replaced by a default AffineTransform before
            // comparing.
            if (obj is FontRenderContext frc && frc.antiAliased == antiAliased
                && frc.fractionalMetrics == fractionalMetrics)
            {
                // Compare null-safe transforms
                return Equals(frc.transform ?? new AffineTransform(),
                    this.transform ?? new AffineTransform());
            }
            return false;
        }

        /// <summary>
        /// The hash leaves out the transform, so contexts equal under Equals still hash alike.
        /// </summary>
        public override int GetHashCode()
            => HashCode.Combine(antiAliased, fractionalMetrics);
    }
}
