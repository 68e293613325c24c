/*
 * A pair of floats, val1 and val2, that ToString prints separated by Constants._1342.
 */
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Html.Doc.Util;

public class LayoutTuple
{
    public float val1;
    public float val2;

    public LayoutTuple(float val1, float val2)
    {
        this.val1 = val1;
        this.val2 = val2;
    }

    public override string ToString()
    {
        return JString.ValueOf(val1) + Constants._1342 + JString.ValueOf(val2);
    }
}
