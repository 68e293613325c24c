/*
 * Lays out grid containers: template and area values become per-axis track definitions with named
 * lines, children are placed onto the grid, each axis's tracks are sized, and items are positioned
 * in their areas. Layout runs Place, sizes columns, lays items out at their column widths to learn
 * their heights, then sizes rows from those heights; VerticalLayout takes this role in vertical
 * writing modes. Offsets must run on an axis before Extent or OuterPosition, which read the
 * offsets it writes. Fields rowTracks, rowBasis and rowGapPx carry row state into BlockSize, and
 * vertical, directionRtl and verticalExtent carry VerticalLayout's mode into DoLayout, Position
 * and AreaOf.
 */
namespace RallaLix.Engine.Html.Engine.Layout
{
    using RallaLix.Engine.Html.Engine;
    using RallaLix.Engine.Html.Engine.Css;
    using RallaLix.Java.Lang;
    using RallaLix.Java.Util;

    public class GridLayout
    {
        private const int NoLine = -2147483648;

        private readonly LayoutContext ctx;
        private readonly BlockLayout engine;

        /// <summary>
        /// Set by VerticalLayout and by the vertical branch of IntrinsicWidth. When true, DoLayout
        /// hands ComputeEdges the area height instead of the width, Position reads the alignment
        /// properties of the other axis, and AreaOf takes its line properties crosswise.
        /// </summary>
        private bool vertical;

        /// <summary>
        /// Direction flag of a vertical-mode container, set in VerticalLayout. It mirrors row
        /// positions and block-axis self alignment there, and it chooses which container padding
        /// AreaOf treats as the block start.
        /// </summary>
        private bool directionRtl;

        /// <summary>
        /// Row extent that VerticalLayout settled on. AreaOf uses it as the known end of the block
        /// axis, while the horizontal path leaves that end open.
        /// </summary>
        private float verticalExtent;

        /// <summary>
        /// Row tracks of the grid being sized. BlockSize sums their definite max sizings to
        /// estimate the wrap limit of vertical-text items before the rows have final sizes.
        /// </summary>
        private List<GridLayout.Track> rowTracks;

        /// <summary>
        /// Basis for percentage row sizings and item sizes in BlockSize. It is -1 while the row
        /// extent is indefinite, and such percentages then do not resolve.
        /// </summary>
        private float rowBasis;

        /// <summary>
        /// Gap between rows. BlockSize adds it between the spanned rows when it sums their sizes.
        /// </summary>
        private float rowGapPx;

        /// <summary>
        /// One sizing function of a track. kind selects one of the constants below. px and pct
        /// together describe a length, with pct at -1 when there is no percentage part, and fr
        /// holds the factor of a flexible sizing.
        /// </summary>
        public sealed class Sizing
        {
            public const int LENGTH = 0;

            public const int MIN_CONTENT = 1;

            public const int MAX_CONTENT = 2;

            public const int AUTO = 3;

            public const int FLEX = 4;

            public const int FIT = 5;

            /// <summary>
            /// Shared auto sizing. It is the min of flexible and fit tracks and both sides of the
            /// fallback track.
            /// </summary>
            public static readonly GridLayout.Sizing AUTO_SIZING = new GridLayout.Sizing(3, 0f, -1f, 0f);

            public readonly int kind;

            public readonly float px;

            public readonly float pct;

            public readonly float fr;

            public Sizing(int kind, float px, float pct, float fr)
            {
                this.kind = kind;
                this.px = px;
                this.pct = pct;
                this.fr = fr;
            }

            /// <summary>
            /// Definite length of a LENGTH sizing, or -1 when the kind is not a length or when a
            /// percentage meets an indefinite basis. Example: px 10, pct 50 and basis 200 give 10 +
            /// 100 = 110. Negative sums clamp to 0.
            /// </summary>
            public float Length(float basis)
            {
                if (kind != 0)
                {
                    return -1f;
                }
                if (pct >= 0f)
                {
                    if (!(basis < 0f))
                    {
                        return JMath.Max(0f, px + pct / 100f * basis);
                    }
                    return -1f;
                }
                return JMath.Max(0f, px);
            }

            /// <summary>
            /// Cap of a FIT sizing, computed whatever the kind. Unlike Length, an unresolvable
            /// percentage yields positive infinity, so the cap then has no effect.
            /// </summary>
            public float FitLimit(float basis)
            {
                if (pct >= 0f)
                {
                    if (!(basis < 0f))
                    {
                        return JMath.Max(0f, px + pct / 100f * basis);
                    }
                    return float.PositiveInfinity;
                }
                return JMath.Max(0f, px);
            }
        }

        /// <summary>
        /// A track's min and max sizing. ParseTrack gives a plain size the same object on both
        /// sides and gives a flexible size an auto min.
        /// </summary>
        public sealed class TrackDef
        {
            public static readonly GridLayout.TrackDef AUTO = new GridLayout.TrackDef(GridLayout.Sizing.AUTO_SIZING, GridLayout.Sizing.AUTO_SIZING);

            public readonly GridLayout.Sizing min;

            public readonly GridLayout.Sizing max;

            public TrackDef(GridLayout.Sizing min, GridLayout.Sizing max)
            {
                this.min = min;
                this.max = max;
            }
        }

        /// <summary>
        /// A parsed template. names holds one list per line, kept by the methods below at one more
        /// list than there are tracks: names[i] belongs to the line before tracks[i], and the last
        /// list belongs to the final line. autoAt is the track index where an auto-repeat stands,
        /// or -1. autoPattern is the repeat's inner template, and autoBefore holds the names
        /// written just before it.
        /// </summary>
        public sealed class Template
        {
            public readonly List<GridLayout.TrackDef> tracks;

            public readonly List<List<string>> names;

            public int autoAt;

            public bool autoFit;

            public GridLayout.Template autoPattern;

            public List<string> autoBefore;

            public Template()
            {
                tracks = new ArrayList<GridLayout.TrackDef>();
                names = new ArrayList<List<string>>();
                autoAt = -1;
                autoBefore = new ArrayList<string>(0);
                ((Collection<List<string>>)names).Add((List<string>)new ArrayList<string>(0));
            }

            /// <summary>
            /// Names go to the last list, which is the line after the most recently added track.
            /// Consecutive name groups on one line merge.
            /// </summary>
            public void AddNames(List<string> n)
            {
                ((Collection<string>)names.Get(((Collection<List<string>>)names).Size() - 1)).AddAll((System.Collections.Generic.IEnumerable<string>)n);
            }

            /// <summary>
            /// Each track opens a fresh, empty list for the line that follows it.
            /// </summary>
            public void AddTrack(GridLayout.TrackDef t)
            {
                ((Collection<GridLayout.TrackDef>)tracks).Add(t);
                ((Collection<List<string>>)names).Add((List<string>)new ArrayList<string>(0));
            }

            /// <summary>
            /// Appends another template. Its leading names merge into this template's last line,
            /// and each of its tracks is followed by a new list copied from the names after it.
            /// Example: adding [a] 10px [b] twice yields lines [a], [b, a], [b], because the second
            /// copy's leading a lands on the line that still holds b. The copies keep later merges
            /// from changing t.
            /// </summary>
            public void AddAll(GridLayout.Template t)
            {
                AddNames(t.names.Get(0));
                for (int i = 0; i < ((Collection<GridLayout.TrackDef>)t.tracks).Size(); i++)
                {
                    ((Collection<GridLayout.TrackDef>)tracks).Add(t.tracks.Get(i));
                    ((Collection<List<string>>)names).Add((List<string>)new ArrayList<string>((System.Collections.Generic.IEnumerable<string>)t.names.Get(i + 1)));
                }
            }
        }

        /// <summary>
        /// Mutable sizing state of one track. base_ is the base size and growth the growth limit,
        /// which may be positive infinity during sizing. planned, incurred and frozen are scratch
        /// values of RentTrack and SpreadSpan. offset is the start position written by Offsets, and
        /// collapsed marks an empty auto-fit track, which sizes to zero.
        /// </summary>
        public sealed class Track
        {
            public GridLayout.TrackDef def;

            public bool collapsed;

            public float base_;

            public float growth;

            /// <summary>
            /// Set when SpreadSpan gives an infinite growth limit a finite value in its first
            /// growth phase. Its second growth phase may then still raise that limit past the
            /// value.
            /// </summary>
            public bool infinitelyGrowable;

            public float planned;

            public float incurred;

            public bool frozen;

            public float offset;

            public Track()
            {
            }
        }

        /// <summary>
        /// A parsed line placement: AUTO, a LINE number and/or name, or a SPAN count with an
        /// optional name. For a named LINE, n 0 means the first matching line.
        /// </summary>
        public sealed class Pos
        {
            public const int AUTO = 0;

            public const int LINE = 1;

            public const int SPAN = 2;

            public static readonly GridLayout.Pos AUTO_POS = new GridLayout.Pos(0, 0, null);

            public readonly int kind;

            public readonly int n;

            public readonly string name;

            public Pos(int kind, int n, string name)
            {
                this.kind = kind;
                this.n = n;
                this.name = name;
            }
        }

        /// <summary>One grid item: a positioned child with its resolved placement.</summary>
        /// <remarks>
        /// <c>r0/r1/c0/c1</c> are 0-indexed half-open track span indices.
        /// </remarks>
        public sealed class Item
        {
            public readonly Box box;

            /// <summary>
            /// Child index in the container. It breaks ties after order.
            /// </summary>
            public readonly int index;

            public readonly int order;

            public int r0;

            public int r1;

            public int c0;

            public int c1;

            /// <summary>
            /// True when the row placement came from the item's own properties. ExtendAutoSpan
            /// chooses positions only along axes where this is false.
            /// </summary>
            public bool rowDefinite;

            public bool colDefinite;

            /// <summary>
            /// Set by Place to the row span: r1 - r0 when the placement is definite, otherwise the
            /// requested span that auto-placement uses.
            /// </summary>
            public int rowSpan = 1;

            public int colSpan = 1;

            /// <summary>
            /// Cached column-axis min and max contributions, with -1 meaning not yet computed.
            /// Layout clears them whenever a vertical-text item's row area changes, because those
            /// contributions depend on it.
            /// </summary>
            public float minW = -1f;

            public float maxW = -1f;

            /// <summary>
            /// Outer height from the latest DoLayout. It is the row-axis contribution of items that
            /// are not vertical text.
            /// </summary>
            public float height;

            /// <summary>
            /// Cached inline content sizes of a vertical-text item, filled once by ItemInline.
            /// Index 0 is the smaller bound and index 1 the larger.
            /// </summary>
            public float[] inline;

            /// <summary>
            /// Height of the item's row area once rows are sized, and -1 before that. BlockSize
            /// prefers it as the wrap limit.
            /// </summary>
            public float areaHeight = -1f;

            public Item(Box box, int index, int order)
            {
                this.box = box;
                this.index = index;
                this.order = order;
            }
        }

        /// <summary>
        /// Named lines of one axis, together with the explicit track count that numbered and
        /// missing lines are resolved against.
        /// </summary>
        public sealed class Lines
        {
            /// <summary>
            /// Count of explicit tracks. Line explicitTracks + 1 is the last explicit line, so
            /// implicit lines start beyond it and negative numbers count back from it.
            /// </summary>
            public int explicitTracks;

            public readonly Map<string, int[]> byName;

            /// <summary>All 1-indexed line numbers for a line name, ascending.</summary>
            public int[] Named(string name)
            {
                // Returns an empty array rather than null, so callers can take Length and iterate
                // without a check.
                int[] lines = byName.Get((object)name);
                if (lines != null)
                {
                    return lines;
                }
                return new int[0];
            }

            public Lines()
            {
                byName = new HashMap<string, int[]>();
            }
        }

        /// <summary>A <c>grid-template-areas</c> matrix: <c>[rowStart, rowEnd, colStart, colEnd]</c> per name.</summary>
        public sealed class Areas
        {
            /// <summary>
            /// Matrix dimensions. Each rect is 0-indexed and half-open, so a name filling cells
            /// (0,1) and (0,2) maps to [0, 1, 1, 3].
            /// </summary>
            public int rows;

            public int cols;

            public readonly Map<string, int[]> rects;

            public Areas()
            {
                rects = new HashMap<string, int[]>();
            }
        }

        /// <summary>
        /// One axis as declared. explicit_ holds the explicit tracks after auto-repeats are
        /// expanded and area padding is added. implicit_ is the auto track list that is cycled for
        /// tracks outside the explicit ones. autoFit holds one flag per explicit track, true for
        /// tracks of an auto-fit repeat, and lines holds the named lines.
        /// </summary>
        public sealed class Axis
        {
            public readonly List<GridLayout.TrackDef> explicit_;

            public List<GridLayout.TrackDef> implicit_;

            public readonly List<bool?> autoFit;

            public readonly GridLayout.Lines lines;

            public Axis()
            {
                explicit_ = new ArrayList<GridLayout.TrackDef>();
                autoFit = new ArrayList<bool?>();
                lines = new GridLayout.Lines();
            }
        }

        /// <summary>
        /// A laid-out grid: the final track lists plus the axes needed to resolve an item's
        /// placement afterwards.
        /// </summary>
        public sealed class Grid
        {
            public List<GridLayout.Track> rows;

            public List<GridLayout.Track> cols;

            public readonly List<GridLayout.Item> items;

            public readonly List<GridLayout.Item> absolutes;

            public GridLayout.Axis rowAxis;

            public GridLayout.Axis colAxis;

            /// <summary>
            /// Index in rows of the first explicit track. It equals the number of implicit tracks
            /// that placements at lines below 1 created before the explicit grid.
            /// </summary>
            public int rowExplicitStart;

            public int colExplicitStart;

            /// <summary>
            /// Gaps and direction as used in the final layout, kept with the tracks so
            /// AreaForDescendant can resolve areas later. In vertical mode they are stored after
            /// the axis swap.
            /// </summary>
            public float colGap;

            public float rowGap;

            public bool rtl;

            public Grid()
            {
                items = new ArrayList<GridLayout.Item>();
                absolutes = new ArrayList<GridLayout.Item>();
            }
        }

        /// <summary>Cell occupancy used by auto-placement: rows along the growing axis, cells along the fixed axis.</summary>
        public sealed class Occupancy
        {
            /// <summary>
            /// One cell array per line along the growing axis, allocated by Mark. Lines not yet
            /// allocated count as empty.
            /// </summary>
            public readonly List<bool[]> rows;

            /// <summary>
            /// Cell count along the fixed axis. ExtendAutoSpan raises it when an item locked to a
            /// line needs more cells.
            /// </summary>
            public int minor;

            public Occupancy(int minor)
            {
                rows = new ArrayList<bool[]>();
                this.minor = minor;
            }

            /// <summary>
            /// Cells outside 0..minor on the fixed axis count as occupied, so searches skip
            /// positions that overrun the width. Lines past the allocated ones, and cells past a
            /// line's array, count as free.
            /// </summary>
            public bool Free(int m0, int m1, int n0, int n1)
            {
                if (n0 < 0 || n1 > minor)
                {
                    return false;
                }
                for (int row = m0; row < m1; row++)
                {
                    if (row >= ((Collection<bool[]>)rows).Size())
                    {
                        return true;
                    }
                    bool[] cells = rows.Get(row);
                    for (int cell = n0; cell < n1; cell++)
                    {
                        if (cell < cells.Length && cells[cell])
                        {
                            return false;
                        }
                    }
                }
                return true;
            }

            /// <summary>
            /// Allocates missing lines at the current width and widens a line's array when n1
            /// exceeds it, so definitely placed items outside the width are still recorded. A
            /// negative n0 is clipped to 0.
            /// </summary>
            public void Mark(int m0, int m1, int n0, int n1)
            {
                for (int row = m0; row < m1; row++)
                {
                    while (((Collection<bool[]>)rows).Size() <= row)
                    {
                        ((Collection<bool[]>)rows).Add(new bool[minor]);
                    }
                    bool[] cells = rows.Get(row);
                    if (cells.Length < n1)
                    {
                        cells = Arrays.CopyOf<bool>(cells, n1);
                        rows.Set(row, cells);
                    }
                    for (int cell = JMath.Max(0, n0); cell < n1; cell++)
                    {
                        cells[cell] = true;
                    }
                }
            }
        }

        /// <summary>Orders items by <c>order</c>, then by document position.</summary>
        public sealed class ItemOrderComparator : Comparator<GridLayout.Item>
        {
            public ItemOrderComparator()
            {
            }

            /// <summary>
            /// Equal order values fall back to the child index, so the sort keeps document order
            /// within an order group.
            /// </summary>
            public int Compare(GridLayout.Item a, GridLayout.Item b)
            {
                if (a.order == b.order)
                {
                    return JInteger.Compare(a.index, b.index);
                }
                return JInteger.Compare(a.order, b.order);
            }
        }

        /// <summary>
        /// rowBasis starts indefinite (-1) until a layout pass stores the row extent. ctx and
        /// engine may be null for instances that only resolve areas or measure without laying out.
        /// </summary>
        public GridLayout(LayoutContext ctx, BlockLayout engine)
        {
            rowBasis = -1f;
            this.ctx = ctx;
            this.engine = engine;
        }

        /// <summary>
        /// Sizing mode of TrackSizes. NONE is real layout, while MIN and MAX measure min-content
        /// and max-content sizes, which changes how contributions and free space are used.
        /// </summary>
        public enum Constraint
        {
            NONE,

            MIN,

            MAX,
        }

        /// <summary>Parses a template value into tracks and the line names between them.</summary>
        /// <remarks>
        /// <para>
        /// Line names belong to the line before the next-declared track; trailing names belong
        /// to the last line. A fixed repeat is expanded in place; an auto-repeat is recorded
        /// as a pattern.
        /// </para>
        /// </remarks>
        public static GridLayout.Template ParseTemplate(CssValue v)
        {
            // A missing, none or auto value yields an empty template that holds just the line-1
            // name list.
            GridLayout.Template t = new GridLayout.Template();
            if (v == null || v.IsNone() || v.IsAuto())
            {
                return t;
            }
            // Nested lists are flattened so name groups, repeats and sizes are scanned as one
            // token sequence.
            List<CssValue> tokens = Flat(v);
            for (int i = 0; i < ((Collection<CssValue>)tokens).Size(); i++)
            {
                CssValue tok = tokens.Get(i);
                // A token matching the opening marker starts a name group. Keywords up to the
                // closing marker are collected and other tokens inside are dropped. The closing
                // token itself is skipped by the loop's i++ after continue.
                if (tok.IsKeyword(baa.bgq.ep()))
                {
                    List<string> names = new ArrayList<string>(2);
                    i++;
                    while (i < ((Collection<CssValue>)tokens).Size() && !tokens.Get(i).IsKeyword(baa.bgq.eQ()))
                    {
                        if (tokens.Get(i) is CssValue.Keyword)
                        {
                            ((Collection<string>)names).Add(((CssValue.Keyword)tokens.Get(i)).value);
                        }
                        i++;
                    }
                    // The group attaches to the line after the last track added so far.
                    t.AddNames(names);
                    continue;
                }
                // A function with the repeat name is expanded in place, or recorded as the
                // auto-repeat pattern.
                if (tok is CssValue.Function && JString.Equals(((CssValue.Function)tok).name, (object)baa.bgq.aPE()))
                {
                    ExpandRepeat((CssValue.Function)tok, t);
                    continue;
                }
                // Tokens that ParseTrack cannot read are skipped, so they add neither a track nor
                // a line.
                GridLayout.TrackDef td = ParseTrack(tok);
                if (td != null)
                {
                    t.AddTrack(td);
                }
            }
            return t;
        }

