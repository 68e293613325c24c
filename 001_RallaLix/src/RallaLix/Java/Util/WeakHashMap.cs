using System.Collections.Generic;
using System.Linq;
using RallaLix.Java.Lang;

namespace RallaLix.Java.Util;

/// <summary>
/// Java's WeakHashMap: keys are held weakly, and an entry whose key has been collected drops out
/// at the next operation. Keys are matched by hash code and Equals.
/// </summary>
public class WeakHashMap<K, V> : AbstractMapBase<K, V> where K : class
{
    /// <summary>
    /// Buckets are keyed by hash code; each list holds the entries whose keys share that hash.
    /// </summary>
    private readonly Dictionary<int, System.Collections.Generic.List<WeakEntry>> buckets;
    /// <summary>
    /// This count is kept in step with the buckets by ExpungeStaleEntries, Put and Remove; Clear
    /// resets it.
    /// </summary>
    private int size;

    public WeakHashMap()
    {
        buckets = new Dictionary<int, System.Collections.Generic.List<WeakEntry>>();
    }

    public WeakHashMap(int initialCapacity)
    {
        buckets = new Dictionary<int, System.Collections.Generic.List<WeakEntry>>(initialCapacity);
    }

    /// <summary>Drops the entries whose keys have been collected.</summary>
    private void ExpungeStaleEntries()
    {
        // The keys are copied because empty buckets are removed inside the loop, and changing the
        // dictionary while enumerating Keys would throw.
        foreach (var hash in buckets.Keys.ToList())
        {
            var bucket = buckets[hash];
            // RemoveAll returns the number of entries dropped, which keeps size exact.
            size -= bucket.RemoveAll(e => !e.IsAlive);
            if (bucket.Count == 0)
                buckets.Remove(hash);
        }
    }

    private WeakEntry Find(object key)
    {
        // Every lookup first sweeps all buckets, so its cost grows with the whole map, not just
        // one bucket.
        ExpungeStaleEntries();
        // A null key is never found, which matches Put refusing it.
        if (key != null && buckets.TryGetValue(JObject.HashCode(key), out var bucket))
        {
            foreach (var e in bucket)
            {
                var k = e.GetKey();
                // k can be null if the key was collected after the sweep. Matching uses the
                // argument's Equals.
                if (k != null && (ReferenceEquals(k, key) || key.Equals(k)))
                    return e;
            }
        }
        return null;
    }

    public override int Size()
    {
        ExpungeStaleEntries();
        return size;
    }

    public override bool ContainsKey(object key) => Find(key) != null;

    public override V Get(object key)
    {
        var e = Find(key);
        return e != null ? e.GetValue() : default;
    }

    /// <summary>A null key cannot be held weakly and is refused.</summary>
    public override V Put(K key, V value)
    {
        if (key == null)
            throw new System.NullReferenceException();
        // A present key keeps its stored key object; only the value is replaced.
        var e = Find(key);
        if (e != null)
            return e.SetValue(value);
        int hash = JObject.HashCode(key);
        if (!buckets.TryGetValue(hash, out var bucket))
            buckets[hash] = bucket = new System.Collections.Generic.List<WeakEntry>();
        bucket.Add(new WeakEntry(key, value));
        size++;
        return default;
    }

    public override V Remove(object key)
    {
        var e = Find(key);
        if (e == null)
            return default;
        // Find searched this same bucket for this key, so the lookup cannot miss.
        var bucket = buckets[JObject.HashCode(key)];
        bucket.Remove(e);
        if (bucket.Count == 0)
            buckets.Remove(JObject.HashCode(key));
        size--;
        return e.GetValue();
    }

    public override void Clear()
    {
        // Clear drops everything at once, so no sweep is needed.
        buckets.Clear();
        size = 0;
    }

    internal override IEnumerable<Map.Entry<K, V>> SnapshotEntries()
    {
        ExpungeStaleEntries();
        // The list is a snapshot, but the entries are live, so a key collected later reads as null
        // through GetKey.
        return buckets.Values.SelectMany(b => b).Cast<Map.Entry<K, V>>().ToList();
    }

    private sealed class WeakEntry : Map.Entry<K, V>
    {
        /// <summary>
        /// Only the key is held weakly. The value is held strongly, so a value that references its
        /// own key keeps that key alive.
        /// </summary>
        private readonly System.WeakReference<K> key;
        private V value;

        internal WeakEntry(K key, V value)
        {
            this.key = new System.WeakReference<K>(key);
            this.value = value;
        }

        /// <summary>
        /// This goes false once the key is collected, after which the next sweep drops the entry.
        /// </summary>
        internal bool IsAlive => key.TryGetTarget(out _);

        /// <summary>
        /// Returns null once the key has been collected.
        /// </summary>
        public K GetKey() => key.TryGetTarget(out var k) ? k : null;

        public V GetValue() => value;

        public V SetValue(V newValue)
        {
            V old = value;
            value = newValue;
            return old;
        }
    }
}
