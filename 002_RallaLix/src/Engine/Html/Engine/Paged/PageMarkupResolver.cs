/*
 * Renders the page-area markup (areas that can cover the top or bottom of pages) into separate
 * documents, picks which area applies to each page, and measures each area's height and width. The
 * constructor records where each area's element first appears in the body rendering, and Resolve
 * compares those offsets with a page position. HeightOf, Render and RenderFullPage all go through
 * RenderInternal, which caches results for markup without placeholders. RenderUncached moves the
 * area element into the page document's body, rewrites its class and placeholders, and renders it.
 * It then puts the document back as it was, even when rendering throws.
 */
using RallaLix.Awt;
using RallaLix.Engine.Html.Engine;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Engine.Html.Engine.Layout;
using RallaLix.Engine.Html.Engine.Pd4ml;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using static RallaLix.Engine.Html.Engine.Pd4ml.Pd4mlExtensions;

namespace RallaLix.Engine.Html.Engine.Paged
{
	/// <summary>
	/// Renders the top/bottom page-area markup blocks and tracks the rendered
	/// height per area.
	/// </summary>
	public class PageMarkupResolver
	{
		private readonly List<PageArea> areas;

		/// <summary>
		/// Holds the top y of each area's first box in the body rendering, in the same order as
		/// areas. Always-active areas get float.MinValue and pass every y test in Resolve. Areas
		/// with no boxes get float.MaxValue, so they never pass by position.
		/// </summary>
		private readonly float[] areaOffset;

		private readonly HtmlEngine engine;

		/// <summary>
		/// Scratch document whose body's children are swapped out for each area rendering and then
		/// put back.
		/// </summary>
		private readonly Document pageDoc;

		private readonly Element pageBody;

		/// <summary>
		/// Natural height per area, filled on the first HeightOf call; the key is the area alone,
		/// so later calls reuse it whatever contentWidth they pass.
		/// </summary>
		private readonly Map<PageArea, float?> measuredHeights = new HashMap<PageArea, 
			float?>(4);

		/// <summary>
		/// Per-area cache of renderings, keyed by width, page width and page height; only areas
		/// without placeholders use it.
		/// </summary>
		private readonly Map<PageArea, Map<string, RenderedDocument>> markupFlowCache
			 = new IdentityHashMap<PageArea, Map<string, RenderedDocument>>();

		/// <summary>
		/// Memoised result of IsMarkupFlow per area, so each element subtree is scanned once.
		/// </summary>
		private readonly Map<PageArea, bool?> dynamicCache = new IdentityHashMap<
			PageArea, bool?>();

		/// <summary>
		/// Delegates with no always-active set, so every area is placed by its body position.
		/// </summary>
		public PageMarkupResolver(List<PageArea> areas, RenderedDocument bodyRendering, HtmlEngine
			 engine, Document doc) : this(areas, bodyRendering, engine, doc, null)
		{
		}

		/// <summary>
		/// <paramref name="alwaysActive"/> lists the areas that cover every page,
		/// wherever they stand in the body.
		/// </summary>
		public PageMarkupResolver(List<PageArea> areas, RenderedDocument bodyRendering, HtmlEngine
			 engine, Document doc, Set<PageArea> alwaysActive)
		{
			this.areas = areas;
			this.engine = engine;
			this.pageDoc = doc;
			this.pageBody = doc.GetBody();
			this.areaOffset = new float[areas.Size()];
			for (int i = 0; i < areas.Size(); i++)
			{
				PageArea area = areas.Get(i);
				// Always-active areas are checked first and never need their body boxes.
				if (alwaysActive != null && alwaysActive.Contains(area))
				{
					// Covers every page.
					areaOffset[i] = float.MinValue;
					continue;
				}
				// Only the first box counts: an area spread over several boxes starts where its
				// first one does.
				List<Rectangle2D.Float> boxes = bodyRendering.BoxesOf(area.element);
				areaOffset[i] = boxes.IsEmpty() ? float.MaxValue : boxes.Get(0).y;
			}
		}

