namespace RallaLix.Engine.Pdf.Cos.Util;

/// <summary>
/// Format strings that JString.Format fills; they hold no state, so any thread may use them.
/// </summary>
public static class ThreadSafeNumberFormat
{
    /// <summary>
    /// A PDF date (PDF 32000-1, 7.9.4) from year, month, day, hour, minute, second, the sign of the
    /// offset and its hours and minutes, e.g. D:20240131235959+05'30'.
    /// </summary>
    public const string DATE_FORMAT = "D:%04d%02d%02d%02d%02d%02d%c%02d'%02d'";
}
