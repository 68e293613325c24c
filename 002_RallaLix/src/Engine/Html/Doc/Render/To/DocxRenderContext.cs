/*
 * Adapts the generic drawing and layout callbacks of TargetRenderContext to a DocxDocument that
 * builds the Word output. Structural calls for paragraphs, tables, lists, links, footnotes,
 * headers, footers and page size are forwarded to docxDocument, while most vector-drawing calls do
 * nothing beyond an idle check. When idleMode is set, the drawing, colour, clip, font and text
 * calls return early, but the structural calls still reach docxDocument. The renderer in this
 * document drives it in order: metadata setters, Pass(1), Pass(2), then WriteDocument, after which
 * GetDocxParts supplies the extra package parts.
 */
using RallaLix.Awt;
using RallaLix.Engine.Cache;
using RallaLix.Engine.Cache.Img;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Rtf;
using RallaLix.Engine.Util.GOST;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Net;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Zip;

namespace RallaLix.Engine.Html.Doc.Render.To;

public class DocxRenderContext : TargetRenderContext
{
    public string type;

    /// <summary>
    /// Last colour given to SetColor, kept so GetColor can answer without asking docxDocument; null
    /// until a colour is set.
    /// </summary>
    private Color currentColor;
    private DocxDocument docxDocument;
    /// <summary>
    /// Becomes true on the first non-idle RtlMode call, so only that call decides docxDocument.rtl.
    /// </summary>
    private bool rtlApplied;
    /// <summary>
    /// Fixed at construction; when true, drawing, colour, clip, font and text calls return before
    /// touching docxDocument.
    /// </summary>
    private bool idleMode;

    public DocxRenderContext(PD4ML pd4ml, TargetRenderer targetRenderer, OutputStream os, float containerWidth, float containerHeight,
        PageSize paperFormat, PageMargins insets, string type, bool idle,
        Constants.ErrorPolicy? policy, Vector<StatusMessage> statusMessages, Auth license, bool convertImgToWmf, FileCache cache)
        : base(pd4ml, targetRenderer, containerWidth, containerHeight, policy, statusMessages)
    {
        this.type = type;
        this.idleMode = idle;
        // The whole container height is treated as one page, with its top at 0 and the break at
        // containerHeight; the renderer in this document passes about 2.1e9, so content does not
        // reach a break here.
        this.pageTopY = 0;
        this.pageBreakPosition = containerHeight;
        this.pageHeight = containerHeight;
        // Moves the inherited page counter off its starting value before any content arrives.
        currentPageNum++;

        bool landscape8 = false;

        pageSize = paperFormat;
        pageMargin = insets;

        // Usable page height in layout units less a fixed 50; e.g. height 842, top and bottom
        // margins 36, scale 1 gives (842 - 36 - 36) / 1 - 50 = 720.
        fullHeight = (pageSize.height - pageMargin.top - pageMargin.bottom) / scale - 50;

        // Width is the first inherited container width as an int; the sixth argument is true when
        // no license is given or the license does not allow RTF.
        docxDocument = new DocxDocument(os, JNumber.IntValue(containerWidths.Get(0)), pageSize, pageMargin,
            landscape8, (license == null || !license.AllowsRtf()), convertImgToWmf, cache);
    }

    /// <summary>
    /// Parts collected by docxDocument besides the main body; the renderer reads them after
    /// WriteDocument and adds the body itself.
    /// </summary>
    public virtual Java.Util.List<DocxDocument.DocxPart> GetDocxParts()
    {
        return docxDocument.GetDocxParts();
    }

    public virtual void SetHasTitlePage(bool has)
    {
        docxDocument.titlePage = has;
    }

    /// <summary>
    /// Nothing happens per page here; page breaks reach the document only through PageBreak.
    /// </summary>
    public override void StartNewPage(int pageNum, PageSize newFormat, TargetRenderer targetRenderer, float scale, int topY, int bottomY,
        float headerHeight, float footerHeight, float footnotesHeight)
    {
    }

    /// <summary>
    /// Header and footer calls are passed straight through with no idle check, so they reach
    /// docxDocument even in idle mode.
    /// </summary>
    public override void StartHeader(bool firstPage)
    {
        docxDocument.StartHeader(firstPage);
    }

    public override void EndHeader()
    {
        docxDocument.EndHeader();
    }

