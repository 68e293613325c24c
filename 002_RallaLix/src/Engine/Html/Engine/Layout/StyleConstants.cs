namespace RallaLix.Engine.Html.Engine.Layout;

/// <summary>Property names, feature and table tags, family names and key parts that <see cref="FontResolver"/> uses.</summary>
public static class StyleConstants
{
    /// <summary>Never filled: the members read from here are hidden strings.</summary>
    private static string[] slots;

    public const string Arial = "arial";
    /// <summary>
    /// Internal members read slots 0 to 9 in declaration order; the public constants take no slot.
    /// </summary>
    internal static string Bold => slots[0];
    public const string Cmap = "cmap";
    public const string Courier = "courier";
    /// <summary>
    /// Both extensions include the leading dot.
    /// </summary>
    public const string Dotttc = ".ttc";
    public const string Dotttf = ".ttf";
    public const string Empty = "";
    internal static string Fmt0 => slots[1];
    public const string FontSynthesisStyle = "font-synthesis-style";
    public const string FontSynthesisWeight = "font-synthesis-weight";
    public const string Head = "head";
    public const string Helvetica = "helvetica";
    internal static string IncludeFontCachingDebugCodeSeparator => slots[2];
    public const string Maxp = "maxp";
    public const string Monospace = "monospace";
    public const string None = "none";
    internal static string PakDolorum => slots[3];
    internal static string PalatalForm => slots[4];
    internal static string Port => slots[5];
    internal static string Rubi => slots[6];
    internal static string Ruby => slots[7];
    internal static string RubyForm => slots[8];
    internal static string Rvrn => slots[9];
    public const string Sansserif = "sans-serif";
    public const string Serif = "serif";
    public const string Verdana = "verdana";
    /// <summary>
    /// Table tags are four-character OpenType codes and are case-sensitive: VORG is upper case, the
    /// others lower case.
    /// </summary>
    public const string Vhea = "vhea";
    public const string Vmtx = "vmtx";
    public const string Vorg = "VORG";
}
