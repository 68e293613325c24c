/*
 * Renders one table cell as a block and supplies the sizes, offsets and borders that the table's
 * column-width and collapsed-border logic need. The cell treats its parent as its row and the
 * renderer three levels up as its table, and asks them for cell indexes, row numbers and table
 * borders to find out which table edges it touches. Width measurement runs a separate layout in a
 * new, very wide context and caches the result against tree and style modification counts; on a
 * cache hit it replays the page breaks it recorded. Layout skips repeat passes at an unchanged
 * container width, and vertical alignment becomes an offset added to the absolute vertical
 * position.
 */
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Doc.Render;

public class TableCellRenderer : BlockRenderer
{
	private int logicalColumn;
	private int effectiveColumn;

	/// <summary>
	/// The cached widths and extents use -32768 as a not-yet-computed marker, and each getter
	/// computes its value when it finds that marker.
	/// </summary>
	public float prefMaxWidth = -32768f;

	public float prefMinWidth = -32768f;

	/// <summary>
	/// Reset at the start of each Layout, so HorizontalExtent works it out again from the current
	/// borders and padding.
	/// </summary>
	private int horizontalExtent = -32768;

	/// <summary>
	/// Extra padding set through the Expand methods; it only grows and is added to the style
	/// padding in the Padding overrides.
	/// </summary>
	public int extraPaddingLeft;

	public int extraPaddingRight;

	public int extraPaddingTop;

	public int extraPaddingBottom;

	/// <summary>
	/// Container width of the last layout that returned OK; Layout compares against it to skip
	/// repeat passes.
	/// </summary>
	public float lastLayoutWidth = -32768f;

	/// <summary>
	/// Max width measured with a non-positive base, reused while cachedTreeModCount and
	/// cachedStyleModCount still match the current counts.
	/// </summary>
	public int maxWidthNoBase = -32768;

	private long cachedTreeModCount;

	private long cachedStyleModCount;

	/// <summary>
	/// Page breaks recorded during the cached measurement, appended to the live context on a cache
	/// hit.
	/// </summary>
	private ArrayList<Context.PageBreakRef> cachedPageBreaks;

	/// <summary>
	/// Zero until ColSpan reads it from the element and stores it.
	/// </summary>
	private int colSpan;

	/// <summary>
	/// Cache for HasContent: -1 not yet computed, 0 has content, 1 empty.
	/// </summary>
	private sbyte contentState = -1;

	public bool hasHeightDependentChildern;

	/// <summary>
	/// Set after an AlignPercentual pass at the current width outside max-content measuring, so the
	/// next such pass returns at once.
	/// </summary>
	private bool alignPercentualDone;

	public TableCellRenderer()
		: base((Element)null)
	{
	}

	public TableCellRenderer(Element element)
		: base(element)
	{
	}

	public virtual int LCol()
	{
		return logicalColumn;
	}

	public virtual int ECol()
	{
		return effectiveColumn;
	}

	public virtual void SetColNums(int logicNum, int effNum)
	{
		logicalColumn = logicNum;
		effectiveColumn = effNum;
	}

	/// <summary>
	/// A cell is empty when it has no children, or when each child is a hidden input or a blank
	/// content renderer; any other child means it has content. The result is computed once and
	/// kept.
	/// </summary>
	public virtual bool HasContent()
	{
		if (contentState < 0)
		{
			contentState = 1;
			if (children != null && !children.IsEmpty())
			{
				foreach (Renderer r in children)
				{
					if (r is InputRenderer && ((InputRenderer)r).IsHidden())
					{
						continue;
					}
					if (r is ContentRenderer && ((ContentRenderer)r).IsBlank())
					{
						continue;
					}
					contentState = 0;
					break;
				}
			}
		}
		return contentState == 0;
	}

