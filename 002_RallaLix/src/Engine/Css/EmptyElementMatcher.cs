using RallaLix.Engine.Css.Util;

namespace RallaLix.Engine.Css;

/// <summary>
/// The :empty pseudo-class. An element is pushed before its content is read, so whether it has
/// children is not known when it is matched; the matcher therefore matches no element.
/// </summary>
public class EmptyElementMatcher : ElementMatcher
{
    public EmptyElementMatcher(PseudoClassSelector selector) : base(selector)
    {
    }

    public override void PopElement()
    {
    }

    public override MatchResult PushElement(string ns, string name, SMap attrs, int extras)
    {
        return null;
    }
}
