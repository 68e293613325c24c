namespace RallaLix.Engine.Pdf.Cos.Parser;

/// <summary>
/// Exception for PDF object parsing failures, carrying the byte offset of the error.
/// </summary>
public class COSParseException : COSException
{
    private const long serialVersionUID = 1L;
    private readonly int offset;

    public COSParseException(string message, int offset)
        : base(message + " (offset " + offset.ToString() + ")")
    {
        this.offset = offset;
    }

    public COSParseException(string message, int offset, System.Exception cause)
        : base(message + " (offset " + offset.ToString() + ")", cause)
    {
        this.offset = offset;
    }

    /// <summary>Byte offset in the source where the parse error occurred.</summary>
    public virtual int GetOffset()
    {
        return offset;
    }
}