	public override RStatus Layout(Renderer.ReflowPhase? phase)
	{
		Context context = GetContext();
		// At the width of the last successful layout, only ApplyComputed, AlignPercentual and
		// Special passes run again, and a repeated AlignPercentual pass is skipped.
		if ((double)lastLayoutWidth == context.GetContainerWidth())
		{
			if (alignPercentualDone && phase.GetValueOrDefault() == Renderer.ReflowPhase.AlignPercentual)
			{
				return RStatus.OK;
			}
			if (phase.GetValueOrDefault() != Renderer.ReflowPhase.ApplyComputed && phase.GetValueOrDefault() != Renderer.ReflowPhase.AlignPercentual && phase.GetValueOrDefault() != Renderer.ReflowPhase.Special)
			{
				return RStatus.OK;
			}
			if (phase.GetValueOrDefault() == Renderer.ReflowPhase.AlignPercentual && !context.maxContentMeasure)
			{
				alignPercentualDone = true;
			}
		}
		else if (phase.GetValueOrDefault() == Renderer.ReflowPhase.AlignPercentual)
		{
			alignPercentualDone = false;
		}
		horizontalExtent = -32768;
		// The outer size is taken before layout so an AlignPercentual pass can restore it
		// afterwards and leave the cell at the size earlier phases gave it.
		float outerWidth = GetOuterWidth();
		float outerHeight = GetOuterHeight();
		RStatus rs = base.Layout(phase);
		if (rs == RStatus.OK)
		{
			lastLayoutWidth = context.GetContainerWidth();
		}
		if (phase.GetValueOrDefault() == Renderer.ReflowPhase.AlignPercentual)
		{
			SetOuterWidth(JavaCast.ToInt(outerWidth));
			SetOuterHeight(JavaCast.ToInt(outerHeight));
		}
		// Height beyond the content becomes the vertical-alignment offset: with height 100 and
		// content 60, middle gives 20 and bottom gives 40.
		if (height > contentHeight)
		{
			if (AlignedMiddle())
			{
				valignOffset = JavaCast.ToInt(height - contentHeight) / 2;
				return rs;
			}
			if (AlignedBottom())
			{
				valignOffset = JavaCast.ToInt(height - contentHeight);
				return rs;
			}
		}
		return rs;
	}

	public override Context.PageBreakRef CreateAssignedPageBreak(bool above, int extent)
	{
		// Breaks below the cell, breaks with a positive extent, and breaks on cells without a row
		// stay on the cell; a zero-extent break above is handed to the parent row.
		if (!above || extent > 0 || GetParent() == null || ParentRow() == null)
		{
			return new Context.PageBreakRef(this, above, extent);
		}
		return ParentRow().CreateAssignedPageBreak(true, extent);
	}

	public override int GetAbsHorizontalPosition()
	{
		if (GetParent() != null)
		{
			// Adds the row position, the cell's own offset, the offset the row reports for this
			// cell, the parent's absolute position and x; without a parent, only the offset is
			// used.
			return ((row != null ? JavaCast.ToInt(row.pos.X()) : 0) + (offset != null ? JavaCast.ToInt(offset.X()) : 0)) + ParentRow().GetCellHorizontalOffset(this) + GetParent().GetAbsHorizontalPosition() + JavaCast.ToInt(x);
		}
		return JavaCast.ToInt(offset.X());
	}

	public override int GetAbsVerticalPosition()
	{
		if (GetParent() != null)
		{
			// valignOffset is added in both branches so content placed from this position follows
			// the vertical alignment.
			return (offset != null ? JavaCast.ToInt(offset.Y()) : 0) + GetParent().GetAbsVerticalPosition() + valignOffset;
		}
		return JavaCast.ToInt(offset.Y()) + valignOffset;
	}

	/// <summary>
	/// A non-auto width on the cell element comes first. Otherwise the effective column's width is
	/// used, and a positive fixed column width has border and padding taken off, clamped at zero:
	/// column 120 with border and padding 10 gives fixed 110.
	/// </summary>
	public virtual Length StyleOrColLogicalWidth()
	{
		if (element == null)
		{
			return Length.UNDEFINED;
		}
		Length w = element is TableCellElement ? ((TableCellElement)element).GetLogicalWidth() : Length.UNDEFINED;
		if (!w.IsAuto())
		{
			return w;
		}
		TableColumnRenderer col = Table().GetEffectiveColumn(ECol());
		if (col != null)
		{
			Length cw = col.LogicalWidth();
			if (cw.IsAuto())
			{
				return w;
			}
			if (cw.IsPositive() && cw.IsFixed())
			{
				return GetLengthFactory().Instance(Length.Type.Fixed, JMath.Max(0f, cw.ComputeValue(1f, element) - BorderAndPaddingLogicalWidth()));
			}
			return cw;
		}
		return w;
	}

