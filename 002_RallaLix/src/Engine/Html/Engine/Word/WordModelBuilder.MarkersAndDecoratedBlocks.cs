/*
 * Converts layout boxes that carry list markers, painted backgrounds or borders into Word model
 * blocks, with helpers for SVG text, image bytes and buffered images. A pending list marker is
 * held on a Frame. It is either flushed as its own paragraph or shape (FlushListMarker), or moved
 * into a separate left cell when a decorated block becomes a one-row table
 * (ConvertDecoratedBlock). ConvertDecoratedBlock picks one of three routes: a background shape or
 * painted image placed behind the content, a referenced text box, or a single-cell table whose row
 * height comes from box geometry and the page. Painted fallbacks come from PaintBackgroundOnly,
 * which briefly empties a box's children and lines so that only the box itself is rasterized.
 */
namespace RallaLix.Engine.Html.Engine.Word;


using PageSize = RallaLix.Engine.Html.Engine.Paged.PageSize;
using System.Text;
using RallaLix.Awt;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Layout;
using RallaLix.Engine.Html.Engine.Paged;
using RallaLix.Engine.Html.Engine.Paint;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Net;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Regex;

public sealed partial class WordModelBuilder
{
	/// <summary>
	/// Returns null in each of these cases: null input, no match for the first search string, no
	/// closing '&gt;' after it, a tag that matches neither pattern test, or text that contains the
	/// rejection pattern or string. Otherwise it returns the text from the match start onward as
	/// encoded bytes.
	/// </summary>
	public static sbyte[] SvgSource(string text)
	{
		if (text == null)
		{
			return null;
		}
		text = global::RallaLix.Engine.Html.Engine.Paint.SvgSource.Normalize(JString.Trim(text));
		// start is the index of the first match; every later splice and the final substring are
		// measured from it.
		int start = JString.IndexOf(text, baa.bgq.ahH());
		if (start < 0)
		{
			return null;
		}
		int end = JString.IndexOf(text, '>', start);
		if (end < 0)
		{
			return null;
		}
		// The end index is exclusive, so the tag runs from start up to but not including the '>'.
		string tag = JString.Substring(text, start, end);
		bool matchesFirst = JString.Matches(tag, baa.bgq.ahh());
		// The second test needs both patterns to match; either this test or the first is enough to
		// continue.
		bool matchesSecond = JString.Matches(tag, baa.bgq.ahI()) && JString.Matches(tag, baa.bgq.ahi());
		if (!matchesFirst && !matchesSecond)
		{
			return null;
		}
		if (RallaLix.Java.Util.Regex.Pattern.Compile(baa.bgq.ahJ()).Matcher(text).Find() || JString.Contains(text, baa.bgq.ahj()))
		{
			return null;
		}
		// The fragment is inserted four characters after start. The second insertion below uses
		// the same point, so when both happen the later fragment ends up before the earlier one.
		if (!JString.Contains(tag, baa.bgq.ahK()))
		{
			text = JString.Substring(text, 0, start + 4) + baa.bgq.ahk() + JString.Substring(text, start + 4);
		}
		// Unlike the check above, both conditions here test the whole text, not just the tag.
		if (!JString.Contains(text, baa.bgq.ahL()) && JString.Contains(text, baa.bgq.ahl()))
		{
			text = JString.Substring(text, 0, start + 4) + baa.bgq.ahM() + JString.Substring(text, start + 4);
		}
		// Only the first occurrence is replaced.
		text = JString.ReplaceFirst(text, baa.bgq.ahm(), baa.bgq.ahN());
		try
		{
			// Text before start is dropped from the result, and an unsupported encoding name
			// yields null instead of an exception.
			return JString.GetBytes(JString.Substring(text, start), baa.bgq.ax());
		}
		catch (UnsupportedEncodingException)
		{
			return null;
		}
	}

	/// <summary>
	/// Recognizes two leading-byte signatures and returns a string for each; any other data gives
	/// null. Masking with 0xFF turns a signed sbyte into its unsigned value so it can be compared
	/// with 137 or 255, while 80, 78 and 71 are below 128 and compare directly.
	/// </summary>
	private static string ImageMimeType(sbyte[] data)
	{
		if (data.Length > 8 && (data[0] & 0xFF) == 137 && data[1] == 80 && data[2] == 78 && data[3] == 71)
		{
			return baa.bgq.aHe();
		}
		if (data.Length > 3 && (data[0] & 0xFF) == 255 && (data[1] & 0xFF) == 216)
		{
			return baa.bgq.aBG();
		}
		return null;
	}

