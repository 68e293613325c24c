/*
 * Adapts the generic render-context interface to RTF output by forwarding document structure
 * (tables, rows, cells, paragraphs, lists, floats, hyperlinks, footnotes, headers and footers) to
 * one RtfDocument built in the constructor. Graphics calls with no RTF counterpart here, such as
 * shapes, lines, opacity, rendering hints, bookmarks, forms and watermarks, are accepted and do
 * nothing. The idle flag set at construction makes color, clip, font, text, image, group and
 * right-to-left calls return early, while structural calls still reach the document. The renderer
 * drives it in two passes through Pass, and WriteDocument must come last because it disposes the
 * document.
 */
using RallaLix.Engine.Rtf;
using RallaLix.Java.Util;
using RallaLix.Java.Lang;
using RallaLix.Awt;
using System;
using System.IO;
using System.Collections;

namespace RallaLix.Engine.Html.Doc.Render.To
{
	public class RtfRenderContext : TargetRenderContext
	{
		public string type;
		/// <summary>
		/// Last color given to SetColor, stored through new Color(...); while it is null, GetColor
		/// reports black.
		/// </summary>
		private Color color;
		private RtfDocument doc;
		/// <summary>
		/// Becomes true on the first non-idle RtlMode call, so doc.rtl is set from that first call
		/// only and later calls just write direction commands.
		/// </summary>
		private bool rtlSet;
		/// <summary>
		/// When true, drawing, clip, font, text and image calls return before reaching doc; table,
		/// paragraph and list calls are not gated by it.
		/// </summary>
		private bool isIdleContext;

		public RtfRenderContext(PD4ML pd4ml, TargetRenderer targetRenderer, Java.Io.OutputStream os, float containerWidth, float containerHeight, PageSize paperFormat, PageMargins insets, string type, 
			bool idle, Constants.ErrorPolicy? policy, Vector<StatusMessage> statusMessages, RallaLix.Engine.Util.GOST.Auth license, 
			bool convertImgToWmf, RallaLix.Engine.Cache.FileCache cache)
			: base (pd4ml, targetRenderer, containerWidth, containerHeight, policy, statusMessages)
		{
			this.type = type;
			isIdleContext = idle;
			// The first page starts at y 0, and its break position and height both equal the
			// container height, so that page spans the whole container.
			pageTopY = 0;
			pageBreakPosition = containerHeight;
			pageHeight = containerHeight;
			// Counts this first page in the base-class page counter.
			currentPageNum++;

			bool has_header_footer = false;
			pageSize = paperFormat;

			pageMargin = insets;
			// Usable page height in points, less a fixed 50; for example, with a height of 842,
			// top and bottom margins of 36 and a scale of 1, this gives 842 - 72 - 50 = 720.
			fullHeight = (pageSize.height - pageMargin.top - pageMargin.bottom)/scale - 50; // points
			// The RTF body width is the first entry of the base-class containerWidths list,
			// converted to int. The sixth argument is true when there is no license or the license
			// does not allow RTF.
			doc = new RtfDocument(os, JNumber.IntValue(((ArrayList<float?>)containerWidths).Get(0)), pageSize, pageMargin, has_header_footer, 
				license == null || !license.AllowsRtf(), convertImgToWmf, cache);

			// Copies the base-class author and title, as they stand at construction time, into the
			// RTF document.
			doc.SetAuthor(authorName);
			doc.SetTitle(documentTitle);
		}

		/// <summary>
		/// Sets the hasTitlePage attribute of the RtfRenderContext object
		/// 
		/// </summary>
		/// <param name="has">The new hasTitlePage value</param>
		public virtual void SetHasTitlePage(bool has)
		{
			// Sets the document's title-page flag directly; it is not gated by the idle flag.
			doc.titlePage = has;
		}

		/// <summary>
		/// Empty: no per-page setup is written for RTF output.
		/// </summary>
		public override void StartNewPage(int pageNum, PageSize newFormat, TargetRenderer targetRenderer, float scale, int topY, int bottomY, float headerHeight, float footerHeight, float footnotesHeight)
		{
		}


		public override void StartHeader(bool firstPage)
		{
			doc.StartHeader(firstPage);
		}

		public override void EndHeader()
		{
			doc.EndHeader();
		}

		public override void StartFooter(bool firstPage)
		{
			doc.StartFooter(firstPage);
		}

		public override void EndFooter()
		{
			doc.EndFooter();
		}