	private TableRenderer ParentTable()
	{
		if (GetParent() == null || GetParent().GetParent() == null)
		{
			return null;
		}
		// The table is taken as the renderer three levels above the cell; the cast depends on that
		// structure.
		return (TableRenderer)GetParent().GetParent().GetParent();
	}

	private TableRowRenderer ParentRow()
	{
		return (TableRowRenderer)GetParent();
	}

	protected internal override bool IsTableCell()
	{
		return true;
	}

	public virtual bool IsVisibleTopCell()
	{
		return ParentRow().rowno == 0;
	}

	public virtual bool IsVisibleBottomCell()
	{
		return ParentRow().rowno + 1 == Table().GetRowsNumber();
	}

	public virtual bool IsVisibleLeftCell()
	{
		return IsFirstCellInRow();
	}

	public virtual bool IsVisibleRightCell()
	{
		return IsLastCellInRow();
	}

	public virtual bool IsLastCellInRow()
	{
		// The cell is last when its index plus its span reaches the effective column count: index
		// 2 with span 2 in a 4-column table is last.
		return Table().NumEffectiveCols() == ParentRow().GetCellIndex(this) + colSpan;
	}

	public virtual bool IsFirstCellInRow()
	{
		return ParentRow().GetCellIndex(this) == 0;
	}

	public virtual TableCellRenderer PrevCellInRow()
	{
		int thiscellIndex = ParentRow().GetCellIndex(this);
		if (thiscellIndex > 0)
		{
			return ParentRow().GetEffectiveCell(thiscellIndex - 1);
		}
		return null;
	}

	public virtual TableCellRenderer NextCellInRow()
	{
		int thiscellIndex = ParentRow().GetCellIndex(this);
		// Returns null at the last effective column, when the cell has no index in its row, or
		// when there is no table.
		if (thiscellIndex >= 0 && Table() != null && thiscellIndex < Table().NumEffectiveCols() - 1)
		{
			return ParentRow().GetEffectiveCell(thiscellIndex + 1);
		}
		return null;
	}

	/// <summary>
	/// Gathers the cells of the row above under each column this cell spans; null means the cell is
	/// in the first row or has no index, and the border code takes that to mean it touches the
	/// table's top edge.
	/// </summary>
	public virtual HashSet<TableCellRenderer> CellsAbove()
	{
		int cellIndex = ParentRow().GetCellIndex(this);
		TableRowRenderer toRow = null;
		if (ParentRow().rowno > 0)
		{
			toRow = ParentRow().GetRowAbove();
		}
		if (toRow != null && cellIndex >= 0)
		{
			HashSet<TableCellRenderer> cs = new HashSet<TableCellRenderer>();
			for (int sp = 0; sp < ColSpan(); sp++)
			{
				cs.Add(toRow.GetEffectiveCell(cellIndex + sp));
			}
			return cs;
		}
		return null;
	}

	public override int GetOuterHeight()
	{
		return base.GetOuterHeight();
	}

	public override int HorizontalExtent()
	{
		// With collapsed borders each cell counts half of a shared border; the left half rounds up
		// and the right half rounds down, so borders 3 and 3 give 2 + 1.
		if (horizontalExtent == -32768)
		{
			if (CollapseBorders())
			{
				horizontalExtent = (BorderLeft() + 1) / 2 + BorderRight() / 2 + PaddingLeft() + PaddingRight();
			}
			else
			{
				horizontalExtent = BorderLeft() + BorderRight() + PaddingLeft() + PaddingRight();
			}
		}
		return horizontalExtent;
	}

	protected internal override int VerticalExtent()
	{
		// With collapsed borders the top half rounds down and the bottom half rounds up.
		if (CollapseBorders())
		{
			return BorderTop() / 2 + (BorderBottom() + 1) / 2 + PaddingTop() + PaddingBottom();
		}
		return BorderTop() + BorderBottom() + PaddingTop() + PaddingBottom();
	}

