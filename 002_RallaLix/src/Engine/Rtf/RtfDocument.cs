/*
 * Turns a sequence of layout calls (paragraphs, text runs, lists, tables, images, footnotes) into
 * RTF markup written through a Cp1252 PrintStream. The caller drives it in two passes: after
 * Pass(1) nothing is emitted while the font, color and list tables and the list numbers are built
 * up, and Pass(2) prints the RTF header with those tables and then accepts body output, which
 * Dispose closes. Text goes through Write, which escapes it, and commands go through WriteCmd or
 * WriteStyle; all three send code to the innermost open RtfTable if there is one, otherwise to a
 * document buffer that FlushBuffer prints. Nested RtfTables hand their finished code to their
 * parent, and the outermost table's code joins the document buffer when it ends. The flags
 * spaceNeeded, paragraphStart and paragraphSuspended, shared by nearly every method, decide where
 * delimiter spaces go and when leading white space is dropped.
 */
namespace RallaLix.Engine.Rtf {

    using RallaLix.Java.Util;

    using AffineTransform = RallaLix.Awt.AffineTransform;
    using AwtColor = RallaLix.Awt.Color;
    using BufferedImage = RallaLix.Awt.BufferedImage;
    using Font = RallaLix.Awt.Font;
    using FontRenderContext = RallaLix.Awt.FontRenderContext;
    using Graphics = RallaLix.Awt.Graphics;
    using Graphics2D = RallaLix.Awt.Graphics2D;
    using ImageIO = RallaLix.Awt.ImageIO;
    using LineMetrics = RallaLix.Awt.LineMetrics;
    using RectangularShape = RallaLix.Awt.RectangularShape;
    using RenderedImage = RallaLix.Awt.RenderedImage;
    using RenderingHints = RallaLix.Awt.RenderingHints;
    using FileCache = RallaLix.Engine.Cache.FileCache;
    using CachedImage = RallaLix.Engine.Cache.Img.CachedImage;
    using BmpConverter = RallaLix.Engine.Cache.Img.BmpConverter;
    using ImageFileFormatException = RallaLix.Engine.Cache.Img.ImageFileFormatException;
    using CachedFontMetrics = RallaLix.Engine.Fonts.CachedFontMetrics;
    using Color = RallaLix.Engine.Html.Doc.Color;
    using TextAlign = RallaLix.Engine.Html.Doc.Style.TextAlign;
    using BBox = RallaLix.Engine.Html.Doc.Util.BBox;
    using BoxWidths = RallaLix.Engine.Html.Doc.Util.BoxWidths;
    using OutputStream = RallaLix.Java.Io.OutputStream;
    using PrintStream = RallaLix.Java.Io.PrintStream;
    using ByteArrayOutputStream = RallaLix.Java.Io.ByteArrayOutputStream;
    using UnsupportedEncodingException = RallaLix.Java.Io.UnsupportedEncodingException;
    using IOException = System.IO.IOException;
    using RuntimeException = RallaLix.Java.Lang.RuntimeException;
    using StringBuilder = RallaLix.Java.Lang.StringBuilder;
    using JavaCast = RallaLix.Java.Lang.JavaCast;
    using JCharacter = RallaLix.Java.Lang.JCharacter;
    using JInteger = RallaLix.Java.Lang.JInteger;
    using JString = RallaLix.Java.Lang.JString;
    using Math = RallaLix.Java.Lang.JMath;

    /// <summary>
    /// Converts the HTML layout to RTF and writes the result to an output stream.
    /// </summary>
    public class RtfDocument {

        /// <summary>
        /// Per-item list state pushed by StartListItem and popped by EndListItem; TakeListPrefix
        /// reads the top entry to choose the prefix that the next paragraph end carries. bullet is
        /// the \pn group written once for the item's first paragraph, indent is the group used for
        /// later paragraphs, and reset is the code EndListItem writes once the bullet has been
        /// used.
        /// </summary>
        public class ListItem {
            /// <summary>
            /// Table that was current when the item started; TakeListPrefix returns an empty prefix
            /// while a different table is current, so an item's prefix is not written into the
            /// cells of a table opened inside the item.
            /// </summary>
            public RtfTable table;
            public string bullet;
            public string indent;
            public string reset;

            /// <summary>
            /// bulletPending stays true until TakeListPrefix hands out the bullet;
            /// bulletPendingBeforeLastPar keeps the value from before that call, so EndListItem can
            /// restore it when it cuts the trailing paragraph that used the prefix.
            /// </summary>
            public bool bulletPending;
            public bool bulletPendingBeforeLastPar;
            /// <summary>
            /// Prefix handed out by the last EndParagraph, or null when the last prefix came from
            /// StartParagraph or FakeParagraph; EndListItem looks for this string followed by \par
            /// at the end of the output to remove that paragraph end.
            /// </summary>
            public string lastPar;

            /// <summary>
            /// Both flags start true, so the first prefix taken for a new item is the bullet rather
            /// than the plain indent.
            /// </summary>
            public ListItem() {
                bulletPending = true;
                bulletPendingBeforeLastPar = true;
            }
        }

        /// <summary>
        /// Values stored in pass by Pass(); the writers only emit in PASS_WRITE, while StartList
        /// assigns list numbers and RegisterBackground adds colors only in PASS_EVAL.
        /// </summary>
        private const int PASS_EVAL = 1;
        private const int PASS_WRITE = 2;

        /// <summary>
        /// Category value handed to cache.Log2 together with the messages from SetClip, EmbedImage,
        /// DrawImage and DrawString.
        /// </summary>
        private const int LOG_RTF = 256;

        /// <summary>
        /// Image types handed to the BufferedImage constructor: the RGB type for the one-pixel fill
        /// of a colored rule, and the ARGB type, which has an alpha channel, for the glyph pictures
        /// made by RenderGlyph.
        /// </summary>
        private const int IMAGE_TYPE_INT_RGB = 1;
        private const int IMAGE_TYPE_INT_ARGB = 2;

        private const int DECORATION_UNDERLINE = 1;
        private const int DECORATION_STRIKETHROUGH = 2;
        private const int DECORATION_SUPERSCRIPT = 4;

        /// <summary>
        /// Style codes compared with CachedFontMetrics.style and Font.GetStyle() in the two SetFont
        /// overloads; 3 is bold and italic together, and any other value writes no weight or slant
        /// code at all.
        /// </summary>
        private const int FONT_PLAIN = 0;
        private const int FONT_BOLD = 1;
        private const int FONT_ITALIC = 2;
        private const int FONT_BOLD_ITALIC = 3;

        /// <summary>
        /// paperFormat gives page width and height, and insets the page margins, both in points:
        /// every use multiplies them by 20 to get twips (1/20 point), the unit RTF uses for page
        /// sizes and margins.
        /// </summary>
        private PageSize paperFormat;
        private PageMargins insets;

        /// <summary>
        /// Example: a width of 595 with insets of 36 on each side gives (595 - 36 - 36) * 20 =
        /// 10460 twips.
        /// </summary>
        private int printableWidth; // printable page width (page width - left margin - right margin), twips
        private double scale;
        // printable area width / browser window width: how much of the
        // layout width fits into a single page

        private int pageBreakPosition;

        /// <summary>
        /// Only the constructor assigns currentOffset and pageBreakPosition, so GetCurrentOffset
        /// always returns 0 and GetPageBreakPosition always returns -1.
        /// </summary>
        private int currentOffset;

        /// <summary>
        /// Document-level RTF code not yet printed. FlushBuffer prints it and swaps in a new
        /// builder; while a table is open most writes go to that table instead, and the table's
        /// code joins this buffer only when the outermost table ends.
        /// </summary>
        private StringBuilder buffer;

        // active colors
        private Color color;
        /// <summary>
        /// Kept by SetBackground so that a later SetBackground(null) can tell whether there is a
        /// background to reset; GetBackground returns a new Color built from it. The color field
        /// above is set by SetColor and SetBorderColor and is the ink RenderGlyph paints with.
        /// </summary>
        private Color background;
        // active font
        private Font font;

        // active font and color codes
        private string fontCode;
        /// <summary>
        /// fontCode and colorCode hold the codes last produced by SetFont and SetColor; StartList
        /// and StartListItem repeat them inside list definitions and \listtext groups, and
        /// ApplyFont writes fontCode again.
        /// </summary>
        private string colorCode;

        // document info
        private string title;
        /// <summary>
        /// title and author are stored already escaped and printed into the \info group by Pass(2),
        /// so they count only when set before the write pass starts.
        /// </summary>
        private string author;

        // Color table
        private string colorTable;
        /// <summary>
        /// Maps Color.ToString() to a 1-based color table index, so colors with the same string
        /// share one entry. Numbering starts at 1 because Pass(2) prints the table as "{\colortbl;"
        /// with an empty first entry; the first color added, for example pure red as
        /// "\red255\green0\blue0;", becomes \cf1.
        /// </summary>
        private HashMap<object, object> colorIndexes;

        // Font table
        private string fontTable;
        /// <summary>
        /// Maps a font name to its index in fontTable, numbered from 1 in order of first use by
        /// either SetFont overload.
        /// </summary>
        private HashMap<object, object> fontIndexes;

        // List table
        private string listTable;

        // List Override table
        private string listOverrideTable;
        /// <summary>
        /// Maps a list's hash, as a string, to its list number; StartList fills it only during the
        /// evaluation pass and StartListItem reads it in both passes. It is created on first use,
        /// so it stays null in a document without lists.
        /// </summary>
        private HashMap<object, object> listNumbers;
        /// <summary>
        /// Counter behind the list numbers, so the first list gets 1; Pass does not reset it.
        /// </summary>
        private int listCount;
        /// <summary>
        /// Open list items, innermost on top; Pass clears it so entries left over from the
        /// evaluation pass do not reach the write pass.
        /// </summary>
        private Stack<object> listItems;
        /// <summary>
        /// Set by EndListItem after it writes \par and cleared by Write; StartListItem then skips
        /// its own \par, so two consecutive items are not separated by an empty paragraph.
        /// </summary>
        private bool listItemEnded;
        /// <summary>
        /// Innermost open table, or null outside tables; while it is set, Write, WriteCmd and
        /// WriteStyle append to it instead of to buffer, and several methods add an \itap code for
        /// its nesting level.
        /// </summary>
        private RtfTable table;
        /// <summary>
        /// Enclosing tables of the current nested table, outermost at the bottom; EndTable pops one
        /// back into table when a nested table ends.
        /// </summary>
        private Stack<object> tables;
        /// <summary>
        /// Cleared by Disable and set by Enable; while false the writers and most formatting
        /// methods return without output and without changing state.
        /// </summary>
        private bool enabled;
        /// <summary>
        /// When true, Write puts one space in front of the next text. An RTF control word such as
        /// \b ends at a following space, which the reader swallows, so without that space the text
        /// would merge into the command ("\bHello" instead of "\b Hello"). WriteCmd and WriteStyle
        /// set it, Write clears it after output.
        /// </summary>
        private bool spaceNeeded;
        /// <summary>
        /// True from the start of a paragraph, cell or list item until the first visible text;
        /// while it or paragraphSuspended holds, Write strips leading spaces and drops text that is
        /// only white space, and StartListItem and StartParagraph skip their leading \par.
        /// </summary>
        private bool paragraphStart;
        private bool paragraphSuspended;
        /// <summary>
        /// Set by StartPre and cleared by the next StartParagraph; while true, Write keeps leading
        /// spaces even at the start of a paragraph.
        /// </summary>
        private bool preformatted;

        /// <summary>
        /// When set, Pass(2) adds the \pnseclvl1 to \pnseclvl5 numbering groups to the header.
        /// </summary>
        public bool titlePage;

        /// <summary>
        /// Makes SetHtmlPageMargins first-call-wins; later calls leave the stored margins
        /// unchanged.
        /// </summary>
        private bool htmlMarginsSet;

        // in-browser page margins
        private int htmlMarginLeft;
        /// <summary>
        /// HTML page margins in layout units; Pass(2) adds them, scaled to twips, to the paper
        /// insets in the section margins, so they take effect only when set before the write pass.
        /// </summary>
        private int htmlMarginTop;
        private int htmlMarginRight;
        private int htmlMarginBottom;

        /// <summary>
        /// When true, DrawImage re-encodes every image through BmpConverter as an \emfblip picture;
        /// when false only calls with forceWmf take that path and the rest embed their own bytes
        /// through EmbedImage.
        /// </summary>
        private bool convertImgToWmf;

        /// <summary>
        /// Document text direction; StartParagraph combines it with the paragraph's own flag, and
        /// RtfTable reads it through its document reference for \rtlrow and \rtlpar.
        /// </summary>
        public bool rtl;
        /// <summary>
        /// Opened with the Cp1252 encoding and without automatic flushing, so FlushBuffer and
        /// Dispose flush it explicitly.
        /// </summary>
        private PrintStream output;
        /// <summary>
        /// Set by SetHAlignment for Justify and cleared by EndParagraph; while it holds, LineBreak
        /// writes \line instead of \par so the break stays inside the justified paragraph.
        /// </summary>
        private bool justified;

        // current conversion pass
        private int pass;
        /// <summary>
        /// When true, Pass(2) and StartFooter add hidden-text (\v) groups to the output.
        /// </summary>
        private bool eval;
        /// <summary>
        /// Set by StartFootnote for an endnote; Pass(2) reads it while writing the header, so only
        /// endnotes met before the write pass change the header.
        /// </summary>
        private bool hasEndnotes;

        /// <summary>
        /// Used in this class only for Log2 calls.
        /// </summary>
        private FileCache cache;

        /// <summary>
        /// BoxWidths pushed by StartParagraph and popped by EndParagraph. Left and right margins
        /// are summed over the whole stack, so nested blocks indent cumulatively: an outer left
        /// margin of 20 and an inner one of 10 give \li for 30 layout units. Top and bottom spacing
        /// come only from the newest entry.
        /// </summary>
        private Stack<object> margins;
        /// <summary>
        /// Set by SetClip and returned unchanged by GetClipBounds; no other code in this class
        /// reads it.
        /// </summary>
        private BBox clip;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="os">Output stream</param>
        /// <param name="htmlWidth">Full page width (in pixels) in browser</param>
        /// <param name="paperFormat">Output paper size</param>
        /// <param name="insets">Paper insets (margins)</param>
        /// <param name="titlePage">Whether the first page should be treated separately</param>
        /// <param name="eval">Whether EVAL version (i.e. with watermark)</param>
        /// <param name="convertImgToWmf">Whether to convert images to metafiles or embed them as they are</param>
        public RtfDocument(OutputStream os, int htmlWidth, PageSize paperFormat, PageMargins insets, bool titlePage, bool eval, bool convertImgToWmf, FileCache cache) {
            this.paperFormat = paperFormat;
            this.insets = insets;

            this.pageBreakPosition = -1;

            this.currentOffset = 0;

            this.buffer = new StringBuilder();

            this.color = null;
            this.background = null;
            this.font = null;

            this.fontCode = "";
            this.colorCode = "";
            this.colorTable = "";
            this.colorIndexes = new HashMap<object, object>();

            this.fontTable = "";
            this.fontIndexes = new HashMap<object, object>();

            this.listTable = "";

            this.listOverrideTable = "";

            this.listCount = 0;

            this.listItems = new Stack<object>();
            this.listItemEnded = false;

            this.tables = new Stack<object>();

            this.enabled = true;
            this.spaceNeeded = true;
            this.paragraphStart = true;
            this.paragraphSuspended = false;

            this.preformatted = false;

            this.titlePage = titlePage;

            // Page width minus left and right insets, times 20 for twips; JavaCast.ToInt drops the
            // fraction.
            this.printableWidth = JavaCast.ToInt((double)((paperFormat.width - insets.left - insets.right) * 20f));
            this.htmlMarginsSet = false;

            this.htmlMarginLeft = 0;
            this.htmlMarginTop = 0;
            this.htmlMarginRight = 0;
            this.htmlMarginBottom = 0;

            this.margins = new Stack<object>();
            try {
                // Fails only when the Cp1252 encoding is unavailable; that case is rethrown as a
                // RuntimeException.
                this.output = new PrintStream(os, false, "Cp1252");
            } catch (UnsupportedEncodingException e) {
                throw new RuntimeException(e);
            }
            // Math.Max(1, htmlWidth) keeps a zero or negative width from dividing by zero or
            // giving a negative scale; in that case scale equals printableWidth.
            this.scale = (double)printableWidth / (double)Math.Max(1, htmlWidth);

            this.eval = eval;
            this.convertImgToWmf = convertImgToWmf;
            this.cache = cache;
        }

