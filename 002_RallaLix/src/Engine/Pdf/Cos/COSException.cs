using System;

namespace RallaLix.Engine.Pdf.Cos;

/// <summary>
/// Raised when a COS object or document cannot be read, built or written.
/// </summary>
public class COSException : Exception
{
  public COSException(string message) : base(message)
  {
  }

  public COSException(string message, Exception cause) : base(message, cause)
  {
  }
}
