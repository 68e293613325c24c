namespace RallaLix.Engine.Pdf.Parser.Obj;

/// <summary>
/// Names and keys of the objects the writer builds: stream filters, page tree, outlines, embedded
/// files and colour profiles.
/// </summary>
public static class PdfName
{
    /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
    private static string[] slots;

    public const string A = "A";
    public const string E = "E";
    public const string F = "F";
    public const string N = "N";
    public const string P = "P";
    public const string ALTERNATE = "Alternate";
    public const string Alternative = "Alternative";
    public const string ApplicationXml = "application/xml";
    public const string Data = "Data";
    public const string Desc = "Desc";
    public const string DocumentAction = "DocumentAction";
    /// <summary>The script of the print action: print without showing the dialog.</summary>
    public static string DocumentActionCode => slots[0];
    public const string EmbeddedFile = "EmbeddedFile";
    public const string FILTER = "Filter";
    public const string FLATE = "FlateDecode";
    public static string FLATEBROTLI => slots[1];
    public const string LENGTH = "Length";
    public const string Metadata = "Metadata";
    public const string Names = "Names";
    public const string Outlines = "Outlines";
    public const string PAGE = "Page";
    public const string PAGES = "Pages";
    public const string UseOutlines = "UseOutlines";
    public const string XYZ = "XYZ";
}
