/*
 * A zero-height table row that only forces a page break: layout adds a zero-extent break above the
 * row to the current context, and rendering draws nothing.
 */
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render.To;

namespace RallaLix.Engine.Html.Doc.Render;

public sealed class TablePageBreakRowRenderer : TableRowRenderer
{
	public TablePageBreakRowRenderer()
	{
	}

	public TablePageBreakRowRenderer(Element element)
		: base(element)
	{
	}

	public override RStatus Layout(Renderer.ReflowPhase? phase)
	{
		Context context = GetContext();
		height = 0;
		Context.PageBreakRef pbr = CreateAssignedPageBreak(true, 0);
		context.AddPageBreak(pbr);
		return RStatus.OK;
	}

	public override RStatus Render()
	{
		return RStatus.OK;
	}
}
