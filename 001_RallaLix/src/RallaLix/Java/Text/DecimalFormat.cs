using System.Numerics;
using RoundingMode = RallaLix.Java.Math.RoundingMode;

namespace RallaLix.Java.Text;

/// <summary>
/// Pattern-driven port of <c>java.text.DecimalFormat</c>. Supports the
/// grouping separator, fixed decimal precision, exponent absence,
/// and the half-even rounding default that
/// matches Java. The locale is reduced to a
/// <see cref="DecimalFormatSymbols"/> record so callers can pass in any
/// non-default symbols without the JVM locale machinery.
/// </summary>
public class DecimalFormat : Format
{
    /// <summary>
    /// Holds a private clone; the constructor, SetDecimalFormatSymbols and GetDecimalFormatSymbols
    /// all clone, so this formatter never shares its symbol object with a caller.
    /// </summary>
    private DecimalFormatSymbols symbols;
    private int minFraction = 0;
    private bool grouping;

    /// <summary>Default constructor using <c>"#,##0.###"</c> as the pattern.</summary>
    public DecimalFormat() : this("#,##0.###") {}

    /// <summary>Constructs with the given pattern and default symbols.</summary>
    public DecimalFormat(string pattern) : this(pattern, new DecimalFormatSymbols()) {}

    private int minInteger = 1;
    private int maxFraction = 3;
    private int groupingSize = 3;
    private string positivePrefix = "";
    private string positiveSuffix = "";
    private string negativePrefix = "-";
    private string negativeSuffix = "";
    private RoundingMode rounding = RoundingMode.HALF_EVEN;

    /// <summary>Constructs with an explicit pattern and symbol set.</summary>
    public DecimalFormat(string pattern, DecimalFormatSymbols symbols)
    {
        this.symbols = symbols.Clone();
        ApplyPattern(pattern);
    }

    /// <summary>
    /// Parses a Java-style pattern. Recognises the integer / fraction / grouping
    /// placeholders; literal prefix and suffix characters pass through with
    /// their quote marks removed.
    /// </summary>
    /// <param name="pattern">Format pattern.</param>
    public void ApplyPattern(string pattern)
    {
        // Patterns may have positive;negative subpatterns - we only honour the first.
        string positive = pattern.Split(';')[0];
        // The span runs from the first to the last placeholder character. For "$#,##0.00 USD" the
        // prefix is "$", the suffix is " USD" and the placeholders are "#,##0.00".
        int firstPlaceholder = positive.IndexOfAny(new[] { '#', '0', ',', '.' });
        int lastPlaceholder = positive.LastIndexOfAny(new[] { '#', '0', ',', '.' }) + 1;
        // With no placeholder, LastIndexOfAny gives -1, so lastPlaceholder is 0; this check throws
        // before either index is used.
        if (firstPlaceholder < 0)
        {
            throw new global::RallaLix.Java.Lang.IllegalArgumentException("No format placeholders in: " + pattern + global::ja.Messages.M());
        }
        positivePrefix = Quote(positive.Substring(0, firstPlaceholder));
        positiveSuffix = Quote(positive.Substring(lastPlaceholder, positive.Length - lastPlaceholder));
        // The negative affixes are always rebuilt from the positive ones, so "$#" formats -5 as
        // "-$5".
        negativePrefix = "-" + positivePrefix;
        negativeSuffix = positiveSuffix;
        string placeholders = positive.Substring(firstPlaceholder, lastPlaceholder - firstPlaceholder);
        int dot = placeholders.IndexOf('.');
        string integerPart = dot < 0 ? placeholders : placeholders.Substring(0, dot);
        string fractionPart = dot < 0 ? "" : placeholders.Substring(dot + 1);
        // Only the last comma sets the group size. Both "#,##0" and "#,##,##0" give 3.
        int comma = integerPart.LastIndexOf(',');
        grouping = comma >= 0;
        if (grouping)
        {
            groupingSize = integerPart.Length - comma - 1;
        }
        // Only '0' forces digits. "#,##0.###" gives minInteger 1, minFraction 0 and maxFraction 3.
        minInteger = integerPart.Count(c => c == '0');
        minFraction = fractionPart.Count(c => c == '0');
        maxFraction = fractionPart.Count(c => c == '0' || c == '#');
        if (dot >= 0 && !placeholders.Contains('0') && placeholders.Contains('#'))
        {
            // Java's lead rule: when the only digit placeholders are '#', the
            // format never *forces* a leading zero, so minInteger collapses to 1.
            if (integerPart.Contains('#'))
            {
                minInteger = 1;
            }
            else
            {
                // A pattern such as ".##" has no integer placeholder, so at least one fraction
                // digit is forced instead.
                minFraction = System.Math.Max(minFraction, 1);
            }
        }
    }

