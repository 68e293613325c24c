namespace RallaLix.Awt;

/// <summary>
/// Told about image loading progress; returns false once it needs no more updates.
/// </summary>
public interface ImageObserver
{
	bool ImageUpdate(Image img, int infoflags, int x, int y, int width, int height);
}
