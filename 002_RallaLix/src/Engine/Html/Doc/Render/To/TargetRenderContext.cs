/*
 * Provides a base rendering context for laying out an HTML page onto an output target: most
 * drawing, text, structure, link, watermark and form hooks are empty or return fixed defaults so
 * that a target-specific subclass overrides only what it supports. The state it does keep covers
 * page tracking (page top, break position, a cached page offset rebuilt from container positions),
 * document metadata, registered link names, and saved page sizes that let rotation and width
 * overrides be undone. StartNewPage or ForcePageOffsetRecalc clear the cached offset, and
 * RecalcAndGetAbsYOffset rebuilds it on the next request.
 */
using RallaLix.Awt;
using RallaLix.Engine.Cache;
using RallaLix.Engine.Cache.Img;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Engine.Paint;
using RallaLix.Engine.Rtf;
using RallaLix.Engine.Util;
using RallaLix.Java.Lang;
using RallaLix.Java.Net;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Doc.Render.To;

/// <summary>Target-specific context awt for HTML page rendering</summary>
public class TargetRenderContext : Context
{
	/// <summary>
	/// Form element kinds passed as the type argument of AddFormElement.
	/// </summary>
	public const int TEXT_TYPE = 0;

	public const int BUTTON_TYPE = 1;

	public const int HIDDEN_TYPE = 2;

	public const int RADIO_TYPE = 3;

	public const int CHECKBOX_TYPE = 4;

	public const int PASSWORD_TYPE = 5;

	public const int SPACER_TYPE = 6;

	public const int TEXTAREA_TYPE = 7;

	public const int SELECT_TYPE = 8;

	public const int LISTBOX_TYPE = 9;

	public const int RADIO_OPTION_TYPE = 10;

	public const int RESET_TYPE = 12;

	public const int SIGNATURE_TYPE = 14;

	/// <summary>
	/// Border widths collected for this context; the constructors leave it null.
	/// </summary>
	public HashSet<float?> borders;

	/// <summary>
	/// Set to -1 by the page-number constructor; the other constructor leaves the default 0.
	/// </summary>
	public float borderToPrint;

	public string keywords;

	public string subject;

	public string authorName;

	public string documentTitle;

	public string description;

	protected internal HashMap<string, string> userMetadata;

	protected internal int initialPageNumber;

	protected internal bool generateForms;

	protected internal bool adjustPositionToLineWidth;

	public PageSize pageSize;

	public PageMargins pageMargin;

	protected internal float strokeWidth;

	/// <summary>
	/// Tri-state cache for SuppressBlankPages: -1 means not yet decided, 1 means suppress and 0
	/// means keep blank pages.
	/// </summary>
	protected internal int suppressBlankPages = -1;

	/// <summary>
	/// Page height truncated to an int by JavaCast.ToInt at construction; later page changes do not
	/// update it.
	/// </summary>
	public int targetPageHeight;

	/// <summary>
	/// Stack of saved clip, transform and paint triples; each entry is reapplied through
	/// GraphicsState.Apply.
	/// </summary>
	protected internal Stack<GraphicsState> gStates;

	/// <summary>
	/// Container for warning messages. Messages themselves should be added lazily
	/// to allow internationalization etc.
	/// </summary>
	public Vector<StatusMessage> statusMessages;

	private URL base_url;

	/// <summary>
	/// Link names recorded by RegisterLink with any leading '#' removed; created on first
	/// registration, so null means no link has been registered yet.
	/// </summary>
	protected internal HashSet<string> hrefs;

	/// <summary>
	/// Used for a context with no page number; pageTopY stays at its inherited default and
	/// borderToPrint at 0.
	/// </summary>
	public TargetRenderContext(PD4ML pd4ml, TargetRenderer targetRenderer, float containerWidth, float containerHeight, Constants.ErrorPolicy? policy, Vector<StatusMessage
		> statusMessages) : base(pd4ml, targetRenderer, containerWidth, containerHeight)
	{
		gStates = new Stack<GraphicsState>();
		this.statusMessages = statusMessages;
		adjustPositionToLineWidth = true;
		targetPageHeight = JavaCast.ToInt(containerHeight);
		errorPolicy = policy;
	}

