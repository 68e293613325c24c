using RallaLix.Java.Lang;

namespace RallaLix.Engine.Svg.Parser;

/// <summary>
/// Exception indicating that a problem occurred during parsing and
/// interpretation of an SVG file. This could be a malformed file, or one that
/// uses features that are not supported, ...
/// </summary>
public class SVGParseException : RuntimeException
{
    public SVGParseException(string s) : base(s)
    {
    }

    public SVGParseException(string s, System.Exception throwable) : base(s, throwable)
    {
    }

    /// <summary>
    /// Used by the parse and render entry points to wrap whatever was thrown, keeping it as the
    /// cause.
    /// </summary>
    public SVGParseException(System.Exception throwable) : base(throwable)
    {
    }
}
