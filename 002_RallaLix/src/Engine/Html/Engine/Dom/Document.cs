/*
 * Acts as the root of the HTML tree: it is its own owner document and keeps the base URI, the
 * rendering mode and a small map of user data. Lookups for the doctype, root element, head, body
 * and title scan children in order and return the first match. Id lookups use an id-to-element
 * index that is built by a full traversal on first use and reused until InvalidateIdIndex drops
 * it. Callers must invalidate it after the tree changes. Copies keep the base URI, the mode and
 * one user-data entry.
 */
using System;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Dom
{
	public class Document : Node
	{
		public enum Mode
		{
			STANDARDS,
			ALMOST_STANDARDS,
			QUIRKS
		}

		private string baseUri = "";

		private Document.Mode? mode = Document.Mode.STANDARDS;

		private Map<string, Element> idIndex;

		private Map<string, object> userData;

		public const string CUSTOM_TAG_NAMES = "pd4ml.customTagNames";

		public Document(string baseUri)
		{
			this.baseUri = baseUri == null ? "" : baseUri;
			// The root records itself as its own owner document.
			this.ownerDocument = this;
		}

		public virtual string GetBaseUri()
		{
			return this.baseUri;
		}

		public virtual void SetBaseUri(string baseUri)
		{
			this.baseUri = baseUri == null ? "" : baseUri;
		}

		public virtual Document.Mode? GetMode()
		{
			return mode;
		}

		public virtual object GetUserData(string key)
		{
			return (userData != null) ? userData.Get(key) : null;
		}

		public virtual void SetUserData(string key, object value)
		{
			if (userData == null)
			{
				// The map is created on the first write with a small capacity; until then
				// GetUserData returns null for every key.
				userData = new HashMap<string, object>(2);
			}
			userData.Put(key, value);
		}

		public virtual void SetMode(Document.Mode? mode)
		{
			this.mode = mode;
		}

		public virtual bool IsQuirks()
		{
			return mode == Document.Mode.QUIRKS;
		}

		public virtual DocumentType GetDoctype()
		{
			for (int i = 0; i < children.Size(); i++)
			{
				if (children.Get(i) is DocumentType)
				{
					return (DocumentType)children.Get(i);
				}
			}
			return null;
		}

		public virtual Element GetDocumentElement()
		{
			for (int i = 0; i < children.Size(); i++)
			{
				Node n = children.Get(i);
				if (n is Element && ((Element)n).Is_("html"))
				{
					return (Element)n;
				}
			}
			// Reached only when no child is an html element; the first element child of any name
			// is then used as the root.
			for (int i = 0; i < children.Size(); i++)
			{
				if (children.Get(i) is Element)
				{
					return (Element)children.Get(i);
				}
			}
			return null;
		}

		public virtual Element GetHead()
		{
			Element html = GetDocumentElement();
			if (html == null)
			{
				return null;
			}
			foreach (Element e in html.GetChildElements())
			{
				if (e.Is_("head"))
				{
					return e;
				}
			}
			return null;
		}

		public virtual Element GetBody()
		{
			Element html = GetDocumentElement();
			if (html == null)
			{
				return null;
			}
			foreach (Element e in html.GetChildElements())
			{
				// A frameset counts as the body, and the first body or frameset child of the root
				// element wins.
				if (e.IsAny("body", "frameset"))
				{
					return e;
				}
			}
			return null;
		}

		public virtual string GetTitle()
		{
			Element head = GetHead();
			if (head != null)
			{
				foreach (Element e in head.GetChildElements())
				{
					if (e.Is_("title"))
					{
						// Only a title that is a direct child of head is found, and its text is
						// trimmed; without a head or a title the result is an empty string.
						return JString.Trim(e.GetTextContent());
					}
				}
			}
			return "";
		}

		public virtual Element GetElementById(string id)
		{
			// The index is built once and then reused, so id or tree changes made after the build
			// are not seen until InvalidateIdIndex clears it.
			if (idIndex == null)
			{
				idIndex = new HashMap<string, Element>();
				this.Traverse(new Anon_NodeVisitor_1(this));
			}
			return idIndex.Get(id);
		}

		public sealed class Anon_NodeVisitor_1 : NodeVisitor
		{
			public readonly Document outer__;
			
			public Anon_NodeVisitor_1(Document outer__) {
				this.outer__ = outer__;
			}
			
			public void Head(Node node)
			{
				if (node is Element)
				{
					string id = ((Element)node).GetId();
					// Elements with an empty id are skipped, and an id already in the map is not
					// overwritten.
					if (JString.Length(id) > 0 && !outer__.idIndex.ContainsKey(id))
					{
						outer__.idIndex.Put(id, (Element)node);
					}
				}
			}

			public void Tail(Node node)
			{
			}
		}// first wins
		
		public virtual void Adopt(Node node)
		{
			// Adopt only sets the owner document; it does not insert the node anywhere in the
			// tree.
			if (node.GetParent() != null)
			{
				throw new IllegalArgumentException("node already has a parent");
			}
			node.SetOwnerDocument(this);
		}

		public virtual void InvalidateIdIndex()
		{
			idIndex = null;
		}

		public virtual List<Element> GetElementsByTagName(string name)
		{
			// The requested name is lower-cased before comparison, and matches are collected in
			// traversal order, parents before their descendants.
			string want = JString.ToLowerCase(name, Locale.ENGLISH);
			List<Element> @out = new ArrayList<Element>();
			this.Traverse(new Anon_NodeVisitor_2(this, want, @out));
			return @out;
		}
		
		public sealed class Anon_NodeVisitor_2 : NodeVisitor
		{
			public readonly Document outer__;
			public readonly string want;
			public readonly List<Element> out_;
			
			public Anon_NodeVisitor_2(Document outer__, string want, List<Element> out_) {
				this.outer__ = outer__;
				this.want = want;
				this.out_ = out_;
			}
			
			public void Head(Node node)
			{
				if (node is Element && Equals(((Element)node).GetTagName(), want))
				{
					out_.Add((Element)node);
				}
			}

			public void Tail(Node node)
			{
			}
		}
		
		protected internal override Node ShallowCopy()
		{
			Document c = new Document(this.baseUri);
			c.mode = mode;
			// Only the entry under this one key is carried into the copy; all other user data is
			// left out, and the copy has no id index.
			if (userData != null && userData.ContainsKey("pd4ml.doc"))
			{
				c.SetUserData("pd4ml.doc", userData.Get("pd4ml.doc"));
			}
			return c;
		}

		public override Node CloneNode(bool deep)
		{
			Document c = (Document)ShallowCopy();
			if (deep)
			{
				// Each child is deep-cloned and appended in order, so the copy owns a separate
				// subtree.
				for (int i = 0; i < children.Size(); i++)
				{
					c.AppendChild(children.Get(i).CloneNode(true));
				}
			}
			return c;
		}

		public override string GetNodeName()
		{
			return "#document";
		}
	}
}