	/// <summary>
	/// Used for a specific page: pageOffsetY becomes the page top that the page offset is measured
	/// from, and borderToPrint starts at -1.
	/// </summary>
	public TargetRenderContext(PD4ML pd4ml, TargetRenderer targetRenderer, float containerWidth, float containerHeight, int
		 pageNum, int pageOffsetY, Constants.ErrorPolicy? policy, Vector<StatusMessage> statusMessages) : base(pd4ml, targetRenderer,
		 containerWidth, containerHeight, pageNum)
	{
		gStates = new Stack<GraphicsState>();
		pageTopY = pageOffsetY;
		this.statusMessages = statusMessages;
		borderToPrint = -1f;
		adjustPositionToLineWidth = true;
		targetPageHeight = JavaCast.ToInt(containerHeight);
		errorPolicy = policy;
	}

	public virtual bool IsInUnitTestMode()
	{
		return false;
	}

		public virtual void MonitorProgressWith(ProgressMeter listener)
	{
		progressMeter = listener;
	}

	/// <summary>
	/// Moves page tracking to the next page: topY becomes the page top, bottomY both the break
	/// position and the page height, and the cached offset is cleared so the next
	/// RecalcAndGetAbsYOffset rebuilds it against the new top.
	/// </summary>
	public virtual void StartNewPage(int pageNum, PageSize newFormat, TargetRenderer renderer, float
		 scale, int topY, int bottomY, float headerHeight, float footerHeight, float footnotesHeight
		)
	{
		pageTopY = topY;
		pageBreakPosition = bottomY;
		pageHeight = bottomY;
		pageOffset = null;
		currentPageNum++;
	}

	/// <summary>
	/// Performs the same state change as StartNewPage, so a layout pass can advance page counters
	/// and offsets under a separate hook that subclasses can override differently.
	/// </summary>
	public virtual void SimulateNewPage(int pageNum, PageSize newFormat, TargetRenderer renderer, float
		 scale, int topY, int bottomY, float headerHeight, float footerHeight, float footnotesHeight
		)
	{
		pageTopY = topY;
		pageBreakPosition = bottomY;
		pageHeight = bottomY;
		pageOffset = null;
		currentPageNum++;
	}

	public virtual void StartHeader(bool firstPage)
	{
	}

	public virtual void EndHeader()
	{
	}

	public virtual void StartFooter(bool firstPage)
	{
	}

	public virtual void EndFooter()
	{
	}

	public virtual void AdjustPageScaleParams()
	{
	}

	public virtual void StartPageBackgroundMode()
	{
	}

	public virtual void StartWatermarkMode(float availableHeight)
	{
	}

	public virtual void StartPageMarkupMode(float availableHeight)
	{
	}

	public virtual void EndCurrentPaintMode()
	{
	}

	#region Page Breaks

	/// <summary>
	/// Builds the offset by seeding with (0, -pageTopY) and passing every entry of the inherited
	/// containerPositions list to Shift, in list order.
	/// </summary>
	private LayoutPoint RecalculatePageOffset()
	{
		LayoutPoint offset = new LayoutPoint(0, -pageTopY);
		for (int i = 0; i < containerPositions.Size(); i++)
		{
			LayoutPoint position = containerPositions.Get(i);
			offset.Shift(position);
		}
		return offset;
	}

	/// <summary>
	/// Shows the cached offset, or the uncached seed when none is stored; it never triggers a
	/// recalculation.
	/// </summary>
	public override string ToString()
	{
		return base.ToString() + " { offset=" + GetOffsetOnPage() + " }";
	}

	public override bool GenerateForms()
	{
		return generateForms;
	}

