/*
 * Implements a LIFO stack on Vector with the top at the end of Storage, so push and pop work at
 * the tail.
 */
using System.Collections.Generic;

namespace RallaLix.Java.Util
{
    /// <summary>Java Stack — extends Vector with LIFO operations.</summary>
    public class Stack<E> : Vector<E>
    {
        public E Push(E item)
        {
            Add(item);
            return item;
        }

        public E Pop()
        {
            E obj = Peek();
            Remove(Storage.Count - 1);
            return obj;
        }

        public E Peek()
        {
            if (Storage.Count == 0) throw new EmptyStackException();
            return Storage[Storage.Count - 1];
        }

        public bool Empty() => Storage.Count == 0;

        /// <summary>
        /// Returns the 1-based distance from the top: for [a, b, c], c gives 1 and a gives 3.
        /// </summary>
        public int Search(object o)
        {
            int i = LastIndexOf(o);
            if (i < 0) return -1;
            return Storage.Count - i;
        }
    }
}
