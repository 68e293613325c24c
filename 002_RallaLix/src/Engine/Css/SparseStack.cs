/*
 * A stack where null pushes are not stored as entries but counted in the top entry's depth. A
 * permanent bottom entry holds null. Pop undoes one push: it decrements the depth while it is
 * nonzero, and otherwise removes the top entry and returns its content.
 */
namespace RallaLix.Engine.Css
{
  using RallaLix.Java.Util;
  public class SparseStack
  {
    private global::RallaLix.Java.Util.Stack<object> theStack;
    public SparseStack()
    {
      this.theStack = new global::RallaLix.Java.Util.Stack<object>();
      // This bottom entry keeps Peek and Pop working on an otherwise empty stack.
      global::RallaLix.Engine.Css.SparseStack.Entry entry = new global::RallaLix.Engine.Css.SparseStack.Entry(null);
      this.theStack.Push(entry);
    }

    public class Entry
    {
      public object content;

      /// <summary>
      /// Number of null pushes made since this entry's content was pushed.
      /// </summary>
      public int depth;

      public Entry(object obj)
      {
        content = obj;
      }

      public override string ToString()
      {
        if (content != null)
        {
          return content.ToString();
        }

        return global::baa.bgq.cn();
      }
    }

    public virtual void Push(object obj)
    {
      if (obj == null)
      {
        ((global::RallaLix.Engine.Css.SparseStack.Entry)this.theStack.Peek()).depth++;
        // Example: Push(x), Push(null), Push(null) leaves x with depth 2; the next three pops
        // return null, null, then x.
        return;
      }

      this.theStack.Push((object)new global::RallaLix.Engine.Css.SparseStack.Entry(obj));
    }

    public virtual object Pop()
    {
      global::RallaLix.Engine.Css.SparseStack.Entry entry = (global::RallaLix.Engine.Css.SparseStack.Entry)this.theStack.Peek();
      if (entry.depth == 0)
      {
        // The bottom entry is never removed, so extra pops keep returning its null content.
        if (this.theStack.Size() > 1)
        {
          this.theStack.Pop();
        }

        return entry.content;
      }

      entry.depth--;
      return null;
    }

    public virtual object Peek()
    {
      global::RallaLix.Engine.Css.SparseStack.Entry entry = (global::RallaLix.Engine.Css.SparseStack.Entry)this.theStack.Peek();
      if (entry.depth == 0)
      {
        return entry.content;
      }

      return null;
    }

    public virtual bool IsEmpty()
    {
      // Empty means only the bottom entry remains and no null pushes are counted on it.
      if (this.theStack.Size() == 1 && ((global::RallaLix.Engine.Css.SparseStack.Entry)this.theStack.Peek()).depth == 0)
      {
        return true;
      }

      return false;
    }

    public virtual void Clean()
    {
      // Every slot, the bottom entry included, is set to null; the stack keeps its size.
      for (int i = 0; i < this.theStack.Size(); i++)
      {
        ((global::RallaLix.Java.Util.ArrayList<object>)this.theStack).Set(i, null);
      }
    }

    public override string ToString()
    {
      return this.theStack.ToString();
    }
  }
}
