/*
 * Lays out and paints one image box, either a bitmap or an SVG, whose source is looked up in the
 * document's data cache from the element's CSSName.BGWMRCF style value. Layout starts from the
 * image's intrinsic size and applies width, height, min and max constraints while keeping the
 * aspect ratio. When the box would be too wide and the context can stretch, layout returns a
 * status carrying the width it needs. Render and DoesNotPrintToPage both enter the box offset and
 * then the row offset, which comes from SetX and AssignToRow, and exit them in reverse order. The
 * loaded image, the cached SVG tag instance and the lazily allocated id are shared across these
 * calls; Render reloads the image if a previous render released it.
 */
using RallaLix.Engine.Cache.Img;
using RallaLix.Engine.Html.Parser;
using RallaLix.Engine.Html.Doc.Css;
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Rtf;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;

namespace RallaLix.Engine.Html.Doc.Render;

/// <summary>
/// Leaf box that sits in a row as an inline item; it never accepts children.
/// </summary>
public sealed class ImageRenderer : BoxRenderer, InlineItem
{
    /// <summary>
    /// Horizontal position inside the row, set by SetX. It becomes the x of the row offset in
    /// Render and DoesNotPrintToPage and is added to offset.X() in Dump.
    /// </summary>
    private float inlineX;

    /// <summary>
    /// Stays null when there is no reference or loading threw ImageFileFormatException. Render
    /// retries the load and, outside by-page markup, flushes and clears it afterwards.
    /// </summary>
    private CachedImage image;

    /// <summary>
    /// SVG handler instance built on first need in GetMinWidth or Render and reused after that;
    /// LayoutImage builds its own local instance instead.
    /// </summary>
    private CustomTag svgTag;

    /// <summary>
    /// -1 means no id has been allocated yet; GetID allocates one on demand and Render sets it back
    /// to -1 at the end.
    /// </summary>
    protected internal int id;

    public ImageRenderer(Element element) : base(element)
    {
        id = -1;
        // A null reference skips loading, and a format error is swallowed; either way the image
        // stays null and layout treats the intrinsic size as 0 by 0.
        string imageRef = element.Style().GetAttributeValue(CSSName.BGWMRCF, null);
        if (imageRef != null)
        {
            try
            {
                image = element.GetDocument().GetDataCache().GetImage(imageRef);
            }
            catch (RallaLix.Engine.Cache.Img.ImageFileFormatException)
            {
            }
        }
    }

    public override int GetOuterMinWidth(float base_)
    {
        // The outer minimum adds the horizontal extent to the content minimum.
        return GetMinWidth(base_) + HorizontalExtent();
    }

    public override int GetMinWidth(float base_)
    {
        // Starts from the intrinsic width. For an SVG, the tag is parsed and measured only while
        // svgTag is still null; later calls take the else branch and use image.GetWidth().
        int minWidth = 0;
        if (image != null)
        {
            try
            {
                if (image.GetType().GetValueOrDefault() == CachedImage.ImageType.SVG && svgTag == null)
                {
                    // The SVG bytes are decoded as UTF-8 and handed to the SVG tag handler
                    // together with the document font cache, then measured against base_ truncated
                    // to an int.
                    svgTag = image.cache.GetTagHandler(HtmlConstants.SVG.ToString()).GetInstance(JString.NewString(image.GetBytes(), StandardCharsets.UTF_8), GetElement().GetDocument().GetFontCache());
                    minWidth = svgTag.GetWidth(JavaCast.ToInt((double)base_));
                }
                else
                {
                    minWidth = image.GetWidth();
                }
            }
            catch (ForcedTerminationException)
            {
            }
            catch (RallaLix.Engine.Cache.Img.ImageFileFormatException)
            {
            }
        }

        // When box sizing applies, the box extent is subtracted at the end, because specified
        // lengths then include padding and border.
        int boxExtent = 0;
        if (IsBoxSized())
        {
            boxExtent = HorizontalBoxExtent();
        }

        Length length = GetWidthObj();
        // A percent or calculated width shrinks with its container, so it only claims 1; any other
        // non-auto width replaces the intrinsic width.
        if (length.IsPercentOrCalculated())
        {
            minWidth = 1;
        }
        else if (!length.IsAuto() && !length.IsPercentOrCalculated())
        {
            minWidth = Length.ComputeIntValue(length, base_, element);
        }

        length = GetMinWidthObj();
        // A fixed min-width can only raise the result.
        if (!length.IsAuto() && !length.IsPercentOrCalculated())
        {
            minWidth = JMath.Max(minWidth, Length.ComputeIntValue(length, base_, element));
        }

        // For floats, any non-auto width, including a percentage resolved against base_, acts as a
        // floor.
        if (IsFloating())
        {
            length = GetWidthObj();
            if (!length.IsAuto())
            {
                minWidth = JMath.Max(minWidth, Length.ComputeIntValue(length, base_, element));
            }
        }

        // Example: intrinsic width 120 with auto widths and a box-sized horizontal box extent of
        // 10 returns 110; without box sizing it returns 120.
        return minWidth - boxExtent;
    }

