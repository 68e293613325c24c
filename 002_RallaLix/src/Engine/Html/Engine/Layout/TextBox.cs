/*
 * Holds one run of text as a layout box, optionally tied to a source text node; it answers true as
 * a text leaf and false for positioned, floating and absolute.
 */
using RallaLix.Awt;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Engine.Html.Engine;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Stream;
using RallaLix.Engine.Fonts;

namespace RallaLix.Engine.Html.Engine.Layout
{
	public class TextBox : Box
	{
		public string text;

		public TextNode source;

		public TextBox(ComputedStyle style, Element element, string text) : base(style, element)
		{
			this.text = text;
		}

		protected internal override bool IsTextLeaf()
		{
			return true;
		}

		public override bool IsPositioned()
		{
			return false;
		}

		public override bool IsFloating()
		{
			return false;
		}

		public override bool IsAbsolute()
		{
			return false;
		}

		public override string ToString()
		{
			// Text longer than 24 characters is cut to its first 24 plus an ellipsis.
			string preview = JString.Length((string)text) > 24 ? JString.Substring((string)text, 0, 24) + "…" : text;
			return "TextBox[\"" + preview + "\"]";
		}
	}
}
