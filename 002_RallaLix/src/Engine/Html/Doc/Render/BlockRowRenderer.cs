using System;
using RallaLix.Engine;
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Doc.Css;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render;
using RallaLix.Engine.Html.Doc.Render.To;
using static RallaLix.Engine.Html.Doc.Render.To.Context;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Doc.Render;


/// <summary>
/// A row holding at most one block item; adding a second replaces the stored item while its width
/// still accumulates.
/// </summary>
public class BlockRowRenderer : RowRenderer
{
	public InlineItem item = null;

	public BlockRowRenderer(BoxRenderer parent, LayoutRect rect, bool noStretch, int clearFloats) : base(parent, rect, noStretch, clearFloats)
	{
	}

	public override RStatus AddItem(Renderer renderer, Context context)
	{
		if (renderer is InlineItem item)
		{
			float rowWidth = item.GetOuterWidth();
			int rowHeight = item.GetOuterHeight();
			int baselinePosition = item.GetBaseline(context);
			float depth = this.height - baseline;
			float depth2 = rowHeight - baselinePosition;
			// Grow the row only when the item sits lower on the baseline, is taller, or hangs
			// further below it. Example: baseline 10, height 14, item baseline 12, height 20 gives
			// baseline 12, depth 8, height 20.
			if (baselinePosition > baseline || rowHeight > height || depth2 > depth)
			{
				baseline = JMath.Max(baseline, baselinePosition);
				if (depth > depth2)
				{
					height = baseline + JavaCast.ToInt(depth);
				}
				else
				{
					height = baseline + JavaCast.ToInt(depth2);
				}
			}
			// The item is placed after the content already in the row, before the width below
			// grows.
			item.SetX(contentWidth);
			// A right-to-left item wider than the remaining space shifts the row left by the
			// overflow, so the item's right edge stays in place.
			if (((BoxRenderer)renderer).IsRTL() && rowWidth > availableSpace)
			{
				pos.SetX(pos.X() - (rowWidth - availableSpace));
			}
			// Can go negative when the item overflows; the shift above uses the value from before
			// this subtraction.
			availableSpace = JavaCast.ToInt(availableSpace - rowWidth);
			contentWidth += rowWidth;
			// With no stretching, the recorded width is capped at the space given even when the
			// item is wider.
			if (noStretch && contentWidth > givenSpace)
			{
				contentWidth = givenSpace;
			}
			item.AssignToRow(this);
			this.item = item;
			return RStatus.OK;
		}
		// Other content renderers go through the positioned overload with offset 0; anything else
		// is accepted and ignored.
		if (renderer is ContentRenderer)
		{
			return AddItem(renderer, 0, context);
		}
		return RStatus.OK;
	}

	public override void GetDestinationRenderers(Map<string, Renderer> results)
	{
		if (item != null)
		{
			TestForDestinations(results, (Renderer)item);
			((Renderer)item).GetDestinationRenderers(results);
		}
	}

	/// <summary>Render</summary>
	public override RStatus Render()
	{
		RStatus ret = RStatus.OK;
		TargetRenderContext context;
		// Inside an iframe the parent's target context is used, and the item's document is
		// switched to it before rendering.
		if (GetParent() is IFrameRenderer)
		{
			context = (TargetRenderContext)GetParent().GetContext();
			if (item != null)
			{
				((Renderer)item).element.GetDocument().SetContext(context);
			}
		}
		else
		{
			context = (TargetRenderContext)GetContext();
		}
		context.EnterContainer(pos.Location());
		context.SetNewContainerWidth(contentWidth);
		if (item != null)
		{
			CSSValue destination = ((Renderer)item).element.Style().GetAttribute(CssConstants.ID);
			if (destination != null)
			{
				float absoluteY = context.GetOffsetOnPage().Y();
				// A named destination is recorded only when the row starts on the current page;
				// the top padding is subtracted from its position.
				if (absoluteY >= 0f && absoluteY < context.GetPageHeight())
				{
					context.AddDestination(absoluteY - PaddingTop(), destination.ToString());
				}
			}
			ret = ((Renderer)item).Render();
		}
		// Must mirror EnterContainer and SetNewContainerWidth above, or later rows render at wrong
		// offsets.
		context.ResetNewContainerWidth();
		context.ExitContainer();
		return ret;
	}

	public override float GetFirstItemPos()
	{
		return 0;
	}

	/// <returns>boolean</returns>
	public override bool DoesNotPrintToPage()
	{
		bool ret = true;
		TargetRenderContext context = (TargetRenderContext)GetContext();
		context.EnterContainer(pos.Location());
		if (item != null)
		{
			ret = ((Renderer)item).DoesNotPrintToPage();
		}
		context.ExitContainer();
		return ret;
	}

