namespace RallaLix.Engine.Pdf.Parser;

/// <summary>
/// Values of the catalog's /PageMode (PDF 32000-1, 7.7.2).
/// </summary>
public static class PageMode
{
    /// <summary>
    /// If the catalog has no /PageMode, the standard's default is UseNone.
    /// </summary>
    public const string PAGE_MODE_USE_NONE = "UseNone";
    public const string PAGE_MODE_USE_OUTLINES = "UseOutlines";
    public const string PAGE_MODE_USE_THUMBS = "UseThumbs";
    public const string PAGE_MODE_FULL_SCREEN = "FullScreen";
    public const string PAGE_MODE_USE_OC = "UseOC";
    public const string PAGE_MODE_USE_ATTACHMENTS = "UseAttachments";
}
