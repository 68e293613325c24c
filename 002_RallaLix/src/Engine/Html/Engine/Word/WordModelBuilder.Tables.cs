/*
 * Converts laid-out HTML table boxes into Word table blocks, along with the spacer paragraphs and
 * borders they need. ConvertTable emits captions before or after the table and passes the table
 * either to ConvertDecoratedBlock or to ConvertTableGrid. ConvertTableGrid collects rows and
 * cells, derives column widths from column edges, and maps every grid slot to the cell box that
 * covers it, together with the row each cell starts in. It then emits Word rows, starting a new
 * table segment when a row falls on a later page. The code shares frame.cursor, currentPageIndex
 * and tableCellDepth with the rest of the builder, and PlaceBlock runs before a table is added so
 * any spacer comes before the table.
 */
using RallaLix.Awt;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Layout;
using RallaLix.Engine.Html.Engine.Paged;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using static RallaLix.Engine.Html.Engine.Word.WordModel;

namespace RallaLix.Engine.Html.Engine.Word
{
	public sealed partial class WordModelBuilder
	{
		// ------------------------------------------------------------------------------------
		// Borders
		// ------------------------------------------------------------------------------------

		private Border ToWordBorder(RallaLix.Engine.Html.Engine.Css.ComputedStyle style, string side, float width)
		{
			// Returns null when no border should be drawn: a width of zero or less, a missing,
			// none or hidden style, or a fully transparent color. Otherwise the CSS style is
			// reduced to a Word style, a size and an RGB color.
			if (width <= 0f)
			{
				return null;
			}
			var cssStyle = style.Keyword("border-" + side + "-style");
			if (JString.IsEmpty(cssStyle) || JString.Equals(cssStyle, "none") || JString.Equals(cssStyle, "hidden"))
			{
				return null;
			}
			string wordStyle;
			var color = style.Color("border-" + side + "-color");
			if (color != null && color.GetAlpha() == 0)
			{
				return null;
			}

			if (JString.Equals(cssStyle, "solid"))
			{
				wordStyle = "solid";
			}
			else if (JString.Equals(cssStyle, "double"))
			{
				wordStyle = "double";
			}
			else if (JString.Equals(cssStyle, "dotted"))
			{
				wordStyle = "dotted";
			}
			else
			{
				// Every other CSS style becomes a single line. For the 3D styles the color is
				// shaded instead: inset lightens the top and left sides and darkens the others,
				// and outset does the reverse. A color from BlendedThinBevel takes precedence over
				// both.
				wordStyle = "single";
				var lightSide = JString.Equals(side, "top") || JString.Equals(side, "left");
				var accurateBevel = htmlEngine.GetConfig().useBrowserAccurateBevelColors;
				// A missing color falls back to black before it is lightened or darkened.
				var baseColor = color == null ? Color.BLACK : color;
				Color blended = RallaLix.Engine.Html.Engine.Paint.BorderPainter.BlendedThinBevel(style, side, width, accurateBevel);
				if (blended != null)
				{
					color = blended;
				}
				else if (JString.Equals(cssStyle, "insert") || JString.Equals(cssStyle, "inset"))
				{
					color = (lightSide ? RallaLix.Engine.Html.Engine.Paint.BorderPainter.Lighten(baseColor, accurateBevel) : RallaLix.Engine.Html.Engine.Paint.BorderPainter.Darken(baseColor, accurateBevel));
				}
				else if (JString.Equals(cssStyle, "outset") || JString.Equals(cssStyle, "out"))
				{
					color = (lightSide ? RallaLix.Engine.Html.Engine.Paint.BorderPainter.Darken(baseColor, accurateBevel) : RallaLix.Engine.Html.Engine.Paint.BorderPainter.Lighten(baseColor, accurateBevel));
				}
			}

			// Border size is in eighths of a point; width is scaled by effectiveTwipsPerPx, divided by 20 and
			// multiplied by 8, then clamped to 2..96. For example, if width * effectiveTwipsPerPx / 20 is 1.5, the
			// size is 12, that is 1.5 pt.
			int size = JMath.Max(2, JMath.Round(width * effectiveTwipsPerPx / 20f * 8f));
			// RgbOrDefault receives 0 as the fallback for a null color.
			return new Border(wordStyle, JMath.Min(96, size), RgbOrDefault(color, 0));
		}

