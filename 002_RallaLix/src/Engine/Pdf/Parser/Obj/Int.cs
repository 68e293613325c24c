/*
 * Mutable integer PDF object, type code 7, whose equality, hash and ordering follow its value.
 */
namespace RallaLix.Engine.Pdf.Parser.Obj;

public sealed class Int : Number, RallaLix.Java.Lang.Comparable<object>
{
    /// <summary>
    /// NewStreamObject.Write overwrites this in place when it updates an existing Length entry.
    /// </summary>
    public int value;

    public Int(int value)
    {
        this.value = value;
    }

    public override string ToString()
    {
        return value.ToString() ?? PdfTokens.EMPTYSTR;
    }

    /// <summary>
    /// Orders by value; any argument that is not an Int gives -1.
    /// </summary>
    public int CompareTo(object obj)
    {
        if (obj is Int)
        {
            int num = value;
            int num2 = ((Int)obj).value;
            if (num < num2)
            {
                return -1;
            }
            if (num != num2)
            {
                return 1;
            }
            return 0;
        }
        return -1;
    }

    public override bool Equals(object? obj)
    {
        return obj is Int && value == ((Int)obj).value;
    }

    public override int GetHashCode()
    {
        return value;
    }

    public void Increment()
    {
        value = value + 1;
    }

    public override int GetType()
    {
        return 7;
    }

    /// <summary>
    /// Widened to float for callers working through Number.
    /// </summary>
    public override float GetValue()
    {
        return (float)value;
    }
}
