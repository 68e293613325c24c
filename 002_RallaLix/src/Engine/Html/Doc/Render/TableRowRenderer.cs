/*
 * Lays out, paginates and paints one table row, which sits between its parent table section and
 * the table cells it owns. Layout gives each owned cell a width taken from the table's column
 * positions, makes the row as tall as its tallest single-row cell, and then stretches those cells
 * to the row height. The rowspan methods later extend multi-row cells to the bottom of the last
 * row they cover. Pagination runs in two steps: FindAutoPageBreaks proposes breaks so that rows
 * avoiding breaks are not split, and AlignContentToPageBreaks moves the row or its cells to a
 * chosen break. Most methods walk the section's cell grid at this row's index and skip slots whose
 * primary cell belongs to another row or that continue a colspan or rowspan. Several results are
 * cached in fields, where -1 means not yet computed.
 */
namespace RallaLix.Engine.Html.Doc.Render;

using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Util;
using static RallaLix.Engine.Html.Doc.Render.To.Context;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Parser;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

/// <summary>The Class TableRowRenderer.</summary>
public class TableRowRenderer : BoxRenderer
{
    /// <summary>
    /// Cells added through AddChild, in the order they arrive, including wrapper cells created for
    /// nested tables. The list stays null until the first cell arrives, and several methods treat
    /// null as an empty row.
    /// </summary>
    public ArrayList<TableCellRenderer> cells;

    /// <summary>
    /// Absolute row number across the whole table. Subtracting Section().firstRowNo gives the index
    /// into the section's cell grid and rows list. Change it through SetRowno so the cached row
    /// above is dropped.
    /// </summary>
    public int rowno;

    /// <summary>
    /// Largest rowspan among the cells this row owns. UpdateRowspans only ever raises it. A value
    /// above 1 makes DoesNotPrintToPage, Render and PrefillBackground also consider the tallest
    /// owned cell. A value below 2 lets them skip a row that lies completely above the page.
    /// </summary>
    public int maxRowspan;

    /// <summary>
    /// Set to -1 when AlignContentToPageBreaks moves the whole row. Otherwise it accumulates how
    /// much a cell grew while being aligned to a break.
    /// </summary>
    public int pageBreakShift;

    // just a small caching for speeding up the layout:
    private int maxBottomBorder = -1;

    /// <summary>
    /// Cached largest top border of the cells in this row's grid slots; -1 until GetMaxTopBorder
    /// first runs. The row's own border is not stored here and is added again on each call.
    /// </summary>
    private int maxTopBorder = -1;

    /// <summary>
    /// Height of this row plus every row reached by the rowspans of cells it owns; -1 means
    /// recompute. Layout resets it, and so does AlignContentToPageBreaks when the row height
    /// changes.
    /// </summary>
    private int rowspannedHeight = -1;

    /// <summary>
    /// Cached result of HasSpanningOrForeignCells: -1 unknown, 1 true, 0 false. Nothing in this
    /// class resets it after the first computation.
    /// </summary>
    private sbyte allCellsChanging = -1;

    /// <summary>
    /// Cached result of GetRowAbove. SetRowno clears it when the row number changes.
    /// </summary>
    private TableRowRenderer sibling = null;

    /// <summary>Init.</summary>
    public TableRowRenderer()
        : base(null)
    {
    }

    /// <summary>Init.</summary>
    /// <param name="element">the element</param>
    public TableRowRenderer(RallaLix.Engine.Html.Doc.Elements.Element element)
        : base(element)
    {
    }

    /// <summary>Overriden from BoxRenderer.</summary>
    /// <remarks>
    /// Overriden from BoxRenderer.
    /// First of all we lay out our children, then after that we can set the width.
    /// The rest is like from BoxRenderer.
    /// </remarks>
    /// <param name="phase">pdf flow scope phase lapsed</param>
    /// <returns>the r status</returns>
    /// <exception cref="RallaLix.Engine.Html.Doc.Exceptions.Pd4mlException">the pd4 ml exception</exception>
    /// <seealso cref="BoxRenderer">for more information</seealso>
    public override RStatus Layout(Renderer.ReflowPhase? phase)
    {
        // Heights are about to be rebuilt, so the cached combined rowspan height would be stale.
        rowspannedHeight = -1;
        Context c = GetContext();
        float hBorderSpacing = Table().HBorderSpacing();
        int contentWidth = 0;
        // The row height is rebuilt from zero as the maximum over the single-row cells below.
        height = 0;
        AdjustBoxSizes(c, 0, 0, false);
        // Walks effective columns. After a cell is handled, the index jumps past the columns that
        // cell spans.
        for (int i = 0; i < Table().NumEffectiveCols(); i++)
        {
            TableSectionRenderer.CellStruct c2 = Section().CellAt(rowno - Section().firstRowNo, i);
            TableCellRenderer cell = c2.PrimaryCell();
            // Only cells that start in this slot and belong to this row are laid out here. Slots
            // filled by a span from the left or from above are left to the cell that owns them.
            if (cell == null || cell.GetParent() != this || c2.inColSpan || c2.inRowSpan)
            {
                continue;
            }
            contentWidth = 0;
            // The cell width is the sum of the spanned column widths, taken as differences of
            // neighbouring columnPos entries. For example, with columnPos {0,100,250,400}, a cell
            // at column 0 with colspan 2 gets 100 + 150 = 250. The bound on j stops a colspan that
            // runs past the last column.
            for (int j = 0; j < cell.ColSpan() && i + j + 1 < Table().columnPos.Length; j++)
            {
                contentWidth += Table().columnPos[i + j + 1] - Table().columnPos[i + j];
            }
            // A cell that ends before the last column gives up the horizontal border spacing. With
            // spacing 2, the 250 above becomes 248, because 0 + 2 < 4 - 1. A cell that reaches the
            // last column gets one extra unit instead when borders collapse.
            if (i + cell.ColSpan() < Table().columnPos.Length - 1)
            {
                contentWidth = (int)JavaCast.ToInt((contentWidth - hBorderSpacing));
            }
            else
            {
                if (CollapseBorders())
                {
                    contentWidth++;
                }
            }
            // Together with the loop's own i++, this moves i to the first column after the span.
            i += cell.ColSpan() - 1;
            // cannotStretch is saved, forced on while the cell lays out at the new container
            // width, and then restored. The container width must be set before cell.Layout and
            // reset after it, so that the cell's content sees the column width and outer layout
            // sees the old width again.
            bool stretch = c.cannotStretch;
            c.cannotStretch = true;
            c.SetNewContainerWidth(contentWidth);
            cell.Layout(phase);
            c.ResetNewContainerWidth();
            c.cannotStretch = stretch;
            // After layout, the cell's outer width is forced back to the column width, whatever
            // its content asked for.
            cell.SetOuterWidth(contentWidth);
            // Cells spanning several rows do not set this row's height. UpdateRowspans and the
            // related methods fit them later.
            if (cell.RowSpan() == 1)
            {
                height = JMath.Max(height, cell.GetOuterHeight());
            }
        }
        // The cells are stretched to the final row height, with their vertical alignment, before
        // forced CSS page breaks are registered for the row.
        SetCellHeights();
        CheckForPageBreaks(c);
        return RStatus.OK;
    }

    /// <summary>Gets the destination renderers.</summary>
    /// <param name="results">the results</param>
    public override void GetDestinationRenderers(Map<string, Renderer> results)
    {
        // A row without cells has nothing to report.
        if (cells == null)
        {
            return;
        }
        Iterator<TableCellRenderer> i = cells.Iterator();
        while (i.HasNext())
        {
            TableCellRenderer cell = i.Next();
            // Each cell is tested as a destination itself, and then its own subtree is searched.
            TestForDestinations(results, cell);
            cell.GetDestinationRenderers(results);
        }
    }

