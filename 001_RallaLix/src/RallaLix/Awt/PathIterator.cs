namespace RallaLix.Awt;

/// <summary>
/// Walks a shape one segment at a time. CurrentSegment fills the array with 0 to 3 points and
/// returns the segment kind.
/// </summary>
public interface PathIterator
{
	public const int WIND_EVEN_ODD = 0;
	public const int WIND_NON_ZERO = 1;
	public const int SEG_MOVETO = 0;
	public const int SEG_LINETO = 1;
	public const int SEG_QUADTO = 2;
	public const int SEG_CUBICTO = 3;
	public const int SEG_CLOSE = 4;

	int GetWindingRule();

	bool IsDone();

	void Next();

	int CurrentSegment(float[] coords);

	int CurrentSegment(double[] coords);
}