    private static string Quote(string s) => s.Replace("''", "\uffff")
                                              .Replace("'", "")
                                              .Replace("\uffff", "'");

    /// <summary>Sets the decimal-format symbols used for digit / separator output.</summary>
    /// <param name="s">New symbol set.</param>
    public void SetDecimalFormatSymbols(DecimalFormatSymbols s)
    {
        this.symbols = s.Clone();
    }

    /// <summary>Returns a copy of the active symbol set.</summary>
    public DecimalFormatSymbols GetDecimalFormatSymbols()
    {
        return symbols.Clone();
    }

    /// <summary>Sets the maximum number of fractional digits emitted.</summary>
    /// <param name="n">New maximum.</param>
    public void SetMaximumFractionDigits(int n)
    {
        // Negative input clamps to 0, and minFraction is pulled down so min never exceeds max.
        maxFraction = System.Math.Max(0, n);
        minFraction = System.Math.Min(minFraction, maxFraction);
    }

    /// <summary>Sets the minimum number of fractional digits emitted.</summary>
    /// <param name="n">New minimum.</param>
    public void SetMinimumFractionDigits(int n)
    {
        // Raising the minimum above the maximum lifts the maximum with it.
        minFraction = System.Math.Max(0, n);
        maxFraction = System.Math.Max(maxFraction, minFraction);
    }

    /// <summary>Sets the minimum number of integer digits emitted.</summary>
    /// <param name="n">New minimum.</param>
    public void SetMinimumIntegerDigits(int n)
    {
        minInteger = System.Math.Max(0, n);
    }

    /// <summary>Returns the effective maximum fraction digits.</summary>
    public int GetMaximumFractionDigits() => maxFraction;

    /// <summary>Returns the effective minimum fraction digits.</summary>
    public int GetMinimumFractionDigits() => minFraction;

    /// <summary>Toggles whether the integer part is grouped on the configured separator.</summary>
    /// <param name="used">True to enable grouping.</param>
    public void SetGroupingUsed(bool used)
    {
        grouping = used;
    }

    /// <summary>Sets the digit count between grouping separators.</summary>
    /// <param name="n">New grouping size.</param>
    public void SetGroupingSize(int n)
    {
        // This value is not checked. A size of zero or less turns off separator insertion in
        // Format.
        groupingSize = n;
    }

    /// <summary>Sets the rounding strategy used when the formatted value has too many fraction digits.</summary>
    /// <param name="mode">Java rounding mode.</param>
    public void SetRoundingMode(RoundingMode mode)
    {
        rounding = mode;
    }

    /// <summary>Overrides the prefix emitted for non-negative values.</summary>
    public void SetPositivePrefix(string s)
    {
        positivePrefix = s;
    }

    /// <summary>Overrides the prefix emitted for negative values (default <c>"-"</c> preceding any prior positive prefix).</summary>
    public void SetNegativePrefix(string s)
    {
        negativePrefix = s;
    }

    /// <summary>
    /// Formats a boxed Java number - <see cref="Double"/>, <see cref="Single"/>,
    /// <see cref="Int64"/>, <see cref="Int32"/>, <see cref="Int16"/>, <see cref="SByte"/>,
    /// or <see cref="global::RallaLix.Java.Math.BigDecimal"/> - by dispatching to the
    /// matching typed overload, throwing
    /// <see cref="global::RallaLix.Java.Lang.IllegalArgumentException"/> for any other type.
    /// </summary>
    /// <param name="obj">Boxed Java number.</param>
    /// <returns>Formatted string.</returns>
    public override string Format_(object obj)
    {
        // Any other type, including null, byte, decimal and BigInteger, throws. BigDecimal passes
        // its sign separately and its magnitude as plain digits.
        return obj switch
        {
            double d => Format(d),
            float f => Format(f),
            long l => Format(l),
            int i => Format(i),
            short s => Format(s),
            sbyte b => Format(b),
            global::RallaLix.Java.Math.BigDecimal bd => Format(bd.Signum() < 0, bd.Abs().ToPlainString()),
            _ => throw new global::RallaLix.Java.Lang.IllegalArgumentException("Cannot format ")
        };
    }

