/*
 * Wraps an engine element and answers DOM-style calls by delegating to it, adding argument checks
 * and rebuilding the class attribute from a de-duplicated set when classes change. Descendant
 * queries by tag, class or selector walk each child subtree with a small visitor that appends new
 * wrappers to a shared output list. Selector strings are parsed once per call and matched per
 * element. Script elements and tags listed in the owner document's custom-tag registry are opaque
 * when their only child is a text node holding their own markup; content writes on them rewrite
 * that text instead of child nodes.
 */
using RallaLix.Java.Util;
using System.Linq;
using RallaLix.Java.Util.Regex;
using RallaLix.Java.Io;
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Engine.Html.Engine.Html;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Java.Lang;


namespace RallaLix.Engine.Dom;

/// <summary>
/// Browser-API flavoured view of an engine element: DOM-style attribute, class and
/// selector helpers, checked casts on top of the engine's live element model.
/// </summary>
public class Element : Node {

    public Element(RallaLix.Engine.Html.Engine.Dom.Element node) : base(node) {}

    /// <summary>
    /// The constructor hands an engine element to the base, so this cast holds for wrappers built
    /// here; a new wrapper is made per lookup, so two wrappers of one node are distinct objects.
    /// </summary>
    private RallaLix.Engine.Html.Engine.Dom.Element El() {
		return (RallaLix.Engine.Html.Engine.Dom.Element)node;
	}

    /// <summary>The lower-cased tag name.</summary>
	public virtual string GetTagName() {
		return El().GetTagName();
	}

    /// <summary>Returns the value of the named attribute, or null if absent.</summary>
	public virtual string GetAttribute(string name) {
		return El().GetAttribute(name);
	}

    public virtual bool HasAttribute(string name) {
		return El().HasAttribute(name);
	}

    /// <summary>Sets the named attribute.</summary>
	public virtual void SetAttribute(string name, string value) {
		// SetId and SetClassName also pass through here, but they always supply a non-empty name,
		// so only direct callers can trigger this exception.
		if (name == null || JString.Length(name) == 0) {
			throw new RallaLix.Java.Lang.IllegalArgumentException("Attribute name must be non-empty");
		}
		El().SetAttribute(name, value);
	}

    /// <summary>Removes the named attribute, if present.</summary>
	public virtual void RemoveAttribute(string name) {
		El().RemoveAttribute(name);
	}

    /// <summary>All attributes as a name&#x2192;value map.</summary>
	public virtual RallaLix.Java.Util.Map<string, string> GetAttributes() {
		return El().GetAttributes();
	}

    /// <summary>The element id, or null if absent.</summary>
	public virtual string GetId() {
		return El().GetId();
	}

    /// <summary>Sets the element id.</summary>
	public virtual void SetId(string id) {
		SetAttribute("id", id);
	}

    /// <summary>The raw class attribute value, or empty if absent.</summary>
	public virtual string GetClassName() {
		// The empty default means callers never see null, even when the element has no class
		// attribute.
		return El().GetAttribute("class", "");
	}

    /// <summary>Sets the class attribute to the raw value given.</summary>
	public virtual void SetClassName(string className) {
		SetAttribute("class", className);
	}

    /// <summary>Read-only set of the element's class names in document order.</summary>
	public virtual Set<string> GetClassList() {
		// Builds a fresh snapshot, not a live view: duplicates collapse and first occurrences keep
		// their order, so "a b a" yields [a, b].
		return Collections.UnmodifiableSet(new LinkedHashSet<string>(Arrays.AsList(El().GetClassNames())));
	}

    /// <summary>Whether the element carries the given class.</summary>
	public virtual bool HasClass(string name) {
		return El().HasClass(name);
	}

    /// <summary>Appends the given class unless already present.</summary>
	public virtual void AddClass(string name) {
		// The snapshot is copied because GetClassList returns an unmodifiable set.
		Set<string> list = new LinkedHashSet<string>(GetClassList());
		// Add returns false for a class already present, and then the attribute is left untouched.
		// Otherwise the value is rewritten normalised: "a  b a" plus "c" becomes "a b c".
		if (list.Add(name)) {
			SetClassName(Join(list));
		}
	}

