/*
 * Builds a detached CMS SignedData over the PDF byte-range bytes. The identity's certificate chain
 * is converted to BouncyCastle certificates, and a signature algorithm name is derived from the
 * configured digest and the leaf key's algorithm. Signing goes either to the identity's remote
 * signer or to a local .NET key through one ISignatureFactory adapter; BouncyCastle streams the
 * bytes to be signed into that adapter's buffer and asks for the result afterwards. When a TSA URL
 * is set, the signature value is timestamped and the token is added as an unsigned attribute
 * before the DER encoding is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;
using JavaCertificate = RallaLix.Java.Security.Cert.Certificate;
using JavaX509Certificate = RallaLix.Java.Security.Cert.X509Certificate;
using ByteRangeSigner = RallaLix.Engine.Pdf.Sign.Pdf.ByteRangeSigner;
using BzzzzzE = baa.bgq;

namespace RallaLix.Engine.Pdf.Sign
{
    /// <summary>
    /// Creates the CMS signature bytes for the PDF byte-range.
    /// </summary>
    public sealed class CmsSigner : ByteRangeSigner
    {
        /// <summary>
        /// Supplies the certificate chain and either a remote signer or a private key; it is read
        /// again on every Sign call.
        /// </summary>
        private readonly CertificateUtils.SigningIdentity identity;
        /// <summary>
        /// Supplies the digest choice and the TSA URL and credentials.
        /// </summary>
        private readonly SigningOptions options;

        public CmsSigner(CertificateUtils.SigningIdentity identity, SigningOptions options)
        {
            this.identity = identity;
            this.options = options;
        }

        /// <summary>
        /// Takes the bytes covered by the PDF ByteRange and returns the encoded CMS container; the
        /// (byte[])(Array) casts convert between the sbyte[] of the Java-style types and the byte[]
        /// BouncyCastle uses.
        /// </summary>
        public sbyte[] Sign(sbyte[] dataToSign)
        {
            try
            {
                var content = new CmsProcessableByteArray((byte[])(Array)dataToSign);
                var bouncyCerts = new List<X509Certificate>();

                // Element 0 of the chain is treated as the signer's certificate both here and for
                // the SignerInfo below, so the chain must start with the leaf.
                var chain = identity.GetCertificateChain();
                foreach (JavaCertificate cert in chain)
                    bouncyCerts.Add(new X509Certificate((byte[])(Array)cert.GetEncoded()));

                var generator = new CmsSignedDataGenerator();
                var leafCert = (JavaX509Certificate)chain[0];
                // The leaf key's algorithm picks the family suffix and the digest option picks the
                // hash prefix; see ResolveSignatureAlgorithm.
                var signatureAlgorithm = ResolveSignatureAlgorithm(
                    options.GetDigestAlgorithm(),
                    leafCert.GetPublicKey().GetAlgorithm());

                ISignatureFactory signatureFactory;
                // Both branches use the same adapter, so the remote and local paths differ only in
                // the callback that turns the buffered bytes into a signature value.
                if (identity.GetRemoteSigner() != null)
                {
                    // Remote signer
                    var remoteSigner = identity.GetRemoteSigner();
                    signatureFactory = new RemoteSignatureFactory(signatureAlgorithm, remoteSigner.Sign);
                }
                else
                {
                    // Local key
                    signatureFactory = new RemoteSignatureFactory(signatureAlgorithm,
                        CreateLocalSigner(signatureAlgorithm));
                }

                // The SignerInfo identifies its signer by bouncyCerts[0], the same leaf used to
                // pick the algorithm.
                generator.AddSignerInfoGenerator(
                    new SignerInfoGeneratorBuilder().Build(signatureFactory, bouncyCerts[0]));

                // Every certificate of the chain, leaf included, is embedded in the container.
                generator.AddCertificates(CollectionUtilities.CreateStore(bouncyCerts));

                // Passing false makes the signature detached: the content is covered by the
                // signature but not copied into the container, since the PDF already holds those
                // bytes.
                var signedData = generator.Generate(content, false);

                // A null or empty TSA URL skips timestamping.
                if (options.GetTsaUrl() != null && options.GetTsaUrl().Length > 0)
                    signedData = AppendTimestampToken(signedData);

                return (sbyte[])(Array)signedData.GetEncoded();
            }
            catch (PdfSigningException) { throw; }
            catch (Exception ex) when (FindCause<PdfSigningException>(ex) is { } ps) { throw ps; }
            catch (Exception ex) when (ex is CmsException or CryptographicException or ArgumentException)
            {
                // Clause order matters: a PdfSigningException thrown directly or nested in inner
                // exceptions is rethrown as is, keeping messages from the callback or the TSA;
                // only CMS, cryptographic and argument errors get this generic wrapper, IO errors
                // get the next one, and other types pass through.
                throw new PdfSigningException(BzzzzzE.BJo(), ex);
            }
            catch (System.IO.IOException ex)
            {
                throw new PdfSigningException(BzzzzzE.BJP(), ex);
            }
        }
        /// <summary>
        /// Walks the InnerException chain, not ex itself, and returns the first match; with no
        /// match it returns null, which makes the when filter in Sign false so the later catch
        /// clauses are tried.
        /// </summary>
        private static TCause FindCause<TCause>(Exception? ex) where TCause : Exception
        {
            for (var cur = ex?.InnerException; cur != null; cur = cur.InnerException)
                if (cur is TCause typed) return typed;
            return null!;
        }

        // ================================================================
        //  Helpers
        // ================================================================

        private Func<sbyte[], string, sbyte[]> CreateLocalSigner(string signatureAlgorithm)
        {
            // Local signing needs a NetPrivateKey that wraps a .NET key object; anything else
            // throws here, before the generator runs.
            var netKey = identity.GetPrivateKey() as Java.Security.NetPrivateKey;
            if (netKey == null || netKey.Key == null)
                throw new PdfSigningException(BzzzzzE.BJp());

            // The hash is fixed once here from the algorithm name and captured by the returned
            // function.
            var hashAlgorithm = ResolveHashAlgorithmName(signatureAlgorithm);

            return (data, algo) =>
            {
                var key = netKey.Key;
                // RSA is signed with PKCS#1 v1.5 padding; ECDSA and DSA return DER-encoded (r, s)
                // sequences instead of the concatenated form .NET returns by default. Any other
                // key type throws with its type name appended.
                return key switch
                {
                    RSA rsa => (sbyte[])(Array)rsa.SignData((byte[])(Array)data, hashAlgorithm, RSASignaturePadding.Pkcs1),
                    ECDsa ecdsa => (sbyte[])(Array)ecdsa.SignData((byte[])(Array)data, hashAlgorithm,
                        DSASignatureFormat.Rfc3279DerSequence),
                    DSA dsa => (sbyte[])(Array)dsa.SignData((byte[])(Array)data, hashAlgorithm,
                        DSASignatureFormat.Rfc3279DerSequence),
                    _ => throw new PdfSigningException(BzzzzzE.Bpn() + netKey.Key.GetType().Name)
                };
            };
        }

        /// <summary>
        /// Matches by prefix against the same strings ResolveSignatureAlgorithm prepends for SHA512
        /// and SHA384; any other name, including the SHA256 default, yields SHA256. Example: a name
        /// built for DigestAlgorithm.SHA384 starts with BJq() and maps to HashAlgorithmName.SHA384.
        /// </summary>
        private static HashAlgorithmName ResolveHashAlgorithmName(string signatureAlgorithm) =>
            signatureAlgorithm.StartsWith(BzzzzzE.BJQ(), StringComparison.Ordinal)
                ? HashAlgorithmName.SHA512
                : signatureAlgorithm.StartsWith(BzzzzzE.BJq(), StringComparison.Ordinal)
                    ? HashAlgorithmName.SHA384
                    : HashAlgorithmName.SHA256;

        /// <summary>
        /// Runs after Generate because the timestamp covers the signature value, which only exists
        /// once the signer has run.
        /// </summary>
        private CmsSignedData AppendTimestampToken(CmsSignedData signedData)
        {
            var signerInfos = signedData.GetSignerInfos();
            SignerInformation? singleSigner = null;
            // Generate was given one signer, so only the first SignerInformation is used; the loop
            // just fetches it from the collection.
            foreach (SignerInformation si in signerInfos.GetSigners())
            {
                singleSigner = si;
                break;
            }

            var tsToken = TimestampUtils.RequestTimestamp(options.GetTsaUrl(), options.GetTsaUsername(), options.GetTsaPassword(),
                (sbyte[])(Array)singleSigner!.GetSignature());

            // The token's ContentInfo goes into a one-element set under the signature-timestamp
            // attribute OID; this table takes the place of any unsigned attributes the signer had.
            var unsignedAttrs = new AttributeTable(new Asn1EncodableVector(
                new global::Org.BouncyCastle.Asn1.Cms.Attribute(
                    PkcsObjectIdentifiers.IdAASignatureTimeStampToken,
                    new DerSet(tsToken.ToCmsSignedData().ContentInfo))));

            var newSigner = SignerInformation.ReplaceUnsignedAttributes(singleSigner, unsignedAttrs);
            var newStore = new SignerInformationStore(new List<SignerInformation> { newSigner });
            // ReplaceUnsignedAttributes and ReplaceSigners return new objects, so Sign assigns the
            // result back to signedData.
            return CmsSignedData.ReplaceSigners(signedData, newStore);
        }

        /// <summary>
        /// Builds hash prefix plus key-family suffix: two key algorithm names share one suffix, a
        /// third gets another, and any other name the fallback; the prefix comes from digest, where
        /// null or an unlisted value takes the SHA256 branch. The result is later looked up by
        /// DefaultSignatureAlgorithmIdentifierFinder in the factory's constructor.
        /// </summary>
        private static string ResolveSignatureAlgorithm(SigningOptions.DigestAlgorithm? digest, string keyAlgorithm)
        {
            var prefix = BzzzzzE.BJR().Equals(keyAlgorithm, StringComparison.OrdinalIgnoreCase)
                         || BzzzzzE.BJr().Equals(keyAlgorithm, StringComparison.OrdinalIgnoreCase)
                ? BzzzzzE.BJS()
                : BzzzzzE.BJs().Equals(keyAlgorithm, StringComparison.OrdinalIgnoreCase)
                    ? BzzzzzE.BJT()
                    : BzzzzzE.BJt();

            return digest switch
            {
                SigningOptions.DigestAlgorithm.SHA384 => BzzzzzE.BJq() + prefix,
                SigningOptions.DigestAlgorithm.SHA512 => BzzzzzE.BJQ() + prefix,
                _ => BzzzzzE.BJU() + prefix  // default SHA256
            };
        }

        // ----------------------------------------------------------------
        //  Remote signature factory (bridges local key / remote signer)
        // ----------------------------------------------------------------
        private sealed class RemoteSignatureFactory : ISignatureFactory
        {
            private readonly string _signatureAlgorithm;
            private readonly Func<sbyte[], string, sbyte[]> _signCallback;
            /// <summary>
            /// Resolved once in the constructor; BouncyCastle reads it through AlgorithmDetails to
            /// record the signature algorithm in the SignerInfo.
            /// </summary>
            private readonly object _algIdentifier;

            public RemoteSignatureFactory(string signatureAlgorithm, Func<sbyte[], string, sbyte[]> signCallback)
            {
                _signatureAlgorithm = signatureAlgorithm;
                _signCallback = signCallback;
                _algIdentifier = new DefaultSignatureAlgorithmIdentifierFinder().Find(signatureAlgorithm);
            }

            public object AlgorithmDetails => _algIdentifier;

            /// <summary>
            /// Each calculator has its own buffer, so one calculator holds the bytes of one signing
            /// operation.
            /// </summary>
            public IStreamCalculator<IBlockResult> CreateCalculator() => new SigningCalculator(this);

            private sealed class SigningCalculator : IStreamCalculator<IBlockResult>
            {
                private readonly RemoteSignatureFactory _factory;
                /// <summary>
                /// Collects everything BouncyCastle writes to Stream until GetResult is called.
                /// </summary>
                private readonly MemoryStream _buffer = new();

                public SigningCalculator(RemoteSignatureFactory factory) => _factory = factory;

                public Stream Stream => _buffer;

                public IBlockResult GetResult()
                {
                    sbyte[] signature;
                    try
                    {
                        // The callback receives the whole buffer, not a digest: the local SignData
                        // calls hash it themselves, and a remote signer receives the same unhashed
                        // bytes.
                        signature = _factory._signCallback((sbyte[])(Array)_buffer.ToArray(),
                            _factory._signatureAlgorithm);
                    }
                    catch (PdfSigningException) { throw; }
                    catch (Exception ex)
                    {
                        // A PdfSigningException from the callback passes through; any other error
                        // is wrapped so that Sign sees a PdfSigningException.
                        throw new PdfSigningException(BzzzzzE.BTX(), ex);
                    }
                    return new SimpleBlockResult((byte[])(Array)signature);
                }
            }
        }
    }
}
