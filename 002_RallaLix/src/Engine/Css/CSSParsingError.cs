namespace RallaLix.Engine.Css;

/// <summary>
/// A problem found while parsing a style sheet. The parser goes on after it; the errors are
/// collected and read afterwards.
/// </summary>
public class CSSParsingError
{
    private string message;

    public CSSParsingError(string message)
    {
        this.message = message;
    }

    /// <summary>
    /// The message, prefixed by the given description of where the style came from.
    /// </summary>
    public virtual string GetMessage(string source)
    {
        return source == null ? message : source + ": " + message;
    }

    public override string ToString()
    {
        return message;
    }
}
