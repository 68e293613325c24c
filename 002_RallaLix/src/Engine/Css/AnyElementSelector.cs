using RallaLix.Engine.Css.Util;
using RallaLix.Java.Io;

namespace RallaLix.Engine.Css;

/// <summary>
/// The universal selector "*": it matches every element and adds nothing to the specificity.
/// </summary>
public class AnyElementSelector : Selector
{
    public override ElementMatcher GetElementMatcher()
    {
        return new AnyElementMatcher(this);
    }

    public override int GetSpecificity()
    {
        return 0;
    }

    public override void Serialize(PrintWriter out_)
    {
        out_.Print('*');
    }

    private class AnyElementMatcher : ElementMatcher
    {
        public AnyElementMatcher(Selector selector) : base(selector)
        {
        }

        /// <summary>
        /// Keeps no state per element, so there is nothing to undo.
        /// </summary>
        public override void PopElement()
        {
        }

        public override MatchResult PushElement(string ns, string name, SMap attrs, int extras)
        {
            // The element is rejected when bit 0 of extras is set, as AttributeSelector also does.
            return (extras & 1) != 0 ? null : MatchResult.ALWAYS;
        }
    }
}
