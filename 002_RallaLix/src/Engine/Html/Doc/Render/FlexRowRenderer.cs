/*
 * Lays out one row of a flex container in three phases. AddItem measures each incoming renderer,
 * places it provisionally and refuses it with a status when the row is full. FinalizeRow runs once
 * to resize items with flex grow and shrink, fix heights, reorder for right-to-left blocks and
 * reverse direction, and position items by justify-content. Render later draws the stored items in
 * order and registers destinations and bookmarks. Inherited fields (items, availableSpace,
 * availableWidth, contentWidth, height, baseline) carry state between the phases. AddItem lowers
 * availableSpace and grows contentWidth, __CheckContents recomputes both after resizing, and the
 * positioning in FinalizeRow reads the availableSpace it leaves.
 */
using RallaLix.Engine.Css;
using static RallaLix.Engine.Html.Doc.Style;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Parser;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Pdf.Encryption;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
namespace RallaLix.Engine.Html.Doc.Render
{
    /// <summary>
    /// Row variant whose layout reads the parent box's flex style: direction, wrap,
    /// justify-content, align-items and align-content.
    /// </summary>
    public class FlexRowRenderer : RowRenderer
    {
        /// <summary>
        /// All arguments go straight to RowRenderer; this class declares no fields of its own.
        /// </summary>
        public FlexRowRenderer(BoxRenderer parent, LayoutRect rect, bool noStretch, int clearFloats) : base(parent, rect, noStretch, clearFloats)
        {
        }

