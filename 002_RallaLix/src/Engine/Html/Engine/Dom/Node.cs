/*
 * Base of the DOM tree. Each node keeps a parent link, an owner document, an ordered child list
 * and a cached position in its parent's list. Insert, append and remove first detach a node from
 * any earlier parent, push the owner document down the subtree, renumber cached sibling indexes,
 * and call IdsChanged so the document's id index is invalidated. Subclasses supply ShallowCopy and
 * GetNodeName. CloneNode builds deep copies from ShallowCopy, and Traverse drives NodeVisitor
 * callbacks depth-first.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using JavaString = RallaLix.Java.Lang.JString;
using Tokens = baa.bgq;
namespace RallaLix.Engine.Html.Engine.Dom
{
    public abstract class Node
	{
		public Node parent;

		public Document ownerDocument;

		public readonly List<Node> children;

		/// <summary>
		/// Cached position in parent.children; -1 means detached or not yet known, and
		/// GetSiblingIndex repairs it on demand.
		/// </summary>
		public int siblingIndex;

		public Node()
		{
			// IsLeaf is a virtual call made during construction; a leaf subclass such as TextNode
			// gets a shared empty list instead of its own ArrayList.
			this.children = (!this.IsLeaf()) ? (List<Node>)new ArrayList<Node
				>(0) : Collections.EmptyList<Node>();
			this.siblingIndex = -1;
		}

		protected internal virtual bool IsLeaf()
		{
			return false;
		}

		public virtual Node GetParent()
		{
			return this.parent;
		}

		public virtual Element GetParentElement()
		{
			if (!(this.parent is Element))
			{
				return null;
			}
			return (Element)this.parent;
		}

		public virtual Document GetOwnerDocument()
		{
			return this.ownerDocument;
		}

		public virtual void SetOwnerDocument(Document doc)
		{
			// Descent stops only when this node already has the same non-null document; assigning
			// null always walks the whole subtree.
			if (this.ownerDocument == (object)doc && doc != null)
			{
				return;
			}
			this.ownerDocument = doc;
			for (int i = 0; i < this.children.Size(); i++)
			{
				this.children.Get(i).SetOwnerDocument(doc);
			}
		}

		public virtual void RemoveAllChildren()
		{
			// Detached children keep their ownerDocument; only the parent link and the cached
			// index are cleared.
			this.IdsChanged();
			for (int i = 0; i < this.children.Size(); i++)
			{
				Node child = this.children.Get(i);
				child.parent = null;
				child.siblingIndex = -1;
			}
			this.children.Clear();
		}

		public virtual void AppendChildren<W1__>(List<W1__> nodes) where W1__ : Node
		{
			this.IdsChanged();
			for (int i = 0; i < nodes.Size(); i++)
			{
				Node child = nodes.Get(i);
				// Appending a node to itself throws IllegalArgumentException. Each child is moved
				// from its former parent first and takes the list size before the add as its
				// index.
				if (child == (object)this)
				{
					throw new IllegalArgumentException(Tokens.aRz());
				}
				if (child.parent != null)
				{
					child.parent.RemoveChild(child);
				}
				child.parent = this;
				child.SetOwnerDocument(this.ownerDocument);
				child.siblingIndex = this.children.Size();
				this.children.Add(child);
			}
		}

		public virtual List<Node> GetChildNodes()
		{
			return Collections.UnmodifiableList(this.children);
		}

		public virtual int GetChildCount()
		{
			return this.children.Size();
		}

		public virtual Node GetChild(int i)
		{
			return this.children.Get(i);
		}

		public virtual bool HasChildren()
		{
			return !this.children.IsEmpty();
		}

		public virtual Node AppendChild(Node node)
		{
			this.InsertChild(this.children.Size(), node);
			return node;
		}

		public virtual Node InsertChild(int index, Node node)
		{
			if (node == (object)this)
			{
				throw new IllegalArgumentException(Tokens.aRz());
			}
			if (node.parent != null)
			{
				node.parent.RemoveChild(node);
			}
			// Position is computed after the node has left its old parent, which shifts targets
			// within the same parent. With [A, B, C], InsertChild(3, A) removes A to give [B, C],
			// clamps 3 to 2 and yields [B, C, A].
			int position = JMath.Min(index, this.children.Size());
			this.IdsChanged();
			node.parent = this;
			node.SetOwnerDocument(this.ownerDocument);
			this.children.Add(position, node);
			// Only indexes from the insertion point onward change; earlier siblings keep theirs.
			this.ReindexFrom(position);
			return node;
		}

		public virtual void RemoveChild(Node node)
		{
			int hint = node.siblingIndex;
			// Uses the cached index when it still points at this node, otherwise a linear search.
			// A node that is not a child leaves the list and the id index untouched.
			int index = hint >= 0 && hint < this.children.Size() && this.children.Get(hint) == (object)node ?
				 hint : this.children.IndexOf(node);
			if (index >= 0)
			{
				this.IdsChanged();
				this.children.Remove(index);
				node.parent = null;
				node.siblingIndex = -1;
				this.ReindexFrom(index);
			}
		}

		public virtual void RemoveFromParent()
		{
			if (this.parent != null)
			{
				this.parent.RemoveChild(this);
			}
		}

		public virtual void IdsChanged()
		{
			if (this.ownerDocument != null)
			{
				this.ownerDocument.InvalidateIdIndex();
			}
		}

		public virtual Node CloneNode(bool deep)
		{
			Node copy = this.ShallowCopy();
			// The copy keeps the owner document but has no parent. In the deep case, AppendChild
			// gives each cloned child the copy as parent and the same document.
			copy.ownerDocument = this.ownerDocument;
			if (deep)
			{
				for (int i = 0; i < this.children.Size(); i++)
				{
					copy.AppendChild(this.children.Get(i).CloneNode(true));
				}
			}
			return copy;
		}

		private void ReindexFrom(int start)
		{
			for (int i = start; i < this.children.Size(); i++)
			{
				this.children.Get(i).siblingIndex = i;
			}
		}

		public virtual int GetSiblingIndex()
		{
			if (this.siblingIndex < 0 && this.parent != null)
			{
				// Renumbers all siblings when the cached index is unknown but the node is
				// attached; a detached node returns -1.
				this.parent.ReindexFrom(0);
			}
			return this.siblingIndex;
		}

		public virtual Node GetNextSibling()
		{
			if (this.parent == null)
			{
				return null;
			}
			int index = this.GetSiblingIndex() + 1;
			if (index >= this.parent.children.Size())
			{
				return null;
			}
			return this.parent.children.Get(index);
		}

		public virtual Node GetPreviousSibling()
		{
			if (this.parent == null)
			{
				return null;
			}
			int index = this.GetSiblingIndex() - 1;
			if (index < 0)
			{
				return null;
			}
			return this.parent.children.Get(index);
		}

		public virtual Element GetNextElementSibling()
		{
			Node sibling = this.GetNextSibling();
			// Steps one sibling at a time past non-element nodes; returns null at the end of the
			// list.
			while (sibling != null && !(sibling is Element))
			{
				sibling = sibling.GetNextSibling();
			}
			return (Element)sibling;
		}

		public virtual Element GetPreviousElementSibling()
		{
			Node sibling = this.GetPreviousSibling();
			while (sibling != null && !(sibling is Element))
			{
				sibling = sibling.GetPreviousSibling();
			}
			return (Element)sibling;
		}

		public virtual string GetTextContent()
		{
			StringBuilder sb = new StringBuilder();
			this.CollectText(sb);
			return sb.ToString();
		}

		/// <summary>
		/// Base nodes only gather text from their children; TextNode overrides this to append its
		/// own data.
		/// </summary>
		public virtual void CollectText(StringBuilder sb)
		{
			for (int i = 0; i < this.children.Size(); i++)
			{
				this.children.Get(i).CollectText(sb);
			}
		}

		public virtual void Traverse(NodeVisitor visitor)
		{
			// Head runs before a node's children and Tail after them; recursion depth equals tree
			// depth.
			visitor.Head(this);
			for (int i = 0; i < this.children.Size(); i++)
			{
				this.children.Get(i).Traverse(visitor);
			}
			visitor.Tail(this);
		}

		public override string ToString()
		{
			return this.GetNodeName();
		}

		protected internal abstract Node ShallowCopy();

		public abstract string GetNodeName();
	}
}