        /// <summary>Expands <c>repeat(count, tracks)</c> by replicating the track list.</summary>
        /// <remarks>
        /// An auto-repeat records its pattern instead: later placement computes the
        /// repetition count from the available size.
        /// </remarks>
        private static void ExpandRepeat(CssValue.Function f, GridLayout.Template t)
        {
            // A repeat needs a count and at least one track argument; otherwise it contributes
            // nothing.
            if (f.ArgCount() < 2)
            {
                return;
            }
            // The count is the first item of the first argument. The remaining arguments are
            // rejoined into one space-separated list and parsed recursively, so name groups inside
            // the repeat are kept.
            CssValue countValue = First(f.Arg(0));
            List<CssValue> listPts = new ArrayList<CssValue>();
            for (int i = 1; i < f.ArgCount(); i++)
            {
                ((Collection<CssValue>)listPts).Add(f.Arg(i));
            }
            GridLayout.Template inner = ParseTemplate(CssValue.List(listPts, ' '));
            // A repeat whose track list yields no readable track is dropped entirely, names
            // included.
            if (((Collection<GridLayout.TrackDef>)inner.tracks).IsEmpty())
            {
                return;
            }
            // Either auto keyword records the pattern. Only the first auto-repeat in a template is
            // kept; later ones are ignored. Names already on the current line move to autoBefore
            // and are cleared. Names written after the repeat, which AddNames appends to that same
            // list, therefore end up after the repetitions in BuildAxis.
            if (countValue.IsKeyword(baa.bgq.aPe()) || countValue.IsKeyword(baa.bgq.aPF()))
            {
                if (t.autoAt < 0)
                {
                    t.autoAt = ((Collection<GridLayout.TrackDef>)t.tracks).Size();
                    List<string> before = t.names.Get(((Collection<List<string>>)t.names).Size() - 1);
                    t.autoBefore = new ArrayList<string>((System.Collections.Generic.IEnumerable<string>)before);
                    ((Collection<string>)before).Clear();
                    t.autoFit = countValue.IsKeyword(baa.bgq.aPF());
                    t.autoPattern = inner;
                }
                return;
            }
            // A numeric count is rounded and clamped to 1..10000, and any other count value
            // repeats once. Example: a count of 2.6 repeats three times.
            int n = countValue is CssValue.Num ? JMath.Round(((CssValue.Num)countValue).value) : 1;
            n = JMath.Max(1, JMath.Min(10000, n));
            for (int i = 0; i < n; i++)
            {
                t.AddAll(inner);
            }
        }

        /// <summary>Flattens nested value lists into one token list.</summary>
        private static List<CssValue> Flat(CssValue v)
        {
            // Recurses into nested value lists in order. A null value yields an empty list.
            List<CssValue> result = new ArrayList<CssValue>(4);
            if (v is CssValue.ValueList)
            {
                foreach (CssValue item in ((CssValue.ValueList)v).items)
                {
                    if (item is CssValue.ValueList)
                    {
                        ((Collection<CssValue>)result).AddAll((System.Collections.Generic.IEnumerable<CssValue>)Flat(item));
                    }
                    else
                    {
                        ((Collection<CssValue>)result).Add(item);
                    }
                }
            }
            else
            {
                if (v != null)
                {
                    ((Collection<CssValue>)result).Add(v);
                }
            }
            return result;
        }

        /// <summary>The first item of a value list, or the value itself.</summary>
        private static CssValue First(CssValue v)
        {
            if (v is CssValue.ValueList && ((CssValue.ValueList)v).Size() > 0)
            {
                return ((CssValue.ValueList)v).Get(0);
            }
            return v;
        }

        /// <summary>Resolves a track size keyword, length or function; null for an unsupported token.</summary>
        private static GridLayout.TrackDef ParseTrack(CssValue v)
        {
            if (v is CssValue.Function)
            {
                CssValue.Function f = (CssValue.Function)v;
                // The two-argument function becomes a min/max pair. A flexible min is rejected,
                // which drops the whole track.
                if (JString.Equals(f.name, (object)baa.bgq.aPf()) && f.ArgCount() >= 2)
                {
                    GridLayout.Sizing min = BaseSizing(First(f.Arg(0)));
                    GridLayout.Sizing max = BaseSizing(First(f.Arg(1)));
                    if (min == null || max == null || min.kind == 4)
                    {
                        return null;
                    }
                    return new GridLayout.TrackDef(min, max);
                }
                // The one-argument function needs a length (kind 0) limit. It becomes an auto min
                // with a FIT max that carries the limit's px and pct.
                if (JString.Equals(f.name, (object)baa.bgq.aLy()) && f.ArgCount() >= 1)
                {
                    GridLayout.Sizing limit = BaseSizing(First(f.Arg(0)));
                    if (limit == null || limit.kind != 0)
                    {
                        return null;
                    }
                    return new GridLayout.TrackDef(GridLayout.Sizing.AUTO_SIZING, new GridLayout.Sizing(5, limit.px, limit.pct, 0f));
                }
                return null;
            }
            GridLayout.Sizing s = BaseSizing(v);
            if (s == null)
            {
                return null;
            }
            // A bare flexible size gets an auto min, so its tracks still take content-based
            // minimums.
            if (s.kind == 4)
            {
                return new GridLayout.TrackDef(GridLayout.Sizing.AUTO_SIZING, s);
            }
            return new GridLayout.TrackDef(s, s);
        }

        /// <summary>Resolves a single track sizing value.</summary>
        private static GridLayout.Sizing BaseSizing(CssValue v)
        {
            if (v is CssValue.Length)
            {
                CssValue.Length l = (CssValue.Length)v;
                // Flex units keep their factor in fr. A negative factor is invalid and yields
                // null.
                if (l.unit.GetValueOrDefault() == Unit.FR)
                {
                    if (!(l.value < 0f))
                    {
                        return new GridLayout.Sizing(4, 0f, -1f, l.value);
                    }
                    return null;
                }
                // Percentages keep px at 0 and store the percentage in pct, to be resolved later
                // against the axis size.
                if (l.IsPercentage())
                {
                    return new GridLayout.Sizing(0, 0f, l.value, 0f);
                }
                return new GridLayout.Sizing(0, l.Px(), -1f, 0f);
            }
            if (v is CssValue.Calc)
            {
                CssValue.Calc c = (CssValue.Calc)v;
                // A calc keeps both parts. A zero percentage part is stored as -1, so the length
                // resolves even without a basis.
                return new GridLayout.Sizing(0, c.px, c.percent != 0f ? c.percent : -1f, 0f);
            }
            if (v is CssValue.Num)
            {
                // A plain number is taken as a pixel length.
                return new GridLayout.Sizing(0, ((CssValue.Num)v).value, -1f, 0f);
            }
            // Only three keywords are recognized, compared in lower case. Any other keyword yields
            // null.
            if (v is CssValue.Keyword)
            {
                string key = ((CssValue.Keyword)v).Lower();
                if (JString.Equals(key, (object)baa.bgq.mf()))
                {
                    return GridLayout.Sizing.AUTO_SIZING;
                }
                if (JString.Equals(key, (object)baa.bgq.aLX()))
                {
                    return new GridLayout.Sizing(1, 0f, -1f, 0f);
                }
                if (JString.Equals(key, (object)baa.bgq.aLY()))
                {
                    return new GridLayout.Sizing(2, 0f, -1f, 0f);
                }
            }
            return null;
        }

        /// <summary>Resolves an implicit track list; falls back to a single auto track.</summary>
        private static List<GridLayout.TrackDef> TrackList(CssValue v)
        {
            // Unreadable entries are skipped. When none remain, a single auto track is used, so
            // the modular cycling by list size in AxisTracks and BuildAxis has a nonzero divisor.
            List<GridLayout.TrackDef> result = new ArrayList<GridLayout.TrackDef>(1);
            foreach (CssValue t in Flat(v))
            {
                GridLayout.TrackDef td = ParseTrack(t);
                if (td != null)
                {
                    ((Collection<GridLayout.TrackDef>)result).Add(td);
                }
            }
            if (((Collection<GridLayout.TrackDef>)result).IsEmpty())
            {
                ((Collection<GridLayout.TrackDef>)result).Add(GridLayout.TrackDef.AUTO);
            }
            return result;
        }

        /// <summary>
        /// Resolves <c>grid-template-areas</c> into a rectangle matrix. All rows must have the same
        /// number of cells and each name must fill exactly one rectangle.
        /// </summary>
        private static GridLayout.Areas ParseAreas(CssValue v)
        {
            // Null or none means no areas. The callers then pad no tracks and add no area lines.
            if (v == null || v.IsNone())
            {
                return null;
            }
            List<List<string>> rows = new ArrayList<List<string>>();
            foreach (CssValue item in Flat(v))
            {
                // Only string tokens form rows, and each string is one row of cells.
                if (!(item is CssValue.Str))
                {
                    continue;
                }
                List<string> cells = new ArrayList<string>();
                string s = ((CssValue.Str)item).value;
                int pos = 0;
                while (pos < JString.Length(s))
                {
                    char c = JString.CharAt(s, pos);
                    // Whitespace separates cells. A run of dots is one empty cell (null), and a
                    // name runs until whitespace or a dot. Example: "a..b" yields [a, null, b].
                    if (JCharacter.IsWhitespace(c))
                    {
                        pos++;
                    }
                    else
                    {
                        if (c == '.')
                        {
                            while (pos < JString.Length(s) && JString.CharAt(s, pos) == '.')
                            {
                                pos++;
                            }
                            ((Collection<string>)cells).Add((string)null);
                            continue;
                        }
                        int end = pos;
                        while (end < JString.Length(s) && !JCharacter.IsWhitespace(JString.CharAt(s, end)) && JString.CharAt(s, end) != '.')
                        {
                            end++;
                        }
                        ((Collection<string>)cells).Add(JString.Substring(s, pos, end));
                        pos = end;
                    }
                }
                // A blank string adds no row.
                if (!((Collection<string>)cells).IsEmpty())
                {
                    ((Collection<List<string>>)rows).Add(cells);
                }
            }
            if (((Collection<List<string>>)rows).IsEmpty())
            {
                return null;
            }
            // Every row must have as many cells as the first; otherwise the whole value is
            // rejected.
            int width = ((Collection<string>)rows.Get(0)).Size();
            foreach (List<string> r in rows)
            {
                if (((Collection<string>)r).Size() != width)
                {
                    return null;
                }
            }
            GridLayout.Areas areas = new GridLayout.Areas();
            areas.rows = ((Collection<List<string>>)rows).Size();
            areas.cols = width;
            // Each name's rect grows to the bounding box of all its cells.
            for (int row = 0; row < ((Collection<List<string>>)rows).Size(); row++)
            {
                for (int col = 0; col < width; col++)
                {
                    string name = rows.Get(row).Get(col);
                    if (name == null)
                    {
                        continue;
                    }
                    int[] rect = areas.rects.Get((object)name);
                    if (rect == null)
                    {
                        areas.rects.Put(name, new int[] { row, row + 1, col, col + 1 });
                    }
                    else
                    {
                        rect[0] = JMath.Min(rect[0], row);
                        rect[1] = JMath.Max(rect[1], row + 1);
                        rect[2] = JMath.Min(rect[2], col);
                        rect[3] = JMath.Max(rect[3], col + 1);
                    }
                }
            }
            // If a bounding box holds any other cell value, the name's cells do not form one
            // rectangle and the whole value is rejected. Example: rows "a a" and "a b" give a the
            // box [0, 2, 0, 2], whose cell (1,1) is b.
            foreach (Map.Entry<string, int[]> e in areas.rects.EntrySet())
            {
                int[] rect = e.GetValue();
                for (int row = rect[0]; row < rect[1]; row++)
                {
                    for (int col = rect[2]; col < rect[3]; col++)
                    {
                        if (!JString.Equals(e.GetKey(), (object)rows.Get(row).Get(col)))
                        {
                            return null;
                        }
                    }
                }
            }
            return areas;
        }

        /// <summary>Builds the explicit tracks and named lines of one axis from its declarations.</summary>
        /// <remarks>
        /// Each template area adds <c>-start</c>/<c>-end</c> named lines around the area's tracks.
        /// </remarks>
        private static GridLayout.Axis BuildAxis(CssValue explicitV, CssValue implicitV, int area, GridLayout.Areas areas, bool rows, float available, float gap, float maxSize, float minSize)
        {
            // area is the number of tracks that template areas need on this axis. available,
            // maxSize and minSize are the axis's definite size and limits, each -1 when unknown.
            GridLayout.Axis axis = new GridLayout.Axis();
            axis.implicit_ = TrackList(implicitV);
            GridLayout.Template t = ParseTemplate(explicitV);
            Map<int?, List<string>> extra = new HashMap<int?, List<string>>();
            int pN = 0;
            // Repetition count of an auto-repeat. It fits the definite size when known, else the
            // larger of the max and min limits; otherwise it rounds up to cover the min limit, or
            // falls back to one repetition.
            if (t.autoPattern != null)
            {
                if (available >= 0f)
                {
                    pN = AutoReps(t, available, gap, false);
                }
                else
                {
                    if (maxSize >= 0f)
                    {
                        pN = AutoReps(t, JMath.Max(maxSize, minSize), gap, false);
                    }
                    else
                    {
                        if (minSize >= 0f)
                        {
                            pN = AutoReps(t, minSize, gap, true);
                        }
                        else
                        {
                            pN = 1;
                        }
                    }
                }
            }
            // lineN is the 1-indexed number of the line being written. It advances once per added
            // track, and names are collected into extra under that number.
            int lineN = 1;
            for (int i = 0; i <= ((Collection<GridLayout.TrackDef>)t.tracks).Size(); i++)
            {
                // At the repeat's position, the names that stood before it go on the current line,
                // and then each repetition adds the pattern's tracks with their names. The
                // pattern's trailing names join the line shared with the next repetition's leading
                // names, as in AddAll. autoFit marks those tracks with the repeat's fit mode.
                if (i == t.autoAt && t.autoPattern != null)
                {
                    Prepend(extra, lineN, t.autoBefore);
                    for (int rep = 0; rep < pN; rep++)
                    {
                        GridLayout.Template p = t.autoPattern;
                        for (int k = 0; k < ((Collection<GridLayout.TrackDef>)p.tracks).Size(); k++)
                        {
                            Prepend(extra, lineN, p.names.Get(k));
                            ((Collection<GridLayout.TrackDef>)axis.explicit_).Add(p.tracks.Get(k));
                            ((Collection<bool?>)axis.autoFit).Add(t.autoFit);
                            lineN++;
                        }
                        Prepend(extra, lineN, p.names.Get(((Collection<GridLayout.TrackDef>)p.tracks).Size()));
                    }
                }
                // Names of template line i land on the line reached so far. At the repeat's
                // position these are the names written after the repeat.
                Prepend(extra, lineN, t.names.Get(i));
                if (i < ((Collection<GridLayout.TrackDef>)t.tracks).Size())
                {
                    ((Collection<GridLayout.TrackDef>)axis.explicit_).Add(t.tracks.Get(i));
                    ((Collection<bool?>)axis.autoFit).Add(false);
                    lineN++;
                }
            }
            // When template areas need more tracks than were declared, implicit tracks are
            // appended cyclically; k counts the tracks added beyond the declared and repeated
            // ones. Example: four area columns, two declared tracks and the implicit list [a] add
            // two a tracks.
            while (((Collection<GridLayout.TrackDef>)axis.explicit_).Size() < area)
            {
                int k = ((Collection<GridLayout.TrackDef>)axis.explicit_).Size() - ((Collection<GridLayout.TrackDef>)t.tracks).Size() - pN * (t.autoPattern != null ? ((Collection<GridLayout.TrackDef>)t.autoPattern.tracks).Size() : 0);
                ((Collection<GridLayout.TrackDef>)axis.explicit_).Add(axis.implicit_.Get(JMath.Max(0, k) % ((Collection<GridLayout.TrackDef>)axis.implicit_).Size()));
                ((Collection<bool?>)axis.autoFit).Add(false);
            }
            // Each area adds a start-suffixed name on the line before its first track and an
            // end-suffixed name on the line after its last. ResolveLine looks for these suffixes
            // when a bare name is used as a start or an end.
            if (areas != null)
            {
                foreach (Map.Entry<string, int[]> e in areas.rects.EntrySet())
                {
                    int[] rect = e.GetValue();
                    int s = rows ? rect[0] : rect[2];
                    int end = rows ? rect[1] : rect[3];
                    Prepend(extra, s + 1, Collections.SingletonList<string>(e.GetKey() + baa.bgq.aPG()));
                    Prepend(extra, end + 1, Collections.SingletonList<string>(e.GetKey() + baa.bgq.aPg()));
                }
            }
            // explicitTracks counts repeated and padded tracks too, so negative and missing line
            // numbers resolve against the final explicit grid.
            axis.lines.explicitTracks = ((Collection<GridLayout.TrackDef>)axis.explicit_).Size();
            // Names are inverted into a name-to-lines map. A line listed twice for one name is
            // kept once, and each list is sorted ascending for Named.
            Map<string, List<int?>> byName = new HashMap<string, List<int?>>();
            foreach (Map.Entry<int?, List<string>> eN in extra.EntrySet())
            {
                foreach (string name in eN.GetValue())
                {
                    List<int?> lines = byName.Get((object)name);
                    if (lines == null)
                    {
                        lines = new ArrayList<int?>(2);
                        byName.Put(name, lines);
                    }
                    if (!((Collection<int?>)lines).Contains((object)eN.GetKey()))
                    {
                        ((Collection<int?>)lines).Add(eN.GetKey());
                    }
                }
            }
            foreach (Map.Entry<string, List<int?>> eL in byName.EntrySet())
            {
                List<int?> lines = eL.GetValue();
                Collections.Sort<int?>(lines);
                int[] arr = new int[((Collection<int?>)lines).Size()];
                for (int i = 0; i < arr.Length; i++)
                {
                    arr[i] = lines.Get(i).Value;
                }
                axis.lines.byName.Put(eL.GetKey(), arr);
            }
            return axis;
        }

        /// <summary>Adds line names to the given 1-indexed line.</summary>
        private static void Prepend(Map<int?, List<string>> extra, int lineN, List<string> names)
        {
            // Empty name lists create no entry, so only lines that carry names appear in extra.
            if (((Collection<string>)names).IsEmpty())
            {
                return;
            }
            List<string> here = extra.Get((object)lineN);
            if (here == null)
            {
                here = new ArrayList<string>(2);
                extra.Put(lineN, here);
            }
            ((Collection<string>)here).AddAll((System.Collections.Generic.IEnumerable<string>)names);
        }

        /// <summary>
        /// Number of pattern repetitions for an auto-repeat declaration: as many as fit the
        /// given size. With <paramref name="round"/> the count is rounded up (used when only a
        /// minimum size is known), otherwise down.
        /// </summary>
        private static int AutoReps(GridLayout.Template t, float available, float gap, bool round)
        {
            if (available < 0f)
            {
                return 1;
            }
            // used sums the definite sizes of the non-repeated tracks; indefinite ones count as
            // zero.
            float used = 0f;
            int lines = ((Collection<GridLayout.TrackDef>)t.tracks).Size();
            foreach (GridLayout.TrackDef td in t.tracks)
            {
                float w = AutoTrackLength(td, available);
                used += JMath.Max(0f, w);
            }
            float patt = 0f;
            // If any pattern track lacks a definite size, the count falls back to one repetition.
            foreach (GridLayout.TrackDef td in t.autoPattern.tracks)
            {
                float w = AutoTrackLength(td, available);
                if (w < 0f)
                {
                    return 1;
                }
                patt += w;
            }
            // Each pattern track carries one gap, so one repetition costs its sizes plus one gap
            // per track.
            int gaps = ((Collection<GridLayout.TrackDef>)t.autoPattern.tracks).Size();
            patt += gap * gaps;
            if (patt <= 0f)
            {
                return 1;
            }
            // The non-repeated tracks' gaps are subtracted and one gap is added back, because n
            // repetitions need n*patt minus one trailing gap. Example: 500 available, no other
            // tracks, one 100px pattern track and gap 10 give patt 110 and free 510. Floor gives
            // 4, using 4*100 + 3*10 = 430. The 0.01 tolerance absorbs float error at exact fits.
            float free = available - used - gap * JMath.Max(0, lines) + gap;
            int n = round ? JavaCast.ToInt(JMath.Ceil((double)((free - 0.01f) / patt))) : JavaCast.ToInt(JMath.Floor((double)((free + 0.01f) / patt)));
            // The count is clamped to 1..10000, the same range as the fixed-repeat clamp.
            return JMath.Max(1, JMath.Min(10000, n));
        }

