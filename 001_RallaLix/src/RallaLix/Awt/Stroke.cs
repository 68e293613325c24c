namespace RallaLix.Awt;

/// <summary>
/// Turns a shape into the outline that drawing it with a pen would cover.
/// </summary>
public interface Stroke
{
	Shape CreateStrokedShape(Shape p);
}
