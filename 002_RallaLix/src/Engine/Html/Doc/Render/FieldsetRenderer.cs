using RallaLix.Java.Lang;
using RallaLix.Engine.Html.Doc.Css;
using RallaLix.Java.Util;
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Parser;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Util;

namespace RallaLix.Engine.Html.Doc.Render
{
	/// <summary>Implements the XHTML FIELDSET element</summary>
	public sealed class FieldsetRenderer : BlockRenderer
	{
		/// <summary>The space between the legend and the line</summary>
		public const int LEGEND_MARGIN = 5;

		private BoxRenderer legendBox;

		public int extraPaddingTop;

		public int extraMarginTop;

		public FieldsetRenderer(Element element)
			: base(element)
		{
		}

		/// <summary>we want to identify the legend, if there is any</summary>
		public override Renderer AddChild(Renderer renderer)
		{
			// ignore anonymous nodes
			if (renderer == null || renderer.element == null || renderer.element.GetDisplayType() == CSSName.NONE)
			{
				return null;
			}
			// remember the legend, but otherwise treat it as a normal child
			if (renderer.element.GetTag() == HtmlConstants.LEGEND)
			{
				renderer.SetParent(this);
				legendBox = (BoxRenderer)renderer;
				return renderer;
			}
			return base.AddChild(renderer);
		}

		public override RStatus Layout(Renderer.ReflowPhase? phase)
		{
			Context context = GetContext();
			float containerWidth = context.GetContainerWidth();
			float legendWidth = 0;
			// Layout the legend first so we can get a column width
			if (legendBox != null)
			{
				offset = new LayoutPoint(HorizontalOffset(), VerticalOffset());
				// The legend gets the container width minus the fieldset's horizontal extent and
				// 10 more units, so it fits inside the border with some room on the sides.
				int leftExtra = 10 + HorizontalExtent();
				context.SetNewContainerWidth(context.GetContainerWidth() - leftExtra);
				context.EnterContainer(offset);
				RStatus rs = legendBox.Layout(phase);
				context.ExitContainer();
				context.ResetNewContainerWidth();
				// A legend that needs more width asks for a relayout, unless the container cannot
				// stretch.
				if (rs != RStatus.OK && !context.cannotStretch)
				{
					return rs;
				}
				int legendHeight = legendBox.GetOuterHeight();
				legendWidth = legendBox.GetOuterWidth() + LEGEND_MARGIN * 2;
				// The top margin and padding each grow by about half the legend height so the
				// legend straddles the border line. Example: legend 20 high and border 2 add 9 to
				// the margin and 9 to the padding, using integer division.
				ExpandMarginTop(legendHeight / 2 - BorderTop() / 2, containerWidth);
				ExpandPaddingTop(legendHeight / 2 - (BorderTop() + 1) / 2, containerWidth);
			}
			// Layout the rest of the block
			RStatus status = base.Layout(phase);
			// Make room for the legend
			contentWidth = JMath.Max(contentWidth, legendWidth);
			return status;
		}

		public override RStatus Render()
		{
			TargetRenderContext context = (TargetRenderContext)GetContext();
			RStatus ret = base.Render();
			// Draw the legend last for easier borders
			if (legendBox != null)
			{
				int legendHeight = legendBox.GetOuterHeight();
				float opacity = element.Style().GetFloatAttributeValue(CssConstants.OPACITY, 1f);
				if (opacity < 1)
				{
					context.SetOpacity(opacity);
				}
				context.EnterContainer(offset);
				bool hasTransform = ApplyTransform(context);
				// Lifts the legend by the padding and half the border and half its own height so
				// it is centered on the top border line.
				LayoutPoint markOffsetPoint = new LayoutPoint(x + LEGEND_MARGIN, row == null ? 0 : row.baseline - GetBaseline
					(context) - PaddingTop() - BorderTop() / 2 - legendHeight / 2);
				context.EnterContainer(markOffsetPoint);
				ret = legendBox.Render();
				if (hasTransform)
				{
					ResetTransform(context);
				}
				if (opacity < 1)
				{
					context.ResetOpacity();
				}
				context.ExitContainer();
				context.ExitContainer();
			}
			return ret;
		}

