/*
 * Turns a document laid out by the HTML engine into a PDF. It paginates the parsed DOM with page
 * sizes derived from the renderer's page formats and margins, then paints each in-scope page
 * through a PdfRenderContext42 and a PdfGraphics2D, and finally writes the result to a stream.
 * Before any painting, DOM visitors gather link and destination rectangles, bookmarks and
 * form-field descriptors in document order, and the link targets and destinations are registered
 * with the context. For each page, the gathered targets whose top y falls in that page's content
 * window are emitted in page-relative coordinates, together with footnote and endnote anchors and
 * attachments. An optional multicolumn mode packs consecutive logical pages into one sheet and
 * paints each one as a horizontally shifted column.
 */
namespace RallaLix.Engine.Html.Doc.Render.To;

using RallaLix.Engine.Cache;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Pdf.Encryption;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Awt;
using Attachment = RallaLix.Engine.Html.Engine.Pd4ml.Pd4mlExtensions.Attachment;
using Color = global::RallaLix.Awt.Color;
using ComputedStyle = RallaLix.Engine.Html.Engine.Css.ComputedStyle;
using DefaultResourceLoader = RallaLix.Engine.Html.Engine.DefaultResourceLoader;
using EndnoteResolver = RallaLix.Engine.Html.Engine.Paged.EndnoteResolver;
using FootnoteResolver = RallaLix.Engine.Html.Engine.Paged.FootnoteResolver;
using HtmlEngine = RallaLix.Engine.Html.Engine.HtmlEngine;
using LayoutPageSize = RallaLix.Engine.Html.Engine.Paged.PageSize;
using Note = RallaLix.Engine.Html.Engine.Pd4ml.Pd4mlExtensions.Note;
using Page = RallaLix.Engine.Html.Engine.Paged.Page;
using PagedDocument = RallaLix.Engine.Html.Engine.Paged.PagedDocument;
using PageOptions = RallaLix.Engine.Html.Engine.Paged.PageOptions;
using PageRules = RallaLix.Engine.Html.Engine.Paged.PageRules;
using Pd4mlExtensions = RallaLix.Engine.Html.Engine.Pd4ml.Pd4mlExtensions;
using RenderedDocument = RallaLix.Engine.Html.Engine.RenderedDocument;
using SelectOptions = RallaLix.Engine.Html.Engine.Layout.SelectOptions;
using StandardCharsets = RallaLix.Java.Nio.Charset.StandardCharsets;
using SAXException = RallaLix.Org.Xml.Sax.SAXException;


public class PdfTargetRenderer42 : TargetRenderer
{
    /// <summary>
    /// Form-field type codes. They are stored in FormFieldTarget.type and passed unchanged to
    /// AddFormElement; the Add*Field methods choose among them per element.
    /// </summary>
    private const int TextField = 0;
    private const int PushButton = 1;
    private const int RadioButton = 3;
    private const int CheckBox = 4;
    private const int ColorField = 5;
    private const int TextArea = 7;
    private const int ListBox = 8;
    private const int ComboBox = 9;
    private const int ImageButton = 12;
    private const int DateTimeField = 14;

    /// <summary>
    /// Alignment codes for FormFieldTarget.align. ApplyFieldStyle maps center and justify to
    /// AlignCenter, right and end to AlignRight, and everything else to AlignLeft, which is also
    /// the default value of the field.
    /// </summary>
    private const int AlignLeft = 0;
    private const int AlignCenter = 1;
    private const int AlignRight = 2;

    // ---- password + permissions ----
    private string? password;
    /// <summary>
    /// Set by SetPermissions. Render42 forwards the permissions to the context only when
    /// encryptionMethod is above zero.
    /// </summary>
    private int permissions;
    private int encryptionMethod;
    /// <summary>
    /// Its RequiresTagging result decides whether the painter reports structure to the context,
    /// whether a structure tree root and language are set up, and whether earlier pages may be
    /// released during painting.
    /// </summary>
    private readonly PdfSpec pdfFormat;

    // ---- native multicolumn (opt-in; default 1-column behaviour unchanged) ----
    private int columnCount = 1;
    /// <summary>
    /// In the same pre-scale units as the page formats. ColumnWidth uses it directly;
    /// PaintColumnSheet divides it by the scale to get layout pixels.
    /// </summary>
    private float columnGap;
    /** pixel-to-user-space scale of the last layout pass. */
    private float layoutScale;

    /// <summary>
    /// The scope is the page-range text that OutputPageIndexes checks (null or blank means every
    /// page). Bookmark failures are appended to statusMessages during Render42.
    /// </summary>
    public PdfTargetRenderer42(string? scope, PdfSpec pdfFormat, Constants.ErrorPolicy? policy,
        Vector<StatusMessage> statusMessages)
    {
        this.scope = scope;
        this.pdfFormat = pdfFormat;
        this.statusMessages = statusMessages;
        this.errorPolicy = policy;
    }

    /// <summary>
    /// A null password stays null unless encryption is enabled, in which case Render42 passes an
    /// empty string to the context instead.
    /// </summary>
    public virtual void SetPassword(string? password)
    {
        this.password = password;
    }

    /// <summary>
    /// Must be called before Render42 to take effect. An encryptionMethod of zero or less leaves
    /// both values unused.
    /// </summary>
    public virtual void SetPermissions(int permissions, int encryptionMethod)
    {
        this.permissions = permissions;
        this.encryptionMethod = encryptionMethod;
    }

    // ---- native multicolumn configuration ----

    /// <summary> Enable <c>columns</c>-count native multi-column flow with
    /// <c>gap</c> between columns. </summary>
    public virtual void SetMulticolumn(int columns, float gap)
    {
        // Columns below 1 become 1, which keeps single-column flow, and a negative gap becomes 0.
        // Call this before Layout42 or Render42, because ScaleFor, CreatePageOptions and
        // OutputPageIndexes all read columnCount.
        this.columnCount = JMath.Max(1, columns);
        this.columnGap = JMath.Max(0f, gap);
    }

    /// <summary> Width of one column in document (pre-scale) units. </summary>
    private float ColumnWidth(PageSize sizeCss, PageMargins marginsCss)
    {
        // The content width is shared by n columns and n-1 gaps, so (content + gap) / n - gap. For
        // example, width 600, margins 50 and 50, gap 20, 2 columns: (500 + 20) / 2 - 20 = 240, and
        // 240 + 20 + 240 fills the 500 exactly.
        return (sizeCss.width - marginsCss.left - marginsCss.right + this.columnGap)
               / this.columnCount
               - this.columnGap;
    }

    public override RStatus Render(Document doc, PD4ML pd4ml, int containerWidth, OutputStream os)
    {
        // Always throws. This renderer works only from an HtmlEngine render tree through Render42.
        throw new System.NotSupportedException(
            "PdfTargetRenderer42 renders from a HtmlEngine render tree; use RallaLix.Engine.Html.Doc.Render2.To.PdfTargetRenderer42.Render().");
    }

    /// <summary> Flows and paginates the document. </summary>
    public virtual PagedDocument Layout42(HtmlEngine engine, RallaLix.Engine.Html.Engine.Dom.Document parsedDoc,
        PD4ML pd4ml, int userSpaceWidth)
    {
        // Repeats the pagination steps at the start of Render42, but stores the scale in
        // layoutScale for GetLayoutScale. Render42 keeps its scale in a local and does not update
        // that field.
        PageRules pageRules = engine.PageRules(parsedDoc);
        this.layoutScale = ScaleFor(userSpaceWidth, pageRules);
        PageOptions pageOptions = CreatePageOptions(this.layoutScale);
        pageOptions.SetPageRules(pageRules);
        pageOptions.SetKeepTrailingBlankPages(pd4ml.IsKeepTrailingBlankPages());
        return engine.RenderPaged(parsedDoc, pageOptions);
    }

    /// <summary>
    /// Stays 0 until Layout42 has run.
    /// </summary>
    public virtual float GetLayoutScale()
    {
        return this.layoutScale;
    }

