using System.Threading;
using RallaLix.Java.Lang;

namespace RallaLix
{
    /*
     * API java.lang.Thread (Java getter / setter)
     */
    public static class ThreadMethods
    {
        /*
         * Аналог Java Thread.getName(): если имя никогда не задавалось, JVM синтезирует имя, мы повторяем это
         */
        public static string GetName(this Thread t) => t.Name ?? ("Thread-" + t.ManagedThreadId);

        public static void SetName(this Thread t, string name) => t.Name = name;

        /// <summary>
        /// ManagedThreadId is the .NET counterpart of the Java thread id.
        /// </summary>
        public static long GetId(this Thread t) => t.ManagedThreadId;

        public static bool IsInterrupted(this Thread t) => false;

        /// <summary>
        /// Background threads do not keep the process alive, which is the .NET counterpart of Java
        /// daemon threads.
        /// </summary>
        public static void SetDaemon(this Thread t, bool on) => t.IsBackground = on;

        public static ClassLoader GetContextClassLoader(this Thread t) => ClassLoader.Default;
    }
}
