using System.Security.Cryptography.X509Certificates;
namespace RallaLix.Java.Security.Cert;

/// <summary>
/// Shim for <c>java.security.cert.CertificateEncodingException</c>.
/// </summary>
public class CertificateEncodingException : CertificateException
{
    /// <summary>Constructs a CertificateEncodingException.</summary>
    public CertificateEncodingException() : base((string?)null) { }
    /// <summary>Constructs a CertificateEncodingException with the specified message.</summary>
    public CertificateEncodingException(string? message) : base(message)
    { _messageProvided = message != null; }
    /// <summary>Constructs a CertificateEncodingException with the specified message and cause.</summary>
    public CertificateEncodingException(string? message, Exception? cause) : base(message, cause)
    { _messageProvided = message != null; }
    /// <summary>Constructs a CertificateEncodingException with the specified cause.</summary>
    public CertificateEncodingException(Exception? cause)
        : base(cause == null ? null : Lang.JThrowable.ToString(cause), cause)
    { _messageProvided = cause != null; }

    /// <summary>
    /// This class keeps its own flag because the base flag is private. Both flags are set from the
    /// same constructor argument, so Message follows the same null rule.
    /// </summary>
    private readonly bool _messageProvided;

    /// <summary>Returns the error message string of this certificate encoding exception.</summary>
    public override string? Message => _messageProvided ? base.Message : null;
}