    public virtual void RemoveClass(string name) {
		Set<string> list = new LinkedHashSet<string>(GetClassList());
		// Removing the last class drops the attribute rather than leaving class=""; an absent
		// class writes nothing.
		if (list.Remove(name)) {
			if (list.IsEmpty()) {
				RemoveAttribute("class");
			} else {
				SetClassName(Join(list));
			}
		}
	}

    /// <summary>Adds the class if absent, removes it otherwise; returns whether it is now present.</summary>
    public virtual bool ToggleClass(string name) {
		// The return value reports the state after the change: true means the class was added.
		if (HasClass(name)) {
			RemoveClass(name);
			return false;
		} else {
			AddClass(name);
			return true;
		}
	}

    /// <summary>
    /// Joins in set iteration order with single spaces; an empty set gives "".
    /// </summary>
    private static string Join(Set<string> list) {
		StringBuilder sb = new StringBuilder();
		for (Iterator<string> it = list.Iterator(); it.HasNext(); ) {
			string cl = it.Next();
			if (sb.Length() > 0) {
				sb.Append(' ');
			}
			sb.Append(cl);
		}
		return sb.ToString();
	}

    /// <summary>The element children (Element nodes only).</summary>
	public virtual List<Element> GetChildren() {
		// An opaque element keeps its content as one text node, so it reports no element children.
		if (Opaque()) {
			return Collections.EmptyList<Element>();
		}
		return WrapAll(El().GetChildElements());
	}

    public virtual Element GetFirstElementChild() {
		List<Element> children = GetChildren();
		// The child list is rebuilt on each call, so these reflect the current tree.
		return children.IsEmpty() ? null : children.Get(0);
	}

    public virtual Element GetLastElementChild() {
		List<Element> children = GetChildren();
		return children.IsEmpty() ? null : children.Get(children.Size() - 1);
	}

    public virtual Element GetNextElementSibling() {
		// Sibling lookup goes straight to the engine node, with no opacity check.
		RallaLix.Engine.Html.Engine.Dom.Element el = node.GetNextElementSibling();
		return el == null ? null : new Element(el);
	}

    public virtual Element GetPreviousElementSibling() {
		RallaLix.Engine.Html.Engine.Dom.Element el = node.GetPreviousElementSibling();
		return el == null ? null : new Element(el);
	}

    /// <summary>All descendant elements with the given tag name, or all of them for "*".</summary>
    public virtual List<Element> GetElementsByTagName(string name) {
		// Visit starts at the children, so this element itself is never included.
		return ByTag(node, name);
	}

    public virtual List<Element> GetElementsByClassName(string names) {
		return ByClass(node, names);
	}

    /// <summary>First descendant matching the CSS selector list, or null.</summary>
	public virtual Element QuerySelector(string selectors) {
		// In first mode the visitor ignores every node after the first match, so the result has at
		// most one element.
		List<Element> found = Select(node, selectors, true);
		return found.IsEmpty() ? null : found.Get(0);
	}

    /// <summary>All descendants matching the CSS selector list, in document order.</summary>
	public virtual List<Element> QuerySelectorAll(string selectors) {
		return Select(node, selectors, false);
	}

    /// <summary>Whether this element itself matches the CSS selector list.</summary>
	public virtual bool Matches(string selectors) {
		// The selector is parsed on each call; an invalid one throws IllegalArgumentException.
		return Matches((RallaLix.Engine.Html.Engine.Dom.Element)node, ParseSelectors(selectors));
	}

    /// <summary>Nearest ancestor-or-self matching the CSS selector list, or null.</summary>
	public virtual Element Closest(string selectors) {
		List<Selector> sel = ParseSelectors(selectors);
		// Starts at this element and climbs while the node is an engine element. The loop ends at
		// a non-element parent, such as the document, or at null.
		for (RallaLix.Engine.Html.Engine.Dom.Node n = node; n is RallaLix.Engine.Html.Engine.Dom.Element; n = n.GetParent()) {
			if (Matches((RallaLix.Engine.Html.Engine.Dom.Element)n, sel)) {
				return new Element((RallaLix.Engine.Html.Engine.Dom.Element)n);
			}
		}
		return null;
	}

    /// <summary>Serialization of the children.</summary>
	public virtual string GetInnerHTML() {
		return HtmlSerializer.InnerHtml(node);
	}

