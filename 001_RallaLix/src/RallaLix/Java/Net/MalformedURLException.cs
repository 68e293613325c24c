/*
 * Declares six exception types that differ only in name and base class: URISyntaxException derives
 * from Exception, and the other five derive from IOException. Each one records at construction
 * whether a message was supplied, and its Message property returns null when none was, rather than
 * the base class's own text. The cause-only constructor builds its message from
 * Lang.JThrowable.ToString of the cause, so a non-null cause counts as having a message.
 */
namespace RallaLix.Java.Net;

/// <summary>URL related exception.</summary>
public class MalformedURLException: IOException
{
    /// <summary>
    /// True only when a non-null message was given, or a non-null cause in the cause-only
    /// constructor; Message reads it to decide between null and base.Message.
    /// </summary>
    readonly bool _hasMessage;

    /// <summary>
    /// No message is recorded, so _hasMessage stays false and Message returns null.
    /// </summary>
    public MalformedURLException(): base(null) {}

    public MalformedURLException(string? message):
        base(message) => _hasMessage = message != null;

    public MalformedURLException(string? message, System.Exception? cause):
        base(message, cause) => _hasMessage = message != null;

    /// <summary>
    /// Example: a null cause passes a null message and leaves _hasMessage false, so Message is null
    /// rather than any base-class default.
    /// </summary>
    public MalformedURLException(System.Exception? cause):
        base(cause == null ? null : Lang.JThrowable.ToString(cause), cause) =>
        _hasMessage = cause != null;

    /// <summary>
    /// Hides the base text whenever no message was supplied, so callers see null exactly as they
    /// would for a message-less exception.
    /// </summary>
    public override string? Message {
        get => _hasMessage ? base.Message : null;
    }
}

/// <summary>URL related exception.</summary>
public class URISyntaxException: Exception
{
    /// <summary>
    /// Same null-message rule as MalformedURLException, but this type derives from Exception, so
    /// handlers that catch IOException do not receive it.
    /// </summary>
    readonly bool _hasMessage;

    public URISyntaxException(): base(null) {}

    public URISyntaxException(string? message):
        base(message) => _hasMessage = message != null;

    public URISyntaxException(string? message, System.Exception? cause):
        base(message, cause) => _hasMessage = message != null;

    public URISyntaxException(System.Exception? cause):
        base(cause == null ? null : Lang.JThrowable.ToString(cause), cause) =>
        _hasMessage = cause != null;

    public override string? Message {
        get => _hasMessage ? base.Message : null;
    }
}

/// <summary>URL related exception.</summary>
public class UnknownHostException: IOException
{
    /// <summary>
    /// Same null-message rule; as an IOException it is also caught by IOException handlers.
    /// </summary>
    readonly bool _hasMessage;

    public UnknownHostException(): base(null) {}

    public UnknownHostException(string? message):
        base(message) => _hasMessage = message != null;

    public UnknownHostException(string? message, System.Exception? cause):
        base(message, cause) => _hasMessage = message != null;

    public UnknownHostException(System.Exception? cause):
        base(cause == null ? null : Lang.JThrowable.ToString(cause), cause) =>
        _hasMessage = cause != null;

    public override string? Message {
        get => _hasMessage ? base.Message : null;
    }
}

/// <summary>URL related exception.</summary>
public class SocketTimeoutException: IOException
{
    /// <summary>
    /// Same null-message rule; as an IOException it is also caught by IOException handlers.
    /// </summary>
    readonly bool _hasMessage;

    public SocketTimeoutException(): base(null) {}

    public SocketTimeoutException(string? message):
        base(message) => _hasMessage = message != null;

    public SocketTimeoutException(string? message, System.Exception? cause):
        base(message, cause) => _hasMessage = message != null;

    public SocketTimeoutException(System.Exception? cause):
        base(cause == null ? null : Lang.JThrowable.ToString(cause), cause) =>
        _hasMessage = cause != null;

    public override string? Message {
        get => _hasMessage ? base.Message : null;
    }
}

/// <summary>URL related exception.</summary>
public class SocketException: IOException
{
    /// <summary>
    /// Same null-message rule; as an IOException it is also caught by IOException handlers.
    /// </summary>
    readonly bool _hasMessage;

    public SocketException(): base(null) {}

    public SocketException(string? message):
        base(message) => _hasMessage = message != null;

    public SocketException(string? message, System.Exception? cause):
        base(message, cause) => _hasMessage = message != null;

    public SocketException(System.Exception? cause):
        base(cause == null ? null : Lang.JThrowable.ToString(cause), cause) =>
        _hasMessage = cause != null;

    public override string? Message {
        get => _hasMessage ? base.Message : null;
    }
}

/// <summary>URL related exception.</summary>
public class ProtocolException: IOException
{
    /// <summary>
    /// Same null-message rule; as an IOException it is also caught by IOException handlers.
    /// </summary>
    readonly bool _hasMessage;

    public ProtocolException(): base(null) {}

    public ProtocolException(string? message):
        base(message) => _hasMessage = message != null;

    public ProtocolException(string? message, System.Exception? cause):
        base(message, cause) => _hasMessage = message != null;

    public ProtocolException(System.Exception? cause):
        base(cause == null ? null : Lang.JThrowable.ToString(cause), cause) =>
        _hasMessage = cause != null;

    public override string? Message {
        get => _hasMessage ? base.Message : null;
    }
}
