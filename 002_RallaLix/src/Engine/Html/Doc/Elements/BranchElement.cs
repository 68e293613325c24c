/*
 * An element that holds an ordered list of child elements. The list is created on the first
 * AddChild, and every reader treats a missing list as empty. GetChildrenFlow flattens non-absolute
 * inline children into one list, and when given a render context it also registers links and
 * destinations. Text length, text content and block counts are found by recursing through nested
 * branch elements. Removing children or moving one to the end resets skipRunEnd to -1.
 */
using System;
using RallaLix.Engine.Html.Doc.Css;
using RallaLix;
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Doc.Render.To;
using RallaLix.Engine.Html.Parser;
using RallaLix.Java;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using Array = System.Array;

namespace RallaLix.Engine.Html.Doc.Elements
{


	public class BranchElement : EmptyBlockElement
	{
		/// <summary>
		/// Stays null until the first AddChild, so each method checks for null before reading it.
		/// </summary>
		protected internal Vector<Element> children;
		/// <summary>
		/// Both start at -1. Only RemoveChild, RemoveLastChild and RearrangeChildren reset
		/// skipRunEnd; AddChild leaves it as it is.
		/// </summary>
		public int skipRunStart;
		public int skipRunEnd;
		protected internal List<object> rows;
		private bool rtlContent;
		/// <summary>
		/// -1 makes GetNestedContentLength compute the length; any value of zero or more is
		/// returned as it is.
		/// </summary>
		private int nestedContentLength;

		public BranchElement (BranchElement parent, Style props, HtmlTag tag, CSSName disp, Document document):base(parent,
			props, tag, disp, document)
		{
			skipRunStart = -1;
			skipRunEnd = -1;
			nestedContentLength = -1;
		}

		public override Element GetChildAt(int index)
		{
			if (children == null)
			{
				return null;
			}

			if (index < children.Size())
			{
				return children.ElementAt(index);
			}

			return null;
		}

		public override Element GetPrevChild(Element current)
		{
			if (children == null)
			{
				return null;
			}

			// Scans backward and turns 'after' off at current, so the next child found is the one
			// before it. For children [a,b,c] and current c it returns b; if current is first or
			// absent, the result is null.
			bool after = true;
			for (int i = children.Size() - 1; i >= 0; i--)
			{
				Element e = children.Get(i);
				if (e == current)
				{
					after = false;
				}
				else if (after == false)
				{
					return e;
				}
			}

			return null;
		}
				
		public override int GetChildCount()
		{
			if (children == null)
			{
				return 0;
			}

			return children.Size();

		}

		public override bool HasChildTags()
		{
			if (children == null)
			{
				return false;
			}

			foreach (Element e in children)
			{
				// The result is true as soon as any child is not plain content.
				if (!(e is ContentElement))
				{
					return true;
				}
			}

			return false;
		}

		public override Vector<Element> GetChildren()
		{
			return children;
		}

		public override List<Element> GetChildrenFlow(List<Element> flow, TargetRenderContext ctx)
		{
			if (flow == null)
			{
				flow = new ArrayList<Element>();
			}

			List<Element> elements = GetChildren();
			if (elements == null)
			{
				return flow;
			}

			foreach (Element e in elements)
			{
				// Set when the child registers a named or id destination. If flattening then adds
				// nothing, as with an empty inline anchor, the child itself is added so the
				// destination still has an entry in the flow.
				bool extraSpace = false;
				if (ctx != null)
				{
					if (e.GetTag() == HtmlConstants.PAGE_NUMBER)
					{
						CSSValue link = e.Style().GetAttribute(CSSName.XREF_ID);
						if (link != null)
						{
							ctx.RegisterLink(link.ToString());
						}
					}

					if (e.GetTag() == HtmlConstants.A)
					{
						CSSValue href = e.Style().GetAttribute(CssConstants.HREF);
						if (href != null)
						{
							ctx.RegisterLink(href.ToString());
						}

						CSSValue name = e.Style().GetAttribute(CssConstants.NAME);
						if (name != null)
						{
							ctx.RegisterDestination(name.ToString());
							extraSpace = true;
						}
					}

					CSSValue id = e.Style().GetAttribute(CssConstants.ID);
					if (id != null)
					{
						ctx.RegisterDestination(id.ToString());
						extraSpace = true;
					}

					CSSValue bbmRef = e.Style().GetAttribute(CSSName.BOOKMARK_REF);
					if (bbmRef != null)
					{
						ctx.RegisterDestination(bbmRef.ToString());
					}
				}

				// The size before this child is kept so that a child which added nothing to the
				// flow can be detected.
				int s = flow.Size();
				// Non-absolute inline children are flattened recursively into the same flow, and
				// every other child is added as a single entry.
				if (e is InlineElement && !e.Style().IsAbsPositioned())
				{
					((InlineElement)e).GetChildrenFlow(flow, ctx);
				}
				else
				{
					flow.Add(e);
				}

				if (extraSpace && s == flow.Size())
				{
					flow.Add(e);
				}
			}

			return flow;
		}

