using RallaLix.Java.Lang;

namespace RallaLix.Java.Util.Concurrent;

/// <summary>Mirrors java.util.concurrent.TimeUnit.</summary>
public enum TimeUnit
{
    /// <summary>
    /// The members run from finest to coarsest, so their default values, 0 to 6, grow with unit
    /// size.
    /// </summary>
    NANOSECONDS,
    MICROSECONDS,
    MILLISECONDS,
    SECONDS,
    MINUTES,
    HOURS,
    DAYS
}

/// <summary>Mirrors java.util.concurrent.Callable: a task that returns a result.</summary>
public interface Callable<V>
{
    V Call();
}

/// <summary>Mirrors java.util.concurrent.Future: the pending result of a task.</summary>
public interface Future<V>
{
    V Get();

    V Get(long timeout, TimeUnit unit);

    bool IsDone();

    bool Cancel(bool mayInterruptIfRunning);

    bool IsCancelled();
}

/// <summary>Mirrors java.util.concurrent.Executor.</summary>
public interface Executor
{
    void Execute(Runnable command);
}

/// <summary>Mirrors java.util.concurrent.ExecutorService.</summary>
public interface ExecutorService : Executor
{
    Future<object> Submit(Runnable task);

    Future<T> Submit<T>(Callable<T> task);

    List<Future<T>> InvokeAll<T>(Collection<Callable<T>> tasks);

    /// <summary>
    /// The timeout is counted in the given unit.
    /// </summary>
    List<Future<T>> InvokeAll<T>(Collection<Callable<T>> tasks, long timeout, TimeUnit unit);

    void Shutdown();

    List<Runnable> ShutdownNow();

    bool IsShutdown();

    /// <summary>
    /// The timeout is counted in the given unit.
    /// </summary>
    bool AwaitTermination(long timeout, TimeUnit unit);
}

/// <summary>Mirrors java.util.concurrent.ConcurrentMap.</summary>
public interface ConcurrentMap<K, V> : Map<K, V>
{
}
