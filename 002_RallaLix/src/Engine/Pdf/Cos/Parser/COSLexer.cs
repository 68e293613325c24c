/*
 * Splits PDF bytes into tokens, reading straight from a RandomAccessBuffer and returning one token
 * per NextToken call. NextToken skips whitespace and % comments, records the start offset, then
 * picks a reader by the first byte: name, literal string, hex string, number or keyword. Names,
 * numbers and keywords stop just before the next non-regular byte, using Peek to look ahead. The
 * buffer position is the only state; callers share it through Position, Seek and GetBuffer, so a
 * Seek between calls moves where the next token is read. Keyword text matching a COSWriter
 * constant gets its own token type, such as OBJ or XREF.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Io;
using RallaLix.Engine.Pdf.Cos.Writer;

namespace RallaLix.Engine.Pdf.Cos.Parser;

/// <summary>
/// Lexer (tokenizer) for PDF content. Reads tokens directly from a
/// <see cref="RandomAccessBuffer"/>.
/// </summary>
public sealed class COSLexer
{
    /// <summary>
    /// Shared cursor that every reader advances; the lexer keeps no other state.
    /// </summary>
    private readonly RandomAccessBuffer buffer;

    public COSLexer(RandomAccessBuffer buffer)
    {
        // The buffer is stored as given, so reads here and reads by the caller move the same
        // position.
        this.buffer = buffer;
    }

    /// <summary>Creates a lexer over a heap-backed byte array (for in-memory streams).</summary>
    public COSLexer(sbyte[] data) : this(new RandomAccessBuffer(data))
    {
    }

    /// <summary>Returns the backing buffer.</summary>
    public RandomAccessBuffer GetBuffer()
    {
        return buffer;
    }

    /// <summary>Current read position.</summary>
    public int Position()
    {
        return buffer.Position();
    }

    /// <summary>Seeks to absolute position.</summary>
    public void Seek(long position)
    {
        buffer.Seek(position);
    }

    public static bool IsWhitespace(int c)
    {
        // The six PDF whitespace bytes: NUL, tab, line feed, form feed, carriage return and space.
        return c == 0 || c == 9 || c == 10 || c == 12 || c == 13 || c == 32;
    }

    public static bool IsEOL(int c)
    {
        return c == 10 || c == 13;
    }

    public static bool IsDelimiter(int c)
    {
        switch (c)
        {
            case 37: // %
            case 40: // (
            case 41: // )
            case 47: // /
            case 60: // <
            case 62: // >
            case 91: // [
            case 93: // ]
            case 123: // {
            case 125: // }
                return true;
            default:
                return false;
        }
    }

    public static bool IsRegular(int c)
    {
        // Excluding -1 makes every loop that runs while IsRegular(Peek()) holds stop at end of
        // input.
        return c != -1 && !IsWhitespace(c) && !IsDelimiter(c);
    }

    /// <summary>Skips whitespace and comments at the current position.</summary>
    public void SkipWhitespaceAndComments()
    {
        for (; ; )
        {
            // Peek does not consume, so a byte that is neither whitespace nor % is left for the
            // token reader.
            int peek = buffer.Peek();
            if (peek == -1)
            {
                break;
            }

            if (IsWhitespace(peek))
            {
                buffer.Read();
                continue;
            }

            // A comment runs to the end of its line, and the CR or LF that ends it is consumed
            // too. The outer loop then continues, so runs of comments and whitespace are all
            // skipped; a comment at end of input stops at -1.
            if (peek == 37) // %
            {
                int ch;
                do
                {
                    ch = buffer.Read();
                    if (ch == -1)
                    {
                        break;
                    }
                }
                while (!IsEOL(ch));
                continue;
            }

            break;
        }
    }

    /// <summary>Reads the next token, or returns <see cref="TokenType.EOF"/>.</summary>
    public Token NextToken()
    {
        SkipWhitespaceAndComments();
        // Taken after skipping, so the offset points at the token's first byte rather than at any
        // whitespace before it.
        int tokenStart = buffer.Position();
        int c = buffer.Read();
        if (c == -1)
        {
            // End of input gives an EOF token with null text, not an exception.
            return new Token(TokenType.EOF, tokenStart, (string)null);
        }

        switch (c)
        {
            case 47: // /name
                return ReadName(tokenStart);
            case 40: // literal string
                return ReadLiteralString(tokenStart);
            case 91: // [
                return new Token(TokenType.ARRAY_OPEN, tokenStart, "[");
            case 93: // ]
                return new Token(TokenType.ARRAY_CLOSE, tokenStart, "]");
            case 60: // <
                // One byte of lookahead tells a dictionary opener "<<" from a hex string "<...>".
                if (buffer.Peek() == 60)
                {
                    buffer.Read();
                    return new Token(TokenType.DICT_OPEN, tokenStart, "<<");
                }
                return ReadHexString(tokenStart);
            case 62: // >
                if (buffer.Peek() == 62)
                {
                    buffer.Read();
                    return new Token(TokenType.DICT_CLOSE, tokenStart, ">>");
                }
                // A lone ">" outside a hex string becomes a one-character KEYWORD instead of an
                // error.
                return new Token(TokenType.KEYWORD, tokenStart, ">");
            case 123: // {
            case 125: // }
                return new Token(TokenType.KEYWORD, tokenStart, JString.ValueOf((char)c));
            default:
                // Unread steps back over the first byte so the number and keyword readers see the
                // whole token, including a leading sign or digit.
                buffer.Unread();
                // Numbers may start with a sign or a dot, as in "-3", "+7" or ".5".
                if ((c >= '0' && c <= '9') || c == '.' || c == '-' || c == '+')
                {
                    return ReadNumberOrKeyword(tokenStart);
                }
                return ReadKeyword(tokenStart);
        }
    }

    /// <summary>
    /// Reads a name token; <c>#XX</c> hex escapes are decoded inline.
    /// </summary>
    private Token ReadName(int tokenStart)
    {
        // Starts after the consumed "/" and stops at the first non-regular byte, so "/A/B" yields
        // the name A and the next call yields B. Each decoded byte is stored as one char.
        RallaLix.Java.Lang.StringBuilder sb = new RallaLix.Java.Lang.StringBuilder();
        for (; ; )
        {
            int c = buffer.Peek();
            if (!IsRegular(c))
            {
                break;
            }
            buffer.Read();
            if (c == 35) // '#'
            {
                int h = buffer.Peek();
                // Two bytes of lookahead; if either is not a hex digit, the "#" is kept literally
                // and nothing further is consumed.
                int l = buffer.Peek(1);
                int hi = JCharacter.Digit(h, 16);
                int lo = JCharacter.Digit(l, 16);
                if (hi >= 0 && lo >= 0)
                {
                    buffer.Read();
                    buffer.Read();
                    // Example: "#4A" gives hi 4 and lo 10, so (4 << 4) | 10 = 74.
                    sb.Append((char)((hi << 4) | lo));
                    continue;
                }
            }
            sb.Append((char)c);
        }
        return new Token(TokenType.NAME, tokenStart, sb.ToString());
    }

    private Token ReadLiteralString(int tokenStart)
    {
        ByteArrayOutputStream bytes = new ByteArrayOutputStream();
        // Starts at 1 for the "(" that NextToken already consumed. Balanced inner parentheses are
        // kept, so "(a(b)c)" yields a(b)c. An unterminated string ends at end of input with the
        // bytes read so far.
        int openParens = 1;
        for (; ; )
        {
            int c = buffer.Read();
            if (c == -1)
            {
                break;
            }
            if (c == 92) // backslash
            {
                ReadEscapedChar(bytes);
                continue;
            }
            if (c == 40) // (
            {
                openParens++;
                bytes.Write(c);
                continue;
            }
            if (c == 41) // )
            {
                openParens--;
                if (openParens == 0)
                {
                    break;
                }
                bytes.Write(c);
                continue;
            }
            // A bare CR or a CR LF pair inside the string is stored as a single LF.
            if (c == 13)
            {
                if (buffer.Peek() == 10)
                {
                    buffer.Read();
                }
                bytes.Write(10);
                continue;
            }
            bytes.Write(c);
        }
        sbyte[] buf = bytes.ToByteArray();
        // The raw bytes go in the byte-array argument and the text is null, unlike the other token
        // kinds.
        return new Token(TokenType.STRING_LITERAL, tokenStart, null, buf);
    }

    private void ReadEscapedChar(ByteArrayOutputStream bytes)
    {
        // Reads the byte after the backslash; the backslash itself is never written.
        int c = buffer.Read();
        switch (c)
        {
            // A backslash before LF, or at end of input, is a line continuation and writes
            // nothing.
            case -1:
            case 10:
                break;
            case 110:
                bytes.Write(10);
                break;
            case 114:
                bytes.Write(13);
                break;
            case 116:
                bytes.Write(9);
                break;
            case 98:
                bytes.Write(8);
                break;
            case 102:
                bytes.Write(12);
                break;
            case 92:
            case 40:
            case 41:
                bytes.Write(c);
                break;
            // The same continuation for CR or CR LF; the optional LF is swallowed.
            case 13:
                if (buffer.Peek() == 10)
                {
                    buffer.Read();
                }
                break;
            default:
                // Octal escape of one to three digits. Example: "\101" gives 1, then 1*8+0 = 8,
                // then 8*8+1 = 65. Values over 255 are masked, so "\777" (511) writes 255.
                if (c >= 48 && c <= 55)
                {
                    int val = c - 48;
                    for (int i = 0; i < 2; i++)
                    {
                        int digit = buffer.Peek();
                        if (digit < 48 || digit > 55)
                        {
                            break;
                        }
                        val = (val << 3) | (buffer.Read() - 48);
                    }
                    bytes.Write(val & 0xFF);
                }
                else
                {
                    // For an unknown escape the backslash is dropped and the following byte is
                    // kept.
                    bytes.Write(c);
                }
                break;
        }
    }

    /// <summary>
    /// Reads up to and including the closing "&gt;" or end of input, dropping whitespace. The
    /// digits are neither checked nor decoded here; the token text holds the raw hex characters.
    /// </summary>
    private Token ReadHexString(int tokenStart)
    {
        StringBuilder sb = new StringBuilder();
        for (; ; )
        {
            int c = buffer.Read();
            if (c == -1 || c == 62)
            {
                break;
            }
            if (!IsWhitespace(c))
            {
                sb.Append((char)c);
            }
        }
        return new Token(TokenType.STRING_HEX, tokenStart, sb.ToString());
    }

    /// <summary>
    /// Collects an optional sign, then any run of digits, dots and further signs, without checking
    /// the format, so "1.2.3" or "3-4" each become one NUMBER text. A dot also counts as a digit,
    /// so "-." is returned as a number.
    /// </summary>
    private Token ReadNumberOrKeyword(int tokenStart)
    {
        StringBuilder sb = new StringBuilder();
        int c = buffer.Peek();
        if (c == 43 || c == 45)
        {
            sb.Append((char)buffer.Read());
        }
        bool hasDigit = false;
        for (; ; )
        {
            c = buffer.Peek();
            if (c >= 48 && c <= 57)
            {
                sb.Append((char)buffer.Read());
                hasDigit = true;
            }
            else if (c == 46)
            {
                sb.Append((char)buffer.Read());
                hasDigit = true;
            }
            else if (c == 45 || c == 43)
            {
                sb.Append((char)buffer.Read());
            }
            else
            {
                break;
            }
        }
        if (!hasDigit)
        {
            // With no digit or dot read, the remaining bytes are lexed as a keyword under the same
            // start offset.
            return ReadKeyword(tokenStart);
        }
        return new Token(TokenType.NUMBER, tokenStart, sb.ToString());
    }

    private Token ReadKeyword(int tokenStart)
    {
        StringBuilder sb = new StringBuilder();
        while (IsRegular(buffer.Peek()))
        {
            sb.Append((char)buffer.Read());
        }
        string keyword = sb.ToString();
        // Empty when the first byte is not regular, for example a stray ")". That single byte is
        // consumed as a one-character KEYWORD so the lexer always advances; at end of input the
        // text is COSWriter.EOL.
        if (JString.IsEmpty(keyword))
        {
            int ch = buffer.Read();
            return new Token(TokenType.KEYWORD, tokenStart, ch == -1 ? COSWriter.EOL : JString.ValueOf((char)ch));
        }
        // Switching on length and then on the first character narrows each keyword to at most one
        // string comparison; "endobj", for example, goes to length 6 and then 'e'.
        switch (keyword.Length)
        {
            case 4:
                switch (keyword[0])
                {
                    case 't':
                        if (COSWriter.COSBOOL_TRUE.Equals(keyword))
                        {
                            return new Token(TokenType.TRUE, tokenStart, keyword);
                        }
                        break;
                    case 'n':
                        if (COSWriter.JNULL.Equals(keyword))
                        {
                            return new Token(TokenType.NULL, tokenStart, keyword);
                        }
                        break;
                    case 'x':
                        if (COSWriter.XREF.Equals(keyword))
                        {
                            return new Token(TokenType.XREF, tokenStart, keyword);
                        }
                        break;
                }
                break;
            case 6:
                switch (keyword[0])
                {
                    case 'e':
                        if (COSWriter.ENDOBJ.Equals(keyword))
                        {
                            return new Token(TokenType.ENDOBJ, tokenStart, keyword);
                        }
                        break;
                    case 's':
                        if (COSWriter.STREAM.Equals(keyword))
                        {
                            return new Token(TokenType.STREAM, tokenStart, keyword);
                        }
                        break;
                }
                break;
            case 9:
                switch (keyword[0])
                {
                    case 'e':
                        if (COSWriter.ENDSTREAM.Equals(keyword))
                        {
                            return new Token(TokenType.ENDSTREAM, tokenStart, keyword);
                        }
                        break;
                    case 's':
                        if (COSWriter.STARTXREF.Equals(keyword))
                        {
                            return new Token(TokenType.STARTXREF, tokenStart, keyword);
                        }
                        break;
                }
                break;
            case 5:
                if (COSWriter.COSBOOL_FALSE.Equals(keyword))
                {
                    return new Token(TokenType.FALSE, tokenStart, keyword);
                }
                break;
            case 3:
                if (COSWriter.OBJ.Equals(keyword))
                {
                    return new Token(TokenType.OBJ, tokenStart, keyword);
                }
                break;
            case 1:
                // A lone "R" is compared directly rather than against a COSWriter constant and
                // marks the end of an indirect reference.
                if ('R' == keyword[0])
                {
                    return new Token(TokenType.REFERENCE_R, tokenStart, keyword);
                }
                break;
            case 7:
                if (COSWriter.TRAILER.Equals(keyword))
                {
                    return new Token(TokenType.TRAILER, tokenStart, keyword);
                }
                break;
        }
        // Any text that matched no reserved word, such as a content-stream operator, is returned
        // as a plain KEYWORD.
        return new Token(TokenType.KEYWORD, tokenStart, keyword);
    }
}
