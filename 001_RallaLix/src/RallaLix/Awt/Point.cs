namespace RallaLix.Awt;

/// <summary>
/// A location on the integer grid; SetLocation with doubles rounds to the nearest integer.
/// </summary>
public class Point : Point2D
{
	public int x;
	public int y;

	public Point()
	{
	}

	public Point(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public override double GetX() => x;

	public override double GetY() => y;

	public override void SetLocation(double x, double y)
	{
		this.x = (int)System.Math.Floor(x + 0.5);
		this.y = (int)System.Math.Floor(y + 0.5);
	}

	public override string ToString() => "Point[x=" + x + ",y=" + y + "]";
}
