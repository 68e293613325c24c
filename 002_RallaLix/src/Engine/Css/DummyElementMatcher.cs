using RallaLix.Engine.Css.Util;

namespace RallaLix.Engine.Css;

/// <summary>
/// Stands for a selector this engine does not support, such as a dynamic pseudo-class: it matches
/// no element, so its rule is not applied.
/// </summary>
public class DummyElementMatcher : ElementMatcher
{
    public DummyElementMatcher(Selector selector) : base(selector)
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
