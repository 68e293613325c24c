using Adapters;
using SkiaSharp;

namespace RallaLix.Awt;

/// <summary>
/// Hit tests for any shape, done on its outline as a Skia path with the shape's winding rule.
/// </summary>
internal static class ShapeHitTest
{
	/// <summary>
	/// True when the point lies inside the shape.
	/// </summary>
	internal static bool Contains(Shape shape, double x, double y)
	{
		using SKPath path = PathConverter.ToSkPath(shape, null);
		return path.Contains((float)x, (float)y);
	}

	/// <summary>
	/// True when the inside of the shape and the rectangle share an area; touching along an edge
	/// does not count.
	/// </summary>
	internal static bool Intersects(Shape shape, double x, double y, double w, double h)
	{
		if (w <= 0 || h <= 0)
		{
			return false;
		}
		using SKPath path = PathConverter.ToSkPath(shape, null);
		using SKPath rect = new SKPath();
		rect.AddRect(new SKRect((float)x, (float)y, (float)(x + w), (float)(y + h)));
		using SKPath result = path.Op(rect, SKPathOp.Intersect);
		return result != null && !result.IsEmpty && result.TightBounds.Width > 0 && result.TightBounds.Height > 0;
	}
}
