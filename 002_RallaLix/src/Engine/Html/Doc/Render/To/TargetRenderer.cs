/*
 * Builds the renderer tree for a parsed document and answers the page-geometry questions that
 * concrete renderers ask while laying it out. BuildRenderTree walks the element tree recursively.
 * It asks a factory for one renderer per element and moves table parts that end up outside a
 * table. It also files page markup (watermarks, backgrounds, headers, footers, footnotes, endnotes
 * and captions) into the lists held in the fields. The size, margin, markup and footnote lookups
 * that follow then work from those lists, the per-range page formats and margins, and the ordered
 * page-break offsets in pageBreaks. Footnote page assignments are mutable state, which
 * GetFootnotes writes and ResetFootnotePageAssignments clears.
 */
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Parser;
using RallaLix.Engine.Util;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Doc.Render.To;

/// <summary>Abstract base for all document renderers (PDF, image, etc.).</summary>
public abstract class TargetRenderer
{
    // -----------------------------------------------------------------------
    // Fields
    // -----------------------------------------------------------------------

    protected internal BoxRenderer rootRenderer;
    /// <summary>
    /// Set during BuildRenderTree when the element being built is the document's table-of-contents
    /// table.
    /// </summary>
    protected internal TableRenderer tocRenderer;
    /// <summary>
    /// Becomes true once any conditional page-break renderer is built; nothing in this class sets
    /// it back to false.
    /// </summary>
    protected internal bool hasConditionalPageBreaks = false;
    protected internal int width = 0;
    protected internal int type;
    protected internal string scope;
    /// <summary>
    /// Known page breaks, searched by vertical offset. GetPreviousFormatChangingPageBreak,
    /// GetDistanceToKnownPageBreak and GetPageNumberByOffset stop at the first entry whose offset
    /// exceeds the query, so they rely on ascending offset order. When this is null,
    /// GetKnownPageBreaks falls back to the root renderer's context.
    /// </summary>
    public ArrayList<Context.PageBreakRef> pageBreaks;
    protected internal string authorName;
    protected internal string documentTitle;
    protected internal int initialPageNumber;
    /// <summary>
    /// Keys are page-range strings tested with Commons.PageInRange; the first matching entry found
    /// while iterating wins.
    /// </summary>
    protected internal HashMap<string, PageSize> pageFormats;
    protected internal HashMap<string, PageMargins> pageMargins;
    /// <summary>
    /// The six markup lists are created lazily by BuildRenderTree, so null means no markup of that
    /// kind was found.
    /// </summary>
    protected internal ArrayList<PageMarkupRenderer> watermarks;
    protected internal ArrayList<PageMarkupRenderer> backgrounds;
    protected internal ArrayList<PageMarkupRenderer> headers;
    protected internal ArrayList<PageMarkupRenderer> footers;
    protected internal ArrayList<PageMarkupRenderer> footnotes;
    protected internal ArrayList<PageMarkupRenderer> endnotes;
    /// <summary>
    /// When several captions of a kind appear, the one built last is kept.
    /// </summary>
    protected internal PageMarkupRenderer footnoteCaption;
    protected internal PageMarkupRenderer endnoteCaption;
    protected internal HashMap<string, string> userMetadata;
    protected internal Constants.ErrorPolicy? errorPolicy;
    protected internal Vector<StatusMessage> statusMessages = null;
    public ProgressMeter progressMeter;
    public int actualNumberOfPages = 0;

    // -----------------------------------------------------------------------
    // Abstract method
    // -----------------------------------------------------------------------

    public abstract RStatus Render(Document doc, PD4ML pd4ml, int containerWidth, OutputStream os);

    // -----------------------------------------------------------------------
    // Public / protected accessors
    // -----------------------------------------------------------------------

    public virtual BoxRenderer GetRootRenderer()
    {
        return rootRenderer;
    }

    public virtual void SetAuthorName(string authorName)
    {
        this.authorName = authorName;
    }

    public virtual void SetDocumentTitle(string documentTitle)
    {
        this.documentTitle = documentTitle;
    }

    public virtual void SetCustomMetadataRecords(HashMap<string, string> metadata)
    {
        // Keeps a new map built from the caller's records rather than the caller's instance; null
        // clears the records.
        userMetadata = metadata == null ? null : new HashMap<string, string>(metadata);
    }

    // -----------------------------------------------------------------------
    // Protected helpers
    // -----------------------------------------------------------------------

