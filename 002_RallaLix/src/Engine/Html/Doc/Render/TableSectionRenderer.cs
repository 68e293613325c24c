/*
 * Lays out, paginates and paints one group of table rows, working with a grid of cell slots.
 * AddChild collects row renderers into rows, wrapping stray cells, nested tables and page breaks
 * in rows. AddCell records each cell into grid, a row-by-column matrix whose rows are indexed by
 * row number minus firstRowNo. Layout stacks the rows and then grows them until every rowspanning
 * cell fits, using the Distribute family, which gives extra height to percent rows, then auto
 * rows, then all rows by height. The page-break passes and Render enter the section's offset on
 * the context, and every return path exits it again.
 */
using System;
using RallaLix.Engine.Html.Doc.Css;
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Doc.Render
{
	/// <summary>
	/// TableSectionRenderer.
	/// </summary>
	public class TableSectionRenderer : BoxRenderer
	{
		/// <summary>
		/// rowspan, if any, will have rows from containing row to container row plus rowspan
		/// </summary>
		public ArrayList<TableRowRenderer> rows;

		/// <summary>
		/// Table-wide number of the first row here; subtracting it from a row's rowno gives that
		/// row's index in both rows and grid.
		/// </summary>
		public int firstRowNo;

		/// <summary>
		/// cell-builder.
		/// </summary>
		public Vector<RowStruct> grid;

		/// <summary>
		/// While set, AddCell returns at once and leaves grid untouched.
		/// </summary>
		private bool needsCellRecalc;

		/// <summary>
		/// Instantiates a new TableSectionRenderer.
		/// </summary>
		public TableSectionRenderer()
			: this((Element)null)
		{
		}

		/// <summary>
		/// Instantiates a new TableSectionRenderer.
		/// </summary>
		/// <param name="element">the element.</param>
		public TableSectionRenderer(Element element)
			: base(element)
		{
			// grid is created here, but rows is created lazily by AddChild, so methods test rows
			// for null yet use grid freely.
			grid = new Vector<RowStruct>();
		}

		/// <summary>
		/// Sets the firstRowno.
		/// </summary>
		/// <param name="firstRowNo">the new firstRowno.</param>
		public virtual void SetFirstRowno(int firstRowNo)
		{
			// Layout renumbers rows from this value, so a change takes effect on the next Layout.
			this.firstRowNo = firstRowNo;
		}

		/// <summary>
		/// Contains.
		/// </summary>
		/// <param name="row">the row.</param>
		/// <returns>the bool.</returns>
		public virtual bool Contains(TableRowRenderer row)
		{
			// Also false before the first child has been added, while rows is still null.
			return rows != null && rows.Contains(row);
		}

		/// <summary>
		/// Layout.
		/// </summary>
		/// <param name="phase">the phase.</param>
		/// <returns>the rstatus.</returns>
		public override RStatus Layout(ReflowPhase? phase)
		{
			// Rows are laid out first and rowspans are fixed afterwards, because a spanning cell
			// can only be sized once every row it covers has a height.
			Context c = GetContext();
			int d = Table().VBorderSpacing();
			height = 0;
			// e is the running row number, so rows get consecutive numbers from firstRowNo and rn
			// equals the row's index in rows.
			int e = firstRowNo;
			if (rows != null)
			{
				foreach (TableRowRenderer row in rows)
				{
					row.rowno = e++;
					int rn = row.rowno - firstRowNo;
					// rn rises by one per row, so adding at most one RowStruct per step keeps grid
					// at least as long as the rows seen so far.
					if (grid.Size() < rn + 1)
					{
						grid.Add(new RowStruct());
					}
					// The row is placed at the current stacked height, and the context is entered
					// so the row lays out in its own coordinates.
					row.offset = new LayoutPoint(0, height);
					c.EnterContainer(row.offset);
					row.Layout(phase);
					c.ExitContainer();
					height += row.GetHeight() + d;
				}

				// Spacing was added after every row, including the last, so one gap is removed.
				// Example: rows 20 and 30 with spacing 2 get offsets 0 and 22, the loop ends at 54
				// and the height becomes 52.
				height -= d;

				// Each row appends its spanning cell slots to the list it is given and returns the
				// list, which collects them across all rows.
				ArrayList<CellStruct> odd = new ArrayList<CellStruct>();

				foreach (TableRowRenderer row in rows)
				{
					odd = row.GetRowspans(odd);
				}

				// The comparator puts shorter spans first and breaks ties by start row, so rows
				// grown for short spans are already tall when longer spans are measured.
				Collections.Sort(odd, new RowSpanComparator());

				foreach (CellStruct s in odd)
				{
					UpdateRowspan(s);
				}

				// Three separate sweeps, so each per-row step runs on every row before the next
				// step starts.
				foreach (TableRowRenderer row in rows)
				{
					row.UpdateRowspans();
				}

				foreach (TableRowRenderer row in rows)
				{
					row.UpdateRowspanHeights();
				}

				foreach (TableRowRenderer row in rows)
				{
					row.AlignRowspanHeights();
				}
			}
			// Runs only after all rowspan growth, so it sees the final section height.
			CheckForPageBreaks(c);
			return RStatus.OK;
		}

		/// <summary>
		/// UpdateRowspan.
		/// </summary>
		/// <param name="cs">the cs.</param>
		public virtual void UpdateRowspan(CellStruct cs)
		{
			// Only the origin slot of a cell that spans two or more rows is handled; continuation
			// slots and single-row cells return at once.
			TableCellRenderer c = cs.PrimaryCell();
			if (c == null || cs.inColSpan || cs.inRowSpan || c.RowSpan() < 2)
			{
				return;
			}
			int startrow = ((TableRowRenderer)cs.PrimaryCell().GetParent()).rowno;
			int startrow2 = startrow - firstRowNo;
			// The span is clipped to the section's last row. Example: the span starts at index 1
			// with rowspan 5 in a 4-row section, so endrow is min(3, 5) = 3.
			int endrow = JMath.Min(rows.Size() - 1, (startrow - firstRowNo) + c.RowSpan() - 1);
			TableRowRenderer trStart = rows.Get(startrow2);
			TableRowRenderer trEnd = rows.Get(endrow);
			int startpos = trStart.GetAbsVerticalPosition();
			// e is the span's current height, from the top of the first row to the bottom of the
			// last, including spacing.
			int d = trEnd.GetAbsVerticalPosition() + trEnd.GetHeight();
			int e = d - startpos;
			int f = c.GetOuterHeight();
			// A cell taller than its span pushes the shortfall into the spanned rows. Example:
			// span 50, cell 70, so 20 is distributed. The span is measured again because the rows
			// have moved and grown.
			if (e < f)
			{
				DistributeRowspanHeight(startrow2, endrow, f - e);
				// Redo height calc
				e = (trEnd.GetAbsVerticalPosition() + trEnd.GetHeight()) - startpos;
				c.SetOuterHeight(e);
			}
			else
			{
				c.SetOuterHeight(d - startpos);
			}
			// valignOffset shifts content inside the cell. Example: height 70 and content 40 give
			// 15 when aligned middle and 30 when aligned bottom.
			if (c.AlignedMiddle())
			{
				c.valignOffset = JavaCast.ToInt((double)(c.height - c.contentHeight)) / 2;
			}
			else if (c.AlignedBottom())
			{
				c.valignOffset = JavaCast.ToInt((double)(c.height - c.contentHeight));
			}
		}

		/// <summary>
		/// GetDestinationRenderers.
		/// </summary>
		/// <param name="results">the results.</param>
		public override void GetDestinationRenderers(Map<string, Renderer> results)
		{
			// Each row is tested as a destination itself, then searched for destinations inside
			// it.
			if (rows != null)
			{
				foreach (TableRowRenderer row in rows)
				{
					TestForDestinations(results, row);
					row.GetDestinationRenderers(results);
				}
			}
		}

		/// <summary>
		/// AlignContentToPageBreaks.
		/// </summary>
		/// <param name="pbObj">the page break.</param>
		/// <returns>the page breaks count.</returns>
		public override int AlignContentToPageBreaks(Context.PageBreakRef pbObj)
		{
			// The section's offset is entered here, so both returns below must exit it.
			TargetRenderContext c = (TargetRenderContext)GetContext();

			c.EnterContainer(offset);

			int pagebreakOffset = pbObj.GetOffset();

			// A section that avoids breaks, hit by a break that none of its children caused, is
			// moved whole below the break. Example: top at 100, height 200, break at 150, so the
			// section shifts down by 50 and starts at the break.
			if (IsAvoidPageBreak() && !pbObj.OriginatedByChildOf(this))
			{
				float absy = c.RecalcAndGetAbsYOffset();
				if (pagebreakOffset > absy && pagebreakOffset < absy + GetHeight())
				{
					offset.ShiftY(pagebreakOffset - absy);
					c.ExitContainer();
					// Pushing the section down moves everything after it, so the context must
					// recompute page offsets before the count is returned.
					c.ForcePageOffsetRecalc();
					return c.PageBreaksCount();
				}
			}


			// Read after entering the container, so it is the section's top; row positions below
			// are added to it.
			float absYOffset = c.GetAbsYOffset();

			if (rows != null)
			{
				// Sum of the growth of the rows handled so far; every later row is pushed down by
				// it.
				int offsetDisplacement = 0;
				foreach (TableRowRenderer row in rows)
				{
					row.offset.ShiftY(offsetDisplacement);
					// do not switch to !row.hasRowspan() -- rows with rowspan need to be selected also
					// for AlignContentToPageBreaks() to calculate row heights properly on pageBreach column
					if (pbObj.originator == row.GetRowAbove() && !pbObj.attachedToTop
						|| pagebreakOffset > absYOffset + row.offset.Y()
						&& pagebreakOffset < absYOffset + row.offset.Y() + row.GetRowspannedHeight() - 1)
					{
						// diff is the growth in height plus any downward move of the row. Example:
						// height 40 to 55 with no move gives 15, so later rows and the section
						// grow by 15.
						int w = row.GetHeight();
						float ry = row.offset.Y();

						row.AlignContentToPageBreaks(pbObj);

						int diff = row.GetHeight() - w + JavaCast.ToInt((double)(row.offset.Y() - ry));
						offsetDisplacement += diff;
						height += diff;
					}

				}

				// Spanning cells are only refreshed when some row actually grew or moved down.
				if (offsetDisplacement > 0)
				{
					// recalc rowspans if needed
					foreach (TableRowRenderer row in rows)
					{
						row.UpdateRowspans(true);
					}
				}
			}

			c.ExitContainer();
			return c.PageBreaksCount();
		}

		/// <summary>
		/// Only a break above the section with no extent is forwarded, as a break below the
		/// previous section or to the table when this is its first section. Every other request
		/// goes to the base class with above forced to false.
		/// </summary>
		public override Context.PageBreakRef CreateAssignedPageBreak(bool above, int extent)
		{

			// allow section-level page-break attributes, but ignor rows-level page-break attributes since we can't represent them in the data model reasonably.
			// don't allow any extent for section breaks, since they'll overlap rows.
			if (above && extent <= 0)
			{
				TableSectionRenderer sectionAbove = GetSectionAbove();
				if (sectionAbove != null)
				{
					return sectionAbove.CreateAssignedPageBreak(false, extent);
				}
				return Table().CreateAssignedPageBreak(above, extent);
			}

			return base.CreateAssignedPageBreak(false, extent);
		}

		/// <summary>
		/// FindAutoPageBreaks.
		/// </summary>
		/// <param name="pbreaks">the pbreaks.</param>
		/// <param name="top">the top.</param>
		/// <param name="pheight">the pheight.</param>
		/// <returns>the rstatus.</returns>
		public override RStatus FindAutoPageBreaks(List<Context.PageBreakRef> pbreaks, int top, int pheight)
		{
			// A section that avoids breaks, ends past the page and would fit on a page by itself
			// gets one break above it and stops the search. Example: page top 0, page height 1000,
			// section at 900 with height 150 and bottom extent 10: 1060 exceeds 1000 and 160 fits.
			// A section taller than a page falls through to its rows.
			if (IsAvoidPageBreak())
			{
				TargetRenderContext ctx = (TargetRenderContext)GetContext();
				ctx.EnterContainer(offset);
				float absy = ctx.GetAbsYOffset();
				int bottomExtent = Table().BottomExtent(contentWidth);
				if (absy + GetHeight() + bottomExtent > top + pheight
					&& GetHeight() + bottomExtent < ctx.GetPageHeight())
				{
					pbreaks.Add(CreateAssignedPageBreak(true, 0));
					ctx.ExitContainer();
					return new RStatus(1, ctx);
				}
				ctx.ExitContainer();
			}

			RStatus result = RStatus.OK;

			if (rows != null)
			{
				TargetRenderContext c = (TargetRenderContext)GetContext();
				c.EnterContainer(offset);
				// The search stops at the first row that reports a status other than OK, and that
				// status is returned.
				foreach (TableRowRenderer row in rows)
				{
					RStatus newStatus = row.FindAutoPageBreaks(pbreaks, top, pheight);
					if (newStatus != RStatus.OK)
					{
						result = newStatus;
						break;
					}
				}

				c.ExitContainer();
			}

			return result;
		}

		private TableSectionRenderer GetSectionAbove()
		{
			return Table().GetSectionAbove(this);
		}

		/// <summary>
		/// DoesNotPrintToPage.
		/// </summary>
		/// <returns>the bool.</returns>
		public override bool DoesNotPrintToPage()
		{
			// true means the section puts nothing on the current page.
			bool result = true;

			if (rows != null)
			{
				TargetRenderContext c = (TargetRenderContext)GetContext();

				// Without by-page markup, a current offset already past the page bottom means
				// nothing is printed, and no container has been entered yet.
				if (!c.IsByPageMarkup() && c.GetYOffsetOnPage() + 1 > c.GetPageHeight())
				{
					return result;
				}

				c.EnterContainer(offset);

				LayoutPoint pt = c.GetOffsetOnPage();

				// The section lies entirely above the page top or starts below the page bottom.
				if (pt.Y() + GetHeight() <= 0 || pt.Y() > c.GetPageHeight())
				{
					c.ExitContainer();
					return result;
				}

				// An own background color that is not fully transparent, or a background image,
				// always paints something, so the rows do not matter.
				Color color = element == null ? null : element.Style().GetOwnColorAttributeValue(CSSName.BACKGROUND_COLOR, null);

				if (color != null && color.alpha > 0)
				{
					c.ExitContainer();
					return false;
				}

				if (element != null && element.Style().GetAttribute(CSSName.BACKGROUND_IMAGE) != null)
				{
					c.ExitContainer();
					return false;
				}

				// The result becomes false at the first row that prints. The loop stops there
				// unless that row spans two or more rows, and then the later rows are still asked.
				foreach (TableRowRenderer row in rows)
				{
					if (!row.DoesNotPrintToPage())
					{
						if (result || row.maxRowspan > 1)
						{
							result = false;
							if (row.maxRowspan < 2)
							{
								break;
							}
						}
					}
				}

				c.ExitContainer();
			}

			return result;
		}

		/// <summary>
		/// Render.
		/// </summary>
		/// <returns>the rstatus.</returns>
		public override RStatus Render()
		{
			// Paints in a set order: opacity, the section background, a tag open, every row's
			// background, every row, a tag close, then the opacity reset.
			RStatus result = RStatus.OK;

			TargetRenderContext c = (TargetRenderContext)GetContext();

			if (rows != null)
			{
				// Same off-page test as DoesNotPrintToPage, taken before entering the container,
				// and it returns OK.
				if (!c.IsByPageMarkup() && c.GetYOffsetOnPage() + 1 > c.GetPageHeight())
				{
					return result;
				}

				c.EnterContainer(offset);

				LayoutPoint pt = c.GetOffsetOnPage();

				// Above the page top nothing is painted. Tagged output still emits an empty start
				// and end pair under the same test as the main path.
				if (pt.Y() + GetHeight() <= 0)
				{
					if (IsTaggedOutput(c) && c.borderToPrint <= 0 && Table().GetElement().GetTag() != RallaLix.Engine.Html.Parser.HtmlConstants.TOC)
					{
						// if we do not enter section we don't close it either
						c.StartTableSection(Table().GetSectionType(this), GetTitle(c), GetOuterWidth(), GetOuterHeight(), GetLang(), null);
						c.EndTableSection();
					}
					c.ExitContainer();
					return result;
				}
				// A section starting below the page bottom returns DONE instead of OK.
				if (pt.Y() > c.GetPageHeight())
				{
					c.ExitContainer();
					return RStatus.DONE;
				}

				// Opacity is set only below 1 and reset under the same test at the end, so the two
				// calls stay paired.
				float opacity = element == null ? 1.0f : element.Style().GetFloatAttributeValue(CssConstants.OPACITY, 1.0f);

				if (opacity < 1.0f)
				{
					c.SetOpacity(opacity);
				}

				// Background color is already filled as part of the table, so we just fill it here to get borders
				// and table background images.
				if (element != null && c.borderToPrint < 1)
				{
					SetOuterWidth(JavaCast.ToInt((double)Table().ContentWidth()));
					FillBackground(c);
				}

				if (IsTaggedOutput(c) && c.borderToPrint <= 0 && Table().GetElement().GetTag() != RallaLix.Engine.Html.Parser.HtmlConstants.TOC)
				{
					c.StartTableSection(Table().GetSectionType(this), GetTitle(c), GetOuterWidth(), GetOuterHeight(), GetLang(), null);
				}

				// it is important to fill background colors for all rows *and* all cells first before laying borders
				// because otherwise border segments from one row will be covered with background of another if
				// border is drawn after background of the neighbor cell
				foreach (TableRowRenderer row in rows)
				{
					row.PrefillBackground(c);
				}

				// The first status other than OK is kept. The loop stops there unless the row
				// spans two or more rows; then later rows still render, and a later spanning row
				// with a status other than OK replaces it.
				foreach (TableRowRenderer row in rows)
				{
					RStatus newStatus = row.Render();
					if (newStatus != RStatus.OK)
					{
						if (result == RStatus.OK || row.maxRowspan > 1)
						{
							result = newStatus;
							if (row.maxRowspan < 2)
							{
								break;
							}
						}
					}
				}

				// Same test as the opening tag, so every StartTableSection gets its
				// EndTableSection.
				if (IsTaggedOutput(c) && c.borderToPrint <= 0 && Table().GetElement().GetTag() != RallaLix.Engine.Html.Parser.HtmlConstants.TOC)
				{
					c.EndTableSection();
				}

				if (opacity < 1.0f)
				{
					c.ResetOpacity();
				}

				c.ExitContainer();
			}
			return result;
		}

		/// <summary>
		/// Adds the own offset to the parent's absolute position; a null offset counts as 0 when
		/// there is a parent.
		/// </summary>
		public override int GetAbsVerticalPosition()
		{
			if (GetParent() != null)
			{
				return GetParent().GetAbsVerticalPosition() + (offset == null ? 0 : JavaCast.ToInt((double)offset.Y()));
			}
			return JavaCast.ToInt((double)offset.Y());
		}
		public override int GetAbsHorizontalPosition()
		{

			if (GetParent() != null)
			{

				return GetParent().GetAbsHorizontalPosition() + (offset == null ? 0 : JavaCast.ToInt((double)offset.X()));
			}

			return JavaCast.ToInt((double)offset.X());
		}

		/// <summary>
		/// Swaps the last two rows and trades their row numbers, so numbering still follows list
		/// order. Example: rows 5 and 6 become former-6 as 5 followed by former-5 as 6. grid is not
		/// changed.
		/// </summary>
		public virtual void SwapLastChildren()
		{
			if (rows == null || rows.Size() < 2)
			{
				return;
			}
			TableRowRenderer lastChild = rows.Remove(rows.Size() - 1);
			lastChild.rowno--;
			rows.Add(rows.Size() - 1, lastChild);
			rows.Get(rows.Size() - 1).rowno++;
		}

		/// <summary>
		/// AddChild.
		/// </summary>
		/// <param name="renderer">the renderer.</param>
		/// <returns>the renderer.</returns>
		public override Renderer AddChild(Renderer renderer)
		{
			// A null renderer, or one whose element has display none, is rejected with null.
			if (renderer == null || renderer.element.GetDisplayType() == CSSName.NONE)
			{
				// may happen for OPTIONs
				return null;
			}

			if (rows == null)
			{
				rows = new ArrayList<TableRowRenderer>();
			}

			if (renderer is TableRowRenderer)
			{
				// Before a new row is appended, the current last row is closed with EndOfRow.
				if (rows.Size() > 0)
				{
					TableRowRenderer last = rows.Get(rows.Size() - 1);
					if (last.cells == null || last.cells.Size() == 0)
					{
						RemoveLastRow();
						last = rows.Size() > 0 ? rows.Get(rows.Size() - 1) : null;
					}
					if (last != null)
					{
						last.EndOfRow();
					}
				}
				((TableRowRenderer)renderer).SetRowno(MaxRowNo());
				rows.Add((TableRowRenderer)renderer);
				renderer.SetParent(this);
			}
			else if (renderer is TableCellRenderer)
			{
				// A cell outside any row joins the last row. If there is none, an anonymous row
				// built on the cell's element is created for it.
				TableRowRenderer row = null;
				if (rows.Size() > 0)
				{
					row = rows.Get(rows.Size() - 1);
				}
				else
				{
					row = new TableRowRenderer(renderer.element);
					row.SetParent(this);
					row.SetRowno(MaxRowNo());
					rows.Add(row);
				}
				renderer = row.AddChild(renderer);
			}
			else if (renderer is TableRenderer)
			{
				// A nested table placed directly in the section is wrapped in a new row of its
				// own.
				TableRowRenderer row = new TableRowRenderer(renderer.element);
				row.SetParent(this);
				row.SetRowno(MaxRowNo());
				rows.Add(row);
				renderer = row.AddChild(renderer);
			}
			else if (renderer is PageBreakRenderer)
			{
				// A page break becomes a dedicated page-break row. The incoming renderer itself is
				// not added, but it is still returned.
				TablePageBreakRowRenderer ptbr = new TablePageBreakRowRenderer(renderer.element);
				ptbr.SetParent(this);
				ptbr.SetRowno(MaxRowNo());
				rows.Add(ptbr);
			}
			else if (renderer is BlockRenderer || renderer is ContentRenderer)
			{
				// invalid tbody content.  eg: <tbody><tr class="foo"></tbody> or "</tbody> Some text content! "
				return null;
			}
			// Types not matched above are returned unchanged without being added to rows.
			return renderer;
		}

		private int MaxRowNo()
		{
			return firstRowNo + rows.Size();
		}

		/// <summary>
		/// GetChildrenNumber.
		/// </summary>
		/// <returns>the int.</returns>
		public override int GetChildrenNumber()
		{
			return rows == null ? 0 : rows.Size();
		}

		/// <summary>
		/// Table.
		/// </summary>
		/// <returns>the tableRenderer.</returns>
		public virtual TableRenderer Table()
		{
			// Assumes the parent is a TableRenderer; with no parent this is null, and AddCell
			// checks for that.
			return (TableRenderer)GetParent();
		}

		/// <summary>
		/// NeedsCellRecalc.
		/// </summary>
		/// <returns>the bool.</returns>
		public virtual bool NeedsCellRecalc()
		{
			return needsCellRecalc;
		}

		/// <summary>
		/// SetNeedsCellRecalc.
		/// </summary>
		/// <param name="needsCellRecalc">the new needsCellRecalc.</param>
		public virtual void SetNeedsCellRecalc(bool needsCellRecalc)
		{
			this.needsCellRecalc = needsCellRecalc;
		}

		/// <summary>
		/// CheckRowsForHeightDependentCells.
		/// </summary>
		/// <param name="row">the row whose height may be raised.</param>
		/// <param name="cell">a cell starting in that row.</param>
		private void CheckRowsForHeightDependentCells(RowStruct row, TableCellRenderer cell)
		{
			// Only cells spanning exactly one row can raise a row's declared height.
			if (cell.RowSpan() != 1)
			{
				return;
			}
			Length cellHeight = cell.LogicalHeight();
			// Proceeds for positive heights, and for relative heights that compute to zero or more
			// against a base of 1.
			if (!cellHeight.IsPositive() && (!cellHeight.IsRelative() || cellHeight.ComputeValue(1, element) < 0))
			{
				return;
			}
			Length rowHeight = row.logicalHeight;
			// The row must already hold a logical height; this method only replaces it.
			if (rowHeight == null)
			{
				return;
			}
			Length.Type? type = cellHeight.Type_();
			if (!type.HasValue)
			{
				return;
			}
			switch (type.Value)
			{
				case Length.Type.Fixed:
					// A fixed cell height replaces an auto or relative row height, or a smaller
					// fixed one.
					if (rowHeight.IsAuto() || rowHeight.IsRelative() || (rowHeight.IsFixed() && rowHeight.ComputeValue(1, element) < cellHeight.ComputeValue(1, element)))
					{
						row.logicalHeight = cellHeight;
					}
					break;
				case Length.Type.Percent:
					// A percent cell height replaces any row height that is not a percent, or a
					// smaller percent. Example: row 20% and cell 30% make the row 30%.
					if (!rowHeight.IsPercent() || rowHeight.Percent() < cellHeight.Percent())
					{
						row.logicalHeight = cellHeight;
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// DistributeRowspanHeight.
		/// </summary>
		/// <param name="startRow">the start_row.</param>
		/// <param name="endRow">the end_row.</param>
		/// <param name="height">the height.</param>
		public virtual void DistributeRowspanHeight(int startRow, int endRow, int height)
		{
			// Out-of-range start or end indexes are ignored and nothing changes.
			if (startRow < 0 || endRow >= rows.Size())
			{
				return;
			}
			DistributeRowspanHeightToRows(startRow, endRow, height);

			// After growth, all rows are stacked again from 0 with spacing and the section height
			// is recomputed, as in Layout.
			int y = 0;
			int s = Table().VBorderSpacing();
			foreach (TableRowRenderer row in rows)
			{
				row.offset = new LayoutPoint(0, y);
				y += row.GetHeight() + s;
			}
			y -= s;
			this.height = y;
		}

		/// <summary>
		/// DistributeRowspanHeightToRows.
		/// </summary>
		/// <param name="startRow">the start_row.</param>
		/// <param name="endRow">the end_row.</param>
		/// <param name="extraLogicalHeight">the extraHeight.</param>
		private void DistributeRowspanHeightToRows(int startRow, int endRow, int extraLogicalHeight)
		{
			// distribute pixels via height attribute on tr's or td's.
			if (extraLogicalHeight <= 0 || rows == null || rows.IsEmpty())
			{
				return;
			}

			// The end is clipped to both grid and rows, and trailing rows without children are
			// dropped from the span.
			endRow = JMath.Min(JMath.Min(grid.Size(), rows.Size()) - 1, endRow);
			while (endRow > startRow && rows.Get(endRow).GetChildrenNumber() == 0)
			{
				endRow--;
			}
			// Countup total % and auto height
			int totalPercent = 0;
			int autoHeights = 0;
			for (int r = startRow; r <= endRow; r++)
			{
				Length length = grid.Get(r).GetLogicalHeight();
				if (length != null && length.IsPercent())
				{
					totalPercent = JavaCast.ToInt((double)(totalPercent + length.Percent()));
				}
				else if (length != null && length.IsAuto())
				{
					autoHeights += rows.Get(r).GetHeight();
				}
			}

			int rowHeightSum = 0;
			bool emptyBlock = false;
			for (int k = startRow; k <= endRow; k++)
			{
				rowHeightSum += rows.Get(k).GetHeight();
				emptyBlock |= rows.Get(k).GetChildrenNumber() == 0;
			}

			// When the span has no height or holds an empty row, the general percent, even auto
			// and remainder passes run instead.
			if (rowHeightSum <= 0 || emptyBlock)
			{
				DistributeExtraLogicalHeightToRows(startRow, endRow, extraLogicalHeight);
				return;
			}

			// Receives what the percent rows did not take, since the percent pass returns the
			// leftover.
			int extraLogicalHeightUsed = DistributeExtraLogicalHeightToPercentRows(startRow, endRow, extraLogicalHeight, totalPercent);

			// Distribute the remaining pixels among all rows that contain
			// content
			if (extraLogicalHeightUsed > 0 && autoHeights > 0)
			{
				int offsetAdd = 0;
				int pixelsConsumed = 0;
				for (int r = startRow; r <= endRow; r++)
				{
					TableRowRenderer row = rows.Get(r);
					row.offset.ShiftY(offsetAdd);
					Length length = grid.Get(r).GetLogicalHeight();
					if (length != null && length.IsAuto())
					{
						pixelsConsumed += row.GetHeight();
						// Each auto row gets its cumulative share minus what was already given, so
						// rounding does not drift. Example: 30 over auto heights 20 and 40 gives
						// 10, then 30 minus 10 = 20, exactly 30 in all.
						int pixList = (int)((long)extraLogicalHeightUsed * pixelsConsumed / autoHeights) - offsetAdd;
						row.ExpandHeight(pixList);
						offsetAdd += pixList;
					}
					height = JavaCast.ToInt((double)row.offset.Y()) + row.GetHeight();
				}
				// Rows below the span move down by the same total.
				for (int r = endRow + 1; r < rows.Size(); r++)
				{
					rows.Get(r).offset.ShiftY(offsetAdd);
				}

				extraLogicalHeightUsed -= offsetAdd;
			}

			// Finally distribute any remaining pixels to the last row that
			// has content
			extraLogicalHeightUsed = DistributeRemainingExtraLogicalHeight(startRow, endRow, extraLogicalHeightUsed);
			// Height still left after the remainder pass goes to the last row of the span that has
			// children.
			if (extraLogicalHeightUsed > 0)
			{
				int r = endRow;
				while (r > startRow && rows.Get(r).GetChildrenNumber() == 0)
				{
					r--;
				}
				rows.Get(r).ExpandHeight(extraLogicalHeightUsed);
			}
		}

		/// <summary>
		/// DistributeExtraLogicalHeightToRows.
		/// </summary>
		/// <param name="extraLogicalHeight">the extraLogicalHeight.</param>
		/// <returns>the extraLogicalHeight.</returns>
		public virtual float DistributeExtraLogicalHeightToRows(int extraLogicalHeight)
		{

			// distribute pixels via height attribute on tr's or td's.
			if (Length.IsZeroOrLess(extraLogicalHeight) || extraLogicalHeight < 0)
			{
				// The same test is also used as the return, so no height is taken when the request
				// is zero or less.
				return extraLogicalHeight;
			}

			int rowSize = grid.Size();
			if (rowSize == 0)
			{
				return extraLogicalHeight;
			}

			// The four-argument overload returns what it could not place. The section therefore
			// grows by the placed part, and that part is returned. Example: 50 asked and 5 not
			// placed give 45.
			int height = GetHeight() + extraLogicalHeight;

			// Runs over all grid rows with byHeight true, so auto rows share by current height.
			int consumedHeight = DistributeExtraLogicalHeightToRows(0, rowSize - 1, extraLogicalHeight, true);
			height -= consumedHeight;
			SetHeight(height);

			// Row growth moves spanning cells, so every row refreshes its rowspans.
			foreach (TableRowRenderer row in rows)
			{
				row.UpdateRowspans();
			}

			return extraLogicalHeight - consumedHeight;
		}

		public virtual int DistributeExtraLogicalHeightToRows(int startRow, int endRow, int extraLogicalHeight)
		{
			return DistributeExtraLogicalHeightToRows(startRow, endRow, extraLogicalHeight, false);
		}

		public virtual int DistributeExtraLogicalHeightToRows(int startRow, int endRow, int extraLogicalHeight, bool byHeight)
		{
			// distribute pixels via height attribute on tr's or td's.
			if (Length.IsZeroOrLess(extraLogicalHeight) || extraLogicalHeight < 0)
			{
				return extraLogicalHeight;
			}

			// Order is percent rows, then auto rows, then all rows by height; each pass gets what
			// the one before left, and the final leftover is returned.
			endRow = JMath.Min(grid.Size() - 1, endRow);

			// Countup total % and auto height
			int autoRowsCount = 0;
			int totalPercent = 0;
			// Counts auto rows and sums percent rows in the range; rows with a null height are in
			// neither.
			for (int r = startRow; r <= endRow; r++)
			{
				Length length = grid.Get(r).GetLogicalHeight();
				if (length != null)
				{
					if (length.IsAuto())
					{
						autoRowsCount++;
					}
					else if (length.IsPercent())
					{
						totalPercent = JavaCast.ToInt((double)(totalPercent + length.Percent()));
					}
				}
			}

			// newly updated extraLogicalHeight
			int extraLogicalHeightNew = extraLogicalHeight;

			// Distribute pixels to percent first
			extraLogicalHeightNew = DistributeExtraLogicalHeightToPercentRows(startRow, endRow, extraLogicalHeightNew, totalPercent);

			// Distribute pixels to auto height, evenly.
			extraLogicalHeightNew = DistributeExtraLogicalHeightToAutoRows(startRow, endRow, extraLogicalHeightNew, autoRowsCount, byHeight);

			// Finally distribute any remaining pixels
			extraLogicalHeightNew = DistributeRemainingExtraLogicalHeight(startRow, endRow, extraLogicalHeightNew);

			return extraLogicalHeightNew;
		}

		public virtual int DistributeExtraLogicalHeightToPercentRows(int startRow, int endRow, int extraLogicalHeight, int totalPercent)
		{
			// With no percent rows in the range, the whole amount is returned.
			if (totalPercent == 0)
			{
				return extraLogicalHeight;
			}

			int added = 0;

			// distribute pixels to percentage
			if (rows != null)
			{
				if (Length.IsZeroOrLess(extraLogicalHeight) || rows.Size() == 0)
				{
					return extraLogicalHeight;
				}
				// The target is the section height after all extra is added; each percent row aims
				// at its share of it. totalPercent is capped at 100.
				int totalHeight = height + extraLogicalHeight;
				totalPercent = JMath.Min(totalPercent, 100);
				int rix = 0;
				foreach (TableRowRenderer row in rows)
				{
					if (rix < startRow || rix > endRow)
					{
						rix++;
						continue;
					}
					row.offset.ShiftY(added);
					if (totalPercent > 0 && grid.Get(rix).logicalHeight.IsPercent())
					{
						// Growth is the row's percent of the target minus its height, limited by
						// the extra still free and never negative. Example: height 200 with 100
						// extra gives a target of 300; a 50% row at 100 grows by min(100, 50) =
						// 50.
						float hPlus = JMath.Min((float)extraLogicalHeight, totalHeight * grid.Get(rix).logicalHeight.Percent() / 100f - row.GetHeight());
						hPlus = JMath.Max(0f, hPlus);

						row.ExpandHeight(JavaCast.ToInt((double)hPlus));
						added = JavaCast.ToInt((double)(added + hPlus));
						extraLogicalHeight = JavaCast.ToInt((double)(extraLogicalHeight - hPlus));
						totalPercent = JavaCast.ToInt((double)(totalPercent - grid.Get(rix).logicalHeight.Percent()));
					}
					rix++;
					// The section height follows the bottom of the last row handled in the range.
					height = JavaCast.ToInt((double)row.offset.Y()) + row.GetHeight();
				}

			}
			return extraLogicalHeight;
		}

		/// <summary>
		/// With no auto rows in the range, the whole amount is returned.
		/// </summary>
		public virtual int DistributeExtraLogicalHeightToAutoRows(int startRow, int endRow, int extraLogicalHeight, int autoRowsCount, bool byHeight)
		{
			if (autoRowsCount == 0)
			{
				return extraLogicalHeight;
			}
			int added = 0;
			// add extra logical height to auto rows
			if (rows != null)
			{
				if (Length.IsZeroOrLess(extraLogicalHeight) || rows.Size() == 0)
				{
					return extraLogicalHeight;
				}

				int totalHeight = 0;

				// When byHeight is set, the current heights of the auto rows are summed as
				// weights; otherwise the total stays 0 and the split is even.
				for (int i = startRow; byHeight && i <= endRow && i < rows.Size() && i < grid.Size(); i++)
				{
					if (grid.Get(i).GetLogicalHeight().IsAuto())
					{
						totalHeight += rows.Get(i).GetHeight();
					}
				}
				int rowCount = 0;
				foreach (TableRowRenderer row in rows)
				{
					if (rowCount < startRow || rowCount > endRow)
					{
						rowCount++;
						continue;
					}
					row.offset.ShiftY(added);
					if (autoRowsCount > 0)
					{
						if (grid.Get(rowCount++).GetLogicalHeight().IsAuto())
						{
							int extra;
							// The share is taken of the shrinking remainder, so the last auto row
							// gets what is left. Example: 30 over heights 20 and 40 gives 10, then
							// 20 times 40 over 40 = 20.
							if (totalHeight > 0)
							{
								extra = (int)((long)extraLogicalHeight * row.GetHeight() / totalHeight);
								totalHeight -= row.GetHeight();
							}
							else
							{
								// Even split of the remainder. Example: 10 over 3 rows gives 3,
								// then 7 over 2 = 3, then 4.
								extra = extraLogicalHeight / autoRowsCount;
							}
							row.ExpandHeight(extra);
							added += extra;
							extraLogicalHeight -= extra;
							--autoRowsCount;
						}
					}
					height = JavaCast.ToInt((double)row.offset.Y()) + row.GetHeight();
				}
			}
			return extraLogicalHeight;
		}

		/// <summary>
		/// Spreads the amount over the rows in range in proportion to their heights and returns
		/// what truncation leaves over.
		/// </summary>
		public virtual int DistributeRemainingExtraLogicalHeight(int startRow, int endRow, int extraLogicalHeight)
		{
			int added = 0;

			if (rows != null)
			{
				if (Length.IsZeroOrLess(extraLogicalHeight) || rows.Size() == 0)
				{
					return extraLogicalHeight;
				}
				int count = 0;
				int totalHeight = 0;
				foreach (TableRowRenderer row in rows)
				{
					if (count < startRow || count > endRow)
					{
						count++;
						continue;
					}
					count++;
					totalHeight += row.GetHeight();
				}
				if (totalHeight > 0)
				{
					count = 0;
					foreach (TableRowRenderer row in rows)
					{
						if (count < startRow || count > endRow)
						{
							count++;
							continue;
						}
						count++;
						row.offset.ShiftY(added);
						// Each share is truncated. Example: 10 over three rows of equal height
						// gives 3 each, the sum goes 3, 6, 9, and 1 is returned.
						float share = (float)extraLogicalHeight * row.GetHeight() / totalHeight;
						row.ExpandHeight(JavaCast.ToInt((double)share));
						added = JavaCast.ToInt((double)(added + share));
						height = JavaCast.ToInt((double)row.offset.Y()) + row.GetHeight();
					}

				}
			}
			extraLogicalHeight -= added;
			return extraLogicalHeight;
		}

		/// <summary>
		/// AddCell.
		/// </summary>
		/// <param name="cell">the cell.</param>
		/// <param name="row">the row.</param>
		public virtual void AddCell(TableCellRenderer cell, TableRowRenderer row)
		{
			// The row index is relative to firstRowNo, and grid grows until that row exists.
			if (NeedsCellRecalc())
			{
				return;
			}
			int rowspan = cell.RowSpan();
			int colspan = cell.ColSpan();

			int rowno = row.rowno - firstRowNo;
			for (int i = grid.Size(); i < rowno + 1; i++)
			{
				grid.Add(new RowStruct());
			}
			CheckRowsForHeightDependentCells(grid.Get(rowno), cell);
			RowStruct rowStruct = grid.Get(rowno);
			int colno = 0;
			int pos = 0;
			// Finds the first free slot in the row, left of which rowspans from rows above may
			// already sit. pos counts occupied slots that do not continue a colspan. Example: slot
			// 0 held by a rowspan from above and slot 1 free give colno 1 and pos 1.
			while (colno < rowStruct.cells.Size())
			{
				CellStruct cellStruct = rowStruct.cells.Get(colno);
				if (!cellStruct.HasCells())
				{
					break;
				}
				if (!cellStruct.inColSpan)
				{
					pos++;
				}
				colno++;
			}
			// Claims a rowspan-by-colspan block. Slots below the first row are marked inRowSpan,
			// slots right of the first column inColSpan, and each covered column is marked as
			// having cells.
			for (int i = 0; i < rowspan; i++)
			{
				for (int j = grid.Size(); j < rowno + i + 1; j++)
				{
					grid.Add(new RowStruct());
				}
				// Here rows is a local RowStruct that hides the rows field.
				RowStruct rows = grid.Get(rowno + i);
				for (int j = 0; j < colspan; j++)
				{
					// A slot can gather several cells when blocks overlap; the last one added
					// becomes its primary cell.
					CellStruct cell2 = rows.GetCell(colno + j);
					cell2.AddCell(cell);
					if (i > 0)
					{
						cell2.inRowSpan = true;
					}
					if (j > 0)
					{
						cell2.inColSpan = true;
					}
					TableColumnRenderer c = Table() == null ? null : Table().GetEffectiveColumn(colno + j);
					if (c != null)
					{
						c.columnHasCells = true;
					}
				}
			}
			// Columns are appended when the block reaches past the table's effective columns.
			// Example: colno 2 with colspan 3 and 4 columns append 1.
			if (Table() != null && Table().NumEffectiveCols() < colno + colspan)
			{
				Table().AppendColumn(colno + colspan - Table().NumEffectiveCols());
			}
			// Stores the cell's logical position and its grid column.
			cell.SetColNums(pos, colno);
		}

		/// <summary>
		/// GetRowNumber.
		/// </summary>
		/// <returns>the int.</returns>
		public virtual int GetRowNumber()
		{
			return rows == null ? 0 : rows.Size();
		}

		/// <summary>
		/// RowIndex.
		/// </summary>
		/// <param name="row">the row.</param>
		/// <returns>the int.</returns>
		public virtual int RowIndex(TableRowRenderer row)
		{
			return rows.IndexOf(row);
		}

		/// <summary>
		/// FirstRow.
		/// </summary>
		/// <returns>the tableRowRenderer.</returns>
		public virtual TableRowRenderer FirstRow()
		{
			return rows == null ? null : rows.Get(0);
		}

		/// <summary>
		/// CellAt.
		/// </summary>
		/// <param name="row">the row.</param>
		/// <param name="col">the col.</param>
		/// <returns>the cellStruct.</returns>
		public virtual CellStruct CellAt(int row, int col)
		{
			// grid grows to the row and the row grows to the column, so reading a slot creates
			// empty slots instead of failing.
			for (int i = grid.Size(); i < row + 1; i++)
			{
				grid.Add(new RowStruct());
			}
			return grid.Get(row).GetCell(col);
		}

		/// <summary>
		/// CellEffPos.
		/// </summary>
		/// <param name="row">the row.</param>
		/// <param name="cell">the cell.</param>
		/// <returns>the int.</returns>
		public virtual int CellEffPos(int row, TableCellRenderer cell)
		{
			// Returns the first grid column in the row whose primary cell is the given cell, or
			// -1.
			for (int i = grid.Size(); i < row + 1; i++)
			{
				grid.Add(new RowStruct());
			}
			RowStruct rs = grid.Get(row);
			for (int node = 0; node < rs.cells.Size(); node++)
			{
				if (rs.cells.Get(node).PrimaryCell() == cell)
				{
					return node;
				}
			}
			return -1;
		}

		/// <summary>
		/// PrimaryCellAt.
		/// </summary>
		/// <param name="row">the row.</param>
		/// <param name="col">the col.</param>
		/// <returns>the tableCellRenderer.</returns>
		public virtual TableCellRenderer PrimaryCellAt(int row, int col)
		{
			return CellAt(row, col).PrimaryCell();
		}

		/// <summary>
		/// Dump.
		/// </summary>
		/// <param name="mode">the mode.</param>
		/// <param name="indent">the indent.</param>
		public override StringBuilder Dump(int mode, int indent)
		{
			// Builds debug text: the tag, or anony for an unnamed section, the dump of each row,
			// then the grid as rows of CellStruct marks between column rulers.
			StringBuilder buffer = new StringBuilder(GetIndent(indent).ToString());
			buffer.Append("<").Append(element != null ? element.GetTag() : "anony").Append(">");

			if (rows != null)
			{
				Iterator<TableRowRenderer> iter = rows.Iterator();
				while (iter.HasNext())
				{
					TableRowRenderer row = iter.Next();
					buffer.Append(row.Dump(mode, indent + 1));
				}

				DumpColumns(buffer);

				// Grid rows with no cells are skipped, and each printed row is cut to the table's
				// effective column count.
				Iterator<RowStruct> rsIter = grid.Iterator();
				while (rsIter.HasNext())
				{
					RowStruct rs = rsIter.Next();
					if (!rs.HasNoCells())
					{
						int numEff = JMath.Min(rs.cells.Size(), Table().NumEffectiveCols());
						for (int i = 0; i < numEff; i++)
						{
							CellStruct cs = rs.cells.Get(i);
							buffer.Append(cs.ToString());
						}
						buffer.Append(" |\n");
						DumpColumns(buffer);
					}
				}
			}

			return buffer;
		}

		/// <summary>
		/// One bar per table column, plus three dashes for each column it spans beyond the first.
		/// </summary>
		private void DumpColumns(StringBuilder buffer)
		{
			if (Table().columns == null)
			{
				return;
			}
			foreach (TableRenderer.ColumnStruct cs in Table().columns)
			{
				buffer.Append("|");
				for (int j = 1; j < cs.span; j++)
				{
					buffer.Append("---");
				}
			}
			buffer.Append("|\n");
		}

		/// <summary>
		/// RemoveLastRow.
		/// </summary>
		public virtual void RemoveLastRow()
		{
			// Pads grid with empty RowStruct entries until it has as many entries as rows.
			for (int i = grid.Size(); i < rows.Size(); i++)
			{
				grid.Add(new RowStruct());
			}
		}

		/// <summary>
		/// LastRow.
		/// </summary>
		/// <returns>the tableRowRenderer.</returns>
		public virtual TableRowRenderer LastRow()
		{
			if (rows == null || rows.Size() == 0)
			{
				return null;
			}
			return rows.Get(rows.Size() - 1);
		}

		/// <summary>
		/// A second layout pass for cells whose children depend on the cell height, using the
		/// AlignPercentual phase.
		/// </summary>
		public virtual void FinalizeCellContent(Context context)
		{
			if (rows != null)
			{
				Iterator<RowStruct> rsIter = grid.Iterator();
				while (rsIter.HasNext())
				{
					RowStruct rs = rsIter.Next();
					int numEff = JMath.Min(rs.cells.Size(), Table().NumEffectiveCols());
					for (int i = 0; i < numEff; i++)
					{
						CellStruct cs = rs.cells.Get(i);
						// Only origin slots are used, so a spanning cell is laid out once and not
						// once per covered slot.
						if (!cs.inColSpan && !cs.inRowSpan)
						{
							TableCellRenderer cell = cs.PrimaryCell();
							if (cell != null && cell.hasHeightDependentChildern)
							{
								// The container width is set to the cell's outer width for the
								// pass and reset afterwards.
								context.SetNewContainerWidth(cell.GetOuterWidth());
								cell.Layout(ReflowPhase.AlignPercentual);
								context.ResetNewContainerWidth();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// IsTaggedOutput.
		/// </summary>
		/// <param name="context">the context.</param>
		/// <returns>the bool.</returns>
		public override bool IsTaggedOutput(Context context)
		{
			// An anonymous section follows the table; otherwise the element's document decides.
			return element == null ? Table().IsTaggedOutput(context) : element.GetDocument().IsTagged();
		}

		/// <summary>
		/// ResetMinWidth.
		/// </summary>
		public override void ResetMinWidth()
		{
			if (rows != null)
			{
				// Each row index and each of that row's child counts are used as grid coordinates,
				// read through CellAt.
				for (int i = 0; i < rows.Size(); i++)
				{
					for (int j = 0; j < rows.Get(i).GetChildrenNumber(); j++)
					{
						CellAt(i, j).PrimaryCell().ResetMinWidth();
					}

				}
			}
		}

		public override int GetAbsPositionedBottomEdge()
		{
			if (NoAbsPositioned())
			{
				return 0;
			}

			// Returns the lowest bottom edge of absolutely positioned content among the grid's
			// cells, or 0 when the section has none.
			int value = 0;
			if (rows != null)
			{
				for (int i = 0; i < rows.Size(); i++)
				{
					for (int j = 0; j < rows.Get(i).GetChildrenNumber(); j++)
					{
						value = JMath.Max(value, CellAt(i, j).PrimaryCell().GetAbsPositionedBottomEdge());
					}

				}
			}
			return value;
		}

		/// <summary>
		/// One grid slot, holding every cell that covers it and whether it continues a span.
		/// </summary>
		public class CellStruct
		{
			/// <summary>
			/// Cells in the order AddCell placed them; the last one is the primary cell.
			/// </summary>
			public Vector<TableCellRenderer> cells;
			public bool inColSpan;
			public bool inRowSpan;

			/// <summary>
			/// Instantiates a new CellStruct.
			/// </summary>
			public CellStruct()
			{
			}

			/// <summary>
			/// AddCell.
			/// </summary>
			/// <param name="cell">the cell.</param>
			public virtual void AddCell(TableCellRenderer cell)
			{
				if (cells == null)
				{
					cells = new Vector<TableCellRenderer>();
				}
				cells.Add(cell);
			}

			/// <summary>
			/// Contains.
			/// </summary>
			/// <param name="cell">the cell.</param>
			/// <returns>the bool.</returns>
			public virtual bool Contains(TableCellRenderer cell)
			{
				return cells != null && cells.Contains(cell);
			}

			/// <summary>
			/// PrimaryCell.
			/// </summary>
			/// <returns>the tableCellRenderer.</returns>
			public virtual TableCellRenderer PrimaryCell()
			{
				// null for an empty slot; otherwise the most recently added cell.
				return HasCells() ? cells.Get(cells.Size() - 1) : null;
			}

			/// <summary>
			/// HasCells.
			/// </summary>
			/// <returns>the bool.</returns>
			public virtual bool HasCells()
			{
				return cells != null && cells.Size() > 0;
			}

			/// <summary>
			/// Size.
			/// </summary>
			/// <returns>the int.</returns>
			public virtual int Size()
			{
				return cells == null ? 0 : cells.Size();
			}

			/// <summary>
			/// ToString.
			/// </summary>
			/// <returns>the string.</returns>
			public override string ToString()
			{
				// Two marks: a dash for a colspan continuation, else a bar; then a space for an
				// empty slot, a bar for an origin, a caret for a rowspan continuation with one
				// cell, or the cell count between dashes when several overlap.
				string rowSpan = inRowSpan ? (cells.Size() > 1 ? "-" + cells.Size() + "-" : "^") : "|";
				if (!HasCells())
				{
					rowSpan = " ";
				}

				return (inColSpan ? "-" : "|") + rowSpan;
			}
		}

		/// <summary>
		/// One grid row: its slots, created on demand, and the row's declared height.
		/// </summary>
		public class RowStruct
		{
			public ArrayList<CellStruct> cells;
			/// <summary>
			/// Filled lazily by GetLogicalHeight and raised by CheckRowsForHeightDependentCells.
			/// </summary>
			public Length logicalHeight;

			/// <summary>
			/// Instantiates a new RowStruct.
			/// </summary>
			public RowStruct()
			{
				cells = new ArrayList<CellStruct>();
			}

			/// <summary>
			/// GetCell.
			/// </summary>
			/// <param name="col">the col.</param>
			/// <returns>the cellStruct.</returns>
			public virtual CellStruct GetCell(int col)
			{
				for (int i = cells.Size(); i < col + 1; i++)
				{
					cells.Add(new CellStruct());
				}

				return cells.Get(col);
			}

			/// <summary>
			/// SetCell.
			/// </summary>
			/// <param name="col">the col.</param>
			/// <param name="cell">the cell.</param>
			public virtual void SetCell(int col, CellStruct cell)
			{
				for (int i = cells.Size(); i < col + 1; i++)
				{
					cells.Add(new CellStruct());
				}
				cells.Set(col, cell);
			}

			/// <summary>
			/// GetLogicalHeight.
			/// </summary>
			/// <returns>the length.</returns>
			public virtual Length GetLogicalHeight()
			{
				// Computed once from UNDEFINED, taking the first height object found among the
				// primary cells. The search goes on past auto heights and stops at the first
				// height that is not auto; the value is then cached.
				if (logicalHeight == null)
				{
					logicalHeight = Length.UNDEFINED;
					foreach (CellStruct cell in cells)
					{
						// Keep looking while the height found so far is auto
						if (logicalHeight == null || logicalHeight.IsAuto())
						{
							if (cell.PrimaryCell() != null && cell.PrimaryCell().GetHeightObj() != null)
							{
								logicalHeight = cell.PrimaryCell().GetHeightObj();
								if (!logicalHeight.IsAuto())
								{
									break;
								}
							}
						}
					}
				}
				return logicalHeight;
			}

			/// <summary>
			/// HasNoCells.
			/// </summary>
			/// <returns>the bool.</returns>
			public virtual bool HasNoCells()
			{
				// true when no slot holds a cell, even if slots exist.
				if (cells == null || cells.IsEmpty())
				{
					return true;
				}
				foreach (CellStruct cs in cells)
				{
					if (cs.HasCells())
					{
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Orders spanning cell slots for Layout by ascending rowspan, then by the row number of
		/// the row holding the primary cell.
		/// </summary>
		public sealed class RowSpanComparator : Comparator<CellStruct>, Serializable
		{
			internal const long serialVersionUID = 1L;

			public int Compare(CellStruct b1, CellStruct b2)
			{
				// Null or empty slots sort before those with cells.
				if (b1 == null || b1.PrimaryCell() == null)
				{
					return -1;
				}
				if (b2 == null || b2.PrimaryCell() == null)
				{
					return 1;
				}
				int cmp = 0;
				try
				{
					cmp = b1.PrimaryCell().RowSpan() - b2.PrimaryCell().RowSpan();
				}
				catch (System.IO.IOException)
				{
				}
				// Equal rowspans are ordered by the row number of the row that holds each primary
				// cell.
				if (cmp == 0)
				{
					cmp = ((TableRowRenderer)b1.PrimaryCell().GetParent()).rowno - ((TableRowRenderer)b2.PrimaryCell().GetParent()).rowno;
				}
				return cmp;
			}
		}

	}

}
