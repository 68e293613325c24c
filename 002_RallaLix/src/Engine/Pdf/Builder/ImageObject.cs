namespace RallaLix.Engine.Pdf.Builder;

/// <summary>
/// An image XObject that a page can list in its resources.
/// </summary>
public interface ImageObject
{
}
