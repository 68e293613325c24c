/*
 * Lays out a block's inline content in vertical writing modes. Children are walked in document
 * order, text is split into glyphs, and glyphs collect into pending units that cannot be broken.
 * Each unit either joins the current column or starts a new one when it would pass wrapLimit.
 * ApplyBidi then merges neighbouring rotated glyphs into runs and reorders them by bidi level.
 * Layout sizes the columns, places them left-to-right or right-to-left, applies block-direction
 * alignment and mirrors positions for sideways-lr. The static helpers run a fresh layout to answer
 * sizing questions. Layout resets all per-run state, so one instance can be reused.
 */
using RallaLix.Awt;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Java.Lang;
using RallaLix.Java.Text;
using RallaLix.Java.Util;
using JString = RallaLix.Java.Lang.JString;

namespace RallaLix.Engine.Html.Engine.Layout;

public sealed partial class VerticalTextLayout
{
    /// <summary>
    /// Output of Layout: every placed glyph, in column order and then in visual order within each
    /// column, with final x, y and cellWidth.
    /// </summary>
    public readonly RallaLix.Java.Util.List<VerticalGlyph> glyphs = new RallaLix.Java.Util.ArrayList<VerticalGlyph>();

    /// <summary>
    /// Created on the first atomic inline and then reused for every later atom.
    /// </summary>
    private BlockLayout? blockLayout;

    /// <summary>
    /// Default inline-direction width of a column, taken from the line height and never below 1; a
    /// column only gets wider when an atom's margin width is larger.
    /// </summary>
    public float columnThickness;

    /// <summary>
    /// TOP, CENTER and BOTTOM match the values returned by Alignment.
    /// </summary>
    public const int TOP = 0;

    public const int CENTER = 1;

    public const int BOTTOM = 2;

    /// <summary>
    /// Width that atomic inlines are laid out against; it falls back to the viewport width when
    /// Layout gets no positive content width.
    /// </summary>
    private float containerWidth;

    /// <summary>
    /// After Layout, the length of the longest column, measured after bidi merging.
    /// </summary>
    public float height;

    /// <summary>
    /// Column length limit for wrapping; zero or any negative value turns wrapping off, so
    /// everything stays in one column unless there is a forced break.
    /// </summary>
    public float wrapLimit = -1;

    public int columnsUsed;

    public float columnsWidth;

    private readonly LayoutContext context;

    private readonly bool upright;

    private readonly bool sideways;

    private readonly bool sidewaysLR;

    /// <summary>
    /// Running length of currentColumn, including any space that has been placed in it.
    /// </summary>
    private float columnLength;

    private RallaLix.Java.Util.List<VerticalGlyph> currentColumn = new RallaLix.Java.Util.ArrayList<VerticalGlyph>();

    /// <summary>
    /// Glyphs between two break opportunities; they are placed together by FlushPending, so a wrap
    /// never splits them.
    /// </summary>
    private readonly RallaLix.Java.Util.List<VerticalGlyph> pendingGlyphs = new RallaLix.Java.Util.ArrayList<VerticalGlyph>();

    private float pendingAdvance;

    /// <summary>
    /// A space is held here, not placed, so that it can be dropped when it would fall at the start
    /// of a column.
    /// </summary>
    private float pendingSpaceAdvance;

    private VerticalGlyph? pendingSpace;

    /// <summary>
    /// columns and columnLengths are parallel lists: EndColumn appends to both, and ApplyBidi
    /// rewrites both at the same index.
    /// </summary>
    private readonly RallaLix.Java.Util.List<RallaLix.Java.Util.List<VerticalGlyph>> columns = new RallaLix.Java.Util.ArrayList<RallaLix.Java.Util.List<VerticalGlyph>>();

    /// <summary>
    /// Previous code point, used for the break-opportunity test; zero means there is nothing to
    /// test against, so the next character never forces a flush.
    /// </summary>
    private int lastCodePoint;

    /// <summary>
    /// Text in logical order, kept for the bidi analysis; each glyph's logical field is its start
    /// index here, and atoms and combined runs take one U+FFFC character each.
    /// </summary>
    private readonly StringBuilder logicalText = new StringBuilder();

    private readonly RallaLix.Java.Util.List<float?> columnLengths = new RallaLix.Java.Util.ArrayList<float?>();

