namespace RallaLix.Engine.Html.Doc.Util;

/// <summary>
/// A width and a height, the size part of a LayoutRect.
/// </summary>
public class LayoutSize
{
    private float _width;
    private float _height;

    public LayoutSize() : this(0f, 0f)
    {
    }

    public LayoutSize(float width, float height)
    {
        _width = width;
        _height = height;
    }

    public virtual float Width()
    {
        return _width;
    }

    public virtual float Height()
    {
        return _height;
    }

    public virtual void SetWidth(float width)
    {
        _width = width;
    }

    public virtual void SetHeight(float height)
    {
        _height = height;
    }
}
