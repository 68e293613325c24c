using RallaLix.Awt;
using RallaLix.Engine.Cache.Img;
using RallaLix.Engine.Css;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Html.Doc.Bidi;
using RallaLix.Engine.Html.Doc.Css;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Doc.Render;

/// <summary>
/// Common base of boxes, rows and text pieces: holds the laid-out size and offset, and resolves
/// margins, borders and paddings (all zero here unless the element has borders), then draws the
/// background and the four border sides.
/// </summary>
public class BoxBaseRenderer : Renderer
{
    public float contentWidth;

    public int height;

    /// <summary>Offset of the content box; null until the box is laid out.</summary>
    public LayoutPoint offset;

    public int availableWidth;

    public int availableHeight;

    /// <summary>The row this item was laid out into, or null for block-level boxes.</summary>
    public RowRenderer row;

    public BoxBaseRenderer(Element element) : base(element)
    {
    }

    public virtual Style Style()
    {
        return element.Style();
    }

    public virtual int GetHeight()
    {
        return height;
    }

    public virtual void SetHeight(int height)
    {
        this.height = height;
    }

    public virtual float GetWidth()
    {
        return contentWidth;
    }

    public virtual float GetContentWidth()
    {
        return contentWidth;
    }

    public virtual float GetOuterWidth()
    {
        return GetWidth() + HorizontalExtent();
    }

    public virtual int GetOuterHeight()
    {
        return GetHeight() + VerticalExtent();
    }

    public virtual void SetOuterWidth(int width)
    {
        contentWidth = width - HorizontalExtent();
    }

    /// <summary>
    /// Absolute position of the content box: the row position and own offset added to the
    /// parent's position; a missing row or offset counts as zero.
    /// </summary>
    public override int GetAbsVerticalPosition()
    {
        if (GetParent() != null)
        {
            return (row == null ? 0 : JavaCast.ToInt(row.pos.Y())) + (offset == null ? 0 : JavaCast.ToInt(offset.Y())) + GetParent().GetAbsVerticalPosition();
        }

        return offset == null ? VerticalOffset() : JavaCast.ToInt(offset.Y());
    }

    public override int GetAbsHorizontalPosition()
    {
        if (GetParent() != null)
        {
            return (row == null ? 0 : JavaCast.ToInt(row.pos.X())) + (offset == null ? 0 : JavaCast.ToInt(offset.X())) + GetParent().GetAbsHorizontalPosition();
        }

        return offset == null ? HorizontalOffset() : JavaCast.ToInt(offset.X());
    }

    public virtual BoxRenderer ContainingBlock()
    {
        return GetParent();
    }

    public virtual Renderer AddChild(Renderer renderer)
    {
        return null;
    }

    public virtual int GetChildrenNumber()
    {
        return 0;
    }

    protected internal virtual BoxRenderer GetFirstBlockChild()
    {
        return null;
    }

    protected internal virtual BoxRenderer GetLastBlockChild()
    {
        return null;
    }

    public virtual void ResetLayout()
    {
    }

    public virtual int AlignContentToPageBreaks(Context.PageBreakRef pbObj)
    {
        return GetContext().PageBreaksCount();
    }

    public virtual Context.PageBreakRef CreateAssignedPageBreak(bool above, int extent)
    {
        return new Context.PageBreakRef(this, above, extent);
    }

    public virtual Context.PageBreakRef CreateAssignedPageBreak(bool above)
    {
        return CreateAssignedPageBreak(above, 0);
    }

    /// <summary>
    /// A break that also changes the page: a new size (turned to landscape or portrait when asked),
    /// a rotation, or a new width; a null size with a negative width resets earlier changes.
    /// requestedSpace is the room a conditional break needs on the page.
    /// </summary>
    public virtual Context.PageBreakRef CreateAssignedPageBreak(bool above, int extent, PageSize newFormat, bool rotate, bool landscape, bool portrait, Length newWidth, int requestedSpace)
    {
        Context.PageBreakRef pageBreak = CreateAssignedPageBreak(above, extent);
        if (newFormat != null && ((landscape && newFormat.height > newFormat.width) || (portrait && newFormat.width > newFormat.height)))
        {
            newFormat = newFormat.Rotate();
        }

        pageBreak.newFormat = newFormat;
        pageBreak.rotatePage = rotate;
        pageBreak.newWidth = newWidth;
        pageBreak.requestedSpace = requestedSpace;
        pageBreak.resetPageFormatChanges = newFormat == null && !rotate && newWidth != null && newWidth.IsNegative();
        return pageBreak;
    }