    public override void StartFooter(bool firstPage)
    {
        docxDocument.StartFooter(firstPage);
    }

    public override void EndFooter()
    {
        docxDocument.EndFooter();
    }

    /// <summary>
    /// Reports true for both IsRtf and IsDocx.
    /// </summary>
    public override bool IsRtf()
    {
        return true;
    }

    public override bool IsDocx()
    {
        return true;
    }

    public override void AdjustPageScaleParams()
    {
    }

    public override void StartPageBackgroundMode()
    {
    }

    /// <summary>
    /// Watermark mode goes through page markup mode, which does nothing here.
    /// </summary>
    public override void StartWatermarkMode(float availableHeight)
    {
        StartPageMarkupMode(availableHeight);
    }

    public override void StartPageMarkupMode(float availableHeight)
    {
    }

    public override void EndCurrentPaintMode()
    {
    }

    public override bool GenerateForms()
    {
        return false;
    }

    /// <summary>
    /// Gradient and tiled-image fills only check idleMode and emit nothing.
    /// </summary>
    public override void FillRect(Gradient gradient, double x, double y, double w, double h)
    {
        if (idleMode)
        {
            return;
        }
    }

    public override void FillRect(CachedImage tile, double x, double y, double w, double h, double shiftX, double shiftY, int id)
    {
        if (idleMode)
        {
            return;
        }
    }

    public override Color GetColor()
    {
        // Black is returned while idle or before any colour is set; otherwise a new Color made
        // from the stored one.
        if (idleMode || currentColor == null)
        {
            return new Color(0, 0, 0);
        }

        return new Color(currentColor);
    }

    public override void SetColor(Color color)
    {
        if (idleMode)
        {
            return;
        }

        // The stored colour is a new Color or null, while docxDocument gets the caller's object as
        // is, null included.
        currentColor = color == null ? null : new Color(color);
        docxDocument.SetColor(color);
    }

    public override void SetClip(double x, double y, double width, double height)
    {
        if (idleMode)
        {
            return;
        }

        docxDocument.SetClip(x, y, width, height);
    }

    public override void SetClip(Shape shape)
    {
        // A null shape leaves the clip unchanged; any other shape is reduced to its bounding
        // rectangle.
        if (idleMode || shape == null)
        {
            return;
        }

        Rectangle b = shape.GetBounds();
        docxDocument.SetClip(b.x, b.y, b.width, b.height);
    }

    public override void ResetClip()
    {
        if (idleMode)
        {
            return;
        }

        // The all-zero rectangle is how a clip is cleared; PopGContext sends the same values.
        docxDocument.SetClip(0, 0, 0, 0);
    }

    /// <summary>
    /// Returns null whether idle or not.
    /// </summary>
    public override object GetRenderingHint(RenderingHints.Key key)
    {
        if (idleMode)
        {
            return null;
        }

        return null;
    }

    public override void SetRenderingHint(RenderingHints.Key key, object value)
    {
        if (idleMode)
        {
            return;
        }
    }

    public override void SetPaint(Color color)
    {
        if (idleMode)
        {
            return;
        }
    }

    /// <summary>
    /// Only a BasicStroke's width is recorded, into the inherited strokeWidth; other stroke types
    /// leave the earlier width in place.
    /// </summary>
    public override void SetStroke(Stroke stroke)
    {
        if (idleMode)
        {
            return;
        }

        if (stroke is BasicStroke bs)
        {
            strokeWidth = bs.GetLineWidth();
        }
    }

    public override void SetOpacity(float opacity)
    {
        if (idleMode)
        {
            return;
        }
    }

    public override void ResetOpacity()
    {
        if (idleMode)
        {
            return;
        }
    }

    /// <summary>
    /// Line, shape, oval, polygon and custom-border calls from here on only check idleMode and
    /// produce no output; DrawRect has no check at all.
    /// </summary>
    public override void DrawLine(double x1, double y1, double x2, double y2)
    {
        if (idleMode)
        {
            return;
        }
    }

    public override void Draw(Shape path)
    {
        if (idleMode)
        {
            return;
        }
    }

    public override void DrawRect(double x, double y, double width, double height)
    {
    }

    public override void DrawOval(float x, float y, float width, float height)
    {
        if (idleMode)
        {
            return;
        }
    }

