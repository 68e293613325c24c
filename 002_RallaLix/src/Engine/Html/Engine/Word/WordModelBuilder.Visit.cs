/*
 * Turns a laid-out box tree into Word blocks, and also paints page watermarks into a header image.
 * For each box, Visit filters the children and then picks one of two table paths, or routes each
 * child on its own. The filtering covers vertical-glyph blocks, keyword-driven reordering, text
 * dropped from float-only boxes, boxes already emitted and boxes below lowestBlockTop. In the
 * first table path, boxes whose children overflow them become nested column tables through
 * TryTableColumns, TableColumns, Partition and TabularGrid. In the second, GridRun finds runs of
 * side-by-side blocks and WriteBoxGrid writes each run as a one-row table. BuildMarkupBlocks
 * reuses the same walk for a separate document, swapping the shared fields renderedDocument,
 * currentPageIndex, currentSection and outlineSuppressed and restoring them afterwards.
 */
using System;
using RallaLix.Engine.Html.Engine.Paged;
using RallaLix.Awt;
using RallaLix.Java.Util;
using RallaLix.Java.Lang;
using RallaLix.Engine.Html.Engine.Layout;

namespace RallaLix.Engine.Html.Engine.Word
{
	using PageSize = RallaLix.Engine.Html.Engine.Paged.PageSize;

    /// <remarks>
    /// Builds a
    /// <see cref="WordModel"/>
    /// from a laid-out
    /// <see cref="RenderedDocument"/>
    /// .
    /// </remarks>
    public sealed partial class WordModelBuilder
    {
        /// <summary>
        /// Paints the page's watermarks into an ARGB bitmap twice the page size, for example
        /// 1200x1600 pixels for a 600x800 page. The bitmap is still registered at the page's own
        /// 600x800 size. Only when painting reports that something was drawn is it added to the
        /// header as an anchored image.
        /// </summary>
        private void RenderWatermarks(Page page)
        {
            PageSize size = page.GetSize();
            float scale = 2f;
            BufferedImage image = new BufferedImage(JMath.Round(size.GetWidth() * scale), JMath.Round(size.GetHeight() * scale), BufferedImage.TYPE_INT_ARGB);
            Graphics2D g = image.CreateGraphics();
            bool any;
            try
            {
                g.SetRenderingHint(RenderingHints.KEY_ANTIALIASING, RenderingHints.VALUE_ANTIALIAS_ON);
                g.SetRenderingHint(RenderingHints.KEY_TEXT_ANTIALIASING, RenderingHints.VALUE_TEXT_ANTIALIAS_ON);
                // Scaling the graphics lets the painting code work in page coordinates while it
                // fills the doubled bitmap.
                g.Scale(scale, scale);
                any = pagedDocument.PaintWatermarks(g, page);
            }
            catch (RuntimeException)
            {
                // A runtime failure during painting counts as nothing drawn, so no image is
                // emitted; the finally block still disposes the graphics.
                any = false;
            }
            finally
            {
                g.Dispose();
            }
            if (!any)
            {
                return;
            }
            WordModel.Image embedded = RegisterImage(image, size.GetWidth(), size.GetHeight());
            // RegisterImage can return null, and then no header image is added.
            if (embedded == null)
            {
                return;
            }
            WordModel.Anchored anchored = new WordModel.Anchored();
            anchored.id = embedded.id;
            anchored.width = embedded.width;
            anchored.height = embedded.height;
            anchored.props = new WordModel.RunProps();
            AddToHeader(anchored);
        }

