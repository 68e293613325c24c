/*
 * Holds the column renderers of a column group and reports only those as its children. Adding a
 * column stores it in cols, sets this group as its parent, and asks the parent table, if there is
 * one, to recalculate its columns. The span attribute is read with 1 as the default, and 1 is also
 * used when there is no element.
 */
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Doc.Css;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Doc.Render;

public sealed class TableColgroupRenderer : BoxRenderer
{
	public ArrayList<TableColumnRenderer> cols;

	public int span = 1;

	public TableColgroupRenderer()
		: this((Element)null)
	{
	}

	public TableColgroupRenderer(Element element)
		: base(element)
	{
		if (element != null)
		{
			span = element.Style().GetIntAttributeValue(CssConstants.SPAN, 1);
		}
	}

	public override Renderer AddChild(Renderer renderer)
	{
		// Null renderers and renderers whose element has display none are dropped; a non-column
		// child is refused with null.
		if (renderer == null || renderer.element != null && renderer.element.GetDisplayType() == CSSName.NONE)
		{
			return null;
		}
		if (renderer is TableColumnRenderer)
		{
			if (cols == null)
			{
				cols = new ArrayList<TableColumnRenderer>();
			}
			cols.Add((TableColumnRenderer)renderer);
			if (Table() != null)
			{
				Table().RecalcCols(false);
			}
			renderer.SetParent(this);
			return renderer;
		}
		return null;
	}

	public TableRenderer Table()
	{
		// Null unless the direct parent is a table renderer.
		return !(GetParent() is TableRenderer) ? null : (TableRenderer)GetParent();
	}

	public int GetColNumber()
	{
		return cols == null ? 0 : cols.Size();
	}

	public override int GetChildrenNumber()
	{
		return GetColNumber();
	}

	public TableColumnRenderer FirstCol()
	{
		return cols == null || cols.Size() == 0 ? null : cols.Get(0);
	}

	public override StringBuilder Dump(int mode, int indent)
	{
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
		append.Append(obj).Append(CSSName.GREATER_THAN_SIGN);
		// Each column is dumped one level deeper than the group.
		if (cols != null)
		{
			Iterator<TableColumnRenderer> i = cols.Iterator();
			while (i.HasNext())
			{
				TableColumnRenderer col = i.Next();
				sb.Append(col.Dump(mode, indent + 1));
			}
		}
		return sb;
	}
}
