using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Cos.Util;

/// <summary>
/// Resolves page-tree attributes that the page dictionary doesn't declare directly but
/// inherits from ancestor Pages nodes (PDF 1.7 §7.7.3.4).
/// <para>
/// The PDFBox-style <c>getCOSObject().getResources()</c> on a page object only checks the
/// page dictionary — for documents that put <c>/Resources</c> on the root <c>Pages</c>
/// dictionary and submit pages without per-page resources, content-stream operators that
/// reference <c>cs pair0</c> or <c>gs alpha0</c> can't be resolved by name and fall through
/// to colorless paths. Walking the inheritance chain closes that gap.
/// </para></summary>
public sealed class PageAttributes
{
    private PageAttributes()
    {
    }

    /// <summary>
    /// Walks the page and the chain of its <c>Parent</c> dictionaries, returning the first
    /// non-null value stored under {@code key}; returns {@code null} if none of the nodes
    /// declares it. The walk is bounded by visited-set so a cyclic chain (defensive against
    /// malformed inputs) terminates.</summary>
    public static COSBase? GetInherited(COSDictionary? page, string key)
    {
        COSDictionary? current = page;
        // Identity comparison rather than equals makes the guard detect revisiting the same node
        // object; equal-content dictionaries elsewhere in the tree are still visited.
        Set<COSDictionary> guard = Collections.NewSetFromMap<COSDictionary>(new IdentityHashMap<COSDictionary, bool?>());
        while (current is not null && guard.Add(current))
        {
            COSBase? value = current.GetItem(key);
            if (value is not null)
            {
                // An entry whose reference resolves to null counts as absent, so the walk
                // continues up to the parent instead of returning null early.
                COSBase? resolved = value.Resolve();
                if (resolved is not null)
                {
                    return resolved;
                }
            }
            // The root Pages node has no Parent, which ends the loop there.
            current = current.GetDictionary(COSName.PARENT);
        }
        return null;
    }

    /// <summary>Resolved inherited array, or {@code null} if absent/wrong type.</summary>
    public static COSArray? GetInheritedArray(COSDictionary? page, string key)
    {
        COSBase? v = GetInherited(page, key);
        // A value of another type returns null; the walk does not go on to look for an array
        // higher up.
        return v is COSArray a ? a : null;
    }

    /// <summary>Inherited <c>Resources</c> dictionary, or {@code null}.</summary>
    public static COSDictionary? GetInheritedResources(COSDictionary? page)
    {
        COSBase? v = GetInherited(page, COSName.RESOURCES);
        // A non-dictionary Resources value gives null rather than falling back to an ancestor.
        return v is COSDictionary d ? d : null;
    }
}
