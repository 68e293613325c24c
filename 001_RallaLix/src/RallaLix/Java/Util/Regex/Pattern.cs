/*
 * Turns a Java regular expression and Java flag bits into a .NET Regex, caching the compiled
 * result by pattern text and flags so equal Patterns share one Regex object. The constructor maps
 * flags to RegexOptions, then either escapes the whole text under LITERAL or rewrites Java-only
 * syntax through TranslateRegex, and reports .NET parse errors as PatternSyntaxException. Matcher
 * instances read the Regex through GetCompiledRegex and use EscapeReplacement to convert Java
 * replacement strings. Split applies Java's splitting rules on top of Regex.Matches.
 */
namespace RallaLix.Java.Util.Regex;
using Lang;

/// <summary>
/// Java-compatible regex Pattern using System.Text.RegularExpressions.
/// </summary>
public sealed class Pattern
{
    /// <summary>
    /// Bit values that callers combine with | and pass to Compile(regex, flags).
    /// </summary>
    public const int
    UNIX_LINES = 0x01, CASE_INSENSITIVE = 0x02, COMMENTS = 0x04,
    MULTILINE = 0x08, LITERAL = 0x10, DOTALL = 0x20,
    UNICODE_CASE = 0x40, UNICODE_CHARACTER_CLASS = 0x100;

    /// <summary>
    /// Static and shared across threads, so every read and write happens under lock(_cache); the
    /// key is the original Java text plus flags, not the translated text.
    /// </summary>
    static readonly Dictionary<(string Pattern, int Flags), System.Text.RegularExpressions.Regex> _cache = new();

    readonly string _pattern;
    readonly int _flags;
    readonly System.Text.RegularExpressions.Regex _regex;

    internal System.Text.RegularExpressions.Regex GetCompiledRegex() => _regex;

    Pattern(string pattern, int flags)
    {
        _pattern = pattern;
        _flags = flags;
        lock (_cache)
        {
            if (!_cache.TryGetValue((pattern, flags), out var cached))
            {
                // CultureInvariant is always set, so IgnoreCase does not depend on the current
                // thread culture.
                var options = System.Text.RegularExpressions.RegexOptions.CultureInvariant;
                if ((flags & CASE_INSENSITIVE) != 0) options |= System.Text.RegularExpressions.RegexOptions.IgnoreCase;
                if ((flags & MULTILINE) != 0) options |= System.Text.RegularExpressions.RegexOptions.Multiline;
                if ((flags & DOTALL) != 0) options |= System.Text.RegularExpressions.RegexOptions.Singleline;
                if ((flags & COMMENTS) != 0) options |= System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace;
                string netPat = (flags & LITERAL) != 0 ? System.Text.RegularExpressions.Regex.Escape(pattern)
                              : TranslateRegex(pattern, (flags & UNICODE_CHARACTER_CLASS) != 0);
                // A failed compile throws before the cache write, so a bad pattern is never cached
                // and each attempt throws again.
                try { cached = new System.Text.RegularExpressions.Regex(netPat, options); }
                catch (System.ArgumentException ex) { throw new PatternSyntaxException(
                    ex.Message + "; pattern: " + pattern); }
                _cache[(pattern, flags)] = cached;
            }
            _regex = cached;
        }
    }

    public static Pattern Compile(string regex) => new(regex, 0);
    public static Pattern Compile(string regex, int flags) => new(regex, flags);
    public static bool Matches(string regex, string input) => Compile(regex).Matcher(input).Matches();
    /// <summary>
    /// An \E cannot sit inside \Q...\E, so each one closes the quote, adds an escaped backslash and
    /// E, then reopens it; for example, a\Eb becomes \Qa\E\\E\Qb\E.
    /// </summary>
    public static string Quote(string s) => "\\Q" + s.Replace("\\E", "\\E\\\\E\\Q") + "\\E";

    public Matcher Matcher(string input) => new(this, input);
    public Matcher Matcher(object input) => new(this, input.ToString());

    public string Pattern_() => _pattern;
    public int Flags() => _flags;
    public override string ToString() => _pattern;

    public string[] Split(string input) => Split(input, 0);
    public string[] Split(string input, int limit)
    {
        var results = new System.Collections.Generic.List<string>();
        int count = 0;
        bool positiveLimit = limit > 0;
        var matcher = GetCompiledRegex().Matches(input);
        foreach (System.Text.RegularExpressions.Match m in matcher)
        {
            // With a positive limit, stops once limit-1 pieces exist, so the final piece holds the
            // rest of the input.
            if (positiveLimit && results.Count >= limit - 1) break;
            // A zero-length match at index 0 produces no leading empty piece.
            if (count == 0 && m.Index == 0 && m.Length == 0) continue;
            results.Add(input.Substring(count, m.Index - count));
            count = m.Index + m.Length;
        }
        // No piece was cut, so the whole input is the single element.
        if (count == 0 && results.Count == 0) return new[] { input };
        results.Add(input.Substring(count));
        int size = results.Count;
        // Limit zero drops trailing empty strings, and a negative limit keeps them; for example,
        // "a,b,," split on "," yields a, b, "", "" and is trimmed to a, b.
        if (limit == 0) while (size > 0 && results[size - 1].Length == 0) size--;
        return results.GetRange(0, size).ToArray();
    }

