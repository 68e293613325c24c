/*
 * Describes a table column covering span columns, built from a col element or from a span count
 * with an optional fixed width, and it never takes children. LogicalWidth uses the fixed width
 * first, then the element's width, then UNDEFINED.
 */
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Doc.Render;

public sealed class TableColumnRenderer : BoxRenderer
{
	private int span = 1;

	private Length fixedWidth;

	public bool columnHasCells;

	public TableColumnRenderer(TableColElement element)
		: base(element)
	{
		// The span comes from the col element here; the other constructors take it as an argument.
		span = element.Span();
	}

	public TableColumnRenderer(int colspan)
		: base(null)
	{
		span = colspan;
	}

	public TableColumnRenderer(int colspan, Length width)
		: base(null)
	{
		span = colspan;
		fixedWidth = width;
	}

	public override Renderer AddChild(Renderer renderer)
	{
		return null;
	}

	public override int GetChildrenNumber()
	{
		return 0;
	}

	public int Span()
	{
		return span;
	}

	public void ClearPreferredLogicalWidthsDirtyBits()
	{
	}

	public bool IsTableColumnGroupWithColumnChildren()
	{
		return false;
	}

	public Length LogicalWidth()
	{
		if (fixedWidth != null)
		{
			return fixedWidth;
		}
		// With an element present it is cast to TableColElement, which the element constructor
		// guarantees.
		return element == null ? Length.UNDEFINED : ((TableColElement)element).GetLogicalWidth();
	}

	public override Length LogicalHeight()
	{
		return element == null ? Length.UNDEFINED : ((TableColElement)element).GetLogicalHeight();
	}

	public bool IsTableColumn()
	{
		return false;
	}

	public bool NextSibling()
	{
		return false;
	}

	public TableColumnRenderer NextColumn()
	{
		return null;
	}
}
