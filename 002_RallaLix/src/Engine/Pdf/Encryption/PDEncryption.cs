using RallaLix.Engine.Pdf.Parser;
using RallaLix.Engine.Pdf.Parser.Obj;

namespace RallaLix.Engine.Pdf.Encryption;

/// <summary>
/// The encryption dictionary of a document (PDF 32000-1, 7.6.1).
/// </summary>
public sealed class PDEncryption : DictObject
{
    /// <summary>
    /// A new, empty encryption dictionary of the given document.
    /// </summary>
    public PDEncryption(Objects xref) : base(xref)
    {
    }

    /// <summary>
    /// The encryption dictionary read from a file; the entries are shared.
    /// </summary>
    public PDEncryption(DictObject dictionary) : base(dictionary.xref)
    {
        entries = dictionary.entries;
    }
}
