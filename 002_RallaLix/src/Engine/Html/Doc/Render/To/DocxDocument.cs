using RallaLix.Awt;
using RallaLix.Engine.Cache;
using RallaLix.Engine.Cache.Img;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Rtf;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using TextAlign = RallaLix.Engine.Html.Doc.Style.TextAlign;

namespace RallaLix.Engine.Html.Doc.Render.To;

/// <summary>
/// The WordprocessingML counterpart of RtfDocument: receives the same stream of paragraph, table,
/// list, link and text calls and writes word/document.xml to the output stream, keeping the other
/// package parts (headers, footers, footnotes, images, relationships, properties) for the caller to
/// zip. Like the RTF writer it runs twice; only the second pass writes.
/// </summary>
public class DocxDocument
{
    /// <summary>One file of the DOCX package.</summary>
    public sealed class DocxPart
    {
        private readonly string path;

        private readonly sbyte[] content;

        public DocxPart(string path, sbyte[] content)
        {
            this.path = path;
            this.content = content;
        }

        public string GetPath()
        {
            return path;
        }

        public sbyte[] GetContent()
        {
            return content;
        }
    }

    /// <summary>Where output goes and what was open there when the target was entered.</summary>
    private sealed class Target
    {
        public readonly StringBuilder xml;

        /// <summary>
        /// A w:p is open in this target and must be closed before the target is left.
        /// </summary>
        public bool paragraphOpen;

        /// <summary>
        /// At least one paragraph was written, so no empty paragraph is needed when the target
        /// ends.
        /// </summary>
        public bool hasParagraph;

        public Target(StringBuilder xml)
        {
            this.xml = xml;
        }
    }

    /// <summary>
    /// Only PASS_WRITE appends XML. The eval pass only moves state.
    /// </summary>
    private const int PASS_EVAL = 1;
    private const int PASS_WRITE = 2;

    /// <summary>
    /// Bit flags that share one int, so several can be on at once.
    /// </summary>
    private const int DECORATION_UNDERLINE = 1;
    private const int DECORATION_STRIKETHROUGH = 2;
    private const int DECORATION_SUPERSCRIPT = 4;

    private const int FONT_BOLD = 1;
    private const int FONT_ITALIC = 2;

    /// <summary>English metric units per twip.</summary>
    private const int EMU_PER_TWIP = 635;

    private const string NAMESPACES = " xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\""
        + " xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\""
        + " xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\""
        + " xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\""
        + " xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"";

    private const string XML_HEADER = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>";

    private const string REL_TYPE = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/";

    public bool titlePage;

    public bool rtl;

    private readonly OutputStream output;

    private readonly PageMargins insets;

    private readonly FileCache cache;

    private readonly bool eval;

    /// <summary>Twips per layout unit: the printable page width over the layout width.</summary>
    private readonly double scale;

    private float pageWidth;

    private float pageHeight;

    private bool landscape;

    /// <summary>
    /// Starts in the write pass, so a caller that runs only one pass still gets output.
    /// </summary>
    private int pass = PASS_WRITE;

    /// <summary>
    /// Disable stops writing and most state changes, whatever the pass.
    /// </summary>
    private bool enabled = true;

    private readonly StringBuilder body = new StringBuilder();

    private readonly StringBuilder footnotes = new StringBuilder();

    private StringBuilder header;

    private StringBuilder firstHeader;

    private StringBuilder footer;

    private StringBuilder firstFooter;

    private readonly Stack<Target> targets = new Stack<Target>();

    private Target target;

    private readonly List<DocxPart> parts = new ArrayList<DocxPart>();

    private readonly StringBuilder relationships = new StringBuilder();

    private int relationshipCount;

    private readonly HashMap<string, string> mediaTypes = new HashMap<string, string>();

    private int imageCount;

    /// <summary>
    /// Bookmark ids by name. Each name is bookmarked once, and ids count up from 1.
    /// </summary>
    private readonly HashMap<string, int?> bookmarks = new HashMap<string, int?>();

    private bool hasFootnotes;

    // Paragraph state: the properties of the next paragraph opened for text.
    private string paragraphProperties;

    /// <summary>
    /// StartParagraph calls not yet matched by EndParagraph.
    /// </summary>
    private int paragraphDepth;

    private float pendingTopMargin;

    private TextAlign? halign;

    private bool preformatted;

    private string pendingListMarker;

    private int listDepth;

    // Run state.
    private CachedFontMetrics font;

    private Color color;

    private Color background;

    private Color bodyBackground;

    private Color documentBackground;

    private int decoration;

    private float baselineShift;

    private bool inHyperlink;

    // Table state.
    private int tableDepth;

    /// <summary>
    /// One entry per open table, telling whether its tblGrid was written. Inner tables keep their
    /// own flag.
    /// </summary>
    private readonly Stack<bool?> gridWritten = new Stack<bool?>();

    private TableCellDescription[] rowCells;

    private int cellIndex;

    private Color rowBackground;

    private string valign;

    private BoxWidths paddings;

    private double clipX;

    private double clipY;

    private double clipWidth;

    private double clipHeight;

    private bool htmlMarginsSet;

    private int htmlMarginLeft;

    private int htmlMarginTop;

    private int htmlMarginRight;

    private int htmlMarginBottom;

    private string title;

    private string author;

    private string subject;

    private string keywords;

    private string description;

    /// <param name="eval">Evaluation version: hidden evaluation marks go into the text.</param>
    public DocxDocument(OutputStream os, int htmlWidth, PageSize paperFormat, PageMargins insets, bool landscape, bool eval, bool convertImgToWmf, FileCache cache)
    {
        this.output = os;
        this.insets = insets;
        this.pageWidth = paperFormat.width;
        this.pageHeight = paperFormat.height;
        // A rotated paper format counts as landscape too.
        this.landscape = landscape || paperFormat.rotated;
        this.eval = eval;
        this.cache = cache;
        // Example: paper 612 wide with insets of 72 leaves 468 points = 9360 twips. An htmlWidth
        // of 720 gives scale 13. An htmlWidth below 1 is taken as 1, so there is no division by
        // zero.
        int printableWidth = JavaCast.ToInt((double)((paperFormat.width - insets.left - insets.right) * 20f));
        this.scale = (double)printableWidth / JMath.Max(1, htmlWidth);
        this.target = new Target(body);
    }

