using System;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Layout
{
    /// <summary>
    /// Computes the text for a list marker given a <c>list-style-type</c> and the item's index.
    /// </summary>
    /// <remarks>
    /// Computes the text for a list marker given a <c>list-style-type</c> and the item's index.
    /// Returns <c>null</c> when style is <c>none</c>. Counter styles CSS2 doesn't define return the decimal index.
    /// </remarks>
    public sealed class ListMarker
    {
        private ListMarker()
        {
        }

        /// <summary>
        /// Unknown types fall through to the decimal form, so a typo still numbers the item; only
        /// "none" returns null.
        /// </summary>
        public static string Text(string type, int index)
        {
            if (JString.Equals(type, "decimal"))
            {
                return index.ToString() + ".";
            }
            if (JString.Equals(type, "decimal-leading-zero"))
            {
                // Pads only single digits: 7 gives "07.", 12 gives "12."; the minus sign counts
                // toward the width, so -3 gives "-3.".
                return (index >= 0 && index < 10 ? "0" + index.ToString() : JString.ValueOf(index)) + ".";
            }
            if (JString.Equals(type, "lower-alpha") || JString.Equals(type, "lower-latin"))
            {
                return Alpha(index, 'a') + ".";
            }
            if (JString.Equals(type, "upper-alpha") || JString.Equals(type, "upper-latin"))
            {
                return Alpha(index, 'A') + ".";
            }
            if (JString.Equals(type, "lower-roman"))
            {
                // Roman() builds uppercase, so the lowercase form is derived from it.
                return JString.ToLowerCase(Roman(index), Locale.ENGLISH) + ".";
            }
            if (JString.Equals(type, "upper-roman"))
            {
                return Roman(index) + ".";
            }
            if (JString.Equals(type, "lower-greek"))
            {
                // Cycles through the 24 letters alpha to omega, skipping final sigma, so index 25
                // wraps back to alpha; index 0 or below yields a code point before alpha.
                return (char)(945 + ((index - 1) % 24) + ((index - 1) % 24 >= 17 ? 1 : 0)) + ".";
            }
            if (JString.Equals(type, "disc"))
            {
                return "•";
            }
            if (JString.Equals(type, "circle"))
            {
                return "◦";
            }
            if (JString.Equals(type, "square"))
            {
                return "■";
            }
            if (JString.Equals(type, "glyph-open"))
            {
                return "\u25E6";
            }
            if (JString.Equals(type, "glyph-filled"))
            {
                return "\u2022";
            }
            if (JString.Equals(type, "none"))
            {
                return null;
            }
            return index.ToString() + ".";
        }

        /// <summary>
        /// Bullet and white-bullet text markers reserve a fixed 1.0625 em; others reserve their
        /// width plus 0.4 em, e.g. width 10 at 12pt gives 14.8.
        /// </summary>
        public static float InsideReserve(Box marker, float width, float fontSize)
        {
            if (marker is TextBox)
            {
                if (JString.Equals("\u2022", ((TextBox)marker).text) || JString.Equals("\u25E6", ((TextBox)marker).text))
                {
                    return fontSize * 1.0625f;
                }
            }
            return width + fontSize * 0.4f;
        }

        /// <summary>
        /// Only the three CSS glyph keywords count; glyph-open and glyph-filled do not.
        /// </summary>
        public static bool IsGlyph(string type)
        {
            return JString.Equals(type, "disc") || JString.Equals(type, "circle") || JString.Equals(type, "square");
        }

        /// <summary>
        /// Bijective base 26: 1 gives "a", 26 "z", 27 "aa", 28 "ab". Indexes below 1 fall back to
        /// the plain number.
        /// </summary>
        private static string Alpha(int idx, char baseCh)
        {
            if (idx < 1)
            {
                return JString.ValueOf(idx);
            }
            Java.Lang.StringBuilder sb = new Java.Lang.StringBuilder();
            for (int n = idx; n > 0; n = n / 26)
            {
                // Decrementing before each digit keeps 26 as "z" rather than "a" followed by a
                // zero digit.
                n--;
                sb.Insert(0, (char)(baseCh + (n % 26)));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Vals and Sym must stay paired and in descending order; subtractive pairs like 900 "CM"
        /// let the greedy loop emit correct numerals.
        /// </summary>
        private static readonly int[] Vals = new int[] { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };

        private static readonly string[] Sym = new string[] { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

        private static string Roman(int n)
        {
            // Outside 1..3999 standard numerals don't exist, so the plain number is returned
            // instead.
            if (n <= 0 || n > 3999)
            {
                return JString.ValueOf(n);
            }
            Java.Lang.StringBuilder sb = new Java.Lang.StringBuilder();
            int remaining = n;
            int i = 0;
            while (i < Vals.Length)
            {
                // Greedy: 1994 becomes M, CM, XC, IV giving "MCMXCIV".
                while (remaining >= Vals[i])
                {
                    sb.Append(Sym[i]);
                    remaining -= Vals[i];
                }
                i++;
            }
            return sb.ToString();
        }
    }
}
