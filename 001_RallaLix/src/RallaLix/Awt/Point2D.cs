namespace RallaLix.Awt;

/// <summary>
/// A location in user space; Float and Double keep the coordinates in public fields.
/// </summary>
public abstract class Point2D : System.ICloneable
{
	public abstract double GetX();

	public abstract double GetY();

	public abstract void SetLocation(double x, double y);

	public virtual object Clone()
	{
		return MemberwiseClone();
	}

	public override bool Equals(object obj)
	{
		// Compares the coordinates as doubles, so a Point and a Point2D.Double at the same place
		// are equal. NaN coordinates never compare equal.
		return obj is Point2D p && GetX() == p.GetX() && GetY() == p.GetY();
	}

	public override int GetHashCode()
	{
		return System.HashCode.Combine(GetX(), GetY());
	}

	public class Float : Point2D
	{
		public float x;
		public float y;

		public Float()
		{
		}

		public Float(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public override double GetX() => x;

		public override double GetY() => y;

		public override void SetLocation(double x, double y)
		{
			// Narrows to float, so precision beyond float is lost.
			this.x = (float)x;
			this.y = (float)y;
		}

		public override string ToString() => "Point2D.Float[" + x + ", " + y + "]";
	}

	public class Double : Point2D
	{
		public double x;
		public double y;

		public Double()
		{
		}

		public Double(double x, double y)
		{
			this.x = x;
			this.y = y;
		}

		public override double GetX() => x;

		public override double GetY() => y;

		public override void SetLocation(double x, double y)
		{
			this.x = x;
			this.y = y;
		}

		public override string ToString() => "Point2D.Double[" + x + ", " + y + "]";
	}
}
