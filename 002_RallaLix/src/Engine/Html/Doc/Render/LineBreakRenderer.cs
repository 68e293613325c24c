/*
 * Draws a line break. Layout does nothing and returns null, while Render tells the target render
 * context to break the line before running the base renderer's own rendering.
 */
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render.To;

namespace RallaLix.Engine.Html.Doc.Render
{
    public sealed class LineBreakRenderer : Renderer
    {
        public LineBreakRenderer(Element element)
            : base(element)
        {
        }
        public override RStatus Layout(Renderer.ReflowPhase? phase)
        {
            return null;
        }

        public override RStatus Render()
        {
            ((TargetRenderContext)GetContext()).LineBreak();
            return base.Render();
        }
    }
}