	protected internal override int HorizontalOffset()
	{
		// When borders collapse, the content starts after half the left border, rounded down.
		if (CollapseBorders())
		{
			return BorderLeft() / 2 + PaddingLeft();
		}
		return BorderLeft() + PaddingLeft();
	}

	public override int VerticalOffset()
	{
		if (CollapseBorders())
		{
			return BorderTop() / 2 + PaddingTop();
		}
		return BorderTop() + PaddingTop();
	}

	protected internal override int VerticalBorderAndPaddingExtent()
	{
		if (CollapseBorders())
		{
			return (BorderTop() + 1) / 2 + BorderBottom() / 2 + PaddingTop() + PaddingBottom();
		}
		return BorderTop() + BorderBottom() + PaddingTop() + PaddingBottom();
	}

	public override void SetOuterHeight(int height)
	{
		// A cell spanning rows keeps the largest height it has been given, so a smaller value does
		// not shrink it.
		if (RowSpan() > 1)
		{
			this.height = JMath.Max(this.height, height - VerticalExtent());
		}
		else
		{
			this.height = height - VerticalExtent();
		}
	}

	public override void SetOuterWidth(int width)
	{
		float oldContentWidth = contentWidth;
		outerWidth = width;
		contentWidth = width - HorizontalExtent();
		// Right floats move by the change in content width: widening from 100 to 140 shifts each
		// one 40 to the right.
		if (rightFloats != null)
		{
			Iterator<FloatingElementRenderer> fi = rightFloats.Iterator();
			while (fi.HasNext())
			{
				fi.Next().offset.ShiftX(contentWidth - oldContentWidth);
			}
		}
	}

	protected internal virtual float BorderAndPaddingLogicalHeight()
	{
		return VerticalBorderAndPaddingExtent();
	}

	/// <summary>
	/// Borders collapse only when the cell is inside a table that collapses its borders.
	/// </summary>
	public override bool CollapseBorders()
	{
		return ParentTable() != null && ParentTable().CollapseBorders();
	}

	protected internal virtual float BorderAndPaddingLogicalWidth()
	{
		return HorizontalBorderAndPaddingExtent();
	}

	protected internal virtual float BorderAndPaddingLogicalLeft()
	{
		if (CollapseBorders())
		{
			return BorderLeft() / 2 + PaddingLeft();
		}
		return BorderLeft() + PaddingLeft();
	}

	protected internal override Color BorderColorBottom(Color defaultColor)
	{
		// In the last row with collapsed borders, the table's bottom colour is used when the
		// table's bottom border is wider than the cell's own.
		int myBorder = base.BorderBottom();
		if (CollapseBorders())
		{
			TableRowRenderer tr = ParentRow();
			if (Table().BorderBottom() > myBorder && tr.Table().RowIndex(tr) + 1 == tr.Table().GetRowsNumber())
			{
				return Table().BorderColorBottom(defaultColor);
			}
		}
		return base.BorderColorBottom(defaultColor);
	}

	protected internal override Color BorderColorTop(Color defaultColor)
	{
		int myBorder = base.BorderTop();
		// A cell with no row above takes the table's top colour when the table border is wider.
		if (CollapseBorders() && Table().BorderTop() > myBorder && ParentRow().GetRowAbove() == null)
		{
			return Table().BorderColorTop(defaultColor);
		}
		return base.BorderColorTop(defaultColor);
	}

	protected internal override Color BorderColorRight(Color defaultColor)
	{
		int myBorder = base.BorderRight();
		// The last cell in a row takes the table's right colour when the table border is wider.
		if (CollapseBorders() && Table().BorderRight() > myBorder && IsLastCellInRow())
		{
			return Table().BorderColorRight(defaultColor);
		}
		return base.BorderColorRight(defaultColor);
	}

	protected internal override Color BorderColorLeft(Color defaultColor)
	{
		int myBorder = base.BorderLeft();
		// The first cell in a row takes the table's left colour when the table border is wider.
		if (CollapseBorders() && Table().BorderLeft() > myBorder && IsFirstCellInRow())
		{
			return Table().BorderColorLeft(defaultColor);
		}
		return base.BorderColorLeft(defaultColor);
	}

