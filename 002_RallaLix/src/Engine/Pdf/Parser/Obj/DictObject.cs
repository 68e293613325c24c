/*
 * Stores a PDF dictionary as a map from key strings to objects and implements Dict's operations on
 * it. Lookups treat non-PdfObject values as absent and can resolve indirect references through the
 * shared xref. Three recursive passes walk the same map: Touch swaps references to duplicated
 * objects, SetToBeWritten marks reachable objects in use, and Write emits each entry through the
 * value's own Write.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RallaLix.Engine.Pdf.Parser.Obj;

public class DictObject : Dict
{
    /// <summary>
    /// Values may be any Obj, but Get and the passes act only on PdfObject values, while Has counts
    /// any non-null value.
    /// </summary>
    public RallaLix.Java.Util.Map<string, Obj> entries;

    public DictObject()
    {
        entries = new RallaLix.Java.Util.HashMap<string, Obj>();
    }

    /// <summary>
    /// Binds the cross-reference table that GetObject, GetInt, Touch and GetPageObjects resolve
    /// references through.
    /// </summary>
    public DictObject(Objects xref)
        : this()
    {
        this.xref = xref;
    }

    /// <summary>
    /// Stores the key unchanged, unlike Set, which escapes it and redirects watermark objects.
    /// </summary>
    public void AddEntry(string key, Obj value)
    {
        entries.Put(key, value);
    }

    /// <summary>
    /// Returns how many entries were copied; a null source gives 0. With override_ false a key is
    /// copied only where Get finds nothing, so a non-PdfObject value here counts as missing.
    /// Example: this holds A and B, source B and C; false copies C and returns 1, true copies both
    /// and returns 2.
    /// </summary>
    public virtual int AddAll(DictObject source, bool override_)
    {
        int counter = 0;
        if (source != null)
        {
            RallaLix.Java.Util.Iterator<string> keyIt = ((RallaLix.Java.Lang.Iterable<string>)source.entries.KeySet()).Iterator();
            while (keyIt.HasNext())
            {
                string key = (string)keyIt.Next();
                Obj srcObj = (Obj)source.entries.Get(key);
                if (override_ || this.Get(key) == null)
                {
                    this.AddEntry(key, srcObj);
                    counter = counter + 1;
                }
            }
        }
        return counter;
    }

    /// <summary>
    /// Writes /key value pairs, each followed by a space, between SPACED_LT2 and SPACED_GT2;
    /// references print unresolved.
    /// </summary>
    public override string ToString()
    {
        RallaLix.Java.Lang.StringBuilder sb = new RallaLix.Java.Lang.StringBuilder(PdfTokens.SPACED_LT2);
        RallaLix.Java.Util.Iterator<RallaLix.Java.Util.Map.Entry<string, Obj>> iterator = ((RallaLix.Java.Lang.Iterable<RallaLix.Java.Util.Map.Entry<string, Obj>>)entries.EntrySet()).Iterator();
        while (iterator.HasNext())
        {
            RallaLix.Java.Util.Map.Entry<string, Obj> entry = iterator.Next();
            sb.Append(PdfTokens.SLASH).Append(entry.GetKey()).Append(PdfTokens.SPACE).Append(entry.GetValue().ToString())
                .Append(PdfTokens.SPACE);
        }
        return sb + PdfTokens.SPACED_GT2;
    }

    /// <summary>
    /// Null for a missing key and for a value that is not a PdfObject, such as EOF, which derives
    /// from Obj directly.
    /// </summary>
    public override PdfObject Get(string key)
    {
        Obj obj = (Obj)entries.Get(key);
        if (!(obj is PdfObject))
        {
            return null;
        }
        return (PdfObject)obj;
    }

    /// <summary>
    /// A value with type code 2, which Ref reports, is replaced by what xref.FetchIfRef returns; if
    /// that throws InvalidPdfFileFormatException the unresolved reference is returned.
    /// </summary>
    public override PdfObject GetObject(string key)
    {
        PdfObject obj = Get(key);
        try
        {
            if (obj != null && obj.GetType() == 2)
            {
                obj = (PdfObject)this.xref.FetchIfRef(obj);
            }
        }
        catch (InvalidPdfFileFormatException e)
        {
            RallaLix.Java.Lang.JThrowable.PrintStackTrace(e);
        }
        return obj;
    }

    public virtual RallaLix.Java.Util.Collection<Obj> Values()
    {
        return this.entries.Values();
    }

    public override int GetInt(string key)
    {
        return GetInt(key, 0);
    }

    /// <summary>
    /// Follows one level of reference: a direct Int (type code 7) or a Ref to an Int gives its
    /// value; a missing key, any other value or target, or a failed fetch gives def. Example:
    /// /Count 5 gives 5, a Ref to a Real gives def.
    /// </summary>
    public virtual int GetInt(string key, int def)
    {
        Obj obj = this.Get(key);
        if (obj == null)
        {
            return def;
        }
        if (obj.GetType() != 7)
        {
            if (obj.GetType() == 2)
            {
                try
                {
                    obj = this.xref.Fetch((Ref)obj);
                    if (obj.GetType() == 7)
                    {
                        return ((Int)obj).value;
                    }
                }
                catch (Exception e)
                {
                    RallaLix.Java.Lang.JThrowable.PrintStackTrace(e);
                    return def;
                }
            }
            return def;
        }
        return ((Int)obj).value;
    }

    /// <summary>
    /// Returns the first key, in argument order, holding a PdfObject, without resolving references;
    /// the three-key overload adds a third key checked last.
    /// </summary>
    public override PdfObject Get(string key1, string key2)
    {
        PdfObject obj = this.Get(key1);
        if (obj != null)
        {
            return obj;
        }
        obj = this.Get(key2);
        if (obj != null)
        {
            return obj;
        }
        return null;
    }

    public override PdfObject Get(string key1, string key2, string key3)
    {
        PdfObject obj = this.Get(key1);
        if (obj != null)
        {
            return obj;
        }
        obj = this.Get(key2);
        if (obj != null)
        {
            return obj;
        }
        obj = this.Get(key3);
        if (obj != null)
        {
            return obj;
        }
        return null;
    }

    /// <summary>
    /// A WatermarkObject stores the entry in its stream's dictionary instead; otherwise the key
    /// passes through EscapeNonLatin before it is stored.
    /// </summary>
    public override void Set(string key, Obj value)
    {
        if (this is RallaLix.Engine.Pdf.Builder.WatermarkObject)
        {
            ((RallaLix.Engine.Pdf.Builder.WatermarkObject)this).stream.Set(key, value);
            return;
        }
        key = RallaLix.Engine.Util.Commons.EscapeNonLatin(key);
        this.entries.Put(key, value);
    }

    public override void Remove(string key)
    {
        this.entries.Remove(key);
    }

    /// <summary>
    /// Also true for a value Get reports as null because it is not a PdfObject.
    /// </summary>
    public override bool Has(string key)
    {
        return this.entries.Get(key) != null;
    }

    public override void AssignXref(Objects xRef)
    {
        this.xref = xRef;
    }

    /// <summary>
    /// duplicates maps an Id to the Ref that stands for it. A Ref entry whose Id is mapped to a Ref
    /// from another xref is swapped for that Ref; other entries are touched recursively. The
    /// touched flag stops repeat visits and cycles.
    /// </summary>
    public override void Touch(RallaLix.Java.Util.HashMap<Id, Ref> duplicates)
    {
        if (this.touched)
        {
            return;
        }
        this.touched = true;
        RallaLix.Java.Util.Iterator<string> it = ((RallaLix.Java.Lang.Iterable<string>)this.entries.KeySet()).Iterator();
        while (it.HasNext())
        {
            string key = (string)it.Next();
            PdfObject currObj = this.Get(key);
            if (currObj != null)
            {
                if (currObj.GetType() == 2)
                {
                    Id id = ((Ref)currObj).refid;
                    Ref refd = duplicates.Get(id);
                    if (refd != null && (object)refd.xref != (object)this.xref)
                    {
                        // The P entry of a Page dictionary is neither swapped nor touched further.
                        if (PdfName.P.Equals(key))
                        {
                            Name name = (Name)this.Get("Type");
                            if (name != null && PdfName.PAGE.Equals(name.GetName()))
                            {
                                continue;
                            }
                        }
                        this.Set(key, refd);
                        // Records the mapping in this xref's ids under the replaced Id's num and
                        // gen joined by BLANK.
                        this.xref.ids.Put(id.num.ToString() + PdfTokens.BLANK + id.gen.ToString(), refd.refid);
                        continue;
                    }
                }
                currObj.Touch(duplicates);
            }
        }
    }

    /// <summary>
    /// Returns at once when the id is already in use and sets inUse before recursing, so a cycle
    /// stops here; dictionaries without an id are always walked. When HasStream reports true,
    /// Length is skipped.
    /// </summary>
    public override void SetToBeWritten()
    {
        if (this.id != null)
        {
            if (this.id.inUse)
            {
                return;
            }
            this.id.SetInUse(true);
        }
        RallaLix.Java.Util.Iterator<RallaLix.Java.Util.Map.Entry<string, Obj>> it = ((RallaLix.Java.Lang.Iterable<RallaLix.Java.Util.Map.Entry<string, Obj>>)this.entries.EntrySet()).Iterator();
        while (it.HasNext())
        {
            RallaLix.Java.Util.Map.Entry<string, Obj> entry = it.Next();
            string key = entry.GetKey();
            if (!this.HasStream() || !PdfName.LENGTH.Equals(key))
            {
                object value = entry.GetValue();
                if (value is PdfObject)
                {
                    ((PdfObject)value).SetToBeWritten();
                }
            }
        }
    }

    /// <summary>
    /// A renumbered id gets its offset recorded, an object header, ENDOBJ_NL at the end, and its
    /// new number and generation passed to the values; otherwise the dictionary is written inline.
    /// Values that are not PdfObject are omitted.
    /// </summary>
    public override void Write(CountingStream out_, PdfDoc doc, RallaLix.Java.Util.HashMap<int?, long?> objects, int num, int gen)
    {
        RallaLix.Java.Util.Iterator<RallaLix.Java.Util.Map.Entry<string, Obj>> it;
        if (this.id != null && this.id.newNum > 0)
        {
            int i = int.Parse(this.id.newNum.ToString());
            // Stored before the header is written, so the offset is where the object starts.
            StoreOffset(i, out_, objects);
            out_.Write(RallaLix.Java.Lang.JString.GetBytes(this.id.ToString() + PdfTokens.OBJ_OPEN, RallaLix.Java.Nio.Charset.StandardCharsets.ISO_8859_1));
            num = this.id.newNum;
            gen = this.id.newGen;
        }
        it = ((RallaLix.Java.Lang.Iterable<RallaLix.Java.Util.Map.Entry<string, Obj>>)this.entries.EntrySet()).Iterator();
        out_.Write(RallaLix.Java.Lang.JString.GetBytes(PdfTokens.STREAM_BREAK_NL, RallaLix.Java.Nio.Charset.StandardCharsets.ISO_8859_1));
        while (it.HasNext())
        {
            RallaLix.Java.Util.Map.Entry<string, Obj> entry = it.Next();
            string key = entry.GetKey();
            object value = entry.GetValue();
            if (value is PdfObject)
            {
                out_.Write(RallaLix.Java.Lang.JString.GetBytes(PdfTokens.SLASH + key + PdfTokens.SPACE, RallaLix.Java.Nio.Charset.StandardCharsets.ISO_8859_1));
                ((PdfObject)value).Write(out_, doc, objects, num, gen);
            }
        }
        out_.Write(RallaLix.Java.Lang.JString.GetBytes(PdfTokens.SPACED_GT2, RallaLix.Java.Nio.Charset.StandardCharsets.ISO_8859_1));
        if (this.id != null && this.id.newNum > 0)
        {
            out_.Write(RallaLix.Java.Lang.JString.GetBytes(PdfTokens.ENDOBJ_NL, RallaLix.Java.Nio.Charset.StandardCharsets.ISO_8859_1));
        }
    }

    /// <summary>
    /// Collects leaf pages depth-first in Kids order: kids typed PAGE are added, kids typed PAGES
    /// are expanded, others skipped; no Kids gives an empty list. Each kid is cast to Ref and its
    /// target to Dict.
    /// </summary>
    public override RallaLix.Java.Util.List<PdfObject> GetPageObjects()
    {
        RallaLix.Java.Util.List<PdfObject> pages = new RallaLix.Java.Util.ArrayList<PdfObject>();
        Array kidsArray = (Array)this.xref.FetchIfRef(this.Get("Kids"));
        if (kidsArray == null)
        {
            return pages;
        }
        for (int i = 0; i < kidsArray.Size(); i++)
        {
            Ref refer = (Ref)kidsArray.Get(i);
            Dict child = (Dict)this.xref.FetchIfRef(refer);
            PdfObject obj = child.Get("Type");
            // Name.ToString prefixes SLASH, so the comparison string is built the same way.
            if (obj != null && (PdfTokens.SLASH + PdfName.PAGE).Equals(obj.ToString()))
            {
                ((RallaLix.Java.Util.Collection<PdfObject>)pages).Add((PdfObject)child);
            }
            if (obj != null && (PdfTokens.SLASH + PdfName.PAGES).Equals(obj.ToString()))
            {
                ((RallaLix.Java.Util.Collection<PdfObject>)pages).AddAll((IEnumerable<PdfObject>)child.GetPageObjects());
            }
        }
        return pages;
    }

    /// <summary>
    /// Only this dictionary's keys are walked; each must exist in o with the same type code.
    /// References are resolved through each side's own xref before comparing, and a failed
    /// resolution gives false.
    /// </summary>
    public override bool Equals(object? o)
    {
        if (o is DictObject)
        {
            DictObject a2 = (DictObject)o;
            RallaLix.Java.Util.Iterator<string> it = ((RallaLix.Java.Lang.Iterable<string>)this.entries.KeySet()).Iterator();
            while (it.HasNext())
            {
                string key = (string)it.Next();
                PdfObject thisObj = this.Get(key);
                PdfObject pageObj = a2.Get(key);
                if (pageObj == null || thisObj.GetType() != pageObj.GetType())
                {
                    return false;
                }
                if (thisObj.GetType() == 2)
                {
                    try
                    {
                        PdfObject thisResolvedObj = (PdfObject)this.xref.FetchIfRef(thisObj);
                        PdfObject pageResolvedObj = (PdfObject)pageObj.xref.FetchIfRef(pageObj);
                        if (!thisResolvedObj.Equals(pageResolvedObj))
                        {
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        RallaLix.Java.Lang.JThrowable.PrintStackTrace(e);
                        return false;
                    }
                }
                else if (!thisObj.Equals(pageObj))
                {
                    return false;
                }
            }
        }
        else
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Uses only the entry count, so dictionaries of equal size share a hash.
    /// </summary>
    public override int GetHashCode()
    {
        return this.entries.Size();
    }

    public virtual bool IsEmpty()
    {
        return this.entries.IsEmpty();
    }

    public override int GetType()
    {
        return 10;
    }
}
