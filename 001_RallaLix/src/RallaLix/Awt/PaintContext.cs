namespace RallaLix.Awt;

/// <summary>
/// The pixels of a paint in device space, asked for one rectangle at a time.
/// </summary>
public interface PaintContext
{
	void Dispose();

	ColorModel GetColorModel();

	Raster GetRaster(int x, int y, int w, int h);
}
