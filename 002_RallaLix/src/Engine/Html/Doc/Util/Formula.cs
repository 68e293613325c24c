/*
 * Evaluates arithmetic with two recursive-descent parsers that share one precedence order: + and -
 * bind loosest, then * and /, then unary signs, parentheses, operands and ^. Anon_Object_1 reads a
 * string character by character. It skips spaces and also accepts lowercase function names applied
 * to the next factor. Anon_Object_2 reads an array of Length tokens, where LengthCalcOp entries
 * act as operators and all other entries are operands. In both parsers, NextOp advances the cursor
 * held in pos and Eat consumes the current item only when it matches. Parse must call NextOp once
 * before descending, because pos starts at -1.
 */
using RallaLix.Java.Lang;
using static RallaLix.Engine.Html.Doc.Util.LengthCalc;

namespace RallaLix.Engine.Html.Doc.Util;

public class Formula
{
    public static double Eval(string str)
    {
        // A new parser is built for each call, so no cursor state carries over between
        // evaluations. For example, "2 + 3 * 4" gives 14 and "(2 + 3) * 4" gives 20.
        return new Anon_Object_1(str).Parse();
    }

    public sealed class Anon_Object_1
    {
        public readonly string str;

        /// <summary>
        /// pos indexes the character held in ch. After the end of the string, ch holds 65535.
        /// </summary>
        public int pos;
        public int ch;

        public Anon_Object_1(string str)
        {
            this.str = str;
            pos = -1;
        }

        public void NextOp()
        {
            ch = (++pos < JString.Length(str)) ? JString.CharAt(str, pos) : 65535;
        }

        /// <summary>
        /// Eat is the only place where spaces are skipped, so spaces are allowed before any
        /// operator or operand.
        /// </summary>
        public bool Eat(int charToEat)
        {
            while (ch == 32)
            {
                NextOp();
            }

            if (ch == charToEat)
            {
                NextOp();
                return true;
            }

            return false;
        }

        // Grammar:
        // expression = term | expression `+` term | expression `-` term
        // term = factor | term `*` factor | term `/` factor
        // factor = `+` factor | `-` factor | `(` expression `)`
        //        | number | functionName factor | factor `^` factor

        public double Parse()
        {
            NextOp();
            var x = ParseExpression();
            // Any input left over raises an error. For example, in "1 2" the factor ends after 1,
            // and the leftover 2 throws "Unexpected: 2".
            if (pos < JString.Length(str))
            {
                throw new InvokeException("Unexpected: " + (char)ch);
            }

            return x;
        }

        // Grammar:
        // expression = term | expression `+` term | expression `-` term

        public double ParseExpression()
        {
            var x = ParseTerm();
            while (true)
            {
                // 43 and 45 are the codes for '+' and '-'. The loop makes these operators
                // left-associative, so 8 - 3 - 2 gives 3.
                if (Eat(43))
                {
                    x += ParseTerm();
                }
                else if (Eat(45))
                {
                    x -= ParseTerm();
                }
                else
                {
                    return x;
                }
            }
        }

        // Grammar:
        // term = factor | term `*` factor | term `/` factor

        public double ParseTerm()
        {
            var x = ParseFactor();
            while (true)
            {
                // 42 is '*' and 47 is '/'. A zero divisor is skipped and x stays unchanged, so 6 /
                // 0 gives 6.
                if (Eat(42))
                {
                    x *= ParseFactor();
                }
                else if (Eat(47))
                {
                    var div = ParseFactor();
                    if (div != 0)
                    {
                        x /= div;
                    }
                }
                else
                {
                    return x;
                }
            }
        }

        // Grammar:
        // factor = `+` factor | `-` factor | `(` expression `)`
        //        | number | functionName factor | factor `^` factor

        public double ParseFactor()
        {
            // Unary signs recurse before ^ is handled, and the inner factor takes the ^, so -2^2
            // gives -4.
            if (Eat(43))
            {
                return ParseFactor();
            }

            if (Eat(45))
            {
                return -ParseFactor();
            }

            double x;
            // The Eat calls just made have already skipped any spaces, so startPos marks the first
            // character of a number or name.
            var startPos = this.pos;
            if (Eat(40))
            {
                x = ParseExpression();
                // The result of Eat(41) for ')' is not checked, so "(1+2" gives 3.
                Eat(41);
            }
            else if ((ch >= 48 && ch <= 57) || ch == 46)
            {
                while ((ch >= 48 && ch <= 57) || ch == 46)
                {
                    NextOp();
                }

                x = JDouble.ParseDouble(JString.Substring(str, startPos, pos));
            }
            else if (ch >= 97 && ch <= 122)
            {
                while (ch >= 97 && ch <= 122)
                {
                    NextOp();
                }

                var func = JString.Substring(str, startPos, pos);
                x = ParseFactor();
                if (JString.Equals(func, Constants.SQRT))
                {
                    x = JMath.Sqrt(x);
                }
                else if (JString.Equals(func, Constants.SIN))
                {
                    // The trig functions take degrees, so "sin 90" gives 1.
                    x = JMath.Sin(JMath.ToRadians(x));
                }
                else if (JString.Equals(func, Constants.COS))
                {
                    x = JMath.Cos(JMath.ToRadians(x));
                }
                else if (JString.Equals(func, Constants.TAN))
                {
                    x = JMath.Tan(JMath.ToRadians(x));
                }
                else
                {
                    throw new InvokeException(Constants.UNKNOWN_FUNCTION + func);
                }
            }
            else
            {
                // This branch also catches the end value 65535, so an empty string or "2 +" throws
                // here.
                throw new InvokeException("Unexpected: " + (char)ch);
            }

            // 94 is '^'. The right operand is parsed as a factor that can itself contain ^, so
            // powers are right-associative: 2^3^2 is 2^9, which is 512.
            if (Eat(94))
            {
                x = JMath.Pow(x, ParseFactor());
            }

            return x;
        }
    }

