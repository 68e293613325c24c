/*
 * Builds, measures, paginates and paints an HTML table box whose children are captions, one header
 * row group, body row groups, one footer row group and column groups. AddChild sorts each incoming
 * renderer into thead, the body list or tfoot, and wraps loose rows, cells and columns in
 * anonymous sections or column groups; EndOfTable then renumbers rows and trims the trailing row.
 * Widths come from a fixed or automatic table layout object through ComputePreferredLogicalWidths
 * and AdjustTableBorders. Layout stacks the sections in thead, body, tfoot order with vertical
 * border spacing, and captions add to the height. Page-break search, page-break alignment,
 * DoesNotPrintToPage and Render walk the sections in that same order inside nested
 * EnterContainer/ExitContainer calls on the shared context, and every return path has to leave
 * those calls balanced.
 */
using System;
using RallaLix.Engine.Html.Doc.Css;
using RallaLix.Awt;
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Parser;
using RallaLix.Java.Lang;
using RallaLix.Java.Text;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Doc.Render
{
    using Decimal = System.Decimal;
    using Double = System.Double;
    using Float = System.Single;
    using Integer = System.Int32;
    using IntPtr = System.IntPtr;
    using Long = System.Int64;

    /// <summary>
    /// Table box renderer: it owns the section, caption and column-group children, caches preferred
    /// widths and column positions, and turns collapsed borders into extra margin space that every
    /// width setter takes into account.
    /// </summary>
    public class TableRenderer : BoxRenderer, InlineItem
    {
        /// <summary>
        /// Visible captions in insertion order, created on the first one. AddChild drops captions
        /// whose visibility is hidden. BelowTable decides whether a caption is laid out and drawn
        /// above or below the table body.
        /// </summary>
        private ArrayList<TableCaptionRenderer> captionRenderers;

        /// <summary>
        /// The header row group. Only one is kept: when a second header group arrives, AddChild
        /// returns this section instead of storing the new one. A section built for loose header
        /// rows or TH cells can also become thead.
        /// </summary>
        public TableSectionRenderer thead;

        /// <summary>
        /// Body sections in document order, null until the first one arrives. Anonymous sections
        /// built for loose rows, cells and nested tables are appended here too.
        /// </summary>
        private ArrayList<TableSectionRenderer> sectionRenderers;

        /// <summary>
        /// The footer row group. A later footer group replaces an earlier one. It is always laid
        /// out, paginated and rendered after every body section, wherever it appeared in the
        /// source.
        /// </summary>
        private TableSectionRenderer tfoot;

        /// <summary>
        /// Anonymous section that collects loose rows and cells. AddChild sets it back to null
        /// whenever an explicit section arrives, so loose rows that follow get a fresh section.
        /// </summary>
        private TableSectionRenderer currentSection;

        /// <summary>
        /// Column groups in insertion order. RecalcCols, NumLogicalCols and GetEffectiveColumn read
        /// columns from these groups.
        /// </summary>
        private ArrayList<TableColgroupRenderer> colgroupRenderers;

        /// <summary>
        /// Implicit group that collects loose column renderers. It is cleared when an explicit
        /// column group arrives, so later loose columns open a new implicit group.
        /// </summary>
        private TableColgroupRenderer currentColgroup;

        /// <summary>
        /// Chosen once in the constructor. It computes intrinsic column widths, performs column
        /// layout and supplies ScaledWidthFromPercentColumns.
        /// </summary>
        private TableLayout tableLayout;

        /// <summary>
        /// Width left for the columns: the outer width minus margins, borders, padding, spacing and
        /// collapsed extra space. SetWidth, SetContentWidth, SetOuterWidth and the ExpandMargin
        /// methods recompute it.
        /// </summary>
        public int tableNettoWidth;

        /// <summary>
        /// Preferred maximum width. short.MinValue in both preferred widths means "not computed
        /// yet", and GetMaxWidth/GetMinWidth then compute both lazily.
        /// </summary>
        public int maxPrefWidth;

        public int minPrefWidth;

        /// <summary>
        /// Outer height of the captions placed above the table. It shifts the table offset down and
        /// adds to GetOuterHeight.
        /// </summary>
        private int heightCorrection = 0;

        /// <summary>
        /// Outer height of the captions placed below the table. It adds to GetOuterHeight and is
        /// subtracted again to find where the captions below start.
        /// </summary>
        private int heigthCorrectionForOverflow = 0;

        /// <summary>
        /// Read once from the element's own border-collapse value. It switches spacing to zero,
        /// padding to zero and the half-border arithmetic used in the extent and offset methods.
        /// </summary>
        private bool collapseBorders = false;

        /// <summary>
        /// Extra left space that collapsed cell borders need outside the table. It only grows,
        /// through ExpandMarginLeft, and enters the width, extent and offset formulas.
        /// </summary>
        protected internal int collapsedBorderExtraSpaceLeft;

        protected internal int collapsedBorderExtraSpaceRight;

        protected internal int collapsedBorderExtraSpaceTop;

        protected internal int collapsedBorderExtraSpaceBottom;

        /// <summary>
        /// Column edge positions rounded to whole units. It has one more entry than the effective
        /// column count, so the last entry is the right edge of the last column that Layout turns
        /// into the content width.
        /// </summary>
        public int[] columnPos;

        /// <summary>
        /// Flat list of columns taken from all column groups, rebuilt by RecalcCols.
        /// </summary>
        public Vector<TableRenderer.ColumnStruct> columns;

        /// <summary>
        /// Cached sum of the column spans. -1 marks it stale, and NumEffectiveCols recomputes it on
        /// the next call.
        /// </summary>
        public int numEffCols = -1;

        /// <summary>
        /// Horizontal position set through SetX. DoesNotPrintToPage and Render use it as the x of
        /// the outermost container they enter.
        /// </summary>
        private Single x = 0;

        /// <summary>
        /// Cached total row count. 0 means "count again", so a table without rows is recounted on
        /// every call.
        /// </summary>
        private int rowsnumber = 0;

        /// <summary>
        /// Cached first row outside thead, filled by GetFirstNonHeaderRow. No shown code clears it
        /// once it is set.
        /// </summary>
        private RallaLix.Engine.Html.Doc.Render.TableRowRenderer firstNonHeaderRow;

        /// <summary>
        /// Available width of the last layout pass. It starts at a large negative value, and
        /// ForgetLastLayout writes that value back, so the skip test in Layout fails on the next
        /// call.
        /// </summary>
        public Single lastRelayoutBase = -16384*10.0f;

        /// <summary>
        /// Phase of the last layout pass, compared together with lastRelayoutBase to skip a
        /// repeated pass.
        /// </summary>
        private Renderer.ReflowPhase? laststep;

        public TableRenderer(Element element)
            : base(element)
        {
            // Both preferred widths start at the "not computed" marker, so the first GetMinWidth
            // or GetMaxWidth call computes them.
            maxPrefWidth = short.MinValue;
            minPrefWidth = short.MinValue;
            // The fixed layout is used only when the element's own table-layout is fixed and its
            // width is not auto. A fixed table-layout on an auto-width table falls back to the
            // automatic layout.
            if (CSSName.FIXED == element.Style().GetOwnAttribute(CssConstants.TABLE_LAYOUT) && !this.GetWidthObj().IsAuto())
            {
                tableLayout = new FixedTableLayout(this);
            }
            else
            {
                tableLayout = new AutoTableLayout(this);
            }
            // Only the element's own border-collapse value is read here; an inherited value is not
            // consulted.
            collapseBorders = CSSName.COLLAPSE == element.Style().GetOwnAttribute(CSSName.BORDER_COLLAPSE);
        }

        /// <summary>
        /// True when the constructor chose the fixed layout object.
        /// </summary>
        public virtual bool HasFixedLayout()
        {
            return tableLayout is FixedTableLayout;
        }

        public override void ResetLayout()
        {
            // Resetting the layout only clears the cached widths through Cleanup; sections and
            // columns stay as they are.
            Cleanup();
        }

        public override void ResetMinWidth()
        {
            // Passes the reset down to every section, thead first and tfoot last.
            Iterator<TableSectionRenderer> iter = Sections().Iterator();
            while (iter.HasNext())
            {
                iter.Next().ResetMinWidth();
            }
        }

        /// <summary>
        /// Returns the lowest bottom edge of absolutely positioned content among the sections, or 0
        /// when there is none or the table has no sections.
        /// </summary>
        public override int GetAbsPositionedBottomEdge()
        {
            if (NoAbsPositioned())
            {
                return 0;
            }
            int absHeight = 0;
            Iterator<TableSectionRenderer> iter = Sections().Iterator();
            while (iter.HasNext())
            {
                absHeight = Math.Max(absHeight, iter.Next().GetAbsPositionedBottomEdge());
            }
            return absHeight;
        }

        public override void Cleanup()
        {
            // Restores the "not computed" markers, so the next GetMinWidth or GetMaxWidth call
            // measures the table again.
            tableNettoWidth = 0;
            maxPrefWidth = short.MinValue;
            minPrefWidth = short.MinValue;
        }

        /// <summary>
        /// Returns the renderer that actually received the child, which may be an existing thead,
        /// an anonymous section or an implicit column group, or null when the child is rejected.
        /// Renderers of any other type fall through every case and are returned as passed in,
        /// without being attached.
        /// </summary>
        public override Renderer AddChild(Renderer renderer)
        {
            // Null children and children whose display is none are rejected before any type test.
            if (renderer == null || renderer.element.GetDisplayType() == CSSName.NONE)
            {
                return null;
            }
            else
            {
                if (renderer is TableCaptionRenderer)
                {
                    // Hidden captions are neither stored nor given this table as parent, but the
                    // renderer itself is still returned.
                    if (renderer.element.Style().GetAttribute(CSSName.VISIBILITY) != CSSName.HIDDEN)
                    {
                        if (captionRenderers == null)
                        {
                            captionRenderers = new ArrayList<TableCaptionRenderer>();
                        }
                        captionRenderers.Add((TableCaptionRenderer)renderer);
                        renderer.SetParent(this);
                    }
                }
                else
                {
                    if (renderer is TableSectionRenderer)
                    {
                        // A second header group is not kept. The existing thead is returned, so
                        // the caller adds the new group's rows into it.
                        if (thead != null && renderer.GetElement().GetDisplayType() == CSSName.TABLE_HEADER_GROUP)
                        {
                            // If we have already a thead, than we insert these rows just into it
                            renderer = (TableSectionRenderer)thead;
                        }
                        else
                        {
                            TableSectionRenderer ts = (TableSectionRenderer)renderer;
                            // The new section numbers its rows after all rows counted so far. For
                            // example, with a 2-row thead and a 3-row body the next section starts
                            // at 5. FixRowNumbers redoes the numbering at the end of the table.
                            ts.SetFirstRowno(RecalcRowsNumber());
                            ts.SetParent(this);
                            if (ts.GetElement().GetDisplayType() == CSSName.TABLE_HEADER_GROUP)
                            {
                                thead = ts;
                            }
                            else
                            {
                                if (ts.GetElement().GetDisplayType() == CSSName.TABLE_FOOTER_GROUP)
                                {
                                    tfoot = ts;
                                }
                                else
                                {
                                    if (sectionRenderers == null)
                                    {
                                        sectionRenderers = new ArrayList<TableSectionRenderer>();
                                    }
                                    sectionRenderers.Add(ts);
                                }
                            }
                            // An explicit section ends the current anonymous one, so a loose row
                            // that follows starts a new section.
                            currentSection = null;
                        }
                    }
                    else
                    {
                        if (renderer is TableRowRenderer)
                        {
                            // Whether the loose row holds header cells decides whether a new
                            // anonymous section becomes thead or a body section.
                            bool h = ((TableRowRenderer)renderer).HasHeaderCells();
                            if (currentSection == null)
                            {
                                CreateNewSection();
                                if (h)
                                {
                                    thead = currentSection;
                                }
                                else
                                {
                                    if (sectionRenderers == null)
                                    {
                                        sectionRenderers = new ArrayList<TableSectionRenderer>();
                                    }
                                    sectionRenderers.Add(currentSection);
                                }
                            }
                            else
                            {
                                // A current section exists but no body list does, so the current
                                // section is acting as thead. A normal row therefore opens a
                                // separate body section. For example, a loose header row followed
                                // by a plain row yields a thead section and a body section.
                                if (sectionRenderers == null && !h)
                                {
                                    sectionRenderers = new ArrayList<TableSectionRenderer>(); // tbody items needs a separate internal tbody element
                                    CreateNewSection();
                                    sectionRenderers.Add(currentSection);
                                }
                                else
                                {
                                    // A header row while neither a body nor a thead exists turns a
                                    // fresh anonymous section into thead.
                                    if (sectionRenderers == null && thead == null && h)
                                    {
                                        CreateNewSection();
                                        thead = currentSection;
                                    }
                                }
                            }
                            // The row itself is added to the chosen section, and that section's
                            // result is returned.
                            renderer = currentSection.AddChild(renderer);
                        }
                        else
                        {
                            if (renderer is TableCellRenderer || renderer is PageBreakRenderer)
                            {
                                Renderer r = renderer;
                                if (currentSection == null)
                                {
                                    // A loose TH cell joins an existing thead; any other loose
                                    // cell or page break gets a new anonymous section.
                                    if (r.GetElement().GetTag() == HtmlConstants.TH && thead != null)
                                    {
                                        currentSection = (TableSectionRenderer)thead;
                                    }
                                    else
                                    {
                                        CreateNewSection();
                                    }
                                    // The section holding a loose TH becomes thead. If thead
                                    // already existed this assigns the same section again;
                                    // otherwise the new section becomes thead.
                                    if (r.GetElement().GetTag() == HtmlConstants.TH)
                                    {
                                        thead = currentSection;
                                    }
                                    else
                                    {
                                        if (sectionRenderers == null)
                                        {
                                            sectionRenderers = new ArrayList<TableSectionRenderer>();
                                        }
                                        sectionRenderers.Add(currentSection);
                                    }
                                }
                                renderer = currentSection.AddChild(renderer);
                            }
                            else
                            {
                                if (renderer is TableRenderer)
                                {
                                    // A nested table in a loose position is wrapped in an
                                    // anonymous body section, like a loose cell.
                                    if (currentSection == null)
                                    {
                                        CreateNewSection();
                                        if (sectionRenderers == null)
                                        {
                                            sectionRenderers = new ArrayList<TableSectionRenderer>();
                                        }
                                        sectionRenderers.Add(currentSection);
                                    }
                                    renderer = currentSection.AddChild(renderer);
                                }
                                else
                                {
                                    // Block and content renderers are not table parts and are
                                    // rejected with null.
                                    if (renderer is BlockRenderer || renderer is ContentRenderer)
                                    {
                                        // Not a table item
                                        return null;
                                    }
                                    else
                                    {
                                        if (renderer is TableColgroupRenderer)
                                        {
                                            TableColgroupRenderer cg = (TableColgroupRenderer)renderer;
                                            cg.SetParent(this);
                                            if (colgroupRenderers == null)
                                            {
                                                colgroupRenderers = new ArrayList<TableColgroupRenderer>();
                                            }
                                            colgroupRenderers.Add(cg);
                                            // An explicit group ends the implicit group, so later
                                            // loose columns go into a new group after it.
                                            currentColgroup = null;
                                        }
                                        else
                                        {
                                            if (renderer is TableColumnRenderer)
                                            {
                                                TableColumnRenderer cr = (TableColumnRenderer)renderer;
                                                if (colgroupRenderers == null)
                                                {
                                                    colgroupRenderers = new ArrayList<TableColgroupRenderer>();
                                                }
                                                // Loose columns are gathered into one implicit group
                                                // until the next explicit group arrives.
                                                if (currentColgroup == null)
                                                {
                                                    currentColgroup = new TableColgroupRenderer();
                                                    colgroupRenderers.Add(currentColgroup);
                                                    currentColgroup.SetParent(this);
                                                }
                                                renderer = currentColgroup.AddChild(cr);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return renderer;
        }

        /// <summary>
        /// Starts an anonymous section whose first row number follows every row counted so far.
        /// Callers decide whether it becomes thead or goes into the body list.
        /// </summary>
        public virtual void CreateNewSection()
        {
            currentSection = new TableSectionRenderer();
            currentSection.SetFirstRowno(RecalcRowsNumber());
            currentSection.SetParent(this);
        }

        /// <summary>
        /// Renumbers all rows consecutively across thead, the body sections and tfoot. For example,
        /// a thead with 2 rows and a body with 3 rows gives thead first row 0 (rows 0 and 1) and
        /// body first row 2 (rows 2 to 4). The cached row count is refreshed afterwards.
        /// </summary>
        private void FixRowNumbers()
        {
            int rownum = 0;
            foreach (TableSectionRenderer section in Sections())
            {
                section.SetFirstRowno(rownum);
                if (section.rows != null)
                {
                    foreach (TableRowRenderer trend in section.rows)
                    {
                        trend.SetRowno(rownum++);
                    }
                }
            }
            RecalcRowsNumber();
        }

        /// <summary>
        /// Called once the table is complete: renumbers rows, finds the last row, drops it when it
        /// has no cells, and calls EndOfRows on the row that is then last.
        /// </summary>
        public virtual void EndOfTable()
        {
            this.FixRowNumbers();
            TableRowRenderer lastRow = null;
            TableSectionRenderer lastSection = null;
            // The last row is searched first in tfoot, then in the last body section, then in
            // thead. An empty last body section falls through to thead even when earlier body
            // sections hold rows.
            if (tfoot != null)
            {
                lastSection = tfoot;
                lastRow = lastSection.LastRow();
            }
            if (lastRow == null && sectionRenderers != null)
            {
                lastSection = sectionRenderers.Get(sectionRenderers.Size() - 1);
                lastRow = lastSection.LastRow();
            }
            if (lastRow == null && thead != null)
            {
                lastSection = thead;
                lastRow = lastSection.LastRow();
            }
            // Is last row the dummy-row added by Jsoup?
            if (!IsTruelyEmpty(lastRow) && lastRow != null && lastSection != null)
            {
                if (lastRow.cells == null || lastRow.cells.Size() == 0)
                {
                    lastSection.RemoveLastRow();
                    lastRow = lastSection.LastRow();
                }
            }
            if (lastRow != null)
            {
                lastRow.EndOfRows();
            }
        }

        /// <summary>
        /// For the last row's section, clamps every primary cell's row span so that it ends at the
        /// table's last row, then shrinks the section grid to the section's row count. It returns
        /// true only for a null row and false otherwise.
        /// </summary>
        private bool IsTruelyEmpty(TableRowRenderer lastRow)
        {
            if (lastRow == null)
            {
                return true;
            }
            TableSectionRenderer lastSection = lastRow.Section();
            // Position of the row inside its own section, used to index the section grid.
            int rowsPos = ((lastRow).rowno - lastSection.firstRowNo);
            int rowsNumber = RecalcRowsNumber();
            // Only for rows with no cells and rows that are stretched over the number of rows
            for (int effectiveColNum = 0; effectiveColNum < NumEffectiveCols(); ++effectiveColNum)
            {
                TableSectionRenderer.CellStruct cell = lastSection.CellAt(rowsPos, effectiveColNum);
                TableCellRenderer cellRenderer = cell.PrimaryCell();
                if (cellRenderer != null && !cell.inColSpan)
                {
                    // The variable named rowspan holds the row number of the cell's own row. For
                    // example, with 5 rows a cell in row 3 spanning 4 rows reaches 7 > 5, so its
                    // span becomes max(1, 5 - 3) = 2.
                    int rowspan = ((TableRowRenderer)cellRenderer.GetParent()).rowno;
                    if (rowspan + cellRenderer.RowSpan() > rowsNumber)
                    {
                        cellRenderer.SetRowSpan(Math.Max(1, rowsNumber - rowspan));
                    }
                }
            }
            // Grid rows beyond the real rows, such as rows reserved for spans, are cut off here.
            if (lastSection.rows != null && lastSection.grid.Size() > lastSection.rows.Size())
            {
                lastSection.grid.SetSize(lastSection.rows.Size());
            }
            return false;
        }

        public virtual int AdjustContentBoxLogicalWidthForBoxSizing(int width)
        {
            // Removes borders and padding from a border-box width and never returns less than 0.
            return Math.Max(0, width - BordersAndPadding());
        }

        /// <summary>
        /// Computes the table's min and max preferred widths. The layout object supplies intrinsic
        /// column widths, then borders, padding and spacing are added, quirks are applied, and the
        /// result is clamped by fixed min-width and max-width. For example, intrinsic 100/300 plus
        /// 10 gives 110/310; a fixed min-width of 400 with 4 of borders and padding then lifts both
        /// to 396.
        /// </summary>
        public virtual void ComputePreferredLogicalWidths(float base_)
        {
            // Columns are rebuilt first, because the intrinsic width pass reads the current column
            // list.
            this.RecalcCols(true);
            LayoutLengths curli = tableLayout.ComputeIntrinsicLogicalWidths(base_);
            minPrefWidth = curli.Min();
            maxPrefWidth = curli.Max();
            // For separated borders this includes one horizontal spacing per column gap plus both
            // outer gaps.
            Float avl = BordersPaddingAndSpacing();
            minPrefWidth = (int)((minPrefWidth) + avl);
            maxPrefWidth = (int)((maxPrefWidth) + avl);
            curli = tableLayout.ApplyPreferredLogicalWidthQuirks(minPrefWidth, maxPrefWidth);
            minPrefWidth = curli.Min();
            maxPrefWidth = curli.Max();
            Style styles = element.Style();
            // min-width raises the preferred widths only when it is fixed and positive.
            if (styles.LogicalMinWidth().IsFixed() && styles.LogicalMinWidth().ComputeValue(availableWidth, element) > 0)
            {
                maxPrefWidth = Math.Max(maxPrefWidth, AdjustContentBoxLogicalWidthForBoxSizing(styles.LogicalMinWidth().ComputeIntValue(availableWidth, element)));
                minPrefWidth = Math.Max(minPrefWidth, AdjustContentBoxLogicalWidthForBoxSizing(styles.LogicalMinWidth().ComputeIntValue(availableWidth, element)));
            }
            // A fixed max-width lowers both preferred widths and can bring the max below what the
            // columns need.
            if (styles.LogicalMaxWidth().IsFixed())
            {
                maxPrefWidth = Math.Min(maxPrefWidth, AdjustContentBoxLogicalWidthForBoxSizing(styles.LogicalMaxWidth().ComputeIntValue(availableWidth, element)));
                minPrefWidth = Math.Min(minPrefWidth, AdjustContentBoxLogicalWidthForBoxSizing(styles.LogicalMaxWidth().ComputeIntValue(availableWidth, element)));
            }
        }

        /// <summary>
        /// Restores the start value of lastRelayoutBase, so the next Layout call cannot take the
        /// early exit.
        /// </summary>
        protected internal override void ForgetLastLayout()
        {
            lastRelayoutBase = -16384*10;
        }

        /// <summary>
        /// Returns the cached max width and computes both widths first when neither has been
        /// computed since the last reset.
        /// </summary>
        public override int GetMaxWidth(float base_)
        {
            if (maxPrefWidth == short.MinValue && minPrefWidth == short.MinValue)
            {
                ComputePreferredLogicalWidths(base_);
            }
            return maxPrefWidth;
        }

        public override int GetMinWidth(float base_)
        {
            if (maxPrefWidth == short.MinValue && minPrefWidth == short.MinValue)
            {
                ComputePreferredLogicalWidths(base_);
            }
            return minPrefWidth;
        }

        /// <summary>
        /// Adds margins and the collapsed-border extra space to the minimum width.
        /// </summary>
        public override int GetOuterMinWidth(float base_)
        {
            return GetMinWidth(base_) + MarginLeft() + MarginRight() + collapsedBorderExtraSpaceLeft + collapsedBorderExtraSpaceRight;
        }

        // We cannot stretch, if it does not fit and keep-together is not allowed
        // Therefore lets make this an isATable flag
        public override RStatus Layout(Renderer.ReflowPhase? phase)
        {
            // Lays out the table in the given phase: sizes the box, lays out the columns, stacks
            // thead, body sections and tfoot with vertical spacing, distributes spare height, lays
            // out captions and finalizes cell content. It returns a status carrying the needed
            // width when the table must stretch past the available width.
            Context context = GetContext();
            int vspacing = VBorderSpacing();
            context.TestTermination();
            availableWidth = (int)context.GetContainerWidth();
            // The Special phase throws away every cached width and recomputes column layouts from
            // the current netto width. The netto width is read before it is reset to 0.
            if (phase == Renderer.ReflowPhase.Special)
            {
                // Forget not chached resultes from minimal width calculation. Something  may changed.
                float nw = this.NettoWidth();
                maxPrefWidth = short.MinValue;
                minPrefWidth = short.MinValue;
                contentWidth = 0;
                outerWidth = 0;
                tableNettoWidth = 0;
                ResetMinWidth();
                tableLayout.ResetColumnLayouts();
                tableLayout.FullRecalc(nw);
            }
            else
            {
                // A repeated call with the same width and phase returns early, except in the
                // ApplyComputed and AlignPercentual phases, which always run again.
                if (availableWidth == lastRelayoutBase && laststep == phase && phase != Renderer.ReflowPhase.ApplyComputed && phase != Renderer.ReflowPhase.AlignPercentual)
                {
                    return RStatus.OK;
                }
            }
            laststep = phase;
            lastRelayoutBase = availableWidth;
            // Correct height if it does not fit on page
            height = 0;
            UpdateRelativeHeightCalculationBase(context);
            // The height limit includes the margins plus 1, less one spacing. For example, height
            // 200, margins 10 and 10, spacing 2 give a limit of 219, and height then becomes 204.
            int limitheight = height > 0 ? height + MarginTop() + MarginBottom() + 1 - vspacing : 0;
            if (height > 0)
            {
                height += (2 * vspacing);
            }
            this.RecalcCols(true);
            // Auto margins are counted as 0 while the width is computed;
            // AdjustTopLeftMarginDueToCollapsedBorders sets the real values at the end.
            if (((BlockElement)GetElement()).GetMargins().left.IsAuto())
            {
                computedLeftMargin = 0;
            }
            if (((BlockElement)GetElement()).GetMargins().right.IsAuto())
            {
                computedRightMargin = 0;
            }
            Single tablewidth = availableWidth;
            // A TOC element gets 2 less than the available width.
            Integer te = (int)tablewidth + (GetElement().GetTag() == HtmlConstants.TOC ? -2 : 0);
            AdjustTableBorders(te);
            offset = new LayoutPoint(HorizontalOffset(), VerticalOffset() + heightCorrection);
            // Intrinsic widths are computed again against the full available width before the
            // layout object places the columns.
            tableLayout.ComputeIntrinsicLogicalWidths(tablewidth);
            tableLayout.Layout(phase, context);
            // Sections are positioned relative to the table offset, so the header is laid out
            // inside that container.
            context.EnterContainer(offset);
            // Now update the vertical positions
            int voff = 0;
            if (thead != null)
            {
                context.TestTermination();
                thead.offset = new LayoutPoint(0, voff);
                context.EnterContainer(thead.offset);
                // Once column widths are fixed, sections are laid out with ApplyComputed unless
                // the phase is MaxWidth or Special, which are passed through.
                thead.Layout(phase == Renderer.ReflowPhase.MaxWidth || phase == Renderer.ReflowPhase.Special ? phase : Renderer.ReflowPhase.ApplyComputed);
                context.ExitContainer();
                voff += thead.GetHeight() + vspacing;
            }
            context.ExitContainer();
            // Now update the vertical positions
            offset = new LayoutPoint(HorizontalOffset(), VerticalOffset() + heightCorrection);
            context.EnterContainer(offset);
            if (sectionRenderers != null)
            {
                Iterator<TableSectionRenderer> iter = sectionRenderers.Iterator();
                while (iter.HasNext())
                {
                    context.TestTermination();
                    TableSectionRenderer section = iter.Next();
                    // voff stacks the sections. For example, a header of 40, bodies of 60 and 20,
                    // and spacing 2 give offsets 0, 42 and 104, and a final voff of 126.
                    section.offset = new LayoutPoint(0, voff);
                    context.EnterContainer(section.offset);
                    // The heights are already fixed at this point, so we have to do it again.
                    section.Layout(phase == Renderer.ReflowPhase.MaxWidth || phase == Renderer.ReflowPhase.Special ? phase : Renderer.ReflowPhase.ApplyComputed);
                    context.ExitContainer();
                    voff += section.GetHeight() + vspacing;
                }
            }
            if (tfoot != null)
            {
                context.TestTermination();
                tfoot.offset = new LayoutPoint(0, voff);
                context.EnterContainer(tfoot.offset);
                tfoot.Layout(phase == Renderer.ReflowPhase.MaxWidth || phase == Renderer.ReflowPhase.Special ? phase : Renderer.ReflowPhase.ApplyComputed);
                context.ExitContainer();
                voff += tfoot.GetHeight() + vspacing;
            }
            // Content width is the last column edge plus spacing on both sides; for example, edge
            // 300 and spacing 2 give 304.
            SetContentWidth(columnPos[columnPos.Length - 1] + HBorderSpacing() * 2);
            // Spare height is given to rows only after every section knows its height, and before
            // row positions change later.
            if (limitheight > voff)
            {
                // VerticalAling of cells could not happen yet as the table height was not known
                // This has to be done after all children are layouted (and voff is correct),
                // but before LayoutPoints of rows are changed later.
                int extraheight = limitheight - voff;
                // The call returns the part it could not distribute. Subtracting it keeps the
                // table as tall as the rows really grew.
                int extraspace = DistributeExtraLogicalHeight(extraheight, context);
                ApplyRowPositionChanges();
                SetHeight(voff + extraheight - extraspace + vspacing);
            }
            else
            {
                SetHeight(voff + vspacing);
            }
            context.ExitContainer();
            if (captionRenderers != null)
            {
                // If we can not split a content, than caption may not fit in the page if
                // the page content region is small
                // We can also not handle this correct during the rendering process, because
                // we cannt stretch
                bool cs = context.cannotStretch;
                // Captions are laid out with stretching disabled and at the table's border-box
                // width; both context settings are restored afterwards.
                context.cannotStretch = true;
                context.SetNewContainerWidth(GetOuterWidth() - MarginLeft() - MarginRight() - collapsedBorderExtraSpaceLeft - collapsedBorderExtraSpaceRight);
                foreach (TableCaptionRenderer caption in captionRenderers)
                {
                    context.TestTermination();
                    caption.Layout(phase);
                    if (caption.BelowTable())
                    {
                        // Caption heights are added on every layout pass, to the below-table or
                        // above-table correction.
                        heigthCorrectionForOverflow += caption.GetOuterHeight();
                    }
                    else
                    {
                        heightCorrection += caption.GetOuterHeight();
                    }
                }
                context.ResetNewContainerWidth();
                context.cannotStretch = cs;
            }
            // The offset now includes the above-table caption height, so the table body sits under
            // those captions.
            offset = new LayoutPoint(HorizontalOffset(), VerticalOffset() + heightCorrection);
            // When stretching is allowed and the table is wider than the available width, the
            // needed width is returned and the remaining steps are skipped.
            if (!context.cannotStretch && GetOuterWidth() > availableWidth)
            {
                // Maximum does not fit, stretch
                return new RStatus(GetOuterWidth());
            }
            // Cell content is finalized in every phase except AlignPercentual.
            if (phase != Renderer.ReflowPhase.AlignPercentual)
            {
                FinalizeCellContent(context);
            }
            CheckForPageBreaks(context);
            if (row != null)
            {
                // When the table sits in a row, the row baseline is taken from the first cell of
                // the first row.
                row.baseline = GetBaseline(context);
            }
            AdjustTopLeftMarginDueToCollapsedBorders(tablewidth);
            // Restore
            offset = new LayoutPoint(HorizontalOffset(), VerticalOffset() + heightCorrection);
            // Setting the content width again recomputes outer and netto width after the margins
            // changed.
            SetContentWidth((int)ContentWidth());
            return RStatus.OK;
        }

        /// <summary>
        /// Restacks the body sections and tfoot under thead after their heights changed, and
        /// returns the bottom of the last section including one spacing. For example, thead at 0
        /// with height 40 and spacing 2 places a 60-high body at 42 and returns 104.
        /// </summary>
        public virtual int ApplyRowPositionChanges()
        {
            int voff = 0;
            Integer vs = VBorderSpacing();
            if (thead != null)
            {
                voff = (int)(thead.offset.Y()) + thead.GetHeight() + vs;
            }
            if (sectionRenderers != null)
            {
                Iterator<TableSectionRenderer> iter = sectionRenderers.Iterator();
                while (iter.HasNext())
                {
                    TableSectionRenderer section = iter.Next();
                    section.offset = new LayoutPoint(0, voff);
                    voff = (int)(section.offset.Y()) + section.GetHeight() + vs;
                }
            }
            if (tfoot != null)
            {
                tfoot.offset = new LayoutPoint(0, voff);
                voff = (int)(tfoot.offset.Y()) + tfoot.GetHeight() + vs;
            }
            return voff;
        }

        public override int GetExtraBottomOffset()
        {
            return 0;
        }

        /// <summary>
        /// Moves table parts so a given page break falls at a valid place, and returns the
        /// context's page break count. The two containers entered below are exited on every return
        /// path.
        /// </summary>
        public override int AlignContentToPageBreaks(Context.PageBreakRef pbObj)
        {
            TargetRenderContext context = (TargetRenderContext)GetContext();
            // With no break, or with a break created by this table, nothing needs to be aligned.
            if (pbObj == null || pbObj.originator == this)
            {
                return context.PageBreaksCount();
            }
            int vspacing = VBorderSpacing();
            if (captionRenderers != null)
            {
                foreach (TableCaptionRenderer caption in captionRenderers)
                {
                    context.TestTermination();
                    caption.AlignContentToPageBreaks(pbObj);
                }
            }
            context.EnterContainer(offset);
            int pos = pbObj.GetOffset();
            LayoutPoint layout = new LayoutPoint(0, vspacing);
            context.EnterContainer(layout);
            // Absolute top of the table content on the page, compared with the break position
            // below.
            float offinpage = context.GetAbsYOffset();
            int voff = 0;
            Integer vs = 0;
            if (thead != null)
            {
                context.TestTermination();
                vs = GetHeaderHeight(false);
                // The keep-together check applies only to breaks that did not come from inside
                // this table.
                if (!pbObj.OriginatedByChildOf(this))
                {
                    TableRowRenderer firstRow = GetFirstNonHeaderRow();
                    bool isKeepTogether = firstRow != null && firstRow.IsAvoidPageBreak();
                    Integer firstRowHeight = firstRow == null ? 0 : (firstRow.GetOuterHeight());
                    // The break falls inside the header area and the first body row must stay with
                    // it. For example, top 500, break at 530, header 40 and spacing 2 put the
                    // break inside 500..542.
                    if (isKeepTogether && pos > offinpage && pos < offinpage + (vs) + (vspacing))
                    {
                        // Special: A keep-together first line may be cut in the table heading - thead or tfoot
                        if (firstRowHeight < pos && (vs) + firstRowHeight < context.GetPageHeight())
                        {
                            // If we can keep it together and rendering context allows it, move it as a whole to the next page
                            offset.ShiftY(pos - offinpage + 1f);
                            context.ExitContainer();
                            context.ExitContainer();
                            context.ForcePageOffsetRecalc();
                            return context.PageBreaksCount();
                        }
                    }
                }
                thead.AlignContentToPageBreaks(pbObj);
                voff = (int)(thead.offset.Y()) + (vs) + (vspacing);
            }
            if (sectionRenderers != null)
            {
                Iterator<TableSectionRenderer> iter = sectionRenderers.Iterator();
                while (iter.HasNext())
                {
                    context.TestTermination();
                    TableSectionRenderer section = iter.Next();
                    // Body sections are restacked, and only the section containing the break
                    // position aligns its content to it.
                    section.offset = new LayoutPoint(0, voff);
                    if (pos >= offinpage + section.offset.Y() && pos <= offinpage + section.offset.Y() + section.GetHeight())
                    {
                        section.AlignContentToPageBreaks(pbObj);
                    }
                    voff = (int)(section.offset.Y()) + section.GetHeight() + (vspacing);
                }
            }
            if (tfoot != null)
            {
                context.TestTermination();
                tfoot.offset = new LayoutPoint(0, voff);
                tfoot.AlignContentToPageBreaks(pbObj);
                voff = (int)(tfoot.offset.Y()) + tfoot.GetHeight() + (vspacing);
            }
            context.ExitContainer();
            context.ExitContainer();
            // A non-empty table gets one more spacing below its last section.
            if (voff > 0)
            {
                voff += (vspacing);
            }
            SetHeight(voff);
            // The table is marked page-broken when the break falls strictly inside its outer
            // height.
            if (pos > offinpage && pos < offinpage + GetOuterHeight())
            {
                SetPageBroken(true);
            }
            if (row != null)
            {
                row.baseline = GetBaseline(context);
            }
            return context.PageBreaksCount();
        }

        /// <summary>
        /// Looks for automatic page breaks in this order: the whole table kept together, the header
        /// kept with the first row, the captions, then thead, body sections and tfoot. It stops at
        /// the first status that is not OK.
        /// </summary>
        public override RStatus FindAutoPageBreaks(List<Context.PageBreakRef> pbreaks, Integer top, Integer pheight)
        {
            RStatus ret = RStatus.OK;
            TargetRenderContext context = (TargetRenderContext)GetContext();
            context.TestTermination();
            // Only allow page breaks if the table is not small
            if (IsAvoidPageBreak())
            {
                context.EnterContainer(offset);
                // The table crosses the page bottom but is shorter than a page, so a break before
                // the table is requested. If that break already exists, the status stays OK and
                // the search still ends here.
                if (context.GetAbsYOffset() + GetOuterHeight() > top + pheight && GetOuterHeight() < context.GetPageHeight())
                {
                    // the table headline does not fit on page, and may be not on this page now
                    Context.PageBreakRef pbr = CreateAssignedPageBreak(true, 0);
                    if (!context.AlreadyHasPagebreak(pbr))
                    {
                        pbreaks.Add(pbr);
                        ret = new RStatus(1, context);
                    }
                    context.ExitContainer();
                    return ret;
                }
                context.ExitContainer();
            }
            TableRowRenderer ftnhrow = GetFirstNonHeaderRow();
            if (ftnhrow != null && ftnhrow.IsAvoidPageBreak())
            {
                Integer hh = GetHeaderHeight(true);
                if (hh > 0)
                {
                    // Space needed for the header, the first body row including its row spans, and
                    // one spacing.
                    Integer hh1 = hh + (ftnhrow.GetRowspannedHeight()) + VBorderSpacing();
                    context.EnterContainer(offset);
                    Float ypos = context.GetAbsYOffset();
                    // When header plus first row do not fit on the rest of the page, a break
                    // before the table is requested if they fit on an empty page.
                    if (ypos + hh1 >= top + pheight)
                    {
                        if (hh1 < context.GetPageHeight())
                        {
                            pbreaks.Add(CreateAssignedPageBreak(true, 0));
                            context.ExitContainer();
                            return new RStatus(1, context);
                        }
                        else
                        {
                            // When header plus first row are taller than a page and the header
                            // alone exceeds four fifths of it, the break goes inside the table at
                            // the remaining page space. Otherwise the normal section search below
                            // runs.
                            if (hh > context.GetPageHeight() * 4F / 5F)
                            {
                                // Table header exceeds page height, it should fit on empty page,
                                // but requires much higher page. Let's break in the table to place
                                // remaining part as much as possible
                                pbreaks.Add(CreateAssignedPageBreak(true, (int)(top + pheight - ypos)));
                                context.ExitContainer();
                                return new RStatus(1, context);
                            }
                        }
                    }
                    context.ExitContainer();
                }
            }
            if (captionRenderers != null)
            {
                foreach (TableCaptionRenderer caption in captionRenderers)
                {
                    context.TestTermination();
                    // A caption that requests a break ends the search with that status.
                    ret = caption.FindAutoPageBreaks(pbreaks, top, pheight);
                    if (ret != RStatus.OK)
                    {
                        return ret;
                    }
                }
            }
            context.EnterContainer(offset);
            // Sections are searched inside the table offset and one vertical spacing, matching
            // Layout's positions.
            LayoutPoint layout = new LayoutPoint(0, VBorderSpacing());
            context.EnterContainer(layout);
            if (thead != null)
            {
                context.TestTermination();
                ret = thead.FindAutoPageBreaks(pbreaks, top, pheight);
                if (ret != RStatus.OK)
                {
                    context.ExitContainer();
                    context.ExitContainer();
                    return ret;
                }
            }
            if (sectionRenderers != null)
            {
                Iterator<TableSectionRenderer> iter = sectionRenderers.Iterator();
                while (iter.HasNext())
                {
                    context.TestTermination();
                    ret = iter.Next().FindAutoPageBreaks(pbreaks, top, pheight);
                    if (ret != RStatus.OK)
                    {
                        context.ExitContainer();
                        context.ExitContainer();
                        return ret;
                    }
                }
            }
            // tfoot is searched last, and its status is returned whatever it is.
            if (tfoot != null)
            {
                context.TestTermination();
                ret = tfoot.FindAutoPageBreaks(pbreaks, top, pheight);
                context.ExitContainer();
                context.ExitContainer();
                return ret;
            }
            context.ExitContainer();
            context.ExitContainer();
            return ret;
        }

        /// <summary>
        /// Finalizes cell content section by section inside the table offset container, thead first
        /// and tfoot last.
        /// </summary>
        public virtual void FinalizeCellContent(Context context)
        {
            context.EnterContainer(offset);
            if (thead != null)
            {
                thead.FinalizeCellContent(context);
            }
            if (sectionRenderers != null)
            {
                Iterator<TableSectionRenderer> iter = sectionRenderers.Iterator();
                while (iter.HasNext())
                {
                    iter.Next().FinalizeCellContent(context);
                }
            }
            if (tfoot != null)
            {
                tfoot.FinalizeCellContent(context);
            }
            context.ExitContainer();
        }

        /// <summary>
        /// Adds the row position, the table offset, one vertical spacing and the parent's absolute
        /// position. A table without a parent returns only its own offset.
        /// </summary>
        public override int GetAbsVerticalPosition()
        {
            if (GetParent() != null)
            {
                return (row != null ? (int)(row.pos.Y()) : 0) + (offset != null ? (int)(offset.Y()) : 0) + VBorderSpacing() + GetParent().GetAbsVerticalPosition();
            }
            return (int)(offset.Y());
        }

        /// <summary>
        /// Same as the vertical case, using x positions and horizontal spacing.
        /// </summary>
        public override int GetAbsHorizontalPosition()
        {
            if (GetParent() != null)
            {
                return (row != null ? (int)(row.pos.X()) : 0) + (offset != null ? (int)(offset.X()) : 0) + HBorderSpacing() + GetParent().GetAbsHorizontalPosition();
            }
            return (int)(offset.X());
        }

        /// <summary>
        /// Gives the spare height to the first body section, or to thead when no body exists, or to
        /// tfoot when neither exists. It returns the amount that was not distributed; a
        /// non-positive input is returned unchanged.
        /// </summary>
        public virtual int DistributeExtraLogicalHeight(int extraLogicalHeight, Context context)
        {
            if (extraLogicalHeight <= 0)
            {
                return extraLogicalHeight;
            }
            if (sectionRenderers != null && sectionRenderers.Size() > 0)
            {
                Float distributed = sectionRenderers.Get(0).DistributeExtraLogicalHeightToRows(extraLogicalHeight);
                extraLogicalHeight = (int)(extraLogicalHeight - distributed);
            }
            else
            {
                if (thead != null)
                {
                    Float toBeDistributed = thead.DistributeExtraLogicalHeightToRows(extraLogicalHeight);
                    extraLogicalHeight = (int)(extraLogicalHeight - toBeDistributed);
                }
                else
                {
                    if (tfoot != null)
                    {
                        Float toBeDistributed = tfoot.DistributeExtraLogicalHeightToRows(extraLogicalHeight);
                        extraLogicalHeight = (int)(extraLogicalHeight - toBeDistributed);
                    }
                }
            }
            return extraLogicalHeight;
        }

        public override bool IsTable()
        {
            return true;
        }

        /// <summary>
        /// Sets the table width for available width tw, then applies max-width and min-width, marks
        /// enclosing cells when the width depends on percentages, and recomputes margins.
        /// </summary>
        private void AdjustTableBorders(int tw)
        {
            Single w = tw;
            bool isFloatw = false;
            Length styleWidthPercent = element.GetLogicalWidth();
            Single availWidth = w;
            // A cyclic percent base replaces the available width for percent widths; a negative
            // base makes the percent width undefined instead.
            if (!Float.IsNaN(cyclicPercentBase) && styleWidthPercent.IsPercentOrCalculated())
            {
                if (cyclicPercentBase < 0.0f)
                {
                    styleWidthPercent = Length.UNDEFINED;
                }
                else
                {
                    availWidth = cyclicPercentBase;
                }
            }
            Length modelw;
            // Only TABLE and TOC elements use their style width or a fitted width; any other tag
            // takes the full available width.
            if (GetElement().GetTag() == HtmlConstants.TABLE || GetElement().GetTag() == HtmlConstants.TOC)
            {
                // A table may have a fixed width style property
                int computedw = ConvertStyleLogicalWidthToComputedWidth(styleWidthPercent, availWidth);
                if (computedw > 0)
                {
                    // A positive style width is used as is.
                    SetWidth(computedw);
                }
                else
                {
                    // ignore computed values
                    int ml = MarginLeft();
                    int mr = MarginRight();
                    int om = ml + mr;
                    // Without a style width, the fitted width is capped by the space left after
                    // margins. For example, tw 800 with margins 10 and 10 leaves 780; a max
                    // preferred width of 500 and percent columns scaled to 600 plus 10 of borders
                    // give min(780, 610 + extra space).
                    int newComputedw = Math.Max(0, tw - om);
                    SetWidth(Math.Min(newComputedw, MaxPreferredLogicalWidth()));
                    int cw = MaxPreferredLogicalWidth();
                    cw = Math.Max((tableLayout.ScaledWidthFromPercentColumns()) + BordersPaddingAndSpacing(), cw);
                    SetWidth(Math.Min(newComputedw, cw + collapsedBorderExtraSpaceLeft + collapsedBorderExtraSpaceRight));
                }
            }
            else
            {
                SetWidth((int)w);
            }
            modelw = GetWidthObj();
            bool isPercent = isFloatw || modelw.IsPercentOrCalculated();
            Length maxwModel = GetMaxWidthObj();
            // max-width and min-width are computed against tw, not against the cyclic percent
            // base.
            if (maxwModel.IsSpecified() && !maxwModel.IsNegative())
            {
                // A table may also have a percent width style property
                int computedMaxW = ConvertStyleLogicalWidthToComputedWidth(maxwModel, w);
                if (computedMaxW > 0)
                {
                    SetWidth(Math.Min((int)GetWidth(), computedMaxW));
                }
            }
            bool maxwPercent = isPercent || maxwModel.IsPercentOrCalculated();
            Length minwModel = GetMinWidthObj();
            if (minwModel.IsSpecified() && !minwModel.IsNegative())
            {
                // A table may have a minimal width style property
                int computedMinW = ConvertStyleLogicalWidthToComputedWidth(minwModel, w);
                if (computedMinW > 0)
                {
                    SetWidth(Math.Max((int)GetWidth(), computedMinW));
                }
            }
            // When the width is a percentage, every enclosing table cell is flagged. The walk
            // stops at the first cell that is already flagged, because its ancestors were flagged
            // before.
            if (maxwPercent || minwModel.IsPercentOrCalculated())
            {
                // We shall update dependent broothers
                Renderer pa = GetParent();
                while (pa != null && pa.element != null)
                {
                    if (pa is TableCellRenderer)
                    {
                        if (((TableCellRenderer)pa).hasHeightDependentChildern)
                        {
                            break;
                        }
                        else
                        {
                            ((TableCellRenderer)pa).hasHeightDependentChildern = true;
                        }
                    }
                    pa = pa.GetParent();
                }
            }
            AdjustTopLeftMarginDueToCollapsedBorders(w);
        }

        /// <summary>
        /// Zeroes auto margins and removes them from the outer width, then recomputes start and end
        /// margins against the containing block. A width above 16383 is passed as 0.
        /// </summary>
        private void AdjustTopLeftMarginDueToCollapsedBorders(Single tw)
        {
            Renderer cb = this.ContainingBlock();
            if (GetElement().Style().MarginLeft().IsAuto())
            {
                outerWidth -= computedLeftMargin;
                computedLeftMargin = 0;
            }
            if (GetElement().Style().MarginRight().IsAuto())
            {
                outerWidth -= computedRightMargin;
                computedRightMargin = 0;
            }
            // Now we adjusting margins if margin width is auto and we have collapsed borders
            // This is a brand new recalculation, but tableSectionRenderer adds collapsedBorderExtraSpaceLeft to margin
            ComputedMarginValues marginValues = ComputeHorizontalMargins(cb, tw > 16383 ? 0 : tw, GetWidth());
            SetMarginStart(marginValues.start);
            SetMarginEnd(marginValues.end);
        }

        /// <summary>
        /// A percent or calculated width against an available width above 16383 gives 0, and
        /// AdjustTableBorders then uses the fitted width instead.
        /// </summary>
        public virtual int ConvertStyleLogicalWidthToComputedWidth(Length styleLogicalWidth, float availableWidth)
        {
            // HTML tables' width style property assumes box-sizing: border-box always
            if (styleLogicalWidth.IsSpecified() && styleLogicalWidth.IsPercentOrCalculated() && availableWidth > 16383.0f)
            {
                return 0;
            }
            else
            {
                return styleLogicalWidth.ComputeIntValue(availableWidth, element);
            }
        }

        /// <summary>
        /// Vertical shift that aligns the table's baseline with the row baseline; 0 when the table
        /// is not in a row.
        /// </summary>
        public override int GetOffsetInRow()
        {
            if (row != null)
            {
                return row.baseline - GetBaseline(null);
            }
            return 0;
        }

        /// <summary>
        /// Draws the table's own border. context.borderToPrint selects the sides: 0 records the
        /// four widths in context.borders, -1 draws every side with positive width, and any other
        /// value draws only sides whose width equals it. Rectangles of one color, style and width
        /// are drawn in one call, all others side by side.
        /// </summary>
        protected internal override void DrawBorders(TargetRenderContext context)
        {
            if (!HasBorder())
            {
                return;
            }
            // propagate border-collapse: collapse to content cells
            Single lw = BorderLeft();
            Single tw = BorderTop();
            Single rw = BorderRight();
            Single botw = BorderBottom();
            String ls = element.Style().GetAttributeValue(CSSName.BORDER_LEFT_STYLE, CSSName.NONE.ToString());
            String rs = element.Style().GetAttributeValue(CSSName.BORDER_RIGHT_STYLE, CSSName.NONE.ToString());
            String ts = element.Style().GetAttributeValue(CSSName.BORDER_TOP_STYLE, CSSName.NONE.ToString());
            String bots = element.Style().GetAttributeValue(CSSName.BORDER_BOTTOM_STYLE, CSSName.NONE.ToString());
            // A side with auto width but its own border style gets width 1.
            if (element.GetBorders().left.IsAuto() && element.Style().GetOwnAttribute(CSSName.BORDER_LEFT_STYLE) != null)
            {
                lw = 1.0F;
            }
            if (element.GetBorders().top.IsAuto() && element.Style().GetOwnAttribute(CSSName.BORDER_TOP_STYLE) != null)
            {
                tw = 1.0F;
            }
            if (element.GetBorders().right.IsAuto() && element.Style().GetOwnAttribute(CSSName.BORDER_RIGHT_STYLE) != null)
            {
                rw = 1.0F;
            }
            if (element.GetBorders().bottom.IsAuto() && element.Style().GetOwnAttribute(CSSName.BORDER_BOTTOM_STYLE) != null)
            {
                botw = 1.0F;
            }
            // A style of none forces the width to 0 whatever width was set.
            if (CssConstants.NONE.Equals(ls))
            {
                lw = 0.0F;
            }
            if (CssConstants.NONE.Equals(ts))
            {
                tw = 0.0F;
            }
            if (CssConstants.NONE.Equals(rs))
            {
                rw = 0.0F;
            }
            if (CssConstants.NONE.Equals(bots))
            {
                botw = 0.0F;
            }
            bool isLeft = false;
            bool isTop = false;
            bool isRight = false;
            bool isBottom = false;
            if (context.borderToPrint == 0)
            {
                if (context.borders == null)
                {
                    context.borders = new HashSet<Float?>();
                }
                context.borders.Add(tw);
                context.borders.Add(botw);
                context.borders.Add(lw);
                context.borders.Add(rw);
                isLeft = lw == 1;
                isTop = lw == 1;
                isRight = lw == 1;
                isBottom = lw == 1;
            }
            else
            {
                if (context.borderToPrint == -1.0f)
                {
                    isLeft = lw > 0;
                    isTop = tw > 0;
                    isRight = rw > 0;
                    isBottom = botw > 0;
                }
            }
            if (context.borderToPrint == lw && lw > 0)
            {
                isLeft = true;
            }
            if (context.borderToPrint == rw && rw > 0)
            {
                isRight = true;
            }
            if (context.borderToPrint == tw && tw > 0)
            {
                isTop = true;
            }
            if (context.borderToPrint == botw && botw > 0)
            {
                isBottom = true;
            }
            if (!(isLeft || isRight || isTop || isBottom))
            {
                return;
            }
            // Outer and inner edges of each side. With collapsed borders the border straddles the
            // edge; for example, lw 3 gives x[0] = ox - 2 and x[1] = ox + 1. With separated
            // borders, lw 2 and padding 4 give x[0] = ox - 6 and x[1] = ox - 4.
            Integer[] x = new Integer[4];
            Integer[] y = new Integer[4];
            LayoutPoint pageOffset = context.GetOffsetOnPage();
            Integer ox = (int)(pageOffset.X());
            Integer oy = (int)(pageOffset.Y());
            Color reds = new Color(0xece9d8);
            Color blacks = new Color(0xaca899);
            Color defaultColor = blacks;
            Color c = context.GetColor();
            Integer cw = (int)(this.contentWidth) + (CollapseBorders() ? 1 : 0);
            Integer ch = height;
            x[0] = ox - PaddingLeft() - (int)(CollapseBorders() ? ((lw) + 1) / 2 : lw);
            x[1] = ox - PaddingLeft() + (int)(CollapseBorders() ? lw / 2 : 0);
            x[2] = ox + cw + PaddingRight() - (int)(CollapseBorders() ? (rw + 1) / 2 : 0);
            x[3] = ox + cw + PaddingRight() + (int)(CollapseBorders() ? rw / 2 : rw);
            y[0] = oy - PaddingTop() - (int)(CollapseBorders() ? (tw + 1) / 2 : tw);
            y[1] = oy - PaddingTop() + (int)(CollapseBorders() ? tw / 2 : 0);
            y[2] = oy + ch + PaddingBottom() - (int)(CollapseBorders() ? ((botw) + 1) / 2 : 0);
            y[3] = oy + ch + PaddingBottom() + (int)(CollapseBorders() ? botw / 2 : botw);
            // A border starting above the page is moved down by one unit on its top edges.
            if (y[0] < 0)
            {
                // + 1 to fix use/title/styles0608.txt differences in rendered/expected picture
                y[0]++;
                y[1]++;
            }
            // Unless the output is by-page markup, a border starting at the page bottom or ending
            // above the page is not drawn.
            if (!context.IsByPageMarkup() && y[0] >= context.GetPageHeight() - 1)
            {
                // Out of page
                return;
            }
            if (!context.IsByPageMarkup() && y[2] < 0)
            {
                return;
            }
            else
            {
                // A border whose inner bottom lies below the page is cut at the page end, and its
                // bottom side is dropped. When only the outer bottom lies below, the bottom keeps
                // its width.
                if (context.GetPageHeight() > 0 && y[2] > context.GetPageHeight())
                {
                    y[3] = (int)(context.GetPageHeight() - 1);
                    y[2] = y[3];
                    isBottom = false;
                }
                else
                {
                    if (context.GetPageHeight() > 0 && y[3] > context.GetPageHeight())
                    {
                        y[3] = (int)(context.GetPageHeight() - 1);
                        y[2] = y[3] - (int)(botw);
                    }
                }
            }
            // Corner radii for the padding box; null means square corners, which use the plain
            // drawing calls.
            int[][] corners = GetRound(cw + PaddingLeft() + PaddingRight(), ch + PaddingTop() + PaddingBottom());
            defaultColor = AdjustColorToStyle(blacks, reds, defaultColor, CSSName.BORDER_LEFT_STYLE, ls);
            Color line = element.Style().GetColorAttributeValue(CSSName.BORDER_LEFT_COLOR, defaultColor);
            defaultColor = AdjustColorToStyle(blacks, reds, defaultColor, CSSName.BORDER_RIGHT_STYLE, rs);
            Color right = element.Style().GetColorAttributeValue(CSSName.BORDER_RIGHT_COLOR, defaultColor);
            defaultColor = AdjustColorToStyle(blacks, reds, defaultColor, CSSName.BORDER_TOP_STYLE, ts);
            Color top = element.Style().GetColorAttributeValue(CSSName.BORDER_TOP_COLOR, defaultColor);
            defaultColor = AdjustColorToStyle(blacks, reds, defaultColor, CSSName.BORDER_BOTTOM_STYLE, bots);
            Color bottom = element.Style().GetColorAttributeValue(CSSName.BORDER_BOTTOM_COLOR, defaultColor);
            // The stroke width is saved here and restored after drawing, together with the color
            // and the dash mode.
            Float sw = context.GetStrokeWidth();
            bool isTaggedOutput = IsTaggedOutput(context);
            // Tagged PDF console on adobe indicates formal violation of: Cell is not nested inside a TR structure element
            if (isTaggedOutput)
            {
                context.StartArtifact(GetTitle(context), contentWidth, ch, GetLang(), null);
            }
            bool sq = false;
            // All four sides share color, style and width, so the border is drawn as one
            // rectangle.
            if (isLeft && isTop && isRight && isBottom && line != null && line.Equals(right) && line.Equals(top) && line.Equals(bottom) && String.Equals(ls, rs) && String.Equals(ls, ts) && String.Equals(ls, bots) && lw == rw && lw == tw && lw == botw)
            {
                // border is rectangular and monochromatic
                context.SetColor(line);
                context.SetStroke(new BasicStroke(lw));
                context.SetDottedDashed(CssConstants.DOTTED.Equals(ls), CssConstants.DASHED.Equals(ls));
                Integer xs = x[0];
                Integer ys = y[0];
                if (corners != null)
                {
                    // A double border is drawn as two 1-unit outlines: the inner one shrunk by
                    // half the side widths, the outer one grown by half the widths plus one.
                    if (!CssConstants.DOUBLE.Equals(ls))
                    {
                        context.DrawCustomRect(xs, ys, x[2] - xs, y[2] - ys, corners[0], corners[1], false);
                    }
                    else
                    {
                        context.SetStroke(new BasicStroke(1.0f));
                        Integer[][] doublecorners = CloneRR(corners, -lw / 2.0f, -tw / 2.0f, -rw / 2.0f, -botw / 2.0f);
                        context.DrawCustomRect(x[1], y[1], x[2] - x[1], y[2] - y[1], doublecorners[0], doublecorners[1], true);
                        doublecorners = CloneRR(corners, (lw + 1) / (2.0f), (tw + 1) / (2.0f), (rw + 1) / (2.0f), (botw + 1) / (2.0f));
                        context.DrawCustomRect(x[0], y[0], x[3] - x[0], y[3] - y[0], doublecorners[0], doublecorners[1], true);
                    }
                    sq = true;
                }
                else
                {
                    // A square dotted or dashed border is not drawn here; sq stays false and the
                    // sides are drawn one by one below.
                    if (!CssConstants.DOTTED.Equals(ls) && !CssConstants.DASHED.Equals(ls))
                    {
                        // One unit is taken off the height when the table is page-broken and the
                        // bottom width is odd.
                        context.DrawRect(xs, ys, x[2] - xs, y[2] - ys - (IsPageBroken() && (botw % 2.0f != 0) ? 1 : 0));
                        sq = true;
                    }
                }
            }
            if (!sq)
            {
                // sq == true if prepared a square border
                if (isLeft)
                {
                    // Without corner radii each side uses its own straight-line helper with a
                    // 1-unit stroke.
                    if (corners == null)
                    {
                        context.SetStroke(new BasicStroke(1.0f));
                        DrawLeftBorder(x, y, context, line, ls);
                    }
                    else
                    {
                        if (line != null)
                        {
                            context.SetColor(line);
                        }
                        Integer r = 4;
                        if (tw == 0 || botw == 0)
                        {
                            r = 411 - (tw == 0 ? 1 : 0) - (botw == 0 ? 10 : 0);
                        }
                        if (!CssConstants.DOUBLE.Equals(ls))
                        {
                            context.SetStroke(new BasicStroke(lw));
                            context.SetDottedDashed(CssConstants.DOTTED.Equals(ls), CssConstants.DASHED.Equals(ls));
                            context.DrawCurvedLine(x[0], y[0], x[3] - x[0] - (x[1] - x[0]) / 2 - (x[3] - x[2]) / 2, y[3] - y[0] - (y[1] - y[0]) / 2 - (y[3] - y[2]) / 2, r, (x[1] - x[0]) / 2, (y[1] - y[0]) / 2, corners[0], corners[1], (int)tw, (int)botw, CssConstants.DOUBLE.Equals(ls));
                        }
                        else
                        {
                            context.SetStroke(new BasicStroke(1.0f));
                            Integer[][] inner = CloneRR(corners, -lw / 2.0f, -tw / 2.0f, -rw / 2.0f, -botw / 2.0f);
                            context.DrawCurvedLine(x[1], y[1], x[2] - x[1], y[2] - y[1], r, 0.0d, 0.0d, inner[0], inner[1], (int)tw, (int)botw, true);
                            inner = CloneRR(corners, (lw + 1) / (2.0f), (tw + 1) / (2.0f), (rw + 1) / (2.0f), (botw + 1) / (2.0f));
                            context.DrawCurvedLine(x[0], y[0], x[3] - x[0], y[3] - y[0], r, 0.0d, 0.0d, inner[0], inner[1], (int)tw, (int)botw, true);
                        }
                    }
                }
                if (isRight)
                {
                    if (corners == null)
                    {
                        context.SetStroke(new BasicStroke(1.0f));
                        DrawRightBorder(x, y, context, right, rs);
                    }
                    else
                    {
                        if (right != null)
                        {
                            context.SetColor(right);
                        }
                        Integer r = 2;
                        if (tw == 0 || botw == 0)
                        {
                            r = 211 - (botw == 0 ? 1 : 0) - (tw == 0 ? 10 : 0);
                        }
                        if (!CssConstants.DOUBLE.Equals(rs))
                        {
                            context.SetStroke(new BasicStroke(rw));
                            context.SetDottedDashed(CssConstants.DOTTED.Equals(rs), CssConstants.DASHED.Equals(rs));
                            context.DrawCurvedLine(x[0], y[0], x[3] - x[0] - (x[1] - x[0]) / 2 - (x[3] - x[2]) / 2, y[3] - y[0] - (y[1] - y[0]) / 2 - (y[3] - y[2]) / 2, r, (x[1] - x[0]) / 2, (y[1] - y[0]) / 2, corners[0], corners[1], (int)tw, (int)botw, CssConstants.DOUBLE.Equals(rs));
                        }
                        else
                        {
                            context.SetStroke(new BasicStroke(1.0f));
                            Integer[][] inner = CloneRR(corners, -lw / 2.0f, -tw / 2.0f, -rw / 2.0f, -botw / 2.0f);
                            context.DrawCurvedLine(x[1], y[1], x[2] - x[1], y[2] - y[1], r, 0.0d, 0.0d, inner[0], inner[1], (int)tw, (int)botw, true);
                            inner = CloneRR(corners, (lw + 1) / (2.0f), (tw + 1) / (2.0f), (rw + 1) / (2.0f), (botw + 1) / (2.0f));
                            context.DrawCurvedLine(x[0], y[0], x[3] - x[0], y[3] - y[0], r, 0.0d, 0.0d, inner[0], inner[1], (int)tw, (int)botw, true);
                        }
                    }
                }
                if (isTop)
                {
                    if (corners == null)
                    {
                        context.SetStroke(new BasicStroke(1.0f));
                        DrawTopBorder(x, y, context, top, ts);
                    }
                    else
                    {
                        if (top != null)
                        {
                            context.SetColor(top);
                        }
                        if (!CssConstants.DOUBLE.Equals(ts))
                        {
                            context.SetStroke(new BasicStroke(tw));
                            context.SetDottedDashed(CssConstants.DOTTED.Equals(ts), CssConstants.DASHED.Equals(ts));
                            context.DrawCurvedLine(x[0], y[0], x[3] - x[0] - (x[1] - x[0]) / 2 - (x[3] - x[2]) / 2, y[3] - y[0] - (y[1] - y[0]) / 2 - (y[3] - y[2]) / 2, 1, (x[1] - x[0]) / 2, (y[1] - y[0]) / 2, corners[0], corners[1], (int)tw, (int)botw, true);
                        }
                        else
                        {
                            context.SetStroke(new BasicStroke(1.0f));
                            Integer[][] inner = CloneRR(corners, -lw / 2.0f, -tw / 2.0f, -rw / 2.0f, -botw / 2.0f);
                            context.DrawCurvedLine(x[1], y[1], x[2] - x[1], y[2] - y[1], 1, 0.0d, 0.0d, inner[0], inner[1], (int)tw, (int)botw, true);
                            inner = CloneRR(corners, (lw + 1) / (2.0f), (tw + 1) / (2.0f), (rw + 1) / (2.0f), (botw + 1) / (2.0f));
                            context.DrawCurvedLine(x[0], y[0], x[3] - x[0], y[3] - y[0], 1, 0.0d, 0.0d, inner[0], inner[1], (int)tw, (int)botw, false);
                        }
                    }
                }
                if (isBottom)
                {
                    if (corners == null)
                    {
                        context.SetStroke(new BasicStroke(1.0f));
                        DrawBottomBorder(x, y, context, bottom, bots);
                    }
                    else
                    {
                        if (bottom != null)
                        {
                            context.SetColor(bottom);
                        }
                        if (!CssConstants.DOUBLE.Equals(bots))
                        {
                            context.SetStroke(new BasicStroke(botw));
                            context.SetDottedDashed(CssConstants.DOTTED.Equals(bots), CssConstants.DASHED.Equals(bots));
                            context.DrawCurvedLine(x[0], y[0], x[3] - x[0] - (x[1] - x[0]) / 2.0d - (x[3] - x[2]) / 2.0d, y[3] - y[0] - (y[1] - y[0]) / 2.0d - (y[3] - y[2]) / 2.0d, 3, (x[1] - x[0]) / 2.0d, (y[1] - y[0]) / 2.0d, corners[0], corners[1], (int)tw, (int)botw, CssConstants.DOUBLE.Equals(bots));
                        }
                        else
                        {
                            context.SetStroke(new BasicStroke(1.0f));
                            Integer[][] inner = CloneRR(corners, -lw / 2.0f, -tw / 2.0f, -rw / 2.0f, -botw / 2.0f);
                            context.DrawCurvedLine(x[1], y[1], x[2] - x[1], y[2] - y[1], 3, 0.0d, 0.0d, inner[0], inner[1], (int)tw, (int)botw, true);
                            inner = CloneRR(corners, (lw + 1) / (2.0f), (tw + 1) / (2.0f), (rw + 1) / (2.0f), (botw + 1) / (2.0f));
                            context.DrawCurvedLine(x[0], y[0], x[3] - x[0], y[3] - y[0], 3, 0.0d, 0.0d, inner[0], inner[1], (int)tw, (int)botw, true);
                        }
                    }
                }
            }
            // Stroke, dash mode and color are restored, so drawing that follows is not affected by
            // the border settings.
            context.SetStroke(new BasicStroke(sw));
            context.SetDottedDashed(false, false);
            context.SetColor(c);
            // Test (bc)ArtifactFragmentation_01.pdf
            if (isTaggedOutput)
            {
                context.EndArtifact();
            }
        }

        /// <summary>
        /// Returns true when nothing of the table, its captions or its sections lands on the
        /// current page. Every path exits the containers it entered, and any transform is reset.
        /// </summary>
        public override bool DoesNotPrintToPage()
        {
            TargetRenderContext context = (TargetRenderContext)GetContext();
            context.TestTermination();
            bool ret = true;
            // Hide empty tables header/footer while we have sepatate section renderers
            if (contentWidth < 1 && height < 1)
            {
                return true;
            }
            String visibility = element.Style().GetAttributeValue(CSSName.VISIBILITY, CssConstants.VISIBLE.ToString());
            if (CssConstants.HIDDEN.Equals(visibility))
            {
                return true;
            }
            LayoutPoint lp = new LayoutPoint(x, GetOffsetInRow());
            context.EnterContainer(lp);
            // Outside by-page markup, a table wholly above the page or starting below its last
            // unit does not print.
            if (!context.IsByPageMarkup() && context.GetYOffsetOnPage() + GetOuterHeight() < 0)
            {
                context.ExitContainer();
                return true;
            }
            if (!context.IsByPageMarkup() && context.GetYOffsetOnPage() + 1 > context.GetPageHeight())
            {
                context.ExitContainer();
                return true;
            }
            bool isVisibleOnPage = context.IsByPageMarkup() || context.GetYOffsetOnPage() + GetOuterHeight() > 0;
            // A visible table with a border always prints, so its sections need not be checked.
            if (HasBorder() && isVisibleOnPage)
            {
                context.ExitContainer();
                return false;
            }
            context.EnterContainer(offset);
            bool hasTransform = ApplyTransform(context);
            Color bgColor = element.Style().GetOwnColorAttributeValue(CSSName.BACKGROUND_COLOR, null);
            // A visible opaque background color, or any background image, also makes the table
            // print.
            if (isVisibleOnPage && bgColor != null && bgColor.alpha > 0)
            {
                if (hasTransform)
                {
                    ResetTransform(context);
                }
                context.ExitContainer();
                context.ExitContainer();
                return false;
            }
            // Check background image with non zero size
            if (isVisibleOnPage && element.Style().GetAttribute(CSSName.BACKGROUND_IMAGE) != null)
            {
                if (hasTransform)
                {
                    ResetTransform(context);
                }
                context.ExitContainer();
                context.ExitContainer();
                return false;
            }
            if (captionRenderers != null)
            {
                // Captions above the table are checked outside the offset container, starting at
                // the top margin and moving down by each caption's height.
                context.ExitContainer();
                float capOffset = MarginTop();
                foreach (TableCaptionRenderer caption in captionRenderers)
                {
                    if (!caption.BelowTable())
                    {
                        LayoutPoint layouts = new LayoutPoint(MarginLeft() + collapsedBorderExtraSpaceLeft, capOffset);
                        context.EnterContainer(layouts);
                        if (!caption.DoesNotPrintToPage())
                        {
                            context.ExitContainer();
                            ret = false;
                            break;
                        }
                        context.ExitContainer();
                        capOffset += caption.GetOuterHeight();
                    }
                }
                context.EnterContainer(offset);
            }
            Single hs = HBorderSpacing();
            Single vs = VBorderSpacing();
            LayoutPoint spacing = new LayoutPoint(hs, vs);
            context.EnterContainer(spacing);
            // thead, the body sections and tfoot are checked inside the spacing container until
            // one of them prints.
            if (ret && thead != null && !thead.DoesNotPrintToPage())
            {
                ret = false;
            }
            if (ret && sectionRenderers != null)
            {
                Iterator<TableSectionRenderer> iter = sectionRenderers.Iterator();
                while (iter.HasNext())
                {
                    if (!iter.Next().DoesNotPrintToPage())
                    {
                        ret = false;
                        break;
                    }
                }
            }
            if (ret && tfoot != null && !tfoot.DoesNotPrintToPage())
            {
                ret = false;
            }
            context.ExitContainer();
            context.ExitContainer();
            if (captionRenderers != null)
            {
                // Captions below the table start at the outer height less the below-table
                // correction and the bottom margin.
                int capOffset = GetOuterHeight() - heigthCorrectionForOverflow - MarginBottom();
                foreach (TableCaptionRenderer caption in captionRenderers)
                {
                    if (caption.BelowTable())
                    {
                        LayoutPoint layouts = new LayoutPoint(MarginLeft() + collapsedBorderExtraSpaceLeft, capOffset);
                        context.EnterContainer(layouts);
                        if (!caption.DoesNotPrintToPage())
                        {
                            context.ExitContainer();
                            ret = false;
                            break;
                        }
                        context.ExitContainer();
                        capOffset += caption.GetOuterHeight();
                    }
                }
            }
            if (hasTransform)
            {
                ResetTransform(context);
            }
            context.ExitContainer();
            return ret;
        }

        /// <summary>
        /// Paints the table on the current page: background, separated border, captions above,
        /// thead (moved when the table continues from an earlier page), body sections, tfoot, extra
        /// passes for collapsed borders, and captions below. It returns the first status that is
        /// not OK.
        /// </summary>
        public override RStatus Render()
        {
            TargetRenderContext context = (TargetRenderContext)GetContext();
            RStatus ret = RStatus.OK;
            String visibility = element.Style().GetAttributeValue(CSSName.VISIBILITY, CssConstants.VISIBLE.ToString());
            if (CssConstants.HIDDEN.Equals(visibility))
            {
                return ret;
            }
            // A table ending above the page is skipped, even in by-page markup.
            if (context.GetYOffsetOnPage() + GetOuterHeight() < 0)
            {
                return ret;
            }
            if (!context.IsByPageMarkup() && context.GetYOffsetOnPage() + 1 > context.GetPageHeight())
            {
                return ret;
            }
            LayoutPoint lp = new LayoutPoint(x, GetOffsetInRow());
            context.EnterContainer(lp);
            context.EnterContainer(offset);
            // Order of transformation is a subject for discussion
            bool hasTransform = ApplyTransform(context);
            Float opacity = element.Style().GetFloatAttributeValue(CssConstants.OPACITY, 1);
            if (opacity < 1)
            {
                context.SetOpacity(opacity);
            }
            FillBackground(context);
            // The context's border set and selector are saved and restored after the sections are
            // drawn.
            HashSet<Float?> currbs = context.borders;
            Float currbtp = context.borderToPrint;
            // With collapsed borders the first pass only records border widths; with separated
            // borders the table draws its own border and sections draw every side.
            if (CollapseBorders())
            {
                context.borders = new HashSet<Float?>();
                context.borderToPrint = 0;
            }
            else
            {
                context.borderToPrint = -1;
            }
            if (!CollapseBorders())
            {
                DrawBorders(context);
            }
            // Test in situation if it is a single table cell in a reccuring section element - Table_header_group_002.pdf
            // Be careful:  Template repeated section may be never started - TableRendering_11.pdf
            if (IsTaggedOutput(context))
            {
                // In tagged output a TOC is opened as a list and any other table as a table
                // structure.
                if (GetElement().GetTag() == HtmlConstants.TOC)
                {
                    context.StartList(false, -1, -1, GetTitle(context), GetOuterWidth(), (Float)GetOuterHeight(), GetLang(), HtmlConstants.TOC.ToString());
                }
                else
                {
                    context.StartTable(null, false, GetOuterWidth(), GetOuterHeight(), 0, 0, 0, 0, GetTitle(context), GetLang(), null);
                }
            }
            // Re-Estimate header size, caption may be too broad
            if (captionRenderers != null)
            {
                context.ExitContainer();
                float capOffset = MarginTop();
                foreach (TableCaptionRenderer caption in captionRenderers)
                {
                    if (!caption.BelowTable())
                    {
                        LayoutPoint layouts = new LayoutPoint(MarginLeft() + collapsedBorderExtraSpaceLeft, capOffset);
                        context.EnterContainer(layouts);
                        RStatus rs = caption.Render();
                        if (rs != RStatus.OK && ret == RStatus.OK)
                        {
                            context.ExitContainer();
                            ret = rs;
                            break;
                        }
                        context.ExitContainer();
                        capOffset += caption.GetOuterHeight();
                    }
                }
                context.EnterContainer(offset);
            }
            float hspacing = HBorderSpacing();
            float vsp = VBorderSpacing();
            LayoutPoint spacing = new LayoutPoint(hspacing, vsp);
            context.EnterContainer(spacing);
            // Height of a header that repeats on new pages. A header taller than four fifths of
            // the page is not repeated.
            int headerHeight = GetHeaderHeight(true);
            // We need threshold - can table header fit on the empty page with reasonable free space
            if (headerHeight > context.GetPageHeight() * 4f / 5f)
            {
                headerHeight = 0;
            }
            float rowNumberWhereHeaderFits = -1;
            if (headerHeight > VBorderSpacing())
            {
                float tyoff = context.GetOffsetOnPage().Y();
                // At a table with repeated header, if it is an attempt to skip several rows at the table start because of height,
                // we have to duplicate a repeated header separatelly each time
                if (tyoff < 0)
                {
                    // So this we shall find the row where rest of the header fits to the page
                    // This is a little strange, we shall move from bottom to top and test for thead fit
                    // Why not form top to bottom? Because we should find the row where it is longest pageBreakShift and
                    // its offset is acceptable (not more than 3/4 of the page
                    int prevRowHeight = 0;
                    int prevPageBreakShift = 0;
                    if (sectionRenderers != null)
                    {
                        foreach (TableSectionRenderer sc in sectionRenderers)
                        {
                            context.EnterContainer(sc.offset);
                            for (int i = 0; i < sc.GetRowNumber(); i++)
                            {
                                TableRowRenderer row = sc.rows.Get(i);
                                context.EnterContainer(row.offset);
                                float yoff = context.GetOffsetOnPage().Y();
                                context.ExitContainer();
                                // The value stored is a y position, not a row index. A row not
                                // shifted by a page break puts the header right above it; a
                                // shifted row places it using the previous row's height and shift.
                                if (yoff >= headerHeight + VBorderSpacing())
                                {
                                    if (row.pageBreakShift < 0)
                                    {
                                        rowNumberWhereHeaderFits = yoff - headerHeight;
                                    }
                                    else
                                    {
                                        rowNumberWhereHeaderFits = yoff - prevRowHeight + prevPageBreakShift - headerHeight + 1;
                                    }
                                    // Only a keep-together row keeps the found position. Any other
                                    // row sets -2, which suppresses the repeated header and,
                                    // below, emits an empty header section.
                                    if (row.IsAvoidPageBreak())
                                    {
                                        break;
                                    }
                                    rowNumberWhereHeaderFits = -2;
                                    break;
                                }
                                prevRowHeight = row.GetHeight();
                                prevPageBreakShift = row.pageBreakShift;
                            }
                            context.ExitContainer();
                            if (rowNumberWhereHeaderFits >= 0)
                            {
                                break;
                            }
                        }
                    }
                    if (tfoot != null && rowNumberWhereHeaderFits < 0)
                    {
                        context.EnterContainer(tfoot.offset);
                        for (int i = 0; i < tfoot.GetRowNumber(); i++)
                        {
                            TableRowRenderer row = tfoot.rows.Get(i);
                            context.EnterContainer(row.offset);
                            context.ExitContainer();
                            prevRowHeight = row.GetHeight();
                            prevPageBreakShift = row.pageBreakShift;
                        }
                        context.ExitContainer();
                    }
                    if (rowNumberWhereHeaderFits >= 0)
                    {
                        // The repeated header is drawn at the found position, relative to the
                        // current page offset.
                        LayoutPoint lofs = new LayoutPoint(0, rowNumberWhereHeaderFits - tyoff);
                        context.EnterContainer(lofs);
                        thead.Render();
                        context.ExitContainer();
                    }
                }
            }
            // The header is drawn normally unless a repeated position was found; a -2 result still
            // falls here.
            if (ret == RStatus.OK && thead != null && rowNumberWhereHeaderFits < 0)
            {
                RStatus rs = thead.Render();
                if (rs != RStatus.OK)
                {
                    ret = rs;
                }
            }
            // If header is too large, it is switched on and off
            if (rowNumberWhereHeaderFits < -1)
            {
                context.StartTableSection(GetSectionType(thead), GetTitle(context), GetOuterWidth(), 1.0f, GetLang(), null);
                context.EndTableSection();
            }
            bool tblisempty = true;
            if (ret == RStatus.OK && sectionRenderers != null)
            {
                Iterator<TableSectionRenderer> iter = sectionRenderers.Iterator();
                while (iter.HasNext())
                {
                    RStatus rs = iter.Next().Render();
                    // The first status that is not OK is kept and stops drawing the rest of the
                    // bodies.
                    if (rs != RStatus.OK && ret != RStatus.DONE)
                    {
                        // or be careful
                        if (ret != RStatus.OK)
                        {
                            break;
                        }
                        else
                        {
                            ret = rs;
                            break;
                        }
                    }
                    else
                    {
                        tblisempty = false;
                    }
                }
            }
            // Rows needed in all cases for margin-left calculation in crossreftable
            if (tblisempty)
            {
                context.StartTableSection(Context.StructTag.TBody, HtmlConstants.BODY.ToString(), GetOuterWidth(), 1.0f, GetLang(), null);
                context.EndTableSection();
            }
            if (ret == RStatus.OK && tfoot != null)
            {
                RStatus rs = tfoot.Render();
                if (rs != RStatus.OK && ret == RStatus.OK)
                {
                    ret = rs;
                }
            }
            if (IsTaggedOutput(context))
            {
                if (GetElement().GetTag() == HtmlConstants.TOC)
                {
                    context.EndList(false);
                }
                else
                {
                    context.EndTable();
                }
            }
            context.ExitContainer();
            // With collapsed borders, thead, bodies and tfoot are drawn again once per recorded
            // width of at least 1, thinnest first, so thicker borders are painted over thinner
            // ones. For example, widths 1 and 3 give a pass with selector 1 and then a pass with
            // selector 3.
            if (CollapseBorders() && context.borders.Size() > 0)
            {
                ArrayList<Float?> borderpoints = new ArrayList<Float?>(context.borders);
                Collections.Sort(borderpoints);
                foreach (Float point in borderpoints)
                {
                    if (point >= 1)
                    {
                        context.borderToPrint = point;
                        context.EnterContainer(spacing);
                        // In each pass a repeated header is drawn at its moved position, and thead
                        // is also drawn at its normal position.
                        if (rowNumberWhereHeaderFits >= 0 && headerHeight > 0)
                        {
                            float tyoff = context.GetOffsetOnPage().Y();
                            if (tyoff < 0)
                            {
                                LayoutPoint lofs = new LayoutPoint(0, rowNumberWhereHeaderFits - tyoff);
                                context.EnterContainer(lofs);
                                thead.Render();
                                context.ExitContainer();
                            }
                        }
                        if (thead != null)
                        {
                            thead.Render();
                        }
                        if (sectionRenderers != null)
                        {
                            Iterator<TableSectionRenderer> iter = sectionRenderers.Iterator();
                            while (iter.HasNext())
                            {
                                iter.Next().Render();
                            }
                        }
                        if (tfoot != null)
                        {
                            tfoot.Render();
                        }
                        context.ExitContainer();
                    }
                }
            }
            context.borders = currbs;
            context.borderToPrint = currbtp;
            context.ExitContainer();
            // Captions below the table are drawn after the table containers are left, starting at
            // the outer height less the below-table correction and the bottom margin.
            if (captionRenderers != null)
            {
                int capOffset = GetOuterHeight() - heigthCorrectionForOverflow - MarginBottom();
                foreach (TableCaptionRenderer caption in captionRenderers)
                {
                    if (caption.BelowTable())
                    {
                        LayoutPoint layouts = new LayoutPoint(MarginLeft() + collapsedBorderExtraSpaceLeft, capOffset);
                        context.EnterContainer(layouts);
                        caption.Render();
                        context.ExitContainer();
                        capOffset += caption.GetOuterHeight();
                    }
                }
            }
            if (opacity < 1)
            {
                context.ResetOpacity();
            }
            if (hasTransform)
            {
                ResetTransform(context);
            }
            context.ExitContainer();
            return ret;
        }

        /// <summary>
        /// Rebuilds the flat column list from the column groups and marks the effective column
        /// count stale. With finalize set, columns without cells are removed from the end. For
        /// example, four columns of which the last two have no cells leave two.
        /// </summary>
        public virtual void RecalcCols(bool finalize)
        {
            if (colgroupRenderers == null)
            {
                return;
            }
            if (columns == null)
            {
                columns = new Vector<TableRenderer.ColumnStruct>();
            }
            else
            {
                columns.Clear();
            }
            numEffCols = -1;
            Iterator<TableColgroupRenderer> iter = colgroupRenderers.Iterator();
            while (iter.HasNext())
            {
                TableColgroupRenderer cg = iter.Next();
                // An empty column group gets a column with the group's span and width. It is added
                // to the group itself, so later calls see that column.
                if (cg.GetColNumber() == 0)
                {
                    TableColumnRenderer dummyCol = new TableColumnRenderer(cg.span, cg.GetWidthObj());
                    cg.AddChild(dummyCol);
                }
                Iterator<TableColumnRenderer> it = cg.cols.Iterator();
                while (it.HasNext())
                {
                    TableColumnRenderer col = it.Next();
                    columns.Add(new TableRenderer.ColumnStruct(col));
                }
            }
            if (finalize)
            {
                for (int i = columns.Size() - 1; i >= 0; i--)
                {
                    if (columns.Get(i).col.columnHasCells)
                    {
                        break;
                    }
                    else
                    {
                        columns.Remove(i);
                    }
                }
            }
        }

        public virtual Vector<TableRenderer.ColumnStruct> Columns()
        {
            return columns;
        }

        /// <summary>
        /// Counts column renderers across the groups; their spans are not added.
        /// </summary>
        public virtual int NumLogicalCols()
        {
            if (colgroupRenderers == null)
            {
                return 0;
            }
            int cols = 0;
            Iterator<TableColgroupRenderer> iter = colgroupRenderers.Iterator();
            while (iter.HasNext())
            {
                TableColgroupRenderer cg = iter.Next();
                cols += cg.GetColNumber();
            }
            return cols;
        }

        /// <summary>
        /// Sums the spans of the column list and caches the result until RecalcCols resets it. For
        /// example, spans 1, 2 and 1 give 4.
        /// </summary>
        public virtual int NumEffectiveCols()
        {
            if (columns == null)
            {
                return 0;
            }
            if (numEffCols < 0)
            {
                int cols = 0;
                Iterator<TableRenderer.ColumnStruct> iter = columns.Iterator();
                while (iter.HasNext())
                {
                    TableRenderer.ColumnStruct col = iter.Next();
                    cols += col.span;
                }
                numEffCols = cols;
            }
            return numEffCols;
        }

        /// <summary>
        /// Only the column groups are counted as children.
        /// </summary>
        public override int GetChildrenNumber()
        {
            if (colgroupRenderers == null)
            {
                return 0;
            }
            return colgroupRenderers.Size();
        }

        /// <summary>
        /// Finds the column covering an effective index by walking the spans. For example, with
        /// spans 1 and 3, index 2 falls in 1..3 and returns the second column. Returns null when
        /// the index lies past the last span.
        /// </summary>
        public virtual TableColumnRenderer GetEffectiveColumn(int index)
        {
            if (colgroupRenderers == null)
            {
                return null;
            }
            int i = 0;
            Iterator<TableColgroupRenderer> iter = colgroupRenderers.Iterator();
            while (iter.HasNext())
            {
                TableColgroupRenderer cg = iter.Next();
                if (cg.GetColNumber() != 0)
                {
                    Iterator<TableColumnRenderer> it = cg.cols.Iterator();
                    while (it.HasNext())
                    {
                        TableColumnRenderer col = it.Next();
                        if (index >= i && index < i + col.Span())
                        {
                            return col;
                        }
                        i += col.Span();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Span of the column covering index n, or 0 when no column covers it.
        /// </summary>
        public virtual int SpanOfEffCol(int n)
        {
            TableColumnRenderer col = GetEffectiveColumn(n);
            if (col == null)
            {
                return 0;
            }
            else
            {
                return col.Span();
            }
        }

        /// <summary>
        /// Adds a column with the given span. It goes into the last group when that group was
        /// created without an element, otherwise into a new group. The column is marked as having
        /// cells, so RecalcCols keeps it when it finalizes.
        /// </summary>
        public virtual void AppendColumn(int span)
        {
            if (colgroupRenderers == null)
            {
                colgroupRenderers = new ArrayList<TableColgroupRenderer>();
            }
            TableColgroupRenderer cg = null;
            if (colgroupRenderers.Size() == 0)
            {
                cg = new TableColgroupRenderer();
                cg.SetParent(this);
                colgroupRenderers.Add(cg);
            }
            else
            {
                cg = colgroupRenderers.Get(colgroupRenderers.Size() - 1);
                if (cg.GetElement() != null)
                {
                    cg = new TableColgroupRenderer();
                    cg.SetParent(this);
                    colgroupRenderers.Add(cg);
                }
            }
            TableColumnRenderer col = new TableColumnRenderer(span);
            col.SetParent(cg);
            col.columnHasCells = true;
            cg.AddChild(col);
        }

        /// <summary>
        /// Compares only the first row of thead and of tfoot, and counts thead as one index; body
        /// rows are counted one by one. Returns -1 when no compared row matches.
        /// </summary>
        public virtual int RowIndex(TableRowRenderer row)
        {
            int index = 0;
            if (thead != null && thead.GetRowNumber() > 0)
            {
                if (thead.rows.Get(0) == row)
                {
                    return index;
                }
                index++;
            }
            if (sectionRenderers != null)
            {
                Iterator<TableSectionRenderer> iter = sectionRenderers.Iterator();
                while (iter.HasNext())
                {
                    TableSectionRenderer section = iter.Next();
                    for (int i = 0; i < section.GetRowNumber(); ++i)
                    {
                        if (section.rows.Get(i) == row)
                        {
                            return index;
                        }
                        index++;
                    }
                }
            }
            if (tfoot != null && tfoot.GetRowNumber() > 0)
            {
                if (tfoot.rows.Get(0) == row)
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Collects destination renderers from captions, thead, the body sections and tfoot. tfoot
        /// is included only when it has rows.
        /// </summary>
        public override void GetDestinationRenderers(Map<String, Renderer> results)
        {
            if (captionRenderers != null)
            {
                foreach (TableCaptionRenderer caption in captionRenderers)
                {
                    TestForDestinations(results, caption);
                    caption.GetDestinationRenderers(results);
                }
            }
            if (thead != null)
            {
                TestForDestinations(results, thead);
                thead.GetDestinationRenderers(results);
            }
            if (sectionRenderers != null)
            {
                Iterator<TableSectionRenderer> iter = sectionRenderers.Iterator();
                while (iter.HasNext())
                {
                    TableSectionRenderer section = iter.Next();
                    TestForDestinations(results, section);
                    section.GetDestinationRenderers(results);
                }
            }
            if (tfoot != null && tfoot.GetRowNumber() > 0)
            {
                TestForDestinations(results, tfoot);
                tfoot.GetDestinationRenderers(results);
            }
        }

        /// <summary>
        /// Returns the section before the given one in stacking order: thead before the first body,
        /// the last body (or thead) before tfoot. Returns null for thead itself, for a section of
        /// another table, and for null.
        /// </summary>
        public virtual TableSectionRenderer GetSectionAbove(TableSectionRenderer tableSectionRenderer)
        {
            if (tableSectionRenderer == null)
            {
                return null;
            }
            TableSectionRenderer previousSection = null;
            if (thead != null)
            {
                previousSection = thead;
            }
            if (sectionRenderers != null)
            {
                Iterator<TableSectionRenderer> iter = sectionRenderers.Iterator();
                while (iter.HasNext())
                {
                    TableSectionRenderer section = iter.Next();
                    if (section == tableSectionRenderer)
                    {
                        return previousSection;
                    }
                    previousSection = section;
                }
            }
            if (tfoot != null && tfoot == tableSectionRenderer)
            {
                return previousSection;
            }
            return null;
        }

        /// <summary>
        /// Maps an index over all rows in thead, body, tfoot order to a row. For example, with a
        /// 2-row thead and a 3-row body, index 3 gives the body's second row. Out of range gives
        /// null.
        /// </summary>
        public virtual TableRowRenderer GetRow(int index)
        {
            if (index < 0)
            {
                return null;
            }
            if (thead != null)
            {
                if (index < thead.GetRowNumber())
                {
                    return thead.rows.Get(index);
                }
                index -= thead.GetRowNumber();
            }
            if (sectionRenderers != null)
            {
                Iterator<TableSectionRenderer> iter = sectionRenderers.Iterator();
                while (iter.HasNext())
                {
                    TableSectionRenderer section = iter.Next();
                    if (index < section.GetRowNumber())
                    {
                        return section.rows.Get(index);
                    }
                    index -= section.GetRowNumber();
                }
            }
            if (tfoot != null && index < tfoot.GetRowNumber())
            {
                return tfoot.rows.Get(index);
            }
            return null;
        }

        /// <summary>
        /// The first row of the first non-empty body section, or of tfoot when no body has rows. It
        /// is cached once found.
        /// </summary>
        public virtual TableRowRenderer GetFirstNonHeaderRow()
        {
            if (firstNonHeaderRow == null)
            {
                if (sectionRenderers != null && sectionRenderers.Size() > 0)
                {
                    Iterator<TableSectionRenderer> iter = sectionRenderers.Iterator();
                    while (iter.HasNext())
                    {
                        TableSectionRenderer sc = iter.Next();
                        if (sc.GetRowNumber() > 0)
                        {
                            firstNonHeaderRow = sc.rows.Get(0);
                            return firstNonHeaderRow;
                        }
                    }
                }
                if (tfoot != null && tfoot.GetRowNumber() > 0)
                {
                    firstNonHeaderRow = tfoot.rows.Get(0);
                    return firstNonHeaderRow;
                }
            }
            return firstNonHeaderRow;
        }

        /// <summary>
        /// The first section with rows in stacking order, or null when every section is empty.
        /// </summary>
        public virtual TableSectionRenderer TopNonEmptySection()
        {
            if (thead != null && thead.GetRowNumber() > 0)
            {
                return thead;
            }
            if (sectionRenderers != null)
            {
                Iterator<TableSectionRenderer> iter = sectionRenderers.Iterator();
                while (iter.HasNext())
                {
                    TableSectionRenderer sc = iter.Next();
                    if (sc.GetRowNumber() > 0)
                    {
                        return sc;
                    }
                }
            }
            if (tfoot != null && tfoot.GetRowNumber() > 0)
            {
                return tfoot;
            }
            return null;
        }

        public virtual int BordersAndPadding()
        {
            return BorderLeft() + BorderRight() + PaddingLeft() + PaddingRight();
        }

        /// <summary>
        /// Horizontal space outside the columns. Separated borders add both borders, both paddings
        /// and one spacing per column plus one; for example, borders 1 and 1, spacing 2 and 3
        /// columns give 10. Collapsed borders add half of each border rounded up, so 3 and 2 give 2
        /// + 1 = 3.
        /// </summary>
        public virtual int BordersPaddingAndSpacing()
        {
            if (!collapseBorders)
            {
                return BorderLeft() + BorderRight() + HBorderSpacing() * (NumEffectiveCols() + 1) + PaddingLeft() + PaddingRight();
            }
            else
            {
                return ((BorderLeft()) + 1) / 2 + ((BorderRight()) + 1) / 2;
            }
        }

        /// <summary>
        /// Collapsed tables have no border spacing; the vertical variant below behaves the same
        /// way.
        /// </summary>
        public virtual int HBorderSpacing()
        {
            if (collapseBorders)
            {
                return 0;
            }
            return BorderSpacingHorizontal();
        }

        public virtual int VBorderSpacing()
        {
            if (collapseBorders)
            {
                return 0;
            }
            return BorderSpacingVertical();
        }

        /// <summary>
        /// Stores a column edge rounded to the nearest unit, so 12.5 becomes 13. The array is sized
        /// on first use to the span total plus one and is not resized afterwards.
        /// </summary>
        public virtual void AddColumnPosition(int i, Single pos)
        {
            if (columnPos == null)
            {
                int ct = 0;
                if (columns != null)
                {
                    Iterator<TableRenderer.ColumnStruct> iter = columns.Iterator();
                    while (iter.HasNext())
                    {
                        TableRenderer.ColumnStruct cs = iter.Next();
                        ct += cs.span;
                    }
                }
                columnPos = new Integer[ct + 1];
            }
            columnPos[i] = (int)(pos + 0.5);
        }

        public virtual Integer[] ColumnPositions()
        {
            return columnPos;
        }

        public virtual Length Width()
        {
            // if this was called before Layout(), the LogicalWidth may return undefined (e.g. to count MinPrefWidth)
            return GetWidthObj();
        }

        public virtual Document Document()
        {
            return element.GetDocument();
        }

        /// <summary>
        /// Returns a new list of the sections in thead, body, tfoot order; changing it does not
        /// change the table.
        /// </summary>
        public virtual ArrayList<TableSectionRenderer> Sections()
        {
            ArrayList<TableSectionRenderer> sectionsRenderer = new ArrayList<TableSectionRenderer>();
            if (thead != null)
            {
                sectionsRenderer.Add(thead);
            }
            if (sectionRenderers != null)
            {
                sectionsRenderer.AddAll(sectionRenderers);
            }
            if (tfoot != null)
            {
                sectionsRenderer.Add(tfoot);
            }
            return sectionsRenderer;
        }

        /// <summary>
        /// New list of all rows in thead, body, tfoot order; sections without a row list are
        /// skipped.
        /// </summary>
        public virtual ArrayList<TableRowRenderer> Rows()
        {
            ArrayList<TableRowRenderer> rowsRenderer = new ArrayList<TableRowRenderer>();
            if (thead != null && thead.rows != null)
            {
                rowsRenderer.AddAll(thead.rows);
            }
            if (sectionRenderers != null)
            {
                Iterator<TableSectionRenderer> iter = sectionRenderers.Iterator();
                while (iter.HasNext())
                {
                    ArrayList<TableRowRenderer> rs = iter.Next().rows;
                    if (rs != null)
                    {
                        rowsRenderer.AddAll(rs);
                    }
                }
            }
            if (tfoot != null && tfoot.rows != null)
            {
                rowsRenderer.AddAll(tfoot.rows);
            }
            return rowsRenderer;
        }

        /// <summary>
        /// Writes a text description only when bit 8 of mode is set: the tag, offset and size, the
        /// children, the column edges, then each row's top position. For example, row heights 20
        /// and 30 print [000] [020].
        /// </summary>
        public override StringBuilder Dump(int mode, int indent)
        {
            StringBuilder sb = new StringBuilder();
            if ((mode & 8) == 0)
            {
                return sb;
            }
            StringBuilder indt = GetIndent(indent);
            sb.Append(indt).Append("table ").Append(element != null ? element.GetTag() : "empty").Append(" xoff ").Append(offset.X()).Append(" yoff ").Append(offset.Y()).Append(" w ").Append(outerWidth).Append(" h ").Append(GetOuterHeight()).Append(" {");
            if (captionRenderers != null)
            {
                foreach (TableCaptionRenderer caption in captionRenderers)
                {
                    sb.Append(caption.Dump(mode, indent + 1));
                }
            }
            if (colgroupRenderers != null)
            {
                Iterator<TableColgroupRenderer> iter = colgroupRenderers.Iterator();
                while (iter.HasNext())
                {
                    TableColgroupRenderer cg = iter.Next();
                    sb.Append(cg.Dump(mode, indent + 1));
                }
            }
            if (thead != null)
            {
                sb.Append(thead.Dump(mode, indent + 1));
            }
            if (sectionRenderers != null)
            {
                Iterator<TableSectionRenderer> iter = sectionRenderers.Iterator();
                while (iter.HasNext())
                {
                    TableSectionRenderer section = iter.Next();
                    sb.Append(section.Dump(mode, indent + 1));
                }
            }
            if (tfoot != null)
            {
                sb.Append(tfoot.Dump(mode, indent + 1));
            }
            if (columnPos != null)
            {
                DecimalFormat df2 = new DecimalFormat("000");
                df2.SetDecimalFormatSymbols(new DecimalFormatSymbols(Locale.US));
                for (int i = 0; i < columnPos.Length; i++)
                {
                    sb.Append("[" + df2.Format(columnPos[i]) + "]");
                }
                sb.Append('\n');
            }
            ArrayList<TableRowRenderer> rowsRenderer = Rows();
            {
                int rt = 0;
                {
                    DecimalFormat df2 = new DecimalFormat("000");
                    df2.SetDecimalFormatSymbols(new DecimalFormatSymbols(Locale.US));
                    for (int i = 0; i < rowsRenderer.Size(); i++)
                    {
                        sb.Append(" [" + df2.Format(rt) + "]");
                        rt += rowsRenderer.Get(i).GetHeight();
                    }
                    sb.Append("} w=" + ((int)GetOuterWidth()).ToString() + " h=" + GetOuterHeight().ToString() + "\n");
                    sb.Append('\n');
                    return sb;
                }
            }
        }

        public override bool CollapseBorders()
        {
            return collapseBorders;
        }

        public virtual Single NettoWidth()
        {
            return tableNettoWidth;
        }

        public virtual Single ContentWidth()
        {
            return contentWidth;
        }

        /// <summary>
        /// Sets the content width and derives the outer width by adding the horizontal extent, then
        /// derives the netto width. Negative widths are ignored.
        /// </summary>
        public virtual void SetContentWidth(int width)
        {
            if (width < 0)
            {
                return;
            }
            contentWidth = width;
            outerWidth = (int)(contentWidth) + HorizontalExtent();
            tableNettoWidth = outerWidth - MarginLeft() - MarginRight() - BordersPaddingAndSpacing() - collapsedBorderExtraSpaceLeft - collapsedBorderExtraSpaceRight;
        }

        /// <summary>
        /// Takes the border-box width: adds margins and collapsed extra space for the outer width.
        /// For example, 500 with margins 10 and 10 gives 520; the content width is then 520 less
        /// the horizontal extent, and the netto width is 500 less borders, padding and spacing.
        /// </summary>
        public override void SetWidth(int width)
        {
            if (width < 0)
            {
                return;
            }
            outerWidth = width + MarginLeft() + MarginRight() + collapsedBorderExtraSpaceLeft + collapsedBorderExtraSpaceRight;
            // margined
            contentWidth = outerWidth - HorizontalExtent();
            // accounts  boders and paddings only
            tableNettoWidth = width - BordersPaddingAndSpacing() - collapsedBorderExtraSpaceLeft - collapsedBorderExtraSpaceRight;
        }

        /// <summary>
        /// Takes a width that already includes margins and derives content and netto width from it.
        /// </summary>
        public override void SetOuterWidth(int width)
        {
            // POST: recalc to content
            outerWidth = width;
            contentWidth = width - HorizontalExtent();
            tableNettoWidth = outerWidth - MarginLeft() - MarginRight() - BordersPaddingAndSpacing() - collapsedBorderExtraSpaceLeft - collapsedBorderExtraSpaceRight;
        }

        /// <summary>
        /// Reverses SetWidth: outer width less margins and collapsed extra space.
        /// </summary>
        public override float GetWidth()
        {
            return outerWidth - MarginLeft() - MarginRight() - collapsedBorderExtraSpaceLeft - collapsedBorderExtraSpaceRight;
        }

        protected internal override int PaddingLeft()
        {
            // Padding counts as 0 in a collapsed table; the other three sides below behave the
            // same way.
            if (CollapseBorders() && IsTable())
            {
                return 0;
            }
            return base.PaddingLeft();
        }

        protected internal override int PaddingRight()
        {
            if (CollapseBorders() && IsTable())
            {
                return 0;
            }
            return base.PaddingRight();
        }

        protected internal override int PaddingTop()
        {
            if (CollapseBorders() && IsTable())
            {
                return 0;
            }
            return base.PaddingTop();
        }

        protected internal override int PaddingBottom()
        {
            if (CollapseBorders() && IsTable())
            {
                return 0;
            }
            return base.PaddingBottom();
        }

        public override float GetOuterWidth()
        {
            return outerWidth;
        }

        /// <summary>
        /// The top margin is dropped when the table is the parent's first child and the parent has
        /// no top border or padding.
        /// </summary>
        protected internal override int MarginTop()
        {
            int top = Length.ComputeIntValue(((EmptyBlockElement)element).GetMargins().top, availableWidth, element);
            if (parent != null && parent.IsTheFirstChild(this) && parent.BorderTop() == 0 && parent.PaddingTop() == 0)
            {
                top = 0;
            }
            return top;
        }

        /// <summary>
        /// The bottom margin is dropped in the same way when the table is the parent's last child.
        /// </summary>
        protected internal override int MarginBottom()
        {
            int bottom = Length.ComputeIntValue(((EmptyBlockElement)element).GetMargins().bottom, availableWidth, element);
            if (parent != null && parent.IsTheLastChild(this) && parent.BorderBottom() == 0 && parent.PaddingBottom() == 0)
            {
                bottom = 0;
            }
            return bottom;
        }

        /// <summary>
        /// Grows the left extra space, rounded to the nearest unit, and never shrinks it. Content
        /// width is recomputed from the unchanged outer width, so extra space reduces content
        /// width.
        /// </summary>
        public virtual void ExpandMarginLeft(Single value, Single base_)
        {
            collapsedBorderExtraSpaceLeft = Math.Max(collapsedBorderExtraSpaceLeft, (int)(value + 0.5f));
            contentWidth = outerWidth - HorizontalExtent();
            tableNettoWidth = (int)(contentWidth + 0.5f);
        }

        /// <summary>
        /// Same as the left side, but the value is truncated instead of rounded.
        /// </summary>
        public virtual void ExpandMarginRight(Single value, Single base_)
        {
            collapsedBorderExtraSpaceRight = Math.Max(collapsedBorderExtraSpaceRight, (int)(value));
            contentWidth = outerWidth - HorizontalExtent();
            tableNettoWidth = (int)(contentWidth + 0.5f);
        }

        /// <summary>
        /// Grows the top extra space and never shrinks it.
        /// </summary>
        public virtual void ExpandMarginTop(int value, Single base_)
        {
            collapsedBorderExtraSpaceTop = Math.Max(collapsedBorderExtraSpaceTop, (int)(value + 0.5f));
        }

        public virtual void ExpandMarginBottom(int value, Single base_)
        {
            collapsedBorderExtraSpaceBottom = Math.Max(collapsedBorderExtraSpaceBottom, (int)(value + 0.5f));
        }

        /// <summary>
        /// Baseline of the first cell of the first row, shifted by the vertical offset and one
        /// spacing; the outer height when the first row or its first cell is missing.
        /// </summary>
        public virtual int GetBaseline(Context context)
        {
            TableRowRenderer row = GetRow(0);
            if (row == null || row.GetEffectiveCell(0) == null || row.GetChildrenNumber() < 1)
            {
                return GetOuterHeight();
            }
            else
            {
                return row.GetEffectiveCell(0).GetBaseline(context) + VerticalOffset() + VBorderSpacing();
            }
        }

        public override Single GetX()
        {
            return x;
        }

        /// <summary>
        /// Adds both caption corrections and takes away one unit.
        /// </summary>
        public override int GetOuterHeight()
        {
            return base.GetOuterHeight() + heightCorrection + heigthCorrectionForOverflow - 1;
        }

        public virtual void SetX(Single x)
        {
            this.x = x;
        }

        /// <summary>
        /// Horizontal space outside the content. Collapsed: margins, half of each border rounded
        /// up, and the extra space; for example, margins 5 and 5 with borders 3 and 3 give 14
        /// before extra space. Separated: borders, paddings and margins.
        /// </summary>
        public override int HorizontalExtent()
        {
            if (CollapseBorders())
            {
                return MarginLeft() + MarginRight() + ((BorderLeft()) + 1) / 2 + ((BorderRight()) + 1) / 2 + collapsedBorderExtraSpaceLeft + collapsedBorderExtraSpaceRight;
            }
            else
            {
                return BorderLeft() + BorderRight() + PaddingLeft() + PaddingRight() + MarginLeft() + MarginRight();
            }
        }

        /// <summary>
        /// Vertical counterpart of HorizontalExtent, plus 1 in both modes. With collapsed borders
        /// the top border half is rounded up and the bottom half rounded down.
        /// </summary>
        protected internal override int VerticalExtent()
        {
            if (CollapseBorders())
            {
                return (BorderTop() + 1) / 2 + (BorderBottom()) / 2 + collapsedBorderExtraSpaceTop + collapsedBorderExtraSpaceBottom + MarginTop() + MarginBottom() + 1;
            }
            else
            {
                return BorderTop() + BorderBottom() + PaddingTop() + PaddingBottom() + MarginTop() + MarginBottom() + 1;
            }
        }

        /// <summary>
        /// Left distance from the outer edge to the content; with collapsed borders this is half
        /// the left border rounded up plus the extra space.
        /// </summary>
        protected internal override int HorizontalOffset()
        {
            if (CollapseBorders())
            {
                return MarginLeft() + (BorderLeft() + 1) / 2 + collapsedBorderExtraSpaceLeft;
            }
            else
            {
                return MarginLeft() + BorderLeft() + PaddingLeft();
            }
        }

        public override int VerticalOffset()
        {
            if (CollapseBorders())
            {
                return MarginTop() + (BorderTop() + 1) / 2 + collapsedBorderExtraSpaceTop;
            }
            else
            {
                return MarginTop() + BorderTop() + PaddingTop();
            }
        }

        /// <summary>
        /// With collapsed borders a bottom border of 1 keeps its full unit, and wider borders count
        /// half; separated borders add padding and one vertical spacing.
        /// </summary>
        protected internal virtual int BottomExtent(float base_)
        {
            if (CollapseBorders())
            {
                int borderBottom = BorderBottom();
                return (borderBottom == 1 ? 1 : borderBottom / 2) + collapsedBorderExtraSpaceBottom;
            }
            else
            {
                return BorderBottom() + PaddingBottom() + VBorderSpacing();
            }
        }

        /// <summary>
        /// Drops the cached count and counts again.
        /// </summary>
        public virtual int RecalcRowsNumber()
        {
            rowsnumber = 0;
            return GetRowsNumber();
        }

        /// <summary>
        /// Counts rows over thead, body sections and tfoot, and caches the result when it is
        /// positive.
        /// </summary>
        public virtual int GetRowsNumber()
        {
            if (rowsnumber > 0)
            {
                return rowsnumber;
            }
            if (thead != null && thead.rows != null)
            {
                rowsnumber += thead.rows.Size();
            }
            if (sectionRenderers != null)
            {
                Iterator<TableSectionRenderer> iter = sectionRenderers.Iterator();
                while (iter.HasNext())
                {
                    TableSectionRenderer sc = iter.Next();
                    rowsnumber += ((sc.rows == null)) ? 0 : sc.rows.Size();
                }
            }
            if (tfoot != null && tfoot.rows != null)
            {
                rowsnumber += tfoot.rows.Size();
            }
            return rowsnumber;
        }

        public virtual void AssignToRow(RowRenderer row)
        {
            this.row = row;
        }

        /// <summary>
        /// Height of thead plus one vertical spacing. It is 0 when there is no thead, or when a new
        /// page is asked about and the element's own repeat value is never.
        /// </summary>
        public virtual int GetHeaderHeight(bool newPage)
        {
            if (thead == null || newPage && element.Style().GetOwnAttribute(CSSName.REPEAT) == CSSName.NEVER)
            {
                return 0;
            }
            return thead.GetHeight() + VBorderSpacing();
        }

        public virtual bool IsHeaderRow(TableRowRenderer row)
        {
            if (thead == null)
            {
                return false;
            }
            return thead.Contains(row);
        }

        /// <summary>
        /// The structure tag for a section: THead, TBody for a body, TFoot; any other section also
        /// gets TBody.
        /// </summary>
        public virtual Context.StructTag? GetSectionType(TableSectionRenderer tableSectionRenderer)
        {
            if (thead == tableSectionRenderer)
            {
                return Context.StructTag.THead;
            }
            if (sectionRenderers != null && sectionRenderers.Contains(tableSectionRenderer))
            {
                return Context.StructTag.TBody;
            }
            if (tfoot == tableSectionRenderer)
            {
                return Context.StructTag.TFoot;
            }
            // We can not return two parameters in one call
            return Context.StructTag.TBody;
        }

        public virtual char GetFirstContentChar()
        {
            return ' ';
        }

        /// <summary>
        /// One entry of the flat column list: the column renderer and its span copied at creation,
        /// so a later span change on the renderer is not seen here.
        /// </summary>
        public class ColumnStruct
        {
            public int span;

            public TableColumnRenderer col;

            public ColumnStruct(TableColumnRenderer col)
            {
                span = (col.Span());
                this.col = col;
            }
        }
    }
}