		public override int GetNestedContentLength()
		{
			if (nestedContentLength >= 0)
			{
				return nestedContentLength;
			}

			// just take children length - no html tags included
			int l = 0;
			// A footnote or endnote reference counts as one character, whatever its children.
			if (GetTag() == HtmlConstants.FOOTNOTEREF || GetTag() == HtmlConstants.ENDNOTEREF)
			{
				l = 1;
				return l;
			}

			for (int i = 0; i < GetChildCount(); i++)
			{
				Element e = GetChildAt(i);
				if (e is ContentElement)
				{
					l += ((ContentElement)e).GetNestedContentLength();
				}

				// HR and note-reference children add one each. Other branch children add their own
				// nested length, and content children add their text length.
				if (e.GetTag() == HtmlConstants.HR || e.GetTag() == HtmlConstants.FOOTNOTEREF ||
				    e.GetTag() == HtmlConstants.ENDNOTEREF)
				{
					l++;
				}
				else if (e is BranchElement)
				{
					l += ((BranchElement)e).GetNestedContentLength();
				}
			}

			return l;
		}

		public override string GetContent()
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < GetChildCount(); i++)
			{
				Element e = GetChildAt(i);
				if (e is ContentElement)
				{
					// Appending string.Empty adds nothing, so child texts are joined without a
					// separator.
					sb.Append(JString.Trim(((ContentElement)e).GetContent())).Append(string.Empty);
				}

				if (e.GetTag() == HtmlConstants.HR)
				{
					sb.Append("\n");
				}
				else if (e is BranchElement && sb.Length() <= 10000)
				{
					sb.Append(((BranchElement)e).GetContent()).Append(string.Empty);
				}
			}

