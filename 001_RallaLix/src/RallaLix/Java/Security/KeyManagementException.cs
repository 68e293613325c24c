/*
 * Key-management exception with only no-message and message constructors; the former leaves
 * Message null.
 */
namespace RallaLix.Java.Security;

/// <summary>
/// Port of java.security.KeyManagementException
/// </summary>
public class KeyManagementException : GeneralSecurityException
{
    public KeyManagementException() : base()
    {
    }

    public KeyManagementException(string message) : base(message)
    {
    }
}
