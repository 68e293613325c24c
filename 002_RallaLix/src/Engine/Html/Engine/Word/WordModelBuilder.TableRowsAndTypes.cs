/*
 * Splits one table row that runs across several pages into one Word row per page, and provides the
 * helpers that table layout needs: column edges, row collection, inherited cell backgrounds, page
 * scaling and unit conversion. SplitRowAcrossPages first renders every cell into a list of block
 * lists, one list per page. A PageSplitter switches the inner Frame's out_ list whenever the
 * cell's flow reaches a new page. It then builds the rows page by page. It hands each finished
 * table to the outer frame and continues in a fresh copy of the template's layout. The Frame holds
 * the output list, cursor and page that the visitors share, and the nested helper types keep
 * captured state for later painting, sorting and page splitting.
 */
using System;
using RallaLix.Awt;
using RallaLix.Engine.Html.Engine.Layout;
using RallaLix.Engine.Html.Engine.Paged;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Regex;

namespace RallaLix.Engine.Html.Engine.Word {
	using PageSize = RallaLix.Engine.Html.Engine.Paged.PageSize;

    /// <summary>
    /// Word document structural model builder (WordML): maps the laid-out page model to a body tree of
    /// paragraphs and tables.
    /// </summary>
    public sealed partial class WordModelBuilder {

