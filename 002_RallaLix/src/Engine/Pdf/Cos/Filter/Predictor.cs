/*
 * Reverses the prediction applied before compression. Predictor 2 selects TIFF horizontal
 * differencing, and any other value is treated as PNG-style, where each row is prefixed by a
 * filter-type byte. Invalid or oversized geometry returns empty or unchanged data instead of
 * throwing.
 */
using RallaLix.Engine;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;


namespace RallaLix.Engine.Pdf.Cos.Filter
{
    /// <summary>
    /// PNG and TIFF filter.
    /// Sources https://www.w3.org/TR/PNG/#9Filters, https://www.itu.int/itudoc/itu-t/com16/tiff-fx/docs/tiff6.pdf
    /// </summary>
    public sealed class Predictor
    {
		private Predictor()
        {
        }

        public static sbyte[] Decode(sbyte[] data, int predictor, int colors, int bitsPerComponent, int columns)
        {
            if (predictor == 2)
            {
                return TIFF(data, colors, bitsPerComponent, columns);
            }
            if (colors <= 0 || bitsPerComponent <= 0 || columns <= 0)
            {
                return new sbyte[0];
            }
            long bitsPerPixel = (long) colors * bitsPerComponent;
            long maxBits = (long) data.Length * 8;
            // Dividing instead of multiplying keeps a huge Columns value from overflowing; if one
            // row needs more bits than the data holds, the result is empty.
            if (bitsPerPixel > maxBits / columns)
            {
                // not even one complete row
                return new sbyte[0];
            }
            // calculate step/bpp: correct even for sub-byte values
            int bpp = JMath.Max(1, (int) ((bitsPerPixel + 7) / 8));
            // With 3 colors, 8 bits and 2 columns, bpp is 3 and rowlength is 6, so each encoded
            // row occupies 7 bytes. With 1 color, 1 bit and 10 columns, bpp is 1 and rowlength is
            // 2. A trailing fragment shorter than a full row is dropped.
            int rowlength = (int) ((bitsPerPixel * columns + 7) / 8);
            ByteArrayOutputStream decoded = new ByteArrayOutputStream(data.Length);
            // lastRow starts zeroed, so the first row is decoded against a zero row above it.
            sbyte[] lastRow = new sbyte[rowlength];
            for (int i = 0; i + 1 + rowlength <= data.Length; i += rowlength + 1)
            {
                int filterByte = data[i] & 0xff;
                sbyte[] row = new sbyte[rowlength];
                JSystem.Arraycopy(data, i + 1, row, 0, rowlength);
                switch (filterByte)
                {
                    case 0:
                        break;
                    case 1:
                        for (int j = 0; j < row.Length; j++)
                        {
                            int sub = j - bpp >= 0 ? row[j - bpp] & 0xFF : 0;
                            // The row is decoded in place, so row[j - bpp] is already restored.
                            // Bytes in the first pixel use 0 as the left value, and the sbyte cast
                            // wraps modulo 256.
                            row[j] = (sbyte)(row[j] + sub);
                        }
                        break;
                    case 2:
                        for (int j = 0; j < row.Length; j++)
                        {
                            int up = lastRow[j] & 0xFF;
                            row[j] = (sbyte)(row[j] + up);
                        }
                        break;
                    case 3:
                        for (int j = 0; j < row.Length; j++)
                        {
                            int sub = j - bpp >= 0 ? row[j - bpp] & 0xFF : 0;
                            int up = lastRow[j] & 0xFF;
                            // Integer average of the unsigned values; for example, 200 and 101
                            // give 150.
                            row[j] = (sbyte)(row[j] + (sub + up) / 2);
                        }
                        break;
                    case 4:
                        for (int j = 0; j < row.Length; j++)
                        {
                            int left = j - bpp >= 0 ? row[j - bpp] & 0xFF : 0;
                            int up = lastRow[j] & 0xFF;
                            int upperLeft = j - bpp >= 0 ? lastRow[j - bpp] & 0xFF : 0;
                            row[j] = (sbyte)(row[j] + PaethPredictor(left, up, upperLeft));
                        }
                        break;
                    default:
                        break;
                }
                decoded.Write(row, 0, rowlength);
                // The decoded row becomes the "up" reference for the next row.
                lastRow = row;
            }
            return decoded.ToByteArray();
        }

        /// <summary>
        /// Paeth predictor function, see https://www.w3.org/TR/PNG/#9Filter-type-4-Paeth
        /// </summary>
        private static int PaethPredictor(int a, int b, int c)
        {
            // a = left, b = above, c = upper left
            int p = a + b - c;   // initial estimate
            // For a=10, b=20, c=15: p is 15 and the distances are 5, 5 and 0, so c is returned.
            int pa = JMath.Abs(p - a);     // distances ...
            int pb = JMath.Abs(p - b);
            int pc = JMath.Abs(p - c);
            // return nearest of a,b,c,
            // breaking ties in order a,b,c.
            if (pa <= pb && pa <= pc)
            {
                return a;
            }
            else if (pb <= pc)
            {
                return b;
            }
            else
            {
                return c;
            }
        }

        /// <summary>
        /// Applies the TIFF Predictor 2 to the data stream.
        /// See <a href="https://www.itu.int/itudoc/itu-t/com16/tiff-fx/docs/tiff6.pdf">TIFF 6.0 specification</a>, page 64.
        /// Only supporting 8-bit depth.
        /// </summary>
        private static sbyte[] TIFF(sbyte[] data, int colors, int bitsPerComponent, int columns)
        {
            // Depths other than 8 return the input array itself rather than a copy.
            if (bitsPerComponent != 8)
            {
                return data; // do nothing for decoding bit depths other than 8
            }
            // The long product prevents overflow; if one row doesn't fit, an unchanged copy is
            // returned.
            if (colors <= 0 || columns <= 0 || (long) colors * columns > data.Length)
            {
                return (sbyte[])data.Clone();
            }
            {
                int rowSize = colors * columns;
                sbyte[] currentRow = (sbyte[])data.Clone();
                // Each sample adds the decoded sample one pixel to its left, wrapping modulo 256.
                // With 3 colors, the row 1,2,3,4,5,6 becomes 1,2,3,5,7,9. Bytes past the last full
                // row keep their copied values.
                for (int i = 0; i + rowSize <= data.Length; i += rowSize)
                {
                    for (int j = colors; j < rowSize; ++j)
                    {
                        currentRow[i + j] += currentRow[i + j - colors];
                    }
                }
                return currentRow;
            }
        }
    }
}
