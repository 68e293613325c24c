using RallaLix.Engine.Css.Util;

namespace RallaLix.Engine.Css;

/// <summary>
/// Matches an element that is the first child of its parent. The count of siblings seen so far is
/// kept for each open level.
/// </summary>
public class FirstChildElementMatcher : ElementMatcher
{
    private SparseStack elementStack = new SparseStack();

    private int[] currentLevel;

    public FirstChildElementMatcher(PseudoClassSelector selector) : base(selector)
    {
    }

    public override void PopElement()
    {
        currentLevel = (int[])elementStack.Pop();
    }

    public override MatchResult PushElement(string ns, string name, SMap attrs, int extras)
    {
        if (currentLevel == null)
        {
            currentLevel = new int[1];
        }
        bool match = false;
        // An element outside the sibling order is not counted and does not match.
        if ((extras & 2) == 0)
        {
            currentLevel[0]++;
            match = currentLevel[0] == 1;
        }
        elementStack.Push(currentLevel);
        currentLevel = null;
        return match ? MatchResult.ALWAYS : null;
    }
}
