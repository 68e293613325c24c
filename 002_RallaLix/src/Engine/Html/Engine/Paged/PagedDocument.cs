using System;
using RallaLix.Awt;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Layout;
using RallaLix.Engine.Html.Engine.Pd4ml;
using RallaLix.Engine.Html.Engine.Paint;

namespace RallaLix.Engine.Html.Engine.Paged
{
	/// <summary>The multi-page counterpart of <see cref="RenderedDocument">RenderedDocument
	/// 	</see></summary>
	public class PagedDocument
	{
		/// <summary>
		/// Artifact markers for the PDF tagger (headers and footers are pagination, backgrounds are
		/// page artifacts) and the tag of the root's content child.
		/// </summary>
		private static class StructureElementName
		{
			/// <summary>Never filled: the members read from here are hidden strings.</summary>
			private static string[] slots;

			internal static string Header => slots[0];

			internal static string Footer => slots[1];

			internal static string Background => slots[2];

			internal static string DocumentFragment => slots[3];
		}

		/// <summary>
		/// The shared source tree: one segment in the common case; several when the target's link
		/// scope or window size differs from the source render's (such targets are segmented, see
		/// class doc). Never empty; never null.
		/// </summary>
		private readonly RallaLix.Java.Util.List<RenderedDocument> segments;

		private readonly RallaLix.Java.Util.List<Page> pages;

		private readonly PageOptions options;

		/// <summary>
		/// Tolerance (px) on the viewport width, so a layout engine's rounding never flags a
		/// segment whose viewport is effectively the source width as needing a stretch.
		/// </summary>
		private const float ViewportTolerance = 0.5f;

		private RallaLix.Java.Util.List<PageMarkupResolver> headers;

		private MarginBoxes marginBoxes;

		private RallaLix.Java.Util.List<PageMarkupResolver> footers;

		/// <summary>
		/// Per-page full-page backgrounds painted beneath the page content, before margins;
		/// index space mirrors the header/footer one. Stamped with {@code number} and
		/// {@code numbers} like any other markup area. Null, or its element
		/// null, for pages with no <c>@background</c> rule.
		/// </summary>
		private RallaLix.Java.Util.List<PageMarkupResolver> backgrounds;

		private FootnoteResolver footnotes;

		private EndnoteResolver endnotes;

		private WatermarkResolver watermarks;

		private PageNumberResolver pageNumbers;

		/// <summary>
		/// Physical (non-pseudo-column) page count, memoised after
		/// the first resolution; {@code -1} until computed. The page number of a given physical
		/// page never changes, so the count is stable across every render of this document.
		/// </summary>
		private int physicalPages = -1;

		/// <summary>
		/// Whether per-page backgrounds, headers, footers and watermarks paint in
		/// <see cref="PaintPage">PaintPage</see>. Disabled by <see cref="PaintColumn">PaintColumn</see>
		/// for pseudo-column slices — those sheets paint the full page markup
		/// themselves (clipped per column rect) and their content rows must clip to
		/// the column, not the whole sheet.
		/// </summary>
		private bool paintPageMarkup = true;

		/// <summary>
		/// Whether header/footer markup paints beneath the margin boxes. Cleared
		/// when the PDF renderer relocates it outside the body content rect — the
		/// per-page sub-documents carry no markup, so both passes would match.
		/// </summary>
		private bool paintHeaderFooter = true;

		/// <summary>
		/// Whether footnote/endnote markup paints in the margin band. Endnotes use the
		/// same plumbing (resolver + multi-page slice) but the PDF renderer paints their
		/// multi-page slice glyphs itself per slice, so the markup paint must skip the
		/// band there; footnotes paint in the band on both pipelines.
		/// </summary>
		private bool paintNoteMarkup = true;

		public PagedDocument(RenderedDocument document, RallaLix.Java.Util.List<Page> pages, PageOptions options
			)
			: this(RallaLix.Java.Util.Collections.SingletonList<RenderedDocument>(document), pages, options)
		{
		}

		public PagedDocument(RallaLix.Java.Util.List<RenderedDocument> segments, RallaLix.Java.Util.List<Page
			> pages, PageOptions options)
		{
			// Copied before wrapping, so later changes to the caller's list never reach this
			// document's segments.
			this.segments = RallaLix.Java.Util.Collections.UnmodifiableList(new RallaLix.Java.Util.ArrayList<RenderedDocument
				>(segments));
			// Wrapped but not copied, so the caller's list still backs this document's pages; the
			// page-count memo assumes it does not change.
			this.pages = RallaLix.Java.Util.Collections.UnmodifiableList(pages);
			// A null options argument is replaced with defaults, so options is never null.
			this.options = options == null ? new PageOptions() : options;
		}

		/// <summary>
		/// The source tree — segment 0, which is where a fragment's fixed header/footer
		/// templates live and which the fragment-continuation placement reads. Callers that
		/// paint or measure page content must use <see cref="DocumentFor">DocumentFor</see>
		/// instead, because segments past 0 hold this document's own target-resolution subtree.
		/// </summary>
		public virtual RenderedDocument GetDocument()
		{
			// Segment 0 always exists: the list is a copy of the constructor's input and is never
			// empty.
			return segments.Get(0);
		}

		/// <summary>
		/// Every segment's source tree, source-first. More than one entry exactly when the
		/// target's link scope or window size forced segmented printing; each must be released
		/// with <code>releaseBuffer()</code> once the document is done.
		/// </summary>
		public virtual RallaLix.Java.Util.List<RenderedDocument> GetSegments()
		{
			return segments;
		}

		/// <summary>
		/// The source tree a page's content paints from — its <see cref="Page.GetSegmentIndex">Page.GetSegmentIndex</see>
		/// segment. An out-of-range index falls back to the source tree.
		/// </summary>
		public virtual RenderedDocument DocumentFor(Page page)
		{
			int n = page.GetSegmentIndex();
			// Any index outside the segment list, negative included, paints from the source tree
			// rather than throwing.
			return segments.Get(n >= 0 && n < segments.Size() ? n : 0);
		}

		/// <summary>
		/// The extra engine stretch a page's re-flow applied, over the source-width flow: the
		/// page segment's viewport width over this instance's source viewport width. {@code 1}
		/// when the segment kept the source width (the common case) or carries no viewport record
		/// — the caller then leaves its own source stretch untouched.
		/// </summary>
		public virtual float SegmentStretch(Page page)
		{
			float width = DocumentFor(page).GetViewportWidth();
			float sourceWidth = segments.Get(0).GetViewportWidth();
			// A missing record (a width of zero or less) or one within the tolerance of the source
			// yields 1, so no extra stretch applies.
			if (width <= 0f || JMath.Abs(width - sourceWidth) <= ViewportTolerance)
			{
				return 1f;
			}
			PageSize size = page.GetSize();
			// Dividing the page's content width by the segment's viewport gives the scale that
			// fits the wider re-flow onto the page; e.g. content width 500 and viewport 1000 give
			// 0.5. A page rotated by a directive uses its PageSize content width instead of its
			// physical one.
			return (size.IsRotatedByDirective() ? size.GetContentWidth() : page.GetPhysicalContentWidth
				()) / width;
		}

