/*
 * Renders page-background watermarks by temporarily moving each watermark element into the shared
 * document body and calling the engine's render. ForPage picks the watermarks for a page; Render
 * then either re-renders a watermark on every call, when its subtree holds page placeholders, or
 * reuses one render per width. RenderCopy snapshots the watermark subtree's text and attributes
 * before changing them, and its finally block puts back the body children, the element's position,
 * its class attribute and that snapshot. Because the DOM is shared and changed in place, renders
 * must not overlap on one document.
 */
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Engine.Html.Engine.Pd4ml;
using RallaLix.Java;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;


namespace RallaLix.Engine.Html.Engine.Paged
{
	/// <summary>
	///     Renders the engine's {@code <!--@WATERMARK ... @-->} page backgrounds: each watermark
	///     is rendered into a RenderedDocument of the requested width. Watermarks carrying
	///     {@code "{page}"}/{@code "{pages}"} placeholders are rendered per page; the others are
	///     cached per width.
	/// </summary>
	public class WatermarkResolver
	{
		private readonly List<Pd4mlExtensions.Watermark> watermarks;

		private readonly HtmlEngine engine;

		private readonly Document document;

		private readonly Element body;

		/// <summary>Marker of a generated PDF/A banner.</summary>
		public const string PDFA_BANNER = "pd4ml.pdfaBanner";

		/// <summary>
		/// Keyed by reference identity, so two distinct but equal watermarks each get their own
		/// entry; null means the placeholder scan has not run yet.
		/// </summary>
		private readonly IdentityHashMap<Pd4mlExtensions.Watermark, bool?> placeholderFlags;

		/// <summary>
		/// Holds renders only for watermarks without placeholders, with one render per requested
		/// width.
		/// </summary>
		private readonly IdentityHashMap<Pd4mlExtensions.Watermark, Map<float?, RenderedDocument
			>> renderCache;

		public WatermarkResolver(List<Pd4mlExtensions.Watermark> watermarks, HtmlEngine engine
			, Document doc)
		{
			placeholderFlags = new IdentityHashMap<Pd4mlExtensions.Watermark, bool?>();
			renderCache = new IdentityHashMap<Pd4mlExtensions.Watermark, Map<float?, RenderedDocument
				>>();
			this.watermarks = watermarks;
			this.engine = engine;
			document = doc;
			body = doc.GetBody();
		}

		public static bool IsPdfaBanner(Element e)
		{
			// A one-element array lets the visitor report its result back to this method.
			bool[] found = new bool[1];
			e.Traverse(new PdfaBannerFinder(found));
			return found[0];
		}

		/// <summary>Returns the watermarks applying to a page, given the total page count of a run.</summary>
		public virtual List<Pd4mlExtensions.Watermark> ForPage(int pageNum, int maxPage, bool
			 print)
		{
			List<Pd4mlExtensions.Watermark> result = new ArrayList<Pd4mlExtensions.Watermark>(watermarks
				.Size());
			// PDF/A banners are skipped unless the document's user data holds Boolean TRUE under
			// this key.
			bool bannersEnabled = JNumber.Equals(JBoolean.TRUE, document.GetUserData(baa.bgq.DO()));
			for (int index = 0; index < watermarks.Size(); index++)
			{
				Pd4mlExtensions.Watermark watermark = watermarks.Get(index);
				if (!bannersEnabled && IsPdfaBanner(watermark.element))
				{
					continue;
				}
				if (RallaLix.Engine.Util.Commons.PageInRange(pageNum, maxPage, watermark.scope) && watermark.AppliesTo(print))
				{
					result.Add(watermark);
				}
			}
			return result;
		}

