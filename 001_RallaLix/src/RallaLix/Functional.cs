/*
 * Extension methods that let .NET delegates be called under Java functional-interface method
 * names, so code written against java.util.function keeps compiling. Each method simply invokes
 * the delegate with its arguments and returns the delegate's result. There is no null check, so
 * calling any of them on a null delegate throws at the invocation.
 */
using System;

namespace RallaLix
{
    public static class Functional
    {
        public static R Apply<T, R>(this Func<T, R> f, T t)
        {
            return f(t);
        }

        public static R Apply<T, U, R>(this Func<T, U, R> f, T t, U u)
        {
            return f(t, u);
        }

        public static T Get<T>(this Func<T> f)
        {
            return f();
        }

        /// <summary>
        /// The result is the same as Get on a Func&lt;bool&gt;; this name exists to match the Java
        /// method name.
        /// </summary>
        public static bool GetAsBoolean(this Func<bool> f)
        {
            return f();
        }

        public static int GetAsInt(this Func<int> f)
        {
            return f();
        }

        public static void Accept<T>(this Action<T> f, T t)
        {
            f(t);
        }

        public static void Accept<T, U>(this Action<T, U> f, T t, U u)
        {
            f(t, u);
        }

        public static bool Test<T>(this Func<T, bool> f, T t)
        {
            return f(t);
        }

        public static bool Test<T, U>(this Func<T, U, bool> f, T t, U u)
        {
            return f(t, u);
        }

        public static int ApplyAsInt<T>(this Func<T, int> f, T t)
        {
            return f(t);
        }

        /// <summary>
        /// This non-generic overload and ApplyAsInt&lt;T&gt; can both take a Func&lt;int, int&gt;;
        /// C# picks the non-generic one, and the result is the same either way.
        /// </summary>
        public static int ApplyAsInt(this Func<int, int> f, int t)
        {
            return f(t);
        }

        public static int ApplyAsInt(this Func<int, int, int> f, int a, int b)
        {
            return f(a, b);
        }

        public static double ApplyAsDouble<T>(this Func<T, double> f, T t)
        {
            return f(t);
        }

        public static double ApplyAsDouble(this Func<double, double> f, double t)
        {
            return f(t);
        }

        /// <summary>
        /// Runs the action synchronously on the caller's thread, like Java Runnable.run.
        /// </summary>
        public static void Run(this Action a)
        {
            a();
        }
    }
}
