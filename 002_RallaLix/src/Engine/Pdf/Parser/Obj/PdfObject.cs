/*
 * Base for every parsed PDF value, carrying its Id when written as an indirect object, a touched
 * flag for Touch, and the xref table it belongs to. The default Write prints the string form,
 * wrapped in a header and ENDOBJ_NL only when the id has a new number.
 */
using System;

namespace RallaLix.Engine.Pdf.Parser.Obj;

public class PdfObject : Obj
{
    public Id id;

    public bool touched;

    public Objects xref;

    public virtual void Touch(RallaLix.Java.Util.HashMap<Id, Ref> duplicates)
    {
    }

    /// <summary>Mark objects as to be written if they shall be written. Needs to be overwritten 
    /// by higher-level objects, such as PdfDict, to in directly mark all containing objects.
    /// </summary>
    public virtual void SetToBeWritten()
    {
    }

    public virtual void Write(CountingStream out_, PdfDoc doc, RallaLix.Java.Util.HashMap<int?, long?> objects, int num, int gen)
    {
        if (this.id != null && this.id.newNum > 0)
        {
            int i = int.Parse(this.id.newNum.ToString());
            StoreOffset(i, out_, objects);
            out_.Write(RallaLix.Java.Lang.JString.GetBytes(this.id.ToString() + PdfTokens.OBJ_OPEN, RallaLix.Java.Nio.Charset.StandardCharsets.ISO_8859_1));
        }
        out_.Write(RallaLix.Java.Lang.JString.GetBytes(ToString() + PdfTokens.SPACE, RallaLix.Java.Nio.Charset.StandardCharsets.ISO_8859_1));
        if (this.id != null && this.id.newNum > 0)
        {
            out_.Write(RallaLix.Java.Lang.JString.GetBytes(PdfTokens.ENDOBJ_NL, RallaLix.Java.Nio.Charset.StandardCharsets.ISO_8859_1));
        }
    }

    /// <summary>
    /// Called before the header is written, so the stored count is the byte offset where the object
    /// starts.
    /// </summary>
    public virtual void StoreOffset(int? i, CountingStream out_, RallaLix.Java.Util.HashMap<int?, long?> objects)
    {
        objects.Put(i, RallaLix.Java.Lang.JLong.ValueOf(out_.GetCount()));
    }

    /// <summary>
    /// Equal only for the same runtime class, type code and string form.
    /// </summary>
    public override bool Equals(object? o)
    {
        if (o == null || RallaLix.Java.Lang.JObject.GetType(this) != RallaLix.Java.Lang.JObject.GetType(o))
        {
            return false;
        }
        PdfObject pObj = (PdfObject)o;
        if (this.GetType() != pObj.GetType())
        {
            return false;
        }
        if (!ToString().Equals(pObj.ToString()))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Built from the same type code and string form Equals compares, keeping the two consistent.
    /// </summary>
    public override int GetHashCode()
    {
        return GetType() * 31 + RallaLix.Java.Lang.JObject.HashCodeOf(ToString());
    }

    public virtual void ResolveReferences()
    {
    }

    public virtual int GetType()
    {
        return 0;
    }

    public override string ToString()
    {
        return PdfTokens.EMPTYSTR;
    }
}
