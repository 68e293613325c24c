/*
 * Lays out a block box's in-flow children as flex items and returns the vertical extent of the
 * result. Layout first reads the container's keywords into the axis fields (isRow, reverse,
 * wrapping, wrapReverse, mainGap, crossGap), which every later helper reads, so the helpers only
 * make sense inside a Layout call. Items are then collected and sorted, measured for base and
 * hypothetical main sizes, broken into lines, flexed, sized on the cross axis, aligned as lines,
 * and translated into place. Absolutely positioned children are handed to the context's deferred
 * list, and dividers between items may be recorded on the container afterwards.
 */
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Layout;

/// <summary>
/// Holds per-call state in its fields, so a nested container that must be re-laid out during
/// stretching gets its own fresh instance instead of reusing this one.
/// </summary>
public class FlexLayout
{
    /// <summary>
    /// Shared layout context; receives deferred absolute boxes and is passed to the Intrinsic size
    /// helpers.
    /// </summary>
    private readonly LayoutContext ctx;
    /// <summary>
    /// Block engine that computes box edges and lays out the contents of block and replaced items
    /// at a chosen width.
    /// </summary>
    private readonly BlockLayout engine;
    /// <summary>
    /// True when the main axis runs along container width; every main/cross choice of a box
    /// dimension, margin side or style key hangs on this flag.
    /// </summary>
    private bool isRow;
    /// <summary>
    /// When set, Position walks items in reverse and swaps which justify keywords put the free
    /// space before the first item.
    /// </summary>
    private bool reverse;
    private bool wrapping;
    /// <summary>
    /// When set, Align mirrors each line's crossStart inside the available cross size after the
    /// lines are stacked.
    /// </summary>
    private bool wrapReverse;
    /// <summary>
    /// Gap added between adjacent items in a line; taken from one of two resolved gap values
    /// depending on the rtl flag in Layout.
    /// </summary>
    private float mainGap;
    /// <summary>
    /// Gap added between adjacent lines on the cross axis.
    /// </summary>
    private float crossGap;

    public FlexLayout(LayoutContext ctx, BlockLayout engine)
    {
        this.ctx = ctx;
        this.engine = engine;
    }

    /// <summary>
    /// A negative forcedCross means no forced size, so the container's own height is resolved; a
    /// negative cbHeight means the containing block height is unknown.
    /// </summary>
    public virtual float Layout(BlockBox container, float cbHeight)
    {
        return Layout(container, cbHeight, -1);
    }

    /// <summary>
    /// forcedCross, when zero or more, replaces the container's resolved height on whichever axis
    /// is vertical; the stretch path in Position passes the stretched height here. Besides the
    /// return value, this may overwrite container.width and container.columnRules.
    /// </summary>
    public virtual float Layout(BlockBox container, float cbHeight, float forcedCross)
    {
        var style = container.style;
        // Three keywords from the container style drive all axis flags below.
        string dir = style.Keyword(baa.bgq.aMy());
        string wr = style.Keyword(baa.bgq.aMZ());
        string dis = style.Keyword(baa.bgq.aMz());

        // vertical is true when the third keyword starts with either of two prefixes; horizontal
        // additionally needs a given suffix.
        bool vertical = RallaLix.Java.Lang.JString.StartsWith(dis, baa.bgq.amA()) ||
                        RallaLix.Java.Lang.JString.StartsWith(dis, baa.bgq.ama());
        bool horizontal = vertical && RallaLix.Java.Lang.JString.EndsWith(dis, baa.bgq.amB());
        bool rtl = !RallaLix.Java.Lang.JString.StartsWith(dir, baa.bgq.aDe());
        // Equivalent to vertical != rtl: for example vertical false and rtl false gives isRow
        // false, while vertical true and rtl false gives isRow true.
        this.isRow = vertical ? !rtl : rtl;
        bool isrl = !vertical && style.Is_(baa.bgq.aHf(), baa.bgq.aHG());
        // In C# & binds tighter than ^, so this is the exclusive-or of three terms: the suffix
        // test on the first keyword, (!rtl & horizontal) and (rtl & isrl). Each true term flips
        // the result once.
        this.reverse = RallaLix.Java.Lang.JString.EndsWith(dir, baa.bgq.amb()) ^ !rtl & horizontal ^ rtl & isrl;

        // Wrapping is on unless the wrap keyword is empty or equals one particular value.
        this.wrapping = !RallaLix.Java.Lang.JString.Equals(wr, (object)baa.bgq.amC()) &&
                        !RallaLix.Java.Lang.JString.IsEmpty(wr);
        // Same three-term exclusive-or pattern as reverse, starting from an equality test on the
        // wrap keyword.
        this.wrapReverse = RallaLix.Java.Lang.JString.Equals(wr, (object)baa.bgq.amc()) ^ rtl & horizontal ^ !rtl & isrl;

        // Both gaps resolve against container width; an indefinite value gives 0 and a negative
        // result is raised to 0.
        float g1 = Resolve(style, baa.bgq.amD(), container);
        float g2 = Resolve(style, baa.bgq.aMw(), container);
        // The two resolved gaps swap roles when rtl is set, so the gap stays tied to the physical
        // axis rather than to main and cross.
        this.mainGap = rtl ? g2 : g1;
        this.crossGap = rtl ? g1 : g2;

        // Row mode takes the main size from container width; otherwise it is the forced cross
        // value or the resolved height, which is -1 when the height is indefinite.
        float mainAvail = this.isRow ? container.width : (forcedCross >= 0 ? forcedCross : ResolveContent(container, cbHeight));
        float crossAvail = this.isRow ? (forcedCross >= 0 ? forcedCross : ResolveContent(container, cbHeight)) : container.width;

        // When the container's width-side property is indefinite in vertical mode, whichever
        // available size maps to width is marked -1 so it is measured from content and written
        // back to container.width at the end.
        bool autoMainSize = vertical && !RallaLix.Engine.Html.Engine.Css.ComputedStyle.IsDefinite(style.Get(baa.bgq.jX()));
        if (autoMainSize)
        {
            if (this.isRow) mainAvail = -1;
            else crossAvail = -1;
        }
        // Any still-negative main size becomes container width for a non-auto row, otherwise a
        // very large value; the tests against 4.2535293e+37f elsewhere read that value as an
        // indefinite main size and skip flexing, percentage sizes and justify spacing.
        if (mainAvail < 0) mainAvail = this.isRow && !autoMainSize ? container.width : 8.5070587e+37f;

        RallaLix.Java.Util.List<FlexLayout.Item> items = CollectItems(container);
        // With no items nothing is measured and Track does not run.
        if (items.IsEmpty()) return 0;

        // Every item must be measured before Collect, since line breaking reads mainOuter.
        for (int index = 0; index < items.Size(); index++)
        {
            MeasureItem(items.Get(index), container, mainAvail, crossAvail);
        }

        RallaLix.Java.Util.List<FlexLayout.Line> lines = Collect(items, mainAvail);

        // Flexing comes first for each line because Cross lays out contents at the final mainSize.
        for (int index = 0; index < lines.Size(); index++)
        {
            Resolve(lines.Get(index), mainAvail);
            Cross(lines.Get(index), container, crossAvail);
        }

        // Total stacked cross size of all lines plus gaps between them: lines of 40 and 60 with
        // crossGap 10 give 110.
        float allLines = 0;
        for (int index = 0; index < lines.Size(); index++) allLines += lines.Get(index).crossSize;
        allLines += this.crossGap * JMath.Max(0, lines.Size() - 1);
        // With an indefinite cross size the lines themselves define the space, so Align sees no
        // free space.
        float crossUsed = crossAvail >= 0 ? crossAvail : allLines;

        // Align fixes each line's crossStart and may enlarge crossSize; Position reads both, so
        // this must run first.
        Align(lines, crossUsed, allLines);

        for (int index = 0; index < lines.Size(); index++)
        {
            Position(container, lines.Get(index), mainAvail, crossUsed);
        }

        // Runs after positioning because divider rectangles are derived from the placed margin
        // rectangles.
        Track(container, lines);

        // Furthest line end, which can differ from allLines when wrap reversal or alignment moved
        // lines.
        float maxCross = 0;
        for (int index = 0; index < lines.Size(); index++)
        {
            var line = lines.Get(index);
            maxCross = JMath.Max(maxCross, line.crossStart + line.crossSize);
        }

        // Auto-sized containers take their width from content: the longest line in row mode,
        // otherwise the cross extent.
        if (autoMainSize)
            container.width = this.isRow ? Sum(lines) : JMath.Max(maxCross, allLines);

        // Whichever way the axes map, the value returned is the vertical extent: the longest line
        // in column mode, the cross extent in row mode.
        if (!this.isRow) return Sum(lines);
        return JMath.Max(maxCross, allLines);
    }

