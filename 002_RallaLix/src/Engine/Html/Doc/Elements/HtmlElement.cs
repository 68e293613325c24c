/*
 * Minimal read view of an HTML element: name, content, parent and children by index.
 */
using RallaLix.Engine.Html.Parser;

namespace RallaLix.Engine.Html.Doc.Elements;

public interface HtmlElement
{
	string GetName();

	string GetContent();

	HtmlElement GetParent();

	int GetChildCount();

	HtmlElement GetChildAt(int index);
}