    protected internal virtual Renderer BuildRenderTree(Element element, bool flag, Renderer parent,
        Renderer grandParent, RendererFactory factory, TargetRenderContext ctx, Document doc)
    {
        // The factory may return null for an element that gets no renderer. Returning null tells
        // the recursive caller to retry that element under the grandparent.
        Renderer renderer = factory.ForElement(element, parent);
        if (renderer == null)
            return null;

        Renderer renderer1 = null;
        // Endnotes and the endnote caption are not attached where they occur; they are appended to
        // the body once the body's subtree is finished.
        if (parent != null && parent is BoxRenderer
            && renderer.GetElement().GetTag() != HtmlConstants.ENDNOTE
            && renderer.GetElement().GetTag() != HtmlConstants.ENDNOTECAPTION)
        {
            // A null result means the parent refused the child. A non-null result may be a
            // different renderer, which then replaces the one the factory made.
            Renderer child = ((BoxRenderer)parent).AddChild(renderer);
            if (child != null)
            {
                renderer = child;
            }
            else
            {
                // A table part that its parent refused is rebuilt as an ordinary renderer: a cell
                // becomes a block, and a row, section or caption becomes plain content. Both keep
                // the original's AWT setting.
                if (renderer is TableCellRenderer)
                    renderer = new BlockRenderer(element).SetUseAwt(renderer.IsUseAwt());
                else if (renderer is TableRowRenderer || renderer is TableSectionRenderer || renderer is TableCaptionRenderer)
                    renderer = new ContentRenderer(element, renderer.IsUseAwt());

                // adjust parent
                if (parent is TableCellRenderer)
                {
                    // renderer1 remembers the table part that was the intended parent, so that the
                    // element's children still go into it. The relocated renderer is then moved up
                    // within its new parent.
                    renderer1 = parent;
                    // Climbs to the parent of the owning table, or to the container's own parent
                    // when the part has no table.
                    parent = ParentOf((Renderer)((TableCellRenderer)parent).Table(), parent);
                }
                else if (parent is TableRowRenderer)
                {
                    renderer1 = parent;
                    parent = ParentOf((Renderer)((TableRowRenderer)parent).Table(), parent);
                }
                else if (parent is TableSectionRenderer)
                {
                    renderer1 = parent;
                    parent = ParentOf((Renderer)((TableSectionRenderer)parent).Table(), parent);
                }
                else if (parent is TableCaptionRenderer)
                {
                    renderer1 = parent;
                    // A caption's parent is the table, so two steps up reach the table's
                    // container.
                    parent = ((TableCaptionRenderer)parent).GetParent().GetParent();
                }
                else if (parent is TableRenderer)
                {
                    renderer1 = parent;
                    parent = ((TableRenderer)parent).GetParent();
                }

                // With no ancestor above the table, the original table part is used as the parent
                // after all.
                if (parent == null)
                    parent = renderer1;

                // If the box can name a more suitable parent for this renderer, that parent is
                // used and renderer1 is dropped. Children then go to the renderer itself, and no
                // move-up is done.
                BoxRenderer parentRenderer = parent is BoxRenderer ? ((BoxRenderer)parent).FindParentRenderer(renderer) : null;
                if (parentRenderer != null)
                {
                    parent = parentRenderer;
                    renderer1 = null;
                }

                renderer.SetParent((BoxRenderer)parent);
                BoxRenderer parentBox = (BoxRenderer)parent;
                Renderer added = parentBox.AddChild(renderer);
                // The move-up applies only when the renderer was displaced out of a table part and
                // no better parent was found.
                if (renderer1 != null)
                    parentBox.MoveChildUp(added);
            }
        }

        // Recorded so that layout knows the tree holds page breaks whose effect depends on
        // position.
        if (renderer is PageBreakRenderer && ((PageBreakRenderer)renderer).IsConditional())
            hasConditionalPageBreaks = true;

        if (element == doc.GetTocTable())
            tocRenderer = (TableRenderer)renderer;

        // A markup renderer is filed by its element's tag. The tags are tested independently, so
        // one renderer lands in every list whose tag matches.
        if (renderer is PageMarkupRenderer)
        {
            object tag = renderer.GetElement().GetTag();
            if (tag == HtmlConstants.WATERMARK)
            {
                if (watermarks == null)
                    watermarks = new ArrayList<PageMarkupRenderer>();
                watermarks.Add((PageMarkupRenderer)renderer);
            }
            if (tag == HtmlConstants.PAGE_BACKGROUND)
            {
                if (backgrounds == null)
                    backgrounds = new ArrayList<PageMarkupRenderer>();
                backgrounds.Add((PageMarkupRenderer)renderer);
            }
            if (tag == HtmlConstants.PAGE_HEADER)
            {
                if (headers == null)
                    headers = new ArrayList<PageMarkupRenderer>();
                headers.Add((PageMarkupRenderer)renderer);
            }
            if (tag == HtmlConstants.PAGE_FOOTER)
            {
                if (footers == null)
                    footers = new ArrayList<PageMarkupRenderer>();
                footers.Add((PageMarkupRenderer)renderer);
            }
            if (tag == HtmlConstants.FOOTNOTE)
            {
                if (footnotes == null)
                    footnotes = new ArrayList<PageMarkupRenderer>();
                footnotes.Add((PageMarkupRenderer)renderer);
            }
            // Endnotes are kept unique by element identity, so building the same endnote element
            // twice adds it only once.
            if (tag == HtmlConstants.ENDNOTE)
            {
                bool found = false;
                if (endnotes == null)
                {
                    endnotes = new ArrayList<PageMarkupRenderer>();
                }
                else
                {
                    var it = endnotes.Iterator();
                    while (it.HasNext())
                    {
                        if (renderer.GetElement() == it.Next().GetElement())
                        {
                            found = true;
                            break;
                        }
                    }
                }
                if (!found)
                    endnotes.Add((PageMarkupRenderer)renderer);
            }
            if (tag == HtmlConstants.FOOTNOTECAPTION)
                footnoteCaption = (PageMarkupRenderer)renderer;
            if (tag == HtmlConstants.ENDNOTECAPTION)
                endnoteCaption = (PageMarkupRenderer)renderer;
        }

        // Children are attached to renderer1 when the current renderer was relocated out of a
        // table part, and to the new renderer otherwise. A child that yields no renderer there is
        // retried with the parent as both parent and grandparent.
        if (element is BranchElement)
        {
            var children = ((BranchElement)element).GetChildrenFlow(null, ctx);
            var it = children.Iterator();
            while (it.HasNext())
            {
                var child = it.Next();
                if (BuildRenderTree(child, flag, renderer1 != null ? renderer1 : renderer, parent, factory, ctx, doc) == null)
                    BuildRenderTree(child, flag, parent, parent, factory, ctx, doc);
            }
            // EndOfTable is called only after all rows and cells have been built into the table.
            if (renderer != null && renderer.IsTable())
                ((TableRenderer)renderer).EndOfTable();
        }

        // The body's subtree is complete at this point, so every endnote collected inside it can
        // be appended. The caption goes first, then the endnotes in collection order, added to
        // both the body element and its renderer. This changes the document tree as well as the
        // renderer tree.
        if (renderer != null && renderer.GetElement() != null
            && renderer.GetElement().GetTag() == HtmlConstants.BODY
            && endnotes != null)
        {
            if (endnoteCaption != null)
            {
                renderer.GetElement().AddChild(endnoteCaption.GetElement());
                endnoteCaption.GetElement().SetParent((BranchElement)renderer.GetElement());
                ((BoxRenderer)renderer).AddChild((Renderer)endnoteCaption);
            }
            foreach (var endnote in endnotes)
            {
                renderer.GetElement().AddChild(endnote.GetElement());
                endnote.GetElement().SetParent((BranchElement)renderer.GetElement());
                ((BoxRenderer)renderer).AddChild((Renderer)endnote);
            }
        }

        return renderer;
    }

