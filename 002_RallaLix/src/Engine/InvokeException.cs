/*
 * A RuntimeException subtype that can be built from either a message or a wrapped exception.
 */
using RallaLix.Java.Lang;

namespace RallaLix.Engine;

public class InvokeException : RuntimeException
{
  public InvokeException(string message)
    : base(message)
  {
  }

  public InvokeException(System.Exception e)
    : base(e)
  {
  }
}