        /// <summary>
        /// The rowFinalized guard makes this run at most once per row. following is read only to
        /// borrow a line height when the row holds a single token.
        /// </summary>
        public override void FinalizeRow(Renderer following)
        {
            if (rowFinalized)
            {
                return;
            }
            // The flag is set before the early returns, so an empty or single-item row is not
            // finalized again either.
            rowFinalized = true;
            if (items == null || items.Size() == 0)
            {
                return;
            }
            // A row whose only item is a block tagged DOTS drops that item and collapses to zero
            // height.
            if (items.Size() == 1 && items.Get(0) is BlockRenderer && ((BoxRenderer)items.Get(0)).GetElement().GetTag() == HtmlConstants.DOTS)
            {
                items.Remove(0);
                SetHeight(0);
                return;
            }
            // A lone token skips flex sizing and positioning entirely. The row takes the following
            // renderer's element line height when one exists, otherwise the token's own line
            // height.
            if (items.Size() == 1 && items.Get(0) is TokenRenderer)
            {
                if (following != null && following.GetElement() != null)
                {
                    SetHeight(JavaCast.ToInt(following.GetElement().GetLineHeight()));
                    return;
                }
                else
                {
                    SetHeight(((TokenRenderer)items.Get(0)).GetLineHeight());
                    ((TokenRenderer)items.Get(0)).UseLineHeight();
                    return;
                }
            }
            try
            {
                // __CheckContents does the grow/shrink sizing and sets height and baseline. An
                // IOException is printed and finalizing continues with whatever sizes were already
                // set.
                __CheckContents();
            }
            catch (System.IO.IOException e)
            {
                JThrowable.PrintStackTrace(e);
            }
            // With stretch or normal align-items, each box item except anchors gets the row height
            // settled by __CheckContents as its outer height.
            ItemPosition? itemAlignment = GetParent().Style().AlignItems();
            if (itemAlignment == ItemPosition.ItemPositionStretch || itemAlignment == ItemPosition.ItemPositionNormal)
            {
                int h = height;
                foreach (var i in items)
                {
                    if (i is BoxRenderer && !(i is AnchorRenderer))
                    {
                        ((BoxRenderer)i).SetOuterHeight(h);
                    }
                }
            }
            // rtl asks whether the block has right-to-left content. The separate IsRTL check below
            // asks about the block's own direction.
            bool rtl = GetParent().GetElement().GetBlock().HasRtlContent();
            EFlexDirection? flexDirection = GetParent().Style().FlexDirection();
            ContentPosition? align = GetParent().Style().JustifyContentPosition();
            // Without RTL content, a leading placeholder or token is rotated to the end when the
            // block is RTL. If the direction is not row-reverse and justify-content is explicitly
            // normal, the method returns here and keeps the x positions from __CheckContents. A
            // justify-content with no value does not take this exit.
            if (!rtl)
            {
                if (items != null && items.Size() > 0 && GetParent().GetElement().GetBlock().IsRTL())
                {
                    var first = items.Get(0);
                    if (first is PlaceholderRenderer || first is TokenRenderer)
                    {
                        items.Remove(0);
                        items.Add(first);
                        // x restarts at 0 and accumulates outer widths, so items are repacked with
                        // no gaps. Widths 40, 60 and 30 give x = 0, 40 and 100.
                        float x_ = 0;
                        foreach (var lItem in items)
                        {
                            lItem.SetX(x_);
                            x_ += lItem.GetOuterWidth();
                        }
                    }
                }
                if (flexDirection != EFlexDirection.FlowRowReverse && (align.HasValue && align == ContentPosition.ContentPositionNormal))
                {
                    return;
                }
            }
            // Builds the visual order in items_. An RTL item goes to the front; any other item
            // goes just before the first RTL item in the list, or at the end if there is none.
            // Non-RTL A and B followed by RTL C give C, A, B. A, RTL B, then C give C, B, A.
            int count = 0;
            ArrayList<InlineItem> items_ = new ArrayList<InlineItem>(items.Size());
            foreach (var item in items)
            {
                if (!(item is AnchorRenderer))
                {
                    // count excludes anchors and is the divisor for space-around and space-between
                    // gaps.
                    count++;
                }
                if (item.IsRTL())
                {
                    items_.Add(0, item);
                }
                else
                {
                    int pos = 0;
                    while (pos < items_.Size())
                    {
                        if (items_.Get(pos).IsRTL())
                        {
                            break;
                        }
                        pos++;
                    }
                    items_.Add(pos, item);
                }
            }
            // Same rotation as above, applied to the reordered list. items is known to be
            // non-empty here, so Get(0) has an element.
            if (GetParent().GetElement().GetBlock().IsRTL())
            {
                var first = items_.Get(0);
                if (first is PlaceholderRenderer || first is TokenRenderer)
                {
                    items_.Remove(0);
                    items_.Add(first);
                }
            }
            // Row-reverse reverses the list by prepending each element. Start-side alignments
            // (explicit normal, left, flex-start) become right, so items pack against the far
            // edge.
            if (flexDirection == EFlexDirection.FlowRowReverse)
            {
                ArrayList<InlineItem> tmp = new ArrayList<InlineItem>(items.Size());
                foreach (var element in items_)
                {
                    tmp.Add(0, element);
                }
                items_ = tmp;
                if ((align.HasValue && align == ContentPosition.ContentPositionNormal) || align == ContentPosition.ContentPositionLeft || align == ContentPosition.ContentPositionFlexStart)
                {
                    align = ContentPosition.ContentPositionRight;
                }
            }
            // x is the start offset of the first item and interval is the gap added after each
            // item. justify-content values not listed below, including normal, left and a missing
            // value, leave both at 0.
            float x = 0;
            float interval = 0;
            if (align.HasValue)
            {
                switch (align)
                {
                    // space-evenly and stretch get no offset or gap here.
                    case ContentPosition.ContentDistributionSpaceEvenly:
                    case ContentPosition.ContentDistributionStretch:
                        break;

                    case ContentPosition.ContentPositionCenter:
                        // center starts at half the free space. With 90 units free, items start at
                        // 45.
                        x = availableSpace / 2f;
                        break;

                    case ContentPosition.ContentPositionFlexEnd:
                    case ContentPosition.ContentPositionRight:
                        x = availableSpace;
                        break;

                    // space-around gives each item an equal gap with half a gap at each edge. With
                    // 90 free and 3 counted items, interval is 30 and x starts at 15.
                    case ContentPosition.ContentDistributionSpaceAround:
                        interval = (float)availableSpace / count;
                        x = interval / 2f;
                        break;

                    // space-between spreads the free space between items only. With 90 free and 4
                    // counted items, interval is 30 and x starts at 0. A single item gets no gap.
                    case ContentPosition.ContentDistributionSpaceBetween:
                        if (items_.Size() > 1)
                        {
                            interval = (float)availableSpace / (count - 1);
                        }
                        break;
                }
            }
            // Anchors are neither moved nor allowed to consume width.
            foreach (var item in items_)
            {
                if (!(item is AnchorRenderer))
                {
                    item.SetX(x);
                    x += item.GetOuterWidth() + interval;
                }
            }
            // The reordered list replaces items, so Render and Dump walk the row in visual order.
            items = items_;
        }