	public void SetGenerateForms(bool generateForms)
	{
		this.generateForms = generateForms;
	}

	public virtual bool IsAdjustPositionToLineWidth()
	{
		return adjustPositionToLineWidth;
	}

	public virtual void SetAdjustPositionToLineWidth(bool adjustPositionToLineWidth)
	{
		this.adjustPositionToLineWidth = adjustPositionToLineWidth;
	}

	#endregion

	#region Graphics

	public virtual Color GetColor()
	{
		return null;
	}

	public virtual void SetColor(Color color)
	{
	}

	public virtual void SetClip(double x, double y, double width, double height)
	{
	}

	public virtual void SetClip(Shape shape)
	{
	}

	public virtual void ResetClip()
	{
	}

	/// <summary>
	/// The base context keeps no transform, so this returns null; subclasses that track one
	/// override it.
	/// </summary>
	public override AffineTransform GetCurrentTransform()
	{
		return null;
	}

	public virtual void SetPaint(Color color)
	{
	}

	public virtual void SetStroke(Stroke stroke)
	{
	}

	public virtual float GetStrokeWidth()
	{
		return strokeWidth;
	}

	public virtual void SetDottedDashed(bool dotted, bool dashed)
	{
	}

	public virtual object GetRenderingHint(RenderingHints.Key key)
	{
		return null;
	}

	public virtual void SetRenderingHint(RenderingHints.Key key, object value)
	{
	}

	public virtual void DrawLine(double x1, double y1, double x2, double y2)
	{
	}

	public virtual void Draw(Shape path)
	{
	}

	public virtual void DrawRect(double x, double y, double width, double height)
	{
	}

	public virtual void DrawOval(float x, float y, float width, float height)
	{
	}

	public virtual void DrawCustomRect(double x, double y, double width, double height,
		 int[] r1, int[] r2, bool doubleBorder)
	{
	}

	public virtual void DrawCurvedLine(double x, double y, double width, double height,
		 int i, double correctionX, double correctionY, int[] r1, int[] r2, double bt,
		 double bb, bool doubleBorder)
	{
	}

	public virtual void FillRect(double x, double y, double w, double h)
	{
	}

	public virtual void FillRect(Gradient gradient, double x, double y, double w, double
		 h)
	{
	}

	public virtual void FillGradient(Shape shape, CssGradient gradient)
	{
	}

	public virtual void FillRect(CachedImage tile, double x, double y, double w, double
		 h, double shiftX, double shiftY, int id)
	{
	}

	public virtual void FillPolygon(int[] xpoints, int[] ypoints, int i)
	{
	}

	public virtual void FillCustomRec(double x, double y, double width, double height,
		 int[] r1, int[] r2)
	{
	}

	public virtual void ClipCustomRec(double x, double y, double width, double height,
		 int[] r1, int[] r2)
	{
	}

	public virtual void FillOval(float x, float y, float w, float h)
	{
	}

	#endregion

	#region Text

	public virtual void SetFont(CachedFontMetrics font)
	{
	}

	public virtual void DrawString(string str, int x, int y)
	{
	}

	public virtual void RtlMode(bool enable, bool paragraph)
	{
	}

	public virtual void DrawString(string str, float x, float y)
	{
	}

	/// <summary>
	/// The RTL flag is dropped and the plain overload is called, so a subclass that overrides only
	/// DrawString(string, float, float) still receives this text.
	/// </summary>
	public virtual void DrawString(string str, float x, float y, bool rtl)
	{
		DrawString(str, x, y);
	}

	/// <summary>
	/// Glyph data is ignored and the string is drawn as a whole at the given position.
	/// </summary>
	public virtual void DrawGlyphs(string str, int[] glyphs, int[] starts, int[] ends
		, float[] units, float x, float y)
	{
		DrawString(str, x, y);
	}

