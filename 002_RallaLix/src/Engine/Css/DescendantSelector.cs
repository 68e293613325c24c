using RallaLix.Engine.Css.Util;
using RallaLix.Java.Io;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Css;

/// <summary>
/// An ancestor and a descendant selector, "A B", or with child set a parent and a child selector,
/// "A > B".
/// </summary>
public class DescendantSelector : Selector
{
    private Selector ancestor;

    private Selector descendant;

    private bool child;

    public DescendantSelector(Selector ancestor, Selector descendant, bool child)
    {
        this.ancestor = ancestor;
        this.descendant = descendant;
        this.child = child;
    }

    public override ElementMatcher GetElementMatcher()
    {
        return new DescendantElementMatcher(this, ancestor.GetElementMatcher(), descendant.GetElementMatcher(), child);
    }

    public override int GetSpecificity()
    {
        return AddSpecificity(ancestor.GetSpecificity(), descendant.GetSpecificity());
    }

    public override void Serialize(PrintWriter out_)
    {
        ancestor.Serialize(out_);
        out_.Print(child ? " > " : " ");
        descendant.Serialize(out_);
    }

    /// <summary>
    /// Keeps, for each open element, whether the ancestor side matched it, and how many open
    /// elements did.
    /// </summary>
    private class DescendantElementMatcher : ElementMatcher
    {
        private ElementMatcher ancestor;

        private ElementMatcher descendant;

        private bool child;

        private Stack<object> matched = new Stack<object>();

        private int openMatches;

        public DescendantElementMatcher(Selector selector, ElementMatcher ancestor, ElementMatcher descendant, bool child) : base(selector)
        {
            this.ancestor = ancestor;
            this.descendant = descendant;
            this.child = child;
        }

        public override void PopElement()
        {
            ancestor.PopElement();
            descendant.PopElement();
            if (!matched.IsEmpty() && (bool)matched.Pop())
            {
                openMatches--;
            }
        }

        public override MatchResult PushElement(string ns, string name, SMap attrs, int extras)
        {
            // The test looks at the elements open before this one; then this element is recorded
            // for its own descendants.
            bool context = child ? (!matched.IsEmpty() && (bool)matched.Peek()) : openMatches > 0;
            MatchResult result = descendant.PushElement(ns, name, attrs, extras);
            MatchResult ancestorResult = ancestor.PushElement(ns, name, attrs, extras);
            // A match for a pseudo-element is not an element that can hold descendants.
            bool isAncestor = MatchResult.Matched(ancestorResult) && ancestorResult.GetPseudoElement() == null;
            matched.Push(isAncestor);
            if (isAncestor)
            {
                openMatches++;
            }
            return context && MatchResult.Matched(result) ? result : null;
        }
    }
}
