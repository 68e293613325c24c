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
