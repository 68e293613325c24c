/*
 * Adapts a .NET List<E> to a Java-style list API, and every read and write goes through the
 * Storage field, which the Vector, Stack and LinkedList subclasses also use directly. Adding,
 * inserting, removing, clearing, range removal and sorting increment ModCount, but replacing
 * elements through Set and ReplaceAll does not. ListItr records ModCount when it is created and
 * checks it on each Next and Previous, so a structural change made elsewhere between steps throws
 * ConcurrentModificationException. The iterator's own Add and Remove update that record. SubList
 * returns a RangeView that shifts its indexes by an offset into the same Storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RallaLix.Java.Util
{
    /// <summary>Java ArrayList — backed by List&lt;E&gt;.</summary>
    public class ArrayList<E> : AbstractCollection<E>, List<E>, RandomAccess, ICloneable
    {
        /// <summary>
        /// The single backing list; Clone replaces it so a copy never shares it with the original.
        /// </summary>
        private protected System.Collections.Generic.List<E> Storage;

        /// <summary>Incremented on structural modifications; used for concurrent modification detection.</summary>
        internal int ModCount;

        public ArrayList()
        {
            Storage = new System.Collections.Generic.List<E>();
        }

        public ArrayList(int initialCapacity)
        {
            // Rejects a negative capacity with the Java-style exception; zero is allowed and gives
            // an empty list.
            if (initialCapacity < 0)
                throw new RallaLix.Java.Lang.IllegalArgumentException("Illegal Capacity: " + initialCapacity);
            Storage = new System.Collections.Generic.List<E>(initialCapacity);
        }

        public ArrayList(IEnumerable<E> c)
        {
            Storage = new System.Collections.Generic.List<E>(c);
        }

        public override int Size()
        {
            return Storage.Count;
        }

        public override bool IsEmpty()
        {
            return Storage.Count == 0;
        }

        private void RangeCheck(int index)
        {
            // Valid indexes run from 0 to Count-1, so an empty list rejects every index.
            if (index < 0 || index >= Storage.Count)
                throw new IndexOutOfRangeException("Index: " + index + ", Size: " + Storage.Count);
        }

        public virtual E Get(int index)
        {
            RangeCheck(index);
            return Storage[index];
        }

        public virtual E Set(int index, E element)
        {
            RangeCheck(index);
            E old = Storage[index];
            Storage[index] = element;
            return old;
        }

        public override bool Add(E e)
        {
            // ModCount rises before the append so any open iterator sees the change on its next
            // step.
            ModCount++;
            Storage.Add(e);
            return true;
        }

        public virtual void Add(int index, E element)
        {
            // Insertion allows index == Count, which appends: with 3 elements, Add(3, x) puts x
            // last.
            if (index < 0 || index > Storage.Count)
                throw new IndexOutOfRangeException("Index: " + index + ", Size: " + Storage.Count);
            ModCount++;
            Storage.Insert(index, element);
        }

        public virtual E Remove(int index)
        {
            RangeCheck(index);
            ModCount++;
            E old = Storage[index];
            Storage.RemoveAt(index);
            return old;
        }

        public override bool Remove(object o)
        {
            // Removal uses the first matching index, so only the earliest equal element goes.
            int index = IndexOf(o);
            if (index < 0) return false;
            // Calls the int overload, which also raises ModCount.
            Remove(index);
            return true;
        }

        public override bool Contains(object o)
        {
            return IndexOf(o) >= 0;
        }

        public virtual int IndexOf(object o)
        {
            for (int i = 0; i < Storage.Count; i++)
            {
                // The static object.Equals treats two nulls as equal, so a null argument finds the
                // first null element.
                if (object.Equals(o, Storage[i]))
                    return i;
            }
            return -1;
        }

        public virtual int LastIndexOf(object o)
        {
            for (int i = Storage.Count - 1; i >= 0; i--)
            {
                if (object.Equals(o, Storage[i]))
                    return i;
            }
            return -1;
        }

        public override bool AddAll(IEnumerable<E> c)
        {
            // The source is read once into a list before Storage changes, and its count decides
            // the return value: an empty source returns false, though ModCount still rises.
            var list = c.ToList();
            ModCount++;
            Storage.AddRange(list);
            return list.Count > 0;
        }

        public virtual bool AddAll(int index, IEnumerable<E> c)
        {
            var list = c.ToList();
            ModCount++;
            // The index is not checked here; InsertRange itself rejects one outside 0..Count with
            // ArgumentOutOfRangeException.
            Storage.InsertRange(index, list);
            return list.Count > 0;
        }

        public override void Clear()
        {
            ModCount++;
            Storage.Clear();
        }

        public virtual void EnsureCapacity(int minCapacity)
        {
            // Capacity only ever grows; a smaller minCapacity leaves it unchanged.
            if (Storage.Capacity < minCapacity)
                Storage.Capacity = minCapacity;
        }

        public virtual void TrimToSize()
        {
            // No-op — C# List manages its own capacity
        }

        public virtual void RemoveRange(int fromIndex, int toIndex)
        {
            ModCount++;
            // fromIndex is inclusive and toIndex exclusive: RemoveRange(2, 5) removes the elements
            // at 2, 3 and 4.
            Storage.RemoveRange(fromIndex, toIndex - fromIndex);
        }

        public override object[] ToArray()
        {
            // Each element is cast to object, giving a new array independent of Storage.
            return Storage.Cast<object>().ToArray();
        }

        public virtual void Sort(Comparator<E> c)
        {
            // Sorting works on a copy that then replaces the contents, and the ModCount bump makes
            // open iterators fail on their next step.
            var array = Storage.ToArray();
            Arrays.Sort(array, c);
            Storage.Clear();
            Storage.AddRange(array);
            ModCount++;
        }

        public virtual void ReplaceAll(System.Func<E, E> op)
        {
            // Replaces elements in place without touching ModCount, so open iterators keep
            // running.
            for (int i = 0; i < Storage.Count; i++)
                Storage[i] = op(Storage[i]);
        }

        public virtual List<E> SubList(int fromIndex, int toIndex)
        {
            // Bounds are half-open: fromIndex == toIndex is allowed and gives an empty view.
            if (fromIndex < 0 || toIndex > Storage.Count || fromIndex > toIndex)
                throw new IndexOutOfRangeException("fromIndex: " + fromIndex + ", toIndex: " + toIndex + ", Size: " + Storage.Count);
            return new RangeView(this, fromIndex, toIndex);
        }

        /// <summary>SubList view backed by the parent ArrayList.</summary>
        private sealed class RangeView : AbstractCollection<E>, List<E>
        {
            private readonly ArrayList<E> _parent;
            private readonly int _offset;
            /// <summary>
            /// The view keeps its own size, which changes only through its own Add, Remove and
            /// Clear; changes made directly on the parent do not update it.
            /// </summary>
            private int _size;

            public RangeView(ArrayList<E> parent, int fromIndex, int toIndex)
            {
                _parent = parent;
                _offset = fromIndex;
                _size = toIndex - fromIndex;
            }

            public override int Size() { return _size; }

            public E Get(int index)
            {
                if (index < 0 || index >= _size) throw new IndexOutOfRangeException();
                // Reads Storage directly, shifting the view index by _offset: a view from 2 to 5
                // maps Get(0) to parent index 2.
                return _parent.Storage[_offset + index];
            }

            public E Set(int index, E element)
            {
                if (index < 0 || index >= _size) throw new IndexOutOfRangeException();
                return _parent.Set(_offset + index, element);
            }

            public override bool Add(E e)
            {
                // Appending to the view inserts at the parent position just past the view's last
                // element, which shifts later parent elements right.
                _parent.Add(_offset + _size, e);
                _size++;
                return true;
            }

            public void Add(int index, E element)
            {
                _parent.Add(_offset + index, element);
                _size++;
            }

            public E Remove(int index)
            {
                E old = _parent.Remove(_offset + index);
                _size--;
                return old;
            }

            public override void Clear()
            {
                // RemoveRange takes an end index, so _offset + _size removes exactly _size
                // elements starting at _offset.
                _parent.RemoveRange(_offset, _offset + _size);
                _size = 0;
            }

            public int IndexOf(object o)
            {
                for (int i = 0; i < _size; i++)
                    if (object.Equals(o, Get(i))) return i;
                return -1;
            }

            public int LastIndexOf(object o)
            {
                for (int i = _size - 1; i >= 0; i--)
                    if (object.Equals(o, Get(i))) return i;
                return -1;
            }

            public List<E> SubList(int fromIndex, int toIndex)
            {
                // The nested view is built over the parent, and its bounds are checked against the
                // parent's size rather than this view's.
                return _parent.SubList(_offset + fromIndex, _offset + toIndex);
            }

            public override Iterator<E> Iterator()
            {
                // Iteration runs over a copy of the view's elements taken now, so later changes
                // are not seen.
                var snapshot = Enumerable.Range(0, _size).Select(Get).ToList();
                return new Adapters.EnumerableIterator<E>(snapshot);
            }

            public ListIterator<E> ListIterator()
            {
                // The iterator works on a new ArrayList copied from the view, so Set, Add and
                // Remove through it change only that copy.
                return new ArrayList<E>(this).ListIterator();
            }

            public ListIterator<E> ListIterator(int index)
            {
                return new ArrayList<E>(this).ListIterator(index);
            }
        }

        public override Iterator<E> Iterator()
        {
            return new ListItr(this, 0);
        }

        public virtual ListIterator<E> ListIterator()
        {
            return new ListItr(this, 0);
        }

        public virtual ListIterator<E> ListIterator(int index)
        {
            return new ListItr(this, index);
        }

        /// <summary>
        /// Java-faithful ListIterator with ModCount snapshot.
        /// Detects concurrent modifications and throws ConcurrentModificationException.
        /// </summary>
        private sealed class ListItr : ListIterator<E>
        {
            private readonly ArrayList<E> _list;
            private int _cursor;
            /// <summary>
            /// Index of the element last returned by Next or Previous. It is -1 once Remove or Add
            /// has used it, and Remove and Set refuse to run while it is -1.
            /// </summary>
            private int _lastRet = -1;
            private int _expectedModCount;

            public ListItr(ArrayList<E> list, int index)
            {
                _list = list;
                _cursor = index;
                // This record is compared with the list's ModCount before each Next and Previous.
                _expectedModCount = list.ModCount;
            }

            private void CheckForComodification()
            {
                if (_list.ModCount != _expectedModCount)
                    throw new ConcurrentModificationException();
            }

            /// <summary>
            /// HasNext does no modification check; only Next and Previous do.
            /// </summary>
            public bool HasNext() { return _cursor < _list.Storage.Count; }

            public E Next()
            {
                CheckForComodification();
                if (_cursor >= _list.Storage.Count)
                    throw new NoSuchElementException();
                _lastRet = _cursor;
                return _list.Storage[_cursor++];
            }

            public bool HasPrevious() { return _cursor > 0; }

            public E Previous()
            {
                CheckForComodification();
                if (_cursor <= 0)
                    throw new NoSuchElementException();
                // Previous moves the cursor back first, so the returned element and _lastRet are
                // both at the new cursor.
                _lastRet = --_cursor;
                return _list.Storage[_cursor];
            }

            public int NextIndex() { return _cursor; }
            public int PreviousIndex() { return _cursor - 1; }

            public void Remove()
            {
                if (_lastRet < 0)
                    throw new RallaLix.Java.Lang.IllegalStateException();
                CheckForComodification();
                _list.Remove(_lastRet);
                // Setting the cursor to the removed index works after either direction. After Next
                // returned index 2, the cursor is 3; it drops to 2, so the next Next returns the
                // element that moved into 2. After Previous, the cursor already equals _lastRet.
                _cursor = _lastRet;
                _lastRet = -1;
                // The iterator's own removal raised ModCount, so the record is updated to keep the
                // next step from failing.
                _expectedModCount = _list.ModCount;
            }

            public void Set(E e)
            {
                if (_lastRet < 0)
                    throw new RallaLix.Java.Lang.IllegalStateException();
                // Writes Storage directly, so ModCount is unchanged.
                _list.Storage[_lastRet] = e;
            }

            public void Add(E e)
            {
                // Inserts at the cursor and steps past it, so a following Next returns the element
                // that was at the cursor before. Remove and Set are then refused until Next or
                // Previous is called again.
                _list.Add(_cursor++, e);
                _lastRet = -1;
                _expectedModCount = _list.ModCount;
            }
        }

        public virtual object Clone()
        {
            // MemberwiseClone copies fields shallowly, so Storage is replaced with a new list
            // holding the same element references, and the copy's ModCount starts over.
            var c = (ArrayList<E>)MemberwiseClone();
            c.Storage = new System.Collections.Generic.List<E>(Storage);
            c.ModCount = 0;
            return c;
        }

        public override bool Equals(object o)
        {
            if (o == this) return true;
            // Any List<E> can be equal, not only an ArrayList; elements are compared in order with
            // object.Equals through the other list's Get.
            var list = o as List<E>;
            if (list == null || list.Size() != Size()) return false;
            for (int i = 0; i < Storage.Count; i++)
            {
                if (!object.Equals(Storage[i], list.Get(i)))
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            int hashCode = 1;
            foreach (var e in Storage)
                hashCode = 31 * hashCode + RallaLix.Java.Lang.JObject.HashCode(e);
            return hashCode;
        }
    }
}
