namespace RallaLix.Java.Text;

/// <summary>
/// Pattern-driven date formatter / parser. Java pattern letters are translated
/// to a .NET format string for output; parsing reads numeric fields leniently
/// along the pattern before falling back to the translated format.
/// </summary>
public class SimpleDateFormat : DateFormat
{
    /// <summary>
    /// ApplyPattern can replace this, and Format and Parse translate it again on every call.
    /// </summary>
    private string pattern;
    private readonly System.Globalization.CultureInfo culture;

    /// <summary>Default-pattern constructor.</summary>
    public SimpleDateFormat() : this(Keys.k("ajQ.a1B", 647093401)) {}

    /// <summary>Constructs with an explicit pattern.</summary>
    public SimpleDateFormat(string pattern) : this(pattern, global::RallaLix.Java.Util.Locale.GetDefault()) {}

    /// <summary>
    /// The default is the host's local zone, not UTC.
    /// </summary>
    private System.TimeZoneInfo zone = System.TimeZoneInfo.Local;

    /// <summary>Constructs with an explicit pattern and locale.</summary>
    public SimpleDateFormat(string pattern, global::RallaLix.Java.Util.Locale locale)
    {
        this.pattern = pattern;
        this.culture = locale.GetCultureInfo();
    }

    /// <summary>Replaces the pattern at runtime.</summary>
    /// <param name="p">New Java pattern (e.g. "yyyy-MM-dd").</param>
    public void ApplyPattern(string p)
    {
        pattern = p;
    }

    /// <summary>Returns the Java pattern.</summary>
    /// <returns>Java-style pattern string.</returns>
    public string ToPattern() => pattern;

    /// <summary>Sets the time zone used when interpreting/emitting timestamps.</summary>
    /// <param name="z">New time zone.</param>
    public override void SetTimeZone(RallaLix.Java.Util.TimeZone z) => zone = z.ToTimeZoneInfo();

