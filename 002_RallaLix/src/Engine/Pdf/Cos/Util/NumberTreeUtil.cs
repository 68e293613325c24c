/*
 * Looks up integer keys in a PDF number tree and finds its largest key. Both public entry points
 * walk the tree depth first from the root. They read key/value pairs from a node's /Nums array, or
 * descend through the dictionaries in its /Kids array. Each walk carries one identity-based
 * visited set, so a node reached twice, or a cycle of references, is read only once and cannot
 * loop forever.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Cos.Util;

/// <summary>
/// Lookup helper for PDF number tree structures (key/value pairs).
/// </summary>
public sealed class NumberTreeUtil
{
    private NumberTreeUtil()
    {
    }

    public static COSBase Lookup(COSDictionary root, int key)
    {
        if (root == null)
        {
            return null;
        }

        // Identity comparison rather than Equals, so two distinct nodes with equal contents are
        // still both visited.
        Set<COSDictionary> visited = Collections.NewSetFromMap(new IdentityHashMap<COSDictionary, bool?>());
        return VisitLookup(root, key, visited);
    }

    private static COSBase VisitLookup(COSDictionary node, int key, Set<COSDictionary> visited)
    {
        if (node == null || !visited.Add(node))
        {
            return null;
        }

        // Leaf node — /Nums array of [key1, value1, key2, value2, ...]
        COSArray nums = node.GetArray(COSName.NUMS);
        // A node with /Nums counts as a leaf: its /Kids, if any, are never searched.
        if (nums != null)
        {
            // Steps over key/value pairs; the i + 1 bound drops a trailing key with no value, so a
            // five-element array checks keys at 0 and 2 only.
            for (int i = 0; i + 1 < nums.Size(); i += 2)
            {
                COSBase k = nums.GetObject(i);
                if (k is COSNumber && ((COSNumber)k).IntValue() == key)
                {
                    return nums.Get(i + 1);
                }
            }

            return null;
        }

        // Intermediate node — /Kids array, descend into nodes whose /Limits cover the key.
        COSArray kids = node.GetArray(COSName.KIDS);
        if (kids == null)
        {
            return null;
        }

        foreach (COSBase kid in kids)
        {
            COSBase resolved = kid.Resolve();
            if (!(resolved is COSDictionary))
            {
                continue;
            }

            COSDictionary kidDict = (COSDictionary)resolved;
            COSArray limits = kidDict.GetArray(COSName.LIMITS);
            // Only a two-element /Limits prunes; a kid without one, or with another size, is
            // always searched. Example: limits [10 20] with key 25 skips that kid. A non-integer
            // bound falls back to MinValue or MaxValue, leaving that side open.
            if (limits != null && limits.Size() == 2)
            {
                int lo = limits.GetInt(0, int.MinValue);
                int hi = limits.GetInt(1, int.MaxValue);
                if (key < lo || key > hi)
                {
                    continue;
                }
            }

            // The first non-null hit in /Kids order wins, and later kids are not examined.
            COSBase found = VisitLookup(kidDict, key, visited);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// Highest key in a number tree, or -1 if the tree is empty/absent.
    /// Walks the entire tree; used to seed fresh keys beyond existing ones.
    /// </summary>
    public static int MaxKey(COSDictionary root)
    {
        if (root == null)
        {
            return -1;
        }

        Set<COSDictionary> visited = Collections.NewSetFromMap(new IdentityHashMap<COSDictionary, bool?>());
        return VisitMaxKey(root, visited);
    }

    private static int VisitMaxKey(COSDictionary node, Set<COSDictionary> visited)
    {
        if (node == null || !visited.Add(node))
        {
            return -1;
        }

        // Starting at -1 makes an empty node report -1, and negative keys never pull the result
        // below it.
        int max = -1;
        COSArray nums = node.GetArray(COSName.NUMS);
        // Unlike the lookup, each node is scanned for both /Nums and /Kids.
        if (nums != null)
        {
            for (int i = 0; i + 1 < nums.Size(); i += 2)
            {
                COSBase k = nums.GetObject(i);
                if (k is COSNumber)
                {
                    max = JMath.Max(max, ((COSNumber)k).IntValue());
                }
            }
        }

        COSArray kids = node.GetArray(COSName.KIDS);
        if (kids != null)
        {
            foreach (COSBase kid in kids)
            {
                COSBase resolved = kid.Resolve();
                if (resolved is COSDictionary)
                {
                    max = JMath.Max(max, VisitMaxKey((COSDictionary)resolved, visited));
                }
            }
        }

        return max;
    }
}
