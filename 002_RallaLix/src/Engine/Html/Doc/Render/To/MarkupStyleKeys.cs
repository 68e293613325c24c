using RallaLix.Engine.Html.Doc.Css;

namespace RallaLix.Engine.Html.Doc.Render.To;

/// <summary>
/// Attributes of page markup (headers, footers, watermarks): the page scope it applies to, and
/// the flag that makes it apply over the per-position choice.
/// </summary>
internal static class MarkupStyleKeys
{
    /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
    private static string[] slots;

    public static string Pages() => slots[0];

    public static string Global()
    {
        return "global";
    }
}
