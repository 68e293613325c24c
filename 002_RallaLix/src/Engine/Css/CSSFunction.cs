using RallaLix.Java.Io;

namespace RallaLix.Engine.Css;

/// <summary>
/// A function value such as rgb(1, 2, 3) or calc(...): its name and its comma separated
/// parameters.
/// </summary>
public class CSSFunction : CSSValue
{
    public string ident;

    public CSSValue[] params_;

    public CSSFunction(string ident, CSSValue[] params_)
    {
        this.ident = ident;
        this.params_ = params_;
    }

    public static CSSFunction Calc(CSSValue[] params_)
    {
        return new CSSFunction("calc", params_);
    }

    public override void Serialize(PrintWriter out_)
    {
        out_.Print(ident);
        out_.Print('(');
        for (int i = 0; i < params_.Length; i++)
        {
            if (i > 0)
            {
                out_.Print(", ");
            }
            params_[i].Serialize(out_);
        }
        out_.Print(')');
    }
}
