namespace RallaLix.Engine.Svg.Parser;

/// <summary>A rectangle given by its four edges.</summary>
public class Rectangle
{
    public float left;

    public float top;

    public float right;

    public float bottom;

    public Rectangle()
    {
    }

    /// <summary>
    /// Takes edges, not a width and height; nothing checks that left ≤ right or top ≤ bottom.
    /// </summary>
    public Rectangle(float left, float top, float right, float bottom)
    {
        Set(left, top, right, bottom);
    }

    public virtual void Set(float left, float top, float right, float bottom)
    {
        this.left = left;
        this.top = top;
        this.right = right;
        this.bottom = bottom;
    }
}
