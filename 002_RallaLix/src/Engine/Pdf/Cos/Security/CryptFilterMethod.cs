/*
 * Crypt filter methods: none, RC4, and the PDF AES variants AESV2 and AESV3.
 */
namespace RallaLix.Engine.Pdf.Cos.Security;

public enum CryptFilterMethod
{
	NONE,
	RC4,
	AESV2,
	AESV3
}