    /// <summary>
    /// The three floats are passed unchanged to Length.ComputeValue for every operand token.
    /// </summary>
    public static double Eval(Length[] ops, float base_, float fontSize, float rembase)
    {
        return new Anon_Object_2(ops, base_, fontSize, rembase).Parse();
    }

    public sealed class Anon_Object_2
    {
        public readonly Length[] ops;
        public readonly float base_;
        public readonly float fontSize;
        public readonly float rembase;

        public int pos;
        /// <summary>
        /// current is null once pos has passed the last token.
        /// </summary>
        public Length current;

        public Anon_Object_2(Length[] ops, float base_, float fontSize, float rembase)
        {
            this.ops = ops;
            this.base_ = base_;
            this.fontSize = fontSize;
            this.rembase = rembase;
            pos = -1;
        }

        public void NextOp()
        {
            pos++;
            if (pos >= ops.Length)
            {
                current = null;
            }
            else
            {
                current = ops[pos];
            }
        }

        public bool Eat(LengthCalcOp.OP? charToEat)
        {
            // This loop returns on its first pass, so it acts as a null check: at the end of the
            // tokens, Eat returns false without moving.
            while (current == null)
            {
                return false;
            }

            if (!(current is LengthCalcOp))
            {
                return false;
            }

            // Both the value and the presence of the nullable operation are compared, so a token
            // whose operation is null never matches a given operator.
            LengthCalcOp.OP? cO = charToEat, oP = ((LengthCalcOp)current).operation;
            if (cO.GetValueOrDefault() == oP.GetValueOrDefault() && cO.HasValue == oP.HasValue)
            {
                NextOp();
                return true;
            }

            return false;
        }

        // Grammar:
        // expression = term | expression `+` term | expression `-` term
        // term = factor | term `*` factor | term `/` factor
        // factor = `+` factor | `-` factor | `(` expression `)`
        //        | number | factor `^` factor

        public double Parse()
        {
            // Unlike the string parser, tokens left after the expression are not reported.
            NextOp();
            return ParseExpression();
        }

        // Grammar:
        // expression = term | expression `+` term | expression `-` term

        public double ParseExpression()
        {
            var x = ParseTerm();
            while (true)
            {
                if (Eat(LengthCalcOp.OP.ADD))
                {
                    x += ParseTerm();
                }
                else if (Eat(LengthCalcOp.OP.SUB))
                {
                    x -= ParseTerm();
                }
                else
                {
                    return x;
                }
            }
        }

        // Grammar:
        // term = factor | term `*` factor | term `/` factor

        public double ParseTerm()
        {
            var x = ParseFactor();
            while (true)
            {
                if (Eat(LengthCalcOp.OP.MUL))
                {
                    x *= ParseFactor();
                }
                else if (Eat(LengthCalcOp.OP.DIV))
                {
                    var div = ParseFactor();
                    // As in the string parser, a zero divisor leaves x unchanged.
                    if (div != 0)
                    {
                        x /= div;
                    }
                }
                else
                {
                    return x;
                }
            }
        }

        // Grammar:
        // factor = `+` factor | `-` factor | `(` expression `)`
        //        | number | factor `^` factor

        public double ParseFactor()
        {
            if (Eat(LengthCalcOp.OP.ADD))
            {
                return ParseFactor();
            }

            if (Eat(LengthCalcOp.OP.SUB))
            {
                return -ParseFactor();
            }

            double x;
            if (Eat(LengthCalcOp.OP.LB))
            {
                x = ParseExpression();
                // A missing RB token is not reported.
                Eat(LengthCalcOp.OP.RB);
            }
            else
            {
                // Running out of tokens yields 0 for the missing operand. For example, [5, ADD]
                // gives 5 + 0 = 5, and an empty array gives 0.
                if (current == null)
                {
                    return 0.0;
                }
                else
                {
                    // The operand is converted before NextOp, so current still refers to it during
                    // the call.
                    x = Length.ComputeValue(current, base_, fontSize, rembase);
                    NextOp();
                }
            }

            if (Eat(LengthCalcOp.OP.POW))
            {
                x = JMath.Pow(x, ParseFactor());
            }

            return x;
        }
    }
}
