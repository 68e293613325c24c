using RallaLix.Java.Io;

namespace RallaLix.Engine.Css;

/// <summary>
/// Several values in a row, separated by a space or by a comma.
/// </summary>
public class CSSValueList : CSSValue
{
    /// <summary>
    /// Either ' ' or ','.
    /// </summary>
    public char separator;

    public CSSValue[] values;

    public CSSValueList(char separator, CSSValue[] values)
    {
        this.separator = separator;
        this.values = values;
    }

    public virtual char GetSeparator()
    {
        return separator;
    }

    public virtual int Length()
    {
        return values.Length;
    }

    public virtual CSSValue Item(int index)
    {
        // The index is not checked here, so one out of range fails on the array.
        return values[index];
    }

    /// <summary>
    /// A comma is followed by a space, and a space is not doubled: a, b and c with ',' give "a, b,
    /// c".
    /// </summary>
    public override void Serialize(PrintWriter out_)
    {
        for (int i = 0; i < values.Length; i++)
        {
            if (i > 0)
            {
                out_.Print(separator);
                if (separator != ' ')
                {
                    out_.Print(' ');
                }
            }
            values[i].Serialize(out_);
        }
    }
}
