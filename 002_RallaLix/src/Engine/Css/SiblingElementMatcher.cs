/*
 * Adjacent-sibling matcher. It feeds every push and pop to both side matchers. A boolean stack
 * records whether each open element matched the left side. On pop, that flag is restored so the
 * next sibling can check it.
 */
namespace RallaLix.Engine.Css
{
  using System.Runtime.CompilerServices;
  using global::RallaLix.Engine.Css.Util;
  using global::RallaLix.Engine.Util;
  public class SiblingElementMatcher : global::RallaLix.Engine.Css.ElementMatcher
  {
    private global::RallaLix.Engine.Css.ElementMatcher prev;
    private global::RallaLix.Engine.Css.ElementMatcher curr;
    /// <summary>
    /// True only between closing an element that matched prev and pushing its next sibling.
    /// </summary>
    public bool prevMatched;
    private global::RallaLix.Engine.Util.BooleanSparseStack stack;
    public SiblingElementMatcher(global::RallaLix.Engine.Css.Selector selector, global::RallaLix.Engine.Css.ElementMatcher prev, global::RallaLix.Engine.Css.ElementMatcher curr) : base(selector)
    {
      this.stack = new global::RallaLix.Engine.Util.BooleanSparseStack(4);
      this.prev = prev;
      this.curr = curr;
    }

    public override void PopElement()
    {
      this.prev.PopElement();
      this.curr.PopElement();
      this.prevMatched = stack.Pop();
    }

    public override global::RallaLix.Engine.Css.MatchResult PushElement(string ns, string name, global::RallaLix.Engine.Css.Util.SMap attrs, int extras)
    {
      global::RallaLix.Engine.Css.MatchResult prevMatch = prev.PushElement(ns, name, attrs, extras);
      if (prevMatch != null && prevMatch.GetPseudoElement() != null)
      {
        // When the left result names a pseudo-element, this returns before the stack or curr
        // receive the push.
        return null;
      }

      bool endMark = (extras & 2) != 0;
      // For elements flagged with bit 2, the earlier flag is carried over instead, so such
      // elements are skipped between siblings.
      stack.Push(endMark ? (prevMatched) : (prevMatch != null));
      global::RallaLix.Engine.Css.MatchResult currMatch = curr.PushElement(ns, name, attrs, extras);
      // Example: for siblings A then B, pushing A stores true, popping A sets prevMatched, and
      // pushing B keeps curr's result. The reset below makes the first child of any element see
      // false.
      if (!prevMatched | endMark)
      {
        currMatch = null;
      }

      prevMatched = false;
      return currMatch;
    }
  }
}