	/// <summary>Fix alignment when a page break needs to be inserted</summary>
	public override int AlignContentToPageBreaks(PageBreakRef pbreak)
	{
		TargetRenderContext context = (TargetRenderContext)GetContext();
		context.EnterContainer(pos.Location());
		int newBreakCount = context.PageBreaksCount();
		if (item != null)
		{
			// The item's bottom is measured before and after alignment, and the row height grows
			// by the difference.
			int originalHeight = JavaCast.ToInt(((BoxRenderer)item).offset.Y()) + ((BoxRenderer)item).GetOuterHeight();
			if (item is PageBreakRenderer)
			{
				// An explicit page break renderer moves the whole row down to the break offset
				// instead of aligning its content.
				float containerAbsoluteOffset = context.GetAbsYOffset();
				int locOffset = pbreak.GetOffset() - JavaCast.ToInt(containerAbsoluteOffset);
				pos.ShiftY(locOffset);
				newBreakCount = context.PageBreaksCount();
				if (locOffset != 0)
				{
					// Page offsets are recomputed only when the row actually moved.
					context.ForcePageOffsetRecalc();
				}
			}
			else
			{
				newBreakCount = ((BoxRenderer)item).AlignContentToPageBreaks(pbreak);
			}
			int newHeight = JavaCast.ToInt(((BoxRenderer)item).offset.Y()) + ((BoxRenderer)item).GetOuterHeight();
			height += newHeight - originalHeight;
		}
		context.ExitContainer();
		return newBreakCount;
	}

	/// <summary>Scan the content looking for potential automatic page breaks.</summary>
	/// <param name="pbreaks">Where new points may be added</param>
	/// <param name="top">The upper bound of the area to scan</param>
	/// <param name="pheight">The height of the area to scan, minimum content height.</param>
	/// <returns>RStatus</returns>
	public override RStatus FindAutoPageBreaks(List<PageBreakRef> pbreaks, int top, int pheight)
	{
		RStatus ret = RStatus.OK;
		if (item == null)
		{
			return ret;
		}
		if (GetContext() is TargetRenderContext)
		{
			/* If within the cylinder, is it the first such overlap, or
			the last */
			TargetRenderContext context = (TargetRenderContext)GetContext();
			context.EnterContainer(pos.Location());
			float containerAbsoluteOffset = context.GetAbsYOffset();
			/* Is this renderer uninteresting - outside the cylinder somehow
			*/
			if (containerAbsoluteOffset + GetHeight() <= top || containerAbsoluteOffset > top + pheight)
			{
				context.ExitContainer();
				return ret;
			}
			/* Decide if this renderer will be allowed to be treated as
			page-breakable, given that the caller says this renderer needs
			that treatment.
			The decision is fairly complicated. In some cases we'll need to
			locate an ancestor and ask it to try.
			Effectively, when we're more than a page-worth of height, we
			need to try to delegate.
			When all else fails, we set avoidPageBreakRelaxed to true
			and carry on regardless. */
			bool relaxAvoidPageBreaks = false;
			if (((BoxRenderer)item).IsAvoidPageBreak())
			{
				RowRenderer newTarget = this;
				// An avoid-break item that runs past the scan area but is shorter than one page is
				// moved whole to the next page, possibly from an earlier row that avoids a break
				// between them.
				if (containerAbsoluteOffset + GetHeight() > top + pheight && GetHeight() < context.GetPageHeight())
				{
					//delegate
					newTarget = DelegateAvoidPageBreaks(containerAbsoluteOffset, top);
					// Null from the delegate means no row can take the break, so the item's avoid
					// rule is relaxed and it is scanned for breaks inside.
					relaxAvoidPageBreaks = newTarget == null;
				}
				// Returns here whether or not the break was new, so the item is never scanned for
				// inner breaks in this case.
				if (!relaxAvoidPageBreaks && containerAbsoluteOffset + GetHeight() > top + pheight && GetHeight() < context.GetPageHeight())
				{
					//try and add a page break ...
					PageBreakRef p = newTarget.CreateAssignedPageBreak(true, 0);
					if (!context.AlreadyHasPagebreak(p))
					{
						pbreaks.Add(p);
						ret = new RStatus(1, context);
					}
					//always add a page break or give up
					context.ExitContainer();
					return ret;
				}
			}
			((BoxRenderer)item).avoidPageBreakRelaxed = relaxAvoidPageBreaks;
			ret = ((Renderer)item).FindAutoPageBreaks(pbreaks, top, pheight);
			((BoxRenderer)item).avoidPageBreakRelaxed = false;
			context.ExitContainer();
		}
		return ret;
	}

