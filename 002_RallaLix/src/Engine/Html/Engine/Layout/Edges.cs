/*
 * Stores four float insets for the sides of a box, top, right, bottom and left, as used for
 * margin, border or padding. Helpers sum opposite sides, read or write one side chosen by a name
 * string, copy the object, and format it as text. Shared zero instances are exposed as statics.
 * Because every field is public and mutable, callers must copy one of those instances before
 * changing it.
 */
using System;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Html.Engine.Layout;

public class Edges
{
    /// <summary>
    /// A shared sentinel Edges with all values 0. DO NOT MUTATE — callers must treat as read-only.
    /// Use this instead of allocating new Edges() when an element has no margin/border/padding.
    /// </summary>
    public static readonly Edges ZERO_MARGIN = new Edges();
    /// <summary>
    /// Each sentinel is its own instance, so a write to one does not change the others.
    /// </summary>
    public static readonly Edges ZERO_BORDER = new Edges();
    public static readonly Edges ZERO_PADDING = new Edges();

    public float top;
    public float right;
    public float bottom;
    public float left;

    public Edges() { }

    /// <summary>True if all four sides are zero.</summary>
    public virtual bool IsZero()
    {
        return top == 0f && right == 0f && bottom == 0f && left == 0f;
    }

    public Edges(float t, float r, float b, float l)
    {
        this.top = t;
        this.right = r;
        this.bottom = b;
        this.left = l;
    }

    public virtual float Horizontal()
    {
        // For example, a left of 4 and a right of 6 give 10.
        return left + right;
    }

    public virtual float Vertical()
    {
        return top + bottom;
    }

    public virtual void Set(float t, float r, float b, float l)
    {
        this.top = t;
        this.right = r;
        this.bottom = b;
        this.left = l;
    }

    public virtual float Get(string side)
    {
        if (JString.Equals(side, "top")) return top;
        if (JString.Equals(side, "right")) return right;
        if (JString.Equals(side, "bottom")) return bottom;
        // Any name other than "top", "right" or "bottom" selects left.
        return left;
    }

    public virtual void Set(string side, float value)
    {
        // As in Get, an unrecognized name writes left.
        if (JString.Equals(side, "top")) this.top = value;
        else if (JString.Equals(side, "right")) this.right = value;
        else if (JString.Equals(side, "bottom")) this.bottom = value;
        else this.left = value;
    }

    public virtual void SetAll(float v)
    {
        // The chained assignment runs from right to left, so all four sides end up equal to v.
        this.top = right = bottom = left = v;
    }

    public virtual Edges Copy()
    {
        // Returns a separate instance, which is how to get a writable Edges from a shared zero
        // sentinel.
        return new Edges(this.top, this.right, this.bottom, this.left);
    }

    public override string ToString()
    {
        return "(" + JString.ValueOf(top) + "," + JString.ValueOf(right) + "," + JString.ValueOf(bottom) + "," + JString.ValueOf(left) + ")";
    }
}
