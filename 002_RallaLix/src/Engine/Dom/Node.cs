using RallaLix.Java.Util;
using HtmlCommentNode = RallaLix.Engine.Html.Engine.Dom.CommentNode;
using HtmlDocument = RallaLix.Engine.Html.Engine.Dom.Document;
using HtmlDocumentType = RallaLix.Engine.Html.Engine.Dom.DocumentType;
using HtmlElement = RallaLix.Engine.Html.Engine.Dom.Element;
using HtmlNode = RallaLix.Engine.Html.Engine.Dom.Node;
using HtmlSerializer = RallaLix.Engine.Html.Engine.Dom.HtmlSerializer;
using HtmlTextNode = RallaLix.Engine.Html.Engine.Dom.TextNode;

namespace RallaLix.Engine.Dom
{
    /// <summary>
    /// Browser-API flavoured view of an engine node. A view is made afresh for each access, so two
    /// views are equal when they stand for the same engine node.
    /// </summary>
    public abstract class Node
    {
        protected internal readonly HtmlNode node;

        protected Node(HtmlNode node)
        {
            this.node = node;
        }

        /// <summary>
        /// The view of the right kind for an engine node, or null for null.
        /// </summary>
        public static Node Of(object engineNode)
        {
            switch (engineNode)
            {
                case HtmlElement e:
                    return new Element(e);
                case HtmlTextNode t:
                    return new Text(t);
                case HtmlCommentNode c:
                    return new Comment(c);
                case HtmlDocument d:
                    return new Document(d);
                case HtmlDocumentType dt:
                    return new DocumentType(dt);
            }
            return null;
        }

        public virtual Document GetOwnerDocument()
        {
            HtmlDocument doc = node.GetOwnerDocument();
            return doc == null ? null : new Document(doc);
        }

        public virtual Element GetParentElement()
        {
            HtmlElement parent = node.GetParentElement();
            return parent == null ? null : new Element(parent);
        }

        public virtual Node GetParentNode()
        {
            return Of(node.GetParent());
        }

        public virtual Node GetFirstChild()
        {
            return node.HasChildren() ? Of(node.GetChild(0)) : null;
        }

        public virtual Node GetLastChild()
        {
            return node.HasChildren() ? Of(node.GetChild(node.GetChildCount() - 1)) : null;
        }

        public virtual Node GetNextSibling()
        {
            return Of(node.GetNextSibling());
        }

        public virtual Node GetPreviousSibling()
        {
            return Of(node.GetPreviousSibling());
        }

        public virtual List<Node> GetChildNodes()
        {
            List<Node> result = new ArrayList<Node>(node.GetChildCount());
            for (int i = 0; i < node.GetChildCount(); i++)
            {
                result.Add(Of(node.GetChild(i)));
            }
            return result;
        }

        public virtual bool HasChildNodes()
        {
            return node.HasChildren();
        }

        /// <summary>
        /// Moves the child here from wherever it was and returns it.
        /// </summary>
        public virtual Node AppendChild(Node child)
        {
            node.AppendChild(child.node);
            return child;
        }

        /// <summary>
        /// Inserts the child before the reference child, or at the end when the reference is null.
        /// </summary>
        public virtual Node InsertBefore(Node child, Node @ref)
        {
            if (@ref == null)
            {
                return AppendChild(child);
            }
            // The child leaves its old place first, so the index of the reference is read after
            // that move.
            child.node.RemoveFromParent();
            node.InsertChild(@ref.node.GetSiblingIndex(), child.node);
            return child;
        }

        public virtual Node RemoveChild(Node child)
        {
            node.RemoveChild(child.node);
            return child;
        }

        /// <summary>
        /// Puts the replacement where the old child was and returns the old child.
        /// </summary>
        public virtual Node ReplaceChild(Node replacement, Node old)
        {
            replacement.node.RemoveFromParent();
            int index = old.node.GetSiblingIndex();
            node.RemoveChild(old.node);
            node.InsertChild(index, replacement.node);
            return old;
        }

        public virtual Node CloneNode(bool deep)
        {
            return Of(node.CloneNode(deep));
        }

        /// <summary>
        /// Whether the other node is this one or one of its descendants.
        /// </summary>
        public virtual bool Contains(Node other)
        {
            for (HtmlNode n = other == null ? null : other.node; n != null; n = n.GetParent())
            {
                if (n == node)
                {
                    return true;
                }
            }
            return false;
        }

        public virtual void Remove()
        {
            node.RemoveFromParent();
        }

        public virtual string GetNodeName()
        {
            return node.GetNodeName();
        }

        public virtual string GetTextContent()
        {
            return node.GetTextContent();
        }

        /// <summary>
        /// Replaces the children by one text node holding the text, or by none for empty text.
        /// </summary>
        public virtual void SetTextContent(string text)
        {
            node.RemoveAllChildren();
            if (text != null && text.Length > 0)
            {
                node.AppendChild(new HtmlTextNode(text));
            }
        }

        /// <summary>
        /// Whether the node keeps its content as raw markup in a single text child.
        /// </summary>
        public virtual bool Opaque()
        {
            return false;
        }

        public virtual string ToHtml()
        {
            return HtmlSerializer.OuterHtml(node);
        }

        public override bool Equals(object obj)
        {
            return obj is Node && ((Node)obj).node == node;
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(node);
        }

        public override string ToString()
        {
            return node.ToString();
        }
    }
}
