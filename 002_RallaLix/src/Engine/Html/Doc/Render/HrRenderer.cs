/*
 * Lays out and draws a horizontal rule box that also takes part in row layout as an inline item.
 * Layout turns on the cyclic percent base only when one is set, runs LayoutImpl, and always turns
 * it off afterwards. LayoutImpl computes the content width, then the horizontal margins, the outer
 * width and the offset, and finally checks for page breaks. In max-width measuring, the content
 * width comes from the min-width instead. Render draws the rule through whichever target context
 * is active, with separate paths for DOCX output, RTF output and all other targets. The x position
 * and row come from the row layout through SetX and AssignToRow.
 */
namespace RallaLix.Engine.Html.Doc.Render
{
    using RallaLix.Engine.Css;
    using RallaLix.Engine.Html.Parser;
    using RallaLix.Engine.Html.Doc.Elements;
    using RallaLix.Engine.Html.Doc.Render.To;
    using RallaLix.Engine.Html.Doc.Util;
    using RallaLix.Java.Lang;

    public class HrRenderer : BoxRenderer, InlineItem
    {
        public float x = 0;

        public int baseline = 0;

        public HrRenderer(Element element) 
            : base(element)
        {
        }

        public override RStatus Layout(Renderer.ReflowPhase? phase)
        {
            // The flag is set only when cyclicPercentBase is a number. The finally block clears it
            // even if layout throws, so later calls do not use a stale base.
            applyCyclicPercentBase = !JFloat.IsNaN(cyclicPercentBase);
            try
            {
                return LayoutImpl(phase);
            }
            finally
            {
                applyCyclicPercentBase = false;
            }
        }

        private RStatus LayoutImpl(Renderer.ReflowPhase? phase)
        {
            Context ctx = GetContext();

            // Available width and page height are truncated to int and also serve as the base for
            // later width values.
            availableWidth = JavaCast.ToInt(ctx.GetContainerWidth());
            availableHeight = JavaCast.ToInt(ctx.GetPageHeight());

            float marginLeft = 0;
            float marginRight = 0;
            string lineHeight = null;
            RStatus status = AdjustBoxSizes(ctx, marginLeft, marginRight, false);
            // Percentages resolve against cyclicPercentBase when it is 0 or more, otherwise
            // against the available width. A NaN base fails the comparison and falls back to the
            // available width.
            float pblock = cyclicPercentBase >= 0 ? cyclicPercentBase : availableWidth;
            // When measuring max width, the content width is replaced only if the width is
            // undefined, a percentage or calculated; a fixed width keeps the earlier value. The
            // margin base becomes 0.
            if (phase == ReflowPhase.MaxWidth || ctx.maxContentMeasure)
            {
                Length widthObj = GetWidthObj();
                if (widthObj.IsUndefined() || widthObj.IsPercentOrCalculated())
                {
                    contentWidth = GetContentMaxWidth();
                }
                pblock = 0;
            }
            else
            {
                contentWidth = GetContentWidth(pblock);
            }
            if (lineHeight == null || JString.EqualsIgnoreCase("left", lineHeight))
            {
                // Both margins are cleared to 0, then replaced by the values computed from the
                // containing block, the percentage base and the current width.
                SetMarginStart(0);
                SetMarginEnd(0);
                ComputedMarginValues margins = ComputeHorizontalMargins(ContainingBlock(), pblock, GetWidth());
                SetMarginStart(margins.start);
                SetMarginEnd(margins.end);
            }
            else if (lineHeight == null || JString.EqualsIgnoreCase("right", lineHeight))
            {
                // Right placement puts the remaining space in the start margin, for example 600 -
                // 400 = 200.
                SetMarginStart(availableWidth - JavaCast.ToInt(GetWidth()));
            }
            // For example, a content width of 400 plus a horizontal extent of 20 gives an outer
            // width of 420.
            outerWidth = JavaCast.ToInt(contentWidth) + HorizontalExtent();
            offset = new LayoutPoint(HorizontalOffset(), VerticalOffset());
            // Runs after the offset is set, so the page break check sees the final position.
            CheckForPageBreaks(ctx);
            return status;
        }

