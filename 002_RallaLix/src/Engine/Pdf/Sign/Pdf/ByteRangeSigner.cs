/*
 * Returns signature bytes computed over the given data.
 */
namespace RallaLix.Engine.Pdf.Sign.Pdf;

public interface ByteRangeSigner
{
	sbyte[] Sign(sbyte[] dataToHash);
}
