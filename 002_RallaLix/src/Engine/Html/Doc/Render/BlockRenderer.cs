/*
 * Lays out, measures, paginates and paints a block-level box of the renderer tree. Child renderers
 * are flowed into a list of rows: line rows, one BlockRowRenderer per block child, or flex rows.
 * Left and right floats and absolutely positioned descendants are kept in separate lists and
 * placed against those rows. Widths come from GetMinWidth, which caches results keyed on a static
 * tree counter and the style counter, and from GetMaxWidth, which runs a full Layout inside a
 * temporary max-content Context; Layout decides whether percentage-width children need a shared
 * base, then calls DoLayout, which reads the container width from the document's Context and
 * returns an RStatus asking the parent for more width when content does not fit.
 * AlignContentToPageBreaks, FindAutoPageBreaks, DoesNotPrintToPage and Render walk the laid-out
 * rows, floats and absolute children inside the same stack of Context containers, so every
 * EnterContainer is paired with an ExitContainer on each path.
 */
using RallaLix.Engine.Cache.Img;
using RallaLix.Engine.Html.Doc.Css;
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Parser;
using RallaLix.Engine.Pdf.Encryption;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Concurrent.Atomic;

namespace RallaLix.Engine.Html.Doc.Render
{
	/// <summary>
	/// A block box that is also an InlineItem, so a row can hold it as a single item and call
	/// AssignToRow, GetBaseline and GetFirstContentChar on it. List items, fieldsets, table cells
	/// and text areas change its behaviour through type checks inside this class and through
	/// virtual hooks such as StartTag and EndTag.
	/// </summary>
	public class BlockRenderer : BoxRenderer, InlineItem
	{
		/// <summary>Hidden strings: their names do not state their text; never filled.</summary>
		private static string[] slots;

		/// <summary>
		/// Floor shared by several width computations: GetLineRectForWidth uses it as the smallest
		/// line height and the smallest requested width, and DoLayout falls back to it when less
		/// than one unit of width is left.
		/// </summary>
		public const float MIN_ROW_WIDTH = 1.0f;

		/// <summary>
		/// Start of the log text given when layout stops retrying an element, and of the marker
		/// runs around DOCX note references.
		/// </summary>
		private static string GENERATE_PARTIAL => slots[0];

		/// <summary>
		/// Compared with the category that JCharacter.GetType returns for the character after a
		/// candidate break in IsBreakOpportunity; a following character in one of these three
		/// categories rules out a break, unless an earlier test in that method already allowed it.
		/// </summary>
		private const int END_PUNCTUATION = 22;

		private const int OTHER_PUNCTUATION = 24;

		private const int FINAL_QUOTE_PUNCTUATION = 30;

		/// <summary>
		/// Static, and so shared by every BlockRenderer: a change anywhere invalidates every cached
		/// min width. AddChild, MoveChildUp, ResetMinWidth and SetCyclicPercentBase increment it;
		/// GetMinWidth reads it before and after measuring, and keeps a base-dependent result only
		/// when no increment happened in between.
		/// </summary>
		private static readonly AtomicLong TREE_MOD_COUNT = new AtomicLong();

		/// <summary>
		/// Child renderers in insertion order. AddChild creates the list lazily, so null means no
		/// children, and the methods below test for null before iterating. Absolutely positioned
		/// boxes that get wrapped, table parts and display:none elements are not stored here.
		/// </summary>
		protected internal ArrayList<Renderer> children;

		protected internal RowRenderer currentRow;

		/// <summary>
		/// Rows produced by the last DoLayout, top to bottom; reverse flex layouts reverse and
		/// restack them. DoLayout clears and refills this list on each pass, and pagination and
		/// painting iterate it in order.
		/// </summary>
		protected internal ArrayList<RowRenderer> rows;

		/// <summary>
		/// Left floats placed during DoLayout. Their offset and size feed FloatCalc, CalcHeight and
		/// PlaceAttachedFloats, and Render paints them after the rows.
		/// </summary>
		protected internal ArrayList<FloatingElementRenderer> leftFloats;

		/// <summary>
		/// Right-float counterpart of leftFloats. Offsets are measured from the left content edge,
		/// so the end of DoLayout shifts them left when the content width shrinks.
		/// </summary>
		protected internal ArrayList<FloatingElementRenderer> rightFloats;

		/// <summary>
		/// Absolutely positioned descendants for which this box is the owner. AddAbsChild adds here
		/// only when this box is the body, is positioned, or is page markup. The list is sorted by
		/// z-index after layout, which sets the painting order in Render.
		/// </summary>
		protected internal ArrayList<AbsolutePositionedRenderer> abs;

		/// <summary>
		/// Used as the number of single-unit steps GetLineRectForWidth walks back upward, and
		/// passed as a height to StartCell for tagged table cells.
		/// </summary>
		private float defaultHeight = 20;

		/// <summary>
		/// Bottom of the last row or float, measured by CalcHeight at the end of DoLayout. It is
		/// compared with height to choose vertical alignment and to decide whether height grows to
		/// fit.
		/// </summary>
		protected internal float contentHeight;

		/// <summary>
		/// True when DoLayout keeps a fixed height that is smaller than the content;
		/// AlignContentToPageBreaks then leaves height as it is instead of growing it to the
		/// shifted content.
		/// </summary>
		private bool variableHeight;

		/// <summary>
		/// Horizontal position inside the row, set through SetX. Render, pagination and
		/// DoesNotPrintToPage enter it as the first container offset, and GetAbsHorizontalPosition
		/// adds it to the parent's position.
		/// </summary>
		protected internal float x;

		/// <summary>
		/// Extra vertical shift of the rows when the box is taller than its content and aligned
		/// middle or bottom. Render, DoesNotPrintToPage and both pagination passes enter it as a
		/// separate container, and GetAbsVerticalPosition adds it.
		/// </summary>
		protected internal int valignOffset;

		/// <summary>
		/// -32768 from the initializer and -1 after ResetMinWidth both mean not computed.
		/// GetMinWidth trusts only a value of zero or more, and stores one only when the result
		/// does not depend on the base width.
		/// </summary>
		protected internal int minWidth = -32768;

		/// <summary>
		/// Cached result of GetMaxWidth. Any value of zero or below makes GetMaxWidth run the
		/// max-content layout again; ResetMinWidth does not clear it.
		/// </summary>
		protected internal int maxWidth = -32768;

		/// <summary>
		/// Keys of a small ring cache for base-dependent min widths: mw_cyclicPercentBase[i] is the
		/// base that produced mw_minWidth[i], and only the first mw_size entries are valid.
		/// </summary>
		private float[] mw_cyclicPercentBase;

		private int[] mw_minWidth;

		/// <summary>
		/// Number of valid ring entries, at most CACHED_MWS; set back to 0 whenever the tree or
		/// style counter moves.
		/// </summary>
		private int mw_size;

		/// <summary>
		/// Next slot to overwrite once the ring is full. It keeps growing and is reduced modulo
		/// CACHED_MWS where it is used.
		/// </summary>
		private int mw_index;

		private const int CACHED_MWS = 4;

		/// <summary>
		/// Counter values recorded when the ring was filled; a mismatch with the current counters
		/// empties the ring.
		/// </summary>
		private long mw_modCount = 0;

		private long mw_styleModCount = 0;

		/// <summary>
		/// Together with the two fields below, records the parent height, container width and phase
		/// of the last DoLayout that ran to the end. When all three match, the next call returns OK
		/// without laying out again. -256 * 640 is -163840, the value the constructor and
		/// ForgetLastLayout use to mark that no previous layout exists.
		/// </summary>
		private float availableHeightOfLastContext = -256 * 640;

		private float lastContext_containerWidth = -256 * 640;

		private ReflowPhase? lastContext_phase;

		protected internal bool useAwt = false;

		/// <summary>
		/// Cached lowest bottom edge of absolutely positioned content; -32768 means not computed.
		/// ForgetAbsorption resets it to that value at the start and end of DoLayout and after
		/// pagination.
		/// </summary>
		private int absPositionedBottomEdge = -32768;

		/// <summary>
		/// Set by DoLayout(phase) when it returns early without laying out. The DoLayout overload
		/// that assigned shared percentage bases then writes the children's previous bases back.
		/// </summary>
		private bool cyclicPercentRetry;

		/// <summary>
		/// Set when DoLayout had to wrap content onto an extra row. A parent that shrink-wraps
		/// reads it to widen itself and to pass the flag upward.
		/// </summary>
		public bool softWrapped;

		/// <summary>
		/// True during the pass in which the shared percentage base is applied. While it is set, a
		/// compact box that wrapped is not widened to its maxWidth at the end of DoLayout.
		/// </summary>
		private bool applyingComputedWidth;

		public static long TreeModCount()
		{
			// Gives other renderers the same counter value that GetMinWidth compares against.
			return TREE_MOD_COUNT.Get();
		}

		public BlockRenderer(Element element)
			: base(element)
		{
			// Repeats the field initial values. The width and height sentinels -163840 equal -256
			// * 640, so both mark "no previous layout" for the skip check in DoLayout.
			defaultHeight = 20;
			minWidth = -32768;
			maxWidth = -32768;
			lastContext_containerWidth = -163840;
			availableHeightOfLastContext = -163840;
			absPositionedBottomEdge = -32768;
		}

		public override bool IsUseAwt()
		{
			return useAwt;
		}

		public override Renderer SetUseAwt(bool useAwt)
		{
			this.useAwt = useAwt;
			// Returns this so the call can be chained.
			return this;
		}

		protected internal virtual int GetNumberInParentList()
		{
			return 0;
		}

		public override Renderer GetChildAt(int i)
		{
			// Returns null when there are no children or i is at or past the end of the list.
			return (children == null || children.Size() <= i) ? null : children.Get(i);
		}

		public override Renderer AddChild(Renderer renderer)
		{
			// Null renderers and elements with display none are dropped and produce no rows; null
			// tells the caller nothing was added.
			if (renderer == null || (renderer.element != null && renderer.element.GetDisplayType() == CSSName.NONE))
			{
				return null;
			}
			// Table columns, column groups, cells, rows, sections and captions are rejected here
			// and return null.
			if (renderer is TableColumnRenderer || renderer is TableColgroupRenderer)
			{
				return null;
			}
			if (renderer is TableCellRenderer || renderer is TableRowRenderer || renderer is TableSectionRenderer || renderer is TableCaptionRenderer)
			{
				return null;
			}
			// An absolutely positioned box is wrapped, registered with the render context, and
			// handed to the nearest owning ancestor through AddAbsChild; it is returned but not
			// stored in children. Unless both coordinates are given, an in-flow AnchorRenderer is
			// added at this point and linked to the wrapper through AddPositionAnchor.
			if (renderer.element.IsAbsPositioned() && renderer is BoxRenderer && !(renderer is AnchorRenderer))
			{
				AbsolutePositionedRenderer absR = new AbsolutePositionedRenderer((BoxRenderer)renderer, this);
				((TargetRenderContext)GetContext()).AddAbsWrapper((BoxRenderer)renderer, absR);
				BlockRenderer owner = AddAbsChild(absR);
				if (!renderer.element.HasBothCoordinates())
				{
					AnchorRenderer pos = new AnchorRenderer(renderer.element);
					pos.SetAbsRenderer((BoxRenderer)renderer);
					pos.SetOwner(owner);
					AddChild(pos);
					absR.AddPositionAnchor(pos);
				}
				return renderer;
			}
			// Page markup gets an in-flow AnchorRenderer added ahead of it and linked through
			// AddPositionAnchor; the markup renderer itself is still appended below.
			if (renderer is PageMarkupRenderer)
			{
				AnchorRenderer anchor = new AnchorRenderer(renderer.element);
				AddChild(anchor);
				((PageMarkupRenderer)renderer).AddPositionAnchor(anchor);
			}
			if (children == null)
			{
				children = new ArrayList<Renderer>();
			}
			// Any structural change bumps the shared counter, so cached min widths are recomputed.
			TREE_MOD_COUNT.IncrementAndGet();
			children.Add(renderer);
			renderer.SetParent(this);
			return renderer;
		}

		/// <summary>
		/// Moves renderer up one place only when it is the last child and there are at least two
		/// children. Example: children [a, b, c] with renderer c become [a, c, b]; any other
		/// renderer stays where it is.
		/// </summary>
		public override void MoveChildUp(Renderer renderer)
		{
			if (renderer == null)
			{
				return;
			}
			if (children != null && children.Size() > 1)
			{
				if (children.Get(children.Size() - 1) == renderer)
				{
					TREE_MOD_COUNT.IncrementAndGet();
					children.Remove(children.Size() - 1);
					children.Add(children.Size() - 1, renderer);
				}
			}
		}

		/// <summary>
		/// Depth-first search for the box whose element is the parent of renderer's element: this
		/// box first, then each BoxRenderer child in order. The first match is returned, or null.
		/// </summary>
		public override BoxRenderer FindParentRenderer(Renderer renderer)
		{
			if (renderer == null || renderer.element == null)
			{
				return null;
			}
			if (renderer.element.GetParent() == element)
			{
				return this;
			}
			if (children != null && !children.IsEmpty())
			{
				foreach (Renderer child in children)
				{
					if (child is BoxRenderer)
					{
						BoxRenderer r = ((BoxRenderer)child).FindParentRenderer(renderer);
						if (r != null)
						{
							return r;
						}
					}
				}
			}
			return null;
		}

		public override BlockRenderer AddAbsChild(AbsolutePositionedRenderer child)
		{
			// Climbs parents until it finds a box that may own absolutely positioned children
			// (body, absolute, relative or page markup), stores the child there and returns that
			// box. If it reaches a renderer with no parent first, it returns null.
			if (IsBody() || IsAbsPositioned() || IsRelPositioned() || this is PageMarkupRenderer)
			{
				if (abs == null)
				{
					abs = new ArrayList<AbsolutePositionedRenderer>();
				}
				abs.Add(child);
				return this;
			}
			if (GetParent() == null)
			{
				return null;
			}
			return GetParent().AddAbsChild(child);
		}

		public override int GetChildrenNumber()
		{
			return children != null ? children.Size() : 0;
		}

		protected internal override bool IsTheFirstChild(Renderer renderer)
		{
			// Compares with GetFirstBlockChild, so a leading watermark or blank text is skipped
			// when deciding which child is first.
			return renderer == GetFirstBlockChild();
		}

		protected internal override BoxRenderer GetFirstBlockChild()
		{
			// Skips watermark renderers and blank text, then returns the first remaining child if
			// it is a box. When the first remaining child is not a box, the result is null rather
			// than a later box.
			for (int i = 0; i < GetChildrenNumber(); i++)
			{
				Renderer child = children.Get(i);
				if (IsWatermarkRenderer(child))
				{
					continue;
				}
				if (child is ContentRenderer && ((ContentRenderer)child).IsBlank())
				{
					continue;
				}
				return (child is BoxRenderer) ? ((BoxRenderer)child) : null;
			}
			return null;
		}

		private static bool IsWatermarkRenderer(Renderer r)
		{
			// True only for page markup or anchor renderers whose element carries the watermark
			// tag.
			return (r is PageMarkupRenderer || r is AnchorRenderer) && (r).element != null && (r).element.GetTag() == HtmlConstants.WATERMARK;
		}

		protected internal override BoxRenderer GetNextBlockChild(BoxBaseRenderer current)
		{
			// Looks only at the immediate next sibling and does no watermark or blank skipping.
			// Returns null when current is not a child, is the last child, or the next child is
			// not a box.
			if (children == null)
			{
				return null;
			}
			int currentIdx = children.IndexOf(current);
			if (currentIdx < 0 || currentIdx == GetChildrenNumber() - 1)
			{
				return null;
			}
			Renderer nextChild = children.Get(currentIdx + 1);
			return (nextChild is BoxRenderer) ? ((BoxRenderer)nextChild) : null;
		}

		protected internal override BoxRenderer GetPrevBlockChild(BoxBaseRenderer current)
		{
			// Mirror of GetNextBlockChild for the immediate previous sibling; the local named
			// nextChild holds the previous child.
			if (children == null)
			{
				return null;
			}
			int currentIdx = children.IndexOf(current);
			if (currentIdx <= 0)
			{
				return null;
			}
			Renderer nextChild = children.Get(currentIdx - 1);
			return (nextChild is BoxRenderer) ? ((BoxRenderer)nextChild) : null;
		}

		protected internal override BoxRenderer GetLastBlockChild()
		{
			// Same skipping as GetFirstBlockChild, scanning from the end.
			for (int i = GetChildrenNumber() - 1; i >= 0; i--)
			{
				Renderer child = children.Get(i);
				if (IsWatermarkRenderer(child))
				{
					continue;
				}
				if (child is ContentRenderer && ((ContentRenderer)child).IsBlank())
				{
					continue;
				}
				return (child is BoxRenderer) ? ((BoxRenderer)child) : null;
			}
			return null;
		}

		protected internal override bool IsListItem()
		{
			return this is ListItemRenderer;
		}

		protected internal override bool IsList()
		{
			// Tags are compared by reference with the shared HtmlConstants values; only UL and OL
			// count, not list items.
			if (GetElement() != null)
			{
				if (GetElement().GetTag() == HtmlConstants.UL || GetElement().GetTag() == HtmlConstants.OL)
				{
					return true;
				}
			}
			return false;
		}

		protected internal override bool IsTheLastChild(Renderer renderer)
		{
			return renderer == GetLastBlockChild();
		}

		public virtual bool IsTheFirstRow(RowRenderer rr)
		{
			// False for a box with no rows yet, that is, before its first DoLayout.
			return !(rows == null || rows.IsEmpty()) && rows.Get(0) == rr;
		}

		public override int GetMaxWidth(float base_)
		{
			// Returns the max-content width rounded up. The box is laid out in the MaxWidth phase
			// inside a fresh Context whose container width is base_ and whose maxContentMeasure
			// flag is set, and then the original Context is set back on the document. The first
			// positive result is cached in maxWidth and returned on later calls whatever base_ is.
			// Example: a layout width of 120.2 gives 121.
			if (maxWidth > 0)
			{
				return maxWidth;
			}
			float userSpaceHeight = element.GetDocument().GetUserSpaceHeight();
			Context context = GetContext();
			Context maxContentContext = new Context(context.pd4ml, (TargetRenderer)null, base_, userSpaceHeight, useAwt);
			maxContentContext.maxContentMeasure = true;
			GetElement().GetDocument().SetContext(maxContentContext);
			ReflowPhase? phase = ReflowPhase.MaxWidth;
			try
			{
				// An IOException from layout is ignored and the width reached so far is used;
				// ForcedTerminationException is passed on to the caller.
				Layout(phase);
			}
			catch (ForcedTerminationException e)
			{
				throw e;
			}
			catch (System.IO.IOException)
			{
			}
			// Page breaks are copied between the measuring Context and the original before the
			// original is set back on the document.
			CopyPageBreaks(context, maxContentContext);
			GetElement().GetDocument().SetContext(context);
			// GetWidth returns contentWidth, so the cached value excludes borders, padding and
			// margins.
			maxWidth = (int)(float)System.Math.Ceiling(GetWidth());
			return maxWidth;
		}

		public override void ReLayout(float base_)
		{
			// Lays the box out again in the ApplyComputed phase with base_ as the container width,
			// inside a fresh Context; DoLayout calls it on children that have percentage widths.
			// The finally block resets the container width, copies page breaks back and restores
			// the previous Context even when layout throws.
			float h = element.GetDocument().GetUserSpaceHeight();
			Context oldContext = GetContext();
			Context context = new Context(oldContext.pd4ml, (TargetRenderer)null, 32767, h, useAwt);
			GetElement().GetDocument().SetContext(context);
			// The fresh Context starts at 32767 wide; SetNewContainerWidth then sets the width
			// that children read.
			context.SetNewContainerWidth(base_);
			ReflowPhase? phase = ReflowPhase.ApplyComputed;
			try
			{
				Layout(phase);
			}
			catch (System.IO.IOException)
			{
			}
			finally
			{
				context.ResetNewContainerWidth();
				CopyPageBreaks(oldContext, context);
				GetElement().GetDocument().SetContext(oldContext);
			}
		}

		public override int GetOuterMinWidth(float base_)
		{
			// Min width plus this box's horizontal extent.
			return GetMinWidth(base_) + HorizontalExtent();
		}

		public override float GetContentWidth()
		{
			// Width actually used by the rows. For each block row it takes the larger of the
			// item's outer width and its content width plus extent; for each line row, the row's
			// min width against availableWidth. Page markup items are left out, and with no rows
			// the base class value is used.
			if (rows == null || rows.IsEmpty())
			{
				return base.GetContentWidth();
			}
			float width = 0;
			foreach (RowRenderer rr in rows)
			{
				if (rr is BlockRowRenderer)
				{
					InlineItem item = ((BlockRowRenderer)rr).item;
					if (item != null && !(item is PageMarkupRenderer))
					{
						width = (float)System.Math.Max(width, ((BlockRowRenderer)rr).item.GetOuterWidth());
						if (((BlockRowRenderer)rr).item is BoxRenderer)
						{
							width = (float)System.Math.Max(width, ((BoxRenderer)((BlockRowRenderer)rr).item).GetContentWidth() + ((BoxRenderer)((BlockRowRenderer)rr).item).HorizontalExtent());
						}
					}
				}
				else
				{
					width = (float)System.Math.Max(width, rr.GetMinWidth(availableWidth));
				}
			}
			return width;
		}

		public override void ResetMinWidth()
		{
			// Marks this box and every BoxRenderer below it as unmeasured (-1) and bumps the
			// shared counter, so both minWidth and the ring cache are recomputed on the next
			// GetMinWidth.
			TREE_MOD_COUNT.IncrementAndGet();
			minWidth = -1;
			contentWidth = -1;
			outerWidth = -1;
			if (children != null)
			{
				foreach (Renderer child in children)
				{
					if (child is BoxRenderer)
					{
						((BoxRenderer)child).ResetMinWidth();
					}
				}
			}
		}

