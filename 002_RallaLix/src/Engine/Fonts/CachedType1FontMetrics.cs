/*
 * Provides width, baseline, kerning and displayability metrics for the built-in Type1 fonts from
 * static per-style tables, using AWT font metrics only when the cached font object carries the
 * TrueType mime type. SetFamily must run before measuring, because it selects the width table, the
 * vertical metrics and, when the cache enables kerning, a kerning table. Text passes through
 * NormalizeForType1 before it is encoded or measured: space-like code points become plain spaces,
 * default-ignorable ones are dropped and two hyphen characters become '-'. Character widths are
 * fractions of the font size, and kerning values are per 1000 of it; both are scaled by size at
 * the end.
 */
using RallaLix.Awt;
using RallaLix.Engine.Cache;
using RallaLix.Engine.Fonts.Kerning;
using RallaLix.Engine.Util;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;

namespace RallaLix.Engine.Fonts
{
    /// <summary>
    /// Static Type1 font metrics for the base14 fonts.
    /// </summary>
    public class CachedType1FontMetrics : CachedFontMetrics
    {
        /// <summary>The widths of the latin1 characters.</summary>
        private double[] widths;

        /// <summary>The font ascent.</summary>
        private int ascent;

        /// <summary>The font descent below the baseline (as a negative number).</summary>
        private int descent;

        /// <summary>The font cap height.</summary>
        private int capHeight;

        /// <summary>The font line descent below the baseline (as a positive number).</summary>
        private int lineDescent;

        /// <summary>The basic kerning pair table for this font (ISO-8859-1).</summary>
        private StaticFontKerningData.KerningTable kerningTable;

        /// <summary>
        /// Construct a new type1 font.
        /// </summary>
        /// <param name="fontFace">the font-face (use a base14 font!)</param>
        /// <param name="style">the java.awt.Font style</param>
        /// <param name="size">the font size</param>
        /// <param name="fontObj">the underlying font object (maybe <code>null</code>)</param>
        /// <param name="fontCache">the cache object</param>
        protected internal CachedType1FontMetrics(string fontFace, int style, float size, CachedItem fontObj, FontCache fontCache)
            : base(fontFace, style, size, fontObj, fontCache)
        {
            // The base constructor still receives the unstripped face name; the assignment below
            // replaces it with the form that has the space and hyphen markers removed.
            fontFace = Util.Util.ReplaceString(fontFace, NonStdFontStrings.IN_SPACE, NonStdFontStrings.EMPTY);
            fontFace = Util.Util.ReplaceString(fontFace, NonStdFontStrings.IN_HYPHEN, NonStdFontStrings.EMPTY);
            this.fontFace = fontFace;
            this.style = style;
            this.size = size;
            this.fontObj = fontObj;
        }

        /// <summary>
        /// Creates the AWT metrics lazily and at most once, and only for a TrueType font object;
        /// the float size is truncated to an int for the AWT font. In every other case fm stays
        /// null, and callers fall back to the static tables.
        /// </summary>
        public override void InitMetrics()
        {
            if (fm == null && fontObj != null && JString.Equals(FontCache.ttfMime, fontObj.GetMime()))
            {
                Font awtFont = new Font(fontFace, style, JavaCast.ToInt(size));
                fm = Toolkit.GetDefaultToolkit().GetFontMetrics(awtFont);
            }
        }

        public override void SetFamily(FontCache.Family? family, FontCache fontCache)
        {
            base.SetFamily(family, fontCache);
            // When kerning is disabled, kerningTable keeps whatever it held before, which is null
            // on a fresh instance.
            if (fontCache.IsApplyKerning())
            {
                kerningTable = StaticFontKerningData.GetKerningTable(family, style);
            }
            if (family == FontCache.Family.SANS)
            {
                // Case 2 selects the oblique table, 1 the bold table and 3 the bold-oblique table;
                // any other style value gets the regular table.
                switch (style)
                {
                    case 2:
                        widths = StaticFontData.helveticaObliqueWidth;
                        break;
                    case 1:
                        widths = StaticFontData.helveticaBoldWidths;
                        break;
                    case 3:
                        widths = StaticFontData.helveticaBoldObliqueWidths;
                        break;
                    default:
                        widths = StaticFontData.helveticaWidths;
                        break;
                }
                capHeight = 718;
                descent = -207;
                ascent = 905;
                lineDescent = 212;
                return;
            }
            // MONO sets only vertical metrics, because GetStringWidth measures this family as a
            // fixed 0.6 of the size per character and never reads widths.
            if (family == FontCache.Family.MONO)
            {
                capHeight = 629;
                descent = -157;
                ascent = 833;
                lineDescent = 300;
                return;
            }
            // Every family other than SANS and MONO falls through to the Times tables.
            switch (style)
            {
                case 2:
                    widths = StaticFontData.timesItalicWidth;
                    break;
                case 1:
                    widths = StaticFontData.timesBoldWidth;
                    break;
                case 3:
                    widths = StaticFontData.timesBoldItalicWidth;
                    break;
                default:
                    widths = StaticFontData.timesRomanWidth;
                    break;
            }
            capHeight = 683;
            descent = -217;
            ascent = 891;
            lineDescent = 216;
        }

