/*
 * Works out the geometry of a layout box: its margins, borders, paddings, content and outer sizes,
 * and the height used to resolve percentage heights. It also handles page-break bookkeeping and
 * CSS transforms while painting. Width lookups can be redirected through cyclicPercentBase. When
 * it is a non-negative number, percentage widths, paddings and horizontal margins of text-capable
 * blocks resolve against it instead of availableWidth; a negative value makes them undefined or
 * zero. Vertical margins collapse with first and last block children and are cached in
 * computedTopMargin and computedBottomMargin. The sbyte flags field packs the avoid-page-break and
 * page-broken bits plus lazily cached answers of KeepCompact and ParentDefinesNoWidth. Layout
 * calls UpdateRelativeHeightCalculationBase, and AdjustBoxSizes returns a status carrying the
 * needed outer width when the box does not fit.
 */
using RallaLix.Awt;
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Doc.Css;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Parser;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using ItemPosition = RallaLix.Engine.Html.Doc.Style.ItemPosition;
using EFlexWrap = RallaLix.Engine.Html.Doc.Style.EFlexWrap;

namespace RallaLix.Engine.Html.Doc.Render;

public class BoxRenderer : BoxBaseRenderer
{
    protected internal static readonly Color scrollbarArrowColor = new Color(105, 105, 105);
    protected internal static readonly Color scrollbarHighlightColor = new Color(250, 250, 250);
    public AbsolutePositionedRenderer abb;
    /// <summary>
    /// Holds -32768 while no left margin has been assigned; MarginLeft only uses it when it is
    /// greater than -32768, and SetMarginStart and ResetComputedMargins write it.
    /// </summary>
    protected internal int computedLeftMargin;
    /// <summary>
    /// Cache of the collapsed top margin; int.MinValue means not yet computed, and MarginTop(float)
    /// fills it on its first full computation.
    /// </summary>
    public int computedTopMargin;
    
    protected internal int computedRightMargin;
    /// <summary>
    /// Cache of the collapsed bottom margin, with the same int.MinValue "not computed" rule as
    /// computedTopMargin.
    /// </summary>
    public int computedBottomMargin;
    /// <summary>
    /// Bit field. 1 means page-break-inside is avoid, 2 means the box is page-broken, 4 means
    /// KeepCompact has been evaluated and 8 holds its answer, 16 means ParentDefinesNoWidth has
    /// been evaluated and 32 holds its answer.
    /// </summary>
    protected internal sbyte flags;
    public bool avoidPageBreakRelaxed;
    /// <summary>
    /// Content width plus HorizontalExtent; SetWidth, SetOuterWidth and AdjustBoxSizes keep it in
    /// step with contentWidth.
    /// </summary>
    protected internal int outerWidth;
    /// <summary>
    /// NaN means no substitute percentage base. A negative value makes affected percentages resolve
    /// to zero or undefined, and a non-negative value replaces availableWidth as the base.
    /// </summary>
    public float cyclicPercentBase;
    /// <summary>
    /// Gates only the width-object overrides in GetWidthObj and ApplyCyclicPercentBoundary;
    /// GetWidth, the margin methods and HorizontalMarginBase look at cyclicPercentBase without this
    /// switch.
    /// </summary>
    public bool applyCyclicPercentBase;

    public BoxRenderer(Element element) : base(element)
    {
        // Starting at NaN keeps HasCyclicPercentWidth false until SetCyclicPercentBase assigns a
        // number.
        this.cyclicPercentBase = float.NaN;
        this.computedLeftMargin = -32768;
        this.computedRightMargin = -32768;
        this.computedTopMargin = int.MinValue;
        this.computedBottomMargin = int.MinValue;
        if (element != null)
        {
            // With page-break-inside set to avoid, bit 1 is set and the early return skips the
            // clearing below; every other value, and a null element, clears bit 1.
            CSSValue avoidPageBreakValue = element.Style().GetAttribute(CssConstants.PAGE_BREAK_INSIDE);
            if (avoidPageBreakValue == CSSName.AVOID)
            {
                this.flags = (sbyte)(this.flags | 1);
                return;
            }
        }

        this.flags = (sbyte)(this.flags & -2);
    }

    /// <summary>
    /// Clears only the horizontal caches; the collapsed vertical margins stay cached.
    /// </summary>
    public virtual void ResetComputedMargins()
    {
        this.computedLeftMargin = -32768;
        this.computedRightMargin = -32768;
    }

    public override Length GetWidthObj()
    {
        Length width = base.GetWidthObj();
        // For a non-floating block with no declared width and an active non-negative base, a fixed
        // width is built instead of leaving width undefined.
        if (this.applyCyclicPercentBase && this.cyclicPercentBase >= 0 && width.IsUndefined() && this is BlockRenderer && !this.IsFloating())
        {
            Length maxWidth = base.GetMaxWidthObj();
            if (this.CanBeText())
            {
                // The width is the base minus margins, borders and paddings, with border and
                // padding added back for box-sized elements. For example, base 500 with an extent
                // of 40 on a content-box gives 460.
                float value = this.cyclicPercentBase - this.HorizontalExtent() + (this.IsBoxSized() ? this.HorizontalBorderAndPaddingExtent() : 0);
                if (IsCyclicPercentCandidate(maxWidth))
                {
                    // A percent max-width caps the value when resolved against the same base: with
                    // max-width 80% of 500, min(460, 400) yields a fixed 400.
                    value = JMath.Min(value, maxWidth.ComputeValue(this.cyclicPercentBase, this.element));
                }

                return this.GetLengthFactory().Instance(Length.Type.Fixed, JMath.Max(0, value));
            }
        }

        // All other cases keep the declared width, except that positive percentages may still be
        // rewritten against the base.
        return this.ApplyCyclicPercentBoundary(width);
    }

    public override Length GetMinWidthObj()
    {
        return this.ApplyCyclicPercentBoundary(base.GetMinWidthObj());
    }

    public override Length GetMaxWidthObj()
    {
        return this.ApplyCyclicPercentBoundary(base.GetMaxWidthObj());
    }

    /// <summary>
    /// Rewrites a positive percent or calc length as a fixed length resolved against
    /// cyclicPercentBase, floored at 0; for example, 50% with base 300 becomes Fixed 150. A
    /// negative base turns it into UNDEFINED, and any other length passes through unchanged.
    /// </summary>
    private Length ApplyCyclicPercentBoundary(Length length)
    {
        if (this.applyCyclicPercentBase && !float.IsNaN(this.cyclicPercentBase) && IsCyclicPercentCandidate(length))
        {
            if (this.cyclicPercentBase < 0)
            {
                return Length.UNDEFINED;
            }

            return this.GetLengthFactory().Instance(Length.Type.Fixed, JMath.Max(0, length.ComputeValue(this.cyclicPercentBase, this.element)));
        }

        return length;
    }

    /// <summary>
    /// Null-safe test. It accepts only positive percent or calc lengths and excludes the
    /// MAX_CONTENT and FILL_AVAILABLE_INLINE singletons, which are compared by reference.
    /// </summary>
    private static bool IsCyclicPercentCandidate(Length length)
    {
        return length != null && length.IsPercentOrCalculated() && length.IsPositive() && length != Length.MAX_CONTENT && length != Length.FILL_AVAILABLE_INLINE;
    }

    /// <summary>
    /// Decides whether this box's sizes qualify for a substitute percentage base; absolutely
    /// positioned boxes, flex items and boxes without an element never do.
    /// </summary>
    public virtual bool IsCyclicPercentCandidate()
    {
        if (this.element == null || this.IsAbsPositioned() || this.IsFlexibleItem())
        {
            return false;
        }

        // A float qualifies only if it can be text and at least one of its width, max-width or
        // min-width is a candidate percentage.
        if (this.IsFloating())
        {
            return this.CanBeText() && (IsCyclicPercentCandidate(base.GetWidthObj()) || IsCyclicPercentCandidate(base.GetMaxWidthObj()) || IsCyclicPercentCandidate(base.GetMinWidthObj()));
        }

        // Without a candidate percent width, a text-capable block still qualifies through a
        // percent max-width or min-width, or through a non-zero percent left or right margin.
        if (!IsCyclicPercentCandidate(base.GetWidthObj()))
        {
            return this.CanBeText() && (IsCyclicPercentCandidate(base.GetMaxWidthObj()) || IsCyclicPercentCandidate(base.GetMinWidthObj()) || this.HasLeftRightMargins());
        }

        // A hidden input is excluded even with a percent width; the other listed replaced or form
        // kinds, button elements and text-capable blocks qualify.
        if (this is InputRenderer)
        {
            return !((InputRenderer) this).IsHidden();
        }

        return this is TextareaRenderer || this is SelectRenderer || this is ImageRenderer || this is HrRenderer || this is TableRenderer || this.element.GetTag() == HtmlConstants.BUTTON || this.CanBeText();
    }