    public VerticalTextLayout(LayoutContext ctx, BlockBox box)
    {
        context = ctx;
        upright = WritingMode.IsUpright(box.style);
        sideways = WritingMode.IsSideways(box.style);
        sidewaysLR = WritingMode.IsSidewaysLR(box.style);
        // A line height below 1, including zero, still gives a column thickness of 1.
        columnThickness = JMath.Max(1, box.style.LineHeight());
    }

    /// <summary>
    /// Returns {min-content, max-content} block lengths; the first pass has no wrapping, so height
    /// is the length of the longest unbroken column.
    /// </summary>
    public static float[] InlineContentSizes(LayoutContext ctx, BlockBox box)
    {
        VerticalTextLayout layout = new VerticalTextLayout(ctx, box);
        layout.Layout(box, 0, -1);
        float unwrapped = layout.height;
        // A tiny positive limit makes FlushPending wrap before every unit that is not the first in
        // its column, so the second height is the longest single unit.
        layout.wrapLimit = 0.001f;
        layout.Layout(box, 0, -1);
        return new float[] { layout.height, unwrapped };
    }

    /// <summary>
    /// A limit of zero or less gives no wrapping, so the count then depends only on forced breaks.
    /// </summary>
    public static int WrappedColumns(LayoutContext ctx, BlockBox box, float limit)
    {
        VerticalTextLayout layout = new VerticalTextLayout(ctx, box) { wrapLimit = limit };
        layout.Layout(box, 0, -1);
        return layout.columnsUsed;
    }

    public static float ColumnsWidth(LayoutContext ctx, BlockBox box, float limit)
    {
        VerticalTextLayout layout = new VerticalTextLayout(ctx, box) { wrapLimit = limit };
        layout.Layout(box, 0, -1);
        return layout.columnsWidth;
    }

    /// <summary>
    /// Works out the column length limit for wrapping, or returns -1 when wrapping should not
    /// happen.
    /// </summary>
    public static float AvailableInline(LayoutContext ctx, BlockBox box)
    {
        ComputedStyle style = box.style;
        // A style match against either of two keywords turns wrapping off.
        if (style.IsAny(baa.bgq.aMt(), new[] { baa.bgq.amC(), baa.bgq.aMU() })) return -1;
        // A positive limit already set on the box takes priority over anything the style gives.
        if (box.verticalWrapLimit > 0) return box.verticalWrapLimit;
        float available = ctx.viewportHeight;
        CssValue size = style.Get(baa.bgq.jx());
        // Only a definite size that is not percentage-based is used, because it is resolved
        // against a zero basis.
        if (ComputedStyle.IsDefinite(size) && !ComputedStyle.IsPercentageBased(size))
        {
            available = ComputedStyle.Resolve(size, 0, 0);
            // When this style property has this value, two lengths and two border widths are taken
            // off the resolved size.
            if (style.Is_(baa.bgq.aLZ(), baa.bgq.aJf()))
                available -= style.Length(baa.bgq.aLu(), 0, 0) + style.Length(baa.bgq.aLV(), 0, 0) + BorderWidth(style, baa.bgq.Mm()) + BorderWidth(style, baa.bgq.Mn());
        }
        else
        {
            // With no usable size, a definite non-percentage maximum can only shrink the
            // viewport-based limit.
            CssValue maxSize = style.Get(baa.bgq.alD());
            if (ComputedStyle.IsDefinite(maxSize) && !ComputedStyle.IsPercentageBased(maxSize))
                available = JMath.Min(available, ComputedStyle.Resolve(maxSize, 0, 0));
        }

        // The negated test also catches NaN; a small positive value such as 0.4 is raised to 1.
        if (!(available > 0)) return -1;
        return JMath.Max(1, available);
    }

    /// <summary>
    /// Builds the border width property name from a prefix, the side and a suffix; it gives 0 when
    /// the side's style property matches either of two keywords.
    /// </summary>
    private static float BorderWidth(ComputedStyle style, string side)
    {
        if (!style.IsAny(baa.bgq.aho() + side + baa.bgq.ahP(), new[] { baa.bgq.jB(), baa.bgq.KM() })) return style.Length(baa.bgq.aho() + side + baa.bgq.ajT(), 0, 0);
        return 0;
    }

    /// <summary>
    /// A block with no wrap limit (-1) is measured as unwrapped columns.
    /// </summary>
    public static float BlockSize(LayoutContext ctx, BlockBox box) => ColumnsWidth(ctx, box, AvailableInline(ctx, box));

