namespace RallaLix.Engine.Commons;

/// <summary>
/// Markers and defaults of the PDF writer: the file header and startxref markers, the default
/// document language, the producer logo and the denotation of resource names in content streams.
/// </summary>
public static class Runes
{
    /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
    private static string[] slots;

    public const string PDF_SIG = "%PDF-";
    public const string STARTXREF = "startxref";
    public const string EOF = "%%EOF";
    public const string EOL = "\n";
    public const string SPACE = " ";
    public static string DEFAULT_LANG => slots[0];
    public static string LOGO => slots[1];
    /// <summary>Starts a resource name in a content stream, e.g. /Im1 Do.</summary>
    public const string KEY_DENOTATION = "/";

    /// <summary>
    /// The library whose version the producer string carries.
    /// </summary>
    public static class ELBEVIO
    {
        public static string GetVersion()
        {
            return RallaLix.Engine.PD4ML.GetVersion();
        }
    }
}