    /// <summary>
    /// Text-capable means a BlockRenderer that is not one of the excluded container kinds or the
    /// body, and whose display is block, list-item or inline-block.
    /// </summary>
    private bool CanBeText()
    {
        if (!(this is BlockRenderer) || this is TextareaRenderer || this is FlexboxRenderer || this is FieldsetRenderer || this is IFrameRenderer || this is TableCellRenderer || this is TableCaptionRenderer || this is PageMarkupRenderer || this.IsBody())
        {
            return false;
        }

        CSSName displayType = this.GetDisplayType();
        return displayType == CSSName.BLOCK || displayType == CSSName.LIST_ITEM || displayType == CSSName.INLINE_BLOCK;
    }

    /// <summary>
    /// Used for left and right paddings. Only plain percentages, not calc, switch to the substitute
    /// base when one is set; a negative base gives 0, and otherwise availableWidth is the base.
    /// </summary>
    private int GetWidth(Length width)
    {
        if (!float.IsNaN(this.cyclicPercentBase) && width != null && width.IsPercent() && this.CanBeText())
        {
            if (this.cyclicPercentBase < 0)
            {
                return 0;
            }

            return Length.ComputeIntValue(width, this.cyclicPercentBase, this.element);
        }

        return Length.ComputeIntValue(width, this.availableWidth, this.element);
    }

    /// <summary>
    /// True for any number, negative ones included, and independent of applyCyclicPercentBase.
    /// </summary>
    public virtual bool HasCyclicPercentWidth()
    {
        return !float.IsNaN(this.cyclicPercentBase);
    }

    /// <summary>
    /// Requires a text-capable box with a candidate percent min-width. That is enough when a base
    /// is already set; otherwise it needs a table-cell parent of undefined width and this box
    /// passing IsCyclicPercentCandidate.
    /// </summary>
    public virtual bool HasCyclicPercentMinWidth()
    {
        if (!this.CanBeText() || !IsCyclicPercentCandidate(base.GetMinWidthObj()))
        {
            return false;
        }

        if (this.HasCyclicPercentWidth())
        {
            return true;
        }

        BoxRenderer parent = this.GetParent();
        return parent != null && parent.IsTableCell() && parent.GetWidthObj().IsUndefined() && this.IsCyclicPercentCandidate();
    }

    /// <summary>
    /// Only a value that JFloat.Compare reports as different is stored and triggers
    /// ForgetLastLayout, so an unchanged base keeps the previous layout.
    /// </summary>
    public virtual void SetCyclicPercentBase(float base_)
    {
        if (JFloat.Compare(base_, this.cyclicPercentBase) != 0)
        {
            this.cyclicPercentBase = base_;
            this.ForgetLastLayout();
        }
    }

    /// <summary>
    /// Empty hook here; SetCyclicPercentBase calls it whenever the base changes.
    /// </summary>
    protected internal virtual void ForgetLastLayout()
    {
    }

    public virtual bool IsAvoidPageBreak()
    {
        // Reflects bit 1, which the constructor sets from page-break-inside: avoid.
        return (this.flags & 1) != 0;
    }

    /// <summary>
    /// Walks up to the nearest box that has a non-auto width and is the body, positioned or a table
    /// cell; an auto-width positioned box is passed over. The topmost box is returned when nothing
    /// matches.
    /// </summary>
    public virtual BoxRenderer GetParentForAbs()
    {
        if (!this.GetWidthObj().IsAuto())
        {
            if (this.IsBody() || this.IsAbsPositioned() || this.IsRelPositioned() || this.IsTableCell())
            {
                return this;
            }
        }

        if (this.GetParent() == null)
        {
            return this;
        }

        return this.GetParent().GetParentForAbs();
    }

    /// <summary>
    /// Returns this box if it is a table, otherwise the nearest table ancestor, or null when the
    /// chain ends without one.
    /// </summary>
    public virtual BoxRenderer GetParentTable()
    {
        if (this.IsTable())
        {
            return this;
        }

        if (this.GetParent() == null)
        {
            return null;
        }

        return this.GetParent().GetParentTable();
    }

    /// <summary>
    /// Needs a non-null row. Subtracting the outer height from the row baseline gives the offset
    /// that puts the box bottom on the baseline; FindAutoPageBreaks checks row for null before
    /// calling.
    /// </summary>
    public virtual int GetOffsetInRow()
    {
        return row.baseline - this.GetOuterHeight();
    }

    /// <summary>
    /// Only refreshes availableHeight and any explicit height, then reports OK.
    /// </summary>
    public override RStatus Layout(Renderer.ReflowPhase? phase)
    {
        Context context = this.GetContext();
        this.UpdateRelativeHeightCalculationBase(context);
        return RStatus.OK;
    }

    /// <summary>
    /// Only boxes marked page-break-inside: avoid take part; all others return OK without touching
    /// the context.
    /// </summary>
    public override RStatus FindAutoPageBreaks(List<Context.PageBreakRef> pbreaks, int top, int pheight)
    {
        RStatus result = RStatus.OK;
        if (!this.IsAvoidPageBreak())
        {
            return result;
        }

        TargetRenderContext context = (TargetRenderContext) this.GetContext();
        context.TestTermination();
        // The offset moves into the row position before EnterContainer, so GetAbsYOffset gives the
        // box top in page coordinates; ExitContainer below always pairs with this call.
        LayoutPoint offset = new LayoutPoint(0, (this.row == null) ? 0 : this.GetOffsetInRow());
        context.EnterContainer(offset);
        float yOffs = context.GetAbsYOffset();
        context.TestTermination();
        // A break is wanted when the box starts at or above the page bottom (top + pheight),
        // extends past it, and is shorter than a page. For example, top 0, pheight 1000, yOffs 900
        // and outer height 200 ends at 1100, so the whole box moves to the next page.
        if (yOffs + this.GetOuterHeight() > top && yOffs <= (top + pheight) && yOffs + this.GetOuterHeight() > (top + pheight) && this.GetOuterHeight() < context.GetPageHeight())
        {
            // The true flag is the same one CheckForPageBreaks passes for page-break-before,
            // placing the break ahead of the box.
            Context.PageBreakRef pageBreak = this.CreateAssignedPageBreak(true, this.GetExtraBottomOffset());
            // A break already known to the context is skipped, so repeated passes do not add
            // duplicates; status code 1 with the context tells the caller a new break was added.
            if (!context.AlreadyHasPagebreak(pageBreak))
            {
                pbreaks.Add(pageBreak);
                result = new RStatus(1, context);
            }
        }

        context.ExitContainer();
        return result;
    }

    public override int AlignContentToPageBreaks(Context.PageBreakRef pbObj)
    {
        // Ignores pbObj and reports how many page breaks the context holds.
        return this.GetContext().PageBreaksCount();
    }

    public virtual int GetExtraBottomOffset()
    {
        return 0;
    }

    /// <summary>
    /// Lazily computed and cached through bits 16 (evaluated) and 32 (answer); nothing in this
    /// class clears those bits, so the first answer stays.
    /// </summary>
    protected internal virtual bool ParentDefinesNoWidth()
    {
        if ((this.flags & 16) == 0)
        {
            BoxRenderer parent = this.GetParent();
            if (parent == null)
            {
                // Without a parent, only the evaluated bit is set, so the answer is false.
                this.flags = (sbyte)(this.flags | 16);
            }
            else
            {
                // A float wrapper is skipped so that the real containing box decides.
                if (parent is FloatingElementRenderer)
                {
                    parent = parent.GetParent();
                }

                // A percent or calc parent width defines no width only when the parent itself has
                // no width base to resolve against.
                if (parent.GetWidthObj().IsPercentOrCalculated())
                {
                    this.flags = (sbyte)(this.flags | 16);
                    if (!parent.HasWidthBase())
                    {
                        this.flags = (sbyte)(this.flags | 32);
                    }
                }

                // A table cell, the body or any parent with a defined width counts as defining a
                // width, so the answer stays false.
                if ((this.flags & 16) == 0 && (parent.IsTableCell() || parent.IsBody() || !parent.GetWidthObj().IsUndefined()))
                {
                    this.flags = (sbyte)(this.flags | 16);
                }
            }

            // Reached only when the parent is an ordinary box with undefined width: the parent
            // defines no width, so both bits are set.
            if ((this.flags & 16) == 0)
            {
                this.flags = (sbyte)(this.flags | 16);
                this.flags = (sbyte)(this.flags | 32);
            }
        }

        return (this.flags & 32) != 0;
    }