    /// <summary>
    /// Passing -1 for availableHeight makes the longest column set the alignment extent.
    /// </summary>
    public void Layout(BlockBox box, float contentWidth, float availableHeight)
    {
        columnLength = 0;
        containerWidth = contentWidth > 0 ? contentWidth : context.viewportWidth;
        currentColumn = new ArrayList<VerticalGlyph>();
        pendingGlyphs.Clear();
        pendingAdvance = 0;
        pendingSpaceAdvance = 0;
        pendingSpace = null;
        glyphs.Clear();
        columns.Clear();
        columnLengths.Clear();
        logicalText.SetLength(0);
        lastCodePoint = 0;
        // Glyphs are gathered, the last pending unit is flushed, and the last column is closed, in
        // that order; without the final flush, trailing text would be lost.
        LayoutChildren(box);
        FlushPending();
        EndColumn();
        // A trailing empty column, for example one left by a forced break at the end, is dropped,
        // but at least one column is always kept.
        if (columns.Size() > 1 && columns.Get(columns.Size() - 1).IsEmpty())
        {
            columns.Remove(columns.Size() - 1);
            columnLengths.Remove(columnLengths.Size() - 1);
        }

        columnsUsed = columns.Size();
        bool rtl = box.style.Is_(baa.bgq.aHf(), baa.bgq.aHG());
        // Bidi merging changes the glyph runs and recomputes column lengths, so it has to run
        // before height and widths are measured.
        ApplyBidi(rtl);
        float longest = 0;
        for (int column = 0; column < columnLengths.Size(); column++)
        {
            float previous = longest;
            longest = JMath.Max(previous, columnLengths.Get(column).Value);
        }

        height = longest;
        // Example: columns of 150 and 200 with availableHeight -1 give an extent of 200.
        float extent = JMath.Max(longest, availableHeight);
        bool rightToLeftColumns = WritingMode.IsVerticalRL(box.style);
        int alignment = Alignment(box.style);
        bool bottom = alignment == 2;
        bool center = alignment == 1;
        // Each column is as wide as columnThickness or its widest atom; for instance, thickness 20
        // and an atom margin width of 30 give 30.
        float[] widths = new float[columns.Size()];
        float totalWidth = 0;
        for (int column = 0; column < columns.Size(); column++)
        {
            widths[column] = columnThickness;
            foreach (VerticalGlyph glyph in columns.Get(column))
            {
                if (glyph.atom != null)
                    widths[column] = JMath.Max(widths[column], glyph.atom.MarginWidth());
            }

            totalWidth += widths[column];
        }

        columnsWidth = totalWidth;
        float offset = 0;
        for (int column = 0; column < columns.Size(); column++)
        {
            // For right-to-left columns, x counts back from the right edge of max(contentWidth,
            // totalWidth); with widths [20, 30] and contentWidth 100, the columns sit at 80 and
            // 50.
            float x = rightToLeftColumns ? JMath.Max(contentWidth, totalWidth) - offset - widths[column] : offset;
            offset += widths[column];
            // Slack is the unused part of the extent; with extent 200 and a column of 150,
            // centering shifts the column by 25 and bottom alignment by 50.
            float slack = extent - columnLengths.Get(column).Value;
            float shift = center ? slack / 2f : bottom ? slack : 0;
            RallaLix.Java.Util.List<VerticalGlyph> columnGlyphs = columns.Get(column);
            for (int index = 0; index < columnGlyphs.Size(); index++)
            {
                VerticalGlyph glyph = columnGlyphs.Get(index);
                glyph.x = x;
                glyph.cellWidth = widths[column];
                glyph.y += shift;
                // sideways-lr mirrors each glyph inside the extent after the shift, so the
                // alignment flips physically; PhysicalAlignment reports this same flip.
                if (sidewaysLR)
                {
                    glyph.y = extent - glyph.y - glyph.advance;
                    glyph.counterClockwise = glyph.rotated;
                }

                // Atoms are centred across the column width and moved to absolute coordinates from
                // the block's origin, with their own margins taken off.
                if (glyph.atom != null)
                    glyph.atom.Translate(box.x + x + (widths[column] - glyph.atom.MarginWidth()) / 2f - glyph.atom.MarginLeft(), box.y + glyph.y - glyph.atom.MarginTop());
                glyphs.Add(glyph);
            }
        }
    }

