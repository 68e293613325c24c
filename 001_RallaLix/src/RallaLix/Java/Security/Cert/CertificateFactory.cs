using System.Security.Cryptography.X509Certificates;
using RallaLix.Java.Io;
namespace RallaLix.Java.Security.Cert;

/// <summary>
/// Shim for <c>java.security.cert.CertificateFactory</c> supporting X.509.
/// </summary>
public sealed class CertificateFactory
{
    /// <summary>Returns a CertificateFactory for the specified type.</summary>
    public static CertificateFactory GetInstance(string type) => new CertificateFactory();

    /// <summary>Generates a Certificate by reading data from the given stream.</summary>
    public Certificate GenerateCertificate(InputStream input)
    {
        // The whole stream is buffered and one certificate is built from it. Parse failures
        // propagate as the CryptographicException from X509Certificate2.
        MemoryStream ms = new MemoryStream();
        input.AsStream().CopyTo(ms);
        return new X509Certificate(new X509Certificate2(ms.ToArray()));
    }
}
