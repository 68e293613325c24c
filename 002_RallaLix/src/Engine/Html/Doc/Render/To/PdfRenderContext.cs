/*
 * Adapts the generic target render context to PDF output. Layout and paint code call its drawing,
 * clipping, text, link, form and structure-tag methods, and nearly all of them forward to the
 * PdfDocumentBuilder held in doc. The builder is created lazily by the first StartNewPage or
 * StartWatermarkOutput, so forwards that dereference doc without a null check need a page or
 * watermark started first. Beside the builder the class keeps its own state: the current affine
 * transform (saved and restored by PushGContext/PopGContext), the foreground color, cached dash
 * flags, the artifact flag and the set of registered destination names. WriteDocument ends the run
 * by filling metadata, finalizing pages and writing the PDF with the stored password and
 * permissions.
 */
using System;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Net;
using RallaLix.Java.Util;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Html.Engine.Paint;
using RallaLix.Engine.Html.Doc;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Awt;
using RallaLix.Engine.Rtf;
using RallaLix.Engine.Cache;
using RallaLix.Engine.Cache.Img;
using RallaLix.Engine.Pdf;
using RallaLix.Engine.Pdf.Builder;
using RallaLix.Engine.Pdf.Encryption;
using RallaLix.Engine.Pdf.Parser;
using RallaLix.Engine.Svg.Parser;
using RallaLix.Engine.Util;
using RallaLix.Engine.Util.GOST;

namespace RallaLix.Engine.Html.Doc.Render.To
{

	public class PdfRenderContext : TargetRenderContext
	{
		/// <summary>Hidden strings: their names do not state their text; never filled.</summary>
		private static string[] slots;

		/// <summary>
		/// Null until the first StartNewPage or StartWatermarkOutput; SetScale, SetColumn,
		/// ApplyMatrix, EndCurrentPaintMode and the graphics-context methods check for null, while
		/// most drawing forwards do not.
		/// </summary>
		public PdfDocumentBuilder doc;

		/// <summary>
		/// Private copy of the last color given to SetColor; GetColor hands out a new copy, so
		/// callers cannot change it in place.
		/// </summary>
		private Color foreground;

		private FontCache cache;

		/// <summary>
		/// Cached result of IsInUnitTestMode: -1 means not checked yet, 0 means false, 1 means
		/// true.
		/// </summary>
		private int isUnitTestMode;

		/// <summary>
		/// Stays null until RegisterDestination gets its first non-empty name; while null,
		/// LinkHasLocalDestination answers false for every name.
		/// </summary>
		private HashSet<string> destinations;

		/// <summary>
		/// Passed to doc.Write in WriteDocument; set by SetPassword, or filled with a preset value
		/// by SetPermissions when still null.
		/// </summary>
		private string user_password;

		/// <summary>
		/// Starts at -1 and is handed unchanged to doc.Write next to the password.
		/// </summary>
		private int permissions;

		private int encryptionMethod;

		private bool generateBookmarksFromHeadings;

		private bool generateBookmarksFromAnchors;

		/// <summary>
		/// dash_dot holds the dashed flag of the last SetDottedDashed call; with dotted and
		/// dash_width it lets SetDottedDashed skip calls that would change nothing.
		/// </summary>
		private bool dash_dot;

		private bool dotted;

		private float dash_width;

		/// <summary>
		/// True while a custom dash array from SetStroke is active in the builder; a later
		/// BasicStroke without a dash array then switches back to a solid line.
		/// </summary>
		private bool dash_dot_dot;

		/// <summary>
		/// Accumulates matrices from ApplyMatrix, is replaced by the watermark setup, and is passed
		/// to the builder for hyperlinks and form fields.
		/// </summary>
		private AffineTransform currentTransform;

		private PdfSpec pdfFormat;

		/// <summary>
		/// Set between StartArtifact and EndArtifact; passed to pattern fills, images and
		/// hyperlinks, and it makes StartFormula and StartImage create no tag.
		/// </summary>
		public bool inArtifact;

		public Auth license;

		/// <summary>
		/// Label of the link annotations written for HTML hyperlinks; a null label would write none.
		/// </summary>
		public static string xpRefName => slots[0];

		/// <summary>
		/// Leaves doc null; the builder appears only once a page or watermark starts. The value -1
		/// in isUnitTestMode and permissions means "not set yet".
		/// </summary>
		public PdfRenderContext(PD4ML pd4ml, TargetRenderer targetRenderer, PdfSpec pdfFormat, Constants.ErrorPolicy? policy, float containerWidth, float containerHeight, bool generateForms, FontCache cache, Vector<StatusMessage> statusMessages, ProgressMeter progressMeter) : base(pd4ml, targetRenderer, containerWidth, containerHeight, 0, 0, policy, statusMessages)
		{
			foreground = new Color(0, 0, 0);
			isUnitTestMode = -1;
			permissions = -1;
			currentTransform = new AffineTransform();
			SetGenerateForms(generateForms);
			this.cache = cache;
			this.pdfFormat = pdfFormat;
			this.progressMeter = progressMeter;
		}

		public virtual void SetPassword(string password)
		{
			user_password = password;
		}

