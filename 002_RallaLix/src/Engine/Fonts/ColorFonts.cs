/*
 * Color (COLR/CPAL, CBDT) glyph support — companion to <see cref="ColorGlyphs"/>. Fonts with color
 * tables are registered here against the Awt.Font's name from their <see cref="CachedFontMetrics"/>,
 * where the layout/paint paths pick them up with no signature changes.
 *
 * Registration is weakly keyed: once nothing references a registered font any longer, its entry
 * is skipped and pruned, and lookups fall back to nothing (monochrome).
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Lang.Ref;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Concurrent;
using Awt = RallaLix.Awt;
using Serializable = System.SerializableAttribute;
using Nullable = System.Nullable<int>;

namespace RallaLix.Engine.Fonts
{
	/// <summary>
	/// Implements the ColorFonts part of the Pd4ml engine.
	/// </summary>
	public sealed class ColorFonts
	{
		private ColorFonts()
		{
		}

		/// <summary>
		/// Keyed by font name. Each list holds the newest registration first, and
		/// CopyOnWriteArrayList lets Register remove dead entries while iterating over it.
		/// </summary>
		private static readonly Map<string, List<Registered>> FONTS = new ConcurrentHashMap<string, List<Registered>>();
		/// <summary>
		/// This context is used for layout only; Paint uses the Graphics2D's own render context.
		/// </summary>
		private static readonly Awt.FontRenderContext FRC = new Awt.FontRenderContext(null, true, true);

		/// <summary>
		/// The layout returns this glyph code for characters it cannot map, and Shape drops such
		/// glyphs.
		/// </summary>
		private const int NOT_A_GLYPH = 0xffff;

		/// <summary>
		/// Implements the Registered part of the Pd4ml engine.
		/// </summary>
		public sealed class Registered
		{
			/// <summary>
			/// Both references are weak, so registering never keeps a font or its cache alive. Once
			/// the cache is collected, Shape and Paint fall back to monochrome.
			/// </summary>
			public readonly WeakReference<TrueType> tt;

			public readonly WeakReference<FontCache> cache;

			/// <summary>
			/// Creates a Registered from the provided inputs.
			/// </summary>
			/// <param name="tt">The source font to evaluate.</param>
			/// <param name="cache">The cache.</param>
			public Registered(TrueType tt, FontCache cache)
			{
				this.tt = new WeakReference<TrueType>(tt);
				this.cache = new WeakReference<FontCache>(cache);
			}
		}

		/// <summary>
		/// Executes the Register operation for the provided request.
		/// </summary>
		/// <param name="awt">The awt.</param>
		/// <param name="fm">The fm.</param>
		public static void Register(Awt.Font awt, CachedFontMetrics fm)
		{
			// Fonts without color tables are never registered, so lookups for them return null.
			if (awt != null && fm != null && fm.tt != null && fm.tt.HasColorTables())
			{
				List<Registered> list = FONTS.ComputeIfAbsent(awt.GetFontName(), name => new CopyOnWriteArrayList<Registered>());
				bool present = false;
				// Dead entries are pruned only here. The identity comparison keeps the same
				// TrueType from being registered twice under one name.
				foreach (Registered r in list)
				{
					TrueType t = r.tt.Get();
					if (t == null)
					{
						list.Remove(r);
					}
					else if (t == fm.tt)
					{
						present = true;
					}
				}
				if (!present)
				{
					// The entry goes in at the front so that Priority returns the newest live
					// registration.
					list.Add(0, new Registered(fm.tt, fm.fontCache));
				}
			}
		}

		/// <summary>Returns the most recently registered entry whose font is still alive.</summary>
		/// <param name="b">The b.</param>
		/// <returns>The operation result.</returns>
		private static Registered Priority(Awt.Font b)
		{
			// Dead entries are skipped here but not removed.
			List<Registered> list = b == null || FONTS.IsEmpty() ? null : FONTS.Get(b.GetFontName());
			if (list != null)
			{
				foreach (Registered r in list)
				{
					if (r.tt.Get() != null)
					{
						return r;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the configured of.
		/// </summary>
		/// <param name="awt">The awt.</param>
		/// <returns>The operation result.</returns>
		public static TrueType Of(Awt.Font awt)
		{
			Registered r = Priority(awt);
			return r == null ? null : r.tt.Get();
		}

		/// <summary>
		/// Implements the Shape operation for the provided inputs.
		/// </summary>
		/// <param name="awt">The awt.</param>
		/// <param name="text">The text.</param>
		/// <param name="rtl">The rtl.</param>
		/// <returns>The operation result.</returns>
		public static int[][] Shape(Awt.Font awt, string text, bool rtl)
		{
			Registered r = Priority(awt);
			TrueType tt = r == null ? null : r.tt.Get();
			FontCache cache = r == null ? null : r.cache.Get();
			ColorGlyphs cg = tt == null || cache == null ? null : tt.GetColorGlyphs(cache);
			// Shaped with the font's own glyph layout; glyphs the layout could not map (0xffff)
			// are dropped.
			char[] ch = JString.ToCharArray(text);
			int[] codes, indexes;
			{
				// Right-to-left layout is requested only when no ligatures apply. With color
				// glyphs the text is laid out in logical order so ligature sequences match, then
				// reversed after ligation.
				Awt.GlyphVector v = awt.LayoutGlyphVector(FRC, ch, 0, ch.Length, cg == null && rtl ? Awt.Font.LAYOUT_RIGHT_TO_LEFT : Awt.Font.LAYOUT_LEFT_TO_RIGHT);
				int n = v.GetNumGlyphs();
				codes = v.GetGlyphCodes(0, n, null);
				indexes = v.GetGlyphCharIndices(0, n, null);
				// Compacts in place: o counts the kept glyphs, and char indices stay paired with
				// their codes.
				int o = 0;
				for (int i = 0; i < n; i++)
				{
					if (codes[i] != NOT_A_GLYPH)
					{
						codes[o] = codes[i];
						indexes[o] = indexes[i];
						o++;
					}
				}
				codes = Arrays.CopyOf(codes, o);
				indexes = Arrays.CopyOf(indexes, o);
			}
			if (cg == null)
			{
				return new int[][]{codes,indexes};
			}
			int[][] r2 = cg.Ligate(codes, indexes);
			// Glyphs and char indices are reversed together into visual order.
			if (rtl)
			{
				Reverse(r2[0]);
				Reverse(r2[1]);
			}
			return r2;
		}

		private static void Reverse(int[] v)
		{
			for (int i = 0, j = v.Length - 1; i < j; i++, j--)
			{
				int n = v[i];
				v[i] = v[j];
				v[j] = n;
			}
		}

		/// <summary>
		/// Returns the configured glyphs.
		/// </summary>
		/// <param name="awt">The awt.</param>
		/// <param name="text">The text.</param>
		/// <param name="rtl">The rtl.</param>
		/// <returns>The operation result.</returns>
		public static int[] Glyphs(Awt.Font awt, string text, bool rtl)
		{
			return Shape(awt, text, rtl)[0];
		}

		/// <summary>
		/// Implements the Advance operation for the provided inputs.
		/// </summary>
		/// <param name="tt">The source font to evaluate.</param>
		/// <param name="glyph">The glyph.</param>
		/// <param name="size">The logical size value to store or compute.</param>
		/// <returns>The operation result.</returns>
		public static float Advance(TrueType tt, int glyph, float size)
		{
			// Widths are in thousandths of an em: width 500 at size 12 gives 6.0.
			return tt.GetGlyphWidth(glyph) * size / 1000.0f;
		}

		/// <summary>
		/// Implements the Paint operation for the provided inputs.
		/// </summary>
		/// <param name="g">The graphics context.</param>
		/// <param name="text">The text.</param>
		/// <param name="x">The x.</param>
		/// <param name="baseline">The baseline.</param>
		/// <param name="rtl">The rtl.</param>
		/// <returns>The operation result.</returns>
		public static bool Paint(Awt.Graphics2D g, string text, float x, float baseline, bool rtl)
		{
			Awt.Font font = g.GetFont();
			Registered r = Priority(font);
			TrueType tt = r == null ? null : r.tt.Get();
			FontCache cache = r == null ? null : r.cache.Get();
			ColorGlyphs cg = tt == null || cache == null ? null : tt.GetColorGlyphs(cache);
			// Returning false tells the caller to draw the text itself.
			if (cg == null || text == null || JString.IsEmpty(text))
			{
				return false; // nothing colored to do: caller's ordinary drawString path
			}
			float size = font.GetSize2D();
			Awt.Paint fg = g.GetPaint();
			Awt.FontRenderContext ctx = g.GetFontRenderContext();
			float pen = x;
			// The pen advances by widths from tt rather than AWT metrics, so Width measures the
			// same total that is painted.
			foreach (int glyph in Glyphs(font, text, rtl))
			{
				float gx = pen;
				pen += Advance(tt, glyph, size);
				ColorGlyphs.Layer[] layers = cg.Layers(glyph);
				if (layers != null)
				{
					foreach (ColorGlyphs.Layer l in layers)
					{
						// FOREGROUND layers use the paint that was current on entry, and that
						// paint is restored after each layered glyph.
						g.SetPaint(l.argb == ColorGlyphs.FOREGROUND ? fg : new Awt.Color(l.argb, true));
						g.Fill(font.CreateGlyphVector(ctx, new int[]{l.glyph}).GetGlyphOutline(0, gx, baseline));
					}
					g.SetPaint(fg);
					continue;
				}
				ColorGlyphs.Bitmap bm = cg.Bitmap_(glyph);
				if (bm != null)
				{
					Awt.BufferedImage img = cg.Image(glyph);
					if (img != null)
					{
						// Strike pixels are scaled to the font size: size 12 on a 109-ppem strike
						// gives s ≈ 0.11, so a 136-pixel-wide bitmap draws about 15 units wide.
						float s = size / bm.ppem;
						Awt.AffineTransform xf = new Awt.AffineTransform();
						// bearingY is measured up from the baseline while device y grows downward,
						// hence the subtraction.
						xf.Translate(gx + bm.bearingX * s, baseline - bm.bearingY * s);
						xf.Scale(bm.width * s / img.GetWidth(), bm.height * s / img.GetHeight());
						object hint = g.GetRenderingHint(Awt.RenderingHints.KEY_INTERPOLATION);
						g.SetRenderingHint(Awt.RenderingHints.KEY_INTERPOLATION, Awt.RenderingHints.VALUE_INTERPOLATION_BILINEAR);
						g.DrawImage(img, xf, null);
						if (hint != null)
						{
							g.SetRenderingHint(Awt.RenderingHints.KEY_INTERPOLATION, hint);
						}
					}
					continue;
				}
				// Glyph 0 is the missing-glyph slot and is not drawn.
				if (glyph != 0)
				{
					g.Fill(font.CreateGlyphVector(ctx, new int[]{glyph}).GetGlyphOutline(0, gx, baseline));
				}
			}
			return true;
		}

		/// <summary>
		/// Returns the configured width.
		/// </summary>
		/// <param name="awt">The awt.</param>
		/// <param name="tt">The source font to evaluate.</param>
		/// <param name="text">The text.</param>
		/// <param name="rtl">The rtl.</param>
		/// <returns>The operation result.</returns>
		public static float Width(Awt.Font awt, TrueType tt, string text, bool rtl)
		{
			if (text == null || JString.IsEmpty(text))
			{
				return 0.0f;
			}
			float w = 0.0f;
			foreach (int glyph in Glyphs(awt, text, rtl))
			{
				// Uses the same advances as Paint, so measured and painted widths agree.
				w += Advance(tt, glyph, awt.GetSize2D());
			}
			return w;
		}
	}
}
