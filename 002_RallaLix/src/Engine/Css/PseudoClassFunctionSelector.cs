/*
 * A functional pseudo-class whose arguments are selectors. GetElementMatcher picks a matcher by
 * name, ignoring case: two names give MatchesMatcher, one gives NotMatcher, another gives
 * NotElementMatcher, and anything else gives DummyElementMatcher. For two names the specificity is
 * the highest argument specificity. Serialization writes the name followed by the argument list.
 */
namespace RallaLix.Engine.Css
{
  using System.Runtime.CompilerServices;
  using RallaLix.Java.Io;
  using RallaLix.Java.Lang;
  public class PseudoClassFunctionSelector : global::RallaLix.Engine.Css.Selector
  {
    private string name;
    public global::RallaLix.Engine.Css.Selector[] params_;
    public PseudoClassFunctionSelector(string name, global::RallaLix.Engine.Css.Selector[] params_) : base()
    {
      // A null name is replaced by a fixed default, so the comparisons below never receive null.
      this.name = (name != null) ? (global::RallaLix.Java.Lang.JString.Intern(name)) : (global::baa.bgq.Bod());
      this.params_ = params_;
    }

    public override global::RallaLix.Engine.Css.ElementMatcher GetElementMatcher()
    {
      if (global::RallaLix.Java.Lang.JString.EqualsIgnoreCase(name, global::baa.bgq.aTg()) || JString.EqualsIgnoreCase(name, global::baa.bgq.anr()))
      {
        return (global::RallaLix.Engine.Css.ElementMatcher)new global::RallaLix.Engine.Css.MatchesMatcher(this, params_);
      }

      if (global::RallaLix.Java.Lang.JString.EqualsIgnoreCase(name, global::baa.bgq.Fh()))
      {
        return (global::RallaLix.Engine.Css.ElementMatcher)new global::RallaLix.Engine.Css.NotMatcher(this, params_);
      }

      if (global::RallaLix.Java.Lang.JString.EqualsIgnoreCase(name, global::baa.bgq.BdQ()))
      {
        return (global::RallaLix.Engine.Css.ElementMatcher)new global::RallaLix.Engine.Css.NotElementMatcher(this, params_);
      }

      return (global::RallaLix.Engine.Css.ElementMatcher)new global::RallaLix.Engine.Css.DummyElementMatcher(this);
    }

    public override int GetSpecificity()
    {
      var ret = 0;
      // These tests compare exactly, while GetElementMatcher ignores case.
      if (global::RallaLix.Java.Lang.JString.Equals(name, global::baa.bgq.Fh()) || global::RallaLix.Java.Lang.JString.Equals(name, global::baa.bgq.aTg()))
      {
        for (int i = 0; params_ != null && i < params_.Length; i++)
        {
          // Builds a new matcher for each argument only to reach its selector. Example: arguments
          // scoring 1 and 256 give 256.
          ret = global::RallaLix.Java.Lang.JMath.Max(params_[i].GetElementMatcher().GetSelector().GetSpecificity(), ret);
        }
      }

      return ret;
    }

    public override void Serialize(PrintWriter out_)
    {
      out_.Print(global::baa.bgq.dA());
      out_.Print(name);
      out_.Print(global::baa.bgq.jA());
      for (int i = 0; params_ != null && i < params_.Length; i++)
      {
        // Each argument is written through ToString, that is, through its own Serialize output.
        out_.Print(params_[i].ToString());
        if (i < (params_.Length - 1))
        {
          out_.Print(global::baa.bgq.Cn());
        }
      }

      out_.Print(global::baa.bgq.eq());
    }
  }
}