        /// <summary>A track's definite length: its max sizing if definite, otherwise its min sizing.</summary>
        private static float AutoTrackLength(GridLayout.TrackDef td, float available)
        {
            // Example: a track with a 100px min and a flexible max has no definite max, so 100 is
            // used. The result is -1 when neither side is definite.
            float v = td.max.Length(available);
            if (v >= 0f)
            {
                return v;
            }
            return td.min.Length(available);
        }

        /// <summary>
        /// Lays out one grid container and returns its content height.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Horizontal writing mode: children are placed at their column and row offsets inside the
        /// container; the used row extent is returned.
        /// </para>
        /// <para>
        /// Vertical writing mode: delegated to <see cref="VerticalLayout"/>.
        /// </para>
        /// </remarks>
        public virtual float Layout(BlockBox container, float cbHeight)
        {
            if (WritingMode.IsVertical(container.style))
            {
                return VerticalLayout(container, cbHeight);
            }
            ComputedStyle style = container.style;
            // container.width serves as the column basis for gaps, sizing and offsets here. Place
            // clamps its own copy by the container's limits.
            float padW = container.width;
            // Column gap percentages resolve against the width. A row gap percentage resolves only
            // when cbHeight is definite; otherwise the basis-free overload turns it into 0.
            float colGap = JMath.Max(0f, GapOf(style, baa.bgq.aMw(), padW));
            float rowGap = cbHeight >= 0f ? JMath.Max(0f, GapOf(style, baa.bgq.amD(), cbHeight)) : JMath.Max(0f, GapOf(style, baa.bgq.amD()));
            GridLayout.Grid grid = Place(container, padW, cbHeight, colGap, rowGap, ctx);
            // Row state for BlockSize, which reads it while the columns are sized below.
            rowTracks = grid.rows;
            rowBasis = cbHeight;
            rowGapPx = rowGap;
            // Absolutely positioned children are converted and queued on ctx.deferredAbsolutes.
            // Their grid areas are recorded at the end of this method.
            foreach (GridLayout.Item ai in grid.absolutes)
            {
                Box ab = engine.AsPositionedBlock(ai.box);
                if (ab != null)
                {
                    ((Collection<Box>)ctx.deferredAbsolutes).Add(ab);
                }
            }
            // Columns are sized first because rows depend on item heights, and those heights
            // depend on the widths the columns give.
            TrackSizes(grid.cols, grid.items, false, padW, colGap, GridLayout.Constraint.NONE);
            bool rtl = JString.Equals(baa.bgq.aHG(), (object)style.Keyword(baa.bgq.aHf()));
            // Column offsets are needed now so Extent can measure each item's column area width.
            Offsets(grid.cols, padW, colGap, Align(style, rtl));
            // Each item is laid out at its area width with an indefinite height, and its outer
            // height becomes its row-axis contribution.
            foreach (GridLayout.Item it in grid.items)
            {
                float w = Extent(grid.cols, it.c0, it.c1, colGap);
                DoLayout(it.box, w, -1f, it, false);
                it.height = it.box.MarginHeight();
            }
            TrackSizes(grid.rows, grid.items, true, cbHeight, rowGap, GridLayout.Constraint.NONE);
            // With an indefinite height, the summed rows are clamped by the container's limits.
            // gridH takes that clamped value only when clamping changed it; otherwise it stays -1
            // and Offsets distributes no free space.
            float gridH = cbHeight;
            if (gridH < 0f)
            {
                float sum = 0f;
                int n = 0;
                foreach (GridLayout.Track t in grid.rows)
                {
                    if (!t.collapsed)
                    {
                        sum += t.base_;
                        n++;
                    }
                }
                sum += rowGap * JMath.Max(0, n - 1);
                float clamped = AdjustSize(container, sum, -1f);
                if (JMath.Abs(clamped - sum) > 0.01f)
                {
                    gridH = clamped;
                }
            }
            float restArea = -1f;
            // If any row sizing has a percentage and the height is indefinite, rows are sized
            // again against the resolved height. Example: rows 100px and 50% with 40px of content
            // in the second first total 140. The second pass resolves 50% against 140 as 70, and
            // 140 becomes gridH and the returned height.
            if (cbHeight < 0f && HasIntrinsicAuto(grid.rows))
            {
                restArea = gridH;
                if (restArea < 0f)
                {
                    restArea = 0f;
                    int n = 0;
                    foreach (GridLayout.Track t in grid.rows)
                    {
                        if (!t.collapsed)
                        {
                            restArea += t.base_;
                            n++;
                        }
                    }
                    restArea += rowGap * JMath.Max(0, n - 1);
                }
                rowBasis = restArea;
                TrackSizes(grid.rows, grid.items, true, restArea, rowGap, GridLayout.Constraint.NONE);
                gridH = restArea;
            }
            // Row offsets use the content alignment keyword as written, without the direction
            // mapping that Align applies to columns.
            float totalH = Offsets(grid.rows, gridH, rowGap, AlignKeyword(style, baa.bgq.amI()));
            bool measuredPositions = false;
            // Vertical-text items get their row area height and lose their cached widths, because
            // their column contributions depend on the height they can wrap in.
            foreach (GridLayout.Item it in grid.items)
            {
                if (AreaIndependent(it))
                {
                    it.areaHeight = Extent(grid.rows, it.r0, it.r1, rowGap);
                    it.minW = -1f;
                    it.maxW = -1f;
                    measuredPositions = true;
                }
            }
            // This runs one extra pass: columns are resized with the new contributions. Items are
            // laid out again and rows resized only if some column moved by more than 0.01. No
            // further passes follow.
            if (measuredPositions)
            {
                float[] before = new float[((Collection<GridLayout.Track>)grid.cols).Size()];
                for (int i = 0; i < before.Length; i++)
                {
                    before[i] = grid.cols.Get(i).base_;
                }
                TrackSizes(grid.cols, grid.items, false, padW, colGap, GridLayout.Constraint.NONE);
                Offsets(grid.cols, padW, colGap, Align(style, rtl));
                bool colChanged = false;
                for (int i = 0; i < before.Length; i++)
                {
                    colChanged |= JMath.Abs(before[i] - grid.cols.Get(i).base_) > 0.01f;
                }
                if (colChanged)
                {
                    foreach (GridLayout.Item it in grid.items)
                    {
                        float w = Extent(grid.cols, it.c0, it.c1, colGap);
                        DoLayout(it.box, w, -1f, it, false);
                        it.height = it.box.MarginHeight();
                    }
                    TrackSizes(grid.rows, grid.items, true, restArea >= 0f ? restArea : cbHeight, rowGap, GridLayout.Constraint.NONE);
                    totalH = Offsets(grid.rows, gridH, rowGap, AlignKeyword(style, baa.bgq.amI()));
                    foreach (GridLayout.Item it in grid.items)
                    {
                        if (AreaIndependent(it))
                        {
                            it.areaHeight = Extent(grid.rows, it.r0, it.r1, rowGap);
                            it.minW = -1f;
                            it.maxW = -1f;
                        }
                    }
                }
            }
            // Final placement. Each item's area comes from track offsets: columns are mirrored
            // within padW in RTL, and the row offset is that of the item's first row. Position
            // then lays the item out in that definite area.
            foreach (GridLayout.Item it in grid.items)
            {
                float areaW = Extent(grid.cols, it.c0, it.c1, colGap);
                float areaH = Extent(grid.rows, it.r0, it.r1, rowGap);
                float ex = OuterPosition(grid.cols, it.c0, it.c1, colGap, padW, rtl, areaW);
                float ey = ((Collection<GridLayout.Track>)grid.rows).IsEmpty() ? 0f : grid.rows.Get(it.r0).offset;
                Position(it, container, container.x + ex, container.y + ey, areaW, areaH, rtl);
            }
            // Geometry and gaps are stored on the container so AreaForDescendant can resolve
            // descendants' areas after layout.
            container.baseline = Baseline(container, grid);
            grid.colGap = colGap;
            grid.rowGap = rowGap;
            grid.rtl = rtl;
            container.gridGeometry = grid;
            // Areas of absolutely positioned children are resolved now that offsets are final.
            // Each area is copied onto the child's positioned wrapper when that wrapper is a
            // different box.
            foreach (GridLayout.Item it in grid.absolutes)
            {
                AreaOf(it, grid, container, colGap, rowGap, rtl);
                Box ab = engine.AsPositionedBlock(it.box);
                if (ab != null && ab != it.box)
                {
                    ab.gridArea = it.box.gridArea;
                }
            }
            // Returns the height from the percentage pass when that pass ran, otherwise the used
            // row length from Offsets, floored at 0.
            return JMath.Max(0f, restArea >= 0f ? restArea : totalH);
        }

        /// <summary>
        /// The container's baseline, taken from the first item in row-major order: its own baseline
        /// if it has one, otherwise its bottom content edge. <c>-1</c> without items.
        /// </summary>
        private static float Baseline(BlockBox container, GridLayout.Grid grid)
        {
            // Picks the item with the smallest start row, then the smallest start column. On a
            // tie, the earlier item in the order-sorted sequence wins because the comparison is
            // strict.
            GridLayout.Item item = null;
            foreach (GridLayout.Item it in grid.items)
            {
                if (item == null || it.r0 < item.r0 || (it.r0 == item.r0 && it.c0 < item.c0))
                {
                    item = it;
                }
            }
            if (item == null)
            {
                return -1f;
            }
            Box box = item.box;
            if (box is BlockBox && ((BlockBox)box).baseline >= 0f)
            {
                // Baselines are made relative to the container's y. Without one, the item's
                // content bottom plus its bottom padding and border is used.
                return box.y + ((BlockBox)box).baseline - container.y;
            }
            return box.y + box.height + box.padding.bottom + box.border.bottom - container.y;
        }

        /// <summary>Lays out a grid container in a vertical writing mode and returns its row extent.</summary>
        private float VerticalLayout(BlockBox container, float cbHeight)
        {
            ComputedStyle style = container.style;
            // The mode flags are stored on the instance for DoLayout, Position and AreaOf during
            // this pass.
            vertical = true;
            directionRtl = JString.Equals(baa.bgq.aHG(), (object)style.Keyword(baa.bgq.aHf()));
            bool rightToLeft = WritingMode.IsVerticalRL(style);
            // The physical width counts as definite only when the property read through jX() is
            // definite. It is the extent Place receives for the axis that the horizontal path
            // treats as rows.
            float rowW = ComputedStyle.IsDefinite(style.Get(baa.bgq.jX())) ? container.width : -1f;
            // The gap that spaces rows in the horizontal path resolves against rowW here. After
            // the axis swap, it spaces the physical columns.
            float rowGap = rowW >= 0f ? JMath.Max(0f, GapOf(style, baa.bgq.amD(), rowW)) : JMath.Max(0f, GapOf(style, baa.bgq.amD()));
            float rowAvail = cbHeight;
            // Without a definite physical height, the grid is measured at MIN and at MAX, and the
            // viewport height is clamped between the two and then by the container's limits.
            // Example: min 200, max 900 and a viewport of 600 give 600; a viewport of 1000 gives
            // 900.
            if (rowAvail < 0f)
            {
                float minB = JMath.Max(0f, GapOf(style, baa.bgq.aMw()));
                float minAuto = SimulateSize(container, rowW, rowGap, minB, GridLayout.Constraint.MIN);
                float maxAuto = SimulateSize(container, rowW, rowGap, minB, GridLayout.Constraint.MAX);
                rowAvail = JMath.Min(maxAuto, JMath.Max(minAuto, ctx.viewportHeight));
                rowAvail = JMath.Max(0f, AdjustSize(container, rowAvail, -1f));
            }
            float colGapV = JMath.Max(0f, GapOf(style, baa.bgq.aMw(), rowAvail));
            verticalExtent = rowAvail;
            // Place sees the physical height as its column extent and the physical width as its
            // row extent. ReadjustVertical then swaps the result so rows run vertically and the
            // sizing code below works in physical terms.
            GridLayout.Grid grid = Place(container, rowAvail, rowW, colGapV, rowGap, ctx);
            ReadjustVertical(grid);
            foreach (GridLayout.Item item in grid.absolutes)
            {
                Box ab = engine.AsPositionedBlock(item.box);
                if (ab != null)
                {
                    ((Collection<Box>)ctx.deferredAbsolutes).Add(ab);
                }
            }
            // SimulateSize sizes both physical axes and returns the grid width, which becomes the
            // container's width.
            float width = SimulateSize(container, grid, rowAvail, rowW, rowGap, colGapV, GridLayout.Constraint.NONE);
            container.width = width;
            // Columns mirror when the writing mode runs right to left, and rows mirror under RTL
            // direction.
            foreach (GridLayout.Item item in grid.items)
            {
                float colExtent = Extent(grid.cols, item.c0, item.c1, rowGap);
                float rowExtent = Extent(grid.rows, item.r0, item.r1, colGapV);
                float x = OuterPosition(grid.cols, item.c0, item.c1, rowGap, width, rightToLeft, colExtent);
                float y = OuterPosition(grid.rows, item.r0, item.r1, colGapV, rowAvail, directionRtl, rowExtent);
                Position(item, container, container.x + x, container.y + y, colExtent, rowExtent, rightToLeft);
            }
            // The stored gaps and flag follow the swapped, physical axes.
            grid.colGap = rowGap;
            grid.rowGap = colGapV;
            grid.rtl = rightToLeft;
            container.gridGeometry = grid;
            foreach (GridLayout.Item item in grid.absolutes)
            {
                AreaOf(item, grid, container, rowGap, colGapV, rightToLeft);
                Box ab = engine.AsPositionedBlock(item.box);
                if (ab != null && ab != item.box)
                {
                    ab.gridArea = item.box.gridArea;
                }
            }
            return rowAvail;
        }

        /// <summary>Swaps the row and column sides of a placed grid, including each item's placement.</summary>
        private static void ReadjustVertical(GridLayout.Grid grid)
        {
            List<GridLayout.Track> tmp = grid.rows;
            grid.rows = grid.cols;
            grid.cols = tmp;
            GridLayout.Axis ax = grid.rowAxis;
            grid.rowAxis = grid.colAxis;
            grid.colAxis = ax;
            int start = grid.rowExplicitStart;
            grid.rowExplicitStart = grid.colExplicitStart;
            grid.colExplicitStart = start;
            // Items swap their placement, definiteness and spans so they stay consistent with the
            // swapped track lists.
            foreach (GridLayout.Item it in grid.items)
            {
                int spare = it.r0;
                int spared = it.r1;
                it.r0 = it.c0;
                it.r1 = it.c1;
                it.c0 = spare;
                it.c1 = spared;
                bool definite = it.rowDefinite;
                it.rowDefinite = it.colDefinite;
                it.colDefinite = definite;
                int spareSpan = it.rowSpan;
                it.rowSpan = it.colSpan;
                it.colSpan = spareSpan;
            }
        }

        /// <summary>Sizes the tracks of an already placed (axis-swapped) vertical grid and returns its column extent.</summary>
        /// <param name="container">Grid container.</param>
        /// <param name="grid">Placed grid.</param>
        /// <param name="availableRow">Definite row extent, or -1.</param>
        /// <param name="availableCol">Definite column extent, or -1.</param>
        private float SimulateSize(BlockBox container, GridLayout.Grid grid, float availableRow, float availableCol, float colGap, float rowGap, System.Nullable<GridLayout.Constraint> simulate)
        {
            ComputedStyle style = container.style;
            // Shared row state is set first, because BlockSize reads it while items are laid out
            // and tracks are sized.
            rowTracks = grid.rows;
            rowBasis = availableRow;
            rowGapPx = rowGap;
            // Before columns are sized, each item is laid out at an estimated width to obtain a
            // height for row sizing.
            foreach (GridLayout.Item item in grid.items)
            {
                DoLayout(item.box, EstimateWidth(item, grid.cols, availableCol, colGap), -1f, item, false);
                item.height = item.box.MarginHeight();
            }
            // simulate applies only to this row sizing, so callers measuring min or max extents
            // constrain only the physical rows.
            TrackSizes(grid.rows, grid.items, true, availableRow, rowGap, simulate);
            Offsets(grid.rows, availableRow, rowGap, Align(style, directionRtl));
            // Vertical-text items now learn their row area height, and their cached widths are
            // cleared so column sizing recomputes them.
            foreach (GridLayout.Item item in grid.items)
            {
                if (AreaIndependent(item))
                {
                    item.areaHeight = Extent(grid.rows, item.r0, item.r1, rowGap);
                    item.minW = -1f;
                    item.maxW = -1f;
                }
            }
            TrackSizes(grid.cols, grid.items, false, availableCol, colGap, GridLayout.Constraint.NONE);
            float gridW = availableCol;
            // With an indefinite column extent, the width is the used column length clamped by the
            // container's inline limits. A percentage track then triggers another column sizing
            // against that width.
            if (gridW < 0f)
            {
                gridW = JMath.Max(0f, ClampInline(container, Used(grid.cols, colGap)));
                if (HasIntrinsicAuto(grid.cols))
                {
                    TrackSizes(grid.cols, grid.items, false, gridW, colGap, GridLayout.Constraint.NONE);
                }
            }
            Offsets(grid.cols, gridW, colGap, AlignKeyword(style, baa.bgq.amI()));
            bool sizedByCell = false;
            // Items are laid out at their actual column widths. If any item is not vertical text,
            // or has a definite size through jx(), its height may have changed, so rows are sized
            // again.
            foreach (GridLayout.Item item in grid.items)
            {
                DoLayout(item.box, Extent(grid.cols, item.c0, item.c1, colGap), -1f, item, false);
                item.height = item.box.MarginHeight();
                sizedByCell |= !AreaIndependent(item) || ComputedStyle.IsDefinite(item.box.style.Get(baa.bgq.jx()));
            }
            if (sizedByCell)
            {
                TrackSizes(grid.rows, grid.items, true, availableRow, rowGap, simulate);
                Offsets(grid.rows, availableRow, rowGap, Align(style, directionRtl));
                foreach (GridLayout.Item item in grid.items)
                {
                    if (AreaIndependent(item))
                    {
                        item.areaHeight = Extent(grid.rows, item.r0, item.r1, rowGap);
                        item.minW = -1f;
                        item.maxW = -1f;
                    }
                }
            }
            // gridW is the definite column extent passed in, or the width derived above.
            return gridW;
        }

        /// <summary>Places and sizes a vertical grid with an indefinite row extent and returns the resulting row extent.</summary>
        private float SimulateSize(BlockBox container, float width, float rowGap, float colGap, System.Nullable<GridLayout.Constraint> simulate)
        {
            // Each call places the grid afresh, so the MIN and MAX measurements share no track
            // state. The returned value is the used length of the physical rows after sizing.
            GridLayout.Grid grid = Place(container, -1f, width, colGap, rowGap, ctx);
            ReadjustVertical(grid);
            SimulateSize(container, grid, -1f, width, rowGap, colGap, simulate);
            return Used(grid.rows, colGap);
        }

        /// <summary>An item's width from the definite max sizes of its columns, or its max-content width if one is indefinite.</summary>
        private float EstimateWidth(GridLayout.Item item, List<GridLayout.Track> cols, float available, float gap)
        {
            float sum = 0f;
            // Example: columns with definite maxes of 100 and 50 and a gap of 10 give 160 for a
            // two-column item. If a column's max is not definite, the larger of the sum so far and
            // the item's outer max-content width is returned instead.
            for (int i = item.c0; i < item.c1; i++)
            {
                float len = i < ((Collection<GridLayout.Track>)cols).Size() ? cols.Get(i).def.max.Length(available) : -1f;
                if (len < 0f)
                {
                    return JMath.Max(sum, Intrinsic.OuterMax(item.box, ctx));
                }
                sum += len;
            }
            return sum + gap * JMath.Max(0, item.c1 - item.c0 - 1);
        }

