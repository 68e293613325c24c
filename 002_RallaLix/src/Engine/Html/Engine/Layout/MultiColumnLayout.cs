/*
 * Splits the content of a block with column-count or column-width into side-by-side columns after
 * it has been laid out once. Layout first runs the ordinary block layout at the narrower column
 * width. CollectAtoms then flattens the result into unbreakable pieces, either line boxes or whole
 * child boxes. CountColumns greedily assigns each piece a column index for a trial height, and a
 * binary search picks the smallest height that still fits the column count. AdjustAtoms shifts
 * each piece sideways and upwards into its column, and column rules are stored on the box for
 * painting. When the layout context supplies page heights for the box, LayoutResolved spreads the
 * columns across those pages instead and records where each page break falls.
 */
using System.Linq;
using RallaLix.Awt;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Paint;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

#nullable disable

namespace RallaLix.Engine.Html.Engine.Layout
{
    public sealed class MultiColumnLayout
    {
        /// <summary>The properties the column flow reads.</summary>
        private static class CssProperty
        {
            public const string BOX_SIZING = "box-sizing";
            public const string COLUMN_COUNT = "column-count";
            public const string COLUMN_FILL = "column-fill";
            public const string COLUMN_GAP = "column-gap";
            public const string COLUMN_RULE_COLOR = "column-rule-color";
            public const string COLUMN_RULE_STYLE = "column-rule-style";
            public const string COLUMN_RULE_WIDTH = "column-rule-width";
            public const string COLUMN_SPAN = "column-span";
            public const string COLUMN_WIDTH = "column-width";
            public const string HEIGHT = "height";
            public const string ORPHANS = "orphans";
            public const string WIDOWS = "widows";
        }

        /// <summary>
        /// One piece that must stay whole within a column: either a line box of an inline-content
        /// block (line and owner set) or a whole child box (box set). top and bottom are in the
        /// coordinates of the laid-out content, and for box atoms top includes the child's top
        /// margin.
        /// </summary>
        public sealed class Atom
        {
            public float top;
            public float bottom;
            public LineBox line;
            public Box box;
            public BlockBox owner;
            /// <summary>
            /// Position of the line within its owner and the owner's line total; AllowBreakBefore
            /// reads both to honour orphans and widows.
            /// </summary>
            public int index;
            public int count;
            /// <summary>
            /// Column index written by CountColumns; each trial height overwrites it, so only the
            /// most recent call's assignment counts.
            /// </summary>
            public int column;
        }

        /// <summary>
        /// Supplies page heights per box through multicolFragments; when they are present and the
        /// box has no definite height, paged layout is used.
        /// </summary>
        private readonly LayoutContext context;
        private readonly BlockLayout blockLayout;

        public MultiColumnLayout(LayoutContext ctx, BlockLayout engine)
        {
            context = ctx;
            blockLayout = engine;
        }

        /// <summary>
        /// A box uses columns when it has a style, is not an anonymous box unless columnSet marks
        /// it, is not a spanner container, is not a list item, table, flex or grid box, and has
        /// column-count above one or a positive column-width. An atomic inline with inline content
        /// but no lines and no children is excluded too.
        /// </summary>
        public static bool IsMulticol(BlockBox box)
        {
            if (box.style == null || (box.anonymous && !box.columnSet) || box.spannerContainer)
                return false;
            BlockBox.Kind? k = box.kind;
            if (k != null)
            {
                switch (k.Value)
                {
                    case BlockBox.Kind.LIST_ITEM:
                    case BlockBox.Kind.TABLE:
                    case BlockBox.Kind.FLEX:
                    case BlockBox.Kind.GRID:
                        return false;
                    default:
                        break;
                }
            }
            if (box.atomicInline && box.inlineChildren && box.lines.IsEmpty() && box.children.IsEmpty())
                return false;
            return Count(box.style) > 1 || Width(box.style) > 0;
        }

        /// <summary>
        /// Rounds a numeric column-count and raises it to at least 1, so 2.6 becomes 3 and 0
        /// becomes 1; any non-numeric value returns -1 to mean unset.
        /// </summary>
        private static int Count(ComputedStyle b)
        {
            CssValue v = b.Get(CssProperty.COLUMN_COUNT);
            return v is CssValue.Num ? JMath.Max(1, JMath.Round(((CssValue.Num)v).value)) : -1;
        }