        /// <summary>
        /// Returns the table that holds the last piece; the earlier pieces are already added to the
        /// frame, so the caller must keep adding rows to the returned table. numPages counts the
        /// pages from the row's top to its bottom, inclusive: a row running from page 3 to page 5
        /// gives 5 - 3 + 1 = 3.
        /// </summary>
        private WordModel.Table SplitRowAcrossPages(WordModel.Table template, WordModel.Table table, BlockBox row,
            BlockBox[] slots, int colCount, Frame frame) {
            int pageStart = this.PageIndexAt(row.BorderTop());
            int numPages = (this.PageIndexOfRange(row.BorderTop(), row.BorderTop() + row.BorderHeight()) - pageStart) + 1;
            var cells = new ArrayList<WordModel.Cell>();
            var grids = new ArrayList<List<List<WordModel.Block>>>();
            // col moves forward by span, so the columns that a spanning cell covers get no cell of
            // their own.
            for (int col = 0; col < colCount; ) {
                BlockBox slot = slots[col];
                var grid = new ArrayList<List<WordModel.Block>>();
                // One block list per page, so that grids.Get(index).Get(part) later gives exactly
                // the content of one cell on one page.
                for (int p = 0; p < numPages; p++) {
                    grid.Add(new ArrayList<WordModel.Block>());
                }
                int span = 1;
                WordModel.Cell cell = new WordModel.Cell();
                // An empty slot becomes a bare cell one grid column wide, with span 1.
                if (slot == null) {
                    cell.width = template.columns.Get(col).Value;
                } else {
                    // The span is measured from col and clipped to the columns left. For example,
                    // colCount 4, col 1, columnIndex 1 and colSpan 5 give min(3, 1 + 5 - 1) = 3.
                    span = Math.Max(1, Math.Min(colCount - col, slot.columnIndex + Math.Max(1, slot.colSpan) - col));
                    cell.gridSpan = span;
                    int width = 0;
                    for (int c = col; c < col + span; c++) {
                        width += template.columns.Get(c).Value;
                    }
                    cell.width = width;
                    this.ApplyCellStyle(slot, cell);
                    // A negative shading means the cell has no background of its own, so the
                    // nearest coloured block ancestor below the table is used.
                    if (cell.shading < 0) {
                        cell.shading = AncestorBackgroundRgb(slot);
                    }
                    // The source cell is forced to top alignment with zero top padding, so every
                    // piece copied from it also gets zero top padding.
                    cell.valign = 0;
                    cell.paddingTop = 0;
                    Frame inner = new Frame(slot.x, slot.x + slot.width, slot.y - slot.padding.top, false);
                    // The clip edge is moved right by the right padding minus the left padding.
                    inner.clipRight = slot.x + slot.width + slot.padding.right - slot.padding.left;
                    // Output starts in page 0's list. Anon_PageSplitter_9 later points out_ at the
                    // list for pg - pageStart, clamped to 0..numPages-1.
                    inner.out_ = grid.Get(0);
                    inner.page = pageStart;
                    inner.splitter = new Anon_PageSplitter_9(this, inner, grid, numPages, pageStart);
                    // The depth is restored in finally, so an exception thrown while rendering the
                    // cell still leaves tableCellDepth balanced.
                    this.tableCellDepth++;
                    try {
                        // A box that has line boxes is emitted directly; any other box is visited
                        // through its children.
                        if (!slot.lines.IsEmpty()) {
                            this.EmitBlockContent(slot, inner);
                        } else {
                            this.Visit(slot, inner, (ListMarkerPending) null);
                        }
                    }
                    finally {
                        this.tableCellDepth--;
                    }
                }
                cells.Add(cell);
                grids.Add(grid);
                col += span;
            }
            // Second pass: one Word row per page, with each cell taken from that page's list.
            for (int part = 0; part < numPages; part++) {
                Page page = this.segmentPages.Get(pageStart + part);
                // The first piece starts at the row's top and the last piece ends at the row's
                // bottom; the pieces in between fill from the page's content top to its content
                // bottom.
                float pageTop = part == 0 ? row.BorderTop() : page.GetContentTop();
                float pageBottom = part == numPages - 1 ? row.BorderTop() + row.BorderHeight() : page.GetContentBottom();
                var wordRow = new WordModel.Row();
                float tallest = 0f;
                for (int index = 0; index < cells.Size(); index++) {
                    WordModel.Cell source = cells.Get(index);
                    WordModel.Cell piece = new WordModel.Cell();
                    piece.gridSpan = source.gridSpan;
                    piece.width = source.width;
                    piece.shading = source.shading;
                    piece.borderLeft = source.borderLeft;
                    piece.borderRight = source.borderRight;
                    piece.paddingLeft = source.paddingLeft;
                    piece.paddingRight = source.paddingRight;
                    // The top border and padding go only on the first piece and the bottom ones
                    // only on the last, so the cut edges in between are drawn open.
                    piece.borderTop = part == 0 ? source.borderTop : null;
                    piece.paddingTop = part == 0 ? source.paddingTop : 0;
                    piece.borderBottom = part == numPages - 1 ? source.borderBottom : null;
                    piece.paddingBottom = part == numPages - 1 ? source.paddingBottom : 0;
                    piece.blocks.AddAll(grids.Get(index).Get(part));
                    // Also runs for pieces whose page list is empty.
                    this.EnsureTrailingParagraph(piece);
                    tallest = Math.Max(tallest, this.CellVerticalInset(piece));
                    wordRow.cells.Add(piece);
                }
                // The height is the page span minus the largest vertical inset of any cell,
                // converted to twips and at least 1. For example, pageTop 100, pageBottom 400 and
                // tallest 20 give ToTwips(280).
                wordRow.height = Math.Max(1, this.ToTwips(pageBottom - pageTop - tallest));
                table.rows.Add(wordRow);
                // The last piece stays open in table and is returned.
                if (part >= numPages - 1) {
                    continue;
                }
                int nextPage = pageStart + part + 1;
                // In the body, pending blocks are placed before the table, and a 0.75 spacer
                // paragraph moves the flow onto the next page. Other frames append the table
                // directly and jump to the page.
                if (frame.body) {
                    this.AddTableAfterPending(frame, table);
                    WordModel.Paragraph spacer = this.CreateSpacerParagraph(0.75f);
                    this.AdvanceToPage(frame, this.segmentPages.Get(nextPage).GetContentTop(), (WordModel.Block) spacer);
                    this.FrameBlocks(frame).Add(spacer);
                } else {
                    frame.out_.Add(table);
                    MoveToPage(frame, nextPage);
                }
                // The next page's piece goes into a new table with the template's layout and no
                // rows.
                table = CopyTableLayout(template);
            }
            return table;
        }

