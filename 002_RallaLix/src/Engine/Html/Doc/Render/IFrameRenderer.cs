/*
 * A block renderer whose AddChild returns null for a null child, a child without an element, and a
 * child whose display type is NONE. Other children, and layout, rendering and min-width, go
 * unchanged to BlockRenderer.
 */
namespace RallaLix.Engine.Html.Doc.Render
{
    using RallaLix.Engine.Css;
    using RallaLix.Engine.Html.Doc.Elements;
    using RallaLix.Engine.Html.Doc.Render.To;

    public sealed class IFrameRenderer : BlockRenderer
    {
        public IFrameRenderer(Element element)
            : base(element)
        {
        }

        public override Renderer AddChild(Renderer renderer)
        {
            if (renderer == null || renderer.element == null || renderer.element.GetDisplayType() == CSSName.NONE)
            {
                return null;
            }
            return base.AddChild(renderer);
        }

        public override RStatus Layout(Renderer.ReflowPhase? phase)
        {
            return base.Layout(phase);
        }

        public override RStatus Render()
        {
            return base.Render();
        }

        public override int GetMinWidth(float base_)
        {
            return base.GetMinWidth(base_);
        }
    }
}
