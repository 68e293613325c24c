/*
 * Serializes Add, Remove and AddIfAbsent on the list's own monitor. Iterators run over an array
 * copy of the current contents, so a running iteration does not see later changes.
 */
namespace RallaLix.Java.Util.Concurrent;

public class CopyOnWriteArrayList<E> : ArrayList<E>
{
    public CopyOnWriteArrayList() { }

    public CopyOnWriteArrayList(Collection<E> c) : base(c) { }

    public override Iterator<E> Iterator() { lock (this) { return new ArrayList<E>(this.Storage.ToArray()).Iterator(); } }

    public override bool Add(E e) { lock (this) { return base.Add(e); } }

    public override bool Remove(object o) { lock (this) { return base.Remove(o); } }

    // java.util.concurrent.CopyOnWriteArrayList.AddIfAbsent
    public bool AddIfAbsent(E e) { lock (this) { if (Contains(e)) return false; return base.Add(e); } }
}
