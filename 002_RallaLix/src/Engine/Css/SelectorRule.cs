/*
 * A rule made of a selector list and inherited properties. Serialize prints the selectors, then
 * the properties inside a block.
 */
namespace RallaLix.Engine.Css
{
  using RallaLix.Java.Io;
  public class SelectorRule : global::RallaLix.Engine.Css.BaseRule
  {
    public global::RallaLix.Engine.Css.Selector[] selectors;
    public SelectorRule(global::RallaLix.Engine.Css.Selector[] selectors) : base()
    {
      this.selectors = selectors;
    }

    public override void Serialize(PrintWriter out_)
    {
      string sep = global::baa.bgq.M();
      for (int i = 0; selectors != null && i < selectors.Length; i++)
      {
        out_.Print(sep);
        selectors[i].Serialize(out_);
        // The first selector is preceded by the initial separator value and every later one by
        // this second value, which joins the list.
        sep = global::baa.bgq.Ba();
      }

      out_.Println(global::baa.bgq.aUN());
      base.SerializeProperties(out_, true);
      out_.Println(global::baa.bgq.dw());
    }
  }
}