    /// <summary>Override to detect the start of a new page, and respect page-break css properties.</summary>
    /// <remarks>
    /// Override to detect the start of a new page, and respect page-break css properties. Overriden
    /// from
    /// <see cref="RallaLix.Engine.Html.Doc.Render.BoxRenderer.CheckForPageBreaks(RallaLix.Engine.Html.Doc.Render.To.Context)"/>
    /// .
    /// </remarks>
    /// <param name="context">the context</param>
    /// <returns>the r status</returns>
    /// <exception cref="RallaLix.Engine.Html.Doc.Exceptions.Pd4mlException">the pd4 ml exception</exception>
    protected internal override RStatus CheckForPageBreaks(Context context)
    {
        // Rows created without an element, through the parameterless constructor, never register
        // CSS breaks.
        if (element == null)
        {
            return RStatus.OK;
        }
        PageBreakRef newPageBreak = null;
        TableRowRenderer prevR = GetRowAbove();
        // With collapsed borders, a break before this row reserves half of the row above's bottom
        // border, using integer division: a border of 5 gives 2. Otherwise it reserves 0.
        int extentOwn = Table().CollapseBorders() ? prevR != null && prevR.GetMaxBottomBorder() > 0
            ? prevR.GetMaxBottomBorder() / 2
            : 0 : 0;
        // A break after this row reserves half of this row's own largest bottom border.
        int extentTrail = Table().CollapseBorders() ? (GetMaxBottomBorder() > 0 ? GetMaxBottomBorder() / 2 : 0) : 0;
        CSSValue pagebreakValue = element.PageBreakBeforeObj();
        // The values always, left and right all produce the same break before the row. Through
        // CreateAssignedPageBreak it is attached to the bottom of the row above.
        if (CSSName.ALWAYS == pagebreakValue)
        {
            newPageBreak = CreateAssignedPageBreak(true, extentOwn);
        }
        else
        {
            if (CSSName.LEFT == pagebreakValue)
            {
                newPageBreak = CreateAssignedPageBreak(true, extentOwn);
            }
            else
            {
                if (CSSName.RIGHT == pagebreakValue)
                {
                    newPageBreak = CreateAssignedPageBreak(true, extentOwn);
                }
            }
        }
        // page-break-after is read second. If both properties are set, its break replaces the one
        // made for page-break-before, so at most one break is added.
        pagebreakValue = element.PageBreakAfterObj();
        if (CSSName.ALWAYS == pagebreakValue)
        {
            newPageBreak = CreateAssignedPageBreak(false, extentTrail);
        }
        else
        {
            if (CSSName.LEFT == pagebreakValue)
            {
                newPageBreak = CreateAssignedPageBreak(false, extentTrail);
            }
            else
            {
                if (CSSName.RIGHT == pagebreakValue)
                {
                    newPageBreak = CreateAssignedPageBreak(false, extentTrail);
                }
            }
        }
        if (null != newPageBreak)
        {
            context.AddPageBreak(newPageBreak);
        }
        return RStatus.OK;
    }

    /// <summary>Align content to page breaks.</summary>
    /// <param name="pbObj">the page break obj</param>
    /// <returns>the int</returns>
    /// <exception cref="RallaLix.Engine.Html.Doc.Exceptions.Pd4mlException">the pd4 ml exception</exception>
    /// <seealso cref="BoxRenderer.AlignContentToPageBreaks(PageBreakRef)"/>
    public override int AlignContentToPageBreaks(PageBreakRef pbObj)
    {
        // The container is entered at the row offset, so GetAbsYOffset is the row top. Every
        // return path below calls ExitContainer to keep the context balanced.
        TargetRenderContext trc = (TargetRenderContext)GetContext();
        trc.EnterContainer(offset);
        int originalHeight = height;
        float yOffsetPage = trc.GetAbsYOffset();
        int originVal = pbObj.GetOffset();
        int extent = GetRowspannedHeight();
        // A row that ends more than 20 units above the break is untouched. For example, a row at y
        // 100 with extent 50 and a break at 200 gives 150 < 180, so nothing is done.
        if (yOffsetPage + extent < originVal - 20)
        {
            trc.ExitContainer();
            return trc.PageBreaksCount();
        }
        // Whole-row moves are considered only when the row avoids breaks, when the style attribute
        // read through baa.bgq.aks() equals ALWAYS, or when this is a page-break row.
        if (IsAvoidPageBreak() || element.Style().GetAttribute(baa.bgq.aks()) == CSSName.ALWAYS
             || this is TablePageBreakRowRenderer)
        {
            // The repeated header height counts only for a break-avoiding row whose slots are all
            // its own, and only if the header is at most 4/5 of the page. On a 1000-unit page, a
            // header of 850 is treated as 0.
            int headerHeight = Table().GetHeaderHeight(true);
            if (!IsAvoidPageBreak() || HasSpanningOrForeignCells() || headerHeight > trc.GetPageHeight() * 4f / 5)
            {
                headerHeight = 0;
            }
            // The break came from content inside this row.
            if (pbObj.OriginatedByChildOf(this))
            {
                // A top-attached break below a repeated header, on a row that is not the first
                // body row, only marks the row as moved. Page offsets and the break offset are
                // then recalculated, and the row offset itself is left unshifted.
                if (pbObj.attachedToTop && headerHeight > 0 && this != Table().GetFirstNonHeaderRow())
                {
                    // we are the cause for this break : but we can move only, because of the header
                    pageBreakShift = -1;
                    trc.ExitContainer();
                    trc.ForcePageOffsetRecalc();
                    pbObj.RecalcOffset();
                    return trc.PageBreaksCount();
                }
            }
            else
            {
                // we are not the cause for this break : maybe it affects our upper border only ?
                int extentOwn = 0;
                // A break at the bottom of the row above pushes this row to the break. The shift
                // adds the header height and the top-border extent. For example, a break at 900, a
                // row at 880, a header of 40 and an extent of 2 give a shift of 62.
                if (!pbObj.attachedToTop && pbObj.originator == GetRowAbove())
                {
                    offset.ShiftY(originVal - yOffsetPage + headerHeight + CalcExtent(pbObj));
                    pageBreakShift = -1;
                    trc.ExitContainer();
                    trc.ForcePageOffsetRecalc();
                    return trc.PageBreaksCount();
                }
                // The break falls inside this row, and the row plus the header fits on one page,
                // so moving the row can help.
                if (originVal < yOffsetPage + extent && extent + headerHeight < trc.GetPageHeight())
                {
                    extentOwn = CalcExtent(pbObj);
                    // we are not the cause for the break, but we are in the way
                    if (originVal >= yOffsetPage - extentOwn)
                    {
                        offset.ShiftY(originVal - yOffsetPage + headerHeight + extentOwn);
                        pageBreakShift = -1;
                        trc.ExitContainer();
                        trc.ForcePageOffsetRecalc();
                        return trc.PageBreaksCount();
                    }
                }
            }
        }
        // If the row did not move as a whole, the break is passed to each cell that starts in this
        // row. Cells owned by other rows and rowspan continuation slots are skipped.
        for (int i = 0; i < Table().NumEffectiveCols(); i++)
        {
            TableSectionRenderer.CellStruct c2 = Section().CellAt(rowno - Section().firstRowNo, i);
            TableCellRenderer cell = c2.PrimaryCell();
            if (cell == null)
            {
                continue;
            }
            if (cell.GetParent() != this)
            {
                continue;
            }
            if (c2.inRowSpan)
            {
                continue;
            }
            int originalCellHeight = cell.GetOuterHeight();
            cell.AlignContentToPageBreaks(pbObj);
            int changedCellHeight = cell.GetOuterHeight();
            if (changedCellHeight != originalCellHeight)
            {
                // Records the growth on top of any earlier shift. For example, with a shift of 0,
                // a cell growing from 50 to 80 gives 80 - (50 - 0) = 30.
                pageBreakShift = changedCellHeight - (originalCellHeight - pageBreakShift);
            }
            // As in Layout, only single-row cells may raise the row height.
            if (cell.RowSpan() == 1)
            {
                height = JMath.Max(height, changedCellHeight);
            }
        }
        // When the row grew, the combined rowspan height is invalidated and the cells are
        // stretched again. Passing true leaves the vertical alignment offsets as they were.
        if (originalHeight != height)
        {
            rowspannedHeight = -1;
            SetCellHeights(true);
        }
        trc.ExitContainer();
        return trc.PageBreaksCount();
    }

    /// <summary>Calculate page break extent.</summary>
    /// <param name="pbObj">the page break ref obj</param>
    /// <returns>the int</returns>
    public virtual int CalcExtent(PageBreakRef pbObj)
    {
        // The result is the space kept above this row's content when it starts a page.
        int extentOwn = 0;
        int maxTopBorder = GetMaxTopBorder();
        if (CollapseBorders())
        {
            // Collapsed borders reserve half of the top border rounded up, then give back up to 3
            // units for thin borders, never going below 0. A border of 5 gives 3. A border of 1
            // gives 1 - 2, clamped to 0. A border of 0 gives (-1)/2 + 1 = 1, then 1 - 3, clamped
            // to 0.
            extentOwn = (maxTopBorder - 1) / 2 + 1;
            if (maxTopBorder < 3)
            {
                extentOwn -= 3 - maxTopBorder;
                if (extentOwn < 0)
                {
                    extentOwn = 0;
                }
            }
            // A row pushed down by a bottom-attached break from the row above, when that row has
            // spanning or foreign cells, keeps its full top border. That border then stays apart
            // from the bottom border left on the previous page.
            if (extentOwn == 0 && pbObj.originator == GetRowAbove() && !pbObj.attachedToTop && HasSpanningOrForeignCells())
            {
                // we are pushed down because of page break rules, meaning that the bottom border
                // of previous row has to be separated to our top border
                extentOwn = maxTopBorder;
            }
        }
        else
        {
            // With separated borders, the vertical border spacing is reserved instead.
            extentOwn = Table().VBorderSpacing();
        }
        return extentOwn;
    }

    /// <summary>
    /// Returns true when any grid slot of this row is empty, is owned by another row, or continues
    /// a rowspan from above. The first answer is cached in allCellsChanging and reused from then
    /// on.
    /// </summary>
    private bool HasSpanningOrForeignCells()
    {
        if (allCellsChanging >= 0)
        {
            return allCellsChanging > 0;
        }
        for (int i = 0; i < Table().NumEffectiveCols(); i++)
        {
            TableSectionRenderer.CellStruct cs = Section().CellAt(rowno - Section().firstRowNo, i);
            TableCellRenderer cell = cs.PrimaryCell();
            if (cell == null || cell.GetParent() != this || cs.inRowSpan)
            {
                allCellsChanging = 1;
                return true;
            }
        }
        allCellsChanging = 0;
        return false;
    }

