/*
 * Adds the Java Deque and Queue operations to ArrayList, with index 0 of the inherited Storage as
 * the head and the last index as the tail. Operations at the head insert or remove at index 0, so
 * they shift every other element. The Poll and Peek variants return default(E) on an empty list,
 * while the Remove, Get and Element variants throw NoSuchElementException.
 */
using System.Collections.Generic;
using System.Linq;

namespace RallaLix.Java.Util
{
    /// <summary>
    /// Java LinkedList — list with Deque and Queue interfaces.
    /// Extends ArrayList, so .Add()/.Remove()/.Get() are shared with it.
    /// </summary>
    public class LinkedList<E> : ArrayList<E>, Deque<E>, Queue<E>
    {
        public LinkedList() : base() { }
        public LinkedList(IEnumerable<E> c) : base(c) { }

        public void AddFirst(E e) => Add(0, e);
        public void AddLast(E e) => Add(e);
        public bool OfferFirst(E e) { AddFirst(e); return true; }
        public bool OfferLast(E e) { AddLast(e); return true; }

        public bool Offer(E e) => OfferLast(e);

        public E RemoveFirst()
        {
            if (Storage.Count == 0) throw new NoSuchElementException();
            // Remove(0) goes through ArrayList, so ModCount rises and open iterators fail on their
            // next step.
            return Remove(0);
        }

        public E RemoveLast()
        {
            if (Storage.Count == 0) throw new NoSuchElementException();
            return Remove(Storage.Count - 1);
        }

        public E PollFirst()
        {
            // For value types, an empty deque and a stored default value give the same result.
            if (Storage.Count == 0) return default(E);
            return Remove(0);
        }

        public E PollLast()
        {
            if (Storage.Count == 0) return default(E);
            return Remove(Storage.Count - 1);
        }

        public E Poll() => PollFirst();

        public E GetFirst()
        {
            if (Storage.Count == 0) throw new NoSuchElementException();
            return Storage[0];
        }

        public E GetLast()
        {
            if (Storage.Count == 0) throw new NoSuchElementException();
            return Storage[Storage.Count - 1];
        }

        public E PeekFirst()
        {
            return Storage.Count == 0 ? default(E) : Storage[0];
        }

        public E PeekLast()
        {
            return Storage.Count == 0 ? default(E) : Storage[Storage.Count - 1];
        }

        public E Peek() => PeekFirst();
        public E Element() => GetFirst();
        public E Remove() => RemoveFirst();
        /// <summary>
        /// Push and Pop both work at the head, so the most recently pushed element comes off first.
        /// </summary>
        public void Push(E e) => AddFirst(e);
        public E Pop() => RemoveFirst();

        public Iterator<E> DescendingIterator()
        {
            // Works on a reversed copy, so the iterator does not see later changes.
            var reversed = Storage.ToList();
            reversed.Reverse();
            return new Adapters.EnumerableIterator<E>(reversed);
        }

        public bool RemoveFirstOccurrence(object o) => Remove(o);
    }
}
