namespace RallaLix.Java.Lang.Ref;

/// <summary>
/// JDK <c>java.lang.ref.ReferenceQueue</c> analog. .NET has no notification primitive for
/// reclaimed referents, so <see cref="Poll"/>/<see cref="Remove()"/> always report nothing.
/// </summary>
public class ReferenceQueue<T> where T : class
{
    /// <summary>
    /// Always null: nothing is ever enqueued, so callers polling in a loop see an empty queue.
    /// </summary>
    public Reference<T>? Poll() => null;

    public Reference<T>? Remove() => null;

    /// <summary>
    /// Returns at once with null rather than waiting for the timeout.
    /// </summary>
    public Reference<T>? Remove(long timeout) => null;
}