    /// <summary>Checks if is header row.</summary>
    /// <returns>true, if is header row</returns>
    public virtual bool IsHeaderRow()
    {
        // The table decides whether this row belongs to the header.
        return Table().IsHeaderRow(this);
    }

    /// <summary>Creates the assigned page break.</summary>
    /// <param name="above">the above</param>
    /// <param name="extent">the extent</param>
    /// <returns>the page break ref</returns>
    public override Context.PageBreakRef CreateAssignedPageBreak(bool above, int extent)
    {
        // Breaks below the row use the base behaviour. A break above the row becomes a break below
        // the row above, so a before-break on row N and an after-break on row N-1 share an
        // originator, which the duplicate check in FindAutoPageBreaks compares. The first row of
        // the section hands the break to the section.
        if (!above)
        {
            return base.CreateAssignedPageBreak(above, extent);
        }
        TableRowRenderer prev = GetRowAbove();
        if (prev != null)
        {
            return prev.CreateAssignedPageBreak(false, extent);
        }
        return Section().CreateAssignedPageBreak(above, extent);
    }

    /// <summary>Checks for rowspanned cells.</summary>
    /// <returns>true, if successful</returns>
    public virtual bool HasRowspannedCells()
    {
        // Returns true if any slot continues a rowspan from above or holds a cell spanning more
        // than one row. Slots with no struct are skipped.
        int numCols = Table().NumEffectiveCols();
        int realRowno = rowno - Section().firstRowNo;
        for (int i = 0; i < numCols; i++)
        {
            TableSectionRenderer.CellStruct cs = Section().CellAt(realRowno, i);
            if (cs == null)
            {
                continue;
            }
            if (cs.inRowSpan || (cs.PrimaryCell() != null && (cs.PrimaryCell().RowSpan() > 1)))
            {
                // this row has row spanned cells
                return true;
            }
        }
        return false;
    }

    /// <summary>Checks if is collapsed side covered.</summary>
    /// <param name="side">the side</param>
    /// <param name="width">the width</param>
    /// <returns>true, if is collapsed side covered</returns>
    public virtual bool IsCollapsedSideCovered(string side, float width)
    {
        // Reports whether the cells along one side of the row have borders at least width wide, so
        // that side needs no extra drawing. It is never covered with a non-positive width,
        // separated borders or no section.
        if (width <= 0 || !CollapseBorders() || Section() == null)
        {
            return false;
        }
        int numCols = Table().NumEffectiveCols();
        int realRowno = rowno - Section().firstRowNo;
        if (numCols <= 0)
        {
            return false;
        }
        // For the side handled with BorderTop and a width of at most 1, the row above covers it on
        // its own. That row must have cells and no rowspans, its bottom border must be at least
        // width, and the attribute read with aJN must be present with a value other than
        // baa.bgq.jB(), which is also the default when the attribute is absent.
        if (JString.Equals(baa.bgq.Mm(), side) && width <= 1)
        {
            TableRowRenderer above = GetRowAbove();
            if (above != null && above.cells != null && !above.HasRowspannedCells() && !JString.Equals(baa.bgq.jB(), above.element.Style().GetAttributeValue(baa.bgq.aJN(), baa.bgq.jB())) && above.BorderBottom() >= width)
            {
                return true;
            }
        }
        // last column check
        bool rtl = GetElement().IsRTL();
        // For the side compared with mb(), only the first column is checked (the last in RTL). For
        // the side compared with Lg(), only the last column is checked (the first in RTL). Every
        // column is checked for the other sides.
        for (int i = 0; i < numCols; i++)
        {
            if (JString.Equals(baa.bgq.mb(), side))
            {
                if (i != (rtl ? (numCols - 1) : 0))
                {
                    continue;
                }
            }
            if (JString.Equals(baa.bgq.Lg(), side))
            {
                if (i != (rtl ? 0 : (numCols - 1)))
                {
                    continue;
                }
            }
            TableSectionRenderer.CellStruct cs = Section().CellAt(realRowno, i);
            TableCellRenderer cell = cs == null ? null : cs.PrimaryCell();
            // A slot without a primary cell leaves the side uncovered.
            if (cell == null)
            {
                // no cell: cell originates from earlier rowspan
                return false;
            }
            // For the sides handled with BorderTop and BorderBottom, colspan continuation slots
            // are skipped because their primary cell was already checked at its first column. Left
            // and right checks still look at them.
            if (!cs.inColSpan || (!JString.Equals(baa.bgq.Mm(), side) && !JString.Equals(baa.bgq.Mn(), side)))
            {
                int bw;
                string attr;
                // Picks the cell's border width on the requested side and the style attribute that
                // belongs to that side.
                if (JString.Equals(baa.bgq.Mm(), side))
                {
                    bw = cell.BorderTop();
                    attr = baa.bgq.aJl();
                }
                else
                {
                    if (JString.Equals(baa.bgq.Mn(), side))
                    {
                        bw = cell.BorderBottom();
                        attr = baa.bgq.aJN();
                    }
                    else
                    {
                        if (JString.Equals(baa.bgq.mb(), side))
                        {
                            bw = cell.BorderLeft();
                            attr = baa.bgq.aJn();
                        }
                        else
                        {
                            // right side
                            bw = cell.BorderRight();
                            attr = baa.bgq.aJm();
                        }
                    }
                }
                // One cell with a narrower border, or with the side's attribute equal to
                // baa.bgq.jB() (also its default), makes the whole side uncovered.
                if ((bw < width) || JString.Equals(baa.bgq.jB(),
                                           cell.GetElement()
                                           .Style()
                                           .GetAttributeValue(attr, baa.bgq.jB())))
                {
                    return false;
                }
            }
        }
        // Every checked slot had a wide enough border.
        return true;
    }

    /// <summary>Gets the rowspanned height.</summary>
    /// <returns>the rowspanned height</returns>
    public virtual int GetRowspannedHeight()
    {
        // Returns the cached value until Layout or AlignContentToPageBreaks resets it to -1.
        if (rowspannedHeight >= 0)
        {
            return rowspannedHeight;
        }
        // Starts from this row's own height.
        rowspannedHeight = GetHeight();
        int numCols = Table().NumEffectiveCols();
        int lastRowNo = rowno;
        int rowIndex = rowno - Section().firstRowNo;
        for (int i = 0; i < numCols; i++)
        {
            TableSectionRenderer.CellStruct cs = Section().CellAt(rowIndex, i);
            if (cs == null)
            {
                continue;
            }
            // Only cells this row owns extend the range. Spans that reach this row from above are
            // ignored. For example, row 3 owning a cell with rowspan 3 gives lastRowNo 5.
            if (cs.PrimaryCell() != null && cs.PrimaryCell().GetParent() == this)
            {
                // real
                lastRowNo = JMath.Max(lastRowNo, rowno + cs.PrimaryCell().RowSpan() - 1);
            }
        }
        if (rowno != lastRowNo)
        {
            // Continuing that example, the heights of rows 4 and 5 are added. Rows the table
            // cannot return are skipped.
            for (int i = rowno + 1; i <= lastRowNo; i++)
            {
                TableRowRenderer row = Table().GetRow(i);
                if (row != null)
                {
                    rowspannedHeight += row.GetHeight();
                }
            }
        }
        return rowspannedHeight;
    }