        /// <summary>
        /// Sets the current conversion pass.
        /// </summary>
        /// <param name="no">1 for the evaluation pass, 2 for the writing pass.</param>
        public virtual void Pass(int no) {
            // Meant to be called with 1 and then 2 before the matching layout run. Clearing font
            // makes the first SetFont of the pass write its codes again, and clearing listItems
            // drops items left open by the previous pass.
            pass = no;
            font = null;
            listItems.Clear();
            listItemEnded = false;

            if (no == PASS_WRITE) {
                // The \rtf1 group opened here stays open for the whole body and is closed by the
                // single brace that Dispose prints.
                string L2 = "{\\rtf1\\ansi\\deff0\\deflang1033\\deflangfe1033 ";
                L2 = L2 + "{\\info " + (title != null ? "{\\title " + title + "}" : "") +
                        (author != null ? "{\\author " + author + "}" : "") + "}";

                // The five \pnseclvl groups are added only for a title page and precede the \sectd
                // section settings.
                L2 = L2 + (titlePage ? "{\\*\\pnseclvl1\\pnucrm\\pnstart1\\pnindent720\\pnhang"
                        + "{\\pntxta .}}{\\*\\pnseclvl2\\pnucltr\\pnstart1\\pnindent720\\pnhang"
                        + "{\\pntxta .}}{\\*\\pnseclvl3\\pndec\\pnstart1\\pnindent720\\pnhang"
                        + "{\\pntxta .}}{\\*\\pnseclvl4\\pnlcltr\\pnstart1\\pnindent720\\pnhang"
                        + "{\\pntxta )}}{\\*\\pnseclvl5\\pndec\\pnstart1\\pnindent720\\pnhang"
                        + "{\\pntxta )}}" : "") + "\\sectd";

                if (paperFormat.rotated) {
                    L2 += "\\lndscpsxn";
                }

                // Page size in twips from paperFormat. The section margins \marglsxn, \margrsxn,
                // \margtsxn and \margbsxn add each inset times 20 to the matching scaled HTML
                // margin and round with +0.5: an inset of 36 and an HTML left margin of 8 at scale
                // 13.075 give 720 + 104.6 + 0.5, so 825.
                L2 = L2 + "\\psz" + JavaCast.ToInt((double)(paperFormat.width * 20f)).ToString() + "\\pghsxn"
                                        + JavaCast.ToInt((double)(paperFormat.height * 20f)).ToString() + "\\paperw"
                                        + JavaCast.ToInt((double)(paperFormat.width * 20f)).ToString() + "\\paperh"
                                        + JavaCast.ToInt((double)(paperFormat.height * 20f)).ToString() + "\\margl"
                                        + JavaCast.ToInt((double)(insets.top * 20f)).ToString() + "\\margr"
                                        + JavaCast.ToInt((double)(insets.bottom * 20f)).ToString() + "\\margt"
                                        + JavaCast.ToInt(insets.left * 20f + htmlMarginLeft * scale + 0.5).ToString() + "\\margb"
                                        + JavaCast.ToInt(insets.right * 20f + htmlMarginRight * scale + 0.5).ToString() + "\\margh"
                                        + JavaCast.ToInt(insets.top * 20f + htmlMarginTop * scale + 0.5).ToString() + "\\margf"
                                        + JavaCast.ToInt(insets.bottom * 20f + htmlMarginBottom * scale + 0.5).ToString() + "\\marglsxn"
                                        + JavaCast.ToInt(insets.left * 20f + htmlMarginLeft * scale + 0.5).ToString() + "\\margrsxn"
                                        + JavaCast.ToInt(insets.right * 20f + htmlMarginRight * scale + 0.5).ToString() + "\\margtsxn"
                                        + JavaCast.ToInt(insets.top * 20f + htmlMarginTop * scale + 0.5).ToString() + "\\margbsxn"
                                        + JavaCast.ToInt(insets.bottom * 20f + htmlMarginBottom * scale + 0.5).ToString() + "{\\headery"
                                        + (hasEndnotes ? "\\rtlgutter" : "") + "\\pgncont\\pgndec\\pard"
                                        + JavaCast.ToInt(16d * scale / 10d + 0.5).ToString();

                // The header goes straight to the stream, bypassing buffer, so it precedes all
                // body code buffered afterwards.
                output.Print(L2);

                // The tables are printed as they stand now; entries added during the write pass
                // come after this point and do not reach the output. An empty table is left out
                // entirely.
                if (!Equals("", fontTable)) {
                    output.Print("{\\fonttbl" + fontTable + "}");
                }

                if (!Equals("", colorTable)) {
                    output.Print("{\\colortbl;" + colorTable + "}");
                }

                output.Print("\\viewkind1\\widowctrl ");

                // The list override table is printed only together with the list table, since
                // StartList always fills both.
                if (!Equals("", listTable)) {
                    output.Print("{\\*\\listtable " + listTable + "}");
                    output.Print("{\\*\\listoverridetable " + listOverrideTable + "}");
                }

                // Hidden text, so it is stored in the file but not displayed.
                if (eval) {
                    output.Print("{\\v Eval] }");
                }
                // Prints whatever is buffered, which is nothing because the writers return outside
                // the write pass, and flushes the stream so the header reaches the underlying
                // output.
                FlushBuffer();
            }
        }

        /// <summary>
        /// Sets margins of the HTML page (only the first call takes effect).
        /// </summary>
        /// <param name="l"> </param>
        /// <param name="t"> </param>
        /// <param name="r"> </param>
        /// <param name="b"> </param>
        public virtual void SetHtmlPageMargins(int l, int t, int r, int b) {
            // Only the first call is stored, even if later calls pass different values; Pass(2)
            // reads them, so they must be set before the write pass.
            if (!htmlMarginsSet) {
                htmlMarginLeft = l;
                htmlMarginTop = t;
                htmlMarginRight = r;
                htmlMarginBottom = b;
                htmlMarginsSet = true;
            }
        }

        /// <summary>
        /// Turns a size in layout units into RTF half-points for \fs: size * scale gives twips and
        /// /10 gives half-points, with a floor of 2. Example: size 12 at scale 13.075 gives 12 *
        /// 13.075 / 10 = 15.69, rounded to 16 half-points, which is 8 points.
        /// </summary>
        private int ScaleFontSize(float f) {
            return Math.Max(2, (int)Math.Round(f * scale / 10d));
        }

        /// <summary>
        /// Header begins.
        /// </summary>
        /// <param name="firstPage"> whether the given header is the first page header </param>
        public virtual void StartHeader(bool firstPage) {
            // Opens a header group that EndHeader closes with one brace; the first-page flag picks
            // \header, otherwise \headerr is written.
            if (firstPage) {
                WriteCmd("{\\header ");
            } else {
                WriteCmd("{\\headerr ");
            }
        }

        /// <summary>
        /// Header ends.
        /// </summary>
        public virtual void EndHeader() {
            WriteCmd("}");
        }

        /// <summary>
        /// Footer begins.
        /// </summary>
        /// <param name="firstPage"> whether the given footer is the first page footer </param>
        public virtual void StartFooter(bool firstPage) {
            // Opens a footer group that EndFooter closes with one brace; in the evaluation build a
            // hidden-text group is written into the footer.
            if (firstPage) {
                WriteCmd("{\\footer ");
            } else {
                WriteCmd("{\\footerr ");
            }
            if (eval) {
                WriteCmd("{\\v Eval Footer }");
            }
        }

        /// <summary>
        /// Footer ends.
        /// </summary>
        public virtual void EndFooter() {
            WriteCmd("}");
        }

        /// <summary>
        /// Write buffered RTF code to stream.
        /// </summary>
        public virtual void FlushBuffer() {
            // Prints only the document buffer; code of an open table stays in its RtfTable until
            // the outermost EndTable appends it. A new builder replaces the old one instead of
            // clearing it.
            output.Print(((object)buffer).ToString());
            OutputStream stream = output;
            stream.Flush();
            buffer = new StringBuilder();
        }

        /// <summary>
        /// Writes RTF code into the stream, escaping RTF special characters if necessary.
        /// </summary>
        /// <param name="data"> Data that should be escaped. </param>
        public virtual void Write(string data) {
            // Checks run in this order: pass, enabled, null, empty, so nothing is written and no
            // flag changes during the evaluation pass or while output is disabled.
            if (pass != PASS_WRITE) {
                return;
            }
            if (!enabled) {
                return;
            }

            if (data == null) {
                return;
            }

            if (Equals("", data)) {
                return;
            }

            // Escaping comes first, so the blank test and the stripping below work on the escaped
            // form.
            data = Escape(data);

            bool blank = Equals("", data.Trim());

            // At the start of a paragraph, leading spaces of visible text are removed unless the
            // text is preformatted; the loop stops at the first character that is not a space,
            // which exists because the text is not blank.
            if (!blank && !preformatted) {
                if (paragraphStart || paragraphSuspended) {
                    if (data.StartsWith(" ")) {
                        for (int i = 0; i < data.Length; i++) {
                            if (data[i] != ' ') {
                                data = data.Substring(i);
                                break;
                            }
                        }
                    }
                }
            }

            // The delimiter space is added after stripping, so exactly one space separates a
            // preceding control word from the text.
            if (spaceNeeded) {
                data = " " + data;
            }

            // Do not write white space at the beginning of a paragraph
            if ((paragraphStart || paragraphSuspended) && blank) {
                return;
            }

            // Inside a table the text goes to the innermost RtfTable, which also marks the current
            // cell as having content.
            if (table != null) {
                table.Write(data);
            } else {
                buffer.Append(data);
            }

            // Any written text ends the paragraph start and suspension and the just-ended list
            // item state, and consumes the delimiter space.
            paragraphStart = false;
            paragraphSuspended = false;
            listItemEnded = false;
            spaceNeeded = false;
        }

        /// <summary>
        /// Escapes RTF special characters.
        /// </summary>
        /// <param name="f">Input text</param>
        /// <returns>Quoted text</returns>
        private string Escape(string f) {
            if (f == null || f.Length == 0) {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < f.Length; i++) {
                char ch = f[i];
                if (ch == '{' || ch == '}' || ch == '\\') {
                    sb.Append('\\').Append(ch);
                } else if (ch == '\u00A0') {
                    sb.Append("{\\~}");
                } else if ((ch > 31 && ch < 128) || ch == '\n') {
                    sb.Append(ch);
                } else {
                    sb.Append("{\\loch\\af0\\hich\\af0\\dbch\\af31505\\uc0\\u");
                    sb.Append((65535 & ch).ToString());
                    sb.Append("}");
                }
            }
            string result = ((object)sb).ToString();
            if (JString.IndexOf(result, "\\'3f") >= 0) {
                result = RallaLix.Engine.Util.Util.ReplaceString(result, "\\'3f", "\\'5c'3f");
                result = RallaLix.Engine.Util.Util.ReplaceString(result, "\\uc2\\u-10179\\u-8191?", "\\u8203?");
            }
            if (JString.IndexOf(f, "&#161;&#33;") >= 0) {
                result = RallaLix.Engine.Util.Util.ReplaceString(result, "&#161;&#33;", "\u00a1\\~\\~a");
                result = RallaLix.Engine.Util.Util.ReplaceString(result, "\\~\\~a", "a");
                result = RallaLix.Engine.Util.Util.ReplaceString(result, "{\\v [DOC-PD4ML]}", "}");
            }

            return result;
        }

        /// <summary>
        /// Writes RTF command into the stream without escaping.
        /// </summary>
        /// <param name="data"> Data that should be written. </param>
        public virtual void WriteCmd(string data) {
            if (pass != PASS_WRITE) {
                return;
            }
            if (!enabled) {
                return;
            }

            // Commands are written as given, with no escaping; inside a table they count as cell
            // content.
            if (table != null) {
                table.Write(data);
            } else {
                buffer.Append(data);
            }

            // A following Write will put a space first so its text does not run into this command;
            // paragraphStart is left as it was.
            spaceNeeded = true;
        }

        /// <summary>
        /// Writes RTF command for current paragraph into the stream without escaping.
        /// </summary>
        /// <param name="data"> Data that should be written. </param>
        public virtual void WriteStyle(string data) {
            if (pass != PASS_WRITE) {
                return;
            }
            if (!enabled) {
                return;
            }
            // Inside a table the code also joins the cell's pending style, which RtfTable.Write
            // replays after a nested table starts, and it does not mark the cell as having
            // content.
            if (table != null) {
                table.WriteStyle(data);
            } else {
                buffer.Append(data);
            }
            spaceNeeded = true;
        }

        private bool IsParagraphStart() {
            return paragraphStart;
        }

        /// <summary>
        /// </summary>
        /// <returns> true if the current cell has no data that should be printed </returns>
        public virtual bool CellJustOpened() {
            // True only inside a table whose current cell has had no RtfTable.Write since
            // StartCell, so style codes alone still count as an empty cell.
            return table != null && !table.CellHasContent();
        }

        /// <summary>
        /// Removes the specified trailing string at the end of the document.
        /// </summary>
        /// <param name="data"> data that should be removed </param>
        /// <returns> whether the data is removed </returns>
        public virtual bool CutIfEndsWith(string data) {
            if (data == null) {
                return false;
            }
            if (Equals("", data)) {
                return false;
            }
            // Works on the innermost table's unflushed buffer when a table is open, otherwise on
            // the document buffer.
            StringBuilder sb;
            if (table != null) {
                sb = table.buffer;
            } else {
                sb = buffer;
            }

            if (sb.Length() == 0) {
                return false;
            }

            // Takes the last occurrence and accepts it only when nothing but white space follows.
            // Example: a buffer ending in "text\par \n" with data "\par" is cut back to "text" and
            // the call returns true; the callers then write \par again, so the paragraph end is
            // kept while the trailing white space is dropped.
            int index = sb.LastIndexOf(data);
            if (index < 0) {
                return false;
            }
            // remove only if the trailing symbols are white-space
            for (int i = index + data.Length; i < sb.Length(); i++) {
                if (!JCharacter.IsWhitespace(sb.CharAt(i))) {
                    return false;
                }
            }
            // RtfTable.FlushBuffer keeps the last ten characters in table.buffer, so after a flush
            // only a match that lies in that tail can still be found and removed.
            if (table != null) {
                table.buffer.SetLength(index);
            } else {
                buffer.SetLength(index);
            }
            return true;
        }