    /// <summary>
    /// Longest line measured by mainOuter plus gaps; items of 30 and 50 with mainGap 8 give 88.
    /// </summary>
    private float Sum(RallaLix.Java.Util.List<FlexLayout.Line> lines)
    {
        float longest = 0;
        for (int index = 0; index < lines.Size(); index++)
        {
            var line = lines.Get(index);
            float sum = 0;
            for (int i2 = 0; i2 < line.items.Size(); i2++) sum += line.items.Get(i2).mainOuter;
            sum += this.mainGap * JMath.Max(0, line.items.Size() - 1);
            longest = JMath.Max(longest, sum);
        }
        return longest;
    }

    /// <summary>
    /// Percentages resolve against the box's width; an indefinite value yields 0 and negative
    /// results are raised to 0.
    /// </summary>
    private static float Resolve(RallaLix.Engine.Html.Engine.Css.ComputedStyle style, string prop, BlockBox ctx)
    {
        var value = style.Get(prop);
        if (!RallaLix.Engine.Html.Engine.Css.ComputedStyle.IsDefinite(value)) return 0;
        return JMath.Max(0, RallaLix.Engine.Html.Engine.Css.ComputedStyle.Resolve(value, ctx.width, 0));
    }

    /// <summary>
    /// Resolves the container's height-side property, returning -1 when it is indefinite or when it
    /// is a percentage of an unknown cbHeight.
    /// </summary>
    private float ResolveContent(BlockBox container, float cbHeight)
    {
        var value = container.style.Get(baa.bgq.jx());
        if (!RallaLix.Engine.Html.Engine.Css.ComputedStyle.IsDefinite(value)) return -1;
        if (RallaLix.Engine.Html.Engine.Css.ComputedStyle.IsPercentageBased(value) && cbHeight < 0) return -1;

        float r = RallaLix.Engine.Html.Engine.Css.ComputedStyle.Resolve(value, JMath.Max(cbHeight, 0), -1);
        // The same keyword test appears in MeasureItem, MinMain and MaxMain; when it matches,
        // padding and border are taken off so the result is a content size.
        if (container.style.Is_(baa.bgq.aLZ(), baa.bgq.aJf()))
            r -= container.padding.Vertical() + container.border.Vertical();
        return JMath.Max(0, r);
    }

    /// <summary>
    /// Builds items from in-flow block and replaced children, then sorts them by order value with
    /// collection position as the tie breaker.
    /// </summary>
    private RallaLix.Java.Util.List<FlexLayout.Item> CollectItems(BlockBox container)
    {
        RallaLix.Java.Util.List<FlexLayout.Item> result = new ArrayList<Item>(container.children.Size());
        for (int index = 0; index < container.children.Size(); index++)
        {
            Box kid = container.children.Get(index);
            // Absolute children never become items; when the engine returns a positioned block for
            // one, it is queued on the context for later layout.
            if (kid.IsAbsolute())
            {
                Box placed = engine.AsPositionedBlock(kid);
                if (placed != null) ctx.deferredAbsolutes.Add(placed);
                continue;
            }

            // Children that are neither BlockBox nor ReplacedBox are dropped without a
            // placeholder.
            if (!((kid as BlockBox) is not null || (kid as ReplacedBox) is not null)) continue;
            // For replaced elements that pass this element check, controlFullBox is set when an
            // attribute matches either of two values ignoring case; CbFull later lets stretching
            // grow such boxes without re-layout.
            if (kid is ReplacedBox rb && rb.element != null && rb.element.Is_(baa.bgq.aaL()))
            {
                string ct = rb.element.GetAttribute(baa.bgq.aal());
                rb.controlFullBox = RallaLix.Java.Lang.JString.EqualsIgnoreCase(baa.bgq.aHJ(), ct) ||
                                    RallaLix.Java.Lang.JString.EqualsIgnoreCase(baa.bgq.aHh(), ct);
            }

            var item = new FlexLayout.Item();
            item.box = kid;
            // Index counts collected items, not all children, and keeps the sort stable in source
            // order for equal order values.
            item.index = result.Size();
            // A box with no style gets order 0; fractional values are rounded.
            item.order = JMath.Round(kid.style == null ? 0 : kid.style.Number(baa.bgq.ajv(), 0));
            result.Add(item);
        }

        RallaLix.Java.Util.Collections.Sort<FlexLayout.Item>(result, new ItemOrderComparator());

        return result;
    }

