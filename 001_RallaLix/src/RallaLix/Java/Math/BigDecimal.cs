/*
 * Arbitrary-precision decimal stored as an unscaled System.Numerics.BigInteger and an int scale,
 * where the value is intVal × 10^-scale, so 1.25 is (125, 2). Constructors parse or convert into
 * that pair. Add, Subtract and CompareTo first bring both operands to the larger scale through
 * Align. SetScale rounds by integer division under a RoundingMode, and ToPlainString and ToString
 * render the pair back to text. Instances are immutable and operations return new ones. Equality
 * is scale-sensitive, while CompareTo is not.
 */
using System.Globalization;
using ja;
using RallaLix.Java.Lang;
using RallaLix.Java.Text;
using NativeBigInteger = System.Numerics.BigInteger;

namespace RallaLix.Java.Math;

/// <summary>
/// Implements a decimal floating point number with arbitrary precision, 
/// mimicking Java's BigDecimal.
/// </summary>
public sealed class BigDecimal : Comparable<BigDecimal>
{
    public static readonly BigDecimal ZERO = new BigDecimal(NativeBigInteger.Zero, 0);
    public static readonly BigDecimal ONE = new BigDecimal(NativeBigInteger.One, 0);

    private readonly NativeBigInteger intVal;
    private readonly int scale;

    private BigDecimal(NativeBigInteger intVal, int scale)
    {
        this.intVal = intVal;
        this.scale = scale;
    }

    /// <summary>
    /// Accepts an optional sign, digits with at most one point, and an optional e/E exponent.
    /// Example "-1.23E2": the exponent is 2, the digits are "123", and the scale is 2 fractional
    /// digits minus 2, giving (-123, 0).
    /// </summary>
    public BigDecimal(string val)
    {
        string trimmed = val.Trim();
        int eIdx = trimmed.IndexOfAny(new[] { 'e', 'E' });
        int exp = 0;
        
        if (eIdx >= 0)
        {
            if (!int.TryParse(trimmed.Substring(eIdx + 1), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out exp))
                throw new NumberFormatException(Messages.P());
            trimmed = trimmed.Substring(0, eIdx);
        }

        bool isNeg = trimmed.StartsWith('-');
        // isNeg is read before the sign is stripped. A lone sign leaves no digits and fails the
        // check below.
        if (trimmed.StartsWith('-') || trimmed.StartsWith('+'))
            trimmed = trimmed.Substring(1);

        int dIdx = trimmed.IndexOf('.');
        string digits = dIdx >= 0 ? trimmed.Substring(0, dIdx) + trimmed.Substring(dIdx + 1) : trimmed;
        
        // Rejects an empty digit string, a second point and any non-ASCII-digit character. The
        // message includes the first offending character.
        if (digits.Length == 0 || !digits.All(char.IsAsciiDigit))
            throw new NumberFormatException(Messages.p() + 
                digits.FirstOrDefault(c => !char.IsAsciiDigit(c)) + Messages.Q());

        NativeBigInteger magnitude = NativeBigInteger.Parse(digits, CultureInfo.InvariantCulture);
        intVal = isNeg ? -magnitude : magnitude;
        // The scale can go negative, e.g. "5E3" gives (5, -3).
        scale = (dIdx < 0 ? 0 : trimmed.Length - dIdx - 1) - exp;
    }

    /// <summary>
    /// Parses the plain decimal text of the magnitude and re-applies the sign through the private
    /// constructor. The resulting scale follows the digits that DecimalFormat.ToPlainDecimalString
    /// emits.
    /// </summary>
    public BigDecimal(double val) : this(DecimalFormat.ToPlainDecimalString(System.Math.Abs(val)), val < 0) { }

    private BigDecimal(string s, bool neg) : this((neg ? "-" : "") + s) { }

    public BigDecimal(int val) : this(new NativeBigInteger(val), 0) { }
    public BigDecimal(long val) : this(new NativeBigInteger(val), 0) { }

    public static BigDecimal ValueOf(double val) => new BigDecimal(JavaFormat.Double(val));
    public static BigDecimal ValueOf(long val) => new BigDecimal(new NativeBigInteger(val), 0);
    public static BigDecimal ValueOf(long unscaledVal, int scale) => new BigDecimal(new NativeBigInteger(unscaledVal), scale);

    public int Scale() => scale;
    public int Signum() => intVal.Sign;
    public BigInteger UnscaledValue() => BigInteger.FromNative(intVal);
    public BigDecimal Abs() => new BigDecimal(NativeBigInteger.Abs(intVal), scale);
    public BigDecimal Negate() => new BigDecimal(-intVal, scale);

    /// <summary>
    /// Divides out factors of ten while lowering the scale, so (1200, 0) becomes (12, -2) and (150,
    /// 2) becomes (15, 1). Zero is returned as (0, 0) because the loop would never end on it.
    /// </summary>
    public BigDecimal StripTrailingZeros()
    {
        if (intVal.IsZero) return new BigDecimal(NativeBigInteger.Zero, 0);
        
        NativeBigInteger num = intVal;
        int s = scale;
        while (num % 10 == 0)
        {
            num /= 10;
            s--;
        }
        return new BigDecimal(num, s);
    }

    /// <summary>
    /// Multiplies the operand with the smaller scale by a power of ten so both share scale s. For
    /// example, (15, 1) and (25, 2) become 150 and 25 at scale 2.
    /// </summary>
    private static (NativeBigInteger, NativeBigInteger, int) Align(BigDecimal a, BigDecimal b)
    {
        int s = System.Math.Max(a.scale, b.scale);
        return (a.intVal * NativeBigInteger.Pow(10, s - a.scale),
                b.intVal * NativeBigInteger.Pow(10, s - b.scale), s);
    }

