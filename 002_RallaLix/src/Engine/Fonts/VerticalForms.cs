using RallaLix.Java.Util;

namespace RallaLix.Engine.Fonts
{
    /// <summary>
    /// The vertical-writing forms of a font: the single substitutions of the lookups of its GSUB
    /// 'vert' feature.
    /// </summary>
    public sealed class VerticalForms
    {
        /// <summary>
        /// GSUB lookup type 1 is single substitution; type 7 is an extension that wraps a subtable
        /// of another type behind a 32-bit offset.
        /// </summary>
        private const int SINGLE_SUBSTITUTION = 1;
        private const int EXTENSION_SUBSTITUTION = 7;

        // glyph id -> vertical form
        private readonly Map<int?, int?> forms = new HashMap<int?, int?>();

        private VerticalForms()
        {
        }

        /// <returns>the vertical form of the glyph, or the glyph itself when it has none</returns>
        public int Of(int glyph)
        {
            int? form = forms.Get(glyph);
            return form.HasValue ? form.Value : glyph;
        }

        /// <returns>the forms of the font, or null when it has none</returns>
        public static VerticalForms Parse(sbyte[] font, Map<string, int[]> tables)
        {
            int[] gsubTable = tables.Get("GSUB");
            if (gsubTable == null)
            {
                return null;
            }
            VerticalForms vf = new VerticalForms();
            // The first entry is taken as the table's offset in the font; every GSUB offset below
            // is relative to a table start, not to the file.
            int gsub = gsubTable[0];
            // After the 4-byte version, the header holds 16-bit offsets to the ScriptList,
            // FeatureList and LookupList, in that order.
            int featureList = gsub + ColorGlyphs.U16(font, gsub + 6);
            int lookupList = gsub + ColorGlyphs.U16(font, gsub + 8);
            int featureCount = ColorGlyphs.U16(font, featureList);
            for (int i = 0; i < featureCount; i++)
            {
                // A FeatureRecord is a 4-byte tag and a 2-byte offset, after the 2-byte count;
                // record 3 starts at featureList + 20.
                int record = featureList + 2 + i * 6;
                // Every 'vert' record is read, whatever script uses it; glyphs mapped again by a
                // shared lookup are dropped by the first-wins rule.
                if (font[record] != 'v' || font[record + 1] != 'e' || font[record + 2] != 'r' || font[record + 3] != 't')
                {
                    continue;
                }
                int feature = featureList + ColorGlyphs.U16(font, record + 4);
                int lookupIndexCount = ColorGlyphs.U16(font, feature + 2);
                for (int j = 0; j < lookupIndexCount; j++)
                {
                    int index = ColorGlyphs.U16(font, feature + 4 + j * 2);
                    vf.ReadLookup(font, lookupList + ColorGlyphs.U16(font, lookupList + 2 + index * 2));
                }
            }
            // Having no substitutions is reported as null, the same as having no GSUB.
            return vf.forms.IsEmpty() ? null : vf;
        }

        private void ReadLookup(sbyte[] font, int lookup)
        {
            int type = ColorGlyphs.U16(font, lookup);
            int subtableCount = ColorGlyphs.U16(font, lookup + 4);
            for (int k = 0; k < subtableCount; k++)
            {
                int subtable = lookup + ColorGlyphs.U16(font, lookup + 6 + k * 2);
                int subtableType = type;
                if (subtableType == EXTENSION_SUBSTITUTION)
                {
                    // The extension subtable holds the wrapped type at 2 and, at 4, a 32-bit
                    // offset relative to the extension subtable itself.
                    subtableType = ColorGlyphs.U16(font, subtable + 2);
                    subtable += ColorGlyphs.U32(font, subtable + 4);
                }
                if (subtableType != SINGLE_SUBSTITUTION)
                {
                    continue;
                }
                int format = ColorGlyphs.U16(font, subtable);
                int[] coverage = ColorGlyphs.Coverage(font, subtable + ColorGlyphs.U16(font, subtable + 2));
                for (int c = 0; c < coverage.Length; c++)
                {
                    int form;
                    // The delta is signed: glyph 100 with a stored 0xFFFE becomes 98, and glyph 1
                    // with the same delta wraps to 65535.
                    if (format == 1)
                    {
                        // the form is the glyph plus a delta, modulo 65536
                        form = (coverage[c] + (short)ColorGlyphs.U16(font, subtable + 4)) & 0xFFFF;
                    }
                    else if (format == 2 && c < ColorGlyphs.U16(font, subtable + 4))
                    {
                        // Substitutes run parallel to coverage order; covered glyphs past their
                        // count get no form.
                        form = ColorGlyphs.U16(font, subtable + 6 + c * 2);
                    }
                    else
                    {
                        continue;
                    }
                    // an earlier lookup takes precedence
                    if (!forms.ContainsKey(coverage[c]))
                    {
                        forms.Put(coverage[c], form);
                    }
                }
            }
        }
    }
}
