using RallaLix.Engine.Html.Doc.Bidi;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using static RallaLix.Engine.Html.Doc.Render.To.Context;

namespace RallaLix.Engine.Html.Doc.Render;

/// <summary>
/// One line of inline content: text pieces and inline boxes placed left to right from x = 0, with
/// the row's baseline at the deepest item baseline. Alignment and justification are applied when
/// the row is drawn.
/// </summary>
public class RowRenderer : BoxBaseRenderer
{
    /// <summary>Position of the row in its block's content box; the width is the line width.</summary>
    public LayoutRect pos;

    /// <summary>Space left on the line after items and floats placed on it.</summary>
    public int availableSpace;

    /// <summary>The width the row was given when made.</summary>
    public int givenSpace;

    public int baseline;

    /// <summary>Width taken on this line by floats that were placed beside it.</summary>
    public float lineFloatsWidth;

    public bool noStretch;

    public bool clearFloats;

    public bool rowFinalized;

    public bool endsWithLinebreak;

    public List<InlineItem> items;

    private bool pageNumberRow;

    public RowRenderer(BoxRenderer parent, LayoutRect rect, bool noStretch, int clearFloats) : base(null)
    {
        SetParent(parent);
        pos = new LayoutRect(rect);
        availableWidth = JavaCast.ToInt(rect.Width());
        availableSpace = availableWidth;
        givenSpace = availableWidth;
        this.noStretch = noStretch;
        this.clearFloats = clearFloats != 0;
        items = new ArrayList<InlineItem>();
    }

    /// <summary>
    /// Puts an inline item at the end of the row. Text content goes through the positioned form.
    /// </summary>
    public virtual RStatus AddItem(Renderer renderer, Context context)
    {
        if (renderer is InlineItem item)
        {
            Place(item, context);
            return RStatus.OK;
        }

        if (renderer is ContentRenderer)
        {
            return AddItem(renderer, 0, context);
        }

        return RStatus.OK;
    }

    /// <summary>
    /// An inline box that does not fit asks for a new row, unless the row is still blank, may not
    /// stretch, or the box continues the last word.
    /// </summary>
    public virtual RStatus AddItem(Renderer renderer, bool lastContinuesWord, Context context)
    {
        if (renderer is InlineItem item && !noStretch && !lastContinuesWord && !IsBlank() && item.GetOuterWidth() > availableSpace)
        {
            return new RStatus(0, true);
        }

        return AddItem(renderer, context);
    }

    public virtual RStatus AddItem(Renderer renderer, int fromPos, Context context)
    {
        return AddItem(renderer, fromPos, 0, context);
    }

    /// <summary>
    /// Adds the piece of text content starting at fromPos that fits the row. extraSpace is the
    /// width of the text that must stay with the last piece; when the last piece and it do not fit
    /// together, the piece is cut shorter. A piece that ends before the content does asks for a new
    /// row, continuing from where it ended.
    /// </summary>
    public virtual RStatus AddItem(Renderer renderer, int fromPos, float extraSpace, Context context)
    {
        if (renderer is InlineItem)
        {
            return AddItem(renderer, context);
        }

        if (!(renderer is ContentRenderer))
        {
            return RStatus.OK;
        }

        ContentRenderer content = (ContentRenderer)renderer;
        if (content.GetElement().GetNestedContentLength() == 0)
        {
            return RStatus.OK;
        }

        bool blank = IsBlank();
        StringRenderer piece = content.GetPortion(this, fromPos, availableSpace, blank, context);
        if (extraSpace > 0 && piece.lastToken && piece.GetOuterWidth() + extraSpace > availableSpace)
        {
            StringRenderer shorter = content.GetPortion(this, fromPos, availableSpace - extraSpace, blank, context);
            if (!shorter.lastToken)
            {
                piece = shorter;
            }
        }

        if (!blank && !noStretch && piece.GetOuterWidth() > availableSpace)
        {
            return new RStatus(fromPos, true);
        }

        Place(piece, context);
        if (piece.lineBreak)
        {
            endsWithLinebreak = true;
        }

        if (piece.lastToken)
        {
            return RStatus.OK;
        }

        return new RStatus(piece.continueFrom, true);
    }

