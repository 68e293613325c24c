/*
 * A stateless matcher that returns the same MatchResult, carrying the pseudo-element name, for
 * every pushed element; PopElement therefore has nothing to undo.
 */
namespace RallaLix.Engine.Css
{
  using global::RallaLix.Engine.Css.Util;
  public class PseudoElementMatcher : global::RallaLix.Engine.Css.ElementMatcher
  {
    public global::RallaLix.Engine.Css.MatchResult result;
    public PseudoElementMatcher(global::RallaLix.Engine.Css.PseudoElementSelector selector, string pseudoElement) : base(selector)
    {
      // Built once and returned on every push.
      this.result = new global::RallaLix.Engine.Css.MatchResult(pseudoElement);
    }

    public override void PopElement()
    {
    }

    public override global::RallaLix.Engine.Css.MatchResult PushElement(string ns, string name, global::RallaLix.Engine.Css.Util.SMap attrs, int extras)
    {
      return this.result;
    }

    public override string ToString()
    {
      return result.ToString();
    }
  }
}
