using RallaLix.Engine.Pdf.Parser.Obj;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using baa;

namespace RallaLix.Engine.Pdf.Parser;

/// <summary>
/// Restructures a page tree that has too many direct children under the root node.
/// The page order and content are never changed, only wrapped into intermediate page tree nodes.
/// </summary>
public sealed class PageTree
{
    /// <summary>
    /// A root page tree node with more direct kids than this is rebuilt into a nested tree.
    /// </summary>
    public const int MAX_KIDS = 10;

    /// <summary>The kids array of the root <c>Pages</c> node, which gets rewritten.</summary>
    private readonly Array rootKids;

    /// <summary>The original kids of the root <c>Pages</c> node. Restored when writing fails.</summary>
    private readonly List<Obj.Obj> originalKids;

    /// <summary>The existing child nodes. Restored when writing fails.</summary>
    private readonly List<Dict> kidDicts;

    /// <summary>The original parent reference of each existing child node, <see langword="null"/> when there was none. Restored when writing fails.</summary>
    private readonly List<PdfObject> originalParents;

    /// <summary>The intermediate page tree nodes that were added. Released when writing fails.</summary>
    private readonly List<DictObject> addedNodes;

    private PageTree(Array kids)
    {
        originalKids = new ArrayList<Obj.Obj>();
        kidDicts = new ArrayList<Dict>();
        originalParents = new ArrayList<PdfObject>();
        addedNodes = new ArrayList<DictObject>();
        this.rootKids = kids;
    }

    /// <summary>Rebuild the page tree if needed.</summary>
    /// <param name="doc">Document</param>
    /// <param name="xref">Xref of the source document</param>
    /// <returns>The rewritten page tree or <see langword="null"/> when no rewrite is needed</returns>
    public static PageTree Build(PdfDoc doc, Objects xref)
    {
        var documentRoot = doc.GetDocumentRoot();
        if (documentRoot == null)
        {
            return null;
        }

        /* The root must be reachable through an indirect reference because that is what the new nodes point to. */
        var obj = xref.FetchIfRef(documentRoot.Get(bgq.tK()));
        // Both the fetched root and its raw reference are checked, because the regrouped nodes
        // need a Ref to point back to the root.
        if (!(obj is Dict) || !(documentRoot.Get(bgq.tK()) is Ref))
        {
            return null;
        }

        var dict = (Dict)obj;
        var rootRef = (Ref)documentRoot.Get(bgq.tK());
        var obj2 = xref.FetchIfRef(dict.Get(bgq.pC()));
        if (!(obj2 is Array) || ((Array)obj2).Size() <= MAX_KIDS)
        {
            /*
             * Nothing to do: the kids are not an array or there are not too many of them.
             */
            return null;
        }

        var array = (Array)obj2;
        var arrayList = new ArrayList<PageTree.Kid>();
        for (int i = 0; i < array.Size(); i++)
        {
            var obj3 = array.Get(i);
            // Any direct, non-reference kid stops the rebuild, because each grouped node needs a
            // reference to its kids.
            if (!(obj3 is Ref))
            {
                /* Only indirect kids are supported. */
                return null;
            }

            var @ref = (Ref)obj3;
            var obj4 = @ref.xref.FetchIfRef(@ref);
            if (!(obj4 is Dict))
            {
                return null;
            }

            var dict2 = (Dict)obj4;
            var obj5 = dict2.Get(bgq.Rl());
            int count;
            // Intermediate nodes take their page count from Count; a missing or non-integer Count
            // aborts the rebuild so the totals stay correct.
            if (obj5 != null && JString.Equals(bgq.tk(), obj5.ToString()))
            {
                var obj6 = @ref.xref.FetchIfRef(dict2.Get(bgq.pc()));
                if (!(obj6 is Int))
                {
                    return null;
                }

                count = ((Int)obj6).value;
            }
            else
            {
                /* A leaf. */
                count = 1;
            }

            arrayList.Add(new PageTree.Kid(@ref, dict2, count));
        }

        // Snapshots of kids and parents are taken before any mutation so that Restore can bring
        // back the exact earlier state.
        var pageTree = new PageTree(array);
        /* Remember the original kids so they can be restored. */
        for (int j = 0; j < ((Array)obj2).Size(); j++)
        {
            pageTree.originalKids.Add(((Array)obj2).Get(j));
        }

        foreach (var kid in arrayList)
        {
            pageTree.kidDicts.Add(kid.dict);
            /* Null when there was no parent. */
            pageTree.originalParents.Add(kid.dict.Get(bgq.pb()));
        }

        /* Group the children beneath intermediate page tree nodes until the root itself is small enough. */
        while (arrayList.Size() > MAX_KIDS)
        {
            var arrayList2 = new ArrayList<PageTree.Kid>();
            for (int k = 0; k < arrayList.Size(); k += MAX_KIDS)
            {
                var list = arrayList.SubList(k, JMath.Min(arrayList.Size(), k + MAX_KIDS));
                var dictObject = new DictObject(xref);
                // New nodes are registered in the xref so they receive object numbers when the
                // file is written.
                xref.Add(dictObject);
                pageTree.addedNodes.Add(dictObject);
                var ref2 = new Ref(dictObject.id, xref);
                var array2 = new Array(xref);
                int num2 = 0;
                foreach (var kid in list)
                {
                    array2.Add(kid.ref_);
                    /* A node can only have one parent. */
                    kid.dict.Set(bgq.pb(), ref2);
                    num2 += kid.count;
                }

                dictObject.Set(bgq.Rl(), new Name(bgq.tK()));
                dictObject.Set(bgq.pC(), array2);
                // A node's Count is the sum of its kids' counts, so the leaf totals match at every
                // level.
                dictObject.Set(bgq.pc(), new Int(num2));
                arrayList2.Add(new PageTree.Kid(ref2, dictObject, num2));
            }

            arrayList = arrayList2;
        }

        // The array is emptied in place, because the root dictionary still holds this same array.
        while (array.Size() > 0)
        {
            array.Remove(array.Size() - 1);
        }

        /* The root count is unchanged, the amount of children just shrank. */
        foreach (var kid2 in arrayList)
        {
            array.Add(kid2.ref_);
            // Top-level kids, whether new nodes or originals when no grouping pass ran, point
            // their Parent back at the root.
            kid2.dict.Set(bgq.pb(), rootRef);
        }

        return pageTree;
    }

