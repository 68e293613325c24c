/*
 * Turns a path expression into a COSPath by scanning the trimmed text once with a moving cursor.
 * Parse first looks for an object-reference root or a trailer-style prefix word, and ParseSegments
 * then consumes the rest. A '/' separates steps, and '[n]' or a bare digit run becomes an index.
 * Digits that match the object-reference pattern become a reference jump, and anything else is
 * read by ParseName, which handles backslash and two-hex-digit escapes. EscapeName writes names
 * with backslash escapes that ParseName reads back.
 */
using System;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Regex;

namespace RallaLix.Engine.Pdf.Cos.Path
{
    public sealed class COSPathParser
    {
        private static readonly Pattern OBJECT_REF_PATTERN = Pattern.Compile(Pdfbox.ObjectRefPattern);
        private static readonly Pattern PREFIX_PATTERN = Pattern.Compile(Pdfbox.PrefixPattern);

        private readonly string text;
        /// <summary>
        /// The scan cursor is shared by every parsing method, and each method advances it past the
        /// text it consumed.
        /// </summary>
        private int position;

        private COSPathParser(string text)
        {
            this.text = text;
        }

        public static COSPath Parse(string expression)
        {
            // A null expression is rejected before trimming. Leading and trailing whitespace are
            // removed so they never reach ParseName.
            if (expression == null)
            {
                throw new COSPathException(Pdfbox.Path_expression_must_not_be_null);
            }
            return new COSPathParser(JString.Trim(expression)).Parse();
        }

        private COSPath Parse()
        {
            List<COSPathSegment> segments = new ArrayList<COSPathSegment>();
            COSPath.RootKind? rootKind = COSPath.RootKind.TRAILER;
            COSObjectKey rootRef = null;
            // Both patterns are tried at offset zero, and a reference root takes priority over a
            // prefix word when both match.
            Matcher refMatcher = MatchAt(OBJECT_REF_PATTERN, position);
            Matcher prefixMatcher = MatchAt(PREFIX_PATTERN, position);
            if (refMatcher != null)
            {
                rootKind = COSPath.RootKind.OBJECT_REF;
                // Group 1 is the object number and group 2 the generation, parsed as long and int
                // to build the COSObjectKey.
                rootRef = new COSObjectKey(JLong.ParseLong(refMatcher.Group(1)), JInteger.ParseInt(refMatcher.Group(2)));
                position = refMatcher.End();
            }
            else if (prefixMatcher != null && IsTrailerPath(prefixMatcher.Group(1)))
            {
                // For the Pdfbox.Root_lower or Pdfbox.R_lower words, the path implicitly begins
                // with a Root name step. A Pdfbox.Trailer word only moves the cursor past the
                // prefix.
                string word = JString.ToLowerCase(prefixMatcher.Group(1), Locale.ROOT);
                position = prefixMatcher.End();
                if (Pdfbox.Root_lower.Equals(word) || Pdfbox.R_lower.Equals(word))
                {
                    segments.Add(COSPathSegment.Name(Pdfbox.Root));
                }
            }
            // If neither root form matched, the cursor is still at zero and the whole text is read
            // as segments starting from the trailer.
            ParseSegments(segments);
            // Rejects any text the segment loop left unconsumed and reports the offset where it
            // stopped.
            if (position != JString.Length(text))
            {
                throw new COSPathException(Pdfbox.Unexpected_text_at + position + Pdfbox.Colon + JString.Substring(text, position) + Pdfbox.CloseQuote);
            }
            return new COSPath(rootKind, rootRef, segments);
        }

        /// <summary>
        /// The word is lowered with Locale.ROOT, so any letter case is accepted.
        /// </summary>
        private bool IsTrailerPath(string word)
        {
            string lower = JString.ToLowerCase(word, Locale.ROOT);
            return Pdfbox.Trailer.Equals(lower) || Pdfbox.Root_lower.Equals(lower) || Pdfbox.R_lower.Equals(lower);
        }

