using System.Linq;
using RallaLix.Java.Lang;

namespace RallaLix.Java.Util;

/// <summary>Java's Comparator.</summary>
public interface Comparator<T>
{
    int Compare(T o1, T o2);

    Comparator<T> Reversed() => new Comparator.ReverseComparator<T>(this);
}

/// <summary>Natural ordering and the comparators built on it.</summary>
public static class Comparator
{
    /// <summary>
    /// Java's natural ordering: Comparable first, then .NET's IComparable. Strings compare by
    /// UTF-16 code unit and floating-point numbers as Java's Double.compare does (NaN above
    /// everything, -0.0 below 0.0). A null or an incomparable element throws.
    /// </summary>
    public static int NaturalCompare<T>(T a, T b)
    {
        switch (a)
        {
            case null:
                throw new System.NullReferenceException();
            case string s:
                return string.CompareOrdinal(s, (string)(object)b);
            case double d:
                return JDouble.Compare(d, (double)(object)b);
            case float f:
                return JFloat.Compare(f, (float)(object)b);
            case Comparable<T> c:
                return c.CompareTo(b);
        }
        var comparable = a.GetType().GetInterfaces()
            .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(Comparable<>));
        if (comparable != null)
            return (int)comparable.GetMethod("CompareTo")!.Invoke(a, new object[] { b })!;
        if (a is System.IComparable<T> g)
            return g.CompareTo(b);
        if (a is System.IComparable n)
            return n.CompareTo(b);
        throw new System.InvalidCastException(a.GetType().FullName + " cannot be cast to Comparable");
    }

    public static Comparator<T> NaturalOrder<T>() => new NaturalComparator<T>();

    public static Comparator<T> ReverseOrder<T>() => new ReverseComparator<T>(new NaturalComparator<T>());

    internal sealed class NaturalComparator<T> : Comparator<T>
    {
        public int Compare(T o1, T o2) => NaturalCompare(o1, o2);
    }

    internal sealed class ReverseComparator<T> : Comparator<T>
    {
        private readonly Comparator<T> order;

        internal ReverseComparator(Comparator<T> order) => this.order = order;

        public int Compare(T o1, T o2) => order.Compare(o2, o1);

        public Comparator<T> Reversed() => order;
    }
}