        /// <summary>
        /// Checks that the document ends with paragraph. Does not remove the trailing par.
        /// </summary>
        /// <returns> whether ends with par </returns>
        public virtual bool IfParagraphEnds() {
            // Looks for a paragraph end that closes a group; EndParagraph uses the result to write
            // only a closing brace instead of a second \par.
            string data = "\\par}";
            StringBuilder sb;
            if (table != null) {
                sb = table.buffer;
            } else {
                sb = buffer;
            }

            if (sb.Length() == 0) {
                return false;
            }

            int index = sb.LastIndexOf(data);
            if (index < 0) {
                return false;
            }
            // only white-space and closing braces may follow
            for (int i = index + data.Length; i < sb.Length(); i++) {
                if (!JCharacter.IsWhitespace(sb.CharAt(i)) && sb.CharAt(i) != '}') {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks whether the document ends with the given string.
        /// </summary>
        /// <param name="data"> string that should match the document end </param>
        /// <returns> whether the given string matches the document end </returns>
        public virtual bool EndsWith(string data) {
            if (data == null) {
                return false;
            }
            if (Equals("", data)) {
                return false;
            }

            // Inside a table the comparison runs against the table's whole code, and
            // table.ToString() flushes the table buffer as a side effect, moving all but its last
            // ten characters to the flushed part.
            if (table != null) {
                if (JString.LastIndexOf(table.ToString(), data) == (table.ToString().Length - data.Length)) {
                    return true;
                }
            } else if (buffer.Length() >= data.Length &&
                JString.Equals(data, buffer.Substring(buffer.Length() - data.Length))) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tells whether the output ends in a control word without a delimiter. Example: "abc\b"
        /// gives true, and "abc\b x" or "abc\b " gives false. Empty output gives true. In a table,
        /// table.ToString() flushes the table buffer as a side effect.
        /// </summary>
        public virtual bool DataEndsWithCmd() {
            string text = "";
            if (table != null) {
                text = table.ToString();
            } else {
                text = ((object)buffer).ToString();
            }

            if (text.EndsWith(" ")) {
                return false;
            }

            // Scans backwards: a space or newline before any backslash means the end is plain
            // text, and a backslash not preceded by another backslash marks the start of a
            // trailing control word.
            for (int i = text.Length - 1; i >= 0; i--) {
                if (text[i] == ' ' || text[i] == '\n') {
                    return false;
                }
                if (text[i] == '\\') {
                    if (i == 0 || text[i - 1] != '\\') {
                        return true;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Draw a color horizontal line.
        /// </summary>
        /// <param name="thickness"> Thickness of the line. </param>
        /// <param name="width"> Width of the line. </param>
        /// <param name="align"> Alignment of the line. </param>
        /// <param name="c"> </param>
        public virtual void DrawHorizontalRule(int thickness, int width, TextAlign? align, Color c) {
            // The colored form is used only for an opaque color and a positive thickness;
            // otherwise, and when the PNG cannot be encoded, the plain rule is drawn instead.
            if ((c == null) || (c.alpha != 255) || (thickness <= 0)) {
                DrawHorizontalRule(thickness, width, align);
                return;
            }
            // A single pixel of the rule color, packed as 0xRRGGBB, encoded as PNG hex and used as
            // the shape's fill picture.
            BufferedImage img = new BufferedImage(1, 1, IMAGE_TYPE_INT_RGB);
            img.SetRGB(0, 0, (c.r << 16 | c.g << 8 | c.b));

            string sbto = ToPngHex(img);
            if (sbto == null) {
                DrawHorizontalRule(thickness, width, align);
                return;
            }

            // Sizes go from layout units to twips with +0.5 rounding; the height has a floor of 1.
            // Example: thickness 2 at scale 13.075 gives 26.6, so 26.
            int height = Math.Max(1, JavaCast.ToInt(thickness * scale + 0.5));
            width = JavaCast.ToInt(width * scale + 0.5);
            string alignstr = "";
            // Justify and a null alignment give no shape alignment code, though SetHAlignment
            // below still writes the paragraph alignment for Justify.
            if (align.GetValueOrDefault() == TextAlign.Left) {
                alignstr = "\\qlf\\qlp0\\nooverflow1";
            } else if (align.GetValueOrDefault() == TextAlign.Right) {
                alignstr = "\\qrf\\qrp0\\overflow1";
            } else if (align.GetValueOrDefault() == TextAlign.Center) {
                alignstr = "\\qcf\\qc";
            }

            // Inside a table the shape group carries \itap with the table's nesting level, 1 for
            // the outermost table.
            string level = "";
            if (table != null) {
                level = "\\itap" + table.GetNestingLevel();
            }

            string hrule = "{" + alignstr + "{\\shp{\\*\\shpinst" + "{\\shpleft0" + "\\shpright" + width + "\\shppct0" + "\\shptop0" + "\\shpbottom0" + "\\shpwr0" + "\\shpwrk0" + "\\shpfhdr1" + "\\shpz1" + "\\shpbxmargin" + "\\shpbymargin" + "\\shpbxpage\\shpbypage" + "\\fBelowText" + "\\fLineSolid" + "\\shpfblwtxt0" + "\\shpwr1" + "\\shplockanchor" + "\\shpfillfocus0" + "\\shape{\\*\\shapetype 1}" + "\\fillColor" + height + "\\shpfillpict" + sbto + "{\\*\\wgrp{\\wpict}" + level + "}}}}";

            // The paragraph alignment is written as a style before the shape, so inside a table it
            // also joins the cell's pending style.
            SetHAlignment(align);
            WriteCmd(hrule);
        }

        /// <summary>
        /// Draw a horizontal line.
        /// </summary>
        /// <param name="height"> Thickness of the line. </param>
        /// <param name="width"> Width of the line. </param>
        /// <param name="align"> Alignment of the line. </param>
        public virtual void DrawHorizontalRule(int height, int width, TextAlign? align) {
            // Thickness and width go from layout units to twips with +0.5 rounding; unlike the
            // colored form there is no floor, so a thickness that scales below half a twip becomes
            // 0.
            height = JavaCast.ToInt(height * scale + 0.5);
            width = JavaCast.ToInt(width * scale + 0.5);

            string alignstr = "";
            if (align.GetValueOrDefault() == TextAlign.Left) {
                alignstr = "\\qlf\\qlp0\\nooverflow1";
            } else if (align.GetValueOrDefault() == TextAlign.Right) {
                alignstr = "\\qrf\\qrp0\\overflow1";
            } else if (align.GetValueOrDefault() == TextAlign.Center) {
                alignstr = "\\qcf\\qc";
            }

            // The \itap level is added only inside a table.
            string level = "";
            if (table != null) {
                level = "\\itap" + table.GetNestingLevel();
            }

            string hrule = "{" + alignstr + "{\\line" + "{\\shp{\\*\\shpinst" + "{\\shpleft0" + "\\shpright" + width + "\\shppct0" + "\\shptop0" + "\\shpbottom" + height + "\\shpwr0" + "\\shpwrk0" + "\\shpfhdr1" + "\\shpz1" + "\\shpbxmargin" + "\\shpbymargin" + "\\shpbxpage\\shpbypage" + "\\fBelowText" + "\\fLineSolid" + "\\shpfblwtxt0" + "\\shpwr1" + "\\shplockanchor" + "\\shpfillfocus0}}" + "\\picwinscale0" + "\\picw" + width + "\\pich" + height + "}" + level + "}";

            // Alignment style first, then the shape, in the same order as the colored form.
            SetHAlignment(align);
            WriteCmd(hrule);
        }

        /// <summary>
        /// Prepares for destruction.
        /// Closes the stream, freeing resources.
        /// MUST be invoked in any case. After invoking this
        /// method no other methods must be invoked.
        /// </summary>
        public virtual void Dispose() {
            // The document buffer is printed before the closing brace of the \rtf1 group from
            // Pass(2); code of a table that is still open never reaches the buffer, so tables must
            // be ended before this call.
            FlushBuffer();

            output.Print("}");
            OutputStream stream = output;
            stream.Flush();
            stream.Close();
        }

        /// <summary>
        /// Sets title of this RTF document.
        /// </summary>
        /// <param name="title"> the title string </param>
        public virtual void SetTitle(string title) {
            // Escape turns null into an empty string, so a null title still yields an empty
            // {\title } group.
            this.title = Escape(title);
        }

        /// <summary>
        /// Sets author of this RTF document.
        /// </summary>
        /// <param name="author"> the author name </param>
        public virtual void SetAuthor(string author) {
            // Stored escaped, like the title, and printed only by a later Pass(2).
            this.author = Escape(author);
        }

        /// <summary>
        /// <para>
        /// Initiates a new footnote. If customMark is null
        /// then the mark is auto-assigned. If an empty string
        /// then no mark is generated, otherwise uses the given string as the mark.
        /// </para>
        /// </summary>
        /// <param name="endnote"> whether this a footnote (<code>false</code>) or an endnote
        /// (<code>true</code>) </param>
        /// <param name="customMark"> a custom mark, or <code>null</code> to use
        /// a standard marker. </param>
        public virtual void StartFootnote(bool endnote, string customMark) {
            // customMark null writes the automatic footnote number \chftn, an empty string writes
            // no mark, and any other string is escaped and used as the mark. The mark appears once
            // in the body text and once more at the start of the footnote text.
            if (!enabled) {
                return;
            }
            if (endnote) {
                hasEndnotes = true;
            }
            string sb = (customMark == null) ? "\\chftn" : Escape(customMark);
            if (customMark == null || customMark.Length > 0) {
                WriteCmd("{\\super{\\s " + sb + "}");
            }
            // The footnote destination starts with \plain, which resets character formatting, so
            // font is cleared below to make the next SetFont write its codes again.
            WriteCmd("{\\s1\\footnote\\pard\\plain\\sl240\\slmult1" + (endnote ? "{\\super\\s2" : "") + "}\\~\\s1");
            if (customMark == null || customMark.Length > 0) {
                WriteCmd("{\\super{\\s " + sb + "}\\~");
            }
            spaceNeeded = true;
            font = null;
        }

        /// <summary>
        /// Ends the current footnote.
        /// </summary>
        public virtual void EndFootnote() {
            if (!enabled) {
                return;
            }
            // One closing brace ends the footnote; font is cleared for the same reason as in
            // StartFootnote.
            WriteCmd("}");
            spaceNeeded = true;
            font = null;
        }

        /// <summary>
        /// Report the current position in the document as the beginning of a named destination.
        /// Must not be nested within another destination tag.
        /// </summary>
        /// <param name="name"> the anchor name. </param>
        public virtual void StartDestination(string name) {
            // Start and end are paired by the escaped name, so EndDestination must be called with
            // the same name.
            WriteCmd("{\\*\\bkmkstart " + Escape(name) + "}");
        }

        /// <summary>
        /// Report the current position in the document as the end of a named destination.
        /// Must not be nested within another destination tag.
        /// </summary>
        /// <param name="name"> the anchor name. </param>
        public virtual void EndDestination(string name) {
            WriteCmd("{\\*\\bkmkend " + Escape(name) + "}");
        }

        /// <summary>
        /// Starts use of a decoration.
        /// </summary>
        /// <param name="style"> bit field of decoration styles. </param>
        public virtual void StartDecoration(int style) {
            // Each set bit adds one code; bits other than 1, 2 and 4 are ignored.
            if ((style & DECORATION_UNDERLINE) != 0) {
                WriteCmd("\\ul");
            }
            if ((style & DECORATION_STRIKETHROUGH) != 0) {
                WriteCmd("\\strike");
            }
            if ((style & DECORATION_SUPERSCRIPT) != 0) {
                WriteCmd("\\super");
            }
        }

        /// <summary>
        /// Ends use of a decoration.
        /// <li> uses of start/end decoration must be properly ordered (no mixing)
        /// with <code>start/endHyperlink</code>
        /// </li>
        /// </summary>
        public virtual void EndDecoration(int style) {
            // Writes \sub0 for any positive style regardless of which bits are set; zero or a
            // negative style writes nothing.
            if (style > 0) {
                WriteCmd("\\sub0");
            }
        }

        /// <summary>
        /// Starts a new hyperlink.
        /// </summary>
        /// <param name="url"> hyperlink URL. </param>
        /// <param name="decorated"> Whether the link should be decorated. </param>
        public virtual void StartHyperlink(string url, bool decorated) {
            if (decorated) {
                // Both forms open the field and its result group, so EndHyperlink closes two
                // braces ("}}") for either flag.
                WriteCmd("{\\field{\\*\\fldinst HYPERLINK \"" + Escape(url) + "\"}{\\fldrslt ");
            } else {
                WriteCmd("{\\field{\\*\\fldinst HYPERLINK \"" + Escape(url) + "\"}{\\fldrslt ");
            }
        }

        /// <summary>
        /// Ends use of the current hyperlink.
        /// <li> uses of <code> {start/end}Decoration</code> must be properly ordered
        /// (no mixing with <code> {start/end}Hyperlink</code> </li>
        /// </summary>
        public virtual void EndHyperlink(bool decorated) {
            // Two braces close the \fldrslt group and then the field group. No delimiter space is
            // needed because a closing brace already ends any control word, and font is cleared so
            // the next SetFont rewrites its codes after the group.
            if (decorated) {
                WriteCmd("}}");
            } else {
                WriteCmd("}}");
            }
            spaceNeeded = false;
            font = null;
        }

        /// <summary>
        /// Starts formatting of a list.
        /// </summary>
        /// <param name="ordered"> whether the list is ordered. </param>
        /// <param name="type"> The list type. </param>
        /// <param name="hash"> hash code of the html tag, must be
        /// unique within a document. </param>
        public virtual void StartList(bool ordered, int type, int hash) {
            if (!enabled) {
                return;
            }
            // listName starts with \'b7 and, for types 1 to 5, carries a numbering word; types 7
            // and 8 and unknown types leave it null, and the code below then uses the \'b7.
            // default.
            string listCharset = "\\'b7";
            string listName = null;
            switch (type) {
            case 0:
                listName = listCharset + ".";
                break;
            case 1:
                listName = "" + listCharset + "decimal;";
                break;
            case 2:
                listName = "" + listCharset + "uppercase;";
                break;
            case 3:
                listName = "" + listCharset + "lowercase;";
                break;
            case 4:
                listName = "" + listCharset + "uppercrm;";
                break;
            case 5:
                listName = "" + listCharset + "lowercrm;";
                break;
            case 6:
                listName = listCharset + ".";
                break;
            case 7:
                break;
            case 8:
                break;
            }

            // A list number is assigned only in the evaluation pass and stored under the tag's
            // hash for StartListItem; in the write pass listNo stays 0, and the table text
            // appended then comes after Pass(2) has printed the list table.
            int listNo = 0;
            if (pass == PASS_EVAL) {
                listCount++;
                listNo = listCount;
                if (listNumbers == null) {
                    listNumbers = new HashMap<object, object>();
                }
                listNumbers.Put(hash.ToString() ?? "", listNo);
            }

            // Nine \listlevel groups are built, one for each entry of bulletIndents, each with a
            // hanging first line of 360 twips (\fi-360) and fontCode repeated for the level text.
            if (!ordered) {
                // Lists: unordered
                if (listName == null) {
                    listName = "\\'b7.";
                }
                listTable = listTable +
                            "{\\list\\listtemplateid" + listNo + "\\listsimple0{\\listlevel\\levelnfc23\\leveljc0\\leveljcn0" + listName + "\\levelspace0\\levelindent0" + fontCode + "\\levelfollow2\\levelstartat1{\\leveltext\\'01;}{\\levelnumbers;}" + fontCode + "\\fi-360\\li" + bulletIndents[0] +
                            "}{\\listlevel\\levelnfc23\\leveljc0\\leveljcn0" + listName + "\\levelspace0\\levelindent0" + fontCode + "\\levelfollow2\\levelstartat1{\\leveltext\\'01;}{\\levelnumbers;}" + fontCode + "\\fi-360\\li" + bulletIndents[1] +
                            "}{\\listlevel\\levelnfc23\\leveljc0\\leveljcn0" + listName + "\\levelspace0\\levelindent0" + fontCode + "\\levelfollow2\\levelstartat1{\\leveltext\\'01;}{\\levelnumbers;}" + fontCode + "\\fi-360\\li" + bulletIndents[2] +
                            "}{\\listlevel\\levelnfc23\\leveljc0\\leveljcn0" + listName + "\\levelspace0\\levelindent0" + fontCode + "\\levelfollow2\\levelstartat1{\\leveltext\\'01;}{\\levelnumbers;}" + fontCode + "\\fi-360\\li" + bulletIndents[3] +
                            "}{\\listlevel\\levelnfc23\\leveljc0\\leveljcn0" + listName + "\\levelspace0\\levelindent0" + fontCode + "\\levelfollow2\\levelstartat1{\\leveltext\\'01;}{\\levelnumbers;}" + fontCode + "\\fi-360\\li" + bulletIndents[4] +
                            "}{\\listlevel\\levelnfc23\\leveljc0\\leveljcn0" + listName + "\\levelspace0\\levelindent0" + fontCode + "\\levelfollow2\\levelstartat1{\\leveltext\\'01;}{\\levelnumbers;}" + fontCode + "\\fi-360\\li" + bulletIndents[5] +
                            "}{\\listlevel\\levelnfc23\\leveljc0\\leveljcn0" + listName + "\\levelspace0\\levelindent0" + fontCode + "\\levelfollow2\\levelstartat1{\\leveltext\\'01;}{\\levelnumbers;}" + fontCode + "\\fi-360\\li" + bulletIndents[6] +
                            "}{\\listlevel\\levelnfc23\\leveljc0\\leveljcn0" + listName + "\\levelspace0\\levelindent0" + fontCode + "\\levelfollow2\\levelstartat1{\\leveltext\\'01;}{\\levelnumbers;}" + fontCode + "\\fi-360\\li" + bulletIndents[7] +
                            "}{\\listlevel\\levelnfc23\\leveljc0\\leveljcn0" + listName + "\\levelspace0\\levelindent0" + fontCode + "\\levelfollow2\\levelstartat1{\\leveltext\\'01;}{\\levelnumbers;}" + fontCode + "\\fi-360\\li" + bulletIndents[8] +
                            "}{\\listname ;}\\listid" + listNo + "}";
                listOverrideTable = listOverrideTable +
                            "{\\listoverride\\listid" + listNo + "\\listoverridecount0\\ls" + listNo + "}";
            }
            // The ordered definition matches the unordered one except for the order of
            // \levelstartat1 and \levelfollow2 in each level.
            if (ordered) {
                if (listName == null) {
                    listName = "\\'b7.";
                }
                listTable = listTable +
                            "{\\list\\listtemplateid" + listNo + "\\listsimple0{\\listlevel\\levelnfc23\\leveljc0\\leveljcn0" + listName + "\\levelspace0\\levelindent0" + fontCode + "\\levelstartat1\\levelfollow2{\\leveltext\\'01;}{\\levelnumbers;}" + fontCode + "\\fi-360\\li" + bulletIndents[0] +
                            "}{\\listlevel\\levelnfc23\\leveljc0\\leveljcn0" + listName + "\\levelspace0\\levelindent0" + fontCode + "\\levelstartat1\\levelfollow2{\\leveltext\\'01;}{\\levelnumbers;}" + fontCode + "\\fi-360\\li" + bulletIndents[1] +
                            "}{\\listlevel\\levelnfc23\\leveljc0\\leveljcn0" + listName + "\\levelspace0\\levelindent0" + fontCode + "\\levelstartat1\\levelfollow2{\\leveltext\\'01;}{\\levelnumbers;}" + fontCode + "\\fi-360\\li" + bulletIndents[2] +
                            "}{\\listlevel\\levelnfc23\\leveljc0\\leveljcn0" + listName + "\\levelspace0\\levelindent0" + fontCode + "\\levelstartat1\\levelfollow2{\\leveltext\\'01;}{\\levelnumbers;}" + fontCode + "\\fi-360\\li" + bulletIndents[3] +
                            "}{\\listlevel\\levelnfc23\\leveljc0\\leveljcn0" + listName + "\\levelspace0\\levelindent0" + fontCode + "\\levelstartat1\\levelfollow2{\\leveltext\\'01;}{\\levelnumbers;}" + fontCode + "\\fi-360\\li" + bulletIndents[4] +
                            "}{\\listlevel\\levelnfc23\\leveljc0\\leveljcn0" + listName + "\\levelspace0\\levelindent0" + fontCode + "\\levelstartat1\\levelfollow2{\\leveltext\\'01;}{\\levelnumbers;}" + fontCode + "\\fi-360\\li" + bulletIndents[5] +
                            "}{\\listlevel\\levelnfc23\\leveljc0\\leveljcn0" + listName + "\\levelspace0\\levelindent0" + fontCode + "\\levelstartat1\\levelfollow2{\\leveltext\\'01;}{\\levelnumbers;}" + fontCode + "\\fi-360\\li" + bulletIndents[6] +
                            "}{\\listlevel\\levelnfc23\\leveljc0\\leveljcn0" + listName + "\\levelspace0\\levelindent0" + fontCode + "\\levelstartat1\\levelfollow2{\\leveltext\\'01;}{\\levelnumbers;}" + fontCode + "\\fi-360\\li" + bulletIndents[7] +
                            "}{\\listlevel\\levelnfc23\\leveljc0\\leveljcn0" + listName + "\\levelspace0\\levelindent0" + fontCode + "\\levelstartat1\\levelfollow2{\\leveltext\\'01;}{\\levelnumbers;}" + fontCode + "\\fi-360\\li" + bulletIndents[8] +
                            "}{\\listname ;}\\listid" + listNo + "}";
                // Each list gets an override entry whose \ls number equals its list number.
                listOverrideTable = listOverrideTable +
                            "{\\listoverride\\listid" + listNo + "\\listoverridecount0\\ls" + listNo + "}";
            }
        }

        /// <summary>
        /// Starts formatting of a single list item.
        /// </summary>
        /// <param name="level"> The nesting level, must be >= 0. </param>
        /// <param name="ordered"> whether the list is ordered. </param>
        /// <param name="num"> leading number to be shown in front of the item </param>
        /// <param name="hash"> hash code of the html tag, must be
        /// unique within a document. </param>
        public virtual void StartListItem(int level, bool ordered, string num, int hash, bool rtl) {
            // The level is clamped to 0..8 so it always indexes bulletIndents. Example: a level of
            // 12 becomes 8 and an indent of 3600 twips.
            if (!enabled) {
                return;
            }
            if (level < 0) {
                level = 0;
            }
            if (level > 8) {
                level = 8;
            }
            // The list number defaults to 1 when the hash was not registered, for example when
            // StartList ran without an evaluation pass.
            int listNo = 1;
            if (listNumbers != null) {
                int? f = (int?)listNumbers.Get(hash.ToString() ?? "");
                if (f != null) {
                    listNo = (int)f.Value;
                }
            }

            string level2 = "";
            if (table != null) {
                level2 = "\\itap" + table.GetNestingLevel();
            }

            string alignstr = rtl ? "\\rtlpar" : "\\ltrpar";
            // Ends the previous paragraph unless a paragraph has just started or the previous item
            // already ended with \par.
            if (!listItemEnded && !paragraphStart && !paragraphSuspended) {
                WriteCmd("\\par");
            }
            if (ordered) {
                // For ordered items the escaped number text is written after the \listtext group,
                // followed by a \pn group whose start number is listNo and whose indent comes from
                // bulletIndents.
                string li = "{\\listtext" + level2 + "\\pard" + alignstr + " " + fontCode + "\\fs" + colorCode + "\\~}" + alignstr + level2 + fontCode + "\\cgrid " + Escape(num) + "{\\*\\pn\\pnlvl" + level + "\\pnstart" + listNo + "\\pnindent" + bulletIndents[level] + "\\lin" + bulletIndents[level] + "{\\pntxtb \\'b7}{\\pntxta \\'b7}{\\pntxta .}}" + alignstr + "\\hich\\af31505\\dbch\\af31505\\loch" + fontCode + " \\cgrid" + alignstr;

                WriteCmd(li);
            } else {
                string l = "{\\listtext" + level2 + "\\pard" + alignstr + " " + fontCode + "\\fs" + colorCode + "\\~" + fontCode + "}" + alignstr + level2 + fontCode + "{\\*\\pn\\pnlvl" + level + "\\pnstart" + listNo + "\\pnindent" + bulletIndents[level] + "\\lin" + bulletIndents[level] + "{\\pntxtb \\'b7}{\\pntxta \\'b7}{\\pntxta .}}" + alignstr + "\\hich\\af31505\\dbch\\af31505\\loch" + fontCode + " \\cgrid" + alignstr;

                WriteCmd(l);
            }

            // Keep the list item to reuse it when a sublist emerges
            ListItem item = new ListItem();
            item.table = table;
            item.bullet = "{\\*\\pn\\pnlvl" + level + "\\pnstart" + listNo + "\\li" + bulletIndents[level] + "\\lin" + bulletIndents[level] + "{\\pntxtb \\'b7}{\\pntxta \\'b7}{\\pntxta .}}";
            item.indent = "\\li" + bulletIndents[level] + "\\lin" + bulletIndents[level] + "{\\pntxtb \\'b7}{\\pntxta \\'b7}{\\pntxta .}\\~";
            item.reset = "{\\listtext" + level2 + (rtl ? "\\ltrpar" : "\\rtlpar") + item.indent;
            listItems.Push(item);

            // we are "at the beginning" of a list item (bullet yet not printed)
            paragraphStart = true;
        }

        /// <summary>
        /// Returns the top item's bullet the first time and its indent afterwards, or an empty
        /// string when there is no item or the item belongs to another table. Example: for one item
        /// the first paragraph end gets the bullet group, later ones get the indent group.
        /// rememberAsLastPar is true only from EndParagraph, so EndListItem can find that prefix
        /// later.
        /// </summary>
        private string TakeListPrefix(bool rememberAsLastPar) {
            if (listItems.IsEmpty()) {
                return "";
            }

            ListItem g = (ListItem)listItems.Peek();
            if (g.table != table) {
                return "";
            }

            // Saves the pending state before consuming it, so EndListItem can undo the consumption
            // if it removes this paragraph end.
            g.bulletPendingBeforeLastPar = g.bulletPending;

            string prefix = g.bulletPending ? g.bullet : g.indent;
            g.bulletPending = false;
            g.lastPar = rememberAsLastPar ? prefix : null;
            return prefix;
        }

        /// <summary>
        /// Ends use of the current list item.
        /// </summary>
        /// <param name="align"> </param>
        /// <param name="endsNestedList"> </param>
        public virtual void EndListItem(TextAlign? align, bool endsNestedList) {
            if (!enabled) {
                return;
            }

            // An empty stack gives null, and the checks below then fall back to handling only a
            // trailing \par.
            ListItem g = (listItems.IsEmpty()) ? null : (ListItem)listItems.Pop();
            // The && terms bind tighter than ||, so first the item's remembered prefix plus \par
            // is cut from the end, and only if that fails a bare \par is cut. On either success
            // one \par is written back; when the prefix was cut, its bullet counts as not yet
            // written again.
            if (g != null && g.lastPar != null && CutIfEndsWith(g.lastPar + "\\par") || CutIfEndsWith("\\par")) {
                WriteCmd("\\par");
                if (g != null && g.lastPar != null) {
                    g.bulletPending = g.bulletPendingBeforeLastPar;
                }
            }

            WriteCmd("\\pard");
            // The reset code is written only after the bullet has been used and only when this
            // item does not end a nested list.
            if (g != null && !g.bulletPending && !endsNestedList) {
                WriteCmd(g.reset);
            }

            if (align.GetValueOrDefault() == TextAlign.Left) {
                WriteCmd("\\ql\\qlf\\qlp0\\nooverflow1");
            } else if (align.GetValueOrDefault() == TextAlign.Right) {
                WriteCmd("\\qr\\qrf\\qrp0\\overflow1");
            } else if (align.GetValueOrDefault() == TextAlign.Center) {
                WriteCmd("\\qc\\qcf\\cgrid");
            } else if (align.GetValueOrDefault() == TextAlign.Justify) {
                WriteCmd("\\qj\\qjf");
            }

            // Ending a nested list closes a group with a brace; otherwise the item ends its
            // paragraph and sets listItemEnded so the next StartListItem does not add another
            // \par.
            if (endsNestedList) {
                WriteCmd("}");
            } else {
                WriteCmd("\\par");
                listItemEnded = true;
            }
            font = null;
        }

        /// <summary>
        /// Starts a new table.
        /// </summary>
        public virtual void StartTable(Color tableBackground, bool noLeadingBreak, int width, int leftMargin, int topMargin, int rightMargin, int bottomMargin) {
            if (!enabled) {
                return;
            }

            // The first table gets no parent; its margins are scaled to twips with +0.5 rounding,
            // so a left margin of 10 at scale 13.075 becomes 131.
            if (table == null) {
                table = new RtfTable(null, this, (int)((leftMargin) * scale + 0.5), (int)((topMargin) * scale + 0.5), (int)((rightMargin) * scale + 0.5), (int)((bottomMargin) * scale + 0.5));
            } else {
                // A nested table may skip its leading break only when the current paragraph has no
                // text yet.
                if (!(paragraphStart || paragraphSuspended)) {
                    noLeadingBreak = false;
                }
                // The current table is pushed before the nested one replaces it, and EndTable pops
                // it back.
                tables.Push(table);
                table = table.StartNestedTable(noLeadingBreak, (int)((leftMargin) * scale + 0.5), (int)((topMargin) * scale + 0.5), (int)((rightMargin) * scale + 0.5), (int)((bottomMargin) * scale + 0.5));
            }
            table.StartTable(tableBackground, noLeadingBreak);
            spaceNeeded = true;
        }

        /// <summary>
        /// Starts a new row within the current table.
        /// </summary>
        /// <param name="cells"> array of cell descriptions </param>
        public virtual void StartRow(TableCellDescription[] cells, Color rowBackground, bool keepTableTogether, bool keepRowTogether, bool headerRow) {
            if (!enabled) {
                return;
            }
            if (table != null) {
                spaceNeeded = true;
                // Cell geometry is converted from layout units to twips in place, changing the
                // caller's descriptions, so the same array must not be passed twice. Example: an
                // edge of 200 at scale 13.075 becomes 2615.
                for (int i = 0; i < cells.Length; i++) {
                    cells[i].edge = (int)((scale * cells[i].edge + 0.5));
                    cells[i].height = (int)((scale * cells[i].height + 0.5));
                    cells[i].paddings.left = (int)((scale * cells[i].paddings.left + 0.5));
                    cells[i].paddings.right = (int)((scale * cells[i].paddings.right + 0.5));
                    cells[i].paddings.top = (int)((scale * cells[i].paddings.top + 0.5));
                    cells[i].paddings.bottom = (int)((scale * cells[i].paddings.bottom + 0.5));
                    cells[i].borders.left = (int)((scale * cells[i].borders.left + 0.5));
                    cells[i].borders.right = (int)((scale * cells[i].borders.right + 0.5));
                    cells[i].borders.top = (int)((scale * cells[i].borders.top + 0.5));
                    cells[i].borders.bottom = (int)((scale * cells[i].borders.bottom + 0.5));
                }
                table.StartRow(cells, rowBackground, keepTableTogether, keepRowTogether, headerRow);
            }
        }

        /// <summary>
        /// Starts a new table cell within the current row.
        /// </summary>
        /// <param name="skip"> true if the cell is not occupied by content, but contributes
        /// to the table layout. </param>
        /// <param name="lineHeight"> cell line height </param>
        public virtual void StartCell(bool skip, float lineHeight, bool rtl) {
            // Same as the four-argument form with no left indent.
            StartCell(skip, lineHeight, 0, rtl);
        }

        /// <summary>
        /// Starts a new table cell within the current row.
        /// </summary>
        /// <param name="skip"> true if the cell is not occupied by content, but contributes
        /// to the table layout. </param>
        /// <param name="lineHeight"> cell line height </param>
        /// <param name="indentLeft"> First paragraph left margin within the cell </param>
        public virtual void StartCell(bool skip, float lineHeight, int indentLeft, bool rtl) {
            if (!enabled) {
                return;
            }

            if (table != null) {
                table.StartCell(skip, lineHeight, indentLeft, rtl);
                // Marks a new paragraph start so leading spaces of the cell's first text are
                // stripped; font is cleared even outside tables so the next SetFont writes its
                // codes into the cell.
                paragraphStart = true;
            }

            font = null;
        }

        /// <summary>
        /// Suspends the paragraph after the next character is written until some other
        /// paragraph starts or some other data is written.
        /// </summary>
        public virtual void SuspendParagraph() {
            // Write then treats the next text like paragraph-start text until some text is written
            // or a paragraph starts.
            paragraphSuspended = true;
        }

        /// <summary>
        /// Issues a line break.
        /// </summary>
        public virtual void LineBreak() {
            // Inside a justified paragraph \line keeps the break within the paragraph; elsewhere
            // each line break ends the paragraph with \par.
            if (justified) {
                WriteCmd("\\line");
            } else {
                WriteCmd("\\par");
            }
        }

        /// <summary>
        /// The next paragraph starts preformatted
        /// </summary>
        public virtual void StartPre() {
            preformatted = true;
        }

        /// <summary>
        /// Starts a new paragraph using the specified line height.
        /// </summary>
        /// <param name="nomargin"> suppress margins. </param>
        /// <param name="leftMargin"> left margin in layout units </param>
        /// <param name="topMargin"> top margin in layout units </param>
        /// <param name="rightMargin"> right margin in layout units </param>
        /// <param name="bottomMargin"> bottom margin in layout units </param>
        public virtual void StartParagraph(bool nomargin, int leftMargin, int topMargin, int rightMargin, int bottomMargin, float lineHeight, Color c, bool rtl, bool span) {
            if (!enabled) {
                return;
            }
            // Start of <span> corresponds to \par, but creates a new context
            if (span) {
                // A span ends the previous paragraph and counts as already begun, so its first
                // text keeps leading spaces; no margins are pushed.
                WriteCmd("\\par");
                paragraphStart = false;
                paragraphSuspended = false;
                return;
            }
            // Negative margins are clamped to 0 before being pushed, so the summed indentation
            // never shrinks.
            leftMargin = Math.Max(leftMargin, 0);
            rightMargin = Math.Max(rightMargin, 0);
            topMargin = Math.Max(topMargin, 0);
            bottomMargin = Math.Max(bottomMargin, 0);

            BoxWidths f = new BoxWidths(leftMargin, topMargin, rightMargin, bottomMargin);
            margins.Push(f);
            leftMargin = 0;
            rightMargin = 0;

            // Iterates every entry on the stack, the new one included, to sum the left and right
            // margins.
            Iterator<object> g = margins.Iterator();
            while (g.HasNext()) {
                BoxWidths box = (BoxWidths)g.Next();
                leftMargin = JavaCast.ToInt((double)(leftMargin + box.left));
                rightMargin = JavaCast.ToInt((double)(rightMargin + box.right));
            }

            // A new paragraph always ends preformatted text.
            preformatted = false;
            bool h = CellJustOpened();

            // | binds tighter than ||, so this branch runs when margins are suppressed, a cell has
            // just opened, or a paragraph has only just started; top spacing is written there only
            // for the last two. Line height becomes an exact \sl in twips (\slmult0): 16 at scale
            // 13.075 gives 209.
            if (nomargin | h || IsParagraphStart()) {
                if (bottomMargin > 0) {
                    WriteCmd("\\sb" + ((int)((bottomMargin * scale + 0.5))).ToString());
                }
                if (h || IsParagraphStart()) {
                    if (topMargin > 0) {
                        WriteCmd("\\sa" + ((int)((topMargin * scale + 0.5))).ToString());
                    }
                }
                if (leftMargin >= 0) {
                    WriteCmd("\\li" + ((int)((leftMargin * scale + 0.5))).ToString());
                }
                if (rightMargin >= 0) {
                    WriteCmd("\\ri" + ((int)((rightMargin * scale + 0.5))).ToString());
                }

                WriteCmd("\\sl" + ((int)(lineHeight * scale)).ToString() + "\\slmult0");
                WriteCmd("\\par\\pard");
            } else {
                // Otherwise the running paragraph is closed with \par\pard, the list prefix, if
                // any, and a closing brace.
                if (!(span || paragraphStart || paragraphSuspended)) {
                    WriteCmd("\\par\\pard" + TakeListPrefix(false) + "}");
                }
                if (table == null || table.GetNestingLevel() < 2) {
                    WriteCmd("\\ltrpar");
                    if (table != null) {
                        WriteCmd("\\itap0");
                    }
                }

                if (bottomMargin > 0) {
                    WriteCmd("\\sb" + ((int)((bottomMargin * scale + 0.5))).ToString());
                }
                if (topMargin > 0) {
                    WriteCmd("\\sa" + ((int)((topMargin * scale + 0.5))).ToString());
                }
                if (leftMargin >= 0) {
                    WriteCmd("\\li" + ((int)((leftMargin * scale + 0.5))).ToString());
                }
                if (rightMargin >= 0) {
                    WriteCmd("\\ri" + ((int)((rightMargin * scale + 0.5))).ToString());
                }

                WriteCmd("\\sl" + ((int)(lineHeight * scale)).ToString() + "\\slmult0");
                WriteCmd("\\pard");
            }

            // Paragraphs support custom colors, tables support custom coloring via special attributes
            if (c != null && c.alpha == 255) {
                int colno = GetColorIndex(c);
                WriteStyle("\\cf" + colno);
                spaceNeeded = true;
            }

            if (!span) {
                // \plain resets character formatting at the start of every non-span paragraph;
                // inside a table the \itap level follows.
                WriteCmd("\\plain\\cgrid\\dbch\\af31505");
                if (table != null) {
                    WriteCmd("\\itap" + table.GetNestingLevel());
                }
                // Right-to-left is written when either the document or this paragraph asks for it.
                if (this.rtl | rtl) {
                    WriteCmd("\\rtlpar");
                }
                paragraphStart = true;
            } else {
                paragraphStart = false;
            }

            paragraphSuspended = false;
        }

        /// <summary>
        /// Example: the first color requested gets index 1 and appends "\red255\green0\blue0;" for
        /// pure red; asking for the same color again returns 1 and adds nothing. There is no pass
        /// check, so colors first met in the write pass get numbers too.
        /// </summary>
        private int GetColorIndex(Color f) {
            // Add color to the color table if it is not present there yet
            int g = 0;
            int? h = (int?)colorIndexes.Get(f.ToString());
            if (h == null) {
                g = colorIndexes.Size() + 1;
                colorIndexes.Put(f.ToString(), g);
                colorTable = colorTable + "\\red" + f.r.ToString() + "\\green" + f.g.ToString() + "\\blue" + f.b.ToString() + ";";
            } else {
                g = (int)h.Value;
            }
            return g;
        }

        /// <summary>
        /// Starts floating content.
        /// </summary>
        /// <param name="left"> </param>
        public virtual void StartFloat(bool left) {
            // Floating content produces no RTF; the method only honors the enabled check.
            if (!enabled) {
                return;
            }
        }

        /// <summary>
        /// Ends floating content.
        /// </summary>
        public virtual void EndFloat() {
            if (!enabled) {
                return;
            }
        }

        /// <summary>
        /// Ends a paragraph - resets its format.
        /// </summary>
        public virtual void EndParagraph() {
            if (!enabled) {
                return;
            }

            // Pops the margins pushed by the matching StartParagraph, so calls must be paired.
            margins.Pop();

            justified = false;

            // When the output already ends with a closed paragraph group, only one more brace is
            // written; otherwise the list prefix, remembered for EndListItem, and \par end the
            // paragraph.
            if (IfParagraphEnds()) {
                WriteCmd("}");
            } else {
                WriteCmd(TakeListPrefix(true) + "\\par");
            }

            // The table buffer is flushed after every paragraph so its unflushed part stays short.
            if (table != null) {
                // Frequent flushes decrease memory use (less garbage created)
                table.FlushBuffer();
            }

            // After the end, leading spaces of the next text are stripped and the next SetFont
            // writes its codes again.
            spaceNeeded = true;

            paragraphStart = false;
            paragraphSuspended = true;
            font = null;
        }

        /// <summary>
        /// Ends a paragraph block.
        /// </summary>
        public virtual void EndBlock() {
            if (!enabled) {
                return;
            }

            // Closes one group; callers pair it with whatever opened the block.
            WriteCmd("}");
            spaceNeeded = true;
            font = null;
        }

        /// <summary>
        /// Switches to plain paragraph formatting (to make text formatting
        /// commands clear) 
        /// </summary>
        public virtual void FakeParagraph(bool nested) {
            if (!enabled) {
                return;
            }

            // Taking the prefix here consumes a pending bullet, so the bullet lands in this fake
            // paragraph.
            string level = TakeListPrefix(false);
            if (nested) {
                // Nested: with a list prefix the paragraph is ended and the prefix's group closed,
                // otherwise an empty group is written. Not nested: a \plain group, with \itap
                // inside a table, resets formatting.
                WriteCmd((level.Length > 0) ? "\\par" + level + "}" : "{ }");
            } else {
                WriteCmd("{\\plain" + ((table != null) ? "\\itap" + table.GetNestingLevel() : "") + level + " }");
            }

            spaceNeeded = true;
            paragraphSuspended = true;
            font = null;
        }

        /// <summary>
        /// Ends current cell.
        /// </summary>
        /// <param name="skip"> If true, this cell is empty and can be skipped </param>
        public virtual void EndCell(bool skip) {
            if (!enabled) {
                return;
            }
            // Skipped cells return here; RtfTable.StartCell already wrote their whole code.
            if (skip) {
                return;
            }

            // Normalizes the cell end: a trailing \par with white space after it is replaced by a
            // bare \par, and an empty "{\pard}" group is replaced by a closing brace.
            if (CutIfEndsWith("\\par")) {
                WriteCmd("\\par");
            }

            if (CutIfEndsWith("{\\pard}")) {
                WriteCmd("}");
            }

            // RtfTable.EndCell closes the cell and flushes the table buffer.
            if (table != null) {
                table.EndCell();
            }

            spaceNeeded = true;
            font = null;
        }

        /// <summary>
        /// Ends current row.
        /// </summary>
        public virtual void EndRow() {
            if (!enabled) {
                return;
            }

            spaceNeeded = true;

            if (table != null) {
                table.EndRow();
            }
        }

        /// <summary>
        /// Ends current table.
        /// </summary>
        public virtual void EndTable() {
            if (!enabled) {
                return;
            }

            spaceNeeded = true;

            if (table != null) {
                // For a nested table, RtfTable.EndTable has already written its code into the
                // parent, so only the parent needs to be restored here.
                table.EndTable();

                if (tables.Size() > 0) {
                    table = (RtfTable)tables.Pop();
                } else {
                    // For the outermost table, its whole code plus a closing brace joins the
                    // document buffer only in the write pass; in the evaluation pass it is
                    // dropped.
                    if (pass == PASS_WRITE) {
                        buffer.Append(table.ToString() + "}");
                    }
                    table = null;
                }
            }

            // After a table, leading spaces of the next text are stripped and the next SetFont
            // writes its codes again.
            paragraphStart = false;
            paragraphSuspended = true;
            font = null;
        }

        /// <summary>
        /// Sets horizontal alignment.
        /// </summary>
        /// <param name="align"> the alignment </param>
        public virtual void SetHAlignment(TextAlign? align) {
            if (!enabled) {
                return;
            }
            if (align == null) {
                return;
            }
            // Each alignment is written as a style; only Justify also sets justified, which
            // EndParagraph clears again.
            if (align == TextAlign.Left) {
                WriteStyle("\\ql\\qlf\\qlp0\\nooverflow1");
            } else if (align == TextAlign.Right) {
                WriteStyle("\\qr\\qrf\\qrp0\\overflow1");
            } else if (align == TextAlign.Center) {
                WriteStyle("\\qc\\qcf\\cgrid");
            } else if (align == TextAlign.Justify) {
                WriteStyle("\\qj\\qjf");
                justified = true;
            }
        }

        /// <summary>
        /// Sets vertical alignment.
        /// </summary>
        /// <param name="align"> the vertical alignment keyword </param>
        public virtual void SetVAlignment(string align) {
            if (!enabled) {
                return;
            }
            if (align == null) {
                return;
            }
            // Maps vertical-align keywords to cell alignment codes; any other keyword writes
            // nothing.
            if (JString.Equals("top", align)) {
                WriteStyle("\\clvertalt");
            } else if (JString.Equals("middle", align)) {
                WriteStyle("\\clvertalc");
            } else if (JString.Equals("bottom", align)) {
                WriteStyle("\\clvertalb");
            } else if (Equals("baseline", align) || Equals("text-bottom", align)) {
                WriteStyle("\\clvertalBL");
            } else if (Equals("text-top", align)) {
                WriteStyle("\\clvertalT");
            } else if (Equals("sub", align)) {
                WriteStyle("\\clvertalf");
            }
        }

        /// <summary>
        /// Sets baseline alignment (positive values => superscript,
        /// negative values => subscript).
        /// </summary>
        /// <param name="shift"> </param>
        public virtual void SetBaselineShift(float shift) {
            if (!enabled) {
                return;
            }
            int f = (int)(Math.Round(Math.Abs(shift) * scale / 10d));
            if (f == 0) {
                WriteStyle("\\sub0");
            } else if (shift > 0) {
                WriteStyle("\\up" + f.ToString());
            } else {
                WriteStyle("\\dn" + f.ToString());
            }
        }

        /// <summary>
        /// Enables output.
        /// </summary>
        public virtual void Enable() {
            enabled = true;
        }

        /// <summary>
        /// Disables output.
        /// </summary>
        public virtual void Disable() {
            enabled = false;
        }

        /// <summary>
        /// Does nothing for RTF output.
        /// </summary>
        public virtual void StartNewPage() { }

        /// <summary>
        /// Issues a page break.
        /// </summary>
        public virtual void PageBreak() {
            if (!enabled) {
                return;
            }

            // WriteCmd sets spaceNeeded again after writing \page.
            spaceNeeded = false;

            WriteCmd("\\page");
        }

        /// <summary>
        /// Returns the page break position; it is not tracked for RTF output.
        /// </summary>
        public virtual int GetPageBreakPosition() {
            return pageBreakPosition;
        }

        /// <summary>
        /// Returns the output offset; it is not tracked for RTF output.
        /// </summary>
        public virtual int GetCurrentOffset() {
            return currentOffset;
        }

        /// <summary>
        /// Queries whether a new page must be started.
        /// </summary>
        /// <returns> always false for RTF output. </returns>
        public virtual bool IsNewPageNeeded() {
            return false;
        }

        /// <summary>
        /// </summary>
        /// <returns> true if in the middle of the table cell </returns>
        public virtual bool IsInTable() {
            return table != null;
        }

        /// <summary>
        /// Returns active color.
        /// </summary>
        public virtual Color GetColor() {
            // Returns a new Color built from the active color, not the stored instance, or null
            // when no color has been set.
            if (color != null) {
                return new Color(color);
            }
            return null;
        }

        /// <summary>
        /// Sets cell background color
        /// </summary>
        /// <param name="c"> </param>
        public virtual void SetCellBackground(Color c) {
            if (!enabled) {
                return;
            }

            // Null and non-opaque colors are ignored; an opaque one is added to the color table
            // and written as the cell background pattern color.
            if (c == null) {
                return;
            }

            if (c.alpha != 255) {
                return;
            }

            int no = GetColorIndex(c);
            WriteStyle("\\clcbpat" + (no).ToString());
            spaceNeeded = true;
        }

        /// <summary>
        /// Sets foreground color
        /// </summary>
        /// <param name="c"> </param>
        public virtual void SetColor(Color c) {
            if (!enabled) {
                return;
            }

            if (c == null) {
                return;
            }

            if (c.alpha != 255) {
                return;
            }

            // The code is written as a style and also kept in colorCode, which list text groups
            // repeat later.
            int no = GetColorIndex(c);
            WriteStyle("\\cf" + (no).ToString());
            colorCode = "\\cf" + no.ToString();
            spaceNeeded = true;
            color = new Color(c);
        }

        /// <summary>
        /// Changes color of the borders
        /// </summary>
        public virtual void SetBorderColor(Color c) {
            if (!enabled) {
                return;
            }

            if (c == null) {
                return;
            }

            if (c.alpha != 255) {
                return;
            }

            // Besides writing the border color code, this also replaces the color that GetColor
            // returns and RenderGlyph paints with.
            int no = GetColorIndex(c);
            WriteStyle("\\brdrcf" + (no).ToString());
            spaceNeeded = true;
            color = new Color(c);
        }

        /// <summary>
        /// Sets document background color
        /// </summary>
        /// <param name="c"> </param>
        public virtual void SetBodyBackground(Color c) {
            if (c == null) {
                return;
            }

            // Nothing is written outside the write pass, and the color does not enter the color
            // table.
            if (pass != PASS_WRITE) {
                return;
            }

            if (!enabled) {
                return;
            }

            // Only a solid color is supported as document background
            int no = (c.b << 16) + (c.g << 8) + c.r;
            WriteStyle("{\\*\\background{\\shp{\\*\\shpinst\\shpleft0\\shpright12240\\shptop0\\shpbottom15840\\shpfhdr0\\shpbxmargin\\shpbymargin\\shpwr3\\shpwrk0\\shpfblwtxt1\\shpz0\\shplockanchor{\\sp{\\sn fillColor}{\\sv " + (no).ToString() + "}}}}}");
            spaceNeeded = true;
        }

        /// <summary>
        /// Sets text background color from the colors table.
        /// A null color resets an active background.
        /// </summary>
        /// <param name="c"> </param>
        public virtual void SetBackground(Color c) {
            if (!enabled) {
                return;
            }

            bool f = false;
            // A null color while a background is active is turned into the transparent color, and
            // f marks that the stored background must then be cleared.
            if ((c == null) && background != null) {
                c = Color.GetColor("transparent");
                f = true;
            }

            if (c == null) {
                return;
            }

            // Only an opaque color is written, as a character background pattern; any other color
            // is stored as transparent instead.
            if (c.alpha == 255) {
                int no = GetColorIndex(c);
                WriteStyle("\\chcbpat" + (no).ToString());
                spaceNeeded = true;
            } else {
                // Non-opaque backgrounds are not painted
                c = Color.GetColor("transparent");
            }

            if (f) {
                background = null;
            } else {
                background = new Color(c);
            }
        }

        /// <summary>
        /// Registers a background color at color table
        /// </summary>
        /// <param name="c"> </param>
        public virtual void RegisterBackground(Color c) {
            // Adds an opaque color to the color table without writing anything, and only during
            // the evaluation pass; RtfTable uses it so that table and row backgrounds already have
            // indexes when Pass(2) prints the table.
            if (pass != PASS_EVAL) {
                return;
            }

            if (!enabled) {
                return;
            }

            if (c == null) {
                return;
            }

            if (c.alpha != 255) {
                return;
            }

            int? f = (int?)colorIndexes.Get(c.ToString());
            int g = 0;
            if (f == null) {
                g = colorIndexes.Size() + 1;
                colorIndexes.Put(c.ToString(), g);
                colorTable = colorTable + "\\red" + c.r.ToString() + "\\green" + c.g.ToString() + "\\blue" + c.b.ToString() + ";";
            }
        }

        /// <summary>
        /// Sets active font attributes (size+style).
        /// </summary>
        public virtual void ApplyFont() {
            if (!enabled) {
                return;
            }
            // Writes the codes last built by SetFont as a style, for example "\af2\b\fs16".
            if (fontCode != null) {
                WriteStyle(fontCode);
            }
        }

        /// <summary>
        /// Sets font attributes
        /// </summary>
        public virtual void SetFont(CachedFontMetrics fm) {
            if (!enabled) {
                return;
            }
            if (fm == null) {
                return;
            }
            // The family name is read in English so the generic families can be mapped to concrete
            // font names below.
            Font f = fm.DeriveFont();
            string fontname = f.GetFamily(Locale.ENGLISH);

            // Map the generic families to concrete fonts
            if (JString.EqualsIgnoreCase(fontname, "SansSerif")) {
                fontname = "Arial";
            } else if (JString.EqualsIgnoreCase(fontname, "Serif")) {
                fontname = "Times New Roman";
            }

            // New names are appended to fontTable with the next index, counted from 1, in any
            // pass.
            int j = 0;
            int? i = (int?)fontIndexes.Get(fontname);
            if (i == null) {
                j = fontIndexes.Size() + 1;
                fontIndexes.Put(fontname, j);
                fontTable = fontTable + "{\\f" + j.ToString() + "\\cpg1251\\fcharset1 " + fontname + ";}";
            } else {
                j = (int)i.Value;
            }

            // Codes are written only when the font differs from the last one; methods that close
            // groups set font to null so the next call writes them again. fontCode is rebuilt
            // alongside, for example "\af1\b0\fs16" for plain text at 8 points.
            if (font == null || !font.Equals(f)) {
                WriteStyle("\\af" + j.ToString());
                fontCode = "\\af" + j.ToString();
                int style = fm.style;
                switch (style) {
                    case FONT_PLAIN:
                        WriteStyle("\\b0");
                        fontCode += "\\b0";
                        break;
                    case FONT_BOLD:
                        WriteStyle("\\b");
                        fontCode += "\\b";
                        break;
                    case FONT_ITALIC:
                        WriteStyle("\\i");
                        fontCode += "\\i";
                        break;
                    case FONT_BOLD_ITALIC:
                        WriteStyle("\\b\\i");
                        fontCode += "\\b\\i";
                        break;
                }
                WriteStyle("\\fs" + ScaleFontSize(f.GetSize2D()).ToString());
                fontCode = fontCode + "\\fs" + ScaleFontSize(f.GetSize2D()).ToString();
            }

            // Remembered even when nothing was written, so a repeated call with the same font
            // writes nothing.
            font = f;

            spaceNeeded = true;
        }

        /// <summary>
        /// Sets palette index mapped to a font.
        /// </summary>
        /// <param name="f"> the font. </param>
        public virtual void SetFont(Font f) {
            if (!enabled) {
                return;
            }

            if (f != null) {
                // Unlike the other overload, this one uses the face name rather than the family,
                // so different faces of one family get separate table entries.
                string fontname = f.GetFontName(Locale.ENGLISH);

                // Map the generic families to concrete fonts
                if (JString.EqualsIgnoreCase(fontname, "SansSerif")) {
                    fontname = "Arial";
                } else if (JString.EqualsIgnoreCase(fontname, "Serif")) {
                    fontname = "Times New Roman";
                }

                int j = 0;
                int? i = (int?)fontIndexes.Get(fontname);
                if (i == null) {
                    j = fontIndexes.Size() + 1;
                    fontIndexes.Put(fontname, j);
                    fontTable = fontTable + "{\\f" + j.ToString() + "\\cpg1251\\fcharset1 " + fontname + ";}";
                } else {
                    j = (int)i.Value;
                }

                // The same change test and code building as the CachedFontMetrics overload, with
                // the style taken from the Font itself; a null font is ignored.
                if (font == null || !font.Equals(f)) {
                    WriteStyle("\\af" + j.ToString());
                    fontCode = "\\af" + j.ToString();
                    int style = f.GetStyle();
                    switch (style) {
                        case FONT_PLAIN:
                            WriteStyle("\\b0");
                            fontCode += "\\b0";
                            break;
                        case FONT_BOLD:
                            WriteStyle("\\b");
                            fontCode += "\\b";
                            break;
                        case FONT_ITALIC:
                            WriteStyle("\\i");
                            fontCode += "\\i";
                            break;
                        case FONT_BOLD_ITALIC:
                            WriteStyle("\\b\\i");
                            fontCode += "\\b\\i";
                            break;
                    }
                    WriteStyle("\\fs" + ScaleFontSize(f.GetSize2D()).ToString());
                    fontCode = fontCode + "\\fs" + ScaleFontSize(f.GetSize2D()).ToString();
                }
                font = f;
                spaceNeeded = true;
            }
        }

        /// <summary>
        /// Applies clipping rectangle.
        /// </summary>
        public virtual void SetClip(double x, double y, double width, double height) {
            if (!enabled) {
                return;
            }
            // The clip is logged and stored in layout units without scaling.
            cache.Log2(LOG_RTF, "SetClip: " + JString.ValueOf(x) + "," + JString.ValueOf(y) + "," + JString.ValueOf(width) + "," + JString.ValueOf(height));
            clip = new BBox(x, y, width, height);
        }

        /// <summary>
        /// Returns current clipping shape's bounding box (as a rectangle).
        /// </summary>
        public virtual BBox GetClipBounds() {
            return clip;
        }

        /// <summary>
        /// Embeds raw image data of a supported type as an RTF picture.
        /// </summary>
        /// <returns>Success</returns>
        public virtual bool EmbedImage(sbyte[] data, double x, double y, double width, double height, CachedImage.ImageType? typeID) {
            // The log call comes before the pass check, so it runs in every pass.
            cache.Log2(LOG_RTF, "EmbedImage " + JString.ValueOf(width) + "," + JString.ValueOf(height));
            if (pass != PASS_WRITE) {
                return false;
            }
            if (!enabled) {
                return false;
            }

            string levelcode = "";

            // A null or unsupported image type writes nothing and returns false; GIF data gets the
            // same \pngblip tag as PNG.
            if (typeID != null) {
                switch (typeID.Value) {
                    case CachedImage.ImageType.GIF:
                        levelcode = "\\pngblip";
                        break;
                    case CachedImage.ImageType.JPEG:
                        levelcode = "\\jpegblip";
                        break;
                    case CachedImage.ImageType.PNGE:
                    case CachedImage.ImageType.PNG:
                        levelcode = "\\pngblip";
                        break;
                    default:
                        return false;
                }
            } else {
                return false;
            }

            StringBuilder sb = new StringBuilder();
            // Each byte becomes two hex digits. A negative sbyte gives an eight-digit hex string,
            // so only its last two digits are kept: -1 becomes "ffffffff" and then "ff"; 10
            // becomes "a" and then "0a". A newline after every 64 bytes keeps lines short, and RTF
            // ignores it inside picture data.
            for (int i = 0; i < data.Length; i++) {
                string num = JInteger.ToHexString((int)data[i]);
                if (num.Length == 1) {
                    num = "0" + num;
                }
                if (num.Length > 2) {
                    num = num.Substring(num.Length - 2);
                }
                sb.Append(num);
                if (i % 64 == 63) {
                    sb.Append('\n');
                }
            }

            // \picw and \pich take the size as passed, while the goal sizes are scaled to twips
            // with +0.5 rounding.
            WriteCmd("{\\pict" + levelcode + "\\picw" + JavaCast.ToInt(width).ToString() + "\\picwgoal" + JavaCast.ToInt(width * scale + 0.5).ToString() + "\\pich" + JavaCast.ToInt(height).ToString() + "\\pichgoal" + JavaCast.ToInt(height * scale + 0.5).ToString() + " ");
            WriteCmd(((object)sb).ToString());
            WriteCmd("}");
            // The document buffer is printed right away to keep large pictures out of memory;
            // inside a table the picture code stays in the table's buffer.
            FlushBuffer();
            spaceNeeded = false;

            return true;
        }

        /// <summary>
        /// Draws an image.
        /// </summary>
        /// <param name="img"> the image. </param>
        /// <param name="x"> x coordinate. </param>
        /// <param name="y"> y coordinate. </param>
        /// <param name="width"> image width. </param>
        /// <param name="height"> image height. </param>
        public virtual bool DrawImage(CachedImage img, double x, double y, double width, double height, bool forceWmf) {
            if (pass != PASS_WRITE) {
                return false;
            }
            if (!enabled) {
                return false;
            }
            // Without conversion, the image's raw bytes and type go to EmbedImage, and its result
            // is returned.
            if (!convertImgToWmf && !forceWmf) {
                return EmbedImage(img.GetBytesRaw(), x, y, width, height, img.GetType());
            }

            try {
                int originalwidth = img.GetOrigWidth();
                int originalheight = img.GetOrigHeight();

                cache.Log2(LOG_RTF, "DrawImage " + originalwidth.ToString() + "," + originalheight.ToString());
                // Here the original image format does not matter since we convert the image to generate an EMF sequence
                BmpConverter conv = new BmpConverter();
                // The decoded image is re-encoded by BmpConverter, and its bytes are written as an
                // \emfblip picture whatever the source format was.
                conv.Convert(img.GetAwtImage(false), originalwidth, originalheight);
                sbyte[] b = conv.GetImageBytes();

                StringBuilder sb = new StringBuilder();
                // Same hex encoding as in EmbedImage: two digits per byte and a newline after
                // every 64 bytes.
                for (int i = 0; i < b.Length; i++) {
                    string num = JInteger.ToHexString((int)b[i]);
                    if (num.Length == 1) {
                        num = "0" + num;
                    }
                    if (num.Length > 2) {
                        num = num.Substring(num.Length - 2);
                    }
                    sb.Append(num);
                    if (i % 64 == 63) {
                        sb.Append('\n');
                    }
                }

                WriteCmd("{\\pict\\emfblip" + "\\picw" + originalwidth.ToString() + "\\picwgoal" + JavaCast.ToInt(width * scale + 0.5).ToString() + "\\pich" + originalheight.ToString() + "\\pichgoal" + JavaCast.ToInt(height * scale + 0.5).ToString() + " ");
                WriteCmd(((object)sb).ToString());
                WriteCmd("}");
                FlushBuffer();
                spaceNeeded = false;

            } catch (ImageFileFormatException) {
            }
            return true;
        }

        /// <summary>
        /// Draws a string.
        /// </summary>
        /// <param name="s"> string to draw. </param>
        /// <param name="x"> x coordinate in layouter units. </param>
        /// <param name="y"> y coordinate in layouter units. </param>
        public virtual void DrawString(string s, int x, int y) {
            if (!enabled) {
                return;
            }

            if (s == null) {
                return;
            }
            // With C# strings == compares values, so an empty string returns here.
            if ("" == s) {
                return;
            }

            cache.Log2(LOG_RTF, "DrawString: " + s + " at " + y.ToString());

            // A trailing newline is kept in the text, where RTF ignores it, and becomes a real
            // paragraph end through the \par below.
            WriteText(s);

            if (s[s.Length - 1] == '\n') {
                WriteCmd("\\par");
            }
        }

        private void WriteText(string f) {
            // Outside the write pass or without an active font there is nothing to render, so the
            // text goes straight to Write.
            if (pass != PASS_WRITE || font == null) {
                Write(f);
                return;
            }
            int startSegment = 0;

            int index = 0;
            // Walks the string by code points, so a supplementary character takes two chars and is
            // tested as one.
            while (index < f.Length) {
                int codePoint = JString.CodePointAt(f, index);
                int nextIndex = index + JCharacter.CharCount(codePoint);
                if (IsPrivateUse(codePoint) && font.CanDisplay(codePoint)) {
                    string glyph = RenderGlyph(codePoint);
                    if (glyph != null) {
                        Write(f.Substring(startSegment, index - startSegment));
                        WriteCmd(glyph);
                        // The picture counts as visible content, so the flags are updated as Write
                        // would update them.
                        spaceNeeded = false;
                        paragraphStart = false;
                        paragraphSuspended = false;
                        startSegment = nextIndex;
                    }
                }
                index = nextIndex;
            }

            Write(f.Substring(startSegment));
        }

        /// <summary>
        /// Checks whether this character requires WEB font support. 
        /// <p>
        /// For simplicity, check only the "Private Use" areas of the codepoints.
        /// The following private-use areas are specified in Unicode:
        /// <ul>
        /// <li>U+E000 - U+F8FF  (6400 code points) Private Use Area</li>
        /// <li>U+F0000 and above: supplementary Private Use Areas</li>
        /// </ul>
        /// </p>
        /// </summary>
        /// <param name="f"> the code point </param>
        /// <returns> </returns>
        private static bool IsPrivateUse(int f) {
            // 57344 to 63743 is U+E000 to U+F8FF, and 983040 is U+F0000.
            return (f >= 57344 && f <= 63743) || (f >= 983040);
        }

        /// <summary>
        /// Converts a codepoint to a WEB font text segment
        /// </summary>
        /// <param name="f"> the code point </param>
        /// <returns> </returns>
        private string RenderGlyph(int f) {
            // Render the image
            int r = 8;
            // The glyph is drawn at 8 times the font size for a sharper picture; p below divides
            // that factor out again.
            Font g = font.DeriveFont(font.GetSize2D() * r);
            string h = JString.NewString(JCharacter.ToChars(f));
            FontRenderContext i = new FontRenderContext((AffineTransform)null, true, true);
            LineMetrics j = g.GetLineMetrics(h, i);

            // Width comes from the string bounds and height from ascent plus descent, rounded up.
            // A zero width or a zero descent returns null, and the caller then keeps the character
            // as text.
            int width = JavaCast.ToInt(Math.Ceil(((RectangularShape)g.GetStringBounds(h, i)).GetWidth()));
            int k = JavaCast.ToInt(Math.Ceil((double)j.GetAscent()));
            int l = k + JavaCast.ToInt(Math.Ceil((double)j.GetDescent()));
            if (width <= 0 || l <= k) {
                return null;
            }

            BufferedImage m = new BufferedImage(width, l, IMAGE_TYPE_INT_ARGB);
            Graphics2D n = m.CreateGraphics();
            try {
                n.SetRenderingHint(RenderingHints.KEY_ANTIALIASING, RenderingHints.VALUE_ANTIALIAS_ON);
                n.SetRenderingHint(RenderingHints.KEY_TEXT_ANTIALIASING, RenderingHints.VALUE_TEXT_ANTIALIAS_ON);
                n.SetRenderingHint(RenderingHints.KEY_FRACTIONALMETRICS, RenderingHints.VALUE_FRACTIONALMETRICS_ON);

                ((Graphics)n).SetColor(color == null ? AwtColor.BLACK : new AwtColor(color.r, color.g, color.b));
                ((Graphics)n).SetFont(g);
                // Drawn in the active color, or black when none is set, with the baseline at the
                // ascent so the whole glyph fits in the image.
                n.DrawString(h, 0f, (float)k);
            } finally {
                ((Graphics)n).Dispose();
            }

            string o = ToPngHex(m);
            if (o == null) {
                return null;
            }

            // Each pixel of the enlarged glyph equals scale / 8 twips. The descent, turned into
            // half-points, lowers the picture so its bottom sits below the baseline like the
            // glyph's. Example: ascent 89, descent 21 and scale 13.075 give p 1.634, q = round(21
            // * 1.634 / 10) = 3 for \dn3, and a height goal of round(110 * 1.634) = 180.
            double p = scale / r; // Recover to Twips
            int q = (int)Math.Round((l - k) * p / 10d); // Down shift from the bottom line
            return "{\\sn WEBFONT}" + "{\\sv 2}" + "{\\sp{\\sn pib}" + "{\\sv {" + ((q > 0) ? "\\dn" + (q).ToString() : "") + "\\pict\\pngblip" + "\\picw" + width.ToString() + "\\pich" + l.ToString() + "\\picwgoal" + ((int)Math.Round(width * p)).ToString() + "\\pichgoal" + ((int)Math.Round(l * p)).ToString() + " " + o + "}}}";
        }

        private static string ToPngHex(BufferedImage f) {
            ByteArrayOutputStream g = new ByteArrayOutputStream();
            try {
                // Returns null when no PNG writer is available or writing fails; callers then fall
                // back to another form of output.
                if (!ImageIO.Write((RenderedImage)f, "png", (OutputStream)g)) {
                    return null;
                }
            } catch (IOException) {
                return null;
            }
            sbyte[] h = g.ToByteArray();
            StringBuilder i = new StringBuilder();
            for (int j = 0; j < h.Length; j++) {
                // The high nibble is shifted down and masked to 0..15, which also works for
                // negative sbytes: -1 (0xFF) gives "ff". A newline follows every 64 bytes.
                i.Append(JCharacter.ForDigit(h[j] >> 4 & 15, 16)).Append(JCharacter.ForDigit(h[j] & 15, 16));
                if (j % 64 == 63) {
                    i.Append('\n');
                }
            }
            return ((object)i).ToString();
        }

        /// <summary>
        /// List indents in twips for levels 0 to 8, growing by 360 per level, which is also the
        /// hanging indent used in the list definitions.
        /// </summary>
        private static readonly int[] bulletIndents = new int[]{720, 1080, 1440, 1800, 2160, 2520, 2880, 3240, 3600};

        /// <summary>
        /// Draws an array of characters.
        /// </summary>
        /// <param name="data"> array with source characters. </param>
        /// <param name="offset"> start index. </param>
        /// <param name="length"> quantity of characters. </param>
        /// <param name="x"> x coordinate in layouter units. </param>
        /// <param name="y"> y coordinate in layouter units. </param>
        public virtual void DrawChars(char[] data, int offset, int length, int x, int y) {
            if (!enabled) {
                return;
            }

            // Unlike DrawString, the characters are written without private-use glyph replacement,
            // without logging, and without a \par for a trailing newline.
            string s = JString.NewString(data, offset, length);

            Write(s);
        }

        /// <summary>
        /// Returns active background color.
        /// </summary>
        public virtual Color GetBackground() {
            // Returns a new Color built from the stored background, or null when none is active.
            if (background != null) {
                return new Color(background);
            }
            return null;
        }

        /// <summary>
        /// RTF output has no fixed pagination, so every fragment fits.
        /// </summary>
        /// <param name="y"> y-coordinate in layout units </param>
        /// <param name="height"> fragment height in layout units </param>
        /// <returns> always true. </returns>
        public virtual bool FitsTheCurrentPage(int y, int height) {
            return true;
        }

        /// <summary>
        /// Returns the height of the user space in layout units.
        /// </summary>
        /// <returns> always 0 for RTF output. </returns>
        public virtual int GetUserSpaceHeight() {
            return 0;
        }

        /// <summary>
        /// Starts a new page; the layout parameters are ignored for RTF output.
        /// </summary>
        public virtual void PageBreak(int y, int newWidth, string newPageSize, string newMargins, bool multicolumn, string nextPageNr, string till) {
            // Only the page break is written; the layout arguments do not change anything.
            PageBreak();
        }

        /// <summary>
        /// Does nothing for RTF output.
        /// </summary>
        /// <param name="delta"> </param>
        public virtual void ShiftOrigin(int delta) { }

        /// <summary>
        /// Buffers the RTF code of a table.
        /// </summary>
        public class RtfTable {
            /// <summary>
            /// RTF code of one table. Code moves from buffer to flushed on every FlushBuffer, and
            /// ToString joins both parts. rowDesc holds the cell definitions of a nested table's
            /// current row until EndRow writes them, and pendingStyle collects the style codes
            /// written since the last cell end.
            /// </summary>
            internal StringBuilder buffer; // buffered RTF code
            internal StringBuilder flushed; // flushed RTF code
            internal RtfTable parent; // parent table (null if not nested)
            internal int depth; // nesting depth, 0 for the outermost table
            internal RtfDocument document; // parent document
            internal string rowDesc; // latest row desc
            /// <summary>
            /// Set on the parent when a nested table starts in the current cell; the parent's next
            /// Write, normally the nested table's code delivered by its EndTable, first replays
            /// pendingStyle.
            /// </summary>
            internal bool nestedStartPending; // a nested table has just been started
            internal bool hasContent; // any content
            internal string pendingStyle; // pended style code
            internal Color background; // background of the current table

            /// <summary>
            /// Taken from the last StartRow and written as \keep and \keepn into each cell
            /// paragraph by StartCell.
            /// </summary>
            internal bool keepTable; // keep table together
            internal bool keepRows; // keep rows together

            // margins in twips
            internal int gap;
            internal int topMargin;
            internal int bottomMargin;

            /// <summary>
            /// </summary>
            /// <returns> RTF code for the latest row started. </returns>
            public virtual string GetRowDesc() {
                return rowDesc;
            }

            /// <summary>
            /// </summary>
            /// <returns> whether the current cell has content </returns>
            public virtual bool CellHasContent() {
                return hasContent;
            }

            /// <summary>
            /// </summary>
            /// <returns> nesting level, 1 for the outermost table </returns>
            public virtual int GetNestingLevel() {
                // The outermost table is level 1; this value is what \itap codes carry.
                return depth + 1;
            }

            public RtfTable(RtfTable parent, RtfDocument main, int l, int t, int r, int b) {
                buffer = new StringBuilder();
                flushed = new StringBuilder();
                depth = 0;
                rowDesc = "";
                nestedStartPending = false;
                hasContent = false;
                gap = 0;
                topMargin = 0;
                bottomMargin = 0;
                this.parent = parent;
                gap = l;
                topMargin = t;
                bottomMargin = b;
                document = main;
                // depth counts ancestors. Example: for a table inside a table inside a table, the
                // parent gives 1, the loop finds one more parent and gives 2, so GetNestingLevel
                // returns 3.
                if (parent != null) {
                    depth++;
                    RtfTable p = parent;
                    while ((p = p.GetParent()) != null) {
                        depth++;
                    }
                }
            }

            public virtual void StartTable(Color tableBackground, bool firstChild) {
                // Only an opaque background is kept and registered; RegisterBackground adds it to
                // the color table only during the evaluation pass.
                if (tableBackground != null && tableBackground.alpha == 255) {
                    background = new Color(tableBackground);
                    document.RegisterBackground(tableBackground);
                }
                if (depth == 0) {
                    // The outermost table writes a leading \par only when it has a top margin.
                    if (firstChild && topMargin <= 0) {
                        buffer.Append("{\\trowd\\trgaph108");
                        return;
                    } else if (topMargin > 0) {
                        buffer.Append("\\par");
                    }

                    buffer.Append("{\\trowd\\trgaph108");
                } else {
                    if (firstChild && topMargin <= 0) {
                        buffer.Append("\\intbl\\row");
                    } else {
                        buffer.Append("\\nested\\row");
                    }
                }
            }

            /// <summary>
            /// The outermost table closes its group with \pard; a nested table closes its group,
            /// adds the parent's current row description and hands its whole code to the parent
            /// through Write, which also marks the parent's cell as having content.
            /// </summary>
            public virtual void EndTable() {
                if (depth == 0) {
                    buffer.Append("}\\pard");
                    if (bottomMargin > 0) {
                        buffer.Append("\\par");
                    }
                } else {
                    buffer.Append("}").Append(parent.GetRowDesc());
                    if (bottomMargin > 0) {
                        buffer.Append("\\par");
                    }
                    parent.Write(ToString());
                }
            }

            public virtual void StartRow(TableCellDescription[] cells, Color rowBackground, bool keepTableTogether, bool keepRowTogether, bool headerRow) {
                // A row without cells writes nothing and leaves the keep flags unchanged.
                if (cells == null || cells.Length == 0) {
                    return;
                }

                keepTable = keepTableTogether;
                keepRows = keepRowTogether;

                // The row height is the smallest height of all its cells, written as \trrh only
                // below a threshold derived from scale.
                int i = cells[0].height;
                int j;
                for (j = 1; j < cells.Length; j++) {
                    i = Math.Min(i, cells[j].height);
                }

                if (rowBackground != null && rowBackground.alpha == 255) {
                    document.RegisterBackground(rowBackground);
                }

                rowDesc = "";

                string sb = "";
                // Table alignment is taken from the first cell only.
                if (cells[0].tableHalign.GetValueOrDefault() == TextAlign.Left) {
                    sb = "\\trql";
                } else if (cells[0].tableHalign.GetValueOrDefault() == TextAlign.Right) {
                    sb = "\\trqr";
                } else if (cells[0].tableHalign.GetValueOrDefault() == TextAlign.Center) {
                    sb = "\\trqc";
                }

                // In the outermost table the row definition goes into the buffer at once and
                // rowDesc is cleared, so GetRowDesc returns an empty string there after StartRow.
                if (depth == 0) {
                    rowDesc = rowDesc + "{\\trowd" + sb + ((headerRow) ? "\\trhdr" : "");
                    if (document.rtl) {
                        rowDesc = rowDesc + "\\rtlrow";
                    }
                    if (i < JavaCast.ToInt(32767d * document.scale)) {
                        rowDesc = rowDesc + "\\trrh" + i.ToString();
                    }
                    if (gap > 0) {
                        rowDesc = rowDesc + "\\trgaph" + gap.ToString();
                    }
                    rowDesc = rowDesc + "\\trleft0";

                    int[] k = new int[1];
                    k[0] = 0;

                    for (int index = 0; index < cells.Length; index++) {
                        // Cells covered by a column span write no definition; the spanning cell's
                        // edge covers them.
                        if (!cells[index].colspanned) {
                            string vAlignCode = "\\clvertalt";

                            if (cells[index].valign != null) {
                                if (JString.Equals(cells[index].valign, "middle")) {
                                    vAlignCode = "\\clvertalc";
                                } else if (JString.Equals(cells[index].valign, "bottom")) {
                                    vAlignCode = "\\clvertalb";
                                }
                            }

                            string spanningCode = "";
                            if (cells[index].rowspannedFirst) {
                                spanningCode = "\\clvmgf";
                            } else if (cells[index].rowspanned) {
                                spanningCode = "\\clvmrg";
                            }

                            // The background index comes from the cell color, else the row color,
                            // else the table color, in that priority and only for opaque colors.
                            // The index is only looked up, never added, so a color without an
                            // entry leaves -1 and the cell gets no background pattern.
                            int bgIndex = -1;
                            if ((cells[index].bgcolor != null) && (cells[index].bgcolor.alpha == 255)) {
                                int? cellIndex = (int?)document.colorIndexes.Get(cells[index].bgcolor.ToString());
                                if (cellIndex != null) {
                                    bgIndex = (int)cellIndex.Value;
                                }
                            }

                            else if (rowBackground != null && rowBackground.alpha == 255) {
                                int? rowIndex = (int?)document.colorIndexes.Get(rowBackground.ToString());
                                if (rowIndex != null) {
                                    bgIndex = rowIndex.Value;
                                }
                            }

                            else if (background != null && background.alpha == 255) {
                                int? tableIndex = (int?)document.colorIndexes.Get(background.ToString());
                                if (tableIndex != null) {
                                    bgIndex = tableIndex.Value;
                                }
                            }

                            rowDesc = rowDesc + vAlignCode + spanningCode + "\\clbrdrt" + ((cells[index].borders.top == 0) ? "\\brdrnone" : "\\brdrs\\brdrw" + ((int)cells[index].borders.top).ToString()) + ((cells[index].bordercolors != null && cells[index].bordercolors.top != null) ? "\\brdrcf" + document.GetColorIndex(cells[index].bordercolors.top).ToString() : "") + "\\clbrdrb" + ((cells[index].borders.bottom == 0) ? "\\brdrnone" : "\\brdrs\\brdrw" + ((int)cells[index].borders.bottom).ToString()) + ((cells[index].bordercolors != null && cells[index].bordercolors.left != null) ? "\\brdrcf" + document.GetColorIndex(cells[index].bordercolors.left).ToString() : "") + "\\clbrdrl" + ((cells[index].borders.left == 0) ? "\\brdrnone" : "\\brdrs\\brdrw" + ((int)cells[index].borders.left).ToString()) + ((cells[index].bordercolors != null && cells[index].bordercolors.bottom != null) ? "\\brdrcf" + document.GetColorIndex(cells[index].bordercolors.bottom).ToString() : "") + "\\clbrdrr" + ((cells[index].borders.right == 0) ? "\\brdrnone" : "\\brdrs\\brdrw" + ((int)cells[index].borders.right).ToString()) + ((cells[index].bordercolors != null && cells[index].bordercolors.right != null) ? "\\brdrcf" + document.GetColorIndex(cells[index].bordercolors.right).ToString() : "") + "\\clpadt" + ((int)cells[index].paddings.top).ToString() + "\\clpadb" + ((int)cells[index].paddings.right).ToString() + "\\clpadl" + ((int)cells[index].paddings.left).ToString() + "\\clpadr" + ((int)cells[index].paddings.bottom).ToString() + "\\clpadft3\\clpadfb3\\clpadfl3\\clpadfr3" + ((bgIndex < 0) ? "\\clshdng10000" : "\\clshdng0\\clcbpat" + bgIndex.ToString() + "\\clcfpat" + bgIndex.ToString()) + "\\cellx" + this.NextEdge(cells[index].edge, k) + "\\intbl";
                        }
                    }

                    buffer.Append(rowDesc);
                    rowDesc = "";

                    return;
                }

                // In a nested table only the opening group goes into the buffer; the cell
                // definitions collect in rowDesc and EndRow writes them.
                buffer.Append("{\\intbl\\itap" + (depth + 1).ToString() + sb);
                if (i < JavaCast.ToInt(32767d * document.scale)) {
                    rowDesc = rowDesc + "\\trrh" + i.ToString();
                }
                if (gap > 0) {
                    rowDesc = rowDesc + "\\trgaph" + gap.ToString();
                }

                rowDesc = rowDesc + "\\trleft0";

                int[] l = new int[1];
                l[0] = 0;
                {
                    for (int index = 0; index < cells.Length; index++) {
                        if (!cells[index].colspanned) {
                            string vAlignCode = "\\clvertalt";

                            if (cells[index].valign != null) {
                                if (JString.Equals(cells[index].valign, "middle")) {
                                    vAlignCode = "\\clvertalc";
                                } else if (JString.Equals(cells[index].valign, "bottom")) {
                                    vAlignCode = "\\clvertalb";
                                }
                            }
                            // Same priority as for the outermost table, but here the colors are
                            // not checked for opacity.
                            int bgIndex = -1;
                            if (cells[index].bgcolor != null) {
                                int? cellIndex = (int?)document.colorIndexes.Get(cells[index].bgcolor.ToString());
                                if (cellIndex != null) {
                                    bgIndex = cellIndex.Value;
                                }
                            } else if (rowBackground != null) {
                                int? rowIndex = (int?)document.colorIndexes.Get(rowBackground.ToString());
                                if (rowIndex != null) {
                                    bgIndex = rowIndex.Value;
                                }
                            } else if (background != null) {
                                int? tableIndex = (int?)document.colorIndexes.Get(background.ToString());
                                if (tableIndex != null) {
                                    bgIndex = tableIndex.Value;
                                }
                            }

                            string spanningCode = "";
                            if (cells[index].rowspannedFirst) {
                                spanningCode = "\\clvmgf";
                            } else if (cells[index].rowspanned) {
                                spanningCode = "\\clvmrg";
                            }

                            rowDesc = rowDesc + vAlignCode + spanningCode + "\\clbrdrt" + ((cells[index].borders.top == 0) ? "\\brdrnone" : "\\brdrs\\brdrw" + ((int)cells[index].borders.top).ToString()) + ((cells[index].bordercolors != null && cells[index].bordercolors.top != null) ? "\\brdrcf" + document.GetColorIndex(cells[index].bordercolors.top).ToString() : "") + "\\clbrdrb" + ((cells[index].borders.bottom == 0) ? "\\brdrnone" : "\\brdrs\\brdrw" + ((int)cells[index].borders.bottom).ToString()) + ((cells[index].bordercolors != null && cells[index].bordercolors.left != null) ? "\\brdrcf" + document.GetColorIndex(cells[index].bordercolors.left).ToString() : "") + "\\clbrdrl" + ((cells[index].borders.left == 0) ? "\\brdrnone" : "\\brdrs\\brdrw" + ((int)cells[index].borders.left).ToString()) + ((cells[index].bordercolors != null && cells[index].bordercolors.bottom != null) ? "\\brdrcf" + document.GetColorIndex(cells[index].bordercolors.bottom).ToString() : "") + "\\clbrdrr" + ((cells[index].borders.right == 0) ? "\\brdrnone" : "\\brdrs\\brdrw" + ((int)cells[index].borders.right).ToString()) + ((cells[index].bordercolors != null && cells[index].bordercolors.right != null) ? "\\brdrcf" + document.GetColorIndex(cells[index].bordercolors.right).ToString() : "") + "\\clpadt" + ((int)cells[index].paddings.top).ToString() + "\\clpadb" + ((int)cells[index].paddings.right).ToString() + "\\clpadl" + ((int)cells[index].paddings.left).ToString() + "\\clpadr" + ((int)cells[index].paddings.bottom).ToString() + "\\clpadft3\\clpadfb3\\clpadfl3\\clpadfr3" + ((bgIndex < 0) ? "\\clshdng10000" : "\\clshdng0\\clcbpat" + bgIndex.ToString() + "\\clcfpat" + bgIndex.ToString()) + "\\cellx" + this.NextEdge(cells[index].edge, l) + "\\intbl";
                        }
                    }
                }
            }

            /// <summary>
            /// Keeps cell right edges strictly increasing and capped: each edge is the larger of
            /// the previous edge plus 1 and the requested edge limited to 31500. Example: requested
            /// edges 1000, 1000 and 40000 give 1000, 1001 and 31500. The one-element array carries
            /// the previous edge across the cells of one row.
            /// </summary>
            internal int NextEdge(int f, int[] g) {
                g[0] = Math.Max(g[0] + 1, Math.Min(f, 30000 + 1500));
                return g[0];
            }

            /// <summary>
            /// The outermost table ends a row with \intbl\row; a nested row writes its properties
            /// group with the stored cell definitions and \nestrow, then clears rowDesc.
            /// </summary>
            public virtual void EndRow() {
                if (depth == 0) {
                    buffer.Append("\\intbl\\row");
                    return;
                } else {
                    buffer.Append("{\\nested");
                    if (document.rtl) {
                        buffer.Append("\\rtlrow");
                    } else {
                        buffer.Append("\\ltrrow");
                    }

                    buffer.Append(rowDesc).Append("\\intbl");

                    if (document.rtl) {
                        buffer.Append("\\rtlrow\\nestrow}");
                    } else {
                        buffer.Append("\\ltrrow\\nestrow}");
                    }
                }
                rowDesc = "";
            }

            public virtual void StartCell(bool skip, float lineHeight, bool rtl) {
                StartCell(skip, lineHeight, 0, rtl);
            }

            public virtual void StartCell(bool skip, float lineHeight, int indentLeft, bool rtl) {
                // A skipped cell writes its whole code here; the outer EndCell returns early for
                // it.
                if (skip) {
                    if (depth == 0) {
                        buffer.Append("\\cell");
                        return;
                    }

                    buffer.Append("{\\nested");
                    buffer.Append("\\nestcell");
                    return;
                }

                // A new cell starts empty, then gets its exact line height in twips (\slmult0) and
                // an optional first-paragraph indent, both scaled from layout units.
                hasContent = false;
                buffer.Append("\\sl" + JavaCast.ToInt(lineHeight * document.scale).ToString() + "\\slmult0");
                if (indentLeft != 0) {
                    buffer.Append("\\li" + JavaCast.ToInt(indentLeft * document.scale + 0.5).ToString());
                }

                if (depth == 0) {
                    buffer.Append("\\hich\\dbch\\af31505\\loch\\cgrid" + (keepTable ? "\\keep" : "") + (keepRows ? "\\keepn" : ""));
                } else {
                    buffer.Append((keepTable ? "\\keep" : "") + (keepRows ? "\\keepn" : ""));
                }

                if (document.rtl | rtl) {
                    buffer.Append("\\rtlpar");
                }
            }

            /// <summary>
            /// In the outermost table, a cell in which a nested table was started ends with the
            /// nested opening instead of \cell. Every cell end clears the pending style, so styles
            /// do not carry into the next cell, and flushes the buffer.
            /// </summary>
            public virtual void EndCell() {
                if (depth == 0) {
                    if (nestedStartPending) {
                        buffer.Append("{\\nested");
                        nestedStartPending = false;
                    } else {
                        buffer.Append("\\cell");
                    }
                } else {
                    buffer.Append("{\\nested\\nestcell}");
                }
                buffer.Append("}");
                pendingStyle = null;
                FlushBuffer();
            }

            /// <summary>
            /// Any write, including command code from WriteCmd, marks the cell as having content.
            /// </summary>
            public virtual void Write(string code) {
                hasContent = true;

                if (nestedStartPending) {
                    if (pendingStyle != null) {
                        buffer.Append(pendingStyle);
                    }
                    nestedStartPending = false;
                }

                buffer.Append(code);
            }

            /// <summary>
            /// Remembers style code written since the last cell end and writes it.
            /// </summary>
            public virtual void WriteStyle(string code) {
                // Style code is both written now and collected, so it can be replayed after a
                // nested table started in the same cell.
                if (pendingStyle == null) {
                    pendingStyle = code;
                } else {
                    pendingStyle = pendingStyle + code;
                }
                buffer.Append(code);
            }

            /// <summary>
            /// The flag is set on this table, the parent; the returned child takes this table as
            /// parent and derives its depth from it.
            /// </summary>
            public virtual RtfTable StartNestedTable(bool noLeadingBreak, int leftMargin, int topMargin, int rightMargin, int bottomMargin) {
                nestedStartPending = true;

                return new RtfTable(this, document, leftMargin, topMargin, rightMargin, bottomMargin);
            }

            /// <summary>
            /// Moves all but the last ten characters to flushed and keeps that tail in buffer, so
            /// CutIfEndsWith and IfParagraphEnds can still find a short trailing code after a
            /// flush. Example: 25 buffered characters move 15 and keep 10; 6 characters move
            /// nothing.
            /// </summary>
            public virtual void FlushBuffer() {
                string s = ((object)buffer).ToString();
                string tail = JString.Substring(s, Math.Max(0, s.Length - 10));
                flushed.Append(s.Substring(0, s.Length - tail.Length));
                buffer = new StringBuilder();
                buffer.Append(tail);
            }

            /// <summary>
            /// Flushes first, so the result is the table's complete code so far; as a side effect
            /// only the ten-character tail stays in buffer.
            /// </summary>
            public override string ToString() {
                FlushBuffer();
                return ((object)flushed).ToString() + ((object)buffer).ToString();
            }

            public virtual RtfTable GetParent() {
                return parent;
            }
        }
    }
}