    /// <summary>
    /// Fills the item's sizing fields; edges must be computed first because every branch below
    /// subtracts margin, padding or border.
    /// </summary>
    private void MeasureItem(FlexLayout.Item item, BlockBox container, float mainAvail, float crossAvail)
    {
        var box = item.box;
        var style = box.style;
        this.engine.ComputeEdges(box, container.width);
        // Grow defaults to 0 and shrink to 1; negative values are raised to 0.
        item.grow = JMath.Max(0, style.Number(baa.bgq.amd(), 0));
        item.shrink = JMath.Max(0, style.Number(baa.bgq.amE(), 1));

        // Margin, padding and border along the main axis, all of which count toward mainOuter.
        float mainEdges = this.isRow ? box.margin.Horizontal() + box.padding.Horizontal() + box.border.Horizontal()
            : box.margin.Vertical() + box.padding.Vertical() + box.border.Vertical();
        // Despite the name, this is padding plus border on the main axis: horizontal margin 10,
        // padding 4 and border 1 give mainEdges 15 and crossEdges 5.
        float crossEdges = mainEdges - (this.isRow ? box.margin.Horizontal() : box.margin.Vertical());

        var explicitMain = style.Get(baa.bgq.ame());
        var longEdge = style.Get(this.isRow ? baa.bgq.jX() : baa.bgq.jx());
        // True only when Layout substituted its very large value for an indefinite main size.
        bool indefiniteMain = mainAvail >= 4.2535293e+37f;
        float baseVal;

        // Base size is chosen in order: the first explicit property unless it is a percentage of
        // an indefinite size, then the axis size property under a like rule, then row max-content,
        // and for columns a full layout of the contents.
        if (RallaLix.Engine.Html.Engine.Css.ComputedStyle.IsDefinite(explicitMain) &&
            !(indefiniteMain && RallaLix.Engine.Html.Engine.Css.ComputedStyle.IsPercentageBased(explicitMain)))
        {
            baseVal = JMath.Max(0, RallaLix.Engine.Html.Engine.Css.ComputedStyle.Resolve(explicitMain, mainAvail, 0));
            if (style.Is_(baa.bgq.aLZ(), baa.bgq.aJf()))
                baseVal = JMath.Max(0, baseVal - crossEdges);
        }
        else if (RallaLix.Engine.Html.Engine.Css.ComputedStyle.IsDefinite(longEdge) &&
                 !(RallaLix.Engine.Html.Engine.Css.ComputedStyle.IsPercentageBased(longEdge) &&
                   (mainAvail < 0 || indefiniteMain)))
        {
            baseVal = JMath.Max(0, RallaLix.Engine.Html.Engine.Css.ComputedStyle.Resolve(longEdge, mainAvail, 0));
            if (style.Is_(baa.bgq.aLZ(), baa.bgq.aJf()))
                baseVal = JMath.Max(0, baseVal - crossEdges);
        }
        else if (this.isRow)
        {
            // Max-content outer width minus margin, padding and border, giving a content width.
            baseVal = JMath.Max(0, Intrinsic.OuterMax(box, this.ctx) - box.margin.Horizontal() - crossEdges);
        }
        else
        {
            // Columns measure the content height by laying the box out, passing crossAvail as the
            // width to use.
            baseVal = MeasureCross(box, container, crossAvail);
        }

        item.baseSize = baseVal;
        item.edges = mainEdges;

        // The used minimum is the larger of the explicit minimum and the automatic content
        // minimum; the hypothetical size is the base size clamped between min and max.
        item.minMain = MinMain(style, mainAvail, crossEdges);
        item.minMain = JMath.Max(item.minMain, MinContent(box, style, mainAvail, crossEdges));
        item.maxMain = MaxMain(style, mainAvail, crossEdges);
        item.hypothetical = Clamp(baseVal, item.minMain, item.maxMain);
        item.mainSize = item.hypothetical;
        // Collect packs lines with this outer size before any flexing.
        item.mainOuter = item.hypothetical + mainEdges;
    }

    /// <summary>
    /// Automatic minimum main size; it applies only in row mode, only without an explicit minimum,
    /// and only when two style properties each hold one of two keywords. The last parameter
    /// receives padding plus border from MeasureItem.
    /// </summary>
    private float MinContent(Box box, RallaLix.Engine.Html.Engine.Css.ComputedStyle style, float mainAvail, float mainEdges)
    {
        if (RallaLix.Engine.Html.Engine.Css.ComputedStyle.IsDefinite(style.Get(this.isRow ? baa.bgq.alB() : baa.bgq.akt()))) return 0;
        if (!style.IsAny(baa.bgq.aaQ(), new string[] { baa.bgq.aaq(), baa.bgq.M() }) ||
            !style.IsAny(baa.bgq.aaR(), new string[] { baa.bgq.aaq(), baa.bgq.M() }))
            return 0;
        if (!this.isRow) return 0;

        var explicitMain = style.Get(baa.bgq.jX());

        // Plain block boxes that are not flex or grid and have a definite width use the content
        // minimum; all others use the outer minimum; margins and padding plus border are then
        // removed.
        float v = (RallaLix.Engine.Html.Engine.Css.ComputedStyle.IsDefinite(explicitMain) &&
                   box is BlockBox bb &&
                   bb.kind.GetValueOrDefault() != BlockBox.Kind.FLEX && bb.kind.GetValueOrDefault() != BlockBox.Kind.GRID
            ? Intrinsic.ContentMin(box, this.ctx)
            : Intrinsic.OuterMin(box, this.ctx)) - box.margin.Horizontal() - mainEdges;

        if (RallaLix.Engine.Html.Engine.Css.ComputedStyle.IsDefinite(explicitMain))
        {
            // The explicit size and the maximum can each only lower the automatic minimum; an
            // unresolvable value falls back to v itself and changes nothing.
            float a = RallaLix.Engine.Html.Engine.Css.ComputedStyle.Resolve(explicitMain, mainAvail, v);
            v = JMath.Min(v, JMath.Max(0, a));
        }

        var maxProp = style.Get(baa.bgq.ala());
        if (RallaLix.Engine.Html.Engine.Css.ComputedStyle.IsDefinite(maxProp))
        {
            float a = RallaLix.Engine.Html.Engine.Css.ComputedStyle.Resolve(maxProp, mainAvail, v);
            v = JMath.Min(v, JMath.Max(0, a));
        }

        return JMath.Max(0, v);
    }

