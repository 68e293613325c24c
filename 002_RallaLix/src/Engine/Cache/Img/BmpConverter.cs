/*
 * Converts an Image into an uncompressed 24-bit bottom-up BMP in memory, then wraps everything
 * after the BMP's 14-byte file header in a WMF metafile. Convert runs the steps in order: it grabs
 * ARGB pixels, PrepareHeader sets the size fields, the two header writers and WriteBitmapData
 * append to the shared output stream, and WrapBmpToWmf builds the metafile. The result is read
 * back through GetImageBytes. The static WriteWord and WriteDWord helpers emit little-endian
 * values for the metafile parts.
 */
using System;
using System.Threading;
using RallaLix.Awt;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Cache.Img;

public class BmpConverter : Component
{
    /// <summary>
    /// Byte sizes of the BMP file header and info header. Their sum, 54, matches the 0x36
    /// dataOffset set in the constructor, and WrapBmpToWmf strips the first 14 bytes.
    /// </summary>
    private const int FileHeaderSize = 0xE;
    private const int InfoHeaderSize = 0x28;

    private sbyte[] fileType;
    private int fileSize;
    private int reserved1;
    private int reserved2;
    private int dataOffset;
    private int infoSize;
    private int bitmapWidth;
    private int bitmapHeight;
    private int planes;
    private int bitCount;
    private int compression;
    private int imageSize;
    private int xPelsPerMeter;
    private int yPelsPerMeter;
    private int colorsUsed;
    private int colorsImportant;

    private int[] pixels;

    /// <summary>
    /// Receives the file header, info header and pixel rows in the order Convert writes them; it is
    /// created once, in the constructor.
    /// </summary>
    private ByteArrayOutputStream output;

    /// <summary>
    /// Null until a Convert call gets past pixel grabbing and writing; after that it holds the
    /// bytes GetImageBytes returns.
    /// </summary>
    private sbyte[] imageBytes;
    /// <summary>
    /// WMF record function numbers written into each record by WrapBmpToWmf.
    /// </summary>
    public const int META_SETMAPMODE = 259;
    public const int META_SETWINDOWORG = 523;
    public const int META_SETWINDOWEXT = 524;
    public const int META_DIBSTRETCHBLT = 2881;

    public virtual sbyte[] GetImageBytes()
    {
        return imageBytes;
    }

    public BmpConverter()
    {
        // Fixed parts of an uncompressed 24-bit header: 0x36 = 54 bytes to the pixels (14 + 40), a
        // 0x28 = 40-byte info header, one plane and 0x18 = 24 bits per pixel. Sizes and dimensions
        // are set later by PrepareHeader.
        fileType = new sbyte[] { 0x42, 0x4d };
        fileSize = 0;
        reserved1 = 0;
        reserved2 = 0;
        dataOffset = 0x36;
        infoSize = 0x28;
        bitmapWidth = 0;
        bitmapHeight = 0;
        planes = 1;
        bitCount = 0x18;
        compression = 0;
        imageSize = 0x30000;
        xPelsPerMeter = 0;
        yPelsPerMeter = 0;
        colorsUsed = 0;
        colorsImportant = 0;
        output = new ByteArrayOutputStream();
    }

    /// <summary>
    /// The order matters: PrepareHeader sets the size fields the header writers emit, and each
    /// writer appends after the previous one. An interrupted grab prints its trace and returns
    /// before anything is written. Any other exception is printed and swallowed, so callers learn
    /// the outcome only through GetImageBytes.
    /// </summary>
    public virtual void Convert(Image image, int width, int height)
    {
        // PixelGrabber fills pix row-major, top row first, using width as the scan size.
        var pix = new int[height * width];
        try
        {
            var pg = new PixelGrabber(image, 0, 0, width, height, pix, 0, width);
            try
            {
                pg.GrabPixels();
            }
            catch (ThreadInterruptedException e)
            {
                JThrowable.PrintStackTrace(e);
                return;
            }
            PrepareHeader(pix, width, height);
            WriteFileHeader();
            WriteInfoHeader();
            WriteBitmapData();
            imageBytes = output.ToByteArray();
            imageBytes = WrapBmpToWmf(imageBytes, width, height);
        }
        catch (Exception ex)
        {
            JThrowable.PrintStackTrace(ex);
        }
    }