		public virtual void SetPermissions(int permissions, int encryptionMethod)
		{
			// A format that disallows encryption only adds a status message; the permissions and
			// method are still stored and reach doc.Write.
			if (!pdfFormat.AllowsEncryption())
			{
				((AbstractCollection<StatusMessage>)statusMessages).Add(StatusMessage.GetMessage(0, (string)null));
			}
			this.permissions = permissions;
			this.encryptionMethod = encryptionMethod;
			// Fills a password only when none was set; a later SetPassword still replaces it.
			if (user_password == null)
			{
				user_password = baa.bgq.Dw();
			}
		}

		public override bool GenerateForms()
		{
			// Forms are written only when they were requested and the PDF format allows them.
			return generateForms && pdfFormat.AllowsPdfForms();
		}

		/// <summary>
		/// Computes the same page geometry as StartNewPage but neither creates the builder nor
		/// starts a page in it, so layout can step through pages without producing output.
		/// </summary>
		public override void SimulateNewPage(int pageNum, PageSize newFormat, TargetRenderer targetRenderer, float scale, int topY, int pHeight, float headerHeight, float footerHeight, float footnotesHeight)
		{
			// Rotated pages drop header, footer and footnote space, so their usable height is the
			// full height between the margins.
			if (rotated)
			{
				headerHeight = 0;
				footerHeight = 0;
				footnotesHeight = 0;
			}
			this.ResetIdCounter();
			base.StartNewPage(pageNum, newFormat, targetRenderer, scale, topY, pHeight, headerHeight, footerHeight, footnotesHeight);
			pageHeight = pHeight;
			// A null newFormat takes the renderer's own format for this page number.
			pageSize = newFormat != null ? newFormat : targetRenderer.GetPageFormat(pageNum, GetMaxPageNum());
			this.scale = scale;
			SetScale(scale);
			pageMargin = targetRenderer.GetPageMargins(pageNum, GetMaxPageNum());
			if (rotated)
			{
				pageSize = pageSize.Rotate();
				pageMargin = pageMargin.Rotate();
				fullHeight = (pageSize.height - pageMargin.top - pageMargin.bottom) / scale;
			}
			else
			{
				// Example: page height 842, top and bottom margins 36, scale 0.5 gives (842 - 72)
				// / 0.5 = 1540; minus a header of 50 and a footer of 30 it leaves 1460 layout
				// units.
				fullHeight = (pageSize.height - pageMargin.top - pageMargin.bottom) / scale - headerHeight - footerHeight - footnotesHeight;
			}
		}

		public override void StartNewPage(int pageNum, PageSize newFormat, TargetRenderer targetRenderer, float scale, int topY, int pHeight, float headerHeight, float footerHeight, float footnotesHeight)
		{
			if (rotated)
			{
				headerHeight = 0;
				footerHeight = 0;
				footnotesHeight = 0;
			}
			this.ResetIdCounter();
			base.StartNewPage(pageNum, newFormat, targetRenderer, scale, topY, pHeight, headerHeight, footerHeight, footnotesHeight);
			pageHeight = pHeight;
			// The builder is created once, on the first page; the base URI is copied only then.
			if (doc == null)
			{
				doc = new PdfDocumentBuilder(baa.bgq.BsG(), pdfFormat, cache, this);
				if (GetBase() != null)
				{
					doc.SetBaseUri(GetBase());
				}
			}
			pageSize = newFormat != null ? newFormat : targetRenderer.GetPageFormat(pageNum, GetMaxPageNum());
			this.scale = scale;
			// Runs after the builder exists, so the new scale also reaches doc.
			SetScale(scale);
			pageMargin = targetRenderer.GetPageMargins(pageNum, GetMaxPageNum());
			if (rotated)
			{
				pageSize = pageSize.Rotate();
				pageMargin = pageMargin.Rotate();
				fullHeight = (pageSize.height - pageMargin.top - pageMargin.bottom) / scale;
			}
			else
			{
				fullHeight = (pageSize.height - pageMargin.top - pageMargin.bottom) / scale - headerHeight - footerHeight - footnotesHeight;
			}
			// The builder receives the rotated size and margins and the zeroed heights from above.
			doc.StartNewPage(pageSize, pageMargin, rotated, scale, headerHeight, footerHeight, footnotesHeight);
		}

		/// <summary>
		/// Repeats the page geometry for a new column without creating the builder and without a
		/// new builder page; SetColumn then places the column inside the current page.
		/// </summary>
		public virtual void StartNewColumn(int pageNum, PageSize newFormat, TargetRenderer targetRenderer, float scale, int topY, int pHeight, float headerHeight, float footerHeight, float footnotesHeight)
		{
			if (rotated)
			{
				headerHeight = 0;
				footerHeight = 0;
				footnotesHeight = 0;
			}
			base.StartNewPage(pageNum, newFormat, targetRenderer, scale, topY, pHeight, headerHeight, footerHeight, footnotesHeight);
			pageHeight = pHeight;
			pageSize = newFormat != null ? newFormat : targetRenderer.GetPageFormat(pageNum, GetMaxPageNum());
			this.scale = scale;
			SetScale(scale);
			pageMargin = targetRenderer.GetPageMargins(pageNum, GetMaxPageNum());
			if (rotated)
			{
				pageSize = pageSize.Rotate();
				pageMargin = pageMargin.Rotate();
				fullHeight = (pageSize.height - pageMargin.top - pageMargin.bottom) / scale;
			}
			else
			{
				fullHeight = (pageSize.height - pageMargin.top - pageMargin.bottom) / scale - headerHeight - footerHeight - footnotesHeight;
			}
		}

