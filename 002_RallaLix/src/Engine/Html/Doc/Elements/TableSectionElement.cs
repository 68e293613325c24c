/*
 * A table section, created by TableElement with a THEAD, TBODY or TFOOT tag. It inserts and
 * deletes TR rows by row index among its children, and keeps a lazily rebuilt cache of its row
 * children, in the same way that rows handle cells. The rowsDirty flag starts true and is set on
 * each insert or delete, and every read goes through UpdateRows first.
 */
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Parser;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Doc.Elements
{
    public sealed class TableSectionElement : TablePartElement
    {
        private ArrayList<TableRowElement> rows;
        private bool rowsDirty = true;

        public TableSectionElement(BranchElement parent, Style props,
                                   HtmlTag tag, CSSName disp, Document
                                           document, bool implicit_)
            : base(parent, props, tag, disp, document, implicit_)
        {
        }

        /// <summary>
        /// Places a new TR before the row currently at that row index, so index 0 puts it first.
        /// When the index matches no existing row, nothing is added and null is returned. The new
        /// row is marked as not implicit.
        /// </summary>
        public TableRowElement InsertRow(int index)
        {
            TableRowElement row = null;

            Vector<Element> kids = GetChildren();
            int numKids = kids.Size();
            int i = 0;
            int rowCount = 0;
            for (; i < numKids; i++)
            {
                Element e = kids.Get(i);
                if (e is TableRowElement)
                {
                    if (rowCount++ == index)
                    {
                        row = new TableRowElement(this, style,
                                HtmlConstants.TR, CSSName.TABLE_ROW, GetDocument(), false);
                        kids.Add(i, row);
                        rowsDirty = true;
                        break;
                    }
                }
            }

            UpdateRows();

            return row;
        }

        /// <summary>
        /// Removes the row child at that row index; an out-of-range index removes nothing.
        /// </summary>
        public void DeleteRow(int index)
        {
            Vector<Element> kids = GetChildren();
            int numKids = kids.Size();
            int i = 0;
            int rowCount = 0;
            for (; i < numKids; i++)
            {
                Element e = kids.Get(i);
                if (e is TableRowElement)
                {
                    if (rowCount++ == index)
                    {
                        kids.Remove(i);
                        rowsDirty = true;
                        break;
                    }
                }
            }
            UpdateRows();
        }

        public int NumRows()
        {
            UpdateRows();
            return rows.Size();
        }

        /// <summary>
        /// Returns the cached list itself, which TableRowElement.FindRows passes on to callers.
        /// </summary>
        protected internal ArrayList<TableRowElement> Rows()
        {
            UpdateRows();
            return rows;
        }

        /// <summary>
        /// Rebuilds only when dirty and clears the existing list, so earlier references see the new
        /// contents.
        /// </summary>
        private void UpdateRows()
        {
            if (!rowsDirty)
            {
                return;
            }

            if (rows == null)
            {
                rows = new ArrayList<TableRowElement>();
            }
            else
            {
                rows.Clear();
            }

            int numKids = GetChildCount();
            for (int i = 0; i < numKids; i++)
            {
                Element e = GetChildAt(i);
                if (e is TableRowElement)
                {
                    rows.Add((TableRowElement)e);
                }
            }
            rowsDirty = false;
        }
    }
}