		protected internal virtual bool IsPercentFlexBasis()
		{
			return false;
		}

		/// <summary>
		/// Computes the narrowest content width (without borders and padding) this box can be
		/// given. Its own width, flex basis and min-width set a starting value; children are
		/// measured unless a fixed width settles the answer. A result that does not depend on base_
		/// is stored in minWidth and then returned for any base; a result that does is kept in the
		/// ring cache keyed by base_.
		/// </summary>
		public override int GetMinWidth(float base_)
		{
			if (minWidth >= 0)
			{
				return minWidth;
			}
			// In top-to-bottom, right-to-left writing the min width is one line height, and it is
			// stored.
			if (IsTBRL())
			{
				return minWidth = (int)Style().GetLineHeight();
			}
			// hasCyclicMW marks a result that depends on base_ (auto or percentage width,
			// shrinkable flex item), which must not be stored in minWidth.
			bool hasCyclicMW = false;
			float mw = 0;
			// With border-box sizing, width values include border and padding, so that extent is
			// subtracted from them below.
			int myBorderAndPadding = IsBoxSized() ? HorizontalBoxExtent() : 0;
			base_ = (float)System.Math.Max(0, base_);
			long curTreeModCount = TREE_MOD_COUNT.Get();
			long curStyleModCount = RallaLix.Engine.Html.Doc.Style.ModCount();
			// The ring cache is valid only while neither counter has moved since it was filled;
			// otherwise it is emptied before measuring.
			if (curTreeModCount != mw_modCount || curStyleModCount != mw_styleModCount)
			{
				mw_size = 0;
			}
			else
			{
				for (int i = 0; i < mw_size; i++)
				{
					// Exact float comparison, so only the very same base_ hits the cache.
					if (mw_cyclicPercentBase[i] == base_)
					{
						return mw_minWidth[i];
					}
				}
			}
			// originalBase is kept because base_ may be replaced by this box's own width before
			// the children are measured, while the cache must be keyed by the caller's base.
			float originalBase = base_;
			bool keepBase = false;
			if (!IsTableCell())
			{
				Length width = GetWidthObj();
				if (width.IsAuto() || width.IsPercentOrCalculated())
				{
					hasCyclicMW = true;
				}
				if (IsFlexibleItem())
				{
					Length fb = Style().FlexBasis();
					// A flex item that can shrink ignores its own width, so its min width comes
					// from its children and depends on the base.
					if (Length.ComputeValue(Style().FlexShrink(), 1, element) > 0)
					{
						hasCyclicMW = true;
						width = Length.UNDEFINED;
					}
					else if (!fb.IsAuto())
					{
						// A zero flex basis is replaced by a tiny positive length, and the result
						// is marked base-dependent.
						if (fb.IsZero())
						{
							fb = GetLengthFactory().Instance(.001f);
							hasCyclicMW = true;
						}
						if (fb.IsPercentOrCalculated())
						{
							hasCyclicMW = true;
						}
						width = fb;
					}
					else if (width.IsPercentOrCalculated() && NoFlexWrap())
					{
						hasCyclicMW = true;
						width = Length.UNDEFINED;
					}
				}
				// A definite non-percentage width or flex basis gives the starting value directly
				// and sets keepBase, which skips measuring the children. Example: width 200 with
				// border-box sizing and 20 of border plus padding gives mw 180.
				if (!width.IsUndefined() && !width.IsPercentOrCalculated())
				{
					keepBase = !width.IsPercentOrCalculated();
					mw = Length.ComputeValue(width, base_, element) - myBorderAndPadding;
				}
				else if (IsBody())
				{
					mw = ((int)base_) - HorizontalExtent();
				}
				else if (!width.IsPercentOrCalculated() && !width.IsUndefined() && !KeepCompact() && !GetParent().IsTableCell())
				{
					mw = ((int)base_) - HorizontalExtent();
				}
				// min-width is ignored while a shared percentage base makes it cyclic; otherwise
				// it raises mw when it is larger.
				width = HasCyclicPercentMinWidth() ? Length.UNDEFINED : GetMinWidthObj();
				if (!width.IsAuto())
				{
					if (width.Value() > 0 || width.IsPercentOrCalculated())
					{
						keepBase = !width.IsPercentOrCalculated();
						if (IsFlexibleItem() && width.IsPercentOrCalculated() && NoFlexWrap())
						{
							hasCyclicMW = true;
						}
						// min-width wins over a smaller width. Example: width 300 with min-width
						// 400 gives 400.
						mw = ((int)(float)System.Math.Max(mw, width.ComputeValue(base_, element) - myBorderAndPadding));
					}
				}
				// A positive own width becomes the base for measuring children.
				if (mw > 0)
				{
					base_ = mw;
				}
			}
			if (children != null)
			{
				// Children are measured for table cells, and for any box where no fixed width or
				// fixed min-width set keepBase.
				if (IsTableCell() || !keepBase)
				{
					System.Collections.Generic.IEnumerator<Renderer> it = children.GetEnumerator();
					bool flexNoWrap = false;
					if (IsFlexibleBox())
					{
						Style.EFlexWrap? flx = Style().FlexWrap();
						flexNoWrap = flx == RallaLix.Engine.Html.Doc.Style.EFlexWrap.FlexNoWrap;
					}
					// In a no-wrap flex container all children share one line, so their outer min
					// widths add up. Example: children of 50, 60 and 70 give at least 180.
					if (flexNoWrap)
					{
						float sum = 0;
						while (it.MoveNext())
						{
							Renderer child = it.Current;
							sum += child.GetOuterMinWidth(IsTableCell() ? base_ : mw);
						}
						mw = (float)System.Math.Max(mw, sum);
					}
					else
					{
						// Otherwise the widest child wins, except that consecutive no-wrap text
						// children cannot break between them and are summed in rMergin. Example:
						// adjacent no-wrap texts of 40 and 30 give at least 70; any other child
						// restarts the sum at 0.
						float tempMW = mw;
						int childPosition = -1;
						float rMergin = 0;
						while (it.MoveNext())
						{
							Renderer child = it.Current;
							childPosition++;
							float childOuterMinWidth = child.GetOuterMinWidth(IsTableCell() ? base_ : tempMW);
							mw = (float)System.Math.Max(mw, childOuterMinWidth);
							if (child is ContentRenderer && child.GetElement() is ContentElement && child.GetElement().WhiteSpace() == RallaLix.Engine.Html.Doc.Style.WhiteSpace.Nowrap)
							{
								rMergin += childOuterMinWidth;
								mw = (float)System.Math.Max(mw, rMergin);
							}
							else
							{
								rMergin = 0;
							}
							if (child is ContentRenderer)
							{
								// Text that ends without whitespace is glued to what follows, so
								// its last token plus the look-ahead width must fit on one line.
								float extraSpace = getTextTokenBreakExtraSpaceMinWidth((ContentRenderer)child, childPosition, IsTableCell() ? base_ : tempMW);
								if (extraSpace > 0)
								{
									mw = ((float)System.Math.Max(mw, ((ContentRenderer)child).GetLastTokenWidth(IsUseAwt()) + extraSpace));
								}
							}
						}
					}
				}
			}
			// Negative starting values, such as a width smaller than border plus padding, are
			// clamped to zero.
			mw = (float)System.Math.Max(0, mw);
			// Base-independent results are stored in minWidth; base-dependent ones go into the
			// ring only if no counter changed during this measurement.
			if (!hasCyclicMW)
			{
				minWidth = (int)mw;
			}
			else if (curTreeModCount == TREE_MOD_COUNT.Get() && curStyleModCount == RallaLix.Engine.Html.Doc.Style.ModCount())
			{
				if (mw_cyclicPercentBase == null)
				{
					mw_cyclicPercentBase = new float[CACHED_MWS];
					mw_minWidth = new int[CACHED_MWS];
				}
				if (curTreeModCount != mw_modCount || curStyleModCount != mw_styleModCount)
				{
					mw_size = 0;
					mw_modCount = curTreeModCount;
					mw_styleModCount = curStyleModCount;
				}
				int pos;
				// Once all CACHED_MWS slots are used, mw_index picks slots 0, 1, 2, 3 in turn.
				// Example: the fifth distinct base replaces slot 0 and the sixth replaces slot 1.
				if (mw_size >= CACHED_MWS)
				{
					pos = mw_index++ % CACHED_MWS;
				}
				else
				{
					pos = mw_size++;
				}
				mw_cyclicPercentBase[pos] = originalBase;
				mw_minWidth[pos] = (int)mw;
			}
			return (int)mw;
		}

		public override void GetDestinationRenderers(Map<string, Renderer> results)
		{
			// Collects destination targets from left floats, then right floats, then rows, testing
			// each container before recursing into it; children are reached only through these
			// laid-out structures.
			if (leftFloats != null)
			{
				foreach (FloatingElementRenderer element in leftFloats)
				{
					TestForDestinations(results, element);
					element.GetDestinationRenderers(results);
				}
			}
			if (rightFloats != null)
			{
				foreach (FloatingElementRenderer element in rightFloats)
				{
					TestForDestinations(results, element);
					element.GetDestinationRenderers(results);
				}
			}
			if (rows != null)
			{
				foreach (RowRenderer rowRenderer in rows)
				{
					TestForDestinations(results, rowRenderer);
					rowRenderer.GetDestinationRenderers(results);
				}
			}
		}

		/// <summary>
		/// Find a possibility to find a line with width of requested_width + offset_x * 2
		/// on presumed width of contentWidth free space (without left and right floats).
		/// 
		/// So if we find a line of necessary width of 100 starting in x = 0 but it has a width
		/// of 40, we can still use it as a starting point for a line of a free width of 20
		/// starting with x = 40 (equivalent to [40..40+20-1=59]).
		/// 
		/// If we find a line of necessary width of 90 starting in x = 10 but it has a width
		/// of 40, we can still use it as a starting point for a line of a free width of 20
		/// starting with x = 50 (equivalent to [10+40=50..50+20=69]).
		/// 
		/// Thus to properly center the text we need to take left and right floats into account.
		/// </summary>
		/// <param name="requested_width"/>
		/// <param name="attachToRow"/>
		/// <param name="rowSplitIndex"/>
		/// <returns>
		/// a rectangle as described to found a possibility to encompass requested width
		/// </returns>
		private LayoutRect GetLineRectForWidth(float requested_width, RowRenderer attachToRow, int rowSplitIndex)
		{
			// The usable width is the smaller of the stored content width and what the container
			// offers minus this box's extents.
			float contentWidth = (float)System.Math.Min(this.contentWidth, availableWidth - HorizontalExtent());
			// With no rows and no floats, the whole width at y 0 is free.
			if (rows == null || rows.IsEmpty())
			{
				if (leftFloats == null || leftFloats.IsEmpty())
				{
					if (rightFloats == null || rightFloats.IsEmpty())
					{
						return new LayoutRect(0, 0, contentWidth, 0);
					}
				}
			}
			// Callers pass the clear mask as rowSplitIndex, so a row that clears floats asks for
			// the full content width.
			if (rowSplitIndex > 0)
			{
				requested_width = contentWidth;
			}
			float lineHeight = (float)System.Math.Max(MIN_ROW_WIDTH, element.GetLineHeight());
			// The search starts at the bottom of attachToRow, or at 0 without one.
			float offset_y = attachToRow == null ? 0 : (attachToRow.pos.Y() + attachToRow.height);
			// Only the most recently added float on each side is checked, and only when it is
			// attached to the same row; its top can push the starting y down.
			if (leftFloats != null)
			{
				if (!leftFloats.IsEmpty())
				{
					FloatingElementRenderer fl = leftFloats.Get(leftFloats.Size() - 1);
					if (fl.attachTo == attachToRow)
					{
						offset_y = (float)System.Math.Max(offset_y, fl.offset.Y());
					}
				}
			}
			if (rightFloats != null)
			{
				if (!rightFloats.IsEmpty())
				{
					FloatingElementRenderer fr = rightFloats.Get(rightFloats.Size() - 1);
					if (fr.attachTo == attachToRow)
					{
						offset_y = (float)System.Math.Max(offset_y, fr.offset.Y());
					}
				}
			}
			// The request is clamped into [MIN_ROW_WIDTH, contentWidth], so the free width below
			// all floats, which is contentWidth, satisfies it.
			if (requested_width < 0)
			{
				requested_width = MIN_ROW_WIDTH;
			}
			if (requested_width > contentWidth)
			{
				requested_width = contentWidth;
			}
			// test, if we find enough width on a current offset
			LayoutTuple f = FloatCalc(offset_y);
			// l and r are the edges of the free span at the current y.
			float l = f.val1;
			float r = f.val2;
			float diff = (float)System.Math.Max(0, r - l);
			float lr = diff;
			float min_x = l;
			float last_diff = lr;
			// When there is not enough room, the search first steps down by whole line heights
			// until the gap is wide enough, then walks back up one unit at a time over
			// defaultHeight units to find the highest y in that last step that still fits. Example
			// with lineHeight and defaultHeight both 20: the gap fits at y 40 but not at 20; y 39
			// down to 34 fit and 33 does not, so the result is y 34.
			if (diff < requested_width)
			{
				// move by lineHeight downwards until enough space is found 
				// on presumed width with left or right floats on the path
				while (true)
				{
					offset_y += lineHeight;
					f = FloatCalc(offset_y);
					l = f.val1;
					r = f.val2;
					diff = (float)System.Math.Max(0, r - l);
					if (!(diff < requested_width))
					{
						break;
					}
				}
				lr = diff;
				min_x = l;
				last_diff = lr;
				// we are in bound of a new row, so continue with per_y_step 1 
				// with the rest we've got
				int count = (int)defaultHeight;
				// min_x and lr are only updated for positions that fit, so the returned span
				// always belongs to a y where the request fits.
				for (int i = count - 1; i >= 0; i--)
				{
					f = FloatCalc(offset_y - lineHeight + (float)i);
					l = f.val1;
					r = f.val2;
					diff = r - l;
					if (diff < requested_width)
					{
						// step back for one unit
						offset_y = offset_y - lineHeight + i + 1;
						break;
					}
					lr = diff;
					min_x = l;
				}
			}
			// The width returned is the whole free span found, which may be wider than requested.
			return new LayoutRect(min_x, offset_y, lr, 0);
		}

		/// <param name="offset_y"/>
		/// <returns>the left and right bounds of the space left free by floats at offset_y</returns>
		private LayoutTuple FloatCalc(float offset_y)
		{
			// Starts from the full usable width and narrows it by every float whose vertical span
			// contains offset_y, both ends inclusive; zero-height floats are ignored. Example:
			// content width 500, a left float at x 0 with outer width 120 and a right float at x
			// 400, both covering y, give (120, 400).
			float sl = 0;
			float sr = (float)System.Math.Min(contentWidth, availableWidth - HorizontalExtent());
			if (leftFloats != null)
			{
				foreach (FloatingElementRenderer fl in leftFloats)
				{
					if (offset_y >= fl.offset.Y() && offset_y <= fl.offset.Y() + fl.size.Height() && fl.size.Height() > 0)
					{
						sl = (float)System.Math.Max(sl, fl.offset.X() + fl.GetOuterWidth());
					}
				}
			}
			if (rightFloats != null)
			{
				foreach (FloatingElementRenderer fr in rightFloats)
				{
					if (offset_y >= fr.offset.Y() && offset_y <= fr.offset.Y() + fr.size.Height() && fr.size.Height() > 0)
					{
						sr = (float)System.Math.Min(sr, fr.offset.X());
					}
				}
			}
			// Only the left edge is clamped at 0, so r - l can be negative; GetLineRectForWidth
			// clamps the difference where it needs a non-negative width.
			return new LayoutTuple((float)System.Math.Max(0, sl), sr);
		}

		private static bool IsNotVisibleBlock(Renderer r)
		{
			// A box whose height plus vertical extent is not positive takes no row space;
			// renderers that are not boxes are never treated as invisible here.
			if (!(r is BoxRenderer))
			{
				return false;
			}
			BoxRenderer br = (BoxRenderer)r;
			return br.height + br.VerticalExtent() <= 0;
		}

		public override void ResetLayout()
		{
			// Resets rows and float renderers and empties those lists. Absolute children and the
			// children list are left as they are.
			if (rows != null)
			{
				foreach (RowRenderer row in rows)
				{
					row.ResetLayout();
				}
				rows.Clear();
			}
			if (leftFloats != null)
			{
				foreach (FloatingElementRenderer fl in leftFloats)
				{
					fl.renderer.ResetLayout();
				}
				leftFloats.Clear();
			}
			if (rightFloats != null)
			{
				foreach (FloatingElementRenderer fr in rightFloats)
				{
					fr.renderer.ResetLayout();
				}
				rightFloats.Clear();
			}
		}

		public override void SetOuterWidth(int width)
		{
			outerWidth = width;
			// outerWidth minus HorizontalExtent becomes the content width, so the extents must
			// already be known when this is called.
			contentWidth = width - HorizontalExtent();
		}

		/// <param name="phase"/>
		/// <returns/>
		/// <exception cref="System.IO.IOException"/>
		public override RStatus Layout(ReflowPhase? phase)
		{
			// Entry point for layout. applyCyclicPercentBase is switched on for the duration when
			// this box has been given a percentage base (not NaN), and switched off in finally.
			// When no child needs a shared percentage base, the children's old bases are cleared
			// and a single DoLayout runs; otherwise the overload below assigns one base to all
			// candidates first.
			bool setCyclicPercentBaseBack = !float.IsNaN(cyclicPercentBase) && element != null && !(this is TextareaRenderer);
			applyCyclicPercentBase = setCyclicPercentBaseBack;
			try
			{
				// A MaxWidth phase, or any phase inside a max-content Context, counts as
				// measuring.
				bool maxContentMeasure = phase == ReflowPhase.MaxWidth || GetContext().maxContentMeasure;
				List<BoxRenderer> setCyclicPercentCandidates = GetCyclicPercentCandidates(maxContentMeasure);
				if (setCyclicPercentCandidates == null)
				{
					ResetCyclicPercentBases();
					return DoLayout(phase);
				}
				return DoLayout(phase, maxContentMeasure, setCyclicPercentCandidates);
			}
			finally
			{
				if (setCyclicPercentBaseBack)
				{
					applyCyclicPercentBase = false;
				}
			}
		}

		/// <param name="phase"/>
		/// <param name="maxContentMeasure"/>
		/// <param name="setCyclicPercentCandidates"/>
		/// <returns/>
		/// <exception cref="System.IO.IOException"/>
		private RStatus DoLayout(ReflowPhase? phase, bool maxContentMeasure, List<BoxRenderer> setCyclicPercentCandidates)
		{
			// Each candidate gets one shared base for this pass, and its previous base is saved so
			// it can be restored. Table cells that are not measuring max-content skip this and lay
			// out normally.
			if (IsTableCell() && !maxContentMeasure)
			{
				ResetCyclicPercentBases();
				return DoLayout(phase);
			}
			// -1 while measuring max-content; otherwise this box's max-content width capped by the
			// container, from OptimizeCyclicBase.
			float cyclicBase = maxContentMeasure ? -1 : OptimizeCyclicBase();
			Context context = GetContext();
			float[] initialPBAvailableWidths = new float[setCyclicPercentCandidates.Size()];
			for (int i = 0; i < initialPBAvailableWidths.Length; i++)
			{
				BoxRenderer br = setCyclicPercentCandidates.Get(i);
				initialPBAvailableWidths[i] = br.cyclicPercentBase;
				br.SetCyclicPercentBase(cyclicBase);
			}
			cyclicPercentRetry = false;
			bool setNewContainerWidthBack = false;
			// When a candidate floats, the container width is narrowed to the base plus this box's
			// extent for the pass, and reset in finally.
			if (!maxContentMeasure && Floats(setCyclicPercentCandidates))
			{
				context.SetNewContainerWidth(cyclicBase + HorizontalExtent());
				setNewContainerWidthBack = true;
			}
			// The previous applyingComputedWidth is saved and restored, so nested layouts do not
			// leave the flag changed.
			bool applyingComputedWidthBack = applyingComputedWidth;
			applyingComputedWidth = !maxContentMeasure;
			RStatus rstatus;
			try
			{
				rstatus = DoLayout(phase);
			}
			finally
			{
				applyingComputedWidth = applyingComputedWidthBack;
				if (setNewContainerWidthBack)
				{
					context.ResetNewContainerWidth();
				}
			}
			// When DoLayout(phase) skipped its work, the saved bases are written back directly,
			// without SetCyclicPercentBase, so the shared counter is not bumped.
			if (cyclicPercentRetry)
			{
				for (int i_1 = 0; i_1 < initialPBAvailableWidths.Length; i_1++)
				{
					BoxRenderer br = setCyclicPercentCandidates.Get(i_1);
					br.cyclicPercentBase = initialPBAvailableWidths[i_1];
				}
				return rstatus;
			}
			// After a MaxWidth pass inside an ordinary Context, the original bases are restored
			// through SetCyclicPercentBase so the measurement does not change later layouts;
			// inside a max-content Context the -1 bases stay.
			if (maxContentMeasure)
			{
				if (context.maxContentMeasure)
				{
					return rstatus;
				}
				else
				{
					for (int i_2 = 0; i_2 < initialPBAvailableWidths.Length; i_2++)
					{
						BoxRenderer br = setCyclicPercentCandidates.Get(i_2);
						br.SetCyclicPercentBase(initialPBAvailableWidths[i_2]);
					}
					return rstatus;
				}
			}
			return rstatus;
		}

