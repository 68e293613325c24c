namespace RallaLix.Awt;

/// <summary>
/// A source of image pixels, such as MemoryImageSource.
/// </summary>
public interface ImageProducer
{
}
