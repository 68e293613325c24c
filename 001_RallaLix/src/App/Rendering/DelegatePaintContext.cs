/*
 * Fills paint rasters by calling a caller-supplied function once per pixel and storing the packed
 * ARGB int it returns, one row at a time, in a raster that uses the default RGB color model.
 */
using System;

namespace App.Rendering
{
    internal sealed class DelegatePaintContext : global::RallaLix.Awt.PaintContext
    {
        /// <summary>
        /// Maps a device-space sample point to a packed ARGB pixel value.
        /// </summary>
        private readonly global::System.Func<double, double, int> sampler;

        public DelegatePaintContext(global::System.Func<double, double, int> sampler)
        {
            this.sampler = sampler;
        }

        public void Dispose()
        {
        }

        public global::RallaLix.Awt.ColorModel GetColorModel()
        {
            return global::RallaLix.Awt.ColorModel.GetRGBdefault();
        }

        public global::RallaLix.Awt.Raster GetRaster(int x, int y, int w, int h)
        {
            global::RallaLix.Awt.WritableRaster raster = GetColorModel().CreateCompatibleWritableRaster(w, h);
            int[] rowPixels = new int[w];
            for (int row = 0; row < h; row++)
            {
                for (int column = 0; column < w; column++)
                {
                    // Samples at pixel centres. For GetRaster(10, 20, ...) the first call is
                    // sampler(10.5, 20.5).
                    rowPixels[column] = sampler(x + column + 0.5, y + row + 0.5);
                }
                raster.SetDataElements(0, row, w, 1, rowPixels);
            }
            return raster;
        }
    }
}
