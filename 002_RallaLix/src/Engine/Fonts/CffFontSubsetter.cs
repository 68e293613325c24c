/*
 * Reads an sfnt font whose table directory begins at a given offset, keeps a fixed set of tables
 * and rewrites three of them so that only the caller's glyph ids survive. The CFF table is parsed
 * into its indexes and DICTs. Each used glyph's Type 2 charstring is then scanned to flag the
 * local and global subrs it reaches, and unused charstrings and subrs are swapped for stubs so all
 * numbering stays put. The character map is rebuilt from one chosen subtable, and the horizontal
 * metrics of dropped glyphs are zeroed. The tables are then packed again behind a new directory
 * with fresh checksums, and the CFF pass must run first because it creates the usedGlyphs array
 * the later steps read.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Java.Io;
using IOException = System.IO.IOException;
namespace RallaLix.Engine.Fonts
{
    /// <summary>Subsets a CFF based OpenType font: keeps the charstrings of the used glyphs and the
    /// subroutines they call, and rebuilds the character map and the metrics for those glyphs.</summary>
    public sealed class CffFontSubsetter
    {
        /// <summary>
        /// A parsed CFF INDEX holding absolute positions into the source bytes: where each object
        /// starts and where the whole index ends. No object bytes are copied until Item is called.
        /// </summary>
        public sealed class Index
        {
            /// <summary>
            /// Position of the 2-byte count field, which is the first byte of the index.
            /// </summary>
            public readonly int start;

            /// <summary>
            /// Position just past the index; the next CFF structure (for example the top dict index
            /// after the name index) starts here.
            /// </summary>
            public readonly int end;

            /// <summary>
            /// Holds count + 1 absolute start positions. Object i spans offsets[i] up to offsets[i
            /// + 1] exclusive, and the last entry equals end.
            /// </summary>
            public readonly int[] offsets;

            public Index(sbyte[] b, int pos)
            {
                start = pos;
                int count = CffFontSubsetter.ReadUInt16(b, pos);
                // An empty index is only its two count bytes, with no offSize byte and no offset
                // array.
                if (count == 0)
                {
                    // A single position keeps Count() at zero while offsets[0] can still be read.
                    offsets = new int[] { pos + 2 };
                    end = pos + 2;
                    return;
                }
                int offSize = (b[pos + 2] & 0xFF);
                // Offsets are stored in 1 to 4 bytes; any other size means the bytes are not an
                // index and parsing stops with an exception.
                if (offSize < 1 || offSize > 4)
                {
                    throw new IOException(baa.bgq.BlI() + offSize);
                }
                // Stored offsets are 1-based and count from the byte before the data, so the base
                // is one less than the data start. Example: pos 10, count 2 and offSize 1 put the
                // offset array at 13..15 and the data at 16, giving a base of 15, so a stored
                // offset of 1 becomes position 16.
                int firstOffset = pos + 3 + (count + 1) * offSize - 1;
                offsets = new int[count + 1];
                for (int i = 0; i <= count; i++)
                {
                    offsets[i] = firstOffset + CffFontSubsetter.ReadOffset(b, pos + 3 + i * offSize, offSize);
                }
                // The last offset marks the end of the data and so the end of the whole index.
                end = offsets[count];
            }

            /// <summary>Number of objects in the index (the count field).</summary>
            public int Count()
            {
                return offsets.Length - 1;
            }

            public sbyte[] Item(sbyte[] b, int i)
            {
                // Returns a copy of object i; its length is offsets[i + 1] - offsets[i] because
                // the upper bound is exclusive.
                return Arrays.CopyOfRange(b, offsets[i], offsets[i + 1]);
            }
        }

        /// <summary>
        /// One DICT operator together with the operand bytes in front of it, kept both raw for
        /// verbatim re-emission and decoded for reading.
        /// </summary>
        public sealed class DictEntry
        {
            /// <summary>
            /// Operator code; escaped two-byte operators are stored as 1200 plus their second byte,
            /// so the bytes 12 30 become 1230.
            /// </summary>
            public readonly int op;

            /// <summary>
            /// The exact operand bytes as they appeared, which WriteDict writes back unchanged when
            /// this operator's operands are not being replaced.
            /// </summary>
            public readonly sbyte[] raw;

            /// <summary>
            /// Decoded operands in order; a real-number operand is held as null because ParseDict
            /// skips it without decoding.
            /// </summary>
            public readonly List<int?> values;

            public DictEntry(int op, sbyte[] raw, List<int?> values)
            {
                this.op = op;
                this.raw = raw;
                this.values = values;
            }

            public int Value(int i)
            {
                // Asking for an operand that is absent or was a real number throws rather than
                // returning a default, so offset reads from a malformed dict fail at once.
                if (i >= values.Size() || values.Get(i) == null)
                {
                    throw new IOException(baa.bgq.Bli() + op);
                }
                return values.Get(i).Value;
            }
        }

        /// <summary>
        /// The Private DICT of the plain font or of one CID font dict, with its local subrs and a
        /// flag for each subr that a scanned glyph reaches.
        /// </summary>
        public sealed class PrivateDict
        {
            public readonly CffFontSubsetter outer__;

            public readonly List<CffFontSubsetter.DictEntry> dict;

            /// <summary>
            /// Local subrs, or null when the dict has no Subrs operator.
            /// </summary>
            public readonly CffFontSubsetter.Index subrs;

            /// <summary>
            /// One flag per local subr. CharstringScanner sets the flags while glyphs are walked
            /// and Write reads them, so the scan must finish before Write is called.
            /// </summary>
            public bool[] usedSubrs;

            public PrivateDict(CffFontSubsetter outer__, CffFontSubsetter.DictEntry privateOp)
            {
                this.outer__ = outer__;
                // The Private operator carries the dict size first and its offset within the CFF
                // table second.
                int len = privateOp.Value(0);
                int offset = privateOp.Value(1);
                dict = CffFontSubsetter.ParseDict(outer__.cff, offset, offset + len);
                // The Subrs operand counts from the start of the private dict, not from the CFF
                // start, hence offset + Value(0) below.
                CffFontSubsetter.DictEntry subrsOp = CffFontSubsetter.FindEntry(dict, 19);
                subrs = subrsOp == null ? null : new CffFontSubsetter.Index(outer__.cff, offset + subrsOp.Value(0));
                // An empty flag array when there are no local subrs lets code that reads its
                // length skip a null test on this field.
                usedSubrs = new bool[subrs == null ? 0 : subrs.Count()];
            }

            /// <summary>Serializes the private dict followed by its local subrs; the {@code Subrs} operand
            /// points right behind the dict.</summary>
            public sbyte[] Write()
            {
                // Unused local subrs become empty items, so the surviving subrs keep their numbers
                // and every callsubr operand in the kept charstrings stays valid.
                sbyte[] subrIndex = subrs == null ? new sbyte[0] : CffFontSubsetter.WriteIndex(outer__.KeepUsed(subrs, usedSubrs, CffFontSubsetter.EmptyItem));
                // This first pass writes Subrs with a dummy 0 only to learn the dict's length. A
                // replaced operand always takes five bytes, so the real value written next cannot
                // change that length.
                sbyte[] dictPart = CffFontSubsetter.WriteDict(dict, new int[] { 19 }, new int[][] { new int[1] });
                // The second pass points Subrs at the dict's own length, which is exactly where
                // the subrs index is appended below. Example: a 40-byte dictPart gives Subrs = 40,
                // and the subrs index starts at byte 40 of the result.
                sbyte[] sub = CffFontSubsetter.WriteDict(dict, new int[] { 19 }, new int[][] { new int[] { dictPart.Length } });
                sbyte[] result = new sbyte[sub.Length + subrIndex.Length];
                JSystem.Arraycopy((object)sub, 0, (object)result, 0, sub.Length);
                JSystem.Arraycopy((object)subrIndex, 0, (object)result, sub.Length, subrIndex.Length);
                return result;
            }

            /// <summary>
            /// Gives the length of the dict part alone, equal to dictPart in Write. SubsetCff uses
            /// it as the size operand of the Private operator, so the subrs must not be counted.
            /// </summary>
            public int DictLength()
            {
                return CffFontSubsetter.WriteDict(dict, new int[] { 19 }, new int[][] { new int[1] }).Length;
            }
        }

        /// <summary>
        /// Walks Type 2 charstrings only far enough to follow subr calls. It tracks the operand
        /// stack, and the hint count needed to skip hintmask bytes, but does not interpret any
        /// drawing.
        /// </summary>
        public sealed class CharstringScanner
        {
            public readonly CffFontSubsetter outer__;

            internal readonly CffFontSubsetter.Index globalSubrs;

            /// <summary>
            /// Shared by the scanners of all glyphs, so the flags build up over the whole walk.
            /// </summary>
            internal readonly bool[] usedGlobalSubrs;

            internal readonly CffFontSubsetter.Index localSubrs;

            /// <summary>
            /// Belongs to the private dict of the glyph being scanned; it is null, together with
            /// localSubrs, when that dict is missing.
            /// </summary>
            internal readonly bool[] usedLocalSubrs;

            /// <summary>
            /// Operand stack with room for 48 entries; Push throws once it is full.
            /// </summary>
            internal readonly int[] stack;

            internal int stackSize;

            /// <summary>
            /// Running count of stem hints declared so far in this glyph. It carries into called
            /// subrs because the same scanner instance descends recursively.
            /// </summary>
            internal int hintCount;

            public CharstringScanner(CffFontSubsetter outer__, CffFontSubsetter.Index gsubrs, bool[] usedGsubrs, CffFontSubsetter.Index lsubrs, bool[] usedLsubrs)
            {
                this.outer__ = outer__;
                stack = new int[48];
                globalSubrs = gsubrs;
                usedGlobalSubrs = usedGsubrs;
                localSubrs = lsubrs;
                usedLocalSubrs = usedLsubrs;
            }

            /// <summary>Walks a Type 2 charstring, marks the called local and global subrs and descends into
            /// them; returns true once {@code endchar} is reached.</summary>
            public bool Scan(int pos, int end, int depth)
            {
                // Recursion into subrs stops beyond depth 10, so cyclic or very deep subr calls
                // throw instead of exhausting the call stack.
                if (depth > 10)
                {
                    throw new IOException(baa.bgq.BlJ());
                }
                while (pos < end)
                {
                    int b = outer__.cff[pos] & 0xFF;
                    if (b == 28)
                    {
                        // Operator 28 introduces a 16-bit big-endian integer, and the short cast
                        // sign-extends it, so bytes FF FE give -2.
                        this.Push((short)CffFontSubsetter.ReadUInt16(outer__.cff, pos + 1));
                        pos += 3;
                    }
                    else if (b >= 32 && b <= 246)
                    {
                        // A one-byte number is biased by 139: byte 139 is 0, byte 32 is -107 and
                        // byte 246 is 107.
                        this.Push(b - 139);
                        pos++;
                    }
                    else if (b >= 247 && b <= 250)
                    {
                        // Example: bytes 247 0 give 108, and bytes 250 255 give 3 * 256 + 255 +
                        // 108 = 1131.
                        this.Push((b - 247) * 256 + (outer__.cff[pos + 1] & 0xFF) + 108);
                        pos += 2;
                    }
                    else if (b >= 251 && b <= 254)
                    {
                        // Example: bytes 251 0 give -108, and bytes 254 255 give -1131.
                        this.Push(-(b - 251) * 256 - (outer__.cff[pos + 1] & 0xFF) - 108);
                        pos += 2;
                    }
                    else if (b == 255)
                    {
                        // Byte 255 introduces a 16.16 fixed value; the shift keeps only its
                        // integer part, which is all a subr number needs.
                        this.Push(CffFontSubsetter.ReadInt32(outer__.cff, pos + 1) >> 16);
                        pos += 5;
                    }
                    else
                    {
                        switch (b)
                        {
                            // Each stem takes two operands, so half the stack is added to the hint
                            // count; a leading width operand makes the count odd and is dropped by
                            // the integer division.
                            case 1:
                            case 3:
                            case 18:
                            case 23:
                                {
                                    // hstem / vstem / hstemhm / vstemhm
                                    hintCount += stackSize / 2;
                                    stackSize = 0;
                                    pos++;
                                    break;
                                }

                            // Operands still on the stack before hintmask or cntrmask count as
                            // implied vertical stems, so they are added before the mask length is
                            // worked out.
                            case 19:
                            case 20:
                                {
                                    // hintmask/cntrmask, followed by the mask bytes
                                    hintCount += stackSize / 2;
                                    stackSize = 0;
                                    // The mask holds one bit per hint rounded up to whole bytes,
                                    // so 9 hints are followed by 2 mask bytes that must be
                                    // skipped.
                                    pos += 1 + (hintCount + 7) / 8;
                                    break;
                                }

                            case 10:
                            // callsubr (local)
                            case 29:
                                {
                                    // callgsubr (global)
                                    CffFontSubsetter.Index subrs = b == 10 ? localSubrs : globalSubrs;
                                    // Callsubr needs its number on the stack and an existing subrs
                                    // index, otherwise the charstring cannot be followed and the
                                    // scan throws.
                                    bool[] used = b == 10 ? usedLocalSubrs : usedGlobalSubrs;
                                    if (subrs == null || stackSize == 0)
                                    {
                                        throw new IOException(baa.bgq.Blj());
                                    }
                                    // Pops the biased subr number and adds the bias for the size
                                    // of that index. Example: with 5 subrs the bias is 107, so an
                                    // operand of -107 selects subr 0.
                                    int idx = stack[--stackSize] + CffFontSubsetter.SubrBias(subrs.Count());
                                    if (idx < 0 || idx >= subrs.Count())
                                    {
                                        throw new IOException(baa.bgq.BlK() + idx + baa.bgq.Blk());
                                    }
                                    // The subr is marked before it is scanned, so it is kept even
                                    // when it ends the glyph.
                                    used[idx] = true;
                                    // An endchar inside the subr ends the whole glyph, so true is
                                    // passed straight up; otherwise scanning resumes after the
                                    // call operator with the stack as the subr left it.
                                    if (Scan(subrs.offsets[idx], subrs.offsets[idx + 1], depth + 1))
                                    {
                                        return true;
                                    }
                                    pos++;
                                    break;
                                }

                            // Return ends the current subr, and the caller continues after its
                            // callsubr.
                            case 11:
                                {
                                    // return
                                    return false;
                                }

                            // Endchar ends the glyph, but a stack of four or more operands at this
                            // point throws instead.
                            case 14:
                                {
                                    // endchar
                                    if (stackSize >= 4)
                                    {
                                        throw new IOException(baa.bgq.BlL());
                                    }
                                    return true;
                                }

                            // Every escaped operator takes two bytes here and clears the stack;
                            // none of them calls a subr, so none needs following.
                            case 12:
                                {
                                    // two-byte operator
                                    stackSize = 0;
                                    pos += 2;
                                    break;
                                }

                            default:
                                {
                                    // Any other one-byte operator consumes its operands, so the
                                    // stack is emptied.
                                    stackSize = 0;
                                    pos++;
                                    break;
                                }
                        }
                    }
                }
                // Running out of bytes without endchar or return yields false, as after a subr
                // that simply ends.
                return false;
            }

            internal void Push(int e)
            {
                // A full stack throws instead of writing past the array.
                if (stackSize >= stack.Length)
                {
                    throw new IOException(baa.bgq.Bll());
                }
                stack[stackSize++] = e;
            }
        }

        // CFF top dict operators
        private const int CharsetOp = 15;

        private const int EncodingOp = 16;

        private const int CharStringsOp = 17;

        private const int PrivateOp = 18;

        // Private dict operator
        private const int SubrsOp = 19;

        /// <summary>
        /// Tags of the tables copied into the output; every other table of the source font is
        /// dropped.
        /// </summary>
        private static readonly string[] KeptTables = new string[] { baa.bgq.aWC(), baa.bgq.aWD(), baa.bgq.hp(), baa.bgq.aWd(), baa.bgq.aWE(), baa.bgq.aoy(), baa.bgq.hM(), baa.bgq.aoY(), baa.bgq.aWM() };

        // Top DICT, operator CharstringType
        private const int CharstringTypeOp = 1206;

        // Top DICT, operator ROS
        private const int RosOp = 1230;

        // Top DICT, operator FDArray
        private const int FdArrayOp = 1236;

        // Top DICT, operator FDSelect
        private const int FdSelectOp = 1237;

        // endchar, the charstring stub of an unused glyph
        private static readonly sbyte[] EndcharCharstring = new sbyte[] { 14 };

        // the stub of an unused subr
        private static readonly sbyte[] EmptyItem = new sbyte[0];

        /// <summary>
        /// The whole CFF table; every position held by Index, DictEntry and the scanner is an
        /// offset into this array.
        /// </summary>
        private readonly sbyte[] cff;

        /// <summary>
        /// Set by SubsetCff and then read by Subset for the cmap and metrics steps, so it is null
        /// until SubsetCff has run.
        /// </summary>
        private bool[] usedGlyphs;

        /// <summary>
        /// Only Subset creates instances, one for each font it processes.
        /// </summary>
        private CffFontSubsetter(sbyte[] e)
        {
            cff = e;
        }

        /// <summary>Subsets the font whose table directory starts at {@code directoryOffset} to the given glyphs.</summary>
        public static sbyte[] Subset(sbyte[] font, int directoryOffset, Collection<int?> glyphs)
        {
            try
            {
                TreeMap<string, sbyte[]> tables = CffFontSubsetter.ReadTables(font, directoryOffset);
                sbyte[] cffTable = tables.Get(baa.bgq.aWC());
                if (cffTable == null)
                {
                    throw new IOException(baa.bgq.aWc());
                }
                CffFontSubsetter subsetter = new CffFontSubsetter(cffTable);
                // SubsetCff must run before the cmap and metrics steps, because it creates
                // usedGlyphs.
                tables.Put(baa.bgq.aWC(), subsetter.SubsetCff(glyphs));
                sbyte[] cmap = tables.Get(baa.bgq.aWD());
                if (cmap != null)
                {
                    // A null result, for an unsuitable, damaged or oversized cmap, leaves the
                    // original table in place.
                    sbyte[] cmap2 = CffFontSubsetter.SubsetCmap(cmap, subsetter.usedGlyphs);
                    if (cmap2 != null)
                    {
                        tables.Put(baa.bgq.aWD(), cmap2);
                    }
                }
                // Either table may be missing, in which case ClearUnusedMetrics returns without
                // changes.
                CffFontSubsetter.ClearUnusedMetrics(tables.Get(baa.bgq.aWd()), tables.Get(baa.bgq.aWE()), subsetter.usedGlyphs);
                return CffFontSubsetter.WriteFont(tables);
            }
            catch (System.IndexOutOfRangeException e)
            {
                // Bad offsets anywhere in the parse surface as out-of-range indexing or negative
                // array sizes; both become IOException, so callers handle one exception type.
                throw new IOException(baa.bgq.aWe() + e, e);
            }
            catch (NegativeArraySizeException e)
            {
                throw new IOException(baa.bgq.aWe() + e, e);
            }
        }

        // ------------------------------------------------------------------
        // sfnt directory
        // ------------------------------------------------------------------
        private static TreeMap<string, sbyte[]> ReadTables(sbyte[] font, int directoryOffset)
        {
            // The directory must start with this exact 32-bit version value, and any other sfnt
            // flavor is rejected.
            if (ReadInt32(font, directoryOffset) != 1330926671)
            {
                throw new IOException(baa.bgq.aWF());
            }
            int numTables = ReadUInt16(font, directoryOffset + 4);
            TreeMap<string, sbyte[]> tables = new TreeMap<string, sbyte[]>();
            for (int i = 0; i < numTables; i++)
            {
                // Table records are 16 bytes each after the 12-byte directory header and hold tag,
                // checksum, offset and length.
                int record = directoryOffset + 12 + i * 16;
                string tag = JString.NewString(font, record, 4, baa.bgq.eV());
                int offset = ReadInt32(font, record + 8);
                int length = ReadInt32(font, record + 12);
                // Only listed tags are copied. The TreeMap keeps them sorted by tag, which is the
                // order in which WriteFont lays out records and data.
                if (Arrays.AsList<string>(KeptTables).Contains(tag))
                {
                    tables.Put(tag, Arrays.CopyOfRange(font, offset, offset + length));
                }
            }
            return tables;
        }

        private static sbyte[] WriteFont(TreeMap<string, sbyte[]> tables)
        {
            int numTables = tables.Size();
            int entrySelector = 0;
            // Finds the largest power of two not above numTables; the shift binds after the
            // addition, so the test is 1 << (entrySelector + 1). Example: 9 tables give
            // entrySelector 3, searchRange 128 and rangeShift 144 - 128 = 16.
            while (1 << entrySelector + 1 <= numTables)
            {
                entrySelector++;
            }
            int searchRange = (1 << entrySelector) * 16;
            int size = 12 + numTables * 16;
            foreach (sbyte[] p in tables.Values())
            {
                // Each table is padded to a multiple of four bytes; the addition binds before the
                // mask, so a 13-byte table takes 16.
                size += p.Length + 3 & -4;
            }
            sbyte[] font = new sbyte[size];
            WriteInt32(font, 0, 1330926671);
            WriteUInt16(font, 4, numTables);
            WriteUInt16(font, 6, searchRange);
            WriteUInt16(font, 8, entrySelector);
            WriteUInt16(font, 10, numTables * 16 - searchRange);
            // The head table is zeroed in place before any checksum is taken, so neither its own
            // checksum nor the font checksum includes the old adjustment.
            sbyte[] head = tables.Get(baa.bgq.hp());
            if (head != null && head.Length >= 12)
            {
                // checkSumAdjustment is set to 0 before the font checksum is computed
                WriteInt32(head, 8, 0);
            }
            int record = 12;
            int offset = 12 + numTables * 16;
            int headOffset = -1;
            foreach (Map.Entry<string, sbyte[]> r in tables.EntrySet())
            {
                sbyte[] data = r.GetValue();
                for (int t = 0; t < 4; t++)
                {
                    font[record + t] = (sbyte)JString.CharAt(r.GetKey(), t);
                }
                // Checksum pads the last word with zeros itself, which equals the zero padding
                // that follows the table in the output.
                WriteInt32(font, record + 4, Checksum(data, 0, data.Length));
                WriteInt32(font, record + 8, offset);
                WriteInt32(font, record + 12, data.Length);
                // The gap up to the next 4-byte boundary stays zero because the array is fresh.
                JSystem.Arraycopy((object)data, 0, (object)font, offset, data.Length);
                if (JString.Equals(r.GetKey(), baa.bgq.hp()))
                {
                    headOffset = offset;
                }
                record += 16;
                offset += data.Length + 3 & -4;
            }
            // The adjustment can only be written once the whole font, head included, has been
            // assembled and summed.
            if (headOffset >= 0 && head.Length >= 12)
            {
                // checkSumAdjustment = 0xB1B0AFBA minus the checksum of the whole font
                WriteInt32(font, headOffset + 8, (int)(2981146554L - (Checksum(font, 0, font.Length) & unchecked((long)(0xFFFFFFFF)))));
            }
            return font;
        }

        // ------------------------------------------------------------------
        // Glyph map (cmap) restricted to the used glyphs
        // ------------------------------------------------------------------
        private static sbyte[] SubsetCmap(sbyte[] e, bool[] used)
        {
            // Any out-of-range read while parsing returns null, so a damaged cmap is kept as it
            // was instead of failing the whole subset.
            try
            {
                // Encoding records are 8 bytes each from byte 4, holding platform, encoding and a
                // 32-bit subtable offset.
                int numTables = ReadUInt16(e, 2);
                int best = -1;
                int bestRank = 0;
                for (int k = 0; k < numTables; k++)
                {
                    int record = 4 + k * 8;
                    int platform = ReadUInt16(e, record);
                    int encoding = ReadUInt16(e, record + 2);
                    int offset = ReadInt32(e, record + 4);
                    int format = ReadUInt16(e, offset);
                    // 2: format 12 (full Unicode), 1: format 4 (BMP), 0: symbol/none
                    int rank = (platform == 0 || (platform == 3 && (encoding == 1 || encoding == 10))) ? (format == 12 ? 2 : (format == 4 ? 1 : 0)) : 0;
                    // Ties keep the earlier record, and rank 0 is never chosen, so a cmap with
                    // only other kinds of subtable yields null.
                    if (rank > bestRank)
                    {
                        best = offset;
                        bestRank = rank;
                    }
                }
                if (best < 0)
                {
                    return null;
                }
                TreeMap<int?, int?> map = new TreeMap<int?, int?>();
                if (bestRank == 2)
                {
                    // The group count is bounded by the bytes actually present (12 per group after
                    // a 16-byte header), so a huge count cannot drive the loop past the data.
                    int numGroups = ReadInt32(e, best + 12);
                    if (numGroups < 0 || numGroups > (e.Length - best - 16) / 12)
                    {
                        return null;
                    }
                    for (int t = 0; t < numGroups; t++)
                    {
                        int group = best + 16 + t * 12;
                        int startCode = ReadInt32(e, group);
                        int endCode = ReadInt32(e, group + 4);
                        int gid = ReadInt32(e, group + 8);
                        if (startCode < 0)
                        {
                            continue;
                        }
                        // only the codes whose glyph id lies inside the glyph range are visited
                        long firstCode = System.Math.Max((long)startCode, (long)startCode - gid);
                        // firstCode stops g going below 0 when gid reads as negative, and lastCode
                        // stops it passing the last glyph and the last Unicode value. Example:
                        // startCode 0x41, endCode 0x5A, gid 3 and 10 glyphs give codes 0x41 to
                        // 0x47, so glyph ids 3 to 9.
                        long lastCode = System.Math.Min(System.Math.Min((long)endCode, 0x10FFFFL), (long)startCode + ((long)used.Length - 1 - gid));
                        for (long code = firstCode; code <= lastCode; code++)
                        {
                            int g = (int)(gid + (code - startCode));
                            if (used[g])
                            {
                                map.Put((int)code, g);
                            }
                        }
                    }
                }
                else
                {
                    // format 4
                    int segCount = ReadUInt16(e, best + 6) / 2;
                    // segCountX2 sits at byte 6 of the subtable. The end codes start at byte 14,
                    // and a 2-byte pad separates them from the start codes; the delta and
                    // range-offset arrays follow in turn.
                    int endCodes = best + 14;
                    int startCodes = endCodes + segCount * 2 + 2;
                    int idDeltas = startCodes + segCount * 2;
                    int idRangeOffsets = idDeltas + segCount * 2;
                    for (int seg = 0; seg < segCount; seg++)
                    {
                        int endCode = ReadUInt16(e, endCodes + seg * 2);
                        int startCode = ReadUInt16(e, startCodes + seg * 2);
                        int idDelta = ReadUInt16(e, idDeltas + seg * 2);
                        int idRangeOffset = ReadUInt16(e, idRangeOffsets + seg * 2);
                        // The 0xFFFF code that closes the final segment is never mapped.
                        for (int code = startCode; code <= endCode && code != 0xFFFF; code++)
                        {
                            int gid;
                            if (idRangeOffset == 0)
                            {
                                // The delta is added modulo 65536, so a delta of 65533 acts as -3
                                // and maps code 0x41 to glyph 0x3E.
                                gid = (code + idDelta) & 65535;
                            }
                            else
                            {
                                // idRangeOffset is a byte distance from its own slot, so the glyph
                                // entry lies at that slot's address plus the offset plus two bytes
                                // per code past startCode.
                                gid = ReadUInt16(e, idRangeOffsets + seg * 2 + idRangeOffset + (code - startCode) * 2);
                                if (gid != 0)
                                {
                                    gid = (gid + idDelta) & 65535;
                                }
                            }
                            // Glyph 0 is never mapped, and ids beyond the glyph count are dropped.
                            if (gid != 0 && gid < used.Length && used[gid])
                            {
                                map.Put(code, gid);
                            }
                        }
                    }
                }
                // More than 8000 codes returns null, keeping the original table. The cap also
                // keeps WriteCmap's 16-bit format-4 length in range, since 8001 segments give 16 +
                // 8001 * 8 = 64024 bytes.
                return map.Size() > 8000 ? null : WriteCmap(map);
            }
            catch (System.IndexOutOfRangeException)
            {
                return null;
            }
        }

        /// <summary>Serializes the retained code points as a cmap with a format-4 subtable (one segment per
        /// BMP code point) and, for code points beyond the BMP, an additional format-12 subtable.</summary>
        private static sbyte[] WriteCmap(TreeMap<int?, int?> e)
        {
            // Collects the codes below 0xFFFF in ascending order, since the TreeMap iterates its
            // keys sorted.
            List<int?> bmp = new ArrayList<int?>();
            foreach (int? s in e.KeySet())
            {
                if (s.Value < 0xFFFF)
                {
                    bmp.Add(s);
                }
            }
            // code points beyond the BMP need the format 12 subtable
            bool full = e.Size() > bmp.Size();
            // One single-code segment per BMP code plus the required final 0xFFFF segment.
            int segCount = bmp.Size() + 1;
            int entrySelector = 0;
            while (1 << entrySelector + 1 <= segCount)
            {
                entrySelector++;
            }
            // 14 header bytes, the 2-byte pad and four arrays of segCount 16-bit values; the
            // idRangeOffset array stays zero from the fresh array.
            int format4Length = 16 + segCount * 8;
            // The format-12 subtable repeats every code, BMP ones included, as one 12-byte group
            // each after a 16-byte header.
            int format12Length = full ? 16 + e.Size() * 12 : 0;
            // A 4-byte cmap header plus one 8-byte encoding record per subtable.
            int headerLength = 4 + ((full ? 2 : 1) * 8);
            sbyte[] m = new sbyte[headerLength + format4Length + format12Length];
            // The version field at byte 0 stays zero; only the subtable count is written.
            WriteUInt16(m, 2, full ? 2 : 1);
            WriteUInt16(m, 4, 3);
            WriteUInt16(m, 6, 1);
            // (3,1), Unicode BMP
            WriteInt32(m, 8, headerLength);
            if (full)
            {
                WriteUInt16(m, 12, 3);
                WriteUInt16(m, 14, 10);
                // (3,10), full repertoire
                WriteInt32(m, 16, headerLength + format4Length);
            }
            int n = headerLength;
            WriteUInt16(m, n, 4);
            WriteUInt16(m, n + 2, format4Length);
            WriteUInt16(m, n + 6, segCount * 2);
            WriteUInt16(m, n + 8, (1 << entrySelector) * 2);
            WriteUInt16(m, n + 10, entrySelector);
            // Example: 5 segments give entrySelector 2, searchRange 8 and rangeShift 10 - 8 = 2.
            WriteUInt16(m, n + 12, segCount * 2 - (1 << entrySelector) * 2);
            int endCodes = n + 14;
            int startCodes = endCodes + segCount * 2 + 2;
            int idDeltas = startCodes + segCount * 2;
            for (int t = 0; t < segCount; t++)
            {
                int code = t < bmp.Size() ? bmp.Get(t).Value : 0xFFFF;
                WriteUInt16(m, endCodes + t * 2, code);
                WriteUInt16(m, startCodes + t * 2, code);
                // The delta is stored modulo 65536, so mapping code 0x41 to glyph 3 writes 3 - 65
                // = -62, kept as 65474 in 16 bits. The final segment's delta of 1 maps 0xFFFF to
                // glyph 0.
                WriteUInt16(m, idDeltas + t * 2, t < bmp.Size() ? e.Get(code).Value - code : 1);
            }
            if (full)
            {
                n = headerLength + format4Length;
                WriteUInt16(m, n, 12);
                // The 32-bit length follows a 2-byte reserved field, and the language field at n +
                // 8 stays zero.
                WriteInt32(m, n + 4, format12Length);
                WriteInt32(m, n + 12, e.Size());
                int w = n + 16;
                foreach (Map.Entry<int?, int?> y in e.EntrySet())
                {
                    WriteInt32(m, w, y.GetKey().Value);
                    WriteInt32(m, w + 4, y.GetKey().Value);
                    WriteInt32(m, w + 8, y.GetValue().Value);
                    w += 12;
                }
            }
            return m;
        }

        // ------------------------------------------------------------------
        // hmtx: zero the metrics of the unused glyphs (hhea numberOfHMetrics)
        // ------------------------------------------------------------------
        private static void ClearUnusedMetrics(sbyte[] hhea, sbyte[] hmtx, bool[] used)
        {
            // hhea needs at least 36 bytes to hold numberOfHMetrics at byte 34.
            if (hhea == null || hmtx == null || hhea.Length < 36)
            {
                return;
            }
            int numberOfHMetrics = ReadUInt16(hhea, 34);
            for (int i = 0; i < used.Length; i++)
            {
                // The last long metric is never cleared, because its advance width also applies to
                // every glyph after it.
                if (!used[i] && i != numberOfHMetrics - 1)
                {
                    // Glyphs below numberOfHMetrics have 4-byte entries (advance and side
                    // bearing); later glyphs have only a 2-byte side bearing after the long
                    // entries. Example: numberOfHMetrics 3 and glyph 5 give j = 12 + 2 * 2 = 16
                    // and k = 2.
                    int j = i < numberOfHMetrics ? i * 4 : numberOfHMetrics * 4 + (i - numberOfHMetrics) * 2;
                    int k = i < numberOfHMetrics ? 4 : 2;
                    // Stops at the first entry that lies past the table, leaving any later glyphs
                    // untouched.
                    if (j + k > hmtx.Length)
                    {
                        break;
                    }
                    Arrays.Fill<sbyte>(hmtx, j, j + k, unchecked((sbyte)0));
                }
            }
        }

        /// <summary>Table checksum: the sum of the data read as big-endian 32-bit words, padded with zeros.</summary>
        private static int Checksum(sbyte[] e, int f, int g)
        {
            // The sum wraps like unsigned 32-bit addition. Example: 5 bytes add the word of bytes
            // 0 to 3 and then byte 4 shifted left by 24.
            int h = 0;
            for (int i = 0; i < g; i += 4)
            {
                int j = 0;
                for (int k = 0; k < 4; k++)
                {
                    j = (j << 8) | (((i + k) < g ? e[f + i + k] & 255 : 0));
                }
                h += j;
            }
            return h;
        }

        // ------------------------------------------------------------------
        // CFF
        // ------------------------------------------------------------------
        private static List<CffFontSubsetter.DictEntry> ParseDict(sbyte[] e, int f, int g)
        {
            // Parses bytes f up to g exclusive into entries in file order, so FindEntry returns
            // the first occurrence of an operator.
            List<CffFontSubsetter.DictEntry> entries = new ArrayList<CffFontSubsetter.DictEntry>();
            int operandStart = f;
            List<int?> operands = new ArrayList<int?>();
            while (f < g)
            {
                int k = e[f] & 255;
                // Bytes 0 to 21 are operators, and every operand since operandStart belongs to
                // this entry.
                if (k <= 21)
                {
                    // operator (escape = 12)
                    int op = k;
                    int size = 1;
                    if (k == 12)
                    {
                        op = 1200 + (e[f + 1] & 255);
                        size = 2;
                    }
                    // The raw slice and the decoded list are captured before moving on, and each
                    // entry gets its own fresh list.
                    entries.Add(new CffFontSubsetter.DictEntry(op, Arrays.CopyOfRange(e, operandStart, f), operands));
                    f += size;
                    operandStart = f;
                    operands = new ArrayList<int?>();
                }
                else
                {
                    if (k == 28)
                    {
                        // 16 bit integer
                        operands.Add((int)(short)ReadUInt16(e, f + 1));
                        // Five-byte integers (byte 29) are read the same way below, as a signed
                        // big-endian 32-bit value.
                        f += 3;
                    }
                    else
                    {
                        if (k == 29)
                        {
                            // 32 bit integer
                            operands.Add(ReadInt32(e, f + 1));
                            f += 5;
                        }
                        else
                        {
                            if (k == 30)
                            {
                                // real: skip the nibbles
                                f++;
                                while (f < g)
                                {
                                    // Each byte holds two nibbles, and a 0xF nibble in either half
                                    // ends the real number.
                                    int n = e[f++] & 255;
                                    if ((n & 15) == 15 || (n & 240) == 240)
                                    {
                                        break;
                                    }
                                }
                                // not available
                                operands.Add(null);
                            }
                            else
                            {
                                if (k >= 32 && k <= 246)
                                {
                                    operands.Add(k - 139);
                                    f++;
                                }
                                else
                                {
                                    if (k >= 247 && k <= 250)
                                    {
                                        operands.Add((k - 247) * 256 + (e[f + 1] & 255) + 108);
                                        f += 2;
                                    }
                                    else
                                    {
                                        if (k >= 251 && k <= 254)
                                        {
                                            operands.Add(-(k - 251) * 256 - (e[f + 1] & 255) - 108);
                                            f += 2;
                                        }
                                        else
                                        {
                                            // Bytes 22 to 27, 31 and 255 do not start a DICT
                                            // operand here and throw.
                                            throw new IOException(baa.bgq.aWf() + k);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return entries;
        }

        /// <summary>
        /// Returns the first entry with the given operator, or null when there is none.
        /// </summary>
        private static CffFontSubsetter.DictEntry FindEntry(List<CffFontSubsetter.DictEntry> e, int op)
        {
            foreach (CffFontSubsetter.DictEntry h in e)
            {
                if (h.op == op)
                {
                    return h;
                }
            }
            return null;
        }

        /// <summary>Serializes a DICT, replacing the operands of the operators listed in {@code ops} by the
        /// given values (one array per operator, same order as {@code ops}).</summary>
        private static sbyte[] WriteDict(List<CffFontSubsetter.DictEntry> e, int[] ops, int[][] values)
        {
            ByteArrayOutputStream h = new ByteArrayOutputStream();
            foreach (CffFontSubsetter.DictEntry j in e)
            {
                // -1 in ops never equals a real operator, which is how SubsetCff keeps an operand
                // unchanged.
                int k = IndexOf(ops, j.op);
                if (k >= 0)
                {
                    // The length of the replacement array decides how many operands are written,
                    // so Private needs a two-element array.
                    foreach (int n in values[k])
                    {
                        // each value is written as a 5-byte 32 bit integer operand
                        h.Write(29);
                        // The value is written highest byte first; each Write is relied on to keep
                        // only the low eight bits of its argument.
                        h.Write(n >> 24);
                        h.Write(n >> 16);
                        h.Write(n >> 8);
                        h.Write(n);
                    }
                }
                else
                {
                    h.Write(j.raw, 0, j.raw.Length);
                }
                // Codes of 1200 and above go back out as the escape byte 12 followed by the second
                // byte.
                if (j.op >= 1200)
                {
                    h.Write(12);
                    h.Write(j.op - 1200);
                }
                else
                {
                    h.Write(j.op);
                }
            }
            return h.ToByteArray();
        }

        /// <summary>
        /// Linear search that returns the first position of f, or -1.
        /// </summary>
        private static int IndexOf(int[] e, int f)
        {
            for (int g = 0; g < e.Length; g++)
            {
                if (e[g] == f)
                {
                    return g;
                }
            }
            return -1;
        }

        /// <summary>Serializes an index with {@code items} as content.</summary>
        private static sbyte[] WriteIndex(List<sbyte[]> items)
        {
            ByteArrayOutputStream f = new ByteArrayOutputStream();
            int count = items.Size();
            f.Write(count >> 8);
            f.Write(count);
            // An empty index is only its two count bytes, matching what Index reads back.
            if (count == 0)
            {
                return f.ToByteArray();
            }
            int dataLength = 0;
            foreach (sbyte[] l in items)
            {
                dataLength += l.Length;
            }
            // offSize is chosen by the largest offset, dataLength + 1. Example: 300 bytes of data
            // need offset 301, so offSize is 2.
            int offSize = dataLength + 1 <= 255 ? 1 : (dataLength + 1 <= 65535 ? 2 : (dataLength + 1 <= 16777215 ? 3 : 4));
            f.Write(offSize);
            // The first offset is 1, since offsets count from the byte before the data.
            int offset = 1;
            CffFontSubsetter.WriteOffset(f, offset, offSize);
            foreach (sbyte[] m in items)
            {
                offset += m.Length;
                CffFontSubsetter.WriteOffset(f, offset, offSize);
            }
            foreach (sbyte[] n in items)
            {
                f.Write(n, 0, n.Length);
            }
            return f.ToByteArray();
        }

        /// <summary>Builds the items of an index: the original item of each used object and a stub for the
        /// others, so every glyph id and subr number stays valid.</summary>
        private List<sbyte[]> KeepUsed(CffFontSubsetter.Index e, bool[] used, sbyte[] stub)
        {
            // used must have one flag per item; each unused item becomes the same shared stub
            // array.
            List<sbyte[]> h = new ArrayList<sbyte[]>(e.Count());
            for (int i = 0; i < e.Count(); i++)
            {
                h.Add(used[i] ? e.Item(cff, i) : stub);
            }
            return h;
        }

        private sbyte[] SubsetCff(Collection<int?> glyphs)
        {
            // Only a CFF major version of 1 is accepted.
            if ((cff[0] & 255) != 1)
            {
                throw new IOException(baa.bgq.aWG() + (cff[0] & 255));
            }
            // The header size byte is honored, so the name index starts right after the header
            // whatever its length.
            int hdrSize = cff[2] & 255;
            CffFontSubsetter.Index names = new CffFontSubsetter.Index(cff, hdrSize);
            CffFontSubsetter.Index topDicts = new CffFontSubsetter.Index(cff, names.end);
            // strings (copied verbatim)
            CffFontSubsetter.Index strings = new CffFontSubsetter.Index(cff, topDicts.end);
            // Global subrs follow the strings directly and come before any offset-addressed data.
            CffFontSubsetter.Index globalSubrs = new CffFontSubsetter.Index(cff, strings.end);
            // Only a CFF holding exactly one font is handled.
            if (topDicts.Count() != 1)
            {
                throw new IOException(baa.bgq.aWg());
            }
            List<CffFontSubsetter.DictEntry> topDict = CffFontSubsetter.ParseDict(cff, topDicts.offsets[0], topDicts.offsets[1]);
            CffFontSubsetter.DictEntry charstringType = CffFontSubsetter.FindEntry(topDict, CffFontSubsetter.CharstringTypeOp);
            // An absent CharstringType is treated as the default Type 2.
            if (charstringType != null && charstringType.Value(0) != 2)
            {
                throw new IOException(baa.bgq.aWH() + charstringType.Value(0));
            }
            CffFontSubsetter.DictEntry charStringsEntry = CffFontSubsetter.FindEntry(topDict, CffFontSubsetter.CharStringsOp);
            if (charStringsEntry == null)
            {
                // CharStrings operator is required
                throw new IOException(baa.bgq.aWh());
            }
            // The CharStrings operand is absolute within the CFF table.
            CffFontSubsetter.Index charStrings = new CffFontSubsetter.Index(cff, charStringsEntry.Value(0));
            int glyphCount = charStrings.Count();
            // CID font
            bool cid = CffFontSubsetter.FindEntry(topDict, CffFontSubsetter.RosOp) != null;
            CffFontSubsetter.DictEntry charsetEntry = CffFontSubsetter.FindEntry(topDict, CffFontSubsetter.CharsetOp);
            // A missing charset or encoding operand reads as 0, the predefined value.
            int charsetOffset = charsetEntry == null ? 0 : charsetEntry.Value(0);
            CffFontSubsetter.DictEntry encodingEntry = CffFontSubsetter.FindEntry(topDict, CffFontSubsetter.EncodingOp);
            int encodingOffset = encodingEntry == null ? 0 : encodingEntry.Value(0);
            // the font dicts of a CID font
            List<List<CffFontSubsetter.DictEntry>> fontDicts = new ArrayList<List<CffFontSubsetter.DictEntry>>();
            // one private dict per font dict (null without a Private operator)
            List<CffFontSubsetter.PrivateDict> privates = new ArrayList<CffFontSubsetter.PrivateDict>();
            // font dict used by each glyph
            int[] fdOfGlyph = new int[glyphCount];
            int fdSelectOffset = 0;
            CffFontSubsetter.Index fdArray = null;
            // Non-CID fonts leave fdOfGlyph all zero, so every glyph uses privates[0].
            if (cid)
            {
                CffFontSubsetter.DictEntry fdArrayEntry = CffFontSubsetter.FindEntry(topDict, CffFontSubsetter.FdArrayOp);
                CffFontSubsetter.DictEntry fdSelectEntry = CffFontSubsetter.FindEntry(topDict, CffFontSubsetter.FdSelectOp);
                if (fdArrayEntry == null || fdSelectEntry == null)
                {
                    // FDArray and FDSelect are required for CID fonts
                    throw new IOException(baa.bgq.aWI());
                }
                fdArray = new CffFontSubsetter.Index(cff, fdArrayEntry.Value(0));
                for (int fd = 0; fd < fdArray.Count(); fd++)
                {
                    List<CffFontSubsetter.DictEntry> fontDict = CffFontSubsetter.ParseDict(cff, fdArray.offsets[fd], fdArray.offsets[fd + 1]);
                    CffFontSubsetter.DictEntry privateEntry = CffFontSubsetter.FindEntry(fontDict, CffFontSubsetter.PrivateOp);
                    if (privateEntry == null)
                    {
                        // every font dict of a CID font needs a Private operator
                        throw new IOException(baa.bgq.aWi());
                    }
                    fontDicts.Add(fontDict);
                    // privates is filled in FDArray order, so index fd matches font dict fd.
                    privates.Add(new CffFontSubsetter.PrivateDict(this, privateEntry));
                }
                fdSelectOffset = fdSelectEntry.Value(0);
                // Fills fdOfGlyph and checks each entry against the number of font dicts.
                this.ReadFdSelect(fdSelectOffset, fdOfGlyph, fdArray.Count());
            }
            else
            {
                CffFontSubsetter.DictEntry privateEntry = CffFontSubsetter.FindEntry(topDict, CffFontSubsetter.PrivateOp);
                // A null entry still occupies index 0, so privates.Get(0) works for every glyph.
                privates.Add(privateEntry == null ? null : new CffFontSubsetter.PrivateDict(this, privateEntry));
            }
            usedGlyphs = new bool[glyphCount];
            // .notdef
            usedGlyphs[0] = true;
            // Null or out-of-range glyph ids are ignored without error.
            foreach (int? glyph in glyphs)
            {
                if (glyph != null && glyph.Value >= 0 && glyph.Value < glyphCount)
                {
                    usedGlyphs[glyph.Value] = true;
                }
            }
            // charstring scanning: walk every used glyph and mark the subrs it calls
            bool[] usedGlobalSubrs = new bool[globalSubrs.Count()];
            for (int gid = 0; gid < glyphCount; gid++)
            {
                if (usedGlyphs[gid])
                {
                    CffFontSubsetter.PrivateDict pd = privates.Get(fdOfGlyph[gid]);
                    // A new scanner per glyph resets the stack and hint count, while the used
                    // arrays are shared so the flags build up across glyphs.
                    new CffFontSubsetter.CharstringScanner(this, globalSubrs, usedGlobalSubrs, pd == null ? null : pd.subrs, pd == null ? null : pd.usedSubrs).Scan(charStrings.offsets[gid], charStrings.offsets[gid + 1], 0);
                }
            }
            // Charset offsets 0, 1 and 2 and encoding offsets 0 and 1 name predefined data. Only
            // larger offsets point at bytes, which are copied and so need their lengths measured.
            // FDSelect is copied unchanged because every glyph keeps its id.
            sbyte[] charset;
            if (cid)
            {
                // identity charset (format 2): glyph i maps to CID i
                if (charsetEntry == null)
                {
                    // A CID font must state a charset operand, since it is always rewritten with a
                    // new offset.
                    throw new IOException(baa.bgq.aWJ());
                }
                // Example: 100 glyphs write 2, 0, 1, 0, 98, one range starting at CID 1 with 98
                // more, covering glyphs 1 to 99. With fewer than 2 glyphs a lone format-0 byte
                // with no entries is written.
                charset = glyphCount < 2 ? new sbyte[1] : new sbyte[] { 2, 0, 1, unchecked((sbyte)(glyphCount - 2 >> 8)), unchecked((sbyte)(glyphCount - 2)) };
            }
            else
            {
                // a custom charset is copied, a predefined one keeps its operand
                charset = charsetOffset > 2 ? Arrays.CopyOfRange(cff, charsetOffset, charsetOffset + this.CharsetLength(charsetOffset, glyphCount)) : null;
            }
            // a custom encoding of a non CID font is copied, a predefined one keeps its operand
            sbyte[] encoding = !cid && encodingOffset > 1 ? Arrays.CopyOfRange(cff, encodingOffset, encodingOffset + this.EncodingLength(encodingOffset)) : null;
            // fd select of CID fonts
            sbyte[] fdSelect = cid ? Arrays.CopyOfRange(cff, fdSelectOffset, fdSelectOffset + this.FdSelectLength(fdSelectOffset, glyphCount)) : null;
            // charstrings: used glyphs keep theirs, the others get the endchar stub
            sbyte[] charStringsData = WriteIndex(this.KeepUsed(charStrings, usedGlyphs, EndcharCharstring));
            // global subrs: unused ones become empty
            sbyte[] globalSubrsData = WriteIndex(this.KeepUsed(globalSubrs, usedGlobalSubrs, EmptyItem));
            // private dicts with their local subrs
            List<sbyte[]> privateData = new ArrayList<sbyte[]>();
            // Private blocks are built only now, after scanning has set their usedSubrs flags.
            foreach (CffFontSubsetter.PrivateDict pd in privates)
            {
                privateData.Add(pd == null ? null : pd.Write());
            }
            // top dict operators whose offsets are rewritten
            int[] ops = new int[] { CffFontSubsetter.CharsetOp, CffFontSubsetter.EncodingOp, CffFontSubsetter.CharStringsOp, CffFontSubsetter.PrivateOp, CffFontSubsetter.FdArrayOp, CffFontSubsetter.FdSelectOp };
            // Private takes size and offset, hence two values; the arrays follow the order of ops.
            int[][] values = new int[][] { new int[1], new int[1], new int[1], new int[2], new int[1], new int[1] };
            if (charset == null)
            {
                // predefined charset: the operand stays
                ops[0] = -1;
            }
            if (encoding == null)
            {
                // predefined encoding: the operand stays
                ops[1] = -1;
            }
            // The top dict length is measured with zero placeholder values. Replaced operands are
            // always five bytes, so the length with real offsets is the same, which is checked
            // before writing.
            int topDictLength = WriteIndex(Arrays.AsList<sbyte[]>(new sbyte[][] { WriteDict(topDict, ops, values) })).Length;
            // Start of the first offset-addressed block: header, names, top dict index, strings
            // and global subrs, in the order they are written below.
            int offset = hdrSize + (names.end - names.start) + topDictLength + (strings.end - strings.start) + globalSubrsData.Length;
            if (charset != null)
            {
                // Charset, encoding, FDSelect, CharStrings and FDArray take consecutive offsets in
                // the order they are appended to the output.
                values[0][0] = offset;
                offset += charset.Length;
            }
            if (encoding != null)
            {
                values[1][0] = offset;
                offset += encoding.Length;
            }
            if (fdSelect != null)
            {
                values[5][0] = offset;
                offset += fdSelect.Length;
            }
            // CharStrings are always present and always get a new offset.
            values[2][0] = offset;
            offset += charStringsData.Length;
            sbyte[] fdArrayData = null;
            if (cid)
            {
                // the size of the font dict index is taken with placeholder operands of the same length
                List<sbyte[]> placeholders = new ArrayList<sbyte[]>();
                foreach (List<CffFontSubsetter.DictEntry> fontDict in fontDicts)
                {
                    // Font dicts get zero Private operands only to measure the FDArray size, which
                    // stays the same once real values replace them.
                    placeholders.Add(WriteDict(fontDict, new int[] { CffFontSubsetter.PrivateOp }, new int[][] { new int[2] }));
                }
                values[4][0] = offset;
                // The private blocks of all font dicts follow the FDArray directly, one after
                // another in font dict order.
                int privateOffset = offset + WriteIndex(placeholders).Length;
                List<sbyte[]> fontDictData = new ArrayList<sbyte[]>();
                for (int fd = 0; fd < fontDicts.Size(); fd++)
                {
                    // The size operand covers only the private dict; the offset points at its
                    // block, where its subrs follow.
                    fontDictData.Add(WriteDict(fontDicts.Get(fd), new int[] { CffFontSubsetter.PrivateOp }, new int[][] { new int[] { privates.Get(fd).DictLength(), privateOffset } }));
                    // Each block holds the dict and its subrs, so the next offset moves by the
                    // full Write length.
                    privateOffset += privateData.Get(fd).Length;
                }
                fdArrayData = WriteIndex(fontDictData);
                offset += fdArrayData.Length;
            }
            else
            {
                if (privates.Get(0) != null)
                {
                    values[3][0] = privates.Get(0).DictLength();
                    // In a non-CID font the private block directly follows the charstrings.
                    values[3][1] = offset;
                }
            }
            ByteArrayOutputStream output = new ByteArrayOutputStream(offset + 1024);
            output.Write(cff, 0, hdrSize);
            output.Write(cff, names.start, names.end - names.start);
            sbyte[] topDictData = WriteIndex(Arrays.AsList<sbyte[]>(new sbyte[][] { WriteDict(topDict, ops, values) }));
            // A differing length would shift every offset computed above, so the output is
            // refused.
            if (topDictData.Length != topDictLength)
            {
                throw new IOException(baa.bgq.aWj());
            }
            output.Write(topDictData, 0, topDictData.Length);
            output.Write(cff, strings.start, strings.end - strings.start);
            output.Write(globalSubrsData, 0, globalSubrsData.Length);
            // Must match the offset computation: charset, encoding, FDSelect, CharStrings and
            // FDArray, with private blocks last.
            foreach (sbyte[] part in new sbyte[][] { charset, encoding, fdSelect, charStringsData, fdArrayData })
            {
                if (part != null)
                {
                    output.Write(part, 0, part.Length);
                }
            }
            foreach (sbyte[] part in privateData)
            {
                if (part != null)
                {
                    output.Write(part, 0, part.Length);
                }
            }
            return output.ToByteArray();
        }

        /// <summary>Reads the FDSelect at {@code offset} (format 0 or 3) into the font dict number of every
        /// glyph and checks each against the number of font dicts.</summary>
        private void ReadFdSelect(int offset, int[] fds, int fdCount)
        {
            int format = cff[offset] & 255;
            if (format == 0)
            {
                // Format 0 holds one font dict byte per glyph.
                for (int i = 0; i < fds.Length; i++)
                {
                    fds[i] = cff[offset + 1 + i] & 255;
                }
            }
            else
            {
                if (format == 3)
                {
                    // Format 3 ranges are 3 bytes, a first glyph and a font dict number. A range
                    // ends where the next begins, and the last one reads the 2-byte sentinel after
                    // the ranges.
                    int nRanges = CffFontSubsetter.ReadUInt16(cff, offset + 1);
                    for (int k = 0; k < nRanges; k++)
                    {
                        int range = offset + 3 + k * 3;
                        int first = CffFontSubsetter.ReadUInt16(cff, range);
                        int fd = cff[range + 2] & 255;
                        int next = CffFontSubsetter.ReadUInt16(cff, range + 3);
                        // Glyphs past the array are ignored, and glyphs outside every range keep
                        // their previous value, zero.
                        for (int o = first; o < next && o < fds.Length; o++)
                        {
                            fds[o] = fd;
                        }
                    }
                }
                else
                {
                    throw new IOException(baa.bgq.aWK() + format);
                }
            }
            // Every glyph's font dict is checked, so privates.Get in SubsetCff cannot go out of
            // range.
            foreach (int s in fds)
            {
                if (s >= fdCount)
                {
                    throw new IOException(baa.bgq.aWk());
                }
            }
        }

        private int FdSelectLength(int offset, int glyphCount)
        {
            // fd select (format 0 or 3)
            if ((cff[offset] & 255) == 0)
            {
                // Format 0 is a format byte plus one byte per glyph.
                return 1 + glyphCount;
            }
            // Format 3 is a format byte, a 2-byte range count, 3 bytes per range and a 2-byte
            // sentinel; 2 ranges give 3 + 6 + 2 = 11.
            return 3 + CffFontSubsetter.ReadUInt16(cff, offset + 1) * 3 + 2;
        }

        private int CharsetLength(int offset, int glyphCount)
        {
            // charset (format 0, 1 or 2)
            int format = cff[offset] & 255;
            if (format == 0)
            {
                // Format 0 holds one 2-byte SID per glyph except .notdef.
                return 1 + 2 * (glyphCount - 1);
            }
            if (format != 1 && format != 2)
            {
                throw new IOException(baa.bgq.aWL() + format);
            }
            int rangeSize = format == 1 ? 3 : 4;
            int pos = offset + 1;
            // covered starts at 1 because .notdef has no entry. Example: format 1, 10 glyphs and a
            // first range with nLeft 8 cover 9 more glyphs, so covered reaches 10 and the length
            // is 1 + 3 = 4.
            int covered = 1;
            while (covered < glyphCount)
            {
                int nLeft = format == 1 ? cff[pos + 2] & 255 : CffFontSubsetter.ReadUInt16(cff, pos + 2);
                covered += nLeft + 1;
                pos += rangeSize;
            }
            return pos - offset;
        }

        /// <summary>Length of the encoding at {@code offset}, including its supplements.</summary>
        private int EncodingLength(int offset)
        {
            int format = cff[offset] & 255;
            int length;
            // The low seven bits give the format, and the high bit flags a supplement table after
            // the codes or ranges.
            if ((format & 127) == 0)
            {
                // Format 0 is the format byte, a code count byte and one byte per code.
                length = 2 + (cff[offset + 1] & 255);
            }
            else
            {
                if ((format & 127) == 1)
                {
                    // Format 1 is the format byte, a range count byte and two bytes per range.
                    length = 2 + (cff[offset + 1] & 255) * 2;
                }
                else
                {
                    throw new IOException(baa.bgq.aWl() + format);
                }
            }
            if ((format & 128) != 0)
            {
                // Supplements are a count byte plus 3 bytes each. Example: format 0x80 with 3
                // codes and 2 supplements gives 5, then 5 + 1 + 6 = 12.
                length += 1 + (cff[offset + length] & 255) * 3;
            }
            return length;
        }

        // ------------------------------------------------------------------
        // subr bias
        // ------------------------------------------------------------------
        private static int SubrBias(int count)
        {
            // Example: 5 subrs give bias 107, 1240 subrs give 1131 and 40000 subrs give 32768.
            if (count >= 1240)
            {
                return count < 33900 ? 1131 : 32768;
            }
            return 107;
        }

        // ------------------------------------------------------------------
        // primitives
        // ------------------------------------------------------------------
        private static int ReadUInt16(sbyte[] e, int f)
        {
            // Big-endian unsigned value in 0 to 65535.
            return ((e[f] & 255) << 8) | (e[f + 1] & 255);
        }

        private static int ReadInt32(sbyte[] e, int f)
        {
            // Big-endian and signed, so a first byte of 0x80 or more gives a negative result.
            return ((e[f] & 255) << 24) | ((e[f + 1] & 255) << 16) | ((e[f + 2] & 255) << 8) | (e[f + 3] & 255);
        }

        private static int ReadOffset(sbyte[] e, int f, int size)
        {
            int h = 0;
            for (int i = 0; i < size; i++)
            {
                // Big-endian over 1 to 4 bytes; a 4-byte value with the top bit set comes out
                // negative.
                h = (h << 8) | (e[f + i] & 255);
            }
            return h;
        }

        private static void WriteOffset(ByteArrayOutputStream e, int value, int size)
        {
            // Writes size bytes highest first, the inverse of ReadOffset.
            for (int h = size - 1; h >= 0; h--)
            {
                e.Write(value >> 8 * h);
            }
        }

        private static void WriteUInt16(sbyte[] e, int f, int g)
        {
            // Keeps only the low 16 bits of g, so negative deltas are stored modulo 65536.
            e[f] = unchecked((sbyte)(g >> 8));
            e[f + 1] = unchecked((sbyte)g);
        }

        private static void WriteInt32(sbyte[] e, int f, int g)
        {
            e[f] = unchecked((sbyte)(g >> 24));
            e[f + 1] = unchecked((sbyte)(g >> 16));
            e[f + 2] = unchecked((sbyte)(g >> 8));
            e[f + 3] = unchecked((sbyte)g);
        }
    }
}