		private static bool Floats(List<BoxRenderer> setCyclicPercentCandidates)
		{
			// True when any candidate floats.
			foreach (BoxRenderer br in setCyclicPercentCandidates)
			{
				if (br.IsFloating())
				{
					return true;
				}
			}
			return false;
		}

		private List<BoxRenderer> GetCyclicPercentCandidates(bool maxContentMeasure)
		{
			// Picks the children whose percentage widths would depend on this box's own
			// shrink-to-fit width. Returns null when this box does not qualify (no children, body,
			// flex box, text area, or plain inline). It also returns null when the test at the
			// first candidate shows this box already has a width base.
			if (children == null || element == null || IsBody() || IsFlexibleBox() || IsFlexibleItem() && !maxContentMeasure || this is TextareaRenderer)
			{
				return null;
			}
			if (!IsFloating() && !IsAbsPositioned() && GetDisplayType() == CSSName.INLINE)
			{
				return null;
			}
			List<BoxRenderer> result = null;
			foreach (Renderer renderer in children)
			{
				if (!(renderer is BoxRenderer))
				{
					continue;
				}
				BoxRenderer br = (BoxRenderer)renderer;
				if (!br.IsCyclicPercentCandidate())
				{
					continue;
				}
				if (result == null)
				{
					// own width defined, or a table cell measuring its min-width
					if (!(GetWidthObj().IsUndefined()) && (!maxContentMeasure || !IsTableCell()) || (!maxContentMeasure && !IsTableCell() && (!KeepCompact() || HasWidthBase())))
					{
						return null;
					}
					result = new ArrayList<BoxRenderer>();
				}
				result.Add(br);
			}
			return result;
		}

		public override void SetCyclicPercentBase(float base_)
		{
			// GetMinWidth branches on HasCyclicPercentMinWidth, so the shared counter is bumped
			// only when that answer flips, which empties every min-width cache.
			bool hadCyclicMW = HasCyclicPercentMinWidth();
			base.SetCyclicPercentBase(base_);
			if (hadCyclicMW != HasCyclicPercentMinWidth())
			{
				TREE_MOD_COUNT.IncrementAndGet();
			}
		}

		private void ResetCyclicPercentBases()
		{
			// NaN marks "no shared base"; only children currently using a cyclic percentage width
			// are touched.
			if (children != null)
			{
				foreach (Renderer child in children)
				{
					if (child is BoxRenderer && ((BoxRenderer)child).HasCyclicPercentWidth())
					{
						((BoxRenderer)child).SetCyclicPercentBase(float.NaN);
					}
				}
			}
		}

		private float OptimizeCyclicBase()
		{
			// Returns this box's max-content width, measured against the larger of the container
			// and page widths, capped by the container width minus this box's extents and floored
			// at 0. Example: with container 600, extents 20 and max-content 450 the result is 450;
			// with container 400 it is 380. GetMaxWidth runs a nested Layout that resets
			// applyCyclicPercentBase, so the flag is put back afterwards.
			float pwidth = GetContext().GetContainerWidth();
			bool acpBefore = applyCyclicPercentBase;
			float maxWidth;
			try
			{
				maxWidth = GetMaxWidth(System.Math.Max(pwidth, GetContext().GetPageWidth()));
			}
			finally
			{
				applyCyclicPercentBase = acpBefore;
			}
			return System.Math.Max(0, System.Math.Min(maxWidth, pwidth - HorizontalExtent()));
		}

