/*
 * Lays out and draws an HTML select control as one inline box with no child renderers. GetMinWidth
 * measures every option, including those inside an optgroup, with the element's font. It also
 * records the option texts and the selected index, and caches the resulting width. Layout2 calls
 * it to size the box from that width and from the line height times the size attribute. Render
 * then either paints a static picture (clipped option text plus a drawn scrollbar strip with
 * chevrons) or, when the target generates forms, registers an interactive field listing the
 * options. Render and Dump read optionTexts and selectedIndex, so a layout pass must run first;
 * the width cache and lastRelayoutBase let repeated layouts at the same container width return
 * early.
 */
using RallaLix.Awt;
using RallaLix.Engine.Html.Doc.Css;
using RallaLix.Engine.Css;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Parser;
using RallaLix.Engine.Pdf.Encryption;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Doc.Render
{

	/// <summary>
	/// Renderer for a <b>select</b> element.
	/// </summary>
	public sealed class SelectRenderer : BoxRenderer, InlineItem
	{
		 /// <summary>
		 /// Horizontal position within the row, set through SetX; Render enters it as the outer
		 /// container offset and GetX returns it.
		 /// </summary>
		 private float xPosition;
		 /// <summary>
		 /// Width of the drawn scrollbar strip: zero when scrollbar width or scrollbar color is
		 /// none, else the select's line height truncated to int. It is also subtracted when
		 /// right-aligning RTL text.
		 /// </summary>
		 private int scrollbarThickness;
		 /// <summary>
		 /// Index into optionTexts of the option shown in a single-row box, or the starting row in
		 /// a list box; GetMinWidth leaves it at 0 or above.
		 /// </summary>
		 private int selectedIndex;
		 /// <summary>
		 /// Display strings for all options in document order, with optgroup children flattened in;
		 /// after GetMinWidth it is never empty, because a lone space is added when there are no
		 /// options.
		 /// </summary>
		 private Vector<string> optionTexts;
		 /// <summary>
		 /// Number of rows from the size attribute, at least 1; a value of 1 selects the dropdown
		 /// drawing and anything larger selects the list drawing.
		 /// </summary>
		 private int visibleRows;
		 /// <summary>
		 /// Copied from the context in Layout2 before GetMinWidth runs, so a min-width call made
		 /// before any layout measures with false.
		 /// </summary>
		 private bool usesAwt;
		 /// <summary>
		 /// Cached result of GetMinWidth; a negative value means not yet computed. Once it is set,
		 /// later calls return it unchanged and skip rebuilding optionTexts and selectedIndex.
		 /// </summary>
		 private int cachedMinWidth;
		 /// <summary>
		 /// Container width of the last full layout; Layout2 skips work when the width repeats.
		 /// ForgetLastLayout and the MinWidth phase set it back to the constructor's value.
		 /// </summary>
		 public float lastRelayoutBase;
		 /// <summary>
		 /// Initializes a new renderer for an <b>select</b> element.
		 /// </summary>
		 /// <param name="element">the select element</param>
		 public SelectRenderer(Element element) : base(element)
		 {
			  // Both start negative: cachedMinWidth then fails the >= 0 cache check, and
			  // lastRelayoutBase holds the same value ForgetLastLayout restores.
			  cachedMinWidth = -32768;
			  lastRelayoutBase = -163840f;
		 }

		 public override int GetOuterMinWidth(float base_)
		 {
			  // For example, a content minimum of 120 and an extent of 10 give 130.
			  return GetMinWidth(base_) + HorizontalExtent();
		 }

		 public override int GetMinWidth(float @base)
		 {
			  if (cachedMinWidth >= 0)
			  {
					return cachedMinWidth;
			  }

			  int minWidth = 0;

			  // Only a fixed min-width counts; auto, percentage and calculated values leave the
			  // floor at 0.
			  Length mw = GetMinWidthObj();
			  if (!mw.IsAuto() && !mw.IsPercentOrCalculated())
			  {
					minWidth = mw.ComputeIntValue(@base, element);
			  }

			  // A floating select with an explicit width also uses that width as a floor.
			  if (IsFloating())
			  {
					Length w = GetWidthObj();
					if (!w.IsAuto())
					{
						 minWidth = JMath.Max(minWidth, w.ComputeIntValue(@base, element));
					}
			  }

			  // Per-measurement state is rebuilt here, and the text list built below is what
			  // Render and Dump draw.
			  selectedIndex = -1;
			  optionTexts = new Vector<string>();
			  float width = 0;
			  float firstOptionWidth = -1;
			  float firstSelectedOptionWidth = -1;
			  SelectElement select = (SelectElement) element;
			  bool multiselect = select.AllowsMultiselect();

			  List<Element> options = select.GetChildren();
			  int offset = 0;

			  if (options != null)
			  {
					// Options inside an optgroup share one index sequence with top-level options,
					// so offset counts both kinds.
					foreach (Element option in options)
					{
						 if (option.GetTag() == HtmlConstants.OPTGROUP)
						 {
							  List<Element> optionGroup = option.GetChildren();
							  if (optionGroup != null)
							  {
									foreach (Element el in optionGroup)
									{
										 if (el.GetTag() == HtmlConstants.OPTION)
										 {
											  // Grouped options are stored and measured with a
											  // leading space, so they come out one space wider
											  // than an equal top-level option.
											  string content = " " + el.GetContent();
											  float contentWidth = element.GetFontMetrics().GetStringWidth(content, usesAwt);
											  width = JMath.Max(width, contentWidth);
											  if (firstOptionWidth < 0)
											  {
													firstOptionWidth = contentWidth;
											  }
											  if (el.Style().GetAttributeValue(CssConstants.SELECTED, null) != null)
											  {
													// With single selection each selected option
													// overwrites selectedIndex, so the last one wins;
													// with multiselect only the first is kept.
													// firstSelectedOptionWidth keeps the first selected
													// option's width in both cases.
													if (!multiselect || selectedIndex < 0)
													{
														 selectedIndex = offset;
														 if (firstSelectedOptionWidth < 0)
														 {
															  firstSelectedOptionWidth = contentWidth;
														 }
													}
											  }
											  optionTexts.Add(content);
											  ++offset;
										 }
									}
							  }
						 }
						 else if (option.GetTag() == HtmlConstants.OPTION)
						 {
							  string content = option.GetContent();
							  float contentWidth = element.GetFontMetrics().GetStringWidth(content, usesAwt);
							  width = JMath.Max(width, contentWidth);
							  if (firstOptionWidth < 0)
							  {
									firstOptionWidth = contentWidth;
							  }
							  // Same selection rule as for grouped options.
							  if (option.Style().GetAttributeValue(CssConstants.SELECTED, null) != null)
							  {
									if (!multiselect || selectedIndex < 0)
									{
										 selectedIndex = offset;
										 if (firstSelectedOptionWidth < 0)
										 {
											  firstSelectedOptionWidth = contentWidth;
										 }
									}
							  }
							  optionTexts.Add(content);
							  ++offset;
						 }
					}
			  }

			  // An empty select still gets one blank entry, so Render's lookup at selectedIndex 0
			  // succeeds.
			  if (offset == 0)
			  {
					optionTexts.Add(" ");
			  }
			  if (selectedIndex < 0)
			  {
					selectedIndex = 0;
			  }
			  // A flexible item with auto width is sized by the selected option rather than the
			  // widest one. It falls back to the first option when none is selected, and to 0 when
			  // there are no options.
			  if (IsFlexibleItem() && GetWidthObj().IsAuto())
			  {
					if (firstSelectedOptionWidth < 0)
					{
						 firstSelectedOptionWidth = JMath.Max(0f, firstOptionWidth);
					}
					width = firstSelectedOptionWidth;
			  }

			  // Same rule as scrollbarThickness in Layout2, read here from the style directly.
			  var scrollbarWidth = select.Style().GetAttribute(CssConstants.SCROLLBAR_WIDTH) == CSSName.NONE || select.Style().GetAttribute(CSSName.SCROLLBAR_COLOR) == CSSName.NONE ? 0 : JavaCast.ToInt(select.GetLineHeight());

			  // Rounds the text width to the nearest integer, takes the larger of that and the
			  // floor, then adds the scrollbar and VerticalBorderAndPaddingExtent. Example: widest
			  // option 57.4, min-width 40, line height 18 and extent 6 give max(57, 40) + 18 + 6 =
			  // 81.
			  cachedMinWidth = JMath.Max(JavaCast.ToInt(width + .5F), minWidth) + scrollbarWidth + VerticalBorderAndPaddingExtent();

			  return cachedMinWidth;
		 }

		 /// <summary>
		 /// Lays out again in the Stretch phase inside a fresh context built from the current one's
		 /// pd4ml and the document's user-space height, with base_ as the container width. The
		 /// finally block restores the original context and copies page-break data between the
		 /// contexts, even if layout throws.
		 /// </summary>
		 public override void ReLayout(float base_)
		 {
			  float userHeight = element.GetDocument().GetUserSpaceHeight();
			  Context ctx = GetContext();
			  Context newContext = new Context(ctx.pd4ml, null, 32767f, userHeight, true);
			  GetElement().GetDocument().SetContext(newContext);
			  newContext.SetNewContainerWidth(base_);
			  try
			  {
					this.Layout(Renderer.ReflowPhase.Stretch);
			  }
			  finally
			  {
					newContext.ResetNewContainerWidth();
					CopyPageBreaks(ctx, newContext);
					GetElement().GetDocument().SetContext(ctx);
			  }
		 }

		 public override RStatus Layout(Renderer.ReflowPhase? phase)
		 {
			  // applyCyclicPercentBase is on only while Layout2 runs and is cleared in finally,
			  // even when layout throws.
			  applyCyclicPercentBase = true;
			  try
			  {
					return this.Layout2(phase);
			  }
			  finally
			  {
					applyCyclicPercentBase = false;
			  }
		 }

		 protected internal override void ForgetLastLayout()
		 {
			  // The next Layout2 then does a full layout even at an unchanged container width.
			  lastRelayoutBase = -163840f;
		 }

		 private RStatus Layout2(Renderer.ReflowPhase? phase)
		 {
			  Context ctx = GetContext();
			  // The width is truncated before comparison, so 300.2 and 300.7 both count as 300.
			  float availWidth = JavaCast.ToInt(ctx.GetContainerWidth());

			  // The Special, ApplyComputed and AlignPercentual phases always lay out; other phases
			  // return early when the width matches the last full layout.
			  if (availWidth == lastRelayoutBase && phase.GetValueOrDefault() != Renderer.ReflowPhase.Special && phase.GetValueOrDefault() != Renderer.ReflowPhase.ApplyComputed && phase.GetValueOrDefault() != Renderer.ReflowPhase.AlignPercentual)
			  {
					return RStatus.OK;
			  }

			  // A MinWidth pass is not remembered, so the real layout that follows at the same
			  // width is not skipped.
			  if (phase != Renderer.ReflowPhase.MinWidth)
			  {
					lastRelayoutBase = availWidth;
			  }
			  else
			  {
					lastRelayoutBase = -163840f;
			  }

			  // Must be set before GetMinWidth so option texts are measured with the matching
			  // metrics.
			  usesAwt = ctx.UsesAwt();

			  SelectElement select = (SelectElement) element;
			  bool noScrollbar = select.Style().GetAttribute(CssConstants.SCROLLBAR_WIDTH) == CSSName.NONE || select.Style().GetAttribute(CSSName.SCROLLBAR_COLOR) == CSSName.NONE;
			  scrollbarThickness = noScrollbar ? 0 : JavaCast.ToInt(select.GetLineHeight());

			  // A missing size attribute, or a size below 1, yields one row.
			  visibleRows = JMath.Max(1, select.Style().GetIntAttributeValue(CssConstants.SIZE, 1));

			  availableWidth = JavaCast.ToInt(ctx.GetContainerWidth());
			  // After the first computation the cached width is returned, so later changes in
			  // available width do not change it.
			  float newWidth = GetMinWidth(availableWidth);

			  // One line per visible row: a line height of 18 with size 4 gives 72.
			  float availHeight = element.GetLineHeight() * visibleRows;

			  RStatus retVal = AdjustBoxSizes(ctx, newWidth, availHeight, true);

			  offset = new LayoutPoint(HorizontalOffset(), VerticalOffset());

			  CheckForPageBreaks(ctx);

			  return retVal;
		 }

		 public override RStatus Render()
		 {
			  if (element == null)
			  {
					return RStatus.OK;
			  }

			  TargetRenderContext context = (TargetRenderContext) GetContext();
			  SelectElement select = (SelectElement) element;

			  LayoutPoint captionPos = new LayoutPoint(xPosition, 0);
			  // Two nested containers are entered (xPosition, then offset) and both are exited at
			  // the end, so the coordinates below are relative to the content box.
			  context.EnterContainer(captionPos);
			  context.EnterContainer(offset);

			  bool resetTransform = ApplyTransform(context);
			  LayoutPoint contentPos = context.GetOffsetOnPage();
			  bool multiselect = select.AllowsMultiselect();
			  float lineHeight = select.GetLineHeight();

			  Color origColor = context.GetColor();
			  Color foreground = element.Style().GetColorAttributeValue(CSSName.COLOR, null);

			  context.RtlMode(GetElement().HasRtlContent(), false);
			  // RTF output wraps the control between the REQUIRED_GAP and REQUIRED_CLOSE strings
			  // drawn at xPosition.
			  if (context.IsRtf())
			  {
					context.SetFont(element.GetFontMetrics());
					context.SetColor(foreground);
					context.DrawString(HtmlConstants.REQUIRED_GAP, xPosition, 0);
			  }
			  FillBackground(context);
			  if (!context.GenerateForms())
			  {
					context.PushGContext();

					// Clips to the padding box so long text and partly scrolled rows are cut off;
					// PopGContext later removes the clip.
					context.SetClip(JavaCast.ToInt(contentPos.X()) - PaddingLeft(), JavaCast.ToInt(contentPos.Y()) - PaddingTop(), JavaCast.ToInt(contentWidth) + PaddingLeft() + PaddingRight(), height + PaddingTop() + PaddingBottom());

					if (foreground != null)
					{
						 context.SetColor(foreground);
					}
					int baseline = JavaCast.ToInt(select.GetFontMetrics().GetBaseline(context.UsesAwt()));

					context.SetFont(element.GetFontMetrics());
					bool contentRTL = false;
					// If any option text is in an RTL script, every drawn row is right-aligned.
					for (int i = 0; i < optionTexts.Size(); i++)
					{
						 if (select.GetOption(i) != null && FontCache.IsRtlScript(optionTexts.Get(i)))
						 {
							  contentRTL = true;
							  break;
						 }
					}

					if (visibleRows == 1)
					{
						 string c = optionTexts.Get(selectedIndex);

						 c = ProcessRtl(c);

						 // Centres one line vertically: a height of 24 and a line height of 18
						 // give (24 - 18 - 1) / 2 = 2, added to the font baseline.
						 baseline = (height - JavaCast.ToInt(@select.GetLineHeight() + 0.5F) - 1) / 2 + baseline;
						 float add = 0;
						 // Narrower text is shifted so that it ends at contentWidth minus the
						 // scrollbar strip.
						 if (contentRTL)
						 {
							  float strw = element.GetFontMetrics().GetStringWidth(c, context.UsesAwt());
							  if (strw < contentWidth)
							  {
									add += contentWidth - strw - scrollbarThickness;
							  }
						 }
						 context.DrawString(c, JavaCast.ToInt(contentPos.X() + add), JavaCast.ToInt(contentPos.Y() + baseline));
					}
					else
					{
						 // The list starts at the selected option. If the options from there on do
						 // not fill the height, it steps back by the rows that fit in the gap plus
						 // one, and raises y by the partial-row remainder. Example: 10 options,
						 // selected 8, line height 20, height 80 give itemsSize 40 and availItems
						 // 2, so first becomes 5 and rows 7.
						 int y = 0;
						 int first = selectedIndex;
						 int rows = visibleRows;
						 int itemsSize = JavaCast.ToInt((optionTexts.Size() - selectedIndex) * lineHeight);
						 if (itemsSize < height)
						 {
							  int availItems = JavaCast.ToInt((height - itemsSize) / lineHeight);
							  int mod = (height - itemsSize) % JavaCast.ToInt(lineHeight);
							  if (mod > 0)
							  {
									y = JavaCast.ToInt(y - (lineHeight - mod));
							  }
							  first -= availItems + 1;
							  rows += availItems + 1;
							  first = JMath.Max(0, first);
						 }
						 // A box taller than its rows draws every remaining option and leaves
						 // trimming to the clip.
						 if (visibleRows * lineHeight < height)
						 {
							  rows = 32767;
						 }
						 for (int row = 0; row < rows && first + row < optionTexts.Size(); ++row)
						 {
							  OptionElement opt = select.GetOption(first + row);
							  if (opt != null)
							  {
									// Highlighting applies to every option in a multiselect and
									// only to the selected one otherwise, using the option's own
									// background and color when they are set.
									if (multiselect || selectedIndex == first + row)
									{
										 Color background = opt.Style().GetColorAttributeValue(CSSName.BACKGROUND_COLOR, null);
										 if (background != null)
										 {
											  context.SetColor(background);
											  context.FillRect(JavaCast.ToInt(contentPos.X() - PaddingLeft()), JavaCast.ToInt(contentPos.Y()) + y, JavaCast.ToInt(contentWidth) - scrollbarThickness + PaddingLeft() + PaddingRight(), JavaCast.ToInt(lineHeight));
										 }

										 Color optForeground = opt.Style().GetColorAttributeValue(CSSName.COLOR, null);
										 if (optForeground != null)
										 {
											  context.SetColor(optForeground);
										 }
									}

									string c = optionTexts.Get(first + row);

									c = ProcessRtl(c);

									float add = 0;
									if (contentRTL)
									{
										 float strw = element.GetFontMetrics().GetStringWidth(c, context.UsesAwt());
										 if (strw < contentWidth)
										 {
											  add += contentWidth - strw - scrollbarThickness;
										 }
									}
									context.DrawString(c, JavaCast.ToInt(contentPos.X() + add), JavaCast.ToInt(contentPos.Y()) + baseline + y);
									y = JavaCast.ToInt(y + lineHeight);
									// Restores the select's foreground, or the original color, so
									// one option's color does not carry over to the next row.
									if (foreground != null)
									{
										 context.SetColor(foreground);
									}
									else
									{
										 context.SetColor(origColor);
									}
							  }
						 }
					}
					// The transform is undone before the graphics state is popped and applied
					// again afterwards, so the scrollbar uses the same transform but lies outside
					// the clip.
					if (resetTransform)
					{
						 ResetTransform(context);
					}
					context.PopGContext();
					resetTransform = ApplyTransform(context);
					if (scrollbarThickness > 0)
					{
						 Color scrollbar = element.Style().GetColorAttributeValue(CSSName.SCROLLBAR_COLOR, new Color(scrollbarHighlightColor));
						 Color scrollbarArrow = element.Style().GetColorAttributeValue(CssConstants.SCROLLBAR_ARROW_COLOR, new Color(scrollbarArrowColor));
						 // The margin is a quarter of the line height but at least 2. The arrow
						 // size is the line height less both margins, rounded down to an even
						 // number: a line height of 18 gives margin 4 and size 10.
						 int arrowMargin = JMath.Max(2, JavaCast.ToInt(lineHeight) / 4);

						 int x = JavaCast.ToInt(contentPos.X());
						 int scrollbX = JavaCast.ToInt(contentWidth) + PaddingRight() - scrollbarThickness;
						 int scrollbY = JavaCast.ToInt(contentPos.Y()) - PaddingTop();

						 context.SetColor(scrollbar);
						 // The strip sits at the right edge of the padding box and spans its full
						 // height.
						 context.FillRect(x + scrollbX, scrollbY, scrollbarThickness, height + PaddingTop() + PaddingBottom());

						 // The previous anti-aliasing hint is saved and restored after the
						 // chevrons are drawn.
						 object antiAliasing = context.GetRenderingHint(RenderingHints.KEY_ANTIALIASING);

						 context.SetRenderingHint(RenderingHints.KEY_ANTIALIASING, RenderingHints.VALUE_ANTIALIAS_ON);

						 context.SetColor(scrollbarArrow);
						 context.SetPaint(scrollbarArrow);
						 context.SetStroke(new BasicStroke(lineHeight / 12));

						 if (visibleRows == 1)
						 {
							  int scrollY = height / 4 + VerticalOffset();

							  scrollbX += arrowMargin;
							  int arrowsize = JavaCast.ToInt(lineHeight);
							  arrowsize -= arrowMargin * 2;
							  arrowsize >>= 1;
							  arrowsize <<= 1;
							  int[] xp = new int[] {scrollbX, arrowsize / 2 + scrollbX, arrowsize + scrollbX};
							  // One chevron sits a quarter of the way down; IsChecked flips it
							  // vertically by moving the half-size offset from the middle vertex
							  // to the end vertices.
							  int[] yp = !select.IsChecked() ? new int[] {scrollY, arrowsize / 2 + scrollY, scrollY} : new int[] {arrowsize / 2 + scrollY, scrollY, arrowsize / 2 + scrollY};
							  GeneralPath upArrow = new GeneralPath(Path2D.WIND_EVEN_ODD, xp.Length);
							  upArrow.MoveTo(x + xp[0], scrollbY + yp[0]);
							  for (int i = 1; i < xp.Length; i++)
							  {
									upArrow.LineTo(x + xp[i], scrollbY + yp[i]);
							  }
							  context.Draw(upArrow);
						 }
						 else
						 {
							  // The list form draws one chevron near the top with its middle
							  // vertex raised and one near the bottom with its middle vertex
							  // lowered.
							  scrollbX += arrowMargin;
							  int arrowsize = JavaCast.ToInt(lineHeight);
							  arrowsize -= arrowMargin * 2;
							  arrowsize >>= 1;
							  arrowsize <<= 1;
							  int scrollY = arrowMargin + VerticalOffset();
							  int[] xp = new int[] {scrollbX, arrowsize / 2 + scrollbX, arrowsize + scrollbX};
							  int[] yp = new int[] {arrowsize / 2 + scrollY, scrollY, arrowsize / 2 + scrollY};
							  GeneralPath upArrow = new GeneralPath(Path2D.WIND_EVEN_ODD, xp.Length);
							  upArrow.MoveTo(x + xp[0], scrollbY + yp[0]);
							  for (int i = 1; i < xp.Length; i++)
							  {
									upArrow.LineTo(x + xp[i], scrollbY + yp[i]);
							  }
							  context.Draw(upArrow);

							  scrollY = height - arrowsize - 1;
							  yp = new int[] {scrollY, arrowsize / 2 + scrollY, scrollY};
							  GeneralPath downArrow = new GeneralPath(Path2D.WIND_EVEN_ODD, xp.Length);
							  downArrow.MoveTo(x + xp[0], scrollbY + yp[0]);
							  for (int i = 1; i < xp.Length; i++)
							  {
									downArrow.LineTo(x + xp[i], scrollbY + yp[i]);
							  }
							  context.Draw(downArrow);
						 }
						 context.SetRenderingHint(RenderingHints.KEY_ANTIALIASING, antiAliasing);
					}
			  }
			  else
			  {
					// The form-field font name is only tested for presence, while the select's own
					// font-style value is passed along as a string.
					CSSName formFontNameCss = element.Style().GetOwnAttribute(CSSName.PD4ML_FORM_FIELD_FONT_NAME);
					CSSName formFontStyleCss = element.Style().GetOwnAttribute(CSSName.FONT_STYLE);

					// The field bounds are the padding box in page coordinates.
					BBox checkboxRealBounds = new BBox(contentPos.X() - PaddingLeft(), contentPos.Y() - PaddingTop(), contentWidth + PaddingLeft() + PaddingRight(), height + PaddingTop() + PaddingBottom());

					int contentDirection = 0;
					List<TargetRenderContext.Option> options = new ArrayList<TargetRenderContext.Option>();
					// Each option passes its word-order-processed text, its own font-family if
					// set, and its selected state; any RTL option text sets contentDirection to 2.
					for (int i = 0; i < optionTexts.Size(); i++)
					{
						 OptionElement optionNode = select.GetOption(i);
						 if (optionNode != null)
						 {
							  CSSName optionFontStyleCss = optionNode.Style().GetOwnAttribute(CSSName.FONT_FAMILY);
							  options.Add(new TargetRenderContext.Option(BoxBaseRenderer.ProcessRtlWordOrder(optionTexts.Get(i)), optionFontStyleCss == null ? null : BoxBaseRenderer.ProcessRtlWordOrder(optionFontStyleCss.ToString()), optionNode.IsSelected()));
							  if (FontCache.IsRtlScript(optionTexts.Get(i)))
							  {
									contentDirection = 2;
							  }
						 }
					}
					bool disabled = element.Style().GetAttribute(CssConstants.DISABLED) != null;
					try
					{
						 // A multi-row box and a single-row box register different field-kind
						 // codes; the document's form font, the font size and the character range
						 // go along.
						 context.AddFormElement(element, visibleRows > 1 ? 8 : 9, checkboxRealBounds, null, formFontStyleCss != null ? formFontStyleCss.ToString() : null, false, options, disabled, formFontNameCss != null, visibleRows, contentDirection, element.GetDocument().GetFormFont(), element.GetFontSize(), element.GetDocument().GetFormFontCharRange(), GetTitle(context), GetLang(), null);
					}
					catch (CryptographyException ce)
					{
						 // The exception is printed and rendering continues, so borders are still
						 // drawn.
						 JThrowable.PrintStackTrace(ce);
					}
			  }

			  if (context.IsRtf())
			  {
					context.DrawString(HtmlConstants.REQUIRED_CLOSE, xPosition, 0);
			  }

			  // Resets the stroke, which the chevrons set to a fraction of the line height, before
			  // drawing borders.
			  context.SetStroke(new BasicStroke(1));
			  // now the border
			  DrawBorders(context);
			  context.SetColor(origColor);

			  if (resetTransform)
			  {
					ResetTransform(context);
			  }
			  context.ExitContainer();
			  context.ExitContainer();

			  return RStatus.OK;
		 }

		 public override float GetX()
		 {
			  return xPosition;
		 }

		 public int GetBaseline(Context context)
		 {
			  // Reports the vertical offset plus the box height, so the box bottom serves as the
			  // baseline; Dump subtracts it from the row baseline.
			  return VerticalOffset() + GetHeight();
		 }

		 public override float GetWidth()
		 {
			  return contentWidth;
		 }

		 public override float GetOuterWidth()
		 {
			  return outerWidth;
		 }

		 public override Renderer AddChild(Renderer renderer)
		 {
			  // Options are drawn from optionTexts, so no child renderers are accepted or counted.
			  return null;
		 }

		 public override int GetChildrenNumber()
		 {
			  return 0;
		 }

		 public override StringBuilder Dump(int mode, int indent)
		 {
			  // Mode above 4 adds position and size, with y taken from the assigned row's
			  // baseline, which needs AssignToRow to have run.
			  StringBuilder s = GetIndent(indent);
			  if (element == null)
			  {
					return (new StringBuilder(s.ToString())).Append("select##");
			  }

			  SelectElement select = (SelectElement) element;
			  float lineHeight = select.GetLineHeight();
			  bool multiselect = select.AllowsMultiselect();
			  StringBuilder buf = new StringBuilder(s.ToString());
			  buf.Append("<").Append(element.GetTag());
			  if (mode > 4)
			  {
					buf.Append(" x=\"").Append(offset.X() + xPosition).Append("\" y=\"").Append(offset.Y() + row.baseline - GetBaseline(null)).Append("\" width=\"").Append(JavaCast.ToInt(contentWidth)).Append("\" height=\"").Append(height).Append("\">");
			  }
			  else
			  {
					buf.Append(" />");
			  }
			  int baseline = JavaCast.ToInt(select.GetFontMetrics().GetBaseline(true));
			  if (visibleRows == 1)
			  {
					string c = optionTexts.Get(selectedIndex);

					baseline = (height - baseline) / 2 + baseline;
					// The single-row entry puts the selected option text in the x attribute and
					// xPosition in y.
					buf.Append(s).Append("<text x=\"").Append(c).Append("\" y=\"").Append(xPosition).Append("\" />");
			  }
			  else
			  {
					// Uses the same step-back rule as Render, so the listed rows and offsets match
					// what is drawn; selected="true" marks rows that would get a background fill.
					int y = 0;
					int first = selectedIndex;
					int rows = visibleRows;
					int itemsSize = JavaCast.ToInt((optionTexts.Size() - selectedIndex) * lineHeight);
					if (itemsSize < height)
					{
						 int availItems = JavaCast.ToInt((height - itemsSize) / lineHeight);
						 int mod = (height - itemsSize) % JavaCast.ToInt(lineHeight);
						 if (mod > 0)
						 {
							  y = JavaCast.ToInt(y - (lineHeight - mod));
						 }
						 first -= availItems + 1;
						 rows += availItems + 1;
						 first = JMath.Max(0, first);
					}
					if (visibleRows * lineHeight < height)
					{
						 rows = 32767;
					}
					for (int row = 0; row < rows && first + row < optionTexts.Size(); ++row)
					{
						 OptionElement opt = select.GetOption(first + row);
						 if (opt != null)
						 {
							  string c = optionTexts.Get(first + row);
							  buf.Append(s).Append("<text x=\"").Append(c).Append("\" y=\"").Append(xPosition).Append("\" offset=\"").Append(y);
							  y = JavaCast.ToInt(y + lineHeight);
							  if (multiselect || selectedIndex == first + row)
							  {
									if (opt.Style().GetColorAttributeValue(CSSName.BACKGROUND_COLOR, null) != null)
									{
										 buf.Append(" selected=\"true\"");
									}
							  }
							  buf.Append(" />");
						 }
					}
			  }

			  return buf;
		 }

		 public void SetX(float x)
		 {
			  this.xPosition = x;
		 }

		 public void AssignToRow(RowRenderer row)
		 {
			  // Dump reads this row's baseline for the vertical position.
			  this.row = row;
		 }

		 public char GetFirstContentChar()
		 {
			  return ' ';
		 }
	}

}
