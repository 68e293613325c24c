/*
 * Java-style weak reference over the runtime's weak handle: Get yields the target until it is
 * collected or cleared, and null after that.
 */
using System;

namespace RallaLix.Java.Lang.Ref;

/// <summary>
/// JDK <c>java.lang.ref.WeakReference</c> analog. Maps directly onto .NET's
/// <see cref="System.WeakReference{T}"/>.
/// </summary>
public class WeakReference<T> : Reference<T> where T : class
{
    private readonly System.WeakReference<T> weakRef;

    public WeakReference(T referent)
    {
        weakRef = new System.WeakReference<T>(referent, trackResurrection: false);
    }

    /// <summary>
    /// The queue argument is accepted but not stored, so it has no effect.
    /// </summary>
    public WeakReference(T referent, ReferenceQueue<T> q) : this(referent)
    {
    }

    public override T? Get() =>
        weakRef.TryGetTarget(out T? target) ? target : null;

    public override void Clear() =>
        weakRef.SetTarget(null!);
}
