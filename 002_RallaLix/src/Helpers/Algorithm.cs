namespace RallaLix.Helpers;

/// <summary>
/// Names of the message digest algorithms, as MessageDigest.GetInstance takes them.
/// </summary>
public static class Algorithm
{
    public const string SHA_256 = "SHA-256";
}
