/*
 * A mutable float point that can be set, shifted by offsets and copied. ToString prints x then y,
 * separated by Constants._1342.
 */
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Html.Doc.Util;

public class LayoutPoint
{
    private float _x;
    private float _y;

    public LayoutPoint(float x, float y)
    {
        _x = x;
        _y = y;
    }

    public override string ToString()
    {
        return JString.ValueOf(_x) + Constants._1342 + JString.ValueOf(_y);
    }

    public virtual void SetX(float x)
    {
        _x = x;
    }

    public virtual void SetY(float y)
    {
        _y = y;
    }

    public virtual float X()
    {
        return _x;
    }

    public virtual float Y()
    {
        return _y;
    }

    /// <summary>
    /// Move sets absolute coordinates, unlike LayoutRect.Move, which adds a delta.
    /// </summary>
    public virtual void Move(float x, float y)
    {
        _x = x;
        _y = y;
    }

    public virtual void Shift(LayoutPoint offset)
    {
        _x += offset.X();
        _y += offset.Y();
    }

    /// <summary>
    /// Undoes Shift with the same offset: shifting by (3, 4) and then unshifting by (3, 4) restores
    /// the point.
    /// </summary>
    public virtual void Unshift(LayoutPoint offset)
    {
        _x -= offset.X();
        _y -= offset.Y();
    }

    public virtual void ShiftX(float offset)
    {
        _x += offset;
    }

    public virtual void ShiftY(float offset)
    {
        _y += offset;
    }

    public virtual LayoutPoint TransposedPoint()
    {
        return null;
    }

    /// <summary>
    /// Returns a separate point, so later changes to either point do not affect the other.
    /// </summary>
    public virtual LayoutPoint Copy()
    {
        return new LayoutPoint(_x, _y);
    }
}
