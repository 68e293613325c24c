/*
 * Holds a prefix and namespace pair and prints them as one line: a leading keyword, the prefix and
 * a separator when a prefix is set, then the namespace between fixed delimiters.
 */
namespace RallaLix.Engine.Css
{
  using RallaLix.Java.Io;
  public class NamespaceRule
  {
    public string prefix;
    public string ns;
    public NamespaceRule(string prefix, string ns) : base()
    {
      this.prefix = prefix;
      this.ns = ns;
    }

    public virtual void Serialize(PrintWriter out_)
    {
      out_.Print(global::baa.bgq.BEA());
      if (prefix != null)
      {
        out_.Print(prefix);
        out_.Print(global::baa.bgq.ba());
      }

      out_.Print(global::baa.bgq.Ci());
      out_.Print(ns);
      out_.Println(global::baa.bgq.BEa());
    }
  }
}
