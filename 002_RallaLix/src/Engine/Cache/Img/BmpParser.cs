/*
 * Reads uncompressed BMP data into images. CheckBMP decodes and logs the header fields of a whole
 * file held in an array and reports whether the bit depth is one this code handles. Loadbitmap
 * reads the headers from a stream and passes the rest of the stream to a parser for 32, 24, 8 or 1
 * bits per pixel. Each parser flips the bottom-up BMP rows into top-down pixel arrays. Failures
 * are logged through the CachedImage and give null. GetPixels grabs an image back into ARGB ints.
 */
using RallaLix.Awt;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using System;
using System.Threading;

namespace RallaLix.Engine.Cache.Img;

public class BmpParser
{
    /// <summary>
    /// Decodes fields at little-endian offsets from the start of the file: size at 2, info-header
    /// size at 14, width at 18, and so on. Each field is logged at level 256 with a prefix string
    /// from baa.bgq. It reads bf up to index 53, so a shorter array throws
    /// IndexOutOfRangeException. Returns true only for 1, 8, 24 or 32 bits per pixel; the other
    /// fields are logged but don't change the result.
    /// </summary>
    public static bool CheckBMP(sbyte[] bf, CachedImage image)
    {
        var verbose = true;
        // Each & 0xFF turns a signed byte into 0..255 before shifting, so bytes 56 00 00 00 give
        // 86.
        var fileSize = (bf[5] & 0xFF) << 24 | (bf[4] & 0xFF) << 16 | (bf[3] & 0xFF) << 8 | (bf[2] & 0xFF);
        if (verbose)
        {
            var target = image;
            var level = 256;
            var signaturePrefix = baa.bgq.BhQ();
            var first = (char)bf[0];
            ReadOnlySpan<char> firstChars = [first];
            var second = (char)bf[1];
            ReadOnlySpan<char> secondChars = [second];
            target.Log2(level, string.Concat(signaturePrefix, firstChars, secondChars));
            image.Log2(256, baa.bgq.Bhq() + fileSize);
        }
        var headerSize = (bf[17] & 0xFF) << 24 | (bf[16] & 0xFF) << 16 | (bf[15] & 0xFF) << 8 | (bf[14] & 0xFF);
        if (verbose)
        {
            image.Log2(256, baa.bgq.BhR() + headerSize);
        }
        var width = (bf[21] & 0xFF) << 24 | (bf[20] & 0xFF) << 16 | (bf[19] & 0xFF) << 8 | (bf[18] & 0xFF);
        if (verbose)
        {
            image.Log2(256, baa.bgq.Bhr() + width);
        }
        var height = (bf[25] & 0xFF) << 24 | (bf[24] & 0xFF) << 16 | (bf[23] & 0xFF) << 8 | (bf[22] & 0xFF);
        if (verbose)
        {
            image.Log2(256, baa.bgq.BhS() + height);
        }
        var planes = (bf[27] & 0xFF) << 8 | bf[26] & 0xFF;
        if (verbose)
        {
            image.Log2(256, baa.bgq.Bhs() + planes);
        }
        var bitCount = (bf[29] & 0xFF) << 8 | (bf[28] & 0xFF);
        if (verbose)
        {
            image.Log2(256, baa.bgq.BhT() + bitCount);
        }
        var compression = bf[33] << 24 | bf[32] << 16 | bf[31] << 8 | bf[30];
        if (verbose)
        {
            image.Log2(256, baa.bgq.Bht() + compression);
        }
        var imageSize = (bf[37] & 0xFF) << 24 | (bf[36] & 0xFF) << 16 | (bf[35] & 0xFF) << 8 | (bf[34] & 0xFF);
        if (verbose)
        {
            image.Log2(256, baa.bgq.BhU() + imageSize);
        }
        var xResolution = (bf[41] & 0xFF) << 24 | (bf[40] & 0xFF) << 16 | (bf[39] & 0xFF) << 8 | (bf[38] & 0xFF);
        if (verbose)
        {
            image.Log2(256, baa.bgq.Bhu() + xResolution);
        }
        var yResolution = (bf[45] & 0xFF) << 24 | (bf[44] & 0xFF) << 16 | (bf[43] & 0xFF) << 8 | (bf[42] & 0xFF);
        if (verbose)
        {
            image.Log2(256, baa.bgq.BhV() + yResolution);
        }
        var colorsUsed = (bf[49] & 0xFF) << 24 | (bf[48] & 0xFF) << 16 | (bf[47] & 0xFF) << 8 | (bf[46] & 0xFF);
        if (verbose)
        {
            image.Log2(256, baa.bgq.Bhv() + colorsUsed);
        }
        var colorsImportant = (bf[53] & 0xFF) << 24 | (bf[52] & 0xFF) << 16 | (bf[51] & 0xFF) << 8 | (bf[50] & 0xFF);
        if (verbose)
        {
            image.Log2(256, baa.bgq.BhW() + colorsImportant);
        }
        return bitCount switch
        {
            24 => true,
            32 => true,
            _ => bitCount == 8 || bitCount == 1,
        };
    }

