/*
 * Wraps a boxed number as a CSS value that prints it through a PrintWriter and compares and hashes
 * by that number.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Io;

namespace RallaLix.Engine.Css;

public class CSSNumber : CSSValue
{
    private object _number;

    public CSSNumber(object number)
    {
        _number = number;
    }

    public CSSNumber(int number)
    {
        // The int and double overloads box the primitive, so the field keeps an object like the
        // general constructor.
        _number = JInteger.ValueOf(number);
    }

    public CSSNumber(double number)
    {
        _number = JDouble.ValueOf(number);
    }

    public virtual object GetNumber()
    {
        return _number;
    }

    public override void Serialize(PrintWriter out_)
    {
        out_.Print(_number);
    }

    public override string ToString()
    {
        return JNumber.ToString(_number);
    }

    public override bool Equals(object? other)
    {
        // Requires the exact same runtime type, so a subclass instance is never equal to a plain
        // CSSNumber.
        if (other == null || JObject.GetType(other) != JObject.GetType((object)this))
        {
            return false;
        }

        return JNumber.Equals(((CSSNumber)other)._number, _number);
    }

    public override int GetHashCode()
    {
        // Hashes only the wrapped number, matching what Equals compares.
        return JObject.HashCodeOf(_number);
    }
}
