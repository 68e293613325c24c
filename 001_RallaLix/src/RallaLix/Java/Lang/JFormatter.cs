/*
 * Implements printf-style formatting: Format scans the format string left to right, copies plain
 * characters, and parses each '%' specifier into an optional argument index, flags, width,
 * precision and a conversion character. Convert renders the chosen argument for that conversion,
 * and Pad then applies the width to the result. The 'n' and '%' conversions are handled inside
 * Format and take no argument. TryToDecimal supports Convert's '%f' path.
 */
using System;
using ja;

namespace RallaLix.Java.Lang;

/// <summary>Java <c>java.util.Formatter</c>-compatible formatting used by <c>JString.Format</c>.
/// Supports the conversions <c>%s %S %b %B %c %h %d %x %o %X %f %e %E %g %G %% %n</c> plus explicit argument
/// indexes, flags, widths and precisions. <c>%f</c> rounds half away from zero at the requested precision,
/// matching <c>BigDecimal</c> <c>HALF_UP</c>.</summary>
public static class JFormatter
{
    /// <summary>Formats a string in a printf-compatible way.</summary>
    public static string Format(RallaLix.Java.Util.Locale locale, string format, object[] args)
    {
        System.Text.StringBuilder buf = new System.Text.StringBuilder(format.Length + 16);
        // Only specifiers without an explicit index advance this counter, so in "%2$s %s" the
        // second specifier reads args[0].
        int argIdx = 0;
        int i = 0;
        while (i < format.Length)
        {
            char c = format[i];
            if (c != '%')
            {
                buf.Append(c);
                ++i;
                continue;
            }
            int pos = i + 1;
            int index = -1;
            // Optional "<argument_index>$".
            int numEnd = pos;
            // Digits count as an argument index only when a '$' follows them. In "%05d" no '$'
            // follows "05", so pos stays put and the flag loop sees the '0'.
            while (numEnd < format.Length && char.IsAsciiDigit(format[numEnd]))
            {
                ++numEnd;
            }
            if (numEnd < format.Length && format[numEnd] == '$' && numEnd > pos)
            {
                // Indexes in the format are 1-based, so "%1$s" selects args[0].
                index = System.Int32.Parse(format.AsSpan(pos, numEnd - pos), System.Globalization.CultureInfo.InvariantCulture) - 1;
                pos = numEnd + 1;
            }
            string flags = Messages.O();
            // Any run of characters found in the Messages.cW() set is collected as flags, in the
            // order written.
            while (pos < format.Length && Messages.cW().IndexOf(format[pos]) >= 0)
            {
                flags += format[pos++];
            }
            int width = -1;
            int widthEnd = pos;
            while (widthEnd < format.Length && char.IsAsciiDigit(format[widthEnd]))
            {
                ++widthEnd;
            }
            if (widthEnd > pos)
            {
                width = System.Int32.Parse(format.AsSpan(pos, widthEnd - pos), System.Globalization.CultureInfo.InvariantCulture);
                pos = widthEnd;
            }
            int precision = -1;
            // A '.' with no digits after it gives precision 0, not -1.
            if (pos < format.Length && format[pos] == '.')
            {
                ++pos;
                int precisionEnd = pos;
                while (precisionEnd < format.Length && char.IsAsciiDigit(format[precisionEnd]))
                {
                    ++precisionEnd;
                }
                precision = precisionEnd > pos
                    ? System.Int32.Parse(format.AsSpan(pos, precisionEnd - pos), System.Globalization.CultureInfo.InvariantCulture)
                    : 0;
                pos = precisionEnd;
            }
            // A specifier that runs to the end of the format with no conversion character throws,
            // quoting the rest of the format from its '%'.
            if (pos >= format.Length)
            {
                throw new IllegalArgumentException(Messages.cw() + format.Substring(i) + Messages.cX());
            }
            char conversion = format[pos];
            // i moves past the conversion before any branch, so each 'continue' below resumes
            // after the specifier.
            i = pos + 1;
            if (conversion == 'n')
            {
                buf.Append(System.Environment.NewLine);
                continue;
            }
            if (conversion == '%')
            {
                // The literal '%' still honours width and the '-' and '0' flags.
                buf.Append(Pad(Messages.cx(), flags, width));
                continue;
            }
            object arg;
            if (index < 0)
            {
                if (argIdx >= args.Length)
                {
                    throw new IllegalArgumentException(Messages.cY() + conversion + '\'');
                }
                arg = args[argIdx++];
            }
            else
            {
                if (index >= args.Length)
                {
                    throw new IllegalArgumentException(Messages.cY() + (index + 1) + Messages.cy());
                }
                arg = args[index];
            }
            // Pad runs on the converted text, so width counts any sign, prefix or grouping that
            // Convert added.
            string formatted = Convert(arg, conversion, flags, precision);
            buf.Append(Pad(formatted, flags, width));
        }
        return buf.ToString();
    }