		/// <summary>
		/// Core of one layout pass. It resolves the content width from the container width, own
		/// width, min and max width and the phase, and returns an RStatus carrying a required outer
		/// width when stretching is allowed and something does not fit, so the parent can retry
		/// wider. It then flows each child into rows or floats, shrink-wraps compact boxes,
		/// computes margins, height and vertical alignment, lays out absolute children, and records
		/// the context for the skip check.
		/// </summary>
		private RStatus DoLayout(ReflowPhase? phase)
		{
			Context ctx = GetContext();
			// Lets a caller cancel a long layout; it is called again for each child and inside the
			// retry loops.
			ctx.TestTermination();
			// In vertical writing mode the ApplyComputed pass is skipped and reported as a retry.
			if (IsTBRL() && phase == ReflowPhase.ApplyComputed)
			{
				cyclicPercentRetry = true;
				return RStatus.OK;
			}
			float base_width = ctx.GetContainerWidth();
			float marginBase = HorizontalMarginBase(base_width);
			int parentHeight = parent == null ? (int)ctx.GetPageHeight() : parent.height - parent.VerticalBoxExtent();
			// Same container width, phase and parent height as the last completed pass: the
			// previous result is kept. The Special phase always lays out again.
			if (base_width == lastContext_containerWidth && phase == lastContext_phase && availableHeightOfLastContext == parentHeight && phase != ReflowPhase.Special)
			{
				cyclicPercentRetry = true;
				return RStatus.OK;
			}
			// The memo is cleared before any work, so an early return with a required width forces
			// a full layout next time; it is stored again only at the very end.
			lastContext_containerWidth = -163840;
			availableHeightOfLastContext = parentHeight;
			lastContext_phase = null;
			ForgetAbsorption();
			availableWidth = (int)base_width;
			height = 0;
			// AlignPercentual keeps the available height and content height from the previous
			// pass.
			if (phase != ReflowPhase.AlignPercentual)
			{
				availableHeight = (int)ctx.GetPageHeight();
				UpdateRelativeHeightCalculationBase(ctx);
				contentHeight = height;
			}
			float heightBase = availableHeight <= 0 ? (int)ctx.GetPageHeight() : availableHeight;
			offset = new LayoutPoint(HorizontalOffset(), VerticalOffset());
			// Relative positioning adds left/top as an extra container offset before the box's own
			// offset; the matching exits come after the children are laid out.
			if (!IsTableCell() && IsRelPositioned())
			{
				int l = Length.ComputeIntValue(element.Style().GetLengthAttributeValue(CSSName.LEFT), base_width, element);
				int t = Length.ComputeIntValue(element.Style().GetLengthAttributeValue(CSSName.TOP), heightBase, element);
				LayoutPoint extraOffset = new LayoutPoint(l, t);
				ctx.EnterContainer(extraOffset);
			}
			ctx.EnterContainer(offset);
			if (phase == ReflowPhase.ApplyComputed)
			{
				ResetComputedMargins();
			}
			int myBorderAndPadding = HorizontalExtent();
			bool myBPSized = IsBoxSized();
			int myVBorderAndPadding;
			if (myBPSized)
			{
				myVBorderAndPadding = VerticalBoxExtent();
				contentHeight = (float)System.Math.Max(0, contentHeight - myVBorderAndPadding);
			}
			bool noStretch = ctx.cannotStretch;
			bool setMinWidth = true;
			softWrapped = false;
			// Room left for content after this box's own extents.
			float maxWidth = System.Math.Max(0, availableWidth - myBorderAndPadding);
			// With less than one unit of room, a parent that can stretch is asked for a minimum
			// row plus extents; otherwise layout continues one unit wide.
			if (maxWidth < 1 && !IsTableCell())
			{
				if (noStretch)
				{
					maxWidth = MIN_ROW_WIDTH;
				}
				else
				{
					return new RStatus(MIN_ROW_WIDTH + myBorderAndPadding);
				}
			}
			// tight_w stays -1 unless a definite content width is found; -1 later means the
			// children's min widths decide.
			float tight_w = IsBody() ? maxWidth : -1;
			float _temp_w = -1;
			bool width_auto = false;
			Length width = GetWidthObj();
			// compact_w means shrink-to-fit, which applies to keep-compact boxes and to the
			// MaxWidth phase.
			bool compact_w = KeepCompact() || phase == ReflowPhase.MaxWidth;
			// An explicit width, or being the body, turns off setting the content width from the
			// min width.
			if (!width.IsAuto() || IsBody())
			{
				setMinWidth = false;
			}
			else
			{
				if (IsFlexibleItem() && Style().FlexBasis() == Length.UNDEFINED)
				{
					compact_w = true;
				}
			}
			// Outside MinWidth, a percentage width whose parent defines no width is treated as
			// compact, and an undefined width fills the container unless the box is compact.
			if (!(phase == ReflowPhase.MinWidth) && !IsFlexibleItem() && !IsAbsPositioned() && !IsTableCell())
			{
				if (width.IsPercentOrCalculated())
				{
					if (ParentDefinesNoWidth())
					{
						compact_w = true;
						setMinWidth = IsFloating();
					}
				}
				if (width.IsUndefined())
				{
					width_auto = !compact_w;
					width = Length.UNDEFINED;
				}
			}
			// A non-auto flex basis replaces the width; a zero basis becomes a tiny length and
			// lets the min width decide.
			if (IsFlexibleItem())
			{
				Length fb = Style().FlexBasis();
				if (!fb.IsAuto())
				{
					setMinWidth = false;
					if (fb.IsZero())
					{
						fb = GetLengthFactory().Instance(.001f);
						setMinWidth = true;
					}
					width = fb;
					width_auto = false;
				}
			}
			// Non-compact in-flow blocks with no width get a fixed width: the available width
			// minus border and padding (content-box) or minus margins (border-box). Example:
			// available 600, content-box, extent 20 gives 580.
			if (width_auto || ((!compact_w && !IsTableCell() && width.IsUndefined() && (!IsFlexibleItem() || GetParent().Style().IsColumnFlexDirection()) && !IsInline() && !IsAbsPositioned())))
			{
				float fulfillWidth = !myBPSized ? myBorderAndPadding : (MarginLeft() + MarginRight());
				width = GetLengthFactory().Instance(Length.Type.Fixed, availableWidth - fulfillWidth);
			}
			float minWidthValue = 0;
			bool extendShortWord = false;
			// For non-compact boxes, the ApplyComputed and AlignPercentual passes fix the final
			// width from the computed values, and children follow it.
			if ((phase == ReflowPhase.ApplyComputed || phase == ReflowPhase.AlignPercentual) && (!compact_w || IsTableCell()))
			{
				int myDIFF = myBorderAndPadding;
				if (!width.IsUndefined() && !IsTableCell())
				{
					if (width.IsPercentOrCalculated() && !IsFlexibleItem())
					{
						// A percentage width resolves against maxWidth (available minus extents).
						// Example: 50% of 580 is 290, and base_width becomes the smaller of that
						// and its old value.
						float percentValue = (float)System.Math.Max(0, Length.ComputeValue(width, maxWidth, element));
						// In AlignPercentual the percentage resolves against the container
						// instead, and myDIFF is added back because it is subtracted again below.
						if (phase == ReflowPhase.AlignPercentual)
						{
							float m = myBPSized ? HorizontalBorderAndPaddingExtent() : 0;
							percentValue = (float)System.Math.Max(0, Length.ComputeValue(width, base_width, element) - m) + myDIFF;
							extendShortWord = true;
						}
						base_width = (float)System.Math.Min(percentValue, base_width);
					}
					else
					{
						// A fixed width replaces base_width directly (less border and padding for
						// border-box), so myDIFF drops to 0.
						if (!width.IsPercentOrCalculated() && width != Length.FILL_AVAILABLE_INLINE)
						{
							float m = myBPSized ? HorizontalBorderAndPaddingExtent() : 0;
							base_width = (float)System.Math.Min(System.Math.Max(0, Length.ComputeValue(width, base_width, element) - m), base_width);
							myDIFF = 0;
							extendShortWord = phase == ReflowPhase.AlignPercentual;
						}
					}
				}
				setMinWidth = true;
				// _temp_w later caps the content width after this branch, at the same value
				// maxWidth takes here.
				_temp_w = base_width - myDIFF;
				maxWidth = base_width - myDIFF;
				contentWidth = maxWidth;
				// check set max width maybe
				Length maxWidthObj = GetMaxWidthObj();
				// A max-width resolves against the containing block's content width when it is a
				// percentage, otherwise against the container width; a smaller value caps maxWidth
				// and contentWidth. Example: maxWidth 580 with max-width 400 gives 400.
				if (!IsTableCell() && !IsFlexibleItem() && !maxWidthObj.IsAuto())
				{
					BoxRenderer container = maxWidthObj.IsPercentOrCalculated() ? ContainingBlock() : null;
					float parentContentWidth = container != null && container.contentWidth > 0 ? container.contentWidth : ctx.GetContainerWidth();
					float mw_fixed = maxWidthObj.ComputeValue(parentContentWidth, element) - (IsBoxSized() ? HorizontalBorderAndPaddingExtent() : 0);
					if (mw_fixed >= 0 && maxWidth > mw_fixed)
					{
						_temp_w = mw_fixed;
						maxWidth = mw_fixed;
						contentWidth = maxWidth;
					}
				}
				// Children with percentage widths are laid out again at the new content width
				// through ReLayout.
				if (phase == ReflowPhase.ApplyComputed && ChildrenHavePercentualWidth())
				{
					foreach (Renderer child in children)
					{
						child.ReLayout(contentWidth);
					}
				}
			}
			else
			{
				// Measuring passes. keepmw records that the width depends on percentages, so
				// enclosing table cells are marked further down.
				bool keepmw = setMinWidth;
				// A percentage width in a container wider than 16383 sets the content width from
				// the min width.
				if (availableWidth > 16383 && width.IsPercentOrCalculated())
				{
					setMinWidth = true;
				}
				else if (!IsTableCell() && !width.IsAuto())
				{
					if (width == Length.FILL_AVAILABLE_INLINE && IsInlineElement(GetDisplayType()))
					{
						tight_w = ctx.GetRemainingSpaceInRow() - myBorderAndPadding;
						if (tight_w > 0)
						{
							maxWidth = tight_w;
							_temp_w = tight_w;
						}
						else
						{
							tight_w = maxWidth;
						}
					}
					else
					{
						float myDiff = myBPSized ? HorizontalBorderAndPaddingExtent() : 0;
						if ((IsFlexibleItem() && width.IsPercentOrCalculated()) || (IsBody() && width.IsPercentOrCalculated()))
						{
							myDiff = myBorderAndPadding;
						}
						// wd is the target content width: the min width for max-content, otherwise
						// the computed width minus border and padding where that applies, and
						// never below the min width for percentage widths. Example: width 300,
						// border-box, extent 20 gives 280.
						float wd = (width == Length.MAX_CONTENT) ? GetMinWidth(base_width) : (float)System.Math.Max((float)(width.IsPercentOrCalculated() ? GetMinWidth(base_width) : 0), Length.ComputeValue(width, base_width, element) - myDiff);
						tight_w = wd;
						// When wd is wider than the available room, a parent that can stretch is
						// asked for wd plus extents; otherwise maxWidth grows to wd.
						if (wd > maxWidth)
						{
							if (noStretch)
							{
								maxWidth = wd;
								if (wd > 0 && !width.IsPercentOrCalculated())
								{
									availableWidth = System.Math.Max(availableWidth, (int)wd);
								}
							}
							else
							{
								return new RStatus(wd + myBorderAndPadding);
							}
						}
						else
						{
							// A smaller fixed width becomes maxWidth; percentages and relative
							// lengths keep the available width.
							if (wd > 0 && !width.IsPercentOrCalculated() && !width.IsRelative())
							{
								maxWidth = wd;
								availableWidth = System.Math.Max(availableWidth, (int)wd);
							}
						}
					}
					keepmw |= width.IsPercentOrCalculated();
				}

				// A positive max-width lowers maxWidth and sets noStretch, so content that does
				// not fit wraps instead of asking the parent for more.
				width = GetMaxWidthObj();
				if (!IsTableCell() && !width.IsAuto())
				{
					float base_value = base_width;
					if (IsFlexibleItem() && width.IsPercentOrCalculated())
					{
						BoxRenderer container = ContainingBlock();
						if (container != null && container.contentWidth > 0)
						{
							base_value = container.contentWidth;
						}
					}
					// Flex items resolve a percentage max-width against the containing block's
					// content width when that is known.
					_temp_w = width.ComputeValue(base_value, element);
					if (_temp_w > 0)
					{
						_temp_w -= IsBoxSized() ? HorizontalBorderAndPaddingExtent() : 0;
					}
					if (_temp_w > 0 && maxWidth > _temp_w)
					{
						maxWidth = _temp_w;
						noStretch = true;
					}
					contentWidth = maxWidth;
					keepmw |= width.IsPercentOrCalculated();
				}

				// A positive min-width larger than maxWidth raises maxWidth when stretching is not
				// allowed, or asks the parent for it; it also raises _temp_w. Example: maxWidth
				// 200, min-width 250, stretching allowed and extent 20 return a required width of
				// 270.
				width = GetMinWidthObj();
				if (!width.IsUndefined())
				{
					minWidthValue = Length.ComputeValue(width, base_width, element);
					if (minWidthValue > 0)
					{
						minWidthValue -= IsBoxSized() ? HorizontalBorderAndPaddingExtent() : 0;
					}
					if (minWidthValue > 0)
					{
						if (minWidthValue > maxWidth)
						{
							if (noStretch)
							{
								maxWidth = minWidthValue;
							}
							else
							{
								return new RStatus(minWidthValue + myBorderAndPadding);
							}
						}
						if (_temp_w > 0 && minWidthValue > _temp_w)
						{
							_temp_w = minWidthValue;
						}
					}
					keepmw |= width.IsPercentOrCalculated();
				}

				// Every enclosing table cell up the chain is flagged as having height-dependent
				// children; the walk stops at the first cell already flagged.
				if (keepmw && !IsTableCell())
				{
					Renderer p = GetParent();
					while (p != null && p.element != null)
					{
						if (p is TableCellRenderer)
						{
							if (((TableCellRenderer)p).hasHeightDependentChildern)
							{
								break;
							}
							((TableCellRenderer)p).hasHeightDependentChildern = true;
						}
						p = p.GetParent();
					}
				}

				// A fieldset is not laid out narrower than its own min width: the shortfall either
				// widens maxWidth or is requested from the parent.
				if (this is FieldsetRenderer)
				{
					float fieldsetMinWidth = GetMinWidth(base_width);
					if (fieldsetMinWidth > maxWidth)
					{
						if (noStretch)
						{
							maxWidth = fieldsetMinWidth;
						}
						else
						{
							return new RStatus(fieldsetMinWidth + myBorderAndPadding);
						}
					}
				}
				// A definite tight width wins. Note destinations shrink to their min width.
				// Otherwise maxWidth is used, except for compact boxes in table cells during
				// ApplyComputed, which keep their previous contentWidth.
				if (tight_w >= 0 && !IsTableCell())
				{
					contentWidth = tight_w;
				}
				else
				{
					if (element.GetTag() == HtmlConstants.FOOTNOTEDEST || element.GetTag() == HtmlConstants.ENDNOTEDEST)
					{
						contentWidth = GetMinWidth(base_width);
					}
					else
					{
						if (!(GetParent() is TableCellRenderer && phase == ReflowPhase.ApplyComputed && compact_w))
						{
							contentWidth = maxWidth;
						}
					}
				}
			}
			// _temp_w caps the content width and resets availableWidth to it plus extents.
			// Example: contentWidth 580, _temp_w 400 and extents 20 give contentWidth 400 and
			// availableWidth 420.
			if (_temp_w > 0)
			{
				contentWidth = (float)System.Math.Min(_temp_w, contentWidth);
				availableWidth = (int)contentWidth + myBorderAndPadding;
			}
			outerWidth = (((int)contentWidth) + myBorderAndPadding);
			// Floats and rows from the previous pass are discarded; the rows list object itself is
			// reused.
			if (leftFloats != null)
			{
				leftFloats.Clear();
			}
			if (rightFloats != null)
			{
				rightFloats.Clear();
			}
			if (rows != null)
			{
				rows.Clear();
			}
			else
			{
				rows = new ArrayList<RowRenderer>();
			}
			System.Collections.Generic.IEnumerator<Renderer> it = children == null ? null : children.GetEnumerator();
			float max = 0;
			float mw = 0;
			// Pre-pass that compares the widest child min width with the content width. If it does
			// not fit and stretching is allowed (and this is not the body), the child is cleaned
			// up and the parent is asked for that width plus extents. Example: contentWidth 200,
			// child min width 250, extents 20 and availableWidth 220 return 270.
			if (tight_w < 0 || this is FieldsetRenderer)
			{
				while (it != null && it.MoveNext())
				{
					Renderer child = it.Current;
					max = (float)System.Math.Max(max, child.GetMinWidth(base_width));
					if (max > contentWidth)
					{
						if (max + myBorderAndPadding > availableWidth && !noStretch && !IsBody())
						{
							child.Cleanup();
							return new RStatus(max + myBorderAndPadding);
						}
						else
						{
							if (_temp_w > 0 && max > _temp_w)
							{
								contentWidth = _temp_w;
							}
							else
							{
								if (this is FieldsetRenderer)
								{
									contentWidth = max;
								}
							}
						}
					}
				}
			}
			Style.TextAlign? textAlign = element.TextAlign();
			RowRenderer row = null;
			// prevMarginBottom tracks the bottom margin of the previous block for collapsing. It
			// starts as this box's own top margin when nothing separates them (no border or
			// padding, not the body); -32768 means there is nothing to collapse with.
			float prevMarginBottom = (!IsBody() && VerticalBorderAndPaddingExtent() == 0) ? MarginTop() : -32768;
			it = children == null ? null : children.GetEnumerator();
			int childPosition = -1;
			// Main pass: each child goes into the current row, a new row, or a float list, in
			// document order.
			while (it != null && it.MoveNext())
			{
				ctx.TestTermination();
				Renderer child = it.Current;
				childPosition++;
				float childBase = base_width;
				width = GetWidthObj();
				// Children of a max-content box get a negative base; a percentage or relative own
				// width becomes the children's base instead of the container width.
				if (width == Length.MAX_CONTENT)
				{
					childBase = -base_width * 2f;
				}
				else
				{
					if (width.IsPercentOrCalculated() || width.IsRelative())
					{
						childBase = width.ComputeValue(base_width, GetElement());
					}
				}
				float childMW = child.GetMinWidth(childBase);
				Style.Floating? childFloat = child.GetFloat();
				CSSName childDisplay = child.GetDisplayType();
				CSSName childClear = child.GetClear();
				// clear as a bitmask: left 1, right 2, both 3. GetLineRectForWidth receives it as
				// rowSplitIndex.
				int clear = 0;
				clear |= childClear == CSSName.LEFT ? 1 : 0;
				clear |= childClear == CSSName.RIGHT ? 2 : 0;
				clear |= childClear == CSSName.BOTH ? 3 : 0;
				// marginTop holds the current content bottom (last row and floats), the lowest y a
				// cleared child may start at.
				int marginTop = CalcHeight(row);
				int newMarginTop = marginTop;
				bool foundFloat = false;
				// Cleared floats push the starting y down to below their bottom edges.
				if (leftFloats != null)
				{
					if (childClear == CSSName.LEFT || childClear == CSSName.BOTH)
					{
						System.Collections.Generic.IEnumerator<FloatingElementRenderer> ile = leftFloats.GetEnumerator();
						while (ile.MoveNext())
						{
							FloatingElementRenderer pos = ile.Current;
							newMarginTop = System.Math.Max(newMarginTop, (int)pos.offset.Y() + (int)pos.size.Height());
							foundFloat = true;
						}
					}
				}
				if (rightFloats != null)
				{
					if (childClear == CSSName.RIGHT || childClear == CSSName.BOTH)
					{
						System.Collections.Generic.IEnumerator<FloatingElementRenderer> ile = rightFloats.GetEnumerator();
						while (ile.MoveNext())
						{
							FloatingElementRenderer pos = ile.Current;
							newMarginTop = System.Math.Max(newMarginTop, (int)pos.offset.Y() + (int)pos.size.Height());
							foundFloat = true;
						}
					}
				}
				// When a cleared float reaches below the content, a row starts at that y. In every
				// case with a cleared float, the current row is then closed and another row placed
				// by GetLineRectForWidth follows.
				if (foundFloat && newMarginTop > marginTop)
				{
					if (row != null)
					{
						row.FinalizeRow(child);
					}
					row = NewRow(this, new LayoutRect(0, newMarginTop, contentWidth, -1), noStretch, clear);
					rows.Add(row);
					mw = UpdateMinWidth(mw, row);
					PlaceAttachedFloats(row);
				}
				if (foundFloat && row != null)
				{
					row.FinalizeRow(child);
					mw = UpdateMinWidth(mw, row);
					LayoutRect r = GetLineRectForWidth(1, row, clear);
					row = NewRow(this, r, noStretch, clear);
					rows.Add(row);
				}
				if (row == null)
				{
					// First row of the pass. A box that is not a list item and has a positive
					// list-item number gets a placeholder built from that number; a list item with
					// an inside marker reserves room for the marker.
					row = NewRow(this, new LayoutRect(0, 0, contentWidth, -1), noStretch, clear);
					rows.Add(row);
					if (!(this is ListItemRenderer))
					{
						int listItemNumber = GetElement().Style().GetIntAttributeValue(CSSName.LIST_ITEM_NUMBER, 0);
						if (listItemNumber > 0)
						{
							row.AddItem(new PlaceholderRenderer(row, listItemNumber, (int)GetFontSize()), ctx);
						}
					}
					if (this is ListItemRenderer && rows.Size() == 1)
					{
						ListItemRenderer lir = (ListItemRenderer)this;
						if ((element == null ? null : element.Style().GetAttribute(CSSName.LIST_STYLE_POSITION)) == CSSName.INSIDE)
						{
							if (lir.image != null)
							{
								try
								{
									int w = lir.image.GetWidth();
									int h = lir.image.GetHeight();
									float ratio = 1f;
									// An image marker keeps its aspect ratio but is no taller than
									// the font size, and gets a quarter of the font size as extra
									// space. Example: a 40 wide, 20 high image at font size 16
									// gives ratio 0.5, h 16, w 32 and a placeholder 36 wide.
									if (w > 0)
									{
										ratio = (float)h / (float)w;
									}
									if (h > element.GetFontSize())
									{
										h = (int)element.GetFontSize();
										w = (int)(h / ratio);
									}
									row.AddItem(new PlaceholderRenderer(row, w + GetFontSize() / 4f, (int)GetFontSize()), ctx);
								}
								catch (ImageFileFormatException)
								{
								}
							}
							else
							{
								if (element != null)
								{
									if (element.GetParent() != null)
									{
										if (element.GetParent().GetTag() == HtmlConstants.UL)
										{
											// Unordered lists reserve one font size of width;
											// ordered lists add the index text followed by a space
											// as a token.
											row.AddItem(new PlaceholderRenderer(row, GetFontSize(), (int)GetFontSize()), ctx);
										}
										else
										{
											string bullet = lir.index;
											if (bullet != null)
											{
												int w = (int)element.GetFontMetrics().GetStringWidth(bullet + " ", ctx.UsesAwt());
												row.AddItem(new TokenRenderer(element, this, row, bullet, w), ctx);
											}
										}
									}
								}
							}
						}
					}
				}
				// Under a pre or nowrap parent, wrappingAllowed is true, which skips breaking a
				// full row below.
				Style.WhiteSpace? parentWhiteSpace = GetParent() == null ? null : GetParent().GetElement().WhiteSpace();
				bool wrappingAllowed = false;
				if (parentWhiteSpace == RallaLix.Engine.Html.Doc.Style.WhiteSpace.Pre || parentWhiteSpace == RallaLix.Engine.Html.Doc.Style.WhiteSpace.Nowrap)
				{
					wrappingAllowed = true;
				}
				InlineItem lastItem = row.GetLastItem();
				bool last_continues_word = false;
				if (!IsFlexibleBox())
				{
					// last_continues_word is true when this child must stay on the line of the
					// last item: a note reference after a word, an anchor after a note reference,
					// or text that continues the last word.
					last_continues_word = IsFootOrEndFnRef(child) ? ProbablyLastWasWord(lastItem) : (child is AnchorRenderer && lastItem is Renderer && IsFootOrEndFnRef((Renderer)lastItem));
					last_continues_word |= (child is ContentRenderer && row.ContinuesLastWord((ContentRenderer)child, 0));
				}
				// The current row is full, so it is finalized and the next one started; a line
				// break that lands here is used up by the new row. No-wrap flex containers keep
				// adding to the same row.
				if (!wrappingAllowed && !last_continues_word && row.availableSpace <= 0)
				{
					Style.EFlexWrap? flx = Style().FlexWrap();
					// accept longer flex rows when flex-wrap is not set
					if (!IsFlexibleBox() || flx != RallaLix.Engine.Html.Doc.Style.EFlexWrap.FlexNoWrap)
					{
						row.FinalizeRow(child);
						mw = UpdateMinWidth(mw, row);
						LayoutRect r = GetLineRectForWidth(1, row, clear);
						row = NewRow(this, r, noStretch, clear);
						rows.Add(row);
						if (child is LineBreakRenderer)
						{
							continue;
						}
					}
				}
				// A forced line break drops a blank trailing row (unless it is the only row), so
				// the break ends the previous line; the new row gets an empty token so it has
				// height.
				if (child is LineBreakRenderer)
				{
					prevMarginBottom = -32768;
					if (row.IsBlank() && rows.Size() > 1)
					{
						rows.Remove(rows.Size() - 1);
						row = rows.Get(rows.Size() - 1);
					}
					row.SuppressTrailingShy();
					row.FinalizeRow(child);
					LayoutRect r = GetLineRectForWidth(0, row, clear);
					row = NewRow(this, r, noStretch, clear);
					rows.Add(row);
					row.AddItem(new TokenRenderer(child.GetElement(), this, row, "", 0), ctx);
					mw = UpdateMinWidth(mw, row);
					PlaceAttachedFloats(row);
				}
				else
				{
					if (child is ContentRenderer)
					{
						ContentRenderer cntDat = (ContentRenderer)child;
						// When the first row is blank and the second is its line break, another
						// row is started before the text.
						if (rows.Size() == 2 && rows.Get(0).IsBlank() && rows.Get(1).IsLinebreak(rows.Get(0)))
						{
							row.FinalizeRow(child);
							LayoutRect r = GetLineRectForWidth(1, row, clear);
							mw = UpdateMinWidth(mw, row);
							InlineItem item = row.GetLastItem();
							if (textAlign == RallaLix.Engine.Html.Doc.Style.TextAlign.Justify && item is StringRenderer)
							{
								((StringRenderer)item).lastToken = false;
							}
							row = NewRow(this, r, noStretch, clear);
							rows.Add(row);
						}
						prevMarginBottom = -32768;
						// Text glued to the following text reserves the look-ahead width together
						// with its last token.
						float extraSpace = getTextTokenBreakExtraSpaceMinWidth(cntDat, childPosition, childBase);
						RStatus rstatus = extraSpace > 0 ? row.AddItem(child, 0, extraSpace, ctx) : row.AddItem(child, ctx);
						mw = UpdateMinWidth(mw, row);
						PlaceAttachedFloats(row);
						int numTry = 0;
						int prevFrom = -1;
						// A non-OK status means the text did not fit, and continueFrom is the next
						// token. Each round finalizes the row, asks for a line as wide as that
						// token and adds the rest. Past the 500 threshold at the same position,
						// stretching is forced and a log entry is written; past 1000 the child is
						// abandoned with a log entry.
						while (!rstatus.Equals(RStatus.OK))
						{
							ctx.TestTermination();
							if (rstatus.needNewRow || rstatus.requiredWidth != 0)
							{
								if (numTry++ > 500 && prevFrom == rstatus.continueFrom)
								{
									if (GetElement() != null)
									{
										GetElement().GetDocument().GetDataCache().Log2(16, GENERATE_PARTIAL + GetElement().GetTag() + " " + (numTry - 1) + " times loop");
									}
									noStretch = true;
								}
								if (numTry++ > 1000)
								{
									if (GetElement() == null)
									{
										break;
									}
									GetElement().GetDocument().GetDataCache().Log2(16, GENERATE_PARTIAL + GetElement().GetTag() + " " + (numTry - 1) + " times termination " + "(some elements could be missing from generated output)");
									break;
								}
								if (rstatus.continueFrom != prevFrom)
								{
									prevFrom = rstatus.continueFrom;
									// The next token's width is measured only when the restart
									// position has moved.
									childMW = ((ContentRenderer)child).GetTokenWidth(rstatus.continueFrom, ctx.UsesAwt());
								}
								InlineItem item = row.GetLastItem();
								// A row that ends by wrapping is justified to its end, so its last
								// string is not marked as the paragraph's last token.
								if (textAlign == RallaLix.Engine.Html.Doc.Style.TextAlign.Justify && item is StringRenderer)
								{
									((StringRenderer)item).lastToken = false;
								}
								row.FinalizeRow(child);
								softWrapped = true;
								LayoutRect r = GetLineRectForWidth(childMW, row, clear);
								row = NewRow(this, r, noStretch, clear);
								rows.Add(row);
								rstatus = row.AddItem(child, rstatus.continueFrom, extraSpace, ctx);
								mw = UpdateMinWidth(mw, row);
								PlaceAttachedFloats(row);
							}
						}
					}
					else
					{
						// A left float is laid out at the content width without stretching, then
						// placed. If it fits in the current row, or the first row is still empty,
						// it is pinned at the row's start and the row moves right by its outer
						// width; otherwise a line wide enough is found and the float is laid out
						// again at that width.
						if (!IsFlexibleBox() && childFloat == RallaLix.Engine.Html.Doc.Style.Floating.Left)
						{
							if (leftFloats == null)
							{
								leftFloats = new ArrayList<FloatingElementRenderer>();
							}
							FloatingElementRenderer pos = new FloatingElementRenderer(child, row);
							pos.SetWidth(row.availableWidth);
							leftFloats.Add(pos);
							float tempMW = mw;
							ctx.cannotStretch = true;
							ctx.SetNewContainerWidth(contentWidth);
							child.Layout(phase);
							ctx.ResetNewContainerWidth();
							float bw = pos.GetOuterWidth();
							if (IsNotVisibleBlock(child))
							{
								pos.attachTo = null;
								pos.offset.SetX(row.pos.X());
								pos.offset.SetY(row.pos.Y());
								mw = (float)System.Math.Max(mw, row.pos.X() + (float)System.Math.Max(0, bw));
							}
							else
							{
								if (row.availableSpace >= bw || (rows.Get(0) == row && row.availableSpace == row.availableWidth))
								{
									row.availableSpace = (int)(row.availableSpace - pos.GetOuterWidth());
									pos.attachTo = null;
									pos.offset.SetX(row.pos.X());
									pos.offset.SetY(row.pos.Y());
									row.pos.ShiftX((float)System.Math.Max(0, pos.GetOuterWidth()));
									row.lineFloatsWidth = row.lineFloatsWidth + (float)System.Math.Max(0, pos.GetOuterWidth());
									mw = (float)System.Math.Max(mw, row.pos.X());
								}
								else
								{
									LayoutRect r = GetLineRectForWidth(bw, row, clear);
									ctx.SetNewContainerWidth(r.Width());
									child.Layout(phase);
									ctx.ResetNewContainerWidth();
									row.availableSpace = (int)(row.availableSpace - pos.GetOuterWidth());
									pos.offset.SetX((float)r.X());
									pos.offset.SetY((float)r.Y());
									mw = (float)System.Math.Max(mw, ((BoxRenderer)child).GetOuterWidth());
								}
							}
							ctx.cannotStretch = noStretch;
							// A float sized from a shared percentage base contributes that base
							// instead, starting again from the width before the float.
							if (IsCyclicPercentSized(child))
							{
								mw = (float)System.Math.Max(tempMW, ((BoxRenderer)child).cyclicPercentBase);
							}
							// An auto-width block float with percentage children is laid out again
							// at the width those percentages imply, in the MinWidth phase unless
							// percentages are being aligned.
							if (child.GetWidthObj().IsUndefined() && (child is BlockRenderer))
							{
								float mW = ((BlockRenderer)child).CalcPercentualWidthBase();
								if (mW > 0)
								{
									ctx.SetNewContainerWidth((float)System.Math.Max(mW, ((BlockRenderer)child).GetWidth()));
									child.Layout(phase == ReflowPhase.AlignPercentual ? phase : ReflowPhase.MinWidth);
									ctx.ResetNewContainerWidth();
								}
							}
							// The recorded size comes from the final layout, so FloatCalc and
							// CalcHeight see the float's real extent.
							pos.size.SetHeight(((BoxRenderer)child).height + ((BoxRenderer)child).VerticalExtent());
							pos.size.SetWidth(pos.GetContentWidth());
						}
						else
						{
							// A right float follows the same flow as a left float but is placed at
							// the right end of the free span. Example: a row at x 0 with content
							// width 0 and 500 free, and a float 100 wide: 400 remain free and the
							// float sits at x 400.
							if (!IsFlexibleBox() && childFloat == RallaLix.Engine.Html.Doc.Style.Floating.Right)
							{
								if (rightFloats == null)
								{
									rightFloats = new ArrayList<FloatingElementRenderer>();
								}
								FloatingElementRenderer pos = new FloatingElementRenderer(child, row);
								pos.SetWidth(row.availableWidth);
								rightFloats.Add(pos);
								float tempMW = mw;
								ctx.cannotStretch = true;
								ctx.SetNewContainerWidth(contentWidth);
								child.Layout(phase);
								ctx.ResetNewContainerWidth();
								float bw = pos.GetOuterWidth();
								if (IsNotVisibleBlock(child))
								{
									pos.attachTo = null;
									pos.offset.SetX(row.pos.X() + row.contentWidth + row.availableSpace - (float)System.Math.Max(0, bw));
									pos.offset.SetY(row.pos.Y());
								}
								else
								{
									if (row.availableSpace >= bw || (rows.Get(0) == row && row.availableSpace == row.availableWidth))
									{
										row.availableSpace = (int)(row.availableSpace - (float)System.Math.Max(0, pos.GetOuterWidth()));
										row.lineFloatsWidth = (float)(row.lineFloatsWidth + (float)System.Math.Max(0, pos.GetOuterWidth()));
										pos.attachTo = null;
										pos.offset.SetX(row.pos.X() + row.contentWidth + row.availableSpace);
										pos.offset.SetY(row.pos.Y());
										mw = (float)System.Math.Max(mw, (row.availableWidth - row.availableSpace));
									}
									else
									{
										LayoutRect r = GetLineRectForWidth(bw, row, clear);
										ctx.SetNewContainerWidth(r.Width());
										child.Layout(phase);
										ctx.ResetNewContainerWidth();
										row.availableSpace = (int)(row.availableSpace - pos.GetOuterWidth());
										pos.offset.SetX(r.X() + r.Width() - ((BoxRenderer)child).GetOuterWidth());
										pos.offset.SetY((float)r.Y());
										mw = (float)System.Math.Max(mw, ((BoxRenderer)child).GetOuterWidth());
									}
								}
								ctx.cannotStretch = noStretch;
								if (IsCyclicPercentSized(child))
								{
									mw = (float)System.Math.Max(tempMW, ((BoxRenderer)child).cyclicPercentBase);
								}
								if (child.GetWidthObj().IsUndefined() && (child is BlockRenderer))
								{
									float mW = ((BlockRenderer)child).CalcPercentualWidthBase();
									if (mW > 0)
									{
										ctx.SetNewContainerWidth((float)System.Math.Max(mW, ((BlockRenderer)child).GetWidth()));
										child.Layout((phase == ReflowPhase.AlignPercentual) ? phase : ReflowPhase.MinWidth);
										ctx.ResetNewContainerWidth();
									}
								}
								pos.size.SetHeight(((BoxRenderer)child).height + ((BoxRenderer)child).VerticalExtent());
								pos.size.SetWidth(pos.GetContentWidth());
							}
							else
							{
								// Inline boxes, anchors and flex items are laid out as items of
								// the current row.
								if ((IsInlineElement(childDisplay) && !(child is PageBreakRenderer)) || child is AnchorRenderer || IsFlexibleBox())
								{
									if (rows.Size() == 2 && rows.Get(0).IsBlank() && rows.Get(1).IsLinebreak(rows.Get(0)))
									{
										mw = UpdateMinWidth(mw, row);
										InlineItem item = row.GetLastItem();
										if (textAlign == RallaLix.Engine.Html.Doc.Style.TextAlign.Justify && item is StringRenderer)
										{
											((StringRenderer)item).lastToken = false;
										}
										row.FinalizeRow(child);
										LayoutRect rect = GetLineRectForWidth(1, row, clear);
										row = NewRow(this, rect, noStretch, clear);
										rows.Add(row);
									}
									// Published so fill-available inline children can size to what
									// is left in the row.
									ctx.SetRemainingSpaceInRow(row.availableSpace);
									float wdf = contentWidth;
									if (width == Length.MAX_CONTENT)
									{
										// A max-content box passes a fixed large width instead of
										// its content width.
										wdf = 10922f;
									}
									RStatus r = RStatus.OK;
									// ignore call for flex-rows inside flex lines
									if (!(row is FlexRowRenderer) || ((BoxRenderer)child).availableWidth == 0 || ((BoxRenderer)child).HasPercentualWidth())
									{
										// Flex, floating and ApplyComputed passes lay the child
										// out at the full content width; others use the smaller of
										// the content width and the available width minus extents.
										// Inside a flex row, a child that is already sized and has
										// no percentage width is not laid out again.
										if (IsFlexibleBox() || IsFloating() || phase == ReflowPhase.ApplyComputed)
										{
											ctx.SetNewContainerWidth(wdf);
										}
										else
										{
											float w = (float)System.Math.Min(contentWidth, availableWidth - HorizontalExtent());
											ctx.SetNewContainerWidth(w);
										}
										ctx.EnterContainer(row.pos.Location());
										r = child.Layout(phase);
										ctx.ExitContainer();
										ctx.ResetNewContainerWidth();
									}
									// When the child cannot fit in what is left, a required width
									// is set to force a new row unless the flex container is
									// no-wrap. The remaining space plus the width of trailing
									// whitespace strings goes to the last inline block before it,
									// so the row stays filled.
									if (!last_continues_word && child.GetOuterMinWidth(heightBase) > row.availableSpace)
									{
										Style.EFlexWrap? flx = Style().FlexWrap();
										if (flx != RallaLix.Engine.Html.Doc.Style.EFlexWrap.FlexNoWrap)
										{
											r = new RStatus((float)child.GetOuterMinWidth(base_width));
											InlineItem lastChild = row.GetLastItem();
											int shifted = 0;
											while (lastChild is StringRenderer && "".Equals(JString.Trim(((StringRenderer)lastChild).ToString())))
											{
												shifted = (int)(shifted + lastChild.GetWidth());
												lastChild = row.GetPrevItem((Renderer)lastChild);
											}
											if (lastChild is BlockRenderer && !IsFlexibleBox())
											{
												((BoxRenderer)lastChild).SetWidth((int)(((BlockRenderer)lastChild).GetWidth() + row.availableSpace + shifted));
											}
											if (!IsFlexibleBox())
											{
												row.availableSpace = 0;
											}
										}
									}
									int numTry = 0;
									int prevW = (int)r.requiredWidth;
									// Retry loop for an inline box. If it needs more than the
									// whole available width and stretching is allowed, the parent
									// is asked for it. If it needs more than the row has, the row
									// is finalized (and dropped if blank) and the child is laid
									// out again in a new row at the required width. More than 1000
									// rounds with the same required width abandon it with a log
									// entry.
									while (!r.Equals(RStatus.OK))
									{
										ctx.TestTermination();
										if (r.requiredWidth > availableWidth && !ctx.cannotStretch)
										{
											return new RStatus(r.requiredWidth + myBorderAndPadding);
										}

										if (r.requiredWidth >= row.availableSpace)
										{
											softWrapped = true;
											row.FinalizeRow(child);
											LayoutRect rect = GetLineRectForWidth(r.requiredWidth, row, clear);
											InlineItem item = row.GetLastItem();
											if (textAlign == RallaLix.Engine.Html.Doc.Style.TextAlign.Justify && item is StringRenderer)
											{
												((StringRenderer)item).lastToken = false;
											}
											if (row.IsEmpty() || row.IsBlank())
											{
												rows.Remove(row);
												if (!(rows.IsEmpty()))
												{
													row = rows.Get(rows.Size() - 1);
												}
												else
												{
													row = null;
												}
											}
											row = NewRow(this, rect, noStretch, clear);
											rows.Add(row);
											// Stretching is allowed for the retry only when the
											// request exceeds _temp_w; the original setting is
											// restored right after.
											ctx.cannotStretch = r.requiredWidth > _temp_w;
											ctx.SetNewContainerWidth(r.requiredWidth);
											ctx.EnterContainer(row.pos.Location());
											r = child.Layout(phase);
											ctx.ExitContainer();
											ctx.ResetNewContainerWidth();
											ctx.cannotStretch = noStretch;
										}
										// if we come here infinete loop may be caused beacuse we can not properly
										// dump the renderer tree with its content to a log
										if (!r.Equals(RStatus.OK))
										{
											if (((int)r.requiredWidth) == prevW)
											{
												numTry++;
											}
											else
											{
												prevW = (int)r.requiredWidth;
												numTry = 0;
											}
										}
										if (numTry > 1000)
										{
											if (GetElement() == null)
											{
												break;
											}
											GetElement().GetDocument().GetDataCache().Log2(16, GENERATE_PARTIAL + GetElement().GetTag() + " " + prevW + " times termination " + "(some elements could be missing from generated output)");
											break;
										}
									}
									prevMarginBottom = -32768;
									// The laid-out box is added to the row. A box that spans
									// several rows returns statuses with continueFrom, and each
									// continuation goes into a new row that may not stretch.
									r = row.AddItem(child, last_continues_word, ctx);
									mw = UpdateMinWidth(mw, row);
									PlaceAttachedFloats(row);
									numTry = 0;
									prevW = (int)r.requiredWidth;
									while (!r.Equals(RStatus.OK))
									{
										if (r.needNewRow || r.requiredWidth != 0)
										{
											childMW = child.GetMinWidthFrom(r.continueFrom, base_width);
											softWrapped = true;
											row.FinalizeRow(child);
											LayoutRect rect = GetLineRectForWidth(childMW, row, clear);
											mw = UpdateMinWidth(mw, row);
											InlineItem item = row.GetLastItem();
											if (textAlign == RallaLix.Engine.Html.Doc.Style.TextAlign.Justify && item is StringRenderer)
											{
												((StringRenderer)item).lastToken = false;
											}
											row = NewRow(this, rect, true, clear);
											rows.Add(row);
										}
										r = row.AddItem(child, r.continueFrom, ctx);
										PlaceAttachedFloats(row);
										if (!r.Equals(RStatus.OK))
										{
											if (((int)r.requiredWidth) == prevW)
											{
												numTry++;
											}
											else
											{
												prevW = (int)r.requiredWidth;
												numTry = 0;
											}
										}
										if (numTry > 1000)
										{
											if (GetElement() == null)
											{
												break;
											}
											GetElement().GetDocument().GetDataCache().Log2(16, GENERATE_PARTIAL + GetElement().GetTag() + " " + prevW + " times termination " + "(some elements could be missing from generated output)");
											break;
										}
									}
								}
								else
								{
									// In-flow block child or page break: it gets its own
									// BlockRowRenderer.
									if ((childFloat == RallaLix.Engine.Html.Doc.Style.Floating.None) || child is PageBreakRenderer)
									{
										if (child is PdfPageMarkupRenderer)
										{
											// PDF page markup is laid out against the outermost
											// container width (the first stacked width, or the
											// current one) minus this box's extents.
											ctx.SetNewContainerWidth((ctx.containerWidths.IsEmpty() ? ctx.GetContainerWidth() : ((float)ctx.containerWidths.Get(0))) - myBorderAndPadding);
											child.Layout(phase);
											ctx.ResetNewContainerWidth();
										}
										else
										{
											bool displayChecked = false;
											bool emptyPrevSibling = false;
											// Inside a list, a nested list or table that follows
											// an empty visible sibling first gets a row of one
											// line height.
											if (element.GetTag() == HtmlConstants.OL || element.GetTag() == HtmlConstants.UL)
											{
												if (rows.Size() > 1)
												{
													Element prev = element.GetPrevChild(child.element);
													if (prev != null && prev.GetChildCount() == 0 && prev.Style().GetAttribute(CSSName.DISPLAY) != CSSName.NONE)
													{
														emptyPrevSibling = true;
														if (child.element.GetTag() == HtmlConstants.OL || child.element.GetTag() == HtmlConstants.UL || child.IsTable())
														{
															row.SetHeight((int)element.GetLineHeight());
															displayChecked = true;
														}
													}
												}
											}
											// A list item whose first block child does not start
											// with text keeps its first row one line high, so that
											// row is not removed below.
											if (!emptyPrevSibling && this is ListItemRenderer && rows.Size() == 1)
											{
												if (child.element is BranchElement)
												{
													Java.Util.List<Element> cl = ((BranchElement)child.element).GetChildrenFlow(null, null);
													if (!cl.IsEmpty())
													{
														if (!(cl.Get(0) is ContentElement))
														{
															row.SetHeight((int)element.GetLineHeight());
															displayChecked = true;
														}
													}
												}
											}
											if (rows.Size() == 2 && rows.Get(0).IsBlank() && rows.Get(1).IsLinebreak(rows.Get(0)))
											{
												displayChecked = true;
											}
											// An unused current row (empty, blank or a bare line
											// break) is removed so the block row starts where that
											// row would have begun.
											if (!displayChecked && row.availableSpace == row.availableWidth)
											{
												RowRenderer jr = rows.Size() < 2 ? null : rows.Get(rows.Size() - 2);
												if (row.IsEmpty() || row.IsBlank() || row.IsLinebreak(jr))
												{
													rows.Remove(row);
													if (!(rows.IsEmpty()))
													{
														row = rows.Get(rows.Size() - 1);
													}
													else
													{
														row = null;
													}
												}
											}
											// With cleared floats the whole content width is used
											// as the request; otherwise a width measured from the
											// current row alone.
											mw = foundFloat ? contentWidth : UpdateMinWidth(0, row, false);
											if (row != null)
											{
												row.SuppressTrailingShy();
												row.FinalizeRow(child);
											}
											if (mw == 0 && base_width > 0 && child.GetElement().GetNestedContentLength() > 0 && !child.IsTableCell())
											{
												mw = child.GetMinWidth(heightBase);
											}
											LayoutRect r = GetLineRectForWidth(mw, row, clear);
											row = new BlockRowRenderer(this, r, noStretch, clear);
											rows.Add(row);
											if (child is PageBreakRenderer)
											{
												((InlineItem)child).AssignToRow(row);
											}
											float amw = ctx.GetContainerWidth();
											bool wasTableR = false;
											// Shrink-to-fit floats give the child its max-content
											// width (plus extents, widened to the available width
											// when it wrapped), but no less than the widest child
											// min width.
											if (IsFloating() && setMinWidth && max > 0)
											{
												float w = child.GetMaxWidth(availableWidth);
												if (child is BlockRenderer)
												{
													w += ((BlockRenderer)child).HorizontalExtent();
													if (((BlockRenderer)child).softWrapped && availableWidth < 16383)
													{
														w = (float)System.Math.Max(w, availableWidth - myBorderAndPadding);
													}
												}
												ctx.SetNewContainerWidth((float)System.Math.Max(max, w));
											}
											else
											{
												// Tables get the smaller of the content width and
												// the available width minus extents; a table wider
												// than the line rect is turned into a required-width
												// status below.
												if (child.IsTable() && !foundFloat)
												{
													ctx.SetNewContainerWidth((float)System.Math.Min(contentWidth, availableWidth - HorizontalExtent()));
													wasTableR = true;
												}
												else
												{
													ctx.SetNewContainerWidth(r.Width());
												}
											}
											ctx.EnterContainer(r.Location());
											((BoxRenderer)child).row = row;
											RStatus status = child.Layout(phase);
											ctx.ExitContainer();
											// A wrapping child that is not percentage-sized and
											// has no width marks this box as wrapped too.
											if ((child is BlockRenderer) && (((BlockRenderer)child).softWrapped && !IsCyclicPercentSized(child) && child.GetWidthObj().IsUndefined()))
											{
												softWrapped = true;
											}
											ctx.ResetNewContainerWidth();
											// When a page break changed the container width
											// (rotation or reset), the page width minus extents is
											// left for the following children.
											if ((child is PageBreakRenderer) && amw != ctx.GetContainerWidth())
											{
												ctx.SetNewContainerWidth(ctx.GetPageWidth() - myBorderAndPadding);
											}
											if (wasTableR)
											{
												if (((BoxRenderer)child).GetOuterWidth() > r.Width())
												{
													status = new RStatus(((BoxRenderer)child).GetOuterWidth());
												}
											}
											int numTry = 0;
											int prevW = (int)status.requiredWidth;
											// Retry loop for a block child. With stretching
											// allowed the required width goes to the parent.
											// Otherwise a line is searched below with clear + 1,
											// which asks for the full width; if that line starts
											// at the same y, the loop stops. The same 1000-round
											// guard applies.
											while (!status.Equals(RStatus.OK))
											{
												ctx.TestTermination();
												if (!ctx.cannotStretch)
												{
													return new RStatus(status.requiredWidth + myBorderAndPadding);
												}
												row.FinalizeRow(child);
												r = GetLineRectForWidth(status.requiredWidth, row, clear + 1);
												if (r.Y() == row.pos.Y())
												{
													break;
												}
												row = new BlockRowRenderer(this, r, noStretch, clear);
												rows.Add(row);
												ctx.cannotStretch = status.requiredWidth > _temp_w;
												r.SetWidth(status.requiredWidth);
												ctx.SetNewContainerWidth(r.Width());
												ctx.EnterContainer(r.Location());
												status = child.Layout(phase);
												ctx.ExitContainer();
												ctx.ResetNewContainerWidth();
												ctx.cannotStretch = noStretch;
												// if we come here infinete loop may be caused beacuse we can not properly
												// dump the renderer tree with its content to a log
												if (!status.Equals(RStatus.OK))
												{
													if (((int)status.requiredWidth) == prevW)
													{
														numTry++;
													}
													else
													{
														prevW = (int)status.requiredWidth;
														numTry = 0;
													}
												}
												if (numTry > 1000)
												{
													if (GetElement() == null)
													{
														break;
													}
													GetElement().GetDocument().GetDataCache().Log2(16, GENERATE_PARTIAL + GetElement().GetTag() + " " + prevW + " times termination " + "(some elements could be missing from generated output)");
													break;
												}
											}
											// An auto-width block whose children use percentages
											// is laid out again at the width they imply, capped by
											// the available width. A block with auto side margins
											// instead reuses its own outer width and resets its
											// computed margins, and uses the PreferredWidth phase
											// when that width fills the line.
											if (child.GetWidthObj().IsUndefined() && (child is BlockRenderer) && !IsBody())
											{
												BlockRenderer block = (BlockRenderer)child;
												float mW = block.CalcPercentualWidthBase();
												if (mW > 0)
												{
													mW += block.HorizontalExtent();
												}
												ReflowPhase? reflow = ReflowPhase.MinWidth;
												if (block.Style().HasAutoLeftOrRightMargin())
												{
													if (!(phase == ReflowPhase.MinWidth) && !block.IsTable() && !block.IsFlexibleItem() && !block.IsFlexibleBox() && !block.IsInline())
													{
														mW = block.GetOuterWidth();
														block.ResetComputedMargins();
														if (mW >= availableWidth - myBorderAndPadding)
														{
															reflow = ReflowPhase.PreferredWidth;
														}
													}
												}
												if (mW > 0)
												{
													mW = (float)System.Math.Min(mW, availableWidth - myBorderAndPadding);
													ctx.SetNewContainerWidth(mW);
													ctx.EnterContainer(r.Location());
													status = child.Layout(phase == ReflowPhase.AlignPercentual || phase == ReflowPhase.ApplyComputed ? phase : reflow);
													ctx.ExitContainer();
													ctx.ResetNewContainerWidth();
												}
											}
											// Adjacent vertical margins collapse: when both are
											// positive the smaller one is taken off the row's y,
											// leaving the larger as the gap. Example: a previous
											// bottom margin of 20 and a top margin of 12 shift the
											// row up by 12, leaving a gap of 20.
											float marginTop2 = ((BoxRenderer)child).MarginTop();
											float marginCorrector = 0;
											if (prevMarginBottom > 0 && marginTop2 > 0)
											{
												if (prevMarginBottom > marginTop2)
												{
													marginCorrector = marginTop2;
												}
												else
												{
													if (prevMarginBottom < marginTop2)
													{
														marginCorrector = prevMarginBottom;
													}
													else
													{
														marginCorrector = marginTop2;
													}
												}

												if (marginCorrector != 0)
												{
													row.pos.ShiftY(-marginCorrector);
													ctx.ForcePageOffsetRecalc();
												}
											}
											// If the row rejects the child, the row is removed and
											// the required width plus extents goes to the parent.
											status = row.AddItem(child, ctx);
											if (!status.Equals(RStatus.OK))
											{
												rows.Remove(row);
												if (status.requiredWidth > 0)
												{
													status.requiredWidth += myBorderAndPadding;
												}
												return status;
											}
											// Conditional page breaks leave the margin tracking as
											// it was.
											if (!(child is PageBreakRenderer) || !((PageBreakRenderer)child).IsConditional())
											{
												prevMarginBottom = row.GetBottomMarginOfBlock(heightBase);
											}

											mw = UpdateMinWidth(mw, row);
											if (child is PageBreakRenderer)
											{
												// After a rotating or resetting page break, this box
												// adopts the new container width.
												if (ctx.rotated || ctx.reset)
												{
													this.contentWidth = ctx.GetContainerWidth();
													mw = this.contentWidth;
													this.availableWidth = (int)this.contentWidth;
												}
											}
											// The block row is closed and an empty row opened for
											// the next child.
											row.FinalizeRow(child);
											r = GetLineRectForWidth(childMW, row, clear);
											row = NewRow(this, r, noStretch, clear);
											rows.Add(row);
											// The child's content width counts toward the min
											// width unless it is 16383 or more or the child
											// follows a shared percentage base.
											if (((BoxRenderer)child).contentWidth < 16383f && !IsCyclicPercentSized(child))
											{
												mw = (float)System.Math.Max(mw, ((BoxRenderer)child).contentWidth);
											}
										}
									}
								}
							}
						}
					}
				}
			}
			if (row != null)
			{
				// The last row is closed with no following child.
				row.SuppressTrailingShy();
				row.FinalizeRow(null);
			}
			// mw is recomputed over every row, including rows that changed after they were first
			// measured.
			foreach (RowRenderer rowRenderer in rows)
			{
				mw = UpdateMinWidth(mw, rowRenderer);
			}
			// Leaves the own-offset container and, for relative positioning, the extra offset
			// entered at the start of the pass.
			ctx.ExitContainer();
			if (!IsTableCell() && IsRelPositioned())
			{
				ctx.ExitContainer();
			}
			RowRenderer prevRow = (rows.Size() < 2 ? null : rows.Get(rows.Size() - 2));
			if (row != null)
			{
				// A trailing blank or bare line-break row is dropped when the row before it has
				// content.
				if (row.IsBlank() || row.IsLinebreak(prevRow))
				{
					if (prevRow != null && !prevRow.IsBlank())
					{
						rows.Remove(rows.Size() - 1);
						row = prevRow;
					}
				}
			}
			if (IsFlexibleBox())
			{
				Style.EFlexDirection? direction = Style().FlexDirection();
				Style.EFlexWrap? flx = Style().FlexWrap();
				// Reverse flex layouts reverse the rows and stack them again from y 0; row then
				// refers to the bottom row.
				if (direction == RallaLix.Engine.Html.Doc.Style.EFlexDirection.FlowColumnReverse || flx == RallaLix.Engine.Html.Doc.Style.EFlexWrap.FlexWrapReverse)
				{
					ArrayList<RowRenderer> rows2 = new ArrayList<RowRenderer>();
					foreach (RowRenderer rowRenderer in rows)
					{
						rows2.Add(0, rowRenderer);
					}
					rows = rows2;
					float ypos = 0;
					foreach (RowRenderer rowRenderer in rows)
					{
						rowRenderer.pos.SetY(ypos);
						ypos += rowRenderer.GetOuterHeight();
						row = rowRenderer;
					}
				}
			}
			// An inline box containing forced line breaks is not shrink-wrapped.
			if (IsInline() && IsLinebreaked())
			{
				compact_w = false;
			}
			// Shrink-wrapping applies in every pass except the final ones (ApplyComputed, or
			// AlignPercentual with a definite width), and to compact inline non-flex boxes in any
			// pass.
			if ((phase != ReflowPhase.ApplyComputed && !extendShortWord) || (compact_w && IsInline() && !IsFlexibleItem()))
			{
				bool maximized = false;
				width = GetWidthObj();
				if (width == Length.MAX_CONTENT || IsTableCell())
				{
					setMinWidth = true;
					maximized = true;
				}
				// A compact box that wrapped is widened to maxWidth (below 16383). This is not
				// done in MinWidth passes, in MaxWidth passes without a width cap, while a shared
				// base is applied, or when the box is maximized.
				if (compact_w && softWrapped && !maximized && !applyingComputedWidth)
				{
					if (!(phase == ReflowPhase.MinWidth))
					{
						if (phase != ReflowPhase.MaxWidth || _temp_w > 0)
						{
							if (maxWidth < 16383f)
							{
								mw = (float)System.Math.Max(mw, maxWidth);
							}
						}
					}
				}
				if (compact_w)
				{
					// A compact box's available width shrinks to its content min width plus
					// extents.
					availableWidth = ((int)mw) + myBorderAndPadding;
				}
				if (setMinWidth)
				{
					float oldCW = contentWidth;
					mw = (float)System.Math.Max(mw, minWidthValue);
					bool useMinWidth;
					// useMinWidth: with a bounded available width (or no positive mw), only
					// compact boxes outside MinWidth shrink to mw; an unbounded available width
					// with a positive mw always shrinks.
					if (availableWidth < 16383 || !(mw > 0))
					{
						useMinWidth = compact_w && !(phase == ReflowPhase.MinWidth);
					}
					else
					{
						useMinWidth = true;
					}
					if (useMinWidth || maximized)
					{
						contentWidth = mw;
						for (int i = 0; i < rows.Size(); i++)
						{
							RowRenderer rr = rows.Get(i);
							// Rows cannot offer more than the new content width.
							rr.availableSpace = System.Math.Min((int)contentWidth, rr.availableWidth);
						}
					}
					else
					{
						// Otherwise the box fills its available width, except in MinWidth passes,
						// where only compact floats, absolutes and inlines shrink to mw.
						if (!(phase == ReflowPhase.MinWidth))
						{
							contentWidth = (float)availableWidth - (float)myBorderAndPadding;
						}
						else
						{
							if (compact_w)
							{
								if (IsFloating() || IsAbsPositioned() || IsInline())
								{
									contentWidth = mw;
								}
							}
						}
					}
					if (_temp_w > 0)
					{
						contentWidth = (float)System.Math.Min(_temp_w, contentWidth);
					}
					// Right floats are positioned from the left edge, so a narrower box moves them
					// left by the difference. Example: a content width going from 500 to 300
					// shifts them by -200.
					if (oldCW > contentWidth && rightFloats != null)
					{
						foreach (FloatingElementRenderer fr in rightFloats)
						{
							fr.offset.ShiftX(contentWidth - oldCW);
						}
					}
				}
				// The max-width cap is applied before the min-width floor, so min-width wins when
				// both apply.
				if (_temp_w > 0)
				{
					contentWidth = (float)System.Math.Min(_temp_w, contentWidth);
				}
				if (minWidthValue > 0)
				{
					contentWidth = (float)System.Math.Max(minWidthValue, contentWidth);
				}
			}
			outerWidth = (((int)contentWidth) + myBorderAndPadding);
			// Horizontal margins are recomputed because auto and percentage values depend on the
			// final width; any growth of the outer width is added to each row's givenSpace.
			if (!IsTableCell() && contentWidth > 0 && phase != ReflowPhase.MaxWidth)
			{
				float prevOuterWidth = GetOuterWidth();
				SetMarginStart(-32768);
				SetMarginEnd(-32768);
				ComputedMarginValues comp_values = ComputeHorizontalMargins(ContainingBlock(), marginBase, GetWidth());
				SetMarginStart(comp_values.start);
				SetMarginEnd(comp_values.end);
				// because of percentage values margins could have changed their values
				myBorderAndPadding = HorizontalExtent();
				outerWidth = (((int)contentWidth) + myBorderAndPadding);
				if (outerWidth > prevOuterWidth)
				{
					for (int i = 0; i < rows.Size(); i++)
					{
						RowRenderer givenRow = rows.Get(i);
						givenRow.givenSpace = (int)(givenRow.givenSpace + (outerWidth - prevOuterWidth));
					}
				}
			}
			// Offset is recomputed since the margins may have changed.
			offset = new LayoutPoint(HorizontalOffset(), VerticalOffset());
			// contentHeight is the bottom of the last row or of any float.
			contentHeight = CalcHeight(row);
			Length heightObj = GetHeightObj();
			// Only a positive non-auto height is fixed; otherwise height keeps the 0 it was given
			// at the start of the pass.
			bool fixedHeight = !heightObj.IsAuto() && heightObj.IsPositive();
			height = fixedHeight ? (int)Length.ComputeValue(heightObj, (float)availableHeight, GetElement()) : height;
			int myVerticalBorderAndPadding = myBPSized ? VerticalBoxExtent() : 0;
			// Border-box heights lose their vertical border and padding, but not below 0. Example:
			// 100 with 30 of extent gives 70; with 120 of extent it gives 0.
			height -= System.Math.Min(height, myVerticalBorderAndPadding);
			if (fixedHeight)
			{
				// max-height and min-height only adjust a fixed height, and a percentage needs a
				// known available height. Min-height is applied after max-height, so it wins.
				Length maxHeight = GetMaxHeightObj();
				if (maxHeight.IsSpecified() && !maxHeight.IsNegative())
				{
					if (!maxHeight.IsPercentOrCalculated() || availableHeight > 0)
					{
						height = System.Math.Min(height, System.Math.Max(0, (int)Length.ComputeValue(maxHeight, (float)availableHeight, GetElement()) - myVerticalBorderAndPadding));
					}
				}
				Length minHeight = GetMinHeightObj();
				if (minHeight.IsSpecified() && !minHeight.IsNegative())
				{
					if (!minHeight.IsPercentOrCalculated() || availableHeight > 0)
					{
						height = System.Math.Max(height, (int)Length.ComputeValue(minHeight, (float)availableHeight, GetElement()) - myVerticalBorderAndPadding);
					}
				}
			}
			if (IsTableCell())
			{
				// table-cell contents can overlap bottom border!
				SetOuterHeight(height);
			}
			variableHeight = false;
			// When content is taller than the box: auto, percentage, table-cell, flex, body and
			// some page-markup heights grow to the content; a fixed height with overflow other
			// than visible is kept and marked variable; a fixed height with overflow visible is
			// kept unmarked.
			if (height < contentHeight)
			{
				string alignment = element.Style().GetAttributeValue(CSSName.OVERFLOW, "");
				if (heightObj.IsAuto() || !CssConstants.VISIBLE.Equals(alignment) || IsTableCell())
				{
					if (heightObj.IsAuto() || heightObj.IsPercentOrCalculated() || IsTableCell() || IsFlexibleBox() || IsBody() || ((this is PageMarkupRenderer) && HasOnlyDisplayedContent(element) && !hasDisplayedContent(height)))
					{
						height = (int)contentHeight;
					}
					else
					{
						variableHeight = true;
					}
				}
				valignOffset = 0;
			}
			else
			{
				if (height > contentHeight)
				{
					// When the box is taller than its content, flex containers align their rows
					// first, then middle or bottom alignment sets valignOffset. Example: height
					// 100 and content 60 give 20 for middle and 40 for bottom.
					if (IsFlexibleBox())
					{
						AlignFlexContent();
					}
					if (!IsTBRL() && height > contentHeight)
					{
						if (AlignedMiddle())
						{
							valignOffset = ((int)(height - contentHeight)) / 2;
						}
						else
						{
							if (AlignedBottom())
							{
								valignOffset = (int)(height - contentHeight);
							}
							else
							{
								if (row != null && IsFlexibleBox())
								{
									Style.EBoxAlignment? align = Style().BoxAlign();
									if (align == RallaLix.Engine.Html.Doc.Style.EBoxAlignment.BSTRETCH || Style().AlignItems() == RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionStretch)
									{
										// A single flex row stretches to the full height when the
										// alignment is stretch.
										if (rows.Size() == 1 && row.UpdateHeights(height))
										{
											contentHeight = height;
										}
									}
								}
							}
						}
					}
				}
				else
				{
					valignOffset = 0;
				}
			}
			// A single row that accepts the box height makes the content height equal to it.
			if (!IsTBRL() && (rows.Size() == 1) && row != null && row.UpdateHeights(height))
			{
				contentHeight = height;
			}
			// Collapses the last child's bottom margin with this box's bottom margin, unless the
			// parent is flex or border or padding separates them: when both are positive, the
			// smaller one is taken off the height.
			if (GetParent() == null || !(GetParent().IsFlexibleBox()))
			{
				// we try to reduce height with prevMarginBottom unless border is in between
				if ((prevMarginBottom > -32768) && VerticalBorderAndPaddingExtent() == 0)
				{
					float marginCorrector = 0;
					float marginBottom = MarginBottom();
					if (prevMarginBottom > 0 && marginBottom > 0)
					{
						if (prevMarginBottom > marginBottom)
						{
							marginCorrector = marginBottom;
						}
						else
						{
							if (prevMarginBottom < marginBottom)
							{
								marginCorrector = prevMarginBottom;
							}
							else
							{
								marginCorrector = marginBottom;
							}
						}

						if (marginCorrector != 0)
						{
							height = (int)(height - marginCorrector);
						}
					}
				}
			}
			// position absolute kids
			if (abs != null)
			{
				// Absolute children are laid out against the page width when the box is
				// shrink-wrapped, otherwise against the outer width of the box that
				// GetParentForAbs returns; they are then sorted by z-index, which Render relies
				// on.
				if (setMinWidth)
				{
					ctx.SetNewContainerWidth(ctx.GetPageWidth());
				}
				else
				{
					ctx.SetNewContainerWidth(GetParentForAbs().GetOuterWidth());
				}
				foreach (AbsolutePositionedRenderer absolutePositionedRenderer in abs)
				{
					absolutePositionedRenderer.Layout(phase);
				}
				ctx.ResetNewContainerWidth();
				Java.Util.Collections.Sort(abs, new ZIndexComparator());
			}
			ForgetAbsorption();
			// In vertical writing mode width and height are swapped, using the capped width when
			// there is one.
			if (IsTBRL())
			{
				// switch  width <-> height
				float tbrlWidth = _temp_w > 0 ? _temp_w : contentWidth;
				SetWidth(height);
				SetHeight((int)tbrlWidth);
			}
			CheckForPageBreaks(ctx);
			// When the document has a table of contents, a destination style registers this box as
			// a target.
			if (ctx.HasTocTable())
			{
				string destination = element.Style().GetAttributeValue(CSSName.DESTINATION, null);
				if (destination != null)
				{
					ctx.RegisterTocDestination(this, destination);
				}
			}
			// Only a completed pass records the memo used by the skip check at the top.
			lastContext_containerWidth = ctx.GetContainerWidth();
			lastContext_phase = phase;
			return RStatus.OK;
		}