		// ------------------------------------------------------------------------------------
		// Block placement
		// ------------------------------------------------------------------------------------

		private void PlaceBlock(Frame frame, float top, Block block)
		{
			// An aligned frame clears its flag and moves the cursor to top, so the first block
			// placed in it measures no gap.
			if (frame.alignedStart)
			{
				frame.alignedStart = false;
				frame.cursor = top;
			}
			// The flag AdvanceToPage returns is carried by the spacer as pageBreakBefore.
			var pageBreak = AdvanceToPage(frame, top, (Block)null);
			var blocks = FrameBlocks(frame);
			float gap = top - frame.cursor;
			// A gap between blocks is represented by an empty paragraph whose height equals the gap; one is always
			// added after a table.
			bool afterTable = !blocks.IsEmpty() && blocks.Get(blocks.Size() - 1) is Table;
			if (gap >= 1f | afterTable | pageBreak)
			{
				// The spacer is at least 0.75 high. For example, a gap of 12 gives a spacer 12
				// high, and a gap of 0.2 directly after a table gives one 0.75 high.
				var spacer = CreateSpacerParagraph(JMath.Max(gap, 0.75f));
				if (pageBreak)
				{
					spacer.pageBreakBefore = true;
				}
				blocks.Add(spacer);
				// The cursor moves only when a spacer is emitted, so gaps below 1 carry over into
				// the next placement's gap.
				frame.cursor = top;
			}
		}

		/// <summary>
		/// When a paragraph has both a page break and space before it, the break and the space move
		/// into a separate empty paragraph of that height placed in front, and both are cleared on
		/// the original. Otherwise the paragraph is added unchanged.
		/// </summary>
		private static void AddParagraphSplittingBreak(List<Block> blocks, Paragraph paragraph)
		{
			if (paragraph.pageBreakBefore && paragraph.spaceBefore > 0)
			{
				var breakParagraph = new Paragraph();
				breakParagraph.pageBreakBefore = true;
				breakParagraph.lineHeight = paragraph.spaceBefore;
				breakParagraph.markSize = 2;
				breakParagraph.lines.Add(new Line());
				blocks.Add(breakParagraph);
				paragraph.pageBreakBefore = false;
				paragraph.spaceBefore = 0;
			}
			blocks.Add(paragraph);
		}

		private Paragraph CreateSpacerParagraph(float height)
		{
			var paragraph = this.NewParagraph();
			// The height is converted to twips with a minimum of 1, so a zero or negative height
			// still gives a one-twip line.
			paragraph.lineHeight = JMath.Max(1, this.ToTwips(height));
			paragraph.markSize = 2;
			// The paragraph gets one empty line, so IsBlankParagraph still treats it as blank.
			paragraph.lines.Add(new Line());
			return paragraph;
		}

		private static bool IsBlankParagraph(Paragraph paragraph)
		{
			// A paragraph is blank only if it has no marker, no borders, no bookmarks, no space
			// before and no shading, where a shading value of zero or more counts as shading.
			// Every one of its lines must also have no items.
			if (paragraph.marker != null || paragraph.shading >= 0 || paragraph.borderTop != null || paragraph.borderBottom != null || paragraph.borderLeft != null || paragraph.borderRight != null || !paragraph.bookmarks.IsEmpty() || paragraph.spaceBefore > 0)
			{
				return false;
			}
			foreach (var line in paragraph.lines)
			{
				if (!line.items.IsEmpty())
				{
					return false;
				}
			}
			return true;
		}

		/**
		 * Adds a trailing paragraph so the cell content is never empty and does not end with a table.
		 */
		private void EnsureTrailingParagraph(Cell cell)
		{
			if (cell.blocks.IsEmpty() || cell.blocks.Get(cell.blocks.Size() - 1) is Table)
			{
				cell.blocks.Add(CreateSpacerParagraph(0.75f));
			}
		}

		// ------------------------------------------------------------------------------------
		// Table
		// ------------------------------------------------------------------------------------