	private RowRenderer DelegateAvoidPageBreaks(float totalAbsoluteOffset, int top)
	{
		if (!(GetParent() is BlockRenderer) || ((BlockRenderer)GetParent()).rows == null)
		{
			return this;
		}
		List<RowRenderer> others = ((BlockRenderer)GetParent()).rows;
		int bottomIndex = others.IndexOf(this);
		RowRenderer topRow = this;
		float topAbsoluteOffset = totalAbsoluteOffset;
		// Walks upward through sibling rows joined by page-break-before or page-break-after avoid,
		// skipping blank rows, to find the highest row a break can go above.
		while (bottomIndex > 0)
		{
			RowRenderer aboveBottomRow = others.Get(--bottomIndex);
			float aboveTopAbsoluteOffset = topAbsoluteOffset - (topRow.pos.Y() - aboveBottomRow.pos.Y());
			if (aboveBottomRow is BlockRowRenderer aboveBlockRow && aboveBlockRow.item is BoxRenderer aboveBox)
			{
				BoxRenderer topBox = topRow is BlockRowRenderer topBlockRow && topBlockRow.item is BoxRenderer topItem ? topItem : null;
				bool aboveAvoidsAfter = aboveBox.GetElement() != null && aboveBox.GetElement().PageBreakAfterObj() == CSSName.AVOID;
				bool topAvoidsBefore = topBox != null && topBox.GetElement() != null && topBox.GetElement().PageBreakBeforeObj() == CSSName.AVOID;
				// The chain stops at a row with no avoid rule on either side, a floating box, or a
				// row that ends above the scan area.
				if (!(aboveAvoidsAfter || topAvoidsBefore) || aboveBox.IsFloating() || aboveTopAbsoluteOffset + aboveBottomRow.GetHeight() <= top)
				{
					break;
				}
				// A linked row starting at or above the scan top leaves no place for a break, so
				// null is returned.
				if (aboveTopAbsoluteOffset <= top)
				{
					//again - this cannot work for some reason.
					return null;
				}
				topRow = aboveBottomRow;
				topAbsoluteOffset = aboveTopAbsoluteOffset;
			}
			else if (!aboveBottomRow.IsBlank())
			{
				break;
			}
		}
		return topRow;
	}

	/// <returns>Context</returns>
	public override Context GetContext()
	{
		if (item != null)
		{
			return ((Renderer)item).GetContext();
		}
		else if (GetParent() != null)
		{
			return GetParent().GetContext();
		}
		return null;
	}

	/// <summary>UpdateHeights</summary>
	public override bool UpdateHeights(int h)
	{
		bool ret = true;
		if (item != null)
		{
			ret &= ((Renderer)item).UpdateHeights(h);
		}
		return ret;
	}

	/// <returns>Renderer</returns>
	public override BoxRenderer GetItem()
	{
		return (BoxRenderer)item;
	}

	/// <returns>boolean</returns>
	public override bool IsBlank()
	{
		// A row that clears floats is never blank, even with no item.
		if (clearFloats)
		{
			return false;
		}
		if (item == null)
		{
			return true;
		}
		if (((Renderer)item).element.GetDisplayType() == CSSName.NONE)
		{
			return true;
		}
		return false;
	}

	public override bool IsLinebreak(RowRenderer prevRow)
	{
		return false;
	}

	public override StringBuilder Dump(int mode, int indent)
	{
		StringBuilder dumper = new StringBuilder(GetIndent(indent).ToString());
		dumper.Append("block row: x = ").Append(JavaCast.ToInt(pos.X()))
			.Append(", y = ")
			.Append(JavaCast.ToInt(pos.Y()))
			.Append("\n");
		if (item != null)
		{
			dumper.Append(item.Dump(mode, indent + 1));
		}
		return dumper;
	}

	/// <returns>float</returns>
	public override float GetBottomMarginOfBlock(float base_)
	{
		if (item == null)
		{
			return -1f;
		}
		return ((BoxRenderer)item).MarginBottom();
	}

	/// <returns>float</returns>
	public override float GetTextBaseline(Context context)
	{
		if (item != null)
		{
			if (item is TableRenderer)
			{
				return item.GetBaseline(context);
			}
			return ((BoxRenderer)item).GetTextBaseline(context);
		}
		return baseline;
	}

	/// <returns>boolean</returns>
	public override bool NoContent()
	{
		if (item == null)
		{
			return true;
		}
		BoxRenderer box = (BoxRenderer)item;
		// Horizontal rules and page breaks count as content even with no children.
		if (box.GetChildrenNumber() == 0 && !(box is HrRenderer) && !(box is PageBreakRenderer))
		{
			return true;
		}
		return false;
	}

	/// <returns>float</returns>
	public override float ComputePercentualBase()
	{
		if (item == null)
		{
			return 0;
		}
		if (item is BoxRenderer && ((BoxRenderer)item).HasCyclicPercentWidth())
		{
			return JMath.Max(contentWidth, ((BoxRenderer)item).cyclicPercentBase);
		}
		Length length = ((Renderer)item).GetWidthObj();
		if (length.IsPercent())
		{
			// The stored width is left as is; only the returned value is divided by the
			// percentage.
			float percent = length.ComputeValue(1f, element);
			return contentWidth / percent;
		}
		return contentWidth;
	}

	/// <summary>Checks if item is not null</summary>
	public override bool ContainsOnlyBlock()
	{
		return item != null;
	}

	/// <summary>Checks if item is a page break</summary>
	public virtual bool IsPageBreak()
	{
		if(item != null && item is PageBreakRenderer)
		{
			return true;
		}
		return false;
	}

	/// <summary>Checks if item is null</summary>
	public override bool IsEmpty()
	{
		return item == null;
	}

	public override void SuppressTrailingShy()
	{
	}

	/// <summary>Looks for Absolutely positioned boxes in this row.</summary>
	public override bool HasAbs()
	{
		return item != null && item is BlockRenderer && ((BlockRenderer)item).abs != null;
	}
}
