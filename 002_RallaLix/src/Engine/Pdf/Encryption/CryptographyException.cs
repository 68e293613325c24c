using System;

namespace RallaLix.Engine.Pdf.Encryption;

/// <summary>
/// Raised when a document cannot be encrypted or decrypted, e.g. for a wrong password.
/// </summary>
public class CryptographyException : Exception
{
    public CryptographyException(string message) : base(message)
    {
    }

    public CryptographyException(string message, Exception cause) : base(message, cause)
    {
    }
}
