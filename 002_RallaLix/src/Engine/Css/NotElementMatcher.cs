/*
 * Blocks elements whose local name equals the serialized text of the first argument and lets every
 * other element through. It keeps no per-element state, so PopElement does nothing.
 */
namespace RallaLix.Engine.Css
{
  using System;
  using System.Runtime.CompilerServices;
  using global::RallaLix.Engine.Css.Util;
  using RallaLix.Java.Lang;
  using RallaLix.Java.Util;
  public class NotElementMatcher : global::RallaLix.Engine.Css.ElementMatcher
  {
    private string negatedName;
    public NotElementMatcher(global::RallaLix.Engine.Css.PseudoClassFunctionSelector selector, global::RallaLix.Engine.Css.Selector[] names) : base(selector)
    {
      if (names.Length != 0)
      {
        // Only the first argument is read; with an empty array negatedName stays null.
        negatedName = names[0].ToString();
      }
    }

    public override void PopElement()
    {
    }

    public override global::RallaLix.Engine.Css.MatchResult PushElement(string ns, string name, global::RallaLix.Engine.Css.Util.SMap attrs, int extras)
    {
      if (negatedName == null)
      {
        // Without a negated name every element passes.
        return global::RallaLix.Engine.Css.MatchResult.ALWAYS;
      }

      // The comparison is exact and case-sensitive, and it is made against the selector's
      // serialized text rather than against a parsed name.
      if (!global::RallaLix.Java.Lang.JString.Equals(negatedName, (object)name))
      {
        return global::RallaLix.Engine.Css.MatchResult.ALWAYS;
      }

      return global::RallaLix.Engine.Css.MatchResult.BLOCKED;
    }

    public override string ToString()
    {
      return global::RallaLix.Java.Lang.JString.ToUpperCase(negatedName, global::RallaLix.Java.Util.Locale.ROOT);
    }
  }
}