    /// <summary>Find auto page breaks.</summary>
    /// <param name="pbreaks">the pbreaks</param>
    /// <param name="top">the top</param>
    /// <param name="pheight">the pheight</param>
    /// <returns>the r status</returns>
    /// <exception cref="RallaLix.Engine.Html.Doc.Exceptions.Pd4mlException">the pd4 ml exception</exception>
    public override RStatus FindAutoPageBreaks(List<PageBreakRef> pbreaks, int top, int pheight)
    {
        RStatus rc = RStatus.OK;
        TargetRenderContext context = (TargetRenderContext)GetContext();
        // Positions are measured from the row top. Every exit below leaves this container again.
        context.EnterContainer(offset);
        int extent = GetRowspannedHeight();
        float yOffsetPage = context.GetAbsYOffset();
        // Rows ending more than 20 units above the checked area, or starting below one page height
        // from its top, are outside this pass.
        if (yOffsetPage + extent < top - 20 || yOffsetPage > top + context.GetPageHeight())
        {
            // we are out of the currently checked area
            context.ExitContainer();
            return rc;
        }
        // Only rows that avoid page breaks try to move as a whole. All other rows go straight to
        // their cells.
        if (IsAvoidPageBreak())
        {
            TableRowRenderer aboveRow = GetRowAbove();
            // The header that repeats on the next page is counted with its spacing, unless it is
            // taller than 4/5 of a page, in which case it is ignored.
            int headerHeight = Table().GetHeaderHeight(false);
            if (headerHeight > context.GetPageHeight() * 4f / 5)
            {
                headerHeight = 0;
            }
            if (headerHeight > 0)
            {
                headerHeight += Table().VBorderSpacing();
            }
            int topBorder = aboveRow != null ? aboveRow.GetMaxBottomBorder() : 0;
            int aboveHeight = aboveRow != null ? aboveRow.GetHeight() : 0;
            // With collapsed borders, room is kept for about half of the row above's bottom
            // border. A border of 4 gives (4 + 1) / 2 + 1 = 3.
            int extraTopOffset = Table().CollapseBorders() ? (topBorder > 0
                ? (topBorder + 1) / 2 + 1 : 0)
                : 0;
            // Rows with spanning or foreign slots measure only themselves. Other rows measure
            // their full rowspan extent plus the header that will repeat above them.
            int cumulativeHeight = HasSpanningOrForeignCells() ? GetHeight() : extent + headerHeight;
            // A first body row too tall for any page gets no break, because moving it would not
            // make it fit.
            if (cumulativeHeight < context.GetPageHeight() || this != Table().GetFirstNonHeaderRow())
            {
                // is row bottom overlapping in the next page and top was in the actually rendered page ?
                // -> mark for page break
                if (yOffsetPage + extent > top + pheight || yOffsetPage - aboveHeight < top && yOffsetPage + cumulativeHeight > top + pheight)
                {
                    // Spanning rows are moved only when their height fits on a page.
                    if (!HasSpanningOrForeignCells() || cumulativeHeight < context.GetPageHeight())
                    {
                        PageBreakRef pbreak;
                        bool skip = false;
                        // The first body row asks for a break above the whole table, so the table
                        // starts on the next page. An offset of 0 means the table already starts
                        // at the very top, where a break would gain nothing, so it is skipped.
                        if (this == Table().GetFirstNonHeaderRow())
                        {
                            pbreak = Table().CreateAssignedPageBreak(true, 0);
                            if (pbreak.GetOffset() == 0)
                            {
                                // we are at the very beginning: we can not be rejected
                                // by the pagebreak analysis, introduce a negative
                                // marker in that case
                                skip = true;
                            }
                        }
                        else
                        {
                            // Other rows break just above themselves, keeping room for the border.
                            pbreak = CreateAssignedPageBreak(true, extraTopOffset);
                        }
                        // BreakObjCollector Column problem fix
                        foreach (PageBreakRef other in pbreaks)
                        {
                            if (other.originator == pbreak.originator && other.attachedToTop == pbreak.attachedToTop)
                            {
                                skip = true;
                            }
                        }
                        if (!skip)
                        {
                            foreach (PageBreakRef other in context.pageBreaks)
                            {
                                if (other.originator == pbreak.originator && other.attachedToTop == pbreak.attachedToTop)
                                {
                                    skip = true;
                                }
                            }
                        }
                        if (!skip)
                        {
                            // A new break stops the walk. The returned status carries code 1
                            // instead of OK.
                            pbreaks.Add(pbreak);
                            context.ExitContainer();
                            return new RStatus(1, context);
                        }
                    }
                }
            }
        }
        // Without a whole-row break, each real cell searches its own content. The status of the
        // last cell that returned something other than OK is passed up.
        for (int i = 0; i < Table().NumEffectiveCols(); i++)
        {
            TableSectionRenderer.CellStruct cs = Section().CellAt(rowno - Section().firstRowNo, i);
            TableCellRenderer cell = cs.PrimaryCell();
            if (cell == null)
            {
                continue;
            }
            if (cs.inColSpan)
            {
                // do nothing here, take only real cells into account
                continue;
            }
            if (cs.inRowSpan)
            {
                // do nothing here, take only real cells into account
                continue;
            }
            RStatus localRc = cell.FindAutoPageBreaks(pbreaks, top, pheight);
            if (localRc != RStatus.OK)
            {
                rc = localRc;
            }
        }
        context.ExitContainer();
        return rc;
    }

    /// <summary>Gets the vertical offset to child elements.</summary>
    /// <returns>the vertical offset to child elements</returns>
    public override int VerticalOffset()
    {
        // Content starts below half of the largest top border plus the row's own border and
        // padding. For example, 5, 1 and 2 give 2 + 1 + 2 = 5.
        return GetMaxTopBorder() / 2 + BorderTop() + PaddingTop();
    }

    /// <summary>This method gets the absolute vertical position of the border box.</summary>
    /// <remarks>This method gets the absolute vertical position of the border box. The absolute vertical position starts at 0 and is constantly increasing to the bottom.
    /// This method might deliver invalid results if the layout has not been done before by Layout(true,true).
    /// </remarks>
    /// <returns>the absolute vertical position</returns>
    public override int GetAbsVerticalPosition()
    {
        // The row offset is relative to its section, so the section's absolute position is added.
        // A missing offset counts as 0.
        return (offset != null ? ((int)JavaCast.ToInt((offset.Y()))) : 0) + Section().GetAbsVerticalPosition();
    }

    /// <summary>This method gets the absolute horizontal position of the border box.</summary>
    /// <remarks>This method gets the absolute horizontal position of the border box. The absolute horizontal position starts at 0 and is constantly increasing to the bottom.
    /// This method might deliver invalid results if the layout has not been done before by Layout(true,true).
    /// </remarks>
    /// <returns>the absolute horizontal position</returns>
    public override int GetAbsHorizontalPosition()
    {
        // Adds the row's horizontal offset to the section's absolute position in the same way.
        return (offset != null ? ((int)JavaCast.ToInt((offset.X()))) : 0) + Section().GetAbsHorizontalPosition();
    }

    /// <summary>Sets the rowno.</summary>
    /// <param name="rowno">the new rowno</param>
    public virtual void SetRowno(int rowno)
    {
        // The cached row above depends on the row number, so it is dropped when the number
        // changes.
        if (this.rowno != rowno)
        {
            sibling = null;
        }
        this.rowno = rowno;
    }

    /// <summary>Sets the cell heights.</summary>
    /// <exception cref="RallaLix.Engine.Html.Doc.Exceptions.Pd4mlException">the pd4 ml exception</exception>
    public virtual void SetCellHeights()
    {
        SetCellHeights(false);
    }

    /// <summary>Sets the cell heights.</summary>
    /// <param name="omitValign">the omit valign</param>
    /// <exception cref="RallaLix.Engine.Html.Doc.Exceptions.Pd4mlException">the pd4 ml exception</exception>
    public virtual void SetCellHeights(bool omitValign)
    {
        // Stretches each single-row cell this row owns to the row height. Rowspanned cells are
        // sized by the rowspan methods instead.
        for (int i = 0; i < Table().NumEffectiveCols(); i++)
        {
            TableSectionRenderer.CellStruct cs = Section().CellAt(rowno - Section().firstRowNo, i);
            TableCellRenderer cell = cs.PrimaryCell();
            if (cell == null || cell.GetParent() != this)
            {
                continue;
            }
            if (cs.inColSpan)
            {
                continue;
            }
            if (cs.inRowSpan)
            {
                continue;
            }
            if (cell.RowSpan() != 1)
            {
                continue;
            }
            cell.SetOuterHeight(height);
            // vertical alignment
            if (!omitValign)
            {
                // A middle-aligned cell is shifted by half of the free space and a bottom-aligned
                // cell by all of it. With height 60 and content 40, that is 10 and 20. Other cells
                // keep their current offset.
                if (cell.AlignedMiddle())
                {
                    cell.valignOffset = (int)JavaCast.ToInt((cell.height - cell.contentHeight)) / 2;
                }
                else
                {
                    if (cell.AlignedBottom())
                    {
                        cell.valignOffset = (int)JavaCast.ToInt((cell.height - cell.contentHeight));
                    }
                }
            }
        }
    }

    /// <summary>Update rowspans.</summary>
    /// <exception cref="RallaLix.Engine.Html.Doc.Exceptions.Pd4mlException">the pd4 ml exception</exception>
    public virtual void UpdateRowspans()
    {
        UpdateRowspans(false);
    }

