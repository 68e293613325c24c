/*
 * Wraps a System.Numerics.BigInteger in an immutable object with Java-style method names, so each
 * arithmetic, bitwise and conversion call builds a fresh instance around the result of the
 * matching .NET operation. The public constructors parse big-endian byte arrays or digit strings
 * through the two private From helpers, and all of them end in the private constructor, the one
 * place where a native value becomes a wrapper. ToNative and FromNative let internal code cross
 * that boundary. Division-style methods check the divisor first and throw ArithmeticException
 * before the .NET call runs.
 */
using System;
using ja;

namespace RallaLix.Java.Math
{
    /// <summary>
    /// Java BigInteger stand-in.
    /// </summary>
    public sealed class BigInteger : Java.Lang.Comparable<BigInteger>
    {
        /// <summary>
        /// The only state, and it is never reassigned after construction. This is what lets Max and
        /// Min return an existing instance and lets ZERO and the other constants be shared.
        /// </summary>
        private readonly System.Numerics.BigInteger internalNumber;

        private BigInteger(System.Numerics.BigInteger value)
        {
            this.internalNumber = value;
        }

        /// <summary>
        /// Reads val as a signed big-endian two's complement number, so {0xFF} becomes -1 and
        /// {0x00, 0xFF} becomes 255. The double cast through object lets the runtime treat the
        /// sbyte array as byte[] for the .NET constructor.
        /// </summary>
        public BigInteger(sbyte[] val) : this(new System.Numerics.BigInteger((byte[])(object)val, isUnsigned: false, isBigEndian: true))
        {
        }

        public BigInteger(int signum, sbyte[] magnitude) : this(From(signum, magnitude))
        {
        }

        /// <summary>
        /// Reads magnitude as unsigned big-endian and applies signum afterwards, so signum -1 with
        /// {0x01, 0x00} gives -256. signum must be -1, 0 or 1, and 0 is accepted only with a zero
        /// magnitude; anything else throws NumberFormatException.
        /// </summary>
        private static System.Numerics.BigInteger From(int signum, sbyte[] magnitude)
        {
            System.Numerics.BigInteger b = new System.Numerics.BigInteger((byte[])(object)magnitude, isUnsigned: true, isBigEndian: true);
            if (signum < -1 || signum > 1 || (signum == 0 && !b.IsZero)) throw new Java.Lang.NumberFormatException(Messages.k());
            return signum >= 0 ? b : -b;
        }

        public BigInteger(string val) : this(val, 10)
        {
        }

        public BigInteger(string val, int radix) : this(From(val, radix))
        {
        }

        /// <summary>
        /// Accepts one optional sign and then accumulates result = result * radix + digit from left
        /// to right. For "-1f" in radix 16 the sign sets negative, the digits give 1 and then
        /// 1*16+15 = 31, and the result is -31. A null or empty string, or any character Digit
        /// rejects with a negative value, throws NumberFormatException.
        /// </summary>
        private static System.Numerics.BigInteger From(string value, int radix)
        {
            if (string.IsNullOrEmpty(value)) throw new Java.Lang.NumberFormatException(Messages.L());

            bool negative = value[0] == '-';
            int index = (value[0] == '+' || value[0] == '-') ? 1 : 0;

            // A string that is only '+' or '-' has no digits and is rejected here rather than
            // parsing as zero.
            if (index == value.Length) throw new Java.Lang.NumberFormatException(Messages.L());

            System.Numerics.BigInteger result = System.Numerics.BigInteger.Zero;
            for (int i = index; i < value.Length; i++)
            {
                int digit = Java.Lang.JCharacter.Digit(value[i], radix);
                if (digit < 0) throw new Java.Lang.NumberFormatException(Messages.l() + value + Messages.M());
                result = (result * radix) + digit;
            }

            return negative ? -result : result;
        }

        public static BigInteger ValueOf(long val)
        {
            return new BigInteger(new System.Numerics.BigInteger(val));
        }

