/*
 * turns laid-out frames into word text-box shapes, working in three steps. first, a plan is built
 * for a frame: its rectangle, its first and last page, its angle, the shift of its centre, and a
 * painted look from Painted. then ReferenceTextBox converts the frame's content into one block
 * list per page and cuts one shape per page. the first shape is placed inline through PlaceInline,
 * and the later ones become page overlays. the flags insideTable, catchingUp, listMarkerEmitted
 * and pendingListMarker are set around each conversion and restored in finally blocks, so nested
 * frames see them and are not planned a second time.
 */
using System;
using RallaLix.Awt;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Layout;
using RallaLix.Engine.Html.Engine.Paged;
using RallaLix.Engine.Html.Engine.Paint;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Word;


using PageSize = RallaLix.Engine.Html.Engine.Paged.PageSize;
/// <summary>
/// places framed boxes as text-box shapes.
/// a frame that lies on several pages becomes one shape per page, each
/// carrying the vertical piece of it that lies on that page.
/// rotated frames, and frames holding tables, also carry an image of
/// themselves, at the same place and turn.
/// all positions are in twips.
/// </summary>
public sealed partial class WordModelBuilder
{
	/// <summary>
	/// tells whether the box can be sent frame by frame under an upright turn. it fails while a
	/// table, a suppressed outline or a list marker is in progress, when the turn scales, shears or
	/// flips, when a descendant paints in isolation, or when any gathered frame has vertical glyphs
	/// or no style.
	/// </summary>
	private bool AffineUprightOnly(Box box, AffineTransform entry)
	{
		if (this.insideTable || this.outlineSuppressed || this.listMarkerEmitted)
		{
			return false;
		}
		if (entry != null && !IsUprightRigid(entry))
		{
			return false;
		}
		if (this.IsolatedPaintingIn(box, box))
		{
			return false;
		}
		// no pendings map is passed, so list markers are not tracked for this check.
		List<BlockBox> frames = new ArrayList<BlockBox>();
		this.GatherBlocks(box, frames, null);
		if (frames.IsEmpty())
		{
			return false;
		}
		foreach (BlockBox frame in frames)
		{
			if (frame.verticalGlyphs != null || frame.style == null)
			{
				return false;
			}
			// a turned frame must keep its text on one page.
			if (entry != null && this.PageIndexOfRange(frame.y, frame.y + frame.height) > this.PageIndexAt(frame.y))
			{
				return false;
			}
		}
		return true;
	}

