/*
 * Signals a regex pattern that .NET rejected, as an IllegalArgumentException; as with the net
 * exceptions, Message is null unless a message or a cause was supplied.
 */
namespace RallaLix.Java.Util.Regex;

/// <summary>Exception thrown by Pattern when an invalid pattern is compiled.</summary>
public class PatternSyntaxException: Lang.IllegalArgumentException
{
    readonly bool _hasMessage;

    /// <summary>
    /// The string? cast selects the message overload of the base constructor for a null argument.
    /// </summary>
    public PatternSyntaxException(): base((string?)null) {}

    public PatternSyntaxException(string? message):
        base(message) => _hasMessage = message != null;

    public PatternSyntaxException(string? message, System.Exception? cause):
        base(message, cause) => _hasMessage = message != null;

    public PatternSyntaxException(System.Exception? cause):
        base(cause == null ? null : Lang.JThrowable.ToString(cause), cause) =>
        _hasMessage = cause != null;

    public override string? Message {
        get => _hasMessage ? base.Message : null;
    }
}