		/// <summary>
		/// Returns the area whose markup applies to <paramref name="pageNum"/>: the last
		/// one in scope that starts at or above <paramref name="y"/>; injected areas in
		/// scope take precedence.
		/// </summary>
		public virtual PageArea Resolve(int pageNum, int maxPage, float y)
		{
			PageArea matched = null;
			// Last area declared for the page wins (running headers: later declaration
			// overrides, body order defines precedence).
			for (int i = 0; i < areas.Size(); i++)
			{
				PageArea area = areas.Get(i);
				if (area.injected)
				{
					continue;
				}
				// A null scope means the area is not limited to particular pages.
				if (area.scope != null && !RallaLix.Engine.Util.Commons.PageInRange(pageNum, maxPage, area.scope))
				{
					continue;
				}
				if (areaOffset[i] <= y)
				{
					matched = area;
				}
			}
			// On page 1 nothing may start above y yet, so the first unscoped, non-injected area is
			// used even if it sits further down the body.
			if (matched == null && pageNum == 1)
			{
				// On the first page fall back to the first unscoped area.
				for (int i = 0; i < areas.Size(); i++)
				{
					PageArea area = areas.Get(i);
					if (!area.injected && area.scope == null)
					{
						matched = area;
						break;
					}
				}
			}
			// Injected areas in scope override the positional match, and the last one in the list
			// wins; the result is null when nothing matched at all.
			for (int i = 0; i < areas.Size(); i++)
			{
				PageArea area = areas.Get(i);
				if (!area.injected)
				{
					continue;
				}
				if (RallaLix.Engine.Util.Commons.PageInRange(pageNum, maxPage, area.scope))
				{
					matched = area;
				}
			}
			return matched;
		}

		/// <summary>
		/// Height of the page area markup, measured by rendering it; a declared height
		/// is used unless the markup needs more than half a point beyond it.
		/// </summary>
		public virtual float HeightOf(PageArea area, float contentWidth)
		{
			// The declared height is parsed from the area's height string and is null when absent
			// or not a number.
			float? declared = AutoHeight(area.height);
			float? measured = measuredHeights.Get(area);
			float natural;
			if (measured != null)
			{
				natural = (float)measured;
			}
			else
			{
				// Render the markup once to measure its natural height.
				RenderedDocument probe = Render(area, string.Empty, string.Empty, contentWidth);
				natural = MeasuredHeight(probe, area);
				measuredHeights.Put(area, natural);
			}
			if (declared == null)
			{
				return natural;
			}
			// The declared height wins unless the content overflows it noticeably: with 40
			// declared, a natural 40.3 returns 40 and a natural 41 returns 41.
			if (natural > declared + 0.5f)
			{
				return natural;
			}
			return declared.Value;
		}

		/// <summary>
		/// Natural height of the markup block as rendered (<see cref="RenderedDocument.GetHeight()"/>).
		/// For a forwarded document it is capped by the height of the area's own block.
		/// </summary>
		private static float MeasuredHeight(RenderedDocument rendering, PageArea area)
		{
			float raw = rendering.GetHeight();
			BlockBox rootBox = rendering.GetRootBox();
			Box becContainer = null;
			// Looks only at direct children of the root box for the first one whose element is the
			// box container.
			foreach (Box child in rootBox.children)
			{
				if (child.element != null && child.element.Is_(Pd4mlConstants.Pd4mlBoxContainer))
				{
					becContainer = child;
					break;
				}
			}
			// When neither the root nor that container has a definite forwarded-document height,
			// the full rendered height is used as is.
			if (!IsForwardedDoc(rootBox) && (becContainer == null || !IsForwardedDoc(becContainer
				)))
			{
				return raw;
			}
			Box matching = FindBlock(rootBox, area.element, 0);
			if (matching == null)
			{
				return raw;
			}
			// Measures the area's own block from its top and adds the container's bottom margin.
			// The min below keeps the result at or below the raw height.
			float rawHeight = BlockHeightFrom(matching, 0) + (becContainer != null ? becContainer
				.margin.bottom : 0);
			return JMath.Min(raw, rawHeight);
		}

		private static bool IsForwardedDoc(Box box)
		{
			return box.style != null && ComputedStyle.IsDefinite(box.style.Get(Pd4mlConstants
				.ForwardedDocHeightProperty));
		}

