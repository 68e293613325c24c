/*
 * Exposes the name, public id and system id of a parsed doctype node by casting the wrapped node
 * on each call; setting its text content does nothing.
 */
using RallaLix.Engine.Html.Engine.Dom;
using HtmlDocumentType = RallaLix.Engine.Html.Engine.Dom.DocumentType;

namespace RallaLix.Engine.Dom
{
    public class DocumentType : Node
    {
        public DocumentType(HtmlDocumentType node) : base(node) { }

        public virtual string GetName() => ((HtmlDocumentType)node).GetName();

        public virtual string GetPublicId() => ((HtmlDocumentType)node).GetPublicId();

        public virtual string GetSystemId() => ((HtmlDocumentType)node).GetSystemId();

        public override void SetTextContent(string text)
        {
        }
    }
}
