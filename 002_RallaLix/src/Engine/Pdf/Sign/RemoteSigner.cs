/*
 * Signs data with the algorithm named by a JCA signature algorithm string.
 */
namespace RallaLix.Engine.Pdf.Sign;

public interface RemoteSigner
{
	sbyte[] Sign(sbyte[] dataToSign, string jcaSignatureAlgorithm);
}
