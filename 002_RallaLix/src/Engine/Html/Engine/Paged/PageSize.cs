using RallaLix.Java;
using RallaLix.Java.Util;
using baa;

using JFloat = RallaLix.Java.Lang.JFloat;
using JMath = RallaLix.Java.Lang.JMath;
using JNumber = RallaLix.Java.Lang.JNumber;
using JString = RallaLix.Java.Lang.JString;
using ArrayList = RallaLix.Java.Util.ArrayList<object>;

namespace RallaLix.Engine.Html.Engine.Paged
{
	/// <summary>A page size in CSS px units (96 CSS px = 1 inch) with per-side margins.</summary>
	///
	/// <remarks>
	/// A page size in CSS px units (96 CSS px = 1 inch) with per-side margins. The default
	/// margin is 48 px (0.5 inch) on every side.
	/// </remarks>
	public sealed class PageSize
	{
		/// <summary>
		/// CSS reference resolution: 96 px per inch. The mm, inch and point factories and Parse all
		/// scale against this value.
		/// </summary>
		public const float DPI = 96.0f;

		/// <summary>
		/// 210 mm / 25.4 * 96 ≈ 793.7 px wide and 297 mm ≈ 1122.5 px tall. Sizes built this way
		/// keep fractional px.
		/// </summary>
		public static readonly PageSize A4 = OfMillimetres(210, 297);

		/// <summary>
		/// 8.5 in * 96 = 816 px and 11 in = 1056 px. Both are exact.
		/// </summary>
		public static readonly PageSize LETTER = OfInches(8.5f, 11);

		public static readonly PageSize A5 = OfMillimetres(148, 210);

		public static readonly PageSize A3 = OfMillimetres(297, 420);

		///  <image href='https://en.wikipedia.org/wiki/File:ISO_12216_vs_ISO_269.svg'/> 
		public static readonly PageSize A10 = OfPoints(74, 105);

		public static readonly PageSize A9 = OfPoints(105, 148);

		public static readonly PageSize A8 = OfPoints(148, 210);

		public static readonly PageSize A7 = OfPoints(210, 297);

		public static readonly PageSize A6 = OfPoints(297, 421);

		public static readonly PageSize A2 = OfPoints(1190, 1684);

		public static readonly PageSize A1 = OfPoints(1684, 2384);

		public static readonly PageSize A0 = OfPoints(2384, 3370);

		///  <image href='http://upload.wikimedia.org/wikipedia/en/c/cf/ISO_216_B_Series_Scale.svg'/> 
		public static readonly PageSize ISOB5 = OfPoints(501, 709);

		public static readonly PageSize ISOB4 = OfPoints(709, 1002);

		public static readonly PageSize ISOB3 = OfPoints(1002, 1418);

		public static readonly PageSize ISOB2 = OfPoints(1418, 2004);

		public static readonly PageSize ISOB1 = OfPoints(2004, 2836);

		public static readonly PageSize ISOB0 = OfPoints(2836, 4008);

		public static readonly PageSize B5 = OfMillimetres(176, 250);

		public static readonly PageSize B4 = OfMillimetres(250, 353);

		public static readonly PageSize JIS_B5 = OfMillimetres(182, 257);

		public static readonly PageSize JIS_B4 = OfMillimetres(257, 364);

		public static readonly PageSize HALFLETTER = OfPoints(396, 612);

		public static readonly PageSize TABLOID = OfPoints(792, 1224);

		/// <summary>
		/// Same numbers as TABLOID with width and height swapped, so this size is landscape from
		/// the start.
		/// </summary>
		public static readonly PageSize LEDGER = OfPoints(1224, 792);

		public static readonly PageSize NOTE = OfPoints(540, 720);

		public static readonly PageSize LEGAL = OfPoints(612, 1008);

		public static readonly PageSize ARCHA = OfPoints(648, 864);

		public static readonly PageSize ARCHB = OfPoints(864, 1296);

		public static readonly PageSize ARCHC = OfPoints(1296, 1728);

		public static readonly PageSize ARCHD = OfPoints(1728, 2592);

		public static readonly PageSize ARCHE = OfPoints(2592, 3456);

		public static readonly PageSize ARCHE1 = OfPoints(2160, 3024);

		/// <summary>
		/// Keys are lower-case tokens, filled once by the static constructor below. Parse and
		/// IsNamedFormat look up the trimmed, lower-cased input here.
		/// </summary>
		private static readonly Java.Util.Map<string, PageSize> namedFormats;

		private readonly float pageWidth;

		private readonly float pageHeight;

		private readonly float marginTop;

