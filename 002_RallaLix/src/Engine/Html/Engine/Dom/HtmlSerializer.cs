/*
 * Turns a node tree back into HTML text. OuterHtml and InnerHtml read the owner document's custom
 * tag set, then Serialize recurses by node kind. Documents write only their children, and doctypes
 * and comments get fixed wrappers. Text is escaped unless its parent keeps raw text. Elements
 * write an opening tag with escaped attributes, then their children and a closing tag, except void
 * tags, which get neither. A captured element, whose single text child already holds its own
 * markup, is written out verbatim.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using JavaString = RallaLix.Java.Lang.JString;
using Tokens = baa.bgq;

namespace RallaLix.Engine.Html.Engine.Dom
{
    public sealed class HtmlSerializer
	{
		/// <summary>
		/// Tags in this set are written as an opening tag only; any children they have are not
		/// serialized.
		/// </summary>
		private static readonly Set<string> VoidTags = HtmlSerializer.SetOf(Tokens.aIp(), Tokens.aaK(), Tokens.aQt(), Tokens.aQU(), Tokens.akX()
			, Tokens.ajr(), Tokens.aKL(), Tokens.aQu(), Tokens.ale(), Tokens.aak(), Tokens.aaL(), Tokens.aQV()
			, Tokens.hr(), Tokens.aQv(), Tokens.alt(), Tokens.aMa(), Tokens.aQW(), Tokens.aQw());

		/// <summary>
		/// Text directly inside an element with one of these tags is written without escaping.
		/// </summary>
		private static readonly Set<string> RawTextTags = HtmlSerializer.SetOf(Tokens.aHQ(), Tokens.hR(), Tokens.BS()
			, Tokens.alE(), Tokens.aqG(), Tokens.aqg(), Tokens.aqA());

		private HtmlSerializer()
		{
		}

		private static Set<string> SetOf(params string[] names)
		{
			return Collections.UnmodifiableSet<string>(new HashSet<string>(Arrays.AsList
				(names)));
		}
		public static string OuterHtml(Node node)
		{
			StringBuilder sb = new StringBuilder();
			HtmlSerializer.Serialize(node, sb, HtmlSerializer.CustomTagsOf(node));
			return sb.ToString();
		}

		public static string InnerHtml(Node node)
		{
			StringBuilder sb = new StringBuilder();
			if (node is Element && HtmlSerializer.IsCaptured((Element)node, HtmlSerializer
				.CustomTagsOf(node)))
			{
				// For a captured element the inner markup is cut from the stored text, from just
				// after the first '>' up to the last occurrence of Tokens.pz(). If '>' is at 5 and
				// that match starts at 20, characters 6 to 19 are returned. Missing or misordered
				// markers yield Tokens.M().
				string data = ((TextNode)node.children.Get(0)).GetData();
				int open = JavaString.IndexOf(data, '>');
				int close = JavaString.LastIndexOf(data, Tokens.pz());
				if (open < 0 || close <= open)
				{
					return Tokens.M();
				}
				return JavaString.Substring(data, open + 1, close);
			}
			Set<string> customTags = HtmlSerializer.CustomTagsOf(node);
			for (int i = 0; i < node.children.Size(); i++)
			{
				HtmlSerializer.Serialize(node.children.Get(i), sb, customTags);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Reads the set the document stores as user data under Tokens.aAY(). A node with no
		/// document, or user data of another type, gets an empty set.
		/// </summary>
		private static Set<string> CustomTagsOf(Node node)
		{
			Document doc = node.GetOwnerDocument();
			object userData = doc == null ? null : doc.GetUserData(Tokens.aAY());
			if (!(userData is Set<string>))
			{
				return Collections.EmptySet<string>();
			}
			return (Set<string>)userData;
		}

		/// <summary>
		/// An element is captured when its tag is Tokens.jY() or a custom tag and it has exactly
		/// one child. That child must be a TextNode whose data starts, ignoring case, with
		/// Tokens.hS() followed by the tag name.
		/// </summary>
		public static bool IsCaptured(Element e, Set<string> customTags)
		{
			if (!e.Is_(Tokens.jY()) && !customTags.Contains(e.GetTagName()))
			{
				return false;
			}
			if (e.children.Size() != 1 || !(e.children.Get(0) is TextNode))
			{
				return false;
			}
			string data = ((TextNode)e.children.Get(0)).GetData();
			string prefix = Tokens.hS() + e.GetTagName();
			return JavaString.RegionMatches(data, true, 0, prefix, 0, JavaString.Length(prefix));
		}

		private static void Serialize(Node node, StringBuilder sb, Set<string> customTags)
		{
			if (node is Document)
			{
				for (int i = 0; i < node.children.Size(); i++)
				{
					HtmlSerializer.Serialize(node.children.Get(i), sb, customTags);
				}
				return;
			}
			if (node is DocumentType)
			{
				DocumentType doctype = (DocumentType)node;
				// An empty doctype name is replaced by Tokens.hO(). A system id follows the public
				// id with one prefix, or stands alone with a different prefix; the ids are not
				// escaped.
				sb.Append(Tokens.aRw()).Append(JavaString.Length(doctype.GetName()) == 0 ? Tokens.hO() : doctype.GetName
					());
				if (JavaString.Length(doctype.GetPublicId()) > 0)
				{
					sb.Append(Tokens.aRx()).Append(doctype.GetPublicId()).Append('"');
					if (JavaString.Length(doctype.GetSystemId()) > 0)
					{
						sb.Append(Tokens.aRY()).Append(doctype.GetSystemId()).Append('"');
					}
				}
				else
				{
					if (JavaString.Length(doctype.GetSystemId()) > 0)
					{
						sb.Append(Tokens.aRy()).Append(doctype.GetSystemId()).Append('"');
					}
				}
				sb.Append('>');
				return;
			}
			if (node is CommentNode)
			{
				// Comment data is written as is between the two fixed markers.
				sb.Append(Tokens.DC()).Append(((CommentNode)node).GetData()).Append(Tokens.Dc());
				return;
			}
			if (node is TextNode)
			{
				Node parent = node.GetParent();
				string text = ((TextNode)node).GetData();
				if (parent is Element)
				{
					// Text is kept raw when its parent's tag is in RawTextTags or passes
					// KeepsRawText; text whose parent is not an element is always escaped.
					if (HtmlSerializer.RawTextTags.Contains(((Element)parent).GetTagName()) || HtmlSerializer.KeepsRawText((Element
						)parent))
					{
						sb.Append(text);
						return;
					}
				}
				HtmlSerializer.Escape(text, sb, false);
				return;
			}
			if (node is Element)
			{
				Element element = (Element)node;
				// Captured elements skip tag and attribute output, because their text already
				// holds the full markup.
				if (HtmlSerializer.IsCaptured(element, customTags))
				{
					sb.Append(((TextNode)element.children.Get(0)).GetData());
					return;
				}
				string tag = element.GetTagName();
				sb.Append('<').Append(tag);
				foreach (Map.Entry<string, string> attribute in element.GetAttributes().EntrySet())
				{
					sb.Append(' ').Append(attribute.GetKey()).Append(Tokens.Kv());
					// Attribute values use attribute-mode escaping, preceded by Tokens.Kv() and
					// closed by a double quote.
					HtmlSerializer.Escape(attribute.GetValue(), sb, true);
					sb.Append('"');
				}
				sb.Append('>');
				// Void tags stop right after '>', so neither children nor a closing tag are
				// written.
				if (HtmlSerializer.VoidTags.Contains(tag))
				{
					return;
				}
				if (JavaString.Equals(tag, Tokens.aMU()) || JavaString.Equals(tag, Tokens.aHI()) || JavaString
					.Equals(tag, Tokens.aQz()))
				{
					// For these three tags, a newline is added when the first child is text
					// beginning with Tokens.BY().
					if (!element.children.IsEmpty() && element.children.Get(0) is TextNode && JavaString.StartsWith
						(((TextNode)element.children.Get(0)).GetData(), Tokens.BY()))
					{
						sb.Append('\n');
					}
				}
				for (int i = 0; i < element.children.Size(); i++)
				{
					HtmlSerializer.Serialize(element.children.Get(i), sb, customTags);
				}
				sb.Append(Tokens.pz()).Append(tag).Append('>');
			}
		}

		private static bool KeepsRawText(Element element)
		{
			return element.Is_(Tokens.aIo()) || element.Is_(Tokens.aii());
		}

		public static void Escape(string s, StringBuilder sb, bool attribute)
		{
			// '&' and U+00A0 get the same replacement in both modes, while '"', '<' and '>' get
			// replacements that depend on attribute. Each continue resumes the for loop, so a
			// replaced character is not also appended after the switch.
			for (int i = 0; i < JavaString.Length(s); i++)
			{
				char c = JavaString.CharAt(s, i);
				switch (c)
				{
					case '&':
					{
						sb.Append(Tokens.hv());
						continue;
					}
					case '\u00A0':
					{
						sb.Append(Tokens.aRZ());
						continue;
					}
					case '"':
					{
						sb.Append(attribute ? Tokens.kZ() : Tokens.Ci());
						continue;
					}
					case '<':
					{
						sb.Append(attribute ? Tokens.hS() : Tokens.hW());
						continue;
					}
					case '>':
					{
						sb.Append(attribute ? Tokens.CK() : Tokens.hw());
						continue;
					}
				}
				sb.Append(c);
			}
		}
    }
}
