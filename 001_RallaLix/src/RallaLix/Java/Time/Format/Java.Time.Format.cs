using System;
using RallaLix.Java.Text;
using RallaLix.Java.Util;

namespace RallaLix.Java.Time.Format
{
    /*
     * Минимальный API java.time.format (только фактически вызываемый pd4ml), реализованный через .NET, чтобы код pd4ml компилировался.
     */
    public sealed class DateTimeFormatter
    {
        private readonly string _pattern;

        private DateTimeFormatter(string pattern) { _pattern = pattern; }

        public static DateTimeFormatter OfPattern(string pattern) => new DateTimeFormatter(pattern);

        /// <summary>
        /// A new SimpleDateFormat is made on each call, so no mutable formatter is shared.
        /// Locale.ROOT keeps the output independent of the host culture.
        /// </summary>
        internal string FormatOffset(DateTimeOffset value)
        {
            /* Java SimpleDateFormat трактует z/Z/X как смещение часового пояса её аргумента, а не как локальный ZoneRules, поэтому форматируем в UTC-в-виде-wall-clock. */
            var format = new SimpleDateFormat(_pattern, Locale.ROOT);
            format.SetTimeZone(RallaLix.Java.Util.TimeZone.GetTimeZone("GMT"));
            // Only the epoch milliseconds are passed on, so the source offset never reaches the
            // output: 01:00+01:00 prints as 00:00.
            return format.Format(new Date(value.ToUnixTimeMilliseconds()));
        }
    }
}
