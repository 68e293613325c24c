using RallaLix.Engine.Html.Engine.Pd4ml;
using RallaLix.Java;
using RallaLix.Java.Util;


namespace RallaLix.Engine.Html.Engine.Paged
{
	/// <summary>
	///     Resolves a generated table of contents ({@code <!--@TOC ... @-->}): for every
	///     <see cref="RallaLix.Engine.Html.Engine.Pd4ml.Pd4mlExtensions.TocHeading"/> the page its element lands on is
	///     looked up from the rendered layout and recorded as a page-number string under the
	///     heading's destination id.
	/// </summary>
	public class TocResolver
	{
		/// <summary>
		/// Maps a heading's destination id to its page number as text.
		/// </summary>
		private readonly Java.Util.Map<string, string> pageNumbers;

		public TocResolver(List<Pd4mlExtensions.TocHeading> headings, List<Pd4mlExtensions.Toc
			> tocs, RenderedDocument rendered, List<Page> pages)
		{
			pageNumbers = new HashMap<string, string>();
			// page-number correction of the first table of contents, if any.
			int pageOffset = tocs.IsEmpty() ? 0 : tocs.Get(0).pncorr;
			for (int index = 0; index < headings.Size(); index++)
			{
				Pd4mlExtensions.TocHeading heading = headings.Get(index);
				List<Awt.Rectangle2D.Float> boxes = rendered.BoxesOf(heading.element);
				// Headings whose element produced no boxes get no entry, so PageFor(destId)
				// returns null for them.
				if (boxes.IsEmpty())
				{
					continue;
				}
				// The first box's top decides the page, so a heading split across pages counts on
				// the page where it starts.
				float top = boxes.Get(0).y;
				int pageNumber = PageFor(pages, top);
				// A result of 0 comes only from an empty page list, and such headings are skipped.
				if (pageNumber > 0)
				{
					pageNumbers.Put(heading.destId, Java.Lang.JString.ValueOf(pageNumber + pageOffset));
				}
			}
		}

		/// <summary>
		/// Scans from the last page backwards and returns the first page whose content top is at or
		/// above y. This relies on pages being ordered by increasing content top.
		/// </summary>
		private static int PageFor(List<Page> pages, float y)
		{
			for (int index = pages.Size() - 1; index >= 0; index--)
			{
				if (y >= pages.Get(index).GetContentTop())
				{
					return pages.Get(index).GetNumber();
				}
			}
			// A y above the first page's content top is attributed to the first page.
			return pages.IsEmpty() ? 0 : pages.Get(0).GetNumber();
		}

		public virtual string PageFor(string destId)
		{
			return pageNumbers.Get(destId);
		}
	}
}
