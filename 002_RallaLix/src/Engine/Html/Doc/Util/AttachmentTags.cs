namespace RallaLix.Engine.Html.Doc.Util;

/// <summary>
/// Attributes, subtypes and default names of attachment elements: icons (graph, attachment,
/// thumbnail, link), layers, and XMP or XFDF data embedded into the document.
/// </summary>
public static class AttachmentTags
{
    public const string attrSubtype = "subtype";

    public const string attrW = "width";

    public const string attrH = "height";

    public const string subTypeGraph = "graph";

    public const string subTypeAttachment = "attachment";

    public const string subTypeThumbnail = "thumbnail";

    public const string subTypeLink = "link";

    public const string subTypeLayer = "layer";

    public const string subTypeXmp = "xmp";

    public const string subTypeXfdf = "xfdf";

    public const string suffixJson = ".json";

    public const string suffixXfdf = ".xfdf";

    public const string fileNameMachineJson = "data.json";

    public const string fileNameXfdfXfdf = "data.xfdf";

    /// <summary>Default name of embedded XFDF data.</summary>
    public const string sampleXfdfXfdf = "form.xfdf";

    public const string mimeTypeXfdfXfdf = "application/vnd.adobe.xfdf";

    /// <summary>MIME type of embedded XMP data.</summary>
    public const string machineReadableMimeTypeXfdf = "application/rdf+xml";

    /// <summary>End of the message given when embedded data is not well-formed XML.</summary>
    public const string sampleModifiedXfdf = " data is not well-formed XML";

    /// <summary>Dump endings of data and of sized attachments.</summary>
    public const string dataXfdf = " (data)\n";

    public const string data = "\n";
}
