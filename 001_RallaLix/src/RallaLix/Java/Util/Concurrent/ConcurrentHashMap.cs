/*
 * Gives HashMap thread safety by wrapping each inherited operation in one private monitor. Get,
 * ContainsKey, Put and PutIfAbsent also enforce Java's rule that keys, and for the puts values
 * too, are non-null. KeySet, Values and EntrySet return new collections filled under the lock, so
 * later changes to the map do not show in them and iterating them needs no lock. ComputeIfAbsent,
 * Merge and the conditional Remove and Replace call base methods inside a single lock, so each
 * check and its update happen together as one step for other callers.
 */
using System;
using System.Collections.Generic;

namespace RallaLix.Java.Util.Concurrent;

/// <summary>Mirrors java.util.concurrent.ConcurrentHashMap (lock-based implementation).</summary>
public class ConcurrentHashMap<K, V> : HashMap<K, V>, ConcurrentMap<K, V>
{
    /// <summary>Monitor object used for all synchronization.</summary>
    private readonly object _cmap = new object();

    public ConcurrentHashMap() { }

    public ConcurrentHashMap(int initialCapacity) : base(initialCapacity) { }

    public ConcurrentHashMap(int initialCapacity, float loadFactor) : base(initialCapacity, loadFactor) { }

    public ConcurrentHashMap(int initialCapacity, float loadFactor, int concurrencyLevel) : base(initialCapacity, loadFactor) { }

    public ConcurrentHashMap(Map<K, V> m) : base(m) { }

    public override int Size() { lock (_cmap) { return base.Size(); } }

    public override bool IsEmpty() { lock (_cmap) { return base.IsEmpty(); } }

    public override V Get(object key)
    {
        // A null key throws before the lock is taken.
        if (key == null) throw new NullReferenceException();
        lock (_cmap) { return base.Get(key); }
    }

    public override V GetOrDefault(object key, V defaultValue)
    {
        lock (_cmap) { return base.GetOrDefault(key, defaultValue); }
    }

    public override bool ContainsKey(object key)
    {
        if (key == null) throw new NullReferenceException();
        lock (_cmap) { return base.ContainsKey(key); }
    }

    public override V Put(K key, V value)
    {
        // Both the key and the value must be non-null; either one null throws before anything is
        // stored.
        if (key == null || value == null) throw new NullReferenceException();
        lock (_cmap) { return base.Put(key, value); }
    }

    public override V PutIfAbsent(K key, V value)
    {
        if (key == null || value == null) throw new NullReferenceException();
        lock (_cmap) { return base.PutIfAbsent(key, value); }
    }

    public override V Remove(object key) { lock (_cmap) { return base.Remove(key); } }

    public override void Clear() { lock (_cmap) { base.Clear(); } }

    public override bool ContainsValue(object value) { lock (_cmap) { return base.ContainsValue(value); } }

    public override void PutAll(Map<K, V> m) { lock (_cmap) { base.PutAll(m); } }

    /// <summary>
    /// The snapshot is taken while the lock is held, so it matches one consistent state of the map.
    /// </summary>
    public override Set<K> KeySet() { lock (_cmap) { return new LinkedHashSet<K>(base.KeySet()); } }

    public override Collection<V> Values() { lock (_cmap) { return new ArrayList<V>(base.Values()); } }

    public override Set<Map.Entry<K, V>> EntrySet() { lock (_cmap) { return new LinkedHashSet<Map.Entry<K, V>>(base.EntrySet()); } }

    // ---------------------------------------------------------------------
    // ConcurrentMap default methods
    // ---------------------------------------------------------------------

    public V ComputeIfAbsent(K key, Func<K, V> mapping)
    {
        // The mapping function runs while the lock is held, so a mapping that waits on another
        // thread using this map would block forever.
        lock (_cmap)
        {
            V v = base.Get(key);
            // A null result from the mapping leaves the map unchanged and returns null.
            if (v == null)
            {
                v = mapping(key);
                if (v != null) base.Put(key, v);
            }
            return v;
        }
    }

    public V Merge(K key, V value, Func<V, V, V> remapping)
    {
        lock (_cmap)
        {
            V oldv = base.Get(key);
            // With no current value the given value is stored as is. Otherwise remapping combines
            // the two, so Merge("k", 1, sum) stores 1, then 2. A null result removes the key.
            V newv = oldv == null ? value : remapping(oldv, value);
            if (newv == null) base.Remove(key);
            else base.Put(key, newv);
            return newv;
        }
    }

    public bool Remove(object key, object value)
    {
        lock (_cmap)
        {
            // ContainsKey is checked first, so a missing key never matches a null value;
            // Object.Equals handles null on either side.
            if (base.ContainsKey(key) && Object.Equals(base.Get(key), value)) { base.Remove(key); return true; }
            return false;
        }
    }

    public bool Replace(K key, V oldValue, V newValue)
    {
        lock (_cmap)
        {
            // Replaces only when the key is present and its current value equals oldValue;
            // Object.Equals allows null for either.
            if (base.ContainsKey(key) && Object.Equals(base.Get(key), oldValue)) { base.Put(key, newValue); return true; }
            return false;
        }
    }

    /// <summary>
    /// The int size is widened to long.
    /// </summary>
    public long MappingCount() { return Size(); }
}
