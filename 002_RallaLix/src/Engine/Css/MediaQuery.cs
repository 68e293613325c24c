/*
 * Parses a media list into a tree of tokens and checks it against a set of media names and a
 * width. ParseMediaList splits the text at commas outside parentheses into MediaQuery containers.
 * ParseMediaQuery breaks each query into words and bracketed groups and infers their types from
 * neighbouring tokens. ParseMediaFeature splits a group into feature, colon and value tokens.
 * Matches walks this tree through Container.Matches, where ParseDimensionValue converts value
 * tokens before they are compared with the width.
 */
using RallaLix.Java.Util;
using RallaLix.Java.Util.Regex;
using RallaLix.Java.Lang;
namespace RallaLix.Engine.Css;

public class MediaQuery
{
    /// <summary>
    /// Multiplier for the units equal to BG() and BM(); for example, 1.5 in either unit becomes 24.
    /// </summary>
    private const double dpiNormal = 16.0;

    public static double ParseDimensionValue(string value)
    {
        // Extra scale applied on top of the unit factors in the later branches: 28.35 * 1.35 =
        // 38.2725, 72 * 1.35 = 97.2 and 12 * 1.35 = 16.2.
        double pointFactor = 1.35;
        value = JString.Trim(value);
        // The leading run of digits, signs and dots is the number, and the trimmed rest is the
        // unit, so "2.5 x" splits into "2.5" and "x". A sign or dot anywhere in that run stays in
        // the number part, and an 'e' ends the run.
        int i = 0;
        for (; i < JString.Length(value); i++)
        {
            char ch = JString.CharAt(value, i);
            if (!JCharacter.IsDigit(ch) && ch != '-' && ch != '+' && ch != '.')
            {
                break;
            }
        }
        string numberPart = JString.Substring(value, 0, i);
        string unit = JString.Trim(JString.Substring(value, i));
        double result = JDouble.ParseDouble(numberPart);
        // A unit equal to BF(), Bp() or Bl() leaves the number unchanged; otherwise the factor of
        // the first unit string that matches is applied.
        if (!JString.Equals(baa.bgq.BF(), unit))
        {
            if (JString.Equals(baa.bgq.BG(), unit))
            {
                result *= dpiNormal;
            }
            else if (JString.Equals(baa.bgq.BM(), unit))
            {
                result *= dpiNormal;
            }
            else if (JString.Equals(baa.bgq.Bf(), unit))
            {
                result *= 8.0;
            }
            else if (!JString.Equals(baa.bgq.Bp(), unit))
            {
                if (JString.Equals(baa.bgq.Bg(), unit))
                {
                    result *= 28.35 * pointFactor;
                }
                else if (JString.Equals(baa.bgq.BH(), unit))
                {
                    result *= 28.35 * pointFactor;
                }
                else if (JString.Equals(baa.bgq.BK(), unit))
                {
                    // Example: 2 in this unit gives 2 * 72 * 1.35 = 194.4.
                    result *= 72.0 * pointFactor;
                }
                else if (JString.Equals(baa.bgq.Bi(), unit))
                {
                    result *= pointFactor;
                }
                else if (JString.Equals(baa.bgq.Bj(), unit) || JString.Equals(baa.bgq.BJ(), unit))
                {
                    result *= 12.0 * pointFactor;
                }
                else if (!JString.Equals(baa.bgq.Bl(), unit))
                {
                    // A unit that matches none of the strings above is rejected, with the whole
                    // trimmed input in the message. Container.Matches catches this exception when
                    // it evaluates a bound.
                    throw new NumberFormatException(value);
                }
            }
        }
        return result;
    }

    public static ArrayList<MediaQueryParser.Token> ParseMediaList(string css)
    {
        // A new parser is built on each call, so its mode stack is not shared between callers of
        // these static helpers.
        return new MediaQueryParser().ParseMediaList(css);
    }