    /// <summary>Update rowspans.</summary>
    /// <param name="omitValign">the omit valign</param>
    /// <exception cref="RallaLix.Engine.Html.Doc.Exceptions.Pd4mlException">the pd4 ml exception</exception>
    public virtual void UpdateRowspans(bool omitValign)
    {
        // combined height cache
        HashMap<int?, int?> cache = null;
        // The first pass records, for each rowspan count, the tallest owned cell with that count.
        // Two cells with rowspan 3 and heights 120 and 150 give {3: 150}.
        int numCols = Table().NumEffectiveCols();
        for (int col = 0; col < numCols; col++)
        {
            TableSectionRenderer.CellStruct cs = Section().CellAt(rowno - Section().firstRowNo, col);
            TableCellRenderer cell = cs.PrimaryCell();
            if (cell == null || cell.GetParent() != this)
            {
                continue;
            }
            if (cs.inColSpan)
            {
                continue;
            }
            if (cs.inRowSpan)
            {
                continue;
            }
            if (cell.RowSpan() < 2)
            {
                continue;
            }
            maxRowspan = JMath.Max(maxRowspan, cell.RowSpan());
            if (cache == null)
            {
                cache = new HashMap<int?, int?>();
            }
            int height = cell.GetOuterHeight();
            int? combinedHeight = cache.Get(cell.RowSpan());
            if (combinedHeight == null)
            {
                combinedHeight = JInteger.ValueOf(0);
            }
            height = JMath.Max((int)combinedHeight, height);
            cache.Put(cell.RowSpan(), height);
        }
        for (int col = 0; col < numCols; col++)
        {
            TableSectionRenderer.CellStruct cs = Section().CellAt(rowno - Section().firstRowNo, col);
            TableCellRenderer cell = cs.PrimaryCell();
            if (cell == null || cell.GetParent() != this)
            {
                continue;
            }
            if (cs.inColSpan)
            {
                continue;
            }
            if (cs.inRowSpan)
            {
                continue;
            }
            if (cell.RowSpan() < 2)
            {
                continue;
            }
            maxRowspan = JMath.Max(maxRowspan, cell.RowSpan());
            // The last spanned row is clamped to the section, so a rowspan running past the
            // section ends at its last row.
            int maxIndex = JMath.Min(Section().rows.Size() - 1, rowno - Section().firstRowNo + cell.RowSpan() - 1);
            TableRowRenderer targetRow = Section().rows.Get(maxIndex);
            int oTop = (int)JavaCast.ToInt((offset.Y()));
            // Space from this row's top to the bottom of the last spanned row. For example, a top
            // of 100 and a target row at 180 with height 40 give 120.
            int height = ((int)JavaCast.ToInt((targetRow.offset.Y()))) + targetRow.GetHeight() - oTop;
            // The cache is filled here, because the first pass visited the same cells.
            int combinedHeight = cache == null ? 0 : cache.Get(cell.RowSpan()).Value;
            // corrective action
            if (height < combinedHeight)
            {
                Section().DistributeRowspanHeight(rowno - Section().firstRowNo, maxIndex, combinedHeight - height + 1);
                // recalculate required row height
                height = ((int)JavaCast.ToInt((targetRow.offset.Y()))) + targetRow.GetHeight() - oTop;
            }
            // The cell takes exactly the spanned space, then gets the same alignment offsets as in
            // SetCellHeights.
            cell.SetOuterHeight(height);
            // vertical alignment
            if (!omitValign)
            {
                if (cell.AlignedMiddle())
                {
                    cell.valignOffset = (int)JavaCast.ToInt((cell.height - cell.contentHeight)) / 2;
                }
                else
                {
                    if (cell.AlignedBottom())
                    {
                        cell.valignOffset = (int)JavaCast.ToInt((cell.height - cell.contentHeight));
                    }
                }
            }
        }
    }

    /// <summary>Gets the rowspans.</summary>
    /// <param name="rowspans">the rowspans</param>
    /// <returns>the rowspans</returns>
    public virtual ArrayList<TableSectionRenderer.CellStruct> GetRowspans(ArrayList<TableSectionRenderer.CellStruct> rowspans)
    {
        // Appends the cells this row owns that span two or more rows to the caller's list and
        // returns that same list.
        int numCols = Table().NumEffectiveCols();
        for (int col = 0; col < numCols; col++)
        {
            TableSectionRenderer.CellStruct cs = Section().CellAt(rowno - Section().firstRowNo, col);
            TableCellRenderer cell = cs.PrimaryCell();
            if (cell == null || cell.GetParent() != this)
            {
                continue;
            }
            if (cs.inColSpan)
            {
                continue;
            }
            if (cs.inRowSpan)
            {
                continue;
            }
            if (cell.RowSpan() < 2)
            {
                continue;
            }
            rowspans.Add(cs);
        }
        return rowspans;
    }

    /// <summary>Update rowspan heights.</summary>
    /// <exception cref="RallaLix.Engine.Html.Doc.Exceptions.Pd4mlException">the pd4 ml exception</exception>
    public virtual void UpdateRowspanHeights()
    {
        // ownHeight tracks the tallest rowspanned cell. mod records whether any target row was
        // moved.
        int ownHeight = -1;
        bool mod = false;
        int numCols = Table().NumEffectiveCols();
        for (int col = 0; col < numCols; col++)
        {
            TableSectionRenderer.CellStruct cs = Section().CellAt(rowno - Section().firstRowNo, col);
            TableCellRenderer cell = cs.PrimaryCell();
            if (cell == null || cell.GetParent() != this)
            {
                continue;
            }
            if (cs.inColSpan)
            {
                continue;
            }
            if (cs.inRowSpan)
            {
                continue;
            }
            if (cell.RowSpan() < 2)
            {
                continue;
            }
            ownHeight = JMath.Max(ownHeight, cell.GetOuterHeight());
            int maxIndex = JMath.Min(Section().rows.Size() - 1, rowno - Section().firstRowNo + cell.RowSpan() - 1);
            TableRowRenderer targetRow = Section().rows.Get(maxIndex);
            int oTop = (int)JavaCast.ToInt((offset.Y()));
            // Here height is the bottom of the last spanned row in section coordinates. A positive
            // adjustment means the cell is taller than the rows it spans. A cell of 150 over a
            // span of 120 gives 30.
            int height = ((int)JavaCast.ToInt((targetRow.offset.Y()))) + targetRow.GetHeight();
            int adjustment = cell.GetOuterHeight() - (height - oTop);
            if (adjustment > 0)
            {
                mod = true;
                // Only the last spanned row is shifted down. Earlier rowspanned cells of this row
                // are then refit: a cell whose span is now taller than this row height takes the
                // span height.
                targetRow.offset.ShiftY(adjustment);
                for (int i = 0; i < col; i++)
                {
                    cs = Section().CellAt(rowno - Section().firstRowNo, i);
                    cell = cs.PrimaryCell();
                    if (cell == null || cell.GetParent() != this)
                    {
                        continue;
                    }
                    if (cs.inColSpan)
                    {
                        continue;
                    }
                    if (cs.inRowSpan)
                    {
                        continue;
                    }
                    if (cell.RowSpan() < 2)
                    {
                        continue;
                    }
                    maxIndex = JMath.Min(Section().rows.Size() - 1, rowno - Section().firstRowNo + cell.RowSpan() - 1);
                    targetRow = Section().rows.Get(maxIndex);
                    oTop = (int)JavaCast.ToInt((offset.Y()));
                    height = ((int)JavaCast.ToInt((targetRow.offset.Y()))) + targetRow.GetHeight();
                    if (this.height - (height - oTop) < 0)
                    {
                        cell.SetOuterHeight(height - oTop);
                    }
                }
            }
            else
            {
                // A cell that already fits is stretched to the full spanned height.
                cell.SetOuterHeight(height - oTop);
            }
        }
        // After the loop, height again refers to the row's own field. A zero-height row, where a
        // target row moved and a rowspanned cell is taller, grows the section by the difference
        // and takes the cell's height.
        if (height == 0 & mod && ownHeight > height)
        {
            if (ownHeight - height > 0)
            {
                Section().SetHeight(Section().GetHeight() + ownHeight - height);
            }
            SetHeight(ownHeight);
        }
    }

    /// <summary>Align rowspan heights.</summary>
    /// <exception cref="RallaLix.Engine.Html.Doc.Exceptions.Pd4mlException">the pd4 ml exception</exception>
    public virtual void AlignRowspanHeights()
    {
        // Each owned rowspanned cell that is shorter than its spanned rows is grown to them. Cells
        // are never shrunk and rows are never moved.
        int numCols = Table().NumEffectiveCols();
        for (int col = 0; col < numCols; col++)
        {
            TableSectionRenderer.CellStruct cs = Section().CellAt(rowno - Section().firstRowNo, col);
            TableCellRenderer cell = cs.PrimaryCell();
            if (cell == null || cell.GetParent() != this)
            {
                continue;
            }
            if (cs.inColSpan)
            {
                continue;
            }
            if (cs.inRowSpan)
            {
                continue;
            }
            if (cell.RowSpan() < 2)
            {
                continue;
            }
            int maxIndex = JMath.Min(Section().rows.Size() - 1, rowno - Section().firstRowNo + cell.RowSpan() - 1);
            TableRowRenderer targetRow = Section().rows.Get(maxIndex);
            int oTop = (int)JavaCast.ToInt((offset.Y()));
            int height = ((int)JavaCast.ToInt((targetRow.offset.Y()))) + targetRow.GetHeight();
            int adjustment = height - oTop - cell.GetOuterHeight();
            if (adjustment > 0)
            {
                cell.SetOuterHeight(height - oTop);
            }
        }
    }

    /// <summary>Expand height.</summary>
    /// <param name="dif">the dif</param>
    /// <exception cref="RallaLix.Engine.Html.Doc.Exceptions.Pd4mlException">the pd4 ml exception</exception>
    public override void ExpandHeight(int dif)
    {
        // Grows the row, then stretches and realigns its single-row cells.
        height += dif;
        SetCellHeights();
    }

    /// <summary>Gets the max top border.</summary>
    /// <returns>the max top border</returns>
    public virtual int GetMaxTopBorder()
    {
        // The cache holds only the cells' maximum. The row's own top border is merged in on each
        // call.
        if (maxTopBorder >= 0)
        {
            return maxTopBorder;
        }
        for (int i = 0; i < Table().NumEffectiveCols(); i++)
        {
            TableSectionRenderer.CellStruct cs = Section().CellAt(rowno - Section().firstRowNo, i);
            if (cs.PrimaryCell() == null)
            {
                continue;
            }
            if (cs.inColSpan)
            {
                continue;
            }
            // Every cell listed in the slot counts, including slots that continue a rowspan from
            // above. Colspan continuations are skipped because their primary column was already
            // counted.
            foreach (TableCellRenderer tcr in cs.cells)
            {
                maxTopBorder = JMath.Max(maxTopBorder, tcr.BorderTop());
            }
        }
        return JMath.Max(maxTopBorder, BorderTop());
    }

