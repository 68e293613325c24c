/*
 * Collects source documents with optional page selections and builds one new document from them.
 * AddSource parses and registers each source, and the fluent setters record encryption, outline
 * merging, a language source and Info entries. MergeToBytes snapshots that configuration and
 * imports each selected page, in source order, under a fresh /Pages root. It merges structure
 * trees and, if enabled, outlines, and decides whether PDF/A and PDF/UA claims still hold across
 * all sources. It then balances the page tree, sweeps unreachable objects, encrypts if asked and
 * serialises the result. Merge writes those bytes to a stream or file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using RallaLix.Engine.Pdf.Cos;
using RallaLix.Engine.Pdf.Cos.Parser;
using RallaLix.Engine.Pdf.Cos.Security;
using RallaLix.Engine.Pdf.Cos.Util;
using RallaLix.Engine.Pdf.Cos.Writer;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Concurrent;
using RallaLix.Engine.Pdf.Merge.Internal;

namespace RallaLix.Engine.Pdf.Merge
{

public sealed class PdfMerger
{

    /// <summary>
    /// Upper bound on the children of each /Pages node that MakeTree builds when the root's page
    /// list is too long.
    /// </summary>
    public const int MAX_PAGE_TREE_KIDS = 10;

    /// <summary>
    /// The copy-on-write list and volatile fields let configuration calls run alongside a merge;
    /// MergeToBytes copies the list and reads each setting once.
    /// </summary>
    private readonly RallaLix.Java.Util.List<PdfMergeSource> sources = new CopyOnWriteArrayList<PdfMergeSource>();
    private volatile PdfEncryptor.Options encryption;
    private volatile bool mergeOutlines;
    /// <summary>
    /// -1 means no source is chosen; an index outside the source list is ignored at merge time.
    /// </summary>
    private volatile int languageSourceIndex = -1;
    private readonly RallaLix.Java.Util.Map<String, String> info = new ConcurrentHashMap<String, String>();

    public PdfMergeSource AddSource(sbyte[] pdfBytes)
    {
        return AddSource(pdfBytes, "");
    }

    public PdfMergeSource AddSource(sbyte[] pdfBytes, String password)
    {
        return AddLoaded(Parse(pdfBytes, password));
    }

    public PdfMergeSource AddSource(RallaLix.Java.Io.File pdfFile)
    {
        return AddSource(pdfFile, "");
    }

    public PdfMergeSource AddSource(RallaLix.Java.Io.File pdfFile, String password)
    {
        try
        {
            using (RallaLix.Java.Io.InputStream inputStream = new RallaLix.Java.Io.FileInputStream(pdfFile))
            {
                // The stream is closed by the using block once its bytes are read. A
                // PdfMergeException from parsing is not an IOException, so it passes through
                // unwrapped.
                return AddLoaded(Parse(ReadAll(inputStream), password));
            }
        }
        catch (IOException e)
        {
            throw new PdfMergeException("could not read source file " + pdfFile, e);
        }
    }

    public PdfMergeSource AddSource(RallaLix.Java.Io.InputStream pdfStream)
    {
        return AddSource(pdfStream, "");
    }

    public PdfMergeSource AddSource(RallaLix.Java.Io.InputStream pdfStream, String password)
    {
        // The caller's stream is read to its end but not closed here.
        return AddLoaded(Parse(ReadAll(pdfStream), password));
    }

    public PdfMerger EncryptOutput(String userPassword, String ownerPassword)
    {
        return EncryptOutput(new PdfEncryptor.Options().UserPassword(userPassword).OwnerPassword(ownerPassword));
    }

    public PdfMerger EncryptOutput(PdfEncryptor.Options options)
    {
        this.encryption = options;
        return this;
    }

    public PdfMerger MergeOutlines(bool enabled)
    {
        this.mergeOutlines = enabled;
        return this;
    }

    public PdfMerger Info(String key, String value)
    {
        // A null value is ignored, which leaves any earlier value for that key in place.
        if (value != null)
        {
            info.Put(key, value);
        }
        return this;
    }

    public PdfMerger LanguageFromSource(int sourceIndex)
    {
        this.languageSourceIndex = sourceIndex;
        return this;
    }

    private PdfMergeSource AddLoaded(COSDocument doc)
    {
        // Only an encrypted source that failed to open is rejected. The number shown is the
        // 1-based position the source would have taken.
        if (doc.IsEncrypted() && doc.GetEncryptionError() != null)
        {
            throw new PdfMergeException("source " + (sources.Size() + 1) + " is password-protected - pass its password to AddSource, or decrypt it first: " + RallaLix.Java.Lang.JThrowable.GetMessage(doc.GetEncryptionError()));
        }
        PdfMergeSource source = new PdfMergeSource(doc);
        sources.Add(source);
        return source;
    }

    public void Merge(RallaLix.Java.Io.OutputStream out_)
    {
        sbyte[] bytes = MergeToBytes();
        try
        {
            // The stream is written but not closed. The whole output is built before any write, so
            // a merge failure writes nothing.
            out_.Write(bytes);
        }
        catch (IOException e)
        {
            throw new PdfMergeException("could not write merged document", e);
        }
    }

    public void Merge(RallaLix.Java.Io.File outputFile)
    {
        sbyte[] bytes = MergeToBytes();
        try
        {
            using (RallaLix.Java.Io.OutputStream outputStream = new RallaLix.Java.Io.FileOutputStream(outputFile))
            {
                outputStream.Write(bytes);
            }
        }
        catch (IOException e)
        {
            throw new PdfMergeException("could not write " + outputFile, e);
        }
    }

    /// <summary>
    /// Rebalances a flat /Pages root whose kids exceed MAX_PAGE_TREE_KIDS. It groups them into
    /// intermediate /Pages nodes of up to ten children, level by level, until the root holds at
    /// most ten. With 25 pages, the first pass builds nodes counting 10, 10 and 5, which become the
    /// root's kids. With 250 pages, a second pass groups the 25 nodes into three with counts 100,
    /// 100 and 50. The root's /Count is left as the caller set it.
    /// </summary>
    private static void MakeTree(COSObjectImporter importer, COSObject pages, COSArray kids)
    {
        if (kids.Size() <= MAX_PAGE_TREE_KIDS)
        {
            return;
        }
        RallaLix.Java.Util.List<COSObject> current = new ArrayList<COSObject>();
        RallaLix.Java.Util.List<int?> currentCounts = new ArrayList<int?>();
        for (int i = 0; i < kids.Size(); i++)
        {
            // If any kid is a direct object, the tree is left flat before anything has been
            // changed.
            if (!(kids.Get(i) is COSObject))
            {
                return;
            }
            current.Add((COSObject)kids.Get(i));
            // Each leaf counts one page, and each node's count is the sum of its children's
            // counts.
            currentCounts.Add(1);
        }
        while (current.Size() > MAX_PAGE_TREE_KIDS)
        {
            RallaLix.Java.Util.List<COSObject> nextLevel = new ArrayList<COSObject>();
            RallaLix.Java.Util.List<int?> nextLevelCounts = new ArrayList<int?>();
            for (int start = 0; start < current.Size(); start += MAX_PAGE_TREE_KIDS)
            {
                int end = RallaLix.Java.Lang.JMath.Min(current.Size(), start + MAX_PAGE_TREE_KIDS);
                COSDictionary node = new COSDictionary();
                node.SetName(COSName.TYPE, COSName.PAGES);
                COSArray nodeKids = new COSArray();
                node.SetItem(COSName.KIDS, nodeKids);
                // Nodes are allocated as indirect objects so their children can point back to them
                // through /Parent.
                COSObject nodeRef = importer.Allocate(node);
                int count = 0;
                for (int i = start; i < end; i++)
                {
                    nodeKids.Add(current.Get(i));
                    ((COSDictionary)current.Get(i).GetObject()).SetItem(COSName.PARENT, nodeRef);
                    count += currentCounts.Get(i).Value;
                }
                node.SetInt(COSName.COUNT, count);
                nextLevel.Add(nodeRef);
                nextLevelCounts.Add(count);
            }
            current = nextLevel;
            currentCounts = nextLevelCounts;
        }
        // The root keeps only the top level of nodes, each re-parented to it.
        kids.Clear();
        foreach (COSObject child in (IEnumerable<COSObject>)current)
        {
            kids.Add(child);
            ((COSDictionary)child.GetObject()).SetItem(COSName.PARENT, pages);
        }
    }

    public sbyte[] MergeToBytes()
    {
        // Settings are read once here, so changes made during the merge do not affect it.
        RallaLix.Java.Util.List<PdfMergeSource> active = new ArrayList<PdfMergeSource>(sources);
        int langSource = languageSourceIndex;
        PdfEncryptor.Options enc = encryption;

        if (active.IsEmpty())
        {
            throw new PdfMergeException("merger has no source documents");
        }
        for (int si = 0; si < active.Size(); si++)
        {
            // Ensures that GetSelectedPageIndices below never finds an unset selection.
            active.Get(si).SelectAllPagesIfUnselected();
        }
        COSDocument merged = new COSDocument();
        merged.SetVersion(1.7f);
        COSObjectImporter importer = new COSObjectImporter(merged);
        StructureTreeMerger structureMerger = new StructureTreeMerger(importer);
        OutlineMerger outlineMerger = mergeOutlines ? new OutlineMerger(importer) : null;
        COSDictionary pagesDict = new COSDictionary();
        pagesDict.SetName(COSName.TYPE, COSName.PAGES);
        COSArray kids = new COSArray();
        pagesDict.SetItem(COSName.KIDS, kids);
        COSObject pagesRef = importer.Allocate(pagesDict);
        COSDictionary catalog = new COSDictionary();
        catalog.SetName(COSName.TYPE, COSName.CATALOG);
        catalog.SetItem(COSName.PAGES, pagesRef);
        COSObject catalogRef = importer.Allocate(catalog);
        merged.GetTrailer().SetItem(COSName.ROOT, catalogRef);

        int pageCount = 0;
        String language = null;
        // An explicit language source wins over all others. If its catalog has no /Lang, language
        // stays null and the loop falls back to the first source that has one.
        if (langSource >= 0 && langSource < active.Size())
        {
            COSDictionary srcCatalog = active.Get(langSource).GetDocument().GetCatalog();
            language = srcCatalog != null ? srcCatalog.GetString(COSName.LANG) : null;
            structureMerger.SetDocumentLanguage(language);
        }
        PdfConformance.Level pdfAVote = null;
        PdfConformance.Level pdfUaVote = null;
        bool pdfAOpen = true;
        bool pdfUaOpen = true;
        COSArray outputIntentsSource = null;
        COSDocument outputIntentsSourceDoc = null;
        String titleDetected = null;
        for (int si = 0; si < active.Size(); si++)
        {
            PdfMergeSource src = active.Get(si);
            COSDocument sourceDoc = src.GetDocument();
            COSDictionary sourceCat = sourceDoc.GetCatalog();
            if (sourceCat == null)
            {
                throw new PdfMergeException("source " + (si + 1) + " is not a valid PDF document");
            }
            COSDictionary sourceStructRoot = sourceCat.GetDictionary(COSName.STRUCT_TREE_ROOT);
            if (language == null)
            {
                language = sourceCat.GetString(COSName.LANG);
            }
            // A conformance claim survives only while every source reports the same detected
            // level. One source with no level, or a different one, closes it for good; for
            // example, sources detected as 2b, 2b and none close it.
            if (pdfAOpen)
            {
                PdfConformance.Level detected = PdfConformance.DetectPdfA(sourceDoc);
                pdfAOpen = detected != null && (pdfAVote == null || pdfAVote.Equals(detected));
                if (pdfAOpen && pdfAVote == null)
                {
                    pdfAVote = detected;
                }
            }
            if (pdfUaOpen)
            {
                PdfConformance.Level detected = PdfConformance.DetectPdfUa(sourceDoc);
                pdfUaOpen = detected != null && (pdfUaVote == null || pdfUaVote.Equals(detected));
                if (pdfUaOpen && pdfUaVote == null)
                {
                    pdfUaVote = detected;
                }
            }
            // Output intents and the title come from the first source that has them.
            if (outputIntentsSource == null)
            {
                outputIntentsSource = sourceCat.GetArray(COSName.OUTPUT_INTENTS);
                if (outputIntentsSource != null)
                {
                    outputIntentsSourceDoc = sourceDoc;
                }
            }
            if (titleDetected == null)
            {
                titleDetected = PdfConformance.DetectTitle(sourceDoc);
            }
            foreach (int pageIndex in src.GetSelectedPageIndices())
            {
                // pageIndex is zero-based, as stored in the selection.
                COSDictionary sourcePage = PageTree.FindPage(sourceCat, pageIndex);
                if (sourcePage == null)
                {
                    throw new PdfMergeException("source " + (si + 1) + " page " + (pageIndex + 1) + " is missing from the /Pages tree; document has " + src.GetPageCount() + " pages");
                }
                COSObject imported = Reference(importer, sourceDoc, sourcePage);
                COSDictionary importedPage = (COSDictionary)imported.Resolve();
                // Attributes inherited from the source /Pages nodes are set on the page while its
                // imported /Parent chain is still in place.
                foreach (string key in new[] { "Resources", "MediaBox", "CropBox", "Rotate" })
                {
                    if (importedPage.GetItem(key) == null)
                    {
                        importedPage.SetItem(key, PageAttributes.GetInherited(importedPage, key));
                    }
                }
                // Every page first hangs directly off the root; MakeTree may later move it under
                // an intermediate node.
                importedPage.SetItem(COSName.PARENT, pagesRef);
                kids.Add(imported);
                pageCount++;
                structureMerger.MergePage(sourceDoc, sourceStructRoot, sourcePage, importedPage);
            }
            // A source's outlines are appended after that source's pages, which keeps them in
            // source order.
            if (outlineMerger != null)
            {
                outlineMerger.MergeSource(sourceDoc, sourceCat);
            }
        }
        if (outlineMerger != null)
        {
            COSObject outlines = outlineMerger.Finish();
            if (outlines != null)
            {
                catalog.SetItem(COSName.OUTLINES, outlines);
            }
        }
        // The count is the total of all imported pages. It is set before MakeTree, which does not
        // change it.
        pagesDict.SetInt(COSName.COUNT, pageCount);
        MakeTree(importer, pagesRef, kids);
        if (language != null)
        {
            catalog.SetString(COSName.LANG, language);
        }
        COSObject structTreeRef = structureMerger.Finish();
        if (structTreeRef != null)
        {
            // MarkInfo /Marked is added only when a structure tree was produced.
            catalog.SetItem(COSName.STRUCT_TREE_ROOT, structTreeRef);
            COSDictionary marked = new COSDictionary();
            marked.SetBoolean(COSName.MARKED, true);
            catalog.SetItem(COSName.MARK_INFO, marked);
        }
        // A level whose conformance is 'A' is treated as needing a structure tree, so it is
        // claimed only when one was merged. A PDF/UA claim always needs one.
        bool pdfAActive = pdfAVote != null && string.Equals("A", pdfAVote.conformance, StringComparison.OrdinalIgnoreCase);
        bool xmpA = pdfAOpen && pdfAVote != null && (!pdfAActive || structTreeRef != null);
        bool xmpUa = pdfUaOpen && pdfUaVote != null && structTreeRef != null;
        if (xmpA || xmpUa)
        {
            COSStream metadata = new COSStream();
            metadata.SetName(COSName.TYPE, COSName.METADATA);
            metadata.SetName(COSName.SUBTYPE, COSName.XML);
            metadata.SetRawData(PdfConformance.BuildXmpPacket(xmpA ? pdfAVote : null, xmpUa ? pdfUaVote : null, titleDetected));
            catalog.SetItem(COSName.METADATA, importer.Allocate(metadata));
            // Output intents are copied only with a PDF/A claim, and they are imported from the
            // source they came from.
            if (xmpA && outputIntentsSource != null)
            {
                catalog.SetItem(COSName.OUTPUT_INTENTS, importer.ImportValue(outputIntentsSourceDoc, outputIntentsSource));
            }
            COSDictionary viewer = new COSDictionary();
            viewer.SetBoolean(COSName.DISPLAY_DOC_TITLE, true);
            catalog.SetItem(COSName.VIEWER_PREFERENCES, viewer);
        }
        if (!info.IsEmpty())
        {
            COSDictionary docInfo = new COSDictionary();
            foreach (RallaLix.Java.Util.Map.Entry<String, String> entry in (IEnumerable<RallaLix.Java.Util.Map.Entry<String, String>>)info.EntrySet())
            {
                docInfo.SetString(entry.GetKey(), entry.GetValue());
            }
            merged.GetTrailer().SetItem(COSName.INFO, importer.Allocate(docInfo));
        }
        // Sweeping runs once every reference is in place and before encryption.
        UnreachableObjectSweeper.Sweep(merged);
        if (enc != null)
        {
            try
            {
                PdfEncryptor.Encrypt(merged, enc);
            }
            catch (COSSecurityException e)
            {
                throw new PdfMergeException("could not encrypt merged document", e);
            }
        }
        try
        {
            return COSDocumentWriter.Write(merged);
        }
        catch (COSException e)
        {
            throw new PdfMergeException("could not write merged document", e);
        }
    }

    /// <summary>
    /// An indirect page is imported by its key. A direct page has its value copied and allocated as
    /// a new indirect object, so that /Kids can reference it.
    /// </summary>
    private static COSObject Reference(COSObjectImporter importer, COSDocument sourceDoc, COSDictionary page)
    {
        COSObjectKey key = page.GetKey();
        if (key != null)
        {
            return importer.ImportIndirect(sourceDoc, new COSObject(sourceDoc, key));
        }
        return importer.Allocate(importer.ImportValue(sourceDoc, page));
    }

    private static COSDocument Parse(sbyte[] bytes, String password)
    {
        try
        {
            // A null password is passed on as an empty one.
            return COSParser.Load(bytes, password == null ? "" : password);
        }
        catch (COSParseException e)
        {
            throw new PdfMergeException("could not parse source document", e);
        }
    }

    private static sbyte[] ReadAll(RallaLix.Java.Io.InputStream inputStream)
    {
        try
        {
            RallaLix.Java.Io.ByteArrayOutputStream buffer = new RallaLix.Java.Io.ByteArrayOutputStream();
            // Reads in 8 KB chunks until Read returns -1.
            sbyte[] chunk = new sbyte[8192];
            int read;
            while ((read = inputStream.Read(chunk)) != -1)
            {
                buffer.Write(chunk, 0, read);
            }
            return buffer.ToByteArray();
        }
        catch (IOException e)
        {
            throw new PdfMergeException("could not read source document", e);
        }
    }
}

}
