namespace RallaLix.Java.Lang;

using System.Diagnostics;
using System.Runtime.CompilerServices;

using RallaLix.Java.Io;

public static class JSystem
{

    public static PrintStream out_ = new(Console.OpenStandardOutput());
    public static PrintStream err = new(Console.OpenStandardError());
    /// <summary>Replacement for System.arraycopy.</summary>
    public static void Arraycopy(object src, int srcPos, object dest, int destPos, int length)
    {
        // Bounds are checked up front, so a bad range throws IndexOutOfRangeException and copies
        // nothing; non-array arguments fail the casts with InvalidCastException.
        if (src == null || dest == null) throw new NullReferenceException();
        var s = (Array)src;
        var d = (Array)dest;
        if (srcPos < 0 || destPos < 0 || length < 0 || srcPos + length > s.Length || destPos + length > d.Length)
            throw new IndexOutOfRangeException("srcPos+length: " + (srcPos + length) + " > " + s.Length);
        Array.Copy(s, srcPos, d, destPos, length);
    }
    public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    public static long NanoTime()
    {
        long ts = Stopwatch.GetTimestamp();
        long f = Stopwatch.Frequency;
        // Splits the timestamp into whole seconds and a remainder so that multiplying by 1e9
        // cannot overflow: with Frequency 10,000,000 and ts 25,000,001, the 2 s give 2,000,000,000
        // and the 5,000,001 ticks give 500,000,100, total 2,500,000,100.
        return ts / f * 1_000_000_000L + (long)((double)(ts % f) * 1_000_000_000d / f);
    }
    /// <summary>
    /// Null gives 0; otherwise the object's identity hash, ignoring any overridden GetHashCode.
    /// </summary>
    public static int IdentityHashCode(object? x) => x is null ? 0 : RuntimeHelpers.GetHashCode(x);

    private static readonly Dictionary<string, string> Sp = new();
    public static string? GetProperty(string key)
    {
        // Overrides from SetProperty are checked first; unknown keys give null.
        lock (Sp) if (Sp.TryGetValue(key, out var v)) return v;
        return key switch
        {
            "line.separator" => Environment.NewLine,
            "file.separator" => Path.DirectorySeparatorChar.ToString(),
            "path.separator" => Path.PathSeparator.ToString(),
            "java.io.tmpdir" => Path.GetTempPath(),
            "user.dir" => Environment.CurrentDirectory,
            "user.home" => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            "os.name" => System.Runtime.InteropServices.RuntimeInformation.OSDescription,
            _ => null
        };
    }
    public static string? GetProperty(string key, string? def) => GetProperty(key) ?? def;
    public static string? SetProperty(string key, string value)
    {
        // Returns the previous override, or null when there was none.
        lock (Sp) { Sp.TryGetValue(key, out var old); Sp[key] = value; return old; }
    }
    public static string? ClearProperty(string key)
    {
        // Removing an override restores the built-in default, if any.
        lock (Sp) { Sp.Remove(key, out var old); return old; }
    }
    public static string? Getenv(string name) => Environment.GetEnvironmentVariable(name);
    public static string LineSeparator() => Environment.NewLine;
    public static void SetErr(PrintStream e) => err = e;
    public static void SetOut(PrintStream o) => out_ = o;
    public static void Gc() => GC.Collect();
    public static void Exit(int status) => Environment.Exit(status);
}
