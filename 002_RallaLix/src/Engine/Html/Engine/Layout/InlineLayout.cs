/*
 * Turns a block box's inline content into positioned line boxes. Layout first flattens the inline
 * tree into one list of typed items: text runs, spaces, forced breaks, tabs, atomic boxes,
 * inline-box start and end edges, absolute-position markers and floats. While it does so, fields
 * carry the last characters seen, whether the next collapsible space is dropped and the stack of
 * open inline boxes. It then resolves bidi levels over that list (splitting text where levels
 * change), re-measures right-to-left text and fills lines one at a time, rolling back to the last
 * break opportunity when an item overflows. Each kept line is reordered visually, aligned
 * vertically and horizontally, truncated with an ellipsis when required, has its inline boxes
 * sized and adjacent text merged, and then has the floats met on it placed below it.
 */
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Engine.Fonts;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Java.Text;
using RallaLix.Awt;
namespace RallaLix.Engine.Html.Engine.Layout {

    /// <summary>Lays out a block's inline content into line boxes: flattens the inline tree into directional pieces, breaks them into
    ///     lines by available width, and resolves text alignment, justification and inline-box margins/padding/borders.</summary>
    public class InlineLayout
    {
        private const int TextItem = 0;

        private const int SpaceItem = 1;

        private const int BreakItem = 2;

        private const int AtomicItem = 3;

        private const int BoxStartItem = 4;

        private const int BoxEndItem = 5;

        private const int TabItem = 6;

        private const int AbsoluteItem = 7;

        private const int FloatItem = 8;

        /// <summary>
        /// Shared layout context. It supplies the text measurer, the font resolver, the list of
        /// deferred absolute boxes and the tick called once per line.
        /// </summary>
        private readonly LayoutContext context;

        /// <summary>
        /// Read once from the document's quirks mode. AlignVertically uses it to drop the root
        /// strut from lines that have real content.
        /// </summary>
        private readonly bool quirks;

        /// <summary>
        /// The block whose lines are built. Layout clears and refills its lines list, and its x, y
        /// and width bound every line unless floats narrow them.
        /// </summary>
        private readonly BlockBox blockBox;

        /// <summary>
        /// May be null. When it is null, floating children are not collected at all and line edges
        /// come from the block alone.
        /// </summary>
        private readonly FloatContext floatContext;

        /// <summary>
        /// Callback into block layout, used for atomic inlines, positioned blocks, float sizing and
        /// float placement.
        /// </summary>
        private readonly BlockLayout blockLayout;

        /// <summary>
        /// Passed through unchanged to atomic-inline layout and float placement.
        /// </summary>
        private readonly float containingHeight;

        /// <summary>
        /// Flattened items in logical order. Collect appends to it, ResolveBidi rebuilds it with
        /// split text items, and FillLine may insert the head of a split word. Indexes into it are
        /// therefore only stable between those steps.
        /// </summary>
        private readonly List<InlineLayout.Item> pending;

        /// <summary>
        /// Stack of the inline boxes Collect is currently descending, outermost first. Each item
        /// records a snapshot of it as its ancestors.
        /// </summary>
        private readonly List<InlineBox> openBoxes;

        /// <summary>
        /// True when the next collapsible space must be dropped: at the block start, after a forced
        /// break, after a collapsible space and after an anchor-like atomic box. Words, tabs and
        /// other atomic boxes reset it to false.
        /// </summary>
        private bool suppressSpace;

        /// <summary>
        /// Last character of the most recently flushed word. AddSpace and atomic boxes clear it to
        /// '\0', so a hyphen or CJK character only affects a word that directly follows it.
        /// </summary>
        private char lastChar;

        /// <summary>
        /// Character before lastChar. Together with lastChar it tells whether a trailing hyphen
        /// sits between digits.
        /// </summary>
        private char prevChar;

        /// <summary>
        /// True right after a non-anchor atomic box. The next flushed word then gets a break
        /// opportunity before it, unless it starts with closing punctuation.
        /// </summary>
        private bool afterAtomic;

        /// <summary>
        /// Set by ResolveBidi. While it is false, ReorderLine leaves every line in logical order.
        /// </summary>
        private bool hasBidi;

        /// <summary>
        /// Immutable copy of openBoxes that is shared by every item created while the stack is
        /// unchanged. It is cleared on each push and pop.
        /// </summary>
        private List<InlineBox> ancestorsCache;

        /// <summary>The Unicode SOFT HYPHEN (U+00AD). It marks an optional break point and, when no break is taken there, renders as
        ///     nothing.</summary>
        public const char SOFT_HYPHEN = '\u00AD';

        /// <summary>
        /// Recomputed for each text box in CollectText. FlushWord uses it to force kana-aware font
        /// lookup for every word of that box.
        /// </summary>
        private bool japaneseContext;

        private const string NoBreakBeforeChars = "、。，．：；？！）」』】〕］・ゝゞヽヾ々ー";

        private const string NoBreakAfterChars = "（「『【〔［";

        private const string SmallKanaChars = "ぁぃぅぇぉっゃゅょゎゕゖァィゥェォッャュョヮヵヶㇰㇱㇲㇳㇴㇵㇶㇷㇸㇹㇺㇻㇼㇽㇾㇿｧｨｩｪｫｬｭｮｯ";

        private const string FullSizeKanaChars = "あいうえおつやゆよわかけアイウエオツヤユヨワカケクシストヌハヒフヘホムラリルレロｱｲｳｴｵﾔﾕﾖﾂ";

        /// <summary>
        /// Set for each line by LayoutLines so that AlignVertically can use the block's first-line
        /// height on the first kept line.
        /// </summary>
        private bool onFirstLine;

        /// <summary>
        /// Only stores its inputs. Nothing is laid out until Layout is called.
        /// </summary>
        public InlineLayout(LayoutContext ctx, BlockBox block, FloatContext floats, BlockLayout engine, float cbHeight)
        {
            pending = new ArrayList<InlineLayout.Item>(32);
            openBoxes = new ArrayList<InlineBox>(4);
            // Starts as true so that collapsible whitespace at the very start of the block is
            // dropped.
            suppressSpace = true;
            lastChar = '\0';
            prevChar = '\0';
            context = ctx;
            blockBox = block;
            floatContext = floats;
            blockLayout = engine;
            containingHeight = cbHeight;
            // A missing document counts as standards mode.
            quirks = (ctx.document != null && ctx.document.IsQuirks());
        }

        /// <summary>Lays out the block's pending inline content and returns the block's content height.</summary>
        public virtual float Layout()
        {
            ((Collection<LineBox>)blockBox.lines).Clear();
            // Collect must run first. It fills pending and, as side effects, lays out atomic
            // inlines and queues positioned blocks on context.deferredAbsolutes.
            Collect(blockBox);
            // Trailing collapsible spaces are removed before the content test, so a block that
            // ends in whitespace is not treated as having content because of it.
            TrimTrailingSpaces();
            // A block whose items are only collapsible spaces, zero-width box edges, floats or
            // markers produces no lines, unless an absolute marker still needs a static position.
            if (((Collection<InlineLayout.Item>)pending).IsEmpty() || (HasNoContent() && !HasAbsoluteMarker()))
            {
                // Floats still have to be placed even though no line exists. They all go at the
                // block's top y.
                for (int i = 0; i < ((Collection<InlineLayout.Item>)pending).Size(); i++)
                {
                    InlineLayout.Item item = pending.Get(i);
                    if (item.kind == 8 && !item.floatPlaced)
                    {
                        blockLayout.PlaceFloat(item.box, blockBox, floatContext, blockBox.y, containingHeight);
                        item.floatPlaced = true;
                    }
                }
                // With no lines, only the legend reserve counts as content height.
                return blockBox.legendReserve;
            }
            // Bidi resolution may split text items, so it must precede re-measuring and line
            // filling.
            ResolveBidi();
            // Right-to-left widths can only be measured once levels are known, because shaping
            // depends on direction.
            RemeasureRtl();
            // Line filling consumes pending from index 0 and returns the height of the block's
            // content.
            return LayoutLines();
        }

        /// <summary>Re-measures right-to-left text items with RTL shaping.</summary>
        private void RemeasureRtl()
        {
            for (int i = 0; i < ((Collection<InlineLayout.Item>)pending).Size(); i++)
            {
                InlineLayout.Item item = pending.Get(i);
                // Only text items with an odd (right-to-left) level and non-empty text are
                // re-measured, using the spacing stored on the item by AddText.
                if (item.kind == 0 && (item.level & 1) != 0 && item.text != null && JString.Length(item.text) != 0)
                {
                    item.width = context.measurer.Advance(item.font, item.text, item.letterSpacing, item.wordSpacing, true);
                }
            }
        }

        /// <summary>True if there is no real content worth laying out (all whitespace text / empty boxes).</summary>
        private bool HasNoContent()
        {
            for (int i = 0; i < ((Collection<InlineLayout.Item>)pending).Size(); i++)
            {
                InlineLayout.Item item = pending.Get(i);
                // Absolute markers (7) and floats (8) never count as content. Text, breaks, atomic
                // boxes and tabs always do. Spaces count only when they are preserved
                // (non-collapsible), and box edges count only when they have margin, padding or
                // border width. Any unknown kind counts as content.
                switch (item.kind)
                {
                    case 7:
                        break;

                    case 8:
                        break;

                    case 0:
                    case 2:
                    case 3:
                    case 6:
                        return false;

                    case 1:
                        if (!item.collapsible)
                        {
                            return false;
                        }
                        break;

                    case 4:
                    case 5:
                        if (item.width != 0)
                        {
                            return false;
                        }
                        break;

                    default:
                        return false;
                }
            }
            return true;
        }

