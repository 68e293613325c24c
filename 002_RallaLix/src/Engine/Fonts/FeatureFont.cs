/*
 * Wraps a base font with OpenType feature values, a language, a kerning flag and an identity key,
 * and turns text into positioned glyph ids. Shape maps each code point to a glyph through a cached
 * glyph-vector lookup and lets the shaper rework that list for the detected script. It then adds
 * TrueType kerning and widths and scales them by the point size. VerticalGlyph runs the same
 * shaper on one character with a vertical feature forced on. Equality and hashing extend the
 * inherited Font versions with the key.
 */
using RallaLix.Awt;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Fonts;

/// <summary>
/// A font that carries OpenType feature settings and shapes text runs over a base font.
/// </summary>
public sealed class FeatureFont : Font
{
    private const long serialVersionUID = 1L;

    /// <summary>
    /// Shared context for glyph lookups in GlyphCodeOf, with a null transform and antialiasing and
    /// fractional metrics off.
    /// </summary>
    private static readonly FontRenderContext FRC = new FontRenderContext(null, false, false);

    public static readonly string[] DEFAULT_FEATURES = new string[]
    {
        OTTags.CONTEXTUAL_LIGATURES,
        OTTags.DISCRETIONARY_LIGATURES,
        OTTags.STYLISTIC_ALTERNATIVES,
        OTTags.HISTORICAL_FORMS,
        OTTags.LOCALIZED_FORMS,
        OTTags.DEFAULTS_IGNORABLE,
        OTTags.MISSING_GLYPH
    };

    private readonly Font baseFont;
    private readonly OpenTypeShaper shaper;
    private readonly TrueType tt;
    /// <summary>
    /// A tag counts as enabled only when its value is non-null and positive. The map is handed to
    /// the shaper as it stands.
    /// </summary>
    private readonly Map<string, int?> features;
    private readonly string language;
    private readonly bool kerning;
    private readonly string key;
    /// <summary>
    /// Maps code point to glyph id and is shared by every call. A code point with no glyph is
    /// cached as 0.
    /// </summary>
    private readonly Map<int?, int?> glyphCache = Collections.SynchronizedMap(new HashMap<int?, int?>());

    public FeatureFont(
        Font base_, TrueType tt, OpenTypeShaper shaper,
        Map<string, int?> features, string language, bool kerning, string key)
        : base(base_)
    {
        baseFont = base_; this.tt = tt; this.shaper = shaper;
        this.features = features; this.language = language; this.kerning = kerning; this.key = key;
    }

    public Font Base_() => baseFont;

    public string FeatureKey() => key;

    public bool Kerning() => kerning;

    public bool IsOn(string tag)
    {
        int? on = features.Get(tag);
        return on != null && on > 0;
    }

    public SortedSet<string> EnabledFeatures()
    {
        // TreeSet keeps the enabled tags in sorted order.
        SortedSet<string> set = new TreeSet<string>();
        foreach (Map.Entry<string, int?> e in features.EntrySet())
        {
            if (e.GetValue() != null && e.GetValue() > 0) set.Add(e.GetKey());
        }
        return set;
    }

    /// <summary>
    /// Checks the Latin script first, then the default script, for this font's language. Without a
    /// shaper it is always false.
    /// </summary>
    public bool HasFeature(string tag) =>
        shaper != null && (shaper.HasFeature(OTTags.ROMAN, language, tag) || shaper.HasFeature(OTTags.DEFAULT_SCRIPT, language, tag));

