using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RallaLix.Java.Lang;

namespace RallaLix.Java.Util;

/// <summary>
/// Java's AbstractCollection: everything is built on Iterator and Size. Add throws unless a
/// subclass overrides it.
/// </summary>
public abstract class AbstractCollection<E> : Collection<E>
{
    public abstract Iterator<E> Iterator();

    public abstract int Size();

    public virtual bool IsEmpty() => Size() == 0;

    public virtual bool Contains(object o)
    {
        // object.Equals matches null to null, so Contains(null) finds a null element.
        for (var it = Iterator(); it.HasNext();)
            if (object.Equals(o, it.Next()))
                return true;
        return false;
    }

    /// <summary>
    /// Throwing here lets read-only subclasses supply only Iterator and Size. AddAll then throws
    /// too, unless c is empty.
    /// </summary>
    public virtual bool Add(E e) => throw new UnsupportedOperationException();

    /// <summary>Removes the first element equal to o, through the iterator.</summary>
    public virtual bool Remove(object o)
    {
        for (var it = Iterator(); it.HasNext();)
        {
            if (object.Equals(o, it.Next()))
            {
                // Removal goes through the iterator, so only the first match is removed and later
                // duplicates stay.
                it.Remove();
                return true;
            }
        }
        return false;
    }

    /// <summary>The source is copied first, so it may be this collection.</summary>
    public virtual bool AddAll(IEnumerable<E> c)
    {
        var changed = false;
        foreach (var e in c.ToList())
            changed |= Add(e);
        return changed;
    }

    public virtual bool ContainsAll(IEnumerable c)
    {
        foreach (var o in c)
            if (!Contains(o))
                return false;
        return true;
    }

    public virtual bool RemoveAll(IEnumerable c)
    {
        // Copying c into a set first gives constant-time lookups and lets c be this collection. A
        // null in c matches null elements.
        var other = new System.Collections.Generic.HashSet<object>(c.Cast<object>());
        return RemoveIf(e => other.Contains(e));
    }

    public virtual bool RetainAll(IEnumerable c)
    {
        var other = new System.Collections.Generic.HashSet<object>(c.Cast<object>());
        return RemoveIf(e => !other.Contains(e));
    }

    public virtual void Clear()
    {
        // Next must come before each Remove, because Remove drops the element Next last returned.
        for (var it = Iterator(); it.HasNext();)
        {
            it.Next();
            it.Remove();
        }
    }

    public virtual object[] ToArray() => this.Cast<object>().ToArray();

    public virtual T[] ToArray<T>(T[] a)
    {
        // Each element is cast through object, so an element that is not a T throws
        // InvalidCastException.
        var items = this.Select(e => (T)(object)e).ToArray();
        // When a is too small, a new array of exact length is returned and a is left untouched.
        if (a.Length < items.Length)
            return items;
        System.Array.Copy(items, a, items.Length);
        // Only the slot just after the last element is set to default, so a caller can find the
        // end. With a of length 5 and 3 items, a[3] becomes default and a[4] keeps its value.
        if (a.Length > items.Length)
            a[items.Length] = default;
        return a;
    }

    public virtual bool RemoveIf(System.Func<E, bool> filter)
    {
        var removed = false;
        for (var it = Iterator(); it.HasNext();)
        {
            if (filter(it.Next()))
            {
                it.Remove();
                removed = true;
            }
        }
        return removed;
    }

    public RallaLix.Java.Util.Stream.Stream<E> Stream() => new RallaLix.Java.Util.Stream.Stream<E>(this);

    public IEnumerator<E> GetEnumerator() => global::Adapters.IteratorAdapter.ToEnumerator(Iterator());

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// A collection that holds itself prints "(this Collection)" instead of recursing without end.
    /// </summary>
    public override string ToString() => "[" + string.Join(", ", this.Select(e => (object)e == this ? "(this Collection)" : JObject.ToString(e))) + "]";
}

/// <summary>Java's AbstractSet: equal to any Set with the same elements.</summary>
public abstract class AbstractSet<E> : AbstractCollection<E>, Set<E>
{
    public override bool Equals(object o)
    {
        if (o == this)
            return true;
        // Equal sizes plus containment suffice because a set holds no duplicates.
        return o is Set<E> s && s.Size() == Size() && ContainsAll(s);
    }

    /// <summary>The sum of the element hashes, so it does not depend on order.</summary>
    public override int GetHashCode() => JObject.WrappingSum(this, e => JObject.HashCode(e));
}
