using RallaLix.Engine.Css.Util;
using RallaLix.Java.Io;

namespace RallaLix.Engine.Css;

/// <summary>
/// A compound selector such as p.note:first-child: the element must match every part. A part that
/// is a pseudo-element makes the match one for that pseudo-element.
/// </summary>
public class AndSelector : Selector
{
    private Selector[] parts;

    public AndSelector(Selector[] parts)
    {
        this.parts = parts;
    }

    public override ElementMatcher GetElementMatcher()
    {
        ElementMatcher[] matchers = new ElementMatcher[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            matchers[i] = parts[i].GetElementMatcher();
        }
        return new AndElementMatcher(this, matchers);
    }

    public override int GetSpecificity()
    {
        int s = 0;
        for (int i = 0; i < parts.Length; i++)
        {
            s = AddSpecificity(s, parts[i].GetSpecificity());
        }
        return s;
    }

    public override void Serialize(PrintWriter out_)
    {
        for (int i = 0; i < parts.Length; i++)
        {
            parts[i].Serialize(out_);
        }
    }

    private class AndElementMatcher : ElementMatcher
    {
        private ElementMatcher[] matchers;

        public AndElementMatcher(Selector selector, ElementMatcher[] matchers) : base(selector)
        {
            this.matchers = matchers;
        }

        public override void PopElement()
        {
            for (int i = 0; i < matchers.Length; i++)
            {
                matchers[i].PopElement();
            }
        }

        public override MatchResult PushElement(string ns, string name, SMap attrs, int extras)
        {
            // Every part is pushed, also after one has failed, so that all of them stay level.
            bool all = true;
            MatchResult result = MatchResult.ALWAYS;
            for (int i = 0; i < matchers.Length; i++)
            {
                MatchResult r = matchers[i].PushElement(ns, name, attrs, extras);
                if (!MatchResult.Matched(r))
                {
                    all = false;
                }
                else if (r.GetPseudoElement() != null)
                {
                    result = r;
                }
            }
            return all ? result : null;
        }
    }
}
