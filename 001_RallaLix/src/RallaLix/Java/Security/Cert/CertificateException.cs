using System.Security.Cryptography.X509Certificates;
namespace RallaLix.Java.Security.Cert;

/// <summary>
/// Shim for <c>java.security.cert.CertificateException</c>.
/// </summary>
public class CertificateException : GeneralSecurityException
{
    /// <summary>Constructs a CertificateException.</summary>
    public CertificateException() : base((string?)null) { }
    /// <summary>Constructs a CertificateException with the specified message.</summary>
    public CertificateException(string? message) : base(message)
    { _messageProvided = message != null; }
    /// <summary>Constructs a CertificateException with the specified message and cause.</summary>
    public CertificateException(string? message, Exception? cause) : base(message, cause)
    { _messageProvided = message != null; }
    /// <summary>Constructs a CertificateException with the specified cause.</summary>
    public CertificateException(Exception? cause)
        : base(cause == null ? null : Lang.JThrowable.ToString(cause), cause)
    { _messageProvided = cause != null; }

    /// <summary>
    /// True only when a message or cause was supplied. Otherwise Message returns null rather than
    /// the default text .NET generates for a null message.
    /// </summary>
    private readonly bool _messageProvided;

    /// <summary>Returns the error message string of this certificate exception.</summary>
    public override string? Message => _messageProvided ? base.Message : null;
}