    /// <summary>
    /// Undo <see cref="Build"/> so that the document can be written from the original objects when writing the
    /// rewritten tree fails.
    /// </summary>
    public void Restore()
    {
        // Clears and refills the same array object the root holds, restoring the original order.
        while (this.rootKids.Size() > 0)
        {
            this.rootKids.Remove(this.rootKids.Size() - 1);
        }

        foreach (var obj in originalKids)
        {
            this.rootKids.Add(obj);
        }

        for (int i = 0; i < kidDicts.Size(); i++)
        {
            var obj = originalParents.Get(i);
            if (obj == null)
            {
                // A kid that had no Parent before gets the key removed, not set to null.
                kidDicts.Get(i).Remove(bgq.pb());
            }
            else
            {
                kidDicts.Get(i).Set(bgq.pb(), obj);
            }
        }

        /* Added intermediate nodes may have been assigned an object number when the rewrite attempt was written. */
        foreach (var dictObject in addedNodes)
        {
            if (dictObject.id != null)
            {
                // Marking the nodes as not in use keeps them out of the next write.
                dictObject.id.inUse = false;
            }
        }
    }

    public sealed class Kid
    {
        public readonly Obj.Ref ref_;

        public readonly Dict dict;

        /// <summary>Leaf pages under this node (1 for a leaf).</summary>
        public readonly int count;

        public Kid(Ref ref_, Dict dict, int count)
        {
            this.ref_ = ref_;
            this.dict = dict;
            this.count = count;
        }
    }
}
