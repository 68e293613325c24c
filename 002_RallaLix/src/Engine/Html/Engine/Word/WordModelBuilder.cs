/*
 * Converts a laid-out, paginated HTML document into a word-processing document model of sections,
 * paragraphs, tables and anchored images. Build groups consecutive pages by segment index and
 * resets the per-segment scale and caches. It then visits each segment's root box, and page
 * changes either open a new section or mark a page break on the next block. Mutable fields such as
 * the current section, the current page index, the twips scale and the section layout snapshot
 * carry state across the walk. After all segments, AttachPageOverlays walks the finished blocks
 * again and puts overlay images on the first line of each page.
 */
using System;
using RallaLix.Awt;
using RallaLix.Engine.Html.Engine.Layout;
using RallaLix.Engine.Html.Engine.Paged;
using RallaLix.Engine.Html.Engine.Pd4ml;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using static RallaLix.Engine.Html.Engine.Word.WordModel;

namespace RallaLix.Engine.Html.Engine.Word
{
	using PageSize = RallaLix.Engine.Html.Engine.Paged.PageSize;


public sealed partial class WordModelBuilder
{
	private const float DefaultFontHalfPoints = 24F;

	private const float InlineImageScale = 0.8F;

	private readonly PagedDocument pagedDocument;

	private readonly HtmlEngine htmlEngine;

	private float effectiveTwipsPerPx;

	/// <summary>
	/// Twenty twips per point, so ptPerPx 0.75 gives 15 twips per px; effectiveTwipsPerPx is this
	/// value times the segment stretch.
	/// </summary>
	private readonly float baseTwipsPerPx;

	private readonly Document document = new Document();

	private readonly Map<object, int?> objectIds = new HashMap<object, int?>();

	private RenderedDocument renderedDocument;

	/// <summary>
	/// Reused list refilled for each segment in Build; page indexes used throughout are positions
	/// in this list, not in the whole document.
	/// </summary>
	private readonly List<Page> segmentPages = new ArrayList<Page>();

	/// <summary>
	/// -1 means no page of the current segment has been emitted yet, so the first AdvanceToPage
	/// always acts.
	/// </summary>
	private int currentPageIndex = -1;

	private Section currentSection;

	private bool insideTable;

	private int tableCellDepth;

	private Func<bool> terminationCheck;

	private int routedBoxCount;

	private bool accessibleOutput;

	private int currentOutlineLevel = -1;

	/// <summary>
	/// Maps each section to the page it was opened for, so AttachPageOverlays can find the page
	/// index where that section's blocks begin.
	/// </summary>
	private readonly Map<Section, Page> sectionPages = new IdentityHashMap<Section, Page>();

	/// <summary>
	/// Holds the list whose page order pageTopsAscending was computed for; segmentPages is always
	/// the same object, so Build nulls this key per segment to force recomputation.
	/// </summary>
	private object pageIndexCacheKey;

	private bool pageTopsAscending;

	/// <summary>
	/// Snapshot of the open section's page size, watermarks and header and footer areas, compared
	/// by SameSectionLayout to decide whether a page can share the section.
	/// </summary>
	private PageSize sectionPageSize;

	private bool outlineSuppressed;

	private readonly List<Block> pendingBlocks = new ArrayList<Block>();

	private Pd4mlExtensions.PageArea sectionHeaderArea;

	private Pd4mlExtensions.PageArea sectionFooterArea;

	private List<Pd4mlExtensions.Watermark> sectionWatermarks;

	private const float BackgroundImageScale = 2F;

	private readonly Set<Box> paintedBackgroundBoxes = Collections.NewSetFromMap(new IdentityHashMap<Box, bool?>());

	private float lowestBlockTop = float.MaxValue;

	private readonly Map<Box, bool?> handledFragmentBoxes = new IdentityHashMap<Box, bool?>();

	private readonly Map<Box, bool?> handledBoxes = new IdentityHashMap<Box, bool?>();

	private bool listMarkerEmitted;

	private ListMarkerPending pendingListMarker;

	private readonly Set<Box> emittedBlockBoxes = Collections.NewSetFromMap(new IdentityHashMap<Box, bool?>());

	private bool catchingUp;

	private const int CatchUpClassGap = 120;

