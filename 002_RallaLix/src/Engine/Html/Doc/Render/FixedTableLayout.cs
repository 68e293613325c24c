using System;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Engine.Html.Doc.Render;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Util;
using static RallaLix.Engine.Html.Doc.Util.Length.Type;

namespace RallaLix.Engine.Html.Doc.Render
{
	/// <summary>Table layout algorithm for fixed tables</summary>
	public sealed class FixedTableLayout : TableLayout
	{
		// for calculating column widths
		private Length[] effectiveColumnLogicalWidthCache;

		private float totalFixedWidth;

		public FixedTableLayout(TableRenderer table)
			: base(table)
		{
		}

		/// <summary>Computes the logical width of each effective column from the columns and the first row.</summary>
		/// <returns>The max logical width of this table</returns>
		private float CalcWidthArray(int numEffCols)
		{
			if (effectiveColumnLogicalWidthCache != null)
			{
				return totalFixedWidth;
			}
			float tableMaxWidth = 0f;
			// Enough space for each column.
			effectiveColumnLogicalWidthCache = new Length[numEffCols];
			for (int i = 0; i < numEffCols; i++)
			{
				effectiveColumnLogicalWidthCache[i] = table.GetLengthFactory().Instance(-1f);
			}
			totalFixedWidth = 0;
			// Fixed columns
			for (int i_1 = 0; i_1 < numEffCols; i_1++)
			{
				Length m = table.GetEffectiveColumn(i_1).LogicalWidth();
				float w = 0f;
				// Only positive fixed widths count toward the total; percentage widths are stored
				// but add nothing to it.
				if (m.IsFixed() && m.ComputeValue(1, table.GetElement()) > 0)
				{
					w = m.ComputeValue(1, table.GetElement());
				}
				if (m.IsFixed() || m.IsPercentOrCalculated())
				{
					if (m.IsPositive())
					{
						effectiveColumnLogicalWidthCache[i_1] = m;
						totalFixedWidth += w;
					}
				}
			}
			TableSectionRenderer section = table.TopNonEmptySection();
			if (section == null)
			{
				return totalFixedWidth;
			}
			TableRowRenderer firstRow = section.FirstRow();
			int effectiveColumnCount = firstRow.NumEffectiveCells();
			TableCellRenderer firstRowCell = null;
			for (int i_2 = 0; i_2 < effectiveColumnCount; i_2++)
			{
				TableCellRenderer cell = firstRow.GetEffectiveCell(i_2);
				float w = 0f;
				Length m = cell.StyleOrColLogicalWidth();
				if (m.IsFixed() && m.IsPositive())
				{
					w = cell.AdjustBorderBoxLogicalWidthForBoxSizing(m, tableMaxWidth);
				}
				// First-row cells only fill columns still auto after the column pass, so widths
				// set on columns override widths set on cells.
				if (effectiveColumnLogicalWidthCache[i_2].IsAuto() && !m.IsAuto() && cell != firstRowCell)
				{
					TableColumnRenderer col = table.GetEffectiveColumn(i_2);
					int span = JMath.Max(1, col.Span());
					int cellSpan = JMath.Max(1, cell.ColSpan());
					// If cells have some col span we want to spread their non fixed widths over
					// all the effective columns they cover. But only do so if the column is entirely
					// covered by the cell.
					if (span != cellSpan)
					{
						// A cell spanning more columns than the column covers gives each column
						// its share. Example: a fixed 300 cell spanning 3 with column span 1 gives
						// 100.
						float columnWidth = (w * span) / cellSpan;
						effectiveColumnLogicalWidthCache[i_2] = table.GetLengthFactory().Instance(Fixed, columnWidth);
						totalFixedWidth += columnWidth;
					}
					else
					{
						if (m.IsPercentOrCalculated())
						{
							effectiveColumnLogicalWidthCache[i_2] = m;
						}
						else
						{
							effectiveColumnLogicalWidthCache[i_2] = table.GetLengthFactory().Instance(Fixed, w);
							totalFixedWidth += w;
						}
					}
				}
				firstRowCell = cell;
			}
			return totalFixedWidth;
		}