    /// <summary>
    /// Reads the 14-byte file header and 40-byte info header, then hands the stream, now just past
    /// them, to the parser for the bit depth. Returns null when a dimension is zero or negative,
    /// when the depth is not 1, 8, 24 or 32, or on any exception, including OverflowException from
    /// the parsers' checked sizes. Every null result is logged through item.Log.
    /// </summary>
    public static Image? Loadbitmap(ByteArrayInputStream fs, string name, CachedImage item)
    {
        try
        {
            const int fileHeaderSize = 14;
            var fileHeader = new sbyte[fileHeaderSize];
            fs.Read(fileHeader, 0, fileHeaderSize);
            const int infoHeaderSize = 40;
            var infoHeader = new sbyte[infoHeaderSize];
            fs.Read(infoHeader, 0, infoHeaderSize);
            var fileSize = (fileHeader[5] & 0xFF) << 24 | (fileHeader[4] & 0xFF) << 16 | (fileHeader[3] & 0xFF) << 8 | (fileHeader[2] & 0xFF);
            // Info-header offsets count from the info header's own start, so width at 4 here is
            // file offset 18, as in CheckBMP.
            var width = (infoHeader[7] & 0xFF) << 24 | (infoHeader[6] & 0xFF) << 16 | (infoHeader[5] & 0xFF) << 8 | (infoHeader[4] & 0xFF);
            var height = (infoHeader[11] & 0xFF) << 24 | (infoHeader[10] & 0xFF) << 16 | (infoHeader[9] & 0xFF) << 8 | (infoHeader[8] & 0xFF);
            var bitCount = (infoHeader[15] & 0xFF) << 8 | infoHeader[14] & 0xFF;
            var compression = infoHeader[19] << 24 | infoHeader[18] << 16 | infoHeader[17] << 8 | infoHeader[16];
            var imageSize = (infoHeader[23] & 0xFF) << 24 | (infoHeader[22] & 0xFF) << 16 | (infoHeader[21] & 0xFF) << 8 | (infoHeader[20] & 0xFF);
            var colorsUsed = (infoHeader[35] & 0xFF) << 24 | (infoHeader[34] & 0xFF) << 16 | (infoHeader[33] & 0xFF) << 8 | (infoHeader[32] & 0xFF);
            // A zero image size is accepted only for uncompressed data. There it is taken as the
            // file size minus the pixel-data offset in file-header bytes 10..13, e.g. 86 - 54 =
            // 32. Otherwise ImageFileFormatException is thrown and caught below.
            if (imageSize == 0)
            {
                if (compression == 0)
                {
                    imageSize = fileSize - ((fileHeader[13] & 0xFF) << 24 | (fileHeader[12] & 0xFF) << 16 | (fileHeader[11] & 0xFF) << 8 | (fileHeader[10] & 0xFF));
                }
                else
                {
                    throw new ImageFileFormatException(baa.bgq.Bhw());
                }
            }
            Image? result = width <= 0 || height <= 0 ? null : bitCount switch
            {
                32 => Parse32bpp(fs, item, width, height),
                24 => Parse24bpp(fs, item, imageSize, width, height),
                8 => Parse8bpp(fs, item, imageSize, width, height, colorsUsed),
                1 => Parse1bpp(fs, item, imageSize, width, height),
                _ => null,
            };
            if (result == null)
            {
                item.Log(256, item.cache.errorPolicy, Constants.ErrorPolicy.NORMAL, baa.bgq.BhX() + name + baa.bgq.eq());
            }
            fs.Close();
            return result;
        }
        catch (Exception e)
        {
            item.Log(256, item.cache.errorPolicy, Constants.ErrorPolicy.NORMAL, baa.bgq.Bhx() + JThrowable.GetMessage(e) + baa.bgq.eo() + name + baa.bgq.eq());
        }
        return null;
    }