    /// <summary>
    /// Runs in a fixed order: paginate, collect targets and form fields, configure the context,
    /// register all links, paint each in-scope page and emit its annotations, add JavaScript
    /// actions, then write. Painting a page can depend on links to later pages, so registration has
    /// to finish before the loop starts.
    /// </summary>
    public virtual RStatus Render42(HtmlEngine engine, RallaLix.Engine.Html.Engine.Dom.Document parsedDoc, PD4ML pd4ml,
        int userSpaceWidth, FontCache fontCache, RallaLix.Java.Net.URL? base_, OutputStream os)
    {
        PageRules pageRules = engine.PageRules(parsedDoc);
        // Converts layout pixels to PDF user-space units. CreatePageOptions gives the engine its
        // reciprocal as pixels per point.
        float pixelUnitToUserSpaceUnit = ScaleFor(userSpaceWidth, pageRules);
        PageOptions pageOptions = CreatePageOptions(pixelUnitToUserSpaceUnit);
        pageOptions.SetPageRules(pageRules);
        pageOptions.SetKeepTrailingBlankPages(pd4ml.IsKeepTrailingBlankPages());
        PagedDocument pagedDoc = engine.RenderPaged(parsedDoc, pageOptions);
        // Counts every laid-out page, including pages that the scope later leaves out of the
        // output.
        this.actualNumberOfPages = pagedDoc.GetPageCount();
        bool requiresTagging = this.pdfFormat.RequiresTagging();
        bool tooltipsOn = pd4ml.IsGenerateTooltips();
        // Targets are collected once from the whole DOM, with rectangles in the rendered
        // document's absolute coordinates. Each page later keeps only those whose top lies inside
        // its content window.
        PdfTargets targets = CollectTargets(parsedDoc, pagedDoc.GetDocument(), tooltipsOn, pd4ml.GenerateBookmarksFromHeadings(), pd4ml.GenerateBookmarksFromAnchors());
        List<AnchorTarget> anchors = targets.anchors;
        List<BookmarkTarget> bookmarks = targets.bookmarks;
        List<Attachment> attachments = pagedDoc.GetDocument().GetPd4mlExtensions().GetAttachments();
        // The context is initialised with page 1's content width and full height in layout pixels,
        // even when later pages have other sizes.
        PageSize oneColumnSize = GetPageFormat(1, 1);
        float pageWidth = (oneColumnSize.width - GetPageMargins(1, 1).left - GetPageMargins(1, 1).right) / pixelUnitToUserSpaceUnit;
        float pageHeight = oneColumnSize.height / pixelUnitToUserSpaceUnit;
        PdfRenderContext42 dc = new PdfRenderContext42(pd4ml, this, this.pdfFormat, this.errorPolicy,
            pageWidth, pageHeight, fontCache, this.statusMessages, this.progressMeter);
        dc.SetInitialScale(pixelUnitToUserSpaceUnit);
        dc.SetPassword(this.password);
        // With an encryption method set, a missing password becomes an empty string, so the
        // context always gets both permissions and a password value.
        if (this.encryptionMethod > 0)
        {
            dc.SetPermissions(this.permissions, this.encryptionMethod);
            if (this.password == null)
            {
                dc.SetPassword("");
            }
        }
        dc.SetAuthorName(this.authorName);
        dc.SetDocumentTitle(this.documentTitle);
        dc.SetInitialPageNumber(this.initialPageNumber);
        dc.MonitorProgressWith(this.progressMeter);
        dc.SetCustomMetadataRecords(this.userMetadata);
        // Combines the document's base URI with base_. AddHyperlink later resolves hrefs against
        // this value through dc.GetBase().
        dc.SetBase(LinkTarget.ToUrl(parsedDoc.GetBaseUri(), base_));
        if (requiresTagging)
        {
            // For tagged formats, the painter passes structure information to the context while it
            // paints.
            pagedDoc.GetDocument().GetPainter().SetTagger(dc);
        }
        // Form fields are gathered only when the context generates forms; otherwise the list is
        // empty and EmitFormFields returns at once.
        bool generateFormFields = dc.GenerateForms();
        if (generateFormFields)
        {
            pagedDoc.GetDocument().GetPainter().SetGenerateForms(true);
        }
        List<FormFieldTarget> formFields = generateFormFields ? CollectFormFields(parsedDoc, pagedDoc.GetDocument()) : Collections.EmptyList<FormFieldTarget>();

        // register every link target and destination before any page is painted, so a link
        // to an anchor on a later page resolves.
        for (int linkIndex = 0; linkIndex < anchors.Size(); linkIndex++)
        {
            AnchorTarget target = anchors.Get(linkIndex);
            if (target.href != null)
            {
                dc.RegisterLink(target.href);
            }
            // Only heading destinations created by TargetCollector carry selfRegisterId.
            // Registering it as a link lets the matching bookmark href "#name" resolve.
            if (target.selfRegisterId != null)
            {
                dc.RegisterLink(target.selfRegisterId);
            }
            if (target.id != null)
            {
                dc.RegisterDestination(target.id);
            }
        }
        // Note contents are rendered separately from the main flow, so their links and
        // destinations are registered by walking the note elements instead.
        RegisterNoteLinks(dc, parsedDoc);
        // In multicolumn mode this holds only the first page of each sheet, and the sheet paints
        // its remaining columns itself.
        int[] outputIndexes = OutputPageIndexes(pagedDoc);
        if (this.progressMeter != null)
        {
            this.progressMeter.SetSubSteps(outputIndexes.Length);
        }

        for (int pageNumIndex = 0; pageNumIndex < outputIndexes.Length; pageNumIndex++)
        {
            // Lets the caller abort the conversion between pages.
            if (pd4ml != null)
            {
                pd4ml.TestTermination();
            }
            int pageIndex = outputIndexes[pageNumIndex];
            Page logicalPage = pagedDoc.GetPage(pageIndex);
            int number = logicalPage.GetNumber();
            pd4ml.TestTermination();
            // A page at column 0 is painted as a sheet through PaintColumnSheet, using the
            // configured size for its page number. Any other page uses its own laid-out size and
            // is painted directly.
            bool logicalPageStart = logicalPage.GetColumn() == 0;
            LayoutPageSize? logicalPageSize = logicalPageStart ? LayoutPageSizeOf(number, pixelUnitToUserSpaceUnit) : null;
            dc.SetActualPageCount(number);
            // Converts pixel dimensions back to points. For example, an 800 x 1100 px page at
            // scale 0.75 becomes a 600 x 825 pt PDF page.
            PageSize pageOutputSize = ToUserSpace(logicalPageStart ? logicalPageSize! : logicalPage.GetSize(), pixelUnitToUserSpaceUnit);
            int pixelPageWidth = logicalPageStart ? JMath.Round(logicalPageSize!.GetWidth()) : logicalPage.GetPixelWidth();
            int pixelPageHeight = logicalPageStart ? JMath.Round(logicalPageSize!.GetHeight()) : logicalPage.GetPixelHeight();
            // A segment whose viewport width differs from the first segment's by more than half a
            // pixel has its own geometry. For example, scale 0.75, content width 700, viewport 800
            // gives a paint scale of 0.75 * 0.875 = 0.65625.
            float outputDocumentViewportWidth = pagedDoc.DocumentFor(logicalPage).GetViewportWidth();
            float primaryDocumentViewportWidth = pagedDoc.GetSegments().Get(0).GetViewportWidth();
            float paintScale;
            if (outputDocumentViewportWidth > 0f
                && JMath.Abs(outputDocumentViewportWidth - primaryDocumentViewportWidth) > 0.5f)
            {
                // page has its own geometry: scale its content width onto its viewport
                paintScale = logicalPage.GetSize().IsRotatedByDirective()
                    ? pixelUnitToUserSpaceUnit * (logicalPage.GetSize().GetContentWidth() / outputDocumentViewportWidth)
                    : pixelUnitToUserSpaceUnit * (logicalPage.GetPhysicalContentWidth() / outputDocumentViewportWidth);
            }
            else
            {
                paintScale = pixelUnitToUserSpaceUnit;
            }
            // Sheet-start pages always paint at the base scale, overriding the per-segment value
            // above.
            if (logicalPageStart)
            {
                paintScale = pixelUnitToUserSpaceUnit;
            }

            // Opens the PDF page with no rotation and no bleed, at the paint scale chosen above.
            dc.StartNewPage(
                /* actualNumber              */ number,
                /* size                      */ pageOutputSize,
                /* target                    */ this,
                /* pixelUnitToUserSpaceUnit  */ paintScale,
                /* rad                       */ 0,
                /* pixelPageHeight           */ pixelPageHeight,
                /* bleedTop                  */ 0f,
                /* bleedRight                */ 0f,
                /* bleedLeft                 */ 0f);

            // These are document-wide output settings, so they are set once, on the first painted
            // page.
            if (pageNumIndex == 0 && dc.doc != null)
            {
                dc.doc.compressionLevel = -1;
                dc.doc.dedupeColors = true;
                dc.doc.mergeRectFills = true;
            }

            // The root element's lang is applied only if CountryCodeValid accepts it. The
            // structure tree root is created before any content of the first page is painted.
            if (pageNumIndex == 0 & requiresTagging)
            {
                RallaLix.Engine.Html.Engine.Dom.Element? docElem = parsedDoc.GetDocumentElement();
                string? langAttr = docElem == null ? null : docElem.GetAttribute("lang");
                if (Context.CountryCodeValid(langAttr))
                {
                    dc.SetLang(langAttr!);
                }
                if (dc.doc != null)
                {
                    dc.doc.EnsureStructTreeRoot();
                }
            }

            // Bookmarks and document-level attachments cover the whole document, so they are added
            // once, on the first painted page. A CryptographyException on one bookmark is recorded
            // as status message code 4, and the remaining bookmarks are still added.
            if (pageNumIndex == 0)
            {
                for (int bi = 0; bi < bookmarks.Size(); bi++)
                {
                    BookmarkTarget bm = bookmarks.Get(bi);
                    try
                    {
                        dc.AddBookmark(bm.level, bm.label, bm.href, bm.token);
                    }
                    catch (CryptographyException e)
                    {
                        statusMessages.Add(StatusMessage.GetMessage(4, "error adding bookmark " + bm.label +
                                                                        ": " + e));
                    }
                }
                // document-level XML attachments are embedded once, on the first page.
                for (int di = 0; di < attachments.Size(); di++)
                {
                    Attachment afd = attachments.Get(di);
                    if (afd.documentLevelXml)
                    {
                        EmbedDocumentAttachment(dc, afd);
                    }
                }
            }

            dc.doc.PushPaintContext();

            // The graphics work in layout pixels for this page's pixel size; the transform below
            // maps them into PDF space.
            PdfGraphics2D g2d = new PdfGraphics2D(dc, fontCache, pixelPageWidth, pixelPageHeight);
            dc.SetAdjustPositionToLineWidth(false);
            // Height flips from top-left pixel coords to bottom-left PDF coords.
            g2d.Transform(new AffineTransform(
                /* m00 */ paintScale,
                /* m10 */ 0f, /* m01 */ 0f,
                /* m11 */ -paintScale,
                /* m02 */ 0f,
                /* m12 */ pageOutputSize.height));


            if (logicalPageStart)
            {
                PaintColumnSheet(dc, pd4ml, pagedDoc, pageIndex, logicalPageSize!, g2d, pixelUnitToUserSpaceUnit,
                    number, anchors, tooltipsOn, base_, fontCache, attachments,
                    generateFormFields, formFields, pageNumIndex);
            }
            else
            {
                // The page is painted whole. Links and annotations then need the offset between
                // this page's margin box and the configured sheet.
                pagedDoc.PaintPage(g2d, pageIndex);
                // recover the slice's content origin (the logical page's margin
                // offset within the tall slice) and thread it into link/annotation
                // emitters.
                float sliceOriginY = logicalPage.GetSize().GetMarginTop() - SheetPageSize(number, pixelUnitToUserSpaceUnit).GetMarginTop();
                // A horizontal offset is computed only when @page rules exist; without them it is
                // 0.
                float sliceOriginX = pageRules.IsEmpty()
                        ? 0f
                        : logicalPage.GetPageBox().GetMarginLeft() - SheetPageSize(number, pixelUnitToUserSpaceUnit).GetMarginLeft();
                // Shifts under 0.01 px count as none. A real shift is set on the context in
                // user-space units and is always reset in finally, so later pages are not offset.
                bool hasColumnShift = JMath.Abs(sliceOriginX) > 0.0100f;
                if (hasColumnShift)
                {
                    dc.SetColumn(sliceOriginX * pixelUnitToUserSpaceUnit, -1f, 0f);
                }
                try
                {
                    EmitAnchors(dc, pd4ml, anchors, logicalPage, base_, sliceOriginY);
                    EmitNoteAnchors(dc, pd4ml, pagedDoc, logicalPage, tooltipsOn, base_, sliceOriginY);
                    EmbedPageAttachments(dc, fontCache, attachments, pagedDoc.GetDocument(), logicalPage, base_, sliceOriginY);
                    if (generateFormFields)
                    {
                        EmitFormFields(dc, fontCache, formFields, pd4ml, logicalPage, pageNumIndex, sliceOriginY);
                    }
                }
                finally
                {
                    if (hasColumnShift)
                    {
                        dc.SetColumn(0f, -1f, 0f);
                    }
                }
            }

            // Closes the paint mode opened for this page before the next page starts.
            dc.EndCurrentPaintMode();

            // Pages are released only for untagged output, and only when the next index to paint
            // lies ahead of the current one.
            if (!requiresTagging && pageNumIndex + 1 < outputIndexes.Length
                                 && outputIndexes[pageNumIndex + 1] > pageIndex)
            {
                // release pages that precede the next page to paint.
                pagedDoc.ReleaseBefore(outputIndexes[pageNumIndex + 1]);
            }
            if (this.progressMeter != null)
            {
                // Reports per-page progress as "painted/total".
                this.progressMeter.Update(40, (pageNumIndex + 1) + "/" + outputIndexes.Length);
            }
        }

        // Document-level JavaScript actions from pd4ml are added after all pages, one per event
        // name and script pair.
        Map<string, string>? actions = pd4ml.GetActionHandlers();
        if (actions != null)
        {
            foreach (Map.Entry<string, string> event_ in (System.Collections.Generic.IEnumerable<Map.Entry<string, string>>)actions.EntrySet())
            {
                dc.AddJavaScriptAction(event_.GetKey(), event_.GetValue());
            }
        }

        if (this.progressMeter != null)
        {
            this.progressMeter.Update(45, null);
        }
        // Serialises the complete PDF to os. The progress updates around it mark the writing
        // phase.
        dc.WriteDocument(os);
        if (this.progressMeter != null)
        {
            this.progressMeter.Update(50, null);
        }

        return RStatus.OK;
    }

