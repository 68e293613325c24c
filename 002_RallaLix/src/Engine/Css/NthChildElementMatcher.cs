/*
 * Tests a child's an+b position. For each nesting level it keeps a list of the names of the
 * siblings pushed so far. The list is saved on a SparseStack when an element opens and restored as
 * currentLevel when that element closes, so the next sibling appends to the same list. The list
 * size after appending is the 1-based position, which is then tested against the step and offset.
 */
namespace RallaLix.Engine.Css
{
  using System.Runtime.CompilerServices;
  using global::RallaLix.Engine.Css.Util;
  using global::RallaLix.Engine.Util;
  using global::RallaLix.Java.Lang;
  using global::RallaLix.Java.Util;
  public class NthChildElementMatcher : global::RallaLix.Engine.Css.ElementMatcher
  {
    private global::RallaLix.Engine.Css.SparseStack elementStack;
    private int nthStep;
    private int nthOffset;
    public global::RallaLix.Java.Util.Vector<object> currentLevel;
    public NthChildElementMatcher(global::RallaLix.Engine.Css.PseudoClassSelector selector, int?[] params_) : base(selector)
    {
      this.elementStack = new global::RallaLix.Engine.Css.SparseStack();
      // Without two params the defaults are step -1 and offset 0. That never matches: the index is
      // at least 1, and a negative step needs an index of 0 or less.
      nthStep = -1;
      if (params_ != null && params_.Length == 2)
      {
        this.nthStep = global::RallaLix.Java.Lang.JNumber.IntValue((object)params_[0]);
        this.nthOffset = global::RallaLix.Java.Lang.JNumber.IntValue((object)params_[1]);
      }
    }

    public override void PopElement()
    {
      // Restores the sibling list of the level the closing element belonged to, so the next
      // sibling continues counting from it.
      currentLevel = (global::RallaLix.Java.Util.Vector<object>)elementStack.Pop();
    }

    public override global::RallaLix.Engine.Css.MatchResult PushElement(string ns, string name, global::RallaLix.Engine.Css.Util.SMap attrs, int extras)
    {
      var match = false;
      if (currentLevel == null)
      {
        currentLevel = new global::RallaLix.Java.Util.Vector<object>();
      }

      if ((extras & 2) != 0)
      {
        // An element flagged with bit 2 saves the level without adding its name, so it does not
        // shift later sibling positions.
        elementStack.Push(currentLevel);
        currentLevel = null;
        return null;
      }

      ((global::RallaLix.Java.Util.Vector<object>)currentLevel).Add(name);
      var index = ((global::RallaLix.Java.Util.Vector<object>)currentLevel).Size();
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
        // Example 2n+1 (step 2, offset 1): the third child gives index 2, and 2 % 2 is 0, so it
        // matches; the second child gives 1 and fails. With step -1 and offset 3, child 2 gives -1
        // and matches, while child 4 gives 1 and is excluded.
        if ((index >= 0 && nthStep > 0) || (index <= 0 && nthStep < 0))
        {
          if ((index % nthStep) == 0)
          {
            match = true;
          }
        }
      }

      // Nulling currentLevel makes this element's first child start a fresh list.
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
      return global::baa.bgq.Bob() + nthStep.ToString() + global::baa.bgq.TN() + (nthOffset > 0 ? global::baa.bgq.eY() : global::baa.bgq.M()) + nthOffset.ToString() + global::baa.bgq.eq();
    }
  }
}
