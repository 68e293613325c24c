namespace RallaLix.Awt;

/// <summary>
/// A source of colour for filling: it hands out a PaintContext that gives the pixels of a device
/// area.
/// </summary>
public interface Paint : Transparency
{
	PaintContext CreateContext(ColorModel cm, Rectangle deviceBounds, Rectangle2D userBounds, AffineTransform xform, RenderingHints hints);
}
