using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Util;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Pdf.Cos.Util;

/// <summary>
/// Tiny <c>D:YYYYMMDDHHmmSS+ZZ'mm'</c> writer matching PDF 1.7 §7.9.4. Uses the calendar's
/// timezone for the offset part; no UT marker.
/// </summary>
public sealed class PdfDates
{
    /// <summary>
    /// System property naming a fixed PDF date string (already serialised, <c>D:YYYYMMDDHHmmSS±HH'mm'</c>)
    /// that is returned instead of the wall clock, so two independent runs of the same input
    /// can produce byte-identical PDFs.
    /// </summary>
    public const string OVERRIDE_PROPERTY = "pd4ml.document.date";

    private PdfDates()
    {
    }

    /// <summary>
    /// Returns the current time as <c>/Info /CreationDate</c>-ready text. Consults the
    /// {@code pd4ml.document.date} sysprop first so the date can be frozen; falls through
    /// to the wall-clock default otherwise.
    /// </summary>
    public static string Now()
    {
        // Any set value, even an empty or malformed one, is returned verbatim without validation.
        string? pinned = JSystem.GetProperty(OVERRIDE_PROPERTY);
        if (pinned is not null)
        {
            return pinned;
        }
        return Format(Calendar.GetInstance());
    }

    public static string Format(Calendar cal)
    {
        // The offset is taken at the calendar's own instant, so daylight saving time applies. For
        // example, +330 minutes gives sign '+', hours 5, minutes 30.
        int totalMinutes = cal.GetTimeZone().GetOffset(cal.GetTimeInMillis()) / 60000;
        char sign = totalMinutes >= 0 ? '+' : '-';
        // The sign is split off first so that a negative offset such as -90 gives -01'30' and not
        // -1'-30'.
        int total = JMath.Abs(totalMinutes);
        int hours = total / 60;
        int minutes = total % 60;
        return JString.Format(ThreadSafeNumberFormat.DATE_FORMAT, cal.Get(Calendar.YEAR),
            cal.Get(Calendar.MONTH) + 1, cal.Get(Calendar.DATE), cal.Get(Calendar.HOUR_OF_DAY),
            cal.Get(Calendar.MINUTE), cal.Get(Calendar.SECOND), sign, hours, minutes);
    }
}
