using RallaLix.Java.Io;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Css;

/// <summary>
/// A colour written as #rgb or #rrggbb, kept as a packed 0xRRGGBB integer.
/// </summary>
public class CSSRGBColor : CSSValue
{
    public int rgb;

    public CSSRGBColor(int rgb)
    {
        this.rgb = rgb;
    }

    public override void Serialize(PrintWriter out_)
    {
        string hex = JInteger.ToHexString(rgb & 0xFFFFFF);
        out_.Print('#');
        for (int i = JString.Length(hex); i < 6; i++)
        {
            out_.Print('0');
        }
        out_.Print(hex);
    }
}
