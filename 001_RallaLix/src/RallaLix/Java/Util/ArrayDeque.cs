using System.Collections.Generic;

namespace RallaLix.Java.Util
{
    /// <summary>Java ArrayDeque — unbounded double-ended queue, implemented as LinkedList.</summary>
    public class ArrayDeque<E> : LinkedList<E>
    {
        public ArrayDeque() : base() { }
        /// <summary>
        /// numElements is ignored.
        /// </summary>
        public ArrayDeque(int numElements) : base() { }
        public ArrayDeque(IEnumerable<E> c) : base(c) { }
    }
}
