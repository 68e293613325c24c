using System;
using System.Collections.Generic;

namespace Adapters;

/// <summary>
/// Glyph outlines for drawing without fractional metrics: the outline at the requested size with
/// its horizontal edges moved onto whole pixels, so stems and flat tops and bottoms render sharp.
/// Only y is fitted; x keeps its exact positions.
/// </summary>
internal static class SlantedOutlineSource
{
	/// <summary>
	/// size is in 26.6 like the outline. An edge is a straight segment between two on-curve points
	/// of equal y; each edge y is rounded to a multiple of 64, and every other y is interpolated
	/// between the nearest edges below and above it (or shifted with the outermost edge).
	/// </summary>
	internal static GlyphMaskRasterizer.Outline GetFittedGlyph(CffFont font, int glyphIndex, long size)
	{
		GlyphMaskRasterizer.Outline outline = font.GetGlyph(glyphIndex, size);
		if (outline == null || outline.PointCount() == 0)
		{
			return outline;
		}
		SortedSet<long> edgeSet = new SortedSet<long>();
		int start = 0;
		foreach (int end in outline.ContourEnds)
		{
			for (int i = start; i <= end; i++)
			{
				int j = i == end ? start : i + 1;
				if (outline.PointTags[i] == GlyphMaskRasterizer.OnCurveTag && outline.PointTags[j] == GlyphMaskRasterizer.OnCurveTag
					&& outline.YCoords[i] == outline.YCoords[j] && outline.XCoords[i] != outline.XCoords[j])
				{
					edgeSet.Add(outline.YCoords[i]);
				}
			}
			start = end + 1;
		}
		if (edgeSet.Count == 0)
		{
			return outline;
		}
		long[] from = new long[edgeSet.Count];
		edgeSet.CopyTo(from);
		long[] to = new long[from.Length];
		for (int k = 0; k < from.Length; k++)
		{
			to[k] = (from[k] + 32) & ~63L;
		}
		for (int i = 0; i < outline.PointCount(); i++)
		{
			outline.YCoords[i] = Fit(outline.YCoords[i], from, to);
		}
		return outline;
	}

	private static long Fit(long y, long[] from, long[] to)
	{
		int last = from.Length - 1;
		if (y <= from[0])
		{
			return y + to[0] - from[0];
		}
		if (y >= from[last])
		{
			return y + to[last] - from[last];
		}
		int k = Array.BinarySearch(from, y);
		if (k >= 0)
		{
			return to[k];
		}
		int hi = ~k;
		int lo = hi - 1;
		return to[lo] + (y - from[lo]) * (to[hi] - to[lo]) / (from[hi] - from[lo]);
	}
}
