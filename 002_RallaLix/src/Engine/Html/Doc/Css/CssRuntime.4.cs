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
    }
}