    /// <summary> Adds a link target for every area of the image map an image refers to. </summary>
    private static void CollectImageMapLinks(RallaLix.Engine.Html.Engine.Dom.Document doc, RenderedDocument rendered,
        RallaLix.Engine.Html.Engine.Dom.Element image, List<AnchorTarget> out_)
    {
        // Accepts both "#name" and a bare name. A blank usemap adds nothing.
        string useMap = JString.Trim(image.GetAttribute("usemap"));
        string mapName = JString.StartsWith(useMap, "#") ? JString.Substring(useMap, 1) : useMap;
        if (JString.Length(mapName) == 0)
        {
            return;
        }
        // Area coordinates are relative to this content rectangle, and an image with no visible
        // size contributes no areas.
        Rectangle2D.Float? imageRect = rendered.ContentRectOf(image);
        if (imageRect == null || imageRect.width <= 0f || imageRect.height <= 0f)
        {
            return;
        }
        RallaLix.Engine.Html.Engine.Dom.Element? map = null;
        // The first pass looks for an exact match on either name or id.
        foreach (RallaLix.Engine.Html.Engine.Dom.Element candidate in (System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Dom.Element>)doc.GetElementsByTagName("map"))
        {
            if (JString.Equals(mapName, candidate.GetAttribute("name")) || JString.Equals(mapName, candidate.GetAttribute("id")))
            {
                map = candidate;
                break;
            }
        }
        if (map == null)
        {
            // The second pass matches name ignoring case. In both passes, the first match in
            // document order wins.
            foreach (RallaLix.Engine.Html.Engine.Dom.Element candidate in (System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Dom.Element>)doc.GetElementsByTagName("map"))
            {
                if (JString.EqualsIgnoreCase(mapName, candidate.GetAttribute("name", "")))
                {
                    map = candidate;
                    break;
                }
            }
        }
        if (map == null)
        {
            return;
        }
        // Each area with a non-blank href and a non-empty clipped rectangle becomes a link target
        // with no id, so it is a hyperlink only.
        foreach (RallaLix.Engine.Html.Engine.Dom.Element area in (System.Collections.Generic.IEnumerable<RallaLix.Engine.Html.Engine.Dom.Element>)map.GetElementsByTagName("area"))
        {
            string? href = area.GetAttribute("href");
            if (href == null || JString.Length(JString.Trim(href)) == 0)
            {
                continue;
            }
            Rectangle2D.Float? rect = AreaRect(area, imageRect);
            if (rect == null || rect.width <= 0f || rect.height <= 0f)
            {
                continue;
            }
            AnchorTarget target = new AnchorTarget();
            target.rect = rect;
            target.href = JString.Trim(href);
            out_.Add(target);
        }
    }

    /// <summary> Bounding rectangle of an image-map area, clipped to the image. </summary>
    public static Rectangle2D.Float? AreaRect(RallaLix.Engine.Html.Engine.Dom.Element area, Rectangle2D.Float image)
    {
        // A missing shape is treated as rect. The comparison is done in lower case, so "CIRCLE"
        // also works.
        string shape = JString.ToLowerCase(JString.Trim(area.GetAttribute("shape", "rect")), Locale.ROOT);
        // Coordinates are split on commas and whitespace. Empty pieces are skipped, so count can
        // be smaller than parts.Length.
        string[] parts = JString.Split(JString.Trim(area.GetAttribute("coords", "")), "[,\\s]+");
        float[] coords = new float[parts.Length];
        int count = 0;
        float left, top, right, bottom;
        foreach (string part in parts)
        {
            try
            {
                if (JString.Length(part) > 0)
                {
                    coords[count++] = JFloat.ParseFloat(part);
                }
            }
            catch (NumberFormatException)
            {
                // A single non-numeric coordinate rejects the whole area.
                return null;
            }
        }
        if (JString.Equals(shape, "default"))
        {
            // default covers the whole image whatever its coordinates say.
            return new Rectangle2D.Float(image.x, image.y, image.width, image.height);
        }
        if (JString.Equals(shape, "circle") || JString.Equals(shape, "circ"))
        {
            if (count < 3)
            {
                return null;
            }
            // Bounding square of centre (x, y) with radius r. For example, "50,40,10" gives left
            // 40, right 60, top 30, bottom 50.
            left = coords[0] - coords[2];
            top = coords[1] - coords[2];
            right = coords[0] + coords[2];
            bottom = coords[1] + coords[2];
        }
        else if (JString.Equals(shape, "poly") || JString.Equals(shape, "polygon"))
        {
            if (count < 6)
            {
                return null;
            }
            // Minimum and maximum over the x,y pairs. At least three points are needed, and an odd
            // trailing value is ignored.
            left = right = coords[0];
            top = bottom = coords[1];
            for (int i = 2; i + 1 < count; i += 2)
            {
                left = JMath.Min(left, coords[i]);
                right = JMath.Max(right, coords[i]);
                top = JMath.Min(top, coords[i + 1]);
                bottom = JMath.Max(bottom, coords[i + 1]);
            }
        }
        else
        {
            // rect, and any unknown shape, uses the first four numbers as two opposite corners in
            // either order.
            if (count < 4)
            {
                return null;
            }
            left = JMath.Min(coords[0], coords[2]);
            right = JMath.Max(coords[0], coords[2]);
            top = JMath.Min(coords[1], coords[3]);
            bottom = JMath.Max(coords[1], coords[3]);
        }
        // Clipping happens in image-relative coordinates, and the result is then offset by the
        // image position. For example, an image of 100 x 80 at (200, 300) with coords
        // "-10,20,150,60" clips to (200, 320, 100, 40).
        left = JMath.Max(0f, left);
        top = JMath.Max(0f, top);
        right = JMath.Min(image.width, right);
        bottom = JMath.Min(image.height, bottom);
        // An area that is empty after clipping returns null, and the caller skips it.
        if (right <= left || bottom <= top)
        {
            return null;
        }
        return new Rectangle2D.Float(image.x + left, image.y + top, right - left, bottom - top);
    }

    private static PdfTargets CollectTargets(RallaLix.Engine.Html.Engine.Dom.Document doc,
        RenderedDocument rendered, bool tooltipsOn, bool bookmarksFromHeadings,
        bool bookmarksFromAnchors)
    {
        PdfTargets result = new PdfTargets();
        // one Renderer token per distinct element
        IdentityHashMap<RallaLix.Engine.Html.Engine.Dom.Element, Renderer> tokens =
            new IdentityHashMap<RallaLix.Engine.Html.Engine.Dom.Element, Renderer>();
        // A single traversal fills both lists, so anchors and bookmarks come out in document
        // order, and the shared token map gives each element one token.
        doc.Traverse(new TargetCollector(tokens, result, doc, rendered, bookmarksFromHeadings, bookmarksFromAnchors, tooltipsOn));
        return result;
    }

    private static int BookmarkLevel(RallaLix.Engine.Html.Engine.Dom.Element element)
    {
        // An explicit level from 1 to 6 wins. Any other value, including a missing or unparsable
        // one, falls back to counting ancestors.
        int explicitLevel = IntAttribute(element, "data-pd4ml-level");
        if (explicitLevel >= 1 && explicitLevel <= 6)
        {
            return explicitLevel;
        }
        int level = 1;
        // Each ul ancestor adds 1, or its own positive data-pd4ml-level, which also ends the walk.
        // For example, two plain nested ul ancestors give level 3, while a ul with level 2 gives 1
        // + 2 = 3 and stops there. The result is capped at 6.
        for (RallaLix.Engine.Html.Engine.Dom.Element parentElem = element.GetParentElement(); parentElem != null; parentElem = parentElem.GetParentElement())
        {
            if (JString.Equals("ul", parentElem.GetTagName()))
            {
                int explicitParentLevel = IntAttribute(parentElem, "data-pd4ml-level");
                if (explicitParentLevel > 0)
                {
                    level += explicitParentLevel;
                }
                else
                {
                    level = level + 1;
                }
                if (level > 6)
                {
                    return 6;
                }
                if (explicitParentLevel > 0)
                {
                    break;
                }
            }
        }
        return level;
    }

    private static int IntAttribute(RallaLix.Engine.Html.Engine.Dom.Element element, string name)
    {
        // A missing, blank or non-integer attribute returns 0, which callers treat as not set.
        string? text = element.GetAttribute(name);
        if (text == null || JString.Length(JString.Trim(text)) == 0)
        {
            return 0;
        }
        try
        {
            return JInteger.ParseInt(JString.Trim(text));
        }
        catch (NumberFormatException)
        {
            return 0;
        }
    }

    private static Renderer TokenFor(RallaLix.Engine.Html.Engine.Dom.Element element, IdentityHashMap<RallaLix.Engine.Html.Engine.Dom.Element, Renderer> tokens)
    {
        // The token is created lazily, keyed by element identity, so repeated calls for the same
        // element return the same Renderer.
        Renderer token = tokens.Get(element);
        if (token == null)
        {
            token = new Renderer(null);
            tokens.Put(element, token);
        }
        return token;
    }

    /// <summary> Per-page anchor/destination emit. </summary>
    private static void EmitAnchors(PdfRenderContext42 dc, PD4ML pd4ml, List<AnchorTarget> anchors, Page page, RallaLix.Java.Net.URL? base_, float sliceOriginY)
    {
        // Only targets whose top y lies in [contentTop, contentBottom) are emitted, so each target
        // lands on the one page whose window holds its top edge.
        float contentTop = page.GetContentTop();
        float contentBottom = page.GetContentBottom();
        AffineTransform saved = dc.GetCurrentTransform();
        // The identity transform makes the context take the given coordinates as they are, not
        // through the paint transform. It is restored in finally even if an emit throws.
        dc.SetCurrentTransform(new AffineTransform());
        try
        {
            for (int i = 0; i < anchors.Size(); i++)
            {
                AnchorTarget t = anchors.Get(i);
                float absY = t.rect.y;
                if (absY < contentTop || absY >= contentBottom)
                {
                    continue;
                }
                // Gives y relative to the content top. For example, content top 2000, target y
                // 2150 and slice origin 24 give 174.
                float relY = (absY - contentTop) + sliceOriginY;
                if (t.id != null)
                {
                    dc.AddDestination(relY, t.id);
                }
                // Zero-width links are skipped. When hyperlinks are disabled, internal links are
                // still emitted and external ones are dropped.
                if (t.href != null && t.rect.width > 0)
                {
                    if (dc.IsInternalLink(t.href) || !pd4ml.IsHyperlinksDisabled())
                    {
                        BBox box = new BBox(t.rect.x, relY, t.rect.width, t.rect.height);
                        dc.AddHyperlink(box, t.href, dc.GetBase(),
                                /* xpRefType */ PdfRenderContext.xpRefName);
                    }
                }
                // title is set only when tooltips were on during collection, so this emits a
                // tooltip annotation.
                if (t.title != null)
                {
                    BBox titleRect = new BBox(t.rect.x, relY, t.rect.width, t.rect.height);
                    dc.AddAnnotation(titleRect, t.title);
                }
            }
        }
        finally
        {
            dc.SetCurrentTransform(saved);
        }
    }