		public virtual void SetColumn(float offset, float width, float footnotesHeight)
		{
			if (doc != null)
			{
				// On rotated pages footnote space is zero, which matches the zeroed heights in the
				// page setup.
				doc.SetColumn(offset, width, rotated ? 0 : footnotesHeight);
			}
		}

		public override void ApplyMatrix(AffineTransform matrix)
		{
			// The matrix joins currentTransform even when no builder exists yet, so later links
			// and form fields still see it.
			currentTransform.Concatenate(matrix);
			double[] m = new double[6];
			// The six values come out in the order AffineTransform.GetMatrix fills them, and the
			// builder gets them in that order.
			matrix.GetMatrix(m);
			if (doc == null)
			{
				return;
			}
			doc.ApplyMatrix(m);
		}

		public override void RunHandler(LayoutRect pos, CustomTag handler, float width, float height)
		{
			// Position adjustment to line width is off while the custom tag paints through a
			// PdfGraphics2D bound to this context, and switched back on afterwards.
			SetAdjustPositionToLineWidth(false);
			PdfGraphics2D g = new PdfGraphics2D(this, cache, width, height);
			handler.Paint(pos.X(), pos.Y(), width, height, pos.Width(), pos.Height(), g);
			SetAdjustPositionToLineWidth(true);
		}

		public override void AdjustPageScaleParams()
		{
			doc.AdjustPageScaleParams();
		}

		public override void StartPageBackgroundMode()
		{
			doc.StartPageMarkupMode(true, rotated);
			SetPageMarkupMode(true);
		}

		public override void StartWatermarkMode(float availableHeight)
		{
			pageHeight = availableHeight;
			// Watermarks ignore page rotation, unlike page backgrounds and headers/footers, and
			// take the given height as the page height.
			doc.StartPageMarkupMode(true, false);
			SetPageMarkupMode(true);
		}

		public override void StartPageMarkupMode(float availableHeight)
		{
			pageHeight = availableHeight;
			doc.StartPageMarkupMode(false, rotated);
			SetPageMarkupMode(true);
		}

		public override void EndCurrentPaintMode()
		{
			if (doc != null)
			{
				// After any markup, background or watermark mode, line thickness 1 and color 0 are
				// set again, so the following content does not inherit that mode's line state.
				doc.EndCurrentPaintMode();
				doc.SetLineThickness(1);
				doc.SetLineColor(Color.GetColor(0));
			}
			SetPageMarkupMode(false);
		}

		public virtual float GetInitialScale()
		{
			return initialScale;
		}

		/// <summary>
		/// Sets only the fields; unlike SetScale it does not pass the value to the builder.
		/// </summary>
		public virtual void SetInitialScale(float initialScale)
		{
			this.initialScale = initialScale;
			scale = initialScale;
		}

		public virtual void SetScale(float scale)
		{
			if (doc != null)
			{
				doc.SetScale(scale);
			}
			this.scale = scale;
		}

		public virtual float GetScale()
		{
			return scale;
		}

		public virtual void RemovePagesOutOfScope(string scope, int maxPage)
		{
			if (doc == null || scope == null || RallaLix.Java.Lang.JString.Length(RallaLix.Java.Lang.JString.Trim(scope)) == 0)
			{
				return;
			}
			// Walks backwards so that deleting a page does not shift the numbers of pages still to
			// be checked; if PageInRange rejects pages 3 to 5 of 5, they go in the order 5, 4, 3.
			for (int i = doc.GetNumPages(); i >= 1; i--)
			{
				if (!RallaLix.Engine.Util.Commons.PageInRange(i, maxPage, scope))
				{
					doc.DeletePage(i);
				}
			}
		}

		public virtual void WriteDocument(OutputStream os)
		{
			// The builder's logo value is the fallback; a system property named by the fixed key
			// can replace it, and any failure while reading the property keeps the fallback.
			string logo = doc.GetLogo();
			try
			{
				logo = RallaLix.Java.Lang.JSystem.GetProperty(baa.bgq.kG(), logo);
			}
			catch (global::System.Exception)
			{
			}
			doc.SetUserMetaData(userMetadata);
			doc.SetInfo(baa.bgq.DT(), authorName);
			doc.SetInfo(baa.bgq.Ds(), documentTitle);
			doc.SetInfo(baa.bgq.DU(), keywords);
			doc.SetInfo(baa.bgq.Dt(), subject);
			doc.SetInfo(baa.bgq.Du(), logo);
			// The same logo value goes into both the info entry above and the metadata XML.
			doc.AddMetadataXml(logo);
			doc.SetEncryptionMethod(encryptionMethod);
			// Pages are finalized even when os is null, in which case nothing is written.
			doc.FinalizePages(1, null, false);
			if (os != null)
			{
				try
				{
					doc.Write(os, user_password, permissions);
				}
				catch (CryptographyException ce)
				{
					// Encryption failures leave as an IOException that keeps the original
					// exception as its cause.
					throw new global::System.IO.IOException(RallaLix.Java.Lang.JThrowable.MessageOf(ce), ce);
				}
			}
		}

