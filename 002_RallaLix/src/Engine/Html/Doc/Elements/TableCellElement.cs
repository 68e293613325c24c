/*
 * A table cell that reads its column and row spans from its own attributes, clamps them, and
 * caches them on first use. It counts its position among its cell siblings. Its paddings fall back
 * from the cell's own per-side attributes to the enclosing table's padding attribute, and then to
 * a default of 0 or 1. The binding setters overwrite the span caches with clamped values, while
 * SetRowSpan stores its argument as given.
 */
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Parser;
using RallaLix.Java.Lang;
using baa;
using RallaLix.Engine.Css;
namespace RallaLix.Engine.Html.Doc.Elements
{
    public sealed class TableCellElement : TablePartElement
    {
        /// <summary>
        /// Zero means not yet computed, and ColSpan fills it from the attribute on first call.
        /// </summary>
        private int colSpan;

        private int rowSpan;

        private const int MAX_ROWSPAN = 8190;

        private const int MAX_ROWSPAN_8190 = 8190;

        public TableCellElement(BranchElement parent, Style props, HtmlTag tag, CSSName
             disp, Document document, bool implicit_) : base(parent, props, tag, disp, document
            , implicit_)
        {
        }

        /// <summary>
        /// The attribute value is clamped to 1..8190, so 0 or a negative value gives 1 and 10000
        /// gives 8190.
        /// </summary>
        public int ColSpan()
        {
            if (colSpan < 1)
            {
                colSpan = JMath.Max(1, JMath.Min(this.Style().GetOwnIntAttributeValue(bgq.ajP(
                    )), MAX_ROWSPAN_8190));
            }
            return colSpan;
        }

        /// <summary>
        /// Same clamping and caching as ColSpan, applied to the row-span attribute.
        /// </summary>
        public int RowSpan()
        {
            if (rowSpan < 1)
            {
                rowSpan = JMath.Max(1, JMath.Min(this.Style().GetOwnIntAttributeValue(bgq.ajp()), MAX_ROWSPAN_8190
                    ));
            }
            return rowSpan;
        }

        /// <summary>
        /// A value below 1 is not kept, because the next RowSpan call sees it and re-reads the
        /// attribute.
        /// </summary>
        public void SetRowSpan(int newRowspan)
        {
            rowSpan = newRowspan;
        }

        /// <summary>
        /// Returns -1 when the parent is missing or isn't a TR. Otherwise it counts the TD and TH
        /// siblings before this cell, so the first cell gets 0 and a cell after td, th, td gets 3.
        /// </summary>
        public int CellIndex()
        {
            int count = 0;
            if (GetParent() == null || GetParent().GetTag() !=
                HtmlConstants.TR)
            {
                return -1;
            }
            else
            {
                for (Element n = PreviousSibling(); n != null; n = n.PreviousSibling())
                {
                    if (n.GetTag() == HtmlConstants.TD || n.GetTag() == HtmlConstants.TH)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Checks this cell and at most five ancestors for a TableElement. If none of them is a
        /// table it returns null, so a more deeply nested cell gets no table.
        /// </summary>
        private TableElement FindParentTable()
        {
            int c = 0;
            for (BranchElement node = this; node != null; node = node.GetParent())
            {
                if (node is TableElement)
                {
                    return (TableElement)node;
                }
                else if (c++ > 4)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// The starting value is 1 for a TD or TH inside a found table and 0 otherwise. The table's
        /// padding attribute replaces it, and each side's own attribute replaces that again, so a
        /// cell with only a left padding gets that value on the left and the shared value on the
        /// other three sides.
        /// </summary>
        public override BoxLengths GetPaddings()
        {
            if (paddings == null)
            {
                TableElement table = FindParentTable();
                Length padding = (table == null || (GetTag() != HtmlConstants.TD && GetTag
                    () != HtmlConstants.TH)) ? Length.DEFAULT_0 : Length.DEFAULT_1;
                if (table != null)
                {
                    padding = ObjectToLength(table.Style().GetAttributeObject(bgq.aSz(), padding),
                        KeepPhysicalUnits());
                }
                object objPadding = this.Style().GetAttributeObject(bgq.aLv());
                Length paddingLeft = objPadding == null ? padding : ObjectToLength(objPadding, KeepPhysicalUnits
                    ());
                objPadding = this.Style().GetAttributeObject(bgq.aLW());
                Length paddingRight = objPadding == null ? padding : ObjectToLength(objPadding, KeepPhysicalUnits
                    ());
                objPadding = this.Style().GetAttributeObject(bgq.aLu());
                Length paddingTop = objPadding == null ? padding : ObjectToLength(objPadding, KeepPhysicalUnits
                    ());
                objPadding = this.Style().GetAttributeObject(bgq.aLV());
                Length paddingBottom = objPadding == null ? padding : ObjectToLength(objPadding, KeepPhysicalUnits
                    ());
                // Built once and cached in the inherited paddings field, so later style changes
                // don't affect it.
                paddings = GetLengthFactory().Instance(paddingLeft, paddingTop, paddingRight, paddingBottom
                    );
            }
            return paddings;
        }

        public string Abbr()
        {
            return this.Style().GetAttributeValue(bgq.aqZ(), null);
        }

        public string Axis()
        {
            return this.Style().GetHtmlAttribute(bgq.aTq());
        }

        public string Headers()
        {
            return this.Style().GetHtmlAttribute(bgq.Bsq());
        }

        /// <summary>
        /// Clamped to 1..8190 like the attribute path, and filling the cache stops ColSpan from
        /// reading the attribute.
        /// </summary>
        public void SetColSpanForBindings(int n)
        {
            colSpan = JMath.Max(1, JMath.Min(n, MAX_ROWSPAN_8190));
        }

        public void SetRowSpanForBindings(int n)
        {
            rowSpan = JMath.Max(1, JMath.Min(n, MAX_ROWSPAN_8190));
        }

        public string Scope()
        {
            return null;
        }

        public void SetScope(string scope)
        {
        }

        public TableCellElement CellAbove()
        {
            return null;
        }
    }
}
