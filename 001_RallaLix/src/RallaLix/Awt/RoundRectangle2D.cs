namespace RallaLix.Awt;

/// <summary>
/// A rectangle with elliptic corners; the arc width and height are the full size of the corner
/// ellipse, clamped to the rectangle.
/// </summary>
public abstract class RoundRectangle2D : RectangularShape
{
	/// <summary>
	/// Fraction of the corner radius at which the Bézier control points sit along each tangent.
	/// </summary>
	private const double Kappa = 0.5522847498307933;

	public abstract double GetArcWidth();

	public abstract double GetArcHeight();

	public override bool Contains(double x, double y)
	{
		if (IsEmpty())
		{
			return false;
		}
		double x0 = GetX();
		double y0 = GetY();
		double x1 = x0 + GetWidth();
		double y1 = y0 + GetHeight();
		if (x < x0 || y < y0 || x >= x1 || y >= y1)
		{
			return false;
		}
		// Negative arc sizes count by their magnitude, and oversized arcs are clamped, so rx is at
		// most half the width.
		double rx = System.Math.Min(GetWidth(), System.Math.Abs(GetArcWidth())) / 2.0;
		double ry = System.Math.Min(GetHeight(), System.Math.Abs(GetArcHeight())) / 2.0;
		// Only a point in one of the corner boxes can fall outside the rounded corner.
		double cx = x < x0 + rx ? x0 + rx : x >= x1 - rx ? x1 - rx : x;
		double cy = y < y0 + ry ? y0 + ry : y >= y1 - ry ? y1 - ry : y;
		// x or y left unclamped puts the point in a straight band along an edge. A zero arc always
		// leaves cx equal to x, so the division below never meets a zero radius.
		if (cx == x || cy == y)
		{
			return true;
		}
		// The point is inside when its distance from the corner ellipse's centre, scaled by the
		// radii, is at most 1. Example: rx=ry=2 with offset (1.5,1.5) gives 0.5625+0.5625=1.125,
		// which is outside.
		double nx = (x - cx) / rx;
		double ny = (y - cy) / ry;
		return nx * nx + ny * ny <= 1.0;
	}

	public override bool Intersects(double x, double y, double w, double h)
	{
		// An empty shape never intersects; any other shape is tested on its converted outline.
		return !IsEmpty() && ShapeHitTest.Intersects(this, x, y, w, h);
	}

	public override Rectangle2D GetBounds2D()
	{
		return new Rectangle2D.Double(GetX(), GetY(), GetWidth(), GetHeight());
	}

	/// <summary>
	/// Starts below the top-left corner and runs down the left side, then around counter-clockwise
	/// on screen, closing at the start.
	/// </summary>
	public override PathIterator GetPathIterator(AffineTransform at)
	{
		double x0 = GetX();
		double y0 = GetY();
		double w = System.Math.Max(GetWidth(), 0.0);
		double h = System.Math.Max(GetHeight(), 0.0);
		double x1 = x0 + w;
		double y1 = y0 + h;
		double rx = System.Math.Min(w, System.Math.Abs(GetArcWidth())) / 2.0;
		double ry = System.Math.Min(h, System.Math.Abs(GetArcHeight())) / 2.0;
		double kx = rx * Kappa;
		double ky = ry * Kappa;
		Path2D.Double path = new Path2D.Double();
		// A negative width or height gives an empty path. A zero size still gives a degenerate
		// outline, because w and h are clamped above.
		if (GetWidth() < 0 || GetHeight() < 0)
		{
			return path.GetPathIterator(at);
		}
		path.MoveTo(x0, y0 + ry);
		path.LineTo(x0, y1 - ry);
		// Each corner is one cubic whose control points sit kx or ky from its ends, along the
		// sides.
		path.CurveTo(x0, y1 - ry + ky, x0 + rx - kx, y1, x0 + rx, y1);
		path.LineTo(x1 - rx, y1);
		path.CurveTo(x1 - rx + kx, y1, x1, y1 - ry + ky, x1, y1 - ry);
		path.LineTo(x1, y0 + ry);
		path.CurveTo(x1, y0 + ry - ky, x1 - rx + kx, y0, x1 - rx, y0);
		path.LineTo(x0 + rx, y0);
		path.CurveTo(x0 + rx - kx, y0, x0, y0 + ry - ky, x0, y0 + ry);
		path.ClosePath();
		return path.GetPathIterator(at);
	}

	public class Float : RoundRectangle2D
	{
		public float x;
		public float y;
		public float width;
		public float height;
		public float arcwidth;
		public float archeight;

		public Float()
		{
		}

		public Float(float x, float y, float w, float h, float arcw, float arch)
		{
			this.x = x;
			this.y = y;
			width = w;
			height = h;
			arcwidth = arcw;
			archeight = arch;
		}

		public override double GetX() => x;

		public override double GetY() => y;

		public override double GetWidth() => width;

		public override double GetHeight() => height;

		public override double GetArcWidth() => arcwidth;

		public override double GetArcHeight() => archeight;

		public override bool IsEmpty() => width <= 0f || height <= 0f;

		/// <summary>
		/// The arc sizes are left as they were.
		/// </summary>
		public override void SetFrame(double x, double y, double w, double h)
		{
			this.x = (float)x;
			this.y = (float)y;
			width = (float)w;
			height = (float)h;
		}
	}
}
