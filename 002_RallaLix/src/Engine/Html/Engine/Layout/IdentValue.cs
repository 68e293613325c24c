namespace RallaLix.Engine.Html.Engine.Layout;

/// <summary>Keywords that the intrinsic sizing compares computed values against.</summary>
public static class IdentValue
{
    /// <summary>
    /// Keywords are in lower case, as CSS writes them, so a case-sensitive match needs the computed
    /// value in lower case too.
    /// </summary>
    public const string BORDER_BOX = "border-box";
    public const string COLUMN = "column";
    public const string COLUMN_REVERSE = "column-reverse";
    public const string INSIDE = "inside";
    public const string NOWRAP = "nowrap";
    public const string PRE = "pre";
    public const string PRE_LINE = "pre-line";
    public const string PRE_WRAP = "pre-wrap";
    public const string WRAP = "wrap";
    public const string WRAP_REVERSE = "wrap-reverse";
}
