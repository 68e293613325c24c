/*
 * Lays out a list of note elements as one rendered document, with an optional caption placed
 * before them, by borrowing the body of an existing document. The constructor does the rendering,
 * so the result and its height are fixed once it returns, and the getters only hand back stored
 * values. While rendering, the body holds only the caption and the notes. Every attribute and
 * child list that the render touches is put back before RenderNotes returns.
 */
using RallaLix.Engine.Html.Engine.Dom;
using static RallaLix.Engine.Html.Engine.Pd4ml.Pd4mlExtensions;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Paged
{
	public class EndnoteResolver
	{
		private readonly RenderedDocument document;

		private readonly List<Note> notes;

		private readonly Element captionElement;

		public EndnoteResolver(List<Note> endnotes, Element captionElement, HtmlEngine engine, Document doc, float contentWidth)
		{
			notes = endnotes;
			this.captionElement = captionElement;
			// Rendering happens here, so an exception from the engine comes out of the constructor
			// and no resolver is created.
			document = RenderNotes(endnotes, captionElement, engine, doc, contentWidth);
		}

		public virtual RenderedDocument GetDocument()
		{
			return document;
		}

		public virtual List<Note> GetNotes()
		{
			return notes;
		}

		public virtual Element GetCaptionElement()
		{
			return captionElement;
		}

		public virtual float GetTotalHeight()
		{
			return document.GetHeight();
		}

		private static RenderedDocument RenderNotes(List<Note> endnotes, Element caption, HtmlEngine engine, Document doc, float contentWidth)
		{
			Element body = doc.GetBody();
			// This is a copy because RemoveAllChildren below empties the live list, and this copy
			// is what gets appended back afterwards.
			List<Node> originalChildren = new ArrayList<Node>(body.GetChildNodes());
			List<Element> elements = new ArrayList<Element>(endnotes.Size() + 1);
			if (caption != null)
			{
				elements.Add(caption);
			}
			for (int i = 0; i < endnotes.Size(); i++)
			{
				elements.Add(endnotes.Get(i).element);
			}
			string[] savedStyles = new string[elements.Size()];
			for (int j = 0; j < elements.Size(); j++)
			{
				Element element = elements.Get(j);
				savedStyles[j] = element.GetAttribute(baa.bgq.hR());
				// Each element gets baa.bgq.aKw() put in front of its current value, or in front
				// of baa.bgq.M() if it had none. A null value is remembered so the restore step
				// removes the attribute instead of setting it.
				element.SetAttribute(baa.bgq.hR(), baa.bgq.aKw() + ((savedStyles[j] == null) ? baa.bgq.M() : savedStyles[j]));
			}
			string bodyStyle = body.GetAttribute(baa.bgq.hR());
			try
			{
				body.SetAttribute(baa.bgq.hR(), FootnoteResolver.NeutralBodyStyle(bodyStyle));
				body.RemoveAllChildren();
				for (int k = 0; k < elements.Size(); k++)
				{
					body.AppendChild(elements.Get(k));
				}
				// The height argument is never less than 1, even when contentWidth is zero or
				// negative.
				return engine.Render(doc, contentWidth, JMath.Max(1f, contentWidth));
			}
			finally
			{
				// This runs in finally, so the document is restored even if Render throws.
				if (bodyStyle == null)
				{
					body.RemoveAttribute(baa.bgq.hR());
				}
				else
				{
					body.SetAttribute(baa.bgq.hR(), bodyStyle);
				}
				body.RemoveAllChildren();
				body.AppendChildren(originalChildren);
				for (int l = 0; l < elements.Size(); l++)
				{
					Element element2 = elements.Get(l);
					if (savedStyles[l] == null)
					{
						element2.RemoveAttribute(baa.bgq.hR());
					}
					else
					{
						element2.SetAttribute(baa.bgq.hR(), savedStyles[l]);
					}
				}
			}
		}
	}
}
