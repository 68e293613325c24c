/*
 * Combines the structure trees of the source documents into one root for the output. The caller
 * runs MergePage once for each copied page, after the importer has imported that page and its
 * annotations, and then calls Finish once. MergePage records annotation and page keys, registers
 * each source document once (creating the root, merging role maps and queuing ID entries), and
 * appends renumbered parent-tree entries whose top-level ancestors become root kids. Finish uses
 * the recorded keys to prune content references, then writes only the IDs that are still
 * reachable, sorted, along with the next parent-tree key.
 */
using RallaLix.Engine.Pdf.Cos;
using RallaLix.Engine.Pdf.Cos.Util;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Merge.Internal;

/// <summary>
/// Merges the {@code /StructTreeRoot} of each source document into one combined structure
/// tree for the merged output document.
///
/// <para>Every {@code /StructParents} / {@code /StructParent} index of a copied page, of its
/// annotations (including their appearance streams) and of the Form XObjects it uses is
/// renumbered into one fresh merged {@code /ParentTree}. The top-level ancestors of the imported
/// parent-tree entries become the kids of the merged root. Role maps are merged (the first
/// definition of a role wins) and {@code /IDTree} entries are carried over for elements that stay
/// reachable. {@link #Finish()} prunes content references to pages that were not copied.</para>
/// </summary>
public sealed class StructureTreeMerger
{
    /// <summary>
    /// Added in front of an ID's text, again and again, until the text is unique. For example
    /// "fig1" becomes "dup-fig1", then "dup-dup-fig1".
    /// </summary>
    private const string DuplicateIdPrefix = "dup-";

    /// <summary>Importer installed by the caller; every value this class weaves into the merged
    /// structure tree is first resolved through it.</summary>
    private readonly COSObjectImporter importer;
    /// <summary>
    /// The output document, taken from the importer. Every COSObject wrapper built here refers to
    /// it.
    /// </summary>
    private COSDocument target;

    /// <summary>The merged output's {@code /StructTreeRoot}, populated lazily by the first source
    /// document that contributes structure; {@code null} until then, and the return
    /// value of {@link #Finish()} stays {@code null} for a merge with no struct content.</summary>
    private COSDictionary mergedRoot;
    /// <summary>
    /// Created only when WriteIdTree finds a reachable ID entry. Otherwise the root gets no
    /// /IDTree.
    /// </summary>
    private COSDictionary idTreeDictionary;
    /// <summary>
    /// Flat /Nums array of the merged parent tree, holding integer key and imported value in turn.
    /// Keys are appended in ascending order because nextParentTreeIndex only grows, and number tree
    /// keys must be sorted.
    /// </summary>
    private COSArray parentTreeNums;
    /// <summary>
    /// The same array object stored as the merged root's /K. PruneRootKids clears and refills it in
    /// place so the root keeps this reference.
    /// </summary>
    private COSArray rootKids;
    /// <summary>
    /// Starts at zero, and each copied entry takes the current value and then increments it. After
    /// entries 0, 1 and 2 it is 3, which Finish writes as /ParentTreeNextKey.
    /// </summary>
    private int nextParentTreeIndex;
    /// <summary>
    /// Ensures that role map merging and ID collection happen once per source document, however
    /// many of its pages are merged.
    /// </summary>
    private readonly Set<COSDocument> registeredDocuments = new HashSet<COSDocument>();
    /// <summary>
    /// Keys of output pages that passed the content check in MergePage. IsOnMergedPage treats a
    /// page or OBJR target as copied only if its key is here.
    /// </summary>
    private readonly Set<COSObjectKey> clonedPageKeys = new HashSet<COSObjectKey>();
    /// <summary>
    /// Output keys of imported annotations, recorded for every page of a structured source, even
    /// pages without parent-tree content.
    /// </summary>
    private readonly Set<COSObjectKey> importedAnnotationKeys = new HashSet<COSObjectKey>();
    /// <summary>
    /// Stops one top-level element from being added twice when several parent-tree entries share
    /// that ancestor.
    /// </summary>
    private readonly Set<COSObjectKey> mergedKidKeys = new HashSet<COSObjectKey>();
    /// <summary>
    /// Source object keys are unique only within one document, so visited Form XObjects are tracked
    /// per document. The sets persist across pages, so a form shared by several pages is processed
    /// once.
    /// </summary>
    private readonly Map<COSDocument, Set<COSObjectKey>> visitedFormKeysByDocument = new HashMap<COSDocument, Set<COSObjectKey>>();
    /// <summary>
    /// Triples of source document, ID and value, collected at registration. They are resolved in
    /// Finish, because reachability is known only after pruning.
    /// </summary>
    private readonly List<object[]> pendingIdTreeEntries = new ArrayList<object[]>();
    /// <summary>
    /// Stays null unless set. Since no language string equals null, any source catalog /Lang is
    /// then applied to the top-level elements.
    /// </summary>
    private string documentLanguage;