    public override RStatus Layout(ReflowPhase? phase)
    {
        // The flag is cleared in finally, so it stays true only while this image is being laid
        // out, even on an early return or an exception.
        applyCyclicPercentBase = true;
        try
        {
            return LayoutImage(phase);
        }
        finally
        {
            applyCyclicPercentBase = false;
        }
    }

    private RStatus LayoutImage(ReflowPhase? phase)
    {
        Context context = GetContext();
        availableWidth = JavaCast.ToInt((double)context.GetContainerWidth());
        // In the AlignPercentual phase the available height and the relative height base are kept
        // from the earlier pass; only the width is refreshed.
        if (phase.GetValueOrDefault() != ReflowPhase.AlignPercentual)
        {
            availableHeight = JavaCast.ToInt((double)context.GetPageHeight());
            UpdateRelativeHeightCalculationBase(context);
        }

        ResetComputedMargins();
        int hExtent = HorizontalExtent();
        int vExtent = VerticalExtent();
        try
        {
            int intrinsicWidth, intrinsicHeight;
            if (image == null)
            {
                intrinsicWidth = 0;
                intrinsicHeight = 0;
            }
            else if (image.GetType().GetValueOrDefault() == CachedImage.ImageType.SVG)
            {
                // A new SVG instance is built for each layout. Its width is asked against the
                // available width less the horizontal extent, and its height against the available
                // width less the vertical extent.
                CustomTag svg = image.cache.GetTagHandler(HtmlConstants.SVG.ToString()).GetInstance(JString.NewString(image.GetBytes(), StandardCharsets.UTF_8), GetElement().GetDocument().GetFontCache());
                intrinsicWidth = svg.GetWidth(availableWidth - hExtent);
                intrinsicHeight = svg.GetHeight(availableWidth - vExtent);
            }
            else
            {
                intrinsicWidth = image.GetWidth();
                intrinsicHeight = image.GetHeight();
            }

            // The ratio is height over width and defaults to 1 for a zero width; for example 200
            // by 100 gives 0.5.
            float aspectRatio = 1f;
            if (intrinsicWidth > 0)
            {
                aspectRatio = (float)intrinsicHeight / (float)intrinsicWidth;
            }

            float targetWidth = intrinsicWidth;
            float targetHeight = intrinsicHeight;
            bool autoWidth = true;
            bool autoHeight = true;
            int hBoxExtent = HorizontalBoxExtent();
            int vBoxExtent = VerticalBoxExtent();
            // With box sizing, hExtent shrinks to margins only and the box extents are later
            // subtracted from specified sizes. Otherwise both box extents are zero, so specified
            // sizes are used directly as content sizes.
            if (IsBoxSized())
            {
                hExtent = HorizontalMargins();
            }
            else
            {
                hBoxExtent = 0;
                vBoxExtent = 0;
            }

            // contentWidth starts at the larger of the intrinsic width and the space left over,
            // and it serves as the limit for deciding whether a specified width is too wide.
            contentWidth = JMath.Max(intrinsicWidth, availableWidth - hExtent);
            float maxWidth = -1f;
            Length widthLength = GetWidthObj();
            float minWidth, maxHeight;
            Length heightLength;
            float minHeight;
            ComputedMarginValues margins;
            if (!widthLength.IsAuto())
            {
                float specifiedWidth = Length.ComputeValue(widthLength, (float)availableWidth, element);
                // A width larger than the limit is kept only when the context cannot stretch;
                // otherwise layout stops and returns the width it needs, including hExtent, in the
                // status.
                if (specifiedWidth > contentWidth)
                {
                    if (context.cannotStretch)
                    {
                        targetWidth = specifiedWidth - hBoxExtent;
                    }
                    else
                    {
                        return new RStatus(specifiedWidth + hExtent);
                    }
                }
                else if (specifiedWidth > 0f)
                {
                    targetWidth = specifiedWidth - hBoxExtent;
                }

                if (specifiedWidth > 0f)
                {
                    autoWidth = false;
                }

                // For floats, the specified width also becomes maxWidth, but a non-auto max-width
                // below replaces it.
                if (IsFloating())
                {
                    maxWidth = specifiedWidth - hBoxExtent;
                }
            }

            widthLength = GetMaxWidthObj();
            if (!widthLength.IsAuto())
            {
                maxWidth = Length.ComputeValue(widthLength, (float)availableWidth, element);
                // max-width only clamps when positive and smaller than the current target.
                if (maxWidth > 0f && targetWidth > maxWidth)
                {
                    targetWidth = maxWidth - hBoxExtent;
                }
            }

            minWidth = -1f;
            widthLength = GetMinWidthObj();
            if (!widthLength.IsAuto())
            {
                minWidth = Length.ComputeValue(widthLength, (float)availableWidth, element);
                if (minWidth > 0f)
                {
                    // An oversized min-width follows the same stretch rule as width, except that
                    // the cannot-stretch branch sets targetWidth to minWidth plus hExtent.
                    if (minWidth > contentWidth)
                    {
                        if (context.cannotStretch)
                        {
                            targetWidth = minWidth + hExtent;
                        }
                        else
                        {
                            return new RStatus(minWidth + hExtent);
                        }
                    }

                    if (targetWidth < minWidth)
                    {
                        targetWidth = minWidth - hBoxExtent;
                    }

                    autoWidth = false;
                }
            }

            // Height follows any width change through the ratio; for example 200 by 100 scaled to
            // width 300 gives height 150.
            if (targetWidth != intrinsicWidth)
            {
                targetHeight = aspectRatio * targetWidth;
            }

            maxHeight = -1f;
            heightLength = GetHeightObj();
            if (!heightLength.IsAuto())
            {
                // Heights, including percentages, are also resolved against availableWidth.
                float specifiedHeight = Length.ComputeValue(heightLength, (float)availableWidth, element);
                if (specifiedHeight > 0f)
                {
                    targetHeight = specifiedHeight - vBoxExtent;
                    autoHeight = false;
                }
            }

            heightLength = GetMaxHeightObj();
            if (!heightLength.IsAuto())
            {
                maxHeight = Length.ComputeValue(heightLength, (float)availableWidth, element);
                // Clamping to max-height marks the height as explicit.
                if (maxHeight - vBoxExtent > 0f && targetHeight > maxHeight - vBoxExtent)
                {
                    targetHeight = maxHeight - vBoxExtent;
                    autoHeight = false;
                }
            }

            minHeight = -1f;
            heightLength = GetMinHeightObj();
            if (!heightLength.IsAuto())
            {
                minHeight = Length.ComputeValue(heightLength, (float)availableWidth, element);
                if (minHeight - vBoxExtent > 0f)
                {
                    if (minHeight - vBoxExtent > targetHeight)
                    {
                        targetHeight = minHeight - vBoxExtent;
                    }

                    autoHeight = false;
                }
            }

            // With both dimensions auto, for example a 200 by 100 image with 500 available:
            // contentWidth 500 is not below targetWidth 200, so the box becomes 200 by 100.
            if (autoHeight & autoWidth)
            {
                if (contentWidth < targetWidth)
                {
                    height = JavaCast.ToInt((double)(aspectRatio * contentWidth));
                }
                else
                {
                    contentWidth = targetWidth;
                    height = JavaCast.ToInt((double)targetHeight);
                }
            }
            else if (autoHeight && !autoWidth)
            {
                contentWidth = targetWidth;
                height = JavaCast.ToInt((double)(aspectRatio * targetWidth));
            }
            else if (!autoHeight & autoWidth)
            {
                contentWidth = targetHeight / aspectRatio;
                height = JavaCast.ToInt((double)targetHeight);
            }
            else
            {
                contentWidth = targetWidth;
                height = JavaCast.ToInt((double)targetHeight);
            }

            // For RTF and DOCX output, the height is capped at 90% of the available width times
            // the page height-to-width ratio. For example, width 400 on a page twice as high as
            // wide caps the height at 720; only when the height is within that cap is an overwide
            // image scaled down to the available width.
            if (context is RtfRenderContext || context is DocxRenderContext)
            {
                if (availableWidth > 0)
                {
                    PageSize pageSize = ((TargetRenderContext)context).pageSize;
                    float pageRatio = pageSize.height / pageSize.width;
                    float maxImageHeight = availableWidth * pageRatio * 0.9f;
                    if (height > maxImageHeight)
                    {
                        height = JavaCast.ToInt((double)maxImageHeight);
                        contentWidth = maxImageHeight / aspectRatio;
                    }
                    else if (contentWidth > availableWidth)
                    {
                        contentWidth = availableWidth;
                        height = JavaCast.ToInt((double)(aspectRatio * contentWidth));
                    }
                }
            }

            // Margins are cleared first and then set from ComputeHorizontalMargins, using the
            // containing block, the available width and the new content width.
            outerWidth = JavaCast.ToInt((double)contentWidth) + hExtent;
            SetMarginStart(0);
            SetMarginEnd(0);
            margins = ComputeHorizontalMargins(ContainingBlock(), availableWidth, GetWidth());
            SetMarginStart(margins.start);
            SetMarginEnd(margins.end);
            // This offset is the first container entered by Render and DoesNotPrintToPage, and it
            // is also read by GetAbsHorizontalPosition and Dump.
            offset = new LayoutPoint(HorizontalOffset(), VerticalOffset());
            // A final overflow check lets a context that can stretch lay the box out again with
            // the reported width.
            if (outerWidth > availableWidth && !context.cannotStretch)
            {
                return new RStatus(outerWidth);
            }
        }
        catch (RallaLix.Engine.Cache.Img.ImageFileFormatException)
        {
        }

        // This is reached after a format error as well, so page-break checks still run and OK is
        // returned.
        CheckForPageBreaks(context);
        return RStatus.OK;
    }

