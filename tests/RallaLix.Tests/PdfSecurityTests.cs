using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using RallaLix.Engine.Pdf.Cos.Security;
using Xunit;

namespace RallaLix.Tests
{
    public class PdfSecurityTests
    {
        /// <summary>
        /// The cast through object works because the runtime lets a byte[] be viewed as sbyte[];
        /// the engine takes signed bytes.
        /// </summary>
        private static sbyte[] Bytes(string s) => (sbyte[])(object)Encoding.ASCII.GetBytes(s);

        [Fact]
        public void Rc4MatchesKnownVectorAndIsItsOwnInverse()
        {
            sbyte[] cipher = RC4.Process(Bytes("Key"), Bytes("Plaintext"));
            byte[] raw = (byte[])(object)cipher;
            // RC4 keeps the length: nine plaintext bytes give nine cipher bytes, which is eighteen
            // hex digits.
            Assert.Equal("BBF316E8D940AF0AD3", System.Convert.ToHexString(raw));
            // The same key gives the same keystream, so a second pass restores the text.
            Assert.Equal("Plaintext", Encoding.ASCII.GetString((byte[])(object)RC4.Process(Bytes("Key"), cipher)));
        }

        [Fact]
        public void OcspIsNotAskedForALastCertificateWithoutItsIssuer()
        {
            using RSA caKey = RSA.Create(2048), key = RSA.Create(2048);
            CertificateRequest request = new CertificateRequest("CN=Test Signer", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // The certificate names an OCSP address, so skipping the request can only come from
            // the missing issuer.
            request.CertificateExtensions.Add(new X509AuthorityInformationAccessExtension(new[] { "http://127.0.0.1:9/ocsp" }, null));
            X509Certificate2 signer = request.Create(new X500DistinguishedName("CN=Test CA"),
                X509SignatureGenerator.CreateForRSA(caKey, RSASignaturePadding.Pkcs1), DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1), new byte[] { 1 });
            // The chain holds the signer only, so no issuer is known to build the OCSP request.
            RallaLix.Engine.Pdf.Sign.Ltv.RevocationFetcher.Result result = RallaLix.Engine.Pdf.Sign.Ltv.RevocationFetcher.Fetch(
                new RallaLix.Java.Security.Cert.Certificate[] { new RallaLix.Java.Security.Cert.X509Certificate(signer) },
                new RallaLix.Engine.Pdf.Sign.Ltv.LtvOptions().SetFetchOcsp(true).SetFetchCrl(false));
            // With no warnings at all the loop runs zero times and the test passes.
            for (int i = 0; i < result.GetWarnings().Size(); i++)
            {
                Assert.DoesNotContain("Failed to fetch OCSP", result.GetWarnings().Get(i));
            }
        }
    }
}
