/*
 * Signals an unusable key, keeping the base rule that Message is null when neither a message nor a
 * cause was supplied.
 */
using RallaLix.Java.Lang;

namespace RallaLix.Java.Security;

/// <summary>
/// Port of class java.security.InvalidKeyException.
/// </summary>
public class InvalidKeyException : GeneralSecurityException
{
    private readonly bool printMessage;

    /// <summary>
    /// Casting null to string selects the message overload instead of the ambiguous cause overload.
    /// </summary>
    public InvalidKeyException() : base((string)null)
    {
    }
        
    public InvalidKeyException(string message) : base(message)
    {
        printMessage = message != null;
    }
        
    public InvalidKeyException(string message, Exception cause) : base(message, cause)
    {
        printMessage = message != null;
    }

    public InvalidKeyException(Exception cause)
        : base(cause == null ? null : JThrowable.ToString(cause), cause)
    {
        printMessage = cause != null;
    }

    /// <summary>
    /// Uses this class's own flag, set exactly as the base class sets its flag.
    /// </summary>
    public override string Message => printMessage ? base.Message : null;
}
