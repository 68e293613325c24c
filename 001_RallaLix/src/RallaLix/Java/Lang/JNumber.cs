/*
 * Static helpers that reproduce Java's boxed-number classes over C# primitives: parsing,
 * formatting, comparison, hashing and bit tricks. Integer parsing for int, short and byte all goes
 * through JLong.ParseLong, and ParseLongInRange then checks the narrower type's bounds before
 * casting. Float and double parsing share JDouble.ParseFloatingPoint, with a flag that asks for
 * float rounding. JNumber switches on the runtime type of a boxed value to pick a conversion, uses
 * JavaCast for floating-to-integer truncation, and throws NullReferenceException for null inputs.
 * None of the helpers keep mutable state; Package alone holds an instance field.
 */
using System;
using System.Linq;

namespace RallaLix.Java.Lang;

public static class JInteger
{
    public const int MAX_VALUE = 0x7fffffff;
    public const int MIN_VALUE = unchecked((int)0x80000000);
    public const int SIZE = 32;
    public const int BYTES = SIZE / 8;

    public static int? ValueOf(int i) => i;
    public static int? ValueOf(string s) => ParseInt(s);
    public static int? ValueOf(string s, int radix) => ParseInt(s, radix);

    public static int ParseInt(string s) => ParseInt(s, 10);

    /// <summary>
    /// The text is parsed as a long first, so "2147483648" parses but then fails the range check
    /// with NumberFormatException, while text too large even for long fails inside ParseLong.
    /// </summary>
    public static int ParseInt(string s, int radix) => (int)JLong.ParseLongInRange(s, radix, MIN_VALUE, MAX_VALUE);

    /// <summary>
    /// Accepts 0 through 4294967295, and the cast wraps values above MAX_VALUE into negatives, so
    /// "ffffffff" in radix 16 gives -1; any nonzero negative input fails the range check.
    /// </summary>
    public static int ParseUnsignedInt(string s, int radix) => (int)JLong.ParseLongInRange(s, radix, 0L, 0xffffffffL);

    public static int? Decode(string nm) => global::Adapters.IntegerParser.ParseInt(nm);

    public static string ToString(int i) => i.ToString(System.Globalization.CultureInfo.InvariantCulture);
    public static string ToString(int i, int radix) => JLong.ToString(i, radix);
    /// <summary>
    /// The uint cast writes negatives in two's complement, so -1 gives "ffffffff" rather than "-1".
    /// </summary>
    public static string ToHexString(int i) => ((uint)i).ToString("x");
    /// <summary>
    /// Convert.ToString with base 8 or 2 also writes negatives as their 32-bit two's complement, so
    /// -1 in base 2 is thirty-two 1s.
    /// </summary>
    public static string ToOctalString(int i) => global::System.Convert.ToString(i, 8);
    public static string ToBinaryString(int i) => global::System.Convert.ToString(i, 2);

    public static int Compare(int x, int y) => x < y ? -1 : (x == y ? 0 : 1);

    /// <summary>
    /// i &gt;&gt; 31 is -1 for negatives and 0 otherwise, and (-i) &gt;&gt;&gt; 31 is 1 only when i
    /// is positive; 5 gives 0|1 = 1, -5 gives -1|0 = -1, and 0 gives 0.
    /// </summary>
    public static int Signum(int i) => (i >> 31) | ((-i) >>> 31);

    public static int HashCode(int value) => value;

    public static int Sum(int a, int b) => a + b;
    public static int Max(int a, int b) => global::System.Math.Max(a, b);
    public static int Min(int a, int b) => global::System.Math.Min(a, b);