    /// <summary>
    /// Returns the last break at or before the offset that changes page format. Such a break resets
    /// earlier format changes, sets a new format, sets a positive width, or rotates the page.
    /// Example: breaks at 100 (new format), 300 (plain) and 500, with from = 400. The break at 100
    /// is kept, the break at 300 leaves it unchanged, and the break at 500 ends the loop, so the
    /// break at 100 is returned.
    /// </summary>
    protected internal virtual Context.PageBreakRef GetPreviousFormatChangingPageBreak(int from)
    {
        if (pageBreaks == null)
            return null;

        Context.PageBreakRef prev = null;
        foreach (var pb in pageBreaks)
        {
            if (pb.GetOffset() > from)
                return prev;

            // The width is evaluated against a base of 1 only to test whether a positive width was
            // given.
            prev = (pb.resetPageFormatChanges
                || pb.newFormat != null
                || (pb.newWidth != null && pb.newWidth.ComputeValue(1f, pb.originator == null ? null : pb.originator.GetElement()) > 0f)
                || pb.rotatePage)
                ? pb
                : prev;
        }
        return prev;
    }

    /// <summary>
    /// Distance from the offset to the next known break, capped at maxPageHeight when that is
    /// positive. Example: breaks at 800 and 2500 with maxPageHeight 1000. From 100 the result is
    /// 700; from 900 it is 1600, capped to 1000. With no later break, or no break list, the result
    /// is maxPageHeight itself.
    /// </summary>
    protected internal virtual int GetDistanceToKnownPageBreak(int from, int pageNum, int maxPageHeight)
    {
        int dist = int.MinValue;
        if (pageBreaks != null)
        {
            foreach (var pb in pageBreaks)
            {
                int offset = pb.GetOffset();
                if (offset > from)
                {
                    dist = offset - from;
                    if (dist > maxPageHeight && maxPageHeight > 0)
                        dist = maxPageHeight;
                    break;
                }
            }
            if (dist == int.MinValue)
                dist = maxPageHeight;
        }
        else
        {
            dist = maxPageHeight;
        }
        return dist;
    }

