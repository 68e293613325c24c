/*
 * Signals a key that cannot be recovered, keeping the base rule that Message is null when neither
 * a message nor a cause was given.
 */
using RallaLix.Java.Lang;

namespace RallaLix.Java.Security;

/// <summary>
/// Port of class java.security.UnrecoverableKeyException.
/// </summary>
public class UnrecoverableKeyException : GeneralSecurityException
{
    private readonly bool printMessage;

    /// <summary>
    /// The (string) cast resolves null to the message overload rather than the cause overload.
    /// </summary>
    public UnrecoverableKeyException() : base((string)null)
    {
    }
        
    public UnrecoverableKeyException(string message) : base(message)
    {
        printMessage = message != null;
    }
        
    public UnrecoverableKeyException(string message, Exception cause) : base(message, cause)
    {
        printMessage = message != null;
    }

    public UnrecoverableKeyException(Exception cause)
        : base(cause == null ? null : JThrowable.ToString(cause), cause)
    {
        printMessage = cause != null;
    }

    /// <summary>
    /// Null for the parameterless constructor and for a null message or cause.
    /// </summary>
    public override string Message => printMessage ? base.Message : null;
}
