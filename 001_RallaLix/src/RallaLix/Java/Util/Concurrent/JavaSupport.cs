/*
 * Provides thread-coordination, atomic-value and compression types with Java-style method names,
 * built on .NET threading primitives and System.IO.Compression. CyclicBarrier makes a fixed number
 * of threads meet under one lock, using a generation counter to tell each round apart. Executors
 * hands out BoundedExecutor instances, which run work on Tasks gated by an optional semaphore and
 * return TaskFuture objects that wait on those Tasks. The Atomic classes wrap Interlocked and
 * Volatile calls. Deflater and Inflater buffer all input and compress or decompress it in one
 * pass, while the stream classes wrap .NET compression streams and a ZipArchive directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ja;

namespace RallaLix.Java.Util.Concurrent
{
    /// <summary>
    /// Every call to DoWait runs under syncRoot. Waiting threads sleep with Monitor.Wait and are
    /// woken by PulseAll when a round completes, the barrier breaks, or Reset runs.
    /// </summary>
    public class CyclicBarrier
    {
        private readonly object syncRoot = new object();
        private readonly int parties;
        private readonly RallaLix.Java.Lang.Runnable? barrierAction;
        private int waiting;
        /// <summary>
        /// Goes up by one each time a round trips or Reset runs. A waiter compares it with the
        /// value it saw on arrival to learn that its round has ended.
        /// </summary>
        private long generation;
        /// <summary>
        /// Holds the generation that Reset ended while threads were still waiting. Those waiters
        /// throw BrokenBarrierException instead of returning normally. It starts at -1 so that it
        /// matches no real generation.
        /// </summary>
        private long resetGeneration = -1L;
        /// <summary>
        /// Set by a failed barrier action or by a timed-out waiter. Every later DoWait call throws
        /// until Reset clears it.
        /// </summary>
        private bool broken;
        public CyclicBarrier(int parties) : this(parties, (RallaLix.Java.Lang.Runnable?)null)
        {
        }
        public CyclicBarrier(int parties, RallaLix.Java.Lang.Runnable? barrierAction)
        {
            // Zero or negative party counts are rejected, so DoWait always has at least one
            // arrival to trip on.
            if (parties <= 0)
            {
                throw new RallaLix.Java.Lang.IllegalArgumentException(ja.Messages.Bl());
            }

            this.parties = parties;
            this.barrierAction = barrierAction;
        }
        public int GetParties()
        {
            return parties;
        }
        public bool IsBroken()
        {
            lock (syncRoot)
            {
                return broken;
            }
        }
        public int Await()
        {
            return DoWait(-1L);
        }
        public int Await(long timeout, TimeUnit unit)
        {
            // The timeout becomes milliseconds here. DoWait treats any negative value as waiting
            // forever, which is what the untimed Await passes.
            return DoWait(TimeUnits.ToMillis(unit, timeout));
        }
        private int DoWait(long timeoutMillis)
        {
            int arrivalIndex;
            lock (syncRoot)
            {
                if (broken)
                {
                    throw new BrokenBarrierException();
                }
                // Gives the number of parties still expected after this one. With 3 parties, the
                // first arrival gets 2, the second gets 1, and the last returns 0 from the trip
                // branch.
                arrivalIndex = parties - 1 - waiting;
                long startGeneration = generation;
                int arrived = ++waiting;
                // The last arrival runs the barrier action on its own thread while still holding
                // the lock, and only then starts the next generation.
                if (arrived == parties)
                {
                    try
                    {
                        barrierAction?.Run();
                    }
                    catch
                    {
                        // If the action throws, the generation does not advance and the barrier
                        // breaks. Woken waiters therefore still see their start generation and
                        // throw BrokenBarrierException, while this thread rethrows the action's
                        // own exception.
                        broken = true;
                        Monitor.PulseAll(syncRoot);
                        throw;
                    }
                    waiting = 0;
                    generation++;
                    Monitor.PulseAll(syncRoot);
                    return 0;
                }
                // With no timeout, the deadline is long.MaxValue and is never checked. With a
                // timeout of 0, remaining is at most 0 on the first pass, so the barrier breaks at
                // once.
                long deadline = timeoutMillis < 0 ? long.MaxValue : Environment.TickCount64 + timeoutMillis;
                while (startGeneration == generation && !broken)
                {
                    long remaining = deadline - Environment.TickCount64;
                    if (timeoutMillis >= 0 && remaining <= 0)
                    {
                        broken = true;
                        Monitor.PulseAll(syncRoot);
                        throw new TimeoutException();
                    }
                    // The wait is capped at int.MaxValue milliseconds because Monitor.Wait takes
                    // an int. The loop re-checks after every wakeup, because PulseAll and spurious
                    // wakeups do not prove the round ended.
                    Monitor.Wait(syncRoot, timeoutMillis < 0 ? -1 : (int)System.Math.Min(int.MaxValue, remaining));
                }
                // The loop exits either because the barrier broke (generation unchanged) or
                // because the generation moved. The move counts as success only if it was a trip
                // and not a Reset that found this waiter still waiting.
                if (startGeneration == generation || startGeneration == resetGeneration)
                {
                    throw new BrokenBarrierException();
                }
            }

            return arrivalIndex;
        }
        public void Reset()
        {
            lock (syncRoot)
            {
                // Reset only marks the current generation for breaking when threads are actually
                // waiting in it. An idle Reset then leaves no stale mark behind.
                if (waiting > 0)
                {
                    resetGeneration = generation;
                }
                waiting = 0;
                generation++;
                broken = false;
                Monitor.PulseAll(syncRoot);
            }
        }
    }
    public static class Executors
    {
        /// <summary>
        /// nThreads caps how many submitted actions run at once. Extra submissions still get a Task
        /// straight away but wait on the semaphore.
        /// </summary>
        public static ExecutorService NewFixedThreadPool(int nThreads)
        {
            return new b.BoundedExecutor(nThreads);
        }
        public static ExecutorService NewCachedThreadPool()
        {
            // int.MaxValue is the value the BoundedExecutor constructor treats as "no semaphore",
            // so there is no limit on concurrency.
            return new b.BoundedExecutor(int.MaxValue);
        }
        public static ExecutorService NewSingleThreadExecutor()
        {
            return new b.BoundedExecutor(1);
        }
    }
}
namespace b
{
    internal sealed partial class BoundedExecutor : RallaLix.Java.Util.Concurrent.ExecutorService, RallaLix.Java.Util.Concurrent.Executor
    {
        private readonly SemaphoreSlim? semaphore;
        /// <summary>
        /// Volatile so that Schedule on any thread sees a Shutdown call without taking a lock.
        /// </summary>
        private volatile bool isShutdown;
        /// <summary>
        /// Cancelled only by ShutdownNow. It aborts semaphore waits and stops actions that have not
        /// started yet.
        /// </summary>
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        /// <summary>
        /// Tracks wrapper Tasks for AwaitTermination. Schedule removes completed ones, so the list
        /// only grows with work that is still outstanding.
        /// </summary>
        private readonly List<Task> runningTasks = new List<Task>();
        private Task Schedule(Action action)
        {
            // Submissions are refused once either shutdown method has run. Work accepted earlier
            // keeps going.
            if (isShutdown)
            {
                throw new RallaLix.Java.Util.Concurrent.RejectedExecutionException(ja.Messages.iZ());
            }
            Task d = Task.Run(async () =>
            {
                if (semaphore != null)
                {
                    // If ShutdownNow cancels this wait, WaitAsync throws before the try. The
                    // finally then does not release a permit that was never taken, and the wrapper
                    // task ends canceled.
                    await semaphore.WaitAsync(cancellation.Token).ConfigureAwait(false);
                }
                try
                {
                    if (!cancellation.IsCancellationRequested)
                    {
                        // The action runs on its own long-running Task so a blocking action does
                        // not hold a pool thread. Awaiting it carries the action's exception into
                        // the wrapper task, where TaskFuture.Get sees it.
                        await Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(false);
                    }
                }
                finally
                {
                    semaphore?.Release();
                }
            });
            lock (runningTasks)
            {
                runningTasks.RemoveAll(t => t.IsCompleted);
                runningTasks.Add(d);
            }

            return d;
        }
        public BoundedExecutor(int c)
        {
            semaphore = c == int.MaxValue ? null : new SemaphoreSlim(c);
        }
        public void Execute(RallaLix.Java.Lang.Runnable command)
        {
            Schedule(command.Run);
        }
        public RallaLix.Java.Util.Concurrent.Future<object?> Submit(RallaLix.Java.Lang.Runnable task)
        {
            // A Runnable has no result, so the future's factory always returns null.
            return new Adapters.TaskFuture<object?>(Schedule(task.Run), () => null);
        }
        /// <summary>
        /// The result is read by the future after the task has finished.
        /// </summary>
        public RallaLix.Java.Util.Concurrent.Future<T> Submit<T>(RallaLix.Java.Util.Concurrent.Callable<T> task)
        {
            T result = default!;
            // The lambda writes to the captured local result, and the factory reads that same
            // variable, so both share one slot.
            return new Adapters.TaskFuture<T>(Schedule(() => result = task.Call()), () => result);
        }
        public RallaLix.Java.Util.List<RallaLix.Java.Util.Concurrent.Future<T>> InvokeAll<T>(RallaLix.Java.Util.Collection<RallaLix.Java.Util.Concurrent.Callable<T>> tasks)
        {
            RallaLix.Java.Util.List<RallaLix.Java.Util.Concurrent.Future<T>> list = new RallaLix.Java.Util.ArrayList<RallaLix.Java.Util.Concurrent.Future<T>>();
            RallaLix.Java.Util.Iterator<RallaLix.Java.Util.Concurrent.Callable<T>> enumerator = tasks.Iterator();
            while (enumerator.HasNext())
            {
                ((RallaLix.Java.Util.Collection<RallaLix.Java.Util.Concurrent.Future<T>>)list).Add(Submit(enumerator.Next()));
            }

            // Waiting on each future in submission order blocks until all have finished. Task
            // failures are swallowed so their futures come back completed; a CancellationException
            // from Get is not caught.
            for (int i = 0; i < list.Size(); i++)
            {
                try
                {
                    list.Get(i).Get();
                }
                catch (RallaLix.Java.Util.Concurrent.ExecutionException)
                {
                }
            }

            return list;
        }
        public RallaLix.Java.Util.List<RallaLix.Java.Util.Concurrent.Future<T>> InvokeAll<T>(RallaLix.Java.Util.Collection<RallaLix.Java.Util.Concurrent.Callable<T>> tasks, long timeout, RallaLix.Java.Util.Concurrent.TimeUnit unit)
        {
            // One absolute deadline is shared by all tasks, and each Get gets only the time that
            // is left. For example, with a 100 ms budget, if the first task takes 70 ms the second
            // may wait at most 30 ms.
            long num = Environment.TickCount64 + RallaLix.Java.Util.Concurrent.TimeUnits.ToMillis(unit, timeout);
            RallaLix.Java.Util.List<RallaLix.Java.Util.Concurrent.Future<T>> list = new RallaLix.Java.Util.ArrayList<RallaLix.Java.Util.Concurrent.Future<T>>();
            RallaLix.Java.Util.Iterator<RallaLix.Java.Util.Concurrent.Callable<T>> enumerator = tasks.Iterator();
            while (enumerator.HasNext())
            {
                ((RallaLix.Java.Util.Collection<RallaLix.Java.Util.Concurrent.Future<T>>)list).Add(Submit(enumerator.Next()));
            }

            for (int i = 0; i < list.Size(); i++)
            {
                long num2 = Math.Max(0L, num - Environment.TickCount64);
                try
                {
                    list.Get(i).Get(num2, RallaLix.Java.Util.Concurrent.TimeUnit.MILLISECONDS);
                }
                catch (RallaLix.Java.Util.Concurrent.ExecutionException)
                {
                }
                catch (RallaLix.Java.Util.Concurrent.TimeoutException)
                {
                    // The timed-out future and every later one are cancelled, while earlier ones
                    // keep their results. Cancel only marks a TaskFuture, so those tasks may still
                    // run.
                    for (int j = i; j < list.Size(); j++)
                    {
                        list.Get(j).Cancel(mayInterruptIfRunning: true);
                    }

                    break;
                }
            }

            return list;
        }
        public void Shutdown()
        {
            // Only blocks new submissions. Queued and running work continues, and AwaitTermination
            // can wait for it.
            isShutdown = true;
        }
        public RallaLix.Java.Util.List<RallaLix.Java.Lang.Runnable> ShutdownNow()
        {
            isShutdown = true;
            // Cancelling the token makes semaphore waiters give up and makes tasks that hold a
            // permit but have not started skip their action. The returned list is always empty.
            cancellation.Cancel();
            return new RallaLix.Java.Util.ArrayList<RallaLix.Java.Lang.Runnable>();
        }
        public bool IsShutdown()
        {
            return isShutdown;
        }
        public bool AwaitTermination(long timeout, RallaLix.Java.Util.Concurrent.TimeUnit unit)
        {
            Task[] array;
            lock (runningTasks)
            {
                // The list is copied under the lock so Schedule can keep changing it. Tasks added
                // after the copy are not waited on.
                array = runningTasks.ToArray();
            }

            try
            {
                return Task.WaitAll(array, (int)Math.Min(int.MaxValue, RallaLix.Java.Util.Concurrent.TimeUnits.ToMillis(unit, timeout)));
            }
            catch (AggregateException)
            {
                // Task.WaitAll throws once all tasks have finished if any of them faulted or was
                // canceled. Reaching here therefore means everything completed, so the result is
                // true.
                return true;
            }
        }
    }
}
namespace Adapters
{
    internal sealed class TaskFuture<T> : RallaLix.Java.Util.Concurrent.Future<T>
    {
        private readonly Task task;
        private readonly Func<T> resultFactory;
        /// <summary>
        /// Set by Cancel and checked by both Get methods. It does not affect the underlying task.
        /// </summary>
        private volatile bool cancelled;

        public TaskFuture(Task task, Func<T> resultFactory)
        {
            this.task = task;
            this.resultFactory = resultFactory;
        }

        public T Get()
        {
            if (cancelled)
            {
                throw new RallaLix.Java.Util.Concurrent.CancellationException();
            }

            try
            {
                // The wrapper task's AggregateException holds the action's own exception as its
                // inner exception. That inner exception becomes the cause of the
                // ExecutionException.
                task.Wait();
            }
            catch (AggregateException ex)
            {
                throw new RallaLix.Java.Util.Concurrent.ExecutionException(ex.InnerException);
            }

            // The result is read only after the wait, once the scheduled action has filled in the
            // slot the factory reads.
            return resultFactory();
        }

        public T Get(long timeout, RallaLix.Java.Util.Concurrent.TimeUnit unit)
        {
            if (cancelled)
            {
                throw new RallaLix.Java.Util.Concurrent.CancellationException();
            }

            try
            {
                // A timeout throws TimeoutException and leaves the task running. A later Get can
                // still obtain the result.
                if (!task.Wait(TimeSpan.FromMilliseconds(RallaLix.Java.Util.Concurrent.TimeUnits.ToMillis(unit, timeout))))
                {
                    throw new RallaLix.Java.Util.Concurrent.TimeoutException();
                }
            }
            catch (AggregateException ex)
            {
                throw new RallaLix.Java.Util.Concurrent.ExecutionException(ex.InnerException);
            }

            return resultFactory();
        }

        public bool IsDone()
        {
            return cancelled || task.IsCompleted;
        }

        public bool Cancel(bool mayInterruptIfRunning)
        {
            // A finished task cannot be cancelled. Otherwise only the flag is set, whatever
            // mayInterruptIfRunning says, and from then on Get throws CancellationException and
            // IsDone returns true.
            if (task.IsCompleted)
            {
                return false;
            }

            cancelled = true;
            return true;
        }

        public bool IsCancelled()
        {
            // Also reports true for a wrapper task that ended canceled, such as one whose
            // semaphore wait was aborted by ShutdownNow.
            return cancelled || task.IsCanceled;
        }
    }
}
namespace RallaLix.Java.Util.Concurrent.Atomic
{
    public class AtomicInteger
    {
        /// <summary>
        /// Accessed only through Volatile and Interlocked calls, so reads and writes are visible
        /// across threads without a lock.
        /// </summary>
        private int value;

        public AtomicInteger()
        {
        }

        public AtomicInteger(int initial)
        {
            value = initial;
        }

        public int Get() => Volatile.Read(ref value);
        public void Set(int v) => Volatile.Write(ref value, v);
        /// <summary>
        /// Implemented as a full volatile write, the same as Set.
        /// </summary>
        public void LazySet(int v) => Set(v);
        public int GetAndSet(int v) => Interlocked.Exchange(ref value, v);
        public bool CompareAndSet(int expect, int update) =>
            Interlocked.CompareExchange(ref value, update, expect) == expect;
        /// <summary>
        /// Interlocked returns the new value, so the old value is worked back from it. For example,
        /// 5 becomes 6 and 5 is returned. At int.MaxValue the value wraps to int.MinValue, and
        /// subtracting 1 wraps back to int.MaxValue, which is the correct old value.
        /// </summary>
        public int GetAndIncrement() => Interlocked.Increment(ref value) - 1;
        public int GetAndDecrement() => Interlocked.Decrement(ref value) + 1;
        /// <summary>
        /// Addition wraps on overflow, and subtracting delta undoes that wrap, so the old value is
        /// exact.
        /// </summary>
        public int GetAndAdd(int delta) => Interlocked.Add(ref value, delta) - delta;
        public int IncrementAndGet() => Interlocked.Increment(ref value);
        public int DecrementAndGet() => Interlocked.Decrement(ref value);
        public int AddAndGet(int delta) => Interlocked.Add(ref value, delta);
        public int IntValue() => Get();
        public long LongValue() => Get();
        public float FloatValue() => Get();
        public double DoubleValue() => Get();
        public override string ToString() => Get().ToString(CultureInfo.InvariantCulture);
    }

    public class AtomicLong
    {
        /// <summary>
        /// Reads go through Interlocked.Read so a 64-bit value is never read half-written on 32-bit
        /// platforms.
        /// </summary>
        private long value;

        public AtomicLong()
        {
        }

        public AtomicLong(long initial)
        {
            value = initial;
        }

        public long Get() => Interlocked.Read(ref value);
        public void Set(long v) => Interlocked.Exchange(ref value, v);
        public long GetAndSet(long v) => Interlocked.Exchange(ref value, v);
        public bool CompareAndSet(long expect, long update) =>
            Interlocked.CompareExchange(ref value, update, expect) == expect;
        public long GetAndIncrement() => Interlocked.Increment(ref value) - 1L;
        public long GetAndDecrement() => Interlocked.Decrement(ref value) + 1L;
        public long GetAndAdd(long delta) => Interlocked.Add(ref value, delta) - delta;
        public long IncrementAndGet() => Interlocked.Increment(ref value);
        public long DecrementAndGet() => Interlocked.Decrement(ref value);
        public long AddAndGet(long delta) => Interlocked.Add(ref value, delta);
        /// <summary>
        /// Keeps only the low 32 bits, so values outside the int range wrap.
        /// </summary>
        public int IntValue() => (int)Get();
        public long LongValue() => Get();
        public float FloatValue() => Get();
        public double DoubleValue() => Get();
        public override string ToString() => Get().ToString(CultureInfo.InvariantCulture);
    }

    public class AtomicBoolean
    {
        /// <summary>
        /// Stored as 0 or 1 because Interlocked and Volatile work on int but not on bool.
        /// </summary>
        private int value;

        public AtomicBoolean()
        {
        }

        public AtomicBoolean(bool initial)
        {
            value = (initial != false ? 1 : 0);
        }

        public bool Get() => Volatile.Read(ref value) != 0;
        public void Set(bool v) => Volatile.Write(ref value, (v != false ? 1 : 0));
        public bool GetAndSet(bool v) => Interlocked.Exchange(ref value, (v != false ? 1 : 0)) != 0;
        /// <summary>
        /// Both booleans are encoded as 0/1 before the exchange. Success means the previous stored
        /// value equals the encoded expect.
        /// </summary>
        public bool CompareAndSet(bool expect, bool update) =>
            Interlocked.CompareExchange(ref value, (update != false ? 1 : 0), (expect != false ? 1 : 0)) == (expect != false ? 1 : 0);
        public override string ToString() => Get() ? ja.Messages.Bm() : ja.Messages.BM();
    }

    public class AtomicReference<V> where V : class?
    {
        private V? value;

        public AtomicReference()
        {
        }

        public AtomicReference(V? initial)
        {
            value = initial;
        }

        public V? Get() => Volatile.Read(ref value);
        public void Set(V? v) => Volatile.Write(ref value, v);
        public V? GetAndSet(V? v) => Interlocked.Exchange(ref value, v);
        /// <summary>
        /// Compares by reference identity, not Equals, so an equal but distinct object does not
        /// count as a match.
        /// </summary>
        public bool CompareAndSet(V? expect, V? update) => ReferenceEquals(Interlocked.CompareExchange(ref value, update, expect), expect);
        public override string ToString() => RallaLix.Java.Lang.JObject.ToString(Get());
    }
}
namespace RallaLix.Java.Util.Zip
{
    public class DataFormatException : Exception
    {
        /// <summary>
        /// Records whether a real message was given. With a null message, .NET's Exception.Message
        /// returns a generated default text, which the override hides by returning null.
        /// </summary>
        private readonly bool hasMessage;
        public DataFormatException() : base((string?)null)
        {
        }

        public DataFormatException(string? message) : base(message)
        {
            hasMessage = message != null;
        }

        public DataFormatException(string? message, Exception? cause) : base(message, cause)
        {
            hasMessage = message != null;
        }

        /// <summary>
        /// The cause's string form becomes the message. A null cause leaves no message, so Message
        /// returns null.
        /// </summary>
        public DataFormatException(Exception cause) : base((cause == null ? null : RallaLix.Java.Lang.JThrowable.ToString(cause)), cause)
        {
            hasMessage = cause != null;
        }

        public override string? Message
        {
            get
            {
                if (!hasMessage)
                {
                    return null;
                }

                return base.Message;
            }
        }
    }
    public class ZipException : IOException
    {
        /// <summary>
        /// Same role as in DataFormatException: a null message stays null instead of becoming
        /// .NET's default text.
        /// </summary>
        private readonly bool hasMessage;
        public ZipException() : base((string?)null)
        {
        }

        public ZipException(string? message) : base(message)
        {
            hasMessage = message != null;
        }

        public ZipException(string? message, Exception? cause) : base(message, cause)
        {
            hasMessage = message != null;
        }

        public ZipException(Exception cause) : base((cause == null ? null : RallaLix.Java.Lang.JThrowable.ToString(cause)), cause)
        {
            hasMessage = cause != null;
        }

        public override string? Message
        {
            get
            {
                if (!hasMessage)
                {
                    return null;
                }

                return base.Message;
            }
        }
    }
    public class Deflater
    {
        /// <summary>
        /// All input is collected here uncompressed. Nothing is compressed until Deflate is called
        /// after Finish.
        /// </summary>
        private readonly MemoryStream input = new MemoryStream();
        internal int level;
        internal readonly bool nowrap;
        /// <summary>
        /// Stays null until the first Deflate after Finish, then holds the whole compressed result,
        /// which later calls copy out in pieces.
        /// </summary>
        private byte[]? output;
        private int outputPosition;
        private bool finishRequested;
        private long bytesRead;

        public const int DEFLATED = 8;

        public const int NO_COMPRESSION = 0;

        public const int BEST_SPEED = 1;

        public const int BEST_COMPRESSION = 9;

        public const int DEFAULT_COMPRESSION = -1;

        public const int DEFAULT_STRATEGY = 0;

        public const int FILTERED = 1;

        public const int HUFFMAN_ONLY = 2;

        public Deflater() : this(-1, nowrap: false)
        {
        }

        public Deflater(int level) : this(level, nowrap: false)
        {
        }

        public Deflater(int level, bool nowrap)
        {
            this.level = level;
            this.nowrap = nowrap;
        }

        public void SetLevel(int level)
        {
            this.level = level;
        }

        /// <summary>
        /// The strategy has no effect, since Compress takes only a level and the nowrap flag.
        /// </summary>
        public void SetStrategy(int strategy)
        {
        }

        public void SetInput(sbyte[] b)
        {
            SetInput(b, 0, b.Length);
        }

        public void SetInput(sbyte[] b, int off, int len)
        {
            // The sbyte[] is reinterpreted as byte[] through an object cast, which the runtime
            // allows because both element types are one byte. No copy is made.
            input.Write((byte[])(object)b, off, len);
            bytesRead += len;
        }

        public bool NeedsInput()
        {
            // Input is requested until Finish, whatever has been supplied so far.
            return !finishRequested;
        }

        public void Finish()
        {
            finishRequested = true;
        }

        public bool Finished()
        {
            if (output != null)
            {
                return outputPosition >= output.Length;
            }

            return false;
        }

        public int Deflate(sbyte[] b)
        {
            return Deflate(b, 0, b.Length);
        }

        public int Deflate(sbyte[] b, int off, int len)
        {
            // Before Finish, Deflate produces nothing and returns 0, because compression is done
            // in one pass over all input.
            if (!finishRequested)
            {
                return 0;
            }

            output ??= Compress(input.ToArray(), level, nowrap);
            // Copies as much as fits in len. For example, 100 compressed bytes read with len 64
            // give 64 on the first call, 36 on the second, and 0 after that.
            int num = System.Math.Min(len, output.Length - outputPosition);
            Array.Copy(output, outputPosition, (byte[])(object)b, off, num);
            outputPosition += num;
            return num;
        }

        internal static byte[] Compress(byte[] data, int level, bool nowrap)
        {
            // Java-style levels map onto the four .NET levels: 0 means none, 1 to 3 mean fastest,
            // 9 means smallest, and anything else, including -1 and 4 to 8, means optimal.
            System.IO.Compression.CompressionLevel compressionLevel = level switch
            {
                0 => System.IO.Compression.CompressionLevel.NoCompression,
                >= 1 and <= 3 => System.IO.Compression.CompressionLevel.Fastest,
                9 => System.IO.Compression.CompressionLevel.SmallestSize,
                _ => System.IO.Compression.CompressionLevel.Optimal,
            };
            MemoryStream memoryStream = new MemoryStream();
            // Without nowrap the output is in zlib format, with header and checksum. With nowrap
            // it is raw deflate.
            using (System.IO.Stream stream = (!nowrap
                                            ? (System.IO.Stream)new System.IO.Compression.ZLibStream(memoryStream, compressionLevel, leaveOpen: true)
                                            : ((System.IO.Stream)new System.IO.Compression.DeflateStream(memoryStream, compressionLevel, leaveOpen: true))))
            {
                stream.Write(data, 0, data.Length);
            }

            // Read only after the using block ends, because disposing the compressor is what
            // writes the final block and any trailer. leaveOpen keeps memoryStream usable for
            // ToArray.
            return memoryStream.ToArray();
        }

        public long GetBytesRead()
        {
            return bytesRead;
        }

        public long GetBytesWritten()
        {
            // Counts compressed bytes handed out through Deflate, not the total size of the
            // compressed output.
            return outputPosition;
        }

        public int GetTotalIn()
        {
            // Truncated to int, so it wraps once more than int.MaxValue bytes have been supplied.
            return (int)bytesRead;
        }

        public int GetTotalOut()
        {
            return outputPosition;
        }

        public void Reset()
        {
            input.SetLength(0L);
            output = null;
            outputPosition = 0;
            finishRequested = false;
            bytesRead = 0L;
        }

        public void End()
        {
        }
    }
    public class Inflater
    {
        private readonly MemoryStream input = new MemoryStream();
        internal readonly bool nowrap;
        private byte[]? output;
        private int outputPosition;
        private bool complete;
        private long bytesRead;

        public Inflater() : this(nowrap: false)
        {
        }

        public Inflater(bool nowrap)
        {
            this.nowrap = nowrap;
        }

        public void SetInput(sbyte[] b)
        {
            SetInput(b, 0, b.Length);
        }

        public void SetInput(sbyte[] b, int off, int len)
        {
            // Input accumulates, and dropping the output makes the next call decode everything
            // gathered so far from the start. The read position is kept, so bytes already handed
            // out are not returned again.
            input.Write((byte[])(object)b, off, len);
            bytesRead += len;
            output = null;
        }

        private void EnsureInflated()
        {
            if (output != null)
            {
                return;
            }

            MemoryStream memoryStream = new MemoryStream();
            // complete becomes true only when the decompressor reaches the end with no error.
            // Finished and NeedsInput depend on that.
            complete = false;
            try
            {
                // Decoding restarts from the first input byte on every rebuild, so all accumulated
                // input is decoded again each time.
                input.Position = 0L;
                using (System.IO.Stream stream = (!nowrap
                                                ? (System.IO.Stream)new System.IO.Compression.ZLibStream(input, System.IO.Compression.CompressionMode.Decompress, leaveOpen: true)
                                                : ((System.IO.Stream)new System.IO.Compression.DeflateStream(input, System.IO.Compression.CompressionMode.Decompress, leaveOpen: true))))
                {
                    // Reads in 16 KiB chunks until Read returns 0, which marks the end of the
                    // decompressed stream.
                    byte[] array = new byte[16384];
                    int count;
                    while ((count = stream.Read(array, 0, array.Length)) > 0)
                    {
                        memoryStream.Write(array, 0, count);
                    }

                    complete = true;
                }
            }
            catch (InvalidDataException)
            {
                // Invalid data with nothing decoded throws DataFormatException. output is set to
                // empty first, so later calls do not decode again until SetInput clears it. If
                // some bytes were decoded, they are kept and complete stays false.
                if (memoryStream.Length == 0L)
                {
                    output = Array.Empty<byte>();
                    throw new DataFormatException(ja.Messages.BN());
                }
            }

            output = memoryStream.ToArray();
        }

        public int Inflate(sbyte[] b)
        {
            return Inflate(b, 0, b.Length);
        }

        public int Inflate(sbyte[] b, int off, int len)
        {
            EnsureInflated();
            // outputPosition is not reset when the output is rebuilt, so only bytes past what was
            // already returned are copied.
            int num = System.Math.Min(len, output!.Length - outputPosition);
            Array.Copy(output, outputPosition, (byte[])(object)b, off, num);
            outputPosition += num;
            return num;
        }

        public bool Finished()
        {
            EnsureInflated();
            if (complete)
            {
                return outputPosition >= output!.Length;
            }

            return false;
        }

        public bool NeedsInput()
        {
            // Checked before EnsureInflated, so an Inflater with no input reports that it needs
            // input without attempting to decode anything.
            if (input.Length == 0L)
            {
                return true;
            }

            EnsureInflated();
            if (complete)
            {
                return false;
            }

            // After a partial decode, more input is needed only once all the bytes decoded so far
            // have been read.
            return outputPosition >= output!.Length;
        }

        public bool NeedsDictionary()
        {
            return false;
        }

        public int GetRemaining()
        {
            return 0;
        }

        public long GetBytesRead()
        {
            return bytesRead;
        }

        public long GetBytesWritten()
        {
            return outputPosition;
        }

        public int GetTotalIn()
        {
            return (int)bytesRead;
        }

        public int GetTotalOut()
        {
            return outputPosition;
        }

        public void Reset()
        {
            input.SetLength(0L);
            output = null;
            outputPosition = 0;
            complete = false;
            bytesRead = 0L;
        }

        public void End()
        {
        }
    }
    public class InflaterInputStream : RallaLix.Java.Io.InputStreamFromStream
    {
        /// <summary>
        /// Without an Inflater, the input is expected in zlib format.
        /// </summary>
        public InflaterInputStream(RallaLix.Java.Io.InputStream input) : base(new System.IO.Compression.ZLibStream(input.AsStream(), System.IO.Compression.CompressionMode.Decompress))
        {
        }

        /// <summary>
        /// Only the Inflater's nowrap flag is used, to choose raw deflate over zlib. Its buffered
        /// state is not touched.
        /// </summary>
        public InflaterInputStream(RallaLix.Java.Io.InputStream input, Inflater inf) : base(!inf.nowrap
            ? new System.IO.Compression.ZLibStream(input.AsStream(), System.IO.Compression.CompressionMode.Decompress)
            : new System.IO.Compression.DeflateStream(input.AsStream(), System.IO.Compression.CompressionMode.Decompress))
        {
        }

        /// <summary>
        /// The buffer size has no effect.
        /// </summary>
        public InflaterInputStream(RallaLix.Java.Io.InputStream input, Inflater inf, int size) : this(input, inf)
        {
        }
    }
    public class GZIPInputStream : RallaLix.Java.Io.InputStreamFromStream
    {
        public GZIPInputStream(RallaLix.Java.Io.InputStream input) : base(new System.IO.Compression.GZipStream(input.AsStream(), System.IO.Compression.CompressionMode.Decompress))
        {
        }

        /// <summary>
        /// The buffer size has no effect.
        /// </summary>
        public GZIPInputStream(RallaLix.Java.Io.InputStream input, int size) : this(input)
        {
        }
    }
    public class DeflaterOutputStream : RallaLix.Java.Io.OutputStream
    {
        private readonly RallaLix.Java.Io.OutputStream output;
        private readonly System.IO.Stream deflateStream;
        /// <summary>
        /// The compressor leaves this stream open, so Close must close the wrapped output itself.
        /// </summary>
        private readonly System.IO.Stream baseStream;
        public DeflaterOutputStream(RallaLix.Java.Io.OutputStream output) : this(output, new Deflater())
        {
        }

        public DeflaterOutputStream(RallaLix.Java.Io.OutputStream output, Deflater def)
        {
            this.output = output;
            baseStream = output.AsStream();
            // The deflater's level maps as in Deflater.Compress, and nowrap gives raw deflate.
            System.IO.Compression.CompressionLevel level = def.level switch
            {
                0 => System.IO.Compression.CompressionLevel.NoCompression,
                >= 1 and <= 3 => System.IO.Compression.CompressionLevel.Fastest,
                9 => System.IO.Compression.CompressionLevel.SmallestSize,
                _ => System.IO.Compression.CompressionLevel.Optimal,
            };
            // Chooses the format by nowrap in the same way as Deflater.Compress.
            deflateStream = !def.nowrap
                            ? new System.IO.Compression.ZLibStream(baseStream, level, leaveOpen: true)
                            : new System.IO.Compression.DeflateStream(baseStream, level, leaveOpen: true);
        }

        public override void Write(int b)
        {
            // Only the low 8 bits of b are written.
            deflateStream.WriteByte((byte)b);
        }

        public override void Write(sbyte[] b, int off, int len)
        {
            deflateStream.Write((byte[])(object)b, off, len);
        }

        public virtual void Finish()
        {
            // Flush pushes pending data but does not end the stream; the final block and any zlib
            // trailer are written only by Close.
            deflateStream.Flush();
        }

        public override void Close()
        {
            // The compressor is disposed first so its final block and trailer reach the output
            // before the output is closed.
            deflateStream.Dispose();
            output.Close();
        }
    }
    public class ZipEntry
    {
        private readonly string name;
        public const int STORED = 0;
        public const int DEFLATED = 8;
        /// <summary>
        /// -1 means no time has been set, and PutNextEntry then leaves the archive entry's default
        /// time.
        /// </summary>
        private long time = -1L;

        /// <summary>
        /// -1 means no method has been set. Only 0 (STORED) has a meaning to ZipOutputStream.
        /// </summary>
        private int method = -1;

        public ZipEntry(string name)
        {
            // A null name throws at once, so GetName and IsDirectory never see null.
            this.name = (name ?? throw new NullReferenceException());
        }

        public string GetName()
        {
            return name;
        }

        public bool IsDirectory()
        {
            // An entry is treated as a directory only when its name ends in '/'.
            return name.EndsWith('/');
        }

        public void SetTime(long t)
        {
            time = t;
        }

        public long GetTime()
        {
            return time;
        }

        public void SetMethod(int m)
        {
            method = m;
        }

        public int GetMethod()
        {
            return method;
        }

        public override string ToString()
        {
            return name;
        }
    }
    public class ZipOutputStream : RallaLix.Java.Io.OutputStream
    {
        private readonly RallaLix.Java.Io.OutputStream output;
        private readonly System.IO.Compression.ZipArchive archive;
        private System.IO.Stream? entryStream;
        /// <summary>
        /// Starts at the enum's default value, CompressionLevel.Optimal. It applies to entries
        /// created after it changes.
        /// </summary>
        private System.IO.Compression.CompressionLevel level;
        private bool finished;
        public const int STORED = 0;
        public const int DEFLATED = 8;

        public ZipOutputStream(RallaLix.Java.Io.OutputStream output)
        {
            this.output = output;
            archive = new System.IO.Compression.ZipArchive(output.AsStream(), System.IO.Compression.ZipArchiveMode.Create, leaveOpen: true);
        }

        public void SetLevel(int l)
        {
            level = l switch
            {
                9 => System.IO.Compression.CompressionLevel.SmallestSize,
                0 => System.IO.Compression.CompressionLevel.NoCompression,
                >= 1 and <= 3 => System.IO.Compression.CompressionLevel.Fastest,
                _ => System.IO.Compression.CompressionLevel.Optimal,
            };
        }

        public void SetMethod(int m)
        {
            // Only STORED has an effect. It switches later entries to no compression, and no other
            // method value undoes this.
            if (m == 0)
            {
                level = System.IO.Compression.CompressionLevel.NoCompression;
            }
        }

        public void SetComment(string? comment)
        {
            archive.Comment = comment;
        }

        public void PutNextEntry(ZipEntry e)
        {
            // The previous entry's stream is closed first, because a ZipArchive in Create mode
            // allows only one open entry stream at a time.
            CloseEntry();
            System.IO.Compression.ZipArchiveEntry zipArchiveEntry = archive.CreateEntry(e.GetName(), e.GetMethod() == 0 ? System.IO.Compression.CompressionLevel.NoCompression : level);
            if (e.GetTime() >= 0)
            {
                // The time is read as milliseconds since the Unix epoch.
                zipArchiveEntry.LastWriteTime = DateTimeOffset.FromUnixTimeMilliseconds(e.GetTime());
            }

            // Writes go to this stream until the next PutNextEntry, CloseEntry, or Finish.
            entryStream = zipArchiveEntry.Open();
        }

        public void CloseEntry()
        {
            entryStream?.Dispose();
            entryStream = null;
        }

        public override void Write(int b)
        {
            (entryStream ?? throw new ZipException(ja.Messages.Jk())).WriteByte((byte)b);
        }

        public override void Write(sbyte[] b, int off, int len)
        {
            (entryStream ?? throw new ZipException(ja.Messages.Jk())).Write((byte[])(object)b, off, len);
        }

        public virtual void Finish()
        {
            if (!finished)
            {
                CloseEntry();
                // Disposing the archive writes the central directory. The flag stops a second
                // Finish, or Close after Finish, from disposing again.
                archive.Dispose();
                finished = true;
            }
        }

        public override void Flush()
        {
            // Flushes only the underlying output. Data buffered in the open entry stream stays
            // there until the entry is closed.
            output.Flush();
        }

        public override void Close()
        {
            // Finish must come first so the central directory is written while the output is still
            // open. The archive was created with leaveOpen, so the output has to be closed
            // separately.
            Finish();
            output.Close();
        }
    }
}