        /// <summary>
        /// Only non-percentage lengths count and they resolve against 0; any other value gives -1,
        /// which Layout treats as unset.
        /// </summary>
        private static float Width(ComputedStyle b)
        {
            CssValue v = b.Get(CssProperty.COLUMN_WIDTH);
            if (v == null || !v.IsLength() || ComputedStyle.IsPercentageBased(v))
                return -1;
            return ComputedStyle.Resolve(v, 0, -1);
        }

        /// <summary>
        /// A non-definite gap falls back to the font size, i.e. 1em; otherwise the gap resolves
        /// against the box's inline size and is never negative.
        /// </summary>
        private static float GapOf(ComputedStyle b, float inlineSize)
        {
            CssValue g = b.Get(CssProperty.COLUMN_GAP);
            if (g == null || !ComputedStyle.IsDefinite(g))
                return b.GetFontSize();
            return JMath.Max(0, ComputedStyle.Resolve(g, inlineSize, b.GetFontSize()));
        }

        public float Layout(BlockBox box, FloatContext parentFloats, float cbHeight)
        {
            ComputedStyle st = box.style;
            float W = box.width;
            float gap = GapOf(st, W);
            int count = Count(st);
            float minW = Width(st);

            // With column-width set, the count is how many minimum-width columns plus gaps fit, at
            // least one and capped by column-count when that is also set. E.g. W=600, gap=16,
            // column-width=200 gives floor(616/216)=2 columns.
            int N;
            if (minW > 0)
            {
                N = JMath.Max(1, JavaCast.ToInt(JMath.Floor((W + gap) / (minW + gap))));
                if (count > 0)
                    N = JMath.Min(N, count);
            }
            else
            {
                N = JMath.Max(1, count);
            }
            // Width left for each column after the N-1 gaps; with the example above
            // (600-16)/2=292.
            float cw = JMath.Max(0, (W - (N - 1) * gap) / N);

            // The contents are laid out once at column width as one tall column; the finally block
            // restores the real width and the flag even if layout throws, because later steps and
            // painting read box.width.
            box.inMulticolPass = true;
            box.width = cw;
            float H1;
            try
            {
                H1 = blockLayout.LayoutContents(box, parentFloats, cbHeight);
            }
            finally
            {
                box.width = W;
                box.inMulticolPass = false;
            }
            // Clears the results of an earlier pass so a box that is no longer split carries no
            // stale rules or page breaks.
            box.columnRules = null;
            box.columnFragmentBreaks = null;

            // One column needs no splitting and a box with no atoms has nothing to distribute;
            // both keep the single-pass height.
            if (N <= 1)
                return H1;
            float top = box.y;
            List<Atom> atoms = new ArrayList<Atom>();
            CollectAtoms(box, atoms);
            if (atoms.IsEmpty())
                return H1;
            // orphans and widows default to 2 and are kept at least 1.
            int orphans = JMath.Max(1, JMath.Round(st.Number(CssProperty.ORPHANS, 2)));
            int widows = JMath.Max(1, JMath.Round(st.Number(CssProperty.WIDOWS, 2)));

            float[] pages;
            // Paged mode runs only when the context holds page heights for this box's key and the
            // box's own height is not definite; any column-fill other than auto turns on balancing
            // of the last page.
            if (context.multicolFragments != null && box.MulticolKey() != null && (pages =
                    context.multicolFragments.Get(box.MulticolKey())) != null && pages.Length > 0
                && ResolveHeight(box, cbHeight) < 0)
            {
                return LayoutResolved(box, st, atoms, top, pages, N, cw, gap, orphans, widows,
                    !JString.Equals(CssValue.VALUE_AUTO, st.Keyword(CssProperty.COLUMN_FILL)));
            }
            // The tallest single atom is the lower bound for any column height, since an atom
            // cannot be split.
            float maxAtom = 0;
            foreach (Atom a in atoms)
            {
                maxAtom = JMath.Max(maxAtom, a.bottom - a.top);
            }
            // The single-column height is the upper bound: at that height everything fits in one
            // column.
            float highH = JMath.Max(maxAtom, H1);
            float forced = ResolveHeight(box, cbHeight);
            float balancedH;
            // column-fill: auto with a definite height fills columns in order up to that height
            // instead of balancing.
            if (JString.Equals(CssValue.VALUE_AUTO, st.Keyword(CssProperty.COLUMN_FILL))
                && forced >= 0)
            {
                balancedH = forced;
            }
            else
            {
                // If even the upper bound needs more than N columns, because of forbidden breaks
                // or tall atoms, balancing cannot help and the upper bound is used.
                if (CountColumns(atoms, top, highH, orphans, widows) > N)
                {
                    balancedH = highH;
                }
                else
                {
                    // Binary search for the lowest height needing no more than N columns, stopping
                    // after 30 steps or once the bounds are within a quarter pixel; highH always
                    // remains a height that fits.
                    for (int iter = 0; iter < 30 && highH - maxAtom > 0.25f; iter++)
                    {
                        float mid = (maxAtom + highH) / 2;
                        if (CountColumns(atoms, top, mid, orphans, widows) <= N)
                            highH = mid;
                        else
                            maxAtom = mid;
                    }
                    balancedH = highH;
                }
                // A definite height caps the balanced height; content that then no longer fits
                // spills into extra columns counted below.
                if (forced >= 0)
                    balancedH = JMath.Min(balancedH, forced);
            }
            // Final assignment at the chosen height; rows can exceed N when content overflows, and
            // the per-column arrays are sized by it.
            int rows = CountColumns(atoms, top, balancedH, orphans, widows);
            float[] colTop = new float[rows];
            float[] colBottom = new float[rows];
            // NaN marks a column whose start has not been seen yet. Column 0 starts at the content
            // top so leading space is kept; later columns start at their first atom's top so that
            // atom moves up to the column top.
            Arrays.Fill(colTop, float.NaN);
            foreach (Atom a in atoms)
            {
                if (float.IsNaN(colTop[a.column]))
                    colTop[a.column] = (a.column == 0) ? top : a.top;
                colBottom[a.column] = JMath.Max(colBottom[a.column], a.bottom);
            }
            // Tallest column, measured from each column's start to its lowest atom bottom.
            float balancedContent = 0;
            for (int c = 0; c < rows; c++)
            {
                balancedContent = JMath.Max(balancedContent, colBottom[c] - colTop[c]);
            }
            // For every box between an atom and the multicol box, records the lowest and highest
            // column its atoms landed in; the identity map keys boxes by reference.
            Map<Box, int[]> spans = new IdentityHashMap<Box, int[]>();
            foreach (Atom a in atoms)
            {
                for (Box b = (a.line != null) ? a.owner : a.box; b != null && b != box; b = b.parent)
                {
                    int[] set = spans.Get(b);
                    if (set == null)
                    {
                        spans.Put(b, new int[]{a.column, a.column});
                    }
                    else
                    {
                        set[0] = JMath.Min(set[0], a.column);
                        set[1] = JMath.Max(set[1], a.column);
                    }
                }
            }
            // Column c moves right by c column pitches and up by the distance from the content top
            // to that column's start, so every column begins at the same y.
            float pitch = cw + gap;
            float[] dx = new float[rows];
            float[] dy = new float[rows];
            for (int c = 0; c < rows; c++)
            {
                dx[c] = c * pitch;
                dy[c] = top - colTop[c];
            }
            AdjustAtoms(box, atoms, spans, dx, dy);
            // The block size is the tallest column, but never less than a definite height.
            float balancedBlock = balancedContent;
            if (forced >= 0)
                balancedBlock = JMath.Max(balancedBlock, forced);
            // Rules are drawn only for a positive width and a style other than none, hidden or
            // empty.
            float rW = RuleWidthOf(st);
            string ruleStyle = st.Keyword(CssProperty.COLUMN_RULE_STYLE);
            if (rW > 0 && !JString.Equals(ruleStyle, CssValue.VALUE_NONE)
                       && !JString.Equals(ruleStyle, CssValue.VALUE_HIDDEN) && !JString.IsEmpty(ruleStyle))
            {
                List<Rectangle2D.Float> rules = new ArrayList<Rectangle2D.Float>();
                for (int c = 0; c + 1 < rows; c++)
                {
                    // Centres the rule in the gap: with cw 292, gap 16 and rule width 3, the first
                    // rule runs from x+298.5 to x+301.5 around the gap centre at x+300.
                    float ruleX = box.x + (c + 1) * pitch - gap / 2f - rW / 2f;
                    rules.Add(new Rectangle2D.Float(ruleX, top, rW, balancedBlock));
                }
                box.columnRules = rules;
                box.columnRuleColor = st.Color(CssProperty.COLUMN_RULE_COLOR);
                box.columnRuleStyle = ruleStyle;
            }
            return balancedBlock;
        }