		public virtual PdfDoc GetBuilder()
		{
			return doc;
		}

		public override Color GetColor()
		{
			if (foreground != null)
			{
				// Returns a copy, or null after SetColor(null).
				return new Color(foreground);
			}
			return null;
		}

		public override void SetColor(Color color)
		{
			// A null color clears foreground but leaves the builder's line color as it was.
			foreground = color == null ? null : new Color(color);
			if (color == null)
			{
				return;
			}
			doc.SetLineColor(color);
		}

		public override void FillRect(Gradient gradient, double x, double y, double w, double h)
		{
			doc.FillRectWithGradient(gradient, x, y, w, h);
		}

		public override void FillRect(CachedImage tile, double x, double y, double w, double h, double shiftX, double shiftY, int id)
		{
			doc.FillRectWithPattern(tile, x, y, w, h, shiftX, shiftY, id, inArtifact);
		}

		public override void SetClip(double x, double y, double width, double height)
		{
			doc.SetClip(x, y, width, height);
		}

		public override void SetClip(Shape shape)
		{
			// A null shape leaves the clip unchanged; otherwise the shape is sent as a clip path
			// rather than drawn or filled.
			if (shape != null)
			{
				doc.DrawShape(shape, false, true, adjustPositionToLineWidth);
			}
		}

		public override void ResetClip()
		{
			// Clearing the clip is done by passing a null shape to the builder.
			doc.SetClip((Shape)null);
		}

		public override void SetPaint(Color color)
		{
			doc.SetLineColor(color);
		}

		public override void SetStroke(Stroke stroke)
		{
			if (stroke is BasicStroke)
			{
				BasicStroke bs = (BasicStroke)stroke;
				// A BasicStroke always ends text stroking, and its width is kept in strokeWidth
				// for the dash cache.
				doc.SetTextStroke(null);
				strokeWidth = bs.GetLineWidth();
				doc.SetLineThickness(strokeWidth);
				float[] dash = bs.GetDashArray();
				if (dash != null)
				{
					// A dash array of exactly [1, 1] becomes the builder's dotted style instead of
					// a custom array.
					if (dash.Length == 2 && dash[0] == 1f && dash[1] == 1f)
					{
						SetDottedDashed(true, false);
						return;
					}
					// Any other array that has a positive gap is sent as-is, with its end cap and
					// phase.
					if (IsDashDotDotted(dash))
					{
						doc.SetLineCapStyle(bs.GetEndCap());
						doc.SetLineDashArray(dash, bs.GetDashPhase());
						dash_dot_dot = true;
						dotted = false;
						dash_dot = false;
						// -1 makes the cached state differ from ordinary line widths, so the next
						// SetDottedDashed call reaches the builder and replaces the custom array.
						dash_width = -1f;
						return;
					}
					// Arrays whose gaps are all zero, such as [4, 0], draw as a solid line.
					SetDottedDashed(false, false);
					doc.SetLineCapStyle(bs.GetEndCap());
					return;
				}
				else
				{
					// Without a dash array, a solid line is set again only when a custom array was
					// active; dotted or dashed state otherwise stays.
					if (dash_dot_dot)
					{
						SetDottedDashed(false, false);
						doc.SetLineCapStyle(bs.GetEndCap());
						return;
					}
				}
			}
			else
			{
				if (stroke is TextStroke)
				{
					doc.SetTextStroke((TextStroke)stroke);
				}
			}
		}

		public override void SetDottedDashed(bool dotted, bool dashed)
		{
			// Calls with the same two flags and the same stroke width as the last one are skipped;
			// a width change alone sends the style again.
			if (dotted == this.dotted && dashed == this.dash_dot && strokeWidth == dash_width)
			{
				return;
			}
			this.dotted = dotted;
			dash_dot = dashed;
			dash_width = strokeWidth;
			dash_dot_dot = false;
			doc.SetDottedDashed(dotted, dashed);
		}

		/// <summary>
		/// Even-length arrays alternate dash and gap, so only odd indexes (the gaps) are checked:
		/// [4, 2] gives true and [4, 0] false. Odd-length arrays check every entry, so [2, 1, 2]
		/// gives true at index 0.
		/// </summary>
		private static bool IsDashDotDotted(float[] d)
		{
			int i = d.Length % 2 == 0 ? 1 : 0;
			while (i < d.Length)
			{
				if (d[i] > 0)
				{
					return true;
				}
				i += d.Length % 2 == 0 ? 2 : 1;
			}
			return false;
		}

		public override object GetRenderingHint(RenderingHints.Key key)
		{
			return null;
		}

		public override void SetRenderingHint(RenderingHints.Key key, object value)
		{
		}