    /// <summary>
    /// Converts a Java regex pattern to a .NET regex pattern, translating Java-specific syntax
    /// (\Q...\E quoting, POSIX classes, named classes, character class intersection, possessive quantifiers).
    ///</summary>
    internal static string TranslateRegex(string p, bool unicodeCharClass)
    {
        var sb = new System.Text.StringBuilder(p.Length + 16);
        // Tracks [...] nesting so that escapes are written in a form that is valid inside a class
        // or standalone.
        int charClassDepth = 0;
        for (int i = 0; i < p.Length; i++)
        {
            char ch = p[i];
            // A lone trailing backslash fails this test and is copied unchanged below.
            if (ch == '\\' && i + 1 < p.Length)
            {
                char next = p[++i];
                switch (next)
                {
                    case 'Q': {
                        // A \Q with no matching \E quotes the rest of the pattern.
                        int end = p.IndexOf("\\E", i + 1, System.StringComparison.Ordinal);
                        string q = end >= 0 ? p.Substring(i + 1, end - (i + 1)) : p.Substring(i + 1);
                        sb.Append(charClassDepth > 0 ? EscapeInCharClass(q) : System.Text.RegularExpressions.Regex.Escape(q));
                        // end+1 lands on the E, and the loop's i++ then steps past it.
                        i = end < 0 ? p.Length : end + 1;
                        continue;
                    }
                    case 'D': case 'S': case 'W': case 'd': case 's': case 'w':
                        // With UNICODE_CHARACTER_CLASS the shorthand passes through; otherwise it
                        // becomes an explicit ASCII set, for example \d becomes [0-9] and \W
                        // becomes [^a-zA-Z_0-9].
                        if (unicodeCharClass) { sb.Append('\\').Append(next); continue; }
                        bool isWord = next == 'W' || next == 'w';
                        string ascii = isWord ? "a-zA-Z_0-9" : (next == 'D' || next == 'd') ? @"0-9" : " \\t\\n\\x0B\\f\\r";
                        bool outer = char.IsUpper(next);
                        // Inside a class the set is inserted without brackets, while the negated
                        // forms fall back to .NET's own \W, \D or \S.
                        if (charClassDepth > 0) sb.Append(outer ? (next=='W'?@"\W":next=='D'?@"\D":@"\S") : ascii);
                        else sb.Append(outer ? "[^" : "[").Append(ascii).Append(']');
                        continue;
                    // \h becomes an explicit set of horizontal space characters, left unbracketed
                    // inside a class.
                    case 'h': sb.Append(charClassDepth > 0 ? "\\x09\\x20\\xA0\\u1680\\u180e\\p{Zs}" : "[\\x09\\x20\\xA0\\u1680\\u180e\\p{Zs}]"); continue;
                    case 'P': case 'p': {
                        string prop;
                        // Reads either a braced name such as \p{Alpha} or a single letter such as
                        // \pL.
                        if (i + 1 < p.Length && p[i+1] == '{') {
                            int close = p.IndexOf('}', i);
                            prop = p.Substring(i + 2, close - (i + 2));
                            i = close;
                        } else {
                            prop = p[++i].ToString();
                        }
                        if (PosixMap.TryGetValue(prop, out var posix)) {
                            // A negated \P is always written as a bracketed [^...] set, even
                            // inside a class.
                            bool neg = next == 'P';
                            if (charClassDepth > 0 && !neg) sb.Append(posix);
                            else sb.Append(neg ? "[^" : "[").Append(posix).Append(']');
                        } else {
                            // Other names go to .NET as \p or \P with a leading Is removed when at
                            // least two characters follow it; for example, IsLu becomes Lu.
                            sb.Append('\\').Append(next).Append('{').Append((prop.StartsWith("Is", System.StringComparison.Ordinal) && prop.Length > 3) ? prop[2..] : prop).Append('}'); }
                        continue;
                    }
                    default: sb.Append('\\').Append(next); continue;
                }
            }
            if (ch == '[') {
                // Java intersection: when && is followed by [ inside a class, the two ampersands
                // are removed; [^ becomes .NET subtraction -[, and a plain [ becomes a nested
                // class.
                if (charClassDepth > 0 && i > 0 && p[i - 1] == '&' && i > 1 && p[i - 2] == '&') {
                    sb.Length -= 2; if (i + 1 < p.Length && p[i + 1] == '^') { sb.Append("-["); i++; } else sb.Append('[');
                    charClassDepth++;
                } else { charClassDepth++; sb.Append(ch); }
            } else if (ch == ']' && charClassDepth > 0) { charClassDepth--; sb.Append(ch); }
            else if (ch != '+' || charClassDepth != 0 || i <= 0 || "*+".IndexOf(p[i - 1]) < 0 || (i > 1 && p[i - 2] == '\\')) sb.Append(ch);
        }
        return sb.ToString();
    }

