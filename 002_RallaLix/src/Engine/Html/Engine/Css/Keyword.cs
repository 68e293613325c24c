namespace RallaLix.Engine.Html.Engine.Css;

/// <summary>
/// The media types and media query keywords the media code compares with.
/// </summary>
public static class Keyword
{
    public const string ALL = "all";

    public const string DARK = "dark";

    public const string LANDSCAPE = "landscape";

    public const string NOT = "not";

    public const string PORTRAIT = "portrait";

    public const string PRINT = "print";

    public const string SCREEN = "screen";
}