		public override LayoutLengths ComputeIntrinsicLogicalWidths(float base_)
		{
			// Recalculated only when the base changes; both min and max are the total fixed width.
			if (lastRecalcBase != base_)
			{
				// For fixed layout, we primarily rely on the width of the first row.
				lastRecalcResult = CalcWidthArray(table.NumEffectiveCols());
				lastRecalcBase = base_;
			}
			return new LayoutLengths(lastRecalcResult, lastRecalcResult);
		}

		public override LayoutLengths ApplyPreferredLogicalWidthQuirks(float minWidth, float maxWidth
			)
		{
			Length w = table.GetWidthObj();
			if (w.IsFixed() && w.IsPositive())
			{
				float minW = minWidth;
				// An explicit table width, less borders, padding and spacing, sets both min and
				// max, but never below the content minimum.
				float tableW = ((w.ComputeValue(1, table.GetElement())) - table.BordersPaddingAndSpacing());
				maxWidth = minWidth = JMath.Max(minW, tableW);
			}
			// Percentage tables get a very large max so they are sized from the percentage, not
			// from their content.
			if (w.IsPercentOrCalculated() && maxWidth < 1000000f)
			{
				maxWidth = 1000000f;
			}
			// if you claim to be percent based, you get a big limit.
			return new LayoutLengths(minWidth, maxWidth);
		}

