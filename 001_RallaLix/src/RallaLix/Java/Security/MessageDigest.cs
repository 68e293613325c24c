/*
 * Maps Java digest names to .NET hash algorithms and accumulates data in an IncrementalHash until
 * a digest is taken. GetInstance normalises the name, picks MD5, SHA-1, SHA-256, SHA-384 or
 * SHA-512, and throws NoSuchAlgorithmException for anything else. Update calls append data, and
 * Digest returns the hash and resets the state, so one instance can hash message after message.
 */
using System.Security.Cryptography;
using ja;

namespace RallaLix.Java.Security;

/// <summary>
/// Port of class java.security.MessageDigest
/// </summary>
public sealed class MessageDigest
{
    private readonly string                algorithm;
    private readonly HashAlgorithmName      hashAlgorithmName;
    /// <summary>
    /// Not readonly, because Reset replaces it.
    /// </summary>
    private          IncrementalHash        incrementalHash;

    /// <summary>
    /// Non-port.
    /// </summary>
    private MessageDigest(string algorithm, HashAlgorithmName hashAlgorithmName)
    {
        this.algorithm = algorithm;
        this.hashAlgorithmName = hashAlgorithmName;
        incrementalHash = IncrementalHash.CreateHash(hashAlgorithmName);
    }

    public static MessageDigest GetInstance(string algorithm)
    {
        // Upper-casing and removing Messages.Hyphen() make names that differ only in case or in
        // that separator resolve alike.
        var name = algorithm.ToUpperInvariant().Replace(Messages.Hyphen(), Messages.Empty());
        HashAlgorithmName hashAlgorithmName;
        if (name == Messages.MD5())
        {
            hashAlgorithmName = HashAlgorithmName.MD5;
        }
        else if (name == Messages.SHA1() || name == Messages.Sha())
        {
            // Both Messages.SHA1() and Messages.Sha() select SHA-1.
            hashAlgorithmName = HashAlgorithmName.SHA1;
        }
        else if (name == Messages.SHA256())
        {
            hashAlgorithmName = HashAlgorithmName.SHA256;
        }
        else if (name == Messages.SHA384())
        {
            hashAlgorithmName = HashAlgorithmName.SHA384;
        }
        else if (name == Messages.SHA512())
        {
            hashAlgorithmName = HashAlgorithmName.SHA512;
        }
        else
        {
            // The message keeps the caller's spelling, not the normalised name.
            throw new NoSuchAlgorithmException(algorithm + Messages.UnknownAlgorithm());
        }
        return new MessageDigest(algorithm, hashAlgorithmName);
    }

    public static MessageDigest GetInstance(string algorithm, Provider provider)
        => GetInstance(algorithm);

    public static MessageDigest GetInstance(string algorithm, string provider)
        => GetInstance(algorithm);

    public string GetAlgorithm() => algorithm;

    /// <summary>
    /// Comes from the hash itself: 16 for MD5, 20 for SHA-1, 32 for SHA-256, 48 for SHA-384 and 64
    /// for SHA-512.
    /// </summary>
    public int GetDigestLength() => incrementalHash.HashLengthInBytes;

    public void Update(sbyte b)
    {
        incrementalHash.AppendData([(byte)b]);
    }

    public void Update(sbyte[] input)
    {
        incrementalHash.AppendData((byte[])(object)input);
    }

    public void Update(sbyte[] input, int offset, int len)
    {
        incrementalHash.AppendData((byte[])(object)input, offset, len);
    }

    /// <summary>
    /// GetHashAndReset leaves the object ready for a new message without a call to Reset.
    /// </summary>
    public sbyte[] Digest() => (sbyte[])(object)incrementalHash.GetHashAndReset();

    public sbyte[] Digest(sbyte[] input)
    {
        Update(input);
        return Digest();
    }

    public int Digest(sbyte[] buf, int offset, int len)
    {
        // Copies at most len bytes but returns the full digest length: SHA-256 with len 20 writes
        // 20 bytes and returns 32.
        var a = Digest();
        Array.Copy(a, 0, buf, offset, System.Math.Min(len, a.Length));
        return a.Length;
    }

    public void Reset()
    {
        // Discards anything appended since the last digest by replacing the hash object.
        incrementalHash.Dispose();
        incrementalHash = IncrementalHash.CreateHash(hashAlgorithmName);
    }

    public static bool IsEqual(sbyte[] a, sbyte[] b)
    {
        // Null on either side, including both, gives false; FixedTimeEquals returns false for
        // different lengths and compares equal lengths in time that does not depend on where they
        // differ.
        return a != null && b != null && CryptographicOperations.FixedTimeEquals((byte[])(object)a, (byte[])(object)b);
    }
}
