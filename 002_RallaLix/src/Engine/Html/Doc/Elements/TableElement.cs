using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Parser;
using RallaLix.Java.Util;
using baa;

namespace RallaLix.Engine.Html.Doc.Elements
{
    /// <summary>
    /// Table element that finds its caption and sections by scanning direct children only, so
    /// sections nested deeper are not seen.
    /// </summary>
    public sealed class TableElement : TablePartElement
    {
        // The "rules" attribute for tables. Determines the display of cell borders
        public enum TableRules
        {
            UnsetRules = 0,
            NoneRules = 1,
            GroupsRules = 2,
            RowsRules = 3,
            ColsRules = 4,
            AllRules = 5
        }

        public enum CellBorders
        {
            NoBorders = 0,
            SolidBorders = 1,
            InsetBorders = 2,
            SolidBordersColsOnly = 3,
            SolidBordersRowsOnly = 4
        }

        private bool borderOverride;
        private bool rowGrandparentHack;
        private TableRules? rules;

        public TableElement(BranchElement parent, Style props,
                            HtmlTag tag, CSSName disp, Document document, bool implicit_)
            : base(parent, props, tag, disp, document, implicit_)
        {
            borderOverride = false;
            rowGrandparentHack = false;
            rules = TableRules.UnsetRules;
        }

        /// <summary>
        /// Returns this table's current TableCaption, or null if none.
        /// </summary>
        public TableCaptionElement Caption()
        {
            // Returns the first caption child if there are several.
            Vector<Element> kids = GetChildren();
            int numKids = kids.Size();
            for (int c = 0; c < numKids; c++)
            {
                Element kid = kids.Get(c);
                if (kid is TableCaptionElement)
                {
                    return (TableCaptionElement)kid;
                }
            }

            return null;
        }

        /// <summary>
        /// Sets this table's TableCaption. This overrides any existing caption
        /// in the table. Supplying null removes the existing caption, if any.
        /// </summary>
        public void SetCaption(TableCaptionElement newCaption)
        {
            DeleteCaption();

            if (newCaption != null)
            {
                Vector<Element> kids = GetChildren();
                kids.Add(0, newCaption);
            }
        }

        /// <summary>
        /// Returns this table's TableSection that acts as its table header, or
        /// null if none.
        /// </summary>
        public TableSectionElement THead()
        {
            Vector<Element> kids = GetChildren();
            int numKids = kids.Size();
            for (int c = 0; c < numKids; c++)
            {
                Element kid = kids.Get(c);
                if (kid is TableSectionElement && kid.GetTag() == HtmlConstants.THEAD)
                {
                    return (TableSectionElement)kid;
                }
            }

            return null;
        }

        /// <summary>
        /// Sets this table's table header section. This overrides any existing
        /// header section in the table. If newHead is null, any existing header
        /// section is removed.
        /// </summary>
        public void SetTHead(TableSectionElement newHead)
        {
            DeleteTHead();

            if (newHead == null)
            {
                return;
            }

            Vector<Element> kids = GetChildren();
            int numKids = kids.Size();

            for (int c = 0; c <= numKids; c++)
            {
                if (c == numKids)
                {
                    kids.Add(newHead);
                    break;
                }
                Element kid = kids.Get(c);
                if (kid.GetTag() != HtmlConstants.CAPTION &&
                        kid.GetTag() != HtmlConstants.COLGROUP)
                {
                    kids.Add(c, newHead);

                    break;
                }
            }
        }

