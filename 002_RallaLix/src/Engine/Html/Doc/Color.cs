/*
 * Holds an RGB color with an alpha value and converts it to and from a packed 0xRRGGBB integer, an
 * RallaLix.Awt.Color, a hex string and a PDF color string. The static constructor fills COLOR_MAP
 * with named colors and copies its keys into A, which IsColor scans, while GetColor(string) reads
 * the map directly. GetColor(int) keeps instances in colorCache until ResetCache clears it. Mapped
 * and cached instances are handed out shared, and Multiply and Add change an instance in place.
 */
using RallaLix.Java.Util;
using RallaLix.Java.Lang;
namespace RallaLix.Engine.Html.Doc
{
    public class Color
	{
		/// <summary>
		/// Keyed by the packed integer passed to GetColor(int). The synchronized wrapper guards
		/// each single Get or Put call.
		/// </summary>
		public static readonly Map<int?, Color> colorCache = Collections.SynchronizedMap<int?, Color>(new HashMap<int?, Color>());

		/// <summary>
		/// The channel fields are plain public ints. Only the constructors that unpack an int,
		/// Multiply and Add keep them at or below 255.
		/// </summary>
		public int r;

		public int g;

		public int b;

		/// <summary>
		/// Alpha is 255 for every constructor that takes no alpha. The four-int constructor clamps
		/// alpha to 0..255, but the (int, int) constructor stores it unchecked.
		/// </summary>
		public int alpha;

		public static readonly Map<string, Color> COLOR_MAP = new HashMap<string, Color>();

		/// <summary>
		/// Lower-case color names, one per COLOR_MAP key, in the map's key iteration order. The
		/// static constructor fills it.
		/// </summary>
		private static string[] A;

		public Color(RallaLix.Awt.Color color)
		{
			r = color.GetRed();
			g = color.GetGreen();
			b = color.GetBlue();
			alpha = color.GetAlpha();
		}

		public Color(Color color)
		{
			r = color.r;
			g = color.g;
			b = color.b;
			alpha = color.alpha;
		}

		/// <summary>
		/// Bits above the lowest 24 are dropped by the masks. For example, 0x123456 gives r=18,
		/// g=52, b=86.
		/// </summary>
		public Color(int color, int alpha)
		{
			r = (color >> 16) & 0xFF;
			g = (color >> 8) & 0xFF;
			b = color & 0xFF;
			this.alpha = alpha;
		}

		public Color(int color)
		{
			r = (color >> 16) & 0xFF;
			g = (color >> 8) & 0xFF;
			b = color & 0xFF;
			alpha = 0xff;
		}

		public Color(int r, int g, int b)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			alpha = 0xFF;
		}

