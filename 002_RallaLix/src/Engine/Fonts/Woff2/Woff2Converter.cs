using System.IO;
using System.IO.Compression;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Fonts.Woff2
{
    /// <summary>
    /// Converts WOFF 2.0 fonts (W3C WOFF File Format 2.0) to plain SFNT fonts: the table data is
    /// Brotli-decompressed and the transformed glyf, loca and hmtx tables are rebuilt. Font
    /// collections are not read.
    /// </summary>
    public class Woff2Converter
    {
        private const int SIGNATURE = 0x774F4632; // 'wOF2'
        private const int TTCF = 0x74746366; // 'ttcf'
        /// <summary>
        /// The table directory starts right after this fixed header.
        /// </summary>
        private const int HEADER_SIZE = 48;

        private const int GLYF = 0x676C7966;
        private const int LOCA = 0x6C6F6361;
        private const int HMTX = 0x686D7478;
        private const int HEAD = 0x68656164;
        private const int HHEA = 0x68686561;

        /// <summary>The tags a table entry can name by index.</summary>
        private static readonly string[] KNOWN_TAGS =
        {
            "cmap", "head", "hhea", "hmtx", "maxp", "name", "OS/2", "post", "cvt ", "fpgm", "glyf", "loca", "prep",
            "CFF ", "VORG", "EBDT", "EBLC", "gasp", "hdmx", "kern", "LTSH", "PCLT", "VDMX", "vhea", "vmtx", "BASE",
            "GDEF", "GPOS", "GSUB", "EBSC", "JSTF", "MATH", "CBDT", "CBLC", "COLR", "CPAL", "SVG ", "sbix", "acnt",
            "avar", "bdat", "bloc", "bsln", "cvar", "fdsc", "feat", "fmtx", "fvar", "gvar", "hsty", "just", "lcar",
            "mort", "morx", "opbd", "prop", "trak", "Zapf", "Silf", "Glat", "Gloc", "Feat", "Sill"
        };

        // glyph flags
        private const int ON_CURVE = 1;
        /// <summary>
        /// With the SHORT bit, the SAME_OR_POSITIVE bit is the sign of a one-byte delta; without
        /// it, it means the coordinate repeats and no delta is stored.
        /// </summary>
        private const int X_SHORT = 2;
        private const int Y_SHORT = 4;
        private const int X_SAME_OR_POSITIVE = 16;
        private const int Y_SAME_OR_POSITIVE = 32;
        private const int OVERLAP_SIMPLE = 64;

        // composite glyph flags
        private const int ARG_1_AND_2_ARE_WORDS = 1;
        private const int WE_HAVE_A_SCALE = 8;
        private const int MORE_COMPONENTS = 32;
        private const int WE_HAVE_AN_X_AND_Y_SCALE = 64;
        private const int WE_HAVE_A_TWO_BY_TWO = 128;
        private const int WE_HAVE_INSTRUCTIONS = 256;

        /// <summary>
        /// offset and length locate the table in the decompressed stream; data must hold its SFNT
        /// bytes before Assemble.
        /// </summary>
        private sealed class Table
        {
            internal int tag;
            internal int transform;
            internal int origLength;
            internal int length;
            internal int offset;
            internal sbyte[] data;
        }

        /// <returns>the SFNT font</returns>
        /// <exception cref="InvalidWoff2Exception">if the input is no WOFF2 font or cannot be decoded</exception>
        public static sbyte[] Convert(sbyte[] input)
        {
            // The length check comes first so the signature read stays in range.
            if (input == null || input.Length < HEADER_SIZE || new Reader(input, 0).U32() != SIGNATURE)
            {
                throw new InvalidWoff2Exception("Not a WOFF2 font");
            }
            // Offsets and counts in the input are not all checked up front; any read past an array
            // end surfaces here as a truncated font.
            try
            {
                return Decode(input);
            }
            catch (System.IndexOutOfRangeException)
            {
                throw new InvalidWoff2Exception("Truncated WOFF2 font");
            }
            catch (InvalidDataException e)
            {
                throw new InvalidWoff2Exception("Bad WOFF2 data: " + e.Message);
            }
        }

        private static sbyte[] Decode(sbyte[] input)
        {
            Reader header = new Reader(input, 4);
            int flavor = header.U32();
            if (flavor == TTCF)
            {
                throw new InvalidWoff2Exception("WOFF2 font collections are not supported");
            }
            // Skips the total length; the next skip passes the reserved field and totalSfntSize.
            header.Skip(4);
            int numTables = header.U16();
            header.Skip(6);
            int compressedSize = header.U32();

            Reader dir = new Reader(input, HEADER_SIZE);
            Table[] tables = new Table[numTables];
            // Tables lie back to back in directory order in the decompressed stream, with no
            // padding between them.
            int offset = 0;
            for (int i = 0; i < numTables; i++)
            {
                Table t = new Table();
                int flags = dir.U8();
                // The low six bits index KNOWN_TAGS (0 to 62); 63 means a 4-byte tag follows.
                t.tag = (flags & 0x3F) == 0x3F ? dir.U32() : Tag(KNOWN_TAGS[flags & 0x3F]);
                t.transform = (flags >> 6) & 3;
                t.origLength = dir.Base128();
                // For glyf and loca, version 0 is the transform and 3 means stored as is; every
                // other table is stored as is with version 0. Only transformed tables carry a
                // transformLength.
                bool transformed = t.tag == GLYF || t.tag == LOCA ? t.transform == 0 : t.transform != 0;
                t.length = transformed ? dir.Base128() : t.origLength;
                // This rejects versions 1 and 2 of glyf and loca.
                if (!transformed && t.transform != 0 && t.transform != 3)
                {
                    throw new InvalidWoff2Exception("Unknown WOFF2 table transform");
                }
                // Of the other tables, only hmtx may carry a transform.
                if (transformed && t.tag != GLYF && t.tag != LOCA && t.tag != HMTX)
                {
                    throw new InvalidWoff2Exception("Unknown WOFF2 table transform");
                }
                t.offset = offset;
                offset += t.length;
                tables[i] = t;
            }

            // The compressed block starts right after the directory.
            sbyte[] data = Decompress(input, dir.pos, compressedSize);
            if (data.Length < offset)
            {
                throw new InvalidWoff2Exception("WOFF2 data shorter than its tables");
            }

            Table glyf = Find(tables, GLYF);
            Table loca = Find(tables, LOCA);
            Table hmtx = Find(tables, HMTX);
            short[] xMins = null;
            int numGlyphs = 0;
            foreach (Table t in tables)
            {
                // A transformed glyf rebuilds loca too, so loca's own bytes are not copied.
                if (t == loca && glyf != null && glyf.transform == 0)
                {
                    continue;
                }
                if (t == glyf && t.transform == 0)
                {
                    if (loca == null)
                    {
                        throw new InvalidWoff2Exception("WOFF2 glyf without loca");
                    }
                    GlyfDecoder decoder = new GlyfDecoder(data, t.offset, t.length);
                    decoder.Decode();
                    glyf.data = decoder.glyf;
                    loca.data = decoder.loca;
                    xMins = decoder.xMins;
                    numGlyphs = decoder.numGlyphs;
                }
                else if (t != hmtx || t.transform == 0)
                {
                    t.data = new sbyte[t.length];
                    JSystem.Arraycopy(data, t.offset, t.data, 0, t.length);
                }
            }
            // This runs after the loop because glyf may come after hmtx in directory order.
            if (hmtx != null && hmtx.transform != 0)
            {
                Table hhea = Find(tables, HHEA);
                if (hhea == null || xMins == null)
                {
                    throw new InvalidWoff2Exception("WOFF2 hmtx transform without hhea or glyf");
                }
                // numberOfHMetrics is the 16-bit field at offset 34 of hhea.
                hmtx.data = DecodeHmtx(data, hmtx.offset, new Reader(hhea.data, 34).U16(), numGlyphs, xMins);
            }
            return Assemble(flavor, tables);
        }

        /// <summary>
        /// On duplicate tags, the first in directory order wins.
        /// </summary>
        private static Table Find(Table[] tables, int tag)
        {
            foreach (Table t in tables)
            {
                if (t.tag == tag)
                {
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// "OS/2" packs to 0x4F532F32.
        /// </summary>
        private static int Tag(string tag)
        {
            return JString.CharAt(tag, 0) << 24 | JString.CharAt(tag, 1) << 16 | JString.CharAt(tag, 2) << 8 | JString.CharAt(tag, 3);
        }

        private static sbyte[] Decompress(sbyte[] input, int offset, int length)
        {
            // Checked here so that an oversized compressedSize reports a truncated font instead of
            // a MemoryStream argument error.
            if (offset + length > input.Length)
            {
                throw new InvalidWoff2Exception("Truncated WOFF2 font");
            }
            using MemoryStream source = new MemoryStream((byte[])(object)input, offset, length);
            using BrotliStream brotli = new BrotliStream(source, CompressionMode.Decompress);
            using MemoryStream result = new MemoryStream();
            brotli.CopyTo(result);
            return (sbyte[])(object)result.ToArray();
        }

        /// <summary>
        /// Rebuilds hmtx: the advances are stored, the left side bearings either stored or equal
        /// to the xMin of their glyph.
        /// </summary>
        private static sbyte[] DecodeHmtx(sbyte[] data, int offset, int numberOfHMetrics, int numGlyphs, short[] xMins)
        {
            Reader r = new Reader(data, offset);
            // Bit 0 drops the stored bearings of the first numberOfHMetrics glyphs and bit 1 those
            // of the rest; a dropped bearing is the glyph's xMin.
            int flags = r.U8();
            // Needs at least one full metric and no more than there are glyphs.
            if (numberOfHMetrics < 1 || numberOfHMetrics > numGlyphs)
            {
                throw new InvalidWoff2Exception("Bad WOFF2 hmtx");
            }
            int[] advances = new int[numberOfHMetrics];
            for (int i = 0; i < numberOfHMetrics; i++)
            {
                advances[i] = r.U16();
            }
            short[] lsbs = new short[numGlyphs];
            for (int i = 0; i < numberOfHMetrics; i++)
            {
                lsbs[i] = (flags & 1) == 0 ? (short)r.U16() : xMins[i];
            }
            for (int i = numberOfHMetrics; i < numGlyphs; i++)
            {
                lsbs[i] = (flags & 2) == 0 ? (short)r.U16() : xMins[i];
            }
            // 2 full metrics and 5 glyphs give 2 × 4 + 3 × 2 = 14 bytes.
            Writer w = new Writer(numberOfHMetrics * 4 + (numGlyphs - numberOfHMetrics) * 2);
            for (int i = 0; i < numGlyphs; i++)
            {
                if (i < numberOfHMetrics)
                {
                    w.U16(advances[i]);
                }
                w.U16(lsbs[i]);
            }
            return w.ToArray();
        }

        /// <summary>Writes the SFNT file: the tables in tag order, 4-aligned, with their checksums.</summary>
        private static sbyte[] Assemble(int flavor, Table[] tables)
        {
            // A sorted copy leaves the directory order of tables untouched. Comparing unsigned
            // keeps tags with the high bit set last, in byte order.
            Table[] sorted = (Table[])tables.Clone();
            System.Array.Sort(sorted, (a, b) => ((uint)a.tag).CompareTo((uint)b.tag));
            int numTables = sorted.Length;
            int entrySelector = 0;
            // entrySelector is floor(log2 numTables): 11 tables give 3, searchRange 128 and
            // rangeShift 176 - 128 = 48.
            while ((1 << (entrySelector + 1)) <= numTables)
            {
                entrySelector++;
            }
            int searchRange = (1 << entrySelector) * 16;
            int size = 12 + 16 * numTables;
            foreach (Table t in sorted)
            {
                // Each table is padded to 4 bytes, so 13 bytes take 16.
                size += (t.data.Length + 3) & ~3;
            }
            Writer w = new Writer(size);
            w.U32(flavor);
            w.U16(numTables);
            w.U16(searchRange);
            w.U16(entrySelector);
            w.U16(numTables * 16 - searchRange);
            int offset = 12 + 16 * numTables;
            int headOffset = -1;
            foreach (Table t in sorted)
            {
                // checkSumAdjustment, at offset 8 of head, must be zero while the table and file
                // checksums are taken. This writes into the table's own array.
                if (t.tag == HEAD && t.data.Length >= 12)
                {
                    Writer.PutU32(t.data, 8, 0);
                    headOffset = offset;
                }
                w.U32(t.tag);
                w.U32(Checksum(t.data, 0, t.data.Length));
                w.U32(offset);
                w.U32(t.data.Length);
                offset += (t.data.Length + 3) & ~3;
            }
            foreach (Table t in sorted)
            {
                w.Bytes(t.data, 0, t.data.Length);
                w.Align4();
            }
            sbyte[] font = w.ToArray();
            if (headOffset >= 0)
            {
                // Subtracting the sum of the whole file from 0xB1B0AFBA makes the file sum to that
                // constant; int arithmetic wraps mod 2^32.
                Writer.PutU32(font, headOffset + 8, unchecked((int)0xB1B0AFBA) - Checksum(font, 0, font.Length));
            }
            return font;
        }

        /// <summary>
        /// Sum of big-endian 32-bit words, wrapping. A trailing partial word counts as zero-padded,
        /// so bytes 01 02 03 add 0x01020300, the same as the padding written later.
        /// </summary>
        private static int Checksum(sbyte[] b, int start, int length)
        {
            int sum = 0;
            for (int i = 0; i < length; i++)
            {
                sum += (b[start + i] & 0xFF) << (24 - 8 * (i & 3));
            }
            return sum;
        }

        /// <summary>Rebuilds glyf and loca from the streams of a transformed glyf table.</summary>
        private sealed class GlyfDecoder
        {
            private readonly sbyte[] data;
            private readonly int offset;
            private readonly int length;

            internal sbyte[] glyf;
            internal sbyte[] loca;
            internal short[] xMins;
            internal int numGlyphs;

            internal GlyfDecoder(sbyte[] data, int offset, int length)
            {
                this.data = data;
                this.offset = offset;
                this.length = length;
            }

            internal void Decode()
            {
                Reader h = new Reader(data, offset);
                // Header: a reserved 16-bit field, optionFlags, numGlyphs, indexFormat, then seven
                // 32-bit stream sizes.
                h.U16();
                int optionFlags = h.U16();
                numGlyphs = h.U16();
                int indexFormat = h.U16();
                int[] sizes = new int[7];
                for (int i = 0; i < 7; i++)
                {
                    sizes[i] = h.U32();
                }
                // The seven streams lie back to back right after the header, in the order named
                // below.
                int pos = h.pos;
                Reader[] s = new Reader[7];
                for (int i = 0; i < 7; i++)
                {
                    s[i] = new Reader(data, pos);
                    pos += sizes[i];
                }
                if (pos > offset + length)
                {
                    throw new InvalidWoff2Exception("Bad WOFF2 glyf streams");
                }
                Reader nContourStream = s[0];
                Reader nPointsStream = s[1];
                Reader flagStream = s[2];
                Reader glyphStream = s[3];
                Reader compositeStream = s[4];
                Reader bboxStream = s[5];
                Reader instructionStream = s[6];
                // With option bit 0, a bitmap of overlap flags follows the last stream, one bit
                // per glyph.
                int overlapBitmap = (optionFlags & 1) != 0 ? pos : -1;
                // The bbox stream starts with one bit per glyph, padded to 4-byte words (33 glyphs
                // take 8 bytes); the boxes follow.
                int bboxBitmap = bboxStream.pos;
                bboxStream.Skip(4 * ((numGlyphs + 31) / 32));

                Writer glyfOut = new Writer(length * 2);
                int[] offsets = new int[numGlyphs + 1];
                xMins = new short[numGlyphs];
                for (int g = 0; g < numGlyphs; g++)
                {
                    // A glyph that writes nothing gets the same offset as the next one, which loca
                    // reads as empty.
                    offsets[g] = glyfOut.Size();
                    int nContours = (short)nContourStream.U16();
                    // Bits run from the most significant: glyph 0 is 0x80 of byte 0, glyph 9 is
                    // 0x40 of byte 1.
                    bool hasBbox = (data[bboxBitmap + (g >> 3)] & (0x80 >> (g & 7))) != 0;
                    if (nContours == 0)
                    {
                        if (hasBbox)
                        {
                            throw new InvalidWoff2Exception("Bad WOFF2 empty glyph");
                        }
                        continue;
                    }
                    // A composite has no points to compute a box from, so its box must be stored.
                    if (nContours < 0)
                    {
                        if (!hasBbox)
                        {
                            throw new InvalidWoff2Exception("WOFF2 composite glyph without bbox");
                        }
                        glyfOut.U16(nContours);
                        xMins[g] = (short)bboxStream.U16();
                        glyfOut.U16(xMins[g]);
                        glyfOut.Bytes(data, bboxStream.pos, 6);
                        bboxStream.Skip(6);
                        // Component records are copied verbatim; the loop only measures them.
                        int start = compositeStream.pos;
                        bool instructions = false;
                        int flags;
                        do
                        {
                            flags = compositeStream.U16();
                            instructions |= (flags & WE_HAVE_INSTRUCTIONS) != 0;
                            // The 2 is the glyph index. Word arguments with an x and y scale take
                            // 2 + 4 + 4 = 10 bytes after the flags.
                            int skip = 2 + ((flags & ARG_1_AND_2_ARE_WORDS) != 0 ? 4 : 2);
                            if ((flags & WE_HAVE_A_SCALE) != 0)
                            {
                                skip += 2;
                            }
                            else if ((flags & WE_HAVE_AN_X_AND_Y_SCALE) != 0)
                            {
                                skip += 4;
                            }
                            else if ((flags & WE_HAVE_A_TWO_BY_TWO) != 0)
                            {
                                skip += 8;
                            }
                            compositeStream.Skip(skip);
                        }
                        while ((flags & MORE_COMPONENTS) != 0);
                        glyfOut.Bytes(data, start, compositeStream.pos - start);
                        if (instructions)
                        {
                            // A composite's instruction length is in the glyph stream, present
                            // only when some component sets WE_HAVE_INSTRUCTIONS.
                            int instructionLength = glyphStream.UInt255();
                            glyfOut.U16(instructionLength);
                            glyfOut.Bytes(data, instructionStream.pos, instructionLength);
                            instructionStream.Skip(instructionLength);
                        }
                    }
                    else
                    {
                        int[] endPoints = new int[nContours];
                        int points = 0;
                        for (int c = 0; c < nContours; c++)
                        {
                            points += nPointsStream.UInt255();
                            // Contours of 4 and 3 points give end points 3 and 6.
                            endPoints[c] = points - 1;
                        }
                        int[] xs = new int[points];
                        int[] ys = new int[points];
                        bool[] onCurve = new bool[points];
                        DecodeTriplets(flagStream, glyphStream, points, xs, ys, onCurve);
                        // This must follow the triplets, which come first in the glyph stream for
                        // this glyph.
                        int instructionLength = glyphStream.UInt255();
                        int xMin, yMin, xMax, yMax;
                        if (hasBbox)
                        {
                            xMin = (short)bboxStream.U16();
                            yMin = (short)bboxStream.U16();
                            xMax = (short)bboxStream.U16();
                            yMax = (short)bboxStream.U16();
                        }
                        else
                        {
                            xMin = xMax = points > 0 ? xs[0] : 0;
                            yMin = yMax = points > 0 ? ys[0] : 0;
                            for (int p = 1; p < points; p++)
                            {
                                xMin = JMath.Min(xMin, xs[p]);
                                xMax = JMath.Max(xMax, xs[p]);
                                yMin = JMath.Min(yMin, ys[p]);
                                yMax = JMath.Max(yMax, ys[p]);
                            }
                        }
                        // Kept for the hmtx rebuild, where a dropped bearing equals xMin.
                        xMins[g] = (short)xMin;
                        bool overlap = overlapBitmap >= 0 && (data[overlapBitmap + (g >> 3)] & (0x80 >> (g & 7))) != 0;
                        glyfOut.U16(nContours);
                        glyfOut.U16(xMin);
                        glyfOut.U16(yMin);
                        glyfOut.U16(xMax);
                        glyfOut.U16(yMax);
                        foreach (int e in endPoints)
                        {
                            glyfOut.U16(e);
                        }
                        glyfOut.U16(instructionLength);
                        glyfOut.Bytes(data, instructionStream.pos, instructionLength);
                        instructionStream.Skip(instructionLength);
                        WriteOutline(glyfOut, xs, ys, onCurve, overlap);
                    }
                    // Padding keeps every offset even, which the halved offsets of short loca rely
                    // on.
                    glyfOut.Align4();
                }
                offsets[numGlyphs] = glyfOut.Size();
                glyf = glyfOut.ToArray();

                Writer locaOut = new Writer((numGlyphs + 1) * (indexFormat == 0 ? 2 : 4));
                foreach (int o in offsets)
                {
                    if (indexFormat == 0)
                    {
                        // Short loca stores half the byte offset: 1000 is written as 500.
                        locaOut.U16(o >> 1);
                    }
                    else
                    {
                        locaOut.U32(o);
                    }
                }
                loca = locaOut.ToArray();
            }

            /// <summary>Reads the points of a simple glyph: one flag byte each and its coordinate triplet.</summary>
            private static void DecodeTriplets(Reader flagStream, Reader glyphStream, int points, int[] xs, int[] ys, bool[] onCurve)
            {
                int x = 0;
                int y = 0;
                for (int i = 0; i < points; i++)
                {
                    int flag = flagStream.U8();
                    // A set top bit marks an off-curve point; the low seven bits pick one of the
                    // encodings below.
                    onCurve[i] = (flag >> 7) == 0;
                    flag &= 0x7F;
                    int dx;
                    int dy;
                    if (flag < 10)
                    {
                        dx = 0;
                        // Bit 0 of the flag gives the sign of x, bit 1 that of y. Flag 3 with byte
                        // 5 gives dy = 256 + 5 = +261.
                        dy = WithSign(flag, ((flag & 14) << 7) + glyphStream.U8());
                    }
                    else if (flag < 20)
                    {
                        dx = WithSign(flag, (((flag - 10) & 14) << 7) + glyphStream.U8());
                        dy = 0;
                    }
                    else if (flag < 84)
                    {
                        int b0 = flag - 20;
                        int b1 = glyphStream.U8();
                        // Each nibble of the one byte adds 1 to a base from the flag: flag 20 with
                        // byte 0x23 gives dx = -3 and dy = -4.
                        dx = WithSign(flag, 1 + (b0 & 0x30) + (b1 >> 4));
                        dy = WithSign(flag >> 1, 1 + ((b0 & 0x0C) << 2) + (b1 & 0x0F));
                    }
                    else if (flag < 120)
                    {
                        // One byte per axis, with the high bits taken from the flag: values from 1
                        // to 768.
                        int b0 = flag - 84;
                        dx = WithSign(flag, 1 + ((b0 / 12) << 8) + glyphStream.U8());
                        dy = WithSign(flag >> 1, 1 + (((b0 % 12) >> 2) << 8) + glyphStream.U8());
                    }
                    else if (flag < 124)
                    {
                        // Three bytes hold two 12-bit values.
                        int b1 = glyphStream.U8();
                        int b2 = glyphStream.U8();
                        dx = WithSign(flag, (b1 << 4) + (b2 >> 4));
                        dy = WithSign(flag >> 1, ((b2 & 0x0F) << 8) + glyphStream.U8());
                    }
                    else
                    {
                        dx = WithSign(flag, glyphStream.U16());
                        dy = WithSign(flag >> 1, glyphStream.U16());
                    }
                    // Deltas accumulate from the previous point, starting at 0 for each glyph.
                    x += dx;
                    y += dy;
                    xs[i] = x;
                    ys[i] = y;
                }
            }

            private static int WithSign(int flag, int value)
            {
                return (flag & 1) != 0 ? value : -value;
            }

            /// <summary>Writes the flags and the x and y deltas of a simple glyph in TrueType form.</summary>
            private static void WriteOutline(Writer w, int[] xs, int[] ys, bool[] onCurve, bool overlap)
            {
                int points = xs.Length;
                int[] flags = new int[points];
                int lastX = 0;
                int lastY = 0;
                for (int i = 0; i < points; i++)
                {
                    int flag = onCurve[i] ? ON_CURVE : 0;
                    // OVERLAP_SIMPLE is read from the first flag only.
                    if (i == 0 && overlap)
                    {
                        flag |= OVERLAP_SIMPLE;
                    }
                    int dx = xs[i] - lastX;
                    int dy = ys[i] - lastY;
                    // A zero delta stores nothing; one up to 255 in size is one byte, its sign in
                    // the flag; anything larger is a signed 16-bit value.
                    if (dx == 0)
                    {
                        flag |= X_SAME_OR_POSITIVE;
                    }
                    else if (dx > -256 && dx < 256)
                    {
                        flag |= X_SHORT | (dx > 0 ? X_SAME_OR_POSITIVE : 0);
                    }
                    if (dy == 0)
                    {
                        flag |= Y_SAME_OR_POSITIVE;
                    }
                    else if (dy > -256 && dy < 256)
                    {
                        flag |= Y_SHORT | (dy > 0 ? Y_SAME_OR_POSITIVE : 0);
                    }
                    flags[i] = flag;
                    lastX = xs[i];
                    lastY = ys[i];
                }
                // Flags are written one per point, without repeat compression.
                foreach (int flag in flags)
                {
                    w.U8(flag);
                }
                lastX = 0;
                for (int i = 0; i < points; i++)
                {
                    int dx = xs[i] - lastX;
                    if ((flags[i] & X_SHORT) != 0)
                    {
                        w.U8(JMath.Abs(dx));
                    }
                    else if (dx != 0)
                    {
                        // U16 keeps the low 16 bits, giving the two's complement of a negative
                        // delta.
                        w.U16(dx);
                    }
                    lastX = xs[i];
                }
                lastY = 0;
                for (int i = 0; i < points; i++)
                {
                    int dy = ys[i] - lastY;
                    if ((flags[i] & Y_SHORT) != 0)
                    {
                        w.U8(JMath.Abs(dy));
                    }
                    else if (dy != 0)
                    {
                        w.U16(dy);
                    }
                    lastY = ys[i];
                }
            }
        }

        /// <summary>Big-endian reads from a byte array.</summary>
        private sealed class Reader
        {
            private readonly sbyte[] data;
            internal int pos;

            internal Reader(sbyte[] data, int pos)
            {
                this.data = data;
                this.pos = pos;
            }

            internal void Skip(int n)
            {
                pos += n;
            }

            internal int U8()
            {
                // A read past the end throws IndexOutOfRangeException, which Convert reports as a
                // truncated font.
                return data[pos++] & 0xFF;
            }

            internal int U16()
            {
                return U8() << 8 | U8();
            }

            internal int U32()
            {
                // Values of 2^31 and above come back negative.
                return U16() << 16 | U16();
            }

            /// <summary>UIntBase128: up to five bytes of seven bits, high bit set on all but the last.</summary>
            internal int Base128()
            {
                long value = 0;
                for (int i = 0; i < 5; i++)
                {
                    int b = U8();
                    // A leading 0x80 would be a leading zero, which is not allowed; 0x81 0x00
                    // reads as 128.
                    if (i == 0 && b == 0x80)
                    {
                        throw new InvalidWoff2Exception("Bad WOFF2 number");
                    }
                    value = value << 7 | (long)(b & 0x7F);
                    if (value > int.MaxValue)
                    {
                        throw new InvalidWoff2Exception("Bad WOFF2 number");
                    }
                    if ((b & 0x80) == 0)
                    {
                        return (int)value;
                    }
                }
                throw new InvalidWoff2Exception("Bad WOFF2 number");
            }

            /// <summary>255UInt16: one byte below 253, else a code byte and one or two more bytes.</summary>
            internal int UInt255()
            {
                int code = U8();
                // Code 255 covers 253 to 508 and code 254 covers 506 to 761, so 255 with 5 gives
                // 258.
                switch (code)
                {
                    case 253:
                        return U16();
                    case 254:
                        return 253 * 2 + U8();
                    case 255:
                        return 253 + U8();
                    default:
                        return code;
                }
            }
        }

        /// <summary>Big-endian writes to a growing byte array.</summary>
        private sealed class Writer
        {
            private readonly MemoryStream buffer;

            internal Writer(int capacity)
            {
                buffer = new MemoryStream(JMath.Max(capacity, 16));
            }

            internal int Size()
            {
                return (int)buffer.Length;
            }

            internal void U8(int value)
            {
                // The cast keeps the low 8 bits, so callers pass shifted ints without masking.
                buffer.WriteByte((byte)value);
            }

            internal void U16(int value)
            {
                U8(value >> 8);
                U8(value);
            }

            internal void U32(int value)
            {
                U16(value >> 16);
                U16(value);
            }

            internal void Bytes(sbyte[] data, int offset, int length)
            {
                buffer.Write((byte[])(object)data, offset, length);
            }

            internal void Align4()
            {
                while (buffer.Length % 4 != 0)
                {
                    buffer.WriteByte(0);
                }
            }

            internal sbyte[] ToArray()
            {
                return (sbyte[])(object)buffer.ToArray();
            }

            internal static void PutU32(sbyte[] b, int at, int value)
            {
                b[at] = (sbyte)(value >> 24);
                b[at + 1] = (sbyte)(value >> 16);
                b[at + 2] = (sbyte)(value >> 8);
                b[at + 3] = (sbyte)value;
            }
        }
    }
}