    /// <summary>
    /// Percent widths recurse upward until a box with no parent, the body or a table cell ends the
    /// chain with true.
    /// </summary>
    public virtual bool HasWidthBase()
    {
        BoxRenderer parent = this.GetParent();
        if (parent == null || this.IsBody() || this.IsTableCell())
        {
            return true;
        }

        Length width = this.GetWidthObj();
        if (width.IsPercentOrCalculated())
        {
            return parent.HasWidthBase();
        }

        // An undefined width on a shrink-to-fit box has no base; any other width does.
        if (width.IsUndefined() && this.KeepCompact())
        {
            return false;
        }

        return true;
    }

    public virtual int GetScrollbarWidth()
    {
        return 0;
    }

    /// <summary>
    /// Cached through bits 4 (evaluated) and 8 (answer). Null elements and CENTER elements are
    /// never compact.
    /// </summary>
    protected internal virtual bool KeepCompact()
    {
        if ((this.flags & 4) != 0)
        {
            return (this.flags & 8) != 0;
        }

        if (this.element == null || this.element.GetTag() == HtmlConstants.CENTER)
        {
            this.flags = (sbyte)(this.flags | 4);
            return false;
        }

        BoxRenderer parent = this.GetParent();
        bool isInline = this.IsInline();
        bool isFloating = this.IsFloating();
        bool isAbs = this.IsAbsPositioned();
        this.flags = (sbyte)(this.flags | 4);
        // Compact covers table cells, floats, absolutely positioned boxes that are not flex boxes,
        // inline boxes that are not flex items, legends, and boxes under a compact parent that
        // defines no width. The last case lets shrink-to-fit pass down a chain of width-less
        // boxes.
        if (this.IsTableCell() || isFloating || (isAbs && !this.IsFlexibleBox()) || (isInline && !this.IsFlexibleItem()) || (parent != null && parent.KeepCompact() && this.ParentDefinesNoWidth()) || this.element.GetTag() == HtmlConstants.LEGEND)
        {
            this.flags = (sbyte)(this.flags | 8);
            return true;
        }

        return false;
    }

    public virtual void ResetMinWidth()
    {
    }

    /// <summary>
    /// Bit 2 of flags; SetPageBroken sets it, or clears it with mask -3, which leaves every other
    /// bit unchanged.
    /// </summary>
    protected internal virtual bool IsPageBroken()
    {
        return (this.flags & 2) != 0;
    }

    protected internal virtual void SetPageBroken(bool value)
    {
        if (value)
        {
            this.flags = (sbyte)(this.flags | 2);
        }
        else
        {
            this.flags = (sbyte)(this.flags & -3);
        }
    }

    /// <summary>
    /// This class reports no sibling, so MarginTop and MarginBottom see no adjacent page-break
    /// renderer under a parent of this exact class.
    /// </summary>
    protected internal virtual BoxRenderer GetPrevBlockChild(BoxBaseRenderer current)
    {
        return null;
    }

    protected internal virtual BoxRenderer GetNextBlockChild(BoxBaseRenderer current)
    {
        return null;
    }

    /// <summary>
    /// Returning false here means a parent of this class never triggers the first-child or
    /// last-child margin zeroing in MarginTop and MarginBottom.
    /// </summary>
    protected internal virtual bool IsTheFirstChild(Renderer renderer)
    {
        return false;
    }

    protected internal virtual bool IsTheLastChild(Renderer renderer)
    {
        return false;
    }

    public override int GetMaxWidth(float base_)
    {
        // The preferred maximum equals the outer minimum width here, and the minimum is 0.
        return this.GetOuterMinWidth(base_);
    }

    public override int GetMinWidth(float base_)
    {
        return 0;
    }

    public override float GetOuterWidth()
    {
        return this.outerWidth;
    }

    /// <summary>
    /// Includes the collapsed vertical margins, because VerticalExtent calls MarginTop and
    /// MarginBottom.
    /// </summary>
    public override int GetOuterHeight()
    {
        return this.height + this.VerticalExtent();
    }

    public virtual void ExpandHeight(int dif)
    {
        this.height += dif;
    }

    /// <summary>
    /// The inverse of GetOuterHeight: for example, outer height 120 with a vertical extent of 20
    /// stores a content height of 100.
    /// </summary>
    public virtual void SetOuterHeight(int height)
    {
        this.height = height - this.VerticalExtent();
    }

    /// <summary>
    /// SetWidth and SetOuterWidth keep outerWidth = contentWidth + HorizontalExtent, taking
    /// whichever side is given.
    /// </summary>
    public virtual void SetWidth(int width)
    {
        this.contentWidth = width;
        this.outerWidth = width + this.HorizontalExtent();
    }

    public override void SetOuterWidth(int width)
    {
        this.outerWidth = width;
        this.contentWidth = width - this.HorizontalExtent();
    }

    /// <summary>
    /// Needs an EmptyBlockElement. A negative substitute base zeroes a percent margin before the
    /// cache is consulted; otherwise a cached value wins, and only then is the declared margin
    /// resolved against HorizontalMarginBase.
    /// </summary>
    protected internal override int MarginLeft()
    {
        Length left = ((EmptyBlockElement) this.element).GetMargins().left;
        if (this.IsPercentOrCalculatedAffectedByCyclicPercentBase(left))
        {
            return 0;
        }

        if (this.computedLeftMargin > -32768)
        {
            return this.computedLeftMargin;
        }

        return Length.ComputeIntValue(left, this.HorizontalMarginBase((float) this.availableWidth), this.element);
    }

    protected internal override int MarginRight()
    {
        Length right = ((EmptyBlockElement) this.element).GetMargins().right;
        if (this.IsPercentOrCalculatedAffectedByCyclicPercentBase(right))
        {
            return 0;
        }

        if (this.computedRightMargin > -32768)
        {
            return this.computedRightMargin;
        }

        return Length.ComputeIntValue(right, this.HorizontalMarginBase((float) this.availableWidth), this.element);
    }

    /// <summary>
    /// True only for a negative substitute base on a text-capable box whose margin is percent or
    /// calc.
    /// </summary>
    private bool IsPercentOrCalculatedAffectedByCyclicPercentBase(Length length)
    {
        return this.cyclicPercentBase < 0 && length != null && length.IsPercentOrCalculated() && this.CanBeText();
    }

    /// <summary>
    /// A non-negative substitute base replaces the given fallback only for text-capable boxes; NaN
    /// and negative bases fail the &gt;= test.
    /// </summary>
    public virtual float HorizontalMarginBase(float otherwise)
    {
        if (this.cyclicPercentBase >= 0 && this.CanBeText())
        {
            return this.cyclicPercentBase;
        }

        return otherwise;
    }

    private bool HasLeftRightMargins()
    {
        if (!(this.element is EmptyBlockElement))
        {
            return false;
        }

        Length left = ((EmptyBlockElement) this.element).GetMargins().left;
        Length right = ((EmptyBlockElement) this.element).GetMargins().right;
        // && binds tighter than ||, so this is true when either side alone has a non-zero percent
        // or calc margin.
        return left != null && left.IsPercentOrCalculated() && !left.IsZero() || right != null && right.IsPercentOrCalculated() && !right.IsZero();
    }

    /// <summary>
    /// Percentage top margins resolve against availableWidth, the same base used for horizontal
    /// margins.
    /// </summary>
    protected internal override int MarginTop()
    {
        return this.MarginTop((float) this.availableWidth);
    }