		public override bool IsRtf()
		{
			return true;
		}

		public override void AdjustPageScaleParams()
		{
		}

		public override void StartPageBackgroundMode()
		{
		}

		/// <summary>
		/// Routed to StartPageMarkupMode, which is empty, so watermark mode records nothing.
		/// </summary>
		public override void StartWatermarkMode(float availableHeight)
		{
			StartPageMarkupMode(availableHeight);
		}

		public override void StartPageMarkupMode(float availableHeight)
		{
		}

		public override void EndCurrentPaintMode()
		{
		}

		public override bool GenerateForms()
		{
			return false;
		}

		public override void FillRect(Gradient gradient, double x, double y, double w, double h)
		{
			if (isIdleContext)
			{
				return;
			}
		}


		public override void FillRect(RallaLix.Engine.Cache.Img.CachedImage tile, double x, double y, double w, double h, double shiftX, double shiftY, int id)
		{
		}


		/// <summary>
		/// Gets the color attribute of the RtfRenderContext object
		/// 
		/// </summary>
		/// <returns>The color value</returns>
		public override Color GetColor()
		{
			// Returns a new Color each call, so callers cannot alter the stored one through the
			// result; an idle context, or one with no color set yet, yields black (0,0,0).
			return isIdleContext || this.color == null 
				? new Color(0, 0, 0) 
				: new Color(this.color);
		}


		/// <summary>
		/// Sets the color attribute of the RtfRenderContext object
		/// 
		/// </summary>
		/// <param name="color">The new color value</param>
		public override void SetColor(Color color)
		{
			// Null colors are ignored, so the previous color stays current for both GetColor and
			// the document.
			if (isIdleContext || color == null) 
			{
				return;
			}
			this.color = new Color(color);
			doc.SetColor(color);
		}


		/// <summary>
		/// Sets the clip attribute of the RtfRenderContext object
		/// 
		/// </summary>
		public override void SetClip(double x, double y, double width, double height)
		{
			if (isIdleContext)
			{
				return;
			}

			doc.SetClip(x, y, width, height);
		}


		/// <summary>
		/// Sets the clip attribute of the RtfRenderContext object
		/// 
		/// </summary>
		/// <param name="shape">The new clip value</param>
		public override void SetClip(Shape shape)
		{
			if (isIdleContext || shape == null)
			{
				return;
			}

			// RTF clipping takes only a rectangle, so any shape is reduced to its bounding box.
			Rectangle rect = shape.GetBounds();
			doc.SetClip(rect.x, rect.y, rect.width, rect.height);
		}


		public override void ResetClip()
		{
			if (isIdleContext)
			{
				return;
			}

			// A zero-sized rectangle is the value this class uses to clear the clip; PopGContext
			// uses it too.
			doc.SetClip(0, 0, 0, 0);
		}


		public override object GetRenderingHint(RenderingHints.Key key)
		{
			_ = isIdleContext;
			// No hints are kept, so every key reads back as null.
			return null;
		}


		public override void SetRenderingHint(RenderingHints.Key key, object value)
		{
			_ = isIdleContext; // ignore
		}


		public override void SetPaint(Color color)
		{
			_ = isIdleContext;
		}


		public override void SetStroke(Stroke stroke)
		{
			if (isIdleContext)
			{
				return;
			}

			// Only a BasicStroke updates the base-class strokeWidth; any other stroke type leaves
			// the previous width in place.
			if (stroke is BasicStroke)
			{
				strokeWidth = ((BasicStroke)stroke).GetLineWidth();
			}
		}


		public override void SetOpacity(float opacity)
		{
			_ = isIdleContext;
		}


		public override void ResetOpacity()
		{
			_ = isIdleContext;
		}


		public override void DrawLine(double x1, double y1, double x2, double y2)
		{
			_ = isIdleContext;
		}


		public override void Draw(Shape path)
		{
			_ = isIdleContext;
		}


		public override void DrawRect(double x, double y, double width, double height)
		{
		}


		public override void DrawOval(float x, float y, float width, float height)
		{
			_ = isIdleContext;
		}


		public override void FillPolygon(int[] xpoints, int[] ypoints, int i)
		{
			_ = isIdleContext;
		}

		public override void DrawCustomRect(double x, double y, double width, double height, int[] r1, int[] r2, bool doubleBorder)
		{
			_ = isIdleContext;
		}

