/*
 * Maps strings to values using three parallel arrays that hold the keys, the values and each key's
 * cached hash, kept in insertion order. Lookups scan the first size slots linearly and compare
 * hashes before comparing strings. Put appends and doubles the capacity when the arrays are full,
 * and RemoveAt shifts later slots left so the order stays intact. EntrySet returns a live view
 * whose iterator reads those same arrays and removes through RemoveAt, and whose entries write
 * values straight back.
 */
using System;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Css
{
    public sealed class CompactMap<V> : AbstractMap<string, V>
    {
        private static readonly string[] EMPTY_KEYS = new string[0];

        private static readonly object[] EMPTY_VALUES = new object[0];

        private static readonly int[] EMPTY_HASHES = new int[0];

        /// <summary>
        /// The three arrays always have the same length, and for every i below size, slot i of each
        /// array describes the same entry.
        /// </summary>
        private string[] keys = EMPTY_KEYS;

        private object[] vals = EMPTY_VALUES;

        private int[] hashes = EMPTY_HASHES;

        private int size;

        public CompactMap()
        {
        }

        /// <summary>
        /// Only string keys can match, and anything else returns -1; the cheap hash comparison
        /// filters candidates before the reference or string equality check.
        /// </summary>
        private int IndexOf(object key)
        {
            if (!(key is string))
            {
                return -1;
            }
            int hash = JObject.HashCodeOf(key);
            for (int i = 0; i < size; i++)
            {
                if (hashes[i] == hash)
                {
                    string k = keys[i];
                    if ((object)k == key || JString.Equals(k, key))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public override int Size()
        {
            return size;
        }

        public override bool ContainsKey(object key)
        {
            return IndexOf(key) >= 0;
        }

        public override V Get(object key)
        {
            int i = IndexOf(key);
            return i >= 0 ? (V)vals[i] : default(V);
        }

        /// <summary>
        /// An existing key keeps its slot and the old value is returned; a new key is appended at
        /// the end and default(V) is returned.
        /// </summary>
        public override V Put(string key, V value)
        {
            int i = IndexOf(key);
            if (i >= 0)
            {
                V old = (V)vals[i];
                vals[i] = value;
                return old;
            }
            if (size == keys.Length)
            {
                // Capacity grows 0, 4, 8, 16 and so on, and all three arrays are copied to the
                // same new length.
                int cap = size == 0 ? 4 : size * 2;
                keys = (string[])Arrays.CopyOf(keys, cap);
                vals = (object[])Arrays.CopyOf(vals, cap);
                hashes = (int[])Arrays.CopyOf(hashes, cap);
            }
            keys[size] = key;
            vals[size] = value;
            hashes[size] = JObject.HashCodeOf(key);
            size++;
            return default(V);
        }

        public override V Remove(object key)
        {
            int i = IndexOf(key);
            if (i < 0)
            {
                return default(V);
            }
            V old = (V)vals[i];
            RemoveAt(i);
            return old;
        }

        /// <summary>
        /// For size 5 and i 1, move is 3: slots 2..4 shift to 1..3, size becomes 4, and slot 4 is
        /// nulled so it no longer holds references.
        /// </summary>
        private void RemoveAt(int i)
        {
            int move = size - i - 1;
            JSystem.Arraycopy(keys, i + 1, keys, i, move);
            JSystem.Arraycopy(vals, i + 1, vals, i, move);
            JSystem.Arraycopy(hashes, i + 1, hashes, i, move);
            size--;
            keys[size] = null;
            vals[size] = null;
        }

        /// <summary>
        /// Nulls the key and value slots that were in use but keeps the arrays at their current
        /// capacity.
        /// </summary>
        public override void Clear()
        {
            Arrays.Fill<string>(keys, 0, size, null);
            Arrays.Fill<object>(vals, 0, size, null);
            size = 0;
        }

        public override Set<Map.Entry<string, V>> EntrySet()
        {
            return new CompactMap<V>.Anon_AbstractSet_1(this);
        }

        public sealed class Anon_AbstractSet_1 : AbstractSet<Map.Entry<string, V>>
        {
            public readonly CompactMap<V> outer__;

            public Anon_AbstractSet_1(CompactMap<V> outer__)
            {
                this.outer__ = outer__;
            }

            public override int Size()
            {
                return outer__.size;
            }

            public override Iterator<Map.Entry<string, V>> Iterator()
            {
                return new CompactMap<V>.Anon_AbstractSet_1.Anon_Iterator_2(this);
            }

            public sealed class Anon_Iterator_2 : Iterator<Map.Entry<string, V>>
            {
                public readonly CompactMap<V>.Anon_AbstractSet_1 outer__;

                /// <summary>
                /// cursor is the next slot to return; removable is the slot returned last, or -1
                /// when nothing may be removed.
                /// </summary>
                internal int cursor = 0;

                internal int removable = -1;

                public Anon_Iterator_2(CompactMap<V>.Anon_AbstractSet_1 outer__)
                {
                    this.outer__ = outer__;
                }

                public bool HasNext()
                {
                    return cursor < outer__.outer__.size;
                }

                public Map.Entry<string, V> Next()
                {
                    if (cursor >= outer__.outer__.size)
                    {
                        throw new NoSuchElementException();
                    }
                    removable = cursor++;
                    return new Anon_SimpleEntry_3(this, removable, outer__.outer__.keys[removable], (V)outer__.outer__.vals[removable]);
                }

                /// <summary>
                /// Calling Remove without a preceding Next, or twice in a row, throws. Resetting
                /// cursor to the removed slot is needed because RemoveAt has shifted the following
                /// entry into it: after Next returns slot 2 and Remove runs, the entry that was in
                /// slot 3 sits in slot 2 and is returned next.
                /// </summary>
                public void Remove()
                {
                    if (removable < 0)
                    {
                        throw new IllegalStateException();
                    }
                    outer__.outer__.RemoveAt(removable);
                    cursor = removable;
                    removable = -1;
                }

                public sealed class Anon_SimpleEntry_3 : AbstractMap.SimpleEntry<string, V>
                {
                    public readonly CompactMap<V>.Anon_AbstractSet_1.Anon_Iterator_2 outer__;

                    /// <summary>
                    /// Slot index captured when the entry was created.
                    /// </summary>
                    public readonly int at;

                    internal const long serialVersionUID = 1L;

                    public Anon_SimpleEntry_3(CompactMap<V>.Anon_AbstractSet_1.Anon_Iterator_2 outer__, int at, string arg0__, V arg1__) : base(arg0__, arg1__)
                    {
                        this.outer__ = outer__;
                        this.at = at;
                    }

                    /// <summary>
                    /// Writes through to the map's value array as well as to the entry's own copy,
                    /// so the change is seen by later Get calls.
                    /// </summary>
                    public V SetValue(V v)
                    {
                        outer__.outer__.outer__.vals[at] = v;
                        return base.SetValue(v);
                    }
                }
            }
        }
    }
}