	/// <summary>
	/// Inline items per page that AttachOverlays prepends to the first line placed on that page.
	/// </summary>
	private readonly Map<Page, List<Inline>> pageOverlayItems = new IdentityHashMap<Page, List<Inline>>();

	private readonly Map<long?, int?> elementListIds = new HashMap<long?, int?>();

	private readonly Set<InlineBox> processedInlineBoxes = Collections.NewSetFromMap(new IdentityHashMap<InlineBox, bool?>());

	private const float LineHeightFactor = 0.8F;

	private const float BaselineShiftFactor = 0.12F;

	private int lastListId = -1;

	private const float LineBoxMergeTolerance = 3F;

	private readonly Set<string> usedBookmarkNames = new HashSet<string>();

	private long currentElementId = long.MinValue;

	private const float LinkedMarkerLineHeight = 16F;

	private const float LinkedMarkerIndent = 3F;

	private int? transparentImageId;

	private const char RightToLeftMark = '\u200F';

	private const float MinimumGap = 6F;

	/// <summary>
	/// Cleared per segment because scaled sizes depend on the segment stretch.
	/// </summary>
	private readonly Map<Page, PageSize> pageSizeCache = new IdentityHashMap<Page, PageSize>();

	public WordModelBuilder(PagedDocument paged, HtmlEngine engine, float ptPerPx)
	{
		pagedDocument = paged;
		htmlEngine = engine;
		baseTwipsPerPx = ptPerPx * 20F;
		effectiveTwipsPerPx = baseTwipsPerPx;
	}

	/// <summary>
	/// A null callback disables the check; otherwise a true result aborts the build by throwing
	/// Terminated.
	/// </summary>
	private void CheckTerminated()
	{
		if (terminationCheck != null && Functional.GetAsBoolean(terminationCheck))
		{
			throw new Terminated();
		}
	}

	public void CheckTerminationWith(Func<bool> terminated)
	{
		terminationCheck = terminated;
	}

	public void SetAccessible(bool accessible)
	{
		accessibleOutput = accessible;
		document.accessible = accessible;
	}

	private Paragraph NewParagraph()
	{
		Paragraph p = new Paragraph();
		// A suppressed outline gives -1, so the paragraph carries no outline level.
		p.outlineLevel = outlineSuppressed ? -1 : currentOutlineLevel;
		return p;
	}

	/// <summary>
	/// Only block boxes count; the element name is the prefix plus a digit from 1 to 6, and the
	/// result is zero-based, so a match on digit 3 returns 2, and no match returns -1.
	/// </summary>
	private static int HeadingLevel(Box box)
	{
		if (box == null || box.element == null || !(box is BlockBox))
		{
			return -1;
		}
		for (int level = 1; level <= 6; level++)
		{
			if (box.element.Is_(baa.bgq.Uv() + level.ToString()))
			{
				return level - 1;
			}
		}
		return -1;
	}

	/// <summary>
	/// True if the parent element matches the agR name, or if every child that has an element
	/// matches agr and there is at least one; children without elements are ignored, so a box with
	/// none returns false.
	/// </summary>
	private static bool IsItemContainer(BlockBox box)
	{
		if (box.element != null && box.element.GetParentElement() != null && box.element.GetParentElement().Is_(baa.bgq.agR()))
		{
			return true;
		}
		bool found = false;
		foreach (Box child in box.GetChildren())
		{
			if (child.element != null)
			{
				if (!child.element.Is_(baa.bgq.agr()))
				{
					return false;
				}
				found = true;
			}
		}
		return found;
	}

	/// <summary>
	/// An empty row list counts as all-header and returns true.
	/// </summary>
	private static bool AllHeaderRows(List<Row> rows)
	{
		foreach (Row row in rows)
		{
			if (!row.header)
			{
				return false;
			}
		}
		return true;
	}

