/*
 * Represents a type selector that keeps an element name and an optional prefix. Matching is handed
 * to a NamedElementMatcher built with that name and a null namespace. The selector writes itself
 * back as prefix, separator and name. Equality and hashing cover only prefix and name, because the
 * constructor never stores its namespace argument.
 */
namespace RallaLix.Engine.Css
{
  using RallaLix.Java.Io;
  using RallaLix.Java.Lang;
  /// <summary>
  /// Matches an element by local name as written, with an optional namespace prefix that is kept
  /// only for serialization.
  /// </summary>
  public class NamedElementSelector : Selector
  {
    /// <summary>
    /// Null when the selector was written without a prefix; Serialize, Equals and GetHashCode all
    /// branch on that.
    /// </summary>
    private string prefix;
    private string name;
    public NamedElementSelector(string prefix, string ns, string name) : base()
    {
      this.prefix = (prefix != null) ? (global::RallaLix.Java.Lang.JString.Intern(prefix)) : (null);
      // Names are interned as written: SVG element names are case-sensitive.
      this.name = (name != null) ? (global::RallaLix.Java.Lang.JString.Intern(name)) : (global::baa.bgq.Boa());
    }

    public override global::RallaLix.Engine.Css.ElementMatcher GetElementMatcher()
    {
      return (global::RallaLix.Engine.Css.ElementMatcher)new global::RallaLix.Engine.Css.NamedElementMatcher(this, null, name);
    }

    public override int GetSpecificity()
    {
      // A single type selector counts 1 and PseudoClassSelector counts 256, so pseudo-classes
      // outweigh names when SiblingSelector adds specificities.
      return 1;
    }

    public override void Serialize(PrintWriter out_)
    {
      if (prefix != null)
      {
        out_.Print(prefix);
        out_.Print(global::baa.bgq.aaF());
      }

      out_.Print(name);
    }

    public override bool Equals(object obj)
    {
      // The runtime types must match exactly, so an instance of a subclass is never equal to a
      // base instance.
      if (obj == null || global::RallaLix.Java.Lang.JObject.GetType(this) != global::RallaLix.Java.Lang.JObject.GetType(obj))
      {
        return false;
      }

      global::RallaLix.Engine.Css.NamedElementSelector selector = (global::RallaLix.Engine.Css.NamedElementSelector)obj;
      if (prefix != null)
      {
        if (selector.prefix == null || !global::RallaLix.Java.Lang.JString.Equals(selector.prefix, (object)prefix))
        {
          return false;
        }
      }
      else
      {
        if (selector.prefix != null)
        {
          return false;
        }
      }

      return global::RallaLix.Java.Lang.JString.Equals(selector.name, (object)name);
    }

    public override int GetHashCode()
    {
      int hashCode = global::RallaLix.Java.Lang.JObject.HashCodeOf((object)name);
      if (prefix != null)
      {
        // Example: a name hash of 10 and a prefix hash of 3 give 10 + 15 = 25; without a prefix
        // the result is just 10.
        hashCode += 5 * global::RallaLix.Java.Lang.JObject.HashCodeOf((object)prefix);
      }

      return hashCode;
    }

    /// <summary>
    /// Always reports no namespace, because the ns constructor argument is dropped.
    /// </summary>
    public virtual bool HasElementNamespace()
    {
      return false;
    }

    public virtual string GetElementNamespace()
    {
      return null;
    }

    public virtual string GetElementName()
    {
      return name;
    }
  }
}
