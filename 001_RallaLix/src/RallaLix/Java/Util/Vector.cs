/*
 * Adds Java Vector's element methods to ArrayList as thin wrappers over the inherited list
 * operations and Storage. The capacityIncrement argument is accepted but not used.
 */
using System.Collections.Generic;
using System.Linq;

namespace RallaLix.Java.Util
{
    /// <summary>Java Vector — ArrayList with Enumeration support.</summary>
    public class Vector<E> : ArrayList<E>
    {
        public Vector() : base() { }
        public Vector(int initialCapacity) : base(initialCapacity) { }
        public Vector(int initialCapacity, int capacityIncrement) : base(initialCapacity) { }
        public Vector(IEnumerable<E> c) : base(c) { }

        public E ElementAt(int index) => Get(index);
        public E FirstElement()
        {
            if (Storage.Count == 0) throw new NoSuchElementException();
            return Storage[0];
        }
        public E LastElement()
        {
            if (Storage.Count == 0) throw new NoSuchElementException();
            return Storage[Storage.Count - 1];
        }

        public void AddElement(E obj) => Add(obj);
        public void InsertElementAt(E obj, int index) => Add(index, obj);
        public void SetElementAt(E obj, int index) => this.Set(index, obj);
        public void RemoveElementAt(int index) => Remove(index);
        public bool RemoveElement(object obj) => Remove(obj);
        public void RemoveAllElements() => Clear();

        public void SetSize(int newSize)
        {
            // Shrinks from the end or pads with default(E) by editing Storage directly, so
            // ModCount does not change: going from size 5 to 3 drops the last two elements.
            while (Storage.Count > newSize)
                Storage.RemoveAt(Storage.Count - 1);
            while (Storage.Count < newSize)
                Storage.Add(default(E));
        }

        public void CopyInto(object[] anArray)
        {
            // The array must hold at least Size() elements, or indexing past its end throws
            // IndexOutOfRangeException; a longer array keeps its extra slots.
            for (int i = 0; i < Storage.Count; i++)
                anArray[i] = Storage[i];
        }

        /// <summary>Returns an enumeration of the elements of this vector.</summary>
        public Enumeration<E> Elements()
        {
            // The enumeration walks a copy, so later changes to the vector are not seen.
            var snapshot = Storage.ToList();
            return new Adapters.EnumerableIterator<E>(snapshot);
        }
    }
}
