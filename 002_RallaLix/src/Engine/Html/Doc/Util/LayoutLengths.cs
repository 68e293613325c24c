/*
 * Holds a minimum and a maximum length as ints, set at construction or through setters.
 */
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Html.Doc.Util;

public class LayoutLengths
{
    private int _min;
    private int _max;

    public LayoutLengths(int min, int max)
    {
        _min = min;
        _max = max;
    }

    public LayoutLengths(float min, float max)
    {
        // Adds 0.5 before the int conversion so that, for example, 2.5 becomes 3.
        _min = JavaCast.ToInt(min + 0.5f);
        _max = JavaCast.ToInt(max + 0.5f);
    }

    public virtual void SetMin(int min)
    {
        _min = min;
    }

    public virtual void SetMax(int max)
    {
        _max = max;
    }

    public virtual int Min()
    {
        return _min;
    }

    public virtual int Max()
    {
        return _max;
    }
}