    /// <summary>
    /// Pads each 3-byte-per-pixel row to a multiple of 4 bytes. Example: width 5 gives 15 bytes, 15
    /// % 4 = 3, so padding is 1 per row; with height 2, imageSize = 5*2*3 + 2 = 32 and fileSize =
    /// 32 + 14 + 40 = 86.
    /// </summary>
    private bool PrepareHeader(int[] pixelData, int width, int height)
    {
        pixels = pixelData;
        var padding = (4 - width * 3 % 4) * height;
        // A remainder of 0 gives 4 from the subtraction, which means no padding.
        if (4 - width * 3 % 4 == 4)
        {
            padding = 0;
        }
        imageSize = width * height * 3 + padding;
        fileSize = imageSize + FileHeaderSize + InfoHeaderSize;
        bitmapWidth = width;
        bitmapHeight = height;
        return true;
    }

    /// <summary>
    /// Writes rows bottom-up, last image row first. Each pixel becomes blue, green and red bytes
    /// taken from the low three bytes of its ARGB int, and each row is followed by its zero
    /// padding.
    /// </summary>
    private void WriteBitmapData()
    {
        int lastIndex;
        int index;
        int pixel;
        int rowStart;
        int column;
        int padding;
        int totalPadding;
        var bgr = new sbyte[3];
        lastIndex = bitmapWidth * bitmapHeight - 1;
        padding = 4 - bitmapWidth * 3 % 4;
        if (padding == 4)
        {
            padding = 0;
        }
        column = 1;
        totalPadding = 0;
        // index starts one before the last row, so the first row reads index + 1. After each row,
        // index moves back to rowStart - bitmapWidth, and the following increment lands on the
        // start of the row above. Example with width 5 and height 3: the rows read pixels 10..14,
        // then 5..9, then 0..4.
        index = lastIndex - bitmapWidth;
        rowStart = index;
        try
        {
            for (var i = 0; i < lastIndex + 1; i++)
            {
                if (i < bitmapWidth)
                {
                    pixel = pixels[index + 1];
                }
                else
                {
                    pixel = pixels[index];
                }
                // The alpha byte at the top of the int is dropped.
                bgr[0] = (sbyte)(pixel & 0xFF);
                bgr[1] = (sbyte)((pixel >> 8) & 0xFF);
                bgr[2] = (sbyte)((pixel >> 0x10) & 0xFF);
                output.Write(bgr);
                if (column == bitmapWidth)
                {
                    totalPadding += padding;
                    for (var r = 1; r <= padding; r++)
                    {
                        output.Write(0);
                    }
                    column = 1;
                    index = rowStart - bitmapWidth;
                    rowStart = index;
                }
                else
                {
                    column++;
                }
                index++;
            }
            fileSize += totalPadding - padding;
            imageSize += totalPadding - padding;
        }
        catch (Exception ex)
        {
            JThrowable.PrintStackTrace(ex);
        }
    }

    /// <summary>
    /// Writes little-endian fields: the two signature bytes, the total size, two reserved words,
    /// then the offset to the pixel data.
    /// </summary>
    private void WriteFileHeader()
    {
        try
        {
            output.Write(fileType);
            output.Write(ToDWord(fileSize));
            output.Write(ToWord(reserved1));
            output.Write(ToWord(reserved2));
            output.Write(ToDWord(dataOffset));
        }
        catch (Exception ex)
        {
            JThrowable.PrintStackTrace(ex);
        }
    }

    private void WriteInfoHeader()
    {
        try
        {
            output.Write(ToDWord(infoSize));
            output.Write(ToDWord(bitmapWidth));
            output.Write(ToDWord(bitmapHeight));
            output.Write(ToWord(planes));
            output.Write(ToWord(bitCount));
            output.Write(ToDWord(compression));
            output.Write(ToDWord(imageSize));
            output.Write(ToDWord(xPelsPerMeter));
            output.Write(ToDWord(yPelsPerMeter));
            output.Write(ToDWord(colorsUsed));
            output.Write(ToDWord(colorsImportant));
        }
        catch (Exception ex)
        {
            JThrowable.PrintStackTrace(ex);
        }
    }