        /// <summary>
        /// Distributes the atoms over successive pages, N columns per page, taking page heights
        /// from pages and repeating the last height for any further pages. Global column indices
        /// run across pages, so page 0 uses 0..N-1 and page 1 uses N..2N-1. Each fragment entry
        /// holds its first global column, its column count, its y start and its page height, or -1
        /// for the final open-ended fragment. Returns the size from top to the end of the last
        /// fragment.
        /// </summary>
        private float LayoutResolved(BlockBox box, ComputedStyle st, List<Atom> atoms, float top, float[] pages, int N,
                                     float cw, float gap, int orphans, int widows, bool balance)
        {
            List<float[]> frags = new ArrayList<float[]>();
            int idx = 0;
            int page = 0;
            int rowBase = 0;
            float y0 = top;
            float maxH = 0;
            // The tallest page height is passed to CountColumns as the limit under which an
            // overflowing atom is pushed onward instead of overflowing.
            foreach (float pg in pages)
                maxH = JMath.Max(maxH, pg);
            while (idx < atoms.Size())
            {
                float pageH = pages[JMath.Min(page, pages.Length - 1)];
                List<Atom> rem = atoms.SubList(idx, atoms.Size());
                // Later pages measure from the first remaining atom's top so space above it on an
                // earlier page is not counted again.
                float base_ = (idx == 0) ? top : rem.Get(0).top;
                // If the very first atom does not fit on the first page, that page becomes an
                // empty fragment with no columns and the content starts on the next page.
                if (idx == 0 && page == 0 && rem.Get(0).bottom - base_ > pageH + .01f)
                {
                    frags.Add(new float[]{rowBase, 0, y0, pageH});
                    y0 += pageH;
                    page++;
                    continue;
                }
                // When the rest fits in N columns on this page it forms the last fragment, and its
                // columns are shifted by rowBase into the global numbering.
                if (CountColumns(rem, base_, pageH, orphans, widows, N, maxH) <= N)
                {
                    float segH = pageH;
                    // Same binary search as in Layout, bounded above by the page height.
                    if (balance)
                    {
                        float maxAtom = 0;
                        foreach (Atom a in rem)
                        {
                            maxAtom = JMath.Max(maxAtom, a.bottom - a.top);
                        }
                        float highH = JMath.Max(maxAtom, pageH);
                        for (int iter = 0; iter < 30 && highH - maxAtom > 0.25f; iter++)
                        {
                            float mid = (maxAtom + highH) / 2;
                            if (CountColumns(rem, base_, mid, orphans, widows, N, maxH) <= N)
                                highH = mid;
                            else
                                maxAtom = mid;
                        }
                        segH = highH;
                    }
                    int seg = CountColumns(rem, base_, segH, orphans, widows, N, maxH);
                    foreach (Atom a in rem) { a.column += rowBase; }
                    frags.Add(new float[]{rowBase, seg, y0, -1});
                    rowBase += seg;
                    break;
                }
                // Otherwise the atoms CountColumns placed in this page's N columns are taken, and
                // the page is closed at its full height.
                int b = idx;
                // On the last page height the first atom must still be placed, in this page's
                // first column, even if it overflows.
                if (page >= pages.Length - 1 && atoms.Get(b).column >= N)
                {
                    atoms.Get(b).column = rowBase;
                    b++;
                }
                while (b < atoms.Size() && atoms.Get(b).column < N)
                {
                    atoms.Get(b).column += rowBase;
                    b++;
                }
                frags.Add(new float[]{rowBase, N, y0, pageH});
                rowBase += N;
                y0 += pageH;
                idx = b;
                page++;
            }
            // Column starts and ends are found as in Layout, except that only the very first
            // atom's column starts at the content top.
            int rows = rowBase;
            float[] colTop = new float[rows];
            float[] colBottom = new float[rows];
            Arrays.Fill(colTop, float.NaN);
            foreach (Atom a in atoms)
            {
                if (float.IsNaN(colTop[a.column]))
                    colTop[a.column] =
                        a == atoms.Get(0) ? top : a.top;
                colBottom[a.column] = JMath.Max(colBottom[a.column], a.bottom);
            }
            float pitch = cw + gap;
            float[] dx = new float[rows];
            float[] dy = new float[rows];
            // Columns with no atoms are marked unused; no rule is drawn next to them.
            bool[] used = new bool[rows];
            for (int c = 0; c < rows; c++)
            {
                used[c] = !float.IsNaN(colTop[c]);
            }
            float block = 0;
            List<float[]> segs = new ArrayList<float[]>();
            float[] fragBreaks = new float[JMath.Max(0, frags.Size() - 1)];
            // Per fragment, empty columns are pinned to the fragment's start, each column moves to
            // its place within the page and down to the fragment's y, and order collects the
            // tallest column.
            for (int fi = 0; fi < frags.Size(); fi++)
            {
                float[] f = frags.Get(fi);
                int start = JavaCast.ToInt(f[0]);
                int count = JavaCast.ToInt(f[1]);
                float order = 0;
                for (int col = start; col < start + count; col++)
                {
                    if (float.IsNaN(colTop[col]))
                    {
                        colTop[col] = f[2];
                        colBottom[col] = f[2];
                    }
                    dx[col] = (col - start) * pitch;
                    dy[col] = f[2] - colTop[col];
                    order = JMath.Max(order, colBottom[col] - colTop[col]);
                }
                bool last = (fi == frags.Size() - 1);
                // Non-final fragments take the full page height; the last takes only the height of
                // its content.
                float segH = last ? order : f[3];
                // Rule segments are kept only for fragments with at least two columns; their
                // length is the content height, limited to the page height on non-final pages.
                if (count > 1)
                {
                    segs.Add(new float[]{start, count, f[2], last ? order : JMath.Min(order, f[3])});
                }
                // One break per boundary between fragments, stored relative to the box's y.
                if (!last)
                    fragBreaks[fi] = f[2] + f[3] - box.y;
                // After the loop this holds the distance from top to the end of the last fragment.
                block = f[2] - top + segH;
            }
            // Same span bookkeeping as in Layout, now with global column numbers.
            Map<Box, int[]> spans = new IdentityHashMap<Box, int[]>();
            foreach (Atom a in atoms)
            {
                for (Box b = (a.line != null) ? a.owner : a.box; b != null && b != box; b = b.parent)
                {
                    int[] set = spans.Get(b);
                    if (set == null)
                    {
                        spans.Put(b, new int[]{a.column, a.column});
                    }
                    else
                    {
                        set[0] = JMath.Min(set[0], a.column);
                        set[1] = JMath.Max(set[1], a.column);
                    }
                }
            }
            AdjustAtoms(box, atoms, spans, dx, dy);
            box.columnFragmentBreaks = fragBreaks.Length == 0 ? null : fragBreaks;
            float rW = RuleWidthOf(st);
            string ruleStyle = st.Keyword(CssProperty.COLUMN_RULE_STYLE);
            if (rW > 0 && !JString.Equals(ruleStyle, CssValue.VALUE_NONE)
                       && !JString.Equals(ruleStyle, CssValue.VALUE_HIDDEN) && !JString.IsEmpty(ruleStyle))
            {
                List<Rectangle2D.Float> rules = new ArrayList<Rectangle2D.Float>();
                foreach (float[] s in segs)
                {
                    for (int c = 0; c + 1 < JavaCast.ToInt(s[1]); c++)
                    {
                        // ruleX uses the column's position within its page, so every page places
                        // its rules alike.
                        if (!used[JavaCast.ToInt(s[0]) + c] || !used[JavaCast.ToInt(s[0]) + c + 1]) continue;
                        float ruleX = box.x + (c + 1) * pitch - gap / 2f - rW / 2f;
                        rules.Add(new Rectangle2D.Float(ruleX, s[2], rW, s[3]));
                    }
                }
                box.columnRules = rules;
                box.columnRuleColor = st.Color(CssProperty.COLUMN_RULE_COLOR);
                box.columnRuleStyle = ruleStyle;
            }
            return block;
        }