    /// <summary>
    /// A negative base_ marks a raw query from a parent's collapsing walk. It resolves against
    /// availableHeight and returns the uncollapsed value without touching the cache.
    /// </summary>
    protected internal virtual int MarginTop(float base_)
    {
        if (this.element == null)
        {
            return 0;
        }

        int margin = Length.ComputeIntValue(((EmptyBlockElement) this.element).GetMargins().top, base_ < 0 ? this.availableHeight : base_, this.element);
        // Page-markup PDF boxes, flex boxes, flex items and floats never collapse, so their raw
        // margin is returned and not cached.
        if (base_ < 0 || this is PdfPageMarkupRenderer || this.IsFlexibleBox() || this.IsFlexibleItem() || this.IsFloating())
        {
            return margin;
        }

        if (this.computedTopMargin > int.MinValue)
        {
            return this.computedTopMargin;
        }

        // The flag starts true when the margin is not positive or the element is one whose default
        // top margin affects collapsing. Each descendant on the collapse path must keep it true.
        bool selfCollapsing = margin <= 0 || this.BreaksTopMarginCollapsing(true);
        BoxRenderer current = this;
        // Descends through first block children while the current box has no top border or padding
        // and is not the body, keeping the larger margin. For example, a div with margin 10 whose
        // first paragraph has 16 collapses to 16.
        while (current.BorderTop() == 0 && current.PaddingTop() == 0 && !current.IsBody() && (current = current.GetFirstBlockChild()) != null)
        {
            // A floating or absolutely positioned first child is out of flow, so its margin does
            // not join the collapse.
            if (current.IsFloating() || current.IsAbsPositioned())
            {
                break;
            }

            int childMargin = current.MarginTop(-1);
            margin = JMath.Max(margin, childMargin);
            selfCollapsing &= childMargin <= 0 || current.BreaksTopMarginCollapsing(true) || current.IsInline();
        }

        if (this.GetParent() != null)
        {
            BoxRenderer prevBlockChild = this.GetParent().GetPrevBlockChild(this);
            // An unconditional forced page break just before this box removes its top margin, so
            // the box starts flush at the new page top.
            if (prevBlockChild is PageBreakRenderer && !((PageBreakRenderer) prevBlockChild).IsConditional())
            {
                margin = 0;
            }
        }

        // When this box is the first child of a non-flex-item parent, its margin has already been
        // taken into the parent's own descent, so it is zeroed here to avoid counting it twice.
        if (this.parent != null && !this.parent.IsFlexibleItem() && this.parent.IsTheFirstChild(this))
        {
            // In a table cell, zeroing happens for inline boxes or, in quirks mode, when the whole
            // collapse path was self-collapsing; elsewhere it happens when the parent has no top
            // border or padding.
            if (this.parent.IsTableCell() ? this.StopAtBorderAndPadding(selfCollapsing) || this.IsInline() : this.parent.BorderTop() == 0 && this.parent.PaddingTop() == 0)
            {
                margin = 0;
            }
        }

        // The result stays cached until something resets computedTopMargin; nothing in this class
        // does.
        this.computedTopMargin = margin;
        return margin;
    }

    protected internal override int MarginBottom()
    {
        return this.MarginBottom((float) this.availableWidth);
    }

    /// <summary>
    /// Mirrors MarginTop(float) for the bottom edge. A negative base resolves against
    /// availableWidth, and only flex boxes and flex items skip collapsing here.
    /// </summary>
    protected internal virtual int MarginBottom(float base_)
    {
        if (this.element == null)
        {
            return 0;
        }

        int margin = Length.ComputeIntValue(((EmptyBlockElement) this.element).GetMargins().bottom, (base_ < 0) ? this.availableWidth : base_, this.element);
        if (base_ < 0 || this.IsFlexibleBox() || this.IsFlexibleItem())
        {
            return margin;
        }

        if (this.computedBottomMargin > int.MinValue)
        {
            return this.computedBottomMargin;
        }

        bool selfCollapsing = margin <= 0 || this.BreaksTopMarginCollapsing(false);
        BoxRenderer current = this;
        // Descends through last block children while no bottom border or padding separates them.
        // Unlike the top walk, it does not stop at the body or at out-of-flow children.
        while (current.BorderBottom() == 0 && current.PaddingBottom() == 0 && (current = current.GetLastBlockChild()) != null)
        {
            int childMargin = current.MarginBottom(-1);
            margin = JMath.Max(margin, childMargin);
            selfCollapsing &= childMargin <= 0 || current.BreaksTopMarginCollapsing(false) || current.IsInline();
        }

        if (this.GetParent() != null)
        {
            // An unconditional forced page break right after this box removes its bottom margin.
            BoxRenderer nextBlockChild = this.GetParent().GetNextBlockChild(this);
            if (nextBlockChild is PageBreakRenderer && !((PageBreakRenderer) nextBlockChild).IsConditional())
            {
                margin = 0;
            }
        }

        // As in MarginTop, a last child hands its margin to the parent's collapse.
        if (this.parent != null && !this.parent.IsFlexibleItem() && this.parent.IsTheLastChild(this))
        {
            if (this.parent.IsTableCell() ? this.StopAtBorderAndPadding(selfCollapsing) || this.IsInline() : this.parent.BorderBottom() == 0 && this.parent.PaddingBottom() == 0)
            {
                margin = 0;
            }
        }

        this.computedBottomMargin = margin;
        return margin;
    }

    /// <summary>
    /// True only when the collapse path was self-collapsing and the document is in quirks mode; a
    /// missing document gives false.
    /// </summary>
    private bool StopAtBorderAndPadding(bool selfCollapsing)
    {
        return selfCollapsing && this.element.GetDocument() != null && this.element.GetDocument().InQuirksMode();
    }

    /// <summary>
    /// An author-set margin on the tested edge keeps the default rules from applying. P affects
    /// both edges, while headings, lists, dl and blockquote affect only the top edge.
    /// </summary>
    private bool BreaksTopMarginCollapsing(bool top)
    {
        if (this.element == null || (top ? this.element.Style().HasAuthorMarginTop() : this.element.Style().HasAuthorMarginBottom()))
        {
            return false;
        }

        HtmlTag tag = this.element.GetTag();
        if (tag == HtmlConstants.P)
        {
            return true;
        }

        return top && (tag == HtmlConstants.H1 || tag == HtmlConstants.H2 || tag == HtmlConstants.H3 || tag == HtmlConstants.H4 || tag == HtmlConstants.H5 || tag == HtmlConstants.H6 || tag == HtmlConstants.UL || tag == HtmlConstants.OL || tag == HtmlConstants.MENU || tag == HtmlConstants.DIR || tag == HtmlConstants.DL || tag == HtmlConstants.BLOCKQUOTE);
    }

    /// <summary>
    /// Left and right paddings go through GetWidth so they follow the substitute base; unlike top
    /// and bottom, there is no null-element check.
    /// </summary>
    protected internal override int PaddingLeft()
    {
        Length @padding = ((EmptyBlockElement) this.element).GetPaddings().left;
        return this.GetWidth(@padding);
    }

    protected internal override int PaddingRight()
    {
        Length @padding = ((EmptyBlockElement) this.element).GetPaddings().right;
        return this.GetWidth(@padding);
    }

    protected internal override int PaddingTop()
    {
        if (this.element == null)
        {
            return 0;
        }

        // Vertical paddings resolve percentages against availableWidth, not height.
        return Length.ComputeIntValue(((EmptyBlockElement) this.element).GetPaddings().top, this.availableWidth, this.element);
    }

    protected internal override int PaddingBottom()
    {
        if (this.element == null)
        {
            return 0;
        }

        return Length.ComputeIntValue(((EmptyBlockElement) this.element).GetPaddings().bottom, this.availableWidth, this.element);
    }

    /// <summary>
    /// Converts the border-spacing style object to a Length and resolves it against availableWidth;
    /// BorderSpacingVertical does the same for the vertical component.
    /// </summary>
    protected internal virtual int BorderSpacingHorizontal()
    {
        return Length.ComputeIntValue(this.GetElement().ObjectToLength(this.element.Style().GetAttributeObject(CssConstants.BORDER_SPACING), this.element.KeepPhysicalUnits()), (float) this.availableWidth, this.element);
    }

    protected internal virtual int BorderSpacingVertical()
    {
        return Length.ComputeIntValue(this.GetElement().ObjectToLength(this.element.Style().GetAttributeObject(CssConstants.BORDER_SPACING_VERTICAL), this.element.KeepPhysicalUnits()), (float) this.availableWidth, this.element);
    }

    /// <summary>
    /// Each call recomputes all six parts. The margin calls may run the collapsing walk the first
    /// time and read the caches after that.
    /// </summary>
    public override int HorizontalExtent()
    {
        return this.BorderLeft() + this.BorderRight() + this.PaddingLeft() + this.PaddingRight() + this.MarginLeft() + this.MarginRight();
    }

    protected internal override int VerticalExtent()
    {
        return this.BorderTop() + this.BorderBottom() + this.PaddingTop() + this.PaddingBottom() + this.MarginTop() + this.MarginBottom();
    }

    protected internal override int HorizontalBoxExtent()
    {
        return this.BorderLeft() + this.BorderRight() + this.PaddingLeft() + this.PaddingRight();
    }

    protected internal virtual int VerticalBoxExtent()
    {
        return this.BorderTop() + this.BorderBottom() + this.PaddingTop() + this.PaddingBottom();
    }

