/*
 * Color (COLR/CPAL, CBDT) glyph support.
 *
 * Coverage: COLR v0 (CPAL palette entry 65535 is the text color), CBDT image formats 17/18/19
 * PNG bitmaps, and GSUB ligature substitutions of selected features.
 */
using RallaLix.Awt;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Util;
using Serializable = System.SerializableAttribute;
using Nullable = System.Nullable<int>;

namespace RallaLix.Engine.Fonts
{
	/// <summary>
	/// Implements the ColorGlyphs part of the Pd4ml engine.
	/// </summary>
	public sealed class ColorGlyphs
	{
		// Layer color, or FOREGROUND when the layer is drawn with the text color (palette entry
		// 0xffff, or an entry outside the palette).
		public const int FOREGROUND = 0xffffff;

		// glyph id -> layers (bottom to top), CPAL 0
		private readonly Map<Nullable ,Layer[]> layers;

		// glyph id -> PNG bitmap
		private readonly Map<Nullable ,Bitmap> bitmaps;

		// glyph id -> decoded image (lazily)
		private readonly Map<Nullable ,BufferedImage> images;

		// One table per GSUB ligature lookup, in lookup order: each maps the first glyph of a
		// sequence to the sequences starting with it, stored as the replacing glyph followed by
		// the remaining components.
		private readonly List<Map<Nullable ,List<int[] > >> ligatures;

		/// <summary>
		/// GSUB lookup type numbers.
		/// </summary>
		private const int LIGATURE_SUBSTITUTION = 4;
		private const int EXTENSION_SUBSTITUTION = 7;

		private ColorGlyphs()
		{
			this.layers = new HashMap<Nullable ,Layer[] >();
			this.bitmaps = new HashMap<Nullable ,Bitmap >();
			this.images = new HashMap<Nullable ,BufferedImage >();
			this.ligatures = new ArrayList<Map<Nullable ,List<int[] > > >();
		}

		/// <summary>
		/// Implements the HasColor operation for the provided inputs.
		/// </summary>
		/// <param name="glyph">The glyph.</param>
		/// <returns>The operation result.</returns>
		public bool HasColor(int glyph)
		{
			return this.layers.ContainsKey(glyph) || this.bitmaps.ContainsKey(glyph);
		}

		/// <summary>
		/// Returns the configured layers.
		/// </summary>
		/// <param name="glyph">The glyph.</param>
		/// <returns>The operation result.</returns>
		public ColorGlyphs.Layer[] Layers(int glyph)
		{
			return this.layers.Get(glyph);
		}

		/// <summary>
		/// Returns the configured bitmap.
		/// </summary>
		/// <param name="glyph">The glyph.</param>
		/// <returns>The operation result.</returns>
		public ColorGlyphs.Bitmap Bitmap_(int glyph)
		{
			return this.bitmaps.Get(glyph);
		}

		/// <summary>
		/// Returns the configured image.
		/// </summary>
		/// <param name="glyph">The glyph.</param>
		/// <returns>The operation result.</returns>
		public BufferedImage Image(int glyph)
		{
			// The image cache is a plain HashMap, so access to it is serialized on this instance.
			lock (this)
			{
				if (this.images.ContainsKey(glyph))
				{
					return this.images.Get(glyph);
				}
				ColorGlyphs.Bitmap b = this.bitmaps.Get(glyph);
				BufferedImage img = null;
				if (b != null)
				{
					try
					{
						BufferedImage src = Awt.ImageIO.Read(new ByteArrayInputStream(b.png));
						// normalize to ARGB
						if (src != null)
						{
							// Decoded images are redrawn into TYPE_INT_ARGB so every cached image
							// has the same pixel layout.
							img = new BufferedImage(src.GetWidth(), src.GetHeight(), BufferedImage.TYPE_INT_ARGB);
							Awt.Graphics2D ig = img.CreateGraphics();
							ig.DrawImage(src, 0, 0, null);
							ig.Dispose();
						}
					}
					catch (System.IO.IOException )
					{
						img = null;
					}
				}
				// A failed decode is cached as null as well, so it is not retried.
				this.images.Put(glyph, img);
				return img;
			}
		}