		private readonly float marginRight;

		private readonly float marginBottom;

		private readonly float marginLeft;

		/// <summary>
		///     Content height that overrides the page-minus-margin default.
		/// </summary>
		///
		/// <remarks>
		///     Content height that overrides the page-minus-margin default.
		///     {@code NaN} means “use the default” (page height − top − bottom margins).
		/// </remarks>
		private readonly float contentHeight;

		/// <summary>
		///     {@code true} when the page was rotated by a CSS {@code @page}
		///     <i>{@code size: landscape|portrait}</i> directive.
		/// </summary>
		private readonly bool rotatedByDirective;

		/// <param name="height">CSS px.</param>
		public PageSize(float width, float height)
			: this(width, height, DefaultMargin(), DefaultMargin(), DefaultMargin(), DefaultMargin())
		{
		}

		/// <param name="height">CSS px.</param>
		public PageSize(float width, float height, float top, float right, float bottom, float
			 left)
			: this(width, height, top, right, bottom, left, float.NaN, false)
		{
		}

		/// <summary>
		/// All constructors end here. Width and height are clamped to at least 1 px, and negative
		/// margins are clamped to 0. A NaN contentHeight means no override.
		/// </summary>
		private PageSize(float width, float height, float top, float right, float bottom, float left, float contentHeight, bool
			 rotatedByDirective)
		{
			// The 1 px floor keeps later divisions and content sizes away from zero or negative
			// page extents.
			pageWidth = JMath.Max(1, width);
			pageHeight = JMath.Max(1, height);
			marginTop = JMath.Max(0, top);
			marginRight = JMath.Max(0, right);
			marginBottom = JMath.Max(0, bottom);
			marginLeft = JMath.Max(0, left);
			this.contentHeight = contentHeight;
			this.rotatedByDirective = rotatedByDirective;
		}

		/// <summary>
		/// 48 px is half an inch at 96 DPI. The value is already whole, so rounding leaves it
		/// unchanged.
		/// </summary>
		private static float DefaultMargin()
		{
			// margin
			return JMath.Round(48);
		}

		public static PageSize OfMillimetres(float widthMm, float heightMm)
		{
			return new PageSize(Mm(widthMm), Mm(heightMm));
		}

		public static PageSize OfInches(float widthIn, float heightIn)
		{
			return new PageSize(widthIn * DPI, heightIn * DPI);
		}

		/// <summary>
		/// Example: 612 pt * 4/3 = 816 px, the same width LETTER gets from 8.5 in.
		/// </summary>
		private static PageSize OfPoints(float widthPt, float heightPt)
		{
			// 4 / 3 px per pt
			float scale = 4.0f / 3.0f;
			return new PageSize(widthPt * scale, heightPt * scale);
		}

		public static float Mm(float millimetres)
		{
			// Example: 25.4 mm → 96 px. The factor DPI / 25.4 ≈ 3.7795 is the same constant Parse
			// uses for one of its suffixes.
			return millimetres / 25.4f * DPI;
		}

		/// <returns>
		///     {@code true} when <code>text</code> is a known predefined page-format token (case-
		///     and trim-insensitively).
		/// </returns>
		public static bool IsNamedFormat(string text)
		{
			// A null input returns false rather than throwing. Case folding uses the English
			// locale, so the result does not depend on the machine's culture.
			return text != null && namedFormats.ContainsKey(JString.ToLowerCase(JString.Trim(text), Locale
				.ENGLISH));
		}