    /// <summary>
    /// Takes each pixel's first three bytes as blue, green and red, ignores the fourth, and sets
    /// alpha to 0xFF. Rows are stored bottom-up, so source row r goes to output row height - r - 1.
    /// </summary>
    private static Image Parse32bpp(ByteArrayInputStream fs, CachedImage item, int width, int height)
    {
        var pixels = new int[checked(height * width)];
        var length = checked(width * 4 * height);
        var data = new sbyte[length];
        fs.Read(data, 0, length);
        var offset = 0;
        for (var row = 0; row < height; row++)
        {
            for (var column = 0; column < width; column++)
            {
                pixels[width * (height - row - 1) + column] = -16777216 | ((data[offset + 2] & 0xFF) << 16) | ((data[offset + 1] & 0xFF) << 8) | (data[offset] & 0xFF);
                offset += 4;
            }
        }
        return Toolkit.GetDefaultToolkit().CreateImage(new MemoryImageSource(width, height, pixels, 0, width));
    }

    /// <summary>
    /// Row padding comes from the stored image size: imageSize / height - width * 3, which is 32 /
    /// 2 - 15 = 1 for width 5 and height 2. A result of 4 is treated as 0. After each row, the read
    /// offset skips the padding bytes.
    /// </summary>
    private static Image Parse24bpp(ByteArrayInputStream fs, CachedImage item, int imageSize, int width, int height)
    {
        var padding = imageSize / height - width * 3;
        if (padding == 4)
        {
            padding = 0;
        }
        var pixels = new int[checked(height * width)];
        var length = checked((width + padding) * 3 * height);
        var data = new sbyte[length];
        fs.Read(data, 0, length);
        var offset = 0;
        for (var row = 0; row < height; row++)
        {
            for (var column = 0; column < width; column++)
            {
                pixels[width * (height - row - 1) + column] = -16777216 | ((data[offset + 2] & 0xFF) << 16) | ((data[offset + 1] & 0xFF) << 8) | (data[offset] & 0xFF);
                offset += 3;
            }
            offset += padding;
        }
        return Toolkit.GetDefaultToolkit().CreateImage(new MemoryImageSource(width, height, pixels, 0, width));
    }