    public override void FillPolygon(int[] xpoints, int[] ypoints, int i)
    {
        if (idleMode)
        {
            return;
        }
    }

    public override void DrawCustomRect(double x, double y, double width, double height, int[] r1, int[] r2, bool doubleBorder)
    {
        if (idleMode)
        {
            return;
        }
    }

    public override void ClipCustomRec(double x, double y, double width, double height, int[] r1, int[] r2)
    {
        if (idleMode)
        {
            return;
        }
    }

    public override void FillCustomRec(double x, double y, double width, double height, int[] r1, int[] r2)
    {
        if (idleMode)
        {
            return;
        }
    }

    public override void DrawCurvedLine(double x, double y, double width, double height, int i, double correctionX, double correctionY,
        int[] r1, int[] r2, double bt, double bb, bool doubleBorder)
    {
        if (idleMode)
        {
            return;
        }
    }

    public override void FillRect(double x, double y, double width, double height)
    {
        if (idleMode)
        {
            return;
        }
    }

    public override void FillOval(float x, float y, float width, float height)
    {
        if (idleMode)
        {
            return;
        }
    }

    public override void SetFont(CachedFontMetrics font)
    {
        if (idleMode)
        {
            return;
        }

        // The font goes to docxDocument as given; RtlMode later calls ApplyFont on it.
        docxDocument.SetFont(font);
    }

    /// <summary>
    /// Only the first non-idle call sets docxDocument.rtl; e.g. RtlMode(true, …) followed by
    /// RtlMode(false, …) leaves rtl true. Every non-idle call still reapplies the current font.
    /// </summary>
    public override void RtlMode(bool enable, bool paragraph)
    {
        if (idleMode)
        {
            return;
        }

        if (!rtlApplied)
        {
            rtlApplied = true;
            docxDocument.rtl = enable;
        }

        docxDocument.ApplyFont();
    }

    public override void StartGroup()
    {
        if (idleMode)
        {
            return;
        }
    }

    public override void EndGroup()
    {
        if (idleMode)
        {
            return;
        }
    }

    public override void DrawString(string str, int x, int y)
    {
        if (idleMode)
        {
            return;
        }

        // Text reaches docxDocument at integer coordinates; the float overload below converts x
        // and y with JavaCast.ToInt first.
        docxDocument.DrawString(str, x, y);
    }

    public override void DrawString(string str, float x, float y)
    {
        if (idleMode)
        {
            return;
        }

        docxDocument.DrawString(str, JavaCast.ToInt(x), JavaCast.ToInt(y));
    }

    public override void DrawImage(CachedImage img, double x, double y, double scaledWidth, double scaledHeight, int id, string title, string alt, string lang, string extras, bool taggedOutput)
    {
        if (idleMode)
        {
            return;
        }

        try
        {
            // The last argument is true only when extras equals Attr.PDF_OPTIONAL_CONTENT. A
            // ForcedTerminationException from this call is swallowed and ends the image call
            // quietly; any other exception passes up.
            docxDocument.DrawImage(img, x, y, scaledWidth, scaledHeight,
                JString.Equals(Attr.PDF_OPTIONAL_CONTENT, extras));
        }
        catch (ForcedTerminationException)
        {
        }
    }

    /// <summary>
    /// Bookmarks, positional destinations, annotations, box hyperlinks, scripts and attachments
    /// only check idleMode and add nothing to the document.
    /// </summary>
    public override void AddBookmark(int level, string label, string destinationID, Renderer originator)
    {
        if (idleMode)
        {
            return;
        }
    }

    public override void AddDestination(float y, string destinationID)
    {
        if (idleMode)
        {
            return;
        }
    }

    public override void AddAnnotation(BBox position, string description)
    {
        if (idleMode)
        {
            return;
        }
    }

    public override void AddHyperlink(BBox position, string href, URL base_, string label)
    {
        if (idleMode)
        {
            return;
        }
    }

    public override void AddJavaScriptAction(string type, string code)
    {
        if (idleMode)
        {
            return;
        }
    }

    public override void EmbedAttachment(BBox position, CachedItem item, string name, string description)
    {
        if (idleMode)
        {
            return;
        }
    }