		public override void ClipCustomRec(double x, double y, double width, double height, int[] r1, int[] r2)
		{
		}

		public override void FillCustomRec(double x, double y, double width, double height, int[] r1, int[] r2)
		{
			_ = isIdleContext;
		}

		public override void DrawCurvedLine(double x, double y, double width, double height, int i, double correctionX, double correctionY, int[] r1, int[] r2, double bt, double bb, bool doubleBorder)
		{
			_ = isIdleContext;
		}

		public override void FillRect(double x, double y, double width, double height)
		{
			_ = isIdleContext;
		}

		public override void FillOval(float x, float y, float width, float height)
		{
			_ = isIdleContext;
		}


		public override void SetFont(RallaLix.Engine.Fonts.CachedFontMetrics font)
		{
			if (isIdleContext)
			{
				return;
			}

			doc.SetFont(font);
		}

		// RTF specific
		public override void RtlMode(bool enable, bool paragraph)
		{
			if (isIdleContext)
			{
				return;
			}

			if (!rtlSet)
			{
				rtlSet = true;
				// The document-wide direction comes from whichever non-idle call arrives first;
				// for example, RtlMode(true, …) followed by RtlMode(false, …) leaves doc.rtl true.
				doc.rtl = enable;
			}

			// Enabling writes one direction command, plus a paragraph-level one when paragraph is
			// true; disabling writes the opposite pair.
			if (enable)
			{
				doc.WriteCmd(baa.bgq.afD());
				if (paragraph)
				{
					doc.WriteCmd(baa.bgq.oo());
				}
			}
			else
			{
				doc.WriteCmd(baa.bgq.BsH());
				if (paragraph)
				{
					doc.WriteCmd(baa.bgq.Bsh());
				}
			}
			// Re-applies the current font after the direction commands have been written.
			doc.ApplyFont();
		}

		public override void StartGroup()
		{
			if (isIdleContext)
			{
				return;
			}
			// Writes the group-opening command; EndGroup writes its counterpart, and neither is
			// written while idle.
			doc.WriteCmd(baa.bgq.du());
		}

		public override void EndGroup()
		{
			if (isIdleContext)
			{
				return;
			}
			doc.WriteCmd(baa.bgq.dw());
		}

		public override void DrawString(string str, int x, int y)
		{
			if (isIdleContext)
			{
				return;
			}

			doc.DrawString(str, x, y);
		}

		public override void DrawString(string str, float x, float y)
		{
			if (isIdleContext)
			{
				return;
			}

			// Float coordinates are converted with JavaCast.ToInt before reaching the integer-only
			// document call.
			doc.DrawString(str, JavaCast.ToInt(x), JavaCast.ToInt(y));
		}


		public override void DrawImage(RallaLix.Engine.Cache.Img.CachedImage img, double x, double y, double scaledWidth, double scaledHeight, int id, string title, string alt, string lang, string extras, bool taggedOutput)
		{
			if (isIdleContext)
			{
				return;
			}

			try
			{
				// The last argument is true only when extras equals a fixed string exactly. An
				// IOException while writing the image is swallowed, so the image is left out and
				// rendering continues.
				doc.DrawImage(img, x, y, scaledWidth, scaledHeight, JString.Equals(baa.bgq.Bsf(), extras));
			}
			catch (IOException)
			{
			}
		}

		#region empty methods for bookmarks and hyperlinks

		/// <summary>
		/// Bookmarks, destinations, annotations, hyperlinks, script actions and attachments given
		/// by position are not recorded; links and anchors inside the text flow go through
		/// StartHyperlink and StartDestination.
		/// </summary>
		public override void AddBookmark(int level, string label, string destinationID, Renderer originator)
		{
		}

		public override void AddDestination(float y, string destinationID)
		{
		}

		public override void AddAnnotation(RallaLix.Engine.Html.Doc.Util.BBox position, string description)
		{
		}

		public override void AddHyperlink(RallaLix.Engine.Html.Doc.Util.BBox position, string href, Java.Net.URL base_, string label)
		{
		}

		public override void AddJavaScriptAction(string type, string code)
		{
		}

		public override void EmbedAttachment(RallaLix.Engine.Html.Doc.Util.BBox position, RallaLix.Engine.Cache.CachedItem item, string name, string description)
		{

		}

		public override void PushGContext()
		{
		}
        #endregion

