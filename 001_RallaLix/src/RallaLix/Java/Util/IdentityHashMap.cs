using System.Collections.Generic;
using System.Linq;

namespace RallaLix.Java.Util;

/// <summary>
/// Java's IdentityHashMap: keys are matched by reference, not by Equals. Its entry set walks a
/// snapshot.
/// </summary>
public class IdentityHashMap<K, V> : AbstractMapBase<K, V>
{
    /// <summary>Stands for the null key, which the dictionary cannot hold.</summary>
    private static readonly object NullKey = new object();

    private readonly Dictionary<object, AbstractMap.SimpleEntry<K, V>> entries;

    public IdentityHashMap()
    {
        entries = new Dictionary<object, AbstractMap.SimpleEntry<K, V>>(ReferenceEqualityComparer.Instance);
    }

    /// <summary>The expected size presizes the table.</summary>
    public IdentityHashMap(int expectedMaxSize)
    {
        entries = new Dictionary<object, AbstractMap.SimpleEntry<K, V>>(expectedMaxSize, ReferenceEqualityComparer.Instance);
    }

    public IdentityHashMap(Map<K, V> m) : this()
    {
        PutAll(m);
    }

    private static object Slot(object key) => key ?? NullKey;

    public override int Size() => entries.Count;

    public override bool ContainsKey(object key) => entries.ContainsKey(Slot(key));

    /// <summary>Values are compared by reference too.</summary>
    public override bool ContainsValue(object value) => entries.Values.Any(e => ReferenceEquals(e.GetValue(), value));

    public override V Get(object key) => entries.TryGetValue(Slot(key), out var e) ? e.GetValue() : default;

    public override V Put(K key, V value)
    {
        if (entries.TryGetValue(Slot(key), out var e))
            return e.SetValue(value);
        entries[Slot(key)] = new AbstractMap.SimpleEntry<K, V>(key, value);
        return default;
    }

    public override V Remove(object key) => entries.Remove(Slot(key), out var e) ? e.GetValue() : default;

    public override void Clear() => entries.Clear();

    internal override IEnumerable<Map.Entry<K, V>> SnapshotEntries() => entries.Values.ToArray();
}
