namespace RallaLix.Engine.Html.Doc.Util;

/// <summary>
/// Attribute names and data suffixes of embedded attachments.
/// </summary>
public static class PdOperators
{
    /// <summary>Attribute naming the attached resource; without it the element text is used.</summary>
    public const string AContent = "src";

    public const string AName = "name";

    public const string AMimetype = "mimetype";

    /// <summary>File name of embedded XML data.</summary>
    public const string PCode = "data.xml";

    public const string CXml = ".xml";

    public const string CFods = ".fods";

    public const string CXfd = ".xfd";

    public const string CUtf8 = "UTF-8";
}
