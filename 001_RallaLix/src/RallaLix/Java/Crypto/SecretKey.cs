using RallaLix.Java.Security;

namespace RallaLix.Java.Crypto;

/// <summary>
/// Port of interface javax.crypto.SecretKey
/// </summary>
public interface SecretKey : Key
{
}
