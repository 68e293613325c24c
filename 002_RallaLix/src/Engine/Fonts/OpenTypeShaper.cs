/*
 * Applies OpenType GSUB substitutions in place to a list of Glyph objects, reading the raw font
 * bytes directly through offsets. Parse builds an instance from the GSUB and optional GDEF table
 * offsets. CollectLookups picks a script/language system and turns the enabled feature tags into
 * lookup indices, which ApplyLookups then runs in ascending index order over the run. At each
 * position a lookup's subtables are tried until one matches, and contextual subtables call back
 * into ApplyLookup for nested lookups. Lookups, coverage tables and class definitions are parsed
 * on first use and cached by index or absolute offset, so shaping mutates those caches.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Fonts
{
    /// <summary>OpenType glyph substitution (GSUB), e.g. Arabic contextual forms.</summary>
    public sealed class OpenTypeShaper
    {
        /// <summary>
        /// Whole font file; every offset held or computed in this class is absolute within this
        /// array.
        /// </summary>
        private readonly sbyte[] font;

        /// <summary>
        /// Absolute offset of the GSUB table; the script, feature and lookup list offsets are
        /// derived from its header fields at +4, +6 and +8.
        /// </summary>
        private readonly int gsub;

        private readonly int scriptList;

        private readonly int featureList;

        private readonly int lookupList;

        /// <summary>
        /// Number of lookups in the lookup list; CollectLookups and GetLookup ignore indices at or
        /// above it.
        /// </summary>
        private readonly int lookupCount;

        private readonly Map<int?, Lookup> lookupCache = new HashMap<int?, Lookup>();

        /// <summary>
        /// GDEF glyph class definitions; null when there is no GDEF or its class table offset is 0,
        /// and then Lookup.Skips never skips anything.
        /// </summary>
        private ClassDef gdef;

        private ClassDef markAttachClasses;

        /// <summary>
        /// One coverage map per GDEF mark glyph set, indexed by mark filtering set number; null
        /// unless the GDEF minor version is 2 or more and the set table offset is nonzero.
        /// </summary>
        private List<Map<int?, int?>> markSets;

        /// <summary>
        /// Coverage maps from glyph id to coverage index, keyed by absolute table offset so
        /// subtables sharing one coverage table parse it once.
        /// </summary>
        private readonly Map<int?, Map<int?, int?>> coverages = new HashMap<int?, Map<int?, int?>>();

        private readonly Map<int?, ClassDef> classDefs = new HashMap<int?, ClassDef>();

        private OpenTypeShaper(sbyte[] data, int gsubOffset, int gdefOffset)
        {
            this.font = data;
            this.gsub = gsubOffset;
            this.scriptList = gsubOffset + this.U16(gsubOffset + 4);
            this.featureList = gsubOffset + this.U16(gsubOffset + 6);
            this.lookupList = gsubOffset + this.U16(gsubOffset + 8);
            this.lookupCount = this.U16(this.lookupList);
            if (gdefOffset > 0)
            {
                // GDEF header: glyph class def offset at +4, mark attach class def at +10 and,
                // from minor version 2, the mark glyph sets offset at +12; all are relative to the
                // GDEF start, and 0 means absent.
                int glyphClassOffset = this.U16(gdefOffset + 4);
                this.gdef = glyphClassOffset == 0 ? null : new ClassDef(this, gdefOffset + glyphClassOffset);
                int markAttachOffset = this.U16(gdefOffset + 10);
                this.markAttachClasses = markAttachOffset == 0 ? null : new ClassDef(this, gdefOffset + markAttachOffset);
                if (this.U16(gdefOffset + 2) >= 2)
                {
                    int markSetsOffset = this.U16(gdefOffset + 12);
                    if (markSetsOffset != 0)
                    {
                        int markSetTable = gdefOffset + markSetsOffset;
                        int markSetCount = this.U16(markSetTable + 2);
                        this.markSets = new ArrayList<Map<int?, int?>>(markSetCount);
                        for (int i = 0; i < markSetCount; i++)
                        {
                            // Mark set coverage offsets are 32-bit and relative to the mark glyph
                            // sets table, unlike the 16-bit offsets used elsewhere.
                            this.markSets.Add(this.ReadCoverage(markSetTable + (int)this.U32(markSetTable + 4 + i * 4)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each value in tables holds that table's offset in its first element. Returns null when
        /// there is no GSUB entry or when reading the headers throws a RuntimeException. A missing
        /// GDEF entry passes 0, which the constructor treats as no GDEF.
        /// </summary>
        public static OpenTypeShaper Parse(sbyte[] font, Map<string, int[]> tables)
        {
            int[] gsubEntry = tables.Get(baa.bgq.aWo());
            if (gsubEntry == null)
            {
                return null;
            }
            int[] gdefEntry = tables.Get(baa.bgq.aWX());
            try
            {
                return new OpenTypeShaper(font, gsubEntry[0], gdefEntry == null ? 0 : gdefEntry[0]);
            }
            catch (RuntimeException ignored)
            {
                _ = ignored;
                return null;
            }
        }

        /// <summary>
        /// Maps lookup index to the feature value that enabled it; the TreeMap keeps ascending
        /// index order, which is the order ApplyLookups runs them. Example: a feature with value 1
        /// listing lookups 5 and 2 yields {2:1, 5:1}. If a later feature with value 3 also lists
        /// lookup 2, that lookup keeps value 1, because the first feature to reach a lookup wins.
        /// </summary>
        private TreeMap<int?, int?> CollectLookups(string script, string language, Map<string, int?> features)
        {
            TreeMap<int?, int?> lookups = new TreeMap<int?, int?>();
            int langSys = this.FindLangSys(script, language);
            if (langSys < 0)
            {
                return lookups;
            }

            int requiredFeature = this.U16(langSys + 2);
            int featureIndexCount = this.U16(langSys + 4);
            List<int?> featureIndices = new ArrayList<int?>(featureIndexCount + 1);
            // 0xffff means no required feature. The required feature is queued first but, like the
            // others, contributes only when its tag is enabled in features.
            if (requiredFeature != 0xffff)
            {
                featureIndices.Add(requiredFeature);
            }

            for (int i = 0; i < featureIndexCount; i++)
            {
                featureIndices.Add(this.U16(langSys + 6 + i * 2));
            }

            int featureCount = this.U16(this.featureList);
            foreach (int? featureIndex in featureIndices)
            {
                int index = featureIndex.Value;
                // Feature indices past the feature list count are ignored rather than read past
                // the list.
                if (index >= featureCount)
                {
                    continue;
                }

                // Feature records are 6 bytes: a 4-byte tag, then a 16-bit offset to the feature
                // table relative to the feature list.
                int record = this.featureList + 2 + index * 6;
                string tag = this.Tag(record);
                int? value = features.Get(tag);
                // An absent tag and value 0 both mean disabled. Any other value is carried along
                // and later used as the 1-based choice for alternate substitution.
                if (!value.HasValue || value.Value == 0)
                {
                    continue;
                }

                int feature = this.featureList + this.U16(record + 4);
                int lookupIndexCount = this.U16(feature + 2);
                for (int i = 0; i < lookupIndexCount; i++)
                {
                    int lookupIndex = this.U16(feature + 4 + i * 2);
                    if (lookupIndex < this.lookupCount && !lookups.ContainsKey(lookupIndex))
                    {
                        lookups.Put(lookupIndex, value);
                    }
                }
            }
            return lookups;
        }

        /// <summary>
        /// Returns the absolute offset of a LangSys table, or -1. Candidates are tried in order:
        /// the requested script, then the tags from baa.bgq.aoS() and baa.bgq.aor(). Within a found
        /// script, a matching language record wins, otherwise the script's default LangSys; a
        /// script with neither falls through to the next candidate.
        /// </summary>
        private int FindLangSys(string script, string language)
        {
            foreach (string scriptTag in new string[] { script, baa.bgq.aoS(), baa.bgq.aor() })
            {
                int scriptTable = this.FindScript(scriptTag);
                if (scriptTable < 0)
                {
                    continue;
                }

                if (language != null)
                {
                    int langSysCount = this.U16(scriptTable + 2);
                    for (int i = 0; i < langSysCount; i++)
                    {
                        // LangSys records are 6 bytes, a tag then an offset relative to the script
                        // table; the default LangSys offset is at +0 and the record count at +2.
                        int record = scriptTable + 4 + i * 6;
                        if (JString.Equals(this.Tag(record), language))
                        {
                            return scriptTable + this.U16(record + 4);
                        }
                    }
                }
                int defaultLangSys = this.U16(scriptTable);
                if (defaultLangSys != 0)
                {
                    return scriptTable + defaultLangSys;
                }
            }
            return -1;
        }

        private int FindScript(string script)
        {
            // A null script yields -1, so FindLangSys moves on to its fallback tags.
            if (script == null)
            {
                return -1;
            }

            int scriptCount = this.U16(this.scriptList);
            for (int i = 0; i < scriptCount; i++)
            {
                int record = this.scriptList + 2 + i * 6;
                if (JString.Equals(this.Tag(record), script))
                {
                    return this.scriptList + this.U16(record + 4);
                }
            }

            return -1;
        }

        /// <summary>
        /// Looks only for an explicit LangSys record under this exact script; unlike FindLangSys it
        /// uses no fallback script and ignores the default LangSys.
        /// </summary>
        public bool HasLanguage(string script, string language)
        {
            int scriptTable = this.FindScript(script);
            if (scriptTable < 0 || language == null)
            {
                return false;
            }

            int langSysCount = this.U16(scriptTable + 2);
            for (int i = 0; i < langSysCount; i++)
            {
                if (JString.Equals(this.Tag(scriptTable + 4 + i * 6), language))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when enabling the feature with value 1 yields at least one valid lookup index under
        /// the chosen LangSys; it does not check whether any subtable would match a glyph.
        /// </summary>
        public bool HasFeature(string script, string language, string feature)
        {
            Map<string, int?> map = new HashMap<string, int?>();
            map.Put(feature, 1);
            return !this.CollectLookups(script, language, map).IsEmpty();
        }

        /// <summary>True if every glyph in glyphs would be substituted by feature.</summary>
        public bool SubstitutesAll(string script, string language, string feature, int[] glyphs)
        {
            Map<string, int?> map = new HashMap<string, int?>();
            map.Put(feature, 1);
            TreeMap<int?, int?> lookups = this.CollectLookups(script, language, map);
            if (lookups.IsEmpty())
            {
                return false;
            }

            // Each glyph is shaped alone in a one-glyph run. It counts as substituted if the run
            // ends with a different length (deletion or expansion) or a different id. An empty
            // glyphs array returns true once any lookup exists.
            foreach (int id in glyphs)
            {
                List<Glyph> run = new ArrayList<Glyph>(1);
                run.Add(new Glyph(id, 0, 1));
                this.ApplyLookups(run, lookups);
                if (run.Size() == 1 && run.Get(0).id == id)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Rewrites run in place: ids change, glyphs are inserted or removed, and start/end ranges
        /// merge when glyphs combine.
        /// </summary>
        public void Shape(List<Glyph> run, string script, string language, Map<string, int?> features)
        {
            TreeMap<int?, int?> lookups = this.CollectLookups(script, language, features);
            if (!lookups.IsEmpty())
            {
                this.ApplyLookups(run, lookups);
            }
        }

        private void ApplyLookups(List<Glyph> run, TreeMap<int?, int?> lookups)
        {
            foreach (Map.Entry<int?, int?> entry in lookups.EntrySet())
            {
                Lookup lookup = this.GetLookup(entry.GetKey().Value);
                if (lookup == null)
                {
                    continue;
                }

                int alternate = entry.GetValue().Value;
                // Reverse chaining lookups walk the run from the end, so each substitution sees
                // unchanged glyphs after it as lookahead. This covers type 8 directly, or an
                // extension whose first subtable names type 8. Their return values are ignored.
                if (lookup.type == 8 || (lookup.type == 7 && lookup.subtables.Length > 0 && this.U16(lookup.subtables[0] + 2) == 8))
                {
                    for (int i = run.Size() - 1; i >= 0; i--)
                    {
                        if (!lookup.Skips(run.Get(i).id))
                        {
                            this.ApplyLookup(lookup, run, i, alternate);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < run.Size(); i++)
                    {
                        if (!lookup.Skips(run.Get(i).id))
                        {
                            int sizeBefore = run.Size();
                            int consumed = this.ApplyLookup(lookup, run, i, alternate);
                            if (consumed > 0)
                            {
                                // Skips what the match consumed, adjusted by the size change, so
                                // the same lookup does not reprocess glyphs it produced. Example:
                                // a three-glyph ligature at i=2 returns 1 and shrinks the run by
                                // 2, so i += max(0, 0-2) = 0 and the loop resumes at i=3, just
                                // after the ligature. A multiple substitution that grows the run
                                // by 2 gives i += 2.
                                i += JMath.Max(0, consumed - 1 + (run.Size() - sizeBefore));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tries subtables in order and returns the first positive count; 0 means no subtable
        /// matched at this position.
        /// </summary>
        private int ApplyLookup(Lookup lookup, List<Glyph> run, int index, int alternate)
        {
            foreach (int subtable in lookup.subtables)
            {
                int consumed = this.ApplySubtable(lookup, subtable, run, index, alternate);
                if (consumed > 0)
                {
                    return consumed;
                }
            }

            return 0;
        }

        private int ApplySubtable(Lookup lookup, int subtable, List<Glyph> run, int index, int alternate)
        {
            int type = lookup.type;
            // Extension subtables store the real lookup type at +2 and, at +4, a 32-bit offset
            // relative to the extension subtable; the rest of the switch works on that target.
            if (type == 7)
            {
                type = this.U16(subtable + 2);
                subtable += (int)this.U32(subtable + 4);
            }

            Glyph glyph = run.Get(index);
            switch (type)
            {
                case 1:
                {
                    int format = this.U16(subtable);
                    int? coverageIndex = this.Coverage(subtable + this.U16(subtable + 2)).Get(glyph.id);
                    if (!coverageIndex.HasValue)
                    {
                        return 0;
                    }
                    // Format 1 adds a signed 16-bit delta and wraps to 16 bits: id 5 with stored
                    // 0xFFFF becomes 4. Format 2 reads a substitute array at +6, indexed by
                    // coverage index.
                    glyph.id = format == 1 ? (glyph.id + (short)this.U16(subtable + 4)) & 0xffff : this.U16(subtable + 6 + coverageIndex.Value * 2);
                    return 1;
                }
                case 2:
                {
                    int? coverageIndex = this.Coverage(subtable + this.U16(subtable + 2)).Get(glyph.id);
                    // Coverage indices at or beyond the sequence count stored at +4 are treated as
                    // no match.
                    if (!coverageIndex.HasValue || coverageIndex.Value >= this.U16(subtable + 4))
                    {
                        return 0;
                    }
                    int sequence = subtable + this.U16(subtable + 6 + coverageIndex.Value * 2);
                    int sequenceLength = this.U16(sequence);
                    // An empty sequence deletes the glyph; its end is folded into the preceding
                    // glyph so that glyph's range still spans the removed characters.
                    if (sequenceLength == 0)
                    {
                        run.Remove(index);
                        if (index > 0)
                        {
                            run.Get(index - 1).end = JMath.Max(run.Get(index - 1).end, glyph.end);
                        }
                        return 1;
                    }
                    glyph.id = this.U16(sequence + 2);
                    // The first output reuses the existing Glyph; the rest are inserted right
                    // after it, each with the same start and end.
                    for (int i = 1; i < sequenceLength; i++)
                    {
                        run.Add(index + i, new Glyph(this.U16(sequence + 2 + i * 2), glyph.start, glyph.end));
                    }
                    return 1;
                }
                case 3:
                {
                    int? coverageIndex = this.Coverage(subtable + this.U16(subtable + 2)).Get(glyph.id);
                    if (!coverageIndex.HasValue || coverageIndex.Value >= this.U16(subtable + 4))
                    {
                        return 0;
                    }
                    int alternateSet = subtable + this.U16(subtable + 6 + coverageIndex.Value * 2);
                    int alternateCount = this.U16(alternateSet);
                    // The feature value picks a 1-based alternate clamped to the available count:
                    // value 0 or 1 picks the first, and value 5 with three alternates picks the
                    // third.
                    int choice = JMath.Min(JMath.Max(alternate, 1), alternateCount) - 1;
                    if (alternateCount == 0)
                    {
                        return 0;
                    }
                    glyph.id = this.U16(alternateSet + 2 + choice * 2);
                    return 1;
                }
                case 4:
                {
                    int? coverageIndex = this.Coverage(subtable + this.U16(subtable + 2)).Get(glyph.id);
                    if (!coverageIndex.HasValue || coverageIndex.Value >= this.U16(subtable + 4))
                    {
                        return 0;
                    }
                    int ligatureSet = subtable + this.U16(subtable + 6 + coverageIndex.Value * 2);
                    int ligatureCount = this.U16(ligatureSet);
                    for (int i = 0; i < ligatureCount; i++)
                    {
                        // Ligatures are tried in stored order and the first whose components all
                        // match wins. Component ids start at +4 and cover components 2..n, because
                        // the covered glyph itself is the first component.
                        int ligature = ligatureSet + this.U16(ligatureSet + 2 + i * 2);
                        int componentCount = this.U16(ligature + 2);
                        if (componentCount == 0)
                        {
                            continue;
                        }
                        int[] positions = new int[componentCount];
                        positions[0] = index;
                        bool matched = true;
                        for (int k = 1; k < componentCount && matched; k++)
                        {
                            // Next steps over glyphs the lookup flags ignore, so components need
                            // not be adjacent in the run.
                            int next = this.Next(lookup, run, positions[k - 1]);
                            matched = next >= 0 && run.Get(next).id == this.U16(ligature + 4 + (k - 1) * 2);
                            positions[k] = next;
                        }
                        if (matched)
                        {
                            glyph.id = this.U16(ligature);
                            // Components are removed from the highest position down so the earlier
                            // recorded positions stay valid, and the ligature's range grows to
                            // cover every component.
                            for (int k = componentCount - 1; k >= 1; k--)
                            {
                                Glyph component = run.Get(positions[k]);
                                glyph.start = JMath.Min(glyph.start, component.start);
                                glyph.end = JMath.Max(glyph.end, component.end);
                                run.Remove(positions[k]);
                            }
                            return 1;
                        }
                    }
                    return 0;
                }
                case 5:
                    return this.ApplyContext(lookup, subtable, run, index);
                case 6:
                    return this.ApplyChainContext(lookup, subtable, run, index);
                case 8:
                {
                    int? coverageIndex = this.Coverage(subtable + this.U16(subtable + 2)).Get(glyph.id);
                    if (!coverageIndex.HasValue)
                    {
                        return 0;
                    }
                    // Layout: coverage offset at +2, backtrack count at +4 followed by backtrack
                    // coverage offsets, then lookahead count and offsets, then substitute count
                    // and glyph ids. All coverage offsets are relative to the subtable.
                    int backtrackCount = this.U16(subtable + 4);
                    int cursor = subtable + 6;
                    int position = index;
                    for (int i = 0; i < backtrackCount; i++)
                    {
                        position = this.Previous(lookup, run, position);
                        if (position < 0 || !this.Coverage(subtable + this.U16(cursor + i * 2)).ContainsKey(run.Get(position).id))
                        {
                            return 0;
                        }
                    }
                    cursor += backtrackCount * 2;
                    int lookaheadCount = this.U16(cursor);
                    position = index;
                    for (int i = 0; i < lookaheadCount; i++)
                    {
                        position = this.Next(lookup, run, position);
                        if (position < 0 || !this.Coverage(subtable + this.U16(cursor + 2 + i * 2)).ContainsKey(run.Get(position).id))
                        {
                            return 0;
                        }
                    }
                    cursor += 2 + lookaheadCount * 2;
                    // A coverage index beyond the substitute count leaves the id unchanged but
                    // still returns 1.
                    if (coverageIndex.Value < this.U16(cursor))
                    {
                        glyph.id = this.U16(cursor + 2 + coverageIndex.Value * 2);
                    }
                    return 1;
                }
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Contextual substitution. Formats 1 and 2 pick a rule set by coverage index or by the
        /// first glyph's class, then try each rule until one matches. Format 3 has a single rule,
        /// given as one coverage table per input glyph. A match runs nested lookups through
        /// ApplySequenceLookups and returns its span.
        /// </summary>
        private int ApplyContext(Lookup lookup, int subtable, List<Glyph> run, int index)
        {
            int format = this.U16(subtable);
            int gid = run.Get(index).id;
            if (format == 1 || format == 2)
            {
                Map<int?, int?> encoding = this.Coverage(subtable + this.U16(subtable + 2));
                int? coverageIndex = encoding.Get(gid);
                if (!coverageIndex.HasValue)
                {
                    return 0;
                }
                ClassDef classes = format == 2 ? this.GetClassDef(subtable + this.U16(subtable + 4)) : null;
                int setIndex = format == 2 ? classes.Of(gid) : coverageIndex.Value;
                // Rule set count and offsets are at +4/+6 in format 1 and at +6/+8 in format 2,
                // which has its class def offset at +4; a 0 offset means no rules for that index.
                int setCount = this.U16(subtable + (format == 2 ? 6 : 4));
                if (setIndex >= setCount)
                {
                    return 0;
                }
                int setOffset = this.U16(subtable + (format == 2 ? 8 : 6) + setIndex * 2);
                if (setOffset == 0)
                {
                    return 0;
                }
                int ruleSet = subtable + setOffset;
                int ruleCount = this.U16(ruleSet);
                for (int i = 0; i < ruleCount; i++)
                {
                    int rule = ruleSet + this.U16(ruleSet + 2 + i * 2);
                    int glyphCount = this.U16(rule);
                    int substCount = this.U16(rule + 2);
                    // Rule layout: input count, substitution count, then count-1 input values
                    // (ids, or classes in format 2), then 4-byte substitution records.
                    int[] ids = this.MatchInput(lookup, run, index, glyphCount, rule + 4, classes, 0);
                    if (ids != null)
                    {
                        return this.ApplySequenceLookups(run, ids, rule + 4 + (glyphCount - 1) * 2, substCount);
                    }
                }
            }
            else if (format == 3)
            {
                int glyphCount = this.U16(subtable + 2);
                int substCount = this.U16(subtable + 4);
                int[] ids = this.MatchInputCoverage(lookup, run, index, glyphCount, subtable, subtable + 6);
                if (ids == null)
                {
                    return 0;
                }
                return this.ApplySequenceLookups(run, ids, subtable + 6 + glyphCount * 2, substCount);
            }
            return 0;
        }

        /// <summary>
        /// Chained contextual substitution, like ApplyContext except that each rule also has
        /// backtrack glyphs matched backward from index and lookahead glyphs matched forward from
        /// the last input position. Format 2 uses separate class defs for backtrack, input and
        /// lookahead, while format 1 compares raw ids.
        /// </summary>
        private int ApplyChainContext(Lookup lookup, int subtable, List<Glyph> run, int index)
        {
            int format = this.U16(subtable);
            int gid = run.Get(index).id;
            if (format == 1 || format == 2)
            {
                Map<int?, int?> encoding = this.Coverage(subtable + this.U16(subtable + 2));
                int? coverageIndex = encoding.Get(gid);
                if (!coverageIndex.HasValue)
                {
                    return 0;
                }
                ClassDef backtrack = null;
                ClassDef input = null;
                ClassDef lookahead = null;
                int cls = coverageIndex.Value;
                int setTable;
                if (format == 2)
                {
                    backtrack = this.GetClassDef(subtable + this.U16(subtable + 4));
                    input = this.GetClassDef(subtable + this.U16(subtable + 6));
                    lookahead = this.GetClassDef(subtable + this.U16(subtable + 8));
                    cls = input.Of(gid);
                    setTable = subtable + 10;
                }
                else
                {
                    setTable = subtable + 4;
                }

                if (cls >= this.U16(setTable))
                {
                    return 0;
                }
                int setOffset = this.U16(setTable + 2 + cls * 2);
                if (setOffset == 0)
                {
                    return 0;
                }

                int ruleSet = subtable + setOffset;
                int ruleCount = this.U16(ruleSet);
                for (int i = 0; i < ruleCount; i++)
                {
                    // Chain rule layout: backtrack count and values, input count and count-1
                    // values, lookahead count and values, then substitution count and records;
                    // cursor walks these variable-length parts in order.
                    int cursor = ruleSet + this.U16(ruleSet + 2 + i * 2);
                    int backtrackCount = this.U16(cursor);
                    int backtrackStart = cursor + 2;
                    cursor += 2 + backtrackCount * 2;
                    int inputCount = this.U16(cursor);
                    int inputStart = cursor + 2;
                    cursor += 2 + (inputCount - 1) * 2;
                    int lookaheadCount = this.U16(cursor);
                    int lookaheadStart = cursor + 2;
                    cursor += 2 + lookaheadCount * 2;
                    int substCount = this.U16(cursor);
                    int[] ids = this.MatchInput(lookup, run, index, inputCount, inputStart, input, 0);
                    if (ids != null && this.MatchSequence(lookup, run, index, -1, backtrackCount, backtrackStart, backtrack) && this.MatchSequence(lookup, run, ids[ids.Length - 1], 1, lookaheadCount, lookaheadStart, lookahead))
                    {
                        return this.ApplySequenceLookups(run, ids, cursor + 2, substCount);
                    }
                }
            }
            else if (format == 3)
            {
                // Format 3 stores a coverage offset for every input glyph including the first, so
                // the cursor skips inputCount entries here, not inputCount-1.
                int cursor = subtable + 2;
                int backtrackCount = this.U16(cursor);
                int backtrackStart = cursor + 2;
                cursor += 2 + backtrackCount * 2;
                int inputCount = this.U16(cursor);
                int inputStart = cursor + 2;
                cursor += 2 + inputCount * 2;
                int lookaheadCount = this.U16(cursor);
                int lookaheadStart = cursor + 2;
                cursor += 2 + lookaheadCount * 2;
                int substCount = this.U16(cursor);
                int[] ids = this.MatchInputCoverage(lookup, run, index, inputCount, subtable, inputStart);
                if (ids == null)
                {
                    return 0;
                }
                int position = index;
                for (int i = 0; i < backtrackCount; i++)
                {
                    position = this.Previous(lookup, run, position);
                    if (position < 0 || !this.Coverage(subtable + this.U16(backtrackStart + i * 2)).ContainsKey(run.Get(position).id))
                    {
                        return 0;
                    }
                }
                position = ids[ids.Length - 1];
                for (int i = 0; i < lookaheadCount; i++)
                {
                    position = this.Next(lookup, run, position);
                    if (position < 0 || !this.Coverage(subtable + this.U16(lookaheadStart + i * 2)).ContainsKey(run.Get(position).id))
                    {
                        return 0;
                    }
                }
                return this.ApplySequenceLookups(run, ids, cursor + 2, substCount);
            }
            return 0;
        }

        /// <summary>
        /// Returns the run positions of the input sequence, starting with index, or null if a later
        /// component is missing or differs. When classes is null the stored values are compared
        /// with raw ids, otherwise with class numbers. A count of 0 or 1 returns just {index}.
        /// </summary>
        private int[] MatchInput(Lookup lookup, List<Glyph> run, int index, int count, int sequence, ClassDef classes, int reserved)
        {
            int[] ids = new int[JMath.Max(count, 1)];
            ids[0] = index;
            for (int k = 1; k < count; k++)
            {
                int next = this.Next(lookup, run, ids[k - 1]);
                if (next < 0)
                {
                    return null;
                }
                int expected = this.U16(sequence + (k - 1) * 2);
                if ((classes == null ? run.Get(next).id : classes.Of(run.Get(next).id)) != expected)
                {
                    return null;
                }
                ids[k] = next;
            }
            return ids;
        }

        /// <summary>
        /// Like MatchInput, but checks each position, including index, against its own coverage
        /// table; a count of 0 returns null.
        /// </summary>
        private int[] MatchInputCoverage(Lookup lookup, List<Glyph> run, int index, int count, int subtable, int coverageOffsets)
        {
            if (count == 0 || !this.Coverage(subtable + this.U16(coverageOffsets)).ContainsKey(run.Get(index).id))
            {
                return null;
            }

            int[] ids = new int[count];
            ids[0] = index;
            for (int k = 1; k < count; k++)
            {
                int next = this.Next(lookup, run, ids[k - 1]);
                if (next < 0 || !this.Coverage(subtable + this.U16(coverageOffsets + k * 2)).ContainsKey(run.Get(next).id))
                {
                    return null;
                }
                ids[k] = next;
            }
            return ids;
        }

        /// <summary>
        /// Walks count non-skipped glyphs from start (exclusive) in direction, backward when
        /// negative, and compares each with the stored value list, whose values are ordered nearest
        /// first.
        /// </summary>
        private bool MatchSequence(Lookup lookup, List<Glyph> run, int start, int direction, int count, int sequence, ClassDef classes)
        {
            int position = start;
            for (int i = 0; i < count; i++)
            {
                position = direction < 0 ? this.Previous(lookup, run, position) : this.Next(lookup, run, position);
                if (position < 0)
                {
                    return false;
                }
                int expected = this.U16(sequence + i * 2);
                if ((classes == null ? run.Get(position).id : classes.Of(run.Get(position).id)) != expected)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Nested lookups run at stored positions; positions after one that grew or shrank the run
        /// are shifted by the size change. Returns how many run slots the match spanned before the
        /// nested lookups ran, at least 1; callers add the size change.
        /// </summary>
        private int ApplySequenceLookups(List<Glyph> list, int[] ids, int records, int count)
        {
            int last = ids[ids.Length - 1];
            // positions is a working copy shifted as nested lookups change the run size, while ids
            // keeps the originally matched positions for the returned span. Example: with ids
            // {1,2,3}, a nested multiple substitution at sequence index 0 that adds two glyphs
            // moves positions to {1,4,5}.
            int[] positions = (int[])ids.Clone();
            for (int i = 0; i < count; i++)
            {
                // Each substitution record is 4 bytes: a sequence index into the matched
                // positions, then a lookup index. Nested lookups always use alternate 1.
                int idx = this.U16(records + i * 4);
                int li = this.U16(records + i * 4 + 2);
                Lookup nested = this.GetLookup(li);
                if (nested == null || idx >= positions.Length)
                {
                    continue;
                }

                int sizeBefore = list.Size();
                int position = positions[idx];
                if (position < 0 || position >= list.Size())
                {
                    continue;
                }
                this.ApplyLookup(nested, list, position, 1);
                int delta = list.Size() - sizeBefore;
                if (delta != 0)
                {
                    for (int m = idx + 1; m < positions.Length; m++)
                    {
                        positions[m] += delta;
                    }
                    last += delta;
                }
            }
            // Example: ids {2,4}, with a skipped glyph at position 3, returns 3.
            return JMath.Max(1, ids[ids.Length - 1] - ids[0] + 1);
        }

        /// <summary>
        /// Returns the first position after index whose glyph the lookup does not skip, or -1 at
        /// the end of the run.
        /// </summary>
        private int Next(Lookup lookup, List<Glyph> run, int index)
        {
            for (int i = index + 1; i < run.Size(); i++)
            {
                if (!lookup.Skips(run.Get(i).id))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Mirror of Next walking backward; returns -1 when no earlier unskipped glyph remains.
        /// </summary>
        private int Previous(Lookup lookup, List<Glyph> run, int index)
        {
            for (int i = index - 1; i >= 0; i--)
            {
                if (!lookup.Skips(run.Get(i).id))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Parses lookups lazily from the 16-bit offsets in the lookup list and caches them;
        /// out-of-range indices return null, which callers skip.
        /// </summary>
        private Lookup GetLookup(int index)
        {
            if (index < 0 || index >= this.lookupCount)
            {
                return null;
            }
            Lookup lookup = this.lookupCache.Get(index);
            if (lookup == null)
            {
                lookup = new Lookup(this, this.lookupList + this.U16(this.lookupList + 2 + index * 2));
                this.lookupCache.Put(index, lookup);
            }
            return lookup;
        }

        private Map<int?, int?> Coverage(int offset)
        {
            Map<int?, int?> encoding = this.coverages.Get(offset);
            if (encoding == null)
            {
                encoding = this.ReadCoverage(offset); this.coverages.Put(offset, encoding);
            }
            return encoding;
        }

        /// <summary>
        /// Maps each glyph from ColorGlyphs.Coverage to its position in that array, which serves as
        /// the coverage index; if a glyph repeats, its last position wins.
        /// </summary>
        private Map<int?, int?> ReadCoverage(int offset)
        {
            int[] glyphs = ColorGlyphs.Coverage(this.font, offset);
            Map<int?, int?> map = new HashMap<int?, int?>(glyphs.Length * 2);
            for (int i = 0; i < glyphs.Length; i++)
            {
                map.Put(glyphs[i], i);
            }
            return map;
        }

        /// <summary>
        /// Caches parsed class defs by absolute offset, like Coverage does for coverage tables.
        /// </summary>
        private ClassDef GetClassDef(int offset)
        {
            ClassDef classDef = this.classDefs.Get(offset);
            if (classDef == null)
            {
                classDef = new ClassDef(this, offset);
                this.classDefs.Put(offset, classDef);
            }
            return classDef;
        }

        /// <summary>
        /// Reads a 4-byte tag; ISO-8859-1 maps each byte to one char, so tags compare as plain
        /// strings.
        /// </summary>
        private string Tag(int offset)
        {
            return JString.NewString(this.font, offset, 4, StandardCharsets.ISO_8859_1);
        }

        private int U16(int offset)
        {
            return ColorGlyphs.U16(this.font, offset);
        }

        /// <summary>
        /// Masks to the unsigned 32-bit value; callers cast it back to int when using it as an
        /// offset.
        /// </summary>
        private long U32(int offset)
        {
            return ColorGlyphs.U32(this.font, offset) & 0xffffffffL;
        }

        /// <summary>Glyph id with its range of original source characters.</summary>
        public sealed class Glyph
        {
            public int id;

            /// <summary>
            /// start and end merge by min/max when glyphs combine or are deleted, so the range
            /// spans the source ranges of every glyph folded into this one.
            /// </summary>
            public int start;

            public int end;

            public Glyph(int id, int start, int end)
            {
                this.id = id;
                this.start = start;
                this.end = end;
            }
        }

        /// <summary>A GSUB lookup: collected subtable offsets and its lookup flags.</summary>
        public sealed class Lookup
        {
            public readonly OpenTypeShaper outer__;

            public readonly int type;

            public readonly int flag;

            public readonly int[] subtables;

            public readonly int markFilteringSet;

            /// <summary>
            /// Reads the type at +0, the flags at +2, the subtable count at +4 and then 16-bit
            /// subtable offsets relative to the lookup. The mark filtering set index follows the
            /// offsets only when flag bit 0x10 is set; otherwise it is -1.
            /// </summary>
            public Lookup(OpenTypeShaper outer__, int at)
            {
                this.outer__ = outer__;
                int i = outer__.U16(at);
                this.flag = outer__.U16(at + 2);
                int n = outer__.U16(at + 4);
                this.subtables = new int[n];
                for (int j = 0; j < n; j++)
                {
                    this.subtables[j] = at + outer__.U16(at + 6 + j * 2);
                }
                this.type = i;
                this.markFilteringSet = (this.flag & 0x10) != 0 ? outer__.U16(at + 6 + n * 2) : -1;
            }

            /// <summary>
            /// Decides whether matching steps over a glyph. Nothing is skipped when there are no
            /// GDEF classes or when no flag bit in 0xff1e is set. Class 1 glyphs are skipped under
            /// bit 0x2 and class 2 under bit 0x4. Class 3 glyphs are skipped under bit 0x8, else
            /// tested against the mark filtering set, else against the mark attachment class in the
            /// flag's high byte.
            /// </summary>
            public bool Skips(int glyph)
            {
                if ((this.flag & 0xff1e) == 0 || this.outer__.gdef == null)
                {
                    return false;
                }

                int glyphClass = this.outer__.gdef.Of(glyph);
                if ((glyphClass == 1 && (this.flag & 0x2) != 0) || (glyphClass == 2 && (this.flag & 0x4) != 0))
                {
                    return true;
                }

                if (glyphClass == 3)
                {
                    if ((this.flag & 0x8) != 0)
                    {
                        return true;
                    }
                    if (this.markFilteringSet >= 0 && this.outer__.markSets != null)
                    {
                        // A mark filtering set index past the available sets skips every class 3
                        // glyph. When a filtering set applies, the attachment type check is never
                        // reached.
                        return this.markFilteringSet >= this.outer__.markSets.Size() ||
                            !this.outer__.markSets.Get(this.markFilteringSet).ContainsKey(glyph);
                    }

                    int markAttachType = (this.flag >> 8) & 0xff;
                    if (markAttachType != 0 && this.outer__.markAttachClasses != null)
                    {
                        return !(this.outer__.markAttachClasses.Of(glyph) == markAttachType);
                    }
                }
                return false;
            }
        }

        /// <summary>Glyph class definition table (formats 1 and 2); glyphs not listed are class 0.</summary>
        public sealed class ClassDef
        {
            public readonly OpenTypeShaper outer__;

            internal readonly Map<int?, int?> classes;

            /// <summary>
            /// Expands the whole table into a map up front. Format 1: start glyph at +2, count at
            /// +4, then one class per consecutive glyph. Format 2: 6-byte ranges of start,
            /// inclusive end and class, so a range 10..12 with class 3 maps 10, 11 and 12 to 3, and
            /// a later overlapping range overwrites an earlier one. Any other format leaves the map
            /// empty.
            /// </summary>
            public ClassDef(OpenTypeShaper outer__, int at)
            {
                this.outer__ = outer__;
                this.classes = new HashMap<int?, int?>();
                int i = outer__.U16(at);
                if (i == 1)
                {
                    int j = outer__.U16(at + 2);
                    int n = outer__.U16(at + 4);
                    for (int k = 0; k < n; k++)
                    {
                        this.classes.Put(j + k, outer__.U16(at + 6 + k * 2));
                    }
                }
                else if (i == 2)
                {
                    int ranges = outer__.U16(at + 2);
                    for (int r = 0; r < ranges; r++)
                    {
                        int j = at + 4 + r * 6;
                        int n = outer__.U16(j);
                        int end = outer__.U16(j + 2);
                        int cls = outer__.U16(j + 4);
                        for (int m = n; m <= end; m++)
                        {
                            this.classes.Put(m, cls);
                        }
                    }
                }
            }

            public int Of(int glyph)
            {
                int? l = this.classes.Get(glyph);
                if (!l.HasValue)
                {
                    return 0;
                }
                return l.Value;
            }
        }
    }
}
