using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Layout {

/// <summary>
/// HTML <c>&lt;table&gt;</c> layout. It lays out a table box whose children
/// are row groups, rows and cells (plus <c>&lt;colgroup&gt;/&lt;col&gt;</c>
/// and caption boxes): cells are placed on a row/column grid, column widths
/// are derived from cell content and width hints, rows are stacked and grown
/// for row-spanning cells and the table height, and in the collapsing border
/// model the borders of neighbouring cells are merged.
/// </summary>
public class TableLayout {
	private readonly LayoutContext layoutContext;
	private readonly BlockLayout blockLayout;
	/// <summary>Tags whose default top margin is dropped at the start of a quirks-mode cell.</summary>
	private const string QuirkyMarginTags = " p h1 h2 h3 h4 h5 h6 ul ol dl dir menu blockquote pre listing xmp plaintext form ";

	/// <summary>Index of the top edge in <see cref="OwnEdges"/> arrays.</summary>
	private const int EdgeTop = 0;
	/// <summary>Index of the right edge in <see cref="OwnEdges"/> arrays.</summary>
	private const int EdgeRight = 1;
	/// <summary>Index of the bottom edge in <see cref="OwnEdges"/> arrays.</summary>
	private const int EdgeBottom = 2;
	/// <summary>Index of the left edge in <see cref="OwnEdges"/> arrays.</summary>
	private const int EdgeLeft = 3;

	/// <summary>Side names in top, right, bottom, left order.</summary>
	private static readonly string[] EdgeNames = new string[]{baa.bgq.Mm(), baa.bgq.Lg(), baa.bgq.Mn(), baa.bgq.mb()};

	public TableLayout(LayoutContext ctx, BlockLayout engine) {
		layoutContext = ctx;
		blockLayout = engine;
	}

	/// <summary>
	/// A laid-out table row: the <c>tr</c> box, its enclosing row group
	/// and its cells in document order.
	/// </summary>
	public class Row {
		public BlockBox box;

		public BlockBox group;

		public readonly RallaLix.Java.Util.List<BlockBox> cells;

		public float top;

		public float height;

		public Row() {
			cells = new RallaLix.Java.Util.ArrayList<BlockBox>(4);
		}
	}

	/// <summary>
	/// Row groups of a table in rendering order: header groups first, then
	/// body groups, then footer groups.
	/// </summary>
	/// <param name="table">the <c>table</c> box</param>
	private static RallaLix.Java.Util.List<BlockBox> OrderedRowGroups(BlockBox table) {
		RallaLix.Java.Util.List<BlockBox> headers = new RallaLix.Java.Util.ArrayList<BlockBox>(1);
		RallaLix.Java.Util.List<BlockBox> bodies = new RallaLix.Java.Util.ArrayList<BlockBox>(2);
		RallaLix.Java.Util.List<BlockBox> footers = new RallaLix.Java.Util.ArrayList<BlockBox>(1);
		for (int i = 0; i < table.children.Size(); i++) {
			Box child = table.children.Get(i);
			if (child is BlockBox group && group.kind == BlockBox.Kind.TABLE_ROW_GROUP) {
				string tag = group.Tag();
				if (JString.Equals(tag, baa.bgq.agR())) {
					headers.Add(group);
				} else if (JString.Equals(tag, baa.bgq.ajO())) {
					footers.Add(group);
				} else {
					bodies.Add(group);
				}
			}
		}
		RallaLix.Java.Util.ArrayList<BlockBox> ordered = new RallaLix.Java.Util.ArrayList<BlockBox>(headers.Size() + bodies.Size() + footers.Size());
		ordered.AddAll(headers);
		ordered.AddAll(bodies);
		ordered.AddAll(footers);
		return ordered;
	}

	/// <summary>
	/// Rows of a <c>table</c> box with their cells resolved, in rendering
	/// order of their row groups.
	/// </summary>
	/// <param name="table">the <c>table</c> box</param>
	private static RallaLix.Java.Util.List<Row> CollectRows(BlockBox table) {
		RallaLix.Java.Util.List<Row> rows = new RallaLix.Java.Util.ArrayList<Row>(8);
		foreach (BlockBox group in OrderedRowGroups(table)) {
			for (int i = 0; i < group.children.Size(); i++) {
				Box child = group.children.Get(i);
				if (child is BlockBox tr && tr.kind == BlockBox.Kind.TABLE_ROW) {
					Row row = new Row();
					row.box = tr;
					row.group = group;
					for (int j = 0; j < row.box.children.Size(); j++) {
						Box rowChild = row.box.children.Get(j);
						if (rowChild is BlockBox cell && cell.kind == BlockBox.Kind.TABLE_CELL) {
							row.cells.Add(cell);
						}
					}
					rows.Add(row);
				}
			}
		}
		return rows;
	}

	/// <summary>
	/// All rows of a <c>table</c> box (including rows inside row
	/// groups), with the <c>tr</c> boxes in rendering order.
	/// </summary>
	/// <param name="table">the <c>table</c> box</param>
	public static RallaLix.Java.Util.List<BlockBox> AllRows(BlockBox table) {
		RallaLix.Java.Util.List<Row> rows = CollectRows(table);
		RallaLix.Java.Util.List<BlockBox> boxes = new RallaLix.Java.Util.ArrayList<BlockBox>(rows.Size());
		for (int i = 0; i < rows.Size(); i++) {
			boxes.Add(rows.Get(i).box);
		}
		return boxes;
	}

	/// <summary>
	/// Rows to be repeated at the top of every printed page: the rows of the
	/// table's <c>&lt;thead&gt;</c>; without one, the first row of the first
	/// row group when it consists of header cells only.
	/// </summary>
	/// <param name="table">the <c>table</c> box</param>
	public static RallaLix.Java.Util.List<BlockBox> HeaderRows(BlockBox table) {
		RallaLix.Java.Util.List<BlockBox> none = RallaLix.Java.Util.Collections.EmptyList<BlockBox>();
		BlockBox firstGroup = null;
		for (int i = 0; i < table.children.Size(); i++) {
			Box child = table.children.Get(i);
			if (child is BlockBox group && group.kind == BlockBox.Kind.TABLE_ROW_GROUP) {
				if (JString.Equals(group.Tag(), baa.bgq.agR())) {
					return GroupRows(group);
				}
				if (firstGroup == null) {
					firstGroup = group;
				}
			}
		}
		if (firstGroup == null) {
			return none;
		}
		RallaLix.Java.Util.List<BlockBox> groupRows = GroupRows(firstGroup);
		if (groupRows.IsEmpty()) {
			return none;
		}
		BlockBox firstRow = groupRows.Get(0);
		for (int i = 0; i < firstRow.children.Size(); i++) {
			Box child = firstRow.children.Get(i);
			if (!(child is BlockBox cell) || cell.kind != BlockBox.Kind.TABLE_CELL || !JString.Equals(child.Tag(), baa.bgq.agr())) {
				return none;
			}
		}
		RallaLix.Java.Util.ArrayList<BlockBox> header = new RallaLix.Java.Util.ArrayList<BlockBox>(1);
		header.Add(firstRow);
		return header;
	}

	/// <summary>
	/// The <c>tr</c> boxes directly inside one row group.
	/// </summary>
	/// <param name="group">the row group box</param>
	private static RallaLix.Java.Util.List<BlockBox> GroupRows(BlockBox group) {
		RallaLix.Java.Util.List<BlockBox> rows = new RallaLix.Java.Util.ArrayList<BlockBox>(group.children.Size());
		for (int i = 0; i < group.children.Size(); i++) {
			Box child = group.children.Get(i);
			if (child is BlockBox tr && tr.kind == BlockBox.Kind.TABLE_ROW) {
				rows.Add(tr);
			}
		}
		return rows;
	}

	/// <summary>
	/// True when every row of the table holds exactly one cell. The answer
	/// is cached on the table box.
	/// </summary>
	/// <param name="table">the <c>table</c> box</param>
	public static bool IsSingleColumnTable(BlockBox table) {
		if (table.singleColumn == null) {
			table.singleColumn = JBoolean.ValueOf(HasOneCellPerRow(table));
		}
		return JNumber.BooleanValue(table.singleColumn);
	}

	/// <summary>True when the table has rows and each of them holds exactly one cell.</summary>
	/// <param name="table">the <c>table</c> box</param>
	private static bool HasOneCellPerRow(BlockBox table) {
		RallaLix.Java.Util.List<Row> rows = CollectRows(table);
		if (rows.IsEmpty()) {
			return false;
		}
		foreach (Row row in rows) {
			if (row.cells.Size() != 1) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// True when a column, a column group, a single-column cell of the first
	/// row or the spanning cells of the table carry a percentage width.
	/// </summary>
	/// <param name="table">the <c>table</c> box</param>
	public static bool HasPercentageWidthHint(BlockBox table) {
		RallaLix.Java.Util.List<Row> rows;
		for (int i = 0; i < table.children.Size(); i++) {
			Box child = table.children.Get(i);
			if (child is BlockBox column) {
				if (column.kind == BlockBox.Kind.TABLE_COLUMN_GROUP) {
					for (int j = 0; j < column.children.Size(); j++) {
						Box member = column.children.Get(j);
						if (member is BlockBox col && HasPercentageWidth(col)) {
							return true;
						}
					}
				} else if (column.kind == BlockBox.Kind.TABLE_COLUMN && HasPercentageWidth(column)) {
					return true;
				}
			}
		}
		rows = CollectRows(table);
		if (!rows.IsEmpty()) {
			Row first = rows.Get(0);
			for (int j = 0; j < first.cells.Size(); j++) {
				BlockBox cell = first.cells.Get(j);
				if (cell.colSpan <= 1 && HasPercentageWidth(cell)) {
					return true;
				}
			}
		}
		// AssignGrid is run here only to fill in columnIndex, which the spanning check reads. This
		// overwrites any indexes set by an earlier pass.
		return SpanningPercentagesFillTable(rows, AssignGrid(rows, IsRightToLeft(table)));
	}

	/// <summary>
	/// True when the percentage widths of the cells, with the remainders of
	/// spanning cells spread over their unset columns, add up to the whole
	/// table while some column is still left without a percentage.
	/// </summary>
	/// <param name="rows">table rows</param>
	/// <param name="columns">logical column count</param>
	private static bool SpanningPercentagesFillTable(RallaLix.Java.Util.List<Row> rows, int columns) {
		if (columns <= 1) {
			return false;
		}
		float[] percents = new float[columns];
		RallaLix.Java.Util.List<BlockBox> spanning = new RallaLix.Java.Util.ArrayList<BlockBox>();
		float total;
		bool hasGap;
		foreach (Row row in rows) {
			foreach (BlockBox cell in row.cells) {
				if (HasPercentageWidth(cell)) {
					// A span of 0 or less counts as 1, the same convention used in every other
					// place in this file.
					if (JMath.Max(1, cell.colSpan) == 1) {
						int col = JMath.Min(columns - 1, JMath.Max(0, cell.columnIndex));
						percents[col] = JMath.Max(percents[col], ((CssValue.Length) cell.style.Get(baa.bgq.jX())).value);
					} else {
						spanning.Add(cell);
					}
				}
			}
		}
		if (spanning.IsEmpty()) {
			return false;
		}
		// The narrowest spans are handled first, so a wider span sees the percentages that
		// narrower spans have already written into its columns.
		SortBySpan(spanning);
		foreach (BlockBox cell in spanning) {
			int first = JMath.Max(0, JMath.Min(columns - 1, cell.columnIndex));
			int end = JMath.Min(columns, first + JMath.Max(1, cell.colSpan));
			float claimed = 0f;
			int open = 0;
			float remainder;
			for (int c = first; c < end; c++) {
				claimed += percents[c];
				if (percents[c] <= 0f) {
					open++;
				}
			}
			remainder = ((CssValue.Length) cell.style.Get(baa.bgq.jX())).value - claimed;
			if (remainder > 0f && open > 0) {
				for (int c = first; c < end; c++) {
					if (percents[c] <= 0f) {
						// The remainder is shared evenly by the columns that still have no
						// percentage. A 60% cell over columns holding 20% and 0% leaves 40% for
						// the open column.
						percents[c] = remainder / open;
					}
				}
			}
		}
		total = 0f;
		hasGap = false;
		for (int c = 0; c < columns; c++) {
			total += percents[c];
			hasGap |= percents[c] <= 0f;
		}
		// 99.99 rather than 100 allows for float rounding when the shares are summed.
		return hasGap && total >= 99.99f;
	}

	/// <summary>
	/// Narrowest spans first so the columns of a narrower span are already
	/// set when a wider span distributes its remainder.
	/// </summary>
	/// <param name="cells">spanning cells</param>
	private static void SortBySpan(RallaLix.Java.Util.List<BlockBox> cells) {
		RallaLix.Java.Util.Collections.Sort(cells, new ColSpanComparator());
	}

	/// <summary>True when the box has a percentage <c>width</c>.</summary>
	private static bool HasPercentageWidth(BlockBox box) {
		if (box.style == null) {
			return false;
		}
		CssValue width = box.style.Get(baa.bgq.jX());
		return width is CssValue.Length && ((CssValue.Length) width).IsPercentage();
	}

	/// <summary>
	/// Assigns row and column indexes to every cell, honouring row and column
	/// spans (a zero row span reaches the end of the row group), and returns
	/// the number of grid columns. In a right-to-left table the column
	/// indexes are mirrored.
	/// </summary>
	/// <param name="rows">table rows</param>
	/// <param name="rightToLeft">true for a right-to-left table</param>
	private static int AssignGrid(RallaLix.Java.Util.List<Row> rows, bool rightToLeft) {
		// One spare occupancy row is allocated past the last row, so the code never needs a bounds
		// check when marking the rows below.
		bool[][] occupied = new bool[rows.Size() + 1][];
		int maxColumns = 1;
		int groupEnd;
		int columns;
		for (int r = 0; r < rows.Size(); r++) {
			occupied[r] = new bool[256];
		}
		occupied[rows.Size()] = new bool[256];
		groupEnd = 0;
		for (int r = 0; r < rows.Size(); r++) {
			Row row = rows.Get(r);
			int col = 0;
			// groupEnd is recomputed only when row r leaves the previous group. This relies on
			// CollectRows keeping the rows of one group contiguous.
			if (r >= groupEnd) {
				groupEnd = r + 1;
				for (; groupEnd < rows.Size() && rows.Get(groupEnd).group == row.group; groupEnd++) {
				}
			}
			for (int c = 0; c < row.cells.Size(); c++) {
				BlockBox cell = row.cells.Get(c);
				// Columns are capped at 255 because each occupancy row holds 256 slots. Cells past
				// that limit pile into column 255 and are not marked occupied.
				for (; col < 255 && occupied[r][col]; col++) {
				}
				cell.columnIndex = col;
				cell.rowIndex = r;
				int colSpan = JMath.Max(1, cell.colSpan);
				int rowSpan = JMath.Max(1, cell.rowSpan);
				// A row span of zero reaches to the end of the row group. With rows 2..5 in one
				// group and the cell in row 3, groupEnd is 6 and the span becomes 3.
				if (cell.rowSpan == 0) {
					rowSpan = groupEnd - r;
				}
				// A row span never crosses the end of its row group, even when the span given is
				// larger; rowSpan is written back to the cell, so later passes see the clipped
				// value.
				rowSpan = JMath.Max(1, JMath.Min(rowSpan, groupEnd - r));
				for (int y = r; y < JMath.Min(rows.Size(), r + rowSpan); y++) {
					for (int x = col; x < JMath.Min(255, col + colSpan); x++) {
						occupied[y][x] = true;
					}
				}
				cell.rowSpan = rowSpan;
				col += colSpan;
				maxColumns = JMath.Max(maxColumns, col);
			}
		}
		columns = maxColumns;
		if (rightToLeft) {
			for (int r = 0; r < rows.Size(); r++) {
				Row row = rows.Get(r);
				for (int c = 0; c < row.cells.Size(); c++) {
					BlockBox cell = row.cells.Get(c);
					int colSpan = JMath.Max(1, cell.colSpan);
					// The column index is mirrored so that the span still covers the same slots.
					// With 5 columns, a cell at index 1 spanning 2 moves to 5 - 1 - 2 = 2.
					cell.columnIndex = JMath.Max(0, columns - cell.columnIndex - colSpan);
				}
			}
		}
		return columns;
	}

	/// <summary>True when the table runs right to left.</summary>
	/// <param name="table">source table box</param>
	private static bool IsRightToLeft(BlockBox table) {
		return table != null && table.style != null && table.style.Is_(baa.bgq.aHf(), baa.bgq.aHG());
	}

	/// <summary>
	/// Minimum or preferred outer width of <paramref name="table"/>: the sum
	/// of the minimum or preferred column widths plus cell spacing, and in
	/// the collapsing border model the outer half borders.
	/// </summary>
	/// <param name="table">the <c>table</c> box</param>
	/// <param name="ctx">layout context</param>
	/// <param name="min">true for the minimum width, false for the preferred width</param>
	public static float IntrinsicWidth(BlockBox table, LayoutContext ctx, bool min) {
		RallaLix.Java.Util.List<Row> rows = CollectRows(table);
		int columns = AssignGrid(rows, IsRightToLeft(table));
		if (columns == 0) {
			return 0f;
		}
		float[] mins = new float[columns];
		float[] maxes = new float[columns];
		MeasureColumns(rows, columns, mins, maxes, HorizontalSpacing(table), ctx, IsBorderCollapse(table) ? table : null);
		float width = HorizontalSpacing(table) * (columns + 1);
		for (int c = 0; c < columns; c++) {
			width += min ? mins[c] : maxes[c];
		}
		if (IsBorderCollapse(table)) {
			float[] outer = OuterHalfBorders(table, rows, columns);
			// The table's own left and right borders are already counted in its box, so only the
			// amount by which the collapsed half borders exceed them is added.
			width += outer[1] + outer[3] - BorderWidth(table, baa.bgq.mb()) - BorderWidth(table, baa.bgq.Lg());
		}
		return JMath.Max(0f, width);
	}

	/// <summary>
	/// Preferred width of a table with percentage columns: the smallest
	/// width at which every percentage column still holds its preferred
	/// width and the other columns fit into the remaining percentage. Returns
	/// <c>float.PositiveInfinity</c> when the percentages leave no room for
	/// the other columns.
	/// </summary>
	/// <param name="table">the <c>table</c> box</param>
	/// <param name="ctx">layout context</param>
	public static float PercentPreferredWidth(BlockBox table, LayoutContext ctx) {
		RallaLix.Java.Util.List<Row> rows = CollectRows(table);
		int columns = AssignGrid(rows, IsRightToLeft(table));
		if (columns == 0) {
			return 0f;
		}
		float[] mins = new float[columns];
		float[] maxes = new float[columns];
		float spacing = HorizontalSpacing(table);
		MeasureColumns(rows, columns, mins, maxes, spacing, ctx, IsBorderCollapse(table) ? table : null);
		float[] percents = new float[columns];
		float[] hints = new float[columns];
		RallaLix.Java.Util.Arrays.Fill(hints, -1f);
		new TableLayout(ctx, null).CollectHints(table, rows, columns, percents, hints, new bool[columns], mins, maxes, 0f, false);
		float remaining = 100f;
		float scaled = 0f;
		float unconstrained = 0f;
		float total = 0f;
		float width;
		for (int c = 0; c < columns; c++) {
			total += maxes[c];
			if (percents[c] > 0f) {
				// Percentages are consumed in column order and capped at what is left of 100. With
				// 70% and 50%, the second column counts as only 30%.
				float percent = JMath.Min(percents[c], remaining);
				if (percent > 0f) {
					// A column at p percent that wants w px forces the table to be at least
					// w·100/p wide. A 100 px column at 25% needs 400 px.
					scaled = JMath.Max(scaled, maxes[c] * 100f / percent);
				}
				remaining -= percent;
			} else {
				unconstrained += maxes[c];
			}
		}
		width = JMath.Max(total, scaled);
		if (unconstrained > 0f) {
			// When the percentage columns use up the full 100%, no finite width leaves room for
			// the other columns.
			if (remaining <= 0.01f) {
				return float.PositiveInfinity;
			}
			width = JMath.Max(width, unconstrained * 100f / remaining);
		}
		return width + spacing * (columns + 1);
	}

	/// <summary>Horizontal cell spacing; zero in the collapsing border model.</summary>
	private static float HorizontalSpacing(BlockBox table) {
		if (table.style.Is_(baa.bgq.ahS(), baa.bgq.ahs())) {
			return 0f;
		}
		// In the separated model the spacing is clamped at zero, so a negative value cannot shrink
		// the table.
		return JMath.Max(0f, table.style.Length(baa.bgq.ahT(), 0f, 2f));
	}

	/// <summary>Vertical cell spacing; zero in the collapsing border model.</summary>
	private static float VerticalSpacing(BlockBox table) {
		if (table.style.Is_(baa.bgq.ahS(), baa.bgq.ahs())) {
			return 0f;
		}
		return JMath.Max(0f, table.style.Length(baa.bgq.apt(), 0f, 2f));
	}

	/// <summary>
	/// Part of a cell's own left and right borders that the collapsing
	/// border model does not give it: its own widths minus half of the
	/// widest border on each side (its own, the neighbouring cell's or, at
	/// the table edge, the table's).
	/// </summary>
	/// <param name="cell">cell</param>
	/// <param name="row">cell's row, or null</param>
	/// <param name="columns">total number of columns</param>
	/// <param name="table">outer table</param>
	private static float CollapsedBorderExcess(BlockBox cell, Row row, int columns, BlockBox table) {
		float ownLeft = BorderWidth(cell, baa.bgq.mb());
		float ownRight = BorderWidth(cell, baa.bgq.Lg());
		float left = JMath.Max(ownLeft, cell.columnIndex == 0 ? BorderWidth(table, baa.bgq.mb()) : 0f);
		float right = JMath.Max(ownRight, cell.columnIndex + JMath.Max(1, cell.colSpan) >= columns ? BorderWidth(table, baa.bgq.Lg()) : 0f);
		if (row != null) {
			foreach (BlockBox other in row.cells) {
				if (other.columnIndex + JMath.Max(1, other.colSpan) == cell.columnIndex) {
					left = JMath.Max(left, BorderWidth(other, baa.bgq.Lg()));
				} else if (other.columnIndex == cell.columnIndex + JMath.Max(1, cell.colSpan)) {
					right = JMath.Max(right, BorderWidth(other, baa.bgq.mb()));
				}
			}
		}
		// A cell's share of a collapsed edge is half of the widest border meeting there. With an
		// own left border of 4, an own right border of 2 and a 6 px right neighbour, the result is
		// 6 - (4 + 6)/2 = 1.
		return ownLeft + ownRight - (left + right) / 2f;
	}

	/// <summary>
	/// Horizontal padding and borders to add to a cell's specified pixel
	/// width; zero when the width already includes them.
	/// </summary>
	private static float CellHorizontalExtras(BlockBox cell, Row row, int columns, BlockBox table) {
		ComputedStyle style = cell.style;
		if (style == null || style.Is_(baa.bgq.aLZ(), baa.bgq.aJf())) {
			return 0f;
		}
		float extras = style.Length(baa.bgq.aLv(), 0f, 0f) + style.Length(baa.bgq.aLW(), 0f, 0f) + BorderWidth(cell, baa.bgq.mb()) + BorderWidth(cell, baa.bgq.Lg());
		if (IsBorderCollapse(table)) {
			extras -= CollapsedBorderExcess(cell, row, columns, table);
		}
		return JMath.Max(0f, extras);
	}

	/// <summary>The row holding <paramref name="cell"/>, or null.</summary>
	private static Row FindRow(RallaLix.Java.Util.List<Row> rows, BlockBox cell) {
		foreach (Row row in rows) {
			foreach (BlockBox candidate in row.cells) {
				if (candidate == cell) {
					return row;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Half of the widest border on each outer side of the table (the
	/// table's own or that of a cell touching that side), in top, right,
	/// bottom, left order.
	/// </summary>
	private static float[] OuterHalfBorders(BlockBox table, RallaLix.Java.Util.List<Row> rows, int columns) {
		float top = BorderWidth(table, baa.bgq.Mm());
		float right = BorderWidth(table, baa.bgq.Lg());
		float bottom = BorderWidth(table, baa.bgq.Mn());
		float left = BorderWidth(table, baa.bgq.mb());
		for (int r = 0; r < rows.Size(); r++) {
			foreach (BlockBox cell in rows.Get(r).cells) {
				if (cell.rowIndex == 0) {
					top = JMath.Max(top, BorderWidth(cell, baa.bgq.Mm()));
				}
				if (cell.rowIndex + JMath.Max(1, cell.rowSpan) >= rows.Size()) {
					bottom = JMath.Max(bottom, BorderWidth(cell, baa.bgq.Mn()));
				}
				if (cell.columnIndex == 0) {
					left = JMath.Max(left, BorderWidth(cell, baa.bgq.mb()));
				}
				if (cell.columnIndex + JMath.Max(1, cell.colSpan) >= columns) {
					right = JMath.Max(right, BorderWidth(cell, baa.bgq.Lg()));
				}
			}
		}
		return new float[]{top / 2f, right / 2f, bottom / 2f, left / 2f};
	}

	/// <summary>
	/// Width of one border side: the larger of the computed border width and
	/// the declared width, unless the declared style suppresses the border.
	/// </summary>
	private static float BorderWidth(Box box, string side) {
		// Any side other than top, right or bottom falls through to the left border.
		float used = JString.Equals(side, baa.bgq.Mm()) ? box.border.top : JString.Equals(side, baa.bgq.Lg()) ? box.border.right : JString.Equals(side, baa.bgq.Mn()) ? box.border.bottom : box.border.left;
		ComputedStyle style = box.style;
		// A border whose declared style appears in this list counts as zero, whatever width it
		// declares.
		float declared = style == null || style.IsAny(baa.bgq.aho() + side + baa.bgq.ahP(), new string[]{baa.bgq.jB(), baa.bgq.KM()}) ? 0f : style.Length(baa.bgq.aho() + side + baa.bgq.ajT(), 0f, 0f);
		return JMath.Max(used, declared);
	}

	/// <summary>True when the table uses the collapsing border model.</summary>
	private static bool IsBorderCollapse(BlockBox table) {
		return table.style != null && table.style.Is_(baa.bgq.ahS(), baa.bgq.ahs());
	}

	/// <summary>
	/// Minimum and preferred width of every column. Single-column cells set
	/// their column directly; spanning cells (narrowest first) then grow the
	/// columns they cover when these are too narrow for them.
	/// </summary>
	/// <param name="rows">table rows</param>
	/// <param name="columns">number of columns</param>
	/// <param name="mins">minimum column widths; filled in</param>
	/// <param name="maxes">preferred column widths; filled in</param>
	/// <param name="spacing">horizontal cell spacing</param>
	/// <param name="ctx">layout context</param>
	/// <param name="collapseTable">the table in the collapsing border model, else null</param>
	private static void MeasureColumns(RallaLix.Java.Util.List<Row> rows, int columns, float[] mins, float[] maxes, float spacing, LayoutContext ctx, BlockBox collapseTable) {
		bool collapse = collapseTable != null;
		RallaLix.Java.Util.List<BlockBox> spanning = new RallaLix.Java.Util.ArrayList<BlockBox>(0);
		bool[] fixedWidth = new bool[columns];
		for (int r = 0; r < rows.Size(); r++) {
			Row row = rows.Get(r);
			for (int c = 0; c < row.cells.Size(); c++) {
				BlockBox cell = row.cells.Get(c);
				int colSpan = JMath.Max(1, cell.colSpan);
				// In the collapsed model a cell owns only half of each shared border, so that
				// excess is removed from its intrinsic widths.
				float excess = collapse ? CollapsedBorderExcess(cell, row, columns, collapseTable) : 0f;
				float min = JMath.Max(0f, Intrinsic.OuterMin(cell, ctx) - excess);
				float max = JMath.Max(0f, Intrinsic.OuterMax(cell, ctx) - excess);
				CssValue width = cell.style.Get(baa.bgq.jX());
				// A pixel width raises only the preferred width; the minimum stays at the content
				// minimum.
				if (width is CssValue.Length && !((CssValue.Length) width).IsPercentage()) {
					float px = ((CssValue.Length) width).Px();
					max = JMath.Max(max, px);
				}
				if (colSpan == 1) {
					int col = JMath.Min(columns - 1, cell.columnIndex);
					if (col >= 0) {
						if (width is CssValue.Length && !((CssValue.Length) width).IsPercentage()) {
							fixedWidth[col] = true;
						}
						mins[col] = JMath.Max(mins[col], min);
						maxes[col] = JMath.Max(maxes[col], max);
					}
				} else {
					spanning.Add(cell);
				}
			}
		}
		SortBySpan(spanning);
		for (int s = 0; s < spanning.Size(); s++) {
			BlockBox cell = spanning.Get(s);
			int first = cell.columnIndex;
			int end = JMath.Min(columns, first + cell.colSpan);
			// The cell spacing between the spanned columns is already part of the table width, so
			// it is taken off the spanned cell's needs.
			float gaps = spacing * JMath.Max(0, end - first - 1);
			float excess = collapse ? CollapsedBorderExcess(cell, FindRow(rows, cell), columns, collapseTable) : 0f;
			float min = JMath.Max(0f, Intrinsic.OuterMin(cell, ctx) - gaps - excess);
			float max = JMath.Max(0f, Intrinsic.OuterMax(cell, ctx) - gaps - excess);
			float minSum = 0f;
			float maxSum = 0f;
			int count;
			float grownSum;
			for (int c = first; c < end; c++) {
				minSum += mins[c];
				maxSum += maxes[c];
			}
			count = JMath.Max(1, end - first);
			grownSum = 0f;
			for (int c = first; c < end; c++) {
				grownSum += JMath.Max(maxes[c], mins[c]);
			}
			// The minimum is first raised toward the columns' preferred widths, in proportion to
			// each column's headroom. This way the columns that have room to grow take most of the
			// increase.
			if (minSum < min && grownSum > minSum + 0.01f) {
				float target = min;
				if (target <= grownSum) {
					float room = grownSum - minSum;
					float need = target - minSum;
					for (int c = first; c < end; c++) {
						float grown = JMath.Max(maxes[c], mins[c]);
						// Each column grows by need × its headroom / total headroom. With minimums
						// 10 and 10, preferred widths 30 and 10, and a need of 8, the first column
						// becomes 18 and the second stays 10.
						mins[c] += need * (grown - mins[c]) / room;
					}
				} else {
					float extra = target - grownSum;
					for (int c = first; c < end; c++) {
						float grown = JMath.Max(maxes[c], mins[c]);
						// When even the preferred widths are too small, each column first reaches
						// its preferred width and then takes a share of the rest in proportion to
						// that width, or an even share when all are zero.
						mins[c] = grown + extra * (grownSum > 0f ? grown / grownSum : 1f / count);
					}
				}
			} else if (minSum < min) {
				float extra = min - minSum;
				for (int c = first; c < end; c++) {
					float share = minSum > 0f ? mins[c] / minSum : 1f / count;
					mins[c] += extra * share;
				}
			}
			if (maxSum < max) {
				float extra = max - maxSum;
				float freeSum = 0f;
				int free = 0;
				bool hasFree;
				float weightTotal;
				int weightCount;
				for (int c = first; c < end; c++) {
					// Columns that have a pixel width from a single cell are skipped while any
					// free column exists. When all spanned columns are fixed, they all grow.
					if (!fixedWidth[c]) {
						freeSum += maxes[c];
						free++;
					}
				}
				hasFree = free > 0;
				weightTotal = hasFree ? freeSum : maxSum;
				weightCount = hasFree ? free : count;
				for (int c = first; c < end; c++) {
					if (!hasFree || !fixedWidth[c]) {
						float share = weightTotal > 0f ? maxes[c] / weightTotal : 1f / weightCount;
						maxes[c] += extra * share;
					}
				}
			}
		}
		for (int c = 0; c < columns; c++) {
			// A preferred width must never fall below the minimum, because the width algorithms
			// assume max >= min.
			maxes[c] = JMath.Max(maxes[c], mins[c]);
		}
	}

	/// <summary>
	/// Lays out <paramref name="table"/>: sizes the columns, lays out every
	/// cell, resolves row heights (row-spanning cells and a definite table
	/// height grow the rows), positions rows, row groups and captions, and
	/// in the collapsing border model builds the border segments.
	/// Returns the height used by the table including its captions.
	/// </summary>
	/// <param name="table">the <c>table</c> box</param>
	/// <param name="cbHeight">height of the containing block</param>
	public virtual float Layout(BlockBox table, float cbHeight) {
		RallaLix.Java.Util.List<Row> rows = CollectRows(table);
		int columns = AssignGrid(rows, IsRightToLeft(table));
		if (columns == 0) {
			return LayoutCaptionsOnly(table);
		}
		bool collapse = table.style.Is_(baa.bgq.ahS(), baa.bgq.ahs());
		BlockBox[][] grid = collapse ? BuildGrid(rows, columns) : null;
		// Cells are keyed by reference identity, so two cells that compare as equal cannot share
		// an entry.
		RallaLix.Java.Util.Map<BlockBox, OwnEdges> ownEdges = collapse ? new RallaLix.Java.Util.IdentityHashMap<BlockBox, OwnEdges>() : null;
		// The table's and cells' borders are captured before the collapse passes overwrite them.
		// The segment builders need the original values.
		OwnEdges tableEdges = collapse ? CaptureEdges(table) : null;
		if (collapse) {
			for (int r = 0; r < rows.Size(); r++) {
				Row row = rows.Get(r);
				for (int c = 0; c < row.cells.Size(); c++) {
					BlockBox cell = row.cells.Get(c);
					blockLayout.ComputeEdges(cell, table.width);
					BlockBox tr = cell.parent as BlockBox;
					if (tr != null && tr.kind == BlockBox.Kind.TABLE_ROW && tr.style != null) {
						blockLayout.ComputeEdges(tr, table.width);
						if (c == 0) {
							// Only the row's first and last cells take the row's left and right
							// borders; interior cells do not.
							InheritWiderBorder(cell, tr, baa.bgq.mb());
						}
						if (c == row.cells.Size() - 1) {
							InheritWiderBorder(cell, tr, baa.bgq.Lg());
						}
					}
					ownEdges.Put(cell, CaptureEdges(cell));
				}
			}
		}
		float[] mins = new float[columns];
		float[] maxes = new float[columns];
		MeasureColumns(rows, columns, mins, maxes, HorizontalSpacing(table), layoutContext, IsBorderCollapse(table) ? table : null);
		float hSpacing = HorizontalSpacing(table);
		float vSpacing = VerticalSpacing(table);
		float totalSpacing = hSpacing * (columns + 1);
		float[] outer = collapse ? OuterHalfBorders(table, rows, columns) : null;
		float topShift = 0f;
		if (outer != null) {
			// The table box is moved in and narrowed by the amount the outer half borders exceed
			// its own borders, so that the collapsed edges fit inside its original box.
			float leftShift = outer[3] - table.border.left;
			topShift = outer[0] - table.border.top;
			table.x += leftShift;
			table.width = JMath.Max(0f, table.width - leftShift - (outer[1] - table.border.right));
			table.y += topShift;
		}
		float available = table.width;
		float[] widths = this.ColumnWidths(table, rows, columns, mins, maxes, available - totalSpacing);
		float usedWidth = totalSpacing;
		for (int c = 0; c < columns; c++) {
			usedWidth += widths[c];
		}
		// The table grows when the minimum column widths do not fit. It is never shrunk here.
		if (usedWidth > table.width + 0.01f) {
			table.width = usedWidth;
		}
		float[] colX = new float[columns + 1];
		float colLeft = table.x + hSpacing;
		for (int c = 0; c < columns; c++) {
			colX[c] = colLeft;
			colLeft += widths[c] + hSpacing;
		}
		colX[columns] = colLeft;
		float top = table.y;
		// The captions are placed relative to the table before the collapsed top shift, so they
		// are not pushed down with the grid.
		float topCaptions = this.LayoutCaptions(table, top - topShift, true);
		top += topCaptions;
		float gridTop = top;
		float rowY = gridTop + vSpacing;
		float[] rowTops = new float[rows.Size()];
		float[] rowHeights = new float[rows.Size()];
		bool[] stretchable = new bool[rows.Size()];
		RallaLix.Java.Util.List<BlockBox> rowSpanning = new RallaLix.Java.Util.ArrayList<BlockBox>(0);
		for (int r = 0; r < rows.Size(); r++) {
			Row row = rows.Get(r);
			row.top = rowY;
			rowTops[r] = rowY;
			float rowHeight = 0f;
			bool cellHeightSet = false;
			float rowSpecified;
			for (int c = 0; c < row.cells.Size(); c++) {
				BlockBox cell = row.cells.Get(c);
				int first = JMath.Min(columns - 1, cell.columnIndex);
				int end = JMath.Min(columns, first + JMath.Max(1, cell.colSpan));
				float cellWidth = 0f;
				for (int k = first; k < end; k++) {
					cellWidth += widths[k];
				}
				cellWidth += hSpacing * JMath.Max(0, end - first - 1);
				this.LayoutCell(cell, colX[first], rowY, cellWidth, table, columns, rows.Size(), grid);
				if (cell.rowSpan > 1) {
					rowSpanning.Add(cell);
				} else {
					// Cells spanning rows are left out of this row's height and handled once every
					// row height is known.
					rowHeight = JMath.Max(rowHeight, cell.height + cell.padding.Vertical() + VerticalBorderExtent(cell, collapse, grid));
					float specified = this.CellSpecifiedHeight(cell, collapse, grid);
					rowHeight = JMath.Max(rowHeight, specified);
					cellHeightSet |= specified > 0f;
				}
			}
			rowSpecified = this.RowSpecifiedHeight(row.box, table);
			rowHeight = JMath.Max(rowHeight, rowSpecified);
			// Only rows with no explicit height on the row or its cells receive the extra height
			// from a definite table height.
			stretchable[r] = rowSpecified <= 0f && !cellHeightSet;
			rowHeights[r] = rowHeight;
			row.height = rowHeight;
			rowY += rowHeight + vSpacing;
		}
		if (collapse) {
			// This runs after every cell has read the table borders in LayoutCell. The table's
			// border then becomes padding, so the total outer size does not change.
			table.WritableBorder().SetAll(0f);
			Edges padding = table.WritablePadding();
			padding.Set(padding.top + outer[0], padding.right + outer[1], padding.bottom + outer[2], padding.left + outer[3]);
		}
		for (int s = 0; s < rowSpanning.Size(); s++) {
			BlockBox cell = rowSpanning.Get(s);
			int first = cell.rowIndex;
			int end = JMath.Min(rows.Size(), first + cell.rowSpan);
			float spanned = 0f;
			float needed;
			for (int r = first; r < end; r++) {
				spanned += rowHeights[r];
			}
			spanned += vSpacing * JMath.Max(0, end - first - 1);
			needed = JMath.Max(cell.height + cell.padding.Vertical() + VerticalBorderExtent(cell, collapse, grid), this.CellSpecifiedHeight(cell, collapse, grid));
			if (needed > spanned && end > first) {
				DistributeProportionally(rowHeights, first, end, needed - spanned);
			}
		}
		float contentHeight = Sum(rowHeights, 0, rows.Size()) + vSpacing * JMath.Max(0, rows.Size() - 1);
		// The rows' share of a definite table height is the height left after captions, the outer
		// vertical spacing, padding and borders.
		float targetHeight = TableSpecifiedHeight(table, cbHeight) - topCaptions - 2f * vSpacing - table.padding.Vertical() - table.border.Vertical();
		if (rows.Size() > 0 && targetHeight > contentHeight + 0.5f) {
			DistributeFlagged(rowHeights, stretchable, targetHeight - contentHeight);
		}
		rowY = gridTop + vSpacing;
		for (int r = 0; r < rows.Size(); r++) {
			Row row = rows.Get(r);
			float shift = rowY - row.top;
			if (shift != 0f) {
				row.box.Translate(0f, shift);
				for (int c = 0; c < row.cells.Size(); c++) {
					BlockBox cell = row.cells.Get(c);
					// Cells whose parent is not this row would not move with row.box.Translate, so
					// they are moved separately.
					if (cell.parent != row.box) {
						cell.Translate(0f, shift);
					}
				}
			}
			row.top = rowY;
			rowTops[r] = rowY;
			row.height = rowHeights[r];
			row.box.x = table.x;
			row.box.y = rowY;
			row.box.width = JMath.Max(0f, colX[columns] - table.x - hSpacing);
			row.box.height = rowHeights[r];
			rowY += rowHeights[r] + vSpacing;
		}
		for (int r = 0; r < rows.Size(); r++) {
			Row row = rows.Get(r);
			for (int c = 0; c < row.cells.Size(); c++) {
				BlockBox cell = row.cells.Get(c);
				int first = cell.rowIndex;
				int end = JMath.Min(rows.Size(), first + JMath.Max(1, cell.rowSpan));
				float spanned = 0f;
				for (int k = first; k < end; k++) {
					spanned += rowHeights[k];
				}
				spanned += vSpacing * JMath.Max(0, end - first - 1);
				this.StretchCell(cell, spanned, collapse, grid);
			}
		}
		if (collapse) {
			BuildSpanningCellSegments(table, rows, columns, grid, ownEdges, tableEdges, colX, rowTops, rowHeights, rowY);
			table.bottomBorderSegments = OuterGapSegments(rows, columns, grid, tableEdges, colX, rowTops, rowHeights, rowY);
			// The table's bottom border segment list collects both the outer and inner gap
			// segments; the name does not limit it to the bottom edge.
			table.bottomBorderSegments = InnerGapSegments(table.bottomBorderSegments, columns, grid, ownEdges, colX, rowTops, rowHeights);
		}
		foreach (BlockBox group in OrderedRowGroups(table)) {
			float groupTop = float.MaxValue;
			float groupBottom = float.MinValue;
			for (int r = 0; r < rows.Size(); r++) {
				if (rows.Get(r).group == group) {
					groupTop = JMath.Min(groupTop, rows.Get(r).top);
					groupBottom = JMath.Max(groupBottom, rows.Get(r).top + rows.Get(r).height);
				}
			}
			if (groupTop < float.MaxValue) {
				group.x = table.x;
				group.y = groupTop;
				group.width = JMath.Max(0f, colX[columns] - table.x - hSpacing);
				group.height = groupBottom - groupTop;
			}
		}
		float gridHeight = rowY - gridTop;
		float bottomCaptions = this.LayoutCaptions(table, gridTop + gridHeight, false);
		// The returned height includes the top captions and the collapsed top shift through
		// gridTop - table.y.
		return gridHeight + (gridTop - table.y) + bottomCaptions;
	}

	/// <summary>
	/// Sum of <paramref name="data"/>[<paramref name="start"/>..<paramref name="end"/>).
	/// </summary>
	/// <param name="data">data source</param>
	/// <param name="start">start index</param>
	/// <param name="end">end index (exclusive)</param>
	private static float Sum(float[] data, int start, int end) {
		float sum = 0f;
		for (int i = start; i < end; i++) {
			sum += data[i];
		}
		return sum;
	}

	/// <summary>
	/// Distributes <paramref name="amount"/> across
	/// <paramref name="data"/>[<paramref name="start"/>..<paramref name="end"/>)
	/// proportionally to each entry's current size (all to the last entry if
	/// the current total is zero).
	/// </summary>
	/// <param name="data">sizes; updated in place</param>
	/// <param name="start">first entry</param>
	/// <param name="end">first entry not updated</param>
	/// <param name="amount">extra px to distribute</param>
	private static void DistributeProportionally(float[] data, int start, int end, float amount) {
		if (end <= start || amount <= 0f) {
			return;
		}
		float total = Sum(data, start, end);
		if (total <= 0f) {
			// When the entries are all zero, the last one takes the whole amount; this grows the
			// last row a spanning cell covers.
			data[end - 1] += amount;
			return;
		}
		for (int i = start; i < end; i++) {
			float share = data[i] / total;
			data[i] += amount * share;
		}
	}

	/// <summary>
	/// Distributes <paramref name="amount"/> across the entries whose
	/// <paramref name="flags"/> are set; if none are set, proportionally
	/// across all entries.
	/// </summary>
	/// <param name="data">sizes; updated in place</param>
	/// <param name="flags">per-entry flags</param>
	/// <param name="amount">extra px to distribute</param>
	private static void DistributeFlagged(float[] data, bool[] flags, float amount) {
		int count = 0;
		float total = 0f;
		for (int i = 0; i < data.Length; i++) {
			if (flags[i]) {
				count++;
				total += data[i];
			}
		}
		if (count > 0) {
			for (int i = 0; i < data.Length; i++) {
				if (flags[i]) {
					// Flagged entries share the amount in proportion to their height, or evenly
					// when all flagged heights are zero.
					float share = total > 0f ? data[i] / total : 1f / count;
					data[i] += amount * share;
				}
			}
			return;
		}
		DistributeProportionally(data, 0, data.Length, amount);
	}

	/// <summary>
	/// The table's definite <c>height</c> resolved against the containing
	/// block; zero when indefinite, or a percentage without a containing
	/// height. Padding and borders are added when the box sizing requires it.
	/// </summary>
	private static float TableSpecifiedHeight(BlockBox table, float cbHeight) {
		CssValue height = table.style.Get(baa.bgq.jx());
		if (!ComputedStyle.IsDefinite(height)) {
			return 0f;
		}
		if (ComputedStyle.IsPercentageBased(height) && cbHeight <= 0f) {
			return 0f;
		}
		// A percentage height resolves against cbHeight; when there is no containing height the
		// function has already returned 0.
		float resolved = JMath.Max(0f, ComputedStyle.Resolve(height, cbHeight, 0f));
		if (resolved <= 0f) {
			return 0f;
		}
		if (!table.style.Is_(baa.bgq.aLZ(), baa.bgq.aJk())) {
			return resolved;
		}
		return resolved + table.padding.Vertical() + table.border.Vertical();
	}

	/// <summary>
	/// Height a cell asks for through its own <c>height</c>; outside quirks
	/// mode the vertical padding and borders are added unless the height
	/// already includes them.
	/// </summary>
	private float CellSpecifiedHeight(BlockBox cell, bool collapse, BlockBox[][] grid) {
		float height = DefiniteHeight(cell);
		// In quirks mode the cell's height is taken as the whole slot height, padding and borders
		// included.
		if (height > 0f && layoutContext.document != null && !layoutContext.document.IsQuirks() && !cell.style.Is_(baa.bgq.aLZ(), baa.bgq.aJf())) {
			height += cell.padding.Vertical() + VerticalBorderExtent(cell, collapse, grid);
		}
		return height;
	}

	/// <summary>A definite, non-percentage <c>height</c> in px, else zero.</summary>
	private static float DefiniteHeight(BlockBox box) {
		CssValue height = box.style.Get(baa.bgq.jx());
		if (!ComputedStyle.IsDefinite(height) || ComputedStyle.IsPercentageBased(height)) {
			return 0f;
		}
		return JMath.Max(0f, ComputedStyle.Resolve(height, 0f, 0f));
	}

	/// <summary>
	/// A row's definite, non-percentage <c>height</c> in px: a lower bound
	/// for the row height.
	/// </summary>
	/// <param name="row">the <c>tr</c> box</param>
	/// <param name="table">outer table</param>
	private float RowSpecifiedHeight(BlockBox row, BlockBox table) {
		CssValue height = row.style.Get(baa.bgq.jx());
		if (ComputedStyle.IsDefinite(height) && !ComputedStyle.IsPercentageBased(height)) {
			return JMath.Max(0f, ComputedStyle.Resolve(height, 0f, 0f));
		}
		return 0f;
	}

	private void ApplyQuirkyMargins(BlockBox cell) {
		ApplyQuirkyContainerMargins(layoutContext, cell);
	}

	/// <summary>
	/// In quirks mode, drops the default top margin of a cell's first in-flow
	/// child and the default bottom margin of its last one.
	/// </summary>
	public static void ApplyQuirkyContainerMargins(LayoutContext ctx, BlockBox cell) {
		if (ctx.document == null || !ctx.document.IsQuirks() || cell.children.IsEmpty()) {
			return;
		}
		Box first = EdgeChild(cell, true);
		Box last = EdgeChild(cell, false);
		// A margin is cleared only when it came from the user-agent default, so margins set by the
		// author are kept.
		if (first != null && first.style != null && first.style.uaMarginTop && HasQuirkyTopMargin(first)) {
			first.style.Put(baa.bgq.aLc(), CssValue.Px(0f));
		}
		if (last != null && last.style != null && last.style.uaMarginBottom && HasQuirkyBottomMargin(last)) {
			last.style.Put(baa.bgq.aLd(), CssValue.Px(0f));
		}
	}

	/// <summary>
	/// First (or last) child that is in flow and not invisible content.
	/// </summary>
	private static Box EdgeChild(BlockBox cell, bool first) {
		for (int i = 0; i < cell.children.Size(); i++) {
			// When first is false, the loop walks the children from the end.
			Box child = cell.children.Get(first ? i : cell.children.Size() - 1 - i);
			if (!child.IsAbsolute() && !child.IsFloating() && !IsInvisibleContent(child)) {
				return child;
			}
		}
		return null;
	}

	/// <summary>
	/// True for whitespace-only text, for a line break element, and for plain
	/// inline or anonymous boxes that hold nothing else.
	/// </summary>
	private static bool IsInvisibleContent(Box box) {
		if (box is TextBox) {
			string text = ((TextBox) box).text;
			return text == null || JString.IsEmpty(JString.Trim(text));
		}
		if (box.element != null) {
			if (JString.Equals(baa.bgq.aIR(), box.element.GetTagName())) {
				return true;
			}
			// An inline element counts as invisible only when it is a plain inline with no
			// horizontal edges and holds nothing but invisible content.
			if (!box.IsInlineLevel() || box.IsAtomicInline() || box.style == null || !JString.Equals(baa.bgq.alj(), box.Display()) || HasHorizontalEdges(box.style)) {
				return false;
			}
			for (int i = 0; i < box.children.Size(); i++) {
				if (!IsInvisibleContent(box.children.Get(i))) {
					return false;
				}
			}
			return true;
		}
		if (!box.anonymous || box.children.IsEmpty()) {
			return false;
		}
		for (int i = 0; i < box.children.Size(); i++) {
			if (!IsInvisibleContent(box.children.Get(i))) {
				return false;
			}
		}
		return true;
	}

	/// <summary>True when the style gives a left or right padding, margin or visible border.</summary>
	private static bool HasHorizontalEdges(ComputedStyle style) {
		string[] sides = new string[]{baa.bgq.mb(), baa.bgq.Lg()};
		for (int i = 0; i < sides.Length; i++) {
			if (style.Length(baa.bgq.apU() + sides[i], 0f, 0f) > 0f || style.Length(baa.bgq.aLw() + sides[i], 0f, 0f) != 0f) {
				return true;
			}
			if (!style.IsAny(baa.bgq.aho() + sides[i] + baa.bgq.ahP(), new string[]{baa.bgq.jB(), baa.bgq.KM()}) && style.Length(baa.bgq.aho() + sides[i] + baa.bgq.ajT(), 0f, 0f) > 0f) {
				return true;
			}
		}
		return false;
	}

	/// <summary>True when the box's element is one of the tags with a dropped quirks top margin.</summary>
	private static bool HasQuirkyTopMargin(Box box) {
		// The tag is surrounded by spaces so that only a whole name in the space-separated list
		// matches, and "h1" cannot match inside a longer name.
		return box.element != null && JString.IndexOf(baa.bgq.apu(), baa.bgq.ba() + box.element.GetTagName() + baa.bgq.ba()) >= 0;
	}

	/// <summary>True when the box's element has a dropped quirks bottom margin.</summary>
	private static bool HasQuirkyBottomMargin(Box box) {
		return box.element != null && box.element.Is_(baa.bgq.UZ());
	}

	/// <summary>
	/// Lays out one cell into the slot at (<paramref name="x"/>,
	/// <paramref name="y"/>) of width <paramref name="width"/>.
	/// </summary>
	private void LayoutCell(BlockBox cell, float x, float y, float width, BlockBox table, int columns, int rowCount, BlockBox[][] grid) {
		ApplyQuirkyMargins(cell);
		blockLayout.ComputeEdges(cell, table.width);
		float contentHeight;
		if (table.style.Is_(baa.bgq.ahS(), baa.bgq.ahs())) {
			this.ResolveCollapsedBorders(cell, table, columns, rowCount, grid);
			float left = CollapsedLeftInset(cell, grid);
			float top = CollapsedTopInset(cell, grid);
			float right = CollapsedRightInset(cell, table, grid);
			// The cell's content box is set inside half of the collapsed borders on the left, top
			// and right.
			cell.x = x + left + cell.padding.left;
			cell.y = y + top + cell.padding.top;
			cell.width = JMath.Max(0f, width - left - right - cell.padding.Horizontal());
		} else {
			float edges = cell.padding.Horizontal() + cell.border.Horizontal();
			cell.width = JMath.Max(0f, width - edges);
			cell.x = x + cell.border.left + cell.padding.left;
			cell.y = y + cell.border.top + cell.padding.top;
		}
		// The cell is laid out at its natural height; StretchCell later grows it to the rows it
		// spans.
		contentHeight = blockLayout.LayoutContents(cell, null, -1f);
		blockLayout.ApplyHeight(cell, contentHeight, -1f);
		cell.height = JMath.Max(cell.height, contentHeight);
		cell.scrollHeight = contentHeight;
	}

	/// <summary>
	/// Collapsing border model: merges a cell's borders with those of its
	/// row, its left and top neighbours and, at the table edges, the table.
	/// The left and top borders are handed to the neighbours, so the cell
	/// keeps only its right and bottom borders.
	/// </summary>
	private void ResolveCollapsedBorders(BlockBox cell, BlockBox table, int columns, int rowCount, BlockBox[][] grid) {
		cell.WritableMargin().SetAll(0f);
		int col = cell.columnIndex;
		int row = cell.rowIndex;
		int colSpan = JMath.Max(1, cell.colSpan);
		int rowSpan = JMath.Max(1, cell.rowSpan);
		BlockBox tr = cell.parent as BlockBox;
		if (tr != null && tr.kind == BlockBox.Kind.TABLE_ROW && tr.style != null) {
			blockLayout.ComputeEdges(tr, table.width);
			InheritWiderBorder(cell, tr, baa.bgq.Mm());
			InheritWiderBorder(cell, tr, baa.bgq.Mn());
			// Once the row's borders have gone to its cells, they are cleared so they are not
			// drawn a second time.
			tr.WritableBorder().SetAll(0f);
			tr.WritablePadding().SetAll(0f);
			tr.WritableMargin().SetAll(0f);
		}
		BlockBox leftNeighbour = col > 0 ? NeighbourAt(grid, row, col - 1, cell) : null;
		BlockBox topNeighbour;
		bool withheld, lastRow;
		if (leftNeighbour != null) {
			AdoptWiderBorder(leftNeighbour, baa.bgq.Lg(), cell, baa.bgq.mb());
			// The miter keeps the left neighbour's merged right border so that joins can be drawn.
			// It is read after AdoptWiderBorder has run.
			cell.miterLeft = leftNeighbour.border.right;
			for (int r = row + 1; r < row + rowSpan; r++) {
				BlockBox other = NeighbourAt(grid, r, col - 1, cell);
				if (other != null && other != leftNeighbour) {
					AdoptWiderBorder(other, baa.bgq.Lg(), cell, baa.bgq.mb());
				}
			}
			// The shared edge is now owned by the left neighbour. Clearing the cell's own side
			// stops it from being drawn twice.
			cell.WritableBorder().left = 0f;
		}
		topNeighbour = row > 0 ? NeighbourAt(grid, row - 1, col, cell) : null;
		if (topNeighbour != null) {
			AdoptWiderBorder(topNeighbour, baa.bgq.Mn(), cell, baa.bgq.Mm());
			cell.miterTop = topNeighbour.border.bottom;
			for (int c = col + 1; c < col + colSpan; c++) {
				BlockBox other = NeighbourAt(grid, row - 1, c, cell);
				if (other != null && other != topNeighbour) {
					AdoptWiderBorder(other, baa.bgq.Mn(), cell, baa.bgq.Mm());
				}
			}
			cell.WritableBorder().top = 0f;
		}
		withheld = table.element != null && PresentationalHints.CellDefaultBorderWithheld(table.element);
		if (col == 0) {
			InheritWiderBorder(cell, table, baa.bgq.mb());
		}
		if (row == 0) {
			InheritWiderBorder(cell, table, baa.bgq.Mm());
		}
		bool lastColumn = col + colSpan >= columns;
		lastRow = row + rowSpan >= rowCount;
		if (lastColumn) {
			InheritWiderBorder(cell, table, baa.bgq.Lg());
		} else if (withheld) {
			// When the default cell border is withheld, interior right and bottom edges take at
			// most 1 px of the table border.
			InheritWiderBorder(cell, table, baa.bgq.Lg(), 1f);
		}
		if (lastRow) {
			InheritWiderBorder(cell, table, baa.bgq.Mn());
		} else if (withheld) {
			InheritWiderBorder(cell, table, baa.bgq.Mn(), 1f);
		}
		// The hidden edges are handled last, so they override any border the cell has just
		// inherited from the table.
		if (col == 0) {
			SuppressHiddenBorder(cell, table, baa.bgq.mb());
		}
		if (row == 0) {
			SuppressHiddenBorder(cell, table, baa.bgq.Mm());
		}
		if (col + colSpan >= columns) {
			SuppressHiddenBorder(cell, table, baa.bgq.Lg());
		}
		if (row + rowSpan >= rowCount) {
			SuppressHiddenBorder(cell, table, baa.bgq.Mn());
		}
	}

	/// <summary>True when the box's border style on <paramref name="side"/> is hidden.</summary>
	private static bool IsBorderHidden(BlockBox box, string side) {
		return box.style != null && JString.Equals(baa.bgq.KM(), box.style.Keyword(baa.bgq.aho() + side + baa.bgq.ahP()));
	}

	/// <summary>
	/// Removes the cell's border on <paramref name="side"/> when the table
	/// hides its border there.
	/// </summary>
	private static void SuppressHiddenBorder(BlockBox cell, BlockBox table, string side) {
		if (!IsBorderHidden(table, side)) {
			return;
		}
		cell.WritableBorder().Set(side, 0f);
		// The style is set as well, so BorderWidth and CaptureEdges also read this side as empty.
		cell.style.Put(baa.bgq.aho() + side + baa.bgq.ahP(), CssValue.Keyword_(baa.bgq.KM()));
		cell.style.Put(baa.bgq.aho() + side + baa.bgq.ajT(), CssValue.Px(0f));
	}

	private static void InheritWiderBorder(BlockBox cell, BlockBox source, string side) {
		InheritWiderBorder(cell, source, side, float.MaxValue);
	}

	/// <summary>
	/// Gives the cell the source's border on <paramref name="side"/> (width
	/// capped at <paramref name="cap"/>, with its style and color) when that
	/// is wider than the cell's own.
	/// </summary>
	private static void InheritWiderBorder(BlockBox cell, BlockBox source, string side, float cap) {
		float current = cell.border.Get(side);
		// The width is capped before the comparison, so a source wider than the cap still replaces
		// a thinner border only up to the cap.
		float inherited = JMath.Min(source.border.Get(side), cap);
		if (inherited <= current) {
			return;
		}
		cell.WritableBorder().Set(side, inherited);
		CssValue color = source.style.Get(baa.bgq.aho() + side + baa.bgq.ahp());
		if (color != null) {
			cell.style.Put(baa.bgq.aho() + side + baa.bgq.ahp(), color);
		}
		CssValue borderStyle = source.style.Get(baa.bgq.aho() + side + baa.bgq.ahP());
		if (borderStyle != null) {
			cell.style.Put(baa.bgq.aho() + side + baa.bgq.ahP(), borderStyle);
		}
		cell.style.Put(baa.bgq.aho() + side + baa.bgq.ajT(), CssValue.Px(inherited));
	}

	/// <summary>Snapshot of a box's border widths, styles and colors.</summary>
	private static OwnEdges CaptureEdges(BlockBox box) {
		OwnEdges edges = new OwnEdges();
		for (int i = 0; i < 4; i++) {
			string side = EdgeNames[i];
			edges.width[i] = box.border.Get(side);
			edges.style[i] = box.style.Keyword(baa.bgq.aho() + side + baa.bgq.ahP());
			edges.color[i] = box.style.Color(baa.bgq.aho() + side + baa.bgq.ahp());
		}
		return edges;
	}

	/// <summary>
	/// Builds the per-column bottom border segments of column-spanning cells
	/// and the per-row right border segments of row-spanning cells, each
	/// taking the widest of the cell's own, the table's and the
	/// neighbour's border.
	/// </summary>
	private static void BuildSpanningCellSegments(BlockBox table, RallaLix.Java.Util.List<Row> rows, int columns, BlockBox[][] grid, RallaLix.Java.Util.Map<BlockBox, OwnEdges> ownEdges, OwnEdges tableEdges, float[] colX, float[] rowTops, float[] rowHeights, float gridBottom) {
		// A cap of 0 keeps the table border off interior edges; a cap of 1 lets 1 px of it through
		// when the default cell border is withheld.
		float innerCap = table.element != null && PresentationalHints.CellDefaultBorderWithheld(table.element) ? 1f : 0f;
		for (int r = 0; r < rows.Size(); r++) {
			Row row = rows.Get(r);
			for (int c = 0; c < row.cells.Size(); c++) {
				BlockBox cell = row.cells.Get(c);
				int colSpan = JMath.Max(1, cell.colSpan);
				int rowSpan = JMath.Max(1, cell.rowSpan);
				if (colSpan > 1 || rowSpan > 1) {
					OwnEdges edges = ownEdges.Get(cell);
					if (edges != null) {
						if (colSpan > 1) {
							int below = cell.rowIndex + rowSpan;
							// Below the last row the segment sits at the bottom of the grid.
							float lineY = below < rows.Size() ? rowTops[below] : gridBottom;
							RallaLix.Java.Util.List<BorderSegment> segments = new RallaLix.Java.Util.ArrayList<BorderSegment>(colSpan);
							for (int end = JMath.Min(columns, cell.columnIndex + colSpan), k = cell.columnIndex; k < end; k++) {
								BlockBox neighbour = below < rows.Size() ? NeighbourAt(grid, below, k, cell) : null;
								OwnEdges neighbourEdges = neighbour != null ? ownEdges.Get(neighbour) : null;
								float width = edges.width[2];
								string style = edges.style[2];
								RallaLix.Awt.Color color = edges.color[2];
								// Only edges on the table's outside may take the full table
								// border.
								float tableWidth = below >= rows.Size() ? tableEdges.width[2] : JMath.Min(tableEdges.width[2], innerCap);
								if (tableWidth > width) {
									width = tableWidth;
									style = tableEdges.style[2];
									color = tableEdges.color[2];
								}
								if (neighbourEdges != null && neighbourEdges.width[0] > width) {
									width = neighbourEdges.width[0];
									style = neighbourEdges.style[0];
									color = neighbourEdges.color[0];
								}
								// A hidden table border removes a segment on the outer edge even
								// when a cell border is wider.
								if (below >= rows.Size() && JString.Equals(baa.bgq.KM(), tableEdges.style[2])) {
									width = 0f;
								}
								if (!(width <= 0f)) {
									// A segment is drawn for each column, so each part of a
									// spanning cell's edge uses the border of the neighbour below
									// it.
									RallaLix.Awt.Rectangle2D.Float rect = new RallaLix.Awt.Rectangle2D.Float(colX[k], lineY - width / 2f, colX[k + 1] - colX[k], width);
									segments.Add(new BorderSegment(rect, style, color));
								}
							}
							cell.bottomBorderSegments = segments;
						}
						if (rowSpan > 1) {
							int right = JMath.Min(columns, cell.columnIndex + colSpan);
							float lineX = colX[right];
							RallaLix.Java.Util.List<BorderSegment> segments = new RallaLix.Java.Util.ArrayList<BorderSegment>(rowSpan);
							for (int end = JMath.Min(rows.Size(), cell.rowIndex + rowSpan), k = cell.rowIndex; k < end; k++) {
								BlockBox neighbour = right < columns ? NeighbourAt(grid, k, right, cell) : null;
								OwnEdges neighbourEdges = neighbour != null ? ownEdges.Get(neighbour) : null;
								float width = edges.width[1];
								string style = edges.style[1];
								RallaLix.Awt.Color color = edges.color[1];
								float tableWidth = right >= columns ? tableEdges.width[1] : JMath.Min(tableEdges.width[1], innerCap);
								if (tableWidth > width) {
									width = tableWidth;
									style = tableEdges.style[1];
									color = tableEdges.color[1];
								}
								if (neighbourEdges != null && neighbourEdges.width[3] > width) {
									width = neighbourEdges.width[3];
									style = neighbourEdges.style[3];
									color = neighbourEdges.color[3];
								}
								if (right >= columns && JString.Equals(baa.bgq.KM(), tableEdges.style[1])) {
									width = 0f;
								}
								if (!(width <= 0f)) {
									RallaLix.Awt.Rectangle2D.Float rect = new RallaLix.Awt.Rectangle2D.Float(lineX - width / 2f, rowTops[k], width, rowHeights[k]);
									segments.Add(new BorderSegment(rect, style, color));
								}
							}
							cell.rightBorderSegments = segments;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Table border segments for grid slots on the outer edges that no
	/// cell occupies.
	/// </summary>
	private static RallaLix.Java.Util.List<BorderSegment> OuterGapSegments(RallaLix.Java.Util.List<Row> rows, int columns, BlockBox[][] grid, OwnEdges tableEdges, float[] colX, float[] rowTops, float[] rowHeights, float gridBottom) {
		RallaLix.Java.Util.List<BorderSegment> segments = null;
		int lastRow = rows.Size() - 1;
		// With no rows, grid[0] would not exist.
		if (grid == null || lastRow < 0) {
			return null;
		}
		for (int c = 0; c < columns; c++) {
			if (grid[0][c] == null) {
				segments = AddSegment(segments, tableEdges, 0, colX[c], rowTops[0], colX[c + 1] - colX[c], true);
			}
			if (grid[lastRow][c] == null) {
				segments = AddSegment(segments, tableEdges, 2, colX[c], gridBottom, colX[c + 1] - colX[c], true);
			}
		}
		for (int r = 0; r <= lastRow; r++) {
			if (grid[r][0] == null) {
				segments = AddSegment(segments, tableEdges, 3, colX[0], rowTops[r], rowHeights[r], false);
			}
			if (grid[r][columns - 1] == null) {
				segments = AddSegment(segments, tableEdges, 1, colX[columns], rowTops[r], rowHeights[r], false);
			}
		}
		return segments;
	}

	/// <summary>
	/// Top and left border segments of cells that border an empty grid slot
	/// and have no border of their own on that side.
	/// </summary>
	private static RallaLix.Java.Util.List<BorderSegment> InnerGapSegments(RallaLix.Java.Util.List<BorderSegment> segments, int columns, BlockBox[][] grid, RallaLix.Java.Util.Map<BlockBox, OwnEdges> ownEdges, float[] colX, float[] rowTops, float[] rowHeights) {
		if (grid == null) {
			return segments;
		}
		for (int r = 0; r < grid.Length; r++) {
			for (int c = 0; c < columns; c++) {
				BlockBox cell = grid[r][c];
				if (cell != null) {
					OwnEdges edges = ownEdges.Get(cell);
					if (edges != null) {
						// The segment is drawn only on the cell's own first row or column, and
						// only where the cell has no border there.
						if (r > 0 && cell.rowIndex == r && grid[r - 1][c] == null && cell.border.top <= 0f) {
							segments = AddSegment(segments, edges, 0, colX[c], rowTops[r], colX[c + 1] - colX[c], true);
						}
						if (c > 0 && cell.columnIndex == c && grid[r][c - 1] == null && cell.border.left <= 0f) {
							segments = AddSegment(segments, edges, 3, colX[c], rowTops[r], rowHeights[r], false);
						}
					}
				}
			}
		}
		return segments;
	}

	/// <summary>
	/// Appends a segment for edge <paramref name="side"/> centred on the
	/// given line when that edge is visible.
	/// </summary>
	private static RallaLix.Java.Util.List<BorderSegment> AddSegment(RallaLix.Java.Util.List<BorderSegment> segments, OwnEdges edges, int side, float x, float y, float length, bool horizontal) {
		float width = edges.width[side];
		string style = edges.style[side];
		if (width <= 0f || style == null || JString.Equals(style, baa.bgq.jB()) || JString.Equals(style, baa.bgq.KM()) || edges.color[side] is null) {
			return segments;
		}
		RallaLix.Awt.Rectangle2D.Float rect = horizontal ? new RallaLix.Awt.Rectangle2D.Float(x, y - width / 2f, length, width) : new RallaLix.Awt.Rectangle2D.Float(x - width / 2f, y, width, length);
		if (segments == null) {
			segments = new RallaLix.Java.Util.ArrayList<BorderSegment>(4);
		}
		segments.Add(new BorderSegment(rect, style, edges.color[side]));
		return segments;
	}

	/// <summary>Half of the collapsed border on the cell's left.</summary>
	private static float CollapsedLeftInset(BlockBox cell, BlockBox[][] grid) {
		if (cell.border.left > 0f) {
			return cell.border.left / 2f;
		}
		if (cell.columnIndex > 0) {
			BlockBox left = NeighbourAt(grid, cell.rowIndex, cell.columnIndex - 1, cell);
			if (left != null) {
				return left.border.right / 2f;
			}
		}
		return 0f;
	}

	/// <summary>Half of the collapsed border on the cell's right.</summary>
	private static float CollapsedRightInset(BlockBox cell, BlockBox table, BlockBox[][] grid) {
		float width = cell.border.right;
		int next = cell.columnIndex + JMath.Max(1, cell.colSpan);
		// The column count is read from the grid, which assumes every grid row has the same
		// length.
		int columns = grid.Length != 0 ? grid[0].Length : 0;
		if (next >= columns) {
			width = JMath.Max(width, table.border.right);
		} else {
			BlockBox neighbour = NeighbourAt(grid, cell.rowIndex, next, cell);
			if (neighbour != null) {
				width = JMath.Max(width, BorderWidth(neighbour, baa.bgq.mb()));
			}
		}
		return width / 2f;
	}

	/// <summary>Half of the collapsed border above the cell.</summary>
	private static float CollapsedTopInset(BlockBox cell, BlockBox[][] grid) {
		if (cell.border.top > 0f) {
			return cell.border.top / 2f;
		}
		if (cell.rowIndex > 0) {
			BlockBox above = NeighbourAt(grid, cell.rowIndex - 1, cell.columnIndex, cell);
			if (above != null) {
				return above.border.bottom / 2f;
			}
		}
		return 0f;
	}

	/// <summary>The row × column grid with every slot pointing at the cell covering it.</summary>
	private static BlockBox[][] BuildGrid(RallaLix.Java.Util.List<Row> rows, int columns) {
		BlockBox[][] grid = JArray.Array2<BlockBox>(rows.Size(), columns);
		for (int r = 0; r < rows.Size(); r++) {
			Row row = rows.Get(r);
			for (int c = 0; c < row.cells.Size(); c++) {
				BlockBox cell = row.cells.Get(c);
				int first = JMath.Min(columns - 1, cell.columnIndex);
				int end = JMath.Min(columns, first + JMath.Max(1, cell.colSpan));
				int top = cell.rowIndex;
				for (int bottom = JMath.Min(rows.Size(), top + JMath.Max(1, cell.rowSpan)), y = top; y < bottom; y++) {
					for (int x = first; x < end; x++) {
						grid[y][x] = cell;
					}
				}
			}
		}
		return grid;
	}

	/// <summary>The cell at a grid slot, or null when outside the grid or the slot belongs to <paramref name="self"/>.</summary>
	private static BlockBox NeighbourAt(BlockBox[][] grid, int row, int col, BlockBox self) {
		if (grid == null || row < 0 || row >= grid.Length || col < 0 || col >= grid[row].Length) {
			return null;
		}
		BlockBox found = grid[row][col];
		if (found != self) {
			return found;
		}
		return null;
	}

	/// <summary>
	/// Gives <paramref name="target"/> the border of <paramref name="source"/>
	/// (width, style and color) on the shared edge when it is wider than the
	/// target's own.
	/// </summary>
	private static void AdoptWiderBorder(BlockBox target, string targetSide, BlockBox source, string sourceSide) {
		if (target == null) {
			return;
		}
		float current = target.border.Get(targetSide);
		float incoming = source.border.Get(sourceSide);
		if (incoming <= current) {
			return;
		}
		target.WritableBorder().Set(targetSide, incoming);
		CssValue color = source.style.Get(baa.bgq.aho() + sourceSide + baa.bgq.ahp());
		if (color != null) {
			target.style.Put(baa.bgq.aho() + targetSide + baa.bgq.ahp(), color);
		}
		CssValue borderStyle = source.style.Get(baa.bgq.aho() + sourceSide + baa.bgq.ahP());
		if (borderStyle != null) {
			target.style.Put(baa.bgq.aho() + targetSide + baa.bgq.ahP(), borderStyle);
		}
		target.style.Put(baa.bgq.aho() + targetSide + baa.bgq.ajT(), CssValue.Px(incoming));
	}

	/// <summary>Vertical border space a cell takes inside its slot.</summary>
	private static float VerticalBorderExtent(BlockBox cell, bool collapse, BlockBox[][] grid) {
		if (!collapse) {
			return cell.border.Vertical();
		}
		// The bottom border counts only half, because the other half is shared with the cell
		// below.
		return CollapsedTopInset(cell, grid) + cell.border.bottom / 2f;
	}

	/// <summary>
	/// Grows a cell to the height of the rows it spans and moves its content
	/// down according to its vertical alignment.
	/// </summary>
	/// <param name="cell">laid-out cell</param>
	/// <param name="rowsHeight">height of the rows the cell spans</param>
	/// <param name="collapse">true in the collapsing border model</param>
	/// <param name="grid">cell grid, or null</param>
	private void StretchCell(BlockBox cell, float rowsHeight, bool collapse, BlockBox[][] grid) {
		float borders = VerticalBorderExtent(cell, collapse, grid);
		float target = JMath.Max(0f, rowsHeight - cell.padding.Vertical() - borders);
		// scrollHeight is the content height recorded in LayoutCell; a height of 0 or less falls
		// back to the box height.
		float contentHeight = cell.scrollHeight > 0f ? cell.scrollHeight : cell.height;
		cell.height = JMath.Max(cell.height, target);
		string align = cell.style.Keyword(baa.bgq.ahO());
		float slack = cell.height - contentHeight;
		if (cell.verticalGlyphs != null && WritingMode.IsVertical(cell.style)) {
			AlignVerticalGlyphs(cell, slack, align);
			return;
		}
		float shift = 0f;
		if (JString.Equals(align, baa.bgq.Kt())) {
			shift = slack / 2f;
		} else if (JString.Equals(align, baa.bgq.Mn())) {
			shift = slack;
		}
		if (shift > 0f) {
			// Only the content is moved down; the cell box itself keeps its place.
			for (int i = 0; i < cell.children.Size(); i++) {
				cell.children.Get(i).Translate(0f, shift);
			}
			for (int i = 0; i < cell.lines.Size(); i++) {
				LineBox line = cell.lines.Get(i);
				line.y += shift;
				for (int j = 0; j < line.fragments.Size(); j++) {
					line.fragments.Get(j).y += shift;
				}
			}
		}
	}

	/// <summary>
	/// Aligns the glyphs of a cell with vertical writing: along the column by
	/// the physical alignment, and across the columns by the vertical-align
	/// keyword.
	/// </summary>
	private static void AlignVerticalGlyphs(BlockBox cell, float slack, string align) {
		int alignment = VerticalTextLayout.PhysicalAlignment(cell.style);
		float dy;
		// A non-positive slack gives no vertical shift, and !(x <= 0) also treats NaN as no shift.
		if (!(slack <= 0f)) {
			switch (alignment) {
			case 2:
				dy = slack;
				break;
			case 1:
				dy = slack / 2f;
				break;
			default:
				dy = 0f;
				break;
			}
		} else {
			dy = 0f;
		}
		float minX = float.MaxValue;
		float maxX = float.MinValue;
		float dx;
		for (int i = 0; i < cell.verticalGlyphs.Size(); i++) {
			VerticalGlyph glyph = cell.verticalGlyphs.Get(i);
			minX = JMath.Min(minX, glyph.x);
			maxX = JMath.Max(maxX, glyph.x + glyph.cellWidth);
		}
		dx = 0f;
		// minX > maxX means there are no glyphs, so nothing is moved across.
		if (minX <= maxX) {
			bool rightToLeft = WritingMode.IsVerticalRL(cell.style);
			float room = rightToLeft ? minX - cell.x : cell.x + cell.width - maxX;
			if (room > 0f) {
				float offset = JString.Equals(align, baa.bgq.Kt()) ? room / 2f : JString.Equals(align, baa.bgq.Mn()) ? room : 0f;
				dx = rightToLeft ? -offset : offset;
			}
		}
		if (dx == 0f && dy == 0f) {
			return;
		}
		for (int i = 0; i < cell.verticalGlyphs.Size(); i++) {
			VerticalGlyph glyph = cell.verticalGlyphs.Get(i);
			glyph.x += dx;
			glyph.y += dy;
			if (glyph.atom != null) {
				glyph.atom.Translate(dx, dy);
			}
		}
	}

	/// <summary>
	/// Lays out only the captions of a table without rows and returns their
	/// total height.
	/// </summary>
	private float LayoutCaptionsOnly(BlockBox table) {
		float above = this.LayoutCaptions(table, table.y, true);
		return above + this.LayoutCaptions(table, table.y + above, false);
	}

	/// <summary>
	/// Lays out the captions on one side of the table (above unless the
	/// caption side is bottom) across the table's border-box width, and
	/// returns the height they take.
	/// </summary>
	/// <param name="table">table whose captions are laid out</param>
	/// <param name="y">y at which the captions start, before the table's edges are taken into account</param>
	/// <param name="top">true for the captions above the table</param>
	private float LayoutCaptions(BlockBox table, float y, bool top) {
		float left = table.x - table.border.left - table.padding.left;
		float width = table.width + table.border.Horizontal() + table.padding.Horizontal();
		y += top ? -(table.border.top + table.padding.top) : table.padding.bottom + table.border.bottom;
		float used = 0f;
		for (int i = 0; i < table.children.Size(); i++) {
			Box child = table.children.Get(i);
			if (child is BlockBox caption && caption.kind == BlockBox.Kind.TABLE_CAPTION) {
				// A caption belongs to the top set unless its caption side is the bottom keyword.
				if (!caption.style.Is_(baa.bgq.ajU(), baa.bgq.Mn()) == top) {
					blockLayout.ComputeEdges(caption, width);
					blockLayout.ResolveWidth(caption, width, width);
					caption.x = left + caption.margin.left + caption.border.left + caption.padding.left;
					caption.y = y + used + caption.margin.top + caption.border.top + caption.padding.top;
					float contentHeight = blockLayout.LayoutContents(caption, null, -1f);
					blockLayout.ApplyHeight(caption, contentHeight, -1f);
					used += caption.MarginHeight();
				}
			}
		}
		return used;
	}

	/// <summary>
	/// Final column widths for the width <paramref name="available"/> to the
	/// columns: the fixed algorithm for a table with a definite width and
	/// fixed layout, otherwise the automatic algorithm (on the compact set
	/// of used columns when some grid columns hold no cell start).
	/// </summary>
	private float[] ColumnWidths(BlockBox table, RallaLix.Java.Util.List<Row> rows, int columns, float[] mins, float[] maxes, float available) {
		bool definiteWidth = ComputedStyle.IsDefinite(table.style.Get(baa.bgq.jX()));
		// Fixed layout applies only when the table's width is definite; otherwise the automatic
		// algorithm is used.
		bool fixedLayout = definiteWidth && table.style.Is_(baa.bgq.apV(), baa.bgq.aap());
		float[] percents = new float[columns];
		float[] hints = new float[columns];
		RallaLix.Java.Util.Arrays.Fill(hints, -1f);
		bool[] hinted = new bool[columns];
		available = JMath.Max(available, 0f);
		this.CollectHints(table, rows, columns, percents, hints, hinted, mins, maxes, available, fixedLayout);
		if (fixedLayout) {
			return this.FixedColumnWidths(columns, mins, percents, hints, available);
		}
		float minSum = 0f;
		int[] visible;
		for (int c = 0; c < columns; c++) {
			minSum += mins[c];
		}
		// The automatic algorithm never targets less than the sum of the minimums.
		available = JMath.Max(available, minSum);
		visible = VisibleColumns(rows, columns, hinted);
		if (visible != null) {
			return this.CompactColumnWidths(visible, columns, mins, maxes, percents, hints, hinted, available, definiteWidth);
		}
		return this.AutoColumnWidths(columns, mins, maxes, percents, hints, hinted, available, definiteWidth);
	}

	/// <summary>
	/// Indexes of the columns where a cell starts or a pixel hint is set.
	/// Returns null when all columns are used, none is, or the first one is not.
	/// </summary>
	private static int[] VisibleColumns(RallaLix.Java.Util.List<Row> rows, int columns, bool[] hinted) {
		bool[] used = (bool[]) hinted.Clone();
		int count;
		int[] visible;
		foreach (Row row in rows) {
			foreach (BlockBox cell in row.cells) {
				if (cell.columnIndex >= 0 && cell.columnIndex < columns) {
					used[cell.columnIndex] = true;
				}
			}
		}
		count = 0;
		foreach (bool flag in used) {
			if (flag) {
				count++;
			}
		}
		// A table with no gaps, or one whose first column is empty, is sized on the full grid.
		if (count == columns || count == 0 || !used[0]) {
			return null;
		}
		visible = new int[count];
		int next = 0;
		for (int c = 0; c < columns; c++) {
			if (used[c]) {
				visible[next++] = c;
			}
		}
		return visible;
	}

	/// <summary>
	/// Merges every unused column into the visible column before it, sizes
	/// the visible columns with the automatic algorithm, and maps the result
	/// back onto the full grid (unused columns get zero width).
	/// </summary>
	private float[] CompactColumnWidths(int[] visible, int columns, float[] mins, float[] maxes, float[] percents, float[] hints, bool[] hinted, float width, bool definiteWidth) {
		int count = visible.Length;
		float[] compactMins = new float[count];
		float[] compactMaxes = new float[count];
		float[] compactPercents = new float[count];
		float[] compactHints = new float[count];
		// v starts at -1 and only advances on a visible column, so this loop relies on column 0
		// being visible (VisibleColumns returns null otherwise); an unused column is then folded
		// into the last visible column before it.
		bool[] compactHinted = new bool[count];
		int v = -1;
		float[] compactWidths, widths;
		for (int c = 0; c < columns; c++) {
			if (v + 1 < count && visible[v + 1] == c) {
				v++;
				compactHints[v] = hints[c];
				compactHinted[v] = hinted[c];
			} else if (hints[c] > 0f) {
				// An unused column's pixel hint is added to its visible column; a visible column
				// without a hint (-1) is first raised to 0 so the sum is not reduced by the
				// marker. With hints 50 and -1 on an unused column, for example, the merged hint
				// stays 50.
				compactHints[v] = JMath.Max(0f, compactHints[v]) + hints[c];
			}
			compactMins[v] += mins[c];
			compactMaxes[v] += maxes[c];
			compactPercents[v] += percents[c];
		}
		compactWidths = this.AutoColumnWidths(count, compactMins, compactMaxes, compactPercents, compactHints, compactHinted, width, definiteWidth);
		widths = new float[columns];
		for (int i = 0; i < count; i++) {
			widths[visible[i]] = compactWidths[i];
		}
		return widths;
	}

	/// <summary>
	/// Gathers per-column width hints from <c>&lt;col&gt;</c>/<c>&lt;colgroup&gt;</c>
	/// boxes, single-column cells and then spanning cells. Percentages go to
	/// <paramref name="percents"/>, pixel widths to <paramref name="hints"/>.
	/// With fixed layout only the first two rows are read.
	/// </summary>
	private void CollectHints(BlockBox table, RallaLix.Java.Util.List<Row> rows, int columns, float[] percents, float[] hints, bool[] hinted, float[] mins, float[] maxes, float available, bool fixedLayout) {
		bool rightToLeft = IsRightToLeft(table);
		int column = 0;
		RallaLix.Java.Util.List<BlockBox> spanning;
		for (int i = 0; i < table.children.Size() && column < columns; i++) {
			Box child = table.children.Get(i);
			if (child is BlockBox) {
				BlockBox colBox = (BlockBox) child;
				if (colBox.kind == BlockBox.Kind.TABLE_COLUMN_GROUP) {
					for (int j = 0; j < colBox.children.Size() && column < columns; j++) {
						Box member = colBox.children.Get(j);
						if (member is BlockBox) {
							column = this.ApplyColumnHint((BlockBox) member, column, columns, percents, hints, hinted, rightToLeft);
						}
					}
				} else if (colBox.kind == BlockBox.Kind.TABLE_COLUMN) {
					column = this.ApplyColumnHint(colBox, column, columns, percents, hints, hinted, rightToLeft);
				}
			}
		}
		for (int r = 0; r < rows.Size(); r++) {
			Row row = rows.Get(r);
			for (int c = 0; c < row.cells.Size(); c++) {
				BlockBox cell = row.cells.Get(c);
				if (JMath.Max(1, cell.colSpan) == 1) {
					int col = JMath.Min(columns - 1, cell.columnIndex);
					if (col >= 0) {
						CssValue width = cell.style.Get(baa.bgq.jX());
						if (width is CssValue.Length) {
							CssValue.Length length = (CssValue.Length) width;
							if (length.IsPercentage()) {
								percents[col] = JMath.Max(percents[col], length.value);
							} else if (hints[col] < 0f) {
								// A pixel hint from a cell is raised by its padding and borders so
								// that it compares with content widths; the first hint for a
								// column wins.
								hints[col] = length.Px() + CellHorizontalExtras(cell, row, columns, table);
								hinted[col] = true;
							}
						}
					}
				}
			}
			// In fixed layout only rows 0 and 1 give hints, because the loop breaks after row 1.
			if (fixedLayout && r > 0) {
				break;
			}
		}
		spanning = new RallaLix.Java.Util.ArrayList<BlockBox>();
		for (int r = 0; r < rows.Size(); r++) {
			Row row = rows.Get(r);
			for (int c = 0; c < row.cells.Size(); c++) {
				if (JMath.Max(1, row.cells.Get(c).colSpan) > 1) {
					spanning.Add(row.cells.Get(c));
				}
			}
			if (fixedLayout && r > 0) {
				break;
			}
		}
		SortBySpan(spanning);
		for (int s = 0; s < spanning.Size(); s++) {
			BlockBox cell = spanning.Get(s);
			int colSpan = JMath.Max(1, cell.colSpan);
			CssValue width = cell.style.Get(baa.bgq.jX());
			if (width is CssValue.Length) {
				CssValue.Length length = (CssValue.Length) width;
				int first = JMath.Max(0, JMath.Min(columns - 1, cell.columnIndex));
				int end = JMath.Min(columns, first + colSpan);
				float claimed;
				int open;
				float remaining, share, openMaxes;
				if (length.IsPercentage()) {
					bool anyHinted = false;
					for (int c = first; c < end; c++) {
						if (hints[c] >= 0f) {
							anyHinted = true;
							break;
						}
					}
					if (anyHinted) {
						float[] bases = new float[end - first];
						float baseSum = 0f;
						for (int c = first; c < end; c++) {
							bases[c - first] = hints[c] >= 0f ? hints[c] : maxes[c];
							baseSum += bases[c - first];
						}
						// Without an available width, or without a positive base, a spanning
						// percentage gives no hint at all.
						if (!(available > 0f) || !(baseSum > 0f)) {
							continue;
						}
						float target = length.value / 100f * available;
						for (int c = first; c < end; c++) {
							// A percentage spanning cell over pixel-hinted columns raises the
							// preferred widths in proportion to those bases instead of writing
							// percentages.
							maxes[c] = JMath.Max(maxes[c], bases[c - first] / baseSum * target);
						}
						continue;
					}
				}
				claimed = 0f;
				open = 0;
				for (int c = first; c < end; c++) {
					bool settled = percents[c] > 0f || hints[c] >= 0f;
					if (length.IsPercentage()) {
						if (percents[c] > 0f) {
							claimed += percents[c];
						} else if (!settled) {
							open++;
						}
					} else if (hints[c] >= 0f) {
						claimed += hints[c];
					} else if (!settled) {
						open++;
					}
				}
				if (open != 0) {
					remaining = JMath.Max(0f, length.IsPercentage() ? length.value - claimed : length.Px() - claimed);
					share = remaining / open;
					openMaxes = 0f;
					for (int c = first; c < end; c++) {
						if (!(percents[c] > 0f) && !(hints[c] >= 0f)) {
							openMaxes += maxes[c];
						}
					}
					for (int c = first; c < end; c++) {
						if (!(percents[c] > 0f || hints[c] >= 0f)) {
							if (length.IsPercentage()) {
								// The remaining percentage is split by preferred width. With 40%
								// remaining over open columns that prefer 100 and 300 px, they get
								// 10% and 30%.
								percents[c] = openMaxes > 0f ? remaining * maxes[c] / openMaxes : share;
							} else {
								hints[c] = share;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Applies the width of one <c>&lt;col&gt;</c> or <c>&lt;colgroup&gt;</c>
	/// box to as many columns as its span, starting at column
	/// <paramref name="index"/>; returns the next column index.
	/// </summary>
	private int ApplyColumnHint(BlockBox column, int index, int columns, float[] percents, float[] hints, bool[] hinted, bool rightToLeft) {
		int span = 1;
		if (column.element != null) {
			try {
				// The span attribute is clamped to the range 1..1000; a value that does not parse
				// counts as 1.
				span = JMath.Max(1, JMath.Min(1000, JInteger.ParseInt(JString.Trim(column.element.GetAttribute(baa.bgq.aPN(), baa.bgq.lO())))));
			} catch (RallaLix.Java.Lang.NumberFormatException) {
				span = 1;
			}
		}
		CssValue width = column.style == null ? null : column.style.Get(baa.bgq.jX());
		for (int i = 0; i < span && index < columns; i++, index++) {
			// In a right-to-left table, col elements fill columns from the right.
			int target = rightToLeft ? columns - 1 - index : index;
			if (width is CssValue.Length) {
				CssValue.Length length = (CssValue.Length) width;
				if (length.IsPercentage()) {
					percents[target] = JMath.Max(percents[target], length.value);
				} else if (hints[target] < 0f) {
					hints[target] = length.Px();
					hinted[target] = true;
				}
			}
		}
		return index;
	}

	/// <summary>
	/// Fixed table layout: percentage and pixel columns take their widths,
	/// the remaining width is shared evenly by the other columns (or, with
	/// none, all columns are scaled to the width); no column gets narrower
	/// than its minimum.
	/// </summary>
	/// <param name="columns">number of columns</param>
	/// <param name="mins">minimum column widths</param>
	/// <param name="percents">percentages (0 = none)</param>
	/// <param name="hints">pixel widths (negative = none)</param>
	/// <param name="width">target table width</param>
	private float[] FixedColumnWidths(int columns, float[] mins, float[] percents, float[] hints, float width) {
		float[] widths = new float[columns];
		float assigned = 0f;
		int unset = 0;
		float rest;
		for (int c = 0; c < columns; c++) {
			if (percents[c] > 0f) {
				widths[c] = percents[c] / 100f * width;
			} else if (hints[c] >= 0f) {
				widths[c] = hints[c];
			} else {
				widths[c] = -1f;
				unset++;
			}
			if (widths[c] > 0f) {
				assigned += widths[c];
			}
		}
		rest = JMath.Max(0f, width - assigned);
		if (unset > 0) {
			for (int c = 0; c < columns; c++) {
				if (widths[c] < 0f) {
					// Columns with no width share the leftover evenly; widths beyond the target
					// leave them at 0 and then at their minimum.
					widths[c] = rest / unset;
				}
			}
		} else if (rest > 0f && assigned > 0f) {
			// When every column is set and the total falls short, all columns are scaled up to
			// fill the width.
			float scale = width / assigned;
			for (int c = 0; c < columns; c++) {
				widths[c] *= scale;
			}
		} else {
			for (int c = 0; c < columns; c++) {
				if (widths[c] < 0f) {
					widths[c] = 0f;
				}
			}
		}
		for (int c = 0; c < columns; c++) {
			widths[c] = JMath.Max(widths[c], mins[c]);
		}
		return ClampToWidth(widths, mins, width, columns);
	}

	/// <summary>
	/// Automatic table layout. Percentage columns take their share of the
	/// width first (at least their minimum). The other columns then get the
	/// rest: their minimum widths when it is not more than those; their
	/// preferred widths plus a share of any surplus when it covers those;
	/// otherwise a width between minimum and preferred, where columns
	/// without a pixel hint give up width before hinted ones.
	/// </summary>
	/// <param name="columns">number of columns</param>
	/// <param name="mins">minimum column widths</param>
	/// <param name="maxes">preferred column widths; raised to pixel hints in place</param>
	/// <param name="percents">percentages (0 = none)</param>
	/// <param name="hints">pixel widths (negative = none)</param>
	/// <param name="hinted">true where a pixel width hint was given</param>
	/// <param name="width">target table width</param>
	/// <param name="definiteWidth">true when the table has a definite width</param>
	private float[] AutoColumnWidths(int columns, float[] mins, float[] maxes, float[] percents, float[] hints, bool[] hinted, float width, bool definiteWidth) {
		float[] widths = new float[columns];
		bool[] isPercent = new bool[columns];
		float percentSum = 0f;
		int unhinted = 0;
		float percentWidth, rest, restMin, restMax;
		int restCount;
		for (int c = 0; c < columns; c++) {
			if (percents[c] > 0f) {
				isPercent[c] = true;
				percentSum += percents[c];
			} else if (hints[c] >= 0f) {
				maxes[c] = JMath.Max(maxes[c], JMath.Max(mins[c], hints[c]));
			} else {
				unhinted++;
			}
		}
		percentWidth = 0f;
		if (percentSum > 0f) {
			float remaining = 100f;
			for (int c = 0; c < columns; c++) {
				if (isPercent[c]) {
					float take = JMath.Max(0f, JMath.Min(percents[c], remaining));
					remaining -= take;
					// Percentages are consumed in column order and capped at what is left of 100;
					// a column never falls below its minimum.
					widths[c] = JMath.Max(mins[c], take / 100f * width);
					percentWidth += widths[c];
				}
			}
		}
		rest = JMath.Max(0f, width - percentWidth);
		restMin = 0f;
		restMax = 0f;
		restCount = 0;
		for (int c = 0; c < columns; c++) {
			if (!isPercent[c]) {
				restMin += mins[c];
				restMax += maxes[c];
				restCount++;
			}
		}
		if (restCount > 0) {
			if (rest <= restMin) {
				for (int c = 0; c < columns; c++) {
					if (!isPercent[c]) {
						widths[c] = mins[c];
					}
				}
			} else if (rest >= restMax) {
				float unhintedMax = 0f;
				float unsetMax;
				int unsetCount;
				float surplus;
				for (int c = 0; c < columns; c++) {
					if (!isPercent[c] && unhinted > 0 && hints[c] < 0f) {
						unhintedMax += maxes[c];
					}
				}
				unsetMax = 0f;
				unsetCount = 0;
				if (unhinted == 0) {
					for (int c = 0; c < columns; c++) {
						if (!isPercent[c] && !hinted[c]) {
							unsetMax += maxes[c];
							unsetCount++;
						}
					}
				}
				// Surplus width is given out only when the table has a definite width or a
				// percentage column; otherwise the columns stay at their preferred widths.
				surplus = definiteWidth || percentSum > 0f ? rest - restMax : 0f;
				for (int c = 0; c < columns; c++) {
					if (!isPercent[c]) {
						float weight;
						// Pixel-hinted columns get no surplus while unhinted columns exist.
						if (unhinted > 0 && hints[c] >= 0f) {
							weight = 0f;
						} else if (unhinted > 0) {
							weight = unhintedMax > 0f ? maxes[c] / unhintedMax : 1f / unhinted;
						} else if (unsetCount > 0 && unsetCount < restCount) {
							weight = hinted[c] ? 0f : unsetMax > 0f ? maxes[c] / unsetMax : 1f / unsetCount;
						} else {
							weight = 1f / restCount;
						}
						widths[c] = maxes[c] + surplus * weight;
					}
				}
			} else if (unhinted == restCount) {
				float extra = rest - restMin;
				float range = restMax - restMin;
				for (int c = 0; c < columns; c++) {
					if (!isPercent[c]) {
						// Each column gets a share of the space above the minimums in proportion
						// to its own range. With minimums 10 and 20, preferred widths 50 and 40,
						// and a rest of 60, the extra of 30 is split 20:10, giving 30 and 30.
						float share = range > 0f ? (maxes[c] - mins[c]) / range : 1f / restCount;
						widths[c] = mins[c] + extra * share;
					}
				}
			} else if (unhinted == 0) {
				float hintedMin = 0f;
				float hintedMax = 0f;
				float freeMin = 0f;
				float freeMax = 0f;
				int hintedCount = 0;
				int freeCount = 0;
				float excess, freeRange, freeCut, hintedCut, hintedRange;
				for (int c = 0; c < columns; c++) {
					if (!isPercent[c]) {
						if (hinted[c]) {
							hintedMin += mins[c];
							hintedMax += maxes[c];
							hintedCount++;
						} else {
							freeMin += mins[c];
							freeMax += maxes[c];
							freeCount++;
						}
					}
				}
				excess = restMax - rest;
				freeRange = freeMax - freeMin;
				// Columns without a hint shrink first, and only by up to their own range; the
				// hinted columns take whatever is left.
				freeCut = JMath.Min(JMath.Max(0f, excess), freeRange);
				for (int c = 0; c < columns; c++) {
					if (!isPercent[c] && !hinted[c]) {
						float slack = maxes[c] - mins[c];
						float cut = freeRange > 0f ? freeCut * slack / freeRange : freeCount > 0 ? freeCut / freeCount : 0f;
						widths[c] = maxes[c] - cut;
					}
				}
				hintedCut = excess - freeCut;
				hintedRange = hintedMax - hintedMin;
				for (int c = 0; c < columns; c++) {
					if (!isPercent[c] && hinted[c]) {
						if (hintedCut <= 0f) {
							widths[c] = maxes[c];
						} else {
							float slack = maxes[c] - mins[c];
							float cut = hintedRange > 0f ? hintedCut * slack / hintedRange : hintedCount > 0 ? hintedCut / hintedCount : 0f;
							widths[c] = maxes[c] - cut;
						}
					}
				}
			} else {
				float left = rest;
				bool[] placed = new bool[columns];
				float otherMin, otherMax, extra, range;
				for (int c = 0; c < columns; c++) {
					if (!isPercent[c] && hints[c] >= 0f) {
						// Hinted columns are filled first, in column order, and never beyond their
						// preferred widths; the others take what remains.
						float take = JMath.Min(maxes[c], JMath.Max(0f, left));
						widths[c] = take;
						left -= take;
						placed[c] = true;
					}
				}
				otherMin = 0f;
				otherMax = 0f;
				for (int c = 0; c < columns; c++) {
					if (!isPercent[c] && !placed[c]) {
						otherMin += mins[c];
						otherMax += maxes[c];
					}
				}
				extra = JMath.Max(0f, left - otherMin);
				range = otherMax - otherMin;
				for (int c = 0; c < columns; c++) {
					if (!isPercent[c] && !placed[c]) {
						float share = range > 0f ? (maxes[c] - mins[c]) / range : 1f / unhinted;
						widths[c] = mins[c] + extra * share;
					}
				}
			}
		} else if (definiteWidth || percentSum > 0f) {
			float used = percentWidth;
			if (used < width && used > 0f) {
				// With no columns outside the percentage set, the unused width is spread evenly
				// over all columns.
				float add = (width - used) / columns;
				for (int c = 0; c < columns; c++) {
					widths[c] += add;
				}
			}
		}
		return ClampToWidth(widths, mins, width, columns);
	}

	/// <summary>
	/// Shrinks columns toward their minimum widths, proportionally to the
	/// room above the minimum, until the table fits
	/// <paramref name="width"/>; if even the minimum widths do not fit, the
	/// columns get their minimum widths.
	/// </summary>
	/// <param name="widths">the column sizes; modified</param>
	/// <param name="mins">the minimum column sizes</param>
	/// <param name="width">the target width</param>
	/// <param name="columns">the number of columns</param>
	private static float[] ClampToWidth(float[] widths, float[] mins, float width, int columns) {
		float total = 0f;
		float minTotal = 0f;
		for (int c = 0; c < columns; c++) {
			widths[c] = JMath.Max(0f, widths[c]);
			total += widths[c];
			minTotal += mins[c];
		}
		// A zero or negative width means there is no constraint, and a total within 0.01 counts as
		// fitting.
		if (width <= 0f || total <= width + 0.01f) {
			return widths;
		}
		if (minTotal <= width) {
			float room = total - minTotal;
			float allowed = width - minTotal;
			float scale = room > 0f ? allowed / room : 0f;
			for (int c = 0; c < columns; c++) {
				// Only the part above each minimum is scaled. With widths 50 and 30, minimums 10
				// and 10, and a target of 60, the scale is 40/60, giving 36.7 and 23.3.
				widths[c] = mins[c] + JMath.Max(0f, widths[c] - mins[c]) * scale;
			}
			return widths;
		}
		for (int c = 0; c < columns; c++) {
			widths[c] = mins[c];
		}
		return widths;
	}

	/// <summary>
	/// A box's own border widths, styles and colors in top, right, bottom,
	/// left order, captured before the collapsing border model changes them.
	/// </summary>
	public sealed class OwnEdges {
		public readonly float[] width;
		public readonly string[] style;
		public readonly RallaLix.Awt.Color[] color;

		public OwnEdges() {
			width = new float[4];
			style = new string[4];
			color = new RallaLix.Awt.Color[4];
		}
	}

	/// <summary>Orders cells by ascending column span.</summary>
	public sealed class ColSpanComparator : RallaLix.Java.Util.Comparator<BlockBox> {
		public ColSpanComparator() {
		}

		public int Compare(BlockBox first, BlockBox second) {
			// Spans of 0 or less count as 1, so they sort together with single spans.
			return JInteger.Compare(JMath.Max(1, first.colSpan), JMath.Max(1, second.colSpan));
		}
	}
}
}