        /// <summary>
        /// Loops until the cursor reaches the end of the text. A '/' only advances the cursor, so
        /// repeated or trailing slashes add no empty segments. Example: Kids[2] gives a name Kids
        /// and then index 2. Kids/2 gives the same two segments through the digit branch, as long
        /// as 2 does not match the object-reference pattern.
        /// </summary>
        private void ParseSegments(List<COSPathSegment> segments)
        {
            while (position < JString.Length(text))
            {
                char current = JString.CharAt(text, position);
                if (current == '/')
                {
                    position++;
                    if (position >= JString.Length(text))
                    {
                        return;
                    }
                }
                else if (current == '[')
                {
                    // The index text runs up to the first ']' after the '[' and is trimmed of
                    // spaces. A missing ']' is an error reported at the bracket's position.
                    int close = JString.IndexOf(text, ']', position);
                    if (close < 0)
                    {
                        throw new COSPathException(Pdfbox.Unterminated_array_index_at + position);
                    }
                    string token = JString.Trim(JString.Substring(text, position + 1, close));
                    segments.Add(COSPathSegment.Index(ParseInt(token, position)));
                    position = close + 1;
                }
                else if (JCharacter.IsDigit(current))
                {
                    // A digit run is first tried as a reference and is read as a plain index only
                    // when that match fails.
                    Matcher refMatcher = MatchAt(OBJECT_REF_PATTERN, position);
                    if (refMatcher != null)
                    {
                        long number = JLong.ParseLong(refMatcher.Group(1));
                        int generation = JInteger.ParseInt(refMatcher.Group(2));
                        segments.Add(COSPathSegment.ObjectRef(new COSObjectKey(number, generation)));
                        position = refMatcher.End();
                    }
                    else
                    {
                        int start = position;
                        while (position < JString.Length(text) && JCharacter.IsDigit(JString.CharAt(text, position)))
                        {
                            position++;
                        }
                        segments.Add(COSPathSegment.Index(ParseInt(JString.Substring(text, start, position), start)));
                    }
                }
                else
                {
                    segments.Add(COSPathSegment.Name(ParseName()));
                }
            }
        }

        /// <summary>
        /// Converts JInteger's NumberFormatException into a COSPathException that carries the
        /// rejected token and its starting offset.
        /// </summary>
        private int ParseInt(string token, int at)
        {
            try
            {
                return JInteger.ParseInt(token);
            }
            catch (NumberFormatException)
            {
                throw new COSPathException(Pdfbox.Invalid_array_index + token + Pdfbox.At_position + at);
            }
        }

        /// <summary>
        /// Reads one name up to the next '/' or '[' or the end of the text. Digits inside a name
        /// stay part of it, because only the start of a segment is checked for a digit.
        /// </summary>
        private string ParseName()
        {
            StringBuilder name = new StringBuilder();
            while (position < JString.Length(text))
            {
                char current = JString.CharAt(text, position);
                if (current == '/' || current == '[')
                {
                    break;
                }
                // A backslash makes the next character literal. A lone backslash at the very end
                // is kept as itself.
                if (current == '\\' && position + 1 < JString.Length(text))
                {
                    name.Append(JString.CharAt(text, position + 1));
                    position += 2;
                }
                else if (current == '#' && position + 2 < JString.Length(text))
                {
                    // A '#' followed by two hex digits becomes a single character. For A#20B, the
                    // digits 2 and 0 give (2 << 4) | 0 = 0x20, so the name is A, space, B. In any
                    // other case the '#' is kept and the next characters are read normally.
                    int hi = JCharacter.Digit(JString.CharAt(text, position + 1), 16);
                    int lo = JCharacter.Digit(JString.CharAt(text, position + 2), 16);
                    if (hi >= 0 && lo >= 0)
                    {
                        name.Append((char) ((hi << 4) | lo));
                        position += 3;
                    }
                    else
                    {
                        name.Append(current);
                        position++;
                    }
                }
                else
                {
                    name.Append(current);
                    position++;
                }
            }
            return name.ToString();
        }

        /// <summary>
        /// Region plus LookingAt anchors the match at offset, so the pattern must start exactly at
        /// the cursor but need not reach the end of the text. A null result means no match.
        /// </summary>
        private Matcher MatchAt(Pattern pattern, int offset)
        {
            if (offset > JString.Length(text))
            {
                return null;
            }
            Matcher matcher = pattern.Matcher(text);
            matcher.Region(offset, JString.Length(text));
            if (!matcher.LookingAt())
            {
                return null;
            }
            return matcher;
        }

        /// <summary>
        /// Backslash-escapes '/', '[' and backslash itself, so ParseName reads each one back as a
        /// literal character instead of a separator or an escape.
        /// </summary>
        public static string EscapeName(string name)
        {
            StringBuilder escaped = new StringBuilder();
            for (int i = 0; i < JString.Length(name); i++)
            {
                char c = JString.CharAt(name, i);
                if (c == '/' || c == '[' || c == '\\')
                {
                    escaped.Append('\\');
                }
                escaped.Append(c);
            }
            return escaped.ToString();
        }
    }
}