    /// <summary>
    /// Repeats Render's position checks without drawing, and every return exits exactly the
    /// containers entered. It returns true below the page bottom (outside by-page markup) or above
    /// the page top, and false when a visible background, a listener, a border or a loaded image
    /// would be painted.
    /// </summary>
    public override bool DoesNotPrintToPage()
    {
        TargetRenderContext context = (TargetRenderContext)GetContext();
        context.EnterContainer(offset);
        if (!context.IsByPageMarkup() && context.GetYOffsetOnPage() + 1f > context.GetPageHeight())
        {
            context.ExitContainer();
            return true;
        }

        // The y shift aligns this box's baseline with the row baseline; with no row it is 0.
        LayoutPoint rowOffset = new LayoutPoint(inlineX, row != null ? row.baseline - GetBaseline(context) : 0);
        context.EnterContainer(rowOffset);
        // The whole box lies above the top of the page.
        if (context.GetOffsetOnPage().Y() + GetHeight() <= 0f)
        {
            context.ExitContainer();
            context.ExitContainer();
            return true;
        }

        Color background = element.Style().GetOwnColorAttributeValue(CSSName.BACKGROUND_COLOR, null);
        // A background counts only when its alpha is above zero.
        if (background != null && background.alpha > 0)
        {
            context.ExitContainer();
            context.ExitContainer();
            return false;
        }

        if (element.Style().GetAttribute(CSSName.LISTENER) != null)
        {
            context.ExitContainer();
            context.ExitContainer();
            return false;
        }

        if (HasBorder())
        {
            context.ExitContainer();
            context.ExitContainer();
            return false;
        }

        if (image != null)
        {
            context.ExitContainer();
            context.ExitContainer();
            return false;
        }

        context.ExitContainer();
        context.ExitContainer();
        return true;
    }

