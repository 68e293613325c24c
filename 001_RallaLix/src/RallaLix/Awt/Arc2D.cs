namespace RallaLix.Awt;

/// <summary>
/// Part of the ellipse in the framing rectangle, from the start angle over the extent, both in
/// degrees counter-clockwise from the positive x axis as seen on screen. OPEN leaves the arc
/// unclosed, CHORD closes it with a straight line and PIE with two lines through the centre.
/// </summary>
public abstract class Arc2D : RectangularShape
{
	public const int OPEN = 0;
	public const int CHORD = 1;
	public const int PIE = 2;

	private readonly int type;

	protected Arc2D(int type)
	{
		if (type < OPEN || type > PIE)
		{
			throw new System.ArgumentException("invalid type for Arc: " + type);
		}
		this.type = type;
	}

	public abstract double GetAngleStart();

	public abstract double GetAngleExtent();

	public int GetArcType() => type;

	public override bool Contains(double x, double y)
	{
		return !IsEmpty() && ShapeHitTest.Contains(this, x, y);
	}

	public override bool Intersects(double x, double y, double w, double h)
	{
		return !IsEmpty() && ShapeHitTest.Intersects(this, x, y, w, h);
	}

	public override Rectangle2D GetBounds2D()
	{
		return new Path2D.Double(this).GetBounds2D();
	}

	/// <summary>
	/// The arc is cut into pieces of at most 90 degrees, each drawn as one cubic.
	/// </summary>
	public override PathIterator GetPathIterator(AffineTransform at)
	{
		double rx = GetWidth() / 2.0;
		double ry = GetHeight() / 2.0;
		double cx = GetX() + rx;
		double cy = GetY() + ry;
		double extent = System.Math.Max(-360.0, System.Math.Min(360.0, GetAngleExtent()));
		double start = GetAngleStart() * System.Math.PI / 180.0;
		int pieces = System.Math.Max(1, (int)System.Math.Ceiling(System.Math.Abs(extent) / 90.0));
		double step = extent * System.Math.PI / 180.0 / pieces;
		double k = 4.0 / 3.0 * System.Math.Tan(step / 4.0);
		Path2D.Double path = new Path2D.Double();
		if (IsEmpty())
		{
			return path.GetPathIterator(at);
		}
		if (type == PIE)
		{
			path.MoveTo(cx, cy);
			path.LineTo(cx + rx * System.Math.Cos(start), cy - ry * System.Math.Sin(start));
		}
		else
		{
			path.MoveTo(cx + rx * System.Math.Cos(start), cy - ry * System.Math.Sin(start));
		}
		for (int i = 0; i < pieces; i++)
		{
			double a0 = start + i * step;
			double a1 = a0 + step;
			double cos0 = System.Math.Cos(a0);
			double sin0 = System.Math.Sin(a0);
			double cos1 = System.Math.Cos(a1);
			double sin1 = System.Math.Sin(a1);
			path.CurveTo(cx + rx * (cos0 - k * sin0), cy - ry * (sin0 + k * cos0),
				cx + rx * (cos1 + k * sin1), cy - ry * (sin1 - k * cos1),
				cx + rx * cos1, cy - ry * sin1);
		}
		if (type != OPEN)
		{
			path.ClosePath();
		}
		return path.GetPathIterator(at);
	}

	public class Double : Arc2D
	{
		public double x;
		public double y;
		public double width;
		public double height;
		public double start;
		public double extent;

		public Double(double x, double y, double w, double h, double start, double extent, int type) : base(type)
		{
			this.x = x;
			this.y = y;
			width = w;
			height = h;
			this.start = start;
			this.extent = extent;
		}

		public override double GetX() => x;

		public override double GetY() => y;

		public override double GetWidth() => width;

		public override double GetHeight() => height;

		public override double GetAngleStart() => start;

		public override double GetAngleExtent() => extent;

		public override bool IsEmpty() => width <= 0.0 || height <= 0.0;

		public override void SetFrame(double x, double y, double w, double h)
		{
			this.x = x;
			this.y = y;
			width = w;
			height = h;
		}
	}
}
