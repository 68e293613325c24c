using RallaLix.Java.Io;

namespace RallaLix.Engine.Css;

/// <summary>
/// A value that was not written but implied, such as a part left out of a shorthand. It stands
/// for the value it wraps and is passed on unchanged.
/// </summary>
public class CSSImpliedValue : CSSValue
{
    private CSSValue value;

    public CSSImpliedValue(CSSValue value)
    {
        this.value = value;
    }

    public override void Serialize(PrintWriter out_)
    {
        value.Serialize(out_);
    }
}
