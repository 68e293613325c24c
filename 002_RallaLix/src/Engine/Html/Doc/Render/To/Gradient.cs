/*
 * Holds two points and a colour for each, as taken by the gradient FillRect overload of the render
 * context.
 */
using RallaLix.Awt;

namespace RallaLix.Engine.Html.Doc.Render.To;

public class Gradient
{
    public Point point1;
    public Point point2;
    public Color color1;
    public Color color2;

    public Gradient(Point point1, Point point2, Color color1, Color color2)
    {
        this.point1 = point1;
        this.point2 = point2;
        this.color1 = color1;
        this.color2 = color2;
    }
}