    public StructureTreeMerger(COSObjectImporter importer)
    {
        this.importer = importer;
        // The output document is read once here, and the importer must already know its target.
        this.target = importer.GetTarget();
    }

    /// <summary>
    /// Records the document-level language of the merged output. A top-level structure element
    /// whose source document declares a different {@code /Lang} gets that language on itself.
    /// </summary>
    public void SetDocumentLanguage(string documentLanguage)
    {
        this.documentLanguage = documentLanguage;
    }

    /// <summary>
    /// Merges one copied page's structure into the combined tree. Nothing happens when the
    /// source document has no {@code /StructTreeRoot}.
    /// </summary>
    public void MergePage(COSDocument sourceDoc, COSDictionary sourceStructTreeRoot,
                          COSDictionary sourcePageDict, COSDictionary clonedPageDict)
    {
        // A source without a structure tree contributes nothing, not even annotation keys.
        if (sourceStructTreeRoot == null)
        {
            return;
        }
        // Runs before the content check, so that OBJR references from other pages' elements to
        // these annotations survive pruning even when this page owns no parent-tree entry.
        RegisterImportedAnnotations(sourceDoc, sourcePageDict.GetArray(COSName.ANNOTS));
        // Pages without any parent-tree owner never register their document. A merge of such pages
        // alone leaves the merged root null.
        if (!HasContent(sourcePageDict))
        {
            return;
        }
        RegisterDocument(sourceDoc, sourceStructTreeRoot);
        COSDictionary importedParentTree = sourceStructTreeRoot.GetDictionary(COSName.PARENT_TREE);
        // A cloned page that is not indirect has no key. It is then not recorded, and nothing can
        // match it as a copied page during pruning.
        COSObjectKey clonedPageKey = clonedPageDict.GetKey();
        if (clonedPageKey != null)
        {
            clonedPageKeys.Add(clonedPageKey);
        }

        // -1 is the default used throughout this class to mean that the entry is absent, since
        // valid indexes are non-negative.
        int sourceIndex = sourcePageDict.GetInt(COSName.STRUCT_PARENTS, -1);
        if (sourceIndex >= 0)
        {
            // The page's own entry. Its /StructParents on the cloned page is overwritten with the
            // new merged index.
            CopyParentTreeEntry(sourceDoc, importedParentTree, sourceIndex, clonedPageDict);
        }
        CopyParentTreeEntry(sourceDoc, importedParentTree, sourcePageDict.GetArray(COSName.ANNOTS));
        // Form XObjects from the page resources, including nested ones, are renumbered on their
        // imported copies.
        CopyXObjectParentTreeEntries(sourceDoc, importedParentTree, sourcePageDict.GetDictionary(COSName.RESOURCES));
    }

    /// <summary>
    /// Whether the page, one of its annotations, an annotation appearance stream or a Form
    /// XObject used by the page owns a {@code ParentTree} entry.
    /// </summary>
    private static bool HasContent(COSDictionary page)
    {
        // Cheap direct checks come first. Each resource walk gets a fresh identity set, which
        // stops cycles among Form XObjects.
        if (page.GetInt(COSName.STRUCT_PARENTS, -1) >= 0)
        {
            return true;
        }
        COSArray annots = page.GetArray(COSName.ANNOTS);
        if (ContainsStructParent(annots) || AppearancesContainStructParents(annots))
        {
            return true;
        }
        return ResourcesContainStructParents(
            page.GetDictionary(COSName.RESOURCES),
            Collections.NewSetFromMap<COSDictionary>(new IdentityHashMap<COSDictionary, bool?>()));
    }

