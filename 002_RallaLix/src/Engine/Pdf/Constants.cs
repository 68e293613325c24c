namespace RallaLix.Engine.Pdf;

/// <summary>
/// The engine's constants, and the content-stream operators the PDF writer prints, each with the
/// separators it is printed with. V and M are the bare operators, as read back when a path is
/// split into lines.
/// </summary>
public class Constants : RallaLix.Engine.Constants
{
    public const string spaceChar = " ";
    public const string NL = "\n";
    public const string m = " m\n";
    public const string l = " l\n";
    public const string k = " l\n";
    public const string c = " c\n";
    public const string v = " v\n";
    public const string y = " y\n";
    public const string V = "v";
    public const string M = "m";
    public const string h = "h\n";
    public const string re = " re f\n";
    public const string RE = " re\n";
    public const string reW = " re W n\n";
    public const string R = " re f\n";
    public const string n = "n\n";
    public const string f = "f\n";
    public const string S = "S\n";
    public const string s = "s\n";
    public const string W = "W\n";
    public const string WSTAR = "W*\n";
    public const string w = " w\n";
    public const string F = " rg\n";
    public const string RG = " RG\n";
    public const string q = "q\n";
    public const string QD = "\nQ\n";
    /// <summary>Resource names of graphics states and soft masks start with these.</summary>
    public const string gs = "GS";
    public const string sh = "SM";
    /// <summary>Sets a graphics state by its resource name: gsDEF + name + Q.</summary>
    public const string gsDEF = "/";
    public const string Q = " gs\n";
}
