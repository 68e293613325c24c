namespace RallaLix.Awt;

/// <summary>
/// How much of an image or paint can be transparent: OPAQUE, BITMASK (fully on or off) or
/// TRANSLUCENT.
/// </summary>
public interface Transparency
{
	public const int OPAQUE = 1;
	public const int BITMASK = 2;
	public const int TRANSLUCENT = 3;

	int GetTransparency();
}
