/*
 * Stores an image as a SkiaSharp bitmap and converts between its bytes and packed ARGB ints. The
 * image type chooses the bitmap's alpha type: opaque, premultiplied or unpremultiplied. Reads undo
 * premultiplication and writes apply it, while opaque images force alpha to 255 and grayscale ones
 * reduce colours to luma on write. The internal constructor wraps an existing bitmap and overrides
 * the type-based alpha and grayscale answers. GetRaster copies pixels into a WritableRaster linked
 * back to the image, and CreateGraphics premultiplies the bitmap before handing it to the
 * Skia-backed Graphics2D.
 */
using SkiaSharp;
using System;

namespace RallaLix.Awt
{
    public class BufferedImage : global::RallaLix.Awt.Image, global::RallaLix.Awt.RenderedImage
    {
        /// <summary>
        /// TYPE_CUSTOM (0) is declared, but the public constructor accepts only 1 through 13.
        /// </summary>
        public const int TYPE_CUSTOM = 0;
        public const int TYPE_INT_RGB = 1;
        public const int TYPE_INT_ARGB = 2;
        public const int TYPE_INT_ARGB_PRE = 3;
        public const int TYPE_INT_BGR = 4;
        public const int TYPE_3BYTE_BGR = 5;
        public const int TYPE_4BYTE_ABGR = 6;
        public const int TYPE_4BYTE_ABGR_PRE = 7;
        public const int TYPE_USHORT_565_RGB = 8;
        public const int TYPE_USHORT_555_RGB = 9;
        public const int TYPE_BYTE_GRAY = 10;
        public const int TYPE_USHORT_GRAY = 11;
        public const int TYPE_BYTE_BINARY = 12;
        public const int TYPE_BYTE_INDEXED = 13;
        private readonly int imageType;
        /// <summary>
        /// Premultiply swaps in a new bitmap and disposes the old one, so a reference taken from
        /// GetBitmap before that call becomes stale.
        /// </summary>
        private global::SkiaSharp.SKBitmap bitmap;
        /// <summary>
        /// Null for images from the public constructor, where the image type decides. Set only by
        /// the internal constructor, from the wrapped bitmap's alpha type.
        /// </summary>
        private readonly bool? hasAlphaOverride;
        private readonly bool? grayscaleOverride;
        internal global::SkiaSharp.SKBitmap GetBitmap()
        {
            return bitmap;
        }
        private void SetBitmap(global::SkiaSharp.SKBitmap value)
        {
            bitmap = value;
        }
        /// <summary>
        /// Only the Unpremul alpha type counts, so an Opaque bitmap returns false here. The read
        /// and write paths do not depend on that case, because HasAlpha is false for Opaque bitmaps
        /// in both constructors.
        /// </summary>
        private bool IsUnpremultiplied()
        {
            return GetBitmap().AlphaType == global::SkiaSharp.SKAlphaType.Unpremul;
        }
        /// <summary>
        /// Converts only when the bitmap is stored unpremultiplied but the image type is a
        /// premultiplied one, which can arise only from a bitmap passed to the internal
        /// constructor. It tries CopyTo into a same-sized Premul Bgra8888 bitmap. If that fails, it
        /// draws the old bitmap onto a canvas cleared to transparent. The old bitmap is then
        /// disposed.
        /// </summary>
        internal void Premultiply()
        {
            if (!IsUnpremultiplied() || !IsAlphaPremultiplied())
            {
                return;
            }
            global::SkiaSharp.SKBitmap converted = new global::SkiaSharp.SKBitmap(new global::SkiaSharp.SKImageInfo(GetBitmap().Width, GetBitmap().Height, global::SkiaSharp.SKColorType.Bgra8888, global::SkiaSharp.SKAlphaType.Premul));
            if (!GetBitmap().CopyTo(converted))
            {
                using (global::SkiaSharp.SKCanvas canvas = new global::SkiaSharp.SKCanvas(converted))
                {
                    canvas.Clear(global::SkiaSharp.SKColors.Transparent);
                    canvas.DrawBitmap(GetBitmap(), 0f, 0f);
                }
            }
            GetBitmap().Dispose();
            SetBitmap(converted);
        }
        public BufferedImage(int width, int height, int imageType)
        {
            if (width <= 0 || height <= 0)
            {
                throw new global::System.ArgumentException(global::ja.Messages.id() + width.ToString() + global::ja.Messages.iE() + height.ToString() + global::ja.Messages.ie());
            }
            if (imageType < global::RallaLix.Awt.BufferedImage.TYPE_INT_RGB || imageType > global::RallaLix.Awt.BufferedImage.TYPE_BYTE_INDEXED)
            {
                throw new global::System.ArgumentException(global::ja.Messages.iF() + imageType.ToString());
            }
            this.imageType = imageType;
            // HasAlphaForType is true for the listed types that have no alpha channel, so those
            // get Opaque. The two _PRE types get Premul, and the rest (ARGB, 4BYTE_ABGR,
            // BYTE_INDEXED) get Unpremul.
            global::SkiaSharp.SKAlphaType alphaType = HasAlphaForType(imageType) ? global::SkiaSharp.SKAlphaType.Opaque : ((imageType == global::RallaLix.Awt.BufferedImage.TYPE_INT_ARGB_PRE || imageType == global::RallaLix.Awt.BufferedImage.TYPE_4BYTE_ABGR_PRE) ? global::SkiaSharp.SKAlphaType.Premul : global::SkiaSharp.SKAlphaType.Unpremul);
            SetBitmap(new global::SkiaSharp.SKBitmap(new global::SkiaSharp.SKImageInfo(width, height, global::SkiaSharp.SKColorType.Bgra8888, alphaType)));
            // Opaque types start black and all other types start fully transparent.
            GetBitmap().Erase(HasAlphaForType(imageType) ? global::SkiaSharp.SKColors.Black : global::SkiaSharp.SKColors.Transparent);
        }
        /// <summary>
        /// Keeps the passed bitmap as its store, which Premultiply may later dispose. Alpha follows
        /// the bitmap's alpha type rather than the image type, and grayscale is whatever the caller
        /// passes.
        /// </summary>
        internal BufferedImage(global::SkiaSharp.SKBitmap bitmap, int imageType, bool grayscale = false)
        {
            SetBitmap(bitmap);
            this.imageType = imageType;
            hasAlphaOverride = bitmap.AlphaType != global::SkiaSharp.SKAlphaType.Opaque;
            grayscaleOverride = grayscale;
        }
        /// <summary>
        /// With no override, an image has alpha exactly when its type is not in HasAlphaForType's
        /// list.
        /// </summary>
        private bool HasAlpha()
        {
            bool? value = hasAlphaOverride;
            if (!value.HasValue)
            {
                return !HasAlphaForType(imageType);
            }
            return value.GetValueOrDefault();
        }
        /// <summary>
        /// Returns true for the eight listed types, each of which the constructor treats as opaque.
        /// Any other value, in range or not, gives false.
        /// </summary>
        internal static bool HasAlphaForType(int type)
        {
            switch (type)
            {
                case global::RallaLix.Awt.BufferedImage.TYPE_INT_RGB:
                case global::RallaLix.Awt.BufferedImage.TYPE_INT_BGR:
                case global::RallaLix.Awt.BufferedImage.TYPE_3BYTE_BGR:
                case global::RallaLix.Awt.BufferedImage.TYPE_USHORT_565_RGB:
                case global::RallaLix.Awt.BufferedImage.TYPE_USHORT_555_RGB:
                case global::RallaLix.Awt.BufferedImage.TYPE_BYTE_GRAY:
                case global::RallaLix.Awt.BufferedImage.TYPE_USHORT_GRAY:
                case global::RallaLix.Awt.BufferedImage.TYPE_BYTE_BINARY:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Without an override, the gray and binary types count as grayscale. This flag affects
        /// only writes.
        /// </summary>
        private bool IsGrayscale()
        {
            bool? value = grayscaleOverride;
            if (!value.HasValue)
            {
                return imageType == global::RallaLix.Awt.BufferedImage.TYPE_BYTE_GRAY || imageType == global::RallaLix.Awt.BufferedImage.TYPE_USHORT_GRAY || imageType == global::RallaLix.Awt.BufferedImage.TYPE_BYTE_BINARY;
            }
            return value.GetValueOrDefault();
        }
        /// <summary>
        /// Returns the TYPE_ constant given at construction.
        /// </summary>
        public int GetType()
        {
            return imageType;
        }
        public int GetWidth()
        {
            return GetBitmap().Width;
        }
        public int GetHeight()
        {
            return GetBitmap().Height;
        }
        public override int GetWidth(global::RallaLix.Awt.ImageObserver observer)
        {
            return GetBitmap().Width;
        }
        public override int GetHeight(global::RallaLix.Awt.ImageObserver observer)
        {
            return GetBitmap().Height;
        }
        /// <summary>
        /// Depends only on the image type, not on the bitmap's current alpha type.
        /// </summary>
        public bool IsAlphaPremultiplied()
        {
            return imageType == global::RallaLix.Awt.BufferedImage.TYPE_INT_ARGB_PRE || imageType == global::RallaLix.Awt.BufferedImage.TYPE_4BYTE_ABGR_PRE;
        }
        /// <summary>
        /// Returns 1 without alpha and 3 with alpha, the same split ColorModel uses.
        /// </summary>
        public int GetTransparency()
        {
            if (!HasAlpha())
            {
                return 1;
            }
            return 3;
        }
        /// <summary>
        /// Images without alpha report a 24-bit model with red, green and blue masks and a zero
        /// alpha mask, so its GetRGB yields alpha 255.
        /// </summary>
        public global::RallaLix.Awt.ColorModel GetColorModel()
        {
            if (HasAlpha())
            {
                return global::RallaLix.Awt.ColorModel.GetRGBdefault();
            }
            return new global::RallaLix.Awt.DirectColorModel(24, 16711680, 65280, 255, 0);
        }
        /// <summary>
        /// Premultiply runs first so that a premultiplied image type is backed by a Premul bitmap
        /// before drawing starts.
        /// </summary>
        public global::RallaLix.Awt.Graphics2D CreateGraphics()
        {
            Premultiply();
            return new global::SkiaBridge.SkiaGraphics2D(this);
        }
        public override global::RallaLix.Awt.Graphics GetGraphics()
        {
            return CreateGraphics();
        }
        public int GetRGB(int x, int y)
        {
            CheckBounds(x, y);
            // Each pixel takes 4 bytes in row-major order. In a 100-pixel-wide image, (3, 2)
            // starts at byte (2 * 100 + 3) * 4 = 812.
            return ReadPixel(GetBitmap().GetPixelSpan(), (y * GetBitmap().Width + x) * 4);
        }
        public int[] GetRGB(int startX, int startY, int w, int h, int[] rgbArray, int offset, int scansize)
        {
            // A null array is allocated with room for offset plus h rows of scansize entries.
            if (rgbArray == null)
            {
                rgbArray = new int[offset + h * scansize];
            }
            global::System.ReadOnlySpan<byte> pixels = GetBitmap().GetPixelSpan();
            int width = GetBitmap().Width;
            // Fast path, taken when the whole rectangle lies inside the image. Bounds and the two
            // alpha flags are checked once instead of per pixel, and ReadPixel's conversion is
            // repeated inline.
            if (w > 0 && h > 0 && startX >= 0 && startY >= 0 && startX + w <= width && startY + h <= GetBitmap().Height)
            {
                bool hasAlpha = HasAlpha();
                bool unpremultiplied = IsUnpremultiplied();
                for (int row = 0; row < h; row++)
                {
                    int source = ((startY + row) * width + startX) * 4;
                    int target = offset + row * scansize;
                    for (int column = 0; column < w; column++, source += 4)
                    {
                        // Bytes are read in B, G, R, A order, matching the Bgra8888 layout the
                        // constructors here create.
                        int blue = pixels[source];
                        int green = pixels[source + 1];
                        int red = pixels[source + 2];
                        int alpha = pixels[source + 3];
                        if (!hasAlpha)
                        {
                            alpha = 255;
                        }
                        else if (!unpremultiplied)
                        {
                            // A zero alpha yields 0 outright, which also avoids dividing by zero.
                            if (alpha == 0)
                            {
                                rgbArray[target + column] = 0;
                                continue;
                            }
                            if (alpha < 255)
                            {
                                // Undoes premultiplication with rounding and a cap of 255. Stored
                                // red 64 at alpha 128 gives (64 * 255 + 64) / 128 = 128.
                                red = global::System.Math.Min(255, (red * 255 + (alpha / 2)) / alpha);
                                green = global::System.Math.Min(255, (green * 255 + (alpha / 2)) / alpha);
                                blue = global::System.Math.Min(255, (blue * 255 + (alpha / 2)) / alpha);
                            }
                        }
                        rgbArray[target + column] = (alpha << 24) | (red << 16) | (green << 8) | blue;
                    }
                }
                return rgbArray;
            }
            // Slow path for rectangles that are partly or wholly outside the image. Each pixel is
            // bounds-checked, so the first outside pixel throws IndexOutOfRangeException after
            // earlier pixels were already written to the array. A zero or negative size writes
            // nothing.
            for (int row = 0; row < h; row++)
            {
                for (int column = 0; column < w; column++)
                {
                    CheckBounds(startX + column, startY + row);
                    rgbArray[offset + row * scansize + column] = ReadPixel(pixels, ((startY + row) * width + startX + column) * 4);
                }
            }
            return rgbArray;
        }
        /// <summary>
        /// Writes one pixel, then tells SkiaSharp that its pixel memory was changed directly
        /// through the span.
        /// </summary>
        public void SetRGB(int x, int y, int rgb)
        {
            CheckBounds(x, y);
            WritePixel(GetBitmap().GetPixelSpan(), (y * GetBitmap().Width + x) * 4, rgb);
            GetBitmap().NotifyPixelsChanged();
        }
        /// <summary>
        /// Checks each pixel as it goes. If a pixel is outside the image, the exception leaves the
        /// earlier pixels written and skips the change notification.
        /// </summary>
        public void SetRGB(int startX, int startY, int w, int h, int[] rgbArray, int offset, int scansize)
        {
            global::System.Span<byte> pixels = GetBitmap().GetPixelSpan();
            int width = GetBitmap().Width;
            for (int row = 0; row < h; row++)
            {
                for (int column = 0; column < w; column++)
                {
                    CheckBounds(startX + column, startY + row);
                    WritePixel(pixels, ((startY + row) * width + startX + column) * 4, rgbArray[offset + row * scansize + column]);
                }
            }
            GetBitmap().NotifyPixelsChanged();
        }
        private void CheckBounds(int x, int y)
        {
            if (x < 0 || y < 0 || x >= GetBitmap().Width || y >= GetBitmap().Height)
            {
                throw new global::System.IndexOutOfRangeException(global::ja.Messages.@if());
            }
        }
        /// <summary>
        /// Shared with the slow GetRGB path. Images without alpha report 255 whatever byte is
        /// stored, and premultiplied storage is divided back out as in the fast path.
        /// </summary>
        private int ReadPixel(global::System.ReadOnlySpan<byte> pixels, int index)
        {
            int blue = pixels[index];
            int green = pixels[index + 1];
            int red = pixels[index + 2];
            int alpha = pixels[index + 3];
            if (!HasAlpha())
            {
                alpha = 255;
            }
            else if (!IsUnpremultiplied())
            {
                if (alpha == 0)
                {
                    return 0;
                }
                if (alpha < 255)
                {
                    red = global::System.Math.Min(255, (red * 255 + (alpha / 2)) / alpha);
                    green = global::System.Math.Min(255, (green * 255 + (alpha / 2)) / alpha);
                    blue = global::System.Math.Min(255, (blue * 255 + (alpha / 2)) / alpha);
                }
            }
            return (alpha << 24) | (red << 16) | (green << 8) | blue;
        }
        private void WritePixel(global::System.Span<byte> pixels, int index, int argb)
        {
            int alpha = (argb >> 24) & 255;
            int red = (argb >> 16) & 255;
            int green = (argb >> 8) & 255;
            int blue = argb & 255;
            // Grayscale images store luma in all three channels. Pure red 255 becomes (int)(0.299
            // * 255 + 0.5) = 76.
            if (IsGrayscale())
            {
                int gray = (int) (0.299 * red + 0.587 * green + 0.114 * blue + 0.5);
                blue = gray;
                green = gray;
                red = gray;
            }
            // Images without alpha discard the incoming alpha and store 255.
            if (!HasAlpha())
            {
                alpha = 255;
            }
            else if (alpha < 255 && !IsUnpremultiplied())
            {
                // Premultiplied storage scales each colour by alpha with rounding: red 255 at
                // alpha 128 stores (255 * 128 + 127) / 255 = 128. Precision is lost at low alpha:
                // red 200 at alpha 3 stores 2 and reads back as 170.
                red = (red * alpha + 127) / 255;
                green = (green * alpha + 127) / 255;
                blue = (blue * alpha + 127) / 255;
            }
            pixels[index] = (byte) blue;
            pixels[index + 1] = (byte) green;
            pixels[index + 2] = (byte) red;
            pixels[index + 3] = (byte) alpha;
        }
        /// <summary>
        /// Copies every pixel into a new int array as ARGB and wraps it in a WritableRaster linked
        /// to this image, so SetDataElements on the raster also writes back through SetRGB. Later
        /// drawing on the image is not reflected in the array.
        /// </summary>
        public global::RallaLix.Awt.WritableRaster GetRaster()
        {
            int width = GetWidth();
            int height = GetHeight();
            int[] data = GetRGB(0, 0, width, height, null, 0, width);
            return new global::RallaLix.Awt.WritableRaster(width, height, new global::RallaLix.Awt.DataBufferInt(data, data.Length), this);
        }
        /// <summary>
        /// Returns the same kind of linked, freshly copied raster as GetRaster.
        /// </summary>
        public global::RallaLix.Awt.Raster GetData()
        {
            return GetRaster();
        }
        /// <summary>
        /// Requires a non-empty rectangle fully inside the image, otherwise it throws
        /// IndexOutOfRangeException. The subset is copied into a new bitmap and the subset is
        /// disposed. The result keeps the image type, takes its alpha from the bitmap, and has
        /// grayscale set to false.
        /// </summary>
        public global::RallaLix.Awt.BufferedImage GetSubimage(int x, int y, int w, int h)
        {
            if (x < 0 || y < 0 || w <= 0 || h <= 0 || x + w > GetWidth() || y + h > GetHeight())
            {
                throw new global::System.IndexOutOfRangeException(global::ja.Messages.iG());
            }
            global::SkiaSharp.SKBitmap subset = new global::SkiaSharp.SKBitmap(new global::SkiaSharp.SKImageInfo(w, h, GetBitmap().ColorType, GetBitmap().AlphaType));
            GetBitmap().ExtractSubset(subset, new global::SkiaSharp.SKRectI(x, y, x + w, y + h));
            global::SkiaSharp.SKBitmap copy = new global::SkiaSharp.SKBitmap(subset.Info);
            subset.CopyTo(copy);
            subset.Dispose();
            return new global::RallaLix.Awt.BufferedImage(copy, imageType, false);
        }
        public override void Flush()
        {
        }
        /// <summary>
        /// Built from message-table strings, the hash code, the image type and the size.
        /// </summary>
        public override string ToString()
        {
            return global::ja.Messages.ig() + GetHashCode().ToString(global::ja.Messages.ce()) + global::ja.Messages.iH() + imageType.ToString() + global::ja.Messages.BH() + GetWidth().ToString() + global::ja.Messages.ce() + GetHeight().ToString();
        }
    }
}
