/*
 * Adapts between this library's Java-style collection interfaces and their .NET forms.
 * SynchronizedMap and SynchronizedSet forward calls to a wrapped instance while holding the
 * wrapper's own monitor, so callers that lock the wrapper share that lock. Their enumeration and
 * Iterator methods return the inner iterator without locking, so iteration is not covered.
 * MapKeySet presents a Map<T, bool?> as the set of its keys, and ComparatorAdapter lets a Java
 * Comparator drive .NET sorting, as Stream.Sorted does.
 */
using System.Collections.Generic;
using RallaLix.Java.Util;
using ja;

namespace Adapters;

// A Map wrapper whose operations are synchronized on the wrapper itself.
internal sealed class SynchronizedMap<K, V> : Map<K, V>
{
    private readonly Map<K, V> m;
    /// <summary>
    /// A null source fails here with NullReferenceException rather than at the first forwarded
    /// call.
    /// </summary>
    internal SynchronizedMap(Map<K, V> src) { if (src == null) throw new System.NullReferenceException(); m = src; }
    public int Size() { lock (this) { return m.Size(); } }
    public bool IsEmpty() { lock (this) { return m.IsEmpty(); } }
    public V Get(object key) { lock (this) { return m.Get(key); } }
    public bool ContainsKey(object key) { lock (this) { return m.ContainsKey(key); } }
    public bool ContainsValue(object value) { lock (this) { return m.ContainsValue(value); } }
    public V Put(K key, V value) { lock (this) { return m.Put(key, value); } }
    public V Remove(object key) { lock (this) { return m.Remove(key); } }
    public void PutAll(Map<K, V> other) { lock (this) { m.PutAll(other); } }
    public void Clear() { lock (this) { m.Clear(); } }
    /// <summary>
    /// The lock covers only the call that obtains the set; whatever it returns is used afterwards
    /// outside the lock.
    /// </summary>
    public Set<K> KeySet() { lock (this) { return m.KeySet(); } }
    public Collection<V> Values() { lock (this) { return m.Values(); } }
    /// <summary>
    /// Enumerates the inner map's entry set without taking the lock.
    /// </summary>
    public IEnumerator<Map.Entry<K, V>> GetEnumerator() { return m.EntrySet().GetEnumerator(); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    public Set<Map.Entry<K, V>> EntrySet() { lock (this) { return m.EntrySet(); } }
    public V GetOrDefault(object key, V defaultValue) { lock (this) { return m.GetOrDefault(key, defaultValue); } }
    public V PutIfAbsent(K key, V value) { lock (this) { return m.PutIfAbsent(key, value); } }
    public bool Remove(object key, object value) { lock (this) { return m.Remove(key, value); } }
    public V Replace(K key, V value) { lock (this) { return m.Replace(key, value); } }
    public V ComputeIfAbsent(K key, System.Func<K, V> mappingFunction) { lock (this) { return m.ComputeIfAbsent(key, mappingFunction); } }
    public V ComputeIfPresent(K key, System.Func<K, V, V> remapping) { lock (this) { return m.ComputeIfPresent(key, remapping); } }
    public V Compute(K key, System.Func<K, V, V> remapping) { lock (this) { return m.Compute(key, remapping); } }
    public V Merge(K key, V value, System.Func<V, V, V> remapping) { lock (this) { return m.Merge(key, value, remapping); } }
    public void ForEach(System.Action<K, V> action) { lock (this) { m.ForEach(action); } }
    /// <summary>
    /// Comparing the wrapper with itself is true before the inner map is consulted, since the inner
    /// map would not see the wrapper as equal to itself.
    /// </summary>
    public override bool Equals(object o) { lock (this) { return o == this || m.Equals(o); } }
    public override int GetHashCode() { lock (this) { return m.GetHashCode(); } }
    public override string ToString() { lock (this) { return m.ToString(); } }
}

// A Set view backed by the keys of an initially empty map.
internal sealed class MapKeySet<T> : AbstractSet<T>
{
    /// <summary>
    /// Each key maps to true, so Put and Remove return null exactly when no mapping existed, and
    /// HasValue tells whether the key was there.
    /// </summary>
    private readonly Map<T, bool?> map;
    internal MapKeySet(Map<T, bool?> src)
    {
        // Only an empty map is accepted; a non-empty one throws IllegalArgumentException.
        if (!src.IsEmpty()) throw new RallaLix.Java.Lang.IllegalArgumentException(Messages.Bk());
        map = src;
    }
    public override int Size() { return map.Size(); }
    public override bool Contains(object o) { return map.ContainsKey(o); }
    /// <summary>
    /// Put returns the prior value, null for a new key, so Add("a") returns true the first time and
    /// false the second, when Put hands back true.
    /// </summary>
    public override bool Add(T e) { return !map.Put(e, true).HasValue; }
    /// <summary>
    /// True only when a mapping was removed, because only a removed mapping yields a non-null prior
    /// value.
    /// </summary>
    public override bool Remove(object o) { return map.Remove(o).HasValue; }
    public override Iterator<T> Iterator() { return map.KeySet().Iterator(); }
}

// A Set wrapper whose operations are synchronized on the wrapper itself.
internal sealed class SynchronizedSet<T> : AbstractSet<T>
{
    private readonly Set<T> s;
    internal SynchronizedSet(Set<T> src) { if (src == null) throw new System.NullReferenceException(); s = src; }
    public override int Size() { lock (this) { return s.Size(); } }
    public override bool Contains(object o) { lock (this) { return s.Contains(o); } }
    public override bool Add(T e) { lock (this) { return s.Add(e); } }
    public override bool Remove(object o) { lock (this) { return s.Remove(o); } }
    public override Iterator<T> Iterator() { return s.Iterator(); }
}

/// <summary>
/// A Java Comparator seen as an IComparer; a null comparator gives Java's natural ordering.
/// </summary>
internal sealed class ComparatorAdapter<T> : IComparer<T>
{
    private readonly Comparator<T> comparator;

    internal ComparatorAdapter(Comparator<T> comparator) => this.comparator = comparator;

    /// <summary>
    /// A null comparator falls back to Comparator.NaturalCompare, so ComparatorAdapter(null) sorts
    /// by natural order.
    /// </summary>
    public int Compare(T x, T y) => comparator == null ? Comparator.NaturalCompare(x, y) : comparator.Compare(x, y);
}

/// <summary>A Comparator that calls a function.</summary>
internal sealed class FunctionComparer<T> : Comparator<T>
{
    private readonly System.Func<T, T, int> compare;

    internal FunctionComparer(System.Func<T, T, int> compare) => this.compare = compare;

    public int Compare(T o1, T o2) => compare(o1, o2);
}