    /// <summary>
    /// Explicit minimum main content size; indefinite, or a percentage against an indefinite main
    /// size, gives 0.
    /// </summary>
    private float MinMain(RallaLix.Engine.Html.Engine.Css.ComputedStyle style, float mainAvail, float mainEdges)
    {
        var min = style.Get(this.isRow ? baa.bgq.alB() : baa.bgq.akt());
        if (!RallaLix.Engine.Html.Engine.Css.ComputedStyle.IsDefinite(min) || (mainAvail >= 4.2535293e+37f && RallaLix.Engine.Html.Engine.Css.ComputedStyle.IsPercentageBased(min)))
            return 0;
        float v = RallaLix.Engine.Html.Engine.Css.ComputedStyle.Resolve(min, mainAvail, 0);
        if (style.Is_(baa.bgq.aLZ(), baa.bgq.aJf())) v -= mainEdges;
        return JMath.Max(0, v);
    }

    /// <summary>
    /// Explicit maximum main content size; float.MaxValue means no limit.
    /// </summary>
    private float MaxMain(RallaLix.Engine.Html.Engine.Css.ComputedStyle style, float mainAvail, float mainEdges)
    {
        var max = style.Get(this.isRow ? baa.bgq.ala() : baa.bgq.alD());
        if (!RallaLix.Engine.Html.Engine.Css.ComputedStyle.IsDefinite(max) || (mainAvail >= 4.2535293e+37f && RallaLix.Engine.Html.Engine.Css.ComputedStyle.IsPercentageBased(max)))
            return float.MaxValue;
        float v = RallaLix.Engine.Html.Engine.Css.ComputedStyle.Resolve(max, mainAvail, float.MaxValue);
        if (style.Is_(baa.bgq.aLZ(), baa.bgq.aJf())) v -= mainEdges;
        return JMath.Max(0, v);
    }

    /// <summary>
    /// Minimum beats maximum and the result is never negative: v 50, min 80, max 60 gives Min(60,
    /// 50) = 50, then Max(80, 50) = 80.
    /// </summary>
    private static float Clamp(float v, float min, float max)
    {
        return JMath.Max(0, JMath.Max(min, JMath.Min(max, v)));
    }

    /// <summary>
    /// Records divider rectangles between neighbouring items of each line, only in row mode and
    /// only when a spacing keyword is set and is not one of two excluded values.
    /// </summary>
    private void Track(BlockBox container, RallaLix.Java.Util.List<FlexLayout.Line> lines)
    {
        // Cleared up front so a layout that produces no dividers leaves none from an earlier pass.
        container.columnRules = null;
        var style = container.style;
        string spacing = style.Keyword(baa.bgq.ajt());
        if (!this.isRow || RallaLix.Java.Lang.JString.IsEmpty(spacing) ||
            RallaLix.Java.Lang.JString.Equals(spacing, baa.bgq.jB()) ||
            RallaLix.Java.Lang.JString.Equals(spacing, baa.bgq.KM()))
            return;

        var rule = style.Get(baa.bgq.aMX());
        string ruleSty = rule is RallaLix.Engine.Html.Engine.Css.CssValue.Keyword kw ? kw.Lower() : baa.bgq.M();
        // Three keyword values map to widths of 1, 5 and 3; any other value is read as a length
        // defaulting to 3, and non-positive widths draw nothing.
        float w = RallaLix.Java.Lang.JString.Equals(ruleSty, baa.bgq.aJq()) ? 1f :
            RallaLix.Java.Lang.JString.Equals(ruleSty, baa.bgq.aJR()) ? 5f :
            RallaLix.Java.Lang.JString.Equals(ruleSty, baa.bgq.amF()) ? 3f :
            JMath.Max(0, style.Length(baa.bgq.aMX(), 0, 3));

        if (w <= 0) return;

        RallaLix.Java.Util.List<RallaLix.Awt.Rectangle2D.Float> dividers = new ArrayList<RallaLix.Awt.Rectangle2D.Float>();
        foreach (var line in lines)
        {
            RallaLix.Java.Util.List<RallaLix.Awt.Rectangle2D.Float> boxes = new ArrayList<RallaLix.Awt.Rectangle2D.Float>();
            foreach (var item in line.items) boxes.Add(item.box.MarginRect());
            // Sorting by x makes neighbours in the list neighbours on screen, even when reverse
            // placed items in the other order.
            RallaLix.Java.Util.Collections.Sort<RallaLix.Awt.Rectangle2D.Float>(boxes, new MarginRectComparator());

            float top = container.y + line.crossStart;
            for (int i = 0; i + 1 < boxes.Size(); i++)
            {
                // Centres the divider in the space between two margin boxes: one ending at 100 and
                // the next starting at 120 give x 110, and the rectangle starts at 110 - w/2.
                float x = (boxes.Get(i).x + boxes.Get(i).width + boxes.Get(i + 1).x) / 2f;
                dividers.Add(new RallaLix.Awt.Rectangle2D.Float(x - w / 2f, top, w, line.crossSize));
            }
        }

        // Colour and style are only set when at least one divider exists.
        if (!dividers.IsEmpty())
        {
            container.columnRules = dividers;
            container.columnRuleColor = style.Color(baa.bgq.aMx());
            container.columnRuleStyle = spacing;
        }
    }

    /// <summary>
    /// Counts how many of the item's two main-axis margin sides hold a given keyword, giving 0 to
    /// 2; Position shares free space among these sides.
    /// </summary>
    private int BracketCount(Box box)
    {
        var style = box.style;
        if (style == null) return 0;
        return (style.Is_(this.isRow ? baa.bgq.aLE() : baa.bgq.aLc(), baa.bgq.mf()) ? 1 : 0) +
               (style.Is_(this.isRow ? baa.bgq.aLD() : baa.bgq.aLd(), baa.bgq.mf()) ? 1 : 0);
    }

    /// <summary>
    /// Matches three keyword values; items whose resolved alignment matches are aligned on a shared
    /// baseline in Cross and Position.
    /// </summary>
    private static bool IsAuto(string s)
    {
        return RallaLix.Java.Lang.JString.Equals(s, baa.bgq.amf()) ||
               RallaLix.Java.Lang.JString.Equals(s, baa.bgq.amG()) ||
               RallaLix.Java.Lang.JString.Equals(s, baa.bgq.amg());
    }

