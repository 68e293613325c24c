namespace RallaLix.Engine.Pdf;

/// <summary>
/// The engine's constants, and the content-stream operators the PDF writer prints, each with the
/// separators it is printed with. V and M are the bare operators, as read back when a path is
/// split into lines.
/// </summary>
public class Constants : RallaLix.Engine.Constants
{
    /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
    private static string[] slots;

    public const string spaceChar = " ";
    public const string NL = "\n";
    public const string m = " m\n";
    public const string l = " l\n";
    public static string k => slots[0];
    public const string c = " c\n";
    public const string v = " v\n";
    public const string y = " y\n";
    public const string V = "v";
    public const string M = "m";
    public const string h = "h\n";
    public static string re => slots[1];
    public const string RE = " re\n";
    public static string reW => slots[2];
    public static string R => slots[3];
    public const string n = "n\n";
    public const string f = "f\n";
    public const string S = "S\n";
    public const string s = "s\n";
    public const string W = "W\n";
    public const string WSTAR = "W*\n";
    public const string w = " w\n";
    public static string F => slots[4];
    public const string RG = " RG\n";
    public const string q = "q\n";
    public static string QD => slots[5];
    /// <summary>Resource names of graphics states and soft masks start with these.</summary>
    public const string gs = "GS";
    public static string sh => slots[6];
    /// <summary>Sets a graphics state by its resource name: gsDEF + name + Q.</summary>
    public static string gsDEF => slots[7];
    public static string Q => slots[8];
}
