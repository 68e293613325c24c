/*
 * Sizes and positions boxes in block flow. LayoutDocument sizes the root and lays out in-flow
 * content through LayoutContents, which either hands a box to the table, flex, grid, multi-column,
 * inline or vertical-text layouts or stacks its block children itself. It then places the deferred
 * absolutely positioned boxes and applies relative offsets last. Block stacking keeps a cursor and
 * a pending margin that collapses with the next child's top margin, using memoised helpers that
 * look through first and last descendants for margins that collapse through them. Floats are
 * registered in a FloatContext shared within a formatting context, and in-flow blocks that start
 * their own context are pushed sideways or down past them. Widths are resolved before contents are
 * laid out; heights are applied afterwards from the content height and the height, min and max
 * properties.
 */
using System;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Awt;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Layout
{
	/// <summary>Block-level layout (normal flow and floats).</summary>
	public class BlockLayout
	{
		/// <summary>
		/// Shared layout state: fonts and the text measurer, viewport size, document, the deferred
		/// absolutes list and the depth limit all come from here.
		/// </summary>
		private readonly LayoutContext ctx;

		/// <summary>
		/// Current nesting depth of LayoutContents calls; once it exceeds ctx.maxDepth, deeper
		/// blocks get zero content height instead of recursing further.
		/// </summary>
		private int depth;

		// Memo caches for collapsing-margin discovery. The recursion walks the
		// same descendants repeatedly (every ancestor re-asks about the same
		// children). Caches are created on the outermost call and cleared when
		// it returns; they stay null while not inside a memoised call so
		// external callers are unaffected.
		private RallaLix.Java.Util.Map<Box, float?> firstTopCache;

		/// <summary>
		/// Bottom-margin counterpart of firstTopCache, filled by LastUncollapsedBottomMargin and
		/// keyed by box identity.
		/// </summary>
		private RallaLix.Java.Util.Map<Box, float?> lastBottomCache;

		/// <summary>
		/// Per-box answers of IsIgnorableSubtree; while null, that check runs uncached.
		/// </summary>
		private RallaLix.Java.Util.Map<Box, bool?> ignorableCache;

		/// <param name="ctx">  shared context. </param>
		public BlockLayout(LayoutContext ctx)
		{
			this.ctx = ctx;
		}

		/// <returns> shared context. </returns>
		public virtual LayoutContext GetContext()
		{
			return ctx;
		}

		/// <summary>Lay out a whole document into the given viewport width.</summary>
		/// <param name="root">     root box. </param>
		/// <param name="viewportWidth">  width. </param>
		/// <param name="viewportHeight">  height. </param>
		public virtual void LayoutDocument(BlockBox root, float viewportWidth, float viewportHeight
			)
		{
			// Cleared first so absolutes queued by an earlier layout through the same context are
			// not placed again.
			ctx.deferredAbsolutes.Clear();
			// The root flag stops this box from collapsing margins with its children and makes it
			// a fallback containing block for absolutes.
			root.rootBox = true;
			// Edges must exist before width resolution, because ResolveWidth subtracts padding,
			// border and margins from the available width.
			ComputeEdges(root, viewportWidth);
			ResolveWidth(root, viewportWidth, viewportWidth);
			// The content origin is the page's top-left corner, pushed in by the root's own
			// margin, border and padding.
			root.x = root.margin.left + root.border.left + root.padding
				.left;
			root.y = root.margin.top + root.border.top + root.padding.top
				;
			// Only body children of the root get the quirky container margins, and this happens
			// before any layout so those margins count in the first pass.
			for (int i = 0; i < root.children.Size(); i++)
			{
				Box ch = root.children.Get(i);
				if (ch is BlockBox && ch.element != null && ch.element.Is_(Symbol.Symbol_body))
				{
					TableLayout.ApplyQuirkyContainerMargins(ctx, (BlockBox)ch);
				}
			}
			// The root's float context spans its content box; every descendant that does not start
			// its own context shares it.
			FloatContext root_bfc = new FloatContext(root.x, root.x + root.width);
			// The viewport height serves as the containing block height, so percentage heights
			// directly under the root resolve against it.
			float cb_h = LayoutContents(root, root_bfc, viewportHeight);
			ApplyHeight(root, cb_h, viewportHeight);
			// Absolutes are placed only after all in-flow layout so their containing blocks have
			// final positions and sizes; relative offsets come after that, once every position
			// that depends on unshifted boxes is known.
			LayoutDeferredAbsolutes(viewportWidth, viewportHeight);
			ApplyRelativeOffsets(root);
		}

		/// <returns> the computed width of the given border edge,
		/// in pixels, or 0 if the border style is none or hidden. </returns>
		/// <param name="s">    style. </param>
		/// <param name="side">   top, right, bottom or left. </param>
		public static float BorderWidthOf(ComputedStyle s, string side)
		{
			// The property name is built from the side, so side must be one of the side symbols;
			// an empty style keyword counts as no border.
			string style = s.Keyword(Symbol.Symbol_border + side + Symbol.SymbolU_style);
			if (JString.IsEmpty(style) || JString.Equals(style, Symbol.Symbol_none) || JString.Equals
				(style, Symbol.Symbol_hidden))
			{
				return 0f;
			}
			CssValue w = s.Get(Symbol.Symbol_border + side + Symbol.SymbolU_width);
			// Keyword widths: thin gives 1 pixel, thick 5, and any other keyword 3.
			if (w is CssValue.Keyword)
			{
				string k = ((CssValue.Keyword)w).Lower();
				if (JString.Equals(k, Symbol.Symbol_thin))
				{
					return 1f;
				}
				if (JString.Equals(k, Symbol.Symbol_thick))
				{
					return 5f;
				}
				return 3f;
			}
			// A length resolves with 0 as its reference, so a percentage border width becomes 0;
			// negative results are clamped to 0.
			return JMath.Max(0f, ComputedStyle.Resolve(w, 0f, 0f));
		}

		/// <summary>Compute margins, borders and padding from the style (percentages
		/// resolve against the containing block width).</summary>
		/// <param name="box">    target. </param>
		/// <param name="cbWidth"> containing block width. </param>
		public virtual void ComputeEdges(Box box, float cbWidth)
		{
			ComputedStyle s = box.style;
			// A box without style keeps whatever edges it already had.
			if (s == null)
			{
				return;
			}
			// Auto margins count as 0 here; ResolveAutoMargins replaces them later with free
			// space. Vertical margins, like horizontal ones, resolve percentages against the
			// containing block width.
			box.WritableMargin().top = s.Get(Symbol.Symbol_margin_top).IsAuto() ? 0 : s.Length
				(Symbol.Symbol_margin_top, cbWidth, 0);
			box.WritableMargin().bottom = s.Get(Symbol.Symbol_margin_bottom).IsAuto() ? 0 : s.Length
				(Symbol.Symbol_margin_bottom, cbWidth, 0);
			box.WritableMargin().left = s.Get(Symbol.Symbol_margin_left).IsAuto() ? 0 : s.Length
				(Symbol.Symbol_margin_left, cbWidth, 0);
			box.WritableMargin().right = s.Get(Symbol.Symbol_margin_right).IsAuto() ? 0 : s.Length
				(Symbol.Symbol_margin_right, cbWidth, 0);
			// Padding is clamped at 0, while margins may stay negative.
			box.WritablePadding().top = JMath.Max(0, s.Length(Symbol.Symbol_padding_top, cbWidth
				, 0));
			box.WritablePadding().bottom = JMath.Max(0, s.Length(Symbol.Symbol_padding_bottom
				, cbWidth, 0));
			box.WritablePadding().left = JMath.Max(0, s.Length(Symbol.Symbol_padding_left, cbWidth
				, 0));
			box.WritablePadding().right = JMath.Max(0, s.Length(Symbol.Symbol_padding_right, 
				cbWidth, 0));
			// A table proper has no padding of its own.
			if (box is BlockBox && ((BlockBox)box).kind == BlockBox.Kind.TABLE && s.Is_(Symbol
				.Symbol_display, Symbol.SymbolU_table))
			{
				box.WritablePadding().SetAll(0);
			}
			// Widths come from BorderWidthOf, so a side whose style is none or hidden is 0 wide
			// whatever its width property says.
			box.WritableBorder().top = BorderWidthOf(s, Symbol.Symbol_top);
			box.WritableBorder().bottom = BorderWidthOf(s, Symbol.Symbol_bottom);
			box.WritableBorder().left = BorderWidthOf(s, Symbol.Symbol_left);
			box.WritableBorder().right = BorderWidthOf(s, Symbol.Symbol_right);
			box.CompactEdges();
		}

		private static bool IsMarginAuto(Box box, string side)
		{
			// True only when the box has a style and its margin on that side is auto; styleless
			// boxes never have auto margins.
			return box.style != null && box.style.Get(Symbol.Symbol_margin + side).IsAuto();
		}

		/// <returns> the normalised intrinsic sizing keyword (min-content, max-content
		/// or fit-content) of the value, or null if it is none of them. </returns>
		/// <param name="v"> width value. </param>
		public static string IntrinsicSizeKeyword(CssValue v)
		{
			// Only keywords can be intrinsic sizing values; lengths and percentages give null.
			if (!(v is CssValue.Keyword))
			{
				return null;
			}
			string k = ((CssValue.Keyword)v).Lower();
			// A vendor-prefix match drops a fixed count of leading characters so the rest compares
			// with the plain keywords; at most one prefix is stripped.
			if (JString.StartsWith(k, Symbol.Symbol_webkit_prefix))
			{
				k = JString.Substring(k, 8);
			}
			else
			{
				if (JString.StartsWith(k, Symbol.Symbol_moz_prefix))
				{
					k = JString.Substring(k, 5);
				}
			}
			// min-intrinsic is folded into min-content, so callers only ever see the three
			// normalised keywords.
			if (JString.Equals(k, Symbol.Symbol_min_content) || JString.Equals(k, Symbol.Symbol_min_intrinsic))
			{
				return Symbol.Symbol_min_content;
			}
			if (JString.Equals(k, Symbol.Symbol_max_content))
			{
				return Symbol.Symbol_max_content;
			}
			if (JString.Equals(k, Symbol.Symbol_fit_content))
			{
				return Symbol.Symbol_fit_content;
			}
			return null;
		}

		/// <summary>Resolve width for a block-level box (auto = containing block minus
		/// horizontal margins/borders/padding).</summary>
		/// <param name="box">     target. </param>
		/// <param name="cbWidth">  containing block width for percentages. </param>
		/// <param name="available"> width available. </param>
		public virtual void ResolveWidth(Box box, float cbWidth, float available)
		{
			// A styleless box simply takes all available width, never less than 0.
			ComputedStyle s = box.style;
			if (s == null)
			{
				box.width = JMath.Max(0f, available);
				return;
			}
			// Horizontal padding plus border only; margins are subtracted separately wherever they
			// matter.
			float h_edges = box.padding.Horizontal() + box.border.Horizontal();
			bool border_box = s.Is_(Symbol.Symbol_box_sizing, Symbol.SymbolU_border_box);
			CssValue wv = s.Get(Symbol.Symbol_width);
			// A percentage width on a table inside a cell without a definite width
			// behaves as auto width.
			bool pct_width_failed = ComputedStyle.IsPercentageBased(wv) && box is BlockBox && 
				((BlockBox)box).kind == BlockBox.Kind.TABLE && RelativeWidthFailed(box);
			// A definite width counts only while a failed table percentage has not turned it back
			// into auto.
			bool w_def = ComputedStyle.IsDefinite(wv) && !pct_width_failed;
			bool cell = box.element != null && JString.Equals(box.element.GetTagName(), Symbol
				.Symbol_td);
			// A vertical block with inline content under a horizontal parent is sized like a
			// shrink-to-fit box.
			bool vert_child_of_inline = box is BlockBox && ((BlockBox)box).inlineChildren && 
				((BlockBox)box).kind == BlockBox.Kind.BLOCK && WritingMode.IsVertical(s) 
				&& box.parent != null && !WritingMode.IsVertical(box.parent.style);
			// Shrink-to-fit applies to floats, absolutes, atomic inlines, td cells, the vertical
			// case above, and auto-width tables that have no percentage width hint.
			bool shrink = box.IsFloating() || box.IsAbsolute() || box.IsAtomicInline() || cell
				 || vert_child_of_inline || box is BlockBox && ((BlockBox)box).kind == BlockBox.Kind
				.TABLE && !w_def && !pct_width_failed && !TableLayout.HasPercentageWidthHint((BlockBox
				)box);
			// A width keyword (intrinsic sizing) replaces the constraint-equation
			// resolution entirely; min/max clamping still applies afterwards.
			string size_kw = w_def ? null : IntrinsicSizeKeyword(wv);
			float width;
			if (size_kw != null)
			{
				// Intrinsic outer sizes include margins, padding and border, so all three are
				// taken off to get content widths.
				float max_outer = Intrinsic.OuterMax(box, ctx) - box.margin.Horizontal() - h_edges
					;
				float min_outer = Intrinsic.OuterMin(box, ctx) - box.margin.Horizontal() - h_edges
					;
				if (JString.Equals(size_kw, Symbol.Symbol_min_content))
				{
					width = JMath.Max(0f, min_outer);
				}
				else
				{
					if (JString.Equals(size_kw, Symbol.Symbol_max_content))
					{
						width = JMath.Max(0f, JMath.Max(min_outer, max_outer));
					}
					else
					{
						float avail_outer = available - box.margin.Horizontal() - h_edges;
						// fit-content is max-content capped by the available space but never below
						// min-content. Example: min 80, max 300, available 200 gives min(300,
						// max(80, 200)) = 200; with available 50 it gives 80.
						width = JMath.Max(0f, JMath.Min(JMath.Max(min_outer, max_outer), JMath.Max(min_outer
							, avail_outer)));
					}
				}
			}
			else
			{
				if (w_def)
				{
					// Percentages resolve against cbWidth, not against available, so a band
					// narrowed by floats does not shrink a percentage width.
					width = JMath.Max(0f, ComputedStyle.Resolve(wv, cbWidth, 0));
					if (border_box)
					{
						// A border-box width includes padding and border, which are taken back off
						// to get the content width.
						width = JMath.Max(0f, width - h_edges);
					}
				}
				else
				{
					if (box is BlockBox && ((BlockBox)box).kind == BlockBox.Kind.TABLE && !pct_width_failed && TableLayout
						.HasPercentageWidthHint((BlockBox)box))
					{
						// Percentage column widths: the available width, clamped above by the
						// percentage preferred width and below by the minimum content.
						float avail_box = JMath.Max(0f, available - box.margin.Horizontal() - h_edges);
						float pref_pct = TableLayout.PercentPreferredWidth((BlockBox)box, ctx);
						// Example: available content width 600, percentage preferred width 450,
						// minimum content 200 gives 450; with only 150 available it gives 200.
						width = JMath.Max(JMath.Max(Intrinsic.OuterMin(box, ctx) - box.margin.Horizontal
							() - h_edges, 0), JMath.Min(avail_box, pref_pct));
					}
					else
					{
						if (shrink)
						{
							// cap is the available content width; it may be negative when edges
							// exceed the space.
							float cap = available - box.margin.Horizontal() - h_edges;
							float outer_max = Intrinsic.OuterMax(box, ctx) - box.margin.Horizontal() - h_edges
								;
							float outer_min = Intrinsic.OuterMin(box, ctx) - box.margin.Horizontal() - h_edges
								;
							// Shrink-to-fit is min(max(min-content, available), max-content),
							// never negative. Example: min 50, max 200, available 400 gives 200;
							// available 30 gives 50.
							width = JMath.Max(0f, JMath.Max(outer_min, JMath.Max(cap, 0f)));
							width = JMath.Min(width, JMath.Max(outer_max, 0f));
						}
						else
						{
							// An ordinary block fills whatever is left after its margins, padding
							// and border.
							width = JMath.Max(0f, available - box.margin.Horizontal() - h_edges);
						}
					}
				}
			}
			// Definite max and min first, then keyword max and min; in each step the minimum is
			// applied after the maximum, so it wins when they conflict.
			width = ClampWidth(s, width, cbWidth, h_edges, border_box);
			width = ClampIntrinsicWidth(box, s, width, cbWidth, h_edges);
			// A table with a definite width never gets narrower than its content.
			if (w_def && box is BlockBox && ((BlockBox)box).kind == BlockBox.Kind.TABLE)
			{
				float min_outer = Intrinsic.OuterMin(box, ctx) - box.margin.Horizontal() - h_edges;
				width = JMath.Max(width, min_outer);
			}
			box.width = width;
			// Floats, absolutes and atomic inlines keep their margins; only in-flow blocks share
			// free space into auto margins.
			if (!box.IsFloating() && !box.IsAbsolute() && !box.IsAtomicInline())
			{
				// The outer width passed here leaves margins out, because ResolveAutoMargins
				// accounts for them itself.
				ResolveAutoMargins(box, available, width + h_edges);
			}
		}

		private static bool ParentCentersBlocks(Box box)
		{
			// A parent whose text-align is the webkit-center keyword centres every child block, as
			// if both its margins were auto.
			return box.parent != null && box.parent.style != null && JString.Equals(Symbol.Symbol_webkit_center
				, box.parent.style.Keyword(Symbol.Symbol_text_align));
		}

		/// <summary>Distribute the free horizontal space into auto margins.</summary>
		private static void ResolveAutoMargins(Box box, float available, float outer_width)
		{
			bool centered = ParentCentersBlocks(box);
			// Centring treats both margins as auto even when the style gives them fixed values.
			bool left_auto = IsMarginAuto(box, Symbol.Symbol_left) | centered;
			bool right_auto = IsMarginAuto(box, Symbol.Symbol_right) | centered;
			// Under a parent aligned with the webkit-right keyword, a block with no auto margins
			// is pushed right by treating its left margin as auto.
			if (!left_auto && !right_auto && box.parent != null && box.parent.style != null && 
				JString.Equals(Symbol.Symbol_webkit_right, box.parent.style.Keyword(Symbol.Symbol_text_align
				)))
			{
				left_auto = true;
			}
			if (!left_auto && !right_auto)
			{
				return;
			}
			// Margins that stay fixed still keep their share of the space.
			float fixed_margins = (left_auto ? 0f : box.margin.left) + (right_auto ? 0f : box.margin
				.right);
			// Example: available 500, outer width 300, left auto, right 20 gives free 180, all of
			// it into the left margin. Overflow makes free 0, never negative.
			float free = available - outer_width - fixed_margins;
			if (free < 0f)
			{
				free = 0f;
			}
			if (left_auto && right_auto)
			{
				// Both auto: half goes left and the right margin takes the remainder so the two
				// add up to free exactly. Example: free 200 gives 100 and 100.
				box.WritableMargin().left = free / 2f;
				box.WritableMargin().right = free - box.margin.left;
				return;
			}
			if (left_auto)
			{
				box.WritableMargin().left = free;
				return;
			}
			box.WritableMargin().right = free;
		}

		private static bool RelativeWidthFailed(Box box)
		{
			// Only a table whose direct parent is a table cell can have its percentage width fail.
			Box cell = box.parent;
			if (!(cell is BlockBox) || ((BlockBox)cell).kind != BlockBox.Kind.TABLE_CELL)
			{
				return false;
			}
			ComputedStyle cs = cell.style;
			// A cell with a definite width gives the percentage a base, so the width stands.
			if (cs != null && ComputedStyle.IsDefinite(cs.Get(Symbol.Symbol_width)))
			{
				return false;
			}
			BlockBox table = EnclosingTableOf(cell);
			// A definite-width single-column table also keeps a nested percentage width working.
			if (table != null && table.style != null && ComputedStyle.IsDefinite(table.style.Get
				(Symbol.Symbol_width)) && TableLayout.IsSingleColumnTable(table))
			{
				return false;
			}
			return true;
		}

		private static BlockBox EnclosingTableOf(Box box)
		{
			// The walk starts at the parent, so a table passed in is never its own enclosing
			// table.
			for (Box p = box.parent; p != null; p = p.parent)
			{
				if (p is BlockBox && ((BlockBox)p).kind == BlockBox.Kind.TABLE)
				{
					return (BlockBox)p;
				}
			}
			return null;
		}

		/// <summary>Apply intrinsic or fill-available keywords of max-width and min-width.</summary>
		private float ClampIntrinsicWidth(Box box, ComputedStyle s, float width, float cbWidth
			, float h_edges)
		{
			// A negative result means the value was not a usable keyword, and no clamp is applied.
			float max_w = KeywordWidth(box, s.Get(Symbol.Symbol_max_width), cbWidth, h_edges);
			if (max_w >= 0f)
			{
				width = JMath.Min(width, max_w);
			}
			float min_w = KeywordWidth(box, s.Get(Symbol.Symbol_min_width), cbWidth, h_edges);
			if (min_w >= 0f)
			{
				width = JMath.Max(width, min_w);
			}
			return width;
		}

		/// <returns> the content width a sizing keyword stands for, or -1. </returns>
		private float KeywordWidth(Box box, CssValue v, float available, float h_edges)
		{
			if (!(v is CssValue.Keyword))
			{
				return -1f;
			}
			// Edges here include margins, because the intrinsic outer sizes include them too.
			float edges = box.margin.Horizontal() + h_edges;
			string size_kw = IntrinsicSizeKeyword(v);
			if (size_kw != null)
			{
				float min_w = JMath.Max(0f, Intrinsic.OuterMin(box, ctx) - edges);
				// max is lifted to at least min, so min-content never exceeds max-content.
				float max_w = JMath.Max(min_w, Intrinsic.OuterMax(box, ctx) - edges);
				if (JString.Equals(size_kw, Symbol.Symbol_min_content))
				{
					return min_w;
				}
				if (JString.Equals(size_kw, Symbol.Symbol_max_content))
				{
					return max_w;
				}
				// An unknown available width, negative or NaN (which fails the comparison), makes
				// fit-content act as max-content.
				if (!(available >= 0f))
				{
					return max_w;
				}
				// Example: min 80, max 300, available 250 with 50 of edges gives max(80, min(300,
				// 200)) = 200.
				return JMath.Max(min_w, JMath.Min(max_w, available - edges));
			}
			string k = ((CssValue.Keyword)v).Lower();
			// fill-available and stretch take all available space minus edges, but only when the
			// available width is known; otherwise -1.
			if (JString.Equals(k, Symbol.Symbol_fill_available) || JString.Equals(k, Symbol.Symbol_stretch
				))
			{
				if (available >= 0f)
				{
					return JMath.Max(0f, available - edges);
				}
			}
			return -1f;
		}

		/// <summary>Clamp a content width by the definite max-width and min-width.</summary>
		private static float ClampWidth(ComputedStyle s, float width, float cbWidth, float 
			h_edges, bool border_box)
		{
			CssValue max_w = s.Get(Symbol.Symbol_max_width);
			if (ComputedStyle.IsDefinite(max_w))
			{
				float v = ComputedStyle.Resolve(max_w, cbWidth, float.MaxValue);
				if (border_box)
				{
					// Border-box limits include padding and border, which are removed to compare
					// them with the content width.
					v -= h_edges;
				}
				width = JMath.Min(width, JMath.Max(0f, v));
			}
			// Applied after max-width, so min-width wins on conflict: max 100 with min 150 leaves
			// 150.
			CssValue min_w = s.Get(Symbol.Symbol_min_width);
			if (ComputedStyle.IsDefinite(min_w))
			{
				float v = ComputedStyle.Resolve(min_w, cbWidth, 0f);
				if (border_box)
				{
					v -= h_edges;
				}
				width = JMath.Max(width, JMath.Max(0f, v));
			}
			return width;
		}

		/// <returns> the content height a fill-available height keyword yields, or -1. </returns>
		public static float FillAvailableHeight(Box box, float cbHeight)
		{
			return FillAvailableHeight(box, cbHeight, Symbol.Symbol_height);
		}

		/// <returns> the content height a fill-available keyword of the given property
		/// yields, or -1. </returns>
		public static float FillAvailableHeight(Box box, float cbHeight, string prop)
		{
			// A styleless box, a non-keyword value or an unknown containing block height
			// (negative) all give -1.
			CssValue v = box.style != null ? box.style.Get(prop) : null;
			if (cbHeight < 0f || !(v is CssValue.Keyword))
			{
				return -1f;
			}
			string k = ((CssValue.Keyword)v).Lower();
			// Three keyword spellings are accepted; any other keyword gives -1.
			if (!JString.Equals(k, Symbol.Symbol_fill_available) && !JString.Equals(k, Symbol.Symbol_stretch
				) && !JString.Equals(k, Symbol.Symbol_moz_available))
			{
				return -1f;
			}
			// The whole containing block height minus vertical margins, padding and border.
			// Example: cbHeight 600, margins 20, padding 10, border 2 gives 568.
			return JMath.Max(0f, cbHeight - box.margin.Vertical() - box.padding.Vertical() - box
				.border.Vertical());
		}

		/// <summary>Set the used height from the content height and the height,
		/// min-height, max-height and aspect-ratio properties.</summary>
		public virtual void ApplyHeight(Box box, float contentHeight, float cbHeight)
		{
			ComputedStyle s = box.style;
			if (s == null)
			{
				// Without style the height is the content height, never negative.
				box.height = JMath.Max(0f, contentHeight);
				return;
			}
			float v_edges = box.padding.Vertical() + box.border.Vertical();
			bool border_box = s.Is_(Symbol.Symbol_box_sizing, Symbol.SymbolU_border_box);
			CssValue hv = s.Get(Symbol.Symbol_height);
			float height = contentHeight;
			// The aspect ratio only sets the height when height is not definite and the width is
			// already positive, so ResolveWidth must have run before this.
			float ratio = s.AspectRatio();
			if (ratio > 0f && !ComputedStyle.IsDefinite(hv) && box.width > 0f)
			{
				// Under border-box the ratio applies to the border-box width and the vertical
				// edges come off afterwards. Example: content-box width 200 with ratio 2 gives
				// height 100.
				float from_ratio = (s.Is_(Symbol.Symbol_box_sizing, Symbol.SymbolU_border_box) ? 
					box.width + box.padding.Horizontal() + box.border.Horizontal() : box.width) / ratio;
				if (s.Is_(Symbol.Symbol_box_sizing, Symbol.SymbolU_border_box))
				{
					from_ratio -= v_edges;
				}
				height = JMath.Max(0f, from_ratio);
			}
			// Cells skip fill-available and the specified height; their height is settled by the
			// table layout.
			float fill = IsTableCell(box) ? -1f : FillAvailableHeight(box, cbHeight);
			if (fill >= 0f)
			{
				height = fill;
			}
			if (ComputedStyle.IsDefinite(hv) && !IsTableCell(box))
			{
				// Percentage heights apply only with a known containing block height; otherwise
				// the height stays at its content or ratio value.
				if (!ComputedStyle.IsPercentageBased(hv) || cbHeight >= 0f)
				{
					height = JMath.Max(0f, ComputedStyle.Resolve(hv, JMath.Max(cbHeight, 0f), contentHeight
						));
					if (border_box)
					{
						height = JMath.Max(0f, height - v_edges);
					}
				}
			}
			// Constraint order is max-height, fill max, fill min, then min-height, so the minimums
			// win over the maximums.
			CssValue max_h = s.Get(Symbol.Symbol_max_height);
			// Rows, row groups and cells ignore min and max heights.
			if (!IsTableInternal(box) && ComputedStyle.IsDefinite(max_h))
			{
				if (!ComputedStyle.IsPercentageBased(max_h) || cbHeight >= 0f)
				{
					float v = ComputedStyle.Resolve(max_h, JMath.Max(cbHeight, 0f), float.MaxValue);
					if (border_box)
					{
						v -= v_edges;
					}
					height = JMath.Min(height, JMath.Max(0f, v));
				}
			}
			float fill_max = IsTableInternal(box) ? -1f : FillAvailableHeight(box, cbHeight, Symbol
				.Symbol_max_height);
			if (fill_max >= 0f)
			{
				height = JMath.Min(height, fill_max);
			}
			float fill_min = IsTableInternal(box) ? -1f : FillAvailableHeight(box, cbHeight, Symbol
				.Symbol_min_height);
			if (fill_min >= 0f)
			{
				height = JMath.Max(height, fill_min);
			}
			CssValue min_h = s.Get(Symbol.Symbol_min_height);
			if (!IsTableInternal(box) && ComputedStyle.IsDefinite(min_h))
			{
				if (!ComputedStyle.IsPercentageBased(min_h) || cbHeight >= 0f)
				{
					float v = ComputedStyle.Resolve(min_h, JMath.Max(cbHeight, 0f), 0f);
					if (border_box)
					{
						v -= v_edges;
					}
					height = JMath.Max(height, JMath.Max(0f, v));
				}
			}
			// Table parts never shrink below their content.
			if (ComputedStyle.IsDefinite(hv) && IsTablePart(box))
			{
				height = JMath.Max(height, contentHeight);
			}
			box.height = JMath.Max(0f, height);
		}

		/// <summary>
		/// Includes the table itself; IsTableInternal below leaves it out, and IsTableCell accepts
		/// cells only.
		/// </summary>
		private static bool IsTablePart(Box box)
		{
			if (!(box is BlockBox))
			{
				return false;
			}
			BlockBox.Kind? kind = ((BlockBox)box).kind;
			return kind == BlockBox.Kind.TABLE || kind == BlockBox.Kind.TABLE_ROW || kind == BlockBox
				.Kind.TABLE_ROW_GROUP || kind == BlockBox.Kind.TABLE_CELL;
		}

		private static bool IsTableInternal(Box box)
		{
			if (!(box is BlockBox))
			{
				return false;
			}
			BlockBox.Kind? kind = ((BlockBox)box).kind;
			return kind == BlockBox.Kind.TABLE_ROW || kind == BlockBox.Kind.TABLE_ROW_GROUP || 
				kind == BlockBox.Kind.TABLE_CELL;
		}

		private static bool IsTableCell(Box box)
		{
			if (!(box is BlockBox))
			{
				return false;
			}
			return ((BlockBox)box).kind == BlockBox.Kind.TABLE_CELL;
		}

		/// <summary>Centre the content of a button vertically in its used height.</summary>
		private void CenterButtonContent(BlockBox box, float content_height)
		{
			// Only button elements get their content centred.
			if (box.element == null || !box.element.Is_(Symbol.Symbol_button))
			{
				return;
			}
			// The shift is half the spare height; content that fills or overflows the box moves
			// nothing. Example: height 40, content 20 shifts by 10.
			float dy = (box.height - content_height) / 2f;
			if (dy <= 0f)
			{
				return;
			}
			// Child boxes and the block's own line boxes with their fragments both move, since
			// inline content lives in lines rather than in children.
			for (int k = 0; k < box.children.Size(); k++)
			{
				box.children.Get(k).Translate(0f, dy);
			}
			for (int l = 0; l < box.lines.Size(); l++)
			{
				LineBox lb = box.lines.Get(l);
				lb.y += dy;
				for (int n = 0; n < lb.fragments.Size(); n++)
				{
					lb.fragments.Get(n).y += dy;
				}
			}
		}

		/// <summary>Lay out the contents of a block and return its content height.</summary>
		/// <param name="box">    block. </param>
		/// <param name="parentFloats"> enclosing float context, or null. </param>
		/// <param name="cbHeight">  containing block height (-1 if unknown). </param>
		public virtual float LayoutContents(BlockBox box, FloatContext parentFloats, float 
			cbHeight)
		{
			// Past the depth limit the subtree is not laid out and takes no height.
			if (depth > ctx.maxDepth)
			{
				return 0f;
			}
			// inMulticolPass stops the multi-column layout from re-entering itself when it lays
			// out the same box as columns.
			if (!box.inMulticolPass && MultiColumnLayout.IsMulticol(box))
			{
				return new MultiColumnLayout(ctx, this).Layout(box, parentFloats, cbHeight);
			}
			ctx.Tick();
			// depth is restored in the finally block, so an exception does not leave the counter
			// raised.
			depth++;
			try
			{
				FloatContext floats = parentFloats;
				// A block with no parent floats, such as a float, absolute, atomic inline or
				// sub-layout root, always gets a fresh context over its content box.
				bool own_bfc = box.EstablishesBlockFormattingContext() || parentFloats == null;
				if (own_bfc)
				{
					floats = new FloatContext(box.x, box.x + box.width);
				}
				// The legend is laid out first so legendReserve is set before the block's children
				// start their cursor below it.
				LayoutLegend(box, floats, cbHeight);
				float content_height;
				// Dispatch order: tables, flex and grid manage their own children; then vertical
				// inline text, ordinary inline content, vertical block children and finally plain
				// block children.
				if (box.kind == BlockBox.Kind.TABLE)
				{
					content_height = new TableLayout(ctx, this).Layout(box, cbHeight);
				}
				else
				{
					if (box.kind == BlockBox.Kind.FLEX)
					{
						content_height = new FlexLayout(ctx, this).Layout(box, cbHeight);
					}
					else
					{
						if (box.kind == BlockBox.Kind.GRID)
						{
							// The grid receives a definite content height only when a height, an
							// override or a fill-available keyword is definite; otherwise -1.
							content_height = new GridLayout(ctx, this).Layout(box, ComputedStyle.IsDefinite(box
								.style.Get(Symbol.Symbol_height)) || box.definiteHeightOverride >= 0f || FillAvailableHeight
								(box, cbHeight) >= 0f ? DefiniteContentHeight(box, cbHeight) : -1f);
						}
						else
						{
							if (box.inlineChildren && WritingMode.IsVertical(box.style))
							{
								// Markers are sized and placed before the content so the inline
								// layout can take them into account.
								PlaceMarker(box);
								// Anonymous boxes and cells lay out vertical text without a
								// definite height.
								content_height = LayoutVerticalText(box, box.anonymous || box.kind == BlockBox.Kind
									.TABLE_CELL ? -1f : DefiniteContentHeight(box, cbHeight));
							}
							else
							{
								if (box.inlineChildren)
								{
									PlaceMarker(box);
									content_height = new InlineLayout(ctx, box, floats, this, DefiniteContentHeight(box
										, cbHeight)).Layout();
								}
								else
								{
									if (WritingMode.IsVertical(box.style) && box.kind == BlockBox.Kind.BLOCK)
									{
										content_height = LayoutVerticalBlockChildren(box, cbHeight);
									}
									else
									{
										PlaceMarker(box);
										content_height = LayoutBlockChildren(box, floats, cbHeight);
									}
								}
							}
						}
					}
				}
				// A formatting context root contains its floats.
				if (own_bfc && !floats.IsEmpty())
				{
					// A lowest bottom of negative infinity means there is nothing to contain, and
					// it is skipped.
					float lowest = floats.LowestBottom();
					if (lowest > float.NegativeInfinity)
					{
						content_height = JMath.Max(content_height, lowest - box.y);
					}
				}
				if (box.inlineChildren && !box.lines.IsEmpty())
				{
					LineBox last = box.lines.Get(box.lines.Size() - 1);
					// The baseline is stored relative to the block's content top and comes from
					// its last line.
					box.baseline = last.y + last.baseline - box.y;
				}
				// An empty list item with a marker still gets one line of height so the marker has
				// room; under 0.5 counts as empty.
				if (box.kind == BlockBox.Kind.LIST_ITEM && box.marker != null && content_height < 
					0.5f)
				{
					content_height = box.style.LineHeight();
				}
				return content_height;
			}
			finally
			{
				depth--;
			}
		}

		/// <summary>Lay out the block children of a vertical writing-mode block
		/// side by side along the horizontal axis.</summary>
		private float LayoutVerticalBlockChildren(BlockBox box, float cbHeight)
		{
			RallaLix.Java.Util.List<Box> kids = box.GetChildren();
			bool vertical_rl = WritingMode.IsVerticalRL(box.style);
			bool bottom_up = box.style.Is_(Symbol.Symbol_direction, Symbol.Symbol_rtl) ^ WritingMode
				.IsSidewaysLR(box.style);
			// extent is the shared vertical size of every child; when not definite it is the
			// tallest child's outer extent, capped by the viewport height.
			float extent = DefiniteContentHeight(box, cbHeight);
			if (extent < 0f)
			{
				float tallest = 0f;
				foreach (Box c in kids)
				{
					if (c is BlockBox && !c.IsAbsolute() && !c.IsFloating())
					{
						// Percentages here resolve against the containing block height, or 0 when
						// it is unknown.
						ComputeEdges(c, JMath.Max(0f, cbHeight));
						tallest = JMath.Max(tallest, IntrinsicBlockExtent((BlockBox)c) + c.margin.Vertical
							() + c.padding.Vertical() + c.border.Vertical());
					}
				}
				extent = JMath.Min(tallest, ctx.viewportHeight);
			}
			// vertical-rl starts at the right content edge and moves left; other vertical modes go
			// left to right.
			float cursor = vertical_rl ? box.x + box.width : box.x;
			foreach (Box c in kids)
			{
				if (c is BlockBox && !c.IsAbsolute() && !c.IsFloating())
				{
					BlockBox child = (BlockBox)c;
					ComputeEdges(child, extent);
					ComputedStyle cs = child.style;
					CssValue hv = cs.Get(Symbol.Symbol_height);
					// A child's height is its definite height, or else the extent minus its own
					// vertical margins, padding and border.
					float h = ComputedStyle.IsDefinite(hv) && (!ComputedStyle.IsPercentageBased(hv) ||
						 extent >= 0f) ? ComputedStyle.Resolve(hv, extent, 0f) : extent - child.margin.Vertical
						() - child.padding.Vertical() - child.border.Vertical();
					if (cs.Is_(Symbol.Symbol_box_sizing, Symbol.SymbolU_border_box) && ComputedStyle.IsDefinite
						(hv))
					{
						h -= child.padding.Vertical() + child.border.Vertical();
					}
					h = JMath.Max(0f, h);
					CssValue wv = cs.Get(Symbol.Symbol_width);
					bool fixed_w = ComputedStyle.IsDefinite(wv) && !ComputedStyle.IsPercentageBased(wv
						);
					// Only fixed non-percentage widths are kept; the rest start at 0, and vertical
					// inline children measure their column width below.
					float w = fixed_w ? ComputedStyle.Resolve(wv, box.width, 0f) : 0f;
					if (fixed_w && cs.Is_(Symbol.Symbol_box_sizing, Symbol.SymbolU_border_box))
					{
						w -= child.padding.Horizontal() + child.border.Horizontal();
					}
					child.width = JMath.Max(0f, w);
					// The override makes the child's own layout treat h as its definite content
					// height.
					child.definiteHeightOverride = h;
					// rtl and sideways-lr each flip children to the bottom of the extent; with
					// both set they cancel.
					float y = bottom_up ? box.y + extent - h - child.margin.bottom - child.border.bottom
						 - child.padding.bottom : box.y + child.margin.top + child.border.top + child.padding
						.top;
					if (!fixed_w && child.inlineChildren && WritingMode.IsVertical(cs))
					{
						// Setting verticalWrapLimit stops LayoutVerticalText from replacing the
						// wrap limit with the definite height.
						child.verticalWrapLimit = h;
						child.width = VerticalTextLayout.ColumnsWidth(ctx, child, h);
					}
					float x = vertical_rl ? cursor - child.margin.right - child.border.right - child.padding
						.right - child.width : cursor + child.margin.left + child.border.left + child.padding
						.left;
					child.x = x;
					child.y = y;
					LayoutContents(child, null, h);
					// After layout the child's height is forced to h, whatever its content
					// measured.
					child.height = h;
					// The advance covers the whole margin box, so the next child starts past this
					// one's margin.
					float advance = child.width + child.padding.Horizontal() + child.border.Horizontal
						() + child.margin.Horizontal();
					cursor += vertical_rl ? -advance : advance;
				}
			}
			return JMath.Max(0f, extent);
		}

		/// <summary>
		/// A fixed length height wins, and percentages are ignored since no base is known; vertical
		/// inline content uses the second entry of InlineContentSizes; otherwise the tallest
		/// in-flow block child, found recursively.
		/// </summary>
		private float IntrinsicBlockExtent(BlockBox box)
		{
			CssValue hv = box.style.Get(Symbol.Symbol_height);
			if (ComputedStyle.IsDefinite(hv) && !ComputedStyle.IsPercentageBased(hv))
			{
				return ComputedStyle.Resolve(hv, 0f, 0f);
			}
			if (box.inlineChildren && WritingMode.IsVertical(box.style))
			{
				return VerticalTextLayout.InlineContentSizes(ctx, box)[1];
			}
			float extent = 0f;
			foreach (Box c in box.GetChildren())
			{
				if (c is BlockBox && !c.IsAbsolute() && !c.IsFloating())
				{
					extent = JMath.Max(extent, IntrinsicBlockExtent((BlockBox)c));
				}
			}
			return extent;
		}

		private float LayoutVerticalText(BlockBox box, float definite_height)
		{
			VerticalTextLayout vtl = new VerticalTextLayout(ctx, box);
			// The wrap limit starts as the available inline space; it becomes the definite height
			// only when both are positive, no limit was set by LayoutVerticalBlockChildren, and
			// the box is not a cell.
			vtl.wrapLimit = VerticalTextLayout.AvailableInline(ctx, box);
			if (vtl.wrapLimit > 0f && definite_height > 0f && box.verticalWrapLimit <= 0f && box
				.kind != BlockBox.Kind.TABLE_CELL)
			{
				vtl.wrapLimit = definite_height;
			}
			vtl.Layout(box, box.width, definite_height);
			RallaLix.Java.Util.List<VerticalGlyph> glyphs = vtl.glyphs;
			// Glyph positions come back relative to the box and are made absolute by adding its
			// origin.
			for (int l = 0; l < glyphs.Size(); l++)
			{
				VerticalGlyph g = glyphs.Get(l);
				g.x = g.x + box.x;
				g.y = g.y + box.y;
			}
			box.verticalGlyphs = glyphs;
			// The baseline sits below the larger of text height and definite height, plus bottom
			// padding and border.
			box.baseline = JMath.Max(vtl.height, definite_height) + box.padding.bottom + box.border
				.bottom;
			return vtl.height;
		}

		/// <summary>Lay out a fieldset legend centred on the top border and reserve its space.</summary>
		private void LayoutLegend(BlockBox box, FloatContext floats, float cbHeight)
		{
			BlockBox legend = box.legend;
			if (legend == null)
			{
				box.legendReserve = 0f;
				return;
			}
			// The legend is sized against the fieldset's content width and laid out with its top
			// at the fieldset's border top.
			float cb_w = box.width;
			float avail = JMath.Max(0f, cb_w);
			float top = box.BorderTop();
			LayoutChild(legend, box.x, cb_w, DefiniteContentHeight(box, cbHeight), top, avail, 
				floats, box);
			// Centres the legend's margin box on the middle of the top border. Example: border top
			// at 100 with a 2 pixel border and a 20 pixel margin box whose top is at 100 gives dy
			// = 100 + 1 - 10 - 100 = -9.
			float dy = top + box.border.top / 2f - legend.MarginHeight() / 2f - legend.MarginTop
				();
			if (dy != 0f)
			{
				legend.Translate(0f, dy);
			}
			// The reserve is how far the legend's margin box reaches below the content top, never
			// negative; LayoutBlockChildren starts its cursor past it.
			box.legendReserve = JMath.Max(0f, legend.MarginTop() + legend.MarginHeight() - box
				.y);
		}

		private void ShiftForLegend(Box box)
		{
			if (!(box is BlockBox))
			{
				return;
			}
			BlockBox b = (BlockBox)box;
			if (b.legend == null)
			{
				return;
			}
			// When the legend reaches above the block's border top, the block is moved down by
			// that overhang; a legend inside the border leaves it in place.
			float dy = b.BorderTop() - b.legend.MarginTop();
			if (dy > 0f)
			{
				b.Translate(0f, dy);
			}
		}

		/// <summary>Size and place the list marker of a list item.</summary>
		private void PlaceMarker(BlockBox box)
		{
			if (box.marker == null)
			{
				return;
			}
			Box marker = box.marker;
			// Text markers are measured in their own font and given one line of height; replaced
			// markers take their intrinsic size, clamped at 0.
			if (marker is TextBox)
			{
				TextBox tb = (TextBox)marker;
				Font marker_font = ctx.fonts.Resolve(tb.style);
				marker.width = ctx.measurer.StringWidth(marker_font, tb.text);
				marker.height = tb.style.LineHeight();
			}
			else
			{
				if (marker is ReplacedBox)
				{
					ReplacedBox rb = (ReplacedBox)marker;
					marker.width = JMath.Max(0f, rb.intrinsicWidth);
					marker.height = JMath.Max(0f, rb.intrinsicHeight);
				}
			}
			bool inside = box.style.Is_(Symbol.Symbol_list_style_position, Symbol.Symbol_inside
				);
			bool rtl = box.style.Is_(Symbol.Symbol_direction, Symbol.Symbol_rtl);
			bool in_flex = box.parent is BlockBox && ((BlockBox)box.parent).kind == BlockBox.Kind
				.FLEX;
			float line_h = box.style.LineHeight();
			Font f = ctx.fonts.Resolve(box.style);
			float ascent = ctx.measurer.Ascent(f);
			// Half the line height left over by the font's ascent and descent. Example: line
			// height 20, ascent 12, descent 4 gives 2.
			float half_leading = (line_h - (ascent + ctx.measurer.Descent(f))) / 2f;
			marker.y = box.y + half_leading;
			if (inside)
			{
				// Inside markers sit at the start edge of the content box.
				marker.x = rtl ? box.x + box.width - marker.width : box.x;
				return;
			}
			if (rtl)
			{
				// Outside markers sit 0.4 font sizes beyond the content edge; if that would cross
				// the viewport's right edge outside a flex container, the marker moves inside and
				// markerForcedInside records it.
				float rx = box.x + box.width + box.style.GetFontSize() * 0.4f;
				if (rx + marker.width > ctx.viewportWidth && !in_flex)
				{
					marker.x = box.x + box.width - marker.width;
					box.markerForcedInside = true;
					return;
				}
				marker.x = rx;
				return;
			}
			// The left-to-right case mirrors the right-to-left one against the page's left edge at
			// 0.
			float lx = box.x - marker.width - box.style.GetFontSize() * 0.4f;
			if (lx < 0f && !in_flex)
			{
				marker.x = box.x;
				box.markerForcedInside = true;
				return;
			}
			marker.x = lx;
		}

		/// <summary>
		/// Skips absolutes and floats; returns null when every child is out of flow or there are
		/// none.
		/// </summary>
		private static Box FirstInFlowChild(BlockBox box)
		{
			RallaLix.Java.Util.List<Box> kids = box.children;
			for (int j = 0; j < kids.Size(); j++)
			{
				Box k = kids.Get(j);
				if (!k.IsAbsolute() && !k.IsFloating())
				{
					return k;
				}
			}
			return null;
		}

		/// <summary>Lay out block-level children in normal flow, collapsing margins
		/// and placing floats; returns the content height.</summary>
		private float LayoutBlockChildren(BlockBox box, FloatContext floats, float cbHeight)
		{
			// cursor is the border-bottom edge of the last child placed, starting at the content
			// top below any legend reserve.
			float cursor = box.y + box.legendReserve;
			// An inside marker takes a line of its own; an outside marker whose first in-flow
			// child is a list also reserves one so the nested list starts below it.
			if (box.marker != null)
			{
				if (box.style.Is_(Symbol.Symbol_list_style_position, Symbol.Symbol_inside))
				{
					cursor += box.style.LineHeight();
				}
				else
				{
					Box first = FirstInFlowChild(box);
					if (first != null && first.element != null)
					{
						if (first.element.Is_(Symbol.Symbol_ul) || first.element.Is_(Symbol.Symbol_ol))
						{
							cursor += box.style.LineHeight();
						}
					}
				}
			}
			// Margin carried from the previous child, or from children collapsed through, waiting
			// to collapse with the next top margin.
			float pending = 0f;
			// When this block's top margin collapses with its first child, the parent's
			// FirstUncollapsedTopMargin already folded the child's margin into this block's, so it
			// is zeroed below to avoid counting it twice.
			bool top_through = IsTopCollapseCandidate(box);
			bool first_child = true;
			float cb_w = box.width;
			// Definite content height handed to children for percentages, or -1.
			float cb_h = DefiniteContentHeight(box, cbHeight);
			RallaLix.Java.Util.List<Box> kids = box.children;
			for (int t = 0; t < kids.Size(); t++)
			{
				Box child = kids.Get(t);
				if (child.IsAbsolute())
				{
					// Absolutes are only queued for later; an inline one is wrapped into a block
					// first, and any kind AsPositionedBlock rejects is dropped.
					Box positioned = AsPositionedBlock(child);
					if (positioned != null)
					{
						ctx.deferredAbsolutes.Add(positioned);
					}
				}
				else
				{
					if (child.IsFloating())
					{
						// A float starts at the cursor plus pending margin, where the next in-flow
						// child would start before its own margin.
						PlaceFloat(child, box, floats, cursor + pending, cb_h);
					}
					else
					{
						// Only blocks and replaced boxes are placed here; any other kind of child
						// is skipped.
						if (child is BlockBox || child is ReplacedBox)
						{
							ComputeEdges(child, cb_w);
							// The top margin already includes margins collapsed in from the
							// child's first descendants.
							float top_margin = FirstUncollapsedTopMargin(child, cb_w, 0);
							if (first_child)
							{
								// In a quirks-mode cell the first child's margin is also dropped
								// when it is not a table and it and its first descendants have
								// only user-agent margins.
								if (top_through || IsQuirksCollapsibleCell(box) && NonTableBlock(child) && CollapseThroughMargins
									(child, true))
								{
									top_margin = 0f;
								}
							}
							// Example: pending 20 with top margin 30 gives 30; pending 20 with -5
							// gives 15.
							float collapsed = Collapse(pending, top_margin);
							float y = cursor + collapsed;
							string clear = child.style == null ? Symbol.Symbol_none : child.style.Keyword(Symbol
								.Symbol_clear);
							bool cleared = false;
							if (!JString.Equals(clear, Symbol.Symbol_none) && !JString.IsEmpty(clear) && floats
								 != null)
							{
								// Clearance only ever moves the child down; a cleared child is not
								// collapsed through later.
								float clearance = floats.Clearance(clear);
								if (clearance > y)
								{
									y = clearance;
									cleared = true;
								}
							}
							bool own_bfc = child is BlockBox && ((BlockBox)child).EstablishesBlockFormattingContext
								();
							// avoid means the child sits beside floats instead of overlapping
							// them; it starts true for children that start a context, and the
							// second pass turns it on for decorated blocks.
							bool avoid = own_bfc;
							FloatContext band_floats = floats;
							float start_y = y;
							// Number of floats before this child, so a second pass can drop the
							// floats the first pass placed inside it.
							int float_count = floats == null ? 0 : floats.GetFloats().Size();
							for (int pass = 0; pass < 2; pass++)
							{
								float band_left = box.x;
								float band_right = box.x + box.width;
								if (avoid && band_floats != null && !band_floats.IsEmpty())
								{
									// Band edges are probed at y with a 1 pixel height.
									band_left = band_floats.LeftOf(y, 1f, band_left);
									band_right = band_floats.RightOf(y, 1f, band_right);
									// When floats leave less than a pixel, the child jumps below
									// all of them.
									if (band_right - band_left < 1f && box.width > 1f)
									{
										y = JMath.Max(y, band_floats.LowestBottom());
										band_left = band_floats.LeftOf(y, 1f, box.x);
										band_right = band_floats.RightOf(y, 1f, box.x + box.width);
									}
									// Moves down band by band until the band is full width or the
									// child's measured outer width fits, at most 200 steps and
									// stopping when no lower band exists. MeasureOuterWidth
									// returns 0 for auto-width non-table blocks, so those always
									// fit.
									for (int guard = 0; guard < 200 && box.width > 1f; guard++)
									{
										float band_w = band_right - band_left;
										if (band_w >= box.width - 0.01f || MeasureOuterWidth(child, cb_w, band_w) <= band_w
											 + 0.5f)
										{
											break;
										}
										float next = band_floats.NextBandBelow(y);
										if (next <= y)
										{
											break;
										}
										y = next;
										band_left = band_floats.LeftOf(y, 1f, box.x);
										band_right = band_floats.RightOf(y, 1f, box.x + box.width);
									}
								}
								float band_avail = JMath.Max(0f, band_right - band_left);
								// Percentages still resolve against cb_w, while the band's width
								// is the available width.
								LayoutChild(child, band_left, cb_w, cb_h, y, band_avail, floats, box);
								// A child that starts a context is shifted right when its
								// border-left edge ended up left of the band's left edge.
								if (own_bfc && band_floats != null && !band_floats.IsEmpty() && band_left > box.x +
									 0.01f)
								{
									float border_left = child.x - child.padding.left - child.border.left;
									if (border_left < band_left - 0.01f)
									{
										child.Translate(band_left - border_left, 0f);
									}
								}
								if (avoid && band_floats != null && !band_floats.IsEmpty())
								{
									// MoveDownToBand clears any overlap with floats still left
									// after layout.
									MoveDownToBand(child, band_floats);
								}
								// A decorated block whose first line was pushed down by a float is
								// laid out again beside the floats instead.
								if (pass != 0 || own_bfc || floats == null || !(child is BlockBox) || !HasBoxDecoration
									((BlockBox)child) || !HasFloat((BlockBox)child, floats))
								{
									break;
								}
								// Second pass: floats registered after float_count belong to the
								// first attempt and are removed, the band search ignores floats
								// inside the child, and y starts over.
								RallaLix.Java.Util.List<FloatContext.Placed> placed = floats.GetFloats();
								while (placed.Size() > float_count)
								{
									placed.Remove(placed.Size() - 1);
								}
								avoid = true;
								band_floats = WithoutOwnFloats(floats, child);
								y = start_y;
							}
							ShiftForLegend(child);
							// A child with no height whose top and bottom margins both collapse,
							// and that was not cleared, is collapsed through: the cursor stays,
							// its margins merge into pending, and the next child still counts as
							// first. Example: collapsed 20 and bottom margin 30 give pending 30.
							if (!cleared && child is BlockBox && ((BlockBox)child).height <= 0f && IsTopCollapseCandidate
								((BlockBox)child) && IsBottomCollapseCandidate((BlockBox)child))
							{
								pending = Collapse(collapsed, LastUncollapsedBottomMargin(child, cb_w, 0));
							}
							else
							{
								// Otherwise the cursor moves to the child's border bottom and
								// pending restarts from its bottom margin, collapsed with its last
								// descendants.
								cursor = child.BorderTop() + child.BorderHeight();
								pending = LastUncollapsedBottomMargin(child, cb_w, 0);
								first_child = false;
							}
						}
					}
				}
			}
			// Measured from the content top to the last border bottom, before any trailing margin.
			float content_height = cursor - box.y;
			// The trailing margin stays inside only when this block's bottom margin cannot
			// collapse with it; otherwise the parent picks it up through
			// LastUncollapsedBottomMargin. A quirks-mode cell also drops it when its last child
			// has only user-agent margins.
			if (!IsBottomCollapseCandidate(box))
			{
				if (!IsQuirksCollapsibleCell(box) || !CollapseThroughBottom(box))
				{
					content_height += pending;
				}
			}
			return JMath.Max(0f, content_height);
		}

		/// <returns> the definite content height of the block, or -1 if it has none. </returns>
		private float DefiniteContentHeight(BlockBox box, float cbHeight)
		{
			ComputedStyle s = box.style;
			if (s == null)
			{
				return -1f;
			}
			// An override set by vertical block layout or absolute layout wins over every style
			// value.
			if (box.definiteHeightOverride >= 0f)
			{
				return box.definiteHeightOverride;
			}
			// Anonymous plain blocks pass the containing block height through unchanged, including
			// -1.
			if (box.anonymous && box.element == null && box.kind == BlockBox.Kind.BLOCK)
			{
				return cbHeight;
			}
			CssValue hv = s.Get(Symbol.Symbol_height);
			float fill = FillAvailableHeight(box, cbHeight);
			if (fill >= 0f)
			{
				return fill;
			}
			// Auto height is unknown in standards mode; in quirks mode the containing block height
			// is handed down so descendants' percentages still resolve.
			if (!ComputedStyle.IsDefinite(hv))
			{
				if (ctx.document == null || !ctx.document.IsQuirks())
				{
					return -1f;
				}
				return cbHeight;
			}
			// A percentage with no known base is unknown.
			if (ComputedStyle.IsPercentageBased(hv) && cbHeight < 0f)
			{
				return -1f;
			}
			float height = ComputedStyle.Resolve(hv, JMath.Max(cbHeight, 0f), -1f);
			if (s.Is_(Symbol.Symbol_box_sizing, Symbol.SymbolU_border_box))
			{
				height -= box.padding.Vertical() + box.border.Vertical();
			}
			// Non-internal boxes clamp by max then min, so min wins; border-box limits lose their
			// edges first. Example: height 100 with max-height 80 gives 80.
			if (!IsTableInternal(box))
			{
				float edges = s.Is_(Symbol.Symbol_box_sizing, Symbol.SymbolU_border_box) ? box.padding
					.Vertical() + box.border.Vertical() : 0f;
				CssValue max_h = s.Get(Symbol.Symbol_max_height);
				if (ComputedStyle.IsDefinite(max_h))
				{
					if (!ComputedStyle.IsPercentageBased(max_h) || cbHeight >= 0f)
					{
						height = JMath.Min(height, ComputedStyle.Resolve(max_h, JMath.Max(cbHeight, 0f), float
							.MaxValue) - edges);
					}
				}
				CssValue min_h = s.Get(Symbol.Symbol_min_height);
				if (ComputedStyle.IsDefinite(min_h))
				{
					if (!ComputedStyle.IsPercentageBased(min_h) || cbHeight >= 0f)
					{
						height = JMath.Max(height, ComputedStyle.Resolve(min_h, JMath.Max(cbHeight, 0f), 0f
							) - edges);
					}
				}
			}
			return JMath.Max(0f, height);
		}

		/// <summary>Outer width a table or definite-width block would take in the given
		/// space, without keeping the resolved width.</summary>
		private float MeasureOuterWidth(Box box, float cb_w, float available)
		{
			if (!(box is BlockBox) || box.style == null)
			{
				return 0f;
			}
			BlockBox b = (BlockBox)box;
			// Only tables and definite-width blocks are measured; other blocks fit any band and
			// report 0.
			if (b.kind != BlockBox.Kind.TABLE && !ComputedStyle.IsDefinite(b.style.Get(Symbol.Symbol_width
				)))
			{
				return 0f;
			}
			float saved_width = b.width;
			// ResolveWidth writes the width and may rewrite auto margins, so the width is restored
			// and the edges recomputed afterwards.
			ResolveWidth(b, cb_w, available);
			// Auto and negative margins count as 0, so the total is the narrowest band the box
			// could fit.
			float total = b.width + b.padding.Horizontal() + b.border.Horizontal() + (IsMarginAuto
				(b, Symbol.Symbol_left) ? 0f : JMath.Max(0f, b.margin.left)) + (IsMarginAuto(b, Symbol
				.Symbol_right) ? 0f : JMath.Max(0f, b.margin.right));
			b.width = saved_width;
			ComputeEdges(b, cb_w);
			return total;
		}

		/// <summary>Size and place one in-flow child at the given band.</summary>
		private void LayoutChild(Box child, float left, float cb_w, float cb_h, float top, 
			float available, FloatContext floats, BlockBox container)
		{
			if (child is ReplacedBox)
			{
				// Replaced boxes skip LayoutContents; their auto margins are resolved here, since
				// LayoutReplaced leaves them alone.
				LayoutReplaced((ReplacedBox)child, cb_w, cb_h, available);
				ResolveAutoMargins(child, available, child.width + child.padding.Horizontal() + child
					.border.Horizontal());
				child.x = left + child.margin.left + child.border.left + child.padding.left;
				// top already includes the collapsed top margin, so only border and padding are
				// added.
				child.y = top + child.border.top + child.padding.top;
				return;
			}
			BlockBox b = (BlockBox)child;
			ResolveWidth(b, cb_w, available);
			// Alignment adds free space to the left margin, so it must run after the width is
			// known and before x is computed from that margin.
			AlignByTextAlign(b, container, available);
			b.x = left + b.margin.left + b.border.left + b.padding.left;
			b.y = top + b.border.top + b.padding.top;
			// A child that starts its own context gets null floats, which makes LayoutContents
			// create a fresh one.
			float content_height = LayoutContents(b, b.EstablishesBlockFormattingContext() ? null
				 : floats, cb_h);
			// The height comes from the content, and button centring needs that final height.
			ApplyHeight(b, content_height, cb_h);
			CenterButtonContent(b, content_height);
		}

		/// <summary>Align a narrower block in right-to-left containers, and a table by
		/// its container's text-align.</summary>
		private static void AlignByTextAlign(BlockBox box, BlockBox container, float available
			)
		{
			// Auto margins and webkit-center already decide placement, so they are left alone.
			if (container == null || container.style == null || IsMarginAuto(box, Symbol.Symbol_left
				) || IsMarginAuto(box, Symbol.Symbol_right) || ParentCentersBlocks(box))
			{
				return;
			}
			bool rtl = container.style.Is_(Symbol.Symbol_direction, Symbol.Symbol_rtl);
			bool table = box.kind == BlockBox.Kind.TABLE;
			// Only tables, or any block in a right-to-left container, are moved.
			if (!table && !rtl)
			{
				return;
			}
			float h_edges = box.padding.Horizontal() + box.border.Horizontal();
			// Example: available 500, no margins, edges 20, width 280 gives free 200; centre adds
			// 100 to the left margin, right adds 200.
			float free = available - box.margin.Horizontal() - h_edges - box.width;
			if (free <= 0f)
			{
				return;
			}
			// Default is the direction's start edge; left adds nothing.
			string align = rtl ? Symbol.Symbol_right : Symbol.Symbol_left;
			if (table)
			{
				string text_align = container.style.Keyword(Symbol.Symbol_text_align);
				if (JString.Equals(text_align, Symbol.Symbol_center))
				{
					align = Symbol.Symbol_center;
				}
				else
				{
					if (JString.Equals(text_align, Symbol.Symbol_right) || JString.Equals(text_align, 
						Symbol.Symbol_left))
					{
						align = text_align;
					}
					else
					{
						// end means the edge opposite the direction's start.
						if (JString.Equals(text_align, Symbol.Symbol_end))
						{
							align = rtl ? Symbol.Symbol_left : Symbol.Symbol_right;
						}
					}
				}
			}
			if (JString.Equals(align, Symbol.Symbol_center))
			{
				box.WritableMargin().left += free / 2f;
				return;
			}
			if (JString.Equals(align, Symbol.Symbol_right))
			{
				box.WritableMargin().left += free;
			}
		}

		/// <summary>
		/// Depth-first search for the first line box, skipping floats and absolutes; null when the
		/// subtree has no lines.
		/// </summary>
		private static LineBox FirstLineBox(BlockBox b)
		{
			if (!b.lines.IsEmpty())
			{
				return b.lines.Get(0);
			}
			foreach (Box child in b.children)
			{
				if (child is BlockBox && !child.IsFloating() && !((BlockBox)child).IsAbsolute())
				{
					LineBox found = FirstLineBox((BlockBox)child);
					if (found != null)
					{
						return found;
					}
				}
			}
			return null;
		}

		/// <summary>Lay out an atomic inline (inline-block or replaced box) on its own.</summary>
		/// <param name="box">  atomic inline box. </param>
		/// <param name="availableWidth"> available width. </param>
		/// <param name="cbHeight">  containing block height (-1 if unknown). </param>
		public virtual void LayoutAtomicInline(Box box, float availableWidth, float cbHeight
			)
		{
			// The available width is also the percentage base for this box.
			ComputeEdges(box, availableWidth);
			if (box is ReplacedBox)
			{
				LayoutReplaced((ReplacedBox)box, availableWidth, cbHeight, availableWidth);
				// Placed at the origin of its own margin box, with margin, border and padding as
				// the offset.
				box.x = box.margin.left + box.border.left + box.padding.left;
				box.y = box.margin.top + box.border.top + box.padding.top
					;
				return;
			}
			if (!(box is BlockBox))
			{
				return;
			}
			BlockBox bb = (BlockBox)box;
			ResolveWidth(bb, availableWidth, availableWidth);
			bb.x = bb.margin.left + bb.border.left + bb.padding.left;
			bb.y = bb.margin.top + bb.border.top + bb.padding.top;
			float content_height = LayoutContents(bb, null, cbHeight);
			ApplyHeight(bb, content_height, cbHeight);
			CenterButtonContent(bb, content_height);
			// A button's baseline comes from its first line, searched through nested blocks,
			// instead of the last line that LayoutContents used.
			if (bb.element != null && bb.element.Is_(Symbol.Symbol_button))
			{
				LineBox lb = FirstLineBox(bb);
				if (lb != null)
				{
					bb.baseline = lb.y + lb.baseline - bb.y;
				}
			}
			// With no lines and no baseline, a list item with a marker uses the font ascent;
			// anything else uses its content height.
			if (bb.lines.IsEmpty() && bb.baseline < 0f)
			{
				if (bb.kind == BlockBox.Kind.LIST_ITEM && bb.marker != null)
				{
					bb.baseline = ctx.measurer.Ascent(ctx.fonts.Resolve(bb.style));
				}
				else
				{
					bb.baseline = bb.height;
				}
			}
		}

		/// <summary>Lay out a replaced element (image or form control).</summary>
		/// <param name="r">   replaced box. </param>
		public virtual void LayoutReplaced(ReplacedBox r, float cbWidth, float cbHeight, 
			float available)
		{
			ComputedStyle s = r.style;
			bool border_box = s != null && s.Is_(Symbol.Symbol_box_sizing, Symbol.SymbolU_border_box
				);
			float h_pbd = r.padding.Horizontal() + r.border.Horizontal();
			float v_pbd = r.padding.Vertical() + r.border.Vertical();
			CssValue wv = s == null ? CssValue.AUTO : s.Get(Symbol.Symbol_width);
			CssValue hv = s == null ? CssValue.AUTO : s.Get(Symbol.Symbol_height);
			// Checkbox and radio inputs are sized from their intrinsic box.
			bool control_bbox = r.element != null && r.element.Is_(Symbol.Symbol_input) && IsBoxSizedControl
				(r.element.GetAttribute(Symbol.Symbol_type));
			bool w_auto = !ComputedStyle.IsDefinite(wv);
			// A percentage height with an unknown containing block height counts as auto.
			bool h_auto = !ComputedStyle.IsDefinite(hv) || ComputedStyle.IsPercentageBased(hv
				) && cbHeight < 0;
			float width;
			float height;
			// Only these elements, or element-less boxes, derive a ratio from intrinsic width and
			// height; other replaced boxes use intrinsicRatio alone.
			bool natural = r.element == null || r.element.IsAny(new string[] { Symbol.Symbol_img, Symbol.Symbol_video, Symbol.Symbol_audio, Symbol.Symbol_canvas, Symbol.Symbol_embed, Symbol.Symbol_object, Symbol.Symbol_picture });
			float ratio = r.intrinsicRatio > 0 ? r.intrinsicRatio : natural && r.intrinsicWidth > 0 && r.intrinsicHeight > 0 ? r.intrinsicWidth / r.intrinsicHeight : 0;
			if (!w_auto)
			{
				width = JMath.Max(0, ComputedStyle.Resolve(wv, cbWidth, 0));
				if (border_box)
				{
					width = JMath.Max(0, width - h_pbd);
				}
			}
			else
			{
				// -1 marks a dimension that is still unknown.
				width = -1;
			}
			if (!h_auto)
			{
				height = JMath.Max(0, ComputedStyle.Resolve(hv, JMath.Max(cbHeight, 0), 0));
				if (border_box)
				{
					height = JMath.Max(0, height - v_pbd);
				}
			}
			else
			{
				height = -1;
			}
			if (width < 0 && height < 0)
			{
				// ratioOnly boxes fill the containing block width minus their edges and take their
				// height from the ratio.
				if (r.ratioOnly && ratio > 0 && cbWidth >= 0)
				{
					width = JMath.Max(0, cbWidth - r.margin.Horizontal() - h_pbd);
					height = width / ratio;
				}
				else
				{
					// Otherwise the intrinsic size; with no intrinsic width, the label's width
					// plus 6 and one line of height.
					if (r.intrinsicWidth >= 0)
					{
						width = r.intrinsicWidth;
						height = r.intrinsicHeight;
					}
					else
					{
						// No intrinsic size: size to the alternative label.
						Font f = s == null ? null : ctx.fonts.Resolve(s);
						float alt_w = f == null || r.label == null ? 0 : ctx.measurer.StringWidth(f, r.label
							) + 6;
						width = JMath.Max(0, alt_w);
						height = s == null ? 0 : s.LineHeight();
					}
				}
			}
			else
			{
				if (width < 0)
				{
					// With one dimension known the other follows the ratio, or falls back to the
					// intrinsic size. Example: height 50 with ratio 2 gives width 100.
					width = ratio > 0 ? height * ratio : JMath.Max(0, r.intrinsicWidth);
				}
				else
				{
					if (height < 0)
					{
						height = ratio > 0 ? width / ratio : JMath.Max(0, r.intrinsicHeight);
					}
				}
			}
			if (s != null)
			{
				float width_before = width;
				// Example: intrinsic 400 by 200 with max-width 100 and auto height clamps the
				// width to 100 and re-derives the height as 50.
				width = ClampWidth(s, JMath.Max(0, width), cbWidth, h_pbd, border_box);
				// When the height was auto, the aspect ratio re-derives it from the clamped width.
				if (h_auto && ratio > 0 && JMath.Abs(width - width_before) > 0.01f && !control_bbox)
				{
					height = width / ratio;
				}
			}
			r.width = JMath.Max(0, width);
			r.height = JMath.Max(0, height);
			if (s != null)
			{
				float height_before = r.height;
				// ApplyHeight adds the height constraints; when they change the height of an
				// auto-width ratio box, the width follows and is clamped again.
				ApplyHeight(r, height_before, cbHeight);
				// When the width was auto, it follows a height changed by min/max-height.
				if (w_auto && ratio > 0 && JMath.Abs(r.height - height_before) > 0.01f && !control_bbox)
				{
					r.width = JMath.Max(0, ClampWidth(s, r.height * ratio, cbWidth, h_pbd, border_box
						));
				}
			}
			// Controls keep their intrinsic size unless controlFullBox lets a specified size
			// through.
			if (control_bbox)
			{
				float iw = JMath.Max(0f, border_box ? r.intrinsicWidth - h_pbd : r.intrinsicWidth);
				float ih = JMath.Max(0f, border_box ? r.intrinsicHeight - v_pbd : r.intrinsicHeight);
				float nw = w_auto ? iw : width;
				float nh = h_auto ? ih : height;
				if (r.controlFullBox)
				{
					r.width = JMath.Max(0f, nw);
					r.height = JMath.Max(0f, nh);
				}
				else
				{
					r.width = iw;
					r.height = ih;
				}
				// Extra specified size around a fixed-size control goes into its margins.
				float de_w = !r.controlFullBox && nw > r.width ? nw - r.width : 0;
				float de_h = !r.controlFullBox && nh > r.height ? nh - r.height : 0;
				// controlExtraW remembers what earlier runs added, so laying out the same box
				// again adds only the difference. Example: nw 20, width 13, earlier extra 0 gives
				// 7, split 3.5 and 3.5; a second run with the same values adds nothing.
				if (de_w != r.controlExtraW)
				{
					r.WritableMargin().left += (de_w - r.controlExtraW) / 2f;
					r.WritableMargin().right += de_w - r.controlExtraW - (de_w - r.controlExtraW) / 2f;
					r.controlExtraW = de_w;
				}
				if (de_h != r.controlExtraH)
				{
					r.WritableMargin().top += (de_h - r.controlExtraH) / 2f;
					r.WritableMargin().bottom += de_h - r.controlExtraH - (de_h - r.controlExtraH) / 2f;
					r.controlExtraH = de_h;
				}
			}
			// -1 means no baseline.
			r.baseline = -1;
			bool bbox_height = control_bbox;
			// Selects and list boxes with more than one row have no baseline.
			bool multi = r.element != null && (r.element.Is_(Symbol.Symbol_select) || r.listRows
				 > 1);
			if (bbox_height)
			{
				// Checkboxes and radios use the bottom of their border box, measured from the
				// margin top.
				r.baseline = r.margin.top + r.BorderHeight();
			}
			else
			{
				if (multi)
				{
					r.baseline = -1;
				}
				else
				{
					if (r.element != null)
					{
						if (r.element.Is_(Symbol.Symbol_button) || r.element.Is_(Symbol.Symbol_textarea) 
							|| r.element.Is_(Symbol.Symbol_input) && !JString.EqualsIgnoreCase
							(Symbol.Symbol_type_hidden, r.element.GetAttribute(Symbol.Symbol_type)))
						{
							// Single-line controls centre their text vertically.
							Font f = ctx.fonts.Resolve(s);
							// Example: height 20, ascent 12, descent 4, padding plus border top 3
							// gives 3 + (20 + 12 - 4) / 2 = 17.
							r.baseline = r.padding.top + r.border.top + (r.height + ctx.measurer.Ascent
								(f) - ctx.measurer.Descent(f)) / 2f;
						}
					}
				}
			}
		}

		private static bool IsBoxSizedControl(string type)
		{
			return JString.EqualsIgnoreCase(Symbol.Symbol_checkbox, type) || JString.EqualsIgnoreCase
				(Symbol.Symbol_radio, type);
		}

		/// <summary>Turn an out-of-flow box into a box that can be positioned
		/// (an inline is wrapped into a block that takes its place).</summary>
		/// <param name="box">  box. </param>
		public virtual Box AsPositionedBlock(Box box)
		{
			// Blocks and replaced boxes are returned as they are; an inline is wrapped; any other
			// kind gives null.
			if (box is BlockBox || box is ReplacedBox)
			{
				return box;
			}
			if (!(box is InlineBox))
			{
				return null;
			}
			BlockBox b = new BlockBox(box.style, box.element);
			b.anonymous = box.anonymous;
			b.kind = BlockBox.Kind.BLOCK;
			// The children are snapshotted first, and both loops read from that snapshot.
			RallaLix.Java.Util.List<Box> moved = new RallaLix.Java.Util.ArrayList<Box>(box.GetChildren(
				));
			for (int k = 0; k < moved.Size(); k++)
			{
				b.AddChild(moved.Get(k));
			}
			bool block_children = false;
			for (int k = 0; k < moved.Size(); k++)
			{
				if (moved.Get(k) is BlockBox && !((BlockBox)moved.Get(k)).atomicInline)
				{
					block_children = true;
					break;
				}
			}
			// The wrapper has inline content unless some moved child is a non-atomic block.
			b.inlineChildren = !block_children;
			Box parent = box.parent;
			if (parent != null)
			{
				// The wrapper takes the inline's slot so later passes see the block; if the inline
				// is not in its parent's list, the wrapper stays unattached.
				int idx = parent.children.IndexOf(box);
				if (idx >= 0)
				{
					parent.children.Set(idx, b);
					b.parent = parent;
				}
			}
			return b;
		}

		/// <summary>Move a box down band by band until its border box no longer
		/// overlaps any float.</summary>
		/// <param name="box"> box. </param>
		/// <param name="bfc"> the formatting context's floats. </param>
		private static void MoveDownToBand(Box box, FloatContext bfc)
		{
			for (int safety = 0; safety < 64; safety++)
			{
				float top = box.BorderTop();
				float height = box.BorderHeight();
				// Negative margins narrow the span tested, so the part pulled outward by a
				// negative margin does not count as blocked.
				float left = box.BorderLeft() + JMath.Max(0, -box.margin.left);
				float cb_right = box.BorderLeft() + box.BorderWidth() - JMath.Max(0, -box.margin
					.right);
				// Boxes with no height or no width are never moved.
				if (height <= 0 || cb_right <= left)
				{
					break;
				}
				bool blocked = false;
				for (int i = 0; i < bfc.GetFloats().Size(); i++)
				{
					FloatContext.Placed f = bfc.GetFloats().Get(i);
					// Overlap is tested with a 0.01 tolerance, and floats with no height or width
					// are ignored.
					if (f.top < top + height - 0.01f && f.bottom > top + 0.01f && f.leftEdge <
						 cb_right - 0.01f && f.rightEdge > left + 0.01f && f.bottom > f.top && f
						.rightEdge > f.leftEdge)
					{
						blocked = true;
						break;
					}
				}
				if (!blocked)
				{
					break;
				}
				// Stops when there is no lower band; at most 64 moves are made.
				float next = bfc.NextBandBelow(top);
				if (next <= top)
				{
					break;
				}
				box.Translate(0f, next - top);
			}
		}

		/// <summary>Lay out a floated box: size it, fit it at the highest position it can
		/// take at or below y, and register it with the formatting context.</summary>
		/// <param name="box">    float. </param>
		/// <param name="container">  enclosing block. </param>
		/// <param name="floats">   context shared by the enclosing block's in-flow content. </param>
		/// <param name="y">      earliest vertical position. </param>
		public virtual void PlaceFloat(Box box, BlockBox container, FloatContext floats, float
			 y, float cbHeight)
		{
			// Without a float context the float is neither sized nor placed.
			if (floats == null)
			{
				return;
			}
			SizeFloat(box, container, floats, y, cbHeight);
			PositionFloat(box, container, floats, y);
		}

		/// <summary>Size a float box and (blocks only) lay out its contents.
		/// Returns the margin-box width.</summary>
		public virtual float SizeFloat(Box box, BlockBox container, FloatContext floats, float
			 y, float cbHeight)
		{
			ComputeEdges(box, container.width);
			float cb_left = container.x;
			float cb_right = container.x + container.width;
			// The band width at y, or the full container width when floats leave none; only
			// replaced boxes use it, since blocks resolve against the container width.
			float avail = JMath.Max(0, floats.RightOf(y, 1f, cb_right) - floats.LeftOf(y, 1f, 
				cb_left));
			if (avail <= 0)
			{
				avail = container.width;
			}
			if (box is ReplacedBox)
			{
				LayoutReplaced((ReplacedBox)box, container.width, cbHeight, avail);
			}
			else
			{
				if (box is BlockBox)
				{
					BlockBox fb = (BlockBox)box;
					ResolveWidth(fb, container.width, container.width);
					// Laid out at the origin; PositionFloat later translates it into place.
					fb.x = 0;
					fb.y = 0;
					float content_height = LayoutContents(fb, null, cbHeight);
					ApplyHeight(fb, content_height, cbHeight);
				}
			}
			// The margin-box width is what PositionFloat needs to find a band that fits.
			return box.MarginWidth();
		}

		/// <summary>Move a sized float box to the highest band below y (and below any
		/// clearance) that is wide enough, against the left or right edge, and
		/// register it.</summary>
		/// <param name="box">  sized float. </param>
		/// <param name="container">  enclosing block. </param>
		/// <param name="floats">  float context. </param>
		/// <param name="y">    earliest vertical position. </param>
		public virtual void PositionFloat(Box box, BlockBox container, FloatContext floats
			, float y)
		{
			// Any float value other than right is treated as left.
			bool left = !box.style.Is_(Symbol.Symbol_float, Symbol.Symbol_right);
			float cb_left = container.x;
			float cb_right = container.x + container.width;
			float mw = box.MarginWidth();
			float mh = box.MarginHeight();
			string clear = box.style.Keyword(Symbol.Symbol_clear);
			float floor = y;
			if (!JString.Equals(clear, Symbol.Symbol_none) && !JString.IsEmpty(clear))
			{
				floor = JMath.Max(floor, floats.Clearance(clear));
			}
			// The floor is also raised to the context's FloatTopFloor before searching for a band.
			floor = JMath.Max(floor, floats.FloatTopFloor());
			float fit_y = FindFitY(floats, floor, mw, cb_left, cb_right);
			float x;
			if (left)
			{
				// Left floats touch the left band edge over their full height; right floats end at
				// the right band edge.
				x = floats.LeftOf(fit_y, mh, cb_left);
			}
			else
			{
				x = floats.RightOf(fit_y, mh, cb_right) - mw;
			}
			// The shift is the gap between the target content position and where the box currently
			// is, since it was laid out elsewhere.
			float dx = x + box.margin.left + box.border.left + box.padding.left - box.x;
			float dy = fit_y + box.margin.top + box.border.top + box.padding.top - box.y;
			box.Translate(dx, dy);
			floats.Add(box, left, x, fit_y, mw, mh);
		}

		/// <summary>
		/// Walks down from floor to the first band at least mw wide (0.01 tolerance), at most 200
		/// steps; with no lower band it returns where it stopped even if the float does not fit.
		/// </summary>
		private static float FindFitY(FloatContext floats, float floor, float 
			mw, float cb_left, float cb_right)
		{
			float fit_y = floor;
			for (int guard = 0; guard < 200; guard++)
			{
				float lb = floats.LeftOf(fit_y, 1f, cb_left);
				float rb = floats.RightOf(fit_y, 1f, cb_right);
				if (rb - lb >= mw - 0.01f)
				{
					break;
				}
				float next = floats.NextBandBelow(fit_y);
				if (next <= fit_y)
				{
					break;
				}
				fit_y = next;
			}
			return fit_y;
		}

		/// <summary>CSS 2.1 section 8.3.1 adjoining margins: the larger of two positive,
		/// the more negative of two negative, otherwise their sum.</summary>
		/// <param name="a"> first margin (may be negative). </param>
		/// <param name="b"> second margin. </param>
		public static float Collapse(float a, float b)
		{
			// Examples: 10 and 20 give 20; -5 and -8 give -8; 10 and -4 give 6. Zero counts on
			// both sides, so 0 and -5 give -5.
			if (a >= 0 && b >= 0)
			{
				return JMath.Max(a, b);
			}
			else
			{
				if (a <= 0 && b <= 0)
				{
					return JMath.Min(a, b);
				}
				else
				{
					return a + b;
				}
			}
		}

		/// <returns> true for a table cell in a quirks-mode document, whose first
		/// and last child margins do not count. </returns>
		private bool IsQuirksCollapsibleCell(BlockBox b)
		{
			if (ctx.document == null || !ctx.document.IsQuirks())
			{
				return false;
			}
			// Element-less cells count as well as th and td cells.
			return b.kind == BlockBox.Kind.TABLE_CELL && (b.element == null || b.element.Is_(Symbol.Symbol_th
				) || b.element.Is_(Symbol.Symbol_td_cell));
		}

		/// <summary>
		/// A box fails either by being of table kind or by coming from a table element.
		/// </summary>
		private static bool NonTableBlock(Box box)
		{
			if (box is BlockBox && ((BlockBox)box).kind == BlockBox.Kind.TABLE)
			{
				return false;
			}
			return box.element == null || !box.element.Is_(Symbol.Symbol_table_tag);
		}

		/// <returns> true when the box's last in-flow child's bottom margin collapses
		/// through. </returns>
		private static bool CollapseThroughBottom(BlockBox box)
		{
			// Only the last in-flow child is checked; a block with no in-flow children gives
			// false.
			for (int i = box.children.Size() - 1; i >= 0; i--)
			{
				Box ch = box.children.Get(i);
				if (ch.IsAbsolute() || ch.IsFloating())
				{
					continue;
				}
				return NonTableBlock(ch) && CollapseThroughMargins(ch, false);
			}
			return false;
		}

		/// <returns> true when no author margin on the given edge of the box or of its
		/// first/last in-flow descendants (down to the first border or padding)
		/// is non-zero; user-agent margins are allowed. </returns>
		private static bool CollapseThroughMargins(Box box, bool top)
		{
			// Follows the chain of first or last in-flow descendants, stopping at inline content,
			// a non-block, or a border or padding on that edge.
			Box b = box;
			while (b != null)
			{
				ComputedStyle s = b.style;
				if (s != null)
				{
					CssValue edge = s.Get(top ? Symbol.Symbol_margin_top : Symbol.Symbol_margin_bottom
						);
					// A non-zero definite margin is resolved with a 0 base, so percentage margins
					// count as zero.
					if (ComputedStyle.IsDefinite(edge) && JMath.Abs(ComputedStyle.Resolve(edge, 0, 0
						)) > 0.01f)
					{
						// User-agent margins are allowed; any other non-zero margin ends the check
						// with false.
						if (!(top ? s.uaMarginTop : s.uaMarginBottom))
						{
							return false;
						}
					}
				}
				if (!(b is BlockBox) || ((BlockBox)b).inlineChildren)
				{
					break;
				}
				BlockBox bb = (BlockBox)b;
				if (top ? bb.border.top + bb.padding.top > 0 : bb.border.bottom + bb.padding.bottom
					 > 0)
				{
					break;
				}
				Box next = null;
				for (int i = 0; i < bb.children.Size(); i++)
				{
					Box c = bb.children.Get(top ? i : bb.children.Size() - 1 - i);
					if (c.IsAbsolute() || c.IsFloating())
					{
						continue;
					}
					next = c;
					break;
				}
				b = next;
			}
			return true;
		}

		/// <returns> true when a float not inside the block pushed its first line
		/// below its content top. </returns>
		private static bool HasFloat(BlockBox b, FloatContext bfc)
		{
			// Only blocks with inline lines can be pushed down by a float.
			if (!b.inlineChildren || b.lines.IsEmpty() || bfc.IsEmpty())
			{
				return false;
			}
			float first_line_y = b.lines.Get(0).y;
			// A first line within 0.5 of the content top was not pushed down.
			if (first_line_y <= b.ContentTop() + 0.5f)
			{
				return false;
			}
			foreach (FloatContext.Placed f in bfc.GetFloats())
			{
				bool own = false;
				// Floats inside the block itself do not count.
				for (Box x = f.box; x != null; x = x.parent)
				{
					own |= x == b;
				}
				// A foreign float counts when it starts above the first line, reaches below the
				// content top, and overlaps the block horizontally.
				if (!own && f.top < first_line_y - 0.5f && f.bottom > b.ContentTop() + 0.5f && f.leftEdge <
					 b.x + b.width && f.rightEdge > b.x)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>A copy of the float context without the floats placed inside the given box.</summary>
		private static FloatContext WithoutOwnFloats(FloatContext floats, Box own)
		{
			// Floats outside own are re-added with their original geometry into a new context of
			// the same width.
			FloatContext f = new FloatContext(floats.bfcLeft, floats.bfcRight);
			foreach (FloatContext.Placed p in floats.GetFloats())
			{
				bool mine = false;
				for (Box x = p.box; x != null; x = x.parent)
				{
					if (x == own)
					{
						mine = true;
						break;
					}
				}
				if (!mine)
				{
					f.Add(p.box, p.left, p.leftEdge, p.top, p.rightEdge - p.leftEdge, p.bottom - p.top
						);
				}
			}
			return f;
		}

		/// <returns> true when a block or list item has a visible border or background. </returns>
		private static bool HasBoxDecoration(BlockBox box)
		{
			RallaLix.Awt.Color bg;
			// Only plain blocks and list items qualify.
			if (box.style == null || box.kind != BlockBox.Kind.BLOCK && box.kind != BlockBox.Kind.LIST_ITEM
				)
			{
				return false;
			}
			if (box.border.top > 0 || box.border.right > 0 || box.border.bottom > 0 || box.border
				.left > 0)
			{
				return true;
			}
			bg = box.style.Color(Symbol.Symbol_background_color);
			if (bg != null && bg.GetAlpha() > 0)
			{
				return true;
			}
			CssValue bgi = box.style.Get(Symbol.Symbol_background_image);
			return bgi != null && !bgi.IsNone();
		}

		private bool IsTopCollapseCandidate(BlockBox b)
		{
			// The root and formatting context roots never collapse margins with their children;
			// neither do boxes with top border or padding.
			if (b.rootBox || b.EstablishesBlockFormattingContext())
			{
				return false;
			}
			if (b.kind != BlockBox.Kind.BLOCK && b.kind != BlockBox.Kind.LIST_ITEM)
			{
				return false;
			}
			return b.border.top == 0 && b.padding.top == 0;
		}

		private bool IsBottomCollapseCandidate(BlockBox b)
		{
			if (b.rootBox || b.EstablishesBlockFormattingContext())
			{
				return false;
			}
			if (b.kind != BlockBox.Kind.BLOCK && b.kind != BlockBox.Kind.LIST_ITEM)
			{
				return false;
			}
			if (b.border.bottom != 0 || b.padding.bottom != 0)
			{
				return false;
			}
			// The bottom edge also needs an auto height to collapse with the last child.
			return !ComputedStyle.IsDefinite(b.style.Get(Symbol.Symbol_height));
		}

		/// <summary>Create the memo caches unless a memoised call is already running.</summary>
		/// <returns> true when this call owns the caches. </returns>
		private bool MemoBegin()
		{
			// A nested call sees caches already present and does not own them, so only the
			// outermost call clears them in MemoEnd.
			if (firstTopCache != null)
			{
				return false;
			}
			firstTopCache = new RallaLix.Java.Util.IdentityHashMap<Box, float?>();
			lastBottomCache = new RallaLix.Java.Util.IdentityHashMap<Box, float?>();
			ignorableCache = new RallaLix.Java.Util.IdentityHashMap<Box, bool?>();
			return true;
		}

		private void MemoEnd(bool owner)
		{
			if (owner)
			{
				firstTopCache = null;
				lastBottomCache = null;
				ignorableCache = null;
			}
		}

		/// <summary>Top margin of a box collapsed with the top margins of its first
		/// in-flow descendants.</summary>
		private float FirstUncollapsedTopMargin(Box box, float cbWidth, int depth)
		{
			bool owner = MemoBegin();
			try
			{
				// Keyed by box identity alone, so within one outermost call the first result for a
				// box is reused whatever cbWidth or depth later callers pass.
				float? existing = firstTopCache.Get(box);
				if (existing.HasValue)
				{
					return JNumber.FloatValue(existing);
				}
				float v = FirstUncollapsedTopMarginUncached(box, cbWidth, depth);
				firstTopCache.Put(box, JFloat.ValueOf(v));
				return v;
			}
			finally
			{
				MemoEnd(owner);
			}
		}

		private float FirstUncollapsedTopMarginUncached(Box box, float cbWidth, int depth)
		{
			float first = box.margin.top;
			// The depth argument caps the look-through at 32 levels, apart from the layout depth
			// field.
			if (depth > 32 || !(box is BlockBox))
			{
				return first;
			}
			BlockBox b = (BlockBox)box;
			// Boxes whose top cannot collapse, or that hold inline content, contribute only their
			// own margin.
			if (!IsTopCollapseCandidate(b) || b.inlineChildren)
			{
				return first;
			}
			for (int j = 0; j < b.children.Size(); j++)
			{
				Box c = b.children.Get(j);
				if (c.IsAbsolute() || c.IsFloating())
				{
					continue;
				}
				if (c is ReplacedBox)
				{
					ComputeEdges(c, cbWidth);
					// A replaced first child adds its margin and ends the walk.
					first = Collapse(first, c.margin.top);
					break;
				}
				if (!(c is BlockBox))
				{
					// A text or inline child ends the walk without adding anything.
					break;
				}
				// Table margins are computed by the table layout.
				if (((BlockBox)c).kind != BlockBox.Kind.TABLE)
				{
					ComputeEdges(c, cbWidth);
				}
				// The child's own top margin already includes its first descendants.
				first = Collapse(first, FirstUncollapsedTopMargin(c, cbWidth, depth + 1));
				// An empty child lets the margins after it collapse in as well.
				if (!IsIgnorableSubtree(c))
				{
					break;
				}
				// Example: parent top 10, empty child with top 5 and bottom 20, next child top 15
				// gives 10, then 20, then 20.
				first = Collapse(first, LastUncollapsedBottomMargin(c, cbWidth, depth + 1));
			}
			return first;
		}

		/// <summary>Bottom margin of a box collapsed with the bottom margins of its
		/// last in-flow descendants.</summary>
		private float LastUncollapsedBottomMargin(Box box, float cbWidth, int depth)
		{
			bool owner = MemoBegin();
			try
			{
				float? existing = lastBottomCache.Get(box);
				if (existing.HasValue)
				{
					return JNumber.FloatValue(existing);
				}
				float v = LastUncollapsedBottomMarginUncached(box, cbWidth, depth);
				lastBottomCache.Put(box, JFloat.ValueOf(v));
				return v;
			}
			finally
			{
				MemoEnd(owner);
			}
		}

		/// <summary>
		/// Mirror of the top-margin walk, from the last in-flow child backwards.
		/// </summary>
		private float LastUncollapsedBottomMarginUncached(Box box, float cbWidth, int depth)
		{
			float last = box.margin.bottom;
			if (depth > 32 || !(box is BlockBox))
			{
				return last;
			}
			BlockBox b = (BlockBox)box;
			if (!IsBottomCollapseCandidate(b) || b.inlineChildren)
			{
				return last;
			}
			for (int j = b.children.Size() - 1; j >= 0; j--)
			{
				Box c = b.children.Get(j);
				if (c.IsAbsolute() || c.IsFloating())
				{
					continue;
				}
				if (c is ReplacedBox)
				{
					ComputeEdges(c, cbWidth);
					last = Collapse(last, c.margin.bottom);
					break;
				}
				if (!(c is BlockBox))
				{
					break;
				}
				if (((BlockBox)c).kind != BlockBox.Kind.TABLE)
				{
					ComputeEdges(c, cbWidth);
				}
				last = Collapse(last, LastUncollapsedBottomMargin(c, cbWidth, depth + 1));
				if (!IsIgnorableSubtree(c))
				{
					break;
				}
				last = Collapse(last, FirstUncollapsedTopMargin(c, cbWidth, depth + 1));
			}
			return last;
		}

		private bool IsIgnorableSubtree(Box box)
		{
			// Outside a memoised walk the check runs fresh each time.
			if (ignorableCache == null)
			{
				return Ignorable(box);
			}
			bool? v = ignorableCache.Get(box);
			if (v.HasValue)
			{
				return JNumber.BooleanValue(v);
			}
			bool r = Ignorable(box);
			ignorableCache.Put(box, JBoolean.ValueOf(r));
			return r;
		}

		/// <returns> true when the box generates no content that would separate
		/// adjoining margins. </returns>
		private bool Ignorable(Box box)
		{
			// Floats and absolutes never separate margins.
			if (box.IsAbsolute() || box.IsFloating())
			{
				return true;
			}
			if (box is TextBox)
			{
				// Whitespace-only text is ignorable.
				return JString.Length(JString.Trim(((TextBox)box).text)) == 0;
			}
			if (box is ReplacedBox)
			{
				return false;
			}
			if (box is BlockBox)
			{
				BlockBox b = (BlockBox)box;
				// A block counts only if it is not atomic, both of its edges collapse, and every
				// child is ignorable.
				if (b.atomicInline || !IsTopCollapseCandidate(b) || !IsBottomCollapseCandidate(b))
				{
					return false;
				}
				for (int i = 0; i < b.children.Size(); i++)
				{
					if (!IsIgnorableSubtree(b.children.Get(i)))
					{
						return false;
					}
				}
				return true;
			}
			if (box is InlineBox)
			{
				// A forced line break is content.
				if (((InlineBox)box).forcedBreak)
				{
					return false;
				}
				for (int i = 0; i < box.children.Size(); i++)
				{
					if (!IsIgnorableSubtree(box.children.Get(i)))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>Lay out the deferred absolutely positioned boxes. Laying one out can
		/// defer further ones, so drain until none are left.</summary>
		private void LayoutDeferredAbsolutes(float viewport_w, float viewport_h)
		{
			int guard = 0;
			// Rounds repeat while new absolutes appear, up to 5000 rounds.
			while (!ctx.deferredAbsolutes.IsEmpty() && guard++ < 5000)
			{
				// Snapshot then clear, so boxes queued during this round go into the next one.
				RallaLix.Java.Util.List<Box> pending = new RallaLix.Java.Util.ArrayList<Box>(ctx.
					deferredAbsolutes);
				ctx.deferredAbsolutes.Clear();
				for (int i = 0; i < pending.Size(); i++)
				{
					Box tb = pending.Get(i);
					if (tb is ReplacedBox)
					{
						LayoutAbsoluteReplaced((ReplacedBox)tb, viewport_w, viewport_h);
					}
					else
					{
						if (tb is BlockBox)
						{
							LayoutAbsoluteBlock((BlockBox)tb, viewport_w, viewport_h);
						}
					}
				}
			}
		}

		private void LayoutAbsoluteReplaced(ReplacedBox t, float viewportWidth, float viewportHeight
			)
		{
			bool is_fixed = t.style.Is_(Symbol.Symbol_position, Symbol.Symbol_fixed);
			// Fixed boxes use the nearest ancestor that contains fixed descendants; absolute ones
			// stop at a positioned ancestor, such an ancestor, or the root.
			Box cb_node = is_fixed ? FixedCbAncestor(t) : AbsoluteCbAncestor(t);
			float cb_x;
			float cb_y;
			float cb_w;
			float cb_h;
			bool in_grid_area = false;
			// No ancestor, or an unpositioned root for a non-fixed box, means the viewport at the
			// origin.
			if (cb_node == null || !is_fixed && ForceViewportCb(cb_node, viewportHeight))
			{
				cb_x = 0;
				cb_y = 0;
				cb_w = viewportWidth;
				cb_h = viewportHeight;
			}
			else
			{
				// The containing block is the ancestor's padding box.
				cb_x = cb_node.PaddingLeft();
				cb_y = cb_node.PaddingTop();
				cb_w = cb_node.PaddingWidth();
				cb_h = cb_node.PaddingHeight();
				// A grid item's containing block is its grid area.
				if (cb_node != t.parent)
				{
					// When the containing block is not the direct parent, the grid area is looked
					// up from that ancestor, or cleared if it is not a block.
					if (cb_node is BlockBox)
					{
						GridLayout.AreaForDescendant((BlockBox)cb_node, t);
					}
					else
					{
						t.gridArea = null;
					}
				}
				if (t.gridArea != null)
				{
					in_grid_area = true;
					// The first two entries offset the area, the third is its width, and a NaN
					// fourth makes it reach the bottom of the padding box.
					cb_x += t.gridArea[0];
					cb_y += t.gridArea[1];
					cb_w = t.gridArea[2];
					cb_h = JFloat.IsNaN(t.gridArea[3]) ? cb_node.PaddingHeight() - t.gridArea[1] : t.gridArea[3];
				}
			}
			ComputeEdges(t, cb_w);
			ComputedStyle s = t.style;
			CssValue l = s.Get(Symbol.Symbol_left);
			CssValue r = s.Get(Symbol.Symbol_right);
			CssValue top = s.Get(Symbol.Symbol_top);
			CssValue b = s.Get(Symbol.Symbol_bottom);
			bool lDef = ComputedStyle.IsDefinite(l);
			bool rDef = ComputedStyle.IsDefinite(r);
			bool tDef = ComputedStyle.IsDefinite(top);
			bool bDef = ComputedStyle.IsDefinite(b);
			float left = lDef ? ComputedStyle.Resolve(l, cb_w, 0) : 0f;
			float right = rDef ? ComputedStyle.Resolve(r, cb_w, 0) : 0f;
			float top_ = tDef ? ComputedStyle.Resolve(top, cb_h, 0) : 0f;
			float bottom_ = bDef ? ComputedStyle.Resolve(b, cb_h, 0) : 0f;
			// With both left and right set, the space between them is the available width.
			float shrink_avail = cb_w;
			if (lDef && rDef)
			{
				shrink_avail = JMath.Max(0f, cb_w - left - right);
			}
			LayoutReplaced(t, cb_w, cb_h, shrink_avail);
			float h_edges = t.padding.Horizontal() + t.border.Horizontal();
			float raw_w = t.width + h_edges;
			float margin_left;
			// Over-constrained: right wins in a right-to-left containing block.
			bool cb_rtl = cb_node != null && cb_node.style != null && cb_node.style.Is_(Symbol.Symbol_direction
				, Symbol.Symbol_rtl);
			// Left wins unless right is also set in a right-to-left containing block.
			if (lDef && !(rDef && cb_rtl))
			{
				margin_left = cb_x + left + t.margin.left;
			}
			else
			{
				if (rDef)
				{
					margin_left = cb_x + cb_w - right - raw_w - t.margin.right;
				}
				else
				{
					// With no horizontal insets, a grid parent places the box at its start edge in
					// the grid's direction.
					if (!in_grid_area && GridParentOf(t) != null)
					{
						Box grid = GridParentOf(t);
						margin_left = grid.style.Is_(Symbol.Symbol_direction, Symbol.Symbol_rtl) ? grid.x + grid
							.width - raw_w - t.margin.right : grid.x + t.margin.left;
					}
					else
					{
						// Otherwise the static position, or the area's start edge; a positive
						// fifth entry puts it against the area's right edge.
						margin_left = !in_grid_area || cb_node != t.parent ? StaticX(t, cb_x) : t.gridArea
							.Length > 4 && t.gridArea[4] > 0 ? cb_x + cb_w - raw_w - t.margin.right : cb_x +
							 t.margin.left;
					}
				}
			}
			t.x = margin_left + t.border.left + t.padding.left;
			float v_edges = t.padding.Vertical() + t.border.Vertical();
			float raw_h = t.height + v_edges;
			float margin_top;
			// Top wins over bottom.
			if (tDef)
			{
				margin_top = cb_y + top_ + t.margin.top;
			}
			else
			{
				if (bDef)
				{
					margin_top = cb_y + cb_h - bottom_ - raw_h - t.margin.bottom;
				}
				else
				{
					margin_top = in_grid_area && cb_node == t.parent ? cb_y + t.margin.top : StaticY(
						t, cb_y);
				}
			}
			t.y = margin_top + t.border.top + t.padding.top;
		}

		/// <returns> the parent when it is a grid container, otherwise null. </returns>
		private static Box GridParentOf(Box box)
		{
			Box p = box.parent;
			if (!(p is BlockBox) || ((BlockBox)p).kind != BlockBox.Kind.GRID || p.style == null
				)
			{
				return null;
			}
			return p;
		}

		private void LayoutAbsoluteBlock(BlockBox b, float viewport_w, float viewport_h)
		{
			bool is_fixed = b.style.Is_(Symbol.Symbol_position, Symbol.Symbol_fixed);
			Box cb_node = is_fixed ? FixedCbAncestor(b) : AbsoluteCbAncestor(b);
			float cb_x;
			float cb_y;
			float cb_w;
			float cb_h;
			bool in_grid_area = false;
			if (cb_node == null || !is_fixed && ForceViewportCb(cb_node, viewport_h))
			{
				cb_x = 0;
				cb_y = 0;
				cb_w = viewport_w;
				cb_h = viewport_h;
			}
			else
			{
				cb_x = cb_node.PaddingLeft();
				cb_y = cb_node.PaddingTop();
				cb_w = cb_node.PaddingWidth();
				cb_h = cb_node.PaddingHeight();
				if (cb_node != b.parent)
				{
					if (cb_node is BlockBox)
					{
						GridLayout.AreaForDescendant((BlockBox)cb_node, b);
					}
					else
					{
						b.gridArea = null;
					}
				}
				if (b.gridArea != null)
				{
					in_grid_area = true;
					cb_x += b.gridArea[0];
					cb_y += b.gridArea[1];
					cb_w = b.gridArea[2];
					cb_h = JFloat.IsNaN(b.gridArea[3]) ? cb_node.PaddingHeight() - b.gridArea[1] : b.gridArea[3];
				}
			}
			ComputeEdges(b, cb_w);
			ComputedStyle s = b.style;
			CssValue l = s.Get(Symbol.Symbol_left);
			CssValue r = s.Get(Symbol.Symbol_right);
			CssValue top = s.Get(Symbol.Symbol_top);
			CssValue bt = s.Get(Symbol.Symbol_bottom);
			bool ld = ComputedStyle.IsDefinite(l);
			bool rd = ComputedStyle.IsDefinite(r);
			bool td = ComputedStyle.IsDefinite(top);
			bool bd = ComputedStyle.IsDefinite(bt);
			float left = ld ? ComputedStyle.Resolve(l, cb_w, 0) : 0f;
			float right = rd ? ComputedStyle.Resolve(r, cb_w, 0) : 0f;
			float top_ = td ? ComputedStyle.Resolve(top, cb_h, 0) : 0f;
			float bottom_ = bd ? ComputedStyle.Resolve(bt, cb_h, 0) : 0f;
			float h_edges = b.padding.Horizontal() + b.border.Horizontal();
			float shrink_avail = cb_w;
			if (ld && rd)
			{
				shrink_avail = JMath.Max(0f, cb_w - left - right);
			}
			// A definite width resolves normally; an auto width with both insets fills the space
			// between them; otherwise shrink-to-fit, since IsAbsolute makes ResolveWidth shrink.
			if (ComputedStyle.IsDefinite(s.Get(Symbol.Symbol_width)))
			{
				ResolveWidth(b, cb_w, shrink_avail);
			}
			else
			{
				if (ld && rd)
				{
					b.width = JMath.Max(0f, shrink_avail - b.margin.Horizontal() - h_edges);
				}
				else
				{
					ResolveWidth(b, cb_w, shrink_avail);
				}
			}
			float raw_w = b.width + h_edges;
			float margin_left;
			bool cb_rtl = cb_node != null && cb_node.style != null && cb_node.style.Is_(Symbol.Symbol_direction
				, Symbol.Symbol_rtl);
			if (ld && !(rd && cb_rtl))
			{
				margin_left = cb_x + left + b.margin.left;
			}
			else
			{
				if (rd)
				{
					margin_left = cb_x + cb_w - right - raw_w - b.margin.right;
				}
				else
				{
					if (!in_grid_area && GridParentOf(b) != null)
					{
						Box grid = GridParentOf(b);
						margin_left = grid.style.Is_(Symbol.Symbol_direction, Symbol.Symbol_rtl) ? grid.x + grid
							.width - raw_w - b.margin.right : grid.x + b.margin.left;
					}
					else
					{
						margin_left = !in_grid_area || cb_node != b.parent ? StaticX(b, cb_x) : b.gridArea
							.Length > 4 && b.gridArea[4] > 0 ? cb_x + cb_w - raw_w - b.margin.right : cb_x +
							 b.margin.left;
					}
				}
			}
			b.x = margin_left + b.border.left + b.padding.left;
			float v_edges = b.padding.Vertical() + b.border.Vertical();
			float margin_top;
			if (td)
			{
				margin_top = cb_y + top_ + b.margin.top;
			}
			else
			{
				if (bd)
				{
					// Moved to the bottom edge once the height is known.
					margin_top = 0f;
				}
				else
				{
					margin_top = in_grid_area && cb_node == b.parent ? cb_y + b.margin.top : StaticY(
						b, cb_y);
				}
			}
			b.y = margin_top + b.border.top + b.padding.top;
			// With both top and bottom set and an auto height, the height fills the
			// space between the insets.
			b.definiteHeightOverride = td && bd && !ComputedStyle.IsDefinite(s.Get(Symbol.Symbol_height
				)) ? JMath.Max(0f, cb_h - top_ - bottom_ - b.margin.Vertical() - v_edges) : -1f;
			float content_height = LayoutContents(b, null, cb_h);
			// Same fill rule as the override above, so the used height ignores the content height.
			if (td && bd && !ComputedStyle.IsDefinite(s.Get(Symbol.Symbol_height)))
			{
				b.height = JMath.Max(0f, cb_h - top_ - bottom_ - b.margin.Vertical() - v_edges);
			}
			else
			{
				ApplyHeight(b, content_height, cb_h);
			}
			if (!td && bd)
			{
				// Moves the box so its margin bottom sits bottom_ above the containing block's
				// bottom. Example: cb_y 0, cb_h 500, bottom 10, height 100 and no edges put the
				// margin top at 390.
				float d = cb_y + cb_h - bottom_ - (b.height + v_edges) - b.margin.bottom + b.border
					.top + b.padding.top - b.y;
				b.Translate(0f, d);
			}
		}

		/// <summary>Static horizontal position of an absolutely-positioned box.</summary>
		private float StaticX(Box b, float cb_x)
		{
			Box p = b.parent;
			// The recorded inline static position if any, otherwise the parent's content x,
			// otherwise cb_x, plus the left margin.
			return (b.hasInlineStaticPosition ? b.inlineStaticX : p != null ? p.x : cb_x) + b
				.margin.left;
		}

		/// <summary>Static vertical position of an absolutely-positioned box.</summary>
		private float StaticY(Box b, float cb_y)
		{
			Box p = b.parent;
			// Vertical counterpart of StaticX, using the top margin.
			return (b.hasInlineStaticPosition ? b.inlineStaticY : p != null ? p.y : cb_y) + b
				.margin.top;
		}

		/// <summary>The viewport is the containing block when the viewport size is
		/// set and the ancestor found is a root box that is not itself positioned.</summary>
		private static bool ForceViewportCb(Box cb_node, float viewport_extent)
		{
			// A positioned root stays the containing block; so does any root when the viewport
			// extent is 0 or less.
			return viewport_extent > 0f && cb_node is BlockBox && ((BlockBox)cb_node).rootBox && (cb_node
				.style == null || !cb_node.style.IsPositioned());
		}

		/// <returns> true when the style makes the box a containing block for fixed
		/// descendants (transform, perspective, filter, will-change: transform,
		/// or paint/layout containment). </returns>
		/// <param name="s"> style, may be null. </param>
		public static bool ContainsFixed(ComputedStyle s)
		{
			if (s == null)
			{
				return false;
			}
			// These properties count unless they are none or initial.
			foreach (string prop in new string[] { Symbol.Symbol_transform, Symbol.Symbol_perspective, Symbol.Symbol_filter })
			{
				CssValue v = s.Get(prop);
				if (v != null && !v.IsKeyword(Symbol.Symbol_none) && !v.IsKeyword(Symbol.Symbol_initial
					))
				{
					return true;
				}
			}
			CssValue will_change = s.Get(Symbol.Symbol_will_change);
			// Any will-change text mentioning transform counts.
			if (will_change != null && JString.Contains(JString.ValueOf(will_change), Symbol.Symbol_transform
				))
			{
				return true;
			}
			CssValue contain = s.Get(Symbol.Symbol_contain);
			// contain counts when its text mentions paint, layout, strict or content.
			string c = contain != null ? JString.ValueOf(contain) : Symbol.Symbol_empty;
			return JString.Contains(c, Symbol.Symbol_paint) || JString.Contains(c, Symbol.Symbol_layout
				) || JString.Contains(c, Symbol.Symbol_strict) || JString.Contains(c, Symbol.Symbol_content
				);
		}

		private Box FixedCbAncestor(Box box)
		{
			// Style alone decides; a null result sends the caller to the viewport.
			for (Box p = box.parent; p != null; p = p.parent)
			{
				if (ContainsFixed(p.style))
				{
					return p;
				}
			}
			return null;
		}

		private Box AbsoluteCbAncestor(Box box)
		{
			for (Box p = box.parent; p != null; p = p.parent)
			{
				// Styleless ancestors are skipped.
				if (p.style != null)
				{
					if (p.style.IsPositioned() || ContainsFixed(p.style) || p is BlockBox && ((BlockBox
						)p).rootBox)
					{
						return p;
					}
				}
			}
			return null;
		}

		/// <summary>Shift relatively positioned boxes (not inlines) by their offsets.</summary>
		private void ApplyRelativeOffsets(Box box)
		{
			RallaLix.Java.Util.List<Box> kids = box.GetChildren();
			// Children are shifted first, then this box.
			for (int i = 0; i < kids.Size(); i++)
			{
				ApplyRelativeOffsets(kids.Get(i));
			}
			if (box.style == null || !box.style.Is_(Symbol.Symbol_position, Symbol.Symbol_relative
				))
			{
				return;
			}
			// Inline boxes are not shifted here.
			if (box is InlineBox)
			{
				return;
			}
			// Offsets resolve against the parent's size; the root uses its own size.
			Box cb = box.parent == null ? box : box.parent;
			float dx = RelativeDx(box.style, cb.width);
			float dy = RelativeDy(box.style, cb.height);
			if (dx != 0f || dy != 0f)
			{
				// The offsets accumulate in relOffsetX and relOffsetY, besides moving the box.
				box.relOffsetX += dx;
				box.relOffsetY += dy;
				box.Translate(dx, dy);
			}
		}

		/// <returns> the horizontal offset of a relatively positioned box (left wins
		/// over right). </returns>
		public static float RelativeDx(ComputedStyle s, float cbWidth)
		{
			// left wins over right; a right offset is negated.
			if (ComputedStyle.IsDefinite(s.Get(Symbol.Symbol_left)))
			{
				return ResolveOffset(s.Get(Symbol.Symbol_left), cbWidth, s);
			}
			if (ComputedStyle.IsDefinite(s.Get(Symbol.Symbol_right)))
			{
				return -ResolveOffset(s.Get(Symbol.Symbol_right), cbWidth, s);
			}
			return 0f;
		}

		/// <returns> the vertical offset of a relatively positioned box (top wins
		/// over bottom). </returns>
		public static float RelativeDy(ComputedStyle s, float cbHeight)
		{
			if (ComputedStyle.IsDefinite(s.Get(Symbol.Symbol_top)))
			{
				return ResolveOffset(s.Get(Symbol.Symbol_top), cbHeight, s);
			}
			if (ComputedStyle.IsDefinite(s.Get(Symbol.Symbol_bottom)))
			{
				return -ResolveOffset(s.Get(Symbol.Symbol_bottom), cbHeight, s);
			}
			return 0f;
		}

		private static float ResolveOffset(CssValue v, float reference, ComputedStyle s)
		{
			if (v is CssValue.Length)
			{
				CssValue.Length len = (CssValue.Length)v;
				// em and rem lengths are multiplied by the font size or the root font size;
				// anything else resolves against the reference.
				if (len.unit == Unit.EM)
				{
					return len.value * s.GetFontSize();
				}
				if (len.unit == Unit.REM)
				{
					return len.value * s.GetRootFontSize();
				}
			}
			return ComputedStyle.Resolve(v, reference, 0f);
		}
	}
}