    /// <summary>
    /// Full outer height: content height plus vertical margin, padding and border.
    /// </summary>
    private static float BaseSafe(Box b)
    {
        return b.height + b.margin.Vertical() + b.padding.Vertical() + b.border.Vertical();
    }

    /// <summary>
    /// Distance from the top of the margin box to the baseline. A block baseline is offset by the
    /// top edges, a replaced box's baseline is used as it stands, and with no baseline the bottom
    /// of the border box is used.
    /// </summary>
    private static float BaseLine(Box b)
    {
        float local = b.margin.top + b.border.top + b.padding.top;
        if (b is BlockBox bb && bb.baseline >= 0) return local + bb.baseline;
        if (b is ReplacedBox rb && rb.baseline >= 0) return rb.baseline;
        return local + b.height + b.padding.bottom + b.border.bottom;
    }

    private static bool CbFull(Box b)
    {
        return b is ReplacedBox && ((ReplacedBox)b).controlFullBox;
    }

    /// <summary>
    /// Lays out a column item to learn its content height; block boxes are reset to the origin
    /// because Position moves them later by a translation delta.
    /// </summary>
    private float MeasureCross(Box box, BlockBox container, float mainSize)
    {
        if (box is ReplacedBox rb)
        {
            this.engine.LayoutReplaced(rb, container.width, -1, container.width);
            return box.height;
        }

        var bb = (BlockBox)box;
        // The width comes from the given size when known, otherwise from container width, minus
        // the box's own horizontal edges.
        float wc = mainSize >= 0 ? mainSize : container.width;
        bb.width = JMath.Max(0, wc - bb.padding.Horizontal() - bb.border.Horizontal() - bb.margin.Horizontal());
        bb.x = 0;
        bb.y = 0;
        return this.engine.LayoutContents(bb, null, -1);
    }

    /// <summary>
    /// Greedy line breaking on mainOuter: an item starts a new line only when wrapping is on, the
    /// line already has an item, and adding it overflows by more than 0.5. The first item of a line
    /// is always kept, however large.
    /// </summary>
    private RallaLix.Java.Util.List<FlexLayout.Line> Collect(RallaLix.Java.Util.List<FlexLayout.Item> items, float mainAvail)
    {
        RallaLix.Java.Util.List<FlexLayout.Line> result = new ArrayList<Line>(1);
        FlexLayout.Line current = new Line();
        float used = 0;

        for (int index = 0; index < items.Size(); index++)
        {
            var item = items.Get(index);
            // Example: mainAvail 200, items of 120 and 90, gap 0: next is 210, which exceeds
            // 200.5, so the second item opens a new line.
            float next = used + item.mainOuter + (current.items.IsEmpty() ? 0 : this.mainGap);
            if (this.wrapping && !current.items.IsEmpty() && next > mainAvail + 0.5f)
            {
                result.Add(current);
                current = new Line();
                used = 0;
                next = item.mainOuter;
            }
            current.items.Add(item);
            used = next;
            // Provisional only; Resolve recomputes line.mainSize after flexing.
            current.mainSize = used;
        }

        result.Add(current);
        return result;
    }

    /// <summary>
    /// Distributes a line's free space by grow or shrink weights, freezing items whose result is
    /// clamped and repeating for at most 12 rounds.
    /// </summary>
    private void Resolve(FlexLayout.Line line, float mainAvail)
    {
        float gaps = this.mainGap * JMath.Max(0, line.items.Size() - 1);

        // With an indefinite main size nothing flexes; the line just sums hypothetical outer sizes
        // and gaps.
        if (mainAvail >= 4.2535293e+37f)
        {
            line.mainSize = gaps;
            for (int i = 0; i < line.items.Size(); i++) line.mainSize += line.items.Get(i).mainOuter;
            return;
        }

        for (int i = 0; i < line.items.Size(); i++)
        {
            var item = line.items.Get(i);
            item.frozen = false;
            item.mainSize = item.hypothetical;
        }

        // Each round rebuilds the free space with frozen items at their final size and the rest at
        // their base size.
        for (int round = 0; round < 12; round++)
        {
            float taken = gaps;
            for (int i = 0; i < line.items.Size(); i++)
            {
                var item = line.items.Get(i);
                taken += (item.frozen ? item.mainSize : item.baseSize) + item.edges;
            }

            float free = mainAvail - taken;
            // Zero free space counts as growing, so items with grow 0 keep their base size.
            bool growing = free >= 0;

            float total = 0;
            for (int i = 0; i < line.items.Size(); i++)
            {
                var item = line.items.Get(i);
                if (item.frozen) continue;
                // Shrink weight scales with base size, so larger items give up more: shrink 1 with
                // bases 100 and 300 take 25% and 75% of a deficit.
                total += growing ? item.grow : item.shrink * item.baseSize;
            }

            // No item can flex, so unfrozen items simply take their clamped base size.
            if (total <= 0)
            {
                for (int i = 0; i < line.items.Size(); i++)
                {
                    var item = line.items.Get(i);
                    if (!item.frozen) item.mainSize = Clamp(item.baseSize, item.minMain, item.maxMain);
                }
                break;
            }

            bool clamped = false;
            for (int i = 0; i < line.items.Size(); i++)
            {
                var item = line.items.Get(i);
                if (item.frozen) continue;

                float weight = growing ? item.grow : item.shrink * item.baseSize;
                // Example growing: free 60 with grow 1 and 2 adds 20 and 40 to the respective base
                // sizes.
                float target = item.baseSize + free * (weight / total);
                float constrained = Clamp(target, item.minMain, item.maxMain);
                item.mainSize = constrained;

                // An item whose size moved more than 0.01 under clamping is frozen, and a new
                // round spreads the remaining space among the others.
                if (JMath.Abs(constrained - target) > 0.01f)
                {
                    item.frozen = true;
                    clamped = true;
                }
            }

            if (!clamped) break;
        }

        line.mainSize = gaps;

        for (int i = 0; i < line.items.Size(); i++)
        {
            var item = line.items.Get(i);
            // Outer sizes are rebuilt from final content sizes, and Position later relies on them.
            item.mainOuter = item.mainSize + item.edges;
            line.mainSize += item.mainOuter;
        }
    }