    public static int NumberOfLeadingZeros(int i) => global::System.Numerics.BitOperations.LeadingZeroCount((uint)i);
    /// <summary>
    /// Zero has no set bit, so its count is the full width of 32.
    /// </summary>
    public static int NumberOfTrailingZeros(int i) => i == 0 ? SIZE : global::System.Numerics.BitOperations.TrailingZeroCount(i);
    public static int BitCount(int i) => global::System.Numerics.BitOperations.PopCount((uint)i);
    /// <summary>
    /// The unsigned shift moves the single top bit of MIN_VALUE down to the position of i's highest
    /// set bit: for 10 (1010) there are 28 leading zeros, and 0x80000000 &gt;&gt;&gt; 28 is 8.
    /// </summary>
    public static int HighestOneBit(int i) => i == 0 ? 0 : MIN_VALUE >>> NumberOfLeadingZeros(i);
    /// <summary>
    /// Negation in two's complement flips every bit above the lowest set bit, so the AND keeps only
    /// that bit: 12 (1100) gives 4, and 0 gives 0.
    /// </summary>
    public static int LowestOneBit(int i) => i & -i;
    public static int Reverse(int i)
    {
        var ui = (uint)i;
        uint r = 0;
        for (int j = 0; j < SIZE; j++)
        {
            // Each pass moves the lowest remaining bit of ui onto the low end of r while r shifts
            // left, so after 32 passes bit 0 has reached bit 31; 1 becomes MIN_VALUE.
            r = (r << 1) | (ui & 1);
            ui >>= 1;
        }
        return (int)r;
    }

    /// <summary>
    /// Swaps the byte order, so 0x01020304 becomes 0x04030201.
    /// </summary>
    public static int ReverseBytes(int i) => global::System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(i);

    public static int RotateLeft(int i, int distance) => (int)global::System.Numerics.BitOperations.RotateLeft((uint)i, distance);
    public static int RotateRight(int i, int distance) => (int)global::System.Numerics.BitOperations.RotateRight((uint)i, distance);
}

/// <summary>
/// Long helpers; ParseLong is the one integer parser that the int, short and byte parsers all rely
/// on.
/// </summary>
public static class JLong
{
    public const long MAX_VALUE = 0x7fffffffffffffffL;
    public const long MIN_VALUE = unchecked((long)0x8000000000000000L);

    public static long? ValueOf(long l) => l;
    public static long? ValueOf(string s) => ParseLong(s);

    public static long ParseLong(string s) => ParseLong(s, 10);

    /// <summary>
    /// The value is built up as a negative number because the negative range is one larger:
    /// MIN_VALUE has no positive counterpart, so negating only at the end is what lets
    /// "-9223372036854775808" parse.
    /// </summary>
    public static long ParseLong(string? s, int radix)
    {
        if (s == null) throw new NumberFormatException("Cannot parse null string");

        int i = 0, len = s.Length;

        if (len == 0)
            throw NumberFormatException.ForInputString(s, radix);

        bool negative = false;
        // limit is the most negative running value allowed: -MAX_VALUE for an unsigned or '+'
        // input, MIN_VALUE once a '-' is seen.
        long limit = -MAX_VALUE;
        // Both '+' and '-' sort below '0', so this single test catches any sign character; any
        // other character below '0' is rejected at once.
        if (s[0] < '0')
        {
            if (s[0] == '-')
            {
                negative = true;
                limit = MIN_VALUE;
            }
            else if (s[0] != '+')
                throw NumberFormatException.ForInputString(s, radix);

            // A lone sign with no digits is rejected.
            if (len == 1)
                throw NumberFormatException.ForInputString(s, radix);

            i++;
        }
        // multmin is the smallest running value that can still be multiplied by radix without
        // passing limit; testing it before the multiply keeps result from overflowing.
        long multmin = limit / radix;
        long result = 0L;
        while (i < len)
        {
            // A negative digit value is treated as an invalid character for this radix.
            int digit = JCharacter.Digit(s[i++], radix);
            if (digit < 0 || result < multmin)
                throw NumberFormatException.ForInputString(s, radix);
            result *= radix;
            // Comparing with limit + digit instead of computing result - digit avoids overflow.
            // For "9223372036854775808", the last step has result -9223372036854775800 against
            // -9223372036854775807 + 8, so it throws; with a leading '-' the limit is MIN_VALUE
            // and the value is accepted.
            if (result < limit + digit)
                throw NumberFormatException.ForInputString(s, radix);
            result -= digit;
        }

        // result is zero or negative here, so positive inputs are negated back and negative inputs
        // are already final.
        return negative ? result : -result;
    }

