using System;
using System.Collections.Generic;
using System.Linq;
using RallaLix.Java.Lang;

namespace RallaLix.Java.Util;

/// <summary>
/// A set backed by a HashMap instance.
/// </summary>
public class HashSet<E> : AbstractCollection<E>, Set<E>, ICloneable
{
    /// <summary>
    /// A single shared non-null value, so Put returns null only for a newly added element, which is
    /// what Add reports.
    /// </summary>
    private static readonly object PRESENT = new object();

    private protected HashMap<E, object> backingMap;

    /// <summary>
    /// Constructs a new, empty set; the backing HashMap instance has default initial capacity (16) and load factor (0.75).
    /// </summary>
    public HashSet()
    {
        backingMap = new HashMap<E, object>();
    }

    /// <summary>
    /// Constructs a new, empty set; the backing HashMap instance has the specified initial capacity and default load factor (0.75).
    /// </summary>
    /// <param name="initialCapacity">initial capacity of the hash map.</param>
    public HashSet(int initialCapacity)
    {
        backingMap = new HashMap<E, object>(initialCapacity);
    }

    /// <summary>
    /// Constructs a new, empty set; the backing HashMap instance has the specified initial capacity and the specified load factor.
    /// </summary>
    /// <param name="initialCapacity">initial capacity of the hash map.</param>
    /// <param name="loadFactor">the load factor of the hash map.</param>
    public HashSet(int initialCapacity, float loadFactor)
    {
        backingMap = new HashMap<E, object>(initialCapacity, loadFactor);
    }

    /// <summary>
    /// Constructs a new set containing the elements in the specified collection.
    /// The HashMap is created with default load factor (0.75) and an initial capacity sufficient to contain the elements in the specified collection.
    /// </summary>
    /// <param name="c">the collection whose elements are to be placed into this set</param>
    public HashSet(IEnumerable<E> c)
    {
        var list = c.ToList();
        // The table is sized so all elements fit without resizing, never below 16, e.g. 100
        // elements gives 134, rounded to 256 slots.
        backingMap = new HashMap<E, object>(System.Math.Max((int)(list.Count / 0.75f) + 1, 16));
        foreach (var e in list)
        {
            Add(e);
        }
    }

    /// <summary>
    /// Lets a subclass supply a different backing map, such as a linked one.
    /// </summary>
    private protected HashSet(HashMap<E, object> dummy)
    {
        backingMap = dummy;
    }

    /// <summary>
    /// Returns the number of elements in this set (its cardinality).
    /// </summary>
    public override int Size()
    {
        return backingMap.Size();
    }

    /// <summary>
    /// Returns true if this set contains no elements.
    /// </summary>
    public override bool IsEmpty()
    {
        return backingMap.IsEmpty();
    }

    /// <summary>
    /// Returns true if this set contains the specified element.
    /// </summary>
    /// <param name="o">object to be checked for containment in this set.</param>
    public override bool Contains(object? o)
    {
        return backingMap.ContainsKey(o);
    }

    /// <summary>
    /// Adds the specified element to this set if it is not already present.
    /// </summary>
    /// <param name="e">element to be added to this set.</param>
    public override bool Add(E e)
    {
        // Re-adding an existing element only replaces PRESENT with PRESENT, so size and modCount
        // stay unchanged.
        return backingMap.Put(e, PRESENT) == null;
    }

    /// <summary>
    /// Removes the specified element from this set if it is present.
    /// </summary>
    /// <param name="o">object to be removed from this set, if present.</param>
    public override bool Remove(object? o)
    {
        // Because every stored value is PRESENT, a non-null node means the element was present.
        return backingMap.RemoveNode(HashMap<E, object>.SpreadHash(o), o) != null;
    }

    /// <summary>
    /// Removes all of the elements from this set.
    /// </summary>
    public override void Clear()
    {
        backingMap.Clear();
    }

    /// <summary>
    /// Returns an iterator over the elements in this set.
    /// </summary>
    public override Iterator<E> Iterator()
    {
        // The key-set iterator supports Remove and detects concurrent changes to the backing map.
        return backingMap.KeySet().Iterator();
    }

    /// <summary>
    /// Returns a shallow copy of this set: the set itself is not cloned; only the references are.
    /// </summary>
    public virtual object Clone()
    {
        // MemberwiseClone would share the backing map, so it is replaced by a clone and the two
        // sets stay independent.
        HashSet<E> newSet = (HashSet<E>)MemberwiseClone();
        newSet.backingMap = (HashMap<E, object>)backingMap.Clone();
        return newSet;
    }

    /// <summary>
    /// Compares the specified object with this set for equality.
    /// </summary>
    /// <param name="o">object to be compared for equality with this set.</param>
    public override bool Equals(object? o)
    {
        if (o == this)
        {
            return true;
        }
        if (o is not Set<E> c || c.Size() != Size())
        {
            return false;
        }
        return ContainsAll(c);
    }

    /// <summary>
    /// Returns the hash code value for this set.
    /// </summary>
    public override int GetHashCode()
    {
        // An order-independent sum of element hashes, consistent with Equals, which ignores order.
        return JObject.WrappingSum(this, e => JObject.HashCode(e));
    }
}
