namespace RallaLix.Engine.Html.Engine.Css
{

    /// <summary>
    /// A CSS token from the spec's tokenization alphabet (CSS Syntax 3).
    /// Whitespace collapses: consecutive whitespace is emitted as a single
    /// WHITESPACE token, as specified.
    /// </summary>
    public class CssToken
    {
        /// <summary>
        /// Token kinds (CSS Syntax 3). DELIM carries a single character in
        /// <c>value</c>; everything else either has a char/string value or
        /// none.
        /// </summary>
        public enum Type
        {
            /// <summary>A &lt;ident-token&gt;.</summary>
            IDENT,
            /// <summary>A &lt;function-token&gt; — name plus the opening paren.</summary>
            FUNCTION,
            /// <summary>An &lt;at-keyword-token&gt;, value without the '@'.</summary>
            AT_KEYWORD,
            /// <summary>A &lt;hash-token&gt;, value without the '#'.</summary>
            HASH,
            /// <summary>A &lt;string-token&gt; / &lt;bad-string-token&gt;.</summary>
            STRING,
            /// <summary>A &lt;url-token&gt;.</summary>
            URL,
            /// <summary>A &lt;bad-url-token&gt;.</summary>
            BAD_URL,
            /// <summary>A &lt;number-token&gt;.</summary>
            NUMBER,
            /// <summary>A &lt;percentage-token&gt;.</summary>
            PERCENTAGE,
            /// <summary>A &lt;dimension-token&gt; (number + unit), value is the unit.</summary>
            DIMENSION,
            /// <summary>A &lt;delim-token&gt; — any single character not otherwise a token.</summary>
            DELIM,
            /// <summary>A &lt;whitespace-token&gt; (runs collapsed).</summary>
            WHITESPACE,
            /// <summary>A &lt;colon-token&gt;.</summary>
            COLON,
            /// <summary>A &lt;semicolon-token&gt;.</summary>
            SEMICOLON,
            /// <summary>A &lt;comma-token&gt;.</summary>
            COMMA,
            /// <summary>A &lt;[-token&gt;.</summary>
            LBRACKET,
            /// <summary>A &lt;]-token&gt;.</summary>
            RBRACKET,
            /// <summary>A &lt;(-token&gt;.</summary>
            LPAREN,
            /// <summary>A &lt;)-token&gt;.</summary>
            RPAREN,
            /// <summary>A &lt;{-token&gt;.</summary>
            LBRACE,
            /// <summary>A &lt;}-token&gt;.</summary>
            RBRACE,
            /// <summary>The &lt;CDO-token&gt; (&lt;!--).</summary>
            CDO,
            /// <summary>The &lt;CDC-token&gt; (--&gt;).</summary>
            CDC,
            /// <summary>End of input.</summary>
            EOF
        }

        /// <summary>The token kind.</summary>
        public readonly CssToken.Type? type;
        /// <summary>The token's character data (see <see cref="Type"/> for the per-kind meaning).</summary>
        public readonly string value;
        /// <summary>For NUMBER/PERCENTAGE/DIMENSION, the number value.</summary>
        public readonly float number;
        /// <summary>For NUMBER/PERCENTAGE/DIMENSION, the unit.</summary>
        public readonly Unit? unit;

        /// <summary>
        /// Shorthand for tokens with no numeric part: number is zero and unit is Unit.NONE.
        /// </summary>
        public CssToken(CssToken.Type? type, string value) : this(type, value, 0, Unit.NONE)
        {
        }

        public CssToken(CssToken.Type? type, string value, float number, Unit? unit)
        {
            this.type = type;
            this.value = value;
            this.number = number;
            this.unit = unit;
        }

        /// <summary>
        /// Compares the nullable kind directly, so a token built with a null type matches only a
        /// null argument.
        /// </summary>
        public virtual bool Is_(CssToken.Type? t)
        {
            return type == t;
        }

        public virtual bool IsDelim(char c)
        {
            // Checks the length first so that a multi-character value is never taken to be the
            // delimiter.
            return type == CssToken.Type.DELIM && value.Length == 1 && value[0] == c;
        }

        public virtual bool IsIdent(string s)
        {
            // Ident matching ignores case because CSS keywords do; the stored value keeps its
            // original case.
            return type == CssToken.Type.IDENT && string.Equals(value, s, System.StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            // Debug form only, for example "IDENT(color)"; numeric tokens print their value field,
            // not their number.
            return type + "(" + value + ")";
        }
    }
}
