using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Doc.Util;

namespace RallaLix.Engine.Html.Doc.Render
{
	/// <summary>
	/// Renderer for an endnote page.  Really just renders like a block renderer, but with extra
	/// magic (implied by being marked as an endnote).
	/// </summary>
	/// <remarks>
	/// Renderer for an endnote page.  Really just renders like a block renderer, but with extra
	/// magic (implied by being marked as an endnote).
	/// </remarks>
	public class EndnoteRenderer : BlockRenderer, PageMarkupRenderer
	{
		/// <summary>
		/// Public reference ID; not used by the code shown here.
		/// </summary>
		public string refID;

		public EndnoteRenderer(Element element)
			: base(element)
		{
		}

		/// <summary>
		/// Fills the page-number and total-pages placeholders in the endnote markup.
		/// </summary>
		public virtual void SetPageInfo(int page, int total)
		{
			element.SubstitutePlaceholders(page.ToString(), total.ToString());
		}

		public virtual int GetMarkupHeight()
		{
			return base.GetOuterHeight();
		}

		public virtual void AssignToPage(int pageNum)
		{
		}

		/// <summary>
		/// Endnotes are never tied to a particular page, so this is always 0.
		/// </summary>
		public virtual int GetPageAssignment()
		{
			return 0;
		}

		public override RStatus Render()
		{
			return base.Render();
		}
	}
}