    /// <summary>Formats a Java <c>long</c> with the active pattern and rounding mode.</summary>
    /// <param name="v">Raw value.</param>
    /// <returns>Formatted string.</returns>
    public string Format(long v)
    {
        bool neg = v < 0;
        // Math.Abs throws OverflowException on long.MinValue, so that value's magnitude is written
        // out as a literal.
        return Format(neg, v == long.MinValue ? "9223372036854775808" : System.Math.Abs(v).ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>Formats a Java <c>double</c>, including NaN/Infinity special cases.</summary>
    /// <param name="v">Raw value.</param>
    /// <returns>Formatted string.</returns>
    public string Format(double v)
    {
        if (double.IsNaN(v))
        {
            return symbols.GetNaN();
        }
        // Negative zero counts as negative, so -0.0 takes the negative prefix.
        bool neg = v < 0 || (v == 0.0 && double.IsNegative(v));
        if (double.IsInfinity(v))
        {
            return (neg ? negativePrefix : positivePrefix) + symbols.GetInfinity() + (neg ? negativeSuffix : positiveSuffix);
        }
        // The exact binary value is rounded, not the shortest round-trip text. 2.675 is stored
        // just below 2.675, so with two fraction digits it gives "2.67".
        return Format(neg, ToPlainDecimalString(System.Math.Abs(v)));
    }

    /// <summary>
    /// Renders |value| as its exact decimal expansion without falling back
    /// to scientific notation. Doubles are dyadic so the expansion has at most
    /// ~1075 fractional digits - exact output, not an approximation.
    /// </summary>
    internal static string ToPlainDecimalString(double v)
    {
        if (v == 0.0)
        {
            return "0";
        }
        long bits = BitConverter.DoubleToInt64Bits(v);
        // These are the biased exponent and the 52 stored mantissa bits.
        int exp = (int)((bits >> 52) & 0x7FF);
        long mant = bits & 0xFFFFFFFFFFFFFL;
        // For subnormals the exponent is taken as 1 and there is no hidden bit.
        if (exp == 0)
        {
            exp = 1;
        }
        else
        {
            mant |= 1L << 52;
        }
        exp -= 1075; // remove the IEEE-754 excess and the 2^52 mantissa scale factor
        System.Numerics.BigInteger m = mant;
        if (exp >= 0)
        {
            return (m << exp).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        // v = mant / 2^(-exp) = mant * 5^(-exp) / 10^(-exp).
        string digits = (m * BigInteger.Pow(5, -exp)).ToString(System.Globalization.CultureInfo.InvariantCulture);
        // Example: for 0.5, exp is -53 and the digits are 5 followed by 52 zeros, 53 characters in
        // all. Padding adds one leading zero, giving "0.5000..." and then "0.5".
        int fracDigits = -exp;
        if (digits.Length <= fracDigits)
        {
            digits = new string('0', fracDigits - digits.Length + 1) + digits;
        }
        string intPart = digits.Substring(0, digits.Length - fracDigits);
        string fracPart = digits.Substring(digits.Length - fracDigits);
        // A '.' is always present here, so TrimEnd('0') only strips fraction zeros. For 4.0,
        // "4.000..." becomes "4." and then "4".
        return (intPart + "." + fracPart).TrimEnd('0').TrimEnd('.');
    }

    private string Format(bool negative, string rawNumber)
    {
        string integer;
        string fraction;
        int dot = rawNumber.IndexOf('.');
        if (dot < 0)
        {
            integer = rawNumber;
            fraction = "";
        }
        else
        {
            integer = rawNumber.Substring(0, dot);
            fraction = rawNumber.Substring(dot + 1);
        }
        if (fraction.Length > maxFraction)
        {
            string kept = fraction.Substring(0, maxFraction);
            string dropped = fraction.Substring(maxFraction);
            // The last kept digit is taken from integer+kept, so parity is still known when
            // maxFraction is 0.
            bool shouldIncrement = ShouldIncrement(integer + kept, dropped, negative);
            fraction = kept;
            if (shouldIncrement)
            {
                // The increment runs over the joined digits so a carry crosses the decimal point.
                // With max 1, "9.99" gives "999", then "1000", so integer "10" and fraction "0".
                string rounded = Increment(integer + fraction);
                integer = rounded.Substring(0, rounded.Length - fraction.Length);
                fraction = fraction.Length == 0 ? "" : rounded.Substring(rounded.Length - fraction.Length);
                // An empty integer part, as in raw text starting with '.', is shown as "0".
                if (integer.Length == 0)
                {
                    integer = "0";
                }
            }
        }
        // Trailing zeros are dropped and then padded back to minFraction. With "0.00", 1.5 gives
        // "1.50".
        fraction = fraction.TrimEnd('0');
        if (fraction.Length < minFraction)
        {
            fraction = fraction.PadRight(minFraction, '0');
        }
        integer = integer.TrimStart('0');
        if (integer.Length < minInteger)
        {
            integer = integer.PadLeft(minInteger, '0');
        }
        // With minInteger 0, zero would otherwise render as an empty string.
        if (integer.Length == 0 && fraction.Length == 0)
        {
            integer = "0";
        }
        var sb = new System.Text.StringBuilder();
        for (int i = 0; i < integer.Length; i++)
        {
            // A separator goes where the count of remaining digits is a multiple of the group
            // size. "1234567" gives "1,234,567".
            if (grouping && groupingSize > 0 && i > 0 && (integer.Length - i) % groupingSize == 0)
            {
                sb.Append(symbols.GetGroupingSeparator());
            }
            // Output digits are offset from the zero digit, so other digit sets work. Input must
            // hold only ASCII '0'-'9'.
            sb.Append((char)(symbols.GetZeroDigit() + (integer[i] - '0')));
        }
        if (fraction.Length > 0)
        {
            sb.Append(symbols.GetDecimalSeparator());
            foreach (char d in fraction)
            {
                sb.Append((char)(symbols.GetZeroDigit() + (d - '0')));
            }
        }
        if (negative)
        {
            return negativePrefix + sb + negativeSuffix;
        }
        return positivePrefix + sb + positiveSuffix;
    }

    private bool ShouldIncrement(string integer, string dropped, bool negative)
    {
        // If every dropped digit is zero the value is exact, so no mode rounds it, including UP
        // and CEILING.
        if (!dropped.Any(c => c != '0'))
        {
            return false;
        }
        int firstDigit = dropped[0] - '0';
        bool onlyFiveStart = firstDigit == 5 && dropped.Substring(1).All(c => c == '0');
        // An empty digit string counts as an even last digit.
        int lastKept = integer.Length == 0 ? 0 : integer[^1] - '0';
        // The rules work on the magnitude. CEILING bumps only positives, FLOOR only negatives.
        // HALF_EVEN turns 0.125 into 0.12 and 0.375 into 0.38 at two digits. Other modes round
        // half up.
        return rounding switch
        {
            RoundingMode.HALF_EVEN => firstDigit > 5 || (firstDigit == 5 && (!onlyFiveStart || lastKept % 2 == 1)),
            RoundingMode.HALF_UP => firstDigit >= 5,
            RoundingMode.HALF_DOWN => firstDigit > 5 || (firstDigit == 5 && !onlyFiveStart),
            RoundingMode.UP => true,
            RoundingMode.DOWN => false,
            RoundingMode.CEILING => negative == false,
            RoundingMode.FLOOR => negative,
            _ => firstDigit >= 5
        };
    }

    private static string Increment(string digits)
    {
        char[] chars = digits.ToCharArray();
        for (int i = chars.Length - 1; i >= 0; i--)
        {
            if (chars[i] == '9')
            {
                chars[i] = '0';
            }
            else
            {
                chars[i]++;
                return new string(chars);
            }
        }
        // All nines carry out into a new digit: "999" becomes "1000".
        return "1" + new string(chars);
    }

    /// <summary>Parses a value using the active grouping/decimal separators; integer-only inputs return <c>long</c>.</summary>
    /// <param name="text">Source string.</param>
    /// <returns>Boxed numeric value.</returns>
    /// <exception cref="global::RallaLix.Java.Text.ParseException">Input cannot be parsed.</exception>
    public object Parse(string text)
    {
        // Lenient: accept Java's grouping and decimal symbols plus plain ASCII;
        // feed .NET invariant so digit handling is culture-independent.
        string normalized = text.Trim().Replace(symbols.GetGroupingSeparator().ToString(), "")
                                 .Replace(symbols.GetDecimalSeparator(), '.');
        // Grouping is removed before the decimal separator is swapped, so symbols like '.'
        // grouping with ',' decimals still parse. Float style allows a sign, whitespace and an
        // exponent.
        if (double.TryParse(normalized, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d))
        {
            // A long is returned only for integral text with no '.' or exponent. The 9.2e18 bound
            // keeps the cast within long range. "12,345" gives 12345L, while "1.0" gives a double.
            return d == System.Math.Floor(d) && System.Math.Abs(d) < 9.2e18 && !normalized.Contains('.') && !normalized.Contains('e') && !normalized.Contains('E')
                ? (long)d
                : d;
        }
        // The error offset is always 0.
        throw new global::RallaLix.Java.Text.ParseException("Unparseable number: " + text + global::ja.Messages.M(), 0);
    }
}
