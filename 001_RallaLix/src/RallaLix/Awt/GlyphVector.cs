/*
 * Stores a run of glyph ids, with per-glyph character indices and an interleaved x,y position
 * array that has one extra pair for the pen position after the last glyph. Create lays glyphs end
 * to end from the scaled strike's per-glyph offsets, and callers may move glyphs afterwards with
 * SetGlyphPosition. Outline and bounds queries go through BuildGlyphPath. It fetches the glyph's
 * Skia path from the font's native face, optionally skews each point, snaps it to 1/64 unit and
 * translates it to the glyph's stored position.
 */
using System;
using Adapters;
using SkiaSharp;

namespace RallaLix.Awt;

public class GlyphVector
{
	/// <summary>
	/// Snap rounds to multiples of 1/SubpixelScale, that is 1/64 unit.
	/// </summary>
	private const float SubpixelScale = 64f;
	/// <summary>
	/// Multiplies y in MapX when the font reports synthetic italic.
	/// </summary>
	private const float ItalicSkew = 0.21255493f;

	private readonly Font font;

	private readonly FontRenderContext renderContext;

	private readonly int[] glyphCodes;

	private readonly int[] charIndices;

	/// <summary>
	/// Holds x,y pairs: glyph i sits at slots 2i and 2i+1, and the final pen position fills the
	/// last two slots.
	/// </summary>
	private readonly float[] positions;

	/// <summary>
	/// A null context is replaced by one with anti-aliasing and fractional metrics off, so
	/// renderContext is never null.
	/// </summary>
	internal GlyphVector(Font font, FontRenderContext renderContext, int[] glyphCodes, int[] charIndices, float[] positions)
	{
		this.font = font;
		this.renderContext = renderContext ?? new FontRenderContext(null, isAntiAliased: false, usesFractionalMetrics: false);
		this.glyphCodes = glyphCodes;
		this.charIndices = charIndices;
		this.positions = positions;
	}

	/// <summary>
	/// The pen starts at the origin, and each glyph's x and y offsets are added after its position
	/// is stored; two glyphs advancing 10 and 12 give positions [0,0, 10,0, 22,0]. Character
	/// indices are simply 0 to n-1.
	/// </summary>
	internal static GlyphVector Create(Font font, FontRenderContext frc, int[] glyphCodes)
	{
		GlyphTransform transform = font.GetScaledGlyphStrike(frc);
		float[] positions = new float[glyphCodes.Length * 2 + 2];
		int[] charIndices = new int[glyphCodes.Length];
		float x = 0f;
		float y = 0f;
		for (int i = 0; i < glyphCodes.Length; i++)
		{
			positions[i * 2] = x;
			positions[i * 2 + 1] = y;
			charIndices[i] = i;
			x += transform.GetXOffset(glyphCodes[i]);
			y += transform.GetYOffset(glyphCodes[i]);
		}
		positions[glyphCodes.Length * 2] = x;
		positions[glyphCodes.Length * 2 + 1] = y;
		return new GlyphVector(font, frc, glyphCodes, charIndices, positions);
	}

	public Font GetFont()
	{
		return font;
	}

	public FontRenderContext GetFontRenderContext()
	{
		return renderContext;
	}

	public int GetNumGlyphs()
	{
		return glyphCodes.Length;
	}

	public int GetGlyphCode(int glyphIndex)
	{
		return glyphCodes[glyphIndex];
	}

	/// <summary>
	/// A null codeReturn is allocated with numEntries slots; Array.Copy throws when the requested
	/// range lies outside either array.
	/// </summary>
	public int[] GetGlyphCodes(int beginGlyphIndex, int numEntries, int[] codeReturn)
	{
		if (codeReturn == null)
		{
			codeReturn = new int[numEntries];
		}
		Array.Copy(glyphCodes, beginGlyphIndex, codeReturn, 0, numEntries);
		return codeReturn;
	}

	public int GetGlyphCharIndex(int glyphIndex)
	{
		return charIndices[glyphIndex];
	}