    /// <summary>Replaces the children by parsing the given fragment as their element.</summary>
	public virtual void SetInnerHTML(string html) {
		string tag = GetTagName();
		// Three cases. Opaque content is stored verbatim, with null read as "". Raw-text tags take
		// the string as plain text, unparsed. All other tags are cleared and refilled with the
		// fragment parsed in this tag's context.
		if (Opaque() || IsOpaqueTag(tag)) {
			SetOpaqueRaw(html == null ? "" : html);
		} else if (JString.Equals(tag, "script") || JString.Equals(tag, "style") || JString.Equals(tag, "title") || JString.Equals(tag, "textarea") || JString.Equals(tag, "iframe") || JString.Equals(tag, "plaintext")) {
			SetTextContent(html);
		} else {
			node.RemoveAllChildren();
			foreach (RallaLix.Engine.Html.Engine.Dom.Node child in ParseFragment(html, tag)) {
				node.AppendChild(child);
			}
		}
	}

    /// <summary>Serialization including this element.</summary>
	public virtual string GetOuterHTML() {
		return ToHtml();
	}

    /// <summary>Replaces this element with the parsed fragment.</summary>
	public virtual void SetOuterHTML(string html) {
		// A detached element, or one whose parent is not an element, cannot be replaced and
		// throws.
		RallaLix.Engine.Html.Engine.Dom.Node parent = node.GetParent();
		if (!(parent is RallaLix.Engine.Html.Engine.Dom.Element)) {
			throw new RallaLix.Java.Lang.IllegalStateException("Element has no element parent");
		}
		// The index is read before removal so the parsed nodes land where this element was. With
		// index 2 and three nodes, they go to 2, 3 and 4 in order.
		int index = node.GetSiblingIndex();
		// The fragment is parsed in the parent's context, because the new nodes become the
		// parent's children.
		List<RallaLix.Engine.Html.Engine.Dom.Node> replacement = ParseFragment(html, ((RallaLix.Engine.Html.Engine.Dom.Element)parent).GetTagName());
		node.RemoveFromParent();
		for (int i = 0; i < replacement.Size(); i++) {
			parent.InsertChild(index + i, replacement.Get(i));
		}
	}

    /// <summary>
    /// For opaque elements the text is escaped, then stored as raw markup: "a&lt;b" is stored as
    /// "a&amp;lt;b".
    /// </summary>
    public override void SetTextContent(string text) {
        // Opaque elements keep their content as escaped raw markup.
        if (Opaque() || IsOpaqueTag(GetTagName())) {
            StringBuilder escaped = new StringBuilder();
            AppendText(text == null ? "" : text, escaped);
            SetOpaqueRaw(escaped.ToString());
            return;
        }
        base.SetTextContent(text);
    }

    public override bool Opaque() {
		// All must hold: the tag is opaque, there is exactly one child, it is a text node, and its
		// data starts with "<" plus the tag name, ignoring case. For tag "x-card", data "<X-CARD
		// id=\"1\">" passes, comparing the first 7 characters.
		return IsOpaqueTag(GetTagName()) && node.GetChildCount() == 1 && node.GetChild(0) is RallaLix.Engine.Html.Engine.Dom.TextNode && JString.RegionMatches(((RallaLix.Engine.Html.Engine.Dom.TextNode)node.GetChild(0)).GetData(), true, 0, "<" + GetTagName(), 0, JString.Length(GetTagName()) + 1);
	}

    private bool IsOpaqueTag(string tag) {
		return JString.Equals(tag, "script") || CustomElements().Contains(tag);
	}