    static string EscapeInCharClass(string s)
    {
        var sb = new System.Text.StringBuilder();
        // Escapes the characters that carry meaning inside a .NET character class.
        foreach (char c in s) { if ("\\]^&-".IndexOf(c) >= 0) sb.Append('\\'); sb.Append(c); }
        return sb.ToString();
    }

    // Converts a Java replacement string to .NET replacement syntax
    internal static string EscapeReplacement(string s)
    {
        var sb = new System.Text.StringBuilder(s.Length);
        for (int i = 0; i < s.Length; i++)
        {
            char ch = s[i];
            // A backslash makes the following character literal and is itself dropped; a dollar is
            // doubled, as .NET reads a single one as a group reference.
            if (ch == '\\' && i + 1 < s.Length)
            {
                char next = s[++i];
                // Example: \$ becomes $$ and \\ becomes a single backslash.
                sb.Append(next == '$' ? "$$" : next.ToString());
                continue;
            }
            // ${name} is copied unchanged, because .NET uses the same named-group form.
            if (ch == '$' && i + 1 < s.Length && s[i + 1] == '{')
            {
                int close = s.IndexOf('}', i);
                sb.Append(s, i, close - i + 1);
                i = close;
                continue;
            }
            if (ch == '$' && i + 1 < s.Length && char.IsAsciiDigit(s[i + 1]))
            {
                // Only one digit is taken, so $12 becomes ${1}2.
                sb.Append("${").Append(s[++i]).Append('}');
                continue;
            }
            // Also covers a $ at the very end of the string.
            if (ch == '$') throw new IllegalArgumentException("Illegal group reference: $ must be followed by a digit");
            sb.Append(ch);
        }
        return sb.ToString();
    }

    // POSIX/Unicode character class names mapped to .NET equivalents (within [...]).
    static Dictionary<string,string> PosixMap { get; } = new() {
        ["Lower"] = "a-z", ["Upper"] = "A-Z", ["ASCII"] = "\\x00-\\x7F",
        ["Alpha"] = "a-zA-Z", ["Digit"] = "0-9", ["Alnum"] = "a-zA-Z0-9",
        ["Punct"] = "\\p{P}", ["Graph"] = "\\p{L}\\p{M}\\p{N}\\p{P}\\p{S}",
        ["Print"] = "\\p{L}\\p{M}\\p{N}\\p{P}\\p{S} ", ["Blank"] = " \\t", ["Cntrl"] = "\\p{Cc}",
        ["Space"] = " \\t\\n\\x0B\\f\\r", ["XDigit"] = "0-9A-Fa-f",
        ["IsLatin"] = "\\p{IsLatin-1Supplement}", ["IsGreek"] = "\\p{IsGreek}",
        ["IsDevanagari"] = "\\p{IsDevanagari}", ["IsArmenian"] = "\\p{IsArmenian}",
        ["IsBengali"] = "\\p{IsBengali}", ["IsBopomofo"] = "\\p{IsBopomofo}",
        ["IsMongolian"] = "\\p{IsMongolian}", ["IsTibetan"] = "\\p{IsTibetan}",
        ["IsEthiopic"] = "\\p{IsEthiopic}", ["IsCherokee"] = "\\p{IsCherokee}",
        ["IsTamil"] = "\\p{IsTamil}", ["IsEmoticon"] = "\\p{So}",
        ["IsHangul"] = "\\p{IsHangulJamo}", ["IsMusicalSymbols"] = "\\p{IsAncient Greek Musical Notation}",
        ["IsCyrillic"] = "\\p{IsCyrillic}", ["IsBraille"] = "\\p{IsBraillePatterns}",
        ["IsCJK"] = "\\p{IsCJKUnifiedIdeographs}", ["IsYi"] = "\\p{IsYiRadicals}",
        ["IsHiragana"] = "\\p{IsHiragana}", ["IsKatakana"] = "\\p{IsKatakana}",
        ["IsThai"] = "\\p{IsThai}", ["IsBalinese"] = "\\u1B00-\\u1B7F",
        ["IsArabic"] = "\\p{IsArabic}", ["IsLao"] = "\\p{IsLao}",
        ["IsAlphabetic"] = "\\p{L}", ["IsL"] = "\\p{L}",
    };
}
