/*
 * Turns a laid-out box tree into a list of pages. Collect walks the tree once and records several
 * things: sorted allowed break positions, forced breaks from break properties, anchors and
 * page-name changes, ranges a break must not cut, bands that carry ink, repeating table headers,
 * table row edges and line extents. Paginate then moves down the document one page at a time. It
 * sizes each page from the page rules, the stretch ratio, header and footer heights, footnotes and
 * endnote bands. It ends each page at an applicable forced break, at the last allowed position
 * outside the merged forbidden ranges, or at the page limit. Collect must run first, because every
 * other query reads the lists it fills; the line, row-edge and merged-range arrays are built on
 * first use and cached until the next Collect.
 */
namespace RallaLix.Engine.Html.Engine.Paged
{
	using System;
	using RallaLix.Engine.Html.Engine.Css;
	using RallaLix.Engine.Html.Engine.Dom;
	using RallaLix.Engine.Html.Engine.Layout;
	using RallaLix.Engine.Html.Engine.Pd4ml;
	using RallaLix.Awt;
	using RallaLix.Java.Lang;
	using RallaLix.Java.Util;

	/// <summary>Finds page-break opportunities in a laid-out box tree and paginates it.</summary>
	/// <remarks>
	/// Finds page-break opportunities in a laid-out box tree and paginates it. Block
	/// boundaries are candidates for a break (a line box boundary at minimum); elements
	/// marked <c>pd4ml:page-break*</c> are strong candidates; elements with
	/// <c>page-break-inside:avoid</c> forbid breaking through the middle.
	/// <para>
	/// Pagination is a greedy fill: starting at the top of the document, each page takes
	/// the content that fits up to the last eligible opportunity at or before the page's
	/// bottom edge, or is filled to the bottom if none. A pathological "forbid everywhere"
	/// document is capped at {@link PageOptions#getMaxPages()} pages.
	/// </para>
	/// </remarks>
	public class PageBreaker
	{
		/// <summary>
		/// Allowed break positions, sorted by y at the end of Collect; lastOpportunityIn
		/// binary-searches the filtered copy, so that order is required.
		/// </summary>
		private readonly List<PageBreaker.Opportunity> opportunities;

		/// <summary>
		/// Forced break positions, sorted by y; NextForced and the same-position loops in Paginate
		/// rely on entries at one position being adjacent.
		/// </summary>
		private readonly List<PageBreaker.Opportunity> forced;

		/// <summary>
		/// Ranges a break should not cut: every line box, boxes that avoid breaking inside, short
		/// table rows, bottom border and padding bands, legend groups and table header groups.
		/// mergedForbidden merges them per height limit.
		/// </summary>
		private readonly List<PageBreaker.Forbidden> forbidden;

		/// <summary>
		/// Bands of image boxes that are not otherwise forbidden; Paginate fills a page to its
		/// limit rather than break above an image that runs past the page, and never snaps a break
		/// to a row edge inside one.
		/// </summary>
		private readonly List<PageBreaker.Forbidden> doNotBreakIn;

		/// <summary>
		/// Vertical bands that carry visible ink; blank-page trimming and the leading-break test
		/// read them.
		/// </summary>
		private readonly List<PageBreaker.Forbidden> inkPages;

		/// <summary>
		/// One entry per table that has header rows, for repeating the header on the pages the
		/// table spans.
		/// </summary>
		private readonly List<PageBreaker.TableSpan> tableSpans;

		/// <summary>
		/// Top and bottom of every table row box reached by the walk, unsorted.
		/// </summary>
		private readonly List<float?> rowEdges;

		/// <summary>
		/// Sorted copy of rowEdges, built on first use by fontTops and reset by Collect.
		/// </summary>
		private float[] rowEdgesSorted;

		/// <summary>
		/// Bands of forbidden table cells that span more than one row; endsInTable tests whether a
		/// break lands inside one.
		/// </summary>
		private readonly List<float[]> tableCellBands;

		/// <summary>
		/// Top and bottom of every line box, turned into the sorted line arrays by lineContaining.
		/// </summary>
		private readonly List<float[]> inlineExtents;

		/// <summary>
		/// Never null after construction.
		/// </summary>
		private PageOptions options;

		private PageMarkupResolver headerResolver;

		private PageMarkupResolver footerResolver;

		/// <summary>
		/// Width at which the running header and footer heights are measured.
		/// </summary>
		private float contentWidth;

		/// <summary>
		/// Page budget passed to the header and footer resolvers; int.MaxValue until SetPageMarkup
		/// is called.
		/// </summary>
		private int maxPage;

		private FootnoteResolver footnoteResolver;

		private float footnoteExtensionWidth;

		/// <summary>
		/// Endnote band heights, looked up by the current page number while paginating; null
		/// disables endnote bands.
		/// </summary>
		private Map<int?, float?> endnoteBands;

		/// <summary>
		/// Running offset into the endnote content; each page that gets a slice starts at this
		/// value and advances it by the slice height, and overflow pages continue from where
		/// pagination left it.
		/// </summary>
		private float endnoteBandConsumed;

		/// <summary>
		/// 1 means no stretching; see StretchedPageSizeAt for how values above and below 1 change a
		/// page.
		/// </summary>
		private float stretchRatio;

		/// <summary>Scales every full page's printable height by the stretch-to-fit ratio.</summary>
		/// <remarks>
		/// Scales every full page's printable height by the stretch-to-fit ratio. The ratio is applied additively:
		/// a ratio below 1 (shrink) puts the shortfall below the content as usable extra height for endnote
		/// overflow pages - exactly where the shrink gap appears; a ratio above 1 (expand) grows the content
		/// area itself. Header/footer bands are content-sized regions, so they are deliberately left alone.
		/// </remarks>
		public virtual void SetStretchRatio(float stretchRatio)
		{
			// A zero or negative ratio falls back to 1, so a bad value can never collapse the page
			// height.
			this.stretchRatio = stretchRatio > 0 ? stretchRatio : 1f;
		}

		/// <summary>
		/// Null until Paginate has run; Paginate assigns it just before returning.
		/// </summary>
		private PageSize finalRollingSize;

		/// <summary>The resolved size in force on the final page (for the shrink-loop "compare size" rule).</summary>
		public virtual PageSize GetFinalRollingSize()
		{
			// running size after the last page, so the shrink-loop search can run
			return finalRollingSize;
		}

		/// <summary>
		/// Page name inherited by descendants that set none; Walk saves it before each box and
		/// restores it afterwards.
		/// </summary>
		private string pendingPageName;

		/// <summary>
		/// Last effective page name recorded in this walk; null means nothing has been recorded
		/// yet, so the next eligible block opens a span at 0.
		/// </summary>
		private string currentPageName;

		/// <summary>
		/// True while the walk is still on a chain of in-flow, non-table blocks whose page names
		/// can open a new page span; once false, no descendant records a name.
		/// </summary>
		private bool directPageName;

		/// <summary>
		/// Start positions of page-name spans, parallel to pageNameValues.
		/// </summary>
		private readonly List<float?> pageNameSpans;

		/// <summary>
		/// Page name for each entry of pageNameSpans.
		/// </summary>
		private readonly List<string> pageNameValues;

		/// <summary>
		/// Page name of the page being built; Paginate sets it before any page size or page box is
		/// looked up, because PageBox reads it.
		/// </summary>
		private string activePageName;

		/// <summary>
		/// Overlap needed before two forbidden ranges merge: a range merges only if it starts more
		/// than 2 units above the end of the previous merged range.
		/// </summary>
		private const float crossTolerance = 2f;

		/// <summary>
		/// Line tops sorted ascending; null until lineContaining first runs after Collect.
		/// </summary>
		private float[] lineTops;

		/// <summary>
		/// Line bottoms, in the same order as lineTops.
		/// </summary>
		private float[] lineBottoms;

		/// <summary>
		/// Running maximum of lineBottoms, non-decreasing, so lineContaining can binary-search it.
		/// </summary>
		private float[] lineReachBottoms;

		/// <summary>
		/// Forced breaks at or above this position are ignored by NextForced. It is raised when a
		/// forced break inside a line is moved up to the line top, so that the same break is not
		/// taken again on the next page.
		/// </summary>
		private float forcedBreakFloor;

		/// <summary>
		/// Height limit that mergedForbiddenCache was built for; NaN never compares equal, so the
		/// first lookup always rebuilds.
		/// </summary>
		private float mergedForbiddenCacheKey;

		private float[][] mergedForbiddenCache;

		/// <summary>
		/// Slack in AddOutOfFlowGapOpportunities: a band that starts up to 2 units above the
		/// previous reach still counts as leaving a gap.
		/// </summary>
		private const float columnNeighborTolerance = 2f;

		/// <summary>
		/// Identity of the merged-range array that pageableCacheResult was filtered against.
		/// </summary>
		private float[][] pageableCache;

		private List<PageBreaker.Opportunity> pageableCacheResult;

		private static readonly Comparator<PageBreaker.Forbidden> FORBIDDEN_BY_TOP = new PageBreaker.Anon_Comparator_4();

		/// <summary>Creates a page breaker with the given options, or default options when none are given.</summary>
		public PageBreaker(PageOptions options)
		{
			this.opportunities = new ArrayList<PageBreaker.Opportunity>();
			this.forced = new ArrayList<PageBreaker.Opportunity>();
			this.forbidden = new ArrayList<PageBreaker.Forbidden>();
			this.doNotBreakIn = new ArrayList<PageBreaker.Forbidden>();
			this.inkPages = new ArrayList<PageBreaker.Forbidden>();
			this.tableSpans = new ArrayList<PageBreaker.TableSpan>(0);
			this.rowEdges = new ArrayList<float?>();
			this.tableCellBands = new ArrayList<float[]>();
			this.inlineExtents = new ArrayList<float[]>();
			this.maxPage = int.MaxValue;
			this.stretchRatio = 1f;
			this.pendingPageName = PageRules.AnyPage();
			this.directPageName = true;
			this.pageNameSpans = new ArrayList<float?>(1);
			this.pageNameValues = new ArrayList<string>(1);
			this.activePageName = PageRules.AnyPage();
			this.forcedBreakFloor = float.MinValue;
			this.mergedForbiddenCacheKey = float.NaN;
			// A null options argument gets defaults, so options is never null afterwards.
			this.options = options == null ? new PageOptions() : options;
		}

