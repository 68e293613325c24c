/*
 * Holds plain float widths for the four sides of a box, in the constructor order left, top, right,
 * bottom. ToString prints them in that same order.
 */
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Html.Doc.Util;

public class BoxWidths
{
    public float left;
    public float right;
    public float top;
    public float bottom;

    public BoxWidths(float left, float top, float right, float bottom)
    {
        this.left = left;
        this.top = top;
        this.right = right;
        this.bottom = bottom;
    }

    /// <summary>
    /// Only strictly positive sides count, so a box whose sides are all zero or negative is empty.
    /// </summary>
    public virtual bool NotEmpty()
    {
        return left > 0f || right > 0f || top > 0f || bottom > 0f;
    }

    public override string ToString()
    {
        return JString.ValueOf(left) + Constants._1342 + JString.ValueOf(top) + Constants._1342 + JString.ValueOf(right) + Constants._1342 + JString.ValueOf(bottom);
    }
}
