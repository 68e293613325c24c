/*
 * Keeps elements in a binary min-heap laid out in a List<E>: the children of index k are at 2k+1
 * and 2k+2, and its parent is at (k-1)>>1. Order comes from the supplied comparator, or from
 * natural ordering when none was given, and the smallest element sits at index 0. Offer sifts a
 * new element up from the end, and Poll moves the last element to the root and sifts it down.
 * Removing any other element rebuilds the heap by offering the rest again.
 */
using System.Collections.Generic;
using System.Linq;
using RallaLix.Java.Lang;

namespace RallaLix.Java.Util
{
    /// <summary>Java PriorityQueue — min-heap based priority queue.</summary>
    public class PriorityQueue<E> : AbstractCollection<E>, Queue<E>
    {
        private readonly System.Collections.Generic.List<E> _list;
        private readonly Comparator<E> _comparator;

        public PriorityQueue() : base()
        {
            _list = new System.Collections.Generic.List<E>();
        }

        /// <summary>
        /// initialCapacity is accepted but not used.
        /// </summary>
        public PriorityQueue(int initialCapacity) : base()
        {
            _list = new System.Collections.Generic.List<E>();
        }

        public PriorityQueue(Comparator<E> comparator)
        {
            _list = new System.Collections.Generic.List<E>();
            _comparator = comparator;
        }

        public PriorityQueue(int initialCapacity, Comparator<E> comparator)
        {
            _list = new System.Collections.Generic.List<E>();
            _comparator = comparator;
        }

        private int Cmp(E a, E b)
        {
            if (_comparator != null)
                return _comparator.Compare(a, b);
            return RallaLix.Java.Util.Comparator.NaturalCompare(a, b);
        }

        public override int Size() => _list.Count;

        public override bool Add(E e)
        {
            return Offer(e);
        }

        public bool Offer(E e)
        {
            _list.Add(e);
            // Sift up
            int k = _list.Count - 1;
            while (k > 0)
            {
                int parent = (k - 1) >> 1;
                // Stopping on equality keeps an equal element below its parent. Heap [1, 5, 3]
                // plus 2 at index 3 compares with 5 at index 1 and swaps, then compares with 1 at
                // index 0 and stops, giving [1, 2, 3, 5].
                if (Cmp(_list[k], _list[parent]) >= 0) break;
                E tmp = _list[k];
                _list[k] = _list[parent];
                _list[parent] = tmp;
                k = parent;
            }
            return true;
        }

        public E Peek()
        {
            return _list.Count == 0 ? default(E) : _list[0];
        }

        public E Element()
        {
            if (_list.Count == 0) throw new NoSuchElementException();
            return _list[0];
        }

        public E Poll()
        {
            if (_list.Count == 0) return default(E);
            E result = _list[0];
            int last = _list.Count - 1;
            // The last element is taken out before it refills the root, so the list shrinks by
            // one; with a single element nothing is left to sift.
            E lastElement = _list[last];
            _list.RemoveAt(last);
            if (_list.Count > 0)
            {
                // Sift down
                _list[0] = lastElement;
                int k = 0;
                while (true)
                {
                    int left = 2 * k + 1;
                    int right = left + 1;
                    int smallest = k;
                    if (left < _list.Count && Cmp(_list[left], _list[smallest]) < 0)
                        smallest = left;
                    // The smaller of the two children is chosen, so the element moved up is never
                    // larger than its sibling.
                    if (right < _list.Count && Cmp(_list[right], _list[smallest]) < 0)
                        smallest = right;
                    if (smallest == k) break;
                    E tmp = _list[k];
                    _list[k] = _list[smallest];
                    _list[smallest] = tmp;
                    k = smallest;
                }
            }
            return result;
        }

        public E Remove()
        {
            if (_list.Count == 0) throw new NoSuchElementException();
            return Poll();
        }

        public override bool Remove(object o)
        {
            int index = _list.FindIndex(x => object.Equals(x, o));
            if (index < 0) return false;
            // Need to re-heapify after removing arbitrary element
            // Simple approach: remove and rebuild
            var temp = _list.Where((x, i) => i != index).ToList();
            _list.Clear();
            foreach (var item in temp)
                Offer(item);
            return true;
        }

        public override void Clear()
        {
            _list.Clear();
        }

        public override Iterator<E> Iterator()
        {
            // Returns a copy in heap layout order, which is not sorted beyond the smallest element
            // coming first.
            return new Adapters.EnumerableIterator<E>(_list.ToList());
        }
    }
}
