namespace RallaLix.Engine.Pdf.Builder;

/// <summary>
/// Content-stream operators with the separators they are printed with.
/// </summary>
public static class Operator
{
    /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
    private static string[] slots;

    public static string OP_EMU => slots[0];
    public const string OP_Q = "Q\n";
    public static string OP_W => slots[1];
    public static string OP_gs_lc => slots[2];
    public const string OP_q_lc = "q\n";
    public static string OP_re => slots[3];
}