    protected internal virtual int HorizontalMargins()
    {
        return this.MarginLeft() + this.MarginRight();
    }

    protected internal override int HorizontalOffset()
    {
        int ml = this.MarginLeft();
        // A negative margin shifts the offset one more unit left: margin -5, border 1 and padding
        // 2 give -3. VerticalOffset does the same with the top margin.
        return ml + this.BorderLeft() + this.PaddingLeft() - (ml < 0 ? 1 : 0);
    }

    public override int VerticalOffset()
    {
        int mt = this.MarginTop();
        return mt + this.BorderTop() + this.PaddingTop() - (mt < 0 ? 1 : 0);
    }

    protected internal virtual int VerticalBorderAndPaddingExtent()
    {
        return this.BorderTop() + this.BorderBottom() + this.PaddingTop() + this.PaddingBottom();
    }

    /// <summary>
    /// With collapsed borders only half of the summed side borders count, using integer division,
    /// so borders 1 and 2 contribute 1.
    /// </summary>
    protected internal virtual int HorizontalBorderAndPaddingExtent()
    {
        if (this.CollapseBorders())
        {
            return (this.BorderLeft() + this.BorderRight()) / 2 + this.PaddingLeft() + this.PaddingRight();
        }

        return this.BorderLeft() + this.BorderRight() + this.PaddingLeft() + this.PaddingRight();
    }

    /// <summary>
    /// Child management is empty in this class: there are no children, AddChild returns null and
    /// the count is 0.
    /// </summary>
    public virtual Renderer GetChildAt(int i)
    {
        return null;
    }

    public override Renderer AddChild(Renderer renderer)
    {
        return null;
    }

    public override int GetChildrenNumber()
    {
        return 0;
    }

    public virtual void MoveChildUp(Renderer renderer)
    {
    }

    public virtual BoxRenderer FindParentRenderer(Renderer renderer)
    {
        return null;
    }

    /// <summary>
    /// Hands the absolutely positioned child to the parent chain; a box without a parent cannot
    /// accept one.
    /// </summary>
    public virtual BlockRenderer AddAbsChild(RallaLix.Engine.Html.Doc.Render.AbsolutePositionedRenderer child)
    {
        return this.GetParent().AddAbsChild(child);
    }

    /// <summary>
    /// For a flex box, bottom alignment comes from align-items or align-content being end or
    /// flex-end; otherwise only this element's own vertical-align: bottom counts.
    /// </summary>
    protected internal virtual bool AlignedBottom()
    {
        if (this.IsFlexibleBox())
        {
            return this.element.Style().AlignItems().GetValueOrDefault() == ItemPosition.ItemPositionEnd || this.element.Style().AlignItems().GetValueOrDefault() == ItemPosition.ItemPositionFlexEnd || this.element.Style().AlignContent().GetValueOrDefault() == ItemPosition.ItemPositionEnd || this.element.Style().AlignContent().GetValueOrDefault() == ItemPosition.ItemPositionFlexEnd;
        }

        return this.element.Style().GetOwnAttribute(CssConstants.VERTICAL_ALIGN) == CSSName.BOTTOM;
    }

    protected internal virtual bool AlignedMiddle()
    {
        if (this.IsFlexibleBox())
        {
            // A flex box is middle-aligned when align-items or align-content is center; other
            // boxes test their own vertical-align for middle or center.
            return this.element.Style().AlignItems().GetValueOrDefault() == ItemPosition.ItemPositionCenter || this.element.Style().AlignContent().GetValueOrDefault() == ItemPosition.ItemPositionCenter;
        }

        return this.element.Style().GetOwnAttribute(CssConstants.VERTICAL_ALIGN) == CSSName.MIDDLE || this.element.Style().GetOwnAttribute(CssConstants.VERTICAL_ALIGN) == CSSName.CENTER;
    }

    protected internal virtual void SetMarginEnd(int value)
    {
        // The first value, or any value replacing a stored one above 8191, is taken as is;
        // otherwise the larger one is kept. For example, stored 10 and new 20 give 20, and stored
        // 9000 and new 5 give 5.
        this.computedRightMargin = (this.computedRightMargin == -32768 || this.computedRightMargin > 8191) ? value : JMath.Max(this.computedRightMargin, value);
    }

    protected internal virtual void SetMarginStart(int value)
    {
        this.computedLeftMargin = (this.computedLeftMargin == -32768 || this.computedLeftMargin > 8191) ? value : JMath.Max(this.computedLeftMargin, value);
    }

    protected internal virtual int MaxPreferredLogicalWidth()
    {
        // Goes through GetMaxWidth, which in this class returns the outer minimum width at
        // availableWidth.
        return this.GetMaxWidth((float) this.availableWidth);
    }

    public virtual Length LogicalHeight()
    {
        return this.element.Style().GetLengthAttributeValue(CssConstants.HEIGHT);
    }

    public virtual Length LogicalMinHeight()
    {
        return this.element.Style().GetLengthAttributeValue(CssConstants.MIN_HEIGHT);
    }

    public virtual Length LogicalMaxHeight()
    {
        return this.element.Style().GetLengthAttributeValue(CssConstants.MAX_HEIGHT);
    }