		/// <summary>
		/// This function differs from <see cref="AutoTableLayout.Layout()">layout</see>
		/// in that table width is providedinstead of being calculated from the content.
		/// </summary>
		public override RStatus Layout(Renderer.ReflowPhase? phase, Context context)
		{
			float tableWidth = table.NettoWidth();
			// active border and padding items only
			int numCols = table.NumEffectiveCols();
			// recalculate all columns to be sure widths are set.
			CalcWidthArray(numCols);
			// Re-measure numCols in case table had no columns and we inferred one from cell count
			numCols = table.NumEffectiveCols();
			Vector<float?> columnWidth = new Vector<float?>(numCols);
			int autoFillCount = 0;
			int autoFillSpanCount = 0;
			float fixedTotalWidth = 0;
			float percentTotalWidth = 0;
			float percentWidthTotal = 0;
			// calculate fixed and percent widths, separate percent columns from unlimited/fill columns
			for (int colNo = 0; colNo < numCols; colNo++)
			{
				if (effectiveColumnLogicalWidthCache[colNo].IsFixed())
				{
					float w = effectiveColumnLogicalWidthCache[colNo].ComputeValue(1, table.GetElement());
					columnWidth.Add(w);
					fixedTotalWidth += w;
				}
				else
				{
					if (effectiveColumnLogicalWidthCache[colNo].IsPercentOrCalculated())
					{
						float w = effectiveColumnLogicalWidthCache[colNo].ComputeValue(tableWidth, table.element);
						columnWidth.Add(w);
						percentTotalWidth += w;
						// For Calc lengths, we track the percent contribution of the calc
						// to help resize columns in case of overflow
						percentWidthTotal += effectiveColumnLogicalWidthCache[colNo].Percent();
					}
					else
					{
						if (effectiveColumnLogicalWidthCache[colNo].IsAuto())
						{
							columnWidth.Add(0f);
							autoFillCount++;
							autoFillSpanCount += table.SpanOfEffCol(colNo) > 0 ? 1 : 0;
						}
					}
				}
			}
			float hBorderSpacing = table.HBorderSpacing();
			float total = fixedTotalWidth + percentTotalWidth;
			// if we have nothing but fixed and percent, scale percents to fit
			if (autoFillCount == 0 || total > tableWidth)
			{
				if (total != tableWidth)
				{
					if (fixedTotalWidth != 0 && total < tableWidth)
					{
						// add extra width to fixed columns
						fixedTotalWidth = 0;
						for (int o = 0; o < numCols; o++)
						{
							if (effectiveColumnLogicalWidthCache[o].IsFixed())
							{
								// Fixed columns are scaled up in proportion. Example: 100 and 200
								// in a 600 table become 200 and 400.
								float w = (((effectiveColumnLogicalWidthCache[o].ComputeValue(1, table.GetElement()))) * tableWidth) / total
									;
								columnWidth.Set(o, w);
								fixedTotalWidth += w;
							}
						}
					}
					if (percentWidthTotal > 0)
					{
						// for percents, distribute based on how geater % they are
						percentTotalWidth = 0;
						for (int colNo = 0; colNo < numCols; colNo++)
						{
							if (effectiveColumnLogicalWidthCache[colNo].IsPercent())
							{
								// Percentage columns share what is left after fixed columns in
								// proportion to their percent values, and never go below zero.
								float w = (effectiveColumnLogicalWidthCache[colNo].Percent() * (tableWidth - fixedTotalWidth)) / percentWidthTotal
									;
								w = JMath.Max(w, 0);
								columnWidth.Set(colNo, w);
								percentTotalWidth += w;
							}
						}
					}
					total = fixedTotalWidth + percentTotalWidth;
				}
			}
			else
			{
				// colWidth[colNo] may be zero (or less) and it will still be widened to 1px wide.
				// When that happens we need to compensate and shrink the other columns by the same number of pixels
				float totalFixedWidthRemaining = tableWidth - fixedTotalWidth - percentTotalWidth - hBorderSpacing * (autoFillSpanCount
					 - autoFillCount);
				float colFill = totalFixedWidthRemaining;
				int cf = 0;
				for (int colNo = 0; colNo < numCols; colNo++)
				{
					if (effectiveColumnLogicalWidthCache[colNo].IsAuto())
					{
						int span = table.SpanOfEffCol(colNo);
						float aa = totalFixedWidthRemaining / autoFillSpanCount;
						columnWidth.Set(colNo, aa);
						colFill -= aa;
						// Stops filling once less than about half a unit remains; later auto
						// columns keep width 0.
						if (JavaCast.ToInt(colFill - 0.5) <= 0)
						{
							break;
						}
						cf = colNo;
						autoFillCount--;
					}
				}
				// any leftover from even division above goes to the last cell we filled
				if (JavaCast.ToInt(colFill) > 0)
				{
					columnWidth.Set(cf, columnWidth.Get(cf) + colFill);
				}
				total = tableWidth;
			}
			// Any remaining shortfall, such as rounding loss, is spread evenly over all columns,
			// with the remainder going to the last one.
			if (!Length.AreEssentiallyEqual(total, tableWidth))
			{
				// if we lost precision or some columns weren't "AUTO" this could be off.
				// this should ease the fudge cases at the end
				float toAdd = tableWidth - total;
				if (toAdd > 0)
				{
					float colFill = toAdd;
					for (int colNo = numCols; colNo != 0; colNo--)
					{
						float adjust = toAdd / numCols;
						colFill -= adjust;
						// Adjust col widths
						float w = JNumber.FloatValue(columnWidth.Get(colNo - 1));
						adjust += w;
						columnWidth.Set(colNo - 1, adjust);
					}
					if (numCols > 0)
					{
						float w = JNumber.FloatValue(columnWidth.Get(numCols - 1));
						columnWidth.Set(numCols - 1, w + colFill);
					}
				}
			}
			// Each position is a column's left edge; spacing is added between columns but not
			// after the last one.
			float pos = 0;
			for (int i = 0; i < numCols; i++)
			{
				table.AddColumnPosition(i, pos);
				pos += JNumber.FloatValue(columnWidth.Get(i)) + hBorderSpacing;
			}
			table.AddColumnPosition(numCols, pos - hBorderSpacing);
			return RStatus.OK;
		}
	}
}