        /// <summary>
        /// Returns true for 847 and 1564, for any value inside the ranges 6155–6159, 8203–8207,
        /// 8234–8238, 8288–8303 and 65024–65039, for 65279, and for 65520–65528. For example, 8205
        /// fails the 8203–8207 test, reaches the break and returns true, while 65 passes every
        /// range test and returns false.
        /// </summary>
        public static bool IsDefaultIgnorable(int ch)
        {
            switch (ch)
            {
                case 847:
                case 1564:
                    break;
                default:
                    if (ch < 6155 || ch > 6159)
                    {
                        if (ch < 8203 || ch > 8207)
                        {
                            if (ch < 8234 || ch > 8238)
                            {
                                if (ch < 8288 || ch > 8303)
                                {
                                    if (ch < 65024 || ch > 65039)
                                    {
                                        if (ch == 65279)
                                        {
                                            return true;
                                        }
                                        return ch >= 65520 && ch <= 65528;
                                    }
                                }
                            }
                        }
                    }
                    break;
            }
            return true;
        }

        public static bool IsSpaceLike(int ch)
        {
            // True only for 8192–8202, 8239, 8287 and 12288; this set does not overlap the one
            // IsDefaultIgnorable accepts.
            if ((ch < 8192 || ch > 8202) && ch != 8239 && ch != 8287 && ch != 12288)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null for null input. The input instance itself is returned when no character
        /// needs changing, so callers may get the same string back.
        /// </summary>
        public static string NormalizeText(string text)
        {
            if (text == null)
            {
                return null;
            }
            int start = 0;
            int length = JString.Length(text);
            // A fast scan finds the first character that is space-like or ignorable; everything
            // before it is copied in one step.
            while (start < length && !IsDefaultIgnorable(JString.CharAt(text, start)) && !IsSpaceLike(JString.CharAt(text, start)))
            {
                start++;
            }
            if (start == length)
            {
                return text;
            }
            StringBuilder sb = new StringBuilder(length);
            sb.Append(text, 0, start);
            while (start < length)
            {
                char ch = JString.CharAt(text, start);
                // Space-like characters are checked first and become ' ', ignorable ones are
                // dropped, and all others are kept unchanged.
                if (IsSpaceLike(ch))
                {
                    sb.Append(' ');
                }
                else if (!IsDefaultIgnorable(ch))
                {
                    sb.Append(ch);
                }
                start++;
            }
            return sb.ToString();
        }

        public static string NormalizeForType1(string text)
        {
            string normalized = NormalizeText(text);
            if (normalized != null)
            {
                return WithHyphenMinus(normalized);
            }
            return null;
        }

        /// <summary>
        /// Only the two listed dash characters are replaced; other dash-like code points pass
        /// through unchanged.
        /// </summary>
        public static string WithHyphenMinus(string text)
        {
            return JString.Replace(JString.Replace(text, '‐', '-'), '‑', '-');
        }

        /// <summary>
        /// Returns the input unchanged when every char is below 128. Otherwise, from the first
        /// non-ASCII position on, it walks by code point so that a surrogate pair counts as one
        /// unit: n is 2 for such a pair and 1 otherwise. Code points that are neither drawable nor
        /// hyphens are replaced by a single '?'.
        /// </summary>
        public static string WithUnwritableAsDrawn(string text)
        {
            int length = JString.Length(text);
            int start = 0;
            while (start < length && JString.CharAt(text, start) < 128)
            {
                start++;
            }
            if (start == length)
            {
                return text;
            }
            CharsetEncoder encoder = Charset.ForName(NonStdFontStrings.ENCODE).NewEncoder();
            StringBuilder sb = new StringBuilder(length);
            sb.Append(text, 0, start);
            while (start < length)
            {
                int cp = JString.CodePointAt(text, start);
                int n = JCharacter.CharCount(cp);
                // A code point counts as drawable when it is ASCII, space-like, ignorable, 1026 or
                // 8470, or when the ENCODE charset can encode its chars.
                bool drawable = cp < 128 || IsSpaceLike(cp) || IsDefaultIgnorable(cp) || cp == 1026 || cp == 8470 || encoder.CanEncode(JString.SubSequence(text, start, start + n));
                // This test comes before the drawable check, so 8208 and 8209 always become '-',
                // whatever the encoder reports.
                if (cp == 8208 || cp == 8209)
                {
                    sb.Append('-');
                    start += n;
                    continue;
                }
                if (drawable)
                {
                    sb.AppendCodePoint(cp);
                    start += n;
                    continue;
                }
                sb.Append('?');
                start += n;
            }
            return sb.ToString();
        }

        /// <summary>
        /// A null sample counts as displayable.
        /// </summary>
        public override bool CanDisplay(string sampleText)
        {
            if (sampleText == null)
            {
                return true;
            }
            sampleText = NormalizeForType1(sampleText);
            try
            {
                sbyte[] requallybytes = JString.GetBytes(sampleText, NonStdFontStrings.ENCODE);
                for (int i = 0; i < requallybytes.Length; i++)
                {
                    // Byte 63 is '?', which the encoder writes for characters it cannot map. A '?'
                    // byte that does not match a literal '?' in the text means a lost character.
                    // The index comparison relies on the charset producing one byte per char.
                    if (requallybytes[i] == 63 && JString.CharAt(sampleText, i) != '?')
                    {
                        Log2(512, "Base14Font " + fontFace + " cannot display '" + sampleText + "'");
                        return false;
                    }
                }
            }
            catch (UnsupportedEncodingException)
            {
            }
            // Also reached when the charset is unsupported, because the exception is swallowed, so
            // the result is then true.
            Log2(512, "Base14Font " + fontFace + " can display '" + sampleText + "'");
            return true;
        }

        /// <summary>
        /// When AWT metrics are requested and exist, their positive ascent wins. Otherwise, for
        /// SANS at size 10: ascender = 9.05 and descender = 2.12. Their sum, 11.17, exceeds 10, so
        /// half the excess (0.585) is subtracted and 1 added, giving 9.465.
        /// </summary>
        public override float GetBaseline(bool useAwtFontMetrics)
        {
            if (useAwtFontMetrics)
            {
                InitMetrics();
                if (fm != null)
                {
                    float baseline = fm.GetAscent();
                    if (baseline > 0f)
                    {
                        return baseline;
                    }
                }
            }
            if (ascent > 0)
            {
                float ascenderHeight = ((size * ascent) / 1000f);
                float descenderHeight = ((size * lineDescent) / 1000f);
                if (ascenderHeight + descenderHeight > size)
                {
                    return ascenderHeight - ((ascenderHeight + descenderHeight - size) / 2.0f) + 1.0f;
                }
                return ascenderHeight;
            }
            // Reached only while ascent is 0, that is, before SetFamily. Then capHeight and
            // descent are also 0, and the integer expression is 1200 / 2 = 600, giving 0.6 * size.
            // With capHeight 683 and descent -217 it would be (517 - 217) / 2 + 683 = 833.
            return (size * (((1200 - capHeight) + descent) / 2 + capHeight) / 1000f);
        }

        /// <summary>
        /// Builds one entry per char from the pair formed with the following char; the last char is
        /// paired with 65535. Returns null when there is no table or when every entry is zero, so
        /// callers must handle null.
        /// </summary>
        public override int[] GetKerning(string text)
        {
            int[] kerning = null;
            bool hasKerning = false;
            if (kerningTable != null)
            {
                char[] chars = JString.ToCharArray(text);
                int n = chars.Length;
                kerning = new int[n];
                for (int i = 0; i < n; i++)
                {
                    int current = chars[i];
                    int next = ((i + 1 < n) ? ((int)chars[i + 1]) : 65535);
                    kerning[i] = kerningTable.GetKerning(current, next);
                    hasKerning |= kerning[i] != 0;
                }
            }
            if (!hasKerning)
            {
                return null;
            }
            return kerning;
        }

        /// <summary>
        /// A null string measures 0. Normalization runs first, so ignorable characters add no width
        /// and kerning sees the normalized text.
        /// </summary>
        public override float GetStringWidth(string str, bool useAwtFontMetrics)
        {
            if (str == null)
            {
                return 0f;
            }
            str = NormalizeForType1(str);
            if (useAwtFontMetrics)
            {
                InitMetrics();
                if (fm != null)
                {
                    // AWT returns an integer width here, which bypasses the tables and kerning.
                    return fm.StringWidth(str);
                }
            }
            if (family == FontCache.Family.MONO)
            {
                return ((float)JString.Length(str)) * size * 0.6f;
            }
            double width = 0.0;
            int len = JString.Length(str);
            for (int i = 0; i < len; i++)
            {
                int ch = JString.CharAt(str, i);
                // Characters fall back to 0.6 when no table is set or when a code above 255 cannot
                // be mapped into 0–255 by FromUnicode.
                if (widths == null)
                {
                    width += 0.6;
                }
                else if (ch > 255)
                {
                    ch = RallaLix.Engine.Util.Commons.FromUnicode(ch);
                    if (ch >= 0 && ch <= 255)
                    {
                        width += widths[ch];
                    }
                    else
                    {
                        width += 0.6;
                    }
                }
                else
                {
                    width += widths[ch];
                }
            }
            // Kerning values are per 1000 units. For "AV" at size 12 with widths a and v and a
            // kerning sum k, the result is (a + v + k / 1000) * 12.
            int kerningWidth = 0;
            if (kerningTable != null)
            {
                int[] kerning = GetKerning(str);
                if (kerning != null)
                {
                    foreach (int value in kerning)
                    {
                        kerningWidth += value;
                    }
                }
            }
            return (float)(width + ((float)kerningWidth / 1000.0f)) * size;
        }

        /// <summary>
        /// Always false, even when InitMetrics has attached AWT metrics for a TrueType font object.
        /// </summary>
        public override bool IsTTF()
        {
            return false;
        }
    }
}
