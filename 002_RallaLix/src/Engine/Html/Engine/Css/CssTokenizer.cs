/*
 * Turns a CSS source string into a flat list of tokens. Tokenize calls Next repeatedly, and every
 * reader shares the single cursor `pos`: each one starts at the cursor, advances it past what it
 * consumed and returns one token. Tokenize also remembers whether the last colon followed a
 * `unicode-range` ident, so that values like `U+4??` are tried as unicode ranges before falling
 * back to Next. ReadName, ReadString and ReadUrl hand escapes to ReadEscape after stepping over
 * the backslash. An instance is single-use: once Tokenize reaches the end, the cursor stays at
 * `max` and later calls yield only EOF.
 */
namespace RallaLix.Engine.Html.Engine.Css
{

    /// <summary>
    /// A CSS tokenizer implementing the token grammar of the CSS Syntax
    /// specification (level 3): comments, strings, idents, functions, hashes,
    /// at-keywords, numbers, percentages, dimensions, urls and the punctuation
    /// tokens, with escape decoding and whitespace collapsing.
    /// </summary>
    public class CssTokenizer
    {
        /// <summary>The source text being tokenized.</summary>
        private readonly string src;
        /// <summary>The length of the source text.</summary>
        private readonly int max;
        /// <summary>The index of the next unconsumed character.</summary>
        private int pos;

        /// <summary>Create a tokenizer for the given source text.</summary>
        public CssTokenizer(string source)
        {
            // A null source is treated as empty, so Tokenize then returns a single EOF token.
            src = source == null ? "" : source;
            max = src.Length;
        }

        /// <summary>Tokenize the whole input into a list of tokens ending with EOF.</summary>
        public virtual RallaLix.Java.Util.List<CssToken> Tokenize()
        {
            RallaLix.Java.Util.ArrayList<CssToken> toks = new RallaLix.Java.Util.ArrayList<CssToken>();
            CssToken t;
            // Set by a colon whose preceding ident is `unicode-range`, and cleared by the next
            // semicolon or closing brace. Commas and whitespace leave it set, so `U+0-7F, U+100`
            // is read as two ranges.
            bool afterColon = false;
            do
            {
                // CssUnicodeRange returns null unless the cursor is on `U+` followed by a hex
                // digit or `?`, so whitespace after the colon still comes from Next. Without this
                // step, `U+4??` would split into an ident `U`, a number and delims.
                CssToken t0 = afterColon ? CssUnicodeRange() : null;
                t = t0 != null ? t0 : Next();
                if (t.type == CssToken.Type.COLON && toks.Size() > 0)
                {
                    CssToken prev = toks.Get(toks.Size() - 1);
                    // A single whitespace token is enough to skip here because Next collapses each
                    // whitespace run into one token.
                    if (prev.type == CssToken.Type.WHITESPACE && toks.Size() > 1)
                    {
                        prev = toks.Get(toks.Size() - 2);
                    }
                    // Any colon recomputes the flag, so a colon after some other property turns it
                    // off.
                    afterColon = prev.type == CssToken.Type.IDENT && string.Equals(prev.value, "unicode-range", System.StringComparison.OrdinalIgnoreCase);
                }
                else if (t.type == CssToken.Type.SEMICOLON || t.type == CssToken.Type.RBRACE)
                {
                    afterColon = false;
                }
                toks.Add(t);
            }
            while (t.type != CssToken.Type.EOF);
            // The list always ends in exactly one EOF token, because the loop stops on the first
            // EOF.
            return toks;
        }

        /// <summary>
        /// Try to recognise a unicode-range value (U+XX, U+XXXX<c>-</c>XXXX,
        /// U+1F3A2-1F44D, U+4??). Appears only inside unicode-range.
        /// </summary>
        private CssToken CssUnicodeRange()
        {
            // Needs at least three characters from the cursor: `u` or `U`, `+`, and one more.
            if (src.Length < pos + 3 || (src[pos] != 'u' && src[pos] != 'U') || src[pos + 1] != '+')
            {
                return null;
            }
            int i = pos + 2;
            int hexStart = i;
            // The start part accepts up to six hex digits or `?`. For example, `U+4??` reads `4??`
            // and yields `U+4??`, and `U+0025-00FF` stops at the hyphen.
            while (i < src.Length && i - hexStart < 6 && (CssTokenizer.IsHex(src[i]) || src[i] == '?'))
            {
                i++;
            }
            if (i == hexStart)
            {
                return null;
            }
            // The end part is taken only when a hex digit follows the hyphen, so in `U+0025-` the
            // hyphen is left for the next token.
            if (i + 1 < src.Length && src[i] == '-' && CssTokenizer.IsHex(src[i + 1]))
            {
                i++;
                int endStart = i;
                while (i < src.Length && i - endStart < 6 && CssTokenizer.IsHex(src[i]))
                {
                    i++;
                }
            }
            string token = src.Substring(pos, i - pos);
            pos = i;
            // The whole range text is returned unparsed as an IDENT token.
            return new CssToken(CssToken.Type.IDENT, token);
        }