		/// <summary>
		/// Only alpha is clamped. For example, alpha 300 becomes 255 and -5 becomes 0, while r, g
		/// and b are stored as given.
		/// </summary>
		public Color(int r, int g, int b, int alpha)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.alpha = JMath.Min(0xff, alpha);
			this.alpha = JMath.Max(0, this.alpha);
		}

		public override string ToString()
		{
			// Each channel prints as two upper-case hex digits. Alpha is appended only below 255,
			// so (255, 0, 128, 128) gives "#FF0080, alpha=128" and an opaque color gives just
			// "#FF0080".
			return "#" + JString.Format("{0:X2}", new object[] { r }) + JString.Format("{0:X2}", new object[] { g }) + JString.Format("{0:X2}", new object[] { b }) + ((alpha < 0xff) ? ", alpha=" + alpha.ToString() : "");
		}

		/// <summary>
		/// Divides by 255, so full intensity 255 prints as 1. The "0.###" pattern prints 0 for a
		/// zero channel, so black gives "0 0 0 rg". Alpha is never written.
		/// </summary>
		public virtual string ToPdfString()
		{
			return PdfChannel(r) + " " + PdfChannel(g) + " " + PdfChannel(b) + " rg";
		}

		/// <summary>
		/// The invariant culture keeps '.' as the decimal separator on any machine locale. For
		/// example, 128 / 255 = 0.50196… prints as "0.502".
		/// </summary>
		private static string PdfChannel(int value) => (value / 255f).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);

		public override bool Equals(object obj)
		{
			// The "is" test also accepts subclasses of Color. Any other object, or null, returns
			// false.
			if (!(obj is Color))
			{
				return false;
			}
			Color color = (Color)obj;
			return r == color.r && g == color.g && b == color.b && alpha == color.alpha;
		}

		public override int GetHashCode()
		{
			// Mixes the same four fields that Equals compares, so equal colors hash alike. For
			// example, (1, 2, 3, 255) gives ((1*31+2)*31+3)*31+255 = 32061.
			return ((r * 31 + g) * 31 + b) * 31 + alpha;
		}

		public static Color GetColor(string color)
		{
			// This is an exact key lookup with no lower-casing, so "Red" misses where IsColor
			// would accept it. A hit returns the shared map instance itself, so changing it
			// changes the table for all later lookups.
			var cl = COLOR_MAP.Get(color);
			if (cl != null)
			{
				return cl;
			}
			return null;
		}

		public static Color GetColor(int color)
		{
			// Get and Put are separate calls, so two threads that miss at once each build a Color,
			// and the later Put is the one kept.
			int? k = JInteger.ValueOf(color);
			Color color2 = colorCache.Get(k);
			if (color2 == null)
			{
				color2 = new Color(color);
				// Every later caller with the same value receives this same instance until
				// ResetCache, so Multiply or Add on it changes what those callers get.
				colorCache.Put(k, color2);
			}
			return color2;
		}

		public virtual void Multiply(float diff)
		{
			// Each channel is scaled and capped at 255, and alpha is left unchanged. For example,
			// r=200 with diff 1.5 gives 300, which is capped to 255, and r=100 with diff 0.5 gives
			// 50.
			r = JavaCast.ToInt((double)JMath.Min(255f, (float)r * diff));
			g = JavaCast.ToInt((double)JMath.Min(255f, (float)g * diff));
			b = JavaCast.ToInt((double)JMath.Min(255f, (float)b * diff));
		}

		public virtual void Add(float diff)
		{
			// Only the upper cap of 255 applies, so r=250 plus 10 gives 255, while a negative diff
			// can carry a channel below zero.
			r = JavaCast.ToInt((double)JMath.Min(255f, (float)r + diff));
			g = JavaCast.ToInt((double)JMath.Min(255f, (float)g + diff));
			b = JavaCast.ToInt((double)JMath.Min(255f, (float)b + diff));
		}

		/// <returns>
		/// java.awt.Color object from this
		/// </returns>
		public virtual RallaLix.Awt.Color ToAWTColor()
		{
			return new RallaLix.Awt.Color(r, g, b, alpha);
		}

		public static void ResetCache()
		{
			// Clears only the GetColor(int) cache. COLOR_MAP and A are left unchanged.
			colorCache.Clear();
		}

		public static bool IsColor(string color)
		{
			if (color == null)
			{
				return false;
			}
			// The root locale keeps lower-casing independent of the machine culture, so "RED"
			// matches "red". The loop is a linear scan over every name in A.
			color = JString.ToLowerCase(color, Locale.ROOT);
			for (int i = 0; i < A.Length; i++)
			{
				if (JString.Equals(A[i], color))
				{
					return true;
				}
			}
			return false;
		}

		static Color()
		{
			// The lock and the IsEmpty check mean the table is filled only while the map is empty.
			lock (COLOR_MAP)
			{
				if (COLOR_MAP.IsEmpty())
				{
					COLOR_MAP.Put("aliceblue", new Color(0xF0F8FF));
					COLOR_MAP.Put("antiquewhite", new Color(0xFAEBD7));
					COLOR_MAP.Put("aqua", new Color(0x00FFFF));
					COLOR_MAP.Put("aquamarine", new Color(0x7FFFD4));
					COLOR_MAP.Put("azure", new Color(0xF0FFFF));
					COLOR_MAP.Put("beige", new Color(0xF5F5DC));
					COLOR_MAP.Put("bisque", new Color(0xFFE4C4));
					COLOR_MAP.Put("black", new Color(0x000000));
					COLOR_MAP.Put("blanchedalmond", new Color(0xFFEBCD));
					COLOR_MAP.Put("blue", new Color(0x0000FF));
					COLOR_MAP.Put("blueviolet", new Color(0x8A2BE2));
					COLOR_MAP.Put("brown", new Color(0xA52A2A));
					COLOR_MAP.Put("burlywood", new Color(0xDEB887));
					COLOR_MAP.Put("cadetblue", new Color(0x5F9EA0));
					COLOR_MAP.Put("chartreuse", new Color(0x7FFF00));
					COLOR_MAP.Put("chocolate", new Color(0xD2691E));
					COLOR_MAP.Put("coral", new Color(0xFF7F50));
					COLOR_MAP.Put("cornflowerblue", new Color(0x6495ED));
					COLOR_MAP.Put("cornsilk", new Color(0xFFF8DC));
					COLOR_MAP.Put("crimson", new Color(0xDC143C));
					COLOR_MAP.Put("cyan", new Color(0x00FFFF));
					COLOR_MAP.Put("darkblue", new Color(0x00008B));
					COLOR_MAP.Put("darkcyan", new Color(0x008B8B));
					COLOR_MAP.Put("darkgoldenrod", new Color(0xB8860B));
					COLOR_MAP.Put("darkgray", new Color(0xA9A9A9));
					COLOR_MAP.Put("darkgrey", new Color(0xA9A9A9));
					COLOR_MAP.Put("darkgreen", new Color(0x006400));
					COLOR_MAP.Put("darkkhaki", new Color(0xBDB76B));
					COLOR_MAP.Put("darkmagenta", new Color(0x8B008B));
					COLOR_MAP.Put("darkolivegreen", new Color(0x556B2F));
					COLOR_MAP.Put("darkorange", new Color(0xFF8C00));
					COLOR_MAP.Put("darkorchid", new Color(0x9932CC));
					COLOR_MAP.Put("darkred", new Color(0x8B0000));
					COLOR_MAP.Put("darksalmon", new Color(0xE9967A));
					COLOR_MAP.Put("darkseagreen", new Color(0x8FBC8F));
					COLOR_MAP.Put("darkslateblue", new Color(0x483D8B));
					COLOR_MAP.Put("darkslategray", new Color(0x2F4F4F));
					COLOR_MAP.Put("darkslategrey", new Color(0x2F4F4F));
					COLOR_MAP.Put("darkturquoise", new Color(0x00CED1));
					COLOR_MAP.Put("darkviolet", new Color(0x9400D3));
					COLOR_MAP.Put("deeppink", new Color(0xFF1493));
					COLOR_MAP.Put("deepskyblue", new Color(0x00BFFF));
					COLOR_MAP.Put("dimgray", new Color(0x696969));
					COLOR_MAP.Put("dimgrey", new Color(0x696969));
					COLOR_MAP.Put("dodgerblue", new Color(0x1E90FF));
					COLOR_MAP.Put("firebrick", new Color(0xB22222));
					COLOR_MAP.Put("floralwhite", new Color(0xFFFAF0));
					COLOR_MAP.Put("forestgreen", new Color(0x228B22));
					COLOR_MAP.Put("fuchsia", new Color(0xFF00FF));
					COLOR_MAP.Put("gainsboro", new Color(0xDCDCDC));
					COLOR_MAP.Put("ghostwhite", new Color(0xF8F8FF));
					COLOR_MAP.Put("gold", new Color(0xFFD700));
					COLOR_MAP.Put("goldenrod", new Color(0xDAA520));
					COLOR_MAP.Put("gray", new Color(0x808080));
					COLOR_MAP.Put("grey", new Color(0x808080));
					COLOR_MAP.Put("green", new Color(0x008000));
					COLOR_MAP.Put("greenyellow", new Color(0xADFF2F));
					COLOR_MAP.Put("honeydew", new Color(0xF0FFF0));
					COLOR_MAP.Put("hotpink", new Color(0xFF69B4));
					COLOR_MAP.Put("indianred", new Color(0xCD5C5C));
					COLOR_MAP.Put("indigo", new Color(0x4B0082));
					COLOR_MAP.Put("ivory", new Color(0xFFFFF0));
					COLOR_MAP.Put("khaki", new Color(0xF0E68C));
					COLOR_MAP.Put("lavender", new Color(0xE6E6FA));
					COLOR_MAP.Put("lavenderblush", new Color(0xFFF0F5));
					COLOR_MAP.Put("lawngreen", new Color(0x7CFC00));
					COLOR_MAP.Put("lemonchiffon", new Color(0xFFFACD));
					COLOR_MAP.Put("lightblue", new Color(0xADD8E6));
					COLOR_MAP.Put("lightcoral", new Color(0xF08080));
					COLOR_MAP.Put("lightcyan", new Color(0xE0FFFF));
					COLOR_MAP.Put("lightgoldenrodyellow", new Color(0xFAFAD2));
					COLOR_MAP.Put("lightgray", new Color(0xD3D3D3));
					COLOR_MAP.Put("lightgrey", new Color(0xD3D3D3));
					COLOR_MAP.Put("lightgreen", new Color(0x90EE90));
					COLOR_MAP.Put("lightpink", new Color(0xFFB6C1));
					COLOR_MAP.Put("lightsalmon", new Color(0xFFA07A));
					COLOR_MAP.Put("lightseagreen", new Color(0x20B2AA));
					COLOR_MAP.Put("lightskyblue", new Color(0x87CEFA));
					COLOR_MAP.Put("lightslategray", new Color(0x778899));
					COLOR_MAP.Put("lightslategrey", new Color(0x778899));
					COLOR_MAP.Put("lightsteelblue", new Color(0xB0C4DE));
					COLOR_MAP.Put("lightyellow", new Color(0xFFFFE0));
					COLOR_MAP.Put("lime", new Color(0x00FF00));
					COLOR_MAP.Put("limegreen", new Color(0x32CD32));
					COLOR_MAP.Put("linen", new Color(0xFAF0E6));
					COLOR_MAP.Put("magenta", new Color(0xFF00FF));
					COLOR_MAP.Put("maroon", new Color(0x800000));
					COLOR_MAP.Put("mediumaquamarine", new Color(0x66CDAA));
					COLOR_MAP.Put("mediumblue", new Color(0x0000CD));
					COLOR_MAP.Put("mediumorchid", new Color(0xBA55D3));
					COLOR_MAP.Put("mediumpurple", new Color(0x9370D8));
					COLOR_MAP.Put("mediumseagreen", new Color(0x3CB371));
					COLOR_MAP.Put("mediumslateblue", new Color(0x7B68EE));
					COLOR_MAP.Put("mediumspringgreen", new Color(0x00FA9A));
					COLOR_MAP.Put("mediumturquoise", new Color(0x48D1CC));
					COLOR_MAP.Put("mediumvioletred", new Color(0xC71585));
					COLOR_MAP.Put("midnightblue", new Color(0x191970));
					COLOR_MAP.Put("mintcream", new Color(0xF5FFFA));
					COLOR_MAP.Put("mistyrose", new Color(0xFFE4E1));
					COLOR_MAP.Put("moccasin", new Color(0xFFE4B5));
					COLOR_MAP.Put("navajowhite", new Color(0xFFDEAD));
					COLOR_MAP.Put("navy", new Color(0x000080));
					COLOR_MAP.Put("oldlace", new Color(0xFDF5E6));
					COLOR_MAP.Put("olive", new Color(0x808000));
					COLOR_MAP.Put("olivedrab", new Color(0x6B8E23));
					COLOR_MAP.Put("orange", new Color(0xFFA500));
					COLOR_MAP.Put("orangered", new Color(0xFF4500));
					COLOR_MAP.Put("orchid", new Color(0xDA70D6));
					COLOR_MAP.Put("palegoldenrod", new Color(0xEEE8AA));
					COLOR_MAP.Put("palegreen", new Color(0x98FB98));
					COLOR_MAP.Put("paleturquoise", new Color(0xAFEEEE));
					COLOR_MAP.Put("palevioletred", new Color(0xD87093));
					COLOR_MAP.Put("papayawhip", new Color(0xFFEFD5));
					COLOR_MAP.Put("peachpuff", new Color(0xFFDAB9));
					COLOR_MAP.Put("peru", new Color(0xCD853F));
					COLOR_MAP.Put("pink", new Color(0xFFC0CB));
					COLOR_MAP.Put("plum", new Color(0xDDA0DD));
					COLOR_MAP.Put("powderblue", new Color(0xB0E0E6));
					COLOR_MAP.Put("purple", new Color(0x800080));
					COLOR_MAP.Put("red", new Color(0xFF0000));
					COLOR_MAP.Put("rosybrown", new Color(0xBC8F8F));
					COLOR_MAP.Put("royalblue", new Color(0x4169E1));
					COLOR_MAP.Put("saddlebrown", new Color(0x8B4513));
					COLOR_MAP.Put("salmon", new Color(0xFA8072));
					COLOR_MAP.Put("sandybrown", new Color(0xF4A460));
					COLOR_MAP.Put("seagreen", new Color(0x2E8B57));
					COLOR_MAP.Put("seashell", new Color(0xFFF5EE));
					COLOR_MAP.Put("sienna", new Color(0xA0522D));
					COLOR_MAP.Put("silver", new Color(0xC0C0C0));
					COLOR_MAP.Put("skyblue", new Color(0x87CEEB));
					COLOR_MAP.Put("slateblue", new Color(0x6A5ACD));
					COLOR_MAP.Put("slategray", new Color(0x708090));
					COLOR_MAP.Put("slategrey", new Color(0x708090));
					COLOR_MAP.Put("snow", new Color(0xFFFAFA));
					COLOR_MAP.Put("springgreen", new Color(0x00FF7F));
					COLOR_MAP.Put("steelblue", new Color(0x4682B4));
					COLOR_MAP.Put("tan", new Color(0xD2B48C));
					COLOR_MAP.Put("teal", new Color(0x008080));
					COLOR_MAP.Put("thistle", new Color(0xD8BFD8));
					COLOR_MAP.Put("tomato", new Color(0xFF6347));
					COLOR_MAP.Put("turquoise", new Color(0x40E0D0));
					COLOR_MAP.Put("violet", new Color(0xEE82EE));
					COLOR_MAP.Put("wheat", new Color(0xF5DEB3));
					COLOR_MAP.Put("white", new Color(0xFFFFFF));
					COLOR_MAP.Put("whitesmoke", new Color(0xF5F5F5));
					COLOR_MAP.Put("yellow", new Color(0xFFFF00));
					COLOR_MAP.Put("yellowgreen", new Color(0x9ACD32));
					// This entry has white channels with alpha 0, so both IsColor and
					// GetColor(string) accept "transparent" as a named color.
					COLOR_MAP.Put("transparent", new Color(0xFFFFFF, 0));
					// A is sized from the finished map, so the copy below fills every slot exactly
					// once from the key set.
					A = new string[COLOR_MAP.Size()];
					Iterator<string> iterator = COLOR_MAP.KeySet().Iterator();
					int num = 0;
					while (iterator.HasNext())
					{
						string text = iterator.Next();
						A[num++] = text;
					}
				}
			}
		}
	}
}
