namespace RallaLix.Awt;

/// <summary>
/// An image whose pixels are already at hand, such as a BufferedImage.
/// </summary>
public interface RenderedImage
{
}
