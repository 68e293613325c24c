/*
 * Presents a parsed HTML document through the wrapper types Element, Text, Comment and
 * DocumentType, forwarding every query to the parser document held in the inherited node field.
 * Lookups build a fresh wrapper around each result, so two calls can return different wrapper
 * objects for the same node, and a missing result comes back as null. The factory methods create a
 * parser node, adopt it into this document, then wrap it. Of is the checked entry point that turns
 * an untyped parse result into a Document.
 */
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Java;
using RallaLix.Java.Lang;
using HtmlDocument = RallaLix.Engine.Html.Engine.Dom.Document;
using HtmlElement = RallaLix.Engine.Html.Engine.Dom.Element;
using HtmlDocumentType = RallaLix.Engine.Html.Engine.Dom.DocumentType;
using HtmlTextNode = RallaLix.Engine.Html.Engine.Dom.TextNode;
using HtmlCommentNode = RallaLix.Engine.Html.Engine.Dom.CommentNode;
using HtmlNode = RallaLix.Engine.Html.Engine.Dom.Node;

namespace RallaLix.Engine.Dom
{
    public class Document : Node
    {
        public Document(HtmlDocument node) : base(node) { }

        /// <summary>
        /// Every wrapper method casts the inherited node field, which the constructor fills with
        /// the parser document.
        /// </summary>
        private HtmlDocument GetHtmlDocument() => (HtmlDocument)node;

        public virtual Element GetDocumentElement()
        {
            HtmlElement element = GetHtmlDocument().GetDocumentElement();
            if (element != null)
            {
                return new Element(element);
            }
            return null;
        }

        public virtual Element GetHead()
        {
            HtmlElement head = GetHtmlDocument().GetHead();
            if (head != null)
            {
                return new Element(head);
            }
            return null;
        }

        public virtual Element GetBody()
        {
            HtmlElement body = GetHtmlDocument().GetBody();
            if (body != null)
            {
                return new Element(body);
            }
            return null;
        }

        public virtual DocumentType GetDoctype()
        {
            HtmlDocumentType doctype = GetHtmlDocument().GetDoctype();
            if (doctype != null)
            {
                return new DocumentType(doctype);
            }
            return null;
        }

        public virtual bool IsQuirksMode() => GetHtmlDocument().IsQuirks();

        public virtual string GetBaseURI() => GetHtmlDocument().GetBaseUri();

        public virtual string GetTitle() => GetHtmlDocument().GetTitle();

        public virtual Element GetElementById(string id)
        {
            // A null id returns null without consulting the parser document.
            HtmlElement element = id == null ? null : GetHtmlDocument().GetElementById(id);
            if (element != null)
            {
                return new Element(element);
            }
            return null;
        }

        /// <summary>
        /// Tag and class searches start at the document node itself and go through Element's static
        /// helpers.
        /// </summary>
        public virtual Java.Util.List<Element> GetElementsByTagName(string name) => Element.ByTag(node, name);

        public virtual Java.Util.List<Element> GetElementsByClassName(string names) => Element.ByClass(node, names);

        public virtual Element QuerySelector(string selectors)
        {
            // The single-result query passes true; the first list entry, if any, is the answer,
            // and an empty list gives null.
            Java.Util.List<Element> list = Element.Select(node, selectors, true);
            if (!list.IsEmpty())
            {
                return list.Get(0);
            }
            return null;
        }

        public virtual Java.Util.List<Element> QuerySelectorAll(string selectors) => Element.Select(node, selectors, false);

        public virtual Element CreateElement(string tagName)
        {
            // A null, empty or whitespace-only name is rejected, and accepted names are trimmed
            // before the element is built.
            if (tagName == null || JString.IsEmpty(tagName.Trim()))
            {
                throw new IllegalArgumentException(StaticIdentities.TagsHaveIIBeenYouWarnedToEat());
            }
            HtmlElement htmlElement = new(tagName.Trim());
            // Each factory adopts its new node into this document before wrapping it.
            Adopt(htmlElement);
            return new Element(htmlElement);
        }

        public virtual Text CreateTextNode(string data)
        {
            // Data is passed through unchanged, null included, unlike CreateComment, which
            // substitutes an empty string for null.
            HtmlTextNode textNode = new(data);
            Adopt(textNode);
            return new Text(textNode);
        }

        public virtual Comment CreateComment(string data)
        {
            HtmlCommentNode commentNode = new((data != null) ? data : string.Empty);
            Adopt(commentNode);
            return new Comment(commentNode);
        }

        private void Adopt(HtmlNode node)
        {
            GetHtmlDocument().Adopt(node);
        }

        /// <summary>
        /// Setting text content on the document has no effect.
        /// </summary>
        public override void SetTextContent(string text)
        {
        }

        /// <summary>
        /// Hides the base class Of; any object that is not a parser document, null included, raises
        /// IllegalArgumentException.
        /// </summary>
        public static new Document Of(object parsedDocument)
        {
            if (!(parsedDocument is HtmlDocument))
            {
                throw new IllegalArgumentException(StaticIdentities.YouAwakenedPd4mlFromHerSlumber());
            }
            return new Document((HtmlDocument)parsedDocument);
        }
    }
}
