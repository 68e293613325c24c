/*
 * Creates a Renderer for an element under a parent, or a BoxRenderer through BlockRendererFor.
 */
using RallaLix.Engine.Html.Doc.Elements;

namespace RallaLix.Engine.Html.Doc.Render.To;

public interface RendererFactory
{
	Renderer ForElement(Element element, Renderer parent);

	BoxRenderer BlockRendererFor(Element element, Renderer parent);
}
