/*
 * Decodes a little-endian, record-based bitmap from a byte stream into a BufferedImage. ReadHeader
 * turns a fixed 38-byte header into a Header and rejects unsupported bit layouts. Loadbitmap then
 * walks 6-byte record headers, collecting colour data, a palette and extra index data into
 * separate buffers. After the stream is exhausted, it expands the run-length coded palette indices
 * into an RGB int array row by row and passes that array to SetRGB. GetPixels works on its own,
 * copying the pixels of an existing Image into an int array.
 */
using System;
using System.Threading;
using RallaLix.Awt;
using RallaLix.Java.Lang;
using RallaLix.Java.Io;

namespace RallaLix.Engine.Cache.Img
{
    public class NotesBmpParser
    {
        /// <summary>
        /// Gates the diagnostic Log2 calls in ReadHeader and Loadbitmap. Because it is static, one
        /// setting applies to every parse; it starts as true.
        /// </summary>
        private static bool A = true;

        /// <summary>
        /// Fields decoded by ReadHeader. length is a 32-bit value from bytes 2–5. Every later field
        /// is a 16-bit unsigned value from the next little-endian byte pair, starting at offset 6,
        /// in declaration order. Bytes 0–1 of the buffer are never read.
        /// </summary>
        public class Header
        {
            public int length;
            public int dest1;
            public int dest2;
            public int crop1;
            public int crop2;
            public int flags;
            public int res1;
            public int res2;
            public int res3;
            public int width;
            public int height;
            public int bpp;
            public int spp;
            public int bps;
            public int segments;
            public int colors;
            public int patterns;
        }

        /// <summary>
        /// Returns true only when ReadHeader accepts the buffer. bf must hold at least 38 bytes,
        /// since ReadHeader indexes up to bf[37]; a shorter array throws IndexOutOfRangeException.
        /// </summary>
        public static bool CheckBMP(sbyte[] bf, CachedImage image)
        {
            return ReadHeader(bf, image) != null;
        }

