/*
 * Turns a select element's children into flat display rows and decides how many rows the control
 * shows. Rows come from direct option children and from options directly inside optgroup children,
 * with a non-empty group label adding a label row first; deeper nesting, other tags and
 * non-element nodes are skipped.
 */
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

#nullable disable

namespace RallaLix.Engine.Html.Engine.Layout
{
    public sealed class SelectOptions
    {
        /// <summary>
        /// One displayed row: trimmed option text or a group label, and whether it is marked
        /// selected.
        /// </summary>
        public sealed class Row
        {
            public readonly string text;
            public readonly bool groupLabel;
            public readonly bool selected;

            public Row(string text, bool groupLabel, bool selected)
            {
                this.text = text;
                this.groupLabel = groupLabel;
                this.selected = selected;
            }
        }

        private SelectOptions()
        {
        }

        public static List<Row> Rows(Element select)
        {
            List<Row> rows = new ArrayList<Row>(8);
            for (int i = 0; i < select.GetChildCount(); i++)
            {
                Node child = select.GetChild(i);
                if (!(child is Element el))
                    continue;
                if (JString.Equals(el.GetTagName(), "option"))
                {
                    rows.Add(new Row(
                        JString.Trim(el.GetTextContent()), false,
                        el.HasAttribute("selected")));
                }
                else if (JString.Equals(el.GetTagName(), "optgroup"))
                {
                    string label = el.GetAttribute("label", "");
                    if (JString.Length(label) > 0)
                        rows.Add(new Row(label, true, false));
                    for (int j = 0; j < el.GetChildCount(); j++)
                    {
                        Node o = el.GetChild(j);
                        if (!(o is Element))
                            continue;
                        Element inner = (Element) o;
                        if (JString.Equals(inner.GetTagName(), "option"))
                        {
                            rows.Add(new Row(
                                JString.Trim(inner.GetTextContent()), false,
                                inner.HasAttribute("selected")));
                        }
                    }
                }
            }
            // Without multiple only one row may stay selected: the last option marked selected
            // keeps the mark and earlier ones are rebuilt unselected. E.g. options A, B and C with
            // A and C selected leave only C selected.
            if (!select.HasAttribute("multiple"))
            {
                int keep = -1;
                for (int i = 0; i < rows.Size(); i++)
                {
                    if (rows.Get(i).selected)
                        keep = i;
                }
                if (keep >= 0)
                {
                    for (int i = 0; i < rows.Size(); i++)
                    {
                        Row r = rows.Get(i);
                        if (r.selected && i != keep)
                            rows.Set(i, new Row(r.text, r.groupLabel, false));
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// Uses a positive integer size attribute after trimming; an empty, unparsable, zero or
        /// negative size falls back to 1 row, or to 4 rows when multiple is set.
        /// </summary>
        public static int VisibleRows(Element select)
        {
            bool multiple = select.HasAttribute("multiple");
            string s = select.GetAttribute("size");
            if (s != null && JString.Length(JString.Trim(s)) > 0)
            {
                try
                {
                    int n = JInteger.ParseInt(JString.Trim(s));
                    if (n > 0)
                        return n;
                }
                catch (NumberFormatException)
                {
                }
            }
            if (!multiple)
                return 1;
            return 4;
        }
    }
}