		public virtual void SetMarginBoxes(MarginBoxes marginBoxes)
		{
			this.marginBoxes = marginBoxes;
		}

		public virtual void SetPageMarkup(PageMarkupResolver headers, PageMarkupResolver footers
			)
		{
			this.headers = headers == null ? null : RallaLix.Java.Util.Collections.SingletonList(headers
				);
			this.footers = footers == null ? null : RallaLix.Java.Util.Collections.SingletonList(footers
				);
		}

		public virtual void SetPageMarkup(RallaLix.Java.Util.List<PageMarkupResolver> headers
			, RallaLix.Java.Util.List<PageMarkupResolver> footers)
		{
			this.headers = headers;
			this.footers = footers;
		}

		public virtual void SetPageBackground(PageMarkupResolver background)
		{
			this.backgrounds = background == null ? null : RallaLix.Java.Util.Collections.SingletonList
				(background);
		}

		public virtual void SetPageBackground(RallaLix.Java.Util.List<PageMarkupResolver
			> background)
		{
			this.backgrounds = background;
		}

		/// <summary>The per-page markup resolver for a page, clamping the index — null when unset.</summary>
		private static PageMarkupResolver MarkupFor(RallaLix.Java.Util.List<PageMarkupResolver
			> markups, Page page)
		{
			if (markups == null || markups.IsEmpty())
			{
				return null;
			}
			int n = page.GetSegmentIndex();
			// Uses the same segment index as DocumentFor, so each segment can carry its own markup
			// resolver; a short list falls back to entry 0.
			return markups.Get(n >= 0 && n < markups.Size() ? n : 0);
		}

		public virtual void SetFootnotes(FootnoteResolver footnotes)
		{
			this.footnotes = footnotes;
		}

		public virtual FootnoteResolver GetFootnoteResolver()
		{
			return footnotes;
		}

		public virtual void SetEndnotes(EndnoteResolver endnotes)
		{
			this.endnotes = endnotes;
		}

		public virtual EndnoteResolver GetEndnoteResolver()
		{
			return endnotes;
		}

		public virtual void SetWatermarks(WatermarkResolver watermarks)
		{
			this.watermarks = watermarks;
		}

		/// <summary>
		/// Attaches the TOC sidecar every segment's painter draws from, so the pager attaches it
		/// once rather than to each segment painter separately. A no-track document passes the
		/// resolver it carries itself.
		/// </summary>
		public virtual void SetToc(TocResolver toc)
		{
			for (int i = 0; i < segments.Size(); i++)
			{
				// Every segment's painter gets the same resolver, since any page may paint from
				// any segment.
				segments.Get(i).GetPainter().SetTocResolver(toc);
			}
		}

		/// <summary>
		/// Releases the pixel buffer of the next page's source tree above that page's content
		/// top, once the pages before it are rendered. A no-op for the first index and for an
		/// index past the last page.
		/// </summary>
		public virtual void ReleaseBefore(int nextIndex)
		{
			// Index 0 has no earlier pages to free, and an index at or past the page count has no
			// next page.
			if (nextIndex <= 0 || nextIndex >= pages.Size())
			{
				return;
			}
			Page next = pages.Get(nextIndex);
			// Frees the buffer only above the next page's content top; rows it still needs stay
			// resident.
			DocumentFor(next).ReleaseAbove(next.GetContentTop());
		}

		/// <summary>The per-page page-number resolver, or null when no page carries a page number.
		/// 	</summary>
		public virtual PageNumberResolver GetPageNumbers()
		{
			return pageNumbers;
		}

		public virtual void SetPageNumbers(PageNumberResolver resolver)
		{
			this.pageNumbers = resolver;
			// The resolver is kept here and pushed to every segment painter, so GetPageNumbers and
			// all painters agree.
			for (int i = 0; i < segments.Size(); i++)
			{
				segments.Get(i).GetPainter().SetPageNumberResolver(resolver);
			}
		}

		public virtual PageOptions GetOptions()
		{
			return options;
		}

		/// <summary>
		/// Counts pages that have no pseudo-column index of their own
		/// ({@code column}=0) — i.e. the number of physical pages, used for
		/// {@code numbers} and per-page rule context. Identical to {@code pages.size()}
		/// when pseudo-columns are off (every page has {@code column}=0).
		/// </summary>
		public static int PhysicalPageCount(RallaLix.Java.Util.List<Page> pages)
		{
			int n = 0;
			for (int i = 0; i < pages.Size(); i++)
			{
				// A column of zero or less is a physical page; pseudo-column slices with positive
				// columns are not counted.
				if (pages.Get(i).GetColumn() <= 0)
				{
					n++;
				}
			}
			return n;
		}

		/// <summary>The memoised physical page count (the engine's <code>numbers</code> value), resolved once from the page list.
		/// 	</summary>
		private int PhysicalPageTotal()
		{
			// Computed on first use only, from the page list held at that time.
			if (physicalPages < 0)
			{
				physicalPages = PhysicalPageCount(pages);
			}
			return physicalPages;
		}

		/// <summary>
		/// Paints just the <b>content band</b> of one pseudo-column slice into the
		/// supplied 2D context — the multi-column renderers'
		/// painter. Per-page backgrounds, headers, footers and watermarks are
		/// suppressed for the duration: a multi-column renderer composes the full
		/// page markup once on its full-page sheet and paints only this band per
		/// column into a clipped sub-region, so the markup would otherwise paint
		/// the whole sheet once per column (a header drawn N times, a full-bleed
		/// background over the gaps).
		/// </summary>
		public virtual void PaintColumn(Graphics2D g, int index)
		{
			// Both flags are restored in finally, so an exception from PaintPage never leaves
			// later full-page paints with their markup disabled.
			bool n = paintPageMarkup;
			bool o = paintHeaderFooter;
			paintPageMarkup = false;
			paintHeaderFooter = false;
			try
			{
				PaintPage(g, index);
			}
			finally
			{
				paintPageMarkup = n;
				paintHeaderFooter = o;
			}
		}

