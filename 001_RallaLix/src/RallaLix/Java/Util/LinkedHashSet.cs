using System.Collections.Generic;
using System.Linq;

namespace RallaLix.Java.Util;

/// <summary>
/// Hash table and linked list implementation of the Set interface, with predictable iteration order.
/// </summary>
/// <typeparam name="E">The type of elements in this set.</typeparam>
public class LinkedHashSet<E> : HashSet<E>
{
    /// <summary>
    /// Constructs a new, empty linked hash set with the default initial capacity (16) and load factor (0.75).
    /// </summary>
    public LinkedHashSet()
        : base(new LinkedHashMap<E, object>())
    {
    }

    /// <summary>
    /// Constructs a new, empty linked hash set with the specified initial capacity and the default load factor (0.75).
    /// </summary>
    /// <param name="initialCapacity">the initial capacity of the linked hash set.</param>
    public LinkedHashSet(int initialCapacity)
        : base(new LinkedHashMap<E, object>(initialCapacity))
    {
    }

    /// <summary>
    /// Constructs a new linked hash set with the same elements as the specified collection.
    /// The backing LinkedHashMap has the default initial capacity (16) and load factor (0.75).
    /// </summary>
    /// <param name="c">the collection whose elements are to be placed into this set.</param>
    public LinkedHashSet(IEnumerable<E> c)
        : base(new LinkedHashMap<E, object>())
    {
        // Elements are added in the enumeration order of c, and a duplicate keeps its first
        // position. The capacity stays at the default whatever the size of c.
        foreach (var e in c.ToList())
        {
            Add(e);
        }
    }
}
