/*
 * Holds one CSS rule as its selectors plus the declarations that apply to them, and renders it as
 * text: selectors joined by a separator, then a joining piece, then each declaration with a
 * terminator, then a closing brace.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Css
{
    public class StyleRule
    {
        public readonly List<Selector> selectors;
        public readonly List<Declaration> declarations;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // The separator goes only between selectors, so a rule with a single selector gets
            // none.
            for (int i = 0; i < selectors.Size(); i++)
            {
                if (i > 0)
                {
                    sb.Append(baa.bgq.Ba());
                }
                sb.Append(selectors.Get(i));
            }
            sb.Append(baa.bgq.aUo());
            foreach (var d in declarations)
            {
                sb.Append(d).Append(baa.bgq.arA());
            }
            return sb.Append('}').ToString();
        }

        public StyleRule()
        {
            selectors = new ArrayList<Selector>(1);
            declarations = new ArrayList<Declaration>(4);
        }
    }
}