	/// <summary>
	/// Falls back to drawing the string itself; the glyph code is not used.
	/// </summary>
	public virtual void DrawGlyph(string str, int glyphCode, float x, float y)
	{
		DrawString(str, x, y);
	}

	#endregion

	#region Lines

	public virtual void AddDiagnostics(string text)
	{
	}

	#endregion

	#region Images

	public virtual void DrawImage(CachedImage img, double x, double y, double scaledWidth
		, double scaledHeight, int id, string title, string alt, string lang, string extras
		, bool taggedOutput)
	{
	}

	#endregion

	#region Links - Destinations - Bookmarks

	public virtual void AddBookmark(int level, string label, string destinationID, Renderer
		 originator)
	{
	}

	public virtual void AddDestination(float y, string destinationID)
	{
		// ntd
	}

	public virtual void AddAnnotation(BBox position, string description)
	{
	}

	public virtual void AddHyperlink(BBox position, string href, URL base_, string label)
	{
		// ntd
	}

	public virtual void AddJavaScriptAction(string type, string code)
	{
		// ntd
	}

	public virtual void EmbedAttachment(BBox position, CachedItem item, string name, string
		 description)
	{
		// ntd
	}

	public virtual void EmbedAttachment(string type, string conformance, string fileName
		, string description, string body)
	{
	}

	#endregion

	#region Watermarks

	/// <returns>a watermark ID or <c>NULL</c></returns>
	public virtual string StartWatermarkOutput(float x, float y, PageSize pageSize, float
		 scale, float opacity, float wmscale, float angle, bool print, bool screen)
	{
		return null;
	}

	public virtual void EndWatermarkOutput()
	{
	}

	public virtual void ApplyWatermarkToCurrentPage(string watermarkID, bool rotated
		, string alt)
	{
	}

	#endregion

	#region Forms

	public virtual void AddFormElement(RallaLix.Engine.Html.Doc.Elements.Element element, int type
		, BBox position, string value, string name, bool checked_, List<TargetRenderContext.Option
		> options, bool multiselect, bool readOnly, int size, int align, string formFont
		, float fontSize, string formFontCharRange, string title, string lang, string extras
		)
	{
	}

	#endregion

	#region Opacity

	public virtual void SetOpacity(float opacity)
	{
	}

	public virtual void ResetOpacity()
	{
	}

	#endregion

	#region Graphics state

	public class GraphicsState
	{
		public Shape clip;

		public AffineTransform transform;

		public Paint paint;

		public GraphicsState(Shape clip, AffineTransform transform, Paint paint)
		{
			this.clip = clip;
			this.transform = transform;
			this.paint = paint;
		}

		/// <summary>
		/// Applies only the parts that are set: a null transform, clip or paint leaves the graphics
		/// object's current value in place.
		/// </summary>
		public virtual void Apply(Graphics2D g)
		{
			if (transform != null)
			{
				g.SetTransform(transform);
			}
			if (clip != null)
			{
				g.SetClip(clip);
			}
			if (paint != null)
			{
				g.SetPaint(paint);
			}
		}
	}

	#endregion

	/// <summary>
	/// Null or empty names are ignored. One leading '#' is stripped, so "#top" and "top" are stored
	/// as the same entry "top", matching destination names without the hash.
	/// </summary>
	public virtual void RegisterLink(string name)
	{
		if (name == null || JString.Length(name) == 0)
		{
			return;
		}
		if (hrefs == null)
		{
			hrefs = new HashSet<string>();
		}
		if (JString.StartsWith(name, "#"))
		{
			name = JString.Substring(name, 1);
		}
		hrefs.Add(name);
	}

	public virtual bool LinkHasLocalDestination(string name)
	{
		return true;
	}

	public virtual void RegisterDestination(string name)
	{
	}

	/// <summary>
	/// Returns false when no link has been registered or the name is blank after trimming. The
	/// lookup itself uses the untrimmed name, so " top" does not match a stored "top".
	/// </summary>
	public virtual bool DestinationReferenced(string name)
	{
		if (hrefs == null || JString.Equals("", JString.Trim(name)))
		{
			return false;
		}
		return hrefs.Contains(name);
	}