    /// <summary>
    /// Lays out each item's contents at its final main size and sets the line's cross size to the
    /// largest outer cross size, widened for baseline alignment.
    /// </summary>
    private void Cross(FlexLayout.Line line, BlockBox container, float crossAvail)
    {
        float cross = 0;

        for (int i = 0; i < line.items.Size(); i++)
        {
            var item = line.items.Get(i);
            var box = item.box;
            var style = box.style;

            if (this.isRow)
            {
                // Row items get their flexed width before layout so content wraps to it; the cross
                // size is the resulting height.
                box.width = item.mainSize;
                box.x = 0;
                box.y = 0;

                float cross2;
                if (box is ReplacedBox rb)
                {
                    this.engine.LayoutReplaced(rb, container.width, crossAvail, item.mainSize);
                    // Width is set again because replaced layout may have changed it.
                    box.width = item.mainSize;
                    cross2 = box.height;
                }
                else
                {
                    cross2 = this.engine.LayoutContents((BlockBox)box, null, crossAvail);
                    this.engine.ApplyHeight(box, cross2, crossAvail);
                    cross2 = box.height;
                }
                cross = JMath.Max(cross, cross2 + box.margin.Vertical() + box.padding.Vertical() + box.border.Vertical());
            }
            else
            {
                // Column items get a width from CrossWidth, and after layout their height is
                // forced to the flexed main size.
                float w = CrossWidth(box, container, crossAvail);
                box.width = w;
                box.x = 0;
                box.y = 0;

                if (box is ReplacedBox rb)
                    this.engine.LayoutReplaced(rb, container.width, -1, w);
                else
                    this.engine.LayoutContents((BlockBox)box, null, -1);
                box.height = item.mainSize;

                cross = JMath.Max(cross, box.width + box.margin.Horizontal() + box.padding.Horizontal() + box.border.Horizontal());
            }
        }

        // Baseline items need room for the tallest part above the shared baseline plus the tallest
        // part below it.
        if (this.isRow)
        {
            float baseline = 0;
            float half = 0;
            bool any = false;
            for (int i = 0; i < line.items.Size(); i++)
            {
                var box = line.items.Get(i).box;
                if (IsAuto(Align(box.style, container.style)))
                {
                    float d = BaseLine(box);
                    baseline = JMath.Max(baseline, d);
                    half = JMath.Max(half, BaseSafe(box) - d);
                    any = true;
                }
            }
            // Example: baselines at 30 and 20 with 10 and 25 below them give 30 + 25 = 55.
            if (any) cross = JMath.Max(cross, baseline + half);
        }

        line.crossSize = cross;
        // A single line with a definite cross size is at least as large as that size.
        if (!this.wrapping && crossAvail >= 0) line.crossSize = JMath.Max(cross, crossAvail);
    }

    /// <summary>
    /// Width of a column item: an explicit width wins, two stretch-like alignments fill the
    /// container, and anything else shrinks to fit within the available width.
    /// </summary>
    private float CrossWidth(Box box, BlockBox container, float mainSize)
    {
        var style = box.style;
        var explicitW = style.Get(baa.bgq.jX());
        // Available width is container width minus this item's margin, padding and border, and it
        // is the fallback for an unresolvable explicit width.
        float avail = container.width - box.margin.Horizontal() - box.padding.Horizontal() - box.border.Horizontal();

        if (RallaLix.Engine.Html.Engine.Css.ComputedStyle.IsDefinite(explicitW))
        {
            float d = RallaLix.Engine.Html.Engine.Css.ComputedStyle.Resolve(explicitW, container.width, avail);
            if (style.Is_(baa.bgq.aLZ(), baa.bgq.aJf()))
                d -= box.padding.Horizontal() + box.border.Horizontal();
            return JMath.Max(0, d);
        }

        string align = Align(style, container.style);
        if (RallaLix.Java.Lang.JString.Equals(align, baa.bgq.alC()) ||
            RallaLix.Java.Lang.JString.Equals(align, baa.bgq.akc()))
            return JMath.Max(0, avail);

        return JMath.Max(0, JMath.Min(avail, Intrinsic.OuterMax(box, this.ctx) - box.margin.Horizontal() - box.padding.Horizontal() - box.border.Horizontal()));
    }

    /// <summary>
    /// Resolves an item's alignment: when its own keyword is empty or equals a given value, the
    /// container's keyword is used, and an empty or certain result becomes the default.
    /// </summary>
    private static string Align(RallaLix.Engine.Html.Engine.Css.ComputedStyle item, RallaLix.Engine.Html.Engine.Css.ComputedStyle container)
    {
        string v = item.Keyword(baa.bgq.amH());
        if (RallaLix.Java.Lang.JString.IsEmpty(v) || RallaLix.Java.Lang.JString.Equals(v, baa.bgq.mf()))
            v = container.Keyword(baa.bgq.amh());
        if (RallaLix.Java.Lang.JString.IsEmpty(v) || RallaLix.Java.Lang.JString.Equals(v, baa.bgq.akc()))
            v = baa.bgq.alC();
        return v;
    }

