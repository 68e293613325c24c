namespace RallaLix.Java.Util;

/// <summary>
/// Port of <c>java.util.NoSuchElementException</c>: thrown by
/// <seealso cref="Iterator.Next"/> (and similar enumeration accessors)
/// when there are no more elements in the collection.
/// </summary>
public class NoSuchElementException : global::RallaLix.Java.Lang.RuntimeException
{
    /// <summary>
    /// A flag is needed because .NET substitutes a default text when Message would be null. It is
    /// false only when no message, or no cause, was given, so Message can report null as Java does.
    /// </summary>
    private readonly bool hasMessage;

    /// <summary>Create a new exception with no detail message.</summary>
    public NoSuchElementException() : base((string?)null) => hasMessage = false;

    /// <summary>Create a new exception with the given detail message.</summary>
    /// <param name="message">The detail message.</param>
    public NoSuchElementException(string? message) : base(message) => hasMessage = message != null;

    /// <summary>Create a new exception with the given detail message and cause.</summary>
    /// <param name="message">The detail message.</param>
    /// <param name="cause">The cause.</param>
    public NoSuchElementException(string? message, global::System.Exception? cause) : base(message, cause) => hasMessage = message != null;

    /// <summary>Create a new exception with the given cause and a derived detail message.</summary>
    /// <param name="cause">The cause.</param>
    public NoSuchElementException(global::System.Exception? cause) : base(cause == null ? null : global::RallaLix.Java.Lang.JThrowable.ToString(cause), cause) => hasMessage = cause != null;

    /// <summary>
    /// Preserves Java's behaviour of returning null when constructed without a detail message.
    /// </summary>
    public override string? Message => hasMessage ? base.Message : null;
}
