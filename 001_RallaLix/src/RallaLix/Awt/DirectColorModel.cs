/*
 * Decodes packed pixels into 8-bit ARGB through one bit mask per channel, scaling channels that
 * are not 8 bits wide to the range 0-255. A zero mask reads as 255.
 */
using SkiaSharp;
using System.Numerics;

namespace RallaLix.Awt
{
    public class DirectColorModel : global::RallaLix.Awt.ColorModel
    {
        private readonly int redMask;
        private readonly int greenMask;
        private readonly int blueMask;
        private readonly int alphaMask;
        /// <summary>
        /// Passes no alpha mask, so HasAlpha is false and GetRGB reports alpha 255.
        /// </summary>
        public DirectColorModel(int bits, int rmask, int gmask, int bmask) : this(bits, rmask, gmask, bmask, 0)
        {
        }
        public DirectColorModel(int bits, int rmask, int gmask, int bmask, int amask)
        {
            redMask = rmask;
            greenMask = gmask;
            blueMask = bmask;
            alphaMask = amask;
        }
        /// <summary>
        /// Takes the channel's shift from the mask's trailing zeros and its width from the mask's
        /// bit count. The unsigned shift keeps a top-byte alpha positive. For a 5-bit mask 0xF800
        /// holding 16, the result is 16 * 255 / 31 = 131.
        /// </summary>
        private static int ExtractComponent(int pixel, int mask)
        {
            if (mask == 0)
            {
                return 255;
            }
            int shift = BitOperations.TrailingZeroCount(mask);
            int bits = BitOperations.PopCount((uint) mask);
            int value = (pixel & mask) >>> shift;
            if (bits != 8)
            {
                return (value * 255) / ((1 << bits) - 1);
            }
            return value;
        }
        public override int GetRGB(int pixel)
        {
            return (ExtractComponent(pixel, alphaMask) << 24) | (ExtractComponent(pixel, redMask) << 16) | (ExtractComponent(pixel, greenMask) << 8) | ExtractComponent(pixel, blueMask);
        }
        public override bool HasAlpha()
        {
            return alphaMask != 0;
        }
        public int GetRedMask()
        {
            return redMask;
        }
        public int GetGreenMask()
        {
            return greenMask;
        }
        public int GetBlueMask()
        {
            return blueMask;
        }
        public int GetAlphaMask()
        {
            return alphaMask;
        }
    }
}
