/*
 * Provides Java-style streams built on LINQ. Stream<T> wraps an IEnumerable, and each intermediate
 * operation returns a new Stream over a deferred LINQ query. Nothing runs until a terminal
 * operation enumerates it, and each terminal call enumerates the source again. IntStream instead
 * holds an int array and builds a new array at every step.
 */
using System.Collections.Generic;
using System.Linq;
using Adapters;
using RallaLix.Java.Lang;

namespace RallaLix.Java.Util.Stream;

// ---------------------------------------------------------------------------
// Port Stream<T>
// ---------------------------------------------------------------------------

public sealed class Stream<T>
{
    private readonly IEnumerable<T> inner;

    public Stream(IEnumerable<T> items) { inner = items; }

    public Stream<T> Filter(System.Func<T, bool> predicate) { return new Stream<T>(inner.Where(predicate)); }

    public Stream<R> Map<R>(System.Func<T, R> mapper) { return new Stream<R>(inner.Select(mapper)); }

    /// <summary>
    /// OrderBy is stable, so equal elements keep their order; a null comparator sorts by natural
    /// order through ComparatorAdapter.
    /// </summary>
    public Stream<T> Sorted(Comparator<T> c) { return new Stream<T>(inner.OrderBy(x => x, new ComparatorAdapter<T>(c))); }

    /// <summary>
    /// Duplicates are found with the default equality, that is Equals and GetHashCode.
    /// </summary>
    public Stream<T> Distinct() { return new Stream<T>(inner.Distinct()); }

    public long Count() { return inner.LongCount(); }

    public bool AnyMatch(System.Func<T, bool> predicate) { return inner.Any(predicate); }

    public bool AllMatch(System.Func<T, bool> predicate) { return inner.All(predicate); }

    public bool NoneMatch(System.Func<T, bool> predicate) { return !inner.Any(predicate); }

    public void ForEach(System.Action<T> action) { foreach (T item in inner) action(item); }

    public Optional<T> FindFirst()
    {
        // Any and then First enumerate the source twice. A null first element makes Of throw
        // NullReferenceException.
        if (!inner.Any()) return Optional<T>.Empty();
        return Optional<T>.Of(inner.First());
    }

    public T[] ToArray() { return inner.ToArray(); }

    /// <summary>
    /// Copies the elements into a new ArrayList.
    /// </summary>
    public List<T> ToList() { return new ArrayList<T>(inner); }

    public Iterator<T> Iterator() { return new ArrayList<T>(inner).Iterator(); }

    /// <summary>
    /// The mapped values are collected into an array at once.
    /// </summary>
    public IntStream MapToInt(System.Func<T, int> mapper) { return IntStream.Of(inner.Select(mapper).ToArray()); }
}

// ---------------------------------------------------------------------------
// Port IntStream
// ---------------------------------------------------------------------------

public sealed class IntStream
{
    private readonly int[] items;

    private IntStream(int[] items) { this.items = items; }

    public static IntStream Of(params int[] values) { return new IntStream(values); }

    public static IntStream Range(int startInclusive, int endExclusive)
    {
        // A negative span is clamped to zero, so Range(5, 2) is empty and Range(2, 5) yields 2, 3
        // and 4.
        return new IntStream(Enumerable.Range(startInclusive, System.Math.Max(0, endExclusive - startInclusive)).ToArray());
    }

    public IntStream Filter(System.Func<int, bool> predicate) { return new IntStream(items.Where(predicate).ToArray()); }

    public IntStream Map(System.Func<int, int> mapper) { return new IntStream(items.Select(mapper).ToArray()); }

    public bool AnyMatch(System.Func<int, bool> predicate) { return items.Any(predicate); }

    public bool AllMatch(System.Func<int, bool> predicate) { return items.All(predicate); }

    public long Count() { return items.Length; }

    public int Sum() { return JObject.WrappingSum(items, x => x); }

    /// <summary>
    /// Returns a copy, so changes by the caller do not reach the stream's array.
    /// </summary>
    public int[] ToArray() { return (int[]) items.Clone(); }

    public void ForEach(System.Action<int> action) { foreach (int item in items) action(item); }
}