		/// <summary>
		/// Implements the IsEmpty operation for the provided inputs.
		/// </summary>
		/// <returns>The operation result.</returns>
		public bool IsEmpty()
		{
			return this.layers.IsEmpty() && this.bitmaps.IsEmpty();
		}

		// --------------------------------------------------------------- parsing

		public static ColorGlyphs Parse(sbyte[] font, Map<string ,int[] > tables)
		{
			ColorGlyphs cg = new ColorGlyphs();
			// Only the first element of each table entry is used, as that table's offset within
			// font.
			int[] colr = tables.Get(baa.bgq.aWm());
			int[] cpal = tables.Get(baa.bgq.aWN());
			if (colr != null && cpal != null)
			{
				try
				{
					cg.ParseColr(font, colr[0], ColorGlyphs.ParseCpal0(font, cpal[0]));
				}
				catch (RuntimeException )
				{
					// Each table is parsed independently: an exception clears only the part it was
					// filling.
					cg.layers.Clear(); // never show a half-decoded glyph
				}
			}
			int[] cblc = tables.Get(baa.bgq.aWn());
			int[] cbdt = tables.Get(baa.bgq.aWO());
			if (cblc != null && cbdt != null)
			{
				try
				{
					cg.ParseCbdt(font, cblc[0], cbdt[0]);
				}
				catch (RuntimeException )
				{
					cg.bitmaps.Clear();
				}
			}
			// Fonts with no colored glyphs yield null, and their GSUB is never read.
			if (cg.IsEmpty())
			{
				return null;
			}
			int[] gsub = tables.Get(baa.bgq.aWo());
			if (gsub != null)
			{
				try
				{
					cg.ParseGsub(font, gsub[0]);
				}
				catch (RuntimeException )
				{
					cg.ligatures.Clear();
				}
			}
			return cg;
		}

		// CPAL palette 0 as 0xAARRGGBB, indexed by palette entry.
		private static int[] ParseCpal0(sbyte[] f, int at)
		{
			// The entry count is at +2, the 32-bit color-record offset at +8, and the first
			// palette's start index at +12. Only palette 0 is read.
			int n = U16(f, at + 2);
			int off = U32(f, at + 8);
			int index0 = U16(f, at + 12);
			int[] colors = new int[n];
			for (int i = 0; i < n; i++)
			{
				// Records are 4 bytes in BGRA order and are repacked as ARGB: bytes 10 20 30 FF
				// give 0xFF302010.
				int p = at + off + (index0 + i) * 4; // BGRA
				int b = f[p] & 0xff, g = f[p + 1] & 0xff, r = f[p + 2] & 0xff, a = f[p + 3] & 0xff;
				colors[i] = (a << 24) | (r << 16) | (g << 8) | b;
			}
			return colors;
		}

		private void ParseColr(sbyte[] f, int at, int[] colors)
		{
			int n = U16(f, at + 2);
			int baseOff = at + U32(f, at + 4);
			int layerOff = at + U32(f, at + 8);
			// m is the layer record count. Base records with no layers, or whose layer range runs
			// past m, are skipped.
			int m = U16(f, at + 12);
			for (int i = 0; i < n; i++)
			{
				// Base glyph records are 6 bytes (glyph, first layer, layer count). Layer records
				// are 4 bytes (glyph, palette index).
				int rec = baseOff + i * 6;
				int gid = U16(f, rec);
				int first = U16(f, rec + 2);
				int num = U16(f, rec + 4);
				if (num == 0 || first + num > m)
				{
					continue;
				}
				ColorGlyphs.Layer[] ls = new ColorGlyphs.Layer[num];
				for (int k = 0; k < num; k++)
				{
					int lr = layerOff + (first + k) * 4;
					int pal = U16(f, lr + 2);
					// A palette index of 0xffff, or one outside palette 0, means the text color.
					ls[k] = new ColorGlyphs.Layer(U16(f, lr), pal == 0xffff || pal >= colors.Length ? FOREGROUND : colors[pal]);
				}
				this.layers.Put(gid, ls);
			}
		}

