using System;

namespace RallaLix.Java.Lang.Reflect;

/// <summary>
/// JDK <c>java.lang.reflect.InvocationTargetException</c>: wraps the exception a reflectively
/// invoked member threw. <see cref="Method.Invoke"/> and <see cref="Constructor.NewInstance"/>
/// raise it when the invoked member throws.
/// </summary>
public class InvocationTargetException : ReflectiveOperationException
{
    /// <summary>
    /// Decides whether Message is exposed; a null message given to a constructor stays null instead
    /// of inheriting a default text.
    /// </summary>
    private readonly bool causeAsMessage;

    public InvocationTargetException() : base((string?)null)
    {
    }

    public InvocationTargetException(string? message) : base(message)
    {
        causeAsMessage = message is not null;
    }

    public InvocationTargetException(string? message, Exception? cause) : base(message, cause)
    {
        causeAsMessage = message is not null;
    }

    /// <summary>
    /// With a cause, the message is the cause's string form, so the wrapped error stays readable on
    /// its own.
    /// </summary>
    public InvocationTargetException(Exception? cause)
        : base(cause is null ? null : JThrowable.ToString(cause), cause)
    {
        causeAsMessage = cause is not null;
    }

    /// <summary>
    /// Hides the base class's default message when no message or cause was supplied.
    /// </summary>
    public override string? Message => causeAsMessage ? base.Message : null;
}