        /// <summary>
        /// Returns the largest bottom padding plus top border among the TABLE_CELL children. Cells
        /// that span more than one row also add their top padding. For example, rowSpan 2 with
        /// padding top 3, padding bottom 4 and border top 1 gives 8. Children that are not cells
        /// are ignored, and a row without cells gives 0.
        /// </summary>
        private static float RowCellGrowth(BlockBox blockBox) {
            float grow = 0f;
            foreach (Box child in blockBox.GetChildren()) {
                if (child is BlockBox cell && cell.kind.GetValueOrDefault() == BlockBox.Kind.TABLE_CELL) {
                    float downward = Math.Max(1, cell.rowSpan) > 1 ? child.padding.top : 0f;
                    grow = Math.Max(grow, downward + child.padding.bottom + child.border.top);
                }
            }
            return grow;
        }

        /// <summary>
        /// Pending blocks are moved ahead of the table and the pending list is cleared, so they are
        /// written only once. A page break on the table moves to the first pending block, so the
        /// break still comes before the whole group.
        /// </summary>
        private void AddTableAfterPending(Frame frame, WordModel.Table table) {
            List<WordModel.Block> sink = this.FrameBlocks(frame);
            if (frame.body && !this.pendingBlocks.IsEmpty()) {
                if (table.pageBreakBefore) {
                    (this.pendingBlocks.Get(0)).pageBreakBefore = true;
                    table.pageBreakBefore = false;
                }
                sink.AddAll(this.pendingBlocks);
                this.pendingBlocks.Clear();
            }
            sink.Add(table);
        }

        /// <summary>
        /// Copies the table-level layout, which is indent, spacing, column widths, borders, shading
        /// and direction. The rows and the page-break flag are not copied.
        /// </summary>
        private static WordModel.Table CopyTableLayout(WordModel.Table template) {
            WordModel.Table blank = new WordModel.Table();
            blank.indent = template.indent;
            blank.cellSpacing = template.cellSpacing;
            blank.columns.AddAll(template.columns);
            blank.borderTop = template.borderTop;
            blank.borderRight = template.borderRight;
            blank.borderBottom = template.borderBottom;
            blank.borderLeft = template.borderLeft;
            blank.shading = template.shading;
            blank.rtl = template.rtl;
            return blank;
        }

        /// <summary>
        /// Uses the same choice as the cell rendering in SplitRowAcrossPages: emit the line boxes
        /// if there are any, otherwise visit the children.
        /// </summary>
        private void EmitLinesOrVisit(BlockBox blockBox, Frame frame) {
            if (!blockBox.lines.IsEmpty()) {
                this.EmitBlockContent(blockBox, frame);
            } else {
                this.Visit(blockBox, frame, (ListMarkerPending) null);
            }
        }

        /// <summary>
        /// Walks up the parent chain only while the ancestors are BlockBoxes. It stops after
        /// checking the first TABLE ancestor, so no colour is taken from outside the table. The
        /// mask keeps the low 24 bits, which drops alpha. If no colour is found, the result is -1,
        /// which matches the "no shading" value tested in SplitRowAcrossPages.
        /// </summary>
        private static int AncestorBackgroundRgb(BlockBox blockBox) {
            for (Box ancestor = blockBox.parent; ancestor != null; ancestor = ancestor.parent) {
                if (!(ancestor is BlockBox block)) {
                    break;
                }
                if (block.style != null && HasBackgroundColor(block.style)) {
                    return block.style.Color(baa.bgq.aar()).GetRGB() & 16777215;
                }
                if (block.kind.GetValueOrDefault() == BlockBox.Kind.TABLE) {
                    break;
                }
            }
            return -1;
        }

