using RallaLix.Engine.Css.Util;

namespace RallaLix.Engine.Css;

/// <summary>
/// Matches one selector while a document is walked: every element start is pushed and every
/// element end popped, in document order, and each push tells whether that element matches.
/// Bits of extras: 1 means the element must not match, 2 marks an element that stands outside the
/// sibling order (it is not counted and does not match), 4 means quirks mode.
/// </summary>
public abstract class ElementMatcher
{
    private Selector selector;

    protected ElementMatcher(Selector selector)
    {
        this.selector = selector;
    }

    public virtual Selector GetSelector()
    {
        return selector;
    }

    /// <summary>
    /// Null when the element does not match.
    /// </summary>
    public abstract MatchResult PushElement(string ns, string name, SMap attrs, int extras);

    public abstract void PopElement();
}
