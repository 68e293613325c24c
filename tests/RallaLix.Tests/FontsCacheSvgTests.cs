/*
 * Builds tiny fonts, images and font-table fragments byte by byte and checks what the engine's
 * font subsetting, WOFF2 conversion, kerning readers, image header parsers, SVG number parser,
 * cache and DOM code make of them. A nested big-endian writer produces each input. Two readers
 * pull 16- and 32-bit fields back out of the results, and TableOffset finds a table in an sfnt
 * directory so output can be checked field by field. TinyFont is shared by the subsetting and
 * WOFF2 tests. Every other test builds its own objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using RallaLix.Engine.Cache.Img;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Fonts.Kerning;
using RallaLix.Engine.Svg.Parser;
using RallaLix.Engine.Util;
using Xunit;

namespace RallaLix.Tests
{
    public class FontsCacheSvgTests
    {
        /// <summary>
        /// Big-endian byte builder; each method returns this, so chained calls write bytes in call
        /// order.
        /// </summary>
        private sealed class Bytes
        {
            public readonly List<byte> b = new List<byte>();
            /// <summary>
            /// Keeps only the low 16 bits, so a negative value such as -50 is written in its
            /// two's-complement form.
            /// </summary>
            public Bytes U16(int v) { b.Add((byte)(v >> 8)); b.Add((byte)v); return this; }
            public Bytes U32(int v) { U16(v >> 16); return U16(v); }
            /// <summary>
            /// One byte per char, so only characters below 256 keep their value; meant for ASCII
            /// tags.
            /// </summary>
            public Bytes Tag(string s) { foreach (char c in s) b.Add((byte)c); return this; }
            public Bytes Raw(byte[] r) { b.AddRange(r); return this; }
            /// <summary>
            /// Reinterprets the bytes as the sbyte[] the engine's readers take, a cast the CLR
            /// allows through object.
            /// </summary>
            public sbyte[] S() => (sbyte[])(object)b.ToArray();
        }

        /// <summary>
        /// Masking with 0xFF undoes sbyte sign extension, e.g. a stored 0xC8 read as -56 becomes
        /// 200.
        /// </summary>
        private static int U16(sbyte[] f, int at) => (f[at] & 0xFF) << 8 | (f[at + 1] & 0xFF);
        private static int U32(sbyte[] f, int at) => U16(f, at) << 16 | U16(f, at + 2);

        /// <summary>
        /// Walks the sfnt table directory: numTables sits at byte 4, and 16-byte records start at
        /// byte 12 holding tag, checksum, offset and length. Returns the offset field of the first
        /// record whose tag matches, or -1.
        /// </summary>
        private static int TableOffset(sbyte[] font, string tag)
        {
            for (int i = 0; i < U16(font, 4); i++)
            {
                int r = 12 + 16 * i;
                if ((char)font[r] == tag[0] && (char)font[r + 1] == tag[1] && (char)font[r + 2] == tag[2] && (char)font[r + 3] == tag[3])
                    return U32(font, r + 8);
            }
            return -1;
        }

        /// <summary>A font of four glyphs: empty .notdef, two one-point outlines and a composite of glyph 1.</summary>
        private static sbyte[] TinyFont()
        {
            // Simple glyph: one contour, bbox 0,0,10,10, end point 0, no instructions, one flag
            // byte 1 (on-curve, 16-bit coordinates), x 5, y 5 and a pad byte, 20 bytes in all.
            byte[] simple = new Bytes().U16(1).U16(0).U16(0).U16(10).U16(10).U16(0).U16(0).Raw(new byte[] { 1 }).U16(5).U16(5).Raw(new byte[] { 0 }).b.ToArray();
            // Composite: -1 contours, same bbox, flags 1 (arguments are words), component glyph 1,
            // offsets 3 and 4, two pad bytes; also 20 bytes.
            byte[] composite = new Bytes().U16(-1 & 0xFFFF).U16(0).U16(0).U16(10).U16(10).U16(1).U16(1).U16(3).U16(4).Raw(new byte[2]).b.ToArray();
            var glyf = new Bytes().Raw(simple).Raw(simple).Raw(composite);
            // Short loca stores offsets halved: 0,0,10,20,30 mean bytes 0,0,20,40,60, so glyph 0
            // is empty and glyphs 1 to 3 take 20 bytes each.
            var loca = new Bytes().U16(0).U16(0).U16(10).U16(20).U16(30);
            // head is all zero up to indexToLocFormat at byte 50, set to 0 to select the short
            // loca.
            var head = new Bytes().Raw(new byte[50]).U16(0).U16(0);
            // hhea's numberOfHMetrics at byte 34 is 4, one full metric record per glyph.
            var hhea = new Bytes().Raw(new byte[34]).U16(4);
            // Advances 100 to 400 tell the glyphs apart after renumbering; the second value of
            // each pair is the left side bearing.
            var hmtx = new Bytes().U16(100).U16(0).U16(200).U16(1).U16(300).U16(2).U16(400).U16(3);
            // maxp version 0.5 holds only numGlyphs, here 4.
            var maxp = new Bytes().U32(0x5000).U16(4);
            // Ordinal sorting keeps the directory tags in byte order, the order sfnt readers
            // expect.
            var tables = new SortedDictionary<string, byte[]>(StringComparer.Ordinal)
            {
                ["glyf"] = glyf.b.ToArray(), ["head"] = head.b.ToArray(), ["hhea"] = hhea.b.ToArray(),
                ["hmtx"] = hmtx.b.ToArray(), ["loca"] = loca.b.ToArray(), ["maxp"] = maxp.b.ToArray()
            };
            // Header for 6 tables: searchRange 64 = 16 × 4, entrySelector 2 = log2 4, rangeShift
            // 32 = 6 × 16 − 64.
            var font = new Bytes().U32(0x10000).U16(tables.Count).U16(64).U16(2).U16(32);
            // Table data starts after the 12-byte header and one 16-byte record per table.
            int offset = 12 + 16 * tables.Count;
            foreach (var t in tables)
            {
                // Checksums are written as zero; each offset is rounded up to 4 bytes, e.g. head's
                // 54 bytes take 56.
                font.Tag(t.Key).U32(0).U32(offset).U32(t.Value.Length);
                offset += (t.Value.Length + 3) & ~3;
            }
            foreach (var t in tables)
            {
                // Pads each table with zeros to the same 4-byte boundary the offsets assumed.
                font.Raw(t.Value).Raw(new byte[((t.Value.Length + 3) & ~3) - t.Value.Length]);
            }
            return font.S();
        }

        [Fact]
        public void RenumberedSubsetKeepsCompositeComponentsAndRewritesTheirIds()
        {
            // Only glyph 3, the composite, is requested.
            var used = new RallaLix.Java.Util.HashMap<int?, GlyphItem>();
            used.Put(3, new GlyphItem());
            var writer = new TrueTypeWriter("tiny", new BytesReader(TinyFont()), used, 0, false);
            writer.SetRenumber(true);
            sbyte[] subset = writer.Process();

            // Old glyph 0 keeps 0; glyph 1 is pulled in as the composite's component and keeps 1;
            // glyph 2 is dropped (0); glyph 3 becomes 2.
            Assert.Equal(new[] { 0, 1, 0, 2 }, writer.GetNewGlyphIds());
            // numGlyphs at maxp offset 4 counts the three kept glyphs.
            Assert.Equal(3, U16(subset, TableOffset(subset, "maxp") + 4));
            int loca = TableOffset(subset, "loca");
            // Reads loca as 4-byte entries, so entry 2 is the offset of new glyph 2 inside glyf.
            int composite = TableOffset(subset, "glyf") + U32(subset, loca + 8);
            // 0xFFFF (-1 contours) shows the composite itself was copied; its component index
            // follows the 10-byte header and the 2-byte flags.
            Assert.Equal(0xFFFF, U16(subset, composite));
            Assert.Equal(1, U16(subset, composite + 12)); // the component, glyph 1, keeps id 1
            Assert.Equal(400, U16(subset, TableOffset(subset, "hmtx") + 8)); // advance of old glyph 3
        }

        [Fact]
        public void WoffTwoWithNullTransformsGivesBackTheTables()
        {
            sbyte[] font = TinyFont();
            // The same array seen as bytes, for ASCII decoding and for copying table data.
            byte[] f = (byte[])(object)font;
            int numTables = U16(font, 4);
            var dir = new Bytes();
            var data = new List<byte>();
            // Each directory entry is a flags byte, the tag and the length as a one-byte
            // UIntBase128, which is enough because every table here is under 128 bytes.
            for (int i = 0; i < numTables; i++)
            {
                int r = 12 + 16 * i;
                string tag = System.Text.Encoding.ASCII.GetString(f, r, 4);
                int off = U32(font, r + 8), len = U32(font, r + 12);
                // arbitrary tag (63); glyf and loca need transform 3 to stay untransformed
                dir.b.Add((byte)(63 | (tag == "glyf" || tag == "loca" ? 0xC0 : 0))); dir.Tag(tag); dir.b.Add((byte)len);
                // Tables go into the stream unchanged and in directory order; the whole stream is
                // then compressed as one Brotli block.
                for (int k = 0; k < len; k++) data.Add(f[off + k]);
            }
            var compressed = new MemoryStream();
            // leaveOpen true keeps compressed readable after disposing the BrotliStream, which
            // flushes the final block.
            using (var brotli = new BrotliStream(compressed, CompressionLevel.Optimal, true)) brotli.Write(data.ToArray());
            // WOFF2 header: signature, flavor, length, table count, reserved, sfnt size and
            // compressed size, then 24 zero bytes for the version, metadata and private-data
            // fields.
            var woff2 = new Bytes().Tag("wOF2").U32(0x10000).U32(0).U16(numTables).U16(0).U32(f.Length).U32((int)compressed.Length)
                .U32(0).U32(0).U32(0).U32(0).U32(0).U32(0).Raw(dir.b.ToArray()).Raw(compressed.ToArray());

            sbyte[] sfnt = FontConverter.Convert(woff2.S(), true);

            Assert.True(FontConverter.IsSfnt(sfnt));
            // numGlyphs 4 and advance 300 at hmtx+8 show that maxp and hmtx came back byte for
            // byte.
            Assert.Equal(4, U16(sfnt, TableOffset(sfnt, "maxp") + 4));
            Assert.Equal(300, U16(sfnt, TableOffset(sfnt, "hmtx") + 8));
        }

        [Fact]
        public void UnknownFontDataConvertsToNull()
        {
            // Sixty-four zero bytes match neither format, whichever value the second argument has.
            Assert.Null(FontConverter.Convert(new sbyte[64], false));
            Assert.Null(FontConverter.Convert(new sbyte[64], true));
        }

        [Fact]
        public void KerningComesFromKernAndGposPairs()
        {
            var kern = new KerningData(10);
            // kern version 0 with one subtable: version 0, length 26 (6-byte header, 8 bytes of
            // nPairs and search fields, two 6-byte pairs), coverage 1 for horizontal format 0,
            // search fields zeroed, then pairs (5,7,−50) and (5,8,20).
            kern.Read(null, new BytesReader(new Bytes().U16(0).U16(1).U16(0).U16(26).U16(1).U16(2).U16(0).U16(0).U16(0)
                .U16(5).U16(7).U16(-50 & 0xFFFF).U16(5).U16(8).U16(20).S()));
            Assert.Equal(2, kern.GetAllKerningPairs().Size());

            var gpos = new KerningData(10);
            // GPOS 1.0 with ScriptList at 10 (no scripts), FeatureList at 12 and LookupList at 26.
            // The inner offsets resolve as follows: feature 8 from 12 to 20, lookup 4 from 26 to
            // 30, subtable 8 to 38, coverage 12 to 50, pair set 18 to 56.
            gpos.ReadExt(null, new BytesReader(new Bytes().U32(0x10000).U16(10).U16(12).U16(26).U16(0)
                .U16(1).Tag("kern").U16(8).U16(0).U16(1).U16(0)          // feature list: 'kern' -> lookup 0
                .U16(1).U16(4).U16(2).U16(0).U16(1).U16(8)               // lookup 0: pair adjustment, one subtable
                .U16(1).U16(12).U16(4).U16(0).U16(1).U16(18)             // format 1, x advance only
                .U16(1).U16(1).U16(3)                                    // coverage: glyph 3
                .U16(2).U16(4).U16(-30 & 0xFFFF).U16(6).U16(-70 & 0xFFFF).S()));
            Assert.Equal(1, gpos.subtables.Size());
            Assert.Equal(-70, gpos.GetHorizontalKerningSubtable().pairs.GetKerning(3, 6));
            // Glyph 5 has no pair value record after glyph 3, so its kerning is 0.
            Assert.Equal(0, gpos.GetHorizontalKerningSubtable().pairs.GetKerning(3, 5));
        }

        [Fact]
        public void JpegHeaderGivesSizeComponentsAndOrientation()
        {
            // SOI; APP1 of length 34 (2 length bytes, Exif and two zeros, 8-byte TIFF header,
            // entry count, one 12-byte Orientation entry of SHORT value 6, next-IFD offset); SOF0
            // of length 17 with precision 8, height 30, width 40 and three components; then an SOS
            // marker.
            var jpeg = new Bytes().U16(0xFFD8)
                .U16(0xFFE1).U16(2 + 6 + 8 + 2 + 12 + 4).Tag("Exif").U16(0)
                .Tag("MM").U16(42).U32(8).U16(1).U16(0x112).U16(3).U32(1).U16(6).U16(0).U32(0)
                .U16(0xFFC0).U16(17).Raw(new byte[] { 8 }).U16(30).U16(40).Raw(new byte[] { 3, 1, 0x22, 0, 2, 0x11, 1, 3, 0x11, 1 })
                .U16(0xFFDA);
            var parser = new JpegParser(jpeg.S(), null);
            Assert.False(parser.failed);
            // SOF stores height before width, so 40 is the width.
            Assert.Equal(40, parser.scaledWidth);
            Assert.Equal(30, parser.scaledHeight);
            // Three components give DeviceRGB.
            Assert.Equal("DeviceRGB", parser.GetColorspaceName());
            Assert.Equal(5, parser.exifOrientation); // EXIF 6 is index 5
        }

        [Fact]
        public void PngWithGammaAndSrgbChunksGivesItsSize()
        {
            // Signature, then IHDR (3 × 2, bit depth 8, colour type 2), gAMA, sRGB and IEND. Each
            // chunk is length, type, data and a four-byte CRC field written as zero.
            var png = new Bytes().Raw(new byte[] { 0x89, 80, 78, 71, 13, 10, 26, 10 })
                .U32(13).Tag("IHDR").U32(3).U32(2).Raw(new byte[] { 8, 2, 0, 0, 0 }).U32(0)
                .U32(4).Tag("gAMA").U32(45455).U32(0)
                .U32(1).Tag("sRGB").Raw(new byte[] { 0 }).U32(0)
                .U32(0).Tag("IEND").U32(0);
            var parser = new PngParser(png.S(), "a.png", 0, null);
            Assert.Equal(3, parser.GetWidth());
            Assert.Equal(2, parser.GetHeight());
        }

        [Fact]
        public void TiffDirectoryGivesShortAndLongValues()
        {
            // Big-endian TIFF with its IFD at 8 and two entries. The 8-byte header, 2-byte count
            // and two 12-byte entries end at 34, where next-IFD 0 sits. StripOffsets' two LONGs
            // need 8 bytes, more than the 4-byte value field, so they are placed at 38.
            var tiff = new Bytes().Tag("MM").U16(42).U32(8).U16(2)
                .U16(256).U16(3).U32(1).U16(640).U16(0)       // ImageWidth SHORT inline
                .U16(273).U16(4).U32(2).U32(38)               // StripOffsets LONG x2 at 38
                .U32(0).U32(100).U32(200);
            var parser = new TiffParser(new RandomAccessArray(tiff.S()), 0);
            Assert.Equal(640L, parser.GetFieldAsLong(256));
            Assert.Equal(new long[] { 100, 200 }, TiffParser.GetArrayLongShort(parser, 273));
            // Tag 322 appears in no entry of the IFD.
            Assert.False(parser.IsTagPresent(322));
        }

        [Fact]
        public void SvgNumberListsSplitOnSignsAndSecondDecimalPoints()
        {
            // "10"; "-2.5" ends at the second '.', which starts ".5e1" = 5; "1e-1" keeps its minus
            // as the exponent sign = 0.1; the next '-' starts -3; "12px" drops its unit.
            Assert.Equal(new float[] { 10, -2.5f, 5, 0.1f, -3, 12 }, Numbers.ParseNumbers("10,-2.5.5e1 1e-1-3 12px").numberArray);
        }

        [Fact]
        public void DeepBooleanStackPopsBackToEmpty()
        {
            var stack = new BooleanSparseStack(4);
            // 130 pushes go far past the 4 given to the constructor, yet every pop must return
            // true and leave the stack empty.
            for (int i = 0; i < 130; i++) stack.Push(true);
            for (int i = 0; i < 130; i++) Assert.True(stack.Pop());
            Assert.True(stack.IsEmpty());
        }

        /// <summary>
        /// Entry that reports it never expires in the cache.
        /// </summary>
        private sealed class Pinned : Base
        {
            protected internal override bool ExpiresInCache() => false;
        }

        [Fact]
        public void ShrinkingCacheOfPinnedEntriesReturns()
        {
            var cache = new LRUMap(5);
            cache.Put("a", new Pinned());
            cache.Put("b", new Pinned());
            // Runs on another task with a 5-second wait, so a call that does not return fails
            // instead of blocking.
            Assert.True(System.Threading.Tasks.Task.Run(() => cache.SetMaximumSize(1)).Wait(5000));
            // Both pinned entries stay even though the maximum is now 1.
            Assert.Equal(2, cache.Size());
        }

        [Fact]
        public void IdlePlainAndBoldLinkedBothWaysCleanUpOnce()
        {
            // lastAccess is private; setting it to 0 makes both entries look long idle.
            var idle = typeof(CachedFontMetrics).GetField("lastAccess", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var plain = new CachedFontMetrics(0, null) { fontObj = new RallaLix.Engine.Cache.CachedItem(0, null) };
            // bold shares plain's font object and points back to plain, and plain points to bold,
            // so each reaches the other.
            var bold = new CachedFontMetrics(0, null) { fontObj = plain.fontObj, plain = plain };
            plain.bold = bold;
            idle.SetValue(plain, 0L);
            idle.SetValue(bold, 0L);
            // The first cleanup returns true and the second, on the linked bold entry, returns
            // false, so the shared pair is released once.
            Assert.True(plain.Cleanup());
            Assert.False(bold.Cleanup());
        }

        [Fact]
        public void TextSetOnRegisteredCustomTagIsKeptAsEscapedRawMarkup()
        {
            var doc = new RallaLix.Engine.Html.Engine.Dom.Document("");
            var names = new RallaLix.Java.Util.HashSet<string>();
            names.Add("x-a");
            // Registers "x-a" as a custom tag name through the document's user data.
            doc.SetUserData(RallaLix.Engine.Html.Engine.Dom.Document.CUSTOM_TAG_NAMES, names);
            var node = new RallaLix.Engine.Html.Engine.Dom.Element("x-a");
            doc.AppendChild(node);
            new RallaLix.Engine.Dom.Element(node).SetTextContent("a<b");
            // The text child holds the element's own markup, with '<' escaped as &lt;.
            Assert.Equal("<x-a>a&lt;b</x-a>", ((RallaLix.Engine.Html.Engine.Dom.TextNode)node.GetChild(0)).GetData());
        }
    }
}
