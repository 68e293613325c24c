using JavaX509Certificate = RallaLix.Java.Security.Cert.X509Certificate;

namespace RallaLix.Java.Net.Ssl
{
    /// <summary>Java TrustManager marker.</summary>
    public interface TrustManager
    {
    }

    /// <summary>
    /// Decides trust in a certificate chain; a check that fails throws CertificateException.
    /// </summary>
    public interface X509TrustManager : TrustManager
    {
        void CheckServerTrusted(JavaX509Certificate[] chain, string authType);
    }

    /// <summary>Java KeyManager marker.</summary>
    public interface KeyManager
    {
    }

    /// <summary>Java SSLSession; HttpsURLConnection hands none to a verifier.</summary>
    public interface SSLSession
    {
    }

    /// <summary>
    /// Decides whether a host name that does not match the server certificate is accepted.
    /// </summary>
    public interface HostnameVerifier
    {
        bool Verify(string hostname, SSLSession session);
    }
}