		private void ConvertTable(BlockBox table, Frame frame)
		{
			// Any pending list marker is flushed before captions or table content are emitted.
			FlushListMarker(frame);
			// Captions in the lower half of the table are output after it, the others before it.
			List<BlockBox> trailingCaptions = new ArrayList<BlockBox>(0);
			foreach (var child in table.GetChildren())
			{
				if (child is BlockBox && ((BlockBox)child).kind == BlockBox.Kind.TABLE_CAPTION)
				{
					// Each caption's y is compared with the table's vertical midpoint. For
					// example, for a table at y 100 with height 200, a caption at y 250 follows
					// the table and one at y 90 precedes it.
					if (child.y > table.y + table.height / 2f)
					{
						trailingCaptions.Add((BlockBox)child);
					}
					else
					{
						this.EmitLinesOrVisit((BlockBox)child, frame);
					}
				}
			}

			var style = table.style;
			// Only separated-border tables that have padding go through ConvertDecoratedBlock.
			// Collapsed tables, tables without a style and unpadded separated tables go straight
			// to the grid with fullWidth false.
			if (style != null && !style.Is_("border-collapse", "collapse"))
			{
				if (table.padding.top > 0f || table.padding.right > 0f || table.padding.bottom > 0f || table.padding.left > 0f)
				{
					this.ConvertDecoratedBlock(table, frame);
				}
				else
				{
					ConvertTableGrid(table, frame, false);
				}
			}
			else
			{
				ConvertTableGrid(table, frame, false);
			}

			foreach (var caption in trailingCaptions)
			{
				this.EmitLinesOrVisit(caption, frame);
			}
		}

