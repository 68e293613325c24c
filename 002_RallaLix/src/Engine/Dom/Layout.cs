using System.Linq;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Awt;
using RallaLix.Engine.Html.Engine;
using RallaLix.Engine.Html.Engine.Html;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Paged;


namespace RallaLix.Engine.Dom;

/// <summary>
/// The rendered page layout of a document: per-page geometry and, per element, the boxes
/// it occupies. Rendered CSS pixel positions are scaled by the points-per-pixel factor.
/// </summary>
public sealed class Layout {

    private readonly PagedDocument pageDocument;

    private readonly float pointsPerPixel;

    private Layout(PagedDocument pageDocument, float pointsPerPixel) {
        this.pageDocument = pageDocument;
        this.pointsPerPixel = pointsPerPixel;
    }

    /// <summary>
    /// Wraps a paged document, passed as object.
    /// </summary>
    public static Layout Of(object pagedDocument, float pointsPerPixel) {
        if (!(pagedDocument is PagedDocument)) {
            throw new RallaLix.Java.Lang.IllegalArgumentException("Expected a PageResult from PdfRendererBuilder");
        }
        return new Layout((PagedDocument)pagedDocument, pointsPerPixel);
    }

    /// <summary>Total number of pages.</summary>
    public int GetPageCount() {
        return pageDocument.GetPageCount();
    }

    /// <summary>Page width in points.</summary>
    public float GetPageWidth(int page) {
        return pageDocument.GetPage(PageIndex(page)).GetSize().GetWidth() * pointsPerPixel;
    }

    public float GetPageHeight(int page) {
        return pageDocument.GetPage(PageIndex(page)).GetSize().GetHeight() * pointsPerPixel;
    }

    /// <summary>
    /// The number assigned to the given page, which may differ from its position.
    /// </summary>
    public int GetPageNumber(int page) {
        return pageDocument.GetPage(PageIndex(page)).GetNumber();
    }

    /// <summary>
    /// Validates a 1-based page number and returns the 0-based index.
    /// </summary>
    private int PageIndex(int page) {
        if (page < 1 || page > pageDocument.GetPageCount()) {
            throw new System.IndexOutOfRangeException("Page " + page.ToString() + " outside 1.." + pageDocument.GetPageCount().ToString());
        }
        return page - 1;
    }

    /// <summary>
    /// The boxes the element occupies, in points, ordered by page then vertical
    /// position. An element that breaks across pages, or fragments within a line, yields
    /// several boxes.
    /// </summary>
    public List<LayoutBox> GetBoxes(Element element) {
        if (element == null) {
            return Collections.EmptyList<LayoutBox>();
        }
        RallaLix.Engine.Html.Engine.Dom.Element engine = (RallaLix.Engine.Html.Engine.Dom.Element)element.node;
        List<LayoutBox> result = new ArrayList<LayoutBox>();
        // Each rendered segment lays out the document separately; an element's rects are matched
        // only against non-blank pages of the same segment.
        List<RenderedDocument> segments = pageDocument.GetSegments();
        for (int s = 0; s < segments.Size(); s++) {
            List<Rectangle2D.Float> rects = segments.Get(s).ClientRectsOf(engine);
            if (rects.IsEmpty()) {
                continue;
            }
            for (Iterator<Page> pages = pageDocument.GetPages().Iterator(); pages.HasNext(); ) {
                Page page = pages.Next();
                if (page.GetSegmentIndex() != s || page.IsBlank()) {
                    continue;
                }
                float top = page.GetContentTop();
                float bottom = page.GetContentBottom();
                var size = page.GetSize();
                for (Iterator<Rectangle2D.Float> it = rects.Iterator(); it.HasNext(); ) {
                    Rectangle2D.Float r = it.Next();
                    if (r.width <= 0 && r.height <= 0) {
                        continue;
                    }
                    // A zero-height rect is kept when its position falls on this page.
                    bool line = r.height == 0 && r.y >= top && r.y < bottom;
                    float y = JMath.Max(r.y, top);
                    float yEnd = JMath.Min(r.y + r.height, bottom);
                    if (yEnd <= y && !line) {
                        continue;
                    }
                    // Page-relative y is measured from the content top, then shifted by the top
                    // margin. Example: r.y 900, top 800, margin 36, 0.75 points per pixel gives
                    // (36 + 900 - 800) * 0.75 = 102 points.
                    result.Add(new LayoutBox(page.GetIndex() + 1,
                        (size.GetMarginLeft() + r.x) * pointsPerPixel,
                        (size.GetMarginTop() + y - top) * pointsPerPixel,
                        r.width * pointsPerPixel,
                        JMath.Max(0f, yEnd - y) * pointsPerPixel));
                }
            }
        }
        Collections.Sort(result, new Anon_Comparator_1(this));
        return result;
    }

    /// <summary>
    /// The 1-based page numbers the element occupies, in page order, without duplicates.
    /// </summary>
    public List<int?> GetPages(Element element) {
        List<int?> pages = new ArrayList<int?>();
        for (Iterator<LayoutBox> it = GetBoxes(element).Iterator(); it.HasNext(); ) {
            LayoutBox box = it.Next();
            if (pages.IsEmpty() || pages.Get(pages.Size() - 1).Value != box.GetPage()) {
                pages.Add(box.GetPage());
            }
        }
        return pages;
    }

    /// <summary>
    /// The computed value of a CSS property of the element, taken from the first rendered
    /// segment that styled it, or null.
    /// </summary>
    public string GetComputedStyle(Element element, string property) {
        if (element == null || property == null) {
            return null;
        }
        RallaLix.Engine.Html.Engine.Dom.Element engine = (RallaLix.Engine.Html.Engine.Dom.Element)element.node;
        for (Iterator<RenderedDocument> it = pageDocument.GetSegments().Iterator(); it.HasNext(); ) {
            ComputedStyle style = it.Next().StyleOf(engine);
            if (style != null) {
                RallaLix.Engine.Html.Engine.Css.CssValue v = style.Get(JString.ToLowerCase(JString.Trim(property), Locale.ENGLISH));
                return v == null ? null : v.CssText();
            }
        }
        return null;
    }

    /// <summary>
    /// The deepest element whose box contains the point, or null for a point outside the
    /// content area. Coordinates are in points, like box coordinates.
    /// </summary>
    public Element ElementAt(int page, float x, float y) {
        Page p = pageDocument.GetPage(PageIndex(page));
        var size = p.GetSize();
        float cx = x / pointsPerPixel - size.GetMarginLeft();
        float cy = y / pointsPerPixel - size.GetMarginTop();
        if (cx < 0 || cy < 0 || cy > p.GetContentBottom() - p.GetContentTop()) {
            return null;
        }
        RallaLix.Engine.Html.Engine.Dom.Element e = pageDocument.DocumentFor(p).ElementAt(cx, p.GetContentTop() + cy);
        return e == null ? null : new Element(e);
    }

    public sealed class Anon_Comparator_1 : Comparator<LayoutBox> {
		public readonly Layout outer__;
		public Anon_Comparator_1(Layout outer__) {
			this.outer__ = outer__;
		}
        /// <summary>
        /// Orders by page, then top y; page numbers are small, so subtraction cannot overflow.
        /// </summary>
        public int Compare(LayoutBox a, LayoutBox b) {
            if (a.GetPage() == b.GetPage()) {
                return JFloat.Compare(a.GetY(), b.GetY());
            }
            return a.GetPage() - b.GetPage();
        }
    }
}