        /// <summary>Summed base sizes of the non-collapsed tracks plus the gaps between them.</summary>
        private static float Used(List<GridLayout.Track> tracks, float gap)
        {
            // Collapsed tracks add neither size nor a gap.
            float sum = 0f;
            int n = 0;
            foreach (GridLayout.Track t in tracks)
            {
                if (!t.collapsed)
                {
                    sum += t.base_;
                    n++;
                }
            }
            return sum + gap * JMath.Max(0, n - 1);
        }

        /// <summary>Clamps a width between the box's definite minimum and maximum width.</summary>
        private static float ClampInline(Box box, float width)
        {
            // The maximum is applied first and the minimum second, so a minimum above the maximum
            // wins.
            float max = Limit(box.style, baa.bgq.ala());
            if (max >= 0f)
            {
                width = JMath.Min(width, max);
            }
            float min = Limit(box.style, baa.bgq.alB());
            if (!(min >= 0f))
            {
                return width;
            }
            return JMath.Max(width, min);
        }

        /// <summary>The min-content or max-content width of a grid container.</summary>
        public static float IntrinsicWidth(BlockBox b, LayoutContext ctx, bool min)
        {
            ComputedStyle style = b.style;
            // In vertical mode the width is the grid's block extent. A throwaway layout resolves
            // the physical height as VerticalLayout does, then measures the width with an
            // indefinite column extent.
            if (WritingMode.IsVertical(style))
            {
                GridLayout sizer = new GridLayout(ctx, new BlockLayout(ctx));
                sizer.vertical = true;
                float vRowGap = JMath.Max(0f, GapOf(style, baa.bgq.amD()));
                float vColGap = JMath.Max(0f, GapOf(style, baa.bgq.aMw()));
                float rowExtent = BoxLimit(b, baa.bgq.jx());
                if (rowExtent < 0f)
                {
                    float minExtent = sizer.SimulateSize(b, -1f, vRowGap, vColGap, GridLayout.Constraint.MIN);
                    float maxExtent = sizer.SimulateSize(b, -1f, vRowGap, vColGap, GridLayout.Constraint.MAX);
                    rowExtent = JMath.Max(0f, AdjustSize(b, JMath.Min(maxExtent, JMath.Max(minExtent, ctx.viewportHeight)), -1f));
                }
                GridLayout.Grid vGrid = Place(b, rowExtent, -1f, vColGap, vRowGap, ctx);
                ReadjustVertical(vGrid);
                return sizer.SimulateSize(b, vGrid, rowExtent, -1f, vRowGap, vColGap, GridLayout.Constraint.NONE);
            }
            // Horizontal mode: the grid is placed with an indefinite width, and columns are sized
            // under MIN or MAX.
            float colGap = JMath.Max(0f, GapOf(style, baa.bgq.aMw()));
            GridLayout.Grid grid = Place(b, -1f, BoxLimit(b, baa.bgq.jx()), colGap, JMath.Max(0f, GapOf(style, baa.bgq.amD())), ctx);
            bool wraps = false;
            foreach (GridLayout.Item it in grid.items)
            {
                wraps |= AreaIndependent(it);
            }
            // A BlockLayout is created only when some item is vertical text, because only then
            // does the code below call DoLayout.
            GridLayout layout = new GridLayout(ctx, wraps ? new BlockLayout(ctx) : null);
            float height = BoxLimit(b, baa.bgq.jx());
            float rowGap = JMath.Max(0f, GapOf(style, baa.bgq.amD()));
            // The layout object gets row state because BlockSize reads it when vertical-text
            // contributions are computed.
            layout.rowTracks = grid.rows;
            layout.rowBasis = height;
            layout.rowGapPx = rowGap;
            System.Nullable<GridLayout.Constraint> constraint = min ? GridLayout.Constraint.MIN : GridLayout.Constraint.MAX;
            layout.TrackSizes(grid.cols, grid.items, false, -1f, colGap, constraint);
            // Vertical-text items wrap within their row area. They are laid out, rows are sized,
            // area heights are recorded, and columns are sized again with the refreshed
            // contributions.
            if (wraps)
            {
                foreach (GridLayout.Item it in grid.items)
                {
                    layout.DoLayout(it.box, Extent(grid.cols, it.c0, it.c1, colGap), -1f, it, false);
                    it.height = it.box.MarginHeight();
                }
                layout.TrackSizes(grid.rows, grid.items, true, height, rowGap, GridLayout.Constraint.NONE);
                Offsets(grid.rows, height, rowGap, AlignKeyword(style, baa.bgq.amI()));
                foreach (GridLayout.Item it in grid.items)
                {
                    if (AreaIndependent(it))
                    {
                        it.areaHeight = Extent(grid.rows, it.r0, it.r1, rowGap);
                        it.minW = -1f;
                        it.maxW = -1f;
                    }
                }
                layout.TrackSizes(grid.cols, grid.items, false, -1f, colGap, constraint);
            }
            // The result is the sum of the non-collapsed column bases plus the gaps between them.
            float sum = 0f;
            int n = 0;
            foreach (GridLayout.Track t in grid.cols)
            {
                if (!t.collapsed)
                {
                    sum += t.base_;
                    n++;
                }
            }
            return sum + colGap * JMath.Max(0, n - 1);
        }

        /// <summary>A gap length resolved against a basis; <c>0</c> for <c>normal</c> or an indefinite value.</summary>
        private static float GapOf(ComputedStyle s, string prop, float basis)
        {
            CssValue v = s.Get(prop);
            if (v == null || v.IsKeyword(baa.bgq.akc()) || !ComputedStyle.IsDefinite(v))
            {
                return 0f;
            }
            return ComputedStyle.Resolve(v, basis, 0f);
        }

        /// <summary>A gap length without a basis; percentages resolve to <c>0</c>.</summary>
        private static float GapOf(ComputedStyle s, string prop)
        {
            CssValue v = s.Get(prop);
            if (v == null || v.IsKeyword(baa.bgq.akc()) || !ComputedStyle.IsDefinite(v) || ComputedStyle.IsPercentageBased(v))
            {
                return 0f;
            }
            return ComputedStyle.Resolve(v, 0f, 0f);
        }

        /// <summary>Records the grid area of a descendant box of a laid-out grid container.</summary>
        public static void AreaForDescendant(BlockBox container, Box box)
        {
            // gridArea is cleared first, so a box outside a laid-out grid ends up with none.
            box.gridArea = null;
            if (!(container.gridGeometry is GridLayout.Grid) || box.style == null)
            {
                return;
            }
            GridLayout.Grid grid = (GridLayout.Grid)container.gridGeometry;
            // A throwaway instance is enough because AreaOf reads only the instance's mode fields.
            // On a fresh instance these are false and zero, so AreaOf takes its horizontal
            // branches. The descendant is wrapped in an Item only to carry its box.
            new GridLayout(null, null).AreaOf(new GridLayout.Item(box, 0, 0), grid, container, grid.colGap, grid.rowGap, grid.rtl);
        }

        /// <summary>
        /// Builds both axes and places every in-flow child on the grid.
        /// </summary>
        private static GridLayout.Grid Place(BlockBox container, float padW, float padHeight, float colGap, float rowGap, LayoutContext ctx)
        {
            ComputedStyle style = container.style;
            // Template areas feed both axes: they pad the explicit tracks and add area-named
            // lines.
            GridLayout.Areas areas = ParseAreas(style.Get(baa.bgq.aPH()));
            // In vertical mode the limits swap: the column axis takes the limits that the
            // horizontal path uses for rows, and the row axis takes the column limits.
            bool vertical = WritingMode.IsVertical(style);
            float colMin = vertical ? BoxLimit(container, baa.bgq.akt()) : Limit(style, baa.bgq.alB());
            float colMax = vertical ? BoxLimit(container, baa.bgq.alD()) : Limit(style, baa.bgq.ala());
            float rowMin = vertical ? Limit(style, baa.bgq.alB()) : BoxLimit(container, baa.bgq.akt());
            float rowMax = vertical ? Limit(style, baa.bgq.ala()) : BoxLimit(container, baa.bgq.alD());
            // Clamp leaves an indefinite (-1) size unchanged.
            padW = Clamp(padW, colMin, colMax);
            padHeight = Clamp(padHeight, rowMin, rowMax);
            GridLayout.Axis colAxis = BuildAxis(style.Get(baa.bgq.aPh()), style.Get(baa.bgq.aPI()), areas != null ? areas.cols : 0, areas, false, padW, colGap, colMax, colMin);
            GridLayout.Axis rowAxis = BuildAxis(style.Get(baa.bgq.aPi()), style.Get(baa.bgq.aPJ()), areas != null ? areas.rows : 0, areas, true, padHeight, rowGap, rowMax, rowMin);
            GridLayout.Grid grid = new GridLayout.Grid();
            grid.rowAxis = rowAxis;
            grid.colAxis = colAxis;
            List<GridLayout.Item> automatics = grid.items;
            // Absolutely positioned children are set aside with order 0. In-flow children that are
            // blocks or replaced boxes become items, and other kinds of children are not placed.
            for (int i = 0; i < ((Collection<Box>)container.children).Size(); i++)
            {
                Box child = container.children.Get(i);
                if (child.IsAbsolute())
                {
                    ((Collection<GridLayout.Item>)grid.absolutes).Add(new GridLayout.Item(child, i, 0));
                }
                else
                {
                    if (child is BlockBox || child is ReplacedBox)
                    {
                        ((Collection<GridLayout.Item>)automatics).Add(new GridLayout.Item(child, i, OrderOf(child)));
                    }
                }
            }
            // Items are sorted by order and then by document index, and auto-placement follows
            // this sequence.
            Collections.Sort<GridLayout.Item>(automatics, (Comparator<GridLayout.Item>)new GridLayout.ItemOrderComparator());
            int minRow = 1;
            int minCol = 1;
            // Definite placements are resolved to 1-indexed lines. minRow and minCol track the
            // lowest start line, because lines below 1 create implicit tracks before the explicit
            // grid.
            foreach (GridLayout.Item it in automatics)
            {
                ComputedStyle cs = it.box.style;
                int[] rs = DefPlacement(Pos_(cs.Get(baa.bgq.aPj())), Pos_(cs.Get(baa.bgq.aPK())), rowAxis.lines);
                int[] cs2 = DefPlacement(Pos_(cs.Get(baa.bgq.aPk())), Pos_(cs.Get(baa.bgq.aPL())), colAxis.lines);
                it.rowDefinite = rs[0] != int.MinValue;
                it.colDefinite = cs2[0] != int.MinValue;
                if (it.rowDefinite)
                {
                    it.r0 = rs[0];
                    it.r1 = rs[1];
                    it.rowSpan = rs[1] - rs[0];
                    minRow = JMath.Min(minRow, rs[0]);
                }
                else
                {
                    // For an auto placement, DefPlacement returns the span in its second slot.
                    it.rowSpan = rs[1];
                }
                if (it.colDefinite)
                {
                    it.c0 = cs2[0];
                    it.c1 = cs2[1];
                    it.colSpan = cs2[1] - cs2[0];
                    minCol = JMath.Min(minCol, cs2[0]);
                }
                else
                {
                    it.colSpan = cs2[1];
                }
            }
            foreach (GridLayout.Item it in automatics)
            {
                if (it.rowDefinite)
                {
                    it.r0 -= minRow;
                    it.r1 -= minRow;
                }
                if (it.colDefinite)
                {
                    it.c0 -= minCol;
                    it.c1 -= minCol;
                }
            }
            grid.rowExplicitStart = 1 - minRow;
            grid.colExplicitStart = 1 - minCol;
            // explicitR and explicitC are the end indexes of the explicit grid. They are clamped
            // to 0 before being passed to auto-placement.
            int explicitR = grid.rowExplicitStart + ((Collection<GridLayout.TrackDef>)rowAxis.explicit_).Size();
            int explicitC = grid.colExplicitStart + ((Collection<GridLayout.TrackDef>)colAxis.explicit_).Size();
            string flow = AutoFlow(style);
            // The flow direction and the dense flag are read from the normalized string that
            // AutoFlow returns.
            bool byColumn = JString.StartsWith(flow, baa.bgq.aDe());
            bool dense = JString.EndsWith(flow, baa.bgq.aPl());
            int[] extent = ExtendAutoSpan(automatics, byColumn, dense, JMath.Max(explicitR, 0), JMath.Max(explicitC, 0));
            // Each axis gets at least as many tracks as placement used and as the explicit grid
            // needs. Empty auto-fit tracks then collapse.
            grid.rows = AxisTracks(rowAxis, grid.rowExplicitStart, extent[0]);
            grid.cols = AxisTracks(colAxis, grid.colExplicitStart, extent[1]);
            CollapseAutoFit(grid.rows, rowAxis, grid.rowExplicitStart, automatics, true);
            CollapseAutoFit(grid.cols, colAxis, grid.colExplicitStart, automatics, false);
            return grid;
        }

        /// <summary>A definite limit of the box; a percentage resolves against the parent's definite height. <c>-1</c> otherwise.</summary>
        private static float BoxLimit(Box box, string prop)
        {
            ComputedStyle style = box.style;
            float limit = Limit(style, prop);
            if (limit >= 0f)
            {
                return limit;
            }
            CssValue v = style.Get(prop);
            // Example: a 50% value with a parent whose definite jx() value is 400 gives 200.
            if (v is CssValue.Length && ((CssValue.Length)v).IsPercentage() && box.parent != null && box.parent.style != null)
            {
                float parentHeight = Limit(box.parent.style, baa.bgq.jx());
                if (parentHeight >= 0f)
                {
                    return parentHeight * ((CssValue.Length)v).value / 100f;
                }
            }
            return -1f;
        }

        /// <summary>Clamps a definite size between a minimum and a maximum; negative limits are ignored.</summary>
        private static float Clamp(float value, float min, float max)
        {
            // A negative value is an indefinite size and passes through. Max applies before min,
            // so 500 with min 300 and max 200 gives 300.
            if (value < 0f)
            {
                return value;
            }
            if (max >= 0f)
            {
                value = JMath.Min(value, max);
            }
            if (!(min >= 0f))
            {
                return value;
            }
            return JMath.Max(value, min);
        }

        /// <summary>A definite non-percentage length of a property; <c>-1</c> otherwise.</summary>
        private static float Limit(ComputedStyle s, string prop)
        {
            CssValue v = s.Get(prop);
            // Percentages are refused because no basis is passed. BoxLimit adds a parent-based
            // fallback for them.
            if (v == null || !ComputedStyle.IsDefinite(v) || ComputedStyle.IsPercentageBased(v))
            {
                return -1f;
            }
            return ComputedStyle.Resolve(v, 0f, -1f);
        }

        /// <summary>The box's <c>order</c> value; <c>0</c> if absent.</summary>
        private static int OrderOf(Box box)
        {
            CssValue v = box.style != null ? box.style.Get(baa.bgq.ajv()) : null;
            if (!(v is CssValue.Num))
            {
                return 0;
            }
            // Non-integer order values are rounded.
            return JMath.Round(((CssValue.Num)v).value);
        }

        /// <summary>Normalizes the auto-flow declaration to a direction keyword optionally followed by the dense keyword.</summary>
        private static string AutoFlow(ComputedStyle s)
        {
            CssValue v = s.Get(baa.bgq.aPM());
            bool column = false;
            bool dense = false;
            // Keywords may appear in any order. Only the column and dense keywords are recognized;
            // anything else leaves the default row direction without dense.
            foreach (CssValue k in Flat(v))
            {
                if (k.IsKeyword(baa.bgq.aDe()))
                {
                    column = true;
                }
                else
                {
                    if (k.IsKeyword(baa.bgq.aPl()))
                    {
                        dense = true;
                    }
                }
            }
            return (column ? baa.bgq.aDe() : baa.bgq.ajQ()) + (dense ? baa.bgq.aPm() : baa.bgq.M());
        }

        /// <summary>Maps left/right content alignment onto start/end for the given direction.</summary>
        private static string Align(ComputedStyle s, bool rtl)
        {
            // Only the two physical keywords are remapped, and they swap roles when rtl is set.
            // All other values pass through.
            string a = AlignKeyword(s, baa.bgq.amK());
            if (JString.Equals(a, (object)baa.bgq.mb()))
            {
                return rtl ? baa.bgq.KU() : baa.bgq.Ku();
            }
            if (JString.Equals(a, (object)baa.bgq.Lg()))
            {
                return rtl ? baa.bgq.Ku() : baa.bgq.KU();
            }
            return a;
        }

        /// <summary>Distributes free space per content alignment, sets track offsets and returns the used length.</summary>
        private static float Offsets(List<GridLayout.Track> tracks, float available, float gap, string align)
        {
            int count = 0;
            float base_ = 0f;
            foreach (GridLayout.Track t in tracks)
            {
                if (!t.collapsed)
                {
                    count++;
                    base_ += t.base_;
                }
            }
            float used = base_ + gap * JMath.Max(0, count - 1);
            // Free space exists only with a definite size. It can be negative when the tracks
            // overflow.
            float free = available >= 0f ? available - used : 0f;
            // A missing keyword falls back to the default keyword akc(), which is handled together
            // with the stretch keyword below.
            if (align == null || JString.IsEmpty(align))
            {
                align = baa.bgq.akc();
            }
            // A prefixed value drops its five-character prefix. When the tracks overflow, the
            // value is replaced by Ku() instead.
            if (JString.StartsWith(align, baa.bgq.aPp()))
            {
                align = free < 0f ? baa.bgq.Ku() : JString.Substring(align, 5);
            }
            // For the default and stretch keywords, positive free space is split equally among
            // non-collapsed tracks whose max sizing is auto. Example: 90 free and three auto
            // tracks add 30 to each. With no auto track, the space stays free.
            if (JString.Equals(align, (object)baa.bgq.akc()) || JString.Equals(align, (object)baa.bgq.alC()))
            {
                if (free > 0f)
                {
                    int stretchy = 0;
                    foreach (GridLayout.Track t in tracks)
                    {
                        if (!t.collapsed && t.def.max.kind == 3)
                        {
                            stretchy++;
                        }
                    }
                    if (stretchy > 0)
                    {
                        float add = free / stretchy;
                        foreach (GridLayout.Track t in tracks)
                        {
                            if (!t.collapsed && t.def.max.kind == 3)
                            {
                                t.base_ += add;
                            }
                        }
                        used += free;
                        free = 0f;
                    }
                }
            }
            float x = 0f;
            float grow = 0f;
            // The remaining keywords set a leading offset x and an extra amount grow per gap.
            // Example with 120 free and three tracks: KU() and akG() give x 120, Lf() gives 60,
            // ami() adds 60 per gap, amJ() adds 40 per gap after 20, and amj() adds 30 per gap
            // after 30.
            if (available >= 0f)
            {
                if (JString.Equals(align, (object)baa.bgq.KU()) || JString.Equals(align, (object)baa.bgq.akG()))
                {
                    x = free;
                }
                else
                {
                    if (JString.Equals(align, (object)baa.bgq.Lf()))
                    {
                        x = free / 2f;
                    }
                    else
                    {
                        if (free > 0f && JString.Equals(align, (object)baa.bgq.ami()))
                        {
                            grow = count > 1 ? free / (count - 1) : 0f;
                        }
                        else
                        {
                            if (free > 0f && JString.Equals(align, (object)baa.bgq.amJ()))
                            {
                                grow = count > 0 ? free / count : 0f;
                                x = grow / 2f;
                            }
                            else
                            {
                                if (free > 0f && JString.Equals(align, (object)baa.bgq.amj()))
                                {
                                    grow = free / (count + 1);
                                    x = grow;
                                }
                            }
                        }
                    }
                }
            }
            // Offsets accumulate over non-collapsed tracks only, with the gap and grow placed
            // between them.
            float pos = x;
            bool first = true;
            foreach (GridLayout.Track t in tracks)
            {
                if (!t.collapsed)
                {
                    if (!first)
                    {
                        pos += gap + grow;
                    }
                    t.offset = pos;
                    pos += t.base_;
                    first = false;
                }
            }
            // A collapsed track takes the end of the preceding visible track, or x, so spans that
            // touch it have a defined offset.
            float last = x;
            foreach (GridLayout.Track t in tracks)
            {
                if (t.collapsed)
                {
                    t.offset = last;
                    continue;
                }
                last = t.offset + t.base_;
            }
            // The returned length includes stretch additions but not the alignment offsets.
            return used;
        }