        /// <summary>
        /// Collects the rows depth first in child order, going down only through TABLE_ROW_GROUP
        /// boxes. Rows nested under other kinds of boxes are not found, and the search does not go
        /// inside rows.
        /// </summary>
        private static void CollectRows(Box box, List<BlockBox> rows) {
            foreach (Box child in box.GetChildren()) {
                if (child is BlockBox block) {
                    if (block.kind.GetValueOrDefault() == BlockBox.Kind.TABLE_ROW) {
                        rows.Add(block);
                    } else if (block.kind.GetValueOrDefault() == BlockBox.Kind.TABLE_ROW_GROUP) {
                        CollectRows(block, rows);
                    }
                }
            }
        }

        /// <summary>
        /// Returns columnCount + 1 x positions. The first cell to reach an edge sets it: the cell's
        /// left border minus half the spacing for its start edge, and its right border plus half
        /// the spacing for its end edge. Edges that no cell reaches are filled in afterwards.
        /// </summary>
        private static float[] ColumnEdges(BlockBox tableBox, List<BlockBox> cells, int columnCount, float spacing) {
            float[] edges = new float[columnCount + 1];
            bool[] known = new bool[columnCount + 1];
            float half = spacing / 2f;
            foreach (BlockBox cell in cells) {
                int start = cell.columnIndex;
                int end = Math.Min(columnCount, cell.columnIndex + Math.Max(1, cell.colSpan));
                if (!known[start]) {
                    edges[start] = cell.BorderLeft() - half;
                    known[start] = true;
                }
                if (!known[end]) {
                    edges[end] = cell.BorderLeft() + cell.BorderWidth() + half;
                    known[end] = true;
                }
            }
            // With spacing, or when no cell reaches an outer edge, the outer edges are taken from
            // the table's border box instead.
            if (spacing > 0f || !known[0]) {
                edges[0] = tableBox.BorderLeft();
                known[0] = true;
            }
            if (spacing > 0f || !known[columnCount]) {
                edges[columnCount] = tableBox.BorderLeft() + tableBox.BorderWidth();
                known[columnCount] = true;
            }
            // Unknown inner edges are spread evenly between their known neighbours. With edges[1] =
            // 0 and edges[4] = 90, this gives edges[2] = 0 + 90/3 = 30 and then edges[3] = 30 + 60/2 =
            // 60. The inner loop always stops, because edges[columnCount] is known by this point.
            for (int edge = 1; edge < columnCount; edge++) {
                if (!known[edge]) {
                    int next = edge + 1;
                    while (!known[next]) {
                        next++;
                    }
                    edges[edge] = edges[edge - 1] + ((edges[next] - edges[edge - 1]) / ((float) ((next - edge) + 1)));
                    known[edge] = true;
                }
            }
            // Each column is kept at least 1 wide by pushing later edges right; for example, edges
            // 0 and 0.5 become 0 and 1. The last edge can then lie past the table's right border.
            for (int edge = 1; edge <= columnCount; edge++) {
                if (edges[edge] < edges[edge - 1] + 1f) {
                    edges[edge] = edges[edge - 1] + 1f;
                }
            }
            return edges;
        }

        /// <summary>
        /// Scales the page to the output resolution by dividing by effectiveTwipsPerPx / baseTwipsPerPx. When the ratio is
        /// within 0.0001 of 1, the page's own size is returned. Otherwise the result is cached per
        /// page. The bottom margin is whatever height is left after the top margin and content, and
        /// is never negative.
        /// </summary>
        private PageSize ScaledPageSize(Page page) {
            var original = page.GetSize();
            float scale = effectiveTwipsPerPx / baseTwipsPerPx;
            if (Math.Abs(scale - 1f) < 0.0001f) {
                return original;
            }
            // The cache is keyed by the Page object, so each page's scaled size is computed once.
            var cached = pageSizeCache.Get(page);
            if (cached == null) {
                // For example, scale 2 turns a width of 1000 into 500.
                float width = original.GetWidth() / scale;
                float height = original.GetHeight() / scale;
                float marginTop = original.GetMarginTop() / scale;
                // For example, a scaled height of 500, a top margin of 50 and a scaled content
                // height of 400 leave a bottom margin of 50.
                cached = new PageSize(width, height, marginTop, original.GetMarginRight() / scale,
                    Math.Max(0f, height - marginTop - original.GetContentHeight() / scale), original.GetMarginLeft() / scale);
                pageSizeCache.Put(page, cached);
            }
            return cached;
        }