		/// <summary>Renders one watermark for a page; placeholder watermarks are rendered per page.</summary>
		public virtual RenderedDocument Render(Pd4mlExtensions.Watermark w, string page, 
			string total, float width)
		{
			// The subtree scan runs once per watermark, and its result is cached.
			bool? hasPlaceholder = placeholderFlags.Get(w);
			if (hasPlaceholder == null)
			{
				hasPlaceholder = JBoolean.ValueOf(HasPlaceholder(w.element));
				placeholderFlags.Put(w, hasPlaceholder);
			}
			// Placeholder watermarks skip the cache, because each page needs its own page and
			// total values.
			if (JNumber.BooleanValue(hasPlaceholder))
			{
				return RenderCopy(w, page, total, width);
			}
			Map<float?, RenderedDocument> byWidth = renderCache.Get(w);
			if (byWidth == null)
			{
				byWidth = new HashMap<float?, RenderedDocument>(2);
				renderCache.Put(w, byWidth);
			}
			// The width is boxed as the key, so only exactly equal float widths share a cached
			// render.
			RenderedDocument rendered = byWidth.Get(JFloat.ValueOf(width));
			if (rendered == null)
			{
				rendered = RenderCopy(w, page, total, width);
				byWidth.Put(JFloat.ValueOf(width), rendered);
			}
			return rendered;
		}

		/// <summary>{@code true} when any element or text in the subtree carries a {@code "{page}"}/{@code "{pages}"} placeholder.
		/// 	</summary>
		/// <remarks>{@code true} when any element or text in the subtree carries a {@code "{page}"}/{@code "{pages}"} placeholder.
		/// 	</remarks>
		private static bool HasPlaceholder(Node node)
		{
			bool[] found = new bool[1];
			node.Traverse(new PlaceholderFinder(found));
			return found[0];
		}

		private RenderedDocument RenderCopy(Pd4mlExtensions.Watermark w, string page, string
			 total, float width)
		{
			Element element = w.element;
			Node parent = element.GetParent();
			// The siblings are copied before the DOM changes, so the element's original index can
			// be found later.
			List<Node> siblings = parent == null ? null : new ArrayList<Node>(parent.GetChildNodes());
			int position = siblings == null ? -1 : siblings.IndexOf(element);
			List<Node> bodyChildren = new ArrayList<Node>(body.GetChildNodes());
			string originalClass = element.GetAttribute(baa.bgq.hR());
			IdentityHashMap<TextNode, string> texts = new IdentityHashMap<TextNode, string>();
			IdentityHashMap<Element, Map<string, string>> attrs = new IdentityHashMap<Element, Map
				<string, string>>();
			// The snapshot is taken before the class change and the variable substitution below,
			// so Restore can undo both.
			Snapshot(element, texts, attrs);
			try
			{
				// The class attribute is prefixed; when the element had no class, a fixed value
				// takes the original's place.
				element.SetAttribute(baa.bgq.hR(), baa.bgq.aKw() + (originalClass == null ? baa.bgq.M() : originalClass));
				Map<string, string> variables = new HashMap<string, string>(2);
				variables.Put(baa.bgq.dk(), page);
				variables.Put(baa.bgq.dL(), total);
				// Placeholders in the element's text and attributes are replaced in place with
				// this page's values.
				TemplateVariables.Apply(element, variables, false);
				// The body temporarily holds only the watermark element, so the engine lays out
				// nothing else.
				body.RemoveAllChildren();
				body.AppendChild(element);
				// The height argument is the width with a floor of 1, so a zero or negative width
				// still gives a height of 1.
				return engine.Render(document, width, JMath.Max(1, width));
			}
			finally
			{
				// leave the shared DOM exactly as it was before this watermark was rendered
				body.RemoveAllChildren();
				// The element may have been a direct body child; it is dropped here so the next
				// step restores it at its own index.
				bodyChildren.Remove(element);
				body.AppendChildren(bodyChildren);
				if (parent != null && position >= 0)
				{
					// The index is capped at the current child count. For example, an index of 5
					// under a parent that now has 3 children inserts at 3.
					parent.InsertChild(JMath.Min(position, parent.GetChildCount()), element);
				}
				if (originalClass == null)
				{
					element.RemoveAttribute(baa.bgq.hR());
				}
				else
				{
					element.SetAttribute(baa.bgq.hR(), originalClass);
				}
				// Runs last, after the class reset, and brings back every attribute and text value
				// the snapshot saw.
				Restore(texts, attrs);
			}
		}