		/// <summary>Sets the running header/footer resolvers, the content width they are measured at, and the page budget.</summary>
		public virtual void SetPageMarkup(PageMarkupResolver headers, PageMarkupResolver footers, float contentWidth, int maxPage)
		{
			// Either resolver may be null; Paginate adds header and footer space only when at
			// least one is set.
			this.headerResolver = headers;
			this.footerResolver = footers;
			this.contentWidth = contentWidth;
			this.maxPage = maxPage;
		}

		/// <summary>Sets the resolver and content width used to extend from-footnote pages.</summary>
		public virtual void SetFootnotes(FootnoteResolver footnotes, float contentWidth)
		{
			this.footnoteResolver = footnotes;
			this.footnoteExtensionWidth = contentWidth;
		}

		/// <summary>
		/// Sets the raw height of each endnote band (keyed by flow-block group), for
		/// <c>preserve</c> overflow slicing; empty disables it.
		/// </summary>
		public virtual void SetEndnoteBands(Map<int?, float?> bands)
		{
			// Resets the consumed offset, so endnote slices start from the beginning again.
			this.endnoteBands = bands;
			this.endnoteBandConsumed = 0f;
		}

		/// <summary>
		/// <c>pd4ml:overflow=preserve</c> - append dedicated pages for the endnote content
		/// that did not fit below the last full page, capped at one page length each.
		/// </summary>
		public virtual List<Page> AppendEndnoteOverflowPages(List<Page> pages, float leftoverHeight, float naturalContentHeight, PageSize naturalSize)
		{
			// Nothing to add when under half a unit is left, there is no page to continue from, or
			// a page has no usable height (a zero height would also loop forever below).
			if (leftoverHeight <= 0.5f || pages.IsEmpty() || naturalContentHeight <= 0.5f)
			{
				return pages;
			}
			List<Page> result = new ArrayList<Page>(pages);
			Page lastPage = result.Get(result.Size() - 1);
			int pageIndex = lastPage.GetIndex() + 1;
			int pageNumber = lastPage.GetNumber() + 1;
			// Each pass cuts one slice no taller than a full page. Example: 1500 left with a 600
			// page height gives slices 600, 600 and 300, so three pages.
			float remaining = leftoverHeight;
			while (remaining > 0.5f)
			{
				float slice = JMath.Min(remaining, naturalContentHeight);
				// The slice is reserved by growing the bottom margin, so the page shows no flow
				// content and keeps the slice's height below it.
				PageSize size = naturalSize.WithMargins(naturalSize.GetMarginTop(), naturalSize.GetMarginRight(), naturalSize.GetMarginBottom() + slice, naturalSize.GetMarginLeft());
				// Overflow pages cover an empty layout range at the last page's content bottom,
				// are flagged blank and stay in its segment.
				Page page = new Page(pageIndex, pageNumber, lastPage.GetContentBottom(), lastPage.GetContentBottom(), size, true, lastPage.GetSegmentIndex());
				page.SetPhysicalContentWidth(naturalSize.GetContentWidth());
				page.SetEndnoteSlice(endnoteBandConsumed, slice);
				endnoteBandConsumed += slice;
				result.Add(page);
				remaining -= slice;
				pageIndex++;
				pageNumber++;
			}
			return result;
		}

