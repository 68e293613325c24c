/*
 * Parses text to an int with an optional sign and a prefix, compared against strings from
 * ja.Messages, that selects radix 16 or 8. Digits accumulate in a long, so overflow is caught
 * before the final range check.
 */
using J2N.Numerics;
using System;

namespace Adapters
{
	internal static class IntegerParser
	{
		public static int ParseInt(string value)
		{
			if (value == null || value.Length == 0)
			{
				throw new FormatException(ja.Messages.gm());
			}
			int start = 0;
			bool negative = false;
			char first = value[0];
			if (first == '-')
			{
				negative = true;
				start++;
			}
			else if (first == '+')
			{
				start++;
			}
			int radix = 10;
			if (string.CompareOrdinal(value, start, ja.Messages.cz(), 0, 2) == 0 || string.CompareOrdinal(value
				, start, ja.Messages.gN(), 0, 2) == 0)
			{
				start += 2;
				radix = 16;
			}
			else
			{
				if (string.CompareOrdinal(value, start, ja.Messages.CM(), 0, 1) == 0)
				{
					start++;
					radix = 16;
				}
				else
				{
					// The radix-8 prefix is consumed only when at least one more character follows
					// it.
					if (string.CompareOrdinal(value, start, ja.Messages.n(), 0, 1) == 0 && value.Length > 1 + start)
					{
						start++;
						radix = 8;
					}
				}
			}
			// Rejects input with no digits left after the sign and prefix, or with a second sign,
			// e.g. "+" or "-+5".
			if (start >= value.Length || value[start] == '-' || value[start] == '+')
			{
				throw new FormatException(ja.Messages.gn() + value);
			}
			long result = 0;
			for (int i = start; i < value.Length; i++)
			{
				int digit = DigitValue(value[i], radix);
				if (digit < 0)
				{
					throw new FormatException(ja.Messages.l() + value.Substring(start) + ja.Messages.M());
				}
				// The bound is 2147483648, so "-2147483648" passes the loop. "2147483648" also
				// passes here and is rejected by the range check after negation.
				result = result * radix + digit;
				// A valid Int is between int.MAX_VALUE and int.MIN_VALUE, if the value goes
				// beyond the limit it is considered invalid.
				if (result > 2147483648L) // NOTE: Negative actuals can go up to 2147483648.
				{
					throw new FormatException(ja.Messages.l() + value.Substring(start) + ja.Messages.M());
				}
			}
			if (negative)
			{
				result = -result;
			}
			if (result > int.MaxValue || result < int.MinValue)
			{
				throw new FormatException(ja.Messages.l() + value + ja.Messages.M());
			}
			return (int)result;
		}

		private static int DigitValue(char c, int radix)
		{
			// Letters count as 10 to 35, so 'f' is 15 in radix 16, while '8' in radix 8 or any
			// non-ASCII-alphanumeric character gives -1.
			int digit = (c >= '0' && c <= '9') ? (c - '0') : (c >= 'a' && c <= 'z') ? (c - 'a' + 
				10) : (c >= 'A' && c <= 'Z') ? (c - 'A' + 10) : -1;
			if (digit >= radix)
			{
				return -1;
			}
			return digit;
		}
	}
}