        public override void PopGContext()
		{

			if (isIdleContext)
			{
				return;
			}

			// Popping does not restore a saved state; it clears the clip with the same zero
			// rectangle that ResetClip uses.
			doc.SetClip(0, 0, 0, 0);

		}

		public override void AddFormElement(RallaLix.Engine.Html.Doc.Elements.Element element, int type, RallaLix.Engine.Html.Doc.Util.BBox position, string value, string name, bool checked_, Java.Util.List<TargetRenderContext.Option> options, bool multiselect, bool readOnly, int size, int align, string formFont, float fontSize, string formFontCharRange, string title, string lang, string extras)
		{
		}

		public virtual void WriteRawMarkup(string markup)
		{
			// Writes the markup to the document unchanged and without the idle check, so callers
			// must pass valid RTF control text.
			doc.WriteCmd(markup);
		}

		public override void ApplyWatermarkToCurrentPage(string watermarkID, bool rotated, string alt)
		{
		}

		public override string StartWatermarkOutput(float x, float y, PageSize pageSize, float scale, float opacity, float wmscale, float angle, bool print, bool screen)
		{
			// No watermark output is started, so null is returned in place of an identifier.
			return null;
		}

		public override void EndWatermarkOutput()
		{
		}

		public override void SetDottedDashed(bool dotted, bool dashed)
		{
		}


        public override void SetHtmlPageMargins(int l, int t, int r, int b)
		{
			doc.SetHtmlPageMargins(l, t, r, b);
		}

		public override void StartTable(Color background, bool noLeadingBreak, float width, float height, int leftMargin, int topMargin, int rightMargin, int bottomMargin, string title, string lang, string extras)
		{
			// Only the width is forwarded, truncated to int; the height, title, lang and extras
			// are not passed on.
			doc.StartTable(background, noLeadingBreak, JavaCast.ToInt(width), leftMargin, topMargin, rightMargin, bottomMargin);
		}

		public override void StartRow(TableCellDescription[] cells, Color background, bool keepTableTogether, bool keepRowTogether, bool headerRow, string title, float width, float height, string lang, string extras)
		{
			doc.StartRow(cells, background, keepTableTogether, keepRowTogether, headerRow);
		}

		public override void StartCell(Context.StructTag? type, bool skip, float lineHeight, string title, float width, float height, string lang, string extras)
		{
			// The flag is true when extras contains a fixed string; a null extras counts as false.
			doc.StartCell(skip, lineHeight, extras != null && JString.Contains(extras, baa.bgq.aHG()));
		}

		/* for list markers */
		public override void StartCell(Context.StructTag? type, bool skip, float lineHeight, int indentLeft, string title, float width, float height, string lang, string extras)
		{
			// List-marker variant: the same as the cell above, but it also passes a left indent
			// for the marker cell.
			doc.StartCell(skip, lineHeight, indentLeft, extras != null && JString.Contains(extras, baa.bgq.aHG()));
		}

		public override void EndCell(bool skip)
		{
			doc.EndCell(skip);
		}

		public override void EndRow()
		{
			doc.EndRow();
		}

		public override void EndTable()
		{
			doc.EndTable();
		}

		public override bool IsInTable()
		{
			return doc.IsInTable();
		}

		public override void StartParagraph(bool nomargin, int leftMargin, int topMargin, int rightMargin, int bottomMargin, float lineHeight, Color bgColor, string title, float width, float height, string lang, string extras, bool span)
		{
			doc.StartParagraph(nomargin, leftMargin, topMargin, rightMargin, bottomMargin, lineHeight, bgColor, extras != null && JString.Contains(extras, baa.bgq.aHG()), span);
		}

		public override void EndParagraph()
		{
			doc.EndParagraph();
		}

		public override void SuspendParagraph()
		{
			doc.SuspendParagraph();
		}

		public override void FakeParagraph(bool nested)
        {
			doc.FakeParagraph(nested);
		}

		public override void EndBlock()
		{
			doc.EndBlock();
		}

		public override void StartFloat(bool left, string title, float width, float height, string lang, string extras)
		{
			doc.StartFloat(left);
		}

		public override void EndFloat()
		{
			doc.EndFloat();
		}

		public override void StartPre()
		{
			doc.StartPre();
		}

		public override void StartList(bool ordered, int type, int hash, string title, float width, float height, string lang, string extras)
		{
			doc.StartList(ordered, type, hash);
		}