	public int[] GetGlyphCharIndices(int beginGlyphIndex, int numEntries, int[] codeReturn)
	{
		if (codeReturn == null)
		{
			codeReturn = new int[numEntries];
		}
		Array.Copy(charIndices, beginGlyphIndex, codeReturn, 0, numEntries);
		return codeReturn;
	}

	public Point2D GetGlyphPosition(int glyphIndex)
	{
		return new Point2D.Float(positions[glyphIndex * 2], positions[glyphIndex * 2 + 1]);
	}

	public void SetGlyphPosition(int glyphIndex, Point2D newPos)
	{
		positions[glyphIndex * 2] = (float)newPos.GetX();
		positions[glyphIndex * 2 + 1] = (float)newPos.GetY();
	}

	/// <summary>
	/// numEntries counts glyphs, so numEntries*2 floats are copied, starting at slot
	/// beginGlyphIndex*2.
	/// </summary>
	public float[] GetGlyphPositions(int beginGlyphIndex, int numEntries, float[] positionReturn)
	{
		if (positionReturn == null)
		{
			positionReturn = new float[numEntries * 2];
		}
		Array.Copy(positions, beginGlyphIndex * 2, positionReturn, 0, numEntries * 2);
		return positionReturn;
	}

	/// <summary>
	/// The advance comes from the scaled strike, while the bounds come from the outline built at
	/// the origin, so they ignore the glyph's stored position.
	/// </summary>
	public GlyphMetrics GetGlyphMetrics(int glyphIndex)
	{
		float advance = font.GetScaledGlyphStrike(renderContext).GetXOffset(glyphCodes[glyphIndex]);
		Rectangle2D visualBounds = BuildGlyphPath(glyphIndex, 0f, 0f).GetBounds2D();
		return new GlyphMetrics(advance, visualBounds, 0);
	}

	/// <summary>
	/// The horizontal extent runs from 0 to the trailing pen x, swapped when that is negative: a
	/// pen ending at -30 gives left -30 and width 30. Top is the negated LeftOffset(), and the
	/// height reaches TopOffset()+AdvanceWidth() of the unscaled strike.
	/// </summary>
	public Rectangle2D GetLogicalBounds()
	{
		GlyphTransform transform = font.GetGlyphStrike(renderContext);
		float left = 0f;
		float top = 0 - transform.LeftOffset();
		float right = 0f;
		float bottom = transform.TopOffset() + transform.AdvanceWidth();
		if (glyphCodes.Length != 0)
		{
			right = positions[^2];
		}
		if (right < left)
		{
			float swap = right;
			right = left;
			left = swap;
		}
		return new Rectangle2D.Float(left, top, right - left, bottom - top);
	}

	/// <summary>
	/// Glyphs with empty bounds are skipped. The first non-empty bounds object is then grown in
	/// place by Rectangle2D.Union, and with no such glyph an empty rectangle is returned.
	/// </summary>
	public Rectangle2D GetVisualBounds()
	{
		Rectangle2D union = null;
		for (int i = 0; i < glyphCodes.Length; i++)
		{
			Rectangle2D bounds = GetGlyphOutline(i).GetBounds2D();
			if (!bounds.IsEmpty())
			{
				if (union == null)
				{
					union = bounds;
					continue;
				}
				Rectangle2D.Union(union, bounds, union);
			}
		}
		return union ?? new Rectangle2D.Float();
	}

	public Shape GetGlyphOutline(int glyphIndex)
	{
		return BuildGlyphPath(glyphIndex, positions[glyphIndex * 2], positions[glyphIndex * 2 + 1]);
	}

	public Shape GetGlyphOutline(int glyphIndex, float x, float y)
	{
		return BuildGlyphPath(glyphIndex, positions[glyphIndex * 2] + x, positions[glyphIndex * 2 + 1] + y);
	}

	/// <summary>
	/// Subpaths are appended with connect set to false so each glyph's contours stay separate.
	/// </summary>
	public Shape GetOutline(float x, float y)
	{
		GeneralPath generalPath = new GeneralPath();
		for (int i = 0; i < glyphCodes.Length; i++)
		{
			generalPath.Append(GetGlyphOutline(i, x, y), connect: false);
		}
		return generalPath;
	}