    private static string Pad(string value, string flags, int width)
    {
        // A missing width (-1) or a value that already fills the width returns the text unchanged;
        // Pad never truncates.
        if (width <= value.Length)
        {
            return value;
        }
        // '-' is checked before '0', so when both are given the value is left-justified with
        // spaces.
        if (flags.Contains('-'))
        {
            return value.PadRight(width);
        }
        if (flags.Contains('0'))
        {
            // Keep a leading sign before the zero padding.
            int signLen = value.Length > 0 && (value[0] == '-' || value[0] == '+') ? 1 : 0;
            // Example: "-42" at width 6 becomes "-" + "000" + "42" = "-00042".
            return value.Substring(0, signLen) + new string('0', width - value.Length) + value.Substring(signLen);
        }
        return value.PadLeft(width);
    }

    private static string Convert(object arg, char conversion, string flags, int precision)
    {
        System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
        switch (conversion)
        {
            case 's':
            case 'S':
                // Precision truncates the text before '%S' upper-cases it.
                string text = arg == null ? Messages.aW() : JObject.ToString(arg);
                if (precision >= 0 && precision < text.Length)
                {
                    text = text.Substring(0, precision);
                }
                return conversion == 'S' ? text.ToUpperInvariant() : text;
            case 'b':
            case 'B':
                // A null argument gives Messages.BM(), a bool picks by its value, and any other
                // non-null argument gives the same text as true.
                string boolValue = arg == null
                    ? Messages.BM()
                    : (arg is bool flag ? (flag ? Messages.Bm() : Messages.BM()) : Messages.Bm());
                return conversion == 'B' ? boolValue.ToUpperInvariant() : boolValue;
            case 'c':
                // An Int32 argument is treated as a Unicode code point; anything else goes through
                // JObject.ToString.
                return arg is System.Int32 cp ? System.Char.ConvertFromUtf32(cp) : JObject.ToString(arg);
            case 'h':
                // Casting the hash to unsigned prints negative hashes as their 32-bit pattern
                // without a minus sign.
                return arg == null ? Messages.aW() : ((System.UInt32)JObject.HashCode(arg)).ToString(Messages.ce());
            case 'd':
            {
                if (arg == null)
                {
                    return Messages.aW();
                }
                long n = System.Convert.ToInt64(arg, ci);
                string digits = flags.Contains(',')
                    ? n.ToString(Messages.cZ(), ci)
                    : n.ToString(ci);
                // '+' takes precedence over ' '; negative numbers already carry their own '-'.
                if (n >= 0 && flags.Contains('+'))
                {
                    digits = Messages.S() + digits;
                }
                else if (n >= 0 && flags.Contains(' '))
                {
                    digits = Messages.BH() + digits;
                }
                return digits;
            }
            case 'x':
            case 'X':
            case 'o':
            {
                if (arg == null)
                {
                    return Messages.aW();
                }
                // Casting to an unsigned type of the same width prints negative values as their
                // bit pattern at that width, so (short)-1 shows four hex digits rather than
                // sixteen.
                string hex = arg switch
                {
                    System.Int32 i => conversion == 'o' ? System.Convert.ToString(i, 8) : ((System.UInt32)i).ToString(Messages.ce()),
                    System.Int64 l => conversion == 'o' ? System.Convert.ToString(l, 8) : ((System.UInt64)l).ToString(Messages.ce()),
                    System.Int16 s16 => conversion == 'o' ? System.Convert.ToString((System.UInt16)s16, 8) : ((System.UInt16)s16).ToString(Messages.ce()),
                    System.SByte sb => conversion == 'o' ? System.Convert.ToString((System.Byte)sb, 8) : ((System.Byte)sb).ToString(Messages.ce()),
                    _ => System.Convert.ToInt64(arg, ci).ToString(Messages.ce()),
                };
                if (flags.Contains('#'))
                {
                    // With '#', a prefix chosen by the conversion is prepended before
                    // upper-casing, so '%#X' upper-cases the prefix too.
                    hex = (conversion == 'o' ? Messages.n() : Messages.cz()) + hex;
                }
                return conversion == 'X' ? hex.ToUpperInvariant() : hex;
            }
            case 'f':
            case 'e':
            case 'E':
            case 'g':
            case 'G':
            {
                if (arg == null)
                {
                    return Messages.aW();
                }
                // NaN and infinities return early and skip precision, so '%.2f' on NaN still gives
                // Messages.ap().
                double value = System.Convert.ToDouble(arg, ci);
                if (System.Double.IsNaN(value))
                {
                    return Messages.ap();
                }
                if (System.Double.IsInfinity(value))
                {
                    // The '+' flag only changes positive infinity; the ' ' flag is not applied
                    // here.
                    return value > 0 ? (flags.Contains('+') ? Messages.cI() : Messages.cg()) : Messages.ci();
                }
                // With no precision given, six digits are used, as in Java.
                int prec = precision < 0 ? 6 : precision;
                string result;
                if (conversion == 'f')
                {
                    // Half-up rounding through decimal where the value fits; larger values fall back to
                    // the double's own fixed-point formatting.
                    result = System.Math.Abs(value) < 7.9e27d && TryToDecimal(value, out decimal dec)
                        ? System.Decimal.Round(dec, System.Math.Min(prec, 28), System.MidpointRounding.AwayFromZero)
                            .ToString((flags.Contains(',') ? Messages.cZ() : Messages.n()) + (prec > 0 ? Messages.R() + new string('0', prec) : Messages.O()), ci)
                        : value.ToString(Messages.DA() + prec, ci);
                }
                else if (conversion == 'E' || conversion == 'e')
                {
                    // The pattern is assembled from Messages pieces, with one '0' per requested
                    // fraction digit after the point.
                    result = value.ToString((prec > 0 ? Messages.Da() + new string('0', prec) : Messages.n()) + Messages.DB(), ci);
                    if (conversion == 'E')
                    {
                        result = result.ToUpperInvariant();
                    }
                }
                else
                {
                    // '%g' treats precision 0 as 1.
                    if (prec == 0)
                    {
                        prec = 1;
                    }
                    double magnitude = System.Math.Abs(value);
                    // Scientific form is used below 1e-4 or at or above 10^prec. Otherwise, for
                    // 123.456 at precision 6, exponent = floor(2.09) + 1 = 3, and the recursive
                    // '%f' call uses 6 - 3 = 3 decimals, giving "123.456".
                    if (magnitude != 0 && (magnitude < 1e-4 || magnitude >= System.Math.Pow(10, prec)))
                    {
                        result = value.ToString((prec > 1 ? Messages.Da() + new string('0', prec - 1) : Messages.n()) + Messages.DB(), ci);
                    }
                    else
                    {
                        // Zero has no logarithm, so it is given exponent 1, which leaves prec - 1
                        // decimals.
                        int exponent = magnitude == 0 ? 1 : ((int)System.Math.Floor(System.Math.Log10(magnitude)) + 1);
                        // '+' and ' ' are removed for the recursive call so that the sign is added
                        // only once, below.
                        result = Convert(value, 'f', flags.Replace("+", string.Empty).Replace(" ", string.Empty), System.Math.Max(0, prec - exponent));
                    }
                    if (conversion == 'G')
                    {
                        result = result.ToUpperInvariant();
                    }
                }
                // The sign flags apply to every floating conversion here; value >= 0 includes
                // zero.
                if (value >= 0 && flags.Contains('+'))
                {
                    result = Messages.S() + result;
                }
                else if (value >= 0 && flags.Contains(' '))
                {
                    result = Messages.BH() + result;
                }
                return result;
            }
        }
        // Conversions not listed above throw, quoting the conversion character.
        throw new IllegalArgumentException(Messages.Db() + conversion + '\'');
    }

    /// <summary>
    /// Converts through a formatted string rather than a direct cast, and parses with the invariant
    /// culture.
    /// </summary>
    private static bool TryToDecimal(double value, out decimal result)
    {
        try
        {
            result = System.Decimal.Parse(value.ToString(Messages.DC(), System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            return true;
        }
        catch (System.OverflowException)
        {
            // Only OverflowException is caught; a false result sends '%f' to the double's own
            // fixed-point formatting.
            result = 0;
            return false;
        }
    }
}
