namespace RallaLix.Engine.Html.Doc.Util;

/// <summary>
/// Attribute names and data suffixes of embedded attachments.
/// </summary>
public static class PdOperators
{
    /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
    private static string[] slots;

    /// <summary>Attribute naming the attached resource; without it the element text is used.</summary>
    public static string AContent => slots[0];

    public const string AName = "name";

    public const string AMimetype = "mimetype";

    /// <summary>File name of embedded XML data.</summary>
    public static string PCode => slots[1];

    public const string CXml = ".xml";

    public const string CFods = ".fods";

    public const string CXfd = ".xfd";

    public const string CUtf8 = "UTF-8";
}
