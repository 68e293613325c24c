namespace RallaLix.Awt;

/// <summary>
/// Base of the shape iterators: the subclass copies the untransformed points of the current
/// segment, and this class maps them through the optional transform.
/// </summary>
internal abstract class PathSegments : PathIterator
{
	private readonly AffineTransform transform;

	protected PathSegments(AffineTransform at)
	{
		transform = at;
	}

	/// <summary>
	/// Number of points a segment of this type carries: one for move and line, two for quad, three
	/// for cubic and none for close.
	/// </summary>
	internal static int PointCount(int type)
	{
		switch (type)
		{
			case PathIterator.SEG_MOVETO:
			case PathIterator.SEG_LINETO:
				return 1;
			case PathIterator.SEG_QUADTO:
				return 2;
			case PathIterator.SEG_CUBICTO:
				return 3;
			default:
				return 0;
		}
	}

	public abstract int GetWindingRule();

	public abstract bool IsDone();

	public abstract void Next();

	protected abstract int CurrentSegment(double[] coords);

	int PathIterator.CurrentSegment(double[] coords)
	{
		int type = CurrentSegment(coords);
		if (transform != null)
		{
			transform.Transform(coords, 0, coords, 0, PointCount(type));
		}
		return type;
	}

	int PathIterator.CurrentSegment(float[] coords)
	{
		double[] d = new double[6];
		int type = ((PathIterator)this).CurrentSegment(d);
		for (int i = 0; i < PointCount(type) * 2; i++)
		{
			coords[i] = (float)d[i];
		}
		return type;
	}
}