	public Document Build()
	{
		List<Page> pages = pagedDocument.GetPages();
		// With no pages, the document is returned with no sections and no title.
		if (pages.IsEmpty())
		{
			return document;
		}
		RenderedDocument first = pagedDocument.DocumentFor(pages.Get(0));
		document.title = first.GetTitle();
		if (accessibleOutput && first.GetDocument() != null && first.GetDocument().GetDocumentElement() != null)
		{
			string pdfLang = first.GetDocument().GetDocumentElement().GetAttribute(baa.bgq.HD());
			// The language attribute is read only for accessible output; blank or missing values
			// give null and others are trimmed.
			document.lang = pdfLang == null || JString.IsEmpty(JString.Trim(pdfLang)) ? null : JString.Trim(pdfLang);
		}
		// i advances inside the inner loop, which takes the run of consecutive pages sharing a
		// segment index; segment indexes 0,0,1 give two passes with two pages and then one.
		for (int i = 0; i < pages.Size(); )
		{
			renderedDocument = pagedDocument.DocumentFor(pages.Get(i));
			segmentPages.Clear();
			int segIndex;
			for (segIndex = pages.Get(i).GetSegmentIndex(); i < pages.Size() && pages.Get(i).GetSegmentIndex() == segIndex; i++)
			{
				segmentPages.Add(pages.Get(i));
			}
			pageIndexCacheKey = null;
			currentPageIndex = -1;
			effectiveTwipsPerPx = baseTwipsPerPx * pagedDocument.SegmentStretch(segmentPages.Get(0));
			pageSizeCache.Clear();
			RallaLix.Engine.Html.Engine.Layout.BlockBox root = renderedDocument.GetRootBox();
			PageSize size = ScaledPageSize(segmentPages.Get(0));
			Frame frame = new Frame(0F, size.GetContentWidth(), segmentPages.Get(0).GetContentTop(), true);
			Visit(root, frame, null);
			// Pages the content never reached still get an empty placeholder paragraph, so the
			// output page count matches the layout.
			for (int j = currentPageIndex + 1; j < segmentPages.Size(); j++)
			{
				EmitEmptyPage(frame, j);
			}
		}
		effectiveTwipsPerPx = baseTwipsPerPx;
		// Guarantees at least one section, built from the first page, even when no content
		// produced any.
		if (document.sections.IsEmpty())
		{
			StartSection(pages.Get(0));
		}
		AttachPageOverlays(pages);
		return document;
	}

	/// <summary>
	/// Each section's walk starts at its own page; the one-element arrays act as a page counter and
	/// an attached flag shared by reference across AttachOverlays calls.
	/// </summary>
	private void AttachPageOverlays(List<Page> pages)
	{
		foreach (Section f in document.sections)
		{
			Page sectionPage = sectionPages.Get(f);
			if (sectionPage != null)
			{
				int[] pi = new int[] { pages.IndexOf(sectionPage) };
				bool[] open = new bool[1];
				foreach (Block b in f.blocks)
				{
					AttachOverlays(b, pages, pi, open);
				}
			}
		}
	}

	/// <summary>
	/// Every block or line with pageBreakBefore moves to the next page and clears the flag, and the
	/// first line seen on a page gets that page's overlays. Table cells only advance the counter,
	/// so overlays are never placed inside a cell, and other block kinds are ignored.
	/// </summary>
	private void AttachOverlays(Block block, List<Page> pages, int[] pageIndex, bool[] attached)
	{
		if (block.pageBreakBefore)
		{
			pageIndex[0]++;
			attached[0] = false;
		}
		if (block is Paragraph p)
		{
			foreach (Line line in p.lines)
			{
				if (line.pageBreakBefore)
				{
					pageIndex[0]++;
					attached[0] = false;
				}
				if (!attached[0] && pageIndex[0] < pages.Size())
				{
					attached[0] = true;
					Anchored box = RenderPageOverlay(pages.Get(pageIndex[0]));
					if (box != null)
					{
						line.items.Add(0, box);
					}
					List<Inline> list = pageOverlayItems.Get(pages.Get(pageIndex[0]));
					if (list != null)
					{
						// Inserted at index 0 after the image, so the stored items end up ahead of
						// the overlay image.
						line.items.AddAll(0, list);
					}
				}
			}
			return;
		}
		if (block is Table t)
		{
			foreach (Row r in t.rows)
			{
				foreach (Cell cell in r.cells)
				{
					foreach (Block b in cell.blocks)
					{
						SkipPageBreaks(b, pageIndex, attached);
					}
				}
			}
		}
	}

	private static void SkipPageBreaks(Block block, int[] pageIndex, bool[] attached)
	{
		if (block.pageBreakBefore)
		{
			pageIndex[0]++;
			attached[0] = false;
		}
		if (block is Paragraph p)
		{
			foreach (Line line in p.lines)
			{
				if (line.pageBreakBefore)
				{
					pageIndex[0]++;
					attached[0] = false;
				}
			}
		}
	}

