/*
 * Signals an unknown provider, keeping the base rule that Message is null without a message or
 * cause.
 */
using RallaLix.Java.Lang;

namespace RallaLix.Java.Security;

/// <summary>
/// Port of class java.security.NoSuchProviderException.
/// </summary>
public class NoSuchProviderException : GeneralSecurityException
{
    private readonly bool printMessage;

    /// <summary>
    /// Without the (string) cast, null would match both the message and cause constructors.
    /// </summary>
    public NoSuchProviderException() : base((string)null)
    {
    }
        
    public NoSuchProviderException(string message) : base(message)
    {
        printMessage = message != null;
    }
        
    public NoSuchProviderException(string message, Exception cause) : base(message, cause)
    {
        printMessage = message != null;
    }

    public NoSuchProviderException(Exception cause)
        : base(cause == null ? null : JThrowable.ToString(cause), cause)
    {
        printMessage = cause != null;
    }

    /// <summary>
    /// Null when the exception was created with no message, or from a null cause.
    /// </summary>
    public override string Message => printMessage ? base.Message : null;
}
