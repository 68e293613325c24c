using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RallaLix.Java.Lang;

namespace RallaLix.Java.Util;

/// <summary>Holder of Java's AbstractMap.SimpleEntry.</summary>
public static class AbstractMap
{
    /// <summary>A mutable key-value pair, equal to any Map.Entry with an equal key and value.</summary>
    public class SimpleEntry<K, V> : Map.Entry<K, V>
    {
        private readonly K key;
        private V value;

        public SimpleEntry(K key, V value)
        {
            this.key = key;
            this.value = value;
        }

        /// <summary>
        /// Copies the key and value out of entry, so a later SetValue on entry does not reach this
        /// one.
        /// </summary>
        public SimpleEntry(Map.Entry<K, V> entry) : this(entry.GetKey(), entry.GetValue())
        {
        }

        public virtual K GetKey() => key;

        public virtual V GetValue() => value;

        public virtual V SetValue(V value)
        {
            V old = this.value;
            this.value = value;
            return old;
        }

        /// <summary>
        /// Any Map.Entry with the same type arguments can be equal, not only a SimpleEntry.
        /// </summary>
        public override bool Equals(object o) =>
            o is Map.Entry<K, V> e && object.Equals(key, e.GetKey()) && object.Equals(value, e.GetValue());

        /// <summary>
        /// Key hash XOR value hash. A key and value both hashing to 7 give 0.
        /// </summary>
        public override int GetHashCode() => JObject.HashCode(key) ^ JObject.HashCode(value);

        public override string ToString() => JObject.ToString(key) + "=" + JObject.ToString(value);
    }
}

/// <summary>
/// Java's AbstractMap: every operation is built on EntrySet; Put throws unless a subclass
/// overrides it.
/// </summary>
public abstract class AbstractMap<K, V> : Map<K, V>
{
    public abstract Set<Map.Entry<K, V>> EntrySet();

    public virtual int Size() => EntrySet().Size();

    public virtual bool IsEmpty() => Size() == 0;

    /// <summary>
    /// A linear scan of every entry. Subclasses with a faster lookup should override this and
    /// ContainsKey.
    /// </summary>
    public virtual bool ContainsValue(object value) => EntrySet().Any(e => object.Equals(value, e.GetValue()));

    public virtual bool ContainsKey(object key) => EntrySet().Any(e => object.Equals(key, e.GetKey()));

    /// <summary>
    /// Returns default both when the key is absent and when it maps to default. Use ContainsKey to
    /// tell them apart.
    /// </summary>
    public virtual V Get(object key)
    {
        foreach (var e in EntrySet())
            if (object.Equals(key, e.GetKey()))
                return e.GetValue();
        return default;
    }

    public virtual V Put(K key, V value) => throw new UnsupportedOperationException();

    /// <summary>
    /// Works only if the entry set's iterator supports Remove. Returns the removed value, or
    /// default when the key is absent.
    /// </summary>
    public virtual V Remove(object key)
    {
        for (var it = EntrySet().Iterator(); it.HasNext();)
        {
            var e = it.Next();
            if (object.Equals(key, e.GetKey()))
            {
                V old = e.GetValue();
                it.Remove();
                return old;
            }
        }
        return default;
    }

    /// <summary>
    /// m's entries are copied first so m may be this map. Each Put throws unless a subclass
    /// overrides Put, and an empty m throws nothing.
    /// </summary>
    public virtual void PutAll(Map<K, V> m)
    {
        foreach (var e in m.EntrySet().ToList())
            Put(e.GetKey(), e.GetValue());
    }

    public virtual void Clear() => EntrySet().Clear();

    /// <summary>A view: removing a key through it removes the entry from the map.</summary>
    public virtual Set<K> KeySet() => new KeyView(this);

    /// <summary>A view over the values, in entry order.</summary>
    public virtual Collection<V> Values() => new ValueView(this);

    public IEnumerator<Map.Entry<K, V>> GetEnumerator() => EntrySet().GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public override bool Equals(object o)
    {
        if (o == this)
            return true;
        // Only maps with the same K and V compare equal. The size check lets the loop test
        // containment in one direction only.
        if (o is not Map<K, V> m || m.Size() != Size())
            return false;
        foreach (var e in EntrySet())
        {
            // ContainsKey is tested as well as Get so that a missing key is not taken for a key
            // mapped to default.
            if (!m.ContainsKey(e.GetKey()) || !object.Equals(e.GetValue(), m.Get(e.GetKey())))
                return false;
        }
        return true;
    }

    /// <summary>
    /// A wrapping sum of the entry hashes, so entry order does not change it.
    /// </summary>
    public override int GetHashCode() => JObject.WrappingSum(EntrySet(), e => JObject.HashCode(e.GetKey()) ^ JObject.HashCode(e.GetValue()));