    /// <summary>
    /// Returns the usable width in layout units. Unrotated, it is the content-area width divided by
    /// scale, less 0.5 before integer conversion. For example, 540 / 2 = 270 becomes 269.5 before
    /// ToInt. Rotated, the page's vertical extent becomes the width, so header, footer and footnote
    /// heights are taken from it instead.
    /// </summary>
    protected internal virtual int GetPageWidth(int pageNum, int maxPage, PageSize newPageSize, int y, int topMargin,
        float scale, bool rotate, TargetRenderContext context)
    {
        PageSize pageFormat = newPageSize != null ? newPageSize : GetPageFormat(pageNum, maxPage);
        PageMargins pageMargins2 = GetPageMargins(pageNum, maxPage);
        if (!rotate)
        {
            return JMath.Max(0, JavaCast.ToInt(GetContentAreaWidth(pageFormat, pageMargins2) / scale - 0.5f));
        }
        else
        {
            PageMarkupRenderer pageHeader = GetPageHeader(pageNum, maxPage, y, topMargin);
            PageMarkupRenderer pageFooter = GetPageFooter(pageNum, maxPage, y, topMargin);
            int width = JavaCast.ToInt((pageFormat.height - pageMargins2.top - pageMargins2.bottom) / scale - 0.5f);
            int headerHeight = GetHeaderHeight(pageHeader);
            int footerHeight = GetFooterHeight(pageFooter);
            PageMarkupRenderer fnCaptionWithWitdh = GetFootnoteCaption();
            List<PageMarkupRenderer> fnsWithWitdh = GetFootnotes(pageNum, context, fnCaptionWithWitdh, width, headerHeight, footerHeight);

            if (pageHeader != null)
            {
                // A markup height of 0 means the header has not been measured yet, so it is laid
                // out in the Special phase and read again.
                int height = pageHeader.GetMarkupHeight();
                if (height == 0)
                {
                    pageHeader.Layout(Renderer.ReflowPhase.Special);
                    height = pageHeader.GetMarkupHeight();
                }
                width -= height;
            }
            // The footer is subtracted only when its current height is below the remaining width.
            if (pageFooter != null && pageFooter.GetMarkupHeight() < width)
            {
                int height = pageFooter.GetMarkupHeight();
                if (height == 0)
                {
                    pageFooter.Layout(Renderer.ReflowPhase.Special);
                    height = pageFooter.GetMarkupHeight();
                }
                width -= height;
            }
            // Footnotes are subtracted only while some width remains; the final Max clamps any
            // negative result to 0.
            if (fnsWithWitdh != null && !fnsWithWitdh.IsEmpty() && width > 0)
                width -= GetFootnotesHeight(context, fnCaptionWithWitdh, fnsWithWitdh);

            return JMath.Max(0, width);
        }
    }

    protected internal virtual float GetContentAreaWidth(PageSize pageSize, PageMargins pageMargins)
    {
        return pageSize.width - pageMargins.left - pageMargins.right;
    }

    /// <summary>
    /// Unrotated pages lose the header, footer and footnote heights from the margin-reduced height.
    /// Rotated pages return the margin-reduced page width, with no markup deducted.
    /// </summary>
    protected internal virtual int GetPageHeight(int pageNum, int maxPage, PageSize newPageFormat, int y,
        int topMargin, float scale, bool rotate, bool footnotesReady, TargetRenderContext context)
    {
        PageSize pageFormat = newPageFormat != null ? newPageFormat : GetPageFormat(pageNum, maxPage);
        PageMargins pageMargins2 = GetPageMargins(pageNum, maxPage);
        if (rotate)
        {
            return JMath.Max(0, JavaCast.ToInt((pageFormat.width - pageMargins2.left - pageMargins2.right) / scale));
        }
        else
        {
            PageMarkupRenderer localPageHeader = GetPageHeader(pageNum, maxPage, y, topMargin);
            PageMarkupRenderer localPageFooter = GetPageFooter(pageNum, maxPage, y, topMargin);
            int pageHeight = JavaCast.ToInt((pageFormat.height - pageMargins2.top - pageMargins2.bottom) / scale);
            int headerHeight = GetHeaderHeight(localPageHeader);
            int footerHeight = GetFooterHeight(localPageFooter);
            PageMarkupRenderer fnCaption = GetFootnoteCaption();
            List<PageMarkupRenderer> fns = GetFootnotes(pageNum, context, fnCaption, pageHeight, headerHeight, footerHeight);
            int fnHeight = 0;
            if (fns != null && !fns.IsEmpty() && pageHeight > 0)
                fnHeight = GetFootnotesHeight(context, fnCaption, fns);
            // When the header, footer and footnotes together would fill the page, the header and
            // footer are dropped but the footnotes stay. Example: page 1000, header 100, footer
            // 100, footnotes 850. The total of 1050 is at least 1000, so the result is 1000 − 850
            // = 150.
            if (MarkupLeavesNoRoom(headerHeight, footerHeight, fnHeight, pageHeight))
            {
                headerHeight = 0;
                footerHeight = 0;
            }
            pageHeight -= fnHeight + headerHeight + footerHeight;
            return JMath.Max(0, pageHeight);
        }
    }