    /// <summary>
    /// The shaping result for a text run — glyph ids with logical cluster boundaries, advances in
    /// points, and kerning — or null when the run is not shaped here.
    /// </summary>
    public Run Shape(string text)
    {
        // Returns null for missing TrueType data, null or empty text, or text that
        // TrueType.NeedsShaping flags, so callers must handle null.
        if (tt == null || text == null || JString.IsEmpty(text) || TrueType.NeedsShaping(text)) return null;

        List<OpenTypeShaper.Glyph> work = new ArrayList<OpenTypeShaper.Glyph>(JString.Length(text));
        // Steps by code point, so a surrogate pair becomes one glyph spanning two chars: U+1F600
        // at index 0 gives start 0, end 2.
        for (int i = 0; i < JString.Length(text);)
        {
            int cp = JString.CodePointAt(text, i);
            int n = JCharacter.CharCount(cp);
            work.Add(new OpenTypeShaper.Glyph(GlyphCodeOf(cp), i, i + n));
            i += n;
        }

        // The glyph list is read back after shaping, so its size is taken again below rather than
        // assumed from the text.
        if (shaper != null) shaper.Shape(work, Script(text), language, features);

        int count = work.Size();
        int[] ids = new int[count];
        int[] starts = new int[count];
        int[] ends = new int[count];
        for (int i = 0; i < count; i++)
        {
            OpenTypeShaper.Glyph g = work.Get(i);
            ids[i] = g.id; starts[i] = g.start; ends[i] = g.end;
        }

        // kern[i] adjusts the gap after glyph i. The copy is capped at count-1 entries, so the
        // last glyph always gets 0 and a short kerning array leaves zeros.
        int[] kern = new int[count];
        if (kerning && count > 1)
        {
            int[] k = tt.ShapedKerning(ids);
            if (k != null) JSystem.Arraycopy(k, 0, kern, 0, JMath.Min(k.Length, count - 1));
        }

        float size = GetSize2D();
        float[] advances = new float[count];
        float[] units = new float[count];
        float width = 0;
        for (int i = 0; i < count; i++)
        {
            // Only glyph id 0 covering exactly one char is checked against the space table. A
            // match keeps its table width and gets id -1 as a marker.
            float pua = ids[i] == 0 ? TrueTypeSpaceResolution(text, starts[i], ends[i]) : -1f;
            if (pua >= 0)
            {
                ids[i] = -1;
                // Table widths are em fractions and become thousandths of an em, e.g. U+2009 gives
                // 0.2, which becomes 200 units.
                units[i] = pua * 1000f;
            }
            else
            {
                units[i] = tt.GetGlyphWidth(ids[i]) + kern[i];
            }
            // Converts thousandths of an em to points, e.g. 500 units at 12 pt gives 6 pt.
            advances[i] = units[i] * size / 1000f;
            width += advances[i];
        }

        return new Run(ids, starts, ends, advances, units, width);
    }

    /// <summary>
    /// The glyph substituted for a vertical-writing character by the vertical alternates or rotation
    /// feature, or -1 when the feature does not apply.
    /// </summary>
    public int VerticalGlyph(string ch)
    {
        // Returns -1 without TrueType data or a shaper, or for empty input. Only the first code
        // point is shaped.
        if (tt == null || shaper == null || JString.IsEmpty(ch)) return -1;
        int cp = JString.CodePointAt(ch, 0);
        List<OpenTypeShaper.Glyph> one = new ArrayList<OpenTypeShaper.Glyph>(1);
        one.Add(new OpenTypeShaper.Glyph(GlyphCodeOf(cp), 0, JString.Length(ch)));
        // Copies the features so forcing the vertical tag leaves this font's own map unchanged.
        Map<string, int?> featureSet = new TreeMap<string, int?>(features);
        // Vertical alternates are used unless the font lacks them but has vertical rotation, in
        // which case rotation is used.
        featureSet.Put(HasFeature(OTTags.VERTICAL_ALTERNATIVES) || !HasFeature(OTTags.VERTICAL_ROTATION)
            ? OTTags.VERTICAL_ALTERNATIVES : OTTags.VERTICAL_ROTATION, 1);
        shaper.Shape(one, Script(ch), language, featureSet);
        // Any result other than exactly one glyph yields -1.
        return one.Size() != 1 ? -1 : one.Get(0).id;
    }

    /// <summary>
    /// The width, as a fraction of an em, of a single Unicode space character, or -1 for any other text.
    /// </summary>
    private static float TrueTypeSpaceResolution(string cs, int a, int b)
    {
        // Only single-char clusters can be spaces here.
        if (b - a != 1) return -1;
        char ch = JString.CharAt(cs, a);
        switch (ch)
        {
            case '\u0020': case '\u00a0': case '\u202f': case '\u205f':
                if (ch == 0x205f) return 0.22222222f;
                // U+0020 and U+00A0 give 0.25, U+202F gives 0.125 and U+205F 0.2222 of an em.
                return 0.125f * (ch == 0x202f ? 1 : 2);
            case '\u2000': case '\u2002': return 0.5f;
            case '\u2001': case '\u2003': case '\u3000': return 1f;
            case '\u2004': return 0.33333334f;
            case '\u2009': return 0.2f;
            case '\u2005': case '\u2007': case '\u2008': return 0.25f;
            case '\u2006': return 0.16666667f;
            case '\u200a': return 0.0625f;
            default: return -1f;
        }
    }