    public override RStatus Render()
    {
        TargetRenderContext context = (TargetRenderContext)GetContext();
        // The box offset is entered first; the below-page exit leaves only this container because
        // the row offset is not yet entered.
        context.EnterContainer(offset);
        if (!context.IsByPageMarkup() && context.GetYOffsetOnPage() + 1f > context.GetPageHeight())
        {
            context.ExitContainer();
            return RStatus.OK;
        }

        LayoutPoint rowOffset = new LayoutPoint(inlineX, row != null ? row.baseline - GetBaseline(context) : 0);
        context.EnterContainer(rowOffset);
        // The transform is applied before reading the position so that the position reflects it.
        // It is undone after the borders are drawn, or before the early exit below.
        bool transformed = ApplyTransform(context);
        LayoutPoint position = context.GetOffsetOnPage();
        if (position.Y() + GetHeight() <= 0f)
        {
            if (transformed)
            {
                ResetTransform(context);
            }

            context.ExitContainer();
            context.ExitContainer();
            return RStatus.OK;
        }

        float opacity = element.Style().GetFloatAttributeValue(CssConstants.OPACITY, 1f);
        if (opacity < 1f)
        {
            context.SetOpacity(opacity);
        }

        FillBackground(context);
        // A previous render may have released the image, so it is fetched again from the same
        // reference.
        if (image == null)
        {
            string imageRef = element.Style().GetAttributeValue(CSSName.BGWMRCF, null);
            if (imageRef != null)
            {
                try
                {
                    image = element.GetDocument().GetDataCache().GetImage(imageRef);
                }
                catch (RallaLix.Engine.Cache.Img.ImageFileFormatException)
                {
                }
            }
        }

        if (image != null)
        {
            bool inLink = false;
            // The title attribute is preferred as alternate text, with alt as the fallback.
            string altText = element.Style().GetAttributeValue(CssConstants.TITLE, element.Style().GetAttributeValue(CssConstants.ALT, null));
            CSSValue href;
            string title;
            // Links are started only for tagged output, and the link title falls back to the
            // alternate text.
            if (IsTaggedOutput(context))
            {
                href = element.Style().GetAttribute(CssConstants.HREF);
                if (href != null)
                {
                    title = GetTitle(context);
                    if (title == null)
                    {
                        title = altText;
                    }

                    context.StartHyperlink(href.ToString(), true, title, GetOuterWidth(), GetOuterHeight(), -1, GetLang(), null);
                    inLink = true;
                }
            }

            bool isSvg = false;
            // In DOCX output an SVG is never run through the SVG handler; it goes through
            // DrawImage like a bitmap.
            if (!context.IsDocx())
            {
                CachedImage.ImageType? imageType = image.GetType();
                isSvg = imageType.GetValueOrDefault() == CachedImage.ImageType.SVG;
            }

            if (isSvg)
            {
                try
                {
                    if (svgTag == null)
                    {
                        svgTag = image.cache.GetTagHandler(HtmlConstants.SVG.ToString()).GetInstance(JString.NewString(image.GetBytes(), StandardCharsets.UTF_8), GetElement().GetDocument().GetFontCache());
                    }

                    // The handler gets a square area of available width on each side, anchored at
                    // the transformed page position, plus the laid-out size.
                    LayoutRect area = new LayoutRect(position, new LayoutSize(availableWidth, availableWidth));
                    context.RunHandler(area, svgTag, GetWidth(), GetHeight());
                }
                catch (RallaLix.Engine.Cache.Img.ImageFileFormatException)
                {
                }
            }
            else
            {
                string referenceId = null;
                // A reference id is passed to DrawImage only for RTF output.
                if (context.IsRtf())
                {
                    CSSValue referenceValue = element.Style().GetAttribute(CSSName.DefaultsReferenceIdAttribute);
                    if (referenceValue != null)
                    {
                        referenceId = referenceValue.ToString();
                    }
                }

                // In DOCX output a block-level image is wrapped in its own paragraph, which is
                // closed right after drawing.
                if (context.IsDocx() && element.GetDisplayType() == CSSName.BLOCK)
                {
                    context.StartParagraph((TableCellDescription)null, element.GetFontMetrics(), IsRTL() || element.IsRTL());
                }

                context.DrawImage(image, JavaCast.ToInt((double)position.X()), JavaCast.ToInt((double)position.Y()), JavaCast.ToInt((double)GetWidth()), GetHeight(), GetID(context), GetTitle(context), altText, GetLang(), referenceId, IsTaggedOutput(context));
                if (context.IsDocx() && element.GetDisplayType() == CSSName.BLOCK)
                {
                    context.EndParagraph();
                }
            }

            if (inLink)
            {
                context.EndHyperlink(false, -1);
            }
        }

        // borderToPrint is reset to -1 before the borders are drawn.
        context.borderToPrint = -1f;
        DrawBorders(context);
        if (opacity < 1f)
        {
            context.ResetOpacity();
        }

        if (transformed)
        {
            ResetTransform(context);
        }

        context.ExitContainer();
        context.ExitContainer();
        // Outside by-page markup the image is flushed and dropped after painting; the next Render
        // loads it again.
        if (!context.IsByPageMarkup())
        {
            if (image != null)
            {
                image.Flush();
            }

            image = null;
        }

        // Resetting the id makes the next render allocate a fresh one.
        id = -1;
        return RStatus.OK;
    }

