using RallaLix.Java.Util;

namespace RallaLix.Java.Lang;

/// <summary>Java's Iterable, enumerable through its Iterator.</summary>
public interface Iterable<T> : IEnumerable<T>
{
    Iterator<T> Iterator();

    /// <summary>
    /// Each enumeration calls Iterator() afresh, so foreach and LINQ start from the beginning every
    /// time.
    /// </summary>
    IEnumerator<T> IEnumerable<T>.GetEnumerator() => global::Adapters.IteratorAdapter.ToEnumerator(Iterator());

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => global::Adapters.IteratorAdapter.ToEnumerator(Iterator());
}

public interface AutoCloseable : IDisposable
{
    /// <summary>Java's close() - the typed idiom for resource release in
    /// try-with-resources bodies, over Dispose().</summary>
    void Close();
    /// <summary>
    /// Lets `using` statements call Close.
    /// </summary>
    void IDisposable.Dispose() => Close();
}

/// <summary>Java's ThreadLocal - get/set with the per-thread initial value.</summary>
public class ThreadLocal<T>
{
    private readonly System.Threading.ThreadLocal<T> valueHolder;

    /// <summary>
    /// Bound to the virtual InitialValue, so a subclass override supplies each thread's first
    /// value. The value is created lazily on that thread's first Get.
    /// </summary>
    public ThreadLocal() => valueHolder = new System.Threading.ThreadLocal<T>(InitialValue);

    /// <summary>Per-thread initial value - default null.</summary>
    protected virtual T InitialValue() => default!;

    public T Get() => valueHolder.Value!;

    public void Set(T v) => valueHolder.Value = v;

    /// <summary>
    /// Resets by computing the initial value right away on the calling thread, rather than on the
    /// next Get.
    /// </summary>
    public void Remove() => valueHolder.Value = InitialValue();

    /// <summary>The functional form: each thread's first Get applies supplier
    /// (Java's ThreadLocal.withInitial).</summary>
    public static ThreadLocal<T> WithInitial(Func<T>? supplier) => new SupplierThreadLocal(supplier);

    private sealed class SupplierThreadLocal : ThreadLocal<T>
    {
        private readonly Func<T>? initialSupplier;
        /// <summary>
        /// The base constructor runs before this field is set. This works only because InitialValue
        /// is not called until the first Get.
        /// </summary>
        public SupplierThreadLocal(Func<T>? c) => initialSupplier = c;
        protected override T InitialValue() => initialSupplier is not null ? initialSupplier() : default!;
    }
}

public static class JArray
{
    // Replacement for Array.newInstance etc.
    public static T[] Array1<T>(int a) => new T[a];
    /// <summary>
    /// Jagged arrays: each row is allocated separately, as with Java's new T[a][b]. A negative size
    /// throws OverflowException.
    /// </summary>
    public static T[][] Array2<T>(int a, int b) { var r = new T[a][]; for (int i = 0; i < a; i++) r[i] = new T[b]; return r; }
    public static T[][][] Array3<T>(int a, int b, int c) { var r = new T[a][][]; for (int i = 0; i < a; i++) r[i] = Array2<T>(b, c); return r; }
    public static T[][][][] Array4<T>(int a, int b, int c, int d) { var r = new T[a][][][]; for (int i = 0; i < a; i++) r[i] = Array3<T>(b, c, d); return r; }
}

public static class ThreadLocal
{
    /// <summary>
    /// A non-generic holder, so callers can write ThreadLocal.WithInitial(...) and have T inferred.
    /// </summary>
    public static ThreadLocal<T> WithInitial<T>(Func<T> supplier) => ThreadLocal<T>.WithInitial(supplier);
}