	public virtual bool GenerateBookmarksFromHeadings()
	{
		return false;
	}

	public virtual bool GenerateBookmarksFromAnchors()
	{
		return false;
	}

	public virtual void SetAuthorName(string authorName)
	{
		this.authorName = authorName;
	}

	public virtual void SetDocumentTitle(string documentTitle)
	{
		this.documentTitle = documentTitle;
	}

	public virtual void SetDescription(string description)
	{
		this.description = description;
	}

	/// <summary>
	/// Builds a new map from the argument rather than keeping the caller's instance; null clears
	/// the custom records.
	/// </summary>
	public virtual void SetCustomMetadataRecords(HashMap<string, string> metadata)
	{
		userMetadata = metadata == null ? null : new HashMap<string, string>(metadata);
	}

	public virtual void SetInitialPageNumber(int initialPageNumber)
	{
		this.initialPageNumber = initialPageNumber;
	}

	public virtual void SetKeywords(string keywords)
	{
		this.keywords = keywords;
	}

	public virtual void SetSubject(string subject)
	{
		this.subject = subject;
	}

	public virtual void SetPageMarkupMode(bool pageMarkupMode)
	{
		this.pageMarkupMode = pageMarkupMode;
	}

	/// <summary>
	/// A negative Y offset on the page means the current box began above the current page top.
	/// </summary>
	public virtual bool StartsOnPreviousPage()
	{
		return GetYOffsetOnPage() < 0;
	}

	/// <summary>
	/// Rebuilds the offset only when none is cached, then adds pageTopY back to the -pageTopY seed,
	/// turning the page-relative Y into an absolute one.
	/// </summary>
	public virtual float RecalcAndGetAbsYOffset()
	{
		if (pageOffset == null)
		{
			pageOffset = RecalculatePageOffset();
		}
		return pageOffset.Y() + pageTopY;
	}

	/// <returns>The 1-based current page number</returns>
	public virtual int GetCurrentPageNumber()
	{
		if (pageBreaks == null)
		{
			return 1;
		}
		float yOffset = GetAbsYOffset();
		for (int i = 0; i < pageBreaks.Size(); i++)
		{
			int pageOffset = pageBreaks.Get(i).GetOffset();
			if (yOffset < pageOffset)
			{
				return i + 1;
			}
		}
		return pageBreaks.Size();
	}

	/// <summary>
	/// Does not compute anything: without a cached offset it returns the seed (0, -pageTopY), which
	/// ignores container positions until RecalcAndGetAbsYOffset or ForcePageOffsetRecalc runs.
	/// </summary>
	public override LayoutPoint GetOffsetOnPage()
	{
		if (pageOffset != null)
		{
			return pageOffset;
		}
		return new LayoutPoint(0, -pageTopY);
	}

	/// <summary>
	/// In page markup mode the cached offset is kept as is; otherwise it is dropped and rebuilt at
	/// once from the current container positions.
	/// </summary>
	public override void ForcePageOffsetRecalc()
	{
		if (IsByPageMarkup())
		{
			return;
		}
		pageOffset = null;
		RecalcAndGetAbsYOffset();
	}

	#region Paragraphs

	/// <returns>depth of current scope stack before a Continuation needs to be pushed on top.
	/// 	</returns>
	public virtual int GetInlineContinuationDepth()
	{
		return 0;
	}

	public virtual void EndInlineContinuationScope(int depthBeforePush)
	{
	}

	public virtual void SetPaddings(BoxWidths paddings)
	{
	}

	#endregion

	#region Rotation

