/*
 * Holds an ordered list of PDF objects and supports lookups by position or neighbour, merging,
 * equality, and writing to an output stream. Touch, SetToBeWritten and Write each recurse into the
 * elements: Touch swaps in duplicate references, SetToBeWritten marks elements for output, and
 * Write serializes them. Write wraps the list in an object header and closing keyword only when
 * its id carries a new number. AddPages sets a key of another document's pages dictionary to a
 * given reference before linking that dictionary in. FlattenNames walks nested arrays of
 * references and collects their name entries into one flat array.
 */
using baa;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Parser.Obj;



public class Array : PdfObject
{
    /// <summary>
    /// Stored as plain objects, but the accessors cast them to Obj or PdfObject, so only such
    /// values belong here.
    /// </summary>
    public readonly List<object> elements;

    /// <summary>
    /// The object table is kept so Touch can tell whether a duplicate reference comes from a
    /// different table.
    /// </summary>
    public Array(Objects xref)
    {
        elements = new ArrayList<object>();
        this.xref = xref;
    }

    /// <summary>
    /// Prints the opening marker, then each element's text followed by a separator string, trims
    /// the result, and appends the closing marker.
    /// </summary>
    public override string ToString()
    {
        StringBuilder sb = new StringBuilder(bgq.BpO());
        Iterator<object> i = elements.Iterator();
        while (i.HasNext())
        {
            object o = i.Next();
            sb.Append(o.ToString()).Append(bgq.ba());
        }
        return JString.Trim(sb.ToString()) + bgq.eQ();
    }

    public virtual void Add(Obj element)
    {
        elements.Add(element);
    }

    public virtual void Add(int pos, Obj element)
    {
        elements.Add(pos, element);
    }

    public virtual void AddAll(Array array)
    {
        for (int i = 0; i < array.Size(); i++)
        {
            elements.Add(array.Get(i));
        }
    }

    public virtual bool IsEmpty()
    {
        return elements.IsEmpty();
    }

    /// <summary>
    /// Returns true only if every element reports type code 7 or 8. An empty array yields true.
    /// </summary>
    public virtual bool IsAllNumbers()
    {
        Iterator<object> it = elements.Iterator();
        while (it.HasNext())
        {
            Obj o = (Obj)it.Next();
            if (o.GetType() != 7 && o.GetType() != 8)
            {
                return false;
            }
        }
        return true;
    }

    public virtual bool Contains(Obj obj)
    {
        return elements.Contains(obj);
    }

    public virtual void AddPages(Ref otherDocPagesRef, Ref mainPagesParentRef, PdfDoc otherDocument, bool append)
    {
        try
        {
            Dict otherDocPagesD = (Dict)otherDocPagesRef.xref.Fetch(otherDocPagesRef);
            // A failed fetch is only logged, and the reference is then not added since it could
            // not be reparented.
            otherDocPagesD.Set(bgq.pb(), mainPagesParentRef);
        }
        catch (System.IO.IOException ex)
        {
            JThrowable.PrintStackTrace(ex);
            return;
        }

        // Appending puts the other document's pages after the existing ones, while index 0 puts
        // them first.
        if (append)
        {
            elements.Add(otherDocPagesRef);
        }
        else
        {
            elements.Add(0, otherDocPagesRef);
        }
    }

    /// <summary>
    /// An index at or past the end gives null rather than an exception. A negative index is passed
    /// straight to the list.
    /// </summary>
    public virtual Obj Get(int index)
    {
        if (index >= elements.Size())
        {
            return null;
        }
        return (Obj)elements.Get(index);
    }

    public virtual Obj GetLast()
    {
        if (elements.IsEmpty())
        {
            return null;
        }
        return (Obj)elements.Get(elements.Size() - 1);
    }

    /// <summary>
    /// Returns the element after the first one equal to obj. For example, in [a b c], b gives c.
    /// The result is null when obj is absent or is the last element, as with c.
    /// </summary>
    public virtual Obj GetFollowing(Obj obj)
    {
        if (elements.IsEmpty())
        {
            return null;
        }
        int i = elements.IndexOf(obj);
        if (i >= 0 && i < elements.Size() - 1)
        {
            return (Obj)elements.Get(i + 1);
        }
        return null;
    }

    public virtual void Set(int index, Obj o)
    {
        elements.Set(index, o);
    }

    /**
     * Remove the element at the requested index
     *
     * @param index
     */
    public virtual void Remove(int index)
    {
        elements.Remove(index);
    }

    public virtual int IndexOf(Obj obj)
    {
        return elements.IndexOf(obj);
    }

    public virtual PdfObject[] ToArray()
    {
        PdfObject[] out_ = new PdfObject[Size()];
        for (int i = 0; i < out_.Length; i++)
        {
            out_[i] = (PdfObject)elements.Get(i);
        }
        return out_;
    }

    public virtual int Size()
    {
        return elements.Size();
    }

