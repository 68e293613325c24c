/*
 * Java-style random source whose overridden methods draw every value from RandomNumberGenerator
 * instead of a seeded sequence.
 */
using System.Security.Cryptography;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using ja;

namespace RallaLix.Java.Security;

/// <summary>
/// Port of class java.security.SecureRandom
/// </summary>
public class SecureRandom : RallaLix.Java.Util.Random
{
    public SecureRandom()
    {
    }

    public SecureRandom(sbyte[] seed)
    {
    }

    public static SecureRandom GetInstance(string algorithm) => new();

    public static SecureRandom GetInstanceStrong() => new();

    /// <summary>
    /// Fills the caller's array in place; the cast reinterprets the array rather than copying it.
    /// </summary>
    public override void NextBytes(sbyte[] bytes) => RandomNumberGenerator.Fill((byte[])(object)bytes);

    /// <summary>
    /// Four random bytes read as an int in the machine's byte order, covering the full range
    /// including negatives.
    /// </summary>
    public override int NextInt() => BitConverter.ToInt32(RandomNumberGenerator.GetBytes(4));

    public override int NextInt(int bound)
    {
        if (bound <= 0)
        {
            throw new IllegalArgumentException(Messages.BoundMustBePositive());
        }
        // Uniform over 0 to bound - 1, so bound 1 always returns 0.
        return RandomNumberGenerator.GetInt32(bound);
    }

    /// <summary>
    /// Eight random bytes read as a long, so any value including negatives can occur.
    /// </summary>
    public override long NextLong() => BitConverter.ToInt64(RandomNumberGenerator.GetBytes(8));

    public sbyte[] GenerateSeed(int numBytes) => (sbyte[])(object)RandomNumberGenerator.GetBytes(numBytes);
    
    public void SetSeed(sbyte[] seed)
    {
    }
}
