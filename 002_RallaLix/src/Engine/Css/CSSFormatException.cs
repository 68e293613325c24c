using System;

namespace RallaLix.Engine.Css;

/// <summary>
/// Thrown when a style cannot be read or applied.
/// </summary>
public class CSSFormatException : Exception
{
    public CSSFormatException(string message) : base(message)
    {
    }
}