        /// <summary>
        /// Renders a separately placed document into a private block list by visiting its root
        /// inside a frame as wide as the placement. The finally block restores the document, page
        /// index, section and outline flag even if the visit throws, so the caller's walk carries
        /// on unchanged.
        /// </summary>
        private List<WordModel.Block> BuildMarkupBlocks(PagedDocument.MarkupPlacement placement)
        {
            RenderedDocument previous = this.renderedDocument;
            int previousOffset = this.currentPageIndex;
            WordModel.Section previousSection = this.currentSection;
            List<WordModel.Block> blocks = new ArrayList<WordModel.Block>();
            bool wasMarkup = this.outlineSuppressed;
            try
            {
                // While outlineSuppressed is set, TryTableColumns always declines and IsGridBlock
                // skips its IsSkippedElement check.
                this.outlineSuppressed = true;
                this.renderedDocument = placement.document;
                Frame frame = new Frame(0, placement.width, 0, false);
                // Setting out_ sends all output into the local list, so FrameBlocks never advances
                // pages for this frame.
                frame.out_ = blocks;
                Visit(placement.document.GetRootBox(), frame, null);
            }
            finally
            {
                this.outlineSuppressed = wasMarkup;
                this.renderedDocument = previous;
                this.currentPageIndex = previousOffset;
                this.currentSection = previousSection;
            }
            // If the result is empty or ends with a table, a 0.75 spacer paragraph is appended, so
            // the returned list always ends with a non-table block.
            if ((blocks.IsEmpty() || blocks.Get(blocks.Size() - 1) is WordModel.Table))
            {
                blocks.Add(CreateSpacerParagraph(0.75f));
            }
            return blocks;
        }

        /// <summary>
        /// Returns the frame's output list lazily; when none is set yet, the result relies on
        /// AdvanceToPage at the frame's cursor having set out_.
        /// </summary>
        private List<WordModel.Block> FrameBlocks(Frame f)
        {
            if (f.out_ == null)
            {
                AdvanceToPage(f, f.cursor, null);
            }
            return f.out_;
        }

        private void Visit(Box b, Frame parent, ListMarkerPending markerPending)
        {
            // A pending list marker is attached to the parent frame before any child is handled.
            if (markerPending != null)
            {
                parent.marker = markerPending;
            }
            // A block with non-empty vertical glyphs is emitted as a single image, and its
            // children are never visited.
            if (((b is BlockBox) && ((BlockBox)b).verticalGlyphs != null) && !((BlockBox)b).verticalGlyphs.IsEmpty())
            {
                EmitBlockImage((BlockBox)b, parent);
                return;
            }
            List<Box> mapped = b.GetChildren();
            if ((b.style != null) && JString.Matches(b.style.Keyword(baa.bgq.jb()), baa.bgq.agS()))
            {
                // The sort works on a copy, so the box's own child list keeps its layout order.
                mapped = new ArrayList<Box>(mapped);
                Collections.Sort(mapped, new Anon_Comparator_1(this));
            }
            // In boxes that hold only floats, text-box children are dropped.
            if (HoldsOnlyFloats(b))
            {
                List<Box> cleaned = new ArrayList<Box>(mapped.Size());
                foreach (Box child in mapped)
                {
                    if (!(child is TextBox))
                    {
                        cleaned.Add(child);
                    }
                }
                mapped = cleaned;
            }
            // Boxes that Partition already placed as nested columns are skipped here, so they are
            // not written a second time.
            if (!paintedBackgroundBoxes.IsEmpty())
            {
                List<Box> unshielded = new ArrayList<Box>(mapped.Size());
                foreach (Box child in mapped)
                {
                    if (!paintedBackgroundBoxes.Contains(child))
                    {
                        unshielded.Add(child);
                    }
                }
                mapped = unshielded;
            }
            // The column-table path consumes all the remaining children at once.
            if (TryTableColumns(mapped, parent))
            {
                TableColumns(mapped, parent);
                return;
            }
            // float.MaxValue means no floor is set; otherwise children that start below the floor
            // are dropped.
            if (lowestBlockTop < float.MaxValue)
            {
                List<Box> outlineCleaned = new ArrayList<Box>(mapped.Size());
                foreach (Box child in mapped)
                {
                    if (!this.StartsBelowFloor(child))
                    {
                        outlineCleaned.Add(child);
                    }
                }
                mapped = outlineCleaned;
            }
            int i = 0;
            while (i < mapped.Size())
            {
                // GridRun returns an exclusive end index; a run of two or more boxes becomes a
                // grid row, and anything else is routed one box at a time.
                int next = GridRun(mapped, i, parent);
                if (next > (i + 1))
                {
                    List<Box> run = new ArrayList<Box>();
                    for (int j = i; j < next; j++)
                    {
                        run.Add(mapped.Get(j));
                    }
                    WriteBoxGrid(run, parent);
                    i = next;
                }
                else
                {
                    this.RouteBox(mapped.Get(i), parent);
                    i++;
                }
            }
        }

