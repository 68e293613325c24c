/*
 * Serves as the abstract base for dictionary objects. Subclasses supply key lookup, mutation,
 * output and page listing, and this class adds reference resolution and link following. GetDict
 * returns a value that is stored directly or fetched through the document's object table.
 * ReassignParents sets one key to a new reference on a starting dictionary and on each dictionary
 * reached by following a second key, stopping at a missing link or a repeated dictionary.
 */
using baa;
using RallaLix.Engine.Pdf.Parser;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Parser.Obj;




public abstract class Dict : PdfObject
{
    protected internal StreamObject streamObjRef;

    public abstract PdfObject Get(string key);

    public abstract PdfObject Get(string key1, string key2);

    public abstract PdfObject Get(string key1, string key2, string key3);

    public abstract int GetInt(string key);

    public abstract PdfObject GetObject(string key);

    public abstract void Set(string key, Obj value);

    public abstract void Remove(string key);

    public abstract bool Has(string key);

    public abstract void AssignXref(Objects xRef);

    public abstract override void Touch(HashMap<Id, Ref> duplicates);

    public abstract override void SetToBeWritten();

    public abstract override void Write(CountingStream fos, PdfDoc doc, HashMap<int?, long?> objects, int num, int gen);

    public abstract List<PdfObject> GetPageObjects();

    /// <summary>
    /// A value that is not itself a Dict is expected to be a Ref and is resolved. If the resolved
    /// value is still not a Dict, the result is null.
    /// </summary>
    public virtual Dict GetDict(PdfDoc doc, string key)
    {
        Obj o = Get(key);
        if (o is Dict)
        {
            return (Dict)o;
        }
        if (o != null)
        {
            o = doc.xref.FetchIfRef((Ref)o);
            if (o is Dict)
            {
                return (Dict)o;
            }
        }
        return null;
    }

    public virtual void SetStream(StreamObject obj)
    {
        streamObjRef = obj;
    }

    public virtual bool HasStream()
    {
        return streamObjRef != null;
    }

    /// <summary>
    /// The given dictionary gets the new reference first, and the loop then repeats the step along
    /// the chain of links.
    /// </summary>
    public virtual void ReassignParents(Dict current, Ref newParentRef, PdfDoc doc)
    {
        if (current == null)
        {
            return;
        }
        current.Set(bgq.pb(), newParentRef);
        Ref nextRef = (Ref)current.Get(bgq.xU());
        // The set compares by identity, so distinct but equal dictionaries are both updated, and a
        // loop ends only when the same instance comes round again.
        var visited = new System.Collections.Generic.HashSet<object>(System.Collections.Generic.ReferenceEqualityComparer.Instance);
        visited.Add(current);
        // A chain that loops back on itself ends at the first dictionary already visited.
        while (nextRef != null)
        {
            Dict nextDict = (Dict)doc.xref.FetchIfRef(nextRef);
            if (nextDict != null && visited.Add(nextDict))
            {
                nextDict.Set(bgq.pb(), newParentRef);
                nextRef = (Ref)nextDict.Get(bgq.xU());
            }
            else
            {
                break;
            }
        }
    }
}
