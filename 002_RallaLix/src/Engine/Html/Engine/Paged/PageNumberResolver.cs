using RallaLix.Awt;
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Engine.Html.Engine.Pd4ml;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using static RallaLix.Engine.Html.Engine.Pd4ml.Pd4mlExtensions;

namespace RallaLix.Engine.Html.Engine.Paged
{
	/// <summary>
	/// Fills the page number placeholders with the real page number for the
	/// final rendering.
	/// </summary>
	/// <remarks>
	/// A placeholder with an <code>of</code> attribute gets the number of the page
	/// that holds the first box of its target; one without gets the total page
	/// count. Placeholders whose target cannot be resolved keep their text.
	/// </remarks>
	public class PageNumberResolver
	{
		/// <summary>
		/// Keyed by element identity; holds only placeholders that resolved, so TextFor returns
		/// null for the rest.
		/// </summary>
		private readonly Map<Element, string> texts;

		public PageNumberResolver(List<PageNumberRef> refs, Document doc, RenderedDocument
			 rendered, List<Page> pages) : this(refs, doc, rendered, pages, pages.Size())
		{
		}

		/// <summary>
		/// <paramref name="totalPages"/> is the count written into placeholders that
		/// name no target.
		/// </summary>
		public PageNumberResolver(List<PageNumberRef> refs, Document doc, RenderedDocument
			 rendered, List<Page> pages, int totalPages)
		{
			texts = new IdentityHashMap<Element, string>();
			string total = JString.ValueOf(totalPages);
			for (int i = 0; i < refs.Size(); i++)
			{
				PageNumberRef @ref = refs.Get(i);
				if (@ref.element == null)
				{
					continue;
				}
				if (@ref.of == null)
				{
					// A reference with no target gets the total page count.
					texts.Put(@ref.element, total);
					continue;
				}
				Element target = FindById(doc, @ref.of);
				if (target == null)
				{
					continue;
				}
				List<Rectangle2D.Float> boxes = rendered.BoxesOf(target);
				if (boxes.IsEmpty())
				{
					continue;
				}
				// The target's page is taken from the top of its first box only, even when the
				// target spans pages.
				int pageNum = PageNumberOfY(pages, boxes.Get(0).y);
				if (pageNum > 0)
				{
					texts.Put(@ref.element, JString.ValueOf(pageNum));
				}
			}
		}

		/// <summary>
		/// Finds an element by its id attribute, falling back to an anchor with
		/// that name.
		/// </summary>
		private static Element FindById(Document doc, string id)
		{
			Element direct = doc.GetElementById(id);
			if (direct != null)
			{
				return direct;
			}
			Element[] found = new Element[] { null };
			doc.Traverse(new NamedAnchorFinder(found, id));
			return found[0];
		}

		private static int PageNumberOfY(List<Page> pages, float y)
		{
			// Searches from the last page back: the first page whose content top is at or above y
			// holds it; a y above every page maps to the first page, and no pages give 0, which is
			// skipped.
			for (int i = pages.Size() - 1; i >= 0; i--)
			{
				if (y >= pages.Get(i).GetContentTop())
				{
					return pages.Get(i).GetNumber();
				}
			}
			return pages.IsEmpty() ? 0 : pages.Get(0).GetNumber();
		}

		/// <summary>
		/// Write the resolved numbers into the placeholder text nodes; returns true
		/// if anything changed (drives further fixpoint passes). Unresolved
		/// placeholders (target not in any rendered page) keep their current text.
		/// </summary>
		public virtual bool ApplyToPlaceholders()
		{
			bool changed = false;
			foreach (Map.Entry<Element, string> entry in texts.EntrySet())
			{
				Element element = entry.GetKey();
				// Only a placeholder whose sole child is a text node is updated; any other shape
				// is left unchanged and counts as no change.
				if (element.GetChildCount() == 1 && element.GetChild(0) is TextNode)
				{
					TextNode textNode = (TextNode)element.GetChild(0);
					// Reporting a change only on a real difference lets the caller's repeated
					// passes stop once the numbers settle.
					if (!JString.Equals(entry.GetValue(), textNode.GetData()))
					{
						textNode.SetData(entry.GetValue());
						changed = true;
					}
				}
			}
			return changed;
		}

		/// <summary>Resolved number for a placeholder element, or null if unresolved.</summary>
		public virtual string TextFor(Element pageNumberElement)
		{
			return texts.Get(pageNumberElement);
		}

		public sealed class NamedAnchorFinder : NodeVisitor
		{
			public NamedAnchorFinder(Element[] found, string name)
			{
				this.found = found;
				this.name = name;
			}

			public void Head(Node node)
			{
				// The first matching anchor in document order wins; later ones are ignored.
				if (found[0] == null && node is Element)
				{
					Element el = (Element)node;
					if (JString.Equals(Pd4mlConstants.A, el.GetTagName()) && JString.Equals(name, el
						.GetAttribute(Pd4mlConstants.Name)))
					{
						found[0] = el;
					}
				}
			}

			public void Tail(Node node)
			{
			}

			public readonly Element[] found;

			public readonly string name;
		}
	}
}
