/*
 * Adapts a .NET asymmetric key and its certificate to the Java PrivateKey interface.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ja;

namespace RallaLix.Java.Security;

/// <summary>
/// Port of Java class java.security.interfaces.RSAPrivateKey
/// </summary>
public sealed class NetPrivateKey(AsymmetricAlgorithm key, X509Certificate2 certificate) : PrivateKey
{
    public AsymmetricAlgorithm Key { get; } = key;

    public X509Certificate2 Certificate { get; } = certificate;

    /// <summary>
    /// RSA, ECDsa and DSA map to Java algorithm names; any other key type reports its
    /// SignatureAlgorithm, and a null key gives null.
    /// </summary>
    public string GetAlgorithm() => Key switch
    {
        RSA => Messages.RSA(),
        ECDsa => Messages.EC(),
        DSA => Messages.DSA(),
        _ => Key?.SignatureAlgorithm
    };

    /// <summary>
    /// Exports a new PKCS#8 encoding on each call, matching the format named by GetFormat.
    /// </summary>
    public sbyte[] GetEncoded() => (sbyte[])(object)Key.ExportPkcs8PrivateKey();

    public string GetFormat() => Messages.PKCS8();
}