		public override bool IsInUnitTestMode()
		{
			// Works out the answer once, then reuses the cached value.
			if (isUnitTestMode >= 0)
			{
				return isUnitTestMode != 0;
			}
			// A missing cache, file cache or property set leaves the cached answer at false.
			isUnitTestMode = 0;
			if (cache != null)
			{
				var fc = cache.fileCache;
				if (fc != null)
				{
					if (fc.runtimeProperties != null)
					{
						if (fc.runtimeProperties.GetProperty(baa.bgq.@do()) != null)
						{
							isUnitTestMode = 1;
						}
					}
				}
			}
			return isUnitTestMode != 0;
		}

		public override void AddDiagnostics(string text)
		{
			// Diagnostics are left out of the document when the unit-test property is present.
			if (IsInUnitTestMode())
			{
				return;
			}
			doc.AddDiagnostics(text);
		}

		public override void SetOpacity(float opacity)
		{
			// Maps opacity 0..1 to 0..255 with rounding: 0.5 gives 127.5 + 0.5 = 128, and 0.3
			// gives 77. Negative values count as fully opaque.
			doc.SetOpacity(JavaCast.ToInt((double)(255 * (opacity < 0 ? 1 : opacity) + 0.5f)));
		}

		public override void ResetOpacity()
		{
			doc.ResetOpacity();
		}

		public override void DrawLine(double x1, double y1, double x2, double y2)
		{
			doc.DrawLine(x1, y1, x2, y2, adjustPositionToLineWidth);
		}

		public override void Draw(Shape path)
		{
			doc.DrawShape(path, false, false, adjustPositionToLineWidth);
		}

		public virtual void Fill(Shape path)
		{
			doc.DrawShape(path, true, false, adjustPositionToLineWidth);
		}

		public override void FillGradient(Shape path, CssGradient gradient)
		{
			// This overload always fills at full opacity, 255.
			doc.FillGradient(path, gradient, 255);
		}

		public virtual void FillGradient(Shape path, CssGradient gradient, int opacity)
		{
			// An IOException from the builder is dropped, so this fill is skipped and painting
			// goes on.
			try
			{
				doc.FillGradient(path, gradient, opacity);
			}
			catch (global::System.IO.IOException)
			{
			}
		}

		public virtual void FillRing(Rectangle2D outer, Rectangle2D inner)
		{
			doc.FillRing(outer.GetX(), outer.GetY(), outer.GetWidth(), outer.GetHeight(), inner.GetX(), inner.GetY(), inner.GetWidth(), inner.GetHeight(), adjustPositionToLineWidth);
		}

		public override void DrawRect(double x, double y, double width, double height)
		{
			doc.DrawRectangle(x, y, width, height, adjustPositionToLineWidth);
		}

		public override void DrawOval(float x, float y, float width, float height)
		{
			doc.DrawOval(x, y, width, height, false, adjustPositionToLineWidth);
		}

		public override void FillRect(double x, double y, double width, double height)
		{
			doc.FillRectangle(x, y, width, height, adjustPositionToLineWidth);
		}

		public virtual void DrawPolygon(int[] xpoints, int[] ypoints, int npoints)
		{
			// Polygon and polyline differ only in the last flag; FillPolygon sets the fill flag as
			// well.
			doc.DrawPolygon(xpoints, ypoints, npoints, false, true);
		}

		public virtual void DrawPolyline(int[] xpoints, int[] ypoints, int npoints)
		{
			doc.DrawPolygon(xpoints, ypoints, npoints, false, false);
		}

		public override void FillPolygon(int[] xpoints, int[] ypoints, int npoints)
		{
			doc.DrawPolygon(xpoints, ypoints, npoints, true, true);
		}

		public override void DrawCustomRect(double x, double y, double width, double height, int[] r1, int[] r2, bool doubleBorder)
		{
			// The three rectangle wrappers pass the same fixed selector and differ in their flags,
			// for outline, fill or clip; DrawCurvedLine passes its own selector, corrections and
			// border widths.
			doc.DrawCustomRect(x, y, width, height, 5, r1, r2, -1, -1, false, 0, 0, doubleBorder, false);
		}

		public override void FillCustomRec(double x, double y, double width, double height, int[] r1, int[] r2)
		{
			doc.DrawCustomRect(x, y, width, height, 5, r1, r2, 0, 0, true, 0, 0, false, false);
		}

		public override void ClipCustomRec(double x, double y, double width, double height, int[] r1, int[] r2)
		{
			doc.DrawCustomRect(x, y, width, height, 5, r1, r2, 0, 0, false, 0, 0, false, true);
		}

		public override void DrawCurvedLine(double x, double y, double width, double height, int i, double correctionX, double correctionY, int[] r1, int[] r2, double bt, double bb, bool doubleBorder)
		{
			doc.DrawCustomRect(x, y, width, height, i, r1, r2, correctionX, correctionY, false, bt, bb, doubleBorder, false);
		}

		public override void FillOval(float x, float y, float width, float height)
		{
			doc.DrawOval(x, y, width, height, true, adjustPositionToLineWidth);
		}

		public override void SetFont(CachedFontMetrics font)
		{
			doc.SetFont(font);
		}

