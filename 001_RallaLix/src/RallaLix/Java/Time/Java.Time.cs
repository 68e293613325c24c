using System;
using RallaLix.Java.Time.Format;
using RallaLix.Java.Util;

namespace RallaLix.Java.Time
{
    /*
     * Минимальный API java.time (только фактически вызываемый pd4ml), реализованный через .NET, чтобы код pd4ml компилировался.
     */
    public sealed class ZoneOffset
    {
        public static readonly ZoneOffset UTC = new ZoneOffset();
    }

    /// <summary>
    /// Wraps an instant, and formatting always renders it in GMT.
    /// </summary>
    public sealed class OffsetDateTime
    {
        private readonly DateTimeOffset _value;

        private OffsetDateTime(DateTimeOffset value) { _value = value; }

        /// <summary>
        /// Captures the current instant in UTC.
        /// </summary>
        public static OffsetDateTime Now(ZoneOffset zone) => new OffsetDateTime(DateTimeOffset.UtcNow);

        public string Format(DateTimeFormatter formatter) => formatter.FormatOffset(_value);
    }
}
