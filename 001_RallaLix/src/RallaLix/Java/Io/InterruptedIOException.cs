/*
 * An IOException that reports a null Message unless a message or a cause was supplied, rather than
 * the default text of System.Exception.
 */
using System;
using RallaLix.Java.Lang;

namespace RallaLix.Java.Io
{
  public class InterruptedIOException : System.IO.IOException
  {
    private readonly bool _hasMessage;

    public InterruptedIOException() : base(null)
    {
    }

    public InterruptedIOException(String message) : base(message)
    {
      _hasMessage = message != null;
    }

    public InterruptedIOException(String message, Exception cause) : base(message, cause)
    {
      _hasMessage = message != null;
    }

    /// <summary>
    /// A cause on its own supplies the message through JThrowable.ToString.
    /// </summary>
    public InterruptedIOException(Exception cause) : base(
      cause == null ? null : JThrowable.ToString(cause),
      cause)
    {
      _hasMessage = cause != null;
    }

    public override String Message => _hasMessage ? base.Message : null;
  }
}
