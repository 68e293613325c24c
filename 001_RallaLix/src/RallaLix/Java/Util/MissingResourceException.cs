namespace RallaLix.Java.Util;

/// <summary>
/// Port of <c>java.util.MissingResourceException</c>: thrown when a
/// locale-bundle (properties file, message bundle, etc.) lookup fails.
/// </summary>
public class MissingResourceException : global::RallaLix.Java.Lang.RuntimeException
{
    /// <summary>
    /// The flag separates an absent message from the default text the runtime would otherwise
    /// supply. A non-null cause alone supplies the message through JThrowable.ToString.
    /// </summary>
    private readonly bool hasMessage;

    /// <summary>Create a new exception with no detail message.</summary>
    public MissingResourceException() : base((string?)null) => hasMessage = false;

    /// <summary>Create a new exception with the given detail message.</summary>
    /// <param name="message">The detail message.</param>
    public MissingResourceException(string? message) : base(message) => hasMessage = message != null;

    /// <summary>Create a new exception with the given detail message and cause.</summary>
    /// <param name="message">The detail message.</param>
    /// <param name="cause">The cause.</param>
    public MissingResourceException(string? message, global::System.Exception? cause) : base(message, cause) => hasMessage = message != null;

    /// <summary>Create a new exception with the given cause and a derived detail message.</summary>
    /// <param name="cause">The cause.</param>
    public MissingResourceException(global::System.Exception? cause) : base(cause == null ? null : global::RallaLix.Java.Lang.JThrowable.ToString(cause), cause) => hasMessage = cause != null;

    /// <summary>
    /// Preserves Java's behaviour of returning null when constructed without a detail message.
    /// </summary>
    public override string? Message => hasMessage ? base.Message : null;
}
