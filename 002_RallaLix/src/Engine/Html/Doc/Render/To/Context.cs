/*
 * Holds the layout state that renderers consult while measuring and placing content on a
 * page-based medium. A stack of container widths and a stack of container positions grow and
 * shrink as layout enters and leaves nested boxes, and a running page offset is derived from them.
 * A list of PageBreakRef entries is kept ordered by vertical offset, and callers use it to count
 * pages, find page numbers for table-of-contents anchors and tell whether the current page is the
 * last. Many medium-specific hooks are empty or return defaults here. A shared set of country
 * codes is loaded once for every instance.
 */
using RallaLix.Java.Util;
using RallaLix.Java.Lang;
using RallaLix.Java.Io;
using RallaLix.Java.Nio.Charset;
using RallaLix.Awt;
using RallaLix.Engine.Util;
using RallaLix.Engine.Html.Doc.Util;

namespace RallaLix.Engine.Html.Doc.Render.To
{
    /// <summary>
    /// A context defines the metric of the medium, where one renderer can draw itself. It's a facade for a screen or printing context.
    /// </summary>
    public class Context
    {
        public PD4ML pd4ml;
        public Constants.ErrorPolicy? errorPolicy;
        protected internal float pageWidth;
        protected internal float pageHeight;
        protected internal float horizontalExtent;
        protected internal TargetRenderer targetRenderer;
        public bool rotated;
        public bool reset;
        protected internal float notRotetedPageWidth;
        protected internal float notRotetedPageHeight;
        protected internal float notOverriddenPageWidth;
        protected internal float notOverriddenPageHeight;
        public int currentPageNum;
        /// <summary>
        /// Stack of widths for nested containers; the top is the width that layout currently fills,
        /// and the page width is used when the stack is empty.
        /// </summary>
        public Stack<float?> containerWidths;
        /// <summary>
        /// Positions of the containers entered so far, pushed by EnterContainer and popped by
        /// ExitContainer, which shift and unshift pageOffset by the same point.
        /// </summary>
        public Stack<LayoutPoint> containerPositions;
        public float pageBreakPosition;
        protected internal LayoutPoint pageOffset;
        /// <summary>
        /// Absolute vertical position of the current page top; the page-relative Y offset starts at
        /// its negative value.
        /// </summary>
        public float pageTopY;
        public float scale;
        public float unitScale;
        public float initialScale;
        public bool cannotStretch;
        public bool maxContentMeasure;
        public int continueFrom;
        public bool done;
        public bool hasTocTable;
        public HashMap<string, BlockRenderer> tocDestinations;
        /// <summary>
        /// Page breaks kept in ascending offset order by SortPageBreaks. BuildDestinationPageMap,
        /// NormalizePageBreaks and OnLastPage depend on that order.
        /// </summary>
        public ArrayList<PageBreakRef> pageBreaks;
        public PageBreakRef currentPageBreak;
        public ArrayList<RowRenderer> pageNumberRendererRows;
        protected internal bool useAwt;
        public ProgressMeter progressMeter;
        private int idCounter;
        protected internal float remainingSpaceInRow;
        public HashMap<BoxRenderer, AbsolutePositionedRenderer> absWrappers;
        protected internal bool flag;
        /// <summary>
        /// Lower-cased, trimmed codes filled once by the static constructor and read by
        /// CountryCodeValid.
        /// </summary>
        private static Set<string> _availableCountryCodes = new HashSet<string>();
        public Comparator<PageBreakRef> comparator;
        private bool needsAnchosrLookup;
        protected internal bool pageMarkupMode;
        protected internal float fullHeight;

