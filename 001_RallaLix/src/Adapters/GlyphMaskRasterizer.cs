/*
 * Turns glyph outlines into 8-bit coverage masks. Rasterize gets an outline from the font or from
 * SlantedOutlineSource. It applies an optional italic shear, the 16.16 matrix and optional
 * emboldening, then hands the outline to RasterizeBands. RasterizeBands splits the pixel bounding
 * box into row bands; for each band, DecomposeOutline walks the contours and drives a fresh
 * CoverageBuilder through MoveTo, LineTo, QuadraticTo and CubicTo. The builder's ToCoverageBytes
 * rows are copied into the mask flipped so that row 0 is the top. Outline coordinates are 26.6
 * fixed point and the builder works at 1/256 pixel. RasterizeCached memoizes finished masks per
 * font.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
namespace Adapters;
internal static class GlyphMaskRasterizer
{
	/// <summary>
	/// Thrown only by CoverageBuilder.SetCell when a band would need more cells than its budget;
	/// RasterizeBands catches it and retries that band in halves.
	/// </summary>
	private sealed class BudgetExceededException : Exception
	{
	}
	/// <summary>
	/// Mutable outline stored as parallel lists: point i is (XCoords[i], YCoords[i]) with tag
	/// PointTags[i], and ContourEnds holds each contour's last point index in ascending order.
	/// </summary>
	internal sealed class Outline
	{
		public readonly List<long> XCoords = new List<long>();

		public readonly List<long> YCoords = new List<long>();

		public readonly List<byte> PointTags = new List<byte>();

		public readonly List<int> ContourEnds = new List<int>();

		/// <summary>
		/// Selects the even-odd fill rule instead of nonzero winding in ToCoverageBytes.
		/// </summary>
		public bool EvenOddFill;

		public int PointCount()
		{
			return XCoords.Count;
		}

		public void AddPoint(long x, long y, byte tag)
		{
			XCoords.Add(x);
			YCoords.Add(y);
			PointTags.Add(tag);
		}

		/// <summary>
		/// Ends the current contour at the last added point; if no point was added since the
		/// previous close it does nothing, so a repeated call adds no empty contour.
		/// </summary>
		public void CloseContour()
		{
			bool hasOpenPoints;
			if (ContourEnds.Count != 0)
			{
				List<int> ends = ContourEnds;
				hasOpenPoints = ends[ends.Count - 1] < this.PointCount() - 1;
			}
			else
			{
				hasOpenPoints = this.PointCount() > 0;
			}
			if (hasOpenPoints)
			{
				ContourEnds.Add(this.PointCount() - 1);
			}
		}
	}
	/// <summary>
	/// Accumulates signed cover and area per touched pixel cell for rows [minY, maxY) of one band,
	/// then integrates them left to right into coverage bytes. MoveTo must come first, because
	/// every other drawing call starts from currentX/currentY.
	/// </summary>
	private sealed class CoverageBuilder
	{
		/// <summary>
		/// Cover is the signed change in y (1/256 pixel) of edge pieces inside this pixel; Area is
		/// cover times the sum of entry and exit x fractions, which ToCoverageBytes subtracts so
		/// the pixel only counts the part right of the edge.
		/// </summary>
		private sealed class Cell
		{
			public int Column;

			public long Cover;

			public long Area;
		}

		private const int PixelBits = 8;

		private const long OnePixel = 256L;

		/// <summary>
		/// Band bounds in whole pixels: columns [minX, maxX), rows [minY, maxY).
		/// </summary>
		private readonly int minX;

		private readonly int minY;

		private readonly int maxX;

		private readonly int maxY;

		/// <summary>
		/// One list per band row, kept sorted by Column so ToCoverageBytes can sweep left to right.
		/// </summary>
		private readonly List<Cell>[] rows;

		/// <summary>
		/// Number of cells SetCell may create; cellCount counts those created so far.
		/// </summary>
		private readonly int cellBudget;

		private int cellCount;

		/// <summary>
		/// Cell that receives Accumulate calls, or null when the pen is outside the band's rows or
		/// at or right of maxX.
		/// </summary>
		private Cell currentCell;

		/// <summary>
		/// Pen position at 1/256 pixel, updated even outside the band so later segments start from
		/// the right place.
		/// </summary>
		private long currentX;

		private long currentY;

		public CoverageBuilder(int minX, int minY, int maxX, int maxY, int cellBudget)
		{
			this.cellBudget = cellBudget;
			this.minX = minX;
			this.minY = minY;
			this.maxX = maxX;
			this.maxY = maxY;
			rows = new List<Cell>[maxY - minY];
			for (int row = 0; row < rows.Length; row++)
			{
				rows[row] = new List<Cell>();
			}
		}

		/// <summary>
		/// Converts 26.6 input to the builder's 1/256-pixel scale; e.g. 64 (one pixel) becomes 256.
		/// </summary>
		private static long ToSubpixel(long value)
		{
			return value * 4;
		}

		/// <summary>
		/// Arithmetic shift floors, so -1 lands in pixel -1, not 0.
		/// </summary>
		private static int ToPixel(long value)
		{
			return (int)(value >> 8);
		}

		/// <summary>
		/// Offset inside the pixel, 0..255; paired with ToPixel's floor, -1 gives fraction 255 in
		/// pixel -1.
		/// </summary>
		private static int Fraction(long value)
		{
			return (int)(value & 0xFF);
		}

		/// <summary>
		/// Makes (column, row) current, finding its sorted position by binary search and inserting
		/// a new cell if absent. Columns left of minX collapse into one cell at minX-1, so their
		/// cover still reaches the row sweep but no pixel is written for them. Rows outside the
		/// band and columns at or beyond maxX only clear currentCell.
		/// </summary>
		private void SetCell(int column, int row)
		{
			int rowIndex = row - minY;
			if (rowIndex < 0 || rowIndex >= rows.Length || column >= maxX)
			{
				currentCell = null;
				return;
			}
			column = Math.Max(column, minX - 1);
			List<Cell> cells = rows[rowIndex];
			int low = 0;
			int high = cells.Count;
			while (low < high)
			{
				int middle = (low + high) / 2;
				if (cells[middle].Column < column)
				{
					low = middle + 1;
				}
				else
				{
					high = middle;
				}
			}
			if (low < cells.Count && cells[low].Column == column)
			{
				currentCell = cells[low];
			}
			else
			{
				// The post-increment compares the count before this cell, so creating cell number
				// cellBudget+1 throws.
				if (this.cellCount++ >= this.cellBudget)
				{
					throw new BudgetExceededException();
				}
				currentCell = new Cell
				{
					Column = column
				};
				cells.Insert(low, currentCell);
			}
		}

		/// <summary>
		/// No-op while currentCell is null, so pieces outside the band are dropped.
		/// </summary>
		private void Accumulate(long cover, long width)
		{
			if (currentCell != null)
			{
				currentCell.Cover += cover;
				currentCell.Area += cover * width;
			}
		}

		public void MoveTo(long x, long y)
		{
			currentX = ToSubpixel(x);
			currentY = ToSubpixel(y);
			SetCell(ToPixel(currentX), ToPixel(currentY));
		}

		public void LineTo(long x, long y)
		{
			RenderLine(ToSubpixel(x), ToSubpixel(y));
		}

		/// <summary>
		/// Walks a segment from the pen to (toX, toY) cell by cell, giving each crossed cell its
		/// piece's cover (change in y fraction) and area, then leaves the pen at the endpoint. A
		/// segment whose endpoints are both above or both below the band only moves the pen.
		/// </summary>
		private void RenderLine(long toX, long toY)
		{
			int fromRow = ToPixel(currentY);
			int toRow = ToPixel(toY);
			if (fromRow >= maxY && toRow >= maxY || fromRow < minY && toRow < minY)
			{
				currentX = toX;
				currentY = toY;
				return;
			}
			int fromColumn = ToPixel(currentX);
			int toColumn = ToPixel(toX);
			long fromFractionX = Fraction(currentX);
			long fromFractionY = Fraction(currentY);
			long toFractionX;
			long toFractionY;
			long deltaX = toX - currentX;
			long deltaY = toY - currentY;
			if (fromColumn != toColumn || fromRow != toRow)
			{
				// A horizontal move adds no cover, so only the target cell is selected.
				if (deltaY == 0L)
				{
					SetCell(toColumn, toRow);
					currentX = toX;
					currentY = toY;
					return;
				}
				// Vertical segment: every row piece has the same x fraction, so the width term is
				// twice fromFractionX.
				if (deltaX == 0L)
				{
					if (deltaY > 0)
					{
						do
						{
							toFractionY = 256L;
							Accumulate(toFractionY - fromFractionY, fromFractionX * 2);
							fromFractionY = 0L;
							fromRow++;
							SetCell(fromColumn, fromRow);
						}
						while (fromRow != toRow);
					}
					else
					{
						do
						{
							toFractionY = 0L;
							Accumulate(toFractionY - fromFractionY, fromFractionX * 2);
							fromFractionY = 256L;
							fromRow--;
							SetCell(fromColumn, fromRow);
						}
						while (fromRow != toRow);
					}
				}
				else
				{
					// Cross product of the segment with the offset inside the cell; the four tests
					// below use it to pick the edge the line leaves through: left, top (row+1),
					// right or bottom (row-1).
					long product = deltaX * fromFractionY - deltaY * fromFractionX;
					// Reciprocals of deltaX and deltaY scaled by 2^32 - 1, so MultiplyHigh finds
					// crossing fractions with a multiply instead of a divide; zero when the column
					// or row never changes.
					ulong columnStep = (ulong)((fromColumn != toColumn) ? (4294967295L / deltaX) : 0);
					ulong rowStep = (ulong)((fromRow != toRow) ? (4294967295L / deltaY) : 0);
					do
					{
						if (product - deltaX * 256 > 0L && product <= 0L)
						{
							toFractionX = 0L;
							toFractionY = MultiplyHigh(-product, -(long)columnStep);
							product -= deltaY * 256;
							Accumulate(toFractionY - fromFractionY, fromFractionX + toFractionX);
							fromFractionX = 256L;
							fromFractionY = toFractionY;
							fromColumn--;
						}
						else if (product - deltaX * 256 + deltaY * 256 > 0L && product - deltaX * 256 <= 0L)
						{
							product -= deltaX * 256;
							toFractionX = MultiplyHigh(-product, (long)rowStep);
							toFractionY = 256L;
							Accumulate(toFractionY - fromFractionY, fromFractionX + toFractionX);
							fromFractionX = toFractionX;
							fromFractionY = 0L;
							fromRow++;
						}
						else if (product + deltaY * 256 >= 0L && product - deltaX * 256 + deltaY * 256 <= 0L)
						{
							product += deltaY * 256;
							toFractionX = 256L;
							toFractionY = MultiplyHigh(product, (long)columnStep);
							Accumulate(toFractionY - fromFractionY, fromFractionX + toFractionX);
							fromFractionX = 0L;
							fromFractionY = toFractionY;
							fromColumn++;
						}
						else
						{
							toFractionX = MultiplyHigh(product, -(long)rowStep);
							toFractionY = 0L;
							product += deltaX * 256;
							Accumulate(toFractionY - fromFractionY, fromFractionX + toFractionX);
							fromFractionX = toFractionX;
							fromFractionY = 256L;
							fromRow--;
						}
						// The pen has entered the neighbouring cell; the loop stops once it
						// reaches the endpoint's cell.
						SetCell(fromColumn, fromRow);
					}
					while (fromColumn != toColumn || fromRow != toRow);
				}
			}
			// Final piece inside the endpoint's cell, also the whole segment when it never leaves
			// its starting cell.
			toFractionX = Fraction(toX);
			toFractionY = Fraction(toY);
			Accumulate(toFractionY - fromFractionY, fromFractionX + toFractionX);
			currentX = toX;
			currentY = toY;
		}

		/// <summary>
		/// Upper 32 bits of the 64-bit product, truncated to int.
		/// </summary>
		private static long MultiplyHigh(long a, long b)
		{
			return (int)((ulong)(a * b) >> 32);
		}

		/// <summary>
		/// Approximates a quadratic Bézier with 2^shift lines by forward differencing in 32.32
		/// fixed point. When start, control and end all lie above or all below the band, only the
		/// pen moves.
		/// </summary>
		public void QuadraticTo(long controlX, long controlY, long toX, long toY)
		{
			long startX = currentX;
			long startY = currentY;
			long scaledControlX = ToSubpixel(controlX);
			long scaledControlY = ToSubpixel(controlY);
			long endX = ToSubpixel(toX);
			long endY = ToSubpixel(toY);
			if (ToPixel(startY) >= maxY && ToPixel(scaledControlY) >= maxY && ToPixel(endY) >= maxY || ToPixel(startY) < minY && ToPixel(scaledControlY) < minY && ToPixel(endY) < minY)
			{
				currentX = endX;
				currentY = endY;
				return;
			}
			long firstX = scaledControlX - startX;
			long firstY = scaledControlY - startY;
			long secondX = endX - scaledControlX - firstX;
			long secondY = endY - scaledControlY - firstY;
			// Second difference start - 2*control + end; at most 64 (a quarter pixel) and the
			// curve is drawn as one line.
			long deviation = Math.Max(Math.Abs(secondX), Math.Abs(secondY));
			if (deviation <= 64L)
			{
				RenderLine(endX, endY);
				return;
			}
			// Doubling the segment count quarters the per-segment deviation, hence the shift by 2;
			// e.g. 300 becomes 75, then 18, giving shift 2 and four segments.
			int shift = 0;
			do
			{
				deviation >>= 2;
				shift++;
			}
			while (deviation > 64L);
			// With n = 2^shift, acceleration is 2*second/n^2 and the first step is 2*first/n +
			// second/n^2, both scaled by 2^32, following B(t) = start + 2t*first + t^2*second.
			long accelerationX = secondX << 33 - 2 * shift;
			long accelerationY = secondY << 33 - 2 * shift;
			long stepX = (firstX << 33 - shift) + (secondX << 32 - 2 * shift);
			long stepY = (firstY << 33 - shift) + (secondY << 32 - 2 * shift);
			long pointX = startX << 32;
			long pointY = startY << 32;
			for (uint steps = (uint)(1 << shift); steps > 0; steps--)
			{
				pointX += stepX;
				pointY += stepY;
				stepX += accelerationX;
				stepY += accelerationY;
				RenderLine(pointX >> 32, pointY >> 32);
			}
		}

		/// <summary>
		/// Halves a cubic Bézier until each piece is flat, drawing flat pieces as lines. A curve is
		/// stored reversed: index top is its end, top+1 and top+2 its controls, top+3 its start.
		/// Splitting puts the start-side half on top, so pieces are drawn in order from the pen.
		/// </summary>
		public void CubicTo(long control1X, long control1Y, long control2X, long control2Y, long toX, long toY)
		{
			long[] stackX = new long[49];
			long[] stackY = new long[49];
			int top = 0;
			stackX[0] = ToSubpixel(toX);
			stackY[0] = ToSubpixel(toY);
			stackX[1] = ToSubpixel(control2X);
			stackY[1] = ToSubpixel(control2Y);
			stackX[2] = ToSubpixel(control1X);
			stackY[2] = ToSubpixel(control1Y);
			stackX[3] = currentX;
			stackY[3] = currentY;
			// A curve wholly above or below the band only moves the pen.
			if (ToPixel(stackY[0]) >= maxY && ToPixel(stackY[1]) >= maxY && ToPixel(stackY[2]) >= maxY && ToPixel(stackY[3]) >= maxY || ToPixel(stackY[0]) < minY && ToPixel(stackY[1]) < minY && ToPixel(stackY[2]) < minY && ToPixel(stackY[3]) < minY)
			{
				currentX = stackX[0];
				currentY = stackY[0];
				return;
			}
			while (true)
			{
				// Flat when, on each axis, each control lies within 128/3 units (about a sixth of
				// a pixel) of the chord point at 1/3 or 2/3.
				if (Math.Abs(2 * stackX[top] - 3 * stackX[top + 1] + stackX[top + 3]) <= 128L && Math.Abs(2 * stackY[top] - 3 * stackY[top + 1] + stackY[top + 3]) <= 128L && Math.Abs(stackX[top] - 3 * stackX[top + 2] + 2 * stackX[top + 3]) <= 128L && Math.Abs(stackY[top] - 3 * stackY[top + 2] + 2 * stackY[top + 3]) <= 128L)
				{
					RenderLine(stackX[top], stackY[top]);
					if (top == 0)
					{
						break;
					}
					// Pop the drawn piece; the next piece starts at its end.
					top -= 3;
					continue;
				}
				SplitCubic(stackX, top);
				SplitCubic(stackY, top);
				top += 3;
			}
		}

		/// <summary>
		/// De Casteljau split at t = 1/2 in place with shifts: afterwards offset..offset+3 is the
		/// end-side half and offset+3..offset+6 the start-side half, sharing the midpoint at
		/// offset+3. The start is copied to offset+6 first because offset+3 is overwritten.
		/// </summary>
		private static void SplitCubic(long[] points, int offset)
		{
			points[offset + 6] = points[offset + 3];
			long first = points[offset] + points[offset + 1];
			long middle = points[offset + 1] + points[offset + 2];
			long last = points[offset + 2] + points[offset + 3];
			points[offset + 5] = last >> 1;
			last += middle;
			points[offset + 4] = last >> 2;
			points[offset + 1] = first >> 1;
			first += middle;
			points[offset + 2] = first >> 2;
			points[offset + 3] = first + last >> 3;
		}

		/// <summary>
		/// Sweeps each row's sorted cells with a running cover total. Gaps between cells get the
		/// total, a cell's own pixel gets the total minus its area, and pixels right of the last
		/// cell up to maxX get the final total. Output is row-major with width maxX - minX and row
		/// 0 at minY.
		/// </summary>
		public byte[] ToCoverageBytes(bool evenOdd)
		{
			int width = maxX - minX;
			byte[] coverage = new byte[width * rows.Length];
			int mask = (evenOdd ? 256 : int.MinValue);
			for (int row = 0; row < rows.Length; row++)
			{
				int column = minX;
				long cover = 0L;
				int rowOffset = row * width;
				foreach (Cell cell in rows[row])
				{
					if (cover != 0L && cell.Column > column)
					{
						byte spanValue = ToCoverage(cover, mask);
						for (int x = column; x < cell.Column; x++)
						{
							coverage[rowOffset + x - minX] = spanValue;
						}
					}
					// Times 512 (2 x 256) puts cover on Area's doubled scale; e.g. a full-height
					// edge (cover 256) adds 131072, which ToCoverage maps to 256.
					cover += cell.Cover * 512;
					long area = cover - cell.Area;
					// The clamp cell at minX-1 feeds the running cover but is never written.
					if (area != 0L && cell.Column >= minX)
					{
						coverage[rowOffset + cell.Column - minX] = ToCoverage(area, mask);
					}
					column = cell.Column + 1;
				}
				if (cover != 0L)
				{
					byte tailValue = ToCoverage(cover, mask);
					for (int x = column; x < maxX; x++)
					{
						coverage[rowOffset + x - minX] = tailValue;
					}
				}
			}
			return coverage;
		}

		/// <summary>
		/// Scales an accumulated value to 0..256 per pixel and applies the fill rule. Even-odd
		/// (mask 256) inverts when bit 8 is set: one winding of 256 becomes 255 through ~ and the
		/// byte cast, and two windings (512) become 0. Nonzero inverts negatives (-256 becomes 255)
		/// and clamps above 255.
		/// </summary>
		private static byte ToCoverage(long accumulated, int mask)
		{
			int value = (int)(accumulated >> 9);
			if ((value & mask) != 0)
			{
				value = ~value;
			}
			if (value > 255 && (mask & int.MinValue) != 0)
			{
				value = 255;
			}
			return (byte)value;
		}
	}

	/// <summary>
	/// Tags as read by DecomposeOutline: 0 marks a quadratic control, 1 an on-curve point, and tag
	/// 2 points are taken in pairs as cubic controls.
	/// </summary>
	internal const byte ControlTag = 0;

	internal const byte OnCurveTag = 1;

	internal const byte ContourEndTag = 2;

	private const int CellCostDivisor = 24;

	private const int CellCostPerRow = 8;

	private const int CellPoolSize = 682;

	/// <summary>
	/// Per-font glyph caches; ConditionalWeakTable ties each dictionary's lifetime to its CffFont.
	/// Key: glyph, size, 2x2 matrix and style flags. Value: the mask plus its left, top, width and
	/// height for origin (0,0).
	/// </summary>
	private static readonly ConditionalWeakTable<CffFont, ConcurrentDictionary<(int, long, long, long, long, long, bool, (bool, bool)), (byte[], int, int, int, int)>> Cache = new ConditionalWeakTable<CffFont, ConcurrentDictionary<(int, long, long, long, long, long, bool, (bool, bool)), (byte[], int, int, int, int)>>();

	/// <summary>
	/// 16.16 multiply rounded to nearest on the magnitudes with the sign applied after, so halves
	/// round away from zero; e.g. 1.5 (98304) times 2.0 (131072) gives 196608 (3.0).
	/// </summary>
	public static long MultiplyFixed(long a, long b)
	{
		bool negative = !(a < 0 == b < 0);
		long result = Math.Abs(a) * Math.Abs(b) + 32768 >> 16;
		if (!negative)
		{
			return result;
		}
		return -result;
	}

	/// <summary>
	/// 16.16 divide rounded to nearest; a zero divisor yields int.MaxValue with a's sign instead of
	/// throwing.
	/// </summary>
	public static long DivideFixed(long a, long b)
	{
		bool negative = !(a < 0 == b < 0);
		a = Math.Abs(a);
		b = Math.Abs(b);
		long result = ((b > 0) ? ((a << 16) + (b >> 1)) / b : int.MaxValue);
		if (!negative)
		{
			return result;
		}
		return -result;
	}

	/// <summary>
	/// Rasterizes at origin (0,0) and adds originX/originY to the stored left/top, so one entry
	/// serves every position. Empty glyphs are stored as a null mask. Once a font's dictionary
	/// holds 8192 entries, new results are returned but not stored. Two threads missing the same
	/// key may both rasterize, and the later write wins.
	/// </summary>
	public static byte[] RasterizeCached(CffFont font, int glyphIndex, long size, long xx, long xy, long yx, long yy, bool embolden, bool italic, bool slanted, int originX, int originY, out int left, out int top, out int width, out int height)
	{
		(int, long, long, long, long, long, bool, (bool, bool)) key = (glyphIndex, size, xx, xy, yx, yy, embolden, (italic, slanted));
		ConcurrentDictionary<(int, long, long, long, long, long, bool, (bool, bool)), (byte[], int, int, int, int)> glyphCache = Cache.GetValue(font, (CffFont _) => new ConcurrentDictionary<(int, long, long, long, long, long, bool, (bool, bool)), (byte[], int, int, int, int)>());
		if (!glyphCache.TryGetValue(key, out (byte[], int, int, int, int) entry))
		{
			byte[] mask = Rasterize(font, glyphIndex, size, xx, xy, yx, yy, embolden, italic, slanted, 0, 0, out var entryLeft, out var entryTop, out var entryWidth, out var entryHeight);
			entry = (mask, entryLeft, entryTop, entryWidth, entryHeight);
			if (glyphCache.Count < 8192)
			{
				glyphCache[key] = entry;
			}
		}
		left = originX + entry.Item2;
		top = originY + entry.Item3;
		width = entry.Item4;
		height = entry.Item5;
		return entry.Item1;
	}

	/// <summary>
	/// Returns null with all outputs 0 when the outline is missing, has no points, or covers no
	/// whole pixel. Points are transformed in place before banded rasterization.
	/// </summary>
	private static byte[] Rasterize(CffFont font, int glyphIndex, long size, long xx, long xy, long yx, long yy, bool embolden, bool italic, bool slanted, int originX, int originY, out int left, out int top, out int width, out int height)
	{
		left = (top = (width = (height = 0)));
		Outline outline = (slanted ? SlantedOutlineSource.GetFittedGlyph(font, glyphIndex, size) : font.GetGlyph(glyphIndex, size));
		if (outline == null || outline.PointCount() == 0)
		{
			return null;
		}
		// Adds a fixed 16.16 shear: xy and yy grow by 13930/65536 of xx and yx, so x picks up a
		// term in y before the matrix applies.
		if (italic)
		{
			xy += MultiplyFixed(xx, 13930L);
			yy += MultiplyFixed(yx, 13930L);
		}
		// 65536 is 1.0, so the identity matrix skips the loop.
		if (xx != 65536L || xy != 0L || yx != 0L || yy != 65536L)
		{
			for (int i = 0; i < outline.PointCount(); i++)
			{
				long x = outline.XCoords[i];
				long y = outline.YCoords[i];
				outline.XCoords[i] = MultiplyFixed(x, xx) + MultiplyFixed(y, xy);
				outline.YCoords[i] = MultiplyFixed(x, yx) + MultiplyFixed(y, yy);
			}
		}
		if (embolden)
		{
			// Strength is about size/32: upem times size/upem, divided by 32.
			EmboldenOutline(outline, MultiplyFixed(font.GetUnitsPerEm(), DivideFixed(size, font.GetUnitsPerEm())) / 32);
		}
		byte[] mask = RasterizeBands(outline, out var bandLeft, out var bandTop, out width, out height);
		if (mask == null)
		{
			return null;
		}
		left = originX + bandLeft;
		// bandTop counts upward while bitmap rows go down, hence the subtraction.
		top = originY - bandTop;
		return mask;
	}

	/// <summary>
	/// Rasterizes a 26.6 outline into a top-down mask the size of its pixel bounding box, in bands
	/// of at most 85 rows, each with its own CoverageBuilder and cell budget. A band that overflows
	/// is split and both halves retried; if even one row overflows, the glyph returns null.
	/// </summary>
	internal static byte[] RasterizeBands(Outline outline, out int left, out int top, out int width, out int height)
	{
		left = (top = (width = (height = 0)));
		long minX = long.MaxValue;
		long minY = long.MaxValue;
		long maxX = long.MinValue;
		long maxY = long.MinValue;
		for (int i = 0; i < outline.PointCount(); i++)
		{
			minX = Math.Min(minX, outline.XCoords[i]);
			maxX = Math.Max(maxX, outline.XCoords[i]);
			minY = Math.Min(minY, outline.YCoords[i]);
			maxY = Math.Max(maxY, outline.YCoords[i]);
		}
		// Floors the low edges and ceils the high ones; e.g. minX -10 gives left -1, and maxY 70
		// gives top 2.
		left = (int)(minX >> 6);
		top = (int)(maxY + 63 >> 6);
		int right = (int)(maxX + 63 >> 6);
		int bottom = (int)(minY >> 6);
		if (right <= left || top <= bottom)
		{
			return null;
		}
		width = right - left;
		height = top - bottom;
		byte[] mask = new byte[width * height];
		int bandHeight = height;
		int maxBandHeight = 85;
		// Spreads rows evenly: height 200 gives 3 bands of 67, 67 and 66 rows.
		if (bandHeight > maxBandHeight)
		{
			int bandCount = (bandHeight + maxBandHeight - 1) / maxBandHeight;
			bandHeight = (bandHeight + bandCount - 1) / bandCount;
		}
		Stack<(int, int)> bands = new Stack<(int, int)>();
		int nextRow = bottom;
		while (nextRow < top)
		{
			int bandStart = nextRow;
			nextRow += bandHeight;
			bands.Push((bandStart, Math.Min(nextRow, top)));
			while (bands.Count > 0)
			{
				(int, int) band = bands.Pop();
				int rowStart = band.Item1;
				int rowEnd = band.Item2;
				int rowCount = rowEnd - rowStart;
				// Reserves ceil(rows*8/24) cells; 85 rows reserve 29, leaving a budget of 652.
				int reservedCells = (rowCount * 8 + 24 - 1) / 24;
				CoverageBuilder builder = new CoverageBuilder(left, rowStart, right, rowEnd, 681 - reservedCells);
				try
				{
					// Each band walks the whole outline; the builder drops pieces outside its
					// rows.
					DecomposeOutline(outline, builder);
				}
				catch (BudgetExceededException)
				{
					// The lower half is pushed last, so it is retried first; with an odd count the
					// upper half gets the extra row.
					rowCount >>= 1;
					if (rowCount == 0)
					{
						return null;
					}
					bands.Push((rowStart + rowCount, rowEnd));
					bands.Push((rowStart, rowStart + rowCount));
					continue;
				}
				byte[] bandMask = builder.ToCoverageBytes(outline.EvenOddFill);
				for (int row = 0; row < rowEnd - rowStart; row++)
				{
					// Builder row r is pixel row rowStart + r counted upward; in the top-down mask
					// it becomes row top-1-(rowStart+r).
					Array.Copy(bandMask, row * width, mask, (top - 1 - (rowStart + row)) * width, width);
				}
			}
		}
		return mask;
	}

	/// <summary>
	/// Moves every point by strength/2 on each axis plus an offset perpendicular to the mean of its
	/// incoming and outgoing edge directions, on the side chosen by the outline's orientation. Does
	/// nothing when strength/2 is 0 or orientation is 0.
	/// </summary>
	private static void EmboldenOutline(Outline outline, long strength)
	{
		long xStrength = strength / 2;
		long yStrength = strength / 2;
		if (xStrength == 0L && yStrength == 0L)
		{
			return;
		}
		int orientation = GetOrientation(outline);
		if (orientation == 0)
		{
			return;
		}
		bool clockwise = orientation < 0;
		int last = -1;
		foreach (int contourEnd in outline.ContourEnds)
		{
			int first = last + 1;
			last = contourEnd;
			long inX = 0L;
			long inY = 0L;
			long anchorX = 0L;
			long anchorY = 0L;
			long inLength = 0L;
			long anchorLength = 0L;
			// previous trails current; points between them share one corner because zero-length
			// edges are skipped, so they all get the same shift.
			int previous = last;
			// anchor is the first point whose incoming direction is known; the loop wraps and
			// stops on returning to it, reusing its saved direction as the last outgoing edge.
			int anchor = -1;
			for (int current = first; current != previous && previous != anchor; current = ((current < last) ? (current + 1) : first))
			{
				long outX;
				long outY;
				long outLength;
				if (current != anchor)
				{
					long deltaX = outline.XCoords[current] - outline.XCoords[previous];
					long deltaY = outline.YCoords[current] - outline.YCoords[previous];
					outLength = NormalizeVector(ref deltaX, ref deltaY);
					outX = deltaX;
					outY = deltaY;
					if (outLength == 0L)
					{
						continue;
					}
				}
				else
				{
					outX = anchorX;
					outY = anchorY;
					outLength = anchorLength;
				}
				if (inLength != 0L)
				{
					if (anchor < 0)
					{
						anchor = previous;
						anchorX = inX;
						anchorY = inY;
						anchorLength = inLength;
					}
					long dot = MultiplyFixed(inX, outX) + MultiplyFixed(inY, outY);
					long shiftX;
					long shiftY;
					// Unless the edges nearly reverse (dot at or below -61440 in 16.16), the shift
					// is the sum of the two directions scaled by strength/(1 + dot).
					if (dot > -61440)
					{
						dot += 65536;
						shiftX = inY + outY;
						shiftY = inX + outX;
						if (clockwise)
						{
							shiftX = -shiftX;
						}
						else
						{
							shiftY = -shiftY;
						}
						long cross = MultiplyFixed(outX, inY) - MultiplyFixed(outY, inX);
						if (clockwise)
						{
							cross = -cross;
						}
						// If that would exceed the shorter adjacent edge (strength*cross >
						// limit*(1 + dot)), the sum is scaled by limit/cross instead.
						long limit = Math.Min(inLength, outLength);
						shiftX = ((MultiplyFixed(xStrength, cross) <= MultiplyFixed(limit, dot)) ? MulDiv(shiftX, xStrength, dot) : MulDiv(shiftX, limit, cross));
						shiftY = ((MultiplyFixed(yStrength, cross) <= MultiplyFixed(limit, dot)) ? MulDiv(shiftY, yStrength, dot) : MulDiv(shiftY, limit, cross));
					}
					else
					{
						shiftX = 0L;
						shiftY = 0L;
					}
					while (previous != current)
					{
						outline.XCoords[previous] += xStrength + shiftX;
						outline.YCoords[previous] += yStrength + shiftY;
						previous = ((previous < last) ? (previous + 1) : first);
					}
				}
				else
				{
					previous = current;
				}
				inX = outX;
				inY = outY;
				inLength = outLength;
			}
		}
	}

	/// <summary>
	/// a*b/c rounded to nearest with an unsigned 64-bit product and the sign found separately; c =
	/// 0 yields int.MaxValue with the combined sign.
	/// </summary>
	private static long MulDiv(long a, long b, long c)
	{
		bool negative = (a < 0) ^ (b < 0) ^ (c < 0);
		ulong absA = (ulong)Math.Abs(a);
		ulong absB = (ulong)Math.Abs(b);
		ulong absC = (ulong)Math.Abs(c);
		long result = ((absC > 0) ? ((long)((absA * absB + (absC >> 1)) / absC)) : int.MaxValue);
		if (!negative)
		{
			return result;
		}
		return -result;
	}

	/// <summary>
	/// Sign of the shoelace sum of (y - previousY)*(x + previousX) over all contours: 1 when
	/// positive (counterclockwise with y up), -1 when negative, else 0. A zero-width or zero-height
	/// box, or any coordinate beyond ±2^24, returns 0, which disables emboldening.
	/// </summary>
	private static int GetOrientation(Outline outline)
	{
		if (outline.PointCount() == 0)
		{
			return -1;
		}
		long minX = long.MaxValue;
		long minY = long.MaxValue;
		long maxX = long.MinValue;
		long maxY = long.MinValue;
		for (int i = 0; i < outline.PointCount(); i++)
		{
			minX = Math.Min(minX, outline.XCoords[i]);
			maxX = Math.Max(maxX, outline.XCoords[i]);
			minY = Math.Min(minY, outline.YCoords[i]);
			maxY = Math.Max(maxY, outline.YCoords[i]);
		}
		if (minX == maxX || minY == maxY || minX < -16777216L || minY < -16777216L || maxX > 16777216L || maxY > 16777216L)
		{
			return 0;
		}
		// Shifts coordinates to about 15 bits so products and the int sum stay in range; e.g. a
		// 2^20 extent shifts by 6.
		int xShift = Math.Max(Log2((uint)(Math.Abs(maxX) | Math.Abs(minX))) - 14, 0);
		int yShift = Math.Max(Log2((uint)(maxY - minY)) - 14, 0);
		int area = 0;
		int last = -1;
		foreach (int contourEnd in outline.ContourEnds)
		{
			int first = last + 1;
			last = contourEnd;
			long previousX = outline.XCoords[last] >> xShift;
			long previousY = outline.YCoords[last] >> yShift;
			for (int i = first; i <= last; i++)
			{
				long x = outline.XCoords[i] >> xShift;
				long y = outline.YCoords[i] >> yShift;
				area += (int)((y - previousY) * (x + previousX));
				previousX = x;
				previousY = y;
			}
		}
		if (area <= 0)
		{
			if (area >= 0)
			{
				return 0;
			}
			return -1;
		}
		return 1;
	}

	/// <summary>
	/// Floor of log2; 0 for both 0 and 1.
	/// </summary>
	private static int Log2(uint value)
	{
		if (value == 0)
		{
			return 0;
		}
		return 31 - BitOperations.LeadingZeroCount(value);
	}

	/// <summary>
	/// Replaces (x, y) with its 16.16 unit vector and returns its length; only the low 32 bits of
	/// each input are used. Axis-aligned input is direct: (0, -300) becomes (0, -65536) and returns
	/// 300, and (0, 0) returns 0 unchanged. Otherwise the length is estimated as max + min/2, the
	/// vector shifted so that estimate is near 2^16, a correction refined until an update is not
	/// positive, and the length shifted back.
	/// </summary>
	private static long NormalizeVector(ref long x, ref long y)
	{
		int xValue = (int)x;
		int yValue = (int)y;
		uint absX = (uint)xValue;
		uint absY = (uint)yValue;
		int signX = 1;
		int signY = 1;
		if (xValue < 0)
		{
			absX = (uint)(0 - absX);
			signX = -1;
		}
		if (yValue < 0)
		{
			absY = (uint)(0 - absY);
			signY = -1;
		}
		if (absX == 0)
		{
			if (absY > 0)
			{
				y = signY * 65536;
			}
			return absY;
		}
		if (absY == 0)
		{
			if (absX > 0)
			{
				x = signX * 65536;
			}
			return absX;
		}
		uint length = ((absX > absY) ? (absX + (absY >> 1)) : (absY + (absX >> 1)));
		int shift = 31 - Log2(length);
		shift -= 15 + ((length >= (0xAAAAAAAAu >> shift)) ? 1 : 0);
		if (shift > 0)
		{
			absX <<= shift;
			absY <<= shift;
			length = ((absX > absY) ? (absX + (absY >> 1)) : (absY + (absX >> 1)));
		}
		else
		{
			absX >>= -shift;
			absY >>= -shift;
			length >>= -shift;
		}
		int correction = 65536 - (int)length;
		xValue = (int)absX;
		yValue = (int)absY;
		uint scaledX;
		uint scaledY;
		int delta;
		do
		{
			scaledX = (uint)(xValue + ((xValue * correction) >> 16));
			scaledY = (uint)(yValue + ((yValue * correction) >> 16));
			delta = -(int)(scaledX * scaledX + scaledY * scaledY) / 512;
			delta = delta * (65536 + correction >> 8) / 65536;
			correction += delta;
		}
		while (delta > 0);
		x = ((signX < 0) ? (-(long)scaledX) : scaledX);
		y = ((signY < 0) ? (-(long)scaledY) : scaledY);
		length = (uint)(65536 + (int)(scaledX * absX + scaledY * absY) / 65536);
		if (shift > 0)
		{
			length = length + (1u << shift - 1) >> shift;
		}
		else
		{
			length <<= -shift;
		}
		return length;
	}

	/// <summary>
	/// Sends each contour to the builder as MoveTo plus segments, then a closing line unless a
	/// curve already ended at the start. Tag 1 points end lines; runs of tag 0 points are quadratic
	/// controls with implied on-curve midpoints; two tag 2 points plus the next point form a cubic.
	/// A contour whose first tag is 2 is skipped.
	/// </summary>
	private static void DecomposeOutline(Outline outline, CoverageBuilder builder)
	{
		int first = 0;
		foreach (int last in outline.ContourEnds)
		{
			long startX = outline.XCoords[first];
			long startY = outline.YCoords[first];
			long lastX = outline.XCoords[last];
			long lastY = outline.YCoords[last];
			long controlX = startX;
			long controlY = startY;
			int index = first;
			int end = last;
			byte tag = outline.PointTags[first];
			if (tag == 2)
			{
				first = last + 1;
				continue;
			}
			// Starts on a control: begin at the last point if on-curve (and stop before it),
			// otherwise at the midpoint of first and last; index-- makes the loop reread the first
			// point as a control.
			if (tag == 0)
			{
				if (outline.PointTags[last] == 1)
				{
					startX = lastX;
					startY = lastY;
					end--;
				}
				else
				{
					startX = startX + lastX >> 1;
					startY = startY + lastY >> 1;
				}
				index--;
			}
			builder.MoveTo(startX, startY);
			bool closed = false;
			while (index < end)
			{
				tag = outline.PointTags[++index];
				if (tag == 1)
				{
					builder.LineTo(outline.XCoords[index], outline.YCoords[index]);
					continue;
				}
				if (tag == 0)
				{
					controlX = outline.XCoords[index];
					controlY = outline.YCoords[index];
					bool reachedOnCurve = false;
					while (index < end)
					{
						index++;
						long pointX = outline.XCoords[index];
						long pointY = outline.YCoords[index];
						if (outline.PointTags[index] == 1)
						{
							builder.QuadraticTo(controlX, controlY, pointX, pointY);
							reachedOnCurve = true;
							break;
						}
						// Two controls in a row: curve to their midpoint, then the second becomes
						// the control.
						builder.QuadraticTo(controlX, controlY, controlX + pointX >> 1, controlY + pointY >> 1);
						controlX = pointX;
						controlY = pointY;
					}
					// Points ran out inside a control run, so close with a quadratic back to the
					// start.
					if (!reachedOnCurve)
					{
						builder.QuadraticTo(controlX, controlY, startX, startY);
						closed = true;
						break;
					}
					continue;
				}
				if (index + 1 <= end && outline.PointTags[index + 1] == 2)
				{
					long control1X = outline.XCoords[index];
					long control1Y = outline.YCoords[index];
					long control2X = outline.XCoords[index + 1];
					long control2Y = outline.YCoords[index + 1];
					index += 2;
					// A cubic whose end would lie past the contour's last point closes onto the
					// start instead.
					if (index <= end)
					{
						builder.CubicTo(control1X, control1Y, control2X, control2Y, outline.XCoords[index], outline.YCoords[index]);
						continue;
					}
					builder.CubicTo(control1X, control1Y, control2X, control2Y, startX, startY);
					closed = true;
					break;
				}
				closed = true;
				break;
			}
			if (!closed)
			{
				builder.LineTo(startX, startY);
			}
			first = last + 1;
		}
	}
}