        /// <summary>Size of the area spanned by tracks <c>c0..c1</c>, from the first to the last non-collapsed track.</summary>
        private static float Extent(List<GridLayout.Track> tiles, int c0, int c1, float gap)
        {
            // Collapsed tracks inside the span are skipped. Gaps and any alignment space between
            // the first and last visible track count toward the size. A span of only collapsed or
            // out-of-range tracks measures 0.
            if (((Collection<GridLayout.Track>)tiles).IsEmpty() || c0 >= ((Collection<GridLayout.Track>)tiles).Size())
            {
                return 0f;
            }
            c1 = JMath.Min(c1, ((Collection<GridLayout.Track>)tiles).Size());
            GridLayout.Track first = null;
            GridLayout.Track last = null;
            for (int i = c0; i < c1; i++)
            {
                GridLayout.Track t = tiles.Get(i);
                if (t.collapsed)
                {
                    continue;
                }
                if (first == null)
                {
                    first = t;
                }
                last = t;
            }
            if (first == null)
            {
                return 0f;
            }
            return last.offset + last.base_ - first.offset;
        }

        /// <summary>The start position of the area spanned by tracks <c>c0..c1</c>, relative to the content origin.</summary>
        /// <remarks>
        /// Without <paramref name="rtl"/> this is the first non-collapsed track's offset; with it the
        /// position is mirrored within <paramref name="areaSize"/>.
        /// </remarks>
        private static float OuterPosition(List<GridLayout.Track> cols, int c0, int c1, float gap, float areaSize, bool rtl, float extent)
        {
            if (((Collection<GridLayout.Track>)cols).IsEmpty() || c0 >= ((Collection<GridLayout.Track>)cols).Size())
            {
                return 0f;
            }
            float first = cols.Get(c0).offset;
            for (int i = c0; i < JMath.Min(c1, ((Collection<GridLayout.Track>)cols).Size()); i++)
            {
                if (!cols.Get(i).collapsed)
                {
                    first = cols.Get(i).offset;
                    break;
                }
            }
            if (!rtl)
            {
                return first;
            }
            // Example: mirrored within 300, a span that starts at 20 and is 100 long starts at
            // 180.
            return areaSize - first - extent;
        }

        /// <summary>Lays out an item's box within an area of the given size.</summary>
        private void DoLayout(Box box, float areaW, float areaH, GridLayout.Item item, bool honor)
        {
            // Edges resolve against the area width, or in vertical mode against the area height
            // floored at 0, since that height may be -1.
            engine.ComputeEdges(box, vertical ? JMath.Max(0f, areaH) : areaW);
            if (box is ReplacedBox)
            {
                // Replaced boxes are laid out directly. When honor is set and the element
                // stretches inline, its width fills the area minus margins, padding and borders.
                engine.LayoutReplaced((ReplacedBox)box, areaW, areaH, areaW);
                if (honor && Stretch(box, baa.bgq.aPQ(), baa.bgq.aPq(), baa.bgq.jX(), baa.bgq.aLE(), baa.bgq.aLD()))
                {
                    box.width = JMath.Max(0f, areaW - box.margin.Horizontal() - box.padding.Horizontal() - box.border.Horizontal());
                }
                return;
            }
            BlockBox bb = (BlockBox)box;
            // Clears any height override left by an earlier stretch in Position, so this layout
            // starts from the natural height.
            bb.definiteHeightOverride = -1f;
            ComputedStyle childStyle = bb.style;
            // A vertical-text item wraps its lines at a limit. The limit is a definite
            // non-percentage size through jx() if present, else the area height minus vertical
            // edges (at least 0.001), else -1 when the height is unknown.
            if (item != null && AreaIndependent(item))
            {
                CssValue h = childStyle.Get(baa.bgq.jx());
                bb.verticalWrapLimit = ComputedStyle.IsDefinite(h) && !ComputedStyle.IsPercentageBased(h) ? ComputedStyle.Resolve(h, 0f, -1f) : (areaH >= 0f ? JMath.Max(0.001f, areaH - Edges(bb)) : -1f);
            }
            float availW = areaW;
            // Items that do not stretch and lack a definite size through jX() get a fit-content
            // width: min(max(minW, maxW), max(minW, areaW)). Example: minW 50 and maxW 300 give
            // 200 in a 200 area and 50 in a 30 area. Vertical-text items take these bounds from
            // their wrapped contributions, other items from cached or freshly measured intrinsic
            // widths.
            if (!StretchesInline(bb, childStyle) && !ComputedStyle.IsDefinite(childStyle.Get(baa.bgq.jX())))
            {
                bool limitedHeight = item != null && AreaIndependent(item);
                float minW = limitedHeight ? IntrinsicSize(item, false) : item != null && item.minW >= 0f ? item.minW : Intrinsic.OuterMin(bb, ctx);
                float maxW = limitedHeight ? OuterMax(item, false) : item != null && item.maxW >= 0f ? item.maxW : Intrinsic.OuterMax(bb, ctx);
                availW = JMath.Min(JMath.Max(minW, maxW), JMath.Max(minW, areaW));
            }
            engine.ResolveWidth(bb, areaW, availW);
            bool wrapS = item != null && AreaIndependent(item);
            // Vertical-text items then get the fit width directly as their content width, clamped
            // by the inline limits, overriding ResolveWidth.
            if (wrapS && !ComputedStyle.IsDefinite(childStyle.Get(baa.bgq.jX())))
            {
                bb.width = JMath.Max(0f, ClampInline(bb, availW - bb.margin.Horizontal() - bb.padding.Horizontal() - bb.border.Horizontal()));
            }
            // Layout starts at the origin, and Position moves the box to its area afterwards.
            bb.x = 0f;
            bb.y = 0f;
            float natH = engine.LayoutContents(bb, null, areaH);
            // Unless its own size through jx() is definite, a vertical-text item's natural height
            // is its wrap limit clamped between its inline min and max content sizes.
            if (wrapS && bb.verticalWrapLimit > 0f && !ComputedStyle.IsDefinite(childStyle.Get(baa.bgq.jx())))
            {
                float[] itemInline = ItemInline(item);
                natH = JMath.Min(itemInline[1], JMath.Max(itemInline[0], bb.verticalWrapLimit));
            }
            engine.ApplyHeight(bb, natH, areaH);
        }

        /// <summary>
        /// Whether a replaced form control or media element stretches along an axis: no definite size,
        /// no auto margins, and a stretch or normal self-alignment.
        /// </summary>
        private static bool Stretch(Box box, string selfProp, string parentProp, string sizeProp, string marginStart, string marginEnd)
        {
            if (box.element == null || box.style == null || box.parent == null || box.parent.style == null)
            {
                return false;
            }
            // The tag is compared in lower case. One tag is excluded for three values of its type
            // attribute, with an absent type counting as empty. Apart from that tag, only three
            // other tags qualify.
            string tag = JString.ToLowerCase(box.element.GetTagName(), Locale.ENGLISH);
            if (JString.Equals(tag, (object)baa.bgq.aaL()))
            {
                string type = box.element.GetAttribute(baa.bgq.aal());
                type = type == null ? baa.bgq.M() : JString.ToLowerCase(type, Locale.ENGLISH);
                if (JString.Equals(type, (object)baa.bgq.gB()) || JString.Equals(type, (object)baa.bgq.qf()) || JString.Equals(type, (object)baa.bgq.KM()))
                {
                    return false;
                }
            }
            else
            {
                if (!JString.Equals(tag, (object)baa.bgq.aHi()) && !JString.Equals(tag, (object)baa.bgq.aHI()) && !JString.Equals(tag, (object)baa.bgq.aKE()))
                {
                    return false;
                }
            }
            ComputedStyle s = box.style;
            // A definite size, or an auto margin on either side, disables stretching along that
            // axis.
            if (ComputedStyle.IsDefinite(s.Get(sizeProp)) || Auto(s, marginStart) || Auto(s, marginEnd))
            {
                return false;
            }
            string a = Align(s, box.parent.style, selfProp, parentProp);
            return JString.Equals(a, (object)baa.bgq.akc()) || JString.Equals(a, (object)baa.bgq.alC());
        }

        /// <summary>
        /// True only for a present value that is auto. An absent value is not auto.
        /// </summary>
        private static bool Auto(ComputedStyle s, string prop)
        {
            CssValue v = s.Get(prop);
            return v != null && v.IsAuto();
        }

        /// <summary>An item's self-alignment, falling back to the container's item alignment, then to <c>normal</c>.</summary>
        private static string Align(ComputedStyle s, ComputedStyle p, string d, string parent)
        {
            string a = AlignKeyword(s, d);
            // The item's own value wins unless it is empty or the mf() keyword, the keyword
            // BaseSizing reads as auto. In those cases the container's item alignment applies.
            if (JString.IsEmpty(a) || JString.Equals(a, (object)baa.bgq.mf()))
            {
                a = AlignKeyword(p, parent);
            }
            if (!JString.IsEmpty(a))
            {
                return a;
            }
            return baa.bgq.akc();
        }

        /// <summary>Whether a block item stretches in the inline direction: no auto inline margins and a stretch or normal alignment.</summary>
        private bool StretchesInline(BlockBox box, ComputedStyle s)
        {
            if (Auto(s, baa.bgq.aLE()) || Auto(s, baa.bgq.aLD()))
            {
                return false;
            }
            // In a vertical container the inline axis is governed by the other pair of alignment
            // properties, so the property names swap. Without a parent style, the default keyword
            // is assumed.
            ComputedStyle ps = box.parent != null ? box.parent.style : null;
            bool verticalParent = ps != null && WritingMode.IsVertical(ps);
            string a = ps != null ? Align(s, ps, verticalParent ? baa.bgq.amH() : baa.bgq.aPQ(), verticalParent ? baa.bgq.amh() : baa.bgq.aPq()) : baa.bgq.akc();
            return JString.Equals(a, (object)baa.bgq.akc()) || JString.Equals(a, (object)baa.bgq.alC());
        }

        /// <summary>Lays out an item in its area, stretches it where aligned so, and moves it to its aligned position.</summary>
        private void Position(GridLayout.Item item, BlockBox container, float x, float y, float areaW, float areaH, bool rtl)
        {
            Box box = item.box;
            ComputedStyle style = box.style;
            ComputedStyle parentStyle = container.style;
            bool replaced = box is ReplacedBox;
            // In vertical mode the alignment properties swap roles, so justify always refers to
            // the x axis and alignSelf to the y axis.
            string justify = vertical ? Align(style, parentStyle, baa.bgq.amH(), baa.bgq.amh()) : Align(style, parentStyle, baa.bgq.aPQ(), baa.bgq.aPq());
            string alignSelf = vertical ? Align(style, parentStyle, baa.bgq.aPQ(), baa.bgq.aPq()) : Align(style, parentStyle, baa.bgq.amH(), baa.bgq.amh());
            // The item is laid out again in its definite area, this time with replaced-element
            // stretch honored.
            DoLayout(box, areaW, areaH, item, true);
            bool autoTop = Auto(style, baa.bgq.aLc());
            bool autoBottom = Auto(style, baa.bgq.aLd());
            bool autoLeft = Auto(style, baa.bgq.aLE());
            bool autoRight = Auto(style, baa.bgq.aLD());
            // Replaced elements stretch in the block axis only through Stretch. The block-box
            // stretch below excludes them for the default keyword.
            if (replaced && Stretch(box, baa.bgq.amH(), baa.bgq.amh(), baa.bgq.jx(), baa.bgq.aLc(), baa.bgq.aLd()))
            {
                box.height = JMath.Max(0f, areaH - box.margin.Vertical() - box.padding.Vertical() - box.border.Vertical());
            }
            // Block boxes stretch under the stretch keyword, or under the default keyword, when
            // they have no vertical auto margin and no definite size via jx(). The stretched
            // height is clamped by min and max and relaid only if it differs by more than 0.01.
            // Flex containers are relaid through FlexLayout, and Translate restores the position
            // that the relayout may have moved.
            if ((JString.Equals(alignSelf, (object)baa.bgq.alC()) || (JString.Equals(alignSelf, (object)baa.bgq.akc()) && !replaced)) && !autoTop && !autoBottom && !ComputedStyle.IsDefinite(style.Get(baa.bgq.jx())) && box is BlockBox)
            {
                float stretched = areaH - box.margin.Vertical() - box.padding.Vertical() - box.border.Vertical();
                stretched = JMath.Max(0f, AdjustSize(box, stretched, areaH));
                if (JMath.Abs(stretched - box.height) > 0.01f)
                {
                    BlockBox bb = (BlockBox)box;
                    float oldX = bb.x;
                    float oldY = bb.y;
                    bb.definiteHeightOverride = stretched;
                    if (bb.kind.GetValueOrDefault() == BlockBox.Kind.FLEX)
                    {
                        new FlexLayout(ctx, engine).Layout(bb, stretched, stretched);
                    }
                    else
                    {
                        engine.LayoutContents(bb, null, areaH);
                    }
                    bb.height = stretched;
                    bb.Translate(oldX - bb.x, oldY - bb.y);
                }
            }
            float outerW = box.MarginWidth();
            float outerH = box.MarginHeight();
            float freeW = areaW - outerW;
            float freeH = areaH - outerH;
            // Auto margins take precedence over justification. Both auto center the box, one auto
            // pushes it to the other side, and negative free space is ignored for them.
            float dx;
            if (autoLeft && autoRight)
            {
                dx = JMath.Max(0f, freeW) / 2f;
            }
            else if (autoLeft)
            {
                dx = JMath.Max(0f, freeW);
            }
            else if (autoRight)
            {
                dx = 0f;
            }
            else if (JString.Equals(justify, (object)baa.bgq.mb()))
            {
                // The two physical keywords align without direction mirroring.
                dx = 0f;
            }
            else if (JString.Equals(justify, (object)baa.bgq.Lg()))
            {
                dx = freeW;
            }
            else if (JString.Equals(justify, (object)baa.bgq.aPR()) || JString.Equals(justify, (object)baa.bgq.aPr()))
            {
                // For the two self-relative keywords, the item's own writing mode or direction
                // decides the side. aPR() aligns to the end when the item is flipped, and aPr()
                // when it is not.
                bool flipped = WritingMode.IsVertical(style) ? WritingMode.IsVerticalRL(style) : JString.Equals(baa.bgq.aHG(), (object)style.Keyword(baa.bgq.aHf()));
                dx = JString.Equals(justify, (object)baa.bgq.aPR()) == flipped ? freeW : 0f;
            }
            else
            {
                // Other keywords go through Free and are mirrored in RTL.
                float off = Free(justify, freeW, false, false);
                dx = rtl ? freeW - off : off;
            }
            float dy;
            bool selfAlign = JString.Equals(alignSelf, (object)baa.bgq.aPR()) || JString.Equals(alignSelf, (object)baa.bgq.aPr());
            if (autoTop && autoBottom)
            {
                dy = JMath.Max(0f, freeH) / 2f;
            }
            else if (autoTop)
            {
                dy = JMath.Max(0f, freeH);
            }
            else if (autoBottom)
            {
                dy = 0f;
            }
            else if (selfAlign && WritingMode.IsVertical(style))
            {
                // In a vertical item, aPR() aligns to the end when the item is RTL and aPr() when
                // it is not. In other items, aPr() aligns to the end.
                bool itemRtl = JString.Equals(baa.bgq.aHG(), (object)style.Keyword(baa.bgq.aHf()));
                dy = JString.Equals(alignSelf, (object)baa.bgq.aPR()) == itemRtl ? freeH : 0f;
            }
            else if (selfAlign)
            {
                dy = JString.Equals(alignSelf, (object)baa.bgq.aPr()) ? freeH : 0f;
            }
            else if (vertical && (JString.Equals(alignSelf, (object)baa.bgq.mb()) || JString.Equals(alignSelf, (object)baa.bgq.Lg())))
            {
                // In vertical mode the physical keywords apply to the y axis without mirroring.
                dy = JString.Equals(alignSelf, (object)baa.bgq.Lg()) ? freeH : 0f;
            }
            else
            {
                // Remaining values use Free and are mirrored under the vertical container's
                // direction.
                float off = Free(alignSelf, freeH, false, false);
                dy = directionRtl ? freeH - off : off;
            }
            // box.x and box.y mark the content edge, so margin, border and padding are added to
            // the area corner plus the alignment offset.
            float nx = x + dx + box.margin.left + box.border.left + box.padding.left;
            float ny = y + dy + box.margin.top + box.border.top + box.padding.top;
            box.Translate(nx - box.x, ny - box.y);
        }

        /// <summary>Clamps a height by the box's <c>max-height</c> and <c>min-height</c>.</summary>
        /// <remarks>Percentages apply only when <c>availableH >= 0</c>.</remarks>
        private static float AdjustSize(Box box, float natH, float availableH)
        {
            ComputedStyle eff = box.style;
            // Max applies before min, so min wins on conflict. A percentage limit is skipped when
            // availableH is negative and otherwise resolves against it.
            CssValue mx = eff.Get(baa.bgq.alD());
            if (mx != null && ComputedStyle.IsDefinite(mx))
            {
                if (!ComputedStyle.IsPercentageBased(mx) || !(availableH < 0f))
                {
                    natH = JMath.Min(natH, ComputedStyle.Resolve(mx, JMath.Max(availableH, 0f), natH));
                }
            }
            CssValue mn = eff.Get(baa.bgq.akt());
            if (mn != null && ComputedStyle.IsDefinite(mn))
            {
                if (!ComputedStyle.IsPercentageBased(mn) || !(availableH < 0f))
                {
                    natH = JMath.Max(natH, ComputedStyle.Resolve(mn, JMath.Max(availableH, 0f), 0f));
                }
            }
            return natH;
        }

        /// <summary>The offset of an aligned box within the free space of its area.</summary>
        private static float Free(string a, float free, bool atStart, bool rtl)
        {
            // A prefixed value returns 0 when free is negative; otherwise its five-character
            // prefix is dropped.
            if (JString.StartsWith(a, baa.bgq.aPp()))
            {
                if (free < 0f)
                {
                    return 0f;
                }
                a = JString.Substring(a, 5);
            }
            // Lf() centers. KU(), akG() and aPr() take all the free space, as does Lg() when
            // atStart is set. Every other value yields 0.
            if (JString.Equals(a, (object)baa.bgq.Lf()))
            {
                return free / 2f;
            }
            if (JString.Equals(a, (object)baa.bgq.KU()) || JString.Equals(a, (object)baa.bgq.akG()) || JString.Equals(a, (object)baa.bgq.aPr()) || atStart && JString.Equals(a, (object)baa.bgq.Lg()))
            {
                return free;
            }
            return 0f;
        }