    /// <summary>
    /// Bad text and out-of-range values raise the same exception, built from the original string
    /// and radix.
    /// </summary>
    internal static long ParseLongInRange(string? s, int radix, long min, long max)
    {
        var parsed = ParseLong(s, radix);
        if (parsed < min || parsed > max)
            throw NumberFormatException.ForInputString(s, radix);
        return parsed;
    }

    public static string ToString(long l) => l.ToString(System.Globalization.CultureInfo.InvariantCulture);

    public static string ToString(long l, int radix)
    {
        // SAFETY: Java accepts radix 2-36; .NET Convert supports 2,8,10,16 only
        if (radix is < 2 or > 36) radix = 10;
        // SAFETY: Java Long.toString(long, 10) and Long.toString(long) produce identical output
        if (radix == 10) return ToString(l);
        // The sign is handled separately so that digits are produced from a non-negative
        // magnitude.
        bool negative = l < 0;
        var sb = new System.Text.StringBuilder();
        // -(l + 1) + 1 avoids negating MIN_VALUE directly: for MIN_VALUE, l + 1 is -MAX_VALUE,
        // negating gives MAX_VALUE, and adding 1 as ulong gives 2^63.
        ulong u = negative ? unchecked((ulong)-(l + 1) + 1) : unchecked((ulong)l);
        do
        {
            // Digits come out least significant first, so each one is inserted at the front; the
            // do-while emits at least one digit, so 0 gives "0". 255 in radix 16 gives "ff", and
            // -255 gives "-ff".
            sb.Insert(0, "0123456789abcdefghijklmnopqrstuvwxyz"[(int)(u % (ulong)radix)]);
            u /= (ulong)radix;
        } while (u > 0);
        return (negative ? "-" : "") + sb;
    }

    /// <summary>
    /// The ulong cast writes negatives as 64-bit two's complement, so -1 gives sixteen 'f'
    /// characters.
    /// </summary>
    public static string ToHexString(long l) => ((ulong)l).ToString("x");

    public static int Compare(long x, long y) => x < y ? -1 : (x == y ? 0 : 1);

    /// <summary>
    /// XOR folds the high 32 bits onto the low 32 bits so both halves affect the hash; 1L &lt;&lt;
    /// 32 hashes to 1.
    /// </summary>
    public static int HashCode(long value) => (int)(value ^ (value >>> 32));

    public static int NumberOfLeadingZeros(long i) => global::System.Numerics.BitOperations.LeadingZeroCount((ulong)i);
    public static int BitCount(long i) => global::System.Numerics.BitOperations.PopCount((ulong)i);
}

public static class JShort
{
    public const short MAX_VALUE = 0x7fff;
    public const short MIN_VALUE = unchecked((short)0x8000);

    public static short? ValueOf(short s) => s;
    public static short ParseShort(string s) => ParseShort(s, 10);
    /// <summary>
    /// Same range pattern as ParseInt, so "40000" parses as a long and then fails against
    /// MAX_VALUE.
    /// </summary>
    public static short ParseShort(string s, int radix) => (short)JLong.ParseLongInRange(s, radix, MIN_VALUE, MAX_VALUE);
    public static string ToString(short s) => s.ToString(System.Globalization.CultureInfo.InvariantCulture);
    // SAFETY: Java's Short.compare(a,b) = a - b (int result), not clamped to -1..1
    public static int Compare(short x, short y) => x - y;
    /// <summary>
    /// The mask gives the unsigned view, so (short)-1 becomes 65535.
    /// </summary>
    public static int ToUnsignedInt(short x) => x & 0xFFFF;
}

