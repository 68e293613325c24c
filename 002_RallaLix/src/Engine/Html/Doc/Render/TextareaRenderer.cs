/*
 * Lays out and paints an HTML textarea as a fixed-size box. PerformLayout sizes the box from the
 * cols and rows attributes, using the font's character width and line height, and adds a scrollbar
 * strip and the horizontal extent. The block layout then fills the content inside that width.
 * During Layout, the width and height getters turn percent or calc lengths into fixed ones,
 * resolved against containing block sizes captured first; outside layout they return the raw
 * lengths. Render either registers a form field, when the target generates forms, or draws a
 * scrollbar strip with two arrows before the block content.
 */
using System;
using RenderingHints = RallaLix.Awt.RenderingHints;
using BasicStroke = RallaLix.Awt.BasicStroke;
using GeneralPath = RallaLix.Awt.GeneralPath;
using System.Collections.Generic;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Engine.Html.Doc.Elements;
using static RallaLix.Engine.Html.Doc.Style;
using RallaLix.Engine.Css;
using RallaLix.Engine.Pdf.Encryption;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Parser;
using RallaLix.Engine.Html.Doc.Render.To;
using static RallaLix.Engine.Html.Doc.Css.CssConstants;

namespace RallaLix.Engine.Html.Doc.Render
{


public sealed class TextareaRenderer : BlockRenderer
{
    /// <summary>
    /// Negative means not yet computed. GetMinWidth fills it lazily and PerformLayout recomputes it
    /// on every layout. It is zero when overflow-x or overflow-y is none, otherwise the truncated
    /// line height. Render draws the strip only when it is above zero.
    /// </summary>
    public int scrollbarWidth;
    /// <summary>
    /// True only while PerformLayout runs inside Layout; ConvertPctOrCalcToFixed resolves percent
    /// and calc lengths only while it is set.
    /// </summary>
    private bool underLayout;

    /// <summary>
    /// Containing block width captured at the start of Layout; -1 means unknown, which turns
    /// percent and calc widths into Length.UNDEFINED.
    /// </summary>
    private float containingWidth;

    /// <summary>
    /// Containing block height from GetContainingBlockHeight, with the same -1 rule as
    /// containingWidth.
    /// </summary>
    private float containingHeight;

    public TextareaRenderer(Element element) : base(element)
    {
        scrollbarWidth = -1;
        containingWidth = -1f;
        containingHeight = -1f;
    }

    /// <summary>
    /// Hides the -1 "not computed" marker by reporting 0 until a width is known.
    /// </summary>
    public override int GetScrollbarWidth()
    {
        if (scrollbarWidth < 0)
        {
            return 0;
        }
        return scrollbarWidth;
    }

    /// <summary>
    /// GetMinWidth already includes the scrollbar, so only the horizontal extent is added here.
    /// </summary>
    public override int GetOuterMinWidth(float base_)
    {
        return GetMinWidth(base_) + HorizontalExtent();
    }

	public override int GetMinWidth(float base_)
	{
	    // The flag is cleared so the base measurement sees raw percent and calc lengths rather
	    // than lengths resolved against containingWidth. It is restored in finally so an exception
	    // leaves it as it was.
	    bool prevUnderGetMinWidth = this.underLayout;
	    this.underLayout = false;
	    int num;
	    try
	    {
	        num = base.GetMinWidth(base_);
	    }
	    finally
	    {
	        this.underLayout = prevUnderGetMinWidth;
	    }
	    // Computed here only when no layout has set it yet; otherwise the width chosen by the last
	    // PerformLayout is reused.
	    if (this.scrollbarWidth < 0)
	    {
	        TextareaElement element = (TextareaElement)this.element;
	        bool hasScrollbar = element.Style().GetAttribute(OVERFLOW_X) == CSSName.NONE || element.Style().GetAttribute(OVERFLOW_Y) == CSSName.NONE;
	        this.scrollbarWidth = (hasScrollbar ? 0 : JavaCast.ToInt((double)element.GetLineHeight()));
	    }
	    return num + this.scrollbarWidth;
	}

