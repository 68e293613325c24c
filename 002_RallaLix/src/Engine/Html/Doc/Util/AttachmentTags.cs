namespace RallaLix.Engine.Html.Doc.Util;

/// <summary>
/// Attributes, subtypes and default names of attachment elements: icons (graph, attachment,
/// thumbnail, link), layers, and XMP or XFDF data embedded into the document.
/// </summary>
public static class AttachmentTags
{
    /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
    private static string[] slots;

    public const string attrSubtype = "subtype";

    public static string attrW => slots[0];

    public static string attrH => slots[1];

    public const string subTypeGraph = "graph";

    public const string subTypeAttachment = "attachment";

    public const string subTypeThumbnail = "thumbnail";

    public const string subTypeLink = "link";

    public const string subTypeLayer = "layer";

    public const string subTypeXmp = "xmp";

    public const string subTypeXfdf = "xfdf";

    public const string suffixJson = ".json";

    public const string suffixXfdf = ".xfdf";

    public static string fileNameMachineJson => slots[2];

    public static string fileNameXfdfXfdf => slots[3];

    /// <summary>Default name of embedded XFDF data.</summary>
    public static string sampleXfdfXfdf => slots[4];

    public const string mimeTypeXfdfXfdf = "application/vnd.adobe.xfdf";

    /// <summary>MIME type of embedded XMP data.</summary>
    public static string machineReadableMimeTypeXfdf => slots[5];

    /// <summary>End of the message given when embedded data is not well-formed XML.</summary>
    public static string sampleModifiedXfdf => slots[6];

    /// <summary>Dump endings of data and of sized attachments.</summary>
    public static string dataXfdf => slots[7];

    public static string data => slots[8];
}