		protected internal override void ForgetLastLayout()
		{
			// Forces the next DoLayout to run even with the same width, phase and parent height.
			lastContext_containerWidth = -163840;
		}

		private static bool HasOnlyDisplayedContent(Element e)
		{
			// True when the element has something displayed: visible text, an inline element that
			// itself has displayed content, or any other element except a line break. Empty text
			// and line breaks alone give false.
			List<Element> children = e.GetChildren();
			if (children == null)
			{
				return false;
			}
			foreach (Element child in children)
			{
				if (child is ContentElement)
				{
					if (!((ContentElement)child).HasVisibleContent())
					{
						continue;
					}
					return true;
				}
				if (child is InlineElement)
				{
					if (!HasOnlyDisplayedContent(child))
					{
						continue;
					}
					return true;
				}
				if (!(child is LineBreakElement))
				{
					return true;
				}
			}
			return false;
		}

		private bool hasDisplayedContent(int y)
		{
			// Looks at the non-blank rows reaching below y. Any item other than an anchor that is
			// not a fixed-height block ends the check with false; true is returned only if at
			// least one fixed-height block was found. DoLayout grows a page-markup box to its
			// content when this is false for its current height.
			if (rows == null)
			{
				return false;
			}
			bool result = false;
			foreach (RowRenderer rr in rows)
			{
				if (rr.pos.Y() + rr.GetHeight() <= y || rr.IsBlank())
				{
					continue;
				}
				List<InlineItem> items = rr.items;
				if (rr is BlockRowRenderer)
				{
					if (((BlockRowRenderer)rr).item != null)
					{
						items = Java.Util.Collections.SingletonList<InlineItem>(((BlockRowRenderer)rr).item);
					}
				}
				if (items != null)
				{
					foreach (InlineItem i in items)
					{
						if (!(i is AnchorRenderer))
						{
							if (!(i is BlockRenderer) || ((BlockRenderer)i).IsInline() || ((BlockRenderer)i).IsTable())
							{
								return false;
							}
							Length height = ((BlockRenderer)i).GetHeightObj();
							if (height.IsAuto() || height.IsPercentOrCalculated())
							{
								return false;
							}
							result = true;
						}
					}
				}
			}
			return result;
		}

