/*
 * Sizes and draws an element whose content comes from its attached handler rather than from child
 * renderers. Layout starts from the handler's preferred size and applies the CSS width, min-width,
 * max-width, height, max-height and min-height constraints. If the result needs more room than the
 * container has and the context can stretch, Layout returns early with an RStatus holding that
 * width; otherwise it stores contentWidth, height and outerWidth and writes the CSS-constrained
 * dimensions back to the handler. Render reuses those sizes, the x set by SetX and the row set by
 * AssignToRow, so Layout has to run first.
 */
using RallaLix.Java.Lang;
using RallaLix.Engine.Html.Doc.Css;
using RallaLix.Java.Util;
using RallaLix.Engine;
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Parser;
using RallaLix.Engine.Html.Doc;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Cache.Img;
using RallaLix.Java.Net;
using RallaLix.Java.Io;

namespace RallaLix.Engine.Html.Doc.Render
{
	/// <summary>Renderer for natively embedded objects</summary>
	public sealed class EmbeddedRenderer : BoxRenderer, InlineItem
	{
		/// <summary>
		/// Horizontal position inside the row, set by SetX and added to the offset in Render and
		/// Dump.
		/// </summary>
		private float x;

		/// <summary>
		/// Lazily assigned by GetID; -1 means no ID has been taken from the context yet.
		/// </summary>
		protected internal int id;

		public EmbeddedRenderer(Element element)
			: base(element)
		{
			id = -1;
		}

		public override int GetOuterMinWidth(float base_)
		{
			return GetMinWidth(base_) + HorizontalExtent();
		}

		/// <summary>
		/// A fixed min-width overrides a fixed width, and a floating element also counts a percent
		/// width resolved against base_. The result never drops below the handler's preferred
		/// width. Example: handler 100, width 80px, min-width 120px gives 120.
		/// </summary>
		public override int GetMinWidth(float base_)
		{
			int width = 0;
			int prefWidth = ((EmbeddedElement)element).GetHandler().GetWidth(JavaCast.ToInt(base_));
			Length length = GetWidthObj();
			if (!length.IsAuto() && !length.IsPercentOrCalculated())
			{
				// Resolved against availableWidth from the last Layout, not against base_.
				width = length.ComputeIntValue((float)availableWidth, element);
			}
			length = GetMinWidthObj();
			if (!length.IsAuto() && !length.IsPercentOrCalculated())
			{
				width = length.ComputeIntValue(base_, element);
			}
			if (IsFloating())
			{
				length = GetWidthObj();
				if (!length.IsAuto())
				{
					width = JMath.Max(width, length.ComputeIntValue(base_, element));
				}
			}
			return JMath.Max(prefWidth, width);
		}