    /// <summary>
    /// Sums the heights of the given footnotes, plus the caption's height when the list is not
    /// empty. Any item whose height is still 0 is laid out in the Special phase first.
    /// </summary>
    protected internal virtual int GetFootnotesHeight(Context context, PageMarkupRenderer footnoteCaption,
        List<PageMarkupRenderer> footnotes)
    {
        int height = 0;
        if (footnotes != null && !footnotes.IsEmpty())
        {
            if (footnoteCaption != null)
            {
                int h = footnoteCaption.GetMarkupHeight();
                if (h == 0)
                {
                    footnoteCaption.Layout(Renderer.ReflowPhase.Special);
                    h = footnoteCaption.GetMarkupHeight();
                }
                height += h;
            }
            foreach (var footnote in footnotes)
            {
                int h = footnote.GetMarkupHeight();
                if (h == 0)
                {
                    footnote.Layout(Renderer.ReflowPhase.Special);
                    h = footnote.GetMarkupHeight();
                }
                height += h;
            }
        }
        return height;
    }

    /// <summary>
    /// Height of the header, footer and footnotes for a page. Unlike GetPageHeight, it never drops
    /// the header and footer when they leave no room.
    /// </summary>
    protected internal virtual int GetMarkupAreaHeight(TargetRenderContext context, int pageNum, int maxPage,
        int y, int topMargin, int pageHeight)
    {
        PageMarkupRenderer pageHeader = GetPageHeader(pageNum, maxPage, y, topMargin);
        PageMarkupRenderer pageFooter = GetPageFooter(pageNum, maxPage, y, topMargin);
        int height = GetHeaderFooterHeight(pageHeader, pageFooter);
        PageMarkupRenderer fnCaption = GetFootnoteCaption();
        int headerHeight = GetHeaderHeight(pageHeader);
        int footerHeight = GetFooterHeight(pageFooter);
        List<PageMarkupRenderer> fns = GetFootnotes(pageNum, context, fnCaption, pageHeight, headerHeight, footerHeight);
        if (fns != null && !fns.IsEmpty())
            height += GetFootnotesHeight(context, fnCaption, fns);
        return height;
    }

    protected internal static bool MarkupLeavesNoRoom(int headerHeight, int footerHeight, int footnotesHeight, float pageHeight)
    {
        // Needs a header or footer to exist, since only those can be dropped. Example: header 60,
        // footer 40 and footnotes 900 on a 1000 page give true; footnotes alone of 2000 give
        // false.
        return headerHeight + footerHeight > 0 && headerHeight + footerHeight + footnotesHeight >= pageHeight;
    }

    public virtual int GetHeaderFooterHeight(PageMarkupRenderer pageHeader, PageMarkupRenderer pageFooter)
    {
        return GetHeaderHeight(pageHeader) + GetFooterHeight(pageFooter);
    }

    /// <summary>
    /// A markup whose measured height is really 0 is laid out again on every call, because 0 also
    /// marks "not yet measured".
    /// </summary>
    public virtual int GetHeaderHeight(PageMarkupRenderer pageHeader)
    {
        int height = 0;
        if (pageHeader != null)
        {
            int h = pageHeader.GetMarkupHeight();
            if (h == 0)
            {
                pageHeader.Layout(Renderer.ReflowPhase.Special);
                h = pageHeader.GetMarkupHeight();
            }
            height = h;
        }
        return height;
    }

    public virtual int GetFooterHeight(PageMarkupRenderer pageFooter)
    {
        int height = 0;
        if (pageFooter != null)
        {
            int h = pageFooter.GetMarkupHeight();
            if (h == 0)
            {
                pageFooter.Layout(Renderer.ReflowPhase.Special);
                h = pageFooter.GetMarkupHeight();
            }
            height = h;
        }
        return height;
    }

    protected internal virtual int GetPageMarkupHeight(TargetRenderContext context, int maxPage, int pageHeight)
    {
        return GetMarkupAreaHeight(context, maxPage, 1, 0, 0, pageHeight);
    }

    protected internal virtual PageSize GetPageFormat(int pageNum, int maxPage)
    {
        return GetPageFormat(pageNum, maxPage, pageFormats);
    }

    /// <summary>
    /// Returns A4 when no formats are configured or when no range key matches the page.
    /// </summary>
    public static PageSize GetPageFormat(int pageNum, int maxPage, HashMap<string, PageSize> pageFormats)
    {
        if (pageFormats == null)
            return PageSize.A4;

        foreach (var entry in pageFormats.EntrySet())
        {
            if (RallaLix.Engine.Util.Commons.PageInRange(pageNum, maxPage, entry.GetKey()))
                return entry.GetValue();
        }
        return PageSize.A4;
    }