		public override void DrawString(string str, int x, int y)
		{
			// Integer coordinates are widened to float and drawn like the float overload.
			doc.DrawText((float)x, (float)y, str);
		}

		public override void DrawString(string str, float x, float y)
		{
			doc.DrawText(x, y, str);
		}

		public override void DrawString(string str, float x, float y, bool rtl)
		{
			doc.DrawText(x, y, str, rtl);
		}

		public override void DrawGlyphs(string str, int[] glyphs, int[] starts, int[] ends, float[] units, float x, float y)
		{
			doc.DrawGlyphs(x, y, str, glyphs, starts, ends, units);
		}

		public override void DrawGlyph(string str, int glyphCode, float x, float y)
		{
			doc.DrawGlyph(x, y, str, glyphCode);
		}

		public override void DrawImage(CachedImage img, double x, double y, double scaledWidth, double scaledHeight, int id, string title, string alt, string lang, string extras, bool taggedOutput)
		{
			doc.DrawImage(img, x, y, scaledWidth, scaledHeight, id, title, alt, extras, inArtifact, lang, taggedOutput);
		}

		public override bool UsesAwt()
		{
			return false;
		}

		public override void AddBookmark(int level, string label, string destinationID, Renderer originator)
		{
			doc.AddBookmark(level, label, destinationID, originator);
		}

		public override void AddDestination(float y, string destinationID)
		{
			doc.AddDestination(y, destinationID);
		}

		public override void AddAnnotation(BBox position, string description)
		{
			doc.AddAnnotation(position, description);
		}

		public override void AddHyperlink(BBox position, string href, URL base_, string label)
		{
			// The link is recorded through RegisterLink before the builder places it with the
			// current transform and artifact flag.
			IsByPageMarkup();
			RegisterLink(href);
			doc.AddHyperlink(position, href, base_, label, currentTransform, inArtifact);
		}

		public override void AddJavaScriptAction(string type, string code)
		{
			doc.AddJavaScriptAction(type, code);
		}

		public override void EmbedAttachment(BBox position, CachedItem item, string name, string description)
		{
			doc.EmbedAttachment(position, item, name, description);
		}

		public override void EmbedAttachment(string type, string conformance, string name, string description, string body)
		{
			// A format without document-level attachments logs a message at level 8 under the
			// pedantic policy and embeds nothing.
			if (!pdfFormat.AllowsDocLevelAttachments())
			{
				doc.Log(8, cache.fileCache.errorPolicy, Constants.ErrorPolicy.PEDANTIC, baa.bgq.Bsg());
				return;
			}
			// The first argument is true only when type equals the fixed comparison string.
			doc.EmbedXmlAttachment(RallaLix.Java.Lang.JString.Equals(baa.bgq.aIq(), type), conformance, description, name, body);
		}

		public override void PushGContext()
		{
			// Before the builder exists, nothing is pushed, which keeps the local stack and the
			// builder stack the same depth.
			if (doc == null)
			{
				return;
			}
			doc.PushContext();
			// A clone is saved, so later changes to currentTransform do not alter the saved state.
			base.gStates.Push(new TargetRenderContext.GraphicsState(null, (AffineTransform)currentTransform.Clone(), null));
		}

		public override void PopGContext()
		{
			if (doc == null)
			{
				return;
			}
			if (!base.gStates.IsEmpty())
			{
				TargetRenderContext.GraphicsState pop = base.gStates.Pop();
				currentTransform = pop.transform;
			}
			else
			{
				// An empty stack falls back to the identity transform.
				currentTransform = new AffineTransform();
			}
			// Clears the cached dash flags, so the next dotted or dashed request after the builder
			// restores its state is sent again.
			SetDottedDashed(false, false);
			doc.PopContext();
		}

		public override AffineTransform GetCurrentTransform()
		{
			// Returns a clone, so callers cannot change the stored transform.
			return (AffineTransform)((currentTransform == null ? new AffineTransform() : (AffineTransform)currentTransform.Clone()));
		}

		public virtual void SetCurrentTransform(AffineTransform t)
		{
			// Stores the given object itself, without cloning; null becomes the identity
			// transform.
			currentTransform = t == null ? new AffineTransform() : t;
		}

