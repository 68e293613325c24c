/*
 * Maps CSS colour keywords to packed argb ints, with alpha in the top byte and then red, green and
 * blue. It also converts hex strings, HSL values and two-colour mixes into that same packing. The
 * static constructor fills one shared lookup map once, before any member runs, and ByName only
 * reads it afterwards. Hsl and Mix both finish through Pack, which clamps each channel to 0..255
 * so an out-of-range channel cannot spill into a neighbouring byte. Hex returns null instead of
 * throwing on malformed input.
 */
#pragma warning disable SYSLIB0050
namespace RallaLix.Engine.Html.Engine.Css
{
	using RallaLix.Java.Lang;
	using RallaLix.Java.Util;
	/// <summary>The CSS colour keywords to (argb) values.</summary>
	public sealed class CssColors
	{
		/// <summary>Named colour (lower case) to argb.</summary>
		private static readonly Map<string, int?> namedColors = new HashMap<string, int?>(160);

		/// <summary>
		/// Private, so the class is never instantiated and every member is used statically.
		/// </summary>
		private CssColors()
		{
		}

		/// <summary>
		/// Stores a keyword with a 24-bit rgb value, adding the alpha byte, so table entries only
		/// need to give the colour channels.
		/// </summary>
		private static void Define(string name, int rgb)
		{
			// -16777216 is the int with only its top eight bits set. ORing it in gives every
			// Define entry a full alpha byte whatever rgb is passed.
			namedColors.Put(name, -16777216 | rgb);
		}