		public override void StartListItem(int level, bool ordered, string num, int hash, string title, float width, float height, Style.TextAlign? align, string lang, string extras, bool lastItem)
		{
			// Unlike the cell and paragraph calls, which test whether extras contains the string,
			// this flag needs extras to equal it exactly.
			doc.StartListItem(level, ordered, num, hash, JString.Equals(baa.bgq.aHG(), extras));
		}

		public override void EndListItem(Style.TextAlign? align, bool endsNestedList)
		{
			doc.EndListItem(align, endsNestedList);
		}

		public override void StartHyperlink(string url, bool decorated, string title, float width, float height, int id, string lang, string extras)
		{
			// Relative URLs are resolved against the document base before the link is written.
			String target = RallaLix.Engine.Html.Doc.Util.LinkTarget.Resolve(GetBase(), url);
			doc.StartHyperlink(target, decorated);
		}

		public override void EndHyperlink(bool decorated, int id)
		{
			doc.EndHyperlink(decorated);
		}

		/// <summary>
		/// Open footnotes counter: StartText raises it and EndText lowers it, so end calls never
		/// close more footnotes than were opened.
		/// </summary>
		private int footnotes;

		public override void StartText(string title, float width, float height, int id, string lang, string extras)
		{
			if (extras != null)
			{
				// A footnote starts only when extras begins with one of two prefixes; the first
				// argument tells whether it begins with a third string.
				if (JString.StartsWith(extras, baa.bgq.Bsd()) || JString.StartsWith(extras, baa.bgq.BsE()))
				{
					doc.StartFootnote(JString.StartsWith(extras, baa.bgq.Lv()), title);
					footnotes++;
				}
			}
		}

		public override void EndText(int id)
		{
			// Only ids -1 and -2 close a footnote, and only while one is open; for example, two
			// footnote starts followed by three EndText(-1) calls give two EndFootnote calls.
			if (id == -1 || id == -2)
			{
				if (footnotes > 0)
				{
					footnotes--;
					doc.EndFootnote();
				}
			}
		}

		public override void StartDestination(string name)
		{
			doc.StartDestination(name);
		}

		public override void EndDestination(string name)
		{
			doc.EndDestination(name);
		}

		public override void StartDecoration(int style)
		{
			doc.StartDecoration(style);
		}

		public override void EndDecoration(int style)
		{
			doc.EndDecoration(style);
		}

		public override void SetHAlignment(Style.TextAlign? align)
		{
			doc.SetHAlignment(align);
		}

		public override void SetVAlignment(string align)
		{
			doc.SetVAlignment(align);
		}

		public virtual void SetBaselineShift(float shift)
		{
			doc.SetBaselineShift(shift);
		}

		/// <summary>
		/// Explicit breaks are the only page-control call forwarded here, since StartNewPage is
		/// empty.
		/// </summary>
		public override void PageBreak()
		{
			doc.PageBreak();
		}

		public override void LineBreak()
		{
			doc.LineBreak();
		}

		/// <summary>
		/// Enable and Disable are forwarded without the idle check.
		/// </summary>
		public override void Enable()
		{
			doc.Enable();
		}

		public override void Disable()
		{
			doc.Disable();
		}

		public override void SetBodyBackground(Color c)
		{
			doc.SetBodyBackground(c);
		}

		public override void SetBackground(Color c)
		{
			doc.SetBackground(c);
		}

		public override Color GetBackground()
		{
			return doc.GetBackground();
		}

		public override void SetCellBackground(Color c)
		{
			doc.SetCellBackground(c);
		}

		/// <summary>
		/// Tells the document which rendering pass follows; the renderer calls this with 1, then 2.
		/// </summary>
		public override void Pass(int no)
		{
			doc.Pass(no);
		}

		public override void DrawHorizontalRule(int height, int width, Style.TextAlign? align)
		{
			doc.DrawHorizontalRule(height, width, align);
		}

		/// <summary>
		/// Overload that also sets the rule color; it is not part of the base interface.
		/// </summary>
		public virtual void DrawHorizontalRule(int thickness, int width, Style.TextAlign? align, Color c)
		{
			doc.DrawHorizontalRule(thickness, width, align, c);
		}

		public virtual void WriteDocument(Java.Io.OutputStream os)
		{
			// Finishes output by disposing the RtfDocument that was built around the constructor's
			// stream; the context must not be used afterwards.
			doc.Dispose();
		}
	}

}
