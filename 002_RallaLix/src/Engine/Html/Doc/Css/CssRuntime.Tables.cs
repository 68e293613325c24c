/*
 * Builds the class's static lookup tables once, in the type initializer, and adds two small
 * helpers. The initializer fills a color map from name constants to integers and copies its keys
 * into nameTable, maps font size steps 1 to 7 and size keywords or rem strings to Length values,
 * and collects a set of property name constants. FormatNumber turns a count into short text scaled
 * by powers of 1024, and Errors hands back the parser's error iterator. The language runs the
 * initializer before any static member is first used, so other code always sees the tables filled.
 */
#nullable disable

using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Doc.Css
{
	public sealed partial class CssRuntime : CssConstants
	{
		/// <summary>
		/// The order of steps matters: every map is created before the fill blocks below write to
		/// it, and nameTable is sized only after the last color, TRANSPARENT, has been put.
		/// </summary>
		static CssRuntime()
		{
			COLOR_MAP = new HashMap<string, int?>();
			FONT_SIZE_STEPS = new HashMap<int?, Length>();
			FONT_SIZE_NAMES = new HashMap<string, Length>();
			// Because this is a set, a constant listed twice, or two constants with the same text,
			// becomes a single entry.
			URL_FUNCTIONS = new HashSet<string>(Arrays.AsList(BACKGROUND_COLOR,
				BACKGROUND_IMAGE, BACKGROUND_POSITION, BACKGROUND_REPEAT, BORDER_COLLAPSE,
				BORDER_SPACING, BORDER_BOTTOM_COLOR, BORDER_BOTTOM_STYLE, BORDER_BOTTOM_WIDTH,
				BORDER_LEFT_COLOR, BORDER_LEFT_STYLE, BORDER_LEFT_WIDTH, BORDER_RIGHT_COLOR,
				BORDER_RIGHT_STYLE, BORDER_RIGHT_WIDTH, BORDER_TOP_COLOR, BORDER_TOP_STYLE,
				BORDER_TOP_WIDTH, CAPTION_SIDE, COLOR, DISPLAY, FONT_FAMILY, FONT_SIZE,
				FONT_STRETCH, FONT_STYLE, FONT_VARIANT, FONT_WEIGHT, LETTER_SPACING, LIST_STYLE_IMAGE,
				LIST_STYLE_POSITION, LIST_STYLE_TYPE, OVERFLOW_WRAP, OVERFLOW_X, OVERFLOW_Y, HYPHENS,
				TAB_SIZE, TEXT_ALIGN, TEXT_ALIGN_LAST, TEXT_DECORATION_COLOR, TEXT_DECORATION_LINE,
				TEXT_DECORATION_STYLE, TEXT_INDENT, TEXT_TRANSFORM, VERTICAL_ALIGN, WHITE_SPACE,
				WORD_SPACING));
			// A static constructor can only assign static members, so this one CSSLength value is
			// shared by every CssRuntime instance.
			INITIAL_BACKGROUND_COLOR = new CSSLength(3, CSS_PX);

			if (COLOR_MAP.IsEmpty())
			{
				// Spelling variants share one value, for example gray and grey both map to 8421504
				// and aqua and cyan both to 65535, so looking up a name from its value can match
				// more than one key.
				COLOR_MAP.Put(CSS_ALICE_BLUE, 15792383);
				COLOR_MAP.Put(CSS_ANTIQUE_WHITE, 16444375);
				COLOR_MAP.Put(CSS_AQUA, 65535);
				COLOR_MAP.Put(CSS_AQUAMARINE, 8388564);
				COLOR_MAP.Put(CSS_AZURE, 15794175);
				COLOR_MAP.Put(CSS_BEIGE, 16119260);
				COLOR_MAP.Put(CSS_BISQUE, 16770244);
				COLOR_MAP.Put(CSS_BLACK, 0);
				COLOR_MAP.Put(CSS_BLANCHED_ALMOND, 16772045);
				COLOR_MAP.Put(CSS_BLUE, 255);
				COLOR_MAP.Put(CSS_BLUEVIOLET, 9055202);
				COLOR_MAP.Put(CSS_BROWN, 10824234);
				COLOR_MAP.Put(CSS_BURLYWOOD, 14596231);
				COLOR_MAP.Put(CSS_CADETBLUE, 6266528);
				COLOR_MAP.Put(CSS_CHARTREUSE, 8388352);
				COLOR_MAP.Put(CSS_CHOCOLATE, 13789470);
				COLOR_MAP.Put(CSS_CORAL, 16744272);
				COLOR_MAP.Put(CSS_CORNFLOWER_BLUE, 6591981);
				COLOR_MAP.Put(CSS_CORNSILK, 16775388);
				COLOR_MAP.Put(CSS_CRIMSON, 14423100);
				COLOR_MAP.Put(CSS_CYAN, 65535);
				COLOR_MAP.Put(CSS_DARK_BLUE, 139);
				COLOR_MAP.Put(CSS_DARK_CYAN, 35723);
				COLOR_MAP.Put(CSS_DARK_GOLDENROD, 12092939);
				COLOR_MAP.Put(CSS_DARK_GRAY, 11119017);
				COLOR_MAP.Put(CSS_DARK_GREY, 11119017);
				COLOR_MAP.Put(CSS_DARK_GREEN, 25600);
				COLOR_MAP.Put(CSS_DARK_KHAKI, 12433259);
				COLOR_MAP.Put(CSS_DARK_MAGENTA, 9109643);
				COLOR_MAP.Put(CSS_DARK_OLIVE_GREEN, 5597999);
				COLOR_MAP.Put(CSS_DARK_ORANGE, 16747520);
				COLOR_MAP.Put(CSS_DARK_ORCHID, 10040012);
				COLOR_MAP.Put(CSS_DARK_RED, 9109504);
				COLOR_MAP.Put(CSS_DARK_SALMON, 15308410);
				COLOR_MAP.Put(CSS_DARK_SEAGREEN, 9419919);
				COLOR_MAP.Put(CSS_DARK_SLATE_BLUE, 4734347);
				COLOR_MAP.Put(CSS_DARK_SLATE_GRAY, 3100495);
				COLOR_MAP.Put(CSS_DARK_SLATE_GREY, 3100495);
				COLOR_MAP.Put(CSS_DARK_TURQUOISE, 52945);
				COLOR_MAP.Put(CSS_DARK_VIOLET, 9699539);
				COLOR_MAP.Put(CSS_DEEP_PINK, 16716947);
				COLOR_MAP.Put(CSS_DEEP_SKY_BLUE, 49151);
				COLOR_MAP.Put(CSS_DIM_GRAY, 6908265);
				COLOR_MAP.Put(CSS_DIM_GREY, 6908265);
				COLOR_MAP.Put(CSS_DODGER_BLUE, 2003199);
				COLOR_MAP.Put(CSS_FIREBRICK, 11674146);
				COLOR_MAP.Put(CSS_FLORAL_WHITE, 16775920);
				COLOR_MAP.Put(CSS_FOREST_GREEN, 2263842);
				COLOR_MAP.Put(CSS_FUCHSIA, 16711935);
				COLOR_MAP.Put(CSS_GAINSBORO, 14474460);
				COLOR_MAP.Put(CSS_GHOST_WHITE, 16316671);
				COLOR_MAP.Put(CSS_GOLD, 16766720);
				COLOR_MAP.Put(CSS_GOLDENROD, 14329120);
				COLOR_MAP.Put(CSS_GRAY, 8421504);
				COLOR_MAP.Put(CSS_GREY, 8421504);
				COLOR_MAP.Put(CSS_GREEN, 32768);
				COLOR_MAP.Put(CSS_GREEN_YELLOW, 11403055);
				COLOR_MAP.Put(CSS_HONEYDEW, 15794160);
				COLOR_MAP.Put(CSS_HOT_PINK, 16738740);
				COLOR_MAP.Put(CSS_INDIAN_RED, 13458524);
				COLOR_MAP.Put(CSS_INDIGO, 4915330);
				COLOR_MAP.Put(CSS_IVORY, 16777200);
				COLOR_MAP.Put(CSS_KHAKI, 15787660);
				COLOR_MAP.Put(CSS_LAVENDER, 15132410);
				COLOR_MAP.Put(CSS_LAVENDER_BLUSH, 16773365);
				COLOR_MAP.Put(CSS_LAWN_GREEN, 8190976);
				COLOR_MAP.Put(CSS_LEMON_CHIFFON, 16775885);
				COLOR_MAP.Put(CSS_LIGHT_BLUE, 11393254);
				COLOR_MAP.Put(CSS_LIGHT_CORAL, 15761536);
				COLOR_MAP.Put(CSS_LIGHT_CYAN, 14745599);
				COLOR_MAP.Put(CSS_LIGHT_GOLDENROD_YELLOW, 16448210);
				COLOR_MAP.Put(CSS_LIGHT_GRAY, 13882323);
				COLOR_MAP.Put(CSS_LIGHT_GREY, 13882323);
				COLOR_MAP.Put(CSS_LIGHT_GREEN, 9498256);
				COLOR_MAP.Put(CSS_LIGHT_PINK, 16758465);
				COLOR_MAP.Put(CSS_LIGHT_SALMON, 16752762);
				COLOR_MAP.Put(CSS_LIGHT_SEAGREEN, 2142890);
				COLOR_MAP.Put(CSS_LIGHT_SKY_BLUE, 8900346);
				COLOR_MAP.Put(CSS_LIGHTSLATE_GRAY, 7833753);
				COLOR_MAP.Put(CSS_LIGHTSLATE_GREY, 7833753);
				COLOR_MAP.Put(CSS_LIGHT_STEEL_BLUE, 11584734);
				COLOR_MAP.Put(CSS_LIGHT_YELLOW, 16777184);
				COLOR_MAP.Put(CSS_LIME, 65280);
				COLOR_MAP.Put(CSS_LIME_GREEN, 3329330);
				COLOR_MAP.Put(CSS_LINEN, 16445670);
				COLOR_MAP.Put(CSS_MAGENTA, 16711935);
				COLOR_MAP.Put(CSS_MAROON, 8388608);
				COLOR_MAP.Put(CSS_MEDIUM_AQUAMARINE, 6737322);
				COLOR_MAP.Put(CSS_MEDIUM_BLUE, 205);
				COLOR_MAP.Put(CSS_MEDIUM_ORCHID, 12211667);
				COLOR_MAP.Put(CSS_MEDIUM_PURPLE, 9662680);
				COLOR_MAP.Put(CSS_MEDIUM_SEAGREEN, 3978097);
				COLOR_MAP.Put(CSS_MEDIUM_SLATE_BLUE, 8087790);
				COLOR_MAP.Put(CSS_MEDIUM_SPRING_GREEN, 64154);
				COLOR_MAP.Put(CSS_MEDIUM_TURQUOISE, 4772300);
				COLOR_MAP.Put(CSS_MEDIUM_VIOLET_RED, 13047173);
				COLOR_MAP.Put(CSS_MIDNIGHT_BLUE, 1644912);
				COLOR_MAP.Put(CSS_MINT_CREAM, 16121850);
				COLOR_MAP.Put(CSS_MISTY_ROSE, 16770273);
				COLOR_MAP.Put(CSS_MOCCASIN, 16770229);
				COLOR_MAP.Put(CSS_NAVAJO_WHITE, 16768685);
				COLOR_MAP.Put(CSS_NAVY, 128);
				COLOR_MAP.Put(CSS_OLD_LACE, 16643558);
				COLOR_MAP.Put(CSS_OLIVE, 8421376);
				COLOR_MAP.Put(CSS_OLIVE_DRAB, 7048739);
				COLOR_MAP.Put(CSS_ORANGE, 16753920);
				COLOR_MAP.Put(CSS_ORANGE_RED, 16729344);
				COLOR_MAP.Put(CSS_ORCHID, 14315734);
				COLOR_MAP.Put(CSS_PALE_GOLDENROD, 15657130);
				COLOR_MAP.Put(CSS_PALE_GREEN, 10025880);
				COLOR_MAP.Put(CSS_PALE_TURQUOISE, 11529966);
				COLOR_MAP.Put(CSS_PALE_VIOLET_RED, 14184595);
				COLOR_MAP.Put(CSS_PAPAYA_WHIP, 16773077);
				COLOR_MAP.Put(CSS_PEACHPUFF, 16767673);
				COLOR_MAP.Put(CSS_PERU, 13468991);
				COLOR_MAP.Put(CSS_PINK, 16761035);
				COLOR_MAP.Put(CSS_PLUM, 14524637);
				COLOR_MAP.Put(CSS_POWDER_BLUE, 11591910);
				COLOR_MAP.Put(CSS_PURPLE, 8388736);
				COLOR_MAP.Put(CSS_RED, 16711680);
				COLOR_MAP.Put(CSS_ROSY_BROWN, 12357519);
				COLOR_MAP.Put(CSS_ROYAL_BLUE, 4286945);
				COLOR_MAP.Put(CSS_SADDLE_BROWN, 9127187);
				COLOR_MAP.Put(CSS_SALMON, 16416882);
				COLOR_MAP.Put(CSS_SANDY_BROWN, 16032864);
				COLOR_MAP.Put(CSS_SEAGREEN, 3050327);
				COLOR_MAP.Put(CSS_SEASHELL, 16774638);
				COLOR_MAP.Put(CSS_SIENNA, 10506797);
				COLOR_MAP.Put(CSS_SILVER, 12632256);
				COLOR_MAP.Put(CSS_SKY_BLUE, 8900331);
				COLOR_MAP.Put(CSS_SLATE_BLUE, 6970061);
				COLOR_MAP.Put(CSS_SLATE_GRAY, 7372944);
				COLOR_MAP.Put(CSS_SLATE_GREY, 7372944);
				COLOR_MAP.Put(CSS_SNOW, 16775930);
				COLOR_MAP.Put(CSS_SPRING_GREEN, 65407);
				COLOR_MAP.Put(CSS_STEEL_BLUE, 4620980);
				COLOR_MAP.Put(CSS_TAN, 13808780);
				COLOR_MAP.Put(CSS_TEAL, 32896);
				COLOR_MAP.Put(CSS_THISTLE, 14204888);
				COLOR_MAP.Put(CSS_TOMATO, 16737095);
				COLOR_MAP.Put(CSS_TURQUOISE, 4251856);
				COLOR_MAP.Put(CSS_VIOLET, 15631086);
				COLOR_MAP.Put(CSS_WHEAT, 16113331);
				COLOR_MAP.Put(CSS_WHITE, 16777215);
				COLOR_MAP.Put(CSS_WHITE_SMOKE, 16119285);
				COLOR_MAP.Put(CSS_YELLOW, 16776960);
				COLOR_MAP.Put(CSS_YELLOW_GREEN, 10145074);
				// TRANSPARENT is stored with a null value rather than an integer, so code reading
				// this map must allow for a null int?.
				COLOR_MAP.Put(TRANSPARENT, null);
				// The array is sized from the map after every put, so its length equals the number
				// of distinct keys and the loop below fills each slot exactly once.
				nameTable = new string[COLOR_MAP.Size()];
				// Names are copied in the key set's iteration order, which is not necessarily the
				// order of the Put calls above.
				Iterator<string> iter = COLOR_MAP.KeySet().Iterator();
				int x = 0;
				while (iter.HasNext())
				{
					string key = iter.Next();
					nameTable[x++] = key;
				}
			}

			if (FONT_SIZE_STEPS.IsEmpty())
			{
				// Steps 1 to 7 map to fixed sizes that grow with the step, from 10 at step 1 to 48
				// at step 7.
				FONT_SIZE_STEPS.Put(1, Length.Instance(Length.Type.Fixed, 10));
				FONT_SIZE_STEPS.Put(2, Length.Instance(Length.Type.Fixed, 13));
				FONT_SIZE_STEPS.Put(3, Length.Instance(Length.Type.Fixed, 16));
				FONT_SIZE_STEPS.Put(4, Length.Instance(Length.Type.Fixed, 18));
				FONT_SIZE_STEPS.Put(5, Length.Instance(Length.Type.Fixed, 24));
				FONT_SIZE_STEPS.Put(6, Length.Instance(Length.Type.Fixed, 32));
				FONT_SIZE_STEPS.Put(7, Length.Instance(Length.Type.Fixed, 48));
			}

			if (FONT_SIZE_NAMES.IsEmpty())
			{
				// The seven absolute keywords reuse the step sizes in the same order, so step 3
				// and SMALL both give 16, and step 7 and XX_LARGE both give 48.
				FONT_SIZE_NAMES.Put(XX_SMALL, Length.Instance(Length.Type.Fixed, 10));
				FONT_SIZE_NAMES.Put(X_SMALL, Length.Instance(Length.Type.Fixed, 13));
				FONT_SIZE_NAMES.Put(SMALL, Length.Instance(Length.Type.Fixed, 16));
				FONT_SIZE_NAMES.Put(MEDIUM, Length.Instance(Length.Type.Fixed, 18));
				FONT_SIZE_NAMES.Put(LARGE, Length.Instance(Length.Type.Fixed, 24));
				FONT_SIZE_NAMES.Put(X_LARGE, Length.Instance(Length.Type.Fixed, 32));
				FONT_SIZE_NAMES.Put(XX_LARGE, Length.Instance(Length.Type.Fixed, 48));
				// LARGER and SMALLER are relative factors rather than fixed sizes: 1.17 and 0.83
				// of a base size the caller supplies.
				FONT_SIZE_NAMES.Put(LARGER, Length.Instance(Length.Type.Relative, 1.17d));
				FONT_SIZE_NAMES.Put(SMALLER, Length.Instance(Length.Type.Relative, 0.83d));
				// These keys are matched as exact strings, so "1.5rem" finds factor 1.5 but text
				// such as "1.50rem" does not match.
				FONT_SIZE_NAMES.Put("0.65rem", Length.Instance(Length.Type.Relative, 0.65d));
				FONT_SIZE_NAMES.Put("0.83rem", Length.Instance(Length.Type.Relative, 0.83d));
				FONT_SIZE_NAMES.Put("1.17rem", Length.Instance(Length.Type.Relative, 1.17d));
				FONT_SIZE_NAMES.Put("1.5rem", Length.Instance(Length.Type.Relative, 1.5d));
				FONT_SIZE_NAMES.Put("2rem", Length.Instance(Length.Type.Relative, 2d));
				FONT_SIZE_NAMES.Put("3rem", Length.Instance(Length.Type.Relative, 3d));
			}
		}

		/// <summary>
		/// The unit is picked by strict comparisons against 1024, 1024² and 1024³, so exactly 1024
		/// still falls to the px branch and gives "1024px". Above a threshold, the whole part is
		/// the quotient, and two decimal digits come from the remainder.
		/// </summary>
		public static string FormatNumber(long number)
		{
			long K = 1024;
			long M = 1024 * K;
			long B = 1024 * M;
			string unit;
			long count;
			string fraction;

			// Terminology: K = Kilo (equivalent to thousand), M = Mega (million), B = Giga (billion).
			if (number > B)
			{
				count = number / B;
				// B / 100 is 10737418 in integer math, so the remainder becomes a value in
				// hundredths of B, padded to two digits.
				fraction = JLong.ToString(number % B / (B / 100)).PadLeft(2, '0');
				unit = CssConstants.BILLIONS;
			}
			else if (number > M)
			{
				count = number / M;
				// M / 10000 is 104 after integer division, giving up to four digits that are cut
				// to two below. For 1572864, the remainder 524288 / 104 is 5041, which becomes
				// "50" and then ".5", so the result is "1.5" plus MILLIONS.
				fraction = JLong.ToString(number % M / (M / 10000)).PadLeft(4, '0');
				unit = CssConstants.MILLIONS;
			}
			else if (number > K)
			{
				count = number / K;
				// K / 100 is 10, so 1536 gives count 1 and remainder 512 / 10 = 51, and the result
				// is "1.51" plus THOUSANDS.
				fraction = JLong.ToString(number % K / (K / 100)).PadLeft(2, '0');
				unit = CssConstants.THOUSANDS;
			}
			else
			{
				// This branch takes every value up to and including 1024, so 0 gives "0px" and a
				// negative number such as -5 gives "-5px".
				if (number == 1L)
				{
					return CSS_PIXEL;
				}

				return JLong.ToString(number) + "px";
			}

			// Only the millions branch pads to four digits; cutting to the first two keeps every
			// unit at two decimals at most.
			if (JString.Length(fraction) > 2)
			{
				fraction = JString.Substring(fraction, 0, 2);
			}

			// An even multiple such as 2048 gives "00", so no dot is written and the result is "2"
			// plus the unit.
			if (JString.Equals("00", fraction))
			{
				fraction = CssConstants.EMPTY;
			}
			else if (JString.EndsWith(fraction, "0"))
			{
				// A trailing zero is dropped, so "50" becomes ".5".
				fraction = CssConstants.DOT + JString.Substring(fraction, 0, 1);
			}
			else
			{
				// A leading zero is kept, so "05" becomes ".05" and keeps its place value.
				fraction = CssConstants.DOT + fraction;
			}

			// The unit text follows directly with no space, so callers get output such as "2" plus
			// the unit when the fraction was cleared.
			return JLong.ToString(count) + fraction + unit;
		}

		/// <summary>
		/// Passes on the parser's error iterator without copying it, so whatever parserScreen.Errors()
		/// returns reaches the caller directly.
		/// </summary>
		public Iterator<object> Errors()
		{
			return parserScreen.Errors();
		}
	}
}
