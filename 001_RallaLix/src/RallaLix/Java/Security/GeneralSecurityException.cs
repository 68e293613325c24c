/*
 * Base for the Java-style security exceptions: Message is null when neither a message nor a cause
 * was given, rather than .NET's default text.
 */
using RallaLix.Java.Lang;

namespace RallaLix.Java.Security;

/// <summary>
/// Port of class java.security.GeneralSecurityException.
/// </summary>
public class GeneralSecurityException : Exception
{
    private readonly bool printMessage;

    public GeneralSecurityException() : base(null)
    {
    }
        
    public GeneralSecurityException(string message) : base(message)
    {
        printMessage = message != null;
    }
        
    public GeneralSecurityException(string message, Exception cause) : base(message, cause)
    {
        printMessage = message != null;
    }

    /// <summary>
    /// A cause alone supplies the message through JThrowable.ToString; a null cause leaves Message
    /// null.
    /// </summary>
    public GeneralSecurityException(Exception cause)
        : base(cause == null ? null : JThrowable.ToString(cause), cause)
    {
        printMessage = cause != null;
    }

    /// <summary>
    /// Hides the generic text that .NET's Exception substitutes for a null message.
    /// </summary>
    public override string Message => printMessage ? base.Message : null;
}
