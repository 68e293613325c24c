/*
 * Converts a duration in a TimeUnit to milliseconds. Finer units truncate toward zero, and coarser
 * units multiply in long arithmetic, which wraps on overflow in an unchecked context.
 */
namespace RallaLix.Java.Util.Concurrent;

/// <summary>Conversion helpers for java.util.concurrent.TimeUnit.</summary>
public static class TimeUnits
{
    public static long ToMillis(this TimeUnit u, long d)
    {
        switch (u)
        {
            // Integer division truncates: 1,500,000 ns gives 1 ms, and 999,999 ns gives 0.
            case TimeUnit.NANOSECONDS:                return d / 1000000;
            case TimeUnit.MICROSECONDS:                return d / 1000;
            case TimeUnit.MILLISECONDS:                return d;
            case TimeUnit.SECONDS:                return d * 1000;
            case TimeUnit.MINUTES:                return d * 60 * 1000;
            case TimeUnit.HOURS:                return d * 60 * 60 * 1000;
            // Any unit not listed above is treated as days, so 1 gives 86,400,000.
            default:                                return d * 24 * 60 * 60 * 1000L;
        }
    }
}
