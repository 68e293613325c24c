/*
 * Exception the signing helpers throw for keystore, provider, input, output and image failures,
 * keeping any cause.
 */
namespace RallaLix.Engine.Pdf.Sign;

using System;

public class PdfSigningException : Exception
{
    private const long SerialVersionUID = 1L;

    public PdfSigningException(string message)
        : base(message)
    {
    }

    public PdfSigningException(string message, Exception cause)
        : base(message, cause)
    {
    }
}