    /// <summary> Registers the links and destinations inside footnotes and endnotes. </summary>
    private static void RegisterNoteLinks(PdfRenderContext42 dc, RallaLix.Engine.Html.Engine.Dom.Document doc)
    {
        // No note set means there is nothing to register.
        Pd4mlExtensions.NoteSet? notes = Pd4mlExtensions.NotesOf(doc);
        if (notes == null)
        {
            return;
        }
        // Captions may be null; RegisterLinks ignores a null element.
        RegisterLinks(dc, notes.footnoteCaption);
        RegisterLinks(dc, notes.endnoteCaption);
        for (int i = 0; i < notes.footnotes.Size(); i++)
        {
            RegisterLinks(dc, notes.footnotes.Get(i).element);
        }
        for (int i = 0; i < notes.endnotes.Size(); i++)
        {
            RegisterLinks(dc, notes.endnotes.Get(i).element);
        }
    }

    private static void RegisterLinks(PdfRenderContext42 dc, RallaLix.Engine.Html.Engine.Dom.Element? element)
    {
        if (element == null)
        {
            return;
        }
        element.Traverse(new LinkRegistrar(dc));
    }

    private static List<AnchorTarget> CollectAnchors(RallaLix.Engine.Html.Engine.Dom.Element element, RenderedDocument local, bool tooltipsOn)
    {
        // Rectangles come from the note's own rendered document, not the main flow, so they need
        // the slot offsets that EmitNoteSubtree applies.
        List<AnchorTarget> out_ = new ArrayList<AnchorTarget>(0);
        element.Traverse(new NoteAnchorCollector(tooltipsOn, local, out_));
        return out_;
    }

    /// <summary> Emits the anchors, links and tooltips of the endnotes and footnotes painted
    /// on a page, each in its own slot below the page content. </summary>
    private static void EmitNoteAnchors(PdfRenderContext42 dc, PD4ML pd4ml, PagedDocument paged, Page page, bool tooltipsOn, RallaLix.Java.Net.URL? base_, float sliceOriginY)
    {
        // Slots are stacked from footnoteTop downward: the endnote slice first, then the footnote
        // caption, then each footnote. Each one advances footnoteTop by its height.
        FootnoteResolver resolver = paged.GetFootnoteResolver();
        EndnoteResolver endnoteResolver = paged.GetEndnoteResolver();
        bool paintFootnotes = resolver != null && !page.GetFootnotes().IsEmpty();
        bool paintEndnotes = endnoteResolver != null && page.GetEndnoteSliceHeight() > 0f;
        if (!paintFootnotes && !paintEndnotes)
        {
            return;
        }
        LayoutPageSize size = page.GetSize();
        // Both flags cannot be false at this point, so this reduces to IsBlank(). On a blank page
        // the notes start at the top margin; otherwise they start at the bottom margin line.
        bool footnotesFirst = page.IsBlank() && paintFootnotes | paintEndnotes;
        float footnoteTop = footnotesFirst
                ? size.GetMarginTop()
                : size.GetHeight() - size.GetMarginBottom();
        float contentWidth = size.GetContentWidth();
        // Notes are rendered with the current page number and the total page count as text, for
        // page counters inside notes.
        string pageNoString = JString.ValueOf(page.GetNumber());
        string totalPagesString = JString.ValueOf(paged.GetPageCount());
        AffineTransform savedCt = dc.GetCurrentTransform();
        dc.SetCurrentTransform(new AffineTransform());
        try
        {
            if (paintEndnotes)
            {
                float endnoteSliceTop = page.GetEndnoteSliceTop();
                float endnoteSliceHeight = page.GetEndnoteSliceHeight();
                RenderedDocument endnoteDocument = endnoteResolver.GetDocument();
                // Maps the top of the endnote slice onto the current slot top. Endnote targets
                // outside the slice's y range belong to other pages and are skipped.
                float endnoteSliceOriginY = footnoteTop - endnoteSliceTop;
                if (endnoteResolver.GetCaptionElement() != null)
                {
                    EmitNoteSubtree(dc, pd4ml, endnoteResolver.GetCaptionElement(),
                            endnoteDocument, size.GetMarginLeft(),
                            /* newOriginY */ endnoteSliceOriginY, size.GetMarginTop(), sliceOriginY,
                            tooltipsOn, base_,
                            endnoteSliceTop, endnoteSliceTop + endnoteSliceHeight);
                }
                List<Note> notes = endnoteResolver.GetNotes();
                for (int i = 0; i < notes.Size(); i++)
                {
                    EmitNoteSubtree(dc, pd4ml, notes.Get(i).element, endnoteDocument,
                            size.GetMarginLeft(),
                            endnoteSliceOriginY, size.GetMarginTop(), sliceOriginY,
                            tooltipsOn, base_,
                            endnoteSliceTop, endnoteSliceTop + endnoteSliceHeight);
                }
                // Footnotes follow below the endnote slice.
                footnoteTop += endnoteSliceHeight;
            }
            if (paintFootnotes)
            {
                if (resolver.GetCaptionElement() != null)
                {
                    // The caption is emitted only when it has positive height. It is rendered
                    // again for each page so that page numbers inside it are current.
                    float captionHeight = resolver.CaptionHeight(contentWidth);
                    if (captionHeight > 0f)
                    {
                        RenderedDocument fd0 = resolver.Render(resolver.GetCaptionElement(),
                                pageNoString, totalPagesString, contentWidth);
                        EmitNoteSubtree(dc, pd4ml, resolver.GetCaptionElement(), fd0,
                                size.GetMarginLeft(),
                                /* newOriginY */ footnoteTop, size.GetMarginTop(), sliceOriginY,
                                tooltipsOn, base_,
                                /* sliceTop */ 0f, captionHeight);
                        footnoteTop += captionHeight;
                    }
                }
                List<Note> footnotes = page.GetFootnotes();
                for (int i = 0; i < footnotes.Size(); i++)
                {
                    Note note = footnotes.Get(i);
                    // Each footnote's height at the content width is both its slot size and the y
                    // range [0, slotHeight) accepted for its targets.
                    float slotHeight = resolver.HeightOf(note, contentWidth);
                    RenderedDocument fd = resolver.Render(note.element,
                            pageNoString, totalPagesString, contentWidth);
                    EmitNoteSubtree(dc, pd4ml, note.element, fd,
                            size.GetMarginLeft(),
                            /* newOriginY */ footnoteTop, size.GetMarginTop(), sliceOriginY,
                            tooltipsOn, base_,
                            /* sliceTop */ 0f, slotHeight);
                    footnoteTop += slotHeight;
                }
            }
        }
        finally
        {
            dc.SetCurrentTransform(savedCt);
        }
    }

    /// <summary> Emits the anchors/links/tooltips of a single footnote/endnote subtree in the
    /// note's slot: y = newOriginY + absY - leftOriginY + sliceOriginY,
    /// x = leftOriginX + x. Targets outside [sliceTop, sliceBottom) are skipped. </summary>
    /// <param name="sliceOriginY">this slice's content origin in the parent layout frame.</param>
    private static void EmitNoteSubtree(PdfRenderContext42 dc, PD4ML pd4ml, RallaLix.Engine.Html.Engine.Dom.Element element,
            RenderedDocument fd,
            float leftOriginX, float newOriginY,
            float leftOriginY, float sliceOriginY,
            bool tooltipsOn, RallaLix.Java.Net.URL? base_, float sliceTop, float sliceBottom)
    {
        // Subtracting leftOriginY, the page's top margin, turns the page-absolute slot position
        // into the content-relative y that EmitAnchors also produces. For example, slot top 900,
        // absY 10, margin 72 and slice origin 0 give 838.
        List<AnchorTarget> targets = CollectAnchors(element, fd, tooltipsOn);
        for (int i = 0; i < targets.Size(); i++)
        {
            AnchorTarget t = targets.Get(i);
            float absY = t.rect.y;
            if (absY < sliceTop || absY >= sliceBottom)
            {
                continue;
            }
            float relY = newOriginY + absY - leftOriginY + sliceOriginY;
            // Note rectangles start at x 0 in their own document, so the page's left margin is
            // added.
            float x = leftOriginX + t.rect.x;
            if (t.id != null)
            {
                dc.AddDestination(relY, t.id);
            }
            if (t.href != null && t.rect.width > 0)
            {
                if (dc.IsInternalLink(t.href) || !pd4ml.IsHyperlinksDisabled())
                {
                    BBox box = new BBox(x, relY, t.rect.width, t.rect.height);
                    dc.AddHyperlink(box, t.href, dc.GetBase(),
                            /* xpRefType */ PdfRenderContext.xpRefName);
                }
            }
            if (t.title != null)
            {
                BBox titleRect = new BBox(x, relY, t.rect.width, t.rect.height);
                dc.AddAnnotation(titleRect, t.title);
            }
        }
    }

    private static void EmbedDocumentAttachment(PdfRenderContext42 dc, Attachment a)
    {
        // The href is lower-cased before it is examined. Only the data:application/xml, prefix
        // marks XML; any other href is labelled application/pdf.
        string href = JString.ToLowerCase(JString.Trim(a.element.GetAttribute("href", "")), Locale.ENGLISH);
        bool isXml = JString.StartsWith(href, "data:application/xml,");
        string contentType = isXml ? "application/xml" : "application/pdf";
        string? extension = null;
        string afdSub = isXml
                ? JString.Substring(href, JString.Length("data:application/xml,"))
                : JString.Substring(href, JString.Length("data:application/pdf,"));
        // The encoding suffix after the prefix selects the extension label passed to
        // EmbedAttachment. With no known suffix the label is null.
        if (JString.EndsWith(afdSub, ";base64"))
        {
            extension = "Alpha";
        }
        else if (JString.EndsWith(afdSub, ";base32"))
        {
            extension = "Bravo";
        }
        else if (JString.EndsWith(afdSub, ";z-base32"))
        {
            extension = "Charlie";
        }
        else if (JString.EndsWith(afdSub, ";utf8"))
        {
            extension = "Delta";
        }
        else if (JString.EndsWith(afdSub, ";latin1"))
        {
            extension = "Echo";
        }
        // The payload comes from src when that is non-empty, otherwise from the element's text. It
        // is trimmed, and null becomes "".
        string? payload = a.src != null && JString.Length(a.src) > 0
                ? a.src!
                : a.element.GetTextContent();
        payload = payload == null ? "" : JString.Trim(payload);
        // The payload is parsed as XML with doctype declarations disallowed, whatever the content
        // type. A parse failure raises an IOException that propagates out of Render42.
        ValidateXml(contentType, JString.GetBytes(payload, StandardCharsets.UTF_8));
        string name = a.name != null ? a.name! : "attachment";
        string description = a.description != null && JString.Length(a.description) > 0
                ? a.description! : (isXml ? "Factur-X/ZUGFeRD XML" : "PDF attachment");
        dc.EmbedAttachment(isXml ? "data:application/xml," : "data:application/pdf,",
                extension, name, description, payload);
    }

