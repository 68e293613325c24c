/*
 * Reads a rectangle of ARGB pixels from a BufferedImage into an int array: either the caller's
 * array at a given offset and stride, or a new packed array it allocates. Grabbing runs
 * synchronously and always reports success.
 */
using SkiaSharp;

namespace RallaLix.Awt
{
    public class PixelGrabber
    {
        private readonly global::RallaLix.Awt.BufferedImage image;
        private readonly int x;
        private readonly int y;
        private int width;
        private int height;
        private int[] pixels;
        private readonly int offset;
        private readonly int scanSize;
        /// <summary>
        /// The image must be a BufferedImage or the cast throws InvalidCastException. No array is
        /// stored, so GrabPixels allocates one.
        /// </summary>
        public PixelGrabber(global::RallaLix.Awt.Image img, int x, int y, int w, int h, bool forceRGB)
        {
            image = (global::RallaLix.Awt.BufferedImage) img;
            this.x = x;
            this.y = y;
            width = w;
            height = h;
        }
        public PixelGrabber(global::RallaLix.Awt.Image img, int x, int y, int w, int h, int[] pix, int off, int scansize)
        {
            image = (global::RallaLix.Awt.BufferedImage) img;
            this.x = x;
            this.y = y;
            width = w;
            height = h;
            pixels = pix;
            offset = off;
            scanSize = scansize;
        }
        public bool GrabPixels()
        {
            // A negative size means the rest of the image from x or y. For example, width 100 with
            // x 30 gives 70.
            if (width < 0)
            {
                width = image.GetWidth() - x;
            }
            if (height < 0)
            {
                height = image.GetHeight() - y;
            }
            if (pixels == null)
            {
                // An allocated array is packed with offset 0 and a stride equal to width.
                pixels = new int[width * height];
                image.GetRGB(x, y, width, height, pixels, 0, width);
            }
            else
            {
                image.GetRGB(x, y, width, height, pixels, offset, scanSize);
            }
            return true;
        }
        public bool GrabPixels(long ms)
        {
            return GrabPixels();
        }
        public object GetPixels()
        {
            return pixels;
        }
        public int GetWidth()
        {
            return width;
        }
        public int GetHeight()
        {
            return height;
        }
        /// <summary>
        /// Always returns 32, whether or not GrabPixels has run.
        /// </summary>
        public int GetStatus()
        {
            return 32;
        }
        /// <summary>
        /// Returns the default model because GetRGB produces ARGB ints.
        /// </summary>
        public global::RallaLix.Awt.ColorModel GetColorModel()
        {
            return global::RallaLix.Awt.ColorModel.GetRGBdefault();
        }
    }
}
