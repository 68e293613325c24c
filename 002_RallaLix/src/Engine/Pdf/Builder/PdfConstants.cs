namespace RallaLix.Engine.Pdf.Builder;

/// <summary>
/// Keys and names of the document-level objects the writer builds: outlines, actions, destinations, associated and embedded files and XMP metadata.
/// </summary>
public static class PdfConstants
{
    /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
    private static string[] slots;

    public const string AF = "AF";
    public static string AFRelationship => slots[0];
    /// <summary>
    /// This is the literal key. The AFRelationship property holds its own text, and
    /// EmbedXmlAttachment sets both on one dictionary.
    /// </summary>
    public const string AFRelationshipTag = "AFRelationship";
    public const string BBox = "BBox";
    public static string Checksum => slots[1];
    public const string Count = "Count";
    public const string CreationDate = "CreationDate";
    public const string Desc = "Desc";
    public const string Dest = "Dest";
    public static string DocumentAction => slots[2];
    public static string EF => slots[3];
    public const string EmbeddedFile = "EmbeddedFile";
    public const string EmbeddedFiles = "EmbeddedFiles";
    public const string Empty = "";
    /// <summary>
    /// EmbedXmlAttachment writes the file name under both F and UF, so the two keys hold the same
    /// text.
    /// </summary>
    public const string F = "F";
    public const string First = "First";
    public static string InternalLink => slots[4];
    public const string JS = "JS";
    public const string JavaScript = "JavaScript";
    public const string Last = "Last";
    public const string Matrix = "Matrix";
    public static string Metadata => slots[5];
    public const string ModDate = "ModDate";
    public const string Names = "Names";
    public const string Next = "Next";
    public const string OpenAction = "OpenAction";
    public const string PageMode = "PageMode";
    public const string Params = "Params";
    public const string Parent = "Parent";
    public const string Prev = "Prev";
    public const string Resources = "Resources";
    public const string S = "S";
    public const string Subtype = "Subtype";
    public const string Type = "Type";
    public const string UF = "UF";
    public static string URI => slots[6];
    /// <summary>
    /// Uri is the catalog key that SetBaseUri writes. The URI property names the entry inside that
    /// dictionary.
    /// </summary>
    public const string Uri = "URI";
    public const string UriFileSchema = "file:";
}
