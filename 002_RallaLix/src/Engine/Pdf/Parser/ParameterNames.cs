namespace RallaLix.Engine.Pdf.Parser;

/// <summary>
/// Pieces of the cross-reference section and trailer that PdfDoc writes, and the names of the
/// runtime properties it reads.
/// </summary>
public static class ParameterNames
{
    public const string XREF = "xref\n0 ";
    public const string TRAILER = "trailer\n";
    public const string INFO = "/Info ";
    public const string ROOT = "/Root ";
    public const string START_XREF = "startxref";
    public const string EOL = "\n";
    public const string END_OF_FILE = "%%EOF\n";

    /// <summary>The property that selects the page mode the viewer opens with.</summary>
    public const string PAGE_MODE = "pd4ml.document.view.mode";

    /// <summary>The property that replaces the producer string.</summary>
    public const string TITLE = "pd4ml.producer";

    /// <summary>Names of the graphics states set before and after overlaid content.</summary>
    public const string BG_KEY_SUFFIX = "bg";
    public const string FG_KEY_SUFFIX = "fg";
}