	/// <summary>
	/// Only the first rotation saves the unrotated size, detected by both saved values being zero,
	/// so nested calls do not overwrite it. The new width is the old page height minus the markup
	/// area height the target renderer reports for the current offset (0 without a renderer). The
	/// page height is then set from the width left after SetNewPageSize, minus horizontalExtent.
	/// </summary>
	public override void Rotate()
	{
		rotated = true;
		reset = false;
		if (notRotetedPageWidth == 0 && notRotetedPageHeight == 0)
		{
			int maxPageNo = GetMaxPageNum();
			notRotetedPageWidth = pageWidth;
			notRotetedPageHeight = pageHeight;
			int currentOffset = JavaCast.ToInt(GetOffsetOnPage().Y() + GetYOffsetOnPage());
			int markupAreaHeight = targetRenderer == null ? 0 : targetRenderer.GetMarkupAreaHeight
				(this, EstimatePageNumber(currentOffset), maxPageNo, currentOffset, 0, JavaCast.ToInt
				(pageHeight));
			SetNewPageSize(pageHeight - markupAreaHeight, 0);
			pageHeight = pageWidth - horizontalExtent;
		}
	}

	/// <summary>
	/// Restores the saved size only when both saved values are positive, then zeroes them so the
	/// next Rotate records the size again.
	/// </summary>
	public override void Reset()
	{
		rotated = false;
		reset = true;
		if (notRotetedPageWidth > 0 && notRotetedPageHeight > 0)
		{
			SetNewPageSize(notRotetedPageWidth, notRotetedPageHeight);
			notRotetedPageWidth = 0;
			notRotetedPageHeight = 0;
		}
	}

	#endregion

	#region  CUP

	/// <summary>
	/// Acts only when no override is already saved. With pageWidth 800 and newWidth 400, zoom is 2,
	/// and the new height is half the current page height minus horizontalExtent. The new width is
	/// reduced by the renderer's markup area height.
	/// </summary>
	public override void SetNewWidth(int newWidth)
	{
		if (notOverriddenPageWidth == 0 && notOverriddenPageHeight == 0)
		{
			int maxPageNo = GetMaxPageNum();
			float zoom = pageWidth / newWidth;
			notOverriddenPageWidth = pageWidth;
			notOverriddenPageHeight = pageHeight;
			int currentOffset = JavaCast.ToInt(GetOffsetOnPage().Y() + GetYOffsetOnPage());
			int markupAreaHeight = targetRenderer == null ? 0 : targetRenderer.GetMarkupAreaHeight
				(this, EstimatePageNumber(currentOffset), maxPageNo, currentOffset, 0, JavaCast.ToInt
				(pageHeight));
			SetNewPageSize(newWidth - markupAreaHeight, pageHeight / zoom - horizontalExtent
				);
		}
	}

	/// <summary>
	/// Undoes SetNewWidth with the saved size and clears it so another override can be recorded.
	/// </summary>
	public override void ResetWidth()
	{
		if (notOverriddenPageWidth > 0 && notOverriddenPageHeight > 0)
		{
			SetNewPageSize(notOverriddenPageWidth, notOverriddenPageHeight);
			notOverriddenPageWidth = 0;
			notOverriddenPageHeight = 0;
		}
	}

	public virtual void StartArtifact(string title, float width, float height, string 
		lang, string extras)
	{
	}

	#endregion

	#region Structure

	public virtual void EndArtifact()
	{
	}

	public virtual void SetHtmlPageMargins(int l, int t, int r, int b)
	{
	}

	public virtual void StartTable(Color background, bool firstChild, float width, float
		 height, int leftMargin, int topMargin, int rightMargin, int bottomMargin, string
		 title, string lang, string extras)
	{
	}

	public virtual void StartTableSection(Context.StructTag? type, string title, float 
		width, float height, string lang, string extras)
	{
	}

	public virtual void StartRow(TableCellDescription[] cells, Color background, bool
		 keepTableTogether, bool keepRowTogether, bool headerRow, string title, float width
		, float height, string lang, string extras)
	{
	}