        /// <summary>
        /// Estimates the item's outer width, decides whether it fits, and otherwise records it with
        /// a provisional x. The final widths come later from __CheckContents.
        /// </summary>
        public override RStatus AddItem(Renderer renderer, Context context)
        {
            EFlexDirection? flexDirection = GetParent().Style().FlexDirection();
            // In column direction a row holds at most one item; any further item is refused with
            // RStatus(0, true).
            if (!items.IsEmpty() && (flexDirection == EFlexDirection.FlowColumn || flexDirection == EFlexDirection.FlowColumnReverse))
            {
                return new RStatus(0, true);
            }
            if (renderer is InlineItem)
            {
                InlineItem item = (InlineItem)renderer;
                BoxBaseRenderer box = (BoxBaseRenderer)item;
                // Percentage-width boxes are sized through GetChildWidth from their min width and
                // outer width less extent. Other boxes use their max width. The horizontal extent
                // is added in both cases. Any exception falls back to the current outer width.
                float hExtent = box.HorizontalExtent();
                float item_with;
                try
                {
                    if (box.HasPercentualWidth())
                    {
                        float max = box.HasPercentualWidth() ? box.GetOuterWidth() - hExtent : box.GetMaxWidth(availableWidth);
                        float min = box.GetMinWidth(availableWidth);
                        item_with = GetChildWidth(box, min, max, availableWidth) + hExtent;
                    }
                    else
                    {
                        item_with = box.GetMaxWidth(availableWidth) + hExtent;
                    }
                }
                catch (System.Exception)
                {
                    item_with = item.GetOuterWidth();
                }
                // An item wider than the whole available width is refused with its width, unless
                // noStretch is set.
                if (item_with > availableWidth && !noStretch)
                {
                    return new RStatus(item_with);
                }
                // The test allows 2 units of slack: with 50 units left, a 52-wide item is accepted
                // and a 53-wide one refused. An item at least as wide as the row is refused once
                // the row already has content. Both refusals apply only when wrapping is on; with
                // nowrap the item is added and left for the shrink step to handle.
                if ((item_with <= availableWidth && item_with > availableSpace + 2) || (item_with >= availableWidth && contentWidth > 0))
                {
                    if (GetParent().Style().FlexWrap() != EFlexWrap.FlexNoWrap)
                    {
                        return new RStatus(item_with);
                    }
                }
                // Tables and page-number renderers keep a back-reference to this row. A
                // page-number row is also registered with the context, and one with a destination
                // raises the context's anchor-lookup flag.
                if (item is TableRenderer)
                {
                    ((TableRenderer)item).row = this;
                }
                if (item is PageNumberRenderer)
                {
                    ((PageNumberRenderer)item).row = this;
                    context.AddPageNumberRendererRow(this);
                    if (((PageNumberRenderer)item).GetDestination() != null)
                    {
                        context.SetNeedsAnchosrLookup(true);
                    }
                }
                // availableSpace drops by the width truncated to int while contentWidth grows by
                // the float width. Both are recomputed when the row is finalized.
                item.SetX(contentWidth);
                availableSpace -= JavaCast.ToInt(item_with);
                contentWidth += item_with;
                item.AssignToRow(this);
                items.Add(item);
                return RStatus.OK;
            }
            else if (renderer is ContentRenderer)
            {
                // Other content goes through the positional overload starting at 0. Renderers of
                // any other type are ignored but still report OK.
                return AddItem(renderer, 0, context);
            }
            return RStatus.OK;
        }

        /// <summary>
        /// Splits text content across rows. An element with no nested content is skipped. Otherwise
        /// the portion from fromPos that fits availableSpace is cut, told whether the row is still
        /// empty, and added like any inline item.
        /// </summary>
        public override RStatus AddItem(Renderer item, int fromPos, Context context)
        {
            if (item is InlineItem)
            {
                return AddItem(item, context);
            }
            else if (item is ContentRenderer)
            {
                ContentRenderer bItem = (ContentRenderer)item;
                if (bItem.GetElement().GetNestedContentLength() == 0)
                {
                    return RStatus.OK;
                }
                StringRenderer sItem = bItem.GetPortion(this, fromPos, availableSpace, items.IsEmpty(), context);
                RStatus status = AddItem(sItem, context);
                // A refused portion passes its status back to the caller unchanged.
                if (status != RStatus.OK)
                {
                    return status;
                }
                if (sItem.lastToken)
                {
                    return RStatus.OK;
                }
                else
                {
                    // When the portion did not reach the last token, the status carries
                    // continueFrom so the caller can resume the rest in the next row.
                    return new RStatus(sItem.continueFrom, true);
                }
            }
            return RStatus.OK;
        }