        /// <summary>
        /// Returns the grid-block children of a plain block (kind BLOCK, block-like, no lines, not
        /// skipped, keyword not matched) that reach more than 0.5 below the block's bottom border.
        /// Example: a parent with top 100 and height 50 gives a threshold of 150.5. A child ending
        /// at 160 is returned, and one ending at 150 is not.
        /// </summary>
        private List<Box> InlineSanctuaries(Box box)
        {
            if ((!(box is BlockBox) || this.IsCaptured(box)))
            {
                return Collections.EmptyList<Box>();
            }
            BlockBox bb = (BlockBox)box;
            if ((bb.kind != BlockBox.Kind.BLOCK) || !IsBlockLike(bb) || !bb.lines.IsEmpty() || IsSkippedElement(bb.element) || JString.Matches(bb.style.Keyword(baa.bgq.aaR()), baa.bgq.agT()))
            {
                return Collections.EmptyList<Box>();
            }
            float threshold = ((bb.BorderTop() + bb.BorderHeight()) + 0.5f);
            List<Box> found = null;
            foreach (Box child in bb.GetChildren())
            {
                // Text boxes, captured boxes and boxes 0.5 high or less are never returned.
                if (((child is TextBox) || this.IsCaptured(child) || (child.BorderHeight() <= 0.5f)) || (child.BorderTop() + child.BorderHeight()) <= threshold || !IsGridBlock(child))
                {
                    continue;
                }
                if (found == null)
                {
                    found = new ArrayList<Box>();
                }
                found.Add(child);
            }
            if (found != null)
            {
                return found;
            }
            return Collections.EmptyList<Box>();
        }

        /// <summary>
        /// True when at least one non-text, non-captured box in the row has overflowing children.
        /// In a body or split frame it is also required that the span from the topmost box top to
        /// the lowest bottom, nested children included, starts and ends on the same page.
        /// </summary>
        private bool TryTableColumns(List<Box> row, Frame f)
        {
            if (outlineSuppressed)
            {
                return false;
            }
            bool sideBySide = false;
            float rowTop = float.MaxValue;
            float rowBottom = 0;
            foreach (Box b in row)
            {
                if ((b is TextBox) || this.IsCaptured(b))
                {
                    continue;
                }
                rowTop = JMath.Min(rowTop, b.BorderTop());
                rowBottom = JMath.Max(rowBottom, (b.BorderTop() + b.BorderHeight()));
                foreach (Box nested in InlineSanctuaries(b))
                {
                    sideBySide = true;
                    rowBottom = JMath.Max(rowBottom, (nested.BorderTop() + nested.BorderHeight()));
                }
            }
            if (!sideBySide)
            {
                return false;
            }
            // Outside body and split frames, no page check is made.
            if (f.body || (f.splitter != null))
            {
                return PageIndexAt(rowTop) == PageIndexOfRange(rowTop, rowBottom);
            }
            return true;
        }

        /// <summary>
        /// Captured boxes are routed one by one before the remaining boxes are laid out as a
        /// tabular grid.
        /// </summary>
        private void TableColumns(List<Box> row, Frame f)
        {
            List<Box> ink = new ArrayList<Box>();
            List<Box> dead = new ArrayList<Box>();
            Partition(row, ink, dead);
            foreach (Box ghost in dead)
            {
                this.RouteBox(ghost, f);
            }
            TabularGrid(ink, f);
        }

