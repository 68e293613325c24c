/*
 * Evaluates the arguments of a CSS calc() expression into a single value made of a percentage part
 * and a pixel part. Evaluate first flattens nested value lists into one token sequence. It then
 * hands that sequence to a recursive-descent Parser whose Expression, Product and Factor methods
 * share one position cursor and give multiplication and division precedence over addition and
 * subtraction. Any token the grammar cannot accept, or any token left over after the expression,
 * makes the whole result null.
 */
using System;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Css
{
    public sealed class CalcEvaluator
    {
        private CalcEvaluator()
        {
        }

        /// <summary>
        /// Returns null when the tokens are empty, malformed or not fully consumed; for example the
        /// token sequence 50%, "-", 10px yields a Calc with percent 50 and px -10.
        /// </summary>
        public static CssValue.Calc Evaluate(List<CssValue> args)
        {
            List<CssValue> terms = new ArrayList<CssValue>();
            foreach (CssValue a in args)
            {
                Flatten(a, terms);
            }
            CalcEvaluator.Parser parser = new CalcEvaluator.Parser(terms);
            CalcEvaluator.Term result = parser.Expression();
            if (result == null || !parser.AtEnd())
            {
                return null;
            }
            return new CssValue.Calc(result.percent, result.px);
        }

        /// <summary>
        /// Recursive, so lists nested at any depth contribute their leaf values in their original
        /// order.
        /// </summary>
        private static void Flatten(CssValue a, List<CssValue> terms)
        {
            if (a is CssValue.ValueList)
            {
                foreach (CssValue item in ((CssValue.ValueList)a).items)
                {
                    Flatten(item, terms);
                }
            }
            else
            {
                terms.Add(a);
            }
        }

        /// <summary>
        /// Partial result held as a percent part plus a px part; pureNumber and number are set only
        /// by Number, so a Term built by an operator or read from a length is never a pure number.
        /// </summary>
        public class Term
        {
            public float percent;

            public float px;

            public bool pureNumber;

            public float number;

            /// <summary>
            /// px also carries the number, so a bare number added to a length contributes to the
            /// pixel part.
            /// </summary>
            public static CalcEvaluator.Term Number(float n)
            {
                return new CalcEvaluator.Term() { pureNumber = true, number = n, px = n };
            }
        }

        /// <summary>
        /// pos is the shared cursor: each accepted operand and each consumed operator advances it
        /// by exactly one.
        /// </summary>
        public class Parser
        {
            internal readonly List<CssValue> items;

            internal int pos;

            public Parser(List<CssValue> items)
            {
                this.items = items;
            }

            /// <summary>
            /// Evaluate checks this after Expression returns so that trailing tokens reject the
            /// whole expression.
            /// </summary>
            public virtual bool AtEnd()
            {
                return pos >= ((Collection<CssValue>)items).Size();
            }

            internal CssValue Peek()
            {
                return pos >= ((Collection<CssValue>)items).Size() ? null : items.Get(pos);
            }

            /// <summary>
            /// Operators arrive as Keyword tokens whose value is the single operator character.
            /// </summary>
            internal bool IsOp(char c)
            {
                CssValue v = this.Peek();
                return v is CssValue.Keyword && JString.Equals(((CssValue.Keyword)v).value, (object)JString.ValueOf(c));
            }

            /// <summary>
            /// Handles + and - left to right, adding or subtracting the percent and px parts
            /// separately; a null operand aborts the whole expression.
            /// </summary>
            public virtual CalcEvaluator.Term Expression()
            {
                CalcEvaluator.Term left = Product();
                if (left == null)
                {
                    return null;
                }
                while (this.IsOp('+') || this.IsOp('-'))
                {
                    bool add = this.IsOp('+');
                    pos++;
                    CalcEvaluator.Term right = Product();
                    if (right == null)
                    {
                        return null;
                    }
                    left = new CalcEvaluator.Term()
                    {
                        percent = left.percent + (add ? right.percent : -right.percent),
                        px = left.px + (add ? right.px : -right.px)
                    };
                }
                return left;
            }

            /// <summary>
            /// Multiplication needs a pure number on one side, e.g. 2 * 10px gives px 20; division
            /// needs a non-zero pure-number divisor, e.g. 100px / 4 gives px 25. Anything else,
            /// such as 10px * 5px, returns null.
            /// </summary>
            internal CalcEvaluator.Term Product()
            {
                CalcEvaluator.Term left = Factor();
                if (left == null)
                {
                    return null;
                }
                while (this.IsOp('*') || this.IsOp('/'))
                {
                    bool mul = this.IsOp('*');
                    pos++;
                    CalcEvaluator.Term right = Factor();
                    if (right == null)
                    {
                        return null;
                    }
                    CalcEvaluator.Term r = new CalcEvaluator.Term();
                    if (mul)
                    {
                        if (left.pureNumber)
                        {
                            r.percent = right.percent * left.number;
                            r.px = right.px * left.number;
                        }
                        else if (right.pureNumber)
                        {
                            r.percent = left.percent * right.number;
                            r.px = left.px * right.number;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        // Dividing by a length or by zero makes the expression fail instead of
                        // producing a value.
                        if (!right.pureNumber || right.number == 0f)
                        {
                            return null;
                        }
                        r.percent = left.percent / right.number;
                        r.px = left.px / right.number;
                    }
                    left = r;
                }
                return left;
            }

            /// <summary>
            /// Reads one operand, which may be a number, a length or an already evaluated Calc; any
            /// other token, including an operator in operand position, returns null without moving
            /// pos.
            /// </summary>
            internal CalcEvaluator.Term Factor()
            {
                CssValue v = this.Peek();
                if (v == null)
                {
                    return null;
                }
                if (v is CssValue.Num)
                {
                    pos++;
                    return CalcEvaluator.Term.Number(((CssValue.Num)v).value);
                }
                if (v is CssValue.Length)
                {
                    pos++;
                    CssValue.Length len = (CssValue.Length)v;
                    CalcEvaluator.Term t = new CalcEvaluator.Term();
                    // Percentages go to the percent part; absolute units are converted with
                    // ToPixels, and other units keep their raw value as px.
                    if (len.unit.GetValueOrDefault() == Unit.PERCENT)
                    {
                        t.percent = len.value;
                    }
                    else
                    {
                        t.px = UnitMembers.IsAbsolute(len.unit) ? UnitMembers.ToPixels(len.unit, len.value) : len.value;
                    }
                    return t;
                }
                if (v is CssValue.Calc)
                {
                    pos++;
                    CssValue.Calc c = (CssValue.Calc)v;
                    return new CalcEvaluator.Term() { percent = c.percent, px = c.px };
                }
                return null;
            }
        }
    }
}