    /// <summary>
    /// An atom is its own unit: pending text is flushed before it, and the atom is flushed at once.
    /// </summary>
    private void AddAtomic(Box atom)
    {
        FlushPending();
        // Clearing the previous code point means the text that follows is not tested for a break
        // against the atom.
        lastCodePoint = 0;
        blockLayout ??= new BlockLayout(context);
        blockLayout.LayoutAtomicInline(atom, containerWidth, -1);
        ComputedStyle style = atom.style;
        VerticalGlyph glyph = new VerticalGlyph(baa.bgq.apW(), context.fonts.Resolve(style), style.Color(baa.bgq.qf()), false);
        glyph.atom = atom;
        glyph.logical = logicalText.Length();
        // The placeholder character keeps logical indexes in step with the glyphs for bidi.
        logicalText.Append('\uFFFC');
        glyph.advance = atom.MarginHeight();
        pendingGlyphs.Add(glyph);
        pendingAdvance += glyph.advance;
        FlushPending();
    }

    /// <summary>
    /// Maps the block-direction alignment keyword to 0, 1 or 2; a fixed prefix is removed first
    /// when present.
    /// </summary>
    public static int Alignment(ComputedStyle s)
    {
        string align = s.Keyword(baa.bgq.aHA());
        if (JString.StartsWith(align, baa.bgq.aJV())) align = JString.Substring(align, JString.Length(baa.bgq.aJV()));
        bool rtl = s.Is_(baa.bgq.aHf(), baa.bgq.aHG());
        if (JString.Equals(align, baa.bgq.Lf())) return 1;
        // Returns 2 for one keyword, for a second keyword only when the direction is not
        // right-to-left, and for either of two other keywords only when it is right-to-left;
        // anything else gives 0.
        if (!JString.Equals(align, baa.bgq.Lg())) if (!JString.Equals(align, baa.bgq.KU()) || rtl) if (!((JString.Equals(align, baa.bgq.Ku()) || JString.Equals(align, baa.bgq.aHg())) & rtl)) return 0;

        return 2;
    }

    public static int PhysicalAlignment(ComputedStyle s)
    {
        int alignment = Alignment(s);
        // Under sideways-lr, 0 and 2 swap and 1 is unchanged, matching the mirroring done in
        // Layout.
        return WritingMode.IsSidewaysLR(s) ? 2 - alignment : alignment;
    }

    /// <summary>
    /// When the text is empty or fully left-to-right, every glyph is given level 0 and no
    /// reordering happens.
    /// </summary>
    private void ApplyBidi(bool rtl)
    {
        Bidi? bidi = logicalText.Length() == 0 ? null : new Bidi(logicalText.ToString(), rtl ? Bidi.DIRECTION_RIGHT_TO_LEFT : Bidi.DIRECTION_LEFT_TO_RIGHT);
        bool mixed = bidi != null && !bidi.IsLeftToRight();
        for (int column = 0; column < columns.Size(); column++)
        {
            RallaLix.Java.Util.List<VerticalGlyph> source = columns.Get(column);
            RallaLix.Java.Util.List<VerticalGlyph> runs = new ArrayList<VerticalGlyph>(source.Size());
            RallaLix.Java.Util.List<int?> levels = new ArrayList<int?>(source.Size());
            for (int start = 0; start < source.Size();)
            {
                VerticalGlyph first = source.Get(start);
                int level = LevelOf(bidi, mixed, first);
                int end = start + 1;
                // Only mergeable glyphs with the same font, colour and level are joined, so a
                // glyph that cannot be merged always stays as its own run.
                if (IsMergeable(first))
                    while (end < source.Size() && IsMergeable(source.Get(end)) && source.Get(end).font.Equals(first.font) && Objects.Equals(source.Get(end).color, first.color) && LevelOf(bidi, mixed, source.Get(end)) == level)
                        end++;
                VerticalGlyph run = first;
                if (end > start + 1)
                {
                    StringBuilder text = new StringBuilder();
                    for (int index = start; index < end; index++)
                        text.Append(source.Get(index).ch);
                    // A merged run is measured as one string at its direction, which can differ
                    // from the sum of the advances of its glyphs.
                    run = new VerticalGlyph(text.ToString(), first.font, first.color, true);
                    run.cellWidth = first.cellWidth;
                    run.logical = first.logical;
                    run.advance = context.measurer.StringWidth(first.font, run.ch, (level & 1) == 1);
                }

                // An odd bidi level means right-to-left.
                run.rtl = (level & 1) == 1;
                runs.Add(run);
                levels.Add(level);
                start = end;
            }

            if (mixed) ReorderRuns(runs, levels);
            float length = 0;
            for (int index = 0; index < runs.Size(); index++)
            {
                // y values set by FlushPending are replaced here, and columnLengths is updated to
                // match the new run advances.
                runs.Get(index).y = length;
                length += runs.Get(index).advance;
            }

            columns.Set(column, runs);
            columnLengths.Set(column, length);
        }
    }