	/// <summary>
	/// An existing BufferedImage is returned as the same instance. Any other image is drawn onto a
	/// new ARGB image of its reported size, and a reported width or height of zero or less yields
	/// null.
	/// </summary>
	private static BufferedImage ToBufferedImage(Image image)
	{
		if (image is BufferedImage)
		{
			return (BufferedImage)image;
		}
		int width = image.GetWidth(null);
		int height = image.GetHeight(null);
		if (width <= 0 || height <= 0)
		{
			return null;
		}
		BufferedImage bufferedImage = new BufferedImage(width, height, BufferedImage.TYPE_INT_ARGB);
		((global::RallaLix.Awt.Image)bufferedImage).GetGraphics().DrawImage(image, 0, 0, null);
		return bufferedImage;
	}

	/// <summary>
	/// When the style fails the keyword test, the text is returned unchanged with no suffix.
	/// Otherwise, leading characters that are neither letters nor digits are moved to the end and a
	/// suffix is appended. For example, "(3" gives i = 1 and becomes "3(" plus the suffix. Text
	/// that is all such characters, or has none at the start, is not rotated.
	/// </summary>
	private static string MarkerText(TextBox text)
	{
		if (text.style == null || !text.style.Is_(baa.bgq.aHf(), baa.bgq.aHG()))
		{
			return text.text;
		}
		string content = text.text;
		int i;
		for (i = 0; i < JString.Length(content) && !global::RallaLix.Java.Lang.JCharacter.IsLetterOrDigit(JString.CharAt(content, i)); i++)
		{
		}
		if (i > 0 && i < JString.Length(content))
		{
			content = JString.Substring(content, i) + JString.Substring(content, 0, i);
		}
		return content + baa.bgq.ahn();
	}

	/// <summary>
	/// Consumes the frame's pending marker once. The marker is cleared before any check, so a
	/// marker under half a unit tall, or one with no usable image, is dropped and not retried.
	/// Inside a table or with outline suppressed, the paragraph flows in the frame at the box
	/// offset; otherwise it is wrapped in a shape positioned on the page.
	/// </summary>
	private void FlushListMarker(Frame state)
	{
		ListMarkerPending marker = state.marker;
		if (marker == null)
		{
			return;
		}
		state.marker = null;
		Box box = marker.box;
		if (box.height < 0.5f)
		{
			return;
		}
		WordModel.Paragraph paragraph = NewParagraph();
		paragraph.lineHeight = JMath.Max(1, ToTwips(box.height));
		// The negative right indent extends the paragraph's text area 24 units past its right
		// edge.
		paragraph.indentRight = -ToTwips(24f);
		WordModel.Line line = new WordModel.Line();
		if (box is TextBox)
		{
			TextBox text = (TextBox)box;
			line.items.Add(new WordModel.Text(MarkerText(text), BuildRunProps(text.style, htmlEngine.GetFontResolver().Resolve(text.style), null, 0f, null)));
		}
		else
		{
			if (!(box is ReplacedBox) || !((ReplacedBox)box).HasImage())
			{
				return;
			}
			WordModel.Image image = InlineImage((ReplacedBox)box);
			if (image == null)
			{
				return;
			}
			image.props = new WordModel.RunProps();
			line.items.Add(image);
			// Image markers use an at-least line height rather than only the value derived from
			// box.height.
			paragraph.lineHeightAtLeast = true;
		}
		paragraph.lines.Add(line);
		if (insideTable || outlineSuppressed)
		{
			AdvanceToPage(state, box.y, paragraph);
			// The gap runs from the frame cursor to the box top and is clamped at zero when the
			// cursor is already past the box.
			paragraph.spaceBefore = JMath.Max(0, ToTwips(box.y - state.cursor));
			paragraph.indentLeft = ToTwips(box.x - state.left);
			FrameBlocks(state).Add(paragraph);
			// The cursor only moves forward.
			state.cursor = JMath.Max(state.cursor, box.y + box.height);
			return;
		}
		int pageIndex = PageIndexAt(box.y);
		// The page index is clamped to the last segment page, so a box below the final page still
		// gets a page.
		Page page = segmentPages.Get(JMath.Min(pageIndex, segmentPages.Size() - 1));
		PageSize pageSize = ScaledPageSize(page);
		WordModel.Shape bullet = new WordModel.Shape();
		// x adds the left margin; y is measured from the page content top and then offset by the
		// top margin. The shape is 20 units wider and 4 units taller than the marker box.
		bullet.x = ToTwips(pageSize.GetMarginLeft() + box.x);
		bullet.y = ToTwips(pageSize.GetMarginTop() + box.y - page.GetContentTop());
		bullet.width = ToTwips(box.width + 20f);
		bullet.height = ToTwips(box.height + 4f);
		bullet.blocks = new ArrayList<WordModel.Block>();
		bullet.blocks.Add(paragraph);
		bullet.props = new WordModel.RunProps();
		PlaceInline(bullet, box.y, pageIndex, state);
	}

