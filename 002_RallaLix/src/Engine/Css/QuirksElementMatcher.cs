/*
 * Matches only when the caller sets bit 4 in extras, whatever the name, namespace or attributes.
 * It keeps no state, so PopElement is empty.
 */
namespace RallaLix.Engine.Css
{
  using System.Runtime.CompilerServices;
  using global::RallaLix.Engine.Css.Util;
  public class QuirksElementMatcher : global::RallaLix.Engine.Css.ElementMatcher
  {
    public QuirksElementMatcher(global::RallaLix.Engine.Css.PseudoClassSelector selector) : base(selector)
    {
    }

    public override void PopElement()
    {
    }

    public override global::RallaLix.Engine.Css.MatchResult PushElement(string ns, string name, global::RallaLix.Engine.Css.Util.SMap attrs, int extras)
    {
      // Example: extras 6 contains bit 4 and matches; extras 2 does not.
      if ((extras & 4) == 0)
      {
        return null;
      }

      return global::RallaLix.Engine.Css.MatchResult.ALWAYS;
    }

    public override string ToString()
    {
      return global::baa.bgq.BoF();
    }
  }
}
