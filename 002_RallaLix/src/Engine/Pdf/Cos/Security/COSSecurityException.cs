namespace RallaLix.Engine.Pdf.Cos.Security;

/// <summary>
/// Surfaced when the standard security handler cannot derive a key (missing user / owner
/// password against a populated <c>/Filter/Standard</c> dictionary, unsupported /V / /R
/// combination, malformed /U /O /OE /UE values, etc.). The decrypt/encrypt routines let
/// these propagate so a caller can catch and offer the right password prompt.
/// </summary>
public class COSSecurityException : COSException
{
    /// <summary>
    /// Kept for serialization compatibility. It is not referenced.
    /// </summary>
    private const long serialVersionUID = 1L;

    public COSSecurityException(string message) : base(message)
    {
    }

    public COSSecurityException(string message, System.Exception cause) : base(message, cause)
    {
    }
}
