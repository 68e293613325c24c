/*
 * Wraps an existing box renderer so that it floats relative to a row, and takes over that
 * renderer's place in the parent chain. The constructor re-parents the wrapped renderer under the
 * wrapper and records the bottom edge of the row it is attached to. Page break alignment, the auto
 * page break search, rendering and the does-not-print check are forwarded to the wrapped renderer.
 * Each of these forwarded calls sits between a matching EnterContainer and ExitContainer on the
 * target context, using the wrapper's offset. Size queries are forwarded directly, and the wrapper
 * reports no children of its own.
 */
namespace RallaLix.Engine.Html.Doc.Render
{
    using RallaLix.Engine.Html.Doc.Elements;
    using RallaLix.Engine.Html.Doc.Render.To;
    using static RallaLix.Engine.Html.Doc.Render.To.Context;
    using RallaLix.Engine.Html.Doc.Util;
    using RallaLix.Java.Util;

    /// <summary>
    /// Wraps an element that floats relative to a row, so that the floating element is drawn
    /// relative to that row when it is rendered.
    /// Page break alignment, auto page break search, rendering and size queries are delegated
    /// to the wrapped renderer inside the container offset of this wrapper.
    /// </summary>
    public sealed class FloatingElementRenderer : BoxRenderer
    {
        /// <summary>
        /// Wrapped renderer that receives every forwarded call; the constructor casts it to
        /// BoxRenderer, so a renderer of another type fails there.
        /// </summary>
        public BoxRenderer renderer;

        public LayoutSize size;

        /// <summary>
        /// Row the element floats relative to; it may be null, in which case the bottom edge stays
        /// 0.
        /// </summary>
        public RowRenderer attachTo;

        public float attachToBottomEdge = 0;

        public FloatingElementRenderer(Renderer renderer, RowRenderer attachTo)
            : base(renderer.element)
        {
            // The wrapped renderer's old parent is read before renderer.SetParent(this) replaces
            // it. If that parent is already a floating wrapper, the grandparent is used, so
            // wrappers do not stack on top of each other.
            if (renderer.GetParent() is FloatingElementRenderer)
            {
                SetParent(renderer.GetParent().GetParent());
            }
            else
            {
                SetParent(renderer.GetParent());
            }
            renderer.SetParent(this);
            this.renderer = (BoxRenderer)renderer;
            this.attachTo = attachTo;
            this.size = new LayoutSize();
            this.offset = new LayoutPoint(0, 0);
            // Bottom edge of the attached row in row coordinates, for example a row at y 100 with
            // height 20 gives 120.
            attachToBottomEdge = (attachTo != null) ? (attachTo.pos.Y() + attachTo.GetHeight()) : 0;
        }

        public override int GetAbsVerticalPosition()
        {
            // The position is the offset's y plus the parent's absolute position, for example 15 +
            // 200 = 215. Without a parent it is the offset's y alone, or VerticalOffset() when
            // there is no offset.
            if (GetParent() != null)
            {
                return (offset != null ? RallaLix.Java.Lang.JavaCast.ToInt(offset.Y()) : 0) + GetParent().GetAbsVerticalPosition();
            }
            else
            {
                return offset == null ? VerticalOffset() : RallaLix.Java.Lang.JavaCast.ToInt(offset.Y());
            }
        }

        protected internal override bool IsFlexibleItem()
        {
            return renderer.IsFlexibleItem();
        }

        protected internal override bool IsFlexibleBox()
        {
            return renderer.IsFlexibleBox();
        }

        public override int AlignContentToPageBreaks(PageBreakRef pbObj)
        {
            TargetRenderContext targetRenderContext = (TargetRenderContext)GetContext();
            // When there is no break, or the break came from the wrapped renderer with zero shift,
            // there is nothing to move. The current page break count is returned without entering
            // the container.
            if (pbObj == null || (pbObj.originator == renderer && pbObj.shift == 0))
            {
                return targetRenderContext.PageBreaksCount();
            }
            targetRenderContext.EnterContainer(offset);
            int retValue = renderer.AlignContentToPageBreaks(pbObj);
            targetRenderContext.ExitContainer();
            return retValue;
        }

        public override RStatus FindAutoPageBreaks(List<PageBreakRef> pbreaks, int top, int pheight)
        {
            TargetRenderContext targetRenderContext = (TargetRenderContext)GetContext();
            // A missing wrapped renderer has no content, so the search reports OK without touching
            // the context.
            if (renderer == null)
            {
                return RStatus.OK;
            }
            targetRenderContext.EnterContainer(offset);
            RStatus retValue = renderer.FindAutoPageBreaks(pbreaks, top, pheight);
            targetRenderContext.ExitContainer();
            return retValue;
        }

        public override RStatus Render()
        {
            TargetRenderContext targetRenderContext = (TargetRenderContext)GetContext();
            if (renderer == null)
            {
                return RStatus.OK;
            }
            targetRenderContext.EnterContainer(offset);
            RStatus retValue = renderer.Render();
            targetRenderContext.ExitContainer();
            return retValue;
        }

        public override bool DoesNotPrintToPage()
        {
            // With no wrapped renderer there is nothing that could print.
            if (renderer == null)
            {
                return true;
            }
            TargetRenderContext targetRenderContext = (TargetRenderContext)GetContext();
            targetRenderContext.EnterContainer(offset);
            bool retValue = renderer.DoesNotPrintToPage();
            targetRenderContext.ExitContainer();
            return retValue;
        }

        public override RStatus Layout(Renderer.ReflowPhase? phase)
        {
            // The wrapper does no layout of its own and returns null rather than a status.
            return null;
        }

        public override float GetContentWidth()
        {
            // Negative margins of the wrapped renderer are added back as positive width. For
            // example, an outer width of 200 with margins -10 and 5 gives 210.
            float octx = 0;

            float marginLeft = renderer.MarginLeft();
            float marginRight = renderer.MarginRight();
            if (marginLeft < 0)
            {
                octx -= marginLeft;
            }
            if (marginRight < 0)
            {
                octx -= marginRight;
            }

            return renderer.GetOuterWidth() + octx;
        }

        public override float GetOuterWidth()
        {
            return renderer.GetOuterWidth();
        }

        public override int GetMinWidth(float base_)
        {
            return renderer.GetMinWidth(base_);
        }

        public override int GetOuterHeight()
        {
            return renderer.GetOuterHeight();
        }

        public override int GetHeight()
        {
            return renderer.GetHeight();
        }

        public override Renderer AddChild(Renderer renderer)
        {
            // Children are not accepted; null signals that nothing was added.
            return null;
        }

        public override int GetChildrenNumber()
        {
            return 0;
        }

        public override int GetOffsetInRow()
        {
            return 0;
        }
    }
}