        /// <summary>
        /// Returns the definite content height, or -1 when height is not definite or is a
        /// percentage of an unknown parent height. For border-box sizing padding and border are
        /// subtracted, and a result below zero also gives -1.
        /// </summary>
        private float ResolveHeight(BlockBox b, float parentH)
        {
            CssValue hv = b.style.Get(CssProperty.HEIGHT);
            if (!ComputedStyle.IsDefinite(hv) || ComputedStyle.IsPercentageBased(hv) && parentH < 0)
                return -1;
            float h = ComputedStyle.Resolve(hv, JMath.Max(parentH, 0), -1);
            if (h >= 0 && b.style.Is_(CssProperty.BOX_SIZING, CssValue.VALUE_BORDER_BOX))
                h -= b.padding.Vertical() + b.border.Vertical();
            return (h < 0) ? -1 : JMath.Max(0, h);
        }

        /// <summary>
        /// Keywords map to fixed widths, thin 1, medium 3 and thick 5, and an unset value counts as
        /// medium; other values resolve as lengths clamped to zero or more.
        /// </summary>
        private static float RuleWidthOf(ComputedStyle b)
        {
            CssValue v = b.Get(CssProperty.COLUMN_RULE_WIDTH);
            string kw = (v is CssValue.Keyword) ? ((CssValue.Keyword)v).Lower() : "";
            if (JString.Equals(kw, CssValue.VALUE_THIN))
                return 1;
            if (JString.Equals(kw, CssValue.VALUE_MEDIUM) || (JString.IsEmpty(kw) && v == null))
            {
                return 3;
            }
            if (JString.Equals(kw, CssValue.VALUE_THICK))
            {
                return 5;
            }
            return JMath.Max(0, b.Length(CssProperty.COLUMN_RULE_WIDTH, 0, 3));
        }