		private void ConvertTableGrid(BlockBox table, Frame frame, bool fullWidth)
		{
			// CollectRows fills the row list, and the cell children of every row are gathered into
			// one flat list used for the column edges.
			List<BlockBox> rows = new ArrayList<BlockBox>();
			CollectRows(table, rows);
			List<BlockBox> cells = new ArrayList<BlockBox>();
			int columnCount = 0;
			foreach (var row in rows)
			{
				foreach (var child in row.GetChildren())
				{
					if (child is BlockBox && ((BlockBox)child).kind == BlockBox.Kind.TABLE_CELL)
					{
						var cell = (BlockBox)child;
						cells.Add(cell);
						// columnCount becomes the largest columnIndex plus span over all cells.
						// For example, a cell at column 2 with colSpan 3 gives 5.
						columnCount = JMath.Max(columnCount, cell.columnIndex + JMath.Max(1, cell.colSpan));
					}
				}
			}

			// A table with no rows or no cells emits nothing and leaves the cursor unchanged.
			if (rows.IsEmpty() || columnCount == 0)
			{
				return;
			}

			// Spacing between cells (the difference between border-collapse:separate and collapse).
			float spacing = table.style == null || table.style.Is_("border-collapse", "collapse") ? 0f : JMath.Max(0f, table.style.Length("border-spacing", 0f, 2f));
			// ColumnEdges yields columnCount + 1 positions, and column i runs from edges[i] to
			// edges[i + 1]. Negative spacing was already clamped to 0.
			var edges = ColumnEdges(table, cells, columnCount, spacing);

			// Stretches the grid to the full table width.
			if (fullWidth)
			{
				edges[0] = table.x;
				// The right edge stays at least 1 past the previous edge, so the last column keeps
				// a positive width.
				edges[columnCount] = JMath.Max(table.x + table.width, edges[columnCount - 1] + 1f);
			}

			var wordTable = new Table();
			// The table starts at the smaller border top of the first row and the table itself.
			var top = JMath.Min(rows.Get(0).BorderTop(), table.BorderTop());
			this.PlaceBlock(frame, top, wordTable);
			// The indent is measured from the frame's left edge, and each column is at least 1
			// twip wide.
			wordTable.indent = this.ToTwips(edges[0] - frame.left);
			for (int column = 0; column < columnCount; column++)
			{
				wordTable.columns.Add(JMath.Max(1, this.ToTwips(edges[column + 1] - edges[column])));
			}

			// Outside the body a negative indent is taken from the first and last columns instead.
			if (!frame.body && wordTable.indent < 0)
			{
				// The overflow comes off both the first and the last column twice, each clamped to
				// 1. For example, an indent of -100 shrinks each of them by 200.
				int overflow = -wordTable.indent;
				wordTable.indent = 0;
				int lastColumn = wordTable.columns.Size() - 1;
				wordTable.columns.Set(0, JMath.Max(1, wordTable.columns.Get(0).Value - 2 * overflow));
				wordTable.columns.Set(lastColumn, JMath.Max(1, wordTable.columns.Get(lastColumn).Value - 2 * overflow));
			}

			// A table wider than the clip region loses the excess from its last column.
			if (!JFloat.IsNaN(frame.clipRight))
			{
				// The total is the indent plus all column widths. The last column is trimmed only
				// if at least 1 twip of it remains; otherwise the widths stay as they are. For
				// example, a total of 10000 with 9500 available takes 500 from the last column.
				int total = wordTable.indent;
				foreach (int? columnWidth in wordTable.columns)
				{
					total += columnWidth.Value;
				}
				int available = this.ToTwips(frame.clipRight - frame.left);
				int lastColumn = wordTable.columns.Size() - 1;
				if (total > available)
				{
					if (wordTable.columns.Get(lastColumn).Value - (total - available) >= 1)
					{
						wordTable.columns.Set(lastColumn, wordTable.columns.Get(lastColumn).Value - (total - available));
					}
				}
			}

			var style = table.style;
			if (style != null)
			{
				var background = style.Color("background-color");
				if (background != null && background.GetAlpha() > 0 && !fullWidth)
				{
					// Masking with 16777215 drops the alpha byte and keeps 24-bit RGB. fullWidth
					// tables get no table shading.
					wordTable.shading = background.GetRGB() & 16777215;
				}
				if (spacing > 0f)
				{
					wordTable.cellSpacing = this.ToTwips(spacing / 2f);
				}
				// Outer table borders are set only when the cells are separated by spacing.
				if (spacing > 0f && !fullWidth)
				{
					wordTable.borderTop = this.ToWordBorder(style, "top", table.border.top);
					wordTable.borderRight = this.ToWordBorder(style, "right", table.border.right);
					wordTable.borderBottom = this.ToWordBorder(style, "bottom", table.border.bottom);
					wordTable.borderLeft = this.ToWordBorder(style, "left", table.border.left);
				}
			}

			// Maps cell boxes to their grid positions.
			int rowCount = rows.Size();
			// A spanning cell fills several grid slots. startRow is keyed by reference, and its
			// value is moved down later when a start-only row is merged into the next row.
			BlockBox[][] grid = JArray.Array2<BlockBox>(rowCount, columnCount);
			Map<BlockBox, int?> startRow = new IdentityHashMap<BlockBox, int?>();
			for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
			{
				foreach (var child in rows.Get(rowIndex).GetChildren())
				{
					if (child is BlockBox && ((BlockBox)child).kind == BlockBox.Kind.TABLE_CELL)
					{
						var cell = (BlockBox)child;
						startRow.Put(cell, rowIndex);
						// Spans are clamped to rowCount and columnCount, so an oversized rowspan
						// or colspan stays inside the grid.
						for (int gridRow = rowIndex; gridRow < JMath.Min(rowCount, rowIndex + JMath.Max(1, cell.rowSpan)); gridRow++)
						{
							for (int gridColumn = cell.columnIndex; gridColumn < JMath.Min(columnCount, cell.columnIndex + JMath.Max(1, cell.colSpan)); gridColumn++)
							{
								grid[gridRow][gridColumn] = cell;
							}
						}
					}
				}
			}

			// Only body frames and frames with a splitter track pages; for all other frames
			// pageIndex is -1.
			bool paged = frame.body || frame.splitter != null;
			int pageIndex = frame.body ? currentPageIndex : frame.splitter != null ? frame.page : -1;
			// current is the table segment being filled. A page break starts a new segment from
			// CopyTableLayout, while wordTable keeps the column layout for every segment.
			var current = wordTable;
			for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
			{
				var rowBox = rows.Get(rowIndex);
				// Zero height spacer rows without any visible cell are not output.
				if (rowCount > 1 && IsEmptySpacerRow(rowBox, grid[rowIndex], startRow, rowIndex))
				{
					continue;
				}
				// A row holding only the starts of cells that span into the next row is merged into that row.
				if (rowIndex + 1 < rowCount && IsRowSpanStartOnly(rowBox, grid, startRow, rowIndex, columnCount))
				{
					// Cells that start in this row get the next row as their start row, so they
					// are emitted there as the first slot of their merge.
					for (int column = 0; column < columnCount; column++)
					{
						var spanned = grid[rowIndex][column];
						if (spanned != null)
						{
							if (startRow.Get(spanned).Value == rowIndex)
							{
								startRow.Put(spanned, rowIndex + 1);
							}
						}
					}
					continue;
				}
				var wordRow = new Row();
				float borderAbove = CollapsedBorderAbove(grid, startRow, rowIndex, columnCount, spacing);
				// The height is the row's border height minus RowCellGrowth and the collapsed
				// border above, converted to twips with a minimum of 1.
				wordRow.height = JMath.Max(1, this.ToTwips(rowBox.BorderHeight() - RowCellGrowth(rowBox) - borderAbove));
				bool breakInCell = false;
				if (paged)
				{
					int rowPage = this.PageIndexAt(rowBox.BorderTop());
					// A row after the first that lands on a later page ends the current segment,
					// unless some cell continues from the row above. In that case the break goes
					// inside that cell instead.
					if (rowPage > pageIndex && rowIndex > 0)
					{
						pageIndex = rowPage;
						bool continued = false;
						for (int column = 0; column < columnCount; column++)
						{
							continued |= (grid[rowIndex][column] != null && grid[rowIndex][column] == grid[rowIndex - 1][column]);
						}
						if (continued)
						{
							breakInCell = true;
							currentPageIndex = JMath.Max(currentPageIndex, rowPage);
						}
						else if (frame.body)
						{
							// In the body, the finished segment is added, a spacer is placed at
							// the new page's content top and a fresh segment with the same layout
							// begins.
							AddTableAfterPending(frame, current);
							Paragraph spacer = this.CreateSpacerParagraph(0.75f);
							AdvanceToPage(frame, segmentPages.Get(rowPage).GetContentTop(), (Block)spacer);
							this.FrameBlocks(frame).Add(spacer);
							current = CopyTableLayout(wordTable);
						}
						else
						{
							// Outside the body, the segment goes straight to the frame output
							// before the frame moves to the new page.
							frame.out_.Add(current);
							MoveToPage(frame, rowPage);
							current = CopyTableLayout(wordTable);
						}
					}
					int endPage = this.PageIndexOfRange(rowBox.BorderTop(), rowBox.BorderTop() + rowBox.BorderHeight());
					// A row whose border box reaches a later page and holds only cells that start
					// in it without rowspan goes to SplitRowAcrossPages, which returns the segment
					// to continue with.
					if (endPage > this.PageIndexAt(rowBox.BorderTop()) && !breakInCell && HasOnlySingleRowCells(grid, rowIndex, columnCount, startRow))
					{
						current = this.SplitRowAcrossPages(wordTable, current, rowBox, grid[rowIndex], columnCount, frame);
						pageIndex = endPage;
						continue;
					}
				}
				for (int column = 0; column < columnCount;)
				{
					var cellBox = grid[rowIndex][column];
					var wordCell = new Cell();
					// An empty grid slot gets its own cell so the Word grid keeps the column layout.
					if (cellBox == null)
					{
						wordCell.width = wordTable.columns.Get(column).Value;
						// With collapsed borders, an empty slot on the table's outer edge takes
						// the table's border for that side.
						if (style != null && spacing <= 0f && !fullWidth)
						{
							if (rowIndex == 0)
							{
								wordCell.borderTop = this.ToWordBorder(style, "top", style.Length("border-top-width", 0f, 0f));
							}
							if (rowIndex == rowCount - 1)
							{
								wordCell.borderBottom = this.ToWordBorder(style, "bottom", style.Length("border-bottom-width", 0f, 0f));
							}
							if (column == 0)
							{
								wordCell.borderLeft = this.ToWordBorder(style, "left", style.Length("border-left-width", 0f, 0f));
							}
							if (column == columnCount - 1)
							{
								wordCell.borderRight = this.ToWordBorder(style, "right", style.Length("border-right-width", 0f, 0f));
							}
						}
						this.EnsureTrailingParagraph(wordCell);
						wordRow.cells.Add(wordCell);
						column++;
						continue;
					}
					// The grid columns the cell spans, clamped to the table width.
					int span = JMath.Max(1, JMath.Min(columnCount - column, cellBox.columnIndex + JMath.Max(1, cellBox.colSpan) - column));
					// For example, a cell at column 1 with colSpan 3 in a three-column table gets
					// span 2.
					wordCell.gridSpan = span;
					int cellWidth = 0;
					for (int spannedColumn = column; spannedColumn < column + span; spannedColumn++)
					{
						cellWidth += wordTable.columns.Get(spannedColumn).Value;
					}
					wordCell.width = cellWidth;
					// starts reflects any start row moved by a merge. vMerge is 1 in the starting
					// row and 2 in the rows below it.
					bool starts = startRow.Get(cellBox).Value == rowIndex;
					if (JMath.Max(1, cellBox.rowSpan) > 1 && rowCount > 1)
					{
						wordCell.vMerge = starts ? 1 : 2;
					}
					ApplyCellStyle((Layout.Box)cellBox, wordCell);
					bool merged = JMath.Max(1, cellBox.rowSpan) > 1 && rowCount > 1;
					// Unmerged cells drop their top padding, because their content frame begins at
					// the padding top and so covers that space.
					if (!merged)
					{
						wordCell.paddingTop = 0;
					}
					if (wordCell.shading < 0)
					{
						// A cell without its own shading takes a background from its ancestors.
						wordCell.shading = AncestorBackgroundRgb(cellBox);
					}
					if (starts)
					{
						// An unmerged cell without a top border reserves the collapsed border of
						// the row above, so its content starts below that border.
						float reserve = !merged && cellBox.border.top <= 0f ? borderAbove : 0f;
						var content = new Frame(cellBox.x, cellBox.x + cellBox.width, merged ? cellBox.y : cellBox.y - cellBox.padding.top + reserve, false);
						// clipRight widens by the right padding minus the left padding. Nested
						// tables in this cell are trimmed against it by the clip step above.
						content.clipRight = cellBox.x + cellBox.width + cellBox.padding.right - cellBox.padding.left;
						content.out_ = wordCell.blocks;
						if (merged)
						{
							// A merged cell with a nonzero vertical alignment starts aligned, so
							// its first block measures no gap; unmerged cells are forced to valign
							// 0.
							content.alignedStart = wordCell.valign != 0;
						}
						else
						{
							wordCell.valign = 0;
							content.alignedStart = false;
						}
						// The tableCellDepth nesting counter must be decremented even if conversion throws,
						// hence the finally.
						tableCellDepth++;
						try
						{
							// When EmitVerticalCell returns false, cells with line boxes go
							// through EmitLinesWithFloats and all other cells through Visit.
							if (!EmitVerticalCell(cellBox, wordCell))
							{
								if (!cellBox.lines.IsEmpty())
								{
									EmitLinesWithFloats(cellBox, content);
								}
								else
								{
									Visit((Layout.Box)cellBox, content, (ListMarkerPending)null);
								}
							}
						}
						finally
						{
							tableCellDepth--;
						}
						// A cell continued after a page break starts its content on the new page.
						if (breakInCell && !wordCell.blocks.IsEmpty())
						{
							wordCell.blocks.Get(0).pageBreakBefore = true;
							breakInCell = false;
						}
						AddGradientShape(cellBox, wordCell);
					}
					if (merged)
					{
						// In a merged cell the top padding moves to the first paragraph.
						if (starts && wordCell.valign == 0 && !wordCell.blocks.IsEmpty() && wordCell.blocks.Get(0) is Paragraph)
						{
							((Paragraph)wordCell.blocks.Get(0)).spaceBefore += wordCell.paddingTop;
						}
						// Merged cells always end with zero top and bottom padding.
						wordCell.paddingTop = 0;
						wordCell.paddingBottom = 0;
					}
					this.EnsureTrailingParagraph(wordCell);
					wordRow.cells.Add(wordCell);
					// The remaining columns of the cell are covered by gridSpan.
					column += span;
				}
				// AllHeaderRows checks the rows already in the current segment, before this row is
				// added.
				wordRow.header = accessibleOutput && IsItemContainer(rowBox) && AllHeaderRows(current.rows);
				current.rows.Add(wordRow);
			}

			// A final segment with no rows, for example when every remaining row was skipped, is
			// not added.
			if (!current.rows.IsEmpty())
			{
				if (frame.body)
				{
					AddTableAfterPending(frame, current);
				}
				else
				{
					FrameBlocks(frame).Add(current);
				}
			}

			// Advances past the whole border box.
			frame.cursor = JMath.Max(table.BorderTop() + table.BorderHeight(), rows.Get(rowCount - 1).BorderTop() + rows.Get(rowCount - 1).BorderHeight());
		}