		// ------------------------------------------------------------- ligatures

		// GSUB ligature substitutions (type 4, also when wrapped in an extension lookup) from
		// the lookups referenced by the selected features, one table per non-empty lookup in
		// ascending lookup-index order.
		private void ParseGsub(sbyte[] f, int at)
		{
			// The FeatureList and LookupList offsets are 16-bit and relative to the start of GSUB.
			int featureList = at + U16(f, at + 6);
			int lookupList = at + U16(f, at + 8);
			// The sorted set runs each lookup once, in ascending index order, however many
			// selected features reference it.
			TreeSet<Nullable> wanted = new TreeSet<Nullable>();
			for (int i = 0, n = U16(f, featureList); i < n; i++)
			{
				// Feature records are 6 bytes: a 4-byte tag, then an offset relative to the
				// FeatureList.
				int p = featureList + 2 + i * 6;
				string tag = JString.NewString(f, p, 4, StandardCharsets.ISO_8859_1);
				if (JString.Equals(tag, baa.bgq.aWP()) || JString.Equals(tag, baa.bgq.aHS()) || JString.Equals(tag, baa.bgq.aWp()) || JString.Equals(tag, baa.bgq.aHs()))
				{
					int fr = featureList + U16(f, p + 4);
					for (int j = 0, m = U16(f, fr + 2); j < m; j++)
					{
						wanted.Add(U16(f, fr + 4 + j * 2));
					}
				}
			}
			foreach (Nullable li in wanted)
			{ // lookup index; duplicates already gone via the set
				int lk = lookupList + U16(f, lookupList + 2 + li.Value * 2);
				int type = U16(f, lk);
				int count = U16(f, lk + 4);
				Map<Nullable ,List<int[] > > map = new HashMap<Nullable ,List<int[] > >();
				for (int i = 0; i < count; i++)
				{
					int subTable = lk + U16(f, lk + 6 + i * 2);
					int subType = type;
					if (type == EXTENSION_SUBSTITUTION)
					{ // extension substitution wraps the real subtable
						subType = U16(f, subTable + 2);
						// This 32-bit offset is relative to the extension subtable itself.
						subTable += U32(f, subTable + 4);
					}
					if (subType == LIGATURE_SUBSTITUTION)
					{
						ColorGlyphs.ParseLigature(f, subTable, map);
					}
				}
				// Lookups that yield no ligatures add no table.
				if (!map.IsEmpty())
				{
					this.ligatures.Add(map);
				}
			}
		}

		private static void ParseLigature(sbyte[] f, int at, Map<Nullable ,List<int[] > > map)
		{
			// Coverage index j pairs with ligature set j; sets beyond the coverage length are
			// ignored.
			int[] glyphs = ColorGlyphs.Coverage(f, at + U16(f, at + 2));
			for (int i = U16(f, at + 4), j = 0; j < i && j < glyphs.Length; j++)
			{
				int sr = at + U16(f, at + 6 + j * 2);
				int m = U16(f, sr);
				List<int[] > seqs = map.Get(glyphs[j]);
				if (seqs == null)
				{
					seqs = new ArrayList<int[] >(m);
					map.Put(glyphs[j], seqs);
				}
				for (int k = 0; k < m; k++)
				{
					int lr = sr + U16(f, sr + 2 + k * 2);
					int cc = U16(f, lr + 2);
					int[] seq = new int[cc];
					// The ligature glyph goes in slot 0, followed by the components after the
					// first. The first component is the map key, so a component count of 2 gives a
					// 2-element array.
					seq[0] = U16(f, lr);
					for (int x = 1; x < cc; x++)
					{
						seq[x] = U16(f, lr + 4 + (x - 1) * 2);
					}
					seqs.Add(seq);
				}
			}
		}