    /// <summary>Whether any annotation's appearance dictionary holds a stream that owns a
    /// {@code /StructParents} entry, directly or through its Form XObjects.</summary>
    private static bool AppearancesContainStructParents(COSArray annots)
    {
        if (annots == null)
        {
            return false;
        }
        // Entries that do not resolve to a dictionary are skipped. Each appearance type entry,
        // such as normal or rollover, is examined in turn.
        foreach (COSBase entry in annots)
        {
            COSBase value = entry.Resolve();
            if (value is COSDictionary)
            {
                COSDictionary appearance = ((COSDictionary) value).GetDictionary(COSName.AP);
                if (appearance != null)
                {
                    foreach (Map.Entry<COSName, COSBase> state in appearance.EntrySet())
                    {
                        if (AppearanceContainsStructParents(state.GetValue()))
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    private static bool AppearanceContainsStructParents(COSBase appearance)
    {
        // A stream is tested before a plain dictionary, so an appearance stream is checked as a
        // form and not walked as a state sub-dictionary. A dictionary here is a state
        // sub-dictionary and is searched recursively.
        COSBase value = appearance.Resolve();
        if (value is COSStream)
        {
            return ((COSDictionary) value).GetInt(COSName.STRUCT_PARENTS, -1) >= 0 ||
                ResourcesContainStructParents(((COSDictionary) value).GetDictionary(COSName.RESOURCES),
                    Collections.NewSetFromMap<COSDictionary>(new IdentityHashMap<COSDictionary, bool?>()));
        }
        if (value is COSDictionary)
        {
            foreach (Map.Entry<COSName, COSBase> nested in ((COSDictionary) value).EntrySet())
            {
                if (AppearanceContainsStructParents(nested.GetValue()))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>Detects a {@code /StructParents} entry recursively across Form XObjects.</summary>
    private static bool ResourcesContainStructParents(COSDictionary resources, Set<COSDictionary> seen)
    {
        // A dictionary that is already in the identity set returns false, which ends recursion on
        // cyclic resources.
        if (resources == null || !seen.Add(resources))
        {
            return false;
        }
        COSDictionary xobjects = resources.GetDictionary(COSName.XOBJECT);
        if (xobjects == null)
        {
            return false;
        }
        foreach (Map.Entry<COSName, COSBase> entry in xobjects.EntrySet())
        {
            COSBase value = entry.GetValue().Resolve();
            if (value is COSDictionary)
            {
                COSDictionary xobject = (COSDictionary) value;
                // Only Form XObjects are considered, since image XObjects carry no content of
                // their own to look into.
                if (COSName.FORM.GetName().Equals(xobject.GetNameAsString(COSName.SUBTYPE)))
                {
                    if (xobject.GetInt(COSName.STRUCT_PARENTS, -1) >= 0 ||
                        ResourcesContainStructParents(xobject.GetDictionary(COSName.RESOURCES), seen))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>Whether any {@code /Annots} entry carries a {@code /StructParent}.</summary>
    private static bool ContainsStructParent(COSArray annots)
    {
        if (annots == null)
        {
            return false;
        }
        foreach (COSBase entry in annots)
        {
            COSBase value = entry.Resolve();
            // Only the annotation's own /StructParent is checked. Appearance streams are handled
            // by AppearancesContainStructParents.
            if (value is COSDictionary && ((COSDictionary) value).GetInt(COSName.STRUCT_PARENT, -1) >= 0)
            {
                return true;
            }
        }
        return false;
    }

    private void CopyParentTreeEntry(COSDocument sourceDoc, COSDictionary sourceParentTree,
                                     int sourceIndex, COSDictionary clonedPageDict)
    {
        // If the index is missing from the source parent tree, no merged index is allocated and
        // the target dictionary keeps its existing /StructParents.
        COSBase sourceValue = NumberTreeUtil.Lookup(sourceParentTree, sourceIndex);
        if (sourceValue == null)
        {
            return;
        }
        // Imports the elements referenced by this entry. Because RegisterDocument pre-registered
        // the source root key, a /P reference back to the source root resolves to the merged root,
        // where FindTopElement and FindPage stop.
        COSBase importedValue = importer.ImportValue(sourceDoc, sourceValue);
        // For example, the first entry merged in the whole run gets key 0 and leaves
        // nextParentTreeIndex at 1.
        int mergedIndex = nextParentTreeIndex++;
        parentTreeNums.Add(COSInteger.Get(mergedIndex));
        parentTreeNums.Add(importedValue);
        // The caller passes either the cloned page or an imported Form XObject, so the new index
        // is written on the output copy and never on the source.
        clonedPageDict.SetInt(COSName.STRUCT_PARENTS, mergedIndex);
        AttachToRoot(sourceDoc, importedValue);
    }

    /// <summary>
    /// Copies the {@code ParentTree} entries of every indirect annotation in {@code /Annots}: the
    /// ones owned by its appearance streams and the one named by its own {@code /StructParent},
    /// which is renumbered on the imported annotation.
    /// </summary>
    private void CopyParentTreeEntry(COSDocument sourceDoc, COSDictionary sourceParentTree,
                                     COSArray annots)
    {
        if (annots == null)
        {
            return;
        }
        foreach (COSBase annotBase in annots)
        {
            // Direct annotation dictionaries have no key to find their imported copy with, so they
            // are skipped.
            if (!(annotBase is COSObject annotObject))
            {
                continue;
            }
            COSDictionary annot = annotObject.Resolve() as COSDictionary;
            if (annot == null)
            {
                continue;
            }
            // Appearance streams are processed even when the annotation itself has no
            // /StructParent.
            CopyAppearanceParentTreeEntries(sourceDoc, sourceParentTree, annot);
            int structParent = annot.GetInt(COSName.STRUCT_PARENT, -1);
            if (structParent < 0)
            {
                continue;
            }
            COSBase sourceValue = NumberTreeUtil.Lookup(sourceParentTree, structParent);
            if (sourceValue == null)
            {
                continue;
            }
            // The imported copy is found by the source key. If the annotation was not imported,
            // its entry is dropped and no index is used.
            COSObject imported = importer.GetImported(sourceDoc, annotObject.GetIndirectKey());
            COSBase importedAnnot = imported == null ? null : imported.Resolve();
            if (!(importedAnnot is COSDictionary))
            {
                continue;
            }
            COSBase importedValue = importer.ImportValue(sourceDoc, sourceValue);
            int mergedIndex = nextParentTreeIndex++;
            parentTreeNums.Add(COSInteger.Get(mergedIndex));
            parentTreeNums.Add(importedValue);
            ((COSDictionary) importedAnnot).SetInt(COSName.STRUCT_PARENT, mergedIndex);
            AttachToRoot(sourceDoc, importedValue);
        }
    }

    private void CopyXObjectParentTreeEntries(COSDocument sourceDoc, COSDictionary sourceParentTree,
                                              COSDictionary resources)
    {
        if (resources == null)
        {
            return;
        }
        COSDictionary xobjects = resources.GetDictionary(COSName.XOBJECT);
        if (xobjects == null)
        {
            return;
        }
        foreach (Map.Entry<COSName, COSBase> entry in xobjects.EntrySet())
        {
            CopyFormParentTreeEntry(sourceDoc, sourceParentTree, entry.GetValue());
        }
    }

    /// <summary>
    /// Copies the {@code ParentTree} entry of an indirect Form XObject onto its imported copy,
    /// then walks the Form XObjects it uses. Each Form XObject is visited once per source document.
    /// </summary>
    private void CopyFormParentTreeEntry(COSDocument sourceDoc, COSDictionary sourceParentTree, COSBase item)
    {
        // A direct Form XObject has no key for lookup in the importer, so it is skipped.
        if (!(item is COSObject))
        {
            return;
        }
        COSObjectKey key = ((COSObject) item).GetIndirectKey();
        Set<COSObjectKey> seen = visitedFormKeysByDocument.Get(sourceDoc);
        if (seen == null)
        {
            seen = new HashSet<COSObjectKey>();
            visitedFormKeysByDocument.Put(sourceDoc, seen);
        }
        // The key is marked before the subtype check. Non-form objects are therefore not resolved
        // twice, and cycles among forms end here.
        if (!seen.Add(key))
        {
            return;
        }
        COSBase resolvedForm = item.Resolve();
        if (!(resolvedForm is COSDictionary))
        {
            return;
        }
        COSDictionary formDict = (COSDictionary) resolvedForm;
        if (!COSName.FORM.GetName().Equals(formDict.GetNameAsString(COSName.SUBTYPE)))
        {
            return;
        }
        int structParents = formDict.GetInt(COSName.STRUCT_PARENTS, -1);
        if (structParents >= 0)
        {
            // The new index is written on the imported form. If the importer has no copy, the
            // entry is skipped, but nested forms are still walked below.
            COSObject imported = importer.GetImported(sourceDoc, key);
            COSBase importedForm = imported == null ? null : imported.Resolve();
            if (importedForm is COSDictionary)
            {
                CopyParentTreeEntry(sourceDoc, sourceParentTree, structParents,
                                (COSDictionary) importedForm);
            }
        }
        // Nested forms are walked whether or not this form owned an entry.
        CopyXObjectParentTreeEntries(sourceDoc, sourceParentTree, formDict.GetDictionary(COSName.RESOURCES));
    }

    private void CopyAppearanceParentTreeEntries(COSDocument sourceDoc, COSDictionary sourceParentTree,
                                                 COSDictionary annot)
    {
        COSDictionary appearance = annot.GetDictionary(COSName.AP);
        if (appearance == null)
        {
            return;
        }
        foreach (Map.Entry<COSName, COSBase> entry in appearance.EntrySet())
        {
            CopyAppearanceParentTreeEntries(sourceDoc, sourceParentTree, entry.GetValue());
        }
    }

    private void CopyAppearanceParentTreeEntries(COSDocument sourceDoc, COSDictionary sourceParentTree,
                                                 COSBase appearance)
    {
        COSBase value = appearance.Resolve();
        // The unresolved value is passed on so that CopyFormParentTreeEntry can read its indirect
        // key. Direct appearance streams, and streams whose /Subtype is not /Form, are therefore
        // skipped there.
        if (value is COSStream)
        {
            CopyFormParentTreeEntry(sourceDoc, sourceParentTree, appearance);
            return;
        }
        if (value is COSDictionary)
        {
            foreach (Map.Entry<COSName, COSBase> nested in ((COSDictionary) value).EntrySet())
            {
                CopyAppearanceParentTreeEntries(sourceDoc, sourceParentTree, nested.GetValue());
            }
        }
    }

    /// <summary>Records the merged keys of the page's imported indirect annotations, so object
    /// references to them survive the pruning in {@link #Finish()}.</summary>
    private void RegisterImportedAnnotations(COSDocument sourceDoc, COSArray annots)
    {
        if (annots == null)
        {
            return;
        }
        foreach (COSBase annotBase in annots)
        {
            if (annotBase is COSObject)
            {
                COSObjectKey key = ((COSObject) annotBase).GetIndirectKey();
                COSObject imported = importer.GetImported(sourceDoc, key);
                COSBase importedAnnot = imported == null ? null : imported.Resolve();
                if (importedAnnot is COSDictionary)
                {
                    // The key of the imported dictionary, not the source key, is recorded, because
                    // pruning compares against keys of objects in the output.
                    COSObjectKey importedKey = ((COSDictionary) importedAnnot).GetKey();
                    if (importedKey != null)
                    {
                        importedAnnotationKeys.Add(importedKey);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Prunes the merged tree, writes its {@code /IDTree} and {@code /ParentTreeNextKey} and
    /// returns the merged root, or {@code null} when no source contributed structure.
    /// </summary>
    public COSObject Finish()
    {
        // With no structured content merged, no root object is created and the caller gets null.
        if (mergedRoot == null)
        {
            return null;
        }
        // Pruning must run before WriteIdTree, because reachability for IDs is computed from the
        // pruned kids.
        PruneRootKids();
        WriteIdTree();
        mergedRoot.SetInt(COSName.PARENT_TREE_NEXT_KEY, nextParentTreeIndex);
        // The key assigned by importer.Allocate in EnsureMergedRoot identifies the root in the
        // output.
        return new COSObject(target, mergedRoot.GetKey(), mergedRoot);
    }

    private void RegisterDocument(COSDocument sourceDoc, COSDictionary sourceStructTreeRoot)
    {
        // HashSet.Add returns false for an already registered document, so the steps below run
        // once per source.
        if (!registeredDocuments.Add(sourceDoc))
        {
            return;
        }
        // The merged root must exist, with its key allocated, before that key is pre-registered on
        // the next lines.
        EnsureMergedRoot();
        COSObjectKey sourceRootKey = sourceStructTreeRoot.GetKey();
        if (sourceRootKey != null)
        {
            // Maps the source root onto the merged root, so that imported elements whose /P named
            // the old root now point at the shared one.
            importer.PreRegister(sourceDoc, sourceRootKey, new COSObject(target, mergedRoot.GetKey(), mergedRoot));
        }
        MergeRoleMap(sourceStructTreeRoot);
        CollectIdTreeEntries(sourceDoc, sourceStructTreeRoot);
    }

    private void EnsureMergedRoot()
    {
        if (mergedRoot != null)
        {
            return;
        }
        mergedRoot = new COSDictionary();
        mergedRoot.SetItem(COSName.TYPE, COSName.STRUCT_TREE_ROOT);
        rootKids = new COSArray();
        mergedRoot.SetItem(COSName.K, rootKids);
        COSDictionary parentTree = new COSDictionary();
        parentTree.SetItem(COSName.TYPE, COSName.PARENT_TREE);
        parentTreeNums = new COSArray();
        parentTree.SetItem(COSName.NUMS, parentTreeNums);
        mergedRoot.SetItem(COSName.PARENT_TREE, parentTree);
        // Gives the root its object key in the target, which is later used by PreRegister and
        // Finish.
        importer.Allocate(mergedRoot);
    }

    /// <summary>Adds the top-level ancestor of every imported structure element to the merged
    /// root's kids, once each.</summary>
    private void AttachToRoot(COSDocument sourceDoc, COSBase importedValue)
    {
        // A page or form entry is an array of elements indexed by MCID, while an annotation entry
        // is a single element. Null or non-dictionary slots are skipped below.
        List<COSBase> elements = importedValue.Resolve() is COSArray array
            ? array.ToList()
            : Collections.SingletonList<COSBase>(importedValue);
        foreach (COSBase element in elements)
        {
            COSBase resolved = element.Resolve();
            if (resolved is COSDictionary)
            {
                COSDictionary topElement = FindTopElement((COSDictionary) resolved);
                COSObjectKey key = topElement.GetKey();
                // Elements without a key, which are direct objects, are never attached. The
                // language is applied only on the first attachment.
                if (key != null && mergedKidKeys.Add(key))
                {
                    ApplyDocumentLanguage(topElement, sourceDoc);
                    rootKids.Add(new COSObject(target, key, topElement));
                }
            }
        }
    }

    private void ApplyDocumentLanguage(COSDictionary element, COSDocument sourceDoc)
    {
        // An element's own /Lang always wins over the source catalog's.
        if (element.ContainsKey(COSName.LANG))
        {
            return;
        }
        COSDictionary catalog = sourceDoc.GetCatalog();
        string language = catalog != null ? catalog.GetString(COSName.LANG) : null;
        // For example, with an output language "en-US" and a source catalog "de-DE", the element
        // gets "de-DE". A source that also says "en-US" leaves it unchanged.
        if (language != null && !language.Equals(documentLanguage))
        {
            element.SetString(COSName.LANG, language);
        }
    }

    private COSDictionary FindTopElement(COSDictionary element)
    {
        COSDictionary current = element;
        Set<COSDictionary> visited = Collections.NewSetFromMap<COSDictionary>(new IdentityHashMap<COSDictionary, bool?>());
        visited.Add(current);
        while (true)
        {
            // Follows /P upward. It stops when the parent is not a dictionary, is the merged root
            // itself, or was already seen in a cycle. For example, Span → P → Document → merged
            // root returns Document.
            COSBase parent = current.GetDictionaryObject(COSName.P);
            if (!(parent is COSDictionary) || ReferenceEquals(parent, mergedRoot) ||
                !visited.Add((COSDictionary) parent))
            {
                return current;
            }
            current = (COSDictionary) parent;
        }
    }

    private void MergeRoleMap(COSDictionary sourceStructTreeRoot)
    {
        COSDictionary sourceRoleMap = sourceStructTreeRoot.GetDictionary(COSName.ROLE_MAP);
        if (sourceRoleMap == null)
        {
            return;
        }
        COSDictionary mergedRoleMap = mergedRoot.GetDictionary(COSName.ROLE_MAP);
        if (mergedRoleMap == null)
        {
            mergedRoleMap = new COSDictionary();
            mergedRoot.SetItem(COSName.ROLE_MAP, mergedRoleMap);
        }
        foreach (Map.Entry<COSName, COSBase> entry in sourceRoleMap.EntrySet())
        {
            // The first source to define a role wins. If document A maps Heading to H1 and
            // document B maps Heading to P, the merged map keeps H1.
            if (!mergedRoleMap.ContainsKey(entry.GetKey()))
            {
                mergedRoleMap.SetItem(entry.GetKey(), entry.GetValue());
            }
        }
    }

    private void CollectIdTreeEntries(COSDocument sourceDoc, COSDictionary sourceStructTreeRoot)
    {
        COSDictionary idTree = sourceStructTreeRoot.GetDictionary(COSName.ID_TREE);
        if (idTree == null)
        {
            return;
        }
        // Only the /Names array directly on the ID tree dictionary is read.
        COSArray names = idTree.GetArray(COSName.NAMES);
        if (names == null)
        {
            return;
        }
        // Pairs are taken two at a time. The i + 1 bound drops a trailing unpaired element.
        for (int i = 0; i + 1 < names.Size(); i += 2)
        {
            pendingIdTreeEntries.Add(new object[] { sourceDoc, names.Get(i), names.Get(i + 1) });
        }
    }

    /// <summary>Writes the {@code /IDTree} entries whose imported element is still reachable from
    /// the merged root; an ID already taken by another source gets a prefix.</summary>
    private void WriteIdTree()
    {
        if (pendingIdTreeEntries.IsEmpty())
        {
            return;
        }
        Set<COSObjectKey> reachableKeys = CollectReachableElementKeys();
        Set<string> usedIds = new HashSet<string>();
        COSArray mergedNames = null;
        // Name tree keys must be in ascending order, so entries are ordered by their final ID text.
        System.Collections.Generic.SortedDictionary<string, COSBase[]> sortedNames =
            new System.Collections.Generic.SortedDictionary<string, COSBase[]>(System.StringComparer.Ordinal);
        foreach (object[] entry in pendingIdTreeEntries)
        {
            COSDocument sourceDoc = (COSDocument) entry[0];
            COSBase id = (COSBase) entry[1];
            COSBase value = (COSBase) entry[2];
            // Only indirect values can be matched to their imported copy, so direct ones are
            // dropped.
            if (!(value is COSObject))
            {
                continue;
            }
            COSObject imported = importer.GetImported(sourceDoc, ((COSObject) value).GetIndirectKey());
            COSObjectKey importedKey = imported != null ? imported.GetIndirectKey() : null;
            // IDs of elements that were never imported, or that were pruned away, are not written.
            if (importedKey == null || !reachableKeys.Contains(importedKey))
            {
                continue;
            }
            if (idTreeDictionary == null)
            {
                idTreeDictionary = new COSDictionary();
                mergedRoot.SetItem(COSName.ID_TREE, idTreeDictionary);
            }
            if (mergedNames == null)
            {
                mergedNames = new COSArray();
                idTreeDictionary.SetItem(COSName.NAMES, mergedNames);
            }
            string idText = ToIdText(id.Resolve());
            COSBase mergedId = id;
            // Uniqueness is by text across all sources, and within one source too. If two
            // documents both use "p1", the second becomes the string "dup-p1". The first keeps its
            // original ID object.
            if (usedIds.Contains(idText))
            {
                while (usedIds.Contains(idText))
                {
                    idText = DuplicateIdPrefix + idText;
                }
                mergedId = new COSString(idText);
            }
            usedIds.Add(idText);
            // The keys are already unique because of usedIds, so Add on the sorted dictionary
            // cannot meet a duplicate.
            sortedNames.Add(idText, new COSBase[] { mergedId, imported });
        }
        // When nothing was reachable, sortedNames is empty, so this loop never touches a null
        // mergedNames.
        foreach (System.Collections.Generic.KeyValuePair<string, COSBase[]> pair in sortedNames)
        {
            mergedNames.Add(pair.Value[0]);
            mergedNames.Add(pair.Value[1]);
        }
    }

    private Set<COSObjectKey> CollectReachableElementKeys()
    {
        Set<COSObjectKey> keys = new HashSet<COSObjectKey>();
        Deque<COSBase> pending = new ArrayDeque<COSBase>();
        // A depth-first walk that uses an explicit stack, starting from the pruned root kids.
        foreach (COSBase kid in rootKids.ToList())
        {
            pending.Push(kid);
        }
        while (!pending.IsEmpty())
        {
            COSBase node = pending.Pop().Resolve();
            if (!(node is COSDictionary))
            {
                continue;
            }
            COSDictionary element = (COSDictionary) node;
            COSObjectKey key = element.GetKey();
            // Elements with keys are visited only once, which ends cycles. Direct dictionaries are
            // walked each time they are met. MCIDs, which are integers, are skipped by the
            // dictionary check above.
            if (key != null && !keys.Add(key))
            {
                continue;
            }
            COSBase kids = element.GetDictionaryObject(COSName.K);
            if (kids is COSArray)
            {
                foreach (COSBase kid in (COSArray) kids)
                {
                    pending.Push(kid);
                }
            }
            else if (kids != null)
            {
                // A /K that is a single kid, not an array, is pushed as it is.
                pending.Push(kids);
            }
        }
        return keys;
    }

    private static string ToIdText(COSBase id)
    {
        if (!(id is COSString))
        {
            // Strings give their decoded text, and any other ID type falls back to ToString.
            return id.ToString();
        }
        return ((COSString) id).GetString();
    }

    private void PruneRootKids()
    {
        List<COSBase> kept = new ArrayList<COSBase>();
        // Iterates over a copy because rootKids is cleared and refilled afterwards.
        foreach (COSBase kid in rootKids.ToList())
        {
            COSBase resolved = kid.Resolve();
            if (resolved is COSDictionary && PruneElement((COSDictionary) resolved))
            {
                kept.Add(kid);
            }
        }
        // Refilled in place so that the root's /K still refers to this array.
        rootKids.Clear();
        foreach (COSBase kid in kept)
        {
            rootKids.Add(kid);
        }
    }

    /// <summary>
    /// Drops content references (MCIDs, {@code MCR} and {@code OBJR} kids) that point to pages or
    /// annotations outside the merged output, and elements left without kids by that. Returns
    /// whether the element stays.
    /// </summary>
    private bool PruneElement(COSDictionary element)
    {
        return PruneElement(element,
            new System.Collections.Generic.HashSet<COSDictionary>(System.Collections.Generic.ReferenceEqualityComparer.Instance));
    }

    private bool PruneElement(COSDictionary element, System.Collections.Generic.ISet<COSDictionary> ancestors)
    {
        COSBase kidsValue = element.GetDictionaryObject(COSName.K);
        // An element with no /K is kept as it is.
        if (kidsValue == null)
        {
            return true;
        }
        // A kid that cycles back to one of its ancestors is kept without being walked again.
        if (!ancestors.Add(element))
        {
            return true;
        }
        bool isArray = kidsValue is COSArray;
        List<COSBase> kids = isArray
            ? ((COSArray) kidsValue).ToList()
            : Collections.SingletonList<COSBase>(kidsValue);
        List<COSBase> kept = new ArrayList<COSBase>();
        foreach (COSBase kid in kids)
        {
            COSBase resolved = kid.Resolve();
            // A bare MCID has no page of its own, so it is judged by the nearest /Pg of the
            // element or its ancestors.
            if (resolved is COSInteger)
            {
                if (IsOnMergedPage(null, element))
                {
                    kept.Add(kid);
                }
            }
            else if (resolved is COSDictionary)
            {
                COSDictionary kidDict = (COSDictionary) resolved;
                string kidType = kidDict.GetNameAsString(COSName.TYPE);
                if (COSName.MCR.GetName().Equals(kidType) || COSName.OBJR.GetName().Equals(kidType))
                {
                    if (IsOnMergedPage(kidDict, element))
                    {
                        kept.Add(kid);
                    }
                }
                else if (PruneElement(kidDict, ancestors))
                {
                    kept.Add(kid);
                }
            }
        }
        // Removed after the children, so that a subtree reached from a sibling is still walked.
        ancestors.Remove(element);
        // An element that had kids but lost all of them is dropped. For example, a paragraph whose
        // MCIDs all lie on an uncopied page is removed.
        if (kept.IsEmpty() && !kids.IsEmpty())
        {
            return false;
        }
        // The array is rebuilt only when something was dropped. A single non-array kid that
        // survives needs no rewrite.
        if (isArray && kept.Size() != kids.Size())
        {
            COSArray prunedKids = new COSArray();
            foreach (COSBase kid in kept)
            {
                prunedKids.Add(kid);
            }
            element.SetItem(COSName.K, prunedKids);
        }
        return true;
    }

    private bool IsOnMergedPage(COSDictionary contentReference, COSDictionary element)
    {
        // An OBJR whose /Obj has a key is decided by that key alone. It may be an imported
        // annotation or a cloned page.
        if (contentReference != null &&
            COSName.OBJR.GetName().Equals(contentReference.GetNameAsString(COSName.TYPE)))
        {
            COSBase referenced = contentReference.GetDictionaryObject(COSName.OBJ);
            if (referenced is COSDictionary)
            {
                COSObjectKey referencedKey = ((COSDictionary) referenced).GetKey();
                if (referencedKey != null)
                {
                    return importedAnnotationKeys.Contains(referencedKey) || clonedPageKeys.Contains(referencedKey);
                }
            }
        }
        // An MCR's own /Pg takes precedence. Otherwise the nearest /Pg on the element chain is
        // used.
        COSBase page = contentReference != null ? contentReference.GetDictionaryObject(COSName.PG) : null;
        if (page == null)
        {
            page = FindPage(element);
        }
        if (!(page is COSDictionary))
        {
            // With no page found, the reference is kept.
            return true;
        }
        COSObjectKey pageKey = ((COSDictionary) page).GetKey();
        // A page dictionary without a key cannot be matched and is kept.
        return pageKey == null || clonedPageKeys.Contains(pageKey);
    }

    private COSBase FindPage(COSDictionary element)
    {
        COSDictionary current = element;
        Set<COSDictionary> visited = Collections.NewSetFromMap<COSDictionary>(new IdentityHashMap<COSDictionary, bool?>());
        // Walks up /P until a /Pg is found. It stops at the merged root, at a parent that is not a
        // dictionary, or at a repeat in a cycle.
        while (current != null && visited.Add(current))
        {
            COSBase page = current.GetDictionaryObject(COSName.PG);
            if (page != null)
            {
                return page;
            }
            COSBase parent = current.GetDictionaryObject(COSName.P);
            current = parent is COSDictionary && !ReferenceEquals(parent, mergedRoot) ? (COSDictionary) parent : null;
        }
        return null;
    }
}