    /// <summary>
    /// Push keeps no state; PopGContext clears the clip with the all-zero rectangle instead of
    /// returning to one saved here.
    /// </summary>
    public override void PushGContext()
    {
        if (idleMode)
        {
            return;
        }
    }

    public override void PopGContext()
    {
        if (idleMode)
        {
            return;
        }

        docxDocument.SetClip(0, 0, 0, 0);
    }

    public override void AddFormElement(Element element, int type, BBox position, string value, string name, bool checked_,
        Java.Util.List<Option> options, bool multiselect, bool readOnly, int size, int align, string formFont, float fontSize,
        string formFontCharRange, string title, string lang, string extras)
    {
        if (idleMode)
        {
            return;
        }
    }

    /// <summary>
    /// Passes the markup to the document's command writer unchanged and without an idle check.
    /// </summary>
    public virtual void WriteRawMarkup(string markup)
    {
        docxDocument.WriteCmd(markup);
    }

    public override void ApplyWatermarkToCurrentPage(string watermarkID, bool rotated, string alt)
    {
    }

    public override string StartWatermarkOutput(float x, float y, PageSize pageSize, float scale, float opacity,
        float wmscale, float angle, bool print, bool screen)
    {
        // Returns null, and no watermark output is started.
        return null;
    }

    public override void EndWatermarkOutput()
    {
    }

    public override void SetDottedDashed(bool dotted, bool dashed)
    {
        if (idleMode)
        {
            return;
        }
    }

    /// <summary>
    /// From here on the layout calls (margins, tables, rows, cells, paragraphs, lists, links,
    /// floats) have no idle check, so idle mode still builds document structure.
    /// </summary>
    public override void SetHtmlPageMargins(int l, int t, int r, int b)
    {
        docxDocument.SetHtmlPageMargins(l, t, r, b);
    }

    public override void StartTable(Color background, bool noLeadingBreak, float width, float height, int leftMargin,
        int topMargin, int rightMargin, int bottomMargin, string title, string lang, string extras)
    {
        // Width is converted with JavaCast.ToInt; height, title, lang and extras are not passed
        // on.
        docxDocument.StartTable(background, noLeadingBreak, JavaCast.ToInt(width), leftMargin, topMargin, rightMargin, bottomMargin);
    }

    public override void ApplyTableInfo(TableCellDescription[] cellDescs)
    {
        docxDocument.ApplyTableInfo(cellDescs);
    }

    public override void StartRow(TableCellDescription[] cells, Color background, bool keepTableTogether, bool keepRowTogether,
        bool headerRow, string title, float width, float height, string lang, string extras)
    {
        // Only the cells, background and keep/header flags reach docxDocument; title, size, lang
        // and extras are dropped.
        docxDocument.StartRow(cells, background, keepTableTogether, keepRowTogether, headerRow);
    }

    public override void StartCell(Context.StructTag? type, bool skip, float lineHeight, string title, float width, float height,
        string lang, string extras)
    {
        // The repeat flag is true when extras contains Attr.REPEATS_IN_PAGINATED_MEDIA anywhere;
        // null extras gives false without the containment test running.
        docxDocument.StartCell(skip, lineHeight, extras != null && JString.Contains(extras, Attr.REPEATS_IN_PAGINATED_MEDIA));
    }

    public override void EndCell(bool skip)
    {
        docxDocument.EndCell(skip);
    }

    public override void EndRow()
    {
        docxDocument.EndRow();
    }

    public override void EndTable()
    {
        docxDocument.EndTable();
    }

    public override bool IsInTable()
    {
        return docxDocument.IsInTable();
    }

    public override void AddPendingTopMargin(float margin)
    {
        docxDocument.AddPendingTopMargin(margin);
    }

    public override void SetPaddings(BoxWidths paddings)
    {
        docxDocument.SetPaddings(paddings);
    }

    public override bool StartParagraph(TableCellDescription cellDescs, CachedFontMetrics font, bool rtl)
    {
        return docxDocument.StartParagraph(cellDescs, font, rtl);
    }

    public override int GetInlineContinuationDepth()
    {
        return docxDocument.GetInlineContinuationDepth();
    }

    public override void EndInlineContinuationScope(int depthBeforePush)
    {
        docxDocument.EndInlineContinuationScope(depthBeforePush);
    }