    /// <summary>
    /// Glyphs with a negative logical index are treated as level 0.
    /// </summary>
    private static int LevelOf(Bidi? bidi, bool mixed, VerticalGlyph glyph) => !mixed || glyph.logical < 0 ? 0 : bidi!.GetLevelAt(glyph.logical);

    /// <summary>
    /// Excludes upright, combined, letter-spaced and vertical-alternate glyphs, as well as glyphs
    /// whose text is the same string used for space glyphs.
    /// </summary>
    private static bool IsMergeable(VerticalGlyph glyph) => glyph.rotated && !glyph.combined && glyph.verticalGlyph < 0 && !glyph.spaced && !JString.Equals(glyph.ch, baa.bgq.ba());

    /// <summary>
    /// Runs from the highest level down to the lowest odd level, reversing each maximal stretch at
    /// or above that level. With levels [0,1,1,2] and runs a,b,c,d, the order becomes a,d,c,b. When
    /// there is no odd level the loop does not run.
    /// </summary>
    private static void ReorderRuns(RallaLix.Java.Util.List<VerticalGlyph> runs, RallaLix.Java.Util.List<int?> levels)
    {
        int highest = 0;
        int lowestOdd = int.MaxValue;
        foreach (int? entry in levels)
        {
            int level = entry.Value;
            highest = JMath.Max(highest, level);
            if ((level & 1) == 1) lowestOdd = JMath.Min(lowestOdd, level);
        }

        for (int level = highest; level >= lowestOdd; level--)
        for (int start = 0; start < runs.Size();)
        {
            if (levels.Get(start).Value < level)
            {
                start++;
                continue;
            }

            int end = start;
            while (end < runs.Size() && levels.Get(end).Value >= level) end++;
            Collections.Reverse(runs.SubList(start, end));
            // Levels are reversed together with the runs so that each run keeps its own level for
            // the lower passes.
            Collections.Reverse(levels.SubList(start, end));
            start = end;
        }
    }

    /// <summary>
    /// An empty column is still recorded, which is how consecutive forced breaks produce empty
    /// columns.
    /// </summary>
    private void EndColumn()
    {
        columns.Add(currentColumn);
        columnLengths.Add(columnLength);
        // A new list is used so the recorded column is never changed afterwards.
        currentColumn = new ArrayList<VerticalGlyph>();
        columnLength = 0;
    }

    private void LayoutChildren(Box parent)
    {
        RallaLix.Java.Util.List<Box> children = parent.GetChildren();
        for (int index = 0; index < children.Size(); index++)
        {
            Box child = children.Get(index);
            // Absolutely positioned and floating children take no part in column flow; child types
            // other than those tested below are skipped.
            if (child.IsAbsolute() || child.IsFloating()) continue;
            if (child is TextBox) LayoutText((TextBox)child);
            else if (child is InlineBox)
            {
                InlineBox inline = (InlineBox)child;
                if (inline.forcedBreak)
                {
                    FlushPending();
                    // A space waiting before the break is thrown away so that it cannot start the
                    // next column.
                    pendingSpaceAdvance = 0;
                    pendingSpace = null;
                    EndColumn();
                    lastCodePoint = 0;
                    // The paragraph separator ends the bidi paragraph in the logical text; no
                    // glyph points at it.
                    logicalText.Append('\u2029');
                }
                else if (inline.style != null && inline.style.Is_(baa.bgq.apw(), baa.bgq.aHW()))
                    AddCombined(inline);
                else
                    LayoutChildren(inline);
            }
            else if (child is ReplacedBox || child.IsAtomicInline()) AddAtomic(child);
        }
    }

