namespace RallaLix.Engine.Html.Doc.Render.To;

/// <summary>
/// Names shared by the DOCX target: the main document part, and the extras markers of content
/// that repeats on every page or exists only as PDF optional content.
/// </summary>
internal static class Attr
{
    public const string UA_DOCUMENT = "word/document.xml";

    public const string REPEATS_IN_PAGINATED_MEDIA = "repeats-in-paginated-media";

    public const string PDF_OPTIONAL_CONTENT = "pdf-optional-content";
}
