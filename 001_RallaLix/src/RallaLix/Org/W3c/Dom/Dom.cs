/*
 * Presents System.Xml nodes through Java DOM Level 2 style classes. Node.Wrap chooses the wrapper
 * class from the runtime type of the XmlNode: Document, Element or plain Node. Every navigation
 * call wraps again, so each call returns a new wrapper object around the same XmlNode. NodeList
 * reads straight from the XmlNodeList it is given. NamedNodeMap instead takes a sorted copy of the
 * attributes when it is built, so later attribute changes are not visible through an existing map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace RallaLix.Org.W3c.Dom
{
    /*
     * Минимальный API DOM Level 2 (верхние элементы и служебные методы, фактически вызываемые pd4ml) за старыми Java-сигнатурами, чтобы код pd4ml компилировался без отдельного библиотечного порта. Реализовано через System.Xml.
     */
    public class Node
    {
        /// <summary>
        /// The wrapped System.Xml node; every accessor reads through GetXmlNode.
        /// </summary>
        private readonly XmlNode _node;

        /// <summary>
        /// These codes are the values GetNodeType returns for the matching XmlNodeType values.
        /// </summary>
        public const short ELEMENT_NODE = 1;
        public const short ATTRIBUTE_NODE = 2;
        public const short TEXT_NODE = 3;
        public const short CDATA_SECTION_NODE = 4;
        public const short ENTITY_REFERENCE_NODE = 5;
        public const short PROCESSING_INSTRUCTION_NODE = 7;
        public const short COMMENT_NODE = 8;
        public const short DOCUMENT_NODE = 9;
        public const short DOCUMENT_TYPE_NODE = 10;
        public const short DOCUMENT_FRAGMENT_NODE = 11;

        internal Node(XmlNode node) { _node = node; }

        internal XmlNode GetXmlNode() => _node;

        /// <summary>
        /// A null input gives a null result, so walking past the last child or sibling, or above
        /// the root, returns null as in Java. Attributes, text and other kinds become a plain Node,
        /// so casting them to Element fails.
        /// </summary>
        internal static Node Wrap(XmlNode node)
        {
            if (node == null) return null;
            if (node is XmlDocument doc) return new Document(doc);
            if (node is XmlElement element) return new Element(element);
            return new Node(node);
        }

        public string GetNodeName() => GetXmlNode().Name;

        public string GetLocalName() => GetXmlNode().LocalName;

        /// <summary>
        /// System.Xml reports "no namespace" as an empty string, while Java DOM uses null, so the
        /// empty string is turned into null here.
        /// </summary>
        public string GetNamespaceURI() => string.IsNullOrEmpty(GetXmlNode().NamespaceURI) ? null : GetXmlNode().NamespaceURI;

        /// <summary>
        /// InnerText joins the text of all descendants. For an element holding
        /// &lt;b&gt;x&lt;/b&gt;y, the result is "xy".
        /// </summary>
        public string GetTextContent() => GetXmlNode().InnerText;

        public string GetNodeValue() => GetXmlNode().Value;

        public Node GetParentNode() => Wrap(GetXmlNode().ParentNode);

        public Node GetFirstChild() => Wrap(GetXmlNode().FirstChild);

        public Node GetNextSibling() => Wrap(GetXmlNode().NextSibling);

        public NodeList GetChildNodes() => new NodeList(GetXmlNode().ChildNodes);

        /// <summary>
        /// Whitespace and SignificantWhitespace are reported as TEXT_NODE, so callers see them as
        /// ordinary text. Any XmlNodeType that is not listed, such as XmlDeclaration, gives 0.
        /// </summary>
        public short GetNodeType()
        {
            switch (GetXmlNode().NodeType)
            {
                case XmlNodeType.Element: return ELEMENT_NODE;
                case XmlNodeType.Attribute: return ATTRIBUTE_NODE;
                case XmlNodeType.Text:
                case XmlNodeType.Whitespace:
                case XmlNodeType.SignificantWhitespace: return TEXT_NODE;
                case XmlNodeType.CDATA: return CDATA_SECTION_NODE;
                case XmlNodeType.EntityReference: return ENTITY_REFERENCE_NODE;
                case XmlNodeType.ProcessingInstruction: return PROCESSING_INSTRUCTION_NODE;
                case XmlNodeType.Comment: return COMMENT_NODE;
                case XmlNodeType.Document: return DOCUMENT_NODE;
                case XmlNodeType.DocumentType: return DOCUMENT_TYPE_NODE;
                case XmlNodeType.DocumentFragment: return DOCUMENT_FRAGMENT_NODE;
                default: return 0;
            }
        }
    }

    public class NamedNodeMap
    {
        private readonly List<XmlNode> _items;

        /// <summary>
        /// The attributes are copied once and sorted by qualified name using ordinal order. For
        /// b="1" a="2", Item(0) is a. A null collection gives an empty map.
        /// </summary>
        internal NamedNodeMap(XmlAttributeCollection attributes)
        {
            _items = attributes == null ? new List<XmlNode>() : attributes.Cast<XmlNode>().OrderBy(c => c.Name, StringComparer.Ordinal).ToList();
        }

        public int GetLength() => _items.Count;

        /// <summary>
        /// An out-of-range index returns null instead of throwing.
        /// </summary>
        public Node Item(int index) => index >= 0 && index < _items.Count ? Node.Wrap(_items[index]) : null;

        /// <summary>
        /// Needs an exact match on the qualified name and returns the first match, or null when
        /// there is none.
        /// </summary>
        public Node GetNamedItem(string name) => Node.Wrap(_items.FirstOrDefault(c => c.Name == name));
    }

    public class Element : Node
    {
        internal Element(XmlElement element) : base(element) { }

        /// <summary>
        /// The cast cannot fail, because the only constructor takes an XmlElement.
        /// </summary>
        private XmlElement Impl => (XmlElement) base.GetXmlNode();

        public string GetTagName() => Impl.Name;

        /// <summary>
        /// When the attribute is absent, XmlElement.GetAttribute returns an empty string rather
        /// than null.
        /// </summary>
        public string GetAttribute(string name) => Impl.GetAttribute(name);

        /// <summary>
        /// A null namespace becomes the empty string, which is how System.Xml means "no namespace".
        /// </summary>
        public string GetAttributeNS(string namespaceURI, string localName) => Impl.GetAttribute(localName, namespaceURI ?? string.Empty);

        public NamedNodeMap GetAttributes() => new NamedNodeMap(Impl.Attributes);

        public bool HasAttribute(string name) => Impl.HasAttribute(name);

        public bool HasAttributeNS(string namespaceURI, string localName) => Impl.HasAttribute(localName, namespaceURI ?? string.Empty);

        public NodeList GetElementsByTagName(string name) => new NodeList(Impl.GetElementsByTagName(name));

        public NodeList GetElementsByTagNameNS(string namespaceURI, string localName) => new NodeList(Impl.GetElementsByTagName(localName, namespaceURI));
    }

    public class Document : Node
    {
        internal Document(XmlDocument doc) : base(doc) { }

        private XmlDocument Impl => (XmlDocument) base.GetXmlNode();

        /// <summary>
        /// Returns null when the document has no root element yet.
        /// </summary>
        public Element GetDocumentElement() => Impl.DocumentElement == null ? null : new Element(Impl.DocumentElement);

        public NodeList GetElementsByTagName(string name) => new NodeList(Impl.GetElementsByTagName(name));

        public NodeList GetElementsByTagNameNS(string namespaceURI, string localName) => new NodeList(Impl.GetElementsByTagName(localName, namespaceURI));

        /// <summary>
        /// Hands back the underlying XmlDocument, so callers can pass it to .NET XML APIs.
        /// </summary>
        public XmlDocument ToXmlDocument() => Impl;
    }

    public class NodeList
    {
        private readonly XmlNodeList _list;

        /// <summary>
        /// XmlNodeList is live, so the length and items follow the current state of the tree.
        /// </summary>
        internal NodeList(XmlNodeList list) { _list = list; }

        public int GetLength() => _list.Count;

        public Node Item(int index) => index >= 0 && index < _list.Count ? Node.Wrap(_list[index]) : null;
    }
}
