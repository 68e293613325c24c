using RallaLix.Awt;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Fonts;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Concurrent;
using static RallaLix.SystemPolyfill;
using IOException = System.IO.IOException;

namespace RallaLix.Engine.Html.Engine.Layout;

/// <summary>Resolves CSS font families, web fonts and fallbacks to fonts for layout.</summary>
public class FontResolver
{
    /// <summary>
    /// Replaced through SetFontCache or created on first use by FontCache(); swapping it clears the
    /// family and fallback caches that were built against the old one.
    /// </summary>
    private FontCache? currentCache;
    private readonly Map<string, Font> resolvedFonts;
    private static readonly string[] ScriptTags = new[] { "ruby", "vert", "vrt2", "vkrn", "vkna", "vpal", "kern" };
    private static readonly FontRenderContext LineMetricsContext = new(null, true, true);
    private readonly Map<string, Font> fileFonts;
    private bool strictMissing = false;
    private string? missingFamilies;
    private readonly Set<string> missingGlyphs;
    private static readonly FontRenderContext GlyphContext = new(null, false, false);
    private readonly List<WebFace> webFaces;
    private bool defaultKerning = true;
    /// <summary>
    /// Keyed by family, then by feature-value group, then by name, holding the values each name
    /// stands for; AddFeatureValues merges into it.
    /// </summary>
    private readonly Map<string, Map<string, Map<string, int[]>>> featureValues;
    private readonly Map<string, FeatureFont> featureFonts;
    private readonly Map<Font, float?> normalLineHeights;
    /// <summary>
    /// An identity map from a derived font to the named, non-generic families of its style, tried
    /// in order when the font lacks a character; it is read and written under its own lock.
    /// </summary>
    private readonly Map<Font, string[]> fallbackFamilies;
    private readonly Map<object, VerticalTables> verticalTables;
    private static readonly VerticalTables NoVerticalTables = new();
    /// <summary>
    /// Identity-keyed and cleared whenever the font cache or its generation changes; see MetricsOf.
    /// </summary>
    private readonly Map<Font, object?> metricsByFont;
    private static readonly object NoMetrics = new();
    private FontCache? metricsCache;
    private int metricsGeneration = 0;
    private readonly Map<string, Font> fallbackFonts;
    private readonly Map<string, Font> emojiFonts;
    /// <summary>
    /// A marker stored in the emoji cache for "no colour face found", so a failed search is cached
    /// rather than repeated.
    /// </summary>
    private static readonly Font NoEmoji = new(SansSerif, RallaLix.Awt.Font.PLAIN, 1);

    public FontResolver()
    {
        resolvedFonts = new HashMap<string, Font>(64);
        fileFonts = new HashMap<string, Font>();
        missingGlyphs = new LinkedHashSet<string>();
        webFaces = new ArrayList<WebFace>(0);
        featureValues = new HashMap<string, Map<string, Map<string, int[]>>>();
        featureFonts = new HashMap<string, FeatureFont>();
        normalLineHeights = new HashMap<Font, float?>();
        fallbackFamilies = new IdentityHashMap<Font, string[]>();
        verticalTables = new IdentityHashMap<object, VerticalTables>();
        metricsByFont = new IdentityHashMap<Font, object?>();
        fallbackFonts = new HashMap<string, Font>();
        // A concurrent map, unlike the other caches, so emoji lookups may fill it from several
        // threads.
        emojiFonts = new ConcurrentHashMap<string, Font>();
    }

    /// <summary>Sets pre-computed font metrics cache.</summary>
    public virtual void SetFontCache(FontCache? fontCache)
    {
        if (fontCache != currentCache)
        {
            currentCache = fontCache;
            // Resolved fonts and fallbacks were built from the previous cache's metrics, so both
            // are dropped when the cache changes.
            resolvedFonts.Clear();
            fallbackFonts.Clear();
        }
    }

    /// <summary>Returns (lazily creating) the font cache.</summary>
    public virtual FontCache? FontCache()
    {
        lock (this)
        {
            if (currentCache == null)
            {
                try
                {
                    // Built only on first use and under the lock, so concurrent callers share one
                    // cache; an I/O failure here becomes an IllegalStateException.
                    var fileCache = new RallaLix.Engine.Cache.FileCache((PD4ML) null!, FontCacheLocation, (List<string>) null!, new Properties(), (short) 0, Constants.ErrorPolicy.RELAXED);
                    currentCache = new FontCache(fileCache);
                }
                catch (IOException ioe)
                {
                    throw new IllegalStateException(FontAsMetrics, ioe);
                }
            }

            return currentCache;
        }
    }

    /// <summary>When strict, a family list that only resolves to an unmatched face is recorded
    /// for {@link #TakeMissingFamilies()}.</summary>
    public virtual void SetStrictMissing(bool strict)
    {
        strictMissing = strict;
    }

    /// <summary>The family list recorded as missing in strict mode, or {@code null}; clears the record.</summary>
    public virtual string? TakeMissingFamilies()
    {
        var message = missingFamilies;
        missingFamilies = null;
        return message;
    }

    /// <summary>The code points no font could draw, joined, or {@code null}; clears the record.</summary>
    public virtual string? TakeMissingGlyphs()
    {
        if (missingGlyphs.IsEmpty())
        {
            return null;
        }

        var shown = JString.Join(", ", missingGlyphs);
        missingGlyphs.Clear();
        return shown;
    }

    /// <summary>Registers a web font under a CSS family name.</summary>
    public virtual void Register(string family, Font font)
    {
        // With no declared range the face covers every weight from 1 to 1000 and is upright.
        Register(family, 1, 1000, false, font);
    }

    /// <summary>Registers one face of a family together with its declared weight range and style.</summary>
    public virtual void Register(string family, int weightMin, int weightMax, bool italic, Font font)
    {
        if (family == null || font == null)
        {
            return;
        }

        webFaces.Add(new WebFace(family, weightMin, weightMax, italic, font));
        // A new face can change what a family list resolves to, so earlier resolutions are
        // dropped.
        resolvedFonts.Clear();
    }

    /// <summary>Binds an {@code @font-face} source URI to a font decoded from document bytes.</summary>
    public virtual void RegisterFile(string uri, Font font)
    {
        if (uri != null && font != null)
        {
            fileFonts.Put(uri, font);
        }
    }

    /// <summary>Returns the registered web fonts for the render to expose to glyph renderers.</summary>
    public virtual List<WebFace> GetRegisteredFaces()
    {
        return Collections.UnmodifiableList(webFaces);
    }

