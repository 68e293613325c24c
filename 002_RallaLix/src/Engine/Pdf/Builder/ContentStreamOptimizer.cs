/*
 * Shrinks a PDF content stream without changing what it draws. The bytes are read as ISO-8859-1
 * text and split into Op records, each an operator plus its raw operand strings, and three passes
 * mark records as deleted until a round changes nothing or four rounds have run.
 * RemoveEmptySaveRestore drops nested groups that draw nothing, and RemoveUnusedPaths drops path
 * construction and matrix changes that cannot affect output. RemoveRedundantState tracks state
 * values per nesting level in Level objects and drops setters that repeat the value in force, or
 * that are overwritten or discarded before anything uses them. The operator-to-slot table and the
 * slot arrays are built once by the static constructor and shared by every call. Input that the
 * tokeniser or the nesting check rejects is returned unchanged, as is any result that is not
 * strictly shorter.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Builder
{
    public sealed class ContentStreamOptimizer
    {
        /// <summary>
        /// Optimisation is switched off when the system property named by one fixed string equals
        /// another fixed string, ignoring case. The value is read once when the class initialises,
        /// so changing the property later has no effect.
        /// </summary>
        public static readonly bool ENABLED = !JString.EqualsIgnoreCase(baa.bgq.dN(), JSystem.GetProperty(baa.bgq.zx()));
        private static readonly Map<string, int?> OperatorParams = new HashMap<string, int?>();
        /// <summary>
        /// Builds OperatorParams, which maps each state-setting operator to the slot it writes, and
        /// the slot lists that paint and text operators consume. Slot numbers are the constants
        /// declared below. All stroke colour operators write slot 0 and all fill colour operators
        /// write slot 1, so a value set by one of them can make a later, different fill colour
        /// operator redundant or overwritten.
        /// </summary>
        static ContentStreamOptimizer()
        {
            string[] strokeColorOps = new string[]
            {
            baa.bgq.zY(),
            baa.bgq.Uo(),
            baa.bgq.re(),
            baa.bgq.zy(),
            baa.bgq.zZ(),
            baa.bgq.zz(),
            };
            foreach (string name in strokeColorOps)
            {
                OperatorParams.Put(name, 0);
            }
            string[] fillColorOps = new string[]
            {
            baa.bgq.aAA(),
            baa.bgq.jV(),
            baa.bgq.UX(),
            baa.bgq.aAa(),
            baa.bgq.aAB(),
            baa.bgq.aAb(),
            };
            foreach (string name in fillColorOps)
            {
                OperatorParams.Put(name, 1);
            }
            string[] stateOps = new string[]
            {
            baa.bgq.ub(),
            baa.bgq.UP(),
            baa.bgq.Uw(),
            baa.bgq.qF(),
            baa.bgq.Kq(),
            baa.bgq.aAC(),
            baa.bgq.UW(),
            baa.bgq.aAc(),
            baa.bgq.aAD(),
            baa.bgq.aAd(),
            baa.bgq.aAE(),
            baa.bgq.aAe(),
            baa.bgq.aAF(),
            baa.bgq.aAf(),
            baa.bgq.aAG()
            };
            // Positions in slots pair one-to-one with stateOps, so both arrays must keep the same
            // length and order. The first eight map to slots 2 to 9 and the rest to the text
            // slots.
            int[] slots = new int[]
            {
            2,
            3,
            4,
            5,
            6,
            7,
            8,
            9,
            Font,
            CharSpacing,
            WordSpacing,
            HorizontalScaling,
            Leading,
            TextRenderMode,
            TextRise
            };
            for (int i = 0; i < stateOps.Length; i++)
            {
                OperatorParams.Put(stateOps[i], slots[i]);
            }
            // AllParams lists every slot. It is used for paints not recognised as stroke-only or
            // fill-only, and for unknown operators, which must be assumed to read everything.
            AllParams = new int[]
            {
            0,
            1,
            2,
            3,
            4,
            5,
            6,
            7,
            8,
            9,
            Font,
            CharSpacing,
            WordSpacing,
            HorizontalScaling,
            Leading,
            TextRenderMode,
            TextRise
            };
            // StrokeParams is slot 0 plus slots 2 through 9, without slot 1 or the text slots. A
            // stroke-only paint therefore leaves pending fill colour and text setters still
            // eligible for deletion.
            StrokeParams = new int[]
            {
            0,
            2,
            3,
            4,
            5,
            6,
            7,
            8,
            9
            };
            // FillParams is slot 1 plus slots 7, 8 and 9, so a fill-only paint does not consume
            // pending setters in slots 2 to 6.
            FillParams = new int[]
            {
            1,
            7,
            8,
            9
            };
            // This is the same array instance as AllParams, so such paints consume every slot.
            FillStrokeParams = AllParams;
            LeadingParams = new int[]
            {
            Leading
            };
            ExtGStateParams = new int[]
            {
            9
            };
            // new int[1] holds the single slot 0; FillColorParams likewise holds only slot 1.
            StrokeColorParams = new int[1];
            FillColorParams = new int[]
            {
            1
            };
            // ExtGStateSettable lists slots 2 to 8 and Font, which an operator in slot 9 may also
            // change. SetByExtGState holds the same set as a lookup by slot number and is
            // ParamCount long, so any slot index can be tested.
            ExtGStateSettable = new int[]
            {
            2,
            3,
            4,
            5,
            6,
            7,
            8,
            Font
            };
            SetByExtGState = new bool[ParamCount];
            foreach (int slot in ExtGStateSettable)
            {
                SetByExtGState[slot] = true;
            }
        }
        private static int[] AllParams;
        private static int[] StrokeParams;
        private static int[] FillParams;
        private static int[] FillStrokeParams;
        private static int[] LeadingParams;
        private static int[] ExtGStateParams;
        private static int[] StrokeColorParams;
        private static int[] FillColorParams;
        private static int[] ExtGStateSettable;
        private static bool[] SetByExtGState;
        /// <summary>
        /// Slot indices used in Level.value and Level.pending, and as bit positions in Level.own.
        /// All 17 fit in an int bitmask, and ParamCount sizes the per-level arrays.
        /// </summary>
        private const int StrokeColor = 0;
        private const int FillColor = 1;
        private const int LineWidth = 2;
        private const int LineCap = 3;
        private const int LineJoin = 4;
        private const int MiterLimit = 5;
        private const int Dash = 6;
        private const int RenderingIntent = 7;
        private const int Flatness = 8;
        private const int ExtGState = 9;
        private const int Font = 10;
        private const int CharSpacing = 11;
        private const int WordSpacing = 12;
        private const int HorizontalScaling = 13;
        private const int Leading = 14;
        private const int TextRenderMode = 15;
        private const int TextRise = 16;
        private const int ParamCount = 17;
        /// <summary>
        /// Private constructor; everything is static and is entered through Optimize or Parse.
        /// </summary>
        private ContentStreamOptimizer()
        {
        }
        /// <summary>
        /// Returns either the original array or a shorter rewritten copy. pageStream only decides
        /// whether RemoveRedundantState starts from preset default values or from all-unknown
        /// state.
        /// </summary>
        public static sbyte[] Optimize(sbyte[] content, bool pageStream)
        {
            if (!(ENABLED && content != null && content.Length > 0))
            {
                return content;
            }
            // ISO-8859-1 maps each byte to exactly one char and back, so operand text such as
            // string literals containing high bytes survives the round trip byte for byte.
            List<ContentStreamOptimizer.Op> ops = Parse(JString.NewString(content, Java.Nio.Charset.StandardCharsets.ISO_8859_1));
            // A null parse means syntax the tokeniser does not handle. The passes pair openers
            // with closers through stacks and assume balance, so both of these cases leave the
            // input alone.
            if (ops == null || !(IsBalanced(ops)))
            {
                return content;
            }
            for (int pass = 0; pass < 4; pass++)
            {
                // The single | rather than || runs all three passes every round, even after one
                // has reported a change, because each pass can expose work for the others. The
                // loop stops early once a full round deletes nothing.
                if (!(RemoveEmptySaveRestore(ops) | RemoveUnusedPaths(ops) | RemoveRedundantState(ops, pageStream)))
                {
                    break;
                }
            }
            // serialise the survivors
            StringBuilder sb = new StringBuilder(content.Length);
            // Each surviving operator is written as its operands separated by spaces, then its
            // name and a newline. Original spacing and % comments are not kept, which is why the
            // size check follows.
            foreach (ContentStreamOptimizer.Op op in ops)
            {
                if (op.deleted)
                {
                    continue;
                }
                foreach (string operand in op.operands)
                {
                    sb.Append(operand).Append(' ');
                }
                sb.Append(op.name).Append('\n');
            }
            sbyte[] b = JString.GetBytes(sb.ToString(), Java.Nio.Charset.StandardCharsets.ISO_8859_1);
            // Only a strictly shorter result is returned; a re-serialisation that is equal or
            // longer keeps the original bytes.
            if (b.Length >= content.Length)
            {
                return content;
            }
            return b;
        }
        /// <summary>
        /// NUL counts as whitespace here, along with space, newline, return, tab and form feed.
        /// </summary>
        private static bool IsWhitespace(char c)
        {
            return c == ' ' || c == '\n' || c == '\r' || c == '\t' || c == '\f' || c == 0;
        }
        private static bool IsDelimiter(char c)
        {
            return c == '(' || c == ')' || c == '<' || c == '>' || c == '[' || c == ']' || c == '{' || c == '}' || c == '/' || c == '%';
        }
        /// <summary>
        /// Splits s into Op records. p is a one-element array used as a cursor that SkipWhitespace
        /// and SkipObject advance in place. Operand tokens collect in pending until a bare word
        /// arrives that is not an operand keyword. That word becomes an Op owning the collected
        /// list, and a fresh list starts. For example, "10 20 m" yields one Op named m with
        /// operands 10 and 20. Returns null for any construct it cannot tokenise.
        /// </summary>
        public static List<ContentStreamOptimizer.Op> Parse(string s)
        {
            List<ContentStreamOptimizer.Op> ops = new ArrayList<ContentStreamOptimizer.Op>();
            List<string> pending = new ArrayList<string>();
            int[] p = new int[1];
            int n = JString.Length(s);
            while (true)
            {
                SkipWhitespace(s, p);
                if (p[0] >= n)
                {
                    break;
                }
                char c = JString.CharAt(s, p[0]);
                int tokenStart = p[0];
                // Names, strings, dictionaries, hex strings and arrays are skipped as whole
                // objects. Their exact source text is kept as one operand, so it is re-emitted
                // unchanged.
                if (c == '/' || c == '(' || c == '<' || c == '[')
                {
                    if (!SkipObject(s, p))
                    {
                        return null;
                    }
                    pending.Add(JString.Substring(s, tokenStart, p[0]));
                }
                else if (c == ')' || c == '>' || c == ']' || c == '{' || c == '}')
                {
                    return null;
                }
                else
                {
                    while (p[0] < n && !IsWhitespace(JString.CharAt(s, p[0])) && !IsDelimiter(JString.CharAt(s, p[0])))
                    {
                        p[0]++;
                    }
                    string txt = JString.Substring(s, tokenStart, p[0]);
                    char first = JString.IsEmpty(txt) ? ' ' : JString.CharAt(txt, 0);
                    // Numbers (checked only when the first character could start one) and three
                    // fixed keyword tokens are operands. Three other fixed words abort the parse
                    // with null, so streams containing them are never rewritten.
                    if ((((first >= '0' && first <= '9') || first == '.' || first == '-' || first == '+') && IsNumber(txt)) || JString.Equals(txt, baa.bgq.CF()) || JString.Equals(txt, baa.bgq.dN()) || JString.Equals(txt, baa.bgq.cn()))
                    {
                        pending.Add(txt);
                    }
                    else if (JString.Equals(txt, baa.bgq.tL()) || JString.Equals(txt, baa.bgq.TH()) || JString.Equals(txt, baa.bgq.tp()))
                    {
                        return null;
                    }
                    else
                    {
                        ops.Add(new ContentStreamOptimizer.Op(txt, pending));
                        pending = new ArrayList<string>();
                    }
                }
            }
            // Operands with no operator after them would be lost on output, so leftovers reject
            // the stream.
            if (!(pending.IsEmpty()))
            {
                return null;
            }
            return ops;
        }
        /// <summary>
        /// Advances pos past whitespace and past % comments. A comment stops before its line end,
        /// which the next loop iteration then consumes as whitespace.
        /// </summary>
        private static void SkipWhitespace(string s, int[] pos)
        {
            int n = JString.Length(s);
            while (pos[0] < n)
            {
                char c = JString.CharAt(s, pos[0]);
                if (IsWhitespace(c))
                {
                    pos[0] += 1;
                }
                else
                {
                    if (c != '%')
                    {
                        break;
                    }
                    while (pos[0] < n && JString.CharAt(s, pos[0]) != '\n' && JString.CharAt(s, pos[0]) != '\r')
                    {
                        pos[0] += 1;
                    }
                }
            }
        }
        /// <summary>
        /// Accepts digits and dots anywhere and a sign only at index 0, and requires at least one
        /// digit. "-.5" passes, while "+" and "1e3" fail.
        /// </summary>
        private static bool IsNumber(string token)
        {
            if (JString.IsEmpty(token))
            {
                return false;
            }
            bool hasDigit = false;
            for (int i = 0; i < JString.Length(token); i++)
            {
                char c = JString.CharAt(token, i);
                if (c >= '0' && c <= '9')
                {
                    hasDigit = true;
                }
                else
                {
                    if (c != '.')
                    {
                        if ((c != '-' && c != '+') || i != 0)
                        {
                            return false;
                        }
                    }
                }
            }
            return hasDigit;
        }
        /// <summary>
        /// Moves pos past one composite object starting at pos and reports whether it was well
        /// formed. On false, pos is left inside the object and the caller gives up.
        /// </summary>
        private static bool SkipObject(string s, int[] pos)
        {
            int n = JString.Length(s);
            char c = JString.CharAt(s, pos[0]);
            if (c == '/')
            {
                pos[0]++;
                while (pos[0] < n && !IsWhitespace(JString.CharAt(s, pos[0])) && !IsDelimiter(JString.CharAt(s, pos[0])))
                {
                    pos[0] += 1;
                }
                return true;
            }
            // depth counts nested parentheses, starting with the opening one itself, and a
            // backslash skips the character after it so escaped parentheses leave depth alone. For
            // "(a(b)c)" depth goes 1, 2, 1, 0, and the method returns at the last character. An
            // unterminated string returns false.
            if (c == '(')
            {
                int depth = 0;
                while (pos[0] < n)
                {
                    char x = JString.CharAt(s, pos[0]++);
                    if (x == '\\')
                    {
                        pos[0] += 1;
                    }
                    else if (x == '(')
                    {
                        depth++;
                    }
                    else if (x == ')')
                    {
                        if ((depth = depth - 1) == 0)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            if (c == '<')
            {
                // Two opening angle brackets start a dictionary. Entries are skipped value by
                // value until the fixed two-character closing token, and any value SkipValue
                // rejects fails the whole object.
                if (pos[0] + 1 < n && JString.CharAt(s, pos[0] + 1) == '<')
                {
                    pos[0] += 2;
                    do
                    {
                        SkipWhitespace(s, pos);
                        if (pos[0] >= n)
                        {
                            return false;
                        }
                        if (JString.StartsWith(s, baa.bgq.TC(), pos[0]))
                        {
                            pos[0] += 2;
                            return true;
                        }
                    }
                    while (SkipValue(s, pos));
                    return false;
                }
                // A single angle bracket is a hex string, which runs to the next '>' without any
                // check of its contents.
                int e = JString.IndexOf(s, '>', pos[0]);
                if (e < 0)
                {
                    return false;
                }
                pos[0] = e + 1;
                return true;
            }
            // Arrays are skipped element by element until ']', with whitespace and comments
            // allowed between elements.
            if (c == '[')
            {
                pos[0]++;
                do
                {
                    SkipWhitespace(s, pos);
                    if (pos[0] >= n)
                    {
                        return false;
                    }
                    if (JString.CharAt(s, pos[0]) == ']')
                    {
                        pos[0]++;
                        return true;
                    }
                }
                while (SkipValue(s, pos));
                return false;
            }
            return false;
        }
        /// <summary>
        /// Skips one value inside an array or dictionary. Composite values recurse into SkipObject.
        /// A bare token must be a number or one of four fixed keywords, so an operator word returns
        /// false, as does an empty token when pos is already at a delimiter.
        /// </summary>
        private static bool SkipValue(string s, int[] pos)
        {
            char c = JString.CharAt(s, pos[0]);
            if (c == '/' || c == '(' || c == '<' || c == '[')
            {
                return SkipObject(s, pos);
            }
            int start = pos[0];
            while (pos[0] < JString.Length(s) && !IsWhitespace(JString.CharAt(s, pos[0])) && !IsDelimiter(JString.CharAt(s, pos[0])))
            {
                pos[0]++;
            }
            string t = JString.Substring(s, start, pos[0]);
            return !JString.IsEmpty(t) && (IsNumber(t) || JString.Equals(t, baa.bgq.CF()) || JString.Equals(t, baa.bgq.dN()) || JString.Equals(t, baa.bgq.cn()) || JString.Equals(t, baa.bgq.qL()));
        }
        /// <summary>
        /// Checks two nesting pairs. s counts the first pair, which may nest to any depth. e counts
        /// the second pair, which may not be opened again while open, since e++ &gt; 0 then fails.
        /// Either count going negative, or a pair still open at the end, rejects the stream.
        /// </summary>
        private static bool IsBalanced(List<ContentStreamOptimizer.Op> ops)
        {
            int s = 0;
            int e = 0;
            foreach (ContentStreamOptimizer.Op op in ops)
            {
                string n = op.name;
                if (n == baa.bgq.Uz())
                {
                    s++;
                }
                else if (n == baa.bgq.qW())
                {
                    if ((s = s - 1) < 0)
                    {
                        return false;
                    }
                }
                else if (n == baa.bgq.zM())
                {
                    if (e++ > 0)
                    {
                        return false;
                    }
                }
                else if (n == baa.bgq.zm())
                {
                    if ((e = e - 1) < 0)
                    {
                        return false;
                    }
                }
            }
            if (s == 0)
            {
                return e == 0;
            }
            return false;
        }
        /// <summary>
        /// Recognises drawing operators: the listed single characters, or two-character names
        /// filtered by their last character and then compared against fixed names. Op caches the
        /// result in paints.
        /// </summary>
        private static bool IsPaintOperator(string name)
        {
            if (name != null)
            {
                int length = name.Length;
                switch (length)
                {
                    case 1:
                        switch (name[0])
                        {
                            case '"':
                            case '\'':
                            case 'B':
                            case 'F':
                            case 'S':
                            case 'b':
                            case 'f':
                            case 's':
                                return true;
                        }
                        break;
                    case 2:
                        switch (name[1])
                        {
                            case '*':
                                if (name == baa.bgq.zN() || name == baa.bgq.zn() || name == baa.bgq.zO())
                                {
                                    return true;
                                }
                                break;
                            case 'h':
                                if (name == baa.bgq.zo())
                                {
                                    return true;
                                }
                                break;
                            case 'o':
                                if (name == baa.bgq.zP())
                                {
                                    return true;
                                }
                                break;
                            case 'j':
                                if (name == baa.bgq.zp())
                                {
                                    return true;
                                }
                                break;
                            case 'J':
                                if (name == baa.bgq.zQ())
                                {
                                    return true;
                                }
                                break;
                            case '0':
                                if (name == baa.bgq.zq())
                                {
                                    return true;
                                }
                                break;
                            case '1':
                                if (name == baa.bgq.zR())
                                {
                                    return true;
                                }
                                break;
                        }
                        break;
                }
            }
            return false;
        }
        /// <summary>
        /// Uses the same dispatch shape as IsPaintOperator, keyed on length and first character. Op
        /// caches the result in marks, and marked operators count as output when
        /// RemoveEmptySaveRestore decides whether a group is empty.
        /// </summary>
        private static bool IsMarkedContentOperator(string name)
        {
            if (name != null)
            {
                int length = name.Length;
                switch (length)
                {
                    case 2:
                        switch (name[0])
                        {
                            case 'B':
                                if (name == baa.bgq.zt())
                                {
                                    return true;
                                }
                                break;
                            case 'C':
                                break;
                            case 'D':
                                if (name == baa.bgq.cD())
                                {
                                    return true;
                                }
                                break;
                            case 'E':
                                if (name == baa.bgq.zU())
                                {
                                    return true;
                                }
                                break;
                            case 'M':
                                if (name == baa.bgq.zT())
                                {
                                    return true;
                                }
                                break;
                        }
                        break;
                    case 3:
                        switch (name[0])
                        {
                            case 'B':
                                if (name == baa.bgq.zr() || name == baa.bgq.zS())
                                {
                                    return true;
                                }
                                break;
                            case 'E':
                                if (name == baa.bgq.zs())
                                {
                                    return true;
                                }
                                break;
                        }
                        break;
                }
            }
            return false;
        }
        /// <summary>
        /// Path construction operators are six single letters plus one fixed two-character name. Op
        /// caches the result in path, and RemoveUnusedPaths treats runs of them as removable.
        /// </summary>
        private static bool IsPathOperator(string name)
        {
            if (name != null)
            {
                switch (name.Length)
                {
                    case 1:
                        switch (name[0])
                        {
                            case 'c':
                            case 'h':
                            case 'l':
                            case 'm':
                            case 'v':
                            case 'y':
                                return true;
                        }
                        break;
                    case 2:
                        if (name == baa.bgq.zu())
                        {
                            return true;
                        }
                        break;
                }
            }
            return false;
        }
        private static bool IsKnownOperator(string name)
        {
            return IsPaintOperator(name) || IsMarkedContentOperator(name) || IsPathOperator(name) || OperatorParams.ContainsKey(name) || IsStateOperator(name);
        }
        /// <summary>
        /// Operators that are known but neither paint nor set a slot. These are four single
        /// letters, the second nesting pair checked in IsBalanced, the matrix operator examined by
        /// RemoveUnusedPaths, and other fixed two-character names. Being known keeps an operator
        /// from being treated as one that may read all state.
        /// </summary>
        private static bool IsStateOperator(string name)
        {
            if (name != null)
            {
                int length = name.Length;
                switch (length)
                {
                    case 1:
                        switch (name[0])
                        {
                            case 'Q':
                            case 'W':
                            case 'n':
                            case 'q':
                                return true;
                        }
                        break;
                    case 2:
                        switch (name[0])
                        {
                            case 'c':
                                if (name == baa.bgq.Bg())
                                {
                                    return true;
                                }
                                break;
                            case 'W':
                                if (name == baa.bgq.zV())
                                {
                                    return true;
                                }
                                break;
                            case 'B':
                                if (name == baa.bgq.zM())
                                {
                                    return true;
                                }
                                break;
                            case 'E':
                                if (name == baa.bgq.zm())
                                {
                                    return true;
                                }
                                break;
                            case 'T':
                                if (name == baa.bgq.zv() || name == baa.bgq.zW() || name == baa.bgq.zw() || name == baa.bgq.zX())
                                {
                                    return true;
                                }
                                break;
                        }
                        break;
                }
            }
            return false;
        }
        /// <summary>
        /// Deletes every nested group whose body, counting nested groups, contains no paint,
        /// marked-content or unknown operator. marks holds the index of each open group's opener
        /// and bodies holds its flag. Relies on the balance IsBalanced checked before the first
        /// pass. For example, with an opener, "10 20 m" and a closer there is only a path op, so
        /// all three records are deleted.
        /// </summary>
        private static bool RemoveEmptySaveRestore(List<ContentStreamOptimizer.Op> ops)
        {
            bool changed = false;
            Deque<int?> marks = new ArrayDeque<int?>();
            Deque<bool?> bodies = new ArrayDeque<bool?>(); // paints between mark and now
            for (int ii = 0; ii < ops.Size(); ii++)
            {
                ContentStreamOptimizer.Op op = ops.Get(ii);
                if (op.deleted)
                {
                    continue;
                }
                if (JString.Equals(op.name, baa.bgq.Uz()))
                {
                    marks.Push(ii);
                    bodies.Push(false);
                }
                else if (JString.Equals(op.name, baa.bgq.qW()))
                {
                    int mark = marks.Pop().Value;
                    bool bodyPaints = bodies.Pop().Value;
                    if (!bodyPaints)
                    {
                        // The range covers the opener, the body and the closer, including records
                        // already deleted, so nested empty groups go with their parent.
                        for (int j1 = mark; j1 <= ii; j1++)
                        {
                            ops.Get(j1).deleted = true;
                        }
                        changed = true;
                    }
                    else if (!(bodies.IsEmpty()))
                    {
                        bodies.Pop();
                        bodies.Push(true);
                    }
                }
                else if (op.paints || op.marks || !op.known)
                {
                    if (!(bodies.IsEmpty()))
                    {
                        bodies.Pop();
                        bodies.Push(true);
                    }
                }
            }
            return changed;
        }
        /// <summary>
        /// Deletes matrix operators that change nothing or that nothing later paints under, and
        /// path runs whose ending operator draws nothing. A backward scan first fills gfxLive, then
        /// a forward scan does the deletions.
        /// </summary>
        private static bool RemoveUnusedPaths(List<ContentStreamOptimizer.Op> ops)
        {
            bool changed = false;
            int size = ops.Size();
            // whether anything is painted after each op,
            // directly or in a later sibling subtree
            bool[] gfxLive = new bool[size + 1];
            Deque<bool?> sibling = new ArrayDeque<bool?>(); // gfxLive at each outer level
            bool ahead = false;
            // Scanning backward, a closer saves ahead and resets it, so inside a group only later
            // paints within that group count. The matching opener restores ahead to the saved
            // value OR whether the group painted. gfxLive[kk] is taken before op kk is handled, so
            // it describes only what follows it. Unknown operators count as paints.
            for (int kk = size - 1; kk >= 0; kk--)
            {
                ContentStreamOptimizer.Op op = ops.Get(kk);
                gfxLive[kk] = ahead;
                if (op.deleted)
                {
                    continue;
                }
                if (JString.Equals(op.name, baa.bgq.qW()))
                {
                    sibling.Push(ahead);
                    ahead = false;
                }
                else if (JString.Equals(op.name, baa.bgq.Uz()))
                {
                    bool acc = ahead;
                    ahead = (!sibling.IsEmpty() && sibling.Pop().Value) || acc;
                }
                else if (op.paints || !op.known)
                {
                    ahead = true;
                }
            }
            // skipFrom is the index where the current run of path operators began, or -1 when no
            // run is open.
            int skipFrom = -1;
            for (int q = 0; q < size; q++)
            {
                ContentStreamOptimizer.Op op = ops.Get(q);
                if (op.deleted)
                {
                    continue;
                }
                // A matrix operator is dropped when its six operands are the identity, which
                // changes nothing, or when no paint follows it in its scope.
                if (JString.Equals(op.name, baa.bgq.Bg()) && (IsIdentityMatrix(op.operands) || !(gfxLive[q])))
                {
                    op.deleted = true;
                    changed = true;
                    continue;
                }
                if (op.path)
                {
                    if (skipFrom < 0)
                    {
                        skipFrom = q;
                    }
                }
                else if (JString.Equals(op.name, baa.bgq.TN()))
                {
                    bool clip = q > 0 && FollowsClip(ops, q);
                    if (skipFrom >= 0 && (!clip || !(gfxLive[q])))
                    {
                        for (int x = skipFrom; x <= q; x++)
                        {
                            ops.Get(x).deleted = true;
                        }
                        changed = true;
                    }
                    skipFrom = -1;
                }
                else if (!JString.Equals(op.name, baa.bgq.qS()) && !JString.Equals(op.name, baa.bgq.zV()))
                {
                    skipFrom = -1;
                }
            }
            return changed;
        }
        /// <summary>
        /// Looks back from index past deleted records and checks only the nearest live one.
        /// </summary>
        private static bool FollowsClip(List<ContentStreamOptimizer.Op> ops, int index)
        {
            for (int i = index - 1; i >= 0; i--)
            {
                ContentStreamOptimizer.Op op = ops.Get(i);
                if (!op.deleted)
                {
                    return JString.Equals(op.name, baa.bgq.qS()) || JString.Equals(op.name, baa.bgq.zV());
                }
            }
            return false;
        }
        /// <summary>
        /// Compares the six operands numerically with 1 0 0 1 0 0, so "1.0 0 0 1.0 0 0" also
        /// matches. Any other operand count, or an operand that fails to parse, returns false.
        /// </summary>
        private static bool IsIdentityMatrix(List<string> operands)
        {
            if (operands.Size() != 6)
            {
                return false;
            }
            double[] ident = new double[]
            {
            1, 0,
            0, 1,
            0, 0
            };
            for (int i = 0; i < 6; i++)
            {
                double value;
                try
                {
                    value = JDouble.ParseDouble(operands.Get(i));
                }
                catch (NumberFormatException)
                {
                    return false;
                }
                if (value != ident[i])
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Creates a pending array with one null entry per slot; a null entry means no setter is
        /// waiting in that slot.
        /// </summary>
        private static List<ContentStreamOptimizer.Op>[] NewPendingArray()
        {
            return new List<ContentStreamOptimizer.Op>[ParamCount];
        }
        /// <summary>
        /// Walks live records in order, keeping in level the current value of each slot and the
        /// setters not yet consumed. A setter is deleted when it writes the value already in force,
        /// or when another setter in its slot replaces it before anything consumes it. It is also
        /// deleted when its level closes or the stream ends first. Paints and text operators
        /// consume slots through KeepPending, which keeps those setters. changed is a one-element
        /// array so DropPending can report deletions.
        /// </summary>
        private static bool RemoveRedundantState(List<ContentStreamOptimizer.Op> ops, bool pageStream)
        {
            bool[] changed = new bool[1];
            Deque<ContentStreamOptimizer.Level> stack = new ArrayDeque<ContentStreamOptimizer.Level>();
            ContentStreamOptimizer.Level level = new ContentStreamOptimizer.Level();
            // For a page stream the state starts from fixed default values, so a top-level setter
            // restating a default can be dropped. Slots 9 and Font stay null. Without pageStream,
            // every slot starts unknown.
            if (pageStream)
            {
                level.value[0] = baa.bgq.aAg();
                level.value[1] = baa.bgq.aAg();
                level.value[2] = baa.bgq.lO();
                level.value[3] = baa.bgq.FB();
                level.value[4] = baa.bgq.FB();
                level.value[5] = baa.bgq.aAH();
                level.value[6] = baa.bgq.aAh();
                level.value[7] = baa.bgq.aAI();
                level.value[8] = baa.bgq.lO();
                level.value[CharSpacing] = baa.bgq.FB();
                level.value[WordSpacing] = baa.bgq.FB();
                level.value[HorizontalScaling] = baa.bgq.aAi();
                level.value[Leading] = baa.bgq.FB();
                level.value[TextRenderMode] = baa.bgq.FB();
                level.value[TextRise] = baa.bgq.FB();
            }
            foreach (ContentStreamOptimizer.Op op in ops)
            {
                if (op.deleted)
                {
                    continue;
                }
                string name = op.name;
                if (JString.Equals(name, baa.bgq.Uz()))
                {
                    // The outer level is saved, and the inner one starts from a copy of its
                    // values.
                    stack.Push(level);
                    level = level.Inner();
                }
                else if (JString.Equals(name, baa.bgq.qW()))
                {
                    // Setters still pending when their group closes were never consumed, so they
                    // are deleted; the saved outer level then resumes.
                    DropPending(level, changed);
                    level = stack.IsEmpty() ? new ContentStreamOptimizer.Level() : stack.Pop();
                }
                else
                {
                    int p = op.param;
                    if (p < 0)
                    {
                        if (op.paints)
                        {
                            // The slots a paint consumes depend on its name. Two fixed names use
                            // StrokeParams and three use FillParams. Names with a fixed prefix,
                            // and two other names, use FillStrokeParams; anything else uses
                            // AllParams.
                            int[] cleared = JString.Equals(name, baa.bgq.qp()) || JString.Equals(name, baa.bgq.JZ()) ? StrokeParams : (JString.Equals(name, baa.bgq.pq()) || JString.Equals(name, baa.bgq.Ei()) || JString.Equals(name, baa.bgq.zN()) ? FillParams : (JString.StartsWith(name, baa.bgq.Dz()) || JString.Equals(name, baa.bgq.dB()) || JString.Equals(name, baa.bgq.Ci()) ? FillStrokeParams : AllParams));
                            KeepPending(level, stack, cleared);
                            // After this particular operator, the word and character spacing
                            // values are treated as unknown, so the next setter for them is never
                            // dropped as a repeat.
                            if (JString.Equals(name, baa.bgq.Ci()))
                            {
                                level.value[WordSpacing] = null;
                                level.value[CharSpacing] = null;
                            }
                        }
                        else if (JString.Equals(name, baa.bgq.zX()))
                        {
                            KeepPending(level, stack, LeadingParams);
                        }
                        else if (JString.Equals(name, baa.bgq.zW()))
                        {
                            KeepPending(level, stack, LeadingParams);
                            level.value[Leading] = null;
                        }
                        else if (!op.known)
                        {
                            KeepPending(level, stack, AllParams);
                            Arrays.Fill<string>(level.value, null);
                        }
                    }
                    else
                    {
                        // These four colour operators are normalised against the current value of
                        // their own slot, so their text cannot be cached. They also consume the
                        // earlier setter in that slot before the comparison.
                        bool scn = JString.Equals(name, baa.bgq.zZ()) || JString.Equals(name, baa.bgq.zz()) || JString.Equals(name, baa.bgq.aAB()) || JString.Equals(name, baa.bgq.aAb());
                        string txt;
                        if (scn)
                        {
                            txt = NormalizeValue(name, op.operands, level.value[p]);
                        }
                        else
                        {
                            // Other setters depend only on their own operands, so the normalised
                            // text is computed once and cached on the Op across passes.
                            if (!op.valued)
                            {
                                op.value = NormalizeValue(name, op.operands, null);
                                op.valued = true;
                            }
                            txt = op.value;
                        }
                        if (scn)
                        {
                            KeepPending(level, stack, p == 0 ? StrokeColorParams : FillColorParams);
                        }
                        // A repeat of the value in force is deleted. A null txt, from operands
                        // that cannot be normalised, never counts as a repeat. Slot 9 is handled
                        // separately below.
                        if (txt != null && JString.Equals(txt, level.value[p]) && p != 9)
                        {
                            op.deleted = true;
                            changed[0] = true;
                        }
                        else
                        {
                            if (p == 9)
                            {
                                // An equal slot-9 value is also deleted, and the bookkeeping after
                                // it is skipped.
                                if (txt != null && JString.Equals(txt, level.value[9]))
                                {
                                    op.deleted = true;
                                    changed[0] = true;
                                    continue;
                                }
                                List<ContentStreamOptimizer.Op> held = level.pending[9];
                                // When the new slot-9 name and every held slot-9 setter pass
                                // IsPlainExtGStateName, the held ones are deleted as overwritten;
                                // otherwise they are kept.
                                if (IsPlainExtGStateName(txt) && held != null && AllPlainExtGState(held))
                                {
                                    foreach (ContentStreamOptimizer.Op o in held)
                                    {
                                        o.deleted = true;
                                    }
                                    changed[0] = true;
                                    level.Unpend(9);
                                }
                                else
                                {
                                    KeepPending(level, stack, ExtGStateParams);
                                }
                                // A slot-9 operand that is not plain may also change slots 2 to 8
                                // and Font, so their values become unknown.
                                if (!IsPlainExtGStateName(txt))
                                {
                                    foreach (int m in ExtGStateSettable)
                                    {
                                        level.value[m] = null;
                                    }
                                }
                            }
                            else
                            {
                                // Held setters in this slot were never consumed before this new
                                // one replaced them, so they are deleted.
                                List<ContentStreamOptimizer.Op> held = level.pending[p];
                                if (held != null)
                                {
                                    foreach (ContentStreamOptimizer.Op o in held)
                                    {
                                        o.deleted = true;
                                    }
                                    changed[0] = true;
                                }
                                // Writing a slot that slot 9 can also set makes the current
                                // non-plain slot-9 value stale. It is forgotten, so a later
                                // identical slot-9 operator is not dropped as a repeat.
                                if (SetByExtGState[p] && !IsPlainExtGStateName(level.value[9]))
                                {
                                    level.value[9] = null;
                                }
                            }
                            // The new setter becomes the value in force and waits in pending. own
                            // records that this level wrote the slot, which stops KeepPending from
                            // reaching outer levels for it.
                            level.value[p] = txt;
                            if (level.pending[p] == null)
                            {
                                level.pending[p] = new ArrayList<ContentStreamOptimizer.Op>(2);
                                level.pendingCount++;
                            }
                            level.pending[p].Add(op);
                            level.own |= 1 << p;
                        }
                    }
                }
            }
            // Setters still pending at the end of the stream are never consumed, so they are
            // deleted.
            DropPending(level, changed);
            return changed[0];
        }
        /// <summary>
        /// Returns true for one fixed name. It also returns true for a name that starts with a
        /// fixed prefix, is longer than 7 characters and has only digits from index 7 onward. Null
        /// and anything else return false.
        /// </summary>
        private static bool IsPlainExtGStateName(string name)
        {
            if (name == null)
            {
                return false;
            }
            if (JString.Equals(name, baa.bgq.aAJ()))
            {
                return true;
            }
            if (!JString.StartsWith(name, baa.bgq.aAj()) || JString.Length(name) == 7)
            {
                return false;
            }
            for (int i = 7; i < JString.Length(name); i++)
            {
                char c = JString.CharAt(name, i);
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// True only when every held setter has exactly one operand and that operand passes
        /// IsPlainExtGStateName; an empty list also gives true.
        /// </summary>
        private static bool AllPlainExtGState(List<ContentStreamOptimizer.Op> held)
        {
            foreach (ContentStreamOptimizer.Op o in held)
            {
                if (o.operands.Size() != 1 || !IsPlainExtGStateName(o.operands.Get(0)))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Deletes every setter still pending in level and clears its lists. Returns at once when
        /// pendingCount is zero, which relies on pendingCount matching the number of non-null
        /// lists.
        /// </summary>
        private static void DropPending(ContentStreamOptimizer.Level level, bool[] changed)
        {
            if (level.pendingCount == 0)
            {
                return;
            }
            for (int i = 0; i < ParamCount; i++)
            {
                List<ContentStreamOptimizer.Op> held = level.pending[i];
                if (held != null)
                {
                    foreach (ContentStreamOptimizer.Op p in held)
                    {
                        p.deleted = true;
                        changed[0] = true;
                    }
                    level.pending[i] = null;
                }
            }
            level.pendingCount = 0;
        }
        /// <summary>
        /// Marks the setters in slots as consumed by removing them from pending, so DropPending and
        /// later overwrites never delete them. Each slot is released at this level, then at
        /// enclosing levels from the innermost outward. The walk stops at the first level whose own
        /// bit for that slot is set, since setters further out are hidden behind it. For example,
        /// if an outer level holds a pending slot-2 setter and the inner level has not written slot
        /// 2, an inner stroke paint releases that outer setter.
        /// </summary>
        private static void KeepPending(ContentStreamOptimizer.Level level, Deque<ContentStreamOptimizer.Level> stack, int[] slots)
        {
            // Fast path: with nothing pending here or in any enclosing level, there is nothing to
            // release.
            if (level.pendingCount == 0)
            {
                bool any = false;
                foreach (ContentStreamOptimizer.Level outer in stack)
                {
                    if (outer.pendingCount != 0)
                    {
                        any = true;
                        break;
                    }
                }
                if (!any)
                {
                    return;
                }
            }
            foreach (int q in slots)
            {
                level.Unpend(q);
                if ((level.own & (1 << q)) != 0)
                {
                    continue;
                }
                foreach (ContentStreamOptimizer.Level outer in stack)
                {
                    outer.Unpend(q);
                    if ((outer.own & (1 << q)) != 0)
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Builds the canonical text used to compare a setter with the value in force, or returns
        /// null when the operands do not fit, which keeps the setter. Numbers pass through
        /// NormalizeNumber, so ".50" and "0.5" compare equal. current is used only by the four
        /// colour operators, which take their colour space name from it.
        /// </summary>
        private static string NormalizeValue(string operatorName, List<string> operands, string current)
        {
            if (operatorName != null && operatorName.Length == 1)
            {
                switch (operatorName[0])
                {
                    // 'G' and 'g' share the one-component label, and 'K' and 'k' the
                    // four-component one; OperatorParams still gives them different slots. 'd'
                    // joins its normalised first operand and normalised second operand with a
                    // fixed separator, and any other operand count gives null.
                    case 'G':
                    case 'g':
                        return NormalizeColor(baa.bgq.aAK(), operands, 1);
                    case 'K':
                    case 'k':
                        return NormalizeColor(baa.bgq.aAk(), operands, 4);
                    case 'd':
                        if (operands.Size() != 2)
                        {
                            return null;
                        }
                        return NormalizeDashArray(operands.Get(0)) + baa.bgq.ba() + NormalizeNumber(operands.Get(1));
                }
            }
            if (operatorName == baa.bgq.zY() || operatorName == baa.bgq.aAA())
            {
                return NormalizeColor(baa.bgq.Su(), operands, 3);
            }
            if (operatorName == baa.bgq.zy() || operatorName == baa.bgq.aAa())
            {
                if (operands.Size() != 1)
                {
                    return null;
                }
                return baa.bgq.aAL() + operands.Get(0);
            }
            // The colour space name is recovered from current. If current starts with the prefix
            // written just above, the name is everything after the first six characters; otherwise
            // it is the part before the first separator. Three fixed names then lose their first
            // character.
            if (operatorName == baa.bgq.zZ() || operatorName == baa.bgq.aAB() || operatorName == baa.bgq.zz() || operatorName == baa.bgq.aAb())
            {
                if (current == null)
                {
                    return null;
                }
                string name = JString.StartsWith(current, baa.bgq.aAL()) ? JString.Substring(current, 6) : JString.Split(current, baa.bgq.ba())[0];
                if (JString.Equals(name, baa.bgq.aAl()) || JString.Equals(name, baa.bgq.aAM()) || JString.Equals(name, baa.bgq.aAm()))
                {
                    name = JString.Substring(name, 1);
                }
                StringBuilder sb = new StringBuilder(name);
                foreach (string x in operands)
                {
                    sb.Append(' ').Append(NormalizeNumber(x));
                }
                return sb.ToString();
            }
            // Any other setter becomes one normalised number, or all its operands normalised and
            // joined by single spaces.
            if (operands.Size() == 1)
            {
                return NormalizeNumber(operands.Get(0));
            }
            StringBuilder joined = new StringBuilder();
            foreach (string x in operands)
            {
                joined.Append(NormalizeNumber(x)).Append(' ');
            }
            return JString.Trim(joined.ToString());
        }
        /// <summary>
        /// Requires exactly count operands, all numeric, and normalises each. For 'g' with operand
        /// ".50", the result is the one-component label followed by " 0.5".
        /// </summary>
        private static string NormalizeColor(string space, List<string> operands, int count)
        {
            if (operands.Size() != count)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder(space);
            foreach (string x in operands)
            {
                if (!(IsNumber(x)))
                {
                    return null;
                }
                sb.Append(' ').Append(NormalizeNumber(x));
            }
            return sb.ToString();
        }
        /// <summary>
        /// Plain integers are returned as written, and non-numbers unchanged. Otherwise the token
        /// is parsed. Zero in any spelling, including "-0.0", gives one fixed string. Whole values
        /// below 1e15 are written as integers, so "2.0" becomes "2" and "007" becomes "7". Other
        /// values use the double's text form.
        /// </summary>
        private static string NormalizeNumber(string token)
        {
            if (IsPlainInteger(token))
            {
                return token;
            }
            if (!(IsNumber(token)))
            {
                return token;
            }
            try
            {
                double d = JDouble.ParseDouble(token);
                if (d == 0)
                {
                    return baa.bgq.FB();
                }
                return d == JMath.Rint(d) && JMath.Abs(d) < 1e15 ? JString.ValueOf(JavaCast.ToLong(d)) : JString.ValueOf(d);
            }
            catch (NumberFormatException)
            {
                return token;
            }
        }
        /// <summary>
        /// Accepts "0", or an optional '-' followed by 1 to 15 digits with no leading zero. "-12"
        /// passes; "007", "+5" and "" fail and are parsed in NormalizeNumber.
        /// </summary>
        private static bool IsPlainInteger(string token)
        {
            int k = JString.Length(token);
            if (k == 1 && JString.CharAt(token, 0) == '0')
            {
                return true;
            }
            int i = JString.Length(token) > 0 && JString.CharAt(token, 0) == '-' ? 1 : 0;
            if (k - i < 1 || k - i > 15 || JString.CharAt(token, i) == '0')
            {
                return false;
            }
            for (int x = i; x < k; x++)
            {
                char c = JString.CharAt(token, x);
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Rewrites a dash operand only when it starts and ends with two fixed strings. The first
        /// and last characters are dropped, and an empty body gives one fixed result. Otherwise
        /// each element split out by a fixed pattern is normalised and the parts are rejoined by
        /// single spaces, so an element "3.0" becomes "3".
        /// </summary>
        private static string NormalizeDashArray(string dash)
        {
            if (!JString.StartsWith(dash, baa.bgq.ep()) || !JString.EndsWith(dash, baa.bgq.eQ()))
            {
                return dash;
            }
            string dashPattern = JString.Trim(JString.Substring(dash, 1, JString.Length(dash) - 1));
            if (JString.IsEmpty(dashPattern))
            {
                return baa.bgq.aAN();
            }
            StringBuilder sb = new StringBuilder(baa.bgq.ep());
            foreach (string x in JString.Split(dashPattern, baa.bgq.kC()))
            {
                sb.Append(NormalizeNumber(x)).Append(' ');
            }
            return JString.Trim(sb.ToString()) + baa.bgq.eQ();
        }
        /// <summary>
        /// One parsed operator with its operand strings. The classification flags and the slot are
        /// computed once from the name. deleted is the only state the passes change, and value with
        /// valued caches the normalised text.
        /// </summary>
        public sealed class Op
        {
            public readonly string name;
            public readonly Java.Util.List<string> operands;
            public bool deleted;
            public readonly bool paints;
            public readonly bool marks;
            public readonly bool path;
            public readonly bool known;
            public readonly int param;
            public string value;
            public bool valued;
            public Op(string name, Java.Util.List<string> operands)
            {
                this.name = name;
                this.operands = operands;
                paints = ContentStreamOptimizer.IsPaintOperator(name);
                marks = ContentStreamOptimizer.IsMarkedContentOperator(name);
                path = ContentStreamOptimizer.IsPathOperator(name);
                int? p = ContentStreamOptimizer.OperatorParams.Get(name);
                param = p == null ? -1 : JNumber.IntValue(p);
                // known is true for anything classified; the passes treat any other operator as
                // one that may paint or read every slot.
                known = paints || marks || path || param >= 0 || ContentStreamOptimizer.IsStateOperator(name);
            }
        }
        /// <summary>
        /// State for one nesting level in RemoveRedundantState. value holds the normalised value in
        /// force per slot, or null when unknown, and pending holds each slot's setters not yet
        /// consumed. pendingCount is how many pending entries are non-null, and own is a bitmask of
        /// slots written at this level.
        /// </summary>
        sealed public class Level
        {
            public string[] value;
            public readonly List<ContentStreamOptimizer.Op>[] pending;
            public int pendingCount = 0;
            public int own = 0;
            /// <summary>
            /// The inner level copies values, so repeats across a group boundary are still caught.
            /// It starts with nothing pending and own at zero, so consumption inside it reaches
            /// back to the enclosing level's setters through KeepPending.
            /// </summary>
            public ContentStreamOptimizer.Level Inner()
            {
                ContentStreamOptimizer.Level i = new ContentStreamOptimizer.Level();
                i.value = (string[])value.Clone();
                return i;
            }
            /// <summary>
            /// Releases a slot without deleting its setters, keeping pendingCount in step.
            /// </summary>
            public void Unpend(int p)
            {
                if (pending[p] != null)
                {
                    pending[p] = null;
                    pendingCount--;
                }
            }
            public Level()
            {
                this.value = new string[ParamCount];
                this.pending = ContentStreamOptimizer.NewPendingArray();
            }
        }
    }
}