		/// <summary>
		/// The stretchX and stretchY flags stay true only while no positive CSS size constrains
		/// that axis. They decide which dimensions are copied back to the handler.
		/// </summary>
		public override RStatus Layout(Renderer.ReflowPhase? phase)
		{
			Context context = GetContext();
			availableWidth = JavaCast.ToInt(context.GetContainerWidth());
			offset = new LayoutPoint(HorizontalOffset(), VerticalOffset());
			int horizontalPadding = HorizontalExtent();
			float prefWidth = ((EmbeddedElement)element).GetHandler().GetWidth(availableWidth);
			float prefHeight = ((EmbeddedElement)element).GetHandler().GetHeight(availableWidth);
			bool stretchX = true;
			bool stretchY = true;
			contentWidth = ((EmbeddedElement)element).GetHandler().GetWidth(availableWidth);
			float maxX = -1;
			Length length = GetWidthObj();
			float width;
			if (!length.IsAuto())
			{
				width = length.ComputeValue((float)availableWidth, element);
				// Example: CSS width 300 against a handler width of 250 with 10 of horizontal
				// extent returns RStatus(310) unless the context cannot stretch, in which case 300
				// is accepted.
				if (width > contentWidth)
				{
					if (context.cannotStretch)
					{
						prefWidth = width;
					}
					else
					{
						return new RStatus(width + horizontalPadding);
					}
				}
				else
				{
					if (width > 0)
					{
						prefWidth = width;
					}
				}
				if (width > 0)
				{
					stretchX = false;
				}
				if (IsFloating())
				{
					maxX = width;
				}
			}
			length = GetMaxWidthObj();
			if (!length.IsAuto())
			{
				maxX = length.ComputeValue((float)availableWidth, element);
				// Only a positive max-width caps the width; a zero or negative value leaves it
				// unchanged.
				if (maxX > 0 && prefWidth > maxX)
				{
					prefWidth = maxX;
				}
			}
			float minX = -1;
			length = GetMinWidthObj();
			if (!length.IsAuto())
			{
				minX = length.ComputeValue((float)availableWidth, element);
				if (minX > 0)
				{
					if (minX > contentWidth)
					{
						if (context.cannotStretch)
						{
							prefWidth = minX;
						}
						else
						{
							// A min-width beyond the handler width also triggers an early return
							// with the outer width needed.
							return new RStatus(minX + horizontalPadding);
						}
					}
					if (prefWidth < minX)
					{
						prefWidth = minX;
					}
					stretchX = false;
				}
			}
			float maxY = -1;
			length = GetHeightObj();
			// Percent heights are ignored here; other heights are resolved against availableWidth.
			if (!length.IsAuto() && !length.IsPercent())
			{
				float cssHeight = length.ComputeValue((float)availableWidth, element);
				if (cssHeight > 0)
				{
					prefHeight = cssHeight;
					stretchY = false;
				}
			}
			length = GetMaxHeightObj();
			if (!length.IsAuto())
			{
				maxY = length.ComputeValue((float)availableWidth, element);
				if (maxY > 0 && prefHeight > maxY)
				{
					prefHeight = maxY;
					stretchY = false;
				}
			}
			float minY = -1;
			length = GetMinHeightObj();
			if (!length.IsAuto())
			{
				minY = length.ComputeValue((float)availableWidth, element);
				if (minY > 0)
				{
					if (minY > prefHeight)
					{
						prefHeight = minY;
					}
					stretchY = false;
				}
			}
			contentWidth = prefWidth;
			height = JavaCast.ToInt(prefHeight);
			outerWidth = JavaCast.ToInt(contentWidth) + horizontalPadding;
			// The final outer width is checked again because min-width or the padding may have
			// pushed it past the container.
			if (outerWidth > availableWidth && !context.cannotStretch)
			{
				return new RStatus(outerWidth);
			}
			CheckForPageBreaks(context);
			CustomTag embeddedHandler = ((EmbeddedElement)element).GetHandler();
			// copy the new size back into the handler
			if (!stretchX)
			{
				// Only dimensions fixed by CSS are written back; stretchable ones keep the
				// handler's own size.
				embeddedHandler.SetWidth(JavaCast.ToInt(contentWidth));
			}
			if (!stretchY)
			{
				embeddedHandler.SetHeight(height);
			}
			return RStatus.OK;
		}

		/// <summary>
		/// Once assigned, the ID is reused on later calls, except inside artifacts, where -1 is
		/// returned and nothing is stored.
		/// </summary>
		public int GetID(Context context)
		{
			// don't generate IDs when inside PDF artifacts
			if (context.InArtifact())
			{
				return -1;
			}
			if (id < 0)
			{
				id = context.GetNewID();
			}
			return id;
		}

		public override RStatus Render()
		{
			TargetRenderContext context = (TargetRenderContext)GetContext();
			context.EnterContainer(offset);
			// The vertical shift places the box so that its GetBaseline point meets the row
			// baseline. Example: row baseline 20 and GetBaseline 50 give y = -30.
			LayoutPoint markOffsetPoint = new LayoutPoint(x, row != null ? row.baseline - GetBaseline(context) : 0);
			context.EnterContainer(markOffsetPoint);
			LayoutPoint offsetOnPage = context.GetOffsetOnPage();
			LayoutRect containerRect = new LayoutRect(offsetOnPage, new LayoutSize(context.GetContainerWidth(), context.GetFullPageHeight
				()));
			FillBackground(context);
			bool done = false;
			// The alt attribute wins; title is only the fallback, and either may be null.
			string altText = element.Style().GetAttributeValue(CssConstants.ALT, element.Style().GetAttributeValue(CssConstants.TITLE, null));
			if (IsTaggedOutput(context))
			{
				// The value returned here is handed to EndImage so the tagged image is closed
				// consistently.
				done = context.StartImage(altText, GetOuterWidth(), GetOuterHeight(), GetLang(), null);
			}
			CustomTag embeddedHandler = ((EmbeddedElement)element).GetHandler();
			if (context.IsDocx() && element.GetTag() == HtmlConstants.SVG)
			{
				// for SVG in DOCX output the markup is passed as a URL-encoded data URL image
				try
				{
					// If encoding or image loading throws, no image is drawn, but the tagging end
					// and the borders still follow.
					string svg = URLEncoder.Encode(embeddedHandler.GetInnerCode(), CSSName.UTF_8);
					CachedImage image = element.GetDocument().GetDataCache().GetImage("data:image/svg+xml," + svg);
					context.DrawImage(image, JavaCast.ToInt(offsetOnPage.X()), JavaCast.ToInt(offsetOnPage.Y()), JavaCast.ToInt(GetWidth
						()), GetHeight(), GetID(context), GetTitle(context), altText, GetLang(), CssConstants.BASELINE, IsTaggedOutput(context));
				}
				catch (ImageFileFormatException)
				{
				}
				catch (ForcedTerminationException)
				{
				}
				catch (UnsupportedEncodingException)
				{
				}
			}
			else
			{
				// The color is saved separately and restored after PopGContext, so text drawn
				// after the handler keeps the earlier color.
				Color oldColor = context.GetColor();
				context.PushGContext();
				context.RunHandler(containerRect, embeddedHandler, contentWidth, height);
				context.PopGContext();
				context.SetColor(oldColor);
			}
			if (IsTaggedOutput(context))
			{
				context.EndImage(done);
			}
			DrawBorders(context);
			context.ExitContainer();
			// for assigning Y
			context.ExitContainer();
			// for effect of vertical-align
			return RStatus.OK;
		}

