/*
 * Signals bad algorithm parameters, with the base class's null-message behaviour repeated through
 * its own flag, which each constructor sets exactly as the base does.
 */
using RallaLix.Java.Lang;

namespace RallaLix.Java.Security;

/// <summary>
/// Port of class java.security.InvalidAlgorithmParameterException.
/// </summary>
public class InvalidAlgorithmParameterException : GeneralSecurityException
{
    private readonly bool printMessage;

    /// <summary>
    /// The (string) cast picks the message constructor; a bare null would be ambiguous against the
    /// Exception overload.
    /// </summary>
    public InvalidAlgorithmParameterException()
        : base((string)null)
    {
    }
        
    public InvalidAlgorithmParameterException(string message)
        : base(message)
    {
        printMessage = message != null;
    }
        
    public InvalidAlgorithmParameterException(string message, Exception cause)
        : base(message, cause)
    {
        printMessage = message != null;
    }

    public InvalidAlgorithmParameterException(Exception cause)
        : base(cause == null ? null : JThrowable.ToString(cause), cause)
    {
        printMessage = cause != null;
    }

    /// <summary>
    /// Null when the exception was created without a message or cause.
    /// </summary>
    public override string Message => printMessage ? base.Message : null;
}