    private void SetOpaqueRaw(string raw) {
		string prefix = null;
		// When already opaque, the existing start tag is reused verbatim up to its first '>'. For
		// data "<x-a b=\"1\">old</x-a>", '>' sits at 10, so the prefix is the first 11 characters.
		// A '>' that is missing, at index 0, or preceded by '/' forces a rebuild.
		if (Opaque()) {
			RallaLix.Engine.Html.Engine.Dom.TextNode text = (RallaLix.Engine.Html.Engine.Dom.TextNode)node.GetChild(0);
			string data = text.GetData();
			int close = JString.IndexOf(data, '>');
			if (close > 0 && JString.CharAt(data, close - 1) != '/') {
				prefix = JString.Substring(data, 0, close + 1);
			}
		}
		if (prefix == null) {
			// Rebuilds the start tag from the current attributes, with values escaped and
			// double-quoted.
			StringBuilder start = new StringBuilder("<").Append(GetTagName());
			for (Iterator<RallaLix.Java.Util.Map.Entry<string, string>> it = GetAttributes().EntrySet().Iterator(); it.HasNext(); ) {
				RallaLix.Java.Util.Map.Entry<string, string> attr = it.Next();
				start.Append(' ').Append(attr.GetKey()).Append("=\"");
				AppendAttributeValue(attr.GetValue(), start);
				start.Append('"');
			}
			prefix = start.Append('>').ToString();
		}
		node.RemoveAllChildren();
		// The end tag is appended here, so raw should hold only the inner content.
		node.AppendChild(new RallaLix.Engine.Html.Engine.Dom.TextNode(prefix + raw + "</" + GetTagName() + ">"));
	}

