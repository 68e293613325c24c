using RallaLix.Java.Io;

namespace RallaLix.Engine.Css;

/// <summary>
/// A quoted string value; the text is kept without its quotes.
/// </summary>
public class CSSQuotedString : CSSValue
{
    private string text;

    public CSSQuotedString(string text)
    {
        this.text = text;
    }

    public virtual string GetText()
    {
        return text;
    }

    public override void Serialize(PrintWriter out_)
    {
        out_.Print('"');
        out_.Print(text);
        out_.Print('"');
    }
}
