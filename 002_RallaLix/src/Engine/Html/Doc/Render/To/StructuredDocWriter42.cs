/*
 * Emits a laid-out HTML box tree through a TargetRenderContext in two output modes, chosen by the
 * docx flag. Write resets the per-pass state, collects notes once, then walks the boxes from the
 * root through WriteBox, which sends each block to the table, list, rule, framed-block or flow
 * writer. Inline content is first folded by CollectInline into a flat list of Item runs, trimmed,
 * and then emitted by WriteItems and WriteTextItem. Anchor names wait in pendingAnchors until the
 * next paragraph or list item opens, and docx page breaks wait in pageBreakPending. The pass
 * number decides which calls run: note markers and note text on pass 2, and non-docx cell
 * backgrounds on pass 1.
 */
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Doc.Render.To
{
    using AwtColor = RallaLix.Awt.Color;
    using Font = RallaLix.Awt.Font;
    using CachedImage = RallaLix.Engine.Cache.Img.CachedImage;
    using FontCache = RallaLix.Engine.Fonts.FontCache;
    using CachedFontMetrics = RallaLix.Engine.Fonts.CachedFontMetrics;
    using Element = RallaLix.Engine.Html.Engine.Dom.Element;
    using Node = RallaLix.Engine.Html.Engine.Dom.Node;
    using ComputedStyle = RallaLix.Engine.Html.Engine.Css.ComputedStyle;
    using CssValue = RallaLix.Engine.Html.Engine.Css.CssValue;
    using BlockBox = RallaLix.Engine.Html.Engine.Layout.BlockBox;
    using InlineBox = RallaLix.Engine.Html.Engine.Layout.InlineBox;
    using ReplacedBox = RallaLix.Engine.Html.Engine.Layout.ReplacedBox;
    using TextBox = RallaLix.Engine.Html.Engine.Layout.TextBox;
    using Box = RallaLix.Engine.Html.Engine.Layout.Box;
    using HtmlEngine = RallaLix.Engine.Html.Engine.HtmlEngine;
    using RenderedDocument = RallaLix.Engine.Html.Engine.RenderedDocument;
    using FootnoteResolver = RallaLix.Engine.Html.Engine.Paged.FootnoteResolver;
    using FontResolver = RallaLix.Engine.Html.Engine.Layout.FontResolver;
    using Pd4mlExtensions = RallaLix.Engine.Html.Engine.Pd4ml.Pd4mlExtensions;
    using ResourceLoader = RallaLix.Engine.Html.Engine.ResourceLoader;
    using TableCellDescription = RallaLix.Engine.Rtf.TableCellDescription;
    using IOException = System.IO.IOException;
    using RuntimeException = RallaLix.Java.Lang.RuntimeException;
    using NumberFormatException = RallaLix.Java.Lang.NumberFormatException;
    using JInteger = RallaLix.Java.Lang.JInteger;
    using JString = RallaLix.Java.Lang.JString;
    using JMath = RallaLix.Java.Lang.JMath;
    using JSystem = RallaLix.Java.Lang.JSystem;
    using JCharacter = RallaLix.Java.Lang.JCharacter;
    using JArray = RallaLix.Java.Lang.JArray;
    using JavaCast = RallaLix.Java.Lang.JavaCast;
    using StringBuilder = RallaLix.Java.Lang.StringBuilder;

    // Writes the laid-out box tree through a TargetRenderContext in document order:
    // paragraphs, tables, lists, rules, images, links, anchors and foot/endnotes.
    // In docx mode paragraphs are described by TableCellDescription records, page breaks
    // are deferred to the next paragraph and the referenced notes follow the body;
    // otherwise the paragraphs inside a table cell are counted in a CellState.
    public sealed class StructuredDocWriter42
    {
        // Item kinds
        private const int TEXT = 0, LINEBREAK = 1, IMAGE = 2, PAGEBREAK = 3, ANCHOR = 4, NOTEREF = 5;

        /// <summary>
        /// Used in place of any text color that is not fully opaque, and restored after each
        /// non-black run on the non-docx target.
        /// </summary>
        private static readonly Color BLACK = new Color(0, 0, 0);

        /// <summary>
        /// Border color for sides whose color is missing or fully transparent, and for all four
        /// sides of grid slots that no cell covers.
        /// </summary>
        private static readonly Color NO_BORDER_COLOR = new Color(0xECE9D8);

        private readonly TargetRenderContext ctx;
        /// <summary>
        /// Selects between the two output protocols; almost every emitting method branches on it.
        /// </summary>
        private readonly bool docx;
        private readonly RenderedDocument rendered;
        private readonly FontResolver fonts;
        private readonly FontCache fontCache;
        private readonly ResourceLoader loader;
        private readonly string baseUri;
        /// <summary>
        /// Right edge of the page frame, and the layout width passed when each note body is
        /// rendered.
        /// </summary>
        private readonly float htmlWidth;

        /// <summary>
        /// Names from block-level anchors and from paragraphs with no content, waiting for the next
        /// paragraph or list item to open; FlushAnchors writes them and empties the list.
        /// </summary>
        private readonly List<string> pendingAnchors = new ArrayList<string>();
        /// <summary>
        /// Names already written as destinations this pass, so a name seen twice yields one
        /// destination.
        /// </summary>
        private readonly Set<string> writtenAnchors = new HashSet<string>();
        /// <summary>
        /// Cache keyed by family, font name, style bits, size and up to 64 characters of text.
        /// Write does not clear it, so it persists across passes.
        /// </summary>
        private readonly Map<string, CachedFontMetrics> metrics =
                new HashMap<string, CachedFontMetrics>();

        // Non-null inside a table cell of the non-docx target
        private CellState cellState;
        /// <summary>
        /// Incremented by each paragraph, table, list, list item, rule, image and note reference.
        /// Cell writers compare it before and after their content to detect an empty cell.
        /// </summary>
        private int emittedContent;
        /// <summary>
        /// Set by Write: pass 2 emits note markers and note text, and pass 1 reports cell
        /// backgrounds on the non-docx target.
        /// </summary>
        private int pass;
        /// <summary>
        /// docx only: a requested break is held here until OpenPageBreak places it inside the next
        /// paragraph or list item, or FlushPageBreak gives it a paragraph of its own.
        /// </summary>
        private bool pageBreakPending;

        private readonly HtmlEngine engine;
        /// <summary>
        /// Compared by element identity, filled once by CollectNotes; it holds only notes whose
        /// body was found after rendering.
        /// </summary>
        private readonly Map<Element, NoteInfo> notes =
                new IdentityHashMap<Element, NoteInfo>();
        /// <summary>
        /// Limits CollectNotes to a single run per writer, although Write resets everything else on
        /// each pass.
        /// </summary>
        private bool notesCollected;
        /// <summary>
        /// Notes whose reference was written this pass, in document order; in docx mode Write
        /// appends their text after the body.
        /// </summary>
        private readonly List<NoteInfo> renderedNotes = new ArrayList<NoteInfo>();
        /// <summary>
        /// True while note text is being written, so note references met inside it are written as
        /// plain content instead of being expanded again.
        /// </summary>
        private bool insideNote;

        public StructuredDocWriter42(TargetRenderContext ctx, bool docx, RenderedDocument rendered,
                                     HtmlEngine engine, FontResolver fonts,
                                     FontCache fontCache, ResourceLoader loader,
                                     float htmlWidth)
        {
            this.ctx = ctx;
            this.docx = docx;
            this.rendered = rendered;
            this.engine = engine;
            this.fonts = fonts;
            this.fontCache = fontCache;
            this.loader = loader;
            // The base URI is read once here; it is used to resolve image sources and relative
            // link targets.
            this.baseUri = rendered.GetDocument().GetBaseUri();
            this.htmlWidth = htmlWidth;
        }

        /// <summary>
        /// Passes to ctx.RegisterLink each href on elements matching baa.bgq.Ut() that starts with
        /// the baa.bgq.ev() prefix and is longer than one character. Any other href, including the
        /// bare prefix on its own, is ignored.
        /// </summary>
        public void RegisterLinks()
        {
            List<Element> anchors =
                rendered.GetDocument().GetElementsByTagName(baa.bgq.Ut());
            for (int ii = 0; ii < anchors.Size(); ii++)
            {
                string href = anchors.Get(ii).GetAttribute(baa.bgq.jr());
                if (href != null && JString.StartsWith(href, baa.bgq.ev()) && JString.Length(href) > 1)
                    ctx.RegisterLink(href);
            }
        }

        /// <summary>
        /// Returns a color only for an opaque, non-white page background; null means none. Example:
        /// opaque 0xF0F0F0 gives a Color, while opaque 0xFFFFFF or any partly transparent color
        /// gives null.
        /// </summary>
        public Color PageBackground()
        {
            AwtColor c = rendered.GetPageBackgroundColor();
            // The mask drops the alpha byte before the white test, so only the RGB part is
            // compared.
            if (c is null || c.GetAlpha() < 255 || (c.GetRGB() & 0xffffff) == 0xffffff)
                return null;
            return new Color(c);
        }

        // Content of the first <meta> whose name matches (case-insensitive).
        public string Meta(string name)
        {
            List<Element> metas =
                rendered.GetDocument().GetElementsByTagName(baa.bgq.aQv());
            for (int ii = 0; ii < metas.Size(); ii++)
            {
                Element meta = metas.Get(ii);
                // Compares the attribute baa.bgq.hM() (default baa.bgq.M()) with the requested
                // name, ignoring case. It returns the baa.bgq.akA() attribute of the first match,
                // or null when no element matches.
                if (JString.EqualsIgnoreCase(name, meta.GetAttribute(baa.bgq.hM(), baa.bgq.M())))
                    return meta.GetAttribute(baa.bgq.akA());
            }
            return null;
        }

        /// <summary>
        /// Each call writes the whole document again. Per-pass state is reset first, while the note
        /// map and the metrics cache keep what earlier calls put in them.
        /// </summary>
        public void Write(int passNo)
        {
            this.pass = passNo;

            // Every pass repaints the content: reset the per-pass bookkeeping
            pendingAnchors.Clear();
            writtenAnchors.Clear();
            cellState = null;
            emittedContent = 0;
            pageBreakPending = false;
            renderedNotes.Clear();
            insideNote = false;

            // Does real work only on the first call; later passes reuse the notes already
            // rendered.
            CollectNotes();

            BlockBox root = rendered.GetRootBox();

            // The body's direction seeds the base paragraph direction
            Box flow = Flow(root);
            // The base direction comes from the box found by Flow; without such a box the base is
            // left-to-right.
            ctx.RtlMode(flow != null && RtlOf(flow.style), true);
            // Only the non-docx target gets the page background here; a null color means no
            // background.
            if (!docx) ctx.SetBodyBackground(PageBackground());

            // The page frame spans 0 to htmlWidth with its cursor at 0. Each block moves the
            // cursor to its bottom, and the gap between the cursor and the next block's top
            // becomes that block's space before.
            Frame page = new Frame(0f, htmlWidth, 0f);
            WriteBox(root, page, 0);

            // The notes referenced in the body follow it
            if (docx)
                for (int from = 0; from < renderedNotes.Size(); from++)
                    WriteNote(renderedNotes.Get(from));
        }

        // --- footnotes ------------------------------------------------------------

        // Footnotes and endnotes of the document, rendered once and keyed by their
        // reference element.
        private void CollectNotes()
        {
            if (notesCollected) return;
            notesCollected = true;

            // With no note set, or a set with neither footnotes nor endnotes, the map stays empty
            // and every reference writes as ordinary content.
            Pd4mlExtensions.NoteSet set = Pd4mlExtensions.NotesOf(rendered.GetDocument());
            if (set == null || (set.footnotes.IsEmpty() && set.endnotes.IsEmpty())) return;

            // One resolver with an empty note list serves both lists; each note element is
            // rendered into its own RenderedDocument at htmlWidth.
            FootnoteResolver resolver = new FootnoteResolver(
                new ArrayList<Pd4mlExtensions.Note>(0), null, rendered, engine, rendered.GetDocument());
            // Footnotes and endnotes keep separate sets of used numbers, so a footnote and an
            // endnote may both take number 1.
            CollectNotes(set.footnotes, false, resolver);
            CollectNotes(set.endnotes, true, resolver);
        }

        // A note numbered with a positive number not used before keeps that number;
        // any other note keeps its own mark.
        private void CollectNotes(List<Pd4mlExtensions.Note> list, bool endnote, FootnoteResolver resolver)
        {
            Set<int?> used = new HashSet<int?>();
            for (int ii = 0; ii < list.Size(); ii++)
            {
                Pd4mlExtensions.Note note = list.Get(ii);
                // Notes without a reference element or a body element are skipped entirely.
                if (note.refElement == null || note.element == null) continue;
                NoteInfo info = new NoteInfo(note, endnote);
                // A noref note gets the baa.bgq.M() mark and keeps docxId -1.
                if (note.noref)
                    info.customMark = baa.bgq.M();
                else
                {
                    // Example: nr values "2", "2", "x", "0" give docxId 2, then custom mark "2"
                    // for the duplicate, custom mark "x" because parsing fails, and custom mark
                    // "0" because it is not positive.
                    int number = -1;
                    try { number = JInteger.ParseInt(JString.Trim(note.nr)); }
                    catch (NumberFormatException) { number = -1; }
                    if (number > 0 && used.Add(number))
                        info.docxId = number;
                    else
                        info.customMark = note.nr;
                }
                // A RuntimeException during rendering, or a render in which Feet finds no box for
                // the note element, leaves body null. The note is then not stored, and its
                // reference writes as ordinary inline content.
                try
                {
                    RenderedDocument sub = resolver.Render(note.element, baa.bgq.avK(), baa.bgq.avk(), htmlWidth);
                    info.body = Feet(sub.GetRootBox(), note.element);
                }
                catch (RuntimeException)
                {
                    info.body = null;
                }
                if (info.body != null) notes.Put(note.refElement, info);
            }
        }

        // The block box of the rendered note that belongs to the note element.
        private static BlockBox Feet(Box box, Element owner)
        {
            // Depth-first search through the children in order. It returns the first BlockBox
            // whose element is the owner by reference identity, or null.
            if (box is BlockBox && (object) box.element == (object) owner) return (BlockBox) box;
            List<Box> kids = box.GetChildren();
            for (int from = 0; from < kids.Size(); from++)
            {
                BlockBox found = Feet(kids.Get(from), owner);
                if (found != null) return found;
            }
            return null;
        }

        private static bool IsNoteReference(Element element)
        {
            // A null element is never a reference; otherwise it matches baa.bgq.aIb() or
            // baa.bgq.aIc().
            return element != null && (element.Is_(baa.bgq.aIb()) || element.Is_(baa.bgq.aIc()));
        }

        private static bool IsNote(Element element)
        {
            // Note bodies are matched by baa.bgq.aIC() or baa.bgq.aID(). CollectInline skips them,
            // so a note body does not appear where it sits in the flow.
            return element != null && (element.Is_(baa.bgq.aIC()) || element.Is_(baa.bgq.aID()));
        }

        // The reference to a note: in docx mode the marker run (the note itself follows the
        // body), otherwise the note text inline.
        private void WriteNoteReference(Item item)
        {
            // The tag passed to StartText and EndText is baa.bgq.Lv() for endnotes and
            // baa.bgq.LU() for footnotes.
            NoteInfo info = item.note;
            string tag = info.endnote ? baa.bgq.Lv() : baa.bgq.LU();
            Color fg = new Color(item.style.Color(baa.bgq.qf()));
            // A text color that is not fully opaque falls back to black, the same rule as in
            // WriteTextItem.
            if (fg.alpha != 255) fg = BLACK;
            // Metrics are measured on the custom mark, or on baa.bgq.FB() when the note is
            // numbered.
            CachedFontMetrics font = Metrics(item.style, item.font,
                    info.customMark == null ? baa.bgq.FB() : info.customMark);
            string country = LangOf(item.style.GetElement());
            if (docx)
            {
                ctx.SetColor(fg);
                ctx.RtlMode(false, false);
                ctx.SetFont(font);
                ctx.SetVAlignment(baa.bgq.mU());
                // The note is recorded on every pass, so Write can append its text after the body;
                // the marker run itself is emitted only on pass 2.
                renderedNotes.Add(info);
                if (pass == 2)
                {
                    // A numbered note is identified by its docxId. A custom-marked note passes id
                    // -1 and draws its mark as text, unless the mark is empty.
                    if (info.customMark == null)
                        ctx.StartText(null, 0f, 0f, info.docxId, country, tag + baa.bgq.Lu());
                    else
                    {
                        ctx.StartText(null, 0f, 0f, -1, country, tag + baa.bgq.avL());
                        if (JString.Length(info.customMark) > 0)
                            ctx.DrawString(info.customMark, 0, 0);
                    }
                }
                // Counted on every pass, even when nothing is drawn, so the enclosing cell is not
                // padded as empty.
                emittedContent++;
                return;
            }
            // Non-docx: the note text is written inline between StartText and EndText, with the
            // custom mark (null for numbered notes) passed to StartText.
            ctx.SetColor(fg);
            ctx.RtlMode(false, false);
            ctx.SetFont(font);
            ctx.StartText(info.customMark, 0f, 0f, -1, country, tag + baa.bgq.Lu());
            // The flag is saved and restored rather than cleared, so the caller's value is kept
            // after the note.
            bool savedInsideNote = insideNote;
            insideNote = true;
            WriteItems(PhrasingItems(info.body), info.body.style);
            insideNote = savedInsideNote;
            // EndText receives -2 for endnotes and -1 for footnotes, matching the tag chosen
            // above.
            ctx.EndText(info.endnote ? -2 : -1);
            if (!BLACK.Equals(fg)) ctx.SetColor(BLACK);
            emittedContent++;
        }

        // A block's items: its inline content, or one line per block-level child.
        private List<Item> PhrasingItems(BlockBox block)
        {
            // A block with inline content folds into one item list. Otherwise each block-level
            // child becomes one line, and inline boxes directly under the block are not collected.
            List<Item> items = new ArrayList<Item>();
            InlineState state = new InlineState();
            state.deco = Decoration(block.style);
            if (block.inlineChildren)
                CollectInline(block, items, state);
            else
            {
                List<Box> kids = block.GetChildren();
                for (int from = 0; from < kids.Size(); from++)
                {
                    Box child = kids.Get(from);
                    // Each child is collected with a fresh state, so links, decoration and
                    // whitespace handling do not carry from one child to the next.
                    List<Item> part = new ArrayList<Item>();
                    InlineState partState = new InlineState();
                    if (child is BlockBox)
                    {
                        BlockBox childBlock = (BlockBox) child;
                        // Hidden child blocks are skipped, together with their anchors.
                        if (childBlock.style != null && !childBlock.style.IsVisible()) continue;
                        partState.deco = Decoration(childBlock.style);
                        if (childBlock.inlineChildren)
                            CollectInline(childBlock, part, partState);
                        else
                            CollectBlockInline(childBlock, part, partState);
                    }
                    else if (child is ReplacedBox)
                        CollectReplaced((ReplacedBox) child, part, partState);
                    // A child that trims to nothing is dropped, and separators go only between
                    // kept parts. Example: text, empty, text gives text, LINEBREAK, text.
                    TrimItems(part);
                    if (HasContent(part))
                    {
                        if (!items.IsEmpty()) items.Add(new Item { kind = LINEBREAK });
                        items.AddAll(part);
                    }
                }
            }
            // Trims the joined list once more, because the first or last part may still start or
            // end with spaces.
            TrimItems(items);
            return items;
        }

        // Note text, written after the body in docx mode.
        private void WriteNote(NoteInfo info)
        {
            BlockBox body = info.body;
            string tag = info.endnote ? baa.bgq.Lv() : baa.bgq.LU();
            // The note body's alignment is placed into the pass 2 tag string through string
            // concatenation.
            Style.TextAlign? align = Align(body.style);
            string country = LangOf(info.note.element);
            // Only pass 2 opens the note text; numbered notes pass docxId and custom-marked ones
            // pass -1, with a different tag suffix for each.
            if (pass == 2)
            {
                ctx.StartText(null, 0f, 0f, info.customMark == null ? info.docxId : -1, country,
                        tag + (info.customMark == null ? baa.bgq.M() : baa.bgq.Lt())
                                + baa.bgq.avl() + align
                                + baa.bgq.ba());
            }
            // cellState is cleared so that paragraphs in the note are not counted into the cell
            // that was open around it; both are restored at the end.
            insideNote = true;
            CellState saved = cellState;
            cellState = null;
            // A non-empty custom mark is drawn first, in black, with the body's font and
            // baa.bgq.mU() vertical alignment, followed by baa.bgq.ba().
            if (info.customMark != null && JString.Length(info.customMark) > 0)
            {
                ctx.SetColor(BLACK);
                ctx.SetFont(FontOf(body.style, null));
                ctx.SetVAlignment(baa.bgq.mU());
                ctx.DrawString(info.customMark, 0, 0);
                ctx.SetColor(BLACK);
                ctx.DrawString(baa.bgq.ba(), 0, 0);
            }
            // The note's frame is its own body box, so spacing inside the note is measured from
            // the body's top.
            Frame frame = new Frame(body.x,
                    body.x + body.width,
                    body.y);
            if (body.inlineChildren)
            {
                List<Item> items = PhrasingItems(body);
                WriteItems(items, body.style);
            }
            else
            {
                // The first plain block continues the line of the mark
                List<Box> kids = body.GetChildren();
                bool first = true;
                for (int from = 0; from < kids.Size(); from++)
                {
                    Box child = kids.Get(from);
                    if (first && child is BlockBox)
                    {
                        BlockBox block = (BlockBox) child;
                        // Plain means an ordinary block with inline content that is not a list,
                        // not framed and not an element matching baa.bgq.ale(); only such a block
                        // may share the line of the mark.
                        bool plain = block.inlineChildren && block.kind == BlockBox.Kind.BLOCK
                                && !IsList(block) && !IsFramed(block)
                                && (block.element == null || !block.element.Is_(baa.bgq.ale()));
                        if (plain)
                        {
                            List<Item> items = new ArrayList<Item>();
                            InlineState state = new InlineState();
                            state.deco = Decoration(block.style);
                            CollectInline(block, items, state);
                            TrimItems(items);
                            // When the block trims to empty, first stays true, so a later plain
                            // block may still continue the line.
                            if (HasContent(items))
                            {
                                WriteItems(items, block.style);
                                first = false;
                            }
                            frame.cursorY = JMath.Max(frame.cursorY, Bottom(block));
                            continue;
                        }
                    }
                    // Non-plain children, and any child after content has been written, go through
                    // WriteBox as separate blocks. Hidden blocks are skipped and leave first
                    // unchanged.
                    if (!(child is BlockBox) || ((BlockBox) child).style == null
                            || ((BlockBox) child).style.IsVisible())
                    {
                        first = false;
                        WriteBox(child, frame, 0);
                    }
                }
            }
            // The outer cell state is restored before the note is closed on pass 2.
            cellState = saved;
            insideNote = false;
            if (pass == 2)
                ctx.EndText(info.endnote ? -2 : -1);
        }

        // --- blocks ---------------------------------------------------------------

        private void WriteFrameChildren(BlockBox block, Frame frame, int depth)
        {
            // All children share one frame, so the cursor left by one child sets the space before
            // the next.
            List<Box> kids = block.GetChildren();
            for (int from = 0; from < kids.Size(); from++)
                WriteBox(kids.Get(from), frame, depth);
        }

        private void WriteBox(Box box, Frame frame, int depth)
        {
            // Called once for every box, before anything is written for it.
            ctx.TestTermination();

            // Block-level replaced content writes as a paragraph of its own
            if (box is ReplacedBox)
            {
                // Block-level replaced content is collected as a single item and written as a
                // paragraph whose top and horizontal extent are the box's border box, with no
                // background.
                List<Item> items = new ArrayList<Item>(1);
                InlineState state = new InlineState();
                CollectReplaced((ReplacedBox) box, items, state);
                WriteParagraph(box, box.style, items, frame, box.BorderTop(),
                        box.BorderLeft(), box.BorderLeft() + box.BorderWidth(), null);
                frame.cursorY = JMath.Max(frame.cursorY, Bottom(box));
                return;
            }

            // Text and inline boxes that reach here are ignored; they are written through their
            // parent block's inline collection.
            if (!(box is BlockBox)) return;
            BlockBox block = (BlockBox) box;
            // A hidden block writes nothing: no children, no anchors and no page breaks.
            if (block.style != null && !block.style.IsVisible()) return;

            // The root and body boxes write no frame and take no page breaks
            bool frameless = block.rootBox || IsFlow(block);

            // Elements matching baa.bgq.aIR() only request a break and write nothing else. This
            // test comes before frameless is used, so it applies to the root and body as well.
            if (block.element != null && block.element.Is_(baa.bgq.aIR()))
            {
                RequestPageBreak();
                return;
            }
            // The break-before test uses side baa.bgq.aMC(); see BreakRequested.
            if (!frameless && BreakRequested(block.style, baa.bgq.aMC())) RequestPageBreak();

            // Anchors are only queued here; they are written when the next paragraph or list item
            // opens.
            WriteAnchor(block.element);

            // Dispatch order matters: tables and lists never reach the framed test, and the root
            // and body skip it, so they never become one-cell tables.
            if (block.kind == BlockBox.Kind.TABLE)
                WriteTable(block, frame);
            else if (IsList(block))
                WriteList(block, frame, depth);
            else if (block.element != null && block.element.Is_(baa.bgq.ale()))
                WriteHorizontalRule(block, frame);
            else if (!frameless && IsFramed(block))
                WriteFramedBlock(block, frame, depth);
            else if (block.inlineChildren)
                WriteFlow(block, frame, true);
            else
                WriteFrameChildren(block, frame, depth);

            // The break-after test uses side baa.bgq.aME() and runs after all of the block's
            // content.
            if (!frameless && BreakRequested(block.style, baa.bgq.aME()))
                RequestPageBreak();

            // The cursor never moves up: a block ending above the current cursor leaves it
            // unchanged.
            frame.cursorY = JMath.Max(frame.cursorY, Bottom(block));
        }

        /// <summary>
        /// docx defers the break by setting a flag, so several requests before the next paragraph
        /// collapse into one break. The non-docx target breaks at once.
        /// </summary>
        private void RequestPageBreak()
        {
            if (docx)
            {
                pageBreakPending = true;
                return;
            }
            ctx.PageBreak();
        }

        /// <summary>
        /// Must run inside an open paragraph or list item. It draws a zero-width space (U+200B)
        /// before the break and clears the flag, so each request breaks once.
        /// </summary>
        private void OpenPageBreak()
        {
            if (docx && pageBreakPending)
            {
                pageBreakPending = false;
                ctx.DrawString(JString.ValueOf('\u200B'), 0, 0);
                ctx.PageBreak();
            }
        }

        // A pending break before a table or rule gets a paragraph of its own
        private void FlushPageBreak(ComputedStyle style)
        {
            // Does nothing outside docx or when no break is pending.
            if (!docx || !pageBreakPending) return;
            // The extra paragraph uses ParagraphCell with the style's font and direction, and
            // holds only the break.
            ctx.StartParagraph(ParagraphCell(style), FontOf(style, null), RtlOf(style));
            OpenPageBreak();
            ctx.EndParagraph();
        }

        /// <summary>
        /// A minimal paragraph description: line height, alignment, the 32767 height also used for
        /// cells without a fixed height, and empty border colors. Margins and width keep their
        /// defaults.
        /// </summary>
        private static TableCellDescription ParagraphCell(ComputedStyle style)
        {
            return new TableCellDescription
            {
                lastParInBlock = true,
                lineHeight = style.LineHeight(),
                halign = Align(style),
                height = 32767,
                bordercolors = new TableCellDescription.Colors()
            };
        }

        /// <summary>
        /// Writes the queued names in order, then empties the queue. It is called right after a
        /// paragraph or list item opens, so the destinations land inside it.
        /// </summary>
        private void FlushAnchors()
        {
            for (int ii = 0; ii < pendingAnchors.Size(); ii++)
                WriteAnchorDestination(pendingAnchors.Get(ii));
            pendingAnchors.Clear();
        }

        private void WriteAnchorDestination(string name)
        {
            // Names the context reports as unreferenced are dropped before the duplicate check, so
            // they are not recorded in writtenAnchors either.
            if (name == null || !ctx.DestinationReferenced(name)) return;
            if (!writtenAnchors.Add(name)) return;
            ctx.StartDestination(name);
            ctx.EndDestination(name);
        }

        // --- inline content (items) -----------------------------------------------

        // Fold the box's inline descendants into items, carrying the inherited
        // link/decoration/background/valign state down.
        private void CollectInline(Box parent, List<Item> items, InlineState state)
        {
            // Recurses through inline boxes. Text becomes TEXT items, replaced boxes image items,
            // and blocks inside the line are flattened with a space on each side.
            List<Box> children = parent.GetChildren();
            for (int from = 0; from < children.Size(); from++)
            {
                Box box = children.Get(from);
                if (box is TextBox)
                    WriteText((TextBox) box, items, state);
                else if (box is InlineBox)
                {
                    InlineBox inline = (InlineBox) box;
                    // A forced break becomes a LINEBREAK and counts as whitespace, so Ws drops a
                    // space that follows it.
                    if (inline.forcedBreak)
                    {
                        items.Add(new Item { kind = LINEBREAK });
                        state.lastSpace = true;
                    }
                    else if (inline.element != null && inline.element.Is_(baa.bgq.aIR()))
                    {
                        items.Add(new Item { kind = PAGEBREAK });
                    }
                    else
                    {
                        // The inline element's anchors go before its content in the item list.
                        WriteAnchor(inline.element, items);
                        // The inherited state is saved, narrowed for this element and restored
                        // after the recursion, so an element's link, background and valign reach
                        // only its descendants. Decoration bits accumulate with OR. lastSpace is
                        // not saved, so whitespace collapsing runs across element boundaries.
                        string savedHref = state.href;
                        int savedDeco = state.deco;
                        Color savedBg = state.bg;
                        string savedValign = state.valign;
                        string itemHref = LinkHref(inline.element);
                        if (itemHref != null) state.href = itemHref;
                        state.deco |= Decoration(inline.style);
                        Color itemBg = ColorOf(inline.style, baa.bgq.aar());
                        if (itemBg != null) state.bg = itemBg;
                        string itemValign = VAlign(inline.style);
                        if (itemValign != null) state.valign = itemValign;
                        CollectInline(inline, items, state);
                        state.href = savedHref;
                        state.deco = savedDeco;
                        state.bg = savedBg;
                        state.valign = savedValign;
                    }
                }
                else if (box is ReplacedBox)
                    CollectReplaced((ReplacedBox) box, items, state);
                else if (box is BlockBox)
                {
                    BlockBox child = (BlockBox) box;
                    // A page-break block inside the flow becomes a PAGEBREAK item without being
                    // checked for visibility.
                    if (child.element != null && child.element.Is_(baa.bgq.aIR()))
                    {
                        items.Add(new Item { kind = PAGEBREAK });
                        continue;
                    }
                    if (child.style != null && !child.style.IsVisible()) continue;
                    // Note bodies are left out of the flow; they are written through their
                    // references.
                    if (IsNote(child.element)) continue;

                    // A note reference outside a note writes the note
                    NoteInfo inNote = insideNote || !IsNoteReference(child.element) ? null
                            : notes.Get(child.element);
                    // Inside a note, or for a reference whose note was not collected, notes.Get is
                    // skipped or returns null and the element is written as ordinary content
                    // below.
                    if (inNote != null)
                    {
                        Item inRef = new Item { kind = NOTEREF };
                        inRef.note = inNote;
                        inRef.style = child.style;
                        // The marker's font is resolved now and stored on the item, for
                        // WriteNoteReference to measure later.
                        inRef.font = fonts.Resolve(child.style);
                        items.Add(inRef);
                        // lastSpace becomes false, so a space right after the marker is kept.
                        state.lastSpace = false;
                    }
                    else
                    {
                        WriteAnchor(child.element, items);
                        // The left and right margin, border and padding of an inline-level block
                        // each add at most one space. Example: 0.5pt adds nothing, and 1pt adds a
                        // space unless whitespace came just before.
                        WriteCharSpace(child.margin.left + child.border.left +
                                child.padding.left, child.style, items, state);
                        if (child.inlineChildren)
                            CollectInline(child, items, state);
                        else
                            CollectBlockInline(child, items, state);
                        WriteCharSpace(child.margin.right + child.border.right +
                                child.padding.right, child.style, items, state);
                    }
                }
            }
        }

        // A space for the horizontal extent of a box inside the line
        private void WriteCharSpace(float pt, ComputedStyle style, List<Item> items, InlineState state)
        {
            // Below 1pt, directly after whitespace, or with no style, nothing is added.
            if (pt >= 1f && !state.lastSpace && style != null)
            {
                WriteText(baa.bgq.ba(), style, fonts.Resolve(style), false, items, state);
                state.lastSpace = true;
            }
        }

        // A block-level child inside an inline flow: its content reads as ordinary text,
        // separated by a space
        private void CollectBlockInline(BlockBox block, List<Item> items, InlineState state)
        {
            // Nested blocks are flattened into the current line, each child block preceded by a
            // single separating space.
            List<Box> children = block.GetChildren();
            for (int from = 0; from < children.Size(); from++)
            {
                Box box = children.Get(from);
                if (box is BlockBox)
                {
                    BlockBox child = (BlockBox) box;
                    if (child.style != null && !child.style.IsVisible()) continue;
                    WriteAnchor(child.element, items);
                    // No separator goes at the very start of the item list or after whitespace, so
                    // deeply nested blocks still yield single spaces.
                    if (!state.lastSpace && !items.IsEmpty())
                    {
                        WriteText(baa.bgq.ba(), child.style, fonts.Resolve(child.style), false,
                                items, state);
                        state.lastSpace = true;
                    }
                    if (child.inlineChildren)
                        CollectInline(child, items, state);
                    else
                        CollectBlockInline(child, items, state);
                }
                else if (box is ReplacedBox)
                    CollectReplaced((ReplacedBox) box, items, state);
            }
        }

        private void CollectReplaced(ReplacedBox replaced, List<Item> items, InlineState state)
        {
            if (replaced.style != null && !replaced.style.IsVisible()) return;
            Element element = replaced.element;
            if (element == null) return;
            // Only elements matching baa.bgq.aak(), or matching baa.bgq.aaL() with a baa.bgq.aal()
            // attribute equal to baa.bgq.gB() (ignoring case), become image items. Other replaced
            // content writes nothing, not even its anchors.
            if (!(element.Is_(baa.bgq.aak())
                    || (element.Is_(baa.bgq.aaL()) && JString.EqualsIgnoreCase(baa.bgq.gB(),
                            element.GetAttribute(baa.bgq.aal(), baa.bgq.M())))))
                return;
            WriteAnchor(element, items);
            Item image = new Item { kind = IMAGE };
            image.image = replaced;
            // The image keeps the enclosing link; WriteImageItem applies it only on the non-docx
            // target.
            image.href = state.href;
            image.style = replaced.style;
            items.Add(image);
            state.lastSpace = false;
        }

        private void WriteAnchor(Element element, List<Item> items)
        {
            // Item form of the anchor scan. A non-empty baa.bgq.jl() attribute, and for
            // baa.bgq.Ut() elements also a non-empty baa.bgq.hM() attribute, each become an ANCHOR
            // item, so one element can add two.
            if (element == null) return;
            string name = element.GetAttribute(baa.bgq.jl());
            if (name != null && JString.Length(name) > 0)
            {
                Item anchor = new Item { kind = ANCHOR };
                anchor.anchor = name;
                items.Add(anchor);
            }
            if (element.Is_(baa.bgq.Ut()))
            {
                string anchorName = element.GetAttribute(baa.bgq.hM());
                if (anchorName != null && JString.Length(anchorName) > 0)
                {
                    Item anchor = new Item { kind = ANCHOR };
                    anchor.anchor = anchorName;
                    items.Add(anchor);
                }
            }
        }

        private void WriteText(TextBox box, List<Item> items, InlineState state)
        {
            ComputedStyle style = box.style;
            // Boxes without a style or text, and hidden boxes, add nothing.
            if (style == null || box.text == null) return;
            if (!style.IsVisible()) return;

            string white = style.Keyword(baa.bgq.aMt());
            // Three white-space keywords count as preformatted and one as line-preserving; any
            // other value collapses all whitespace.
            bool pre = JString.Equals(white, baa.bgq.aMU()) || JString.Equals(white, baa.bgq.aMu())
                    || JString.Equals(white, baa.bgq.aMV());
            bool preLines = JString.Equals(white, baa.bgq.aPW());

            // The text transform is applied before whitespace handling, so capitalisation sees the
            // original spacing.
            string transformed = Transformed(box.text, style.Keyword(baa.bgq.aMk()));
            Font font = fonts.Resolve(style);
            if (pre || preLines)
            {
                // Each baa.bgq.alX() sequence becomes baa.bgq.BY(), then each '\r' becomes '\n',
                // and the result is split on baa.bgq.BY() with limit -1, which keeps trailing
                // empty strings.
                string[] lines = JString.Split(JString.Replace(
                        JString.Replace(transformed, baa.bgq.alX(), baa.bgq.BY()), '\r', '\n'),
                        baa.bgq.BY(), -1);
                for (int ii = 0; ii < lines.Length; ii++)
                {
                    // Each line after the first starts with a LINEBREAK that counts as whitespace.
                    if (ii > 0)
                    {
                        items.Add(new Item { kind = LINEBREAK });
                        state.lastSpace = true;
                    }
                    string part = lines[ii];
                    // Preformatted lines keep their spaces, with each tab turned into one space.
                    // They are marked pre, so trimming leaves them alone and they merge only with
                    // other pre runs.
                    if (pre)
                    {
                        part = JString.Replace(part, '\t', ' ');
                        if (JString.Length(part) > 0)
                        {
                            WriteText(part, style, font, true, items, state);
                            // lastSpace is set false by hand, because the pre path bypasses Ws.
                            state.lastSpace = false;
                        }
                    }
                    else
                    {
                        // Line-preserving mode collapses spaces within each line; the LINEBREAK
                        // before it set lastSpace, so the line's leading whitespace is dropped.
                        WriteText(Ws(part, state), style, font, false, items, state);
                    }
                }
                return;
            }
            WriteText(Ws(transformed, state), style, font, false, items, state);
        }

        private static string Ws(string text, InlineState state)
        {
            // Collapses runs of space, tab, LF, CR and form feed into one space, threading
            // lastSpace across calls. Example: with lastSpace false, "a \n b" becomes "a b"; with
            // lastSpace true, a leading space is dropped.
            StringBuilder builder = new StringBuilder(JString.Length(text));
            for (int ii = 0; ii < JString.Length(text); ii++)
            {
                char ch = JString.CharAt(text, ii);
                if (ch == ' ' || ch == '\t' || ch == '\n' || ch == '\r' || ch == '\f')
                {
                    if (!state.lastSpace)
                    {
                        builder.Append(' ');
                        state.lastSpace = true;
                    }
                }
                else
                {
                    builder.Append(ch);
                    state.lastSpace = false;
                }
            }
            return ((object) builder).ToString();
        }

        private void WriteText(string text, ComputedStyle style, Font font, bool pre, List<Item> items, InlineState state)
        {
            // Null or empty text adds no item.
            if (text == null || JString.Length(text) == 0) return;
            Item item = new Item { kind = TEXT };
            item.text = text;
            item.style = style;
            item.font = font;
            item.href = state.href;
            // The item's decoration is the inherited bits ORed with the bits of its own style.
            item.deco = state.deco | Decoration(style);
            item.bg = state.bg;
            // An inherited valign wins over the text's own style.
            item.valign = state.valign != null ? state.valign : VAlign(style);
            item.pre = pre;

            // Merge into the previous item when the formatting is identical
            if (!items.IsEmpty())
            {
                Item last = items.Get(items.Size() - 1);
                // Merging appends the text to the earlier item, which keeps its own style and
                // font; SameRun first requires font, link, background, valign, color, bold and
                // italic to agree.
                if (last.SameRun(item))
                {
                    last.text = last.text + text;
                    return;
                }
            }
            items.Add(item);
        }

        // Leading and trailing spaces go, as do trailing line breaks; anchors are skipped over
        private static void TrimItems(List<Item> items)
        {
            // Forward pass: strips leading spaces and moves to the next text item while one
            // becomes empty. It stops at the first pre text, line break, image, page break or note
            // reference.
            for (int ii = 0; ii < items.Size(); ii++)
            {
                Item first = items.Get(ii);
                if (first.kind == ANCHOR) continue;
                if (first.kind != TEXT || first.pre) break;
                int end = 0;
                while (end < JString.Length(first.text) && JString.CharAt(first.text, end) == ' ') end++;
                first.text = JString.Substring(first.text, end);
                if (JString.Length(first.text) > 0) break;
            }
            // Backward pass: also removes trailing LINEBREAK items, and emptied text items stay in
            // the list. Example: ["x ", LINEBREAK, "  "] becomes ["x", ""].
            for (int ii = items.Size() - 1; ii >= 0; ii--)
            {
                Item last = items.Get(ii);
                if (last.kind == ANCHOR) continue;
                if (last.kind == LINEBREAK) { items.Remove(ii); continue; }
                if (last.kind != TEXT || last.pre) break;
                int end = JString.Length(last.text);
                while (end > 0 && JString.CharAt(last.text, end - 1) == ' ') end--;
                last.text = JString.Substring(last.text, 0, end);
                if (JString.Length(last.text) > 0) break;
            }
        }

        private static bool HasContent(List<Item> items)
        {
            // Anchors, line breaks, page breaks and empty text do not count; images and note
            // references count whatever else the list holds.
            for (int ii = 0; ii < items.Size(); ii++)
            {
                Item item = items.Get(ii);
                if (item.kind == IMAGE || item.kind == NOTEREF
                        || (item.kind == TEXT && JString.Length(item.text) > 0))
                    return true;
            }
            return false;
        }

        // Rows in output order: header group rows first, footer group rows last
        private static List<BlockBox> TableRows(BlockBox table)
        {
            // Three buckets keep the output order independent of where the groups appear in the
            // source.
            List<BlockBox> rows = new ArrayList<BlockBox>();
            List<BlockBox> groups = new ArrayList<BlockBox>();
            List<BlockBox> foot = new ArrayList<BlockBox>();
            // Rows directly under the table go to the middle bucket, and so do rows of groups with
            // other tags. Example: children [group tagged baa.bgq.ajO() with row F, row R, group
            // tagged baa.bgq.agR() with row H] give H, R, F.
            for (int from = 0; from < table.children.Size(); from++)
            {
                Box child = table.children.Get(from);
                if (!(child is BlockBox)) continue;
                BlockBox block = (BlockBox) child;
                if (block.kind == BlockBox.Kind.TABLE_ROW)
                    groups.Add(block);
                else if (block.kind == BlockBox.Kind.TABLE_ROW_GROUP)
                {
                    List<BlockBox> target = JString.Equals(block.Tag(), baa.bgq.agR())
                            ? rows : JString.Equals(block.Tag(), baa.bgq.ajO()) ? foot : groups;
                    for (int jj = 0; jj < block.children.Size(); jj++)
                    {
                        Box row = block.children.Get(jj);
                        if (row is BlockBox && ((BlockBox) row).kind == BlockBox.Kind.TABLE_ROW)
                            target.Add((BlockBox) row);
                    }
                }
            }
            List<BlockBox> all = new ArrayList<BlockBox>(rows.Size() + groups.Size() + foot.Size());
            all.AddAll(rows);
            all.AddAll(groups);
            all.AddAll(foot);
            return all;
        }

        private static List<BlockBox> TableCells(BlockBox row)
        {
            // Only TABLE_CELL children are kept, in order; other children of a row are dropped.
            List<BlockBox> cells = new ArrayList<BlockBox>();
            for (int from = 0; from < row.children.Size(); from++)
            {
                Box child = row.children.Get(from);
                if (child is BlockBox && ((BlockBox) child).kind == BlockBox.Kind.TABLE_CELL)
                    cells.Add((BlockBox) child);
            }
            return cells;
        }

        private void WriteTable(BlockBox table, Frame frame)
        {
            // Captions write ahead of the grid
            for (int from = 0; from < table.children.Size(); from++)
            {
                // Captions are written through WriteBox before the grid, at depth 0.
                Box child = table.children.Get(from);
                if (child is BlockBox && ((BlockBox) child).kind == BlockBox.Kind.TABLE_CAPTION)
                    WriteBox(child, frame, 0);
            }

            List<BlockBox> rows = TableRows(table);
            if (rows.IsEmpty()) return;
            // The column count is the furthest extent of any cell, its columnIndex plus its span
            // (at least 1). Example: a cell at index 2 with colSpan 3 needs 5 columns.
            int columns = 0;
            for (int ii = 0; ii < rows.Size(); ii++)
            {
                List<BlockBox> cells = TableCells(rows.Get(ii));
                for (int jj = 0; jj < cells.Size(); jj++)
                {
                    BlockBox cell = cells.Get(jj);
                    columns = JMath.Max(columns, cell.columnIndex + JMath.Max(1, cell.colSpan));
                }
            }
            // A table whose rows hold no cells writes nothing after its captions.
            if (columns == 0) return;
            int rowCount = rows.Size();
            // The grid records the covering cell for each row and column slot; gridTop records the
            // first row of each cell.
            BlockBox[][] grid = JArray.Array2<BlockBox>(rowCount, columns);
            Map<BlockBox, int?> gridTop = new IdentityHashMap<BlockBox, int?>();
            for (int from = 0; from < rowCount; from++)
            {
                List<BlockBox> cells = TableCells(rows.Get(from));
                for (int ii = 0; ii < cells.Size(); ii++)
                {
                    BlockBox cell = cells.Get(ii);
                    gridTop.Put(cell, from);
                    int spanX = JMath.Max(1, cell.colSpan);
                    int spanY = JMath.Max(1, cell.rowSpan);
                    // Spans are clipped to the grid, and the first cell to claim a slot keeps it,
                    // so overlapping spans never overwrite each other.
                    for (int yy = from; yy < JMath.Min(rowCount, from + spanY); yy++)
                        for (int jj = cell.columnIndex;
                             jj < JMath.Min(columns, cell.columnIndex + spanX);
                             jj++)
                            if (grid[yy][jj] == null) grid[yy][jj] = cell;
                }
            }

            float[] boundaries = Boundaries(table, grid, columns);
            float tableWidth = boundaries[columns] - boundaries[0];
            string country = LangOf(table.element);
            Color tableBg = ColorOf(table.style, baa.bgq.aar());
            // The gap from the cursor to the table top becomes the docx space before; the non-docx
            // target receives 0.
            float tableTop = JMath.Max(0f, table.BorderTop() - frame.cursorY);
            // A pending docx break gets its own paragraph before the table opens.
            FlushPageBreak(table.style);
            // True outside any non-docx cell, or when the enclosing cell has no paragraphs yet.
            bool firstInCell = cellState == null || cellState.paragraphs == 0;
            // Left and right margins are the distances from the frame edges to the outer column
            // boundaries, rounded and never negative.
            ctx.StartTable(tableBg, firstInCell, tableWidth, 0f,
                    JMath.Round(JMath.Max(0f, boundaries[0] - frame.left)),
                    docx ? JMath.Round(tableTop) : 0,
                    JMath.Round(JMath.Max(0f, frame.right - boundaries[columns])), 0, null, country, null);
            if (docx)
            {
                // docx receives one width per column, each the rounded difference of adjacent
                // boundaries.
                TableCellDescription[] info = new TableCellDescription[columns];
                for (int from = 0; from < columns; from++)
                {
                    info[from] = new TableCellDescription();
                    info[from].width = JMath.Round(boundaries[from + 1] - boundaries[from]);
                }
                ctx.ApplyTableInfo(info);
            }
            CellState savedCellState = cellState;
            for (int from = 0; from < rowCount; from++)
            {
                BlockBox row = rows.Get(from);
                TableCellDescription[] rowInfo = new TableCellDescription[columns];
                for (int jj = 0; jj < columns; jj++)
                {
                    BlockBox cell = grid[from][jj];
                    TableCellDescription cd;
                    if (cell == null)
                    {
                        // Slots that no cell covers get an empty description.
                        cd = EmptyCell(boundaries, jj);
                    }
                    else
                    {
                        // start is the cell's first column and end its right boundary index. Edge
                        // runs from the table's left boundary to the cell's right edge. Example:
                        // boundaries [0, 100, 250, 400] and a cell at column 1 spanning 2 give
                        // edge 400 and width 300.
                        int start = JMath.Min(cell.columnIndex, jj);
                        int span = JMath.Max(1, cell.colSpan);
                        int end = JMath.Min(columns, start + span);
                        cd = Cell(cell, boundaries[end] - boundaries[0],
                                boundaries[end] - boundaries[start], row, docx ? tableBg : null);
                        cd.colspan = end - start;
                        cd.rowspan = JMath.Max(1, cell.rowSpan);
                        int top = gridTop.Get(cell).Value;
                        // colspanned marks slots after the first of a horizontal span, rowspanned
                        // rows after the first of a vertical span, and rowspannedFirst the top row
                        // of a multi-row cell.
                        cd.colspanned = jj > start;
                        cd.rowspanned = from > top;
                        cd.rowspannedFirst = from == top && cd.rowspan > 1;
                    }
                    rowInfo[jj] = cd;
                    // On pass 1 the non-docx target receives each slot's background in column
                    // order.
                    if (!docx && pass == 1)
                        ctx.SetCellBackground(cd.bgcolor);
                }
                ctx.StartRow(rowInfo, ColorOf(row.style, baa.bgq.aar()),
                        false, false, false, null, tableWidth,
                        row.BorderHeight(), country, null);
                for (int jj = 0; jj < columns; jj++)
                {
                    TableCellDescription cd = rowInfo[jj];
                    // Only the first slot of a horizontal span gets a cell call.
                    if (cd.colspanned) continue;
                    BlockBox cell = grid[from][jj];
                    // A slot continuing a vertical span writes an empty cell, started and ended
                    // with true.
                    if (cell != null && cd.rowspanned)
                    {
                        ctx.StartCell(Context.StructTag.TD, true, cell.style.LineHeight(),
                                (string) null, 0f, 0f, country, (string) null);
                        ctx.EndCell(true);
                        continue;
                    }
                    // Uncovered slots also go through WriteCell with a null cell, which takes its
                    // style from the row.
                    WriteCell(cell, row, country);
                }
                ctx.EndRow();
            }
            // The state saved before the rows is restored once all rows are written.
            cellState = savedCellState;
            ctx.EndTable();
            // The table counts as one paragraph of an enclosing non-docx cell, so a later
            // paragraph there is preceded by FakeParagraph.
            if (cellState != null) cellState.paragraphs++;
            emittedContent++;

            frame.cursorY = JMath.Max(frame.cursorY, Bottom(table));
        }

        // Column edges: endpoints and single-span cells set them; spans are distributed.
        private static float[] Boundaries(BlockBox table, BlockBox[][] grid, int columns)
        {
            // Works on the cells' border boxes: inner boundaries come from the edges of cells that
            // meet there, and outer ones from the widest extent.
            float[] boundaries = new float[columns + 1];
            bool[] set = new bool[columns + 1];
            float tableLeft = float.MaxValue;
            float tableRight = float.MinValue;
            // left[k] collects the largest right edge of cells ending at boundary k, and right[k]
            // the smallest left edge of cells starting there. The sentinel values mark boundaries
            // that no cell touches.
            float[] left = new float[columns + 1];
            float[] right = new float[columns + 1];
            Arrays.Fill(left, float.MinValue);
            Arrays.Fill(right, float.MaxValue);
            for (int ii = 0; ii < grid.Length; ii++)
                for (int jj = 0; jj < columns; jj++)
                {
                    BlockBox cell = grid[ii][jj];
                    if (cell == null) continue;
                    int start = cell.columnIndex;
                    int end = JMath.Min(columns, start + JMath.Max(1, cell.colSpan));
                    float rectLeft = cell.BorderLeft();
                    float rectRight = rectLeft + cell.BorderWidth();
                    tableLeft = JMath.Min(tableLeft, rectLeft);
                    tableRight = JMath.Max(tableRight, rectRight);
                    right[start] = JMath.Min(right[start], rectLeft);
                    left[end] = JMath.Max(left[end], rectRight);
                }
            float tableFirst = table.BorderLeft();
            float tableLast = tableFirst + table.BorderWidth();
            // The outer boundaries widen to cover both the table's border box and every cell.
            boundaries[0] = JMath.Min(tableFirst, tableLeft == float.MaxValue ? tableFirst : tableLeft);
            boundaries[columns] = JMath.Max(tableLast, tableRight == float.MinValue ? tableLast : tableRight);
            set[0] = true;
            set[columns] = true;
            for (int jj = 1; jj < columns; jj++)
            {
                bool anyRight = left[jj] > float.MinValue;
                bool anyLeft = right[jj] < float.MaxValue;
                // A boundary touched from both sides takes the midpoint. Example: a cell ending at
                // 98 and the next starting at 102 give 100.
                if (anyRight && anyLeft)
                {
                    boundaries[jj] = (left[jj] + right[jj]) / 2f;
                    set[jj] = true;
                }
                else if (anyRight)
                {
                    boundaries[jj] = left[jj];
                    set[jj] = true;
                }
                else if (anyLeft)
                {
                    boundaries[jj] = right[jj];
                    set[jj] = true;
                }
            }
            // Untouched boundaries are spread evenly between the nearest set ones, and
            // set[columns] is true, so the search stops there. Example: 0 and 300 set with 1 and 2
            // unset give 100 and 200.
            for (int jj = 1; jj < columns; jj++)
            {
                if (set[jj]) continue;
                int to = jj - 1;
                int from = jj + 1;
                while (set[from] == false) from++;
                boundaries[jj] = boundaries[to] + (boundaries[from] - boundaries[to]) / (from - to);
                set[jj] = true;
            }
            // Each column is forced to at least 1pt wide, pushing later boundaries right. Example:
            // 100 then 99.5 becomes 100 then 101.
            for (int jj = 1; jj <= columns; jj++)
                if (boundaries[jj] < boundaries[jj - 1] + 1f) boundaries[jj] = boundaries[jj - 1] + 1f;
            return boundaries;
        }

        /// <summary>
        /// edge and width come from the caller. height is the rounded border height only when the
        /// CSS height is definite and not a percentage; otherwise it is 32767.
        /// </summary>
        private TableCellDescription Cell(Box box, float edge, float width,
                                 BlockBox row, Color fallbackBg)
        {
            var desc = new TableCellDescription();
            ComputedStyle style = box.style;
            desc.edge = JMath.Round(edge);
            desc.width = JMath.Round(width);
            desc.height = HasFixedHeight(style) ? JMath.Round(box.BorderHeight()) : 32767;
            desc.paddings.left = box.padding.left;
            desc.paddings.top = box.padding.top;
            desc.paddings.right = box.padding.right;
            desc.paddings.bottom = box.padding.bottom;
            // Widths are zero for sides whose border style shows none; see Border. Colors and
            // styles are read for each side separately.
            desc.borders.left = Border(box, baa.bgq.mb());
            desc.borders.top = Border(box, baa.bgq.Mm());
            desc.borders.right = Border(box, baa.bgq.Lg());
            desc.borders.bottom = Border(box, baa.bgq.Mn());
            desc.bordercolors = new TableCellDescription.Colors();
            desc.bordercolors.left = BorderColor(style, baa.bgq.mb());
            desc.bordercolors.top = BorderColor(style, baa.bgq.Mm());
            desc.bordercolors.right = BorderColor(style, baa.bgq.Lg());
            desc.bordercolors.bottom = BorderColor(style, baa.bgq.Mn());
            desc.borderstyles.left = BorderStyle(box, baa.bgq.mb());
            desc.borderstyles.top = BorderStyle(box, baa.bgq.Mm());
            desc.borderstyles.right = BorderStyle(box, baa.bgq.Lg());
            desc.borderstyles.bottom = BorderStyle(box, baa.bgq.Mn());
            desc.halign = Align(style);
            desc.valign = CellVAlign(style);
            // Cell color wins, then the containing row's background, then the fallback
            Color bgcolor = ColorOf(style, baa.bgq.aar());
            if (bgcolor == null && row != null) bgcolor = ColorOf(row.style, baa.bgq.aar());
            desc.bgcolor = bgcolor != null ? bgcolor : fallbackBg;
            // colspan and rowspan start at 1; WriteTable overwrites them for grid cells.
            desc.lineHeight = style.LineHeight();
            desc.colspan = 1;
            desc.rowspan = 1;
            return desc;
        }

        // A grid position no cell covers
        private static TableCellDescription EmptyCell(float[] boundaries, int column)
        {
            var desc = new TableCellDescription();
            // Edge and width use the same boundary arithmetic as Cell. All borders take
            // baa.bgq.jB() styles and NO_BORDER_COLOR, and the vertical alignment is baa.bgq.Mm().
            desc.edge = JMath.Round(boundaries[column + 1] - boundaries[0]);
            desc.width = JMath.Round(boundaries[column + 1] - boundaries[column]);
            desc.height = 32767;
            desc.bordercolors = new TableCellDescription.Colors();
            desc.bordercolors.left = NO_BORDER_COLOR;
            desc.bordercolors.top = NO_BORDER_COLOR;
            desc.bordercolors.right = NO_BORDER_COLOR;
            desc.bordercolors.bottom = NO_BORDER_COLOR;
            desc.borderstyles.left = baa.bgq.jB();
            desc.borderstyles.top = baa.bgq.jB();
            desc.borderstyles.right = baa.bgq.jB();
            desc.borderstyles.bottom = baa.bgq.jB();
            desc.valign = baa.bgq.Mm();
            desc.colspan = 1;
            desc.rowspan = 1;
            return desc;
        }

        private void WriteCell(BlockBox cell, BlockBox row, string country)
        {
            // cell is null for an uncovered slot; the row's style then supplies direction, line
            // height and font.
            ComputedStyle style = cell != null ? cell.style : row.style;
            bool rtl = RtlOf(style);
            // A header cell is one whose element matches baa.bgq.agr(); it is tagged TH, every
            // other cell TD.
            bool header = cell != null && cell.element != null
                    && cell.element.Is_(baa.bgq.agr());
            ctx.StartCell(header ? Context.StructTag.TH : Context.StructTag.TD,
                    false, style.LineHeight(), (string) null, cell == null ? 0f : cell.BorderWidth(),
                    cell == null ? 0f : cell.BorderHeight(), cell == null ? country : LangOf(cell.element),
                    rtl ? baa.bgq.aHG() : null);
            // Non-docx cells start with the cell's font and alignment already set.
            if (!docx)
            {
                ctx.SetFont(FontOf(style, null));
                ctx.SetHAlignment(Align(style));
            }
            CellState savedCellState = cellState;
            // Non-docx cells get a fresh CellState so their paragraphs are counted, and docx cells
            // run with none. The outer state is restored before EndCell.
            cellState = docx ? null : new CellState();
            int beforeCell = emittedContent;
            if (cell != null)
            {
                WriteAnchor(cell.element);
                var frame = new Frame(cell.x, cell.x + cell.width, cell.y);
                if (cell.inlineChildren)
                    WriteFlow(cell, frame, false);
                else
                    WriteFrameChildren(cell, frame, 0);
            }
            // A cell that wrote nothing gets baa.bgq.adk() drawn into it, so it does not end with
            // no content.
            if (emittedContent == beforeCell)
                ctx.DrawString(baa.bgq.adk(), 0, 0);
            cellState = savedCellState;
            ctx.EndCell(false);
        }

        // A block with borders or a background writes as a one-cell table
        private void WriteFramedBlock(BlockBox block, Frame frame, int depth)
        {
            // The block's border box becomes the single column; its position relative to the frame
            // gives the table margins.
            float left = block.BorderLeft();
            float width = block.BorderWidth();
            string country = LangOf(block.element);
            Color bg = ColorOf(block.style, baa.bgq.aar());
            // Edge and width are both the block's border width, as it is the only column. The
            // vertical alignment is then forced to baa.bgq.Mm().
            TableCellDescription cd = Cell(block, width, width, null, null);
            cd.valign = baa.bgq.Mm();
            // On pass 1 the non-docx target receives the block's background, as for table slots.
            if (!docx && pass == 1)
                ctx.SetCellBackground(bg);
            // A pending docx break gets its own paragraph before the one-cell table opens.
            FlushPageBreak(block.style);
            bool firstInCell = cellState == null || cellState.paragraphs == 0;
            // The gap from the cursor to the block's border top becomes the docx space before.
            float top = JMath.Max(0f, block.BorderTop() - frame.cursorY);
            ctx.StartTable(bg, firstInCell, width, 0f,
                    JMath.Round(JMath.Max(0f, left - frame.left)),
                    docx ? JMath.Round(top) : 0,
                    JMath.Round(JMath.Max(0f, frame.right - (left + width))), 0, null, country, null);
            if (docx)
            {
                TableCellDescription info = new TableCellDescription();
                info.width = JMath.Round(width);
                ctx.ApplyTableInfo(new TableCellDescription[] { info });
            }
            ctx.StartRow(new TableCellDescription[] { cd }, null, false, false, false, null, width,
                    block.BorderHeight(), country, null);
            ctx.StartCell(Context.StructTag.TD, false, block.style.LineHeight(), (string) null,
                    width, block.BorderHeight(), country, RtlOf(block.style) ? baa.bgq.aHG() : null);
            if (!docx)
            {
                ctx.SetFont(FontOf(block.style, null));
                ctx.SetHAlignment(Align(block.style));
            }
            CellState savedCellState = cellState;
            cellState = docx ? null : new CellState();
            int beforeCell = emittedContent;
            // The inner frame is the block's content box, so spacing inside is measured from its
            // own top.
            Frame inner = new Frame(block.x, block.x + block.width, block.y);
            if (block.inlineChildren)
                WriteFlow(block, inner, false);
            else
                WriteFrameChildren(block, inner, depth);
            // An empty framed block still gets baa.bgq.adk() drawn, as in WriteCell.
            if (emittedContent == beforeCell)
                ctx.DrawString(baa.bgq.adk(), 0, 0);
            cellState = savedCellState;
            ctx.EndCell(false);
            ctx.EndRow();
            ctx.EndTable();
            // Like a table, the framed block counts as one paragraph of an enclosing non-docx
            // cell.
            if (cellState != null) cellState.paragraphs++;
            emittedContent++;
        }

        private void WriteHorizontalRule(BlockBox hr, Frame frame)
        {
            // Size and thickness are the rounded border width and height, each at least 1.
            int size = JMath.Max(1, JMath.Round(hr.BorderWidth()));
            int thickness = JMath.Max(1, JMath.Round(hr.BorderHeight()));
            if (docx)
            {
                FlushPageBreak(hr.style);
                bool opened = ctx.StartParagraph(ParagraphCell(hr.style), FontOf(hr.style, null),
                        RtlOf(hr.style));
                // docx receives the rule width as a percentage of the frame, capped at 100.
                // Example: a 300pt rule in a 600pt frame gives 50.
                float frameWidth = JMath.Max(1f, frame.right - frame.left);
                ctx.DrawHorizontalRule(JMath.Min(100, JMath.Round(size * 100 / frameWidth)), size, thickness,
                        Style.TextAlign.Center,
                        ColorOf(hr.style, baa.bgq.aJM()), ColorOf(hr.style, baa.bgq.aar()));
                // EndParagraph runs only when StartParagraph reported that it opened one.
                if (opened)
                    ctx.EndParagraph();
            }
            else
            {
                // The non-docx call takes thickness first, then size, and uses neither color.
                ctx.DrawHorizontalRule(thickness, size, Style.TextAlign.Center);
            }
            emittedContent++;
        }

        // --- lists ------------------------------------------------------------------

        private static bool IsList(BlockBox block)
        {
            // A list is an element matching baa.bgq.ajf() or baa.bgq.ajG(); anonymous blocks never
            // are.
            return block.element != null
                    && (block.element.Is_(baa.bgq.ajf()) || block.element.Is_(baa.bgq.ajG()));
        }

        private static bool IsListItem(Box box)
        {
            // An item is a styled block that is a LIST_ITEM box or whose element matches
            // baa.bgq.aMT().
            return box is BlockBox && box.style != null
                    && (((BlockBox) box).kind == BlockBox.Kind.LIST_ITEM
                        || (box.element != null && box.element.Is_(baa.bgq.aMT())));
        }

        private static bool IsListBox(Box box)
        {
            return box is BlockBox && IsList((BlockBox) box);
        }

        private void WriteList(BlockBox list, Frame frame, int depth)
        {
            // The list is ordered when its element matches baa.bgq.ajG().
            bool ordered = list.element.Is_(baa.bgq.ajG());
            int listStyle = ListStyle(ordered, list.style.Keyword(baa.bgq.ajo()));
            // The list id is the list box's identity hash, and each item passes the same id as its
            // list.
            int listId = JSystem.IdentityHashCode(list);
            string country = LangOf(list.element);
            string direction = RtlOf(list.style) ? baa.bgq.aHG() : null;
            if (docx)
            {
                int start = 1;
                try
                {
                    // docx reads the start number from baa.bgq.Ku(), defaulting to baa.bgq.lO();
                    // unparseable values fall back to 1.
                    start = JInteger.ParseInt(JString.Trim(list.element.GetAttribute(baa.bgq.Ku(), baa.bgq.lO())));
                }
                catch (NumberFormatException)
                {
                    start = 1;
                }
                // docx also receives the depth as the nesting level, the font size and the list's
                // left padding.
                ctx.StartList(ordered, listStyle, listId, start, (string) null, (float) depth,
                        list.style.GetFontSize(), list.padding.left, country, direction);
            }
            else
            {
                ctx.StartList(ordered, listStyle, listId, (string) null, 0f, 0f, country, direction);
            }
            List<Box> kids = list.GetChildren();
            for (int from = 0; from < kids.Size(); from++)
            {
                Box child = kids.Get(from);
                // Items go through WriteListItem at the list's depth; any other child is written
                // as a block one level deeper.
                if (IsListItem(child))
                    WriteListItem((BlockBox) child, ordered, listId, depth, frame);
                else
                    WriteBox(child, frame, depth + 1);
            }
            // docx closes the list, while the non-docx target suspends the paragraph instead.
            if (docx)
                ctx.EndList(false);
            else
                ctx.SuspendParagraph();
            emittedContent++;
            frame.cursorY = JMath.Max(frame.cursorY, Bottom(list));
        }

        // The item's leading inline content writes on the item line; the first block-level
        // child (a nested list, a table or a framed block) ends the line.
        private void WriteListItem(BlockBox item, bool ordered, int listId, int depth, Frame frame)
        {
            // Hidden items write nothing and are not counted.
            if (!item.style.IsVisible()) return;
            // Only a text marker is used; any other marker box gives null.
            string marker = item.marker is TextBox ? ((TextBox) item.marker).text : null;
            string listStyle = item.style.Keyword(baa.bgq.ajo());
            Style.TextAlign? align = Align(item.style);
            bool rtl = RtlOf(item.style);
            string country = LangOf(item.element);
            string direction = rtl ? baa.bgq.aHG() : null;
            if (docx)
            {
                string bullet;
                // docx bullet: the baa.bgq.jB() style wins, ordered lists use the marker text, and
                // unordered lists pass the style keyword, or null when it is empty.
                if (JString.Equals(baa.bgq.jB(), listStyle))
                    bullet = baa.bgq.jB();
                else if (ordered)
                    bullet = marker == null ? baa.bgq.jB() : marker;
                else
                    bullet = JString.Length(listStyle) == 0 ? null : listStyle;
                ctx.StartListItem(depth, ordered, bullet, listId, null, depth, item.style.GetFontSize(),
                        align, country, direction, false);
            }
            else
            {
                // The non-docx target receives the marker text, or baa.bgq.M() when there is none.
                ctx.StartListItem(depth, ordered, marker == null ? baa.bgq.M() : marker, listId, null,
                        0f, 0f, null, country, direction, false);
            }
            // A deferred break is placed inside the item, before its anchors and content.
            OpenPageBreak();
            WriteAnchor(item.element);
            FlushAnchors();
            // open tracks whether the item line is still open; lines counts the content lines
            // already written on it.
            bool open = true;
            int lines = 0;
            if (item.inlineChildren)
            {
                List<Item> items = new ArrayList<Item>();
                InlineState state = new InlineState();
                state.deco = Decoration(item.style);
                CollectInline(item, items, state);
                TrimItems(items);
                WriteItems(items, item.style);
            }
            else
            {
                Frame inner = new Frame(item.x, item.x + item.width, item.y);
                List<Box> kids = item.GetChildren();
                for (int from = 0; from < kids.Size(); from++)
                {
                    Box child = kids.Get(from);
                    // Lists, tables and framed blocks are block-level here; everything else is
                    // flattened onto the item line.
                    bool blockLevel = child is BlockBox
                            && (IsList((BlockBox) child) || ((BlockBox) child).kind == BlockBox.Kind.TABLE
                                || IsFramed((BlockBox) child));
                    if (open && !blockLevel)
                    {
                        List<Item> items = new ArrayList<Item>();
                        InlineState state = new InlineState();
                        if (child is BlockBox)
                        {
                            BlockBox childBlock = (BlockBox) child;
                            state.deco = Decoration(childBlock.style);
                            WriteAnchor(childBlock.element, items);
                            if (childBlock.inlineChildren)
                                CollectInline(childBlock, items, state);
                            else
                                CollectBlockInline(childBlock, items, state);
                        }
                        else if (child is ReplacedBox)
                            CollectReplaced((ReplacedBox) child, items, state);
                        TrimItems(items);
                        if (HasContent(items))
                        {
                            // Successive inline children are separated by line breaks within the
                            // same item.
                            if (lines > 0) ctx.LineBreak();
                            WriteItems(items, child.style);
                            lines++;
                        }
                        // The inner cursor follows these children so later block-level children
                        // measure their space before correctly.
                        inner.cursorY = JMath.Max(inner.cursorY, Bottom(child));
                    }
                    else
                    {
                        // The first block-level child closes the item. From then on, inline
                        // children are written as blocks through WriteBox too.
                        if (open)
                        {
                            ctx.EndListItem(align, false);
                            open = false;
                            if (!docx) ctx.SuspendParagraph();
                        }
                        bool nested = IsListBox(child);
                        // Nested lists use the outer frame and one more depth; other blocks use
                        // the item's inner frame at the same depth.
                        WriteBox(child, nested ? frame : inner, nested ? depth + 1 : depth);
                    }
                }
            }
            // An item with no block-level child is closed here.
            if (open) ctx.EndListItem(align, false);
            emittedContent++;
        }

        private static int ListStyle(bool ordered, string keyword)
        {
            // Maps the list-style keyword to the integer code the context takes; a null keyword is
            // treated as baa.bgq.M().
            if (keyword == null) keyword = baa.bgq.M();
            if (JString.Equals(keyword, baa.bgq.jB())) return 0;
            // baa.bgq.jB() gives 0 for both list kinds; ordered keywords give 1 to 4, or -1 when
            // unknown, and unordered keywords give 6 or 7, otherwise 5.
            if (ordered)
            {
                if (JString.Equals(keyword, baa.bgq.api()) || JString.Equals(keyword, baa.bgq.apJ()))
                    return 1;
                if (JString.Equals(keyword, baa.bgq.apj()) || JString.Equals(keyword, baa.bgq.apK()))
                    return 2;
                if (JString.Equals(keyword, baa.bgq.apk()))
                    return 3;
                if (JString.Equals(keyword, baa.bgq.apL()))
                    return 4;
                return -1;
            }
            if (JString.Equals(keyword, baa.bgq.jT())) return 6;
            if (JString.Equals(keyword, baa.bgq.je())) return 7;
            return 5;
        }

        // A plain block with a visible border, or with a non-white background around
        // block content
        private bool IsFramed(BlockBox block)
        {
            // Anonymous blocks, tables, cells, list items, atomic inlines and lists are never
            // framed.
            if (block.element == null || block.kind != BlockBox.Kind.BLOCK
                    || block.atomicInline || IsList(block))
                return false;
            // Any side with a visible, non-zero border frames the block, whatever its content.
            if (Border(block, baa.bgq.mb()) > 0f || Border(block, baa.bgq.Mm()) > 0f
                    || Border(block, baa.bgq.Lg()) > 0f || Border(block, baa.bgq.Mn()) > 0f)
                return true;
            // A background frames only blocks with block children. A block with inline content is
            // written through WriteFlow, which puts its background on the paragraph instead.
            if (!block.inlineChildren)
            {
                Color bg = ColorOf(block.style, baa.bgq.aar());
                // Only a background that is not pure white counts, since ColorOf already returns
                // opaque colors only.
                return bg != null && (bg.r != 255 || bg.g != 255 || bg.b != 255);
            }
            return false;
        }

        private static Box Flow(Box root)
        {
            // Finds the body box: the root itself or one of its direct children matching
            // baa.bgq.hn(); deeper boxes are not searched.
            if (IsFlow(root)) return root;
            for (int from = 0; from < root.GetChildren().Size(); from++)
            {
                Box child = root.GetChildren().Get(from);
                if (IsFlow(child)) return child;
            }
            return null;
        }

        private static bool IsFlow(Box box)
        {
            return box.element != null && box.element.Is_(baa.bgq.hn());
        }

        private static float Bottom(Box box)
        {
            // The bottom of the border box; every writer moves the cursor here when it ends.
            return box.BorderTop() + box.BorderHeight();
        }

        private static bool BreakRequested(ComputedStyle style, string side)
        {
            // A null style never breaks. Two property families are read, baa.bgq.avM() and
            // baa.bgq.avm(), each followed by the side, and each is compared with three keywords.
            if (style == null) return false;
            string legacy = style.Keyword(baa.bgq.avM() + side);
            string current = style.Keyword(baa.bgq.avm() + side);
            return JString.Equals(legacy, baa.bgq.akW()) || JString.Equals(legacy, baa.bgq.mb())
                    || JString.Equals(legacy, baa.bgq.Lg()) || JString.Equals(current, baa.bgq.dk())
                    || JString.Equals(current, baa.bgq.mb()) || JString.Equals(current, baa.bgq.Lg());
        }

        // --- flow (text) boxes ------------------------------------------------------

        private void WriteFlow(BlockBox flow, Frame frame, bool withBackground)
        {
            // The whole inline content becomes one paragraph, starting with the block's own
            // decoration.
            List<Item> items = new ArrayList<Item>();
            InlineState state = new InlineState();
            state.deco = Decoration(flow.style);
            CollectInline(flow, items, state);
            // The paragraph top is the higher of the box top and its first line, so the space
            // before is measured to whichever comes first.
            float top = flow.lines.IsEmpty()
                    ? flow.y
                    : JMath.Min(flow.y, flow.lines.Get(0).y);
            WriteParagraph(flow, flow.style, items, frame, top, flow.x, flow.x + flow.width,
                    withBackground ? ColorOf(flow.style, baa.bgq.aar()) : null);
            // Here the cursor moves to y plus height rather than to the border-box bottom used by
            // Bottom.
            frame.cursorY = JMath.Max(frame.cursorY, flow.y + flow.height);
        }

        private void WriteParagraph(Box box, ComputedStyle style, List<Item> items, Frame frame, float frameTop,
                float left, float right, Color bg)
        {
            TrimItems(items);
            // A paragraph with no content writes nothing, but its page breaks are requested and
            // its anchors are queued for the next paragraph.
            if (!HasContent(items))
            {
                for (int from = 0; from < items.Size(); from++)
                {
                    Item item = items.Get(from);
                    if (item.kind == PAGEBREAK)
                        RequestPageBreak();
                    else if (item.kind == ANCHOR)
                        pendingAnchors.Add(item.anchor);
                }
                return;
            }
            // The space before is the gap from the cursor to the top, and the insets are the
            // distances to the frame edges; all three are clamped at 0. Example: cursor 120 and
            // top 132 give 12.
            float indent = JMath.Max(0f, frameTop - frame.cursorY);
            float innerLeft = JMath.Max(0f, left - frame.left);
            float innerRight = JMath.Max(0f, frame.right - right);
            Style.TextAlign? align = Align(style);
            bool rtl = RtlOf(style);
            float lineHeight = style.LineHeight();
            string country = LangOf(box.element);

            // Inside a non-docx cell no paragraph is opened. Each paragraph after the first is
            // preceded by FakeParagraph, and its insets and space before are dropped.
            if (!docx && cellState != null)
            {
                if (cellState.paragraphs > 0) ctx.FakeParagraph(true);
                cellState.paragraphs++;
                ctx.SetHAlignment(align);
                FlushAnchors();
                WriteItems(items, style);
                emittedContent++;
                return;
            }

            if (docx)
            {
                // docx describes the paragraph as a one-column cell: width is right minus left
                // converted to int, and edge equals width.
                var cell = new TableCellDescription();
                cell.margins.left = innerLeft;
                cell.margins.right = innerRight;
                cell.margins.top = indent;
                cell.margins.bottom = 0f;
                cell.lastParInBlock = true;
                cell.lineHeight = lineHeight;
                cell.halign = align;
                cell.bgcolor = bg;
                cell.width = JavaCast.ToInt((double) (right - left));
                cell.edge = cell.width;
                cell.height = 32767;
                cell.bordercolors = new TableCellDescription.Colors();
                // Headings h1 to h6 give outline levels 0 to 5, and any other element -1.
                cell.outlineLevel = Level(box.element);
                // The page break and anchors go after StartParagraph so they land in it;
                // EndParagraph runs only when a paragraph was opened.
                bool opened = ctx.StartParagraph(cell, FontOf(style, null), rtl);
                OpenPageBreak();
                FlushAnchors();
                WriteItems(items, style);
                if (opened)
                    ctx.EndParagraph();
            }
            else
            {
                // The non-docx paragraph takes rounded insets and space before, the line height,
                // the background and the right-to-left direction when it applies.
                ctx.StartParagraph(false, JMath.Round(innerLeft), JMath.Round(indent),
                        JMath.Round(innerRight), 0, lineHeight, bg, (string) null, right - left,
                        0f, country, rtl ? baa.bgq.aHG() : null, false);
                ctx.SetHAlignment(align);
                FlushAnchors();
                WriteItems(items, style);
                ctx.EndParagraph();
            }
            emittedContent++;
        }

        private void WriteItems(List<Item> items, ComputedStyle blockStyle)
        {
            for (int from = 0; from < items.Size(); from++)
            {
                Item item = items.Get(from);
                switch (item.kind)
                {
                    case TEXT:
                        // Text emptied by trimming is skipped.
                        if (JString.Length(item.text) > 0) WriteTextItem(item);
                        break;
                    case LINEBREAK:
                        ctx.LineBreak();
                        break;
                    case IMAGE:
                        WriteImageItem(item);
                        break;
                    case PAGEBREAK:
                        // docx: a page break met among the items is set pending and placed at once
                        // in the current paragraph.
                        if (docx)
                        {
                            pageBreakPending = true;
                            OpenPageBreak();
                        }
                        else
                        {
                            ctx.PageBreak();
                        }
                        break;
                    // Anchor items write their destination where they occur in the text, subject
                    // to the same referenced and duplicate checks.
                    case ANCHOR:
                        WriteAnchorDestination(item.anchor);
                        break;
                    case NOTEREF:
                        WriteNoteReference(item);
                        break;
                }
            }
        }

        private void WriteTextItem(Item item)
        {
            Color fg = new Color(item.style.Color(baa.bgq.qf()));
            if (fg.alpha != 255) fg = BLACK;
            CachedFontMetrics font = Metrics(item.style, item.font, item.text);
            // Direction is decided per run: any right-to-left character switches the whole run to
            // RTL.
            bool rtl = HasRtlChar(item.text);
            string country = LangOf(item.style.GetElement());

            int decoration = item.deco;
            // Non-docx: a link wraps the whole run and decoration bit 1 is cleared (14 keeps bits
            // 2, 4 and 8). Each setting made around the text is undone afterwards, so the next run
            // starts from defaults.
            if (!docx)
            {
                bool link = item.href != null;
                if (link)
                {
                    ctx.StartHyperlink(item.href, true, baa.bgq.M(), 0f, 0f, -1, country, null);
                    decoration &= 14;
                }
                ctx.SetColor(fg);
                if (decoration > 0) ctx.StartDecoration(decoration);
                if (item.bg != null) ctx.SetBackground(item.bg);
                ctx.RtlMode(rtl, false);
                ctx.SetFont(font);
                if (item.valign != null) ctx.SetVAlignment(item.valign);
                ctx.DrawString(item.text, 0, 0);
                if (link) ctx.EndHyperlink(true, -1);
                // The vertical alignment is reset to baa.bgq.oZ() after the run.
                if (item.valign != null) ctx.SetVAlignment(baa.bgq.oZ());
                if (decoration > 0) ctx.EndDecoration(decoration);
                if (!BLACK.Equals(fg)) ctx.SetColor(BLACK);
                if (item.bg != null) ctx.SetBackground(null);
                return;
            }

            // docx sets color, background, direction, font and valign on every run, null values
            // included, and does not reset them. The decoration encloses the link.
            if (decoration > 0) ctx.StartDecoration(decoration);
            ctx.SetColor(fg);
            ctx.SetBackground(item.bg);
            ctx.RtlMode(rtl, false);
            ctx.SetFont(font);
            ctx.SetVAlignment(item.valign);
            if (item.href != null)
                ctx.StartHyperlink(item.href, true, baa.bgq.M(), 0f, 0f, -1, country, null);
            ctx.DrawString(item.text, 0, 0);
            if (item.href != null) ctx.EndHyperlink(true, -1);
            if (decoration > 0) ctx.EndDecoration(decoration);
        }

        private void WriteImageItem(Item item)
        {
            ReplacedBox box = item.image;
            CachedImage image = Image(box);
            // An image that cannot be loaded writes nothing and is not counted as content.
            if (image == null) return;
            string country = LangOf(box.element);
            string align = box.element == null ? null : box.element.GetAttribute(baa.bgq.ahg());
            string altText = box.element == null ? null : box.element.GetAttribute(baa.bgq.DA());
            // The link around an image is applied only on the non-docx target.
            bool linked = item.href != null && !docx;
            if (linked)
                ctx.StartHyperlink(item.href, false, baa.bgq.M(), 0f, 0f, -1, country, null);
            // The size comes from the layout box, at least 1 in each direction; alt text and
            // alignment come from element attributes.
            ctx.DrawImage(image, 0d, 0d, JMath.Max(1f, box.width), JMath.Max(1f, box.height),
                    -1, altText, align, country, null, false);
            if (linked)
                ctx.EndHyperlink(false, -1);
            emittedContent++;
        }

        // --- helpers ----------------------------------------------------------------

        private CachedImage Image(ReplacedBox box)
        {
            // Broken boxes and empty sources give null. Otherwise the trimmed source is resolved
            // against the base URI and read through the font cache's file cache, and an IO or
            // runtime failure also gives null.
            if (box.element == null || box.broken) return null;
            string src = box.element.GetAttribute(baa.bgq.aAZ());
            if (src == null || JString.Length(JString.Trim(src)) == 0) return null;
            try
            {
                return fontCache.fileCache.GetImage(loader.Resolve(baseUri, JString.Trim(src)));
            }
            catch (IOException)
            {
                return null;
            }
            catch (RuntimeException)
            {
                return null;
            }
        }

        private void WriteAnchor(Element element)
        {
            // Queue form of the item anchor scan: the same two attributes, appended to
            // pendingAnchors.
            if (element == null) return;
            string name = element.GetAttribute(baa.bgq.jl());
            if (name != null && JString.Length(name) > 0) pendingAnchors.Add(name);
            if (element.Is_(baa.bgq.Ut()))
            {
                string anchorName = element.GetAttribute(baa.bgq.hM());
                if (anchorName != null && JString.Length(anchorName) > 0) pendingAnchors.Add(anchorName);
            }
        }

        // Level = the heading tag: h1..h6 map to 0..5; -1 for other tags.
        private static int Level(Element element)
        {
            if (element == null) return -1;
            string tag = element.GetTagName();
            // The comparison is case-sensitive. Example: "h3" gives 2, while "h7", "H1" and "hr"
            // give -1.
            if (JString.Length(tag) == 2 && JString.CharAt(tag, 0) == 'h'
                    && JString.CharAt(tag, 1) >= '1' && JString.CharAt(tag, 1) <= '6')
                return JString.CharAt(tag, 1) - '1';
            return -1;
        }

        // Link target URI resolved against the document base
        private string LinkHref(Element element)
        {
            if (element == null || !element.Is_(baa.bgq.Ut())) return null;
            string href = element.GetAttribute(baa.bgq.jr());
            if (href == null || JString.Length(JString.Trim(href)) == 0) return null;
            href = JString.Trim(href);
            // Hrefs starting with baa.bgq.ev(), or whose first 7 or 11 characters match
            // baa.bgq.avN() or baa.bgq.avn() ignoring case, are returned trimmed but not resolved.
            // Others are resolved, and a null result or a runtime failure falls back to the
            // trimmed href.
            if (JString.StartsWith(href, baa.bgq.ev()) || JString.RegionMatches(href, true, 0, baa.bgq.avN(), 0, 7)
                    || JString.RegionMatches(href, true, 0, baa.bgq.avn(), 0, 11)) return href;
            try
            {
                string absolute = loader.Resolve(baseUri, href);
                return absolute == null ? href : absolute;
            }
            catch (RuntimeException)
            {
                return href;
            }
        }

        private static int Decoration(ComputedStyle style)
        {
            if (style == null) return 0;
            CssValue value = style.Get(baa.bgq.ahf());
            // Builds a bit mask from the lowercased CSS text, with bits 1, 2 and 4 for three
            // keywords; a missing value gives 0. Matching is by substring, so any text containing
            // a keyword sets its bit.
            string decl = value == null ? baa.bgq.M() : JString.ToLowerCase(value.CssText(), Locale.ENGLISH);
            int mask = 0;
            if (JString.Contains(decl, baa.bgq.QU())) mask |= 1;
            if (JString.Contains(decl, baa.bgq.ahG())) mask |= 2;
            if (JString.Contains(decl, baa.bgq.aKF())) mask |= 4;
            return mask;
        }

        private static string VAlign(ComputedStyle style)
        {
            if (style == null) return null;
            string align = style.Keyword(baa.bgq.ahO());
            // Only two keywords are kept; anything else gives null, which lets an inherited or
            // default alignment apply.
            if (JString.Equals(align, baa.bgq.gw()) || JString.Equals(align, baa.bgq.mU()))
                return align;
            return null;
        }

        private static Color ColorOf(ComputedStyle style, string property)
        {
            if (style == null) return null;
            AwtColor color = style.Color(property);
            // Only opaque colors are returned; any alpha below 255 counts as no color.
            if (color is null || color.GetAlpha() < 255) return null;
            return new Color(color);
        }

        // The border width of a side, zero when the computed border style shows none.
        private static float Border(Box box, string side)
        {
            if (box.style == null) return 0f;
            string keyword = box.style.Keyword(baa.bgq.aho() + side + baa.bgq.ahP());
            if (JString.Equals(keyword, baa.bgq.jB()) || JString.Equals(keyword, baa.bgq.KM())
                    || JString.Length(keyword) == 0)
                return 0f;
            // The width is read from the box's border edges for that side.
            return box.border.Get(side);
        }

        private static string BorderStyle(Box box, string side)
        {
            // A side of zero width gives baa.bgq.jB(). Three keywords pass through unchanged, and
            // any other visible style becomes baa.bgq.ahQ().
            if (Border(box, side) <= 0f) return baa.bgq.jB();
            string keyword = box.style.Keyword(baa.bgq.aho() + side + baa.bgq.ahP());
            if (JString.Equals(keyword, baa.bgq.aDu()) || JString.Equals(keyword, baa.bgq.aDt())
                    || JString.Equals(keyword, baa.bgq.agM()))
                return keyword;
            return baa.bgq.ahQ();
        }

        private static Color BorderColor(ComputedStyle style, string side)
        {
            AwtColor color = style == null ? null : style.Color(baa.bgq.aho() + side + baa.bgq.ahp());
            // Alpha is dropped: any non-zero alpha gives an opaque color with the same RGB.
            if (color is null || color.GetAlpha() == 0) return NO_BORDER_COLOR;
            return new Color(color.GetRed(), color.GetGreen(), color.GetBlue());
        }

        private static bool HasFixedHeight(ComputedStyle style)
        {
            CssValue value = style == null ? null : style.Get(baa.bgq.jx());
            // Only a definite, non-percentage height counts; Cell then uses the box's border
            // height.
            return value != null && ComputedStyle.IsDefinite(value) && !ComputedStyle.IsPercentageBased(value);
        }

        // Vertical alignment inside a cell; anything else is top
        private static string CellVAlign(ComputedStyle style)
        {
            // Two keywords map to baa.bgq.Mn() and one passes through as baa.bgq.Kt(); everything
            // else, including a null style, gives baa.bgq.Mm().
            string keyword = style == null ? baa.bgq.M() : style.Keyword(baa.bgq.ahO());
            if (JString.Equals(keyword, baa.bgq.Mn()) || JString.Equals(keyword, baa.bgq.ape()))
                return baa.bgq.Mn();
            if (JString.Equals(keyword, baa.bgq.Kt()))
                return baa.bgq.Kt();
            return baa.bgq.Mm();
        }

        private static bool RtlOf(ComputedStyle style)
        {
            // A null style counts as left-to-right.
            return style != null && style.Is_(baa.bgq.aHf(), baa.bgq.aHG());
        }

        private static Style.TextAlign? Align(ComputedStyle style)
        {
            bool rtl = RtlOf(style);
            // Keywords map to left, right, center and justify. baa.bgq.KU() gives the side
            // opposite the default, and unknown values give the default: Left normally, Right in
            // RTL.
            string keyword = style == null ? baa.bgq.M() : style.Keyword(baa.bgq.aHA());
            if (JString.Equals(keyword, baa.bgq.mb()) || JString.Equals(keyword, baa.bgq.apF()))
                return Style.TextAlign.Left;
            if (JString.Equals(keyword, baa.bgq.Lg()) || JString.Equals(keyword, baa.bgq.alA()))
                return Style.TextAlign.Right;
            if (JString.Equals(keyword, baa.bgq.Lf()) || JString.Equals(keyword, baa.bgq.aLz())
                    || JString.Equals(keyword, baa.bgq.avO()))
                return Style.TextAlign.Center;
            if (JString.Equals(keyword, baa.bgq.aHg()))
                return Style.TextAlign.Justify;
            if (JString.Equals(keyword, baa.bgq.KU()))
                return rtl ? Style.TextAlign.Left : Style.TextAlign.Right;
            return rtl ? Style.TextAlign.Right : Style.TextAlign.Left;
        }

        private static string LangOf(Element element)
        {
            // Walks up from the element to the nearest non-empty baa.bgq.HD() attribute. An
            // invalid code gives null instead of continuing to ancestors.
            while (element != null)
            {
                string lang = element.GetAttribute(baa.bgq.HD());
                if (lang != null && JString.Length(lang) > 0)
                    return Context.CountryCodeValid(lang) ? lang : null;
                Node parent = element.GetParent();
                element = parent is Element ? (Element) parent : null;
            }
            return null;
        }

        private static bool HasRtlChar(string text)
        {
            for (int ii = 0; ii < JString.Length(text); ii++)
            {
                sbyte direction = JCharacter.GetDirectionality(JString.CharAt(text, ii));
                // right-to-left, right-to-left Arabic
                if (direction == 1 || direction == 2)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Three keywords give upper case, lower case, or a capital at the start and after each
        /// whitespace character, with English casing; other values return the text unchanged.
        /// Example: "ab cd" becomes "Ab Cd".
        /// </summary>
        private static string Transformed(string text, string transform)
        {
            if (transform == null || JString.Length(transform) == 0 || JString.Equals(transform, baa.bgq.jB()))
                return text;
            if (JString.Equals(transform, baa.bgq.aML())) return JString.ToUpperCase(text, Locale.ENGLISH);
            if (JString.Equals(transform, baa.bgq.aMM())) return JString.ToLowerCase(text, Locale.ENGLISH);
            if (JString.Equals(transform, baa.bgq.aPZ()))
            {
                StringBuilder builder = new StringBuilder(JString.Length(text));
                bool first = true;
                for (int from = 0; from < JString.Length(text); from++)
                {
                    char ch = JString.CharAt(text, from);
                    builder.Append(first ? JCharacter.ToUpperCase(ch) : ch);
                    first = JCharacter.IsWhitespace(ch);
                }
                return ((object) builder).ToString();
            }
            return text;
        }

        // Metrics of the box's face (bold/italic from the style included), cached per
        // face, size and text
        private CachedFontMetrics Metrics(ComputedStyle style, Font font, string text)
        {
            if (font is null) font = fonts.Resolve(style);
            int faceStyle = font.GetStyle();
            // Bold and italic from the style add bits 1 and 2 to the font's own style.
            if (style != null && style.IsBold()) faceStyle |= 1;
            if (style != null && style.IsItalic()) faceStyle |= 2;
            // The key keeps at most 64 characters of text, so texts sharing their first 64
            // characters share metrics.
            string key = font.GetFamily() + baa.bgq.aaF()
                    + font.GetFontName() + baa.bgq.aaF() + faceStyle
                    + baa.bgq.aaF() + JString.ValueOf(font.GetSize2D())
                    + (text == null ? baa.bgq.M() : baa.bgq.aaF()
                            + (JString.Length(text) > 64 ? JString.Substring(text, 0, 64) : text));
            CachedFontMetrics cached = metrics.Get(key);
            if (cached == null)
            {
                // A layout face registered in the font cache is used when present. Otherwise the
                // fallback family, the family and the font name are tried, in that order.
                FontCache.LayoutFace entry = fontCache.LayoutFace_(font);
                if (entry != null)
                    cached = fontCache.GetFontMetrics(new string[] { entry.face }, faceStyle | entry.style,
                            entry.weight, font.GetSize2D(), text == null ? baa.bgq.M() : text);
                else
                {
                    string family = font.GetFamily(Locale.ENGLISH);
                    string[] selection = new string[]
                            { FallbackFamily(family), family, font.GetFontName(Locale.ENGLISH) };
                    cached = fontCache.GetFontMetrics(selection, faceStyle, font.GetSize2D(),
                            text == null ? baa.bgq.M() : text);
                }
                metrics.Put(key, cached);
            }
            return cached;
        }

        // Generic family names map to a concrete face
        private static string FallbackFamily(string family)
        {
            // Matching is case-insensitive; names not listed come back unchanged.
            string lower = JString.ToLowerCase(family, Locale.ENGLISH);
            if (JString.Equals(lower, baa.bgq.avo()) || JString.Equals(lower, baa.bgq.avP())
                    || JString.Equals(lower, baa.bgq.aHo()))
                return baa.bgq.aHl();
            if (JString.Equals(lower, baa.bgq.Nd()))
                return baa.bgq.Kd();
            if (JString.Equals(lower, baa.bgq.avp()) || JString.Equals(lower, baa.bgq.aHM())
                    || JString.Equals(lower, baa.bgq.aQY()))
                return baa.bgq.Dx();
            return family;
        }

        private CachedFontMetrics FontOf(ComputedStyle style, string text)
        {
            // Metrics for the style's resolved font; with null text the key omits the text part.
            return Metrics(style, null, text);
        }

        private static bool Same(object a, object b)
        {
            // Null-safe equality: two nulls are equal, and one null is unequal to anything else.
            return a == null ? b == null : a.Equals(b);
        }

        // --- items -----------------------------------------------------------------

        public sealed class Item
        {
            /// <summary>
            /// One run of inline output; which of the fields matter depends on kind.
            /// </summary>
            public int kind;
            public string text;
            public ComputedStyle style;
            public Font font;
            public string href;
            public int deco;
            public Color bg;
            public string valign;
            public bool pre;
            public ReplacedBox image;
            public string anchor;
            public NoteInfo note;   // NOTEREF

            public bool SameRun(Item o)
            {
                // Only text runs merge. Besides the item fields, the style colors and bold and
                // italic flags are compared, so styles differing in other properties can still
                // merge.
                return o.kind == TEXT && kind == TEXT && pre == o.pre && deco == o.deco
                        && Same(font, o.font) && Same(href, o.href)
                        && Same(bg, o.bg) && Same(valign, o.valign)
                        && Same(style.Color(baa.bgq.qf()), o.style.Color(baa.bgq.qf()))
                        && style.IsBold() == o.style.IsBold()
                        && style.IsItalic() == o.style.IsItalic();
            }
        }

        public sealed class InlineState
        {
            /// <summary>
            /// Starts true, so leading whitespace of each new collection is dropped.
            /// </summary>
            public bool lastSpace = true;
            public string href;
            public int deco;
            public Color bg;
            public string valign;
        }

        // The writer's frame: fixed left/right edges and a cursor advanced as blocks are written
        public sealed class Frame
        {
            public readonly float left;
            public readonly float right;
            /// <summary>
            /// The only mutable field: writers move it down as blocks end, never up.
            /// </summary>
            public float cursorY;

            public Frame(float left, float right, float top)
            {
                this.left = left;
                this.right = right;
                this.cursorY = top;
            }
        }

        // Paragraph count of the table cell being written
        public sealed class CellState
        {
            public int paragraphs;
        }

        // A footnote/endnote: its rendered body and its number or mark
        public sealed class NoteInfo
        {
            public readonly Pd4mlExtensions.Note note;
            public readonly bool endnote;
            /// <summary>
            /// Stays -1 until CollectNotes assigns a unique positive number; it is used only when
            /// customMark is null.
            /// </summary>
            public int docxId = -1;
            public string customMark;
            public BlockBox body;

            public NoteInfo(Pd4mlExtensions.Note note, bool endnote)
            {
                this.note = note;
                this.endnote = endnote;
            }
        }
    }
}
