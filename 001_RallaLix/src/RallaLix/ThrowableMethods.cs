/*
 * Java Throwable method names as extensions on Exception. Messages, stack traces and printing go
 * through JThrowable, while the cause is read from InnerException.
 */
using System;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;

namespace RallaLix
{
    public static class ThrowableMethods
    {
        public static string GetMessage(this Exception e) => JThrowable.GetMessage(e);

        /// <summary>
        /// Returns the same text as GetMessage; nothing is localized.
        /// </summary>
        public static string GetLocalizedMessage(this Exception e) => JThrowable.GetMessage(e);

        /// <summary>
        /// Returns null when the exception was created without an inner exception.
        /// </summary>
        public static Exception GetCause(this Exception e) => e.InnerException;

        public static void PrintStackTrace(this Exception e) => JThrowable.PrintStackTrace(e);

        public static void PrintStackTrace(this Exception e, PrintStream s) => JThrowable.PrintStackTrace(e, s);

        public static void PrintStackTrace(this Exception e, PrintWriter s) => JThrowable.PrintStackTrace(e, s);

        public static object[] GetStackTrace(this Exception e) => JThrowable.GetStackTrace(e);

        public static void AddSuppressed(this Exception e, Exception s)
        {
        }
    }
}
