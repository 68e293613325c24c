/*
 * Java enum operations over .NET enums, where ordinals are positions in Enum.GetValues, which
 * sorts by underlying value rather than declaration order.
 */
namespace RallaLix.Java.Lang;

public static class JEnum
{
    public static string Name(Enum e) => e.ToString();
    public static int Ordinal(Enum e) => Array.IndexOf(Enum.GetValues(e.GetType()), e);
    public static int CompareTo(Enum a, Enum b) => Ordinal(a) - Ordinal(b);
    public static string ToString(Enum e) => e.ToString();
    public static int HashCode(Enum e) => e.GetHashCode();
    public static bool Equals(Enum a, object? b) => a.Equals(b);
    public static Type GetDeclaringClass(Enum e) => e.GetType(); // (declared) enum class

    public static T ValueOf<T>(string name) where T : struct, Enum
    {
        // TryParse also accepts numbers, so IsDefined rejects values that match no declared
        // member, e.g. "99" when no member has that value.
        if (!Enum.TryParse<T>(name, ignoreCase: false, out var v) || !Enum.IsDefined(v))
            throw new IllegalArgumentException("No enum constant " + typeof(T).Name + "." + name);
        return v;
    }
    public static T[] Values<T>() where T : struct, Enum => Enum.GetValues<T>();
}
