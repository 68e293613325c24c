namespace RallaLix.Awt;

/// <summary>
/// A rectangle given by its top-left corner, width and height. A rectangle with a width or
/// height of zero or less is empty.
/// </summary>
public abstract class Rectangle2D : RectangularShape
{
	public const int OUT_LEFT = 1;
	public const int OUT_TOP = 2;
	public const int OUT_RIGHT = 4;
	public const int OUT_BOTTOM = 8;

	public abstract void SetRect(double x, double y, double w, double h);

	/// <summary>
	/// Bit mask of the sides of this rectangle that the point lies beyond.
	/// </summary>
	public abstract int Outcode(double x, double y);

	public abstract Rectangle2D CreateIntersection(Rectangle2D r);

	public abstract Rectangle2D CreateUnion(Rectangle2D r);

	public override void SetFrame(double x, double y, double w, double h)
	{
		SetRect(x, y, w, h);
	}

	public override Rectangle2D GetBounds2D()
	{
		return (Rectangle2D)Clone();
	}

	public override bool Contains(double x, double y)
	{
		double x0 = GetX();
		double y0 = GetY();
		// Half-open: the left and top edges are inside, the right and bottom edges are not. With
		// x0=0 and width 4, x=4 is outside.
		return x >= x0 && y >= y0 && x < x0 + GetWidth() && y < y0 + GetHeight();
	}

	public override bool Intersects(double x, double y, double w, double h)
	{
		// An empty rectangle on either side never intersects, even where the corners overlap.
		if (IsEmpty() || w <= 0 || h <= 0)
		{
			return false;
		}
		double x0 = GetX();
		double y0 = GetY();
		// The comparisons are strict, so rectangles that only share an edge do not intersect.
		return x + w > x0 && y + h > y0 && x < x0 + GetWidth() && y < y0 + GetHeight();
	}

	/// <summary>
	/// True when the segment from (x1,y1) to (x2,y2) crosses or lies inside this rectangle.
	/// </summary>
	public bool IntersectsLine(double x1, double y1, double x2, double y2)
	{
		int out1, out2;
		// An end point inside the rectangle or on its edge settles the test, because Outcode
		// counts the edges as inside.
		if ((out2 = Outcode(x2, y2)) == 0)
		{
			return true;
		}
		// Clipping loop: the first end point is moved onto the edge it lies beyond until it is
		// inside, or until both points lie beyond one side.
		while ((out1 = Outcode(x1, y1)) != 0)
		{
			// Both ends lie beyond the same side, so the segment cannot reach the rectangle.
			if ((out1 & out2) != 0)
			{
				return false;
			}
			if ((out1 & (OUT_LEFT | OUT_RIGHT)) != 0)
			{
				double x = GetX();
				if ((out1 & OUT_RIGHT) != 0)
				{
					x += GetWidth();
				}
				// x2 - x1 is never zero here. out1 has a horizontal bit that out2 lacks, which
				// puts the two ends on different sides of that edge.
				y1 = y1 + (x - x1) * (y2 - y1) / (x2 - x1);
				x1 = x;
			}
			else
			{
				double y = GetY();
				if ((out1 & OUT_BOTTOM) != 0)
				{
					y += GetHeight();
				}
				x1 = x1 + (y - y1) * (x2 - x1) / (y2 - y1);
				y1 = y;
			}
		}
		return true;
	}

	/// <summary>
	/// Writes the overlap of src1 and src2 into dest; without overlap the size comes out negative.
	/// </summary>
	public static void Intersect(Rectangle2D src1, Rectangle2D src2, Rectangle2D dest)
	{
		// dest may be src1 or src2, since all four extremes are read before dest is written.
		// Example: (0,0,4,4) and (2,2,4,4) give (2,2,2,2).
		double x1 = System.Math.Max(src1.GetMinX(), src2.GetMinX());
		double y1 = System.Math.Max(src1.GetMinY(), src2.GetMinY());
		double x2 = System.Math.Min(src1.GetMaxX(), src2.GetMaxX());
		double y2 = System.Math.Min(src1.GetMaxY(), src2.GetMaxY());
		dest.SetFrame(x1, y1, x2 - x1, y2 - y1);
	}

	public static void Union(Rectangle2D src1, Rectangle2D src2, Rectangle2D dest)
	{
		double x1 = System.Math.Min(src1.GetMinX(), src2.GetMinX());
		double y1 = System.Math.Min(src1.GetMinY(), src2.GetMinY());
		double x2 = System.Math.Max(src1.GetMaxX(), src2.GetMaxX());
		double y2 = System.Math.Max(src1.GetMaxY(), src2.GetMaxY());
		dest.SetFrameFromDiagonal(x1, y1, x2, y2);
	}

	public void Add(Rectangle2D r)
	{
		// Grows this rectangle in place so it also covers r.
		double x1 = System.Math.Min(GetMinX(), r.GetMinX());
		double x2 = System.Math.Max(GetMaxX(), r.GetMaxX());
		double y1 = System.Math.Min(GetMinY(), r.GetMinY());
		double y2 = System.Math.Max(GetMaxY(), r.GetMaxY());
		SetRect(x1, y1, x2 - x1, y2 - y1);
	}

	/// <summary>
	/// The outline runs clockwise from the top-left corner and is closed; a negative size gives
	/// no segments.
	/// </summary>
	public override PathIterator GetPathIterator(AffineTransform at)
	{
		return new RectIterator(this, at);
	}

