namespace RallaLix.Engine.Css
{
  using System.Runtime.CompilerServices;
  using global::RallaLix.Engine.Css.Util;
  using RallaLix.Java.Lang;
  using RallaLix.Java.Util;
  /// <summary>
  /// Negation over a list of selectors. One submatcher is built per argument, and every push and
  /// pop goes to all of them. The result is ALWAYS only when none of them matched.
  /// </summary>
  public sealed class NotMatcher : global::RallaLix.Engine.Css.ElementMatcher
  {
    private global::RallaLix.Engine.Css.Selector[] params_;
    private global::RallaLix.Engine.Css.ElementMatcher[] submatchers;
    public NotMatcher(global::RallaLix.Engine.Css.Selector selector, global::RallaLix.Engine.Css.Selector[] params_) : base(selector)
    {
      if (params_ != null)
      {
        this.submatchers = new global::RallaLix.Engine.Css.ElementMatcher[params_.Length];
        for (int i = 0; i < params_.Length; i++)
        {
          this.submatchers[i] = params_[i].GetElementMatcher();
        }
      }
      else
      {
        // A null argument list becomes an empty submatcher array, and with no submatchers every
        // element gets ALWAYS.
        this.submatchers = new global::RallaLix.Engine.Css.ElementMatcher[0];
      }

      this.params_ = params_;
    }

    public override void PopElement()
    {
      // Every submatcher is popped, keeping each one aligned with the pushes it received.
      for (int i = 0; i < submatchers.Length; i++)
      {
        submatchers[i].PopElement();
      }
    }

    public override global::RallaLix.Engine.Css.MatchResult PushElement(string ns, string name, global::RallaLix.Engine.Css.Util.SMap attrs, int extras)
    {
      bool all = true;
      // any matching one by one make the whole result null
      for (int i = 0; i < submatchers.Length; i++)
      {
        // Every submatcher is pushed even after one has matched, because each one later receives
        // every pop. Once a match is seen, the remaining submatchers get extras with bit 1 set.
        // Example: with two arguments where the first matches, the second receives extras | 1.
        if (submatchers[i].PushElement(ns, name, attrs, all ? extras : (extras | 1)) != null)
        {
          all = false;
        }
      }

      if (!all)
      {
        return null;
      }

      return global::RallaLix.Engine.Css.MatchResult.ALWAYS;
    }

    public override string ToString()
    {
      global::RallaLix.Java.Lang.StringBuilder builder = new global::RallaLix.Java.Lang.StringBuilder(global::baa.bgq.BoB());
      // Guarded on null because the constructor stores a null params_ as it is.
      for (int i = 0; params_ != null && i < params_.Length; i++)
      {
        builder.Append(params_[i].ToString());
        if (i < (params_.Length - 1))
        {
          builder.Append(global::baa.bgq.Cn());
        }
      }

      builder.Append(global::baa.bgq.eq());
      return builder.ToString();
    }
  }
}