		/// <summary>
		/// Runs once, before the first use of ByName or any other static member. Later lookups
		/// therefore see a complete map without needing to check whether it is filled.
		/// </summary>
		static CssColors()
		{
			/*
			* CSS colour keywords.
			*/
			Define(Ident.transparent, unchecked(0));
			// Define would have forced the alpha byte on, so this Put replaces that entry with 0
			// and leaves transparent as the only keyword here without a full alpha.
			namedColors.Put(Ident.transparent, 0);
			Define(Ident.aliceblue, unchecked((int)(0xF0F8FF)));
			Define(Ident.antiquewhite, unchecked((int)(0xFAEBD7)));
			Define(Ident.aqua, unchecked((int)(0x00FFFF)));
			Define(Ident.aquamarine, unchecked((int)(0x7FFFD4)));
			Define(Ident.azure, unchecked((int)(0xF0FFFF)));
			Define(Ident.beige, unchecked((int)(0xF5F5DC)));
			Define(Ident.bisque, unchecked((int)(0xFFE4C4)));
			Define(Ident.black, unchecked((int)(0x000000)));
			Define(Ident.blanchedalmond, unchecked((int)(0xFFEBCD)));
			Define(Ident.blue, unchecked((int)(0x0000FF)));
			Define(Ident.blueviolet, unchecked((int)(0x8A2BE2)));
			Define(Ident.brown, unchecked((int)(0xA52A2A)));
			Define(Ident.burlywood, unchecked((int)(0xDEB887)));
			Define(Ident.cadetblue, unchecked((int)(0x5F9EA0)));
			Define(Ident.chartreuse, unchecked((int)(0x7FFF00)));
			Define(Ident.chocolate, unchecked((int)(0xD2691E)));
			Define(Ident.coral, unchecked((int)(0xFF7F50)));
			Define(Ident.cornflowerblue, unchecked((int)(0x6495ED)));
			Define(Ident.cornsilk, unchecked((int)(0xFFF8DC)));
			Define(Ident.crimson, unchecked((int)(0xDC143C)));
			Define(Ident.cyan, unchecked((int)(0x00FFFF)));
			Define(Ident.darkblue, unchecked((int)(0x00008B)));
			Define(Ident.darkcyan, unchecked((int)(0x008B8B)));
			Define(Ident.darkgoldenrod, unchecked((int)(0xB8860B)));
			Define(Ident.darkgray, unchecked((int)(0xA9A9A9)));
			Define(Ident.darkgrey, unchecked((int)(0xA9A9A9)));
			Define(Ident.darkgreen, unchecked((int)(0x006400)));
			Define(Ident.darkkhaki, unchecked((int)(0xBDB76B)));
			Define(Ident.darkmagenta, unchecked((int)(0x8B008B)));
			Define(Ident.darkolivegreen, unchecked((int)(0x556B2F)));
			Define(Ident.darkorange, unchecked((int)(0xFF8C00)));
			Define(Ident.darkorchid, unchecked((int)(0x9932CC)));
			Define(Ident.darkred, unchecked((int)(0x8B0000)));
			Define(Ident.darksalmon, unchecked((int)(0xE9967A)));
			Define(Ident.darkseagreen, unchecked((int)(0x8FBC8F)));
			Define(Ident.darkslateblue, unchecked((int)(0x483D8B)));
			Define(Ident.darkslategray, unchecked((int)(0x2F4F4F)));
			Define(Ident.darkslategrey, unchecked((int)(0x2F4F4F)));
			Define(Ident.darkturquoise, unchecked((int)(0x00CED1)));
			Define(Ident.darkviolet, unchecked((int)(0x9400D3)));
			Define(Ident.deeppink, unchecked((int)(0xFF1493)));
			Define(Ident.deepskyblue, unchecked((int)(0x00BFFF)));
			Define(Ident.dimgray, unchecked((int)(0x696969)));
			Define(Ident.dimgrey, unchecked((int)(0x696969)));
			Define(Ident.dodgerblue, unchecked((int)(0x1E90FF)));
			Define(Ident.firebrick, unchecked((int)(0xB22222)));
			Define(Ident.floralwhite, unchecked((int)(0xFFFAF0)));
			Define(Ident.forestgreen, unchecked((int)(0x228B22)));
			Define(Ident.fuchsia, unchecked((int)(0xFF00FF)));
			Define(Ident.gainsboro, unchecked((int)(0xDCDCDC)));
			Define(Ident.ghostwhite, unchecked((int)(0xF8F8FF)));
			Define(Ident.gold, unchecked((int)(0xFFD700)));
			Define(Ident.goldenrod, unchecked((int)(0xDAA520)));
			Define(Ident.gray, unchecked((int)(0x808080)));
			Define(Ident.grey, unchecked((int)(0x808080)));
			Define(Ident.green, unchecked((int)(0x008000)));
			Define(Ident.greenyellow, unchecked((int)(0xADFF2F)));
			Define(Ident.honeydew, unchecked((int)(0xF0FFF0)));
			Define(Ident.hotpink, unchecked((int)(0xFF69B4)));
			Define(Ident.indianred, unchecked((int)(0xCD5C5C)));
			Define(Ident.indigo, unchecked((int)(0x4B0082)));
			Define(Ident.ivory, unchecked((int)(0xFFFFF0)));
			Define(Ident.khaki, unchecked((int)(0xF0E68C)));
			Define(Ident.lavender, unchecked((int)(0xE6E6FA)));
			Define(Ident.lavenderblush, unchecked((int)(0xFFF0F5)));
			Define(Ident.lawngreen, unchecked((int)(0x7CFC00)));
			Define(Ident.lemonchiffon, unchecked((int)(0xFFFACD)));
			Define(Ident.lightblue, unchecked((int)(0xADD8E6)));
			Define(Ident.lightcoral, unchecked((int)(0xF08080)));
			Define(Ident.lightcyan, unchecked((int)(0xE0FFFF)));
			Define(Ident.lightgoldenrodyellow, unchecked((int)(0xFAFAD2)));
			Define(Ident.lightgreen, unchecked((int)(0x90EE90)));
			Define(Ident.lightgray, unchecked((int)(0xD3D3D3)));
			Define(Ident.lightgrey, unchecked((int)(0xD3D3D3)));
			Define(Ident.lightpink, unchecked((int)(0xFFB6C1)));
			Define(Ident.lightsalmon, unchecked((int)(0xFFA07A)));
			Define(Ident.lightseagreen, unchecked((int)(0x20B2AA)));
			Define(Ident.lightskyblue, unchecked((int)(0x87CEFA)));
			Define(Ident.lightslategray, unchecked((int)(0x778899)));
			Define(Ident.lightslategrey, unchecked((int)(0x778899)));
			Define(Ident.lightsteelblue, unchecked((int)(0xB0C4DE)));
			Define(Ident.lightyellow, unchecked((int)(0xFFFFE0)));
			Define(Ident.lime, unchecked((int)(0x00FF00)));
			Define(Ident.limegreen, unchecked((int)(0x32CD32)));
			Define(Ident.linen, unchecked((int)(0xFAF0E6)));
			Define(Ident.magenta, unchecked((int)(0xFF00FF)));
			Define(Ident.maroon, unchecked((int)(0x800000)));
			Define(Ident.mediumaquamarine, unchecked((int)(0x66CDAA)));
			Define(Ident.mediumblue, unchecked((int)(0x0000CD)));
			Define(Ident.mediumorchid, unchecked((int)(0xBA55D3)));
			Define(Ident.mediumpurple, unchecked((int)(0x9370DB)));
			Define(Ident.mediumseagreen, unchecked((int)(0x3CB371)));
			Define(Ident.mediumslateblue, unchecked((int)(0x7B68EE)));
			Define(Ident.mediumspringgreen, unchecked((int)(0x00FA9A)));
			Define(Ident.mediumturquoise, unchecked((int)(0x48D1CC)));
			Define(Ident.mediumvioletred, unchecked((int)(0xC71585)));
			Define(Ident.midnightblue, unchecked((int)(0x191970)));
			Define(Ident.mintcream, unchecked((int)(0xF5FFFA)));
			Define(Ident.mistyrose, unchecked((int)(0xFFE4E1)));
			Define(Ident.moccasin, unchecked((int)(0xFFE4B5)));
			Define(Ident.navajowhite, unchecked((int)(0xFFDEAD)));
			Define(Ident.navy, unchecked((int)(0x000080)));
			Define(Ident.oldlace, unchecked((int)(0xFDF5E6)));
			Define(Ident.olive, unchecked((int)(0x808000)));
			Define(Ident.olivedrab, unchecked((int)(0x6B8E23)));
			Define(Ident.orange, unchecked((int)(0xFFA500)));
			Define(Ident.orangered, unchecked((int)(0xFF4500)));
			Define(Ident.orchid, unchecked((int)(0xDA70D6)));
			Define(Ident.palegoldenrod, unchecked((int)(0xEEE8AA)));
			Define(Ident.palegreen, unchecked((int)(0x98FB98)));
			Define(Ident.paleturquoise, unchecked((int)(0xAFEEEE)));
			Define(Ident.palevioletred, unchecked((int)(0xDB7093)));
			Define(Ident.papayawhip, unchecked((int)(0xFFEFD5)));
			Define(Ident.peachpuff, unchecked((int)(0xFFDAB9)));
			Define(Ident.peru, unchecked((int)(0xCD853F)));
			Define(Ident.pink, unchecked((int)(0xFFC0CB)));
			Define(Ident.plum, unchecked((int)(0xDDA0DD)));
			Define(Ident.powderblue, unchecked((int)(0xB0E0E6)));
			Define(Ident.purple, unchecked((int)(0x800080)));
			Define(Ident.rebeccapurple, unchecked((int)(0x663399)));
			Define(Ident.red, unchecked((int)(0xFF0000)));
			Define(Ident.rosybrown, unchecked((int)(0xBC8F8F)));
			Define(Ident.royalblue, unchecked((int)(0x4169E1)));
			Define(Ident.saddlebrown, unchecked((int)(0x8B4513)));
			Define(Ident.salmon, unchecked((int)(0xFA8072)));
			Define(Ident.sandybrown, unchecked((int)(0xF4A460)));
			Define(Ident.seagreen, unchecked((int)(0x2E8B57)));
			Define(Ident.seashell, unchecked((int)(0xFFF5EE)));
			Define(Ident.sienna, unchecked((int)(0xA0522D)));
			Define(Ident.silver, unchecked((int)(0xC0C0C0)));
			Define(Ident.skyblue, unchecked((int)(0x87CEEB)));
			Define(Ident.slateblue, unchecked((int)(0x6A5ACD)));
			Define(Ident.slategray, unchecked((int)(0x708090)));
			Define(Ident.slategrey, unchecked((int)(0x708090)));
			Define(Ident.snow, unchecked((int)(0xFFFAFA)));
			Define(Ident.springgreen, unchecked((int)(0x00FF7F)));
			Define(Ident.steelblue, unchecked((int)(0x4682B4)));
			Define(Ident.tan, unchecked((int)(0xD2B48C)));
			Define(Ident.teal, unchecked((int)(0x008080)));
			Define(Ident.thistle, unchecked((int)(0xD8BFD8)));
			Define(Ident.tomato, unchecked((int)(0xFF6347)));
			Define(Ident.turquoise, unchecked((int)(0x40E0D0)));
			Define(Ident.violet, unchecked((int)(0xEE82EE)));
			Define(Ident.wheat, unchecked((int)(0xF5DEB3)));
			Define(Ident.white, unchecked((int)(0xFFFFFF)));
			Define(Ident.whitesmoke, unchecked((int)(0xF5F5F5)));
			Define(Ident.yellow, unchecked((int)(0xFFFF00)));
			Define(Ident.yellowgreen, unchecked((int)(0x9ACD32)));
			/*
			* System colours.
			*/
			Define(Ident.ActiveBorder, unchecked((int)(0xEFEFEF)));
			Define(Ident.ActiveCaption, unchecked((int)(0x000000)));
			Define(Ident.AppWorkspace, unchecked((int)(0xFFFFFF)));
			Define(Ident.Background, unchecked((int)(0x000000)));
			Define(Ident.LinkText, unchecked((int)(0x0000EE)));
			Define(Ident.VisitedText, unchecked((int)(0x551A8B)));
			Define(Ident.ActiveText, unchecked((int)(0xEE0000)));
			Define(Ident.Highlight, unchecked((int)(0x3390FF)));
			Define(Ident.HighlightText, unchecked((int)(0xFFFFFF)));
			Define(Ident.ButtonHighlight, unchecked((int)(0xFFFFFF)));
			Define(Ident.ButtonText, unchecked((int)(0x000000)));
			Define(Ident.GrayText, unchecked((int)(0x808080)));
			Define(Ident.CaptionText, unchecked((int)(0x000000)));
			Define(Ident.Window, unchecked((int)(0xFFFFFF)));
			Define(Ident.ButtonFace, unchecked((int)(0xEFEFEF)));
			Define(Ident.ButtonShadow, unchecked((int)(0x9E9E9E)));
			Define(Ident.InactiveCaption, unchecked((int)(0xFFFFFF)));
			Define(Ident.InfoBackground, unchecked((int)(0xFFFFE1)));
			Define(Ident.InfoText, unchecked((int)(0x000000)));
			Define(Ident.Menu, unchecked((int)(0xF0F0F0)));
			Define(Ident.MenuText, unchecked((int)(0x000000)));
			Define(Ident.Scrollbar, unchecked((int)(0xC8C8C8)));
			Define(Ident.WindowText, unchecked((int)(0x000000)));
		}