    private static void AppendText(string raw, StringBuilder dst) {
		// "&" is replaced first so the entities produced by later replacements are not escaped
		// again.
		dst.Append(raw.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;"));
	}

    private static void AppendAttributeValue(string raw, StringBuilder dst) {
		// Escapes only what would end or confuse a double-quoted attribute value.
		dst.Append(raw.Replace("&", "&amp;").Replace("\"", "&quot;"));
	}

    private RallaLix.Java.Util.Set<string> CustomElements() {
		RallaLix.Engine.Html.Engine.Dom.Document doc = node.GetOwnerDocument();
		object reg = doc == null ? null : doc.GetUserData(RallaLix.Engine.Html.Engine.Dom.Document.CUSTOM_TAG_NAMES);
		// Without an owner document, or when the registry value is not a set, the result is empty,
		// and only script counts as opaque.
		return reg is RallaLix.Java.Util.Set<string> ? (RallaLix.Java.Util.Set<string>)reg : Collections.EmptySet<string>();
	}

    private List<RallaLix.Engine.Html.Engine.Dom.Node> ParseFragment(string html, string context) {
		RallaLix.Engine.Html.Engine.Dom.Document doc = node.GetOwnerDocument();
		// The quirks flag is false when the element has no owner document.
		return RallaLix.Engine.Html.Engine.Html.HtmlParser.ParseFragment(html, context, CustomElements(), doc != null && doc.IsQuirks());
	}

    /// <summary>Wraps a list of engine elements into their browser-API facades, in order.</summary>
	public static List<Element> WrapAll(List<RallaLix.Engine.Html.Engine.Dom.Element> list) {
		// The list is pre-sized and keeps the input order.
		List<Element> result = new ArrayList<Element>(list.Size());
		for (int i = 0; i < list.Size(); i++) {
			result.Add(new Element(list.Get(i)));
		}
		return result;
	}

    /// <summary>Descendant elements of the given node with the given tag name, or all of them for "*" or null.</summary>
    public static List<Element> ByTag(RallaLix.Engine.Html.Engine.Dom.Node root, string name) {
		// Lower-cases with the English locale so locale-specific case rules cannot change the
		// name. Null is treated as "*".
		string want = name == null ? "*" : JString.ToLowerCase(name, Locale.ENGLISH);
		List<Element> out_ = new ArrayList<Element>();
		Visit(root, new Anon_NodeVisitor_1(want, out_));
		return out_;
	}

    public static List<Element> ByClass(RallaLix.Engine.Html.Engine.Dom.Node root, string names) {
		// " a  b " splits into ["a", "b"], and an element must carry both. A null, empty or blank
		// string gives no names, or a single empty one, and the list returns empty.
		string[] want = names == null ? new string[0] : JString.Split(JString.Trim(names), "\\s+");
		List<Element> out_ = new ArrayList<Element>();
		if (want.Length == 0 || (JString.Length(want[0])) == 0) {
			return out_; }
        Visit(root, new Anon_NodeVisitor_2(want, out_));
		return out_;
	}

    public static List<Element> Select(RallaLix.Engine.Html.Engine.Dom.Node root, string selectors, bool first) {
		List<Selector> sel = ParseSelectors(selectors);
		List<Element> out_ = new ArrayList<Element>();
		Visit(root, new Anon_NodeVisitor_3(first, out_, sel));
		return out_;
	}

    private static void Visit(RallaLix.Engine.Html.Engine.Dom.Node scope, RallaLix.Engine.Html.Engine.Dom.NodeVisitor v) {
		// Each child subtree is traversed in turn, so the root takes no part in matching.
		for (int i = 0; i < scope.GetChildCount(); i++) {
			scope.GetChild(i).Traverse(v);
		}
	}

    public static List<Selector> ParseSelectors(string selectors) {
		List<Selector> sel = null;
		try {
			// Null or blank input, a parser exception, an empty result and a null entry all end in
			// the same IllegalArgumentException naming the input.
			sel = selectors == null || JString.IsEmpty(JString.Trim(selectors)) ? null : RallaLix.Engine.Html.Engine.Css.SelectorParser.Parse(selectors);
		} catch (RallaLix.Java.Lang.RuntimeException) {
			sel = null;
		}
		if (sel == null || sel.IsEmpty() || sel.Contains(null)) {
			throw new RallaLix.Java.Lang.IllegalArgumentException("Not a valid selector: " + selectors);
		}
		return sel;
	}

    /// <summary>Whether the element matches any of the given selectors.</summary>
	public static bool Matches(RallaLix.Engine.Html.Engine.Dom.Element e, List<Selector> sel) {
		// A selector list matches if any selector does, checking in order and stopping at the
		// first hit.
		for (int i = 0; i < sel.Size(); i++) {
			if (SelectorMatcher.Matches(sel.Get(i), e)) {
				return true;
			}
		}
		return false;
	}

    public sealed class Anon_NodeVisitor_1 : RallaLix.Engine.Html.Engine.Dom.NodeVisitor {
		public readonly string want;
		public readonly List<Element> out_;
		public Anon_NodeVisitor_1(string want, List<Element> out_) {
			this.want = want;
			this.out_ = out_;
		}
        public void Head(RallaLix.Engine.Html.Engine.Dom.Node n) {
            if (n is RallaLix.Engine.Html.Engine.Dom.Element) {
                // "*" accepts every element; other names must equal the engine tag name exactly.
                if (JString.Equals(want, "*") || JString.Equals(((RallaLix.Engine.Html.Engine.Dom.Element)n).GetTagName(), want)) {
					out_.Add(new Element((RallaLix.Engine.Html.Engine.Dom.Element)n));
				}
			}
		}
        public void Tail(RallaLix.Engine.Html.Engine.Dom.Node n) {}
    }

    public sealed class Anon_NodeVisitor_2 : RallaLix.Engine.Html.Engine.Dom.NodeVisitor {
		public readonly string[] want;
		public readonly List<Element> out_;
		public Anon_NodeVisitor_2(string[] want, List<Element> out_) {
			this.want = want;
			this.out_ = out_;
		}
        public void Head(RallaLix.Engine.Html.Engine.Dom.Node n) {
            if (n is RallaLix.Engine.Html.Engine.Dom.Element) {
                // Every requested class must be present; the first missing one rejects the
                // element.
                foreach (string cl in want) {
					if (!((RallaLix.Engine.Html.Engine.Dom.Element)n).HasClass(cl)) {
						return; }
				}
				out_.Add(new Element((RallaLix.Engine.Html.Engine.Dom.Element)n));
			}
            return; }
        public void Tail(RallaLix.Engine.Html.Engine.Dom.Node n) {}
    }

    public sealed class Anon_NodeVisitor_3 : RallaLix.Engine.Html.Engine.Dom.NodeVisitor {
		public readonly bool first;
		public readonly List<Element> out_;
		public readonly List<Selector> sel;
		public Anon_NodeVisitor_3(bool first, List<Element> out_, List<Selector> sel) {
			this.first = first;
			this.out_ = out_;
			this.sel = sel;
		}
        public void Head(RallaLix.Engine.Html.Engine.Dom.Node n) {
            // Once first mode has collected a match, later nodes are skipped without being tested.
            if (!first || out_.IsEmpty()) {
                if (n is RallaLix.Engine.Html.Engine.Dom.Element && Matches((RallaLix.Engine.Html.Engine.Dom.Element)n, sel)) {
					out_.Add(new Element((RallaLix.Engine.Html.Engine.Dom.Element)n));
				}
			}
		}
        public void Tail(RallaLix.Engine.Html.Engine.Dom.Node n) {}
    }
}
