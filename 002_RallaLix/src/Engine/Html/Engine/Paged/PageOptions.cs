/*
 * Holds the pagination settings of a paged document, with chainable setters that return the same
 * instance. The page box for an index is resolved in PageBox: a per-page override wins over the
 * rolling size. ApplyPageRules then converts that size to points with pixelsPerPoint, lets the
 * document's @page rules set its size and margins, and converts the result back.
 * WidestContentWidth considers the default size and every override.
 */
using System.Collections.Generic;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Paged
{
	/// <summary>Covers the page size of a paged document: one default size plus optional per-page overrides (<c>SetPageSize(int,PageSize)</c>), and the other pagination settings.</summary>
	public class PageOptions
	{
		private PageSize defaultSize = PageSize.A4;

		/// <summary>
		/// Keyed by boxed page index; SetPageSize stores only non-negative indexes and removes the
		/// entry when given a null size.
		/// </summary>
		private readonly Map<int?, PageSize> pageSizes = new HashMap<int?, PageSize>(0);

		private bool paintPageBackground = true;

		private int maxPages = 2000;

		private bool honourBreakDirectives = true;

		private bool keepTrailingBlankPages = false;

		private int columns = 1;

		private PageRules pageRules;

		private bool pageCssSize = true;

		private bool pageCssMargins = true;

		/// <summary>
		/// Page sizes are divided by this to reach points, e.g. a width of 800 / (4/3) = 600
		/// points.
		/// </summary>
		private float pixelsPerPoint = 4f / 3f;

		public PageOptions() : base()
		{
		}

		public PageOptions(PageSize defaultSize) : base()
		{
			SetDefaultSize(defaultSize);
		}

		public virtual PageSize GetDefaultSize()
		{
			return defaultSize;
		}

		public virtual PageOptions SetDefaultSize(PageSize size)
		{
			// A null size falls back to A4, so defaultSize is never null.
			defaultSize = size == null ? PageSize.A4 : size;
			return this;
		}

		public virtual PageOptions SetPageSize(int pageIndex, PageSize size)
		{
			// A negative index is ignored rather than rejected, and the options are returned
			// unchanged.
			if (pageIndex < 0)
			{
				return this;
			}
			if (size == null)
			{
				pageSizes.Remove(JInteger.ValueOf(pageIndex));
			}
			else
			{
				pageSizes.Put(JInteger.ValueOf(pageIndex), size);
			}
			return this;
		}

		public virtual PageSize GetPageSizeOverride(int pageIndex)
		{
			return pageSizes.Get(JInteger.ValueOf(pageIndex));
		}

		public virtual bool HasOverrides()
		{
			return !pageSizes.IsEmpty();
		}

		public virtual Map<int?, PageSize> GetOverrides()
		{
			// Read-only view over the live map, so later SetPageSize calls show through it.
			return Collections.UnmodifiableMap(pageSizes);
		}

		public virtual bool IsPaintPageBackground()
		{
			return paintPageBackground;
		}

		public virtual PageOptions SetPaintPageBackground(bool paint)
		{
			paintPageBackground = paint;
			return this;
		}

		public virtual int GetMaxPages()
		{
			return maxPages;
		}

		public virtual PageOptions SetMaxPages(int maxPages)
		{
			// Values below 1, such as 0 or -5, become 1; the same clamp applies to columns.
			this.maxPages = JMath.Max(1, maxPages);
			return this;
		}

		public virtual int GetColumns()
		{
			return columns;
		}

		public virtual PageOptions SetColumns(int columns)
		{
			this.columns = JMath.Max(1, columns);
			return this;
		}

		public virtual bool IsHonourBreakDirectives()
		{
			return honourBreakDirectives;
		}

		public virtual PageOptions SetHonourBreakDirectives(bool honour)
		{
			this.honourBreakDirectives = honour;
			return this;
		}

		public virtual bool IsKeepTrailingBlankPages()
		{
			return keepTrailingBlankPages;
		}

		public virtual PageOptions SetKeepTrailingBlankPages(bool keep)
		{
			keepTrailingBlankPages = keep;
			return this;
		}

		public virtual PageRules GetPageRules()
		{
			return pageRules;
		}

		public virtual PageOptions SetPageRules(PageRules pageRules)
		{
			this.pageRules = pageRules;
			return this;
		}

		public virtual PageOptions SetCssPageBox(bool size, bool margins)
		{
			this.pageCssSize = size;
			this.pageCssMargins = margins;
			return this;
		}

		public virtual bool IsCssPageSize()
		{
			return pageCssSize;
		}

		public virtual bool IsCssPageMargins()
		{
			return pageCssMargins;
		}

		public virtual PageSize ApplyPageRules(PageSize @base, int index, string name, bool blank, bool keepSize)
		{
			// keepSize blocks only the CSS size; CSS margins can still apply on their own.
			bool applySize = pageCssSize && !keepSize;
			// Returns the base size untouched when there are no rules, or when neither the size
			// nor the margins may change.
			if (pageRules == null || pageRules.IsEmpty() || (!applySize && !pageCssMargins))
			{
				return @base;
			}
			PageRules.Context ctx = pageRules.Context_(index, name, blank);
			// No matching declaration for this index, name and blank state leaves the base size as
			// it is.
			if (ctx.properties.IsEmpty())
			{
				return @base;
			}
			float px = GetPixelsPerPoint();
			float[] pt = new float[] { @base.GetWidth() / px, @base.GetHeight() / px, @base.GetMarginTop() / px, @base.GetMarginRight() / px, @base.GetMarginBottom() / px, @base.GetMarginLeft() / px };
			float[] sized = PageRules.Apply(ctx, pt, applySize, pageCssMargins);
			PageSize result = @base;
			// The page is rebuilt only for values that changed. A size taken from CSS also clears
			// the rotated-by-directive flag.
			if (sized[0] != pt[0] || sized[1] != pt[1])
			{
				result = result.WithSize(sized[0] * px, sized[1] * px).WithRotatedByDirective(false);
			}
			// The four margins are compared and replaced as a group, converted back with the same
			// factor.
			if (sized[2] != pt[2] || sized[3] != pt[3] || sized[4] != pt[4] || sized[5] != pt[5])
			{
				result = result.WithMargins(sized[2] * px, sized[3] * px, sized[4] * px, sized[5] * px);
			}
			return result;
		}

		public virtual PageSize PageBox(int index, PageSize rolling, string name, bool blank)
		{
			PageSize po = GetPageSizeOverride(index);
			PageSize effective = po != null ? po : rolling;
			PageSize defaultS = GetDefaultSize();
			// Without an override, a rolling size that differs from the default by half a unit or
			// more in either dimension keeps its size. For example, a width of 800 against 794
			// keeps the size, while CSS margins may still apply.
			bool keepSize = po == null && (JMath.Abs(rolling.GetWidth() - defaultS.GetWidth()) >= 0.5f || JMath.Abs(rolling.GetHeight() - defaultS.GetHeight()) >= 0.5f);
			return ApplyPageRules(effective, index, name, blank, keepSize);
		}

		/// <summary>The widest content width: the default page's content box or any per-page override's content box, whichever is wider.</summary>
		public virtual float WidestContentWidth()
		{
			float widest = defaultSize.GetContentWidth();
			foreach (PageSize ps in pageSizes.Values())
			{
				widest = JMath.Max(widest, ps.GetContentWidth());
			}
			return widest;
		}

		public virtual float GetPixelsPerPoint()
		{
			return pixelsPerPoint;
		}

		public virtual PageOptions SetPixelsPerPoint(float pixelsPerPoint)
		{
			// Zero, negative and NaN values are ignored, keeping the previous factor.
			if (pixelsPerPoint > 0f)
			{
				this.pixelsPerPoint = pixelsPerPoint;
			}
			return this;
		}
	}
}
