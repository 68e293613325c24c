using RallaLix.Engine.Util;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Fonts
{
    /// <summary>
    /// Writes a subset of a TrueType font (glyf outlines) for embedding: only the glyphs used, and
    /// the glyphs their composites are built from, keep their outlines. By default every glyph keeps
    /// its id and unused glyphs are left empty; with SetRenumber(true) the kept glyphs are numbered
    /// anew from 0 and GetNewGlyphIds gives the new id of each old one.
    /// </summary>
    public class TrueTypeWriter
    {
        /// <summary>The tables an embedded TrueType font needs (cmap only on request).</summary>
        private static readonly string[] TABLES = { "cmap", "cvt ", "fpgm", "glyf", "head", "hhea", "hmtx", "loca", "maxp", "prep" };

        // composite glyph flags
        private const int ARG_1_AND_2_ARE_WORDS = 1;
        private const int WE_HAVE_A_SCALE = 8;
        private const int MORE_COMPONENTS = 32;
        private const int WE_HAVE_AN_X_AND_Y_SCALE = 64;
        private const int WE_HAVE_A_TWO_BY_TWO = 128;

        private readonly string path;

        private readonly BytesReader rf;

        private readonly HashMap<int?, GlyphItem> glyphsUsed;

        private readonly int directoryOffset;

        private readonly bool includeCmap;

        private bool renumber;

        /// <summary>Per table tag: checksum, offset and length.</summary>
        private readonly HashMap<string, int[]> tableDirectory = new HashMap<string, int[]>();

        private int[] locaTable;

        private int[] newGlyphIds;

        /// <param name="path">the font's location, for messages</param>
        /// <param name="rf">the font file (or collection)</param>
        /// <param name="glyphsUsed">the used glyphs, keyed by glyph id</param>
        /// <param name="directoryOffset">where the table directory of the face starts</param>
        /// <param name="includeCmap">whether to keep the cmap table (not when renumbering)</param>
        public TrueTypeWriter(string path, BytesReader rf, HashMap<int?, GlyphItem> glyphsUsed, int directoryOffset, bool includeCmap)
        {
            this.path = path;
            this.rf = rf;
            this.glyphsUsed = glyphsUsed;
            this.directoryOffset = directoryOffset;
            this.includeCmap = includeCmap;
        }

        public virtual void SetRenumber(bool renumber)
        {
            this.renumber = renumber;
        }

        /// <returns>after Process with renumbering, the new glyph id for each old one (0 for glyphs left out)</returns>
        public virtual int[] GetNewGlyphIds()
        {
            return newGlyphIds;
        }

        /// <returns>the subset font</returns>
        /// <exception cref="System.IO.IOException">if the font has no glyf outlines or is damaged</exception>
        public virtual sbyte[] Process()
        {
            ReadDirectory();
            ReadLoca();
            TreeSet<int?> glyphs = CollectGlyphs();
            // The loca table has one entry per glyph plus a closing one.
            int numGlyphs = locaTable.Length - 1;
            int[] order;
            if (renumber)
            {
                order = new int[glyphs.Size()];
                // glyphs always holds 0, so Last() is defined. For example, kept glyphs {0, 3, 7}
                // give order {0, 3, 7} and newGlyphIds[3] = 1, [7] = 2; other slots stay 0.
                newGlyphIds = new int[glyphs.Last().Value + 1];
                int n = 0;
                foreach (int? g in glyphs)
                {
                    newGlyphIds[g.Value] = n;
                    order[n++] = g.Value;
                }
            }
            else
            {
                order = new int[numGlyphs];
                for (int g = 0; g < numGlyphs; g++)
                {
                    // -1 marks a dropped glyph. It keeps its slot but gets zero length, so glyph
                    // ids are unchanged.
                    order[g] = glyphs.Contains(g) ? g : -1;
                }
            }

            // glyf and loca (long offsets)
            ByteArrayOutputStream glyf = new ByteArrayOutputStream();
            // order.Length + 1 entries are needed, because the last entry marks the end of glyf.
            sbyte[] loca = new sbyte[(order.Length + 1) * 4];
            int glyfStart = tableDirectory.Get("glyf")[1];
            for (int i = 0; i < order.Length; i++)
            {
                // The offset is written before any skip, so a dropped or empty glyph ends where
                // the next one starts, giving it zero length.
                PutInt(loca, i * 4, glyf.Size());
                if (order[i] < 0)
                {
                    continue;
                }
                int start = locaTable[order[i]];
                int length = locaTable[order[i] + 1] - start;
                if (length <= 0)
                {
                    continue;
                }
                sbyte[] glyph = new sbyte[length];
                rf.Seek(glyfStart + start);
                rf.ReadFully(glyph);
                if (renumber)
                {
                    RenumberComponents(glyph);
                }
                glyf.Write(glyph, 0, length);
                // Each glyph is padded to a multiple of 4 bytes, so every loca offset stays
                // 4-aligned.
                while (glyf.Size() % 4 != 0)
                {
                    glyf.Write(0);
                }
            }
            PutInt(loca, order.Length * 4, glyf.Size());

            TreeMap<string, sbyte[]> tables = new TreeMap<string, sbyte[]>();
            foreach (string tag in TABLES)
            {
                // When renumbering, cmap is dropped, because its mappings would point at the old
                // ids.
                if (JString.Equals("cmap", tag) && (!includeCmap || renumber))
                {
                    continue;
                }
                if (JString.Equals("glyf", tag))
                {
                    tables.Put(tag, glyf.ToByteArray());
                }
                else if (JString.Equals("loca", tag))
                {
                    tables.Put(tag, loca);
                }
                else if (tableDirectory.ContainsKey(tag))
                {
                    tables.Put(tag, ReadTable(tag));
                }
            }
            sbyte[] head = tables.Get("head");
            if (head == null || tables.Get("hhea") == null || tables.Get("hmtx") == null || tables.Get("maxp") == null)
            {
                throw new System.IO.IOException("Table missing in " + path);
            }
            // checkSumAdjustment must be 0 while checksums are taken; Assemble sets it last.
            PutInt(head, 8, 0);
            // indexToLocFormat: long offsets
            PutShort(head, 50, 1);
            if (renumber)
            {
                tables.Put("hmtx", RenumberMetrics(tables.Get("hhea"), tables.Get("hmtx"), order));
                // Offset 34 of hhea is numberOfHMetrics and offset 4 of maxp is numGlyphs; every
                // kept glyph now has a full metric.
                PutShort(tables.Get("hhea"), 34, order.Length);
                PutShort(tables.Get("maxp"), 4, order.Length);
            }
            return Assemble(tables);
        }

        private void ReadDirectory()
        {
            // This skips the sfnt version, and then searchRange, entrySelector and rangeShift.
            rf.Seek(directoryOffset + 4);
            int numTables = rf.ReadUnsignedShort();
            rf.SkipBytes(6);
            for (int k = 0; k < numTables; k++)
            {
                string tag = ReadTag(rf);
                int checksum = rf.ReadInt();
                int offset = rf.ReadInt();
                int length = rf.ReadInt();
                tableDirectory.Put(tag, new int[] { checksum, offset, length });
            }
            if (!tableDirectory.ContainsKey("glyf") || !tableDirectory.ContainsKey("loca") || !tableDirectory.ContainsKey("head"))
            {
                throw new System.IO.IOException("Table glyf, loca or head missing in " + path);
            }
        }

        private void ReadLoca()
        {
            int[] head = tableDirectory.Get("head");
            rf.Seek(head[1] + 50);
            // indexToLocFormat 0 means 16-bit offsets, stored halved; hence the * 2 below.
            bool shortOffsets = rf.ReadUnsignedShort() == 0;
            int[] loca = tableDirectory.Get("loca");
            int entries = shortOffsets ? loca[2] / 2 : loca[2] / 4;
            locaTable = new int[entries];
            rf.Seek(loca[1]);
            for (int i = 0; i < entries; i++)
            {
                locaTable[i] = shortOffsets ? rf.ReadUnsignedShort() * 2 : rf.ReadInt();
            }
            // At least two entries are needed to bound even one glyph.
            if (entries < 2)
            {
                throw new System.IO.IOException("Empty loca table in " + path);
            }
        }

        /// <summary>The used glyphs, .notdef, and the components of composites, recursively.</summary>
        private TreeSet<int?> CollectGlyphs()
        {
            int numGlyphs = locaTable.Length - 1;
            TreeSet<int?> glyphs = new TreeSet<int?>();
            // .notdef is always kept.
            glyphs.Add(0);
            ArrayList<int?> pending = new ArrayList<int?>();
            foreach (int? g in glyphsUsed.KeySet())
            {
                // Add returns false for a glyph already present, so each glyph is queued once; ids
                // outside the font are dropped.
                if (g.HasValue && g.Value >= 0 && g.Value < numGlyphs && glyphs.Add(g))
                {
                    pending.Add(g);
                }
            }
            int glyfStart = tableDirectory.Get("glyf")[1];
            while (!pending.IsEmpty())
            {
                int glyph = pending.Remove(pending.Size() - 1).Value;
                int start = locaTable[glyph];
                // Equal consecutive offsets mean an empty glyph, which has no components.
                if (locaTable[glyph + 1] == start)
                {
                    continue;
                }
                rf.Seek(glyfStart + start);
                // A negative numberOfContours marks a composite glyph.
                if (rf.ReadShort() >= 0)
                {
                    continue;
                }
                // This skips xMin, yMin, xMax and yMax.
                rf.SkipBytes(8);
                while (true)
                {
                    int flags = rf.ReadUnsignedShort();
                    int component = rf.ReadUnsignedShort();
                    if (component < numGlyphs && glyphs.Add(component))
                    {
                        pending.Add(component);
                    }
                    if ((flags & MORE_COMPONENTS) == 0)
                    {
                        break;
                    }
                    // This skips the arguments and transform to reach the next component's flags.
                    rf.SkipBytes(ComponentArgumentSize(flags));
                }
            }
            return glyphs;
        }

        private static int ComponentArgumentSize(int flags)
        {
            // Arguments take two words or two bytes, a scale takes one F2Dot14, an x and y scale
            // takes two, and a 2x2 transform takes four. For example, flags 1 | 8 give 4 + 2 = 6
            // bytes.
            int skip = (flags & ARG_1_AND_2_ARE_WORDS) != 0 ? 4 : 2;
            if ((flags & WE_HAVE_A_SCALE) != 0)
            {
                skip += 2;
            }
            else if ((flags & WE_HAVE_AN_X_AND_Y_SCALE) != 0)
            {
                skip += 4;
            }
            if ((flags & WE_HAVE_A_TWO_BY_TWO) != 0)
            {
                skip += 8;
            }
            return skip;
        }

        /// <summary>Gives the components of a composite glyph their new ids.</summary>
        private void RenumberComponents(sbyte[] glyph)
        {
            // Simple glyphs, and glyphs too short for a header, are left unchanged.
            if (glyph.Length < 10 || (short)GetShort(glyph, 0) >= 0)
            {
                return;
            }
            int pos = 10;
            while (pos + 4 <= glyph.Length)
            {
                int flags = GetShort(glyph, pos);
                int component = GetShort(glyph, pos + 2);
                // Components past the map become 0 (.notdef).
                PutShort(glyph, pos + 2, component < newGlyphIds.Length ? newGlyphIds[component] : 0);
                if ((flags & MORE_COMPONENTS) == 0)
                {
                    break;
                }
                pos += 4 + ComponentArgumentSize(flags);
            }
        }

        /// <summary>One full horizontal metric (advance, left side bearing) per kept glyph.</summary>
        private static sbyte[] RenumberMetrics(sbyte[] hhea, sbyte[] hmtx, int[] order)
        {
            // Glyphs past numberOfHMetrics share the last advance and take their left side bearing
            // from the trailing array. GetShort is unsigned, but PutShort writes the same 16 bits,
            // so a negative bearing survives.
            int numberOfHMetrics = GetShort(hhea, 34);
            sbyte[] metrics = new sbyte[order.Length * 4];
            for (int i = 0; i < order.Length; i++)
            {
                int g = order[i];
                int advance;
                int lsb;
                if (g < numberOfHMetrics)
                {
                    advance = GetShort(hmtx, g * 4);
                    lsb = GetShort(hmtx, g * 4 + 2);
                }
                else
                {
                    advance = GetShort(hmtx, (numberOfHMetrics - 1) * 4);
                    // For example, with numberOfHMetrics 100 and g 105, the advance comes from
                    // byte 396 and the bearing from 400 + 5 * 2 = 410.
                    int at = numberOfHMetrics * 4 + (g - numberOfHMetrics) * 2;
                    // A bearing beyond the end of the table is taken as 0.
                    lsb = at + 2 <= hmtx.Length ? GetShort(hmtx, at) : 0;
                }
                PutShort(metrics, i * 4, advance);
                PutShort(metrics, i * 4 + 2, lsb);
            }
            return metrics;
        }

        /// <summary>Reads a four-letter table tag.</summary>
        internal static string ReadTag(BytesReader data)
        {
            char[] tag = new char[4];
            for (int i = 0; i < 4; i++)
            {
                // Each byte becomes one char.
                tag[i] = (char)data.ReadUnsignedByte();
            }
            return new string(tag);
        }

        private sbyte[] ReadTable(string tag)
        {
            int[] entry = tableDirectory.Get(tag);
            sbyte[] table = new sbyte[entry[2]];
            rf.Seek(entry[1]);
            rf.ReadFully(table);
            return table;
        }

        /// <summary>Writes the font file: header, table records in tag order, 4-aligned tables.</summary>
        private static sbyte[] Assemble(TreeMap<string, sbyte[]> tables)
        {
            int numTables = tables.Size();
            int entrySelector = 0;
            // entrySelector is floor(log2(numTables)). For example, 9 tables give entrySelector 3,
            // searchRange 128 and rangeShift 144 - 128 = 16.
            while ((1 << (entrySelector + 1)) <= numTables)
            {
                entrySelector++;
            }
            int searchRange = (1 << entrySelector) * 16;
            int size = 12 + 16 * numTables;
            foreach (Map.Entry<string, sbyte[]> entry in tables.EntrySet())
            {
                // Each table is padded to 4 bytes; the records keep the unpadded length.
                size += (entry.GetValue().Length + 3) & ~3;
            }
            sbyte[] font = new sbyte[size];
            PutInt(font, 0, 0x00010000);
            PutShort(font, 4, numTables);
            PutShort(font, 6, searchRange);
            PutShort(font, 8, entrySelector);
            PutShort(font, 10, numTables * 16 - searchRange);
            int record = 12;
            int offset = 12 + 16 * numTables;
            int headOffset = -1;
            foreach (Map.Entry<string, sbyte[]> entry in tables.EntrySet())
            {
                sbyte[] table = entry.GetValue();
                string tag = entry.GetKey();
                for (int i = 0; i < 4; i++)
                {
                    font[record + i] = (sbyte)JString.CharAt(tag, i);
                }
                // The head checksum here is taken while checkSumAdjustment is still 0.
                PutInt(font, record + 4, Checksum(table, 0, table.Length));
                PutInt(font, record + 8, offset);
                PutInt(font, record + 12, table.Length);
                JSystem.Arraycopy(table, 0, font, offset, table.Length);
                if (JString.Equals("head", tag))
                {
                    headOffset = offset;
                }
                record += 16;
                offset += (table.Length + 3) & ~3;
            }
            // The adjustment is set so that the whole font sums to 0xB1B0AFBA. It goes in last,
            // because it depends on every other byte.
            PutInt(font, headOffset + 8, unchecked((int)0xB1B0AFBA) - Checksum(font, 0, font.Length));
            return font;
        }

        private static int Checksum(sbyte[] b, int start, int length)
        {
            int sum = 0;
            for (int i = 0; i < length; i++)
            {
                // This sums big-endian 32-bit words with wraparound; trailing bytes count as if
                // zero-padded.
                sum += (b[start + i] & 0xFF) << (24 - 8 * (i & 3));
            }
            return sum;
        }

        private static int GetShort(sbyte[] b, int at)
        {
            // The value is unsigned, so callers cast to short where the sign matters.
            return (b[at] & 0xFF) << 8 | (b[at + 1] & 0xFF);
        }

        private static void PutShort(sbyte[] b, int at, int value)
        {
            b[at] = (sbyte)(value >> 8);
            b[at + 1] = (sbyte)value;
        }

        private static void PutInt(sbyte[] b, int at, int value)
        {
            b[at] = (sbyte)(value >> 24);
            b[at + 1] = (sbyte)(value >> 16);
            b[at + 2] = (sbyte)(value >> 8);
            b[at + 3] = (sbyte)value;
        }
    }
}
