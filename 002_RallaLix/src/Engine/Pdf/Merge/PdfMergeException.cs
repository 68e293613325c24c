/*
 * Exception carrying a message, and optionally a cause, for merge failures.
 */
using System;

namespace RallaLix.Engine.Pdf.Merge
{

public class PdfMergeException : Exception
{

    private const long serialVersionUID = 1L;
    public PdfMergeException(String message) : base(message)
    {
    }
    public PdfMergeException(String message, Exception cause) : base(message, cause)
    {
    }
}

}
