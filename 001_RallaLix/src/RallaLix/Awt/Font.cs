/*
 * Describes a font as a logical name, a style bit set, an integer and a fractional point size, and
 * kerning and ligature flags over a FontFace. The face is found through FontRegistry or loaded
 * from TrueType bytes. Derived fonts share the face and copy the other state, while every instance
 * starts with its own empty strike caches. Measurement and glyph lookup go through GlyphTransform
 * strikes. A strike is chosen by the render context's fractional-metrics flag, whether bold must
 * be synthesized, and any uniform scale or full matrix, and each is built once per key under a
 * lock on its cache.
 */
using Adapters;
using RallaLix.Java.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace RallaLix.Awt
{
    public class Font
    {
        // Logical font names defined in the spec
        public const string DIALOG = "Dialog";
        public const string DIALOG_INPUT = "DialogInput";
        public const string SANS_SERIF = "SansSerif";
        public const string SERIF = "Serif";
        public const string MONOSPACED = "Monospaced";

        // Style constants
        public const int PLAIN = 0;
        public const int BOLD = 1;
        public const int ITALIC = 2;

        // BaselineIndex constants
        public const int ROMAN_BASELINE = 0;
        public const int CENTER_BASELINE = 1;
        public const int HANGING_BASELINE = 2;

        // Font formats
        public const int TRUETYPE_FONT = 0;
        public const int TYPE1_FONT = 1;

        // Layout modes
        public const int LAYOUT_LEFT_TO_RIGHT = 0;
        public const int LAYOUT_RIGHT_TO_LEFT = 1;
        public const int LAYOUT_NO_START_CONTEXT = 2;
        public const int LAYOUT_NO_LIMIT_CONTEXT = 4;

        protected string name;
        protected int style;
        protected int size;
        protected float pointSize;

        internal FontFace nativeFont;
        private bool kerning;
        private bool ligatures;

        /// <summary>
        /// Strikes for untransformed or unit-scale contexts, keyed by fractional metrics and
        /// synthetic bold. Point size is fixed per instance, so it is not part of any cache key.
        /// </summary>
        private readonly Dictionary<ValueTuple<bool, bool>, GlyphTransform> strikeCache =
            new Dictionary<ValueTuple<bool, bool>, GlyphTransform>();
        /// <summary>
        /// Same key plus the uniform scale factor from GetUniformScale.
        /// </summary>
        private readonly Dictionary<ValueTuple<bool, bool, double>, GlyphTransform> scaledStrikeCache =
            new Dictionary<ValueTuple<bool, bool, double>, GlyphTransform>();
        /// <summary>
        /// Keyed by the four linear matrix components of non-uniform, invertible transforms.
        /// Translation is never read, so it is not part of the key.
        /// </summary>
        private readonly Dictionary<ValueTuple<bool, bool, double, double, double, double>, GlyphTransform> transformedStrikeCache =
            new Dictionary<ValueTuple<bool, bool, double, double, double, double>, GlyphTransform>();

        public Font(string name, int style, int size)
        {
            // A null name is replaced by a default from ja.Messages before the face is looked up
            // by name and normalized style.
            this.name = name ?? ja.Messages.gO();
            // Any bit outside BOLD and ITALIC resets the whole style to PLAIN, so 3 stays bold
            // italic but 4 or 5 becomes 0.
            this.style = (style & ~(BOLD | ITALIC)) == 0
                ? style : PLAIN;
            this.size = size;
            this.pointSize = size;
            nativeFont = FontRegistry.FindFont(this.name, this.style);
        }

        /// <summary>
        /// Shares the source's face and copies every setting except the strike caches, which start
        /// empty.
        /// </summary>
        public Font(Font font)
        {
            name = font.name;
            style = font.style;
            size = font.size;
            pointSize = font.pointSize;
            nativeFont = font.nativeFont;
            kerning = font.kerning;
            ligatures = font.ligatures;
        }

        private Font(FontFace face, string name, int style, float pointSize,
            bool kerning, bool ligatures)
        {
            nativeFont = face;
            this.name = name;
            this.style = (style & ~(BOLD | ITALIC)) == 0
                ? style : PLAIN;
            this.pointSize = pointSize;
            // The integer size rounds the fractional size half up, so 12.5 gives 13 and 12.4 gives
            // 12.
            size = (int)(pointSize + 0.5);
            this.kerning = kerning;
            this.ligatures = ligatures;
        }

        public static Font CreateFont(int fontFormat, RallaLix.Java.Io.InputStream fontStream)
            => CreateFont(fontFormat, fontStream.AsStream());

        public static Font CreateFont(int fontFormat, RallaLix.Java.Io.File fontFile)
            => CreateFont(fontFormat, fontFile.GetPath());

        /// <summary>
        /// Each single-font overload reads the whole source and returns only the first face it
        /// holds.
        /// </summary>
        public static Font CreateFont(int fontFormat, System.IO.Stream fontStream)
            => LoadFonts(fontFormat, ReadAll(fontStream))[0];

        public static Font CreateFont(int fontFormat,
            System.IO.FileInfo fontFile)
            => LoadFonts(fontFormat, System.IO.File.ReadAllBytes(fontFile.FullName))[0];

        public static Font CreateFont(int fontFormat, string fontFile)
            => LoadFonts(fontFormat, System.IO.File.ReadAllBytes(fontFile))[0];

        public static Font[] CreateFonts(System.IO.FileInfo fontFile)
            => LoadFonts(TRUETYPE_FONT,
                System.IO.File.ReadAllBytes(fontFile.FullName));

        public static Font[] CreateFonts(System.IO.Stream fontStream)
            => LoadFonts(TRUETYPE_FONT, ReadAll(fontStream));

        public static Font[] CreateFonts(RallaLix.Java.Io.File fontFile)
            => LoadFonts(TRUETYPE_FONT,
                System.IO.File.ReadAllBytes(fontFile.GetPath()));

        public static Font[] CreateFonts(RallaLix.Java.Io.InputStream fontStream)
            => LoadFonts(TRUETYPE_FONT, ReadAll(fontStream.AsStream()));

        private static Font[] LoadFonts(int format, byte[] data)
        {
            // Only TRUETYPE_FONT is loaded. TYPE1_FONT gets a FontFormatException, and any other
            // value gets an ArgumentException.
            if (format == TYPE1_FONT)
            {
                throw new FontFormatException(ja.Messages.go());
            }
            if (format != TRUETYPE_FONT)
            {
                throw new System.ArgumentException(ja.Messages.gP());
            }
            var faces = FontFace.LoadFaces(data);
            // Each face becomes a PLAIN 1-point font named by its full name, with kerning and
            // ligatures off, so callers derive a usable size afterwards.
            return System.Linq.Enumerable.ToArray(
                System.Linq.Enumerable.Select(faces,
                    face => new Font(face, face.FullName(), PLAIN, 1f,
                    false, false)));
        }

        private static byte[] ReadAll(System.IO.Stream stream)
        {
            // Copies from the stream's current position to its end and leaves the source stream
            // open.
            using (var buffer = new System.IO.MemoryStream())
            {
                stream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }

        public string GetName() => name;
        public string GetFontName() => nativeFont.FullName();
        /// <summary>
        /// The locale overloads ignore their argument and return the same face names as the
        /// parameterless ones.
        /// </summary>
        public string GetFontName(System.Globalization.CultureInfo l)
            => nativeFont.FullName();
        public string GetFontName(RallaLix.Java.Util.Locale l)
            => nativeFont.FullName();
        public string GetFamily() => nativeFont.FamilyName();
        public string GetFamily(System.Globalization.CultureInfo l)
            => nativeFont.FamilyName();
        public string GetFamily(RallaLix.Java.Util.Locale l)
            => nativeFont.FamilyName();
        public string GetPSName() => nativeFont.PostScriptName();
        public int GetStyle() => style;
        public int GetSize() => size;
        public float GetSize2D() => pointSize;
        public bool IsPlain() => style == PLAIN;
        public bool IsBold() => (style & BOLD) != 0;
        public bool IsItalic() => (style & ITALIC) != 0;
        public bool HasLayoutAttributes() => kerning || ligatures;

        public Font DeriveFont(float size)
            => new Font(nativeFont, name, style, size, kerning, ligatures);

        /// <summary>
        /// By C# overload rules, an int argument such as DeriveFont(12) binds here and changes the
        /// style, so a size must be passed as a float, e.g. 12f.
        /// </summary>
        public Font DeriveFont(int style) 
            => new Font(nativeFont, name, style, pointSize, kerning, ligatures);

        public Font DeriveFont(int style, float size)
            => new Font(nativeFont, name, style, size, kerning, ligatures);

        public Font DeriveFont<V>(Map<TextAttribute, V> attributes)
        {
            var dict = new Dictionary<TextAttribute, object>();
            // Entries are copied into a dictionary, so a repeated key keeps the last value seen.
            foreach (var entry in attributes.EntrySet())
            {
                dict[entry.GetKey()] = entry.GetValue();
            }
            return DeriveFont(dict);
        }

        public Font DeriveFont(
            IDictionary<TextAttribute, object> attributes)
        {
            // Only KERNING and LIGATURES are read; SIZE, FAMILY, WEIGHT, POSTURE and others leave
            // the font unchanged. A null map yields a copy with the same flags.
            bool kerning = this.kerning;
            bool ligatures = this.ligatures;
            if (attributes != null)
            {
                if (attributes.TryGetValue(TextAttribute.KERNING,
                    out object kerningObj))
                {
                    // Object.Equals against a boxed int 1 means only an int 1 turns kerning on. A
                    // present key with any other value, such as 0 or 1L, turns it off.
                    kerning = Equals(kerningObj, TextAttribute.KERNING_ON);
                }
                if (attributes.TryGetValue(TextAttribute.LIGATURES,
                    out object ligaturesObj))
                {
                    ligatures = Equals(ligaturesObj,
                        TextAttribute.LIGATURES_ON);
                }
            }
            return new Font(nativeFont, name, style, pointSize, kerning, ligatures);
        }

        public bool CanDisplay(char c)
            => CanDisplay((int)c);

        public bool CanDisplay(int codePoint)
        {
            // These code points report true without consulting the face.
            if (codePoint == 0x0b
                || codePoint == 0x0c
                || (codePoint >= 0xfff0 && codePoint <= 0xfff8))
            {
                return true;
            }

            // This listed set is checked with MapCodePoint. Every other code point counts as
            // displayable only when its glyph index is nonzero.
            if (codePoint == 0x115f
                || codePoint == 0x1160
                || codePoint == 0x180f
                || codePoint == 0x3164
                || codePoint == 0xffa0
                || (codePoint >= 0x1bca0 && codePoint <= 0x1bca3))
            {
                return nativeFont.MapCodePoint(codePoint) != 0;
            }

            return nativeFont.GetGlyphIndex(codePoint) != 0;
        }

        public int CanDisplayUpTo(string str)
        {
            // Returns a UTF-16 index, skipping the low surrogate after a supplementary code point.
            // So "a", an undisplayable pair, then "b" gives 1, and -1 means every character (or an
            // empty string) is displayable.
            for (int i = 0; i < str.Length; i++)
            {
                int c = CodePointReader.CodePointAt(str, i);
                if (!CanDisplay(c))
                {
                    return i;
                }
                if (c > 0xffff)
                {
                    i++;
                }
            }
            return -1;
        }

        internal GlyphTransform GetGlyphStrike(FontRenderContext c)
        {
            // A null context counts as fractional metrics. Bold is synthesized only when bold is
            // requested and the face itself is not bold.
            bool fractional = c == null || c.UsesFractionalMetrics();
            bool syntheticBold = IsBold() && !nativeFont.IsBold();
            // The lock makes lookup and insert one step, so concurrent callers with the same key
            // share a single strike.
            lock (strikeCache)
            {
                if (!strikeCache.TryGetValue((fractional, syntheticBold), out var strike))
                {
                    strike = new GlyphTransform(nativeFont,
                        pointSize, syntheticBold, fractional);
                    strikeCache[(fractional, syntheticBold)] = strike;
                }
                return strike;
            }
        }

        internal GlyphTransform GetScaledGlyphStrike(FontRenderContext c)
        {
            double scale = GetUniformScale(c);

            // Any invertible transform that is not an exact equal-scale, shear-free matrix takes
            // the full-matrix strike, so rotations and unequal scales land here.
            if (c != null && c.IsTransformed())
            {
                var transform = c.GetTransform();
                double scaleX = transform.GetScaleX();
                double shearY = transform.GetShearY();
                double shearX = transform.GetShearX();
                double scaleY = transform.GetScaleY();
                bool uniform = scaleX == scaleY && shearY == 0 && shearX == 0;
                double determinant = scaleX * scaleY - shearY * shearX;
                if (!uniform && determinant != 0)
                {
                    bool bold = IsBold() && !nativeFont.IsBold();
                    bool fractionalMetrics = c.UsesFractionalMetrics();
                    lock (transformedStrikeCache)
                    {
                        if (!transformedStrikeCache.TryGetValue((bold, fractionalMetrics,
                            scaleX, shearY, shearX, scaleY), out var transformed))
                        {
                            transformed = new GlyphTransform(nativeFont, pointSize,
                                bold, fractionalMetrics, scaleX, shearY, shearX, scaleY);
                            transformedStrikeCache[(bold, fractionalMetrics, scaleX,
                                shearY, shearX, scaleY)] = transformed;
                        }
                        return transformed;
                    }
                }
            }

            // Reached for untransformed, singular, exactly uniform or unit-scale contexts; a
            // singular transform gets scale 1 from GetUniformScale.
            if (scale == 1.0)
            {
                return GetGlyphStrike(c);
            }

            // Here c is non-null, because a scale other than 1 requires a transformed context. A
            // 2x uniform transform gives the key (fractional, bold, 2.0).
            bool fractional = c.UsesFractionalMetrics();
            bool syntheticBold = IsBold() && !nativeFont.IsBold();

            lock (scaledStrikeCache)
            {
                if (!scaledStrikeCache.TryGetValue((fractional, syntheticBold, scale), out var strike))
                {
                    strike = new GlyphTransform(nativeFont, pointSize,
                        syntheticBold, fractional, scale);
                    scaledStrikeCache[(fractional, syntheticBold, scale)] = strike;
                }
                return strike;
            }
        }

        private static double GetUniformScale(FontRenderContext c)
        {
            if (c == null || !c.IsTransformed())
            {
                return 1.0;
            }

            var t = c.GetTransform();
            double scaleX = t.GetScaleX();
            double shearY = t.GetShearY();
            double shearX = t.GetShearX();
            double scaleY = t.GetScaleY();

            // A uniform scale combined with rotation has equal diagonal terms and opposite shears,
            // compared with a 1e-9 tolerance.
            bool similarity = Math.Abs(scaleX - scaleY) < 1e-9
                && Math.Abs(shearY + shearX) < 1e-9;

            // The scale is the square root of the absolute determinant. For a 90-degree rotation
            // at 2x, 0*0 - (2*-2) = 4, giving 2.
            double scale = Math.Sqrt(Math.Abs(scaleX * scaleY - shearY * shearX));

            // Non-similarities, zero or NaN scale, and scales within 1e-9 of 1 all fall back to
            // 1.0.
            if (!similarity || !(scale > 0) || Math.Abs(scale - 1.0) <= 1e-9)
            {
                return 1.0;
            }

            return scale;
        }

        internal bool IsSyntheticItalic() => IsItalic() && !nativeFont.IsItalic();
        internal bool IsSyntheticBold() => IsBold() && !nativeFont.IsBold();

        internal bool HasKerning() => kerning;
        internal bool HasLigatures() => ligatures;

        public LineMetrics GetLineMetrics(
            string str, FontRenderContext frc)
        {
            var metrics = GetGlyphStrike(frc);
            // Uses the unscaled strike; a null string gives a character count of 0.
            return new LineMetrics(metrics, str?.Length ?? 0);
        }

        public LineMetrics GetLineMetrics(
            char[] chars,
            int beginIndex, int limit, FontRenderContext frc)
        {
            var metrics = GetGlyphStrike(frc);
            // Only limit - beginIndex is used; the characters themselves are not read.
            return new LineMetrics(metrics,
                limit - beginIndex);
        }

        public Rectangle2D GetStringBounds(
            string str, FontRenderContext frc)
        {
            var strike = GetScaledGlyphStrike(frc);
            float width = 0;
            // Kerning, ligatures or combining marks require shaped layout, with direction taken
            // from the text. The width is then the x position after the last glyph.
            if (HasLayoutAttributes()
                || TextShaper.HasCombiningMarks(str))
            {
                char[] chars = str.ToCharArray();
                bool rtl = TextShaper.IsRightToLeftText(str);
                var gv = LayoutGlyphVector(frc, chars,
                    0, chars.Length,
                    rtl ? LAYOUT_RIGHT_TO_LEFT : LAYOUT_LEFT_TO_RIGHT);
                width = (float)gv.GetGlyphPosition(gv.GetNumGlyphs()).GetX();
            }
            else
            {
                // Otherwise widths are summed per code point from the scaled strike, stepping over
                // the low surrogate of each pair.
                for (int i = 0; i < str.Length; i++)
                {
                    int pt = CodePointReader.CodePointAt(str, i);
                    width += strike.GetXOffset(nativeFont.GetGlyphIndex(pt));
                    if (pt > 0xffff)
                    {
                        i++;
                    }
                }
            }
            // Vertical extent uses the unscaled strike, matching GetLineMetrics: the top is at
            // -ascent and the height is ascent + descent + leading. For example, 10, 3 and 1 give
            // y -10 and height 14.
            var metrics = GetGlyphStrike(frc);
            return new Rectangle2D.Float(0f,
                -metrics.LeftOffset(), width,
                metrics.LeftOffset() + metrics.TopOffset() + metrics.AdvanceWidth());
        }

        public Rectangle2D GetStringBounds(
            char[] chars, int beginIndex, int limit, FontRenderContext frc)
            => GetStringBounds(new string(chars, beginIndex, limit - beginIndex),
                frc);

        public GlyphVector CreateGlyphVector(FontRenderContext frc,
            string str)
        {
            // One entry per UTF-16 unit keeps glyphs aligned with chars. A surrogate pair puts the
            // full code point's glyph in the high slot and 0xffff in the low slot, and an unpaired
            // surrogate is looked up as its own value.
            int[] pts = new int[str.Length];
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                if (char.IsHighSurrogate(c) && i + 1 < str.Length
                    && char.IsLowSurrogate(str[i + 1]))
                {
                    pts[i] = nativeFont.GetGlyphIndex(
                        char.ConvertToUtf32(c, str[i + 1]));
                    pts[++i] = 0xffff;
                }
                else
                {
                    pts[i] = nativeFont.GetGlyphIndex(c);
                }
            }
            return GlyphVector.Create(this, frc, pts);
        }

        public GlyphVector CreateGlyphVector(FontRenderContext frc,
            char[] chars)
            => CreateGlyphVector(frc, new string(chars));

        /// <summary>
        /// The codes are cloned, so later changes to the caller's array do not reach the vector.
        /// </summary>
        public GlyphVector CreateGlyphVector(FontRenderContext frc,
            int[] glyphCodes)
            => GlyphVector.Create(this, frc, (int[])glyphCodes.Clone());

        public GlyphVector LayoutGlyphVector(FontRenderContext frc,
            char[] text, int start, int limit, int flags)
            => TextShaper.GetGlyphVector(this, frc, text, start, limit, flags);

        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }
            // Runtime types must match exactly, so a subclass instance never equals a plain Font.
            if (obj is not Font f || f.GetType() != GetType())
            {
                return false;
            }
            // The face is not compared, so fonts with equal name and settings are equal even over
            // different faces; GetHashCode combines the same fields.
            return f.size == size && f.style == style
                && f.pointSize == pointSize
                && f.name == name && f.kerning == kerning
                && f.ligatures == ligatures;
        }

        public override int GetHashCode()
            => HashCode.Combine(name, style, size,
                pointSize, kerning, ligatures);

        public override string ToString()
        {
            // Picks one of four labels from the bold and italic bits, then joins the face's
            // family, the logical name, that label and the integer size.
            string styleName = IsBold()
                ? IsItalic() ? ja.Messages.gR() : ja.Messages.gq()
                : IsItalic() ? ja.Messages.gQ() : ja.Messages.gp();
            return ja.Messages.gr() + GetFamily() + ja.Messages.gS()
                + name + ja.Messages.gs() + styleName + ja.Messages.gT()
                + size + ja.Messages.aO();
        }
    }

    public class FontFormatException : System.Exception
    {
        public FontFormatException(string reason) : base(reason)
        {
        }
    }
}