        public BigInteger Add(BigInteger o) => new(this.internalNumber + o.internalNumber);
        public BigInteger Subtract(BigInteger o) => new(this.internalNumber - o.internalNumber);
        public BigInteger Multiply(BigInteger o) => new(this.internalNumber * o.internalNumber);

        /// <summary>
        /// The quotient truncates toward zero, so -7 divided by 2 gives -3.
        /// </summary>
        public BigInteger Divide(BigInteger o)
        {
            if (o.internalNumber.IsZero) throw new ArithmeticException(Messages.m());
            return new BigInteger(System.Numerics.BigInteger.Divide(this.internalNumber, o.internalNumber));
        }

        /// <summary>
        /// The result takes the sign of the dividend: -7 remainder 3 is -1, whereas Mod gives 2.
        /// </summary>
        public BigInteger Remainder(BigInteger o)
        {
            if (o.internalNumber.IsZero) throw new ArithmeticException(Messages.m());
            return new BigInteger(System.Numerics.BigInteger.Remainder(this.internalNumber, o.internalNumber));
        }

        /// <summary>
        /// Requires a positive modulus and returns a value in [0, m). A negative remainder is
        /// shifted up by m: for -7 mod 3 the remainder is -1, and -1 + 3 gives 2.
        /// </summary>
        public BigInteger Mod(BigInteger m)
        {
            if (m.internalNumber.Sign <= 0) throw new ArithmeticException(Messages.N());
            var r = System.Numerics.BigInteger.Remainder(this.internalNumber, m.internalNumber);
            return new BigInteger(r.Sign < 0 ? r + m.internalNumber : r);
        }

        /// <summary>
        /// Uses the same positive-modulus rule as Mod. The .NET ModPow result carries the sign of
        /// the base, so a negative result is corrected: (-2)^3 mod 5 is -8, whose remainder -3 is
        /// returned as 2.
        /// </summary>
        public BigInteger ModPow(BigInteger exponent, BigInteger m)
        {
            if (m.internalNumber.Sign <= 0) throw new ArithmeticException(Messages.N());
            var r = System.Numerics.BigInteger.ModPow(this.internalNumber, exponent.internalNumber, m.internalNumber);
            return new BigInteger(r.Sign < 0 ? r + m.internalNumber : r);
        }

        public BigInteger Pow(int exponent) => new(System.Numerics.BigInteger.Pow(this.internalNumber, exponent));
        public BigInteger Negate() => new(-this.internalNumber);
        public BigInteger Abs() => new(System.Numerics.BigInteger.Abs(this.internalNumber));
        public BigInteger Gcd(BigInteger o) => new(System.Numerics.BigInteger.GreatestCommonDivisor(this.internalNumber, o.internalNumber));

        /// <summary>
        /// Both shifts use two's complement semantics, so shifting a negative value right rounds
        /// toward negative infinity: -5 shifted right by 1 gives -3.
        /// </summary>
        public BigInteger ShiftLeft(int n) => new(this.internalNumber << n);
        public BigInteger ShiftRight(int n) => new(this.internalNumber >> n);
        public BigInteger And(BigInteger o) => new(this.internalNumber & o.internalNumber);
        public BigInteger Or(BigInteger o) => new(this.internalNumber | o.internalNumber);
        public BigInteger Xor(BigInteger o) => new(this.internalNumber ^ o.internalNumber);

        /// <summary>
        /// Moves bit n down to position 0 and masks it. Because the shift and the mask act on the
        /// sign-extended two's complement form, -1 tests true for every n.
        /// </summary>
        public bool TestBit(int n) => !((this.internalNumber >> n) & System.Numerics.BigInteger.One).IsZero;

        public int Signum() => this.internalNumber.Sign;

