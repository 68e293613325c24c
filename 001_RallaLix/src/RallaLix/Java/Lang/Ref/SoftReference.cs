using System;

namespace RallaLix.Java.Lang.Ref;

/// <summary>
/// JDK <c>java.lang.ref.SoftReference</c> analog. Holds a strong reference plus a
/// <see cref="System.WeakReference{T}"/>; the strong reference is dropped by <see cref="Get"/>
/// once the GC reports a memory load at or above its high-load threshold, after which the
/// referent is only reachable through the weak reference.
/// </summary>
public class SoftReference<T> : Reference<T> where T : class
{
    private T? strongRef;
    private readonly System.WeakReference<T> weakRef;

    public SoftReference(T referent)
    {
        strongRef = referent;
        weakRef = new System.WeakReference<T>(referent, trackResurrection: false);
    }

    /// <summary>
    /// The queue is ignored because queue delivery is never performed.
    /// </summary>
    public SoftReference(T referent, ReferenceQueue<T> q) : this(referent)
    {
    }

    public override T? Get()
    {
        // The memory check runs only while the strong reference is held; after it is dropped,
        // reads go straight to the weak reference.
        if (strongRef is not null)
        {
            var info = GC.GetGCMemoryInfo();

            // A zero threshold means the GC reported no limit, so the strong reference is kept
            // rather than dropped on every call.
            if (info.HighMemoryLoadThresholdBytes > 0 &&
                info.MemoryLoadBytes >= info.HighMemoryLoadThresholdBytes)
            {
                // Return the referent on this call even though the strong hold is released, so the
                // caller still gets a live object.
                T? existing = strongRef;
                strongRef = null;

                return existing;
            }

            return strongRef;
        }

        // After the strong hold is gone, the result depends on whether a collection has already
        // reclaimed the object.
        return weakRef.TryGetTarget(out T? found) ? found : null;
    }

    public override void Clear()
    {
        strongRef = null;
        // Clears both holds so that neither path can return the referent again.
        weakRef.SetTarget(null!);
    }
}