    public override RStatus Layout(Renderer.ReflowPhase? phase)
    {
        // Both containing sizes are captured before underLayout is set, so every size getter
        // called during this layout resolves against the same values.
        this.containingWidth = ComputeContainingWidth(phase);
        this.containingHeight = GetContainingBlockHeight();
        // Resolved sizes depend on the containing block, so a cached layout is dropped whenever
        // any width or height is percent or calc.
        if (HasPercentWidthOrMargins())
        {
            ForgetLastLayout();
        }
        // The finally block clears the flag even if layout throws, so later getters return raw
        // lengths.
        this.underLayout = true;
        try
        {
            return PerformLayout(phase);
        }
        finally
        {
            this.underLayout = false;
        }
    }

    private float ComputeContainingWidth(Renderer.ReflowPhase? phase)
    {
        // Max-width measurement leaves the width unknown, so percent widths become undefined
        // instead of resolving against a container.
        if (phase.GetValueOrDefault() == Renderer.ReflowPhase.MaxWidth)
        {
            return -1f;
        }
        else if (HasCyclicPercentWidth())
        {
            return cyclicPercentBase;
        }
        else
        {
            // Outside the min-width phase, the context's container width is used when it lies
            // strictly between 0 and 16383: 600 gives 600, but 0 or 20000 give -1. In the
            // min-width phase the value left by the previous Layout is kept, starting at -1.
            var isNotMinWidthPhase = phase != Renderer.ReflowPhase.MinWidth;
            if (isNotMinWidthPhase)
            {
                var cw = GetContext().GetContainerWidth();
                return (cw > 0f && cw < 16383f) ? cw : -1f;
            }
        }
        return this.containingWidth;
    }

    public override Length GetWidthObj()
    {
        return ConvertPctOrCalcToFixed(base.GetWidthObj(), containingWidth);
    }

    public override Length GetMinWidthObj()
    {
        return ConvertPctOrCalcToFixed(base.GetMinWidthObj(), containingWidth);
    }

    public override Length GetMaxWidthObj()
    {
        return ConvertPctOrCalcToFixed(base.GetMaxWidthObj(), containingWidth);
    }

    public override Length GetHeightObj()
    {
        return ConvertPctOrCalcToFixed(base.GetHeightObj(), containingHeight);
    }

    public override Length GetMinHeightObj()
    {
        return ConvertPctOrCalcToFixed(base.GetMinHeightObj(), containingHeight);
    }

    public override Length GetMaxHeightObj()
    {
        return ConvertPctOrCalcToFixed(base.GetMaxHeightObj(), containingHeight);
    }

    private Length ConvertPctOrCalcToFixed(Length length, float containingSize)
    {
        // Outside layout, and for null or non-percent, non-calc lengths, the value passes through
        // unchanged.
        if (!underLayout || length == null || !length.IsPercentOrCalculated())
        {
            return length;
        }

        if (containingSize < 0f)
        {
            return Length.UNDEFINED;
        }
        // The length is resolved against the containing size and clamped to non-negative, so a
        // calc expression yielding -10 becomes fixed 0.
        return GetLengthFactory().Instance(Length.Type.Fixed, JMath.Max(0f, length.ComputeValue(containingSize, element)));
    }

    private bool HasPercentWidthOrMargins()
    {
        // Calls the base getters so the raw style lengths are checked, not ones already converted
        // by the overrides.
        Length[] lengths = new Length[]
        {
            base.GetWidthObj(),
            base.GetMinWidthObj(),
            base.GetMaxWidthObj(),
            base.GetHeightObj(),
            base.GetMinHeightObj(),
            base.GetMaxHeightObj()
        };
        foreach (Length d in lengths)
        {
            if (d != null && d.IsPercentOrCalculated())
            {
                return true;
            }
        }
        return false;
    }

    private float GetContainingBlockHeight()
    {
        var ancestor = GetParent();
        // Skips ancestors without an element or display type, and floating renderers, to reach the
        // box whose height is the percentage base.
        while (ancestor != null && (ancestor.element == null || ancestor.element.GetDisplayType() == null || (object)ancestor is FloatingElementRenderer))
        {
            ancestor = ancestor.GetParent();
        }
        if (ancestor == null)
        {
            return -1f;
        }
        var aHeight = ancestor.LogicalHeight();
        if (aHeight == null || aHeight.IsUndefined())
        {
            return -1f;
        }
        // A percent or calc ancestor height would itself need another base, so it is treated as
        // unknown.
        if (aHeight.IsPercentOrCalculated())
        {
            return -1f;
        }
        var v = aHeight.ComputeValue(0f, ancestor.element);
        // For box-sized ancestors, border and padding are taken out: a height of 300 with 20 of
        // vertical border and padding gives 280. The result is clamped to 0.
        if (ancestor.IsBoxSized())
        {
            v -= ancestor.VerticalBorderAndPaddingExtent();
        }
        return JMath.Max(0f, v);
    }