		/// <summary>True if a forced break (<c>pd4ml:page-break*</c>) falls between two layout positions.</summary>
		public virtual bool HasForcedBreak(float from, float to)
		{
			// Both ends are inclusive, with half a unit of slack.
			foreach (PageBreaker.Opportunity o in forced)
			{
				if (o.y >= from - 0.5f && o.y <= to + 0.5f)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>Collects opportunities and protected boundaries from a laid-out box tree.</summary>
		public virtual void Collect(Box root)
		{
			// Every list, cache and walk flag is reset, so results from an earlier tree never leak
			// into this one.
			this.opportunities.Clear();
			this.forced.Clear();
			this.forbidden.Clear();
			this.doNotBreakIn.Clear();
			this.inkPages.Clear();
			this.tableSpans.Clear();
			this.mergedForbiddenCache = null;
			this.mergedForbiddenCacheKey = float.NaN;
			this.pageableCache = null;
			this.pageableCacheResult = null;
			this.rowEdges.Clear();
			this.rowEdgesSorted = null;
			this.tableCellBands.Clear();
			this.inlineExtents.Clear();
			this.pageNameSpans.Clear();
			this.pageNameValues.Clear();
			this.pendingPageName = PageRules.AnyPage();
			this.currentPageName = null;
			this.directPageName = true;
			this.lineTops = null;
			this.lineBottoms = null;
			this.lineReachBottoms = null;
			this.forcedBreakFloor = float.MinValue;
			// A null root leaves every list empty.
			if (root == null)
			{
				return;
			}
			Walk(root, 0);
			// Sorting happens only after the whole walk, because children and later siblings add
			// positions out of order.
			Comparator<PageBreaker.Opportunity> byY = new PageBreaker.Anon_Comparator_1(this);
			Collections.Sort(opportunities, byY);
			Collections.Sort(forced, byY);
		}

		/// <summary>
		/// Returns the margin top of the outermost block that shares this box's top edge. A break
		/// placed there comes before that whole collapsed stack of blocks, not between a parent and
		/// its first child.
		/// </summary>
		private float ChainMarginTop(Box b)
		{
			float result = b.MarginTop();
			Box cur = b;
			while (cur.parent is BlockBox)
			{
				BlockBox parent = (BlockBox)cur.parent;
				if (parent.rootBox)
				{
					break;
				}
				// The climb stops at the root box, at non-BLOCK parents, at tables, at html or
				// body, and as soon as the box starts below its parent's content top. Example: a
				// div with margin top 100 and content top 120, holding a p at margin top 120,
				// gives 100.
				if (!(parent.kind == BlockBox.Kind.BLOCK) || IsInsideTable(parent) || (parent.element != null && (parent.element.Is_("html") || parent.element.Is_("body"))) || cur.MarginTop() > parent.ContentTop() + 0.5f)
				{
					break;
				}
				result = parent.MarginTop();
				cur = parent;
			}
			return result;
		}

		/// <summary>
		/// Scans every span and keeps the last one that starts at or above y (with half a unit of
		/// slack); later entries override earlier ones, and positions above every span give the
		/// any-page name.
		/// </summary>
		private string PageNameAtTop(float y)
		{
			string result = PageRules.AnyPage();
			for (int i = 0; i < pageNameSpans.Size(); i++)
			{
				if ((float)pageNameSpans.Get(i) <= y + 0.5f)
				{
					result = pageNameValues.Get(i);
				}
			}
			return result;
		}

		private static string PageName(ComputedStyle style)
		{
			return PageRules.PageName(style);
		}

		/// <summary>
		/// Tracks page names for breaking, then delegates to WalkBody.
		/// </summary>
		private void Walk(Box b, int depth)
		{
			if (b == null)
			{
				return;
			}
			string savedPendingName = pendingPageName;
			bool savedDirect = directPageName;
			// Only in-flow, non-table blocks reached while the flag is set take part; anchors and
			// any other box switch the flag off for their subtree.
			if (directPageName && b is BlockBox && !b.IsAbsolute() && !b.IsFloating() && !IsInsideTable(b))
			{
				if (b.element == null || !b.element.Is_("a"))
				{
					BlockBox bb = (BlockBox)b;
					string pageName = PageName(b.style);
					// A block without its own page name takes the inherited one.
					string effective = pageName != null ? pageName : pendingPageName;
					if (currentPageName == null)
					{
						pageNameSpans.Add(0f);
						pageNameValues.Add(effective);
					}
					else
					{
						// A change of name opens a new span at the block's chained margin top, and
						// also adds a forced break there when break directives are honoured.
						if (!JString.Equals(effective, currentPageName))
						{
							float span = ChainMarginTop(b);
							if (options.IsHonourBreakDirectives())
							{
								AddForced(new PageBreaker.Opportunity(span), b);
							}
							pageNameSpans.Add(span);
							pageNameValues.Add(effective);
						}
					}
					currentPageName = effective;
					pendingPageName = effective;
					// Descendants keep naming pages only through BLOCK or LIST_ITEM boxes whose
					// children are blocks, not lines.
					this.directPageName = (bb.kind == BlockBox.Kind.BLOCK || bb.kind == BlockBox.Kind.LIST_ITEM) && !bb.inlineChildren;
				}
				else
				{
					this.directPageName = false;
				}
			}
			else
			{
				this.directPageName = false;
			}
			// The finally block restores the parent's inherited name and flag, even if a child
			// throws, so the next sibling sees the same state as this box.
			try
			{
				WalkBody(b, depth);
			}
			finally
			{
				pendingPageName = savedPendingName;
				directPageName = savedDirect;
			}
		}

		private void WalkBody(Box b, int depth)
		{
			// The depth cap of 300 bounds the recursion on very deep trees.
			if (depth > 300 || b == null)
			{
				return;
			}
			if (b.element != null)
			{
				// A box for a table, tbody, thead or tfoot element ends the walk here: nothing
				// under it is collected.
				if (b.element.Is_("table") || b.element.Is_("tbody") || b.element.Is_("thead") || b.element.Is_("tfoot"))
				{
					return;
				}
			}
			ComputedStyle style = b.style;
			bool isAnchor = b.element != null && b.element.Is_("a");
			bool genericBlock = !(b is TextBox);
			if (options.IsHonourBreakDirectives())
			{
				if (isAnchor)
				{
					// Every anchor reached here becomes a forced opportunity at its margin top,
					// carrying its element and the directive parsed from it. AppliesAt and
					// ChangesFormat read that directive later.
					PageBreaker.Opportunity anchorOpp = new PageBreaker.Opportunity(b.MarginTop());
					anchorOpp.source = b.element;
					anchorOpp.directive = Pd4mlExtensions.ParseBreak(b.element);
					AddForced(anchorOpp, b);
				}
				else
				{
					if (genericBlock)
					{
						if (style != null && IsForcedBreakKeyword(style.Keyword("page-break-before")) || style != null && IsForcedBreakKeyword(style.Keyword("break-before")))
						{
							// For boxes matched by StartsInsideBox the break goes at the box's
							// margin bottom; otherwise it goes before the whole collapsed stack of
							// blocks, through ChainMarginTop.
							AddForced(new PageBreaker.Opportunity(StartsInsideBox(b) ? b.MarginTop() + b.MarginHeight() : ChainMarginTop(b)), b);
						}
					}
				}
			}
			CollectInk(b);
			bool forbidden = BreaksInsideForbidden(b);
			// Single-row table cells are not added on their own; their row already decides whether
			// it may be split.
			bool singleRowCell = b is BlockBox && ((BlockBox)b).kind == BlockBox.Kind.TABLE_CELL && !(((BlockBox)b).rowSpan > 1);
			if (forbidden && !singleRowCell)
			{
				this.forbidden.Add(new PageBreaker.Forbidden(b.MarginTop(), b.MarginTop() + b.MarginHeight()));
				if (b is BlockBox && ((BlockBox)b).kind == BlockBox.Kind.TABLE_CELL)
				{
					// Forbidden cells that span several rows are also kept here, so endsInTable
					// can tell that a break falls inside one.
					tableCellBands.Add(new float[]{ b.MarginTop(), b.MarginTop() + b.MarginHeight() });
				}
			}
			else
			{
				// For a replaced box, forbidden equals "not an image", so this branch catches
				// exactly the image boxes.
				if (!forbidden && b is ReplacedBox && isImage(b))
				{
					this.doNotBreakIn.Add(new PageBreaker.Forbidden(b.MarginTop(), b.MarginTop() + b.MarginHeight()));
				}
			}
			// For a box with bottom border or padding, outside tables and table parts, this
			// forbids a break between its last content and its bottom edge. That keeps the closing
			// band from starting a page alone.
			if (!forbidden && b is BlockBox && (b.border.bottom + b.padding.bottom) > 0 && !IsInsideTable(b))
			{
				BlockBox bb = (BlockBox)b;
				if (bb.kind != BlockBox.Kind.TABLE_ROW && bb.kind != BlockBox.Kind.TABLE_ROW_GROUP && bb.kind != BlockBox.Kind.TABLE_CELL && bb.style != null)
				{
					float contentBottom = bb.ContentBottom();
					// With a definite height or min-height the band starts at the content bottom;
					// otherwise it starts at the last line or child. Example: last line bottom
					// 480, padding 10 and border 2 below a content bottom of 500 give the range
					// 479.95 to 512.
					float footerTop = ComputedStyle.IsDefinite(bb.style.Get("min-height")) || ComputedStyle.IsDefinite(bb.style.Get("height")) ? contentBottom : JMath.Min(contentBottom, lastContentBandBottom(bb));
					// Starting 0.05 above the band puts an opportunity at exactly that bottom
					// strictly inside the range, so it is filtered out.
					this.forbidden.Add(new PageBreaker.Forbidden(footerTop - 0.05f, contentBottom + bb.padding.bottom + bb.border.bottom));
				}
			}
			if (b is BlockBox && ((BlockBox)b).legend != null && !IsInsideTable(b))
			{
				BlockBox fs = (BlockBox)b;
				// The kept group runs from the higher of the box's top border and its legend down
				// to the bottom of its first content band, so the legend never ends a page alone.
				float keepTop = JMath.Min(fs.BorderTop(), fs.legend.MarginTop());
				float firstLegendKeep = firstContentBandBottom(fs);
				if (firstLegendKeep > keepTop)
				{
					this.forbidden.Add(new PageBreaker.Forbidden(keepTop - 0.05f, firstLegendKeep));
				}
			}
			if (b is BlockBox)
			{
				BlockBox box = (BlockBox)b;
				if (box.kind == BlockBox.Kind.TABLE)
				{
					registerTableSpan(box);
				}
				if (box.kind == BlockBox.Kind.TABLE_ROW)
				{
					rowEdges.Add(box.MarginTop());
					rowEdges.Add(box.MarginTop() + box.MarginHeight());
				}
				if (box.inlineChildren)
				{
					// Each line is its own forbidden range with an allowed break at its bottom; a
					// break therefore falls between lines, never through one.
					for (int i = 0; i < box.lines.Size(); i++)
					{
						LineBox lb = box.lines.Get(i);
						this.forbidden.Add(new PageBreaker.Forbidden(lb.y, lb.Bottom()));
						this.opportunities.Add(new PageBreaker.Opportunity(lb.Bottom()));
						this.inlineExtents.Add(new float[]{ lb.y, lb.Bottom() });
					}
					// a block may end with blank content after its last inline line (an empty final
					// paragraph, or trailing margin in a box) - that position still has to be reachable
					float lastLineBottom = box.lines.IsEmpty() ? box.MarginTop() : box.lines.Get(box.lines.Size() - 1).Bottom();
					// Half a unit of slack keeps rounding noise from adding a duplicate break at
					// the last line.
					if (box.ContentBottom() > lastLineBottom + 0.5f)
					{
						this.opportunities.Add(new PageBreaker.Opportunity(box.ContentBottom()));
					}
				}
				else
				{
					List<Box> children = box.children;
					for (int i = 0; i < children.Size(); i++)
					{
						Box child = children.Get(i);
						// Floating and absolute children are outside the flow, so their tops are
						// not break points for this block.
						if (child.IsAbsolute() || child.IsFloating())
						{
							continue;
						}
						this.opportunities.Add(new PageBreaker.Opportunity(child.MarginTop()));
					}
					// a block may end with blank content after its last block child - that end
					// position still has to be reachable
					if (!children.IsEmpty())
					{
						this.opportunities.Add(new PageBreaker.Opportunity(box.ContentBottom()));
					}
				}
				// Column fragment breaks are stored relative to the box's y and are shifted to
				// document positions here.
				if (box.columnFragmentBreaks != null)
				{
					foreach (float breakY in box.columnFragmentBreaks)
					{
						this.opportunities.Add(new PageBreaker.Opportunity(box.y + breakY));
					}
				}
			}
			List<Box> subs = b.GetChildren();
			for (int i = 0; i < subs.Size(); i++)
			{
				Box kid = subs.Get(i);
				if (kid.IsAbsolute())
				{
					// Absolute children carry ink unless their own style is absolute or fixed
					// positioning.
					if (kid.MarginHeight() > 0.5f && !isAbsolute(kid))
					{
						this.inkPages.Add(new PageBreaker.Forbidden(kid.MarginTop(), kid.MarginTop() + kid.MarginHeight()));
					}
					// An absolute child is walked only when its content escapes below its own box
					// by more than half a unit and its overflow is one of the listed values or it
					// has no style; otherwise its subtree is skipped.
					if ((kid.style == null || kid.style.IsAny("overflow", new string[]{ "hidden", "" })) && escapedInkBottom(kid, 0) > kid.MarginTop() + kid.MarginHeight() + 0.5f)
					{
						Walk(kid, depth + 1);
					}
				}
				else
				{
					Walk(kid, depth + 1);
				}
			}
			// Runs after the children are walked; it reads only geometry and adds positions only
			// to the allowed list.
			AddOutOfFlowGapOpportunities(b);
			if (options.IsHonourBreakDirectives() && genericBlock && style != null && !isAnchor)
			{
				if (IsForcedBreakKeyword(style.Keyword("page-break-after")) || IsForcedBreakKeyword(style.Keyword("break-after")))
				{
					// A break-after sits at the margin bottom. A floating origin and its border
					// bottom are recorded so Paginate can push the break below text lines that
					// still run beside the float.
					PageBreaker.Opportunity afterOpp = new PageBreaker.Opportunity(b.MarginTop() + b.MarginHeight());
					afterOpp.floatBottom = b.IsFloating();
					afterOpp.borderBottom = b.BorderTop() + b.BorderHeight();
					AddForced(afterOpp, b);
				}
			}
		}

		/// <summary>
		/// Lowest ink of a box and its descendants, including content that escapes the box;
		/// an absolutely or fixed positioned box contributes only its descendants.
		/// </summary>
		private static float escapedInkBottom(Box b, int depth)
		{
			// A box with absolute or fixed positioning starts at negative infinity, so only its
			// descendants set the result; the recursion stops at depth 64 or at a non-block box.
			float bottom = isAbsolute(b) ? float.NegativeInfinity : b.MarginTop() + b.MarginHeight();
			if (depth > 64 || !(b is BlockBox))
			{
				return bottom;
			}
			BlockBox bb = (BlockBox)b;
			if (bb.inlineChildren)
			{
				for (int i = 0; i < bb.lines.Size(); i++)
				{
					bottom = JMath.Max(bottom, bb.lines.Get(i).Bottom());
				}
			}
			for (int i = 0; i < bb.children.Size(); i++)
			{
				bottom = JMath.Max(bottom, escapedInkBottom(bb.children.Get(i), depth + 1));
			}
			return bottom;
		}

		private static bool isAbsolute(Box b)
		{
			return b.style != null && b.style.IsAny("position", new string[]{ "absolute", "fixed" });
		}

		/// <summary>
		/// For a block whose only in-flow content is out-of-flow children, offers the gaps
		/// between their ink bands as break opportunities.
		/// </summary>
		private void AddOutOfFlowGapOpportunities(Box b)
		{
			// Applies only to in-flow blocks, and only when collectOutOfFlowBands finds at least
			// two ink bands.
			if (!(b is BlockBox) || b.IsAbsolute())
			{
				return;
			}
			List<float[]> bands = new ArrayList<float[]>();
			if (!collectOutOfFlowBands(b, bands, 0) || bands.Size() < 2)
			{
				return;
			}
			Collections.Sort(bands, new PageBreaker.Anon_Comparator_2(this));
			float top = b.MarginTop();
			float bottom = b.MarginTop() + b.MarginHeight();
			foreach (float[] band in bands)
			{
				bottom = JMath.Max(bottom, band[1]);
			}
			// reach is the lowest bottom seen so far. A band starting at or below reach minus the
			// tolerance opens a gap, and both edges of the gap become breaks. Example: bands 0–100
			// and 150–200 in a box 0–300 add breaks at 100 and 150; bands 0–100 and 99–180 add
			// only 100.
			float reach = bands.Get(0)[1];
			for (int i = 1; i < bands.Size(); i++)
			{
				float[] band = bands.Get(i);
				if (band[0] >= reach - columnNeighborTolerance)
				{
					// Positions at or outside the box's own top and its extended bottom are not
					// added.
					if (reach > top && reach < bottom)
					{
						this.opportunities.Add(new PageBreaker.Opportunity(reach));
					}
					if (band[0] > reach + 0.5f && band[0] < bottom)
					{
						this.opportunities.Add(new PageBreaker.Opportunity(band[0]));
					}
				}
				reach = JMath.Max(reach, band[1]);
			}
		}

		private static bool collectOutOfFlowBands(Box b, List<float[]> bands, int depth)
		{
			// False as soon as any in-flow child is taller than half a unit; true only if at least
			// one absolute child was found.
			bool found = false;
			foreach (Box child in b.GetChildren())
			{
				if (child.IsAbsolute())
				{
					found = true;
					collectInkBands(child, bands, depth + 1);
				}
				else
				{
					if (child.MarginHeight() > 0.5f)
					{
						return false;
					}
				}
			}
			return found;
		}

		private static bool isMarkerElement(Box b)
		{
			// Boxes matched here are left out of the ink bands in collectInkBands.
			if (b.element == null || !JString.Equals(b.element.GetTagName(), "<unreadable>"))
			{
				return false;
			}
			string text = b.element.GetTextContent();
			return text != null && JString.IndexOf(text, "<unreadable>") < 0;
		}

		private static bool isBlankLine(LineBox line)
		{
			// A line is blank when each fragment that is not a static-position marker is text that
			// trims to nothing.
			foreach (InlineFragment f in line.fragments)
			{
				if (!f.staticPositionMarker)
				{
					if (!f.IsText() || f.text != null && JString.Length(JString.Trim(f.text)) > 0)
					{
						return false;
					}
				}
			}
			return true;
		}

		private static void collectInkBands(Box b, List<float[]> bands, int depth)
		{
			// A replaced box adds its own band when it has height and is not matched by
			// isMarkerElement, and its children are not visited.
			if (b is ReplacedBox)
			{
				if (b.MarginHeight() > 0f && !isMarkerElement(b))
				{
					bands.Add(new float[]{ b.MarginTop(), b.MarginTop() + b.MarginHeight() });
				}
				return;
			}
			// Past depth 64 the whole box stands in as a single band, which bounds the recursion.
			if (depth > 64)
			{
				bands.Add(new float[]{ b.MarginTop(), b.MarginTop() + b.MarginHeight() });
				return;
			}
			if (b is BlockBox && ((BlockBox)b).inlineChildren)
			{
				foreach (LineBox line in ((BlockBox)b).lines)
				{
					// Lines no taller than half a unit, and blank lines, add no band.
					if (line.Bottom() > line.y + 0.5f && !isBlankLine(line))
					{
						bands.Add(new float[]{ line.y, line.Bottom() });
					}
				}
			}
			foreach (Box child in b.GetChildren())
			{
				if (!(child is TextBox))
				{
					collectInkBands(child, bands, depth + 1);
				}
			}
		}

		/// <summary>
		/// Bottom of a box's last content band - its last line's bottom for an inline-content
		/// box, else the lowest border bottom of its in-flow children.
		/// </summary>
		private static float lastContentBandBottom(BlockBox bo)
		{
			// An inline box with no lines gives its content top.
			if (bo.inlineChildren)
			{
				if (!bo.lines.IsEmpty())
				{
					return bo.lines.Get(bo.lines.Size() - 1).Bottom();
				}
				return bo.ContentTop();
			}
			// Uses border bottoms of in-flow children; with none, falls back to the content top.
			float bottom = float.MinValue;
			foreach (Box child in bo.GetChildren())
			{
				if (!child.IsAbsolute() && !child.IsFloating())
				{
					bottom = JMath.Max(bottom, child.BorderTop() + child.BorderHeight());
				}
			}
			if (bottom != float.MinValue)
			{
				return bottom;
			}
			return bo.ContentTop();
		}

		/// <summary>
		/// Bottom of a box's top content band - its first block child's border bottom, or
		/// its first line's bottom for an inline-content box. Nested blocks with content
		/// are entered.
		/// </summary>
		private static float firstContentBandBottom(BlockBox bo)
		{
			// Only the first in-flow, non-text child counts; the method descends into it only if
			// it is a block with lines or children.
			if (bo.inlineChildren)
			{
				return !bo.lines.IsEmpty() ? bo.lines.Get(0).Bottom() : bo.ContentTop();
			}
			foreach (Box child in bo.GetChildren())
			{
				if (child.IsAbsolute() || child.IsFloating() || (child is TextBox))
				{
					continue;
				}
				if ((child is BlockBox) && (((BlockBox)child).inlineChildren || !((BlockBox)child).GetChildren().IsEmpty()))
				{
					return firstContentBandBottom((BlockBox)child);
				}
				return child.BorderTop() + child.BorderHeight();
			}
			return bo.ContentTop();
		}

		/// <summary>True for a box that is, or lies inside, a table structure element.</summary>
		private static bool IsInsideTable(Box b)
		{
			// The check includes the box itself; its element list is wider than the stop list in
			// WalkBody and also covers colgroup, col and tr.
			for (Box cur = b; cur != null; cur = cur.parent)
			{
				if (cur.element != null)
				{
					if (cur.element.Is_("table") || cur.element.Is_("tbody") || cur.element.Is_("colgroup") || cur.element.Is_("col") || cur.element.Is_("tr") || cur.element.Is_("thead") || cur.element.Is_("tfoot"))
					{
						return true;
					}
				}
			}
			return false;
		}

		private void AddForced(PageBreaker.Opportunity o, Box origin)
		{
			// If the origin or any ancestor floats, the break is marked as coming from a float,
			// and ForcedBreaksInsideLines skips it.
			for (Box cur = origin; cur != null; cur = cur.parent)
			{
				if (cur.IsFloating())
				{
					o.fromFloat = true;
					break;
				}
			}
			forced.Add(o);
		}

		private void registerTableSpan(BlockBox table)
		{
			// Tables without header rows register nothing.
			List<BlockBox> headRows = TableLayout.HeaderRows(table);
			if (headRows.IsEmpty())
			{
				return;
			}
			float top = float.MaxValue;
			float bottom = float.MinValue;
			for (int i = 0; i < headRows.Size(); i++)
			{
				BlockBox hr = headRows.Get(i);
				top = JMath.Min(top, hr.MarginTop());
				bottom = JMath.Max(bottom, hr.MarginTop() + hr.MarginHeight());
			}
			PageBreaker.TableSpan span = new PageBreaker.TableSpan();
			// The span ends at the table's margin bottom; RepeatingHeaderAt compares positions
			// against that bottom and the header bottom.
			span.bottom = table.MarginTop() + table.MarginHeight();
			span.headerTop = top;
			span.headerBottom = bottom;
			tableSpans.Add(span);
			// the header rows stay together with the first body row: no break inside that group
			List<BlockBox> rows = TableLayout.AllRows(table);
			for (int i = 0; i < rows.Size(); i++)
			{
				BlockBox row = rows.Get(i);
				if (!headRows.Contains(row))
				{
					// The first row that is not a header sets the end of the kept group.
					forbidden.Add(new PageBreaker.Forbidden(top, row.MarginTop() + row.MarginHeight()));
					break;
				}
			}
		}

		/// <summary>Records the bands of the box that carry visible ink.</summary>
		private void CollectInk(Box b)
		{
			if (b is ReplacedBox)
			{
				// A replaced box always counts as ink over its whole border box.
				inkPages.Add(new PageBreaker.Forbidden(b.BorderTop(), b.BorderTop() + b.BorderHeight()));
				return;
			}
			ComputedStyle style = b.style;
			bool rootElement = b.element != null && (b.element.Is_("body") || b.element.Is_("html"));
			// Body and html are skipped so their full-page styling does not make every page look
			// inked.
			if (style != null && !rootElement)
			{
				Color background = style.Color("<unreadable>");
				// Other boxes count when they have any border, a style color with non-zero alpha,
				// or a style keyword other than the compared value, and only when their border box
				// has both height and width.
				if ((b.border.top > 0f || b.border.bottom > 0f || b.border.left > 0f || b.border.right > 0f || background != null && background.GetAlpha() > 0 || !JString.Equals("<unreadable>", style.Keyword("<unreadable>"))) && b.BorderHeight() > 0f && b.BorderWidth() > 0f)
				{
					inkPages.Add(new PageBreaker.Forbidden(b.BorderTop(), b.BorderTop() + b.BorderHeight()));
				}
			}
			if (b is BlockBox && ((BlockBox)b).inlineChildren)
			{
				List<LineBox> lines = ((BlockBox)b).lines;
				for (int i = 0; i < lines.Size(); i++)
				{
					LineBox line = lines.Get(i);
					for (int j = 0; j < line.fragments.Size(); j++)
					{
						InlineFragment f = line.fragments.Get(j);
						if (f.staticPositionMarker)
						{
							continue;
						}
						// One fragment with non-blank text, or a non-text fragment with size,
						// makes the whole line ink; the break stops further checks on that line.
						if (f.IsText() ? !JString.IsEmpty(JString.Trim(f.text)) : f.width > 0f && f.height > 0f)
						{
							inkPages.Add(new PageBreaker.Forbidden(line.y, line.Bottom()));
							break;
						}
					}
				}
			}
		}

		/// <summary>Drops trailing pages that carry no ink, keeping at least one page.</summary>
		public virtual List<Page> TrimTrailingBlankPages(List<Page> pages)
		{
			return TrimTrailingBlankPages(pages, 1);
		}

		/// <summary>Drops trailing pages that carry no ink, keeping at least <paramref name="floor"/> pages.</summary>
		public virtual List<Page> TrimTrailingBlankPages(List<Page> pages, int floor)
		{
			if (pages == null || pages.Size() <= 1)
			{
				return pages;
			}
			// At least one page is always kept.
			int minimum = JMath.Max(1, floor);
			int count = pages.Size();
			int lastInked = lastInkedPage(pages);
			for (; count > minimum; count--)
			{
				Page page = pages.Get(count - 1);
				// A page that holds footnotes or an endnote slice stops the trimming, even if it
				// has no flow ink.
				if (!page.GetFootnotes().IsEmpty() || page.GetEndnoteSliceHeight() > 0f)
				{
					break;
				}
				// When the pages are in layout order, the precomputed last inked index decides;
				// otherwise (-2) each page's range is tested directly. Example: five pages with
				// ink last on index 2 trim to three pages. With -1 (no ink at all) trimming goes
				// down to the minimum.
				if (lastInked >= -1 ? count - 1 <= lastInked : hasInk(page.GetContentTop(), page.GetContentBottom()))
				{
					break;
				}
			}
			if (count != pages.Size())
			{
				// A new list is returned only when something was dropped; otherwise the caller's
				// list comes back unchanged.
				return new ArrayList<Page>(pages.SubList(0, count));
			}
			return pages;
		}

		/// <returns>the index of the last page touched by ink, -1 for none, -2 when the pages are not in layout order</returns>
		private int lastInkedPage(List<Page> pages)
		{
			int n = pages.Size();
			// Both content tops and content bottoms must never decrease from one page to the next,
			// or the binary search below is invalid.
			for (int i = 1; i < n; i++)
			{
				Page prev = pages.Get(i - 1);
				Page cur = pages.Get(i);
				if (cur.GetContentTop() < prev.GetContentTop() || cur.GetContentBottom() < prev.GetContentBottom())
				{
					return -2;
				}
			}
			int last = -1;
			for (int i = 0; i < inkPages.Size(); i++)
			{
				PageBreaker.Forbidden ink = inkPages.Get(i);
				int lo = 0;
				int hi = n - 1;
				int found = -1;
				// Finds the last page whose content top lies more than half a unit above the
				// band's bottom; that page counts only if the band also starts above its content
				// bottom.
				while (lo <= hi)
				{
					int mid = (lo + hi) >>> 1;
					if (ink.bottom > pages.Get(mid).GetContentTop() + 0.5f)
					{
						found = mid;
						lo = mid + 1;
					}
					else
					{
						hi = mid - 1;
					}
				}
				if (found > last && ink.top < pages.Get(found).GetContentBottom() - 0.5f)
				{
					last = found;
				}
			}
			return last;
		}

		/// <summary>True if any ink band overlaps the given layout range.</summary>
		public virtual bool HasInkBetween(float top, float bottom)
		{
			return hasInk(top, bottom);
		}

		private bool hasInk(float top, float bottom)
		{
			for (int i = 0; i < inkPages.Size(); i++)
			{
				PageBreaker.Forbidden ink = inkPages.Get(i);
				// Overlap needs more than half a unit on both sides, so a band that only touches
				// the range does not count.
				if (ink.top < bottom - 0.5f && ink.bottom > top + 0.5f)
				{
					return true;
				}
			}
			return false;
		}

		private bool BreaksInsideForbidden(Box b)
		{
			// A replaced box that is not an image can never be split.
			if (b is ReplacedBox)
			{
				return !isImage(b);
			}
			ComputedStyle style = b.style;
			if (style != null && options.IsHonourBreakDirectives())
			{
				string pageBreakInside = style.Keyword("<unreadable>");
				string breakInside = style.Keyword("<unreadable>");
				// Style keywords equal to the compared values forbid a split only while break
				// directives are honoured.
				if (JString.Equals(pageBreakInside, "<unreadable>") || JString.Equals(breakInside, "<unreadable>") || JString.Equals(breakInside, "<unreadable>"))
				{
					return true;
				}
			}
			if (b is BlockBox)
			{
				BlockBox box = (BlockBox)b;
				float pageHeight = options.GetDefaultSize().GetContentHeight();
				// A table row without a nested table is kept whole if it is no taller than half
				// the default content height, or if it holds an image taller than a quarter of it.
				// Example: with a height of 1000, a 450 row or a 600 row holding a 300 image are
				// kept whole; a 600 row without one may split.
				return box.kind == BlockBox.Kind.TABLE_ROW && !containsNestedTable(box) && (box.MarginHeight() <= pageHeight / 2f || hasTallImage(box, pageHeight / 4f));
			}
			return false;
		}

		private static bool hasTallImage(Box b, float minHeight)
		{
			if (b is ReplacedBox)
			{
				return isImage(b) && b.MarginHeight() > minHeight;
			}
			foreach (Box child in b.GetChildren())
			{
				if (hasTallImage(child, minHeight))
				{
					return true;
				}
			}
			if (b is BlockBox)
			{
				foreach (LineBox line in ((BlockBox)b).lines)
				{
					foreach (InlineFragment f in line.fragments)
					{
						// Images inside line fragments are checked as well as child boxes.
						if (f.box is ReplacedBox && hasTallImage(f.box, minHeight))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		private static bool containsNestedTable(BlockBox box)
		{
			// A row's direct children are its cells, so tables are looked for only below them.
			foreach (Box child in box.children)
			{
				if (child is BlockBox && hasTableDescendant((BlockBox)child))
				{
					return true;
				}
			}
			return false;
		}

		private static bool hasTableDescendant(BlockBox box)
		{
			foreach (Box child in box.children)
			{
				if (child is BlockBox)
				{
					BlockBox childBox = (BlockBox)child;
					if (childBox.kind == BlockBox.Kind.TABLE || hasTableDescendant(childBox))
					{
						return true;
					}
				}
			}
			return false;
		}

		private static bool isImage(Box b)
		{
			return b.element != null && b.element.Is_("<unreadable>");
		}

		private static bool IsForcedBreakKeyword(string keyword)
		{
			return JString.Equals(keyword, "<unreadable>") || JString.Equals(keyword, "<unreadable>") || JString.Equals(keyword, "<unreadable>") || JString.Equals(keyword, "<unreadable>");
		}

		/// <summary>Paginates the collected document from its top, using the default page size.</summary>
		public virtual List<Page> Paginate(float documentHeight)
		{
			// Default run: index 0, page number 1, default size, segment 0.
			return Paginate(documentHeight, 0, 1, options.GetDefaultSize(), 0);
		}

		/// <summary>Paginates the collected document, starting at the given page index, page number, size and segment.</summary>
		public virtual List<Page> Paginate(float documentHeight, int startIndex, int startNumber, PageSize startSize, int segment)
		{
			List<Page> pages = new ArrayList<Page>();
			float y = 0f;
			int index = startIndex;
			int number = startNumber;
			int column = 0;
			PageSize size = PageSizeAt(index, startSize);
			PageSize rolling = startSize;
			int guard = 0;
			bool resumeAtBoundary = false;
			float lastEmptyPageTop = float.NegativeInfinity;
			// The floor is reset so a moved forced break from an earlier run does not hide breaks
			// in this one.
			forcedBreakFloor = float.MinValue;
			// The loop ends at the document end, at the page cap, or after twice the cap in
			// iterations. The guard also counts the passes that only skip a leading break and add
			// no page.
			while (y < documentHeight - 0.5f && pages.Size() < options.GetMaxPages() && guard++ < options.GetMaxPages() * 2)
			{
				// The name must be set before PageSizeAt, because PageBox reads it.
				activePageName = PageNameAtTop(y);
				size = PageSizeAt(index, rolling);
				// The header is not repeated on a page that continues from a clean boundary (see
				// nextResume below).
				PageBreaker.TableSpan header = resumeAtBoundary ? null : RepeatingHeaderAt(y);
				float headerHeight = 0f;
				if (header != null)
				{
					headerHeight = header.headerBottom - header.headerTop;
					// A header as tall as the whole content area is dropped; otherwise the page's
					// top margin grows by the header height.
					if (headerHeight >= size.GetContentHeight())
					{
						header = null;
					}
					else
					{
						size = size.WithMargins(size.GetMarginTop() + headerHeight, size.GetMarginRight(), size.GetMarginBottom(), size.GetMarginLeft());
					}
				}
				// Applies to the first page of a run that starts at index 0 in segment 0, or of
				// any later segment.
				if (pages.IsEmpty() && (startIndex == 0 && segment == 0 || segment > 0))
				{
					// a forced break before any ink only moves the start of the first page
					PageBreaker.Opportunity leading = NextForced(y, y + size.GetContentHeight());
					// Only an applicable break with no ink between the page top and itself
					// qualifies. It moves y, applies its format and counter, and then restarts the
					// loop without adding a page.
					if (leading != null && leading.y < documentHeight - 0.5f && AppliesAt(leading, y + size.GetContentHeight()) && !hasInk(y, leading.y))
					{
						y = leading.y;
						if (leading.directive != null)
						{
							rolling = ApplyDirective(leading.directive, rolling);
							if (leading.directive.pageCounter >= 0)
							{
								number = leading.directive.pageCounter;
							}
						}
						continue;
					}
				}
				if (headerResolver != null || footerResolver != null)
				{
					size = WithPageMarkup(size, number, y);
				}
				List<Pd4mlExtensions.Note> notes = Collections.EmptyList<Pd4mlExtensions.Note>();
				float notesHeight = 0f;
				if (footnoteResolver != null)
				{
					float pageBottom = y + size.GetContentHeight();
					PageBreaker.Opportunity next = NextForced(y, pageBottom);
					float noteBottom = pageBottom;
					// The footnote range ends early at an applicable forced break that lies below
					// the page top.
					if (next != null && AppliesAt(next, pageBottom) && next.y > y + 0.5f)
					{
						noteBottom = next.y;
					}
					FootnoteResolver.Result noteResult = footnoteResolver.ForPage(y, noteBottom, size.GetContentHeight(), footnoteExtensionWidth);
					notes = noteResult.GetNotes();
					notesHeight = noteResult.GetHeight();
					if (notesHeight > 0f)
					{
						// The footnote height, scaled by the stretch ratio, is reserved in the
						// bottom margin, or in the left margin when a directive rotated the page.
						size = size.IsRotatedByDirective() ? size.WithMargins(size.GetMarginTop(), size.GetMarginRight(), size.GetMarginBottom(), size.GetMarginLeft() + notesHeight * stretchRatio) : size.WithMargins(size.GetMarginTop(), size.GetMarginRight(), size.GetMarginBottom() + notesHeight * stretchRatio, size.GetMarginLeft());
					}
				}
				float endnoteHeight = 0f;
				if (endnoteBands != null)
				{
					// An endnote band is found by the page number, not the page index, so counter
					// resets change which band applies.
					float? band = endnoteBands.Get(number);
					if (band.HasValue && band.Value > 0f)
					{
						endnoteHeight = band.Value;
						size = size.IsRotatedByDirective() ? size.WithMargins(size.GetMarginTop(), size.GetMarginRight(), size.GetMarginBottom(), size.GetMarginLeft() + endnoteHeight * stretchRatio) : size.WithMargins(size.GetMarginTop(), size.GetMarginRight(), size.GetMarginBottom() + endnoteHeight * stretchRatio, size.GetMarginLeft());
					}
				}
				float limit = y + size.GetContentHeight();
				PageBreaker.Opportunity breakAt = null;
				bool emptyPage = false;
				float end;
				PageBreaker.Opportunity forcedBreak = NextForced(y, limit);
				// Conditional breaks that do not apply at this page bottom are skipped; the search
				// continues after each one.
				while (forcedBreak != null && !AppliesAt(forcedBreak, limit))
				{
					forcedBreak = NextForced(forcedBreak.y, limit);
				}
				if (forcedBreak != null)
				{
					end = forcedBreak.y;
					breakAt = forcedBreak;
					float lineTop = lineTopContaining(end);
					// For a float's break-after, when the line at the break starts above the
					// float's border bottom, the page may extend to the bottom of the chain of
					// overlapping lines, as long as that still fits the limit.
					float floatEnd = forcedBreak.floatBottom && lineTop < forcedBreak.borderBottom - 0.5f ? lineBottomContaining(end) : -1f;
					if (lineTop > y + 0.5f && floatEnd > end && floatEnd <= limit + 0.01f)
					{
						end = floatEnd;
					}
					else
					{
						if (lineTop > y + 0.5f)
						{
							// a forced break inside a line moves to the line top; the break itself is used up
							forcedBreakFloor = JMath.Max(forcedBreakFloor, end);
							end = lineTop;
						}
					}
					if (end <= y + 0.5f)
					{
						// A break at or above the page top collapses to y; the progress check
						// further down then fills the page.
						end = y;
					}
				}
				else
				{
					// The rest of the document fits, so the page simply ends at the document end.
					if (limit >= documentHeight)
					{
						end = documentHeight;
					}
					else
					{
						// Only forbidden ranges shorter than the taller of this page and the next
						// are respected; a range that fits neither page may be cut.
						float span = JMath.Max(size.GetContentHeight(), PageSizeAt(index + 1, rolling).GetContentHeight());
						// The last allowed position outside the merged forbidden ranges, in (y,
						// limit]; it returns y when there is none.
						end = lastOpportunityIn(opportunitiesOutside(span), y, limit);
						if (end <= y + 0.5f)
						{
							PageBreaker.Forbidden band = containingForbidden(limit, span);
							if (band == null)
							{
								// With no allowed position and the limit outside every forbidden
								// range, the page is filled to the limit.
								end = limit;
							}
							else
							{
								if (band.top > y + 0.5f)
								{
									// A forbidden range that starts below the page top is pushed
									// whole to the next page.
									end = band.top;
								}
								else
								{
									// When the page top is already inside the range, an empty page
									// is emitted if the next page is taller and could hold it.
									// This happens only when there is no repeated header and no
									// empty page was already emitted at this same top; otherwise
									// the range is cut at the limit.
									if (header == null && !(y <= lastEmptyPageTop + 0.5f) && NextPageContentHeight(index, number, y, rolling) > size.GetContentHeight() + 0.5f)
									{
										end = y;
										emptyPage = true;
										lastEmptyPageTop = y;
									}
									else
									{
										end = limit;
									}
								}
							}
						}
						else
						{
							// If a raw forbidden range starting within 2 units of the chosen break
							// is taller than the span, it will not fit any page anyway, so the
							// page is filled instead.
							if (end < limit - 0.5f && covers(end, span))
							{
								end = limit;
							}
							else
							{
								// An image that starts at or above the break and runs past the
								// limit leads to filling the page rather than leaving a gap above
								// it.
								if (end < limit - 0.5f && containsForbidden(doNotBreakIn, end, limit))
								{
									end = limit;
								}
								else
								{
									// When the limit is not inside a forbidden range and no ink
									// band starts between the break and the limit, the page is
									// filled to the limit.
									if (end < limit - 0.5f && containingForbidden(limit, span) == null && !inkStartsIn(end, limit))
									{
										end = limit;
									}
								}
							}
						}
					}
				}
				// Each non-empty page advances by a full content height or to the document end, so
				// the loop always makes progress.
				if (!emptyPage && end <= y + 0.5f && end < documentHeight)
				{
					end = JMath.Min(documentHeight, y + size.GetContentHeight());
				}
				// An unforced break that lands inside a line, but not inside an image, moves up to
				// the last table row edge at or before it (with 2 units of slack), provided that
				// edge lies below the page top.
				if (!emptyPage && breakAt == null && end < documentHeight - 0.5f && insideLine(end) && !insideImage(end))
				{
					float rowTop = nextFontTopOnRow(y, end);
					if (!JFloat.IsNaN(rowTop))
					{
						end = rowTop;
					}
				}
				// The next page repeats a table header only if this break lands on a row edge and
				// not inside a multi-row cell; in every other case the header is skipped.
				bool nextResume = !emptyPage && (!endsInside(end) || endsInTable(end));
				// The same progress guarantee, checked again after the row-edge adjustment.
				if (!emptyPage && end <= y + 0.5f && end < documentHeight - 0.5f)
				{
					end = JMath.Min(documentHeight, y + size.GetContentHeight());
				}
				// The bottom is capped at the document height, so the last page never reaches past
				// the content.
				Page page = NewPage(index, number, y, JMath.Min(end, documentHeight), size, emptyPage, segment, rolling);
				page.SetPhysicalContentWidth(PhysicalContentWidth(page, rolling));
				if (!notes.IsEmpty())
				{
					page.SetFootnotes(notes, notesHeight);
				}
				if (endnoteHeight > 0f)
				{
					page.SetEndnoteSlice(endnoteBandConsumed, endnoteHeight);
					endnoteBandConsumed += endnoteHeight;
				}
				if (header != null)
				{
					page.SetRepeatedHeader(header.headerTop, headerHeight);
				}
				pages.Add(page);
				index++;
				// Columns apply only while the rolling size equals the run's starting size. The
				// page number advances after the last column, or when the break changes the
				// format.
				bool columned = options.GetColumns() > 1 && SameSize(rolling, startSize);
				if (columned)
				{
					page.SetColumn(column);
				}
				if (!columned || column + 1 >= options.GetColumns() || ChangesFormat(breakAt))
				{
					number++;
					column = 0;
				}
				else
				{
					column++;
				}
				y = end;
				resumeAtBoundary = nextResume;
				if (breakAt != null && breakAt.directive != null)
				{
					// The break's format change and counter reset apply from the next page on.
					rolling = ApplyDirective(breakAt.directive, rolling);
					if (breakAt.directive.pageCounter >= 0)
					{
						number = breakAt.directive.pageCounter;
					}
					string next = breakAt.directive.next;
					if (next != null && y < documentHeight - 0.5f)
					{
						bool nextValueMatches = JString.Equals(next, "<unreadable>");
						// When the parity of the next page number does not match the side named by
						// the directive, a blank page is inserted to bring the next page to that
						// side.
						if ((number % 2 == 0) != nextValueMatches)
						{
							// a blank page brings the next page to the requested side
							PageSize blankSize = StretchedPageSizeAt(index, rolling, true);
							Page blank = NewPage(index, number, y, y, blankSize, true, segment, rolling);
							blank.SetPhysicalContentWidth(PhysicalContentWidth(blank, rolling));
							pages.Add(blank);
							index++;
							number++;
						}
					}
					if (breakAt.source != null && y < documentHeight - 0.5f)
					{
						// other break elements at the same position still apply their format and counter
						int at = forced.IndexOf(breakAt);
						// Other elements at the same position (within half a unit), directly after
						// this one in the sorted list, also apply their format and counter, unless
						// their break is conditional.
						for (int j = at + 1; at >= 0 && j < forced.Size(); j++)
						{
							PageBreaker.Opportunity other = forced.Get(j);
							if (other.y > breakAt.y + 0.5f)
							{
								break;
							}
							if (other.source != null && other.source != breakAt.source && other.directive != null && !(other.directive.ifSpaceBelowLessThan >= 0f))
							{
								rolling = ApplyDirective(other.directive, rolling);
								if (other.directive.pageCounter >= 0)
								{
									number = other.directive.pageCounter;
								}
							}
						}
					}
				}
			}
			// Footnotes still left after the content runs out get note-only pages at the same
			// layout position, one per drained batch, until none remain or the page cap is hit.
			while (footnoteResolver != null && footnoteResolver.HasRemaining() && pages.Size() < options.GetMaxPages())
			{
				PageSize overflowSize = PageSizeAt(index, rolling);
				if (headerResolver != null || footerResolver != null)
				{
					overflowSize = WithPageMarkup(overflowSize, number, y);
				}
				FootnoteResolver.Result overflow = footnoteResolver.DrainOverflow(overflowSize.GetContentHeight(), footnoteExtensionWidth);
				if (overflow.GetNotes().IsEmpty())
				{
					break;
				}
				overflowSize = overflowSize.WithMargins(overflowSize.GetMarginTop(), overflowSize.GetMarginRight(), overflowSize.GetMarginBottom() + overflow.GetHeight(), overflowSize.GetMarginLeft());
				Page notePage = NewPage(index, number, y, y, overflowSize, true, segment, rolling);
				notePage.SetPhysicalContentWidth(PhysicalContentWidth(notePage, rolling));
				notePage.SetFootnotes(overflow.GetNotes(), overflow.GetHeight());
				pages.Add(notePage);
				index++;
				number++;
			}
			// A document with no height, or with a cap of zero, still yields one page that covers
			// the whole document.
			if (pages.IsEmpty())
			{
				activePageName = PageNameAtTop(0f);
				Page only = NewPage(startIndex, startNumber, 0f, JMath.Max(0f, documentHeight), PageSizeAt(startIndex, startSize), false, segment, startSize);
				only.SetPhysicalContentWidth(PhysicalContentWidth(only, startSize));
				pages.Add(only);
			}
			finalRollingSize = rolling;
			return pages;
		}

		private PageBreaker.TableSpan RepeatingHeaderAt(float y)
		{
			// Returns the first registered table whose header lies above y and whose bottom lies
			// below it, with half a unit of slack on each side.
			for (int i = 0; i < tableSpans.Size(); i++)
			{
				PageBreaker.TableSpan span = tableSpans.Get(i);
				if (y > span.headerBottom + 0.5f && y < span.bottom - 0.5f)
				{
					return span;
				}
			}
			return null;
		}

		private PageSize PageBox(int index, PageSize size, bool blank)
		{
			return options.PageBox(index, size, activePageName, blank);
		}

		private float PhysicalContentWidth(Page page, PageSize rolling)
		{
			PageRules rules = options.GetPageRules();
			// With page rules present, the page box's own width wins over the rolling size.
			if (rules != null && !rules.IsEmpty())
			{
				return page.GetPageBox().GetContentWidth();
			}
			return rolling.GetContentWidth();
		}

		/// <summary>
		/// Callers must set activePageName first; it names the page and chooses its page box.
		/// </summary>
		private Page NewPage(int index, int number, float top, float bottom, PageSize size, bool blank, int segment, PageSize rolling)
		{
			Page page = new Page(index, number, top, bottom, size, blank, segment);
			page.SetPageName(activePageName);
			page.SetPageBox(PageBox(index, rolling, blank));
			return page;
		}

		private PageSize PageSizeAt(int index, PageSize rolling)
		{
			return StretchedPageSizeAt(index, rolling, false);
		}

		private PageSize StretchedPageSizeAt(int index, PageSize rolling, bool blank)
		{
			PageSize size = PageBox(index, rolling, blank);
			// Example: a content height of 1000 with a ratio of 0.8 adds 200 to the bottom margin,
			// leaving 800; a ratio of 1.25 makes the content 1250 tall.
			if (stretchRatio < 1f)
			{
				float extra = size.GetContentHeight() * (1f - stretchRatio);
				size = size.WithMargins(size.GetMarginTop(), size.GetMarginRight(), size.GetMarginBottom() + extra, size.GetMarginLeft());
			}
			else
			{
				if (stretchRatio > 1f)
				{
					size = size.WithContentHeight(size.GetContentHeight() * stretchRatio);
				}
			}
			return size;
		}

		private float NextPageContentHeight(int index, int number, float y, PageSize rolling)
		{
			PageSize next = PageSizeAt(index + 1, rolling);
			if (headerResolver != null || footerResolver != null)
			{
				// The header and footer are resolved for the next page number, since their heights
				// can differ from page to page.
				next = WithPageMarkup(next, number + 1, y);
			}
			return next.GetContentHeight();
		}

		private PageSize WithPageMarkup(PageSize size, int number, float y)
		{
			float headerHeight = 0f;
			float footerHeight = 0f;
			if (headerResolver != null)
			{
				Pd4mlExtensions.PageArea area = headerResolver.Resolve(number, maxPage, y);
				if (area != null)
				{
					headerHeight = headerResolver.HeightOf(area, contentWidth);
				}
			}
			if (footerResolver != null)
			{
				Pd4mlExtensions.PageArea area = footerResolver.Resolve(number, maxPage, y);
				if (area != null)
				{
					footerHeight = footerResolver.HeightOf(area, contentWidth);
				}
			}
			if (headerHeight <= 0f && footerHeight <= 0f)
			{
				return size;
			}
			// On a page rotated by a directive, the header takes the right margin and the footer
			// the left, both scaled by the stretch ratio.
			if (!size.IsRotatedByDirective())
			{
				return size.WithMargins(size.GetMarginTop() + headerHeight * stretchRatio, size.GetMarginRight(), size.GetMarginBottom() + footerHeight * stretchRatio, size.GetMarginLeft());
			}
			return size.WithMargins(size.GetMarginTop(), size.GetMarginRight() + headerHeight * stretchRatio, size.GetMarginBottom(), size.GetMarginLeft() + footerHeight * stretchRatio);
		}

		private PageSize ApplyDirective(Pd4mlExtensions.PageBreak directive, PageSize current)
		{
			// A reset goes back to the default size and ignores every other field.
			if (directive.resetPageFormat)
			{
				return options.GetDefaultSize();
			}
			PageSize result = current;
			// A new size needs both width and height; they are given in points and converted with
			// the pixels-per-point scale, which also clears the rotated flag.
			bool sized = directive.pageWidth > 0f && directive.pageHeight > 0f;
			if (sized)
			{
				float scale = options.GetPixelsPerPoint();
				result = current.WithSize(directive.pageWidth * scale, directive.pageHeight * scale);
				result = result.WithRotatedByDirective(false);
			}
			// Orientation is honoured only together with an explicit size, and the result turns
			// only when it does not already match.
			if (sized && directive.orientation != null && JString.Equals(directive.orientation, "<unreadable>") != result.IsLandscape())
			{
				result = result.Rotated();
			}
			// A rotate directive turns the result and marks it as rotated, which moves the note,
			// endnote and header bands into the side margins.
			if (directive.rotate)
			{
				result = result.Rotated().WithRotatedByDirective(true);
			}
			return result;
		}

		private static bool SameSize(PageSize a, PageSize b)
		{
			// Sizes count as equal within half a unit in each dimension.
			return JMath.Abs(a.GetWidth() - b.GetWidth()) < 0.5f && JMath.Abs(a.GetHeight() - b.GetHeight()) < 0.5f;
		}

		private static bool ChangesFormat(PageBreaker.Opportunity o)
		{
			if (o == null || o.directive == null)
			{
				return false;
			}
			Pd4mlExtensions.PageBreak directive = o.directive;
			if (directive.rotate || directive.resetPageFormat || directive.pageWidth > 0f || directive.htmlWidth > 0f || directive.htmlWidthReset || directive.pageCounter >= 0)
			{
				return true;
			}
			// The break's source element is preferred, and the directive's element is the fallback
			// for the attribute check.
			Element element = o.source != null ? o.source : directive.element;
			return element != null && JString.EqualsIgnoreCase("<unreadable>", element.GetAttribute("<unreadable>"));
		}

		private static bool AppliesAt(PageBreaker.Opportunity o, float pageBottom)
		{
			if (o.directive == null || o.directive.ifSpaceBelowLessThan < 0f)
			{
				return true;
			}
			// A conditional break applies only when less than the threshold is left below it.
			// Example: page bottom 1000 and a break at 900 leave 100, which applies with a
			// threshold of 150 but not with one of 80.
			return pageBottom - o.y < o.directive.ifSpaceBelowLessThan;
		}

		/// <summary>Positions of forced breaks (outside floats) that fall inside a line of text.</summary>
		public virtual float[] ForcedBreaksInsideLines()
		{
			List<float?> breaks = new ArrayList<float?>(0);
			for (int i = 0; i < forced.Size(); i++)
			{
				if (forced.Get(i).fromFloat)
				{
					continue;
				}
				float y = forced.Get(i).y;
				if (insideLine(y))
				{
					// forced is sorted, so exact duplicates sit next to each other and only the
					// adjacent repeat is dropped.
					if (!breaks.IsEmpty() && (float)breaks.Get(breaks.Size() - 1) == y)
					{
						continue;
					}
					breaks.Add(y);
				}
			}
			float[] result = new float[breaks.Size()];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = (float)breaks.Get(i);
			}
			return result;
		}

		private float lineTopContaining(float y)
		{
			int at = lineContaining(y);
			if (at >= 0)
			{
				return lineTops[at];
			}
			return -1f;
		}

		private float lineBottomContaining(float y)
		{
			for (int pass = 0; pass < 64; pass++)
			{
				int at = lineContaining(y);
				if (at < 0)
				{
					return y;
				}
				float reach = y;
				for (int j = at; j < lineTops.Length && lineTops[j] < y; j++)
				{
					if (lineBottoms[j] > y)
					{
						reach = JMath.Max(reach, lineBottoms[j]);
					}
				}
				if (reach <= y)
				{
					return y;
				}
				y = reach;
			}
			return y;
		}

		private int lineContaining(float y)
		{
			// Built on first use after Collect: lines are sorted by top, and a running maximum of
			// bottoms is kept alongside.
			if (lineTops == null)
			{
				int n = inlineExtents.Size();
				float[][] bands = inlineExtents.ToArray(new float[n][]);
				Arrays.Sort(bands, new PageBreaker.Anon_Comparator_3(this));
				lineTops = new float[n];
				lineBottoms = new float[n];
				lineReachBottoms = new float[n];
				float runningBottom = float.MinValue;
				for (int i = 0; i < n; i++)
				{
					lineTops[i] = bands[i][0];
					lineBottoms[i] = bands[i][1];
					runningBottom = JMath.Max(runningBottom, bands[i][1]);
					lineReachBottoms[i] = runningBottom;
				}
			}
			int lo = 0;
			int hi = lineReachBottoms.Length - 1;
			int cover = -1;
			while (lo <= hi)
			{
				int mid = (lo + hi) >>> 1;
				// lineReachBottoms is non-decreasing (running max), so the first mid with
				// lineReachBottoms[mid] > y is the lowest-starting covering line
				if (y < lineReachBottoms[mid] - 0.5f)
				{
					cover = mid;
					hi = mid - 1;
				}
				else
				{
					lo = mid + 1;
				}
			}
			// Only the lowest-starting candidate is checked, and y must lie strictly inside it by
			// more than half a unit at each edge.
			if (cover >= 0 && y > lineTops[cover] + 0.5f && y < lineBottoms[cover] - 0.5f)
			{
				return cover;
			}
			return -1;
		}

		private static bool StartsInsideBox(Box b)
		{
			return b.element != null && b.element.Is_("<unreadable>");
		}

		private PageBreaker.Opportunity NextForced(float from, float to)
		{
			for (int i = 0; i < forced.Size(); i++)
			{
				PageBreaker.Opportunity o = forced.Get(i);
				// The first break strictly below both from and the floor, and no lower than to;
				// the 0.01 slack lets a break exactly at the limit count.
				if (o.y > from + 0.5f && o.y > forcedBreakFloor + 0.5f && o.y <= to + 0.01f)
				{
					if (o.directive == null)
					{
						// a break at the same position that carries a directive wins
						for (int j = i + 1; j < forced.Size(); j++)
						{
							PageBreaker.Opportunity same = forced.Get(j);
							if (same.y > o.y + 0.5f)
							{
								break;
							}
							if (same.directive != null)
							{
								return same;
							}
						}
					}
					return o;
				}
			}
			return null;
		}

		/// <summary>
		/// The list must be sorted by y. Returns from itself when no position lies more than half a
		/// unit below from.
		/// </summary>
		private static float lastOpportunityIn(List<PageBreaker.Opportunity> list, float from, float to)
		{
			int lo = 0;
			int hi = list.Size() - 1;
			int found = -1;
			while (lo <= hi)
			{
				int mid = (lo + hi) >>> 1;
				if (list.Get(mid).y <= to + 0.01f)
				{
					found = mid;
					lo = mid + 1;
				}
				else
				{
					hi = mid - 1;
				}
			}
			if (found >= 0 && list.Get(found).y > from + 0.5f)
			{
				return list.Get(found).y;
			}
			return from;
		}

		private bool covers(float y, float height)
		{
			for (int i = 0; i < forbidden.Size(); i++)
			{
				PageBreaker.Forbidden f = forbidden.Get(i);
				// Reads the raw, unmerged ranges: one starting within 2 units of y and taller than
				// height counts.
				if (f.top >= y - 2f && f.top <= y + 2f && (f.bottom - f.top) > height)
				{
					return true;
				}
			}
			return false;
		}

		private static bool containsForbidden(List<PageBreaker.Forbidden> bands, float y, float bottom)
		{
			for (int i = 0; i < bands.Size(); i++)
			{
				PageBreaker.Forbidden f = bands.Get(i);
				// True for a band that starts at or above y and ends more than half a unit below
				// bottom.
				if (f.top <= y + 0.5f && f.bottom > bottom + 0.5f)
				{
					return true;
				}
			}
			return false;
		}

		private bool inkStartsIn(float top, float bottom)
		{
			for (int i = 0; i < inkPages.Size(); i++)
			{
				PageBreaker.Forbidden f = inkPages.Get(i);
				// Counts only bands whose top lies inside [top, bottom), with half a unit of
				// slack.
				if (f.top > top - 0.5f && f.top < bottom - 0.5f)
				{
					return true;
				}
			}
			return false;
		}

		private bool endsInside(float y)
		{
			// True when a sorted row edge lies within 2 units of y.
			float[] font = fontTops();
			int lo = 0;
			int hi = font.Length - 1;
			while (lo <= hi)
			{
				int mid = (lo + hi) >>> 1;
				float top = font[mid];
				if (JMath.Abs(top - y) <= 2f)
				{
					return true;
				}
				if (top < y)
				{
					lo = mid + 1;
				}
				else
				{
					hi = mid - 1;
				}
			}
			return false;
		}

		private bool endsInTable(float y)
		{
			for (int i = 0; i < tableCellBands.Size(); i++)
			{
				float[] band = tableCellBands.Get(i);
				if (y > band[0] + 0.5f && y < band[1] - 0.5f)
				{
					return true;
				}
			}
			return false;
		}

		private bool insideLine(float y)
		{
			return lineContaining(y) >= 0;
		}

		private bool insideImage(float y)
		{
			for (int i = 0; i < doNotBreakIn.Size(); i++)
			{
				PageBreaker.Forbidden f = doNotBreakIn.Get(i);
				if (y > f.top + 0.5f && y < f.bottom - 0.5f)
				{
					return true;
				}
			}
			return false;
		}

		private float nextFontTopOnRow(float y, float limit)
		{
			float[] font = fontTops();
			int lo = 0;
			int hi = font.Length - 1;
			int found = -1;
			while (lo <= hi)
			{
				int mid = (lo + hi) >>> 1;
				// Finds the last row edge at or before limit plus 2; it returns NaN when there is
				// none, or when that edge is not below y.
				if (font[mid] <= limit + 2f)
				{
					found = mid;
					lo = mid + 1;
				}
				else
				{
					hi = mid - 1;
				}
			}
			if (found < 0)
			{
				return float.NaN;
			}
			float top = font[found];
			return !(top > y + 0.5f) ? float.NaN : top;
		}

		private float[] fontTops()
		{
			// Sorted once per Collect; later calls return the same array.
			if (rowEdgesSorted == null)
			{
				rowEdgesSorted = new float[rowEdges.Size()];
				for (int i = 0; i < rowEdgesSorted.Length; i++)
				{
					rowEdgesSorted[i] = (float)rowEdges.Get(i);
				}
				Arrays.Sort(rowEdgesSorted);
			}
			return rowEdgesSorted;
		}

		// Only ranges no taller than the limit take part (tall spans would swallow the whole
		// document into one forbidden range). Ranges sorted by top; cached per limit.
		private float[][] mergedForbidden(float limit)
		{
			if (mergedForbiddenCache != null && mergedForbiddenCacheKey == limit)
			{
				return mergedForbiddenCache;
			}
			List<PageBreaker.Forbidden> capped = new ArrayList<PageBreaker.Forbidden>(forbidden.Size());
			for (int i = 0; i < forbidden.Size(); i++)
			{
				if (forbidden.Get(i).Height() < limit)
				{
					capped.Add(forbidden.Get(i));
				}
			}
			Collections.Sort(capped, FORBIDDEN_BY_TOP);
			List<float[]> merged = new ArrayList<float[]>(capped.Size());
			for (int i = 0; i < capped.Size(); i++)
			{
				PageBreaker.Forbidden f = capped.Get(i);
				// Example with crossTolerance 2: ranges 0–50, 40–90 and 89–120 merge into 0–90 (40
				// is below 88), while 89–120 stays separate.
				if (!merged.IsEmpty() && f.top < merged.Get(merged.Size() - 1)[1] - crossTolerance)
				{
					float[] range = merged.Get(merged.Size() - 1);
					if (f.bottom > range[1])
					{
						range[1] = f.bottom;
					}
				}
				else
				{
					merged.Add(new float[]{ f.top, f.bottom });
				}
			}
			List<float[]> result = new ArrayList<float[]>(merged.Size());
			for (int i = 0; i < merged.Size(); i++)
			{
				float[] range = merged.Get(i);
				// a merged band at or over the limit belongs to no single page and is dropped
				if (range[1] - range[0] < limit)
				{
					result.Add(range);
				}
			}
			// The cached array keeps its identity until the limit changes, which lets
			// opportunitiesOutside reuse its own result.
			mergedForbiddenCache = result.ToArray(new float[result.Size()][]);
			mergedForbiddenCacheKey = limit;
			return mergedForbiddenCache;
		}

		private static bool insideRange(float[][] ranges, float y)
		{
			int lo = 0;
			int hi = ranges.Length - 1;
			while (lo <= hi)
			{
				int mid = (lo + hi) >>> 1;
				float[] range = ranges[mid];
				// Endpoints are not inside: y must be more than 0.01 past the start and before the
				// end.
				if (y <= range[0] + 0.01f)
				{
					hi = mid - 1;
				}
				else
				{
					if (y >= range[1] - 0.01f)
					{
						lo = mid + 1;
					}
					else
					{
						return true;
					}
				}
			}
			return false;
		}

		private static int containingRange(float[][] ranges, float y)
		{
			// The shifted y must fall in [start, end), so a position right at a range start
			// already counts as contained.
			float py = y + 0.01f;
			int lo = 0;
			int hi = ranges.Length - 1;
			while (lo <= hi)
			{
				int mid = (lo + hi) >>> 1;
				float[] range = ranges[mid];
				if (py < range[0])
				{
					hi = mid - 1;
				}
				else
				{
					if (py >= range[1])
					{
						lo = mid + 1;
					}
					else
					{
						return mid;
					}
				}
			}
			return -1;
		}

		private List<PageBreaker.Opportunity> opportunitiesOutside(float limit)
		{
			float[][] ranges = mergedForbidden(limit);
			// The cache is keyed by array identity: the same limit returns the same merged array,
			// so the filtered list is reused.
			if (ranges == pageableCache && pageableCacheResult != null)
			{
				return pageableCacheResult;
			}
			// Filtering keeps the input's y order, which lastOpportunityIn depends on.
			List<PageBreaker.Opportunity> result = new ArrayList<PageBreaker.Opportunity>(opportunities.Size());
			for (int i = 0; i < opportunities.Size(); i++)
			{
				if (!insideRange(ranges, opportunities.Get(i).y))
				{
					result.Add(opportunities.Get(i));
				}
			}
			pageableCache = ranges;
			pageableCacheResult = result;
			return result;
		}

		private PageBreaker.Forbidden containingForbidden(float y, float limit)
		{
			float[][] ranges = mergedForbidden(limit);
			int at = containingRange(ranges, y);
			// Returns a fresh Forbidden built from the merged range, not an entry of the raw list.
			return at < 0 ? null : new PageBreaker.Forbidden(ranges[at][0], ranges[at][1]);
		}

		/// <summary>Number of allowed opportunities collected (for tests).</summary>
		public virtual int GetAllowedCount()
		{
			return opportunities.Size();
		}

		/// <summary>Number of forced opportunities collected (for tests).</summary>
		public virtual int GetForcedCount()
		{
			return forced.Size();
		}

		/// <summary>A position where a page may or must break.</summary>
		public class Opportunity
		{
			/// <summary>
			/// Layout position of the break.
			/// </summary>
			public float y;

			/// <summary>
			/// Element that produced the break; set for anchors and compared when other breaks sit
			/// at the same position.
			/// </summary>
			public Element source;

			/// <summary>
			/// Parsed break directive, or null for a plain break.
			/// </summary>
			public Pd4mlExtensions.PageBreak directive;

			/// <summary>
			/// Set by AddForced when the origin or an ancestor floats.
			/// </summary>
			public bool fromFloat;

			/// <summary>
			/// True for a break-after placed by a floating box.
			/// </summary>
			public bool floatBottom;

			/// <summary>
			/// Border bottom of the box that placed a break-after, compared against the line top in
			/// Paginate.
			/// </summary>
			public float borderBottom;

			public Opportunity(float y)
			{
				this.y = y;
			}
		}

		/// <summary>A vertical range that a page break must not cut.</summary>
		public class Forbidden
		{
			public readonly float top;

			public readonly float bottom;

			public Forbidden(float top, float bottom)
			{
				this.top = top;
				this.bottom = bottom;
			}

			public virtual bool Contains(float y)
			{
				// The interior is strict, with 0.01 slack at each end.
				return y > top + 0.01f && y < bottom - 0.01f;
			}

			public virtual float Height()
			{
				return bottom - top;
			}
		}

		/// <summary>A table with header rows that repeat on each page it spans.</summary>
		public class TableSpan
		{
			public float top;

			/// <summary>
			/// Margin bottom of the table.
			/// </summary>
			public float bottom;

			/// <summary>
			/// Top of the highest header row.
			/// </summary>
			public float headerTop;

			/// <summary>
			/// Bottom of the lowest header row.
			/// </summary>
			public float headerBottom;

			public TableSpan()
			{
			}
		}

		public sealed class Anon_Comparator_1 : Comparator<PageBreaker.Opportunity>
		{
			public readonly PageBreaker outer__;

			public Anon_Comparator_1(PageBreaker outer__)
			{
				this.outer__ = outer__;
			}

			public int Compare(PageBreaker.Opportunity a, PageBreaker.Opportunity b)
			{
				// Orders break positions by ascending y.
				return a.y < b.y ? -1 : (a.y == b.y ? 0 : 1);
			}
		}

		public sealed class Anon_Comparator_2 : Comparator<float[]>
		{
			public readonly PageBreaker outer__;

			public Anon_Comparator_2(PageBreaker outer__)
			{
				this.outer__ = outer__;
			}

			public int Compare(float[] x, float[] y)
			{
				// Orders bands by their top edge.
				return JFloat.Compare(x[0], y[0]);
			}
		}

		public sealed class Anon_Comparator_3 : Comparator<float[]>
		{
			public readonly PageBreaker outer__;

			public Anon_Comparator_3(PageBreaker outer__)
			{
				this.outer__ = outer__;
			}

			public int Compare(float[] a, float[] b)
			{
				// Orders line extents by their top edge.
				return JFloat.Compare(a[0], b[0]);
			}
		}

		public sealed class Anon_Comparator_4 : Comparator<PageBreaker.Forbidden>
		{
			public Anon_Comparator_4()
			{
			}

			public int Compare(PageBreaker.Forbidden a, PageBreaker.Forbidden b)
			{
				// Orders forbidden ranges by ascending top, as mergedForbidden needs.
				return a.top < b.top ? -1 : (a.top == b.top ? 0 : 1);
			}
		}
	}
}
