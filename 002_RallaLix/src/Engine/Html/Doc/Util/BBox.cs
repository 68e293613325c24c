/*
 * A mutable box with a double-precision origin (x, y), a width and a height, all public fields.
 */
namespace RallaLix.Engine.Html.Doc.Util;

public class BBox
{
    public double x;
    public double y;
    public double width;
    public double height;

    public BBox(double x, double y, double width, double height)
    {
        this.x = x;
        this.y = y;
        this.width = width;
        this.height = height;
    }
}