		/// <summary>
		/// Paints what lies beneath the content on a multi-column renderer's full-page sheet:
		/// the white sheet canvas (when page backgrounds paint), the page's per-page background
		/// markup, and its header and footer markup. The content bands are painted per column
		/// afterwards.
		/// </summary>
		public virtual void PaintSheetUnder(Graphics2D g, int index, PageSize sheet)
		{
			Page page = pages.Get(index);
			TargetRenderContext tagger = DocumentFor(page).GetPainter().GetTagger();
            if (options.IsPaintPageBackground())
            {
                g.SetColor(Color.WHITE);
                g.FillRect(0, 0, JMath.Round(sheet.GetWidth()), JMath.Round(sheet.GetHeight()));
            }
            // Per-page declared page background — painted over the whole sheet, beneath the margins.
			PageMarkupResolver background = MarkupFor(backgrounds, page);
			if (background != null)
			{
				PaintPageBackground(g, page, sheet, tagger, background);
			}
			string numberStr = JString.ValueOf(page.GetNumber());
			string numbersStr = JString.ValueOf(PhysicalPageTotal());
			float contentTop = page.GetContentTop();
			float contentWidth = sheet.GetContentWidth();
			PageMarkupResolver headers = MarkupFor(this.headers, page);
			Pd4mlExtensions.PageArea area = headers == null ? null : headers.Resolve(page.GetNumber
				(), PhysicalPageTotal(), contentTop);
			if (area != null)
			{
				float height = headers.HeightOf(area, contentWidth);
				float width = headers.WidthOf(area, contentWidth);
				RenderedDocument markup = headers.Render(area, numberStr, numbersStr, width);
				// The markup's own height wins only when it exceeds the reserve by more than the
				// tolerance, so sub-pixel layout rounding never changes the painted box.
				float drawn = markup.GetHeight() > height + ViewportTolerance ? markup.GetHeight() : height;
				if (tagger != null)
				{
					tagger.StartArtifact(null, width, drawn, null, StructureElementName.Header);
				}
				Paint(g, markup, sheet.GetMarginLeft(), sheet.GetMarginTop(), width, drawn);
                if (tagger is { })
                {
                    tagger.EndArtifact();
                }
            }
            var footers = MarkupFor(this.footers, page);
            var fpArea = footers == null ? null : footers.Resolve(page.GetNumber(), PhysicalPageTotal(), contentTop);
            if (fpArea != null)
            {
                float height = footers.HeightOf(fpArea, contentWidth);
                float width = footers.WidthOf(fpArea, contentWidth);
                RenderedDocument markup = footers.Render(fpArea, numberStr, numbersStr, width);
                float drawn = markup.GetHeight() > height + ViewportTolerance ? markup.GetHeight() : height;
                if (tagger is { })
                {
                    tagger.StartArtifact(null, width, drawn, null, StructureElementName.Footer);
                }
                // Bottom-anchor the drawn box so inflated text stays in the margin band.
                float top = sheet.GetHeight() - sheet.GetMarginBottom() - drawn;
                Paint(g, markup, sheet.GetMarginLeft(), top, width, drawn);
                if (tagger is { })
                {
                    tagger.EndArtifact();
                }
            }
        }

        /// <summary>
        /// Paints a page's watermarks over a multi-column renderer's full-page
        /// sheet.
        /// </summary>
        public virtual void PaintSheetOver(Graphics2D g, int index, PageSize sheet)
        {
            if (watermarks is null) return;
            Page page = pages.Get(index);
            PaintWatermarks(g, page, sheet, DocumentFor(page).GetPainter().GetTagger());
        }

        public virtual int GetPageCount()
		{
			return pages.Size();
		}

		public virtual RallaLix.Java.Util.List<Page> GetPages()
		{
			return pages;
		}

		public virtual Page GetPage(int index)
		{
			return pages.Get(index);
		}

		public virtual string GetTitle()
		{
			return GetDocument().GetTitle();
		}

		/// <summary>
		/// The vertical extent, in pixels, of all pages rendered one under another with the given
		/// gap between them — the height a single full-width image of the whole document takes.
		/// </summary>
		public virtual int GetStackedHeight(int gap)
		{
			int height = 0;
			for (int i = 0; i < pages.Size(); i++)
			{
				height += pages.Get(i).GetPixelHeight() + gap;
			}
			// The last page has no trailing gap; with no pages the sum is 0 and the result is
			// clamped to 0 rather than -gap.
			return JMath.Max(0, height - gap);
		}

		/// <summary>The width, in pixels, of the widest page.</summary>
		public virtual int GetWidestPage()
		{
			// Starts at 1, so an empty document still gives a width usable for an image.
			int width = 1;
			for (int i = 0; i < pages.Size(); i++)
			{
				width = JMath.Max(width, pages.Get(i).GetPixelWidth());
			}
			return width;
		}

		/// <summary>Rasterizes one page at 1:1 (100% — one pixel per point) into a new image.</summary>
		public virtual BufferedImage RenderPage(int index)
		{
			return RenderPage(index, 1f);
		}

		/// <summary>
		/// Rasterizes one page at the given scale: {@code 2f} supersamples at 200%, {@code 0.5f}
		/// downsamples at 50%. Graphics2D is scalable, so the scale multiplies the transform and
		/// the reflow point base stays 72, and the image is sized to the scaled page.
		/// </summary>
		public virtual BufferedImage RenderPage(int index, float scale)
		{
			Page page = pages.Get(index);
			// A zero or negative scale falls back to 1:1 rather than producing an empty or
			// mirrored image.
			float s = scale <= 0f ? 1f : scale;
			// Each side is rounded and kept at least 1 pixel, since an image cannot have a zero
			// size.
			int width = JMath.Max(1, JMath.Round(page.GetPixelWidth() * s));
			int height = JMath.Max(1, JMath.Round(page.GetPixelHeight() * s));
			BufferedImage image = new BufferedImage(width, height, BufferedImage.TYPE_INT_RGB
				);
			Graphics2D g = image.CreateGraphics();
			try
			{
				if (s != 1f)
				{
					g.Scale(s, s);
				}
				PaintPage(g, index);
			}
			finally
			{
				g.Dispose();
			}
			return image;
		}

