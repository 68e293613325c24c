/*
 * Abstract base for selectors. Each one supplies a matcher, a textual form and a specificity, and
 * ToString reuses Serialize.
 */
namespace RallaLix.Engine.Css
{
  using System.Runtime.CompilerServices;
  using RallaLix.Java.Io;
  using RallaLix.Java.Lang;
  public abstract class Selector
  {
    /* test for matching */
    public abstract global::RallaLix.Engine.Css.ElementMatcher GetElementMatcher();

    /* for serializing */
    public abstract void Serialize(PrintWriter out_);

    /* rule specificity for sorting */
    public abstract int GetSpecificity();

    public static int AddSpecificity(int s1, int s2)
    {
      // Plain addition. Example: a name (1) followed by a pseudo-class (256) totals 257.
      return (s1 + s2);
    }

    public override string ToString()
    {
      global::RallaLix.Java.Io.StringWriter writer = new global::RallaLix.Java.Io.StringWriter();
      global::RallaLix.Java.Io.PrintWriter printer = new global::RallaLix.Java.Io.PrintWriter(writer);
      // ToString goes through Serialize, so it gives the same text as rule output.
      this.Serialize(printer);
      return writer.ToString();
    }

    protected Selector() : base()
    {
    }
  }
}
