/*
 * Signals a signature failure, returning a null Message when built without a message or cause.
 */
using RallaLix.Java.Lang;

namespace RallaLix.Java.Security;

/// <summary>
/// Port of class java.security.SignatureException.
/// </summary>
public class SignatureException : GeneralSecurityException
{
    private readonly bool printMessage;

    /// <summary>
    /// Casting null to string chooses the message constructor over the Exception one.
    /// </summary>
    public SignatureException() : base((string)null)
    {
    }
        
    public SignatureException(string message) : base(message)
    {
        printMessage = message != null;
    }
        
    public SignatureException(string message, Exception cause) : base(message, cause)
    {
        printMessage = message != null;
    }

    public SignatureException(Exception cause)
        : base(cause == null ? null : JThrowable.ToString(cause), cause)
    {
        printMessage = cause != null;
    }

    /// <summary>
    /// Uses this class's own flag, set exactly as the base class sets its flag.
    /// </summary>
    public override string Message => printMessage ? base.Message : null;
}