		/// <summary>Paints one page within its margin box, at the document's 72 points-per-inch scale.
		/// 	</summary>
		/// <param name="g">a graphics context the caller has already placed (translated/clipped) for the page
		/// 	</param>
		public virtual void PaintPage(Graphics2D g, int index)
		{
			Page page = pages.Get(index);
			PageSize size = page.GetSize();
			RenderedDocument document = DocumentFor(page);
			TargetRenderContext tagger = document.GetPainter().GetTagger();
			// The background artifact opens whenever backgrounds paint and a tagger exists, even
			// when the white sheet fill is skipped for a column slice, so tagging stays balanced
			// with the EndArtifact below.
			bool backgroundArtifact = options.IsPaintPageBackground() && tagger is not null;
			if (backgroundArtifact)
			{
				tagger.StartArtifact(null, size.GetWidth(), size.GetHeight(), null, StructureElementName.Background);
			}
            // A column slice skips the white sheet fill; its full-page sheet already laid that
            // down, and refilling here would whiten the neighbouring columns.
            if (options.IsPaintPageBackground() && paintPageMarkup)
			{
				g.SetColor(Color.WHITE);
				g.FillRect(0, 0, JMath.Round(size.GetWidth()), JMath.Round(size.GetHeight()));
			}
            if (options.IsPaintPageBackground())
			{
				Color backgroundColor = document.GetPageBackgroundColor();
                // A fully transparent page colour paints nothing, so the fill is skipped.
                if (backgroundColor.GetAlpha() > 0)
				{
					g.SetColor(backgroundColor);
					g.FillRect
					(
						JMath.Round(size.GetMarginLeft()),
						JMath.Round(size.GetMarginTop()),
						JMath.Round(size.GetContentWidth()),
						JMath.Round(size.GetContentHeight())
					);
				}
                ComputedStyle pageBackgrounds = document.GetPageBackgroundLayers();
				if (pageBackgrounds != null) {
					document.GetPainter().PaintBackgroundLayers(g, pageBackgrounds, new Rectangle2D.Float
						(JMath.Round(size.GetMarginLeft()), JMath.Round(size.GetMarginTop()), JMath.Round
						(size.GetContentWidth()), JMath.Round(size.GetContentHeight())));
				}
			}
			if (backgroundArtifact)
			{
				tagger.EndArtifact();
			}
			TargetRenderContext markupTagger = document.GetPainter().GetTagger();
            // A page may carry a declared per-page background markup — painted over
            // whatever defaults the branches above laid down.
            PageMarkupResolver background = MarkupFor(backgrounds, page);
			if (background != null && paintPageMarkup)
			{
				PaintPageBackground(g, page, size, markupTagger, background);
			}
			// The stretch and markup pass run only when there is something to paint: header or
			// footer resolvers, footnotes on this page, or an endnote slice.
			if ((this.headers != null && !this.headers.IsEmpty()) || (this.footers != null && !this.footers.IsEmpty()) || !page.GetFootnotes().IsEmpty() || page.GetEndnoteSliceHeight() > 0f)
			{
				float sourceWidth = segments.Get(0).GetViewportWidth();
				// A viewport within the tolerance of the source width paints at 1:1; a zero or
				// negative viewport means no record and also paints unscaled.
				if (document.GetViewportWidth() > 0f && JMath.Abs(document.GetViewportWidth() - sourceWidth) > ViewportTolerance)
				{
					// A wider-window sub-document: its markup paints under the layout stretch that
					// maps the sub-document width onto the source width, with the margins on the
					// stretched axis scaled back so the placement matches across segments.
					float stretch = size.IsRotatedByDirective() ? document.GetViewportWidth() / size.GetContentWidth() : document.GetViewportWidth() / page.GetPhysicalContentWidth();
					// Rotated, the inline axis is vertical, so the right and left margins are
					// rescaled; otherwise the top and bottom ones. Only the axis the stretch
					// compensates for changes.
					PageSize source = size.IsRotatedByDirective() ? size.WithMargins(size.GetMarginTop(),
						size.GetMarginRight() / stretch, size.GetMarginBottom(), size.GetMarginLeft() / stretch)
						: size.WithMargins(size.GetMarginTop() / stretch, size.GetMarginRight(), size.GetMarginBottom
						() / stretch, size.GetMarginLeft());
					AffineTransform saved = g.GetTransform();
					try
					{
						g.Scale(stretch, stretch);
						PaintMarkups(g, page, source, markupTagger);
					}
					finally
					{
						g.SetTransform(saved);
					}
				}
				else
				{
					PaintMarkups(g, page, size, markupTagger);
				}
			}
            // Margin boxes are gated with the page markup: a pseudo-column slice leaves them to
            // its full-page sheet, so the per-slice bands would otherwise stamp them once per column.
            if (marginBoxes is not null && paintPageMarkup && options.GetPageRules() != null)
            {
                marginBoxes.Paint(g, options.GetPageRules().Context_(page.GetIndex(), page.GetPageName(), page.IsBlank()), page
                    .GetPageBox(), page.GetNumber(), PhysicalPageTotal(), markupTagger);
            }
			if (page.GetRepeatedHeaderHeight() > 0f)
			{
				float top = page.GetRepeatedHeaderTop();
				float band = page.GetRepeatedHeaderHeight();
				AffineTransform saved = g.GetTransform();
				try
				{
					// The translation maps the document row at top onto the band just above the
					// content top: the band's first row lands at the top margin minus its height.
					g.Translate(size.GetMarginLeft(), size.GetMarginTop() - band - top);
					document.Paint(g, new Rectangle2D.Float(0f, top, size.GetContentWidth(), band), !options.IsPaintPageBackground());
				}
				finally
				{
					g.SetTransform(saved);
				}
			}
            if (!page.IsBlank() && page.GetContentHeight() > 0f)
			{
                float width = size.GetContentWidth();
                // Clamped to the content box, so a page whose stored content runs past the page
                // size never paints into the bottom margin.
                float height = JMath.Min(size.GetContentHeight(), page.GetContentHeight());
                // Shield a continued box's bottom border from the cut-slice paint below: with
                // it open, the page's last content row drew the bottom border straight off the
                // buffer's bottom edge at every page boundary; with it shielded, we repaint that
                // band ourselves over the foreign row, clipped to this page. Only
                // a continued fragment brings repaint geometry — a self-drawable one pays nothing.
                AffineTransform saved = g.GetTransform();
				try
				{
					// Maps the page's content top in the source document onto the top margin, so
					// each page paints its own vertical slice of one shared document.
					g.Translate(size.GetMarginLeft(), size.GetMarginTop() - page.GetContentTop());
					Box shieldedBottom = ShieldedBorderOwner(document);
					// The suppression is cleared in finally, so a throwing paint never leaves the
					// painter skipping that border on later pages.
					document.GetPainter().SetSuppressBorderFor(shieldedBottom);
					try
					{
						document.Paint(
							g,
							new Rectangle2D.Float(0f, page.GetContentTop(), width, height),
							!options.IsPaintPageBackground()
						);
					}
					finally
					{
						document.GetPainter().SetSuppressBorderFor(null);
					}
                    if (shieldedBottom is { })
                    {
                        // Tells the repaint whether this is the final page, letting the painter
                        // close the border only there.
                        RepaintBorderBand(g, document, shieldedBottom, page, size, index == pages.Size() - 1);
                    }
                }
                finally
				{
					g.SetTransform(saved);
				}
			}
			if (watermarks is not null && paintPageMarkup)
			{
				PaintWatermarks(g, page, size, markupTagger);
			}
		}