    private RStatus PerformLayout(Renderer.ReflowPhase? phase)
    {
        var ctx = GetContext();
        var textarea = (TextareaElement)this.element;
        bool noScrollbar = textarea.Style().GetAttribute(OVERFLOW_X) == CSSName.NONE || textarea.Style().GetAttribute(OVERFLOW_Y) == CSSName.NONE;
        // Same scrollbar rule as GetMinWidth, applied on every layout so style changes take
        // effect.
        scrollbarWidth = noScrollbar ? 0 : JavaCast.ToInt((double)textarea.GetLineHeight());
        // cols defaults to 20 and is capped at 10000. Width is cols times the truncated width of
        // one BOX_CHAR[7] glyph, plus scrollbar and horizontal extent; for example 20 × 8 + 16 + 6
        // = 182.
        int visibleCols = JMath.Min(10000, textarea.Style().GetIntAttributeValue(HtmlConstants.COLS_ATTR, 20));
        int width = visibleCols * JavaCast.ToInt((double)this.element.GetFontMetrics().GetStringWidth(BOX_CHAR[7], ctx.UsesAwt())) + scrollbarWidth + HorizontalExtent();
        this.contentWidth = width;
        bool savedCannotStretch = ctx.cannotStretch;
        // The inner block layout is held to the computed width and may not stretch. The previous
        // stretch setting and container width are restored after base.Layout and before the status
        // check, so a non-OK status still leaves the context as it was.
        ctx.cannotStretch = true;
        ctx.SetNewContainerWidth((float)width);
        RStatus status = base.Layout(phase);
        ctx.ResetNewContainerWidth();
        ctx.cannotStretch = savedCannotStretch;
        if (status != RStatus.OK)
        {
            return status;
        }
        // Height is rows (default 2, capped at 10000) times line height, so 3 rows of 18 give 54;
        // AdjustBoxSizes applies it together with the width.
        int visibleRows = JMath.Min(10000, textarea.Style().GetIntAttributeValue(HtmlConstants.ROWS_ATTR, 2));
        var height = visibleRows * this.element.GetLineHeight();
        status = AdjustBoxSizes(ctx, width, height, false);
        return status;
    }


