using System.Collections.Generic;

namespace RallaLix.Java.Util;

/// <summary>
/// Basically the same API as HashMap. This means it is like a Dictionary (but beware the disparate naming conventions).
/// It permits null values.
/// </summary>
public class Hashtable<K, V> : HashMap<K, V>
{
    /// <summary>
    /// Constructs a new, empty hashtable instance.
    /// </summary>
    public Hashtable() : base()
    {
    }

    /// <summary>
    /// Constructs a new, empty hashtable instance with the specified initial capacity.
    /// </summary>
    /// <param name="initialCapacity">the initial capacity.</param>
    public Hashtable(int initialCapacity) : base(System.Math.Max(1, initialCapacity))
    {
    }

    /// <summary>
    /// Returns an enumeration of the keys in this hashtable.
    /// </summary>
    public Enumeration<K> Keys()
    {
        return new Adapters.EnumerableIterator<K>(KeySet());
    }

    /// <summary>
    /// Returns an enumeration of the values in this hashtable.
    /// </summary>
    public Enumeration<V> Elements()
    {
        return new Adapters.EnumerableIterator<V>(Values());
    }

    /// <summary>
    /// Tests if some key maps into the specified value in this hashtable.
    /// </summary>
    /// <param name="value">a value to search for.</param>
    /// <returns>true if some key maps to the given value.</returns>
    public bool Contains(object? value)
    {
        // This checks values, not keys, which is unlike Set.Contains. It is the same as
        // ContainsValue.
        return ContainsValue(value);
    }
}