    /// <summary>
    /// Places the item after the others and grows the row when the item sits lower on the
    /// baseline, is taller, or hangs further below it.
    /// </summary>
    protected internal virtual void Place(InlineItem item, Context context)
    {
        int itemHeight = ComputeAllocatedVSpace(item, context);
        int itemBaseline = item.GetBaseline(context);
        float depth = height - baseline;
        float itemDepth = itemHeight - itemBaseline;
        if (itemBaseline > baseline || itemHeight > height || itemDepth > depth)
        {
            baseline = JMath.Max(baseline, itemBaseline);
            height = baseline + JavaCast.ToInt(JMath.Max(depth, itemDepth));
        }

        float width = item.GetOuterWidth();
        item.SetX(contentWidth);
        availableSpace = JavaCast.ToInt(availableSpace - width);
        contentWidth += width;
        item.AssignToRow(this);
        items.Add(item);
        if (item is PageNumberRenderer)
        {
            // The row is registered once, so page-number items can be filled in later.
            if (!pageNumberRow)
            {
                context.AddPageNumberRendererRow(this);
                pageNumberRow = true;
            }

            if (((PageNumberRenderer)item).GetDestination() != null)
            {
                context.SetNeedsAnchosrLookup(true);
            }
        }
    }

    /// <summary>
    /// Text takes its line height; inline boxes take their outer height.
    /// </summary>
    protected internal virtual int ComputeAllocatedVSpace(InlineItem item, Context context)
    {
        return item is StringRenderer ? item.GetHeight() : item.GetOuterHeight();
    }

    /// <summary>
    /// Ends the row: records a following line break and puts the items into visual order when
    /// the block is right-to-left or holds right-to-left items.
    /// </summary>
    public virtual void FinalizeRow(Renderer following)
    {
        if (rowFinalized)
        {
            return;
        }

        rowFinalized = true;
        if (following is LineBreakRenderer)
        {
            endsWithLinebreak = true;
        }

        if (items.Size() < 2)
        {
            return;
        }

        bool rtl = GetParent() != null && GetParent().GetElement() != null && GetParent().GetElement().IsRTL();
        bool mixed = rtl;
        for (int i = 0; i < items.Size() && !mixed; i++)
        {
            mixed = items.Get(i).IsRTL();
        }

        if (!mixed)
        {
            return;
        }

        items = new BidiText(new ArrayList<InlineItem>(items), rtl).ReorderChunks();
        UpdatePositions();
    }

    /// <summary>
    /// Lays the items out again from x = 0 after their widths changed, keeping the space left
    /// on the line in step.
    /// </summary>
    public virtual void UpdatePositions()
    {
        float x = 0;
        for (int i = 0; i < items.Size(); i++)
        {
            InlineItem item = items.Get(i);
            item.SetX(x);
            x += item.GetOuterWidth();
        }

        availableSpace = JavaCast.ToInt(availableSpace + contentWidth - x);
        contentWidth = x;
    }

    public virtual List<PageNumberRenderer> GetPageNumberRenderers()
    {
        List<PageNumberRenderer> result = new ArrayList<PageNumberRenderer>();
        for (int i = 0; i < items.Size(); i++)
        {
            if (items.Get(i) is PageNumberRenderer)
            {
                result.Add((PageNumberRenderer)items.Get(i));
            }
        }

        return result;
    }

    public virtual InlineItem GetLastItem()
    {
        return items.IsEmpty() ? null : items.Get(items.Size() - 1);
    }

    public virtual InlineItem GetPrevItem(Renderer renderer)
    {
        int index = items.IndexOf((InlineItem)renderer);
        return index > 0 ? items.Get(index - 1) : null;
    }

