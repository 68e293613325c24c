namespace RallaLix.Java.Util;

/// <summary>
/// Port of <c>java.util.ConcurrentModificationException</c>: thrown by a
/// collection's iterator (or by callers observing one) when the underlying
/// collection has been structurally modified during enumeration.
/// </summary>
public class ConcurrentModificationException : global::RallaLix.Java.Lang.RuntimeException
{
    /// <summary>
    /// Exception.Message never returns null on its own; this flag is what lets the override return
    /// null. The cause-only constructor counts a derived message as present whenever the cause is
    /// non-null.
    /// </summary>
    private readonly bool hasMessage;

    /// <summary>Create a new exception with no detail message.</summary>
    public ConcurrentModificationException() : base((string?)null) => hasMessage = false;

    /// <summary>Create a new exception with the given detail message.</summary>
    /// <param name="message">The detail message.</param>
    public ConcurrentModificationException(string? message) : base(message) => hasMessage = message != null;

    /// <summary>Create a new exception with the given detail message and cause.</summary>
    /// <param name="message">The detail message.</param>
    /// <param name="cause">The cause.</param>
    public ConcurrentModificationException(string? message, global::System.Exception? cause) : base(message, cause) => hasMessage = message != null;

    /// <summary>Create a new exception with the given cause and a derived detail message.</summary>
    /// <param name="cause">The cause.</param>
    public ConcurrentModificationException(global::System.Exception? cause) : base(cause == null ? null : global::RallaLix.Java.Lang.JThrowable.ToString(cause), cause) => hasMessage = cause != null;

    /// <summary>
    /// Preserves Java's behaviour of returning null when constructed without a detail message.
    /// </summary>
    public override string? Message => hasMessage ? base.Message : null;
}
