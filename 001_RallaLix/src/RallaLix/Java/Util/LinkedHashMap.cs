using System.Collections.Generic;
using RallaLix.Java.Lang;

namespace RallaLix.Java.Util;

/// <summary>
/// Linked hash table based implementation of the Map interface, with predictable iteration order.
/// </summary>
/// <typeparam name="K">Key type</typeparam>
/// <typeparam name="V">Value type</typeparam>
public class LinkedHashMap<K, V> : HashMap<K, V>
{
    /// <summary>
    /// Head is the eldest entry and tail the newest. These links are independent of the bucket
    /// chains.
    /// </summary>
    private LinkedNode? head;
    private LinkedNode? tail;
    /// <summary>
    /// False keeps insertion order. True moves an entry to the tail whenever Get or Put touches an
    /// existing key.
    /// </summary>
    private readonly bool accessOrder;

    /// <summary>
    /// Constructs an empty insertion-ordered LinkedHashMap instance with the default initial capacity (16) and load factor (0.75).
    /// </summary>
    public LinkedHashMap()
        : base()
    {
    }

    /// <summary>
    /// Constructs an empty insertion-ordered LinkedHashMap instance with the specified initial capacity and the default load factor.
    /// </summary>
    /// <param name="initialCapacity">the initial capacity</param>
    public LinkedHashMap(int initialCapacity)
        : base(initialCapacity)
    {
    }

    /// <summary>
    /// Constructs an empty insertion-ordered LinkedHashMap instance with the specified initial capacity and load factor.
    /// </summary>
    /// <param name="initialCapacity">the initial capacity</param>
    /// <param name="loadFactor">the load factor</param>
    public LinkedHashMap(int initialCapacity, float loadFactor)
        : base(initialCapacity, loadFactor)
    {
    }

    /// <summary>
    /// Constructs an empty LinkedHashMap instance with the specified initial capacity, load factor and ordering mode.
    /// </summary>
    /// <param name="initialCapacity">the initial capacity</param>
    /// <param name="loadFactor">the load factor</param>
    /// <param name="accessOrder">the ordering mode - true for access-order, false for insertion-order</param>
    public LinkedHashMap(int initialCapacity, float loadFactor, bool accessOrder)
        : base(initialCapacity, loadFactor)
    {
        this.accessOrder = accessOrder;
    }

    /// <summary>
    /// Constructs an insertion-ordered LinkedHashMap instance with the same mappings as the specified map.
    /// </summary>
    /// <param name="m">the map whose mappings are to be placed in this map</param>
    public LinkedHashMap(Map<K, V> m)
        : this()
    {
        PutAll(m);
    }

    /// <summary>
    /// Only new keys are created here, so overwriting an existing key leaves its insertion position
    /// unchanged.
    /// </summary>
    internal override HashMap<K, V>.HashMapNode NewNode(int hash, K key, V? value, HashMap<K, V>.HashMapNode? next)
    {
        LinkedNode p = new LinkedNode(hash, key, value, next);
        if (tail == null)
        {
            head = p; // First node in map
        }
        else
        {
            p.before = tail;
            tail.after = p;
        }
        tail = p; // Last one into tail
        return p;
    }

    internal override void AfterNodeRemoval(HashMap<K, V>.HashMapNode e)
    { // unlink
        LinkedNode p = (LinkedNode)e;
        LinkedNode? b = p.before;
        LinkedNode? a = p.after;
        // The removed node's own links are cleared so it holds no neighbours.
        p.before = p.after = null;
        if (b == null)
        {
            head = a;
        }
        else
        {
            b.after = a;
        }
        if (a == null)
        {
            tail = b;
        }
        else
        {
            a.before = b;
        }
    }

    internal override void AfterNodeAccess(HashMap<K, V>.HashMapNode e)
    { // move node to last
        LinkedNode? last;
        // Nothing happens in insertion-order mode, or when the entry is already the tail.
        if (accessOrder && (last = tail) != e)
        {
            LinkedNode p = (LinkedNode)e;
            LinkedNode? b = p.before;
            LinkedNode? a = p.after;
            p.after = null;
            if (b == null)
            {
                head = a;
            }
            else
            {
                b.after = a;
            }
            if (a != null)
            {
                a.before = b;
            }
            else
            {
                last = b;
            }
            if (last == null)
            {
                head = p;
            }
            else
            {
                p.before = last;
                last.after = p;
            }
            tail = p;
            // In access-order mode a mere Get changes modCount, so reading through the map while
            // iterating it throws.
            ++modCount;
        }
    }

    internal override void AfterNodeInsertion()
    {
        // possibly remove eldest
        LinkedNode? first;
        // The head is the eldest entry. An override such as Size() > 100 caps the map at 100
        // entries, evicting one per new key.
        if ((first = head) != null && RemoveEldestEntry(first))
        {
            K key = first.Key;
            RemoveNode(first.Hash, key);
        }
    }

    internal override void AfterClear()
    {
        head = tail = null;
    }

    /// <summary>
    /// Clone copies head and tail, which must be cleared before refilling. Otherwise the clone
    /// would append to the source's list.
    /// </summary>
    internal override void ResetLinks()
    {
        head = tail = null;
    }

    /// <summary>
    /// Returns true if this map should remove its eldest entry.
    /// </summary>
    /// <param name="eldest">the eldest entry in the map</param>
    /// <returns>true if this map should remove the eldest entry</returns>
    protected virtual bool RemoveEldestEntry(Map.Entry<K, V> eldest)
    {
        return false;
    }

    /// <summary>
    /// Iteration follows the linked order instead of bucket order.
    /// </summary>
    internal override IEnumerable<HashMap<K, V>.HashMapNode> NodeSequence()
    {
        for (LinkedNode? e = head; e != null; e = e.after)
        {
            yield return e;
        }
    }

    private sealed class LinkedNode : HashMap<K, V>.HashMapNode
    {
        internal LinkedNode? before;
        internal LinkedNode? after;

        internal LinkedNode(int hash, K key, V? value, HashMap<K, V>.HashMapNode? next)
            : base(hash, key, value, next)
        {
        }
    }
}