        /// <summary>
        /// Reads the whole resource in 1024-byte chunks before decoding, so a multi-byte UTF-8
        /// character split across a chunk boundary is still decoded correctly.
        /// </summary>
        static Context()
        {
            try
            {
                var os = new ByteArrayOutputStream();
                var buf = new sbyte[1024];
                int li;
                using (var input = JClass.GetResourceAsStream(typeof(Context), "country_codes.lst"))
                {
                    while ((li = input.Read(buf)) != -1)
                    {
                        os.Write(buf, 0, li);
                    }
                }
                // Each newline-separated entry is trimmed and lower-cased with the root locale so
                // it matches the normalization in CountryCodeValid. A trailing carriage return or
                // blank line is reduced by the trim.
                foreach (var code in JString.Split(JString.NewString(os.ToByteArray(), StandardCharsets.UTF_8), "\n"))
                {
                    _availableCountryCodes.Add(JString.ToLowerCase(JString.Trim(code), Locale.ROOT));
                }
            }
            catch (System.IO.IOException e)
            {
                // A read failure is only printed. The set then keeps whatever codes were added
                // before the failure, and CountryCodeValid returns false for the rest.
                JThrowable.PrintStackTrace(e, JSystem.err);
            }
        }

        /// <summary>
        /// Chains to the page-number constructor with page 1, then overrides the useAwt value that
        /// the chained constructor sets to true.
        /// </summary>
        public Context(PD4ML pd4ml, TargetRenderer targetRenderer, float containerWidth, float containerHeight, bool useAwt)
            : this(pd4ml, targetRenderer, containerWidth, containerHeight, 1)
        {
            this.useAwt = useAwt;
        }

        public Context(PD4ML pd4ml, TargetRenderer targetRenderer, float containerWidth, float containerHeight)
            : this(pd4ml, targetRenderer, containerWidth, containerHeight, 1)
        {
            useAwt = true;
        }

        /// <summary>
        /// Starts with the container width as the only entry on the width stack, a default scale of
        /// 1.35 and cannotStretch set. Page breaks, TOC destinations and wrappers are created
        /// lazily on first use.
        /// </summary>
        public Context(PD4ML pd4ml, TargetRenderer targetRenderer, float containerWidth, float containerHeight, int pageNum)
        {
            containerWidths = new Stack<float?>();
            containerPositions = new Stack<LayoutPoint>();
            scale = 1.35f;
            comparator = new PageBreakOffsetComparator();
            if (containerWidths.Size() == 0)
            {
                pageWidth = containerWidth;
            }

            this.targetRenderer = targetRenderer;
            cannotStretch = true;
            containerWidths.Push(containerWidth);
            pageHeight = containerHeight;
            currentPageNum = pageNum;
            useAwt = true;
            this.pd4ml = pd4ml;
        }

        public virtual void TestTermination()
        {
            if (pd4ml != null)
                pd4ml.TestTermination();
        }

        /// <summary>
        /// The policies are nested: STRICT also counts as PEDANTIC, and PEDANTIC also counts as
        /// NORMAL, because each check falls through to the stricter one.
        /// </summary>
        public virtual bool IsNormalErrorPolicy()
        {
            return errorPolicy.GetValueOrDefault() == Constants.ErrorPolicy.NORMAL || IsPedanticErrorPolicy();
        }

        public virtual bool IsPedanticErrorPolicy()
        {
            return errorPolicy.GetValueOrDefault() == Constants.ErrorPolicy.PEDANTIC || IsStrictErrorPolicy();
        }

        public virtual bool IsStrictErrorPolicy()
        {
            return errorPolicy.GetValueOrDefault() == Constants.ErrorPolicy.STRICT;
        }

        /// <summary>
        /// When the map does not exist yet, it is created and null is returned. Wrappers are only
        /// found after AddAbsWrapper has stored one.
        /// </summary>
        public virtual AbsolutePositionedRenderer GetAbsWrapper(BoxBaseRenderer renderer)
        {
            if (absWrappers == null)
            {
                absWrappers = new HashMap<BoxRenderer, AbsolutePositionedRenderer>();
                return null;
            }
            return absWrappers.Get(renderer);
        }

        public virtual void AddAbsWrapper(BoxRenderer renderer, AbsolutePositionedRenderer wrapper)
        {
            if (absWrappers == null)
            {
                absWrappers = new HashMap<BoxRenderer, AbsolutePositionedRenderer>();
            }
            absWrappers.Put(renderer, wrapper);
        }

        public virtual void SetPageHeight(float height)
        {
            pageHeight = height;
        }