    /// <summary>Gets the max bottom border.</summary>
    /// <returns>the max bottom border</returns>
    public virtual int GetMaxBottomBorder()
    {
        // Works like GetMaxTopBorder, using bottom borders.
        if (maxBottomBorder >= 0)
        {
            return maxBottomBorder;
        }
        for (int i = 0; i < Table().NumEffectiveCols(); i++)
        {
            TableSectionRenderer.CellStruct cs = Section().CellAt(rowno - Section().firstRowNo, i);
            if (cs.PrimaryCell() == null)
            {
                continue;
            }
            if (cs.inColSpan)
            {
                continue;
            }
            foreach (TableCellRenderer tcr in cs.cells)
            {
                maxBottomBorder = JMath.Max(maxBottomBorder, tcr.BorderBottom());
            }
        }
        return JMath.Max(maxBottomBorder, BorderBottom());
    }

    /// <summary>Does not print to page.</summary>
    /// <returns>true, if row is placed vertically not in the rendering scope of its parent</returns>
    public override bool DoesNotPrintToPage()
    {
        // rc starts as true, meaning there is nothing to print. It turns false as soon as
        // something visible is found.
        bool rc = true;
        TargetRenderContext context = (TargetRenderContext)GetContext();
        context.EnterContainer(offset);
        LayoutPoint p = context.GetOffsetOnPage();
        int extent = 0;
        // Rowspanned cells reach below the row, so the tallest owned cell is measured as well.
        if (maxRowspan > 1)
        {
            // calc max cell height
            for (int i = 0; i < Table().NumEffectiveCols(); i++)
            {
                TableSectionRenderer.CellStruct cs = Section().CellAt(rowno - Section().firstRowNo, i);
                TableCellRenderer cell = cs.PrimaryCell();
                if (cell == null || cell.GetParent() != this)
                {
                    continue;
                }
                if (cs.inColSpan)
                {
                    continue;
                }
                if (cs.inRowSpan)
                {
                    continue;
                }
                extent = JMath.Max(extent, cell.GetHeight());
            }
        }
        // Row and cells end at or above the page top.
        if (p.Y() + JMath.Max(extent, GetHeight()) <= 0)
        {
            context.ExitContainer();
            return rc;
        }
        // Outside by-page markup, a row whose top border begins at or below the page bottom does
        // not print.
        if (!context.IsByPageMarkup() && p.Y() + GetMaxTopBorder() >= context.GetPageHeight())
        {
            context.ExitContainer();
            return rc;
        }
        // A row above the page top with no rowspans has nothing hanging into the page.
        if (p.Y() + height < 0 && maxRowspan < 2)
        {
            // one row back screen
            context.ExitContainer();
            return rc;
        }
        // optimizer: omit if invisible marker flags are set
        if (HasBorder())
        {
            context.ExitContainer();
            return false;
        }
        Color bgcol = element.Style().GetOwnColorAttributeValue(baa.bgq.aar(), null);
        if (bgcol != null && bgcol.alpha > 0)
        {
            context.ExitContainer();
            return false;
        }
        if (element.Style().GetAttribute(baa.bgq.aHa()) != null)
        {
            // background image
            context.ExitContainer();
            return false;
        }
        bool rtl = GetElement().IsRTL();
        // Otherwise the row prints if any visible owned cell prints. In RTL, a cell's x is
        // mirrored within the table's net width: a width of 500, a column position of 100 and a
        // cell width of 150 give x = 250.
        for (int i = 0; i < Table().NumEffectiveCols(); i++)
        {
            TableSectionRenderer.CellStruct cs = Section().CellAt(rowno - Section().firstRowNo, i);
            TableCellRenderer cell = cs.PrimaryCell();
            if (cell == null || cell.GetParent() != this)
            {
                continue;
            }
            if (cs.inColSpan)
            {
                continue;
            }
            if (cs.inRowSpan)
            {
                continue;
            }
            if (p.Y() + cell.GetHeight() < 0)
            {
                // a cell that is out of screen
                continue;
            }
            LayoutPoint lp = new LayoutPoint(rtl ? Table().NettoWidth() - Table().columnPos[i] - cell.GetWidth() : Table().columnPos[i], 0);
            context.EnterContainer(lp);
            rc = cell.DoesNotPrintToPage();
            context.ExitContainer();
            if (!rc)
            {
                break;
            }
        }
        context.ExitContainer();
        return rc;
    }

    /// <summary>Overriden from BoxRenderer.</summary>
    /// <remarks>
    /// Overriden from BoxRenderer.
    /// The first thing we did there was executing the layout. Relayout not necessary as we can extend
    /// the line.
    /// </remarks>
    /// <returns>the r status</returns>
    /// <exception cref="RallaLix.Engine.Html.Doc.Exceptions.Pd4mlException">the pd4 ml exception</exception>
    /// <seealso cref="BoxRenderer">for further informations.</seealso>
    public override RStatus Render()
    {
        RStatus rc = RStatus.OK;
        TargetRenderContext context = (TargetRenderContext)GetContext();
        // The row takes the table's content width before anything is drawn.
        SetOuterWidth(JavaCast.ToInt((Table().ContentWidth())));
        context.EnterContainer(offset);
        LayoutPoint p = context.GetOffsetOnPage();
        int extent = 0;
        if (maxRowspan > 1)
        {
            // calc max cell height
            for (int i = 0; i < Table().NumEffectiveCols(); i++)
            {
                TableSectionRenderer.CellStruct cs = Section().CellAt(rowno - Section().firstRowNo, i);
                TableCellRenderer cell = cs.PrimaryCell();
                if (cell == null || cell.GetParent() != this)
                {
                    continue;
                }
                if (cs.inColSpan)
                {
                    continue;
                }
                if (cs.inRowSpan)
                {
                    continue;
                }
                extent = JMath.Max(extent, cell.GetHeight());
            }
        }
        // Same visibility test as DoesNotPrintToPage: row and owned cells end above the page.
        if (p.Y() + JMath.Max(extent, GetHeight()) <= 0)
        {
            context.ExitContainer();
            return rc;
        }
        // for semi-transparent support
        float sgaOpacity = element.Style().GetFloatAttributeValue(baa.bgq.Jy(), 1f);
        if (sgaOpacity < 1)
        {
            context.SetOpacity(sgaOpacity);
        }
        // A row starting below the page bottom returns a new status made from the context instead
        // of OK.
        if (!context.IsByPageMarkup() && p.Y() + GetMaxTopBorder() >= context.GetPageHeight())
        {
            rc = new RStatus((Context)context);
            if (sgaOpacity < 1)
            {
                context.ResetOpacity();
            }
            context.ExitContainer();
            return rc;
        }
        if (p.Y() + height < 0 && maxRowspan < 2)
        {
            // one row back screen
            if (sgaOpacity < 1)
            {
                context.ResetOpacity();
            }
            context.ExitContainer();
            return rc;
        }
        // For tagged output, the cells are wrapped in a row element, or in a list item when the
        // table is a TOC. This happens only for rows with cells and only when borderToPrint is not
        // positive. The matching end call below uses the same condition.
        if (cells != null && !cells.IsEmpty() && IsTaggedOutput(context) && context.borderToPrint <= 0)
        {
            if (Table().GetElement().GetTag() != HtmlConstants.TOC)
            {
                context.StartRow(null, null, false, false, IsHeaderRow(), GetTitle(context), GetOuterWidth(), GetOuterHeight(), GetLang(), null);
            }
            else
            {
                context.StartListItem(Renderer.XmlMark.TOC, false, baa.bgq.M(), -1, GetTitle(context), GetOuterWidth(), GetOuterHeight(), null, GetLang(), baa.bgq.BSc(), false);
            }
        }
        bool rtl = GetElement().IsRTL();
        for (int i = 0; i < Table().NumEffectiveCols(); i++)
        {
            TableSectionRenderer.CellStruct cs = Section().CellAt(rowno - Section().firstRowNo, i);
            TableCellRenderer cell = cs.PrimaryCell();
            if (cell == null || cell.GetParent() != this)
            {
                continue;
            }
            if (cs.inColSpan)
            {
                continue;
            }
            if (cs.inRowSpan)
            {
                continue;
            }
            if (p.Y() + cell.GetHeight() < 0)
            {
                // a cell that is out of screen
                continue;
            }
            // Cells are entered at their column position, mirrored for RTL as in
            // DoesNotPrintToPage.
            LayoutPoint lp = new LayoutPoint(rtl ? Table().NettoWidth() - Table().columnPos[i] - cell.GetWidth() : Table().columnPos[i], 0);
            context.EnterContainer(lp);
            RStatus lastRc = cell.Render();
            context.ExitContainer();
            // The first status other than OK from a cell is kept, and later ones are ignored.
            if (lastRc != RStatus.OK && rc == RStatus.OK)
            {
                rc = lastRc;
            }
        }
        if (cells != null && !cells.IsEmpty() && IsTaggedOutput(context) && context.borderToPrint <= 0)
        {
            if (Table().GetElement().GetTag() != HtmlConstants.TOC)
            {
                context.EndRow();
            }
            else
            {
                context.EndListItem(null, false);
            }
        }
        // Rows with rowspans skip border drawing here.
        if (cells != null && !HasRowspannedCells())
        {
            // for border drawing feature: boder drawing done elsewhere
            // for rowspanned cell rows, remained within TableRenderer : so draw done
            // in TableRenderer if no border collapsing were done
            DrawBorders(context);
        }
        if (sgaOpacity < 1)
        {
            context.ResetOpacity();
        }
        context.ExitContainer();
        return rc;
    }