public static class JByte
{
    public const sbyte MAX_VALUE = 127;
    public const sbyte MIN_VALUE = -128;

    public static sbyte? ValueOf(sbyte b) => b;
    public static sbyte ParseByte(string s) => ParseByte(s, 10);
    /// <summary>
    /// "200" parses as a long and then fails the -128..127 range check.
    /// </summary>
    public static sbyte ParseByte(string s, int radix) => (sbyte)JLong.ParseLongInRange(s, radix, MIN_VALUE, MAX_VALUE);
    public static string ToString(sbyte b) => b.ToString(System.Globalization.CultureInfo.InvariantCulture);
    /// <summary>
    /// The mask gives the unsigned view, so (sbyte)-1 becomes 255.
    /// </summary>
    public static int ToUnsignedInt(sbyte x) => x & 0xFF;
}

public static class JFloat
{
    public const float MAX_VALUE = 3.4028235E+38f; // float.MaxValue (all 8 sig digits needed to round-trip as float)
    public const float MIN_VALUE = 1.0E-45f;       // smallest positive float subnormal
    public const float MIN_NORMAL = 1.17549435E-38f;
    public const float NaN = float.NaN;
    public const float POSITIVE_INFINITY = float.PositiveInfinity;
    public const float NEGATIVE_INFINITY = float.NegativeInfinity;

    public static float? ValueOf(float f) => f;
    public static float? ValueOf(string s) => ParseFloat(s);
    /// <summary>
    /// asFloat asks ParseFloatingPoint to round the text straight to float when it can, rather than
    /// going through a double first.
    /// </summary>
    public static float ParseFloat(string s) => (float)JDouble.ParseFloatingPoint(s, true);

    public static bool IsNaN(float v) => float.IsNaN(v);
    public static bool IsInfinite(float v) => float.IsInfinity(v);
    public static bool IsFinite(float v) => float.IsFinite(v);
    public static string ToString(float f) => JavaFormat.Float(f);
    // SAFETY: Java's Float.compare uses total-order semantics (NaN==NaN, -0<+0),
    // not standard IEEE 754 comparison (which C# < operator follows).
    public static int Compare(float f1, float f2)
    {
        // Reaching the bit test means the values are numerically equal or at least one is NaN,
        // because every < and > involving NaN is false.
        if (f1 < f2) return -1;
        if (f1 > f2) return 1;
        // At equal values, check bit-pattern for -0 vs +0 and NaN handling
        int bits1 = FloatToIntBits(f1);
        int bits2 = FloatToIntBits(f2);
        if (bits1 == bits2) return 0;
        // NaN maps to 0x7fc00000, a larger int than the bits of +Infinity (0x7f800000), so NaN
        // sorts above every number and equals any other NaN; -0 has bits 0x80000000, a negative
        // int, so it sorts below +0.
        return bits1 < bits2 ? -1 : 1;
    }

    public static int FloatToIntBits(float value)
    {
        // Every NaN payload collapses to one pattern, so all NaNs compare and hash alike;
        // FloatToRawIntBits keeps the payload instead.
        if (float.IsNaN(value)) return 0x7fc00000;
        return global::System.BitConverter.SingleToInt32Bits(value);
    }

    public static int FloatToRawIntBits(float value) => global::System.BitConverter.SingleToInt32Bits(value);
    public static float IntBitsToFloat(int bits) => global::System.BitConverter.Int32BitsToSingle(bits);

    /// <summary>
    /// Because the hash uses the mapped bits, -0 and +0 hash differently and all NaNs share one
    /// hash.
    /// </summary>
    public static int HashCode(float value) => FloatToIntBits(value);

    public static float Max(float a, float b) => global::System.Math.Max(a, b);
    public static float Min(float a, float b) => global::System.Math.Min(a, b);
    public static float Sum(float a, float b) => a + b;
}

