/*
 * Holds a pixel array with its size, offset and row stride as given, without checks. It keeps the
 * caller's array reference, so later edits to that array are visible through Pixels.
 */
namespace RallaLix.Awt
{
    public class MemoryImageSource : global::RallaLix.Awt.ImageProducer
    {
        internal readonly int Width;
        internal readonly int Height;
        internal readonly int[] Pixels;
        internal readonly int Offset;
        internal readonly int ScanSize;
        public MemoryImageSource(int w, int h, int[] pix, int off, int scan)
        {
            Width = w;
            Height = h;
            Pixels = pix;
            Offset = off;
            ScanSize = scan;
        }
    }
}