        /// <summary>True if the content holds an absolutely-positioned box marker.</summary>
        private bool HasAbsoluteMarker()
        {
            for (int i = 0; i < ((Collection<InlineLayout.Item>)pending).Size(); i++)
            {
                // Kind 7 items are the zero-width markers that Collect creates for absolutely
                // positioned children.
                if (pending.Get(i).kind == 7)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Resolves bidi levels for all items, splitting text items whose characters resolve to different levels.</summary>
        private void ResolveBidi()
        {
            // The block's style test chooses the paragraph's base level: 1 when it holds, else 0.
            // It is passed as the Bidi base-direction flag below.
            bool containerRtl = (blockBox.style != null && blockBox.style.Is_(baa.bgq.aHf(), baa.bgq.aHG()));
            // flat concatenates the bidi-relevant text of every item, so the algorithm sees the
            // whole paragraph at once. start[i] records the offset where item i's contribution
            // begins.
            StringBuilder flat = new StringBuilder(64);
            int[] start = new int[((Collection<InlineLayout.Item>)pending).Size()];
            bool hasRtl = false;
            // Pairs each box start with its box end. It holds TRUE when the start opened an
            // isolate that the end must close, and false otherwise.
            Deque<bool?> bidiScope = new ArrayDeque<bool?>();
            for (int i = 0; i < ((Collection<InlineLayout.Item>)pending).Size(); i++)
            {
                InlineLayout.Item item = pending.Get(i);
                start[i] = flat.Length();
                // Text, spaces and tabs contribute their own characters.
                if (item.kind == 0 || item.kind == 1 || item.kind == 6)
                {
                    if (item.text != null)
                    {
                        flat.Append(item.text);
                        if (!hasRtl)
                        {
                            // Once a right-to-left character has been found, later text is
                            // appended but no longer scanned.
                            hasRtl = ContainsRtl(item.text);
                        }
                    }
                }
                else if (item.kind == 3)
                {
                    // An atomic box is represented by one object replacement character (U+FFFC),
                    // so it takes up exactly one level slot.
                    flat.Append('￼');
                }
                else if (item.kind == 2)
                {
                    // A forced break contributes a newline, which the bidi algorithm treats as a
                    // paragraph separator.
                    flat.Append('\n');
                }
                else if (item.kind == 4)
                {
                    // Only boxes whose style passes this test open a bidi scope. Others push
                    // false, so their matching end adds nothing.
                    bool scoped = (item.style != null && item.style.Is_(baa.bgq.aPT(), baa.bgq.aPt()));
                    if (scoped)
                    {
                        bool rtl = item.style.Is_(baa.bgq.aHf(), baa.bgq.aHG());
                        Element e = (item.box == null) ? null : item.box.element;
                        string dir = (e == null) ? null : e.GetAttribute(baa.bgq.aPU());
                        // If the dir attribute matches baa.bgq.mf() case-insensitively, or is
                        // absent on an element of the tested kind, the box opens a first-strong
                        // isolate (U+2068). Its direction then comes from its content, and the
                        // explicit isolate below is skipped.
                        if (e != null && ((JString.EqualsIgnoreCase(baa.bgq.mf(), dir)) || (dir == null && e.Is_(baa.bgq.aPu()))))
                        {
                            flat.Append('\u2068');
                            bidiScope.Push(JBoolean.TRUE);
                            continue;
                        }
                        // Otherwise an explicit right-to-left (U+2067) or left-to-right (U+2066)
                        // isolate is opened. A right-to-left one marks the paragraph as needing
                        // bidi even if it holds no RTL characters.
                        flat.Append(rtl ? '\u2067' : '\u2066');
                        if (rtl)
                        {
                            hasRtl = true;
                        }
                    }
                    bidiScope.Push(scoped);
                }
                else if (item.kind == 5)
                {
                    // An end with an empty stack counts as unscoped. A scoped end closes its
                    // isolate with U+2069.
                    bool? scoped = ((Collection<bool?>)bidiScope).IsEmpty() ? (bool?)false : bidiScope.Pop();
                    if (JNumber.Equals((object)JBoolean.TRUE, (object)scoped))
                    {
                        flat.Append('\u2069');
                    }
                }
            }
            // Pure left-to-right text in a left-to-right block skips bidi entirely, leaving every
            // item at its default level 0.
            if (!hasRtl && !containerRtl)
            {
                hasBidi = false;
                return;
            }
            string text = ((object)flat).ToString();
            if (JString.Length(text) == 0)
            {
                hasBidi = false;
                return;
            }
            // Any runtime failure while building the Bidi object falls back to no reordering
            // instead of aborting layout.
            Bidi bi;
            try
            {
                bi = new Bidi(text, containerRtl ? 1 : 0);
            }
            catch (RuntimeException)
            {
                hasBidi = false;
                return;
            }
            // The text can resolve entirely left-to-right despite RTL hints. Levels are then left
            // as they are.
            if (bi.IsLeftToRight())
            {
                hasBidi = false;
                return;
            }
            hasBidi = true;
            sbyte containerLevel = (sbyte)(containerRtl ? 1 : 0);
            // Levels are copied per UTF-16 index so that they line up with the offsets in start[].
            sbyte[] flatLevels = new sbyte[JString.Length(text)];
            for (int j = 0; j < flatLevels.Length; j++)
            {
                flatLevels[j] = (sbyte)bi.GetLevelAt(j);
            }
            // Bracket pairs are adjusted before items read their levels, so a bracket ends up on
            // the same level as its contents.
            ResolveBrackets(text, flatLevels);
            List<InlineLayout.Item> reorganized = new ArrayList<InlineLayout.Item>(((Collection<InlineLayout.Item>)pending).Size());
            for (int i = 0; i < ((Collection<InlineLayout.Item>)pending).Size(); i++)
            {
                InlineLayout.Item item = pending.Get(i);
                int s = start[i];
                // Only text items of two or more characters can span several levels. Items whose
                // offset lies at or past the text's end contributed nothing, so they go to the
                // else branch.
                if (item.kind == 0 && item.text != null && JString.Length(item.text) > 1 && s < JString.Length(text))
                {
                    int n = JString.Length(item.text);
                    // For example, an item holding three Latin letters followed by two Hebrew
                    // letters, at levels 0,0,0,1,1, is not uniform. It is therefore replaced by a
                    // level-0 piece and a level-1 piece.
                    sbyte first = LevelAt(flatLevels, s, containerLevel);
                    bool uniform = true;
                    for (int k = 1; k < n; k++)
                    {
                        if (LevelAt(flatLevels, s + k, containerLevel) != first)
                        {
                            uniform = false;
                            break;
                        }
                    }
                    if (uniform)
                    {
                        item.level = first;
                        ((Collection<InlineLayout.Item>)reorganized).Add(item);
                    }
                    else
                    {
                        ((Collection<InlineLayout.Item>)reorganized).AddAll(SplitByLevel(item, s, flatLevels, containerLevel));
                    }
                }
                else
                {
                    // Single-character text, spaces, tabs and atomic boxes take the level of their
                    // first character. Breaks, box edges, markers and floats take the container
                    // level here and are adjusted below.
                    if (s < JString.Length(text) && (item.kind == 0 || item.kind == 1 || item.kind == 6 || item.kind == 3))
                    {
                        item.level = flatLevels[s];
                    }
                    else
                    {
                        item.level = containerLevel;
                    }
                    ((Collection<InlineLayout.Item>)reorganized).Add(item);
                }
            }
            ((Collection<InlineLayout.Item>)pending).Clear();
            ((Collection<InlineLayout.Item>)pending).AddAll(reorganized);
            // Box starts and absolute markers copy the level of the next item, so they sort beside
            // their content when a line is reordered. The pass runs forward, so a start followed
            // by another start copies that start's level before it is updated.
            for (int i = 0; i < ((Collection<InlineLayout.Item>)pending).Size(); i++)
            {
                InlineLayout.Item item = pending.Get(i);
                if (item.kind == 4 || item.kind == 7)
                {
                    item.level = (i + 1 < ((Collection<InlineLayout.Item>)pending).Size() ? pending.Get(i + 1).level : containerLevel);
                }
            }
            // Box ends copy the level of the previous item. The pass runs backward, so an end
            // preceded by another end copies that end's level before it is updated.
            for (int i = ((Collection<InlineLayout.Item>)pending).Size() - 1; i >= 0; i--)
            {
                InlineLayout.Item item = pending.Get(i);
                if (item.kind == 5)
                {
                    item.level = (i > 0 ? pending.Get(i - 1).level : containerLevel);
                }
            }
        }

        /// <summary>The advance from CURSORX to the next tab stop.</summary>
        private float TabAdvance(InlineLayout.Item item, float cursorX)
        {
            // The unit is the width of the string from baa.bgq.ba() in the item's font. By default
            // a stop is eight units apart.
            float unit = context.measurer.StringWidth(item.font, baa.bgq.ba());
            float stop = 8f * unit;
            // A plain number in the property read here multiplies the unit. A length is resolved
            // directly, with the eight-unit default as its fallback.
            CssValue d = (item.style == null) ? null : item.style.Get(baa.bgq.aPV());
            if (d is CssValue.Num)
            {
                stop = ((CssValue.Num)d).value * unit;
            }
            else
            {
                if (d != null && d.IsLength())
                {
                    stop = item.style.Length(baa.bgq.aPV(), 0f, stop);
                }
            }
            // A zero or negative stop gives no advance, which also avoids dividing by zero below.
            if (stop <= 0f)
            {
                return 0f;
            }
            // Worked example with unit 5 and stop 40: a cursor at 37 gives (floor(0.925)+1)*40 =
            // 40, and 3 is not below 2.5, so the advance is 3. A cursor at 38 leaves only 2, so
            // the next stop, 80, is used and the advance is 42.
            float next = (float)(JMath.Floor((double)(cursorX / stop)) + 1) * stop;
            if (next - cursorX < unit / 2f)
            {
                next += stop;
            }
            return next - cursorX;
        }

        /// <summary>
        /// Returns the level at INDEX, or FALLBACK when INDEX is at or past the end of the levels
        /// array.
        /// </summary>
        private static sbyte LevelAt(sbyte[] levels, int index, sbyte fallback)
        {
            if (index >= levels.Length)
            {
                return fallback;
            }
            return levels[index];
        }

        /// <summary>Applies paired-bracket resolution to the flattened text's resolved levels.</summary>
        private static void ResolveBrackets(string t, sbyte[] levelsAfterW)
        {
            // stack holds [opening index, expected closer] for each open bracket. deferred
            // collects closers that match no opener.
            Deque<int[]> stack = new ArrayDeque<int[]>();
            List<int> deferred = new ArrayList<int>(0);
            for (int i = 0; i < JString.Length(t); i++)
            {
                char c = JString.CharAt(t, i);
                int expected = ClosingBracketOf(c);
                if (expected >= 0)
                {
                    stack.Push(new int[]{i, expected});
                }
                else
                {
                    if (IsClosingBracket(c))
                    {
                        // A closer pairs only with the innermost opener, and only when it is the
                        // expected kind. A mismatched closer, such as ']' while '(' is open, is
                        // deferred and the '(' stays open.
                        if (!((Collection<int[]>)stack).IsEmpty() && c == (ushort)((Queue<int[]>)stack).Peek()[1])
                        {
                            int open = stack.Pop()[0];
                            int close = i;
                            // When a pair encloses at least one character and every enclosed
                            // character has one level, both brackets take that level. For example,
                            // levels 0,1,1,0 for '(', two Hebrew letters and ')' become 1,1,1,1.
                            // Empty pairs and mixed contents keep their levels.
                            if (open + 1 < close)
                            {
                                sbyte target = levelsAfterW[open + 1];
                                bool opposite = true;
                                for (int k = open + 2; k < close; k++)
                                {
                                    if (levelsAfterW[k] != target)
                                    {
                                        opposite = false;
                                        break;
                                    }
                                }
                                if (opposite)
                                {
                                    levelsAfterW[open] = target;
                                    levelsAfterW[close] = target;
                                }
                            }
                        }
                        else
                        {
                            ((Collection<int>)deferred).Add(i);
                        }
                    }
                }
            }
            // Openers that are still open are resolved innermost first and look forward. Deferred
            // closers look backward.
            while (!((Collection<int[]>)stack).IsEmpty())
            {
                ResolveUnpaired(t, levelsAfterW, stack.Pop()[0], true);
            }
            for (int j = 0; j < ((Collection<int>)deferred).Size(); j++)
            {
                ResolveUnpaired(t, levelsAfterW, (int)deferred.Get(j), false);
            }
        }

        /// <summary>Gives an unpaired bracket the level of its nearest non-space neighbour in the given direction.</summary>
        private static void ResolveUnpaired(string t, sbyte[] levelsAfterW, int openIndex, bool backward)
        {
            // A true flag gives direction +1, so the scan moves toward higher indexes. A false
            // flag scans toward lower ones.
            int direction = backward ? 1 : -1;
            int scan = openIndex + direction;
            // Only plain spaces are skipped while looking for the neighbour.
            while (scan >= 0 && scan < levelsAfterW.Length && JString.CharAt(t, scan) == ' ')
            {
                scan += direction;
            }
            // If the scan runs off either end of the text, the bracket keeps its level.
            if (scan < 0 || scan >= levelsAfterW.Length)
            {
                return;
            }
            sbyte neighbour = levelsAfterW[scan];
            // Every index from the bracket up to, but not including, the neighbour gets the
            // neighbour's level, so the skipped spaces change too. For example, '(' at 4 with
            // spaces at 5 and 6 and a level-1 letter at 7 sets indexes 4 to 6 to level 1.
            int i = openIndex;
            while (i != scan)
            {
                levelsAfterW[i] = neighbour;
                i += direction;
            }
        }

        /// <summary>
        /// Returns the closer for each of the three ASCII opening brackets, widened to int, and -1
        /// for any other character, so callers test the result with &gt;= 0.
        /// </summary>
        private static int ClosingBracketOf(char c)
        {
            switch (c)
            {
                case '(':
                {
                    return ')';
                }

                case '[':
                {
                    return ']';
                }

                case '{':
                {
                    return '}';
                }

                default:
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Recognises only the three ASCII closers that ClosingBracketOf can return.
        /// </summary>
        private static bool IsClosingBracket(char c)
        {
            switch (c)
            {
                case ')':
                case ']':
                case '}':
                {
                    return true;
                }

                default:
                {
                    return false;
                }
            }
        }

        /// <summary>Splits a text item into pieces with uniform bidi levels, keeping the item's break flags on the outer pieces.</summary>
        private List<InlineLayout.Item> SplitByLevel(InlineLayout.Item item, int s, sbyte[] lvl, sbyte containerLevel)
        {
            List<InlineLayout.Item> pieces = new ArrayList<InlineLayout.Item>(4);
            // Spacing is read again from the style, so the pieces are measured the same way
            // AddText measured the whole item.
            float letterSpacing = (item.style == null) ? 0f : item.style.Length(baa.bgq.aHr(), 0f, 0f);
            float wordSpacing = (item.style == null) ? 0f : item.style.Length(baa.bgq.aPv(), 0f, 0f);
            int n = JString.Length(item.text);
            int segStart = 0;
            sbyte segLevel = LevelAt(lvl, s, containerLevel);
            // j runs one past the end. At j == n the sentinel level -1 forces the last segment to
            // be emitted.
            for (int j = 1; j <= n; j++)
            {
                sbyte next = (j < n) ? LevelAt(lvl, s + j, containerLevel) : (sbyte)-1;
                if (j == n || next != segLevel)
                {
                    // Substring takes a begin and an end index, so each segment covers segStart up
                    // to, but not including, j.
                    string segText = JString.Substring(item.text, segStart, j);
                    InlineLayout.Item piece = new InlineLayout.Item();
                    piece.kind = 0;
                    piece.style = item.style;
                    piece.box = item.box;
                    piece.font = item.font;
                    piece.text = segText;
                    piece.width = context.measurer.Advance(item.font, segText, letterSpacing, wordSpacing);
                    piece.ancestors = item.ancestors;
                    // Only the first piece keeps the item's break-before flags, and only the last
                    // keeps its soft-hyphen flag. The pieces therefore break as the original word
                    // did.
                    piece.breakBefore = (segStart == 0 && item.breakBefore);
                    piece.breakAllowedBefore = (segStart == 0 && item.breakAllowedBefore);
                    piece.softHyphenAfter = (j == n && item.softHyphenAfter);
                    piece.level = segLevel;
                    ((Collection<InlineLayout.Item>)pieces).Add(piece);
                    segStart = j;
                    if (j < n)
                    {
                        segLevel = next;
                    }
                }
            }
            return pieces;
        }

        /// <summary>True if the text contains a right-to-left character (R, AL, RLE or RLO).</summary>
        public static bool ContainsRtl(string s)
        {
            for (int i = 0; i < JString.Length(s); i++)
            {
                // Returns at the first character whose directionality is right-to-left, Arabic
                // letter, or a right-to-left embedding or override. Characters are checked one
                // UTF-16 unit at a time.
                sbyte dir = JCharacter.GetDirectionality(JString.CharAt(s, i));
                if (dir == JCharacter.DIRECTIONALITY_RIGHT_TO_LEFT || dir == JCharacter.DIRECTIONALITY_RIGHT_TO_LEFT_ARABIC || dir == JCharacter.DIRECTIONALITY_RIGHT_TO_LEFT_EMBEDDING || dir == JCharacter.DIRECTIONALITY_RIGHT_TO_LEFT_OVERRIDE)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Re-orders one line's inline fragments into visual order and re-places them along the line.
        ///     </summary>
        private void ReorderLine(List<InlineFragment> frs, float start)
        {
            // Paragraphs without bidi and lines of fewer than two fragments stay in logical order.
            if (!hasBidi || ((Collection<InlineFragment>)frs).Size() < 2)
            {
                return;
            }
            sbyte[] levels = new sbyte[((Collection<InlineFragment>)frs).Size()];
            object[] items = new object[((Collection<InlineFragment>)frs).Size()];
            for (int i = 0; i < ((Collection<InlineFragment>)frs).Size(); i++)
            {
                levels[i] = frs.Get(i).bidiLevel;
                items[i] = frs.Get(i);
            }
            // Bidi.ReorderVisually permutes the fragments in place by their levels, reversing runs
            // from the highest level down.
            Bidi.ReorderVisually(levels, 0, items, 0, items.Length);
            ((Collection<InlineFragment>)frs).Clear();
            // Fragments are laid end to end in their new order, starting at the line's start
            // offset. Their x stays relative to the line's left edge until AlignHorizontally adds
            // that edge.
            float x = start;
            for (int i = 0; i < items.Length; i++)
            {
                InlineFragment f = (InlineFragment)items[i];
                f.x = x;
                x += f.width;
                ((Collection<InlineFragment>)frs).Add(f);
            }
        }

        /// <summary>Flattens the block's inline subtree (descending through inline boxes) into break opportunities and atomic
        ///     boxes.</summary>
        private void Collect(Box b)
        {
            List<Box> children = b.GetChildren();
            for (int i = 0; i < ((Collection<Box>)children).Size(); i++)
            {
                Box child = children.Get(i);
                // An absolutely positioned child becomes a zero-width marker that records where
                // its static position falls. The positioned block itself is queued for later
                // layout.
                if (child.IsAbsolute())
                {
                    Box pb = blockLayout.AsPositionedBlock(child);
                    if (pb != null)
                    {
                        ((Collection<Box>)context.deferredAbsolutes).Add(pb);
                        InlineLayout.Item p = new InlineLayout.Item();
                        p.kind = 7;
                        p.box = pb;
                        p.style = child.style;
                        p.ancestors = Ancestors();
                        p.width = 0f;
                        ((Collection<InlineLayout.Item>)pending).Add(p);
                    }
                }
                else
                {
                    // Floats are collected only when a float context exists. Without one they take
                    // no part in inline layout.
                    if (child.IsFloating())
                    {
                        if (floatContext != null)
                        {
                            InlineLayout.Item f = new InlineLayout.Item();
                            f.kind = 8;
                            f.box = child;
                            f.style = child.style;
                            f.ancestors = Ancestors();
                            f.width = 0f;
                            ((Collection<InlineLayout.Item>)pending).Add(f);
                        }
                    }
                    else
                    {
                        if (child is TextBox)
                        {
                            CollectText((TextBox)child);
                        }
                        else
                        {
                            if (child is InlineBox)
                            {
                                InlineBox ib = (InlineBox)child;
                                // A forced-break inline box becomes a break item, and the
                                // collapsible space after it is dropped.
                                if (ib.forcedBreak)
                                {
                                    InlineLayout.Item br = new InlineLayout.Item();
                                    br.kind = 2;
                                    br.style = ib.style;
                                    br.box = ib;
                                    br.ancestors = Ancestors();
                                    ((Collection<InlineLayout.Item>)pending).Add(br);
                                    suppressSpace = true;
                                }
                                else
                                {
                                    // Start and end items are created outside the push, so their
                                    // ancestor lists exclude the box itself. The children
                                    // collected in between see the box as their innermost
                                    // ancestor, and the cache is reset on both push and pop.
                                    AddBoxStart(ib);
                                    ((Collection<InlineBox>)openBoxes).Add(ib);
                                    ancestorsCache = null;
                                    Collect(ib);
                                    openBoxes.Remove(((Collection<InlineBox>)openBoxes).Size() - 1);
                                    ancestorsCache = null;
                                    AddBoxEnd(ib);
                                }
                            }
                            else
                            {
                                // Any other child is an atomic inline. It is laid out first so
                                // that its margin width is known when the item is sized.
                                blockLayout.LayoutAtomicInline(child, blockBox.width, containingHeight);
                                InlineLayout.Item o = new InlineLayout.Item();
                                o.kind = 3;
                                o.box = child;
                                o.style = child.style;
                                o.ancestors = Ancestors();
                                o.width = child.MarginWidth();
                                // A break is allowed before an atomic box unless its white-space
                                // value forbids wrapping or the previous character is opening
                                // punctuation.
                                o.breakAllowedBefore = !IsNoWrap(child.style) && !IsOpeningPunct(lastChar);
                                ((Collection<InlineLayout.Item>)pending).Add(o);
                                suppressSpace = false;
                                lastChar = '\0';
                                prevChar = '\0';
                                afterAtomic = true;
                                // An element of the tested kind (the same one IsAnchor checks)
                                // drops the collapsible space after it and gives the next word no
                                // automatic break opportunity.
                                if (child.element != null && child.element.Is_(baa.bgq.aIR()))
                                {
                                    suppressSpace = true;
                                    afterAtomic = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>The currently open inline boxes, outermost first, as a shared read-only list.</summary>
        private List<InlineBox> Ancestors()
        {
            // At top level a shared empty list is returned. Otherwise one immutable copy of
            // openBoxes is made for each unchanged stack, so later pushes cannot alter lists
            // already stored on items.
            if (((Collection<InlineBox>)openBoxes).IsEmpty())
            {
                return Collections.EmptyList <InlineBox>();
            }
            if (ancestorsCache == null)
            {
                ancestorsCache = Collections.UnmodifiableList <InlineBox>(new ArrayList <InlineBox>(openBoxes));
            }
            return ancestorsCache;
        }

        /// <summary>
        /// Emits the start edge of an inline box and records all of its edges except the right
        /// ones, which AddBoxEnd records.
        /// </summary>
        private void AddBoxStart(InlineBox ib)
        {
            InlineLayout.Item start = new InlineLayout.Item();
            start.kind = 4;
            start.box = ib;
            start.style = ib.style;
            start.ancestors = Ancestors();
            // The left margin, padding and border become the start item's width, so the line
            // filler counts them as horizontal advance.
            start.width = ResolveStartEdge(ib);
            float cb = blockBox.width;
            // Top and bottom padding and border are stored on the box, where IsEmptyLine reads
            // them, but they take no horizontal space. Percentages resolve against the block's
            // width.
            ib.WritablePadding().top = ib.style.Length(baa.bgq.aLu(), cb, 0f);
            ib.WritablePadding().bottom = ib.style.Length(baa.bgq.aLV(), cb, 0f);
            ib.WritableBorder().top = BlockLayout.BorderWidthOf(ib.style, baa.bgq.Mm());
            ib.WritableBorder().bottom = BlockLayout.BorderWidthOf(ib.style, baa.bgq.Mn());
            ib.CompactEdges();
            ((Collection<InlineLayout.Item>)pending).Add(start);
        }

        /// <summary>
        /// Emits the end edge of an inline box after its children have been collected.
        /// </summary>
        private void AddBoxEnd(InlineBox ib)
        {
            InlineLayout.Item end = new InlineLayout.Item();
            end.kind = 5;
            end.box = ib;
            end.style = ib.style;
            end.ancestors = Ancestors();
            // The end item's width is the box's right margin, padding and border, mirroring the
            // start item.
            end.width = ResolveEndEdge(ib);
            ((Collection<InlineLayout.Item>)pending).Add(end);
        }

        /// <summary>Resolves a box's left margin/border/padding (against the block's width), records them on the box, and returns
        ///     the total advance consumed by this box's left side. </summary>
        private float ResolveStartEdge(InlineBox ib)
        {
            float cb = blockBox.width;
            // Each value resolves against the block's width and defaults to 0. For example, a
            // margin of 10, padding of 4 and border of 1 give the start item a width of 15.
            float leftM = ib.style.Length(baa.bgq.aLE(), cb, 0f);
            float leftP = ib.style.Length(baa.bgq.aLv(), cb, 0f);
            float leftB = BlockLayout.BorderWidthOf(ib.style, baa.bgq.mb());
            ib.WritableMargin().left = leftM;
            ib.WritablePadding().left = leftP;
            ib.WritableBorder().left = leftB;
            ib.CompactEdges();
            return leftM + leftP + leftB;
        }

        /// <summary>
        /// Resolves and stores the right margin, padding and border, and returns their sum.
        /// </summary>
        private float ResolveEndEdge(InlineBox ib)
        {
            float cb = blockBox.width;
            float rightM = ib.style.Length(baa.bgq.aLD(), cb, 0f);
            float rightP = ib.style.Length(baa.bgq.aLW(), cb, 0f);
            float rightB = BlockLayout.BorderWidthOf(ib.style, baa.bgq.Lg());
            ib.WritableMargin().right = rightM;
            ib.WritablePadding().right = rightP;
            ib.WritableBorder().right = rightB;
            ib.CompactEdges();
            return rightM + rightP + rightB;
        }

        /// <summary>Replaces Latin letters with comma below by their cedilla forms when the resolved font cannot display them.</summary>
        private string RepairCommaBelow(string text, Font font, ComputedStyle s)
        {
            // Without a resolved font nothing can be checked, so the text is returned unchanged.
            if (font == null)
            {
                return text;
            }
            // The builder is created only at the first replacement, so text that needs none is
            // returned as the same instance.
            StringBuilder sb = null;
            CachedFontMetrics custom = null;
            bool customResolved = false;
            for (int i = 0; i < JString.Length(text); i++)
            {
                char c = JString.CharAt(text, i);
                char repl;
                // Only the four comma-below letters are candidates. Every other character just
                // continues the loop.
                switch (c)
                {
                    case 'Ș':
                    {
                        repl = 'Ş';
                        break;
                    }

                    case 'ș':
                    {
                        repl = 'ş';
                        break;
                    }

                    case 'Ț':
                    {
                        repl = 'Ţ';
                        break;
                    }

                    case 'ț':
                    {
                        repl = 'ţ';
                        break;
                    }

                    default:
                    {
                        continue;
                    }
                }
                // Custom metrics are looked up at most once per call, and only when a candidate
                // letter actually appears.
                if (!customResolved)
                {
                    custom = CustomMetrics(s);
                    customResolved = true;
                }
                bool displayable;
                if (custom != null)
                {
                    // If the custom metrics check throws, the resolved font's own check decides
                    // instead.
                    try
                    {
                        displayable = custom.CanDisplay(JString.ValueOf(c));
                    }
                    catch (System.Exception)
                    {
                        displayable = font.CanDisplay(c);
                    }
                }
                else
                {
                    displayable = font.CanDisplay(c);
                }
                if (!displayable)
                {
                    if (sb == null)
                    {
                        sb = new StringBuilder(text);
                    }
                    sb.SetCharAt(i, repl);
                }
            }
            return (sb != null) ? ((object)sb).ToString() : text;
        }

        /// <summary>The cached custom-font metrics for the element's font stack, or null when there is no cache or resolution fails.</summary>
        private CachedFontMetrics CustomMetrics(ComputedStyle s)
        {
            FontCache cache = context.customTagFontCache;
            if (cache == null)
            {
                return null;
            }
            try
            {
                // The font stack, bold and italic flags and the size (at least 1) make the lookup
                // key. Any exception yields null, which makes callers use the plain font.
                List <string> fam = s.FontFamilies();
                string[] names = ((Collection<string>)fam).ToArray(new string[((Collection<string>)fam).Size()]);
                bool bold = s.IsBold();
                bool italic = s.IsItalic();
                int style = (bold ? Font.BOLD : 0) | (italic ? Font.ITALIC : 0);
                float fsize = JMath.Max(1f, s.GetFontSize());
                return cache.GetFontMetrics(names, style, fsize, (string)null);
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Converts one text box into word, space, tab and break items, following its white-space
        /// mode.
        /// </summary>
        private void CollectText(TextBox tb)
        {
            ComputedStyle s = tb.style;
            // preservesNewlines holds for three values of the white-space keyword, and
            // wrapsAtSpaces adds a fourth. wrapsAtSpaces decides below whether a newline becomes a
            // forced break. preservesWhitespace holds for the same two values that IsNoWrap tests.
            string ws = s.Keyword(baa.bgq.aMt());
            bool preservesNewlines = JString.Equals(ws, baa.bgq.aMU()) || JString.Equals(ws, baa.bgq.aMu()) || JString.Equals(ws, baa.bgq.aMV());
            bool wrapsAtSpaces = (preservesNewlines || JString.Equals(ws, baa.bgq.aPW()));
            bool preservesWhitespace = (JString.Equals(ws, baa.bgq.amC()) || JString.Equals(ws, baa.bgq.aMU()));
            // The transform runs before font resolution and comma-below repair, so both of those
            // see the transformed characters.
            string text = ApplyTextTransform(tb.text, TextTransform(s));
            Font font = context.fonts.Resolve(s);
            text = RepairCommaBelow(text, font, s);
            float letterSpacing = s.Length(baa.bgq.aHr(), 0f, 0f);
            float wordSpacing = s.Length(baa.bgq.aPv(), 0f, 0f);
            // Recomputed for each text box, so words from different boxes can differ.
            japaneseContext = IsJapaneseContext(tb);
            int n = JString.Length(text);
            int i = 0;
            StringBuilder acc = new StringBuilder(16);
            // Non-whitespace characters collect in acc. Each whitespace character first flushes
            // the pending word, which keeps words and spaces in source order.
            while (i < n)
            {
                char c = JString.CharAt(text, i);
                // A newline becomes a forced break when wrapsAtSpaces holds. Otherwise it becomes
                // a collapsible single space that may be a break point only when white space is
                // not preserved.
                if (c == '\n')
                {
                    FlushWord(acc, tb, font, letterSpacing, wordSpacing, preservesWhitespace);
                    if (wrapsAtSpaces)
                    {
                        InlineLayout.Item br = new InlineLayout.Item();
                        br.kind = 2;
                        br.style = s;
                        br.box = tb;
                        br.ancestors = Ancestors();
                        ((Collection<InlineLayout.Item>)pending).Add(br);
                        suppressSpace = true;
                    }
                    else
                    {
                        AddSpace(tb, font, s, wordSpacing, true, baa.bgq.ba(), !preservesWhitespace);
                    }
                    i++;
                }
                else
                {
                    if (c == '\t')
                    {
                        FlushWord(acc, tb, font, letterSpacing, wordSpacing, preservesWhitespace);
                        // A tab survives as a tab item only when newlines are preserved. Its width
                        // here is a provisional eight units, and FillLine recomputes it through
                        // TabAdvance from the tab's position on the line.
                        if (preservesNewlines)
                        {
                            InlineLayout.Item tab = new InlineLayout.Item();
                            tab.kind = 6;
                            tab.style = s;
                            tab.box = tb;
                            tab.font = font;
                            tab.ancestors = Ancestors();
                            tab.text = baa.bgq.el();
                            tab.width = 8 * context.measurer.StringWidth(font, baa.bgq.ba());
                            ((Collection<InlineLayout.Item>)pending).Add(tab);
                            suppressSpace = false;
                        }
                        else
                        {
                            AddSpace(tb, font, s, wordSpacing, true, baa.bgq.ba(), !preservesWhitespace);
                        }
                        i++;
                    }
                    else
                    {
                        // Spaces, carriage returns and form feeds (12) are handled alike.
                        if (c == ' ' || c == '\r' || c == 12)
                        {
                            FlushWord(acc, tb, font, letterSpacing, wordSpacing, preservesWhitespace);
                            // With preserved newlines, a whole run of these characters becomes one
                            // non-collapsible space item that keeps the original characters. For
                            // example, three spaces make one item three spaces wide plus three
                            // word-spacings.
                            if (preservesNewlines)
                            {
                                int start = i;
                                while (i < n && (JString.CharAt(text, i) == ' ' || JString.CharAt(text, i)
                                     == '\r' || JString.CharAt(text, i) == 12))
                                {
                                    i++;
                                }
                                AddSpace(tb, font, s, wordSpacing, false, JString.Substring(text, start, i), !preservesWhitespace);
                            }
                            else
                            {
                                // Otherwise each character yields a collapsible space request.
                                // After the first, AddSpace drops the rest of the run because it
                                // has set suppressSpace.
                                AddSpace(tb, font, s, wordSpacing, true, baa.bgq.ba(), !preservesWhitespace);
                                i++;
                            }
                        }
                        else
                        {
                            acc.Append(c);
                            i++;
                        }
                    }
                }
            }
            // acc is local to this call, so a word never continues into the next text box. Text
            // split across boxes always ends up in separate items.
            FlushWord(acc, tb, font, letterSpacing, wordSpacing, preservesWhitespace);
        }

        /// <summary>Emits a space item for one or a run of spaces.</summary>
        private void AddSpace(TextBox tb, Font font, ComputedStyle s, float wordSpacing, bool collapsible, string spaceText, bool wsBreakable)
        {
            // A collapsible space that follows another one, a forced break, the block start or an
            // anchor-like box is dropped. This is how white space collapses to a single space.
            if (collapsible && suppressSpace)
            {
                return;
            }
            InlineLayout.Item sp = new InlineLayout.Item();
            sp.kind = 1;
            sp.style = s;
            sp.box = tb;
            sp.font = font;
            sp.text = spaceText;
            sp.collapsible = collapsible;
            // On a space item, breakBefore is what FillLine reads as permission to break after
            // that space.
            sp.breakBefore = wsBreakable;
            // For example, one space character measuring 4 with a word-spacing of 2 gives a width
            // of 6. A run of n characters adds n word-spacings.
            sp.width = context.measurer.StringWidth(font, spaceText) + wordSpacing * JString.Length(spaceText);
            sp.ancestors = Ancestors();
            ((Collection<InlineLayout.Item>)pending).Add(sp);
            // Only a collapsible space suppresses the next one. A preserved run leaves the
            // following collapsible space alone.
            suppressSpace = collapsible;
            // Clearing the character memory stops a hyphen or CJK character before the space from
            // creating a break point in front of the next word.
            lastChar = '\0';
            prevChar = '\0';
            afterAtomic = false;
        }

        /// <summary>True if the style's white-space value suppresses soft wrapping.</summary>
        private static bool IsNoWrap(ComputedStyle s)
        {
            // Tests the same two white-space values as preservesWhitespace in CollectText.
            string ws = s.Keyword(baa.bgq.aMt());
            return (JString.Equals(ws, baa.bgq.amC()) || JString.Equals(ws, baa.bgq.aMU()));
        }

        /// <summary>True if a character that must not be separated from what follows it.</summary>
        private static bool IsOpeningPunct(char c)
        {
            // Membership in the string from baa.bgq.aPw(), or one of five fixed code points. Two
            // of those, 160 and 8288, also count as closing punctuation.
            return (JString.IndexOf(baa.bgq.aPw(), c) >= 0 || c == 160 || c == 8216 || c == 8220 || c == 171 || c == 8288);
        }

        /// <summary>True if a character that must not be separated from what precedes it.</summary>
        private static bool IsClosingPunct(char c)
        {
            // Membership in the string from baa.bgq.aPX(), or one of five fixed code points.
            return (JString.IndexOf(baa.bgq.aPX(), c) >= 0 || c == 160 || c == 8217 || c == 8221 || c == 187 || c == 8288);
        }

        /// <summary>Turns the accumulated word into text items, splitting it at soft hyphens, font changes, hyphens and
        ///     allowed CJK/Khmer break points.</summary>
        private void FlushWord(StringBuilder acc, TextBox tb, Font font, float letterSpacing, float wordSpacing, bool noWrap)
        {
            // An empty accumulator emits nothing and leaves lastChar and prevChar unchanged.
            if (acc.Length() == 0)
            {
                return;
            }
            string word = ((object)acc).ToString();
            // The builder is cleared at once because the caller reuses it for the next word.
            acc.SetLength(0);
            int n = JString.Length(word);
            int start = 0;
            Font runFont = null;
            // noWrap is the caller's preservesWhitespace flag. breakAllowed becomes the item's
            // breakAllowedBefore, the flag FillLine uses to record break points before text.
            bool breakBefore = !noWrap;
            // A word may break before it when the previous word ended in '-', unless that hyphen
            // sits between digits. For example, 'well-' then 'known' may break, while '10-' then
            // '20' may not.
            bool breakAllowed = !noWrap && lastChar == '-' && !IsDigitFlankedHyphen(prevChar, n > 0 ? JString.CharAt(word, 0) : ' ');
            // A script boundary with the previous word, as decided by BreakBetween, also allows a
            // break. Surrogate halves are skipped because BreakBetween needs whole code points.
            if (!noWrap && n > 0 && lastChar != 0 && !JCharacter.IsSurrogate(lastChar) && BreakBetween(lastChar, JString.CodePointAt(word, 0)))
            {
                breakAllowed = true;
            }
            // After an atomic box a break is allowed before the word, unless it starts with
            // closing punctuation.
            if (!noWrap && afterAtomic && n > 0 && !IsClosingPunct(JString.CharAt(word, 0)))
            {
                breakAllowed = true;
            }
            // A word that follows a soft hyphen ending the previous flush always gets a break
            // opportunity.
            if (!noWrap && lastChar == SOFT_HYPHEN)
            {
                breakBefore = true;
                breakAllowed = true;
            }
            // The atomic-box hint applies to one word only.
            afterAtomic = false;
            // Kana-aware font lookup is used for the whole word in a Japanese context or when the
            // word contains kana.
            bool kana = japaneseContext || FontResolver.ContainsKana(word);
            // When the font cannot show every character and the resolver keeps missing glyphs
            // apart, runs are cut wherever displayable and missing characters meet.
            bool splitMissing = font != null && !context.fonts.CanDisplayAll(font, word) && context.fonts.KeepsMissingApart(font);
            bool runMissing = false;
            int i = 0;
            // Walks the word by code point, cutting it into runs. A run ends at a soft hyphen, a
            // font change, a displayable/missing change, a script break point, or after a hyphen
            // that is not between digits.
            while (i < n)
            {
                int cp = JString.CodePointAt(word, i);
                int len = JCharacter.CharCount(cp);
                // The soft hyphen is dropped from the text. The run before it is emitted and
                // flagged so the filler may break there and show a hyphen. For example, 'hy', soft
                // hyphen, 'phen' yields 'hy' flagged and 'phen' with a break allowed before it.
                if (cp == SOFT_HYPHEN)
                {
                    if (i > start)
                    {
                        AddText(JString.Substring(word, start, i), tb, runFont, letterSpacing, wordSpacing, breakBefore, breakAllowed);
                    }
                    MarkSoftHyphen();
                    start = i + len;
                    breakBefore = !noWrap;
                    breakAllowed = !noWrap;
                    i += len;
                }
                else
                {
                    // The current run's font is passed as a preference only once the run holds at
                    // least one character.
                    Font f = context.fonts.FontAt(font, word, i, i > start ? runFont : null, kana || FontResolver.IsKana(cp));
                    // A character counts as missing only when the resolver kept the base font for
                    // it and that font cannot display it.
                    bool missing = splitMissing && ((object)f).Equals(font) && !context.fonts.CanDisplay(font, cp);
                    bool scriptBreak = i > start && BreakBetween(JString.CodePointBefore(word, i), cp);
                    // For example, in 'x-ray' at i = 2 the previous character is '-' and its
                    // neighbours 'x' and 'r' are not both digits, so 'ray' starts a new run with a
                    // break allowed. In '10-20' no cut is made.
                    bool hyphenBreak = i > start && JString.CharAt(word, i - 1) == '-' && !IsDigitFlankedHyphen(i >= 2 ? JString.CharAt(word, i - 2) : ' ', JString.CharAt(word, i));
                    if (i > start)
                    {
                        if (!((object)f).Equals(runFont) || missing != runMissing || scriptBreak || hyphenBreak)
                        {
                            AddText(JString.Substring(word, start, i), tb, runFont, letterSpacing, wordSpacing, breakBefore, breakAllowed);
                            start = i;
                            // A run started by a font or missing-glyph change gets no break
                            // opportunity. Only script and hyphen cuts create one.
                            breakBefore = !noWrap && (scriptBreak || hyphenBreak);
                            breakAllowed = !noWrap && (scriptBreak || hyphenBreak);
                        }
                    }
                    runFont = f;
                    runMissing = missing;
                    i += len;
                }
            }
            // runFont stays null only when no visible character was seen, and then the remaining
            // text is empty.
            AddText(JString.Substring(word, start), tb, (runFont == null) ? font : runFont, letterSpacing, wordSpacing, breakBefore, breakAllowed);
            // Any flushed word allows the next collapsible space again.
            suppressSpace = false;
            // The word's last two characters, soft hyphens included, are kept for the next flush.
            // A one-character word moves the old lastChar into prevChar, so the digit check can
            // reach back across words.
            if (n >= 2)
            {
                prevChar = JString.CharAt(word, n - 2);
                lastChar = JString.CharAt(word, n - 1);
                return;
            }
            if (n == 1)
            {
                prevChar = lastChar;
                lastChar = JString.CharAt(word, 0);
            }
        }

        /// <summary>Flags the last text item (skipping box starts/ends) as ending at a soft hyphen.</summary>
        private void MarkSoftHyphen()
        {
            // Steps back over box starts and ends only. If any other item comes first, there is no
            // adjacent text and nothing is flagged.
            for (int i = ((Collection<InlineLayout.Item>)pending).Size() - 1; i >= 0; i--)
            {
                InlineLayout.Item it = pending.Get(i);
                if (it.kind == 0)
                {
                    it.softHyphenAfter = true;
                    return;
                }
                if (it.kind != 4 && it.kind != 5)
                {
                    return;
                }
            }
        }

        /// <summary>Removes every soft hyphen from the text.</summary>
        public static string StripSoftHyphens(string s)
        {
            // Null input, or input without soft hyphens, is returned as the same instance.
            if (s == null || JString.IndexOf(s, SOFT_HYPHEN) < 0)
            {
                return s;
            }
            StringBuilder sb = new StringBuilder(JString.Length(s));
            for (int i = 0; i < JString.Length(s); i++)
            {
                char c = JString.CharAt(s, i);
                if (c != SOFT_HYPHEN)
                {
                    sb.Append(c);
                }
            }
            return ((object)sb).ToString();
        }

        /// <summary>True if the nearest element declaring a language declares Japanese.</summary>
        private static bool IsJapaneseContext(Box b)
        {
            // Climbs from anonymous boxes to the first box that has an element, then walks up the
            // element chain.
            while (b != null && b.element == null)
            {
                b = b.parent;
            }
            for (Element e = (b == null) ? null : b.element; e != null; e = e.GetParentElement())
            {
                // The first attribute is read, and the second only when the first is missing or
                // empty. The nearest element with either one decides the result.
                string lang = e.GetAttribute(baa.bgq.HD());
                if (lang == null || JString.Length(lang) == 0)
                {
                    lang = e.GetAttribute(baa.bgq.aNR());
                }
                if (lang != null && JString.Length(lang) > 0)
                {
                    string lower = JString.ToLowerCase(lang, Locale.ENGLISH);
                    // The lower-cased value must equal one string or start with another.
                    return JString.Equals(lower, baa.bgq.aCD()) || JString.StartsWith(lower, baa.bgq.aCe());
                }
            }
            return false;
        }

        /// <summary>Emits a text item for a non-empty run.</summary>
        private void AddText(string text, TextBox tb, Font font, float letterSpacing, float wordSpacing, bool breakBefore, bool breakAllowedBefore)
        {
            // Empty runs, for example after a trailing soft hyphen, produce no item.
            if (JString.Length(text) == 0)
            {
                return;
            }
            InlineLayout.Item t = new InlineLayout.Item();
            t.kind = 0;
            t.style = tb.style;
            t.box = tb;
            t.font = font;
            t.text = text;
            // The spacing is stored on the item as well, so that RemeasureRtl repeats the same
            // measurement.
            t.width = context.measurer.Advance(font, text, letterSpacing, wordSpacing);
            t.letterSpacing = letterSpacing;
            t.wordSpacing = wordSpacing;
            t.ancestors = Ancestors();
            t.breakBefore = breakBefore;
            t.breakAllowedBefore = breakAllowedBefore;
            ((Collection<InlineLayout.Item>)pending).Add(t);
        }

        /// <summary>True if a hyphen sits between two digits (a range such as 10-20, not a break point).</summary>
        public static bool IsDigitFlankedHyphen(char before, char after)
        {
            // Callers pass ' ' or '\0' when a neighbour is missing. Neither is a digit, so a
            // hyphen at a word edge stays breakable.
            return JCharacter.IsDigit(before) && JCharacter.IsDigit(after);
        }

        /// <summary>True if a soft break may fall between the two code points (Khmer, CJK and CJK beside other scripts).</summary>
        public static bool BreakBetween(int before, int after)
        {
            // Two Khmer code points are decided by KhmerBreakAllowed. Otherwise at least one side
            // must be CJK for a break to be allowed.
            if (IsKhmer(before) && IsKhmer(after))
            {
                return KhmerBreakAllowed(before, after);
            }
            bool cjkBefore = IsCjk(before);
            bool cjkAfter = IsCjk(after);
            if (cjkBefore && cjkAfter)
            {
                // Between two CJK characters a break is allowed unless the next may not begin a
                // line or the previous may not end one.
                return !IsNoBreakBefore(after) && !IsNoBreakAfter(before);
            }
            if (cjkBefore && !cjkAfter)
            {
                // From CJK into another script, the next character must be letter-like and not
                // closing punctuation. For example, a CJK ideograph then 'A' may break, but an
                // ideograph then a space may not.
                return !IsNoBreakAfter(before) && IsLetterLike(after) && (after > 65535 || !IsClosingPunct((char)after));
            }
            if (!cjkBefore && cjkAfter)
            {
                // From another script into CJK, the previous character must be letter-like, not
                // opening punctuation and not a prefix symbol, so a currency sign stays with the
                // CJK text after it.
                if (!IsNoBreakBefore(after) && IsLetterLike(before))
                {
                    if (before > 65535 || !IsOpeningPunct((char)before))
                    {
                        return !IsPrefixSymbol(before);
                    }
                }
                return false;
            }
            // If neither side is CJK and the two are not both Khmer, no break is allowed.
            return false;
        }

        /// <summary>True if the code point lies in the Khmer block.</summary>
        public static bool IsKhmer(int cp)
        {
            return (cp >= 6016 && cp <= 6143);
        }

        /// <summary>True if a break may fall between two Khmer code points.</summary>
        private static bool KhmerBreakAllowed(int before, int after)
        {
            // A break never follows code point 6098.
            if (before == 6098)
            {
                return false;
            }
            // Before a code point in 6112 to 6121, a break is allowed only if the previous code
            // point is outside that range. Otherwise a break is allowed only before code points
            // 6016 to 6067, so 6020 then 6030 may break and 6030 then 6070 may not.
            bool g0 = (before >= 6112 && before <= 6121);
            if ((after >= 6112 && after <= 6121))
            {
                return !(g0);
            }
            return (after >= 6016 && after <= 6067);
        }

        /// <summary>True if a visible code point that is not whitespace, a control, a mark, a format character or a non-breaking
        ///     joiner.</summary>
        private static bool IsLetterLike(int e)
        {
            if (JCharacter.IsWhitespace(e) || JCharacter.IsISOControl(e))
            {
                return false;
            }
            // Java character types 6, 7 and 8 are the mark categories, and 16 is the format
            // category.
            int t = JCharacter.GetType(e);
            if (t == 6 || t == 8 || t == 7)
            {
                return false;
            }
            // Three fixed code points are also excluded, even though their categories pass.
            if (e == 160 || e == 8239 || e == 8288)
            {
                return false;
            }
            return t != 16;
        }

        /// <summary>True if a symbol that binds to the following text ($, +, \ or a currency symbol).</summary>
        private static bool IsPrefixSymbol(int e)
        {
            switch (e)
            {
                case '$':
                case '+':
                case '\\':
                {
                    return true;
                }

                default:
                {
                    // Any other character counts only if it is in the Unicode currency-symbol
                    // category.
                    return (JCharacter.GetType(e) == JCharacter.CURRENCY_SYMBOL);
                }
            }
        }

        /// <summary>True if the code point is a CJK ideograph, kana, hangul, CJK punctuation or full-width form.</summary>
        public static bool IsCjk(int cp)
        {
            // The nested tests check twelve BMP ranges in ascending order and then one
            // supplementary range. A code point inside any BMP range skips the remaining tests and
            // returns true. For example, 20013 lies in 19968 to 40959, while 'A' (65) fails every
            // range.
            if (cp < 4352 || cp > 4607)
            {
                if (cp < 11904 || cp > 12255)
                {
                    if (cp < 12288 || cp > 12351)
                    {
                        if (cp < 12352 || cp > 12543)
                        {
                            if (cp < 12592 || cp > 12687)
                            {
                                if (cp < 13312 || cp > 19903)
                                {
                                    if (cp < 19968 || cp > 40959)
                                    {
                                        if (cp < 40960 || cp > 42191)
                                        {
                                            if (cp < 44032 || cp > 55215)
                                            {
                                                if (cp < 63744 || cp > 64255)
                                                {
                                                    if (cp < 65280 || cp > 65376)
                                                    {
                                                        if (cp < 65504 || cp > 65510)
                                                        {
                                                            return (cp >= 131072 && cp <= 195103);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>True if a line must not begin with this code point.</summary>
        private static bool IsNoBreakBefore(int e)
        {
            // Membership in the string from baa.bgq.aPx().
            return (JString.IndexOf(baa.bgq.aPx(), e) >= 0);
        }

        /// <summary>True if a line must not end with this code point.</summary>
        private static bool IsNoBreakAfter(int e)
        {
            // Membership in the string from baa.bgq.aPY().
            return (JString.IndexOf(baa.bgq.aPY(), e) >= 0);
        }

        /// <summary>Removes collapsible spaces from the end, looking past box ends and floats.</summary>
        private void TrimTrailingSpaces()
        {
            // Walks back from the end, removing collapsible spaces and stepping over box ends and
            // floats. It stops at the first other item, including a preserved space. For example,
            // [text, space, end, float, space] loses both spaces.
            for (int i = ((Collection<InlineLayout.Item>)pending).Size() - 1; i >= 0; i--)
            {
                InlineLayout.Item it = pending.Get(i);
                if (it.kind == 1 && it.collapsible)
                {
                    pending.Remove(i);
                }
                else
                {
                    if (it.kind != 5 && it.kind != 8)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>The style's text-transform value, lower-cased and trimmed.</summary>
        public static string TextTransform(ComputedStyle s)
        {
            // The value's CSS text is lower-cased and trimmed. An absent value gives the string
            // from baa.bgq.M().
            CssValue v = s.Get(baa.bgq.aMk());
            return (v != null) ? JString.Trim(JString.ToLowerCase(v.CssText(), Locale.ENGLISH
                )) : baa.bgq.M();
        }

        /// <summary>Applies a text-transform value (one keyword or several) to a run of text.</summary>
        public static string ApplyTextTransform(string s, string transform)
        {
            // Null, empty or the value from baa.bgq.jB() leaves the text unchanged.
            if (transform == null || JString.Length(transform) == 0 || JString.Equals(transform, baa.bgq.jB()))
            {
                return s;
            }
            // A space after the first character marks a multi-keyword value. The keywords other
            // than the two that select FullWidth and FullSizeKana are applied recursively in
            // order, and those two are applied last if they appear anywhere in the value.
            if (JString.IndexOf(transform, ' ') > 0)
            {
                string r = s;
                string[] parts = JString.Split(transform, baa.bgq.kC());
                for (int j = 0; j < parts.Length; j++)
                {
                    string part = parts[j];
                    if (!JString.Equals(part, baa.bgq.aNE()) && !JString.Equals(part, baa.bgq.aPy()))
                    {
                        r = ApplyTextTransform(r, part);
                    }
                }
                if (JString.Contains(transform, baa.bgq.aNE()))
                {
                    r = FullWidth(r);
                }
                if (JString.Contains(transform, baa.bgq.aPy()))
                {
                    r = FullSizeKana(r);
                }
                return r;
            }
            if (JString.Equals(transform, baa.bgq.aNE()))
            {
                return FullWidth(s);
            }
            if (JString.Equals(transform, baa.bgq.aPy()))
            {
                return FullSizeKana(s);
            }
            // Case mapping uses the English locale, so the result does not depend on the default
            // locale.
            if (JString.Equals(transform, baa.bgq.aML()))
            {
                return JString.ToUpperCase(s, Locale.ENGLISH);
            }
            if (JString.Equals(transform, baa.bgq.aMM()))
            {
                return JString.ToLowerCase(s, Locale.ENGLISH);
            }
            // This mode upper-cases each letter that starts a word. Any non-letter other than a
            // digit starts a new word, so 'x2y' becomes 'X2y' and 'a-b' becomes 'A-B'.
            if (JString.Equals(transform, baa.bgq.aPZ()))
            {
                StringBuilder sb = new StringBuilder(JString.Length(s));
                bool start = true;
                for (int i = 0; i < JString.Length(s); i++)
                {
                    char c = JString.CharAt(s, i);
                    if (JCharacter.IsLetter(c))
                    {
                        sb.Append(start ? JCharacter.ToUpperCase(c) : c);
                        start = false;
                    }
                    else
                    {
                        sb.Append(c);
                        start = !JCharacter.IsDigit(c);
                    }
                }
                return ((object)sb).ToString();
            }
            return s;
        }

        /// <summary>Maps ASCII (space to tilde) to its full-width forms and half-width forms to their full-width equivalents,
        ///     combining a half-width katakana with a following voiced/semi-voiced mark where possible.</summary>
        public static string FullWidth(string s)
        {
            StringBuilder sb = new StringBuilder(JString.Length(s));
            bool changed = false;
            for (int i = 0; i < JString.Length(s); i++)
            {
                char c = JString.CharAt(s, i);
                // A space becomes the ideographic space U+3000.
                if (c == ' ')
                {
                    sb.Append('　');
                    changed = true;
                }
                else
                {
                    // Printable ASCII from '!' to '~' is shifted by a fixed offset. For example,
                    // 'A' (65) becomes 65 - 33 + 65281 = 65313.
                    if (c > ' ' && c <= '~')
                    {
                        sb.Append((char)(c - 33 + 65281));
                        changed = true;
                    }
                    else
                    {
                        // Half-width forms (65377 to 65518) are NFKC-normalised to their
                        // full-width counterparts. If the next character is 65438 or 65439 and the
                        // pair normalises to one character, that character replaces the pair and
                        // the mark is consumed.
                        if (c >= 65377 && c <= 65518)
                        {
                            string n = Normalizer.Normalize(JString.ValueOf(c), Normalizer.Form.NFKC);
                            if (i + 1 < JString.Length(s))
                            {
                                if (JString.CharAt(s, i + 1) == 65438 || JString.CharAt(s, i + 1) == 65439)
                                {
                                    string two = Normalizer.Normalize(JString.Substring(s, i, i + 2), Normalizer.Form.NFKC);
                                    if (JString.Length(two) == 1)
                                    {
                                        n = two;
                                        i++;
                                    }
                                }
                            }
                            sb.Append(n);
                            changed = true;
                        }
                        else
                        {
                            sb.Append(c);
                        }
                    }
                }
            }
            // Unchanged input returns the same instance.
            if (!changed)
            {
                return s;
            }
            return ((object)sb).ToString();
        }

        /// <summary>Replaces every small kana with its full-size equivalent; other characters are untouched.</summary>
        public static string FullSizeKana(string s)
        {
            StringBuilder sb = null;
            for (int i = 0; i < JString.Length(s); i++)
            {
                char c = JString.CharAt(s, i);
                // A character at index k of the string from baa.bgq.aPz() maps to the character at
                // index k of the string from baa.bgq.apA(). The two strings must stay aligned
                // index for index.
                int k = JString.IndexOf(baa.bgq.aPz(), c);
                char r = (k >= 0) ? JString.CharAt(baa.bgq.apA(), k) : c;
                // The builder starts only at the first change, copying the unchanged prefix.
                if (r != c && sb == null)
                {
                    sb = new StringBuilder(JString.Length(s));
                    sb.Append(s, 0, i);
                }
                if (sb != null)
                {
                    sb.Append(r);
                }
            }
            return (sb != null) ? ((object)sb).ToString() : s;
        }

        /// <summary>Breaks the pending items into lines, places them, and returns the height of the block's inline content.</summary>
        private float LayoutLines()
        {
            // y starts below any legend reserve and moves down by each kept line's height.
            float y = blockBox.y + blockBox.legendReserve;
            // The text indent resolves against the block's width and applies to the first kept
            // line only.
            float textIndent = blockBox.style.Length(baa.bgq.apa(), blockBox.width, 0f);
            BlockBox markerHost = blockBox;
            // An anonymous block that is the first in-flow child of a block with a list marker
            // uses the parent's marker. The marker then sits on the first line of the list item's
            // text.
            if (blockBox.marker == null && blockBox.anonymous && (blockBox.parent is BlockBox) && ((BlockBox)blockBox.parent).marker != null && (object)FirstInFlowChild((BlockBox)blockBox.parent) == (object)blockBox)
            {
                markerHost = (BlockBox)blockBox.parent;
            }
            // The marker counts as inside when the host style passes the test, or when the host
            // forces it inside.
            bool insideMarker = (markerHost.marker != null && (markerHost.style.Is_(baa.bgq.aKi(), baa.bgq.aKJ()) || markerHost.markerForcedInside));
            bool markerRtl = (insideMarker && markerHost.style.Is_(baa.bgq.aHf(), baa.bgq.aHG()));
            // An inside marker reserves room. On left-to-right lines the reserve is added to the
            // first-line indent, while on right-to-left lines it trims the first line's right edge
            // instead.
            float insideReserve = insideMarker ? ListMarker.InsideReserve(markerHost.marker, markerHost.marker.width, markerHost.style.GetFontSize()) : 0f;
            if (insideMarker && !markerRtl)
            {
                textIndent += insideReserve;
            }
            bool firstLine = true;
            // guard caps the iterations at 100000, bounding repeated float retries and band moves.
            int guard = 0;
            int idx = 0;
            while (idx < ((Collection<InlineLayout.Item>)pending).Size() && guard++ < 100000)
            {
                context.Tick();
                float lineH0 = blockBox.style.LineHeight();
                float left = blockBox.x;
                float right = blockBox.x + blockBox.width;
                // With floats present, the line's edges come from the float bands at y for the
                // height of one root line.
                if (floatContext != null && !floatContext.IsEmpty())
                {
                    left = floatContext.LeftOf(y, lineH0, blockBox.x);
                    right = floatContext.RightOf(y, lineH0, blockBox.x + blockBox.width);
                    // If floats leave less than one unit of room, the line moves to the next band
                    // below. The exception is when a forced break comes next, since a break can
                    // sit in a gap that narrow.
                    if (right - left < 1f && blockBox.width > 1f && !BreakComesFirst(idx))
                    {
                        float released = floatContext.NextBandBelow(y);
                        if (released > y)
                        {
                            y = released;
                            continue;
                        }
                    }
                }
                // Only the first kept line is indented. onFirstLine tells AlignVertically to use
                // the first-line height.
                bool applyIndent = firstLine;
                onFirstLine = firstLine;
                if (applyIndent & markerRtl)
                {
                    right = JMath.Max(left, right - insideReserve);
                }
                float avail = JMath.Max(0f, right - left);
                // bWidth is where content starts on the line: the text indent (plus any marker
                // reserve) on the first line, and 0 after.
                float bWidth = firstLine ? textIndent : 0f;
                LineBox line = new LineBox();
                line.x = left;
                line.y = y;
                line.width = avail;
                // FillLine returns -1 after positioning a float, which changes the bands. The same
                // line is then retried from the same index.
                int next = FillLine(line, idx, avail, bWidth);
                if (next >= 0)
                {
                    if (floatContext != null && !floatContext.IsEmpty())
                    {
                        // A line narrowed by floats that still overflows, for example with a word
                        // too long for the gap, moves below the floats when a lower band exists.
                        if (left > blockBox.x + 0.01f || right < blockBox.x + blockBox.width - 0.01f)
                        {
                            if (Overflows(line, avail))
                            {
                                float released = floatContext.NextBandBelow(y);
                                if (released > y)
                                {
                                    y = released;
                                    continue;
                                }
                            }
                        }
                    }
                    // Always consume at least one item so the loop makes progress.
                    if (next == 0)
                    {
                        next = 1;
                    }
                    // Remembered so that floats and the empty-line check can look back over
                    // exactly the items this line consumed.
                    int itemStart = idx;
                    idx += next;
                    // A line with no fragments that consumed only floats and collapsible spaces is
                    // not kept. Its floats are placed at the current y, and the next line still
                    // counts as the first.
                    if (((Collection<InlineFragment>)line.fragments).IsEmpty() && OnlyFloatsOrSpaces(itemStart, idx))
                    {
                        PlaceFloats(itemStart, idx, y);
                    }
                    else
                    {
                        firstLine = false;
                        // hadBreak records whether the consumed range ended in a forced break
                        // item.
                        bool hadBreak = (idx > 0 && idx <= ((Collection<InlineLayout.Item>)pending).Size() && pending.Get(idx - 1).kind == 2);
                        // A line holding only anchors, markers and empty inline boxes gets no
                        // strut height unless it ends in a forced break.
                        AlignVertically(line, !hadBreak && IsEmptyLine(line));
                        // The last line of the block and any line ended by a forced break are
                        // never justified.
                        AlignHorizontally(line, left, right, bWidth, idx >= ((Collection<InlineLayout.Item>)pending).Size() || hadBreak);
                        if (applyIndent && markerHost.marker != null && !((Collection<InlineFragment>)line.fragments).IsEmpty() && insideMarker)
                        {
                            if (markerRtl)
                            {
                                InlineFragment last = line.fragments.Get(((Collection<InlineFragment>)line.fragments).Size() - 1);
                                // An inside marker sits 0.4 em beyond the first line's content:
                                // after the last fragment on right-to-left lines and before the
                                // first on left-to-right ones. For example, a font size of 20
                                // leaves a gap of 8.
                                markerHost.marker.x = last.x + last.width + markerHost.style.GetFontSize() * 0.4f;
                            }
                            else
                            {
                                markerHost.marker.x = line.fragments.Get(0).x - markerHost.marker.width - markerHost.style.GetFontSize() * 0.4f;
                            }
                        }
                        ApplyEllipsis(line, left, right);
                        SizeInlineBoxes(line);
                        // A forced-break inline box gets a zero-width rect at the end of the line
                        // it ends, or at the left edge when the line has no fragments.
                        if (idx > 0 && idx <= ((Collection<InlineLayout.Item>)pending).Size() && pending.Get(idx - 1).kind == 2 && pending.Get(idx - 1).box is InlineBox)
                        {
                            InlineBox fbr = (InlineBox)pending.Get(idx - 1).box;
                            InlineFragment brx = ((Collection<InlineFragment>)line.fragments).IsEmpty() ? null : line.fragments.Get(((Collection<InlineFragment>)line.fragments).Size() - 1);
                            fbr.x = (brx == null) ? left : brx.x + brx.width;
                            fbr.y = line.y;
                            fbr.width = 0f;
                            fbr.height = line.height;
                        }
                        // Merging runs last, because it compares final x, y, baseline and height
                        // values.
                        MergeRuns(line);
                        ((Collection<LineBox>)blockBox.lines).Add(line);
                        y = line.y + line.height;
                        // Floats that this line consumed but did not position go below the line.
                        PlaceFloats(itemStart, idx, y);
                        // After a forced break whose style holds a clearing keyword other than the
                        // one from baa.bgq.jB(), y moves down to that clearance.
                        if (hadBreak && floatContext != null && !floatContext.IsEmpty())
                        {
                            InlineLayout.Item brk = pending.Get(idx - 1);
                            string clear = (brk.style == null) ? baa.bgq.jB() : brk.style.Keyword(baa.bgq.ald());
                            if (!JString.Equals(clear, baa.bgq.jB()) && !JString.IsEmpty(clear))
                            {
                                y = JMath.Max(y, floatContext.Clearance(clear));
                            }
                        }
                    }
                }
            }
            // The height is measured from the block's top and is never negative.
            return JMath.Max(0f, y - blockBox.y);
        }

        /// <summary>True if the box's element is one that is stretched to the remaining line width.</summary>
        private static bool FillsLine(Box b)
        {
            // Atomic boxes of this kind are stretched by FillLine across the rest of the line.
            return (b != null && b.element != null && b.element.Is_(baa.bgq.aIl()));
        }

        /// <summary>True if a forced break is reached from IDX before any content other than floats and collapsible spaces.</summary>
        private bool BreakComesFirst(int idx)
        {
            // Lets a narrow float gap still hold a line that consists only of a forced break.
            for (int i = idx; i < ((Collection<InlineLayout.Item>)pending).Size(); i++)
            {
                InlineLayout.Item it = pending.Get(i);
                if (it.kind == 2)
                {
                    return true;
                }
                if (it.kind != 8)
                {
                    if (it.kind != 1 || !it.collapsible)
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>True if the items in the range are only floats and collapsible spaces.</summary>
        private bool OnlyFloatsOrSpaces(int idx, int end)
        {
            for (int i = idx; i < end && i < ((Collection<InlineLayout.Item>)pending).Size(); i++)
            {
                InlineLayout.Item it = pending.Get(i);
                if (it.kind != 8)
                {
                    if (it.kind != 1 || !it.collapsible)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>Places the not yet placed floats of the range at Y.</summary>
        private void PlaceFloats(int idx, int end, float y)
        {
            // Only unplaced floats are handled, so a float that FillLine already positioned is not
            // placed twice.
            for (int i = idx; i < end && i < ((Collection<InlineLayout.Item>)pending).Size(); i++)
            {
                InlineLayout.Item it = pending.Get(i);
                if (it.kind == 8 && !it.floatPlaced)
                {
                    blockLayout.PlaceFloat(it.box, blockBox, floatContext, y, containingHeight);
                    it.floatPlaced = true;
                }
            }
        }

        /// <summary>Places items from IDX into LINE until one does not fit or a forced break ends it; returns the number of
        ///     items consumed, or -1 when a float was positioned and the line must be retried.</summary>
        private int FillLine(LineBox line, int idx, float avail, float startWidth)
        {
            // w is the advance so far, starting at the indent. Fragments get x values relative to
            // the line's left edge.
            float w = startWidth;
            int p = idx;
            List<InlineFragment> placed = new ArrayList<InlineFragment>(8);
            bool hasContent = false;
            // breakP, breakCount and breakW record the latest break opportunity: the item to
            // restart from, how many fragments to keep, and the width at that point. breakHyph and
            // breakExtra hold a soft-hyphen host and the hyphen width to add if that break is
            // taken.
            int breakP = -1;
            int breakCount = -1;
            float breakW = 0;
            InlineFragment hyphenHost = null;
            InlineLayout.Item hyphenHostItem = null;
            InlineFragment breakHyph = null;
            float breakExtra = 0;
            while (p < ((Collection<InlineLayout.Item>)pending).Size())
            {
                InlineLayout.Item it = pending.Get(p);
                // A forced break is consumed and ends the line without producing a fragment.
                if (it.kind == 2)
                {
                    p++;
                    break;
                }
                // Collapsible spaces before any content are skipped, so a line never starts with
                // one.
                if (it.kind == 1 && !hasContent && it.collapsible)
                {
                    p++;
                    continue;
                }
                if (it.kind == 8)
                {
                    // An unplaced float is sized first. If the line has no content yet, or the
                    // float fits beside what is there, it is positioned and -1 makes the caller
                    // retry the line against the new bands. Otherwise it is skipped here and
                    // placed after the line.
                    if (!it.floatPlaced)
                    {
                        float fw = blockLayout.SizeFloat(it.box, blockBox, floatContext, line.y, containingHeight);
                        if (!hasContent || w + fw <= avail + 0.5f)
                        {
                            blockLayout.PositionFloat(it.box, blockBox, floatContext, line.y);
                            it.floatPlaced = true;
                            return -1;
                        }
                    }
                    p++;
                    continue;
                }
                // An item that allows a break before it records an opportunity at its own index.
                if (hasContent && it.breakAllowedBefore)
                {
                    // A break after a word ending in a soft hyphen shows a hyphen, which must fit as well.
                    bool mid = (hyphenHostItem != null && hyphenHostItem.softHyphenAfter);
                    float hyphWidth = mid ? HyphenWidth(hyphenHostItem) : 0f;
                    // A break after a soft-hyphen host is recorded only when the hyphen fits too,
                    // or when no earlier opportunity exists.
                    if (!mid || (w + hyphWidth <= avail + 0.5f) || breakP < 0)
                    {
                        breakP = p;
                        breakCount = ((Collection<InlineFragment>)placed).Size();
                        breakW = w;
                        breakHyph = mid ? hyphenHost : null;
                        breakExtra = hyphWidth;
                    }
                }
                // An empty anchor after content ends the line before it, so the anchor starts the
                // next line.
                if (it.kind == 3 && hasContent && IsEmptyAnchor(it.box))
                {
                    break;
                }
                if (it.kind == 3 && FillsLine(it.box))
                {
                    // A line-filling atomic box takes all the remaining width while keeping its
                    // margins, padding and border. For example, with avail 300, w 100 and a
                    // surplus of 20, its width becomes 180.
                    float surplus = it.box.MarginWidth() - it.box.width;
                    it.box.width = JMath.Max(0f, avail - w - surplus);
                }
                if (it.kind == 6)
                {
                    // A tab's width depends on where it lands, so it is recomputed from the
                    // current advance.
                    it.width = TabAdvance(it, w);
                }
                float iw = (it.kind == 3) ? it.box.MarginWidth() : it.width;
                // Overflow counts only once the line has content and a break opportunity exists.
                // Box ends and spaces never trigger it, so they may hang past the edge. Without an
                // opportunity the item is placed anyway and the line overflows.
                if (hasContent && w + iw > avail + 0.01f && it.kind != 5 && it.kind != 1 && breakP >= 0)
                {
                    // Roll back to the last break opportunity.
                    while (((Collection<InlineFragment>)placed).Size() > breakCount)
                    {
                        placed.Remove(((Collection<InlineFragment>)placed).Size() - 1);
                    }
                    w = breakW;
                    p = breakP;
                    // Taking a soft-hyphen break appends the string from baa.bgq.bX() to the host
                    // fragment's text and widens it, and the line, by the measured extra.
                    if (breakHyph != null)
                    {
                        breakHyph.text = breakHyph.text + baa.bgq.bX();
                        breakHyph.width += breakExtra;
                        w += breakExtra;
                    }
                    break;
                }
                // An overlong word at the start of a line is split where it stops fitting when the style allows breaking words.
                bool splitOverlong = false;
                // Only the first content item of a line is split, and only when the style allows
                // word breaking. For example, a 500-wide word on a 200-wide line becomes a fitting
                // head on this line and a tail that stays at the same index for the next line.
                if (!hasContent && it.kind == 0 && iw > avail && MayBreakWord(it))
                {
                    bool rtl = (it.level & 1) != 0;
                    // The indent is subtracted, so the head fits after it.
                    int split = FittingPrefix(it, avail - w);
                    if (split > 0 && split < JString.Length(it.text))
                    {
                        InlineLayout.Item head = CloneItem(it);
                        head.text = JString.Substring(it.text, 0, split);
                        head.width = context.measurer.StringWidth(it.font, head.text, rtl);
                        it.text = JString.Substring(it.text, split);
                        it.width = context.measurer.StringWidth(it.font, it.text, rtl);
                        // The head is inserted before the tail, so later indexes shift by one. The
                        // count FillLine returns includes the head, which keeps the caller's index
                        // in step.
                        pending.Add(p, head);
                        it = head;
                        iw = head.width;
                        splitOverlong = true;
                    }
                }
                InlineFragment fr = new InlineFragment();
                fr.box = it.box;
                fr.ancestors = it.ancestors;
                fr.x = w;
                fr.width = iw;
                fr.bidiLevel = it.level;
                fr.font = it.font;
                // Text, spaces and tabs carry text, but a space alone does not give the line
                // content.
                if (it.kind == 0 || it.kind == 1 || it.kind == 6)
                {
                    fr.text = it.text;
                    if (it.kind != 1)
                    {
                        hasContent = true;
                    }
                }
                else if (it.kind == 3)
                {
                    hasContent = true;
                }
                else if (it.kind == 4)
                {
                    fr.startsBox = true;
                }
                else if (it.kind == 5)
                {
                    fr.endsBox = true;
                }
                else if (it.kind == 7)
                {
                    fr.staticPositionMarker = true;
                }
                ((Collection<InlineFragment>)placed).Add(fr);
                // The last text fragment is the soft-hyphen host. Box starts and ends keep it, so
                // a hyphen can still attach across an inline box edge, while any other item clears
                // it.
                if (it.kind == 0)
                {
                    hyphenHost = fr;
                    hyphenHostItem = it;
                }
                else if (it.kind != 4 && it.kind != 5)
                {
                    hyphenHost = null;
                    hyphenHostItem = null;
                }
                w += iw;
                p++;
                // After a split head, a break opportunity is set right after it, so the
                // overflowing tail rolls back to the next line.
                if (splitOverlong)
                {
                    breakP = p;
                    breakCount = ((Collection<InlineFragment>)placed).Size();
                    breakW = w;
                    breakHyph = null;
                }
                // Only spaces after content record this, since leading collapsible spaces were
                // skipped above.
                if (it.kind == 1 && hasContent && it.breakBefore)
                {
                    // A breakable space is a break opportunity after itself.
                    breakP = p;
                    breakCount = ((Collection<InlineFragment>)placed).Size();
                    breakW = w;
                    breakHyph = null;
                }
            }
            // Trailing whitespace-only text fragments from text boxes are dropped, so a line
            // broken at a space shows no hanging space. w is not reduced, because later alignment
            // measures the fragments themselves.
            while (!((Collection<InlineFragment>)placed).IsEmpty())
            {
                InlineFragment trailing = placed.Get(((Collection<InlineFragment>)placed).Size() - 1);
                if (trailing.text != null && JString.Length(JString.Trim(trailing.text)) == 0 && trailing.box is TextBox)
                {
                    placed.Remove(((Collection<InlineFragment>)placed).Size() - 1);
                }
                else
                {
                    break;
                }
            }
            // Reordering starts at the indent, so the indent survives in visual order.
            ReorderLine(placed, startWidth);
            for (int i = 0; i < ((Collection<InlineFragment>)placed).Size(); i++)
            {
                line.Add(placed.Get(i));
            }
            // The returned count includes skipped spaces, floats and the forced break, and is
            // never negative.
            return JMath.Max(0, p - idx);
        }

        /// <summary>True if the line's fragments extend past AVAIL.</summary>
        private static bool Overflows(LineBox line, float avail)
        {
            // tip is the right edge of the furthest fragment. Overflow needs more than 0.5 beyond
            // avail.
            float tip = 0;
            for (int j = 0; j < ((Collection<InlineFragment>)line.fragments).Size(); j++)
            {
                InlineFragment f = line.fragments.Get(j);
                tip = JMath.Max(tip, f.x + f.width);
            }
            return tip > avail + 0.5f;
        }

        /// <summary>Whether any fragment carries non-whitespace text.</summary>
        private static bool HasVisibleText(LineBox line)
        {
            for (int i = 0; i < ((Collection<InlineFragment>)line.fragments).Size(); i++)
            {
                InlineFragment f = line.fragments.Get(i);
                if (f.text != null && JString.Length(JString.Trim(f.text)) > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Whether the line carries visible text or an atomic box other than an anchor.</summary>
        private static bool HasContent(LineBox line)
        {
            // In quirks mode this decides whether the root strut is dropped.
            if (HasVisibleText(line))
            {
                return true;
            }
            for (int j = 0; j < ((Collection<InlineFragment>)line.fragments).Size(); j++)
            {
                InlineFragment f = line.fragments.Get(j);
                // Non-text fragments count unless they are markers, inline box edges, boxless
                // fragments or anchors.
                if (!f.IsText() && !f.staticPositionMarker && !(f.box is InlineBox) && f.box != null && !IsAnchor(f))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The extra advance of appending a hyphen to the item's text.</summary>
        private float HyphenWidth(InlineLayout.Item it)
        {
            float letterSpacing = (it.style != null) ? it.style.Length(baa.bgq.aHr(), 0f, 0f) : 0f;
            float wordSpacing = (it.style != null) ? it.style.Length(baa.bgq.aPv(), 0f, 0f) : 0f;
            bool rtl = (it.level & 1) != 0;
            // The extra width is the text measured with the string from baa.bgq.bX() appended,
            // minus the stored width. It is clamped at 0 in case shaping makes the result
            // narrower.
            float hw = context.measurer.Advance(it.font, it.text + baa.bgq.bX(), letterSpacing, wordSpacing, rtl) - it.width;
            return JMath.Max(0f, hw);
        }

        /// <summary>
        /// Copies the item's box, style, font, ancestors, kind and break flags. The caller sets the
        /// text and width.
        /// </summary>
        private static InlineLayout.Item CloneItem(InlineLayout.Item it)
        {
            return new InlineLayout.Item(){kind = it.kind, box = it.box, style = it.style, font = it.font, ancestors = it.ancestors, breakBefore = it.breakBefore, breakAllowedBefore = it.breakAllowedBefore, collapsible = it.collapsible};
        }

        /// <summary>Whether the style allows breaking inside a word.</summary>
        private bool MayBreakWord(InlineLayout.Item it)
        {
            string mode = it.style.Keyword(baa.bgq.apB());
            string wrap = it.style.Keyword(baa.bgq.apb());
            // Any one of three keyword matches across the two properties read above allows
            // splitting a word.
            return (JString.Equals(mode, baa.bgq.apC()) || JString.Equals(wrap, baa.bgq.apc()) || JString.Equals(wrap, baa.bgq.apD()));
        }

        /// <summary>The length of the longest prefix of the item's text (at least 1 code unit) that fits within AVAIL.</summary>
        private int FittingPrefix(InlineLayout.Item it, float avail)
        {
            string t = it.text;
            // Measures ever longer prefixes, starting with one code unit, and returns one less
            // than the first prefix that overflows, but never less than 1. For example, prefix
            // widths of 40, 80 and 130 with avail 100 return 2.
            for (int i = 1; i <= JString.Length(t); i++)
            {
                if (context.measurer.StringWidth(it.font, JString.Substring(t, 0, i)) > avail)
                {
                    return JMath.Max(1, i - 1);
                }
            }
            return JString.Length(t);
        }

        /// <summary>True if every fragment is an anchor, a static-position marker or an empty inline box without vertical
        ///     padding or border.</summary>
        private static bool IsEmptyLine(LineBox line)
        {
            // A line with no fragments is not treated as empty here, so it keeps its strut.
            if (((Collection<InlineFragment>)line.fragments).IsEmpty())
            {
                return false;
            }
            for (int j = 0; j < ((Collection<InlineFragment>)line.fragments).Size(); j++)
            {
                InlineFragment f = line.fragments.Get(j);
                if (!IsAnchor(f) && !f.staticPositionMarker)
                {
                    // Zero-width inline box edges without vertical padding or border are
                    // transparent. Any text, atomic box, or box edge that has width makes the line
                    // non-empty.
                    if (f.IsText() || !(f.box is InlineBox) || f.width != 0)
                    {
                        return false;
                    }
                    Box b = f.box;
                    if (b.padding.top != 0 || b.padding.bottom != 0 || b.border.top != 0 || b.border.bottom != 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>True if the fragment is a non-text anchor box.</summary>
        private static bool IsAnchor(InlineFragment f)
        {
            // An anchor here is a non-text fragment whose element is of the tested kind. Collect
            // treats the same kind as whitespace-suppressing.
            return (!f.IsText() && f.box != null && f.box.element != null && f.box.element.Is_(baa.bgq.aIR()));
        }

        /// <summary>True if B is an anchor box whose attribute is empty or absent.</summary>
        private static bool IsEmptyAnchor(Box b)
        {
            if (b == null || b.element == null || !b.element.Is_(baa.bgq.aIR()))
            {
                return false;
            }
            // A missing or whitespace-only value of the attribute from baa.bgq.aIu() counts as
            // empty.
            string value = b.element.GetAttribute(baa.bgq.aIu());
            return (value == null || JString.Length(JString.Trim(value)) == 0);
        }

        /// <summary>Joins adjacent fragments that continue the same text run into one fragment when the joined text measures
        ///     the same as the separate pieces.</summary>
        private void MergeRuns(LineBox line)
        {
            List<InlineFragment> frs = line.fragments;
            if (((Collection<InlineFragment>)frs).Size() < 2)
            {
                return;
            }
            List<InlineFragment> merged = null;
            int i = 0;
            while (i < ((Collection<InlineFragment>)frs).Size())
            {
                // For each mergeable fragment, the following fragments are gathered while they
                // continue it exactly: same box, font, level and vertical metrics, each starting
                // where the previous one ended.
                InlineFragment f = frs.Get(i);
                int j = i + 1;
                if (IsMergeable(f))
                {
                    float expect = f.x + f.width;
                    while (j < ((Collection<InlineFragment>)frs).Size())
                    {
                        InlineFragment cur = frs.Get(j);
                        if (!Continues(f, cur, expect))
                        {
                            break;
                        }
                        expect += cur.width;
                        j++;
                    }
                    if (j - i > 1)
                    {
                        ComputedStyle bs = (f.box != null && f.box.style != null) ? f.box.style : blockBox.style;
                        Font bf = (f.font != null) ? f.font : context.fonts.Resolve(bs);
                        StringBuilder sb0 = new StringBuilder();
                        for (int k = i; k < j; k++)
                        {
                            sb0.Append(frs.Get(k).text);
                        }
                        // Merging must not change the line's appearance. Measured from f.x, the
                        // joined text must end within 0.05 of where the separate pieces ended.
                        if (!MeasuresTo(bf, f.x, ((object)sb0).ToString(), expect))
                        {
                            // The whole run does not measure the same; merge only the longest prefix that does.
                            sb0.SetLength(0);
                            sb0.Append(f.text);
                            expect = f.x + f.width;
                            int cut = i + 1;
                            for (; cut < j; cut++)
                            {
                                InlineFragment cur = frs.Get(cut);
                                if (!MeasuresTo(bf, f.x, ((object)sb0).ToString() + cur.text, expect + cur.width))
                                {
                                    break;
                                }
                                sb0.Append(cur.text);
                                expect += cur.width;
                            }
                            j = cut;
                        }
                        if (j - i > 1)
                        {
                            // merged is created lazily and seeded with the untouched prefix, so a
                            // line with nothing to merge keeps its original list.
                            if (merged == null)
                            {
                                merged = new ArrayList <InlineFragment>(((Collection<InlineFragment>)frs).Size());
                                ((Collection<InlineFragment>)merged).AddAll(frs.SubList(0, i));
                            }
                            f.text = ((object)sb0).ToString();
                            f.width = expect - f.x;
                            // The merged fragment takes the last piece's endsBox flag, while its
                            // startsBox flag stays from the first piece.
                            f.endsBox = frs.Get(j - 1).endsBox;
                            ((Collection<InlineFragment>)merged).Add(f);
                            i = j;
                            continue;
                        }
                    }
                    j = i + 1;
                }
                if (merged != null)
                {
                    ((Collection<InlineFragment>)merged).Add(f);
                }
                i = j;
            }
            if (merged != null)
            {
                ((Collection<InlineFragment>)frs).Clear();
                ((Collection<InlineFragment>)frs).AddAll(merged);
                if (frs is ArrayList<InlineFragment>)
                {
                    ((ArrayList <InlineFragment>)frs).TrimToSize();
                }
            }
        }

        /// <summary>True if NEXT continues CUR as one unbroken run.</summary>
        private bool Continues(InlineFragment cur, InlineFragment next, float expect)
        {
            // Box and font are compared by identity. The positional checks allow a tolerance of
            // 0.01.
            return ((object)next.box == (object)cur.box && (object)next.font == (object)cur.font && next.bidiLevel == cur.bidiLevel && JMath.Abs(next.y - cur.y) <= 0.01f && JMath.Abs(next.baseline - cur.baseline) <= 0.01f && JMath.Abs(next.height - cur.height) <= 0.01f && JMath.Abs(next.x - expect) <= 0.01f && IsMergeable(next));
        }

        /// <summary>
        /// True when text S, measured in font F from X, ends within 0.05 of EXPECT.
        /// </summary>
        private bool MeasuresTo(Font f, float x, string s, float expect)
        {
            return (JMath.Abs(x + context.measurer.StringWidth(f, s) - expect) <= 0.05f);
        }

        /// <summary>True if the fragment is plain left-to-right text without letter-spacing, decoration, justification or
        ///     missing glyphs kept apart, so it may be merged with its neighbours.</summary>
        private bool IsMergeable(InlineFragment f)
        {
            // Empty, right-to-left, justified and marker fragments are never merged.
            if (f.text == null || JString.Length(f.text) == 0 || (f.bidiLevel & 1) != 0 || f.justification != 0f || f.staticPositionMarker)
            {
                return false;
            }
            ComputedStyle s = (f.box != null && f.box.style != null) ? f.box.style : blockBox.style;
            // Letter-spacing must be zero, because merging would change the spacing across the
            // seam.
            if (s.Length(baa.bgq.aHr(), 0f, 0f) != 0f)
            {
                return false;
            }
            // Any non-none value of the property read here blocks merging.
            CssValue td = s.Get(baa.bgq.aKd());
            if (td != null && !td.IsNone())
            {
                return false;
            }
            if (f.font != null && !context.fonts.CanDisplayAll(f.font, f.text) && context.fonts.KeepsMissingApart(f.font))
            {
                return false;
            }
            // Fragments of, or inside, boxes of the two element kinds that IsUnmergeableBox tests
            // are kept separate.
            return (!IsUnmergeableBox(f.box) && !AnyUnmergeable(f.ancestors));
        }

        /// <summary>True if B's element is one whose text must not be merged.</summary>
        private static bool IsUnmergeableBox(Box b)
        {
            return (b != null && b.element != null && (b.element.Is_(baa.bgq.aIN()) || b.element.Is_(baa.bgq.aiI())));
        }

        /// <summary>True if any box in the ancestor list is such a box.</summary>
        private static bool AnyUnmergeable(List<InlineBox> l)
        {
            if (l == null)
            {
                return false;
            }
            for (int i = 0; i < ((Collection<InlineBox>)l).Size(); i++)
            {
                if (IsUnmergeableBox(l.Get(i)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Computes the line's baseline and height and positions each fragment vertically per its vertical-align.</summary>
        private void AlignVertically(LineBox line, bool finalLine)
        {
            // The root strut is the block font's ascent and descent plus half the leading on each
            // side. For example, line height 20 with ascent 12 and descent 4 gives a half-leading
            // of 2, so 14 above and 6 below the baseline.
            Font rootF = context.fonts.Resolve(blockBox.style);
            float rootA = context.measurer.Ascent(rootF);
            float rootD = context.measurer.Descent(rootF);
            // The first line uses the block's first-line height when that is set (0 or more).
            float rootHalf = (((onFirstLine && blockBox.firstLineHeight >= 0) ? blockBox.firstLineHeight : blockBox.style.LineHeight()) - (rootA + rootD)) / 2.0f;
            // A line flagged as final (empty per IsEmptyLine) starts from zero, so it gets no
            // strut.
            float asc = finalLine ? 0 : rootA + rootHalf;
            float desc = finalLine ? 0 : rootD + rootHalf;
            // In quirks mode a line with content drops the strut and is sized by its fragments
            // alone.
            if (quirks && HasContent(line))
            {
                asc = 0;
                desc = 0;
            }
            float topReserve = 0;
            float bottomReserve = 0;
            for (int i = 0; i < ((Collection<InlineFragment>)line.fragments).Size(); i++)
            {
                InlineFragment f = line.fragments.Get(i);
                ComputedStyle s = StyleOf(f);
                bool opaqueFragment = f.staticPositionMarker || (!f.IsText() && (f.box is InlineBox));
                float asc0;
                float desc0;
                if (f.IsText())
                {
                    // Text is measured with its style's font plus half the leading, the same as
                    // the root strut.
                    Font fontA = context.fonts.Resolve(s);
                    float aFont = context.measurer.Ascent(fontA);
                    float dFont = context.measurer.Descent(fontA);
                    float half = (s.LineHeight() - (aFont + dFont)) / 2.0f;
                    asc0 = aFont + half;
                    desc0 = dFont + half;
                    // A fallback font for CJK or kana text on a normal line height may enlarge the fragment's extent.
                    if (f.font != null && !((f.font).Equals(fontA)) && s.IsLineHeightNormal() && FontResolver.ContainsCjkOrKana(f.text))
                    {
                        // The fallback font's own normal line height gives its half-leading, and
                        // the larger extent of the two fonts wins.
                        float aFb = context.measurer.Ascent(f.font);
                        float dFb = context.measurer.Descent(f.font);
                        float halfFb = (context.fonts.NormalLineHeightOf(f.font) - (aFb + dFb)) / 2.0f;
                        asc0 = JMath.Max(asc0, aFb + halfFb);
                        desc0 = JMath.Max(desc0, dFb + halfFb);
                    }
                    // A text fragment's baseline is its ascent plus half-leading, measured from
                    // its top.
                    f.baseline = asc0;
                    f.height = asc0 + desc0;
                }
                else if (opaqueFragment)
                {
                    // Markers and inline box edges take up no vertical extent.
                    asc0 = 0;
                    desc0 = 0;
                    f.baseline = 0;
                    f.height = 0;
                }
                else
                {
                    if (f.box != null)
                    {
                        // An atomic box sits on its baseline, and the rest of its margin height
                        // hangs below.
                        float h = f.box.MarginHeight();
                        float baseline = BaselineOf(f.box);
                        asc0 = baseline;
                        desc0 = h - baseline;
                        f.baseline = baseline;
                        f.height = h;
                    }
                    else
                    {
                        asc0 = 0;
                        desc0 = 0;
                    }
                }
                // Text directly in the block is never shifted. Other fragments get a
                // vertical-align shift, where positive means raised. f.y temporarily holds -shift
                // for the second pass.
                float shift = (f.box is TextBox && f.box.parent == blockBox) ? 0f : VerticalShift(s, f, rootA, rootF);
                f.y = -shift;
                if (!opaqueFragment)
                {
                    string va = s.Keyword(baa.bgq.ahO());
                    // Fragments whose keyword matches the two values placed at the line's top and
                    // bottom in the second pass only reserve their full height here.
                    if (JString.Equals(va, baa.bgq.Mm()))
                    {
                        topReserve = JMath.Max(topReserve, asc0 + desc0);
                    }
                    else if (JString.Equals(va, baa.bgq.Mn()))
                    {
                        bottomReserve = JMath.Max(bottomReserve, asc0 + desc0);
                    }
                    else
                    {
                        // Other fragments extend the line by their shifted extent. For example, a
                        // fragment raised by 3 with ascent 10 needs 13 above the baseline and 3
                        // less below it.
                        asc = JMath.Max(asc, asc0 + shift);
                        desc = JMath.Max(desc, desc0 - shift);
                    }
                }
            }
            // A top-placed fragment taller than the line grows the descent, and a bottom-placed
            // one grows the ascent.
            if (topReserve > asc + desc)
            {
                desc = topReserve - asc;
            }
            if (bottomReserve > asc + desc)
            {
                asc = bottomReserve - desc;
            }
            line.baseline = asc;
            line.height = asc + desc;
            for (int i = 0; i < ((Collection<InlineFragment>)line.fragments).Size(); i++)
            {
                InlineFragment f = line.fragments.Get(i);
                string va = StyleOf(f).Keyword(baa.bgq.ahO());
                float fy;
                // A marker sits at the line's top, or just below the line when it is block-level
                // and real content precedes it on the line.
                if (f.staticPositionMarker)
                {
                    fy = line.y;
                    if (IsBlockLevelMarker(f) && HasContentBefore(line, i))
                    {
                        fy = line.y + line.height;
                    }
                }
                else
                {
                    if (JString.Equals(va, baa.bgq.Mm()))
                    {
                        fy = line.y;
                    }
                    else
                    {
                        if (JString.Equals(va, baa.bgq.Mn()))
                        {
                            fy = line.y + line.height - f.height;
                        }
                        else
                        {
                            float shift = -f.y;
                            // Other fragments put their baseline on the line's baseline, raised by
                            // their shift.
                            fy = line.y + line.baseline - f.baseline - shift;
                        }
                    }
                }
                // Relative offsets of the fragment's own inline box and of every ancestor add up.
                // RelativeOffset also moves x as a side effect.
                if (f.box is InlineBox)
                {
                    fy += RelativeOffset((InlineBox)f.box, f);
                }
                if (f.ancestors != null)
                {
                    for (int j = 0; j < ((Collection<InlineBox>)f.ancestors).Size(); j++)
                    {
                        fy += RelativeOffset(f.ancestors.Get(j), f);
                    }
                }
                f.y = fy;
                if (f.staticPositionMarker)
                {
                    if (f.box != null)
                    {
                        // The marker's y becomes the absolute box's static position.
                        f.box.inlineStaticY = f.y;
                        f.box.hasInlineStaticPosition = true;
                    }
                }
                else
                {
                    if (f.box != null && !f.IsText() && !(f.box is InlineBox))
                    {
                        // An atomic box is translated by the fragment's position less its left and
                        // top margins.
                        float nx = f.x - f.box.MarginLeft();
                        float ny = fy - f.box.MarginTop();
                        f.box.Translate(nx, ny);
                    }
                }
            }
        }

        /// <summary>Relative-position dy of an inline box (or 0); the horizontal part shifts the fragment's x.</summary>
        private float RelativeOffset(InlineBox ib, InlineFragment fr)
        {
            ComputedStyle s = ib.style;
            // Only boxes whose style passes the position test are shifted. The horizontal part
            // resolves against the block's width and the vertical part against its height.
            if (s == null || !s.Is_(baa.bgq.aaP(), baa.bgq.alI()))
            {
                return 0f;
            }
            fr.x += BlockLayout.RelativeDx(s, blockBox.width);
            return BlockLayout.RelativeDy(s, blockBox.height);
        }

        /// <summary>Sizes every inline box that has fragments on this line.</summary>
        private void SizeInlineBoxes(LineBox line)
        {
            List<InlineFragment> frs = line.fragments;
            for (int i = 0; i < ((Collection<InlineFragment>)frs).Size(); i++)
            {
                // Every box in each fragment's ancestor chain is sized, so a box is sized once for
                // each fragment that touches it. Each pass gives the same result.
                InlineFragment fr = frs.Get(i);
                if (fr.ancestors != null)
                {
                    for (int j = 0; j < ((Collection<InlineBox>)fr.ancestors).Size(); j++)
                    {
                        SizeInlineBox(line, fr.ancestors.Get(j));
                    }
                }
                if (fr.box is InlineBox)
                {
                    SizeInlineBox(line, (InlineBox)fr.box);
                }
            }
        }

        /// <summary>Sets an inline box's rect from the extent of its fragments on the line and its font's metrics.</summary>
        private void SizeInlineBox(LineBox line, InlineBox ib)
        {
            float minX = float.MaxValue;
            float maxX = float.MinValue;
            float top = line.y + line.baseline;
            List<InlineFragment> frs = line.fragments;
            for (int j = 0; j < ((Collection<InlineFragment>)frs).Size(); j++)
            {
                InlineFragment f = frs.Get(j);
                // Gathers the horizontal extent of every fragment of the box or its descendants.
                // The first such fragment's baseline anchors the box vertically.
                if ((object)f.box == (object)ib || (f.ancestors != null && Contains(f.ancestors, ib)))
                {
                    if (minX > maxX)
                    {
                        top = f.y + f.baseline;
                    }
                    minX = JMath.Min(minX, f.x);
                    maxX = JMath.Max(maxX, f.x + f.width);
                }
            }
            // A box without fragments on this line keeps its previous rect.
            if (minX > maxX)
            {
                return;
            }
            Font font = context.fonts.Resolve(ib.style);
            float ascent = context.measurer.Ascent(font);
            float descent = context.measurer.Descent(font);
            float boxTop = top - ascent;
            // x and width exclude the left and right padding and border. For example, fragments
            // spanning 10 to 110 with padding 4+4 and border 1+1 give x 15 and width 90. The
            // height is the font's ascent plus descent, whatever the line height.
            ib.x = minX + ib.padding.left + ib.border.left;
            ib.y = boxTop;
            ib.width = JMath.Max(0, maxX - minX - ib.padding.Horizontal() - ib.border.Horizontal());
            ib.height = ascent + descent;
        }

        /// <summary>
        /// Compares by reference, not by equality.
        /// </summary>
        private static bool Contains(List<InlineBox> l, InlineBox b)
        {
            for (int i = 0; i < ((Collection<InlineBox>)l).Size(); i++)
            {
                if ((object)l.Get(i) == (object)b)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The fragment's own style, else the block's.</summary>
        private ComputedStyle StyleOf(InlineFragment f)
        {
            if (f.box != null && f.box.style != null)
            {
                return f.box.style;
            }
            return blockBox.style;
        }

        /// <summary>The first child of B that is neither absolutely positioned nor floating.</summary>
        private static Box FirstInFlowChild(BlockBox b)
        {
            foreach (Box c in b.children)
            {
                // Used to decide whether an anonymous block is the first in-flow content of a list
                // item.
                if (!c.IsAbsolute() && !c.IsFloating())
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>Baseline of an atomic inline box: a block's recorded baseline below its top edges, a replaced box's own
        ///     baseline, else its margin height.</summary>
        private float BaselineOf(Box b)
        {
            if (b is BlockBox)
            {
                BlockBox blk = (BlockBox)b;
                // A negative recorded baseline means there is none. A block's baseline is offset
                // by its top margin, border and padding so that it is measured from the margin
                // edge.
                if (blk.baseline >= 0)
                {
                    return blk.baseline + blk.margin.top + blk.border.top + blk.padding.top;
                }
            }
            if (b is ReplacedBox)
            {
                ReplacedBox img = (ReplacedBox)b;
                if (img.baseline >= 0)
                {
                    return img.baseline;
                }
            }
            // Without a baseline, the bottom margin edge sits on the line's baseline.
            return b.MarginHeight();
        }

        /// <summary>Shift to raise (+) / lower (-) a fragment by its vertical-align keyword or length.</summary>
        private float VerticalShift(ComputedStyle s, InlineFragment f, float rootA, Font lineFont)
        {
            CssValue va = s.Get(baa.bgq.ahO());
            if (va is CssValue.Keyword)
            {
                string k = ((CssValue.Keyword)va).Lower();
                // Five keywords give no shift here, including the two that AlignVertically places
                // at the line's top and bottom.
                if (JString.Equals(k, baa.bgq.amf()) || JString.Equals(k, baa.bgq.Mm()) || JString.Equals(k, baa.bgq.Mn()) || JString.Equals(k, baa.bgq.gw()) || JString.Equals(k, baa.bgq.mU()))
                {
                    return 0f;
                }
                if (JString.Equals(k, baa.bgq.Kt()))
                {
                    // Centres the fragment half an x-height above the baseline. For example,
                    // height 20, baseline 16 and x-height 8 give 10 - 16 + 4 = -2, so the fragment
                    // drops by 2.
                    return (f.height / 2) - f.baseline + context.measurer.XHeight(lineFont) / 2;
                }
                if (JString.Equals(k, baa.bgq.apd()))
                {
                    // Centres the fragment on the baseline itself.
                    return (f.height / 2) - f.baseline;
                }
                if (JString.Equals(k, baa.bgq.apE()))
                {
                    // Aligns the fragment's top with the root font's ascent above the baseline.
                    return rootA - f.baseline;
                }
                if (JString.Equals(k, baa.bgq.ape()))
                {
                    // Aligns the fragment's bottom with the line font's descent below the
                    // baseline.
                    return f.height - f.baseline - context.measurer.Descent(lineFont);
                }
                return 0;
            }
            // Any non-keyword value resolves against the style's line height, with positive values
            // raising the fragment.
            return ComputedStyle.Resolve(va, s.LineHeight(), 0);
        }

        /// <summary>Applies horizontal alignment by shifting the fragments on a line.</summary>
        private void AlignHorizontally(LineBox line, float left, float right, float startWidth, bool final)
        {
            float tip = 0;
            for (int j = 0; j < ((Collection<InlineFragment>)line.fragments).Size(); j++)
            {
                tip = JMath.Max(tip, line.fragments.Get(j).x + line.fragments.Get(j).width);
            }
            // free is negative when the line overflows.
            float free = (right - left) - tip;
            string align = blockBox.style.Keyword(baa.bgq.aHA());
            bool rtl = blockBox.style.Is_(baa.bgq.aHf(), baa.bgq.aHG());
            // One keyword maps to the centring value, and two prefixed values drop a prefix whose
            // length comes from the string from baa.bgq.aJV(). The start value or an empty value
            // then maps to a side by direction, and the end value to the opposite side.
            if (JString.Equals(align, baa.bgq.aLz()))
            {
                align = baa.bgq.Lf();
            }
            else
            {
                if (JString.Equals(align, baa.bgq.apF()) || JString.Equals(align, baa.bgq.alA()))
                {
                    align = JString.Substring(align, JString.Length(baa.bgq.aJV()));
                }
            }
            if (JString.Equals(align, baa.bgq.Ku()) || JString.IsEmpty(align))
            {
                align = rtl ? baa.bgq.Lg() : baa.bgq.mb();
            }
            else
            {
                if (JString.Equals(align, baa.bgq.KU()))
                {
                    align = rtl ? baa.bgq.mb() : baa.bgq.Lg();
                }
            }
            // Justification does not apply to the last line of a paragraph or a line ended by a forced break.
            if (JString.Equals(align, baa.bgq.aHg()) && final)
            {
                // Falls back to the start side for the block's direction.
                align = rtl ? baa.bgq.Lg() : baa.bgq.mb();
            }
            float dx = 0f;
            if (JString.Equals(align, baa.bgq.Lg()))
            {
                dx = free;
            }
            else
            {
                if (JString.Equals(align, baa.bgq.Lf()))
                {
                    dx = free / 2f;
                }
                else
                {
                    if (JString.Equals(align, baa.bgq.aHg()))
                    {
                        // Justification moves fragments itself and leaves dx at 0.
                        Justify(line, free);
                    }
                }
            }
            // An overflowing line is never shifted left of its edge.
            if (dx < 0f)
            {
                dx = 0f;
            }
            for (int i = 0; i < ((Collection<InlineFragment>)line.fragments).Size(); i++)
            {
                InlineFragment f = line.fragments.Get(i);
                // Adding the line's left edge turns line-relative x into absolute x.
                float shift = left + dx;
                f.x += shift;
                if (f.staticPositionMarker)
                {
                    if (f.box != null)
                    {
                        // A block-level marker's static x is the block's left edge, not its
                        // position on the line.
                        f.box.inlineStaticX = IsBlockLevelMarker(f) ? blockBox.x : f.x;
                    }
                }
                else
                {
                    if (f.box != null && !f.IsText() && !(f.box is InlineBox))
                    {
                        f.box.Translate(shift, 0);
                    }
                }
            }
        }

        /// <summary>True if the fragment is a static-position marker for a box with a block-level display.</summary>
        private static bool IsBlockLevelMarker(InlineFragment f)
        {
            if (!f.staticPositionMarker || f.box == null || f.box.style == null)
            {
                return false;
            }
            string d = f.box.style.Display();
            // Six display values count as block-level.
            return (JString.Equals(d, baa.bgq.ali()) || JString.Equals(d, baa.bgq.alR()) || JString.Equals(d, baa.bgq.alJ()) || JString.Equals(d, baa.bgq.alL()) || JString.Equals(d, baa.bgq.alM()) || JString.Equals(d, baa.bgq.alr()));
        }

        /// <summary>True if any real content precedes fragment index END on the line.</summary>
        private static bool HasContentBefore(LineBox line, int end)
        {
            // Only non-blank text and atomic boxes count. Markers and inline box edges are
            // ignored.
            for (int i = 0; i < end; i++)
            {
                InlineFragment f = line.fragments.Get(i);
                if (!f.staticPositionMarker)
                {
                    if (f.IsText())
                    {
                        if (JString.Length(JString.Trim(f.text)) > 0)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (f.box != null && !(f.box is InlineBox))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>Truncates an overflowing line with an ellipsis: fragments beyond the right edge are dropped and the last text
        ///     fragment kept is cut to make room for the ellipsis.</summary>
        private void ApplyEllipsis(LineBox line, float left, float right)
        {
            // Applies only when the block's style passes this test and its overflow keyword is one
            // of the four values below.
            if (!blockBox.style.Is_(baa.bgq.apf(), baa.bgq.up()))
            {
                return;
            }
            string oflx = blockBox.style.Keyword(baa.bgq.aaQ());
            if (!JString.Equals(oflx, baa.bgq.KM()) && !JString.Equals(oflx, baa.bgq.ajV()) && !JString.Equals(oflx, baa.bgq.aju()) && !JString.Equals(oflx, baa.bgq.mf()))
            {
                return;
            }
            float r = right;
            int keep = -1;
            // keep is the first fragment whose right edge passes the line's right edge by more
            // than 0.5.
            for (int j = 0; j < ((Collection<InlineFragment>)line.fragments).Size(); j++)
            {
                if (line.fragments.Get(j).Right() > r + 0.5f)
                {
                    keep = j;
                    break;
                }
            }
            if (keep < 0)
            {
                return;
            }
            string ell = baa.bgq.apG();
            InlineFragment anchor = line.fragments.Get(keep);
            Font af = FontOf(anchor);
            // The cut text must end at limit, leaving room for the ellipsis string.
            float ew = context.measurer.StringWidth(af, ell);
            float limit = r - ew;
            // Everything after the overflowing fragment is dropped. Trailing fragments are then
            // dropped while they start at or past the limit, or are non-text and cross it.
            while (((Collection<InlineFragment>)line.fragments).Size() > keep + 1)
            {
                line.fragments.Remove(((Collection<InlineFragment>)line.fragments).Size() - 1);
            }
            while (!((Collection<InlineFragment>)line.fragments).IsEmpty())
            {
                InlineFragment tail = line.fragments.Get(((Collection<InlineFragment>)line.fragments).Size() - 1);
                if (tail.x >= limit - 0.01f || tail.text == null && tail.Right() > limit + 0.5f)
                {
                    line.fragments.Remove(((Collection<InlineFragment>)line.fragments).Size() - 1);
                }
                else
                {
                    break;
                }
            }
            InlineFragment host = null;
            for (int i = ((Collection<InlineFragment>)line.fragments).Size() - 1; i >= 0; i--)
            {
                if (line.fragments.Get(i).text != null)
                {
                    host = line.fragments.Get(i);
                    break;
                }
            }
            // If no text fragment remains, a standalone ellipsis fragment is added at the line's
            // left edge, taking its box and vertical position from the overflowing fragment.
            if (host == null)
            {
                InlineFragment ef = new InlineFragment();
                ef.box = anchor.box;
                ef.ancestors = anchor.ancestors;
                ef.y = anchor.y;
                ef.baseline = anchor.baseline;
                ef.bidiLevel = anchor.bidiLevel;
                ef.x = left;
                ef.text = ell;
                ef.font = af;
                ef.width = ew;
                ((Collection<InlineFragment>)line.fragments).Add(ef);
                return;
            }
            Font hf = FontOf(host);
            float budget = JMath.Max(0, limit - host.x);
            string hs = host.text;
            int n = JString.Length(hs);
            // The host's text is shortened one code unit at a time until it fits the budget,
            // possibly to nothing, and then the ellipsis is appended. For example, a budget of 50
            // for six 10-wide characters keeps five.
            for (; n > 0 && context.measurer.StringWidth(hf, JString.Substring(hs, 0, n)) > budget; n--)
            {
            }
            host.text = JString.Substring(hs, 0, n) + ell;
            host.width = context.measurer.StringWidth(hf, host.text);
        }

        /// <summary>A fragment's own font if it carries one, else the font of its style.</summary>
        private Font FontOf(InlineFragment f)
        {
            if (f.font != null)
            {
                return f.font;
            }
            ComputedStyle s = (f.box != null && f.box.style != null) ? f.box.style : blockBox.style;
            return context.fonts.Resolve(s);
        }

        /// <summary>Distributes EXTRA evenly over the line's single-space fragments, shifting the fragments after each.</summary>
        private void Justify(LineBox line, float extra)
        {
            // Nothing is distributed when there is no free space or the line overflows.
            if (extra <= 0f)
            {
                return;
            }
            // A gap is a fragment whose text equals the string from baa.bgq.ba(). A preserved run
            // of several spaces does not count.
            int gaps = 0;
            for (int j = 0; j < ((Collection<InlineFragment>)line.fragments).Size(); j++)
            {
                InlineFragment f = line.fragments.Get(j);
                if (f.text != null && JString.Equals(f.text, baa.bgq.ba()))
                {
                    gaps++;
                }
            }
            if (gaps == 0)
            {
                return;
            }
            // For example, an extra 30 over 3 gaps widens each gap by 10, so fragments after the
            // first gap move 10 and those after the second move 20.
            float plus = extra / gaps;
            float shift = 0;
            for (int i = 0; i < ((Collection<InlineFragment>)line.fragments).Size(); i++)
            {
                InlineFragment f = line.fragments.Get(i);
                f.x += shift;
                if (f.text != null && JString.Equals(f.text, baa.bgq.ba()))
                {
                    f.width += plus;
                    f.justification = plus;
                    shift += plus;
                }
            }
        }
        /// <summary>
        /// Mutable record for one unit of inline content. The kinds set in Collect and its helpers
        /// are 0 text, 1 space, 2 forced break, 3 atomic box, 4 box start, 5 box end, 6 tab, 7
        /// absolute marker and 8 float.
        /// </summary>
        public class Item
        {
            public int kind;

            /// <summary>
            /// Set once a float item has been placed, by Layout, FillLine or PlaceFloats. Every
            /// placement path checks it first.
            /// </summary>
            public bool floatPlaced;

            /// <summary>
            /// The source box: the text box for text, spaces, tabs and newline breaks; the inline
            /// box for edges and box breaks; otherwise the atomic, positioned or floating box.
            /// </summary>
            public Box box;

            public string text;

            /// <summary>
            /// Horizontal advance. It is the measured width for text and spaces, the
            /// margin-padding-border sum for box edges and 0 for markers and floats. Tabs get
            /// theirs during line filling.
            /// </summary>
            public float width;

            public ComputedStyle style;

            public Font font;

            /// <summary>
            /// Snapshot shared between items and fragments. It must not be changed.
            /// </summary>
            public List<InlineBox> ancestors;

            /// <summary>
            /// On spaces, permission to break after the space. On text, it is only carried through
            /// bidi splits.
            /// </summary>
            public bool breakBefore;

            /// <summary>
            /// The flag FillLine reads to record a break opportunity before this item.
            /// </summary>
            public bool breakAllowedBefore;

            /// <summary>
            /// Only meaningful on spaces. It separates collapsed white space from preserved runs.
            /// </summary>
            public bool collapsible;

            /// <summary>
            /// Set on the text item ending just before a soft hyphen. Breaking there appends a
            /// visible hyphen.
            /// </summary>
            public bool softHyphenAfter;

            /// <summary>
            /// Bidi embedding level, where an odd value means right-to-left. Levels stay 0 unless
            /// ResolveBidi finds bidi content.
            /// </summary>
            public sbyte level;

            /// <summary>
            /// Stored on text items so that RemeasureRtl measures with the same spacing as AddText.
            /// </summary>
            public float letterSpacing;

            public float wordSpacing;

        }
    }
}