		/// <summary>A colour keyword's argb, or null.</summary>
		public static int? ByName(string name)
		{
			// The query is lower-cased with an English locale before lookup, so keyword case in
			// the stylesheet does not matter. An unknown name gives null.
			return namedColors.Get(JString.ToLowerCase(name, Locale.ENGLISH));
		}

		/// <param name="s">3, 4, 6 or 8 hex digits.</param>
		/// <returns>The argb value, or null on a malformed value.</returns>
		public static int? Hex(string s)
		{
			// A leading PLUS_SIGN prefix is dropped before the digits are counted, so the length
			// checks below see only the digits.
			string h = JString.StartsWith(s, PropertyNames.PLUS_SIGN) ? JString.Substring(s, 1) : s;
			int len = JString.Length(h);
			try
			{
				// Short form: each digit is widened to a full byte by multiplying by 17. For
				// example, "abc" gives r = 10*17 = 170, g = 11*17 = 187, b = 12*17 = 204, with
				// alpha 255.
				if (len == 3 || len == 4)
				{
					int r = JInteger.ParseInt(JString.Substring(h, 0, 1), 16) * 17;
					int g = JInteger.ParseInt(JString.Substring(h, 1, 2), 16) * 17;
					int b = JInteger.ParseInt(JString.Substring(h, 2, 3), 16) * 17;
					// A fourth digit supplies alpha in the same widened way. Without it the colour
					// is fully opaque.
					int a = len == 4 ? JInteger.ParseInt(JString.Substring(h, 3, 4), 16) * 17 : 255;
					return ((a << 24) | (r << 16) | (g << 8) | b);
				}

				// Long form: each pair of digits is one channel byte taken as is, and an optional
				// fourth pair gives alpha.
				if (len == 6 || len == 8)
				{
					int r = JInteger.ParseInt(JString.Substring(h, 0, 2), 16);
					int g = JInteger.ParseInt(JString.Substring(h, 2, 4), 16);
					int b = JInteger.ParseInt(JString.Substring(h, 4, 6), 16);
					// The packing matches the short form: alpha is shifted into the top byte, so a
					// fully opaque result is a negative int.
					int a = len == 8 ? JInteger.ParseInt(JString.Substring(h, 6, 8), 16) : 255;
					return ((a << 24) | (r << 16) | (g << 8) | b);
				}
			}
			catch (NumberFormatException)
			{
				// A character that is not a hex digit makes ParseInt throw, and that is reported
				// as null rather than passed to the caller.
				return null;
			}

			// Any length other than 3, 4, 6 or 8, including empty, falls through to null.
			return null;
		}

