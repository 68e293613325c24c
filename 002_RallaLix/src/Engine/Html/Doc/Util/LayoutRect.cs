/*
 * A mutable float rectangle stored as its top-left corner plus width and height, with MaxX and
 * MaxY giving the right and bottom edges. Its methods move the rectangle, resize it, move one edge
 * while the opposite edge stays fixed (clamping the size at zero), inflate it evenly on both
 * sides, or test whether a point lies inside. Points and sizes passed in are read for their values
 * and are not kept.
 */
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Html.Doc.Util;

public class LayoutRect
{
    private float _x;
    private float _y;
    private float _width;
    private float _height;

    public LayoutRect() : this(0f, 0f, 0f, 0f)
    {
    }

    public LayoutRect(float x, float y, float width, float height)
    {
        _x = x;
        _y = y;
        _width = width;
        _height = height;
    }

    public LayoutRect(LayoutPoint location, LayoutSize size)
    {
        _x = location.X();
        _y = location.Y();
        _width = size.Width();
        _height = size.Height();
    }

    public override string ToString()
    {
        return JString.ValueOf(_x) + Constants._1342 + JString.ValueOf(_y) + Constants._1342 + JString.ValueOf(_width) + Constants._1342 + JString.ValueOf(_height);
    }

    /// <summary>
    /// Returns a new point, so changing it does not move the rectangle; use SetLocation for that.
    /// </summary>
    public virtual LayoutPoint Location()
    {
        return new LayoutPoint(_x, _y);
    }

    public virtual void SetLocation(LayoutPoint location)
    {
        _x = location.X();
        _y = location.Y();
    }

    public virtual void SetSize(LayoutSize size)
    {
        _width = size.Width();
        _height = size.Height();
    }

    public virtual float X()
    {
        return _x;
    }

    public virtual float Y()
    {
        return _y;
    }

    public virtual float MaxX()
    {
        return _x + _width;
    }

    public virtual float MaxY()
    {
        return _y + _height;
    }

    public virtual float Width()
    {
        return _width;
    }

    public virtual float Height()
    {
        return _height;
    }

    public virtual void SetX(float x)
    {
        _x = x;
    }

    public virtual void SetY(float y)
    {
        _y = y;
    }

    public virtual void SetWidth(float width)
    {
        _width = width;
    }

    public virtual void SetHeight(float height)
    {
        _height = height;
    }

    /// <summary>
    /// Empty only when both sizes are exactly zero. A rectangle 0 wide and 5 tall is not empty.
    /// </summary>
    public virtual bool IsEmpty()
    {
        return _width == 0f && _height == 0f;
    }

    public virtual LayoutPoint Center()
    {
        return new LayoutPoint(X() + Width() / 2f, Y() + Height() / 2f);
    }

    /// <summary>
    /// Uses the size's width and height as x and y offsets.
    /// </summary>
    public virtual void Move(LayoutSize size)
    {
        _x += size.Width();
        _y += size.Height();
    }

    public virtual void Move(float dx, float dy)
    {
        _x += dx;
        _y += dy;
    }

    public virtual void Expand(LayoutSize size)
    {
        SetWidth(Width() + size.Width());
        SetHeight(Height() + size.Height());
    }

    public virtual void Expand(float dw, float dh)
    {
        SetWidth(Width() + dw);
        SetHeight(Height() + dh);
    }

    /// <summary>
    /// Contract does not clamp, unlike the edge-shift methods, so contracting a width of 5 by 8
    /// leaves a width of -3.
    /// </summary>
    public virtual void Contract(LayoutSize size)
    {
        SetWidth(Width() - size.Width());
        SetHeight(Height() - size.Height());
    }

    public virtual void Contract(float dw, float dh)
    {
        SetWidth(Width() - dw);
        SetHeight(Height() - dh);
    }

    /// <summary>
    /// Moves the left edge while keeping the right edge fixed. For x=10 and width=20,
    /// ShiftXEdgeTo(15) gives x=15 and width=15. ShiftXEdgeTo(40) gives x=40 and a width clamped to
    /// 0.
    /// </summary>
    public virtual void ShiftXEdgeTo(float edge)
    {
        var delta = edge - X();
        SetX(edge);
        SetWidth(JMath.Max(0f, Width() - delta));
    }

    /// <summary>
    /// Moves only the right edge. For x=10 and width=20, an edge of 25 gives width 15, and any edge
    /// left of x gives width 0.
    /// </summary>
    public virtual void ShiftMaxXEdgeTo(float edge)
    {
        var delta = edge - MaxX();
        SetWidth(JMath.Max(0f, Width() + delta));
    }

    public virtual void ShiftX(float delta)
    {
        SetX(X() + delta);
    }

    public virtual void ShiftY(float delta)
    {
        SetY(Y() + delta);
    }

    public virtual void ShiftYEdgeTo(float edge)
    {
        var delta = edge - Y();
        SetY(edge);
        SetHeight(JMath.Max(0f, Height() - delta));
    }

    public virtual void ShiftMaxYEdgeTo(float edge)
    {
        var delta = edge - MaxY();
        SetHeight(JMath.Max(0f, Height() + delta));
    }

    /// <summary>
    /// The test is half-open: the left and top edges are inside, the right and bottom edges are
    /// not. For a rectangle at 0,0 sized 10 by 10, (0,0) is inside and (10,5) is outside.
    /// </summary>
    public virtual bool Contains(float px, float py)
    {
        return px >= X() && px < MaxX() && py >= Y() && py < MaxY();
    }

    public virtual bool Contains(LayoutPoint point)
    {
        return Contains(point.X(), point.Y());
    }

    /// <summary>
    /// Grows the rectangle by dx on each side. For x=10 and width=20, InflateX(5) gives x=5 and
    /// width=30; a negative dx shrinks it without clamping.
    /// </summary>
    public virtual void InflateX(float dx)
    {
        _x -= dx;
        _width += 2f * dx;
    }

    public virtual void InflateY(float dy)
    {
        _y -= dy;
        _height += 2f * dy;
    }

    public virtual void Inflate(float d)
    {
        InflateX(d);
        InflateY(d);
    }

    public LayoutRect(LayoutRect layoutRect)
    {
    }

    public virtual void CopyFrom(LayoutRect rect)
    {
    }
}