		public override void AddFormElement(Element element, int type, BBox position, string value, string name, bool checked_, List<TargetRenderContext.Option> options, bool multiselect, bool readOnly, int size, int align, string formFont, float fontSize, string formFontCharRange, string title, string lang, string extras)
		{
			if (GenerateForms())
			{
				// A null font list becomes one null entry, which the loop skips, so metrics are
				// requested with a null name.
				string[] fonts = formFont == null ? new string[1] : RallaLix.Java.Lang.JString.Split(formFont, baa.bgq.Cn());
				for (int i = 0; i < fonts.Length; i++)
				{
					if (fonts[i] != null)
					{
						string font = RallaLix.Java.Lang.JString.Trim(fonts[i]);
						if (RallaLix.Java.Lang.JString.Length(font) > 1)
						{
							// A name is unquoted only when it is longer than one character and
							// starts and ends with the same quote: "Serif" in double quotes
							// becomes Serif, while a name with only an opening quote stays as it
							// is.
							if (RallaLix.Java.Lang.JString.CharAt(font, 0) == '\'' || RallaLix.Java.Lang.JString.CharAt(font, 0) == '"')
							{
								if (RallaLix.Java.Lang.JString.CharAt(font, RallaLix.Java.Lang.JString.Length(font) - 1) == RallaLix.Java.Lang.JString.CharAt(font, 0))
								{
									font = RallaLix.Java.Lang.JString.Substring(font, 1, RallaLix.Java.Lang.JString.Length(font) - 1);
								}
							}
						}
						fonts[i] = font;
					}
				}
				CachedFontMetrics m = cache.GetFontMetrics(fonts, 0, fontSize, formFontCharRange);
				m.RegisterChars(formFontCharRange);
				// Field values are cut to their first 8192 characters; the cut value is both
				// registered and written.
				if (value != null && RallaLix.Java.Lang.JString.Length(value) > 8192)
				{
					value = RallaLix.Java.Lang.JString.Substring(value, 0, 8192);
				}
				// The value's characters are recorded in the metrics next to the declared
				// character range, so the glyphs the field uses are known to the font.
				m.RegisterChars(value);
				Color color = element.Style().GetOwnColorAttributeValue(baa.bgq.qf(), null);
				doc.AddFormElement(type, position, value, name, checked_, options, multiselect, readOnly, size, color, align, currentTransform, m, title, extras, lang);
			}
		}

		public override bool LinkHasLocalDestination(string name)
		{
			if (destinations == null)
			{
				return false;
			}
			// Names that start with the marker string lose their first character before the
			// lookup, so both forms match one registered destination.
			if (RallaLix.Java.Lang.JString.StartsWith(name, baa.bgq.ev()))
			{
				return destinations.Contains(RallaLix.Java.Lang.JString.Substring(name, 1));
			}
			return destinations.Contains(name);
		}

		public override void RegisterDestination(string name)
		{
			// Null and empty names are ignored; a repeated name is stored only once.
			if (name == null || RallaLix.Java.Lang.JString.Length(name) == 0)
			{
				return;
			}
			if (destinations == null)
			{
				destinations = new HashSet<string>();
			}
			destinations.Add(name);
		}

		public override bool GenerateBookmarksFromHeadings()
		{
			return generateBookmarksFromHeadings;
		}

		public override bool GenerateBookmarksFromAnchors()
		{
			return generateBookmarksFromAnchors;
		}

		public virtual void SetGenerateBookmarksFromAnchors(bool generateBookmarksFromAnchors)
		{
			this.generateBookmarksFromAnchors = generateBookmarksFromAnchors;
		}

		public virtual void SetGenerateBookmarksFromHeadings(bool generateBookmarksFromHeadings)
		{
			this.generateBookmarksFromHeadings = generateBookmarksFromHeadings;
		}

		public override void ApplyWatermarkToCurrentPage(string watermarkID, bool rotated, string alt)
		{
			// The watermark id gets one of two fixed suffixes, depending on rotation, so rotated
			// and upright copies are looked up separately.
			doc.ApplyWatermarkToCurrentPage(watermarkID + (rotated ? baa.bgq.jp() : baa.bgq.M()), alt);
		}

		public override string StartWatermarkOutput(float x, float y, PageSize pageSize, float scale, float opacity, float wmscale, float angle, bool print, bool screen)
		{
			if (doc == null)
			{
				// Watermarks may be output before any page, so the builder can also be created
				// here, without the base URI set by StartNewPage.
				doc = new PdfDocumentBuilder(baa.bgq.BsG(), pdfFormat, cache, this);
			}
			double s = JMath.Sin(JMath.ToRadians(angle));
			double c = JMath.Cos(JMath.ToRadians(angle));
			// Builds translate, page scale, rotation by angle, then watermark scale; at angle 90
			// the rotation matrix is (0, 1, -1, 0).
			currentTransform = new AffineTransform();
			currentTransform.Translate(x, y);
			currentTransform.Scale(scale, scale);
			currentTransform.Concatenate(new AffineTransform(c, s, -s, c, 0, 0));
			currentTransform.Scale(wmscale, wmscale);
			return doc.StartWatermark(x, y, pageSize, scale, opacity, wmscale, angle, print, screen);
		}

		public override void EndWatermarkOutput()
		{
			// Resets to identity, not to the transform in use before the watermark started.
			currentTransform = new AffineTransform();
			doc.EndWatermark();
			doc.ResetOpacity();
		}

		// structured tagging
		public override void StartTable(Color background, bool firstChild, float width, float height, int leftMargin, int topMargin, int rightMargin, int bottomMargin, string title, string lang, string extras)
		{
			doc.StartTable(background, firstChild, width, height, leftMargin, topMargin, rightMargin, bottomMargin, title, lang, extras);
		}

		public override void StartTableSection(Context.StructTag? type, string title, float width, float height, string lang, string extras)
		{
			doc.StartTableSection(type, title, width, height, lang, extras);
		}