public static class JDouble
{
    public const double MAX_VALUE = 1.7976931348623157E+308;
    public const double MIN_VALUE = 5E-324;
    public const double NaN = double.NaN;
    public const double POSITIVE_INFINITY = double.PositiveInfinity;
    public const double NEGATIVE_INFINITY = double.NegativeInfinity;

    public static double? ValueOf(double d) => d;
    public static double? ValueOf(string s) => ParseDouble(s);
    public static double ParseDouble(string s) => ParseFloatingPoint(s, false);

    /// <summary>
    /// Trims the input, strips one type suffix, matches the special words, screens the characters
    /// and then uses invariant-culture TryParse; whatever fails these steps ends in
    /// NumberFormatException, and only a null input throws NullReferenceException.
    /// </summary>
    internal static double ParseFloatingPoint(string s, bool asFloat)
    {
        if (s == null)
            throw new NullReferenceException();
        string trimmed = JString.Trim(s);
        string candidate = trimmed;
        // One trailing type letter f, F, d or D is dropped, so "1.5f" and "2d" parse as 1.5 and 2.
        if (candidate.Length > 0 && "fFdD".IndexOf(candidate[^1]) >= 0 && !candidate.EndsWith("0X", StringComparison.Ordinal))
        {
            candidate = candidate[..^1];
        }
        // The special words are matched exactly and case-sensitively after the suffix is removed,
        // so "Infinityd" gives +Infinity but "nan" fails.
        if (!(candidate == "NaN"))
        {
            if (candidate == "Infinity" || candidate == "+Infinity" || candidate == "∞")
            {
                return double.PositiveInfinity;
            }
            if (candidate == "-Infinity" || candidate == "-∞")
            {
                return double.NegativeInfinity;
            }
        }
        else
        {
            return double.NaN;
        }
        // Only ASCII digits, '.', e/E and signs pass, and at least one digit is required, so hex
        // forms and text such as "." are rejected here; text like "1e" passes this screen but
        // fails TryParse and reaches the throw.
        if (candidate.Length > 0 && candidate.All(ch => char.IsAsciiDigit(ch) || ch == '.' || ch == 'e' || ch == 'E' || ch == '+' || ch == '-') && candidate.Any(char.IsAsciiDigit))
        {
            // Parsing straight to float rounds the text once, to float precision; if that fails,
            // the double result is returned and the caller casts it.
            if (asFloat && float.TryParse(candidate, global::System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var floatResult))
            {
                return floatResult;
            }
            if (double.TryParse(candidate, global::System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var doubleResult))
            {
                return doubleResult;
            }
        }
        // Blank input after trimming reports "empty String"; otherwise the message quotes the
        // untrimmed input.
        throw new NumberFormatException(trimmed.Length == 0 ? "empty String" : "For input string: \"" + s + "\"");
    }

    public static bool IsNaN(double v) => double.IsNaN(v);
    public static bool IsInfinite(double v) => double.IsInfinity(v);
    public static bool IsFinite(double v) => double.IsFinite(v);
    public static string ToString(double d) => JavaFormat.Double(d);
    // SAFETY: Java's Double.compare uses total-order semantics (NaN==NaN, -0<+0),
    // not standard IEEE 754 comparison (which C# < operator follows).
    public static int Compare(double d1, double d2)
    {
        if (d1 < d2) return -1;
        if (d1 > d2) return 1;
        // Same ordering as JFloat.Compare: NaN's mapped bits 0x7ff8000000000000 exceed those of
        // +Infinity, and -0 has a negative bit pattern, so it sorts below +0.
        long bits1 = DoubleToLongBits(d1);
        long bits2 = DoubleToLongBits(d2);
        if (bits1 == bits2) return 0;
        return bits1 < bits2 ? -1 : 1;
    }