        /// <summary>
        /// Records the item's grid area relative to the container's padding box as
        /// <c>{x, y, width, height, rtl}</c>; a NaN height means the area's block end is open.
        /// </summary>
        /// <param name="item">The item whose box receives the area.</param>
        /// <param name="grid">The laid-out grid.</param>
        /// <param name="container">The grid container box.</param>
        private void AreaOf(GridLayout.Item item, GridLayout.Grid grid, BlockBox container, float gapIn, float gapBl, bool rtl)
        {
            Box box = item.box;
            ComputedStyle style = box.style;
            // The inline line properties are the column ones in horizontal mode and the row ones
            // in vertical mode, and the block pair is the other two.
            string lo = vertical ? baa.bgq.aPj() : baa.bgq.aPk();
            string hi = vertical ? baa.bgq.aPK() : baa.bgq.aPL();
            string lo_b = vertical ? baa.bgq.aPk() : baa.bgq.aPj();
            string hi_b = vertical ? baa.bgq.aPL() : baa.bgq.aPK();
            // The inline padding sides swap in RTL, so padBefore is the padding on the side where
            // the tracks start.
            float[] inlineSpan = SpanBounds(grid.cols, grid.colAxis.lines, grid.colExplicitStart, Pos_(style.Get(lo)), Pos_(style.Get(hi)), container.width, gapIn, rtl ? container.padding.right : container.padding.left, rtl ? container.padding.left : container.padding.right);
            // The block end is known only in vertical mode, where it is verticalExtent. Horizontal
            // mode passes NaN, which leaves that end open.
            float hAvail = vertical ? verticalExtent : float.NaN;
            float[] blockSpan = SpanBounds(grid.rows, grid.rowAxis.lines, grid.rowExplicitStart, Pos_(style.Get(lo_b)), Pos_(style.Get(hi_b)), hAvail, gapBl, directionRtl ? container.padding.bottom : container.padding.top, directionRtl ? container.padding.top : container.padding.bottom);
            float areaW = container.width + container.padding.Horizontal();
            float start = 0f;
            float span = areaW;
            // Without an inline span, the area covers the whole padding-box width. In RTL the
            // start is mirrored: with areaW 400 and a span from 50 to 150, the start is 250.
            if (inlineSpan != null)
            {
                start = inlineSpan[0];
                span = inlineSpan[1] - inlineSpan[0];
                if (rtl)
                {
                    start = areaW - inlineSpan[1];
                }
            }
            float bl = 0f;
            float areaH = float.NaN;
            // A NaN end stays NaN; otherwise the height is the span length, floored at 0. In
            // vertical RTL the block start is mirrored within the extent plus padding.
            if (blockSpan != null)
            {
                bl = blockSpan[0];
                areaH = JFloat.IsNaN(blockSpan[1]) ? float.NaN : JMath.Max(0f, blockSpan[1] - blockSpan[0]);
                if (vertical && directionRtl && !JFloat.IsNaN(blockSpan[1]))
                {
                    bl = verticalExtent + container.padding.Vertical() - blockSpan[1];
                }
            }
            else
            {
                // Without block lines, vertical mode covers the whole extent plus padding, and
                // horizontal mode leaves the height open.
                if (vertical)
                {
                    areaH = verticalExtent + container.padding.Vertical();
                }
            }
            // The fifth entry stores rtl as 1 or 0.
            box.gridArea = new float[] { start, bl, JMath.Max(0f, span), areaH, rtl ? 1 : 0 };
        }

        /// <summary>Start and end of an absolutely positioned item's area along one axis, or null if both sides are auto.</summary>
        /// <param name="tiles">Tracks of the axis.</param>
        /// <param name="range">Named lines of the axis.</param>
        /// <param name="gridStart">Index of the first explicit track on this axis.</param>
        /// <param name="colStart">Start placement.</param>
        /// <param name="rowStart">End placement.</param>
        /// <param name="contentSize">Content size of the axis; NaN if the open end is unknown.</param>
        /// <param name="gap">Gap between tracks.</param>
        /// <param name="padBefore">Padding before the first track.</param>
        /// <param name="padAfter">Padding after the content.</param>
        /// <returns><c>{start, end}</c> relative to the padding box; the end may be NaN.</returns>
        private static float[] SpanBounds(List<GridLayout.Track> tiles, GridLayout.Lines range, int gridStart, GridLayout.Pos colStart, GridLayout.Pos rowStart, float contentSize, float gap, float padBefore, float padAfter)
        {
            bool cInline = colStart.kind == 1;
            bool cBin = rowStart.kind == 1;
            int a;
            int b;
            // With two lines, reversed lines are swapped and equal lines widened to a span of one,
            // as in DefPlacement.
            if (cInline && cBin)
            {
                a = ResolveLine(colStart, range, baa.bgq.aPG());
                b = ResolveLine(rowStart, range, baa.bgq.aPg());
                if (b < a)
                {
                    int swap = a;
                    a = b;
                    b = swap;
                }
                if (a == b)
                {
                    b = a + 1;
                }
            }
            else
            {
                // With one line and an optional span on the other side, an auto other side leaves
                // that end open (int.MinValue).
                if (cInline)
                {
                    a = ResolveLine(colStart, range, baa.bgq.aPG());
                    b = rowStart.kind == 2 ? EndLine(a, rowStart, range) : int.MinValue;
                }
                else
                {
                    if (cBin)
                    {
                        b = ResolveLine(rowStart, range, baa.bgq.aPg());
                        a = colStart.kind == 2 ? StartLine(b, colStart, range) : int.MinValue;
                    }
                    else
                    {
                        // If neither side is a line, the item is not placed on this axis.
                        return null;
                    }
                }
            }
            bool open0 = a == int.MinValue;
            bool open1 = b == int.MinValue;
            int start = open0 ? 0 : a - 1 + gridStart;
            int end = open1 ? 0 : b - 1 + gridStart;
            if (start < 0 || start > ((Collection<GridLayout.Track>)tiles).Size())
            {
                open0 = true;
            }
            if (end < 0 || end > ((Collection<GridLayout.Track>)tiles).Size())
            {
                open1 = true;
            }
            float s;
            if (open0)
            {
                s = 0f;
            }
            else
            {
                // An index equal to the track count starts at the end of the last track.
                if (start < ((Collection<GridLayout.Track>)tiles).Size())
                {
                    s = padBefore + tiles.Get(start).offset;
                }
                else
                {
                    GridLayout.Track prev = tiles.Get(((Collection<GridLayout.Track>)tiles).Size() - 1);
                    s = padBefore + prev.offset + prev.base_;
                }
            }
            float f;
            if (open1)
            {
                // An open end reaches the far padding edge when the content size is known, and
                // stays NaN otherwise.
                f = JFloat.IsNaN(contentSize) ? float.NaN : padBefore + contentSize + padAfter;
            }
            else
            {
                // The end is the far edge of the track before the end line. An end at index 0 sits
                // at the first track's start.
                if (end > 0 && end - 1 < ((Collection<GridLayout.Track>)tiles).Size())
                {
                    GridLayout.Track prev = tiles.Get(end - 1);
                    f = padBefore + prev.offset + prev.base_;
                }
                else
                {
                    f = padBefore + (((Collection<GridLayout.Track>)tiles).IsEmpty() ? 0f : tiles.Get(0).offset);
                }
            }
            // A finite end is clamped so it is not before the start.
            return new float[] { s, JFloat.IsNaN(f) ? f : JMath.Max(s, f) };
        }

        /// <summary>Auto-places items that lack a definite position along the flow direction.</summary>
        /// <returns><c>{rowCount, columnCount}</c>.</returns>
        private static int[] ExtendAutoSpan(List<GridLayout.Item> items, bool byColumn, bool dense, int explicitR, int explicitC)
        {
            // Works in flow-relative arrays: r0/r1 run across the lines of the flow and c0/c1
            // along a line. cDef and rDef say whether the r and c positions are definite, and
            // colSpan/rowSpan hold the spans along r and c. For row flow r is the row axis; column
            // flow swaps the axes.
            int n = ((Collection<GridLayout.Item>)items).Size();
            int[] r0 = new int[n];
            int[] r1 = new int[n];
            int[] c0 = new int[n];
            int[] c1 = new int[n];
            bool[] cDef = new bool[n];
            bool[] rDef = new bool[n];
            int[] rowSpan = new int[n];
            int[] colSpan = new int[n];
            for (int i = 0; i < n; i++)
            {
                GridLayout.Item it = items.Get(i);
                if (byColumn)
                {
                    cDef[i] = it.colDefinite;
                    r0[i] = it.c0;
                    r1[i] = it.c1;
                    colSpan[i] = it.colSpan;
                    rDef[i] = it.rowDefinite;
                    c0[i] = it.r0;
                    c1[i] = it.r1;
                    rowSpan[i] = it.rowSpan;
                }
                else
                {
                    cDef[i] = it.rowDefinite;
                    r0[i] = it.r0;
                    r1[i] = it.r1;
                    colSpan[i] = it.rowSpan;
                    rDef[i] = it.colDefinite;
                    c0[i] = it.c0;
                    c1[i] = it.c1;
                    rowSpan[i] = it.colSpan;
                }
            }
            // major starts as the line width (cells along c) and minor as the line count. Definite
            // c ends and auto c spans widen the line so every item fits.
            int major = byColumn ? explicitR : explicitC;
            int minor = byColumn ? explicitC : explicitR;
            for (int i = 0; i < n; i++)
            {
                if (rDef[i])
                {
                    major = JMath.Max(major, c1[i]);
                }
                else
                {
                    major = JMath.Max(major, rowSpan[i]);
                }
                if (cDef[i])
                {
                    minor = JMath.Max(minor, r1[i]);
                }
            }
            // declN keeps the width before the floor of 1. It is restored when there are no items,
            // so an empty grid without explicit tracks gets no tracks.
            int declN = major;
            major = JMath.Max(1, major);
            GridLayout.Occupancy flag = new GridLayout.Occupancy(major);
            // Fully definite items claim their cells first.
            for (int i = 0; i < n; i++)
            {
                if (cDef[i] && rDef[i])
                {
                    flag.Mark(r0[i], r1[i], c0[i], c1[i]);
                }
            }
            Map<int?, int?> cursorByTrack = new HashMap<int?, int?>();
            // Items locked to a line but auto along it search that line from a cursor kept per
            // start line, or from 0 when dense. The width grows when an item would overrun it.
            for (int i = 0; i < n; i++)
            {
                if (cDef[i] && !rDef[i])
                {
                    int col = dense ? 0 : cursorByTrack.ContainsKey((object)r0[i]) ? cursorByTrack.Get((object)r0[i]).Value : 0;
                    while (true)
                    {
                        if (col + rowSpan[i] > flag.minor)
                        {
                            flag.minor = col + rowSpan[i];
                            major = flag.minor;
                        }
                        if (flag.Free(r0[i], r1[i], col, col + rowSpan[i]))
                        {
                            break;
                        }
                        col++;
                    }
                    c0[i] = col;
                    c1[i] = col + rowSpan[i];
                    rDef[i] = true;
                    flag.Mark(r0[i], r1[i], c0[i], c1[i]);
                    cursorByTrack.Put(r0[i], c1[i]);
                }
            }
            // Remaining items are auto across lines. minor_track is the current line and last the
            // position along it; both carry over between items unless dense resets them.
            int minor_track = 0;
            int last = 0;
            for (int i = 0; i < n; i++)
            {
                if (cDef[i])
                {
                    continue;
                }
                // An item with a definite position along the line moves to the next line if that
                // position is behind the cursor, then further down until its cells are free.
                if (rDef[i])
                {
                    if (dense)
                    {
                        minor_track = 0;
                    }
                    else
                    {
                        if (c0[i] < last)
                        {
                            minor_track++;
                        }
                    }
                    last = c0[i];
                    while (!flag.Free(minor_track, minor_track + colSpan[i], c0[i], c1[i]))
                    {
                        minor_track++;
                    }
                }
                else
                {
                    if (dense)
                    {
                        minor_track = 0;
                        last = 0;
                    }
                    while (true)
                    {
                        bool here = false;
                        for (; last + rowSpan[i] <= major; last++)
                        {
                            if (flag.Free(minor_track, minor_track + colSpan[i], last, last + rowSpan[i]))
                            {
                                here = true;
                                break;
                            }
                        }
                        if (here)
                        {
                            break;
                        }
                        minor_track++;
                        last = 0;
                    }
                    c0[i] = last;
                    c1[i] = last + rowSpan[i];
                    rDef[i] = true;
                }
                r0[i] = minor_track;
                r1[i] = minor_track + colSpan[i];
                cDef[i] = true;
                flag.Mark(r0[i], r1[i], c0[i], c1[i]);
                // In non-dense mode the cursor stays at the placed item's start. Its marked cells
                // push the next search past it.
                if (!dense)
                {
                    last = c1[i] - rowSpan[i];
                }
            }
            // Results are written back in absolute orientation, and minor grows to cover the last
            // line used.
            for (int i = 0; i < n; i++)
            {
                minor = JMath.Max(minor, r1[i]);
                GridLayout.Item it = items.Get(i);
                if (byColumn)
                {
                    it.c0 = r0[i];
                    it.c1 = r1[i];
                    it.r0 = c0[i];
                    it.r1 = c1[i];
                }
                else
                {
                    it.r0 = r0[i];
                    it.r1 = r1[i];
                    it.c0 = c0[i];
                    it.c1 = c1[i];
                }
            }
            if (n == 0)
            {
                major = declN;
            }
            // Returns {row count, column count} in both flow modes.
            if (!byColumn)
            {
                return new int[] { minor, major };
            }
            return new int[] { major, minor };
        }

        /// <summary>Builds the track list of an axis from its explicit tracks, repeating implicit tracks before and after.</summary>
        private static List<GridLayout.Track> AxisTracks(GridLayout.Axis s, int start, int end)
        {
            // Tracks before start come from the implicit list cycled backwards, so the track just
            // before the explicit grid takes the last implicit definition. Tracks after the
            // explicit ones cycle forwards. Example: implicit [a, b] with start 3 gives b, a, b
            // before the explicit tracks.
            end = JMath.Max(end, start + ((Collection<GridLayout.TrackDef>)s.explicit_).Size());
            List<GridLayout.Track> tracks = new ArrayList<GridLayout.Track>(end);
            int lib = ((Collection<GridLayout.TrackDef>)s.implicit_).Size();
            for (int i = 0; i < end; i++)
            {
                GridLayout.Track t = new GridLayout.Track();
                int k = i - start;
                if (k >= 0 && k < ((Collection<GridLayout.TrackDef>)s.explicit_).Size())
                {
                    t.def = s.explicit_.Get(k);
                }
                else
                {
                    if (k >= ((Collection<GridLayout.TrackDef>)s.explicit_).Size())
                    {
                        t.def = s.implicit_.Get((k - ((Collection<GridLayout.TrackDef>)s.explicit_).Size()) % lib);
                    }
                    else
                    {
                        int j = -k - 1;
                        t.def = s.implicit_.Get(lib - 1 - j % lib);
                    }
                }
                ((Collection<GridLayout.Track>)tracks).Add(t);
            }
            return tracks;
        }

        /// <summary>Collapses empty tracks created by an auto-fit repeat.</summary>
        private static void CollapseAutoFit(List<GridLayout.Track> tracks, GridLayout.Axis spec, int start, List<GridLayout.Item> items, bool rows)
        {
            // Only auto-fit tracks are considered, and one collapses when no in-flow item covers
            // its index. Absolutely positioned children are not in items, so they do not keep a
            // track open.
            for (int i = 0; i < ((Collection<bool?>)spec.autoFit).Size(); i++)
            {
                if (!spec.autoFit.Get(i).Value)
                {
                    continue;
                }
                int idx = start + i;
                bool occupied = false;
                foreach (GridLayout.Item it in items)
                {
                    int i0 = rows ? it.r0 : it.c0;
                    int i1 = rows ? it.r1 : it.c1;
                    if (idx >= i0 && idx < i1)
                    {
                        occupied = true;
                        break;
                    }
                }
                if (!occupied && idx >= 0 && idx < ((Collection<GridLayout.Track>)tracks).Size())
                {
                    tracks.Get(idx).collapsed = true;
                }
            }
        }

        /// <summary>
        /// Sizes the tracks of one axis: initial sizes, intrinsic contributions, free-space
        /// distribution and flexible tracks.
        /// </summary>
        private void TrackSizes(List<GridLayout.Track> tiles, List<GridLayout.Item> boxes, bool rows, float available, float gap, System.Nullable<GridLayout.Constraint> simulate)
        {
            // Initial sizes: the base comes from a definite min sizing or is 0, and growth comes
            // from a definite max sizing or is infinite, never below the base. Collapsed tracks
            // are pinned at 0.
            foreach (GridLayout.Track t in tiles)
            {
                t.infinitelyGrowable = false;
                if (t.collapsed)
                {
                    t.base_ = 0f;
                    t.growth = 0f;
                    continue;
                }
                float min = t.def.min.Length(available);
                t.base_ = min >= 0f ? min : 0f;
                float max = t.def.max.Length(available);
                t.growth = max >= 0f ? max : float.PositiveInfinity;
                if (t.growth < t.base_)
                {
                    t.growth = t.base_;
                }
            }
            // Content-based sizing runs only when there are items.
            if (!((Collection<GridLayout.Item>)boxes).IsEmpty())
            {
                SizeIntrinsicTracks(tiles, boxes, rows, available, gap, simulate);
            }
            // Growth limits that are still infinite after content sizing fall back to the base.
            foreach (GridLayout.Track t in tiles)
            {
                if (JFloat.IsInfinite(t.growth))
                {
                    t.growth = t.base_;
                }
            }
            float free = Distribute(tiles, available, gap);
            // When measuring max-content, or in real layout with an indefinite size, tracks grow
            // to their limits. Otherwise RentTrack shares out positive free space. MIN measurement
            // keeps the bases.
            if (simulate == GridLayout.Constraint.MAX || (available < 0f && simulate == GridLayout.Constraint.NONE))
            {
                foreach (GridLayout.Track t in tiles)
                {
                    t.base_ = JMath.Max(t.base_, t.growth);
                }
            }
            else
            {
                if (free > 0f && simulate == GridLayout.Constraint.NONE)
                {
                    RentTrack(tiles, free);
                }
            }
            // Flexible tracks are sized last, from the space left or from their contents.
            Expand(tiles, boxes, rows, available, gap, simulate);
        }

        /// <summary>
        /// The space left after the track bases and gaps.
        /// </summary>
        /// <returns>Free space, or <c>-1</c> when the available size is indefinite.</returns>
        private static float Distribute(List<GridLayout.Track> tiles, float available, float gap)
        {
            if (available < 0f)
            {
                return -1f;
            }
            float used = 0f;
            int count = 0;
            foreach (GridLayout.Track t in tiles)
            {
                if (!t.collapsed)
                {
                    used += t.base_;
                    count++;
                }
            }
            // Example: 500 available, bases 100 and 200 and a gap of 10 leave 190.
            return available - used - gap * JMath.Max(0, count - 1);
        }

        /// <summary>
        /// Shares free space equally among tracks whose base is below their growth limit,
        /// raising each at most to its limit.
        /// </summary>
        private static void RentTrack(List<GridLayout.Track> tiles, float budget)
        {
            int optonalloop;
            foreach (GridLayout.Track t in tiles)
            {
                // Collapsed tracks and tracks already at their limit take no space.
                t.frozen = t.collapsed || t.base_ >= t.growth;
            }
            optonalloop = 0;
            // Each round splits the budget equally among open tracks, and each takes at most its
            // remaining room; a track that reaches its limit freezes. Example: 90 for tracks with
            // room 10, 100 and 100 gives 10, 30 and 30 in round one, then 10 more to each open
            // track. Rounds are capped at 1000 and stop once nothing grows.
            while (budget > 0.01f && optonalloop++ < 1000)
            {
                int open = 0;
                foreach (GridLayout.Track t in tiles)
                {
                    if (!t.frozen)
                    {
                        open++;
                    }
                }
                if (open == 0)
                {
                    break;
                }
                float share = budget / open;
                float growth = 0f;
                foreach (GridLayout.Track t in tiles)
                {
                    if (!t.frozen)
                    {
                        float take = JMath.Min(share, t.growth - t.base_);
                        t.base_ += take;
                        growth += take;
                        if (t.base_ >= t.growth - 0.001f)
                        {
                            t.frozen = true;
                        }
                    }
                }
                budget -= growth;
                if (growth <= 0.0001f)
                {
                    break;
                }
            }
        }

