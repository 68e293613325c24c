/*
 * Signals an unknown algorithm; Cipher and MessageDigest throw it for names they cannot map.
 * Message is null when it was built with no message or cause.
 */
using RallaLix.Java.Lang;

namespace RallaLix.Java.Security;

/// <summary>
/// Port of class java.security.NoSuchAlgorithmException.
/// </summary>
public class NoSuchAlgorithmException : GeneralSecurityException
{
    private readonly bool printMessage;

    /// <summary>
    /// The string cast makes null pick the message overload, avoiding ambiguity with the cause
    /// overload.
    /// </summary>
    public NoSuchAlgorithmException() : base((string)null)
    {
    }
        
    public NoSuchAlgorithmException(string message) : base(message)
    {
        printMessage = message != null;
    }
        
    public NoSuchAlgorithmException(string message, Exception cause) : base(message, cause)
    {
        printMessage = message != null;
    }

    public NoSuchAlgorithmException(Exception cause)
        : base(cause == null ? null : JThrowable.ToString(cause), cause)
    {
        printMessage = cause != null;
    }

    /// <summary>
    /// Reads this class's own flag, set the same way as the base class's.
    /// </summary>
    public override string Message => printMessage ? base.Message : null;
}
