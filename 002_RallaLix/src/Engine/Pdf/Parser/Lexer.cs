using RallaLix.Engine.Pdf.Parser.Obj;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Pdf.Parser
{
    /// <summary>
    /// Splits PDF bytes into objects: numbers, strings, names, booleans, null and commands. The
    /// byte after the last token is held in currentChar, so the stream position is always one past
    /// it.
    /// </summary>
    public sealed class Lexer
    {
        /// <summary>The space character; bytes at or below it end a header token.</summary>
        public const int SPACE = 0x20;

        public Stream.Stream stream;

        private int currentChar;

        public Lexer(Stream.Stream stream)
        {
            this.stream = stream;
            // Primes currentChar so GetObj starts on the first byte.
            NextChar();
        }

        /// <summary>Reads the next byte into currentChar and returns it; -1 at the end.</summary>
        public int NextChar()
        {
            currentChar = stream.GetByte();
            return currentChar;
        }

        /// <summary>The white-space characters of PDF 32000-1, 7.2.2.</summary>
        public static bool IsSpace(int ch)
        {
            return ch == 0x20 || ch == 0x0A || ch == 0x0D || ch == 0x09 || ch == 0x0C || ch == 0x00;
        }

        private static bool IsDelimiter(int ch)
        {
            return ch == '(' || ch == ')' || ch == '<' || ch == '>' || ch == '[' || ch == ']'
                || ch == '{' || ch == '}' || ch == '/' || ch == '%';
        }

        private static bool IsRegular(int ch)
        {
            // ch >= 0 keeps the end of data (-1) from counting as regular, which ends the read
            // loops.
            return ch >= 0 && !IsSpace(ch) && !IsDelimiter(ch);
        }

        private static int HexValue(int ch)
        {
            if (ch >= '0' && ch <= '9')
            {
                return ch - '0';
            }
            if (ch >= 'A' && ch <= 'F')
            {
                return ch - 'A' + 10;
            }
            if (ch >= 'a' && ch <= 'f')
            {
                return ch - 'a' + 10;
            }
            return -1;
        }

        /// <summary>
        /// Returns the next object, skipping white space and comments; EOF.OBJ at the end.
        /// </summary>
        public Obj.Obj GetObj()
        {
            int ch = currentChar;
            bool comment = false;
            for (; ; )
            {
                // End of data inside a comment also gives EOF.
                if (ch < 0)
                {
                    return EOF.OBJ;
                }
                if (comment)
                {
                    // The line end itself is then skipped as white space.
                    if (ch == 0x0A || ch == 0x0D)
                    {
                        comment = false;
                    }
                }
                else if (ch == '%')
                {
                    comment = true;
                }
                else if (!IsSpace(ch))
                {
                    break;
                }
                ch = NextChar();
            }

            switch (ch)
            {
                case '0': case '1': case '2': case '3': case '4':
                case '5': case '6': case '7': case '8': case '9':
                // A sign or a dot starts a number, e.g. ".5" or "+3".
                case '+': case '-': case '.':
                    return GetNumber();
                case '(':
                    return GetString();
                case '/':
                    return GetName();
                case '[':
                    // Each token is consumed, so currentChar is past it.
                    NextChar();
                    return Cmd.Get("[");
                case ']':
                    NextChar();
                    return Cmd.Get("]");
                case '<':
                    ch = NextChar();
                    if (ch == '<')
                    {
                        NextChar();
                        return Cmd.Get("<<");
                    }
                    // currentChar already holds the byte after '<', where the hex digits start.
                    return GetHexString();
                case '>':
                    ch = NextChar();
                    if (ch == '>')
                    {
                        NextChar();
                        return Cmd.Get(">>");
                    }
                    return Cmd.Get(">");
                case '{':
                    NextChar();
                    return Cmd.Get("{");
                case '}':
                    NextChar();
                    return Cmd.Get("}");
                case ')':
                    NextChar();
                    // The ')' is consumed first, so reading can go on after the exception.
                    throw new InvalidPdfFileFormatException("Illegal character: )");
            }

            // Any other byte starts a keyword running to the next white space, delimiter or end,
            // e.g. "obj" or "R".
            StringBuilder sb = new StringBuilder();
            sb.Append((char)ch);
            while ((ch = NextChar()) >= 0 && IsRegular(ch))
            {
                sb.Append((char)ch);
            }
            string keyword = sb.ToString();
            // Matched case-sensitively, so "True" is a command.
            if (JString.Equals("true", keyword))
            {
                return new Bool(true);
            }
            if (JString.Equals("false", keyword))
            {
                return new Bool(false);
            }
            if (JString.Equals("null", keyword))
            {
                return Null.OBJ;
            }
            return Cmd.Get(keyword);
        }

        /// <summary>
        /// Reads an integer or a real. Signs after the first are skipped, so "--5" reads as -5; a
        /// sign or dot with no digits reads as 0.
        /// </summary>
        private Obj.Obj GetNumber()
        {
            int ch = currentChar;
            bool negative = false;
            while (ch == '-' || ch == '+')
            {
                // Any minus makes the number negative: "+-5" and "-+5" both read as -5.
                negative |= ch == '-';
                ch = NextChar();
            }
            StringBuilder sb = new StringBuilder();
            bool real = false;
            for (; ; )
            {
                if (ch >= '0' && ch <= '9')
                {
                    sb.Append((char)ch);
                }
                else if (ch == '.' && !real)
                {
                    // Only the first dot counts; "1.2.3" reads as 1.2 and leaves ".3" for the next
                    // token.
                    real = true;
                    sb.Append('.');
                }
                else
                {
                    break;
                }
                ch = NextChar();
            }
            string digits = sb.ToString();
            if (JString.Equals(digits, "") || JString.Equals(digits, "."))
            {
                return new Int(0);
            }
            // Parsed as a double so that long runs of digits do not overflow.
            double value = JDouble.ParseDouble(digits);
            if (negative)
            {
                value = -value;
            }
            // A dot always gives a Real, e.g. "5."; an integer beyond int range, e.g. 3000000000,
            // also becomes a Real.
            if (!real && value >= int.MinValue && value <= int.MaxValue)
            {
                return new Int((int)value);
            }
            return new Real(value);
        }

        /// <summary>
        /// Reads a literal string up to its balancing close parenthesis (PDF 32000-1, 7.3.4.2).
        /// </summary>
        private Obj.Obj GetString()
        {
            ByteArrayOutputStream bytes = new ByteArrayOutputStream();
            // Counts unescaped parentheses; balanced pairs stay in the string.
            int depth = 1;
            int ch = NextChar();
            for (; ; )
            {
                if (ch < 0)
                {
                    // An unterminated string returns what was read so far.
                    break;
                }
                if (ch == '(')
                {
                    depth++;
                    bytes.Write(ch);
                }
                else if (ch == ')')
                {
                    if (--depth == 0)
                    {
                        NextChar();
                        break;
                    }
                    bytes.Write(ch);
                }
                else if (ch == '\\')
                {
                    ch = NextChar();
                    switch (ch)
                    {
                        case -1:
                            // With a backslash at the end, ch is -1 and the loop then stops.
                            continue;
                        case 'n':
                            bytes.Write('\n');
                            break;
                        case 'r':
                            bytes.Write('\r');
                            break;
                        case 't':
                            bytes.Write('\t');
                            break;
                        case 'b':
                            bytes.Write('\b');
                            break;
                        case 'f':
                            bytes.Write('\f');
                            break;
                        case '0': case '1': case '2': case '3':
                        case '4': case '5': case '6': case '7':
                            // Up to three octal digits, high bits dropped: \101 gives 65, \777
                            // gives 255, and \0053 gives 5 followed by '3'.
                            int code = ch - '0';
                            ch = NextChar();
                            if (ch >= '0' && ch <= '7')
                            {
                                code = (code << 3) + (ch - '0');
                                ch = NextChar();
                                if (ch >= '0' && ch <= '7')
                                {
                                    code = (code << 3) + (ch - '0');
                                    ch = NextChar();
                                }
                            }
                            bytes.Write(code & 0xFF);
                            // ch already holds the next byte.
                            continue;
                        case '\r':
                            // A backslash before a line end continues the string on the next line.
                            ch = NextChar();
                            if (ch == '\n')
                            {
                                ch = NextChar();
                            }
                            continue;
                        case '\n':
                            ch = NextChar();
                            continue;
                        default:
                            // Any other escaped byte is kept without the backslash, e.g. \( gives
                            // ( and \q gives q.
                            bytes.Write(ch);
                            break;
                    }
                }
                else if (ch == '\r')
                {
                    // A bare CR or a CR LF inside the string becomes one LF.
                    bytes.Write('\n');
                    if ((ch = NextChar()) == '\n')
                    {
                        ch = NextChar();
                    }
                    continue;
                }
                else
                {
                    bytes.Write(ch);
                }
                ch = NextChar();
            }
            return new Str(bytes.ToByteArray(), false);
        }

        /// <summary>
        /// Reads a hex string up to '&gt;'; white space is skipped and an odd last digit is read as
        /// if followed by 0.
        /// </summary>
        private Obj.Obj GetHexString()
        {
            ByteArrayOutputStream bytes = new ByteArrayOutputStream();
            // Starts at currentChar, because GetObj already consumed the '<'.
            int ch = currentChar;
            int first = -1;
            for (; ; )
            {
                if (ch < 0)
                {
                    break;
                }
                if (ch == '>')
                {
                    NextChar();
                    break;
                }
                // Non-hex bytes, white space among them, are skipped without error.
                int digit = HexValue(ch);
                if (digit >= 0)
                {
                    if (first < 0)
                    {
                        first = digit;
                    }
                    else
                    {
                        bytes.Write((first << 4) | digit);
                        first = -1;
                    }
                }
                ch = NextChar();
            }
            if (first >= 0)
            {
                // For example <901FA> gives 90 1F A0.
                bytes.Write(first << 4);
            }
            return new Str(bytes.ToByteArray(), true);
        }

        /// <summary>
        /// Reads a name after its slash; #xx stands for the byte with hex code xx.
        /// </summary>
        private Obj.Obj GetName()
        {
            ByteArrayOutputStream bytes = new ByteArrayOutputStream();
            // Skips the slash; a bare "/" gives an empty name.
            int ch = NextChar();
            while (IsRegular(ch))
            {
                if (ch == '#')
                {
                    int hi = HexValue(NextChar());
                    // The low digit is read only after a valid high one.
                    int lo = hi >= 0 ? HexValue(NextChar()) : -1;
                    if (hi >= 0 && lo >= 0)
                    {
                        // For example #20 gives a space.
                        bytes.Write((hi << 4) | lo);
                        ch = NextChar();
                        continue;
                    }
                    bytes.Write('#');
                    // The byte that failed is examined again, so "#G1" reads as "#G1".
                    ch = currentChar;
                    continue;
                }
                bytes.Write(ch);
                ch = NextChar();
            }
            return new Name(bytes.ToByteArray());
        }

        /// <summary>
        /// Moves past the next line end (CR, LF or CR LF); currentChar is then the first byte of the
        /// next line.
        /// </summary>
        public void SkipToNextLine()
        {
            int ch = currentChar;
            while (ch >= 0)
            {
                // CR LF counts as one line end.
                if (ch == 0x0D)
                {
                    ch = NextChar();
                    if (ch == 0x0A)
                    {
                        NextChar();
                    }
                    break;
                }
                if (ch == 0x0A)
                {
                    NextChar();
                    break;
                }
                ch = NextChar();
            }
        }
    }
}