        public virtual void SetHorizontalExtent(float extent)
        {
            horizontalExtent = extent;
        }

        public virtual void SetNewHtmlWidth(float htmlWidth)
        {
        }

        /// <summary>
        /// Drops every break whose offset is at or past pos and keeps those above it. A null list
        /// is left as is.
        /// </summary>
        public virtual void RemovePagebreaksBelow(int pos)
        {
            if (pageBreaks == null)
            {
                return;
            }

            var i = pageBreaks.Iterator();
            while (i.HasNext())
            {
                if (i.Next().GetOffset() >= pos)
                {
                    i.Remove();
                }
            }
        }

        /// <summary>
        /// Null input is ignored. Each addition re-sorts the whole list without the cleanTop
        /// filtering.
        /// </summary>
        public virtual void AddPageBreak(PageBreakRef pbreak)
        {
            if (pbreak == null)
            {
                return;
            }

            if (pageBreaks == null)
            {
                pageBreaks = new ArrayList<PageBreakRef>();
            }
            pageBreaks.Add(pbreak);
            SortPageBreaks(false);
        }

        public virtual bool AlreadyHasPagebreak(PageBreakRef pb)
        {
            if (pageBreaks == null)
            {
                return false;
            }
            var i = pageBreaks.Iterator();
            while (i.HasNext())
            {
                var cur = i.Next();
                // A stored break matches if it has the same originator, or if its originator is a
                // StringRenderer with the same parent as the new break's originator.
                if (pb.originator == cur.originator || (cur.originator is StringRenderer && cur.originator.GetParent() == pb.originator.GetParent()))
                {
                    cur.RecalcOffset();
                    if (pb.absOffset == cur.absOffset)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Wraps the originator in a new break with zero shift and re-sorts. With cleanTop, breaks
        /// at offset 0 are discarded during the sort.
        /// </summary>
        public virtual void AddPageBreak(BoxRenderer originator, bool attachedToTop, bool cleanTop)
        {
            if (pageBreaks == null)
            {
                pageBreaks = new ArrayList<PageBreakRef>();
            }
            pageBreaks.Add(new PageBreakRef((BoxBaseRenderer)originator, attachedToTop));
            SortPageBreaks(cleanTop);
        }

        /// <summary>
        /// First clears every cached offset and recomputes it, so the comparator sorts on current
        /// positions rather than on stale cached values.
        /// </summary>
        public virtual void SortPageBreaks(bool cleanTop)
        {
            if (pageBreaks == null)
            {
                pageBreaks = new ArrayList<PageBreakRef>();
            }
            var i = pageBreaks.Iterator();
            while (i.HasNext())
            {
                var cur = i.Next();
                cur.RecalcOffset();
                cur.GetOffset();
            }
            // Sorts by offset through PageBreakOffsetComparator, so the later scans can rely on
            // ascending order.
            RallaLix.Java.Util.Collections.Sort(pageBreaks, comparator);
            i = pageBreaks.Iterator();
            PageBreakRef prev = null;
            while (i.HasNext())
            {
                var cur = i.Next();
                // Removal resets prev to null, so the entry after a removed one is never compared
                // with it. For example, with three identical adjacent breaks, the second is
                // dropped and the third is kept.
                if (cleanTop && cur.GetOffset() == 0)
                {
                    i.Remove();
                    prev = null;
                }
                else if (prev != null && prev.originator == cur.originator && prev.attachedToTop == cur.attachedToTop && prev.shift == cur.shift && prev.originator.GetParent() != null)
                {
                    i.Remove();
                    prev = null;
                }
                else
                {
                    prev = cur;
                }
            }
        }

        /// <summary>
        /// Assumes the list is sorted. When two adjacent breaks share an offset, the later one is
        /// removed unless it comes from a PageBreakRenderer with a different originator than the
        /// earlier one. This keeps distinct explicit page breaks at the same spot.
        /// </summary>
        public virtual void NormalizePageBreaks()
        {
            if (pageBreaks != null)
            {
                var i = pageBreaks.Iterator();
                PageBreakRef prev = null;
                while (i.HasNext())
                {
                    var cur = i.Next();
                    // prev is not advanced past a removed entry, so a run of several breaks at one
                    // offset is all compared against the first one kept.
                    if (prev != null && prev.GetOffset() == cur.GetOffset())
                    {
                        if (!(cur.originator is PageBreakRenderer) || cur.originator == prev.originator)
                        {
                            i.Remove();
                            continue;
                        }
                    }
                    prev = cur;
                }
            }
        }

        /// <summary>
        /// Because the list is sorted, the last entry has the greatest offset. An empty or missing
        /// list yields 0.
        /// </summary>
        public virtual int GetLastPageBreakOffset()
        {
            if (pageBreaks == null || pageBreaks.Size() == 0)
            {
                return 0;
            }
            else
            {
                return pageBreaks.Get(pageBreaks.Size() - 1).GetOffset();
            }
        }

        public virtual int PageBreaksCount()
        {
            if (pageBreaks == null)
            {
                return 0;
            }
            return pageBreaks.Size();
        }

        /// <summary>
        /// Equals the number of stored breaks, without adding one for the page before the first
        /// break.
        /// </summary>
        public virtual int GetMaxPageNum()
        {
            return PageBreaksCount();
        }

        /// <summary>
        /// Resets per-pass layout state such as stacks, the page offset, the current break and the
        /// rotation flags, and marks the pass done. The page break list and pageTopY are kept.
        /// </summary>
        public virtual void Clean()
        {
            containerWidths = new Stack<float?>();
            containerPositions = new Stack<LayoutPoint>();
            pageOffset = null;
            pageBreakPosition = 0;
            currentPageBreak = null;
            done = true;
            rotated = false;
            reset = false;
        }

        public virtual void CleanAndResetOffset()
        {
            Clean();
            pageTopY = 0;
        }

        public virtual void SetNewContainerWidth(float containerWidth)
        {
            containerWidths.Push(containerWidth);
        }

        public virtual void ResetNewContainerWidth()
        {
            if (!containerWidths.Empty())
            {
                containerWidths.Pop();
            }
        }

        /// <summary>
        /// Falls back to pageWidth when every container has been popped.
        /// </summary>
        public virtual float GetContainerWidth()
        {
            return (float)(containerWidths.Size() != 0 ? containerWidths.Peek() : (float?)pageWidth);
        }

        public virtual float GetPageWidth()
        {
            return pageWidth;
        }

        /// <summary>
        /// Clears the width stack and pushes the new width, so afterwards exactly one container
        /// width, equal to the page width, remains.
        /// </summary>
        public virtual void SetNewPageSize(float width, float height)
        {
            pageWidth = width;
            pageHeight = height;
            containerWidths.Clear();
            SetNewContainerWidth(width);
        }

        public virtual float GetPageHeight()
        {
            return pageHeight;
        }

        public virtual void DecreasePageHeight(float delta)
        {
            pageHeight -= delta;
        }

        /// <summary>
        /// A null position is treated as the origin, so the push and the matching pop in
        /// ExitContainer stay balanced.
        /// </summary>
        public virtual void EnterContainer(LayoutPoint pos)
        {
            if (pos == null)
            {
                pos = new LayoutPoint(0f, 0f);
            }

            containerPositions.Push(pos);
            // The page offset is created lazily from the current page top. After
            // ForcePageOffsetRecalc it is rebuilt here from the latest pageTopY.
            if (pageOffset == null)
            {
                pageOffset = new LayoutPoint(0f, -pageTopY);
            }

            pageOffset.Shift(pos);
        }

        public virtual int CallDepth()
        {
            return containerPositions.Size();
        }

        /// <summary>
        /// Popping and unshifting with the same point undoes exactly what EnterContainer applied.
        /// An unbalanced extra call only prints a message and changes nothing.
        /// </summary>
        public virtual void ExitContainer()
        {
            if (containerPositions.Size() != 0)
            {
                var popped = containerPositions.Pop();
                if (pageOffset != null)
                {
                    pageOffset.Unshift(popped);
                }
            }
            else
            {
                JSystem.out_.Println("Container position stack exahausted!");
            }
        }

        /// <summary>
        /// In page markup mode the offset is kept. Otherwise it is dropped so the next
        /// EnterContainer recomputes it from pageTopY.
        /// </summary>
        public virtual void ForcePageOffsetRecalc()
        {
            if (!IsByPageMarkup())
            {
                pageOffset = null;
            }
        }

        public virtual LayoutPoint CurrentContainer()
        {
            if (containerPositions.Size() == 0)
            {
                return null;
            }

            return containerPositions.Peek();
        }

        public virtual LayoutPoint GetOffsetOnPage()
        {
            return new LayoutPoint(0f, -pageTopY);
        }

        /// <summary>
        /// Adds the page top back to the page-relative offset. With no container entered and
        /// pageTopY = 800, the relative offset is -800 and the result is 0.
        /// </summary>
        public virtual float GetAbsYOffset()
        {
            return GetYOffsetOnPage() + pageTopY;
        }

        public virtual float GetAbsYOffsetOfPageTop()
        {
            return pageTopY;
        }

        /// <summary>
        /// In page markup mode the offset on the page is always 0. Otherwise it comes from the
        /// accumulated container offset, or -pageTopY before any container is entered.
        /// </summary>
        public virtual float GetYOffsetOnPage()
        {
            if (!IsByPageMarkup())
            {
                return (pageOffset != null) ? pageOffset.Y() : -pageTopY;
            }
            return 0;
        }

        /// <summary>
        /// Compares the page top with the second-to-last break offset. For example, with breaks at
        /// 800 and 1600 and pageTopY = 1600, this returns true. With fewer than two breaks, the
        /// page always counts as the last.
        /// </summary>
        public virtual bool OnLastPage()
        {
            if (pageBreaks == null || pageBreaks.Size() < 2)
            {
                return true;
            }
            var secondLast = pageBreaks.Get(pageBreaks.Size() - 2).GetOffset();
            return GetAbsYOffsetOfPageTop() >= secondLast;
        }

        public override string ToString()
        {
            return "CoordLine: pageWidth=" + JString.ValueOf(GetContainerWidth()) + ", pageHeight=" + JString.ValueOf(GetPageHeight()) + ", containerPositions=" + containerPositions + ", cannotStretch=" + (cannotStretch ? "true" : "false") + ", pageBreaks=" + pageBreaks;
        }

        public virtual void PushGContext()
        {
        }

        public virtual void PopGContext()
        {
        }

        public virtual AffineTransform GetCurrentTransform()
        {
            return null;
        }

        public virtual void ApplyMatrix(AffineTransform matrix)
        {
        }

        public virtual bool UsesAwt()
        {
            return useAwt;
        }

        public virtual bool GenerateForms()
        {
            return false;
        }

        public virtual bool IsRtf()
        {
            return false;
        }

        public virtual bool IsDocx()
        {
            return false;
        }

        public virtual bool HasTocTable()
        {
            return hasTocTable;
        }

        public virtual void SetHasTocTable(bool hasTocTable)
        {
            this.hasTocTable = hasTocTable;
        }

        public virtual void RegisterTocDestination(BlockRenderer renderer, string anchor)
        {
            if (tocDestinations == null)
            {
                tocDestinations = new HashMap<string, BlockRenderer>();
            }
            tocDestinations.Put(anchor, renderer);
        }

        /// <summary>
        /// The page number for each anchor is 1 plus the number of breaks at or above the anchor's
        /// absolute Y position. The scan stops at the first break below it, which relies on
        /// ascending order. For example, with breaks at 800 and 1600 and y = 1000, the page is 2.
        /// </summary>
        public virtual void BuildDestinationPageMap(Map<string, string> map)
        {
            if (tocDestinations != null)
            {
                foreach (var entry in tocDestinations.EntrySet())
                {
                    var ref_1 = entry.GetKey();
                    var y = entry.GetValue().GetAbsVerticalPosition();
                    var num = 1;
                    if (pageBreaks != null)
                    {
                        foreach (var @break in pageBreaks)
                        {
                            // The cached offset is cleared so GetOffset in the next line
                            // recomputes it from the originator's current position.
                            @break.RecalcOffset();
                            if (@break.GetOffset() > y)
                            {
                                break;
                            }
                            num++;
                        }
                    }
                    map.Put(ref_1, num.ToString());
                }
            }
        }

        public virtual bool NeedsAnchosrLookup()
        {
            return needsAnchosrLookup;
        }

        public virtual void SetNeedsAnchosrLookup(bool needs)
        {
            needsAnchosrLookup = needs;
        }

        public virtual void AddPageNumberRendererRow(RowRenderer rowRenderer)
        {
            if (pageNumberRendererRows == null)
            {
                pageNumberRendererRows = new ArrayList<RowRenderer>();
            }
            pageNumberRendererRows.Add(rowRenderer);
        }

        public virtual bool IsByPageMarkup()
        {
            return pageMarkupMode;
        }

        public virtual void SetLang(string lang)
        {
        }

        /// <summary>
        /// Adding 0.5 before the int conversion rounds positive heights to the nearest whole unit.
        /// For example, 841.6 becomes 842.
        /// </summary>
        public virtual float GetFullPageHeight()
        {
            return JavaCast.ToInt(fullHeight + 0.5);
        }

        /// <summary>
        /// Input is trimmed and lower-cased the same way as the loaded list, so " DE " and "de"
        /// match the same entry. Null is rejected.
        /// </summary>
        public static bool CountryCodeValid(string code)
        {
            if (code == null)
            {
                return false;
            }
            return _availableCountryCodes.Contains(JString.ToLowerCase(JString.Trim(code), Locale.ROOT));
        }

        public virtual bool InArtifact()
        {
            return false;
        }

        /// <summary>
        /// Post-increment: the first ID after ResetIdCounter is 0, then 1, and so on.
        /// </summary>
        public virtual int GetNewID()
        {
            return idCounter++;
        }

        public virtual void ResetIdCounter()
        {
            idCounter = 0;
        }

        public virtual float GetRemainingSpaceInRow()
        {
            return remainingSpaceInRow;
        }

        public virtual void SetRemainingSpaceInRow(float remainingSpaceInRow)
        {
            this.remainingSpaceInRow = remainingSpaceInRow;
        }

        public virtual bool IsFlag()
        {
            return flag;
        }

        public virtual void SetFlag(bool flag)
        {
            this.flag = flag;
        }

        /// <summary>
        /// Ignores the position and assumes the content lies after the last known break, so the
        /// result is the break count plus one.
        /// </summary>
        protected internal virtual int EstimatePageNumber(int currentYPos)
        {
            return PageBreaksCount() + 1;
        }

        public virtual void Rotate()
        {
        }

        public virtual void Reset()
        {
        }

        public virtual void SetNewWidth(int newWidth)
        {
        }

        public virtual void ResetWidth()
        {
        }

        public virtual bool IsInTable()
        {
            return false;
        }

        public virtual void AddPendingTopMargin(float margin)
        {
        }

        /// <summary>
        /// One page break tied to the renderer that caused it. Its offset is computed from that
        /// renderer and cached in absOffset, and shift is added on every read.
        /// </summary>
        public class PageBreakRef : Comparable<PageBreakRef>
        {
            public int absOffset;
            public BoxBaseRenderer originator;
            public bool attachedToTop;
            public int shift;
            public bool rotatePage;
            public bool resetPageFormatChanges;
            public PageSize newFormat;
            public Length newWidth;
            public int requestedSpace;

            public PageBreakRef(BoxBaseRenderer originator, bool attachedToTop)
            {
                this.originator = originator;
                this.attachedToTop = attachedToTop;
            }

            public PageBreakRef(BoxBaseRenderer originator, bool attachedToTop, int shift)
            {
                this.originator = originator;
                this.attachedToTop = attachedToTop;
                this.shift = shift;
            }

            /// <summary>
            /// Walks up from the originator, taking the row before the parent at each step, and
            /// reports whether current is the originator or any of these ancestors.
            /// </summary>
            public virtual bool OriginatedByChildOf(Renderer current)
            {
                if (current == originator)
                {
                    return true;
                }
                BoxBaseRenderer anc = originator.row == null ? originator.GetParent() : originator.row;
                while (anc != null)
                {
                    if (current == anc)
                    {
                        return true;
                    }
                    anc = anc.row == null ? anc.GetParent() : anc.row;
                }
                return false;
            }

            /// <summary>
            /// absOffset = 0 means not computed. For example, with absolute position 500, vertical
            /// offset 20 and outer height 30 for a break below the box, the result is 480 + 30 =
            /// 510, plus shift. For a break attached to the top with an overhang of 10, the result
            /// is 470.
            /// </summary>
            public virtual int GetOffset()
            {
                if (absOffset == 0)
                {
                    var offset = originator.GetAbsVerticalPosition() - originator.VerticalOffset();
                    if (attachedToTop)
                    {
                        offset -= originator.PageBreakTopOverhang();
                    }

                    // A top-attached break that would land at or above 0 is not cached, so only
                    // shift is returned and the value is recomputed on the next call.
                    if (offset > 0 || (offset == 0 && !attachedToTop))
                    {
                        if (!attachedToTop)
                        {
                            offset += originator.GetOuterHeight();
                        }
                        absOffset = offset;
                    }
                }
                return absOffset + shift;
            }

            public virtual void RecalcOffset()
            {
                absOffset = 0;
            }

            /// <summary>
            /// Clears the cache first so the printed value reflects the originator's current
            /// position. Calling it therefore also refreshes absOffset.
            /// </summary>
            public override string ToString()
            {
                absOffset = 0;
                try
                {
                    var @off = GetOffset();
                    return @off.ToString();
                }
                catch (System.IO.IOException)
                {
                    return "";
                }
            }

            /// <summary>
            /// Identity of a break is originator reference, attachment side and shift. The offset
            /// is not part of it, which matches the identity-based hash below.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is PageBreakRef) || originator != ((PageBreakRef)obj).originator || attachedToTop != ((PageBreakRef)obj).attachedToTop || shift != ((PageBreakRef)obj).shift)
                {
                    return false;
                }
                return true;
            }

            public override int GetHashCode()
            {
                var result = JSystem.IdentityHashCode(originator);
                result = 31 * result + (attachedToTop ? 1 : 0);
                result = 31 * result + shift;
                return result;
            }

            /// <summary>
            /// Orders by offset difference, the same rule as PageBreakOffsetComparator.
            /// </summary>
            public virtual int CompareTo(PageBreakRef o)
            {
                try
                {
                    return GetOffset() - o.GetOffset();
                }
                catch (System.IO.IOException)
                {
                    return 0;
                }
            }
        }

        public sealed class PageBreakOffsetComparator : Comparator<PageBreakRef>, Serializable
        {
            internal const long serialVersionUID = 1L;

            /// <summary>
            /// Orders breaks by ascending offset, computing and caching each offset on demand. It
            /// is used by SortPageBreaks.
            /// </summary>
            public int Compare(PageBreakRef pos1, PageBreakRef pos2)
            {
                try
                {
                    return pos1.GetOffset() - pos2.GetOffset();
                }
                catch (System.IO.IOException)
                {
                    return 0;
                }
            }
        }

        public enum StructTag
        {
            Artifact,
            P,
            Table,
            THead,
            TBody,
            TFoot,
            TR,
            TH,
            TD,
            H,
            H1,
            H2,
            H3,
            H4,
            H5,
            H6,
            L,
            LI,
            Lbl,
            LBody,
            Figure,
            Formula,
            Span,
            Quote,
            Note,
            Reference,
            BibEntry,
            Code,
            Link,
            Annot,
            Sect,
            Div,
            BlockQuote,
            Caption,
            TOC,
            TOCI,
            Index,
            NonStruct,
            Private,
            Layout,
            Pagination,
            Page,
            Document,
            Part,
            Art
        }
    }
}
