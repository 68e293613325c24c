/*
 * Parse failure carrying an optional error offset. Message returns null unless a message or a
 * cause was supplied, hiding the default text .NET generates for a null message.
 */
namespace RallaLix.Java.Text;

/// <summary>
/// Shim for <c>java.text.ParseException</c>.
/// </summary>
public class ParseException : Exception
{
    /// <summary>Constructs a ParseException with the specified message and error offset.</summary>
    public ParseException(string? message, int errorOffset) : base(message)
    { _messageProvided = message != null; _errorOffset = errorOffset; }
    /// <summary>Returns the error offset.</summary>
    public int GetErrorOffset() => _errorOffset;

    /// <summary>
    /// Only the (message, errorOffset) constructor sets the offset; the others leave it at 0.
    /// </summary>
    private readonly bool _messageProvided;
    private readonly int _errorOffset;

    public ParseException() : base((string?)null) { }
    public ParseException(string? message) : base(message) { _messageProvided = message != null; }
    public ParseException(string? message, Exception? cause) : base(message, cause) { _messageProvided = message != null; }
    /// <summary>
    /// With a cause, the cause's string form becomes the message.
    /// </summary>
    public ParseException(Exception? cause) : base(cause == null ? null : Lang.JThrowable.ToString(cause), cause) { _messageProvided = cause != null; }

    public override string? Message => _messageProvided ? base.Message : null;
}
