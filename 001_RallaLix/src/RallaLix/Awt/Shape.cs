namespace RallaLix.Awt;

/// <summary>
/// A closed outline that can report its bounds, answer hit tests and hand out its segments.
/// </summary>
public interface Shape
{
	Rectangle GetBounds();

	Rectangle2D GetBounds2D();

	bool Contains(double x, double y);

	bool Intersects(double x, double y, double w, double h);

	PathIterator GetPathIterator(AffineTransform at);

	PathIterator GetPathIterator(AffineTransform at, double flatness);
}
