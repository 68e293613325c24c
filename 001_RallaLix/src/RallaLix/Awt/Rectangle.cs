namespace RallaLix.Awt;

/// <summary>
/// A rectangle on the integer grid, with its corner and size in public fields.
/// </summary>
public class Rectangle : Rectangle2D
{
	public int x;
	public int y;
	public int width;
	public int height;

	public Rectangle()
	{
	}

	public Rectangle(int x, int y, int width, int height)
	{
		this.x = x;
		this.y = y;
		this.width = width;
		this.height = height;
	}

	public override double GetX() => x;

	public override double GetY() => y;

	public override double GetWidth() => width;

	public override double GetHeight() => height;

	public override bool IsEmpty() => width <= 0 || height <= 0;

	public override Rectangle GetBounds() => new Rectangle(x, y, width, height);

	public override Rectangle2D GetBounds2D() => new Rectangle(x, y, width, height);

	public void SetBounds(int x, int y, int width, int height)
	{
		this.x = x;
		this.y = y;
		this.width = width;
		this.height = height;
	}

	/// <summary>
	/// Rounds outward to the smallest integer rectangle that holds the given one.
	/// </summary>
	public override void SetRect(double x, double y, double width, double height)
	{
		double x0 = System.Math.Floor(x);
		double y0 = System.Math.Floor(y);
		double x1 = System.Math.Ceiling(x + width);
		double y1 = System.Math.Ceiling(y + height);
		SetBounds((int)x0, (int)y0, (int)(x1 - x0), (int)(y1 - y0));
	}

	/// <summary>
	/// The overlap of both rectangles; when they do not overlap the size comes out zero or
	/// negative.
	/// </summary>
	public Rectangle Intersection(Rectangle r)
	{
		int x1 = System.Math.Max(x, r.x);
		int y1 = System.Math.Max(y, r.y);
		int x2 = System.Math.Min(x + width, r.x + r.width);
		int y2 = System.Math.Min(y + height, r.y + r.height);
		return new Rectangle(x1, y1, x2 - x1, y2 - y1);
	}

	public Rectangle Union(Rectangle r)
	{
		int x1 = System.Math.Min(x, r.x);
		int y1 = System.Math.Min(y, r.y);
		int x2 = System.Math.Max(x + width, r.x + r.width);
		int y2 = System.Math.Max(y + height, r.y + r.height);
		return new Rectangle(x1, y1, x2 - x1, y2 - y1);
	}

	public override int Outcode(double x, double y)
	{
		return OutcodeOf(this.x, this.y, width, height, x, y);
	}

	public override Rectangle2D CreateIntersection(Rectangle2D r)
	{
		if (r is Rectangle rect)
		{
			return Intersection(rect);
		}
		Rectangle2D dest = new Rectangle2D.Double();
		Intersect(this, r, dest);
		return dest;
	}

	public override Rectangle2D CreateUnion(Rectangle2D r)
	{
		if (r is Rectangle rect)
		{
			return Union(rect);
		}
		Rectangle2D dest = new Rectangle2D.Double();
		Union(this, r, dest);
		return dest;
	}

	public override string ToString() => "Rectangle[x=" + x + ",y=" + y + ",width=" + width + ",height=" + height + "]";
}