        /// <summary>Whether a sizing function is content-based or an unresolvable length.</summary>
        private static bool UnconstrainedIntrinsic(GridLayout.Sizing limit, float available)
        {
            // SizeIntrinsicTracks uses this to pick the flexible tracks whose minimum is
            // content-based.
            return limit.kind == 1 || limit.kind == 2 || limit.kind == 3 || limit.kind == 5 || (limit.kind == 0 && limit.Length(available) < 0f);
        }

        /// <summary>The kind of a track's min sizing; an unresolvable length counts as auto.</summary>
        private static int Minimum(GridLayout.Track t, float available)
        {
            // Example: a 30% min with an indefinite available size is sized like auto (kind 3).
            GridLayout.Sizing min = t.def.min;
            if (min.kind == 0 && min.Length(available) < 0f)
            {
                return 3;
            }
            return min.kind;
        }

        /// <summary>The kind of a track's max sizing; an unresolvable length counts as auto.</summary>
        private static int FitCap(GridLayout.Track t, float available)
        {
            GridLayout.Sizing max = t.def.max;
            if (max.kind == 0 && max.Length(available) < 0f)
            {
                return 3;
            }
            return max.kind;
        }

        /// <summary>Whether any track uses a percentage length.</summary>
        private static bool HasIntrinsicAuto(List<GridLayout.Track> tiles)
        {
            // Callers use this to decide whether tracks need sizing again once the axis size is
            // known.
            foreach (GridLayout.Track t in tiles)
            {
                if (t.def.min.kind == 0 && t.def.min.pct >= 0f || (t.def.max.kind == 0 && t.def.max.pct >= 0f))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Whether an item spans a flexible track on the given axis.
        /// </summary>
        private static bool SpansFlexible(List<GridLayout.Track> tiles, GridLayout.Item box, bool rows)
        {
            int start = rows ? box.r0 : box.c0;
            int end = rows ? box.r1 : box.c1;
            for (int i = start; i < end && i < ((Collection<GridLayout.Track>)tiles).Size(); i++)
            {
                if (tiles.Get(i).def.max.kind == 4)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True for block items that have inline content and a vertical writing mode of their own.
        /// Their text runs along the rows, so their widths depend on the row area and get special
        /// handling throughout.
        /// </summary>
        private static bool AreaIndependent(GridLayout.Item it)
        {
            return it.box is BlockBox && ((BlockBox)it.box).inlineChildren && WritingMode.IsVertical(it.box.style);
        }

        /// <summary>
        /// Computed once per Item and cached. Index 0 serves as the lower inline bound and index 1
        /// as the upper.
        /// </summary>
        private float[] ItemInline(GridLayout.Item it)
        {
            if (it.inline == null)
            {
                it.inline = VerticalTextLayout.InlineContentSizes(ctx, (BlockBox)it.box);
            }
            return it.inline;
        }

        /// <summary>
        /// Vertical margins, padding and borders of the box.
        /// </summary>
        private static float Edges(Box b)
        {
            return b.margin.Vertical() + b.padding.Vertical() + b.border.Vertical();
        }

        /// <summary>
        /// Width of a vertical-text item whose lines wrap at the known block size: the wrapped line count times
        /// the line height, clamped by the width limits, plus inline edges.
        /// </summary>
        private float BlockSize(GridLayout.Item it)
        {
            BlockBox box = (BlockBox)it.box;
            // The wrap limit comes from the first available of three sources: a definite size
            // through jx() (percentages only with a known rowBasis), the recorded areaHeight minus
            // edges, or the summed definite max sizes of the item's rows plus gaps minus edges.
            float limit = -1f;
            CssValue l = box.style.Get(baa.bgq.jx());
            if (ComputedStyle.IsDefinite(l) && (!ComputedStyle.IsPercentageBased(l) || rowBasis >= 0f))
            {
                limit = ComputedStyle.Resolve(l, JMath.Max(rowBasis, 0f), -1f);
            }
            else
            {
                if (it.areaHeight >= 0f)
                {
                    limit = JMath.Max(0.001f, it.areaHeight - Edges(box));
                }
                else
                {
                    if (rowTracks != null)
                    {
                        float size = 0f;
                        // An indefinite row sets -2, which ends the loop and leaves no definite
                        // limit.
                        for (int i = it.r0; i < it.r1 && limit == -1f; i++)
                        {
                            float max = i < ((Collection<GridLayout.Track>)rowTracks).Size() ? rowTracks.Get(i).def.max.Length(rowBasis) : -1f;
                            if (max < 0f)
                            {
                                limit = -2f;
                                continue;
                            }
                            size += max;
                        }
                        // Example: rows with maxes of 100 and 80, a row gap of 10 and 20 of edges
                        // give 170.
                        if (limit == -1f)
                        {
                            limit = JMath.Max(0.001f, size + rowGapPx * (it.r1 - it.r0 - 1) - Edges(box));
                        }
                    }
                }
            }
            // Without row tracks, the limit stays -1. The column count from WrappedColumns times
            // the line height (at least 1) gives the width.
            int lines = VerticalTextLayout.WrappedColumns(ctx, box, limit);
            float size_0 = JMath.Max(1f, box.style.LineHeight()) * lines;
            float max_0 = Limit(box.style, baa.bgq.ala());
            if (max_0 >= 0f)
            {
                size_0 = JMath.Min(size_0, max_0);
            }
            float min_0 = Limit(box.style, baa.bgq.alB());
            if (min_0 >= 0f)
            {
                size_0 = JMath.Max(size_0, min_0);
            }
            return size_0 + InlineEdges(box);
        }

        /// <summary>An item's min-content contribution along the given axis.</summary>
        private float IntrinsicSize(GridLayout.Item it, bool max)
        {
            // The max flag selects the row axis, not max-content: true returns the block
            // contribution and false the column contribution. Vertical-text items without a
            // definite size on that axis use their inline min size on rows and their wrapped width
            // on columns. Other items use their laid-out height on rows and a cached outer
            // min-content width on columns.
            if (AreaIndependent(it))
            {
                if (!ComputedStyle.IsDefinite(it.box.style.Get(max ? baa.bgq.jx() : baa.bgq.jX())))
                {
                    if (max)
                    {
                        return ItemInline(it)[0] + Edges(it.box);
                    }
                    if (it.minW < 0f)
                    {
                        it.minW = BlockSize(it);
                    }
                    return it.minW;
                }
            }
            if (max)
            {
                return it.height;
            }
            if (it.minW < 0f)
            {
                it.minW = Intrinsic.OuterMin(it.box, ctx);
            }
            return it.minW;
        }

        /// <summary>An item's max-content contribution along the given axis.</summary>
        private float OuterMax(GridLayout.Item it, bool max)
        {
            // As in IntrinsicSize, max selects the row axis. Vertical-text items use their inline
            // max size on rows and the same wrapped width as IntrinsicSize on columns. Other items
            // use their height on rows and, on columns, the cached larger of their min-content and
            // max-content widths.
            if (AreaIndependent(it))
            {
                if (!ComputedStyle.IsDefinite(it.box.style.Get(max ? baa.bgq.jx() : baa.bgq.jX())))
                {
                    if (max)
                    {
                        return ItemInline(it)[1] + Edges(it.box);
                    }
                    if (it.maxW < 0f)
                    {
                        it.maxW = IntrinsicSize(it, false);
                    }
                    return it.maxW;
                }
            }
            if (max)
            {
                return it.height;
            }
            if (it.maxW < 0f)
            {
                it.maxW = JMath.Max(IntrinsicSize(it, false), Intrinsic.OuterMax(it.box, ctx));
            }
            return it.maxW;
        }

        /// <summary>
        /// Minimum contribution of a grid item along the given axis.
        /// </summary>
        private float Contribution(GridLayout.Item it, List<GridLayout.Track> tiles, bool rows, float avail, float gap)
        {
            ComputedStyle cs = it.box.style;
            string property = rows ? baa.bgq.akt() : baa.bgq.alB();
            CssValue v = cs != null ? cs.Get(property) : null;
            // A min size given as an intrinsic keyword selects the matching contribution:
            // max-content for aLY() and min-content for any other keyword.
            string intrinsic = BlockLayout.IntrinsicSizeKeyword(v);
            if (intrinsic != null)
            {
                if (!JString.Equals(intrinsic, (object)baa.bgq.aLY()))
                {
                    return IntrinsicSize(it, rows);
                }
                return OuterMax(it, rows);
            }
            // A definite non-percentage min size contributes itself plus the item's edges on that
            // axis.
            if (v != null && ComputedStyle.IsDefinite(v) && !ComputedStyle.IsPercentageBased(v))
            {
                float l = ComputedStyle.Resolve(v, 0f, 0f);
                float edges = rows ? it.box.margin.Vertical() + it.box.padding.Vertical() + it.box.border.Vertical() : InlineEdges(it.box);
                return l + edges;
            }
            // On columns, four values of the property read through aaQ() reduce the contribution
            // to just the inline edges.
            if (cs != null && !rows)
            {
                string align = cs.Keyword(baa.bgq.aaQ());
                if (JString.Equals(align, (object)baa.bgq.KM()) || JString.Equals(align, (object)baa.bgq.aju()) || JString.Equals(align, (object)baa.bgq.mf()) || JString.Equals(align, (object)baa.bgq.ajV()))
                {
                    return InlineEdges(it.box);
                }
            }
            // Otherwise the min-content contribution is capped by the spanned tracks when all
            // their max sizings are definite, but not below the item's edges. Example: min-content
            // 300 in one track with max 120 and 10 of edges gives 120.
            float contribution = IntrinsicSize(it, rows);
            int start = rows ? it.r0 : it.c0;
            int end = rows ? it.r1 : it.c1;
            float span = 0f;
            bool concrete = true;
            for (int i = start; i < end && i < ((Collection<GridLayout.Track>)tiles).Size(); i++)
            {
                float caplimit = tiles.Get(i).def.max.Length(avail);
                if (caplimit < 0f)
                {
                    concrete = false;
                    break;
                }
                span += caplimit;
            }
            if (concrete && end > start)
            {
                float line = rows ? Edges(it.box) : InlineEdges(it.box);
                contribution = JMath.Min(contribution, JMath.Max(line, span + gap * (end - start - 1)));
            }
            return contribution;
        }

        /// <summary>Horizontal margins, paddings and borders of a box.</summary>
        private static float InlineEdges(Box box)
        {
            ComputedStyle s = box.style;
            if (s == null)
            {
                return 0f;
            }
            // Reads the left and right margin, padding and border from the style, not from the
            // box's resolved edge fields.
            return s.Length(baa.bgq.aLE(), 0f, 0f) + s.Length(baa.bgq.aLD(), 0f, 0f) + s.Length(baa.bgq.aLv(), 0f, 0f) + s.Length(baa.bgq.aLW(), 0f, 0f) + BlockLayout.BorderWidthOf(s, baa.bgq.mb()) + BlockLayout.BorderWidthOf(s, baa.bgq.Lg());
        }

        /// <summary>
        /// Resolves intrinsic track sizes: single-span items first, then spanning items in
        /// increasing span order, then items that span flexible tracks.
        /// </summary>
        private void SizeIntrinsicTracks(List<GridLayout.Track> tiles, List<GridLayout.Item> boxes, bool rows, float available, float gap, System.Nullable<GridLayout.Constraint> simulate)
        {
            // span is the largest item span on this axis. It bounds the spanning rounds below.
            int span = 1;
            foreach (GridLayout.Item b in boxes)
            {
                span = JMath.Max(span, rows ? b.r1 - b.r0 : b.c1 - b.c0);
            }
            // Single-span items in non-flexible tracks raise the base by the contribution for the
            // track's min kind: min-content for kind 1, max-content for kind 2, and for kind 3
            // Contribution, or max-content when measuring MAX.
            foreach (GridLayout.Item b in boxes)
            {
                int start = rows ? b.r0 : b.c0;
                if ((rows ? b.r1 : b.c1) - start != 1)
                {
                    continue;
                }
                if (start >= ((Collection<GridLayout.Track>)tiles).Size())
                {
                    continue;
                }
                GridLayout.Track t = tiles.Get(start);
                if (t.collapsed || t.def.max.kind == 4)
                {
                    continue;
                }
                int min = Minimum(t, available);
                if (min == 1)
                {
                    t.base_ = JMath.Max(t.base_, IntrinsicSize(b, rows));
                }
                else
                {
                    if (min == 2)
                    {
                        t.base_ = JMath.Max(t.base_, OuterMax(b, rows));
                    }
                    else
                    {
                        if (min == 3)
                        {
                            float contrib = simulate == GridLayout.Constraint.MAX ? OuterMax(b, rows) : Contribution(b, tiles, rows, available, gap);
                            t.base_ = JMath.Max(t.base_, contrib);
                        }
                    }
                }
                // Growth is raised next: min-content for kind 1, max-content for kinds 2 and 3,
                // and min(max-content, max(limit, min-content)) for a fit track. Example: a fit
                // limit of 100 with min 40 and max 300 gives 100.
                int max = FitCap(t, available);
                if (max == 1)
                {
                    t.growth = Raise(t.growth, IntrinsicSize(b, rows));
                }
                else
                {
                    if (max == 2 || max == 3)
                    {
                        t.growth = Raise(t.growth, OuterMax(b, rows));
                    }
                    else
                    {
                        if (max == 5)
                        {
                            float c = t.def.max.FitLimit(available);
                            t.growth = Raise(t.growth, JMath.Min(OuterMax(b, rows), JMath.Max(c, IntrinsicSize(b, rows))));
                        }
                    }
                }
            }
            // Before spanning items are handled, growth is lifted to the base where finite and
            // capped by fit limits.
            foreach (GridLayout.Track t in tiles)
            {
                if (!JFloat.IsInfinite(t.growth) && t.growth < t.base_)
                {
                    t.growth = t.base_;
                }
                ClampGrowth(t, available);
            }
            // Spanning items that touch no flexible track are resolved round by round, starting
            // with span 2.
            for (int size = 2; size <= span; size++)
            {
                List<GridLayout.Item> round = new ArrayList<GridLayout.Item>();
                foreach (GridLayout.Item b in boxes)
                {
                    int start = rows ? b.r0 : b.c0;
                    if ((rows ? b.r1 : b.c1) - start == size && !SpansFlexible(tiles, b, rows))
                    {
                        ((Collection<GridLayout.Item>)round).Add(b);
                    }
                }
                if (!((Collection<GridLayout.Item>)round).IsEmpty())
                {
                    ResolveSpanning(tiles, round, rows, available, gap, simulate, false);
                }
            }
            // Items spanning flexible tracks are handled last. With a definite size in real
            // layout, only single-span ones take part; all take part when measuring or when the
            // size is indefinite.
            List<GridLayout.Item> intricate = new ArrayList<GridLayout.Item>();
            foreach (GridLayout.Item b in boxes)
            {
                int size = rows ? b.r1 - b.r0 : b.c1 - b.c0;
                if (!SpansFlexible(tiles, b, rows))
                {
                    continue;
                }
                if (size != 1 && !(available < 0f) && simulate == GridLayout.Constraint.NONE)
                {
                    continue;
                }
                ((Collection<GridLayout.Item>)intricate).Add(b);
            }
            if (((Collection<GridLayout.Item>)intricate).IsEmpty())
            {
                return;
            }
            foreach (GridLayout.Item b in intricate)
            {
                // The item's need beyond the spanned bases and gaps is shared among its flexible
                // tracks whose min is content-based, in proportion to fr, or equally when the
                // factors sum to 0. Example: need 300, bases summing to 100 and no gap give tracks
                // of 1fr and 2fr 66.7 and 133.3 more.
                float need = simulate == GridLayout.Constraint.MAX ? OuterMax(b, rows) : simulate == GridLayout.Constraint.MIN ? IntrinsicSize(b, rows) : Contribution(b, tiles, rows, available, gap);
                int start = rows ? b.r0 : b.c0;
                int end = rows ? b.r1 : b.c1;
                float held = 0f;
                float fr = 0f;
                List<GridLayout.Track> flexible = new ArrayList<GridLayout.Track>();
                for (int i = start; i < end && i < ((Collection<GridLayout.Track>)tiles).Size(); i++)
                {
                    GridLayout.Track t = tiles.Get(i);
                    if (t.collapsed)
                    {
                        continue;
                    }
                    held += t.base_;
                    if (t.def.max.kind == 4 && UnconstrainedIntrinsic(t.def.min, available))
                    {
                        ((Collection<GridLayout.Track>)flexible).Add(t);
                        fr += t.def.max.fr;
                    }
                }
                float free = need - held - gap * JMath.Max(0, end - start - 1);
                if (free <= 0f || ((Collection<GridLayout.Track>)flexible).IsEmpty())
                {
                    continue;
                }
                foreach (GridLayout.Track t in flexible)
                {
                    t.base_ += fr > 0f ? free * t.def.max.fr / fr : free / ((Collection<GridLayout.Track>)flexible).Size();
                    if (!JFloat.IsInfinite(t.growth) && t.growth < t.base_)
                    {
                        t.growth = t.base_;
                    }
                }
            }
        }

        /// <summary>The larger of a growth limit and a contribution; an infinite limit takes the contribution.</summary>
        private static float Raise(float growth, float value)
        {
            // Example: an infinite limit and 80 give 80; 50 and 80 also give 80.
            if (!JFloat.IsInfinite(growth))
            {
                return JMath.Max(growth, value);
            }
            return value;
        }

        /// <summary>Caps a track's growth limit by its fit-content limit.</summary>
        private static void ClampGrowth(GridLayout.Track t, float available)
        {
            if (t.def.max.kind != 5)
            {
                return;
            }
            float limit = t.def.max.FitLimit(available);
            // Example: base 50 and growth 300 with limit 120 give 120; with limit 20 they give the
            // base, 50. Infinite growth is left for TrackSizes to settle.
            if (!JFloat.IsInfinite(t.growth))
            {
                t.growth = JMath.Max(t.base_, JMath.Min(t.growth, JMath.Max(t.base_, limit)));
            }
        }

        /// <summary>
        /// Distributes the contributions of spanning items: base sizes in three phases,
        /// then growth limits in two.
        /// </summary>
        private void ResolveSpanning(List<GridLayout.Track> tiles, List<GridLayout.Item> boxes, bool rows, float available, float gap, System.Nullable<GridLayout.Constraint> simulate, bool flex)
        {
            // Base phases: phase 0 covers any intrinsic min using the item's minimum contribution,
            // phase 1 min-content and max-content mins using min-content, and phase 2 max-content
            // mins (and auto when measuring MAX) using max-content. Growth phases 3 and 4 follow
            // once the limits are lifted to the bases.
            SpreadSpan(tiles, boxes, rows, available, gap, simulate, true, 0);
            SpreadSpan(tiles, boxes, rows, available, gap, simulate, true, 1);
            SpreadSpan(tiles, boxes, rows, available, gap, simulate, true, 2);
            foreach (GridLayout.Track t in tiles)
            {
                if (!JFloat.IsInfinite(t.growth) && t.growth < t.base_)
                {
                    t.growth = t.base_;
                }
            }
            SpreadSpan(tiles, boxes, rows, available, gap, simulate, false, 3);
            SpreadSpan(tiles, boxes, rows, available, gap, simulate, false, 4);
            foreach (GridLayout.Track t in tiles)
            {
                if (!JFloat.IsInfinite(t.growth) && t.growth < t.base_)
                {
                    t.growth = t.base_;
                }
            }
        }

        /// <summary>
        /// One phase for all items of one span size. Each item distributes its excess over the
        /// spanned tracks' current sizes and gaps into incurred. A track's planned increase is the
        /// largest any item asks of it, not the sum, and all increases are applied together at the
        /// end.
        /// </summary>
        private void SpreadSpan(List<GridLayout.Track> tiles, List<GridLayout.Item> boxes, bool rows, float avail, float gap, System.Nullable<GridLayout.Constraint> simulate, bool bases, int phase)
        {
            bool rent;
            foreach (GridLayout.Track t in tiles)
            {
                t.planned = 0f;
            }
            rent = false;
            foreach (GridLayout.Item b in boxes)
            {
                int start = rows ? b.r0 : b.c0;
                int end = rows ? b.r1 : b.c1;
                List<GridLayout.Track> matching = new ArrayList<GridLayout.Track>();
                float targeted = 0f;
                int stops = 0;
                for (int i = start; i < end && i < ((Collection<GridLayout.Track>)tiles).Size(); i++)
                {
                    GridLayout.Track t = tiles.Get(i);
                    if (t.collapsed)
                    {
                        continue;
                    }
                    stops++;
                    // Current size is the base in base phases and the growth limit in growth
                    // phases, or the base while the limit is infinite.
                    float track = bases ? t.base_ : JFloat.IsInfinite(t.growth) ? t.base_ : t.growth;
                    targeted += track;
                    int mn = Minimum(t, avail);
                    int mx = FitCap(t, avail);
                    bool acted;
                    // Which tracks an item may grow depends on the phase and on the track's min
                    // kind (phases 0-2) or max kind (phases 3-4), as listed.
                    switch (phase)
                    {
                        case 0:
                        {
                            acted = mn == 1 || mn == 2 || mn == 3;
                            break;
                        }

                        case 1:
                        {
                            acted = mn == 1 || mn == 2;
                            break;
                        }

                        case 2:
                        {
                            acted = mn == 2 || (mn == 3 && simulate == GridLayout.Constraint.MAX);
                            break;
                        }

                        case 3:
                        {
                            acted = mx == 1 || mx == 2 || mx == 3 || mx == 5;
                            break;
                        }

                        default:
                        {
                            acted = mx == 2 || mx == 3 || mx == 5;
                            break;
                        }
                    }
                    if (acted)
                    {
                        ((Collection<GridLayout.Track>)matching).Add(t);
                    }
                }
                if (((Collection<GridLayout.Track>)matching).IsEmpty())
                {
                    continue;
                }
                // Need per phase: the minimum contribution in phase 0 (max-content when measuring
                // MAX), min-content in phases 1 and 3, and max-content otherwise.
                float need;
                switch (phase)
                {
                    case 0:
                    {
                        need = simulate == GridLayout.Constraint.MAX ? OuterMax(b, rows) : Contribution(b, tiles, rows, avail, gap);
                        break;
                    }

                    case 1:
                    case 3:
                    {
                        need = IntrinsicSize(b, rows);
                        break;
                    }

                    default:
                    {
                        need = OuterMax(b, rows);
                        break;
                    }
                }
                // Example: need 250 over two matching tracks at 50 each with gap 10 leaves 140,
                // split as 70 and 70 when their caps allow.
                float excess = need - targeted - gap * JMath.Max(0, stops - 1);
                if (excess <= 0f)
                {
                    continue;
                }
                rent = true;
                foreach (GridLayout.Track t in matching)
                {
                    t.incurred = 0f;
                    t.frozen = false;
                }
                int rounds = 0;
                // Equal shares go to tracks up to each track's cap. For bases the cap is the
                // growth limit or fit limit. For limits it is infinity when the track is
                // infinitely growable or still infinite, else the limit, further capped by the fit
                // limit. A track that cannot take its full share freezes. Capped at 100 rounds.
                while (excess > 0.001f && rounds++ < 100)
                {
                    int open = 0;
                    foreach (GridLayout.Track t in matching)
                    {
                        if (!t.frozen)
                        {
                            open++;
                        }
                    }
                    if (open == 0)
                    {
                        break;
                    }
                    float share = excess / open;
                    float growth = 0f;
                    foreach (GridLayout.Track t in matching)
                    {
                        if (!t.frozen)
                        {
                            float track = bases ? t.base_ : JFloat.IsInfinite(t.growth) ? t.base_ : t.growth;
                            float cap;
                            if (bases)
                            {
                                cap = t.def.max.kind == 5 ? JMath.Min(t.growth, t.def.max.FitLimit(avail)) : t.growth;
                            }
                            else
                            {
                                cap = (t.infinitelyGrowable || JFloat.IsInfinite(t.growth)) ? float.PositiveInfinity : t.growth;
                                if (t.def.max.kind == 5)
                                {
                                    cap = JMath.Min(cap, JMath.Max(track, t.def.max.FitLimit(avail)));
                                }
                            }
                            float room = cap - (track + t.incurred);
                            float extra_0 = JMath.Max(0f, JMath.Min(share, room));
                            t.incurred += extra_0;
                            growth += extra_0;
                            if (extra_0 < share)
                            {
                                t.frozen = true;
                            }
                        }
                    }
                    excess -= growth;
                    if (growth <= 0.0001f)
                    {
                        break;
                    }
                }
                // Leftover beyond all caps goes equally to tracks with an intrinsic max (for
                // bases) or a non-fit max (for limits). Failing that, it goes to all matching
                // tracks, or for limits to the non-fit ones.
                if (excess > 0.001f)
                {
                    List<GridLayout.Track> sat = new ArrayList<GridLayout.Track>();
                    foreach (GridLayout.Track t in matching)
                    {
                        int mx = FitCap(t, avail);
                        if (bases)
                        {
                            if (mx == 1 || mx == 2 || mx == 3 || (phase == 2 && mx == 2))
                            {
                                ((Collection<GridLayout.Track>)sat).Add(t);
                            }
                        }
                        else
                        {
                            if (t.def.max.kind != 5)
                            {
                                ((Collection<GridLayout.Track>)sat).Add(t);
                            }
                        }
                    }
                    if (((Collection<GridLayout.Track>)sat).IsEmpty())
                    {
                        sat = matching;
                        if (!bases)
                        {
                            sat = new ArrayList<GridLayout.Track>();
                            foreach (GridLayout.Track t in matching)
                            {
                                if (t.def.max.kind != 5)
                                {
                                    ((Collection<GridLayout.Track>)sat).Add(t);
                                }
                            }
                        }
                    }
                    if (!((Collection<GridLayout.Track>)sat).IsEmpty())
                    {
                        float spread = excess / ((Collection<GridLayout.Track>)sat).Size();
                        foreach (GridLayout.Track t in sat)
                        {
                            t.incurred += spread;
                        }
                    }
                }
                // planned keeps the largest request, so items that share a track do not add up.
                foreach (GridLayout.Track t in matching)
                {
                    t.planned = JMath.Max(t.planned, t.incurred);
                }
            }
            // Nothing is applied when no item exceeded its tracks.
            if (!rent)
            {
                return;
            }
            foreach (GridLayout.Track t in tiles)
            {
                if (t.planned <= 0f)
                {
                    continue;
                }
                if (bases)
                {
                    t.base_ += t.planned;
                }
                else
                {
                    // An infinite limit becomes the base plus the increase and is flagged
                    // infinitely growable in phase 3, so phase 4 may go past it. Phase 4 clears
                    // the flag on the finite limits it raises.
                    if (JFloat.IsInfinite(t.growth))
                    {
                        t.growth = t.base_ + t.planned;
                        t.infinitelyGrowable = phase == 3;
                    }
                    else
                    {
                        t.growth += t.planned;
                        if (phase == 4)
                        {
                            t.infinitelyGrowable = false;
                        }
                    }
                }
            }
        }

        /// <summary>Sizes flexible tracks from the free space or, when it is indefinite, from their contents.</summary>
        private void Expand(List<GridLayout.Track> tiles, List<GridLayout.Item> boxes, bool rows, float avail, float gap, System.Nullable<GridLayout.Constraint> simulate)
        {
            bool has = false;
            foreach (GridLayout.Track t in tiles)
            {
                if (!t.collapsed && t.def.max.kind == 4)
                {
                    has = true;
                    break;
                }
            }
            // Nothing to do without a visible flexible track, or when measuring min-content.
            if (!has || simulate == GridLayout.Constraint.MIN)
            {
                return;
            }
            float hypothetical;
            // With a definite size in real layout, the flex unit is the one Spread finds for all
            // tracks filling that size, provided free space remains.
            if (avail >= 0f && simulate == GridLayout.Constraint.NONE)
            {
                if (Distribute(tiles, avail, gap) <= 0f)
                {
                    return;
                }
                hypothetical = Spread(tiles, 0, ((Collection<GridLayout.Track>)tiles).Size(), avail, gap);
            }
            else
            {
                // Otherwise the unit is the largest of two kinds of value: each flexible track's
                // base divided by its factor (only factors above 1 divide), and, for each item
                // spanning a flexible track, the unit that lets its span fit its max-content size.
                hypothetical = 0f;
                foreach (GridLayout.Track t in tiles)
                {
                    if (!t.collapsed && t.def.max.kind == 4)
                    {
                        float q = t.def.max.fr;
                        hypothetical = JMath.Max(hypothetical, q > 1f ? t.base_ / q : t.base_);
                    }
                }
                foreach (GridLayout.Item b in boxes)
                {
                    if (SpansFlexible(tiles, b, rows))
                    {
                        int start = rows ? b.r0 : b.c0;
                        int end = rows ? b.r1 : b.c1;
                        hypothetical = JMath.Max(hypothetical, Spread(tiles, start, JMath.Min(end, ((Collection<GridLayout.Track>)tiles).Size()), OuterMax(b, rows), gap));
                    }
                }
            }
            // Flexible tracks grow to unit times factor but do not shrink. Example: 500 available,
            // a 100px track and tracks of 1fr and 3fr give a unit of 100, so 100 and 300.
            foreach (GridLayout.Track t in tiles)
            {
                if (!t.collapsed && t.def.max.kind == 4)
                {
                    float want = hypothetical * t.def.max.fr;
                    if (want > t.base_)
                    {
                        t.base_ = want;
                    }
                }
            }
        }

        /// <summary>The size of one flexible unit when the given tracks fill <paramref name="leftover"/>.</summary>
        private static float Spread(List<GridLayout.Track> tiles, int start, int end, float leftover, float gap)
        {
            bool[] inflexible = new bool[((Collection<GridLayout.Track>)tiles).Size()];
            // Iterates up to 64 times. Each round, tracks not treated as flexible subtract their
            // bases and the gaps from the space, and the rest share it by factor. A flexible track
            // whose share would fall below its base becomes inflexible, and the round repeats.
            for (int round = 0; round < 64; round++)
            {
                float free = leftover;
                float total = 0f;
                int count = 0;
                for (int i = start; i < end; i++)
                {
                    GridLayout.Track t = tiles.Get(i);
                    if (t.collapsed)
                    {
                        continue;
                    }
                    count++;
                    if (t.def.max.kind == 4 && !inflexible[i])
                    {
                        total += t.def.max.fr;
                    }
                    else
                    {
                        free -= t.base_;
                    }
                }
                free -= gap * JMath.Max(0, count - 1);
                // The divisor is at least 1, so factors summing below 1 take only that fraction of
                // the space. Example: 300 with two 1fr tracks whose bases are 200 and 0 first
                // gives 150 each; the first becomes inflexible, and the second then gets 100.
                float frSize = free / JMath.Max(1f, total);
                if (total <= 0f)
                {
                    return 0f;
                }
                bool next = false;
                for (int i = start; i < end; i++)
                {
                    GridLayout.Track t = tiles.Get(i);
                    if (!t.collapsed && t.def.max.kind == 4 && !inflexible[i] && frSize * t.def.max.fr < t.base_)
                    {
                        inflexible[i] = true;
                        next = true;
                    }
                }
                if (!next)
                {
                    return JMath.Max(0f, frSize);
                }
            }
            // Returns 0 if no stable unit is found within the rounds.
            return 0f;
        }

        /// <summary>The alignment keyword of a <tt>-self</tt>, <tt>-items</tt> or <tt>-content</tt> property, with an optional safe prefix.</summary>
        public static string AlignKeyword(ComputedStyle s, string prop)
        {
            // A single keyword is lowercased and returned. Values that are neither a keyword nor a
            // list give M().
            CssValue v = s.Get(prop);
            if (v is CssValue.Keyword)
            {
                return ((CssValue.Keyword)v).Lower();
            }
            if (!(v is CssValue.ValueList))
            {
                return baa.bgq.M();
            }
            string align = baa.bgq.M();
            bool overflow = false;
            // In a list, aPn() sets the prefix flag, four other keywords are skipped, and the
            // first remaining keyword is kept. The prefix aPp() is then prepended, which Offsets
            // and Free strip by five characters.
            foreach (CssValue c in ((CssValue.ValueList)v).items)
            {
                if (!(c is CssValue.Keyword))
                {
                    continue;
                }
                string k = ((CssValue.Keyword)c).Lower();
                if (JString.Equals(k, (object)baa.bgq.aPn()))
                {
                    overflow = true;
                    continue;
                }
                if (JString.Equals(k, (object)baa.bgq.aPO()) || JString.Equals(k, (object)baa.bgq.aPo()) || JString.Equals(k, (object)baa.bgq.aPP()) || JString.Equals(k, (object)baa.bgq.pD()))
                {
                    continue;
                }
                if (JString.IsEmpty(align))
                {
                    align = k;
                }
            }
            return (overflow ? baa.bgq.aPp() : baa.bgq.M()) + align;
        }

        /// <summary>Parses a grid line placement value.</summary>
        public static GridLayout.Pos Pos_(CssValue v)
        {
            if (v == null || v.IsAuto())
            {
                return GridLayout.Pos.AUTO_POS;
            }
            // A number becomes a line, and 0 after rounding is treated as auto.
            if (v is CssValue.Num)
            {
                int n = JMath.Round(((CssValue.Num)v).value);
                if (n != 0)
                {
                    return new GridLayout.Pos(1, n, null);
                }
                return GridLayout.Pos.AUTO_POS;
            }
            if (v is CssValue.Keyword)
            {
                // A single keyword is a named line with n 0, meaning its first occurrence.
                return new GridLayout.Pos(1, 0, ((CssValue.Keyword)v).value);
            }
            if (v is CssValue.ValueList)
            {
                // In a list, the span keyword, a number and a name may appear in any order, and
                // later numbers or names overwrite earlier ones. A negative span is auto, and a
                // span without a number spans 1. A list with neither a number nor a name is auto.
                bool span = false;
                int number = 0;
                string id = null;
                foreach (CssValue c in ((CssValue.ValueList)v).items)
                {
                    if (c.IsKeyword(baa.bgq.aPN()))
                    {
                        span = true;
                        continue;
                    }
                    if (c is CssValue.Num)
                    {
                        number = JMath.Round(((CssValue.Num)c).value);
                        continue;
                    }
                    if (c is CssValue.Keyword)
                    {
                        id = ((CssValue.Keyword)c).value;
                    }
                }
                if (span)
                {
                    if (number < 0)
                    {
                        return GridLayout.Pos.AUTO_POS;
                    }
                    return new GridLayout.Pos(2, number == 0 ? 1 : number, id);
                }
                if (number == 0 && id == null)
                {
                    return GridLayout.Pos.AUTO_POS;
                }
                return new GridLayout.Pos(1, number, id);
            }
            return GridLayout.Pos.AUTO_POS;
        }

        /// <summary>
        /// Resolves a start/end placement pair to 1-indexed <c>{start, end}</c> lines; for an
        /// auto placement returns <c>{int.MinValue, span}</c>.
        /// </summary>
        private static int[] DefPlacement(GridLayout.Pos a, GridLayout.Pos b, GridLayout.Lines lines)
        {
            // When both sides are spans, the end span is dropped.
            if (a.kind == 2 && b.kind == 2)
            {
                b = GridLayout.Pos.AUTO_POS;
            }
            bool ai = a.kind == 1;
            bool bi = b.kind == 1;
            // With no line on either side the placement is auto, taking the start span or else the
            // end span. A named span counts as 1.
            if (!ai && !bi)
            {
                int span = 1;
                if (a.kind == 2 && a.name == null)
                {
                    span = a.n;
                }
                else
                {
                    if (b.kind == 2 && b.name == null)
                    {
                        span = b.n;
                    }
                }
                return new int[] { int.MinValue, JMath.Max(1, span) };
            }
            // With both lines, reversed lines are swapped and equal lines widened. Example: start
            // 3 and end 1 give {1, 3}.
            if (ai && bi)
            {
                int l = ResolveLine(a, lines, baa.bgq.aPG());
                int e = ResolveLine(b, lines, baa.bgq.aPg());
                if (e < l)
                {
                    int s = l;
                    l = e;
                    e = s;
                }
                if (l == e)
                {
                    e = l + 1;
                }
                return new int[] { l, e };
            }
            // With only a start line, the end follows the span or is the next line.
            if (ai)
            {
                int l = ResolveLine(a, lines, baa.bgq.aPG());
                int e = b.kind == 2 ? EndLine(l, b, lines) : l + 1;
                return new int[] { l, e };
            }
            {
                // With only an end line, the start comes from the span or is the previous line.
                int e = ResolveLine(b, lines, baa.bgq.aPg());
                int s = a.kind == 2 ? StartLine(e, a, lines) : e - 1;
                return new int[] { s, e };
            }
        }

        /// <summary>1-indexed line in the shared line-number coordinate space; may be non-positive.</summary>
        private static int ResolveLine(GridLayout.Pos p, GridLayout.Lines lines, string suffix)
        {
            if (p.name == null)
            {
                if (p.n <= 0)
                {
                    return lines.explicitTracks + 2 + p.n;
                }
                return p.n;
            }
            int n = p.n;
            // A bare name first tries the area line name with the start or end suffix, then falls
            // back to the name's first plain occurrence.
            if (n == 0)
            {
                int[] scoped = lines.Named(p.name + suffix);
                if (scoped.Length != 0)
                {
                    return scoped[0];
                }
                n = 1;
            }
            int[] here = lines.Named(p.name);
            // Returns the n-th matching line. If fewer exist, the missing ones count as implicit
            // lines after the explicit grid. Example: one line named x, n 3 and 4 explicit tracks
            // give 5 + 2 = 7.
            if (n > 0)
            {
                if (n <= here.Length)
                {
                    return here[n - 1];
                }
                return lines.explicitTracks + 1 + (n - here.Length);
            }
            int neg = -n;
            if (neg <= here.Length)
            {
                return here[here.Length - neg];
            }
            return 1 - (neg - here.Length);
        }

        /// <summary>Whether a line position is defined by a number or a matching named line.</summary>
        private static bool LineExists(GridLayout.Pos p, GridLayout.Lines lines, string suffix)
        {
            if (p.name == null)
            {
                return true;
            }
            if (p.n == 0 && lines.Named(p.name + suffix).Length != 0)
            {
                return true;
            }
            return lines.Named(p.name).Length >= JMath.Max(1, JMath.Abs(p.n));
        }

        /// <summary>The 1-indexed line ending the span begun at <tt>a</tt> under a span position.</summary>
        private static int EndLine(int a, GridLayout.Pos p, GridLayout.Lines lines)
        {
            if (p.name == null)
            {
                return a + p.n;
            }
            int seen = 0;
            foreach (int line in lines.Named(p.name))
            {
                if (line > a)
                {
                    if (++seen == p.n)
                    {
                        return line;
                    }
                }
            }
            return JMath.Max(a, lines.explicitTracks + 1) + (p.n - seen);
        }

        /// <summary>The 1-indexed line starting a span that ends at <tt>a</tt> under a span position.</summary>
        private static int StartLine(int a, GridLayout.Pos p, GridLayout.Lines lines)
        {
            if (p.name == null)
            {
                return a - p.n;
            }
            int[] lineByName = lines.Named(p.name);
            int seen = 0;
            for (int i = lineByName.Length - 1; i >= 0; i--)
            {
                if (lineByName[i] < a)
                {
                    if (++seen == p.n)
                    {
                        return lineByName[i];
                    }
                }
            }
            return JMath.Min(a, 1) - (p.n - seen);
        }
    }
}