		public override float GetX()
		{
			return x;
		}

		/// <summary>
		/// Returns the distance from the box top to the point aligned with the row baseline. The
		/// font baseline comes from the previous row item if there is one. Example: middle with
		/// outer height 40 and font baseline 12 gives 26; with height 8 it gives 6. texttop and
		/// absbottom give the font baseline; every other value gives the outer height.
		/// </summary>
		public int GetBaseline(Context context)
		{
			if (row == null)
			{
				return GetOuterHeight();
			}
			string align = element.Style().GetAttributeValue(CssConstants.VALIGN, null);
			float baseline;
			Renderer prevItem;
			if ((prevItem = (Renderer)row.GetPrevItem(this)) != null)
			{
				baseline = prevItem.element.GetFontMetrics().GetBaseline(context.UsesAwt());
			}
			else
			{
				baseline = element.GetFontMetrics().GetBaseline(context.UsesAwt());
			}
			if (JString.EqualsIgnoreCase(CssConstants.MIDDLE, align) || JString.EqualsIgnoreCase(CssConstants.ABSMIDDLE, align))
			{
				if (GetOuterHeight() > baseline)
				{
					return JavaCast.ToInt((GetOuterHeight() + baseline) / 2);
				}
				return JavaCast.ToInt(baseline / 2);
			}
			else
			{
				if (JString.EqualsIgnoreCase(CssConstants.BOTTOM, align))
				{
					return GetOuterHeight();
				}
				else
				{
					if (JString.EqualsIgnoreCase(CssConstants.BASELINE, align))
					{
						// default align mode, aligns bottom margin to baseline
						return GetOuterHeight();
					}
					else
					{
						if (JString.EqualsIgnoreCase(CSSName.TEXTTOP, align))
						{
							return JavaCast.ToInt(baseline);
						}
						else
						{
							if (JString.EqualsIgnoreCase(CSSName.ABSBOTTOM, align))
							{
								return JavaCast.ToInt(baseline);
							}
						}
					}
				}
			}
			return GetOuterHeight();
		}

		public override float GetWidth()
		{
			return contentWidth;
		}

		public override float GetOuterWidth()
		{
			return outerWidth;
		}

		/// <summary>
		/// Embedded content has no child renderers, so every child is rejected.
		/// </summary>
		public override Renderer AddChild(Renderer renderer)
		{
			return null;
		}

		public override int GetChildrenNumber()
		{
			return 0;
		}

		public override StringBuilder Dump(int mode, int indent)
		{
			StringBuilder buffer = new StringBuilder(GetIndent(indent).ToString());
			buffer.Append("<").Append(element != null ? element.GetTag() : "(anon)");
			// Modes above 4 add the position and size; x is added to the layout offset.
			if (mode > 4)
			{
				buffer.Append(" x='").Append(offset.X() + x).Append("' y='").Append(offset.Y()).Append("' w='").Append(JavaCast
					.ToInt(contentWidth)).Append("' h='").Append(height).Append("'/>");
			}
			else
			{
				buffer.Append("/>");
			}
			return buffer;
		}

		public void SetX(float x)
		{
			this.x = x;
		}

		public void AssignToRow(RowRenderer row)
		{
			this.row = row;
		}

		public char GetFirstContentChar()
		{
			return ' ';
		}
	}
}