    public override RStatus Render()
    {
        var ctx = (TargetRenderContext)GetContext();
        if (this.element == null)
        {
            return RStatus.OK;
        }
        ctx.RtlMode(GetElement().HasRtlContent(), false);

        var dir = IsRTL() || this.element.IsRTL() ? RTL : null;

        // Form output turns the textarea into a field with a bounding box. The block's own content
        // is not rendered on this path.
        if (ctx.GenerateForms())
        {
            var n1 = this.element.Style().GetOwnAttribute(DISABLED);
            var readonly1 = this.element.Style().GetOwnAttribute(READONLY);
            LayoutPoint point2 = new LayoutPoint(this.x, GetOffsetInRow());
            ctx.EnterContainer(point2);
            bool translateContainerForRelativePositioning = false;
            // Relative positioning adds a container offset by left and top, both resolved against
            // availableWidth. The flag ensures this extra container is exited later.
            if (IsRelPositioned())
            {
                int x = this.element.Style().GetLengthAttributeValue(Css.CssConstants.LEFT).ComputeIntValue(this.availableWidth, this.element);
                int y = this.element.Style().GetLengthAttributeValue(Css.CssConstants.TOP).ComputeIntValue(this.availableWidth, this.element);
                var childPoint = new LayoutPoint(x, y);
                ctx.EnterContainer(childPoint);
                translateContainerForRelativePositioning = true;
            }

            ctx.EnterContainer(this.offset);

            FillBackground(ctx);
            DrawBorders(ctx);

            var u = ctx.GetOffsetOnPage();
            // The field box covers content plus padding, measured from the current page offset. It
            // is inset 1.5 on the left and top and shrunk by 2.5 in each dimension.
            var bbox = new BBox(u.X() - PaddingLeft() + 1.5f, u.Y() - PaddingTop() + 1.5f, this.contentWidth + PaddingLeft() + PaddingRight() - 2.5f, this.height + PaddingTop() + PaddingBottom() - 2.5f);

            // 0 is left, 1 is centre and 2 is right. Centre is checked first, so a centred RTL
            // textarea stays centred.
            int justification = 0;

            if (this.element.TextAlign().GetValueOrDefault() == RallaLix.Engine.Html.Doc.Style.TextAlign.Center)
            {
                justification = 1;
            }
            else if (this.element.TextAlign().GetValueOrDefault() == RallaLix.Engine.Html.Doc.Style.TextAlign.Right || this.element.IsRTL())
            {
                justification = 2;
            }

            var fieldFont = GetFormFieldFont();

            // A field is added only when the page offset is not above the page top.
            if (u.Y() >= 0)
            {
                try
                {
                    ctx.AddFormElement(this.element, 7, bbox, this.element.GetContent(), readonly1 == null ? null : readonly1.ToString(), false, null, false, n1 != null, 0, justification, fieldFont, this.element.GetFontSize(), this.element.GetDocument().GetFormFontCharRange(), GetTitle(ctx), GetLang(), dir);
                }
                catch (CryptographyException e)
                {
                    // Encryption failures are printed and skipped, so the containers below are
                    // still exited and rendering goes on.
                    JThrowable.PrintStackTrace(e);
                }
            }

            // These exits match the two or three EnterContainer calls above, in reverse order.
            ctx.ExitContainer();

            ctx.ExitContainer();

            if (translateContainerForRelativePositioning)
            {
                ctx.ExitContainer();
            }
            return RStatus.OK;
        }

        // Non-form output paints the scrollbar strip and arrows, then the block content through
        // base.Render.
        if (scrollbarWidth > 0)
        {
            ctx.EnterContainer(this.offset);
            bool transformed = ApplyTransform(ctx);

            // GetBaseline returns the bottom of the box, so subtracting it from the row baseline
            // places the box's top.
            LayoutPoint point = new LayoutPoint(this.x, this.row == null ? 0 : this.row.baseline - GetBaseline(ctx));

            ctx.EnterContainer(point);

            LayoutPoint offsetOnPage = ctx.GetOffsetOnPage();
            TextareaElement textarea = (TextareaElement)this.element;
            Color borderColor = this.element.Style().GetColorAttributeValue(BORDER_COLOR, null);

            Color originalColor = ctx.GetColor();
            if (borderColor != null)
            {
                ctx.SetColor(borderColor);
            }
            int offsetX = JavaCast.ToInt((double)offsetOnPage.X());
            int offsetY = JavaCast.ToInt((double)offsetOnPage.Y());
            // Arrow size: for a line height of 20, origin is max(2, 5) = 5 and s becomes 20 - 10 =
            // 10. The shifts then round s down to an even number.
            int s = JavaCast.ToInt((double)textarea.GetLineHeight());
            int origin = JMath.Max(2, s / 4);
            s -= origin * 2;
            s >>= 1;
            s <<= 1;
            // a is the arrows' left edge: 0 in RTL, otherwise near the content's right edge plus
            // right padding. b is the top of the upper arrow, 2 + 2 = 4 for the numbers above.
            int a = this.element.IsRTL() ? 0 : JavaCast.ToInt((double)this.contentWidth) - s - origin - 1 + PaddingRight();
            int b = origin / 2 + s / 4;

            Color color1 = this.element.Style().GetColorAttributeValue(SCROLLBAR_HIGHLIGHT_COLOR, new Color(BoxRenderer.scrollbarHighlightColor));
            Color color2 = this.element.Style().GetColorAttributeValue(SCROLLBAR_ARROW_COLOR, new Color(BoxRenderer.scrollbarArrowColor));
            ctx.SetColor(color1);
            // The strip spans the full padded height. It sits at the left padding edge in RTL,
            // otherwise one line height in from the content's right edge.
            ctx.FillRect(offsetX + (this.element.Style().IsRTL() ? -PaddingLeft() : JavaCast.ToInt((double)this.contentWidth) - JavaCast.ToInt((double)textarea.GetLineHeight()) + PaddingRight()), offsetY - PaddingTop(), scrollbarWidth, this.height + PaddingTop() + PaddingBottom());

            // Anti-aliasing is saved here and restored afterwards, so only the arrows are drawn
            // smoothed.
            object oldAA = ctx.GetRenderingHint(RenderingHints.KEY_ANTIALIASING);
            ctx.SetRenderingHint(RenderingHints.KEY_ANTIALIASING, RenderingHints.VALUE_ANTIALIAS_ON);
            ctx.SetColor(color2);
            ctx.SetPaint(color2);
            ctx.SetStroke(new BasicStroke(s / 12.0f));

            // Three points form an upward chevron: both ends lie s/2 below an apex centred between
            // them.
            int[] xPoints = new int[] { a, s / 2 + a, s + a };
            int[] yPoints = new int[] { s / 2 + b, b, s / 2 + b };

            float borderWidth = this.BorderRight();
            ctx.SetStroke(new BasicStroke(borderWidth));

            var gp = new GeneralPath(0, xPoints.Length);
            gp.MoveTo(offsetX + xPoints[0], offsetY + yPoints[0]);

            for (int n = 1; n < xPoints.Length; n++)
            {
                gp.LineTo(offsetX + xPoints[n], offsetY + yPoints[n]);
            }
            ctx.Draw(gp);

            // The lower arrow mirrors the upper one near the box bottom. With height 100, origin 5
            // and s 10, b = 100 - 2 - 7 - 1 = 90; the middle point is lower, so this arrow points
            // down.
            b = this.height - origin / 2 - s * 3 / 4 - 1;

            yPoints = new int[] { b, s / 2 + b, b };

            gp = new GeneralPath(0, xPoints.Length);
            gp.MoveTo(offsetX + xPoints[0], offsetY + yPoints[0]);

            for (int n = 1; n < xPoints.Length; n++)
            {
                gp.LineTo(offsetX + xPoints[n], offsetY + yPoints[n]);
            }

            ctx.Draw(gp);

            ctx.SetRenderingHint(RenderingHints.KEY_ANTIALIASING, oldAA);
            // Stroke is reset to width 1 rather than to a saved value.
            ctx.SetStroke(new BasicStroke(1));
            ctx.SetColor(originalColor);

            ctx.ExitContainer();

            if (transformed)
            {
                ResetTransform(ctx);
            }

            ctx.ExitContainer();
        }
        base.Render();
        return RStatus.OK;
    }