    private static void ValidateXml(string what, sbyte[] bytes)
    {
        try
        {
            RallaLix.Java.Xml.Parsers.DocumentBuilderFactory factory =
                    RallaLix.Java.Xml.Parsers.DocumentBuilderFactory.NewInstance();
            // With this feature, any document containing a DOCTYPE fails to parse and ends in the
            // SAXException branch.
            factory.SetFeature("http://apache.org/xml/features/disallow-doctype-decl", true);
            factory.NewDocumentBuilder()
                    .Parse(new ByteArrayInputStream(bytes));
        }
        catch (RallaLix.Java.Xml.Parsers.ParserConfigurationException e)
        {
            throw new System.IO.IOException(what + " failed-to-parse-XML", e);
        }
        catch (SAXException e)
        {
            throw new System.IO.IOException(what + " failed-to-parse-XML", e);
        }
    }

    /// <summary> Embed attachments that are not document-level XML for the current page,
    /// registered to the matching painted rectangle in the slice frame
    /// (block-window y + sliceOriginY). </summary>
    private static void EmbedPageAttachments(PdfRenderContext42 dc, FontCache fontCache, List<Attachment> attachments, RenderedDocument doc, Page page, RallaLix.Java.Net.URL? base_, float sliceOriginY)
    {
        // Handles page-anchored attachments only. Document-level XML and attachments without src
        // are skipped, since those were handled on the first page or have nothing to load.
        if (attachments.IsEmpty())
        {
            return;
        }
        float contentTop = page.GetContentTop();
        float contentBottom = page.GetContentBottom();
        for (int i = 0; i < attachments.Size(); i++)
        {
            Attachment a = attachments.Get(i);
            if (a.documentLevelXml || a.src == null || JString.Length(a.src) == 0)
            {
                continue;
            }
            RallaLix.Java.Util.Properties rt = fontCache.fileCache.runtimeProperties;
            // A non-data src is embedded only when the runtime property allow-embed-urls is "on",
            // compared ignoring case.
            if (!JString.StartsWith(a.src, "data:")
                && (rt == null || !JString.EqualsIgnoreCase("on", rt.GetProperty("allow-embed-urls"))))
            {
                continue;
            }
            // The element's first painted box anchors the attachment. An unpainted element, or one
            // outside this page's window, is skipped.
            List<Rectangle2D.Float> areas = doc.BoxesOf(a.element);
            if (areas.IsEmpty())
            {
                continue;
            }
            Rectangle2D.Float area = areas.Get(0);
            float absY = area.y;
            // skip annotations whose painted paragraph is outside this slice's block window
            if (absY < contentTop || absY >= contentBottom)
            {
                continue;
            }
            float relY = (absY - contentTop) + sliceOriginY;
            BBox rect;
            // An area-type attachment sits above relY, with its size taken from areaWidth and
            // areaHeight when positive. For example, relY 300 and h 20 give a box starting at y
            // 280.
            if (a.area)
            {
                float w = a.areaWidth > 0 ? a.areaWidth : area.width;
                float h = a.areaHeight > 0 ? a.areaHeight : area.height;
                rect = new BBox(area.x, relY - h, w, h);
            }
            else
            {
                rect = new BBox(area.x, relY, area.width, area.height);
            }
            string? name = a.name;
            // The name defaults to the last path segment after / or \. If src ends with a
            // separator, the whole src is used.
            if (name == null || JString.Length(name) == 0)
            {
                int slash = JMath.Max(JString.LastIndexOf(a.src, '/'), JString.LastIndexOf(a.src, '\\'));
                name = slash >= 0 && slash < JString.Length(a.src) - 1
                        ? JString.Substring(a.src, slash + 1) : a.src;
            }
            string description = a.description != null && JString.Length(a.description) > 0
                    ? a.description! : name;
            // The src is resolved against base_ when one is given.
            string realized = base_ == null ? a.src : new DefaultResourceLoader().Resolve(base_.ToString(), a.src);
            try
            {
                // A missing cache item or an IOException silently skips this attachment on this
                // page.
                CachedItem cachedItem = fontCache.fileCache.GetItem(realized);
                if (cachedItem != null)
                {
                    dc.EmbedAttachment(rect, cachedItem, name, description);
                }
            }
            catch (System.IO.IOException)
            {
            }
        }
    }

    /// <summary> Collect form-field descriptors (input/textarea/button/select) in
    /// document order, capturing geometry only — the widgets are built at paint time. </summary>
    private static List<FormFieldTarget> CollectFormFields(RallaLix.Engine.Html.Engine.Dom.Document doc, RenderedDocument rendered)
    {
        List<FormFieldTarget> out_ = new ArrayList<FormFieldTarget>();
        doc.Traverse(new FormFieldCollector(rendered, out_));
        return out_;
    }

    private static void AddInputField(RallaLix.Engine.Html.Engine.Dom.Element element, RenderedDocument rendered, List<FormFieldTarget> out_)
    {
        // A missing type counts as text. The listed types produce no form field at all.
        string inputType = JString.ToLowerCase(JString.Trim(element.GetAttribute("type", "text")),
                Locale.ENGLISH);
        if (JString.Equals(inputType, "submit") || JString.Equals(inputType, "image")
                                                || JString.Equals(inputType, "button")
                                                || JString.Equals(inputType, "reset")
                                                || JString.Equals(inputType, "file")
                                                || JString.Equals(inputType, "color")
                                                || JString.Equals(inputType, "hidden"))
        {
            return;
        }

        FormFieldTarget field = new FormFieldTarget();
        field.name = element.GetAttribute("name");
        field.value = element.GetAttribute("value", "");
        field.readOnly = element.HasAttribute("readonly");
        // Password inputs become read-only text fields with no rectangle, so EmitFormFields places
        // them only on the first page, with a zero box.
        if (JString.Equals(inputType, "password"))
        {
            field.type = TextField;
            field.readOnly = true;
            field.rect = null;
            out_.Add(field);
            return;
        }
        // Checked state comes from the checked attribute. datetime-local gets its own type code,
        // and every other remaining type becomes a text field.
        if (JString.Equals(inputType, "checkbox"))
        {
            field.type = CheckBox;
            field.checked_ = element.HasAttribute("checked");
        }
        else if (JString.Equals(inputType, "radio"))
        {
            field.type = RadioButton;
            field.checked_ = element.HasAttribute("checked");
        }
        else if (JString.Equals(inputType, "color"))
        {
            field.type = ColorField;
        }
        else if (JString.Equals(inputType, "datetime-local"))
        {
            field.type = DateTimeField;
        }
        else
        {
            field.type = TextField;
        }
        ApplyFieldStyle(field, element, rendered);
        out_.Add(field);
    }

    private static void AddTextAreaField(RallaLix.Engine.Html.Engine.Dom.Element element, RenderedDocument rendered, List<FormFieldTarget> out_)
    {
        FormFieldTarget field = new FormFieldTarget();
        field.type = TextArea;
        field.name = element.GetAttribute("name");
        // A single leading CRLF or LF is removed from the textarea content. Missing content
        // becomes "".
        string? content = element.GetTextContent();
        if (content == null)
        {
            content = "";
        }
        else if (JString.StartsWith(content, "\r\n"))
        {
            content = JString.Substring(content, 2);
        }
        else if (JString.StartsWith(content, "\n"))
        {
            content = JString.Substring(content, 1);
        }
        field.value = content;
        field.readOnly = element.HasAttribute("readonly");
        ApplyFieldStyle(field, element, rendered);
        out_.Add(field);
    }

    private static void AddSelectField(RallaLix.Engine.Html.Engine.Dom.Element element, RenderedDocument rendered, List<FormFieldTarget> out_)
    {
        FormFieldTarget field = new FormFieldTarget();
        // A select showing more than one visible row becomes a list box; otherwise it becomes a
        // combo box.
        int size = SelectOptions.VisibleRows(element);
        field.type = size > 1 ? ListBox
                : ComboBox;
        field.name = element.GetAttribute("name");
        field.multiselect = element.HasAttribute("multiple");
        // disabled makes the field read-only, just as readonly does.
        field.readOnly = element.HasAttribute("readonly") || element.HasAttribute("disabled");
        field.size = size;
        field.options = SelectOptionsOf(element);
        ApplyFieldStyle(field, element, rendered);
        out_.Add(field);
    }

    private static List<TargetRenderContext.Option> SelectOptionsOf(RallaLix.Engine.Html.Engine.Dom.Element element)
    {
        // Collects options that are direct children of the select or inside one optgroup level, in
        // document order. Deeper nesting is ignored.
        List<RallaLix.Engine.Html.Engine.Dom.Element> optionElements = new ArrayList<RallaLix.Engine.Html.Engine.Dom.Element>();
        for (int i = 0; i < element.GetChildCount(); i++)
        {
            RallaLix.Engine.Html.Engine.Dom.Node node = element.GetChild(i);
            if (node is RallaLix.Engine.Html.Engine.Dom.Element)
            {
                RallaLix.Engine.Html.Engine.Dom.Element child = (RallaLix.Engine.Html.Engine.Dom.Element)node;
                if (JString.Equals(child.GetTagName(), "option"))
                {
                    optionElements.Add(child);
                }
                else if (JString.Equals(child.GetTagName(), "optgroup"))
                {
                    for (int j = 0; j < child.GetChildCount(); j++)
                    {
                        RallaLix.Engine.Html.Engine.Dom.Node innerNode = child.GetChild(j);
                        if (innerNode is RallaLix.Engine.Html.Engine.Dom.Element && JString.Equals(((RallaLix.Engine.Html.Engine.Dom.Element)innerNode).GetTagName(), "option"))
                        {
                            optionElements.Add((RallaLix.Engine.Html.Engine.Dom.Element)innerNode);
                        }
                    }
                }
            }
        }
        bool multiple = element.HasAttribute("multiple");
        // The loop keeps overwriting the index, so it ends holding the last option that has
        // selected.
        int firstSelectedIndex = -1;
        for (int k = 0; k < optionElements.Size(); k++)
        {
            if (optionElements.Get(k).HasAttribute("selected"))
            {
                firstSelectedIndex = k;
            }
        }
        // A single-row, non-multiple select with nothing selected falls back to the first option
        // that is not disabled. For example, options [disabled A, B, C] select B.
        if (firstSelectedIndex < 0 && !multiple && SelectOptions.VisibleRows(element) <= 1)
        {
            for (int k = 0; k < optionElements.Size(); k++)
            {
                if (!optionElements.Get(k).HasAttribute("disabled"))
                {
                    firstSelectedIndex = k;
                    break;
                }
            }
        }
        List<TargetRenderContext.Option> out_ = new ArrayList<TargetRenderContext.Option>(optionElements.Size());
        for (int k = 0; k < optionElements.Size(); k++)
        {
            RallaLix.Engine.Html.Engine.Dom.Element optionElement = optionElements.Get(k);
            string itemText = JString.Trim(optionElement.GetTextContent());
            // The value is null when the attribute is absent, not the option text.
            string? itemValue = optionElement.HasAttribute("value")
                    ? optionElement.GetAttribute("value") : null;
            // For multiple selects every option with selected counts; otherwise only the one
            // chosen index does.
            bool itemSelected = multiple
                    ? optionElement.HasAttribute("selected") : k == firstSelectedIndex;
            out_.Add(new TargetRenderContext.Option(itemText, itemValue, itemSelected));
        }
        return out_;
    }

