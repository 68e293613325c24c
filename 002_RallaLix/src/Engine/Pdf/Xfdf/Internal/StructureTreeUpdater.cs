/*
 * Gives newly written annotations a place in an existing structure tree. For each annotation it
 * creates a StructElem holding an object reference to the annotation and its page, registers that
 * element in the parent number tree under a fresh key, stores the key as the annotation's
 * StructParent and appends the element to the root's K entry. Callers get an instance from
 * ForDocument, which returns null when the catalog has no StructTreeRoot, call TagNewAnnotation
 * for each new annotation, then call Finish once. The key counter, the first and last keys used
 * and a lazily created number-tree leaf are shared across those calls, and Finish writes Limits
 * for that leaf and the next free key.
 */
namespace RallaLix.Engine.Pdf.Xfdf.Internal;

using System;
using RallaLix.Engine.Pdf.Cos;
using RallaLix.Engine.Pdf.Cos.Util;

/// <summary>
/// Adds PDF/UA structure-tree foundation wiring for annotations created from
/// XFDF field nodes when <c>/StructTreeRoot</c> already exists.
/// </summary>
public sealed class StructureTreeUpdater
{
    /// <summary>
    /// Annotation flag bit 2, value 2 (Hidden).
    /// </summary>
    private const int FlagHidden = 1 << 1;
    /// <summary>
    /// Annotation flag bit 6, value 32 (NoView).
    /// </summary>
    private const int FlagNoView = 1 << 5;

    private readonly COSDocument cosDocument;
    private readonly COSDictionary structTreeRoot;
    private readonly COSDictionary parentTreeRoot;
    private COSArray? topLevelKids;
    private COSDictionary? newTreeRootDictionary;
    private COSArray? newTreeRootKids;
    /// <summary>
    /// Stays -1 until the first annotation is tagged.
    /// </summary>
    private int firstNewParentTreeKey = -1;
    private int lastNewParentTreeKey = -1;
    private bool annotationRoleAddedToNewDictionary;
    private int nextParentTreeKey;
    /// <summary>
    /// Snapshot that lets Finish tell whether any key was consumed.
    /// </summary>
    private readonly int initialParentTreeNextKey;

    private StructureTreeUpdater(
        COSDocument cosDocument,
        COSDictionary structTreeRoot,
        COSDictionary parentTreeRoot)
    {
        this.cosDocument = cosDocument;
        this.structTreeRoot = structTreeRoot;
        this.parentTreeRoot = parentTreeRoot;

        // An explicit ParentTreeNextKey wins; otherwise the highest existing key plus one is used,
        // so a tree whose largest key is 7 starts new keys at 8.
        int explicitNextKey = structTreeRoot.GetInt(COSName.PARENT_TREE_NEXT_KEY, -1);
        nextParentTreeKey = explicitNextKey >= 0
            ? explicitNextKey
            : NumberTreeUtil.MaxKey(parentTreeRoot) + 1;
        initialParentTreeNextKey = nextParentTreeKey;
        if (parentTreeRoot != null)
        {
            // Set only when the root stores pairs directly in Nums; otherwise AppendToNumberTree
            // picks another layout.
            topLevelKids = parentTreeRoot.GetArray(COSName.NUMS);
        }
    }

    /// <summary>Creates a foundation updater, or returns <c>null</c> if no root exists.</summary>
    public static StructureTreeUpdater? ForDocument(COSDocument document)
    {
        // A missing catalog or StructTreeRoot yields null so callers skip tagging entirely.
        COSDictionary? root = document.GetCatalog();
        COSDictionary? structTreeRoot = root?.GetDictionary(COSName.STRUCT_TREE_ROOT);
        if (structTreeRoot == null)
        {
            return null;
        }

        COSDictionary? parentTreeRoot = structTreeRoot.GetDictionary(COSName.PARENT_TREE);
        // The parent tree may be absent here; AppendToNumberTree creates one on first use.
        return new StructureTreeUpdater(document, structTreeRoot, parentTreeRoot!);
    }

