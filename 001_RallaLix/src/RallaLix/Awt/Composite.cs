namespace RallaLix.Awt;

/// <summary>
/// Marks a rule for combining drawn pixels with those already on the surface.
/// </summary>
public interface Composite
{
}
