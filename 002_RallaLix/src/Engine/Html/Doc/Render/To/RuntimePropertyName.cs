namespace RallaLix.Engine.Html.Doc.Render.To;

/// <summary>
/// Names of the runtime properties the target renderers read from the document.
/// </summary>
internal static class RuntimePropertyName
{
    /// <summary>Trailing blank pages are dropped unless this is "false".</summary>
    public const string DROP_LAST_BLANK_PAGE = "pd4ml.drop.last.blank.page";
}