    /// <summary>
    /// The touched flag makes any second visit return at once, which also ends recursion through
    /// cycles. A type 2 element is treated as a Ref. If duplicates maps its id to a Ref from a
    /// different object table, that Ref replaces it in place and is not touched further. Every
    /// other PdfObject element is touched recursively.
    /// </summary>
    public override void Touch(HashMap<Id, Ref> duplicates)
    {
        if (touched)
        {
            return;
        }
        touched = true;
        for (int i = 0; i < elements.Size(); i++)
        {
            object o = elements.Get(i);
            if (o is PdfObject)
            {
                PdfObject value = (PdfObject)o;
                if (value.GetType() == 2)
                {
                    Ref value_ref = duplicates.Get(((Ref)value).refid);
                    if (value_ref != null)
                    {
                        if (value_ref.xref != xref)
                        {
                            Set(i, value_ref);
                            continue;
                        }
                    }
                }
                value.Touch(duplicates);
            }
        }
    }

    /// <summary>
    /// An array with an id is processed at most once: if the id is already in use it returns early,
    /// otherwise the id is marked before the elements. An array without an id always marks its
    /// elements.
    /// </summary>
    public virtual void SetToBeWritten(ArrayList<object> referencedObjects)
    {
        if (id != null)
        {
            if (id.inUse)
            {
                return;
            }
            id.SetInUse(true);
        }

        for (int i = 0; i < elements.Size(); i++)
        {
            object o = elements.Get(i);
            if (o is PdfObject)
            {
                ((PdfObject)o).SetToBeWritten();
            }
        }
    }

    //Synopsis
    //[obj1 obj2 ... ]
    //Objects may be any combination of numbers, strings, dictionaries, arrays,
    //or any of the other objects discussed in this chapter.
    public override void Write(CountingStream out_, PdfDoc doc, HashMap<int?, long?> objects, int num, int gen)
    {
        // When there is a new number, StoreOffset runs before the header is written. num and gen
        // are then replaced, so the elements are written under this object's new number and
        // generation.
        if (id != null && id.newNum > 0)
        {
            int? newnum = JInteger.ValueOf(id.newNum);
            StoreOffset(newnum, out_, objects);
            out_.Write(JString.GetBytes(id.ToString() + bgq.Zh(), StandardCharsets.ISO_8859_1));
            num = id.newNum;
            gen = id.newGen;
        }

        out_.Write(JString.GetBytes(bgq.BpO(), StandardCharsets.ISO_8859_1));
        for (int i = 0; i < elements.Size(); i++)
        {
            ((PdfObject)elements.Get(i)).Write(out_, doc, objects, num, gen);
        }
        out_.Write(JString.GetBytes(bgq.cH(), StandardCharsets.ISO_8859_1));

        // The closing object keyword is written only when the object header was written.
        if (id != null && id.newNum > 0)
        {
            out_.Write(JString.GetBytes(bgq.te(), StandardCharsets.ISO_8859_1));
        }
    }

    public override int GetType()
    {
        return 9;
    }

    /// <summary>
    /// String elements are copied into new Str objects with the prefix prepended. All other
    /// elements are added as the same instances.
    /// </summary>
    public virtual void AddAllNames(Array other, string prefix)
    {
        for (int j = 0; j < other.elements.Size(); j++)
        {
            Obj o = (Obj)other.elements.Get(j);
            if (o is Str)
            {
                Str s = new Str(prefix + ((Str)o).GetString());
                Add(s);
            }
            else
            {
                Add(o);
            }
        }
    }

    /**
     * Flatten the kids of the names
     *
     * @param doc        document containing the destination names
     * @param namesM     the destination map
     * @param prefix
     */
    public virtual void FlattenNames(PdfDoc doc, Array namesM, string prefix)
    {
        // Each element must be a Ref to a dictionary. Its names array is merged into namesM with
        // the prefix, and then its nested array is flattened recursively into the same target, so
        // entries come out depth-first in order.
        for (int j = 0; j < elements.Size(); j++)
        {
            Ref rj = (Ref)elements.Get(j);
            if (rj != null)
            {
                Dict d = (Dict)doc.xref.FetchIfRef(rj);

                Array names = (Array)d.GetObject(bgq.Yi());
                if (names != null)
                {
                    namesM.AddAllNames(names, prefix);
                }

                Array leaf = (Array)d.GetObject(bgq.pC());
                if (leaf != null)
                {
                    leaf.FlattenNames(doc, namesM, prefix);
                }
            }
        }
    }

    /// <summary>
    /// Two arrays are equal only when they have the same runtime type and size and every pair of
    /// elements shares a type code and compares equal. A pair of type 2 elements always makes the
    /// arrays unequal.
    /// </summary>
    public override bool Equals(object o)
    {
        if (o == null || JObject.GetType(this) != JObject.GetType(o))
        {
            return false;
        }
        Array array2 = (Array)o;
        if (Size() != array2.Size())
        {
            return false;
        }
        for (int i = 0; i < Size(); i++)
        {
            PdfObject first = (PdfObject)Get(i);
            PdfObject aSecond = (PdfObject)array2.Get(i);
            if (aSecond == null || first.GetType() != aSecond.GetType() || first.GetType() == 2)
            {
                return false;
            }
            if (!first.Equals(aSecond))
            {
                return false;
            }
        }
        return true;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
} //end of  class
