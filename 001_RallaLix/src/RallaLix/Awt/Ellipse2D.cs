namespace RallaLix.Awt;

/// <summary>
/// An ellipse inside its framing rectangle, drawn as four cubic quarter arcs.
/// </summary>
public abstract class Ellipse2D : RectangularShape
{
	/// <summary>
	/// Control-point distance, as a fraction of the radius, that makes a cubic follow a quarter
	/// circle most closely.
	/// </summary>
	private const double Kappa = 0.5522847498307933;

	public override bool Contains(double x, double y)
	{
		double w = GetWidth();
		double h = GetHeight();
		if (w <= 0.0 || h <= 0.0)
		{
			return false;
		}
		double nx = (x - GetX()) / w - 0.5;
		double ny = (y - GetY()) / h - 0.5;
		return nx * nx + ny * ny < 0.25;
	}

	/// <summary>
	/// Finds the point of the rectangle nearest the centre, in coordinates where the ellipse is
	/// the unit circle, and tests that point.
	/// </summary>
	public override bool Intersects(double x, double y, double w, double h)
	{
		double ew = GetWidth();
		double eh = GetHeight();
		if (w <= 0.0 || h <= 0.0 || ew <= 0.0 || eh <= 0.0)
		{
			return false;
		}
		double rx = ew / 2.0;
		double ry = eh / 2.0;
		double x0 = (x - (GetX() + rx)) / rx;
		double y0 = (y - (GetY() + ry)) / ry;
		double x1 = x0 + w / rx;
		double y1 = y0 + h / ry;
		double nx = x0 > 0.0 ? x0 : x1 < 0.0 ? x1 : 0.0;
		double ny = y0 > 0.0 ? y0 : y1 < 0.0 ? y1 : 0.0;
		return nx * nx + ny * ny < 1.0;
	}

	public override Rectangle2D GetBounds2D()
	{
		return new Rectangle2D.Double(GetX(), GetY(), GetWidth(), GetHeight());
	}

	/// <summary>
	/// Starts at the right end of the horizontal axis and runs through the bottom, left and top
	/// before closing.
	/// </summary>
	public override PathIterator GetPathIterator(AffineTransform at)
	{
		double rx = GetWidth() / 2.0;
		double ry = GetHeight() / 2.0;
		double cx = GetX() + rx;
		double cy = GetY() + ry;
		double kx = rx * Kappa;
		double ky = ry * Kappa;
		Path2D.Double path = new Path2D.Double();
		path.MoveTo(cx + rx, cy);
		path.CurveTo(cx + rx, cy + ky, cx + kx, cy + ry, cx, cy + ry);
		path.CurveTo(cx - kx, cy + ry, cx - rx, cy + ky, cx - rx, cy);
		path.CurveTo(cx - rx, cy - ky, cx - kx, cy - ry, cx, cy - ry);
		path.CurveTo(cx + kx, cy - ry, cx + rx, cy - ky, cx + rx, cy);
		path.ClosePath();
		return path.GetPathIterator(at);
	}

	public class Float : Ellipse2D
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Float()
		{
		}

		public Float(float x, float y, float w, float h)
		{
			this.x = x;
			this.y = y;
			width = w;
			height = h;
		}

		public override double GetX() => x;

		public override double GetY() => y;

		public override double GetWidth() => width;

		public override double GetHeight() => height;

		public override bool IsEmpty() => width <= 0f || height <= 0f;

		public override void SetFrame(double x, double y, double w, double h)
		{
			this.x = (float)x;
			this.y = (float)y;
			width = (float)w;
			height = (float)h;
		}
	}
}