    /// <summary>
    /// Sets availableHeight, the base for percentage heights, then resolves height, min-height and
    /// max-height into this.height when they give a positive size.
    /// </summary>
    protected internal virtual void UpdateRelativeHeightCalculationBase(Context context)
    {
        // The body and table captions measure from the page height minus their own vertical
        // extent, and the body also fills that height.
        if (this.IsBody() || this is TableCaptionRenderer)
        {
            this.availableHeight = JavaCast.ToInt((double) context.GetPageHeight()) - this.VerticalExtent();
            if (this.IsBody())
            {
                this.height = this.availableHeight;
            }
        }
        else if (this is PageMarkupRenderer && (this.element.GetTag() == HtmlConstants.PAGE_BACKGROUND || this.element.GetTag() == HtmlConstants.WATERMARK))
        {
            // Page backgrounds and watermarks span the full page height, with content height
            // reduced by their extent.
            this.availableHeight = JavaCast.ToInt((double) context.GetPageHeight());
            this.height = this.availableHeight - this.VerticalExtent();
        }
        else
        {
            if (this is TableCellRenderer)
            {
                // A table cell that already has a positive height keeps it and skips height
                // resolution completely; otherwise it measures against the table height.
                if (this.height > 0)
                {
                    return;
                }

                this.availableHeight = ((TableCellRenderer) this).Table().GetHeight();
            }
            else
            {
                BoxRenderer current;
                var ancestor = this.GetParent();
                // Walks ancestors that have elements until one supplies a base. If none does,
                // availableHeight keeps its previous value.
                while (ancestor != null && ancestor.element != null)
                {
                    current = ancestor;
                    // A page-markup box takes the page height as its base from the first ancestor
                    // with an element, whatever that ancestor is.
                    if (this is PageMarkupRenderer)
                    {
                        this.availableHeight = JavaCast.ToInt((double) context.GetPageHeight());
                        break;
                    }

                    if (current.IsBody() || this is TableCaptionRenderer)
                    {
                        this.availableHeight = JavaCast.ToInt((double) context.GetPageHeight()) - current.VerticalExtent();
                        break;
                    }

                    // Ancestors without a display type and float wrappers do not establish a
                    // height, so the walk skips them.
                    if (current.element.GetDisplayType() == null)
                    {
                        ancestor = current.GetParent();
                        continue;
                    }

                    if (current is FloatingElementRenderer)
                    {
                        ancestor = current.GetParent();
                        continue;
                    }

                    if (this.IsFlexibleItem())
                    {
                        // A flex item, or any box under a table cell, gets base 0 while the
                        // ancestor has no height yet. A positive ancestor height falls through to
                        // the general rule below.
                        if (current.height <= 0)
                        {
                            this.availableHeight = 0;
                            break;
                        }
                    }
                    else if (current is TableCellRenderer)
                    {
                        if (current.height <= 0)
                        {
                            this.availableHeight = 0;
                            break;
                        }
                    }
                    else
                    {
                        if (current is PageMarkupRenderer)
                        {
                            Length height = current.LogicalHeight();
                            // A page header or footer with auto height gives base 0. Other page
                            // markup supplies its content height, or its own availableHeight
                            // before it has a height.
                            if ((current.element.GetTag() == HtmlConstants.PAGE_HEADER || current.element.GetTag() == HtmlConstants.PAGE_FOOTER) && (height == null || height.IsAuto()))
                            {
                                this.availableHeight = 0;
                                break;
                            }

                            this.availableHeight = current.height > 0 ? current.height - current.VerticalExtent() : current.availableHeight;
                            break;
                        }

                        Length logicalHeight = current.LogicalHeight();
                        // An ancestor with auto or missing height cannot anchor percentages, so
                        // the search continues upward.
                        if (logicalHeight == null || logicalHeight.IsAuto())
                        {
                            ancestor = current.GetParent();
                            continue;
                        }
                    }

                    Length hh = current.LogicalHeight();
                    Length myHH = this.LogicalHeight();
                    // A percent-height table inside a percent-height ancestor gets base 0.
                    if (this.IsTable() && hh != null && hh.IsPercentOrCalculated() && myHH != null && myHH.IsPercentOrCalculated())
                    {
                        this.availableHeight = 0;
                        break;
                    }

                    // A plain content-box block ancestor gives its full height. Tables, table
                    // cells, box-sized ancestors and table children subtract the ancestor's border
                    // and padding.
                    this.availableHeight = current.height - (((current is BlockRenderer) && !current.IsTable() && !this.IsTable() && !current.IsTableCell() && !current.IsBoxSized()) ? 0 : current.VerticalBoxExtent());
                    break;
                }
            }
        }

        float @base = this.availableHeight;
        bool percent = false;
        int height1 = 0;
        Length hl = this.LogicalHeight();
        // Resolves height, then caps it with max-height and raises it with min-height, so
        // min-height wins. With base 400, height 50%, max 150 and min 180, the result goes 200,
        // 150, 180.
        if (hl.IsSpecified() && hl.IsPositive())
        {
            height1 = Length.ComputeIntValue(hl, @base, this.element);
        }

        if (hl.IsPercent())
        {
            percent = true;
        }

        Length hlm = this.LogicalMaxHeight();
        if (hlm.IsSpecified() && !hlm.IsNegative())
        {
            int height = Length.ComputeIntValue(hlm, @base, this.element);
            height1 = JMath.Min(height1, height);
        }

        if (hlm.IsPercent())
        {
            percent = true;
        }

        Length hln = this.LogicalMinHeight();
        if (hln.IsSpecified() && !hln.IsNegative())
        {
            int height = Length.ComputeIntValue(hln, @base, this.element);
            height1 = JMath.Max(height1, height);
        }

        if (hln.IsPercent())
        {
            percent = true;
        }

        // Any percentage among the three marks the nearest table-cell ancestor as having
        // height-dependent children.
        if (percent)
        {
            for (Renderer curr = this.GetParent(); curr != null && curr.element != null; curr = curr.GetParent())
            {
                if (curr is TableCellRenderer)
                {
                    ((TableCellRenderer) curr).hasHeightDependentChildern = true;
                    break;
                }
            }
        }

        if (height1 > 0)
        {
            if (this.IsTableCell())
            {
                // A table cell stores the resolved value minus its vertical extent and twice the
                // vertical border spacing.
                this.height = height1 - this.VerticalExtent() - 2 * this.BorderSpacingVertical();
                return;
            }

            // Tables and percent-sized non-block boxes treat the value as an outer height; blocks
            // store it directly as content height.
            if ((percent && !(this is BlockRenderer)) || this.IsTable())
            {
                this.SetOuterHeight(height1);
                return;
            }
            else
            {
                this.height = height1;
            }
        }
    }

    /// <summary>
    /// Fits width and height hints within width, min-width and max-width and their height
    /// counterparts. It returns a status carrying the required outer width when the box would
    /// overflow and the context can stretch.
    /// </summary>
    protected internal virtual RStatus AdjustBoxSizes(Context context, float widthHint, float heightHint, bool noPercent)
    {
        int extent = this.HorizontalExtent();
        int hBorder = this.HorizontalBoxExtent();
        int vBorder = this.VerticalBoxExtent();
        // Border and padding are taken off the hints only for box-sized elements; content-box
        // sizes already exclude them.
        if (!this.IsBoxSized())
        {
            hBorder = vBorder = 0;
        }

        this.contentWidth = JMath.Max(0, this.availableWidth - extent);
        float maxWidth = -1;
        Length width = this.GetWidthObj();
        // Percent or calc widths of flex items skip this step and are left to flex sizing.
        if (!width.IsPercentOrCalculated() || !this.IsFlexibleItem())
        {
            if (!width.IsAuto())
            {
                float v = width.ComputeValue(this.availableWidth, this.element);
                // A width larger than the room left is widened in place when the context cannot
                // stretch; otherwise a retry width is returned. For example, available 300, extent
                // 20 and width 400 return 420.
                if (v > this.contentWidth)
                {
                    if (context.cannotStretch)
                    {
                        widthHint = v + this.HorizontalBorderAndPaddingExtent();
                    }
                    else
                    {
                        return new RStatus(v + extent);
                    }
                }
                else if (v > 0)
                {
                    widthHint = v - hBorder;
                }

                // A float remembers its declared width as its limit, although the later max-width
                // step overwrites it when max-width is set.
                if (this.IsFloating())
                {
                    maxWidth = v - hBorder;
                }
            }
        }

        width = this.GetMaxWidthObj();
        if (!width.IsAuto())
        {
            maxWidth = width.ComputeValue(this.availableWidth, this.element);
            // max-width only ever lowers the hint, and only when its inner size is positive.
            if (maxWidth - hBorder > 0 && widthHint > maxWidth - hBorder)
            {
                widthHint = maxWidth - hBorder;
            }
        }

        float minW = -1;
        width = this.GetMinWidthObj();
        if (!width.IsAuto())
        {
            minW = width.ComputeValue(this.availableWidth, this.element);
            if (minW > 0)
            {
                // A min-width wider than the available content width either widens in place or
                // asks for a retry, as for width; it then raises the hint to at least the minimum.
                if (minW > this.contentWidth)
                {
                    if (context.cannotStretch)
                    {
                        widthHint = minW + this.HorizontalBorderAndPaddingExtent();
                    }
                    else
                    {
                        return new RStatus(minW + extent);
                    }
                }

                if (widthHint < minW - hBorder)
                {
                    widthHint = minW - hBorder;
                }
            }
        }

        float maxHeight = -1;
        Length heigth = this.GetHeightObj();
        if (!heigth.IsAuto())
        {
            // When noPercent is set, percent and calc heights are ignored. Height values resolve
            // with availableWidth passed as the base.
            if (!noPercent || !heigth.IsPercentOrCalculated())
            {
                float v = Length.ComputeValue(heigth, this.availableWidth, this.element);
                if (v > 0)
                {
                    heightHint = v - vBorder;
                }
            }
        }

        heigth = this.GetMaxHeightObj();
        if (!heigth.IsAuto())
        {
            maxHeight = Length.ComputeValue(heigth, this.availableWidth, this.element);
            if (maxHeight - vBorder > 0 && heightHint > maxHeight - vBorder)
            {
                heightHint = maxHeight - vBorder;
            }
        }

        float minH = -1;
        heigth = this.GetMinHeightObj();
        if (!heigth.IsAuto())
        {
            minH = Length.ComputeValue(heigth, this.availableWidth, this.element);
            // min-height is applied after max-height, so it wins when the two conflict.
            if ((minH - vBorder > 0) && (minH - vBorder > heightHint))
            {
                heightHint = minH - vBorder;
            }
        }

        // Border and padding are taken from the width hint except for inputs; textareas lose them
        // twice.
        widthHint = widthHint - ((this is InputRenderer) ? 0 : this.HorizontalBorderAndPaddingExtent());
        if (this is TextareaRenderer)
        {
            widthHint -= this.HorizontalBorderAndPaddingExtent();
        }

        this.contentWidth = widthHint;
        // The height is floored at 0 and outerWidth is rebuilt from the final content width. An
        // overflow still asks for a retry unless the context cannot stretch.
        this.height = JMath.Max(0, JavaCast.ToInt((double) heightHint));
        this.outerWidth = JavaCast.ToInt((double) this.contentWidth) + this.HorizontalExtent();
        if (this.outerWidth > this.availableWidth && !context.cannotStretch)
        {
            return new RStatus(this.outerWidth);
        }

        return RStatus.OK;
    }