	protected internal override int BorderLeft()
	{
		int cbl = base.BorderLeft();
		// With collapsed borders an edge cell uses the wider of its own border and the table's
		// border on that side.
		if (CollapseBorders() && IsFirstCellInRow())
		{
			return JMath.Max(cbl, Table().BorderLeft());
		}
		return cbl;
	}

	protected internal override int BorderRight()
	{
		int cbr = base.BorderRight();
		if (CollapseBorders() && IsLastCellInRow())
		{
			return JMath.Max(cbr, Table().BorderRight());
		}
		return cbr;
	}

	protected internal override int BorderTop()
	{
		int cbt = base.BorderTop();
		// A null CellsAbove marks the cell as being on the table's top edge.
		if (CollapseBorders() && CellsAbove() == null)
		{
			return JMath.Max(cbt, Table().BorderTop());
		}
		return cbt;
	}

	protected internal override int BorderBottom()
	{
		int cbb = base.BorderBottom();
		if (CollapseBorders())
		{
			TableRowRenderer tr = ParentRow();
			if (tr.rowno + 1 == tr.Table().RecalcRowsNumber())
			{
				return JMath.Max(cbb, Table().BorderBottom());
			}
		}
		return cbb;
	}

	public override int PageBreakTopOverhang()
	{
		// For cells on the table's top edge, reports the upper half of the collapsed top border,
		// rounded up; otherwise 0.
		if (CollapseBorders() && CellsAbove() == null)
		{
			return (BorderTop() + 1) / 2;
		}
		return 0;
	}

	public virtual void ExpandPaddingLeft(int value, float @base)
	{
		// Padding only grows: a value below the current extra padding leaves it unchanged.
		extraPaddingLeft = JMath.Max(extraPaddingLeft, value);
	}

	protected internal override int PaddingLeft()
	{
		return base.PaddingLeft() + extraPaddingLeft;
	}

	public virtual void ExpandPaddingRight(int value, float @base)
	{
		extraPaddingRight = JMath.Max(extraPaddingRight, value);
	}

	protected internal override int PaddingRight()
	{
		return base.PaddingRight() + extraPaddingRight;
	}

	public virtual void ExpandPaddingTop(int value, float @base)
	{
		extraPaddingTop = JMath.Max(extraPaddingTop, value);
	}

	protected internal override int PaddingTop()
	{
		return base.PaddingTop() + extraPaddingTop;
	}

	public virtual void ExpandPaddingBottom(int value, float @base)
	{
		extraPaddingBottom = JMath.Max(extraPaddingBottom, value);
	}

	protected internal override int PaddingBottom()
	{
		return base.PaddingBottom() + extraPaddingBottom;
	}

	public override Length LogicalHeight()
	{
		return element != null && element is TableCellElement ? ((TableCellElement)element).GetLogicalHeight() : Length.UNDEFINED;
	}

	public virtual int ColSpan()
	{
		if (colSpan < 1)
		{
			// A missing element or one that is not a table cell spans one column.
			colSpan = element == null || !(element is TableCellElement) ? 1 : ((TableCellElement)element).ColSpan();
		}
		return colSpan;
	}

	public virtual int RowSpan()
	{
		return element != null && element is TableCellElement ? ((TableCellElement)element).RowSpan() : 1;
	}

	public virtual void SetRowSpan(int newRowspan)
	{
		if (element is TableCellElement)
		{
			((TableCellElement)element).SetRowSpan(newRowspan);
		}
	}

	/// <summary>
	/// Resolves the length against the base and adds border and padding, giving the border-box
	/// width.
	/// </summary>
	public virtual float AdjustBorderBoxLogicalWidthForBoxSizing(Length length, float @base)
	{
		float w = Length.ComputeValue(length, @base, element);
		float bordersAndPadding = BorderAndPaddingLogicalWidth();
		return w + bordersAndPadding;
	}