		/// <summary>
		/// Implements the Coverage operation for the provided inputs.
		/// </summary>
		/// <param name="f">The f.</param>
		/// <param name="at">The at.</param>
		/// <returns>The operation result.</returns>
		public static int[] Coverage(sbyte[] f, int at)
		{
			int format = U16(f, at);
			int count = U16(f, at + 2);
			if (format == 1)
			{
				int[] g = new int[count];

				for (int i = 0; i < count; i++)
				{
					g[i] = U16(f, at + 4 + i * 2);
				}
				return g;
			}
			if (format != 2)
			{
				// Only formats 1 and 2 are read. In Parse, this exception empties the ligature
				// tables.
				throw new IllegalArgumentException(baa.bgq.aWQ() + format);
			}
			int total = 0;

			for (int i = 0; i < count; i++)
			{
				// A range's last coverage index is startIndex + end - start, plus one for the
				// length. Range 10..12 at index 3 fills slots 3..5, so total is 6.
				total = JMath.Max(total, U16(f, at + 8 + i * 6) + U16(f, at + 6 + i * 6) - U16(f, at + 4 + i * 6) + 1);
			}
			int[] all = new int[total];
			for (int i = 0; i < count; i++)
			{
				int start = U16(f, at + 4 + i * 6);
				int end = U16(f, at + 6 + i * 6);
				int idx = U16(f, at + 8 + i * 6);
				for (int g = start; g <= end; g++)
				{
					all[idx + g - start] = g;
				}
			}
			return all;
		}

		/// <summary>
		/// Implements the Ligate operation for the provided inputs.
		/// </summary>
		/// <param name="glyphs">The glyphs.</param>
		/// <param name="charIndices">The char indices.</param>
		/// <returns>The operation result.</returns>
		public int[ ][ ] Ligate(int[] glyphs, int[] charIndices)
		{
			int[] pg = glyphs;
			int[] pc = charIndices;
			// Tables are applied in turn, each to the previous table's output.
			foreach (Map<Nullable ,List<int[] > > t in this.ligatures)
			{
				int[] gs = null;
				int[] cs = null;
				int n = 0;
				for (int i = 0; i < pg.Length; )
				{
					int[] seq = ColorGlyphs.Match(t.Get(pg[i]), pg, i);
					if (seq == null)
					{
						if (gs != null)
						{
							gs[n] = pg[i];
							cs[n] = pc[i];
							n++;
						}

						i++;
					}
					else
					{
						// Output arrays are created only on the first match, and a pass with no
						// match keeps the input arrays. Output is never longer than input, since
						// each match consumes at least one glyph.
						if (gs == null)
						{
							gs = new int[pg.Length];
							cs = new int[pg.Length];
							JSystem.Arraycopy(pg, 0, gs, 0, i);
							JSystem.Arraycopy(pc, 0, cs, 0, i);
							n = i;
						}

						gs[n] = seq[0];
						// A ligature takes the char index of its first component: [5,7,9] with
						// sequence {42,7} under key 5 gives [42,9] with indices [0,2].
						cs[n] = pc[i];
						n++;
						i += seq.Length;
					}
				}
				if (gs != null)
				{
					pg = Arrays.CopyOf(gs, n);
					pc = Arrays.CopyOf(cs, n);
				}
			}
			return new int[ ][ ]{pg,pc};
		}

		private static int[] Match(List<int[] > seqs, int[] glyphs, int at)
		{
			if (seqs == null)
			{
				return null;
			}
			// The first matching sequence in parse order wins, not the longest.
			foreach (int[] s in seqs)
			{
				if (at + s.Length <= glyphs.Length)
				{
					bool same = true;
					// s[0] is the replacement, so comparison starts at the second glyph; s.Length
					// is the number of glyphs consumed.
					for (int i = 1; i < s.Length && same; i++)
					{
						same = glyphs[at + i] == s[i];
					}
					if (same)
					{
						return s;
					}
				}
			}
			return null;
		}

		// ---------------------------------------------------------------- CBDT