        /// <summary>
        /// Flattens the laid-out content into atoms in document order. A block with inline content
        /// gives one atom per line; otherwise each in-flow child is descended into when it can
        /// break across columns and yields atoms, or taken whole. Absolutely positioned and
        /// floating children are skipped and stay where they are.
        /// </summary>
        private static void CollectAtoms(BlockBox b, List<Atom> atoms)
        {
            if (b.inlineChildren)
            {
                for (int i = 0; i < b.lines.Size(); i++)
                {
                    LineBox ln = b.lines.Get(i);
                    Atom a = new Atom();
                    a.top = ln.y;
                    a.bottom = ln.Bottom();
                    a.line = ln;
                    a.owner = b;
                    a.index = i;
                    a.count = b.lines.Size();
                    atoms.Add(a);
                }
                return;
            }
            foreach (Box c in b.children)
            {
                if (c.IsAbsolute() || c.IsFloating())
                    continue;
                if (c is BlockBox && BreakableMulticol((BlockBox)c))
                {
                    int before = atoms.Size();
                    CollectAtoms((BlockBox)c, atoms);
                    if (atoms.Size() > before)
                        continue;
                }
                Rectangle2D.Float r = c.BorderRect();
                // A zero-height child with no children takes no space and would only add an empty
                // atom.
                if (r.height <= 0 && c.children.IsEmpty())
                    continue;
                Atom a = new Atom();
                // Including the top margin carries the space above a child along with it when it
                // moves to a new column.
                a.top = r.y - c.margin.top;
                a.bottom = r.y + r.height;
                a.box = c;
                atoms.Add(a);
            }
        }

