/*
 * Computes the min-content and max-content widths of layout boxes, in the horizontal direction.
 * OuterMin and OuterMax are the recursive entry points: they take a content width that is clamped
 * by min-width and max-width, store it on the box in intrinsicMinCache or intrinsicMaxCache, and
 * add the box's horizontal margins, borders and padding. ContentWidth sorts boxes by kind. Text
 * goes to TextWidth, replaced boxes use their intrinsic size, inline boxes go to
 * InlineContentWidth, and blocks go to the table, flex or grid helpers or take their widest child.
 * Children are measured through OuterMin and OuterMax again, so the caches fill from the leaves
 * up. A cached value is reused whenever the field does not hold NaN.
 */
using RallaLix.Awt;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Layout
{
    /**
     * Intrinsic (max-content / min-content) sizes of layout boxes. The outer contribution
     * of a box is its intrinsic content size plus horizontal margins, borders and padding.
     */
    public sealed class Intrinsic
    {
    /// <summary>
    /// The class has only static members and this private constructor, so it cannot be
    /// instantiated.
    /// </summary>
    private  Intrinsic()
    {
    }

    /** Outer min-content contribution: min-content plus horizontal margins/borders/padding. */
    public static float OuterMin(Box box, LayoutContext ctx)
    {
        // Only the content part is cached, and it is cached after ClampToMinMax. The edges are
        // added again on every call. For example, a cached 100 with margins 10+10, padding 5+5 and
        // borders 1+1 gives 132.
        return CachedContentWidth(box, ctx, true) + HorizontalEdges(box, ctx);
    }

    /** Outer max-content contribution: max-content plus horizontal margins/borders/padding. */
    public static float OuterMax(Box box, LayoutContext ctx)
    {
        return CachedContentWidth(box, ctx, false) + HorizontalEdges(box, ctx);
    }

    /// <summary>
    /// Sum of left and right margins, padding and border widths. Text boxes and boxes without a
    /// style add nothing.
    /// </summary>
    private static float HorizontalEdges(Box box, LayoutContext ctx)
    {
        ComputedStyle style = box.style;
        if (style == null || box is TextBox) {
            return 0.0F;
        } else {
            float margins = style.Length(CSSName.MARGIN_LEFT, 0.0F, 0.0F) + style.Length(CSSName.MARGIN_RIGHT, 0.0F, 0.0F);
            float padding = style.Length(CSSName.PADDING_LEFT, 0.0F, 0.0F) + style.Length(CSSName.PADDING_RIGHT, 0.0F, 0.0F);
            float borders = BlockLayout.BorderWidthOf(style, CSSName.BORDER_LEFT_STYLE) + BlockLayout.BorderWidthOf(style, CSSName.BORDER_RIGHT_STYLE);
            return margins + padding + borders;
        }
    }

    /** Max-content size of a box's content plus its horizontal margins, borders and padding. */
    public static float ContentMax(Box box, LayoutContext ctx)
    {
        // Non-block boxes use the cached and clamped OuterMax. Block boxes skip both the cache and
        // ClampToMinMax, and they use BlockContentWidth, which has no table, flex or grid branch.
        // A flex block therefore reports its widest child here, not the sum of its items.
        if (!(box is BlockBox)) {
            return OuterMax(box, ctx);
        } else {
            return BlockContentWidth(box, ctx, false) + HorizontalEdges(box, ctx);
        }
    }

    /// <summary>
    /// Compares an input element's type attribute, ignoring case, with two keyword names.
    /// ContentWidth uses it to decide whether an input's intrinsic width is reduced by padding and
    /// borders.
    /// </summary>
    private static bool MatchesTypeKeyword(string value)
    {
        return JString.EqualsIgnoreCase(CSSName.HORIZONTAL_TB, value) || JString.EqualsIgnoreCase(CSSName.TB, value);
    }

    /** Min-content size of a box's content plus its horizontal margins, borders and padding. */
    public static float ContentMin(Box box, LayoutContext ctx)
    {
        if (!(box is BlockBox)) {
            return OuterMin(box, ctx);
        } else {
            return BlockContentWidth(box, ctx, true) + HorizontalEdges(box, ctx);
        }
    }

    /// <summary>
    /// Content width of a block box without caching or min/max clamping. It repeats the
    /// vertical-text, inline and block-children branches of ContentWidth but not its table, flex,
    /// grid or fixed-width branches. The cast requires a BlockBox.
    /// </summary>
    private static float BlockContentWidth(Box box, LayoutContext ctx, bool min)
    {
        BlockBox block = (BlockBox) box;
        // In a vertical writing mode the horizontal size is the block size of the vertical text,
        // so min and max give the same value.
        if (block.inlineChildren && WritingMode.IsVertical(block.style)) {
            return VerticalTextLayout.BlockSize(ctx, block);
        } else if (block.inlineChildren) {
            return InlineContentWidth(block, ctx, min) + MarkerReserve(block, ctx);
        } else {
            // Children stacked in block flow: the result is the widest outer contribution among
            // the in-flow children. Absolutely positioned children are skipped, and a block with
            // no such children gives 0.
            float widest = 0.0F;
            for (int idx = 0; idx < block.children.Size(); idx++) {
                Box child = (Box) block.children.Get(idx);
                if (!child.IsAbsolute()) {
                    widest = JMath.Max(widest, min ? OuterMin(child, ctx) : OuterMax(child, ctx));
                }
            }
            return widest;
        }
    }

    /// <summary>
    /// True only for a Length value flagged as a percentage. Any other value type gives false.
    /// </summary>
    private static bool IsPercentage(CssValue value)
    {
        return value is CssValue.Length && ((CssValue.Length) value).IsPercentage();
    }

    /// <summary>
    /// NaN in the cache field means not yet computed. Min and max are cached separately, and the
    /// stored value is the one after ClampToMinMax.
    /// </summary>
    private static float CachedContentWidth(Box box, LayoutContext ctx, bool min)
    {
        float cached = min ? box.intrinsicMinCache : box.intrinsicMaxCache;
        if (!JFloat.IsNaN(cached)) {
            return cached;
        } else {
            float width = ClampToMinMax(box, ctx, ContentWidth(box, ctx, min), min);
            if (min) {
                box.intrinsicMinCache = width;
            } else {
                box.intrinsicMaxCache = width;
            }
            return width;
        }
    }

    /// <summary>
    /// Applies max-width and then min-width to a content width. Only styled blocks that are neither
    /// tables nor table cells are clamped. Because min-width is applied last, it wins when the two
    /// conflict.
    /// </summary>
    private static float ClampToMinMax(Box box, LayoutContext ctx, float width, bool min)
    {
        ComputedStyle style;
        float extra;
        float maxWidth;
        if (!(box is BlockBox) || box.style == null) {
            return width;
        } else if (((BlockBox) box).kind.GetValueOrDefault() == BlockBox.Kind.TABLE_CELL || ((BlockBox) box).kind.GetValueOrDefault() == BlockBox.Kind.TABLE) {
            return width;
        } else {
            style = box.style;
            // With border-box sizing the limits include padding and borders, so those are taken
            // off to compare against the content width. Example: padding 10+10 and max-width 200
            // gives a limit of 180, so a width of 300 becomes 180. A min-width of 250 then gives
            // 230, which raises the result to 230.
            extra = style.Is_(CSSName.BOX_SIZING, IdentValue.BORDER_BOX) ? style.Length(CSSName.PADDING_LEFT, 0.0F, 0.0F) + style.Length(CSSName.PADDING_RIGHT, 0.0F, 0.0F) + BlockLayout.BorderWidthOf(style, CSSName.BORDER_LEFT_STYLE) + BlockLayout.BorderWidthOf(style, CSSName.BORDER_RIGHT_STYLE) : 0.0F;
            maxWidth = LimitWidth(box, ctx, style.Get(CSSName.MAX_WIDTH), extra, min, width);
            if (maxWidth >= 0.0F) {
                width = JMath.Min(width, maxWidth);
            }
            // The width after the max-width step is passed as current, so a min-content keyword in
            // the min pass leaves it unchanged.
            float minWidth = LimitWidth(box, ctx, style.Get(CSSName.MIN_WIDTH), extra, min, width);
            if (minWidth >= 0.0F) {
                width = JMath.Max(width, minWidth);
            }
            return width;
        }
    }

    /// <summary>
    /// Turns a min-width or max-width value into a pixel limit, or -1 for no limit. Percentages and
    /// unknown keywords give -1. A fixed length has extra taken off and is floored at 0.
    /// </summary>
    private static float LimitWidth(Box box, LayoutContext ctx, CssValue value, float extra, bool min, float current)
    {
        string keyword;
        if (value is CssValue.Length && !((CssValue.Length) value).IsPercentage()) {
            return JMath.Max(0.0F, ((CssValue.Length) value).Px() - extra);
        }
        // Keyword limits are measured with ContentWidth directly, so they are neither cached nor
        // clamped again.
        keyword = BlockLayout.IntrinsicSizeKeyword(value);
        if (keyword == null) {
            return -1.0F;
        } else if (JString.Equals(keyword, CSSName.MIN_CONTENT)) {
            // min-content limits the max pass to the unclamped min-content width. In the min pass
            // it returns current, which has no effect.
            if (!min) {
                return ContentWidth(box, ctx, true);
            } else {
                return current;
            }
        } else if (!(JString.Equals(keyword, CSSName.MAX_CONTENT) & min)) {
            return -1.0F;
        } else {
            return ContentWidth(box, ctx, false);
        }
    }

    /// <summary>
    /// Unclamped, uncached content width of any box. A fixed CSS width takes precedence over
    /// measuring the contents, except in the cases handled first.
    /// </summary>
    private static float ContentWidth(Box box, LayoutContext ctx, bool min)
    {
        if (box is TextBox) {
            return TextWidth((TextBox) box, ctx, min);
        }
        ComputedStyle style = box.style;
        BlockBox block;
        float widest;
        // A replaced box sized by a percentage width or max-width has a min-content of just its
        // fixed min-width, or 0 if it has none. Example: min-width 40px, border-box, padding 5+5
        // gives 30.
        if (min && style != null && box is ReplacedBox) {
            if (IsPercentage(style.Get(CSSName.WIDTH)) || IsPercentage(style.Get(CSSName.MAX_WIDTH))) {
                CssValue minValue = style.Get(CSSName.MIN_WIDTH);
                float minWidth = minValue is CssValue.Length && !((CssValue.Length) minValue).IsPercentage() ? ((CssValue.Length) minValue).Px() : 0.0F;
                if (minWidth > 0.0F && style.Is_(CSSName.BOX_SIZING, IdentValue.BORDER_BOX)) {
                    minWidth -= style.Length(CSSName.PADDING_LEFT, 0.0F, 0.0F) + style.Length(CSSName.PADDING_RIGHT, 0.0F, 0.0F) + BlockLayout.BorderWidthOf(style, CSSName.BORDER_LEFT_STYLE) + BlockLayout.BorderWidthOf(style, CSSName.BORDER_RIGHT_STYLE);
                }
                return JMath.Max(0.0F, minWidth);
            }
        }
        if (style != null) {
            CssValue widthValue = style.Get(CSSName.WIDTH);
            bool isNumber = widthValue is CssValue.Num;
            // A plain number or a non-percentage length counts as a fixed width. A number is used
            // as its raw value. Under border-box, padding and borders are subtracted, and the
            // result is floored at 0.
            if (isNumber || widthValue is CssValue.Length && !((CssValue.Length) widthValue).IsPercentage()) {
                float width = isNumber ? ((CssValue.Num) widthValue).value : ((CssValue.Length) widthValue).Px();
                if (style.Is_(CSSName.BOX_SIZING, IdentValue.BORDER_BOX)) {
                    width -= style.Length(CSSName.PADDING_LEFT, 0.0F, 0.0F) + style.Length(CSSName.PADDING_RIGHT, 0.0F, 0.0F) + BlockLayout.BorderWidthOf(style, CSSName.BORDER_LEFT_STYLE) + BlockLayout.BorderWidthOf(style, CSSName.BORDER_RIGHT_STYLE);
                }
                width = JMath.Max(0.0F, width);
                // A table cell's fixed width sets only its max-content. Its min-content still
                // comes from its contents, so an unbreakable word can overflow the fixed width.
                if (box is BlockBox && ((BlockBox) box).kind.GetValueOrDefault() == BlockBox.Kind.TABLE_CELL) {
                    if (!min) {
                        return width;
                    } else {
                        return BlockContentWidth(box, ctx, true);
                    }
                } else if (box is BlockBox && ((BlockBox) box).kind.GetValueOrDefault() == BlockBox.Kind.TABLE) {
                    // A table is never reported narrower than its min-content table width, even in
                    // the max pass. Example: width 100 with a table minimum of 150 gives 150.
                    return JMath.Max(width, TableWidth((BlockBox) box, ctx, true));
                } else {
                    return width;
                }
            }
        }
        // Replaced boxes without a fixed width. Ratio-only boxes contribute 0, and boxes with an
        // intrinsic width use that width, possibly scaled by ReplacedWidth.
        if (box is ReplacedBox) {
            ReplacedBox replaced = (ReplacedBox) box;
            if (replaced.ratioOnly) {
                return 0.0F;
            } else if (replaced.intrinsicWidth > 0.0F) {
                // Under border-box, an input whose type attribute matches MatchesTypeKeyword has
                // its padding and borders taken off its intrinsic width, floored at 0.
                if (style != null && style.Is_(CSSName.BOX_SIZING, IdentValue.BORDER_BOX) && replaced.element != null && replaced.element.Is_(HtmlValues.INPUT_ELEMENT) && MatchesTypeKeyword(replaced.element.GetAttribute(HtmlValues.TYPE_ATTR))) {
                    return JMath.Max(0.0F, replaced.intrinsicWidth - style.Length(CSSName.PADDING_LEFT, 0.0F, 0.0F) - style.Length(CSSName.PADDING_RIGHT, 0.0F, 0.0F) - BlockLayout.BorderWidthOf(style, CSSName.BORDER_LEFT_STYLE) - BlockLayout.BorderWidthOf(style, CSSName.BORDER_RIGHT_STYLE));
                }
                return ReplacedWidth(replaced, style);
            }
            else if (replaced.label != null && JString.Length(replaced.label) > 0 && style != null) {
                Font font = ctx.fonts.Resolve(style);
                return ctx.measurer.StringWidth(font, replaced.label) + 8.0F;
            } else {
                return 0.0F;
            }
        }
        else if (box is InlineBox) {
            return InlineContentWidth(box, ctx, min);
        }
        else {
            // Every box that is not text, replaced or inline is treated as a BlockBox, so the cast
            // needs one.
            block = (BlockBox) box;
            // Vertical text is checked before the table, flex and grid kinds. Plain inline content
            // comes next, and stacked children are last.
            if (block.inlineChildren && WritingMode.IsVertical(block.style)) {
                return VerticalTextLayout.BlockSize(ctx, block);
            } else if (block.kind.GetValueOrDefault() == BlockBox.Kind.TABLE) {
                return TableWidth(block, ctx, min);
            } else if (block.kind.GetValueOrDefault() == BlockBox.Kind.FLEX) {
                return FlexWidth(block, ctx, min);
            } else if (block.kind.GetValueOrDefault() == BlockBox.Kind.GRID) {
                return GridWidth(block, ctx, min);
            } else if (block.inlineChildren) {
                return InlineContentWidth(block, ctx, min) + MarkerReserve(block, ctx);
            } else {
                widest = 0.0F;
                for (int idx = 0; idx < block.children.Size(); idx++) {
                    Box child = (Box) block.children.Get(idx);
                    if (!child.IsAbsolute()) {
                        widest = JMath.Max(widest, min ? OuterMin(child, ctx) : OuterMax(child, ctx));
                    }
                }
                return widest;
            }
        }
    }

    /// <summary>
    /// Width of a replaced element when min-height, height or max-height change its used height:
    /// the width scales with the aspect ratio. The intrinsic width is returned unchanged when there
    /// is no style, no positive intrinsic height, a definite width, or an element outside the
    /// listed kinds. A box with no element at all goes on to scaling.
    /// </summary>
    private static float ReplacedWidth(ReplacedBox replaced, ComputedStyle style)
    {
        if (style == null || replaced.intrinsicHeight <= 0.0F || ComputedStyle.IsDefinite(style.Get(CSSName.WIDTH)) || (replaced.element != null && !replaced.element.IsAny(HtmlValues.CANVAS_ELEMENT, HtmlValues.EMBED_ELEMENT, HtmlValues.IFRAME_ELEMENT, HtmlValues.IMG_ELEMENT, HtmlValues.OBJECT_ELEMENT, HtmlValues.SVG_ELEMENT, HtmlValues.VIDEO_ELEMENT))) {
            return replaced.intrinsicWidth;
        } else {
            // Ratio is width over height. A positive intrinsicRatio takes precedence over the one
            // derived from the intrinsic size.
            float ratio = replaced.intrinsicRatio > 0.0F ? replaced.intrinsicRatio : replaced.intrinsicWidth / replaced.intrinsicHeight;
            // Under border-box, vertical padding and borders are removed from the height limits
            // before comparing them with the content height.
            float extra = style.Is_(CSSName.BOX_SIZING, IdentValue.BORDER_BOX) ? style.Length(CSSName.PADDING_TOP, 0.0F, 0.0F) + style.Length(CSSName.PADDING_BOTTOM, 0.0F, 0.0F) + BlockLayout.BorderWidthOf(style, CSSName.BORDER_TOP_STYLE) + BlockLayout.BorderWidthOf(style, CSSName.BORDER_BOTTOM_STYLE) : 0.0F;
            float maxHeight = FixedLength(style.Get(CSSName.MAX_HEIGHT));
            float height = replaced.intrinsicHeight;
            float minHeight = FixedLength(style.Get(CSSName.MIN_HEIGHT));
            // min-height and height can only raise the height here, never lower it. max-height is
            // applied after them.
            if (minHeight >= 0.0F) {
                height = JMath.Max(height, JMath.Max(0.0F, minHeight - extra));
            }
            float specifiedHeight = FixedLength(style.Get(CSSName.HEIGHT));
            if (specifiedHeight >= 0.0F) {
                height = JMath.Max(height, specifiedHeight - extra);
            }
            if (maxHeight >= 0.0F) {
                // A fixed max-height wins over the others but only caps the height. For example,
                // max-height 100px with ratio 1.5 on a taller image gives 150px.
                height = JMath.Min(height, JMath.Max(0.0F, maxHeight - extra));
            }
            // Differences of 0.01 or less count as unchanged, so the exact intrinsic width is
            // kept. Example: intrinsic 200x100 with height 150px (content-box) gives 150 × 2 =
            // 300.
            if (!(JMath.Abs(height - replaced.intrinsicHeight) > 0.01F)) {
                return replaced.intrinsicWidth;
            } else {
                return height * ratio;
            }
        }
    }

    /// <summary>
    /// Pixel value of a non-percentage length, or -1 for percentages and any other value type, so
    /// callers can ignore it.
    /// </summary>
    private static float FixedLength(CssValue value)
    {
        if (value is CssValue.Length && !((CssValue.Length) value).IsPercentage()) {
            return ((CssValue.Length) value).Px();
        }
        return -1.0F;
    }

    /// <summary>
    /// Measures a text box as a standalone piece, trimming collapsible spaces at both ends.
    /// </summary>
    private static float TextWidth(TextBox box, LayoutContext ctx, bool min)
    {
        return TextWidth(box, ctx, min, true, true);
    }

    /// <summary>
    /// Min-content of wrappable text is its longest unbreakable segment. Otherwise the text is
    /// measured line by line, where only preserved newlines split lines. trimStart and trimEnd say
    /// whether a collapsed leading or trailing space sits at a line edge and is dropped.
    /// </summary>
    private static float TextWidth(TextBox box, LayoutContext ctx, bool min, bool trimStart, bool trimEnd)
    {
        ComputedStyle style = box.style;
        Font font = ctx.fonts.Resolve(style);
        float letter = style.Length(CSSName.LETTER_SPACING, 0.0F, 0.0F);
        float wordSpacing = style.Length(CSSName.WORD_SPACING, 0.0F, 0.0F);
        string text = InlineLayout.ApplyTextTransform(box.text, InlineLayout.TextTransform(style));
        bool preserve = style.IsAny(CSSName.WHITE_SPACE, IdentValue.PRE, IdentValue.PRE_WRAP, IdentValue.PRE_LINE);
        bool noWrap = style.IsAny(CSSName.WHITE_SPACE, IdentValue.NOWRAP, IdentValue.PRE);
        string collapsed;
        float widest;
        int lineStart;
        // Segments are split at whitespace, at soft hyphens (U+00AD), at positions
        // InlineLayout.BreakBetween allows, and after a '-' unless IsDigitFlankedHyphen rejects
        // it. Word spacing is not applied in this pass.
        if (min && !noWrap) {
            float longest = 0.0F;
            int pos = 0;
            int len = JString.Length(text);
            while (pos < len) {
                while (pos < len && IsWhitespace(JString.CharAt(text, pos))) {
                    pos++;
                }
                int wordStart = pos;
                while (pos < len && !IsWhitespace(JString.CharAt(text, pos))) {
                    pos++;
                }
                if (pos > wordStart) {
                    int segStart = wordStart;
                    for (int at = wordStart + 1; at <= pos; at++) {
                        // At a soft hyphen, the piece before it is measured with a visible hyphen
                        // appended, and the next piece starts after the soft hyphen. At the word
                        // end nothing is appended.
                        if (at == pos || JString.CharAt(text, at) == '\u00AD') {
                            longest = JMath.Max(longest, HyphenSegmentWidth(ctx, font, JString.Substring(text, segStart, at), at < pos, letter));
                            segStart = at + (at < pos ? 1 : 0);
                        } else if (JString.CharAt(text, at - 1) != '\u00AD') {
                            if (!InlineLayout.BreakBetween(JString.CodePointBefore(text, at), JString.CodePointAt(text, at))) {
                                if (JString.CharAt(text, at - 1) != '-') {
                                    continue;
                                }
                                // For a '-' at the start of the text, a space stands in as the
                                // character before it when checking for digits on both sides.
                                if (InlineLayout.IsDigitFlankedHyphen(at >= 2 ? JString.CharAt(text, at - 2) : ' ', JString.CharAt(text, at))) {
                                    continue;
                                }
                            }
                            longest = JMath.Max(longest, AdvanceWithFallback(ctx, font, InlineLayout.StripSoftHyphens(JString.Substring(text, segStart, at)), letter, 0.0F));
                            segStart = at;
                        }
                    }
                }
            }
            return longest;
        }
        // Max-content and no-wrap text. Soft hyphens are invisible when not broken at, and
        // whitespace collapses unless white-space preserves it.
        text = InlineLayout.StripSoftHyphens(text);
        collapsed = preserve ? text : CollapseWhitespace(text);
        // Text that is only collapsible whitespace, with either trim flag set, is replaced by
        // CSSName.ASC before measuring.
        if (!preserve && JString.Length(JString.Trim(collapsed)) == 0 && (trimStart | trimEnd)) {
            collapsed = CSSName.ASC;
        }
        // After collapsing there is at most one leading and one trailing space. Each is dropped
        // only in the max pass and only when its flag says it sits at a line edge.
        if (!preserve && !min && JString.Length(collapsed) > 0) {
            if (trimStart && JString.CharAt(collapsed, 0) == ' ') {
                collapsed = JString.Substring(collapsed, 1);
            }
            if (trimEnd && JString.Length(collapsed) > 0 && JString.CharAt(collapsed, JString.Length(collapsed) - 1) == ' ') {
                collapsed = JString.Substring(collapsed, 0, JString.Length(collapsed) - 1);
            }
        }
        widest = 0.0F;
        lineStart = 0;
        // Newlines can remain only in preserved text, since collapsing turns them into spaces.
        // Example: "ab\ncdef" gives the larger of the widths of "ab" and "cdef".
        for (int idx = 0; idx <= JString.Length(collapsed); idx++) {
            if (idx == JString.Length(collapsed) || JString.CharAt(collapsed, idx) == '\n') {
                widest = JMath.Max(widest, LineWidth(ctx, font, JString.Substring(collapsed, lineStart, idx), letter, wordSpacing));
                lineStart = idx + 1;
            }
        }
        return widest;
    }

    /// <summary>
    /// Width of one piece of a word that breaks at soft hyphens, with those hyphens removed. When
    /// the break happens at a soft hyphen, the string from baa.bgq.bX() is appended. A piece that
    /// is empty after stripping, as between two adjacent soft hyphens, measures 0.
    /// </summary>
    private static float HyphenSegmentWidth(LayoutContext ctx, Font font, string segment, bool hyphenated, float letter)
    {
        string stripped = InlineLayout.StripSoftHyphens(segment);
        if (JString.Length(stripped) == 0) {
            return 0.0F;
        } else {
            return AdvanceWithFallback(ctx, font, hyphenated ? stripped + baa.bgq.bX() : stripped, letter, 0.0F);
        }
    }

    /// <summary>
    /// Sums one line piece by piece. Runs of spaces use StringWidth plus word spacing for each
    /// space, without letter spacing. Words are split after each hyphen that IsDigitFlankedHyphen
    /// accepts, and each part is measured separately with fallback fonts.
    /// </summary>
    private static float LineWidth(LayoutContext ctx, Font font, string line, float letter, float wordSpacing)
    {
        float width = 0.0F;
        int pos = 0;
        int len = JString.Length(line);
        while (pos < len) {
            int start = pos;
            if (JString.CharAt(line, pos) == ' ') {
                while (pos < len && JString.CharAt(line, pos) == ' ') {
                    pos++;
                }
                string spaces = JString.Substring(line, start, pos);
                width += ctx.measurer.StringWidth(font, spaces) + wordSpacing * JString.Length(spaces);
            } else {
                while (pos < len && JString.CharAt(line, pos) != ' ') {
                    pos++;
                }
                int partStart = start;
                for (int at = start + 1; at < pos; at++) {
                    if (JString.CharAt(line, at - 1) == '-') {
                        if (!InlineLayout.IsDigitFlankedHyphen(at >= 2 ? JString.CharAt(line, at - 2) : ' ', JString.CharAt(line, at))) {
                            width += AdvanceWithFallback(ctx, font, JString.Substring(line, partStart, at), letter, wordSpacing);
                            partStart = at;
                        }
                    }
                }
                width += AdvanceWithFallback(ctx, font, JString.Substring(line, partStart, pos), letter, wordSpacing);
            }
        }
        return width;
    }

    /**
     * Width of text measured run by run in the font each character resolves to through
     * {@link FontResolver}, so fallback fonts are accounted for.
     */
    public static float AdvanceWithFallback(LayoutContext ctx, Font f, string s, float letter, float wordSp)
    {
        float width;
        int runStart;
        Font runFont;
        bool hasKana;
        bool runMissing;
        bool keepMissingApart;
        int pos;

        // Fast path: if the requested font can show the whole string, it is measured in one call.
        // An empty string also takes this path.
        if (JString.Length(s) == 0 || ctx.fonts.CanDisplayAll(f, s)) {
            return ctx.measurer.Advance(f, s, letter, wordSp);
        } else {
            width = 0.0F;
            runStart = 0;
            runFont = null;
            // The kana check runs once over the whole string and is passed for every character, so
            // FontAt can pick fonts consistently for the string.
            hasKana = FontResolver.ContainsKana(s);
            runMissing = false;
            // When the font keeps missing glyphs apart, characters it cannot display that still
            // resolve to it are measured in separate runs from the glyphs it has.
            keepMissingApart = ctx.fonts.KeepsMissingApart(f);
            for (pos = 0; pos < JString.Length(s);) {
                int codePoint = JString.CodePointAt(s, pos);
                // The previous run's font is offered as a hint for every character except the
                // first. Advancing by CharCount keeps surrogate pairs together.
                Font charFont = ctx.fonts.FontAt(f, s, pos, pos > runStart ? runFont : null, hasKana || FontResolver.IsKana(codePoint));
                bool missing = keepMissingApart && charFont.Equals(f) && !ctx.fonts.CanDisplay(f, codePoint);
                // A new run starts whenever the resolved font or the missing-glyph state changes.
                // The finished run is measured as one string with its own font.
                if (runFont != null && (!charFont.Equals(runFont) || missing != runMissing)) {
                    width += ctx.measurer.Advance(runFont, JString.Substring(s, runStart, pos), letter, wordSp);
                    runStart = pos;
                }
                runFont = charFont;
                runMissing = missing;
                pos += JCharacter.CharCount(codePoint);
            }
            // The last run is measured after the loop. The string is non-empty here, so runFont is
            // set.
            return width + ctx.measurer.Advance(runFont, JString.Substring(s, runStart), letter, wordSp);
        }
    }

    /// <summary>
    /// Replaces each run of IsWhitespace characters with one space. Leading and trailing runs also
    /// stay as one space each, for example "  a\t\nb " becomes " a b ".
    /// </summary>
    private static string CollapseWhitespace(string text)
    {
        StringBuilder sb = new StringBuilder(JString.Length(text));
        bool inSpace = false;
        for (int idx = 0; idx < JString.Length(text); idx++) {
            char ch = JString.CharAt(text, idx);
            if (IsWhitespace(ch)) {
                if (!inSpace) {
                    sb.Append(' ');
                }
                inSpace = true;
            } else {
                sb.Append(ch);
                inSpace = false;
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Only space, tab, newline, carriage return and form feed count. Other characters, such as
    /// no-break spaces, are treated as word content.
    /// </summary>
    private static bool IsWhitespace(char ch)
    {
        return ch == ' ' || ch == '\t' || ch == '\n' || ch == '\r' || ch == '\f';
    }

    /**
     * Width an inside list marker adds to an intrinsic sum, as reserved by
     * {@link ListMarker#InsideReserve}.
     */
    private static float MarkerReserve(BlockBox block, LayoutContext ctx)
    {
        // Adds a reserve only for text markers that are inside, either by list-style-position or
        // because the marker was forced inside. The marker text is measured in its own style if it
        // has one, otherwise in the block's style, and null text counts as width 0.
        float textWidth;
        float reserve;
        if (!(block.marker is TextBox) || block.style == null || (!block.style.Is_(CSSName.LIST_STYLE_POSITION, IdentValue.INSIDE) && !block.markerForcedInside)) {
            return 0.0F;
        } else {
            TextBox marker = (TextBox) block.marker;
            textWidth = marker.text == null ? 0.0F : ctx.measurer.StringWidth(ctx.fonts.Resolve(marker.style != null ? marker.style : block.style), marker.text);
            reserve = ListMarker.InsideReserve(marker, textWidth, block.style.GetFontSize());
            return reserve;
        }
    }

    /**
     * Max-content / min-content of inline content: the widest line between forced breaks
     * for max-content, the widest unbreakable piece or no-wrap run for min-content.
     */
    private static float InlineContentWidth(Box box, LayoutContext ctx, bool min)
    {
        // In the max pass, lineWidth sums pieces along the current line and widest keeps the
        // widest finished line. In the min pass, widest keeps the widest unbreakable piece. run
        // adds up consecutive no-wrap children, because no line break can fall between them.
        List<Box> children = FlattenAnonymousInlines(box.GetChildren());
        float lineWidth = 0;
        float widest = 0;
        bool lineStart = true;
        // The container's no-wrap setting governs only non-text children. Text children are
        // checked against their own white-space.
        bool noWrap = box.style != null && box.style.IsAny(CSSName.WHITE_SPACE, IdentValue.NOWRAP, IdentValue.PRE);
        float run = 0;
        bool endsWithSpace = false;
        for (int idx = 0; idx < children.Size(); idx++) {
            float width;
            Box child = (Box) children.Get(idx);
            if (child.IsAbsolute()) {
                continue;
            }
            // A forced break ends the current line and any no-wrap run, and the next child starts
            // a fresh line.
            if (child is InlineBox && ((InlineBox) child).forcedBreak) {
                widest = JMath.Max(widest, JMath.Max(lineWidth, run));
                lineWidth = 0;
                run = 0;
                lineStart = true;
                endsWithSpace = false;
                continue;
            }
            if (min && !child.IsFloating()) {
                // For preformatted multi-line text, the first line extends the current run, middle
                // lines stand alone, and the last line begins a new run.
                if (child is TextBox ? (child.style != null && child.style.IsAny(CSSName.WHITE_SPACE, IdentValue.NOWRAP, IdentValue.PRE)) : noWrap) {
                    float[] lines = child is TextBox ? PreformattedLineWidths((TextBox) child, ctx) : null;
                    if (lines != null) {
                        widest = JMath.Max(widest, JMath.Max(run + lines[0], lines[1]));
                        run = lines[2];
                    } else {
                        run += child is TextBox ? TextWidth((TextBox) child, ctx, false, lineStart, EndsLine(children, idx)) : OuterMin(child, ctx);
                    }
                    lineStart = false;
                    continue;
                }
                // Any other in-flow child ends the current no-wrap run, because a break is allowed
                // before it.
                widest = JMath.Max(widest, run);
                run = 0;
            }
            // Floats never break a line in the max pass, so they add to it. In the min pass each
            // float is its own piece.
            if (child.IsFloating()) {
                float floatWidth = min ? OuterMin(child, ctx) : OuterMax(child, ctx);
                if (min) {
                    widest = JMath.Max(widest, floatWidth);
                } else {
                    lineWidth += floatWidth;
                }
            } else if (child is TextBox && !min && IsCollapsibleWhitespace((TextBox) child)) {
                // Whitespace-only text is trimmed at the start of a line, after text that already
                // ended in whitespace, and when nothing visible follows before a break. This keeps
                // spaces from being counted twice or counted at line edges.
                bool trim = lineStart | endsWithSpace || !HasContentAfter(children, idx);
                width = TextWidth((TextBox) child, ctx, false, trim, trim);
                if (width > 0) {
                    endsWithSpace = true;
                }
                lineWidth += width;
            } else if (!min && child is TextBox && PreformattedLineWidths((TextBox) child, ctx) != null) {
                float[] parts = PreformattedLineWidths((TextBox) child, ctx);
                widest = JMath.Max(widest, JMath.Max(lineWidth + parts[0], parts[1]));
                lineWidth = parts[2];
                string content = ((TextBox) child).text;
                endsWithSpace = IsWhitespace(JString.CharAt(content, JString.Length(content) - 1));
                lineStart = false;
            } else {
                string content;
                if (child is TextBox) {
                    // Text is trimmed at its start only at a line start, and at its end only when
                    // EndsLine finds a break or the end of the content next.
                    width = TextWidth((TextBox) child, ctx, min, lineStart, EndsLine(children, idx));
                    content = ((TextBox) child).text;
                    endsWithSpace = content != null && JString.Length(content) > 0 && IsWhitespace(JString.CharAt(content, JString.Length(content) - 1));
                } else {
                    endsWithSpace = false;
                    width = min ? OuterMin(child, ctx) : OuterMax(child, ctx);
                }
                lineStart = false;
                if (min) {
                    widest = JMath.Max(widest, width);
                } else {
                    lineWidth += width;
                }
            }
        }
        // The last line, or the last no-wrap run, is counted after the loop.
        if (!min) {
            return JMath.Max(widest, lineWidth);
        } else {
            return JMath.Max(widest, run);
        }
    }

    /** Flatten anonymous inline boxes (no margins/border/padding) one level into the list. */
    private static List<Box> FlattenAnonymousInlines(List<Box> children)
    {
        bool found = false;
        for (int idx = 0; idx < children.Size(); idx++) {
            if (IsAnonymousInline((Box) children.Get(idx))) {
                found = true;
                break;
            }
        }
        if (!found) {
            return children;
        }
        List<Box> flat = new ArrayList<Box>(children.Size() + 8);
        for (int idx = 0; idx < children.Size(); idx++) {
            Box child = (Box) children.Get(idx);
            if (IsAnonymousInline(child)) {
                flat.AddAll((List<Box>) FlattenAnonymousInlines(child.GetChildren()));
            } else {
                flat.Add(child);
            }
        }
        return flat;
    }

    /// <summary>
    /// Only styled, in-flow InlineBoxes with zero horizontal margins, padding and borders that
    /// contain a forced break are flattened. InlineContentWidth checks only direct children for
    /// forced breaks, so a break nested inside one of these boxes is seen only after flattening.
    /// </summary>
    private static bool IsAnonymousInline(Box box)
    {
        if (!(box is InlineBox) || ((InlineBox) box).forcedBreak || box.IsAbsolute() || box.IsFloating() || box.style == null) {
            return false;
        }
        ComputedStyle style = box.style;
        if (!(style.Length(CSSName.MARGIN_LEFT, 0.0F, 0.0F) == 0.0F && style.Length(CSSName.MARGIN_RIGHT, 0.0F, 0.0F) == 0.0F && style.Length(CSSName.PADDING_LEFT, 0.0F, 0.0F) == 0.0F && style.Length(CSSName.PADDING_RIGHT, 0.0F, 0.0F) == 0.0F && BlockLayout.BorderWidthOf(style, CSSName.BORDER_LEFT_STYLE) == 0.0F && BlockLayout.BorderWidthOf(style, CSSName.BORDER_RIGHT_STYLE) == 0.0F)) {
            return false;
        }
        return ContainsForcedBreak(box);
    }

    /// <summary>
    /// Searches only through in-flow inline boxes. Floats, absolutes and non-inline children are
    /// not searched, and null children give false.
    /// </summary>
    private static bool ContainsForcedBreak(Box box)
    {
        List<Box> children = box.GetChildren();
        if (children == null) {
            return false;
        }
        for (int idx = 0; idx < children.Size(); idx++) {
            Box child = (Box) children.Get(idx);
            if (child is InlineBox && (((InlineBox) child).forcedBreak || (!child.IsAbsolute() && !child.IsFloating() && ContainsForcedBreak(child)))) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// For preserved text that contains a newline, returns the widths of the first line, the widest
    /// middle line and the last line. Otherwise it returns null. Example: "ab\ncdefg\nh" gives
    /// [w("ab"), w("cdefg"), w("h")], and with a single newline the middle value is 0.
    /// </summary>
    private static float[] PreformattedLineWidths(TextBox box, LayoutContext ctx)
    {
        string text = box.text;
        if (text == null || JString.IndexOf(text, '\n') < 0 || box.style == null || !box.style.IsAny(CSSName.WHITE_SPACE, IdentValue.PRE, IdentValue.PRE_WRAP, IdentValue.PRE_LINE)) {
            return null;
        }
        ComputedStyle style = box.style;
        Font font = ctx.fonts.Resolve(style);
        float letter = style.Length(CSSName.LETTER_SPACING, 0.0F, 0.0F);
        float wordSpacing = style.Length(CSSName.WORD_SPACING, 0.0F, 0.0F);
        string transformed = InlineLayout.StripSoftHyphens(InlineLayout.ApplyTextTransform(text, InlineLayout.TextTransform(style)));
        int first = JString.IndexOf(transformed, '\n');
        int last = JString.LastIndexOf(transformed, '\n');
        float middle = 0;
        int lineStart = first + 1;
        for (int idx = lineStart; idx <= last; idx++) {
            if (JString.CharAt(transformed, idx) == '\n') {
                middle = JMath.Max(middle, AdvanceWithFallback(ctx, font, JString.Substring(transformed, lineStart, idx), letter, wordSpacing));
                lineStart = idx + 1;
            }
        }
        return new float[] {
            AdvanceWithFallback(ctx, font, JString.Substring(transformed, 0, first), letter, wordSpacing),
            middle,
            AdvanceWithFallback(ctx, font, JString.Substring(transformed, last + 1), letter, wordSpacing)
        };
    }

    /// <summary>
    /// Text with preserved white-space is never collapsible. Null text, empty text and text made
    /// only of IsWhitespace characters are.
    /// </summary>
    private static bool IsCollapsibleWhitespace(TextBox box)
    {
        if (box.style != null && box.style.IsAny(CSSName.WHITE_SPACE, IdentValue.PRE, IdentValue.PRE_WRAP, IdentValue.PRE_LINE)) {
            return false;
        }
        string text = box.text;
        if (text == null) {
            return true;
        }
        for (int idx = 0; idx < JString.Length(text); idx++) {
            if (!IsWhitespace(JString.CharAt(text, idx))) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Skips floats and absolutes. Returns false at a forced break or at the end of the list, and
    /// true at the first non-text box or text with visible content.
    /// </summary>
    private static bool HasContentAfter(List<Box> children, int index)
    {
        for (int idx = index + 1; idx < children.Size(); idx++) {
            Box child = (Box) children.Get(idx);
            if (child.IsAbsolute() || child.IsFloating()) {
                continue;
            }
            if (child is InlineBox && ((InlineBox) child).forcedBreak) {
                return false;
            }
            if (!(child is TextBox) || !IsCollapsibleWhitespace((TextBox) child)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Looks only at the next non-absolute sibling, which may be a float. True when that sibling is
    /// a forced break or when no such sibling exists.
    /// </summary>
    private static bool EndsLine(List<Box> children, int index)
    {
        for (int idx = index + 1; idx < children.Size(); idx++) {
            Box child = (Box) children.Get(idx);
            if (!child.IsAbsolute()) {
                return child is InlineBox && ((InlineBox) child).forcedBreak;
            }
        }
        return true;
    }

    /** Max-content / min-content of a flex container: item sum plus gaps without wrapping, else the widest item. */
    private static float FlexWidth(BlockBox block, LayoutContext ctx, bool min)
    {
        // Wrapping is on only for wrap and wrap-reverse. Any other value counts as a single line,
        // where items sit side by side.
        bool noWrap = !block.style.IsAny(CSSName.FLEX_WRAP, IdentValue.WRAP, IdentValue.WRAP_REVERSE);
        string direction = block.style.Keyword(CSSName.FLEX_DIRECTION);
        // Only the column directions count as the other direction.
        bool otherDirection = JString.Equals(direction, IdentValue.COLUMN) || JString.Equals(direction, IdentValue.COLUMN_REVERSE);
        float gap = block.style.Length(CSSName.COLUMN_GAP, 0.0F, 0.0F);
        float sum = 0;
        float widest = 0;
        int count = 0;
        for (int idx = 0; idx < block.children.Size(); idx++) {
            Box child = (Box) block.children.Get(idx);
            if (!child.IsAbsolute()) {
                float width = min ? OuterMin(child, ctx) : OuterMax(child, ctx);
                sum += width;
                widest = JMath.Max(widest, width);
                count++;
            }
        }
        if (noWrap) {
            // Only the min pass of a non-wrapping column container takes the widest item.
            // Otherwise all items add up, plus a gap between each pair. Example: items 50, 80 and
            // 40 with gap 10 give 190 on one line, and 80 when wrapping.
            if (min & otherDirection) {
                return widest;
            } else {
                return sum + (count > 1 ? gap * (count - 1) : 0);
            }
        } else {
            return widest;
        }
    }

    /// <summary>
    /// Grid containers delegate wholly to GridLayout.
    /// </summary>
    private static float GridWidth(BlockBox block, LayoutContext ctx, bool min)
    {
        return GridLayout.IntrinsicWidth(block, ctx, min);
    }

    /// <summary>
    /// Table containers delegate wholly to TableLayout. ContentWidth also calls this with min set
    /// to enforce a table's minimum in the max pass.
    /// </summary>
    private static float TableWidth(BlockBox block, LayoutContext ctx, bool min)
    {
        return TableLayout.IntrinsicWidth(block, ctx, min);
    }
}
}