    public virtual void Pass(int no)
    {
        // Per-pass state is reset, so the write pass starts like the eval pass did.
        pass = no;
        font = null;
        listDepth = 0;
        pendingListMarker = null;
        paragraphDepth = 0;
        // Only the current target's flag is reset, not those of stacked targets.
        target.paragraphOpen = false;
    }

    private bool Writing()
    {
        return enabled && pass == PASS_WRITE;
    }

    public virtual void Enable()
    {
        enabled = true;
    }

    public virtual void Disable()
    {
        enabled = false;
    }

    private int Twips(double value)
    {
        // Rounds to the nearest twip for values of 0 or more. Example: 10 units at scale 13 give
        // 130.
        return JavaCast.ToInt(value * scale + 0.5);
    }

    private void Write(string xml)
    {
        if (Writing())
        {
            target.xml.Append(xml);
        }
    }

    /// <summary>Raw WordprocessingML written as it is.</summary>
    public virtual void WriteCmd(string markup)
    {
        Write(markup);
    }

    private static string Escape(string text)
    {
        // Attributes here are double-quoted, so " is escaped and the apostrophe can stay.
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < JString.Length(text); i++)
        {
            char c = JString.CharAt(text, i);
            switch (c)
            {
                case '&':
                    sb.Append("&amp;");
                    break;
                case '<':
                    sb.Append("&lt;");
                    break;
                case '>':
                    sb.Append("&gt;");
                    break;
                case '"':
                    sb.Append("&quot;");
                    break;
                default:
                    // Control characters other than tab are not allowed in XML text.
                    if (c >= ' ' || c == '\t')
                    {
                        sb.Append(c);
                    }

                    break;
            }
        }

