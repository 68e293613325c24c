using RallaLix.Java.Io;

namespace RallaLix.Engine.Css;

/// <summary>
/// An @font-face rule.
/// </summary>
public class FontFaceRule : BaseRule
{
    public override void Serialize(PrintWriter out_)
    {
        out_.Println("@font-face {");
        // The properties go between the braces, with true here where an inline rule passes false.
        SerializeProperties(out_, true);
        out_.Println("}");
    }
}
