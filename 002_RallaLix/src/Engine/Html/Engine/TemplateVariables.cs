/*
 * Replaces "[% name ]" placeholders with values from a map, either in one string or across a DOM
 * subtree. Substitute scans the string, and Apply walks the tree with a visitor that runs
 * Substitute on each text node and attribute and writes back only the values that changed.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using DocumentType = RallaLix.Engine.Html.Engine.Dom.DocumentType;
using Document = RallaLix.Engine.Html.Engine.Dom.Document;
using Element = RallaLix.Engine.Html.Engine.Dom.Element;
using Node = RallaLix.Engine.Html.Engine.Dom.Node;
using NodeVisitor = RallaLix.Engine.Html.Engine.Dom.NodeVisitor;
using TextNode = RallaLix.Engine.Html.Engine.Dom.TextNode;

namespace RallaLix.Engine.Html.Engine;

public sealed class TemplateVariables
{
    private TemplateVariables()
    {
    }

    /// <summary>
    /// Returns the input unchanged when it or the map is null or it contains no "[%". An unknown
    /// name is dropped if blankUnknown is set and otherwise kept verbatim.
    /// </summary>
    public static string Substitute(string text, Map<string, string> values, bool blankUnknown)
    {
        if (text == null || values == null || JString.IndexOf(text, "[%") < 0)
        {
            return text;
        }
        var sb = new StringBuilder(JString.Length(text));
        var from = 0;
        var n = JString.Length(text);
        while (from < n)
        {
            var start = JString.IndexOf(text, "[%", from);
            if (start < 0)
            {
                sb.Append(text, from, n);
                break;
            }
            // The name runs to the first ']' after the opener, so "[% a [% b ]" looks up "a [% b".
            var end = JString.IndexOf(text, ']', start + 2);
            // An opener with no closing ']' ends the scan, and the rest of the text is copied as
            // it is.
            if (end < 0)
            {
                sb.Append(text, from, n);
                break;
            }
            sb.Append(text, from, start);
            // Whitespace inside the brackets is trimmed, so "[%x]" and "[% x ]" look up the same
            // key.
            var name = JString.Trim(JString.Substring(text, start + 2, end));
            var value = values.Get(name);
            if (value != null)
            {
                sb.Append(value);
            }
            else if (!blankUnknown)
            {
                sb.Append(text, start, end + 1);
            }
            
            from = end + 1;
        }
        return sb.ToString();
    }

    /// <summary>
    /// The returned count is the number of text nodes and attributes changed, not the number of
    /// placeholders replaced.
    /// </summary>
    public static int Apply(Document doc, Map<string, string> values, bool blankUnknown)
    {
        return Apply((Node)doc, values, blankUnknown);
    }

    public static int Apply(Node root, Map<string, string> values, bool blankUnknown)
    {
        // An empty map returns 0 without a traversal, so blankUnknown then blanks nothing.
        if (root == null || values == null || values.IsEmpty())
        {
            return 0;
        }
        // A one-element array gives the visitor a counter it can increment and Apply can read
        // afterwards.
        var count = new int[1];
        root.Traverse(new Anon_NodeVisitor_1(values, blankUnknown, count));
        return count[0];
    }

    public static bool HasPlaceholders(string text)
    {
        if (text == null)
        {
            return false;
        }
        var start = JString.IndexOf(text, "[%");
        // Only the first "[%" is checked; true means a ']' follows it.
        return start >= 0 && JString.IndexOf(text, ']', start + 2) > start;
    }

    public sealed class Anon_NodeVisitor_1 : NodeVisitor
    {
        public readonly Map<string, string> values;

        public readonly bool blankUnknown;

        public readonly int[] count;

        public Anon_NodeVisitor_1(Map<string, string> values, bool blankUnknown, int[] count)
        {
            this.values = values;
            this.blankUnknown = blankUnknown;
            this.count = count;
        }

        public void Head(Node node)
        {
            if (node is TextNode)
            {
                var tn = (TextNode)node;
                var old = tn.GetData();
                var sub = TemplateVariables.Substitute(old, values, blankUnknown);
                if (!JString.Equals(sub, old))
                {
                    tn.SetData(sub);
                    count[0]++;
                }
            }
            else if (node is Element)
            {
                var el = (Element)node;
                // Loops over a copy of the attribute names, so setting attributes inside the loop
                // doesn't change the collection being walked.
                var keys = new ArrayList<string>(el.GetAttributes().KeySet());
                for (var i = 0; i < keys.Size(); i++)
                {
                    var name = keys.Get(i);
                    var old = el.GetAttribute(name);
                    var sub = TemplateVariables.Substitute(old, values, blankUnknown);
                    if (sub != null && !JString.Equals(sub, old))
                    {
                        el.SetAttribute(name, sub);
                        count[0]++;
                    }
                }
            }
        }

        /// <summary>
        /// All the work is done in Head, on the way down, so nothing is needed here.
        /// </summary>
        public void Tail(Node node)
        {
        }
    }
}
