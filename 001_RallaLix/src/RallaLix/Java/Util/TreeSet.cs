/*
 * Implements a sorted set on top of a TreeMap whose keys are the elements and whose values are a
 * placeholder true. Size, lookup and navigation calls go straight to the map. Iteration,
 * descending iteration, HeadSet, TailSet, SubSet and Clone build copies, so later changes on
 * either side are not seen by the other. Ordering comes from the map's comparator, which one
 * constructor accepts.
 */
using Adapters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RallaLix.Java.Util
{
    public class TreeSet<E> : AbstractCollection<E>, NavigableSet<E>, ICloneable
    {
        /// <summary>
        /// The comparator constructor replaces this default map; a readonly field allows that only
        /// during construction.
        /// </summary>
        private readonly TreeMap<E, object> m = new TreeMap<E, object>();

        public TreeSet() { }

        public TreeSet(Comparator<E> comparator)
        {
            this.m = new TreeMap<E, object>(comparator);
        }

        /// <summary>
        /// Always uses natural order, because it chains to the parameterless constructor; ToList
        /// snapshots c before any element is added.
        /// </summary>
        public TreeSet(IEnumerable<E> c) : this()
        {
            foreach (var e in c.ToList())
                Add(e);
        }

        public override int Size() => m.Size();

        public override bool Contains(object o) => m.ContainsKey(o);

        /// <summary>
        /// Put returns the previous value, which is null for a new key, so adding a duplicate
        /// reports false.
        /// </summary>
        public override bool Add(E e) => m.Put(e, true) == null;

        /// <summary>
        /// ContainsKey is checked first so that a missing element returns false. Add stores only
        /// true, so Remove then returns a non-null value.
        /// </summary>
        public override bool Remove(object? o) => m.ContainsKey(o) && m.Remove(o) != null;

        public override void Clear() => m.Clear();

        public override Iterator<E> Iterator() => new EnumerableIterator<E>(m.SnapshotEntries().Select(entry => entry.GetKey()).ToList());

        public Comparator<E> Comparator()
        {
            return m.Comparator();
        }

        public E First()
        {
            return m.FirstKey();
        }

        public E Last()
        {
            return m.LastKey();
        }

        public E Floor(E e)
        {
            return m.FloorKey(e);
        }

        public E Ceiling(E e)
        {
            return m.CeilingKey(e);
        }

        public E Lower(E e)
        {
            return m.LowerKey(e);
        }

        public E Higher(E e)
        {
            return m.HigherKey(e);
        }

        public E PollFirst()
        {
            var entry = m.PollFirstEntry();
            // An empty set yields default(E) instead of throwing.
            return entry == null ? default(E) : entry.GetKey();
        }

        public E PollLast()
        {
            var entry = m.PollLastEntry();
            return entry == null ? default(E) : entry.GetKey();
        }

        public Iterator<E> DescendingIterator()
        {
            return new EnumerableIterator<E>(m.SnapshotEntries().Select(entry => entry.GetKey()).Reverse().ToList());
        }

        public SortedSet<E> HeadSet(E toElement)
        {
            return Wrap(m.HeadMap(toElement));
        }

        public SortedSet<E> TailSet(E fromElement)
        {
            return Wrap(m.TailMap(fromElement));
        }

        public SortedSet<E> SubSet(E fromElement, E toElement)
        {
            return Wrap(m.SubMap(fromElement, toElement));
        }

        private TreeSet<E> Wrap(SortedMap<E, object> map)
        {
            // Copies the range into a new set with the same comparator, so writes to the result do
            // not reach this set.
            var set = new TreeSet<E>(m.Comparator());
            foreach (var entry in map.EntrySet())
            {
                set.Add(entry.GetKey());
            }
            return set;
        }

        public object Clone()
        {
            var set = new TreeSet<E>(m.Comparator());
            foreach (var entry in m.SnapshotEntries())
                set.Add(entry.GetKey());
            return set;
        }

        public override bool Equals(object? o)
        {
            if (o == this)
                return true;
            if (!(o is Set<E> set))
                return false;
            // Equal when the sizes match and every element of the other set is present here, which
            // also works for Set implementations other than TreeSet.
            return set.Size() == this.Size() && this.ContainsAll(set);
        }

        public override int GetHashCode()
        {
            return Lang.JObject.WrappingSum<E>(this, e => Lang.JObject.HashCode(e));
        }
    }
}
