/*
 * Signals a key store failure, reporting a null Message when it was built without a message or
 * cause.
 */
using RallaLix.Java.Lang;

namespace RallaLix.Java.Security;

/// <summary>
/// Port of class java.security.KeyStoreException.
/// </summary>
public class KeyStoreException : GeneralSecurityException
{
    private readonly bool printMessage;

    /// <summary>
    /// The cast to string resolves null to the message constructor rather than the cause
    /// constructor.
    /// </summary>
    public KeyStoreException() : base((string)null)
    {
    }
        
    public KeyStoreException(string message) : base(message)
    {
        printMessage = message != null;
    }
        
    public KeyStoreException(string message, Exception cause) : base(message, cause)
    {
        printMessage = message != null;
    }

    public KeyStoreException(Exception cause)
        : base(cause == null ? null : JThrowable.ToString(cause), cause)
    {
        printMessage = cause != null;
    }

    /// <summary>
    /// The flag is set by every constructor except the parameterless one.
    /// </summary>
    public override string Message => printMessage ? base.Message : null;
}