    /// <summary>
    /// Turns the whole text of an inline into one upright glyph that is never merged, one em long.
    /// </summary>
    private void AddCombined(InlineBox inline)
    {
        StringBuilder collected = new StringBuilder();
        CollectText(inline, collected);
        string text = JString.Trim(CollapseWhitespace(collected.ToString()));
        if (JString.IsEmpty(text)) return;
        ComputedStyle style = inline.style;
        RallaLix.Awt.Font font = context.fonts.Resolve(style);
        // The run is tested for a break against the previous character as if it were code point
        // 0x4E00, and the next character is tested against 0x4E00 as well.
        if (lastCodePoint != 0 && InlineLayout.BreakBetween(lastCodePoint, 0x4E00)) FlushPending();
        lastCodePoint = 0x4E00;
        VerticalGlyph glyph = new VerticalGlyph(text, font, style.Color(baa.bgq.qf()), false);
        glyph.combined = true;
        glyph.logical = logicalText.Length();
        logicalText.Append('\uFFFC');
        glyph.x = 0;
        glyph.cellWidth = columnThickness;
        // The advance is the font size, whatever the length of the text.
        glyph.advance = font.GetSize2D();
        pendingGlyphs.Add(glyph);
        // No flush follows, so the run can share a unit with text that follows it when no break
        // opportunity lies between them.
        pendingAdvance += glyph.advance;
    }

    private static void CollectText(Box parent, StringBuilder text)
    {
        foreach (Box child in parent.GetChildren())
            if (child is TextBox)
            {
                string? visible = VisibleText((TextBox)child);
                if (visible != null) text.Append(visible);
            }
            else if (child is InlineBox && !((InlineBox)child).forcedBreak) CollectText(child, text);
    }

    /// <summary>
    /// Returns null for a missing style or text, invisible text, or text that becomes empty after
    /// transforming, stripping soft hyphens, collapsing and trimming.
    /// </summary>
    private static string? VisibleText(TextBox textBox)
    {
        ComputedStyle style = textBox.style;
        if (style == null || textBox.text == null || !style.IsVisible()) return null;
        string text = JString.Trim(CollapseWhitespace(InlineLayout.StripSoftHyphens(InlineLayout.ApplyTextTransform(textBox.text, InlineLayout.TextTransform(style)))));
        return JString.Length(text) != 0 ? text : null;
    }

    private void LayoutText(TextBox textBox)
    {
        // VisibleText only serves as a test here; the text laid out is not trimmed, so single
        // leading and trailing spaces still become space glyphs.
        if (VisibleText(textBox) == null) return;
        ComputedStyle style = textBox.style;
        string text = CollapseWhitespace(InlineLayout.StripSoftHyphens(InlineLayout.ApplyTextTransform(textBox.text, InlineLayout.TextTransform(style))));
        RallaLix.Awt.Font font = context.fonts.Resolve(style);
        RallaLix.Awt.Color color = style.Color(baa.bgq.qf());
        float spacing = style.Length(baa.bgq.aHr(), 0, 0);
        int position = 0;
        int length = JString.Length(text);
        while (position < length)
        {
            int codePoint = JString.CodePointAt(text, position);
            int count = JCharacter.CharCount(codePoint);
            string ch = JString.Substring(text, position, position + count);
            position += count;
            // A space ends the current unit and is only held back; it is placed by the next flush
            // that has glyphs. Several spaces with no glyph between them leave only the last one
            // pending, but each still adds a character to logicalText.
            if (codePoint == 32)
            {
                lastCodePoint = 0;
                FlushPending();
                bool rotated = sideways || !upright && WritingMode.RotatesUnderMixed(32);
                pendingSpace = new VerticalGlyph(baa.bgq.ba(), font, color, rotated);
                pendingSpaceAdvance = (rotated ? context.measurer.StringWidth(font, baa.bgq.ba()) : UprightAdvance(pendingSpace, font, FontResolver.GlyphOf(font, baa.bgq.ba()))) + spacing;
                pendingSpace.cellWidth = columnThickness;
                pendingSpace.advance = pendingSpaceAdvance;
                pendingSpace.logical = logicalText.Length();
                pendingSpace.spaced = spacing != 0;
                logicalText.Append(' ');
            }
            else
            {
                if (lastCodePoint != 0 && InlineLayout.BreakBetween(lastCodePoint, codePoint)) FlushPending();
                lastCodePoint = codePoint;
                // Glyphs are rotated in sideways modes, and in mixed orientation only for code
                // points that rotate; otherwise they stay upright.
                bool rotated = sideways || !upright && WritingMode.RotatesUnderMixed(codePoint);
                RallaLix.Awt.Font glyphFont = context.fonts.FallbackFor(font, codePoint);
                VerticalGlyph glyph = new VerticalGlyph(ch, glyphFont, color, rotated);
                glyph.logical = logicalText.Length();
                glyph.spaced = spacing != 0;
                logicalText.Append(ch);
                float advance;
                if (rotated) advance = context.measurer.StringWidth(glyphFont, ch);
                else
                {
                    if (glyphFont is FeatureFont)
                    {
                        int vertical = ((FeatureFont)glyphFont).VerticalGlyph(ch);
                        // A vertical alternate is used only when the font has one that differs
                        // from the default glyph.
                        glyph.verticalGlyph = vertical >= 0 && vertical != FontResolver.GlyphOf(glyphFont, ch) ? vertical : -1;
                    }
                    else
                        glyph.verticalGlyph = context.fonts.VerticalGlyph(glyphFont, codePoint);

                    advance = UprightAdvance(glyph, glyphFont, glyph.verticalGlyph >= 0 ? glyph.verticalGlyph : FontResolver.GlyphOf(glyphFont, ch));
                }

                advance += spacing;
                // An advance of zero or less is replaced by half the column thickness, for example
                // 10 for a thickness of 20, so every glyph takes up length.
                if (advance <= 0) advance = columnThickness * 0.5f;
                glyph.x = 0;
                glyph.cellWidth = columnThickness;
                glyph.advance = advance;
                pendingGlyphs.Add(glyph);
                pendingAdvance += advance;
            }
        }
    }