		/// <summary>
		/// The child box of {@code document}'s root that owns the border to shield from the
		/// cut-slice paint: the block a continued fragment descends from, i.e. the root's
		/// non-anonymous direct child. Null when there is none; for a self-drawn fragment it is
		/// null anyway, because the fragment's descent backlink is cleared.
		/// </summary>
		private static Box ShieldedBorderOwner(RenderedDocument document)
		{
			Box root = document.GetRootBox();
			if (root == null)
			{
				return null;
			}
			Box owner = null;
			RallaLix.Java.Util.List<Box> children = root.GetChildren();
			// The loop stops at the first matching child, so later fragment children are never
			// considered.
			for (int i = 0; i < children.Size() && owner == null; i++)
			{
				Box child = children.Get(i);
				if (child.element != null && JString.Equals(StructureElementName.DocumentFragment, child.element.GetTagName()))
				{
					owner = child;
				}
			}
            if (owner == null || owner.style == null)
            {
                return null;
            }
            // A transformed box is painted by the renderer's own orientation step rather than
            // by repaintBorderBand, so shielding and repainting it would only lose its border.
            if (Painter.TransformOf(owner, owner.style) != null)
            {
                return null;
            }
            // With every border width at zero there is no border to shield, so no repaint geometry
            // is computed.
            if (owner.border.top <= 0f && owner.border.right <= 0f && owner.border.bottom <= 0f && owner.border.left <= 0f)
            {
                return null;
            }

            return owner;
        }

        /// <summary>
        /// Repaints the owner's bottom border band once its resume row is painted on this page.
        /// The band is cut at the page content bottom so it only draws where a
        /// gap precedes the bottom margin — a next page still carrying rows paints its own
        /// slice there first, and painting underneath would open a hairline black seam. The
        /// painter is told whether this is the document's final page. The caller's translate/clip is unchanged.
        /// </summary>
        private static void RepaintBorderBand(Graphics2D g, RenderedDocument document, Box owner, Page page, PageSize size, bool last)
        {
            Rectangle2D.Float borderBox = owner.BorderRect();
            float contentTop = page.GetContentTop();
            float contentBottom = contentTop + size.GetContentHeight();
            // The bottom edge counts as on this page only when the border box's y lies within this
            // page's content slice, with the tolerance below its top; otherwise the band starts at
            // the content top.
            bool bottomPaged = borderBox.y >= contentTop - ViewportTolerance && borderBox.y < contentBottom;
            float bandTop = bottomPaged ? borderBox.y : contentTop;
            // A band of zero or negative height has nothing to draw.
            if (contentBottom <= bandTop)
            {
                return;
            }

            Rectangle2D.Float band = new Rectangle2D.Float(borderBox.x, bandTop, borderBox.width,
                contentBottom - bandTop);
            document.GetPainter().PaintBorderBand(g, owner, band, bottomPaged, last);
        }

        /// <summary>
        /// Paints a page's per-page full-page background markup, with <code>{numbers}</code>
        /// bound to this document's page count and <code>{number}</code> to the page. The markup
        /// is laid out one pixel larger than the page and placed half a pixel beyond each edge,
        /// so no seam shows along the page border. Nothing paints when the resolver has no
        /// markup for the page.
        /// </summary>
        private void PaintPageBackground(Graphics2D g, Page page, PageSize size, TargetRenderContext tagger, PageMarkupResolver markups)
        {
            int count = PhysicalPageTotal();
            int number = page.GetNumber();
            float contentTop = page.GetContentTop();
            Pd4mlExtensions.PageArea area = markups.Resolve(number, count, contentTop);
            if (area == null)
            {
                return;
            }

            // Laying the markup out one pixel larger and offset half a pixel on each side gives
            // half a pixel of overlap along every edge; e.g. a 612-wide page paints from -0.5 to
            // 612.5.
            float left = -0.5f;
            float top = -0.5f;
            float width = size.GetWidth() + 1f;
            float height = size.GetHeight() + 1f;
            RenderedDocument markup = markups.RenderFullPage(area, JString.ValueOf(number), JString.ValueOf(count
                ), width, height);
            if (tagger != null)
            {
                tagger.StartArtifact(null, width, height, null, StructureElementName.Background);
            }

            Paint(g, markup, left, top, width, height);
            if (tagger != null)
            {
                tagger.EndArtifact();
            }
        }

        /// <summary>
        /// Paints the page's watermarks — a full-page background markup per applicable entry,
        /// above the content band. <code>numbers</code>/<code>number</code> bind to the page;
        /// a homepage-only (absent) watermark paints on blank pages too.
        /// </summary>
        private void PaintWatermarks(Graphics2D g, Page page, PageSize size, TargetRenderContext tagger)
        {
            int count = PhysicalPageTotal();
            int number = page.GetNumber();
            RallaLix.Java.Util.List<Pd4mlExtensions.Watermark> marks = this.watermarks.ForPage(number,
                count, true);
            for (int i = 0; i < marks.Size(); i++)
            {
                Pd4mlExtensions.Watermark mark = marks.Get(i);
                RenderedDocument markup = watermarks.Render(mark, JString.ValueOf(number), JString.ValueOf(count
                    ), size.GetContentWidth());
                AffineTransform saved = g.GetTransform();
                Composite savedComposite = g.GetComposite();
                if (tagger != null)
                {
                    // Open the artifact before positioning the mark.
                    tagger.StartArtifact(null, markup.GetWidth(), markup.GetHeight(), null,
                        null);
                }

                try
                {
                    float px = options.GetPixelsPerPoint();
                    // The mark's position is in points, converted to device pixels with the
                    // option's pixel ratio before rotation and scale apply around that origin.
                    g.Translate(mark.left * px, mark.top * px);
                    if (mark.angle != 0f)
                    {
                        g.Rotate(JMath.ToRadians(mark.angle));
                    }

                    // Scale 1 is a no-op, and zero or negative scales are ignored rather than
                    // collapsing or mirroring the mark.
                    if (mark.scale != 1f && mark.scale > 0f)
                    {
                        g.Scale(mark.scale, mark.scale);
                    }

                    // Opacity is clamped to [0, 1]; a fully opaque mark keeps the existing
                    // composite untouched.
                    float alpha = JMath.Max(0f, JMath.Min(1f, mark.opacity));

                    if (alpha < 1f)
                    {
                        g.SetComposite(AlphaComposite.GetInstance(AlphaComposite.SRC_OVER, alpha));
                    }

                    markup.Paint(g, new Rectangle2D.Float(0f, 0f, markup.GetWidth(), markup.GetHeight
                        ()), false);
                }

                finally
                {
                    // Composite and transform are restored per mark, so one mark's rotation, scale
                    // or alpha never leaks onto the next.
                    g.SetComposite(savedComposite);
                    g.SetTransform(saved);
                    if (tagger != null)
                    {
                        tagger.EndArtifact();
                    }
                }
            }
        }