    /// <summary>
    /// Little-endian 2-byte form of the low 16 bits. ToDWord does the same with 4 bytes, so 0x36
    /// becomes 36 00 00 00.
    /// </summary>
    private sbyte[] ToWord(int i)
    {
        return new sbyte[] { (sbyte)(i & 0xFF), (sbyte)((i >> 8) & 0xFF) };
    }

    private sbyte[] ToDWord(int i)
    {
        return new sbyte[] { (sbyte)(i & 0xFF), (sbyte)((i >> 8) & 0xFF), (sbyte)((i >> 0x10) & 0xFF), (sbyte)((i >> 0x18) & 0xFF) };
    }

    /// <summary>
    /// Builds a header, three setup records, one DIBSTRETCHBLT record carrying the info header and
    /// pixels, and a closing record. Sizes are counted in 16-bit words, and length rounds the DIB
    /// up to whole words: a 71-byte data array gives (57 + 1) / 2 = 29.
    /// </summary>
    public static sbyte[] WrapBmpToWmf(sbyte[] data, int width, int height)
    {
        var length = ((data.Length - 14) + 1) / 2;

        var bos = new ByteArrayOutputStream();
        WriteWord(bos, 0x0001);
        WriteWord(bos, 0x0009);
        WriteWord(bos, 0x0300);
        // Total words: 0x17 = 23 covers the 9-word header plus the 4-, 5- and 5-word setup records
        // written below. 0x0D = 13 is the stretch record's fixed part, length is the DIB, and 3 is
        // the closing record.
        WriteDWord(bos, 0x00000017 + 0x0000000D + length + 0x00000003);
        WriteWord(bos, 0x0001);
        WriteDWord(bos, 0x0000000E + length);
        WriteWord(bos, 0);
        WriteDWord(bos, 0x00000004);
        // Each record starts with its own size in words: the size dword (2), the function word
        // (1), then the parameter words.
        WriteWord(bos, META_SETMAPMODE);
        WriteWord(bos, 0x0008);
        WriteDWord(bos, 0x00000005);
        WriteWord(bos, META_SETWINDOWORG);
        WriteWord(bos, 0);
        WriteWord(bos, 0);
        WriteDWord(bos, 0x00000005);
        WriteWord(bos, META_SETWINDOWEXT);
        // Height is written before width here and in the stretch record below.
        WriteWord(bos, height);
        WriteWord(bos, width);

        // The 13 fixed words are the size (2), the function (1), the 0x00cc0020 dword (2) and
        // eight parameter words.
        WriteDWord(bos, 0x0000000D + length);
        WriteWord(bos, META_DIBSTRETCHBLT);
        WriteDWord(bos, 0x00cc0020);

        // The source and destination rectangles are both height by width at 0,0, so the bitmap is
        // drawn at its own size.
        WriteWord(bos, height);
        WriteWord(bos, width);
        WriteWord(bos, 0);
        WriteWord(bos, 0);
        WriteWord(bos, height);
        WriteWord(bos, width);
        WriteWord(bos, 0);
        WriteWord(bos, 0);

        bos.Write(data, 14, data.Length - 14);
        // An odd byte count leaves half a word, so one zero byte fills it to match length.
        // data.Length and data.Length - 14 always have the same parity.
        if ((data.Length & 1) == 1)
        {
            bos.Write(0);
        }

        // The closing record is 3 words long with function 0.
        WriteDWord(bos, 0x00000003);
        WriteWord(bos, 0x0000);

        bos.Close();

        return bos.ToByteArray();
    }

    /// <summary>
    /// Writes the low byte, then the high byte, of the low 16 bits. WriteDWord writes the low word
    /// first, so both helpers are little-endian.
    /// </summary>
    public static void WriteWord(OutputStream os, int v)
    {
        os.Write(v & 0xFF);
        os.Write((v >>> 8) & 0xFF);
    }

    public static void WriteDWord(OutputStream os, int v)
    {
        WriteWord(os, v & 0xFFFF);
        WriteWord(os, (v >> 16) & 0xFFFF);
    }
}