		private static bool IsFootOrEndFnRef(Renderer renderer)
		{
			// A footnote or endnote reference, recognised by tag.
			Element e = renderer.GetElement();
			return e != null && (e.GetTag() == HtmlConstants.FOOTNOTEREF || e.GetTag() == HtmlConstants.ENDNOTEREF);
		}

		private static bool ProbablyLastWasWord(InlineItem lastItem)
		{
			// True when the last item is a non-blank string ending in a non-whitespace character.
			if (!(lastItem is StringRenderer))
			{
				return false;
			}
			string s = lastItem.ToString();
			if (s == null || JString.IsEmpty(JString.Trim(s)))
			{
				return false;
			}
			return !JCharacter.IsWhitespace(lastItem.GetLastContentChar());
		}

		private float getTextTokenBreakExtraSpaceMinWidth(ContentRenderer cntDat, int childPosition, float availableWidth)
		{
			// Width that must stay on the same line as the last token of cntDat. It is zero inside
			// flex boxes, for the last child, and when the text is empty or ends in whitespace. A
			// following note reference adds its whole outer min width; otherwise the look-ahead
			// measures the following text up to the first break opportunity.
			if (IsFlexibleBox() || childPosition + 1 >= children.Size())
			{
				return 0;
			}
			string s = cntDat.GetElement() == null ? null : cntDat.GetElement().GetContent();
			if (s == null || s.Length == 0 || JCharacter.IsWhitespace(s[s.Length - 1]))
			{
				return 0;
			}
			if (!IsFootOrEndFnRef(children.Get(childPosition + 1)))
			{
				return GetLookAheadExtraSpace(s[s.Length - 1], childPosition + 1);
			}
			return children.Get(childPosition + 1).GetOuterMinWidth(availableWidth);
		}

		private float GetLookAheadExtraSpace(char before, int childPos)
		{
			// Walks at most 8 following children, each of which must be text with font metrics. In
			// each one, the characters before the first break opportunity are measured, judged
			// against the previous character, which carries across children. The walk stops at the
			// first break, a non-text child or empty text.
			float w = 0;
			for (int i = childPos; i < children.Size() && i < childPos + 8; i++)
			{
				Renderer child = children.Get(i);
				Element childElem = child.GetElement();
				if (!(child is ContentRenderer) || !(childElem is ContentElement) || childElem.GetFontMetrics() == null)
				{
					break;
				}
				string s = childElem.GetContent();
				if (s == null || s.Length == 0)
				{
					break;
				}
				int j = 0;
				while (j < s.Length && !IsBreakOpportunity(before, s[j]))
				{
					before = s[j++];
				}
				if (j > 0)
				{
					w += childElem.GetFontMetrics().GetStringWidth(s.Substring(0, j), IsUseAwt());
				}
				if (j < s.Length)
				{
					break;
				}
			}
			return w;
		}

		public static bool IsBreakOpportunity(char before, char after)
		{
			// Checks in order. Whitespace or a soft hyphen on either side, or a pair
			// ContentElement allows, gives true; closing, other and final-quote punctuation after
			// the break gives false; otherwise a break is allowed only next to a CJK character.
			if (JCharacter.IsWhitespace(before) || JCharacter.IsWhitespace(after) || before == '\u00AD' || after == '\u00AD' || ContentElement.AllowedBreakAfter(before, after))
			{
				return true;
			}
			switch (JCharacter.GetType(after))
			{
				case END_PUNCTUATION:
				case OTHER_PUNCTUATION:
				case FINAL_QUOTE_PUNCTUATION:
				{
					return false;
				}

				default:
				{
					break;
				}
			}
			return IsCjk(before) || IsCjk(after);
		}

		private static bool IsCjk(char c)
		{
			// Ideographs plus the Hiragana, Katakana and Hangul scripts.
			if (JCharacter.IsIdeographic((int)c))
			{
				return true;
			}
			JCharacter.UnicodeScript us = JCharacter.UnicodeScriptOf((int)c);
			return us == JCharacter.UnicodeScript.HIRAGANA || us == JCharacter.UnicodeScript.KATAKANA || us == JCharacter.UnicodeScript.HANGUL;
		}

		private bool IsLinebreaked()
		{
			// True when there are at least two rows and one of them ends with a forced line break.
			if (rows.Size() < 2)
			{
				return false;
			}
			foreach (RowRenderer rr in rows)
			{
				if (rr.endsWithLinebreak)
				{
					return true;
				}
			}
			return false;
		}

		private float CalcPercentualWidthBase()
		{
			// Returns the container width that percentage-width children imply: each child's
			// content width divided by its percentage fraction, plus its extents, taking the
			// maximum. Example: a 25% child with content width 100 and extents 10 gives 100 / 0.25
			// + 10 = 410. Images, flex items and cyclic-percentage children are left out.
			float result = 0;
			if (children != null)
			{
				foreach (Renderer child in children)
				{
					Length width = child.GetWidthObj();
					if (width.IsPercentOrCalculated() && width.IsPositive() && !(child is ImageRenderer) && (child is BoxRenderer) && !((BoxRenderer)child).IsFlexibleItem() && !((BoxRenderer)child).HasCyclicPercentWidth())
					{
						BoxRenderer br = (BoxRenderer)child;
						float val = br.contentWidth / width.ComputeValue(1, element);
						if (!(val <= 0))
						{
							result = (float)System.Math.Max(result, val + br.HorizontalExtent());
						}
					}
				}
			}
			return result;
		}

		public virtual bool ChildrenHavePercentualWidth()
		{
			// Recurses through block children, so a percentage width anywhere below counts.
			if (children != null)
			{
				foreach (Renderer child in children)
				{
					if (child.GetWidthObj().IsPercentOrCalculated())
					{
						return true;
					}
					if ((child is BlockRenderer) && ((BlockRenderer)child).ChildrenHavePercentualWidth())
					{
						return true;
					}
				}
			}
			return false;
		}

		/*
		  * @see http://www.w3.org/TR/css-flexbox-1/#algo-line-align
		  */
		private void AlignFlexContent()
		{
			// Distributes the free height among flex rows according to align-content, falling back
			// to align-items when it is normal. Center starts at half the free space; space-around
			// uses free/rows as the step and starts at half a step; space-between spreads the
			// space across the gaps; stretch scales each row by height/contentHeight and returns;
			// space-evenly and other values only restack with no gaps. Example: with 40 free and
			// two rows, center starts at 20, space-around steps 20 from 10, and space-between
			// steps 40.
			int empty = (int)(height - contentHeight);
			if (empty <= 0 && rows == null || rows.Size() == 0)
			{
				return;
			}
			float initial_position = 0;
			float step = 0;
			Style.ItemPosition? val = Style().AlignContent();
			if (val == RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionNormal)
			{
				val = Style().AlignItems();
			}
			if (val != null)
			{
				switch (val)
				{
					case RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionSpaceEvenly:
					break;
					case RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionStretch:
					float factor = height / contentHeight;
					foreach (RowRenderer rowRenderer in rows)
					{
						int h = (int)(rowRenderer.GetHeight() * factor);
						rowRenderer.UpdateHeights(h);
						rowRenderer.pos.SetY(initial_position);
						initial_position += h;
					}
					return;

					case RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionCenter:
					initial_position = empty / 2f;
					contentHeight = height;
					break;
					case RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionSpaceAround:
					step = (float)empty / (float)(rows.Size());
					initial_position = step / 2;
					contentHeight = height;
					break;
					case RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionSpaceBetween:
					{
						if (rows.Size() > 1)
						{
							step = (float)empty / (float)(rows.Size() - 1);
							contentHeight = height;
						}
						break;
					}
				}
			}
			foreach (RowRenderer rowRenderer in rows)
			{
				rowRenderer.pos.SetY(initial_position);
				initial_position += rowRenderer.GetOuterHeight() + step;
			}
		}

		private RowRenderer NewRow(BoxRenderer bdr, LayoutRect lr, bool ns, int clear)
		{
			// Flex containers get FlexRowRenderer rows; other boxes get plain RowRenderer rows.
			if (IsFlexibleBox())
			{
				return new FlexRowRenderer(bdr, lr, ns, clear);
			}
			else
			{
				return new RowRenderer(bdr, lr, ns, clear);
			}
		}

		public override float GetX()
		{
			return x;
		}

		public override int GetAbsVerticalPosition()
		{
			// Adds valignOffset. A root box uses its own offset, falling back to VerticalOffset
			// when offset is not set.
			if (GetParent() != null)
			{
				return base.GetAbsVerticalPosition() + valignOffset;
			}
			return offset == null ? (VerticalOffset() + valignOffset) : ((int)offset.Y()) + valignOffset;
		}

		public override int GetAbsHorizontalPosition()
		{
			// Nested boxes add x to the parent-based position; a root box uses offset X directly.
			if (GetParent() != null)
			{
				return base.GetAbsHorizontalPosition() + (int)x;
			}
			return (int)offset.X();
		}

		public override int AlignContentToPageBreaks(Context.PageBreakRef pbObj)
		{
			// Moves content below a page break. It enters the same containers as Render (x and row
			// offset, relative offset, own offset, valign offset), lets floats and unanchored
			// absolute children align themselves, then walks the rows. A row the break cuts
			// through, or one holding absolute content, aligns itself, and the growth of its
			// bottom edge is added to shift, which then moves every following row. Returns the
			// context's page break count.
			TargetRenderContext ctx = (TargetRenderContext)GetContext();
			ctx.TestTermination();
			if (pbObj == null)
			{
				return ctx.PageBreaksCount();
			}
			// invalidate corrupted pagebreak object
			if (pbObj.originator == this && pbObj.shift == 0)
			{
				pbObj.RecalcOffset();
				return ctx.PageBreaksCount();
			}
			LayoutPoint origPoint = new LayoutPoint(x, GetOffsetInRow());
			ctx.EnterContainer(origPoint);
			if (!IsTableCell() && IsRelPositioned())
			{
				int l = Length.ComputeIntValue(element.Style().GetLengthAttributeValue(CSSName.LEFT), availableWidth, element);
				int t = Length.ComputeIntValue(element.Style().GetLengthAttributeValue(CSSName.TOP), availableHeight, element);
				LayoutPoint extraOffset = new LayoutPoint(l, t);
				ctx.EnterContainer(extraOffset);
			}
			// offset is this box's absolute top, used below to decide whether the break cuts
			// through it.
			float offset = ctx.GetAbsYOffset() + VerticalOffset();
			ctx.EnterContainer(this.offset);
			RowRenderer rowr = null;
			LayoutPoint valignPoint = new LayoutPoint(0.0f, valignOffset);
			ctx.EnterContainer(valignPoint);
			int ypos = 0;
			int overs = pbObj.GetOffset() + ypos;
			int maxFloatBottom = 0;
			if (leftFloats != null)
			{
				foreach (FloatingElementRenderer le in leftFloats)
				{
					ctx.TestTermination();
					le.AlignContentToPageBreaks(pbObj);
					le.SetHeight(le.renderer.GetOuterHeight());
					maxFloatBottom = System.Math.Max(maxFloatBottom, (int)le.offset.Y() + le.GetHeight());
				}
			}
			if (rightFloats != null)
			{
				foreach (FloatingElementRenderer @ref in rightFloats)
				{
					ctx.TestTermination();
					@ref.AlignContentToPageBreaks(pbObj);
					@ref.SetHeight(@ref.renderer.GetOuterHeight());
					maxFloatBottom = System.Math.Max(maxFloatBottom, (int)@ref.offset.Y() + @ref.GetHeight());
				}
			}
			if (abs != null)
			{
				foreach (AbsolutePositionedRenderer abp in abs)
				{
					ctx.TestTermination();
					if (abp.positionAnchor == null)
					{
						abp.AlignContentToPageBreaks(pbObj);
					}
				}
			}
			if (rows != null)
			{
				System.Collections.Generic.IEnumerator<RowRenderer> it = rows.GetEnumerator();
				int shift = 0;
				while (it.MoveNext())
				{
					ctx.TestTermination();
					RowRenderer rr = it.Current;
					rowr = rr;
					// handle page breaks stored as row items, recalc their heights
					if (pbObj.requestedSpace > 0 && (rr.GetItem() is PageBreakRenderer))
					{
						// When space was requested, page breaks held as row items recompute their
						// heights first.
						ctx.EnterContainer((rr).pos.Location());
						((BlockRowRenderer)rr).GetItem().AlignContentToPageBreaks(pbObj);
						ctx.ExitContainer();
					}
					float y = ctx.RecalcAndGetAbsYOffset() + rr.pos.Y();
					// recalc is true when the break y lies inside the row, excluding its last
					// unit, or when the row has absolute content.
					bool recalc = (overs >= y && (overs < (y + rr.GetHeight()) - 1 || rr.HasAbs()));
					if (shift > 0 || recalc)
					{
						if ((rr is BlockRowRenderer) && (!((BlockRowRenderer)rr).IsPageBreak()))
						{
							rr.pos.ShiftY(shift);
							int rememberLineDownEdge = (int)rr.pos.Y() + rr.GetHeight();
							((BlockRowRenderer)rr).AlignContentToPageBreaks(pbObj);
							int diff = (int)rr.pos.Y() + rr.GetHeight() - rememberLineDownEdge;
							shift += diff;
						}
						else
						{
							if (recalc)
							{
								rr.pos.ShiftY(shift);
								int rememberLineDownEdge = (int)rr.pos.Y() + rr.GetHeight();
								rr.AlignContentToPageBreaks(pbObj);
								int diff = (int)rr.pos.Y() + rr.GetHeight() - rememberLineDownEdge;
								shift += diff;
							}
							else
							{
								shift = (shift == 0 ? (overs - (int)y) : shift);
								rr.pos.ShiftY(shift);
							}
						}
					}
				}
			}
			// A break strictly inside the box's outer height marks the box as broken.
			if (overs > offset && overs < offset + GetOuterHeight())
			{
				SetPageBroken(true);
			}
			ctx.ExitContainer();
			//exit valignOffset
			if (!IsTableCell() && IsRelPositioned())
			{
				ctx.ExitContainer();
			}
			ctx.ExitContainer();
			//exit my own position
			ctx.ExitContainer();
			//recalc absorption
			ForgetAbsorption();
			// The height may grow to cover the shifted rows and floats plus valignOffset; it is
			// not reduced here, and a kept fixed height (variableHeight) is not grown.
			if (!IsTBRL() && !variableHeight)
			{
				int hgt = System.Math.Max(CalcHeight(rowr), maxFloatBottom) + valignOffset;
				if (this.height < hgt)
				{
					SetHeight(hgt);
				}
			}
			return ctx.PageBreaksCount();
		}

