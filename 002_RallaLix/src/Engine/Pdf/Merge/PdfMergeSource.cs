/*
 * Wraps one parsed source document. It counts the pages once at construction and holds the page
 * selection, as zero-based indices, that the merger will copy. The selection is either set by
 * SelectPages or filled with every page by SelectAllPagesIfUnselected, which the merger runs
 * before reading it.
 */
using System;
using RallaLix.Engine.Pdf.Cos;
using RallaLix.Engine.Pdf.Cos.Util;

namespace RallaLix.Engine.Pdf.Merge
{

public sealed partial class PdfMergeSource
{

    private readonly RallaLix.Engine.Pdf.Cos.COSDocument doc;
    private readonly int pageCount;
    private volatile int[] selectedIndices;

    public PdfMergeSource(RallaLix.Engine.Pdf.Cos.COSDocument document)
    {
        this.doc = document;
        RallaLix.Engine.Pdf.Cos.COSDictionary catalog = document.GetCatalog();
        // A document without a catalog counts as having 0 pages.
        this.pageCount = catalog != null ? PageTree.CountPages(catalog) : 0;
    }

    public PdfMergeSource SelectPages(String pageRange)
    {
        // Parsing happens outside the lock, so an invalid range throws and leaves any earlier
        // selection intact.
        int[] parsed = PageRange.Parse(pageRange, pageCount);
        lock (this)
        {
            this.selectedIndices = parsed;
        }
        return this;
    }

    public RallaLix.Engine.Pdf.Cos.COSDocument GetDocument()
    {
        return doc;
    }

    public int GetPageCount()
    {
        return pageCount;
    }
    public void SelectAllPagesIfUnselected()
    {
        lock (this)
        {
            // An explicit selection is never overwritten here.
            if (selectedIndices != null)
            {
                return;
            }
            int[] all = new int[pageCount];
            for (int i = 0; i < pageCount; i++)
            {
                all[i] = i;
            }
            selectedIndices = all;
        }
    }

    public int[] GetSelectedPageIndices()
    {
        if (selectedIndices == null)
        {
            throw new PdfMergeException("source page selection was not finalised - internal error");
        }
        return selectedIndices;
    }
}

}