    public virtual int PageBreakTopOverhang()
    {
        return 0;
    }

    protected internal virtual bool IsList()
    {
        return false;
    }

    protected internal virtual bool IsListItem()
    {
        return false;
    }

    protected internal virtual bool IsFlexibleItem()
    {
        return GetParent() != null && GetParent().IsFlexibleBox();
    }

    public virtual bool IsAbsPositioned()
    {
        return element != null && element.IsAbsPositioned();
    }

    public virtual bool IsRelPositioned()
    {
        return element != null && element.IsRelPositioned();
    }

    public virtual bool IsOutOfFlowPositioned()
    {
        return IsAbsPositioned();
    }

    public virtual bool HasPercentualWidth()
    {
        Length width = GetWidthObj();
        return width != null && width.IsPercentOrCalculated();
    }

    public virtual bool IsRTL()
    {
        return element != null && element.IsRTL();
    }

    public virtual bool IsAnchor()
    {
        return false;
    }

    public virtual char GetLastContentChar()
    {
        return ' ';
    }

    public virtual bool CollapseBorders()
    {
        return false;
    }

    protected internal virtual int MarginLeft()
    {
        return 0;
    }

    protected internal virtual int MarginRight()
    {
        return 0;
    }

    protected internal virtual int MarginTop()
    {
        return 0;
    }

    protected internal virtual int MarginBottom()
    {
        return 0;
    }

    protected internal virtual int PaddingLeft()
    {
        return 0;
    }

    protected internal virtual int PaddingRight()
    {
        return 0;
    }

    protected internal virtual int PaddingTop()
    {
        return 0;
    }

    protected internal virtual int PaddingBottom()
    {
        return 0;
    }

    protected internal virtual int BorderLeft()
    {
        return element == null ? 0 : BorderWidth(element.GetBorders().left, CssConstants.BORDER_LEFT_STYLE);
    }

    protected internal virtual int BorderRight()
    {
        return element == null ? 0 : BorderWidth(element.GetBorders().right, CssConstants.BORDER_RIGHT_STYLE);
    }

    protected internal virtual int BorderTop()
    {
        return element == null ? 0 : BorderWidth(element.GetBorders().top, CssConstants.BORDER_TOP_STYLE);
    }

    protected internal virtual int BorderBottom()
    {
        return element == null ? 0 : BorderWidth(element.GetBorders().bottom, CssConstants.BORDER_BOTTOM_STYLE);
    }

    /// <summary>
    /// A side with no style, or style none or hidden, has no width whatever its border-width says.
    /// </summary>
    private int BorderWidth(Length width, string styleKey)
    {
        if (width == null || width.IsUndefined() || !element.HasBorders())
        {
            return 0;
        }

        string style = element.Style().GetAttributeValue(styleKey, null);
        if (style == null || JString.Equals(CssConstants.NONE, style) || JString.Equals(CssConstants.HIDDEN, style))
        {
            return 0;
        }

        return JMath.Max(0, Length.ComputeIntValue(width, availableWidth, element));
    }

    protected internal virtual Color BorderColorLeft(Color defaultColor)
    {
        return element.Style().GetColorAttributeValue(CssConstants.BORDER_LEFT_COLOR, defaultColor);
    }

    protected internal virtual Color BorderColorRight(Color defaultColor)
    {
        return element.Style().GetColorAttributeValue(CssConstants.BORDER_RIGHT_COLOR, defaultColor);
    }

    protected internal virtual Color BorderColorTop(Color defaultColor)
    {
        return element.Style().GetColorAttributeValue(CssConstants.BORDER_TOP_COLOR, defaultColor);
    }

    protected internal virtual Color BorderColorBottom(Color defaultColor)
    {
        return element.Style().GetColorAttributeValue(CssConstants.BORDER_BOTTOM_COLOR, defaultColor);
    }

    public virtual int HorizontalExtent()
    {
        return HorizontalBoxExtent() + MarginLeft() + MarginRight();
    }

    protected internal virtual int VerticalExtent()
    {
        return BorderTop() + BorderBottom() + PaddingTop() + PaddingBottom() + MarginTop() + MarginBottom();
    }

    protected internal virtual int HorizontalBoxExtent()
    {
        return BorderLeft() + BorderRight() + PaddingLeft() + PaddingRight();
    }