	private bool IsolatedPaintingIn(Box box, Box ancestor)
	{
		// the starting box itself is never counted, and a box that shares its parent's style is
		// not counted either.
		if (((box != ancestor) && !(box is TextBox) && (box.style != null)) && (box.parent == null || box.style != box.parent.style))
		{
			if (NonIdentityTransform(box, box.style) != null)
			{
				return true;
			}
		}
		if (box.element != null)
		{
			string name = box.element.GetTagName();
			if (JString.Equals(name, baa.bgq.agy()) || JString.Equals(name, baa.bgq.agZ()))
			{
				return true;
			}
		}
		if ((box is BlockBox && ((BlockBox)box).legend != null))
		{
			return true;
		}
		foreach (Box child in box.GetChildren())
		{
			if (this.IsolatedPaintingIn(child, ancestor))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// true when the matrix is a pure rotation: both columns have unit length, they are at right
	/// angles, and the determinant is positive. a 90 degree turn (scaleX 0, shearY 1, shearX -1,
	/// scaleY 0) gives 1, 1, 0 and a determinant of 1, so it passes; a mirror with scaleX -1 gives
	/// a determinant of -1 and fails.
	/// </summary>
	private static bool IsUprightRigid(AffineTransform entry)
	{
		double scaleX = entry.GetScaleX();
		double shearY = entry.GetShearY();
		double shearX = entry.GetShearX();
		double scaleY = entry.GetScaleY();
		double eps = 0.000001;
		return (Math.Abs((scaleX * scaleX) + (shearY * shearY) - 1) < eps) && (Math.Abs((shearX * shearX) + (scaleY * scaleY) - 1) < eps) && (Math.Abs((scaleX * shearX) + (shearY * scaleY)) < eps) && ((scaleX * scaleY) - (shearY * shearX) > 0);
	}

	/// <summary>
	/// collects, depth first, the blocks that become frames. when a map is given, it also records
	/// which list marker belongs to which frame.
	/// </summary>
	private void GatherBlocks(Box box, List<BlockBox> into, Map<BlockBox, WordModelBuilder.ListMarkerPending> pendings)
	{
		// nothing inside a form control is gathered.
		if (Painter.InFormControl(box))
		{
			return;
		}
		WordModelBuilder.ListMarkerPending pending = null;
		if (box is BlockBox)
		{
			BlockBox block = (BlockBox)box;
			// a block with vertical glyphs is taken whole, and its children are not visited.
			if (block.verticalGlyphs != null)
			{
				into.Add(block);
				return;
			}
			// a marker is only tracked when a map is given, so the Put calls below never run
			// without one.
			if (block.kind == BlockBox.Kind.LIST_ITEM && block.marker != null && pendings != null)
			{
				pending = new WordModelBuilder.ListMarkerPending();
				pending.box = block.marker;
			}
			// only a block that holds lines is a frame of its own; a container
			// is looked through.
			if (!block.lines.IsEmpty())
			{
				into.Add(block);
				if (pending != null)
				{
					pendings.Put(block, pending);
				}
				pending = null;
			}
		}
		foreach (Box child in box.GetChildren())
		{
			int before = into.Size();
			this.GatherBlocks(child, into, pendings);
			// a marker still pending goes with the first frame found below it.
			if (pending != null && into.Size() > before)
			{
				BlockBox first = into.Get(before);
				// a frame that already carries a marker of its own keeps it, and the pending
				// marker is dropped.
				if (!pendings.ContainsKey(first))
				{
					pendings.Put(first, pending);
				}
				pending = null;
			}
		}
	}

	/// <summary>
	/// sends each visible gathered frame as its own text box, all sharing the same transform. each
	/// frame's marker is handed on through pendingListMarker.
	/// </summary>
	private void AffineBlocks(Box box, AffineTransform entry, WordModelBuilder.Frame frame)
	{
		List<BlockBox> frames = new ArrayList<BlockBox>();
		// keys are compared by reference, so two equal-looking blocks keep separate markers.
		Map<BlockBox, WordModelBuilder.ListMarkerPending> pendings = new IdentityHashMap<BlockBox, WordModelBuilder.ListMarkerPending>();
		this.GatherBlocks(box, frames, pendings);
		foreach (BlockBox block in frames)
		{
			// a hidden frame paints nothing.
			if ((block.style == null) || block.style.IsVisible())
			{
				WordModelBuilder.ListMarkerPending pending = pendings.Get(block);
				float left = block.x;
				if ((pending != null && pending.box != null && pending.box.x < left))
				{
					left = pending.box.x;
				}
				WordModelBuilder.TextBoxPlan plan = new WordModelBuilder.TextBoxPlan();
				// the frame reaches left as far as its list marker.
				plan.rect = new Rectangle2D.Float(left, block.y, block.x + block.width - left, block.height);
				plan.contentFrame = true;
				// the run is sent in the box's own coordinates, with its angle
				// and the shift of its centre.
				if (entry != null)
				{
					plan.regionTransform = entry;
					// the angle comes from the first column. for a 90 degree turn of a rectangle
					// at (0,0) sized 100 by 50, the centre (50,25) moves to (-25,50), so dx is -75
					// and dy is 25.
					plan.rotation = (float)JMath.ToDegrees(JMath.Atan2(entry.GetShearY(), entry.GetScaleX()));
					Point2D pivot = new Point2D.Double(plan.rect.GetCenterX(), plan.rect.GetCenterY());
					Point2D moved = entry.Transform(pivot, null);
					plan.dx = (float)(moved.GetX() - pivot.GetX());
					plan.dy = (float)(moved.GetY() - pivot.GetY());
				}
				// the page range is taken from the shifted top, not from the laid-out one.
				float y = plan.rect.y + plan.dy;
				plan.firstPage = this.PageIndexAt(y);
				plan.lastPage = this.PageIndexOfRange(y, y + plan.rect.height);
				plan.look = new WordModel.Shape();
				plan.look.rotation = plan.rotation;
				// while set, AffineUprightOnly refuses nested boxes, and ReferenceTextBox takes
				// the pending marker.
				this.listMarkerEmitted = true;
				this.pendingListMarker = pending;
				try
				{
					this.ReferenceTextBox(block, plan, frame);
				}
				finally
				{
					this.listMarkerEmitted = false;
					this.pendingListMarker = null;
				}
			}
		}
	}

	/// <summary>
	/// puts a finished item into the output as a one-line paragraph, or as an overlay on its page.
	/// </summary>
	private void PlaceInline(WordModel.Inline item, float cursorGhost, int page, WordModelBuilder.Frame frame)
	{
		// a page past the last segment page maps to the last one; page 5 with 3 pages uses index
		// 2.
		Page at = this.segmentPages.Get(JMath.Min(page, this.segmentPages.Size() - 1));
		// a body frame whose page has already been passed can no longer flow there, so the item is
		// overlaid on that page.
		if (frame.body && !this.outlineSuppressed && page < this.currentPageIndex)
		{
			this.AddPageOverlay(at, item);
			return;
		}
		WordModel.Paragraph paragraph = this.NewParagraph();
		if (frame.body)
		{
			// the paragraph never goes above the frame's cursor.
			this.PlaceBlock(frame, cursorGhost < frame.cursor ? frame.cursor : cursorGhost, (WordModel.Block)paragraph);
		}
		paragraph.lineHeight = 1;
		WordModel.Line line = new WordModel.Line();
		line.items.Add(item);
		paragraph.lines.Add(line);
		if ((frame.body || this.outlineSuppressed))
		{
			this.FrameBlocks(frame).Add(paragraph);
			return;
		}
		// outside the body, only page 0 queues the paragraph in pendingBlocks; later pages get an
		// overlay.
		if (page > 0)
		{
			this.AddPageOverlay(at, item);
			return;
		}
		this.pendingBlocks.Add(paragraph);
	}

	/// <summary>
	/// builds the plan for one frame, or returns null when the frame cannot become a text box.
	/// innerFrame skips the check for nested frames, as Panel does.
	/// </summary>
	private WordModelBuilder.TextBoxPlan Plan(BlockBox frame, AffineTransform entry, bool innerFrame)
	{
		if (this.insideTable || this.outlineSuppressed || frame.verticalGlyphs != null || frame.style == null)
		{
			return null;
		}
		WordModelBuilder.TextBoxPlan plan = new WordModelBuilder.TextBoxPlan();
		plan.rect = frame.BorderRect();
		if (entry != null)
		{
			// only translation and rotation pass; a scale or a flip does not.
			if ((entry.GetType() & ~25) != 0)
			{
				return null;
			}
			plan.rotation = (float)JMath.ToDegrees(JMath.Atan2(entry.GetShearY(), entry.GetScaleX()));
			Point2D pivot = new Point2D.Double(plan.rect.GetCenterX(), plan.rect.GetCenterY());
			Point2D moved = entry.Transform(pivot, null);
			plan.dx = (float)(moved.GetX() - pivot.GetX());
			plan.dy = (float)(moved.GetY() - pivot.GetY());
		}
		// the shift of the centre moves the page range as well.
		float y = plan.rect.y + plan.dy;
		plan.firstPage = this.PageIndexAt(y);
		plan.lastPage = this.PageIndexOfRange(y, y + plan.rect.height);
		// a turned frame over several pages, or one holding a frame of its
		// own that is not planned as an inner frame, is not taken as a text box.
		if ((plan.lastPage > plan.firstPage && JMath.Abs(plan.rotation) > 0.01f) || (!innerFrame && this.HoldsArc(frame)))
		{
			return null;
		}
		// a table gets a bare shape, without painted look or side insets.
		plan.table = frame.kind == BlockBox.Kind.TABLE;
		if (plan.table)
		{
			plan.look = new WordModel.Shape();
		}
		else
		{
			// a null look, from an unmatched border or a gradient that cannot be made, rejects the
			// frame.
			plan.look = this.Painted(frame, plan.rect, plan.dx, plan.dy, plan.firstPage);
			if (plan.look == null)
			{
				return null;
			}
			// the text starts inside border and padding.
			plan.look.insetLeft = this.ToTwips(frame.border.left + frame.padding.left);
			plan.look.insetTop = this.ToTwips(frame.border.top + frame.padding.top);
			plan.look.insetRight = this.ToTwips(frame.border.right + frame.padding.right);
		}
		// the bottom inset is zero whether or not the frame is a table.
		plan.look.insetBottom = 0;
		plan.look.rotation = plan.rotation;
		// an empty frame goes behind the text.
		plan.look.behind = (!innerFrame && frame.GetChildren().IsEmpty() && frame.lines.IsEmpty()) || frame.style.Length(baa.bgq.agz(), 0, 0) < 0;
		return plan;
	}

	/// <summary>
	/// takes a filled plain block whose only in-flow content is empty space as a backing panel
	/// behind its absolutely placed children. only the shape is emitted, not the content.
	/// </summary>
	private void AffineTextBox(BlockBox frame, WordModelBuilder.Frame page)
	{
		if ((this.insideTable || this.outlineSuppressed || this.catchingUp) || frame.style == null || frame.IsAbsolute() || frame.IsFloating())
		{
			return;
		}
		// only an ordinary block with an element passes, and its tag must match neither of the two
		// compared names.
		if (!(frame.kind == BlockBox.Kind.BLOCK && frame.element != null && !JString.Equals(frame.element.GetTagName(), baa.bgq.hn()) && !JString.Equals(frame.element.GetTagName(), baa.bgq.hO())))
		{
			return;
		}
		Color fill = frame.style.Color(baa.bgq.aar());
		// a missing or fully transparent fill, or a size under one unit on either side, leaves the
		// frame alone.
		if ((fill == null) || (fill.GetAlpha() == 0) || (frame.BorderHeight() < 1) || (frame.BorderWidth() < 1))
		{
			return;
		}
		// only a frame that holds an absolutely placed child is taken as a
		// backing panel.
		bool grouped = false;
		foreach (Box child in frame.GetChildren())
		{
			if (child.IsAbsolute())
			{
				grouped = true;
			}
			else if (!(child is TextBox && JString.IsEmpty(JString.Trim(((TextBox)child).text))))
			{
				// a visible child in the flow keeps the frame in the flow.
				if (child.BorderHeight() > 0.5f)
				{
					return;
				}
			}
		}
		if (!grouped)
		{
			return;
		}
		WordModelBuilder.TextBoxPlan plan = new WordModelBuilder.TextBoxPlan();
		plan.rect = frame.BorderRect();
		plan.firstPage = this.PageIndexAt(plan.rect.y);
		plan.lastPage = this.PageIndexOfRange(plan.rect.y, plan.rect.y + plan.rect.height);
		plan.look = this.Painted(frame, plan.rect, 0, 0, plan.firstPage);
		if (plan.look == null)
		{
			return;
		}
		plan.look.insetBottom = 0;
		plan.look.behind = true;
		// with catchingUp set, ReferenceTextBox emits the shape alone, and a nested call here
		// returns at once.
		this.catchingUp = true;
		try
		{
			this.ReferenceTextBox(frame, plan, page);
		}
		finally
		{
			this.catchingUp = false;
		}
	}

	/// <summary>
	/// returns false when Plan rejects the frame, so the caller can place the frame another way.
	/// </summary>
	private bool ReferenceTextBox(BlockBox frame, AffineTransform entry, WordModelBuilder.Frame page)
	{
		WordModelBuilder.TextBoxPlan plan = this.Plan(frame, entry, false);
		if (plan == null)
		{
			return false;
		}
		this.ReferenceTextBox(frame, plan, page);
		return true;
	}

	/// <summary>
	/// converts the frame's content into per-page block lists, then makes one shape per page slice.
	/// </summary>
	private void ReferenceTextBox(BlockBox frame, WordModelBuilder.TextBoxPlan plan, WordModelBuilder.Frame page)
	{
		Rectangle2D.Float rect = plan.rect;
		// a frame on pages 2 to 4 has 3 spans, each with a block list of its own.
		int spans = plan.lastPage - plan.firstPage + 1;
		List<List<WordModel.Block>> foreign = new ArrayList<List<WordModel.Block>>(spans);
		for (int index = 0; index < spans; ++index)
		{
			foreign.Add(new ArrayList<WordModel.Block>());
		}
		// tables and content frames are hosted on the plan rectangle's edges; other frames use the
		// block's own x, width and y.
		WordModelBuilder.Frame host = (plan.table || plan.contentFrame) ? new WordModelBuilder.Frame(rect.x, rect.x + rect.width, rect.y, false) : new WordModelBuilder.Frame(frame.x, frame.x + frame.width, frame.y, false);
		host.out_ = foreign.Get(0);
		// the marker is handed on once, then cleared.
		if (this.listMarkerEmitted)
		{
			host.marker = this.pendingListMarker;
			this.pendingListMarker = null;
		}
		if (spans > 1)
		{
			// a frame over several pages is split by page.
			int first = plan.firstPage;
			host.page = first;
			host.splitter = new WordModelBuilder.Anon_PageSplitter_6(this, host, foreign, first);
		}
		// insideTable stays set while the content converts, so nested frames are not planned again
		// as text boxes.
		bool presentingBefore = this.insideTable;
		this.insideTable = true;
		try
		{
			if (this.catchingUp)
			{
				// a panel's shape alone is the whole of the frame.
			}
			else if (plan.table)
			{
				this.ConvertTable(frame, host);
			}
			else if (!frame.lines.IsEmpty())
			{
				this.EmitLinesWithFloats(frame, host);
			}
			else
			{
				this.Visit((Box)frame, host, null);
			}
		}
		finally
		{
			this.insideTable = presentingBefore;
		}
		for (int s = 0; s < spans; ++s)
		{
			int page2 = plan.firstPage + s;
			Page at = this.segmentPages.Get(JMath.Min(page2, this.segmentPages.Size() - 1));
			WordModel.Shape look = CopyOf(plan.look);
			// say page 0's content ends at 1000 and page 1's starts there, for a frame at 900 that
			// is 600 high. slice 0 covers 900 to 1000, and slice 1 covers 1000 to 1500.
			float before = rect.y + plan.dy;
			float after = before + rect.height;
			// a frame on one page keeps its full extent, even past the content area.
			float top = spans > 1 ? JMath.Max(before, at.GetContentTop()) : before;
			float bottom = spans > 1 ? JMath.Min(after, at.GetContentBottom()) : after;
			// an unpainted slice that runs on into its next slice reaches down
			// as far as its content does.
			if (spans > 1 && s < spans - 1 && plan.look.fill < 0 && plan.look.line == null && plan.look.gradient == null)
			{
				bottom = JMath.Max(bottom, JMath.Min(after, MaxLineBottom(frame, top, at.GetContentBottom())));
			}
			// slices thinner than half a unit are skipped, and their block lists are dropped.
			if (bottom - top < 0.5f)
			{
				continue;
			}
			// a border is drawn on its centre line.
			float outset = look.line != null ? frame.border.top / 2 : 0;
			PageSize size = this.ScaledPageSize(at);
			// a border 4 wide moves the shape in by 2 and makes it 4 narrower, so the drawn line
			// lands on the laid-out edge.
			look.x = this.ToTwips(size.GetMarginLeft() + rect.x + plan.dx + outset);
			look.y = this.ToTwips(size.GetMarginTop() + top - at.GetContentTop() + outset);
			look.width = this.ToTwips(rect.width - (2 * outset));
			look.height = this.ToTwips(bottom - top - (2 * outset));
			// only the first slice keeps the top inset.
			if (s > 0)
			{
				look.insetTop = 0;
			}
			if (plan.table)
			{
				// a table's shape is widened by its widest border and some slack
				// on every side, and by a little more along the bottom.
				int slack = this.ToTwips(JMath.Max(JMath.Max(frame.border.left, frame.border.right), JMath.Max(frame.border.top, frame.border.bottom)) + 3);
				look.x -= slack;
				look.y -= slack;
				look.width += 2 * slack;
				look.height += (2 * slack) + (JMath.Abs(plan.rotation) > 0.01f ? 0 : this.ToTwips(12));
				look.insetLeft += slack;
				look.insetTop += s == 0 ? slack : 0;
				look.insetRight += slack;
			}
			else if (spans == 1)
			{
				this.SpanningFrontier(frame, rect, look);
			}
			look.blocks = foreign.Get(s);
			look.props = new WordModel.RunProps();
			// a turned frame, or one holding a table, also carries an image of itself.
			bool vector = plan.table;
			// a table anywhere in this slice's blocks also calls for an image.
			foreach (WordModel.Block block in look.blocks)
			{
				vector |= block is WordModel.Table;
			}
			if (JMath.Abs(plan.rotation) > 0.01f || vector)
			{
				// the image uses the plan's own transform, or failing that the style's transform;
				// with neither, it is clipped to the slice.
				AffineTransform over = plan.regionTransform != null ? plan.regionTransform : NonIdentityTransform(frame, frame.style);
				Rectangle2D bounds = over != null ? over.CreateTransformedShape(rect).GetBounds2D() : new Rectangle2D.Float(rect.x, top, rect.width, bottom - top);
				WordModel.Image image = plan.regionTransform != null ? this.SnapshotTransformed(frame, plan.regionTransform, bounds) : over != null ? this.SnapshotCropped((Box)frame, bounds) : this.SnapshotClipped(frame, bounds);
				if (image != null)
				{
					look.fallback = this.AnchorImage(image, bounds, at);
				}
			}
			// the first slice goes through PlaceInline at its top; every other slice becomes an
			// overlay on its page.
			if (s == 0)
			{
				this.PlaceInline(look, top, page2, page);
			}
			else
			{
				this.AddPageOverlay(at, look);
			}
		}
	}

	/// <summary>
	/// position, size, blocks, props and fallback are left out, because each slice sets them
	/// afterwards.
	/// </summary>
	private static WordModel.Shape CopyOf(WordModel.Shape look)
	{
		// each page slice gets a copy of the look of its own.
		return new WordModel.Shape() { rotation = look.rotation, radius = look.radius, fill = look.fill, fillAlpha = look.fillAlpha, gradient = look.gradient, line = look.line, shadowColor = look.shadowColor, shadowDx = look.shadowDx, shadowDy = look.shadowDy, shadowBlur = look.shadowBlur, shadowAlpha = look.shadowAlpha, shadowSpread = look.shadowSpread, behind = look.behind, insetLeft = look.insetLeft, insetTop = look.insetTop, insetRight = look.insetRight, insetBottom = look.insetBottom, middle = look.middle };
	}

	/// <summary>
	/// widens an unpainted, unturned single-page shape out to where the frame actually paints.
	/// paint is read as left, top, right and bottom.
	/// </summary>
	private void SpanningFrontier(BlockBox frame, Rectangle2D.Float rect, WordModel.Shape look)
	{
		float[] paint = this.renderedDocument.GetPainter().ExtentOf(frame);
		if ((paint == null) || (paint[2] <= paint[0]) || look.fill >= 0 || look.line != null || look.shadowColor >= 0 || JMath.Abs(look.rotation) > 0.01f)
		{
			return;
		}
		float eps = 0.5f;
		// for a rect at x 10 and 100 wide, with paint from 4 to 120, the shape grows 6 to the left
		// and 10 to the right.
		float left = JMath.Max(0, rect.x - paint[0]);
		float top = JMath.Max(0, rect.y - paint[1]);
		float right = JMath.Max(0, paint[2] - (rect.x + rect.width));
		float bottom = JMath.Max(0, paint[3] - (rect.y + rect.height));
		if (left > eps || top > eps || right > eps || bottom > eps)
		{
			look.x -= this.ToTwips(left);
			look.y -= this.ToTwips(top);
			look.width += this.ToTwips(left) + this.ToTwips(right);
			look.height += this.ToTwips(top) + this.ToTwips(bottom);
			look.insetTop += this.ToTwips(top);
			// start alignment takes the left growth as inset. the other compared keyword takes
			// only the difference: with 6 and 10 the right inset gains 4. any other alignment
			// takes the right growth.
			string align = frame.style == null ? baa.bgq.M() : frame.style.Keyword(baa.bgq.aHA());
			if (this.IsStartAligned(frame))
			{
				look.insetLeft += this.ToTwips(left);
			}
			else if (JString.Equals(align, baa.bgq.Lf()))
			{
				look.insetLeft += this.ToTwips(JMath.Max(0, left - right));
				look.insetRight += this.ToTwips(JMath.Max(0, right - left));
			}
			else
			{
				look.insetRight += this.ToTwips(right);
			}
		}
	}

	/// <summary>
	/// a frame holding captured or vertical frames becomes a panel, unless it is transformed or
	/// needs a painted background. it is planned as an inner frame, so the nested-frame check in
	/// Plan does not reject it.
	/// </summary>
	private WordModelBuilder.TextBoxPlan Panel(BlockBox frame)
	{
		if (!this.HoldsArc(frame) || NonIdentityTransform(frame, frame.style) != null || this.NeedsPaintedBackground(frame))
		{
			return null;
		}
		return this.Plan(frame, null, true);
	}

	/// <summary>
	/// collects atomic inline blocks that are not captured, looking down through inline boxes only.
	/// </summary>
	private void Spans(Box box, List<BlockBox> into)
	{
		foreach (Box child in box.GetChildren())
		{
			if (child is BlockBox && ((BlockBox)child).atomicInline && !this.IsCaptured(child))
			{
				into.Add((BlockBox)child);
			}
			else if (child is InlineBox)
			{
				this.Spans(child, into);
			}
		}
	}

	/// <summary>
	/// true when any descendant is captured or has vertical glyphs.
	/// </summary>
	private bool HoldsArc(Box box)
	{
		foreach (Box child in box.GetChildren())
		{
			if ((this.IsCaptured(child) || (child is BlockBox && ((BlockBox)child).verticalGlyphs != null) || this.HoldsArc(child)))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// builds the shape's fill, gradient, border, corner radius, shadow and position for one page,
	/// or returns null when something cannot be matched.
	/// </summary>
	private WordModel.Shape Painted(BlockBox frame, Rectangle2D.Float rect, float shiftX, float shiftY, int page)
	{
		ComputedStyle style = frame.style;
		CssValue backdrop = style.Get(baa.bgq.aHa());
		WordModel.Gradient gradient = null;
		if ((backdrop != null) && !backdrop.IsNone())
		{
			// the padding box, placed relative to the given rectangle.
			Rectangle2D.Float border = frame.BorderRect();
			Rectangle2D.Float padding = frame.PaddingRect();
			Rectangle2D.Float paddingRect = new Rectangle2D.Float(rect.x + padding.x - border.x, rect.y + padding.y - border.y, padding.width, padding.height);
			// when a background image is set but no gradient can be made from it, the whole look
			// is rejected.
			gradient = GradientOf(style, rect, paddingRect);
			if (gradient == null)
			{
				return null;
			}
		}
		WordModel.Shape look = new WordModel.Shape();
		look.gradient = gradient;
		float edge = frame.border.top;
		if ((edge > 0 || frame.border.left > 0 || frame.border.bottom > 0 || frame.border.right > 0))
		{
			// the shape takes one line only, so all four sides must match.
			WordModel.Border top = this.ToWordBorder(style, baa.bgq.Mm(), edge);
			WordModel.Border[] sides = new WordModel.Border[] { this.ToWordBorder(style, baa.bgq.Lg(), frame.border.right), this.ToWordBorder(style, baa.bgq.Mn(), frame.border.bottom), this.ToWordBorder(style, baa.bgq.mb(), frame.border.left) };
			foreach (WordModel.Border side in sides)
			{
				if (top == null || side == null || side.width8 != top.width8 || side.color != top.color || !JString.Equals(side.style, top.style))
				{
					return null;
				}
			}
			look.line = top;
		}
		if (HasBackgroundColor(style))
		{
			Color background = style.Color(baa.bgq.aar());
			// the mask keeps the low 24 bits, the colour without alpha, and the alpha is stored
			// apart.
			look.fill = background.GetRGB() & 16777215;
			look.fillAlpha = background.GetAlpha();
		}
		// the largest corner radius is used, at most half the shorter side.
		string[] corners = new string[] { baa.bgq.aHB(), baa.bgq.aHb(), baa.bgq.aHC(), baa.bgq.aHc() };
		float surface = 0;
		foreach (string corner in corners)
		{
			// with corners up to 20 on a 100 by 30 rect, the radius becomes min(20, 15), which is
			// 15.
			surface = JMath.Max(surface, style.Length(corner, rect.width, 0));
		}
		look.radius = this.ToTwips(JMath.Min(surface, JMath.Min(rect.width, rect.height) / 2));
		this.ApplyBoxShadow(style, look);
		Page at = this.segmentPages.Get(JMath.Min(page, this.segmentPages.Size() - 1));
		PageSize size = this.ScaledPageSize(at);
		// a border is drawn on its centre line.
		float outset = look.line != null ? edge / 2 : 0;
		// the position is measured from the page margin and the content top, like a slice in
		// ReferenceTextBox.
		look.x = this.ToTwips(size.GetMarginLeft() + rect.x + shiftX + outset);
		look.y = this.ToTwips(size.GetMarginTop() + rect.y + shiftY - at.GetContentTop() + outset);
		look.width = this.ToTwips(rect.width - (2 * outset));
		look.height = this.ToTwips(rect.height - (2 * outset));
		return look;
	}
}
