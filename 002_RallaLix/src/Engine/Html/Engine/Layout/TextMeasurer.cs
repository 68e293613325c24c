/*
 * Measures text widths and font metrics for layout, caching metrics per font and widths of short
 * strings per font and text. StringWidth checks the cache and then calls WidthUncached.
 * WidthUncached strips invisible characters and replaces spaces the font cannot draw with fixed em
 * fractions. It then takes a width from a color font, a FeatureFont shaper, a derived kerning or
 * ligature font, or plain string bounds. Advance adds letter and word spacing on top, and the two
 * flags decide the path on each uncached measurement.
 */
using RallaLix.Awt;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Engine.Html.Engine;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Stream;
using RallaLix.Engine.Fonts;

namespace RallaLix.Engine.Html.Engine.Layout
{
	public class TextMeasurer
	{
		private readonly FontRenderContext frc;

		private readonly Map<Font, float[]> metricsCache = new HashMap<Font, float[]>(32);

		private readonly Map<string, float?> widthCache = new HashMap<string, float?>(1024);

		private readonly Map<Font, Font> kerningFonts = new HashMap<Font, Font>(8);

		private bool complexScripts = false;

		private bool kerning = false;

		public virtual bool IsKerning()
		{
			return kerning;
		}

		/// <summary>
		/// Defaults to an identity transform with antialiasing and fractional metrics both on.
		/// </summary>
		public TextMeasurer() : this(new FontRenderContext(new AffineTransform(), true, true))
		{
		}

		public TextMeasurer(FontRenderContext frc)
		{
			this.frc = frc;
		}

		public virtual FontRenderContext GetFontRenderContext()
		{
			return frc;
		}

		public virtual void SetComplexScripts(bool complexScripts)
		{
			this.complexScripts = complexScripts;
		}

		public virtual void SetKerning(bool kerning)
		{
			this.kerning = kerning;
		}

		/// <summary>
		/// Returns ascent, descent and leading, plus the visual height of "x" (the x-height) at
		/// index 3, cached per font. Built-in fonts give per-em ratios that are scaled by size.
		/// </summary>
		public virtual float[] Metrics(Font font)
		{
			float[] m = metricsCache.Get(font);
			if (m == null)
			{
				// The x-height always comes from visual bounds, even for built-in fonts whose
				// other three values are per-em ratios; for example, a ratio of 0.8 at size 12
				// gives an ascent of 9.6.
				float vy = (float)font.CreateGlyphVector(frc, "x").GetVisualBounds().GetHeight();
				float[] b = BuiltinFonts.LineMetrics(font);
				if (b != null)
				{
					float size = font.GetSize2D();
					m = new float[]{ b[0] * size, b[1] * size, b[2] * size, vy };
				}
				else
				{
					LineMetrics lm = font.GetLineMetrics("Xg", frc);
					m = new float[]{ lm.GetAscent(), lm.GetDescent(), lm.GetLeading(), vy };
				}
				metricsCache.Put(font, m);
			}
			return m;
		}

		public virtual float Ascent(Font f)
		{
			return Metrics(f)[0];
		}

		public virtual float Descent(Font f)
		{
			return Metrics(f)[1];
		}

		public virtual float Leading(Font f)
		{
			return Metrics(f)[2];
		}

		public virtual float XHeight(Font f)
		{
			return Metrics(f)[3];
		}

		public static string WithoutInvisible(string text)
		{
			// The builder is created only at the first character to drop, so text with nothing to
			// remove is returned as the same string without copying.
			StringBuilder sb = null;
			for (int i = 0; i < JString.Length(text); i++)
			{
				char c = JString.CharAt(text, i);
				// Code 173 is always kept here even though IsInvisible lists it; with variation
				// true, the group that IsInvisible exempts is kept too.
				if (c != 173 && IsInvisible(c, true))
				{
					if (sb == null)
					{
						sb = new StringBuilder(JString.Length(text)).Append(text, 0, i);
					}
					continue;
				}
				if (sb != null)
				{
					sb.Append(c);
				}
			}
			if (sb != null)
			{
				return sb.ToString();
			}
			return text;
		}

		private static bool IsInvisible(char c, bool variation)
		{
			// Codes below 11 and from 13 to 132 return early as visible, which covers ASCII except
			// 11 and 12.
			if (c < 11 || (c > 12 && c < 133))
			{
				return false;
			}
			// This group counts as invisible only when variation is false; callers pass true to
			// keep these characters in text sent to a shaper.
			if (c == 8204 || c == 8205 || c == 847 || (c >= 6155 && c <= 6157) || (c >= 65024 && c <= 65039))
			{
				return !variation;
			}
			return c == 11 || c == 12 || c == 133 || c == 173 || c == 1564 || c == 6068 || c == 6069 || c == 6158 || (c >= 8203 && c <= 8207) || (c >= 8232 && c <= 8238) || (c >= 8288 && c <= 8303) || c == 65279 || (c >= 65520 && c <= 65528);
		}

		public static bool IsFallbackSpace(Font font, char c)
		{
			switch (c)
			{
				case ' ':
				case '\u00A0':
				case '\u2000':
				case '\u2001':
				case '\u2002':
				case '\u2003':
				case '\u2004':
				case '\u2005':
				case '\u2006':
				case '\u2007':
				case '\u2008':
				case '\u2009':
				case '\u200A':
				case '\u202F':
				case '\u205F':
				case '\u3000':
				{
					// A listed space is substituted only when the font has no glyph for it.
					return !font.CanDisplay(c);
				}

				default:
				{
					return false;
				}
			}
		}

