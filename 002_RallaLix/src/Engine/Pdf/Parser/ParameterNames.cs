namespace RallaLix.Engine.Pdf.Parser;

/// <summary>
/// Pieces of the cross-reference section and trailer that PdfDoc writes, and the names of the
/// runtime properties it reads.
/// </summary>
public static class ParameterNames
{
    /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
    private static string[] slots;

    public static string XREF => slots[0];
    public const string TRAILER = "trailer\n";
    public const string INFO = "/Info ";
    public const string ROOT = "/Root ";
    public const string START_XREF = "startxref";
    public const string EOL = "\n";
    public const string END_OF_FILE = "%%EOF\n";

    /// <summary>The property that selects the page mode the viewer opens with.</summary>
    public static string PAGE_MODE => slots[1];

    /// <summary>The property that replaces the producer string.</summary>
    public static string TITLE => slots[2];

    /// <summary>Names of the graphics states set before and after overlaid content.</summary>
    public const string BG_KEY_SUFFIX = "bg";
    public const string FG_KEY_SUFFIX = "fg";
}