		private void ParseCbdt(sbyte[] f, int at, int location)
		{
			// The size count is 32-bit at +4. The 48-byte size records start at +8, with ppem at
			// byte 44.
			int n = U32(f, at + 4);
			int best = -1;
			int bestPpem = -1;
			for (int i = 0; i < n; i++)
			{ // bitmapSizeTable[48]
				int ppem = f[at + 8 + i * 48 + 44] & 0xff;
				// The strict comparison keeps the first of equal strikes, and only the largest
				// strike is loaded.
				if (ppem > bestPpem)
				{
					bestPpem = ppem;
					best = i;
				}
			}
			if (best < 0)
			{
				return;
			}
			int bst = at + 8 + best * 48;
			// The subtable array offset at +0 is relative to this table; the subtable count is at
			// +8.
			int subs = at + U32(f, bst + 0);
			int subsN = U32(f, bst + 8);
			for (int i = 0; i < subsN; i++)
			{
				// Array entries are 8 bytes: first glyph, last glyph, and a header offset relative
				// to the array.
				int e = subs + i * 8;
				int first = U16(f, e + 0);
				int last = U16(f, e + 2);
				int no = subs + U32(f, e + 4);
				int indexFormat = U16(f, no + 0);
				int imageFormat = U16(f, no + 2);
				// Image data offsets are relative to the start of the data table.
				int ddt = location + U32(f, no + 4);
				switch (indexFormat)
				{
					case 1: 
						for (int g = first; g <= last; g++)
						{
							int k = g - first;
							int s0 = U32(f, no + 8 + k * 4);
							// The offset array has one more entry than there are glyphs; equal
							// neighbours mean no image.
							int s1 = U32(f, no + 8 + (k + 1) * 4);
							if (s1 > s0)
							{ // glyphs without an image have an empty range
								PutImage(f, g, ddt + s0, imageFormat, null, bestPpem);
							}
						}
						break;
					case 3: 
						for (int g = first; g <= last; g++)
						{
							int k = g - first;
							int s0 = U16(f, no + 8 + k * 2);
							int s1 = U16(f, no + 8 + (k + 1) * 2);
							if (s1 > s0)
							{
								PutImage(f, g, ddt + s0, imageFormat, null, bestPpem);
							}
						}
						break;
					case 2: 
						// Constant-size images share one set of metrics, so glyph g's data starts
						// at (g - first) * imageSize.
						int imageSize = U32(f, no + 8);
						int[] metrics = ColorGlyphs.BigMetrics(f, no + 12);
						for (int g = first; g <= last; g++)
						{
							PutImage(f, g, ddt + (g - first) * imageSize, imageFormat, metrics, bestPpem);
						}
						break;
					case 4: 
						int numGlyphs = U32(f, no + 8);
						for (int k = 0; k < numGlyphs; k++)
						{
							int r = no + 12 + k * 4;
							int g = U16(f, r + 0);
							int s0 = U16(f, r + 2);
							// Records are 4-byte pairs, and the next record's offset ends this
							// glyph's data.
							if (U16(f, r + 6) > s0)
							{
								PutImage(f, g, ddt + s0, imageFormat, null, bestPpem);
							}
						}
						break;
					case 5: 
						int imageSize2 = U32(f, no + 8);
						int[] metrics2 = ColorGlyphs.BigMetrics(f, no + 12);
						int numGlyphs2 = U32(f, no + 20);
						for (int k = 0; k < numGlyphs2; k++)
						{
							// Glyph ids are listed after the count, and their images are stored
							// consecutively in list order.
							PutImage(f, U16(f, no + 24 + k * 2), ddt + k * imageSize2, imageFormat, metrics2, bestPpem);
						}
						break;
				}
			}
		}

		private static int[] BigMetrics(sbyte[] f, int at)
		{
			// Returns height, width, bearingX, bearingY, advance. Bearings are signed bytes and
			// the others unsigned; the vertical metrics are not read.
			return new int[]{f[at + 0] & 0xff,f[at + 1] & 0xff,f[at + 2],f[at + 3],f[at + 4] & 0xff};
		}