		/// <summary>
		/// Pre-order search for the box of <paramref name="element"/>; descends only into
		/// block boxes, up to depth 64.
		/// </summary>
		private static Box FindBlock(Box box, Element element, int depth)
		{
			// The match test runs before the depth cut, so a box at depth 65 can still be
			// returned, but it is not descended into.
			if (box.element == element)
			{
				return box;
			}
			if (depth > 64 || !(box is BlockBox))
			{
				return null;
			}
			foreach (Box child in ((BlockBox)box).children)
			{
				Box found = FindBlock(child, element, depth + 1);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>Height of a block subtree measured from its top edge; backstop depth 64.</summary>
		private static float BlockHeightFrom(Box box, int depth)
		{
			// Starts from the box's own margin-box bottom, then takes the maximum with every line
			// bottom and every child subtree.
			float bottom = box.MarginTop() + box.MarginHeight();
			if (depth > 64 || !(box is BlockBox))
			{
				return bottom;
			}
			BlockBox blockBox = (BlockBox)box;
			for (int i = 0; i < blockBox.lines.Size(); i++)
			{
				bottom = JMath.Max(bottom, blockBox.lines.Get(i).Bottom());
			}
			foreach (Box child in blockBox.children)
			{
				bottom = JMath.Max(bottom, BlockHeightFrom(child, depth + 1));
			}
			return bottom;
		}

		public virtual float WidthOf(PageArea area, float contentWidth)
		{
			// A width string that does not parse falls back to the content width, just as a
			// missing one does.
			if (area.width != null)
			{
				float? declared = AutoHeight(area.width);
				if (declared != null)
				{
					return declared.Value;
				}
			}
			return contentWidth;
		}

		private static float? AutoHeight(string value)
		{
			if (value == null)
			{
				return null;
			}
			try
			{
				// Trims the value, lowercases it with the English locale, removes all spaces and
				// parses the rest. Any text the parser rejects yields null, so callers treat the
				// value as undeclared.
				return RallaLix.Java.Lang.JFloat.ParseFloat(RallaLix.Java.Lang.JString.Replace(RallaLix.Java.Lang.JString.ToLowerCase(RallaLix.Java.Lang.JString.Trim
					(value), RallaLix.Java.Util.Locale.ENGLISH), " ", string.Empty));
			}
			catch (RallaLix.Java.Lang.NumberFormatException)
			{
				return null;
			}
		}

		/// <summary>
		/// Renders the area markup at <paramref name="width"/>; the height comes from the
		/// area's declared height when it has one.
		/// </summary>
		public virtual RenderedDocument Render(PageArea area, string page, string total, float
			 width)
		{
			// A page width and height of -1 mean width-only mode: no page box is written into the
			// style, and the height is taken from the declaration or the width.
			return RenderInternal(area, page, total, width, -1, -1);
		}

		public virtual RenderedDocument RenderFullPage(PageArea area, string page, string
			 total, float pageWidth, float pageHeight)
		{
			// In full-page mode the page width is both the render width and the page width.
			return RenderInternal(area, page, total, pageWidth, pageWidth, pageHeight);
		}

		/// <summary>
		/// True when the markup subtree or the area style holds template placeholders, so
		/// it has to be rendered per page; static markup is reused from the cache.
		/// </summary>
		private bool IsMarkupFlow(PageArea area)
		{
			bool? cached = dynamicCache.Get(area);
			if (cached == null)
			{
				// The visitor sets the one-element array, which lets it report a result from
				// inside the traversal.
				bool[] found = new bool[] { false };
				area.element.Traverse(new PlaceholderFinder(this, found));
				// Placeholders in the area style also make it dynamic, even when the subtree has
				// none.
				cached = found[0] || TemplateVariables.HasPlaceholders(area.style);
				dynamicCache.Put(area, cached);
			}
			return cached.Value;
		}

		private RenderedDocument RenderInternal(PageArea area, string page, string total, 
			float width, float pageWidth, float pageHeight)
		{
			Map<string, RenderedDocument> cache = null;
			// The key joins all three size values with '|', so the same area rendered at another
			// width or page size gets its own entry.
			string key = JString.ValueOf(width) + '|' + JString.ValueOf(pageWidth) + '|' + JString
				.ValueOf(pageHeight);
			// Dynamic areas leave cache null, so they are rendered fresh each time with their page
			// values.
			if (!IsMarkupFlow(area))
			{
				cache = markupFlowCache.Get(area);
				if (cache == null)
				{
					cache = new HashMap<string, RenderedDocument>();
					markupFlowCache.Put(area, cache);
				}
				RenderedDocument hit = cache.Get(key);
				if (hit != null)
				{
					return hit;
				}
			}
			RenderedDocument result = RenderUncached(area, page, total, width, pageWidth, pageHeight
				);
			// Null renderings are not stored, so a later call tries again.
			if (cache != null && result != null)
			{
				cache.Put(key, result);
			}
			return result;
		}

		private RenderedDocument RenderUncached(PageArea area, string page, string total, 
			float width, float pageWidth, float pageHeight)
		{
			Element element = area.element;
			Node parent = element.GetParent();
			// Remember the exact child position; restored with the rest of the swaps.
			List<Node> oldChildren = parent == null ? null : new ArrayList<Node>(parent.GetChildNodes
				());
			// The index is taken from a copy of the parent's children made before any change, so
			// the element can go back into the same slot.
			int oldIndex = oldChildren == null ? -1 : oldChildren.IndexOf(element);
			List<Node> oldPageBodyChildren = new ArrayList<Node>(pageBody.GetChildNodes());
			string oldClass = element.GetAttribute(Pd4mlConstants.MarkerAttrClass);
			Map<TextNode, string> oldText = new IdentityHashMap<TextNode, string>();
			Map<Element, Map<string, string>> oldAttrs = new IdentityHashMap<
				Element, Map<string, string>>();
			// Placeholder substitution below rewrites text and attributes in place, so the whole
			// subtree is saved first and restored in the finally block.
			Snapshot(element, oldText, oldAttrs);
			string oldPageClass = pageBody.GetAttribute(Pd4mlConstants.MarkerAttrClass);
			try
			{
				pageBody.SetAttribute(Pd4mlConstants.MarkerAttrClass, (oldPageClass == null ? string.Empty
					 : oldPageClass + Pd4mlConstants.MarkupClassBlock1) + Pd4mlConstants.MarkupClassBlock2
					);
				// In full-page mode the declared height is ignored; the page height fixes both the
				// style and the render height.
				float? declaredHeight = pageHeight > 0 ? null : AutoHeight(area.height);
				string baseStyle = pageHeight > 0 ? Pd4mlConstants.Pd4mlPageW + JString.ValueOf(pageWidth) 
					+ Pd4mlConstants.PageH + JString.ValueOf(pageHeight) + Pd4mlConstants.StyleSuffix : 
					declaredHeight != null ? Pd4mlConstants.Pd4mlPageH + JString.ValueOf(declaredHeight) + Pd4mlConstants
					.StyleSuffix : string.Empty;
				// The element's marker class is replaced outright; the old value is saved in
				// oldClass and put back afterwards.
				element.SetAttribute(Pd4mlConstants.MarkerAttrClass, Pd4mlConstants.MarkupClassPage3
					 + baseStyle + (area.style == null ? string.Empty : area.style));
				Map<string, string> values = new HashMap<string, string>(2);
				values.Put(Pd4mlConstants.PlaceholderPageNumber, page);
				values.Put(Pd4mlConstants.PlaceholderPageCount, total);
				// Writes the page number and page count into the subtree's placeholders; both are
				// empty strings for measurement renders.
				TemplateVariables.Apply(element, values, false);
				pageBody.RemoveAllChildren();
				// The area element becomes the body's only child, so the engine renders just this
				// markup.
				pageBody.AppendChild(element);
				float renderWidth = pageHeight > 0 ? pageWidth : width;
				// Without a page height or a declared height, the width stands in as the height,
				// with 1 as the floor: a width of 0.5 renders 1 high.
				float renderHeight = pageHeight > 0 ? pageHeight : declaredHeight != null ? (float
					)declaredHeight : JMath.Max(1.0f, width);
				return engine.Render(pageDoc, renderWidth, renderHeight);
			}
			finally
			{
				// Always restore the document, even if rendering throws.
				if (oldPageClass == null)
				{
					pageBody.RemoveAttribute(Pd4mlConstants.MarkerAttrClass);
				}
				else
				{
					pageBody.SetAttribute(Pd4mlConstants.MarkerAttrClass, oldPageClass);
				}
				// Restoring happens in order: first the body class, then the body's old children,
				// then the element goes back into its parent, then its class, texts and
				// attributes.
				pageBody.RemoveAllChildren();
				// The element is removed from the saved list because it goes back to its own
				// parent at the saved index below, which also covers a parent that is the body
				// itself.
				oldPageBodyChildren.Remove(element);
				pageBody.AppendChildren(oldPageBodyChildren);
				if (parent != null && oldIndex >= 0)
				{
					// The index is clamped to the parent's current child count so the insert stays
					// in range.
					parent.InsertChild(JMath.Min(oldIndex, parent.GetChildCount()), element);
				}
				if (oldClass == null)
				{
					element.RemoveAttribute(Pd4mlConstants.MarkerAttrClass);
				}
				else
				{
					element.SetAttribute(Pd4mlConstants.MarkerAttrClass, oldClass);
				}
				Restore(oldText, oldAttrs);
			}
		}

		private static void Snapshot(Node root, Map<TextNode, string> texts, Map
			<Element, Map<string, string>> attrs)
		{
			root.Traverse(new NodeSnapshotter(texts, attrs));
		}

		private static void Restore(Map<TextNode, string> texts, Map<Element
			, Map<string, string>> attrs)
		{
			foreach (Map.Entry<TextNode, string> e in texts.EntrySet())
			{
				e.GetKey().SetData(e.GetValue());
			}
			foreach (Map.Entry<Element, Map<string, string>> elementEntry in attrs.EntrySet
				())
			{
				Element element = elementEntry.GetKey();
				Map<string, string> snapshot = elementEntry.GetValue();
				// Attribute names are copied before the loop because attributes added during
				// rendering are removed while iterating. Saved values are then set back.
				List<string> names = new ArrayList<string>(element.GetAttributes().KeySet());
				for (int i = 0; i < names.Size(); i++)
				{
					string name = names.Get(i);
					if (!snapshot.ContainsKey(name))
					{
						element.RemoveAttribute(name);
					}
				}
				foreach (Map.Entry<string, string> entry in snapshot.EntrySet())
				{
					element.SetAttribute(entry.GetKey(), entry.GetValue());
				}
			}
		}

		public sealed class PlaceholderFinder : NodeVisitor
		{
			public PlaceholderFinder(PageMarkupResolver resolver, bool[] found)
			{
				this.resolver = resolver;
				this.found = found;
			}

			public void Head(Node node)
			{
				// Stops checking as soon as any placeholder has been found.
				if (found[0])
				{
					return;
				}
				if (node is TextNode)
				{
					// The flag is assigned, not OR-ed. This is sound only because of the early
					// return above once it is true.
					found[0] = TemplateVariables.HasPlaceholders(((TextNode)node).GetData());
				}
				else
				{
					if (node is Element)
					{
						foreach (string value in ((Element)node).GetAttributes().Values())
						{
							if (TemplateVariables.HasPlaceholders(value))
							{
								found[0] = true;
								return;
							}
						}
					}
				}
			}

			public void Tail(Node node)
			{
			}

			public readonly PageMarkupResolver resolver;

			public readonly bool[] found;
		}

		public sealed class NodeSnapshotter : NodeVisitor
		{
			public NodeSnapshotter(Map<TextNode, string> texts, Map<Element, 
				Map<string, string>> attrs)
			{
				this.texts = texts;
				this.attrs = attrs;
			}

			public void Head(Node node)
			{
				// Records each text node's data and a copy of each element's attribute map. The
				// copy is taken so later edits to the element do not change the snapshot.
				if (node is TextNode)
				{
					TextNode textNode = (TextNode)node;
					texts.Put(textNode, textNode.GetData());
				}
				else
				{
					if (node is Element)
					{
						Element elem = (Element)node;
						Map<string, string> attrMap = new HashMap<string, string>(elem.GetAttributes
							());
						attrs.Put(elem, attrMap);
					}
				}
			}

			public void Tail(Node node)
			{
			}

			public readonly Map<TextNode, string> texts;

			public readonly Map<Element, Map<string, string>> attrs;
		}
	}
}
