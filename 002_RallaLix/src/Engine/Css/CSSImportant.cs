using RallaLix.Java.Io;

namespace RallaLix.Engine.Css;

/// <summary>
/// A declared value marked !important.
/// </summary>
public class CSSImportant : CSSValue
{
    private object value;

    /// <summary>
    /// The value is a CSSValue as parsed, or whatever the value normalizer made of it.
    /// </summary>
    public CSSImportant(object value)
    {
        this.value = value;
    }

    public virtual object GetValue()
    {
        return value;
    }

    public override void Serialize(PrintWriter out_)
    {
        out_.Print(value);
        out_.Print(" !important");
    }
}