    public override float GetX()
    {
        return inlineX;
    }

    /// <summary>
    /// Returns the distance from the box top to its baseline, which Render and DoesNotPrintToPage
    /// subtract from the row baseline. Alignment is read from the FLOAT attribute, and the text
    /// baseline is taken from the previous item's font metrics, or from this element's own metrics
    /// when there is no previous item.
    /// </summary>
    public int GetBaseline(Context context)
    {
        if (row == null)
        {
            // Without a row the image sits on its bottom edge.
            return GetOuterHeight();
        }

        string align = element.Style().GetAttributeValue(CSSName.FLOAT, null);
        float baseline;
        Renderer prev = (Renderer)row.GetPrevItem(this);
        if (prev != null && prev.element != null)
        {
            baseline = prev.element.GetFontMetrics().GetBaseline(context.UsesAwt());
        }
        else
        {
            baseline = element.GetFontMetrics().GetBaseline(context.UsesAwt());
        }

        // Centered or middle alignment: outer height 40 with baseline 12 gives 26, and outer
        // height 10 with baseline 12 gives 6.
        if (JString.EqualsIgnoreCase(CSSName.Center, align) || JString.EqualsIgnoreCase(CSSName.AlignMiddle, align))
        {
            if (GetOuterHeight() > baseline)
            {
                return JavaCast.ToInt((double)((GetOuterHeight() + baseline) / 2f));
            }

            return JavaCast.ToInt((double)(baseline / 2f));
        }

        // Bottom and top alignment both use the outer height, while text-bottom and text-top both
        // use the text baseline.
        if (JString.EqualsIgnoreCase(CssConstants.BOTTOM, align))
        {
            return GetOuterHeight();
        }

        if (JString.EqualsIgnoreCase(CSSName.ALIGN_TOP, align))
        {
            return GetOuterHeight();
        }

        if (JString.EqualsIgnoreCase(CssConstants.TEXT_BOTTOM, align))
        {
            return JavaCast.ToInt((double)baseline);
        }

        if (JString.EqualsIgnoreCase(CSSName.ALIGN_TEXT_TOP, align))
        {
            return JavaCast.ToInt((double)baseline);
        }

        return GetOuterHeight();
    }