        /// <summary>The character <c>k</c> positions after the cursor, or '\0' at end.</summary>
        private char Peek(int k)
        {
            int p = pos + k;
            // A position past the end yields `\0`, which none of the digit, hex, name-start or
            // whitespace predicates accept.
            return p < max ? src[p] : '\u0000';
        }

        private char Peek()
        {
            return Peek(0);
        }

        /// <summary>
        /// The next token; the cursor always advances, so repeated calls
        /// terminate (a lone EOF at least).
        /// </summary>
        public virtual CssToken Next()
        {
            // At end of input the cursor does not move, so every further call returns another EOF.
            if (pos >= max)
            {
                return new CssToken(CssToken.Type.EOF, "");
            }
            char c = src[pos];
            if (CssTokenizer.IsWhitespace(c))
            {
                while (pos < max && CssTokenizer.IsWhitespace(src[pos]))
                {
                    pos++;
                }
                // Every whitespace run, of any length or mix, becomes one token whose value is a
                // single space.
                return new CssToken(CssToken.Type.WHITESPACE, " ");
            }
            if (c == '/' && Peek(1) == '*')
            {
                // A comment produces no token; Next recurses to return the token after it. An
                // unterminated comment consumes the rest of the input.
                pos += 2;
                int end = src.IndexOf("*/", pos, System.StringComparison.Ordinal);
                pos = end < 0 ? max : end + 2;
                return Next();
            }
            if (c == '<' && string.CompareOrdinal(src, pos, "<!--", 0, 4) == 0)
            {
                pos += 4;
                return new CssToken(CssToken.Type.CDO, "<!--");
            }
            // This must come before the ident check: `--` would otherwise start an ident, so `-->`
            // would never become CDC.
            if (c == '-' && string.CompareOrdinal(src, pos, "-->", 0, 3) == 0)
            {
                pos += 3;
                return new CssToken(CssToken.Type.CDC, "-->");
            }
            if (c == '"' || c == '\'')
            {
                return ReadString(c);
            }
            // The HASH token is produced even when no name follows, as in `# `, and its value is
            // then empty; `@` behaves the same way.
            if (c == '#')
            {
                pos++;
                string name = ReadName();
                return new CssToken(CssToken.Type.HASH, name);
            }
            if (c == '@')
            {
                pos++;
                string name = ReadName();
                return new CssToken(CssToken.Type.AT_KEYWORD, name);
            }
            // A backslash followed by a newline is not an escape, so it falls through to the DELIM
            // case as a lone `\`.
            if (c == '\\' && Peek(1) != '\n')
            {
                return ReadIdentLike();
            }
            // A number starts with a digit, with `.`, `+` or `-` before a digit, or with `-.`
            // before a digit. So `.5`, `+3` and `-.5` are numeric, while `+.5` starts with a `+`
            // DELIM.
            if (CssTokenizer.IsDigit(c) || ((c == '.' || c == '+' || c == '-') && CssTokenizer.IsDigit(Peek(1))) || (c == '-' && Peek(1) == '.' && CssTokenizer.IsDigit(Peek(2))))
            {
                return ReadNumeric();
            }
            // A hyphen starts an ident only before a name-start character, another hyphen or a
            // backslash, which covers `-webkit-x` and `--var`.
            if (CssTokenizer.IsNameStart(c) || (c == '-' && (CssTokenizer.IsNameStart(Peek(1)) || Peek(1) == '-' || Peek(1) == '\\')))
            {
                return ReadIdentLike();
            }
            // Every remaining character is consumed alone. Anything not in the switch, such as
            // `>`, `.` or `*`, becomes a DELIM holding that character.
            pos++;
            switch (c)
            {
                case ':':
                    {
                        return new CssToken(CssToken.Type.COLON, ":");
                    }

                case ';':
                    {
                        return new CssToken(CssToken.Type.SEMICOLON, ";");
                    }

                case ',':
                    {
                        return new CssToken(CssToken.Type.COMMA, ",");
                    }

                case '[':
                    {
                        return new CssToken(CssToken.Type.LBRACKET, "[");
                    }

                case ']':
                    {
                        return new CssToken(CssToken.Type.RBRACKET, "]");
                    }

                case '(':
                    {
                        return new CssToken(CssToken.Type.LPAREN, "(");
                    }

                case ')':
                    {
                        return new CssToken(CssToken.Type.RPAREN, ")");
                    }

                case '{':
                    {
                        return new CssToken(CssToken.Type.LBRACE, "{");
                    }

                case '}':
                    {
                        return new CssToken(CssToken.Type.RBRACE, "}");
                    }

                default:
                    {
                        return new CssToken(CssToken.Type.DELIM, System.Convert.ToString(c));
                    }
            }
        }

