/*
 * A pseudo-element selector. It keeps the interned name (null stays null), matches through
 * PseudoElementMatcher, scores 1, and serializes as prefix plus name.
 */
namespace RallaLix.Engine.Css
{
  using System.Runtime.CompilerServices;
  using RallaLix.Engine.Css.Util;
  using RallaLix.Java.Io;
  using RallaLix.Java.Lang;
  public class PseudoElementSelector : global::RallaLix.Engine.Css.Selector
  {
    private string name;
    public PseudoElementSelector(string name) : base()
    {
      this.name = (name == null) ? (null) : (global::RallaLix.Java.Lang.JString.Intern(name));
    }

    public override global::RallaLix.Engine.Css.ElementMatcher GetElementMatcher()
    {
      return (global::RallaLix.Engine.Css.ElementMatcher)new global::RallaLix.Engine.Css.PseudoElementMatcher(this, this.name);
    }

    public override int GetSpecificity()
    {
      return 1;
    }

    public override void Serialize(PrintWriter out_)
    {
      out_.Print(global::baa.bgq.dA());
      out_.Print(this.name);
    }
  }
}
