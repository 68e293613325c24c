using RallaLix.Awt;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Svg.Parser;

/// <summary>
/// A linearGradient or radialGradient definition. The p* flags tell that the matching coordinate
/// was given as a percentage.
/// </summary>
public class Gradient
{
    public string id;

    /// <summary>The id of the gradient this one refers to (xlink:href), without '#'.</summary>
    public string xlink;

    public bool isLinear;

    public float? x1;

    public float? y1;

    public float? x2;

    public float? y2;

    public bool pX1;

    public bool pY1;

    public bool pX2;

    public bool pY2;

    public float? x;

    public float? y;

    public float? fx;

    public float? fy;

    public float? radius;

    public bool pX;

    public bool pY;

    public bool pFX;

    public bool pFY;

    public bool pR;

    public AffineTransform matrix;

    /// <summary>Stop offsets, in the order of the stops.</summary>
    public ArrayList<float?> positions = new ArrayList<float?>();

    /// <summary>Stop colors, in the order of the stops.</summary>
    public ArrayList<Color> colors = new ArrayList<Color>();

    /// <summary>
    /// Combines g, a gradient that refers to this one, with this: the geometry is g's, the stops
    /// are this one's when g has none, and the transform is g's when it has one.
    /// </summary>
    public virtual Gradient CreateChild(Gradient g)
    {
        Gradient child = new Gradient();
        child.id = g.id;
        child.xlink = id;
        child.isLinear = g.isLinear;
        child.x1 = g.x1;
        child.y1 = g.y1;
        child.x2 = g.x2;
        child.y2 = g.y2;
        child.pX1 = g.pX1;
        child.pY1 = g.pY1;
        child.pX2 = g.pX2;
        child.pY2 = g.pY2;
        child.x = g.x;
        child.y = g.y;
        child.fx = g.fx;
        child.fy = g.fy;
        child.radius = g.radius;
        child.pX = g.pX;
        child.pY = g.pY;
        child.pFX = g.pFX;
        child.pFY = g.pFY;
        child.pR = g.pR;
        bool ownStops = g.colors.Size() > 0;
        child.positions = ownStops ? g.positions : positions;
        child.colors = ownStops ? g.colors : colors;
        child.matrix = g.matrix != null ? g.matrix : matrix;
        return child;
    }
}
