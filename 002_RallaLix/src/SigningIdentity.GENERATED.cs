namespace RallaLix
{
    public partial class SigningIdentity
    {
        /// Gets the certificate chain for this alias.
        ///
        /// @return      | the certificate chain as array of .NET certificates.
        ///
        /// @precondition | none.
        /// @postcondition | result is not null.
        /// 
        /// The content elements of the returned array is never null.
        public System.Security.Cryptography.X509Certificates.X509Certificate2[] GetCertificateChain() => global::A.A.bhb<System.Security.Cryptography.X509Certificates.X509Certificate2[]>(() =>
        {
            // Each engine certificate is converted to a new X509Certificate2 in chain order; an
            // empty chain gives an empty array.
            return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select<RallaLix.Java.Security.Cert.Certificate, System.Security.Cryptography.X509Certificates.X509Certificate2>(this.AsRaw().GetCertificateChain(), CertificateUtils.AsDotNet));
        });

        /// Gets the signing certificate from this alias.
        ///
        /// @return      | the signing certificate as .NET certificate.
        public System.Security.Cryptography.X509Certificates.X509Certificate2? GetSigningCertificate() => global::A.A.bhb<System.Security.Cryptography.X509Certificates.X509Certificate2?>(() =>
        {
            // The result is nullable, so callers must handle a missing signing certificate.
            return CertificateUtils.AsDotNet(this.AsRaw().GetSigningCertificate());
        });
    }
}
