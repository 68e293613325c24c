/*
 * Abstract image base that requires size queries and a graphics object. The SCALE_ constants are
 * distinct power-of-two flags, and Flush does nothing unless overridden.
 */
using SkiaSharp;

namespace RallaLix.Awt
{
    public abstract class Image
    {
        public const int SCALE_DEFAULT = 1;
        public const int SCALE_FAST = 2;
        public const int SCALE_SMOOTH = 4;
        public const int SCALE_REPLICATE = 8;
        public const int SCALE_AREA_AVERAGING = 16;
        public abstract int GetWidth(global::RallaLix.Awt.ImageObserver observer);
        public abstract int GetHeight(global::RallaLix.Awt.ImageObserver observer);
        public abstract global::RallaLix.Awt.Graphics GetGraphics();
        public virtual void Flush()
        {
        }
    }
}