    /// <summary>Prefill background.</summary>
    /// <param name="context">the context</param>
    /// <returns>the r status</returns>
    /// <exception cref="RallaLix.Engine.Html.Doc.Exceptions.Pd4mlException">the pd4 ml exception</exception>
    public virtual RStatus PrefillBackground(TargetRenderContext context)
    {
        RStatus rc = RStatus.OK;
        // During a border pass, where borderToPrint is at least 1, backgrounds are not filled.
        if (context.borderToPrint >= 1)
        {
            return rc;
        }
        // Width and visibility are set up as in Render, so backgrounds are filled where the cells
        // are painted later.
        SetOuterWidth(JavaCast.ToInt((Table().ContentWidth())));
        context.EnterContainer(offset);
        LayoutPoint p = context.GetOffsetOnPage();
        int extent = 0;
        if (maxRowspan > 1)
        {
            // calc max cell height
            for (int i = 0; i < Table().NumEffectiveCols(); i++)
            {
                TableSectionRenderer.CellStruct cs = Section().CellAt(rowno - Section().firstRowNo, i);
                TableCellRenderer cell = cs.PrimaryCell();
                if (cell == null || cell.GetParent() != this)
                {
                    continue;
                }
                if (cs.inColSpan)
                {
                    continue;
                }
                if (cs.inRowSpan)
                {
                    continue;
                }
                extent = JMath.Max(extent, cell.GetHeight());
            }
        }
        if (p.Y() + JMath.Max(extent, GetHeight()) <= 0)
        {
            context.ExitContainer();
            return rc;
        }
        // Outside by-page markup, nothing is filled once the current position is already past the
        // page bottom.
        if (!context.IsByPageMarkup() && context.GetYOffsetOnPage() + 1 > context.GetPageHeight())
        {
            context.ExitContainer();
            return rc;
        }
        // for semi-transparent support
        float sgaOpacity = element.Style().GetFloatAttributeValue(baa.bgq.Jy(), 1f);
        if (sgaOpacity < 1)
        {
            context.SetOpacity(sgaOpacity);
        }
        // Backgrounds are filled only for rows with cells, under the row's opacity.
        if (cells != null)
        {
            FillBackground(context);
        }
        if (sgaOpacity < 1)
        {
            context.ResetOpacity();
        }
        context.ExitContainer();
        return rc;
    }