		public override void StartRow(TableCellDescription[] cells, Color background, bool keepTableTogether, bool keepRowTogether, bool headerRow, string title, float width, float height, string lang, string extras)
		{
			doc.StartRow(cells, background, keepTableTogether, keepRowTogether, headerRow, title, width, height, lang, extras);
		}

		public override void StartCell(Context.StructTag? type, bool skip, float lineHeight, string title, float width, float height, string lang, string extras)
		{
			doc.StartCell(type, skip, lineHeight, title, width, height, lang, extras);
		}

		public override void EndCell(bool skip)
		{
			doc.EndCell(skip);
		}

		public override void EndRow()
		{
			doc.EndRow();
		}

		public override void EndTableSection()
		{
			doc.EndTableSection();
		}

		public override void EndTable()
		{
			doc.EndTable();
		}

		public override void StartParagraph(bool nomargin, int leftMargin, int topMargin, int rightMargin, int bottomMargin, float lineHeight, Color bgColor, string title, float width, float height, string lang, string extras, bool span)
		{
			doc.StartParagraph(nomargin, leftMargin, topMargin, rightMargin, bottomMargin, lineHeight, bgColor, title, width, height, lang, extras);
		}

		public override void EndParagraph()
		{
			doc.EndParagraph();
		}

		public override void StartFloat(bool left, string title, float width, float height, string lang, string extras)
		{
			doc.StartFloat(left, title, width, height, lang, extras);
		}

		public override void EndFloat()
		{
			doc.EndFloat();
		}

		public override void StartList(bool ordered, int type, int hash, string title, float width, float height, string lang, string extras)
		{
			doc.StartList(ordered, type, hash, title, width, height, lang, extras);
		}

		public override void StartListItem(int level, bool ordered, string num, int hash, string title, float width, float height, Style.TextAlign? align, string lang, string extras, bool lastItem)
		{
			doc.StartListItem(level, ordered, num, hash, title, width, height, lang, extras);
		}

		public override void EndListItem(Style.TextAlign? align, bool endsNestedList)
		{
			doc.EndListItem(align, endsNestedList);
		}

		public override void EndList(bool addSeparator)
		{
			doc.EndList();
		}

		public override void StartText(string title, float width, float height, int id, string lang, string extras)
		{
			// A negative id starts no text tag; EndText uses the same test, so a start and end
			// pair must carry the same id.
			if (id >= 0)
			{
				doc.StartText(title, width, height, id, lang, extras);
			}
		}

		public override void EndText(int id)
		{
			if (id >= 0)
			{
				doc.EndText(id);
			}
		}

		public override void StartHyperlink(string url, bool decorated, string title, float width, float height, int id, string lang, string extras)
		{
			doc.StartHyperlink(url, decorated, title, width, height, id, lang, extras);
		}

		public override void EndHyperlink(bool decorated, int id)
		{
			doc.EndHyperlink(decorated, id);
		}

		public override void StartFormulaTag(int id, string alt, string lang, float width, float height)
		{
			// Unlike StartFormula, this takes the caller's id and is not gated by the artifact
			// flag; EndFormulaTag always reports that a node was created.
			doc.StartFormula(alt, id, width, height, lang);
		}

		public override void EndFormulaTag()
		{
			doc.EndFormula(true);
		}

		public override void StartFigureTag(int id, string title, string alt, string lang, float width, float height)
		{
			doc.StartFigureTag(id, title, alt, lang, width, height);
		}

		public override void EndFigureTag()
		{
			doc.EndFigureTag();
		}

		public override void StartArtifact(string title, float width, float height, string lang, string extras)
		{
			doc.StartArtifact(title, width, height, lang, extras);
			// A single boolean rather than a counter, so any EndArtifact clears it.
			inArtifact = true;
		}

		public override void EndArtifact()
		{
			doc.EndArtifact();
			inArtifact = false;
		}

		public virtual bool StartFormula(string alt, float width, float height, string lang)
		{
			// Inside an artifact no formula tag is made and false is returned; EndFormula then
			// skips too, keeping start and end balanced.
			if (InArtifact())
			{
				return false;
			}
			return doc.StartFormula(alt, GetNewID(), width, height, lang);
		}

		public virtual void EndFormula(bool nodeCreated)
		{
			if (InArtifact())
			{
				return;
			}
			doc.EndFormula(nodeCreated);
		}

		public override bool StartImage(string title, float width, float height, string lang, string extras)
		{
			if (InArtifact())
			{
				return false;
			}
			// A fresh id from GetNewID tags the image; inside an artifact nothing is tagged and
			// false is returned.
			return doc.StartImage(title, GetNewID(), width, height, lang, extras);
		}

		public override void EndImage(bool nodeCreated)
		{
			if (InArtifact())
			{
				return;
			}
			doc.EndImage(nodeCreated);
		}

		public override bool InArtifact()
		{
			return inArtifact;
		}

		public override void SetLang(string lang)
		{
			doc.SetLang(lang);
		}

		public virtual void SetLicense(Auth license)
		{
			this.license = license;
		}

		/// <summary>
		/// Does nothing for PDF output.
		/// </summary>
		public override void RtlMode(bool enable, bool paragraph)
		{
		}
	}
}