        /// <summary>
        /// Returns null on any rejected value, so callers must test for null before use. Each field
        /// is masked with &amp; 255 to undo sbyte sign extension before shifting.
        /// </summary>
        public static NotesBmpParser.Header ReadHeader(sbyte[] bf, CachedImage image)
        {
            Header header = new Header();
            // Example: bytes 2..5 = 0x26, 0x00, 0x00, 0x00 give 0x26 = 38. Byte 5 is the most
            // significant.
            header.length = (bf[5] & 255) << 24 | (bf[4] & 255) << 16 | (bf[3] & 255) << 8 | bf[2] & 255;
            // Only a declared header length of 38 is accepted. This matches the bflen that
            // Loadbitmap reads before calling here.
            if (header.length != 38)
            {
                if (A)
                {
                    image.Log2(256, Sharpen.Runtime.GetStringForBytes(new byte[] { 110, 111, 116, 60, 98, 109, 112, 32, 104, 101, 97 }));
                }
                return null;
            }
            // Low byte first. For example, if bf[22]=0x40 and bf[23]=0x01, then width = 0x0140 =
            // 320.
            header.dest1 = (bf[7] & 255) << 8 | bf[6] & 255;
            header.dest2 = (bf[9] & 255) << 8 | bf[8] & 255;
            header.crop1 = (bf[11] & 255) << 8 | bf[10] & 255;
            header.crop2 = (bf[13] & 255) << 8 | bf[12] & 255;
            header.flags = (bf[15] & 255) << 8 | bf[14] & 255;
            header.res1 = (bf[17] & 255) << 8 | bf[16] & 255;
            header.res2 = (bf[19] & 255) << 8 | bf[18] & 255;
            header.res3 = (bf[21] & 255) << 8 | bf[20] & 255;
            header.width = (bf[23] & 255) << 8 | bf[22] & 255;
            header.height = (bf[25] & 255) << 8 | bf[24] & 255;
            header.bpp = (bf[27] & 255) << 8 | bf[26] & 255;
            header.spp = (bf[29] & 255) << 8 | bf[28] & 255;
            header.bps = (bf[31] & 255) << 8 | bf[30] & 255;
            header.segments = (bf[33] & 255) << 8 | bf[32] & 255;
            header.colors = (bf[35] & 255) << 8 | bf[34] & 255;
            header.patterns = (bf[37] & 255) << 8 | bf[36] & 255;
            // Dumps the decoded fields before validation, so rejected headers still show their
            // values in the log.
            if (A)
            {
                image.Log2(256, Sharpen.Runtime.GetStringForBytes(new byte[] { 98, 109, 112, 32, 72, 69, 65, 68, 32, 82, 101, 99 }));
                image.Log2(256, Sharpen.Runtime.GetStringForBytes(new byte[] { 119, 100, 110, 32, 34 }) + header.width.ToString() + Sharpen.Runtime.GetStringForBytes(new byte[] { 107, 105, 120 }) + header.height.ToString());
                image.Log2(256, Sharpen.Runtime.GetStringForBytes(new byte[] { 102, 108, 103, 115, 73, 61 }) + header.flags.ToString());
                image.Log2(256, Sharpen.Runtime.GetStringForBytes(new byte[] { 32, 66, 17, 61 }) + header.bpp.ToString() + Sharpen.Runtime.GetStringForBytes(new byte[] { 18, 57, 61 }) + header.spp.ToString() + Sharpen.Runtime.GetStringForBytes(new byte[] { 18, 50, 61 }) + header.bps.ToString());
                image.Log2(256, Sharpen.Runtime.GetStringForBytes(new byte[] { 114, 101, 115, 61 }) + header.res1.ToString() + Sharpen.Runtime.GetStringForBytes(new byte[] { 32, 17, 33 }) + header.res2.ToString() + Sharpen.Runtime.GetStringForBytes(new byte[] { 32, 17, 33 }) + header.res3.ToString());
                image.Log2(256, Sharpen.Runtime.GetStringForBytes(new byte[] { 115, 101, 103, 61 }) + header.segments.ToString() + Sharpen.Runtime.GetStringForBytes(new byte[] { 32, 99, 111, 108, 105 }) + header.colors.ToString() + Sharpen.Runtime.GetStringForBytes(new byte[] { 32, 112, 116, 45 }) + header.patterns.ToString());
            }
            // return null if bpp and spp are not matching
            if (header.bpp != 1 && header.bpp != 8 && header.bpp != 16)
            {
                if (A)
                {
                    image.Log2(256, Sharpen.Runtime.GetStringForBytes(new byte[] { 115, 112, 112, 32, 105, 115, 32, 109, 105, 115, 105, 110, 103 }));
                }
                return null;
            }
            // Sample count must be 1 or 3; any other value rejects the header.
            if (header.spp != 1 && header.spp != 3)
            {
                if (A)
                {
                    image.Log2(256, Sharpen.Runtime.GetStringForBytes(new byte[] { 98, 112, 112, 32, 105, 115, 32, 109, 105, 115, 105, 110, 103 }));
                }
                return null;
            }
            // check extra parameters, bps must be 1, 8 or 5
            if (header.bps != 1 && header.bps != 8 && header.bps != 5)
            {
                if (A)
                {
                    image.Log2(256, Sharpen.Runtime.GetStringForBytes(new byte[] { 98, 112, 115, 32, 105, 115, 32, 109, 105, 115, 105, 110, 103 }));
                }
                return null;
            }
            // A non-null result guarantees bpp is 1, 8 or 16, spp is 1 or 3, and bps is 1, 5 or 8.
            // width, height and flags are not range-checked.
            return header;
        }