	/// <summary>
	/// Builds the paragraph for the separate marker cell and aligns it with the item's first line.
	/// spaceBefore is the distance from the item's border top to that line, and the indent is
	/// measured from the indentLeft argument. Returns null when there is no line box, or when the
	/// marker is neither text nor a replaced box with an image.
	/// </summary>
	private WordModel.Paragraph MarkerParagraph(ListMarkerPending marker, BlockBox item, float indentLeft)
	{
		LineBox lineBox = FirstLineBox((Box)item);
		if (lineBox == null)
		{
			return null;
		}
		WordModel.Paragraph paragraph = NewParagraph();
		paragraph.spaceBefore = JMath.Max(0, ToTwips(lineBox.y - item.BorderTop()));
		paragraph.lineHeight = JMath.Max(1, ToTwips(lineBox.height));
		paragraph.indentLeft = ToTwips(marker.box.x - indentLeft);
		paragraph.indentRight = -ToTwips(24f);
		WordModel.Line line = new WordModel.Line();
		if (marker.box is TextBox)
		{
			TextBox text = (TextBox)marker.box;
			// Shifts the glyph so its baseline sits at 80% of the paragraph line height. For
			// example, a line height of 20 with a baseline of 14 at effectiveTwipsPerPx 1 gives a shift of 2.
			float baselineShift = (0.8f * (float)paragraph.lineHeight - lineBox.baseline * effectiveTwipsPerPx) / effectiveTwipsPerPx;
			line.items.Add(new WordModel.Text(MarkerText(text), BuildRunProps(text.style, htmlEngine.GetFontResolver().Resolve(text.style), null, baselineShift, null)));
		}
		else
		{
			if (!(marker.box is ReplacedBox) || !((ReplacedBox)marker.box).HasImage())
			{
				return null;
			}
			WordModel.Image image = InlineImage((ReplacedBox)marker.box);
			if (image == null)
			{
				return null;
			}
			image.props = new WordModel.RunProps();
			line.items.Add(image);
			paragraph.lineHeightAtLeast = true;
		}
		paragraph.lines.Add(line);
		return paragraph;
	}

