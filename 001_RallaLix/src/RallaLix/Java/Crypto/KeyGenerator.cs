/*
 * Produces random secret keys of a chosen bit length, labelled with the algorithm name given to
 * GetInstance. Init only records the size; GenerateKey draws new random bytes on every call.
 */
using System.Security.Cryptography;
using RallaLix.Java.Security;
using RallaLix.Java.Crypto.Spec;

namespace RallaLix.Java.Crypto;

/// <summary>
/// Port of Java class javax.crypto.KeyGenerator
/// </summary>
public sealed class KeyGenerator
{
    private readonly string algorithm;
    /// <summary>
    /// Size in bits; the default of 128 yields 16-byte keys.
    /// </summary>
    private int keysize = 128;

    private KeyGenerator(string algorithm)
    {
        this.algorithm = algorithm;
    }

    public static KeyGenerator GetInstance(string algorithm)
        => new(algorithm);

    public static KeyGenerator GetInstance(string algorithm, Provider provider)
        => new(algorithm);

    public static KeyGenerator GetInstance(string algorithm, string provider)
        => new(algorithm);

    public void Init(int keysize)
    {
        this.keysize = keysize;
    }

    public void Init(int keysize, SecureRandom random)
    {
        this.keysize = keysize;
    }

    public SecretKey GenerateKey()
    {
        // Bits become whole bytes, rounded down with a floor of one: 192 gives 24 bytes, 12 gives
        // 1, and 0 or less also gives 1.
        var key = RandomNumberGenerator.GetBytes(System.Math.Max(1, keysize / 8));
        return new SecretKeySpec((sbyte[])(object)key, algorithm);
    }
}
