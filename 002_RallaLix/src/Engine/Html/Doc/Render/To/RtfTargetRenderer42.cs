/*
 * Converts a parsed HTML DOM to RTF. Render42 lays the document out at a width derived from the
 * first page's format, wraps an RtfRenderContext around the output stream and fills in its
 * metadata. It then has a StructuredDocWriter42 write the layout twice, once per pass, before the
 * context finalizes the document. HtmlWidth turns page size and margins into a pixel width when
 * the caller gives none, and the plain Render entry point throws.
 */
using RallaLix.Engine.Cache;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Engine;
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Engine.Html.Engine.Pd4ml;
using RallaLix.Engine.Rtf;
using RallaLix.Engine.Util.GOST;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Net;
using RallaLix.Java.Util;
using RallaLix.Awt;
using System;

namespace RallaLix.Engine.Html.Doc.Render.To
{
	public class RtfTargetRenderer42 : TargetRenderer
	{
		private readonly string format;
		public RtfTargetRenderer42(string scope, string rtfFormat, Constants.ErrorPolicy? policy, Vector<StatusMessage> statusMessages)
		{
			this.scope = scope;
			this.format = rtfFormat;
			errorPolicy = policy;
			this.statusMessages = statusMessages;
		}


		public override RStatus Render(Document doc, PD4ML pd4ml, int containerWidth, OutputStream os)
		{
			// Callers must go through Render42; this overload always throws.
			throw new NotSupportedException("Markup rendering is not supported! Please use rho flavour instead");
		}

		public static int HtmlWidth(int userSpaceWidth, PageSize pageSize, PageMargins pageMargin)
		{
			if (userSpaceWidth <= 0)
			{
				// With no width given, the printable width in points is scaled by 1.35 and
				// rounded. For example, a width of 595 with margins of 36 and 36 gives 523 × 1.35
				// = 706.05, plus 0.5, which becomes 706; the result is never below 1.
				float pageWidthPoints = pageSize.width - pageMargin.left - pageMargin.right;
				float designWidthPixels = pageWidthPoints * 1.35f;
				return JMath.Max(1, JavaCast.ToInt(designWidthPixels + 0.5f));
			}
			else
			{
				return userSpaceWidth;
			}
		}

		public virtual RStatus Render42(HtmlEngine engine, RallaLix.Engine.Html.Engine.Dom.Document parsedDoc, PD4ML pd4ml, int userSpaceWidth, FontCache fontCache, Auth license, Java.Io.OutputStream os)
		{
			pd4ml.TestTermination();

			// size based on page format
			PageSize pageSize = this.GetPageFormat(1, 1);
			PageMargins pageMargin = GetPageMargins(1, 1);
			int docWidth = HtmlWidth(userSpaceWidth, pageSize, pageMargin);

			if (progressMeter != null)
			{
				progressMeter.Update(20, null);
			}

			RallaLix.Engine.Html.Engine.Pd4ml.Pd4mlExtensions.Collect(parsedDoc);

			// The layout height keeps the page's aspect ratio at the chosen width. For example,
			// 706 × 842 / 595 ≈ 999.1; both Max calls keep it at least 1 and avoid dividing by
			// zero.
			RenderedDocument renderedDoc = engine.Render(parsedDoc, docWidth, JMath.Max(1f, docWidth
				 * pageSize.height / JMath.Max(1f, pageSize.width)));

			if (progressMeter != null)
			{
				progressMeter.Update(25, null);
			}

			// The context is built with an unbounded height of int.MaxValue and not idle; the
			// image-to-WMF flag is true only when the format string is exactly "rtf".
			RtfRenderContext context = new RtfRenderContext(pd4ml, this, os, docWidth, int.MaxValue, pageSize, pageMargin, format, false, errorPolicy, statusMessages, license, "rtf".Equals(format), fontCache.fileCache);
			StructuredDocWriter42 structDocWriter = new StructuredDocWriter42(context, false, renderedDoc, engine, engine.GetFontResolver(), fontCache, engine.GetResourceLoader(), docWidth);
			context.SetAuthorName(authorName);
			context.SetDocumentTitle(documentTitle);
			context.SetInitialPageNumber(initialPageNumber);
			context.MonitorProgressWith(progressMeter);
			context.SetCustomMetadataRecords(userMetadata);

			// The author from a meta tag is used only when no author was set on the renderer.
			if (authorName == null)
			{
				String metaAuthor = structDocWriter.Meta(baa.bgq.aFC());

				if (metaAuthor != null)
				{
					context.SetAuthorName(metaAuthor);
				}
			}

			String metaDescription = structDocWriter.Meta(baa.bgq.aIP());

			if (metaDescription != null)
			{
				context.SetDescription(metaDescription);
			}

			String metaKeywords = structDocWriter.Meta(baa.bgq.aFc());

			if (metaKeywords != null)
			{
				context.SetKeywords(metaKeywords);
			}

			structDocWriter.RegisterLinks();

			pd4ml.TestTermination();

			// Each pass sets the pass number and resets the color before the writer runs, with a
			// termination check between passes.
			context.Pass(1);
			context.SetColor(Color.GetColor(baa.bgq.Ib()));
			structDocWriter.Write(1);

			pd4ml.TestTermination();

			context.Pass(2);
			context.SetColor(Color.GetColor(baa.bgq.Ib()));

			if (progressMeter != null)
			{
				progressMeter.Update(55, null);
			}

			structDocWriter.Write(2);

			if (progressMeter != null)
			{
				progressMeter.Update(45, null);
			}

			// Must follow both passes, because it disposes the document.
			context.WriteDocument(os);

			if (progressMeter != null)
			{
				progressMeter.Update(50, null);
			}

			return RStatus.OK;
		}
    }
}
