/*
 * Combines a previous-sibling selector with a current selector. It builds a SiblingElementMatcher
 * from their matchers and sums their specificities. If either side is missing, matching falls back
 * to DummyElementMatcher with no selector, the specificity is 0, and serialization prints a
 * placeholder for that side around the combinator.
 */
namespace RallaLix.Engine.Css
{
  using System.Runtime.CompilerServices;
  using global::RallaLix.Engine.Css.Util;
  using RallaLix.Java.Io;
  using RallaLix.Java.Lang;
  public class SiblingSelector : global::RallaLix.Engine.Css.Selector
  {
    private global::RallaLix.Engine.Css.Selector lhs;
    private global::RallaLix.Engine.Css.Selector rhs;
    public SiblingSelector(global::RallaLix.Engine.Css.Selector prev, global::RallaLix.Engine.Css.Selector curr) : base()
    {
      this.lhs = prev;
      this.rhs = curr;
    }

    public override global::RallaLix.Engine.Css.ElementMatcher GetElementMatcher()
    {
      if (this.lhs == null || this.rhs == null)
      {
        return (global::RallaLix.Engine.Css.ElementMatcher)new global::RallaLix.Engine.Css.DummyElementMatcher(null);
      }

      // New matchers are requested from both sides each time, so every SiblingElementMatcher gets
      // its own state.
      return (global::RallaLix.Engine.Css.ElementMatcher)new global::RallaLix.Engine.Css.SiblingElementMatcher(this, (global::RallaLix.Engine.Css.ElementMatcher)this.lhs.GetElementMatcher(), (global::RallaLix.Engine.Css.ElementMatcher)this.rhs.GetElementMatcher());
    }

    public override int GetSpecificity()
    {
      if (this.lhs == null || this.rhs == null)
      {
        return 0;
      }

      // Example: a name then a pseudo-class gives 1 + 256 = 257.
      return global::RallaLix.Engine.Css.Selector.AddSpecificity(this.lhs.GetSpecificity(), this.rhs.GetSpecificity());
    }

    public override void Serialize(PrintWriter out_)
    {
      if (this.lhs != null)
      {
        this.lhs.Serialize(out_);
      }
      else
      {
        out_.Print(global::baa.bgq.BnZ());
      }

      out_.Print(global::baa.bgq.eY());
      if (this.rhs != null)
      {
        this.rhs.Serialize(out_);
      }
      else
      {
        out_.Print(global::baa.bgq.BnZ());
      }
    }
  }
}
