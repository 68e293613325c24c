/*
 * A RuntimeException whose Message is null unless a message or a cause was supplied; otherwise it
 * is whatever the base class reports.
 */
using System;
using RallaLix.Java.Lang;

namespace RallaLix.Java.Io
{
  public class UncheckedIOException : RuntimeException
  {
    private readonly bool _hasMessage;

    public UncheckedIOException() : base((string) null)
    {
    }

    public UncheckedIOException(String message) : base(message)
    {
      _hasMessage = message != null;
    }

    public UncheckedIOException(String message, Exception cause) : base(message, cause)
    {
      _hasMessage = message != null;
    }

    /// <summary>
    /// With only a cause, the text comes from JThrowable.ToString(cause).
    /// </summary>
    public UncheckedIOException(Exception cause) : base(cause == null ? null : JThrowable.ToString(cause), cause)
    {
      _hasMessage = cause != null;
    }

    public override String Message => _hasMessage ? base.Message : null;
  }
}
