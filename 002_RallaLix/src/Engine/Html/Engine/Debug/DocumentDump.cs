/*
 * Produces indented, markup-like text dumps of a rendered document for debugging. DumpDom walks
 * the element tree and, for each element that has a layout box, writes the style values that
 * differ from a fresh style resolution in place of the style attribute. DumpLayout walks the box
 * tree and writes each element box with its coordinates. Both build their text in one
 * StringBuilder with two spaces of indent per level, and they escape attribute values and text
 * before writing them.
 */
using System;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Engine.Html.Engine.Html;
using RallaLix.Engine.Html.Engine.Layout;
using RallaLix.Java.Lang;
using RallaLix.Java.Math;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Debug
{
    public sealed class DocumentDump
    {
        /// <summary>
        /// Text boxes in the layout dump are cut to this many characters after trimming.
        /// </summary>
        private const int MAX_TEXT_SNIPPET = 100;

        /// <summary>
        /// Coordinates beyond plus or minus this value are written as the bound itself.
        /// </summary>
        private const float DUMP_COORD_CLAMP = 1000000f;

        private DocumentDump()
        {
        }

        /// <summary>
        /// Returns an empty string when the document has no root element. Used styles come from the
        /// box tree and resolved styles from a separate resolver pass, and both maps are keyed by
        /// element identity so that equal-looking elements stay distinct.
        /// </summary>
        public static string DumpDom(RenderedDocument rendered, EngineConfig config)
        {
            Document document = rendered.GetDocument();
            Element root = document.GetDocumentElement();
            if (root == null)
            {
                return string.Empty;
            }
            Map<Element, ComputedStyle> used = new IdentityHashMap<Element, ComputedStyle>();
            CollectUsed(rendered.GetRootBox(), used);
            Map<Element, ComputedStyle> resolved = new IdentityHashMap<Element, ComputedStyle>();
            Resolve(root, null, BuildResolver(document, config, rendered), resolved);
            StringBuilder sb = new StringBuilder();
            WriteElement(root, used, resolved, 0, sb);
            return sb.ToString();
        }

        public static string DumpLayout(RenderedDocument rendered)
        {
            StringBuilder sb = new StringBuilder();
            WriteBox(rendered.GetRootBox(), 0, sb);
            return sb.ToString();
        }

        /// <summary>
        /// Keeps the style of the first box met for each element in a pre-order walk, so later
        /// boxes for the same element do not overwrite it.
        /// </summary>
        private static void CollectUsed(Box b, Map<Element, ComputedStyle> used)
        {
            if (b.element != null && !used.ContainsKey(b.element))
            {
                used.Put(b.element, b.style);
            }
            List<Box> children = b.GetChildren();
            for (int i = 0; i < children.Size(); i++)
            {
                CollectUsed(children.Get(i), used);
            }
        }

        /// <summary>
        /// The resolver gets a media context sized from the rendered document, the configured root
        /// font size and flags, and the user-agent sheet, plus the quirks sheet only for quirks
        /// documents.
        /// </summary>
        private static StyleResolver BuildResolver(Document document, EngineConfig config, RenderedDocument rendered)
        {
            StyleResolver resolver = new StyleResolver();
            resolver.SetMediaContext(new MediaContext(config.mediaType, rendered.GetWidth(), rendered.GetHeight()));
            resolver.SetRootFontSize(config.defaultFontSize);
            resolver.SetHonourPd4mlProperties(config.honourPd4mlProperties);
            resolver.SetRejectUnitlessLengthsOutsideQuirks(config.rejectUnitlessLengthsOutsideQuirks);
            resolver.AddStyleSheet(UserAgentStyleSheet.Get());
            if (document.IsQuirks())
            {
                resolver.AddStyleSheet(UserAgentStyleSheet.Quirks());
            }
            return resolver;
        }

        /// <summary>
        /// Parents are resolved before their children so each child inherits from its parent's
        /// computed style; the root starts with a null parent.
        /// </summary>
        private static void Resolve(Element e, ComputedStyle parentStyle, StyleResolver resolver, Map<Element, ComputedStyle> resolved)
        {
            ComputedStyle cs = resolver.StyleFor(e, parentStyle, false);
            resolved.Put(e, cs);
            List<Element> children = e.GetChildElements();
            for (int i = 0; i < children.Size(); i++)
            {
                Resolve(children.Get(i), cs, resolver, resolved);
            }
        }

        /// <summary>
        /// The element's own style attribute is always dropped; a style attribute appears only for
        /// elements that have a box and a non-empty difference.
        /// </summary>
        private static void WriteElement(Element e, Map<Element, ComputedStyle> used, Map<Element, ComputedStyle> resolved, int depth, StringBuilder sb)
        {
            Indent(sb, depth);
            string tag = e.GetTagName();
            sb.Append('<').Append(tag);
            foreach (Map.Entry<string, string> attr in e.GetAttributes().EntrySet())
            {
                if (!JString.EqualsIgnoreCase(attr.GetKey(), "style"))
                {
                    WriteAttr(sb, attr.GetKey(), attr.GetValue());
                }
            }
            ComputedStyle cs = used.Get(e);
            if (cs != null)
            {
                string diff = StyleDiffLine(cs, resolved.Get(e));
                if (JString.Length(diff) > 0)
                {
                    WriteAttr(sb, "style", diff);
                }
            }
            // Void elements are self-closed and their children are not written.
            if (HtmlParser.IsVoid(tag))
            {
                sb.Append(" />").Append('\n');
                return;
            }
            List<Node> kids = e.GetChildNodes();
            if (kids.IsEmpty())
            {
                sb.Append('>').Append("</").Append(tag).Append('>').Append('\n');
                return;
            }
            sb.Append('>').Append('\n');
            for (int i = 0; i < kids.Size(); i++)
            {
                Node n = kids.Get(i);
                if (n is Element)
                {
                    WriteElement((Element)n, used, resolved, depth + 1, sb);
                }
                else if (n is TextNode)
                {
                    // Whitespace-only text nodes are skipped; other text is written untrimmed on
                    // its own line.
                    string data = ((TextNode)n).GetData();
                    if (JString.Length(JString.Trim(data)) != 0)
                    {
                        Indent(sb, depth + 1);
                        sb.Append(EscapeText(data)).Append('\n');
                    }
                }
            }
            Indent(sb, depth);
            sb.Append("</").Append(tag).Append('>').Append('\n');
        }

        /// <summary>
        /// Checks every registered property, then the custom properties among the element's own
        /// values; the result looks like "color:red;margin-top:4px;".
        /// </summary>
        private static string StyleDiffLine(ComputedStyle cs, ComputedStyle resolved)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string name in PropertyRegistry.Names())
            {
                AppendDiff(sb, cs, resolved, name);
            }
            HashMap<string, object> own = new HashMap<string, object>(16);
            CollectionVariance.PutAll<string, object, string, CssValue>(own, cs.OwnValues());
            foreach (string name_1 in own.KeySet())
            {
                if (CssVariables.IsCustomProperty(name_1))
                {
                    AppendDiff(sb, cs, resolved, name_1);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// A missing value counts as the empty string, so a property present on only one side is
        /// reported, with an empty value when only the resolved side has it.
        /// </summary>
        private static void AppendDiff(StringBuilder sb, ComputedStyle cs, ComputedStyle resolved, string name)
        {
            CssValue uv = cs.Get(name);
            CssValue rv = resolved == null ? null : resolved.Get(name);
            string u = uv == null ? string.Empty : uv.CssText();
            string r = rv == null ? string.Empty : rv.CssText();
            if (!JString.Equals(u, r))
            {
                sb.Append(name).Append(':').Append(u).Append(';');
            }
        }

        private static void WriteBox(Box b, int depth, StringBuilder sb)
        {
            // Text boxes holding only whitespace are skipped; other text is trimmed, cut by Snip
            // and escaped.
            if (b is TextBox)
            {
                string t = ((TextBox)b).text;
                if (t != null && JString.Length(JString.Trim(t)) > 0)
                {
                    Indent(sb, depth);
                    sb.Append(EscapeText(Snip(t))).Append('\n');
                }
                return;
            }
            Element e = b.element;
            List<Box> children = b.GetChildren();
            // Boxes without an element are not written themselves; their children appear at the
            // same depth, as if they belonged to the enclosing element.
            if (e == null)
            {
                for (int i = 0; i < children.Size(); i++)
                {
                    WriteBox(children.Get(i), depth, sb);
                }
                return;
            }
            Indent(sb, depth);
            string tag = e.GetTagName();
            sb.Append('<').Append(tag);
            foreach (Map.Entry<string, string> attr in e.GetAttributes().EntrySet())
            {
                if (!JString.EqualsIgnoreCase(attr.GetKey(), "style"))
                {
                    WriteAttr(sb, attr.GetKey(), attr.GetValue());
                }
            }
            // Position and size are written as extra attributes after the element's own
            // attributes.
            WriteAttr(sb, "x", Number(b.x));
            WriteAttr(sb, "y", Number(b.y));
            WriteAttr(sb, "width", Number(b.width));
            WriteAttr(sb, "height", Number(b.height));
            if (children.IsEmpty())
            {
                sb.Append(" />").Append('\n');
                return;
            }
            sb.Append('>').Append('\n');
            for (int i_1 = 0; i_1 < children.Size(); i_1++)
            {
                WriteBox(children.Get(i_1), depth + 1, sb);
            }
            Indent(sb, depth);
            sb.Append("</").Append(tag).Append('>').Append('\n');
        }

        /// <summary>
        /// NaN is written unchanged; other values are clamped, rounded half-up to two decimals and
        /// given at least one decimal place. For example 12.345 becomes 12.35, 10 becomes 10.0
        /// because stripping the zeros leaves a scale of -1, and any zero, including -0.0, becomes
        /// 0.0.
        /// </summary>
        public static string Number(float v)
        {
            if (JFloat.IsNaN(v))
            {
                return JString.ValueOf(v);
            }
            v = JMath.Max(-DUMP_COORD_CLAMP, JMath.Min(DUMP_COORD_CLAMP, v));
            // Building the BigDecimal from the float's decimal string rather than its binary value
            // keeps 0.1 as 0.1 instead of a long expansion.
            BigDecimal bd = new BigDecimal(JFloat.ToString(v)).SetScale(2, RoundingMode.HALF_UP).StripTrailingZeros();
            if (bd.Scale() < 1)
            {
                bd = bd.SetScale(1);
            }
            return bd.Signum() == 0 ? "0.0" : bd.ToPlainString();
        }

        private static string Snip(string t)
        {
            string s = JString.Trim(t);
            if (JString.Length(s) <= MAX_TEXT_SNIPPET)
            {
                return s;
            }
            // For example, a 150-character text keeps its first 100 characters followed by "...".
            return JString.Substring(s, 0, MAX_TEXT_SNIPPET) + "...";
        }

        private static void Indent(StringBuilder sb, int n)
        {
            for (int i = 0; i < n; i++)
            {
                sb.Append("  ");
            }
        }

        private static void WriteAttr(StringBuilder sb, string k, string v)
        {
            sb.Append(' ').Append(k).Append("=\"").Append(Escape(v)).Append('"');
        }

        /// <summary>
        /// The ampersand is replaced first so that entities added by the later replacements are not
        /// escaped again; greater-than is left unchanged in attribute values.
        /// </summary>
        private static string Escape(string s)
        {
            return JString.Replace(JString.Replace(JString.Replace(JString.Replace(s, "&", "&amp;"), "<", "&lt;"), "\"", "&quot;"), "'", "&#39;");
        }

        /// <summary>
        /// Same as Escape but also escapes greater-than, for text content.
        /// </summary>
        private static string EscapeText(string s)
        {
            return JString.Replace(JString.Replace(JString.Replace(JString.Replace(JString.Replace(s, "&", "&amp;"), "\"", "&quot;"), "'", "&#39;"), "<", "&lt;"), ">", "&gt;");
        }
    }
}