    /// <summary>
    /// Reads colorsUsed palette entries, or 256 when colorsUsed is 0 or negative. Each entry is 4
    /// bytes in blue, green, red, unused order. Then each pixel is one byte used as a palette
    /// index.
    /// </summary>
    private static Image Parse8bpp(ByteArrayInputStream fs, CachedImage item, int imageSize, int width, int height, int colorsUsed)
    {
        var length = 0;
        if (colorsUsed > 0)
        {
            length = colorsUsed;
        }
        else
        {
            length = 1 << 8;
        }

        // Rounds the row stride up to a multiple of 4 bytes: width 5 gives ((40 + 31) & -32) >> 3
        // = 8 bytes per row.
        if (imageSize == 0)
        {
            imageSize = checked((((width * 8) + 31) & -32) >> 3);
            imageSize = checked(imageSize * height);
        }

        // At least 256 slots, so any byte index is in range; slots past the entries read stay 0.
        var palette = new int[Math.Max(length, 1 << 8)];
        var paletteData = new sbyte[checked(length * 4)];
        fs.Read(paletteData, 0, length * 4);
        var offset = 0;

        for (var i = 0; i < length; i++)
        {
            palette[i] = -16777216 | ((paletteData[offset + 2] & 0xFF) << 16) | ((paletteData[offset + 1] & 0xFF) << 8) | (paletteData[offset] & 0xFF);
            offset += 4;
        }

        // Bytes skipped after each row; with 8-byte rows and width 5 this is 3.
        var padding = imageSize / height - width;

        var pixels = new int[checked(width * height)];
        var dataLength = checked((width + padding) * height);
        var data = new sbyte[dataLength];
        fs.Read(data, 0, dataLength);

        offset = 0;
        for (var row = 0; row < height; row++)
        {
            for (var column = 0; column < width; column++)
            {
                pixels[width * (height - row - 1) + column] = palette[data[offset] & 0xFF];
                offset += 1;
            }
            offset += padding;
        }
        return Toolkit.GetDefaultToolkit().CreateImage(new MemoryImageSource(width, height, pixels, 0, width));
    }

    /// <summary>
    /// Skips 8 bytes, the two 4-byte palette entries of a 1-bit BMP, by reading them into data
    /// before the real read overwrites them. The palette is not used: a set bit becomes 0xFFFFFF
    /// and a clear bit becomes 0.
    /// </summary>
    private static Image Parse1bpp(ByteArrayInputStream fs, CachedImage item, int imageSize, int width, int height)
    {
        var padding = imageSize / height - width / 8;

        var dataLength = checked((width + padding) * height);
        var data = new sbyte[dataLength];
        fs.Read(data, 0, 8);
        fs.Read(data, 0, dataLength);

        var pixels = new int[checked(width * height)];
        var rowOffset = 0;
        for (var row = 0; row < height; row++)
        {
            var position = rowOffset;
            // Walks width / 8 + 1 bytes per row, most significant bit first. A block starting at
            // or past width writes nothing but still advances position, and the inner loop stops
            // once width pixels are written. Example with width 10: block 0 gives pixels 0..7 and
            // block 1 gives pixels 8 and 9.
            for (var block = 0; block <= width / 8; block++)
            {
                var bit = 0;
                if ((block * 8) < width)
                {
                    for (var mask = 128; mask > 0; mask /= 2)
                    {
                        // data is signed, but ANDing it with a positive mask of at most 128 gives
                        // a non-negative result. The test therefore also works for bytes with the
                        // top bit set.
                        pixels[width * (height - row - 1) + block * 8 + bit] = (mask & data[position]) > 0 ? 0xFFFFFF : 0x000000;
                        bit++;
                        if ((block * 8) + bit >= width)
                        {
                            mask = 0;
                        }
                    }
                }
                position++;
            }
            // Each row starts imageSize / height bytes after the previous one, whatever the block
            // loop advanced.
            rowOffset += imageSize / height;
        }

        // If SetRGB throws, the trace is printed and the image is returned with whatever it holds.
        var image = new BufferedImage(width, height, 1);
        try
        {
            image.SetRGB(0, 0, width, height, pixels, 0, width);
        }
        catch (Exception e)
        {
            JThrowable.PrintStackTrace(e);
        }
        return image;
    }

    /// <summary>
    /// Grabs parWidth * parHeight ARGB values row-major. If the grab is interrupted, the trace is
    /// printed and the buffer is returned anyway, possibly unfilled.
    /// </summary>
    public static int[] GetPixels(Image parImage, int parWidth, int parHeight)
    {
        var buffer1 = new int[parWidth * parHeight];
        var pixelGrabber = new PixelGrabber(parImage, 0, 0, parWidth, parHeight, buffer1, 0, parWidth);
        try
        {
            pixelGrabber.GrabPixels();
        }
        catch (ThreadInterruptedException e)
        {
            JThrowable.PrintStackTrace(e);
        }
        return buffer1;
    }
}
