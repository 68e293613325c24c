using System;
using RallaLix.Java.Lang;

namespace RallaLix.Java.Nio
{
    /*
     * Буферные исключения Java NIO (true Buffer-схему не моделируем, только регистрация разреженных исключений).
     */
    public class InvalidMarkException : IllegalStateException { public InvalidMarkException() { } }

    /// <summary>
    /// Both derive from RuntimeException, so a catch of RuntimeException also catches them.
    /// </summary>
    public class BufferUnderflowException : RuntimeException { public BufferUnderflowException() { } }

    public class BufferOverflowException : RuntimeException { public BufferOverflowException() { } }

    /// <summary>
    /// Uses NotSupportedException as the base, so .NET handlers for that type catch it.
    /// </summary>
    public class ReadOnlyBufferException : NotSupportedException { public ReadOnlyBufferException() { } }
}