	public Shape GetOutline()
	{
		return GetOutline(0f, 0f);
	}

	private GeneralPath BuildGlyphPath(int glyphIndex, float x, float y)
	{
		GlyphLayoutState state = default(GlyphLayoutState);
		state.OffsetX = x;
		state.OffsetY = y;
		GeneralPath generalPath = new GeneralPath();
		int glyphCode = glyphCodes[glyphIndex];
		// Ids 65534 and 65535, the latter being MissingGlyphId, yield an empty path.
		if ((glyphCode & 0xFFFE) == 65534)
		{
			return generalPath;
		}
		using SKFont skFont = new SKFont(font.nativeFont.Typeface(), font.GetGlyphStrike(renderContext).AdvanceScale());
		using SKPath skPath = skFont.GetGlyphPath((ushort)glyphCode);
		if (skPath == null)
		{
			return generalPath;
		}
		// Turns on the skew in MapX only for synthetic italic.
		state.Hinted = font.IsSyntheticItalic();
		SKPath.RawIterator iterator = skPath.CreateRawIterator();
		try
		{
			SKPoint[] points = new SKPoint[4];
			SKPathVerb verb;
			while ((verb = iterator.Next(points)) != SKPathVerb.Done)
			{
				switch (verb)
				{
				case SKPathVerb.Move:
					generalPath.MoveTo(MapX(points[0].X, points[0].Y, ref state), MapY(points[0].Y, ref state));
					break;
				case SKPathVerb.Line:
					generalPath.LineTo(MapX(points[1].X, points[1].Y, ref state), MapY(points[1].Y, ref state));
					break;
				case SKPathVerb.Quad:
					generalPath.QuadTo(MapX(points[1].X, points[1].Y, ref state), MapY(points[1].Y, ref state), MapX(points[2].X, points[2].Y, ref state), MapY(points[2].Y, ref state));
					break;
				case SKPathVerb.Cubic:
					generalPath.CurveTo(MapX(points[1].X, points[1].Y, ref state), MapY(points[1].Y, ref state), MapX(points[2].X, points[2].Y, ref state), MapY(points[2].Y, ref state), MapX(points[3].X, points[3].Y, ref state), MapY(points[3].Y, ref state));
					break;
				// A pow2 of 2 requests 1<<2 = 4 quads. The returned points begin with the conic's
				// start point, so control and end points are taken in pairs from index 1.
				case SKPathVerb.Conic:
				{
					SKPoint[] quads = SKPath.ConvertConicToQuads(points[0], points[1], points[2], iterator.ConicWeight(), 2);
					for (int i = 1; i + 1 < quads.Length; i += 2)
					{
						generalPath.QuadTo(MapX(quads[i].X, quads[i].Y, ref state), MapY(quads[i].Y, ref state), MapX(quads[i + 1].X, quads[i + 1].Y, ref state), MapY(quads[i + 1].Y, ref state));
					}
					break;
				}
				case SKPathVerb.Close:
					generalPath.ClosePath();
					break;
				}
			}
			return generalPath;
		}
		finally
		{
			iterator?.Dispose();
		}
	}

	/// <summary>
	/// Example: 1.30 becomes round(83.2)/64 = 83/64 = 1.296875.
	/// </summary>
	private static float Snap(float value)
	{
		return MathF.Round(value * SubpixelScale) / SubpixelScale;
	}

	/// <summary>
	/// The skew is applied before snapping and the offset after, so offsets are never quantized.
	/// For example, x 10 and y -100 give 31.255493, snapped to 2000/64 = 31.25, then OffsetX is
	/// added.
	/// </summary>
	private static float MapX(float x, float y, ref GlyphLayoutState state)
	{
		return Snap(state.Hinted ? (x - ItalicSkew * y) : x) + state.OffsetX;
	}

	private static float MapY(float y, ref GlyphLayoutState state)
	{
		return Snap(y) + state.OffsetY;
	}

	/// <summary>
	/// Carries the skew flag and the translation for one BuildGlyphPath call.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
	private struct GlyphLayoutState
	{
		public bool Hinted;
		public float OffsetX;
		public float OffsetY;
	}
}
