namespace RallaLix.Awt;

/// <summary>
/// An operation from one BufferedImage to another; a null destination asks for a new one.
/// </summary>
public interface BufferedImageOp
{
	BufferedImage Filter(BufferedImage src, BufferedImage dst);
}