        /// <summary>
        /// For example, a length of 10 at 15 twips per px gives 150.
        /// </summary>
        private int ToTwips(float length) {
            return JMath.Round(length * effectiveTwipsPerPx);
        }

        /// <summary>
        /// Output size is rounded at one tenth of the scaled value, with a floor of 2. For example,
        /// with effectiveTwipsPerPx at 1, a size of 12 gives round(1.2) = 1, which is raised to 2.
        /// </summary>
        private int ToHalfPoints(float size) {
            return Math.Max(2, JMath.Round(size * effectiveTwipsPerPx / 10f));
        }
        /// <summary>
        /// Keeps the builder and the block so that the border-box image can be painted later by
        /// Paint.
        /// </summary>
        private sealed class BorderBoxCapture {
            public WordModelBuilder builder;
            public BlockBox block;

            internal WordModel.Image Paint()
            {
                return builder.BorderBoxImage(block);
            }
        }
        /// <summary>
        /// The state shared by SliceCapture and WholeCapture: which box to paint and its transform,
        /// which may be null.
        /// </summary>
        private sealed class BoxCapture {
            public WordModelBuilder builder;
            public Box box;
            public AffineTransform transform;
        }
        /// <summary>
        /// Paints only the sliceRect part of the captured box.
        /// </summary>
        private sealed class SliceCapture {
            public Rectangle2D sliceRect;
            public BoxCapture capture;

            internal WordModel.Image Paint()
            {
                return capture.builder.SnapshotClipped(capture.box, sliceRect);
            }
        }
        /// <summary>
        /// Paints the whole captured rect, choosing the clipped or cropped snapshot according to
        /// the transform and isTable.
        /// </summary>
        private sealed class WholeCapture {
            public bool isTable;
            public Rectangle2D rect;
            public BoxCapture capture;

            internal WordModel.Image Paint()
            {
                // The first path is used when there is no transform or when the box is a table. Otherwise
                // the transformed path is used.
                if (capture.transform == null || isTable) {
                    return capture.builder.SnapshotClipped(capture.box, rect);
                }
                return capture.builder.SnapshotCropped(capture.box, rect);
            }
        }

        /// <summary>
        /// A null colour or one with zero alpha gives defaultRgb; otherwise the colour's RGB is
        /// returned without its alpha byte.
        /// </summary>
        private static int RgbOrDefault(Color color, int defaultRgb) {
            if (color == null || color.GetAlpha() == 0) {
                return defaultRgb;
            }
            return color.GetRGB() & 16777215;
        }