    /// <summary>
    /// Positions lines on the cross axis. The keyword is read from the parent style of the first
    /// item's box, defaulting when empty or equal to a given value.
    /// </summary>
    private void Align(RallaLix.Java.Util.List<FlexLayout.Line> lines, float availCross, float cross)
    {
        string align = baa.bgq.akg();
        if (!lines.IsEmpty() && lines.Get(0).items.Size() > 0)
        {
            var box = lines.Get(0).items.Get(0).box;
            if (box.parent != null && box.parent.style != null)
                align = box.parent.style.Keyword(baa.bgq.amI());
        }
        if (RallaLix.Java.Lang.JString.IsEmpty(align) || RallaLix.Java.Lang.JString.Equals(align, baa.bgq.akc()))
            align = baa.bgq.alC();

        // available holds positive leftover space and free holds overflow, which is zero or
        // negative; only one of them can be non-zero.
        float available = JMath.Max(0, availCross - cross);
        float free = JMath.Min(0, availCross - cross);
        float offset = 0;
        float extraGap = 0;

        // On overflow, only centring and the two end keywords shift the lines back; any other
        // keyword lets lines overflow past the end.
        if (free < 0 && RallaLix.Java.Lang.JString.Equals(align, baa.bgq.Lf()))
        {
            offset = free / 2;
        }
        else if (free < 0 && (RallaLix.Java.Lang.JString.Equals(align, baa.bgq.akG()) ||
                              RallaLix.Java.Lang.JString.Equals(align, baa.bgq.KU())))
        {
            offset = free;
        }
        else
        {
            // A single line under the default alignment simply grows to fill the cross size.
            if (lines.Size() == 1 && RallaLix.Java.Lang.JString.Equals(align, baa.bgq.alC()) && availCross > cross)
            {
                lines.Get(0).crossSize = availCross;
            }
            else if (RallaLix.Java.Lang.JString.Equals(align, baa.bgq.Lf()))
            {
                offset = available / 2;
            }
            else if (RallaLix.Java.Lang.JString.Equals(align, baa.bgq.akG()) ||
                     RallaLix.Java.Lang.JString.Equals(align, baa.bgq.KU()))
            {
                offset = available;
            }
            else if (RallaLix.Java.Lang.JString.Equals(align, baa.bgq.ami()) && lines.Size() > 1)
            {
                // Example: 90 left over across 3 lines gives 45 extra between adjacent lines.
                extraGap = available / (lines.Size() - 1);
            }
            else if (RallaLix.Java.Lang.JString.Equals(align, baa.bgq.amJ()) && lines.Size() > 0)
            {
                // Half a share goes before the first line: 90 over 3 lines gives shares of 30 with
                // an offset of 15.
                extraGap = available / lines.Size();
                offset = extraGap / 2;
            }
            else if (RallaLix.Java.Lang.JString.Equals(align, baa.bgq.amj()) && lines.Size() > 0)
            {
                // Equal shares before, between and after lines: 90 over 3 lines gives 22.5
                // everywhere.
                extraGap = available / (lines.Size() + 1);
                offset = extraGap;
            }
            else if (RallaLix.Java.Lang.JString.Equals(align, baa.bgq.alC()) && lines.Size() > 1 && available > 0)
            {
                // With several lines under the default alignment, leftover space is split evenly
                // and added to each line's cross size.
                float extend = available / lines.Size();
                for (int i = 0; i < lines.Size(); i++) lines.Get(i).crossSize += extend;
            }
        }

        // Lines are stacked from offset with crossGap and any extra gap between them.
        for (int i = 0; i < lines.Size(); i++)
        {
            var line = lines.Get(i);
            line.crossStart = offset;
            offset += line.crossSize + this.crossGap + extraGap;
        }

        // Mirrors each line in the cross space: availCross 200, start 0, size 50 gives start 150.
        if (this.wrapReverse)
        {
            for (int i = 0; i < lines.Size(); i++)
            {
                var line = lines.Get(i);
                line.crossStart = availCross - line.crossStart - line.crossSize;
            }
        }
    }

    /// <summary>
    /// Places the items of one line along the main axis and inside the line on the cross axis, then
    /// translates each box and its contents to its final position.
    /// </summary>
    private void Position(BlockBox container, FlexLayout.Line line, float mainAvail, float crossAvail)
    {
        var style = container.style;
        string justify = style.Keyword(baa.bgq.amK());
        if (RallaLix.Java.Lang.JString.IsEmpty(justify) || RallaLix.Java.Lang.JString.Equals(justify, baa.bgq.akc()))
            justify = baa.bgq.akg();

        float used = 0;
        for (int i = 0; i < line.items.Size(); i++) used += line.items.Get(i).mainOuter;
        used += this.mainGap * JMath.Max(0, line.items.Size() - 1);

        // Positive leftover space only; it is 0 when the main size is indefinite.
        float free = mainAvail >= 4.2535293e+37f ? 0 : JMath.Max(0, mainAvail - used);

        int autos = 0;
        for (int i = 0; i < line.items.Size(); i++) autos += BracketCount(line.items.Get(i).box);
        // Main-axis margins that hold the counted keyword absorb all free space before
        // justification: free 60 over two such sides adds 30 to each, and justification then has
        // nothing to distribute.
        if (autos > 0 && free > 0)
        {
            float share = free / autos;
            for (int i = 0; i < line.items.Size(); i++)
            {
                var item = line.items.Get(i);
                var m = item.box.style;
                if (m.Is_(this.isRow ? baa.bgq.aLE() : baa.bgq.aLc(), baa.bgq.mf()))
                {
                    if (this.isRow) item.box.WritableMargin().left += share;
                    else item.box.WritableMargin().top += share;
                    item.mainOuter += share;
                }
                if (m.Is_(this.isRow ? baa.bgq.aLD() : baa.bgq.aLd(), baa.bgq.mf()))
                {
                    if (this.isRow) item.box.WritableMargin().right += share;
                    else item.box.WritableMargin().bottom += share;
                    item.mainOuter += share;
                }
            }
            free = 0;
        }

        float offset = 0;
        float spacing = 0;
        // toStart gathers the keywords that put all free space before the first item; the reverse
        // checks below then swap the roles of the default keyword and one end keyword.
        bool toStart = RallaLix.Java.Lang.JString.Equals(justify, baa.bgq.akG()) ||
                       RallaLix.Java.Lang.JString.Equals(justify, baa.bgq.KU()) ||
                       RallaLix.Java.Lang.JString.Equals(justify, baa.bgq.Lg());
        if (this.reverse && RallaLix.Java.Lang.JString.Equals(justify, baa.bgq.akg())) toStart = true;
        else if (this.reverse && RallaLix.Java.Lang.JString.Equals(justify, baa.bgq.akG())) toStart = false;
        else if (this.reverse && RallaLix.Java.Lang.JString.Equals(justify, baa.bgq.ami()) && line.items.Size() <= 1) toStart = true;

        // Overflow amount, zero unless the line is longer than a definite main size and no item
        // has counted margins.
        float nbleed = mainAvail >= 4.2535293e+37f || autos > 0 ? 0 : JMath.Min(0, mainAvail - used);

        // An overflowing line is shifted back by half the overflow when centred or by all of it
        // when toStart, otherwise it overflows past the end.
        if (nbleed < 0 && RallaLix.Java.Lang.JString.Equals(justify, baa.bgq.Lf())) offset = nbleed / 2;
        else if (nbleed < 0 & toStart) offset = nbleed;
        else if (RallaLix.Java.Lang.JString.Equals(justify, baa.bgq.Lf())) offset = free / 2;
        else if (toStart) offset = free;
        else if (RallaLix.Java.Lang.JString.Equals(justify, baa.bgq.ami()) && line.items.Size() > 1) spacing = free / (line.items.Size() - 1);
        else if (RallaLix.Java.Lang.JString.Equals(justify, baa.bgq.amJ()) && !line.items.IsEmpty()) { spacing = free / line.items.Size(); offset = spacing / 2; }
        else if (RallaLix.Java.Lang.JString.Equals(justify, baa.bgq.amj()) && !line.items.IsEmpty()) { spacing = free / (line.items.Size() + 1); offset = spacing; }

        // A copy is reversed so the line's own item order is left intact for Track and later
        // lines.
        RallaLix.Java.Util.List<FlexLayout.Item> ordered = new ArrayList<Item>(line.items);
        if (this.reverse) RallaLix.Java.Util.Collections.Reverse(ordered);

        float baseline = 0;
        if (this.isRow)
        {
            for (int i = 0; i < ordered.Size(); i++)
            {
                var box = ordered.Get(i).box;
                // Shared baseline for the line, measured from the top of each margin box.
                if (IsAuto(Align(box.style, style))) baseline = JMath.Max(baseline, BaseLine(box));
            }
        }

        for (int i = 0; i < ordered.Size(); i++)
        {
            var item = ordered.Get(i);
            var box = item.box;
            var self = Align(box.style, style);
            float outer = this.isRow ? box.height + box.margin.Vertical() + box.padding.Vertical() + box.border.Vertical()
                                     : box.width + box.margin.Horizontal() + box.padding.Horizontal() + box.border.Horizontal();

            float pad = 0;
            float size = line.crossSize;

            // Cross offset within the line: baseline items are shifted so their baselines meet,
            // centred items are split evenly and end items are pushed to the far edge.
            if (this.isRow && IsAuto(self))
                pad = baseline - BaseLine(box);
            else if (RallaLix.Java.Lang.JString.Equals(self, baa.bgq.Lf()))
                pad = (size - outer) / 2;
            else if (RallaLix.Java.Lang.JString.Equals(self, baa.bgq.akG()) || RallaLix.Java.Lang.JString.Equals(self, baa.bgq.KU()))
                pad = size - outer;
            else if (RallaLix.Java.Lang.JString.Equals(self, baa.bgq.alC()))
            {
                // Stretch changes the box only if its cross size property is indefinite and the
                // line offers more than the current size.
                if (this.isRow && !RallaLix.Engine.Html.Engine.Css.ComputedStyle.IsDefinite(box.style.Get(baa.bgq.jx())))
                {
                    float h = size - box.margin.Vertical() - box.padding.Vertical() - box.border.Vertical();
                    if (h > box.height && CbFull(box)) box.height = h;
                    else if (h > box.height && box is BlockBox stretched)
                    {
                        box.height = h;
                        // A stretched nested flex container is laid out again with h as both
                        // containing height and forced cross size; other blocks lay out their
                        // contents at height h.
                        if (stretched.kind.GetValueOrDefault() == BlockBox.Kind.FLEX) new FlexLayout(this.ctx, this.engine).Layout(stretched, h, h);
                        else this.engine.LayoutContents(stretched, null, h);
                    }
                }
                else if (!this.isRow && !RallaLix.Engine.Html.Engine.Css.ComputedStyle.IsDefinite(box.style.Get(baa.bgq.jX())))
                {
                    float w = size - box.margin.Horizontal() - box.padding.Horizontal() - box.border.Horizontal();
                    if (w > box.width && CbFull(box)) box.width = w;
                    else if (w > box.width && box is BlockBox stretched)
                    {
                        box.width = w;
                        // Horizontal stretch in column mode lays the contents out again at the
                        // wider width with an indefinite height.
                        this.engine.LayoutContents(stretched, null, -1);
                    }
                }
            }
            // Negative offsets, such as an item taller than its line, are raised to 0 so an item
            // never starts before its line.
            pad = JMath.Max(0, pad);

            float mainpos = offset;
            float x = 0, y = 0;
            if (this.isRow)
            {
                x = container.x + mainpos + box.margin.left + box.border.left + box.padding.left;
                y = container.y + line.crossStart + pad + box.margin.top + box.border.top + box.padding.top;
            }
            else
            {
                x = container.x + line.crossStart + pad + box.margin.left + box.border.left + box.padding.left;
                y = container.y + mainpos + box.margin.top + box.border.top + box.padding.top;
            }

            // Moving by a delta keeps children placed relative to the box, since Translate takes
            // offsets rather than a target position.
            box.Translate(x - box.x, y - box.y);

            // Auto margin shares already added to mainOuter move the next item along with them.
            offset += item.mainOuter + this.mainGap + spacing;
        }
    }

