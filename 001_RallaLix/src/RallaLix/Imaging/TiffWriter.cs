/*
 * Encodes one or more images as an uncompressed or PackBits-compressed RGB TIFF, built entirely in
 * memory and copied to the stream at the end. After the header, each page writes its pixel strips
 * first, then its out-of-line values (bits per sample, strip offset and count arrays, the
 * resolution rational), and then its IFD. Each IFD's position is patched into the previous "next
 * IFD" slot, starting with the header's slot. This chains the pages in order, and the last slot
 * stays 0. Offsets are tracked as int, so output must fit within int range.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;

using RallaLix.Awt;

namespace RallaLix.Imaging;

/// <summary>
/// Minimal in-house TIFF writer: multi-page support, RGB 8-bit, optional PackBits compression,
/// little-/big-endian, strip-chunked, with XResolution/YResolution (DPI). Output is a single
/// baseline TIFF 6.0 IFD chain.
/// </summary>
public static class TiffWriter
{
    /// <summary>
    /// A height of 100 gives strips starting at rows 0, 32, 64 and 96, holding 32, 32, 32 and 4
    /// rows.
    /// </summary>
    private const int RowsPerStrip = 32;

    public static void Write(Stream output, IList<BufferedImage> pages, bool packBits, bool littleEndian, int dpi)
    {
        var w = new TiffBuffer(littleEndian);

        // TIFF byte-order mark, followed by the magic number 42 written in that same order.
        w.WriteBytes(littleEndian
            ? [(byte)'I', (byte)'I']
            : [(byte)'M', (byte)'M']);
        w.WriteShort(42);
        // Position of the placeholder for the first IFD offset; it is reused below as the pending
        // "next IFD" slot of each written page.
        int firstIfdOffsetPos = w.Position();
        w.WriteInt(0);

        for (int p = 0; p < pages.Count; p++)
        {
            var img = pages[p];
            int width = img.GetWidth();
            int height = img.GetHeight();
            // Packed ints, row-major with a scan size of width, so pixel (x, y) sits at y * width
            // + x.
            var rgb = img.GetRGB(0, 0, width, height, null, 0, width);

            var stripOffsets = new List<int>();
            var stripByteCounts = new List<int>();

            for (int row = 0; row < height; row += RowsPerStrip)
            {
                int rows = Math.Min(RowsPerStrip, height - row);

                stripOffsets.Add(w.Position());

                int startPos = w.Position();

                for (int y = row; y < row + rows; y++)
                {
                    // Each row is compressed on its own, so a PackBits run never crosses a row
                    // boundary.
                    var pixel = new byte[width * 3];

                    for (int x = 0; x < width; x++)
                    {
                        int v = rgb[y * width + x];
                        // Splits the packed value into red, green and blue bytes and drops the top
                        // byte; 0xFF336699 yields 0x33, 0x66, 0x99.
                        pixel[x * 3] = (byte)((v >> 16) & 0xFF);
                        pixel[x * 3 + 1] = (byte)((v >> 8) & 0xFF);
                        pixel[x * 3 + 2] = (byte)(v & 0xFF);
                    }

                    w.WriteBytes(packBits ? PackBits(pixel) : pixel);
                }

                // The strip's byte count is the bytes written since startPos, so it reflects the
                // compressed size when PackBits is on.
                stripByteCounts.Add(w.Position() - startPos);
            }

            // TIFF offsets should fall on even (word) boundaries, so a padding byte keeps the
            // out-of-line values aligned.
            w.PadToEven();

            int bitsPos = w.Position();
            // Three SHORTs take 6 bytes, more than the 4-byte IFD value field, so BitsPerSample is
            // stored here and referenced by offset.
            w.WriteShort(8); w.WriteShort(8); w.WriteShort(8);

            int stripOffsetsPos = w.Position();

            foreach (int off in stripOffsets)
            {
                w.WriteInt(off);
            }

            int stripCountsPos = w.Position();

            foreach (int count in stripByteCounts)
            {
                w.WriteInt(count);
            }

            int rationalPos = w.Position();
            // Resolution rational dpi/1, shared by the XResolution and YResolution entries; it is
            // written even when dpi is not positive but is then left unreferenced.
            w.WriteInt(dpi);
            w.WriteInt(1);

            w.PadToEven();

            // Tags must appear in ascending order. Type 3 is SHORT, 4 LONG and 5 RATIONAL.
            // NewSubfileType 2 marks a page of a multi-page file, Compression is 32773 for
            // PackBits or 1 for none, and Photometric 2 is RGB. With a single strip, the offset
            // and count fit inline; otherwise the entry holds the offset of the array written
            // above.
            var entries = new List<(int Tag, int Type, int Count, int Value)>
            {
                (254, 4, 1, pages.Count > 1 ? 2 : 0),
                (256, 4, 1, width),
                (257, 4, 1, height),
                (258, 3, 3, bitsPos),
                (259, 3, 1, packBits ? 32773 : 1),
                (262, 3, 1, 2),
                (273, 4, stripOffsets.Count, stripOffsets.Count == 1 ? stripOffsets[0] : stripOffsetsPos),
                (277, 3, 1, 3),
                (278, 4, 1, RowsPerStrip),
                (279, 4, stripByteCounts.Count, stripByteCounts.Count == 1 ? stripByteCounts[0] : stripCountsPos)
            };

            // Inserted at this point so that tags 282 and 283 precede 284 and the list stays
            // sorted.
            if (dpi > 0)
            {
                entries.Add((282, 5, 1, rationalPos));
                entries.Add((283, 5, 1, rationalPos));
            }

            entries.Add((284, 3, 1, 1));

            if (dpi > 0)
            {
                // ResolutionUnit 2 is inches; it comes after 284 to keep the tags ascending.
                entries.Add((296, 3, 1, 2));
            }

            int ifdPos = w.Position();
            // For the first page this fills the header slot; for later pages, the previous IFD's
            // next-IFD field.
            w.PatchInt(firstIfdOffsetPos, ifdPos);
            w.WriteShort(entries.Count);

            foreach ((int tag, int type, int count, int value) in entries)
            {
                w.WriteShort(tag);
                w.WriteShort(type);
                w.WriteInt(count);

                // SHORT values occupy the first two bytes of the 4-byte value field; write them
                // zero-padded rather than as a full 32-bit offset.
                if (type == 3 && count == 1)
                {
                    w.WriteShort(value);
                    w.WriteShort(0);
                }
                else
                {
                    // LONG, RATIONAL and multi-value entries fill the whole 4-byte field, either
                    // as the value itself or as an offset.
                    w.WriteInt(value);
                }
            }

            // The next-IFD field is left as 0; it is patched if another page follows, otherwise it
            // ends the chain.
            firstIfdOffsetPos = w.Position();
            w.WriteInt(0);
        }

        w.WriteTo(output);
    }

    /// <summary>
    /// Runs of 2 to 128 equal bytes become a header of 1 - run followed by the byte; literals of 1
    /// to 128 bytes become a header of length - 1 followed by the bytes. For input AA AA AA 01 02,
    /// this gives a run of 3 (FE AA) and then a literal of 2 (01 01 02).
    /// </summary>
    internal static byte[] PackBits(byte[] input)
    {
        // Capacity for the worst case: all literals add one header byte per 128 input bytes.
        var output = new List<byte>(input.Length + input.Length / 128 + 1);

        int i = 0;

        while (i < input.Length)
        {
            int run = 1;

            while (i + run < input.Length && run < 128 && input[i + run] == input[i])
            {
                run++;
            }

            if (run >= 2)
            {
                // The unchecked cast keeps the negative header in one byte; a run of 128 gives
                // -127, stored as 0x81.
                output.Add(unchecked((byte)(1 - run)));
                output.Add(input[i]);
                i += run;
            }
            else
            {
                int literalLength = 1;

                // The literal grows until the next two bytes are equal, which starts a run, or
                // until it reaches 128; the length check lets a final lone byte join the literal.
                while (i + literalLength < input.Length && literalLength < 128 &&
                       (i + literalLength + 1 >= input.Length || input[i + literalLength] != input[i + literalLength + 1]))
                {
                    literalLength++;
                }

                output.Add((byte)(literalLength - 1));

                for (int j = 0; j < literalLength; j++)
                {
                    output.Add(input[i + j]);
                }

                i += literalLength;
            }
        }

        return output.ToArray();
    }

    /// <summary>
    /// Growable in-memory output that writes multi-byte values in the chosen byte order and can
    /// overwrite earlier values.
    /// </summary>
    private sealed class TiffBuffer
    {
        private readonly bool littleEndian;
        private readonly MemoryStream buffer = new();

        public TiffBuffer(bool littleEndian) => this.littleEndian = littleEndian;

        public int Position() => (int)buffer.Position;

        public void WriteBytes(byte[] data) => buffer.Write(data, 0, data.Length);

        public void WriteShort(int value)
        {
            var b = new byte[2];

            if (littleEndian)
            {
                BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)value);
            }
            else
            {
                BinaryPrimitives.WriteUInt16BigEndian(b, (ushort)value);
            }

            WriteBytes(b);
        }

        public void WriteInt(int value)
        {
            var b = new byte[4];

            if (littleEndian)
            {
                BinaryPrimitives.WriteUInt32LittleEndian(b, (uint)value);
            }
            else
            {
                BinaryPrimitives.WriteUInt32BigEndian(b, (uint)value);
            }

            WriteBytes(b);
        }

        public void PatchInt(int position, int value)
        {
            long saved = buffer.Position;

            buffer.Position = position;
            WriteInt(value);

            // Restoring the saved position lets writing resume at the end after patching.
            buffer.Position = saved;
        }

        public void PadToEven()
        {
            if ((buffer.Position & 1) == 1)
            {
                buffer.WriteByte(0);
            }
        }

        public void WriteTo(Stream output)
        {
            // Rewinds first, because CopyTo reads from the current position, which is the end
            // after writing.
            buffer.Position = 0;
            buffer.CopyTo(output);
        }
    }
}