    /// <summary>
    /// Builds a glyph vector for the code point with FRC and takes its first glyph code, or 0 when
    /// it has none, then caches the result.
    /// </summary>
    private int GlyphCodeOf(int cp)
    {
        int? got = glyphCache.Get(cp);
        if (got == null)
        {
            GlyphVector gv = CreateGlyphVector(FRC, JString.NewString(JCharacter.ToChars(cp)));
            got = gv.GetNumGlyphs() > 0 ? gv.GetGlyphCode(0) : 0;
            glyphCache.Put(cp, got);
        }
        return got.Value;
    }

    /// <summary>Derives a script tag from the first character of a supported script.</summary>
    public static string Script(string text)
    {
        // Scans code points in order and skips any whose script lookup throws. It returns the tag
        // of the first character in a listed script, so digits or punctuation before it are passed
        // over. Empty text or no listed script gives the default script tag.
        for (int i = 0; i < JString.Length(text);)
        {
            int cp = JString.CodePointAt(text, i);
            i += JCharacter.CharCount(cp);
            JCharacter.UnicodeScript sc;
            try { sc = JCharacter.UnicodeScriptOf(cp); } catch (IllegalArgumentException) { continue; }
            if (sc == JCharacter.UnicodeScript.LATIN) return OTTags.ROMAN;
            if (sc == JCharacter.UnicodeScript.CYRILLIC) return OTTags.CYRILLIC;
            if (sc == JCharacter.UnicodeScript.GREEK) return OTTags.GREEK;
            if (sc == JCharacter.UnicodeScript.HAN) return OTTags.KANJI;
            if (sc == JCharacter.UnicodeScript.HIRAGANA || sc == JCharacter.UnicodeScript.KATAKANA) return OTTags.KANA;
            if (sc == JCharacter.UnicodeScript.HANGUL) return OTTags.HANGUL;
            if (sc == JCharacter.UnicodeScript.ARMENIAN) return OTTags.ARMENIAN;
            if (sc == JCharacter.UnicodeScript.GEORGIAN) return OTTags.GEORGIAN;
            if (sc == JCharacter.UnicodeScript.HEBREW) return OTTags.HEBREW;
            if (sc == JCharacter.UnicodeScript.ARABIC) return OTTags.ARABIC;
            if (sc == JCharacter.UnicodeScript.THAI) return OTTags.THAI;
            if (sc == JCharacter.UnicodeScript.BOPOMOFO) return OTTags.BOPOMOFO;
        }
        return OTTags.DEFAULT_SCRIPT;
    }

    /// <summary>
    /// Two instances are equal only if the inherited Font equality holds and their keys match.
    /// </summary>
    public override bool Equals(object o) =>
        o is FeatureFont && base.Equals(o) && JString.Equals(key, ((FeatureFont)o).key);

    /// <summary>
    /// Mixes the key's hash into the inherited one, so objects equal under Equals hash alike.
    /// </summary>
    public override int GetHashCode() => base.GetHashCode() * 31 + JObject.HashCodeOf(key);

    /// <summary>The shaping result for one run; <c>ends</c> is the logical cluster boundary per glyph.</summary>
    public sealed class Run
    {
        /// <summary>
        /// Parallel arrays with one entry per glyph. An id of -1 marks a space whose width came
        /// from the space table.
        /// </summary>
        public readonly int[] glyphs;
        public readonly int[] starts;
        public readonly int[] ends;
        public readonly float[] advances;
        /// <summary>
        /// Widths in thousandths of an em, while advances and width are in points.
        /// </summary>
        public readonly float[] units;
        public readonly float width;

        public Run(int[] glyphs, int[] starts, int[] ends, float[] advances, float[] units, float width)
        {
            this.glyphs = glyphs; this.starts = starts; this.ends = ends;
            this.advances = advances; this.units = units; this.width = width;
        }
    }
}
