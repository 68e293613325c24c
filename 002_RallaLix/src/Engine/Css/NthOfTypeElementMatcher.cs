/*
 * Applies the same an+b test as the child matcher, but the position is the number of siblings so
 * far that have the same local name, this element included. Sibling name lists are saved on a
 * SparseStack when an element opens and restored when it closes.
 */
namespace RallaLix.Engine.Css
{
  using System;
  using System.Collections;
  using System.Runtime.CompilerServices;
  using global::RallaLix.Engine.Css.Util;
  using global::RallaLix.Engine.Util;
  using global::RallaLix.Java.Lang;
  using global::RallaLix.Java.Util;
  public class NthOfTypeElementMatcher : global::RallaLix.Engine.Css.ElementMatcher
  {
    private global::RallaLix.Engine.Css.SparseStack elementStack;
    private int nthStep;
    private int nthOffset;
    /// <summary>
    /// Names of the siblings at the open level, in push order; null right after an element opens.
    /// </summary>
    private global::RallaLix.Java.Util.Vector<object> currentLevel;
    public NthOfTypeElementMatcher(global::RallaLix.Engine.Css.PseudoClassSelector selector, int?[] params_) : base(selector)
    {
      this.elementStack = new global::RallaLix.Engine.Css.SparseStack();
      // The default step -1 with offset 0 matches nothing, because the count is always at least 1.
      nthStep = -1;
      if (params_ != null && params_.Length == 2)
      {
        this.nthStep = global::RallaLix.Java.Lang.JNumber.IntValue((object)params_[0]);
        this.nthOffset = global::RallaLix.Java.Lang.JNumber.IntValue((object)params_[1]);
      }
    }

    public override void PopElement()
    {
      currentLevel = (global::RallaLix.Java.Util.Vector<object>)elementStack.Pop();
    }

    public override global::RallaLix.Engine.Css.MatchResult PushElement(string ns, string name, global::RallaLix.Engine.Css.Util.SMap attrs, int extras)
    {
      var match = false;
      if (name == null)
      {
        // A nameless element returns before the list or the stack is touched.
        return null;
      }

      if (currentLevel == null)
      {
        currentLevel = new global::RallaLix.Java.Util.Vector<object>();
      }

      if ((extras & 2) != 0)
      {
        elementStack.Push(currentLevel);
        currentLevel = null;
        return null;
      }

      ((global::RallaLix.Java.Util.Vector<object>)currentLevel).Add(name);
      var index = 0;
      // Linear scan over earlier siblings. Example: for siblings p, div, p, the second p counts 2;
      // with step 0 and offset 2 the index becomes 0 and it matches.
      for (int i = 0; i < ((global::RallaLix.Java.Util.Vector<object>)currentLevel).Size(); i++)
      {
        if (global::RallaLix.Java.Lang.JString.Equals(name, ((global::RallaLix.Java.Util.ArrayList<object>)currentLevel).Get(i)))
        {
          index++;
        }
      }

      index -= this.nthOffset;
      if (nthStep == 0)
      {
        if (index == 0)
        {
          match = true;
        }
      }
      else
      {
        // The index sign must agree with the step sign: positive steps test only indexes of 0 or
        // more, negative steps only indexes of 0 or less.
        if ((index >= 0 && nthStep > 0) || (index <= 0 && nthStep < 0))
        {
          if ((index % nthStep) == 0)
          {
            match = true;
          }
        }
      }

      elementStack.Push(currentLevel);
      currentLevel = null;
      if (!match)
      {
        return null;
      }

      return global::RallaLix.Engine.Css.MatchResult.ALWAYS;
    }

    public override string ToString()
    {
      // Built from fixed pieces around the step and offset; the sign piece depends on whether the
      // offset is positive.
      return global::baa.bgq.BoC() + nthStep.ToString() + global::baa.bgq.TN() + (nthOffset > 0 ? global::baa.bgq.eY() : global::baa.bgq.M()) + nthOffset.ToString() + global::baa.bgq.eq();
    }
  }
}
