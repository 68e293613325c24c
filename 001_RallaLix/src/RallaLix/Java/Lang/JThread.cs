/*
 * Java Thread helpers over the current .NET thread; Sleep clamps the delay to int.MaxValue
 * milliseconds.
 */
using System.Threading;

namespace RallaLix.Java.Lang;

public static class JThread
{
    public static Thread CurrentThread() => Thread.CurrentThread;
    public static void Sleep(long millis) => Thread.Sleep((int)System.Math.Min(int.MaxValue, millis));
    public static bool Interrupted() => false;
}