    /// <summary>Adds the child.</summary>
    /// <param name="renderer">the renderer</param>
    /// <returns>the renderer</returns>
    public override Renderer AddChild(Renderer renderer)
    {
        // Null renderers and hidden elements are not added, and the caller gets null.
        if (renderer == null)
        {
            return null;
        }
        if (renderer.element.GetDisplayType() == CSSName.NONE)
        {
            return null;
        }
        if (cells == null)
        {
            cells = new ArrayList<TableCellRenderer>();
        }
        TableCellRenderer tcr;
        // A cell is kept in this row's list and also placed in the section's grid.
        if (renderer is TableCellRenderer)
        {
            tcr = (TableCellRenderer)renderer;
            cells.Add(tcr);
            renderer.SetParent(this);
            TableSectionRenderer section = Section();
            if (section != null)
            {
                section.AddCell(tcr, this);
            }
        }
        else
        {
            // A table placed directly in a row is wrapped in a new cell built from the table's own
            // element. The caller gets whatever the wrapper cell's AddChild returns.
            if (renderer is TableRenderer)
            {
                tcr = new TableCellRenderer(renderer.element);
                tcr.SetParent(this);
                cells.Add(tcr);
                renderer.SetParent(tcr);
                renderer = tcr.AddChild(renderer);
                TableSectionRenderer section = Section();
                if (section != null)
                {
                    section.AddCell(tcr, this);
                }
            }
            else
            {
                // Page breaks are handed to the section and returned without any border
                // adjustment.
                if (renderer is PageBreakRenderer)
                {
                    // add it to the section to handle it
                    Section().AddChild(renderer);
                    Section().SwapLastChildren();
                    return renderer;
                }
                else
                {
                    // Any other renderer is dropped.
                    return null;
                }
            }
        }
        // now calculate the margin, padding etc. to the even pixel:
        if (CollapseBorders())
        {
            // With collapsed borders, each shared edge compares the two borders. The thinner side
            // gains padding, or the table gains margin, equal to half the difference rounded up. A
            // cell left border of 1 against a table left border of 4 gives (4 - 1 + 1) / 2 = 2
            // extra left padding.
            float ca = availableWidth;
            TableCellRenderer prevCell = tcr.PrevCellInRow();
            TableCellRenderer nextCell = tcr.NextCellInRow();
            HashSet<TableCellRenderer> aboveCells = tcr.CellsAbove();
            // The first cell in the row is matched against the table's left border. Later cells
            // are matched against the previous cell's right border.
            if (prevCell == null)
            {
                int tcrBorder = tcr.BorderLeft();
                int tableBorder = Table().BorderLeft();
                if (tableBorder > tcrBorder)
                {
                    int shift = (tableBorder - tcrBorder + 1) / 2;
                    tcr.ExpandPaddingLeft(shift, ca);
                }
                else
                {
                    if (tcrBorder > tableBorder)
                    {
                        int shift = (tcrBorder - tableBorder + 1) / 2;
                        Table().ExpandMarginLeft(shift, ca);
                    }
                }
            }
            else
            {
                int tcrBorder = tcr.BorderLeft();
                int prevBorder = prevCell.BorderRight();
                if (prevBorder > tcrBorder)
                {
                    int shift = (prevBorder - tcrBorder + 1) / 2;
                    tcr.ExpandPaddingLeft(shift, ca);
                }
                else
                {
                    if (tcrBorder > prevBorder)
                    {
                        int shift = (tcrBorder - prevBorder + 1) / 2;
                        prevCell.ExpandPaddingRight(shift, ca);
                    }
                }
            }
            // A following cell, if any, is matched right edge to left edge in the same way.
            if (nextCell != null)
            {
                int tcrBorder = tcr.BorderRight();
                int nextBorder = nextCell.BorderLeft();
                if (nextBorder > tcrBorder)
                {
                    int shift = (nextBorder - tcrBorder + 1) / 2;
                    tcr.ExpandPaddingRight(shift, ca);
                }
                else
                {
                    if (tcrBorder > nextBorder)
                    {
                        int shift = (tcrBorder - nextBorder + 1) / 2;
                        nextCell.ExpandPaddingLeft(shift, ca);
                    }
                }
            }
            // With cells above, the new cell's top border is matched against each of their bottom
            // borders. Without them, it is matched against the table's top border.
            if (aboveCells != null)
            {
                int tcrBorder = tcr.BorderTop();
                if (aboveCells.Size() > 0)
                {
                    foreach (TableCellRenderer aboveCell in aboveCells)
                    {
                        if (aboveCell != null)
                        {
                            int aboveBorder = aboveCell.BorderBottom();
                            if (aboveBorder > tcrBorder)
                            {
                                int shift = (aboveBorder - tcrBorder + 1) / 2;
                                tcr.ExpandPaddingTop(shift, ca);
                            }
                            else
                            {
                                if (tcrBorder > aboveBorder)
                                {
                                    int shift = (tcrBorder - aboveBorder + 1) / 2;
                                    aboveCell.ExpandPaddingBottom(shift, ca);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                int tcrBorder = tcr.BorderTop();
                int tableBorder = Table().BorderTop();
                if (tableBorder > tcrBorder)
                {
                    int shift = (tableBorder - tcrBorder + 1) / 2;
                    tcr.ExpandPaddingTop(shift, ca);
                }
                else
                {
                    if (tcrBorder > tableBorder)
                    {
                        int shift = (tcrBorder - tableBorder + 1) / 2;
                        Table().ExpandMarginTop(shift, ca);
                    }
                }
            }
        }
        return renderer;
    }

    /// <summary>End of row.</summary>
    /// <exception cref="RallaLix.Engine.Html.Doc.Exceptions.Pd4mlException">the pd4 ml exception</exception>
    public virtual void EndOfRow()
    {
        // Matches the right border of the row's last listed cell against the table's right border.
        // This applies only with collapsed borders.
        if (cells == null || cells.Size() == 0)
        {
            return;
        }
        if (!CollapseBorders())
        {
            return;
        }
        float ca = availableWidth;
        TableCellRenderer lastCell = cells.Get(cells.Size() - 1);
        int bagbw = lastCell.BorderRight();
        int tabbw = Table().BorderRight();
        int maxStyle = 0;
        // When the last cell's right-border attribute equals baa.bgq.agM(), the larger border
        // width is added to the shift. For example, with table 4 and cell 2 the shift is (2 + 1) /
        // 2 = 1 normally, and 1 + 4 = 5 with that value.
        string action = lastCell.Style().GetAttributeValue(baa.bgq.aJm(), baa.bgq.jB());
        if (JString.Equals(baa.bgq.agM(), action))
        {
            maxStyle = JMath.Max(bagbw, tabbw);
        }
        if (tabbw > bagbw)
        {
            int shift = (tabbw - bagbw + 1) / 2 + maxStyle;
            lastCell.ExpandPaddingRight(shift, ca);
        }
        else
        {
            if (bagbw > tabbw)
            {
                int shift = (bagbw - tabbw + 1) / 2 + maxStyle;
                Table().ExpandMarginRight(shift, ca);
            }
        }
    }

    /// <summary>End of rows.</summary>
    /// <exception cref="RallaLix.Engine.Html.Doc.Exceptions.Pd4mlException">the pd4 ml exception</exception>
    public virtual void EndOfRows()
    {
        if (cells == null || cells.Size() == 0)
        {
            return;
        }
        if (!CollapseBorders())
        {
            return;
        }
        // Called for the final row. It does the right-edge work of EndOfRow, then matches each
        // cell's bottom border against the table's. Here half the difference is rounded down, and
        // the available height is passed instead of the width.
        EndOfRow();
        for (int col = 0; col < Table().NumEffectiveCols(); col++)
        {
            TableSectionRenderer.CellStruct cs = Section().CellAt(rowno - Section().firstRowNo, col);
            TableCellRenderer cell = cs.PrimaryCell();
            if (cell == null || cs.inColSpan)
            {
                continue;
            }
            float ca = availableHeight;
            int bagbw = cell.BorderBottom();
            int tabbw = Table().BorderBottom();
            if (tabbw > bagbw)
            {
                int shift = (tabbw - bagbw) / 2;
                cell.ExpandPaddingBottom(shift, ca);
            }
            else
            {
                if (bagbw > tabbw)
                {
                    int shift = (bagbw - tabbw) / 2;
                    Table().ExpandMarginBottom(shift, ca);
                }
            }
        }
    }

    /// <summary>Collapse borders.</summary>
    /// <returns>true, if successful</returns>
    public override bool CollapseBorders()
    {
        // A row without a table never collapses borders.
        return (Table() != null && Table().CollapseBorders());
    }

    /// <summary>Gets the children number.</summary>
    /// <returns>the children number</returns>
    public override int GetChildrenNumber()
    {
        if (cells == null)
        {
            return 0;
        }
        return cells.Size();
    }

    /// <summary>Gets the table.</summary>
    /// <returns>the table</returns>
    public virtual TableRenderer Table()
    {
        // Rows normally sit in a section inside the table, so the grandparent is the table. When
        // there is no grandparent, the parent itself is cast to a table.
        if (GetParent() == null || GetParent().GetParent() == null)
        {
            return (TableRenderer)GetParent();
        }
        return (TableRenderer)GetParent().GetParent();
    }

    /// <summary>Gets the section.</summary>
    /// <returns>the section</returns>
    public virtual TableSectionRenderer Section()
    {
        // The parent is cast directly. Callers that use firstRowNo or the grid rely on the parent
        // being a section.
        return (TableSectionRenderer)GetParent();
    }

    /// <summary>Gets the row above.</summary>
    /// <returns>the row above</returns>
    public virtual TableRowRenderer GetRowAbove()
    {
        // Row 0 has no row above.
        if (rowno <= 0)
        {
            return null;
        }
        if (sibling == null)
        {
            // get it lazily from cache
            if (rowno - 1 - Section().firstRowNo < 0)
            {
                sibling = Table().GetRow(rowno - 1);
            }
            else
            {
                sibling = Section().rows.Get(rowno - 1 - Section().firstRowNo);
            }
        }
        // Page-break rows are skipped by asking them for their own row above. The cache then holds
        // the real row.
        if (sibling is TablePageBreakRowRenderer)
        {
            sibling = sibling.GetRowAbove();
        }
        return sibling;
    }

    /// <summary>Num logical cells.</summary>
    /// <returns>the int</returns>
    public virtual int NumLogicalCells()
    {
        if (cells == null)
        {
            return 0;
        }
        // Counts listed cells, whatever their spans.
        return cells.Size();
    }

    /// <summary>Num effective cells.</summary>
    /// <returns>the int</returns>
    public virtual int NumEffectiveCells()
    {
        if (cells == null)
        {
            return 0;
        }
        // Adds up the colspans, so cells with spans 2, 1 and 3 give 6.
        int size = 0;
        Iterator<TableCellRenderer> i = cells.Iterator();
        while (i.HasNext())
        {
            TableCellRenderer cell = i.Next();
            size += cell.ColSpan();
        }
        return size;
    }

    /// <summary>Gets the logical cell.</summary>
    /// <param name="index">the index</param>
    /// <returns>the logical cell</returns>
    public virtual TableCellRenderer GetLogicalCell(int index)
    {
        if (cells == null)
        {
            return null;
        }
        // Indexes the listed cells in insertion order, not grid columns.
        return cells.Get(index);
    }

    /// <summary>Gets the effective cell.</summary>
    /// <param name="index">the index</param>
    /// <returns>the effective cell</returns>
    public virtual TableCellRenderer GetEffectiveCell(int index)
    {
        if (cells == null)
        {
            return null;
        }
        // Reads the grid, so the result may be a cell owned by another row that spans into this
        // one.
        return Section().CellAt(rowno - Section().firstRowNo, index).PrimaryCell();
    }

    /// <summary>Eff col to log col.</summary>
    /// <param name="index">the index</param>
    /// <returns>the int</returns>
    public virtual int EffColToLogCol(int index)
    {
        if (cells == null)
        {
            return -1;
        }
        // i counts listed cells and j is the first effective column of the current cell. With
        // spans 2, 1 and 3, effective column 4 lies in 3..5 and gives 2. Columns past the end give
        // -1.
        int i = 0;
        int j = 0;
        Iterator<TableCellRenderer> it = cells.Iterator();
        while (it.HasNext())
        {
            TableCellRenderer c = it.Next();
            if (index >= j && index < j + c.ColSpan())
            {
                return i;
            }
            i++;
            j += c.ColSpan();
        }
        return -1;
    }

    /// <summary>Log col to eff col.</summary>
    /// <param name="index">the index</param>
    /// <returns>the int</returns>
    public virtual int LogColToEffCol(int index)
    {
        if (cells == null)
        {
            return -1;
        }
        // With spans 2, 1 and 3, logical column 2 gives effective column 3. An index past the last
        // cell gives -1.
        int column = 0;
        int effcol = 0;
        Iterator<TableCellRenderer> it = cells.Iterator();
        while (it.HasNext())
        {
            TableCellRenderer c = it.Next();
            if (index == column)
            {
                return effcol;
            }
            column++;
            effcol += c.ColSpan();
        }
        return -1;
    }

    /// <summary>Gets the cell index.</summary>
    /// <param name="cell">the cell</param>
    /// <returns>the cell index</returns>
    public virtual int GetCellIndex(TableCellRenderer cell)
    {
        return cell.ECol();
    }

    /// <summary>Gets the cell horizontal offset.</summary>
    /// <param name="cell">the cell</param>
    /// <returns>the cell horizontal offset</returns>
    public virtual int GetCellHorizontalOffset(TableCellRenderer cell)
    {
        // The cell's left edge is the table's column position at the cell's effective column.
        return Table().columnPos[cell.ECol()];
    }

    /// <summary>Dump.</summary>
    /// <param name="mode">the mode</param>
    /// <param name="indent">the indent</param>
    /// <returns>the string builder</returns>
    /// <seealso cref="RallaLix.Engine.Html.Doc.Render.BoxRenderer.Dump(int,int)"/>
    public override StringBuilder Dump(int mode, int indent)
    {
        // One line names the row's tag, or a fixed text without an element. Each cell's dump
        // follows, indented one level deeper.
        StringBuilder sb = new StringBuilder(GetIndent(indent) + baa.bgq.hS());
        sb.Append(element != null ? (object)element.GetTag() : baa.bgq.avD()).Append(baa.bgq.KW());
        if (cells != null)
        {
            Iterator<TableCellRenderer> i = cells.Iterator();
            while (i.HasNext())
            {
                TableCellRenderer cell = i.Next();
                sb.Append(cell.Dump(mode, indent + 1));
            }
        }
        return sb;
    }

    /// <summary>Checks for header cells.</summary>
    /// <returns>true, if successful</returns>
    public virtual bool HasHeaderCells()
    {
        // Looks only at the element's direct children for a TH tag, not at the cell renderers.
        if (element != null && element.GetChildren() != null)
        {
            Iterator<RallaLix.Engine.Html.Doc.Elements.Element> i = element.GetChildren().Iterator();
            while (i.HasNext())
            {
                RallaLix.Engine.Html.Doc.Elements.Element e = i.Next();
                if (e.GetTag() == HtmlConstants.TH)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