    protected internal virtual PageMargins GetPageMargins(int pageNum, int maxPage)
    {
        // Image targets default to zero margins; other targets use the standard default. A
        // configured range that matches the page overrides either default.
        PageMargins result = this is ImageTargetRenderer
            ? new PageMargins(0f, 0f, 0f, 0f)
            : PageMargins.DEFAULT_PAGE_MARGINS;

        if (pageMargins == null)
            return result;

        foreach (var entry in pageMargins.EntrySet())
        {
            if (RallaLix.Engine.Util.Commons.PageInRange(pageNum, maxPage, entry.GetKey()))
                return entry.GetValue();
        }
        return result;
    }

    /// <summary>
    /// Two passes pick one markup for the page. The first pass uses markup without the global
    /// attribute. Without a pages attribute, the last one starting at or above y (less topMargin)
    /// wins, and the first one starting below y is remembered. With a pages attribute, a markup
    /// must also match the page range. In the second pass, a matching global markup overrides
    /// everything, and the last one wins.
    /// </summary>
    private PageMarkupRenderer SelectMarkup(ArrayList<PageMarkupRenderer> cfg, int pageNum, int maxPage, int y, int topMargin)
    {
        if (cfg == null)
            return null;

        PageMarkupRenderer result = null;
        PageMarkupRenderer firstBelow = null;
        foreach (var handler in cfg)
        {
            if (handler.GetElement().Style().GetAttributeValue(MarkupStyleKeys.Global(), null) == null)
            {
                string pg = handler.GetElement().Style().GetAttributeValue(MarkupStyleKeys.Pages(), null);
                int pos = handler.GetAbsVerticalPosition();
                if (pg == null)
                {
                    // Example with headers at 0 and 2000, topMargin 0 and no pages attribute. At y
                    // = 1500 the first header is chosen; at y = 2100 the second one is.
                    if (pos - topMargin <= y)
                        result = handler;
                    else if (firstBelow == null)
                        firstBelow = handler;
                }
                else if (RallaLix.Engine.Util.Commons.PageInRange(pageNum, maxPage, pg) && pos - topMargin <= y)
                {
                    result = handler;
                }
            }
        }

        // If nothing starts above y, the first markup below y is still used when it begins before
        // this page's bottom.
        if (result == null && firstBelow != null && firstBelow.GetAbsVerticalPosition() - topMargin < GetPageBottom(y))
            result = firstBelow;

        foreach (var handler in cfg)
        {
            if (handler.GetElement().Style().GetAttributeValue(MarkupStyleKeys.Global(), null) != null)
            {
                string pg = handler.GetElement().Style().GetAttributeValue(MarkupStyleKeys.Pages(), null);
                if (RallaLix.Engine.Util.Commons.PageInRange(pageNum, maxPage, pg))
                    result = handler;
            }
        }

        return result;
    }

    /// <summary>
    /// The page bottom starts at y plus the target page height, or int.MaxValue without a target
    /// context. It is then lowered to the nearest known break after y. Breaks raised by the root
    /// renderer count only when attached to top. Example: y = 1000 and page height 800 give 1800; a
    /// break at 1500 lowers it to 1500.
    /// </summary>
    protected internal virtual int GetPageBottom(int y)
    {
        Context ctx = rootRenderer == null ? null : rootRenderer.GetContext();
        int pageBottom = ctx is TargetRenderContext
            ? y + ((TargetRenderContext)ctx).targetPageHeight
            : int.MaxValue;
        List<Context.PageBreakRef> breaks = GetKnownPageBreaks();
        if (breaks != null)
        {
            foreach (var pb in breaks)
            {
                if (pb.originator != rootRenderer || pb.attachedToTop)
                {
                    int offset = pb.GetOffset();
                    if (offset > y)
                        pageBottom = JMath.Min(pageBottom, offset);
                }
            }
        }
        return pageBottom;
    }

    protected internal virtual List<Context.PageBreakRef> GetKnownPageBreaks()
    {
        Context ctx = rootRenderer == null ? null : rootRenderer.GetContext();
        return pageBreaks == null && ctx != null ? ctx.pageBreaks : pageBreaks;
    }

    /// <summary>
    /// Returns every markup whose pages attribute matches, whatever its position, and an empty list
    /// rather than null when none are configured.
    /// </summary>
    private List<PageMarkupRenderer> SelectMarkupsForPage(ArrayList<PageMarkupRenderer> cfg, int pageNum, int y, int topMargin, int maxPage)
    {
        ArrayList<PageMarkupRenderer> result = new ArrayList<PageMarkupRenderer>();
        if (cfg == null)
            return result;

        foreach (var handler in cfg)
        {
            string pg = handler.GetElement().Style().GetAttributeValue(MarkupStyleKeys.Pages(), null);
            if (RallaLix.Engine.Util.Commons.PageInRange(pageNum, maxPage, pg))
                result.Add(handler);
        }
        return result;
    }

    protected internal virtual PageMarkupRenderer GetPageBackground(int pageNum, int maxPage, int y, int topMargin)
    {
        return SelectMarkup(backgrounds, pageNum, maxPage, y, topMargin);
    }

    protected internal virtual PageMarkupRenderer GetPageHeader(int pageNum, int maxPage, int y, int topMargin)
    {
        return SelectMarkup(headers, pageNum, maxPage, y, topMargin);
    }