    public override int GetAbsHorizontalPosition()
    {
        TargetRenderContext context = (TargetRenderContext)GetContext();
        AbsolutePositionedRenderer wrapper = IsAbsPositioned() ? context.GetAbsWrapper(this) : null;
        // Adds the row x, the box offset x, the absolute wrapper's position when the box is
        // absolutely positioned, and the parent's position; a missing row or offset counts as 0.
        return (row != null ? JavaCast.ToInt((double)row.pos.X()) : 0) + (offset != null ? JavaCast.ToInt((double)offset.X()) : 0) + (wrapper == null ? 0 : wrapper.GetAbsHorizontalPosition()) + GetParent().GetAbsHorizontalPosition();
    }

    public override float GetWidth()
    {
        return contentWidth;
    }

    public override float GetOuterWidth()
    {
        return outerWidth;
    }

    public override Renderer AddChild(Renderer renderer)
    {
        // Image boxes have no children, so adding one returns null and the count is always 0.
        return null;
    }

    public override int GetChildrenNumber()
    {
        return 0;
    }

    public override StringBuilder Dump(int mode, int indent)
    {
        StringBuilder sb = new StringBuilder(GetIndent(indent).ToString());
        StringBuilder header = sb.Append(CSSName.CNT_IMG);
        object tag;
        if (element != null)
        {
            tag = element.GetTag();
        }
        else
        {
            tag = CSSName.NEW;
        }

        header.Append(tag);
        // Modes above 4 add position and size to the dump; other modes add only a short marker.
        if (mode > 4)
        {
            sb.Append(CSSName.Xmp).Append(offset.X() + inlineX).Append(CSSName.Y).Append(offset.Y()).Append(CSSName.Track).Append(JavaCast.ToInt((double)contentWidth)).Append(CSSName.HEIGHT).Append(height).Append(CSSName.Footer);
        }
        else
        {
            sb.Append(CSSName.Desc);
        }

        return sb;
    }

    public void SetX(float x)
    {
        inlineX = x;
    }

    public void AssignToRow(RowRenderer row)
    {
        this.row = row;
    }

    public int GetID(Context context)
    {
        // Inside an artifact no id is allocated and -1 is returned.
        if (context.InArtifact())
        {
            return -1;
        }

        if (id < 0)
        {
            id = context.GetNewID();
        }

        return id;
    }

    public char GetFirstContentChar()
    {
        // The box contributes a space as its first content character.
        return ' ';
    }
}