    private static void AddButtonField(RallaLix.Engine.Html.Engine.Dom.Element element, RenderedDocument rendered, List<FormFieldTarget> out_)
    {
        // A missing type counts as submit. Only image gives ImageButton; every other type, reset
        // included, gives PushButton.
        string buttonType = JString.ToLowerCase(JString.Trim(element.GetAttribute("type", "submit")),
                Locale.ENGLISH);
        FormFieldTarget field = new FormFieldTarget();
        field.type = JString.Equals(buttonType, "image") ? ImageButton : PushButton;
        field.name = element.GetAttribute("name");
        field.value = element.GetAttribute("value", "");
        // For buttons, disabled is what makes the field read-only.
        field.readOnly = element.HasAttribute("disabled");
        if (field.type == PushButton)
        {
            // Looks for the nearest form ancestor. Its data attributes supply the No and Yes
            // labels in that order, defaulting to "No" and "Yes". Without a form, the label list
            // is empty.
            RallaLix.Engine.Html.Engine.Dom.Element? form = element.GetParentElement();
            while (form != null && !JString.Equals(form.GetTagName(), "form"))
            {
                form = form.GetParentElement();
            }
            List<TargetRenderContext.Option> labels = new ArrayList<TargetRenderContext.Option>();
            if (form != null)
            {
                string? labelNo = form.GetAttribute("data-pd4ml-button-label-no");
                string? labelYes = form.GetAttribute("data-pd4ml-button-label-yes");
                labels.Add(new TargetRenderContext.Option(labelNo != null && JString.Length(labelNo) > 0 ? labelNo : "No", null,
                        false));
                labels.Add(new TargetRenderContext.Option(labelYes != null && JString.Length(labelYes) > 0 ? labelYes : "Yes", null,
                        false));
            }
            field.options = labels;
        }
        ApplyFieldStyle(field, element, rendered);
        out_.Add(field);
    }

    private static void ApplyFieldStyle(FormFieldTarget field, RallaLix.Engine.Html.Engine.Dom.Element element, RenderedDocument rendered)
    {
        // The first box becomes the rectangle. With no box, rect stays null and the field goes
        // only on the first page.
        List<Rectangle2D.Float> boxes = rendered.BoxesOf(element);
        if (!boxes.IsEmpty())
        {
            field.rect = boxes.Get(0);
        }
        ComputedStyle style = rendered.StyleOf(element);
        if (style != null)
        {
            // Without a computed style, the defaults remain: font size 12, no colour and
            // AlignLeft.
            field.fontSize = style.GetFontSize();
            field.color = new RallaLix.Engine.Html.Doc.Color(style.Color("color"));
            string? align = style.Keyword("text-align");
            field.align = JString.Equals("center", align) || JString.Equals("justify", align) ? AlignCenter : JString.Equals("right", align) || JString.Equals("end", align) ? AlignRight : AlignLeft;
        }
        string? title = element.GetAttribute("title");
        // An empty title or lang is stored as null.
        field.title = title != null && JString.Length(title) > 0 ? title : null;
        string? lang = element.GetAttribute("lang");
        field.lang = lang != null && JString.Length(lang) > 0 ? lang : null;
    }

    /// <summary> Paint-time form-field emit: fields without geometry go on the first page
    /// only; the others on the page whose content window holds them. </summary>
    private static void EmitFormFields(PdfRenderContext42 dc, FontCache fontCache, List<FormFieldTarget> fields, PD4ML pd4ml, Page page, int pageOrdinal, float sliceOriginY)
    {
        if (fields.IsEmpty())
        {
            return;
        }
        float contentTop = page.GetContentTop();
        float contentBottom = page.GetContentBottom();
        string[] fontSpecs = new string[] { pd4ml.GetFormFont() };
        string formCharsetExpanded = RallaLix.Engine.Util.Util.ExpandCharRange(pd4ml.GetFormFontCharRange()
                == null ? "\\u0020-\\u007E" : pd4ml.GetFormFontCharRange());
        for (int i = 0; i < fields.Size(); i++)
        {
            FormFieldTarget field = fields.Get(i);
            BBox rect;
            if (field.rect == null)
            {
                if (pageOrdinal != 0)
                {
                    continue;
                }
                // Fields without geometry get a zero box and appear only on page ordinal 0.
                rect = new BBox(0.0, 0.0, 0.0, 0.0);
            }
            else
            {
                float absY = field.rect.y;
                if (absY < contentTop || absY >= contentBottom)
                {
                    continue;
                }
                // y is made content-relative the same way as in EmitAnchors, including the slice
                // origin.
                rect = new BBox(field.rect.x, (absY - contentTop) + sliceOriginY,
                        field.rect.width, field.rect.height);
            }
            try
            {
                string? txt = field.value;
                // Values longer than 8192 characters are cut to their first 8192.
                if (txt != null && JString.Length(txt) > 8192)
                {
                    txt = JString.Substring(txt, 0, 8192);
                }
                // Collects every character the widget may show: its value plus all option labels.
                RallaLix.Java.Lang.StringBuilder charsBuilder =
                        new RallaLix.Java.Lang.StringBuilder(txt == null ? "" : txt);
                if (field.options != null)
                {
                    foreach (TargetRenderContext.Option itm in field.options)
                    {
                        charsBuilder.Append(itm.GetText());
                    }
                }
                // Metrics are requested for the charset plus the field's characters. If they
                // cannot display the field's characters, a second lookup uses those characters
                // alone. Both sets are then registered, so the chosen font covers them.
                CachedFontMetrics fontMetricsForWidget = fontCache.GetFontMetrics(fontSpecs, 0,
                        field.fontSize,
                        formCharsetExpanded == null ? charsBuilder.ToString() : formCharsetExpanded + charsBuilder.ToString());
                if (charsBuilder.Length() > 0 && !fontMetricsForWidget.CanDisplay(charsBuilder.ToString()))
                {
                    fontMetricsForWidget = fontCache.GetFontMetrics(fontSpecs, 0,
                            field.fontSize, charsBuilder.ToString());
                }
                fontMetricsForWidget.RegisterChars(formCharsetExpanded);
                fontMetricsForWidget.RegisterChars(charsBuilder.ToString());
                dc.doc.AddFormElement(field.type, rect, txt, field.name, field.checked_,
                        field.options, field.multiselect, field.readOnly, field.size,
                        field.color, field.align, identityTransform,
                        fontMetricsForWidget, field.title, field.lang, null);
            }
            catch (CryptographyException)
            {
            }
        }
    }

    /// <summary>
    /// Returns points per layout pixel, so that userSpaceWidth pixels fill the content width. For
    /// example, a 595 pt page with 36 pt margins and 800 px gives 523 / 800 = 0.65375. A
    /// non-positive width returns a fixed scale.
    /// </summary>
    private float ScaleFor(int userSpaceWidth, PageRules? pageRules)
    {
        if (userSpaceWidth <= 0)
        {
            return 0.7407407f;
        }

        PageSize baseSize = this.GetPageFormat(1, 1);
        PageMargins baseMargins = this.GetPageMargins(1, 1);
        float baseContentWidth = baseSize.width - baseMargins.left - baseMargins.right;
        if (pageRules != null && !pageRules.IsEmpty())
        {
            // With @page rules, the first page's content width comes from the rules. The two flags
            // tell them whether size and margins come from CSS, which is the case when no explicit
            // formats or margins are set.
            baseContentWidth = pageRules.FirstContentWidth(
                new float[] { baseSize.width, baseSize.height, baseMargins.top, baseMargins.right, baseMargins.bottom, baseMargins.left },
                /* sizeCss   */ pageFormats == null || pageFormats.IsEmpty(),
                /* marginsCss*/ pageMargins == null || pageMargins.IsEmpty());
        }
        // In multicolumn mode the scale fits one column rather than the full width, and this
        // overrides any @page result.
        if (this.columnCount > 1)
        {
            baseContentWidth = ColumnWidth(baseSize, baseMargins);
        }
        if (baseContentWidth <= 0)
        {
            baseContentWidth = baseSize.width; // fallback
        }
        return baseContentWidth / userSpaceWidth;
    }

    private PageOptions CreatePageOptions(float pixelUnitToUserSpaceUnit)
    {
        PageOptions pageOptions = new PageOptions();
        pageOptions.SetMaxPages(1000000);
        pageOptions.SetPaintPageBackground(true);
        // The engine's pixels per point is the reciprocal of the scale; for example, scale 0.75
        // gives 1.333.
        pageOptions.SetPixelsPerPoint(1f / pixelUnitToUserSpaceUnit);
        pageOptions.SetColumns(this.columnCount);

        // The default size is the sheet computed for page number 1000000, the same value as the
        // page limit. Pages whose own sheet differs from it get an explicit per-page size.
        LayoutPageSize baseSize = SheetPageSize(1000000, pixelUnitToUserSpaceUnit);
        pageOptions.SetDefaultSize(baseSize);
        pageOptions.SetCssPageBox(
            pageFormats == null || pageFormats.IsEmpty(),
            pageMargins == null || pageMargins.IsEmpty());

        // Per-page sizes are probed only when explicit formats or margins exist, for page numbers
        // 1 up to a limit derived from their keys.
        if ((pageFormats != null && !pageFormats.IsEmpty()) || (pageMargins != null && !pageMargins.IsEmpty()))
        {
            List<string> keys = new ArrayList<string>();
            if (pageFormats != null)
            {
                keys.AddAll(pageFormats.KeySet());
            }
            if (pageMargins != null)
            {
                keys.AddAll(pageMargins.KeySet());
            }

            int limit = RallaLix.Engine.Util.Commons.PageScopeProbeLimit(keys, pageOptions.GetMaxPages());
            for (int i = 1; i <= limit; i++)
            {
                LayoutPageSize pageSize = SheetPageSize(i, pixelUnitToUserSpaceUnit);
                if (!pageSize.Equals(baseSize))
                {
                    // The page options index pages from zero, while page numbers start at one.
                    pageOptions.SetPageSize(i - 1, pageSize);
                }
            }
        }
        return pageOptions;
    }

