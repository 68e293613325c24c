/*
 * A block-level element, built either from an existing element's parent, style, tag, display type
 * and document or from those values directly. It works out its display type with a fallback for
 * relatively positioned blocks, and it can take over another block's children.
 */
using System.Collections.Generic;
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Parser;
using RallaLix.Java;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using Iterator = System.Collections.Generic.IEnumerator<object>;

namespace RallaLix.Engine.Html.Doc.Elements
{
	public class BlockElement:BranchElement
	{
		public BlockElement(Element element):
			base(element.GetParent(),element.Style(),element.GetTag(),
					element.GetDisplayType(),element.GetDocument())
		{
			

		}

		public BlockElement(BranchElement parent, Style props, HtmlTag tag, CSSName disp, Document document) : base(parent, props, tag, disp, document)
		{


		}

		public override CSSName GetDisplayType()
		{
			CSSName disp = this.Style().GetDisplayType();
			// A stored display type wins unless the style says NONE, so a style of NONE always
			// shows through.
			if (display != null && (object)disp != (object)CSSName.NONE)
			{
				return display;
			}

			// A relatively positioned block with no display type in its style is treated as
			// inline-block.
			if (disp == null && this.Style().IsRelPositioned())
			{
				return CSSName.INLINE_BLOCK;
			}

			return disp;
		}

	public virtual void AdoptChildern(BlockElement body)
	{
		if (body.children == null)
		{
			return;
		}

		// Each adopted child is moved to this element as its parent and appended after the
		// children already here, in the same order.
		foreach (Element element in body.children)
		{
			var e = element;
			e.SetParent(this);
			AddChild(e);
		}
	}


	}
}