    public static long DoubleToLongBits(double value)
    {
        // All NaN payloads collapse to one pattern; DoubleToRawLongBits keeps the payload.
        if (double.IsNaN(value)) return unchecked((long)0x7ff8000000000000L);
        return global::System.BitConverter.DoubleToInt64Bits(value);
    }

    public static long DoubleToRawLongBits(double value) => global::System.BitConverter.DoubleToInt64Bits(value);
    public static double LongBitsToDouble(long bits) => global::System.BitConverter.Int64BitsToDouble(bits);

    public static int GetHashCode(double value)
    {
        long bits = DoubleToLongBits(value);
        // XOR folds the high half of the mapped bits onto the low half, so all NaNs share one hash
        // and -0 differs from +0.
        return (int)(bits ^ (bits >>> 32));
    }
    public static int HashCode(double value) => GetHashCode(value);
}

public static class JBoolean
{
    public static readonly bool? TRUE = true;
    public static readonly bool? FALSE = false;

    public static bool? ValueOf(bool b) => b;
    public static bool? ValueOf(string? s) => ParseBoolean(s);
    // SAFETY: Java's Boolean.parseBoolean returns true only for exact "true" (case-insensitive), not arbitrary truthy values
    public static bool ParseBoolean(string? s) => s != null && s.Equals("true", global::System.StringComparison.OrdinalIgnoreCase);
    public static string ToString(bool b) => b ? "true" : "false";
    // SAFETY: Java's Boolean.compare uses (x==y) ? 0 : (x ? 1 : -1) explicit mapping
    public static int Compare(bool x, bool y) => x == y ? 0 : (x ? 1 : -1);
    /// <summary>
    /// Fixed constants, the same ones Java's Boolean.hashCode returns, for true and false.
    /// </summary>
    public static int HashCode(bool b) => b ? 1231 : 1237;
}

public static class JNumber
{
    /// <summary>
    /// A null nullable throws NullReferenceException instead of yielding a default value.
    /// </summary>
    private static T Unbox<T>(T? value) where T : struct
    {
        T? val = value;
        if (!val.HasValue)
        {
            throw new NullReferenceException();
        }
        return val.GetValueOrDefault();
    }

    // Floating-point values go through JavaCast, which truncates toward zero like Java's (int) cast;
    // other values use InvariantCulture to match Java's locale-independent behavior.
    public static int IntValue(object n) => n switch
    {
        int i => i,
        long l => (int)l,
        short s => s,
        sbyte sb => sb,
        float f => JavaCast.ToInt(f),
        double d => JavaCast.ToInt(d),
        char c => c,
        null => throw new NullReferenceException(),
        _ => global::System.Convert.ToInt32(n, System.Globalization.CultureInfo.InvariantCulture)
    };

    /// <summary>
    /// Same dispatch as IntValue but without a char case, so a boxed char goes to Convert.ToInt64,
    /// which returns its code value.
    /// </summary>
    public static long LongValue(object n) => n switch
    {
        int i => i,
        long l => l,
        short s => s,
        sbyte sb => sb,
        float f => JavaCast.ToLong(f),
        double d => JavaCast.ToLong(d),
        null => throw new NullReferenceException(),
        _ => global::System.Convert.ToInt64(n, System.Globalization.CultureInfo.InvariantCulture)
    };

    /// <summary>
    /// int and long convert to float with rounding, so 16777217 becomes 16777216.
    /// </summary>
    public static float FloatValue(object n) => n switch
    {
        int i => i,
        long l => l,
        short s => s,
        sbyte sb => sb,
        float f => f,
        double d => (float)d,
        null => throw new NullReferenceException(),
        _ => global::System.Convert.ToSingle(n, System.Globalization.CultureInfo.InvariantCulture)
    };

    /// <summary>
    /// Every int, short, sbyte and float converts exactly; only long values above 2^53 in magnitude
    /// can round.
    /// </summary>
    public static double DoubleValue(object n) => n switch
    {
        int i => i,
        long l => l,
        short s => s,
        sbyte sb => sb,
        float f => f,
        double d => d,
        null => throw new NullReferenceException(),
        _ => global::System.Convert.ToDouble(n, System.Globalization.CultureInfo.InvariantCulture)
    };

