/*
 * Presents a CountdownEvent as a Java-style latch: Await blocks until CountDown has been called as
 * many times as the starting count.
 */
using System;
using System.Threading;

namespace RallaLix.Java.Util.Concurrent;

public class CountDownLatch
{
    private readonly CountdownEvent _countdown;

    public CountDownLatch(int count)
    {
        if (count < 0) throw new RallaLix.Java.Lang.IllegalArgumentException("count < 0");
        _countdown = new CountdownEvent(count);
    }

    public void Await() { _countdown.Wait(); }

    /// <summary>
    /// The timeout is reduced to whole milliseconds by ToMillis, so a sub-millisecond timeout
    /// becomes zero.
    /// </summary>
    public bool Await(long timeout, TimeUnit unit) { return _countdown.Wait(TimeSpan.FromMilliseconds(unit.ToMillis(timeout))); }

    /// <summary>
    /// CountdownEvent.Signal throws when the count is already zero, so the check turns extra
    /// CountDown calls into no-ops. The lock stops two threads from both passing the check at a
    /// count of 1.
    /// </summary>
    public void CountDown() { lock (_countdown) { if (_countdown.CurrentCount > 0) _countdown.Signal(); } }

    public long GetCount() { return _countdown.CurrentCount; }
}

public class BrokenBarrierException : System.Exception
{
    public BrokenBarrierException() : base(null) { }
}
