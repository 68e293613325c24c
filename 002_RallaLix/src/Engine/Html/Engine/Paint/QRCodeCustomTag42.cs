/*
 * Paints a QR code for a custom tag whose inner code is an opening tag, some text and a closing
 * tag. The size comes from the opening tag and is parsed the first time GetWidth or GetHeight is
 * called, then cached. The text between the first '>' and the last '<' is what gets encoded.
 * Painting draws a coloured outline of that size, encodes the text, estimates how many pixels make
 * up one module, and redraws each dark module as a square cell inside the box.
 */
using RallaLix.Awt;
using RallaLix.Engine.Plugins;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Regex;
using RallaLix.Zxing;

namespace RallaLix.Engine.Html.Engine.Paint
{
	public class QRCodeCustomTag42 : CustomTag
	{
		private static readonly Pattern widthPattern = Pattern.Compile(baa.bgq.BSY());

		private static readonly Pattern heightPattern = Pattern.Compile(baa.bgq.BSy());

		private static readonly Pattern widthFallbackPattern = Pattern.Compile(baa.bgq.BSZ());

		private static readonly Pattern heightFallbackPattern = Pattern.Compile(baa.bgq.BSz());

		private int width;

		private int height;

		public QRCodeCustomTag42()
		{
			// int.MinValue means the size has not been parsed yet, so the first size query will
			// parse it.
			width = int.MinValue;
			// The prototype cannot be built while ORCodeCustomTag.disable is set. Instances made
			// through GetInstance use the private constructor and skip this check.
			if (ORCodeCustomTag.disable)
			{
				throw new UnsatisfiedLinkError(baa.bgq.Bpm());
			}
		}

		private QRCodeCustomTag42(string code, RallaLix.Engine.Fonts.FontCache fontCache, CustomTag prototype)
			: base(code, fontCache, prototype)
		{
			width = int.MinValue;
		}

		public override CustomTag GetInstance(string code, RallaLix.Engine.Fonts.FontCache fontCache)
		{
			// Each tag occurrence gets its own instance with this one as the prototype, so the
			// cached size belongs to that occurrence.
			return new QRCodeCustomTag42(code, fontCache, this);
		}

		public override bool IsEmptyTag()
		{
			return false;
		}

		private void ParseSize()
		{
			string code = GetInnerCode();
			width = ParseDimension(code, widthPattern, widthFallbackPattern);
			height = ParseDimension(code, heightPattern, heightFallbackPattern);
		}

		private static int ParseDimension(string code, Pattern primary, Pattern fallback)
		{
			if (code == null)
			{
				return 64;
			}
			// Only the opening tag, up to the first '>', is searched, so numbers inside the
			// encoded text are never read as sizes.
			int tagEnd = JString.IndexOf(code, '>');
			string openingTag = ((tagEnd < 0) ? code : JString.Substring(code, 0, tagEnd));
			int primaryValue = MatchNumber(primary, openingTag);
			// Zero is treated like no match. The result is the primary match, else the fallback
			// match, else 64.
			if (primaryValue > 0)
			{
				return primaryValue;
			}
			int fallbackValue = MatchNumber(fallback, openingTag);
			if (fallbackValue > 0)
			{
				return fallbackValue;
			}
			return 64;
		}

		private static int MatchNumber(Pattern pattern, string text)
		{
			Matcher matcher = pattern.Matcher(text);
			if (matcher.Find())
			{
				try
				{
					return JInteger.ParseInt(matcher.Group(1));
				}
				catch (NumberFormatException)
				{
				}
			}
			// -1 stands for both no match and a captured group that does not parse as an int.
			return -1;
		}

		public override int GetWidth(int base_)
		{
			if (width == int.MinValue)
			{
				ParseSize();
			}
			return width;
		}

		public override int GetHeight(int base_)
		{
			// This checks width rather than height because ParseSize always sets both together.
			if (width == int.MinValue)
			{
				ParseSize();
			}
			return height;
		}

		public override void Paint(float xx, float yy, Graphics2D g)
		{
			int width = GetWidth(0);
			int height = GetHeight(0);
			g.SetColor(new Color(255, 99, 71));
			g.DrawRect(JavaCast.ToInt(xx), JavaCast.ToInt(yy), width, height);
			RallaLix.Engine.Html.Engine.Layout.FontResolver fontResolver = new RallaLix.Engine.Html.Engine.Layout.FontResolver();
			if (fontCache != null)
			{
				fontResolver.SetFontCache(fontCache);
			}
			g.SetFont(fontResolver.Font(baa.bgq.aoW(), 1, 14f));
			string text = GetInnerCode();
			if (text == null)
			{
				return;
			}
			int contentStart = JString.IndexOf(text, '>');
			int contentEnd = JString.LastIndexOf(text, '<');
			if (contentStart < 0 || contentEnd < 0 || contentEnd <= contentStart)
			{
				return;
			}
			// For "<q>abc</q>", the first '>' is at 2 and the last '<' is at 6, which gives "abc".
			string content = JString.Substring(text, contentStart + 1, contentEnd);
			Hashtable<EncodeHintType, object> hints = new Hashtable<EncodeHintType, object>();
			hints.Put(EncodeHintType.ERROR_CORRECTION, ErrorCorrectionLevel.L);
			hints.Put(EncodeHintType.CHARACTER_SET, baa.bgq.ax());
			hints.Put(EncodeHintType.MARGIN, JInteger.ValueOf(1));
			QRCodeWriter writer = new QRCodeWriter();
			try
			{
				// If encoding throws WriterException, the exception is swallowed and only the
				// outline drawn above remains.
				BitMatrix bitMatrix = writer.Encode(content, BarcodeFormat.QR_CODE, width, height, hints);
				g.SetColor(Color.BLACK);
				int moduleSize = 0;
				int columns = bitMatrix.GetWidth();
				int rows = bitMatrix.GetHeight();
				// Counts set pixels column by column, stopping each column's scan at the first
				// unset pixel once counting has started. The total is divided by 7 below and used
				// as pixels per module.
				for (int i = 0; i < columns; i++)
				{
					for (int j = 0; j < rows; j++)
					{
						if (bitMatrix.Get(i, j))
						{
							moduleSize++;
						}
						else if (moduleSize > 0)
						{
							break;
						}
					}
				}
				// If no pixel is set, the matrix is sampled pixel by pixel.
				if (moduleSize == 0)
				{
					moduleSize = 1;
				}
				else
				{
					moduleSize /= 7;
				}
				columns = bitMatrix.GetWidth() / moduleSize;
				rows = bitMatrix.GetHeight() / moduleSize;
				// The cell size is width divided by the module count, rounded. For example, width
				// 64 with 25 modules gives 2.56 + 0.5, truncated to 3.
				int cellSize = JavaCast.ToInt((float)width / (float)columns + 0.5);
				int scale = 1;
				for (int k = 0; k < columns; k++)
				{
					for (int l = 0; l < rows; l++)
					{
						// Only the top-left pixel of each module is sampled to decide whether the
						// module is dark.
						if (bitMatrix.Get(k * moduleSize, l * moduleSize))
						{
							g.FillRect(JavaCast.ToInt(xx + k * cellSize * scale), JavaCast.ToInt(yy + l * cellSize * scale), cellSize, cellSize);
							g.DrawRect(JavaCast.ToInt(xx + k * cellSize * scale), JavaCast.ToInt(yy + l * cellSize * scale), cellSize, cellSize);
						}
					}
				}
			}
			catch (WriterException)
			{
			}
		}
	}
}
