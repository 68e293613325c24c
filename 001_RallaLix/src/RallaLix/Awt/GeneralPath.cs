namespace RallaLix.Awt;

/// <summary>
/// A float-precision path, the form most callers build outlines in.
/// </summary>
public sealed class GeneralPath : Path2D.Float
{
	public GeneralPath() : base(WIND_NON_ZERO)
	{
	}

	public GeneralPath(int rule) : base(rule)
	{
	}

	public GeneralPath(int rule, int initialCapacity) : base(rule, initialCapacity)
	{
	}

	public GeneralPath(Shape s) : base(s, null)
	{
	}
}
