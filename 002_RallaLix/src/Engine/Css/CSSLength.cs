using RallaLix.Java.Io;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Css;

/// <summary>
/// A number with a unit, such as 12px, 1.5em or 50%.
/// </summary>
public class CSSLength : CSSValue
{
    private double value;

    private string unit;

    public CSSLength(double value, string unit)
    {
        this.value = value;
        this.unit = unit;
    }

    public virtual double GetValue()
    {
        return value;
    }

    public virtual string GetUnit()
    {
        return unit;
    }

    /// <summary>
    /// Whole values are written without a fraction, so 12px stays "12px".
    /// </summary>
    public override void Serialize(PrintWriter out_)
    {
        if (value == (long)value)
        {
            out_.Print(JLong.ToString((long)value));
        }
        else
        {
            out_.Print(JDouble.ToString(value));
        }
        out_.Print(unit);
    }

    public override bool Equals(object other)
    {
        if (!(other is CSSLength))
        {
            return false;
        }
        CSSLength o = (CSSLength)other;
        return o.value == value && JString.Equals(o.unit, unit);
    }

    public override int GetHashCode()
    {
        return JDouble.HashCode(value) + 3 * JObject.HashCodeOf(unit);
    }
}