        /// <summary>
        /// Works recursively: whitespace-only text is dropped, and captured non-text boxes go to
        /// dead. Every other box goes to ink, directly followed by its overflowing children. Those
        /// children are also added to paintedBackgroundBoxes so that later Visit calls skip them.
        /// Text boxes are checked only for whitespace, never for capture.
        /// </summary>
        private void Partition(List<Box> sequence, List<Box> ink, List<Box> dead)
        {
            foreach (Box b in sequence)
            {
                if (b is TextBox)
                {
                    if (JString.IsEmpty(JString.Trim(((TextBox)b).text)))
                    {
                        continue;
                    }
                }
                else if (this.IsCaptured(b))
                {
                    dead.Add(b);
                    continue;
                }
                ink.Add(b);
                List<Box> nested = InlineSanctuaries(b);
                if (!nested.IsEmpty())
                {
                    paintedBackgroundBoxes.AddAll(nested);
                    Partition(nested, ink, dead);
                }
            }
        }

        /// <summary>
        /// Sorts the boxes, then cuts them into vertical bands. A box joins the band while its top
        /// lies more than 2 above the band's bottom so far. Example: a lead with top 0 and height
        /// 50 gives bottom 50, a box at top 47 joins, and a box at top 49 starts a new band.
        /// </summary>
        private void TabularGrid(List<Box> row, Frame f)
        {
            List<Box> boxes = new ArrayList<Box>(row);
            Collections.Sort(boxes, new Anon_Comparator_2(this));
            int i = 0;
            while (i < boxes.Size())
            {
                List<Box> run = new ArrayList<Box>();
                Box lead = boxes.Get(i);
                run.Add(lead);
                float top = lead.BorderTop();
                float bottom = (top + lead.BorderHeight());
                int j = (i + 1);
                while (((j < boxes.Size()) && (boxes.Get(j).BorderTop() < (bottom - 2f))))
                {
                    Box more = boxes.Get(j);
                    run.Add(more);
                    bottom = JMath.Max(bottom, (more.BorderTop() + more.BorderHeight()));
                    j++;
                }
                i = j;
                // A band of one box, or one that splits into fewer than two column stacks, is
                // visited box by box instead of becoming a table.
                List<List<Box>> stacks = ((run.Size() < 2) ? null : ColumnStacks(run));
                if ((stacks == null) || (stacks.Size() < 2))
                {
                    foreach (Box b in run)
                    {
                        Visit(b, f);
                    }
                    continue;
                }
                WordModel.Table table = new WordModel.Table();
                PlaceBlock(f, top, table);
                float first = ColumnLeft(stacks.Get(0));
                // Indent is measured from the frame's left edge and converted to twips.
                table.indent = ToTwips((first - f.left));
                WordModel.Row row2 = new WordModel.Row();
                // Row and cell sizes are clamped to at least 1 twip, so a zero-height band or a
                // zero-width column still yields a positive size.
                row2.height = JMath.Max(1, ToTwips((bottom - top)));
                float cursorLeft = first;
                foreach (List<Box> column in stacks)
                {
                    float columnLeft = ColumnLeft(column);
                    float columnRight = ColumnRight(column);
                    // A horizontal gap of 0.5 or more between columns becomes an empty spacer
                    // cell, which keeps every column at its laid-out position.
                    if ((columnLeft - cursorLeft) >= 0.5f)
                    {
                        WordModel.Cell gap = new WordModel.Cell();
                        gap.width = JMath.Max(1, ToTwips((columnLeft - cursorLeft)));
                        table.columns.Add(gap.width);
                        EnsureTrailingParagraph(gap);
                        row2.cells.Add(gap);
                    }
                    WordModel.Cell cell = new WordModel.Cell();
                    cell.width = JMath.Max(1, ToTwips((columnRight - columnLeft)));
                    table.columns.Add(cell.width);
                    Frame child = new Frame(columnLeft, columnRight, top, false);
                    child.out_ = cell.blocks;
                    // Each column is banded again inside its own frame, so stacked boxes in a
                    // column can form nested tables.
                    TabularGrid(column, child);
                    EnsureTrailingParagraph(cell);
                    row2.cells.Add(cell);
                    cursorLeft = columnRight;
                }
                table.rows.Add(row2);
                // Body frames go through AddTableAfterPending; other frames append the table
                // straight to their output list.
                if (f.body)
                {
                    AddTableAfterPending(f, table);
                }
                else
                {
                    FrameBlocks(f).Add(table);
                }
                // Moving the cursor to the band bottom makes the next placement start below this
                // table.
                f.cursor = bottom;
            }
        }

