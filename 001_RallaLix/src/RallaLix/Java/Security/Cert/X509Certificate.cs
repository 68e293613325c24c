/*
 * Wraps a .NET X509Certificate2 and exposes its data in Java form: raw DER, serial number, names,
 * validity dates and a public key. Verify walks the certificate's DER structure and picks a hash
 * from the signature algorithm OID. It then checks the signature over the to-be-signed bytes with
 * RSA, ECDSA or DSA, using the SubjectPublicKeyInfo the caller's key exports. Verification
 * failures become Java-style security exceptions. PublicKeyWrapper maps the certificate's key OID
 * to a Java algorithm name, and Equals compares raw DER bytes.
 */
using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using RallaLix.Java.Math;
using RallaLix.Java.Util;
using ja;
namespace RallaLix.Java.Security.Cert;

/// <summary>
/// Shim for <c>java.security.cert.X509Certificate</c> backed by <see cref="X509Certificate2"/>.
/// </summary>
public class X509Certificate : Certificate
{
    /// <summary>
    /// Every accessor reads this instance through Net.
    /// </summary>
    private readonly X509Certificate2 _cert;

    /// <summary>Creates an X509Certificate wrapping the given certificate.</summary>
    public X509Certificate(X509Certificate2 certificate) { _cert = certificate; }

    /// <summary>Returns the underlying X509Certificate2.</summary>
    public X509Certificate2 Net => _cert;

    /// <summary>Returns the DER-encoded certificate.</summary>
    public override sbyte[]? GetEncoded() => (sbyte[])(object)Net.RawData;

    /// <summary>Returns the serial number of this certificate.</summary>
    public BigInteger GetSerialNumber()
        => new BigInteger(1, (sbyte[])(object)Net.GetSerialNumber().Reverse().ToArray());

    /// <summary>Returns the subject distinguished name.</summary>
    public string GetSubjectDN() => Net.Subject;

    /// <summary>Returns the issuer distinguished name.</summary>
    public string GetIssuerDN() => Net.Issuer;

    /// <summary>Returns the notBefore date.</summary>
    public Date GetNotBefore()
        => new Date(((DateTimeOffset)Net.NotBefore).ToUnixTimeMilliseconds());

    /// <summary>Returns the notAfter date.</summary>
    public Date GetNotAfter()
        => new Date(((DateTimeOffset)Net.NotAfter).ToUnixTimeMilliseconds());

    /// <summary>Returns the public key for this certificate.</summary>
    public override PublicKey GetPublicKey()
        => new PublicKeyWrapper(Net);

    /// <summary>Verifies the certificate signature with the given public key.</summary>
    public override void Verify(PublicKey key)
    {
        // The two-argument overload never reads sigProvider, so passing null changes nothing.
        Verify(key, null);
    }

