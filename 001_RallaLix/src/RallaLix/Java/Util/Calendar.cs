namespace RallaLix.Java.Util;

/// <summary>Java's Calendar: an instant read in a time zone, field by field.</summary>
public abstract class Calendar
{
    public const int YEAR = 1;
    public const int MONTH = 2;
    public const int DATE = 5;
    public const int DAY_OF_MONTH = 5;
    public const int HOUR_OF_DAY = 11;
    public const int MINUTE = 12;
    public const int SECOND = 13;
    public const int ZONE_OFFSET = 15;
    public const int DST_OFFSET = 16;

    private long time;
    private TimeZone zone;

    /// <summary>The current time in the default time zone.</summary>
    protected Calendar()
    {
        time = RallaLix.Java.Lang.JSystem.CurrentTimeMillis();
        zone = TimeZone.GetDefault();
    }

    public static Calendar GetInstance() => new GregorianCalendar();

    public long GetTimeInMillis() => time;

    public void SetTimeInMillis(long millis) => time = millis;

    public TimeZone GetTimeZone() => zone;

    public void SetTimeZone(TimeZone value) => zone = value;

    /// <summary>
    /// The field's value at this instant in this zone; MONTH counts from 0, and the two offsets
    /// are in milliseconds (the standard offset, and the daylight saving added to it).
    /// </summary>
    public int Get(int field)
    {
        var info = zone.ToTimeZoneInfo();
        var local = System.TimeZoneInfo.ConvertTime(System.DateTimeOffset.FromUnixTimeMilliseconds(time), info);
        return field switch
        {
            YEAR => local.Year,
            MONTH => local.Month - 1,
            DAY_OF_MONTH => local.Day,
            HOUR_OF_DAY => local.Hour,
            MINUTE => local.Minute,
            SECOND => local.Second,
            ZONE_OFFSET => (int)info.BaseUtcOffset.TotalMilliseconds,
            DST_OFFSET => (int)(local.Offset - info.BaseUtcOffset).TotalMilliseconds,
            _ => throw new RallaLix.Java.Lang.IllegalArgumentException("field " + field),
        };
    }
}

/// <summary>Java's GregorianCalendar.</summary>
public class GregorianCalendar : Calendar
{
    public GregorianCalendar()
    {
    }
}

/// <summary>Java's TimeZone over a .NET TimeZoneInfo.</summary>
public class TimeZone
{
    private readonly System.TimeZoneInfo info;

    private TimeZone(System.TimeZoneInfo info) => this.info = info;

    public static TimeZone GetDefault() => new TimeZone(System.TimeZoneInfo.Local);

    /// <summary>"GMT", "UTC" and ids the system does not know give GMT, as in Java.</summary>
    public static TimeZone GetTimeZone(string id)
    {
        if (id != "GMT" && id != "UTC" && System.TimeZoneInfo.TryFindSystemTimeZoneById(id, out var found))
            return new TimeZone(found);
        return new TimeZone(System.TimeZoneInfo.Utc);
    }

    /// <summary>The offset from UTC, in milliseconds, at the given instant.</summary>
    public int GetOffset(long date) => (int)info.GetUtcOffset(System.DateTimeOffset.FromUnixTimeMilliseconds(date)).TotalMilliseconds;

    public string GetID() => info.Id;

    internal System.TimeZoneInfo ToTimeZoneInfo() => info;
}
