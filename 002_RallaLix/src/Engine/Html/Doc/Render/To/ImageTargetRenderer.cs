/*
 * Lays out an HTML document's render tree and paginates it, then either reports the document
 * height or paints each page to a BufferedImage. Render builds the tree through an
 * ImageRenderContext, re-runs layout until the width fits, and aligns content to the known page
 * breaks. It then walks the document adding automatic breaks page by page, and settles the TOC and
 * page-number placeholders. After that it paints each page's background, body, header, footer,
 * footnotes and watermarks in order. FindLastNonBlankPage is called from Render to drop trailing
 * blank pages, and it relies on the page breaks Render has already computed.
 */
namespace RallaLix.Engine.Html.Doc.Render.To
{
	using RallaLix.Awt;
	using RallaLix.Engine.Html.Doc.Elements;
	using RallaLix.Engine.Html.Doc.Util;
	using RallaLix.Engine.Util;
	using RallaLix.Java.Io;
	using RallaLix.Java.Lang;
	using RallaLix.Java.Util;

	/// <summary>
	/// Render the doc to image.
	/// </summary>
	public class ImageTargetRenderer : TargetRenderer
	{
		/// <summary>
		/// Collected page images; allocated only when pages are kept in memory (no output
		/// directory, or a non-idle renderer), otherwise null.
		/// </summary>
		public Vector<BufferedImage> images;

		/// <summary>
		/// When true, Render stops after layout and page-break alignment, setting docHeight and
		/// painting nothing.
		/// </summary>
		public bool idle;
		private File imagesDirectory;

		private string imageFileNamePrefix;

		/// <summary>
		/// Total outer height of the laid-out root, filled in only by an idle Render.
		/// </summary>
		public int docHeight = 0;

		/// <summary>
		/// Private copy of the caller's hints map, so later changes to the caller's map do not
		/// reach the render context; null when no hints were given.
		/// </summary>
		private Map<object, object> renderingHints;

		public ImageTargetRenderer(int type, int width, string scope, 
			File dir, string fileNamePrefix, Map<object, object> 
			hints, Constants.ErrorPolicy? policy, Vector<StatusMessage> 
			statusMessages)
		{
			this.width = width;
			this.type = type;
			this.scope = scope;
			this.imagesDirectory = dir;
			this.imageFileNamePrefix = fileNamePrefix;
			// With no directory, pages are added to images; with a directory, each page is written
			// as a PNG file and images stays null.
			if (dir == null)
			{
				images = new Vector<BufferedImage>();
			}
			this.statusMessages = statusMessages;
			this.renderingHints = hints == null ? null : new Java.Util.HashMap<object, 
				object>(hints);
			this.errorPolicy = policy;
		}

		/// <param name="idle">
		/// whether the renderer for the type of the 'idle' use, that is
		/// don't need to backup images, we just need to get the doc size,
		/// e.g. container size, docs size, pages count, etc.
		/// </param>
		public ImageTargetRenderer(int type, int width, bool idle, Constants.ErrorPolicy? policy)
		{
			this.width = width;
			this.type = type;
			this.idle = idle;
			// An idle renderer only measures the document, so it needs no image list.
			if (!idle)
			{
				images = new Vector<BufferedImage>();
			}
			this.errorPolicy = policy;
		}

