/*
 * Stores a block-level box's layout results: line boxes, list marker, legend, table span and index
 * data, border segments, multicolumn rules and vertical glyphs. EstablishesBlockFormattingContext
 * decides whether the box starts its own formatting context by checking, in turn, its flags, its
 * kind, its parent's kind, its multicolumn status and its style keywords. OnTranslate shifts every
 * stored coordinate by the same offset, so the stored geometry moves with the box.
 */
using System;
using RallaLix.Awt;
using RallaLix.Java.Util;
using RallaLix.Java.Lang;
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Engine.Html.Engine.Css;

namespace RallaLix.Engine.Html.Engine.Layout
{
	public class BlockBox : Box
	{
		public enum Kind
		{
			BLOCK,
			FLEX,
			GRID,
			TABLE,
			TABLE_ROW_GROUP,
			TABLE_ROW,
			TABLE_CELL,
			TABLE_CAPTION,
			TABLE_COLUMN_GROUP,
			TABLE_COLUMN,
			LIST_ITEM
		}

		/// <summary>
		/// Kind is nullable, and the checks below compare by equality, so a null kind matches none
		/// of the kinds.
		/// </summary>
		public Kind? kind = Kind.BLOCK;
		public bool rootBox;
		public bool? singleColumn;
		public bool inlineChildren;
		public readonly List<LineBox> lines = new ArrayList<LineBox>(0);
		public bool atomicInline;
		public Box marker;
		public bool markerForcedInside;
		public BlockBox legend;
		public float legendReserve;
		public float baseline = -1;
		public int colSpan = 1;
		public int rowSpan = 1;
		public int columnIndex;
		public int rowIndex;
		public List<BorderSegment> bottomBorderSegments;
		public List<BorderSegment> rightBorderSegments;
		public bool inMulticolPass;
		public bool columnSet;
		public bool spannerContainer;
		public float[] columnFragmentBreaks;
		public List<Rectangle2D.Float> columnRules;
		public Color columnRuleColor;
		public string columnRuleStyle;
		public List<VerticalGlyph> verticalGlyphs;
		public float definiteHeightOverride = -1f;
		public float verticalWrapLimit = -1f;
		public float firstLineHeight = -1f;
		public object gridGeometry;
		public float scrollHeight;

		public virtual bool IsMulticolContainer()
		{
			return MultiColumnLayout.IsMulticol(this);
		}

		/// <summary>
		/// Returns the element if there is one. An anonymous column-set box instead returns the
		/// pair (parent element, index among the parent's children), so a set at index 2 under E
		/// gives [E, 2]. Any other box returns null.
		/// </summary>
		public virtual object MulticolKey()
		{
			if (element != null)
			{
				return element;
			}
			if (columnSet && parent != null && parent.element != null)
			{
				return Arrays.AsList<object>(parent.element, JInteger.ValueOf(parent.children.IndexOf(this)));
			}
			return null;
		}

		public BlockBox(ComputedStyle style, Element element) : base(style, element)
		{
		}

		public override bool IsBlockLevel()
		{
			// Atomic inline boxes are inline-level, so block-level is simply the inverse of that
			// flag.
			return !atomicInline;
		}

		public override bool IsAtomicInline()
		{
			return atomicInline;
		}

		public virtual bool EstablishesBlockFormattingContext()
		{
			// A null style returns here, which also keeps the style lookups further down from
			// running on null.
			if (style == null || rootBox)
			{
				return true;
			}
			if (IsFloating() || IsAbsolute() || atomicInline)
			{
				return true;
			}
			Kind? k = kind;
			if (k == Kind.TABLE_CELL || k == Kind.FLEX || k == Kind.GRID || k == Kind.TABLE || k == Kind.TABLE_CAPTION)
			{
				return true;
			}
			// A direct child of a flex or grid container establishes a context whatever its own
			// kind.
			if (parent is BlockBox pb)
			{
				if (pb.kind == Kind.FLEX || pb.kind == Kind.GRID)
				{
					return true;
				}
			}
			if (MultiColumnLayout.IsMulticol(this))
			{
				return true;
			}
			// Each of these two keywords forces a new context when it is non-empty and differs
			// from the same reference keyword.
			string ls = style.Keyword(baa.bgq.aaQ());
			string bs = style.Keyword(baa.bgq.aaR());
			if (!JString.Equals(ls, baa.bgq.aaq()) && !JString.IsEmpty(ls))
			{
				return true;
			}
			if (!JString.Equals(bs, baa.bgq.aaq()) && !JString.IsEmpty(bs))
			{
				return true;
			}
			if (style.Is_(baa.bgq.jb(), baa.bgq.alr()))
			{
				return true;
			}
			return false;
		}

		public virtual bool IsFlexContainer()
		{
			return kind == Kind.FLEX;
		}

		public virtual bool IsGridContainer()
		{
			return kind == Kind.GRID;
		}

		public virtual bool IsTable()
		{
			return kind == Kind.TABLE;
		}

		protected internal override void OnTranslate(float dx, float dy)
		{
			// Line boxes and their fragments keep their own coordinates, so each one must be
			// shifted along with the box.
			for (int i = 0; i < lines.Size(); i++)
			{
				LineBox line = lines.Get(i);
				line.x += dx;
				line.y += dy;
				for (int j = 0; j < line.fragments.Size(); j++)
				{
					InlineFragment f = line.fragments.Get(j);
					f.x += dx;
					f.y += dy;
				}
			}
			// The marker and legend are boxes, so they move through Translate rather than by
			// direct field updates.
			if (marker != null) marker.Translate(dx, dy);
			if (legend != null) legend.Translate(dx, dy);
			if (verticalGlyphs != null)
			{
				for (int i = 0; i < verticalGlyphs.Size(); i++)
				{
					VerticalGlyph g = verticalGlyphs.Get(i);
					g.x += dx;
					g.y += dy;
				}
			}
			TranslateSegments(bottomBorderSegments, dx, dy);
			TranslateSegments(rightBorderSegments, dx, dy);
			if (columnRules != null)
			{
				foreach (Rectangle2D.Float r in columnRules)
				{
					r.x += dx;
					r.y += dy;
				}
			}
		}

		/// <summary>
		/// A null list means there are no segments and nothing to shift. Only each segment's rect
		/// moves.
		/// </summary>
		private static void TranslateSegments(List<BorderSegment> segList, float dx, float dy)
		{
			if (segList == null)
			{
				return;
			}
			for (int j = 0; j < segList.Size(); j++)
			{
				segList.Get(j).rect.x += dx;
				segList.Get(j).rect.y += dy;
			}
		}
	}
}
