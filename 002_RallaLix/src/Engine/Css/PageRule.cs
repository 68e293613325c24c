/*
 * A page rule with an optional pseudo-page name. Serialize writes a header, the pseudo part when
 * present, then the inherited properties inside a block.
 */
namespace RallaLix.Engine.Css
{
  using RallaLix.Java.Io;
  public class PageRule : global::RallaLix.Engine.Css.BaseRule
  {
    public string pseudo;
    public PageRule(string pseudo)
    {
      this.pseudo = pseudo;
    }

    public override void Serialize(PrintWriter out_)
    {
      out_.Println(global::baa.bgq.Boc());
      if (pseudo != null)
      {
        out_.Print(global::baa.bgq.BoD());
        out_.Print(pseudo);
      }

      out_.Println(global::baa.bgq.aUN());
      base.SerializeProperties(out_, true);
      out_.Println(global::baa.bgq.dw());
    }
  }
}
