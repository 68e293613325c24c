using System.Collections.Generic;
using System.Linq;

namespace RallaLix.Java.Util;

/// <summary>Java's Map. Enumerating a map walks its EntrySet.</summary>
public interface Map<K, V> : IEnumerable<Map.Entry<K, V>>
{
    int Size();

    bool IsEmpty();

    V Get(object key);

    bool ContainsKey(object key);

    bool ContainsValue(object value);

    V Put(K key, V value);

    V Remove(object key);

    void Clear();

    Set<K> KeySet();

    Collection<V> Values();

    Set<Map.Entry<K, V>> EntrySet();

    IEnumerator<Map.Entry<K, V>> IEnumerable<Map.Entry<K, V>>.GetEnumerator() => EntrySet().GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => EntrySet().GetEnumerator();

    /// <summary>The entries are copied first, so m may be this map.</summary>
    void PutAll(Map<K, V> m)
    {
        foreach (var e in m.EntrySet().ToList())
            Put(e.GetKey(), e.GetValue());
    }

    V GetOrDefault(object key, V defaultValue)
    {
        V v = Get(key);
        return v != null || ContainsKey(key) ? v : defaultValue;
    }

    /// <summary>Puts only when the key is absent or mapped to null; returns the value found.</summary>
    V PutIfAbsent(K key, V value)
    {
        V v = Get(key);
        if (v == null)
            v = Put(key, value);
        return v;
    }

    bool Remove(object key, object value)
    {
        if (!ContainsKey(key) || !object.Equals(Get(key), value))
            return false;
        Remove(key);
        return true;
    }

    V Replace(K key, V value) => ContainsKey(key) ? Put(key, value) : default;

    bool Replace(K key, V oldValue, V newValue)
    {
        if (!ContainsKey(key) || !object.Equals(Get(key), oldValue))
            return false;
        Put(key, newValue);
        return true;
    }

    /// <summary>
    /// A key mapped to null counts as absent; a null from the function stores nothing.
    /// </summary>
    V ComputeIfAbsent(K key, System.Func<K, V> mappingFunction)
    {
        V v = Get(key);
        if (v == null)
        {
            v = mappingFunction(key);
            if (v != null)
                Put(key, v);
        }
        return v;
    }

    /// <summary>A null result removes the entry.</summary>
    V ComputeIfPresent(K key, System.Func<K, V, V> remappingFunction)
    {
        V old = Get(key);
        if (old == null)
            return default;
        V v = remappingFunction(key, old);
        if (v == null)
            Remove(key);
        else
            Put(key, v);
        return v;
    }

    /// <summary>A null result removes the entry (if there was one).</summary>
    V Compute(K key, System.Func<K, V, V> remappingFunction)
    {
        V old = Get(key);
        V v = remappingFunction(key, old);
        if (v == null)
        {
            if (old != null || ContainsKey(key))
                Remove(key);
            return default;
        }
        Put(key, v);
        return v;
    }

    /// <summary>An absent or null value takes value; otherwise the function merges; null removes.</summary>
    V Merge(K key, V value, System.Func<V, V, V> remappingFunction)
    {
        V old = Get(key);
        V v = old == null ? value : remappingFunction(old, value);
        if (v == null)
            Remove(key);
        else
            Put(key, v);
        return v;
    }

    void ForEach(System.Action<K, V> action)
    {
        foreach (var e in EntrySet().ToList())
            action(e.GetKey(), e.GetValue());
    }

    void ReplaceAll(System.Func<K, V, V> function)
    {
        foreach (var e in EntrySet().ToList())
            e.SetValue(function(e.GetKey(), e.GetValue()));
    }
}

/// <summary>Holder of Java's Map.Entry.</summary>
public static class Map
{
    /// <summary>Java's Map.Entry: one key-value pair.</summary>
    public interface Entry<K, V>
    {
        K GetKey();

        V GetValue();

        V SetValue(V value);
    }
}

/// <summary>Java's SortedMap.</summary>
public interface SortedMap<K, V> : Map<K, V>
{
    Comparator<K> Comparator();

    K FirstKey();

    K LastKey();

    SortedMap<K, V> HeadMap(K toKey);

    SortedMap<K, V> TailMap(K fromKey);

    SortedMap<K, V> SubMap(K fromKey, K toKey);
}

/// <summary>Java's NavigableMap.</summary>
public interface NavigableMap<K, V> : SortedMap<K, V>
{
    Map.Entry<K, V> FirstEntry();

    Map.Entry<K, V> LastEntry();

    Map.Entry<K, V> PollFirstEntry();

    Map.Entry<K, V> PollLastEntry();

    Map.Entry<K, V> FloorEntry(K key);

    Map.Entry<K, V> CeilingEntry(K key);

    Map.Entry<K, V> LowerEntry(K key);

    Map.Entry<K, V> HigherEntry(K key);

    K FloorKey(K key);

    K CeilingKey(K key);

    K LowerKey(K key);

    K HigherKey(K key);

    NavigableMap<K, V> HeadMap(K toKey, bool inclusive);

    NavigableMap<K, V> TailMap(K fromKey, bool inclusive);

    NavigableMap<K, V> DescendingMap();

    NavigableSet<K> NavigableKeySet();

    NavigableSet<K> DescendingKeySet();
}