			return JString.Trim(((object)sb).ToString());
		}

        public override bool IsLeaf()
        {
            return false;
        }

        public override void AddChild(Element child)
		{
			if (children == null)
			{
				children = new Vector<Element>();
			}

			children.AddElement(child);
		}

		public virtual void RemoveChild(Element child)
		{
			if (children == null)
			{
				return;
			}

			children.Remove((object)child);
			skipRunEnd = -1;
		}

		public virtual Element GetPreviousChild(Element e)
		{
			if (children == null)
			{
				return null;
			}

			// Walks forward and returns the child just before e, or null if e is first. If e is
			// not a child at all, the last child is returned.
			Element ret = null;
			Iterator<Element> it = children.Iterator();
			while (it.HasNext())
			{
				Element c = it.Next();
				if (c == e)
				{
					return ret;
				}

				ret = c;
			}

			return ret;
		}
		public virtual void RemoveLastChild()
		{
			if (children == null || children.Size() == 0)
			{
				return;
			}

			children.Remove(children.Size() - 1);
			skipRunEnd = -1;
		}
		public virtual void RearrangeChildren()
		{
			if (children == null || children.Size() == 0)
			{
				return;
			}

			for (int i = 0; i < GetChildCount(); i++)
			{
				if (GetChildAt(i) is InlineElementAppend)
				{
					// Only the first InlineElementAppend child is moved to the end, and the method
					// then stops.
					children.Add(children.Remove(i));
					skipRunEnd = -1;
					return;
				}
			}
		}

		public virtual bool IsLastChildIsBranch()
		{
			if (children == null || children.IsEmpty())
			{
				return false;
			}

			// A trailing line break counts as a branch here too.
			Element e = children.LastElement();
			if (e != null && e is BranchElement)
			{
				return true;
			}

			if (e != null && e is LineBreakElement)
			{
				return true;
			}

			return false;
		}

		public virtual bool IsLastChildIsLinebreak()
		{
			if (children == null || children.IsEmpty())
			{
				return false;
			}

			Element e = children.LastElement();
			if (e != null && e is LineBreakElement)
			{
				return true;
			}

			return false;
		}

		public virtual bool IsFirstChildTag(Element x)
		{
			// Content children with only whitespace are skipped, and the first other child decides
			// the result. The same rule, scanning backward, applies in IsLastChildTag.
			for (int i = 0; i < GetChildCount(); i++)
			{
				Element e = GetChildAt(i);
				if (e is ContentElement)
				{
					if (JString.Length(JString.Trim(((ContentElement)e).GetContent())) == 0)
					{
						continue;
					}
				}

				if (x == e)
				{
					return true;
				}

				return false;
			}

			return false;
		}

		public virtual bool IsLastChildTag(Element x)
		{
			for (int i = (GetChildCount() - 1); i >= 0; i--)
			{
				Element e = GetChildAt(i);
				if (e is ContentElement)
				{
					if (JString.Length(JString.Trim(((ContentElement)e).GetContent())) == 0)
					{
						continue;
					}
				}

				if (x == e)
				{
					return true;
				}

				return false;
			}

			return false;
		}

		public virtual int CountBlocks()
		{
			int count = 0;
			for (int i = 0; i < GetChildCount(); i++)
			{
				Element e = GetChildAt(i);
				if (e is BranchElement)
				{
					// A table cell weighs 2.5 times its own count, so a cell with two content
					// children adds 5. The sum is converted back to int after each child.
					double c = ((BranchElement)e).CountBlocks();
					if (e is TableCellElement)
					{
						c *= 2.5;
					}

					count = JavaCast.ToInt(count + c);
				}
				else if (e is ContentElement)
				{
					count += 1;
				}
			}

			return count;
		}

		public virtual int GetPositionInList()
		{
			// Only list items have a position; any other element gets 0.
			if (display != CSSName.LIST_ITEM)
			{
				return 0;
			}

			return GetParent().GetPositionInList(this);
		}

		public virtual int GetPositionInList(BranchElement listItem)
		{
			// Starts two below START (default 1), so the first list item gets START-1. With the
			// default that is 0; with START 5 it is 4. A VALUE attribute of v sets that item to
			// v-1, and later items count on from there.
			int pos = this.Style().GetIntAttributeValue(CSSName.START, 1) - 2;
			for (int i = 0; i < GetChildCount(); i++)
			{
				Element e = GetChildAt(i);
				if (e.GetDisplayType() == CSSName.LIST_ITEM)
				{
					int v = e.Style().GetIntAttributeValue(CssConstants.VALUE, -1);
					if (v >= 0)
					{
						pos = v - 1;
					}
					else
					{
						pos++;
					}
				}

				if (e == listItem)
				{
					return pos;
				}
			}

			return pos;
		}

		public virtual Element GetPreviousElement(ContentElement current)
		{
			List<Element> flow = new ArrayList<Element>();
			// Looks in the flattened flow, not the direct children, and skips floating and
			// absolutely positioned elements while walking back from current.
			flow = GetChildrenFlow(flow, null);
			bool after = true;
			for (int i = flow.Size() - 1; i >= 0; i--)
			{
				Element e = flow.Get(i);
				if (e == current)
				{
					after = false;
				}
				else if (after == false && e.IsFloat() == false && e.Style().IsAbsPositioned() == false)
				{
					return e;
				}
			}

			return null;
		}
		
		public virtual void SetStyle(Style s)
		{
			style = s;
		}
		
		public override Style Style()
		{
			// Marks this element as the style's owner on every call.
			style.SetOwner(this);
			return style;
		}
		

        public override CSSName GetDisplayType()
        {
            CSSName disp = this.Style().GetDisplayType();
            // With no display type in the style, a bookmark level or bookmark open attribute makes
            // the element inline-block.
            if (disp == null)
            {
                if (this.Style().GetAttribute(CSSName.BOOKMARK_LEVEL) != null ||
                    this.Style().GetAttribute(CSSName.BOOKMARK_OPEN) != null)
                {
                    disp = CSSName.INLINE_BLOCK;
                }
            }

            return disp;
        }
		

        public override bool HasRtlContent()
		{
			return rtlContent;
		}
		
		/// <summary>
		/// Only stores the flag for HasRtlContent; nothing here works it out from the children.
		/// </summary>
		public virtual void SetHasRtlContent(bool rtlContent)
		{
			this.rtlContent = rtlContent;
		}
	}
}
