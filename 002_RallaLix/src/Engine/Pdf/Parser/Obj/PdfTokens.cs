using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;

namespace RallaLix.Engine.Pdf.Parser.Obj;

/// <summary>
/// Pieces of PDF syntax that the objects write, and the byte conversions of their text.
/// </summary>
public static class PdfTokens
{
    public const string EMPTYSTR = "";
    public const string SPACE = " ";
    public const string SLASH = "/";
    public const string NULL = "null";
    public const string REF = " R";
    /// <summary>Separator of number and generation in the keys of Objects.ids, e.g. "12_0".</summary>
    public const string BLANK = "_";
    /// <summary>Escapes of a space and a slash inside a name (PDF 32000-1, 7.3.5).</summary>
    public const string NAMEPREFIX = "#20";
    public const string NAMESEP = "#2F";
    public const string SPACED_LT2 = " <<";
    public const string SPACED_GT2 = " >>";
    /// <summary>Opens a dictionary as it is written.</summary>
    public const string STREAM_BREAK_NL = "<<";
    public const string OBJ_OPEN = " obj\n";
    public const string ENDOBJ_NL = "\nendobj\n";
    public const string STREAM_NL = "\nstream\n";
    public const string ENDSTREAMENDOBJ_NL = "\nendstream";
    public const string NEWSTREAM = " stream";

    /// <summary>
    /// One byte per character, as content streams and names are written.
    /// </summary>
    public static sbyte[] StringToByte(string text)
    {
        return JString.GetBytes(text, StandardCharsets.ISO_8859_1);
    }

    /// <summary>
    /// XML (the XMP metadata) is written in UTF-8.
    /// </summary>
    public static sbyte[] StringToByteXml(string text)
    {
        return JString.GetBytes(text, StandardCharsets.UTF_8);
    }
}
