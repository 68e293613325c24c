/*
 * A table row that finds its table and its row list through its parent. It inserts and deletes
 * generated TD cells by cell index, and keeps a lazily rebuilt list of its cell children. The
 * cellsDirty flag starts true and is set after each insert or delete, and every read of the cells
 * goes through UpdateCells first. The page-break values are read from style once and cached, with
 * NONE used when an attribute is missing.
 */
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Parser;
using RallaLix.Java.Util;
using baa;

namespace RallaLix.Engine.Html.Doc.Elements
{
    public sealed class TableRowElement : TablePartElement
    {
        /// <summary>
        /// Holds only TableCellElement children, in child order, and is null until the first
        /// UpdateCells call.
        /// </summary>
        private ArrayList<TableCellElement> cells;
        /// <summary>
        /// True at first so the first read builds the list; within this class only InsertCell and
        /// DeleteCell set it again.
        /// </summary>
        private bool cellsDirty = true;
        private CSSValue pageBreakBefore;
        private CSSValue pageBreakAfter;

        public TableRowElement(BranchElement parent, Style props,
                               HtmlTag tag, CSSName disp, Document
                                       document, bool implicit_)
            : base(parent, props, tag, disp, document, implicit_)
        {
        }

        /// <summary>
        /// Returns the TableElement where this row belongs, or null.
        /// </summary>
        public static TableElement FindTable(TableRowElement row)
        {
            // Looks at most two levels up: the parent itself, or the parent of a section parent. A
            // tr in a tbody in a table returns the table, and a tr under any other kind of element
            // returns null.
            Element parent = row.GetParent();
            if (parent is TableElement)
            {
                return (TableElement)parent;
            }
            if (parent is TableSectionElement)
            {
                Element grandParent = ((TableSectionElement)parent).GetParent();
                if (grandParent is TableElement)
                {
                    return (TableElement)grandParent;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the list of rows in which this row lives.
        /// </summary>
        public static ArrayList<TableRowElement> FindRows(TableRowElement row)
        {
            // Returns the row list of the parent section or table, or null when the parent is
            // neither.
            Element parent = row.GetParent();
            if (parent is TableSectionElement)
            {
                return ((TableSectionElement)parent).Rows();
            }
            if (parent is TableElement)
            {
                return ((TableElement)parent).Rows();
            }
            return null;
        }

        /// <summary>
        /// Matches by reference and returns -1 when there is no table or the row isn't found.
        /// </summary>
        public int RowIndex()
        {
            TableElement table = FindTable(this);
            if (table == null)
            {
                return -1;
            }
            ArrayList<TableRowElement> rows = table.Rows();
            int numRows = rows.Size();
            for (int i = 0; i < numRows; i++)
            {
                if (rows.Get(i) == this)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Same search as RowIndex but over the parent's own rows, so numbering starts at 0 in each
        /// section.
        /// </summary>
        public int SectionRowIndex()
        {
            ArrayList<TableRowElement> rows = FindRows(this);
            if (rows == null)
            {
                return -1;
            }
            int numRows = rows.Size();
            for (int i = 0; i < numRows; i++)
            {
                if (rows.Get(i) == this)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Inserts a new implicit TD before the existing cell that has the given cell index,
        /// counting only cell children. With children text, td, td, index 1 puts the new cell at
        /// child position 2. When no cell has that index, nothing is added and null is returned.
        /// </summary>
        public TableCellElement InsertCell(int index)
        {
            TableCellElement cell = null;

            Vector<Element> kids = GetChildren();
            int numKids = kids.Size();
            int i = 0;
            int cellCount = 0;
            for (; i < numKids; i++)
            {
                Element e = kids.Get(i);
                if (e is TableCellElement)
                {
                    // The post-increment compares before counting, so index 0 matches the first
                    // cell.
                    if (cellCount++ == index)
                    {
                        cell = new TableCellElement(this, style,
                                HtmlConstants.TD, CSSName.TABLE_CELL, GetDocument(), true);
                        kids.Add(i, cell);
                        cellsDirty = true;
                        break;
                    }
                }
            }

            // Runs even when nothing was inserted, and the dirty flag makes that call a no-op.
            UpdateCells();

            return cell;
        }

        /// <summary>
        /// Removes the cell child that has the given cell index and leaves other children alone; an
        /// out-of-range index removes nothing.
        /// </summary>
        public void DeleteCell(int index)
        {
            Vector<Element> kids = GetChildren();
            int numKids = kids.Size();
            int i = 0;
            int cellCount = 0;
            for (; i < numKids; i++)
            {
                Element e = kids.Get(i);
                if (e is TableCellElement)
                {
                    if (cellCount++ == index)
                    {
                        kids.Remove(i);
                        cellsDirty = true;
                        break;
                    }
                }
            }
            UpdateCells();
        }

        public int NumCells()
        {
            UpdateCells();
            return cells.Size();
        }

        /// <summary>
        /// Returns this row's cached cell list itself, so a caller that changes it changes the
        /// cache.
        /// </summary>
        protected internal ArrayList<TableCellElement> Rows()
        {
            UpdateCells();
            return cells;
        }

        /// <summary>
        /// Clears and reuses the existing list, so a list returned earlier changes in place after a
        /// rebuild.
        /// </summary>
        private void UpdateCells()
        {
            if (!cellsDirty)
            {
                return;
            }

            if (cells == null)
            {
                cells = new ArrayList<TableCellElement>();
            }
            else
            {
                cells.Clear();
            }

            // Goes through GetChildCount and GetChildAt, keeping child order and skipping children
            // that aren't cells.
            int numKids = GetChildCount();
            for (int i = 0; i < numKids; i++)
            {
                Element e = GetChildAt(i);
                if (e is TableCellElement)
                {
                    cells.Add((TableCellElement)e);
                }
            }
            cellsDirty = false;
        }

        /// <summary>
        /// A missing attribute is cached as NONE, so later calls never read style again.
        /// </summary>
        public override CSSValue PageBreakBeforeObj()
        {
            if (pageBreakBefore == null)
            {
                pageBreakBefore = this.Style().GetAttribute(bgq.aks());
                if (pageBreakBefore == null)
                {
                    pageBreakBefore = CSSName.NONE;
                }
            }

            return pageBreakBefore;
        }

        /// <summary>
        /// Cached the same way as PageBreakBeforeObj, with NONE used for a missing attribute.
        /// </summary>
        public override CSSValue PageBreakAfterObj()
        {
            if (pageBreakAfter == null)
            {
                pageBreakAfter = this.Style().GetAttribute(bgq.akU());
                if (pageBreakAfter == null)
                {
                    pageBreakAfter = CSSName.NONE;
                }
            }
            return pageBreakAfter;
        }

        /// <summary>
        /// Rows always report no right-to-left content, whatever their cells hold.
        /// </summary>
        public override bool HasRtlContent()
        {
            return false;
        }
    }
}