		private static float CollapsedBorderAbove(BlockBox[][] grid, Map<BlockBox, int?> startRow, int row, int columnCount, float spacing)
		{
			// This is nonzero only in collapsed tables below the first row. It is the largest
			// bottom border of a different cell above, taken over cells that start in this row and
			// have no top border. For example, bottom borders of 1 and 2 above give 2.
			if (row == 0 || spacing > 0f)
			{
				return 0f;
			}
			float border = 0f;
			for (int column = 0; column < columnCount; column++)
			{
				BlockBox cell = grid[row][column];
				BlockBox above = grid[row - 1][column];
				if (cell != null && above != null && above != cell)
				{
					if (startRow.Get(cell).Value == row && cell.border.top <= 0f)
					{
						border = JMath.Max(border, above.border.bottom);
					}
				}
			}
			return border;
		}

		private static bool IsEmptySpacerRow(BlockBox rowBox, BlockBox[] rowCells, Map<BlockBox, int?> startRow, int row)
		{
			// A row is a spacer when it is under 1 high and every filled slot holds a single-row
			// cell that starts here and is also under 1 high. A spanning or continuing cell keeps
			// the row, and a row with only empty slots counts as empty.
			if (rowBox.BorderHeight() >= 1f)
			{
				return false;
			}
			foreach (var cell in rowCells)
			{
				if (cell != null)
				{
					if (JMath.Max(1, cell.rowSpan) <= 1)
					{
						if (startRow.Get(cell).Value == row && !(cell.BorderHeight() >= 1f))
						{
							continue;
						}
					}
					return false;
				}
			}
			return true;
		}

