/*
 * Stores four Length values, one per side of a box, and compares them side by side. It also
 * reports whether the box has no positive extent on any side.
 */
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Html.Doc.Util;

public class BoxLengths : Comparable<BoxLengths>
{
    public readonly Length left;
    public readonly Length right;
    public readonly Length top;
    public readonly Length bottom;

    /// <summary>
    /// Shared instance whose four sides are all Length.UNDEFINED. Undefined() returns true for it.
    /// </summary>
    public static readonly BoxLengths UNDEFINED = new BoxLengths(Length.UNDEFINED, Length.UNDEFINED, Length.UNDEFINED, Length.UNDEFINED);

    /// <summary>
    /// The constructor takes its arguments in the order left, top, right, bottom, not the order in
    /// which the fields are declared.
    /// </summary>
    public BoxLengths(Length left, Length top, Length right, Length bottom)
    {
        this.left = left;
        this.top = top;
        this.right = right;
        this.bottom = bottom;
    }

    /// <summary>
    /// Returns 0 only when every side compares equal. Any difference, or a null argument, returns
    /// the fixed value short.MaxValue, so the result tells equal from unequal but gives no order.
    /// Equals relies on this.
    /// </summary>
    public virtual int CompareTo(BoxLengths other)
    {
        if (other == null || left.CompareTo(other.left) != 0 || top.CompareTo(other.top) != 0 || right.CompareTo(other.right) != 0 || bottom.CompareTo(other.bottom) != 0)
        {
            return short.MaxValue;
        }

        return 0;
    }

    public override bool Equals(object other)
    {
        if (!(other is BoxLengths))
        {
            return false;
        }

        return CompareTo((BoxLengths)other) == 0;
    }

    /// <summary>
    /// Combines the four sides with the usual multiply-by-31 scheme, and a null side counts as 0.
    /// The arithmetic is unchecked, so overflow wraps instead of throwing.
    /// </summary>
    public override int GetHashCode()
    {
        var hashCode = (left == null) ? 0 : JObject.HashCodeOf(left);
        hashCode = (unchecked(31 * hashCode)) + ((top == null) ? 0 : JObject.HashCodeOf(top));
        hashCode = (unchecked(31 * hashCode)) + ((right == null) ? 0 : JObject.HashCodeOf(right));
        hashCode = (unchecked(31 * hashCode)) + ((bottom == null) ? 0 : JObject.HashCodeOf(bottom));

        return hashCode;
    }

    public override string ToString()
    {
        return left + Constants._1342 + top + Constants._1342 + right + Constants._1342 + bottom;
    }

    /// <summary>
    /// Returns false as soon as any side is non-null, defined, nonzero and positive. For example, a
    /// box with three zero sides and one side of 2px is not undefined, while an all-zero or
    /// all-negative box is.
    /// </summary>
    public virtual bool Undefined()
    {
        if (left != null && !left.IsUndefined() && !left.IsZero() && left.IsPositive())
        {
            return false;
        }
        if (right != null && !right.IsUndefined() && !right.IsZero() && right.IsPositive())
        {
            return false;
        }
        if (top != null && !top.IsUndefined() && !top.IsZero() && top.IsPositive())
        {
            return false;
        }

        if (bottom != null && !bottom.IsUndefined() && !bottom.IsZero() && bottom.IsPositive())
        {
            return false;
        }

        return true;
    }
}