    public override string ToString() => "{" + string.Join(", ", EntrySet().Select(e => JObject.ToString(e.GetKey()) + "=" + JObject.ToString(e.GetValue()))) + "}";

    /// <summary>Walks an iterator of entries, handing out one part of each; Remove passes through.</summary>
    internal sealed class EntryPartIterator<T> : Iterator<T>
    {
        private readonly Iterator<Map.Entry<K, V>> entries;
        private readonly System.Func<Map.Entry<K, V>, T> part;

        internal EntryPartIterator(Iterator<Map.Entry<K, V>> entries, System.Func<Map.Entry<K, V>, T> part)
        {
            this.entries = entries;
            this.part = part;
        }

        public bool HasNext() => entries.HasNext();

        public T Next() => part(entries.Next());

        /// <summary>
        /// Removes the whole entry, and so its key, from the map.
        /// </summary>
        public void Remove() => entries.Remove();
    }

    private sealed class KeyView : AbstractSet<K>
    {
        private readonly AbstractMap<K, V> map;

        internal KeyView(AbstractMap<K, V> map) => this.map = map;

        public override int Size() => map.Size();

        public override bool Contains(object o) => map.ContainsKey(o);

        /// <summary>Goes through the map, so a map that matches keys by reference removes by reference.</summary>
        public override bool Remove(object o)
        {
            if (!map.ContainsKey(o))
                return false;
            map.Remove(o);
            return true;
        }

        public override void Clear() => map.Clear();

        /// <summary>
        /// Each call starts a new walk of the entry set, so the view reflects the map's current
        /// entries.
        /// </summary>
        public override Iterator<K> Iterator() => new EntryPartIterator<K>(map.EntrySet().Iterator(), e => e.GetKey());
    }

    /// <summary>
    /// Remove comes from AbstractCollection and drops, through the entry iterator, the first entry
    /// holding that value.
    /// </summary>
    private sealed class ValueView : AbstractCollection<V>
    {
        private readonly AbstractMap<K, V> map;

        internal ValueView(AbstractMap<K, V> map) => this.map = map;

        public override int Size() => map.Size();

        public override bool Contains(object o) => map.ContainsValue(o);

        /// <summary>
        /// Clearing the values view empties the whole map.
        /// </summary>
        public override void Clear() => map.Clear();

        public override Iterator<V> Iterator() => new EntryPartIterator<V>(map.EntrySet().Iterator(), e => e.GetValue());
    }
}

/// <summary>
/// Base of maps that hand out their entries as a snapshot (TreeMap): the entry set walks a copy
/// taken when its iterator starts, and removal through that iterator removes the key from the map.
/// </summary>
public abstract class AbstractMapBase<K, V> : AbstractMap<K, V>
{
    /// <summary>
    /// Must yield the entries present at the time of the call. The iterator copies them, so the map
    /// may change during iteration.
    /// </summary>
    internal abstract IEnumerable<Map.Entry<K, V>> SnapshotEntries();

    public override Set<Map.Entry<K, V>> EntrySet() => new SnapshotEntrySet(this);

    private sealed class SnapshotEntrySet : AbstractSet<Map.Entry<K, V>>
    {
        private readonly AbstractMapBase<K, V> map;

        internal SnapshotEntrySet(AbstractMapBase<K, V> map) => this.map = map;

        /// <summary>
        /// Size is read from the live map, not from any snapshot.
        /// </summary>
        public override int Size() => map.Size();

        public override void Clear() => map.Clear();

        /// <summary>
        /// ToList takes the snapshot here, when the iterator starts, not when the set is created.
        /// </summary>
        public override Iterator<Map.Entry<K, V>> Iterator() => new SnapshotIterator(map, map.SnapshotEntries().ToList());
    }

    private sealed class SnapshotIterator : Iterator<Map.Entry<K, V>>
    {
        private readonly AbstractMapBase<K, V> map;
        private readonly System.Collections.Generic.List<Map.Entry<K, V>> entries;
        private int index;
        /// <summary>
        /// The entry Next last returned. It is set to null after Remove, so a second Remove throws
        /// IllegalStateException.
        /// </summary>
        private Map.Entry<K, V> last;

        internal SnapshotIterator(AbstractMapBase<K, V> map, System.Collections.Generic.List<Map.Entry<K, V>> entries)
        {
            this.map = map;
            this.entries = entries;
        }

        public bool HasNext() => index < entries.Count;

        public Map.Entry<K, V> Next()
        {
            if (index >= entries.Count)
                throw new NoSuchElementException();
            return last = entries[index++];
        }

        public void Remove()
        {
            if (last == null)
                throw new IllegalStateException();
            // Removes by key from the map itself. The snapshot list is untouched, so later Next
            // calls still return the copied entries.
            map.Remove(last.GetKey());
            last = null;
        }
    }
}
