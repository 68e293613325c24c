/*
 * A row-major pixel grid over a DataBuffer with its origin always at (0, 0), where element (x, y)
 * sits at index y * width + x. A WritableRaster may be linked to a BufferedImage, in which case
 * writes go both to the buffer and to the image.
 */
namespace RallaLix.Awt
{
    public class Raster
    {
        protected readonly int width;
        protected readonly int height;
        protected readonly global::RallaLix.Awt.DataBuffer dataBuffer;
        internal Raster(int width, int height, global::RallaLix.Awt.DataBuffer dataBuffer)
        {
            this.width = width;
            this.height = height;
            this.dataBuffer = dataBuffer;
        }
        public int GetWidth()
        {
            return width;
        }
        public int GetHeight()
        {
            return height;
        }
        public int GetMinX()
        {
            return 0;
        }
        public int GetMinY()
        {
            return 0;
        }
        public global::RallaLix.Awt.DataBuffer GetDataBuffer()
        {
            return dataBuffer;
        }
        /// <summary>
        /// Copies a w by h block out, packed with stride w. An int[] outData is reused; anything
        /// else, including null, is replaced by a new array.
        /// </summary>
        public object GetDataElements(int x, int y, int w, int h, object outData)
        {
            int[] result = outData as int[] ?? new int[w * h];
            for (int row = 0; row < h; row++)
            {
                for (int column = 0; column < w; column++)
                {
                    result[row * w + column] = dataBuffer.GetElem(((y + row) * width) + x + column);
                }
            }
            return result;
        }
    }
    public class WritableRaster : global::RallaLix.Awt.Raster
    {
        private readonly global::RallaLix.Awt.BufferedImage image;
        internal WritableRaster(int width, int height, global::RallaLix.Awt.DataBuffer dataBuffer, global::RallaLix.Awt.BufferedImage image = null) : base(width, height, dataBuffer)
        {
            this.image = image;
        }
        /// <summary>
        /// inData must be an int[] packed with stride w, or the cast throws. After the buffer is
        /// updated, a linked image receives the same pixels through SetRGB at the same coordinates,
        /// which bounds-checks each one.
        /// </summary>
        public void SetDataElements(int x, int y, int w, int h, object inData)
        {
            int[] values = (int[]) inData;
            for (int row = 0; row < h; row++)
            {
                for (int column = 0; column < w; column++)
                {
                    dataBuffer.SetElem(((y + row) * width) + x + column, values[row * w + column]);
                }
            }
            image?.SetRGB(x, y, w, h, values, 0, w);
        }
    }
}