        return sb.ToString();
    }

    private static string Hex(Color c)
    {
        // Alpha is not written. Each channel gives two uppercase hex digits.
        return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
    }

    private static string Shading(Color c)
    {
        // A null or fully transparent colour gives no shading.
        return c == null || c.alpha == 0 ? "" : "<w:shd w:val=\"clear\" w:color=\"auto\" w:fill=\"" + Hex(c) + "\"/>";
    }

    private string Justification(TextAlign? align)
    {
        switch (align)
        {
            case TextAlign.Center:
                return "center";
            case TextAlign.Right:
                return "right";
            case TextAlign.Justify:
                return "both";
            case TextAlign.Left:
                return "left";
            case TextAlign.End:
                // End and Start follow the document direction, not the direction of a single
                // paragraph.
                return rtl ? "left" : "right";
            case TextAlign.Start:
                return rtl ? "right" : "left";
            default:
                return null;
        }
    }

    // ---- paragraphs ----------------------------------------------------------------------------

    private void EnsureParagraph()
    {
        // At most one paragraph is open per target. None is opened in the eval pass or while
        // disabled.
        if (target.paragraphOpen || !Writing())
        {
            return;
        }

        StringBuilder ppr = new StringBuilder();
        if (paragraphProperties != null)
        {
            ppr.Append(paragraphProperties);
        }

        string jc = Justification(halign);
        if (jc != null)
        {
            ppr.Append("<w:jc w:val=\"").Append(jc).Append("\"/>");
        }

        if (rtl)
        {
            ppr.Append("<w:bidi/>");
        }

        Write("<w:p>" + (ppr.Length() > 0 ? "<w:pPr>" + ppr + "</w:pPr>" : ""));
        target.paragraphOpen = true;
        target.hasParagraph = true;
        // Written right after the paragraph opens, so the marker and its tab lead the paragraph.
        if (pendingListMarker != null)
        {
            string marker = pendingListMarker;
            pendingListMarker = null;
            WriteRun("<w:t xml:space=\"preserve\">" + Escape(marker) + "</w:t><w:tab/>");
        }
    }

    private void CloseParagraph()
    {
        if (!target.paragraphOpen)
        {
            return;
        }

        // An open hyperlink is closed first, since it may not cross the paragraph end.
        if (inHyperlink)
        {
            Write("</w:hyperlink>");
            inHyperlink = false;
        }

        Write("</w:p>");
        target.paragraphOpen = false;
    }

    private string ParagraphProperties(int left, int top, int right, int bottom, float lineHeight, Color background, int outlineLevel)
    {
        StringBuilder ppr = new StringBuilder();
        if (outlineLevel >= 0)
        {
            // Levels above 8 are capped at 8. A negative level writes no outlineLvl.
            ppr.Append("<w:outlineLvl w:val=\"").Append(JMath.Min(8, outlineLevel)).Append("\"/>");
        }

        ppr.Append(Shading(background));
        // Negative margins count as 0. The pending top margin is added to the space before and
        // then used up. Example: top 10, pending 5, scale 13 gives 195.
        ppr.Append("<w:spacing w:before=\"").Append(Twips(JMath.Max(0, top) + pendingTopMargin)).Append("\" w:after=\"").Append(Twips(JMath.Max(0, bottom))).Append("\"");
        if (lineHeight > 0)
        {
            // atLeast lets taller content grow the line past this height.
            ppr.Append(" w:line=\"").Append(Twips(lineHeight)).Append("\" w:lineRule=\"atLeast\"");
        }

        ppr.Append("/>");
        ppr.Append("<w:ind w:left=\"").Append(Twips(JMath.Max(0, left))).Append("\" w:right=\"").Append(Twips(JMath.Max(0, right))).Append("\"/>");
        pendingTopMargin = 0;
        return ppr.ToString();
    }

    /// <summary>
    /// A span continues in a new paragraph with the properties of the current one; otherwise the
    /// open paragraph is closed and the next one takes these margins (in layout units) and line
    /// height. The colour applies to the paragraph's text.
    /// </summary>
    public virtual void StartParagraph(bool nomargin, int leftMargin, int topMargin, int rightMargin, int bottomMargin, float lineHeight, Color c, bool repeats, bool span)
    {
        if (!enabled)
        {
            return;
        }

        CloseParagraph();
        // A span keeps the properties and depth of the paragraph it continues.
        if (span)
        {
            return;
        }

        // The properties are built now, so this paragraph takes the pending top margin even if no
        // text ever opens it. Repeated content is kept with the next paragraph.
        paragraphProperties = (repeats ? "<w:keepNext/>" : "") + ParagraphProperties(nomargin ? 0 : leftMargin, nomargin ? 0 : topMargin, nomargin ? 0 : rightMargin, nomargin ? 0 : bottomMargin, lineHeight, null, -1);
        // Only a fully opaque colour replaces the text colour. Any other leaves it as it was.
        if (c != null && c.alpha == 255)
        {
            color = c;
        }

        preformatted = false;
        paragraphDepth++;
    }

    /// <summary>
    /// Starts a paragraph laid out as a cell: its margins, line height, alignment, background and
    /// outline level come from the description. Always opens one.
    /// </summary>
    public virtual bool StartParagraph(TableCellDescription cell, CachedFontMetrics font, bool rtl)
    {
        if (!enabled)
        {
            return false;
        }

        CloseParagraph();
        paragraphProperties = ParagraphProperties(JavaCast.ToInt(cell.margins.left), JavaCast.ToInt(cell.margins.top), JavaCast.ToInt(cell.margins.right), JavaCast.ToInt(cell.margins.bottom), cell.lineHeight, cell.bgcolor, cell.outlineLevel) + (rtl ? "<w:bidi/>" : "");
        halign = cell.halign;
        SetFont(font);
        preformatted = false;
        paragraphDepth++;
        return true;
    }

    public virtual int GetInlineContinuationDepth()
    {
        return paragraphDepth;
    }

    /// <summary>Ends the paragraphs started after the given depth was read.</summary>
    public virtual void EndInlineContinuationScope(int depthBeforePush)
    {
        while (paragraphDepth > depthBeforePush)
        {
            EndParagraph();
        }
    }

    public virtual void EndParagraph()
    {
        if (!enabled)
        {
            return;
        }

        CloseParagraph();
        paragraphProperties = null;
        halign = null;
        preformatted = false;
        // Depth never drops below 0 when ends outnumber starts.
        if (paragraphDepth > 0)
        {
            paragraphDepth--;
        }
    }

    /// <summary>Closes the open paragraph; text after it starts a new one with the same format.</summary>
    public virtual void SuspendParagraph()
    {
        if (!enabled)
        {
            return;
        }

        CloseParagraph();
    }

    /// <summary>Switches to plain paragraph formatting.</summary>
    public virtual void FakeParagraph(bool nested)
    {
        if (!enabled)
        {
            return;
        }

        CloseParagraph();
        paragraphProperties = null;
        halign = null;
    }

    public virtual void EndBlock()
    {
        if (!enabled)
        {
            return;
        }

        CloseParagraph();
    }

    /// <summary>An empty paragraph of exactly the given height.</summary>
    public virtual bool Spacer(int height)
    {
        // A zero or negative height writes nothing and returns false.
        if (!Writing() || height <= 0)
        {
            return false;
        }

        CloseParagraph();
        // The exact rule fixes the paragraph height to the spacer height, whatever the font.
        Write("<w:p><w:pPr><w:spacing w:before=\"0\" w:after=\"0\" w:line=\"" + Twips(height) + "\" w:lineRule=\"exact\"/></w:pPr></w:p>");
        target.hasParagraph = true;
        return true;
    }

    public virtual void AddPendingTopMargin(float margin)
    {
        pendingTopMargin += margin;
    }

    public virtual void SetHAlignment(TextAlign? align)
    {
        halign = align;
    }

    /// <summary>Vertical alignment of the next cell: top, middle or bottom.</summary>
    public virtual void SetVAlignment(string align)
    {
        valign = align;
    }

    public virtual void StartPre()
    {
        if (!enabled)
        {
            return;
        }

        preformatted = true;
    }

    /// <summary>Floats stay in the text flow, as in the RTF output.</summary>
    public virtual void StartFloat(bool left)
    {
    }

    public virtual void EndFloat()
    {
    }

    // ---- runs ----------------------------------------------------------------------------------

    public virtual void SetFont(CachedFontMetrics fm)
    {
        if (fm != null)
        {
            font = fm;
        }
    }

    /// <summary>Every run carries the current font, so there is nothing to repeat here.</summary>
    public virtual void ApplyFont()
    {
    }

    public virtual void SetColor(Color c)
    {
        color = c;
    }

    public virtual void SetBackground(Color c)
    {
        background = c;
    }

    public virtual Color GetBackground()
    {
        return background;
    }

    public virtual void SetBodyBackground(Color c)
    {
        bodyBackground = c;
    }

    public virtual Color GetBodyBackground()
    {
        return bodyBackground;
    }

    public virtual void SetDockBackground(Color c)
    {
        documentBackground = c;
    }

    public virtual void SetBaselineShift(float shift)
    {
        baselineShift = shift;
    }

    public virtual void StartDecoration(int style)
    {
        decoration |= style;
    }

    public virtual void EndDecoration(int style)
    {
        decoration &= ~style;
    }

    public virtual void SetClip(double x, double y, double width, double height)
    {
        clipX = x;
        clipY = y;
        clipWidth = width;
        clipHeight = height;
    }

    private string RunProperties()
    {
        StringBuilder rpr = new StringBuilder();
        if (font != null)
        {
            Font f = font.DeriveFont();
            string name = f.GetFamily(Locale.ENGLISH);
            // The generic families are mapped to concrete fonts, as in the RTF output.
            if (JString.EqualsIgnoreCase(name, "SansSerif"))
            {
                name = "Arial";
            }
            else if (JString.EqualsIgnoreCase(name, "Serif"))
            {
                name = "Times New Roman";
            }

            rpr.Append("<w:rFonts w:ascii=\"").Append(Escape(name)).Append("\" w:hAnsi=\"").Append(Escape(name)).Append("\" w:cs=\"").Append(Escape(name)).Append("\"/>");
            if ((font.style & FONT_BOLD) != 0)
            {
                rpr.Append("<w:b/><w:bCs/>");
            }

            if ((font.style & FONT_ITALIC) != 0)
            {
                rpr.Append("<w:i/><w:iCs/>");
            }
        }

        if ((decoration & DECORATION_STRIKETHROUGH) != 0)
        {
            rpr.Append("<w:strike/>");
        }

        if (color != null)
        {
            rpr.Append("<w:color w:val=\"").Append(Hex(color)).Append("\"/>");
        }

        if (font != null)
        {
            // Half-points: 16 layout units at 13.075 twips each give 21.
            int halfPoints = JMath.Max(2, JavaCast.ToInt(JMath.Round(font.DeriveFont().GetSize2D() * scale / 10d)));
            rpr.Append("<w:sz w:val=\"").Append(halfPoints).Append("\"/><w:szCs w:val=\"").Append(halfPoints).Append("\"/>");
        }

        if ((decoration & DECORATION_UNDERLINE) != 0)
        {
            rpr.Append("<w:u w:val=\"single\"/>");
        }

        rpr.Append(Shading(background));
        // Superscript decoration or a raised baseline wins over a lowered one.
        if ((decoration & DECORATION_SUPERSCRIPT) != 0 || baselineShift > 0)
        {
            rpr.Append("<w:vertAlign w:val=\"superscript\"/>");
        }
        else if (baselineShift < 0)
        {
            rpr.Append("<w:vertAlign w:val=\"subscript\"/>");
        }

        if (rtl)
        {
            rpr.Append("<w:rtl/>");
        }

        return rpr.ToString();
    }

    private void WriteRun(string content)
    {
        string rpr = RunProperties();
        // A run with no properties gets no rPr element.
        Write("<w:r>" + (rpr.Length > 0 ? "<w:rPr>" + rpr + "</w:rPr>" : "") + content + "</w:r>");
    }

    /// <summary>
    /// Text goes into a run of the open paragraph; preformatted text keeps its line breaks.
    /// </summary>
    public virtual void DrawString(string s, int x, int y)
    {
        // Null or empty text opens no paragraph.
        if (!Writing() || s == null || JString.Length(s) == 0)
        {
            return;
        }

        EnsureParagraph();
        if (preformatted && JString.IndexOf(s, '\n') >= 0)
        {
            // The limit -1 keeps empty pieces, so repeated and trailing newlines each give a
            // break. Example: "a\n\nb" gives two breaks.
            string[] lines = JString.Split(s, "\n", -1);
            StringBuilder content = new StringBuilder();
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                {
                    content.Append("<w:br/>");
                }

                content.Append("<w:t xml:space=\"preserve\">").Append(Escape(lines[i])).Append("</w:t>");
            }

            WriteRun(content.ToString());
            return;
        }

        WriteRun("<w:t xml:space=\"preserve\">" + Escape(s) + "</w:t>");
    }

    public virtual void LineBreak()
    {
        if (!Writing())
        {
            return;
        }

        EnsureParagraph();
        Write("<w:r><w:br/></w:r>");
    }

    public virtual void PageBreak()
    {
        if (!Writing())
        {
            return;
        }

        EnsureParagraph();
        Write("<w:r><w:br w:type=\"page\"/></w:r>");
    }

    /// <summary>A dotted leader to the right margin, as in a table of contents.</summary>
    public virtual void WriteDots()
    {
        if (!Writing())
        {
            return;
        }

        EnsureParagraph();
        WriteRun("<w:ptab w:relativeTo=\"margin\" w:alignment=\"right\" w:leader=\"dot\"/>");
    }

    private string AddRelationship(string type, string targetPath, bool external)
    {
        relationshipCount++;
        // Ids run rId1, rId2 and on, in the order links and parts are added. The package .rels is
        // a separate file with its own ids.
        string id = "rId" + relationshipCount;
        relationships.Append("<Relationship Id=\"").Append(id).Append("\" Type=\"").Append(REL_TYPE).Append(type).Append("\" Target=\"").Append(Escape(targetPath)).Append("\"").Append(external ? " TargetMode=\"External\"" : "").Append("/>");
        return id;
    }

    public virtual void StartHyperlink(string url, bool decorated)
    {
        if (!Writing() || url == null)
        {
            return;
        }

        EnsureParagraph();
        // Links do not nest: an open one is closed before the new one starts.
        if (inHyperlink)
        {
            Write("</w:hyperlink>");
        }

        // "#name" links to a bookmark in the document. Any other URL becomes an external
        // relationship.
        if (JString.StartsWith(url, "#"))
        {
            Write("<w:hyperlink w:anchor=\"" + Escape(JString.Substring(url, 1)) + "\" w:history=\"1\">");
        }
        else
        {
            Write("<w:hyperlink r:id=\"" + AddRelationship("hyperlink", url, true) + "\" w:history=\"1\">");
        }

        inHyperlink = true;
        if (decorated)
        {
            decoration |= DECORATION_UNDERLINE;
        }
    }

    public virtual void EndHyperlink(bool decorated)
    {
        if (inHyperlink)
        {
            Write("</w:hyperlink>");
            inHyperlink = false;
        }

        // The underline is removed whether or not a link was open.
        if (decorated)
        {
            decoration &= ~DECORATION_UNDERLINE;
        }
    }

    public virtual void StartDestination(string name)
    {
        // A name seen before is not bookmarked again, so bookmark names stay unique.
        if (!Writing() || name == null || bookmarks.ContainsKey(name))
        {
            return;
        }

        EnsureParagraph();
        // Ids follow the map size, so the first bookmark gets 1.
        int id = bookmarks.Size() + 1;
        bookmarks.Put(name, id);
        Write("<w:bookmarkStart w:id=\"" + id + "\" w:name=\"" + Escape(name) + "\"/>");
    }

    public virtual void EndDestination(string name)
    {
        // Only names StartDestination recorded get a bookmarkEnd.
        int? id = name == null ? null : bookmarks.Get(name);
        if (!Writing() || id == null)
        {
            return;
        }

        EnsureParagraph();
        Write("<w:bookmarkEnd w:id=\"" + id.Value + "\"/>");
    }

    /// <summary>
    /// Places the image inline at the given size; images lying wholly outside the clip, and
    /// PDF-only optional content, are left out.
    /// </summary>
    public virtual bool DrawImage(CachedImage img, double x, double y, double width, double height, bool optionalContent)
    {
        if (!Writing() || img == null || optionalContent)
        {
            return false;
        }

        // The clip is tested only when it has a positive area. An image that only touches the clip
        // edge counts as outside.
        if (clipWidth > 0 && clipHeight > 0 && (x >= clipX + clipWidth || y >= clipY + clipHeight || x + width <= clipX || y + height <= clipY))
        {
            return false;
        }

        sbyte[] data = img.GetBytes();
        string extension;
        switch (img.GetType())
        {
            case CachedImage.ImageType.PNG:
            case CachedImage.ImageType.PNGE:
                extension = "png";
                break;
            case CachedImage.ImageType.JPEG:
                extension = "jpeg";
                break;
            case CachedImage.ImageType.GIF:
                extension = "gif";
                break;
            case CachedImage.ImageType.BMP:
                extension = "bmp";
                break;
            case CachedImage.ImageType.TIFF:
                extension = "tiff";
                break;
            default:
                extension = null;
                break;
        }

        // Images without bytes or of an unlisted type are logged and left out.
        if (data == null || extension == null)
        {
            if (cache != null)
            {
                cache.Log2(256, "docx.image-type-not-supported");
            }

            return false;
        }

        // imageCount numbers the file name and both drawing ids, so every image gets its own.
        imageCount++;
        string name = "media/image" + imageCount + "." + extension;
        parts.Add(new DocxPart("word/" + name, data));
        // One content-type entry per extension, however many images share it.
        mediaTypes.Put(extension, "image/" + extension);
        string id = AddRelationship("image", name, false);
        // Example: 100 units at scale 13 give 1300 twips, times 635 = 825500 EMU. The multiply is
        // done in long, so large sizes do not overflow int.
        long cx = (long)Twips(width) * EMU_PER_TWIP;
        long cy = (long)Twips(height) * EMU_PER_TWIP;
        EnsureParagraph();
        Write("<w:r><w:drawing><wp:inline><wp:extent cx=\"" + cx + "\" cy=\"" + cy + "\"/><wp:docPr id=\"" + imageCount + "\" name=\"Picture " + imageCount + "\"/>"
            + "<a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><pic:pic>"
            + "<pic:nvPicPr><pic:cNvPr id=\"" + imageCount + "\" name=\"image" + imageCount + "\"/><pic:cNvPicPr/></pic:nvPicPr>"
            + "<pic:blipFill><a:blip r:embed=\"" + id + "\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>"
            + "<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"" + cx + "\" cy=\"" + cy + "\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr>"
            + "</pic:pic></a:graphicData></a:graphic></wp:inline></w:drawing></w:r>");
        return true;
    }

    // ---- rules -----------------------------------------------------------------------------------

    public virtual void DrawHorizontalRule(int height, int width, TextAlign? align)
    {
        DrawHorizontalRule(100, width, height, align, null, null, 0, 0);
    }

    public virtual void DrawHorizontalRule(int percentWidth, int width, int height, TextAlign? align, Color c, Color bg)
    {
        DrawHorizontalRule(percentWidth, width, height, align, c, bg, 0, 0);
    }

    /// <summary>
    /// A paragraph with a bottom border; a rule narrower than the line is indented to its
    /// alignment. Border sizes are in eighths of a point.
    /// </summary>
    public virtual void DrawHorizontalRule(int percentWidth, int width, int height, TextAlign? align, Color c, Color bg, int marginTop, int marginBottom)
    {
        if (!Writing())
        {
            return;
        }

        CloseParagraph();
        // Size is twips × 8 / 20, held to 2..96. Example: 2 units at scale 13 give 26 twips, and
        // 26 × 8 / 20 = 10.
        int size = JMath.Max(2, JMath.Min(96, Twips(height) * 8 / 20));
        int lineWidth = JavaCast.ToInt((pageWidth - insets.left - insets.right) * 20f);
        // Percent is held to 0..100. Example: a 9360-twip line at 50% leaves 4680, and centering
        // gives 2340 on each side.
        int rest = JMath.Max(0, lineWidth * (100 - JMath.Max(0, JMath.Min(100, percentWidth))) / 100);
        int left = align == TextAlign.Center ? rest / 2 : (align == TextAlign.Right ? rest : 0);
        int right = rest - left;
        // The line colour falls back to the background, then to auto.
        Color line = c != null ? c : bg;
        Write("<w:p><w:pPr><w:pBdr><w:bottom w:val=\"single\" w:sz=\"" + size + "\" w:space=\"1\" w:color=\"" + (line == null ? "auto" : Hex(line)) + "\"/></w:pBdr>"
            + "<w:spacing w:before=\"" + Twips(JMath.Max(0, marginTop)) + "\" w:after=\"" + Twips(JMath.Max(0, marginBottom)) + "\"/>"
            + "<w:ind w:left=\"" + left + "\" w:right=\"" + right + "\"/></w:pPr></w:p>");
        target.hasParagraph = true;
    }

    // ---- lists ---------------------------------------------------------------------------------

    public virtual void StartList(bool ordered, int type, int hash, int start, int width, float height, float paddingLeft)
    {
        if (!enabled)
        {
            return;
        }

        CloseParagraph();
        // Depth only sets the item indent. No numbering definitions are written.
        listDepth++;
    }

    /// <summary>An added separator is an empty paragraph after the list.</summary>
    public virtual void EndList(bool addSeparator)
    {
        if (!enabled)
        {
            return;
        }

        CloseParagraph();
        if (listDepth > 0)
        {
            listDepth--;
        }

        if (addSeparator && Writing())
        {
            Write("<w:p/>");
            target.hasParagraph = true;
        }
    }

    /// <summary>
    /// The item's paragraph hangs its marker (bullet or number text) before a tab, indented by
    /// the list depth.
    /// </summary>
    public virtual void StartListItem(int level, bool ordered, string num, int hash, float height, TextAlign? align, bool repeats, bool lastItem)
    {
        if (!enabled)
        {
            return;
        }

        CloseParagraph();
        // Example: depth 2 indents 720. The first line hangs 360 to the left, where the marker
        // sits before its tab. Depth 0 is treated as 1.
        int indent = 360 * JMath.Max(1, listDepth);
        paragraphProperties = (repeats ? "<w:keepNext/>" : "") + "<w:spacing w:before=\"" + Twips(pendingTopMargin) + "\" w:after=\"0\"/><w:ind w:left=\"" + indent + "\" w:hanging=\"360\"/>";
        pendingTopMargin = 0;
        halign = align;
        // An empty marker string is the same as no marker.
        pendingListMarker = num == null || JString.Length(num) == 0 ? null : num;
    }

    public virtual void EndListItem(TextAlign? align, bool endsNestedList)
    {
        if (!enabled)
        {
            return;
        }

        CloseParagraph();
        pendingListMarker = null;
        paragraphProperties = null;
        halign = null;
    }

    // ---- tables --------------------------------------------------------------------------------

    public virtual void StartTable(Color tableBackground, bool noLeadingBreak, int width, int leftMargin, int topMargin, int rightMargin, int bottomMargin)
    {
        if (!enabled)
        {
            return;
        }

        CloseParagraph();
        tableDepth++;
        gridWritten.Push(false);
        // Fixed layout makes the column widths of the grid hold.
        Write("<w:tbl><w:tblPr><w:tblW w:w=\"" + Twips(width) + "\" w:type=\"dxa\"/>" + (leftMargin > 0 ? "<w:tblInd w:w=\"" + Twips(leftMargin) + "\" w:type=\"dxa\"/>" : "") + Shading(tableBackground) + "<w:tblLayout w:type=\"fixed\"/></w:tblPr>");
    }

    /// <summary>The column grid, from the cell widths of the first row described.</summary>
    public virtual void ApplyTableInfo(TableCellDescription[] cellDescs)
    {
        // Only the first described row of each table writes the grid, which comes once, right
        // after tblPr. Nothing is written with no table open.
        if (!enabled || gridWritten.Empty() || gridWritten.Peek() == true || cellDescs == null)
        {
            return;
        }

        StringBuilder grid = new StringBuilder("<w:tblGrid>");
        foreach (TableCellDescription cell in cellDescs)
        {
            // Cells covered by a column span add no grid column.
            if (cell != null && !cell.colspanned)
            {
                grid.Append("<w:gridCol w:w=\"").Append(Twips(cell.width)).Append("\"/>");
            }
        }

        grid.Append("</w:tblGrid>");
        Write(grid.ToString());
        // Replacing the top entry marks only this table's grid as written.
        gridWritten.Pop();
        gridWritten.Push(true);
    }

    public virtual void StartRow(TableCellDescription[] cells, Color background, bool keepTableTogether, bool keepRowTogether, bool headerRow)
    {
        if (!enabled)
        {
            return;
        }

        // Called before w:tr is written, so the grid comes before the first row.
        ApplyTableInfo(cells);
        rowCells = cells;
        cellIndex = 0;
        rowBackground = background;
        // Keeping the table together is mapped to not splitting each row.
        Write("<w:tr><w:trPr>" + (keepRowTogether || keepTableTogether ? "<w:cantSplit/>" : "") + (headerRow ? "<w:tblHeader/>" : "") + "</w:trPr>");
    }

    /// <summary>
    /// Opens the next cell of the row, taking its width, span, background, vertical alignment and
    /// padding from the row's description; a skipped cell continues a row span.
    /// </summary>
    public virtual void StartCell(bool skip, float lineHeight, bool repeats)
    {
        if (!enabled)
        {
            return;
        }

        // Cells beyond the description get no width, span or cell colour, only the row colour.
        TableCellDescription cell = rowCells != null && cellIndex < rowCells.Length ? rowCells[cellIndex] : null;
        cellIndex++;
        StringBuilder tcpr = new StringBuilder("<w:tcPr>");
        if (cell != null)
        {
            tcpr.Append("<w:tcW w:w=\"").Append(Twips(cell.width)).Append("\" w:type=\"dxa\"/>");
            if (cell.colspan > 1)
            {
                tcpr.Append("<w:gridSpan w:val=\"").Append(cell.colspan).Append("\"/>");
            }
        }

        // A skipped cell or a continued row span joins the cell above. The first cell of a span
        // starts the merge.
        if (skip || (cell != null && cell.rowspanned))
        {
            tcpr.Append("<w:vMerge/>");
        }
        else if (cell != null && cell.rowspannedFirst)
        {
            tcpr.Append("<w:vMerge w:val=\"restart\"/>");
        }

        tcpr.Append(Shading(cell != null && cell.bgcolor != null ? cell.bgcolor : rowBackground));
        // Values from SetPaddings and SetVAlignment win over the description and last for this
        // cell only. They are cleared below.
        BoxWidths padding = paddings != null ? paddings : (cell != null ? cell.paddings : null);
        if (padding != null && padding.NotEmpty())
        {
            tcpr.Append("<w:tcMar><w:top w:w=\"").Append(Twips(padding.top)).Append("\" w:type=\"dxa\"/><w:left w:w=\"").Append(Twips(padding.left)).Append("\" w:type=\"dxa\"/><w:bottom w:w=\"").Append(Twips(padding.bottom)).Append("\" w:type=\"dxa\"/><w:right w:w=\"").Append(Twips(padding.right)).Append("\" w:type=\"dxa\"/></w:tcMar>");
        }

        string va = valign != null ? valign : (cell != null ? cell.valign : null);
        if (va != null)
        {
            // Case is ignored. middle and center give center, bottom gives bottom, anything else
            // gives top.
            string v = JString.EqualsIgnoreCase(va, "middle") || JString.EqualsIgnoreCase(va, "center") ? "center" : (JString.EqualsIgnoreCase(va, "bottom") ? "bottom" : "top");
            tcpr.Append("<w:vAlign w:val=\"").Append(v).Append("\"/>");
        }

        tcpr.Append("</w:tcPr>");
        paddings = null;
        valign = null;
        Write("<w:tc>" + tcpr);
        targets.Push(target);
        // The cell writes into the same buffer but with its own paragraph flags. EndCell brings
        // back the outer ones.
        Target cellTarget = new Target(target.xml);
        target = cellTarget;
    }

    /// <summary>A cell must end with a paragraph, so an empty one gets an empty paragraph.</summary>
    public virtual void EndCell(bool skip)
    {
        if (!enabled || targets.Empty())
        {
            return;
        }

        CloseParagraph();
        if (!target.hasParagraph)
        {
            Write("<w:p/>");
        }

        Write("</w:tc>");
        target = targets.Pop();
    }

    public virtual void EndRow()
    {
        if (!enabled)
        {
            return;
        }

        Write("</w:tr>");
        rowCells = null;
    }

    public virtual void EndTable()
    {
        // EndTable with no open table does nothing, so gridWritten stays balanced.
        if (!enabled || tableDepth == 0)
        {
            return;
        }

        Write("</w:tbl>");
        tableDepth--;
        gridWritten.Pop();
    }

    public virtual bool IsInTable()
    {
        return tableDepth > 0;
    }

    /// <summary>Cell padding for the next cell started.</summary>
    public virtual void SetPaddings(BoxWidths paddings)
    {
        this.paddings = paddings;
    }

    // ---- notes, headers and footers ----------------------------------------------------------------

    private void EnterTarget(StringBuilder xml)
    {
        targets.Push(target);
        target = new Target(xml);
    }

    private void LeaveTarget()
    {
        CloseParagraph();
        if (!target.hasParagraph)
        {
            Write("<w:p/>");
        }

        target = targets.Pop();
    }

    /// <summary>
    /// A text block with a positive id becomes a footnote: the reference goes into the open
    /// paragraph and the text that follows into the note, until EndFootnote.
    /// </summary>
    public virtual void StartFootnote(string title, int id, string lang, string extras)
    {
        if (!Writing() || id <= 0)
        {
            return;
        }

        EnsureParagraph();
        // The reference is written before the target switches, so it lands in the paragraph the
        // note belongs to.
        Write("<w:r><w:rPr><w:vertAlign w:val=\"superscript\"/></w:rPr><w:footnoteReference w:id=\"" + id + "\"/></w:r>");
        hasFootnotes = true;
        EnterTarget(footnotes);
        Write("<w:footnote w:id=\"" + id + "\">");
    }

    public virtual void EndFootnote(int id)
    {
        if (!Writing() || id <= 0 || targets.Empty())
        {
            return;
        }

        LeaveTarget();
        // After LeaveTarget the outer target is current, so the closing tag goes straight to the
        // footnotes buffer.
        Write("</w:footnote>", footnotes);
    }

    private void Write(string xml, StringBuilder into)
    {
        if (Writing())
        {
            into.Append(xml);
        }
    }

    public virtual void StartHeader(bool firstPage)
    {
        if (!Writing())
        {
            return;
        }

        // A later header of the same kind replaces the earlier one.
        StringBuilder xml = new StringBuilder();
        if (firstPage)
        {
            firstHeader = xml;
        }
        else
        {
            header = xml;
        }

        EnterTarget(xml);
    }

    public virtual void EndHeader()
    {
        if (Writing() && !targets.Empty())
        {
            LeaveTarget();
        }
    }

    public virtual void StartFooter(bool firstPage)
    {
        if (!Writing())
        {
            return;
        }

        StringBuilder xml = new StringBuilder();
        if (firstPage)
        {
            firstFooter = xml;
        }
        else
        {
            footer = xml;
        }

        EnterTarget(xml);
        // The hidden line counts as the footer's paragraph, so no empty one is added when the
        // footer ends.
        if (eval)
        {
            Write("<w:p><w:r><w:rPr><w:vanish/></w:rPr><w:t>Eval Footer</w:t></w:r></w:p>");
            target.hasParagraph = true;
        }
    }

    public virtual void EndFooter()
    {
        if (Writing() && !targets.Empty())
        {
            LeaveTarget();
        }
    }

    // ---- page and document ---------------------------------------------------------------------

    /// <summary>Margins of the HTML page; only the first call takes effect.</summary>
    public virtual void SetHtmlPageMargins(int l, int t, int r, int b)
    {
        if (htmlMarginsSet)
        {
            return;
        }

        htmlMarginLeft = l;
        htmlMarginTop = t;
        htmlMarginRight = r;
        htmlMarginBottom = b;
        htmlMarginsSet = true;
    }

    public virtual void SetNewPageSize(float width, float height)
    {
        pageWidth = width;
        pageHeight = height;
        // Orientation now follows the new size alone.
        landscape = width > height;
    }

    public virtual void SetTitle(string title)
    {
        this.title = title;
    }

    public virtual void SetAuthor(string author)
    {
        this.author = author;
    }

    public virtual void SetSubject(string subject)
    {
        this.subject = subject;
    }

    public virtual void SetKeywords(string keywords)
    {
        this.keywords = keywords;
    }

    public virtual void SetDescription(string description)
    {
        this.description = description;
    }

    public virtual List<DocxPart> GetDocxParts()
    {
        return parts;
    }

    private static sbyte[] Bytes(string xml)
    {
        return JString.GetBytes(xml);
    }

    private string HeaderFooterPart(string kind, string file, StringBuilder xml)
    {
        string root = kind == "header" ? "w:hdr" : "w:ftr";
        parts.Add(new DocxPart("word/" + file, Bytes(XML_HEADER + "<" + root + NAMESPACES + ">" + xml + "</" + root + ">")));
        // The relationship is added when the part is made, so its id matches the reference in
        // sectPr.
        return AddRelationship(kind, file, false);
    }

    private string SectionProperties()
    {
        // The first-page parts are shown only when titlePage adds titlePg.
        StringBuilder sect = new StringBuilder("<w:sectPr>");
        if (header != null)
        {
            sect.Append("<w:headerReference w:type=\"default\" r:id=\"").Append(HeaderFooterPart("header", "header1.xml", header)).Append("\"/>");
        }

        if (firstHeader != null)
        {
            sect.Append("<w:headerReference w:type=\"first\" r:id=\"").Append(HeaderFooterPart("header", "header2.xml", firstHeader)).Append("\"/>");
        }

        if (footer != null)
        {
            sect.Append("<w:footerReference w:type=\"default\" r:id=\"").Append(HeaderFooterPart("footer", "footer1.xml", footer)).Append("\"/>");
        }

        if (firstFooter != null)
        {
            sect.Append("<w:footerReference w:type=\"first\" r:id=\"").Append(HeaderFooterPart("footer", "footer2.xml", firstFooter)).Append("\"/>");
        }

        // Page size in twips, 20 per point. Example: 612 × 20 = 12240.
        sect.Append("<w:pgSz w:w=\"").Append(JavaCast.ToInt(pageWidth * 20f)).Append("\" w:h=\"").Append(JavaCast.ToInt(pageHeight * 20f)).Append("\"").Append(landscape ? " w:orient=\"landscape\"" : "").Append("/>");
        // The page margins add the HTML page margins, converted from layout units.
        sect.Append("<w:pgMar w:top=\"").Append(JavaCast.ToInt(insets.top * 20f) + Twips(htmlMarginTop)).Append("\" w:right=\"").Append(JavaCast.ToInt(insets.right * 20f) + Twips(htmlMarginRight)).Append("\" w:bottom=\"").Append(JavaCast.ToInt(insets.bottom * 20f) + Twips(htmlMarginBottom)).Append("\" w:left=\"").Append(JavaCast.ToInt(insets.left * 20f) + Twips(htmlMarginLeft)).Append("\" w:header=\"").Append(JavaCast.ToInt(insets.top * 20f)).Append("\" w:footer=\"").Append(JavaCast.ToInt(insets.bottom * 20f)).Append("\" w:gutter=\"0\"/>");
        if (titlePage)
        {
            sect.Append("<w:titlePg/>");
        }

        sect.Append("</w:sectPr>");
        return sect.ToString();
    }

    private string CoreProperty(string element, string value)
    {
        return value == null ? "" : "<" + element + ">" + Escape(value) + "</" + element + ">";
    }

    /// <summary>
    /// Writes word/document.xml to the output stream and collects the other package parts for
    /// GetDocxParts.
    /// </summary>
    public virtual void Dispose()
    {
        // Forced into the write pass and enabled, so the closing markup and package parts are
        // always written.
        pass = PASS_WRITE;
        enabled = true;
        // Closes any footnote, header, footer or cell target still open, adding an empty paragraph
        // where one is needed.
        while (!targets.Empty())
        {
            LeaveTarget();
        }

        CloseParagraph();
        // Built before the body is put together, because it adds the header and footer parts and
        // their relationships. sectPr must close the body.
        string sectPr = SectionProperties();
        // A background set by SetDockBackground wins over the body's.
        Color pageBackground = documentBackground != null ? documentBackground : bodyBackground;
        StringBuilder doc = new StringBuilder(XML_HEADER);
        doc.Append("<w:document").Append(NAMESPACES).Append(">");
        if (pageBackground != null)
        {
            doc.Append("<w:background w:color=\"").Append(Hex(pageBackground)).Append("\"/>");
        }

        doc.Append("<w:body>");
        if (eval)
        {
            doc.Append("<w:p><w:r><w:rPr><w:vanish/></w:rPr><w:t>Eval]</w:t></w:r></w:p>");
        }

        doc.Append(body).Append(sectPr).Append("</w:body></w:document>");
        // The separators take footnote ids -1 and 0, which is why StartFootnote skips ids below 1.
        if (hasFootnotes)
        {
            parts.Add(new DocxPart("word/footnotes.xml", Bytes(XML_HEADER + "<w:footnotes" + NAMESPACES + ">"
                + "<w:footnote w:type=\"separator\" w:id=\"-1\"><w:p><w:r><w:separator/></w:r></w:p></w:footnote>"
                + "<w:footnote w:type=\"continuationSeparator\" w:id=\"0\"><w:p><w:r><w:continuationSeparator/></w:r></w:p></w:footnote>"
                + footnotes + "</w:footnotes>")));
            AddRelationship("footnotes", "footnotes.xml", false);
        }

        // displayBackgroundShape is what makes Word show the w:background colour.
        parts.Add(new DocxPart("word/settings.xml", Bytes(XML_HEADER + "<w:settings" + NAMESPACES + ">" + (pageBackground != null ? "<w:displayBackgroundShape/>" : "") + "</w:settings>")));
        AddRelationship("settings", "settings.xml", false);
        // Made after the last AddRelationship call, since it must list them all.
        parts.Add(new DocxPart("word/_rels/document.xml.rels", Bytes(XML_HEADER + "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" + relationships + "</Relationships>")));
        parts.Add(new DocxPart("_rels/.rels", Bytes(XML_HEADER + "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
            + "<Relationship Id=\"rId1\" Type=\"" + REL_TYPE + "officeDocument\" Target=\"word/document.xml\"/>"
            + "<Relationship Id=\"rId2\" Type=\"http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties\" Target=\"docProps/core.xml\"/>"
            + "</Relationships>")));
        parts.Add(new DocxPart("docProps/core.xml", Bytes(XML_HEADER + "<cp:coreProperties xmlns:cp=\"http://schemas.openxmlformats.org/package/2006/metadata/core-properties\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\">"
            + CoreProperty("dc:title", title) + CoreProperty("dc:subject", subject) + CoreProperty("dc:creator", author) + CoreProperty("cp:keywords", keywords) + CoreProperty("dc:description", description)
            + "</cp:coreProperties>")));
        StringBuilder types = new StringBuilder(XML_HEADER + "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
            + "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>");
        Iterator<string> extensions = mediaTypes.KeySet().Iterator();
        while (extensions.HasNext())
        {
            string extension = extensions.Next();
            types.Append("<Default Extension=\"").Append(extension).Append("\" ContentType=\"").Append(mediaTypes.Get(extension)).Append("\"/>");
        }

        string wml = "application/vnd.openxmlformats-officedocument.wordprocessingml.";
        types.Append("<Override PartName=\"/word/document.xml\" ContentType=\"").Append(wml).Append("document.main+xml\"/>");
        types.Append("<Override PartName=\"/word/settings.xml\" ContentType=\"").Append(wml).Append("settings+xml\"/>");
        if (hasFootnotes)
        {
            types.Append("<Override PartName=\"/word/footnotes.xml\" ContentType=\"").Append(wml).Append("footnotes+xml\"/>");
        }

        // Header and footer parts need their own override. Media types go by the extension
        // defaults above.
        for (int i = 0; i < parts.Size(); i++)
        {
            string path = parts.Get(i).GetPath();
            if (JString.StartsWith(path, "word/header"))
            {
                types.Append("<Override PartName=\"/").Append(path).Append("\" ContentType=\"").Append(wml).Append("header+xml\"/>");
            }
            else if (JString.StartsWith(path, "word/footer"))
            {
                types.Append("<Override PartName=\"/").Append(path).Append("\" ContentType=\"").Append(wml).Append("footer+xml\"/>");
            }
        }

        types.Append("<Override PartName=\"/docProps/core.xml\" ContentType=\"application/vnd.openxmlformats-package.core-properties+xml\"/></Types>");
        // The content types come after every part is known.
        parts.Add(new DocxPart("[Content_Types].xml", Bytes(types.ToString())));
        // Only the main document goes to the stream. The other parts are left for GetDocxParts.
        sbyte[] main = Bytes(doc.ToString());
        output.Write(main, 0, main.Length);
        output.Flush();
    }
}