        /// <summary>
        /// Single characters from the Unicode private-use area, which ordinary text rarely
        /// contains.
        /// </summary>
        private static readonly string PageNumberMarker = JString.ValueOf('\uE000');
        private static readonly string PageCountMarker = JString.ValueOf('\uE001');
        private static readonly Pattern GradientColorPattern = Pattern.Compile(baa.bgq.ahv());
        /// <summary>
        /// Built once, when the class is loaded; lookups in the set compare strings by equality.
        /// </summary>
        private static readonly Set<string> FormControlInputTypes = new HashSet<string>(
            Arrays.AsList(new string[] { baa.bgq.KF(), baa.bgq.ahW(), baa.bgq.ahw(),
                baa.bgq.hl(), baa.bgq.ahX(), baa.bgq.ahx(),
                baa.bgq.ahY(), baa.bgq.qe(), baa.bgq.ahy(),
                baa.bgq.ahZ(), baa.bgq.ahz(), baa.bgq.aIA() }));
        /// <summary>
        /// U+00A0, the no-break space.
        /// </summary>
        private static readonly string NoBreakSpace = JString.ValueOf('\u00A0');
        private static readonly int[][] CodePageBits = new int[][] { new int[2], new int[] {1, 238}, new int[] {2, 204}, new int[] {3, 161}, new int[] {4, 162}, new int[] {5, 177}, new int[] {6, 178}, new int[] {7, 186}, new int[] {8, 163}, new int[] {16, 222}, new int[] {17, 128}, new int[] {18, 134}, new int[] {19, 129}, new int[] {20, 136}, new int[] {21, 130} };
        /// <summary>
        /// Built with no message and no cause.
        /// </summary>
        public sealed class Terminated : RuntimeException {
            internal const long A = 1L;
            public Terminated() : base((string)null, (System.Exception)null, false, false)
            {
            }
        }
        /// <summary>
        /// The block region currently receiving output together with the page geometry that bounds it.
        /// </summary>
        public sealed class Frame {
            public readonly float left;
            public readonly float right;
            /// <summary>
            /// NaN until a caller sets it, as SplitRowAcrossPages does for the cell frame.
            /// </summary>
            public float clipRight;
            /// <summary>
            /// Starts at the top passed to the constructor.
            /// </summary>
            public float cursor;
            public readonly bool body;
            /// <summary>
            /// The list that receives blocks; page splitters replace it when the flow reaches a new
            /// page.
            /// </summary>
            public List<WordModel.Block> out_;
            public ListMarkerPending marker;
            public bool alignedStart;
            public PageSplitter splitter;
            /// <summary>
            /// -1 until a page is assigned; Anon_PageSplitter_8 reads -1 as page 0.
            /// </summary>
            public int page;

