/*
 * Chooses the renderer object for each document element from its tag and its computed CSS display
 * value. ForElement returns null when an element should produce no box, such as display none, a
 * table, caption or row group with no children, or a table-column display on an element that is
 * not a TableColElement. Otherwise it returns a renderer, and most of them receive the useAwt flag
 * given to the constructor. Elements with no display value take a separate path for breaks, images
 * and page numbers. Footnote and endnote references also register their renderer on the element
 * they refer to.
 */
namespace RallaLix.Engine.Html.Doc.Render.To
{
	using RallaLix.Engine.Css;
	using RallaLix.Engine.Html.Doc.Elements;
	using RallaLix.Engine.Html.Parser;

	public class ImageRendererFactory : RendererFactory
	{
		/// <summary>
		/// Passed on through SetUseAwt or the ContentRenderer constructor. ImageRenderer at some
		/// call sites, EmbeddedRenderer, TableRenderer and the row and header group renderers are
		/// built without it.
		/// </summary>
		protected internal bool useAwt;

		public ImageRendererFactory(bool useAwt)
		{
			this.useAwt = useAwt;
		}

		/// <summary>
		/// Callers must treat a null result as "no box for this element". The tag checks that come
		/// before the display checks take priority, so a BODY or HR tag wins over whatever display
		/// value it has.
		/// </summary>
		public virtual Renderer ForElement(Element element, Renderer parent)
		{
			// Content elements get a null display, so they always take the null-display branch
			// below.
			CSSName display = (element is ContentElement) ? null : element.GetDisplayType();

			// CSS if display is none do not show.
			if (display == CSSName.NONE)
			{
				return null;
			}

			// Tested before any tag or display check, so an embedded element always gets
			// EmbeddedRenderer unless its display is none.
			if (element is EmbeddedElement)
			{
				return new EmbeddedRenderer(element);
			}

			// BR does not generate boxes.
			if (display != null && element.GetTag() == HtmlConstants.BR)
			{
				display = null;
			}

			// A BR reaches this branch whatever its CSS display is, because the display was reset
			// to null above.
			if (display == null)
			{
				if (element.GetTag() == HtmlConstants.BR)
				{
					// Either page-break-before or page-break-after set to always, left or right
					// turns the BR into a page break. For example, page-break-after: left gives a
					// PageBreakRenderer, while auto or an unset value gives a LineBreakRenderer.
					bool pageBreak = false;

					CSSValue prop = element.Style().GetAttribute(CSSName.PAGE_BREAK_BEFORE);
					if (prop == CSSName.ALWAYS || prop == CSSName.LEFT || prop == CSSName.RIGHT)
					{
						pageBreak = true;
					}

					prop = element.Style().GetAttribute(CSSName.PAGE_BREAK_AFTER);
					if (prop == CSSName.ALWAYS || prop == CSSName.LEFT || prop == CSSName.RIGHT)
					{
						pageBreak = true;
					}

					if (pageBreak)
					{
						// The BR is wrapped in a new BlockElement. A PAGE_BREAK tag below is
						// passed to its renderer directly.
						return new PageBreakRenderer(new BlockElement(element));
					}

					return new LineBreakRenderer(element);
				}
				else if (element.GetTag() == HtmlConstants.IMG)
				{
					return new ImageRenderer(element);
				}
				else if (element.GetTag() == HtmlConstants.PAGE_BREAK)
				{
					return new PageBreakRenderer(element);
				}
				else if (element.GetTag() == HtmlConstants.PAGE_NUMBER)
				{
					return (new PageNumberRenderer(element).SetUseAwt(useAwt));
				}
				// A non-content element with no display still gets a block renderer when it is
				// absolutely positioned or has float, clear or transform set. Any other such
				// element is rendered as content.
				if (!(element is ContentElement))
				{
					if (((element.Style().IsAbsPositioned()) || (element.Style().GetAttribute(CSSName.FLOAT) != null)) || (element.Style().GetAttribute(CSSName.CLEAR) != null) || (element.Style().GetAttribute(CSSName.TRANSFORM) != null))
					{
						return (new BlockRenderer(element).SetUseAwt(useAwt));
					}
				}
				return (new ContentRenderer(element, useAwt));
			}
			else if (element.GetTag() == HtmlConstants.PAGE_HEADER || element.GetTag() == HtmlConstants.PAGE_FOOTER || element.GetTag() == HtmlConstants.PAGE_BACKGROUND || element.GetTag() == HtmlConstants.FOOTNOTE || element.GetTag() == HtmlConstants.FOOTNOTECAPTION || element.GetTag() == HtmlConstants.WATERMARK)
			{
				// These page markup tags are matched before any display check, so their CSS
				// display does not affect which renderer they get.
				return new PdfPageMarkupRenderer(element).SetUseAwt(useAwt);
			}
			else if (element.GetTag() == HtmlConstants.ENDNOTE || element.GetTag() == HtmlConstants.ENDNOTECAPTION)
			{
				return new EndnoteRenderer(element).SetUseAwt(useAwt);
			}
			else if (element.GetTag() == HtmlConstants.BODY)
			{
				return (new BlockRenderer(element).SetUseAwt(useAwt));
			}
			else if (element.GetTag() == HtmlConstants.HR)
			{
				return (new HrRenderer(element).SetUseAwt(useAwt));
			}
			else if (element.GetTag() == HtmlConstants.ATTACHMENT)
			{
				return (new AttachmentRenderer(element).SetUseAwt(useAwt));
			}
			else if (element.GetTag() == HtmlConstants.BOOKMARK)
			{
				return (new BookmarkRenderer(element).SetUseAwt(useAwt));
			}
			else if (element.GetTag() == HtmlConstants.FIELDSET)
			{
				return (new FieldsetRenderer(element).SetUseAwt(useAwt));
			}
			else if (element.GetTag() == HtmlConstants.IMG)
			{
				return new ImageRenderer(element);
			}
			else if (element is IFrameElement)
			{
				return (new IFrameRenderer(element).SetUseAwt(useAwt));
			}
			else if (element.GetTag() == HtmlConstants.INPUT && element is InputElement)
			{
				// Inputs whose type is image are drawn by ImageRenderer, and every other input
				// type is drawn by InputRenderer.
				if (((InputElement)element).GetType() == CSSName.IMAGE)
				{
					return (new ImageRenderer(element).SetUseAwt(useAwt));
				}
				else
				{
					return (new InputRenderer(element).SetUseAwt(useAwt));
				}
			}
			else if (element.GetTag() == HtmlConstants.SELECT && element is SelectElement)
			{
				return (new SelectRenderer(element).SetUseAwt(useAwt));
			}
			else if (element.GetTag() == HtmlConstants.TEXTAREA && element is TextareaElement)
			{
				return (new TextareaRenderer(element).SetUseAwt(useAwt));
			}
			else if (element.GetTag() == HtmlConstants.FOOTNOTEREF)
			{
				// The element is cast to FootnoteRefElement and its reference to FootnoteElement.
				// The same renderer is then stored on the target footnote and returned.
				Renderer footnoteRefRenderer = (new BlockRenderer(element).SetUseAwt(useAwt));
				((FootnoteElement)((FootnoteRefElement)element).GetRef()).SetRefRenderer(footnoteRefRenderer);
				return footnoteRefRenderer;
			}
			else if (element.GetTag() == HtmlConstants.ENDNOTEREF)
			{
				// Follows the same steps as FOOTNOTEREF, with the same casts to FootnoteRefElement
				// and FootnoteElement.
				Renderer footnoteRefRenderer = (new BlockRenderer(element).SetUseAwt(useAwt));
				((FootnoteElement)((FootnoteRefElement)element).GetRef()).SetRefRenderer(footnoteRefRenderer);
				return footnoteRefRenderer;
			}
			else if (display == CSSName.TABLE || element.GetTag() == HtmlConstants.TABLE || element.GetTag() == HtmlConstants.TOC)
			{
				// A TOC is rendered even when it is empty. Any other table with zero children
				// yields null.
				if (element.GetTag() != HtmlConstants.TOC && element.GetChildCount() == 0)
				{
					// Zero element tables do not render.
					return null;
				}

				return new TableRenderer(element);
			}
			else if (display == CSSName.TABLE_CAPTION)
			{
				if (element.GetChildCount() == 0)
				{
					// Zero element captions do not render.
					return null;
				}
				return new TableCaptionRenderer(element).SetUseAwt(useAwt);
			}
			else if (display == CSSName.TABLE_ROW)
			{
				return new TableRowRenderer(element).SetUseAwt(useAwt);
			}
			else if (display == CSSName.TABLE_CELL)
			{
				return new TableCellRenderer(element).SetUseAwt(useAwt);
			}
			else if (display == CSSName.TABLE_COLUMN)
			{
				// A table-column display only renders when the element is a TableColElement, and
				// any other element returns null.
				if (!(element is TableColElement))
				{
					return null;
				}
				return new TableColumnRenderer((TableColElement)element).SetUseAwt(useAwt);
			}
			else if (display == CSSName.TABLE_ROW_GROUP)
			{
				if (element.GetChildCount() == 0)
				{
					// Zero element groups do not render.
					return null;
				}

				return new TableSectionRenderer(element);
			}
			else if (display == CSSName.TABLE_HEADER_GROUP)
			{
				if (element.GetChildCount() == 0)
				{
					// Zero element groups do not render.
					return null;
				}

				return new TableSectionRenderer(element);
			}
			else if (display == CSSName.TABLE_FOOTER_GROUP)
			{
				if (element.GetChildCount() == 0)
				{
					// Zero element groups do not render.
					return null;
				}

				return new TableSectionRenderer(element).SetUseAwt(useAwt);
			}
			else if (display == CSSName.TABLE_COLUMN_GROUP)
			{
				return new TableColgroupRenderer(element).SetUseAwt(useAwt);
			}
			else if (display == CSSName.LIST_ITEM)
			{
				return new ListItemRenderer(element).SetUseAwt(useAwt);
			}
			else if (display == CSSName.FLEX || display == CSSName.INLINE_FLEX || display == CSSName.BOX_FLEX || display == CSSName.BOX)
			{
				return (new FlexboxRenderer(element).SetUseAwt(useAwt));
			}
			else if (display == CSSName.BLOCK || display == CSSName.INLINE_BLOCK || display == CSSName.TABLE || display == CSSName.INLINE_TABLE)
			{
				return new BlockRenderer(element).SetUseAwt(useAwt);
			}

			// Any display value not matched above, such as inline, falls back to ContentRenderer.
			return (new ContentRenderer(element, useAwt));

		}

		/// <summary>
		/// Builds a BlockRenderer from the element alone and does not apply the useAwt flag.
		/// </summary>
		public virtual BoxRenderer BlockRendererFor(Element element, Renderer parent)
		{
			return (new BlockRenderer(element));
		}

	}

}