    /// <summary>
    /// Linear search that skips null entries; an empty array gives false.
    /// </summary>
    private static bool Contains(string mediaType, string[] media)
    {
        for (int i = 0; i < media.Length; i++)
        {
            if (media[i] != null && JString.Equals(media[i], mediaType))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The queries in the list are alternatives: the first top-level token whose Matches returns
    /// true ends the search with true. A leading Url token is a plain Token, whose Matches returns
    /// false for its type, so it cannot decide the result.
    /// </summary>
    public static bool Matches(string css, string[] media, int width, bool debug)
    {
        foreach (MediaQueryParser.Token token in new MediaQueryParser().ParseMediaList(css))
        {
            if (token.Matches(media, width))
            {
                if (debug)
                {
                    // When debug is set, the input is printed after every match of the BdY()
                    // pattern is replaced by ba() and the result is trimmed. The marker that
                    // follows differs between a match and no match.
                    JSystem.out_.Println(baa.bgq.dB() + JString.Trim(JString.ReplaceAll(css, baa.bgq.BdY(), baa.bgq.ba())) + baa.bgq.Bdy());
                }
                return true;
            }
        }
        if (debug)
        {
            JSystem.out_.Println(baa.bgq.dB() + JString.Trim(JString.ReplaceAll(css, baa.bgq.BdY(), baa.bgq.ba())) + baa.bgq.BdZ());
        }
        return false;
    }

    public static string Dump(string css)
    {
        ArrayList<MediaQueryParser.Token> tokens = ParseMediaList(css);
        StringBuilder builder = new StringBuilder();
        foreach (MediaQueryParser.Token token in tokens)
        {
            builder.Append(JString.Trim(token.Dump(baa.bgq.M()))).Append(baa.bgq.Bdz());
        }
        // The last two characters of the joined text are cut off. ParseMediaList adds the final
        // query in every case, so at least one entry has been appended by this point.
        return builder.Substring(0, builder.Length() - 2);
    }

    public class MediaQueryParser
    {
        public Pattern LEADING_WS;
        public Pattern TRAILING_WS;
        public Pattern URL_PREFIX;
        /// <summary>
        /// Stack of quote and brace contexts used only by ParseMediaFeature. That method clears it
        /// and pushes a Normal frame at the start of each call, and a colon splits the feature only
        /// while the top frame is Normal.
        /// </summary>
        public Stack<Processing> modes;

        public virtual ArrayList<Token> ParseMediaFeature(string string_, int index)
        {
            modes.Clear();
            modes.Add(new Processing());
            ArrayList<Token> result = new ArrayList<Token>();
            Token featureToken = null;
            string feature = baa.bgq.M();
            Token colonToken = null;
            Token valueToken = null;
            int offset = index;
            string body = string_;
            // When the text starts with jA() and ends with eq(), one character is dropped from
            // each end. offset is raised by one so that indices in body still map back to
            // positions in the caller's string.
            if (JString.StartsWith(string_, baa.bgq.jA()) && JString.EndsWith(string_, baa.bgq.eq()))
            {
                body = JString.Substring(string_, 1, JString.Length(string_) - 1);
                offset++;
            }
            for (int i = 0; i < JString.Length(body); i++)
            {
                char c = JString.CharAt(body, i);
                // A quote opens a Str frame only when the top frame has isCalculationEnabled set,
                // and only the Interpolation frames pushed for '{' set it. The matching quote
                // closes the frame unless a backslash precedes it. Quotes in Normal mode change
                // nothing.
                if (c == '\'' || c == '"')
                {
                    Processing current = modes.Peek();
                    if (current.isCalculationEnabled)
                    {
                        modes.Push(new Processing(ProcessingMode.Str, c, false));
                    }
                    else if (ProcessingMode.Str == current.mode && current.ch == c && JString.CharAt(body, i - 1) != '\\')
                    {
                        modes.Pop();
                    }
                }
                // Braces nest Interpolation frames, so a colon inside them stays part of the
                // feature text.
                if (c == '{')
                {
                    modes.Push(new Processing(ProcessingMode.Interpolation, '\0', true));
                }
                else if (c == '}')
                {
                    modes.Pop();
                }
                Processing top = modes.Peek();
                if (top.mode == ProcessingMode.Normal && c == ':')
                {
                    // Everything after the first colon found in Normal mode becomes the value. The
                    // loop stops here, so any later colons stay inside the value.
                    string rest = JString.Substring(body, i + 1);
                    Matcher leading = LEADING_WS.Matcher(rest);
                    Matcher trailing = TRAILING_WS.Matcher(rest);
                    valueToken = new Token(TokenType.Value, leading.Find() ? JString.Substring(rest, leading.Start(), leading.End()) : baa.bgq.M(), trailing.Find() ? JString.Substring(rest, trailing.Start(), trailing.End()) : baa.bgq.M(), JString.Trim(rest));
                    // sourceIndex points at the first character of the trimmed value in the
                    // caller's string. For body "a: 5" with index 10 and a one-character before,
                    // it is 1 + 1 + 1 + 10 = 13, the position of '5'.
                    valueToken.sourceIndex = JString.Length(valueToken.before) + i + 1 + offset;
                    // The colon's after shares the value's before text. Its own before is filled
                    // in once the feature token exists.
                    colonToken = new Token(TokenType.Colon, null, valueToken.before, baa.bgq.dA(), i + offset);
                    break;
                }
                // Characters before the colon, braces and quotes included, build up the feature
                // name. With no colon, the whole body becomes the feature and only that one token
                // is returned.
                feature += c;
            }
            Matcher leadingFeature = LEADING_WS.Matcher(feature);
            Matcher trailingFeature = TRAILING_WS.Matcher(feature);
            featureToken = new Token(TokenType.MediaFeature, leadingFeature.Find() ? JString.Substring(feature, leadingFeature.Start(), leadingFeature.End()) : baa.bgq.M(), trailingFeature.Find() ? JString.Substring(feature, trailingFeature.Start(), trailingFeature.End()) : baa.bgq.M(), JString.Trim(feature));
            // The feature's sourceIndex skips its before text and is counted from offset.
            featureToken.sourceIndex = JString.Length(featureToken.before) + offset;
            result.Add(featureToken);
            if (colonToken != null)
            {
                colonToken.before = featureToken.after;
                result.Add(colonToken);
            }
            if (valueToken != null)
            {
                result.Add(valueToken);
            }
            return result;
        }

        /// <summary>
        /// The first pass splits one query into words and bracketed groups; the second pass types
        /// the words left untyped. index is the query's start in the full list, so every
        /// sourceIndex is absolute.
        /// </summary>
        public virtual ArrayList<Token> ParseMediaQuery(string string_, int index)
        {
            ArrayList<Token> result = new ArrayList<Token>();
            int depth = 0;
            bool inToken = false;
            Token token = new Token();
            for (int i = 0; i < JString.Length(string_); i++)
            {
                char c = JString.CharAt(string_, i);
                if (!inToken)
                {
                    if (JCharacter.IsWhitespace(c))
                    {
                        // Whitespace before a token builds up in before. After Reset this field is
                        // null, and C# concatenation treats that null as empty.
                        token.before += c;
                    }
                    else
                    {
                        // A token that starts with '(' is typed MediaFeatureExpression at once.
                        // Inside a token, '(' and '{' raise depth and ')' and '}' lower it, so
                        // spaces inside a group do not end the token.
                        if (c == '(')
                        {
                            token.type = TokenType.MediaFeatureExpression;
                            depth++;
                        }
                        token.value = c.ToString() ?? baa.bgq.M();
                        token.sourceIndex = index + i;
                        inToken = true;
                    }
                }
                else
                {
                    token.value += c;
                    if (c == '{' || c == '(')
                    {
                        depth++;
                    }
                    if (c == ')' || c == '}')
                    {
                        depth--;
                    }
                }
                if (!inToken || depth != 0)
                {
                    continue;
                }
                // At depth 0 a token ends after a ')', at the last character, or before
                // whitespace. A word directly followed by '(' therefore takes in the whole group.
                if (c != ')' && i != JString.Length(string_) - 1 && !JCharacter.IsWhitespace(JString.CharAt(string_, i + 1)))
                {
                    continue;
                }
                // Only the values Fh(), BOy() and gQ() are typed as keywords here; other words
                // stay untyped until the second pass.
                if (JString.Equals(baa.bgq.Fh(), token.value) || JString.Equals(baa.bgq.BOy(), token.value) || JString.Equals(baa.bgq.gQ(), token.value))
                {
                    token.type = TokenType.Keyword;
                }
                if (TokenType.MediaFeatureExpression == token.type)
                {
                    token.tokens = ParseMediaFeature(token.value, token.sourceIndex);
                }
                // A copy is stored because token is reset and reused. Token's copy constructor
                // leaves out tokens, so a token with a sub-list is wrapped in a Container, which
                // keeps it.
                result.Add((token.tokens != null) ? new Container(token) : new Token(token));
                token.Reset();
                inToken = false;
            }
            for (int j = 0; j < result.Size(); j++)
            {
                token = result.Get(j);
                if (j > 0)
                {
                    // Each token's after is set to the whitespace before the next token, so
                    // neighbours share the gap text. The last token's after stays null.
                    result.Get(j - 1).after = token.before;
                }
                // Tokens typed in the first pass, or by a look-ahead below, are left as they are.
                if (token.type != null)
                {
                    continue;
                }
                if (j > 0)
                {
                    if (TokenType.MediaFeatureExpression == result.Get(j - 1).type)
                    {
                        token.type = TokenType.Keyword;
                    }
                    else if (JString.Equals(baa.bgq.Fh(), result.Get(j - 1).value) || JString.Equals(baa.bgq.BOy(), result.Get(j - 1).value))
                    {
                        token.type = TokenType.MediaType;
                    }
                    else if (JString.Equals(baa.bgq.gQ(), result.Get(j - 1).value))
                    {
                        token.type = TokenType.MediaFeatureExpression;
                    }
                    else if (TokenType.MediaType == result.Get(j - 1).type)
                    {
                        // After a media type, an untyped last word becomes an expression.
                        // Otherwise the word becomes a keyword when the next token is an
                        // expression, and an expression when it is not.
                        if (result.Size() <= j + 1)
                        {
                            token.type = TokenType.MediaFeatureExpression;
                        }
                        else
                        {
                            token.type = ((TokenType.MediaFeatureExpression == result.Get(j + 1).type) ? TokenType.Keyword : TokenType.MediaFeatureExpression);
                        }
                    }
                }
                if (j != 0)
                {
                    continue;
                }
                // The rules for the first token look ahead and may also type the next one or two
                // tokens. Example: for words w1 and w2 followed by a group, j+1 is untyped and j+2
                // is an expression. So w1 becomes MediaType and w2 Keyword, and w2 is skipped at j
                // = 1.
                if (result.Size() <= j + 1)
                {
                    token.type = TokenType.MediaType;
                    continue;
                }
                TokenType? nextType = result.Get(j + 1).type;
                if (TokenType.MediaFeatureExpression == nextType || TokenType.Keyword == nextType)
                {
                    token.type = TokenType.MediaType;
                    continue;
                }
                if (result.Size() > j + 2)
                {
                    if (TokenType.MediaFeatureExpression == result.Get(j + 2).type)
                    {
                        token.type = TokenType.MediaType;
                        result.Get(j + 1).type = TokenType.Keyword;
                        continue;
                    }
                    if (TokenType.Keyword == result.Get(j + 2).type)
                    {
                        token.type = TokenType.Keyword;
                        result.Get(j + 1).type = TokenType.MediaType;
                        continue;
                    }
                }
                // Three untyped words before a group become Keyword, MediaType and Keyword.
                if (result.Size() > j + 3 && TokenType.MediaFeatureExpression == result.Get(j + 3).type)
                {
                    token.type = TokenType.Keyword;
                    result.Get(j + 1).type = TokenType.MediaType;
                    result.Get(j + 2).type = TokenType.Keyword;
                }
            }
            return result;
        }

        public virtual ArrayList<Token> ParseMediaList(string string_)
        {
            ArrayList<Token> result = new ArrayList<Token>();
            int start = 0;
            int depth = 0;
            Matcher urlMatcher = URL_PREFIX.Matcher(string_);
            // When URL_PREFIX matches, the scan starts right after the match with depth 1. It
            // stops past the ')' that brings depth to zero, so nested parentheses stay inside the
            // url text.
            if ((urlMatcher.Find() ? urlMatcher.Group(0) : null) != null)
            {
                int end = urlMatcher.End();
                int urlDepth = 1;
                while (urlDepth > 0)
                {
                    char c = JString.CharAt(string_, end);
                    if (c == '(')
                    {
                        urlDepth++;
                    }
                    if (c == ')')
                    {
                        urlDepth--;
                    }
                    end++;
                }
                // url is the trimmed text between the end of the match and that closing ')'. Query
                // splitting resumes right after it.
                string url = JString.Trim(JString.Substring(string_, urlMatcher.End(), end - 1));
                Matcher afterUrl = LEADING_WS.Matcher(JString.Substring(string_, end));
                result.Add(0, new Token(TokenType.Url, urlMatcher.Find() ? JString.Substring(string_, 0, urlMatcher.End()) : baa.bgq.M(), afterUrl.Find() ? JString.Substring(string_, afterUrl.Start(), afterUrl.End()) : baa.bgq.M(), url, JString.Length(url)));
                start = end;
            }
            for (int i = start; i < JString.Length(string_); i++)
            {
                char ch = JString.CharAt(string_, i);
                if (ch == '(')
                {
                    depth++;
                }
                if (ch == ')')
                {
                    depth--;
                }
                // Only commas at parenthesis depth 0 separate queries, so a comma inside a group
                // stays in its query.
                if (depth != 0 || ch != ',')
                {
                    continue;
                }
                string query = JString.Substring(string_, start, i);
                Matcher leading = LEADING_WS.Matcher(query);
                Matcher trailing = TRAILING_WS.Matcher(query);
                string leadingText = (leading.Find() ? JString.Substring(query, leading.Start(), leading.End()) : baa.bgq.M());
                // The container's value is the trimmed query, and its sourceIndex skips the
                // leading text. ParseMediaQuery gets the untrimmed query together with start, so
                // child indices are absolute. Example: for "a, b", the comma at 1 yields "a" at 0,
                // and start becomes 2.
                result.Add(new Container(TokenType.MediaQuery, JString.Trim(query), start + JString.Length(leadingText), ParseMediaQuery(query, start), leadingText, trailing.Find() ? JString.Substring(query, trailing.Start(), trailing.End()) : baa.bgq.M()));
                start = i + 1;
            }
            // The text after the last comma is added in every case, even when it is empty, so the
            // result holds at least one query.
            string lastQuery = JString.Substring(string_, start);
            Matcher lastLeading = LEADING_WS.Matcher(lastQuery);
            Matcher lastTrailing = TRAILING_WS.Matcher(lastQuery);
            string lastLeadingText = (lastLeading.Find() ? JString.Substring(lastQuery, lastLeading.Start(), lastLeading.End()) : baa.bgq.M());
            result.Add(new Container(TokenType.MediaQuery, JString.Trim(lastQuery), start + JString.Length(lastLeadingText), ParseMediaQuery(lastQuery, start), lastLeadingText, lastTrailing.Find() ? JString.Substring(lastQuery, lastTrailing.Start(), lastTrailing.End()) : baa.bgq.M()));
            return result;
        }

        /// <summary>
        /// The three patterns are compiled once per parser. The modes stack starts empty and
        /// receives its base frame in ParseMediaFeature.
        /// </summary>
        public MediaQueryParser()
        {
            LEADING_WS = Pattern.Compile(baa.bgq.BOZ());
            TRAILING_WS = Pattern.Compile(baa.bgq.BOz());
            URL_PREFIX = Pattern.Compile(baa.bgq.BoA());
            this.modes = new Stack<Processing>();
        }

        /// <summary>
        /// One frame of the mode stack: its mode, the quote character that opened a Str frame, and
        /// whether quotes may open a Str frame on top of it.
        /// </summary>
        public class Processing
        {
            public ProcessingMode? mode;
            public char ch;
            public bool isCalculationEnabled;

            /// <summary>
            /// Base frame in Normal mode, with isCalculationEnabled left false so quotes are
            /// ignored.
            /// </summary>
            public Processing()
            {
                mode = ProcessingMode.Normal;
                ch = '\0';
            }

            public Processing(ProcessingMode? mode, char ch, bool isCalculationEnabled)
            {
                this.mode = mode;
                this.ch = ch;
                this.isCalculationEnabled = isCalculationEnabled;
            }
        }

        public class Token
        {
            public TokenType? type;
            public string before;
            public string after;
            public string value;
            /// <summary>
            /// Position of value in the full media list text.
            /// </summary>
            public int sourceIndex;
            /// <summary>
            /// Child tokens, set for containers and for a group token that is waiting to be wrapped
            /// in ParseMediaQuery.
            /// </summary>
            public ArrayList<Token> tokens;

            public Token(TokenType? type, string before, string after, string value, int sourceIndex)
            {
                this.type = type;
                this.before = before;
                this.after = after;
                this.value = value;
                this.sourceIndex = sourceIndex;
            }

            public Token(TokenType? type, string before, string after, string value)
            {
                this.type = type;
                this.before = before;
                this.after = after;
                this.value = value;
            }

            public Token()
            {
            }

            /// <summary>
            /// Copies every field except tokens.
            /// </summary>
            public Token(Token token)
            {
                type = token.type;
                before = token.before;
                after = token.after;
                value = token.value;
                sourceIndex = token.sourceIndex;
            }

            /// <summary>
            /// Clears every field so that ParseMediaQuery can reuse the same object for the next
            /// token.
            /// </summary>
            public virtual void Reset()
            {
                type = null;
                before = null;
                after = null;
                value = null;
                sourceIndex = 0;
                tokens = null;
            }

            /// <summary>
            /// A media type matches when its value is in media. A colon matches in every case, so
            /// it never fails an expression. Any other plain token returns false.
            /// </summary>
            public virtual bool Matches(string[] media, int width)
            {
                if (type == TokenType.MediaType)
                {
                    return Contains(value, media);
                }
                if (type == TokenType.Colon)
                {
                    return true;
                }
                return false;
            }

            public virtual string Dump(string prefix)
            {
                return prefix + baa.bgq.ep() + type.ToString() + baa.bgq.A() + value + baa.bgq.bW();
            }

            public override string ToString()
            {
                return baa.bgq.ep() + type.ToString() + baa.bgq.A() + value + baa.bgq.bW();
            }
        }

        public class Container : Token
        {
            public Container(TokenType? type, string value, int sourceIndex, ArrayList<Token> tokens, string before, string after)
            {
                this.type = type;
                this.value = value;
                this.sourceIndex = sourceIndex;
                this.tokens = tokens;
                this.before = before;
                this.after = after;
            }

            public Container(Token container)
            {
                type = container.type;
                value = container.value;
                sourceIndex = container.sourceIndex;
                tokens = container.tokens;
                before = container.before;
                after = container.after;
            }

            /// <summary>
            /// Children are checked in order. A MediaFeature equal to alB() or ala() marks the next
            /// Value as a lower or upper bound on width. A keyword equal to Fh() inverts the final
            /// result, but the early returns of false are not inverted. Example: with width 800, a
            /// lower-bound feature and a value that parses to 1000 give false, since 1000 &gt; 800.
            /// </summary>
            public override bool Matches(string[] media, int width)
            {
                bool result = true;
                bool negated = false;
                if (tokens != null)
                {
                    bool lowerBound = false;
                    bool upperBound = false;
                    foreach (Token token in tokens)
                    {
                        // A child whose value starts with bX() makes the whole container fail at
                        // once.
                        if (token.value != null && JString.StartsWith(token.value, baa.bgq.bX()))
                        {
                            return false;
                        }
                        if (token.type == TokenType.Keyword)
                        {
                            if (JString.Equals(baa.bgq.Fh(), token.value))
                            {
                                negated = true;
                            }
                        }
                        else if (token.type == TokenType.MediaFeature)
                        {
                            if (JString.Equals(baa.bgq.alB(), token.value))
                            {
                                lowerBound = true;
                            }
                            else if (JString.Equals(baa.bgq.ala(), token.value))
                            {
                                upperBound = true;
                            }
                        }
                        else if (token.type == TokenType.Value)
                        {
                            // A value that is not a known dimension causes a failure only while a
                            // bound is pending; otherwise it is ignored.
                            try
                            {
                                double dimension = MediaQuery.ParseDimensionValue(token.value);
                                if (lowerBound)
                                {
                                    if (dimension > width)
                                    {
                                        result = false;
                                        break;
                                    }
                                    // The flag is cleared after one comparison, so later values
                                    // are not checked against this bound.
                                    lowerBound = false;
                                }
                                else if (upperBound)
                                {
                                    if (dimension < width)
                                    {
                                        result = false;
                                        break;
                                    }
                                    upperBound = false;
                                }
                            }
                            catch (NumberFormatException)
                            {
                                if (lowerBound || upperBound)
                                {
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            // Other children, such as nested expression containers and media
                            // types, are checked through their own Matches, and the first one that
                            // returns false stops the loop.
                            if (token.Matches(media, width))
                            {
                                continue;
                            }
                            result = false;
                            break;
                        }
                    }
                }
                if (!negated)
                {
                    return result;
                }
                return !result;
            }

            public override string Dump(string prefix)
            {
                // Writes the container line and then each child with el() added to the prefix, so
                // deeper nesting shows as a longer prefix.
                string text = prefix + baa.bgq.ep() + type.ToString() + baa.bgq.bW();
                if (tokens != null)
                {
                    foreach (Token token in tokens)
                    {
                        text += token.Dump(prefix + baa.bgq.el());
                    }
                }
                return text;
            }

            public override string ToString()
            {
                StringBuilder builder = new StringBuilder();
                if (tokens != null)
                {
                    foreach (Token token in tokens)
                    {
                        builder.Append(baa.bgq.el()).Append(token.ToString());
                    }
                }
                return JString.Trim(builder.ToString()) + baa.bgq.BY();
            }
        }
    }

    /// <summary>
    /// Str frames track an open quote and Interpolation frames a '{' group; only Normal lets a
    /// colon split a feature.
    /// </summary>
    public enum ProcessingMode
    {
        Normal,
        Str,
        Interpolation
    }

    /// <summary>
    /// MediaQuery tokens are containers, and so are MediaFeatureExpression groups that start with
    /// '('. Url marks text found by URL_PREFIX at the start of a list.
    /// </summary>
    public enum TokenType
    {
        Keyword,
        Value,
        Colon,
        MediaQuery,
        MediaType,
        MediaFeature,
        MediaFeatureExpression,
        Url
    }
}