    /// <summary>
    /// The body and boxes without an element never create forced breaks here.
    /// </summary>
    protected internal virtual RStatus CheckForPageBreaks(Context context)
    {
        if (this.element == null || this.IsBody())
        {
            return RStatus.OK;
        }

        Context.PageBreakRef pageBreak = null;
        CSSValue breakBefore = this.element.Style().GetAttribute(CssConstants.PAGE_BREAK_BEFORE);
        // always, left and right all produce the same break before the box.
        if (breakBefore == CSSName.ALWAYS)
        {
            pageBreak = this.CreateAssignedPageBreak(true);
        }
        else if (breakBefore == CSSName.LEFT)
        {
            pageBreak = this.CreateAssignedPageBreak(true);
        }
        else if (breakBefore == CSSName.RIGHT)
        {
            pageBreak = this.CreateAssignedPageBreak(true);
        }

        CSSValue breakAfter = this.element.Style().GetAttribute(CssConstants.PAGE_BREAK_AFTER);
        // A forced break after the box replaces a break-before set above, so at most one break is
        // registered per call.
        if (breakAfter == CSSName.ALWAYS)
        {
            pageBreak = this.CreateAssignedPageBreak(false);
        }
        else if (breakAfter == CSSName.LEFT)
        {
            pageBreak = this.CreateAssignedPageBreak(false);
        }
        else if (breakAfter == CSSName.RIGHT)
        {
            pageBreak = this.CreateAssignedPageBreak(false);
        }

        if (pageBreak != null)
        {
            context.AddPageBreak(pageBreak);
        }

        return RStatus.OK;
    }

    /// <summary>
    /// Appends the child context's breaks to the parent's, creating the parent list on first use;
    /// duplicates are not filtered.
    /// </summary>
    protected internal virtual void CopyPageBreaks(Context parentContext, Context ctx)
    {
        if (ctx.pageBreaks != null)
        {
            if (parentContext.pageBreaks == null)
            {
                parentContext.pageBreaks = new ArrayList<Context.PageBreakRef>();
            }

            parentContext.pageBreaks.AddAll(ctx.pageBreaks);
        }
    }

    /// <summary>
    /// Splits the free horizontal space for in-flow, non-inline, non-positioned boxes narrower than
    /// the base; all other boxes simply resolve both margins.
    /// </summary>
    protected internal virtual ComputedMarginValues ComputeHorizontalMargins(Renderer containingBlock, float base_, float childWidth)
    {
        int extent = this.HorizontalBorderAndPaddingExtent();
        Style cBlockStyle = containingBlock == null ? null : containingBlock.element.Style();
        Length lm = ((EmptyBlockElement) this.element).GetMargins().left;
        Length rm = ((EmptyBlockElement) this.element).GetMargins().right;
        int lMargin, rMargin;
        if (!this.IsFloating() && !this.IsInline() && !this.IsAbsPositioned() && childWidth > 0 && childWidth < base_)
        {
            // Two auto margins in a non-inline containing block center the box. If the auto
            // margins resolve to 0, base 600, child 400 and extent 20 give 90 on each side.
            if (cBlockStyle != null && containingBlock != null && !containingBlock.IsInline() && lm.IsAuto() && rm.IsAuto())
            {
                float hMarginLeft = Length.ComputeValue(lm, base_, this.element);
                float hMarginRight = Length.ComputeValue(rm, base_, this.element);
                lMargin = JavaCast.ToInt(JMath.Max(0, (base_ - childWidth - extent - hMarginLeft - hMarginRight) / 2) + hMarginLeft);
                rMargin = JavaCast.ToInt(base_ - childWidth - extent - lMargin + hMarginRight);
                return new ComputedMarginValues(lMargin, rMargin);
            }

            // A CENTER parent, a centered table-cell parent or align=center on the element also
            // centers the box, using the same arithmetic.
            if (this.GetParent() != null && !this.IsAbsPositioned() && (this.GetParent().element.GetTag() == HtmlConstants.CENTER || (this.GetParent().IsTableCell() && this.GetParent().element.Style().IsCenterAligned()) || (this.GetParent().IsTableCell() && this.GetParent().element.Style().Align() == CSSName.CENTER)) || (this.element.Style().Align() == CSSName.CENTER && !this.IsAbsPositioned()))
            {
                float hMarginLeft = Length.ComputeValue(lm, base_, this.element);
                float hMarginRight = Length.ComputeValue(rm, base_, this.element);
                lMargin = JavaCast.ToInt(JMath.Max(0, (base_ - childWidth - extent - hMarginLeft - hMarginRight) / 2) + hMarginLeft);
                rMargin = JavaCast.ToInt(base_ - childWidth - extent - lMargin + hMarginRight);
                return new ComputedMarginValues(lMargin, rMargin);
            }

            // Right alignment from a table-cell parent or align=right gives the whole remainder to
            // the left margin and keeps the resolved right margin.
            if (this.GetParent() != null && !this.IsAbsPositioned() && this.GetParent().IsTableCell() && this.GetParent().element.Style().IsRightAligned() || (this.element.Style().Align() == CSSName.RIGHT && !this.IsAbsPositioned()))
            {
                float hMarginLeft = Length.ComputeValue(lm, base_, this.element);
                float hMarginRight = Length.ComputeValue(rm, base_, this.element);
                lMargin = JavaCast.ToInt(JMath.Max(0, base_ - childWidth - extent - hMarginLeft - hMarginRight) + hMarginLeft);
                rMargin = JavaCast.ToInt(hMarginRight);
                return new ComputedMarginValues(lMargin, rMargin);
            }
            else if (rm.IsAuto())
            {
                lMargin = Length.ComputeIntValue(lm, base_, this.element);
                rMargin = JavaCast.ToInt(base_ - childWidth - extent - lMargin);
                return new ComputedMarginValues(lMargin, rMargin);
            }
            else
            {
                // An auto left margin, or right-to-left direction, makes the left margin absorb
                // the remainder after the resolved right margin.
                bool isRTL = this.IsRTL();
                if (lm.IsAuto() || isRTL)
                {
                    rMargin = Length.ComputeIntValue(rm, base_, this.element);
                    lMargin = JavaCast.ToInt(base_ - childWidth - extent - rMargin);
                    return new ComputedMarginValues(lMargin, rMargin);
                }
            }
        }

        lMargin = Length.ComputeIntValue(lm, base_, this.element);
        rMargin = Length.ComputeIntValue(rm, base_, this.element);
        return new ComputedMarginValues(lMargin, rMargin);
    }

