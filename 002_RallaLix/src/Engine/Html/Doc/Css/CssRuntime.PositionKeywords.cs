using RallaLix.Java.Lang;

namespace RallaLix.Engine.Html.Doc.Css
{
    public sealed partial class CssRuntime : CssConstants
    {
        /// <summary>
        /// True when value exactly equals any of three strings from baa.bgq; a null value matches
        /// only if a source returns null.
        /// </summary>
        private static bool IsMatchingKeyword(string value)
        {
            return JString.Equals(baa.bgq.mf(), value) || JString.Equals(baa.bgq.aJj(), value) || JString.Equals(baa.bgq.aJK
                                                                                                              (), value);
        }

        private static bool IsEdgeKeyword(string value)
        {
            return JString.Equals(LEFT, value) || JString.Equals(RIGHT, value) || JString.Equals(TOP, value) || JString.Equals(BOTTOM, value);
        }

        private static bool IsPositionKeyword(string value)
        {
            return IsEdgeKeyword(value) || JString.Equals(CENTER, value);
        }

        /// <summary>
        /// True for the three and four value form of a position, in which an edge keyword is
        /// followed by its offset, as in "right 10px bottom 5px".
        /// </summary>
        private static bool UsesEdgeOffsets(RallaLix.Engine.Css.CSSValue[] values)
        {
            for (int i = 0; values.Length > 2 && i + 1 < values.Length; i++)
            {
                if (IsEdgeKeyword(JString.ToLowerCase(values[i].ToString(), RallaLix.Java.Util.Locale.ROOT)) && isNumber(values[i + 1]))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