    /// <summary> Compose one sheet page (content size + content margins). With multicolumn
    /// configured the WIDTH is the full multi-column sheet width; vertical margins stay
    /// per-column. </summary>
    private LayoutPageSize SheetPageSize(int pageNumber, float pixelUnitToUserSpaceUnit)
    {
        // Single-column mode returns the page's own size. In multicolumn mode the width becomes
        // left margin + one column's width in pixels + right margin. For example, a 240 pt column
        // at scale 0.75 gives 320 px between the margins.
        LayoutPageSize inner = this.LayoutPageSizeOf(pageNumber, pixelUnitToUserSpaceUnit);
        if (this.columnCount <= 1)
        {
            return inner;
        }
        float addW = this.ColumnWidth(this.GetPageFormat(pageNumber, pageNumber), this.GetPageMargins(pageNumber, pageNumber))
                     / pixelUnitToUserSpaceUnit;
        return new LayoutPageSize(
                /* width  */ inner.GetMarginLeft() + addW + inner.GetMarginRight(),
                /* height */ inner.GetHeight(),
                /* top    */ inner.GetMarginTop(),
                /* right  */ inner.GetMarginRight(),
                /* bottom */ inner.GetMarginBottom(),
                /* left   */ inner.GetMarginLeft());
    }

    private LayoutPageSize LayoutPageSizeOf(int pageNumber, float pixelUnitToUserSpaceUnit)
    {
        PageSize sizeInDocument = this.GetPageFormat(pageNumber, pageNumber);
        PageMargins marginsInDocument = this.GetPageMargins(pageNumber, pageNumber);
        // Every dimension is divided by the scale to give layout pixels; for example, 595 pt /
        // 0.75 is about 793.3 px.
        float width = sizeInDocument.width / pixelUnitToUserSpaceUnit;
        float height = sizeInDocument.height / pixelUnitToUserSpaceUnit;
        float marginTop = marginsInDocument.top / pixelUnitToUserSpaceUnit;
        float marginRight = marginsInDocument.right / pixelUnitToUserSpaceUnit;
        float marginBottom = marginsInDocument.bottom / pixelUnitToUserSpaceUnit;
        float marginLeft = marginsInDocument.left / pixelUnitToUserSpaceUnit;
        return new LayoutPageSize(width, height, marginTop, marginRight, marginBottom, marginLeft);
    }

    private PageSize ToUserSpace(LayoutPageSize size, float userSpaceWidth)
    {
        // The second argument is multiplied into both dimensions as a scale factor.
        return new PageSize(size.GetWidth() * userSpaceWidth, size.GetHeight() * userSpaceWidth);
    }

    /// <summary> Paint one native-column sheet: each column page of the sheet,
    /// column-shifted, inside the current page. </summary>
    private void PaintColumnSheet(PdfRenderContext42 dc, PD4ML pd4ml, PagedDocument pagedDoc, int firstSegIndex,
        LayoutPageSize pageCssSize, PdfGraphics2D g2d, float pixelUnitToUserSpaceUnitFactor,
        int pageNumber, List<AnchorTarget> anchors, bool tooltipsOn, RallaLix.Java.Net.URL? base_,
        FontCache fontCache, List<Attachment> attachments, bool generateFormFields,
        List<FormFieldTarget> formFields, int pageOrdinal)
    {
        // Painting runs in layers: the sheet background, then each column, then whatever the sheet
        // paints over the columns.
        pagedDoc.PaintSheetUnder(g2d, firstSegIndex, pageCssSize);
        LayoutPageSize colSize = SheetPageSize(pageNumber, pixelUnitToUserSpaceUnitFactor);
        // gap + block width in document units: the per-column span
        float span = colSize.GetContentWidth() + this.columnGap / pixelUnitToUserSpaceUnitFactor;
        int col = 0;
        // Takes the first page, then every following page with a column above 0, stopping at the
        // next sheet start or at the end of the document.
        for (int i = firstSegIndex;
                i < pagedDoc.GetPageCount()
                        && (i == firstSegIndex || pagedDoc.GetPage(i).GetColumn() > 0);
                i++)
        {
            Page spage = pagedDoc.GetPage(i);
            float columnOriginX = col * span;
            // The transform is restored after each column, so the shifts do not accumulate.
            AffineTransform saved = g2d.GetTransform();
            try
            {
                g2d.Translate((double)columnOriginX, 0d);
                pagedDoc.PaintColumn(g2d, i);
            }
            finally
            {
                g2d.SetTransform(saved);
            }
            // Each column has its own slice origin, and its links are offset on the context by the
            // column's x in user space, reset in finally.
            float columnSliceOriginY = spage.GetSize().GetMarginTop() - colSize.GetMarginTop();
            dc.SetColumn(columnOriginX * pixelUnitToUserSpaceUnitFactor, -1f, 0f);
            try
            {
                EmitAnchors(dc, pd4ml, anchors, spage, base_, columnSliceOriginY);
                EmitNoteAnchors(dc, pd4ml, pagedDoc, spage, tooltipsOn, base_, columnSliceOriginY);
                EmbedPageAttachments(dc, fontCache, attachments, pagedDoc.GetDocument(), spage, base_, columnSliceOriginY);
                if (generateFormFields)
                {
                    EmitFormFields(dc, fontCache, formFields, pd4ml, spage, pageOrdinal, columnSliceOriginY);
                }
            }
            finally
            {
                dc.SetColumn(0f, -1f, 0f);
            }
            col++;
        }
        pagedDoc.PaintSheetOver(g2d, firstSegIndex, pageCssSize);
    }

    /// <summary> Logical-page indexes to paint, honouring the page scope. With multicolumn
    /// configured several logical pages are columns of ONE sheet, so only the first page
    /// of each sheet is a paint target. </summary>
    private int[] OutputPageIndexes(PagedDocument pagedDoc)
    {
        // In multicolumn mode the scope counts sheets, not logical pages. For example, pages with
        // columns 0,1,2,0,1,2,0 give sheet starts 0, 3 and 6, and scope "2" yields [3].
        if (this.columnCount > 1)
        {
            ArrayList<int?> columnStarts = new ArrayList<int?>();
            for (int i = 0; i < pagedDoc.GetPageCount(); i++)
            {
                if (pagedDoc.GetPage(i).GetColumn() <= 0)
                {
                    columnStarts.Add(RallaLix.Java.Lang.JInteger.ValueOf(i));
                }
            }
            ArrayList<int?> inScope = new ArrayList<int?>();
            for (int sheetOrdinal = 0; sheetOrdinal < columnStarts.Size();
                    sheetOrdinal++)
            {
                if (this.scope == null || JString.Length(JString.Trim(this.scope)) == 0
                    || RallaLix.Engine.Util.Commons.PageInRange(sheetOrdinal + 1, columnStarts.Size(), this.scope))
                {
                    inScope.Add(columnStarts.Get(sheetOrdinal));
                }
            }
            int[] out_multicolumn = new int[inScope.Size()];
            for (int i = 0; i < out_multicolumn.Length; i++)
            {
                out_multicolumn[i] = JNumber.IntValue(inScope.Get(i)!);
            }
            return out_multicolumn;
        }
        int count = pagedDoc.GetPageCount();
        // A null or blank scope selects every page.
        if (this.scope == null || JString.Length(JString.Trim(this.scope)) == 0)
        {
            int[] all = new int[count];
            for (int i = 0; i < count; i++)
            {
                all[i] = i;
            }
            return all;
        }
        ArrayList<int?> indexes = new ArrayList<int?>();
        for (int i = 0; i < count; i++)
        {
            // PageInRange works with one-based page numbers and the total page count.
            if (RallaLix.Engine.Util.Commons.PageInRange(i + 1, count, this.scope))
            {
                indexes.Add(RallaLix.Java.Lang.JInteger.ValueOf(i));
            }
        }
        int[] out_index = new int[indexes.Size()];
        for (int i = 0; i < out_index.Length; i++)
        {
            out_index[i] = JNumber.IntValue(indexes.Get(i)!);
        }
        return out_index;
    }

    /// <summary>
    /// Passed to AddFormElement as the widget transform.
    /// </summary>
    private static readonly AffineTransform identityTransform = new AffineTransform();

    /// <summary>
    /// A rectangle from rendered layout carrying any mix of a destination id, a link href, a
    /// tooltip title, and a name that is also registered as a link.
    /// </summary>
    public sealed class AnchorTarget
    {
        public string? id;
        public string? href;
        public string? title;
        public string? selfRegisterId;
        public Rectangle2D.Float rect;
    }


    /// <summary>
    /// level comes from a heading's digit, from BookmarkLevel, or is 1 for named anchors, so it
    /// stays within 1 to 6. token is shared by all bookmarks made from the same element.
    /// </summary>
    public sealed class BookmarkTarget
    {
        public int level;
        public string? label;
        public string? href;
        public Renderer? token;
    }


    /// <summary>
    /// Both lists are filled by one TargetCollector traversal, in document order.
    /// </summary>
    public sealed class PdfTargets
    {
        public readonly List<AnchorTarget> anchors;

        public readonly List<BookmarkTarget> bookmarks;

        public PdfTargets()
        {
            this.anchors = new ArrayList<AnchorTarget>();
            this.bookmarks = new ArrayList<BookmarkTarget>();
        }
    }


    /// <summary>
    /// A null rect means the field has no geometry and is emitted only on the first page. The other
    /// fields are read when the widget is added.
    /// </summary>
    public sealed class FormFieldTarget
    {
        public int type;
        public Rectangle2D.Float? rect;
        public string? value;
        public string? name;
        public bool checked_;
        public List<TargetRenderContext.Option>? options;
        public bool multiselect;
        public bool readOnly;
        public int size;
        public int align;
        public float fontSize = 12f;
        public RallaLix.Engine.Html.Doc.Color? color;
        public string? title;
        public string? lang;
    }

    /// <summary>
    /// One visitor produces bookmark elements, image-map links, anchors with id, name, href or
    /// title, heading destinations and heading or named-anchor bookmarks.
    /// </summary>
    public sealed class TargetCollector : RallaLix.Engine.Html.Engine.Dom.NodeVisitor
    {
        public TargetCollector(IdentityHashMap<RallaLix.Engine.Html.Engine.Dom.Element, Renderer> tokens, PdfTargets out_, RallaLix.Engine.Html.Engine.Dom.Document doc, RenderedDocument rendered, bool bookmarksFromHeadings, bool bookmarksFromAnchors, bool tooltipsOn)
        {
            this.tokens = tokens;
            this.out_ = out_;
            this.doc = doc;
            this.rendered = rendered;
            this.bookmarksFromHeadings = bookmarksFromHeadings;
            this.bookmarksFromAnchors = bookmarksFromAnchors;
            this.tooltipsOn = tooltipsOn;
        }