    /// <summary>Returns {@code true} when any registered face belongs to the (lowercased) family.</summary>
    public virtual bool HasFace(string family)
    {
        var lower = JString.ToLowerCase(family, Locale.ENGLISH);
        for (var i = 0; i < webFaces.Size(); i++)
        {
            // WebFace lowercases its family on creation; only the query is lowercased here, so the
            // comparison ignores case on both sides.
            if (JString.Equals(webFaces.Get(i).family, lower))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>Removes all registered web fonts.</summary>
    public virtual void ClearRegistered()
    {
        webFaces.Clear();
        resolvedFonts.Clear();
    }

    /// <summary>Resolves the font for a computed style, caching by family/weight/size.</summary>
    public virtual Font Resolve(ComputedStyle style)
    {
        var preset = style.GetAwtFont();
        if (preset != null)
        {
            return preset;
        }

        var families = style.FontFamilies();
        var bold = style.IsBold();
        var italic = style.IsItalic();
        // A size under 1 is raised to 1, so a zero or negative font size still gives a usable
        // font.
        var size = JMath.Max(1f, style.GetFontSize());
        var computedWeight = style.FontWeight();
        // Bit 1 means font-synthesis forbids synthetic bold and bit 2 synthetic italic;
        // ResolveFamilies masks the emulated styles with these bits.
        var synthesis = (style.Is_(StyleConstants.FontSynthesisWeight, StyleConstants.None) ? 1 : 0) | (style.Is_(StyleConstants.FontSynthesisStyle, StyleConstants.None) ? 2 : 0);
        var key = new StringBuilder();
        for (var i = 0; i < families.Size(); i++)
        {
            key.Append(families.Get(i)).Append('|');
        }

        // The key joins every family with the weight, bold and italic flags, size and synthesis
        // bits, so two styles that differ in any of them never share a cached font.
        key.Append(computedWeight).Append('|').Append(bold).Append('|').Append(italic).Append('|').Append(size).Append('|').Append(synthesis);
        var cacheKey = key.ToString();
        var found = resolvedFonts.Get(cacheKey);
        if (found == null)
        {
            found = ResolveFamilies(families, computedWeight, bold, italic, size, synthesis);
            resolvedFonts.Put(cacheKey, found);
        }

        // A negative normal line height marks it as not yet computed; it is taken from the base
        // font before ApplyFeatures replaces it.
        if (style.GetNormalLineHeight() < 0f)
        {
            // the unfeatured base font's own normal height, taken before the features apply
            style.SetNormalLineHeight(NormalLineHeight(found));
        }

        found = ApplyFeatures(found, style);
        style.SetAwtFont(found);
        return found;
    }

    /// <summary>Sets the kern-by-default behavior for OpenType fonts.</summary>
    public virtual void SetDefaultKerning(bool kerning)
    {
        defaultKerning = kerning;
    }

    /// <summary>Merges per-family, per-instance {@code font-feature-values} groups into the global set.</summary>
    public virtual void AddFeatureValues(Map<string, Map<string, Map<string, int[]>>> values)
    {
        foreach (var series in values.EntrySet())
        {
            var bySet = featureValues.Get(series.GetKey());
            if (bySet == null)
            {
                bySet = new HashMap<string, Map<string, int[]>>();
                featureValues.Put(series.GetKey(), bySet);
            }

            foreach (var def in series.GetValue().EntrySet())
            {
                var byName = bySet.Get(def.GetKey());
                if (byName == null)
                {
                    byName = new HashMap<string, int[]>();
                    bySet.Put(def.GetKey(), byName);
                }

                // Names defined again in a later group overwrite earlier values; other names in
                // the same group are kept.
                byName.PutAll(def.GetValue());
            }
        }
    }

    private static void MoveUnsupportedFeature(FontFeatureStyle style, OpenTypeShaper shaper, string register, string variant)
    {
        var setting = style.features.Get(register);
        // A feature is moved only when it is set to a non-zero value and the shaper supports it
        // for neither the first nor the last script tag.
        if (setting != null && setting != 0 && !shaper.HasFeature(ScriptTags[0], style.language, register) && !shaper.HasFeature(ScriptTags[6], style.language, register))
        {
            style.features.Remove(register);
            style.features.Put(variant, setting);
        }
    }

    /// <summary>Derives a font carrying the style's OpenType feature settings, language and
    /// kerning, or returns the font unchanged when there is nothing to apply.</summary>
    private Font ApplyFeatures(Font font, ComputedStyle style)
    {
        var requested = FontFeatureStyle.Of(style, featureValues);
        // A style asking for no features, language or kerning change leaves the font as it is,
        // skipping the metrics load.
        if (requested.IsDefault())
        {
            return font;
        }

        var metrics = MetricsOf(font);
        if (metrics != null && metrics.tt == null)
        {
            try
            {
                // Face tables load on demand; a failure to load leaves tt null and the font is
                // returned unfeatured just below.
                metrics.InitMetrics();
            }
            catch (IOException)
            {
                // leave the font unfeatured
            }
        }

        var file = metrics == null ? null : metrics.tt;
        if (file == null)
        {
            return font;
        }

        // features the face's shaper does not support move to their variant tags
        var shaper = file.GetShaper(FontCache());
        if (shaper != null)
        {
            MoveUnsupportedFeature(requested, shaper, StyleConstants.Rvrn, StyleConstants.PalatalForm);
            MoveUnsupportedFeature(requested, shaper, StyleConstants.Ruby, StyleConstants.RubyForm);
            MoveUnsupportedFeature(requested, shaper, StyleConstants.Rubi, StyleConstants.RubyForm);
        }

        if (requested.language != null)
        {
            var declared = false;
            // The language counts as declared when any of the script tags lists it; without a
            // shaper it never does.
            for (var i = 0; shaper != null && i < ScriptTags.Length && !declared; i++)
            {
                declared = shaper.HasLanguage(ScriptTags[i], requested.language);
            }

            if (!declared)
            {
                // An undeclared language is dropped; if that leaves nothing else requested, the
                // plain font is used.
                requested.language = null;
                if (requested.IsDefault())
                {
                    return font;
                }
            }
        }

        // A negative kerning value means "not set" and follows the default; 1 means on and
        // anything else off.
        var kerning = requested.kerning < 0 ? defaultKerning : requested.kerning == 1;
        if (shaper == null && kerning == defaultKerning)
        {
            // non-OpenType faces have nothing to rewrite
            return font;
        }

        // The key holds face name, style, size, feature settings and kerning, so each distinct
        // combination derives one FeatureFont and reuses it.
        var faceKey = RallaLix.Engine.Fonts.FontCache.FontName(font) + StyleConstants.IncludeFontCachingDebugCodeSeparator + font.GetStyle() + StyleConstants.IncludeFontCachingDebugCodeSeparator + JString.ValueOf(font.GetSize2D())
              + StyleConstants.IncludeFontCachingDebugCodeSeparator + requested.Key() + StyleConstants.IncludeFontCachingDebugCodeSeparator + JString.ValueOf(kerning);
        var faceFont = featureFonts.Get(faceKey);
        if (faceFont == null)
        {
            faceFont = new FeatureFont(font, file, shaper, requested.features, requested.language, kerning, faceKey);
            featureFonts.Put(faceKey, faceFont);
            var layoutFace = FontCacheLayoutFace(font);
            // remember the logical face so later resolutions of this derived font reuse it
            if (layoutFace != null)
            {
                FontCache().RegisterLayoutFont(faceFont, layoutFace.face, layoutFace.style, layoutFace.weight);
            }
        }

        return faceFont;
    }

    /// <summary>The normal line height of a font: builtin faces sum their rounded line metrics
    /// table, others the rounded ascent, descent and non-negative leading; 1.2 times the size
    /// when the sum is not positive.</summary>
    public static float NormalLineHeight(Font font)
    {
        var row = BuiltinFonts.LineMetrics(font);
        if (row != null)
        {
            // builtin faces carry their line table per em: ascent, descent and line gap
            var emSize = font.GetSize2D();
            // Each of the three per-em values is rounded after scaling; at 10 pt with 0.9, 0.2 and
            // 0.05 this gives 9 + 2 + 1 = 12.
            var layoutHeight = JMath.Round(row[0] * emSize) + JMath.Round(row[1] * emSize) + JMath.Round(row[2] * emSize);
            return layoutHeight > 0f ? layoutHeight : emSize * 1.2f;
        }

        var awtMetrics = font.GetLineMetrics("Ag", LineMetricsContext);
        // A negative leading counts as zero, so it never shrinks the line below ascent plus
        // descent.
        var height = JMath.Round(awtMetrics.GetAscent()) + JMath.Round(awtMetrics.GetDescent()) + JMath.Round(JMath.Max(0f, awtMetrics.GetLeading()));
        return height > 0f ? height : font.GetSize2D() * 1.2f;
    }

    /// <summary>Returns the (cached) normal line height of a resolved font; see {@link #NormalLineHeight(Font)}.</summary>
    public virtual float NormalLineHeightOf(Font font)
    {
        var cached = normalLineHeights.Get(font);
        if (cached == null)
        {
            cached = NormalLineHeight(font);
            normalLineHeights.Put(font, cached);
        }

        return cached.Value;
    }

    private static bool IsGenericFamily(string family)
    {
        // Names starting with the Port prefix also count as generic, not only exact matches.
        return JString.Equals(family, StyleConstants.Monospace) || JString.Equals(family, StyleConstants.Arial) || JString.Equals(family, StyleConstants.Helvetica) || JString.Equals(family, StyleConstants.Sansserif)
               || JString.Equals(family, StyleConstants.Serif) || JString.StartsWith(family, StyleConstants.Port) || JString.Equals(family, StyleConstants.Courier) || JString.Equals(family, StyleConstants.Verdana)
               || JString.Equals(family, StyleConstants.PakDolorum);
    }

    private Font ResolveFamilies(List<string> families, int weight, bool bold, bool italic, float size, int synthesis)
    {
        var requestedStyle = (bold ? 1 : 0) | (italic ? 2 : 0);
        var lowercased = new ArrayList<string>(families.Size());
        var usesBuiltin = false;
        var named = new ArrayList<string>(families.Size());
        for (var i = 0; i < families.Size(); i++)
        {
            var candidate = JString.Trim(families.Get(i));
            if (JString.Length(candidate) > 0)
            {
                var lower = JString.ToLowerCase(candidate, Locale.ENGLISH);
                if (!IsGenericFamily(lower))
                {
                    named.Add(candidate);
                }

                lowercased.Add(candidate);
                // A candidate is kept in the list even when generic; usesBuiltin only records that
                // at least one generic name appeared.
                usesBuiltin |= IsGenericFamily(lower);
            }
        }

        var cache = FontCache();
        try
        {
            // Weights of 800 and above first try a face named after the first family with the bold
            // suffix, used only on an exact, well-matched name.
            if (weight >= 800 && !lowercased.IsEmpty())
            {
                // a heavy weight first asks for a face named after the first family's bold variant
                var boldName = lowercased.Get(0) + StyleConstants.Bold;
                var namedBold = cache.GetFontMetrics(new string[] { boldName }, italic ? 2 : 0, size, null);
                if (namedBold != null && namedBold.quality == 1 && JString.EqualsIgnoreCase(namedBold.fontFace, boldName))
                {
                    return FontFromMetrics(namedBold, weight, size);
                }
            }

            CachedFontMetrics? choice = null;
            if (usesBuiltin)
            {
                // with a generic family in the list, the first family that matches well or is
                // itself generic wins
                foreach (var candidate in lowercased)
                {
                    var metrics = cache.GetFontMetrics(new[] { candidate }, requestedStyle, weight, size, null);
                    // A generic candidate is taken even when its match is poor, so families listed
                    // after it are never tried.
                    if (metrics != null && (IsUsable(metrics) || IsGenericFamily(JString.ToLowerCase(candidate, Locale.ENGLISH))))
                    {
                        choice = metrics;
                        break;
                    }
                }
            }

            if (choice == null)
            {
                // With no generic family, or none that matched, the whole list goes to the cache
                // at once.
                choice = cache.GetFontMetrics(lowercased.ToArray<string>(new string[lowercased.Size()]), requestedStyle, weight, size, null);
            }

            if (choice != null && synthesis != 0)
            {
                // Only emulated styles that font-synthesis forbids count; the request then drops
                // those style bits and keeps the first choice if that lookup fails.
                var excess = ((choice.EmulateBold() ? 1 : 0) | (choice.EmulateItalic() ? 2 : 0)) & synthesis;
                if (excess != 0)
                {
                    // a style the font-synthesis setting forbids: ask for the face without it
                    var exact = cache.GetFontMetrics(new[] { choice.fontFace }, choice.style & ~excess, weight, size, null);
                    if (exact != null)
                    {
                        choice = exact;
                    }
                }
            }

            if (choice != null)
            {
                // Only the first unresolved family list is recorded until TakeMissingFamilies
                // clears it; lists with a generic family are never recorded.
                if (strictMissing && missingFamilies == null && !usesBuiltin && !IsUsable(choice))
                {
                    missingFamilies = JString.Join(", ", families);
                }

                var derived = FontFromMetrics(choice, weight, size);
                // Fallback families are remembered when more than one named family was given or
                // the only one did not resolve to itself.
                if (named.Size() > 1 || named.Size() == 1 && !JString.EqualsIgnoreCase(named.Get(0), choice.fontFace))
                {
                    lock (fallbackFamilies)
                    {
                        fallbackFamilies.Put(derived, named.ToArray<string>(new string[named.Size()]));
                    }
                }

                return derived;
            }
        }
        catch (IOException)
        {
            if (strictMissing && missingFamilies == null)
            {
                missingFamilies = JString.Join(", ", families);
            }
        }

        // Reached when the cache yields nothing or throws; the serif builtin face is then used at
        // the requested style and size.
        return BuiltinFont(FontMetricsSerif, requestedStyle, size);
    }

    private static bool IsUsable(CachedFontMetrics metrics)
    {
        // Quality values 1 and 4 are treated as usable matches here.
        return metrics.quality == 1 || metrics.quality == 4;
    }

    private Font FontFromMetrics(CachedFontMetrics metrics, int weight, float size)
    {
        Font? derived = null;
        if (metrics is not CachedType1FontMetrics)
        {
            var truetype = LoadFont(metrics.GetFontObj());
            if (truetype != null)
            {
                var synthesized = metrics.SynthesizedStyle();
                // A synthesized style is applied when deriving; otherwise only the size changes.
                derived = synthesized == 0 ? truetype.DeriveFont(size) : truetype.DeriveFont(synthesized, size);
            }
        }

        if (derived == null)
        {
            // A face that is not a builtin by name maps to the builtin serif, mono or sans face
            // for its family class.
            var face = BuiltinFonts.FaceIndex(metrics.fontFace) >= 0 ? metrics.fontFace : BuiltinFaceFor(metrics);
            // Only the bold and italic bits, 1 and 2, select a builtin face.
            var builtin = BuiltinFonts.Font(face!, metrics.style & 3);
            if (builtin == null)
            {
                throw new IllegalStateException(MakeCompatible);
            }

            derived = builtin.DeriveFont(size);
        }

        // Every derived font is registered so later lookups can map it back to its face, style and
        // weight.
        FontCache().RegisterLayoutFont(derived, metrics.fontFace, metrics.style, weight);
        ColorFonts.Register(derived, metrics);
        return derived;
    }

    private static string BuiltinFaceFor(CachedFontMetrics metrics)
    {
        var family = metrics.family.GetValueOrDefault();
        if (family == RallaLix.Engine.Fonts.FontCache.Family.SERIF)
        {
            return FontMetricsSerif;
        }

        if (family == RallaLix.Engine.Fonts.FontCache.Family.MONO)
        {
            return FontMetricsMono;
        }

        return FontMetricsSans;
    }

    private Font BuiltinFont(string face, int style, float size)
    {
        var builtin = BuiltinFonts.Font(face, style & 3);
        if (builtin == null)
        {
            throw new IllegalStateException(MakeCompatible);
        }

        var derived = builtin.DeriveFont(size);
        FontCache().RegisterLayoutFont(derived, face, style, 0);
        return derived;
    }

    private Font? LoadFont(RallaLix.Engine.Cache.CachedItem? item)
    {
        if (item == null || item.uri == null)
        {
            return null;
        }

        var uri = item.uri;
        // A cached null is also returned, so a face that failed to load is never loaded again.
        lock (fileFonts)
        {
            if (fileFonts.ContainsKey(uri))
            {
                return fileFonts.Get(uri);
            }
        }

        Font? font = null;
        try
        {
            var bytes = item.GetBytes(FontCache().fileCache);
            if (bytes != null)
            {
                var index = CollectionIndex(uri);
                font = index >= 0 ? FontFromCollection(bytes, index) : WebFontLoader.FromBytes(bytes);
            }
        }
        catch (IOException)
        {
            font = null;
        }
        catch (RuntimeException)
        {
            font = null;
        }

        lock (fileFonts)
        {
            fileFonts.Put(uri, font);
        }

        return font;
    }

    private static int CollectionIndex(string uri)
    {
        var hyphen = JString.LastIndexOf(uri, '_');
        // Needs four characters before the underscore for a ".ttc" or ".ttf" extension; otherwise
        // the URI names no collection entry.
        if (hyphen < 4)
        {
            return -1;
        }

        // The four characters right before the last underscore must be the extension, and the text
        // after it is the face index.
        var extension = JString.ToLowerCase(JString.Substring(uri, hyphen - 4, hyphen), Locale.ROOT);
        if (!JString.Equals(extension, StyleConstants.Dotttc) && !JString.Equals(extension, StyleConstants.Dotttf))
        {
            return -1;
        }

        try
        {
            return JInteger.ParseInt(JString.Substring(uri, hyphen + 1));
        }
        catch (NumberFormatException)
        {
            return -1;
        }
    }

    private static Font? FontFromCollection(sbyte[] bytes, int index)
    {
        try
        {
            var all = (Font[]) JClass.GetMethod(typeof(Font), CreateFontMethodName, new[] { typeof(RallaLix.Java.Io.InputStream) }).Invoke(null, new object[] { new RallaLix.Java.Io.ByteArrayInputStream(bytes) })!;
            // An index past the collection's faces gives null from this branch, or the single-face
            // loader when the index is 0.
            if (index < all.Length)
            {
                return all[index];
            }
        }
        catch (ReflectiveOperationException)
        {
            // without the collection factory only the first face can load
        }
        catch (RuntimeException)
        {
        }

        // Reflection or runtime failures fall back to loading the bytes as one face, which only
        // index 0 can stand for.
        return index == 0 ? WebFontLoader.FromBytes(bytes) : null;
    }

    private FontCache.LayoutFace? FontCacheLayoutFace(Font font)
    {
        return FontCache().LayoutFace_(font);
    }

    /// <summary>Maps a resolved font to its family for the generated PDF: the bundled builtin
    /// family when the face is a builtin with line metrics, otherwise the font's own family.</summary>
    public virtual string DocumentFamily(Font f)
    {
        var face = FontCacheLayoutFace(f);
        if (face != null)
        {
            var family = BuiltinFonts.DisplayFamily(face.face);
            if (family != null && BuiltinFonts.LineMetrics(f) != null)
            {
                return family;
            }
        }

        return f.GetFamily(Locale.ENGLISH);
    }

    /// <summary>A served face's sfnt bytes with its style bits and range signature for embedding
    /// in the generated PDF, or {@code null} for builtin faces, unreadable faces, faces over
    /// {@code maxBytes} (when positive) and faces whose embedding permission forbids it.</summary>
    public virtual EmbeddableFace? EmbeddableFace_(Font f, long maxBytes)
    {
        var face = FontCacheLayoutFace(f);
        // Builtin faces that have line metrics are written by their builtin family and never
        // embedded.
        if (face == null || BuiltinFonts.DisplayFamily(face.face) != null && BuiltinFonts.LineMetrics(f) != null)
        {
            return null;
        }

        var metrics = MetricsFor(f, null);
        if (metrics == null || metrics.tt == null)
        {
            return null;
        }

        sbyte[]? bytes;
        try
        {
            bytes = metrics.tt.GetFaceBytes(FontCache());
        }
        catch (IOException)
        {
            return null;
        }

        // An image shorter than the 12-byte sfnt header cannot hold a table directory; maxBytes of
        // zero or less means no size limit.
        if (bytes == null || bytes.Length < 12 || maxBytes > 0L && bytes.Length > maxBytes)
        {
            return null;
        }

        var cmap = FindTable(bytes, StyleConstants.Cmap);
        if (cmap < 0 || cmap + 64 > bytes.Length)
        {
            return null;
        }

        // restricted-licence and bitmap-only embedding permissions keep the face out
        var fsType = ((bytes[cmap + 8] & 255) << 8) | (bytes[cmap + 9] & 255);
        // An fsType low nibble of 2 is restricted-licence embedding and bit 0x200 is bitmap-only
        // embedding; either keeps the face out.
        if ((fsType & 15) == 2 || (fsType & 512) != 0)
        {
            return null;
        }

        var weightClass = ((bytes[cmap + 4] & 255) << 8) | (bytes[cmap + 5] & 255);
        var fsSelection = ((bytes[cmap + 62] & 255) << 8) | (bytes[cmap + 63] & 255);
        var signature = new int[6];
        for (var i = 0; i < 4; i++)
        {
            signature[i] = ReadInt32(bytes, cmap + 42 + 4 * i);
        }

        // The first two bytes are the table version; the code page words exist only from version 1
        // and only if 86 bytes fit, otherwise they stay zero.
        if ((((bytes[cmap] & 255) << 8) | (bytes[cmap + 1] & 255)) >= 1 && cmap + 86 <= bytes.Length)
        {
            signature[4] = ReadInt32(bytes, cmap + 78);
            signature[5] = ReadInt32(bytes, cmap + 82);
        }

        // Bold is the 0x20 selection bit or a weight class of 600 or more, so a face at weight 600
        // counts as bold even without the bit; italic is the 0x01 bit.
        return new EmbeddableFace(bytes, (fsSelection & 32) != 0 || weightClass >= 600, (fsSelection & 1) != 0, signature);
    }

    /// <summary>The offset of a named table in a TrueType image, or -1.</summary>
    private static int FindTable(sbyte[] bytes, string tag)
    {
        // The table count sits at bytes 4..5 of the sfnt header and the 16-byte table records
        // start at byte 12; the loop also stops at the end of the image, so a count larger than
        // the data never reads past it.
        var count = ((bytes[4] & 255) << 8) | (bytes[5] & 255);
        for (var i = 0; i < count && 12 + 16 * i + 16 <= bytes.Length; i++)
        {
            var entry = 12 + 16 * i;
            // Compares each byte of the record's tag with the tag's characters; the table offset
            // is the third four-byte field of the record, at entry + 8.
            if (bytes[entry] == JString.CharAt(tag, 0) && bytes[entry + 1] == JString.CharAt(tag, 1) && bytes[entry + 2] == JString.CharAt(tag, 2) && bytes[entry + 3] == JString.CharAt(tag, 3))
            {
                return ReadInt32(bytes, entry + 8);
            }
        }

        return -1;
    }

    /// <summary>The big-endian four-byte field at {@code offset}.</summary>
    private static int ReadInt32(sbyte[] bytes, int offset)
    {
        return ((bytes[offset] & 255) << 24) | ((bytes[offset + 1] & 255) << 16) | ((bytes[offset + 2] & 255) << 8) | (bytes[offset + 3] & 255);
    }

    /// <summary>The font's vertical-flow variant glyph for a character, or {@code -1} unless the
    /// face declares one (vertical text keeps the horizontal glyph).</summary>
    public virtual int VerticalGlyph(Font f, int codePoint)
    {
        var metrics = MetricsOf(f);
        if (metrics == null || metrics.tt == null)
        {
            return -1;
        }

        var forms = metrics.tt.GetVerticalForms(FontCache());
        if (forms == null)
        {
            return -1;
        }

        var mapping = f.CreateGlyphVector(GlyphContext, JString.NewString(JCharacter.ToChars(codePoint)));
        // A character that maps to several glyphs, or none, has no single glyph to replace.
        if (mapping.GetNumGlyphs() != 1)
        {
            return -1;
        }

        var glyph = mapping.GetGlyphCode(0);
        var variant = forms.Of(glyph);
        // Glyph 0 is the missing glyph, and a variant equal to the glyph means the face gives no
        // vertical form.
        return glyph != 0 && variant != glyph ? variant : -1;
    }

    /// <summary>An upright glyph's vertical advance and vertical origin (its distance from the
    /// box top), scaled to the font size, from the face's vertical metrics tables; without a
    /// default origin the top side bearing plus the glyph's ascent. {@code null} when the face
    /// carries no vertical metrics.</summary>
    public virtual float[]? UprightMetrics(Font f, int glyph)
    {
        var metrics = MetricsOf(f);
        if (metrics == null || metrics.tt == null)
        {
            return null;
        }

        VerticalTables tables;
        // The map is an identity map keyed by the face object and is read and filled under its own
        // lock, so a face's tables are read once even when several callers ask together.
        lock (verticalTables)
        {
            tables = verticalTables.Get(metrics.tt);
            if (tables == null)
            {
                tables = ReadVerticalTables(metrics.tt);
                verticalTables.Put(metrics.tt, tables);
            }
        }

        if (tables.advances == null || tables.advances.Length == 0 || glyph < 0)
        {
            return null;
        }

        var scale = f.GetSize2D() / tables.unitsPerEm;
        // Glyph ids past the advance array take the last advance, matching how vmtx shares the
        // final advance.
        var advance = tables.advances[JMath.Min(glyph, tables.advances.Length - 1)] * scale;
        float origin;
        if (tables.defaultOrigin != null)
        {
            var custom = tables.origins.Get(glyph);
            // A glyph listed in the origin table uses its own origin; every other glyph uses the
            // default one.
            origin = (custom != null ? custom : tables.defaultOrigin).Value * scale;
        }
        else
        {
            var dfAscent = 0f;
            var dfGlyph = f.CreateGlyphVector(GlyphContext, new[] { glyph }).GetGlyphOutline(0).GetBounds2D();
            if (!dfGlyph.IsEmpty())
            {
                // the glyph's top edge above its origin (Y descends in bounds space)
                dfAscent = (float) -dfGlyph.GetMinY();
            }

            // Without an origin table the origin is the top side bearing plus the outline's height
            // above the baseline; a glyph past the bearing table, or with an empty outline,
            // contributes zero for that part.
            origin = (glyph < tables.topBearings.Length ? tables.topBearings[glyph] : 0) * scale + dfAscent;
        }

        return new[] { advance, origin };
    }

    /// <summary>Reads the vertical metrics of a face; a read failure yields the shared empty
    /// tables, which are cached like any other result.</summary>
    private VerticalTables ReadVerticalTables(TrueType tt)
    {
        sbyte[]? bytes;
        try
        {
            bytes = tt.GetFaceBytes(FontCache());
        }
        catch (IOException)
        {
            return NoVerticalTables;
        }

        if (bytes == null || bytes.Length < 12)
        {
            return NoVerticalTables;
        }

        var tables = new VerticalTables();
        var head = FindTable(bytes, StyleConstants.Head);
        var maxp = FindTable(bytes, StyleConstants.Maxp);
        var vhea = FindTable(bytes, StyleConstants.Vhea);
        var vmtx = FindTable(bytes, StyleConstants.Vmtx);
        var vorg = FindTable(bytes, StyleConstants.Vorg);
        try
        {
            tables.unitsPerEm = head >= 0 ? ReadUInt16(bytes, head + 18) : 1000;
            // A zero units-per-em would divide by zero when scaling, so it falls back to 1000 like
            // a missing head table.
            if (tables.unitsPerEm == 0)
            {
                tables.unitsPerEm = 1000;
            }

            if (vhea >= 0 && vmtx >= 0 && maxp >= 0)
            {
                // numGlyphs is at offset 4 of maxp and the count of full vertical metrics at
                // offset 34 of vhea; the full count is clamped to 1..numGlyphs so the advance
                // array is never empty and never longer than the glyph count.
                var glyphs = ReadUInt16(bytes, maxp + 4);
                // For example 500 glyphs with 300 full metrics gives 300 advances, and glyphs
                // 300..499 read only a top bearing from the array that follows the 4-byte pairs.
                var full = JMath.Max(1, JMath.Min(glyphs, ReadUInt16(bytes, vhea + 34)));
                tables.advances = new int[full];
                tables.topBearings = new int[glyphs];
                for (var g = 0; g < glyphs; g++)
                {
                    if (g < full)
                    {
                        tables.advances[g] = ReadUInt16(bytes, vmtx + 4 * g);
                        // Top bearings are signed, so the unsigned sixteen bits are narrowed
                        // through short.
                        tables.topBearings[g] = (short) ReadUInt16(bytes, vmtx + 4 * g + 2);
                    }
                    else
                    {
                        // glyphs past the full metrics share the last advance
                        tables.topBearings[g] = (short) ReadUInt16(bytes, vmtx + 4 * full + 2 * (g - full));
                    }
                }
            }

            if (vorg >= 0)
            {
                // The default origin at vorg + 4 is signed; the per-glyph records follow at vorg +
                // 8 as 4-byte pairs of glyph id and signed origin, with their count at vorg + 6.
                tables.defaultOrigin = (int) ((short) ReadUInt16(bytes, vorg + 4));
                tables.origins = new HashMap<int?, int?>();
                var count = ReadUInt16(bytes, vorg + 6);
                for (var i = 0; i < count; i++)
                {
                    tables.origins.Put(ReadUInt16(bytes, vorg + 8 + 4 * i), (int) ((short) ReadUInt16(bytes, vorg + 10 + 4 * i)));
                }
            }
        }
        catch (System.IndexOutOfRangeException)
        {
            return NoVerticalTables;
        }

        return tables;
    }

    /// <summary>The unsigned big-endian sixteen bits at {@code bytes[offset]}.</summary>
    private static int ReadUInt16(sbyte[] bytes, int offset)
    {
        return ((bytes[offset] & 255) << 8) | (bytes[offset + 1] & 255);
    }

    /// <summary>A character's glyph id in a font, or {@code -1} unless the text maps to a
    /// single glyph.</summary>
    public static int GlyphOf(Font f, string ch)
    {
        var mapping = f.CreateGlyphVector(GlyphContext, ch);
        return mapping.GetNumGlyphs() != 1 ? -1 : mapping.GetGlyphCode(0);
    }

    /// <summary>The PANOSE classification of the resolved face, or {@code null} when the face
    /// declares none (all zero) or has no such data.</summary>
    public virtual sbyte[]? PanoseOf(Font f)
    {
        var metrics = MetricsFor(f, null);
        if (metrics == null || metrics.tt == null || metrics.tt.os2 == null)
        {
            return null;
        }

        foreach (var value in metrics.tt.os2.panose)
        {
            if (value != 0)
            {
                // A copy is returned so callers cannot change the face's cached PANOSE bytes.
                return (sbyte[]) metrics.tt.os2.panose.Clone();
            }
        }

        return null;
    }

    /// <summary>Whether the resolved face is monospaced.</summary>
    public virtual bool IsMonospaced(Font f)
    {
        var metrics = MetricsFor(f, null);
        return metrics != null && metrics.tt != null && metrics.tt.isMonospaced;
    }

    private CachedFontMetrics? MetricsOf(Font c)
    {
        var cache = FontCache();
        // Cached metrics are dropped whenever the font cache is swapped or its generation changes,
        // so no lookup outlives the cache that produced it.
        if (cache != metricsCache || cache.Generation() != metricsGeneration)
        {
            metricsByFont.Clear();
            metricsCache = cache;
            metricsGeneration = cache.Generation();
        }

        var found = metricsByFont.Get(c);
        if (found == null)
        {
            var resolved = MetricsFor(c, null);
            // A failed lookup is stored as the NoMetrics sentinel so it is cached too; a plain
            // null would be read back as "not looked up yet" and retried every time.
            metricsByFont.Put(c, resolved == null ? NoMetrics : resolved);
            return resolved;
        }

        // The map is an identity map, so two equal but distinct Font objects are looked up
        // separately.
        return found == NoMetrics ? null : (CachedFontMetrics) found;
    }

    private CachedFontMetrics? MetricsFor(Font c, string? text)
    {
        var face = FontCacheLayoutFace(c);
        if (face == null)
        {
            return null;
        }

        try
        {
            return FontCache().GetFontMetrics(new[] { face.face }, face.style, face.weight, c.GetSize2D(), text);
        }
        catch (IOException)
        {
            return null;
        }
    }

    /// <summary> Finds a font distinct from the base that can display a char (run substitution).</summary>
    public virtual Font? FallbackFor(Font base_, int codePoint)
    {
        return FallbackFor(base_, codePoint, false);
    }

    /// <summary> The Unicode private use areas, BMP (E000..F8FF) and planes 15/16.</summary>
    public static bool IsPrivateUse(int cp)
    {
        // Everything from F0000 upward counts, covering planes 15 and 16.
        return cp >= 0xE000 && cp <= 0xF8FF || cp >= 0xF0000;
    }

    /// <summary> Hiragana, katakana, katakana phonetic extensions and halfwidth katakana.</summary>
    public static bool IsKana(int cp)
    {
        return cp >= 0x3040 && cp <= 0x309F || cp >= 0x30A0 && cp <= 0x30FF || cp >= 0x31F0 && cp <= 0x31FF || cp >= 0xFF66 && cp <= 0xFF9F;
    }

    /// <summary> True when the string contains hiragana or katakana. </summary>
    public static bool ContainsKana(string s)
    {
        for (var i = 0; i < JString.Length(s); i++)
        {
            // Checks UTF-16 units one at a time, so a supplementary character is never matched as
            // kana.
            if (IsKana(JString.CharAt(s, i)))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>CJK ideographs, CJK symbols, Hangul and fullwidth forms. </summary>
    private static bool IsCjk(int c)
    {
        return c >= 0x4E00 && c <= 0x9FFF || c >= 0x3400 && c <= 0x4DBF || c >= 0xF900 && c <= 0xFAFF || c >= 0x20000 && c <= 0x2FFFF || c >= 0x3000 && c <= 0x303F || c >= 0xAC00 && c <= 0xD7A3 || c >= 0x1100 && c <= 0x11FF || c >= 0x3130 && c <= 0x318F || c >= 0xFF00 && c <= 0xFFEF;
    }

    public static bool ContainsCjkOrKana(string s)
    {
        if (s == null)
        {
            return false;
        }

        var len = JString.Length(s);
        var i = 0;
        while (i < len)
        {
            var cp = JCharacter.CodePointAt(s, i);
            if (IsKana(cp) || IsCjk(cp))
            {
                return true;
            }

            // Steps by code point, so surrogate pairs are tested as one character, reaching the
            // supplementary ideographs.
            i += JCharacter.CharCount(cp);
        }
        return false;
    }

    /// <summary> The font for the code point at {@code i}: the run's font for emoji continuations
    /// and joiner sequences, a color emoji font before an emoji presentation or keycap mark,
    /// otherwise a fallback.</summary>
    public virtual Font? FontAt(Font base_, string s, int i, Font? runFont, bool preferJapanese)
    {
        int cp = JString.CodePointAt(s, i);
        if (runFont != null && i > 0)
        {
            // Emoji continuations and characters after a zero width joiner stay in the run's font
            // so the sequence keeps one face.
            if (RallaLix.Engine.Fonts.FontCache.IsEmojiContinuation(cp) || JString.CodePointBefore(s, i) == 0x200D)
            {
                return runFont;
            }
        }

        int next = i + JCharacter.CharCount(cp);
        if (next < JString.Length(s))
        {
            int sel = JString.CodePointAt(s, next);
            // Only a following U+FE0F presentation selector or U+20E3 keycap mark asks for a
            // colour emoji face.
            if (sel == 0xFE0F || sel == 0x20E3)
            {
                Font? color = EmojiFor(base_, cp);
                if (color != null)
                {
                    return color;
                }
            }
        }

        return FallbackFor(base_, cp, preferJapanese);
    }

    /// <summary> A color-emoji font for the code point, cached by codepoint, style and size.</summary>
    public virtual Font? EmojiFor(Font base_, int codePoint)
    {
        if (base_ == null)
        {
            return null;
        }

        // Keyed by code point, base style and size, so the cached font already has the base
        // font's size.
        var key = codePoint + StyleConstants.IncludeFontCachingDebugCodeSeparator + base_.GetStyle() + StyleConstants.IncludeFontCachingDebugCodeSeparator + JString.ValueOf(base_.GetSize2D());
        var found = emojiFonts.Get(key);
        if (found == null)
        {
            found = NoEmoji;
            var one = JString.NewString(JCharacter.ToChars(codePoint));
            var face = FontCacheLayoutFace(base_);
            foreach (var family in RallaLix.Engine.Fonts.FontCache.EMOJI_FAMILIES)
            {
                try
                {
                    var metrics = FontCache().GetFontMetrics(new[] { family }, face == null ? base_.GetStyle() : face.style, face == null ? 400 : face.weight, base_.GetSize2D(), null);
                    // A family is taken only when the cache returns that exact face, it draws the
                    // character and it carries colour tables.
                    if (metrics != null && JString.EqualsIgnoreCase(family, metrics.fontFace) && metrics.CanDisplay(one) && metrics.tt != null && metrics.tt.HasColorTables())
                    {
                        found = FontFromMetrics(metrics, face == null ? 400 : face.weight, base_.GetSize2D());
                        break;
                    }
                }
                catch (IOException)
                {
                    // skip an unusable family
                }
            }

            emojiFonts.Put(key, found);
        }

        return found != NoEmoji ? found : null;
    }

    /// <summary>Finds a font distinct from the base that can display a char.</summary>
    public virtual Font? FallbackFor(Font base_, int codePoint, bool preferJapanese)
    {
        if (base_ == null)
        {
            return null;
        }

        if (base_ is FeatureFont feature)
        {
            // coverage is the base face's; the feature font stays unless another face is needed
            var basis = feature.Base_();
            var derivedFallback = FallbackFor(basis, codePoint, preferJapanese);
            // The base face's fallback is used only when it is a different face or style;
            // otherwise the feature font is kept.
            if (derivedFallback != basis && (!JString.Equals(RallaLix.Engine.Fonts.FontCache.FontName(derivedFallback), RallaLix.Engine.Fonts.FontCache.FontName(basis)) || derivedFallback.GetStyle() != basis.GetStyle()))
            {
                return derivedFallback;
            }

            return base_;
        }

        string[] degree;
        lock (fallbackFamilies)
        {
            degree = fallbackFamilies.Get(base_);
        }

        // The key includes the code point, face name, style and the remembered fallback families,
        // so fonts resolved from different family lists never share an entry.
        var codePointBefore = codePoint + StyleConstants.IncludeFontCachingDebugCodeSeparator + RallaLix.Engine.Fonts.FontCache.FontName(base_) + StyleConstants.IncludeFontCachingDebugCodeSeparator + base_.GetStyle()
              + (degree == null ? StyleConstants.Empty : StyleConstants.IncludeFontCachingDebugCodeSeparator + JString.Join(StyleConstants.IncludeFontCachingDebugCodeSeparator, degree));
        var resolved = fallbackFonts.Get(codePointBefore);
        if (resolved == null)
        {
            resolved = base_;
            var one = JString.NewString(JCharacter.ToChars(codePoint));
            var baseMetrics = MetricsFor(base_, null);
            bool covered;
            try
            {
                covered = baseMetrics == null ? base_.CanDisplay(codePoint) : baseMetrics.CanDisplay(one);
            }
            catch (IOException)
            {
                // Coverage that cannot be read counts as covered, so no fallback is searched and
                // nothing is recorded as missing.
                covered = true;
            }

            var face = FontCacheLayoutFace(base_);
            if (!covered && degree != null)
            {
                foreach (var candidate in degree)
                {
                    try
                    {
                        var metrics = FontCache().GetFontMetrics(new[] { candidate }, face == null ? base_.GetStyle() : face.style, face == null ? 400 : face.weight, base_.GetSize2D(),
                            null);
                        // A candidate returning the base face's own metrics, or a poor match, is
                        // skipped.
                        if (metrics != null && metrics != baseMetrics && IsUsable(metrics) && metrics.CanDisplay(one))
                        {
                            resolved = FontFromMetrics(metrics, face == null ? 400 : face.weight, base_.GetSize2D());
                            covered = true;
                            break;
                        }
                    }
                    catch (IOException)
                    {
                        // skip an unusable candidate
                    }
                }
            }

            if (!covered && IsPrivateUse(codePoint))
            {
                // a private use character no font carries is only recorded for TakeMissingGlyphs
                if (missingGlyphs.Size() < 32)
                {
                    missingGlyphs.Add(JString.Format(StyleConstants.Fmt0, codePoint));
                }
            }
            else if (!covered)
            {
                // Asks the cache for the base face with the character as text, letting it pick
                // another face that covers it.
                var fallbackMetrics = MetricsFor(base_, one);
                bool fallbackCoveredByFallback;
                try
                {
                    fallbackCoveredByFallback = fallbackMetrics != null && fallbackMetrics != baseMetrics && fallbackMetrics.CanDisplay(one);
                }
                catch (IOException)
                {
                    fallbackCoveredByFallback = false;
                }

                if (fallbackCoveredByFallback)
                {
                    var baseLayout = FontCacheLayoutFace(base_);
                    resolved = FontFromMetrics(fallbackMetrics!, baseLayout == null ? 0 : baseLayout.weight, base_.GetSize2D());
                }
                else
                {
                    // a character no font carries is recorded, whitespace and control
                    // characters excepted
                    if (!JCharacter.IsWhitespace(codePoint) && !JCharacter.IsISOControl(codePoint) && missingGlyphs.Size() < 32)
                    {
                        missingGlyphs.Add(JString.Format(StyleConstants.Fmt0, codePoint));
                    }
                }
            }

            // The result is cached even when it is the base font, so an uncovered character is
            // searched and recorded only once.
            fallbackFonts.Put(codePointBefore, resolved);
        }

        // a fallback at another size is rescaled to the base font's size
        if (resolved != base_ && resolved.GetSize2D() != base_.GetSize2D())
        {
            return ResizeFallback(resolved, base_);
        }

        return resolved;
    }

    private Font ResizeFallback(Font resolved, Font base_)
    {
        var derived = resolved.DeriveFont(base_.GetSize2D());
        var face = FontCacheLayoutFace(resolved);
        if (face != null)
        {
            FontCache().RegisterLayoutFont(derived, face.face, face.style, face.weight);
        }

        return derived;
    }

    /// <summary>True when the font resolves to cached metrics that are not a Type 1 builtin.</summary>
    public virtual bool KeepsMissingApart(Font font)
    {
        var metrics = font == null ? null : MetricsOf(font);
        return metrics != null && !(metrics is CachedType1FontMetrics);
    }

    /// <summary>True when every character of {@code text} can be drawn by the given font.</summary>
    public virtual bool CanDisplayAll(Font font, string text)
    {
        if (font == null)
        {
            // A null font, or coverage that cannot be read, counts as able to draw everything.
            return true;
        }

        var metrics = MetricsOf(font);
        try
        {
            return metrics == null ? font.CanDisplayUpTo(text) < 0 : metrics.CanDisplay(text);
        }
        catch (IOException)
        {
            return true;
        }
    }

    /// <summary>True when the font can draw the code point.</summary>
    public virtual bool CanDisplay(Font font, int codePoint)
    {
        return CanDisplayAll(font, JString.NewString(JCharacter.ToChars(codePoint)));
    }

    /// <summary> Resolves a named font at the given style and size, against this resolver's cache.</summary>
    public virtual Font Font(string family, int style, float size)
    {
        try
        {
            var metrics = FontCache().GetFontMetrics(new[] { family }, style, size, null);
            if (metrics != null)
            {
                // Bit 1 of the style selects weight 700, otherwise 400.
                return FontFromMetrics(metrics, (style & 1) != 0 ? 700 : 400, size);
            }
        }
        catch (IOException)
        {
            // fall through to the sans family
        }

        return BuiltinFont(FontMetricsSans, style, size);
    }

    /// <summary>Resolves a named family to a cached font, or <code>null</code> when the family is
    /// neither generic nor a well-matched face.</summary>
    public virtual Font? Font(string family)
    {
        var fontCache = FontCache();
        try
        {
            var metrics = fontCache.GetFontMetrics(new[] { family }, RallaLix.Awt.Font.PLAIN, 12f, null);
            if (metrics == null)
            {
                return null;
            }

            // A specific family that matched only poorly gives null instead of a substitute face.
            if (!IsGenericFamily(JString.ToLowerCase(family, Locale.ENGLISH)) && !IsUsable(metrics))
            {
                return null;
            }

            return FontFromMetrics(metrics, 400, 12f);
        }
        catch (IOException)
        {
            return null;
        }
    }

    /// <summary>A web face, matched case-insensitively against the family a style names.</summary>
    public class WebFace
    {
        public readonly string family;

        public readonly int weightMin;

        public readonly int weightMax;

        public readonly bool italic;

        public readonly Font font;

        public WebFace(string family, int weightMin, int weightMax, bool italic, Font font)
        {
            this.family = JString.ToLowerCase(family, Locale.ENGLISH);
            this.weightMin = weightMin;
            this.weightMax = weightMax;
            this.italic = italic;
            this.font = font;
        }
    }

    /// <summary>A served face's bytes and style bits for embedding in a generated PDF.</summary>
    public sealed class EmbeddableFace
    {
        /// <summary>The sfnt image.</summary>
        public readonly sbyte[] bytes;

        /// <summary>The bold bit of fsSelection (0x20), or a weight class of 600 or more.</summary>
        public readonly bool bold;

        /// <summary>The italic bit of fsSelection (0x01).</summary>
        public readonly bool italic;

        /// <summary>The face's range bits: four Unicode range words, then two code page range words
        /// (zero when the table version lacks them).</summary>
        public readonly int[] signature;

        public EmbeddableFace(sbyte[] bytes, bool bold, bool italic, int[] signature)
        {
            this.bytes = bytes;
            this.bold = bold;
            this.italic = italic;
            this.signature = signature;
        }
    }

    /// <summary>A face's vertical metric tables, cached per face.</summary>
    public sealed class VerticalTables
    {
        /// <summary>The em square's units per em (1000 when absent).</summary>
        public int unitsPerEm;

        /// <summary>The per-glyph vertical advances (the remaining glyphs share the last), null without vertical metrics.</summary>
        public int[] advances;

        /// <summary>The per-glyph top side bearings, null without vertical metrics.</summary>
        public int[] topBearings;

        /// <summary>The default vertical origin, null when the face gives none.</summary>
        public int? defaultOrigin;

        /// <summary>The per-glyph vertical origins overriding the default.</summary>
        public Map<int?, int?> origins;
    }
}