		public static float FallbackSpaceWidth(Font font, char c)
		{
			float em = font.GetSize2D();
			switch (c)
			{
				case '\u2000':
				case '\u2002':
				{
					return em / 2f;
				}

				case '\u2001':
				case '\u2003':
				case '\u3000':
				{
					return em;
				}

				case '\u2004':
				{
					return em / 3f;
				}

				case '\u2006':
				{
					return em / 6f;
				}

				case '\u2009':
				{
					return em / 5f;
				}

				case '\u200A':
				{
					return em / 16f;
				}

				case '\u202F':
				{
					return em / 8f;
				}

				case '\u205F':
				{
					return em * 4f / 18f;
				}

				default:
				{
					return em / 4f;
				}
			}
		}

		public virtual float StringWidth(Font font, string s)
		{
			return StringWidth(font, s, false);
		}

		public virtual float StringWidth(Font font, string s, bool rtl)
		{
			// Null and empty strings measure 0 without touching the caches.
			if (s == null || JString.Length((string)s) == 0)
			{
				return 0f;
			}
			if (JString.Length((string)s) <= 24)
			{
				// Only strings of up to 24 characters are cached. The key joins font name, style,
				// size, direction, any FeatureFont feature key and the text, so the same word at
				// 12 and 13 points gets two entries.
				string key = FontCache.FontName(font) + "|" + font.GetStyle() + "|" + JString.ValueOf(font.GetSize2D()) + "|" + (rtl ? 'R' : 'L') + (font is FeatureFont ? "|" + ((FeatureFont)font).FeatureKey() : "") + "|" + s;
				var cached = widthCache.Get(key);
				if (cached != null)
				{
					return JNumber.FloatValue(cached);
				}
				float w = WidthUncached(font, s, rtl);
				widthCache.Put(key, JFloat.ValueOf(w));
				return w;
			}
			return WidthUncached(font, s, rtl);
		}

		private float WidthUncached(Font f, string s, bool rtl)
		{
			// Color fonts are measured before, and without, the cleanup below.
			TrueType tf = ColorFonts.Of(f);
			if (tf != null)
			{
				return ColorFonts.Width(f, tf, s, rtl);
			}
			if (BuiltinFonts.LineMetrics(f) != null)
			{
				s = CachedType1FontMetrics.WithUnwritableAsDrawn(s);
			}
			// Kerning alone also enables shaping and fallback-space substitution.
			bool complex = complexScripts || kerning;
			float fallbackSpaces = 0;
			int n = JString.Length(s);
			int firstSpecial = 0;
			// The scan finds the first character needing removal or substitution; when there is
			// none, the string is used as is without a copy.
			while (firstSpecial < n && !IsInvisible(JString.CharAt(s, firstSpecial), complex) && (!complex || !IsFallbackSpace(f, JString.CharAt(s, firstSpecial))))
			{
				++firstSpecial;
			}
			if (firstSpecial < n)
			{
				var clean = new StringBuilder(n);
				clean.Append(s, 0, firstSpecial);
				for (int i = firstSpecial; i < n; ++i)
				{
					char c = JString.CharAt(s, i);
					if (IsInvisible(c, complex))
					{
						continue;
					}
					// Fallback spaces are substituted only on the shaping path; otherwise they
					// stay in the string for the font to measure.
					if (complex && IsFallbackSpace(f, c))
					{
						fallbackSpaces += FallbackSpaceWidth(f, c);
					}
					else
					{
						clean.Append(c);
					}
				}
				s = clean.ToString();
				if (JString.Length((string)s) == 0)
				{
					return fallbackSpaces;
				}
			}
			// FeatureFont shaping is tried only for left-to-right text, and a null run falls
			// through to the generic paths.
			if (f is FeatureFont && !rtl)
			{
				FeatureFont.Run run = ((FeatureFont)f).Shape(s);
				if (run != null)
				{
					return run.width + fallbackSpaces;
				}
			}
			if (complex)
			{
				return (float)Shaped(f).LayoutGlyphVector(frc, JString.ToCharArray(s), 0, JString.Length((string)s), rtl ? Font.LAYOUT_RIGHT_TO_LEFT : Font.LAYOUT_LEFT_TO_RIGHT).GetLogicalBounds().GetWidth() + fallbackSpaces;
			}
			return (float)f.GetStringBounds(s, frc).GetWidth() + fallbackSpaces;
		}

		private Font Shaped(Font base_)
		{
			// Derived fonts are cached per base font, with ligature and kerning attributes set
			// from the flags at the time of derivation.
			Font derived = kerningFonts.Get(base_);
			if (derived == null)
			{
				HashMap<TextAttribute, object> attrs = new HashMap<TextAttribute, object>(4);
				if (complexScripts)
				{
					attrs.Put(TextAttribute.LIGATURES, TextAttribute.LIGATURES_ON);
				}
				if (kerning)
				{
					attrs.Put(TextAttribute.KERNING, TextAttribute.KERNING_ON);
				}
				derived = base_.DeriveFont<object>(attrs);
				kerningFonts.Put(base_, derived);
			}
			return derived;
		}

		public virtual float Advance(Font font, string s, float letterSpacing, float wordSpacing)
		{
			return Advance(font, s, letterSpacing, wordSpacing, false);
		}

		public virtual float Advance(Font font, string s, float letterSpacing, float wordSpacing, bool rtl)
		{
			float w = StringWidth(font, s, rtl);
			if (letterSpacing != 0f)
			{
				// Letter spacing is added once per UTF-16 unit, not per gap, and word spacing once
				// per U+0020 only; for example, "a b" with 1 and 2 adds 3 + 2.
				w += letterSpacing * JString.Length((string)s);
			}
			if (wordSpacing != 0f)
			{
				for (int i = 0; i < JString.Length((string)s); ++i)
				{
					if (JString.CharAt(s, i) == ' ')
					{
						w += wordSpacing;
					}
				}
			}
			return w;
		}
	}
}
