using RallaLix.Engine.Css.Util;

namespace RallaLix.Engine.Css;

/// <summary>
/// Matches an element that any of the argument selectors matches. Every argument's matcher is
/// pushed and popped with each element so that its state stays level.
/// </summary>
public sealed class MatchesMatcher : ElementMatcher
{
    private ElementMatcher[] submatchers;

    public MatchesMatcher(Selector selector, Selector[] params_) : base(selector)
    {
        submatchers = new ElementMatcher[params_ == null ? 0 : params_.Length];
        for (int i = 0; i < submatchers.Length; i++)
        {
            submatchers[i] = params_[i].GetElementMatcher();
        }
    }

    public override void PopElement()
    {
        for (int i = 0; i < submatchers.Length; i++)
        {
            submatchers[i].PopElement();
        }
    }

    public override MatchResult PushElement(string ns, string name, SMap attrs, int extras)
    {
        bool any = false;
        for (int i = 0; i < submatchers.Length; i++)
        {
            if (MatchResult.Matched(submatchers[i].PushElement(ns, name, attrs, extras)))
            {
                any = true;
            }
        }
        return any ? MatchResult.ALWAYS : null;
    }
}
