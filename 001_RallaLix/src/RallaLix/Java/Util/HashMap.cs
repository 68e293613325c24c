using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Numerics;
using RallaLix.Java.Lang;

namespace RallaLix.Java.Util;

/// <summary>
/// Implementation of HashMap methods
/// </summary>
public class HashMap<K, V> : Map<K, V>, IEnumerable<Map.Entry<K, V>>, System.Collections.IEnumerable, ICloneable
{
    /// <summary>
    /// Capacity is always a power of two, so a bucket index is hash &amp; (capacity - 1) rather
    /// than a modulo.
    /// </summary>
    private const int DefaultInitialCapacity = 1 << 4;
    private const int MaximumCapacity = 1 << 30;
    private const float DefaultLoadFactor = 0.75f;

    /// <summary>
    /// The table stays null until the first insert. Until then, threshold holds the capacity to
    /// allocate.
    /// </summary>
    private HashMap<K, V>.HashMapNode[]? table;
    private int size;
    private int threshold;
    private readonly float loadFactor;
    /// <summary>
    /// Incremented on every structural change (a new key, a removal, a clear that had entries).
    /// Iterators compare against it to detect concurrent changes.
    /// </summary>
    internal int modCount;

    /// <summary>
    /// Constructs an empty HashMap with the default initial capacity (16) and load factor (0.75).
    /// </summary>
    public HashMap()
        : this(0, DefaultLoadFactor, true)
    {
    }

    /// <summary>
    /// Constructs an empty HashMap with the specified initial capacity and the default load factor.
    /// </summary>
    /// <param name="initialCapacity">the initial capacity.</param>
    public HashMap(int initialCapacity)
        : this(initialCapacity, DefaultLoadFactor)
    {
    }

    /// <summary>
    /// Constructs an empty HashMap with the specified initial capacity and load factor.
    /// </summary>
    /// <param name="initialCapacity">the initial capacity.</param>
    /// <param name="loadFactor">the load factor.</param>
    public HashMap(int initialCapacity, float loadFactor)
        : this(initialCapacity, loadFactor, false)
    {
    }

    /// <summary>
    /// The default constructor passes dummy = true, which leaves threshold at 0 so the first Resize
    /// picks the default 16 / 12. A negative capacity throws.
    /// </summary>
    private HashMap(int initialCapacity, float loadFactor, bool dummy)
    {
        if (initialCapacity < 0)
        {
            throw new IllegalArgumentException("Illegal initial capacity: " + initialCapacity);
        }
        this.loadFactor = loadFactor;
        if (!dummy)
        {
            // Threshold temporarily stores the table size rounded up to a power of two, e.g. 10
            // becomes 16 and 0 becomes 1.
            threshold = TableSizeFor(System.Math.Min(initialCapacity, MaximumCapacity));
        }
    }

    /// <summary>
    /// Constructs a new HashMap with the same mappings as the specified Map.
    /// </summary>
    /// <param name="m">the map whose mappings are to be placed in this map.</param>
    /// <exception cref="System.NullReferenceException">if the specified map is null.</exception>
    public HashMap(Map<K, V> m)
        : this()
    {
        PutMapEntries(m);
    }

    internal static int SpreadHash(object? key)
    {
        if (key == null)
        {
            return 0;
        }
        int h = JObject.HashCode(key);
        // Folds the high 16 bits into the low ones, because small tables index with low bits only;
        // e.g. 0x00010000 becomes 0x00010001. The null key always hashes to bucket 0.
        return h ^ (h >>> 16);
    }

    private static int TableSizeFor(int cap)
    {
        // Smallest power of two that is at least cap, capped at MaximumCapacity. E.g. cap 17:
        // cap-1 = 16 has 27 leading zeros, -1 >>> 27 = 31, giving 32. Cap 16 gives 16, and cap <=
        // 1 gives 1.
        int n = cap <= 1 ? 0 : (-1 >>> BitOperations.LeadingZeroCount((uint)(cap - 1)));
        if (n >= 0)
        {
            return n < MaximumCapacity ? n + 1 : MaximumCapacity;
        }
        return 1;
    }

