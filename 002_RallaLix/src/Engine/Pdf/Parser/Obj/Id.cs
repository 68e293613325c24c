/*
 * Identifies an indirect object by the number and generation it was read with, plus the new pair
 * assigned for output and an inUse flag set by the marking passes. Equality, hashing and
 * comparison use only num and gen, so renumbering does not change how an Id matches.
 */
namespace RallaLix.Engine.Pdf.Parser.Obj;

public sealed class Id : PdfObject, RallaLix.Java.Lang.Comparable<object>
{
    public int num;

    public readonly int gen;

    public int newNum;

    public int newGen;

    public bool inUse;

    private int hashCode;

    /// <summary>
    /// Prints the new pair once newNum is positive, otherwise the original; ToOrigString always
    /// prints the original.
    /// </summary>
    public override string ToString()
    {
        if (newNum > 0)
        {
            return newNum.ToString() + PdfTokens.SPACE + newGen.ToString();
        }
        return num.ToString() + PdfTokens.SPACE + gen.ToString();
    }

    public string ToOrigString()
    {
        return num.ToString() + PdfTokens.SPACE + gen.ToString();
    }

    public Id(int objectNumber, int generationNumber, Objects xref)
    {
        inUse = false;
        this.num = objectNumber;
        this.gen = generationNumber;
        this.xref = xref;
    }

    public void SetNew(int objectNumber, int generationNumber)
    {
        this.newNum = objectNumber;
        this.newGen = generationNumber;
    }

    public void SetInUse(bool flag)
    {
        this.inUse = flag;
    }

    public override bool Equals(object? object_)
    {
        if (this == object_)
        {
            return true;
        }

        if (object_ == null || RallaLix.Java.Lang.JObject.GetType(this) != RallaLix.Java.Lang.JObject.GetType(object_))
        {
            return false;
        }

        if (this.num != ((Id)object_).num
            || this.gen != ((Id)object_).gen)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Cached num * 100000 + gen; object 12 generation 0 gives 1200000.
    /// </summary>
    public override int GetHashCode()
    {
        if (hashCode == 0)
        {
            hashCode = num * 100000 + gen;
        }

        return hashCode;
    }

    /// <summary>
    /// Returns 0 only for an Id with the same num and gen, and -1 in every other case.
    /// </summary>
    public int CompareTo(object other)
    {
        if (other is Id)
        {
            if (num != ((Id)other).num)
            {
                return -1;
            }
            if (gen != ((Id)other).gen)
            {
                return -1;
            }
            return 0;
        }
        return -1;
    }

    public override int GetType()
    {
        return 5;
    }
}