        /// <summary>
        /// Returns this table's TableSection that acts as its table footer,
        /// or null if none.
        /// </summary>
        public TableSectionElement TFoot()
        {
            Vector<Element> kids = GetChildren();
            int numKids = kids.Size();
            for (int c = 0; c < numKids; c++)
            {
                Element kid = kids.Get(c);
                if (kid is TableSectionElement && kid.GetTag() == HtmlConstants.TFOOT)
                {
                    return (TableSectionElement)kid;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets this table's table footer section. This overrides any existing
        /// footer section in this table. If newFoot is null, then any existing
        /// footer section is removed.
        /// </summary>
        public void SetTFoot(TableSectionElement newFoot)
        {
            DeleteTFoot();
            if (newFoot == null)
            {
                return;
            }

            GetChildren().Add(newFoot);
        }

        /// <summary>
        /// Creates a table header section, adds it to the table, and returns it.
        /// If a header section already exists, this method returns it without
        /// adding a second one to the table.
        /// </summary>
        public TableSectionElement CreateTHead()
        {
            TableSectionElement thead = THead();
            if (thead != null)
            {
                return thead;
            }

            thead = new TableSectionElement(this, style, HtmlConstants.THEAD,
                    CSSName.TABLE_HEADER_GROUP, GetDocument(), true);
            SetTHead(thead);
            return thead;
        }

        /// <summary>
        /// Deletes the current table header section, if any.
        /// </summary>
        public void DeleteTHead()
        {
            TableSectionElement head = THead();
            if (head != null)
            {
                RemoveChild(head);
            }
        }

        /// <summary>
        /// Creates a table footer section, adds it to the table, and returns it.
        /// If a footer section already exists, this method simply returns it,
        /// rather than adding a second one to the table.
        /// </summary>
        public TableSectionElement CreateTFoot()
        {
            TableSectionElement tfoot = TFoot();
            if (tfoot != null)
            {
                return tfoot;
            }

            tfoot = new TableSectionElement(this, style, HtmlConstants.TFOOT,
                    CSSName.TABLE_FOOTER_GROUP, GetDocument(), true);
            SetTFoot(tfoot);

            return tfoot;
        }

        /// <summary>
        /// Deletes the table footer section, if any.
        /// </summary>
        public void DeleteTFoot()
        {
            TableSectionElement foot = TFoot();
            if (foot != null)
            {
                RemoveChild(foot);
            }
        }

        /// <summary>
        /// Creates a table body section, adds it to the table, and returns it.
        /// </summary>
        public TableSectionElement CreateTBody()
        {
            TableSectionElement tbody = new TableSectionElement(this, style,
                    HtmlConstants.TBODY, CSSName.TABLE_ROW_GROUP, GetDocument(), true);

            int position = LastBodyChildIndex();

            GetChildren().Add(position + 1, tbody);

            return tbody;
        }

        /// <summary>
        /// Creates a new table caption, adds it to the table, and returns
        /// it. If a caption already exists for the table, the method simply
        /// returns it without adding a second caption. To remove an existing
        /// caption, use DeleteCaption().
        /// </summary>
        public TableCaptionElement CreateCaption()
        {
            TableCaptionElement caption = Caption();
            if (caption != null)
            {
                return caption;
            }

            caption = new TableCaptionElement(this, style, HtmlConstants.CAPTION,
                    CSSName.TABLE_CAPTION, GetDocument());
            SetCaption(caption);
            return caption;
        }

        /// <summary>
        /// Removes the current table caption, if any.
        /// </summary>
        public void DeleteCaption()
        {
            TableCaptionElement caption = Caption();
            if (caption != null)
            {
                RemoveChild(caption);
            }
        }

        /// <summary>
        /// Index of the last TBODY child, or -1.
        /// </summary>
        public int LastBodyChildIndex()
        {
            int retVal = -1;
            Vector<Element> kids = GetChildren();
            int numKids = kids.Size();
            for (int i = 0; i < numKids; i++)
            {
                Element kid = kids.Get(i);
                if (kid is TableSectionElement && kid.GetTag() == HtmlConstants.TBODY)
                {
                    retVal = i;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Maps the rules value to a border style. With rules unset, borders appear only when
        /// borderOverride is set, and then the row grandparent flag picks solid over inset.
        /// </summary>
        public CellBorders? CellBorders_()
        {
            switch (rules)
            {
                case TableRules.NoneRules:
                case TableRules.GroupsRules:
                    return CellBorders.NoBorders;
                case TableRules.AllRules:
                    return CellBorders.SolidBorders;
                case TableRules.ColsRules:
                    return CellBorders.SolidBordersColsOnly;
                case TableRules.RowsRules:
                    return CellBorders.SolidBordersRowsOnly;
                case TableRules.UnsetRules:
                    if (!borderOverride)
                    {
                        return CellBorders.NoBorders;
                    }
                    if (rowGrandparentHack)
                    {
                        return CellBorders.SolidBorders;
                    }
                    else
                    {
                        return CellBorders.InsetBorders;
                    }
                default:
                    break;
            }
            return CellBorders.NoBorders;
        }

        /// <summary>
        /// Always returns a new empty list, so RowIndex on a row whose table is found always gives
        /// -1.
        /// </summary>
        public ArrayList<TableRowElement> Rows()
        {
            return new ArrayList<TableRowElement>();
        }

        /// <summary>
        /// Direct TBODY children in document order.
        /// </summary>
        public ArrayList<TableSectionElement> TBodies()
        {
            ArrayList<TableSectionElement> result = new ArrayList<TableSectionElement>();
            Vector<Element> kids = GetChildren();
            int numKids = kids.Size();
            for (int i = 0; i < numKids; i++)
            {
                Element kid = kids.Get(i);
                if (kid is TableSectionElement && kid.GetTag() == HtmlConstants.TBODY)
                {
                    result.Add((TableSectionElement)kid);
                }
            }
            return result;
        }

        public string Rules()
        {
            return this.Style().GetHtmlAttribute(bgq.asA());
        }

        public string Summary()
        {
            return this.Style().GetHtmlAttribute(bgq.aMD());
        }

        public void NormalizeTable()
        {
        }
    }
}