    private void PutMapEntries(Map<K, V> m)
    {
        int s = m.Size();
        if (s > 0)
        {
            if (table == null)
            {
                // Presize so s entries fit without a later resize, e.g. s = 12 at 0.75 gives 17,
                // and TableSizeFor rounds that to a 32 slot table on first Resize.
                float ft = ((float)s / loadFactor) + 1.0F;
                int t = ft < (float)MaximumCapacity ? (int)ft : MaximumCapacity;
                if (t > threshold)
                {
                    threshold = TableSizeFor(t);
                }
            }
            else
            {
                // With a table already allocated, double it up front until threshold covers s,
                // rather than resizing repeatedly during the puts. Keys already present may make
                // this larger than needed.
                while (s > threshold && table.Length < MaximumCapacity)
                {
                    Resize();
                }
            }
            // Entries are copied to a list before any insertion, so the source is not enumerated
            // while this map changes, for instance when m is this map.
            foreach (Map.Entry<K, V> e in m.EntrySet().ToList())
            {
                PutVal(SpreadHash(e.GetKey()), e.GetKey(), e.GetValue(), false);
            }
        }
    }

    /// <summary>
    /// Returns the number of key-value mappings in this map.
    /// </summary>
    /// <returns>the number of key-value mappings in this map.</returns>
    public virtual int Size()
    {
        return size;
    }

    /// <summary>
    /// Returns true if this map contains no key-value mappings.
    /// </summary>
    /// <returns>true if this map contains no key-value mappings.</returns>
    public virtual bool IsEmpty()
    {
        return size == 0;
    }

