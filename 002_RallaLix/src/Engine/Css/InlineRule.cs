using RallaLix.Java.Io;

namespace RallaLix.Engine.Css;

/// <summary>
/// Declarations without a selector: a style attribute, or the properties the cascade found for
/// one element.
/// </summary>
public class InlineRule : BaseRule
{
    public override void Serialize(PrintWriter out_)
    {
        SerializeProperties(out_, false);
    }
}