		/// <summary>
		///     Resolves a predefined page-format token (case- and trim-insensitively) or a custom
		///     {@code widthxheight[px|mm|in]} specification into a page size in CSS px, or
		///     {@code null} when unrecognised.
		/// </summary>
		public static PageSize Parse(string text)
		{
			if (text == null)
			{
				return null;
			}
			string spec = JString.ToLowerCase(JString.Trim(text), Locale.ENGLISH);
			if (JString.Length(spec) == 0)
			{
				return null;
			}
			PageSize named = namedFormats.Get(spec);
			if (named != null)
			{
				return named;
			}
			// custom format "300x400"; unit suffix: px (default), mm, in.
			float scale = 1.0f;
			// 3.7795277 equals DPI / 25.4, the same factor Mm() applies. Each recognised suffix is
			// two characters long and is cut off before splitting on the separator.
			if (JString.EndsWith(spec, baa.bgq.BH()))
			{
				scale = 3.7795277f;
				spec = JString.Substring(spec, 0, JString.Length(spec) - 2);
			}
			else
			{
				if (JString.EndsWith(spec, baa.bgq.BK()))
				{
					scale = DPI;
					spec = JString.Substring(spec, 0, JString.Length(spec) - 2);
				}
				else
				{
					// This suffix keeps the scale at 1, so a bare "300x400" and a suffixed one
					// give the same size.
					if (JString.EndsWith(spec, baa.bgq.BF()))
					{
						spec = JString.Substring(spec, 0, JString.Length(spec) - 2);
					}
				}
			}
			// Only the first 'x' is used. The check rejects a missing 'x' (-1), a leading 'x' (0)
			// and a trailing 'x', so both sides are non-empty.
			int separator = JString.IndexOf(spec, 'x');
			if (separator <= 0 || separator >= JString.Length(spec) - 1)
			{
				return null;
			}
			try
			{
				// Whitespace around each number is allowed, e.g. "300 x 400".
				float width = JFloat.ParseFloat(JString.Trim(JString.Substring(spec, 0, separator))) * scale;
				float height = JFloat.ParseFloat(JString.Trim(JString.Substring(spec, separator + 1))) * scale;
				// Zero or negative dimensions give null instead of being clamped to 1 px by the
				// constructor.
				if (width <= 0 || height <= 0)
				{
					return null;
				}
				return new PageSize(width, height);
			}
			catch (Java.Lang.NumberFormatException)
			{
				return null;
			}
		}

		/// <summary>Page width in CSS px as set ( <see cref="Rotated()"/> only swaps width and height).</summary>
		public float GetWidth()
		{
			return pageWidth;
		}

		/// <summary>Page height in CSS px as set ( <see cref="Rotated()"/> only swaps width and height).</summary>
		public float GetHeight()
		{
			return pageHeight;
		}

		public float GetMarginTop()
		{
			return marginTop;
		}

		public float GetMarginRight()
		{
			return marginRight;
		}

		public float GetMarginBottom()
		{
			return marginBottom;
		}

		public float GetMarginLeft()
		{
			return marginLeft;
		}

		/// <returns>
		///     horizontal space between the margins; the ceiling every block gets laid out at.
		/// </returns>
		public float GetContentWidth()
		{
			return JMath.Max(1, pageWidth - marginLeft - marginRight);
		}

		/// <returns>
		///     {@code true} when the page is wider than it is tall.
		/// </returns>
		public bool IsLandscape()
		{
			return pageWidth > pageHeight;
		}

		/// <returns>
		///     {@code true} when the page was rotated by a CSS
		///     <i>{@code @page size: landscape|portrait}</i> directive.
		/// </returns>
		public bool IsRotatedByDirective()
		{
			return rotatedByDirective;
		}

		/// <returns>
		///     a copy of this size with the <see cref="IsRotatedByDirective()"/> flag set to the
		///     given value.
		/// </returns>
		public PageSize WithRotatedByDirective(bool rotatedByDirective)
		{
			return new PageSize(pageWidth, pageHeight, marginTop, marginRight, marginBottom, marginLeft, contentHeight, rotatedByDirective);
		}

		/// <returns>a copy of this size with width and height swapped (landscape orientation).</returns>
		public PageSize Rotated()
		{
			// Margins rotate together with the page: the new top is the old right, the new right
			// is the old bottom, and so on. The content-height override and the directive flag are
			// carried over unchanged.
			return new PageSize(pageHeight, pageWidth, marginRight, marginBottom, marginLeft, marginTop, contentHeight, rotatedByDirective);
		}

		/// <returns>a copy of this size with the given per-side margins in CSS px.</returns>
		public PageSize WithMargins(float top, float right, float bottom, float left)
		{
			// The content-height override keeps its vertical budget across a margin swap.
			float newContentHeight = contentHeight;
			// Only an explicit override is adjusted. Without one, GetContentHeight recomputes from
			// the new margins anyway.
			if (!JFloat.IsNaN(contentHeight))
			{
				// Example: override 900, top 48→72 and bottom 48→48 give a delta of 24, so the new
				// height is 876. The result never drops below 1.
				float verticalDelta = (top - marginTop) + (bottom - marginBottom);
				newContentHeight = JMath.Max(1, contentHeight - verticalDelta);
			}
			return new PageSize(pageWidth, pageHeight, top, right, bottom, left, newContentHeight, rotatedByDirective);
		}

		/// <returns>a copy of this size with the same margin (CSS px) on all four sides.</returns>
		public PageSize WithMargin(float all)
		{
			return WithMargins(all, all, all, all);
		}

