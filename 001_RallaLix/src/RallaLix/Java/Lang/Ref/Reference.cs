using System;

namespace RallaLix.Java.Lang.Ref;

/// <summary>
/// JDK <c>java.lang.ref.Reference</c> analog. The referent can be cleared manually or by
/// GC. Java's reference-queue mechanics have no direct counterpart, so <see cref="Enqueue"/>
/// simply reports no work and <see cref="IsEnqueued"/> always reports false.
/// </summary>
public abstract class Reference<T> where T : class
{
    protected Reference()
    {
    }

    /// <summary>
    /// Returns null once the referent is cleared or collected; callers must check before use.
    /// </summary>
    public abstract T Get();

    public abstract void Clear();

    /// <summary>
    /// Always false, since no reference here is ever placed on a queue.
    /// </summary>
    public virtual bool Enqueue() => false;

    public virtual bool IsEnqueued() => false;
}