    protected internal virtual PageMarkupRenderer GetPageFooter(int pageNum, int maxPage, int y, int topMargin)
    {
        return SelectMarkup(footers, pageNum, maxPage, y, topMargin);
    }

    protected internal virtual List<PageMarkupRenderer> GetWatermarks(int pageNum, int y, int topMargin, int maxPage)
    {
        return SelectMarkupsForPage(watermarks, pageNum, y, topMargin, maxPage);
    }

    /// <summary>
    /// Picks the footnotes drawn at the bottom of a page. Returns null when there are no footnotes
    /// or the target is DOCX. The page's span comes from the break list. Footnotes already assigned
    /// to the page are taken directly. Others are chosen by where their reference sits, and those
    /// that would not fit are reassigned to the next page.
    /// </summary>
    protected internal virtual List<PageMarkupRenderer> GetFootnotes(int pageNum, TargetRenderContext context,
        PageMarkupRenderer footnoteCaption, int pageBreakPos, int headerHeight, int footerHeight)
    {
        if (footnotes == null || context.IsDocx())
            return null;

        int footerAndHeaderHeight = headerHeight + footerHeight;
        int maxPageHeight = context.targetPageHeight;
        int prevPageOffset = 0;
        int nextPageOffset = 0;
        int pageCounter = 0;
        Context.PageBreakRef lastBreakInPreviousPage = null;
        Context.PageBreakRef pageLastBreak = null;

        // Walks the breaks until the pageNum-th one, giving the page's start (prev) and end
        // (next). Example: breaks at 900 and 1800 give 900–1800 for page 2. For page 3 the list
        // runs out, so the end becomes 1800 + maxPageHeight − header/footer. With 1000 and 100,
        // that is 2700.
        if (pageBreaks != null)
        {
            var pbIter = pageBreaks.Iterator();
            while (pbIter.HasNext())
            {
                Context.PageBreakRef pb = pbIter.Next();
                prevPageOffset = nextPageOffset;
                nextPageOffset = pb.GetOffset();
                lastBreakInPreviousPage = pageLastBreak;
                pageLastBreak = pb;
                pageCounter++;
                if (pageCounter == pageNum)
                    break;
            }

            if (pageCounter < pageNum)
            {
                prevPageOffset = nextPageOffset;
                lastBreakInPreviousPage = pageLastBreak;
                pageLastBreak = null;
                nextPageOffset = nextPageOffset + maxPageHeight - footerAndHeaderHeight;
            }
            else if (pageCounter > pageNum)
            {
                nextPageOffset = prevPageOffset + maxPageHeight - footerAndHeaderHeight;
            }
        }
        else
        {
            nextPageOffset = maxPageHeight - footerAndHeaderHeight;
        }

        ArrayList<PageMarkupRenderer> selected = new ArrayList<PageMarkupRenderer>();
        try
        {
            foreach (var fn in footnotes)
            {
                if (fn.GetPageAssignment() == pageNum)
                {
                    selected.Add(fn);
                    continue;
                }

                FootnoteElement fnElem = (FootnoteElement)fn.GetElement();
                Renderer rrenderer = fnElem.GetRefRenderer();
                int fnListHeight = GetFootnotesHeight(context, footnoteCaption, selected);
                int referencedPageBreakPos = rrenderer.GetAbsVerticalPosition();

                // A reference exactly on the start offset belongs to this page only if it does not
                // come before the previous page's last break in document order. Offset 0 counts as
                // the first page.
                bool afterPageStart = prevPageOffset < referencedPageBreakPos
                    || prevPageOffset == 0
                    || (prevPageOffset == referencedPageBreakPos && !IsBeforePageBreak(rrenderer, lastBreakInPreviousPage));
                bool beforePageEnd = referencedPageBreakPos < nextPageOffset
                    || (referencedPageBreakPos == nextPageOffset && IsBeforePageBreak(rrenderer, pageLastBreak));

                // The reference must also lie above the space already reserved by the footnotes
                // selected so far.
                if (afterPageStart && beforePageEnd
                    && prevPageOffset + maxPageHeight - footerAndHeaderHeight - fnListHeight >= referencedPageBreakPos)
                {
                    selected.Add(fn);
                    int newFnH = GetFootnotesHeight(context, footnoteCaption, selected);
                    // After the footnote is added, the referencing line must still end above the
                    // enlarged footnote area. Example: start 900, page 1000, header/footer 100,
                    // new footnote height 120. Then 1700 + 20 ≥ 1680, so the footnote goes to the
                    // next page, and the scan stops.
                    if (referencedPageBreakPos + fn.GetElement().GetLineHeight() >= prevPageOffset + maxPageHeight - footerAndHeaderHeight - newFnH)
                    {
                        selected.Remove(fn);
                        fn.AssignToPage(pageNum + 1);
                        break;
                    }
                }
                else if ((prevPageOffset < referencedPageBreakPos || prevPageOffset == 0)
                    && beforePageEnd
                    && prevPageOffset + maxPageHeight - footerAndHeaderHeight >= referencedPageBreakPos)
                {
                    // A reference on this page that has no room left is handed to the next page. A
                    // later call for that page takes it at the assignment check above.
                    fn.AssignToPage(pageNum + 1);
                }
            }
        }
        catch (System.IO.IOException)
        {
        }

        // If measuring throws an IOException, the list holds whatever had been selected before it.
        return selected;
    }

