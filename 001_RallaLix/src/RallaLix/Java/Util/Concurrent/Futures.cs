/*
 * Defines four exception types: ExecutionException and TimeoutException derive from Exception,
 * RejectedExecutionException from RuntimeException, and CancellationException from
 * IllegalStateException. Each keeps a flag so that Message returns null unless a non-null message
 * or a non-null cause was supplied. Without that flag, .NET's Exception.Message would return a
 * default text instead of Java's null. A cause-only constructor takes its message text from
 * JThrowable.ToString(cause).
 */
using System;

namespace RallaLix.Java.Util.Concurrent;

/// <summary>Mirrors java.util.concurrent.ExecutionException.</summary>
public class ExecutionException : Exception
{
    /// <summary>true when a message or a cause was supplied (so Message returns the base message).</summary>
    private readonly bool _hasMessage;

    /// <summary>
    /// The flag stays false, so Message returns null.
    /// </summary>
    public ExecutionException() : base(null) { }

    /// <summary>
    /// A null message also leaves the flag false.
    /// </summary>
    public ExecutionException(string message) : base(message) { _hasMessage = message != null; }

    /// <summary>
    /// The flag follows only the message, so a null message with a cause still reports a null
    /// Message.
    /// </summary>
    public ExecutionException(string message, Exception cause) : base(message, cause) { _hasMessage = message != null; }

    /// <summary>
    /// A null cause gives a null base message and leaves the flag false. A non-null cause is
    /// rendered by JThrowable.ToString and becomes the message.
    /// </summary>
    public ExecutionException(Exception cause) : base(cause == null ? null : RallaLix.Java.Lang.JThrowable.ToString(cause), cause) { _hasMessage = cause != null; }

    // Returns null when neither a message nor a cause was supplied.
    public override string Message => _hasMessage ? base.Message : null;
}

/// <summary>Mirrors java.util.concurrent.TimeoutException.</summary>
public class TimeoutException : Exception
{
    private readonly bool _hasMessage;

    public TimeoutException() : base(null) { }

    public TimeoutException(string message) : base(message) { _hasMessage = message != null; }

    public TimeoutException(string message, Exception cause) : base(message, cause) { _hasMessage = message != null; }

    public TimeoutException(Exception cause) : base(cause == null ? null : RallaLix.Java.Lang.JThrowable.ToString(cause), cause) { _hasMessage = cause != null; }

    public override string Message => _hasMessage ? base.Message : null;
}

/// <summary>Mirrors java.util.concurrent.RejectedExecutionException.</summary>
public class RejectedExecutionException : RallaLix.Java.Lang.RuntimeException
{
    private readonly bool _hasMessage;

    /// <summary>
    /// The string cast selects the base type's string constructor over its other one-argument
    /// overloads.
    /// </summary>
    public RejectedExecutionException() : base((string)null) { }

    public RejectedExecutionException(string message) : base(message) { _hasMessage = message != null; }

    public RejectedExecutionException(string message, Exception cause) : base(message, cause) { _hasMessage = message != null; }

    public RejectedExecutionException(Exception cause) : base(cause == null ? null : RallaLix.Java.Lang.JThrowable.ToString(cause), cause) { _hasMessage = cause != null; }

    public override string Message => _hasMessage ? base.Message : null;
}

/// <summary>Mirrors java.util.concurrent.CancellationException.</summary>
public class CancellationException : RallaLix.Java.Lang.IllegalStateException
{
    private readonly bool _hasMessage;

    public CancellationException() : base((string)null) { }

    public CancellationException(string message) : base(message) { _hasMessage = message != null; }

    public CancellationException(string message, Exception cause) : base(message, cause) { _hasMessage = message != null; }

    /// <summary>
    /// A null cause leaves the flag false, as in the other cause-only constructors.
    /// </summary>
    public CancellationException(Exception cause) : base(cause == null ? null : RallaLix.Java.Lang.JThrowable.ToString(cause), cause) { _hasMessage = cause != null; }

    public override string Message => _hasMessage ? base.Message : null;
}
