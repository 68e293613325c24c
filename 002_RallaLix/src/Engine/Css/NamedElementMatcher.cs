/*
 * Matches elements by local name alone and ignores both namespace arguments. A push returns
 * MatchResult.ALWAYS only when the names are equal and bit 0 of extras is clear; otherwise it
 * returns null.
 */
using RallaLix.Java.Util;
using RallaLix.Java.Lang;
using RallaLix.Engine.Css.Util;
namespace RallaLix.Engine.Css;

public class NamedElementMatcher : ElementMatcher
{
    private string elementName;

    public NamedElementMatcher(NamedElementSelector selector, string ns, string name) : base(selector)
    {
        this.elementName = name;
    }

    /// <summary>
    /// No per-element state is kept, so there is nothing to undo on pop.
    /// </summary>
    public override void PopElement()
    {
    }

    public override MatchResult PushElement(string ns, string name, SMap attrs, int extras)
    {
        if (name == null || (extras & 1) != 0)
        {
            return null;
        }
        if (!JString.Equals(this.elementName, name))
        {
            return null;
        }
        return MatchResult.ALWAYS;
    }

    public override string ToString()
    {
        return JString.ToUpperCase(this.elementName, Locale.ROOT);
    }
}
