/*
 * Indirect reference to an object by Id, type code 2, printed as the Id followed by PdfTokens.REF.
 * Touch and SetToBeWritten follow it into the target fetched from xref, while Write emits only the
 * reference text.
 */
namespace RallaLix.Engine.Pdf.Parser.Obj;

public sealed class Ref : PdfObject
{
    public readonly Id refid;

    public Ref(Id identifier, Objects xref)
    {
        this.refid = identifier;
        this.xref = xref;
    }

    public override string ToString()
    {
        return refid.ToString() + PdfTokens.REF;
    }

    /// <summary>
    /// Equal when both refer to the same num and gen; xref is not compared.
    /// </summary>
    public override bool Equals(object? o)
    {
        if (o == null || RallaLix.Java.Lang.JObject.GetType(this) != RallaLix.Java.Lang.JObject.GetType(o))
        {
            return false;
        }
        if (this.refid.num != ((Ref)o).refid.num)
        {
            return false;
        }

        if (this.refid.gen != ((Ref)o).refid.gen)
        {
            return false;
        }

        return true;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    /// <summary>
    /// Marks the target Id in use and recurses only into a target from the same xref, so objects
    /// owned by another table are not walked.
    /// </summary>
    public override void Touch(RallaLix.Java.Util.HashMap<Id, Ref> duplicates)
    {
        if (!touched)
        {
            refid.SetInUse(true);
            touched = true;
            PdfObject obj = (PdfObject)this.xref.Fetch(this);
            if (obj != null && (object)obj.xref == (object)this.xref)
            {
                obj.Touch(duplicates);
            }
        }
    }

    /// <summary>
    /// Returns early when the Id is already in use; otherwise the target is marked before the Id's
    /// own flag is set.
    /// </summary>
    public override void SetToBeWritten()
    {
        if (refid != null)
        {
            if (refid.inUse)
            {
                return;
            }
            PdfObject obj = (PdfObject)this.xref.Fetch(this);
            if (obj != null)
            {
                obj.SetToBeWritten();
            }
            this.refid.SetInUse(true);
        }
    }

    /// <summary>
    /// Logs at level 256 when the target has no new number, but still writes the reference text.
    /// </summary>
    public override void Write(CountingStream out_, PdfDoc doc, RallaLix.Java.Util.HashMap<int?, long?> objects, int num, int gen)
    {
        if (this.refid.newNum <= 0)
        {
            doc.Log2(256, this.refid?.ToString() + " *** indirect ref with newNum<=0 ***");
        }
        out_.Write(RallaLix.Java.Lang.JString.GetBytes(ToString() + PdfTokens.SPACE, RallaLix.Java.Nio.Charset.StandardCharsets.ISO_8859_1));
    }

    public override int GetType()
    {
        return 2;
    }

    /// <summary>
    /// Pairs a first and a last reference.
    /// </summary>
    public class DoubleRef
    {
        public Ref first;

        public Ref last;

        public DoubleRef(Ref first, Ref last)
        {
            this.first = first;
            this.last = last;
        }
    }
}
