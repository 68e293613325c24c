/*
 * Block-level element that holds a link to a branch element and to a Renderer, each with a plain
 * getter and setter. The constructor sets neither, so both read as null until their setters are
 * called; nothing here checks or orders those calls.
 */
namespace RallaLix.Engine.Html.Doc.Elements
{
    using RallaLix.Engine.Css;
    using RallaLix.Engine.Html.Doc.Render;
    using HtmlTag = RallaLix.Engine.Html.Parser.HtmlTag;

    public class FootnoteElement : BlockElement
    {
        private BranchElement ref_;

        private Renderer refRenderer;

        public FootnoteElement(BranchElement parent, Style props, HtmlTag tag, Document document) : base(parent, props, tag, CSSName.BLOCK, document)
        {
        }

        public virtual BranchElement GetRef()
        {
            return ref_;
        }

        public virtual void SetRef(BranchElement ref_)
        {
            this.ref_ = ref_;
        }

        public virtual Renderer GetRefRenderer()
        {
            return refRenderer;
        }

        public virtual void SetRefRenderer(Renderer refRenderer)
        {
            this.refRenderer = refRenderer;
        }
    }
}
