/*
 * A pseudo-class with optional integer arguments. An exact name comparison chooses a FirstChild,
 * FirstOfType, NthChild, NthOfType, Quirks or Empty element matcher, and DummyElementMatcher for
 * any other name. It always scores 256, and it serializes as prefix plus name.
 */
namespace RallaLix.Engine.Css
{
  using System.Runtime.CompilerServices;
  using RallaLix.Java.Io;
  using RallaLix.Java.Lang;
  public class PseudoClassSelector : global::RallaLix.Engine.Css.Selector
  {
    private string name;
    /// <summary>
    /// The nth matchers read two entries, step then offset; any other length leaves them on their
    /// defaults.
    /// </summary>
    public int?[] params_;
    public PseudoClassSelector(string name, int?[] params_) : base()
    {
      // The name is interned, and a null name is replaced by a fixed default.
      this.name = (name != null) ? (global::RallaLix.Java.Lang.JString.Intern(name)) : (global::baa.bgq.BoE());
      this.params_ = params_;
    }

    public override global::RallaLix.Engine.Css.ElementMatcher GetElementMatcher()
    {
      if (global::RallaLix.Java.Lang.JString.Equals(name, global::baa.bgq.aTB()))
      {
        return (global::RallaLix.Engine.Css.ElementMatcher)new global::RallaLix.Engine.Css.FirstChildElementMatcher(this);
      }

      if (global::RallaLix.Java.Lang.JString.Equals(name, global::baa.bgq.aTc()))
      {
        return (global::RallaLix.Engine.Css.ElementMatcher)new global::RallaLix.Engine.Css.FirstOfTypeElementMatcher(this);
      }

      if (global::RallaLix.Java.Lang.JString.Equals(name, global::baa.bgq.aTE()))
      {
        return (global::RallaLix.Engine.Css.ElementMatcher)new global::RallaLix.Engine.Css.NthChildElementMatcher(this, params_);
      }

      if (global::RallaLix.Java.Lang.JString.Equals(name, global::baa.bgq.aTF()))
      {
        return (global::RallaLix.Engine.Css.ElementMatcher)new global::RallaLix.Engine.Css.NthOfTypeElementMatcher(this, params_);
      }

      if (global::RallaLix.Java.Lang.JString.Equals(name, global::baa.bgq.Boe()))
      {
        return (global::RallaLix.Engine.Css.ElementMatcher)new global::RallaLix.Engine.Css.QuirksElementMatcher(this);
      }

      if (global::RallaLix.Java.Lang.JString.Equals(name, global::baa.bgq.Dw()))
      {
        return (global::RallaLix.Engine.Css.ElementMatcher)new global::RallaLix.Engine.Css.EmptyElementMatcher(this);
      }

      return (global::RallaLix.Engine.Css.ElementMatcher)new global::RallaLix.Engine.Css.DummyElementMatcher(this);
    }

    public override int GetSpecificity()
    {
      // The fixed weight of 256 means one pseudo-class outweighs up to 255 summed type selectors,
      // since 255 × 1 = 255 < 256.
      return 256;
    }

    public override void Serialize(PrintWriter out_)
    {
      out_.Print(global::baa.bgq.dA());
      // The integer params are not written, so ToString yields only prefix and name.
      out_.Print(name);
    }
  }
}