		private static void Snapshot(Node node, IdentityHashMap<TextNode, string> texts, 
			IdentityHashMap<Element, Map<string, string>> attrs)
		{
			node.Traverse(new StateRecorder(texts, attrs));
		}

		private static void Restore(IdentityHashMap<TextNode, string> texts, IdentityHashMap
			<Element, Map<string, string>> attrs)
		{
			foreach (Map.Entry<TextNode, string> textEntry in texts.EntrySet())
			{
				textEntry.GetKey().SetData(textEntry.GetValue());
			}
			foreach (Map.Entry<Element, Map<string, string>> attrEntry in attrs.EntrySet())
			{
				Element element = attrEntry.GetKey();
				Map<string, string> saved = attrEntry.GetValue();
				// Names are copied first, because removing attributes while iterating the live key
				// set would change it.
				List<string> currentNames = new ArrayList<string>(element.GetAttributes().KeySet());
				for (int index = 0; index < currentNames.Size(); index++)
				{
					string name = currentNames.Get(index);
					if (!saved.ContainsKey(name))
					{
						element.RemoveAttribute(name);
					}
				}
				// Saved values are written back, which also undoes any placeholder substitution in
				// attributes.
				foreach (Map.Entry<string, string> savedEntry in saved.EntrySet())
				{
					element.SetAttribute(savedEntry.GetKey(), savedEntry.GetValue());
				}
			}
		}

		public sealed class PdfaBannerFinder : NodeVisitor
		{
			public PdfaBannerFinder(bool[] found)
			{
				this.found = found;
			}

			public void Head(Node node)
			{
				if (node is Element)
				{
					string value = ((Element)node).GetAttribute(baa.bgq.hR());
					// Matches are OR-ed into the shared flag, so a later element without the
					// marker cannot clear an earlier hit.
					ref bool result = ref found[0];
					result |= (value != null && JString.Contains(value, baa.bgq.BkM()));
				}
			}

			public void Tail(Node node)
			{
			}

			public readonly bool[] found;
		}

		public sealed class PlaceholderFinder : NodeVisitor
		{
			public PlaceholderFinder(bool[] found)
			{
				this.found = found;
			}

			public void Head(Node node)
			{
				// Once a match is found, the remaining nodes are not examined.
				if (found[0])
				{
					return;
				}
				if (node is TextNode)
				{
					// Plain assignment works here because the flag is still false at this point.
					found[0] = TemplateVariables.HasPlaceholders(((TextNode)node).GetData());
					return;
				}
				if (node is Element)
				{
					foreach (string v in ((Element)node).GetAttributes().Values())
					{
						if (TemplateVariables.HasPlaceholders(v))
						{
							found[0] = true;
							return;
						}
					}
				}
			}

			public void Tail(Node node)
			{
			}

			public readonly bool[] found;
		}

		public sealed class StateRecorder : NodeVisitor
		{
			public StateRecorder(IdentityHashMap<TextNode, string> texts, IdentityHashMap<Element
				, Map<string, string>> attrs)
			{
				this.texts = texts;
				this.attrs = attrs;
			}

			public void Head(Node node)
			{
				if (node is TextNode)
				{
					TextNode text = (TextNode)node;
					texts.Put(text, text.GetData());
					return;
				}
				if (node is Element)
				{
					Element element = (Element)node;
					// The attribute map is copied, so later changes to the element do not alter
					// the snapshot.
					Map<string, string> copy = new HashMap<string, string>(element.GetAttributes());
					attrs.Put(element, copy);
				}
			}

			public void Tail(Node node)
			{
			}

			public readonly IdentityHashMap<TextNode, string> texts;

			public readonly IdentityHashMap<Element, Map<string, string>> attrs;
		}
	}
}
