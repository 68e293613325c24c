/*
 * Holds the SSLSocketFactory and HostnameVerifier set by the caller and turns them into a
 * RemoteCertificateValidationCallback. When the factory has an X509TrustManager, that manager
 * decides whether the chain is trusted; otherwise the platform's own policy errors decide. A host
 * name mismatch is accepted only if the verifier approves.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Security.Cert;
using System;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using static ja.Messages;
using X509Certificate = System.Security.Cryptography.X509Certificates.X509Certificate;
using JavaX509Certificate = RallaLix.Java.Security.Cert.X509Certificate;

namespace RallaLix.Java.Net.Ssl
{
  public class HttpsURLConnection : HttpURLConnection
  {
    private SSLSocketFactory sslSocketFactory;
    private HostnameVerifier hostnameVerifier;

    public HttpsURLConnection(URL url) : base(url) { }

    public void SetSSLSocketFactory(SSLSocketFactory sf)
    {
      sslSocketFactory = sf ?? throw new IllegalArgumentException(iz());
    }

    public SSLSocketFactory GetSSLSocketFactory()
    {
      return sslSocketFactory;
    }

    public void SetHostnameVerifier(HostnameVerifier v)
    {
      hostnameVerifier = v ?? throw new IllegalArgumentException(JA());
    }

    public HostnameVerifier GetHostnameVerifier()
    {
      return hostnameVerifier;
    }

    internal override RemoteCertificateValidationCallback GetServerCertificateCallback()
    {
      var tm = sslSocketFactory?.GetTrustManagers().OfType<X509TrustManager>().FirstOrDefault();
      // Null is returned when there is neither an X509TrustManager nor a verifier.
      if (tm is null && hostnameVerifier is null) return null;
      var verifier = hostnameVerifier;
      var host = url.GetHost();
      return delegate(object _, X509Certificate cert, X509Chain chain, SslPolicyErrors errs)
      {
        if (tm is not null)
        {
          // The .NET chain is wrapped into Java certificates; with no chain the single server
          // certificate is used, and with neither an empty array is passed.
          var chainJ = chain?.ChainElements
            .Select(c => new JavaX509Certificate(new X509Certificate2(c.Certificate))).ToArray()
              ?? (cert is null
                ? Array.Empty<JavaX509Certificate>()
                : new[] { new JavaX509Certificate(new X509Certificate2(cert)) });
          // A CertificateException rejects the certificate; on this path, policy errors other than
          // a name mismatch are not consulted.
          try { tm.CheckServerTrusted(chainJ, iO()); }
          catch(CertificateException) { return false; }
        }
        else if ((errs & ~SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
          return false;
        if ((errs & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
          return verifier is not null && verifier.Verify(host, null);
        return true;
      };
    }

  }
}