        /// <summary>
        /// Paints only the page's per-page full-page background markup, within an
        /// already-translated page-space graphics context, WITHOUT the engine body-background-color background. Used by the PDF renderer (which paints that on its
        /// background canvas instead) and by the multi-column renderers (which paint the full
        /// page background once on the page canvas). Returns false — painting nothing — when the
        /// page resolves no per-page background.
        /// </summary>
        public virtual bool PaintPageBackground(Graphics2D g, Page page)
        {
			PageMarkupResolver resolver = MarkupFor(backgrounds, page);
			// Resolving first lets the method report false without painting when this page has no
			// area.
			if (resolver == null || resolver.Resolve(page.GetNumber(), PhysicalPageTotal(), page.GetContentTop()) == null)
			{
				return false;
			}
			PaintPageBackground(g, page, page.GetSize(), null, resolver);
            return true;
        }

        /// <summary>
        /// Paints only the page's watermarks, within an already-translated page-space graphics
        /// context, over a content band. Returns false — painting nothing — when none applies.
        /// </summary>
        public virtual bool PaintWatermarks(Graphics2D g, Page page)
        {
            // The emptiness check uses the same ForPage arguments as the paint, so true means at
            // least one mark was painted.
            if (watermarks is null || watermarks.ForPage(page.GetNumber(), PhysicalPageTotal(), true).IsEmpty()) return false;
            PaintWatermarks(g, page, page.GetSize(), null);
            return true;
        }

        /// <summary>
        /// The watermarks applicable to a page, for callers holding no per-page graphics context
        /// (the PDF renderer, which paints each tiling/free watermark with its own sub-transform,
        /// offset mode and document capture) — the same set
        /// <see cref="PaintWatermarks(Graphics2D, Page)">PaintWatermarks(Graphics2D, Page)
        /// 	</see>
        /// paints. Empty when none of the
        /// document's authored watermarks list this page.
        /// </summary>
        public virtual RallaLix.Java.Util.List<Pd4mlExtensions.Watermark> WatermarksOf(Page
             page)
        {
            if (watermarks is null) return RallaLix.Java.Util.Collections.EmptyList<Pd4mlExtensions.Watermark>();
            return watermarks.ForPage(page.GetNumber(), PhysicalPageTotal(), true);
        }

        /// <summary>
        /// The layout header area for a page, or null when the page has no header markup.
        /// </summary>
        public virtual Pd4mlExtensions.PageArea HeaderArea(Page page)
		{
			PageMarkupResolver markups = MarkupFor(headers, page);
			if (markups != null)
			{
				return markups.Resolve(page.GetNumber(), PhysicalPageTotal(), page.GetContentTop());
			}
			return null;
		}

		/// <summary>
		/// The layout footer area for a page, or null when the page has no footer markup.
		/// </summary>
		public virtual Pd4mlExtensions.PageArea FooterArea(Page page)
		{
			PageMarkupResolver markups = MarkupFor(footers, page);
			if (markups != null)
			{
				return markups.Resolve(page.GetNumber(), PhysicalPageTotal(), page.GetContentTop());
			}
			return null;
		}

		/// <summary>
		/// Computes where the document's header markup lands on a page — its
		/// layout area, a sub-document of it (<code>numbers</code> =
		/// <paramref name="totalStr">totalStr</paramref>,
		/// <code>number</code> =
		/// <paramref name="pageStr">pageStr</paramref>, laid out at the page
		/// content width), and the paint box above the content top — or null when the page
		/// carries no such markup. Used by the overlay tooling.
		/// </summary>
		/// <param name="page">the rendered page whose markups to place</param>
		/// <param name="pageStr">page-number text bound to <code>{number}</code></param>
		/// <param name="totalStr">total pages bound to <code>{numbers}</code></param>
		public virtual PagedDocument.MarkupPlacement HeaderPlacement(Page page, string pageStr
			, string totalStr)
		{
			PageMarkupResolver markups = MarkupFor(headers, page);
			if (markups == null)
			{
				return null;
			}
			Pd4mlExtensions.PageArea area = markups.Resolve(page.GetNumber(), PhysicalPageTotal(), page.GetContentTop
				());
			if (area == null)
			{
				return null;
			}
			PageSize size = page.GetSize();
			// Rotated, the markup's inline axis runs along the content height, matching the width
			// PaintMarkups lays it out at.
			float contentWidth = size.IsRotatedByDirective() ? size.GetContentHeight() : size.GetContentWidth();
			float height = markups.HeightOf(area, contentWidth);
			float width = markups.WidthOf(area, contentWidth);
			RenderedDocument markup = markups.Render(area, pageStr, totalStr, width);
			float drawn = markup.GetHeight() > height + ViewportTolerance ? markup.GetHeight() : height;
			// The header's paint box sits directly above the content top, at the top margin minus
			// its reserved height, and extends downward by the drawn height.
			return new PagedDocument.MarkupPlacement(area, markup, size.GetMarginLeft(), size.GetMarginTop() - height, width, drawn
				);
		}

        public virtual PagedDocument.MarkupPlacement FooterPlacement(Page page, string pageStr, string totalStr)
        {
            var markups = MarkupFor(footers, page);
            if (markups is null)
            {
                return null;
            }
            var area = markups.Resolve(page.GetNumber(), PhysicalPageTotal(), page.GetContentTop());
            if (area is null) return null;
            var size = page.GetSize();
            float contentWidth = size.IsRotatedByDirective() ? size.GetContentHeight() : size.GetContentWidth();
            float height = markups.HeightOf(area, contentWidth);
            float width = markups.WidthOf(area, contentWidth);
            var markup = markups.Render(area, pageStr, totalStr, width);
            float drawn = markup.GetHeight() > height + ViewportTolerance ? markup.GetHeight() : height;
            // Footnotes / endnotes lay between the content bottom and the footer (grown for
            // this page), so their height must be reserved or the footer paints on top.
            float top = size.GetHeight() - size.GetMarginBottom() + page.GetEndnoteSliceHeight() + page.GetFootnotesHeight();
            // Bottom-anchor the drawn box so overflow grows upward, into the margin above the
            // placement rather than over the footnote band below it.
            float adjustedTop = drawn > height ? top - (drawn - height) : top;
            return new PagedDocument.MarkupPlacement(area, markup, size.GetMarginLeft(), adjustedTop, width, drawn);
        }

		/// <summary>
		/// Paints only the page's header and footer markup and/or its notes, within an
		/// already-translated page-space graphics context — with no background or content — via
		/// the same geometry as
		/// <see cref="PaintPage(Graphics2D, int)">PaintPage(Graphics2D, int)
		/// 	</see>
		/// . The
		/// PDF renderer uses it to paint the markup onto a graphics context it owns (the solid
		/// background canvas painted behind it, and the content on top).
		/// </summary>
		public virtual void PaintMarkupParts(Graphics2D g, Page page, bool headerFooter, 
			bool notes)
		{
			// The previous values come back in finally, so a throwing paint leaves the instance's
			// flags as the caller found them.
			bool savedMarkup = paintHeaderFooter;
			bool savedNotes = paintNoteMarkup;
			paintHeaderFooter = headerFooter;
			paintNoteMarkup = notes;
			try
			{
				PaintMarkups(g, page, page.GetSize(), null);
			}
			finally
			{
				paintHeaderFooter = savedMarkup;
				paintNoteMarkup = savedNotes;
			}
		}