        /// <summary>
        /// Walks the boxes in the comparator's order and starts a new stack when a box's left edge
        /// is at or beyond the rightmost right edge seen so far, minus 0.5. Example: [0,100] then
        /// [50,80] share a stack, and [99.6,200] starts a new one because 99.6 ≥ 99.5. Each new
        /// stack gets a box at once, so no stack is empty.
        /// </summary>
        private static List<List<Box>> ColumnStacks(List<Box> run)
        {
            ArrayList<Box> sorted = new ArrayList<Box>(run);
            Collections.Sort(sorted, new Anon_Comparator_3());
            List<List<Box>> stacks = new ArrayList<List<Box>>();
            float previousRight = float.MinValue;
            foreach (Box b in sorted)
            {
                if (stacks.IsEmpty() || (b.BorderLeft() >= (previousRight - 0.5f)))
                {
                    stacks.Add(new ArrayList<Box>());
                }
                stacks.Get((stacks.Size() - 1)).Add(b);
                previousRight = JMath.Max(previousRight, (b.BorderLeft() + b.BorderWidth()));
            }
            return stacks;
        }

        /// <summary>
        /// Returns float.MaxValue for an empty list; the stacks passed in are never empty.
        /// </summary>
        private static float ColumnLeft(List<Box> column)
        {
            float left = float.MaxValue;
            foreach (Box b in column)
            {
                left = JMath.Min(left, b.BorderLeft());
            }
            return left;
        }

        /// <summary>
        /// Returns float.MinValue for an empty list, mirroring ColumnLeft.
        /// </summary>
        private static float ColumnRight(List<Box> column)
        {
            float right = float.MinValue;
            foreach (Box b in column)
            {
                right = JMath.Max(right, (b.BorderLeft() + b.BorderWidth()));
            }
            return right;
        }

        private void Visit(Box b, Frame f)
        {
            // Replaced boxes that are not block boxes are imported directly; everything else is
            // routed.
            if (((b is ReplacedBox) && !(b is BlockBox)))
            {
                ImportReplaced((ReplacedBox)b, f);
                return;
            }
            this.RouteBox(b, f);
        }

        /// <summary>
        /// A floating, non-captured replaced box counts if it is more than 0.5 in both dimensions.
        /// Captured boxes, other non-block boxes and table-internal blocks never count. Any other
        /// block needs the same size and either outlineSuppressed or an element that is not
        /// skipped.
        /// </summary>
        private bool IsGridBlock(Box b)
        {
            if (((b is ReplacedBox) && b.IsFloating()) && !this.IsCaptured(b))
            {
                return ((b.BorderWidth() > 0.5f) && (b.BorderHeight() > 0.5f));
            }
            if (!(b is BlockBox) || this.IsCaptured(b))
            {
                return false;
            }
            BlockBox block = (BlockBox)b;
            if (block.kind == BlockBox.Kind.TABLE_ROW || block.kind == BlockBox.Kind.TABLE_CELL || block.kind == BlockBox.Kind.TABLE_ROW_GROUP || block.kind == BlockBox.Kind.TABLE_CAPTION || block.kind == BlockBox.Kind.TABLE_COLUMN || block.kind == BlockBox.Kind.TABLE_COLUMN_GROUP)
            {
                return false;
            }
            if (outlineSuppressed || !IsSkippedElement(block.element))
            {
                if (block.BorderWidth() > 0.5f)
                {
                    return (block.BorderHeight() > 0.5f);
                }
            }
            return false;
        }