	public override bool Equals(object obj)
	{
		return obj is Rectangle2D r && GetX() == r.GetX() && GetY() == r.GetY() && GetWidth() == r.GetWidth() && GetHeight() == r.GetHeight();
	}

	public override int GetHashCode()
	{
		return System.HashCode.Combine(GetX(), GetY(), GetWidth(), GetHeight());
	}

	private sealed class RectIterator : PathSegments
	{
		private readonly double x, y, w, h;
		private int index;

		public RectIterator(Rectangle2D r, AffineTransform at) : base(at)
		{
			x = r.GetX();
			y = r.GetY();
			w = r.GetWidth();
			h = r.GetHeight();
			// A negative width or height yields no segments at all. A zero size still yields a
			// degenerate outline.
			if (w < 0 || h < 0)
			{
				index = 6;
			}
		}

		public override int GetWindingRule() => PathIterator.WIND_NON_ZERO;

		/// <summary>
		/// Six steps: a move to the top-left corner, four lines (the fourth returns to the start),
		/// then a close.
		/// </summary>
		public override bool IsDone() => index > 5;

		public override void Next()
		{
			index++;
		}

		protected override int CurrentSegment(double[] coords)
		{
			if (index == 5)
			{
				return PathIterator.SEG_CLOSE;
			}
			// Indexes 1 and 2 sit on the right edge, and indexes 2 and 3 on the bottom edge.
			coords[0] = index == 1 || index == 2 ? x + w : x;
			coords[1] = index == 2 || index == 3 ? y + h : y;
			return index == 0 ? PathIterator.SEG_MOVETO : PathIterator.SEG_LINETO;
		}
	}

	public class Float : Rectangle2D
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
			SetRect(x, y, w, h);
		}

		public override double GetX() => x;

		public override double GetY() => y;

		public override double GetWidth() => width;

		public override double GetHeight() => height;

		public override bool IsEmpty() => width <= 0f || height <= 0f;

		public void SetRect(float x, float y, float w, float h)
		{
			this.x = x;
			this.y = y;
			width = w;
			height = h;
		}

		public override void SetRect(double x, double y, double w, double h)
		{
			this.x = (float)x;
			this.y = (float)y;
			width = (float)w;
			height = (float)h;
		}

		public override int Outcode(double x, double y)
		{
			return OutcodeOf(this.x, this.y, width, height, x, y);
		}

		public override Rectangle2D GetBounds2D()
		{
			return new Float(x, y, width, height);
		}

		public override Rectangle2D CreateIntersection(Rectangle2D r)
		{
			// The result stays in float only when both rectangles are Float; otherwise it widens
			// to double.
			Rectangle2D dest = r is Float ? new Float() : new Rectangle2D.Double();
			Intersect(this, r, dest);
			return dest;
		}

		public override Rectangle2D CreateUnion(Rectangle2D r)
		{
			Rectangle2D dest = r is Float ? new Float() : new Rectangle2D.Double();
			Union(this, r, dest);
			return dest;
		}

		public override string ToString() => "Rectangle2D.Float[x=" + x + ",y=" + y + ",w=" + width + ",h=" + height + "]";
	}

	public class Double : Rectangle2D
	{
		public double x;
		public double y;
		public double width;
		public double height;

		public Double()
		{
		}

		public Double(double x, double y, double w, double h)
		{
			SetRect(x, y, w, h);
		}

		public override double GetX() => x;

		public override double GetY() => y;

		public override double GetWidth() => width;

		public override double GetHeight() => height;

		public override bool IsEmpty() => width <= 0.0 || height <= 0.0;

		public override void SetRect(double x, double y, double w, double h)
		{
			this.x = x;
			this.y = y;
			width = w;
			height = h;
		}

		public override int Outcode(double x, double y)
		{
			return OutcodeOf(this.x, this.y, width, height, x, y);
		}

		public override Rectangle2D GetBounds2D()
		{
			return new Double(x, y, width, height);
		}

		public override Rectangle2D CreateIntersection(Rectangle2D r)
		{
			Rectangle2D dest = new Double();
			Intersect(this, r, dest);
			return dest;
		}

		public override Rectangle2D CreateUnion(Rectangle2D r)
		{
			Rectangle2D dest = new Double();
			Union(this, r, dest);
			return dest;
		}

		public override string ToString() => "Rectangle2D.Double[x=" + x + ",y=" + y + ",w=" + width + ",h=" + height + "]";
	}

	/// <summary>
	/// A width or height of zero or less marks every point as beyond both sides on that axis, so
	/// nothing is inside. Unlike Contains, a point on the right or bottom edge gives no bit.
	/// Example: for (0,0,10,10), the point (-1,12) gives OUT_LEFT | OUT_BOTTOM = 9.
	/// </summary>
	internal static int OutcodeOf(double rx, double ry, double rw, double rh, double x, double y)
	{
		int outcode = 0;
		if (rw <= 0)
		{
			outcode |= OUT_LEFT | OUT_RIGHT;
		}
		else if (x < rx)
		{
			outcode |= OUT_LEFT;
		}
		else if (x > rx + rw)
		{
			outcode |= OUT_RIGHT;
		}
		if (rh <= 0)
		{
			outcode |= OUT_TOP | OUT_BOTTOM;
		}
		else if (y < ry)
		{
			outcode |= OUT_TOP;
		}
		else if (y > ry + rh)
		{
			outcode |= OUT_BOTTOM;
		}
		return outcode;
	}
}
