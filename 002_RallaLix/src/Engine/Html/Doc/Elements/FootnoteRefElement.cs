/*
 * An inline branch element that only stores and returns two links set by other code: the element
 * it refers to and a renderer for it. Both stay null until their setters are called.
 */
namespace RallaLix.Engine.Html.Doc.Elements
{
	using RallaLix.Engine.Css;
	using RallaLix.Engine.Html.Doc.Render;
	using RallaLix.Engine.Html.Parser;
	public class FootnoteRefElement : BranchElement
	{
		/// <summary>
		/// Stays null until SetRef is called, and GetRef returns it unchanged.
		/// </summary>
		private BranchElement refElement;

		private Renderer refRenderer;

		public FootnoteRefElement(BranchElement parent, Style props, HtmlTag tag, Document
			 document) : base(parent, props, tag, CSSName.INLINE, document)
		{
		}

		public virtual BranchElement GetRef()
		{
			return this.refElement;
		}

		public virtual void SetRef(BranchElement ref_)
		{
			this.refElement = ref_;
		}

		public virtual Renderer GetRefRenderer()
		{
			return this.refRenderer;
		}

		public virtual void SetRefRenderer(Renderer refRenderer)
		{
			this.refRenderer = refRenderer;
		}
	}
}
