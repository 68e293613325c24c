/*
 * Stands in a row as a zero-size placeholder where an absolutely positioned box (absRenderer)
 * belongs. Render, page-break search and alignment push the offset from GetAbsOffset onto the
 * Context, forward to that box and pop the offset again. Render may instead record the page offset
 * in deferredOffset and draw nothing; RenderDeferred later draws the box at that recorded point.
 * Deferral happens only when SetOwner has supplied an ancestor that the checks in
 * ShouldDeferRendering accept.
 */
using System;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Engine.Html.Doc;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Doc.Render.To;

namespace RallaLix.Engine.Html.Doc.Render
{
	public sealed class AnchorRenderer : BlockRenderer
    {
        /// <summary>
        /// When null, the forwarding methods do nothing and return OK. AlignContentToPageBreaks
        /// returns the context's page-break count instead.
        /// </summary>
        private BoxRenderer absRenderer;

        /// <summary>
        /// Ancestor up to which ShouldDeferRendering walks. While it is null, rendering is never
        /// deferred.
        /// </summary>
        private BlockRenderer owner;

        /// <summary>
        /// Non-null means a render is pending for RenderDeferred. It holds the page offset taken
        /// inside the anchor's own container.
        /// </summary>
        public LayoutPoint deferredOffset;

        public AnchorRenderer(Element element)
            : base(element)
        {
        }

        /// <summary>
        /// Children are discarded; null is returned for each one.
        /// </summary>
        public override Renderer AddChild(Renderer renderer)
        {
            return null;
        }

        /// <summary>
        /// Nothing to lay out, because every size getter of the anchor returns 0.
        /// </summary>
        public override RStatus Layout(Renderer.ReflowPhase? phase)
        {
            return RStatus.OK;
        }

        public override RStatus Render()
        {
            if (absRenderer == null)
            {
                return RStatus.OK;
            }
            LayoutPoint offset = GetAbsOffset();
            Context context = GetContext();
            context.EnterContainer(offset);

            // Note: check the absolute-positioned element has higher z-index (in its context) 
            if (ShouldDeferRendering(context))
            {
                // The container is exited before returning, so the context's container stack stays
                // balanced even though nothing is drawn.
                deferredOffset = context.GetOffsetOnPage().Copy();
                context.ExitContainer();
                return RStatus.OK;
            }
            RStatus renderStatus = absRenderer.Render();
            context.ExitContainer();
            return renderStatus;
        }

        public RStatus RenderDeferred()
        {
            if (deferredOffset == null)
            {
                return RStatus.OK;
            }
            Context context = GetContext();
            LayoutPoint anchorOffsetOnPage = context.GetOffsetOnPage();
            // Converts the recorded page point into an offset relative to the current position.
            // Example: recorded (150,300) with the current page offset (50,100) gives (100,200),
            // which lands the box back at the recorded spot.
            LayoutPoint offset = new LayoutPoint(deferredOffset.X() - anchorOffsetOnPage.X(),
                deferredOffset.Y() - anchorOffsetOnPage.Y());
            // Cleared before drawing, so a second call returns OK without drawing again.
            deferredOffset = null;
            context.EnterContainer(offset);
            RStatus renderStatus = absRenderer.Render();
            context.ExitContainer();
            return renderStatus;
        }

        /// <summary>
        /// The owner's exact type must be BlockRenderer (a subclass does not count) or
        /// FlexboxRenderer. DOCX, RTF, by-page markup and tagged output never defer, and neither
        /// does a box with no wrapper or a negative zindex. The walk goes up from the parent: an
        /// ancestor element whose style fails any of the listed tests stops it with false, even if
        /// that ancestor is the owner itself. Reaching the owner gives true; running out of
        /// ancestors gives false.
        /// </summary>
        private bool ShouldDeferRendering(Context context)
        {
            if (owner == null 
                || (JObject.GetType(owner) != typeof(BlockRenderer) && !(owner is FlexboxRenderer)))
            {
                return false;
            }
            if (context.IsDocx() || context.IsRtf() || context.IsByPageMarkup() || IsTaggedOutput(context))
            {
                return false;
            }
            AbsolutePositionedRenderer abb = absRenderer.abb;
            if (abb == null || abb.zindex < 0)
            {
                return false;
            }
            for (BoxRenderer parent = GetParent(); parent != null; parent = parent.GetParent())
            {
                if (parent.element != null)
                {
                    if (parent.element.Style().GetAttribute(baa.bgq.jS()) is RallaLix.Engine.Css.CSSFunction || 
                        parent.element.Style().GetAttribute(baa.bgq.jS()) is RallaLix.Engine.Css.CSSValueList || 
                        parent.element.Style().GetFloatAttributeValue(baa.bgq.Jy(), 1) < 1f || 
                        !JString.Equals(baa.bgq.aaq(), parent.element.Style().GetAttributeValue(baa.bgq.atT(), baa.bgq.aaq())) ||
                        parent.IsTBRL())
                    {
                        return false;
                    }
                }
                if (parent == owner)
                {
                    return true;
                }
            }
            return false;
        }

        public void SetOwner(BlockRenderer owner)
        {
            this.owner = owner;
        }

        public override RStatus FindAutoPageBreaks(List<Context.PageBreakRef> pbreaks, int top, int pheight)
        {
            if (absRenderer == null)
            {
                return RStatus.OK;
            }
            LayoutPoint offset = GetAbsOffset();
            Context context = GetContext();
            context.EnterContainer(offset);
            RStatus renderStatus = absRenderer.FindAutoPageBreaks(pbreaks, top, pheight);
            context.ExitContainer();
            return renderStatus;
        }