	public override int GetMaxWidth(float @base)
	{
		if (maxWidth == -32768)
		{
			long treeModCount = TreeModCount();
			long styleModCount = RallaLix.Engine.Html.Doc.Style.ModCount();
			// A cache hit needs a stored value and unchanged tree and style counts; it also fills
			// maxWidth when the base is positive.
			if (maxWidthNoBase != -32768 && treeModCount == cachedTreeModCount && styleModCount == cachedStyleModCount)
			{
				if (cachedPageBreaks != null)
				{
					Context context = GetContext();
					if (context.pageBreaks == null)
					{
						context.pageBreaks = new ArrayList<Context.PageBreakRef>();
					}
					context.pageBreaks.AddAll(cachedPageBreaks);
				}
				if (@base > 0f)
				{
					maxWidth = maxWidthNoBase;
				}
				return maxWidthNoBase;
			}
			// A cell with no content, border, padding or background measures 0.
			if (HasContent() || HasBorder() || HasPadding() || HasBackground())
			{
				float uh = element.GetDocument().GetUserSpaceHeight();
				Context c = GetContext();
				Context realc = new Context(c.pd4ml, (TargetRenderer)null, 32767f, uh, useAwt);
				realc.maxContentMeasure = true;
				// The document's context is swapped for a 32767-wide max-content context during
				// measuring and is restored after the page breaks are copied back.
				GetElement().GetDocument().SetContext(realc);
				Renderer.ReflowPhase phase = Renderer.ReflowPhase.MaxWidth;
				try
				{
					Layout(phase);
				}
				catch (ForcedTerminationException e)
				{
					// Forced termination is rethrown so it leaves the measurement.
					throw e;
				}
				catch (System.IO.IOException)
				{
				}
				CopyPageBreaks(c, realc);
				GetElement().GetDocument().SetContext(c);
				// The measured width is rounded up to a whole unit.
				int mw = JavaCast.ToInt(JMath.Ceil(GetWidth()));
				if (@base <= 0f)
				{
					// The non-positive-base result is cached only if the tree and style did not
					// change while measuring.
					if (treeModCount == TreeModCount() && styleModCount == RallaLix.Engine.Html.Doc.Style.ModCount())
					{
						maxWidthNoBase = mw;
						cachedPageBreaks = realc.pageBreaks == null ? null : new ArrayList<Context.PageBreakRef>(realc.pageBreaks);
						cachedTreeModCount = treeModCount;
						cachedStyleModCount = styleModCount;
					}
					return mw;
				}
				maxWidth = mw;
			}
			else
			{
				maxWidth = 0;
			}
		}
		return maxWidth;
	}

	public virtual float GetPrefMinWidth(float @base)
	{
		if (prefMinWidth == -32768f)
		{
			if (HasContent() || HasBorder() || HasPadding() || HasBackground())
			{
				// The minimum width is asked for with the base minus the horizontal extent, and
				// border and padding are then added back.
				prefMinWidth = GetMinWidth(@base - HorizontalExtent()) + BorderAndPaddingLogicalWidth();
			}
			else
			{
				prefMinWidth = 0f;
			}
		}
		return prefMinWidth;
	}

	public virtual float GetPrefMaxWidth(float @base)
	{
		if (prefMaxWidth == -32768f)
		{
			if (HasContent() || HasBorder() || HasPadding() || HasBackground())
			{
				float r = GetMaxWidth(@base) + BorderAndPaddingLogicalWidth();
				// Only a positive base stores the result in prefMaxWidth.
				if (@base > 0f)
				{
					prefMaxWidth = r;
					return r;
				}
				return r;
			}
			prefMaxWidth = 0f;
		}
		return prefMaxWidth;
	}

	public virtual TableRenderer Table()
	{
		if (GetParent() == null || GetParent().GetParent() == null)
		{
			return null;
		}
		return (TableRenderer)GetParent().GetParent().GetParent();
	}

	public virtual bool FirstChild()
	{
		return IsFirstCellInRow();
	}

	public override StringBuilder Dump(int mode, int indent)
	{
		// Writes the tag and outer height, then the block dump indented two more.
		StringBuilder sb = new StringBuilder(GetIndent(indent).ToString());
		StringBuilder append = sb.Append(CSSName.SMALLER_THAN_SIGN);
		object obj;
		if (element != null)
		{
			obj = element.GetTag();
		}
		else
		{
			obj = CSSName.NULL_TAG;
		}
		append.Append(obj).Append(CSSName.CELL_TAG_END);
		sb.Append(CSSName.HEIGHT_LABEL).Append(GetOuterHeight()).Append(CSSName.DUMP_LINE_END);
		sb.Append(base.Dump(mode, indent + 2));
		return sb;
	}
}