        /// <summary>A (possibly bad) string token; cursor sits just past the opening quote.</summary>
        private CssToken ReadString(char q)
        {
            // Steps over the opening quote itself, since Next calls this with the cursor still on
            // the quote.
            pos++;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            while (pos < max)
            {
                char c = src[pos];
                if (c == q)
                {
                    pos++;
                    break;
                }
                // An unescaped newline ends the string without being consumed, so the next token
                // is WHITESPACE. A string cut off this way, or by end of input, is still typed
                // STRING.
                if (c == '\n')
                {
                    break;
                }
                if (c == '\\')
                {
                    pos++;
                    if (pos < max && src[pos] == '\n')
                    {
                        // A backslash before a newline is a line continuation, and both characters
                        // are dropped.
                        pos++;
                    }
                    else
                    {
                        sb.Append(ReadEscape());
                    }
                }
                else
                {
                    sb.Append(c);
                    pos++;
                }
            }
            return new CssToken(CssToken.Type.STRING, sb.ToString());
        }

        /// <summary>An ident, function or url token; a quoted url( stays a function token.</summary>
        private CssToken ReadIdentLike()
        {
            string s = ReadName();
            // The parenthesis must follow the name directly: `url (` gives an IDENT and a separate
            // LPAREN.
            if (pos < max && src[pos] == '(')
            {
                pos++;
                if (string.Equals(s, "url", System.StringComparison.OrdinalIgnoreCase))
                {
                    int save = pos;
                    while (pos < max && CssTokenizer.IsWhitespace(src[pos]))
                    {
                        pos++;
                    }
                    char c = pos < max ? src[pos] : '\u0000';
                    if (c == '"' || c == '\'')
                    {
                        // For a quoted url, the cursor goes back to just after `(`. The result is
                        // a FUNCTION `url` followed by the whitespace and STRING tokens, as for
                        // any other function.
                        pos = save;
                        return new CssToken(CssToken.Type.FUNCTION, s);
                    }
                    return ReadUrl();
                }
                return new CssToken(CssToken.Type.FUNCTION, s);
            }
            return new CssToken(CssToken.Type.IDENT, s);
        }

        /// <summary>An unquoted url up to ')', tolerating whitespace before the close.</summary>
        private CssToken ReadUrl()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Reads up to the first `)` or end of input, keeping quotes and inner whitespace
            // literally. The result is trimmed at both ends, so `url( a.png )` yields `a.png`.
            while (pos < max)
            {
                char c = src[pos];
                if (c == ')')
                {
                    pos++;
                    break;
                }
                if (c == '\\')
                {
                    pos++;
                    // An escape lets a `)` appear in the url, since `\)` decodes to `)` without
                    // closing it.
                    sb.Append(ReadEscape());
                }
                else
                {
                    sb.Append(c);
                    pos++;
                }
            }
            return new CssToken(CssToken.Type.URL, sb.ToString().Trim());
        }