	public virtual void StartCell(Context.StructTag? type, bool skip, float lineHeight
		, string title, float width, float height, string lang, string extras)
	{
	}

	public virtual void StartCell(Context.StructTag? type, bool skip, float lineHeight
		, int indentLeft, string title, float width, float height, string lang, string
		 extras)
	{
	}

	public virtual void EndCell(bool skip)
	{
	}

	public virtual void EndRow()
	{
	}

	public virtual void EndTableSection()
	{
	}

	public virtual void EndTable()
	{
	}

	/// <summary>
	/// The base context always accepts the paragraph and reports true.
	/// </summary>
	public virtual bool StartParagraph(TableCellDescription cellDescs, CachedFontMetrics
		 font, bool rtl)
	{
		return true;
	}

	public virtual void StartParagraph(bool nomargin, int leftMargin, int topMargin, int
		 rightMargin, int bottomMargin, float lineHeight, Color bgColor, string title, float
		 width, float height, string lang, string extras, bool span)
	{
	}

	public virtual void StartGroup()
	{
	}

	/// <summary>
	/// Reports that no image node was created, which callers pass back to EndImage.
	/// </summary>
	public virtual bool StartImage(string title, float width, float height, string lang
		, string extras)
	{
		return false;
	}

	public virtual void EndImage(bool nodeCreated)
	{
	}

	public virtual void EndGroup()
	{
	}

	public virtual void EndParagraph()
	{
	}

	public virtual void SuspendParagraph()
	{
	}

	public virtual void FakeParagraph(bool nested)
	{
	}

	public virtual bool Spacer(int height)
	{
		return false;
	}

	public virtual void EndBlock()
	{
	}

	public virtual void StartFloat(bool left, string title, float width, float height
		, string lang, string extras)
	{
	}

	public virtual void EndFloat()
	{
	}

	public virtual void StartPre()
	{
	}

	public virtual void StartList(bool ordered, int type, int hash, int start, string
		 title, float width, float height, float paddingLeft, string lang, string extras
		)
	{
	}

	public virtual void StartList(bool ordered, int type, int hash, string title, float
		 width, float height, string lang, string extras)
	{
	}

	public virtual void StartListItem(int level, bool ordered, string num, int hash, 
		string title, float width, float height, Style.TextAlign? align, string lang, string
		 extras, bool lastItem)
	{
	}

	public virtual void EndListItem(Style.TextAlign? align, bool endsNestedList)
	{
	}

	public virtual void EndList(bool addSeparator)
	{
	}

	public virtual void StartText(string title, float width, float height, int id, string
		 lang, string extras)
	{
	}

	public virtual void EndText(int id)
	{
		// ntd
	}

	public virtual void StartHyperlink(string url, bool decorated, string title, float
		 width, float height, int id, string lang, string extras)
	{
	}

	public virtual void EndHyperlink(bool decorated, int id)
	{
	}

	public virtual void StartFormulaTag(int id, string alt, string lang, float width, 
		float height)
	{
	}

	public virtual void EndFormulaTag()
	{
	}

	public virtual void StartFigureTag(int id, string title, string alt, string lang
		, float width, float height)
	{
	}

	public virtual void EndFigureTag()
	{
		// ntd
	}

	public virtual void StartDestination(string name)
	{
	}

	public virtual void EndDestination(string name)
	{
	}

	public virtual void StartDecoration(int style)
	{
	}

	public virtual void EndDecoration(int style)
	{
	}

	public virtual void SetHAlignment(Style.TextAlign? align)
	{
	}

	public virtual void SetVAlignment(string align)
	{
	}

	public virtual void PageBreak()
	{
	}

	public virtual void LineBreak()
	{
	}

	public virtual void Enable()
	{
	}

	public virtual void Disable()
	{
	}

	public virtual void SetBodyBackground(Color c)
	{
	}

	public virtual Color GetBodyBackground()
	{
		return null;
	}