    public override void StartParagraph(bool nomargin, int leftMargin, int topMargin, int rightMargin, int bottomMargin,
        float lineHeight, Color bgColor, string title, float width, float height, string lang, string extras, bool span)
    {
        // Same containment test on extras as StartCell; title, width, height and lang are dropped.
        docxDocument.StartParagraph(nomargin, leftMargin, topMargin, rightMargin, bottomMargin, lineHeight, bgColor,
            extras != null && JString.Contains(extras, Attr.REPEATS_IN_PAGINATED_MEDIA), span);
    }

    public override void EndParagraph()
    {
        docxDocument.EndParagraph();
    }

    public override void SuspendParagraph()
    {
        docxDocument.SuspendParagraph();
    }

    public override void FakeParagraph(bool nested)
    {
        docxDocument.FakeParagraph(nested);
    }

    public override bool Spacer(int height)
    {
        return docxDocument.Spacer(height);
    }

    /// <summary>
    /// Swaps page width and height once and saves the originals; e.g. 595 x 842 becomes 842 x 595
    /// with 595 and 842 saved. A second Rotate sees the non-zero saved pair and changes nothing.
    /// </summary>
    public override void Rotate()
    {
        rotated = true;
        reset = false;

        if (notRotetedPageWidth == 0 && notRotetedPageHeight == 0)
        {
            notRotetedPageWidth = pageSize.width;
            notRotetedPageHeight = pageSize.height;

            SetNewPageSize(pageSize.height, pageSize.width);
        }
    }

    /// <summary>
    /// Restores the saved size and zeroes the saved pair, so the next Rotate swaps again; without
    /// an earlier Rotate only the flags change.
    /// </summary>
    public override void Reset()
    {
        rotated = false;
        reset = true;

        if (notRotetedPageWidth > 0 && notRotetedPageHeight > 0)
        {
            SetNewPageSize(notRotetedPageWidth, notRotetedPageHeight);

            notRotetedPageWidth = 0;
            notRotetedPageHeight = 0;
        }
    }

    public override void SetNewWidth(int newWidth)
    {
    }

    public override void ResetWidth()
    {
    }

    /// <summary>
    /// Updates both the inherited page size and docxDocument so the two stay in step.
    /// </summary>
    public override void SetNewPageSize(float width, float height)
    {
        base.SetNewPageSize(width, height);

        docxDocument.SetNewPageSize(width, height);
    }

    public override void EndBlock()
    {
        docxDocument.EndBlock();
    }

    public override void StartFloat(bool left, string title, float width, float height, string lang, string extras)
    {
        docxDocument.StartFloat(left);
    }

    public override void EndFloat()
    {
        docxDocument.EndFloat();
    }

    public override void StartPre()
    {
        docxDocument.StartPre();
    }

    public override void StartText(string title, float width, float height, int id, string lang, string extras)
    {
        // Text blocks are written as footnotes keyed by id; EndText closes the one with the
        // matching id.
        docxDocument.StartFootnote(title, id, lang, extras);
    }

    public override void EndText(int id)
    {
        docxDocument.EndFootnote(id);
    }

    public override void StartList(bool ordered, int type, int hash, string title, float width, float height, string lang, string extras)
    {
        // Short overload supplies start -1 and left padding 40.
        StartList(ordered, type, hash, -1, title, width, height, 40, lang, extras);
    }

    public override void StartList(bool ordered, int type, int hash, int start, string title, float width, float height, float paddingLeft, string lang, string extras)
    {
        // Width is converted with JavaCast.ToInt, while height and paddingLeft stay float.
        docxDocument.StartList(ordered, type, hash, start, JavaCast.ToInt(width), height, paddingLeft);
    }

    public override void EndList(bool addSeparator)
    {
        docxDocument.EndList(addSeparator);
    }

    public override void StartListItem(int level, bool ordered, string num, int hash, string title, float width, float height, Style.TextAlign? align, string lang, string extras, bool lastItem)
    {
        // Here the repeat flag needs extras to equal Attr.REPEATS_IN_PAGINATED_MEDIA exactly,
        // unlike the containment test in StartCell and StartParagraph.
        docxDocument.StartListItem(level, ordered, num, hash, height, align, JString.Equals(Attr.REPEATS_IN_PAGINATED_MEDIA, extras), lastItem);
    }