        /// <summary>
        /// Returns null for a rejected header or for any exception thrown while reading or
        /// decoding. The outer catch logs the exception together with name. Pixels are filled only
        /// when bpp is 8; for any other accepted depth the image keeps its zero-initialised pixels.
        /// </summary>
        public static Image Loadbitmap(ByteArrayInputStream fs, string name, CachedImage item)
        {
            Image image;
            sbyte[] cBuf = null;
            sbyte[] rBuf = null;
            sbyte[] pBuf = null;
            try
            {
                int bflen = 38;
                sbyte[] bf = new sbyte[bflen];
                // A single Read call is used. If fewer than 38 bytes arrive, the remaining bytes
                // stay zero.
                fs.Read(bf, 0, bflen);
                NotesBmpParser.Header header = ReadHeader(bf, item);
                if (header == null)
                {
                    return null;
                }
                // checked makes an int overflow of width*height throw OverflowException, which the
                // outer catch turns into a null result. Both values can reach 65535, so the
                // product can exceed int range.
                int[] pixArray = new int[checked(header.height * header.width)];
                sbyte[] recordbuf = new sbyte[6];
                int record;
                int reclen;
                // Each record begins with a 16-bit type and then a 32-bit length. The reads below
                // subtract 6, so reclen counts those 6 header bytes as well. The loop ends when
                // Read returns 0 or less.
                while (((InputStream)fs).Read(recordbuf, 0, 6) > 0)
                {
                    record = (recordbuf[1] & 255) << 8 | recordbuf[0] & 255;
                    reclen = (recordbuf[5] & 255) << 24 | (recordbuf[4] & 255) << 16 | (recordbuf[3] & 255) << 8 | recordbuf[2] & 255;
                    if (A)
                    {
                        item.Log2(256, Sharpen.Runtime.GetStringForBytes(new byte[] { 100, 97, 116, 97, 82, 101, 99 }) + record.ToString() + Sharpen.Runtime.GetStringForBytes(new byte[] { 45, 108, 101, 110 }) + reclen.ToString());
                    }
                    switch (record)
                    {
                        // Record 150 carries a 12-byte info block before its data, so its payload
                        // is reclen - 18 (6 header bytes plus 12 info bytes). noalpha and noindex
                        // are only logged.
                        case 150:
                        {
                            // color data
                            sbyte[] info = new sbyte[12];
                            fs.Read(info, 0, 12);
                            int noalpha = (info[9] & 255) << 8 | info[8] & 255;
                            int noindex = (info[11] & 255) << 8 | info[10] & 255;
                            if (A)
                            {
                                item.Log2(256, Sharpen.Runtime.GetStringForBytes(new byte[] { 110, 111, 97, 108, 115, 61 }) + noalpha.ToString() + Sharpen.Runtime.GetStringForBytes(new byte[] { 44, 110, 111, 105 }) + noindex.ToString());
                            }
                            sbyte[] buf2 = ReadRecordData(fs, reclen - 18);
                            // Several 150 records are appended in stream order. For example,
                            // payloads of 100 and 50 bytes give a 150-byte cBuf.
                            if (cBuf == null)
                            {
                                cBuf = buf2;
                            }
                            else
                            {
                                sbyte[] newBuf = new sbyte[cBuf.Length + buf2.Length];
                                JSystem.Arraycopy(cBuf, 0, newBuf, 0, cBuf.Length);
                                JSystem.Arraycopy(buf2, 0, newBuf, cBuf.Length, buf2.Length);
                                cBuf = newBuf;
                            }
                            break;
                        }
                        // The palette holds 3 bytes per entry, read as r, g, b at index*3. A later
                        // 151 record replaces an earlier one.
                        case 151:
                        {
                            // palette record
                            rBuf = ReadRecordData(fs, reclen - 6);
                            break;
                        }
                        // Holds the index groups used by RLE mode 1. As with the palette, the last
                        // 152 record wins.
                        case 152:
                        {
                            // extra picture data
                            pBuf = ReadRecordData(fs, reclen - 6);
                            break;
                        }
                        default:
                        {
                            // Records of any other type are skipped by their payload length, so
                            // they do not break the loop.
                            fs.Skip((long)(reclen - 6));
                            break;
                        }
                    }
                }
                // we've read the header and all data records, time to display the image
                int extraindex;
                // pixCount is the next write position in pixArray. pixincline counts the pixels
                // already written in the current row.
                int pixCount = 0;
                int pixincline = 0;
                // Only the 8-bit case writes into pixArray. Depths 1 and 16 leave every pixel 0.
                switch (header.bpp)
                {
                    case 8:
                    {
                        // 256 colors
                        for (int i = 0; i < cBuf.Length; i++)
                        {
                            try
                            {
                                // Decoding runs only when flags bit 0 is set; otherwise every
                                // pixel stays 0. In each control byte, the top two bits select the
                                // mode and the low six bits give a count. For example, 0xC5 gives
                                // mode 3 with repeat 5.
                                if ((header.flags & 1) != 0)
                                {
                                    int RLE = (255 & cBuf[i]) >> 6;
                                    int repeat = 63 & cBuf[i];
                                    switch (RLE)
                                    {
                                        case 0:
                                        {
                                            // no-RLE
                                            for (int present = 0; present < repeat; present++)
                                            {
                                                // Mode 0 copies repeat literal index bytes that
                                                // follow the control byte, advancing i over each
                                                // one. Reaching the row width ends the run early, so
                                                // no run continues past a row.
                                                int index = 255 & cBuf[i + 1];
                                                i++;
                                                int r = 255 & rBuf[index * 3];
                                                int g = 255 & rBuf[index * 3 + 1];
                                                int b = 255 & rBuf[index * 3 + 2];
                                                // Packs the colour as 0xRRGGBB with the top byte
                                                // zero. For example, r=255, g=128, b=0 gives
                                                // 0xFF8000.
                                                int value = (r << 16) + (g << 8) + b;
                                                pixArray[pixCount++] = value;
                                                pixincline++;
                                                if (pixincline == header.width)
                                                {
                                                    pixincline = 0;
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                        // Mode 1 uses a 14-bit count: the low 6 control bits form
                                        // the high part and the next byte the low part. The byte
                                        // after that, times 24, is an offset into pBuf. Each
                                        // repetition emits the 8 indices at
                                        // pBuf[transppos..transppos+7]. For example, 0x41 0x02
                                        // 0x03 gives repeat 258 and transppos 72.
                                        case 1:
                                        {
                                            // successive palette indices from the extra picture data, 8 at a time
                                            repeat = (repeat << 8) + (255 & cBuf[i + 1]);
                                            int transppos = (255 & cBuf[i + 2]) * 24;
                                            i += 2;
                                            // found carries the row-end condition out of the inner
                                            // loop, so that both loops stop together.
                                            bool found = false;
                                            for (int present = 0; present < repeat; present++)
                                            {
                                                for (int pos = 0; pos < 8; pos++)
                                                {
                                                    int index = 255 & pBuf[transppos + pos];
                                                    int r = 255 & rBuf[index * 3];
                                                    int g = 255 & rBuf[index * 3 + 1];
                                                    int b = 255 & rBuf[index * 3 + 2];
                                                    int value = (r << 16) + (g << 8) + b;
                                                    pixArray[pixCount++] = value;
                                                    pixincline++;
                                                    if (pixincline == header.width)
                                                    {
                                                        pixincline = 0;
                                                        found = true;
                                                        break;
                                                    }
                                                }
                                                if (found == true)
                                                {
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                        // Mode 2 uses the same 14-bit count as mode 1 and repeats
                                        // one palette index given in the following byte. For
                                        // example, 0x81 0x00 0x07 gives 256 pixels of entry 7, cut
                                        // short if the row ends first.
                                        case 2:
                                        {
                                            // RLE 2 bytes
                                            repeat = (repeat << 8) + (255 & cBuf[i + 1]);
                                            extraindex = 255 & cBuf[i + 2];
                                            i += 2;
                                            // The colour is computed once outside the loop,
                                            // because every pixel in the run is the same colour.
                                            int r = 255 & rBuf[extraindex * 3];
                                            int g = 255 & rBuf[extraindex * 3 + 1];
                                            int b = 255 & rBuf[extraindex * 3 + 2];
                                            int value = (r << 16) + (g << 8) + b;
                                            for (int count = 0; count < repeat; count++)
                                            {
                                                pixArray[pixCount++] = value;
                                                pixincline++;
                                                if (pixincline == header.width)
                                                {
                                                    pixincline = 0;
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                        // Mode 3 uses only the 6-bit count, at most 63, and one
                                        // index byte. For example, 0xC5 0x07 writes five pixels of
                                        // palette entry 7.
                                        case 3:
                                        {
                                            // RLE 1 byte
                                            int index = 255 & cBuf[i + 1];
                                            i++;
                                            int r = 255 & rBuf[index * 3];
                                            int g = 255 & rBuf[index * 3 + 1];
                                            int b = 255 & rBuf[index * 3 + 2];
                                            int value = (r << 16) + (g << 8) + b;
                                            for (int count = 0; count < repeat; count++)
                                            {
                                                pixArray[pixCount++] = value;
                                                pixincline++;
                                                if (pixincline == header.width)
                                                {
                                                    pixincline = 0;
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // Logs the message and rethrows, so the outer catch produces the
                                // null result.
                                item.Log2(256, JThrowable.GetMessage(e));
                                throw;
                            }
                        }
                        break;
                    }
                    case 1:
                    {
                        // 2 colors image
                        break;
                    }
                    case 16:
                    {
                        // 32768 colors image
                        break;
                    }
                }
                // The int array is row-major with scansize header.width, matching the order in
                // which pixCount advanced.
                image = new BufferedImage(header.width, header.height, 1);
                // A failure in SetRGB is only printed, and the image is still returned.
                try
                {
                    ((BufferedImage)image).SetRGB(0, 0, header.width, header.height, pixArray, 0, header.width);
                }
                catch (Exception e)
                {
                    JThrowable.PrintStackTrace(e);
                }
                // Closing here is reached only when no exception escaped the steps above.
                fs.Close();
            }
            catch (Exception e)
            {
                // Catches every exception from the header read, the record loop, the decode or the
                // overflow check, and logs it with name.
                item.Log2(256, Sharpen.Runtime.GetStringForBytes(new byte[] { 103, 105, 102, 32 }) + JThrowable.GetMessage(e) + Sharpen.Runtime.GetStringForBytes(new byte[] { 32, 105, 109, 97 }) + name + Sharpen.Runtime.GetStringForBytes(new byte[] { 34, 46 }));
                return null;
            }
            return image;
        }

        /// <summary>
        /// Reads up to len bytes and returns them in an array sized to what was actually read. The
        /// buffer starts at no more than 65536 bytes and doubles until it reaches len. For example,
        /// len 200000 grows through 65536, 131072 and 200000. A negative len throws
        /// ArgumentOutOfRangeException, which Loadbitmap's catch turns into null.
        /// </summary>
        private static sbyte[] ReadRecordData(ByteArrayInputStream fs, int len)
        {
            if (len < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(len));
            }
            sbyte[] data = new sbyte[Math.Min(len, 65536)];
            int total = 0;
            while (total < len)
            {
                if (total == data.Length)
                {
                    sbyte[] grown = new sbyte[(int)Math.Min((long)len, (long)data.Length * 2)];
                    JSystem.Arraycopy(data, 0, grown, 0, total);
                    data = grown;
                }
                int n = fs.Read(data, total, data.Length - total);
                // End of stream stops the loop, so a truncated record yields a shorter array
                // instead of blocking.
                if (n <= 0)
                {
                    break;
                }
                total += n;
            }
            // Trims the array to total, so callers can rely on Length being the number of bytes
            // read.
            if (total < data.Length)
            {
                sbyte[] trimmed = new sbyte[total];
                JSystem.Arraycopy(data, 0, trimmed, 0, total);
                data = trimmed;
            }
            return data;
        }

        /// <summary>
        /// Copies the parWidth × parHeight rectangle at the image origin into a row-major array
        /// with scansize parWidth. If GrabPixels is interrupted, the trace is printed and the array
        /// is returned anyway.
        /// </summary>
        public static int[] GetPixels(Image parImage, int parWidth, int parHeight)
        {
            int[] pixArray = new int[parWidth * parHeight];
            PixelGrabber grabber = new PixelGrabber(parImage, 0, 0, parWidth, parHeight, pixArray, 0, parWidth);
            try
            {
                grabber.GrabPixels();
            }
            catch (ThreadInterruptedException e)
            {
                JThrowable.PrintStackTrace(e);
            }
            return pixArray;
        }
    }
}