    /// <summary>
    /// Tags one newly-written annotation. Callers should invoke
    /// this only for annotations that did not already exist before the update.
    /// </summary>
    public void TagNewAnnotation(COSDictionary page, COSDictionary annotDict)
    {
        string subtype = annotDict.GetNameAsString(COSName.SUBTYPE);
        // Widgets are skipped and get no structure element from this class.
        if (COSName.WIDGET.GetName().Equals(subtype))
        {
            return;
        }
        // Skips annotations with Hidden or NoView set: F = 34 is skipped, F = 4 passes.
        if ((annotDict.GetInt(COSName.F, 0) & (FlagHidden | FlagNoView)) != 0)
        {
            return;
        }
        // Both need object keys because they are referenced indirectly below; direct objects are
        // skipped.
        if (page.GetKey() == null || annotDict.GetKey() == null)
        {
            return;
        }

        // Form annotations get the Form structure type; every other subtype gets ANNOT_OLD, which
        // needs a role-map entry.
        string annotStructureType = COSName.FORM.GetName().Equals(subtype) ? COSName.FORM : COSName.ANNOT_OLD;
        if (!COSName.FORM.GetName().Equals(annotStructureType))
        {
            EnsureAnnotationRoleOnNewDictionary();
        }

        // Object reference naming the annotation and the page it sits on.
        COSDictionary newElem = new COSDictionary();
        newElem.SetName(COSName.TYPE, COSName.OBJR);
        newElem.SetItem(COSName.PG, new COSObject(cosDocument, page.GetKey()));
        newElem.SetItem(COSName.OBJ, new COSObject(cosDocument, annotDict.GetKey()));

        COSDictionary newDict = new COSDictionary();
        newDict.SetName(COSName.TYPE, COSName.STRUCT_ELEM);
        newDict.SetName(COSName.S, annotStructureType);
        newDict.SetItem(COSName.P, new COSObject(cosDocument, structTreeRoot.GetKey()));
        newDict.SetItem(COSName.PG, new COSObject(cosDocument, page.GetKey()));
        newDict.SetItem(COSName.K, newElem);

        // Non-empty Contents are copied as the element's alternate text.
        String altText = annotDict.GetString(COSName.CONTENTS);
        if (altText != null && !RallaLix.Java.Lang.JString.IsEmpty(altText))
        {
            newDict.SetString(COSName.ALT, altText);
        }

        // Made indirect so the parent tree and the root's K entry point at the same element.
        COSObject objDictAsCOSObject = cosDocument.CreateNewIndirectObject(newDict);
        // Post-increment: with nextParentTreeKey at 8 this annotation gets key 8 and the counter
        // moves to 9.
        int objectNum = nextParentTreeKey++;
        if (firstNewParentTreeKey < 0)
        {
            firstNewParentTreeKey = objectNum;
        }
        lastNewParentTreeKey = objectNum;

        // The key is registered, written to the annotation's StructParent, and the element is then
        // attached under the root.
        AppendToNumberTree(objectNum, objDictAsCOSObject);
        annotDict.SetInt(COSName.STRUCT_PARENT, objectNum);
        AppendToStructTreeRoot(objDictAsCOSObject);
    }

    /// <summary>Completes the wiring by synchronizing parent-tree numbering metadata.</summary>
    public void Finish()
    {
        // Nothing was tagged, so no metadata is touched.
        if (nextParentTreeKey == initialParentTreeNextKey)
        {
            return;
        }

        // Limits are written only for the leaf this updater created; for keys 8, 9 and 10 they
        // become [8 10].
        if (newTreeRootDictionary != null)
        {
            COSArray limits = new COSArray();
            limits.Add(COSInteger.Get(firstNewParentTreeKey));
            limits.Add(COSInteger.Get(lastNewParentTreeKey));
            newTreeRootDictionary.SetItem(COSName.LIMITS, limits);
        }

        // Stored so a later update continues after the last key used here.
        structTreeRoot.SetInt(COSName.PARENT_TREE_NEXT_KEY, nextParentTreeKey);
    }

