/*
 * Joins the outline trees of several source documents into one. The first source with an indirect
 * /Outlines dictionary is imported and becomes the target, and each later source's imported
 * top-level items are chained after the target's last item. MergeSource is called once per source
 * in merge order. Finish then returns the target reference, or null when no source had outlines.
 */
using RallaLix.Engine.Pdf.Cos;
using RallaLix.Engine.Pdf.Cos.Util;

namespace RallaLix.Engine.Pdf.Merge.Internal
{
public sealed class OutlineMerger
{

    private readonly COSObjectImporter importer;
    /// <summary>
    /// Reference and resolved dictionary of the target outline root. Both stay null until a source
    /// supplies outlines, and later sources change this dictionary in place.
    /// </summary>
    private COSObject outlinesRef;
    private COSDictionary outlines;
    public OutlineMerger(COSObjectImporter importer)
    {
        this.importer = importer;
    }

    public void MergeSource(COSDocument sourceDoc, COSDictionary sourceCatalog)
    {
        COSDictionary sourceOutlines = sourceCatalog.GetDictionary(COSName.OUTLINES);
        // Outlines held as a direct object have no key to import by, so that source contributes
        // nothing.
        if (sourceOutlines == null || sourceOutlines.GetKey() == null)
        {
            return;
        }
        COSObject importedOutlines = importer.ImportIndirect(sourceDoc, new COSObject(sourceDoc, sourceOutlines.GetKey()));
        COSDictionary imported = (COSDictionary)importedOutlines.Resolve();
        if (outlines == null)
        {
            outlinesRef = importedOutlines;
            outlines = imported;
            return;
        }
        COSBase first = imported.GetItem(COSName.FIRST);
        COSDictionary firstDict = Child(first);
        if (firstDict == null)
        {
            return;
        }
        COSBase last = outlines.GetItem(COSName.LAST);
        COSDictionary lastDict = Child(last);
        // With target items A,B and imported items C,D this sets B.Next=C and C.Prev=B; a target
        // with no resolvable Last takes C as its First instead.
        if (lastDict != null)
        {
            lastDict.SetItem(COSName.NEXT, first);
            firstDict.SetItem(COSName.PREV, last);
        }
        else
        {
            outlines.SetItem(COSName.FIRST, first);
        }
        // Only the imported top-level sibling chain is re-parented; nested items keep their own
        // parents.
        Reparent(firstDict, outlinesRef);
        COSBase importedLast = imported.GetItem(COSName.LAST);
        if (importedLast != null)
        {
            outlines.SetItem(COSName.LAST, importedLast);
        }
        // Counts are summed as stored, and a missing /Count is read as 0.
        int totalCount = outlines.GetInt(COSName.COUNT, 0);
        int sourceCount = imported.GetInt(COSName.COUNT, 0);
        outlines.SetInt(COSName.COUNT, totalCount + sourceCount);
    }

    public COSObject Finish()
    {
        return outlinesRef;
    }

    private static void Reparent(COSDictionary start, COSObject newParent)
    {
        System.Collections.Generic.HashSet<COSDictionary> visited = new System.Collections.Generic.HashSet<COSDictionary>(System.Collections.Generic.ReferenceEqualityComparer.Instance);
        // The reference-based visited set stops the walk if a /Next chain loops back on itself.
        for (COSDictionary item = start; item != null && visited.Add(item); item = Child(item.GetItem(COSName.NEXT)))
        {
            item.SetItem(COSName.PARENT, newParent);
        }
    }

    /// <summary>
    /// Resolves a reference and returns the result only if it is a dictionary, otherwise null.
    /// </summary>
    private static COSDictionary Child(COSBase value)
    {
        if (value == null)
        {
            return null;
        }
        COSBase resolved = value.Resolve();
        if (!(resolved is COSDictionary))
        {
            return null;
        }
        return (COSDictionary)resolved;
    }
}

}
