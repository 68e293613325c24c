/*
 * Abstract per-pixel colour model. The shared default holds alpha in the top byte and red, green
 * and blue below it, and compatible rasters are plain int buffers.
 */
using SkiaSharp;

namespace RallaLix.Awt
{
    public abstract class ColorModel : global::RallaLix.Awt.Transparency
    {
        /// <summary>
        /// One instance is shared by every caller of GetRGBdefault.
        /// </summary>
        private static readonly global::RallaLix.Awt.ColorModel rgbDefault = new global::RallaLix.Awt.DirectColorModel(32, 16711680, 65280, 255, -16777216);
        public abstract int GetRGB(int pixel);
        public abstract bool HasAlpha();
        public static global::RallaLix.Awt.ColorModel GetRGBdefault()
        {
            return rgbDefault;
        }
        public bool IsAlphaPremultiplied()
        {
            return false;
        }
        public int GetTransparency()
        {
            if (!HasAlpha())
            {
                return 1;
            }
            return 3;
        }
        /// <summary>
        /// Allocates a w * h int buffer with no linked image, so writes stay in the buffer.
        /// </summary>
        public global::RallaLix.Awt.WritableRaster CreateCompatibleWritableRaster(int w, int h)
        {
            return new global::RallaLix.Awt.WritableRaster(w, h, new global::RallaLix.Awt.DataBufferInt(w * h), null);
        }
    }
}
