/*
 * Floating-point PDF number, type code 8, printed through Commons.FormatDouble unless created with
 * Precise.
 */
using System;

namespace RallaLix.Engine.Pdf.Parser.Obj;

public sealed class Real : Number
{
    public readonly double value;

    private readonly bool precise;

    public Real(double value)
    {
        this.value = value;
        this.precise = false;
    }

    private Real(double value, bool precise)
    {
        this.value = value;
        this.precise = precise;
    }

    public static Real Precise(double value)
    {
        return new Real(value, true);
    }

    /// <summary>
    /// Rounded to six decimals with trailing zeros stripped: 1.23456789 prints 1.234568, 3.0 prints
    /// 3, and zero prints 0.0.
    /// </summary>
    public override string ToString()
    {
        if (precise)
        {
            string str = RallaLix.Java.Math.BigDecimal.ValueOf(RallaLix.Java.Lang.JMath.Rint(value * 1E6) / 1E6).StripTrailingZeros()
                .ToPlainString();
            if (!str.Equals("0"))
            {
                return str;
            }
            return "0.0";
        }
        return RallaLix.Engine.Util.Commons.FormatDouble(value);
    }

    /// <summary>
    /// Compares the stored doubles exactly, ignoring the precise flag.
    /// </summary>
    public override bool Equals(object? other)
    {
        if (!(other is Real))
        {
            return false;
        }
        return value == ((Real)other).value;
    }

    /// <summary>
    /// Hash follows the double value, matching Equals.
    /// </summary>
    public override int GetHashCode()
    {
        return RallaLix.Java.Lang.JDouble.GetHashCode(value);
    }

    public override int GetType()
    {
        return 8;
    }

    public override float GetValue()
    {
        return (float)value;
    }
}