    private string ToDotNetPattern(int ms = -1)
    {
        var sb = new System.Text.StringBuilder();
        int i = 0;
        while (i < pattern.Length)
        {
            char c = pattern[i];
            if (c == '\'')
            {
                int end = pattern.IndexOf('\'', i + 1);
                // Two adjacent quotes are an escaped quote in Java patterns, so both characters
                // are consumed.
                if (end == i + 1)
                {
                    sb.Append(Keys.k("W", 84));
                    i += 2;
                }
                else
                {
                    // A quote with no closing partner takes the rest of the pattern as literal
                    // text.
                    if (end < 0)
                    {
                        end = pattern.Length;
                    }
                    sb.Append('"').Append(pattern, i + 1, end - i - 1).Append('"');
                    i = end + 1;
                }
                continue;
            }
            if (!char.IsAsciiLetter(c))
            {
                // .NET treats these characters specially; '/' and ':' become the culture's
                // separators. Escaping keeps them verbatim.
                sb.Append(c is '"' or '%' or '/' or ':' or '\\' ? @"\" + c : c.ToString());
                i++;
                continue;
            }
            int run = 1;
            while (i + run < pattern.Length && pattern[i + run] == c)
            {
                run++;
            }
            // A single 'y' becomes "yyyy", a run of 2 becomes "yy", and other runs keep their
            // length. 'd', 'H', 'h', 'm' and 's' cap at 2, 'M' at 4, and 'S' writes the milliseconds
            // padded to the run (without ms, for parsing, 'f' capped at 7). Letters not listed are
            // copied unchanged and take their .NET meaning.
            sb.Append(c switch
            {
                'y' or 'u' => run == 2 ? "yy" : new string('y', System.Math.Max(run, run == 2 || run == 4 ? run : 4) == 4 ? (run == 2 ? 2 : (run == 1 ? 4 : run)) : run),
                'M' or 'L' => new string('M', System.Math.Min(run, 4)),
                'd' => new string('d', System.Math.Min(run, 2)),
                'H' => new string('H', System.Math.Min(run, 2)),
                'h' => new string('h', System.Math.Min(run, 2)),
                'm' => new string('m', System.Math.Min(run, 2)),
                's' => new string('s', System.Math.Min(run, 2)),
                'S' => ms < 0 ? new string('f', System.Math.Min(run, 7)) : "\"" + ms.ToString().PadLeft(run, '0') + "\"",
                'E' => run >= 4 ? Keys.k("dddd", 100) : Keys.k("ddd", 73059),
                'a' => Keys.k("tt", 33357),
                'X' or 'Z' or 'z' => Keys.k("zzz", 25098),
                _ => new string(c, run)
            });
            i += run;
        }
        return sb.ToString();
    }

    /// <summary>Formats the date using the current pattern and culture.</summary>
    public override string Format(global::RallaLix.Java.Util.Date date)
    {
        // Date milliseconds are a UTC instant, shown in the configured zone.
        var dto = System.TimeZoneInfo.ConvertTime(System.DateTimeOffset.FromUnixTimeMilliseconds(date.GetTime()), zone);
        string s = dto.ToString(ToDotNetPattern(dto.Millisecond), culture);
        if (pattern.Contains('Z'))
        {
            // Java 'Z' emits RFC 822 style offset (+0000) while .NET zzz is +00:00.
            s = s.Replace(dto.ToString(Keys.k("zzz", 25098), System.Globalization.CultureInfo.InvariantCulture), dto.ToString(Keys.k("zzz", 25098), System.Globalization.CultureInfo.InvariantCulture).Replace(Keys.k(":", 58), Keys.k("", 16070)));
        }
        return s;
    }

    private global::RallaLix.Java.Util.Date? TryParseLenient(string s)
    {
        // Fields missing from the pattern default to 1970-01-01 00:00:00.000 in the configured
        // zone.
        int year = 1970, month = 1, day = 1, hour = 0, minute = 0, second = 0, ms = 0;
        int idx = 0;
        int p = 0;
        while (p < pattern.Length)
        {
            char c = pattern[p];
            if (c == '\'')
            {
                // Quoted literals are not handled here. Returning null sends Parse to the
                // exact-format fallback.
                return null;
            }
            if (!char.IsAsciiLetter(c))
            {
                // Each non-letter pattern character must match exactly one input character.
                if (idx >= s.Length || s[idx] != c)
                {
                    return null;
                }
                idx++;
                p++;
                continue;
            }
            int run = 1;
            while (p + run < pattern.Length && pattern[p + run] == c)
            {
                run++;
            }
            // Unsupported letters, and text months (an 'M' run longer than 2), also hand off to
            // the fallback.
            if (Keys.k("yMdHmsSEhKaXwFDk", 136).IndexOf(c) < 0 || (c == 'M' && run > 2))
            {
                return null;
            }
            // When another letter follows, the digit count is capped at the run length, so
            // "yyyyMMdd" reads 4, 2 and 2 digits. Otherwise every following digit is taken.
            bool lastPatternLetter = p + run < pattern.Length && char.IsAsciiLetter(pattern[p + run]);
            int start = idx;
            while (idx < s.Length && char.IsAsciiDigit(s[idx]) && (!lastPatternLetter || idx - start < run))
            {
                idx++;
            }
            // Nine digits always fit in an int, so int.Parse cannot overflow.
            if (idx == start || idx - start > 9)
            {
                return null;
            }
            int val = int.Parse(s.AsSpan(start, idx - start), System.Globalization.CultureInfo.InvariantCulture);
            switch (c)
            {
                case 'y' or 'u':
                    if (run <= 2 && idx - start == 2)
                    {
                        // two-digit years land in the century starting 80 years ago
                        int pivot = DateTime.Now.Year - 80;
                        // With a pivot of 1945, "30" gives 1930, which is below the pivot, so it
                        // becomes 2030; "50" stays 1950.
                        year = pivot / 100 * 100 + val;
                        if (year < pivot)
                        {
                            year += 100;
                        }
                    }
                    else
                    {
                        year = val;
                    }
                    break;
                case 'M':
                    month = val;
                    break;
                case 'd':
                    day = val;
                    break;
                case 'H':
                    hour = val;
                    break;
                case 'k':
                    // 'k' counts hours 1-24, so 24 is midnight.
                    hour = val == 24 ? 0 : val;
                    break;
                case 'h':
                    // 'h' counts 1-12, so 12 maps to hour 0.
                    hour = val == 12 ? 0 : val;
                    break;
                case 'K':
                    hour = val;
                    break;
                case 'm':
                    minute = val;
                    break;
                case 's':
                    second = val;
                    break;
                case 'S':
                    ms = val;
                    break;
            }
            p += run;
        }
        // Years outside DateTime's range go to the fallback instead of throwing.
        if (year < 1 || year > 9999)
        {
            return null;
        }
        // Fields are added onto January 1, so out-of-range values roll over instead of failing.
        // Month 13 becomes January of the next year, and day 32 spills into the next month.
        var local = new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Unspecified)
            .AddMonths(month - 1).AddDays(day - 1).AddHours(hour).AddMinutes(minute).AddSeconds(second).AddMilliseconds(ms);
        // The offset is the configured zone's offset at that wall-clock time.
        var dto = new System.DateTimeOffset(local, zone.GetUtcOffset(local));
        return new global::RallaLix.Java.Util.Date(dto.ToUnixTimeMilliseconds());
    }

    /// <summary>Parses a Java <c>Date</c> from the given string.</summary>
    /// <param name="source">Source string formatted per the current pattern.</param>
    /// <returns>Parsed <c>Date</c>.</returns>
    /// <exception cref="global::RallaLix.Java.Text.ParseException">Input does not match the pattern.</exception>
    public override global::RallaLix.Java.Util.Date Parse(string source)
    {
        // .NET cannot parse a Java pattern directly. Walk the pattern leniently instead:
        // letters pull digits (capped by the pattern run, so adjacent letters
        // never over-consume), literals must appear verbatim, and the
        // day-of-year / day-of-week / AM-PM / zone letters are accepted but not
        // used to build the value.
        if (source != null && TryParseLenient(source) is { } d)
        {
            return d;
        }
        // When the text has no offset, the wall-clock value is read in the configured zone.
        if (System.DateTimeOffset.TryParseExact(source, ToDotNetPattern(), culture, System.Globalization.DateTimeStyles.AssumeLocal, out var dto))
        {
            if (DateTime.TryParseExact(source, ToDotNetPattern(), culture, System.Globalization.DateTimeStyles.None, out var dt) && dt.Kind == DateTimeKind.Unspecified)
            {
                dto = new System.DateTimeOffset(dt, zone.GetUtcOffset(dt));
            }
            return new global::RallaLix.Java.Util.Date(dto.ToUnixTimeMilliseconds());
        }
        throw new ParseException("Unparseable date: " + source + global::ja.Messages.M(), 0);
    }
}