	/// <summary>
	/// Depth-first search: a block with lines returns its first line; otherwise block children are
	/// searched in order. Non-block children are skipped, including any blocks nested inside them.
	/// </summary>
	private static LineBox FirstLineBox(Box box)
	{
		if (box is BlockBox && !((BlockBox)box).lines.IsEmpty())
		{
			return ((BlockBox)box).lines.Get(0);
		}
		foreach (Box child in box.GetChildren())
		{
			if (child is BlockBox)
			{
				LineBox lineBox = FirstLineBox(child);
				if (lineBox != null)
				{
					return lineBox;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// True when any of four style lengths, resolved against the box width, exceeds half a unit,
	/// when either of two style values is set and not none, or when a line in the box or its block
	/// descendants extends past the box's horizontal edges. A null style gives false.
	/// </summary>
	private bool NeedsPaintedBackground(BlockBox box)
	{
		ComputedStyle style = box.style;
		if (style == null)
		{
			return false;
		}
		string[] properties = new string[4]
		{
			baa.bgq.aHB(),
			baa.bgq.aHb(),
			baa.bgq.aHC(),
			baa.bgq.aHc()
		};
		foreach (string property in properties)
		{
			if (style.Length(property, box.width, 0f) > 0.5f)
			{
				return true;
			}
		}
		CssValue firstValue = style.Get(baa.bgq.aHE());
		CssValue secondValue = style.Get(baa.bgq.aHa());
		if (firstValue != null && !firstValue.IsNone())
		{
			return true;
		}
		if (secondValue != null && !secondValue.IsNone())
		{
			return true;
		}
		return HasOverflowingLine(box, box);
	}

	private static bool HasOverflowingLine(BlockBox outer, BlockBox box)
	{
		foreach (LineBox line in box.lines)
		{
			// Both sides allow half a unit of tolerance. outer stays fixed through the recursion,
			// so nested lines are tested against the outermost box edges.
			if (ContentLeft(line) < outer.x - 0.5f || ContentRight(line) > outer.x + outer.width + 0.5f)
			{
				return true;
			}
		}
		foreach (Box child in box.GetChildren())
		{
			if (child is BlockBox && HasOverflowingLine(outer, (BlockBox)child))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// First emits the background as a paragraph with lineHeight 1 holding a behind-text item, then
	/// emits the box content so it lies over that item. When neither a shape nor an image can be
	/// made, only the content is emitted.
	/// </summary>
	private void EmitOverBackground(BlockBox box, Frame state)
	{
		Awt.Rectangle2D rect = box.BorderRect();
		int pageIndex = PageIndexAt(box.BorderTop());
		WordModel.Shape shape = Painted(box, box.BorderRect(), 0f, 0f, pageIndex);
		// The image is painted only when no shape could be built.
		WordModel.Image image = ((shape != null) ? null : PaintBackgroundOnly(box, rect));
		if (shape != null)
		{
			shape.behind = true;
			// A radial gradient also gets a painted image as a fallback, anchored on the same
			// page.
			if (shape.gradient != null && shape.gradient.radial)
			{
				WordModel.Image fallbackImage = PaintBackgroundOnly(box, rect);
				if (fallbackImage != null)
				{
					shape.fallback = AnchorImage(fallbackImage, rect, segmentPages.Get(pageIndex));
					shape.fallback.behind = true;
				}
			}
			shape.props = new WordModel.RunProps();
			WordModel.Paragraph paragraph = NewParagraph();
			AdvanceToPage(state, box.BorderTop(), paragraph);
			paragraph.lineHeight = 1;
			WordModel.Line line = new WordModel.Line();
			line.items.Add(shape);
			paragraph.lines.Add(line);
			FrameBlocks(state).Add(paragraph);
		}
		else if (image != null)
		{
			WordModel.Paragraph imageParagraph = NewParagraph();
			AdvanceToPage(state, box.BorderTop(), imageParagraph);
			WordModel.Anchored anchored = AnchorImage(image, rect, segmentPages.Get(pageIndex));
			anchored.behind = true;
			imageParagraph.lineHeight = 1;
			WordModel.Line imageLine = new WordModel.Line();
			imageLine.items.Add(anchored);
			imageParagraph.lines.Add(imageLine);
			FrameBlocks(state).Add(imageParagraph);
		}
		if (!box.lines.IsEmpty())
		{
			EmitBlockContent(box, state);
		}
		else
		{
			Visit(box, state, null);
		}
	}

	/// <summary>
	/// Children and lines are removed for the paint and restored in finally, so the painter draws
	/// only the box itself and the tree is whole again even if painting throws. Forget(box) is then
	/// called on the painter after the restore.
	/// </summary>
	private WordModel.Image PaintBackgroundOnly(BlockBox box, Awt.Rectangle2D rect)
	{
		List<Box> savedChildren = new ArrayList<Box>(box.children);
		List<LineBox> savedLines = new ArrayList<LineBox>(box.lines);
		box.children.Clear();
		box.lines.Clear();
		try
		{
			// A negative magnification means the rect cannot be rendered, and the method returns
			// null.
			float scale = RenderMagnification(rect.GetWidth(), rect.GetHeight());
			if (scale < 0f)
			{
				return null;
			}
			// The pixel size is the rect size times scale, rounded, with a minimum of 1. For
			// example, 100.4 by 0.2 at scale 2 gives 201 by 1.
			BufferedImage bufferedImage = new BufferedImage(JMath.Max(1, (int)JMath.Round(rect.GetWidth() * scale)), JMath.Max(1, (int)JMath.Round(rect.GetHeight() * scale)), BufferedImage.TYPE_INT_ARGB);
			Graphics2D graphics2D = bufferedImage.CreateGraphics();
			try
			{
				graphics2D.SetRenderingHint(RenderingHints.KEY_ANTIALIASING, RenderingHints.VALUE_ANTIALIAS_ON);
				graphics2D.Scale(scale, scale);
				// Scaling first and then translating by the negative rect origin maps the rect's
				// top-left corner to pixel 0,0.
				graphics2D.Translate(0.0 - rect.GetX(), 0.0 - rect.GetY());
				renderedDocument.GetPainter().Paint(graphics2D, box, rect);
			}
			finally
			{
				((global::RallaLix.Awt.Graphics)graphics2D).Dispose();
			}
			// RegisterImage gets the rect's unscaled width and height, not the pixel dimensions.
			return RegisterImage(bufferedImage, (float)rect.GetWidth(), (float)rect.GetHeight());
		}
		catch (Java.Lang.RuntimeException)
		{
			// Any runtime exception during painting yields null; the finally block still restores
			// the box.
			return null;
		}
		finally
		{
			box.children.AddAll(savedChildren);
			box.lines.AddAll(savedLines);
			renderedDocument.GetPainter().Forget(box);
		}
	}

	/// <summary>
	/// Moves the splitter first, then records the same page on the frame.
	/// </summary>
	private static void MoveToPage(Frame outer, int page)
	{
		outer.splitter.ToPage(page);
		outer.page = page;
	}

	/// <summary>
	/// Returns false under outline suppression, inside a table, with no style, for table boxes, or
	/// when the border rectangle spans more than one page. It also returns false when all four
	/// style lengths are under half a unit or when Plan gives no plan.
	/// </summary>
	private bool TryEmitAsTextBox(BlockBox box, Frame state)
	{
		if (outlineSuppressed || insideTable || box.style == null || box.kind.GetValueOrDefault() == global::RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE || PageIndexAt(box.BorderTop()) != PageIndexOfRange(box.BorderTop(), box.BorderTop() + box.BorderHeight()))
		{
			return false;
		}
		float maxLength = 0f;
		string[] properties = new string[4]
		{
			baa.bgq.aHB(),
			baa.bgq.aHb(),
			baa.bgq.aHC(),
			baa.bgq.aHc()
		};
		foreach (string property in properties)
		{
			maxLength = JMath.Max(maxLength, box.style.Length(property, box.BorderWidth(), 0f));
		}
		if (maxLength < 0.5f)
		{
			return false;
		}
		TextBoxPlan textBoxPlan = Plan(box, (AffineTransform)null, false);
		if (textBoxPlan == null)
		{
			return false;
		}
		float top = box.BorderTop();
		// PlaceBlock is called with no block before the text box reference. The spacer paragraph
		// then reserves the full border height in the flow, and the cursor is set to the box
		// bottom.
		PlaceBlock(state, top, (WordModel.Block)null);
		ReferenceTextBox(box, textBoxPlan, state);
		FrameBlocks(state).Add(CreateSpacerParagraph(box.BorderHeight()));
		state.cursor = top + box.BorderHeight();
		return true;
	}

	/// <summary>
	/// Body blocks that need a painted background, fit on one page, are not tables and whose
	/// element fails both element tests go to EmitOverBackground. Non-body blocks try the text box
	/// route. Everything else becomes a one-row table. table, row, cell and rowTop are held in
	/// one-element arrays and handed to the page splitter, and the height logic below compares
	/// rowTop[0] with top.
	/// </summary>
	private void ConvertDecoratedBlock(BlockBox box, Frame state)
	{
		if (state.body && !outlineSuppressed && box.kind.GetValueOrDefault() != global::RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE && NeedsPaintedBackground(box) && PageIndexAt(box.BorderTop()) == PageIndexOfRange(box.BorderTop(), box.BorderTop() + box.BorderHeight()) && (box.element == null || (!box.element.Is_(baa.bgq.hn()) && !box.element.Is_(baa.bgq.hO()))))
		{
			EmitOverBackground(box, state);
			return;
		}
		if (!state.body && TryEmitAsTextBox(box, state))
		{
			return;
		}
		WordModel.Table[] table = new WordModel.Table[1] { new WordModel.Table() };
		float top = box.BorderTop();
		PlaceBlock(state, top, table[0]);
		table[0].indent = ToTwips(box.BorderLeft() - state.left);
		table[0].columns.Add(ToTwips(box.BorderWidth()));
		WordModel.Row[] row = new WordModel.Row[1] { new WordModel.Row() };
		WordModel.Cell[] cell = new WordModel.Cell[1] { new WordModel.Cell() };
		cell[0].width = ToTwips(box.BorderWidth());
		ApplyCellStyle(box, cell[0]);
		// Stretched cells get shading -1, the same value AddGradientShape sets after inserting its
		// shape.
		bool stretch = box.element != null && (box.element.Is_(baa.bgq.hn()) || box.element.Is_(baa.bgq.hO()));
		if (stretch)
		{
			cell[0].shading = -1;
		}
		row[0].cells.Add(cell[0]);
		table[0].rows.Add(row[0]);
		float[] rowTop = new float[1] { top };
		Frame frame = new Frame(box.x, box.x + box.width, box.y, false);
		frame.out_ = cell[0].blocks;
		// The pending marker moves from the outer frame to the cell frame, so it is no longer
		// pending on the outer frame.
		frame.marker = state.marker;
		state.marker = null;
		ListMarkerPending marker = frame.marker;
		// A marker counts as outside when it starts more than half a unit left of the border. For
		// example, marker x 10 and border left 30 give markerLeft 10, a table indent measured from
		// 10, and a marker column of ToTwips(20) inserted as column 0.
		bool markerOutside = marker != null && marker.box.x < box.BorderLeft() - 0.5f;
		int markerWidth;
		if (markerOutside)
		{
			float markerLeft = JMath.Min(marker.box.x, box.BorderLeft());
			table[0].indent = ToTwips(markerLeft - state.left);
			markerWidth = JMath.Max(1, ToTwips(box.BorderLeft() - markerLeft));
			table[0].columns.Add(0, markerWidth);
			WordModel.Cell markerCell = new WordModel.Cell();
			markerCell.width = markerWidth;
			WordModel.Paragraph paragraph = MarkerParagraph(marker, box, markerLeft);
			if (paragraph != null)
			{
				markerCell.blocks.Add(paragraph);
			}
			// The marker cell gets a trailing paragraph even when MarkerParagraph returns null.
			EnsureTrailingParagraph(markerCell);
			row[0].cells.Add(0, markerCell);
			frame.marker = null;
		}
		else
		{
			markerWidth = 0;
		}
		// A splitter is created only for body frames or when the outer frame has one. Its page is
		// currentPageIndex for the body and the outer frame's page otherwise.
		if (state.body || state.splitter != null)
		{
			frame.page = (state.body ? currentPageIndex : state.page);
			frame.splitter = new Anon_PageSplitter_8(this, frame, cell, row, stretch, rowTop, state, table, box, markerOutside, markerWidth);
		}
		if (box.kind.GetValueOrDefault() == global::RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE)
		{
			ConvertTableGrid(box, frame, true);
		}
		else if (!box.lines.IsEmpty())
		{
			EmitBlockContent(box, frame);
		}
		else
		{
			Visit(box, frame, null);
		}
		// A stretched body block fills its row down to at least the bottom of the content area of
		// page currentPageIndex, less the cell's padding and top border.
		if (stretch && state.body)
		{
			Page page = segmentPages.Get(JMath.Min(segmentPages.Size() - 1, JMath.Max(0, currentPageIndex)));
			float bottom = JMath.Max(box.BorderTop() + box.BorderHeight(), PageFillBottom(page, true));
			row[0].height = JMath.Max(1, ToTwips(bottom - rowTop[0] - CellVerticalInset(cell[0])));
		}
		else if (rowTop[0] == top && box.lines.IsEmpty() && paintedBackgroundBoxes.ContainsAll(box.children))
		{
			// The row did not move, the box has no lines and every child is in
			// paintedBackgroundBoxes. The exact height is the border height less half the bottom
			// border, and height also subtracts the vertical padding and the top border.
			row[0].exact = true;
			row[0].exactHeight = JMath.Max(1, ToTwips(box.BorderHeight() - box.border.bottom / 2f));
			row[0].height = JMath.Max(1, ToTwips(box.BorderHeight() - box.padding.top - box.padding.bottom - box.border.top));
		}
		else if (rowTop[0] == top)
		{
			// Row height is capped so the row never reaches past lowestBlockTop, measured from the border top
			// and allowing for the bottom border.
			float height = JMath.Min(box.BorderHeight(), lowestBlockTop - box.BorderTop() + box.border.bottom);
			row[0].height = JMath.Max(1, ToTwips(height - box.padding.top - box.padding.bottom - box.border.top));
			// An exact height also applies to a non-list item that has lines and a bottom border
			// but no vertical padding and no outside marker.
			if (!box.lines.IsEmpty() && box.border.bottom > 0f && box.padding.top < 0.5f && box.padding.bottom < 0.5f && box.kind.GetValueOrDefault() != global::RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.LIST_ITEM && !markerOutside)
			{
				row[0].exact = true;
				row[0].exactHeight = JMath.Max(1, ToTwips(box.BorderHeight() - box.border.bottom / 2f));
			}
		}
		else
		{
			// After the row moved, its height runs from rowTop[0] to the box bottom, less the
			// cell's vertical inset. For example, a bottom of 500, rowTop 420 and inset 10 give
			// ToTwips(70).
			row[0].height = JMath.Max(1, ToTwips(box.BorderTop() + box.BorderHeight() - rowTop[0] - CellVerticalInset(cell[0])));
		}
		EnsureTrailingParagraph(cell[0]);
		// Body tables go through AddTableAfterPending; other tables are added straight to the
		// frame's blocks.
		if (state.body)
		{
			AddTableAfterPending(state, table[0]);
		}
		else
		{
			FrameBlocks(state).Add(table[0]);
		}
		// The cursor uses the same lowestBlockTop cap as the row height. For an unmoved row that
		// is neither exact nor stretched, it can advance further, to the cell frame's cursor plus
		// the bottom padding and border.
		state.cursor = box.BorderTop() + JMath.Min(box.BorderHeight(), lowestBlockTop - box.BorderTop() + box.border.bottom);
		if (!row[0].exact && rowTop[0] == top && !stretch)
		{
			state.cursor = JMath.Max(state.cursor, frame.cursor + box.padding.bottom + box.border.bottom);
		}
	}

	/// <summary>
	/// Stretched: content top plus content height, minus 1. Otherwise: the page's content bottom
	/// minus 6.
	/// </summary>
	private static float PageFillBottom(Page page, bool stretched)
	{
		if (!stretched)
		{
			return page.GetContentBottom() - 6f;
		}
		return page.GetContentTop() + page.GetSize().GetContentHeight() - 1f;
	}

	/// <summary>
	/// Sums the cell's top and bottom padding and its top border, converted from twips back to
	/// layout units; the bottom border is not counted.
	/// </summary>
	private float CellVerticalInset(WordModel.Cell cell)
	{
		// width8 is in eighths of a point; times 20 gives twips, and dividing by effectiveTwipsPerPx gives layout
		// units.
		float border = ((cell.borderTop == null) ? 0f : ((float)cell.borderTop.width8 / 8f * 20f / effectiveTwipsPerPx));
		return ((float)cell.paddingTop + (float)cell.paddingBottom) / effectiveTwipsPerPx + border;
	}

	/// <summary>
	/// Inserts a behind-text gradient shape as the first item of the first line of the cell's first
	/// paragraph and sets the cell shading to -1. It does nothing inside tables, with no style or
	/// gradient, with no paragraph in the cell, or for an empty rect.
	/// </summary>
	private void AddGradientShape(BlockBox box, WordModel.Cell cell)
	{
		ComputedStyle style = box.style;
		if (style == null || insideTable)
		{
			return;
		}
		Rectangle2D.Float rect = box.BorderRect();
		WordModel.Gradient gradient = GradientOf(box.style, rect, box.PaddingRect());
		WordModel.Paragraph paragraph = null;
		foreach (WordModel.Block item in cell.blocks)
		{
			if (item is WordModel.Paragraph)
			{
				paragraph = (WordModel.Paragraph)item;
				break;
			}
		}
		if (gradient == null || paragraph == null || rect.width <= 0f || rect.height <= 0f)
		{
			return;
		}
		// The page index is clamped to the last segment page.
		int pageIndex = JMath.Min(PageIndexAt(box.BorderTop()), segmentPages.Size() - 1);
		Page page = segmentPages.Get(pageIndex);
		PageSize pageSize = ScaledPageSize(page);
		WordModel.Shape shape = new WordModel.Shape();
		shape.gradient = gradient;
		shape.behind = true;
		shape.props = new WordModel.RunProps();
		shape.x = ToTwips(pageSize.GetMarginLeft() + rect.x);
		shape.y = ToTwips(pageSize.GetMarginTop() + rect.y - page.GetContentTop());
		shape.width = ToTwips(rect.width);
		shape.height = ToTwips(rect.height);
		shape.anchor = 1;
		shape.relX = 0 - cell.paddingLeft;
		shape.relY = 0;
		// Radial gradients also carry a painted fallback image anchored on the same page.
		if (gradient.radial)
		{
			WordModel.Image image = PaintBackgroundOnly(box, rect);
			if (image != null)
			{
				shape.fallback = AnchorImage(image, rect, page);
				shape.fallback.behind = true;
			}
		}
		// An empty paragraph gets a line so the shape has somewhere to go.
		if (paragraph.lines.IsEmpty())
		{
			paragraph.lines.Add(new WordModel.Line());
		}
		// Index 0 puts the shape before every other item on the line.
		paragraph.lines.Get(0).items.Add(0, shape);
		cell.shading = -1;
	}

	/// <summary>
	/// Copies padding and per-side borders. Shading comes from the color when it has nonzero alpha,
	/// otherwise from the gradient average. Only table-cell boxes get valign 1 or 2 from a keyword;
	/// any other keyword leaves valign unchanged.
	/// </summary>
	private void ApplyCellStyle(global::RallaLix.Engine.Html.Engine.Layout.Box box, WordModel.Cell cell)
	{
		cell.paddingTop = ToTwips(box.padding.top);
		cell.paddingRight = ToTwips(box.padding.right);
		cell.paddingBottom = ToTwips(box.padding.bottom);
		cell.paddingLeft = ToTwips(box.padding.left);
		ComputedStyle style = box.style;
		if (style == null)
		{
			return;
		}
		cell.borderTop = ToWordBorder(style, baa.bgq.Mm(), box.border.top);
		cell.borderRight = ToWordBorder(style, baa.bgq.Lg(), box.border.right);
		cell.borderBottom = ToWordBorder(style, baa.bgq.Mn(), box.border.bottom);
		cell.borderLeft = ToWordBorder(style, baa.bgq.mb(), box.border.left);
		Color color = style.Color(baa.bgq.aar());
		if (color != null && color.GetAlpha() > 0)
		{
			// Masking with 0xFFFFFF keeps the RGB bits and drops the alpha.
			cell.shading = color.GetRGB() & 0xFFFFFF;
		}
		else if (GradientAverageColor(style) != null)
		{
			cell.shading = GradientAverageColor(style).GetRGB() & 0xFFFFFF;
		}
		if (!(box is BlockBox) || ((BlockBox)box).kind.GetValueOrDefault() != global::RallaLix.Engine.Html.Engine.Layout.BlockBox.Kind.TABLE_CELL)
		{
			return;
		}
		string align = style.Keyword(baa.bgq.ahO());
		if (JString.Equals(align, baa.bgq.Kt()))
		{
			cell.valign = 1;
		}
		else if (JString.Equals(align, baa.bgq.Mn()))
		{
			cell.valign = 2;
		}
	}
}