	/// <summary>
	/// Returns null unless the page has footnotes or an endnote slice, a directive-rotated header
	/// or footer area, or a repeated table header. The parts are painted at 2x into a transparent
	/// page image, which is cropped to its opaque pixels. Its position comes from the crop offset,
	/// so a crop starting at pixel 100 gives x = ToTwips(50). Any runtime exception while painting
	/// drops the overlay.
	/// </summary>
	private Anchored RenderPageOverlay(Page page)
	{
		PageSize size = page.GetSize();
		bool markupOn = !page.GetFootnotes().IsEmpty() || page.GetEndnoteSliceHeight() > 0F;
		bool areaRotated = size.IsRotatedByDirective() && (pagedDocument.HeaderArea(page) != null || pagedDocument.FooterArea(page) != null);
		bool repeatedHeaderOn = page.GetRepeatedHeaderHeight() > 0F;
		if (!markupOn && !areaRotated && !repeatedHeaderOn)
		{
			return null;
		}
		float scale = 2F;
		BufferedImage img = new BufferedImage(JMath.Round(size.GetWidth() * scale), JMath.Round(size.GetHeight() * scale), BufferedImage.TYPE_INT_ARGB);
		Graphics2D gg = img.CreateGraphics();
		try
		{
			gg.SetRenderingHint(RenderingHints.KEY_ANTIALIASING, RenderingHints.VALUE_ANTIALIAS_ON);
			gg.SetRenderingHint(RenderingHints.KEY_TEXT_ANTIALIASING, RenderingHints.VALUE_TEXT_ANTIALIAS_ON);
			gg.Scale(scale, scale);
			if (markupOn | areaRotated)
			{
				pagedDocument.PaintMarkupParts(gg, page, areaRotated, markupOn);
			}
			if (repeatedHeaderOn)
			{
				float rht = page.GetRepeatedHeaderTop();
				float rhh = page.GetRepeatedHeaderHeight();
				AffineTransform savedTransform = gg.GetTransform();
				// Places document y = rht at page y = marginTop - rhh, so the header band ends at
				// the top margin; for example, rht 2000, rhh 30 and marginTop 50 draw it from y 20
				// to 50.
				gg.Translate(size.GetMarginLeft(), size.GetMarginTop() - rhh - rht);
				pagedDocument.DocumentFor(page).Paint(gg, new Rectangle2D.Float(0F, rht, size.GetContentWidth(), rhh), false);
				gg.SetTransform(savedTransform);
			}
		}
		catch (RuntimeException)
		{
			return null;
		}
		finally
		{
			gg.Dispose();
		}
		int[] bounds = OpaqueBounds(img);
		if (bounds == null)
		{
			return null;
		}
		WordModel.Image r = RegisterImage(img.GetSubimage(bounds[0], bounds[1], bounds[2] - bounds[0], bounds[3] - bounds[1]), (bounds[2] - bounds[0]) / scale, (bounds[3] - bounds[1]) / scale);
		if (r == null)
		{
			return null;
		}
		Anchored overlay = new Anchored();
		overlay.id = r.id;
		overlay.x = ToTwips(bounds[0] / scale);
		overlay.y = ToTwips(bounds[1] / scale);
		overlay.width = r.width;
		overlay.height = r.height;
		overlay.props = new RunProps();
		return overlay;
	}

	/// <summary>
	/// Returns {left, top, right, bottom} with exclusive right and bottom for pixels whose alpha is
	/// nonzero, or null for a fully transparent image; rows are scanned top down, so the last hit
	/// row is the bottom.
	/// </summary>
	private static int[] OpaqueBounds(BufferedImage image)
	{
		int w = image.GetWidth();
		int h = image.GetHeight();
		int l = w;
		int t = h;
		int r = -1;
		int b = -1;
		int[] row = new int[w];
		for (int y = 0; y < h; y++)
		{
			image.GetRGB(0, y, w, 1, row, 0, w);
			for (int x = 0; x < w; x++)
			{
				if ((int)((uint)row[x] >> 24) == 0)
				{
					continue;
				}
				if (x < l)
				{
					l = x;
				}
				if (x > r)
				{
					r = x;
				}
				t = JMath.Min(t, y);
				b = y;
			}
		}
		return r >= 0 ? new int[] { l, t, r + 1, b + 1 } : null;
	}

