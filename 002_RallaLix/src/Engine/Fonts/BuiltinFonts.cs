using RallaLix.Java.Lang;
using RallaLix.Awt;
using RallaLix.Java.Io;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Fonts
{
	/// <summary>Maintains the list of fonts built-in with PD4ML.</summary>
	/// <remarks>
	/// Maintains the list of fonts built-in with PD4ML.
	/// <br/>
	/// Decodes the font name into the BuiltinFonts face and style.
	/// The class doesn't provide direct access to the fonts.
	/// Decoded face and style are intended for mapping the default
	/// fonts in java.awt.Toolkit.getDefaultToolkit().getDesktopProperties().
	/// <br/>
	/// In particular getDesktopProperties().get("awt.font.desktophints") can
	/// be used to turn on or off anti-aliasing in the default fonts.
	/// </remarks>
	public sealed class BuiltinFonts
	{
		/// <summary>
		/// Holds only static members, so instances are never created.
		/// </summary>
		private BuiltinFonts()
		{
		}

		/// <summary>Directory in which BuiltinFonts reside in the classpath</summary>
		public const string RESOURCE_DIR = "/com/pd4ml/fonts/builtin/";

		/// <summary>Normalized face names</summary>
		private static readonly string[] FACE = new string[] { "sans-serif", "serif", "monospaced" };

		/// <summary>Normalized font postscript name beginning</summary>
		private static readonly string[] FACE_POSTSCRIPT_FONT_STARTS = new string[] { "hel"
			, "tim", "cou" };

		/// <summary>User readable face names</summary>
		private static readonly string[] FACE_DISPLAY = new string[] { "Sans-Serif", "Serif"
			, "Monospaced" };

		/// <summary>Styles, in the order corresponding to the ones from java.awt.Font</summary>
		private static readonly string[] STYLE = new string[] { "", "bold", "italic", "bolditalic" };

		/// <summary>Line metrics were obtained from the metrics fonts, as follows (all values already normalized):
		/// 	 <ul>
		/// 	 <li>ascent = The distance from the top of a normal line to the baseline.</li>
		/// 	 <li>descent = The distance from the top of a normal line to the descent line.</li>
		/// 	 <li>leading = The distance from the bottom of a normal line to the top of the following normal line.</li>
		/// 	 </ul>
		/// 	</summary>
		private static readonly float[][] LINE_METRICS = new float[][] { new float[] { 0.905f
			, 0.212f, 0.033f }, new float[] { 0.891f, 0.216f, 0.042f }, new float[] { 0.833f
			, 0.300f, 0 } };

		/// <summary>
		/// Keyed by resource path. A null value records a load that failed, so that load is not
		/// tried again. Guarded by the lock on typeof(BuiltinFonts).
		/// </summary>
		private static readonly Map<string, Font> CACHE = new HashMap<string, Font
			>();

		/// <summary>
		/// Maps a loaded font's name to its face index so LineMetrics can recognise fonts created
		/// by Font. Guarded by the same lock as CACHE.
		/// </summary>
		private static readonly Map<string, int?> POSTSCRIPT_FACE = new HashMap
			<string, int?>();

		/// <param name="face">should be normalized wrt. Locale.ROOT, typically with String.toLowerCase.
		/// 	</param>
		public static int FaceIndex(string face)
		{
			if (face == null)
			{
				return -1;
			}
			// Trimmed and lowercased with the root locale, so " Serif" matches "serif" whatever
			// the current culture.
			face = JString.Trim(JString.ToLowerCase(face, Locale.ROOT));
			// normalize
			for (int i = 0; i < FACE.Length; i++)
			{
				if (JString.Equals(FACE[i], face))
				{
					return i;
				}
			}
			return -1;
		}

		public static string DisplayFamily(string face)
		{
			int index = FaceIndex(face);
			return index < 0 ? null : FACE_DISPLAY[index];
		}

		public static string Resource(string face, int style)
		{
			int index = FaceIndex(face);
			// Only the low two bits of style select the suffix, so style 5 means bold. For
			// example, face "Serif" with style 3 gives
			// "/com/pd4ml/fonts/builtin/tim.bolditalic.ttf". Unknown faces give null.
			return index < 0 ? null : RESOURCE_DIR + FACE_POSTSCRIPT_FONT_STARTS[index] + "." + STYLE[unchecked((int
				)(0x3)) & style] + ".ttf";
		}

		/// <param name="face">should be normalized wrt. Locale.ROOT, typically with String.toLowerCase.
		/// 	</param>
		public static Font Font(string face, int style)
		{
			// A single class-wide lock serializes loading and guards both maps. LineMetrics takes
			// the same lock for its lookup.
			lock (typeof(BuiltinFonts)) 
			{
				string resource = Resource(face, style);
				if (resource == null)
				{
					return null;
				}
				Font font = CACHE.Get(resource);
				// A null value plus a present key means an earlier load failed. Only a missing key
				// triggers a load.
				if (font == null && !CACHE.ContainsKey(resource))
				{
					try
					{
						using (InputStream @in = JClass.GetResourceAsStream(typeof(BuiltinFonts), resource
							))
						{
							if (@in != null)
							{
								font = RallaLix.Awt.Font.CreateFont(RallaLix.Awt.Font.TRUETYPE_FONT, @in);
								// Registered under the font's own name, so LineMetrics finds the
								// right metrics even if the name does not start with the expected
								// prefix.
								POSTSCRIPT_FACE.Put(font.GetFontName(Locale.ROOT), FaceIndex(face));
							}
						}
					}
					catch (System.IO.IOException)
					{
						font = null;
					}
					catch (FontFormatException)
					{
						font = null;
					}
					// Stored even when null, so a missing or broken resource is looked up only
					// once.
					CACHE.Put(resource, font);
				}
				return font;
			}
		}

		/// <param name="font">java Font instance</param>
		/// <returns>float[] { ascent, descent, leading }</returns>
		public static float[] LineMetrics(Font font)
		{
			if (font == null)
			{
				return null;
			}
			int? index;
			lock (typeof(BuiltinFonts)) 
			{
				index = POSTSCRIPT_FACE.Get(font.GetFontName(Locale.ROOT));
			}
			// Fonts not loaded through Font fall back to a case-insensitive match on the start of
			// their name.
			if (index == null)
			{
				string face = JString.ToLowerCase(font.GetFontName(Locale.ROOT), Locale.ROOT);
				for (int i = 0; i < FACE_POSTSCRIPT_FONT_STARTS.Length; i++)
				{
					if (JString.StartsWith(face, FACE_POSTSCRIPT_FONT_STARTS[i]))
					{
						index = i;
						break;
					}
				}
			}
			// Returns the shared static array itself, so callers must not modify it. It returns
			// null when the font matches no known face.
			return index == null ? null : LINE_METRICS[index.Value];
		}
	}
}