            public Frame(float left, float right, float top, bool body) {
                this.clipRight = float.NaN;
                this.page = -1;
                this.left = left;
                this.right = right;
                this.cursor = top;
                this.body = body;
            }
        }
        /// <summary>
        /// A list item's marker held back.
        /// </summary>
        public sealed class ListMarkerPending {
            public Box box;
        }
        /// <summary>
        /// The page-relative plan for one text box: its page rectangle, its rotation, its <c>dx</c> / <c>dy</c>
        /// glyph nudge and the pages it spans.
        /// </summary>
        public sealed class TextBoxPlan {
            public Rectangle2D.Float rect;
            public float rotation;
            public float dx;
            public float dy;
            public int firstPage;
            public int lastPage;
            public WordModel.Shape look;
            public bool table;
            public bool contentFrame;
            public AffineTransform regionTransform;
        }
        /// <summary>
        /// Reading order: the higher top edge comes first, and on a tie the box further left comes
        /// first. Boxes at the same top and left compare as 0.
        /// </summary>
        public sealed class Anon_Comparator_1 : Comparator<Box> {
            public readonly WordModelBuilder outer__;
            public Anon_Comparator_1(WordModelBuilder outer__) { this.outer__ = outer__; }
            public int Compare(Box a, Box b) {
                int rows = JFloat.Compare(a.BorderTop(), b.BorderTop());
                if (rows != 0) {
                    return rows;
                }
                return JFloat.Compare(a.BorderLeft(), b.BorderLeft());
            }
        }
        /// <summary>
        /// Compares top edges only, so boxes on the same line compare as 0.
        /// </summary>
        public sealed class Anon_Comparator_2 : Comparator<Box> {
            public readonly WordModelBuilder outer__;
            public Anon_Comparator_2(WordModelBuilder outer__) { this.outer__ = outer__; }
            public int Compare(Box a, Box b) { return JFloat.Compare(a.BorderTop(), b.BorderTop()); }
        }
        /// <summary>
        /// Orders boxes by their border-box left edge.
        /// </summary>
        public sealed class Anon_Comparator_3 : Comparator<Box> {
            public Anon_Comparator_3() { }
            public int Compare(Box a, Box b) { return JFloat.Compare(a.BorderLeft(), b.BorderLeft()); }
        }
        /// <summary>
        /// Orders by left edge in the same way as Anon_Comparator_3, but also holds the builder.
        /// </summary>
        public sealed class Anon_Comparator_4 : Comparator<Box> {
            public readonly WordModelBuilder outer__;
            public Anon_Comparator_4(WordModelBuilder outer__) { this.outer__ = outer__; }
            public int Compare(Box a, Box b) { return JFloat.Compare(a.BorderLeft(), b.BorderLeft()); }
        }
        /// <summary>
        /// Each page has its own single-row table. Blocks go to the given column's cell in the
        /// table at index pg - firstPage, clamped, so pages past the end land in the last table.
        /// </summary>
        public sealed class Anon_PageSplitter_5 : PageSplitter {
            public readonly WordModelBuilder outer__;
            public readonly List<WordModel.Table> tables;
            public readonly int firstPage;
            public readonly Frame inner;
            public readonly int column;
            public Anon_PageSplitter_5(WordModelBuilder outer__, List<WordModel.Table> tables, int firstPage, Frame inner, int column) { this.outer__ = outer__; this.tables = tables; this.firstPage = firstPage; this.inner = inner; this.column = column; }
            public void ToPage(int pg) {
                int index = Math.Min(tables.Size() - 1, Math.Max(0, pg - firstPage));
                inner.out_ = (tables.Get(index)).rows.Get(0).cells.Get(column).blocks;
            }
        }
        /// <summary>
        /// Works like Anon_PageSplitter_9, but clamps to the list's actual size.
        /// </summary>
        public sealed class Anon_PageSplitter_6 : PageSplitter {
            public readonly WordModelBuilder outer__;
            public readonly Frame inner;
            public readonly List<List<WordModel.Block>> perPage;
            public readonly int first;
            public Anon_PageSplitter_6(WordModelBuilder outer__, Frame inner, List<List<WordModel.Block>> perPage, int first) { this.outer__ = outer__; this.inner = inner; this.perPage = perPage; this.first = first; }
            public void ToPage(int pg) {
                inner.out_ = perPage.Get(Math.Max(0, Math.Min(perPage.Size() - 1, pg - first)));
            }
        }
        /// <summary>
        /// Compares glyphs by their y position, or by their logical order when byLogical is set.
        /// </summary>
        public sealed class Anon_Comparator_7 : Comparator<VerticalGlyph> {
            public readonly WordModelBuilder outer__;
            public readonly bool byLogical;
            public Anon_Comparator_7(WordModelBuilder outer__, bool byLogical) { this.outer__ = outer__; this.byLogical = byLogical; }
            public int Compare(VerticalGlyph a, VerticalGlyph c) {
                if (!byLogical) {
                    return JFloat.Compare(a.y, c.y);
                }
                return JInteger.Compare(a.logical, c.logical);
            }
        }
        /// <summary>
        /// Runs when the flow reaches page pg. It closes the current piece with no bottom border or
        /// padding, hands its table to the frame and starts a one-row table copy on pg with no top
        /// border. The one-element arrays hold the current table, row, cell and piece top, so the
        /// code that created the splitter sees each replacement.
        /// </summary>
        public sealed class Anon_PageSplitter_8 : PageSplitter {
            public readonly WordModelBuilder outer__;
            public readonly Frame inner;
            public readonly WordModel.Cell[] cell;
            public readonly WordModel.Row[] row;
            public readonly bool canvasBox;
            public readonly float[] pieceTop;
            public readonly Frame frame;
            public readonly WordModel.Table[] t;
            public readonly BlockBox b;
            public readonly bool markerCell;
            public readonly int markerWidth;
            public Anon_PageSplitter_8(WordModelBuilder outer__, Frame inner, WordModel.Cell[] cell, WordModel.Row[] row, bool canvasBox, float[] pieceTop, Frame frame, WordModel.Table[] t, BlockBox b, bool markerCell, int markerWidth) { this.outer__ = outer__; this.inner = inner; this.cell = cell; this.row = row; this.canvasBox = canvasBox; this.pieceTop = pieceTop; this.frame = frame; this.t = t; this.b = b; this.markerCell = markerCell; this.markerWidth = markerWidth; }
            public void ToPage(int pg) {
                Page page = outer__.segmentPages.Get(Math.Max(0, inner.page));
                cell[0].borderBottom = null;
                cell[0].paddingBottom = 0;
                // The closing piece fills from pieceTop to the page's fill bottom, minus the
                // cell's vertical inset. For example, a bottom of 700, pieceTop 200 and an inset
                // of 10 give ToTwips(490), and the result is at least 1.
                row[0].height = Math.Max(1, outer__.ToTwips(WordModelBuilder.PageFillBottom(page, canvasBox) - pieceTop[0] - outer__.CellVerticalInset(cell[0])));
                outer__.EnsureTrailingParagraph(cell[0]);
                WordModel.Paragraph spacer = outer__.CreateSpacerParagraph(0.75f);
                if (frame.body) {
                    outer__.AddTableAfterPending(frame, t[0]);
                    outer__.AdvanceToPage(frame, (outer__.segmentPages.Get(pg)).GetContentTop(), (WordModel.Block) spacer);
                    outer__.FrameBlocks(frame).Add(spacer);
                } else {
                    frame.out_.Add(t[0]);
                    WordModelBuilder.MoveToPage(frame, pg);
                }
                WordModel.Table copy = WordModelBuilder.CopyTableLayout(t[0]);
                copy.indent = (t[0]).indent;
                WordModel.Row r = new WordModel.Row();
                WordModel.Cell c = new WordModel.Cell();
                c.width = cell[0].width;
                outer__.ApplyCellStyle(b, c);
                // Canvas boxes get no shading on their continued cells.
                if (canvasBox) {
                    c.shading = -1;
                }
                c.borderTop = null;
                c.paddingTop = 0;
                // When the row carries a marker column, a blank cell markerWidth wide is added
                // before the content cell, so the columns stay aligned on every page.
                if (markerCell) {
                    WordModel.Cell m = new WordModel.Cell();
                    m.width = markerWidth;
                    outer__.EnsureTrailingParagraph(m);
                    r.cells.Add(m);
                }
                r.cells.Add(c);
                copy.rows.Add(r);
                t[0] = copy;
                row[0] = r;
                cell[0] = c;
                inner.out_ = (c).blocks;
                // The new piece starts at the content top of page pg.
                pieceTop[0] = (outer__.segmentPages.Get(pg)).GetContentTop();
            }
        }
        /// <summary>
        /// A block inside the cell lands on the column of paragraphs that was current when that page's
        /// fragment was cut.
        /// </summary>
        public sealed class Anon_PageSplitter_9 : PageSplitter {
            public readonly WordModelBuilder outer__;
            public readonly Frame inner;
            public readonly List<List<WordModel.Block>> perPage;
            public readonly int n;
            public readonly int first;
            public Anon_PageSplitter_9(WordModelBuilder outer__, Frame inner, List<List<WordModel.Block>> perPage, int n, int first) { this.outer__ = outer__; this.inner = inner; this.perPage = perPage; this.n = n; this.first = first; }
            public void ToPage(int pg) {
                // Clamped to 0..n-1 rather than to the list's size. For example, first 3, n 2 and
                // pg 7 give index 1.
                inner.out_ = perPage.Get(Math.Max(0, Math.Min(n - 1, pg - first)));
            }
        }
        /// <summary>
        /// Tell a splitter which page a flow has reached, so that the blocks that follow open there.
        /// </summary>
        public interface PageSplitter {
            void ToPage(int page);
        }
    }
}
