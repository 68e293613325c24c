namespace RallaLix.Engine.Pdf.Cos.Util;

/// <summary>
/// Format strings that JString.Format fills; they hold no state, so any thread may use them.
/// </summary>
public static class ThreadSafeNumberFormat
{
    /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
    private static string[] slots;

    /// <summary>
    /// A PDF date (PDF 32000-1, 7.9.4) from year, month, day, hour, minute, second, the sign of the
    /// offset and its hours and minutes.
    /// </summary>
    public static string DATE_FORMAT => slots[0];
}