		public override RStatus Render(Document doc, PD4ML pd4ml, int containerWidth, OutputStream os)
		{
			BlockElement root = ((BlockElement)doc.GetBody());
			PageSize psi = GetPageFormat(1, 1);
			PageMargins pm = GetPageMargins(1, 1);
			// The default margins object is replaced with zero margins, so image output has no
			// page margins unless margins are set explicitly.
			if (pm == PageMargins.DEFAULT_PAGE_MARGINS)
			{
				pm = new PageMargins(0, 0, 0, 0);
			}
			float w = psi.width - pm.left - pm.right;
			float h = psi.height - pm.top - pm.bottom;
			pd4ml.TestTermination();
			float scal = 1;
			int cw;
			// With no container width given, the width comes from the page: a 500-unit printable
			// width gives int(500*1.35+0.5) = 675 and scal stays 1. With a width given, scal
			// scales the page to it: 1350 over a 500-unit page gives scal = 2, w = 1000, and h
			// keeps the page's aspect ratio.
			if (containerWidth <= 0)
			{
				containerWidth = JavaCast.ToInt((double)(w * 1.35f + .5f));
				cw = JavaCast.ToInt((double)(h * 1.35f + .5f));
			}
			else
			{
				scal = containerWidth / (w * 1.35f);
				w = containerWidth / 1.35f;
				h = psi.height / psi.width * w;
				cw = JavaCast.ToInt((double)(h * 1.35f + .5f));
			}
			ImageRenderContext imageRenderContext = new ImageRenderContext
				(pd4ml, this, containerWidth, cw, type, renderingHints, idle, errorPolicy
				, statusMessages);
			doc.SetContext(imageRenderContext);
			imageRenderContext.SetInitialPageNumber(initialPageNumber);
			imageRenderContext.SetAuthorName(authorName);
			imageRenderContext.SetDocumentTitle(documentTitle);
			imageRenderContext.SetInitialPageNumber(initialPageNumber);
			imageRenderContext.MonitorProgressWith(progressMeter);
			imageRenderContext.SetCustomMetadataRecords(userMetadata);
			imageRenderContext.SetHasTocTable(doc.IsTocDefined());
			// Idle rendering measures without AWT drawing; the renderer factory below reads this
			// flag through UsesAwt.
			imageRenderContext.useAwt = !idle;
			imageRenderContext.SetBase(doc.GetBase());
			rootRenderer = (BoxRenderer)BuildRenderTree(root, false, null, null, new ImageRendererFactory(imageRenderContext
				.UsesAwt()), imageRenderContext, doc);
			pd4ml.TestTermination();
			if (progressMeter != null)
			{
				progressMeter.Update(15, null);
			}
			// Vertical offset of the root renderer; it is passed to every header, footer,
			// background and watermark lookup as the top offset.
			int empty = rootRenderer.VerticalOffset();
			int ph = GetPageHeight(1, 1, null, 0, empty, 
				1 / (scal * 1.35f), false, false, imageRenderContext);
			imageRenderContext.SetPageHeight(ph);
			// A status other than OK carries the width the content actually needs, and the loop
			// below re-lays out at that width.
			RStatus done = rootRenderer.Layout(Renderer.ReflowPhase
				.PreferredWidth);
			// n counts consecutive passes that report the same required width, and len is that
			// width; a changed width resets the count, and after more than 1000 unchanged passes
			// the loop logs and gives up instead of reflowing forever.
			for (int n = 0, len = JavaCast.ToInt((double)
				done.requiredWidth); done != RStatus.OK; )
			{
				pd4ml.TestTermination();
				if (progressMeter != null)
				{
					progressMeter.Update(20, null);
				}
				rootRenderer.ResetLayout();
				containerWidth = JavaCast.ToInt((double)done.requiredWidth);
				// From here on the container may not stretch, so each retry lays out at exactly
				// the reported width.
				imageRenderContext.cannotStretch = true;
				imageRenderContext.SetNewContainerWidth(containerWidth);
				done = rootRenderer.Layout(Renderer.ReflowPhase.PreferredWidth);
				if (done != RStatus.OK)
				{
					if (JavaCast.ToInt((double)done.requiredWidth) == len)
					{
						n++;
					}
					else
					{
						len = JavaCast.ToInt((double)done.requiredWidth);
						n = 0;
					}
				}
				if (n > 1000)
				{
					doc.GetDataCache().Log2(16, "bugs.container-reduced-indefinitely");
					break;
				}
			}
			imageRenderContext.SortPageBreaks(true);
			doc.GetFontCache().ClearTempCache();
			if (progressMeter != null)
			{
				progressMeter.Update(25, null);
			}
			// Each break found during layout is applied in order: the context is cleaned, the
			// break offset is recomputed, and content is pushed to it before the next page's top
			// is recorded.
			foreach (Context.PageBreakRef pbr in imageRenderContext.pageBreaks)
			{
				imageRenderContext.Clean();
				pd4ml.TestTermination();
				pbr.RecalcOffset();
				rootRenderer.AlignContentToPageBreaks(pbr);
				imageRenderContext.pageTopY = pbr.GetOffset();
			}
			pageBreaks = imageRenderContext.pageBreaks;
			int docH = rootRenderer.GetOuterHeight();
			// Idle callers only need the height, so the pagination and painting passes are
			// skipped.
			if (idle)
			{
				docHeight = docH;
				return RStatus.OK;
			}
			ResetFootnotePageAssignments();
			int page = 0;
			int h2 = 0;
			int markupAreaHeight = 0;
			int lastHeight = 0;
			int lh = h2;
			// Walks down the document from page top h2, placing a break per page. lh and
			// lastHeight detect a page top that stops moving, and more than 1000 such passes logs
			// and exits.
			for (; h2 <= docH; )
			{
				if (lh == h2)
				{
					lastHeight++;
				}
				else
				{
					lastHeight = 0;
				}
				lh = h2;
				if (lastHeight > 1000)
				{
					doc.GetDataCache().Log2(16, "bugs.page-height-reduced-indefinitely");
					break;
				}
				pd4ml.TestTermination();
				// The next page's bottom is the next known break, or one target page height below
				// h2 once the known breaks run out.
				int offset = page >= imageRenderContext.pageBreaks.Size() 
					? imageRenderContext.targetPageHeight + h2 : imageRenderContext.pageBreaks
					.Get(page).GetOffset();
				page++;
				psi = GetPageFormat(page, 0);
				pm = GetPageMargins(page, 0);
				((TargetRenderContext)imageRenderContext).pageSize = psi;
				((TargetRenderContext)imageRenderContext).pageMargin = pm;
				// Each page may have its own size and margins, so the container width is
				// recomputed per page using the same scale as the body.
				int newContainerWidth = JavaCast.ToInt((double)((psi.width - pm.left - pm.right)
					 * scal * 1.35f));
				imageRenderContext.SetNewContainerWidth(newContainerWidth);
				PdfPageMarkupRenderer pageHeaderRenderer = (PdfPageMarkupRenderer
					)GetPageHeader(page, actualNumberOfPages, h2, empty);
				PdfPageMarkupRenderer pageFooterRenderer = (PdfPageMarkupRenderer
					)GetPageFooter(page, actualNumberOfPages, h2, empty);
				PdfPageMarkupRenderer footnoteCaptionRenderer = (PdfPageMarkupRenderer
					)GetFootnoteCaption();
				int markupImplicitableHeight = offset - h2;
				int headerHeight = GetHeaderHeight(pageHeaderRenderer);
				int footerHeight = GetFooterHeight(pageFooterRenderer);
				List<PageMarkupRenderer> footnotes = this.GetFootnotes(page, 
					imageRenderContext, footnoteCaptionRenderer, markupImplicitableHeight, 
					headerHeight, footerHeight);
				int footnotesHeight = GetFootnotesHeight(imageRenderContext, footnoteCaptionRenderer
					, footnotes);
				// When header, footer and footnotes together leave no room on the page, headers
				// and footers are dropped and only the footnotes reduce the usable height tph.
				bool showHeadersFooters = !MarkupLeavesNoRoom(headerHeight, footerHeight
					, footnotesHeight, imageRenderContext.targetPageHeight);
				if (!showHeadersFooters)
				{
					headerHeight = 0;
					footerHeight = 0;
				}
				int tph = JMath.Max(0, imageRenderContext.targetPageHeight - headerHeight 
					- footerHeight - footnotesHeight);
				imageRenderContext.SetNewContainerWidth(newContainerWidth);
				int dist = GetDistanceToKnownPageBreak(h2, page, tph);
				markupAreaHeight = GetMarkupAreaHeight(imageRenderContext, page, 0, h2, empty, dist);
				// A known break closer than the usable height ends this page there without
				// searching for a split.
				if (dist < tph)
				{
					h2 += dist;
				}
				else
				{
					// Stops when the search would restart from the same position with zero
					// distance, which would otherwise repeat endlessly.
					if (imageRenderContext.continueFrom == h2 && dist == 0)
					{
						break;
					}
					imageRenderContext.continueFrom = h2;
					imageRenderContext.pageHeight = dist;
					imageRenderContext.CleanAndResetOffset();
					ArrayList<Context.PageBreakRef> alternativePageBreaks = new ArrayList<Context.PageBreakRef>();
					// A status other than OK means the content between h2 and h2+dist does not all
					// fit, and alternativePageBreaks holds candidate split points.
					RStatus rStatusNotAllFits = rootRenderer.FindAutoPageBreaks(alternativePageBreaks
						, h2, dist);
					if (RStatus.OK != rStatusNotAllFits)
					{
						// The candidates are sorted with the context's comparator and the first is
						// used as the page end.
						Collections.Sort(alternativePageBreaks, imageRenderContext.comparator
							);
						Context.PageBreakRef pbr = alternativePageBreaks.Get(0);
						((AbstractCollection<Context.PageBreakRef>)imageRenderContext.pageBreaks).Add(pbr);
						imageRenderContext.Clean();
						pd4ml.TestTermination();
						pbr.RecalcOffset();
						rootRenderer.AlignContentToPageBreaks(pbr);
						imageRenderContext.pageTopY = pbr.GetOffset();
						// A candidate at h2 itself would make an empty page, so a forced break is
						// added at h2+dist; otherwise the page ends at the candidate, shortening
						// dist.
						if (pbr.GetOffset() == h2)
						{
							pbr = new Context.PageBreakRef(rootRenderer, true, h2 + dist);
							((AbstractCollection<Context.PageBreakRef>)imageRenderContext.pageBreaks).Add(pbr);
						}
						else
						{
							dist = pbr.GetOffset() - h2;
						}
					}
					else
					{
						// Everything fits: when the document ends inside this page the walk is
						// done, otherwise a forced break is placed at the full usable height.
						if (docH <= h2 + dist)
						{
							break;
						}
						Context.PageBreakRef pbr = new Context.PageBreakRef(rootRenderer, 
							true, h2 + dist);
						((AbstractCollection<Context.PageBreakRef>)imageRenderContext.pageBreaks).Add(pbr);
						rootRenderer.AlignContentToPageBreaks(pbr);
						imageRenderContext.pageTopY = pbr.GetOffset();
					}
					h2 += dist;
				}
			}
			imageRenderContext.Clean();
			// A closing break at the end of the document. When it falls exactly at h2 plus the
			// last markup area height, the previously recorded break is removed first, so the end
			// position is not recorded twice.
			Context.PageBreakRef lastPbr = new Context.PageBreakRef(rootRenderer, false);
			if (pageBreaks != null && pageBreaks.Size() > 0 && lastPbr.GetOffset() == h2 + markupAreaHeight)
			{
				pageBreaks.Remove(pageBreaks.Size() - 1);
			}
			imageRenderContext.AddPageBreak(lastPbr);
			imageRenderContext.SortPageBreaks(true);
			imageRenderContext.NormalizePageBreaks();
			if (progressMeter != null)
			{
				progressMeter.Update(30, null);
			}
			h2 = 0;
			docH = JMath.Max(rootRenderer.GetOuterHeight(), rootRenderer.GetAbsPositionedBottomEdge
				());
			if (ph == 0)
			{
				ph = docH;
			}
			// Once pages are final, the TOC placeholders are replaced by the page of each
			// destination, and the TOC is laid out again at its parent's content width.
			if (doc.IsTocDefined())
			{
				pd4ml.TestTermination();
				imageRenderContext.Clean();
				HashMap<string, string> destinationPageMap = new Java.Util.HashMap
					<string, string>();
				imageRenderContext.BuildDestinationPageMap(destinationPageMap);
				doc.GetTocTable().SubstituteTocPlaceholders(imageRenderContext, destinationPageMap
					);
				imageRenderContext.SetNewContainerWidth(tocRenderer.GetParent().GetContentWidth());
				tocRenderer.Layout(Renderer.ReflowPhase.Special);
				imageRenderContext.ResetNewContainerWidth();
				imageRenderContext.Clean();
				if (progressMeter != null)
				{
					progressMeter.Update(35, null);
				}
			}
			if (watermarks != null)
			{
				foreach (PdfPageMarkupRenderer watermark in watermarks)
				{
					watermark.Layout(Renderer.ReflowPhase.PreferredWidth);
				}
			}
			// Before writing, PNG files in the directory whose names start with the prefix are
			// deleted, so pages left over from an earlier, longer run do not remain.
			if (imagesDirectory != null)
			{
				File[] existingFiles = imagesDirectory.ListFiles();
				if (existingFiles != null)
				{
					foreach (File f in existingFiles)
					{
						if (JString.StartsWith(f.GetName(), imageFileNamePrefix)
							 && JString.EndsWith(f.GetName(), ".png") && !f.IsDirectory(
							))
						{
							f.Delete();
						}
					}
				}
			}
			// A page-number renderer with no destination shows the last page number (initial
			// number plus break count minus one). One with a destination shows the page holding
			// that destination's offset, and a negative offset leaves it unchanged.
			if (imageRenderContext.pageNumberRendererRows != null)
			{
				HashMap<string, Renderer> destinationRenderers = new 
					Java.Util.HashMap<string, Renderer>();
				// Destination renderers are collected from the tree only when the context reports
				// that anchors must be looked up.
				if ((imageRenderContext.NeedsAnchosrLookup()))
				{
					rootRenderer.GetDestinationRenderers(destinationRenderers);
				}
				foreach (RowRenderer pageNumberRendererRow in imageRenderContext.pageNumberRendererRows)
				{
					foreach (PageNumberRenderer pageNumberRenderer in pageNumberRendererRow
						.GetPageNumberRenderers())
					{
						string destination = pageNumberRenderer.GetDestination();
						if (destination == null)
						{
							pageNumberRenderer.UpdateContent(imageRenderContext, initialPageNumber
								 + imageRenderContext.pageBreaks.Size() - 1);
						}
						else
						{
							int offset = GetDestinationOffset(imageRenderContext, destinationRenderers
								, destination);
							if (offset >= 0)
							{
								int pageNo = GetPageNumberByOffset(imageRenderContext, offset);
								pageNumberRenderer.UpdateContent(imageRenderContext, pageNo);
							}
						}
					}
					pageNumberRendererRow.UpdatePositions();
				}
			}
			int maxPageInRange = RallaLix.Engine.Util.Commons.MaxPageNumInRange(scope);
			// lnBlank starts at int.MaxValue so the Min below keeps the full break count when
			// trailing blank pages are kept. Only the value "false", in any case, keeps them; any
			// other value, including none, trims them.
			int lnBlank = int.MaxValue;
			string value = doc.GetRuntimeProperty(RuntimePropertyName.DROP_LAST_BLANK_PAGE);
			if (!JString.EqualsIgnoreCase("false", value))
			{
				lnBlank = FindLastNonBlankPage(doc, pd4ml, scal, imageRenderContext, empty, imageRenderContext.pageBreaks
					.Size());
			}
			actualNumberOfPages = JMath.Min(imageRenderContext.pageBreaks.Size
				(), lnBlank);
			// A footnote assigned past the last page extends the page count so it still gets
			// printed.
			if (footnotes != null)
			{
				PageMarkupRenderer lastFr = footnotes.Get(footnotes.Size() - 1);
				actualNumberOfPages = System.Math.Max(actualNumberOfPages, lastFr
					.GetPageAssignment());
			}
			page = 1;
			int y = 0;
			// Paints each page: y is the page top and offset its bottom, taken from the break list
			// or one target page height below y when breaks run out.
			for (int idx = 0; idx < actualNumberOfPages; idx++)
			{
				pd4ml.TestTermination();
				int offset;
				if (imageRenderContext.pageBreaks.Size() < idx + 1)
				{
					offset = y + imageRenderContext.targetPageHeight;
				}
				else
				{
					offset = imageRenderContext.pageBreaks.Get(idx).GetOffset()
						;
				}
				psi = GetPageFormat(page, actualNumberOfPages);
				pm = GetPageMargins(page, actualNumberOfPages);
				((TargetRenderContext)imageRenderContext).pageSize = psi;
				((TargetRenderContext)imageRenderContext).pageMargin = pm;
				PdfPageMarkupRenderer pagBackRend = (PdfPageMarkupRenderer)
					GetPageBackground(page, actualNumberOfPages, y, empty);
				PdfPageMarkupRenderer pageHeaderRenderer = (PdfPageMarkupRenderer
					)GetPageHeader(page, actualNumberOfPages, y, empty);
				PdfPageMarkupRenderer pageFooterRenderer = (PdfPageMarkupRenderer
					)GetPageFooter(page, actualNumberOfPages, y, empty);
				PdfPageMarkupRenderer footnoteCaptionRenderer = (PdfPageMarkupRenderer
					)GetFootnoteCaption();
				int markupImplicitableHeight = offset - y;
				int headerHeight = GetHeaderHeight(pageHeaderRenderer);
				int footerHeight = GetFooterHeight(pageFooterRenderer);
				List<PageMarkupRenderer> footnotes = this.GetFootnotes(page, 
					imageRenderContext, footnoteCaptionRenderer, markupImplicitableHeight, 
					headerHeight, footerHeight);
				int footnotesHeight = GetFootnotesHeight(imageRenderContext, footnoteCaptionRenderer
					, footnotes);
				// pHeight is the printable height at output scale, rounded; subtracting the
				// header, footer and footnote heights gives the free space that caps the body area
				// passed to StartNewPage.
				int pHeight = JavaCast.ToInt((double)((psi.height - pm.top -
					 pm.bottom) * scal * 1.35f + 0.5f));
				bool showHeadersFooters = !MarkupLeavesNoRoom(headerHeight, footerHeight
					, footnotesHeight, imageRenderContext.targetPageHeight);
				int freeSpace = pHeight - ((showHeadersFooters ? headerHeight + footerHeight : 0)) - footnotesHeight;
				int npWidth = JavaCast.ToInt((double)((psi.width - pm.left -
					 pm.right) * scal * 1.35f));
				imageRenderContext.SetNewContainerWidth(npWidth);
				markupImplicitableHeight = System.Math.Min(freeSpace, markupImplicitableHeight
					);
				imageRenderContext.StartNewPage(idx + 1, null, this, scal, y, markupImplicitableHeight
					, pageHeaderRenderer == null | !showHeadersFooters ? 0 : pageHeaderRenderer
					.GetMarkupHeight(), pageFooterRenderer == null | !showHeadersFooters
					 ? 0 : pageFooterRenderer.GetMarkupHeight(), footnotesHeight);
				// The body's page height is saved, since the background is laid out against the
				// full page height (margins included) and the saved value is restored before the
				// body renders.
				float realContainerHeight = imageRenderContext.GetPageHeight();
				imageRenderContext.SetPageHeight(psi.height * scal * 1.35f);
				float pheight = (psi.height - pm.top - pm.bottom) * scal * 1.35f;
				if (pagBackRend != null)
				{
					imageRenderContext.EnterContainer(new LayoutPoint(0, y));
					imageRenderContext.SetNewContainerWidth(psi.width * scal * 1.35f);
					imageRenderContext.StartPageMarkupMode(pheight);
					pagBackRend.SetPageInfo(initialPageNumber + page - 1, initialPageNumber
						 + actualNumberOfPages - 1);
					pagBackRend.Layout(Renderer.ReflowPhase.Special);
					pagBackRend.Render();
					imageRenderContext.EndCurrentPaintMode();
					imageRenderContext.ResetNewContainerWidth();
					imageRenderContext.ExitContainer();
				}
				imageRenderContext.SetPageHeight(realContainerHeight);
				rootRenderer.Render();
				imageRenderContext.StartPageMarkupMode(pheight);
				if (pageHeaderRenderer != null)
				{
					imageRenderContext.EnterContainer(new LayoutPoint(0, y));
					pageHeaderRenderer.SetPageInfo(initialPageNumber + page - 1, initialPageNumber
						 + actualNumberOfPages - 1);
					pageHeaderRenderer.Layout(Renderer.ReflowPhase.Special);
					pageHeaderRenderer.Render();
					imageRenderContext.ExitContainer();
				}
				float yFootnote = 0;
				// The footer sits at the page bottom, y + pheight minus its own height, and
				// yFootnote accumulates from there upward.
				if (pageFooterRenderer != null)
				{
					yFootnote = pageFooterRenderer.GetMarkupHeight();
					imageRenderContext.EnterContainer(new LayoutPoint(0, y + pheight - 
						yFootnote));
					pageFooterRenderer.SetPageInfo(initialPageNumber + page - 1, initialPageNumber
						 + actualNumberOfPages - 1);
					pageFooterRenderer.Layout(Renderer.ReflowPhase.Special);
					pageFooterRenderer.Render();
					imageRenderContext.ExitContainer();
				}
				if (footnotes != null && !(footnotes.IsEmpty()))
				{
					{
						// Footnotes are stacked upward from the footer: the last footnote is
						// placed lowest and each earlier one above it, with the caption on top.
						for (int n = footnotes.Size() - 1; n >= 0; n--)
						{
							PdfPageMarkupRenderer fr = (PdfPageMarkupRenderer)footnotes
								.Get(n);
							yFootnote += fr.GetMarkupHeight();
							imageRenderContext.EnterContainer(new LayoutPoint(rootRenderer.offset.X
								(), y + pheight - yFootnote));
							fr.Render();
							imageRenderContext.ExitContainer();
						}
					}
					if (footnoteCaptionRenderer != null)
					{
						yFootnote += footnoteCaptionRenderer.GetMarkupHeight();
						imageRenderContext.EnterContainer(new LayoutPoint(rootRenderer.offset
							.X(), y + pheight - yFootnote));
						footnoteCaptionRenderer.Render();
						imageRenderContext.ExitContainer();
					}
				}
				imageRenderContext.EndCurrentPaintMode();
				List<PageMarkupRenderer> watermarkables = GetWatermarks(page, actualNumberOfPages
					, offset, empty);
				bool containsWaterMark2 = false;
				foreach (PageMarkupRenderer renderer in watermarkables)
				{
					// A watermark is painted only when its element has no children or its first
					// child has no CSS class. Its left, top and margin values are multiplied by
					// scal*1.35 like every other page coordinate.
					if (renderer.GetElement().GetChildCount() == 0 || renderer.GetElement
						().GetChildAt(0).Style().GetAttribute(Style.A_CSS_CLASS) == null)
					{
						int xOffset = renderer.GetElement().Style().GetIntAttributeValue
							(Style.STYLE_LEFT, 0);
						int yOffset = renderer.GetElement().Style().GetIntAttributeValue
							(Style.STYLE_TOP, 0);
						float rotation = renderer.GetElement().Style()
							.GetFloatAttributeValue(Style.A_ROTATION, 0);
						float margin = renderer.GetElement().Style().GetFloatAttributeValue
							(Style.STYLE_MARGIN, 0);
						float alpha = renderer.GetElement().Style().GetFloatAttributeValue
							(Style.STYLE_OPACITY, 1);
						string layer = JString.ToLowerCase(renderer.GetElement().Style
							().GetAttributeValue(Style.A_LAYER, string.Empty), 
							Locale.ROOT);
						imageRenderContext.SetNewContainerWidth(psi.width * scal * 1.35f);
						imageRenderContext.StartPageMarkupMode(pheight);
						LayoutPoint offsetOnPage = imageRenderContext.GetOffsetOnPage();
						// Entering a container at the negated offset on page cancels the current
						// page position, so watermark coordinates are relative to the page corner.
						imageRenderContext.EnterContainer(new LayoutPoint(-offsetOnPage.X
							(), -offsetOnPage.Y()));
						imageRenderContext.StartWatermarkOutput(xOffset * scal * 1.35f, 
							yOffset * scal * 1.35f, psi, margin * scal * 1.35f, alpha, margin
							 * scal * 1.35f, rotation, (JString.IndexOf(layer, Style.V_LAYER_BACK
							) >= 0), (JString.IndexOf(layer, Style.V_LAYER_FRONT) >= 0));
						((PdfPageMarkupRenderer)renderer).Render();
						imageRenderContext.ExitContainer();
						imageRenderContext.EndWatermarkOutput();
						imageRenderContext.EndCurrentPaintMode();
						imageRenderContext.ResetNewContainerWidth();
					}
					bool containsWaterMark = JString.Contains(renderer.GetElement()
						.GetContent(), baa.bgq.HP());
					containsWaterMark |= JString.Contains(renderer.GetElement().GetContent
						(), StringConstants.TAGPD4ML1);
					containsWaterMark2 |= (containsWaterMark && JString.Contains(renderer
						.GetElement().GetContent(), baa.bgq.F()));
				}
				if (!containsWaterMark2)
				{
					if (doc.GetLicense() == null || doc.GetLicense().invalid)
					{
						JSystem.err.Println("Preferences for license details");
					}
				}
				// The next page starts where this one ended.
				y = offset;
				if (imageRenderContext.g != null)
				{
					((Graphics)imageRenderContext.g).Dispose();
				}
				pd4ml.TestTermination();
				// The range check uses the current page number, and the post-increment then
				// advances it for the next iteration.
				if (RallaLix.Engine.Util.Commons.PageInRange(page++, actualNumberOfPages, scope)
					)
				{
					if (imagesDirectory == null)
					{
						images.Add(imageRenderContext.image);
					}
					else
					{
						// The page is encoded to PNG in memory first, then the bytes are written
						// to prefix.png for the first page and prefix_1.png, prefix_2.png and so
						// on for later ones.
						ImageWriter imageWriter = ImageIO.GetImageWritersBySuffix
							("png").Next();
						ImageWriteParam imageWriterParam = imageWriter.GetDefaultWriteParam
							();
						ByteArrayOutputStream outputStreamForImage = new ByteArrayOutputStream
							();
						var imageOutputStream = ImageIO.CreateImageOutputStream(outputStreamForImage
							);
						try
						{
							imageWriter.SetOutput(imageOutputStream);
							IIOImage iioimage = new IIOImage(imageRenderContext.image, null, 
								null);
							imageWriter.Write(null, iioimage, imageWriterParam);
							imageWriter.Dispose();
						}
						finally
						{
							imageOutputStream.Close();
						}
						using (FileOutputStream fio = new FileOutputStream(
							new File(imagesDirectory, imageFileNamePrefix + (idx > 0 
							? "_" + idx : string.Empty) + ".png")))
						{
							fio.Write(outputStreamForImage.ToByteArray());
							fio.Flush();
						}
					}
				}
				if (progressMeter != null)
				{
					progressMeter.Update(40, (idx + 1) + string.Empty);
				}
				// Pages beyond the highest page named in scope are not painted.
				if (idx + 1 > maxPageInRange)
				{
					break;
				}
			}
			// Removes the last entry from pageBreaks, when there is one, after painting.
			if (((AbstractCollection<Context.PageBreakRef>)pageBreaks).Size() > 0)
			{
				pageBreaks.Remove(pageBreaks.Size() - 1);
			}
			if (progressMeter != null)
			{
				progressMeter.Update(50, null);
			}
			return RStatus.OK;
		}

