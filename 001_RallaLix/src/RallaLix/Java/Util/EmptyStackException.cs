namespace RallaLix.Java.Util;

/// <summary>
/// Port of <c>java.util.EmptyStackException</c>: thrown by accessors on a
/// stack with no elements (e.g. peek / pop).
/// </summary>
public class EmptyStackException : global::RallaLix.Java.Lang.RuntimeException
{
    /// <summary>
    /// This records whether any detail text exists. The no-argument form, a null message, or a null
    /// cause all leave it false, and Message then returns null.
    /// </summary>
    private readonly bool hasMessage;

    /// <summary>Create a new exception with no detail message.</summary>
    public EmptyStackException() : base((string?)null) => hasMessage = false;

    /// <summary>Create a new exception with the given detail message.</summary>
    /// <param name="message">The detail message.</param>
    public EmptyStackException(string? message) : base(message) => hasMessage = message != null;

    /// <summary>Create a new exception with the given detail message and cause.</summary>
    /// <param name="message">The detail message.</param>
    /// <param name="cause">The cause.</param>
    public EmptyStackException(string? message, global::System.Exception? cause) : base(message, cause) => hasMessage = message != null;

    /// <summary>Create a new exception with the given cause and a derived detail message.</summary>
    /// <param name="cause">The cause.</param>
    public EmptyStackException(global::System.Exception? cause) : base(cause == null ? null : global::RallaLix.Java.Lang.JThrowable.ToString(cause), cause) => hasMessage = cause != null;

    /// <summary>
    /// Preserves Java's behaviour of returning null when constructed without a detail message.
    /// </summary>
    public override string? Message => hasMessage ? base.Message : null;
}