		/// <summary>
		/// Paints a page's header/footer markup and its footnote / endnote multi-page slices,
		/// within an already-translated page-space graphics context. Shared by
		/// <see cref="PaintPage(Graphics2D, int)">PaintPage(Graphics2D, int)
		/// 	</see>
		/// and <see cref="PaintMarkupParts(Graphics2D, Page, bool, bool)">PaintMarkupParts(Graphics2D, Page, bool, bool)
		/// 	</see>
		/// .
		/// </summary>
		private void PaintMarkups(Graphics2D g, Page page, PageSize size, TargetRenderContext tagger)
		{
			int count = PhysicalPageTotal();
			int number = page.GetNumber();
			float contentTop = page.GetContentTop();
			string numberStr = JString.ValueOf(number);
			string numbersStr = JString.ValueOf(count);
			bool rotated = size.IsRotatedByDirective();
			float contentInlineSize = rotated ? size.GetContentHeight() : size.GetContentWidth();
			// Header and footer markup too - separately gated, so a column renderer can
			// compose them once on the full-page sheet while the content band is painted
			// per column under a clip.
			PageMarkupResolver headers = MarkupFor(this.headers, page);
			PageMarkupResolver footers = MarkupFor(this.footers, page);
			if (paintHeaderFooter && headers != null)
			{
				Pd4mlExtensions.PageArea area = headers.Resolve(number, count, contentTop);
				if (area != null)
				{
					float height = headers.HeightOf(area, contentInlineSize);
					float width = headers.WidthOf(area, contentInlineSize);
					RenderedDocument markup = headers.Render(area, numberStr, numbersStr, width);
					float drawn = markup.GetHeight() > height + ViewportTolerance ? markup.GetHeight() : height;
					if (tagger != null)
					{
						tagger.StartArtifact(null, width, drawn, null, StructureElementName.Header);
					}
					if (rotated)
					{
                        // The rotated header sits in the right margin: the page width minus the
                        // right margin is the content's right edge, and adding the reserved height
                        // moves the origin outward so the quarter-turned block, which extends
                        // leftward by its height, ends at that edge.
                        float w = size.GetWidth() - size.GetMarginRight() + height;
                        PaintRotated(g, markup, w, size.GetMarginTop(), width, drawn);
					}
					else
					{
						Paint(g, markup, size.GetMarginLeft(), size.GetMarginTop() - height, width, drawn);
					}
					if (tagger != null)
					{
						tagger.EndArtifact();
					}
				}
			}
			// A blank page that hosts footnotes or an endnote slice becomes a pure notes page:
			// its notes then stack from the content top instead of below the content band.
			bool notesPage = page.IsBlank() && (!page.GetFootnotes().IsEmpty() || page.GetEndnoteSliceHeight
				() > 0f);
			// On a notes page the notes stack from the top margin; otherwise they start at the
			// bottom of the content box, just below the page content.
			float footnoteY = notesPage ? size.GetMarginTop() : size.GetHeight() - size.GetMarginBottom();
			// The rotated gutter origin: a notes page starts at the content's right edge, a normal
			// page at the left margin.
			float footnoteX = notesPage ? size.GetWidth() - size.GetMarginRight() : size.GetMarginLeft();
			// Endnotes paint before footnotes, so the footnote block follows the endnote slice.
			if (paintNoteMarkup && endnotes != null && page.GetEndnoteSliceHeight() > 0f)
			{
				float sliceWidth = contentInlineSize;
				float sliceTop = page.GetEndnoteSliceTop();
				float sliceHeight = page.GetEndnoteSliceHeight();
				RenderedDocument sliceMarkup = endnotes.GetDocument();
                if (rotated)
                {
                    PaintRotated(g, sliceMarkup, footnoteX, size.GetMarginTop(), sliceTop, sliceWidth, sliceHeight);
                    footnoteX -= sliceHeight;
                }
                else
				{
					AffineTransform saved = g.GetTransform();
					try
					{
						// Translating by footnoteY - sliceTop puts the slice row at sliceTop
						// exactly at footnoteY; e.g. footnoteY 700 and sliceTop 1200 translate by
						// -500, so row 1200 paints at 700.
						g.Translate(size.GetMarginLeft(), footnoteY - sliceTop);
						sliceMarkup.Paint(g, new Rectangle2D.Float(0f, sliceTop, sliceWidth, sliceHeight));
					}
					finally
					{
						g.SetTransform(saved);
					}
					footnoteY += sliceHeight;
				}
			}
			RallaLix.Java.Util.List<Pd4mlExtensions.Note> pageNotes = page.GetFootnotes();
			if (paintNoteMarkup && footnotes != null && !pageNotes.IsEmpty())
			{
				float noteWidth = contentInlineSize;
				if (footnotes.GetCaptionElement() != null)
				{
					float captionHeight = footnotes.CaptionHeight(noteWidth);
					// A caption with no height is skipped entirely and reserves no space.
					if (captionHeight > 0f)
					{
						RenderedDocument captionMarkup = footnotes.Render(footnotes.GetCaptionElement(), numberStr, numbersStr
							, noteWidth);
						// Rotated, the block runs along the gutter: each next block steps over
						// by its own height.
						if (rotated)
						{
							PaintRotated(g, captionMarkup, footnoteX, size.GetMarginTop(), noteWidth, captionHeight);
							footnoteX -= captionHeight;
						}
						else
						{
							Paint(g, captionMarkup, size.GetMarginLeft(), footnoteY, noteWidth, captionHeight);
							footnoteY += captionHeight;
						}
					}
				}
                
				for (int i = 0; i < pageNotes.Size(); i++)
				{
					Pd4mlExtensions.Note note = pageNotes.Get(i);
					float noteHeight = footnotes.HeightOf(note, noteWidth);
					RenderedDocument noteMarkup = footnotes.Render(note.element, numberStr, numbersStr, noteWidth);
					if (rotated)
					{
						PaintRotated(g, noteMarkup, footnoteX, size.GetMarginTop(), noteWidth, noteHeight);
						footnoteX -= noteHeight;
					}
					else
					{
						Paint(g, noteMarkup, size.GetMarginLeft(), footnoteY, noteWidth, noteHeight);
						footnoteY += noteHeight;
					}
				}
			}
            // Footer markup — after the footnote / endnote block, at the position the notes
            // leave; a footer drawn taller than its reserve is shifted back by its own growth.
            if (paintHeaderFooter && footers != null)
            {
                Pd4mlExtensions.PageArea area = footers.Resolve(number, count, contentTop);
                if (area != null)
                {
                    float height = footers.HeightOf(area, contentInlineSize);
                    float width = footers.WidthOf(area, contentInlineSize);
                    RenderedDocument markup = footers.Render(area, numberStr, numbersStr, width);
                    float drawn = markup.GetHeight() > height + ViewportTolerance ? markup.GetHeight() : height;
                    // Bottom-anchor the drawn box so overflow stays in the margin band rather than
                    // over the footnote block painted below.
                    float growth = drawn - height;
                    if (tagger != null)
                    {
                        tagger.StartArtifact(null, width, drawn, null, StructureElementName.Footer);
                    }
                    if (rotated)
                    {
                        // Rotated, blocks stack leftward, so moving the origin right by the growth
                        // makes the overflow extend back over the reserve instead of past it into
                        // the notes.
                        footnoteX = growth > 0f ? footnoteX + growth : footnoteX;
                        PaintRotated(g, markup, footnoteX, size.GetMarginTop(), width, drawn);
                    }
                    else
                    {
                        // Moving the top up by the growth keeps the drawn box's bottom where the
                        // reserved box's bottom would be; e.g. a reserve of 30 drawn at 42 at
                        // footnoteY 760 starts at 748.
                        float bottom = growth > 0f ? footnoteY - growth : footnoteY;
                        Paint(g, markup, size.GetMarginLeft(), bottom, width, drawn);
                    }
                    if (tagger != null)
                    {
                        tagger.EndArtifact();
                    }
                }
            }
		}