    protected internal virtual int HorizontalOffset()
    {
        return MarginLeft() + BorderLeft() + PaddingLeft();
    }

    public virtual int VerticalOffset()
    {
        return MarginTop() + BorderTop() + PaddingTop();
    }

    public virtual bool HasBorder()
    {
        return BorderLeft() > 0 || BorderRight() > 0 || BorderTop() > 0 || BorderBottom() > 0;
    }

    public virtual bool HasPadding()
    {
        return PaddingLeft() > 0 || PaddingRight() > 0 || PaddingTop() > 0 || PaddingBottom() > 0;
    }

    public virtual bool HasBackground()
    {
        if (element == null)
        {
            return false;
        }

        Color color = element.Style().GetOwnColorAttributeValue(CssConstants.BACKGROUND_COLOR, null);
        return (color != null && color.alpha > 0) || element.Style().GetAttribute(CssConstants.BACKGROUND_IMAGE) != null;
    }

    /// <summary>
    /// Sub and super text is moved by a container: super up by two fifths of the font size, sub
    /// down by a third. Returns the shift, so a non-zero result tells the caller to exit it.
    /// </summary>
    protected internal virtual float ShiftSubSup(TargetRenderContext ctx)
    {
        CSSName verticalAlign = element == null ? null : element.Style().GetOwnAttribute(CssConstants.VERTICAL_ALIGN);
        float shift = 0;
        if (ReferenceEquals(verticalAlign, CSSName.SUPER))
        {
            shift = -GetFontSize() * 2f / 5f;
        }
        else if (ReferenceEquals(verticalAlign, CSSName.SUB))
        {
            shift = GetFontSize() / 3f;
        }

        if (shift != 0)
        {
            ctx.EnterContainer(new LayoutPoint(0, shift));
        }

        return shift;
    }

    /// <summary>
    /// Right-to-left text of form fields is put into visual order, with Arabic shaping.
    /// </summary>
    protected internal virtual string ProcessRtl(string text)
    {
        if (text == null || !FontCache.IsRtlScript(text))
        {
            return text;
        }

        return new BidiText(text, element != null && element.IsRTL()).GetProcessedText();
    }