		public override RStatus FindAutoPageBreaks(List<Context.PageBreakRef> pbreaks, int top, int pheight)
		{
			// Only applies after layout has produced rows and an offset.
			if (legendBox != null && rows != null && !rows.IsEmpty() && offset != null)
			{
				Context context = GetContext();
				context.EnterContainer(new LayoutPoint(x, GetOffsetInRow()));
				float absYOffset = context.GetAbsYOffset();
				// find the Y of the legend, which is defined by the first row
				context.ExitContainer();
				RowRenderer legRow = rows.Get(0);
				BoxRenderer item = legRow.GetItem();
				// we use the row height less some bottom extra pixels, otherwise the legend gets confused
				float rowheight = item != null ? item.GetOuterHeight() - item.MarginBottom() : legRow.pos.Height();
				float legY = absYOffset + offset.Y() + legRow.pos.Y() + rowheight;
				// if the legend moves us below the end of the page, push the set down to the next page.
				if (absYOffset > top && legY > top + pheight && GetOuterHeight() < context.GetPageHeight())
				{
					Context.PageBreakRef pagebreak = CreateAssignedPageBreak(true, GetExtraBottomOffset());
					// Adding a page break that is already recorded would repeat the same relayout
					// forever.
					if (!context.AlreadyHasPagebreak(pagebreak))
					{
						pbreaks.Add(pagebreak);
						return new RStatus(1, context);
					}
				}
			}
			return base.FindAutoPageBreaks(pbreaks, top, pheight);
		}

		public override int GetMinWidth(float base_)
		{
			return JMath.Round((float)JMath.Max(base.GetMinWidth(base_), legendBox == null ? 0 : legendBox.GetOuterMinWidth(base_
				) + LEGEND_MARGIN * 2));
		}

		// Inflate the line so it breaks around the legend
		protected internal override void DrawTopBorder(int[] xx, int[] yy, TargetRenderContext ctx, Color bc, string ls)
		{
			if (legendBox == null)
			{
				base.DrawTopBorder(xx, yy, ctx, bc, ls);
				return;
			}
			int lineStyle = GetLineStyle(ls);
			if (bc != null)
			{
				ctx.SetColor(bc);
			}
			// these are the starting and ending X values for the legend's containing box around the content
			int legendBoxWidth = JavaCast.ToInt(legendBox.GetOuterWidth());
			int legendMargin = LEGEND_MARGIN;
			// The gap starts a little past the left inner edge and is the legend width plus 4
			// units wide.
			int div1StartX = xx[1] + legendMargin - 2 + PaddingLeft();
			int div2EndX = div1StartX + legendBoxWidth + 4;
			int[] xPoints = new int[] { xx[0], div1StartX, div1StartX, xx[1] };
			int[] yPoints = new int[] { yy[0], yy[0], yy[1], yy[1] };
			// A one-unit-thick border is drawn as a line because a polygon that thin may not show.
			if (yy[0] + 1 == yy[1])
			{
				// special cases, draw as single wide line rather than polygon
				ctx.DrawLine(xPoints[0], yPoints[0], xPoints[2], yPoints[0]);
			}
			else
			{
				// Line style 0 is filled as a solid band; other styles are drawn as two outline
				// strokes.
				if (lineStyle == 0)
				{
					ctx.FillPolygon(xPoints, yPoints, 4);
				}
				else
				{
					ctx.DrawLine(xPoints[0], yPoints[0], xPoints[1], yPoints[1]);
					ctx.DrawLine(xPoints[2], yPoints[2], xPoints[3], yPoints[3]);
				}
			}
			xPoints[0] = div2EndX;
			xPoints[1] = xx[3];
			xPoints[2] = xx[2];
			xPoints[3] = div2EndX;
			if (yy[0] + 1 == yy[1])
			{
				// special cases, draw as single wide line rather than polygon
				ctx.DrawLine(xPoints[0], yPoints[0], xPoints[2], yPoints[0]);
			}
			else
			{
				if (lineStyle == 0)
				{
					ctx.FillPolygon(xPoints, yPoints, 4);
				}
				else
				{
					ctx.DrawLine(xPoints[0], yPoints[0], xPoints[1], yPoints[1]);
					ctx.DrawLine(xPoints[2], yPoints[2], xPoints[3], yPoints[3]);
				}
			}
		}

		/// <summary>
		/// Calls keep the largest value, so relayouts do not add the extra space more than once.
		/// </summary>
		public void ExpandPaddingTop(int value, float base_)
		{
			extraPaddingTop = JMath.Max(extraPaddingTop, value);
		}

		protected internal override int PaddingTop()
		{
			return base.PaddingTop() + extraPaddingTop;
		}

		public void ExpandMarginTop(int value, float base_)
		{
			extraMarginTop = JMath.Max(extraMarginTop, value);
		}

		protected internal override int MarginTop()
		{
			return base.MarginTop() + extraMarginTop;
		}
	}
}