        /// <summary>
        /// Every return path calls ExitContainer after EnterContainer, keeping the context's
        /// container nesting balanced.
        /// </summary>
        public override RStatus Render()
        {
            RStatus status = RStatus.OK;
            TargetRenderContext context = (TargetRenderContext)GetContext();
            context.EnterContainer(pos.Location());
            LayoutPoint offset = context.GetOffsetOnPage();
            // Unless laying out by page markup, a row starting at or below the page height is not
            // drawn. It returns a status built from the context instead.
            if (!context.IsByPageMarkup() && offset.Y() >= context.GetPageHeight())
            {
                RStatus ret = new RStatus(context);
                context.ExitContainer();
                return ret;
            }
            // A row whose parent box ends above the top of the page is skipped with OK.
            if (offset.Y() + GetParent().height < 0)
            {
                context.ExitContainer();
                return RStatus.OK;
            }
            if (items != null)
            {
                Iterator<InlineItem> iter = items.Iterator();
                while (iter.HasNext())
                {
                    InlineItem item = iter.Next();
                    // Anchors and items without an element are not rendered.
                    if (!(item is AnchorRenderer) && item.GetElement() != null)
                    {
                        // When the element's style has this attribute, a destination is added at
                        // the row offset minus top padding. If bookmarks are generated from
                        // anchors, a level-1 bookmark is also added, named by the trimmed element
                        // content or by the attribute value when that content is blank. A
                        // CryptographyException is printed and rendering goes on.
                        RallaLix.Engine.Css.CSSValue name = item.GetElement().Style().GetAttribute(baa.bgq.avd());
                        if (name != null)
                        {
                            context.AddDestination(offset.Y() - PaddingTop(), name.ToString());
                            if (context.GenerateBookmarksFromAnchors())
                            {
                                string bookmarkName = item.GetElement().GetContent();
                                if (RallaLix.Java.Lang.JString.Length(RallaLix.Java.Lang.JString.Trim(bookmarkName)) == 0)
                                {
                                    bookmarkName = name.ToString();
                                }
                                try
                                {
                                    context.AddBookmark(1, bookmarkName, baa.bgq.ev() + name.ToString(), this);
                                }
                                catch (CryptographyException e)
                                {
                                    JThrowable.PrintStackTrace(e);
                                }
                            }
                        }
                        // A second style attribute adds a destination only, with no bookmark.
                        name = item.GetElement().Style().GetAttribute(baa.bgq.jl());
                        if (name != null)
                        {
                            context.AddDestination(offset.Y() - PaddingTop(), name.ToString());
                        }
                        // The first non-OK status stops the remaining items. That status is
                        // returned after the container is exited.
                        RStatus temp = item.Render();
                        if (temp != RStatus.OK)
                        {
                            status = temp;
                            break;
                        }
                    }
                }
            }
            context.ExitContainer();
            return status;
        }

        /// <summary>
        /// Returns the content width for a flex child from flex-basis, width and min-width, never
        /// less than min. Only block and input renderers are computed; every other child gets min.
        /// </summary>
        public virtual float GetChildWidth(BoxBaseRenderer child, float min, float pref, float base_)
        {
            if (!(child is BlockRenderer) && !(child is InputRenderer))
            {
                return min;
            }
            // The box extent is subtracted only for box-sized children, whose specified width
            // includes it.
            int extent = child.IsBoxSized() ? child.HorizontalBoxExtent() : 0;
            float w = 0.0f;
            Length widthLength = child.GetWidthObj();
            Length basis = child.Style().FlexBasis();
            // A non-auto flex-basis replaces width. A zero basis is swapped for a 0.001 length
            // before use.
            if (!basis.IsAuto())
            {
                if (basis.IsZero())
                {
                    basis = GetLengthFactory().Instance(.001f);
                }
                widthLength = basis;
            }
            // With no usable basis or width, w stays 0 and the result falls back to min.
            if (!widthLength.IsAuto())
            {
                w = Length.ComputeValue(widthLength, base_, child.element);
            }
            widthLength = child.GetMinWidthObj();
            if (!widthLength.IsAuto())
            {
                // min-width here raises the basis/width result when it is larger. JMath.Max with
                // min on the return line then gives the lower bound.
                w = JavaCast.ToInt(JMath.Max(w, Length.ComputeValue(widthLength, base_, child.element)));
            }
            // Example: basis 200, auto min-width, box-sized extent 20 and min 50 give max(50, 180)
            // = 180.
            return JMath.Max(min, w - extent);
        }