    /// <summary>
    /// Handles three parent-tree layouts: a root with Nums gets the pair appended there; a root
    /// with Kids gets one new leaf kid, created on first use, that collects all pairs; a root with
    /// neither, or no root, gets a fresh Nums array.
    /// </summary>
    private void AppendToNumberTree(int key, COSObject value)
    {
        if (topLevelKids != null)
        {
            // Key and value are appended as an adjacent pair, the layout a number tree's Nums
            // array uses.
            topLevelKids.Add(COSInteger.Get(key));
            topLevelKids.Add(value);
            return;
        }

        COSDictionary? kidsContainingNumbersRoot = parentTreeRoot;
        if (kidsContainingNumbersRoot != null && kidsContainingNumbersRoot.GetArray(COSName.KIDS) != null)
        {
            if (newTreeRootDictionary == null)
            {
                newTreeRootDictionary = new COSDictionary();
                newTreeRootKids = new COSArray();
                newTreeRootDictionary.SetItem(COSName.NUMS, newTreeRootKids);
                // The new leaf is added once, as the last kid, and later calls reuse it through
                // newTreeRootKids.
                kidsContainingNumbersRoot.GetArray(COSName.KIDS)!.Add(cosDocument.CreateNewIndirectObject(newTreeRootDictionary));
            }

            newTreeRootKids!.Add(COSInteger.Get(key));
            newTreeRootKids.Add(value);
            return;
        }

        if (kidsContainingNumbersRoot == null)
        {
            // A missing parent tree is created and attached to the StructTreeRoot before Nums is
            // added.
            kidsContainingNumbersRoot = new COSDictionary();
            kidsContainingNumbersRoot.SetName(COSName.TYPE, COSName.PARENT_TREE);
            structTreeRoot.SetItem(COSName.PARENT_TREE, kidsContainingNumbersRoot);
        }

        // Storing the array in topLevelKids sends later calls down the first branch.
        topLevelKids = new COSArray();
        kidsContainingNumbersRoot.SetItem(COSName.NUMS, topLevelKids);
        topLevelKids.Add(COSInteger.Get(key));
        topLevelKids.Add(value);
    }

    /// <summary>
    /// The root's K may be absent, a single object or an array; anything but an array is wrapped so
    /// the existing kid stays first and the new element follows.
    /// </summary>
    private void AppendToStructTreeRoot(COSObject value)
    {
        COSBase? existingKids = structTreeRoot.GetDictionaryObject(COSName.K);
        if (existingKids is COSArray structTreeRootKids)
        {
            structTreeRootKids.Add(value);
            return;
        }

        COSArray arrayToInsert = new COSArray();
        if (existingKids != null)
        {
            arrayToInsert.Add(existingKids);
        }
        arrayToInsert.Add(value);
        structTreeRoot.SetItem(COSName.K, arrayToInsert);
    }

    /// <summary>
    /// Runs once per updater and maps ANNOT_OLD to ANNOT only when the role map has no entry for
    /// it, so an existing mapping is kept.
    /// </summary>
    private void EnsureAnnotationRoleOnNewDictionary()
    {
        if (annotationRoleAddedToNewDictionary)
        {
            return;
        }

        // Set before the work so repeated calls return at once.
        annotationRoleAddedToNewDictionary = true;
        COSDictionary? roleMap = structTreeRoot.GetDictionary(COSName.ROLE_MAP);
        if (roleMap == null)
        {
            roleMap = new COSDictionary();
            structTreeRoot.SetItem(COSName.ROLE_MAP, roleMap);
        }

        if (!roleMap.ContainsKey(COSName.GetPDFName(COSName.ANNOT_OLD)))
        {
            roleMap.SetName(COSName.ANNOT_OLD, COSName.ANNOT);
        }
    }
}
