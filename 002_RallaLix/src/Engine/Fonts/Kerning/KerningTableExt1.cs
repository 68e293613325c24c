/*
 * Reads a GPOS pair adjustment subtable in which each covered first glyph owns a list of
 * second-glyph records and turns it into a kerning map keyed by glyph pair. Read expects the
 * stream just past the subtable's leading format field. It collects the pair-set offsets, resolves
 * the coverage table to learn which first glyph each set belongs to, then stores every nonzero
 * value in PairDataGPOS. Lookups check that map first and fall back to the owning table's
 * ReadValue, which here yields 0, so all kerning for this format comes from Read. The class-based
 * subclass reuses GetCoverage and PairDataGPOS.
 */
using System.IO;
using RallaLix.Engine.Util;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Fonts.Kerning
{
    public class KerningTableExt1 : KerningTable
    {
        public KerningTableExt1(KerningData kerningData) : base(kerningData) { }

        public override int SortWeight() => 1;

        public override void Read(TrueType ttf, BytesReader data, int version)
        {
            horizontal = true;
            pairs = new PairDataGPOS(this, this, data);

            // The subtable's format field has already been read, so its start is two bytes back;
            // every offset below is relative to that start.
            int subtableOffset = (int)data.GetPointer() - 2;
            int coverageOffset = data.ReadUnsignedShort();
            int format = data.ReadUnsignedShort();
            int valueFormat = data.ReadUnsignedShort();
            int pairSetCount = data.ReadUnsignedShort();

            // Only subtables with pair sets, a valueFormat of 0 and a format of 4 or 68 are read;
            // for 68 each record carries one extra unsigned short that is skipped below. Any other
            // combination leaves pairs empty.
            if (pairSetCount > 0 && valueFormat == 0 && (format == 4 || format == 68))
            {
                // Offsets are gathered first because reading the coverage table moves the stream
                // away from them.
                var offsets = new ArrayList<int?>();
                for (int i = 0; i < pairSetCount; i++)
                {
                    int offset = data.ReadUnsignedShort();
                    offsets.Add(offset);
                }

                data.Seek(subtableOffset + coverageOffset);
                coverageArray = GetCoverage(data);
                int coverageSize = coverageArray != null ? coverageArray.Size() : 0;
                if (coverageSize > 0)
                {
                    // Pair set i belongs to the i-th coverage glyph, so only as many sets as both
                    // lists hold are read; for example, 5 sets with 3 coverage glyphs read 3.
                    int setCount = System.Math.Min(pairSetCount, coverageSize);
                    for (int index = 0; index < setCount; index++)
                    {
                        int? start = offsets.Get(index);
                        long linePos = subtableOffset + start.Value;

                        data.Seek((int)linePos);
                        // Each pair set starts with its record count, followed by records holding
                        // a second glyph and a signed value.
                        int pairValueCount = data.ReadUnsignedShort();
                        for (int count = 0; count < pairValueCount; count++)
                        {
                            int right = data.ReadUnsignedShort();
                            int value = (int)data.ReadShort();
                            if (format == 68)
                            {
                                data.ReadUnsignedShort();
                            }
                            // Zero values are not stored, so a lookup for such a pair falls back
                            // to ReadValue.
                            if (value != 0)
                            {
                                pairs.Add(coverageArray.Get(index).Value, right, value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expands a coverage table at the current position into glyph ids in table order. It
        /// returns null when the count is 0 or the format is neither 1 nor 2.
        /// </summary>
        protected internal virtual ArrayList<int?> GetCoverage(BytesReader data)
        {
            ArrayList<int?> returnArray = null;
            int coverageFormat = data.ReadUnsignedShort();
            int glyphCount = data.ReadUnsignedShort();
            if (glyphCount > 0)
            {
                switch (coverageFormat) {
                    case 1: // Coverage Format 1 uses glyphId array
                        returnArray = new ArrayList<int?>(glyphCount);
                        for (int index = 0; index < glyphCount; index++)
                        {
                            int glyphId = data.ReadUnsignedShort();
                            returnArray.Add(glyphId);
                        }
                        break;
                    case 2: // Coverage Format 2 uses range records
                        returnArray = new ArrayList<int?>(glyphCount);
                        for (int range = 0; range < glyphCount; range++)
                        {
                            int start = data.ReadUnsignedShort();
                            int end = data.ReadUnsignedShort();
                            // The third field of each range record is skipped; every glyph from
                            // start to end inclusive is listed.
                            data.ReadUnsignedShort();
                            for (int glyphId = start; glyphId <= end; glyphId++)
                            {
                                returnArray.Add(glyphId);
                            }
                        }
                        break;
                }
            }
            return returnArray;
        }

        /// <summary>
        /// Every value for this format is loaded in Read, so a miss in the pair map means no
        /// kerning.
        /// </summary>
        public override int ReadValue(BytesReader data, int left, int right, bool force) => 0;

        protected internal class PairDataGPOS : PairData
        {
            public readonly KerningTableExt1 outer__;
            /// <summary>
            /// Kerning values by packed pair key, filled by Add and returned as is by GetAllPairs.
            /// </summary>
            public HashMap<long?, int?> p = new HashMap<long?, int?>();
            public KerningTable kerningTable;
            public BytesReader data;

            public PairDataGPOS(KerningTableExt1 outer__, KerningTable kerningTable, BytesReader data) : base(outer__)
            {
                this.outer__ = outer__;
                this.kerningTable = kerningTable;
                this.data = data;
            }

            public override void Read(BytesReader data) { }

            public override void Add(int left, int right, int value)
            {
                // Packs the pair as left * 65536 + right; masking with -1L leaves the value
                // unchanged. For example, left 36 and right 57 give 2359353. Glyph ids read as
                // unsigned shorts fit the low 16 bits.
                long key = (-1L) & ((long)left << 16 | (long)right);
                p.Put(key, value);
            }

            public override int GetKerning(int l, int r)
            {
                long key = (-1L) & ((long)l << 16 | (long)r);
                int? value = p.Get(key);
                if (value.HasValue)
                {
                    return value.Value;
                }
                // On a miss the owning table may read the value lazily; an IOException there is
                // treated as no kerning.
                try
                {
                    return kerningTable.ReadValue(data, l, r, false);
                }
                catch (IOException) { }
                return 0;
            }

            public override HashMap<long?, int?> GetAllPairs()
            {
                try
                {
                    // A forced read lets the owning table load every remaining pair into p before
                    // the map is returned; its own return value is ignored.
                    kerningTable.ReadValue(data, 0, 0, true);
                }
                catch (IOException) { }
                return p;
            }
        }
    }
}
