/*
 * Per-page markup contract: height and vertical position, layout for an optional reflow phase,
 * rendering, page numbering, a position anchor and page assignment.
 */
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render.To;

namespace RallaLix.Engine.Html.Doc.Render;

public interface PageMarkupRenderer
{
	int GetMarkupHeight();

	Element GetElement();

	int GetAbsVerticalPosition();

	RStatus Layout(Renderer.ReflowPhase? phase);

	RStatus Render();

	void SetPageInfo(int page, int total);

	void AddPositionAnchor(AnchorRenderer positionAnchor);

	AnchorRenderer GetPositionAnchor();

	void AssignToPage(int pageNum);

	int GetPageAssignment();
}