    /// <summary>
    /// Builds an affine transform from the CSS transform functions in order and applies it to the
    /// graphics context. The context is pushed only on success, so ResetTransform must be called
    /// only when this returns true.
    /// </summary>
    protected internal virtual bool ApplyTransform(Context context)
    {
        CSSValue val = this.element.Style().GetAttribute(CssConstants.TRANSFORM);
        CSSFunction[] funcs;
        if (val is CSSValueList)
        {
            var vList = (CSSValueList) val;
            funcs = new CSSFunction[vList.Length()];
            int k = 0;
            // Non-function items are dropped, and the array is trimmed to the functions actually
            // found.
            for (int i = 0; i < funcs.Length; i++)
            {
                CSSValue generic = vList.Item(i);
                if (generic is CSSFunction)
                {
                    funcs[k++] = (CSSFunction) generic;
                }
            }

            if (k == 0)
            {
                return false;
            }

            if (k != funcs.Length)
            {
                CSSFunction[] tmp = new CSSFunction[k];
                JSystem.Arraycopy(funcs, 0, tmp, 0, k);
                funcs = tmp;
            }
        }
        else if (val is CSSFunction)
        {
            funcs = new CSSFunction[]
            {
                (CSSFunction) val
            };
        }
        else
        {
            return false;
        }

        float @base = this.availableWidth;
        float multiplier = 1.0f;
        var transform = new AffineTransform();
        LayoutPoint offset = context.GetOffsetOnPage();
        // Translating to the box center first, and back after the loop, makes every function act
        // around the center of the box on the page.
        transform.Translate(offset.X() + (this.contentWidth / 2), (double) (offset.Y() + this.GetHeight() / 2));
        var success = false;
        foreach (var func in funcs)
        {
            // Function names are compared exactly and in lowercase; unknown names and wrong
            // argument counts are ignored without failing the whole transform.
            if ("translate".Equals(func.ident))
            {
                if (func.params_.Length != 0)
                {
                    float tx = CssRuntime.ToLength(func.params_[0], multiplier, this.element.KeepPhysicalUnits()).ComputeValue(@base, this.element);
                    float ty = 0;
                    if (func.params_.Length > 1)
                    {
                        ty = CssRuntime.ToLength(func.params_[1], multiplier, this.element.KeepPhysicalUnits()).ComputeValue(@base, this.element);
                    }

                    transform.Translate(tx, ty);
                    success = true;
                }
            }
            else if ("translatex".Equals(func.ident))
            {
                if (func.params_.Length == 1)
                {
                    float value0 = CssRuntime.ToLength(func.params_[0], multiplier, this.element.KeepPhysicalUnits()).ComputeValue(@base, this.element);
                    transform.Translate(value0, 0);
                    success = true;
                }
            }
            else if ("translatey".Equals(func.ident))
            {
                if (func.params_.Length == 1)
                {
                    float value0 = CssRuntime.ToLength(func.params_[0], multiplier, this.element.KeepPhysicalUnits()).ComputeValue(@base, this.element);
                    transform.Translate(0, value0);
                    success = true;
                }
            }
            else if ("skewx".Equals(func.ident) || "shearx".Equals(func.ident))
            {
                if (func.params_.Length == 1)
                {
                    float kx = CssRuntime.ToLength(func.params_[0], multiplier, this.element.KeepPhysicalUnits()).ComputeValue(@base, this.element);
                    // The numeric argument is taken as degrees and turned into a shear factor
                    // through its tangent.
                    kx = (float) JMath.ToRadians(kx);
                    transform.Shear((float) JMath.Tan(kx), 0);
                    success = true;
                }
            }
            else if ("skewy".Equals(func.ident))
            {
                if (func.params_.Length == 1)
                {
                    float ky = CssRuntime.ToLength(func.params_[0], multiplier, this.element.KeepPhysicalUnits()).ComputeValue(@base, this.element);
                    ky = (float) JMath.ToRadians(ky);
                    transform.Shear(0, (float) JMath.Tan(ky));
                    success = true;
                }
            }
            else if ("scale".Equals(func.ident))
            {
                if (func.params_.Length != 0)
                {
                    float sx = CssRuntime.ToLength(func.params_[0], multiplier, this.element.KeepPhysicalUnits()).ComputeValue(@base, this.element);
                    float sy = sx;
                    if (func.params_.Length > 1)
                    {
                        sy = CssRuntime.ToLength(func.params_[1], multiplier, this.element.KeepPhysicalUnits()).ComputeValue(@base, this.element);
                    }

                    transform.Scale(sx, sy);
                    success = true;
                }
            }
            else if ("scalex".Equals(func.ident))
            {
                if (func.params_.Length == 1)
                {
                    float sx = CssRuntime.ToLength(func.params_[0], multiplier, this.element.KeepPhysicalUnits()).ComputeValue(@base, this.element);
                    transform.Scale(sx, 1);
                    success = true;
                }
            }
            else if ("scaley".Equals(func.ident))
            {
                if (func.params_.Length == 1)
                {
                    float sy = CssRuntime.ToLength(func.params_[0], multiplier, this.element.KeepPhysicalUnits()).ComputeValue(@base, this.element);
                    transform.Scale(1, sy);
                    success = true;
                }
            }
            else if ("matrix".Equals(func.ident))
            {
                // matrix needs exactly six values, which are concatenated onto the current
                // transform in the order given.
                if (func.params_.Length == 6)
                {
                    var nt = new AffineTransform(new float[]
                    {
                        CssRuntime.ToLength(func.params_[0], multiplier, this.element.KeepPhysicalUnits()).ComputeValue(@base, this.element),
                        CssRuntime.ToLength(func.params_[1], multiplier, this.element.KeepPhysicalUnits()).ComputeValue(@base, this.element),
                        CssRuntime.ToLength(func.params_[2], multiplier, this.element.KeepPhysicalUnits()).ComputeValue(@base, this.element),
                        CssRuntime.ToLength(func.params_[3], multiplier, this.element.KeepPhysicalUnits()).ComputeValue(@base, this.element),
                        CssRuntime.ToLength(func.params_[4], multiplier, this.element.KeepPhysicalUnits()).ComputeValue(@base, this.element),
                        CssRuntime.ToLength(func.params_[5], multiplier, this.element.KeepPhysicalUnits()).ComputeValue(@base, this.element)
                    });
                    transform.Concatenate(nt);
                    success = true;
                }
            }
            else if ("rotate".Equals(func.ident) || "rotatez".Equals(func.ident))
            {
                if (func.params_.Length == 1)
                {
                    float angle = CssRuntime.ToLength(func.params_[0], multiplier, this.element.KeepPhysicalUnits()).ComputeValue(@base, this.element);
                    angle = (float) JMath.ToRadians(angle);
                    transform.Rotate(angle);
                    success = true;
                }
            }
        }

        transform.Translate(-(offset.X() + (this.contentWidth / 2)), -(offset.Y() + (this.GetHeight() / 2d)));
        // If no function applied, nothing is pushed, so the caller must not pop.
        if (!success)
        {
            return success;
        }

        context.PushGContext();
        context.ApplyMatrix(transform);
        return success;
    }

    /// <summary>
    /// For tb-rl writing mode, rotates the content by -270 degrees around the page offset and then
    /// shifts it by half the content width and height. It pushes a graphics context that
    /// ResetTransform must pop.
    /// </summary>
    protected internal virtual bool ApplyTextDirection(TargetRenderContext context)
    {
        if (this.IsTBRL())
        {
            // Vertical turning to right direction
            var transform = new AffineTransform();
            LayoutPoint offset = context.GetOffsetOnPage();
            transform.Translate(offset.X(), (double) offset.Y());
            float angle = (float) JMath.ToRadians(-270);
            transform.Rotate(angle);
            transform.Translate(-offset.X(), -(offset.Y() + (this.contentWidth / 2) + (this.GetHeight() / 2d)));
            context.PushGContext();
            context.ApplyMatrix(transform);
            return true;
        }

        return false;
    }

    public virtual int GetContentHeight()
    {
        return this.GetHeight();
    }

    protected internal virtual void ResetTransform(Context context)
    {
        context.PopGContext();
    }

    protected internal virtual bool IsFlexibleBox()
    {
        return false;
    }

    /// <summary>
    /// True only when there is a parent whose flex-wrap is nowrap.
    /// </summary>
    protected internal virtual bool NoFlexWrap()
    {
        return this.GetParent() != null && this.GetParent().Style().FlexWrap() == EFlexWrap.FlexNoWrap;
    }

    public virtual float VerticalMarginExtent()
    {
        return this.MarginTop() + this.MarginBottom();
    }

    public virtual bool IsLastChild()
    {
        // A box without a parent counts as the last child.
        return this.parent == null || this == this.parent.GetLastBlockChild();
    }

    public virtual RowRenderer GetFirstNotEmptyRow()
    {
        return null;
    }

    public virtual RowRenderer GetLastNotEmptyRow()
    {
        return null;
    }

    /// <summary>
    /// List items report 0. Inline boxes use their last non-empty row, and other boxes use their
    /// first. For example, a vertical offset of 10, row y 5 and row baseline 12 give 27.
    /// </summary>
    public virtual float GetTextBaseline(Context context)
    {
        if (this.element.GetTag() == HtmlConstants.LI)
        {
            return 0;
        }

        if (this.IsInline())
        {
            RowRenderer row = this.GetLastNotEmptyRow();
            if (row != null)
            {
                return this.VerticalOffset() + JavaCast.ToInt((double) row.pos.Y()) + JavaCast.ToInt((double) row.GetTextBaseline(context));
            }
        }

        if (this.IsFlexibleItem())
        {
            // A flex item whose parent does not align items on the baseline uses its bottom edge
            // as the baseline.
            if (this.GetParent().Style().AlignItems().GetValueOrDefault() != ItemPosition.ItemPositionBaseline)
            {
                return this.GetOuterHeight();
            }
        }

        RowRenderer row0 = this.GetFirstNotEmptyRow();
        if (row0 != null)
        {
            return this.VerticalOffset() + JavaCast.ToInt((double) row0.pos.Y()) + JavaCast.ToInt((double) row0.GetTextBaseline(context));
        }

        // With no text rows, the bottom of the box serves as the baseline.
        return this.GetOuterHeight();
    }

    /// <summary>
    /// Breaks the page on the context at once for the given element's page-break-before or
    /// page-break-after value of always, left or right, with no distinction among the three.
    /// </summary>
    protected internal virtual void ForceCssPageBreak(TargetRenderContext context, Element element, bool before)
    {
        CSSValue @value = element.Style().GetAttribute(before ? CssConstants.PAGE_BREAK_BEFORE : CssConstants.PAGE_BREAK_AFTER);
        if (@value == CSSName.ALWAYS || @value == CSSName.LEFT || @value == CSSName.RIGHT)
        {
            context.PageBreak();
        }
    }
}
