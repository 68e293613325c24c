/*
 * Java-compatible string and hash forms of boxed values, with null giving "null" and 0 rather than
 * throwing.
 */
using RallaLix.Java.Io;
using System.Runtime.CompilerServices;

namespace RallaLix.Java.Lang;

public static class JObject
{
    public static string ToString(object? o)
    {
        // float and double come before IFormattable, which they also implement, so they get Java
        // formatting instead of invariant .NET text.
        return o switch
        {
            string s => s,
            float f => JavaFormat.Float(f),
            double d => JavaFormat.Double(d),
            bool b => b ? "true" : "false",
            int i => i.ToString(System.Globalization.CultureInfo.InvariantCulture),
            long l => l.ToString(System.Globalization.CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
            null => "null",
            _ => o.ToString()!
        };
    }

    /// <summary>
    /// Strings, longs, floats and doubles hash through the Java-style helpers; smaller integers and
    /// chars hash to their own value.
    /// </summary>
    public static int HashCode(object? o) => o switch
    {
        string s => JString.GetHashCode(s),
        int i => i,
        long l => JLong.HashCode(l),
        short s => s,
        sbyte s => s,
        char c => c,
        bool b => b ? 1231 : 1237,
        float f => JFloat.HashCode(f),
        double d => JDouble.HashCode(d),
        Enum e => e.GetHashCode(),
        _ => o?.GetHashCode() ?? 0
    };

    /// <summary>
    /// Adds hashes with int arithmetic, which wraps on overflow in an unchecked context.
    /// </summary>
    public static int WrappingSum<T>(IEnumerable<T> items, Func<T, int> f)
    {
        int h = 0;
        foreach (var x in items) h += f(x);
        return h;
    }

    /// <summary>
    /// Unlike HashCode, throws on null.
    /// </summary>
    public static int HashCodeOf(object? o) =>
        o is not null ? HashCode(o) : throw new NullReferenceException();

    public static Type GetClass(object? o) => o?.GetType() ?? throw new NullReferenceException();
    public static T NullOf<T>() => default!;
    public static Type GetType(object o) => GetClass(o);
}