    /// <summary>
    /// A match needs the same spread hash, then reference equality (which covers a null key) or
    /// Equals on a non-null key.
    /// </summary>
    internal HashMap<K, V>.HashMapNode? FindNode(object? key)
    {
        HashMap<K, V>.HashMapNode[]? tab;
        HashMap<K, V>.HashMapNode? first;
        int n;
        int h = SpreadHash(key);
        // Precedence makes this (n - 1) & h, i.e. the bucket index.
        if ((tab = table) == null || (n = tab.Length) <= 0 || (first = tab[n - 1 & h]) == null)
        {
            return null;
        }
        for (HashMap<K, V>.HashMapNode? e = first; e != null; e = e.Next2)
        {
            if (e.Hash == h && ((object?)e.Key == key || (key != null && key.Equals(e.Key))))
            {
                return e;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the value to which the specified key is mapped, or null if this map contains no mapping for the key.
    /// </summary>
    /// <param name="key">the key whose associated value is to be returned.</param>
    /// <returns>the value to which the specified key is mapped, or null if this map contains no mapping for the key.</returns>
    public virtual V? Get(object? key)
    {
        HashMap<K, V>.HashMapNode? e;
        if ((e = FindNode(key)) == null)
        {
            return default(V);
        }
        // Lets an access-ordered subclass move the entry to the end. Get therefore reorders in
        // that mode.
        AfterNodeAccess(e);
        return e.Value;
    }

    /// <summary>
    /// Returns the value to which the specified key is mapped, or the defaultValue if this map contains no mapping for the key.
    /// </summary>
    /// <param name="key">the key whose associated value is to be returned.</param>
    /// <param name="defaultValue">the default mapping of the key.</param>
    /// <returns>the value to which the specified key is mapped.</returns>
    public virtual V? GetOrDefault(object? key, V? defaultValue)
    {
        HashMap<K, V>.HashMapNode? e;
        if ((e = FindNode(key)) != null)
        {
            return e.Value;
        }
        return defaultValue;
    }

    /// <summary>
    /// Returns true if this map contains a mapping for the specified key.
    /// </summary>
    /// <param name="key">The key whose presence in this map is to be tested.</param>
    /// <returns>true if this map contains a mapping for the specified key.</returns>
    public virtual bool ContainsKey(object? key)
    {
        return FindNode(key) != null;
    }

    /// <summary>
    /// Associates the specified value with the specified key in this map.
    /// </summary>
    /// <param name="key">key with which the specified value is to be associated.</param>
    /// <param name="value">value to be associated with the specified key.</param>
    /// <returns>the previous value associated with key, or null if there was no mapping for key.</returns>
    public virtual V? Put(K key, V? value)
    {
        return PutVal(SpreadHash(key), key, value, false);
    }

    /// <summary>
    /// If the specified key is not already associated with a value, associates it with the given value and returns null, else returns the current value.
    /// </summary>
    /// <param name="key">key with which the specified value is to be associated.</param>
    /// <param name="value">value to be associated with the specified key.</param>
    /// <returns>the previous value associated with the specified key, or null if there was no mapping for the key.</returns>
    public virtual V? PutIfAbsent(K key, V? value)
    {
        return PutVal(SpreadHash(key), key, value, true);
    }

    /// <summary>
    /// With onlyIfAbsent, an existing non-null value is kept but a stored null is still
    /// overwritten. It returns the old value, or default when the key is new.
    /// </summary>
    private V? PutVal(int hash, K key, V? value, bool onlyIfAbsent)
    {
        HashMap<K, V>.HashMapNode[]? tab = table;
        if (tab == null || tab.Length == 0)
        {
            // The table is allocated lazily on the first insert.
            tab = Resize();
        }
        int n = tab.Length;
        int i = n - 1 & hash;
        HashMap<K, V>.HashMapNode? p = tab[i];
        if (p == null)
        {
            tab[i] = NewNode(hash, key, value, null);
        }
        else
        {
            HashMap<K, V>.HashMapNode? e = null;
            while (true)
            {
                if (p.Hash == hash)
                {
                    if ((object?)p.Key == (object?)key || (key != null && key.Equals(p.Key)))
                    {
                        e = p;
                        break;
                    }
                }
                if (p.Next2 == null)
                {
                    // A new key is appended at the end of its bucket chain, keeping chain order
                    // stable.
                    p.Next2 = NewNode(hash, key, value, null);
                    break;
                }
                p = p.Next2;
            }
            // Replacing the value of an existing key is not structural: size and modCount stay
            // unchanged and no resize or eviction runs.
            if (e != null)
            {
                V? oldValue = e.Value;
                if (!onlyIfAbsent || oldValue == null)
                {
                    e.Value = value;
                }
                AfterNodeAccess(e);
                return oldValue;
            }
        }
        ++modCount;
        // The table grows after the insert that pushes size past threshold, e.g. with defaults the
        // 13th key doubles 16 slots to 32.
        if (++size > threshold)
        {
            Resize();
        }
        // Runs for every new key, after any resize, so a subclass can evict its eldest entry.
        AfterNodeInsertion();
        return default(V);
    }

    /// <summary>
    /// There are three cases: doubling an existing table, allocating the presized capacity kept in
    /// threshold, or allocating the defaults.
    /// </summary>
    private HashMap<K, V>.HashMapNode[] Resize()
    {
        HashMap<K, V>.HashMapNode[]? oldTab = table;
        int oldCap = oldTab != null ? oldTab.Length : 0;
        int oldThr = threshold;
        int newCap;
        int newThr = 0;
        if (oldCap > 0)
        {
            // Growth stops at MaximumCapacity. Setting threshold to int.MaxValue means the size
            // check never triggers again.
            if (oldCap >= MaximumCapacity)
            {
                threshold = int.MaxValue;
                return oldTab!;
            }
            else if ((newCap = oldCap << 1) < MaximumCapacity && oldCap >= DefaultInitialCapacity)
            {
                // Threshold is doubled only for tables of 16 or more. For smaller ones it is
                // recomputed below, since doubling a rounded-down value drifts: for capacity 2 at
                // 0.75, doubling gives 2 where 4 * 0.75 gives 3.
                newThr = oldThr << 1;
            }
        }
        else if (oldThr > 0)
        {
            // Threshold held the capacity chosen by the constructor or by PutMapEntries.
            newCap = oldThr;
        }
        else
        {
            newCap = DefaultInitialCapacity;
            newThr = (int)(DefaultInitialCapacity * DefaultLoadFactor);
        }
        if (newThr == 0)
        {
            // For example 32 * 0.75 = 24. At or near the maximum capacity the threshold becomes
            // int.MaxValue instead.
            float ft = newCap * loadFactor;
            newThr = (newCap < MaximumCapacity && ft < (float)MaximumCapacity ?
                      (int)ft : int.MaxValue);
        }
        threshold = newThr;
        HashMap<K, V>.HashMapNode[] newTab = new HashMap<K, V>.HashMapNode[newCap];
        table = newTab;
        if (oldTab != null)
        {
            for (int j = 0; j < oldCap; ++j)
            {
                HashMap<K, V>.HashMapNode? e;
                if ((e = oldTab[j]) != null)
                {
                    oldTab[j] = null!;
                    if (e.Next2 == null)
                    {
                        newTab[e.Hash & newCap - 1] = e;
                    }
                    else
                    {
                        HashMap<K, V>.HashMapNode? loHead = null, loTail = null;
                        HashMap<K, V>.HashMapNode? hiHead = null, hiTail = null;
                        HashMap<K, V>.HashMapNode? next;
                        do
                        {
                            next = e.Next2;
                            // Since the capacity doubles, a node either stays at j or moves to j +
                            // oldCap, decided by the single hash bit oldCap. With oldCap 16, hash
                            // 37 stays at 5 and hash 21 moves to 21.
                            if ((e.Hash & oldCap) == 0)
                            {
                                // The lo and hi lists are built by appending, so each keeps the
                                // relative order of the original chain.
                                if (loTail == null)
                                {
                                    loHead = e;
                                }
                                else
                                {
                                    loTail.Next2 = e;
                                }
                                loTail = e;
                            }
                            else
                            {
                                if (hiTail == null)
                                {
                                    hiHead = e;
                                }
                                else
                                {
                                    hiTail.Next2 = e;
                                }
                                hiTail = e;
                            }
                        } while ((e = next) != null);
                        if (loTail != null)
                        {
                            // The tails must be cut, because their Next2 may still point into the
                            // other list.
                            loTail.Next2 = null;
                            newTab[j] = loHead!;
                        }
                        if (hiTail != null)
                        {
                            hiTail.Next2 = null;
                            newTab[j + oldCap] = hiHead!;
                        }
                    }
                }
            }
        }
        return newTab;
    }

    /// <summary>
    /// Removes the mapping for the specified key from this map if present.
    /// </summary>
    /// <param name="key">key whose mapping is to be removed from the map.</param>
    /// <returns>the previous value associated with key, or null if there was no mapping for key.</returns>
    public virtual V? Remove(object? key)
    {
        HashMap<K, V>.HashMapNode? e;
        if ((e = RemoveNode(SpreadHash(key), key)) != null)
        {
            return e.Value;
        }
        return default(V);
    }

    internal HashMap<K, V>.HashMapNode? RemoveNode(int hash, object? key)
    {
        HashMap<K, V>.HashMapNode[]? tab;
        HashMap<K, V>.HashMapNode? p;
        int n, index;
        if ((tab = table) == null || (n = tab.Length) <= 0 || (p = tab[index = n - 1 & hash]) == null)
        {
            return null;
        }
        HashMap<K, V>.HashMapNode? node = null, e;
        if (p.Hash == hash && ((object?)p.Key == key || (key != null && key.Equals(p.Key))))
        {
            node = p;
        }
        else if ((e = p.Next2) != null)
        {
            do
            {
                if (e.Hash == hash && ((object?)e.Key == key || (key != null && key.Equals(e.Key))))
                {
                    node = e;
                    break;
                }
                p = e;
            } while ((e = e.Next2) != null);
        }
        if (node != null)
        {
            // Node equals p only when it is the bucket head, since p advances only as the
            // predecessor.
            if (node == p)
            {
                tab[index] = node.Next2!;
            }
            else
            {
                p.Next2 = node.Next2;
            }
            ++modCount;
            --size;
            // Lets a linked subclass unlink the removed node from its order list.
            AfterNodeRemoval(node);
            return node;
        }
        return null;
    }

    /// <summary>
    /// Removes all of the mappings from this map. The map will be empty after this call returns.
    /// </summary>
    public virtual void Clear()
    {
        HashMap<K, V>.HashMapNode[]? tab;
        // The table array is kept and only its slots are cleared, so the capacity is retained.
        // AfterClear runs even when the map was already empty.
        if ((tab = table) != null && size > 0)
        {
            ++modCount;
            size = 0;
            Array.Clear(tab);
        }
        AfterClear();
    }

    /// <summary>
    /// Returns true if this map maps one or more keys to the specified value.
    /// </summary>
    /// <param name="value">value whose presence in this map is to be tested.</param>
    /// <returns>true if this map maps one or more keys to the specified value.</returns>
    public virtual bool ContainsValue(object? value)
    {
        // A linear scan over all entries. Object.Equals lets a null value match a stored null.
        foreach (HashMap<K, V>.HashMapNode e in NodeSequence())
        {
            if (Object.Equals(value, e.Value))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Copies all of the mappings from the specified map to this map.
    /// </summary>
    /// <param name="m">mappings to be stored in this map.</param>
    public virtual void PutAll(Map<K, V> m)
    {
        PutMapEntries(m);
    }

    /// <summary>
    /// Walks the table captured at the start, bucket by bucket and then chain order. A linked
    /// subclass overrides this to yield its own order.
    /// </summary>
    internal virtual IEnumerable<HashMap<K, V>.HashMapNode> NodeSequence()
    {
        HashMap<K, V>.HashMapNode[]? tab = table;
        if (tab == null)
        {
            yield break;
        }
        for (int i = 0; i < tab.Length; i++)
        {
            for (HashMap<K, V>.HashMapNode? e = tab[i]; e != null; e = e.Next2)
            {
                yield return e;
            }
        }
    }

    /// <summary>
    /// Every new entry comes through here, so a linked subclass can attach it to its order list.
    /// </summary>
    internal virtual HashMap<K, V>.HashMapNode NewNode(int hash, K key, V? value,
                                        HashMap<K, V>.HashMapNode? next)
    {
        return new HashMapNode(hash, key, value, next);
    }

    internal virtual void AfterNodeAccess(HashMap<K, V>.HashMapNode p)
    {
    }

    internal virtual void AfterNodeInsertion()
    {
    }

    internal virtual void AfterNodeRemoval(HashMap<K, V>.HashMapNode p)
    {
    }

    internal virtual void AfterClear()
    {
    }

    /// <summary>
    /// Returns a Set view of the keys contained in this map.
    /// </summary>
    /// <returns>a Set view of the keys contained in this map.</returns>
    public virtual Set<K> KeySet()
    {
        return new KeySetView(this);
    }

    /// <summary>
    /// Returns a `Collection` view of the values contained in this map.
    /// </summary>
    /// <returns>a `Collection` view of the values contained in this map.</returns>
    public virtual Collection<V> Values()
    {
        return new ValuesView(this);
    }

    /// <summary>
    /// Returns a `Set` view of the mappings contained in this map.
    /// </summary>
    /// <returns>a set view of the mappings contained in this map.</returns>
    public virtual Set<Map.Entry<K, V>> EntrySet()
    {
        return new EntrySetView(this);
    }

    /// <summary>
    /// Returns an enumerator over the mappings contained in this map.
    /// </summary>
    /// <returns>an enumerator over the mappings contained in this map.</returns>
    public IEnumerator<Map.Entry<K, V>> GetEnumerator()
    {
        // The entries are copied into a list first, so a foreach over the map does not see later
        // changes and does not throw on them.
        return new System.Collections.Generic.List<Map.Entry<K, V>>(NodeSequence().Cast<Map.Entry<K, V>>()).GetEnumerator();
    }

    /// <summary>
    /// Returns an enumerator over the mappings contained in this map.
    /// </summary>
    /// <returns>an enumerator over the mappings contained in this map.</returns>
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Returns a shallow copy of this map instance; the keys and values themselves are not cloned.
    /// </summary>
    /// <returns>a shallow copy of this map instance.</returns>
    public virtual object Clone()
    {
        HashMap<K, V> result;
        // MemberwiseClone shares the table and any subclass links. Resetting them and refilling
        // gives the clone its own nodes, while the load factor is carried over.
        result = (HashMap<K, V>)this.MemberwiseClone();
        result.table = null;
        result.size = 0;
        result.modCount = 0;
        result.threshold = 0;
        result.ResetLinks();
        // Refilling presizes from the source size and reinserts in the source's iteration order.
        result.PutMapEntries((Map<K, V>)this);
        return result;
    }

    internal virtual void ResetLinks()
    {
    }

    /// <summary>
    /// Compares the specified object with this map for equality.
    /// </summary>
    /// <param name="o">object to be compared for equality with this map.</param>
    /// <returns>true if the specified object is equal to this map.</returns>
    public override bool Equals(object? o)
    {
        if (o == this)
        {
            return true;
        }
        // Any Map of equal size can be equal. ContainsKey tells a key mapped to null apart from an
        // absent one.
        if (o is not Map<K, V> m || m.Size() != Size())
        {
            return false;
        }
        foreach (HashMap<K, V>.HashMapNode e in NodeSequence())
        {
            K key = e.Key;
            V? value = e.Value;
            if (!m.ContainsKey(key) || !Object.Equals(value, m.Get(key)))
            {
                return false;
            }
        }
        return true;
    }

    public override int GetHashCode()
    {
        // A sum of key hash XOR value hash per entry, so the result does not depend on iteration
        // order, matching Equals.
        return JObject.WrappingSum(NodeSequence(), e => JObject.HashCode(e.Key) ^ JObject.HashCode(e.Value));
    }

    /// <summary>
    /// Returns a string representation of this map.
    /// </summary>
    public override string ToString()
    {
        return "{" + string.Join(", ", NodeSequence().Select(e => JObject.ToString(e.Key) + "=" + JObject.ToString(e.Value))) + "}";
    }

    internal class HashMapNode : Map.Entry<K, V>
    {
        internal readonly int Hash;
        internal readonly K Key;
        internal V? Value;
        /// <summary>
        /// Links entries within one bucket. It is separate from any ordering links of a subclass.
        /// </summary>
        internal HashMap<K, V>.HashMapNode? Next2;

        internal HashMapNode(int hash, K key, V? value, HashMap<K, V>.HashMapNode? next)
        {
            this.Hash = hash;
            this.Key = key;
            this.Value = value;
            this.Next2 = next;
        }

        public K GetKey()
        {
            return Key;
        }

        public V? GetValue()
        {
            return Value;
        }

        public V? SetValue(V? newValue)
        {
            V? oldValue = Value;
            Value = newValue;
            return oldValue;
        }

        /// <summary>
        /// Equal to any Map.Entry with an equal key and value. GetHashCode XORs the same two parts,
        /// consistent with this.
        /// </summary>
        public override bool Equals(object? o)
        {
            if (o is not Map.Entry<K, V> e)
            {
                return false;
            }
            return Object.Equals(Key, e.GetKey()) && Object.Equals(Value, e.GetValue());
        }

        public override int GetHashCode()
        {
            return JObject.HashCode(Key) ^ JObject.HashCode(Value);
        }

        public override string ToString()
        {
            return JObject.ToString(Key) + "=" + JObject.ToString(Value);
        }
    }

    /// <summary>
    /// Iterates a snapshot list taken at construction. Changes are detected only in Next, via
    /// modCount; HasNext never throws.
    /// </summary>
    internal sealed class HashMapIterator<B> : Iterator<B>
    {
        private readonly HashMap<K, V> map;
        private readonly Func<HashMap<K, V>.HashMapNode, B> selector;
        private readonly System.Collections.Generic.List<HashMap<K, V>.HashMapNode> nodes;
        private int index;
        private HashMap<K, V>.HashMapNode? current;
        private int expectedModCount;

        public HashMapIterator(HashMap<K, V> map, Func<HashMap<K, V>.HashMapNode, B> func)
        {
            this.map = map;
            selector = func;
            this.nodes = map.NodeSequence().ToList();
            this.expectedModCount = map.modCount;
        }

        public bool HasNext()
        {
            return index < nodes.Count;
        }

        public B Next()
        {
            // The modification check comes before the bounds check, so a changed map throws
            // ConcurrentModificationException even at the end.
            if (map.modCount != expectedModCount)
            {
                throw new ConcurrentModificationException();
            }
            if (index >= nodes.Count)
            {
                throw new NoSuchElementException();
            }
            current = nodes[index++];
            return selector(current);
        }

        public void Remove()
        {
            if (current == null)
            {
                throw new IllegalStateException();
            }
            // Removal goes by the stored hash and key. Resyncing expectedModCount keeps this
            // iterator's own removal from tripping Next, and clearing current makes a second
            // Remove before Next throw.
            map.RemoveNode(current.Hash, current.Key);
            current = null;
            expectedModCount = map.modCount;
        }
    }

    private sealed class KeySetView : AbstractCollection<K>, Set<K>
    {
        private readonly HashMap<K, V> map;

        public KeySetView(HashMap<K, V> map)
        {
            this.map = map;
        }

        public override int Size()
        {
            return map.size;
        }

        public override Iterator<K> Iterator()
        {
            return new HashMap<K, V>.HashMapIterator<K>(map, n => n.Key);
        }

        public override bool Contains(object? o)
        {
            return map.ContainsKey(o);
        }

        public override bool Remove(object? o)
        {
            // RemoveNode is used directly, since Remove(key) returns the value and could not tell
            // a key mapped to null from an absent one.
            return map.RemoveNode(HashMap<K, V>.SpreadHash(o), o) != null;
        }

        public override void Clear()
        {
            map.Clear();
        }

        public override bool Equals(object? o)
        {
            return o is Set<K> other && other.Size() == Size() && ContainsAll(other);
        }

        public override int GetHashCode()
        {
            return JObject.WrappingSum(this, k => JObject.HashCode(k));
        }
    }

    private sealed class ValuesView : AbstractCollection<V>
    {
        private readonly HashMap<K, V> map;

        public ValuesView(HashMap<K, V> map)
        {
            this.map = map;
        }

        public override int Size()
        {
            return map.size;
        }

        public override Iterator<V> Iterator()
        {
            return new HashMap<K, V>.HashMapIterator<V>(map, n => n.Value!);
        }

        public override bool Contains(object? o)
        {
            return map.ContainsValue(o);
        }

        public override void Clear()
        {
            map.Clear();
        }
    }

    private sealed class EntrySetView : AbstractCollection<Map.Entry<K, V>>, Set<Map.Entry<K, V>>
    {
        private readonly HashMap<K, V> map;

        public EntrySetView(HashMap<K, V> map)
        {
            this.map = map;
        }

        public override int Size()
        {
            return map.size;
        }

        public override Iterator<Map.Entry<K, V>> Iterator()
        {
            return new HashMap<K, V>.HashMapIterator<Map.Entry<K, V>>(map, n => n);
        }

        public override bool Contains(object? o)
        {
            if (o is not Map.Entry<K, V> e)
            {
                return false;
            }
            // An entry is contained only if its key is present and the stored value equals its
            // value.
            HashMap<K, V>.HashMapNode? candidate = map.FindNode(e.GetKey());
            return candidate != null && Object.Equals(candidate.Value, e.GetValue());
        }

        public override bool Remove(object? o)
        {
            if (Contains(o))
            {
                // This runs only after Contains confirmed both key and value, so removing by key
                // drops exactly that entry.
                map.Remove(((Map.Entry<K, V>)o!).GetKey());
                return true;
            }
            return false;
        }

        public override void Clear()
        {
            map.Clear();
        }
    }
}