    /// <summary>
    /// Narrows the IntValue result, so floating inputs are first truncated and clamped to the int
    /// range before the narrowing cast.
    /// </summary>
    public static short ShortValue(object n) => (short)IntValue(n);
    public static sbyte ByteValue(object n) => (sbyte)IntValue(n);

    /// <summary>
    /// A null argument throws through Unbox.
    /// </summary>
    public static bool BooleanValue(bool? b) => Unbox(b);
    public static char CharValue(char? c) => Unbox(c);

    /// <summary>
    /// A null argument throws here, before JObject is called.
    /// </summary>
    public static string ToString(object n) => JObject.ToString(n ?? throw new NullReferenceException());

    public static int HashCode(object n) => JObject.HashCode(n ?? throw new NullReferenceException());
    public static int GetHashCode(object n) => HashCode(n);
    /// <summary>
    /// The runtime type's Equals is used, so a boxed int 1 and a boxed long 1 are not equal.
    /// </summary>
    public static bool Equals(object n, object other) => (n ?? throw new NullReferenceException()).Equals(other);

    // Autoboxed Comparable<T>.CompareTo dispatch — used by generic numeric wrappers
    public static int CompareTo(int? a, int? b) => JInteger.Compare(Unbox(a), Unbox(b));
    public static int CompareTo(long? a, long? b) => JLong.Compare(Unbox(a), Unbox(b));
    public static int CompareTo(float? a, float? b) => JFloat.Compare(Unbox(a), Unbox(b));
    public static int CompareTo(double? a, double? b) => JDouble.Compare(Unbox(a), Unbox(b));
    public static int CompareTo(bool? a, bool? b) => JBoolean.Compare(Unbox(a), Unbox(b));
    /// <summary>
    /// Returns the difference of the code values rather than -1/0/1, so 'a' against 'c' gives -2.
    /// </summary>
    public static int CompareTo(char? a, char? b) => Unbox(a) - Unbox(b);

    /// <summary>
    /// A null argument throws through Unbox rather than reporting false.
    /// </summary>
    public static bool IsNaN(float? f) => float.IsNaN(Unbox(f));
    public static bool IsNaN(double? d) => double.IsNaN(Unbox(d));
    public static bool IsInfinite(float? f) => float.IsInfinity(Unbox(f));
}

// Java (int) cast truncates toward zero and saturates: NaN→0, out-of-range values are clamped.
public static class JavaCast
{
    /// <summary>
    /// Truncates toward zero, so 3.9 gives 3 and -3.9 gives -3, while 1e10 gives int.MaxValue and
    /// NaN gives 0.
    /// </summary>
    public static int ToInt(double d) => double.IsNaN(d) ? 0 : d >= 2147483647.0 ? int.MaxValue : d <= -2147483648.0 ? int.MinValue : (int)d;
    /// <summary>
    /// As a double, 9223372036854775807.0 rounds to 2^63, so the &gt;= test sends 2^63 and above to
    /// long.MaxValue; -2^63 is exact.
    /// </summary>
    public static long ToLong(double d) => double.IsNaN(d) ? 0L : d >= 9223372036854775807.0 ? long.MaxValue : d <= -9223372036854775808.0 ? long.MinValue : (long)d;
}

/// <summary>
/// Java-compatible <c>Package</c> — holds a package name and formats it as Java does.
/// </summary>
public sealed class Package
{
    private readonly string name;
    /// <summary>
    /// The constructor is internal, so only code in this assembly creates Package instances.
    /// </summary>
    internal Package(string name) { this.name = name; }
    public String GetName() => name;
    /// <summary>
    /// Prefixes the word "package", so a name of "java.lang" prints as "package java.lang".
    /// </summary>
    public override String ToString() => "package " + name;
}