    /// <summary>
    /// Carries one item through measure, flex, cross sizing and placement; sizes are content sizes
    /// unless named outer.
    /// </summary>
    public class Item
    {
        public Box box;
        /// <summary>
        /// Size before min/max clamping, the starting point of every flex round.
        /// </summary>
        public float baseSize;
        /// <summary>
        /// Base size clamped to min and max; the value used when no flexing happens.
        /// </summary>
        public float hypothetical;
        public float mainSize;
        /// <summary>
        /// Content size plus edges, and in Position also plus any auto margin share.
        /// </summary>
        public float mainOuter;
        /// <summary>
        /// Main-axis margin, padding and border, added back to mainSize to get mainOuter.
        /// </summary>
        public float edges;
        public float minMain;
        public float maxMain; // init float.MaxValue
        public float grow;
        public float shrink;
        /// <summary>
        /// Only used inside Resolve, where it is reset at the start of each call.
        /// </summary>
        public bool frozen;
        public int order;
        /// <summary>
        /// Collection position, used as the order tie breaker.
        /// </summary>
        public int index;

        public Item()
        {
            this.maxMain = float.MaxValue;
        }
    }

    /// <summary>
    /// One flex line; crossStart is an offset from the container's content origin, and sizes
    /// include gaps between items.
    /// </summary>
    public class Line
    {
        public readonly RallaLix.Java.Util.List<FlexLayout.Item> items;
        public float mainSize;
        public float crossSize;
        public float crossStart;

        public Line()
        {
            this.items = new ArrayList<Item>(4);
        }
    }

    /// <summary>
    /// Orders by ascending order value, then by collection index, so the sort keeps source order
    /// among equal values.
    /// </summary>
    public sealed class ItemOrderComparator : RallaLix.Java.Util.Comparator<FlexLayout.Item>
    {
        public int Compare(FlexLayout.Item a, FlexLayout.Item b)
        {
            if (a.order != b.order) return a.order < b.order ? -1 : 1;
            return a.index < b.index ? -1 : (a.index == b.index ? 0 : 1);
        }
    }

    /// <summary>
    /// Orders rectangles by left x only, which is enough for dividers within one line.
    /// </summary>
    public sealed class MarginRectComparator : RallaLix.Java.Util.Comparator<RallaLix.Awt.Rectangle2D.Float>
    {
        public int Compare(RallaLix.Awt.Rectangle2D.Float a, RallaLix.Awt.Rectangle2D.Float b)
        {
            return RallaLix.Java.Lang.JFloat.Compare(a.x, b.x);
        }
    }
}
