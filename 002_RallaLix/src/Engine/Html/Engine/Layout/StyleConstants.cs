namespace RallaLix.Engine.Html.Engine.Layout;

/// <summary>Property names, feature and table tags, family names and key parts that <see cref="FontResolver"/> uses.</summary>
public static class StyleConstants
{
    public const string Arial = "arial";
    public const string Bold = " bold";
    public const string Cmap = "cmap";
    public const string Courier = "courier";
    public const string Dotttc = ".ttc";
    public const string Dotttf = ".ttf";
    public const string Empty = "";
    public const string Fmt0 = "U+%04X";
    public const string FontSynthesisStyle = "font-synthesis-style";
    public const string FontSynthesisWeight = "font-synthesis-weight";
    public const string Head = "head";
    public const string Helvetica = "helvetica";
    public const string IncludeFontCachingDebugCodeSeparator = "|";
    public const string Maxp = "maxp";
    public const string Monospace = "monospace";
    public const string None = "none";
    public const string PakDolorum = "symbol";
    public const string PalatalForm = "vert";
    public const string Port = "times";
    public const string Rubi = "c2pc";
    public const string Ruby = "pcap";
    public const string RubyForm = "smcp";
    public const string Rvrn = "vrt2";
    public const string Sansserif = "sans-serif";
    public const string Serif = "serif";
    public const string Verdana = "verdana";
    public const string Vhea = "vhea";
    public const string Vmtx = "vmtx";
    public const string Vorg = "VORG";
}
