using RallaLix.Engine.Css.Util;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Css;

/// <summary>
/// Matches an element that is the first among its siblings with its name. The names seen so far
/// are kept for each open level.
/// </summary>
public class FirstOfTypeElementMatcher : ElementMatcher
{
    private SparseStack elementStack = new SparseStack();

    private HashSet<string> currentLevel;

    public FirstOfTypeElementMatcher(PseudoClassSelector selector) : base(selector)
    {
    }

    public override void PopElement()
    {
        currentLevel = (HashSet<string>)elementStack.Pop();
    }

    public override MatchResult PushElement(string ns, string name, SMap attrs, int extras)
    {
        if (currentLevel == null)
        {
            currentLevel = new HashSet<string>();
        }
        bool match = false;
        if (name != null && (extras & 2) == 0)
        {
            // Add is true only for a name not seen before at this level.
            match = currentLevel.Add(name);
        }
        elementStack.Push(currentLevel);
        currentLevel = null;
        return match ? MatchResult.ALWAYS : null;
    }
}