        /// <summary>
        /// Counts bits without the sign bit. A negative x is mapped to -x-1 first, which gives the
        /// length of its two's complement form: -8 becomes 7 (3 bits), -9 becomes 8 (4 bits) and -1
        /// becomes 0 (0 bits).
        /// </summary>
        public int BitLength()
        {
            return this.internalNumber.Sign < 0
                ? (int)(-this.internalNumber - 1).GetBitLength()
                : (int)this.internalNumber.GetBitLength();
        }

        public int CompareTo(BigInteger o) => this.internalNumber.CompareTo(o.internalNumber);

        /// <summary>
        /// On a tie both Max and Min return this rather than o.
        /// </summary>
        public BigInteger Max(BigInteger o) => CompareTo(o) >= 0 ? this : o;
        public BigInteger Min(BigInteger o) => CompareTo(o) <= 0 ? this : o;

        /// <summary>
        /// Keeps only the low 32 bits of the two's complement form and reinterprets them as signed,
        /// so out-of-range values wrap: 2^32 + 5 gives 5 and 2^31 gives int.MinValue. The mask
        /// keeps the value within uint range, so the conversion to uint cannot overflow.
        /// </summary>
        public int IntValue() => (int)(uint)(this.internalNumber & uint.MaxValue);
        /// <summary>
        /// Keeps the low 64 bits in the same way as IntValue, so 2^64 + 7 gives 7.
        /// </summary>
        public long LongValue() => (long)(ulong)(this.internalNumber & ulong.MaxValue);
        public double DoubleValue() => (double)this.internalNumber;

        /// <summary>
        /// Returns the minimal signed big-endian two's complement bytes, the layout the sbyte[]
        /// constructor reads, so 128 round-trips as {0x00, 0x80}.
        /// </summary>
        public sbyte[] ToByteArray()
        {
            return (sbyte[])(object)this.internalNumber.ToByteArray(isUnsigned: false, isBigEndian: true);
        }

        public override string ToString()
        {
            return this.internalNumber.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Radix 10 and any radix outside 2..36 both fall back to decimal output. Other radixes
        /// peel digits off the absolute value least significant first and insert each one at the
        /// front, so 10 in radix 2 reads 1010. Zero has its own fixed text, and the sign selects
        /// one of two Messages prefixes.
        /// </summary>
        public string ToString(int radix)
        {
            if (radix == 10 || radix < 2 || radix > 36)
                return ToString();

            if (this.internalNumber.IsZero) return Messages.n();

            System.Numerics.BigInteger n = System.Numerics.BigInteger.Abs(this.internalNumber);
            var sb = new System.Text.StringBuilder();
            while (!n.IsZero)
            {
                sb.Insert(0, Java.Lang.JCharacter.ForDigit((int)(n % radix), radix));
                n /= radix;
            }

            return (this.internalNumber.Sign < 0 ? Messages.o() : Messages.O()) + sb;
        }

        /// <summary>
        /// Equality is by numeric value, which matches CompareTo returning 0, and the hash comes
        /// from the native value, so equal numbers hash alike.
        /// </summary>
        public override bool Equals(object o) => o is BigInteger b && b.internalNumber == this.internalNumber;
        public override int GetHashCode() => this.internalNumber.GetHashCode();

        internal System.Numerics.BigInteger ToNative() => this.internalNumber;

        /// <summary>
        /// The private constructor reads no static field, so declaring these shared constants after
        /// the methods has no effect on their initialisation.
        /// </summary>
        public static readonly BigInteger ZERO = new(System.Numerics.BigInteger.Zero);
        public static readonly BigInteger ONE = new(System.Numerics.BigInteger.One);
        public static readonly BigInteger TWO = new(new System.Numerics.BigInteger(2));
        public static readonly BigInteger TEN = new(new System.Numerics.BigInteger(10));

        internal static BigInteger FromNative(System.Numerics.BigInteger bigInteger)
        {
            return new BigInteger(bigInteger);
        }
    }
}
