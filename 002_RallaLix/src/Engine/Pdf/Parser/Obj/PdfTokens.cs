using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;

namespace RallaLix.Engine.Pdf.Parser.Obj;

/// <summary>
/// Pieces of PDF syntax that the objects write, and the byte conversions of their text.
/// </summary>
public static class PdfTokens
{
    /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
    private static string[] slots;

    public const string EMPTYSTR = "";
    public const string SPACE = " ";
    public const string SLASH = "/";
    public const string NULL = "null";
    public const string REF = " R";
    /// <summary>Separator of number and generation in the keys of Objects.ids.</summary>
    public static string BLANK => slots[0];
    public static string NAMEPREFIX => slots[1];
    public static string NAMESEP => slots[2];
    public const string SPACED_LT2 = " <<";
    public const string SPACED_GT2 = " >>";
    /// <summary>Opens a dictionary as it is written.</summary>
    public static string STREAM_BREAK_NL => slots[3];
    public const string OBJ_OPEN = " obj\n";
    public const string ENDOBJ_NL = "\nendobj\n";
    public const string STREAM_NL = "\nstream\n";
    public static string ENDSTREAMENDOBJ_NL => slots[4];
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
