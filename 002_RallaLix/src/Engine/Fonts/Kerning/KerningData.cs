using RallaLix.Engine.Util;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Fonts.Kerning
{
    /// <summary>
    /// The kerning of a TrueType font, read from its 'kern' table (Read) or from the pair
    /// adjustment lookups of its 'kern' feature in GPOS (ReadExt).
    /// </summary>
    public class KerningData
    {
        /// <summary>The number of glyphs of the font.</summary>
        public int maxGlyphID;

        public ArrayList<KerningTable> subtables = new ArrayList<KerningTable>();

        public KerningData(int numGlyphs)
        {
            maxGlyphID = numGlyphs;
        }

        /// <summary>Reads the format 0 subtables of a 'kern' table (Microsoft version 0 or Apple version 1).</summary>
        public virtual void Read(TrueType ttf, BytesReader data)
        {
            int version = data.ReadUnsignedShort();
            long count;
            if (version == 0)
            {
                count = data.ReadUnsignedShort();
            }
            else if (version == 1)
            {
                data.ReadUnsignedShort();
                count = data.ReadUnsignedInt();
            }
            else
            {
                return;
            }
            for (long i = 0; i < count; i++)
            {
                int start = data.GetPointer();
                int length;
                int format;
                bool horizontal;
                if (version == 0)
                {
                    data.ReadUnsignedShort();
                    length = data.ReadUnsignedShort();
                    int coverage = data.ReadUnsignedShort();
                    format = coverage >> 8;
                    horizontal = (coverage & 1) != 0 && (coverage & 4) == 0;
                }
                else
                {
                    length = (int)data.ReadUnsignedInt();
                    int coverage = data.ReadUnsignedShort();
                    data.ReadUnsignedShort();
                    format = coverage & 0xFF;
                    horizontal = (coverage & 0xC000) == 0;
                }
                if (format == 0)
                {
                    // The 16-bit length of a large format 0 subtable overflows, so the next one is
                    // found by reading this one to its end.
                    KerningTable table = new KerningTable(this);
                    table.horizontal = horizontal;
                    table.Read(ttf, data, version);
                    subtables.Add(table);
                }
                else
                {
                    data.Seek(start + length);
                }
            }
        }

        /// <summary>
        /// Reads the pair adjustment subtables (formats 1 and 2, also behind extension lookups) of
        /// the lookups that the 'kern' features of a GPOS table name.
        /// </summary>
        public virtual void ReadExt(TrueType ttf, BytesReader data)
        {
            int gpos = data.GetPointer();
            data.ReadUnsignedInt();
            data.ReadUnsignedShort();
            int featureList = gpos + data.ReadUnsignedShort();
            int lookupList = gpos + data.ReadUnsignedShort();

            data.Seek(featureList);
            int featureCount = data.ReadUnsignedShort();
            ArrayList<int?> kernFeatures = new ArrayList<int?>();
            for (int i = 0; i < featureCount; i++)
            {
                string tag = TrueTypeWriter.ReadTag(data);
                int offset = data.ReadUnsignedShort();
                if (JString.Equals("kern", tag))
                {
                    kernFeatures.Add(featureList + offset);
                }
            }
            TreeSet<int?> lookups = new TreeSet<int?>();
            foreach (int? feature in kernFeatures)
            {
                data.Seek(feature.Value);
                data.ReadUnsignedShort();
                int indexCount = data.ReadUnsignedShort();
                for (int i = 0; i < indexCount; i++)
                {
                    lookups.Add(data.ReadUnsignedShort());
                }
            }

            data.Seek(lookupList);
            int lookupCount = data.ReadUnsignedShort();
            int[] lookupOffsets = new int[lookupCount];
            for (int i = 0; i < lookupCount; i++)
            {
                lookupOffsets[i] = data.ReadUnsignedShort();
            }
            foreach (int? index in lookups)
            {
                if (index.Value >= lookupCount)
                {
                    continue;
                }
                int lookup = lookupList + lookupOffsets[index.Value];
                data.Seek(lookup);
                int lookupType = data.ReadUnsignedShort();
                data.ReadUnsignedShort();
                int subtableCount = data.ReadUnsignedShort();
                int[] subtableOffsets = new int[subtableCount];
                for (int i = 0; i < subtableCount; i++)
                {
                    subtableOffsets[i] = data.ReadUnsignedShort();
                }
                for (int i = 0; i < subtableCount; i++)
                {
                    int subtable = lookup + subtableOffsets[i];
                    int type = lookupType;
                    if (type == 9)
                    {
                        // extension lookup: the real subtable lies at a 32-bit offset
                        data.Seek(subtable);
                        data.ReadUnsignedShort();
                        type = data.ReadUnsignedShort();
                        subtable += (int)data.ReadUnsignedInt();
                    }
                    if (type != 2)
                    {
                        continue;
                    }
                    data.Seek(subtable);
                    int format = data.ReadUnsignedShort();
                    KerningTable table;
                    if (format == 1)
                    {
                        table = new KerningTableExt1(this);
                    }
                    else if (format == 2)
                    {
                        table = new KerningTableExt2(this);
                    }
                    else
                    {
                        continue;
                    }
                    table.Read(ttf, data, format);
                    subtables.Add(table);
                }
            }
        }

        /// <returns>the first horizontal subtable, or null</returns>
        public virtual KerningTable GetHorizontalKerningSubtable()
        {
            foreach (KerningTable table in subtables)
            {
                if (table.horizontal)
                {
                    return table;
                }
            }
            return null;
        }

        /// <summary>
        /// The kerning after each character of text, in thousandths of the font size; the entry of
        /// the last character is 0. Null when no pair of the text is kerned.
        /// </summary>
        public virtual int[] GetKerning(TrueType ttf, string text)
        {
            int n = JString.Length(text);
            int[] glyphs = new int[n];
            for (int i = 0; i < n; i++)
            {
                glyphs[i] = ttf.GetGlyphCode(JString.CharAt(text, i));
            }
            return GetKerning(ttf, glyphs);
        }

        /// <summary>
        /// The kerning after each glyph, in thousandths of the font size; the entry of the last
        /// glyph is 0. Null when no pair is kerned.
        /// </summary>
        public virtual int[] GetKerning(TrueType ttf, int[] glyphCodes)
        {
            int n = glyphCodes.Length;
            int[] kerning = new int[n];
            bool kerned = false;
            for (int i = 0; i + 1 < n; i++)
            {
                int value = GetPairKerning(glyphCodes[i], glyphCodes[i + 1]);
                if (value != 0)
                {
                    kerning[i] = ttf.ToThousandths(value);
                    kerned = true;
                }
            }
            return kerned ? kerning : null;
        }

        /// <summary>The value of the first horizontal subtable, in sort order, that kerns the pair.</summary>
        private int GetPairKerning(int left, int right)
        {
            if (left == 0 || right == 0)
            {
                return 0;
            }
            foreach (KerningTable table in subtables)
            {
                if (table.horizontal && table.pairs != null)
                {
                    int value = table.pairs.GetKerning(left, right);
                    if (value != 0)
                    {
                        return value;
                    }
                }
            }
            return 0;
        }

        /// <returns>all horizontal pairs in font units, keyed by left glyph id &lt;&lt; 16 | right glyph id</returns>
        public virtual HashMap<long?, int?> GetAllKerningPairs()
        {
            HashMap<long?, int?> all = new HashMap<long?, int?>();
            foreach (KerningTable table in subtables)
            {
                if (table.horizontal && table.pairs != null)
                {
                    foreach (Map.Entry<long?, int?> entry in table.pairs.GetAllPairs().EntrySet())
                    {
                        if (entry.GetValue().HasValue && entry.GetValue().Value != 0 && !all.ContainsKey(entry.GetKey()))
                        {
                            all.Put(entry.GetKey(), entry.GetValue());
                        }
                    }
                }
            }
            return all;
        }
    }
}