		/// <summary>Packs the argb channels (0..255) into an int.</summary>
		public static int Pack(int a, int r, int g, int b)
		{
			// Every channel is clamped before shifting, so callers may pass rounded floats that
			// slightly exceed 0..255.
			return (Clamp(a) << 24) | (Clamp(r) << 16) | (Clamp(g) << 8) | Clamp(b);
		}

		private static int Clamp(int channel)
		{
			// Values below 0 become 0 and values above 255 become 255, so each channel fits in its
			// own eight bits.
			return channel < 0 ? 0 : (channel > 255 ? 255 : channel);
		}

		/// <summary>Converts an HSL colour to argb.</summary>
		/// <param name="h">Hue degrees 0..360.</param>
		/// <param name="s">Saturation 0..1.</param>
		/// <param name="l">Lightness 0..1.</param>
		/// <param name="alpha">Alpha 0..1.</param>
		public static int Hsl(float h, float s, float l, float alpha)
		{
			// Wraps any hue into [0, 360), including negative ones. For example, -30 becomes (-30
			// + 360) % 360 = 330.
			h = (h % 360f + 360f) % 360f;
			// c is the chroma, x the second-largest channel before offset, and m the amount added
			// to all channels to reach the requested lightness.
			float c = (1f - JMath.Abs(2f * l - 1f)) * s;
			float x = c * (1f - JMath.Abs(h / 60f % 2f - 1f));
			float m = l - c / 2f;
			float r;
			float g;
			float b;
			// Picks which of r, g, b gets c and which gets x by the 60-degree sector of the hue.
			// For example, h = 120, s = 1, l = 0.5 gives c = 1, x = 0, m = 0, and the 120..180
			// branch yields (0, 1, 0), which is pure green.
			if (h < 60f)
			{
				(r, g, b) = (c, x, 0f);
			}
			else if (h < 120f)
			{
				(r, g, b) = (x, c, 0f);
			}
			else if (h < 180f)
			{
				(r, g, b) = (0f, c, x);
			}
			else if (h < 240f)
			{
				(r, g, b) = (0f, x, c);
			}
			else if (h < 300f)
			{
				(r, g, b) = (x, 0f, c);
			}
			else
			{
				(r, g, b) = (c, 0f, x);
			}

			// The channels are scaled to 0..255 and rounded, and alpha is scaled from 0..1 the
			// same way. Pack clamps any result outside the byte range.
			return Pack(JMath.Round(alpha * 255f), JMath.Round((r + m) * 255f), JMath.Round((g + m) * 255f), JMath.Round((b
				 + m) * 255f));
		}

		/// <summary>Linear mix of two colours (t in [0,1]); t=0 gives a, 1 gives b.</summary>
		public static int Mix(int a, int b, float t)
		{
			// The unsigned shift keeps alpha correct for negative packed colours. The other
			// channels are masked after shifting, so a sign-extending shift is fine for them.
			int aa = (a >>> 24) & unchecked(0xFF);
			int ar = (a >> 16) & unchecked(0xFF);
			int ag = (a >> 8) & unchecked(0xFF);
			int ab = a & unchecked(0xFF);
			int ba = (b >>> 24) & unchecked(0xFF);
			int br = (b >> 16) & unchecked(0xFF);
			int bg = (b >> 8) & unchecked(0xFF);
			int bb = b & unchecked(0xFF);
			// Each channel is interpolated on its own. For example, channels 0 and 255 at t = 0.5
			// give 127.5 before rounding. A t outside [0,1] extrapolates, and Pack then clamps the
			// result.
			return Pack(JMath.Round(aa + (ba - aa) * t), JMath.Round(ar + (br - ar) * t), JMath.Round(ag + (bg - ag) * t), JMath.Round(ab + (bb - ab) * t));
		}
	}
}