        public override float GetX()
        {
            return x;
        }

        public virtual int GetBaseline(Context context)
        {
            // The baseline is the box height, which places the rule's bottom edge on the row
            // baseline.
            return height;
        }

        public override float GetWidth()
        {
            return contentWidth;
        }

        public override int GetMinWidth(float base_)
        {
            // A rule can shrink to nothing, so it adds no minimum width to its container.
            return 0;
        }

        public override int GetMaxWidth(float base_)
        {
            Length widthObj = GetWidthObj();
            // An undefined or relative width cannot be measured here, so only the min-width based
            // value counts. Otherwise the larger of the two is used; for example, a min of 100 and
            // a box-sized width of 300 with an extent of 20 gives 280.
            if (widthObj.IsUndefined() || widthObj.IsPercentOrCalculated())
            {
                return JavaCast.ToInt(GetContentMaxWidth());
            }
            return JavaCast.ToInt(JMath.Max(GetContentMaxWidth(), widthObj.ComputeValue(availableWidth, element) -
                    (IsBoxSized() ? HorizontalBorderAndPaddingExtent() : 0)));
        }

        private float GetContentWidth(float pblock)
        {
            int borderAndPaddingExtent = HorizontalBorderAndPaddingExtent();
            float extent = IsBoxSized() ? borderAndPaddingExtent : 0;
            float width;
            // A full-width rule fills the percentage base minus border, padding and both margins.
            // For example, 600 - 10 - 20 - 30 gives 540.
            if (IsWidthSpecifiedFromLogicalAttrs())
            {
                width = pblock - borderAndPaddingExtent - ResolveMargin(((EmptyBlockElement)element).GetMargins().left, pblock)
                        - ResolveMargin(((EmptyBlockElement)element).GetMargins().right, pblock);
            }
            else
            {
                width = GetWidthObj().ComputeValue(availableWidth, element) - extent;
            }
            // Only a positive max-width caps the width. A positive min-width is applied
            // afterwards, so it wins over max-width, and the result is never below 0.
            Length maxWidthObj = GetMaxWidthObj();
            if (!maxWidthObj.IsUndefined() && maxWidthObj.IsPositive())
            {
                width = JMath.Min(width, maxWidthObj.ComputeValue(availableWidth, element) - extent);
            }
            Length minWidthObj = GetMinWidthObj();
            if (!minWidthObj.IsUndefined() && minWidthObj.IsPositive())
            {
                width = JMath.Max(width, minWidthObj.ComputeValue(availableWidth, element) - extent);
            }
            return JMath.Max(0, width);
        }

        private bool IsWidthSpecifiedFromLogicalAttrs()
        {
            Length logicalWidthAttribute = element.GetLogicalWidth();
            // An undefined logical width counts as full width. So does a percentage that resolves
            // to 1 against a base of 1, that is, 100%.
            return logicalWidthAttribute.IsUndefined()
                    || (logicalWidthAttribute.IsPercent() && logicalWidthAttribute.ComputeValue(1, element) == 1);
        }

        private int ResolveMargin(Length lengthObj, float cbWidth)
        {
            // A null or auto margin resolves to 0.
            if (lengthObj != null && (!lengthObj.IsAuto()))
            {
                return Length.ComputeIntValue(lengthObj, cbWidth, element);
            }
            return 0;
        }

        private float GetContentMaxWidth()
        {
            Length minWidthObj = GetMinWidthObj();
            // Only an absolute min-width gives a content maximum; border and padding are
            // subtracted from it for box-sized boxes, with a floor of 0.
            if (minWidthObj.IsUndefined() || minWidthObj.IsPercentOrCalculated())
            {
                return 0;
            }
            return JMath.Max(0, minWidthObj.ComputeValue(availableWidth, element) - (IsBoxSized() ? HorizontalBorderAndPaddingExtent() : 0));
        }