    /// <summary>Verifies the certificate signature with the given public key and provider.</summary>
    public override void Verify(PublicKey key, string? sigProvider)
    {
        // The certificate is a SEQUENCE of tbsCertificate, signatureAlgorithm and signatureValue,
        // and AsnReader is forward-only, so the three reads must run in this order.
        AsnReader der = new AsnReader(Net.RawData, AsnEncodingRules.DER);
        AsnReader top = der.ReadSequence();
        // ReadEncodedValue keeps the whole tag-length-value of tbsCertificate, which is exactly
        // the byte range the signature was computed over.
        byte[] tbsBytes = top.ReadEncodedValue().ToArray();
        // Only the algorithm OID is taken; any parameters in that AlgorithmIdentifier are left
        // unread in the discarded nested reader.
        string sigAlgOid = top.ReadSequence().ReadObjectIdentifier();
        byte[] sigBytes = top.ReadBitString(out _);

        // The key must export DER SubjectPublicKeyInfo, which is what PublicKeyWrapper.GetEncoded
        // returns; the object cast reinterprets the same array as byte[].
        byte[] spki = (byte[])(object)key.GetEncoded()!;

        HashAlgorithmName hash;
        // For example, "1.2.840.10045.4.3.2" selects SHA256. Any OID not listed throws
        // NoSuchAlgorithmException with the OID appended to the message.
        switch (sigAlgOid)
        {
            case "1.2.840.113549.1.1.5":  // sha1WithRSAEncryption
            case "1.2.840.10045.4.1":
            case string oid when oid == Messages.IG():
                hash = HashAlgorithmName.SHA1; break;
            case "1.2.840.113549.1.1.11" or "2.16.840.1.101.3.4.3.2" or "1.2.840.10045.4.3.2":
                hash = HashAlgorithmName.SHA256; break;
            case "1.2.840.113549.1.1.12" or "1.2.840.10045.4.3.3":
                hash = HashAlgorithmName.SHA384; break;
            case "1.2.840.113549.1.1.13" or "1.2.840.10045.4.3.4":
                hash = HashAlgorithmName.SHA512; break;
            default: throw new NoSuchAlgorithmException(Messages.IK() + sigAlgOid);
        }

        bool valid;
        try
        {
            // The signature family is chosen by OID prefix, and anything matching neither of the
            // first two prefixes is treated as DSA.
            if (sigAlgOid.StartsWith(Messages.Ik(), StringComparison.Ordinal))
            {
                using RSA rsa = RSA.Create();
                rsa.ImportSubjectPublicKeyInfo(spki, out _);
                valid = rsa.VerifyData(tbsBytes, sigBytes, hash, RSASignaturePadding.Pkcs1);
            }
            else if (sigAlgOid.StartsWith(Messages.IL(), StringComparison.Ordinal))
            {
                using ECDsa ec = ECDsa.Create();
                ec.ImportSubjectPublicKeyInfo(spki, out _);
                // X.509 stores ECDSA signatures as a DER SEQUENCE of r and s, so this format is
                // required; the default fixed-width format would not match.
                valid = ec.VerifyData(tbsBytes, sigBytes, hash, DSASignatureFormat.Rfc3279DerSequence);
            }
            else
            {
                using DSA dsa = DSA.Create();
                dsa.ImportSubjectPublicKeyInfo(spki, out _);
                valid = dsa.VerifyData(tbsBytes, sigBytes, hash, DSASignatureFormat.Rfc3279DerSequence);
            }
        }
        catch (CryptographicException e)
        {
            // Failures to import the key or to verify, such as a key of the wrong type for the
            // branch, surface as InvalidKeyException with only the message kept.
            throw new InvalidKeyException(e.Message);
        }
        // A well-formed signature that does not match returns false instead of throwing, and is
        // reported here.
        if (!valid) throw new SignatureException(Messages.Il());
    }

    /// <inheritdoc/>
    public override bool Equals(object? o)
    {
        X509Certificate? that = o as X509Certificate;
        // Two wrappers are equal when their DER encodings match byte for byte, even if they wrap
        // different X509Certificate2 objects.
        return that != null && that.Net.RawData.AsSpan().SequenceEqual(Net.RawData);
    }
    /// <inheritdoc/>
    public override int GetHashCode() => Net.GetHashCode();

    private sealed class PublicKeyWrapper : PublicKey, Key
    {
        private readonly X509Certificate2 _cert;

        public PublicKeyWrapper(X509Certificate2 cert) { _cert = cert; }

        /// <summary>
        /// Unlisted OIDs fall back to the OID's FriendlyName.
        /// </summary>
        public string GetAlgorithm() => _cert.PublicKey.Oid.Value switch
        {
            "1.2.840.113549.1.1.1"  => "RSA",
            var oid when oid == Messages.ip() => "DSA",
            "1.2.840.10045.2.1"     => "EC",
            var oid when oid == Messages.iq() => "DH",
            "1.3.101.112"           => "Ed25519",
            _                       => _cert.PublicKey.Oid.FriendlyName
        };
        public sbyte[]? GetEncoded() => (sbyte[])(object)_cert.PublicKey.ExportSubjectPublicKeyInfo();
        public string GetFormat() => "X.509";
    }
}