    /// <summary>
    /// Returns a page break position that avoids cutting through a row. The first row whose bottom
    /// passes limit decides, and the break moves up to that row's top only if the top lies after
    /// from and not past limit. With boxTop 100, rows of height 20 at 0, 20 and 40, from 90 and
    /// limit 150, the row at 140 ends at 160, so the result is 140. With no rows, or when every row
    /// fits, limit is returned.
    /// </summary>
    public int LineAlignedBreak(int boxTop, int from, int limit)
    {
        if (this.rows == null)
        {
            return limit;
        }
        var myY = boxTop + VerticalOffset();
        foreach (RowRenderer rr in this.rows)
        {
            var rrY = myY + JavaCast.ToInt((double)rr.pos.Y());
            if (rrY + rr.GetHeight() > limit)
            {
                return rrY > from && rrY <= limit ? rrY : limit;
            }
        }
        return limit;
    }

    public override int GetBaseline(Context context)
    {
        // The baseline is the bottom edge, which Render and Dump use to place the box above its
        // row's baseline.
        return VerticalOffset() + GetHeight();
    }

    public override float GetWidth()
    {
        // contentWidth holds the full width set by PerformLayout, including scrollbar and
        // horizontal extent.
        return this.contentWidth;
    }

    public override float GetOuterWidth()
    {
        return this.outerWidth;
    }

	public override StringBuilder Dump(int mode, int indent)
	{
	    StringBuilder sb = new StringBuilder(GetIndent(indent).ToString());
	    sb.Append("[").Append(this.element != null ? this.element.GetTag() : "anon");
	    // Modes above 4 add position and size; top is computed the same way as the row placement
	    // in Render.
	    if (mode > 4)
	    {
	        sb.Append(" offsetLeft=").Append(this.offset.X() + this.x).Append(" top=")
	            .Append(this.offset.Y() + (this.row == null ? 0 : this.row.baseline) - GetBaseline(null)).Append(" width=")
	            .Append(JavaCast.ToInt((double)this.contentWidth)).Append(" height=")
	            .Append(this.height).Append("]");
	    }
	    else
	    {
	        sb.Append("]");
	    }
	    return sb;
	}

	/// <summary>
	/// Only the position is stored; no layout is redone here.
	/// </summary>
	public override void SetX(float x)
	{
	    this.x = x;
	}

	public override void AssignToRow(RowRenderer row)
	{
	    this.row = row;
	}
}
}