		public override RStatus FindAutoPageBreaks(List<Context.PageBreakRef> pbreaks, int top, int pheight)
		{
			// Looks for automatic page breaks within [top, top + pheight]; boxes entirely outside
			// that range are skipped. An avoid-break box that crosses the bottom but fits on a
			// page (with the table header, for cells) asks for a break before itself, unless the
			// context already has that break. Otherwise absolute children, rows, left floats and
			// right floats are searched, each of the last three stopping at its first break; the
			// last status found is returned.
			Context ctx = GetContext();
			ctx.TestTermination();
			LayoutPoint origPoint = new LayoutPoint(x, GetOffsetInRow());
			ctx.EnterContainer(origPoint);
			float offset = ctx.GetAbsYOffset();
			ctx.TestTermination();
			if (offset + GetOuterHeight() <= top || offset > top + pheight)
			{
				ctx.ExitContainer();
				return RStatus.OK;
			}
			RStatus found = RStatus.OK;
			int headerHeightIfTableCell = 0;
			if (IsTableCell())
			{
				headerHeightIfTableCell = ((TableCellRenderer)this).Table().GetHeaderHeight(false);
			}
			if (IsAvoidPageBreak() && !avoidPageBreakRelaxed && offset + GetOuterHeight() > top + pheight && (GetOuterHeight() + headerHeightIfTableCell < ctx.GetPageHeight()))
			{
				// place page break before "avoid-page-break" element
				Context.PageBreakRef newbrk = CreateAssignedPageBreak(true, GetExtraBottomOffset());
				if (!ctx.AlreadyHasPagebreak(newbrk))
				{
					pbreaks.Add(newbrk);
					found = new RStatus(1, ctx);
				}
				ctx.ExitContainer();
				return found;
			}
			if (!IsTableCell() && IsRelPositioned())
			{
				int l = Length.ComputeIntValue(element.Style().GetLengthAttributeValue(CSSName.LEFT), availableWidth, element);
				int t = Length.ComputeIntValue(element.Style().GetLengthAttributeValue(CSSName.TOP), availableHeight, element);
				LayoutPoint extraOffset = new LayoutPoint(l, t);
				ctx.EnterContainer(extraOffset);
			}
			ctx.EnterContainer(this.offset);
			if (abs != null)
			{
				foreach (AbsolutePositionedRenderer abp in abs)
				{
					ctx.TestTermination();
					if (abp.positionAnchor == null)
					{
						RStatus ss = abp.FindAutoPageBreaks(pbreaks, top, pheight);
						if (!ss.Equals(RStatus.OK))
						{
							found = ss;
						}
					}
				}
			}
			LayoutPoint valignPoint = new LayoutPoint(0.0f, valignOffset);
			ctx.EnterContainer(valignPoint);
			if (rows != null)
			{
				foreach (RowRenderer rr in rows)
				{
					ctx.TestTermination();
					RStatus ss = rr.FindAutoPageBreaks(pbreaks, top, pheight);
					if (!ss.Equals(RStatus.OK))
					{
						found = ss;
						break;
					}
				}
			}
			if (leftFloats != null)
			{
				foreach (FloatingElementRenderer fle in leftFloats)
				{
					ctx.TestTermination();
					RStatus ss = fle.FindAutoPageBreaks(pbreaks, top, pheight);
					if (!ss.Equals(RStatus.OK))
					{
						found = ss;
						break;
					}
				}
			}
			if (rightFloats != null)
			{
				foreach (FloatingElementRenderer fre in rightFloats)
				{
					ctx.TestTermination();
					RStatus ss = fre.FindAutoPageBreaks(pbreaks, top, pheight);
					if (!ss.Equals(RStatus.OK))
					{
						found = ss;
						break;
					}
				}
			}
			ctx.ExitContainer();
			//exit valignOffset
			if (!IsTableCell() && IsRelPositioned())
			{
				ctx.ExitContainer();
			}
			ctx.ExitContainer();
			//exit my own position
			ctx.ExitContainer();
			return found;
		}

		private static bool IsCyclicPercentSized(object item)
		{
			// True for boxes given a non-negative shared base; NaN and -1 compare false.
			return item is BoxRenderer && ((BoxRenderer)item).cyclicPercentBase >= 0;
		}

		private float UpdateMinWidth(float mw, RowRenderer row)
		{
			return UpdateMinWidth(mw, row, true);
		}

		private float UpdateMinWidth(float mw, RowRenderer row, bool withLineFloats)
		{
			// Raises mw by one row's width. A block row holding a shared-base box contributes that
			// base; other rows below 16383 contribute their content width (plus line floats for
			// line rows when asked) and, for auto-width boxes other than the body, their
			// percentage base.
			if (row is BlockRowRenderer && IsCyclicPercentSized(((BlockRowRenderer)row).item))
			{
				return (float)System.Math.Max(mw, ((BoxRenderer)((BlockRowRenderer)row).item).cyclicPercentBase);
			}
			if (row != null && row.contentWidth < 16383f)
			{
				if (GetWidthObj().IsUndefined() && !IsBody())
				{
					mw = (float)System.Math.Max(mw, row.ComputePercentualBase());
				}
				float rowWidth = row.contentWidth;
				if (withLineFloats && rowWidth > 0 && !(row is BlockRowRenderer))
				{
					rowWidth += row.lineFloatsWidth;
				}
				mw = (float)System.Math.Max(mw, rowWidth);
			}
			return mw;
		}

		private void PlaceAttachedFloats(RowRenderer row)
		{
			// Floats attached to a row are moved so their y equals the row bottom minus
			// attachToBottomEdge, when that is positive. It is called after items are added, so
			// the floats follow the row as it grows.
			float rowBottom = row.pos.Y() + row.GetHeight();
			if (leftFloats != null)
			{
				foreach (FloatingElementRenderer fl in leftFloats)
				{
					if (fl.attachTo == row)
					{
						float y = rowBottom - fl.attachToBottomEdge;
						if (y > 0)
						{
							fl.offset.SetY(y);
						}
					}
				}
			}
			if (rightFloats != null)
			{
				foreach (FloatingElementRenderer fr in rightFloats)
				{
					if (fr.attachTo == row)
					{
						float y = rowBottom - fr.attachToBottomEdge;
						if (y > 0)
						{
							fr.offset.SetY(y);
						}
					}
				}
			}
		}

		public override int GetAbsPositionedBottomEdge()
		{
			// Lowest bottom of absolute content in this subtree, computed once and cached until
			// ForgetAbsorption: each absolute child's position plus outer height, its own nested
			// value, and every child's value, floored at 0. Zero when NoAbsPositioned reports
			// none.
			if (NoAbsPositioned())
			{
				return 0;
			}
			if (absPositionedBottomEdge == -32768)
			{
				if (abs != null)
				{
					foreach (AbsolutePositionedRenderer child in abs)
					{
						absPositionedBottomEdge = System.Math.Max(absPositionedBottomEdge, child.GetAbsVerticalPosition() + child.renderer.GetOuterHeight());
						absPositionedBottomEdge = System.Math.Max(absPositionedBottomEdge, child.renderer.GetAbsPositionedBottomEdge());
					}
				}
				if (children != null)
				{
					foreach (Renderer child in children)
					{
						absPositionedBottomEdge = System.Math.Max(absPositionedBottomEdge, child.GetAbsPositionedBottomEdge());
					}
				}
				absPositionedBottomEdge = System.Math.Max(absPositionedBottomEdge, 0);
			}
			return absPositionedBottomEdge;
		}

		private void ForgetAbsorption()
		{
			absPositionedBottomEdge = -32768;
		}

		private int CalcHeight(RowRenderer jrow)
		{
			// Bottom of the content: the given row's bottom, any float's bottom, and for the body
			// the lowest absolute content.
			int height = jrow == null ? 0 : ((int)jrow.pos.Y()) + jrow.GetHeight();
			if (leftFloats != null)
			{
				foreach (FloatingElementRenderer le in leftFloats)
				{
					height = (int)System.Math.Max(height, ((int)le.offset.Y()) + ((int)le.size.Height()));
				}
			}
			if (rightFloats != null)
			{
				foreach (FloatingElementRenderer re in rightFloats)
				{
					height = (int)System.Math.Max(height, ((int)re.offset.Y()) + ((int)re.size.Height()));
				}
			}
			if (IsBody())
			{
				height = (int)System.Math.Max(height, GetAbsPositionedBottomEdge());
			}
			return height;
		}

		public override bool DoesNotPrintToPage()
		{
			// Tells whether nothing of this box lands on the current page, checking in the order
			// Render paints: position, borders, background colour or image, absolute children,
			// rows, floats. It enters the same containers as Render and leaves each one on every
			// return path.
			Context ctx = GetContext();
			ctx.TestTermination();
			bool result = true;
			if (contentWidth < 1 && height < 1 && abs == null)
			{
				return true;
			}
			string display = element.Style().GetOwnAttributeValue(CSSName.DISPLAY, "");
			if (CssConstants.NONE.Equals(display))
			{
				return true;
			}
			LayoutPoint orig_point = new LayoutPoint(x, GetOffsetInRow());
			ctx.EnterContainer(orig_point);
			// First, a box wholly below the page, or wholly above it by outer height and absolute
			// content, is skipped unless page markup is being drawn.
			bool here_1 = ctx.GetYOffsetOnPage() + 1 > ctx.GetPageHeight();
			bool here_2 = ctx.GetYOffsetOnPage() + (float)System.Math.Max(GetOuterHeight(), GetAbsPositionedBottomEdge()) < 0;
			if (!(this is PageMarkupRenderer) && !ctx.IsByPageMarkup())
			{
				if (here_1 || here_2)
				{
					ctx.ExitContainer();
					return true;
				}
			}
			// The same tests with inclusive edges; a box that reaches the page only by one unit at
			// the top or bottom is tested again without its margins.
			here_1 = ctx.GetYOffsetOnPage() + 1 >= ctx.GetPageHeight();
			here_2 = ctx.GetYOffsetOnPage() + (float)System.Math.Max(GetOuterHeight(), GetAbsPositionedBottomEdge()) <= 0;
			if (!(here_1) && !(here_2) && !(IsTableCell()))
			{
				// special case, this boxrenderer may display one pixel either at
				// bottom or at the top
				here_1 = ctx.GetYOffsetOnPage() + MarginTop() + 1 >= ctx.GetPageHeight();
				here_2 = ctx.GetYOffsetOnPage() + GetOuterHeight() - MarginBottom() <= 0;
			}
			if (!here_1 && !here_2 && HasBorder())
			{
				ctx.ExitContainer();
				return false;
			}
			// skip fillBackground and drawBorders
			bool checkBackground = (this is PageMarkupRenderer) || ctx.IsByPageMarkup() || (!here_1 && !here_2);
			// A background colour with alpha or a background image counts as printed only when the
			// box area itself is on the page, or when page markup is drawn.
			bool relp = false;
			if (!IsTableCell() && IsRelPositioned())
			{
				int l = Length.ComputeIntValue(element.Style().GetLengthAttributeValue(CSSName.LEFT), availableWidth, element);
				int t = Length.ComputeIntValue(element.Style().GetLengthAttributeValue(CSSName.TOP), availableHeight, element);
				LayoutPoint extraOffset = new LayoutPoint(l, t);
				ctx.EnterContainer(extraOffset);
				relp = true;
			}
			ctx.EnterContainer(offset);
			bool hasTransform = ApplyTransform(ctx);
			Color color = element.Style().GetOwnColorAttributeValue(CSSName.BACKGROUND_COLOR, null);
			if (checkBackground && color != null && color.alpha > 0)
			{
				if (hasTransform)
				{
					ResetTransform(ctx);
				}
				if (relp)
				{
					ctx.ExitContainer();
				}
				ctx.ExitContainer();
				ctx.ExitContainer();
				return false;
			}
			if (checkBackground && element.Style().GetAttribute(CSSName.BACKGROUND_IMAGE) != null)
			{
				if (hasTransform)
				{
					ResetTransform(ctx);
				}
				if (relp)
				{
					ctx.ExitContainer();
				}
				ctx.ExitContainer();
				ctx.ExitContainer();
				return false;
			}
			if (abs != null)
			{
				LayoutPoint offs = new LayoutPoint(-PaddingLeft(), 0);
				ctx.EnterContainer(offs);
				foreach (AbsolutePositionedRenderer abs1 in abs)
				{
					ctx.TestTermination();
					if (!abs1.DoesNotPrintToPage())
					{
						result = false;
					}
				}
				ctx.ExitContainer();
			}
			LayoutPoint valignPoint = new LayoutPoint(0.0f, valignOffset);
			ctx.EnterContainer(valignPoint);
			if (this is PageMarkupRenderer)
			{
				((TargetRenderContext)ctx).SetPageMarkupMode(true);
			}
			if (result && (rows != null))
			{
				float extraOffset = 0;
				bool lastPage = ctx.OnLastPage();
				foreach (RowRenderer rr in rows)
				{
					ctx.TestTermination();
					// Endnote rows in the body are shifted or skipped exactly as in Render, so
					// both agree on what prints.
					if (extraOffset != -1)
					{
						if (extraOffset == 0 && IsBody() && (rr is BlockRowRenderer) && (((BlockRowRenderer)rr).item is EndnoteRenderer))
						{
							RowRenderer frow = rows.Get(rows.Size() - 1);
							float ry1 = ctx.GetAbsYOffset() + ((BlockRowRenderer)rr).pos.Y();
							float ry2 = ctx.GetAbsYOffset() + frow.pos.Y() + frow.GetHeight();
							float lastPageOffset = !lastPage ? 0 : ((int)(ctx.GetAbsYOffsetOfPageTop() + ctx.GetFullPageHeight() - VerticalExtent()));
							bool single = (ry2 - ry1 < ctx.GetFullPageHeight());
							if (ry2 - ry1 < lastPageOffset && single)
							{
								extraOffset = lastPageOffset - ry2;
							}
							else
							{
								if (ry2 - ry1 > lastPageOffset && single)
								{
									extraOffset = -1;
									continue;
								}
								else
								{
									if (ry2 - ry1 > ctx.GetFullPageHeight())
									{
										extraOffset = -2;
									}
								}
							}
						}
						if (extraOffset > 0)
						{
							LayoutPoint offs2 = new LayoutPoint(0.0f, extraOffset);
							ctx.EnterContainer(offs2);
						}
						if (!rr.DoesNotPrintToPage())
						{
							if (extraOffset > 0)
							{
								ctx.ExitContainer();
							}
							result = false;
							break;
						}
						if (extraOffset > 0)
						{
							ctx.ExitContainer();
						}
					}
				}
			}
			if (this is PageMarkupRenderer)
			{
				((TargetRenderContext)ctx).SetPageMarkupMode(false);
			}
			if (result && leftFloats != null)
			{
				foreach (FloatingElementRenderer lre in leftFloats)
				{
					ctx.TestTermination();
					if (!lre.DoesNotPrintToPage())
					{
						result = false;
						break;
					}
				}
			}
			if (result && rightFloats != null)
			{
				foreach (FloatingElementRenderer rre in rightFloats)
				{
					ctx.TestTermination();
					if (!rre.DoesNotPrintToPage())
					{
						result = false;
						break;
					}
				}
			}
			if (hasTransform)
			{
				ResetTransform(ctx);
			}
			ctx.ExitContainer();
			if (result && abs != null)
			{
				valignPoint = new LayoutPoint(-PaddingLeft(), -PaddingTop());
				ctx.EnterContainer(valignPoint);
				foreach (AbsolutePositionedRenderer abs1 in abs)
				{
					if (abs1.zindex >= 0)
					{
						ctx.TestTermination();
						if (!abs1.DoesNotPrintToPage())
						{
							result = false;
							break;
						}
					}
				}
				ctx.ExitContainer();
			}
			ctx.ExitContainer();
			if (relp)
			{
				ctx.ExitContainer();
			}
			ctx.ExitContainer();
			return result;
		}