    /// <summary>
    /// The sum keeps the aligned scale: 1.5 + 0.25 gives (175, 2).
    /// </summary>
    public BigDecimal Add(BigDecimal o) { var (a, b, s) = Align(this, o); return new BigDecimal(a + b, s); }
    public BigDecimal Subtract(BigDecimal o) { var (a, b, s) = Align(this, o); return new BigDecimal(a - b, s); }
    /// <summary>
    /// Needs no alignment because the scales add: 1.5 × 0.25 gives (375, 3).
    /// </summary>
    public BigDecimal Multiply(BigDecimal o) => new BigDecimal(intVal * o.intVal, scale + o.scale);

    /// <summary>
    /// Compares numeric value, so 1.5 and 1.50 give 0 although Equals treats them as different.
    /// </summary>
    public int CompareTo(BigDecimal o) { var (a, b, _) = Align(this, o); return a.CompareTo(b); }

    /// <summary>
    /// With UNNECESSARY, a reduction that drops non-zero digits reaches the switch's default arm
    /// and throws ArithmeticException.
    /// </summary>
    public BigDecimal SetScale(int newScale) => SetScale(newScale, RoundingMode.UNNECESSARY);

    public BigDecimal SetScale(int newScale, RoundingMode mode)
    {
        if (newScale >= scale)
            return new BigDecimal(intVal * NativeBigInteger.Pow(10, newScale - scale), newScale);

        NativeBigInteger divisor = NativeBigInteger.Pow(10, scale - newScale);
        // DivRem truncates toward zero and r takes the sign of intVal, so q is already the DOWN
        // result.
        NativeBigInteger q = NativeBigInteger.DivRem(intVal, divisor, out NativeBigInteger r);

        if (!r.IsZero)
        {
            // cmp weighs the discarded part against one half by comparing 2|r| with the divisor.
            int cmp = (NativeBigInteger.Abs(r) * 2).CompareTo(divisor);
            bool doRound = mode switch
            {
                RoundingMode.UP => true,
                RoundingMode.DOWN => false,
                RoundingMode.CEILING => intVal.Sign > 0,
                RoundingMode.FLOOR => intVal.Sign < 0,
                RoundingMode.HALF_UP => cmp >= 0,
                RoundingMode.HALF_DOWN => cmp > 0,
                RoundingMode.HALF_EVEN => cmp > 0 || (cmp == 0 && !q.IsEven),
                _ => throw new System.ArithmeticException(Messages.q())
            };
            // Rounding moves q one step away from zero. For HALF_EVEN, (235, 2) to scale 1 gives q
            // = 23, r = 5 and cmp = 0; q is odd, so it becomes 24, which is 2.4.
            if (doRound) q += intVal.Sign;
        }
        return new BigDecimal(q, newScale);
    }

    public string ToPlainString()
    {
        string abs = NativeBigInteger.Abs(intVal).ToString(CultureInfo.InvariantCulture);
        string sign = intVal.Sign < 0 ? "-" : "";

        if (scale <= 0)
        {
            // A non-positive scale appends -scale zeros, so (12, -2) prints "1200". Zero prints as
            // "0" with no padding.
            return sign + abs + (intVal.IsZero ? "" : new string('0', -scale));
        }

        // Left-pads so at least one digit precedes the point: (5, 3) becomes "0005" and prints
        // "0.005".
        if (abs.Length <= scale) abs = new string('0', scale - abs.Length + 1) + abs;
        return sign + abs.Substring(0, abs.Length - scale) + "." + abs.Substring(abs.Length - scale);
    }

    public double DoubleValue() => double.Parse(ToPlainString(), CultureInfo.InvariantCulture);
    public float FloatValue() => float.Parse(ToPlainString(), CultureInfo.InvariantCulture);
    /// <summary>
    /// Truncates the fraction by dividing by 10^scale, or multiplies by 10^-scale when the scale is
    /// negative. The BigInteger-to-long conversion throws OverflowException when the integer part
    /// does not fit.
    /// </summary>
    public int IntValue() => (int)((long)(intVal / NativeBigInteger.Pow(10, System.Math.Max(0, scale)) * NativeBigInteger.Pow(10, System.Math.Max(0, -scale))));
    public long LongValue() => (long)(intVal / NativeBigInteger.Pow(10, System.Math.Max(0, scale)) * NativeBigInteger.Pow(10, System.Math.Max(0, -scale)));

    public override string ToString()
    {
        string abs = NativeBigInteger.Abs(intVal).ToString(CultureInfo.InvariantCulture);
        // adj is the exponent of the leading digit. Scientific form is used for a negative scale
        // or when adj is below -6: (5, 8) prints "5E-8" and (12, -2) prints "1.2E+3".
        long adj = -scale + (abs.Length - 1);
        if (scale >= 0 && adj >= -6) return ToPlainString();

        string sign = intVal.Sign < 0 ? "-" : "";
        string mant = abs.Length > 1 ? abs[0] + "." + abs.Substring(1) : abs;
        return sign + mant + "E" + (adj >= 0 ? "+" : "") + adj.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Both equality and the hash use intVal and scale, so (15, 1) and (150, 2) are not equal.
    /// </summary>
    public override bool Equals(object o) => o is BigDecimal b && b.scale == scale && b.intVal == intVal;
    public override int GetHashCode() => 31 * intVal.GetHashCode() + scale;
}