        /// <summary>
        /// A child may be split across columns unless it is a list item, table or flex box, an
        /// atomic inline, or has column-span: all.
        /// </summary>
        private static bool BreakableMulticol(BlockBox b)
        {
            BlockBox.Kind? k = b.kind;
            if (k != null)
            {
                switch (k.Value)
                {
                    case BlockBox.Kind.LIST_ITEM:
                    case BlockBox.Kind.TABLE:
                    case BlockBox.Kind.FLEX:
                        return false;
                    default:
                        break;
                }
            }
            return !b.atomicInline && !JString.Equals(CssValue.VALUE_ALL, b.style == null
                ? ""
                : b.style.Keyword(CssProperty.COLUMN_SPAN));
        }

        /// <summary>
        /// Unpaged form: no column limit and no pushing of atoms to the next page.
        /// </summary>
        private static int CountColumns(
            List<Atom> atoms, float start, float maxH, int orphans, int widows)
        {
            return CountColumns(atoms, start, maxH, orphans, widows, -1, 0);
        }

        /// <summary>
        /// Greedy pass that writes each atom's column and returns how many columns are used when
        /// each may be at most maxH tall, measured from oy, the current column's start. An
        /// overflowing atom moves, with earlier atoms back to the last allowed break, into a new
        /// column; if no break is allowed since the column began, it stays and overflows. With
        /// maxCols &gt; 0, an overflowing atom that begins a column and is no taller than oneBlockH
        /// is moved once, to the next column, or to at least column maxCols if it is taller than
        /// maxH.
        /// </summary>
        private static int CountColumns(
            List<Atom> atoms, float start, float maxH, int orphans, int widows,
            int maxCols, float oneBlockH)
        {
            int cols = 0;
            float oy = start;
            int rowStart = 0;
            int pushBase = -1;
            int i = 0;
            while (i < atoms.Size())
            {
                Atom a = atoms.Get(i);
                // The 0.01 tolerance keeps rounding errors from forcing breaks.
                bool overflow = a.bottom - oy > maxH + .01f;
                if (overflow && i == rowStart && maxCols > 0 && pushBase != i
                    && a.bottom - a.top <= oneBlockH + .01f)
                {
                    cols = (a.bottom - a.top > maxH + .01f)
                        ? JMath.Max(cols + 1, maxCols) : cols + 1;
                    oy = a.top;
                    pushBase = i;
                    continue;
                }
                if (i > rowStart && overflow)
                {
                    int p = i;
                    // Walks back to the nearest atom before which a break is allowed.
                    while (p > rowStart && !AllowBreakBefore(atoms.Get(p), orphans, widows))
                        p--;
                    if (p == rowStart)
                    {
                        a.column = cols;
                        i++;
                        continue;
                    }
                    cols++;
                    rowStart = p;
                    oy = atoms.Get(p).top;
                    for (int j = p; j < i; j++)
                        atoms.Get(j).column = cols;
                    // In paged mode atom i is tested again against the new column, so it can
                    // itself be pushed; otherwise it joins the new column directly.
                    if (maxCols > 0)
                        continue;
                }
                a.column = cols;
                i++;
            }
            // cols is the last index, so the count is one more; an empty list still reports one
            // column.
            return cols + 1;
        }

