namespace RallaLix.Engine.Html.Doc.Render.To;

/// <summary>
/// Names of the runtime properties the target renderers read from the document.
/// </summary>
internal static class RuntimePropertyName
{
    /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
    private static string[] slots;

    /// <summary>Trailing blank pages are dropped unless this is "false".</summary>
    public static string DROP_LAST_BLANK_PAGE => slots[0];
}
