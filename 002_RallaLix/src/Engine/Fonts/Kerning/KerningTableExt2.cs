/*
 * Handles class-based GPOS pair adjustment. First and second glyphs are mapped to classes through
 * two class definition tables, and the value for a pair sits in a class1Count by class2Count
 * matrix of records. Read parses only the header, the coverage and the class ranges, and remembers
 * where the matrix starts; values are then read lazily from the same BytesReader. A single lookup
 * goes from ReadValue to LookupValue, which computes candidate matrix indices and caches the
 * answer, 0 included, in the pair map. A forced call walks the whole matrix once in Scan,
 * expanding every nonzero value to concrete glyph pairs, and afterwards ReadValue returns 0, so
 * lookups rely on the filled map.
 */
using RallaLix.Engine.Util;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Fonts.Kerning
{
    public class KerningTableExt2 : KerningTableExt1
    {
        /// <summary>
        /// First-glyph class ranges from ReadClassDef. This stays null when Read skipped the
        /// matrix, and ReadValue treats that as no kerning.
        /// </summary>
        private ArrayList<ClassRange> leftClassRanges;
        /// <summary>
        /// Covered first glyphs that fall in no nonzero class range, used as a membership set whose
        /// values are always 1.
        /// </summary>
        private HashMap<int?, int?> leftClassStarts;
        private ArrayList<ClassRange> rightClassRanges;
        /// <summary>
        /// Start glyph of each second-glyph class range, used as a membership set with value 1.
        /// </summary>
        private HashMap<int?, int?> rightClassStarts;
        /// <summary>
        /// Stream position right after the header, where the class record matrix begins; header
        /// fields are re-read at fixed negative offsets from it.
        /// </summary>
        private int classRecordsOffset;
        /// <summary>
        /// Set when a forced scan starts; from then on ReadValue returns 0 at once.
        /// </summary>
        private bool scanned;

        public KerningTableExt2(KerningData kerningData) : base(kerningData) { }
        public override int SortWeight() => 2;

        public override void Read(TrueType ttf, BytesReader data, int version)
        {
            horizontal = true;
            pairs = new PairDataGPOS(this, this, data);

            // The format field was already consumed, so the subtable starts two bytes back; the
            // coverage and class definition offsets are relative to that start.
            int subtableOffset = (int)data.GetPointer() - 2;
            int coverageOffset = data.ReadUnsignedShort();
            int valueFormat1 = data.ReadUnsignedShort();
            int valueFormat2 = data.ReadUnsignedShort();
            int leftGlyphClassDef = data.ReadUnsignedShort();
            int rightGlyphClassDef = data.ReadUnsignedShort();
            int class1Count = data.ReadUnsignedShort();
            int class2Count = data.ReadUnsignedShort();
            classRecordsOffset = (int)data.GetPointer();

            // The matrix is used only when both counts are positive, valueFormat2 is 0 and
            // valueFormat1 has bit 4 set. Otherwise leftClassRanges stays null and every later
            // ReadValue returns 0.
            if (class1Count > 0 && class2Count > 0 && valueFormat2 == 0 && (valueFormat1 & 4) != 0)
            {
                data.Seek(subtableOffset + coverageOffset);
                coverageArray = GetCoverage(data);
                int coverageSize = coverageArray != null ? coverageArray.Size() : 0;

                data.Seek(subtableOffset + leftGlyphClassDef);
                leftClassRanges = new ArrayList<ClassRange>();
                ReadClassDef(data, leftClassRanges);

                data.Seek(subtableOffset + rightGlyphClassDef);
                rightClassRanges = new ArrayList<ClassRange>();
                // Only the second-glyph call keeps the returned map of range starts. The
                // first-glyph map is discarded, and class 0 for first glyphs is derived from
                // coverage below.
                rightClassStarts = ReadClassDef(data, rightClassRanges);

                // Class 0 of the left glyphs: the covered glyphs that no class range holds.
                leftClassStarts = new HashMap<int?, int?>();
                // Each covered glyph is added first and removed if a nonzero range contains it; a
                // range with class 0 ends its inner loop at once and removes nothing.
                for (int j = 0; j < coverageSize; j++) leftClassStarts.Put(coverageArray.Get(j), 1);
                foreach (ClassRange r in leftClassRanges)
                    for (int g = r.start; g <= r.end && r.classVal != 0; g++) leftClassStarts.Remove(g);
            }
        }

        /// <summary>
        /// A forced call sets scanned before scanning, so the full walk runs at most once per
        /// table. Later calls, forced or not, return 0, and callers rely on the values PairDataGPOS
        /// already holds.
        /// </summary>
        public override int ReadValue(BytesReader data, int left, int right, bool force)
        {
            if (scanned)
            {
                return 0;
            }
            if (force) scanned = true;
            // Read skipped the class data, so there is nothing to look up, and the coverage list
            // is dropped as well.
            if (leftClassRanges == null)
            {
                coverageArray = null;
                return 0;
            }
            if (!force)
            {
                return LookupValue(data, left, right);
            }
            return Scan(data, left, right, force);
        }

        private int LookupValue(BytesReader data, int left, int right)
        {
            // valueFormat1 sits 12 bytes before the matrix, and the two class counts sit 4 and 2
            // bytes before it.
            data.Seek(classRecordsOffset - 12);
            int valueFormat = data.ReadUnsignedShort();
            data.Seek(classRecordsOffset - 4);
            int class1Count = data.ReadUnsignedShort();
            int class2Count = data.ReadUnsignedShort();
            // Each record holds one 2-byte field per set bit of valueFormat1, since valueFormat2
            // is 0; for example, format 5 gives 4 bytes.
            int elemSize = 2 * System.Numerics.BitOperations.PopCount((uint)valueFormat);

            // Candidate indices are class1 * class2Count + class2; the sorted set drops
            // duplicates, and the lowest index is tried first.
            TreeSet<int?> values = new TreeSet<int?>();
            foreach (ClassRange r1 in leftClassRanges)
            {
                // Only nonzero classes below the count are matched by range; a first glyph in
                // class 0 is handled after this loop through leftClassStarts.
                if (r1.classVal != 0 && r1.classVal < class1Count && left >= r1.start && left <= r1.end)
                {
                    foreach (ClassRange r2 in rightClassRanges)
                    {
                        if (r2.classVal != 0 && r2.classVal < class2Count && right >= r2.start && right <= r2.end)
                        {
                            values.Add(r1.classVal * class2Count + r2.classVal);
                        }
                    }
                    // Pairs the first class with second class 0, at index class1 * class2Count,
                    // when the second glyph is a key of rightClassStarts; the bound check keeps
                    // ids below maxGlyphID.
                    if (right >= 0 && right < kerningData.maxGlyphID)
                    {
                        if (rightClassStarts.Get(right).HasValue)
                        {
                            values.Add(r1.classVal * class2Count);
                        }
                    }
                }
            }
            // A first glyph in class 0 uses row 0, so its index is just the second glyph's class.
            if (left >= 0 && left < kerningData.maxGlyphID)
            {
                if (leftClassStarts.Get(left).HasValue)
                {
                    foreach (ClassRange r2 in rightClassRanges)
                    {
                        if (r2.classVal != 0 && r2.classVal < class2Count && right >= r2.start && right <= r2.end)
                        {
                            values.Add(r2.classVal);
                        }
                    }
                }
            }

            foreach (int value in values)
            {
                // Moves past the earlier records, then past the fields for bits 1 and 2 if they
                // are set. For example, valueFormat1 5, class2Count 5 and index 13 give
                // classRecordsOffset + 52 + 2.
                data.Seek(classRecordsOffset + value * elemSize + 2 * System.Numerics.BitOperations.PopCount((uint)valueFormat & 3));
                int val = data.ReadShort();
                // The first nonzero value in index order wins and is cached, so the next
                // GetKerning for this pair is served from the map.
                if (val != 0)
                {
                    pairs.Add(left, right, val);
                    return val;
                }
            }

            // A miss is cached as 0 as well, so the stream is not read again for this pair.
            pairs.Add(left, right, 0);
            return 0;
        }

        /// <summary>
        /// Walks every class record in order and expands each nonzero value to all glyph pairs
        /// whose classes select it. With force set, every pair is stored; otherwise the walk stops
        /// at the requested pair. Records for class 0 against class 0 are never expanded.
        /// </summary>
        public virtual int Scan(BytesReader data, int left, int right, bool force)
        {
            int size1 = leftClassRanges.Size();
            int size2 = rightClassRanges.Size();
            int glyphIdLimit = kerningData.maxGlyphID;

            // Starting 12 bytes before the matrix consumes valueFormat1, skips valueFormat2 and
            // both class definition offsets, and reads the counts. This leaves the stream at the
            // first record, so the loops below read sequentially.
            data.Seek(classRecordsOffset - 12);
            int valueFormat = data.ReadUnsignedShort();
            data.ReadUnsignedShort();
            data.ReadUnsignedShort();
            data.ReadUnsignedShort();
            int class1Count = data.ReadUnsignedShort();
            int class2Count = data.ReadUnsignedShort();

            for (int x = 0; x < class1Count; x++)
            {
                for (int y = 0; y < class2Count; y++)
                {
                    // Every field of a record must be consumed to stay aligned: one short for each
                    // of bits 1 and 2 before the value, and one for each flag from 8 through 128
                    // after it. The value read unconditionally exists because Read required bit 4.
                    for (int f = 1; f < 4; f <<= 1) if ((valueFormat & f) != 0) data.ReadShort();
                    int val = data.ReadShort();
                    for (int f = 8; f < 0x100; f <<= 1) if ((valueFormat & f) != 0) data.ReadShort();
                    if (val != 0)
                    {
                        // When both classes are nonzero, the value applies to every glyph of each
                        // first range with class x paired with every glyph of each second range
                        // with class y.
                        if (x != 0 && y != 0)
                        {
                            for (int i = 0; i < size1; i++)
                            {
                                if (x == leftClassRanges.Get(i).classVal)
                                {
                                    for (int j = 0; j < size2; j++)
                                    {
                                        if (y == rightClassRanges.Get(j).classVal)
                                        {
                                            for (int l = leftClassRanges.Get(i).start; l <= leftClassRanges.Get(i).end; l++)
                                            {
                                                for (int r = rightClassRanges.Get(j).start; r <= rightClassRanges.Get(j).end; r++)
                                                {
                                                    if (force)
                                                    {
                                                        pairs.Add(l, r, val);
                                                    }
                                                    else if (l == left && r == right)
                                                    {
                                                        pairs.Add(l, r, val);
                                                        return val;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (x == 0 && y != 0)
                        {
                            // For first class 0, each glyph id below maxGlyphID that is in
                            // leftClassStarts is paired with the glyphs of the second ranges of
                            // class y.
                            for (int i = 0; i < glyphIdLimit; i++)
                            {
                                if (leftClassStarts.Get(i).HasValue)
                                {
                                    for (int j = 0; j < size2; j++)
                                    {
                                        if (y == rightClassRanges.Get(j).classVal)
                                        {
                                            for (int r = rightClassRanges.Get(j).start; r <= rightClassRanges.Get(j).end; r++)
                                            {
                                                if (force)
                                                {
                                                    pairs.Add(i, r, val);
                                                }
                                                else if (i == left && r == right)
                                                {
                                                    pairs.Add(i, r, val);
                                                    return val;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (x != 0 && y == 0)
                        {
                            // For second class 0, glyph ids that are keys of rightClassStarts are
                            // paired with every glyph of the first ranges of class x.
                            for (int i = 0; i < glyphIdLimit; i++)
                            {
                                if (rightClassStarts.Get(i).HasValue)
                                {
                                    for (int j = 0; j < size1; j++)
                                    {
                                        if (x == leftClassRanges.Get(j).classVal)
                                        {
                                            for (int l = leftClassRanges.Get(j).start; l <= leftClassRanges.Get(j).end; l++)
                                            {
                                                if (force)
                                                {
                                                    pairs.Add(l, i, val);
                                                }
                                                else if (l == left && i == right)
                                                {
                                                    pairs.Add(l, i, val);
                                                    return val;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Reached when the requested pair never matched, and at the end of every forced walk;
            // the forced call from GetAllPairs passes 0 and 0, so that pair is stored as 0.
            pairs.Add(left, right, 0);
            return 0;
        }

        /// <summary>
        /// Appends one ClassRange per run of glyphs to c and returns a map keyed by the start glyph
        /// of each appended range.
        /// </summary>
        private HashMap<int?, int?> ReadClassDef(BytesReader data, ArrayList<ClassRange> c)
        {
            HashMap<int?, int?> hashMap = new HashMap<int?, int?>();
            int format = data.ReadShort();
            // Format 1 lists one class per glyph from startGlyph; consecutive equal nonzero
            // classes merge into one range, and class 0 glyphs get none. For example, start 10
            // with classes 1,1,0,2 yields ranges 10-11 class 1 and 13-13 class 2.
            if (format == 1)
            {
                int startGlyph = data.ReadUnsignedShort();
                int glyphCount = data.ReadUnsignedShort();
                int rangeStart = -1;
                int rangeClass = 0;
                for (int index = 0; index <= glyphCount; index++)
                {
                    // The extra pass uses the sentinel -1, which differs from every class and so
                    // closes a run that reaches the last glyph.
                    int classValue = index < glyphCount ? data.ReadUnsignedShort() : -1;
                    if (rangeStart >= 0 && classValue != rangeClass)
                    {
                        ClassRange r = new ClassRange(startGlyph + rangeStart, startGlyph + index - 1, rangeClass);
                        c.Add(r);
                        hashMap.Put(r.start, 1);
                        rangeStart = -1;
                    }
                    if (classValue > 0 && rangeStart < 0)
                    {
                        rangeStart = index;
                        rangeClass = classValue;
                    }
                }
                return hashMap;
            }
            // Any format other than 1 or 2 yields no ranges and an empty map.
            if (format != 2)
            {
                return hashMap;
            }

            int rangeCount = data.ReadShort();
            for (int index = 0; index < rangeCount; index++)
            {
                // C# evaluates arguments left to right, so start, end and class are read in stream
                // order; format 2 ranges are kept as stored, class 0 included.
                ClassRange n = new ClassRange(data.ReadUnsignedShort(), data.ReadUnsignedShort(), data.ReadShort());
                c.Add(n);
                hashMap.Put(n.start, 1);
            }
            return hashMap;
        }
    }
}