    /// <summary>
    /// Reverses the word order of right-to-left text, keeping each word as it is.
    /// </summary>
    public static string ProcessRtlWordOrder(string text)
    {
        if (text == null || !FontCache.IsRtlScript(text))
        {
            return text;
        }

        string[] words = JString.Split(text, " ");
        StringBuilder sb = new StringBuilder();
        for (int i = words.Length - 1; i >= 0; i--)
        {
            sb.Append(words[i]);
            if (i > 0)
            {
                sb.Append(' ');
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// 0 is a solid band (also used for the 3D styles), 1 dotted, 2 dashed, 3 double.
    /// </summary>
    protected internal virtual int GetLineStyle(string lineStyle)
    {
        if (JString.Equals(CssConstants.DOTTED, lineStyle))
        {
            return 1;
        }

        if (JString.Equals(CssConstants.DASHED, lineStyle))
        {
            return 2;
        }

        if (JString.Equals(CssConstants.DOUBLE, lineStyle))
        {
            return 3;
        }

        return 0;
    }

    /// <summary>
    /// Inset and groove borders are dark on the top and left sides and light on the other two,
    /// outset and ridge the other way round; any other style keeps the default colour.
    /// </summary>
    protected internal virtual Color AdjustColorToStyle(Color dark, Color light, Color defaultColor, CSSName side, string lineStyle)
    {
        bool topLeft = side == CSSName.BORDER_TOP_STYLE || side == CSSName.BORDER_LEFT_STYLE;
        if (JString.Equals(CssConstants.INSET, lineStyle) || JString.Equals(CssConstants.GROOVE, lineStyle))
        {
            return topLeft ? dark : light;
        }

        if (JString.Equals(CssConstants.OUTSET, lineStyle) || JString.Equals(CssConstants.RIDGE, lineStyle))
        {
            return topLeft ? light : dark;
        }

        return defaultColor;
    }

    /// <summary>
    /// Corner radii for a box of the given size: [0] the horizontal and [1] the vertical radii,
    /// ordered top-left, top-right, bottom-right, bottom-left, or null when no corner is rounded.
    /// Radii that would overlap along a side are scaled down together.
    /// </summary>
    protected internal virtual int[][] GetRound(int width, int height)
    {
        if (element == null)
        {
            return null;
        }

        string[] horizontal = { CssConstants.BORDER_TOP_LEFT_RADIUS, CssConstants.BORDER_TOP_RIGHT_RADIUS, CssConstants.BORDER_BOTTOM_RIGHT_RADIUS, CssConstants.BORDER_BOTTOM_LEFT_RADIUS };
        string[] vertical = { CssConstants.BORDER_TOP_LEFT_RADIUS_2, CssConstants.BORDER_TOP_RIGHT_RADIUS_2, CssConstants.BORDER_BOTTOM_RIGHT_RADIUS_2, CssConstants.BORDER_BOTTOM_LEFT_RADIUS_2 };
        int[] r1 = new int[4];
        int[] r2 = new int[4];
        bool rounded = false;
        for (int i = 0; i < 4; i++)
        {
            Length h = element.Style().GetLengthAttributeValue(horizontal[i]);
            Length v = element.Style().GetLengthAttributeValue(vertical[i]);
            if (v == null || v.IsUndefined())
            {
                v = h;
            }

            r1[i] = h == null || h.IsUndefined() ? 0 : JMath.Max(0, Length.ComputeIntValue(h, width, element));
            r2[i] = v == null || v.IsUndefined() ? 0 : JMath.Max(0, Length.ComputeIntValue(v, height, element));
            rounded |= r1[i] > 0 || r2[i] > 0;
        }

        if (!rounded)
        {
            return null;
        }

        float f = 1f;
        f = ScaleFactor(f, width, r1[0] + r1[1]);
        f = ScaleFactor(f, width, r1[3] + r1[2]);
        f = ScaleFactor(f, height, r2[0] + r2[3]);
        f = ScaleFactor(f, height, r2[1] + r2[2]);
        if (f < 1f)
        {
            for (int i = 0; i < 4; i++)
            {
                r1[i] = JavaCast.ToInt(r1[i] * f);
                r2[i] = JavaCast.ToInt(r2[i] * f);
            }
        }

        return new int[][] { r1, r2 };
    }

    private static float ScaleFactor(float f, int side, int sum)
    {
        return sum > side && sum > 0 ? JMath.Min(f, (float)JMath.Max(0, side) / sum) : f;
    }

    /// <summary>
    /// Copies corner radii grown (or, for negative values, shrunk) by the given amounts per side:
    /// horizontal radii by the left or right amount, vertical ones by the top or bottom amount.
    /// </summary>
    protected internal virtual int[][] CloneRR(int[][] corners, float left, float top, float right, float bottom)
    {
        int[] r1 = new int[4];
        int[] r2 = new int[4];
        float[] dx = { left, right, right, left };
        float[] dy = { top, top, bottom, bottom };
        for (int i = 0; i < 4; i++)
        {
            r1[i] = JMath.Max(0, JMath.Round(corners[0][i] + dx[i]));
            r2[i] = JMath.Max(0, JMath.Round(corners[1][i] + dy[i]));
        }

        return new int[][] { r1, r2 };
    }

    /// <summary>
    /// Fills the padding box with the background colour and then the background image, if any.
    /// The context's current offset is the top-left corner of the content box.
    /// </summary>
    protected internal virtual void FillBackground(TargetRenderContext ctx)
    {
        if (element == null)
        {
            return;
        }

        LayoutPoint p = ctx.GetOffsetOnPage();
        float x = p.X() - PaddingLeft();
        float y = p.Y() - PaddingTop();
        int w = JavaCast.ToInt(GetWidth()) + PaddingLeft() + PaddingRight();
        int h = GetHeight() + PaddingTop() + PaddingBottom();
        if (w <= 0 || h <= 0)
        {
            return;
        }

        int[][] corners = GetRound(w, h);
        Color color = element.Style().GetOwnColorAttributeValue(CssConstants.BACKGROUND_COLOR, null);
        if (color != null && color.alpha > 0)
        {
            Color old = ctx.GetColor();
            ctx.SetColor(color);
            if (corners != null)
            {
                ctx.FillCustomRec(x, y, w, h, corners[0], corners[1]);
            }
            else
            {
                ctx.FillRect(x, y, w, h);
            }

            if (old != null)
            {
                ctx.SetColor(old);
            }
        }

        string image = element.Style().GetAttributeValue(CssConstants.BACKGROUND_IMAGE, null);
        if (image != null && !JString.Equals(CssConstants.NONE, image))
        {
            try
            {
                CachedImage tile = element.GetDocument().GetDataCache().GetImage(image);
                if (tile != null && !tile.NotFound())
                {
                    if (corners != null)
                    {
                        ctx.ClipCustomRec(x, y, w, h, corners[0], corners[1]);
                    }

                    ctx.FillRect(tile, x, y, w, h, 0, 0, -1);
                    if (corners != null)
                    {
                        ctx.ResetClip();
                    }
                }
            }
            catch (ImageFileFormatException)
            {
                // An unreadable background image leaves the colour fill alone.
            }
        }
    }

    /// <summary>
    /// Draws the border sides around the padding box. borderToPrint -1 draws every side; 0 collects
    /// the widths in context.borders and draws the one-unit sides; any other value draws the sides
    /// of that width, so collapsed table borders can be drawn thinnest first.
    /// </summary>
    protected internal virtual void DrawBorders(TargetRenderContext context)
    {
        if (element == null || !HasBorder())
        {
            return;
        }

        int lw = BorderLeft();
        int tw = BorderTop();
        int rw = BorderRight();
        int bw = BorderBottom();
        bool collect = context.borderToPrint == 0;
        if (collect)
        {
            if (context.borders == null)
            {
                context.borders = new HashSet<float?>();
            }

            context.borders.Add(lw);
            context.borders.Add(tw);
            context.borders.Add(rw);
            context.borders.Add(bw);
        }

        bool all = context.borderToPrint == -1f;
        bool isLeft = lw > 0 && (all || context.borderToPrint == lw || (collect && lw == 1));
        bool isTop = tw > 0 && (all || context.borderToPrint == tw || (collect && tw == 1));
        bool isRight = rw > 0 && (all || context.borderToPrint == rw || (collect && rw == 1));
        bool isBottom = bw > 0 && (all || context.borderToPrint == bw || (collect && bw == 1));
        if (!(isLeft || isTop || isRight || isBottom))
        {
            return;
        }

        string ls = element.Style().GetAttributeValue(CssConstants.BORDER_LEFT_STYLE, CssConstants.NONE);
        string ts = element.Style().GetAttributeValue(CssConstants.BORDER_TOP_STYLE, CssConstants.NONE);
        string rs = element.Style().GetAttributeValue(CssConstants.BORDER_RIGHT_STYLE, CssConstants.NONE);
        string bs = element.Style().GetAttributeValue(CssConstants.BORDER_BOTTOM_STYLE, CssConstants.NONE);
        LayoutPoint pageOffset = context.GetOffsetOnPage();
        int ox = JavaCast.ToInt(pageOffset.X());
        int oy = JavaCast.ToInt(pageOffset.Y());
        int cw = JavaCast.ToInt(GetWidth());
        int ch = GetHeight();
        // Index 0 and 3 are the outer edges, 1 and 2 the inner edges of the border band.
        int[] x = new int[4];
        int[] y = new int[4];
        x[1] = ox - PaddingLeft();
        x[0] = x[1] - lw;
        x[2] = ox + cw + PaddingRight();
        x[3] = x[2] + rw;
        y[1] = oy - PaddingTop();
        y[0] = y[1] - tw;
        y[2] = oy + ch + PaddingBottom();
        y[3] = y[2] + bw;
        if (!context.IsByPageMarkup() && (y[0] >= context.GetPageHeight() || y[3] < 0))
        {
            return;
        }

        Color dark = new Color(0xaca899);
        Color light = new Color(0xece9d8);
        Color left = BorderColorLeft(AdjustColorToStyle(dark, light, dark, CSSName.BORDER_LEFT_STYLE, ls));
        Color top = BorderColorTop(AdjustColorToStyle(dark, light, dark, CSSName.BORDER_TOP_STYLE, ts));
        Color right = BorderColorRight(AdjustColorToStyle(dark, light, dark, CSSName.BORDER_RIGHT_STYLE, rs));
        Color bottom = BorderColorBottom(AdjustColorToStyle(dark, light, dark, CSSName.BORDER_BOTTOM_STYLE, bs));
        Color c = context.GetColor();
        float sw = context.GetStrokeWidth();
        bool tagged = IsTaggedOutput(context);
        if (tagged)
        {
            context.StartArtifact(GetTitle(context), x[3] - x[0], y[3] - y[0], GetLang(), null);
        }

        int[][] corners = GetRound(x[2] - x[1], y[2] - y[1]);
        if (corners != null)
        {
            // Rounded boxes are stroked along the middle of each border band.
            int[] sideCodes = { 4, 1, 2, 3 };
            bool[] drawn = { isLeft, isTop, isRight, isBottom };
            int[] widths = { lw, tw, rw, bw };
            Color[] colors = { left, top, right, bottom };
            string[] styles = { ls, ts, rs, bs };
            for (int i = 0; i < 4; i++)
            {
                if (!drawn[i])
                {
                    continue;
                }

                if (colors[i] != null)
                {
                    context.SetColor(colors[i]);
                }

                int lineStyle = GetLineStyle(styles[i]);
                context.SetStroke(new BasicStroke(widths[i]));
                context.SetDottedDashed(lineStyle == 1, lineStyle == 2);
                context.DrawCurvedLine(x[0], y[0], x[3] - x[0] - lw / 2.0 - rw / 2.0, y[3] - y[0] - tw / 2.0 - bw / 2.0, sideCodes[i], lw / 2.0, tw / 2.0, corners[0], corners[1], tw, bw, lineStyle == 3);
            }
        }
        else
        {
            context.SetStroke(new BasicStroke(1f));
            if (isLeft)
            {
                DrawLeftBorder(x, y, context, left, ls);
            }

            if (isTop)
            {
                DrawTopBorder(x, y, context, top, ts);
            }

            if (isRight)
            {
                DrawRightBorder(x, y, context, right, rs);
            }

            if (isBottom)
            {
                DrawBottomBorder(x, y, context, bottom, bs);
            }
        }

        context.SetStroke(new BasicStroke(sw));
        context.SetDottedDashed(false, false);
        if (c != null)
        {
            context.SetColor(c);
        }

        if (tagged)
        {
            context.EndArtifact();
        }
    }

    protected internal virtual void DrawTopBorder(int[] xx, int[] yy, TargetRenderContext ctx, Color bc, string ls)
    {
        DrawBorderSide(new int[] { xx[0], xx[3], xx[2], xx[1] }, new int[] { yy[0], yy[0], yy[1], yy[1] }, yy[1] - yy[0], ctx, bc, ls);
    }

    protected internal virtual void DrawBottomBorder(int[] xx, int[] yy, TargetRenderContext ctx, Color bc, string ls)
    {
        DrawBorderSide(new int[] { xx[0], xx[3], xx[2], xx[1] }, new int[] { yy[3], yy[3], yy[2], yy[2] }, yy[3] - yy[2], ctx, bc, ls);
    }

    protected internal virtual void DrawLeftBorder(int[] xx, int[] yy, TargetRenderContext ctx, Color bc, string ls)
    {
        DrawBorderSide(new int[] { xx[0], xx[0], xx[1], xx[1] }, new int[] { yy[0], yy[3], yy[2], yy[1] }, xx[1] - xx[0], ctx, bc, ls);
    }

    protected internal virtual void DrawRightBorder(int[] xx, int[] yy, TargetRenderContext ctx, Color bc, string ls)
    {
        DrawBorderSide(new int[] { xx[3], xx[3], xx[2], xx[2] }, new int[] { yy[0], yy[3], yy[2], yy[1] }, xx[3] - xx[2], ctx, bc, ls);
    }

    /// <summary>
    /// One side is the quadrilateral from its two outer corners (points 0, 1) to its two inner
    /// corners (points 2, 3). A solid side is filled, a one-unit side drawn as a line, and the
    /// dotted, dashed and double styles as strokes along the outer and inner edges.
    /// </summary>
    private void DrawBorderSide(int[] xPoints, int[] yPoints, int thickness, TargetRenderContext ctx, Color bc, string ls)
    {
        if (bc != null)
        {
            ctx.SetColor(bc);
        }

        int lineStyle = GetLineStyle(ls);
        if (thickness <= 1)
        {
            ctx.SetDottedDashed(lineStyle == 1, lineStyle == 2);
            ctx.DrawLine(xPoints[0], yPoints[0], xPoints[1], yPoints[1]);
            ctx.SetDottedDashed(false, false);
            return;
        }

        if (lineStyle == 0)
        {
            ctx.FillPolygon(xPoints, yPoints, 4);
            return;
        }

        ctx.SetDottedDashed(lineStyle == 1, lineStyle == 2);
        ctx.DrawLine(xPoints[0], yPoints[0], xPoints[1], yPoints[1]);
        ctx.DrawLine(xPoints[3], yPoints[3], xPoints[2], yPoints[2]);
        ctx.SetDottedDashed(false, false);
    }
}
