using RallaLix.Java.Util;

namespace Adapters;

internal static class IteratorAdapter
{
    /// <summary>
    /// A lazy iterator that checks HasNext before each Next. It consumes source and does not
    /// support Reset.
    /// </summary>
    internal static IEnumerator<T> ToEnumerator<T>(Iterator<T> source)
    {
        while (source.HasNext())
            yield return source.Next();
    }
}

/// <summary>
/// An Iterator, and an Enumeration, over a sequence read through its enumerator. Callers pass a
/// snapshot where the source may change while they iterate. Remove is not supported.
/// </summary>
internal sealed class EnumerableIterator<T> : Iterator<T>, Enumeration<T>
{
    private readonly IEnumerator<T> source;
    private bool hasNext;

    internal EnumerableIterator(IEnumerable<T> source)
    {
        this.source = source.GetEnumerator();
        hasNext = this.source.MoveNext();
    }

    public bool HasNext() => hasNext;

    public T Next()
    {
        if (!hasNext) throw new NoSuchElementException();
        T value = source.Current;
        hasNext = source.MoveNext();
        return value;
    }

    public bool HasMoreElements() => HasNext();

    public T NextElement() => Next();
}
