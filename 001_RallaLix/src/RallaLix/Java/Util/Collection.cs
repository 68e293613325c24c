using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RallaLix.Java.Lang;

namespace RallaLix.Java.Util;

/// <summary>Java's Iterator.</summary>
public interface Iterator<E>
{
    bool HasNext();

    E Next();

    /// <summary>
    /// Removes the element last returned by Next; an iterator that cannot remove throws.
    /// </summary>
    void Remove() => throw new UnsupportedOperationException("remove");
}

/// <summary>Java's ListIterator: an Iterator that also walks back and edits in place.</summary>
public interface ListIterator<E> : Iterator<E>
{
    bool HasPrevious();

    E Previous();

    int NextIndex();

    int PreviousIndex();

    void Set(E e);

    void Add(E e);
}

/// <summary>Java's Enumeration.</summary>
public interface Enumeration<E>
{
    bool HasMoreElements();

    E NextElement();
}

/// <summary>Marker for lists with fast indexed access.</summary>
public interface RandomAccess
{
}

/// <summary>Java's Collection.</summary>
public interface Collection<E> : Iterable<E>
{
    int Size();

    bool IsEmpty();

    bool Contains(object o);

    bool Add(E e);

    bool Remove(object o);

    bool AddAll(IEnumerable<E> c);

    bool ContainsAll(IEnumerable c);

    bool RemoveAll(IEnumerable c);

    bool RetainAll(IEnumerable c);

    void Clear();

    object[] ToArray();

    /// <summary>
    /// Java's toArray(T[]): the given array is filled when it is large enough (with a null after
    /// the last element when it is longer), otherwise a new array of the same type is returned.
    /// </summary>
    T[] ToArray<T>(T[] a);

    /// <summary>Removes every element the filter accepts, through the iterator.</summary>
    bool RemoveIf(System.Func<E, bool> filter);

    RallaLix.Java.Util.Stream.Stream<E> Stream();
}

/// <summary>Java's List.</summary>
public interface List<E> : Collection<E>
{
    E Get(int index);

    E Set(int index, E element);

    void Add(int index, E element);

    E Remove(int index);

    int IndexOf(object o);

    int LastIndexOf(object o);

    List<E> SubList(int fromIndex, int toIndex);

    ListIterator<E> ListIterator();

    ListIterator<E> ListIterator(int index);

    /// <summary>Inserts the elements at index, in their order; true if any was inserted.</summary>
    bool AddAll(int index, IEnumerable<E> c)
    {
        var items = c.ToList();
        foreach (var e in items)
            Add(index++, e);
        return items.Count > 0;
    }

    /// <summary>
    /// Sorts a copy (stable, a null comparator meaning natural order) and writes it back in place.
    /// </summary>
    void Sort(Comparator<E> c)
    {
        var a = this.ToArray<E>(new E[0]);
        Arrays.Sort(a, c);
        for (int i = 0; i < a.Length; i++)
            Set(i, a[i]);
    }
}

/// <summary>Java's Set: a Collection without duplicates.</summary>
public interface Set<E> : Collection<E>
{
}

/// <summary>Java's SortedSet.</summary>
public interface SortedSet<E> : Set<E>
{
    Comparator<E> Comparator();

    E First();

    E Last();

    SortedSet<E> HeadSet(E toElement);

    SortedSet<E> TailSet(E fromElement);

    SortedSet<E> SubSet(E fromElement, E toElement);
}

/// <summary>Java's NavigableSet.</summary>
public interface NavigableSet<E> : SortedSet<E>
{
    E Floor(E e);

    E Ceiling(E e);

    E Lower(E e);

    E Higher(E e);

    E PollFirst();

    E PollLast();

    Iterator<E> DescendingIterator();
}

/// <summary>Java's Queue.</summary>
public interface Queue<E> : Collection<E>
{
    bool Offer(E e);

    E Poll();

    E Peek();

    E Element();

    E Remove();
}

/// <summary>Java's Deque: a Queue open at both ends, also usable as a stack.</summary>
public interface Deque<E> : Queue<E>
{
    void AddFirst(E e);

    void AddLast(E e);

    bool OfferFirst(E e);

    bool OfferLast(E e);

    E RemoveFirst();

    E RemoveLast();

    E PollFirst();

    E PollLast();

    E GetFirst();

    E GetLast();

    E PeekFirst();

    E PeekLast();

    void Push(E e);

    E Pop();

    Iterator<E> DescendingIterator();

    bool RemoveFirstOccurrence(object o);
}
