/*
 * Parses one sfnt font face (TrueType outlines, CFF-flavoured OpenType, or one member of a
 * collection) from cached bytes, then answers width, glyph-mapping, kerning and subsetting queries
 * about it. The constructor splits the path into file name, collection index and style.
 * ProcessFont then fetches the bytes, and ReadFont reads the table directory, names,
 * head/hhea/maxp/OS/2/post values, advance widths and character maps in a fixed order, because
 * each step uses fields set by the one before. The layout methods run text through a Font's
 * GlyphVector and turn the result into GlyphItem lists. Color, vertical-form and shaper data are
 * parsed lazily, once each, under a lock on the instance.
 */
using System;
using RallaLix.Awt;
using RallaLix.Engine.Util;
using RallaLix.Java.Lang;
using RallaLix.Java.Text;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Fonts
{
    /// <summary>
    /// Reads TrueType and OpenType fonts, including font collections,
    /// and produces subsets of them for embedding.
    /// </summary>
    public sealed class TrueType
    {
        /// <summary>
        /// True when the table directory holds both COLR and CPAL, or both SVG and OS/2. Since
        /// &amp;&amp; binds tighter than ||, each pair is tested as a unit. ReadGlobalTables
        /// refuses fonts without OS/2, so for a fully loaded font the second pair comes down to the
        /// SVG table alone. Returns false while tables is null, as when ProcessFont got no bytes.
        /// </summary>
        public bool HasColorTables()
        {
            return tables != null
                   && (tables.ContainsKey(JString.Intern("COLR"))
                       && tables.ContainsKey(JString.Intern("CPAL"))
                       || tables.ContainsKey(JString.Intern("SVG "))
                       && tables.ContainsKey(JString.Intern("OS/2")));
        }

        public ColorGlyphs GetColorGlyphs(FontCache fontCache)
        {
            lock (this)
            {
                if (!colorLoaded)
                {
                    // The flag is set before parsing, so a null result or a parse exception is
                    // stored and never retried; later calls just return the stored value under the
                    // same lock.
                    colorLoaded = true;
                    if (HasColorTables() && fontFile != null)
                    {
                        try
                        {
                            sbyte[] bytes = fontFile.GetBytes(fontCache.fileCache, true);
                            // ColorGlyphs.Parse receives the whole file bytes together with the
                            // table directory, whose offsets count from the start of those bytes,
                            // also for a collection member.
                            colorGlyphs = bytes == null ? null : ColorGlyphs.Parse(bytes, tables);
                        }
                        catch (Exception)
                        {
                            //ignore missing/bad colr tables for now.
                            colorGlyphs = null;
                        }
                    }
                }

                return colorGlyphs;
            }
        }

        public VerticalForms GetVerticalForms(FontCache fontCache)
        {
            lock (this)
            {
                if (!verticalFormsLoaded)
                {
                    // Same one-shot loading as GetColorGlyphs, gated on a GSUB table being present
                    // instead of on the color tables.
                    verticalFormsLoaded = true;
                    if (tables != null && tables.ContainsKey(TABLE_GSUB)
                        && fontFile != null)
                    {
                        try
                        {
                            sbyte[] bytes = fontFile.GetBytes(fontCache.fileCache, true);
                            verticalForms = bytes == null ? null : VerticalForms.Parse(bytes, tables);
                        }
                        catch (Exception)
                        {
                            //ignore a missing/bad GSUB vert feature for now.
                            verticalForms = null;
                        }
                    }
                }

                return verticalForms;
            }
        }

        public OpenTypeShaper GetShaper(FontCache fontCache)
        {
            lock (this)
            {
                if (!semanticPresenceLoaded)
                {
                    // Set first like the other lazy flags, so a font without GSUB, or with a GSUB
                    // that fails to parse, yields null on every call.
                    semanticPresenceLoaded = true;

                    if (tables != null && tables.ContainsKey(TABLE_GSUB)
                        && fontFile != null)
                    {
                        try
                        {
                            sbyte[] bytes = fontFile.GetBytes(fontCache.fileCache, true);
                            shaper = bytes == null ? null : OpenTypeShaper.Parse(bytes, tables);
                        }
                        catch (Exception)
                        {
                            shaper = null;
                        }
                    }
                }

                return shaper;
            }
        }

        /// <summary>
        /// generic tags for most fonts.
        /// </summary>
        private const string TABLE_CMAP = "cmap";

        /// <summary>
        /// Four-byte sfnt table tags used as keys of tables; "CFF " keeps its trailing space
        /// because every tag is exactly four characters.
        /// </summary>
        private const string TABLE_HMTX = "hmtx";
        private const string TABLE_TTCF = "ttcf";
        private const string TABLE_NAME = "name";
        private const string TABLE_POST = "post";
        private const string TABLE_HHEA = "hhea";
        private const string TABLE_HEAD = "head";
        private const string TABLE_CFF = "CFF ";
        private const string TABLE_OS2 = "OS/2";
        private const string TABLE_MAXP = "maxp";
        public const string KERN = "kern";
        private const string TABLE_GPOS = "GPOS";
        private const string TABLE_GSUB = "GSUB";
        private const string TABLE_GDEF = "GDEF";

        /// <summary>
        /// The symbol encoding from PDF specification
        /// </summary>
        public const string PDF = "PDF";

        /// <summary>
        /// This constant is used to specify the composite UCS-2 encoding.
        /// </summary>
        public const string UNICODE = "Identity-H";

        /// <summary>
        /// Glyph codes from this value on are invisible
        /// </summary>
        private const int NOTDEF = 65534;

        /// <summary>
        /// Maps each tag from the selected face's directory to {offset, length}. Offsets count from
        /// the start of the whole file, so a collection member's tables are reached without adding
        /// direntry. Filled only by ReadFont.
        /// </summary>
        private HashMap<string, int[]> tables;
        private string path;
        /// <summary>
        /// The path with its style suffix and anything after the .ttf/.ttc extension removed; this
        /// is the key handed to the file cache.
        /// </summary>
        private string orgFontName;
        /// <summary>
        /// Text after the extension and one separator character, parsed by ReadFont as the
        /// collection index; empty for single-font files.
        /// </summary>
        private string suffix = "";
        /// <summary>
        /// Byte offset of the selected face's table directory. It stays 0 unless a collection index
        /// is given, and GetFaceBytes treats 0 as "return the file unchanged".
        /// </summary>
        private int direntry;
        public string fontName;
        /// <summary>
        /// Records for name IDs 4, 1 and 2 respectively, kept in name-table order; the getters read
        /// only the text column.
        /// </summary>
        private string[][] fullName;
        private string[][] familyName;
        private string[][] styleName;
        /// <summary>
        /// The trailing ",Bold", ",Italic" or ",BoldItalic" cut from the path by the constructor,
        /// else empty; it is appended to the IOException messages.
        /// </summary>
        public string style = "";
        public bool isMonospaced;
        public double italicAngle;

        /// <summary>
        /// Starts true, but ReadCMaps resets it to false and sets it again only when a (3,0) symbol
        /// subtable is listed. It then decides whether lookups go to cmap10 or cmap31.
        /// </summary>
        public bool decoFont = true;

        /// <summary>
        /// Set by CheckCff when a "CFF " table exists, with cffOffset holding that table's absolute
        /// offset; it routes subsetting to CffFontSubsetter.
        /// </summary>
        public bool cff;
        protected internal int cffOffset;

        /// <summary>
        /// Values copied from fixed-layout tables by ReadGlobalTables; head.resolution (units per
        /// em) scales every width and metric in this class.
        /// </summary>
        public Head head = new Head();

        protected internal Hhea hhea = new Hhea();
        public Os2 os2 = new Os2();
        /// <summary>
        /// Advance widths in thousandths of an em, one per long horizontal metric; glyphs past its
        /// end share the last entry through GetGlyphWidth.
        /// </summary>
        protected internal int[] widthsTable;
        /// <summary>
        /// Glyph count from maxp, or 65536 when maxp is missing; it is passed to both kerning
        /// readers.
        /// </summary>
        private int numGlyphs;

        /// <summary>
        /// Font compatible with PDF encoding
        /// </summary>
        protected internal HashMap<int?, int[]> cmap10;

        /// <summary>
        /// Font with unicode characters
        /// </summary>
        protected internal HashMap<int?, int[]> cmap31;
        /// <summary>
        /// Code point to glyph index from the (3,10) format 12 subtable. It holds BMP codes too,
        /// but GetMetricsTT only consults it above U+FFFF.
        /// </summary>
        protected internal HashMap<int?, int?> cmapUSC;
        /// <summary>
        /// Merged kern and GPOS pair data; null when the cache turns kerning off or when neither
        /// table yields horizontal pairs.
        /// </summary>
        protected internal RallaLix.Engine.Fonts.Kerning.KerningData kerning;

        /// <summary>
        /// Cache item owning the font bytes; every lazy loader and subsetter rereads the bytes
        /// through it instead of this object keeping them.
        /// </summary>
        protected internal RallaLix.Engine.Cache.CachedItem fontFile;
        private ColorGlyphs colorGlyphs;
        private bool colorLoaded; //for now, load the tables lazily
        private VerticalForms verticalForms;
        private bool verticalFormsLoaded;
        private OpenTypeShaper shaper;
        private bool semanticPresenceLoaded;
        /// <summary>
        /// Per-byte table for symbol fonts; GetUsedGlyphs records the entry for each byte code as
        /// that glyph's source character.
        /// </summary>
        protected internal char[] unicodeDiffs = new char[256];
        protected internal int[] xwidths = new int[256];
        protected internal string[] differences = new string[256];

        /// <summary>
        /// Shared by GetWidth and ProcessLigatures so both lay text out with the same context: a
        /// null transform and both boolean flags set.
        /// </summary>
        private static readonly FontRenderContext MetricsContext = new FontRenderContext(null, true, true);

        /// <summary>
        /// Single generator behind RandomSubsetTag.
        /// </summary>
        private static readonly RallaLix.Java.Util.Random Rnd = new RallaLix.Java.Util.Random();

        /// <summary>
        /// Reader over the bytes being parsed; ReadFont creates it and closes it in its finally
        /// block.
        /// </summary>
        private BytesReader fontReader;
        /// <summary>
        /// OS/2 table version; it decides how far ReadGlobalTables can read into that table.
        /// </summary>
        public int version;

        /// <summary>
        /// 26^6 = 308915776, the number of distinct six-letter tags GetSubsetTag can produce, so a
        /// seed taken modulo this value always maps to a full tag.
        /// </summary>
        private const int SUBSET_TAG_RANGE = 308915776;
        /// <summary>
        /// Added to the seed before the modulo in SubsetTag; a seed of 0 yields "ABCDEF+" (see
        /// GetSubsetTag).
        /// </summary>
        private const int SUBSET_TAG_OFFSET = 494265;

        /// <summary>Creates a new TrueType font.</summary>
        /// <param name="cache">font cache</param>
        /// <param name="path">Path to TrueType font. It specifies either as absolute or as relative path.</param>
        /// <exception cref="System.IO.IOException">Exception while reading the TrueType data</exception>
        public TrueType(FontCache cache, string path) : base()
        {
            // Example: for "fonts/a.ttc,1,Bold", StripStyle removes ",Bold" and StripExtension
            // keeps "fonts/a.ttc". That makes suffix "1" and style ",Bold". A plain "a.ttf" leaves
            // both empty. path keeps the full string.
            this.path = path;
            string orgFont = path;
            string newName = StripStyle(orgFont);
            orgFontName = StripExtension(newName);
            if (JString.Length(orgFontName) < JString.Length(newName))
            {
                // The + 1 skips the separator after the extension, such as the comma in "a.ttc,1".
                suffix = newName.Substring(JString.Length(orgFontName) + 1);
            }

            if (JString.Length(newName) < JString.Length(orgFont))
            {
                style = orgFont.Substring(JString.Length(newName));
            }

            // Must run after suffix and style are set, since ReadFont parses suffix and the error
            // messages include style. It throws IOException for unreadable or unsupported data.
            ProcessFont(cache);
        }

        /// <summary>
        /// Collects the glyphs a subset must contain, keyed by glyph code, each item carrying its
        /// width and source characters. With embedAll the text is replaced by every character the
        /// active cmaps map. Symbol fonts work per low byte of each char. Other fonts walk code
        /// points, keep the first item per glyph, then merge the layout items passed in codes,
        /// which must be non-null on that path.
        /// </summary>
        public HashMap<int?, GlyphItem> GetUsedGlyphs(string text, HashSet<GlyphItem> codes, bool embedAll)
        {
            HashMap<int?, GlyphItem> usedGlyphs = new HashMap<int?, GlyphItem>();
            if (embedAll)
            {
                text = GetAllChars();
            }

            int orgLength = JString.Length(text);
            int[] metrics = null;
            if (IsDecoFont())
            {
                for (int k = 0; k < orgLength; k++)
                {
                    // Only the low byte is used, so U+F041 and U+0041 both look up code 0x41; a
                    // later char mapping to the same glyph replaces the earlier item.
                    int c = JString.CharAt(text, k) & 255;

                    metrics = GetMetricsTT(c);
                    if (metrics != null)
                    {
                        GlyphItem item = new GlyphItem();
                        item.glyphCode = metrics[0];
                        if (c < unicodeDiffs.Length)
                        {
                            item.AddGlyphComponent(unicodeDiffs[c]);
                        }

                        item.width = metrics[1];
                        usedGlyphs.Put(metrics[0], item);
                    }
                }

                // The caller's items are copied in only when the text is empty, so the glyph list
                // comes from layout alone in that case.
                if (orgLength == 0 && codes != null && codes.Size() > 0)
                {
                    foreach (GlyphItem entry in codes.ToArray(new GlyphItem[codes.Size()]))
                    {
                        usedGlyphs.Put(entry.glyphCode, entry);
                    }
                }
            }
            else
            {
                for (int k = 0; k < orgLength; )
                {
                    int c = JString.CodePointAt(text, k);
                    // Advances by one or two UTF-16 units, so a surrogate pair is looked up as one
                    // code point.
                    k += JCharacter.CharCount(c);

                    metrics = GetMetricsTT(c);
                    if (metrics != null)
                    {
                        int glyphCode = metrics[0];
                        int? key = glyphCode;
                        if (!usedGlyphs.ContainsKey(key))
                        {
                            GlyphItem item = new GlyphItem();
                            item.glyphCode = glyphCode;
                            item.width = metrics[1];
                            item.AddGlyphComponent(c);
                            // Only GetMetricsTT's supplementary branch returns four elements;
                            // element 3 packs the surrogate pair as high << 16 | low.
                            if (metrics.Length == 4)
                            {
                                item.utf32 = metrics[3];
                            }

                            usedGlyphs.Put(key, item);
                        }
                    }
                }

                GlyphItem[] fromLigatures = codes.ToArray(new GlyphItem[codes.Size()]);
                // Counts how often each identical (glyph, characters) item occurs among the layout
                // items; the count breaks ties below between competing items for one glyph.
                System.Collections.Generic.Dictionary<string, int> frequencies = new System.Collections.Generic.Dictionary<string, int>();
                for (int i = 0; i < fromLigatures.Length; i++)
                {
                    string mangled = Mangle(fromLigatures[i]);
                    int prior;
                    frequencies[mangled] = frequencies.TryGetValue(mangled, out prior) ? prior + 1 : 1;
                }

                for (int i = 0; i < fromLigatures.Length; i++)
                {
                    GlyphItem item = fromLigatures[i];
                    GlyphItem old = usedGlyphs.Get(item.glyphCode);
                    // Replaces the stored item when the new one scores higher, or scores the same
                    // but occurs more often. Example: the text gave glyph 50 from one char that
                    // the cmap maps to 50 (weight 2). A layout item for glyph 50 built from two
                    // chars weighs 1, so it loses.
                    int diff = old == null ? 0 : CompareWeights(item) - CompareWeights(old);
                    if (old == null || diff > 0 || (diff == 0 && Frequency(frequencies, item) > Frequency(frequencies, old)))
                    {
                        usedGlyphs.Put(item.glyphCode, item);
                    }
                }
            }

            return usedGlyphs;
        }

        /// <summary>
        /// Builds a key from the glyph code, JString.ValueOf(255) and the comma-joined source
        /// characters, so items with the same glyph and the same characters count as one in the
        /// frequency table.
        /// </summary>
        private static string Mangle(GlyphItem glyphItem)
        {
            return glyphItem.glyphCode + JString.ValueOf(255) + (glyphItem.chars == null ? "" : string.Join(",", glyphItem.chars));
        }

        private static int Frequency(System.Collections.Generic.Dictionary<string, int> frequencies, GlyphItem glyphItem)
        {
            int n;
            // An item never counted gets frequency 0.
            return !frequencies.TryGetValue(Mangle(glyphItem), out n) ? 0 : n;
        }

        // very rough score, looking at correspondence with length
        // of the source sequence
        private int CompareWeights(GlyphItem glyphItem)
        {
            if (glyphItem.chars == null)
            {
                // An item without characters gets the lowest score.
                return 0;
            }

            if (glyphItem.chars.Length == 1)
            {
                int[] metrics = GetMetricsTT(glyphItem.chars[0]);
                // Scores 2 when a single character maps straight to this glyph through the cmap,
                // the strongest sign that the pairing matches the font.
                if (metrics != null && metrics[0] == glyphItem.glyphCode)
                {
                    return 2;
                }
            }

            foreach (int c in glyphItem.chars)
            {
                // A format character (Unicode category Cf, such as a zero-width joiner) anywhere
                // in the sequence drops the score to 0; any other sequence scores 1.
                if (JCharacter.GetType(c) == JCharacter.FORMAT)
                {
                    return 0;
                }
            }

            return 1;
        }

        /// <summary>Returns the mapped text for the glyph codes.</summary>
        /// <returns>The mapped text</returns>
        public string ConvertToString(int[] glx, bool arabic)
        {
            // Reverse-maps glyph codes to text by testing every cmap entry against every glyph, so
            // the cost is cmap size times glyph count. When several codes map to one glyph, the
            // one visited last in map order wins, and unmatched glyphs produce no character.
            // Symbol fonts use cmap10 and others cmap31; with neither, the result is empty.
            HashMap<int?, int[]> cmap = null;
            int[] mapping = new int[glx.Length];
            for (int i = 0; i < mapping.Length; i++)
            {
                mapping[i] = 0;
            }

            if (!decoFont && cmap31 != null)
            {
                cmap = cmap31;
            }

            if (decoFont && cmap10 != null)
            {
                cmap = cmap10;
            }

            if (cmap == null)
            {
                return string.Empty;
            }

            foreach (Map.Entry<int?, int[]> item in cmap.EntrySet())
            {
                int? uni = item.GetKey();
                int[] gl = item.GetValue();
                if (gl != null)
                {
                    for (int i = 0; i < glx.Length; i++)
                    {
                        if (gl[0] == glx[i])
                        {
                            mapping[i] = uni.Value;
                        }
                    }
                }
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < mapping.Length; i++)
            {
                // A mapping left at 0 means no code was found for that glyph, and nothing is
                // appended.
                if (mapping[i] != 0)
                {
                    sb.Append((char) mapping[i]);
                }
            }

            return sb.ToString();
        }

        /// <summary>Returns the mapped unicode character for the given glyph code (reverse mapping)
        /// </summary>
        /// <param name="glx">The glyph code for the given character</param>
        /// <returns>The character value under unicode</returns>
        public int GetCharByCode(int glx)
        {
            // Linear search through cmap31 and then cmap10 for the first code, in map iteration
            // order, whose glyph equals glx; 0 means no code maps to it.
            if (cmap31 != null)
            {
                foreach (Map.Entry<int?, int[]> item in cmap31.EntrySet())
                {
                    int[] gl = item.GetValue();
                    if (gl != null && gl[0] == glx)
                    {
                        return item.GetKey().Value;
                    }
                }
            }

            if (cmap10 != null)
            {
                foreach (Map.Entry<int?, int[]> item in cmap10.EntrySet())
                {
                    int[] gl = item.GetValue();
                    if (gl != null && gl[0] == glx)
                    {
                        return item.GetKey().Value;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// For non-symbol fonts, drops default-ignorable characters and turns space-like characters
        /// the font cannot map into plain spaces. Null text and symbol-font text come back
        /// unchanged. The first loop finds the first character needing attention; if there is none,
        /// the same string is returned without copying. Works per UTF-16 unit.
        /// </summary>
        public string NormalizeText(string text)
        {
            if (text == null || decoFont)
            {
                return text;
            }

            int length = JString.Length(text);
            int i = 0;
            for (; i < length; i++)
            {
                if (CachedType1FontMetrics.IsDefaultIgnorable(JString.CharAt(text, i))
                    || CachedType1FontMetrics.IsSpaceLike(JString.CharAt(text, i)))
                {
                    break;
                }
            }

            if (i == length)
            {
                return text;
            }

            StringBuilder buf = new StringBuilder(length);
            // Characters before the first hit need no change, so they are copied in one step.
            buf.Append(text, 0, i);
            for (; i < length; i++)
            {
                char c = JString.CharAt(text, i);
                if (!CachedType1FontMetrics.IsDefaultIgnorable(c))
                {
                    // A space-like character the font maps is kept; one without a glyph becomes
                    // U+0020.
                    buf.Append(CachedType1FontMetrics.IsSpaceLike(c) && GetMetricsTT(c) == null ? ' ' : c);
                }
            }

            return buf.ToString();
        }

        /// <summary>Converts given text to the format with hex encoding</summary>
        /// <param name="text">The text to be converted</param>
        /// <returns>The converted string with the hex codes of the glyphs.</returns>
        public string ConvertToHex(string text)
        {
            // Emits each mapped character's glyph code as AsHex digits, four per glyph up to
            // 0xFFFF; characters the font cannot map are dropped silently. Glyphs 3 and 18 give
            // "00030012".
            StringBuilder sb = new StringBuilder();
            int length = JString.Length(text);
            int[] metrics = null;
            //there is glyph redirection
            if (IsDecoFont())
            {
                for (int k = 0; k < length; k++)
                {
                    // Symbol fonts use only the low byte of each char, matching the masked keys of
                    // cmap10.
                    metrics = GetMetricsTT(JString.CharAt(text, k) & 255);
                    if (metrics != null)
                    {
                        sb.Append(AsHex(metrics[0]));
                    }
                }
            }
            else
            {
                int k = 0;
                while (k < length)
                {
                    int c = JString.CodePointAt(text, k);
                    k += JCharacter.CharCount(c);

                    metrics = GetMetricsTT(c);
                    if (metrics != null)
                    {
                        sb.Append(AsHex(metrics[0]));
                    }
                }
            }

            return sb.ToString();
        }

        public bool HasGlyphs(string text)
        {
            // True when every code point has an entry in cmapUSC, in cmap31, or (only when cmap31
            // is absent) in cmap10. Empty text returns true.
            int k = 0;
            while (k < JString.Length(text))
            {
                int c = JString.CodePointAt(text, k);
                k += JCharacter.CharCount(c);
                if ((cmapUSC == null ||
                     !cmapUSC.ContainsKey(c)) &&
                    (cmap31 == null ||
                     !cmap31.ContainsKey(c)) &&
                    (cmap31 != null ||
                     cmap10 == null ||
                     !cmap10.ContainsKey(c)))
                {
                    return false;
                }
            }

            return true;
        }

        public bool HasUTF32Map()
        {
            return cmapUSC != null;
        }

        public sbyte[] GetOptimizedFontBytes(FontCache fontCache, HashMap<int?, GlyphItem> usedGlyphs)
        {
            sbyte[] src;
            sbyte[] dest;
            // CFF fonts go through CffFontSubsetter with the used glyph codes and direntry; if it
            // throws IOException, the unsubsetted file bytes are returned instead. TrueType
            // outlines go through TrueTypeWriter, and without a cache item the result is null.
            if (fontFile != null && cff)
            {
                src = fontFile.GetBytes(fontCache.fileCache, true);
                try
                {
                    dest = CffFontSubsetter.Subset(src, direntry, usedGlyphs.KeySet());
                }
                catch (System.IO.IOException)
                {
                    dest = src;
                }
            }
            else
            {
                if (fontFile != null)
                {
                    src = fontFile.GetBytes(fontCache.fileCache, true);
                    TrueTypeWriter writer =
                        new TrueTypeWriter(path, new BytesReader(src), usedGlyphs, direntry, false);
                    return writer.Process();
                }
                else
                {
                    return null;
                }
            }

            return dest;
        }

        /// <summary>Returns the font bytes taking them from cache.</summary>
        /// <remarks>
        /// If the font is part of a collection, the selected face is extracted
        /// into a standalone font.
        /// </remarks>
        public sbyte[] GetFaceBytes(FontCache fontCache)
        {
            // For a collection member (nonzero direntry), builds a standalone font. The 12-byte
            // offset table and the 16-byte records are copied as they are. Each table's data is
            // then packed after them on 4-byte boundaries, and the record's offset field is
            // rewritten. Example: two tables of 10 and 20 bytes give a 44-byte header, data at 44
            // and 56, and 76 bytes in total.
            if (fontFile == null)
            {
                return null;
            }
            sbyte[] bytes = fontFile.GetBytes(fontCache.fileCache, true);
            if (bytes == null || direntry == 0)
            {
                return bytes;
            }
            // numTables is the big-endian 16-bit value at bytes 4 and 5 of the offset table.
            int nTables = (bytes[direntry + 4] & 255) << 8 | bytes[direntry + 5] & 255;
            int len = 12 + 16 * nTables;
            int diff = len;
            for (int k = 0; k < nTables; k++)
            {
                // Each record's length field sits at byte 12 of the record. Since + binds tighter
                // than &, this is (length + 3) & ~3, which rounds 13 up to 16 and leaves 16 as is.
                diff += ReadInt32(bytes, direntry + 12 + 16 * k + 12) + 3 & ~3;
            }
            // The new array starts zeroed, so the padding after each table is zero.
            sbyte[] dest = new sbyte[diff];
            //copy the entire table structure
            JSystem.Arraycopy(bytes, direntry, dest, 0, len);
            int ptr = len;
            for (int k = 0; k < nTables; k++)
            {
                int io = 12 + 16 * k;
                // Source offsets count from the start of the collection file, so they are used
                // directly as copy positions.
                int start = ReadInt32(bytes, direntry + io + 8);
                int size = ReadInt32(bytes, direntry + io + 12);
                JSystem.Arraycopy(bytes, start, dest, ptr, size);
                // Writes ptr back big-endian into bytes 8 to 11 of record k in the copy; the other
                // record fields stay as copied.
                dest[io + 8] = (sbyte) ((int) (((uint) ptr) >> 24));
                dest[io + 9] = (sbyte) ((int) (((uint) ptr) >> 16));
                dest[io + 10] = (sbyte) ((int) (((uint) ptr) >> 8));
                dest[io + 11] = (sbyte) ptr;
                ptr += size + 3 & ~3;
            }
            return dest;
        }

        /// <summary>
        /// Reads four bytes as a big-endian signed 32-bit value; a first byte of 0x80 or more gives
        /// a negative result.
        /// </summary>
        private static int ReadInt32(sbyte[] data, int offset)
        {
            return ((data[offset] & 255) << 24) + ((data[offset + 1] & 255) << 16) + ((data[offset + 2] & 255) << 8) + (data[offset + 3] & 255);
        }

        /// <summary>
        /// TrueType-only subset with renumbered glyphs; null for CFF fonts or when there is no
        /// cache item. SetRenumber precedes Process, and the new glyph ids are read from the same
        /// writer after it has run.
        /// </summary>
        public Subset GetRenumberedSubset(FontCache fontCache, HashMap<int?, GlyphItem> usedGlyphs)
        {
            if (fontFile == null || cff)
            {
                return null;
            }
            sbyte[] src = fontFile.GetBytes(fontCache.fileCache, true);
            TrueTypeWriter writer = new TrueTypeWriter(path, new BytesReader(src), usedGlyphs, direntry, false);
            writer.SetRenumber(true);
            return new Subset(writer.Process(), writer.GetNewGlyphIds());
        }

        /// <summary>Returns the external name for this subsetted font.</summary>
        /// <remarks>
        /// Returns the external name for this subsetted font.
        /// This is not the same as the name stored in the font itself.
        /// </remarks>
        public string GetExternalName(string subsetTag, bool embed)
        {
            // Example: tag "ABCDEF+" and name "Demo-Bold" give "ABCDEF+Demo-Bold". Without
            // embedding, or with a null tag, only the name is returned.
            return (embed && subsetTag != null ? subsetTag : string.Empty) + fontName;
        }

        /// <summary>Computes the subsetTag based on the given seed number</summary>
        /// <param name="n">seed number</param>
        /// <returns>a subsetTag derived from parameter n</returns>
        public static string SubsetTag(int n)
        {
            // The seed is widened to long, so the offset plus a large n cannot overflow before the
            // modulo. For non-negative n, SubsetTag(0) gives "ABCDEF+" and SubsetTag(1) gives
            // "ABCDEG+"; equal seeds always give equal tags.
            return GetSubsetTag((SUBSET_TAG_OFFSET + (long) n) % SUBSET_TAG_RANGE);
        }

        /// <summary>Computes a random subsetTag</summary>
        /// <returns>a subsetTag which is very unlikely to match a previously used subsetTag</returns>
        public static string RandomSubsetTag()
        {
            // Draws a value below SUBSET_TAG_RANGE, so any of the 26^6 tags can come out.
            return GetSubsetTag(Rnd.NextInt(SUBSET_TAG_RANGE));
        }

        /// <summary>
        /// Writes val as six base-26 digits, most significant first, with A for 0 and Z for 25,
        /// then appends '+'. Example: 494265 = 1·26^4 + 2·26^3 + 3·26^2 + 4·26 + 5, which gives
        /// "ABCDEF+". A value of 26^6 or more loses its high digits.
        /// </summary>
        private static string GetSubsetTag(long val)
        {
            const long BASE = 26L;
            char[] t = new char[7];
            for (int k = 5; k >= 0; k--)
            {
                t[k] = (char) ('A' + (int) (val % BASE));
                val /= BASE;
            }

            t[6] = '+';
            return JString.NewString(t);
        }

        /// <summary>Gets the full name of the font.</summary>
        /// <remarks>
        /// Gets the full name of the font.  If it is a True Type font
        /// each array element will have {Platform ID, Platform Encoding ID,
        /// Language ID, font name}.
        /// </remarks>
        /// <returns>the full name of the font</returns>
        public string GetFullName()
        {
            // Takes the first record in name-table order, whatever its platform or language. With
            // no name-ID-4 records the array is empty and this throws.
            return fullName[0][3];
        }

        /// <summary>Gets all the names from the font.</summary>
        /// <remarks>
        /// Gets all the names from the font. If it is a True Type font
        /// each array element will have {Platform ID, Platform Encoding ID,
        /// Language ID, font name}.
        /// </remarks>
        /// <returns>an array of String[]</returns>
        public string[] GetFullNames()
        {
            // One entry per record, so the same name repeated for several platforms appears
            // several times.
            string[] it = new string[fullName.Length];
            for (int k = 0; k < fullName.Length; k++)
            {
                it[k] = fullName[k][3];
            }

            return it;
        }

        /// <summary>Gets the family name of the font.</summary>
        /// <remarks>
        /// Gets the family name of the font.  If it is a True Type font
        /// each array element will have {Platform ID, Platform Encoding ID,
        /// Language ID, font name}.
        /// </remarks>
        /// <returns>the family name of the font</returns>
        public string GetFamilyName()
        {
            // First family-name record only, chosen by table order, not by language.
            return familyName[0][3];
        }

        /// <summary>Gets all the family names from the font.</summary>
        /// <remarks>
        /// Gets all the family names from the font. If it is a True Type font
        /// each array element will have {Platform ID, Platform Encoding ID,
        /// Language ID, font name}.
        /// </remarks>
        /// <returns>an array of String[]</returns>
        public string[] GetFamilyNames()
        {
            string[] it = new string[familyName.Length];
            for (int k = 0; k < familyName.Length; k++)
            {
                it[k] = familyName[k][3];
            }

            return it;
        }

        /// <summary>Gets the style name of the font.</summary>
        /// <remarks>
        /// Gets the style name of the font.  If it is a True Type font
        /// each array element will have {Platform ID, Platform Encoding ID,
        /// Language ID, font name}.
        /// </remarks>
        /// <returns>the style name of the font</returns>
        public string GetStyleName()
        {
            // First subfamily record only, chosen by table order, not by language.
            return styleName[0][3];
        }

        /// <summary>Gets all the style names from the font.</summary>
        /// <remarks>
        /// Gets all the style names from the font. If it is a True Type font
        /// each array element will have {Platform ID, Platform Encoding ID,
        /// Language ID, font name}.
        /// </remarks>
        /// <returns>an array of String[]</returns>
        public string[] GetStyleNames()
        {
            string[] it = new string[styleName.Length];
            for (int k = 0; k < styleName.Length; k++)
            {
                it[k] = styleName[k][3];
            }

            return it;
        }

        public int ToThousandths(int fontUnits)
        {
            // Scales font units to thousandths of an em with rounding: 1536 units at 2048 per em
            // give 750. A resolution of 1000, or of 0, returns the input unchanged.
            int res = head.resolution;
            if (res > 0 && res != 1000)
            {
                return JMath.Round(fontUnits * 1000.0f / res);
            }

            return fontUnits;
        }

        public int[] GetKerning(string text)
        {
            // Delegates to the loaded kerning data; null when the font has no usable kerning.
            if (kerning == null)
            {
                return null;
            }
            return kerning.GetKerning(this, text);
        }

        public int[] GetKerning(int[] text)
        {
            // Same as the string overload, but for glyph codes already produced by layout.
            if (kerning == null)
            {
                return null;
            }
            return kerning.GetKerning(this, text);
        }

        /// <returns>
        /// a mapping of the horizontal kerning pairs of this font, or null if the font has no kerning.
        /// </returns>
        public HashMap<long?, int?> GetAllKerningPairs()
        {
            if (kerning == null)
            {
                return null;
            }
            return kerning.GetAllKerningPairs();
        }

        /// <summary>
        /// Renders every kerning pair, sorted by key, as markup rows. Each row holds a row number,
        /// the reverse-mapped character code of each glyph, a red marker cell when either glyph has
        /// no character, the kerning value, the raw glyph codes and the character codes again.
        /// Kerning must be loaded, since GetAllKerningPairs returns null otherwise.
        /// </summary>
        public string GenerateKerningReviewDoc()
        {
            StringBuilder sb = new StringBuilder();
            HashMap<long?, int?> kps = GetAllKerningPairs();
            List<long?> keys = new ArrayList<long?>(kps.KeySet());
            Collections.Sort(keys);
            sb.Append("<h>").Append(GetFullName()).Append("</h>");
            int i = 0;
            foreach (long key in keys)
            {
                // Keys pack the first glyph in bits 16 to 31 and the second in bits 0 to 15; key
                // 0x00240025 gives glyphs 36 and 37.
                int first = (int) ((key >> 16) & 0xFFFFL);
                int second = (int) (key & 0xFFFFL);
                int? kernPair = kps.Get(key);
                int offFirst = GetCharByCode(first);
                int offSecond = GetCharByCode(second);
                sb.Append("<trim><f>").Append(++i).Append("</f>")
                    .Append("<td bgc=\"#ccccdd\">")
                    .Append(offFirst)
                    .Append("</td><td bgc=\"#ccccdd\">")
                    .Append(offSecond)
                    .Append("</td><td>")
                    .Append((offFirst == 0 || offSecond == 0) ? "<color-red>" : "")
                    .Append("</td>")
                    .Append("<td bgc=\"#ccffcc\">")
                    .Append(kernPair)
                    .Append("</td>")
                    .Append("<td>")
                    .Append(first).Append(", ")
                    .Append(second)
                    .Append("</td>")
                    .Append("<td>")
                    .Append(offFirst).Append(", ")
                    .Append(offSecond)
                    .Append("</trim>")
                    .Append("</td>");
            }

            return sb.ToString();
        }

        /// <summary>Gets the width in text units of <CODE>text</CODE>.</summary>
        /// <remarks>Gets the width in text units of <CODE>text</CODE>.</remarks>
        /// <returns>the width in text units</returns>
        public int GetWidth(FontCache fontCache, string text, Font font)
        {
            // Returns the width in thousandths of an em, through one of two paths.
            if (text == null)
            {
                return 0;
            }
            // The shaping path runs when the cache enables complex scripts or NeedsShaping flags
            // the text, and only when a Font is given. Otherwise the cmap path below runs, even
            // for such text.
            if (fontCache.SupportComplexScripts() || NeedsShaping(text))
            {
                if (font != null)
                {
                    // Arabic text is reversed with mirrored brackets and laid out right to left,
                    // as ProcessLigatures does.
                    bool rtl = HasArabicLetters(text);
                    char[] chars = rtl ? Reverse(text) : text.ToCharArray();
                    GlyphVector glyphs = font.LayoutGlyphVector(MetricsContext, chars, 0, chars.Length,
                        rtl ? Font.LAYOUT_RIGHT_TO_LEFT : Font.LAYOUT_LEFT_TO_RIGHT);
                    if (glyphs.GetNumGlyphs() == 0)
                    {
                        return 0;
                    }
                    int sum = 0;
                    int[] codes = new int[glyphs.GetNumGlyphs()];
                    int j = 0;
                    for (int i = 0; i < glyphs.GetNumGlyphs(); i++)
                    {
                        // invisible glyphs add no width and are left out of the kerning
                        int glyphCode = glyphs.GetGlyphCode(i);
                        if (!IsInvisibleGlyph(glyphCode))
                        {
                            // Advances come from hmtx, not from the GlyphVector, so the sum stays
                            // in thousandths of an em whatever the Font's size.
                            sum += GetGlyphWidth(glyphCode);
                            codes[j++] = glyphCode;
                        }
                    }
                    // Kerning is added only for left-to-right layouts. codes is cut to the j
                    // visible glyphs so that invisible slots never form pairs.
                    if (!rtl)
                    {
                        int[] shapedKerning = ShapedKerning(Arrays.CopyOf(codes, j));
                        for (int i = 0; shapedKerning != null && i < shapedKerning.Length; i++)
                        {
                            sum += shapedKerning[i];
                        }
                    }
                    return sum;
                }
            }

            // Normalizing first means kerning and widths are both computed on the text after
            // ignorables are dropped and unmapped space-like characters become spaces.
            text = NormalizeText(text);
            int kern = 0;
            if (kerning != null)
            {
                int[] shape = kerning.GetKerning(this, text);
                if (shape != null)
                {
                    foreach (int aShape in shape)
                    {
                        kern += aShape;
                    }
                }
            }

            int total = 0;
            int length = JString.Length(text);
            if (decoFont)
            {
                for (int k = 0; k < length; k++)
                {
                    // Symbol fonts look up each char's low byte in cmap10.
                    total += GetRawWidth(JString.CharAt(text, k) & 255, null);
                }
            }
            else
            {
                // Only text with surrogate pairs needs the code-point walk. Supplementary
                // characters are found through GetMetricsTT (cmapUSC), BMP ones through cmap31.
                if (CachedFontMetrics.HasSurrogates(text))
                {
                    int k = 0;
                    while (k < length)
                    {
                        int c = JString.CodePointAt(text, k);
                        k += JCharacter.CharCount(c);
                        if (c > 65535)
                        {
                            int[] metrics = GetMetricsTT(c);
                            total += (metrics == null) ? 0 : metrics[1];
                        }
                        else
                        {
                            total += GetRawWidth(c, UNICODE);
                        }
                    }
                }
                else
                {
                    char[] letters = text.ToCharArray();
                    // For more than five characters, sorting groups equal characters so each
                    // distinct one is looked up once. Example: "aabbbbc" takes three lookups and
                    // sums 2·w(a) + 4·w(b) + w(c). Shorter text is summed directly.
                    if (length > 5)
                    {
                        Arrays.Sort(letters);
                        total += GetRawWidth(letters[0], UNICODE);
                        char cur = letters[0];
                        // total holds the first letter's width at this point, so add starts as
                        // that width and is reused for each repeat.
                        int add = total;
                        for (int i = 1; i < length; i++)
                        {
                            if (letters[i] != cur)
                            {
                                add = GetRawWidth(letters[i], UNICODE);
                                cur = letters[i];
                            }

                            total += add;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < length; i++)
                        {
                            total += GetRawWidth(letters[i], UNICODE);
                        }
                    }
                }
            }

            return total + kern;
        }

        /// <summary>Processes the font</summary>
        /// <exception cref="System.IO.IOException">Exception while reading the font data</exception>
        private void ProcessFont(FontCache i)
        {
            // Chooses how to load the bytes. Paths ending in .otf, or containing .ttc or .ttf, are
            // read directly. Any other path is accepted only when forceTTF or forceOTFCFF holds;
            // in that case non-sfnt bytes first go through FontConverter. Every other case throws
            // IOException.
            string pathLocal = path;
            string lowercasePath = JString.ToLowerCase(pathLocal, Locale.ROOT);
            // forceTTF holds when the cache item's mime string or the lowercased path contains
            // ".ttf". If ".otf" also appears, the flag moves to forceOTFCFF instead.
            bool forceTTF = fontFile != null && fontFile.GetMime() != null && JString.IndexOf(fontFile.GetMime(), ".ttf") >= 0 ||
                            !(JString.IndexOf(lowercasePath, ".ttf") < 0);
            bool forceOTFCFF = false;
            if (forceTTF)
            {
                forceOTFCFF = fontFile != null && fontFile.GetMime() != null && JString.IndexOf(fontFile.GetMime(), ".otf") >= 0 ||
                              !(JString.IndexOf(lowercasePath, ".otf") < 0);
                forceTTF = !forceOTFCFF;
            }

            // Runtime properties "tt" and "otf.cff" can switch each flag off; a missing property
            // counts as "yes", and so does having no properties at all.
            forceTTF &= i.fileCache.runtimeProperties == null ||
                        JString.EqualsIgnoreCase(i.fileCache.runtimeProperties.GetProperty("tt",
                                "yes"), "yes");
            forceOTFCFF &= i.fileCache.runtimeProperties == null || JString.EqualsIgnoreCase(
                i.fileCache.runtimeProperties.GetProperty("otf.cff", "yes"),
                "yes");
            if (JString.EndsWith(lowercasePath, ".otf") ||
                JString.IndexOf(lowercasePath, ".ttc") >= 0 ||
                JString.IndexOf(lowercasePath, ".ttf") >= 0)
            {
                fontFile = i.fileCache.GetFontItem(orgFontName);
                sbyte[] bytes = fontFile.GetBytes(i.fileCache);
                // When the cache has no bytes, the method returns without reading, leaving tables
                // and all cmaps null.
                if (bytes != null)
                {
                    ReadFont(i, bytes);
                    return;
                }
            }
            else
            {
                if (forceTTF || forceOTFCFF)
                {
                    // It is a font with extended file suffix, but still conforming the specification of TrueType file
                    // or Compact Font Format.
                    fontFile = i.fileCache.GetFontItem(orgFontName);
                    sbyte[] bytes = fontFile.GetBytes(i.fileCache);
                    if (bytes == null || !FontConverter.IsSfnt(bytes))
                    {
                        // Converts whatever the cache holds into sfnt form, CFF-flavoured when
                        // forceOTFCFF is set; a null result is reported as an IOException below.
                        bytes = FontConverter.Convert(fontFile.GetBytes(i.fileCache), forceOTFCFF);
                    }

                    if (bytes == null)
                    {
                        throw new System.IO.IOException("font.wrong.files" + pathLocal);
                    }
                    else
                    {
                        ReadFont(i, bytes);
                        // ReadFont runs first, so the cache item receives the converted bytes only
                        // once they have parsed. Later GetBytes calls from the lazy loaders and
                        // subsetters then see the sfnt form.
                        fontFile.OverrideBytes(bytes);
                        if (fontFile.LocalFile() == null)
                        {
                            fontFile.ForceLocalVersion(i.fileCache);
                        }
                    }
                }
                else
                {
                    throw new System.IO.IOException("font.wrong.files" + pathLocal);
                }
            }
        }

        /// <returns>true if the font uses a symbol character map</returns>
        public bool IsDecoFont()
        {
            return decoFont;
        }

        /// <summary>Converts the <c>text</c> into bytes to be placed in the document.</summary>
        /// <remarks>Converts the <c>text</c> into bytes to be placed in the document.</remarks>
        /// <param name="text">the text to convert</param>
        /// <param name="encoding">the encoding</param>
        public static sbyte[] ConvertToBytes(string text, string encoding)
        {
            // A null text gives an empty array. With no encoding, each char is kept as its low
            // byte.
            if (text == null)
            {
                return new sbyte[0];
            }

            if (encoding == null || JString.Length(encoding) == 0)
            {
                int length1 = JString.Length(text);
                sbyte[] b1 = new sbyte[length1];
                for (int k = 0; k < length1; k++)
                {
                    b1[k] = (sbyte) JString.CharAt(text, k);
                }

                return b1;
            }

            IntHashtableTemporalImplement cjkbrokenconversion = null;
            if (JString.Equals(encoding, "Cp1252"))
            {
                cjkbrokenconversion = StaticFontData.winansi;
            }
            else
            {
                if (JString.Equals(encoding, PDF))
                {
                    cjkbrokenconversion = StaticFontData.pdfEncoding;
                }
            }

            if (cjkbrokenconversion != null)
            {
                int length = JString.Length(text);
                sbyte[] b = new sbyte[length];
                int val = 0;
                for (int k = 0; k < length; k++)
                {
                    char c = JString.CharAt(text, k);
                    // Code units below 128 and from 160 to 255 pass through as their own byte.
                    // Others are looked up in the Cp1252 or PDF table and the result is narrowed
                    // to a byte.
                    if (c < 128 || (c >= 160 && c <= 255))
                    {
                        val = c;
                    }
                    else
                    {
                        val = cjkbrokenconversion.Get(c);
                    }

                    b[k] = (sbyte) val;
                }

                return b;
            }

            if (JString.Equals(encoding, UNICODE))
            {
                char[] cc = text.ToCharArray();
                int len = cc.Length;
                // Identity-H output is the bytes FE FF followed by big-endian UTF-16 units, 2n + 2
                // bytes for n units: "A" becomes FE FF 00 41.
                sbyte[] b = new sbyte[cc.Length * 2 + 2];
                b[0] = unchecked((sbyte) 0xFE);
                b[1] = unchecked((sbyte) 0xFF);
                int bptr = 2;
                for (int k = 0; k < len; k++)
                {
                    char c = cc[k];
                    b[bptr++] = (sbyte) (c >> 8);
                    b[bptr++] = (sbyte) (c & 255);
                }

                return b;
            }

            // Any other encoding name goes to JString.GetBytes; an unsupported one yields null
            // instead of an exception.
            try
            {
                return JString.GetBytes(text, encoding);
            }
            catch (RallaLix.Java.Io.UnsupportedEncodingException)
            {
                return null;
            }
        }

        /// <summary>Formats the number as zero-padded hex digits in angle brackets.</summary>
        public static string ToHex(int n)
        {
            // Pads to four digits inside angle brackets, or to eight once the value needs more
            // than four: 0x12 gives "<0012>", and 0x12345 gives "<00012345>".
            string hex = JInteger.ToHexString(n);
            if (JString.Length(hex) <= 4)
            {
                return "<0000".Substring(0, 5 - JString.Length(hex)) + hex + ">";
            }

            return "<00000000".Substring(0, 9 - JString.Length(hex)) + hex + ">";
        }

        /// <summary>
        /// Concatenates four-digit groups inside one pair of angle brackets and skips zero entries:
        /// {0x12, 0, 0x345} gives "&lt;00120345&gt;". Each nonzero value must fit in four hex
        /// digits, since the padding count 4 minus the digit count cannot go negative.
        /// </summary>
        public static string ToHex(int[] nn)
        {
            StringBuilder sb = new StringBuilder("<");
            for (int i = 0; i < nn.Length; i++)
            {
                if (nn[i] != 0)
                {
                    string hex = JInteger.ToHexString(nn[i]);
                    sb.Append("0000".Substring(0, 4 - JString.Length(hex)));
                    sb.Append(hex);
                }
            }

            sb.Append(">");
            return sb.ToString();
        }

        /// <summary>
        /// Tests UTF-16 units against U+0900–U+0EFF, U+0F00–U+109F, U+1780–U+17FF and
        /// U+0621–U+064A, returning at the first hit; null gives false.
        /// </summary>
        public static bool NeedsShaping(string text) // targetted to cheap reject most/common languages
        {
            if (text == null)
            {
                return false;
            }
            for (int i = 0; i < JString.Length(text); i++)
            {
                char c = JString.CharAt(text, i);
                if ((c >= 2304 && c <= 3839) || // devanagari to lao
                    (c >= 3840 && c <= 4255) || // tibetan and myanmar
                    (c >= 6016 && c <= 6143) || // khmer
                    (c >= 1569 && c <= 1610)) // arabic
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only U+0621 to U+064A counts, so text holding only Arabic digits or only harakat (from
        /// U+064B on) returns false.
        /// </summary>
        public static bool HasArabicLetters(string text)
        {
            if (text == null)
            {
                return false;
            }
            for (int i = 0; i < JString.Length(text); i++)
            {
                char c = JString.CharAt(text, i);
                if (c >= 1569 && c <= 1610) // arabic
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the UTF-16 units in reverse order with the five bracket pairs (), [], {},
        /// &lt;&gt; and «» swapped, so "(ab" becomes "ba)". A surrogate pair also comes out with
        /// its two halves swapped.
        /// </summary>
        private static char[] Reverse(string str)
        {
            int n = JString.Length(str);
            char[] res = new char[n];
            char c;
            for (int i = 0; i < n; i++)
            {
                c = JString.CharAt(str, (n - 1) - i);
                switch (c)
                {
                    case '(':
                        {
                            c = ')';
                            break;
                        }

                    case ')':
                        {
                            c = '(';
                            break;
                        }

                    case '[':
                        {
                            c = ']';
                            break;
                        }

                    case ']':
                        {
                            c = '[';
                            break;
                        }

                    case '{':
                        {
                            c = '}';
                            break;
                        }

                    case '}':
                        {
                            c = '{';
                            break;
                        }

                    case '<':
                        {
                            c = '>';
                            break;
                        }

                    case '>':
                        {
                            c = '<';
                            break;
                        }

                    case '«':
                        {
                            c = '»';
                            break;
                        }

                    case '»':
                        {
                            c = '«';
                            break;
                        }
                }

                res[i] = c;
            }

            return res;
        }

        /// <summary>
        /// Same padding as ToHex but without brackets: 0x12 gives "0012", and 0x12345 gives
        /// "00012345".
        /// </summary>
        public static string AsHex(int n)
        {
            string hex = JInteger.ToHexString(n);
            if (JString.Length(hex) <= 4)
            {
                return "0000".Substring(0, 4 - JString.Length(hex)) + hex;
            }

            return "00000000".Substring(0, 8 - JString.Length(hex)) + hex;
        }

        /*
        * Resolve OpenType Collection entry points and load dir_table entries
        */
        private void ReadFont(FontCache i, sbyte[] ib)
        {
            // Reads the selected face's directory, then the needed tables in an order where later
            // readers depend on earlier fields: CheckCff, names, global tables (units per em,
            // metric count), widths, then cmaps that copy widths into each entry.
            string nameBase = path;
            tables = new HashMap<string, int[]>();
            fontReader = new BytesReader(ib);
            try
            {
                // A suffix means a collection, and it must be a non-negative integer. After the
                // "ttcf" tag come a 4-byte version, the font count and one 4-byte directory offset
                // per font, so the offset for index n lies at byte 12 + 4n.
                if (JString.Length(suffix) > 0)
                {
                    int ttc_index = JInteger.ParseInt(suffix);

                    if (ttc_index < 0)
                    {
                        throw new System.IO.IOException("ttc.invalid.index" + nameBase + "\">");
                    }

                    string ttc_tag = fontReader.ReadString(4);
                    if (!JString.Equals(ttc_tag, TABLE_TTCF))
                    {
                        throw new System.IO.IOException(nameBase + "ttc.font.only");
                    }

                    fontReader.SkipBytes(4);
                    int ttc_versions = fontReader.ReadInt();
                    // Valid indexes run from 0 to count - 1.
                    if (ttc_index >= ttc_versions)
                    {
                        throw new System.IO.IOException("ttc.invalid.index" + nameBase + "ttc.bad.index" + ttc_versions + "ttc.max.index" + ttc_index);
                    }

                    fontReader.SkipBytes(ttc_index * 4);
                    direntry = fontReader.ReadInt();
                }

                // For a single font direntry is 0, so this seeks to the start of the file.
                fontReader.Seek(direntry);

                int dirTableVer = fontReader.ReadInt();
                // A directory version of 0x20000 is accepted and handled as 0x10000.
                if (dirTableVer == 0x20000)
                {
                    fontReader.WriteInt(65536);
                    dirTableVer = 0x10000;
                }
                switch (dirTableVer)
                {
                    case 0x10000:
                    // Only 0x10000 and the CFF signature are accepted; anything else falls to the
                    // default case and throws.
                    case 0x4F54544F: // 'OTTO', see CFF File Format Spec 1.0
                    {
                        // numTables is followed by 6 bytes of search fields. Each 16-byte record
                        // then holds the tag, a checksum (skipped), the offset and the length.
                        int numTables = fontReader.ReadUnsignedShort();
                        fontReader.SkipBytes(6);

                        for (int k = 0; k < numTables; k++)
                        {
                            string tag = fontReader.ReadString(4);
                            fontReader.SkipBytes(4);
                            int[] table_location = new int[2];
                            table_location[0] = fontReader.ReadInt();
                            table_location[1] = fontReader.ReadInt();
                            tables.Put(tag, table_location);
                        }

                        // Must follow the directory loop, since it looks up the "CFF " entry.
                        CheckCff();
                        fontName = ReadFontName(fontReader);
                        if (fontName != null)
                        {
                            /* remove leading font path from font name */
                            int slash = fontName.IndexOf('/');
                            if (slash >= 0)
                            {
                                fontName = fontName.Substring(slash + 1);
                            }
                        }

                        // Name IDs 4, 1 and 2 are the full name, the family and the subfamily in
                        // the sfnt name table.
                        fullName = ReadNames(fontReader, 4);
                        familyName = ReadNames(fontReader, 1);
                        styleName = ReadNames(fontReader, 2);

                        /* Get other tables */

                        ReadGlobalTables(i, fontReader);
                        // ReadWidths needs hhea.metrixNum and head.resolution from
                        // ReadGlobalTables, and ReadCMaps needs the widthsTable filled here.
                        ReadWidths(fontReader);
                        ReadCMaps(fontReader);
                        break;
                    }

                    default:
                        throw new System.IO.IOException(nameBase + " is not a valid TrueType file!");
                }
            }
            finally
            {
                // The reader is closed even when a check above throws.
                if (fontReader != null)
                {
                    fontReader.Close();
                }
            }
        }

        /// <summary>
        /// Cuts one trailing ",Bold", ",Italic" or ",BoldItalic", case-sensitively. ",BoldItalic"
        /// does not end in ",Italic", so the third test is reached for it: "a.ttf,BoldItalic" gives
        /// "a.ttf".
        /// </summary>
        private static string StripStyle(string path)
        {
            if (JString.EndsWith(path, ",Bold"))
            {
                return path.Substring(0, JString.Length(path) - 5);
            }
            else
            {
                if (JString.EndsWith(path, ",Italic"))
                {
                    return path.Substring(0, JString.Length(path) - 7);
                }
                else
                {
                    if (JString.EndsWith(path, ",BoldItalic"))
                    {
                        return path.Substring(0, JString.Length(path) - 11);
                    }
                    else
                    {
                        return path;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps everything up to and including the first ".ttf", or failing that the first ".ttc",
        /// matched case-insensitively; "x.TTC,2" gives "x.TTC". Other extensions such as ".otf"
        /// leave the path whole.
        /// </summary>
        private static string StripExtension(string path)
        {
            int idx = JString.IndexOf(JString.ToLowerCase(path, Locale.ROOT), ".ttf");
            if (idx < 0)
            {
                idx = JString.IndexOf(JString.ToLowerCase(path, Locale.ROOT), ".ttc");
            }
            if (idx < 0)
            {
                return path;
            }

            return path.Substring(0, idx + 4);
        }

        private void CheckCff()
        {
            int[] dirTableEntry = tables.Get(TABLE_CFF);
            if (dirTableEntry != null)
            {
                cff = true;
                // cffOffset counts from the start of the file, like every directory offset.
                cffOffset = dirTableEntry[0];
            }
        }

        /// <summary>
        /// Returns the first record with name ID 6, the PostScript name, with spaces turned into
        /// hyphens. Platforms 0 and 3 are read with ReadUnicodeString, others with ReadString.
        /// Without such a record, the path is used, also hyphenated.
        /// </summary>
        private string ReadFontName(BytesReader buf)
        {
            int[] dirTableEntry = tables.Get(TABLE_NAME);
            if (dirTableEntry == null)
            {
                throw new System.IO.IOException("cannot.find.table.in" + path + style);
            }

            // Skips the 2-byte format field; the record count and the string-storage offset
            // follow, then the 12-byte records.
            buf.Seek(dirTableEntry[0] + 2);

            int numRecords = buf.ReadUnsignedShort();
            int startOfStorage = buf.ReadUnsignedShort();
            for (int k = 0; k < numRecords; k++)
            {
                int platformID = buf.ReadUnsignedShort();
                buf.ReadUnsignedShort();
                buf.ReadUnsignedShort();
                int nameID = buf.ReadUnsignedShort();
                int length = buf.ReadUnsignedShort();
                int offset = buf.ReadUnsignedShort();

                if (nameID == 6)
                {
                    buf.Seek(dirTableEntry[0] + startOfStorage + offset);
                    if (platformID == 0 || platformID == 3)
                    {
                        return buf.ReadUnicodeString(length).Replace(' ', '-');
                    }

                    string s = buf.ReadString(length);
                    if (s != null)
                    {
                        s = s.Replace(' ', '-');
                    }

                    return s;
                }
            }

            return path.Replace(' ', '-');
        }

        private string[][] ReadNames(BytesReader buf, int id)
        {
            int[] dirTableEntry = tables.Get(TABLE_NAME);
            if (dirTableEntry == null)
            {
                throw new System.IO.IOException("cannot.find.table.in" + path + style);
            }

            buf.Seek(dirTableEntry[0] + 2);

            int numRecords = buf.ReadUnsignedShort();
            int startOfStorage = buf.ReadUnsignedShort();
            List<string[]> names = new ArrayList<string[]>();
            for (int k = 0; k < numRecords; k++)
            {
                int platformID = buf.ReadUnsignedShort();
                int encodingID = buf.ReadUnsignedShort();
                int languageID = buf.ReadUnsignedShort();
                int nameID = buf.ReadUnsignedShort();
                int length = buf.ReadUnsignedShort();
                int offset = buf.ReadUnsignedShort();

                if (nameID == id)
                {
                    // The pointer is saved and restored because reading the string moves the
                    // reader out of the record list.
                    int pos = buf.GetPointer();
                    buf.Seek(dirTableEntry[0] + startOfStorage + offset);

                    string name;
                    // Platform 2 with encoding 1 is also read with ReadUnicodeString.
                    if (platformID == 0 || platformID == 3 || (platformID == 2 && encodingID == 1))
                    {
                        name = buf.ReadUnicodeString(length);
                    }
                    else
                    {
                        name = buf.ReadString(length);
                    }

                    names.Add(new string[] {JString.ValueOf(platformID), JString.ValueOf(encodingID),
                        JString.ValueOf(languageID), name});
                    buf.Seek(pos);
                }
            }

            string[][] result = new string[names.Size()][];
            for (int i = 0; i < names.Size(); i++)
            {
                result[i] = names.Get(i);
            }

            return result;
        }

        private void ReadGlobalTables(FontCache i, BytesReader buf)
        {
            int[] Head = tables.Get(TABLE_HEAD);
            if (Head == null)
            {
                throw new System.IO.IOException("cannot.find.head.in" + path + style);
            }

            // Offset 16 holds the flags and offset 18 the units per em; after the dates come the
            // bounding box at 36 to 43 and macStyle at 44.
            buf.Seek(Head[0] + 16);
            head.flags = buf.ReadUnsignedShort();
            head.resolution = buf.ReadUnsignedShort();

            buf.SkipBytes(16);    // skip created and modified dates
            head.xMin = buf.ReadShort();
            head.yMin = buf.ReadShort();
            head.xMax = buf.ReadShort();
            head.yMax = buf.ReadShort();
            head.mac = buf.ReadUnsignedShort();

            int[] Hhea = tables.Get(TABLE_HHEA);
            if (Hhea == null)
            {
                throw new System.IO.IOException("cannot.find.hhea.in" + path + style);
            }

            // Seeking 4 and skipping 14 lands on caretSlopeRise at offset 18, with caretSlopeRun
            // at 20; 12 more bytes reach numberOfHMetrics at 34.
            buf.Seek(Hhea[0] + 4);
            buf.SkipBytes(14);
            hhea.caretRise = buf.ReadShort();
            hhea.caretRun = buf.ReadShort();
            buf.SkipBytes(12);
            hhea.metrixNum = buf.ReadUnsignedShort();

            int[] maxpTable = tables.Get(TABLE_MAXP);
            if (maxpTable != null)
            {
                buf.Seek(maxpTable[0] + 4);
                numGlyphs = buf.ReadUnsignedShort();
            }
            else
            {
                // Without maxp, the glyph count is taken as 65536, the most a 16-bit glyph index
                // allows.
                numGlyphs = 65536;
            }

            // Kerning is read only when the cache enables it; otherwise kerning stays null and
            // every kerning query returns null.
            if (i.IsApplyKerning())
            {
                int[] kern = tables.Get(KERN);
                if (kern != null)
                {
                    buf.Seek(kern[0]);
                    kerning = new RallaLix.Engine.Fonts.Kerning.KerningData(numGlyphs);
                    kerning.Read(this, buf);
                    // A kern table without a horizontal subtable holding pairs is discarded.
                    if (kerning.GetHorizontalKerningSubtable() == null || kerning.GetHorizontalKerningSubtable().pairs == null)
                    {
                        kerning = null;
                    }
                }

                int[] gpos = tables.Get(TABLE_GPOS);
                RallaLix.Engine.Fonts.Kerning.KerningData fromgpos = null;
                if (gpos != null)
                {
                    buf.Seek(gpos[0]);
                    fromgpos = new RallaLix.Engine.Fonts.Kerning.KerningData(numGlyphs);
                    fromgpos.ReadExt(this, buf);
                    if (fromgpos.GetHorizontalKerningSubtable() == null || fromgpos.GetHorizontalKerningSubtable().pairs == null)
                    {
                        fromgpos = null;
                    }
                    // GPOS pairs are appended to those from kern, or used alone when kern gave
                    // nothing; the merged subtables are then ordered by ascending SortWeight.
                    if (kerning == null)
                    {
                        kerning = fromgpos;
                    }
                    else if (fromgpos != null)
                    {
                        kerning.subtables.AddAll(fromgpos.subtables);
                    }
                }

                if (kerning != null && kerning.subtables != null)
                {
                    Collections.Sort(kerning.subtables, new TrueType.SortWeightComparator());
                }
            }

            int[] os2kern = tables.Get(TABLE_OS2);
            if (os2kern == null)
            {
                throw new System.IO.IOException("cannot.find.os2" + path + style);
            }

            // After the 2-byte version, 28 bytes lead to sFamilyClass at offset 30, which is read
            // and ignored. Panose sits at 32 to 41, and 26 more bytes reach sTypoAscender at 68
            // and sTypoDescender at 70.
            buf.Seek(os2kern[0]);
            version = buf.ReadUnsignedShort();
            buf.SkipBytes(28);
            buf.ReadShort();
            /* panose is now available at os2.panose */
            for (int k = 0; k < 10; k ++) {
                os2.panose[k] = (sbyte) buf.ReadUnsignedByte();
            }
            buf.SkipBytes(26);
            os2.sTypoAscender = buf.ReadShort();
            os2.sTypoDescender = buf.ReadShort();

            // 6 bytes reach offset 78. Version 1 adds the 8 bytes of code-page ranges; version 2
            // then has sxHeight before sCapHeight at 88.
            buf.SkipBytes(6);
            if (version > 0)
            {
                buf.SkipBytes(8);
            }

            if (version > 1)
            {
                buf.SkipBytes(2);
                os2.sCapHeight = buf.ReadShort();
            }
            else
            {
                // Tables older than version 2 carry no cap height, so 70% of the units per em is
                // used: 2048 gives about 1433.
                os2.sCapHeight = JavaCast.ToInt(0.7 * head.resolution);
            }

            int[] post = tables.Get(TABLE_POST);
            if (post == null)
            {
                // With no post table, the angle comes from hhea's caret slope: rise 100 and run 20
                // give about -11.3 degrees. isMonospaced then stays false.
                italicAngle = -JMath.Atan2(hhea.caretRun, hhea.caretRise) * 180 / System.Math.PI;
                return;
            }

            buf.Seek(post[0] + 4);
            short mantissa = buf.ReadShort();
            int fraction = buf.ReadUnsignedShort();
            // The post italicAngle is 16.16 fixed point, a signed integer part plus a fraction
            // over 65536, so -12.5 is stored as -13 and 32768. Skipping the 4 bytes of underline
            // values then reaches isFixedPitch at offset 12.
            italicAngle = mantissa + fraction / 65536.0;
            buf.SkipBytes(4);
            isMonospaced = buf.ReadInt() != 0;
        }

        private void ReadWidths(BytesReader buf)
        {
            int[] Hmtx = tables.Get(TABLE_HMTX);
            if (Hmtx == null)
            {
                throw new System.IO.IOException("cannot.find.hmtx.in" + path + style);
            }

            buf.Seek(Hmtx[0]);
            widthsTable = new int[hhea.metrixNum];
            for (int k = 0; k < hhea.metrixNum; k++)
            {
                // Integer division truncates: an advance of 1229 at 2048 units per em gives 600.
                // Only numberOfHMetrics entries exist; the remaining glyphs share the last advance
                // through GetGlyphWidth.
                widthsTable[k] = (buf.ReadUnsignedShort() * 1000) / head.resolution;
                buf.ReadUnsignedShort(); // unused leftSideBearing
            }
        }

        public int GetGlyphWidth(int glyph)
        {
            // The unsigned comparison catches negative indexes and indexes past the end in one
            // test; both fall back to the last width.
            if ((uint) glyph >= widthsTable.Length)
            {
                glyph = widthsTable.Length - 1;
            }
            return widthsTable[glyph];
        }

        private void ReadCMaps(BytesReader buf)
        {
            int[] Cmap = tables.Get(TABLE_CMAP);
            if (Cmap == null)
            {
                throw new System.IO.IOException("cannot.find.cmap" + path + style);
            }

            buf.Seek(Cmap[0]);

            // Skips the 2-byte version, then reads the count of encoding records, each holding a
            // platform, an encoding and a 4-byte offset.
            buf.ReadUnsignedByte();
            buf.ReadUnsignedByte();
            int numTables = buf.ReadUnsignedShort();
            decoFont = false;
            int cmap10Offset = 0;
            int cmap30Offset = 0;
            int cmap31Offset = 0;
            int cmap32Offset = 0;
            for (int k = 0; k < numTables; k++)
            {
                int platformID = buf.ReadUnsignedShort();
                int platformEncodingID = buf.ReadUnsignedShort();
                int offset = buf.ReadInt();
                // Recognized subtables are (3,0) symbol, (3,1) Unicode BMP, (1,0) Macintosh and
                // (3,10) full Unicode; a later record of the same kind replaces an earlier offset.
                // decoFont is settled here before any subtable is read, which matters because
                // ReadFormat4 depends on it.
                if (platformID == 3 && platformEncodingID == 0)
                {
                    decoFont = true;
                    cmap30Offset = offset;
                }
                else
                {
                    if (platformID == 3 && platformEncodingID == 1)
                    {
                        cmap31Offset = offset;
                    }
                }

                if (platformID == 1 && platformEncodingID == 0)
                {
                    cmap10Offset = offset;
                }

                if (platformID == 3 && platformEncodingID == 10)
                {
                    cmap32Offset = offset;
                }
            }

            // An offset of 0 counts as absent. The (1,0) subtable may be format 0, 4 or 6; other
            // formats are not read.
            if (cmap10Offset > 0)
            {
                buf.Seek(Cmap[0] + cmap10Offset);
                switch (buf.ReadUnsignedShort())
                {
                    case 0:
                    {
                        this.cmap10 = ReadFormat0(buf);
                        break;
                    }

                    case 4:
                    {
                        this.cmap10 = ReadFormat4(buf);
                        break;
                    }

                    case 6:
                    {
                        this.cmap10 = ReadFormat6(buf);
                        break;
                    }

                }
            }

            if (cmap31Offset > 0)
            {
                buf.Seek(Cmap[0] + cmap31Offset);
                if (buf.ReadUnsignedShort() == 4)
                {
                    this.cmap31 = ReadFormat4(buf);
                }
            }

            // For symbol fonts, the (3,0) format 4 subtable is read after (1,0) and replaces
            // cmap10.
            if (cmap30Offset > 0)
            {
                buf.Seek(Cmap[0] + cmap30Offset);
                if (buf.ReadUnsignedShort() == 4)
                {
                    this.cmap10 = ReadFormat4(buf);
                }
            }

            if (cmap32Offset > 0)
            {
                buf.Seek(Cmap[0] + cmap32Offset);
                // Only format 12 is read from the (3,10) subtable.
                if (buf.ReadUnsignedShort() == 12)
                {
                    cmapUSC = ReadFormat12(buf);
                }
            }
        }

        private HashMap<int?, int[]> ReadFormat0(BytesReader buf)
        {
            HashMap<int?, int[]> h10 = new HashMap<int?, int[]>();
            // Skips the length and language fields, then reads one glyph byte for each code from 0
            // to 255.
            buf.SkipBytes(4);
            for (int k = 0; k < 256; k++)
            {
                int[] metrix = new int[2];
                metrix[0] = buf.ReadUnsignedByte(); // glyph position mapped
                metrix[1] = GetGlyphWidth(metrix[0]);
                h10.Put (k, metrix);
            }

            return h10;
        }

        private HashMap<int?, int[]> ReadFormat4(BytesReader buf)
        {
            // Symbol fonts fold every code to its low byte, so a symbol-area code 0xF041 is stored
            // under 0x41. This is why the cmap10 lookups elsewhere mask chars with 255.
            int limit = decoFont ? 255 : 65535;
            HashMap<int?, int[]> h31 = new HashMap<int?, int[]>();
            // The caller already read the format, so reading starts at the length field; the
            // language is skipped, and segCountX2 is halved to get the segment count.
            int length = buf.ReadUnsignedShort();
            buf.SkipBytes(2);
            int segCount = buf.ReadUnsignedShort() / 2;
            // These 6 bytes are searchRange, entrySelector and rangeShift.
            buf.SkipBytes(6);
            int[] endCount = new int[segCount];
            for (int k = 0; k < segCount; k++)
            {
                endCount[k] = buf.ReadUnsignedShort();
            }

            // The reserved pad between endCode and startCode.
            buf.SkipBytes(2);
            int[] startCount = new int[segCount];
            for (int k = 0; k < segCount; k++)
            {
                startCount[k] = buf.ReadUnsignedShort();
            }

            int[] idDelta = new int[segCount];
            for (int k = 0; k < segCount; k++)
            {
                idDelta[k] = buf.ReadUnsignedShort();
            }

            int[] idRO = new int[segCount];
            for (int k = 0; k < segCount; k++)
            {
                idRO[k] = buf.ReadUnsignedShort();
            }

            // Whatever follows the 16 header-and-pad bytes and the four word arrays of segCount
            // entries is glyphIdArray: length/2 - 8 - 4·segCount words.
            int[] glyphId = new int[length / 2 - 8 - segCount * 4];
            for (int k = 0; k < glyphId.Length; k++)
            {
                glyphId[k] = buf.ReadUnsignedShort();
            }

            for (int k = 0; k < segCount; k++)
            {
                int glyph;
                int c = startCount[k];
                while (c <= endCount[k])
                {
                    if (idRO[k] == 0)
                    {
                        // Direct mapping with 16-bit wraparound: code 0x41 with idDelta 0xFFE3
                        // (-29) gives (65 + 65507) & 0xFFFF = 36.
                        glyph = (c + idDelta[k]) & 0xffff;
                    }
                    else
                    {
                        // idRangeOffset is a byte offset from its own slot in the idRangeOffset
                        // array. Halving it and shifting by k - segCount turns it into an index
                        // into glyphIdArray, which directly follows that array.
                        int gi = k + idRO[k] / 2 - segCount + c - startCount[k];
                        if (gi >= glyphId.Length)
                        {
                            // An index past glyphIdArray skips the code instead of failing.
                            c++;
                            continue;
                        }

                        glyph = (glyphId[gi] + idDelta[k]) & 0xffff;
                    }

                    int[] metrix = new int[2];
                    metrix[0] = glyph; // glyph position mapped
                    metrix[1] = GetGlyphWidth(metrix[0]);
                    // Later segments overwrite earlier entries that fold to the same key.
                    h31.Put (c & limit, metrix);
                    c++;
                }
            }

            return h31;
        }

        private HashMap<int?, int[]> ReadFormat6(BytesReader buf)
        {
            HashMap<int?, int[]> h10 = new HashMap<int?, int[]>();

            // Skips the length and language fields; entryCount glyph ids follow for consecutive
            // codes starting at firstCode.
            buf.SkipBytes(4);
            int firstCode = buf.ReadUnsignedShort();
            int entryCount = buf.ReadUnsignedShort();
            for (int k = 0; k < entryCount; k++)
            {
                int[] metrix = new int[2];
                metrix[0] = buf.ReadUnsignedShort(); // glyph position mapped
                metrix[1] = GetGlyphWidth(metrix[0]);
                h10.Put (k + firstCode, metrix);
            }

            return h10;
        }

        private HashMap<int?, int?> ReadFormat12(BytesReader buf)
        {
            HashMap<int?, int?> h32 = new HashMap<int?, int?>();
            buf.SkipBytes(2); // reserved
            buf.ReadInt(); // length =
            buf.ReadInt(); // language =
            // Each group is 12 bytes: start code, end code and start glyph.
            long nGroups = buf.ReadInt();
            // groups are sorted by increasing code and do not overlap; codes stop at the Unicode maximum
            int nextCode = 0;
            for (int k = 0; k < nGroups; k++)
            {
                int firstCode = buf.ReadInt();
                int lastCode = buf.ReadInt();
                int glyphCode = buf.ReadInt();
                if (lastCode > 0x10FFFF)
                {
                    lastCode = 0x10FFFF;
                }
                // A group overlapping codes already assigned is trimmed to begin at nextCode, with
                // its glyph advanced to match. After a group covering 0x41–0x5A, a group 0x50–0x60
                // starting at glyph 100 fills 0x5B–0x60 with glyphs 111 to 116.
                int start = System.Math.Max(firstCode, nextCode);
                glyphCode += start - firstCode;
                for (int j = start; j <= lastCode; j++)
                {
                    h32.Put (j, glyphCode);
                    glyphCode++;
                }
                if (lastCode >= nextCode)
                {
                    nextCode = lastCode + 1;
                }
            }

            return h32;
        }

        /// <summary>Gets glyph width
        /// </summary>
        /// <param name="c">unicode number: default is ENCODING_IDENTITY</param>
        /// <returns>
        /// an metrix array(glyph position, glyph width) or null. Position may be
        /// [0;255] for "[name]1,0" or [0;65534] for "[name]3,1"
        /// </returns>
        public int[] GetMetricsTT(int c)
        {
            // Returns {glyph, width} for a mapped BMP code, {glyph, width, code point, packed
            // surrogates} above U+FFFF, or null when unmapped. Supplementary codes need a
            // non-symbol font with a format 12 map. BMP codes use cmap31, or cmap10 for symbol
            // fonts, and never cmapUSC.
            if (c > 65535)
            {
                if (decoFont || cmapUSC == null)
                {
                    return null;
                }

                int? usc = cmapUSC.Get(c);
                if (usc == null)
                {
                    return null;
                }
                int g = usc.Value;

                // U+1F600 packs as 0xD83D << 16 | 0xDE00, the same form ProcessLigatures stores in
                // utf32.
                return new int[] {g, GetGlyphWidth(g), c, JCharacter.HighSurrogate(c) << 16
                                                          | JCharacter.LowSurrogate(c)};
            }

            int? ig = c;
            int[] metrix = null;
            if (!decoFont && cmap31 != null)
            {
                metrix = cmap31.Get(ig);
            }

            if (decoFont && cmap10 != null)
            {
                metrix = cmap10.Get(ig);
            }

            return metrix;
        }

        /// <summary>
        /// Builds a string of every mapped character for embedAll: supplementary codes from cmapUSC
        /// as surrogate pairs, then cmap31 keys (cmap10 keys for symbol fonts) as single chars, in
        /// hash-set order.
        /// </summary>
        private string GetAllChars()
        {
            StringBuilder sb = new StringBuilder();
            if (cmapUSC != null)
            {
                foreach (int n in cmapUSC.KeySet())
                {
                    if (n >= 65536)
                    {
                        sb.AppendCodePoint(n);
                    }
                }
            }

            if (!decoFont && cmap31 != null)
            {
                foreach (int n in cmap31.KeySet())
                {
                    sb.Append((char) n);
                }
            }

            if (decoFont && cmap10 != null)
            {
                foreach (int n in cmap10.KeySet())
                {
                    sb.Append((char) n);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// A null name selects cmap10 and any other name selects cmap31. A code absent from that
        /// map is taken as a glyph index and gets that glyph's advance; a missing map gives 0.
        /// </summary>
        public int GetRawWidth(int c, string name)
        {
            HashMap<int?, int[]> map = null;
            if (name == null)
            {
                map = cmap10;
            }
            else
            {
                //name == UNICODE
                map = cmap31;
            }

            if (map == null)
            {
                return 0;
            }

            int[] metrics = map.Get(c);
            if (metrics == null)
            {
                return GetGlyphWidth(c);
            }

            return metrics[1];
        }

        /// <summary>
        /// Looks only in cmap31, returning 0 for an unmapped code or for a font without that table.
        /// </summary>
        public int GetGlyphCode(int c)
        {
            if (cmap31 == null)
            {
                return 0;
            }

            int[]
                metrics = cmap31.Get(c);
            if (metrics == null)
            {
                return 0;
            }

            return metrics[0];
        }

        /// <summary>
        /// Lists cmap31's codes as ascending "start-end" ranges and starts a new range only where a
        /// gap exceeds 40. Codes 32–126 plus 160–255 give "32-255", while 32–126 plus 1024–1100
        /// give "32-126,1024-1100". cmap31 must be present.
        /// </summary>
        public string GetRanges()
        {
            Set<int?> distinct = cmap31.KeySet();
            List<int?> intcodes = new ArrayList<int?>();
            intcodes.AddAll(distinct);
            Collections.Sort(intcodes);
            bool consecutive = false;
            StringBuilder ranges = new StringBuilder();
            int n = 0;
            int prior = -1;
            foreach (int? i in intcodes)
            {
                if (n++ == 0)
                {
                    ranges.Append(JNumber.ToString(i)).Append("-");
                    prior = i.Value;
                }
                else
                {
                    if (!consecutive && i > prior + 40)
                    {
                        ranges.Append(prior).Append(",");
                        ranges.Append(JNumber.ToString(i)).Append("-");
                    }

                    prior = i.Value;
                }
            }

            ranges.Append(prior);
            return ranges.ToString();
        }

        /// <summary>
        /// Returns the Unicode blocks covered by cmap31's codes, in set order; the array is empty
        /// when there is no cmap31.
        /// </summary>
        public JCharacter.UnicodeBlock[] GetLanguageGroups()
        {
            if (cmap31 == null)
            {
                return new JCharacter.UnicodeBlock[0];
            }

            Set<int?> distinct = cmap31.KeySet();
            List<int?> intcodes = new ArrayList<int?>();
            intcodes.AddAll(distinct);
            Collections.Sort(intcodes);
            Set<JCharacter.UnicodeBlock> blocks = new HashSet<JCharacter.UnicodeBlock>();
            foreach (int? i in intcodes)
            {
                blocks.Add(JCharacter.UnicodeBlock.Of((char) i.Value));
            }

            return blocks.ToArray(new JCharacter.UnicodeBlock[blocks.Size()]);
        }

        /// <returns>the typographic ascender in thousandths of the em, as in the font descriptor</returns>
        public int GetAscent()
        {
            // Converted with ToThousandths, so a font at 2048 units per em reports the same scale
            // as one at 1000.
            return ToThousandths(os2.sTypoAscender);
        }

        /// <returns>the typographic descender in thousandths of the em, as in the font descriptor</returns>
        public int GetDescent()
        {
            return ToThousandths(os2.sTypoDescender);
        }

        /// <summary>
        /// Returns one char for a BMP value, otherwise a surrogate pair: 0x1F600 gives D83D DE00.
        /// </summary>
        public static string ConvertFromUtf32(int codePoint)
        {
            if (codePoint < 0x10000)
            {
                return JCharacter.ToString((char) codePoint);
            }

            codePoint -= 0x10000;
            return JString.NewString(new char[] {(char) ((codePoint / 0x400) + 0xd800),
                (char) ((codePoint % 0x400) + 0xdc00)});
        }

        public static bool IsSurrogateHigh(char c)
        {
            return (c >= 0xd800) && (c <= 0xdbff);
        }

        public static bool IsSurrogateLow(char c)
        {
            return (c >= 0xdc00) && (c <= 0xdfff);
        }

        /// <summary>
        /// Requires that idx and idx + 1 both lie inside the text and hold a high surrogate
        /// followed by a low one.
        /// </summary>
        public static bool IsSurrogatePair(string text, int idx)
        {
            if (idx < 0 || idx > JString.Length(text) - 2)
            {
                return false;
            }
            return IsSurrogateHigh(JString.CharAt(text, idx)) && IsSurrogateLow(JString.CharAt(text, idx + 1));
        }

        public static bool IsSurrogatePair(char[] text, int idx)
        {
            if (idx < 0 || idx > text.Length - 2)
            {
                return false;
            }
            return IsSurrogateHigh(text[idx]) && IsSurrogateLow(text[idx + 1]);
        }

        /// <summary>
        /// Inverse of ConvertFromUtf32, with no check of its inputs: D83D and DE00 give 0x3D·0x400
        /// + 0x200 + 0x10000 = 0x1F600.
        /// </summary>
        public static int ConvertToUtf32(char highSurrogate, char lowSurrogate)
        {
            return ((highSurrogate - 0xd800) * 0x400) + (lowSurrogate - 0xdc00) + 0x10000;
        }

        public static int ConvertToUtf32(char[] text, int idx)
        {
            return ((text[idx] - 0xd800) * 0x400) + (text[idx + 1] - 0xdc00) + 0x10000;
        }

        public static int ConvertToUtf32(string text, int idx)
        {
            return ((JString.CharAt(text, idx) - 0xd800) * 0x400) + (JString.CharAt(text, idx + 1) - 0xdc00) + 0x10000;
        }

        /// <returns>
        /// Glyphs of the laid out text, with breakdown of
        /// contributing characters
        /// </returns>
        public GlyphItem[] ProcessLigatures(string text, Font font)
        {
            // Left-to-right by default; the overload still detects Arabic text and reverses it.
            return ProcessLigatures(text, font, false);
        }

        /// <summary>
        /// Lays text out with the Font and returns one GlyphItem per visible glyph, each with its
        /// glyph code, hmtx width, source characters and positioning offsets. Arabic is detected
        /// only when rtl is false; such text is reversed with mirrored brackets and laid out right
        /// to left. Text passed with rtl true is not reversed here.
        /// </summary>
        public GlyphItem[] ProcessLigatures(string text, Font font, bool rtl)
        {
            if (font == null || text == null)
            {
                return null;
            }
            bool arabic = !rtl && HasArabicLetters(text);
            char[] chars = arabic ? Reverse(text) : text.ToCharArray();
            rtl |= arabic;
            GlyphVector glyphs = font.LayoutGlyphVector (MetricsContext, chars, 0, chars.Length,
                rtl ? Font.LAYOUT_RIGHT_TO_LEFT : Font.LAYOUT_LEFT_TO_RIGHT);
            int n = glyphs.GetNumGlyphs();
            GlyphItem[] items = new GlyphItem[n];
            for (int i = 0; i < n; i++)
            {
                // The char index is clamped, so a glyph reported past the end still reads the last
                // char.
                int initial = JMath.Min(glyphs.GetGlyphCharIndex(i), chars.Length - 1);
                char c = chars[initial];
                int glyphCode = glyphs.GetGlyphCode(i);
                items[i] = new GlyphItem();
                items[i].posx = 0;
                items[i].glyphCode = glyphCode;
                items[i].AddGlyphComponent(c);
                // A glyph covers the chars from its own index up to the next glyph's index; in
                // right-to-left runs the previous glyph's index is used instead, and the end glyph
                // runs to the end of the text.
                int next = rtl ? (i > 0 ? glyphs.GetGlyphCharIndex(i - 1) : chars.Length)
                    : (i + 1 < n ? glyphs.GetGlyphCharIndex(i + 1) : chars.Length);
                for (int j = initial + 1; j < next && j < chars.Length; j++)
                {
                    items[i].AddGlyphComponent(chars[j]);
                }

                items[i].width = GetGlyphWidth(glyphCode);
                // utf32 is set only for a visible glyph covering exactly one surrogate pair,
                // packed like GetMetricsTT's fourth element.
                if (!IsInvisibleGlyph(glyphCode) && JCharacter.IsHighSurrogate(c) && next == initial + 2
                    && JCharacter.IsLowSurrogate(chars[initial + 1]))
                {
                    items[i].utf32 = c << 16 | chars[initial + 1];
                }
            }

            // Breakdown and positioning index items in step with the GlyphVector, so both must run
            // before invisible glyphs are stripped and the indexes shift. Kerning comes last and
            // adds to the offsets that positioning set.
            AssignBreakdown(glyphs, chars, items);
            AssignPositioning(glyphs, font.GetSize2D(), items);
            GlyphItem[] visible = ValidateAndStripInvisibleGlyphs(items);
            if (!rtl)
            {
                AssignKerning(visible);
            }

            return visible;
        }

        public int[] ShapedKerning(int[] glyphCodes)
        {
            // Fewer than two glyphs form no pairs.
            if (kerning == null || glyphCodes.Length < 2)
            {
                return null;
            }
            return kerning.GetKerning(this, glyphCodes);
        }

        /// <summary>
        /// shifts[i] is the adjustment between items i and i+1, and it is subtracted from the later
        /// item's posx.
        /// </summary>
        private void AssignKerning(GlyphItem[] items)
        {
            if (items == null)
            {
                return;
            }
            int[] codes = new int[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                codes[i] = items[i].glyphCode;
            }
            int[] shifts = ShapedKerning(codes);
            for (int i = 0; shifts != null && i + 1 < items.Length; i++)
            {
                items[i + 1].posx -= shifts[i];
            }
        }

        /// <summary>
        /// Converts GlyphVector positions to thousandths of an em and gives a nonzero posx only to
        /// combining marks placed away from where plain advances would put them, and to the glyph
        /// after such a mark. correctonbase sums the widths of visible glyphs so far; each base
        /// records that sum and its layout x. Any glyph before the first base is handled as a base,
        /// and a non-positive size leaves every item untouched.
        /// </summary>
        private void AssignPositioning(GlyphVector glyphs, float size, GlyphItem[] items)
        {
            if (size <= 0)
            {
                return;
            }
            // At 12 points, 1000/12 scales a position of 6 points to 500.
            float inverse = 1000f / size; // back to thousands
            float prior = 0; // in positive x, y = points down
            float lastcluster = 0;
            float correctonbase = 0;
            int overlap = 0;
            bool lowsurrogate = false;
            for (int i = 0; i < items.Length; i++)
            {
                if (IsInvisibleGlyph(items[i].glyphCode))
                {
                    continue;
                }
                Point2D point = glyphs.GetGlyphPosition(i);
                float x = ((float) point.GetX()) * inverse;
                // A mark is a zero-width glyph, or one whose first char is a non-spacing mark,
                // seen after a base.
                bool chainingmark = lowsurrogate && (items[i].width == 0 || (items[i].chars != null &&
                                                                             JCharacter.GetType(items[i].chars[0]) ==
                                                                             JCharacter.NON_SPACING_MARK));
                int shift = overlap;
                overlap = 0;
                if (chainingmark)
                {
                    float unitx = prior + (x - lastcluster);
                    // Example: a base of width 600 sits at x 0 and a mark at x 300. unitx = 0 +
                    // 300 = 300 while correctonbase = 600, so diff = 300. The mark gets posx 300
                    // and the next glyph posx -300, which cancels the shift.
                    int diff = JMath.Round(correctonbase - unitx);
                    if (diff != 0 || JMath.Abs(point.GetY()) * inverse >= 1)
                    {
                        shift += diff;
                        overlap = -diff;
                        // posy takes the layout y with its sign flipped, since layout y grows
                        // downward.
                        items[i].posy = JMath.Round(((float) -point.GetY()) * inverse);
                    }
                }
                else
                {
                    prior = correctonbase;
                    lastcluster = x;
                    lowsurrogate = true;
                }

                // posx combines the mark's own diff with the cancelling overlap left by a
                // preceding mark.
                items[i].posx = shift;
                correctonbase += items[i].width;
            }
        }

        public static bool IsInvisibleGlyph(int glyphCode)
        {
            // Glyph codes 65534 and above count as invisible throughout this class.
            return glyphCode >= NOTDEF;
        }

        /// <returns>fewer items when GSUB assigned an invisible glyph (0xFFFE) to part of a mutlipart char</returns>
        private static GlyphItem[] ValidateAndStripInvisibleGlyphs(GlyphItem[] items)
        {
            // Returns the same array when nothing is invisible. Otherwise the characters of an
            // invisible glyph move to the preceding visible item, and those seen before any
            // visible item are put in front of the first visible item's own characters. Example:
            // [A, invisible carrying x, B] becomes [A with x added, B].
            int validcount = 0;
            foreach (GlyphItem glyph in items)
            {
                if (!IsInvisibleGlyph(glyph.glyphCode))
                {
                    validcount++;
                }
            }

            if (validcount == items.Length)
            {
                return items;
            }

            GlyphItem[] stripped = new GlyphItem[validcount];
            int i = 0;
            GlyphItem last = null;
            List<int?> nonconforming = new ArrayList<int?>();
            foreach (GlyphItem item in items)
            {
                if (IsInvisibleGlyph(item.glyphCode))
                {
                    if (item.chars != null)
                    {
                        foreach (int invisibleChar in item.chars)
                        {
                            if (last != null)
                            {
                                last.AddGlyphComponent(invisibleChar);
                            }
                            else
                            {
                                nonconforming.Add(invisibleChar);
                            }
                        }
                    }

                    continue;
                }

                if (last == null && !nonconforming.IsEmpty())
                {
                    int[] origchars = item.chars;
                    item.chars = null;
                    foreach (int n in nonconforming)
                    {
                        int ch = n;
                        item.AddGlyphComponent(ch);
                    }

                    if (origchars != null)
                    {
                        foreach (int ch in origchars)
                        {
                            item.AddGlyphComponent(ch);
                        }
                    }

                    nonconforming.Clear();
                }

                stripped[i++] = item;
                last = item;
            }

            return stripped;
        }

        /// <summary>
        /// For each cluster of consecutive glyphs sharing one char index, spreads the cluster's
        /// chars over those glyphs instead of leaving them all on the first. Clusters of one glyph,
        /// with an invalid range, or containing surrogates are left as they are.
        /// </summary>
        private void AssignBreakdown(GlyphVector glyphs, char[] chars, GlyphItem[] items)
        {
            int length = items.Length;
            int i = 0;
            while (i < length)
            {
                int start = glyphs.GetGlyphCharIndex(i);
                int j = i;
                for (; j + 1 < length && glyphs.GetGlyphCharIndex(j + 1) == start; j++)
                {
                }

                // The cluster ends at the next glyph's char index, or at the end of the text.
                int end = j + 1 < length ? glyphs.GetGlyphCharIndex(j + 1) : chars.Length;
                int was = i;
                i = j + 1;
                if (j == was || start < 0 || end <= start || end > chars.Length)
                {
                    continue;
                }
                for (int k = start; k < end; k++)
                {
                    if (JCharacter.IsSurrogate(chars[k]))
                    {
                        was = -1;
                        break;
                    }
                }

                if (was < 0)
                {
                    continue;
                }

                bool[] mapped = new bool[end - start];
                bool[] gapped = new bool[j - was + 1];
                // Pass 1: each glyph takes a char whose cmap glyph equals it, and each char is
                // used at most once.
                for (int m = was; m <= j; m++)
                {
                    for (int km = start; km < end; km++)
                    {
                        int[] metrics = mapped[km - start] ? null : GetMetricsTT(chars[km]);
                        if (metrics != null && metrics[0] == items[m].glyphCode)
                        {
                            items[m].chars = new int[] {chars[km]};
                            mapped[km - start] = true;
                            gapped[m - was] = true;
                            break;
                        }
                    }
                }

                List<int?> unmappedchars = new ArrayList<int?>();
                for (int m = start; m < end; m++)
                {
                    if (!mapped[m - start])
                    {
                        // Pass 2: an unmatched char is NFKD-decomposed, and if any piece maps to a
                        // still-unassigned glyph of the cluster, all its pieces replace it.
                        // Example: if layout splits é into e and a combining acute, its NFKD form
                        // "e" + U+0301 lets both glyphs match below.
                        string decompose = Normalizer.Normalize(JString.ValueOf(chars[m]), Normalizer.Form.NFKD);
                        bool anydeco = false;
                        for (int dx = 0; JString.Length(decompose) > 1 && (dx < JString.Length(decompose) && !anydeco); dx++)
                        {
                            int[] metrics = GetMetricsTT(JString.CharAt(decompose, dx));
                            for (int my = was; my <= j && metrics != null; my++)
                            {
                                if (!gapped[my - was] && metrics[0] == items[my].glyphCode)
                                {
                                    anydeco = true;
                                    break;
                                }
                            }
                        }

                        if (anydeco)
                        {
                            for (int dx = 0; dx < JString.Length(decompose); dx++)
                            {
                                unmappedchars.Add(JString.CharAt(decompose, dx));
                            }
                        }
                        else
                        {
                            unmappedchars.Add(chars[m]);
                        }
                    }
                }

                // find gaps by checking all
                bool[] done = new bool[unmappedchars.Size()];
                // Pass 3 matches the pieces against the unassigned glyphs through the cmap.
                for (int m = was; m <= j; m++)
                {
                    for (int x = 0; x < unmappedchars.Size() && !gapped[m - was]; x++)
                    {
                        int[] metrics = done[x] ? null : GetMetricsTT(unmappedchars.Get(x).Value);
                        if (metrics != null && metrics[0] == items[m].glyphCode)
                        {
                            items[m].chars = new int[] {unmappedchars.Get(x).Value};
                            done[x] = true;
                            gapped[m - was] = true;
                        }
                    }
                }

                // Pass 4: glyphs still unassigned lose their chars and take the leftover pieces in
                // order, with the last gap taking any surplus.
                List<int?> gaps = new ArrayList<int?>();
                int mx;
                for (mx = was; mx <= j; mx++)
                {
                    if (!gapped[mx - was])
                    {
                        gaps.Add(mx); // unfilled
                        items[mx].chars = null; // normally assigned
                    }
                }

                int g = 0;
                for (mx = 0; mx < unmappedchars.Size() && !gaps.IsEmpty(); mx++)
                {
                    if (!done[mx])
                    {
                        items[gaps.Get(g).Value].AddGlyphComponent(unmappedchars.Get(mx).Value);
                        g = JMath.Min(g + 1, gaps.Size() - 1);
                    }
                }

                // A gap left empty gets the cluster's last char, so every glyph in the cluster
                // ends with at least one.
                foreach (int temp in gaps)
                {
                    mx = temp;
                    if (items[mx].chars == null)
                    {
                        items[mx].AddGlyphComponent(chars[end - 1]);
                    }
                }
            }
        }

        public void Cleanup()
        {
            // Lets the cache item release its font data.
            if (fontFile != null)
            {
                fontFile.Cleanup();
            }
        }

        // internal structure for 'head' table
        public class Head
        {
            public short xMin;
            public short yMin;
            public short xMax;
            public short yMax;
            /// <summary>
            /// Units per em; every width and metric conversion in this class divides by it.
            /// </summary>
            public int resolution;
            public int flags;
            /// <summary>
            /// The macStyle field of the head table.
            /// </summary>
            public int mac;
        }

        // internal structure for 'hhea' table
        public class Hhea
        {
            public short caretRise;
            public short caretRun;
            /// <summary>
            /// numberOfHMetrics, which sets the length of widthsTable.
            /// </summary>
            public int metrixNum;
        }

        // internal structure for 'OS/2' table
        public class Os2 {
            public short sTypoAscender;
            public short sTypoDescender;
            public int sCapHeight;
            /// <summary>
            /// The 10 PANOSE classification bytes copied from the OS/2 table.
            /// </summary>
            public sbyte[] panose;

            public Os2() {
                panose = new sbyte[10];
            }
        }

        public sealed class Subset
        {
            /// <summary>
            /// Subset bytes from TrueTypeWriter, kept together with that writer's new glyph id
            /// table.
            /// </summary>
            public readonly sbyte[] bytes;
            public readonly int[] newGlyphIds;

            public Subset(sbyte[] bytes, int[] newGlyphIds)
            {
                this.bytes = bytes;
                this.newGlyphIds = newGlyphIds;
            }
        }

        public sealed class SortWeightComparator : Comparator<RallaLix.Engine.Fonts.Kerning.KerningTable>, RallaLix.Java.Io.Serializable
        {
            internal const long serialVersionUID = 1L;

            public int Compare(RallaLix.Engine.Fonts.Kerning.KerningTable o1, RallaLix.Engine.Fonts.Kerning.KerningTable o2)
            {
                // Orders kerning subtables by ascending SortWeight when the kern and GPOS data are
                // merged.
                return JInteger.Compare(o1.SortWeight(), o2.SortWeight());
            }
        }
    }
}
