/*
 * Contract for an item on a rendered row: float widths and x position, int heights and baseline,
 * row assignment, edge characters, direction and rendering.
 */
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Html.Doc.Render;

public interface InlineItem
{
	int GetBaseline(Context context);

	float GetWidth();

	float GetOuterWidth();

	int GetHeight();

	int GetOuterHeight();

	void SetX(float x);

	float GetX();

	void AssignToRow(RowRenderer row);

	StringBuilder Dump(int mode, int indent);

	bool IsRTL();

	char GetFirstContentChar();

	char GetLastContentChar();

	Element GetElement();

	bool IsAnchor();

	RStatus Render();
}