	public virtual void SetBackground(Color c)
	{
	}

	public virtual Color GetBackground()
	{
		return null;
	}

	public virtual void SetCellBackground(Color c)
	{
	}

	public virtual void Pass(int no)
	{
	}

	public virtual void DrawHorizontalRule(int height, int width, Style.TextAlign? align
		)
	{
	}

	public virtual void DrawHorizontalRule(int percentWidth, int width, int height, Style.TextAlign?
		 align, Color c, Color bg)
	{
	}

	public virtual URL GetBase()
	{
		return base_url;
	}

	public virtual void SetBase(URL base_)
	{
		this.base_url = base_;
	}

	public virtual void RunHandler(LayoutRect pos, CustomTag handler, float width, float
		 height)
	{
		// ntd
	}

	#endregion

	/// <summary>
	/// Resolves href against the stored base URL, then treats the result as internal when it starts
	/// with '#'.
	/// </summary>
	public virtual bool IsInternalLink(string href)
	{
		return JString.StartsWith(LinkTarget.Resolve(base_url, href), "#");
	}

	/// <summary>
	/// Decided once on the first call and cached: blank pages are suppressed unless the document's
	/// ToolId runtime property equals "HTMLDoc", ignoring case. Later calls do not read the
	/// document again, even for a different one.
	/// </summary>
	public virtual bool SuppressBlankPages(Document doc)
	{
		if (suppressBlankPages < 0)
		{
			if (!JString.EqualsIgnoreCase("HTMLDoc", doc.GetRuntimeProperty(Constants.ToolId)))
			{
				suppressBlankPages = 1;
			}
			else
			{
				suppressBlankPages = 0;
			}
		}
		return suppressBlankPages > 0;
	}

	public virtual void ApplyTableInfo(TableCellDescription[] cellDescs)
	{
	}

	public virtual void WriteDots()
	{
	}

	#region Nested helper classes

	/// <summary>
	/// A type to decouple actual form elements and the existing rendering code.
	/// </summary>
	public class Option
	{
		internal string text;

		internal string value_;

		internal bool selected;

		internal bool valueIsText;

		/// <summary>
		/// A null text becomes "". A null value makes the value follow the text, taken from the
		/// text argument as passed: Option("Red", null, false) has value "Red", while Option(null,
		/// null, false) has text "" and value null.
		/// </summary>
		public Option(string text, string value, bool selected)
		{
			this.text = text;
			value_ = value;
			this.selected = selected;
			if (text == null)
			{
				this.text = "";
			}
			if (value == null)
			{
				valueIsText = true;
				value_ = text;
			}
		}

		/// <summary>
		/// Joins lines with '\n': starting from "Red", appending "Blue" gives "Red\nBlue". When the
		/// value follows the text, it is updated too. The null branch is reached only after
		/// SetText(null).
		/// </summary>
		public virtual void AppendText(string line)
		{
			if (text == null)
			{
				text = line;
			}
			else
			{
				text = text + "\n" + line;
			}
			if (valueIsText)
			{
				value_ = text;
			}
		}

		/// <summary>
		/// Returns the text of this option.
		/// Note: if the value of the option was not explicitly specified,
		/// then the value returned also is the string returned here.
		/// </summary>
		/// <returns> The text of this option. </returns>
		public virtual string GetText()
		{
			return text;
		}

		/// <summary>
		/// Changes only the text; a value that follows the text is not updated until the next
		/// AppendText.
		/// </summary>
		public virtual void SetText(string text)
		{
			this.text = text;
		}

		public virtual string GetValue()
		{
			return value_;
		}

		/// <summary>
		/// Does not clear the follow-text flag, so a later AppendText replaces this value with the
		/// text.
		/// </summary>
		public virtual void SetValue(string value)
		{
			value_ = value;
		}

		public virtual bool IsSelected()
		{
			return selected;
		}

		public override string ToString()
		{
			return text;
		}
	}

	#endregion
}
