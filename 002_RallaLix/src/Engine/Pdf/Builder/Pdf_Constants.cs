using RallaLix.Java.Nio.Charset;

namespace RallaLix.Engine.Pdf.Builder;

/// <summary>
/// Keys, names and content-stream pieces of the page objects the writer builds: page, resources, attachments, shadings and patterns.
/// </summary>
public static class Pdf_Constants
{
    /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
    private static string[] slots;

    /// <summary>
    /// The keys and names here have no leading slash. XYISlash holds that character on its own.
    /// </summary>
    public const string ANNOTATIONS = "Annots";
    public const string AP = "AP";
    public const string BBOX = "BBox";
    public const string BOUNDS = "Bounds";
    public const string C1 = "C1";
    public const string COLORSPACE = "ColorSpace";
    public const string CONTENTS = "Contents";
    public const string COORDS = "Coords";
    public const string CS = "CS";
    public const string DOMAIN = "Domain";
    public const string D_RGB = "DeviceRGB";
    public const string EF = "EF";
    /// <summary>
    /// These members read from slots on each access instead of holding a constant. Because of that,
    /// they cannot be used where C# requires a constant, such as a case label.
    /// </summary>
    public static string EFF => slots[0];
    public static string EMBEDDED => slots[1];
    public const string EMBEDDED_FILE = "EmbeddedFile";
    public const string EMPTY = "";
    public const string ENCODE = "Encode";
    public const string EXTEND = "Extend";
    public const string F = "F";
    public const string FILEATTACH = "FileAttachment";
    public const string FILESPEC = "Filespec";
    public const string FONT = "Font";
    public const string FORM = "Form";
    public const string FS = "FS";
    public static string FUNCS => slots[2];
    public const string FUNCTIONS = "Functions";
    public const string FUNCTION_TYPE = "FunctionType";
    public const string GRAPH = "Graph";
    public const string GROUP = "Group";
    public const string IMAGE_B = "ImageB";
    public const string IMAGE_C = "ImageC";
    public const string IMAGE_I = "ImageI";
    public const string LINK = "Link";
    public const string MATRIX = "Matrix";
    public const string MEDIABOX = "MediaBox";
    public const string N = "N";
    public const string NAME = "Name";
    public const string PAGE = "Page";
    public const string PAINT_TYPE = "PaintType";
    public static string PARAMS_SZ => slots[3];
    public const string PATTERN = "Pattern";
    public const string PDF = "PDF";
    public const string PROCSET = "ProcSet";
    public const string PTYPE = "PatternType";
    public static string PTYPE_PATTERN => slots[4];
    public static string RANGE => slots[5];
    public const string RECT = "Rect";
    public const string RESOURCES = "Resources";
    public const string SHADING = "Shading";
    public const string SHTYPE = "ShadingType";
    public const string SPACE = " ";
    public const string STRUCTPARENTS = "StructParents";
    public static string STYPE => slots[6];
    public const string SUBTYPE = "Subtype";
    public const string TEXT = "Text";
    public const string TRANSPARENCY = "Transparency";
    public const string TYPE = "Type";
    public const string UF = "UF";
    public const string XOBJECT = "XObject";
    public const string XSTEP = "XStep";
    public const string YSTEP = "YStep";
    /// <summary>
    /// The cm operator concatenates a matrix onto the current transformation. The leading space and
    /// trailing newline let it follow the six numbers directly and end the line.
    /// </summary>
    public const string XYCM = " cm\n";
    public static string XYDo => slots[7];
    public const string XYISlash = "/";
    public static string XYRE => slots[8];
    public static string XYW => slots[9];
    public static string XYWnq => slots[10];
    public static string XYn => slots[11];
    public static string XYp => slots[12];
    public static string XYq => slots[13];
    public static string XYw => slots[14];
    public static string XYx => slots[15];
    /// <summary>
    /// The leading space lets this text follow a number with no separator added.
    /// </summary>
    public const string ZERO_ZERO = " 0 0";

    /// <summary>The charset of content-stream text, one byte per character.</summary>
    public static readonly Charset LATIN_1 = StandardCharsets.ISO_8859_1;
}