        /// <summary>
        /// Per-item scratch data for __CheckContents. After the first pass, pref and min include
        /// hExtent; w is the GetChildWidth result plus hExtent; width is the final outer width.
        /// noConstrains is set when width, max-width and flex-basis are all auto.
        /// </summary>
        public class FlexItemMetrics
        {
            public float max;
            public float pref;
            public float min;
            public float w;
            public bool noConstrains;
            public float shrink;
            public float grow;
            public int hExtent;
            public float width;
        }

        /// <summary>
        /// Passes, in order: measure each item and total its grow and shrink; recompute the totals
        /// with forceShrink when a wrapping row overflows; sum the normalized shrink ratios; give
        /// each item a grow or shrink share of the free space; relayout and place items while
        /// building height and baseline.
        /// </summary>
        private void __CheckContents()
        {
            double totalGrow = 0;
            double totalShrink = 0;
            bool isColumnDirection = GetParent().Style().FlexDirection() == EFlexDirection.FlowColumn;
            
            ContentPosition? contentAlignment = GetParent().Style().JustifyContentPosition();
            // atMaxWidth is true for justify-content values outside this list, including a missing
            // value. When it is set, grow shares are zero and items stay at their preferred
            // widths.
            bool atMaxWidth = !(contentAlignment == ContentPosition.ContentPositionNormal ||
                               contentAlignment == ContentPosition.ContentDistributionStretch ||
                               contentAlignment == ContentPosition.ContentPositionCenter ||
                               contentAlignment == ContentPosition.ContentPositionFlexStart ||
                               contentAlignment == ContentPosition.ContentPositionFlexEnd ||
                               contentAlignment == ContentPosition.ContentDistributionSpaceBetween ||
                               contentAlignment == ContentPosition.ContentDistributionSpaceAround);
            
            // Anchors get a null metric, which every later loop checks to skip them.
            FlexItemMetrics[] childMetric = new FlexItemMetrics[items.Size()];
            float childrenPreferredWidth = 0;
            for (int i = 0; i < items.Size(); i++)
            {
                BoxBaseRenderer child = (BoxBaseRenderer)items.Get(i);
                if (child is AnchorRenderer)
                {
                    childMetric[i] = null;
                    continue;
                }
                childMetric[i] = new FlexItemMetrics();
                childMetric[i].noConstrains = child.GetWidthObj().IsAuto() && child.GetMaxWidthObj().IsAuto() && child.Style().FlexBasis().IsAuto();
                // flex-shrink and flex-grow are computed against a base of 1.
                childMetric[i].shrink = Length.ComputeValue(child.Style().FlexShrink(), 1, element);
                childMetric[i].grow = Length.ComputeValue(child.Style().FlexGrow(), 1, element);
                childMetric[i].hExtent = child.HorizontalExtent();
                childMetric[i].max = child.GetMaxWidth(availableWidth);
                childMetric[i].pref = childMetric[i].max;
                // P elements take pref from their current outer width less extent.
                // Percentage-width items take the smaller of max and that value.
                if (child.GetElement().GetTag() == RallaLix.Engine.Html.Parser.HtmlConstants.P)
                {
                    childMetric[i].pref = child.GetOuterWidth() - childMetric[i].hExtent;
                }
                else if (child.HasPercentualWidth())
                {
                    childMetric[i].pref = (float)JMath.Min(childMetric[i].max, child.GetOuterWidth() - childMetric[i].hExtent);
                }
                childMetric[i].min = child.GetMinWidth(availableWidth);
                childMetric[i].w = GetChildWidth(child, childMetric[i].min, childMetric[i].pref, availableWidth) + childMetric[i].hExtent;
                childMetric[i].pref += childMetric[i].hExtent;
                childMetric[i].min += childMetric[i].hExtent;
                // For percentage-width items whose w is below the 16383 tested here, and for P
                // elements, pref is raised to w.
                if ((childMetric[i].w < 16383f && child.HasPercentualWidth()) || child.GetElement().GetTag() == RallaLix.Engine.Html.Parser.HtmlConstants.P)
                {
                    childMetric[i].pref = (float)JMath.Max(childMetric[i].pref, childMetric[i].w);
                }
                // pref is floored at 1.
                childMetric[i].pref = (float)JMath.Max(1, childMetric[i].pref);
                // Only items that can still shrink (pref above min) count toward totalShrink. The
                // weight is flex-shrink times pref; an item with zero shrink counts its pref only
                // when it is unconstrained.
                if (childMetric[i].pref > childMetric[i].min)
                {
                    if (childMetric[i].shrink > 0)
                    {
                        totalShrink += (Length.ComputeValue(child.Style().FlexShrink(), 1, element) * childMetric[i].pref);
                    }
                    else
                    {
                        if (childMetric[i].noConstrains)
                        {
                            totalShrink += childMetric[i].pref;
                        }
                    }
                }
                // Zero-grow items still count 1 toward totalGrow when unconstrained and either w
                // exceeds min or the direction is column. The third pass gives them grow 1 to
                // match.
                if (childMetric[i].grow > 0)
                {
                    totalGrow += childMetric[i].grow;
                }
                else
                {
                    if (childMetric[i].noConstrains)
                    {
                        if ((childMetric[i].w > childMetric[i].min) || isColumnDirection)
                        {
                            totalGrow++;
                        }
                    }
                }
                childrenPreferredWidth += childMetric[i].pref;
            }
            bool forceShrink = false;
            // The row still overflows after subtracting totalShrink. If wrapping is on, the totals
            // are rebuilt with forceShrink: items at their minimum now count, and zero-shrink
            // items count their pref.
            if ((childrenPreferredWidth - totalShrink) > availableWidth)
            {
                EFlexWrap? flexWrap = GetParent().Style().FlexWrap();
                if (flexWrap != EFlexWrap.FlexNoWrap)
                {
                    forceShrink = true;
                    totalShrink = 0;
                    totalGrow = 0;
                    childrenPreferredWidth = 0;
                    for (int i = 0; i < items.Size(); i++)
                    {
                        var child = (BoxRenderer)items.Get(i);
                        if (childMetric[i] == null)
                        {
                            continue;
                        }
                        if (childMetric[i].shrink > 0)
                        {
                            totalShrink += child.Style().FlexShrink().ComputeValue(1, element) * childMetric[i].pref;
                        }
                        else
                        {
                            if (childMetric[i].noConstrains || forceShrink)
                            {
                                totalShrink += childMetric[i].pref;
                            }
                        }
                        if (childMetric[i].grow > 0)
                        {
                            totalGrow += childMetric[i].grow;
                        }
                        else
                        {
                            if (childMetric[i].noConstrains || isColumnDirection)
                            {
                                if (childMetric[i].w > childMetric[i].min)
                                {
                                    totalGrow++;
                                }
                            }
                        }
                        childrenPreferredWidth += childMetric[i].pref;
                    }
                }
            }
            // Free space can be negative. With 300 available and prefs of 100 and 300, it is -100.
            availableSpace = JavaCast.ToInt(availableWidth - childrenPreferredWidth);

            // Second pass
            float preferredWidth = availableSpace;
            float correctShrink = 0.0f;
            for (int i = 0; i < items.Size(); i++)
            {
                var child = (BoxBaseRenderer)items.Get(i);
                if (childMetric[i] == null)
                {
                    continue;
                }
                // Items at or below their minimum add nothing here unless forceShrink is set, so
                // the dividing by correctShrink later hands their share to the others.
                if (childMetric[i].shrink > 0)
                {
                    // Each shrinking item adds its own scaled shrink (flex-shrink times pref)
                    // divided by totalShrink; items already at or below their minimum add
                    // nothing unless forceShrink is set. The sum is the divisor used when the
                    // final shrink share is worked out.
                    correctShrink = (float)(correctShrink + ((!forceShrink && childMetric[i].pref <= childMetric[i].min) ? (0) : (((Length.ComputeValue(child.Style().FlexShrink(), 1, element) * childMetric[i].pref) / totalShrink))));
                }
                else
                {
                    if (childMetric[i].noConstrains || forceShrink)
                    {
                        correctShrink = (float)(correctShrink + childMetric[i].pref / totalShrink);
                    }
                }
            } // for
            // Gives each item its preferred width plus a share: growth when free space is
            // positive, shrinkage when it is negative.
            for (int i = 0; i < items.Size(); i++)
            {
                if (childMetric[i] == null)
                {
                    continue;
                }
                bool usesShrink = false;
                bool usesGrow = false;
                if (childMetric[i].shrink > 0 || childMetric[i].noConstrains || forceShrink)
                {
                    usesShrink = true;
                }
                if (childMetric[i].grow > 0)
                {
                    usesGrow = true;
                }
                else if (childMetric[i].noConstrains && ((childMetric[i].w > childMetric[i].min) || isColumnDirection))
                {
                    usesGrow = true;
                    childMetric[i].grow = 1;
                }
                double prefWidth = childMetric[i].pref;
                double res = 0;
                // Growth share is free space times grow over totalGrow. With 90 free and grows of
                // 1 and 2, the items gain 30 and 60.
                if ((preferredWidth > 0) && usesGrow && (totalGrow > 0))
                {
                    if (!atMaxWidth)
                    {
                        res = ((preferredWidth * childMetric[i].grow) / totalGrow);
                    }
                }
                else
                {
                    if ((preferredWidth < 0) && usesShrink && (totalShrink > 0))
                    {
                        if (childMetric[i].shrink > 0)
                        {
                            // Shrink share is the negative free space times this item's scaled
                            // shrink over totalShrink, divided by correctShrink. With two items of
                            // pref 100 and 300, shrink 1 and free space -80: totalShrink is 400,
                            // the ratios are 1/4 and 3/4, correctShrink is 1, so the shares are
                            // -20 and -60, which sum to -80.
                            res = ((!forceShrink && childMetric[i].pref <= childMetric[i].min) ? (0) : (((preferredWidth * (childMetric[i].pref * childMetric[i].shrink)) / totalShrink / correctShrink)));
                        }
                        else if (childMetric[i].noConstrains || forceShrink)
                        {
                            // Zero-shrink items that are unconstrained, or shrink under
                            // forceShrink, lose free space in proportion to pref alone.
                            res = ((preferredWidth * childMetric[i].pref) / totalShrink / correctShrink);
                        }
                    }
                }
                prefWidth += res;
                childMetric[i].width = (float)prefWidth;
            }
            // Final pass: relayout at the computed width, pack items from x = 0, and grow height
            // and baseline.
            float x = 0;
            baseline = 0;
            ItemPosition? itemAlignment = GetParent().Style().AlignItems();
            for (int i = 0; i < items.Size(); i++)
            {
                InlineItem item = items.Get(i);
                BoxBaseRenderer child = (BoxBaseRenderer)item;
                if (child is AnchorRenderer)
                {
                    continue;
                }
                // Widths are truncated to int before relayout. An unconstrained item keeps a
                // larger outer width if relayout produced one.
                int cw = JavaCast.ToInt(childMetric[i].width);
                child.ReLayout(cw);
                if (childMetric[i].noConstrains)
                {
                    cw = JMath.Max(JavaCast.ToInt(child.GetOuterWidth()), cw);
                }
                child.SetOuterWidth(cw);
                item.SetX(x);
                x += cw;
                int outerHeight = item.GetOuterHeight();
                // Baseline alignment tracks the deepest baseline and the tallest part below it,
                // and height becomes their sum. Example: an item 30 high with baseline 20 gives
                // baseline 20 and height 30. A second item 40 high with baseline 10 has 30 below
                // it, so height becomes 50.
                if (itemAlignment == ItemPosition.ItemPositionBaseline)
                {
                    Context context = child.GetContext();
                    int itemBaseline = item.GetBaseline(context);
                    float fbox = height - baseline;
                    float itemheight = outerHeight - itemBaseline;
                    if ((itemBaseline > baseline) || (outerHeight > height) || (itemheight > fbox))
                    {
                        baseline = (int)JMath.Max(baseline, itemBaseline);
                        if (fbox > itemheight)
                        {
                            height = baseline + JavaCast.ToInt(fbox);
                        }
                        else
                        {
                            height = baseline + JavaCast.ToInt(itemheight);
                        }
                    }
                }
                else
                {
                    // Otherwise height is the tallest outer height, and baseline equals height.
                    height = (int)JMath.Max(height, outerHeight);
                    baseline = height;
                }
            }
            // contentWidth and availableSpace are reset from the packed widths, which FinalizeRow
            // then uses for justify-content. UpdateHeights then stretches items to the final
            // height.
            contentWidth = x;
            availableSpace = availableWidth - JavaCast.ToInt(x);
            UpdateHeights(height);
        }

