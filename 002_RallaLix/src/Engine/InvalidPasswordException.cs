/*
 * An IOException subtype whose only addition is a constructor that passes a message to the base.
 */
using System.IO;

namespace RallaLix.Engine;

public class InvalidPasswordException : IOException
{
  public InvalidPasswordException(string message)
    : base(message)
  {
  }
}