		/// <returns>
		///     a copy of this size with the given width and height (CSS px), keeping the current
		///     margins.
		/// </returns>
		public PageSize WithSize(float newWidth, float newHeight)
		{
			return new PageSize(newWidth, newHeight, marginTop, marginRight, marginBottom, marginLeft, contentHeight, rotatedByDirective);
		}

		/// <returns>
		///     the content height: the explicitly set content height when present, else page
		///     height − top − bottom margins.
		/// </returns>
		public float GetContentHeight()
		{
			// A NaN field falls through to the page-minus-margins value, which is floored at 1 px.
			if (!JFloat.IsNaN(contentHeight))
			{
				return contentHeight;
			}
			return JMath.Max(1, pageHeight - marginTop - marginBottom);
		}

		/// <summary>
		///     Returns a copy of this size whose content height is set explicitly.
		/// </summary>
		public PageSize WithContentHeight(float contentHeight)
		{
			return new PageSize(pageWidth, pageHeight, marginTop, marginRight, marginBottom, marginLeft, JMath.Max(1, contentHeight), rotatedByDirective);
		}

		public override bool Equals(object o)
		{
			if (!(o is PageSize))
			{
				return false;
			}
			PageSize other = (PageSize)o;
			// Floats are compared with ==, except contentHeight. That field is compared
			// bit-for-bit so two NaN "no override" values count as equal, since NaN == NaN is
			// false.
			return other.pageWidth == pageWidth && other.pageHeight == pageHeight && other.marginTop == marginTop && other.marginRight == marginRight && other.marginBottom == marginBottom && other.marginLeft == marginLeft &&
				 other.rotatedByDirective == rotatedByDirective && JFloat.FloatToIntBits(other.contentHeight) == JFloat.FloatToIntBits(contentHeight);
		}

		public override int GetHashCode()
		{
			// Only width and height feed the hash. Sizes that differ just in margins or flags
			// collide but stay consistent with Equals.
			return JFloat.FloatToIntBits(pageWidth) * 31 + JFloat.FloatToIntBits(pageHeight);
		}

		public override string ToString()
		{
			return JString.Format(Locale.ENGLISH, baa.bgq.aLU(), pageWidth, pageHeight);
		}

		static PageSize()
		{
			// Every key registered here must be lower-case and untrimmed-free, or lookups made on
			// normalised input will miss it.
			namedFormats = new HashMap<string, PageSize>(48);
			namedFormats.Put(baa.bgq.aLe(), A10);
			namedFormats.Put(baa.bgq.aLF(), A9);
			namedFormats.Put(baa.bgq.aLf(), A8);
			namedFormats.Put(baa.bgq.aLG(), A7);
			namedFormats.Put(baa.bgq.aLg(), A6);
			namedFormats.Put(baa.bgq.aLH(), A5);
			namedFormats.Put(baa.bgq.aLh(), A4);
			namedFormats.Put(baa.bgq.aLI(), A3);
			namedFormats.Put(baa.bgq.aLi(), A2);
			namedFormats.Put(baa.bgq.aLJ(), A1);
			namedFormats.Put(baa.bgq.aLj(), A0);
			namedFormats.Put(baa.bgq.aLK(), ISOB5);
			namedFormats.Put(baa.bgq.aLk(), ISOB4);
			namedFormats.Put(baa.bgq.aLL(), ISOB3);
			namedFormats.Put(baa.bgq.aLl(), ISOB2);
			namedFormats.Put(baa.bgq.aLM(), ISOB1);
			namedFormats.Put(baa.bgq.aLm(), ISOB0);
			namedFormats.Put(baa.bgq.aLN(), B5);
			namedFormats.Put(baa.bgq.aLn(), B4);
			namedFormats.Put(baa.bgq.aLO(), JIS_B5);
			namedFormats.Put(baa.bgq.aLo(), JIS_B4);
			namedFormats.Put(baa.bgq.aLP(), HALFLETTER);
			namedFormats.Put(baa.bgq.aLp(), LETTER);
			namedFormats.Put(baa.bgq.aLQ(), TABLOID);
			namedFormats.Put(baa.bgq.aLC(), LEDGER);
			namedFormats.Put(baa.bgq.LT(), NOTE);
			namedFormats.Put(baa.bgq.aLq(), LEGAL);
			namedFormats.Put(baa.bgq.aLR(), ARCHA);
			namedFormats.Put(baa.bgq.aLr(), ARCHB);
			namedFormats.Put(baa.bgq.aLS(), ARCHC);
			namedFormats.Put(baa.bgq.aLs(), ARCHD);
			namedFormats.Put(baa.bgq.aLT(), ARCHE);
			namedFormats.Put(baa.bgq.aLt(), ARCHE1);
		}
	}
}