        /// <summary>
        /// The vertical space allocated to an item is its outer height, with no margin or
        /// line-height adjustment here.
        /// </summary>
        protected internal override int ComputeAllocatedVSpace(InlineItem item, Context context)
        {
            return item.GetOuterHeight();
        }

        /// <summary>
        /// Stretches items to height h, but only under box-align stretch. Returns whether any
        /// item's height was changed.
        /// </summary>
        public override bool UpdateHeights(int h)
        {
            if (GetParent().Style().BoxAlign() != EBoxAlignment.BSTRETCH)
            {
                return false;
            }
            ItemPosition? alignContent = GetParent().Style().AlignContent();
            ItemPosition? alignItems = GetParent().Style().AlignItems();
            // allOk requires both align-content and align-items to be stretch or normal. Without
            // it, inline-block items are left alone and other box items are still stretched.
            bool allOk = alignContent == ItemPosition.ItemPositionStretch ||
                         alignContent == ItemPosition.ItemPositionNormal;
            if (alignItems != ItemPosition.ItemPositionStretch && alignItems != ItemPosition.ItemPositionNormal)
            {
                allOk = false;
            }
            bool changed = false;
            if (items != null)
            {
                Iterator<InlineItem> iter = items.Iterator();
                while (iter.HasNext())
                {
                    InlineItem item = iter.Next();
                    if (item is BoxRenderer && !(item is AnchorRenderer))
                    {
                        if (allOk || ((BoxRenderer)item).GetDisplayType() != RallaLix.Engine.Css.CSSName.INLINE_BLOCK)
                        {
                            Style style = ((BoxRenderer)item).Style();
                            // Only auto-height items are stretched, and only when max-height is
                            // auto or at least h.
                            if (style.LogicalHeight().IsAuto())
                            {
                                if (style.LogicalMaxHeight().IsAuto() || style.LogicalMaxHeight().ComputeValue(availableHeight, GetParent().GetElement()) >= h)
                                {
                                    ((BoxRenderer)item).SetOuterHeight(h);
                                    changed = true;
                                }
                            }
                        }
                    }
                }
                // After a change, baseline is rebuilt as the largest item baseline, anchors
                // included, and the row height becomes h.
                if (changed)
                {
                    baseline = 0;
                    foreach (var item in items)
                    {
                        int itemBaseline = item.GetBaseline(GetParent().GetContext());
                        baseline = (int)JMath.Max(baseline, itemBaseline);
                    }
                    height = h;
                }
            }
            return changed;
        }

        /// <summary>
        /// Writes the row position, then for each item its truncated x and the row height, followed
        /// by the item's own dump one indent level deeper.
        /// </summary>
        public override StringBuilder Dump(int mode, int indent)
        {
            StringBuilder indentStr = GetIndent(indent);
            StringBuilder pom = new StringBuilder(indentStr.ToString());
            pom.Append(baa.bgq.Btm()).Append(JavaCast.ToInt(pos.X())).Append(baa.bgq.Ba()).Append(JavaCast.ToInt(pos.Y())).Append(baa.bgq.BsD());
            if (items != null)
            {
                foreach (InlineItem item in items)
                {
                    pom.Append(indentStr);
                    pom.Append(baa.bgq.BtN() + JavaCast.ToInt(item.GetX()).ToString() + baa.bgq.Btn() + GetHeight().ToString() + baa.bgq.BY());
                    pom.Append(item.Dump(mode, indent + 1));
                }
            }
            return pom;
        }
    }
}
