/*
 * Lets .NET callers create signing identities by forwarding to the engine's CertificateUtils and
 * turning each engine SigningIdentity into the public type through Wrap. An identity can come from
 * a PKCS#12 keystore file or stream. It can also come from an X509Certificate2 that carries a
 * private key, or from a certificate chain plus a caller-supplied signing delegate adapted by
 * RemoteSignerAdapter. ToCertificateArray and AsDotNet convert certificates between .NET
 * X509Certificate2 and the engine's certificate type, and both build new objects from encoded
 * bytes. Instances hold an engine object in _ref, and equality and hashing follow that object.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Security.Cert;
using RallaLix.Java.Security;
using InputStream = RallaLix.Java.Io.InputStream;
using File           = RallaLix.Java.Io.File;
using BaseCertificate = RallaLix.Java.Security.Cert.Certificate;
using X509Certificate = RallaLix.Java.Security.Cert.X509Certificate;

namespace RallaLix;


public class CertificateUtils {
    /// <summary>
    /// Engine object this wrapper stands for; Inner casts it back to the engine CertificateUtils,
    /// so anything stored here must be of that type.
    /// </summary>
    internal readonly object _ref;
    /// <summary>
    /// The marker argument is not stored; it only gives this internal constructor its own
    /// signature.
    /// </summary>
    internal CertificateUtils(object reference, global::A.A.bab marker) {
        this._ref = reference;
    }
    public override string ToString() {
        return JObject.ToString(this._ref);
    }
    public override bool Equals(object? obj) {
        // Two wrappers are equal when their engine objects are equal, not when they are the same
        // wrapper instance; GetHashCode hashes the same object, so the pair stays consistent.
        return obj is CertificateUtils x && object.Equals(_ref, x._ref);
    }
    public override int GetHashCode() {
        return JObject.HashCode(_ref);
    }
    private RallaLix.Engine.Pdf.Sign.CertificateUtils Inner() {
        return (RallaLix.Engine.Pdf.Sign.CertificateUtils)_ref;
    }
    /// <summary>
    /// The file is reopened by its full path as an engine File; a null password stays null rather
    /// than becoming an empty char array.
    /// </summary>
    public static SigningIdentity LoadFromPkcs12(FileInfo keystoreFile, string? password) { return global::A.A.bhb(() => Wrap(RallaLix.Engine.Pdf.Sign.CertificateUtils.LoadFromPkcs12(new File(keystoreFile.FullName), password?.ToCharArray()))); }
    /// <summary>
    /// The .NET stream is adapted through InputStreamFromStream; alias selects the keystore entry
    /// and is passed on unchanged, including when it is null.
    /// </summary>
    public static SigningIdentity LoadFromPkcs12(System.IO.Stream keystore, string? password, string? alias) { return global::A.A.bhb(() => Wrap(RallaLix.Engine.Pdf.Sign.CertificateUtils.LoadFromPkcs12((InputStream)new InputStreamFromStream(keystore), password?.ToCharArray(), alias))); }
    /// <summary>
    /// Build a <see cref="SigningIdentity"/> from a .NET X509Certificate2 that has its private key
    /// already loaded. The chain starts with the signing certificate, followed by the
    /// <paramref name="chain"/> entries that are not copies of the signing certificate.
    /// </summary>
    public static SigningIdentity FromCertificate(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, System.Security.Cryptography.X509Certificates.X509Certificate2[]? chain = null) {
        if (certificate == null) throw new ArgumentNullException(StringTable.ParamCertificate());
        // The private key is taken as RSA, then ECDsa, then DSA.
        System.Security.Cryptography.AsymmetricAlgorithm algo = certificate.GetRSAPrivateKey() as System.Security.Cryptography.AsymmetricAlgorithm ?? certificate.GetECDsaPrivateKey() as System.Security.Cryptography.AsymmetricAlgorithm ?? certificate.GetDSAPrivateKey() as System.Security.Cryptography.AsymmetricAlgorithm ?? throw new ArgumentException(StringTable.MissingPrivateKey(), StringTable.ParamCertificate());
        // Duplicates are found by comparing raw DER bytes with the signing certificate, not by
        // reference, so a separately loaded copy is also dropped. Example: certificate L with
        // chain [L', I, R], where L' has the same bytes as L, gives [L, I, R]. Repeats among the
        // chain entries themselves are kept, and the result always has at least one entry.
        var chainList = new[] { certificate }.Concat((chain ?? Array.Empty<System.Security.Cryptography.X509Certificates.X509Certificate2>()).Where(c => !c.RawData.AsSpan().SequenceEqual(certificate.RawData))).ToArray();
        // The key is wrapped in NetPrivateKey together with its certificate, and the engine
        // identity is built with its constructor rather than an engine factory method.
        return global::A.A.bhb(() => Wrap(new RallaLix.Engine.Pdf.Sign.CertificateUtils.SigningIdentity(new NetPrivateKey(algo, certificate), ToCertificateArray(chainList))));
    }
    public static SigningIdentity ForRemoteKey(System.Security.Cryptography.X509Certificates.X509Certificate2[] certificateChain, Func<byte[], string, byte[]> sign) {
        // Only sign is checked here; a null or empty certificateChain is rejected by
        // ToCertificateArray when the delegate given to global::A.A.bhb runs.
        if (sign == null) throw new ArgumentNullException(StringTable.ParamSign());
        return global::A.A.bhb(() => Wrap(RallaLix.Engine.Pdf.Sign.CertificateUtils.ForRemoteKey(ToCertificateArray(certificateChain), new RemoteSignerAdapter(sign))));
    }
    /// <summary>
    /// Every factory above ends here: the engine identity is passed through global::A.A.bhb and the
    /// result is cast to the public SigningIdentity.
    /// </summary>
    private static SigningIdentity Wrap(RallaLix.Engine.Pdf.Sign.CertificateUtils.SigningIdentity result) { return (SigningIdentity)global::A.A.bhb(result); }
    /// <summary>
    /// Bridges the engine's RemoteSigner to a .NET delegate. The sbyte[] and byte[] casts go
    /// through object, which the CLR allows for same-size integer arrays, so the same array crosses
    /// in each direction without copying. The algorithm name reaches the delegate unchanged.
    /// </summary>
    private sealed class RemoteSignerAdapter : RallaLix.Engine.Pdf.Sign.RemoteSigner { private readonly Func<byte[], string, byte[]> _lambda;public RemoteSignerAdapter(Func<byte[], string, byte[]> lambda) { this._lambda = lambda; } public sbyte[] Sign(sbyte[] dataToSign, string jcaSignatureAlgorithm) { return (sbyte[])(object)_lambda((byte[])(object)dataToSign, jcaSignatureAlgorithm); } }
    /// <summary>
    /// Each certificate is rebuilt from its RawData, so the engine copies hold only the certificate
    /// bytes and share no object with the caller's X509Certificate2 instances; order is kept.
    /// </summary>
    internal static RallaLix.Java.Security.Cert.Certificate[] ToCertificateArray(System.Security.Cryptography.X509Certificates.X509Certificate2[] chain) {
        if (chain == null || chain.Length == 0)
            throw new ArgumentException(StringTable.EmptyChain(), StringTable.ParamChain());
        return chain.Select<System.Security.Cryptography.X509Certificates.X509Certificate2, BaseCertificate>(static c => new X509Certificate(new System.Security.Cryptography.X509Certificates.X509Certificate2(c.RawData))).ToArray();
    }
    /// <summary>
    /// Returns a new X509Certificate2 in both branches, so the caller owns it independently of the
    /// source certificate.
    /// </summary>
    internal static System.Security.Cryptography.X509Certificates.X509Certificate2 AsDotNet(BaseCertificate certificate) {
        // A wrapped .NET certificate is copied from its raw data; any other certificate is re-encoded.
        if (certificate is X509Certificate bc) {
            return new System.Security.Cryptography.X509Certificates.X509Certificate2(bc.Net.RawData);
        }
        // The encoded bytes are cast to byte[] through object, so no element-by-element copy is
        // made.
        return new System.Security.Cryptography.X509Certificates.X509Certificate2((byte[])(object)certificate.GetEncoded());
    }
}
