/*
 * Gives .NET strings the behaviour of Java String methods, taking the receiver as the first
 * argument. Comparison, search and hashing work ordinally on UTF-16 chars, and the code-point
 * methods pair surrogates by hand. Byte conversions reinterpret sbyte[] and byte[] through an
 * object cast and encode or decode through EncodingLookup. Regex work goes to Pattern, formatting
 * goes to JFormatter, and the text for null, booleans and error messages comes from Messages. The
 * case-insensitive methods fold characters the way RegionMatches does, comparing upper-case forms
 * and then the lower-case forms of those.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using ja;
using Adapters;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Regex;
using RallaLix.Java.Util.Stream;

namespace RallaLix.Java.Lang;

public static class JString
{
    public static string NewString() => Messages.O();
    public static string NewString(string s) => s;
    public static string NewString(char[] value) => new(value);
    public static string NewString(char[] value, int offset, int count) => new(value, offset, count);

    /// <summary>
    /// Each code point becomes one char, or a surrogate pair if it lies above 0xFFFF. For example,
    /// {0x41, 0x1F600} with count 2 gives "A" plus a pair, length 3. Surrogate values or values
    /// above 0x10FFFF make ConvertFromUtf32 throw.
    /// </summary>
    public static string NewString(int[] codePoints, int offset, int count)
    {
        var sb = new System.Text.StringBuilder(count);
        for (var i = offset; i < offset + count; i++)
        {
            sb.Append(char.ConvertFromUtf32(codePoints[i]));
        }

        return sb.ToString();
    }

    /// <summary>
    /// Malformed bytes decode to the Messages.cb() replacement rather than throwing.
    /// </summary>
    public static string NewString(sbyte[] bytes) => EncodingLookup.Utf8.GetString((byte[])(object)bytes);
    /// <summary>
    /// An unknown charset name surfaces as UnsupportedEncodingException from EncodingLookup.
    /// </summary>
    public static string NewString(sbyte[] bytes, string charsetName) => EncodingLookup.GetCachedEncoding(charsetName).GetString((byte[])(object)bytes);
    public static string NewString(sbyte[] bytes, Charset charset) => charset.GetEncoding().GetString((byte[])(object)bytes);
    public static string NewString(sbyte[] bytes, int offset, int length) => EncodingLookup.Utf8.GetString((byte[])(object)bytes, offset, length);

    public static string NewString(sbyte[] bytes, int offset, int length, string charsetName) =>
        EncodingLookup.GetCachedEncoding(charsetName).GetString((byte[])(object)bytes, offset, length);

    public static string NewString(sbyte[] bytes, int offset, int length, Charset charset) =>
        charset.GetEncoding().GetString((byte[])(object)bytes, offset, length);

    public static string NewString(StringBuilder sb) => sb.ToString();
    public static string NewString(System.Text.StringBuilder sb) => sb.ToString();

    public static int Length(string s) => s.Length;
    public static bool IsEmpty(string s) => s.Length == 0;
    /// <summary>
    /// An empty string, or one made only of characters that JCharacter.IsWhitespace accepts, is
    /// blank.
    /// </summary>
    public static bool IsBlank(string s) => Strip(s).Length == 0;

    public static char CharAt(string s, int index)
    {
        // The unsigned cast folds the negative check into one compare: -1 becomes 4294967295,
        // which exceeds any length.
        if ((uint)index >= (uint)s.Length)
        {
            throw new IndexOutOfRangeException(Messages.CZ() + index + Messages.Cz() + s.Length);
        }

        return s[index];
    }

    public static bool Equals(string s, object other)
    {
        // Throws explicitly so that a null receiver fails as an instance call would; a non-string
        // argument simply gives false.
        if (s == null)
        {
            throw new NullReferenceException();
        }

        return other is string os && s.Equals(os, StringComparison.Ordinal);
    }

    public static bool EqualsIgnoreCase(string s, string other) =>
        other != null && s.Length == other.Length && RegionMatches(s, true, 0, other, 0, s.Length);

    /// <summary>
    /// Compares against cs.ToString(), so any object whose ToString returns the same text counts as
    /// equal content.
    /// </summary>
    public static bool ContentEquals(string s, object cs) => cs != null && s == cs.ToString();

    public static readonly Comparator<string> CASE_INSENSITIVE_ORDER = new CaseInsensitiveComparer();

    /// <summary>The empty string, under both names callers use.</summary>
    public const string Empty = "";
    public const string EmptyString = Empty;

    /// <summary>
    /// Polynomial hash s[0]*31^(n-1) + ... + s[n-1], relying on int arithmetic wrapping on
    /// overflow. For "ab": 97*31 + 98 = 3105. The empty string hashes to 0.
    /// </summary>
    public static int GetHashCode(string s)
    {
        var hash = 0;
        foreach (var ch in s)
        {
            hash = (31 * hash) + ch;
        }

        return hash;
    }

    public static int HashCode(string s) => GetHashCode(s);

    public static string ToString(string s) => s;

    public static string Intern(string s) => string.Intern(s);

    /// <summary>
    /// Returns the difference of the first differing chars, else the length difference. For "apple"
    /// vs "apricot": 'p'(112) - 'r'(114) = -2. For "ab" vs "abc": -1.
    /// </summary>
    public static int CompareTo(string s, string other)
    {
        var n = System.Math.Min(s.Length, other.Length);
        for (var i = 0; i < n; i++)
        {
            if (s[i] != other[i])
            {
                return s[i] - other[i];
            }
        }

        return s.Length - other.Length;
    }

    public static int CompareToIgnoreCase(string s, string other)
    {
        var n = System.Math.Min(s.Length, other.Length);
        for (var i = 0; i < n; i++)
        {
            var c1 = s[i];
            var c2 = other[i];
            if (c1 != c2)
            {
                // Folding through upper case and then lower case also matches characters whose
                // upper-case forms differ but whose lower-case forms agree. For 'A' vs 'b' the
                // result is 'a'(97) - 'b'(98) = -1.
                c1 = JCharacter.ToLowerCase(JCharacter.ToUpperCase(c1));
                c2 = JCharacter.ToLowerCase(JCharacter.ToUpperCase(c2));
                if (c1 != c2)
                {
                    return c1 - c2;
                }
            }
        }

        return s.Length - other.Length;
    }

    public static string Substring(string s, int beginIndex) => Substring(s, beginIndex, s.Length);

    public static string Substring(string s, int beginIndex, int endIndex)
    {
        // Validating first gives an IndexOutOfRangeException with a Java-style message instead of
        // the range operator's ArgumentOutOfRangeException.
        if (beginIndex < 0 || endIndex > s.Length || beginIndex > endIndex)
        {
            throw new IndexOutOfRangeException(Messages.cA() + beginIndex + Messages.ca() + endIndex + Messages.Cz() + s.Length);
        }

        return s[beginIndex..endIndex];
    }

    public static string SubSequence(string s, int beginIndex, int endIndex) =>
        Substring(s, beginIndex, endIndex);

    public static bool StartsWith(string s, string prefix) =>
        s.StartsWith(prefix, StringComparison.Ordinal);

    /// <summary>
    /// A negative offset, or a prefix that does not fit after the offset, gives false before
    /// CompareOrdinal runs. For "hello", "lo" and 3: 3 &lt;= 5-2, so "lo" is compared and matches.
    /// </summary>
    public static bool StartsWith(string s, string prefix, int toffset) => toffset >= 0 &&
                                                                           toffset <= s.Length - prefix.Length &&
                                                                           string.CompareOrdinal(s, toffset, prefix, 0,
                                                                               prefix.Length) == 0;

    public static bool EndsWith(string s, string suffix) =>
        s.EndsWith(suffix, StringComparison.Ordinal);

    public static bool Contains(string s, string sequence) =>
        s.Contains(sequence, StringComparison.Ordinal);

    public static bool Contains(string s, object sequence) =>
        s.Contains(sequence.ToString(), StringComparison.Ordinal);

    public static int IndexOf(string s, char ch) => s.IndexOf(ch);

    public static int IndexOf(string s, char ch, int fromIndex)
    {
        // A negative fromIndex is clamped to 0, and fromIndex at or past the end gives -1 where
        // string.IndexOf would throw for values beyond Length.
        return fromIndex < s.Length ? s.IndexOf(ch, System.Math.Max(0, fromIndex)) : -1;
    }

    public static int IndexOf(string s, int ch) => IndexOf(s, ch, 0);

    /// <summary>
    /// Code points below 65536 are searched as a single char; larger ones are searched as their
    /// surrogate-pair string.
    /// </summary>
    public static int IndexOf(string s, int ch, int fromIndex) => ch < 65536
        ? IndexOf(s, (char)ch, fromIndex)
        : IndexOf(s, char.ConvertFromUtf32(ch), fromIndex);

    public static int IndexOf(string s, string str) => s.IndexOf(str, StringComparison.Ordinal);

    public static int IndexOf(string s, string str, int fromIndex)
    {
        fromIndex = System.Math.Max(0, fromIndex);

        // Past the end, only the empty string is found, at Length; at exactly Length,
        // string.IndexOf handles the empty-string case itself.
        return fromIndex > s.Length
            ? str.Length == 0 ? s.Length : -1
            : s.IndexOf(str, fromIndex, StringComparison.Ordinal);
    }

    public static int LastIndexOf(string s, char ch) => s.LastIndexOf(ch);

    public static int LastIndexOf(string s, char ch, int fromIndex)
    {
        if (fromIndex < 0)
        {
            return -1;
        }

        // The empty-string check avoids passing -1 as a start index, which string.LastIndexOf
        // rejects.
        return s.Length == 0 ? -1 : s.LastIndexOf(ch, System.Math.Min(fromIndex, s.Length - 1));
    }

    public static int LastIndexOf(string s, int ch) => ch >= 65536
        ? LastIndexOf(s, char.ConvertFromUtf32(ch))
        : LastIndexOf(s, (char)ch);

    public static int LastIndexOf(string s, int ch, int fromIndex) => ch >= 65536
        ? LastIndexOf(s, char.ConvertFromUtf32(ch), fromIndex)
        : LastIndexOf(s, (char)ch, fromIndex);

    public static int LastIndexOf(string s, string str) => s.LastIndexOf(str, StringComparison.Ordinal);

    /// <summary>
    /// fromIndex is the latest allowed match start, clamped to Length - str.Length. .NET searches
    /// backward from startIndex over count chars, so startIndex = fromIndex+len-1 and count =
    /// fromIndex+len cover starts 0..fromIndex. For "abcabc", "bc", 3: the window is chars 0..4, so
    /// the result is 1. A str longer than s gives -1.
    /// </summary>
    public static int LastIndexOf(string s, string str, int fromIndex)
    {
        var maxPos = s.Length - str.Length;
        if (fromIndex > maxPos)
        {
            fromIndex = maxPos;
        }

        if (fromIndex < 0)
        {
            return -1;
        }

        if (str.Length == 0)
        {
            return fromIndex;
        }

        return s.LastIndexOf(str, fromIndex + str.Length - 1, fromIndex + str.Length, StringComparison.Ordinal);
    }

    public static bool RegionMatches(string s, int toffset, string other, int ooffset, int len) =>
        RegionMatches(s, false, toffset, other, ooffset, len);

    public static bool RegionMatches(string s, bool ignoreCase, int toffset, string other, int ooffset, int len)
    {
        // Bounds are compared as long so that Length - len cannot overflow. A negative len passes
        // these checks and the loop runs zero times, so the result is true.
        if (ooffset < 0 || toffset < 0 || toffset > (long)s.Length - len || ooffset > (long)other.Length - len)
        {
            return false;
        }

        for (var i = 0; i < len; i++)
        {
            char c1 = s[toffset + i];
            char c2 = other[ooffset + i];
            if (c1 == c2)
            {
                continue;
            }

            if (ignoreCase)
            {
                var u1 = JCharacter.ToUpperCase(c1);
                var u2 = JCharacter.ToUpperCase(c2);
                if (u1 == u2 || JCharacter.ToLowerCase(u1) == JCharacter.ToLowerCase(u2))
                {
                    continue;
                }
            }

            return false;
        }

        return true;
    }

    public static int CodePointAt(string s, int index)
    {
        var c = CharAt(s, index);
        // An unpaired surrogate, or a high surrogate at the last index, is returned as its own
        // value.
        if (char.IsHighSurrogate(c) && index + 1 < s.Length && char.IsLowSurrogate(s[index + 1]))
        {
            return char.ConvertToUtf32(c, s[index + 1]);
        }

        return c;
    }

    public static int CodePointBefore(string s, int index)
    {
        // CharAt checks index - 1, so index 0 throws; a pair is combined only when the preceding
        // char is a high surrogate.
        var c = CharAt(s, index - 1);
        if (char.IsLowSurrogate(c) && index - 2 >= 0 && char.IsHighSurrogate(s[index - 2]))
        {
            return char.ConvertToUtf32(s[index - 2], c);
        }

        return c;
    }

    /// <summary>
    /// A pair counts once only when both halves lie before endIndex. For "a" + U+1F600 over 0..3
    /// the count is 2. Indexes are not validated beyond what the indexer enforces.
    /// </summary>
    public static int CodePointCount(string s, int beginIndex, int endIndex)
    {
        var count = 0;
        for (var i = beginIndex; i < endIndex;)
        {
            if (char.IsHighSurrogate(s[i]) && i + 1 < endIndex && char.IsLowSurrogate(s[i + 1]))
            {
                i++;
            }

            i++;
            count++;
        }

        return count;
    }

    /// <summary>
    /// A positive offset steps forward over whole pairs, and a negative one steps backward.
    /// Stepping past either end throws from the string indexer.
    /// </summary>
    public static int OffsetByCodePoints(string s, int index, int codePointOffset)
    {
        var i = index;
        for (var k = 0; k < codePointOffset; k++)
        {
            i += char.IsHighSurrogate(s[i]) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1]) ? 2 : 1;
        }

        for (var k = 0; k > codePointOffset; k--)
        {
            i -= i >= 2 && char.IsLowSurrogate(s[i - 1]) && char.IsHighSurrogate(s[i - 2]) ? 2 : 1;
        }

        return i;
    }

    public static IntStream CodePoints(string s) => IntStream.Of(ToCodePoints(s));
    /// <summary>
    /// Yields raw UTF-16 units, so a supplementary character appears as two values, unlike
    /// CodePoints.
    /// </summary>
    public static IntStream Chars(string s) => IntStream.Of(s.Select(c => (int)c).ToArray());

    private static int[] ToCodePoints(string c)
    {
        var ret = new System.Collections.Generic.List<int>(c.Length);
        for (var i = 0; i < c.Length; i++)
        {
            var cp = CodePointAt(c, i);
            ret.Add(cp);
            // Skips the low half already folded into cp.
            if (cp > 0xFFFF)
            {
                ++i;
            }
        }

        return ret.ToArray();
    }

    /// <summary>
    /// Trims every char at or below U+0020, control characters included, unlike string.Trim's
    /// Unicode whitespace set. The same instance is returned when nothing is removed.
    /// </summary>
    public static string Trim(string s)
    {
        var start = 0;
        var end = s.Length;

        while (start < end && s[start] <= ' ')
        {
            start++;
        }

        while (start < end && s[end - 1] <= ' ')
        {
            end--;
        }

        return start > 0 || end < s.Length ? s[start..end] : s;
    }

    /// <summary>
    /// The trim set is built from the distinct characters of s itself that JCharacter.IsWhitespace
    /// accepts.
    /// </summary>
    public static string Strip(string s) => s.Trim(GetWhitespaceChars(s));
    public static string StripLeading(string s) => s.TrimStart(GetWhitespaceChars(s));
    public static string StripTrailing(string s) => s.TrimEnd(GetWhitespaceChars(s));

    private static char[] GetWhitespaceChars(string c) => c.Where(JCharacter.IsWhitespace).Distinct().ToArray();

    /// <summary>
    /// Lower- and upper-casing without a locale uses the invariant culture, so the result does not
    /// depend on the current thread culture.
    /// </summary>
    public static string ToLowerCase(string s) => s.ToLowerInvariant();
    public static string ToLowerCase(string s, Locale locale) => locale.GetCultureInfo().TextInfo.ToLower(s);

    public static string ToUpperCase(string s) => s.ToUpperInvariant();
    public static string ToUpperCase(string s, Locale locale) => locale.GetCultureInfo().TextInfo.ToUpper(s);

    public static char[] ToCharArray(string s) => s.ToCharArray();

    public static void GetChars(string s, int srcBegin, int srcEnd, char[] dst, int dstBegin)
    {
        // The copy length is srcEnd - srcBegin, and CopyTo throws on ranges outside either array.
        s.CopyTo(srcBegin, dst, dstBegin, srcEnd - srcBegin);
    }

    public static string Replace(string s, char oldChar, char newChar) => s.Replace(oldChar, newChar);

    public static string Replace(string s, string target, string replacement)
    {
        // An empty target inserts the replacement before every char and once at the end: "ab" with
        // "-" becomes "-a-b-", and an empty s yields just the replacement.
        if (target.Length == 0)
        {
            return string.Concat(s.Select(c => $"{replacement}{c}")) + replacement;
        }

        return s.Replace(target, replacement, StringComparison.Ordinal);
    }

    public static string Replace(string s, object target, object replacement) =>
        Replace(s, target.ToString(), replacement.ToString());

    /// <summary>
    /// The regex is compiled anew on every call.
    /// </summary>
    public static string ReplaceAll(string s, string regex, string replacement) =>
        Pattern.Compile(regex).Matcher(s).ReplaceAll(replacement);

    public static string ReplaceFirst(string s, string regex, string replacement) =>
        Pattern.Compile(regex).Matcher(s).ReplaceFirst(replacement);

    public static bool Matches(string s, string regex) => Pattern.Matches(regex, s);
    public static string[] Split(string s, string regex) => Split(s, regex, 0);

    public static string[] Split(string s, string regex, int limit) =>
        Pattern.Compile(regex).Split(s, limit);

    public static string Repeat(string s, int count)
    {
        // A negative count throws IllegalArgumentException; zero yields the empty string.
        if (count < 0)
        {
            throw new IllegalArgumentException(Messages.cB() + count);
        }

        return string.Concat(Enumerable.Repeat(s, count));
    }

    public static string Concat(string s, string str) => s + str;

    public static string Join(string delimiter, params string[] elements) => string.Join(delimiter, elements);

    public static string Join(string delimiter, IEnumerable<string> elements) =>
        string.Join(delimiter, elements);

    public static string Join(object delimiter, IEnumerable<string> elements) =>
        string.Join(delimiter.ToString(), elements);

    /// <summary>
    /// Characters the encoding cannot represent, such as lone surrogates, are written as '?' by the
    /// fallback.
    /// </summary>
    public static sbyte[] GetBytes(string s) => (sbyte[])(object)EncodingLookup.Utf8.GetBytes(s);

    public static sbyte[] GetBytes(string s, string charsetName) =>
        (sbyte[])(object)EncodingLookup.GetCachedEncoding(charsetName).GetBytes(s);

    public static sbyte[] GetBytes(string s, Charset charset) => (sbyte[])(object)charset.GetEncoding().GetBytes(s);

    /// <summary>
    /// null renders as the Messages.aW() text; the nullable overloads below reuse that same text.
    /// </summary>
    public static string ValueOf(object obj) => obj == null ? Messages.aW() : JObject.ToString(obj);

    public static string ValueOf(char[] data) => new(data);
    public static string ValueOf(char[] data, int offset, int count) => new(data, offset, count);
    public static string CopyValueOf(char[] data) => new(data);
    public static string CopyValueOf(char[] data, int offset, int count) => new(data, offset, count);

    public static string ValueOf(bool b) => b ? Messages.Bm() : Messages.BM();
    public static string ValueOf(bool? b) => b == null ? Messages.aW() : b.Value ? Messages.Bm() : Messages.BM();
    public static string ValueOf(char c) => c.ToString();

    /// <summary>
    /// The invariant culture keeps digits and the minus sign independent of the current culture.
    /// </summary>
    public static string ValueOf(int i) => i.ToString(CultureInfo.InvariantCulture);
    public static string ValueOf(long l) => l.ToString(CultureInfo.InvariantCulture);
    public static string ValueOf(float f) => JavaFormat.Float(f);
    public static string ValueOf(double d) => JavaFormat.Double(d);
    public static string ValueOf(float? f) => f == null ? Messages.aW() : JavaFormat.Float(f.Value);
    public static string ValueOf(double? d) => d == null ? Messages.aW() : JavaFormat.Double(d.Value);

    /// <summary>
    /// A null locale is passed on to JFormatter.
    /// </summary>
    public static string Format(string format, params object[] args) => JFormatter.Format(null, format, args);

    public static string Format(Locale l, string format, params object[] args) => JFormatter.Format(l, format, args);

    /// <summary>
    /// Backs CASE_INSENSITIVE_ORDER and shares its folding rule with CompareToIgnoreCase.
    /// </summary>
    private sealed class CaseInsensitiveComparer : Comparator<string>
    {
        public int Compare(string a, string b) => CompareToIgnoreCase(a, b);
    }
}