        /// <summary>A number, percentage or dimension token per the spec grammar.</summary>
        private CssToken ReadNumeric()
        {
            int start = pos;
            if (Peek() == '+' || Peek() == '-')
            {
                pos++;
            }
            while (pos < max && CssTokenizer.IsDigit(src[pos]))
            {
                pos++;
            }
            // A fraction is read only when a digit follows the dot, so in `1.` the dot is left to
            // become a DELIM.
            if (pos < max && src[pos] == '.' && CssTokenizer.IsDigit(Peek(1)))
            {
                pos++;
                while (pos < max && CssTokenizer.IsDigit(src[pos]))
                {
                    pos++;
                }
            }
            if (pos < max && (src[pos] == 'e' || src[pos] == 'E'))
            {
                int expStart = pos;
                pos++;
                if (pos < max && (src[pos] == '+' || src[pos] == '-'))
                {
                    pos++;
                }
                if (pos < max && CssTokenizer.IsDigit(src[pos]))
                {
                    while (pos < max && CssTokenizer.IsDigit(src[pos]))
                    {
                        pos++;
                    }
                }
                else
                {
                    // Without digits after the exponent marker, the cursor returns to the `e`, so
                    // it can start a unit. For example, `2em` reads `2`, then `em` as a dimension,
                    // while `1e3` reads 1000.
                    pos = expStart;
                }
            }
            float num;
            try
            {
                // The invariant culture makes `.` the decimal separator regardless of the machine
                // locale. Text that does not parse becomes 0.
                num = float.Parse(src.Substring(start, pos - start), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (System.FormatException)
            {
                num = 0;
            }
            if (pos < max && src[pos] == '%')
            {
                pos++;
                // The number is kept as written, so `50%` gives 50, not 0.5.
                return new CssToken(CssToken.Type.PERCENTAGE, "%", num, Unit.PERCENT);
            }
            if (pos < max && (CssTokenizer.IsNameStart(src[pos]) || src[pos] == '\\'))
            {
                string unit = ReadName();
                // The token value keeps the unit text as written, and the mapped unit goes
                // alongside it. For example, `12px` yields the value `px` with the number 12.
                return new CssToken(CssToken.Type.DIMENSION, unit, num, UnitMembers.FromSuffix(unit));
            }
            // A plain number has an empty value, so only `number` carries its data.
            return new CssToken(CssToken.Type.NUMBER, "", num, Unit.NONE);
        }

        /// <summary>The run of name-chars at the cursor, with escapes decoded.</summary>
        private string ReadName()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            while (pos < max)
            {
                // Stops at the first character that is neither a name character nor a backslash,
                // so the result can be empty.
                char c = src[pos];
                if (CssTokenizer.IsNameChar(c))
                {
                    sb.Append(c);
                    pos++;
                }
                else if (c == '\\')
                {
                    pos++;
                    sb.Append(ReadEscape());
                }
                else
                {
                    break;
                }
            }
            return sb.ToString();
        }

        /// <summary>A hex escape (\hhhhhh) or single-char escape; '\0' substitution per spec.</summary>
        private string ReadEscape()
        {
            // Called with the cursor just past the backslash. A backslash at end of input decodes
            // to U+FFFD.
            if (pos >= max)
            {
                return "\ufffd";
            }
            char c = src[pos];
            if (CssTokenizer.IsHex(c))
            {
                int start = pos;
                int count = 0;
                // At most six hex digits are read, which also keeps the parsed value within int
                // range.
                while (pos < max && count < 6 && CssTokenizer.IsHex(src[pos]))
                {
                    pos++;
                    count++;
                }
                int cp;
                try
                {
                    cp = System.Convert.ToInt32(src.Substring(start, pos - start), 16);
                }
                catch (System.FormatException)
                {
                    cp = 0xFFFD;
                }
                // One whitespace character after a hex escape ends it and is swallowed. For
                // example, `\41 B` inside a name decodes to `AB`.
                if (pos < max && CssTokenizer.IsWhitespace(src[pos]))
                {
                    pos++;
                }
                // Zero, values above U+10FFFF and the surrogate range D800–DFFF become U+FFFD.
                // This must happen before ConvertFromUtf32, which throws for out-of-range and
                // surrogate values. Code points above FFFF come back as a surrogate pair.
                if (cp == 0 || cp > unchecked((int)0x10FFFF) || (cp >= 55296 && cp <= 57343))
                {
                    cp = 0xFFFD;
                }
                return char.ConvertFromUtf32(cp);
            }
            // Any other character stands for itself, so `\.` yields `.`.
            pos++;
            return System.Convert.ToString(c);
        }

        /// <summary>True for the spec's whitespace characters (space, tab, newline, CR, FF).</summary>
        public static bool IsWhitespace(char c)
        {
            return c == ' ' || c == '\t' || c == '\n' || c == '\r' || c == '\f';
        }

        /// <summary>True for an ASCII decimal digit.</summary>
        public static bool IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }

        /// <summary>True for an ASCII hexadecimal digit.</summary>
        public static bool IsHex(char c)
        {
            return IsDigit(c) || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
        }

        /// <summary>True for a name-start character (letter, underscore or non-ASCII).</summary>
        public static bool IsNameStart(char c)
        {
            // Every character at or above 128 counts as a name-start character, so non-ASCII
            // identifiers tokenize as names.
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '_' || c >= 128;
        }

        /// <summary>True for a name character (name-start, digit or hyphen).</summary>
        public static bool IsNameChar(char c)
        {
            // Digits and hyphens can continue a name but cannot start one; Next handles a leading
            // hyphen separately.
            return IsNameStart(c) || IsDigit(c) || c == '-';
        }
    }
}
