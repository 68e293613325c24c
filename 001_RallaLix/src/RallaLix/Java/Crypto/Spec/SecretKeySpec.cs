using RallaLix.Java.Security;
using RallaLix.Java.Security.Spec;
using ja;

namespace RallaLix.Java.Crypto.Spec;

/// <summary>
/// Port of class javax.crypto.spec.SecretKeySpec
/// </summary>
public class SecretKeySpec : SecretKey, AlgorithmParameterSpec
{
    private readonly sbyte[] key;
    private readonly string  algorithm;

    public SecretKeySpec(sbyte[] key, string algorithm) : this(key, 0, key.Length, algorithm)
    {
    }

    /// <summary>
    /// Port of constructor SecretKeySpec(byte[] key, int offset, int len, String algorithm)
    /// </summary>
    public SecretKeySpec(sbyte[] key, int offset, int len, string algorithm)
    {
        this.key = key[offset..(offset + len)];
        this.algorithm = algorithm;
    }

    public string GetAlgorithm() => algorithm;

    /// <summary>
    /// Each call hands out a fresh copy.
    /// </summary>
    public sbyte[] GetEncoded() => (sbyte[])key.Clone();

    public string GetFormat() => Messages.Raw();
}