		private void PutImage(sbyte[] f, int g, int d, int imageFormat, int[] strikeMetrics, int ppem)
		{
			int[] m;
			int o;
			switch (imageFormat)
			{
				case 17: // height, width, bearingX, bearingY, advance, data[]
					m = new int[]{f[d + 0] & 0xff,f[d + 1] & 0xff,f[d + 2],f[d + 3],f[d + 4] & 0xff};
					o = d + 5;
					break;
				case 18: // bigGlyphMetrics
					m = ColorGlyphs.BigMetrics(f, d);
					o = d + 8;
					break;
				case 19: // metrics come from the index subtable
					if (strikeMetrics == null)
					{
						return;
					}
					m = strikeMetrics;
					o = d;
					break;
				default: 
					return;
			}
			// A 32-bit length precedes the PNG bytes. A length that runs past the font end is
			// skipped, as is one with the top bit set, which reads as negative.
			int len = U32(f, o);
			if (len <= 0 || o + 4 + len > f.Length)
			{
				return;
			}
			sbyte[] png = new sbyte[len];
			JSystem.Arraycopy(f, o + 4, png, 0, len);
			// Metrics list height before width, hence m[1] then m[0].
			this.bitmaps.Put(g, new ColorGlyphs.Bitmap(png, m[1], m[0], m[2], m[3], m[4], ppem));
		}

		// ------------------------------------------------------------ helpers

		/// <summary>
		/// Implements the U16 operation for the provided inputs.
		/// </summary>
		/// <param name="f">The f.</param>
		/// <param name="at">The at.</param>
		/// <returns>The operation result.</returns>
		public static int U16(sbyte[] f, int at)
		{
			// Big-endian; the result is 0..65535.
			return ((f[at] & 0xff) << 8) | (f[at + 1] & 0xff);
		}

		/// <summary>
		/// Implements the U32 operation for the provided inputs.
		/// </summary>
		/// <param name="f">The f.</param>
		/// <param name="at">The at.</param>
		/// <returns>The operation result.</returns>
		public static int U32(sbyte[] f, int at)
		{
			// Big-endian; values of 2^31 and above come back negative.
			return ((f[at] & 0xff) << 24) | ((f[at + 1] & 0xff) << 16) | ((f[at + 2] & 0xff) << 8) | (f[at + 3] & 0xff);
		}

		/// <summary>
		/// Represents the Layer type to implement the ColorGlyphs parts of the Pd4ml engine.
		/// </summary>
		public sealed class Layer
		{
			public readonly int glyph;

			public readonly int argb;

			// argb is a packed ARGB color, or ColorGlyphs.FOREGROUND
			/// <summary>
			/// Creates a Layer from the provided inputs.
			/// </summary>
			/// <param name="glyph">The glyph.</param>
			/// <param name="argb">The argb.</param>
			public Layer(int glyph, int argb)
			{
				this.glyph = glyph;
				this.argb = argb;
			}
		}

		/// <summary>
		/// Represents the Bitmap type to implement the ColorGlyphs parts of the Pd4ml engine.
		/// </summary>
		public sealed class Bitmap
		{
			public readonly sbyte[] png;

			public readonly int width;

			public readonly int height;

			public readonly int bearingX;

			public readonly int bearingY;

			public readonly int advance;

			// the strike's pixels per em (pixel->em scale)
			public readonly int ppem;

			/// <summary>
			/// Creates a Bitmap from the provided inputs.
			/// </summary>
			/// <param name="png">The png.</param>
			/// <param name="width">The width.</param>
			/// <param name="height">The height.</param>
			/// <param name="bearingX">The bearing x.</param>
			/// <param name="bearingY">The bearing y.</param>
			/// <param name="advance">The advance.</param>
			/// <param name="ppem">The ppem.</param>
			public Bitmap(sbyte[] png, int width, int height, int bearingX, int bearingY, int advance, int ppem)
			{
				this.png = png;
				this.width = width;
				this.height = height;
				this.bearingX = bearingX;
				this.bearingY = bearingY;
				this.advance = advance;
				this.ppem = ppem;
			}
		}
	}
}
