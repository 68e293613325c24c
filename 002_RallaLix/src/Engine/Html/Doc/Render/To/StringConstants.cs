namespace RallaLix.Engine.Html.Doc.Render.To;

/// <summary>
/// Marker text the image target looks for in watermark content. Its text is hidden like the bgq
/// ones; nothing fills the slot in this source.
/// </summary>
internal static class StringConstants
{
    private static string[] hidden;

    public static string TAGPD4ML1 => hidden[0];
}
