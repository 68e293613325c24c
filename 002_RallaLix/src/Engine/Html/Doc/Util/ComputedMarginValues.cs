/*
 * Holds a start and an end margin as ints; both default to 0 when the empty constructor is used.
 */
namespace RallaLix.Engine.Html.Doc.Util;

public class ComputedMarginValues
{
    public int start;
    public int end;

    public ComputedMarginValues()
    {
    }

    public ComputedMarginValues(int marginStart, int marginEnd)
    {
        start = marginStart;
        end = marginEnd;
    }
}