    public virtual BoxRenderer GetItem()
    {
        return null;
    }

    /// <summary>
    /// True when the next content goes on without a break: the last item is text that does not
    /// end in whitespace and the content does not start with it at fromPos.
    /// </summary>
    public virtual bool ContinuesLastWord(ContentRenderer content, int fromPos)
    {
        if (!(GetLastItem() is StringRenderer))
        {
            return false;
        }

        char last = GetLastItem().GetLastContentChar();
        if (last == '\uFFFF' || JCharacter.IsWhitespace(last))
        {
            return false;
        }

        string text = content.GetElement().GetContent();
        return text != null && fromPos < JString.Length(text) && !JCharacter.IsWhitespace(JString.CharAt(text, fromPos));
    }

    /// <summary>
    /// Horizontal position of an item from the start of its block's content box.
    /// </summary>
    public virtual int GetOffsetInRow(Renderer renderer)
    {
        return JavaCast.ToInt(pos.X() + AlignmentShift() + renderer.GetX());
    }

    public virtual float GetFirstItemPos()
    {
        return items.IsEmpty() ? 0 : AlignmentShift() + items.Get(0).GetX();
    }

    public virtual int GetBaseline()
    {
        return baseline;
    }

    public virtual float GetTextBaseline(Context context)
    {
        return baseline;
    }

    /// <summary>
    /// Nothing to collapse with after inline content.
    /// </summary>
    public virtual float GetBottomMarginOfBlock(float base_)
    {
        return -32768;
    }

    public virtual float ComputePercentualBase()
    {
        return contentWidth;
    }

    public virtual bool ContainsOnlyBlock()
    {
        return false;
    }

    public virtual bool IsEmpty()
    {
        return items.IsEmpty();
    }

    public virtual bool NoContent()
    {
        return IsBlank();
    }