		public override RStatus Render()
		{
			// Paints the box in this order: background, borders, unanchored absolute children with
			// negative z-index, tagged start, rows, floats, tagged end, heading bookmarks, then
			// absolute children with non-negative z-index (anchored ones through their anchor). A
			// failing status from the rows or absolute children is returned.
			TargetRenderContext ctx = (TargetRenderContext)GetContext();
			ctx.TestTermination();
			RStatus retVal = RStatus.OK;
			// test trivial cases first
			if (contentWidth < 1 && height < 1 && abs == null)
			{
				// An empty box draws nothing. In DOCX output, a footnote or endnote reference
				// whose style asks for it still starts a text run, whose text joins
				// GENERATE_PARTIAL with a CSSName value.
				if (ctx.IsDocx() && element != null && (element.GetTag() == HtmlConstants.FOOTNOTEREF || element.GetTag() == HtmlConstants.ENDNOTEREF))
				{
					if (this.Style().GetAttributeValue(CSSName.DOCX_HAS_FOOT_OR_END_NOTE_REFS, null) != null)
					{
						string text_ = GetElement().GetTag() == HtmlConstants.ENDNOTEREF ? GENERATE_PARTIAL + CSSName.DOCX_ENDNOTE_REF_RUN_ENVELOPMENT : GENERATE_PARTIAL + CSSName.DOCX_FOOTNOTE_REF_RUN_ENVELOPMENT;
						ctx.StartText(null, GetOuterWidth(), GetOuterHeight(), -1, GetLang(), text_);
					}
				}
				return retVal;
			}
			string display = element.Style().GetAttributeValue(CSSName.DISPLAY, "");
			if (!(CssConstants.NONE.Equals(display)))
			{
				LayoutPoint orig_point = new LayoutPoint(x, GetOffsetInRow());
				ctx.EnterContainer(orig_point);
				if (!ctx.IsByPageMarkup())
				{
					float gh = GetOuterHeight();
					// Boxes wholly below or above the page are skipped unless page markup is
					// drawn.
					if (ctx.GetYOffsetOnPage() + 1 > ctx.GetPageHeight() || ctx.GetYOffsetOnPage() + (float)System.Math.Max(gh, GetAbsPositionedBottomEdge()) < 0)
					{
						ctx.ExitContainer();
						return retVal;
					}
				}
				bool relp = false;
				// In a border-only pass a table cell draws just its borders and returns.
				if (IsTableCell() && ctx.borderToPrint >= 1f)
				{
					ctx.EnterContainer(offset);
					DrawBorders(ctx);
					ctx.ExitContainer();
					ctx.ExitContainer();
					return RStatus.OK;
				}
				if (!IsTableCell() && IsRelPositioned())
				{
					int l = Length.ComputeIntValue(element.Style().GetLengthAttributeValue(CSSName.LEFT), availableWidth, element);
					int t = Length.ComputeIntValue(element.Style().GetLengthAttributeValue(CSSName.TOP), availableHeight, element);
					LayoutPoint extraOffset = new LayoutPoint(l, t);
					ctx.EnterContainer(extraOffset);
					relp = true;
				}
				ctx.EnterContainer(offset);
				bool hasTransform = ApplyTransform(ctx);
				float savedShiftPosition = ShiftSubSup(ctx);
				float opacity = element.Style().GetFloatAttributeValue(CSSName.INTERNAL_OPACITY, 1f);
				if (opacity < 1.0f)
				{
					ctx.SetOpacity(opacity);
				}
				FillBackground(ctx);
				float cachedBorderToPrint = ctx.borderToPrint;
				if (!IsTableCell())
				{
					// Non-cells paint their own borders with borderToPrint at -1; the cached value
					// is restored before the rows are drawn.
					ctx.borderToPrint = -1;
				}
				if (ctx.borderToPrint <= 1f)
				{
					DrawBorders(ctx);
				}
				// ShiftSubSup entered a container when it returned non-zero; that container is
				// left before the children are drawn.
				if (savedShiftPosition != 0)
				{
					ctx.ExitContainer();
				}
				if (abs != null)
				{
					LayoutPoint offs = new LayoutPoint(-PaddingLeft(), 0);
					ctx.EnterContainer(offs);
					foreach (AbsolutePositionedRenderer abs1 in abs)
					{
						if (abs1.positionAnchor != null)
						{
							abs1.positionAnchor.deferredOffset = null;
						}
						if (abs1.zindex < 0 && abs1.positionAnchor == null)
						{
							ctx.TestTermination();
							RStatus tmp = abs1.Render();
							if (!tmp.Equals(RStatus.OK))
							{
								retVal = tmp;
							}
						}
					}
					ctx.ExitContainer();
				}
				bool textdir = ApplyTextDirection(ctx);
				LayoutPoint valignPoint = new LayoutPoint(0.0f, valignOffset);
				ctx.EnterContainer(valignPoint);
				ctx.borderToPrint = cachedBorderToPrint;
				//text-wrap support
				string textWrap = element.Style().GetAttributeValue(CSSName.OVERFLOW, "");
				// Overflow hidden clips to the box. A text area's scrollbar width is taken off the
				// clip, on the left side for right-to-left text. The graphics context pushed here
				// is popped after the bookmarks.
				if (CssConstants.HIDDEN.Equals(textWrap))
				{
					LayoutPoint p = ctx.GetOffsetOnPage();
					ctx.PushGContext();
					int scrollbarWidth = 0;
					if (this is TextareaRenderer)
					{
						scrollbarWidth = ((TextareaRenderer)this).scrollbarWidth;
					}
					ctx.SetClip(((int)p.X()) + (element.IsRTL() ? scrollbarWidth : 0), (int)p.Y(), ((int)GetWidth()) - scrollbarWidth, GetHeight()
						);
				}
				StartTag(ctx, cachedBorderToPrint);
				if (retVal == RStatus.OK && rows != null && !(rows.IsEmpty()))
				{
					float extraOffset = 0;
					bool lastPage = ctx.OnLastPage();
					System.Collections.Generic.IEnumerator<RowRenderer> iterator = rows.GetEnumerator();
					while (iterator.MoveNext())
					{
						ctx.TestTermination();
						RowRenderer rr = iterator.Current;
						if (extraOffset == -1)
						{
							continue;
						}
						// Endnotes in the body. On the last page, a group from the first endnote
						// row to the end of the last row that is shorter than a page and than
						// lastPageOffset is moved down by lastPageOffset - ry2, so it ends at
						// lastPageOffset. On any other page lastPageOffset is 0, so a group
						// shorter than a page sets extraOffset to -1, which skips every remaining
						// row. A group taller than a page sets -2 and renders unshifted.
						if (extraOffset == 0 && IsBody() && (rr is BlockRowRenderer) && (((BlockRowRenderer)rr).item is EndnoteRenderer))
						{
							RowRenderer frow = rows.Get(rows.Size() - 1);
							float ry1 = ctx.GetAbsYOffset() + ((BlockRowRenderer)rr).pos.Y();
							float ry2 = ctx.GetAbsYOffset() + frow.pos.Y() + frow.GetHeight();
							float lastPageOffset = !lastPage ? 0 : ((int)(ctx.GetAbsYOffsetOfPageTop() + ctx.GetFullPageHeight() - VerticalExtent()));
							bool single = (ry2 - ry1 < ctx.GetFullPageHeight());
							if (ry2 - ry1 < lastPageOffset && single)
							{
								extraOffset = lastPageOffset - ry2;
								ctx.SetPageMarkupMode(true);
							}
							else
							{
								if (ry2 - ry1 > lastPageOffset && single)
								{
									extraOffset = -1;
									continue;
								}
								else
								{
									if (ry2 - ry1 > ctx.GetFullPageHeight())
									{
										extraOffset = -2;
									}
								}
							}
						}
						if (extraOffset > 0)
						{
							LayoutPoint offs = new LayoutPoint(0.0f, extraOffset);
							ctx.EnterContainer(offs);
						}
						RStatus r = rr.Render();
						if (!r.Equals(RStatus.OK))
						{
							if (extraOffset > 0)
							{
								ctx.ExitContainer();
							}
							retVal = r;
							break;
						}
						if (extraOffset > 0)
						{
							ctx.ExitContainer();
						}
					}
				}
				if (leftFloats != null)
				{
					foreach (FloatingElementRenderer le in leftFloats)
					{
						ctx.TestTermination();
						le.Render();
					}
				}
				if (rightFloats != null)
				{
					foreach (FloatingElementRenderer re in rightFloats)
					{
						ctx.TestTermination();
						re.Render();
					}
				}
				EndTag(ctx);
				// Headings H1 to H6 become bookmark levels 1 to 6. A bookmark destination is named
				// from the tag and the absolute y offset; a TOC destination comes from the style's
				// destination value.
				if (ctx.GenerateBookmarksFromHeadings() || ctx.HasTocTable())
				{
					int bookMarkTag = -1;
					if (element.GetTag() == HtmlConstants.H1)
						bookMarkTag = 1;
					else
					{
						if (element.GetTag() == HtmlConstants.H2)
							bookMarkTag = 2;
						else
						{
							if (element.GetTag() == HtmlConstants.H3)
								bookMarkTag = 3;
							else
							{
								if (element.GetTag() == HtmlConstants.H4)
									bookMarkTag = 4;
								else
								{
									if (element.GetTag() == HtmlConstants.H5)
										bookMarkTag = 5;
									else
									{
										if (element.GetTag() == HtmlConstants.H6)
											bookMarkTag = 6;
									}
								}
							}
						}
					}
					if (bookMarkTag > 0)
					{
						LayoutPoint xyPoint = ctx.GetOffsetOnPage();
						if (ctx.GenerateBookmarksFromHeadings() && !JString.EqualsIgnoreCase(CSSName.NONE.ToString(), element.Style().GetAttributeValue(CSSName.EXCLUDE_FROM_BOOKMARKS, CSSName.DEFAULT.ToString())))
						{
							string destination = element.GetTag()?.ToString() + "_" + JString.ValueOf(ctx.GetAbsYOffset());
							string content = JString.Trim(element.GetContent());
							ctx.RegisterDestination(destination);
							ctx.RegisterLink(destination);
							ctx.AddDestination(xyPoint.Y(), destination);
							try
							{
								ctx.AddBookmark(bookMarkTag, content, "#" + destination, this);
							}
							catch (CryptographyException e)
							{
								JThrowable.PrintStackTrace(e);
							}
						}
						if (ctx.HasTocTable())
						{
							string destination = element.Style().GetAttributeValue(CSSName.DESTINATION, null);
							if (destination != null)
							{
								ctx.RegisterDestination(destination);
								ctx.AddDestination(xyPoint.Y(), destination);
							}
						}
					}
				}
				if (CssConstants.HIDDEN.Equals(textWrap))
				{
					ctx.PopGContext();
				}
				if (hasTransform)
				{
					ResetTransform(ctx);
				}
				if (abs != null)
				{
					valignPoint = new LayoutPoint(-PaddingLeft(), -PaddingTop());
					ctx.EnterContainer(valignPoint);
					foreach (AbsolutePositionedRenderer abs1 in abs)
					{
						if (abs1.zindex < 0)
						{
							continue;
						}
						ctx.TestTermination();
						RStatus tmp = abs1.positionAnchor != null ? abs1.positionAnchor.RenderDeferred() : abs1.Render();
						if (!tmp.Equals(RStatus.OK))
						{
							retVal = tmp;
						}
					}
					ctx.ExitContainer();
				}
				//valignOffset
				ctx.ExitContainer();
				if (textdir)
				{
					ResetTransform(ctx);
				}
				if (opacity < 1.0f)
				{
					ctx.ResetOpacity();
				}
				//myOffset
				ctx.ExitContainer();
				if (relp)
				{
					ctx.ExitContainer();
				}
				ctx.ExitContainer();
			}
			return retVal;
		}

		public override int GetContentHeight()
		{
			return (int)contentHeight;
		}

		/// <summary>
		/// Opens a structure element for tagged output when no border-only pass is running.
		/// Elements without children open nothing, except table cells. Cells in a TOC table open a
		/// paragraph; other cells open TD or TH with a "cols,rows" span when either exceeds 1; list
		/// items, lists and all other boxes open the matching structure. EndTag makes the same
		/// choices.
		/// </summary>
		protected internal virtual void StartTag(TargetRenderContext context, float bordertoprint)
		{
			if (IsTaggedOutput(context) && context.borderToPrint <= 0)
			{
				// just omit empty elements
				if (element != null && element.GetChildCount() == 0 && !IsTableCell())
				{
					return;
				}
				if (IsTableCell())
				{
					TableCellRenderer tcr = (TableCellRenderer)this;
					// Ignore TOC Table Cell
					if (tcr.Table().GetElement().GetTag() == HtmlConstants.TOC)
					{
						context.StartParagraph(false, 0, 0, 0, 0, bordertoprint, null, GetTitle(context), contentWidth, contentHeight, GetLang(), HtmlConstants.P.ToString()
							, false);
						return;
					}
					Context.StructTag tableCellType = Context.StructTag.TD;
					if (element != null && "th".Equals(element.GetTag().ToString()))
						tableCellType = Context.StructTag.TH;
					string span = null;
					if (tcr.ColSpan() > 1 || tcr.RowSpan() > 1)
						span = tcr.ColSpan() + "," + tcr.RowSpan();
					context.StartCell(tableCellType, false, defaultHeight, GetTitle(context), contentWidth, contentHeight, GetLang(), span);
					return;
				}
				if (this is ListItemRenderer)
				{
					context.StartListItem(-1, false, null, 0, GetTitle(context), contentWidth, contentHeight, null, GetLang(), null, false);
					return;
				}
				if (element != null)
				{
					if (element.GetTag() == HtmlConstants.OL || element.GetTag() == HtmlConstants.UL)
					{
						// The list style is mapped to a code for StartList; a missing or
						// unrecognised style leaves -1, and the raw style text is passed along.
						CSSValue listStyleType = element.Style().GetAttribute(CSSName.LIST_STYLE_TYPE);
						int listType = -1;
						string listStyle = null;
						if (listStyleType != null)
						{
							listStyle = listStyleType.ToString();
							if ("decimal".Equals(listStyle) || "1".Equals(listStyle))
							{
								listType = 1;
							}
							else
							{
								if ("lower-alpha".Equals(listStyle) || "a".Equals(listStyle))
								{
									listType = 2;
								}
								else
								{
									if ("upper-alpha".Equals(listStyle) || "A".Equals(listStyle))
									{
										listType = 3;
									}
									else
									{
										if ("lower-roman".Equals(listStyle) || "i".Equals(listStyle))
										{
											listType = 4;
										}
										else
										{
											if ("upper-roman".Equals(listStyle) || "I".Equals(listStyle))
											{
												listType = 5;
											}
											else
											{
												if (JString.EqualsIgnoreCase(listStyle, "disc"))
												{
													listType = 6;
												}
												else
												{
													if (JString.EqualsIgnoreCase(listStyle, "circle"))
													{
														listType = 7;
													}
													else
													{
														if (JString.EqualsIgnoreCase(listStyle, "square"))
														{
															listType = 8;
														}
														else
														{
															if (JString.EqualsIgnoreCase(listStyle, "none"))
															{
																listType = 0;
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
						context.StartList((element.GetTag() == HtmlConstants.OL), listType, -1, GetTitle(context), contentWidth, contentHeight, GetLang(), listStyle
							);
						return;
					}
				}
				context.StartParagraph(false, 0, 0, 0, 0, bordertoprint, null, GetTitle(context), contentWidth, contentHeight, GetLang(), element != null ? element.
					GetTag().ToString() : null, false);
			}
		}

		/// <summary>
		/// Closes what StartTag opened, using the same tests in the same order.
		/// </summary>
		protected internal virtual void EndTag(TargetRenderContext context)
		{
			if (IsTaggedOutput(context) && context.borderToPrint <= 0)
			{
				// just omit empty elements
				if (element != null && element.GetChildCount() == 0 && !IsTableCell())
				{
					return;
				}
				if (IsTableCell())
				{
					if (((TableCellRenderer)this).Table().GetElement().GetTag() == HtmlConstants.TOC)
					{
						context.EndParagraph();
						// Ignore TOC Table Cell
						return;
					}
					context.EndCell(false);
					return;
				}
				if (this is ListItemRenderer)
				{
					context.EndListItem(null, false);
					return;
				}
				// UL and OL are closed as lists. This has to agree with StartTag's choice.
				if (element != null && (element.GetTag() == HtmlConstants.OL || element.GetTag() == HtmlConstants.UL))
				{
					context.EndList(false);
					return;
				}
				context.EndParagraph();
			}
		}

		/// <summary>
		/// Vertical offset of this box within its row. List items and boxes without a row get 0.
		/// For flex items it combines the container's align-items with align-self. Otherwise floats
		/// sit at 0, and in-flow boxes align their baseline with the row's but are not placed above
		/// the row top. Example for the baseline case: a row baseline of 30 and an own baseline of
		/// 22 give 8.
		/// </summary>
		public override int GetOffsetInRow()
		{
			if (row == null || element.GetTag() == HtmlConstants.LI)
			{
				return 0;
			}
			Style.ItemPosition? flexitem = GetParent().Style().AlignItems();
			Style.ItemPosition? item = Style().AlignSelf();
			if (IsFlexibleItem())
			{
				if (flexitem == RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionBaseline)
				{
					if (item == RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionBaseline)
					{
						return row.baseline - GetBaseline(GetContext());
					}
					else
					{
						if (item == RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionCenter)
						{
							return (row.height - GetOuterHeight()) / 2;
						}
						else
						{
							if (item == RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionFlexStart)
							{
								return 0;
							}
						}
					}
					return row.baseline - GetBaseline(GetContext());
				}
				else
				{
					if (flexitem == RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionCenter)
					{
						if (item == RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionBaseline)
						{
							return -GetOuterHeight() / 2;
						}
						else
						{
							if (item == RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionCenter)
							{
								return (row.height - GetOuterHeight()) / 2;
							}
							else
							{
								if (item == RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionFlexStart)
								{
									return -(row.GetParent().GetHeight() - GetOuterHeight()) / 2;
								}
								else
								{
									if (item == RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionFlexEnd)
									{
										return (row.GetParent().GetHeight() - GetOuterHeight()) / 2;
									}
								}
							}
						}
						if (IsFlexibleBox())
						{
							return (System.Math.Max(row.height, row.GetParent().GetHeight()) - GetOuterHeight()) / 2;
						}
						else
						{
							return (row.height - GetOuterHeight()) / 2;
						}
					}
					else
					{
						if (flexitem == RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionFlexStart)
						{
							if (item == RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionBaseline)
							{
								return 0;
							}
							else
							{
								if (item == RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionCenter)
								{
									return (row.GetParent().GetHeight() - GetOuterHeight()) / 2;
								}
								else
								{
									if (item == RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionFlexStart)
									{
										return 0;
									}
									else
									{
										if (item == RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionFlexEnd)
										{
											return row.GetParent().GetHeight() - GetOuterHeight();
										}
									}
								}
							}
							return 0;
						}
						else
						{
							if (flexitem == RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionFlexEnd)
							{
								if (item == RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionBaseline)
								{
									return GetOuterHeight() - row.GetParent().GetHeight();
								}
								else
								{
									if (item == RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionCenter)
									{
										return GetOuterHeight() - row.GetParent().GetHeight() + ((row.GetParent().GetHeight() - GetOuterHeight()) / 2);
									}
									else
									{
										if (item == RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionFlexStart)
										{
											return GetOuterHeight() - row.GetParent().GetHeight();
										}
									}
								}
								return row.baseline - GetOuterHeight();
							}
							else
							{
								if (item == RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionBaseline)
								{
									return -GetOuterHeight() / 2;
								}
								else
								{
									if (item == RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionCenter)
									{
										return (row.height - GetOuterHeight()) / 2;
									}
									else
									{
										if (item == RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionFlexStart)
										{
											return 0;
										}
									}
								}
							}
						}
					}
				}
			}
			if (IsFloating())
			{
				return 0;
			}
			else
			{
				return System.Math.Max(0, row.baseline - GetBaseline(GetContext()));
			}
		}

		public virtual bool IsLastContentPortion(RowRenderer row)
		{
			// Same test as IsLastRow.
			return !(rows == null || rows.IsEmpty()) && rows.Get(rows.Size() - 1) == row;
		}

		public virtual bool IsFirstRow(RowRenderer row)
		{
			return !(rows == null || rows.IsEmpty()) && rows.Get(0) == row;
		}

		public virtual bool IsLastRow(RowRenderer row)
		{
			return !(rows == null || rows.IsEmpty()) && rows.Get(rows.Size() - 1) == row;
		}

		public override bool IsBody()
		{
			// Only the root body renderer counts; a body element with a parent renderer does not.
			return element.GetTag() == HtmlConstants.BODY && GetParent() == null;
		}

		public virtual bool IsDocumentElementRenderer()
		{
			return IsBody();
		}

		public override StringBuilder Dump(int mode, int indent)
		{
			StringBuilder ind = GetIndent(indent);
			StringBuilder result = new StringBuilder(ind.ToString());
			result.Append("<").Append(element != null ? (object)element.GetTag() : "auto");
			// Mode bit 8 adds position, width, absolute children, rows and floats; bit 4 adds the
			// children list recursively.
			if (offset != null && (mode & 8) != 0)
			{
				result.Append(" X=").Append(offset.X()).Append(",Y=").Append(offset.Y() + GetOffsetInRow()).Append(",W=").Append((((int)contentWidth))).Append
					(">");
			}
			else
			{
				result.Append(">");
			}
			if ((mode & 8) != 0)
			{
				if (abs != null)
				{
					foreach (AbsolutePositionedRenderer a in abs)
					{
						result.Append(a.Dump(8, indent + 1));
					}
				}
				if (rows != null)
				{
					foreach (RowRenderer r in rows)
					{
						result.Append(r.Dump(8, indent + 1));
					}
				}
				if (leftFloats != null)
				{
					foreach (FloatingElementRenderer fl in leftFloats)
					{
						result.Append(ind).Append("[Float-left X=").Append(((int)fl.offset.X())).Append(",Y=").Append(((int)fl.offset.Y())).Append("]");
						result.Append(fl.renderer.Dump(8, indent + 2));
					}
				}
				if (rightFloats != null)
				{
					foreach (FloatingElementRenderer fr in rightFloats)
					{
						result.Append(ind).Append("[Float-right X=").Append(((int)fr.offset.X())).Append(",Y=").Append(((int)fr.offset.Y())).Append("]");
						result.Append(fr.renderer.Dump(8, indent + 2));
					}
				}
			}
			if ((mode & 4) != 0 && children != null)
			{
				foreach (Renderer r in children)
				{
					result.Append(r.Dump(4, indent + 1));
				}
			}
			return result;
		}

		public override string ToString()
		{
			string extra = "";
			if (element != null)
			{
				if (IsAbsPositioned())
				{
					extra = "AbsPositioned";
				}
				if (IsFloating())
				{
					extra = "Float=" + GetFloat().ToString();
				}
			}
			return "[" + JString.ValueOf(element == null ? (object)"auto" : element.GetTag()) + " " + extra;
		}

		public virtual int GetBaseline(Context context)
		{
			// Baseline measured from the box top. List items give 0. Buttons and flex containers
			// use the first non-empty row's text baseline (buttons also add valignOffset and the
			// row's y), and inline boxes use the last non-empty row's. Otherwise the outer height,
			// the bottom edge, is used.
			if (element.GetTag() == HtmlConstants.LI)
			{
				return 0;
			}
			bool baselineAlign = false;
			if (IsFlexibleItem())
			{
				if (GetParent().Style().AlignItems() == RallaLix.Engine.Html.Doc.Style.ItemPosition.ItemPositionBaseline)
				{
					baselineAlign = true;
				}
			}
			else
			{
				if (GetElement().GetTag() == HtmlConstants.BUTTON)
				{
					RowRenderer f = GetFirstNotEmptyRow();
					if (f != null)
					{
						return VerticalOffset() + valignOffset + (int)f.pos.Y() + (int)f.GetTextBaseline(context);
					}
				}
				if (IsFlexibleBox() || baselineAlign)
				{
					RowRenderer f = GetFirstNotEmptyRow();
					if (f != null)
					{
						return VerticalOffset() + (int)f.GetTextBaseline(context);
					}
				}
				if (IsInline())
				{
					RowRenderer l = GetLastNotEmptyRow();
					if (l != null)
					{
						return VerticalOffset() + (int)l.pos.Y() + (int)l.GetTextBaseline(context);
					}
				}
			}
			return GetOuterHeight();
		}

		public override RowRenderer GetFirstNotEmptyRow()
		{
			// First row that is not empty, or null when there are no rows.
			if (rows == null || rows.IsEmpty())
			{
				return null;
			}
			foreach (RowRenderer row in rows)
			{
				if (!row.IsEmpty())
				{
					return row;
				}
			}
			return null;
		}

		public override RowRenderer GetLastNotEmptyRow()
		{
			// Last row that is not empty, or null when there are no rows.
			if (rows == null || rows.IsEmpty())
			{
				return null;
			}
			for (int i = rows.Size() - 1; i >= 0; i--)
			{
				RowRenderer row = rows.Get(i);
				if (!row.IsEmpty())
				{
					return row;
				}
			}
			return null;
		}

		public override float GetWidth()
		{
			return contentWidth;
		}

		public virtual void SetX(float x)
		{
			this.x = x;
		}

		public virtual bool ContainsFloats()
		{
			// True once either float list has been created, even if it is empty now.
			return this.leftFloats != null || this.rightFloats != null;
		}

		public virtual void AssignToRow(RowRenderer row)
		{
			this.row = row;
		}

		public virtual AnchorRenderer GetPositionAnchor()
		{
			return null;
		}

		public virtual void AddPositionAnchor(AnchorRenderer positionAnchor)
		{
		}

		public virtual char GetFirstContentChar()
		{
			return ' ';
		}

		/// <summary>
		/// Orders absolute children by ascending z-index, so Render paints lower layers first and
		/// negative values sort before 0.
		/// </summary>
		public sealed class ZIndexComparator : Comparator<AbsolutePositionedRenderer>, Serializable
		{
			internal const long serialVersionUID = 1L;

			public int Compare(AbsolutePositionedRenderer b1, AbsolutePositionedRenderer b2)
			{
				return b1.zindex - b2.zindex;
			}
		}
	}
}