        public override RStatus Render()
        {
            TargetRenderContext targetContext = (TargetRenderContext)GetContext();
            targetContext.EnterContainer(offset);
            bool mustResetTransform = ApplyTransform(targetContext);
            FillBackground(targetContext);
            // For a full-width rule, the drawn width includes border and padding; otherwise it is
            // the content width alone.
            float width = IsWidthSpecifiedFromLogicalAttrs() ? contentWidth + HorizontalBorderAndPaddingExtent() : contentWidth;
            int intWidth = JavaCast.ToInt(width);
            if (targetContext.IsDocx())
            {
                // DOCX output also takes the width as a percentage of the available width, for
                // example 300 of 600 gives 50.
                int wPercent = JavaCast.ToInt(width * 100 / availableWidth);
                Color NOSHADE_color = element.Style().GetColorAttributeValue(CSSName.COLOR, null);
                Color color = element.Style().GetColorAttributeValue(CSSName.BACKGROUND_COLOR, null);
                // Only the DocxRenderContext call also receives the top and bottom margins.
                if (targetContext is DocxRenderContext)
                {
                    ((DocxRenderContext)targetContext).DrawHorizontalRule(wPercent, intWidth, height, element.TextAlign(null), NOSHADE_color, color,
                            MarginTop(), MarginBottom());
                }
                else
                {
                    targetContext.DrawHorizontalRule(wPercent, intWidth, height, element.TextAlign(null), NOSHADE_color, color);
                }
            }
            else if (targetContext is RtfRenderContext)
            {
                Color nshadeColor = element.Style().GetColorAttributeValue(CSSName.COLOR, null);
                // With no top or bottom border, the background color is used instead of the text
                // color. The RTF rule's thickness then includes both borders.
                if ((BorderTop() + BorderBottom()) == 0)
                {
                    nshadeColor = element.Style().GetColorAttributeValue(CSSName.BACKGROUND_COLOR, null);
                }
                if (nshadeColor != null)
                {
                    ((RtfRenderContext)targetContext).DrawHorizontalRule(BorderTop() + height + BorderBottom(), intWidth, element.TextAlign(
                            null), nshadeColor);
                }
                else
                {
                    targetContext.DrawHorizontalRule(height, intWidth, element.TextAlign(null));
                }
            }
            else
            {
                // Other targets get the content width only, without border or padding.
                targetContext.DrawHorizontalRule(height, JavaCast.ToInt(contentWidth), element.TextAlign(null));
            }
            DrawBorders(targetContext);
            if (mustResetTransform)
            {
                // The transform is reset after the borders are drawn and before leaving the
                // container, in the reverse order of how both were entered.
                ResetTransform(targetContext);
            }
            targetContext.ExitContainer();
            return RStatus.OK;
        }

        public override string ToString()
        {
            return HtmlConstants.HR.ToString();
        }

        public override StringBuilder Dump(int mode, int indent)
        {
            // Detail levels below 5 produce no output for this node.
            if (mode < 5)
            {
                return new StringBuilder();
            }
            StringBuilder outBuilder = GetIndent(indent);
            string tagName = ToString();
            return new StringBuilder(outBuilder.ToString())
                    .Append("<")
                    .Append(tagName)
                    .Append(">, x:")
                    .Append(x)
                    .Append(", width:")
                    .Append(contentWidth)
                    .Append(", height:")
                    .Append(height);
        }

        public override Renderer AddChild(Renderer renderer)
        {
            // A rule holds no children; null signals that nothing was added.
            return null;
        }

        public override int GetChildrenNumber()
        {
            return 0;
        }

        public virtual void SetX(float x)
        {
            this.x = x;
        }

        public virtual void AssignToRow(RowRenderer row)
        {
            this.row = row;
        }

        public virtual char GetFirstContentChar()
        {
            // A space stands in for content, since the rule has no text.
            return ' ';
        }
    }
}