        /// <summary>
        /// Block atoms and first lines always allow a break. A later line allows one only with at
        /// least orphans lines before it and at least widows lines from it on: with 5 lines and
        /// both set to 2, only indices 2 and 3 qualify.
        /// </summary>
        private static bool AllowBreakBefore(Atom a, int orphans, int widows)
        {
            if (a.line == null || a.index == 0)
                return true;
            return a.index >= orphans && (a.count - a.index) >= widows;
        }

        /// <summary>
        /// Moves content into its columns using the spans map. A child whose atoms share one column
        /// moves as a unit, a block child spread over several columns is descended into so its
        /// parts move separately, and lines of an inline-content block move one by one. Children
        /// with no atoms, such as floats, are not moved.
        /// </summary>
        private static void AdjustAtoms(
            BlockBox b, List<Atom> atoms, Map<Box, int[]> spans, float[] dx, float[] dy)
        {
            if (b.inlineChildren)
            {
                foreach (Atom a in atoms)
                {
                    if (a.owner == b && a.line != null)
                    {
                        if (dx[a.column] != 0 || dy[a.column] != 0)
                            TranslateLine(a.line, dx[a.column], dy[a.column]);
                    }
                }
                return;
            }
            foreach (Box ch in b.children)
            {
                int[] span = spans.Get(ch);
                if (span == null)
                    continue;
                if (span[0] == span[1])
                {
                    if (dx[span[0]] != 0 || dy[span[0]] != 0)
                        ch.Translate(dx[span[0]], dy[span[0]]);
                }
                else if (ch is BlockBox)
                {
                    AdjustAtoms((BlockBox)ch, atoms, spans, dx, dy);
                }
            }
        }

        /// <summary>
        /// Moves a line, its fragments and the boxes carried by non-text fragments; inline boxes
        /// and static position markers are not translated here.
        /// </summary>
        private static void TranslateLine(LineBox ln, float dx, float dy)
        {
            ln.x += dx;
            ln.y += dy;
            foreach (InlineFragment f in ln.fragments)
            {
                f.x += dx;
                f.y += dy;
                if (f.text == null && f.box != null && !(f.box is InlineBox) && !f.staticPositionMarker)
                    f.box.Translate(dx, dy);
            }
        }

        /// <summary>
        /// Gives painting the rule colour stored by the last layout pass.
        /// </summary>
        public static Color RuleColor(BlockBox b)
        {
            return b.columnRuleColor;
        }
    }
}