    /// <summary>
    /// Tells whether the target element comes before the break's originating element in document
    /// order. It finds their nearest shared ancestor and compares the child indexes of the two
    /// branches. Returns false when there is no break, or when the break is neither from a
    /// PageBreakRenderer nor attached to top. Example: p1, br and p2 under body give true for p1
    /// and false for p2.
    /// </summary>
    private static bool IsBeforePageBreak(Renderer pageBreakTarget, Context.PageBreakRef pb)
    {
        if (pb == null || (!(pb.originator is PageBreakRenderer) && !pb.attachedToTop))
            return false;

        Element target = pageBreakTarget.GetElement();
        Element pbOrgElem = pb.originator.GetElement();
        if (target == null || pbOrgElem == null)
            return false;

        // pbPath holds the break's element first, then each ancestor up to the root.
        var pbPath = new ArrayList<Element>();
        for (Element e = pbOrgElem; e != null; e = e.GetParent())
            pbPath.Add(e);

        Element child0 = null;
        for (Element anc = target; anc != null; anc = anc.GetParent())
        {
            int ix0 = pbPath.IndexOf(anc);
            if (ix0 > 0 && child0 != null)
            {
                var children = anc.GetChildren();
                return children != null && children.IndexOf(child0) < children.IndexOf(pbPath.Get(ix0 - 1));
            }
            // The target lies inside the break's own element, so it is not treated as before it.
            if (ix0 == 0)
                return false;
            child0 = anc;
        }
        return false;
    }

    /// <summary>
    /// Puts every footnote back to page 0 so that a new layout pass can assign them again through
    /// GetFootnotes.
    /// </summary>
    public virtual void ResetFootnotePageAssignments()
    {
        if (footnotes == null)
            return;
        foreach (var fn in footnotes)
            fn.AssignToPage(0);
    }

    /// <summary>
    /// Returns a new list on each call, so callers can change it without altering the stored
    /// endnotes.
    /// </summary>
    protected internal virtual List<PageMarkupRenderer> GetEndnotes()
    {
        if (endnotes == null)
            return null;

        ArrayList<PageMarkupRenderer> result = new ArrayList<PageMarkupRenderer>();
        foreach (var en in endnotes)
        {
            result.Add(en);
        }
        return result;
    }

    protected internal virtual PageMarkupRenderer GetFootnoteCaption()
    {
        return footnoteCaption;
    }

    protected internal virtual PageMarkupRenderer GetEndnoteCaption()
    {
        return endnoteCaption;
    }

    /// <summary>
    /// Keeps a new map built from the given formats instead of the caller's instance; null restores
    /// the A4 default.
    /// </summary>
    public virtual void SetPageFormats(HashMap<string, PageSize> pageFormats)
    {
        this.pageFormats = pageFormats == null ? null : new HashMap<string, PageSize>(pageFormats);
    }

    public virtual void SetPageMargins(HashMap<string, PageMargins> pageMargins)
    {
        this.pageMargins = pageMargins == null ? null : new HashMap<string, PageMargins>(pageMargins);
    }

    public virtual void SetInitialPageNumber(int initialPageNumber)
    {
        this.initialPageNumber = initialPageNumber;
    }

    public virtual void MonitorProgressWith(ProgressMeter progressMeter)
    {
        this.progressMeter = progressMeter;
    }

    /// <summary>
    /// One plus the number of breaks at or before the offset, read from the context's break list.
    /// Example: with breaks at 900 and 1800, offset 899 is page 1, 900 is page 2 and 5000 is page
    /// 3.
    /// </summary>
    protected internal virtual int GetPageNumberByOffset(Context context, int offset)
    {
        int pageNumber = 1;
        for (int i = 0; i < context.pageBreaks.Size(); i++)
        {
            if (context.pageBreaks.Get(i).GetOffset() > offset)
                break;
            pageNumber++;
        }
        return pageNumber;
    }

    protected internal virtual int GetDestinationOffset(Context context, HashMap<string, Renderer> destinations,
        string destination)
    {
        Renderer r = destinations.Get(destination);
        // An unknown destination name yields int.MinValue rather than an offset.
        return r == null ? int.MinValue : r.GetAbsVerticalPosition();
    }

    private static Renderer ParentOf(Renderer renderer, Renderer container)
    {
        // Falls back to the container's own parent when the table-part renderer has no table.
        return renderer == null ? container.GetParent() : renderer.GetParent();
    }
}
