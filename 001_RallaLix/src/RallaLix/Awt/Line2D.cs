namespace RallaLix.Awt;

/// <summary>
/// A straight segment. It encloses no area, so Contains is always false.
/// </summary>
public abstract class Line2D : Shape, System.ICloneable
{
	public abstract double GetX1();

	public abstract double GetY1();

	public abstract double GetX2();

	public abstract double GetY2();

	public abstract Rectangle2D GetBounds2D();

	public Rectangle GetBounds()
	{
		return GetBounds2D().GetBounds();
	}

	public bool Contains(double x, double y)
	{
		return false;
	}

	public bool Intersects(double x, double y, double w, double h)
	{
		// The test runs on the segment itself, so a line that only passes through the rectangle
		// counts as intersecting it.
		return new Rectangle2D.Double(x, y, w, h).IntersectsLine(GetX1(), GetY1(), GetX2(), GetY2());
	}

	public PathIterator GetPathIterator(AffineTransform at)
	{
		return new LineIterator(this, at);
	}

	public PathIterator GetPathIterator(AffineTransform at, double flatness)
	{
		// Flatness is ignored because a line has no curves to flatten; both overloads walk the
		// same two points.
		return new LineIterator(this, at);
	}

	public object Clone()
	{
		// A shallow copy. The Float subclass holds only float fields, so the copy does not share
		// state with the original.
		return MemberwiseClone();
	}

	/// <summary>
	/// Orders the end points so width and height are never negative. Example: (5,2) to (1,7) gives
	/// x=1, y=2, w=4, h=5.
	/// </summary>
	private static Rectangle2D Bounds(double x1, double y1, double x2, double y2)
	{
		double x = System.Math.Min(x1, x2);
		double y = System.Math.Min(y1, y2);
		return new Rectangle2D.Double(x, y, System.Math.Max(x1, x2) - x, System.Math.Max(y1, y2) - y);
	}

	private sealed class LineIterator : PathSegments
	{
		private readonly Line2D line;
		private int index;

		public LineIterator(Line2D line, AffineTransform at) : base(at)
		{
			this.line = line;
		}

		public override int GetWindingRule() => PathIterator.WIND_NON_ZERO;

		/// <summary>
		/// Two steps: index 0 moves to the first end point, index 1 draws a line to the second.
		/// </summary>
		public override bool IsDone() => index > 1;

		public override void Next()
		{
			index++;
		}

		protected override int CurrentSegment(double[] coords)
		{
			coords[0] = index == 0 ? line.GetX1() : line.GetX2();
			coords[1] = index == 0 ? line.GetY1() : line.GetY2();
			return index == 0 ? PathIterator.SEG_MOVETO : PathIterator.SEG_LINETO;
		}
	}

	public class Float : Line2D
	{
		public float x1;
		public float y1;
		public float x2;
		public float y2;

		public Float()
		{
		}

		public Float(float x1, float y1, float x2, float y2)
		{
			this.x1 = x1;
			this.y1 = y1;
			this.x2 = x2;
			this.y2 = y2;
		}

		public override double GetX1() => x1;

		public override double GetY1() => y1;

		public override double GetX2() => x2;

		public override double GetY2() => y2;

		public override Rectangle2D GetBounds2D() => Bounds(x1, y1, x2, y2);
	}
}