		/// <summary>
		/// Find last non blank page.
		/// </summary>
		/// <param name="doc">the document.</param>
		/// <param name="pd4ml">PD4ML object.</param>
		/// <param name="scale">scale.</param>
		/// <param name="context">the image render context.</param>
		/// <param name="topMargin">top margin.</param>
		/// <param name="maxPageNum">the page number.</param>
		/// <returns>the number of last non blank page.</returns>
		public virtual int FindLastNonBlankPage(Document doc, PD4ML pd4ml, float scale, 
			ImageRenderContext context, int topMargin, int maxPageNum)
		{
			// One flag per page, true when the body, the footnotes and the footnote caption all
			// print nothing on that page.
			Java.Util.ArrayList<bool?> isBlankList = new Java.Util.ArrayList<bool?>();
			int jPage = 1;
			int pageOffset = 0;
			for (int cycleIndex = 0; cycleIndex < context.pageBreaks
				.Size(); cycleIndex++)
			{
				pd4ml.TestTermination();
				int offset = context.pageBreaks.Get(cycleIndex).GetOffset(
					);
				PageSize psi = GetPageFormat(jPage, actualNumberOfPages);
				PageMargins pm = GetPageMargins(jPage, actualNumberOfPages);
				PdfPageMarkupRenderer pageHeaderRenderer = (PdfPageMarkupRenderer
					)GetPageHeader(jPage, actualNumberOfPages, pageOffset, topMargin
					);
				PdfPageMarkupRenderer pageFooterRenderer = (PdfPageMarkupRenderer
					)GetPageFooter(jPage, actualNumberOfPages, pageOffset, topMargin
					);
				PdfPageMarkupRenderer footnoteCaptionRenderer = (PdfPageMarkupRenderer
					)GetFootnoteCaption();
				// Each page is simulated with the same header, footer and footnote sizing as the
				// painting pass, so both passes agree on what lands on each page.
				int markupImplicitableHeight = offset - pageOffset;
				int headerHeight = GetHeaderHeight(pageHeaderRenderer);
				int footerHeight = GetFooterHeight(pageFooterRenderer);
				int pHeight = JavaCast.ToInt((double)((psi.height - pm.top -
					 pm.bottom) * scale * 1.35f));
				List<PageMarkupRenderer> footnotes = this.GetFootnotes(jPage, context
					, footnoteCaptionRenderer, markupImplicitableHeight, headerHeight
					, footerHeight);
				int footnotesHeight = GetFootnotesHeight(context, footnoteCaptionRenderer
					, footnotes);
				int npWidth = JavaCast.ToInt((double)((psi.width - pm.left -
					 pm.right) * scale * 1.35f));
				context.SetNewContainerWidth(npWidth);
				bool showHeadersFooters = !MarkupLeavesNoRoom(headerHeight, footerHeight
					, footnotesHeight, context.targetPageHeight);
				context.SimulateNewPage(cycleIndex + 1, null, this, scale, pageOffset
					, markupImplicitableHeight, pageHeaderRenderer == null || !showHeadersFooters
					 ? 0 : pageHeaderRenderer.GetMarkupHeight(), pageFooterRenderer == null 
					|| !showHeadersFooters ? 0 : pageFooterRenderer.GetMarkupHeight()
					, footnotesHeight);
				context.SetPageHeight(psi.height * scale * 1.35f);
				float pheight = (psi.height - pm.top - pm.bottom) * scale * 1.35f;
				bool containsBlank = rootRenderer.DoesNotPrintToPage();
				context.SetPageMarkupMode(true);
				float yFootnote = 0;
				if (footnotes != null && !(footnotes.IsEmpty()))
				{
					for (int i = footnotes.Size() - 1; i >= 0; i--)
					{
						PdfPageMarkupRenderer fr = (PdfPageMarkupRenderer)footnotes.Get
							(i);
						yFootnote += fr.GetMarkupHeight();
						context.EnterContainer(new LayoutPoint(rootRenderer.offset.X(
							), pageOffset + pheight - yFootnote));
						containsBlank &= fr.DoesNotPrintToPage();
						context.ExitContainer();
					}
					if (footnoteCaptionRenderer != null)
					{
						yFootnote += footnoteCaptionRenderer.GetMarkupHeight();
						context.EnterContainer(new LayoutPoint(rootRenderer.offset.X(
							), pageOffset + pheight - yFootnote));
						containsBlank &= footnoteCaptionRenderer.DoesNotPrintToPage
							();
						context.ExitContainer();
					}
				}
				context.SetPageMarkupMode(false);
				isBlankList.Add(JBoolean.ValueOf(containsBlank));
				pageOffset = offset;
				jPage++;
				pd4ml.TestTermination();
				// Stops after maxPageNum pages, or when a page's printable height is under 2,
				// since such a page can hold nothing.
				if (cycleIndex + 1 > maxPageNum || pHeight < 2)
				{
					break;
				}
			}
			context.Clean();
			// Scans backward for the last page with content and returns its 1-based number; for
			// flags [false, false, true, true] that is 2. When every page is blank it returns 1,
			// so at least one page is produced.
			for (int index = isBlankList.Size() - 1; index >= 0; index--)
			{
				if (!JNumber.BooleanValue(isBlankList.Get(index)))
				{
					return index + 1;
				}
			}
			return 1;
		}
	}
}
