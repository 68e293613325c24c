using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Cos.Util;

/// <summary>
/// Helpers for navigating the <c>/Catalog/Pages</c> tree: locating a page node by index
/// and counting total pages, without depending on PDFBox's document model.
/// </summary>
public sealed class PageTree
{
    private PageTree()
    {
    }

    /// <summary>
    /// Walks {@code /Catalog/Pages} recursively, returning the leaf page at the requested
    /// zero-based index. Tolerates page trees whose intermediate {@code /Kids} arrays contain
    /// {@code /Type /Pages} nodes of arbitrary depth. Returns {@code null} when the index is
    /// out of bounds or the catalog doesn't declare a page tree at all.
    /// </summary>
    public static COSDictionary? FindPage(COSDictionary catalog, int index)
    {
        COSDictionary? pages = catalog.GetDictionary(COSName.PAGES);
        if (pages is null)
        {
            return null;
        }
        // A one-element array acts as a counter shared by reference across recursive calls, so
        // leaves are numbered in document order through every depth.
        int[] counter = new int[] { 0 };
        Set<COSDictionary> guard = Collections.NewSetFromMap<COSDictionary>(new IdentityHashMap<COSDictionary, bool?>());
        return Walk(pages, counter, index, guard);
    }

    private static COSDictionary? Walk(COSDictionary? node, int[] counter, int target, Set<COSDictionary> guard)
    {
        // Identity-based set, so a Kids entry pointing back to an ancestor is skipped rather than
        // recursing forever.
        if (node is null || !guard.Add(node))
        {
            // Null entry or an already visited node (cycle) — stop here.
            return null;
        }
        COSArray? kids = node.GetArray(COSName.KIDS);
        if (kids is null)
        {
            // No /Kids: treat the node as a page leaf to keep the iteration count matched
            // with /Count on the pages-tree.
            if (counter[0] == target)
            {
                // With no Kids entry, the node is a leaf regardless of its Type, including an
                // empty Pages node. For example, target 2 returns the third leaf reached
                // depth-first.
                return node;
            }
            counter[0]++;
            return null;
        }
        foreach (COSBase item in kids)
        {
            // Kids entries that do not resolve to a dictionary are skipped and take no index slot.
            COSBase? resolved = item.Resolve();
            if (resolved is COSDictionary child)
            {
                COSDictionary? found = Walk(child, counter, target, guard);
                if (found is not null)
                {
                    return found;
                }
            }
        }
        // A null result means the target index lies beyond the leaves under this node; the counter
        // has already moved past them, so sibling subtrees continue the numbering.
        return null;
    }

    /// <summary>
    /// Counts the leaf pages of the catalog's {@code /Pages} tree. Uses {@code /Pages /Count}
    /// on the root node when it is declared and non-negative; otherwise counts the leaves by
    /// recursive descent. Cycle-safe via the same visited-set as {@code FindPage}.
    /// </summary>
    public static int CountPages(COSDictionary catalog)
    {
        COSDictionary? pages = catalog.GetDictionary(COSName.PAGES);
        if (pages is null)
        {
            return 0;
        }
        // Trust /Count on the root node when present and non-negative — a single dict
        // lookup. Otherwise fall back to walking the tree.
        int declared = pages.GetInt(COSName.COUNT, -1);
        // A declared Count is returned as is, even when it disagrees with the real leaves; zero is
        // trusted too.
        if (declared >= 0)
        {
            return declared;
        }
        // Reached only when Count is absent or negative, which is the -1 default from GetInt.
        int[] counter = new int[] { 0 };
        Set<COSDictionary> guard = Collections.NewSetFromMap<COSDictionary>(new IdentityHashMap<COSDictionary, bool?>());
        Count(pages, counter, guard);
        return counter[0];
    }

    private static void Count(COSDictionary? node, int[] counter, Set<COSDictionary> guard)
    {
        if (node is null || !guard.Add(node))
        {
            return;
        }
        COSArray? kids = node.GetArray(COSName.KIDS);
        if (kids is null)
        {
            // Leaf — same logic as Walk: a node without /Kids counts as one page.
            counter[0]++;
            return;
        }
        foreach (COSBase item in kids)
        {
            COSBase? resolved = item.Resolve();
            if (resolved is COSDictionary child)
            {
                Count(child, counter, guard);
            }
        }
    }
}