	/// <summary>
	/// True only when the line's page is not the segment's last, its bottom passes the page content
	/// bottom by more than half a pixel, and it holds at least one non-inline box fragment.
	/// </summary>
	private bool CrossesPageBottom(LineBox line)
	{
		int n = PageIndexAt(line.y);
		return n + 1 < segmentPages.Size() && line.Bottom() > segmentPages.Get(n).GetContentBottom() + 0.5F && !HasOnlyInlineContent(line);
	}

	private static bool HasOnlyInlineContent(LineBox line)
	{
		foreach (InlineFragment f in line.fragments)
		{
			if (f.text == null && f.box != null && !(f.box is InlineBox) && !(f.box is TextBox) && !f.staticPositionMarker)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Using bottom - 1 keeps a range ending exactly at the next page's top on the earlier page.
	/// </summary>
	private int PageIndexOfRange(float top, float bottom)
	{
		return JMath.Max(PageIndexAt(top), PageIndexAt(bottom - 1F));
	}

	/// <summary>
	/// Finds the last page whose content top is at most y + 0.5, using binary search when the tops
	/// ascend and a backward linear scan otherwise; a y above every top gives 0.
	/// </summary>
	private int PageIndexAt(float y)
	{
		if (pageIndexCacheKey != segmentPages)
		{
			pageIndexCacheKey = segmentPages;
			pageTopsAscending = true;
			for (int i = 1; i < segmentPages.Size() && pageTopsAscending; i++)
			{
				pageTopsAscending = segmentPages.Get(i).GetContentTop() >= segmentPages.Get(i - 1).GetContentTop();
			}
		}
		if (pageTopsAscending)
		{
			int low = 0;
			int high = segmentPages.Size() - 1;
			int best = 0;
			while (low <= high)
			{
				int mid = (int)((uint)(low + high) >> 1);
				if (y >= segmentPages.Get(mid).GetContentTop() - 0.5F)
				{
					best = mid;
					low = mid + 1;
				}
				else
				{
					high = mid - 1;
				}
			}
			return best;
		}
		for (int i = segmentPages.Size() - 1; i >= 0; i--)
		{
			if (y >= segmentPages.Get(i).GetContentTop() - 0.5F)
			{
				return i;
			}
		}
		return 0;
	}

	private bool AdvanceToPage(Frame frame, float y, Block block)
	{
		// Non-body frames never open sections or emit pages; with a splitter they only move their
		// own page forward, and they always return false.
		if (!frame.body)
		{
			if (frame.splitter != null)
			{
				int n = PageIndexAt(y);
				if (n > frame.page)
				{
					MoveToPage(frame, n);
					frame.cursor = segmentPages.Get(n).GetContentTop();
				}
			}
			return false;
		}
		int p = PageIndexAt(y);
		// A page already reached is a no-op, so repeated calls for content on the same page change
		// nothing.
		if (p <= currentPageIndex && currentSection != null)
		{
			return false;
		}
		// Intermediate pages with no content get placeholder paragraphs before the target page is
		// entered.
		while (currentPageIndex + 1 < p)
		{
			EmitEmptyPage(frame, currentPageIndex + 1);
		}
		Page t = segmentPages.Get(p);
		bool opened = currentSection == null;
		if (opened || !SameSectionLayout(t))
		{
			StartSection(t);
		}
		else if (block != null)
		{
			block.pageBreakBefore = true;
		}
		currentPageIndex = p;
		frame.cursor = t.GetContentTop();
		frame.out_ = currentSection.blocks;
		// True whenever this call moved to a new page, including through a new section, unless it
		// opened the segment's first section.
		return !opened;
	}

	/// <summary>
	/// Adds an empty one-line paragraph that stands for a page, either opening a section for it or
	/// breaking before it in the current one.
	/// </summary>
	private void EmitEmptyPage(Frame frame, int pageIndex)
	{
		Page info = segmentPages.Get(pageIndex);
		Paragraph p = NewParagraph();
		p.lineHeight = 15;
		p.lines.Add(new Line());
		if (currentSection == null || !SameSectionLayout(info))
		{
			StartSection(info);
		}
		else
		{
			p.pageBreakBefore = true;
		}
		currentPageIndex = pageIndex;
		frame.cursor = info.GetContentTop();
		frame.out_ = currentSection.blocks;
		currentSection.blocks.Add(p);
	}

	/// <summary>
	/// Watermarks are compared by reference and position; when no snapshot exists, only an empty
	/// list matches.
	/// </summary>
	private bool SameWatermarks(Page page)
	{
		List<Pd4mlExtensions.Watermark> wm = pagedDocument.WatermarksOf(page);
		if (sectionWatermarks == null || wm.Size() != sectionWatermarks.Size())
		{
			return sectionWatermarks == null && wm.IsEmpty();
		}
		for (int i = 0; i < wm.Size(); i++)
		{
			if (wm.Get(i) != sectionWatermarks.Get(i))
			{
				return false;
			}
		}
		return true;
	}

	private bool SameSectionLayout(Page page)
	{
		PageSize s = page.GetSize();
		// Header and footer areas are compared by reference, and width, height and left, right and
		// top margins must each match within half a pixel.
		return sectionPageSize != null && SameWatermarks(page) && pagedDocument.HeaderArea(page) == sectionHeaderArea && pagedDocument.FooterArea(page) == sectionFooterArea && JMath.Abs(s.GetWidth() - sectionPageSize.GetWidth()) < 0.5F && JMath.Abs(s.GetHeight() - sectionPageSize.GetHeight()) < 0.5F && JMath.Abs(s.GetMarginLeft() - sectionPageSize.GetMarginLeft()) < 0.5F && JMath.Abs(s.GetMarginRight() - sectionPageSize.GetMarginRight()) < 0.5F && JMath.Abs(s.GetMarginTop() - sectionPageSize.GetMarginTop()) < 0.5F;
	}

	/// <summary>
	/// Section geometry uses the unstretched scale; the finally block restores the segment's scale
	/// even if opening fails.
	/// </summary>
	private void StartSection(Page page)
	{
		float savedPt = effectiveTwipsPerPx;
		effectiveTwipsPerPx = baseTwipsPerPx;
		try
		{
			OpenSection(page);
		}
		finally
		{
			effectiveTwipsPerPx = savedPt;
		}
	}

	private void OpenSection(Page page)
	{
		PageSize s = page.GetSize();
		currentSection = new Section();
		currentSection.pageWidth = ToTwips(s.GetWidth());
		currentSection.pageHeight = ToTwips(s.GetHeight());
		currentSection.marginLeft = ToTwips(s.GetMarginLeft());
		currentSection.marginRight = ToTwips(s.GetMarginRight());
		currentSection.marginTop = ToTwips(s.GetMarginTop());
		float segStretch = pagedDocument.SegmentStretch(page);
		// With a stretch, the bottom margin is what remains below the stretched content: height
		// 1000, top margin 50, content 900 and stretch 1.02 give 1000 - 50 - 918 = 32, clamped at
		// zero.
		float adjBottom = JMath.Abs(segStretch - 1F) < 0.0001F ? s.GetMarginBottom() : JMath.Max(0F, s.GetHeight() - s.GetMarginTop() - s.GetContentHeight() * segStretch);
		currentSection.marginBottom = ToTwips(adjBottom / 2F);
		currentSection.landscape = s.GetWidth() > s.GetHeight();
		document.sections.Add(currentSection);
		sectionPages.Put(currentSection, page);
		sectionPageSize = s;
		sectionWatermarks = pagedDocument.WatermarksOf(page);
		sectionHeaderArea = pagedDocument.HeaderArea(page);
		sectionFooterArea = pagedDocument.FooterArea(page);
		bool rotated = s.IsRotatedByDirective();
		// Directive-rotated pages get no header or footer here; RenderPageOverlay draws those
		// areas as an image instead.
		PagedDocument.MarkupPlacement hp = rotated ? null : pagedDocument.HeaderPlacement(page, PageNumberMarker, PageCountMarker);
		if (hp != null)
		{
			currentSection.header = BuildMarkupBlocks(hp);
			currentSection.headerDistance = JMath.Max(0, ToTwips(hp.y));
		}
		PagedDocument.MarkupPlacement fp = rotated ? null : pagedDocument.FooterPlacement(page, PageNumberMarker, PageCountMarker);
		if (fp != null)
		{
			currentSection.footer = BuildMarkupBlocks(fp);
			// Measured from the page bottom to the footer placement's bottom edge, clamped at
			// zero.
			currentSection.footerDistance = JMath.Max(0, ToTwips(s.GetHeight() - fp.y - fp.height));
			List<Block> fb = currentSection.footer;
			// When the footer's second-to-last block is a table, the distance is reduced by 15
			// twips, still clamped at zero.
			if (fb.Size() > 1 && fb.Get(fb.Size() - 2) is Table)
			{
				currentSection.footerDistance = JMath.Max(0, currentSection.footerDistance - 15);
			}
			Block fl = fb.IsEmpty() ? null : fb.Get(0);
			// A blank leading paragraph in a multi-block footer is collapsed to line height 1.
			if (fb.Size() > 1 && fl is Paragraph flp && IsBlankParagraph(flp))
			{
				flp.lineHeight = 1;
			}
		}
		AddPageBackground(page);
		RenderWatermarks(page);
	}

	private void AddPageBackground(Page page)
	{
		Color c = pagedDocument.DocumentFor(page).GetPageBackgroundColor();
		// A fill is drawn only for a color with some opacity whose RGB is not pure white.
		bool hasBgAround = c != null && c.GetAlpha() > 0 && (c.GetRGB() & 16777215) != 16777215;
		PageSize s = page.GetSize();
		WordModel.Image r;
		Anchored ar = new Anchored();
		float scale = 2F;
		BufferedImage img = new BufferedImage(JMath.Round(s.GetWidth() * scale), JMath.Round(s.GetHeight() * scale), BufferedImage.TYPE_INT_ARGB);
		Graphics2D gg = img.CreateGraphics();
		bool paintedMarkup;
		try
		{
			gg.SetRenderingHint(RenderingHints.KEY_ANTIALIASING, RenderingHints.VALUE_ANTIALIAS_ON);
			gg.Scale(scale, scale);
			if (hasBgAround)
			{
				gg.SetColor(c);
				gg.Fill(new Rectangle2D.Float(s.GetMarginLeft(), s.GetMarginTop(), s.GetContentWidth(), s.GetContentHeight()));
			}
			paintedMarkup = pagedDocument.PaintPageBackground(gg, page);
		}
		catch (RuntimeException)
		{
			paintedMarkup = false;
		}
		finally
		{
			gg.Dispose();
		}
		// If the engine painted page background markup, the whole 2x page image is used; otherwise
		// a plain color becomes a 4x4 tile stretched over the content area, and with neither there
		// is no background.
		if (paintedMarkup)
		{
			r = RegisterImage(img, s.GetWidth(), s.GetHeight());
			ar.x = 0;
			ar.y = 0;
		}
		else if (hasBgAround)
		{
			BufferedImage solid = new BufferedImage(4, 4, BufferedImage.TYPE_INT_ARGB);
			gg = solid.CreateGraphics();
			gg.SetColor(c);
			gg.FillRect(0, 0, 4, 4);
			gg.Dispose();
			r = RegisterImage(solid, s.GetContentWidth(), s.GetContentHeight());
			ar.x = ToTwips(s.GetMarginLeft());
			ar.y = ToTwips(s.GetMarginTop());
		}
		else
		{
			return;
		}
		if (r == null)
		{
			return;
		}
		ar.id = r.id;
		ar.width = r.width;
		ar.height = r.height;
		// Placed behind text and anchored through the header, so it shows on every page of the
		// section.
		ar.behind = true;
		ar.props = new RunProps();
		AddToHeader(ar);
	}

	/// <summary>
	/// Only the first header block is checked: if it is a paragraph with lines, the image goes
	/// first in its first line; otherwise a new paragraph with line height 1 is put at the front.
	/// </summary>
	private void AddToHeader(Anchored anchored)
	{
		if (currentSection.header == null)
		{
			currentSection.header = new ArrayList<Block>();
		}
		foreach (Block h in currentSection.header)
		{
			if (h is Paragraph p && !p.lines.IsEmpty())
			{
				p.lines.Get(0).items.Add(0, anchored);
				return;
			}
			break;
		}
		Paragraph hp = NewParagraph();
		hp.lineHeight = 1;
		Line hl = new Line();
		hl.items.Add(anchored);
		hp.lines.Add(hl);
		currentSection.header.Add(0, hp);
	}
}
}
