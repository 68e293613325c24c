/*
 * Paints a box at x, y of given size within its container, using a tagging context and a language
 * string.
 */
using RallaLix.Awt;
using RallaLix.Engine.Html.Doc.Render.To;

namespace RallaLix.Engine.Html.Engine.Paint;

public interface TaggedCustomTagPaint
{
	void PaintTagged(float x, float y, float width, float height, float containerWidth, float containerHeight, Graphics2D g, TargetRenderContext tagger, string lang);
}
