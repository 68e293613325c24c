namespace RallaLix.Java.Security;

/// <summary>
/// Port of interface java.security.Key
/// </summary>
public interface Key
{
    string GetAlgorithm();

    sbyte[]? GetEncoded();

    string GetFormat();
}

/// <summary>
/// Port of interface java.security.PublicKey
/// </summary>
public interface PublicKey : Key
{
}

/// <summary>
/// Port of interface java.security.PrivateKey
/// </summary>
public interface PrivateKey : Key
{
}