		private static bool IsRowSpanStartOnly(BlockBox rowBox, BlockBox[][] grid, Map<BlockBox, int?> startRow, int row, int columnCount)
		{
			// Every cell starting in this row must span at least two rows and fill the next row's
			// slot, and at least one such cell is required. Cells continuing from above are
			// ignored, and the caller ensures a next row exists.
			if (rowBox.BorderHeight() >= 1f)
			{
				return false;
			}
			bool found = false;
			for (int column = 0; column < columnCount; column++)
			{
				BlockBox cell = grid[row][column];
				if (cell != null)
				{
					if (startRow.Get(cell).Value == row)
					{
						if (JMath.Max(1, cell.rowSpan) < 2 || grid[row + 1][column] != cell)
						{
							return false;
						}
						found = true;
					}
				}
			}
			return found;
		}

		private static bool HasOnlySingleRowCells(BlockBox[][] grid, int row, int columnCount, Map<BlockBox, int?> startRow)
		{
			// Fails if any slot holds a cell that started in an earlier row or spans more than one
			// row; empty slots pass.
			for (int column = 0; column < columnCount; column++)
			{
				BlockBox cell = grid[row][column];
				if (cell != null)
				{
					if (startRow.Get(cell).Value != row || JMath.Max(1, cell.rowSpan) > 1)
					{
						return false;
					}
				}
			}
			return true;
		}
	}
}
