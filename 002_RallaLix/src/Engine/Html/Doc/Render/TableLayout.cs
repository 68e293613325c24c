/*
 * Base for table layout strategies: it keeps the table and the last recalculation base and result,
 * and each method here is a default that does nothing or returns null, 0 or OK.
 */
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Util;

namespace RallaLix.Engine.Html.Doc.Render;

public class TableLayout
{
	protected internal const int tableMaxWidth = 1000000;

	protected internal TableRenderer table;

	protected internal float lastRecalcBase = -32768f;

	protected internal float lastRecalcResult;

	public TableLayout(TableRenderer table)
	{
		this.table = table;
	}

	public virtual void Dispose()
	{
	}

	/// <summary>
	/// Null here means this base class supplies no intrinsic widths.
	/// </summary>
	public virtual LayoutLengths ComputeIntrinsicLogicalWidths(float @base)
	{
		return null;
	}

	public virtual int ScaledWidthFromPercentColumns()
	{
		return 0;
	}

	public virtual LayoutLengths ApplyPreferredLogicalWidthQuirks(float minWidth, float maxWidth)
	{
		return null;
	}

	public virtual RStatus Layout(Renderer.ReflowPhase? phase, Context context)
	{
		return RStatus.OK;
	}

	public virtual void ResetColumnLayouts()
	{
	}

	public virtual void FullRecalc(float @base)
	{
	}
}
