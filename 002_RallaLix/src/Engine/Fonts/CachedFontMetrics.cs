using RallaLix;
using RallaLix.Awt;
using RallaLix.Engine.Cache;
using RallaLix.Engine.Util;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Fonts
{
    /// <summary>
    /// Metrics and capabilities information for a specific font face/size/style/alias.
    /// </summary>
    /// <remarks>
    /// Metrics and capabilities information for a specific font face/size/style/alias.
    /// Instances are immutable and shared by all uses of a specific size of a font.
    /// </remarks>
    public class CachedFontMetrics : Base
    {
        /// <summary>
        /// Match-quality flags are distinct powers of two, so several can be combined in one short
        /// with bitwise OR.
        /// </summary>
        public const short EXACTMATCH = 1;

        public const short FALLBACKMATCH = 2;

        public const short EMULATEDMATCH = 4;

        public const short FAMILYMATCH = 8;

        public const short LASTRESORTMATCH = 16;

        /// <summary>
        /// Wall-clock milliseconds of the last use; Cleanup compares it against a 300000 ms (five
        /// minute) idle window.
        /// </summary>
        private long lastAccess;

        public System.Nullable<FontCache.Family> family;

        protected internal CachedItem fontObj;

        private CachedFontMetrics normal;

        public FontCache fontCache;

        public FontMetrics fm;

        public TrueType tt;

        /// <summary>use this font to do font lookups.</summary>
        public string fontFace;

        public int style;

        public float size;

        protected internal bool emulateStyle;

        protected internal bool naturalStyle;

        private JCharacter.UnicodeBlock[] languageGroups;

        /// <summary>plain font from which this font was derived</summary>
        public CachedFontMetrics plain;

        /// <summary>associated bold font (may be equal to this)</summary>
        public CachedFontMetrics bold;

        /// <summary>associated italic font (may be equal to this)</summary>
        public CachedFontMetrics italic;

        /// <summary>associated bold italic font (may be equal to this)</summary>
        public CachedFontMetrics boldItalic;

        /// <summary>substitutions to check first, prior to using this font for some specific text</summary>
        public Vector<CachedFontMetrics.Substitution> substitutions;

        //
        // Detect use of all unicode characters.
        //
        private HashSet<int?> invisibleChars;

        private HashSet<GlyphItem> usedGlyphs;

        private Font font;

        /// <summary>alias of font family, if any.</summary>
        /// <remarks>
        /// alias of font family, if any.  PDF files with aliases can't be created when one font offers
        /// both regular and bold, for example.
        /// </remarks>
        protected internal string alias;

        /// <summary>
        /// Set once loading or deriving the font has failed; CanDisplay and GetLanguageGroups then
        /// answer false or null without retrying.
        /// </summary>
        private bool noFont;

        /// <summary>
        /// A negative value means the space width has not been measured yet; GetSpaceWidth fills it
        /// in on first use.
        /// </summary>
        public float spaceWidth = -1f;

        public short quality;

        /// <summary>Constructor to call for build-in reference fonts (Helvetica, Times-Roman, etc.).</summary>
        /// <param name="fontFace">the font family/facename</param>
        /// <param name="style">style bits indicating the style requested (plain, bold, italic)</param>
        /// <param name="size">the font size</param>
        /// <param name="fontObj">the resource behind this font instance (i.e.</param>
        /// <param name="fontCache">the owning FontCache instance</param>
        protected internal CachedFontMetrics(string fontFace, int style, float size, CachedItem fontObj, FontCache fontCache
            ) : base(fontCache.fileCache.GetLogLevel(), Constants.logLogFonts)
        {
            lastAccess = JSystem.CurrentTimeMillis();
            // The space and font prefixes are stripped before storing, so lookups by fontFace
            // compare bare face names.
            fontFace = Util.Util.ReplaceString(fontFace, Constants.prefixSpace, Constants.empty);
            fontFace = Util.Util.ReplaceString(fontFace, Constants.prefixFonts, Constants.empty);
            this.fontCache = fontCache;
            this.fontFace = fontFace;
            this.style = style;
            this.size = size;
            this.fontObj = fontObj;
            invisibleChars = new HashSet<int?>();
            usedGlyphs = new LinkedHashSet<GlyphItem>();
        }

        /// <summary>Determine whether an existing instance of a CachedPDFFont could be used in place of a new one having the given parameters.
        ///     </summary>
        /// <param name="plainFont">the physical font resource</param>
        /// <param name="size">the desired size (maybe approximated)</param>
        /// <param name="style">the desired styles (may be approximated)</param>
        /// <param name="emulatedStyle">the styles to be emulated (if any, given plain font)</param>
        /// <param name="naturalStyle">flag indicating that synthesizing should be avoided in favor of natural fonts</param>
        /// <returns>if the conditions match sufficiently that it can be reused to satisfy a request for this font file instance.
        ///     </returns>
        public virtual bool Matches(CachedItem plainFont, float size, int style, bool emulatedStyle, bool naturalStyle
            )
        {
            // The resource is compared by reference, so an equal but separately loaded CachedItem
            // does not match. Size is compared exactly, so 12f and 12.0001f give different
            // instances.
            return Equals(emulateStyle, emulatedStyle) && Equals(this.naturalStyle, naturalStyle) && ReferenceEquals(fontObj, plainFont) &&
                 this.size == size && this.style == style;
        }

        public virtual bool IsNaturalStyle()
        {
            return naturalStyle;
        }

        public virtual void SetNaturalStyle(bool naturalStyle)
        {
            this.naturalStyle = naturalStyle;
        }

        /// <summary>
        /// The style to pass to <c>DeriveFont(int)</c>, as opposed to style
        /// the whole font to style synthesization, is set to 0.
        /// </summary>
        /// <returns>the originally requested style, possibly blanked due to natural style preference.</returns>
        private int AltStyle()
        {
            // When natural style is preferred and nothing is emulated, style 0 is passed to
            // DeriveFont, so the file's own face is used without synthetic bold or italic.
            // Otherwise the requested style bits are passed through.
            return naturalStyle && !emulateStyle ? 0 : style;
        }

        /// <summary>The style to be synthesized when deriving the AWT font.</summary>
        public virtual int SynthesizedStyle()
        {
            return AltStyle();
        }

        public CachedFontMetrics(short logLevel, string componentName) : base(logLevel, componentName)
        {
            // This constructor leaves usedGlyphs null; RegisterCodes creates it lazily for that
            // reason.
            lastAccess = JSystem.CurrentTimeMillis();
            spaceWidth = -1f;
            invisibleChars = new HashSet<int?>();
        }

        private void AccessWasMade()
        {
            lastAccess = JSystem.CurrentTimeMillis();
        }

        /// <summary>Expunge font metrics and TrueType cache data when no uses have been made recently.
        /// 	</summary>
        /// <returns>true if some possibly reusable resource has been lost to purge.</returns>
        public virtual bool Cleanup()
        {
            // Does nothing until five minutes have passed since the last access, so fonts in
            // active use keep their metrics and TrueType data.
            if (lastAccess + 300000L > JSystem.CurrentTimeMillis())
            {
                return false;
            }
            // Restarting the idle window first makes a variant that links back to this instance
            // return at the check above, so linked variants do not recurse into each other.
            AccessWasMade();
            fm = null;
            fontObj.Cleanup();
            // The styled variants can refer back to this instance, so self references are skipped.
            if (italic != null && !ReferenceEquals(italic, this))
            {
                italic.Cleanup();
            }
            if (bold != null && !ReferenceEquals(bold, this))
            {
                bold.Cleanup();
            }
            if (boldItalic != null && !ReferenceEquals(boldItalic, this))
            {
                boldItalic.Cleanup();
            }
            if (plain != null && !ReferenceEquals(plain, this))
            {
                plain.Cleanup();
            }
            if (tt != null)
            {
                tt.Cleanup();
                tt = null;
            }
            return true;
        }

        public override string ToString()
        {
            return FontCache.ExtendNameWithStyle(fontFace, style) + Constants.prefixSpace + JString.ValueOf(size);
        }

        /// <summary>Retrieves one of the several metrics instances for the same file-based font resource associated with particular styles.
        ///     </summary>
        /// <remarks>
        /// Retrieves one of the several metrics instances for the same file-based font resource associated with particular styles.
        /// Either the linked
        /// <see cref="normal"/>
        /// size is returned, or this instance (when <c>normal == null</c>).
        /// </remarks>
        public virtual CachedFontMetrics CanonicalSize()
        {
            // Non-normal sizes share alias, used characters and used glyphs through the canonical
            // instance, so every size feeds one embedding set.
            return normal == null ? this : normal;
        }

        /// <summary>Create a link from non-normal font size instance to the normal size.</summary>
        /// <remarks>
        /// Create a link from non-normal font size instance to the normal size.
        /// Other derived bold, italic, and boldItalic instances are not handled here yet.
        /// </remarks>
        /// <param name="canonical">the normal, non-derived instance</param>
        public virtual void LinkToCanonicalSize(CachedFontMetrics canonical)
        {
            normal = canonical;
        }

        /// <summary>Retrieves the name by which this font is known.</summary>
        /// <returns>font name</returns>
        public virtual string GetAlias()
        {
            return CanonicalSize().alias;
        }

        /// <summary>Associates an alternative name with this font.</summary>
        /// <remarks>
        /// Associates an alternative name with this font.
        /// Link goes to point toward canonical base instance for a style.
        /// </remarks>
        /// <param name="alias">font name</param>
        public virtual void SetAlias(string alias)
        {
            CanonicalSize().alias = alias;
        }

        public virtual bool EmulateItalic()
        {
            // Bit 2 is italic and bit 1 is bold, the same encoding GetStyledVestion uses (3 means
            // bold italic).
            return emulateStyle && ((style & 2) != 0);
        }

        public virtual bool EmulateBold()
        {
            return emulateStyle && ((style & 1) != 0);
        }

        /// <summary>Mark this instance's ranking of whether it is the best font to satisfy a string's characters, in an ordered collection.
        ///     </summary>
        /// <param name="quality">the match score, with lower values being a better match.</param>
        public virtual void SetQuality(short quality)
        {
            this.quality = quality;
        }

        /// <summary>variant of same resource sized to 'size' for a different style of this font -- plain, italic, bold, bolditalic</summary>
        /// <param name="style">the style to be matched</param>
        /// <returns>the match instance, if any mandated styled resource exists in the Library.</returns>
        public virtual CachedFontMetrics GetStyledVestion(int style)
        {
            // Only the four combinations 0 to 3 are stored; any other style value yields null.
            switch (style)
            {
                case 0:
                {
                    return plain;
                }

                case 1:
                {
                    return bold;
                }

                case 2:
                {
                    return italic;
                }

                case 3:
                {
                    return boldItalic;
                }

                default:
                {
                    return null;
                }
            }
        }

        public virtual void SetStyledVestion(int style, CachedFontMetrics font)
        {
            // Style values outside 0 to 3 are ignored silently.
            switch (style)
            {
                case 0:
                {
                    plain = font;
                    return;
                }

                case 1:
                {
                    bold = font;
                    return;
                }

                case 2:
                {
                    italic = font;
                    return;
                }

                case 3:
                {
                    boldItalic = font;
                    return;
                }
            }
        }

        private Font DeriveF2j(File file)
        {
            // A face index above 0 selects a font inside a collection file; it can only be
            // honoured when the reflective CREATE_FONTS entry point exists.
            int face = FontCache.CollectionFace(fontObj.uri);
            if (face > 0 && FontCache.CREATE_FONTS != null)
            {
                try
                {
                    Font[] awts = (Font[])FontCache.CREATE_FONTS.Invoke(null, new object[] { file });
                    // An out-of-range index falls through to loading the first font of the file.
                    if (face < awts.Length)
                    {
                        return awts[face];
                    }
                }
                catch (ReflectiveOperationException e)
                {
                    Log(8, fontCache.fileCache.errorPolicy, Constants.ErrorPolicy.NORMAL, 
                        "AWT doesn't know how to create a font at collection index " + face + " for "
                         + fontObj.uri + Constants.prefixContaining + e + Constants.prefixReportBug);
                }
            }
            return Font.CreateFont(Font.TRUETYPE_FONT, file);
        }

        private bool IsPre8Window8()
        {
            // Without CREATE_FONTS, a collection face other than the first cannot be opened as its
            // own AWT font, so AWT coverage checks would look at the wrong face.
            return FontCache.CREATE_FONTS == null && FontCache.CollectionFace(fontObj.uri) > 0;
        }

        /// <summary>Loads the TrueType data and the AWT font with its metrics, if not done yet.</summary>
        public virtual void InitMetrics()
        {
            // Waits for any asynchronous download or conversion of the resource before its bytes
            // or file are read.
            fontObj.WaitAsyncCompleted();
            AccessWasMade();
            // Runs the loading only while either the TrueType data or the AWT font is still
            // missing; after that the call only refreshes lastAccess.
            if (tt == null || font == null)
            {
                if (fontObj.uri != null)
                {
                    try
                    {
                        tt = fontCache.GetTrueType(fontObj.uri);
                    }
                    catch (System.IO.IOException e)
                    {
                        Log(8, fontCache.fileCache.errorPolicy, Constants.ErrorPolicy.NORMAL,
                            Constants.msgTrueTypeLoadFailed + fontObj.uri + Constants.prefixContaining + JThrowable.GetMessage(e) + Constants.prefixReportBug);
                        noFont = true;
                    }
                }
                else
                {
                    Log(8, fontCache.fileCache.errorPolicy, Constants.ErrorPolicy.NORMAL, Constants.msgFontWithoutUri);
                }
                // Built-in Type 1 resources have no file or bytes, so AWT font creation is
                // skipped; fm stays null and noFont ends up set below.
                if (!JString.Equals(CachedType1Font.X_FONT_TYPE1, fontObj.GetMime()))
                {
                    try
                    {
                        bool convert = (fontObj.GetMime() != null && JString.IndexOf(fontObj.GetMime(), Constants.markerConvertible) >= 0)
                            || (fontObj.uri != null && JString.IndexOf(fontObj.uri, Constants.markerConvertible) >= 0);
                        bool convertVariant = false;
                        if (convert)
                        {
                            convertVariant = (fontObj.GetMime() != null && JString.IndexOf(fontObj.GetMime(), Constants.markerConvertibleVariant) >= 0)
                                || (fontObj.uri != null && JString.IndexOf(fontObj.uri, Constants.markerConvertibleVariant) >= 0);
                            // The variant marker overrides the plain marker, so at most one
                            // conversion mode is active per resource.
                            convert = !convertVariant;
                        }
                        // Each conversion mode can be disabled by runtime property; when no
                        // properties exist, conversion stays enabled.
                        convert &= fontCache.fileCache.runtimeProperties == null
                            || JString.EqualsIgnoreCase(fontCache.fileCache.runtimeProperties.GetProperty(Constants.propConvertFonts, Constants.propEnabled), Constants.propEnabled);
                        convertVariant &= fontCache.fileCache.runtimeProperties == null
                            || JString.EqualsIgnoreCase(fontCache.fileCache.runtimeProperties.GetProperty(Constants.propConvertFontsVariant, Constants.propEnabled), Constants.propEnabled);
                        if (convert | convertVariant)
                        {
                            sbyte[] bytes = fontObj.GetBytes(fontCache.fileCache);
                            // Bytes already in sfnt form are left unchanged. A failed conversion
                            // (null) keeps the original bytes.
                            if (bytes == null || !FontConverter.IsSfnt(bytes))
                            {
                                bytes = bytes == null ? null : FontConverter.Convert(bytes, convertVariant);
                                if (bytes != null)
                                {
                                    fontObj.OverrideBytes(bytes);
                                }
                            }
                        }
                        File file = fontObj.LocalFile();
                        if (file == null)
                        {
                            // AWT loads fonts from a file, so a resource that is only held in
                            // memory is written to a local copy first.
                            fontObj.ForceLocalVersion(fontCache.fileCache);
                            file = fontObj.LocalFile();
                        }
                        font = DeriveF2j(file);
                        // The style is applied before the kerning and ligature attributes; each
                        // DeriveFont returns a new font that keeps the earlier settings.
                        font = font.DeriveFont(AltStyle(), size);
                        if (fontCache.IsApplyKerning())
                        {
                            font = font.DeriveFont<int>(Collections.SingletonMap<TextAttribute, int>(TextAttribute.KERNING, TextAttribute.KERNING_ON));
                        }
                        if (fontCache.SupportComplexScripts())
                        {
                            font = font.DeriveFont<int>(Collections.SingletonMap<TextAttribute, int>(TextAttribute.LIGATURES, TextAttribute.LIGATURES_ON));
                        }
                        fm = Toolkit.GetDefaultToolkit().GetFontMetrics(font);
                        ColorFonts.Register(font, this);
                        // Color fonts can report zero ascent and descent because they have no
                        // outlines. The typographic ascender and descender are then scaled to the
                        // font size. For example, ascender 1900 at resolution 2048 and size 12
                        // gives about 11.1, which rounds to 11.
                        if (fm.GetAscent() == 0 && fm.GetDescent() == 0 && tt != null && tt.HasColorTables()
                            && tt.head.resolution > 0 && tt.os2.sTypoAscender > 0)
                        {
                            fm = new CachedFontMetrics.OutlinelessMetrics(fm, tt.os2.sTypoAscender * size / tt.head.resolution,
                                -tt.os2.sTypoDescender * size / tt.head.resolution);
                        }
                    }
                    catch (FontFormatException e)
                    {
                        Log(8, fontCache.fileCache.errorPolicy, Constants.ErrorPolicy.NORMAL,
                            Constants.msgFontCreateFailed + fontObj.uri + Constants.prefixContaining + JThrowable.GetMessage(e) + Constants.prefixReportBug);
                        tt = null;
                        noFont = true;
                    }
                    catch (System.IO.IOException e)
                    {
                        Log(8, fontCache.fileCache.errorPolicy, Constants.ErrorPolicy.NORMAL,
                            Constants.msgFontCreateFailed + fontObj.uri + Constants.prefixContaining + JThrowable.GetMessage(e) + Constants.prefixReportBug);
                        tt = null;
                        noFont = true;
                    }
                }
            }
            // Covers fonts whose metrics were dropped by Cleanup while the AWT font was kept.
            if (fm == null && font != null)
            {
                fm = Toolkit.GetDefaultToolkit().GetFontMetrics(font);
            }
            if (fm == null)
            {
                noFont = true;
            }
        }

        public virtual void SetFamily(System.Nullable<FontCache.Family> family, FontCache fontCache)
        {
            this.family = family;
        }

        public virtual Font DeriveFont()
        {
            InitMetrics();
            FontMetrics metrics = GetFm();
            if (metrics == null)
            {
                // Without metrics, a fallback face with the same style is returned; the size is
                // truncated to whole points.
                return new Font(Constants.fallbackFontFace, style, JavaCast.ToInt((double)size));
            }
            return metrics.GetFont().DeriveFont(AltStyle(), size);
        }

        public virtual FontMetrics GetFm()
        {
            InitMetrics();
            return fm;
        }

        public virtual int[] GetKerning(string text)
        {
            InitMetrics();
            return tt == null ? null : tt.GetKerning(text);
        }

        public virtual int[] GetKerning(int[] text)
        {
            InitMetrics();
            return tt == null ? null : tt.GetKerning(text);
        }

        public virtual void AddSubstitution(CachedFontMetrics ref_, string text)
        {
            if (substitutions == null)
            {
                substitutions = new Vector<CachedFontMetrics.Substitution>();
            }
            substitutions.AddElement(new CachedFontMetrics.Substitution(ref_, text));
        }

        public virtual CachedFontMetrics GetCapableSubstitution(string text, int style)
        {
            if (substitutions == null)
            {
                return null;
            }
            Iterator<CachedFontMetrics.Substitution> it = substitutions.Iterator();
            while (it.HasNext())
            {
                CachedFontMetrics.Substitution substitution = it.Next();
                // Substitutions are tried in the order they were added; the first one with the
                // exact style that can show the whole text wins.
                if (substitution.ref_ != null && substitution.ref_.style == style && substitution.ref_.CanDisplay(text))
                {
                    return substitution.ref_;
                }
            }
            return null;
        }

        public virtual bool IsEmulateStyle()
        {
            return emulateStyle;
        }

        public virtual CachedItem GetFontObj()
        {
            return fontObj;
        }

        public virtual void SetEmulateStyle(bool emulateStyle)
        {
            this.emulateStyle = emulateStyle;
        }

        public virtual bool IsTTF()
        {
            return true;
        }

        public virtual int GetBoundingBoxWidth()
        {
            InitMetrics();
            if (tt != null && tt.head.resolution > 0)
            {
                // Scales the head bounding box to a 1000-unit em. For example, xMin -1000, xMax
                // 3000 and resolution 2048 give 4000*1000/2048 = 1953.
                return (tt.head.xMax - tt.head.xMin) * 1000 / tt.head.resolution;
            }
            // Without TrueType data, fixed per-family widths in the same 1000-unit scale are used.
            // A null family falls to the last value.
            if (family.GetValueOrDefault() == FontCache.Family.MONO)
            {
                return 744;
            }
            if (family.GetValueOrDefault() == FontCache.Family.SERIF)
            {
                return 2614;
            }
            return 2665;
        }

        public virtual bool CanDisplay(string sampleText)
        {
            if (noFont)
            {
                return false;
            }
            // Null or empty text counts as displayable, but only when the font itself loaded.
            if (sampleText == null || JString.Length(sampleText) == 0)
            {
                return true;
            }
            // The cheap Unicode-range and cache checks come first, so fonts that cannot match are
            // rejected without loading their metrics.
            if (!fontCache.IsCoveredByUnicodeRange(fontFace, sampleText))
            {
                return false;
            }
            if (!fontCache.MayDisplay(fontObj, sampleText))
            {
                return false;
            }
            InitMetrics();
            if (fm == null)
            {
                return false;
            }
            string text = sampleText;
            if (tt != null && !tt.IsDecoFont())
            {
                text = CachedType1FontMetrics.NormalizeText(text);
            }
            // On such collection faces the glyph table of the TrueType data decides, because the
            // AWT font may not be the requested face.
            if (tt != null && IsPre8Window8())
            {
                return tt.HasGlyphs(text);
            }
            bool displayable = fm.GetFont().CanDisplayUpTo(text) < 0;
            if (!displayable && tt != null && tt.IsDecoFont())
            {
                // symbol fonts map their glyphs into the private use area
                char[] chars = JString.ToCharArray(text);
                for (int i = 0; i < chars.Length; i++)
                {
                    // OR-ing with 0xF000 moves a character into the U+F0xx private use range. For
                    // example, 'A' (0x41) becomes 0xF041.
                    chars[i] = (char)(chars[i] | 0xF000);
                }
                displayable = fm.GetFont().CanDisplayUpTo(JString.NewString(chars)) < 0;
            }
            return displayable;
        }

        public virtual bool CanDisplay(FontCache.Substring[] texts)
        {
            if (noFont)
            {
                return false;
            }
            if (texts == null || texts.Length == 0)
            {
                return true;
            }
            JCharacter.UnicodeBlock[] groups = GetLanguageGroups();
            // A font that reports no script groups is treated as covering none of them.
            if (groups == null || groups.Length == 0)
            {
                return false;
            }
            foreach (FontCache.Substring text in texts)
            {
                bool found = false;
                foreach (JCharacter.UnicodeBlock group in groups)
                {
                    // Groups are compared by reference, which relies on UnicodeBlock values being
                    // shared singletons.
                    if (ReferenceEquals(text.group, group))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    return false;
                }
            }
            return true;
        }

        public virtual JCharacter.UnicodeBlock[] GetLanguageGroups()
        {
            if (noFont)
            {
                return null;
            }
            if (languageGroups != null)
            {
                return languageGroups;
            }
            InitMetrics();
            if (tt != null)
            {
                languageGroups = tt.GetLanguageGroups();
                if (tt.HasUTF32Map())
                {
                    // Fonts with a UTF-32 cmap also claim the surrogate blocks, so text split into
                    // surrogate groups is accepted.
                    JCharacter.UnicodeBlock[] surrogates = new JCharacter.UnicodeBlock[] { JCharacter.UnicodeBlock.HIGH_PRIVATE_USE_SURROGATES,
                        JCharacter.UnicodeBlock.HIGH_SURROGATES, JCharacter.UnicodeBlock.LOW_SURROGATES };
                    JCharacter.UnicodeBlock[] extended = new JCharacter.UnicodeBlock[languageGroups.Length + 3];
                    JSystem.Arraycopy(languageGroups, 0, extended, 0, languageGroups.Length);
                    JSystem.Arraycopy(surrogates, 0, extended, languageGroups.Length, 3);
                    languageGroups = extended;
                }
            }
            return languageGroups;
        }

        public virtual void RegisterChars(string txt)
        {
            AccessWasMade();
            if (txt == null)
            {
                return;
            }
            CachedFontMetrics canonical = CanonicalSize();
            int i = 0;
            while (i < JString.Length(txt))
            {
                // Iterates by code point so each supplementary character is recorded once rather
                // than as two surrogate halves.
                int codePoint = JString.CodePointAt(txt, i);
                canonical.invisibleChars.Add(JInteger.ValueOf(codePoint));
                i += JCharacter.CharCount(codePoint);
            }
        }

        public virtual void RegisterCodes(GlyphItem[] txt)
        {
            AccessWasMade();
            if (txt == null)
            {
                return;
            }
            CachedFontMetrics canonical = CanonicalSize();
            if (canonical.usedGlyphs == null)
            {
                canonical.usedGlyphs = new LinkedHashSet<GlyphItem>();
            }
            foreach (GlyphItem glyph in txt)
            {
                canonical.usedGlyphs.Add(glyph);
            }
        }

        public virtual string GetUsedChars()
        {
            object[] chars = CanonicalSize().invisibleChars.ToArray();
            // Sorting gives GetUsedChars an ascending code-point order, whatever order the
            // characters were first used in.
            Arrays.Sort<object>(chars);
            StringBuilder sb = new StringBuilder();
            foreach (object codePoint in chars)
            {
                sb.AppendCodePoint(JNumber.IntValue(codePoint));
            }
            return sb.ToString();
        }

        public virtual HashMap<int?, GlyphItem> GetUsedGlyphs(bool allGlyphs)
        {
            InitMetrics();
            // tt is used without a null check, so this relies on the TrueType data having loaded.
            return tt.GetUsedGlyphs(GetUsedChars(), CanonicalSize().usedGlyphs, allGlyphs);
        }

        public virtual float GetBaseline(bool useAwtFontMetrics)
        {
            InitMetrics();
            if (fm == null)
            {
                return size * 0.8f;
            }
            int ascent = fm.GetAscent();
            int descent = fm.GetDescent();
            // When ascent plus descent exceeds the em size, the overflow is split evenly and one
            // unit is added. For example, ascent 11, descent 4 and size 12 give 11 - 1.5 + 1 =
            // 10.5.
            if (ascent + descent > size)
            {
                return ascent - (ascent + descent - size) / 2f + 1f;
            }
            return ascent;
        }

        public virtual float GetSpaceWidth(bool useAwtFontMetrics)
        {
            if (spaceWidth >= 0f)
            {
                return spaceWidth;
            }
            spaceWidth = GetStringWidth(Constants.prefixSpace, useAwtFontMetrics);
            return spaceWidth;
        }

        public virtual float GetStringWidth(string str, bool useAwtFontMetrics)
        {
            if (str == null || JString.Equals(Constants.empty, str))
            {
                return 0f;
            }
            InitMetrics();
            // Once measured, a single space is returned from the cache, whichever metrics mode is
            // asked for.
            if (JString.Length(str) == 1 && JString.CharAt(str, 0) == ' ' && spaceWidth >= 0f)
            {
                return spaceWidth;
            }
            // Color fonts are always measured by ColorFonts, so useAwtFontMetrics does not apply
            // to them.
            if (tt != null && fm != null && tt.HasColorTables())
            {
                return ColorFonts.Width(fm.GetFont(), tt, str, false);
            }
            if (useAwtFontMetrics && fm != null)
            {
                return (float)fm.GetStringBounds(str, (Graphics)null).GetWidth();
            }
            if (tt == null)
            {
                InitMetrics();
            }
            // TrueType widths are in 1000-unit em space. For example, 500 units at size 12 give 6.
            // TrueType data that still failed to load gives 0, as for empty text.
            return tt == null ? 0f : tt.GetWidth(fontCache, str, font) * size / 1000f;
        }

        public static bool HasSurrogates(string text)
        {
            if (text == null)
            {
                return false;
            }
            for (int i = 0; i < JString.Length(text); i++)
            {
                if (JCharacter.IsSurrogate(JString.CharAt(text, i)))
                {
                    return true;
                }
            }
            return false;
        }

        public virtual GlyphItem[] ProcessLigatures(string content)
        {
            return ProcessLigatures(content, false);
        }

        public virtual GlyphItem[] ProcessLigatures(string content, bool rtl)
        {
            // Without TrueType data no shaping is done and null is returned; InitMetrics is not
            // called here.
            if (tt != null)
            {
                AccessWasMade();
                return tt.ProcessLigatures(content, font, rtl);
            }
            return null;
        }

        public virtual string ConvertToHex(string text)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                int i = 0;
                while (i < JString.Length(text))
                {
                    int codePoint = JString.CodePointAt(text, i);
                    i += JCharacter.CharCount(codePoint);
                    // Code points up to 255 are written as a single byte; higher ones are encoded
                    // with hexEncoding, which may give several bytes.
                    sbyte[] bytes = codePoint <= 255
                        ? new sbyte[] { (sbyte)codePoint }
                        : JString.GetBytes(JString.NewString(JCharacter.ToChars(codePoint)), Constants.hexEncoding);
                    foreach (sbyte b in bytes)
                    {
                        // Masking with 255 turns the signed byte into 0..255 so ToHexString gives
                        // two digits at most, and single digits are padded.
                        string hex = JInteger.ToHexString(255 & b);
                        sb.Append(JString.Length(hex) == 1 ? Constants.hexPadding + hex : hex);
                    }
                }
            }
            catch (UnsupportedEncodingException)
            {
            }
            return sb.ToString();
        }

        public class Substitution
        {
            public CachedFontMetrics ref_;

            public string text;

            public Substitution(CachedFontMetrics ref_, string text)
            {
                this.ref_ = ref_;
                this.text = text;
            }
        }

        /// <summary>Metrics for fonts without outlines (color fonts), with ascent and descent taken from the font tables.</summary>
        public sealed class OutlinelessMetrics : FontMetrics
        {
            internal const long serialVersionUID = 1L;

            internal readonly FontMetrics awt;

            internal readonly int ascent;

            internal readonly int descent;

            /// <summary>
            /// Descent is stored as a positive magnitude, whatever sign the caller passes.
            /// </summary>
            public OutlinelessMetrics(FontMetrics awt, float ascent, float descent) : base(awt.GetFont())
            {
                this.awt = awt;
                this.ascent = JMath.Round(ascent);
                this.descent = JMath.Round(JMath.Abs(descent));
            }

            public override int GetAscent()
            {
                return ascent;
            }

            public override int GetDescent()
            {
                return descent;
            }

            public override int GetLeading()
            {
                return 0;
            }

            public override int GetMaxAscent()
            {
                return ascent;
            }

            public override int GetMaxDescent()
            {
                return descent;
            }

            /// <summary>
            /// Character widths still come from the wrapped AWT metrics; only the vertical metrics
            /// are replaced.
            /// </summary>
            public override int CharWidth(char ch)
            {
                return awt.CharWidth(ch);
            }

            public override int[] GetWidths()
            {
                return awt.GetWidths();
            }
        }
    }
}
