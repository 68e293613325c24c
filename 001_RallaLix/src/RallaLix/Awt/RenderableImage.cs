namespace RallaLix.Awt;

/// <summary>
/// An image that is rendered on demand at a given resolution.
/// </summary>
public interface RenderableImage
{
}