    /// <summary>
    /// A row is blank when it holds nothing but anchors and whitespace text; a row that clears
    /// floats never is.
    /// </summary>
    public virtual bool IsBlank()
    {
        if (clearFloats)
        {
            return false;
        }

        for (int i = 0; i < items.Size(); i++)
        {
            InlineItem item = items.Get(i);
            if (item is AnchorRenderer)
            {
                continue;
            }

            if (!(item is StringRenderer) || JString.Length(JString.Trim(item.ToString())) > 0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The blank row that a line break leaves after the row it ended.
    /// </summary>
    public virtual bool IsLinebreak(RowRenderer prevRow)
    {
        return prevRow != null && prevRow.endsWithLinebreak && !items.IsEmpty() && IsBlank();
    }

    public virtual void SuppressTrailingShy()
    {
        if (GetLastItem() is StringRenderer)
        {
            ((StringRenderer)GetLastItem()).SuppressShy();
        }
    }

    public virtual bool HasAbs()
    {
        for (int i = 0; i < items.Size(); i++)
        {
            if (items.Get(i) is BlockRenderer && ((BlockRenderer)items.Get(i)).abs != null)
            {
                return true;
            }
        }

        return false;
    }

    public override void ResetLayout()
    {
        for (int i = 0; i < items.Size(); i++)
        {
            if (items.Get(i) is BoxBaseRenderer)
            {
                ((BoxBaseRenderer)items.Get(i)).ResetLayout();
            }
        }
    }

    public override int GetAbsVerticalPosition()
    {
        return JavaCast.ToInt(pos.Y()) + (GetParent() == null ? 0 : GetParent().GetAbsVerticalPosition());
    }

    public override int GetAbsHorizontalPosition()
    {
        return JavaCast.ToInt(pos.X()) + (GetParent() == null ? 0 : GetParent().GetAbsHorizontalPosition());
    }

    /// <summary>
    /// Free space on the line. After a shrink-to-fit pass the block may have set availableSpace
    /// to the whole width, so the line width left of the items is used as a bound.
    /// </summary>
    private float FreeSpace()
    {
        float lineWidth = availableWidth - lineFloatsWidth;
        if (GetParent() != null)
        {
            lineWidth = JMath.Min(lineWidth, GetParent().contentWidth - lineFloatsWidth);
        }

        return JMath.Max(0f, JMath.Min(availableSpace, lineWidth - contentWidth));
    }

    private Style.TextAlign? GetTextAlign()
    {
        if (GetParent() == null || GetParent().GetElement() == null)
        {
            return null;
        }

        return GetParent().GetElement().TextAlign();
    }

    private bool IsParentRTL()
    {
        return GetParent() != null && GetParent().GetElement() != null && GetParent().GetElement().IsRTL();
    }

    /// <summary>
    /// Shift of the items for text-align: right and end push them to the far edge, center by half
    /// the free space; start, and justify on a last line, follow the direction.
    /// </summary>
    protected internal virtual float AlignmentShift()
    {
        float free = FreeSpace();
        if (free <= 0)
        {
            return 0;
        }

        bool rtl = IsParentRTL();
        switch (GetTextAlign())
        {
            case RallaLix.Engine.Html.Doc.Style.TextAlign.Center:
                return free / 2f;
            case RallaLix.Engine.Html.Doc.Style.TextAlign.Right:
                return free;
            case RallaLix.Engine.Html.Doc.Style.TextAlign.Left:
                return 0;
            case RallaLix.Engine.Html.Doc.Style.TextAlign.End:
                return rtl ? 0 : free;
            case RallaLix.Engine.Html.Doc.Style.TextAlign.Justify:
                return rtl && JustifyQuota() == 0 ? free : 0;
            default:
                return rtl ? free : 0;
        }
    }

    /// <summary>
    /// Extra width per space for a justified row. The last row of a paragraph (its last text
    /// piece is the content's last token) and a row ended by a line break are not justified.
    /// </summary>
    protected internal virtual float JustifyQuota()
    {
        if (GetTextAlign() != RallaLix.Engine.Html.Doc.Style.TextAlign.Justify || endsWithLinebreak || !(GetLastItem() is StringRenderer) || ((StringRenderer)GetLastItem()).lastToken)
        {
            return 0;
        }

        int spaces = 0;
        for (int i = 0; i < items.Size(); i++)
        {
            if (items.Get(i) is StringRenderer)
            {
                spaces += ((StringRenderer)items.Get(i)).SpacesNum(i == items.Size() - 1);
            }
        }

        if (spaces == 0)
        {
            return 0;
        }

        return FreeSpace() / spaces;
    }

    /// <summary>
    /// Draws the items at the row position, shifted for alignment; justified text is spread by
    /// the quota per space and its last word ends flush with the line end. A row at or below the
    /// page bottom asks for a later page.
    /// </summary>
    public override RStatus Render()
    {
        RStatus status = RStatus.OK;
        TargetRenderContext context = (TargetRenderContext)GetContext();
        context.EnterContainer(pos.Location());
        LayoutPoint offsetOnPage = context.GetOffsetOnPage();
        if (!context.IsByPageMarkup() && offsetOnPage.Y() >= context.GetPageHeight())
        {
            RStatus ret = new RStatus(context);
            context.ExitContainer();
            return ret;
        }

        if (offsetOnPage.Y() + height < 0)
        {
            context.ExitContainer();
            return RStatus.OK;
        }

        float shift = AlignmentShift();
        float quota = JustifyQuota();
        float lineEnd = shift + contentWidth + (quota > 0 ? FreeSpace() : 0);
        float extra = 0;
        for (int i = 0; i < items.Size(); i++)
        {
            InlineItem item = items.Get(i);
            Element itemElement = item.GetElement();
            if (!(item is AnchorRenderer) && itemElement != null)
            {
                RallaLix.Engine.Css.CSSValue name = itemElement.Style().GetAttribute(baa.bgq.avd());
                if (name != null)
                {
                    context.AddDestination(offsetOnPage.Y() - PaddingTop(), name.ToString());
                }

                name = itemElement.Style().GetAttribute(baa.bgq.jl());
                if (name != null)
                {
                    context.AddDestination(offsetOnPage.Y() - PaddingTop(), name.ToString());
                }
            }

            context.EnterContainer(new LayoutPoint(shift + extra, 0));
            RStatus temp;
            if (quota > 0 && item is StringRenderer)
            {
                bool last = i == items.Size() - 1;
                temp = ((StringRenderer)item).Render(context, quota, last, lineEnd - shift - extra);
                extra += quota * ((StringRenderer)item).SpacesNum(last);
            }
            else
            {
                temp = item.Render();
            }

            context.ExitContainer();
            if (temp != RStatus.OK)
            {
                status = temp;
                break;
            }
        }

        context.ExitContainer();
        return status;
    }

    /// <summary>
    /// The row prints when it lies on the current page and some item prints.
    /// </summary>
    public override bool DoesNotPrintToPage()
    {
        TargetRenderContext context = (TargetRenderContext)GetContext();
        context.EnterContainer(pos.Location());
        bool ret = true;
        float y = context.GetOffsetOnPage().Y();
        if (context.IsByPageMarkup() || (y + height > 0 && y < context.GetPageHeight()))
        {
            for (int i = 0; i < items.Size(); i++)
            {
                if (!((Renderer)items.Get(i)).DoesNotPrintToPage())
                {
                    ret = false;
                    break;
                }
            }
        }

        context.ExitContainer();
        return ret;
    }

    /// <summary>
    /// A line is never split: a row that starts inside the scanned area and runs past its bottom
    /// gets a break above it, unless it is taller than a page.
    /// </summary>
    public override RStatus FindAutoPageBreaks(List<PageBreakRef> pbreaks, int top, int pheight)
    {
        RStatus ret = RStatus.OK;
        if (!(GetContext() is TargetRenderContext) || items.IsEmpty())
        {
            return ret;
        }

        TargetRenderContext context = (TargetRenderContext)GetContext();
        context.EnterContainer(pos.Location());
        float y = context.GetAbsYOffset();
        if (y > top && y < top + pheight && y + height > top + pheight && height < context.GetPageHeight())
        {
            PageBreakRef p = CreateAssignedPageBreak(true, 0);
            if (!context.AlreadyHasPagebreak(p))
            {
                pbreaks.Add(p);
                ret = new RStatus(1, context);
            }
        }

        context.ExitContainer();
        return ret;
    }

    /// <summary>
    /// A break falling inside the row moves the row down to it.
    /// </summary>
    public override int AlignContentToPageBreaks(PageBreakRef pbreak)
    {
        TargetRenderContext context = (TargetRenderContext)GetContext();
        context.EnterContainer(pos.Location());
        int shift = pbreak.GetOffset() - JavaCast.ToInt(context.GetAbsYOffset());
        context.ExitContainer();
        if (shift > 0 && shift < height)
        {
            pos.ShiftY(shift);
            context.ForcePageOffsetRecalc();
        }

        return context.PageBreaksCount();
    }

    public override void GetDestinationRenderers(Map<string, Renderer> results)
    {
        for (int i = 0; i < items.Size(); i++)
        {
            Renderer item = (Renderer)items.Get(i);
            TestForDestinations(results, item);
            item.GetDestinationRenderers(results);
        }
    }

    public override StringBuilder Dump(int mode, int indent)
    {
        StringBuilder dumper = new StringBuilder(GetIndent(indent).ToString());
        dumper.Append("row: x = ").Append(JavaCast.ToInt(pos.X())).Append(", y = ").Append(JavaCast.ToInt(pos.Y())).Append(", height = ").Append(height).Append("\n");
        for (int i = 0; i < items.Size(); i++)
        {
            dumper.Append(items.Get(i).Dump(mode, indent + 1));
        }

        return dumper;
    }
}