        public override int AlignContentToPageBreaks(Context.PageBreakRef pbObj)
        {
            Context context = GetContext();
            if (absRenderer == null)
            {
                return context.PageBreaksCount();
            }
            LayoutPoint offset = GetAbsOffset();
            context.EnterContainer(offset);
            int alignContentToPageBreaks = absRenderer.AlignContentToPageBreaks(pbObj);
            context.ExitContainer();
            return alignContentToPageBreaks;
        }

        /// <summary>
        /// Uses the same four-length scheme as AbsolutePositionedRenderer, resolved against
        /// absRenderer.availableWidth. Horizontal results subtract the anchor's offset in its row,
        /// so they are relative to the anchor. Example: offset in row 30 and an mb value of 10 give
        /// x = -30 + 10 = -20, which is 10 from the row's start.
        /// </summary>
        public LayoutPoint GetAbsOffset()
        {
            float availableWidth = absRenderer.availableWidth;
            float num = 0f;
            float y = 0f;
            // Without a row, the anchor's own x stands in for the offset in the row.
            float offsetInRow = row != null ? row.GetOffsetInRow(this) : x;
            Length lengthAttributeValue = absRenderer.element.Style().GetLengthAttributeValue(baa.bgq.Lg());
            if (!lengthAttributeValue.IsAuto())
            {
                float num2 = absRenderer.GetParent().contentWidth + absRenderer.GetParent().PaddingLeft() + absRenderer.GetParent().PaddingRight();
                int value = Length.ComputeIntValue(lengthAttributeValue, availableWidth, absRenderer.element);
                num = -offsetInRow + num2 - absRenderer.GetOuterWidth() - value;
            }
            lengthAttributeValue = absRenderer.element.Style().GetLengthAttributeValue(baa.bgq.Mn());
            if (!lengthAttributeValue.IsAuto())
            {
                float num3 = absRenderer.GetParent().height + absRenderer.GetParent().PaddingTop() + absRenderer.GetParent().PaddingBottom();
                int value2 = Length.ComputeIntValue(lengthAttributeValue, availableWidth, absRenderer.element);
                y = num3 - absRenderer.GetOuterHeight() - value2;
            }
            lengthAttributeValue = absRenderer.element.Style().GetLengthAttributeValue(baa.bgq.mb());
            if (!lengthAttributeValue.IsAuto())
            {
                int value3 = Length.ComputeIntValue(lengthAttributeValue, availableWidth, absRenderer.element);
                num = -offsetInRow + value3;
            }
            lengthAttributeValue = absRenderer.element.Style().GetLengthAttributeValue(baa.bgq.Mm());
            // The Mm case applies only when the row has a position, and it cancels that row
            // position. When both Mm and Mn are auto and visible content comes earlier in the row,
            // the box drops below the row by the row's height.
            if (!lengthAttributeValue.IsAuto() && row != null && row.pos != null)
            {
                int value4 = Length.ComputeIntValue(lengthAttributeValue, availableWidth, absRenderer.element);
                y = -row.pos.Y() + value4;
            }
            else if (lengthAttributeValue.IsAuto() && absRenderer.element.Style().GetLengthAttributeValue(baa.bgq.Mn()).IsAuto()
                && IsPrecededByRowContent())
            {
                y = row.GetHeight();
            }
            return new LayoutPoint(num, y);
        }

        /// <summary>
        /// Returns false for a null row, null items, or an inline-displayed box. Otherwise it scans
        /// items up to this anchor and reports whether any earlier one is neither an anchor nor a
        /// string renderer with width 0 or less.
        /// </summary>
        private bool IsPrecededByRowContent()
        {
            if (row == null || row.items == null || Renderer.IsInlineElement(absRenderer.element.GetDisplayType()))
            {
                return false;
            }
            foreach (InlineItem item in row.items)
            {
                if (item == this)
                {
                    return false;
                }
                if (!(item is AnchorRenderer) && !(item is StringRenderer
                    && ((StringRenderer)item).GetWidth() <= 0))
                {
                    return true;
                }
            }
            return false;
        }

        public BoxRenderer GetAbsRenderer()
        {
            return absRenderer;
        }

        public void SetAbsRenderer(BoxRenderer absRenderer)
        {
            this.absRenderer = absRenderer;
        }

        /// <summary>
        /// The placeholder itself does not count as absolutely positioned, and the size getters
        /// below all return 0, so it takes up no space in its row.
        /// </summary>
        public override bool IsAbsPositioned()
        {
            return false;
        }

        public override int GetMinWidth(float base_)
        {
            return 0;
        }

        public override float GetWidth()
        {
            return 0f;
        }

        public override float GetOuterWidth()
        {
            return 0f;
        }

        public override int GetHeight()
        {
            return 0;
        }

        public override int GetBaseline(Context context)
        {
            return 0;
        }

        public override int GetOuterHeight()
        {
            return 0;
        }

        /// <summary>
        /// The parent's absolute horizontal position plus this anchor's offset in its row. A parent
        /// is required.
        /// </summary>
        public override int GetAbsHorizontalPosition()
        {
            int num = 0;
            num += GetParent().GetAbsHorizontalPosition();
            if (row != null)
            {
                num += row.GetOffsetInRow(this);
            }
            return num;
        }

        /// <summary>
        /// Writes only a label; the wrapped box is not dumped.
        /// </summary>
        public override StringBuilder Dump(int mode, int indent)
        {
            StringBuilder stringBuilder = new StringBuilder(GetIndent(indent).ToString());
            stringBuilder.Append(baa.bgq.Bug());
            return stringBuilder;
        }
    }
}