        public readonly IdentityHashMap<RallaLix.Engine.Html.Engine.Dom.Element, Renderer> tokens;
        public readonly PdfTargets out_;
        public readonly RallaLix.Engine.Html.Engine.Dom.Document doc;
        public readonly RenderedDocument rendered;
        public readonly bool bookmarksFromHeadings;
        public readonly bool bookmarksFromAnchors;
        public readonly bool tooltipsOn;

        public void Head(RallaLix.Engine.Html.Engine.Dom.Node node)
        {
            if (!(node is RallaLix.Engine.Html.Engine.Dom.Element))
            {
                return;
            }

            RallaLix.Engine.Html.Engine.Dom.Element element = (RallaLix.Engine.Html.Engine.Dom.Element)node;
            string tag = element.GetTagName();
            // A bookmark element becomes only a bookmark; it produces no anchor and none of the
            // checks below run.
            if (JString.Equals("bookmark", tag))
            {
                BookmarkTarget target = new BookmarkTarget();
                target.level = BookmarkLevel(element);
                target.label = element.GetAttribute("label", "");
                target.href = JString.Trim(element.GetAttribute("href", ""));
                target.token = TokenFor(element, tokens);
                out_.bookmarks.Add(target);
                return;
            }

            // The image's map areas are added as links, and the img itself is still processed
            // below.
            if (JString.Equals(tag, "img") && element.HasAttribute("usemap"))
            {
                CollectImageMapLinks(doc, rendered, element, out_.anchors);
            }

            // every rendered element with an id/name, href or tooltip becomes a link rect,
            // a named-destination rect and/or a tooltip annotation; headings and named
            // anchors may also become bookmarks.
            string? afcTarget = element.GetAttribute("id");
            // name is read only from a elements.
            string? xpRefName = element.IsAny(new string[]{"a"}) ? element.GetAttribute("name") : null;
            string? afcHref = element.GetAttribute("href");
            string? tooltip = element.GetAttribute("title");
            // A heading becomes a bookmark only when heading bookmarks are enabled and nobookmark
            // is not "true".
            bool afcHeading = element.IsAny(new string[]{"h1", "h2", "h3", "h4", "h5", "h6"})
                    && (bookmarksFromHeadings
                        && !JString.EqualsIgnoreCase("true", element.GetAttribute("nobookmark")));
            // A named anchor becomes a bookmark only when it has no id.
            bool afcHeadingId = bookmarksFromAnchors && (afcTarget == null
                                                         || JString.Length(afcTarget) == 0)
                                && xpRefName != null && JString.Length(xpRefName) > 0;
            // An area's href is skipped here; area links come through CollectImageMapLinks from
            // their image instead.
            bool isLinkArea = JString.Equals("area", tag);
            bool anyAttribute = (afcTarget != null && JString.Length(afcTarget) > 0)
                                || (xpRefName != null && JString.Length(xpRefName) > 0)
                                || (afcHref != null && JString.Length(afcHref) > 0 && !isLinkArea)
                                || (tooltipsOn && tooltip != null && JString.Length(tooltip) > 0);
            if (!anyAttribute && !afcHeading)
            {
                return;
            }
            // Elements without a rendered box are dropped entirely, including their headings and
            // bookmarks.
            List<Rectangle2D.Float> areas = rendered.BoxesOf(element);
            if (areas.IsEmpty())
            {
                return;
            }
            Rectangle2D.Float area = areas.Get(0);
            AnchorTarget out_target = new AnchorTarget();
            out_target.rect = area;
            // id takes precedence over name for the destination.
            if (afcTarget != null && JString.Length(afcTarget) > 0)
            {
                out_target.id = afcTarget;
            }
            else if (xpRefName != null && JString.Length(xpRefName) > 0)
            {
                out_target.id = xpRefName;
            }
            if (afcHref != null && JString.Length(afcHref) > 0 && !isLinkArea)
            {
                out_target.href = afcHref;
            }
            if (tooltipsOn && tooltip != null && JString.Length(tooltip) > 0)
            {
                out_target.title = tooltip;
            }
            if (out_target.id != null || out_target.href != null || out_target.title != null)
            {
                out_.anchors.Add(out_target);
            }

            if (afcHeading)
            {
                // The destination name joins the tag with the truncated y; for example, an h2 at y
                // 1234.7 gives "h2-y-1234".
                string hName = tag + "-y-" + JavaCast.ToInt((double)area.y);
                AnchorTarget hDest = new AnchorTarget();
                hDest.rect = area;
                hDest.id = hName;
                hDest.selfRegisterId = hName;
                out_.anchors.Add(hDest);
                string label = JString.Trim(element.GetTextContent());
                BookmarkTarget bm = new BookmarkTarget();
                // The level is the digit of the heading tag, so h3 gives 3.
                bm.level = JString.CharAt(tag, 1) - '0';
                bm.label = label;
                bm.href = "#" + hName;
                bm.token = TokenFor(element, tokens);
                out_.bookmarks.Add(bm);
            }

            if (afcHeadingId)
            {
                string? label = JString.Trim(element.GetTextContent());
                // A named anchor with empty text uses its name as the bookmark label.
                if (JString.Length(label) == 0)
                {
                    label = xpRefName;
                }
                BookmarkTarget bm = new BookmarkTarget();
                bm.level = 1;
                bm.label = label;
                bm.href = "#" + xpRefName;
                bm.token = TokenFor(element, tokens);
                out_.bookmarks.Add(bm);
            }
        }

        public void Tail(RallaLix.Engine.Html.Engine.Dom.Node node)
        {
        }
    }

    /// <summary>
    /// Registers hrefs as links and ids, or names of a elements, as destinations, without any
    /// geometry. It is used for note subtrees.
    /// </summary>
    public sealed class LinkRegistrar : RallaLix.Engine.Html.Engine.Dom.NodeVisitor
    {
        public LinkRegistrar(PdfRenderContext42 context)
        {
            this.context = context;
        }

        public readonly PdfRenderContext42 context;

        public void Head(RallaLix.Engine.Html.Engine.Dom.Node node)
        {
            if (!(node is RallaLix.Engine.Html.Engine.Dom.Element))
            {
                return;
            }

            RallaLix.Engine.Html.Engine.Dom.Element element = (RallaLix.Engine.Html.Engine.Dom.Element)node;

            string? target = element.GetAttribute("id");

            string? xpRefName = element.IsAny(new string[]{"a"}) ? element.GetAttribute("name") : null;
            string? href = element.GetAttribute("href");

            if (href != null && JString.Length(href) > 0)
            {
                context.RegisterLink(href);
            }

            if (target != null && JString.Length(target) > 0)
            {
                context.RegisterDestination(target);
            }
            else if (xpRefName != null && JString.Length(xpRefName) > 0)
            {
                context.RegisterDestination(xpRefName);
            }
        }

        public void Tail(RallaLix.Engine.Html.Engine.Dom.Node node)
        {
        }
    }

    /// <summary>
    /// Builds anchors the same way as TargetCollector, but keeps hrefs of area elements and creates
    /// no bookmarks or image-map links. Rectangles come from the given note document.
    /// </summary>
    public sealed class NoteAnchorCollector : RallaLix.Engine.Html.Engine.Dom.NodeVisitor
    {
        public NoteAnchorCollector(bool tooltipsOn, RenderedDocument local, List<AnchorTarget> out_)
        {
            this.tooltipsOn = tooltipsOn;
            this.local = local;
            this.out_ = out_;
        }

        public readonly bool tooltipsOn;
        public readonly RenderedDocument local;
        public readonly List<AnchorTarget> out_;

        public void Head(RallaLix.Engine.Html.Engine.Dom.Node node)
        {
            if (!(node is RallaLix.Engine.Html.Engine.Dom.Element))
            {
                return;
            }

            RallaLix.Engine.Html.Engine.Dom.Element element = (RallaLix.Engine.Html.Engine.Dom.Element)node;

            string? target = element.GetAttribute("id");

            string? xpRefName = element.IsAny(new string[]{"a"}) ? element.GetAttribute("name") : null;
            string? href = element.GetAttribute("href");
            string? tooltip = element.GetAttribute("title");

            bool anyAttribute = (target != null && JString.Length(target) > 0)
                                || (xpRefName != null && JString.Length(xpRefName) > 0)
                                || (href != null && JString.Length(href) > 0)
                                || (tooltipsOn && tooltip != null && JString.Length(tooltip) > 0);
            if (!anyAttribute)
            {
                return;
            }

            List<Rectangle2D.Float> areas = local.BoxesOf(element);
            if (areas.IsEmpty())
            {
                return;
            }

            Rectangle2D.Float area = areas.Get(0);
            AnchorTarget aTarget = new AnchorTarget();
            aTarget.rect = area;
            if (target != null && JString.Length(target) > 0)
            {
                aTarget.id = target;
            }
            else if (xpRefName != null && JString.Length(xpRefName) > 0)
            {
                aTarget.id = xpRefName;
            }

            if (href != null && JString.Length(href) > 0)
            {
                aTarget.href = href;
            }

            if (tooltipsOn && tooltip != null && JString.Length(tooltip) > 0)
            {
                aTarget.title = tooltip;
            }

            if (aTarget.id != null || aTarget.href != null || aTarget.title != null)
            {
                out_.Add(aTarget);
            }
        }

        public void Tail(RallaLix.Engine.Html.Engine.Dom.Node node)
        {
        }
    }

    /// <summary>
    /// Dispatches input, textarea, select and button elements to their Add*Field methods, so fields
    /// are produced in document order.
    /// </summary>
    public sealed class FormFieldCollector : RallaLix.Engine.Html.Engine.Dom.NodeVisitor
    {
        public FormFieldCollector(RenderedDocument rendered, List<FormFieldTarget> out_)
        {
            this.rendered = rendered;
            this.out_ = out_;
        }

        public readonly RenderedDocument rendered;
        public readonly List<FormFieldTarget> out_;

        public void Head(RallaLix.Engine.Html.Engine.Dom.Node node)
        {
            if (!(node is RallaLix.Engine.Html.Engine.Dom.Element))
            {
                return;
            }
            RallaLix.Engine.Html.Engine.Dom.Element element = (RallaLix.Engine.Html.Engine.Dom.Element)node;
            string tagName = element.GetTagName();
            if (JString.Equals(tagName, "input"))
            {
                PdfTargetRenderer42.AddInputField(element, rendered, out_);
            }
            else if (JString.Equals(tagName, "textarea"))
            {
                PdfTargetRenderer42.AddTextAreaField(element, rendered, out_);
            }
            else if (JString.Equals(tagName, "select"))
            {
                PdfTargetRenderer42.AddSelectField(element, rendered, out_);
            }
            else if (JString.Equals(tagName, "button"))
            {
                PdfTargetRenderer42.AddButtonField(element, rendered, out_);
            }
        }

        public void Tail(RallaLix.Engine.Html.Engine.Dom.Node node)
        {
        }
    }
}
