/*
 * Inline-block leaf element paired with a CustomTag handler. The constructor stores the handler
 * and calls its SetElement with this element, so each side can reach the other. The element has no
 * text content.
 */
namespace RallaLix.Engine.Html.Doc.Elements
{
    using RallaLix.Engine.Css;
    using HtmlTag = RallaLix.Engine.Html.Parser.HtmlTag;

    public class EmbeddedElement : EmptyBlockElement
    {
        protected internal CustomTag handler;

        public EmbeddedElement(BranchElement parent, Style props, HtmlTag tag, CustomTag handler, Document document) : base(parent, props, tag, CSSName.INLINE_BLOCK, document)
        {
            this.handler = handler;
            handler.SetElement(this);
        }

        public override string GetContent()
        {
            return "";
        }

        public virtual CustomTag GetHandler()
        {
            return handler;
        }
    }
}
