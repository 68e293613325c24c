namespace RallaLix.Engine.Html.Engine.Layout;

/// <summary>Element and attribute names that the intrinsic sizing checks.</summary>
public static class HtmlValues
{
    /// <summary>
    /// All names are in lower case, so a case-sensitive comparison matches only names that are
    /// already lower case.
    /// </summary>
    public const string CANVAS_ELEMENT = "canvas";
    public const string EMBED_ELEMENT = "embed";
    public const string IFRAME_ELEMENT = "iframe";
    public const string IMG_ELEMENT = "img";
    public const string INPUT_ELEMENT = "input";
    public const string OBJECT_ELEMENT = "object";
    public const string SVG_ELEMENT = "svg";
    public const string TYPE_ATTR = "type";
    public const string VIDEO_ELEMENT = "video";
}