        /// <summary>
        /// Extends a run from start while each next box is a grid block, overlaps the run's
        /// vertical span by more than 0.5, and is horizontally clear of every box already in the
        /// run, with 0.5 tolerance. Example: a lead at left 0 and width 200 accepts a box at left
        /// 199.7, because 199.7 ≥ 199.5.
        /// </summary>
        private int GridRun(List<Box> mapped, int start, Frame f)
        {
            if (!IsGridBlock(mapped.Get(start)))
            {
                return start + 1;
            }
            Box lead = mapped.Get(start);
            float top = lead.BorderTop();
            float bottom = (top + lead.BorderHeight());
            List<Box> grid = new ArrayList<Box>();
            grid.Add(lead);
            int j = (start + 1);
            while ((j < mapped.Size()) && IsGridBlock(mapped.Get(j)))
            {
                Box more = mapped.Get(j);
                float moreTop = more.BorderTop();
                float moreBottom = (moreTop + more.BorderHeight());
                if (moreTop >= (bottom - 0.5f) || (moreBottom <= (top + 0.5f)))
                {
                    break;
                }
                bool overlapsNone = true;
                foreach (Box g in grid)
                {
                    overlapsNone &= (more.BorderLeft() >= ((g.BorderLeft() + g.BorderWidth()) - 0.5f) || ((more.BorderLeft() + more.BorderWidth()) <= (g.BorderLeft() + 0.5f)));
                }
                if (!overlapsNone)
                {
                    break;
                }
                grid.Add(more);
                // The span grows to the union of all accepted boxes, and later candidates are
                // tested against that wider span.
                top = JMath.Min(top, moreTop);
                bottom = JMath.Max(bottom, moreBottom);
                j++;
            }
            if ((grid.Size() < 2))
            {
                // With fewer than two boxes, the caller routes the single box normally.
                return start + 1;
            }
            return j;
        }

        /// <summary>
        /// Sorts the run in place; the list comes fresh from Visit, so only the run is reordered.
        /// In a body or split frame, a run that crosses a page boundary goes to EmitSideBySideRow.
        /// Otherwise each box becomes one cell of a single-row table.
        /// </summary>
        private void WriteBoxGrid(List<Box> row, Frame f)
        {
            Collections.Sort(row, new Anon_Comparator_4(this));
            float top = float.MaxValue;
            float bottom = 0;
            foreach (Box b in row)
            {
                top = JMath.Min(top, b.BorderTop());
                bottom = JMath.Max(bottom, (b.BorderTop() + b.BorderHeight()));
            }
            if (f.body || (f.splitter != null))
            {
                if (PageIndexOfRange(top, bottom) > PageIndexAt(top))
                {
                    EmitSideBySideRow(row, f, top, bottom);
                    return;
                }
            }
            WordModel.Table table = new WordModel.Table();
            PlaceBlock(f, top, table);
            float first = row.Get(0).BorderLeft();
            table.indent = ToTwips((first - f.left));
            WordModel.Row r = new WordModel.Row();
            r.height = JMath.Max(1, ToTwips((bottom - top)));
            float cursorLeft = first;
            foreach (Box b in row)
            {
                if ((b.BorderLeft() - cursorLeft) >= 0.5f)
                {
                    WordModel.Cell gap = new WordModel.Cell();
                    gap.width = JMath.Max(1, ToTwips((b.BorderLeft() - cursorLeft)));
                    table.columns.Add(gap.width);
                    EnsureTrailingParagraph(gap);
                    r.cells.Add(gap);
                }
                WordModel.Cell cell = new WordModel.Cell();
                cell.width = JMath.Max(1, ToTwips(b.BorderWidth()));
                table.columns.Add(cell.width);
                // The child frame spans exactly the box's border edges, starting at the row top,
                // and writes into the cell's block list.
                Frame child = new Frame(b.BorderLeft(), (b.BorderLeft() + b.BorderWidth()), top, false);
                child.out_ = cell.blocks;
                if (b is ReplacedBox)
                {
                    ImportReplaced((ReplacedBox)b, child);
                }
                else
                {
                    this.RouteBox(b, child);
                }
                EnsureTrailingParagraph(cell);
                r.cells.Add(cell);
                // The cursor moves to the box's right edge, so the next box's gap cell is measured
                // from there.
                cursorLeft = (b.BorderLeft() + b.BorderWidth());
            }
            table.rows.Add(r);
            if (f.body)
            {
                AddTableAfterPending(f, table);
            }
            else
            {
                FrameBlocks(f).Add(table);
            }
            f.cursor = bottom;
        }
    }
}
