/*
 * Works out column widths for a table in automatic layout. FullRecalc rebuilds one record per
 * effective column from the column elements and from the cells that start in each column, then
 * queues every cell that spans several columns and sorts them by span. CalcEffectiveLogicalWidth
 * copies each record's base widths into its effective fields and spreads each span cell's min and
 * max width over the columns it covers. ComputeIntrinsicLogicalWidths adds these up into the
 * table's min and max width. Layout_ shares the table's content width among the columns and
 * records where each column starts. The records, the span lists and the inherited
 * lastRecalcBase/lastRecalcResult cache are shared by all these steps, so ResetColumnLayouts must
 * run before FullRecalc can rebuild anything.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Java.Io;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Doc.Render.To;

namespace RallaLix.Engine.Html.Doc.Render
{
	/// <summary>
	/// The inherited fields lastRecalcBase and lastRecalcResult serve as a cache. FullRecalc
	/// returns early once lastRecalcBase is positive. CalcEffectiveLogicalWidth reuses its last
	/// result while lastRecalcBase equals the table's netto width.
	/// </summary>
	public class AutoTableLayout : TableLayout
	{
		/// <summary>
		/// One record per effective column, indexed by effective column number. It stays null until
		/// FullRecalc creates it, and ResetColumnLayouts sets it back to null.
		/// </summary>
		private AutoTableLayout.bff[] columns;

		/// <summary>
		/// Holds cells whose colspan is not 1, added by PostRecalcColumn through InsertSpanCell.
		/// FullRecalc sorts them by ascending span, so CalcEffectiveLogicalWidth handles narrower
		/// spans before wider ones.
		/// </summary>
		private Vector<TableCellRenderer> spanCells;

		/// <summary>
		/// Holds span cells that cover at least one fixed-width column. CalcEffectiveLogicalWidth
		/// ignores their own style width and never lets them widen the columns' max widths.
		/// </summary>
		private HashSet<TableCellRenderer> fixedSpanCells;

		/// <summary>
		/// Set by RecalcColumn when any single-span cell has a percent style width. Layout_ hands
		/// out leftover width to percent columns only while this is set.
		/// </summary>
		private bool hasPercentColumn;

		/// <summary>
		/// The width that percent scaling called for during the last ComputeIntrinsicLogicalWidths,
		/// capped at 1000000.
		/// </summary>
		private float scaledWidth;

		public static bool ShouldScaleColumnsForParent(TableRenderer table)
		{
			// Returns false if any containing block is a table cell. A table with no container
			// returns true.
			for (BoxRenderer block = table.ContainingBlock(); block != null; block = block.ContainingBlock())
			{
				if (block is TableCellRenderer)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Walks outward through nested tables and reports false only when the chain reaches an
		/// auto- or percent-width cell that spans several columns or whose table has auto width. A
		/// table with a fixed width, or one that is out-of-flow positioned, ends the walk with the
		/// current result.
		/// </summary>
		public static bool ShouldScaleColumnsForSelf(TableRenderer table)
		{
			bool result = true;
			while (table != null)
			{
				Length width = table.Width();
				if (width.IsAuto() || width.IsPercentOrCalculated())
				{
					if (!table.IsOutOfFlowPositioned())
					{
						BoxRenderer block = table.ContainingBlock();
						// The empty loop climbs past in-flow, auto-width blocks that are not
						// cells. It stops at the first cell, at the first block with a set width
						// or out-of-flow position, or at null.
						for (; block != null && (!(block is TableCellRenderer) && (block.IsAutoWidth() && !block.IsOutOfFlowPositioned())); block = block.ContainingBlock())
						{
						}
						table = null;
						// A null block also lands here, because a null is never a
						// TableCellRenderer, so the walk ends and the result stays true.
						if (!(block is TableCellRenderer) || !block.IsAutoWidth() && !block.GetWidthObj().IsPercentOrCalculated())
						{
							continue;
						}
						TableCellRenderer cell = (TableCellRenderer)block;
						if (cell.ColSpan() > 1 || cell.Table().IsAutoWidth())
						{
							result = false;
							continue;
						}
						// The cell's own table gets the same test on the next pass, so a false set
						// at any level is kept.
						table = cell.Table();
						continue;
					}
				}
				table = null;
			}
			return result;
		}

		public override int ScaledWidthFromPercentColumns()
		{
			// Adds 0.5 before converting to int, so a value such as 149.5 is rounded up before
			// truncation.
			return JavaCast.ToInt(scaledWidth + 0.5f);
		}

		/// <summary>
		/// Builds one line per column with the min/max, the effective min/max and the computed
		/// width. It needs the column records that FullRecalc creates.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < columns.Length; i++)
			{
				sb.Append("\t");
				sb.Append(columns[i].minLogicalWidth).Append("/");
				sb.Append(columns[i].maxLogicalWidth).Append("\t");
				sb.Append("\t");
				sb.Append(columns[i].effectiveMinLogicalWidth).Append(" ");
				sb.Append(columns[i].effectiveMaxLogicalWidth).Append("\t");
				sb.Append(columns[i].computedLogicalWidth).Append(JavaConstants.Char10);
			}
			return sb.ToString();
		}

		public AutoTableLayout(TableRenderer table)
			: base(table)
		{
			hasPercentColumn = true;
			hasPercentColumn = false;
		}

		/// <summary>
		/// Gathers one column's minimum and maximum widths and its strongest declared width from
		/// the cells that start in that column. Any such cell raises the column's max to at least
		/// 1, and to a min of 1 if it is visible. Only cells with colspan 1 add their preferred
		/// widths and style widths.
		/// </summary>
		public virtual void RecalcColumn(int effCol, float base_)
		{
			AutoTableLayout.bff column = columns[effCol];
			TableCellRenderer spanCell = null;
			foreach (TableSectionRenderer section in table.Sections())
			{
				int rowNumber = section.GetRowNumber();
				for (int i = 0; i < rowNumber; i++)
				{
					// inColSpan marks a slot covered by a cell that starts in an earlier column,
					// so that cell is counted only in its own starting column.
					TableSectionRenderer.CellStruct cellStruct = section.CellAt(i, effCol);
					TableCellRenderer primaryCell = cellStruct.PrimaryCell();
					if (!cellStruct.inColSpan && primaryCell != null)
					{
						// A cell with border, padding, background or content marks the column as
						// non-empty, which affects how Layout_ shares out width.
						bool square = primaryCell.HasBorder() || primaryCell.HasPadding() || primaryCell.HasBackground() || primaryCell.HasContent();
						if (square)
						{
							column.emptyCellsOnly = false;
						}
						column.minLogicalWidth = JMath.Max(column.minLogicalWidth, (float)(square ? 1 : 0));
						column.maxLogicalWidth = JMath.Max(column.maxLogicalWidth, 1f);
						Length styleWidth = primaryCell.StyleOrColLogicalWidth();
						if (primaryCell.ColSpan() == 1)
						{
							column.minLogicalWidth = JMath.Max(primaryCell.GetPrefMinWidth(base_), column.minLogicalWidth);
							float maxWidth = primaryCell.GetPrefMaxWidth(base_);
							// A cell holding a percent-width fixed-layout table (see
							// Contains16382px) has its max raised to 16382 whenever its preferred
							// max is smaller.
							if (maxWidth < 16382.0f && Contains16382px((BlockRenderer)primaryCell))
							{
								maxWidth = 16382f;
							}
							if (maxWidth > column.maxLogicalWidth)
							{
								column.maxLogicalWidth = maxWidth;
								// Remembers which cell set the current column max. The Fixed case
								// below uses it to settle ties.
								spanCell = primaryCell;
							}
							float maxFixedWidth = 32760f;
							// Style widths that compute above 32760 are clamped to a fixed 32760,
							// and negative ones to a fixed 0, before they are compared.
							if (Length.ComputeValue(styleWidth, base_, primaryCell.element) > maxFixedWidth)
							{
								styleWidth = table.GetLengthFactory().Instance(Length.Type.Fixed, maxFixedWidth);
							}
							if (styleWidth.IsNegative())
							{
								styleWidth = table.GetLengthFactory().Instance(Length.Type.Fixed, 0f);
							}
							Length.Type? type_ = styleWidth.Type_();
							if (type_.HasValue)
							{
								switch (type_.GetValueOrDefault())
								{
									case Length.Type.Fixed:
									{
										// Zero and negative fixed widths are ignored, and a column
										// that already has a percent width keeps it, so percent
										// wins over fixed.
										if (!styleWidth.IsPositive() || column.logicalWidth.IsPercent())
										{
											break;
										}
										float adjustedWidth = primaryCell.AdjustBorderBoxLogicalWidthForBoxSizing(styleWidth, base_);
										if (column.logicalWidth.IsFixed())
										{
											// An existing fixed width is replaced only by a larger
											// one, or by an equal one from the cell that set the
											// column max.
											if (!(adjustedWidth > Length.ComputeValue(column.logicalWidth, base_, primaryCell.element)) && (Length.ComputeValue(column.logicalWidth, base_, primaryCell.element) != adjustedWidth || spanCell != primaryCell))
											{
												break;
											}
											column.logicalWidth = table.GetLengthFactory().Instance(Length.Type.Fixed, adjustedWidth);
											break;
										}
										column.logicalWidth = table.GetLengthFactory().Instance(Length.Type.Fixed, adjustedWidth);
										break;
									}
									case Length.Type.Percent:
										// hasPercentColumn is set before the positivity check, so
										// even a 0% cell sets it. Among percent widths the largest
										// one is kept.
										hasPercentColumn = true;
										if (!styleWidth.IsPositive() || column.logicalWidth.IsPercent() && !(styleWidth.Percent() > column.logicalWidth.Percent()))
										{
											break;
										}
										column.logicalWidth = styleWidth;
										break;
									case Length.Type.Relative:
										if (Length.ComputeValue(styleWidth, base_, primaryCell.element) > Length.ComputeValue(column.logicalWidth, base_, primaryCell.element))
										{
											column.logicalWidth = styleWidth;
										}
										break;
									default:
										break;
								}
							}
							// colspanedWidth 1 marks the width as set by a single-span cell, so
							// PostRecalcColumn will not overwrite it with a share of a span's
							// percent.
							if (column.logicalWidth != null && !column.logicalWidth.IsAuto())
							{
								column.colspanedWidth = 1;
							}
						}
					}
				}
			}
			// A positive fixed width caps the max at max(min, fixed width). For example, a min of
			// 40, a preferred max of 300 and a fixed width of 100 give a max of 100.
			if (column.logicalWidth != null && column.logicalWidth.IsFixed() && column.logicalWidth.IsPositive())
			{
				column.maxLogicalWidth = JMath.Max(column.minLogicalWidth, Length.ComputeValue(column.logicalWidth, base_, table.element));
			}
			column.maxLogicalWidth = JMath.Max(column.maxLogicalWidth, column.minLogicalWidth);
		}

		/// <summary>
		/// Second pass over one column, run after every column has had RecalcColumn so that
		/// neighbouring columns' widths are final. It queues the span cells that start here. Where
		/// a span cell's percent width is larger than this column's width, it splits that percent
		/// over the spanned columns.
		/// </summary>
		public virtual void PostRecalcColumn(int effCol, float base_)
		{
			AutoTableLayout.bff column = columns[effCol];
			foreach (TableSectionRenderer section in table.Sections())
			{
				int rowNumber = section.GetRowNumber();
				ArrayList<int?> fixedSpanRows = new ArrayList<int?>();
				for (int i = 0; i < rowNumber; i++)
				{
					TableSectionRenderer.CellStruct cellStruct = section.CellAt(i, effCol);
					TableCellRenderer primaryCell = cellStruct.PrimaryCell();
					// Counts only cells that start in this column: either this is column 0 or the
					// previous column holds a different primary cell. The span must also be
					// smaller than the number of columns.
					if (!cellStruct.inColSpan && primaryCell != null && primaryCell.ColSpan() != 1 && (effCol == 0 || (object)section.PrimaryCellAt(i, effCol - 1) != (object)primaryCell) && primaryCell.ColSpan() < columns.Length)
					{
						// j is also bounded by columns.Length, so a span that runs past the last
						// column only checks the columns that exist.
						for (int j = 0; j < primaryCell.ColSpan() && effCol + j < columns.Length; j++)
						{
							if (columns[effCol + j].logicalWidth.IsFixed())
							{
								fixedSpanRows.Add(i);
								break;
							}
						}
					}
				}
				for (int k = 0; k < rowNumber; k++)
				{
					TableSectionRenderer.CellStruct cellStruct2 = section.CellAt(k, effCol);
					TableCellRenderer primaryCell2 = cellStruct2.PrimaryCell();
					if (cellStruct2.inColSpan || primaryCell2 == null)
					{
						continue;
					}
					// A span cell that covers a fixed column is queued and marked as a fixed span,
					// and the percent split below is skipped for it.
					if (fixedSpanRows.Contains((int?)k))
					{
						InsertSpanCell(primaryCell2);
						fixedSpanCells.Add(primaryCell2);
						continue;
					}
					Length styleWidth = primaryCell2.StyleOrColLogicalWidth();
					if (primaryCell2.ColSpan() != 1 && (effCol == 0 || (object)section.PrimaryCellAt(k, effCol - 1) != (object)primaryCell2))
					{
						InsertSpanCell(primaryCell2);
						// Continues only when the cell's width is a percent that computes larger
						// than this column's current width.
						if (!(Length.ComputeValue(styleWidth, base_, primaryCell2.element) > Length.ComputeValue(column.logicalWidth, base_, primaryCell2.element)) || !styleWidth.IsPercent())
						{
							continue;
						}
						float totalMaxWidth = 0f;
						for (int l = 0; l < primaryCell2.ColSpan(); l++)
						{
							totalMaxWidth += columns[effCol + l].maxLogicalWidth;
						}
						for (int m = 0; m < primaryCell2.ColSpan(); m++)
						{
							if (columns[effCol + m].colspanedWidth != 1)
							{
								// The cell's percent is shared in proportion to the columns' max
								// widths. For example, 30% over columns with max widths 100 and
								// 200 gives 10% and 20%. The result is undefined when every max is
								// zero.
								Length percentWidth = ((totalMaxWidth != 0f) ? table.GetLengthFactory().Instance(Length.Type.Percent, columns[effCol + m].maxLogicalWidth / totalMaxWidth * styleWidth.Value()) : Length.UNDEFINED);
								// A column keeps its current width if that value is larger than
								// its new share.
								if (!(columns[effCol + m].logicalWidth.Value() > percentWidth.Value()))
								{
									columns[effCol + m].logicalWidth = percentWidth;
									columns[effCol + m].colspanedWidth = primaryCell2.ColSpan();
								}
							}
						}
					}
				}
			}
			column.maxLogicalWidth = JMath.Max(column.maxLogicalWidth, column.minLogicalWidth);
		}

		/// <summary>
		/// Writes -32768 into the cached preferred-width fields of every single-span cell in the
		/// column.
		/// </summary>
		public virtual void ResetColumn(int effCol)
		{
			foreach (TableSectionRenderer section in table.Sections())
			{
				int rowNumber = section.GetRowNumber();
				for (int i = 0; i < rowNumber; i++)
				{
					TableSectionRenderer.CellStruct cellStruct = section.CellAt(i, effCol);
					TableCellRenderer primaryCell = cellStruct.PrimaryCell();
					if (!cellStruct.inColSpan && primaryCell != null && primaryCell.ColSpan() == 1)
					{
						primaryCell.prefMinWidth = -32768f;
						primaryCell.prefMaxWidth = -32768f;
						primaryCell.maxWidth = -32768;
						primaryCell.maxWidthNoBase = -32768;
						primaryCell.lastLayoutWidth = -32768f;
					}
				}
			}
		}

		/// <summary>
		/// Returns early while a positive base is recorded and columns exist, so only
		/// ResetColumnLayouts (null columns, base -32768) lets it rebuild. Existing records are
		/// reused without being cleared.
		/// </summary>
		public override void FullRecalc(float base_)
		{
			if (lastRecalcBase > 0f && columns != null)
			{
				return;
			}
			hasPercentColumn = false;
			int numCols = table.NumEffectiveCols();
			if (columns == null)
			{
				columns = new bff[numCols];
				for (int i = 0; i < numCols; i++)
				{
					columns[i] = new bff();
				}
			}
			// The span lists are rebuilt on every full recalc, so no span cell carries over from
			// an earlier pass.
			spanCells = new Vector<TableCellRenderer>();
			fixedSpanCells = new HashSet<TableCellRenderer>();
			for (int j = 0; j < numCols; j++)
			{
				TableColumnRenderer effectiveColumn = table.GetEffectiveColumn(j);
				Length width = effectiveColumn.LogicalWidth();
				float fixedWidth = 0f;
				float computedWidth = 0f;
				// fixedWidth keeps the computed width only for a positive fixed width and stays 0
				// otherwise.
				if (width.IsFixed() && (computedWidth = Length.ComputeValue(width, base_, table.element)) > 0f)
				{
					fixedWidth = computedWidth;
				}
				// Auto widths and zero fixed or percent widths become undefined.
				if (width.IsAuto() || ((width.IsFixed() || width.IsPercentOrCalculated()) && width.IsZero()))
				{
					width = Length.UNDEFINED;
				}
				// Only column elements with span 1 seed a column's width. A fixed width also
				// raises the column's max.
				if (!width.IsAuto() && effectiveColumn.Span() == 1)
				{
					columns[j].logicalWidth = width;
					if (width.IsFixed() && columns[j].maxLogicalWidth < fixedWidth)
					{
						columns[j].maxLogicalWidth = fixedWidth;
					}
				}
			}
			// Every RecalcColumn runs before any PostRecalcColumn, because the second pass reads
			// the logical widths of the following columns.
			for (int k = 0; k < numCols; k++)
			{
				RecalcColumn(k, base_);
			}
			for (int l = 0; l < numCols; l++)
			{
				PostRecalcColumn(l, base_);
			}
			// Sorts span cells by ascending colspan for CalcEffectiveLogicalWidth.
			Collections.Sort(spanCells, new ColSpanComparator());
		}

		public override LayoutLengths ComputeIntrinsicLogicalWidths(float base_)
		{
			// Borders, padding and spacing are taken off before the columns' percentages and
			// lengths are resolved.
			FullRecalc(base_ - table.BordersPaddingAndSpacing());
			float effectiveWidth = CalcEffectiveLogicalWidth();
			// Recording a positive base here also makes later FullRecalc calls return early until
			// a reset.
			lastRecalcBase = base_;
			float minWidth = 0f;
			float maxWidth = 0f;
			float maxPercentWidth = 0f;
			float maxNonPercentWidth = 0f;
			bool scaleColumns = ShouldScaleColumnsForSelf(table);
			// epsilon serves as a lower bound for divisors, so a 0% share never divides by zero.
			float epsilon = 0.0078125f;
			float remainingPercent = 100f;
			for (int i = 0; i < columns.Length; i++)
			{
				minWidth += columns[i].effectiveMinLogicalWidth;
				maxWidth += columns[i].effectiveMaxLogicalWidth;
				if (!scaleColumns)
				{
					continue;
				}
				// A percent column needs a table wide enough for its max to fit its share. For
				// example, a max of 50 at 25% needs 200. The percent is clamped to what is left of
				// 100, so the shares never add up to more than 100.
				if (columns[i].effectiveLogicalWidth.IsPercent())
				{
					float percent = JMath.Min(columns[i].effectiveLogicalWidth.Percent(), remainingPercent);
					maxPercentWidth = JMath.Max(columns[i].effectiveMaxLogicalWidth * 100f / JMath.Max(percent, epsilon), maxPercentWidth);
					remainingPercent -= percent;
				}
				else
				{
					// A non-percent column counts the larger of its max width and its computed
					// logical width.
					maxNonPercentWidth += JMath.Max(columns[i].effectiveMaxLogicalWidth, Length.ComputeValue(columns[i].effectiveLogicalWidth, base_, table.element));
				}
			}
			if (scaleColumns)
			{
				// The non-percent columns must fill whatever percent is left. For example, 300
				// with 40% remaining needs 750. With 0% remaining, the epsilon divisor gives a
				// huge value that the 1000000 cap then limits.
				maxNonPercentWidth = maxNonPercentWidth * 100f / JMath.Max(remainingPercent, epsilon);
				scaledWidth = JMath.Min(maxNonPercentWidth, 1000000f);
				scaledWidth = JMath.Max(scaledWidth, JMath.Min(maxPercentWidth, 1000000f));
				// The scaled width widens the table only when no containing block is a table
				// cell.
				if (scaledWidth > maxWidth && ShouldScaleColumnsForParent(table))
				{
					maxWidth = scaledWidth;
				}
			}
			// Keeps the max at least as large as the table width that the percent span cells call
			// for.
			maxWidth = JMath.Max(maxWidth, effectiveWidth);
			return new LayoutLengths(minWidth, maxWidth);
		}

		public override LayoutLengths ApplyPreferredLogicalWidthQuirks(float minWidth, float maxWidth)
		{
			Length widthObj = table.GetWidthObj();
			// A positive fixed table width raises the min to that width and sets the max equal to
			// the min.
			if (widthObj.IsFixed() && widthObj.IsPositive())
			{
				minWidth = JMath.Max(minWidth, Length.ComputeValue(widthObj, 1f, table.GetElement()));
				maxWidth = minWidth;
			}
			return new LayoutLengths(minWidth, maxWidth);
		}

		/// <summary>
		/// Spreads each span cell's min and max widths over the columns it covers, building
		/// effective widths on top of the base values that RecalcColumn left. It returns the table
		/// width that percent span cells need, capped at 1000000. The result is cached against the
		/// table's netto width.
		/// </summary>
		public virtual float CalcEffectiveLogicalWidth()
		{
			float tableWidth = table.NettoWidth();
			if (lastRecalcBase == tableWidth)
			{
				return lastRecalcResult;
			}
			float maxWidth = 0f;
			int nEffCols = columns.Length;
			float spacing = table.HBorderSpacing();
			for (int i = 0; i < nEffCols; i++)
			{
				columns[i].effectiveLogicalWidth = columns[i].logicalWidth;
				columns[i].effectiveMinLogicalWidth = columns[i].minLogicalWidth;
				columns[i].effectiveMaxLogicalWidth = columns[i].maxLogicalWidth;
			}
			// Cells are handled in ascending span order, and a null entry ends the loop.
			for (int j = 0; j < spanCells.Size(); j++)
			{
				TableCellRenderer cell = spanCells.Get(j);
				if (cell == null)
				{
					break;
				}
				int span = cell.ColSpan();
				Length cellWidth = cell.StyleOrColLogicalWidth();
				// A zero width counts as undefined unless it is relative.
				if (!cellWidth.IsRelative() && cellWidth.IsZero())
				{
					cellWidth = Length.UNDEFINED;
				}
				int firstCol = cell.ECol();
				bool fixedSpan = fixedSpanCells.Contains(cell);
				if (fixedSpan)
				{
					cellWidth = Length.UNDEFINED;
				}
				int lastCol = firstCol;
				float bordersAndPadding = cell.BorderAndPaddingLogicalWidth();
				// One spacing is added here and one is removed for each spanned column further
				// down. A span of n therefore ends up n-1 spacings smaller, since the table
				// already supplies those gaps. For example, a span of 3 with spacing 2 gives +2
				// and then -6, a net of -4.
				float cellMinWidth = cell.GetMinWidth(tableWidth) + bordersAndPadding + spacing;
				float cellMaxWidth = cell.GetMaxWidth(tableWidth) + bordersAndPadding + spacing;
				float totalPercent = 0f;
				float spanMinWidth = 0f;
				float spanMaxWidth = 0f;
				bool allColsArePercent = true;
				bool allColsAreFixed = true;
				bool haveAuto = false;
				bool spanHasEmptyCellsOnly = true;
				float fixedWidth = 0f;
				// Walks the spanned columns, stopping at the last column if the span runs past it.
				while (lastCol < nEffCols && span > 0)
				{
					AutoTableLayout.bff column = columns[lastCol];
					bool counted = false;
					// Sorts each column by its base width. A percent adds to totalPercent. A
					// positive fixed width adds to fixedWidth. A zero fixed width or an auto width
					// sets haveAuto.
					Length.Type? type_ = column.logicalWidth.Type_();
					if (type_.HasValue)
					{
						switch (type_.GetValueOrDefault())
						{
							case Length.Type.Percent:
								totalPercent += column.logicalWidth.Percent();
								allColsAreFixed = false;
								counted = true;
								break;
							case Length.Type.Fixed:
								{
									float columnFixedWidth = Length.ComputeValue(column.logicalWidth, 1f, table.GetElement());
									if (columnFixedWidth > 0f)
									{
										fixedWidth += columnFixedWidth;
										allColsArePercent = false;
										counted = true;
									}
									else
									{
										haveAuto = true;
									}
									break;
								}
							case Length.Type.Auto:
								haveAuto = true;
								break;
						}
					}
					// A column not counted above loses its effective width, unless an earlier,
					// narrower span cell gave it a percent, which is then added to totalPercent.
					if (!counted)
					{
						if (!column.effectiveLogicalWidth.IsPercent())
						{
							column.effectiveLogicalWidth = Length.UNDEFINED;
							allColsArePercent = false;
						}
						else
						{
							totalPercent += column.effectiveLogicalWidth.Percent();
						}
						allColsAreFixed = false;
					}
					if (!column.emptyCellsOnly)
					{
						spanHasEmptyCellsOnly = false;
					}
					span--;
					spanMinWidth += column.effectiveMinLogicalWidth;
					spanMaxWidth += column.effectiveMaxLogicalWidth;
					lastCol++;
					cellMinWidth -= spacing;
					cellMaxWidth -= spacing;
				}
				bool haveFixed = fixedWidth > 0f;
				if (cellWidth.IsPercent())
				{
					// The cell's percent is dropped if the columns already claim more, or if every
					// column is percent. Otherwise the missing percent goes to the non-percent
					// columns in proportion to their max widths. For example, a 60% cell over a
					// 20% column and columns with max widths 100 and 300 adds 10% and 30%.
					if (totalPercent > cellWidth.Percent() | allColsArePercent)
					{
						cellWidth = Length.UNDEFINED;
					}
					else
					{
						// The table must be wide enough for the cell's max to fit its percent. For
						// example, a max of 200 at 40% needs 500.
						maxWidth = JMath.Max(maxWidth, JMath.Max(spanMaxWidth, cellMaxWidth) * 100f / cellWidth.Percent());
						float percentMissing = cellWidth.Percent() - totalPercent;
						float totalWidth = 0f;
						for (int k = firstCol; k < lastCol; k++)
						{
							if (!columns[k].effectiveLogicalWidth.IsPercent())
							{
								totalWidth += columns[k].effectiveMaxLogicalWidth;
							}
						}
						for (int l = firstCol; l < lastCol && totalWidth > 0f; l++)
						{
							if (!columns[l].effectiveLogicalWidth.IsPercent())
							{
								float percent = percentMissing * columns[l].effectiveMaxLogicalWidth / totalWidth;
								totalWidth -= columns[l].effectiveMaxLogicalWidth;
								percentMissing -= percent;
								if (percent > 0f)
								{
									columns[l].effectiveLogicalWidth = table.GetLengthFactory().Instance(Length.Type.Percent, percent / 100f);
								}
								else
								{
									columns[l].effectiveLogicalWidth = Length.UNDEFINED;
								}
							}
						}
					}
				}
				// Column mins grow only when the cell needs more than the spanned columns already
				// give.
				if (cellMinWidth > spanMinWidth && cellMaxWidth > 0f)
				{
					if (allColsAreFixed)
					{
						// With all-fixed columns, mins grow in proportion to the fixed widths and
						// never shrink. A min of 300 over fixed columns of 100 and 200 gives
						// 300*100/300=100, then 200*200/200=200.
						for (int m = firstCol; fixedWidth > 0f && m < lastCol; m++)
						{
							float colFixedWidth = columns[m].logicalWidth.ComputeValue(tableWidth, cell.element);
							float colMinWidth = JMath.Max(columns[m].effectiveMinLogicalWidth, cellMinWidth * colFixedWidth / fixedWidth);
							fixedWidth -= colFixedWidth;
							cellMinWidth -= colMinWidth;
							columns[m].effectiveMinLogicalWidth = colMinWidth;
						}
					}
					else if (allColsArePercent)
					{
						// With all-percent columns, the min and max are split by percent share,
						// and the effective max is set outright.
						float allocatedMinWidth = 0f;
						float allocatedMaxWidth = 0f;
						for (int n = firstCol; n < lastCol; n++)
						{
							float colPercent = (columns[n].logicalWidth.IsPercent() ? columns[n].logicalWidth.Percent() : columns[n].effectiveLogicalWidth.Percent());
							float colMinWidth = colPercent * cellMinWidth / totalPercent;
							float colMaxWidth = colPercent * cellMaxWidth / totalPercent;
							columns[n].effectiveMinLogicalWidth = JMath.Max(columns[n].effectiveMinLogicalWidth, colMinWidth);
							columns[n].effectiveMaxLogicalWidth = colMaxWidth;
							allocatedMinWidth += colMinWidth;
							allocatedMaxWidth += colMaxWidth;
						}
						cellMinWidth -= allocatedMinWidth;
						cellMaxWidth -= allocatedMaxWidth;
					}
					else
					{
						float remainingMaxWidth = spanMaxWidth;
						float remainingMinWidth = spanMinWidth;
						// When auto columns are present and the fixed widths fit into the cell's
						// min, each fixed column's min is first raised to its fixed width.
						for (int col = firstCol; remainingMaxWidth >= 0f && col < lastCol; col++)
						{
							if (columns[col].logicalWidth.IsFixed() && haveAuto && fixedWidth <= cellMinWidth)
							{
								float colFixedWidth = columns[col].logicalWidth.ComputeValue(1f, table.GetElement());
								float newMinWidth = JMath.Max(columns[col].effectiveMinLogicalWidth, colFixedWidth);
								fixedWidth -= colFixedWidth;
								remainingMinWidth -= columns[col].effectiveMinLogicalWidth;
								remainingMaxWidth -= columns[col].effectiveMaxLogicalWidth;
								cellMinWidth -= newMinWidth;
								columns[col].effectiveMinLogicalWidth = newMinWidth;
							}
						}
						int lastNonEmptyCol = -1;
						for (int col = firstCol; col < lastCol; col++)
						{
							if (!columns[col].emptyCellsOnly)
							{
								lastNonEmptyCol = col;
							}
						}
						// The rest of the min is shared in proportion to effective max widths.
						// Each column grows by at most the remaining shortfall. Empty columns are
						// skipped while any non-empty column exists, and so are the fixed columns
						// handled above.
						for (int col = firstCol; remainingMaxWidth >= 0f && col < lastCol && remainingMinWidth < cellMinWidth; col++)
						{
							if ((lastNonEmptyCol >= 0 && columns[col].emptyCellsOnly) || (columns[col].logicalWidth.IsFixed() && haveAuto && fixedWidth <= cellMinWidth))
							{
								continue;
							}
							float newMinWidth = JMath.Max(columns[col].effectiveMinLogicalWidth, (remainingMaxWidth > 0f) ? (cellMinWidth * columns[col].effectiveMaxLogicalWidth / remainingMaxWidth) : cellMinWidth);
							newMinWidth = JMath.Min(columns[col].effectiveMinLogicalWidth + (cellMinWidth - remainingMinWidth), newMinWidth);
							remainingMaxWidth -= columns[col].effectiveMaxLogicalWidth;
							remainingMinWidth -= columns[col].effectiveMinLogicalWidth;
							cellMinWidth -= newMinWidth;
							columns[col].effectiveMinLogicalWidth = newMinWidth;
						}
						// Any min still left over goes to the last non-empty column, but only if
						// that column is fixed and is not the final column of the span.
						if (lastNonEmptyCol >= 0 && lastNonEmptyCol < lastCol - 1 && cellMinWidth > 0f && columns[lastNonEmptyCol].logicalWidth.IsFixed())
						{
							columns[lastNonEmptyCol].effectiveMinLogicalWidth += cellMinWidth;
						}
					}
				}
				if (!cellWidth.IsPercent())
				{
					// When auto and fixed columns are mixed, the extra max goes only to non-fixed,
					// non-percent, non-empty columns, in proportion to their max widths, or evenly
					// when those max widths are all zero.
					if (cellMaxWidth > spanMaxWidth && !fixedSpan && !allColsAreFixed && haveAuto && haveFixed)
					{
						float nonFixedMaxWidth = 0f;
						int nonFixedCount = 0;
						for (int col = firstCol; col < lastCol; col++)
						{
							if (!columns[col].logicalWidth.IsFixed() && !columns[col].effectiveLogicalWidth.IsPercent() && !columns[col].emptyCellsOnly)
							{
								nonFixedMaxWidth += columns[col].effectiveMaxLogicalWidth;
								nonFixedCount++;
							}
						}
						float extraMaxWidth = cellMaxWidth - spanMaxWidth;
						for (int col = firstCol; col < lastCol && nonFixedCount > 0; col++)
						{
							if (!columns[col].logicalWidth.IsFixed() && !columns[col].effectiveLogicalWidth.IsPercent() && !columns[col].emptyCellsOnly)
							{
								columns[col].effectiveMaxLogicalWidth += ((nonFixedMaxWidth > 0f) ? (extraMaxWidth * columns[col].effectiveMaxLogicalWidth / nonFixedMaxWidth) : (extraMaxWidth / (float)nonFixedCount));
							}
						}
					}
					else if (cellMaxWidth > spanMaxWidth && !fixedSpan && !allColsAreFixed)
					{
						// Otherwise the max is shared over all spanned columns in proportion to
						// their max widths, and no column's max shrinks.
						float spanMax = spanMaxWidth;
						for (int col = firstCol; spanMax >= 0f && col < lastCol; col++)
						{
							float newMaxWidth = JMath.Max(columns[col].effectiveMaxLogicalWidth, (spanMax > 0f) ? (cellMaxWidth * columns[col].effectiveMaxLogicalWidth / spanMax) : cellMaxWidth);
							spanMax -= columns[col].effectiveMaxLogicalWidth;
							cellMaxWidth -= newMaxWidth;
							columns[col].effectiveMaxLogicalWidth = newMaxWidth;
						}
					}
				}
				else
				{
					for (int col = firstCol; col < lastCol; col++)
					{
						columns[col].maxLogicalWidth = JMath.Max(columns[col].maxLogicalWidth, columns[col].minLogicalWidth);
					}
				}
				// A span over columns that are all empty marks them non-empty, so Layout_ treats
				// them like columns with content.
				if (spanHasEmptyCellsOnly)
				{
					for (int col = firstCol; col < lastCol; col++)
					{
						columns[col].emptyCellsOnly = false;
					}
				}
			}
			// Caches the result against the netto width for the next call.
			lastRecalcBase = tableWidth;
			lastRecalcResult = JMath.Min(maxWidth, 1000000f);
			return lastRecalcResult;
		}

		/// <summary>
		/// Searches the cell's in-flow, non-floating, non-absolute block descendants that have an
		/// undefined width, without entering nested cells. It looks for a child table with fixed
		/// layout and a percent width that is neither floated nor absolutely positioned.
		/// </summary>
		private static bool Contains16382px(BlockRenderer block)
		{
			if (block.children == null)
			{
				return false;
			}
			foreach (Renderer child in block.children)
			{
				if (child is TableRenderer)
				{
					TableRenderer tableRenderer = (TableRenderer)child;
					if (!tableRenderer.HasFixedLayout() || !tableRenderer.GetWidthObj().IsPercentOrCalculated() || tableRenderer.IsFloating() || tableRenderer.IsAbsPositioned())
					{
						continue;
					}
					return true;
				}
				if (child is BlockRenderer && !(child is TableCellRenderer) && !((BlockRenderer)child).IsFloating() && !((BlockRenderer)child).IsAbsPositioned() && ((BlockRenderer)child).GetWidthObj().IsUndefined() && Contains16382px((BlockRenderer)child))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Such columns get no part of the final even share in Layout_.
		/// </summary>
		private static bool IsEmptyZeroPercentColumn(AutoTableLayout.bff column)
		{
			return column.emptyCellsOnly && column.effectiveLogicalWidth.IsPercent() && column.effectiveLogicalWidth.Percent() <= 0f;
		}

		/// <summary>
		/// Null cells and single-span cells are ignored.
		/// </summary>
		public virtual void InsertSpanCell(TableCellRenderer cell)
		{
			if (cell != null && cell.ColSpan() != 1)
			{
				spanCells.Add(cell);
			}
		}

		public override void ResetColumnLayouts()
		{
			columns = null;
			// The -32768 base lets FullRecalc rebuild. It also breaks the
			// CalcEffectiveLogicalWidth cache unless the netto width happens to equal -32768.
			lastRecalcBase = -32768f;
			for (int i = table.NumEffectiveCols(), j = 0; j < i; j++)
			{
				ResetColumn(j);
			}
		}

		/// <summary>
		/// Every column starts at its effective min width. Leftover width then goes to percent,
		/// fixed, relative and auto columns in turn, then to extra for fixed and percent columns,
		/// then in even shares. On overflow, auto columns shrink first, then relative, fixed and
		/// percent columns. It ends by recording column positions.
		/// </summary>
		public virtual RStatus Layout_(Renderer.ReflowPhase? phase, RallaLix.Engine.Html.Doc.Render.To.Context context)
		{
			float tableWidth = table.NettoWidth();
			float available = tableWidth;
			int nEffCols = table.NumEffectiveCols();
			// Refreshes the effective widths, or reuses them if the netto width has not changed.
			CalcEffectiveLogicalWidth();
			bool havePercent = false;
			float totalRelative = 0f;
			int numAuto = 0;
			int numFixed = 0;
			float totalAuto = 0f;
			float totalFixed = 0f;
			float totalPercent = 0f;
			float allocAuto = 0f;
			int numAutoEmptyCellsOnly = 0;
			for (int i = 0; i < nEffCols; i++)
			{
				float cellMinWidth = columns[i].effectiveMinLogicalWidth;
				columns[i].computedLogicalWidth = cellMinWidth;
				available -= cellMinWidth;
				Length length = columns[i].effectiveLogicalWidth;
				Length.Type? type_ = length.Type_();
				if (!type_.HasValue)
				{
					continue;
				}
				switch (type_.GetValueOrDefault())
				{
					case Length.Type.RootRelative:
					case Length.Type.Default:
						continue;
					case Length.Type.Percent:
						havePercent = true;
						totalPercent += length.Percent();
						continue;
					case Length.Type.Relative:
						totalRelative += length.ComputeValue(tableWidth, table.element);
						continue;
					case Length.Type.Fixed:
						numFixed++;
						totalFixed += columns[i].effectiveMaxLogicalWidth;
						continue;
					case Length.Type.Auto:
						break;
					case Length.Type.Undefined:
						break;
					default:
						continue;
				}
				// Auto or undefined columns with only empty cells are counted apart from the rest
				// and get no proportional auto share.
				if (columns[i].emptyCellsOnly)
				{
					numAutoEmptyCellsOnly++;
					continue;
				}
				numAuto++;
				totalAuto += columns[i].effectiveMaxLogicalWidth;
				allocAuto += cellMinWidth;
			}
			if (available > 0f && havePercent)
			{
				for (int j = 0; j < nEffCols; j++)
				{
					Length width = columns[j].effectiveLogicalWidth;
					if (width.IsPercent() && !width.IsNaN())
					{
						// A percent column gets its share of the table width, limited to the table
						// width and never below its min.
						float cellWidth = JMath.Max(columns[j].effectiveMinLogicalWidth, JMath.Min(width.ComputeValue(tableWidth, table.element), tableWidth));
						available += columns[j].computedLogicalWidth - cellWidth;
						columns[j].computedLogicalWidth = cellWidth;
					}
				}
				if (totalPercent > 100f)
				{
					// Any percent over 100 is taken back starting from the rightmost percent
					// column, never below its min. For example, 120% of 500 removes 100.
					float excess = tableWidth * (totalPercent - 100f) / 100f;
					for (int col = nEffCols; col-- != 0; )
					{
						if (columns[col].effectiveLogicalWidth.IsPercent())
						{
							float width = columns[col].computedLogicalWidth;
							float reduction = JMath.Min(width, excess);
							excess -= reduction;
							float newWidth = JMath.Max(columns[col].effectiveMinLogicalWidth, width - reduction);
							available += width - newWidth;
							columns[col].computedLogicalWidth = newWidth;
						}
					}
				}
			}
			if (available > 0f)
			{
				for (int k = 0; k < nEffCols; k++)
				{
					Length width = columns[k].effectiveLogicalWidth;
					// Fixed columns grow up to their declared width.
					if (width.IsFixed() && Length.ComputeValue(width, 1f, table.GetElement()) > columns[k].computedLogicalWidth)
					{
						available += columns[k].computedLogicalWidth - width.ComputeValue(1f, table.GetElement());
						columns[k].computedLogicalWidth = width.ComputeValue(1f, table.GetElement());
					}
				}
			}
			if (available > 0f)
			{
				for (int l = 0; l < nEffCols; l++)
				{
					Length width = columns[l].effectiveLogicalWidth;
					float relativeWidth = Length.ComputeValue(width, tableWidth, table.element);
					if (width.IsRelative() && !Length.IsZero(relativeWidth) && !Length.IsZero(totalRelative))
					{
						float newWidth = relativeWidth;
						available += columns[l].computedLogicalWidth - newWidth;
						columns[l].computedLogicalWidth = newWidth;
					}
				}
			}
			if (available > 0f && numAuto != 0)
			{
				// The auto columns' mins were already deducted, so they are added back and the
				// whole amount is shared by max width, never below the current width. For example,
				// 200 free plus 100 allocated, shared by max widths 100 and 200, gives 100 and
				// 200.
				available += allocAuto;
				for (int m = 0; m < nEffCols; m++)
				{
					if (columns[m].effectiveLogicalWidth.IsAuto() && totalAuto > 0f && !Length.IsZero(totalAuto) && !columns[m].emptyCellsOnly)
					{
						float autoWidth = JMath.Max(columns[m].computedLogicalWidth, available * columns[m].effectiveMaxLogicalWidth / totalAuto);
						available -= autoWidth;
						totalAuto -= columns[m].effectiveMaxLogicalWidth;
						columns[m].computedLogicalWidth = autoWidth;
					}
				}
			}
			if (available > 0f && numFixed != 0)
			{
				for (int n = 0; n < nEffCols; n++)
				{
					if (columns[n].effectiveLogicalWidth.IsFixed() && !Length.IsZero(available) && !Length.IsZero(totalFixed))
					{
						// Leftover width goes to fixed columns in proportion to their max widths.
						// Since totalFixed shrinks as it goes, the last fixed column takes what is
						// left.
						float extra = available * columns[n].effectiveMaxLogicalWidth / totalFixed;
						available -= extra;
						totalFixed -= columns[n].effectiveMaxLogicalWidth;
						columns[n].computedLogicalWidth += extra;
					}
				}
			}
			if (available > 0f && hasPercentColumn && totalPercent < 100f)
			{
				for (int col = 0; col < nEffCols; col++)
				{
					Length width = columns[col].effectiveLogicalWidth;
					if (width.IsPercent() && !Length.IsZero(available) && !Length.IsZero(totalPercent))
					{
						// Leftover width goes to percent columns in proportion to their percent.
						float extra = available * width.Percent() / totalPercent;
						available -= extra;
						totalPercent -= width.Percent();
						columns[col].computedLogicalWidth += extra;
						if (available == 0f || totalPercent == 0f)
						{
							break;
						}
					}
				}
			}
			int numEmptyZeroPercent = 0;
			for (int col = 0; col < nEffCols; col++)
			{
				if (IsEmptyZeroPercentColumn(columns[col]))
				{
					numEmptyZeroPercent++;
				}
			}
			if (available > 0f && nEffCols > numAutoEmptyCellsOnly + numEmptyZeroPercent)
			{
				int remainingCols = nEffCols - numAutoEmptyCellsOnly - numEmptyZeroPercent;
				// Whatever is left is split evenly, walking from the last column, over the columns
				// that are not empty-only auto columns and not empty zero-percent columns. For
				// example, 90 over 3 columns gives 30 each.
				for (int col = nEffCols; col != 0 && remainingCols != 0; col--)
				{
					if (!columns[col - 1].effectiveLogicalWidth.IsAuto() || !columns[col - 1].emptyCellsOnly)
					{
						if (!IsEmptyZeroPercentColumn(columns[col - 1]))
						{
							float share = available / (float)remainingCols;
							available -= share;
							remainingCols--;
							columns[col - 1].computedLogicalWidth += share;
						}
					}
				}
			}
			if (available < 0f)
			{
				float logicalWidthBeyondMin;
				int col;
				if (available < 0f)
				{
					// available is negative here, so each reduce is negative. Every stage shrinks
					// columns of one type in proportion to how far they are above their min, and
					// stops as soon as available is no longer negative.
					logicalWidthBeyondMin = 0f;
					for (col = nEffCols; col-- != 0; )
					{
						if (columns[col].effectiveLogicalWidth.IsAuto())
						{
							logicalWidthBeyondMin += columns[col].computedLogicalWidth - columns[col].effectiveMinLogicalWidth;
						}
					}
					for (col = nEffCols; col-- != 0 && logicalWidthBeyondMin > 0f; )
					{
						if (columns[col].effectiveLogicalWidth.IsAuto())
						{
							float minMaxDiff = columns[col].computedLogicalWidth - columns[col].effectiveMinLogicalWidth;
							float reduce = available * minMaxDiff / logicalWidthBeyondMin;
							columns[col].computedLogicalWidth += reduce;
							available -= reduce;
							logicalWidthBeyondMin -= minMaxDiff;
							if (available >= 0f)
							{
								break;
							}
						}
					}
				}
				if (available < 0f)
				{
					logicalWidthBeyondMin = 0f;
					for (col = nEffCols; col-- != 0; )
					{
						if (columns[col].effectiveLogicalWidth.IsRelative())
						{
							logicalWidthBeyondMin += columns[col].computedLogicalWidth - columns[col].effectiveMinLogicalWidth;
						}
					}
					for (col = nEffCols; col-- != 0 && logicalWidthBeyondMin > 0f; )
					{
						if (columns[col].effectiveLogicalWidth.IsRelative())
						{
							float minMaxDiff = columns[col].computedLogicalWidth - columns[col].effectiveMinLogicalWidth;
							float reduce = available * minMaxDiff / logicalWidthBeyondMin;
							columns[col].computedLogicalWidth += reduce;
							available -= reduce;
							logicalWidthBeyondMin -= minMaxDiff;
							if (available >= 0f)
							{
								break;
							}
						}
					}
				}
				if (available < 0f)
				{
					logicalWidthBeyondMin = 0f;
					for (col = nEffCols; col-- != 0; )
					{
						if (columns[col].effectiveLogicalWidth.IsFixed())
						{
							logicalWidthBeyondMin += columns[col].computedLogicalWidth - columns[col].effectiveMinLogicalWidth;
						}
					}
					for (col = nEffCols; col-- != 0 && logicalWidthBeyondMin > 0f; )
					{
						if (columns[col].effectiveLogicalWidth.IsFixed())
						{
							float minMaxDiff = columns[col].computedLogicalWidth - columns[col].effectiveMinLogicalWidth;
							float reduce = available * minMaxDiff / logicalWidthBeyondMin;
							columns[col].computedLogicalWidth += reduce;
							available -= reduce;
							logicalWidthBeyondMin -= minMaxDiff;
							if (available >= 0f)
							{
								break;
							}
						}
					}
				}
				// The percent stage runs only when the overflow is beyond a tiny tolerance.
				if (available < -1E-05)
				{
					logicalWidthBeyondMin = 0f;
					for (col = nEffCols; col-- != 0; )
					{
						if (columns[col].effectiveLogicalWidth.IsPercent())
						{
							logicalWidthBeyondMin += columns[col].computedLogicalWidth - columns[col].effectiveMinLogicalWidth;
						}
					}
					for (col = nEffCols; col-- != 0 && logicalWidthBeyondMin > 0f; )
					{
						if (columns[col].effectiveLogicalWidth.IsPercent())
						{
							float minMaxDiff = columns[col].computedLogicalWidth - columns[col].effectiveMinLogicalWidth;
							float reduce = available * minMaxDiff / logicalWidthBeyondMin;
							columns[col].computedLogicalWidth += reduce;
							available -= reduce;
							logicalWidthBeyondMin -= minMaxDiff;
							if (available >= 0f)
							{
								break;
							}
						}
					}
				}
			}
			float spacing = table.HBorderSpacing();
			float position = 0f;
			// Each column's start is recorded, widths that are NaN become 0, and one spacing
			// separates each pair of columns. The final entry leaves out the trailing spacing. For
			// example, widths 100 and 50 with spacing 2 give starts 0 and 102, and an end of 152.
			for (int col = 0; col < nEffCols; col++)
			{
				table.AddColumnPosition(col, position);
				if (float.IsNaN(columns[col].computedLogicalWidth))
				{
					columns[col].computedLogicalWidth = 0f;
				}
				position += columns[col].computedLogicalWidth + spacing;
			}
			table.AddColumnPosition(nEffCols, position - spacing);
			return RStatus.OK;
		}

		/// <summary>
		/// Width record for one effective column. The base fields come from RecalcColumn, the
		/// effective fields from CalcEffectiveLogicalWidth, and computedLogicalWidth from Layout_.
		/// </summary>
		public class bff
		{
			public Length logicalWidth;

			/// <summary>
			/// 0 at first. It becomes 1 when a single-span cell sets the width, or the span of a
			/// cell whose percent share was applied.
			/// </summary>
			public int colspanedWidth;

			public Length effectiveLogicalWidth;

			public float minLogicalWidth;

			public float maxLogicalWidth;

			public float effectiveMinLogicalWidth;

			public float effectiveMaxLogicalWidth;

			public float computedLogicalWidth;

			/// <summary>
			/// Stays true until a cell with border, padding, background or content appears, or
			/// until a span over empty columns clears it.
			/// </summary>
			public bool emptyCellsOnly;

			public bff()
			{
				logicalWidth = Length.UNDEFINED;
				effectiveLogicalWidth = Length.UNDEFINED;
				emptyCellsOnly = true;
			}
		}

		public sealed class ColSpanComparator : Comparator<TableCellRenderer>, Serializable
		{
			internal const long SerialVersionUid = 1L;

			/// <summary>
			/// Orders by ascending colspan by subtracting the spans.
			/// </summary>
			public int Compare(TableCellRenderer b1, TableCellRenderer b2)
			{
				try
				{
					return b1.ColSpan() - b2.ColSpan();
				}
				catch (System.IO.IOException)
				{
					return 0;
				}
			}
		}
	}
}