		/// <summary>
		/// A quarter-turn transform with its origin at (<paramref name="x"/>, <paramref name="y"/>):
		/// markup laid out with a top-left origin has its inline axis turned onto the page's
		/// vertical axis.
		/// </summary>
		private static AffineTransform RotationAt(float x, float y)
		{
			// Maps (u, v) to (x - v, y + u): the markup's inline axis runs down the page from (x,
			// y) and its block axis runs leftward, so a block of height h occupies the strip from
			// x - h to x. Rotated note and footer placement decrements footnoteX by each block's
			// height for this reason.
			return new AffineTransform(0f, 1f, -1f, 0f, x, y);
		}

		/// <summary>
		/// Paints markup turned a quarter turn at the given origin, clipped to its
		/// width by height box. The caller's transform is restored afterwards.
		/// </summary>
		private void PaintRotated(Graphics2D g, RenderedDocument markup, float x, float y
			, float width, float height)
		{
			AffineTransform saved = g.GetTransform();
			try
			{
				g.Transform(RotationAt(x, y));
				markup.Paint(g, new Rectangle2D.Float(0f, 0f, width, height));
			}
			finally
			{
				g.SetTransform(saved);
			}
		}

		/// <summary>
		/// The same quarter-turn placement as the overload above, for a notes slice that starts
		/// <paramref name="sliceTop">sliceTop</paramref> down its markup: the origin shifts by that
		/// offset and the slice paints from it.
		/// </summary>
		private void PaintRotated(Graphics2D g, RenderedDocument markup, float x, float y
			, float sliceTop, float width, float height)
		{
			AffineTransform saved = g.GetTransform();
			try
			{
				// Shifting the origin by sliceTop cancels the clip rectangle's sliceTop offset
				// along the rotated axis, so the slice's first row lands at the requested gutter
				// position rather than sliceTop further along.
				g.Transform(RotationAt(x + sliceTop, y));
				markup.Paint(g, new Rectangle2D.Float(0f, sliceTop, width, height));
			}
			finally
			{
				g.SetTransform(saved);
			}
		}

		/// <summary>
		/// Paints markup with its top-left corner at the given position, clipped to its
		/// width by height box. The caller's transform is restored afterwards.
		/// </summary>
		private void Paint(Graphics2D g, RenderedDocument markup, float x, float y, float width
			, float height)
		{
			AffineTransform saved = g.GetTransform();
			try
			{
				g.Translate(x, y);
				markup.Paint(g, new Rectangle2D.Float(0f, 0f, width, height));
			}
			finally
			{
				g.SetTransform(saved);
			}
		}

		/// <summary>
		/// Lays every rendered page onto one strip, top to bottom, each centered on the strip's
		/// widest page, with the given gap between pages — the shape of a scrolling reader over
		/// the whole document.
		/// </summary>
		public virtual BufferedImage RenderStrip(int gap, Color background)
		{
			int width = GetWidestPage();
			int height = GetStackedHeight(gap);
			// The guard returns a 1x1 image; the stacked height is 0 when there are no pages.
			if (width <= 0 || height <= 0)
			{
				return new BufferedImage(1, 1, BufferedImage.TYPE_INT_RGB
					);
			}
			BufferedImage strip = new BufferedImage(width, height, BufferedImage.TYPE_INT_RGB
				);
			Graphics2D g = strip.CreateGraphics();
			try
			{
				g.SetColor(background == null ? new Color(0x9aa5b1) : background);
				g.FillRect(0, 0, width, height);
				int top = 0;
				for (int i = 0; i < pages.Size(); i++)
				{
					Page page = pages.Get(i);
					AffineTransform saved = g.GetTransform();
					// Centre the page horizontally on the strip.
					g.Translate((width - page.GetPixelWidth()) / 2, top);
					PaintPage(g, i);
					// Restored without finally: an exception from PaintPage leaves the translation
					// in place, but disposal below still runs.
					g.SetTransform(saved);
					top += page.GetPixelHeight() + gap;
				}
			}
			finally
			{
				g.Dispose();
			}
			return strip;
		}

		public override string ToString()
		{
			return "PagedDocument[pages=" + pages.Size() + ", size=" + options.GetDefaultSize() + "]";
		}

		/// <summary>
		/// The laid-out position of one header/footer markup on a page: the page size the markup is
		/// laid out in (its <c>WIDTH</c>/<c>HEIGHT</c>), the sub-document (whose
		/// <c>getHeight()</c> is the engine's drawn height, the pt reported as
		/// <c>HEIGHT_REQUIRED</c>), and the paint box's origin and dimensions.
		/// </summary>
		public sealed class MarkupPlacement
		{
			public readonly Pd4mlExtensions.PageArea area;
			public readonly RenderedDocument document;
			public readonly float x;
			public readonly float y;
			public readonly float width;
			public readonly float height;
            public MarkupPlacement(RallaLix.Engine.Html.Engine.Pd4ml.Pd4mlExtensions.PageArea area, RenderedDocument document, float x, float y, float width, float height)
            {
                this.area = area;
                this.document = document;
                this.x = x;
                this.y = y;
                this.width = width;
                this.height = height;
            }
		}
	}
}