    /// <summary>
    /// Returns the upright advance and sets the glyph's origin as a side effect; without font
    /// metrics it uses rounded ascent plus rounded descent, for example ascent 11.6 and descent 3.2
    /// give 15 with origin 12.
    /// </summary>
    private float UprightAdvance(VerticalGlyph glyph, RallaLix.Awt.Font font, int glyphId)
    {
        float[]? metrics = context.fonts.UprightMetrics(font, glyphId);
        if (metrics != null)
        {
            glyph.origin = metrics[1];
            return metrics[0];
        }

        float ascent = JMath.Round(context.measurer.Ascent(font));
        glyph.origin = ascent;
        return ascent + JMath.Round(context.measurer.Descent(font));
    }

    /// <summary>
    /// Places the whole pending unit in the current column, wrapping first when needed; a flush
    /// with no pending glyphs changes nothing, not even a pending space.
    /// </summary>
    private void FlushPending()
    {
        if (pendingGlyphs.IsEmpty()) return;
        // A space is never placed at the start of a column.
        float space = currentColumn.IsEmpty() ? 0f : pendingSpaceAdvance;
        // The wrap test allows 0.01 of tolerance and never wraps an empty column, so a unit longer
        // than the limit overflows its own column. Example: limit 100, length 90, space 5 and unit
        // 10 make 105, which wraps.
        if (wrapLimit > 0 && !currentColumn.IsEmpty() && columnLength + space + pendingAdvance > wrapLimit + 0.01f)
        {
            EndColumn();
            space = 0;
        }

        if (space > 0 && pendingSpace != null)
        {
            pendingSpace.y = columnLength;
            currentColumn.Add(pendingSpace);
        }

        columnLength += space;
        for (int index = 0; index < pendingGlyphs.Size(); index++)
        {
            VerticalGlyph glyph = pendingGlyphs.Get(index);
            glyph.y = columnLength;
            currentColumn.Add(glyph);
            columnLength += glyph.advance;
        }

        pendingGlyphs.Clear();
        pendingAdvance = 0;
        pendingSpaceAdvance = 0;
        pendingSpace = null;
    }

    /// <summary>
    /// Turns each run of space, tab, line feed, carriage return or form feed into one space;
    /// nothing is trimmed.
    /// </summary>
    private static string CollapseWhitespace(string text)
    {
        StringBuilder result = new StringBuilder(JString.Length(text));
        bool inWhitespace = false;
        for (int index = 0; index < JString.Length(text); index++)
        {
            char ch = JString.CharAt(text, index);
            if (ch == ' ' || ch == '\t' || ch == '\n' || ch == '\r' || ch == 12)
            {
                if (!inWhitespace) result.Append(' ');
                inWhitespace = true;
            }
            else
            {
                result.Append(ch);
                inWhitespace = false;
            }
        }

        return result.ToString();
    }
}