    public override void EndListItem(Style.TextAlign? align, bool endsNestedList)
    {
        docxDocument.EndListItem(align, endsNestedList);
    }

    public override void StartHyperlink(string url, bool decorated, string title, float width, float height, int id, string lang, string extras)
    {
        // The URL is resolved against GetBase() through LinkTarget.Resolve before it reaches the
        // document.
        docxDocument.StartHyperlink(LinkTarget.Resolve(GetBase(), url), decorated);
    }

    public override void EndHyperlink(bool decorated, int id)
    {
        docxDocument.EndHyperlink(decorated);
    }

    public override void StartDestination(string name)
    {
        docxDocument.StartDestination(name);
    }

    public override void EndDestination(string name)
    {
        docxDocument.EndDestination(name);
    }

    public override void StartDecoration(int style)
    {
        docxDocument.StartDecoration(style);
    }

    public override void EndDecoration(int style)
    {
        docxDocument.EndDecoration(style);
    }

    public override void SetHAlignment(Style.TextAlign? align)
    {
        docxDocument.SetHAlignment(align);
    }

    public override void SetVAlignment(string align)
    {
        docxDocument.SetVAlignment(align);
    }

    public virtual void SetBaselineShift(float shift)
    {
        docxDocument.SetBaselineShift(shift);
    }

    public override void WriteDots()
    {
        docxDocument.WriteDots();
    }

    public override void PageBreak()
    {
        docxDocument.PageBreak();
    }

    public override void LineBreak()
    {
        docxDocument.LineBreak();
    }

    public override void Enable()
    {
        docxDocument.Enable();
    }

    public override void Disable()
    {
        docxDocument.Disable();
    }

    public override void SetBodyBackground(Color c)
    {
        docxDocument.SetBodyBackground(c);
    }

    public override Color GetBodyBackground()
    {
        return docxDocument.GetBodyBackground();
    }

    public override void SetBackground(Color c)
    {
        docxDocument.SetBackground(c);
    }

    public override Color GetBackground()
    {
        return docxDocument.GetBackground();
    }

    /// <summary>
    /// Cell backgrounds set here are ignored; colours reach the document through StartRow and
    /// StartTable.
    /// </summary>
    public override void SetCellBackground(Color c)
    {
    }

    public override void Pass(int no)
    {
        // Tells docxDocument which layout pass is running; the renderer calls 1, then 2.
        docxDocument.Pass(no);
    }

    public override void DrawHorizontalRule(int height, int width, Style.TextAlign? align)
    {
        docxDocument.DrawHorizontalRule(height, width, align);
    }

    public override void DrawHorizontalRule(int percentWidth, int width, int height, Style.TextAlign? align, Color c, Color bg)
    {
        docxDocument.DrawHorizontalRule(percentWidth, width, height, align, c, bg);
    }

    public virtual void DrawHorizontalRule(int percentWidth, int width, int height, Style.TextAlign? align, Color c, Color bg, int marginTop, int marginBottom)
    {
        docxDocument.DrawHorizontalRule(percentWidth, width, height, align, c, bg, marginTop, marginBottom);
    }

    public virtual void WriteDocument(OutputStream os)
    {
        // Finishing is done by disposing docxDocument, which was built on the stream given to the
        // constructor.
        docxDocument.Dispose();
    }

    /// <summary>
    /// Each metadata setter keeps the value in the inherited field and then forwards it to
    /// docxDocument.
    /// </summary>
    public override void SetAuthorName(string authorName)
    {
        this.authorName = authorName;
        docxDocument.SetAuthor(authorName);
    }

    public override void SetDocumentTitle(string documentTitle)
    {
        this.documentTitle = documentTitle;
        docxDocument.SetTitle(documentTitle);
    }

    public override void SetDescription(string description)
    {
        this.description = description;
        docxDocument.SetSubject(description);
    }

    public override void SetKeywords(string keywords)
    {
        this.keywords = keywords;
        docxDocument.SetKeywords(keywords);
    }

    public override void SetSubject(string subject)
    {
        this.subject = subject;
        docxDocument.SetDescription(subject);
    }

    public virtual void SetDocBackground(Color bg)
    {
        // Receives the page background found after the first pass and forwards it to
        // docxDocument's SetDockBackground.
        docxDocument.SetDockBackground(bg);
    }
}
