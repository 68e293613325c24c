/*
 * Keeps a map sorted by key in a List of entries ordered by Cmp, using the supplied comparator or
 * natural ordering when it is null. BinarySearch does every keyed lookup: it returns the index of
 * a matching key, or the bitwise complement of the insertion point. Get, Put, Remove and the
 * floor, ceiling, lower and higher queries each decode that value. Range maps, the descending map
 * and the key sets are new collections built from the current entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RallaLix.Java.Lang;

namespace RallaLix.Java.Util
{
    /// <summary>
    /// Java TreeMap — sorted map backed by a sorted list.
    /// </summary>
    public class TreeMap<K, V> : AbstractMapBase<K, V>, NavigableMap<K, V>, ICloneable
    {
        private readonly System.Collections.Generic.List<AbstractMap.SimpleEntry<K, V>> _entries;
        /// <summary>
        /// Null means natural ordering, and Comparator() returns it as stored.
        /// </summary>
        private readonly Comparator<K> _comparator;

        public TreeMap()
        {
            _entries = new System.Collections.Generic.List<AbstractMap.SimpleEntry<K, V>>();
        }

        public TreeMap(Comparator<K> comparator)
        {
            _entries = new System.Collections.Generic.List<AbstractMap.SimpleEntry<K, V>>();
            _comparator = comparator;
        }

        public TreeMap(Map<K, V> m)
        {
            _entries = new System.Collections.Generic.List<AbstractMap.SimpleEntry<K, V>>();
            // This map has no comparator, so entries are ordered naturally and each goes through
            // Put, which rejects a null key.
            foreach (var e in m.EntrySet())
                Put(e.GetKey(), e.GetValue());
        }

        private int Cmp(K a, K b)
        {
            if (_comparator != null)
                return _comparator.Compare(a, b);
            return RallaLix.Java.Util.Comparator.NaturalCompare(a, b);
        }

        private int BinarySearch(object key)
        {
            int left = 0, right = _entries.Count - 1;
            while (left <= right)
            {
                // The unsigned shift halves the sum without going negative, even if the addition
                // overflows.
                int mid = (left + right) >>> 1;
                // Compares the stored key with the search key, so cmp < 0 means the stored key is
                // smaller and the search moves right. The cast throws InvalidCastException for a
                // non-null key that is not a K.
                int cmp = Cmp(_entries[mid].GetKey(), (K)key);
                if (cmp < 0) left = mid + 1;
                else if (cmp > 0) right = mid - 1;
                else return mid;
            }
            // For keys [10, 20, 30] and a search for 25, the loop ends with left = 2 and returns
            // ~2 = -3; callers recover the insertion point 2 with ~.
            return ~left;
        }

        public override int Size() => _entries.Count;

        public override V Get(object key)
        {
            int idx = BinarySearch(key);
            // An absent key and a key mapped to default(V) give the same result.
            if (idx < 0) return default(V);
            return _entries[idx].GetValue();
        }

        public override bool ContainsKey(object key)
        {
            return BinarySearch(key) >= 0;
        }

        public override V Put(K key, V value)
        {
            // Java NPE when key is null and comparator is natural ordering
            if (key == null && _comparator == null)
                throw new NullReferenceException();

            int idx = BinarySearch(key);
            if (idx >= 0)
            {
                // Replacing a value keeps the existing entry object and its position, and the
                // result is whatever SetValue returns.
                return _entries[idx].SetValue(value);
            }
            int insertAt = ~idx;
            // Inserting at the decoded insertion point keeps _entries sorted and shifts later
            // entries right.
            _entries.Insert(insertAt, new AbstractMap.SimpleEntry<K, V>(key, value));
            return default(V);
        }

        public override V Remove(object key)
        {
            int idx = BinarySearch(key);
            if (idx < 0) return default(V);
            V old = _entries[idx].GetValue();
            _entries.RemoveAt(idx);
            return old;
        }

        public override void Clear()
        {
            _entries.Clear();
        }

        internal override System.Collections.Generic.IEnumerable<Map.Entry<K, V>> SnapshotEntries()
        {
            // Returns a copy, so the caller's iteration is unaffected by later changes to
            // _entries.
            return _entries.ToArray();
        }

        // ===== SortedMap interface methods =====

        public override Set<K> KeySet()
        {
            // Java TreeMap.keySet() returns NavigableSet, which extends both SortedSet and Set
            return NavigableKeySet();
        }

        public NavigableSet<K> NavigableKeySet()
        {
            // The set is a new TreeSet with the same comparator, so adding or removing keys in it
            // does not change this map.
            var set = new TreeSet<K>(_comparator);
            foreach (var e in _entries)
                set.Add(e.GetKey());
            return set;
        }

        public NavigableSet<K> DescendingKeySet()
        {
            // The key set comes from the descending map, so it is built with the reversed
            // comparator.
            return (NavigableSet<K>)(object)DescendingMap().KeySet();
        }

        public Comparator<K> Comparator() => _comparator;

        public K FirstKey()
        {
            if (_entries.Count == 0) throw new NoSuchElementException();
            return _entries[0].GetKey();
        }

        public K LastKey()
        {
            if (_entries.Count == 0) throw new NoSuchElementException();
            return _entries[_entries.Count - 1].GetKey();
        }

        public Map.Entry<K, V> FirstEntry()
        {
            // Unlike FirstKey, an empty map gives null here instead of throwing.
            return _entries.Count == 0 ? null : (Map.Entry<K, V>)_entries[0];
        }

        public Map.Entry<K, V> LastEntry()
        {
            return _entries.Count == 0 ? null : (Map.Entry<K, V>)_entries[_entries.Count - 1];
        }

        public Map.Entry<K, V> PollFirstEntry()
        {
            var entry = FirstEntry();
            if (entry != null)
                _entries.RemoveAt(0);
            return entry;
        }

        public Map.Entry<K, V> PollLastEntry()
        {
            var entry = LastEntry();
            if (entry != null)
                _entries.RemoveAt(_entries.Count - 1);
            return entry;
        }

        // ===== NavigableMap methods =====

        private Map.Entry<K, V> EntryAt(int idx)
        {
            // Out-of-range positions become null, which is how a query below the first key or
            // above the last key reports no match.
            return (idx >= 0 && idx < _entries.Count) ? _entries[idx] : null;
        }

        public Map.Entry<K, V> FloorEntry(K key)
        {
            int idx = BinarySearch(key);
            // On [10, 20, 30], a search for 25 returns -3, so floor takes ~(-3) - 1 = 1 (20) and
            // ceiling takes 2 (30). For an exact 20 at index 1, lower takes 0 (10) and higher
            // takes 2 (30).
            int result = idx >= 0 ? idx : ~idx - 1;
            return EntryAt(result);
        }

        public Map.Entry<K, V> CeilingEntry(K key)
        {
            int idx = BinarySearch(key);
            int result = idx >= 0 ? idx : ~idx;
            return EntryAt(result);
        }

        public Map.Entry<K, V> LowerEntry(K key)
        {
            int idx = BinarySearch(key);
            int result = idx >= 0 ? idx - 1 : ~idx - 1;
            return EntryAt(result);
        }

        public Map.Entry<K, V> HigherEntry(K key)
        {
            int idx = BinarySearch(key);
            int result = idx >= 0 ? idx + 1 : ~idx;
            return EntryAt(result);
        }

        /// <summary>
        /// A missing entry yields default(K), so the key queries return null or zero when nothing
        /// matches.
        /// </summary>
        private K KeyOf(Map.Entry<K, V> e) => e == null ? default(K) : e.GetKey();

        public K FloorKey(K key) => KeyOf(FloorEntry(key));
        public K CeilingKey(K key) => KeyOf(CeilingEntry(key));
        public K LowerKey(K key) => KeyOf(LowerEntry(key));
        public K HigherKey(K key) => KeyOf(HigherEntry(key));

        private TreeMap<K, V> SubRange(System.Func<K, bool> filter)
        {
            var result = new TreeMap<K, V>(_comparator);
            // Filtering keeps the existing order, so the result is sorted without searching. It
            // holds the same entry objects, so a value replaced through Put on one map is seen in
            // the other, but additions and removals are not.
            foreach (var e in _entries.Where(e => filter(e.GetKey())))
                result._entries.Add(e);
            return result;
        }

        public SortedMap<K, V> HeadMap(K toKey)
        {
            // Without an inclusive flag, HeadMap excludes toKey, TailMap includes fromKey, and
            // SubMap covers fromKey up to but not including toKey.
            return SubRange(k => Cmp(k, toKey) < 0);
        }

        public NavigableMap<K, V> HeadMap(K toKey, bool inclusive)
        {
            if (inclusive)
                return SubRange(k => Cmp(k, toKey) <= 0);
            return SubRange(k => Cmp(k, toKey) < 0);
        }

        public SortedMap<K, V> TailMap(K fromKey)
        {
            return SubRange(k => Cmp(k, fromKey) >= 0);
        }

        public NavigableMap<K, V> TailMap(K fromKey, bool inclusive)
        {
            if (inclusive)
                return SubRange(k => Cmp(k, fromKey) >= 0);
            return SubRange(k => Cmp(k, fromKey) > 0);
        }

        public SortedMap<K, V> SubMap(K fromKey, K toKey)
        {
            return SubRange(k => Cmp(k, fromKey) >= 0 && Cmp(k, toKey) < 0);
        }

        public NavigableMap<K, V> DescendingMap()
        {
            // The comparator swaps its arguments and entries are added largest first, so the list
            // is sorted under the reversed order and BinarySearch still works on it.
            var reversed = new TreeMap<K, V>((RallaLix.Java.Util.Comparator<K>)new Adapters.FunctionComparer<K>((a, b) => Cmp(b, a)));
            foreach (var e in _entries.Reverse<AbstractMap.SimpleEntry<K, V>>())
                reversed._entries.Add(e);
            return reversed;
        }

        public object Clone()
        {
            var clone = new TreeMap<K, V>(_comparator);
            foreach (var e in _entries)
                clone._entries.Add(new AbstractMap.SimpleEntry<K, V>(e.GetKey(), e.GetValue()));
            return clone;
        }
    }
}
