namespace RallaLix.Engine.Pdf.Builder;

/// <summary>
/// Content-stream operators with the separators they are printed with.
/// </summary>
public static class Operator
{
    public const string OP_EMU = "Embedded file '";
    public const string OP_Q = "Q\n";
    public const string OP_W = " ";
    public const string OP_gs_lc = "0 0 ";
    public const string OP_q_lc = "q\n";
    public const string OP_re = " re f\n";
}
