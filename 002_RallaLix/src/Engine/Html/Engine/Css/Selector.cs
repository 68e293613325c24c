namespace RallaLix.Engine.Html.Engine.Css;

using RallaLix.Java.Lang;
using RallaLix.Java.Util;

/// <summary>
/// A parsed (simple) CSS selector: one or more compound selectors — element tag, id, class,
/// attribute and pseudo-class tests — joined by combinators, optionally ending with a
/// pseudo-element.
/// </summary>
public class Selector
{
    /// <summary>One compound selector: a run of simple selectors with no combinator between them.</summary>
    public class Compound
    {
        public string? tag;
        public string? id;
        public readonly List<string> classes;
        public readonly List<AttributeTest> attributes;
        public readonly List<PseudoClass> pseudoClasses;

        public Compound()
        {
            this.classes = new ArrayList<string>(0);
            this.attributes = new ArrayList<AttributeTest>(0);
            this.pseudoClasses = new ArrayList<PseudoClass>(0);
        }

        public virtual bool IsUniversal()
        {
            // A compound counts as universal only when it has no tests at all; an explicit "*" is
            // treated the same as a missing tag.
            return (tag == null || JString.Equals(tag, "*")) && id == null && (classes.IsEmpty()) && (attributes.IsEmpty()) && (pseudoClasses.IsEmpty());
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // A missing tag is printed as "*", so the text output always starts with a type
            // selector.
            sb.Append(tag == null ? "*" : tag);
            if (id != null)
            {
                sb.Append('#').Append(id);
            }
            foreach (string c in classes)
            {
                sb.Append('.').Append(c);
            }
            foreach (AttributeTest a in attributes)
            {
                sb.Append(a);
            }
            foreach (PseudoClass pc in pseudoClasses)
            {
                sb.Append(pc);
            }
            return sb.ToString();
        }
    }

    /// <summary>An attribute test, e.g. <c>[href]</c> or <c>[type="text" i]</c>.</summary>
    public class AttributeTest
    {
        public enum Op
        {
            EXISTS,
            EQUALS,
            INCLUDES,
            DASH_MATCH,
            PREFIX,
            SUFFIX,
            SUBSTRING,
        }

        public readonly string name;
        public readonly Op? op;
        public readonly string? value;
        public readonly bool caseInsensitive;

        public AttributeTest(string name, Op? op, string? value, bool ci)
        {
            this.name = name;
            this.op = op;
            this.value = value;
            this.caseInsensitive = ci;
        }

        public override string ToString()
        {
            // The value is omitted only for EXISTS. A null op also falls through to the "=" form
            // below.
            if (op == Op.EXISTS)
            {
                return "[" + name + "]";
            }
            string relation;
            switch (op)
            {
                case Op.INCLUDES: relation = "~="; break;
                case Op.DASH_MATCH: relation = "|="; break;
                case Op.PREFIX: relation = "^="; break;
                case Op.SUFFIX: relation = "$="; break;
                case Op.SUBSTRING: relation = "*="; break;
                default: relation = "="; break;
            }
            // The value is always printed in double quotes without escaping, and the " i" flag
            // goes before the closing bracket.
            return "[" + name + relation + '"' + value + '"' + (caseInsensitive ? " i" : "") + "]";
        }
    }

    /// <summary>A pseudo-class, e.g. <c>:first-child</c>, <c>:not(.a)</c> or <c>:nth-child(2n+1)</c>.</summary>
    public class PseudoClass
    {
        public readonly string name;
        /// <summary>The selectors inside the parens, if any.</summary>
        public List<Selector>? argument;
        /// <summary><c>a</c> in <c>an+b</c>.</summary>
        public int a;
        /// <summary><c>b</c> in <c>an+b</c>.</summary>
        public int b;
        /// <summary>A plain string argument, if any.</summary>
        public string? stringArgument;

        public PseudoClass(string name)
        {
            this.name = name;
        }

        public override string ToString()
        {
            // Only the name is printed; the selector list, the an+b numbers and the string
            // argument are not written back.
            return ":" + name;
        }
    }

    /// <summary>
    /// The combinator connecting this compound to the <em>rest</em> of the chain.
    /// </summary>
    public enum Combinator
    {
        DESCENDANT,
        CHILD,
        ADJACENT,
        SIBLING,
        NONE,
    }

    /// <summary>The key compound selector in this (sub)chain.</summary>
    public Compound key;
    /// <summary>The combinator joining <see cref="key"/> to the rest of the chain — or
    /// <see cref="Combinator.NONE"/> if this is the last compound in the chain.</summary>
    public Combinator? combinator;
    /// <summary>The rest of the chain, or <c>null</c> at its end.</summary>
    public Selector? next;
    /// <summary>The pseudo-element, such as <c>::before</c> or <c>::first-line</c>
    /// (without the leading colons). Null if there's none.</summary>
    public string? pseudoElement;
    public int specificity;

    /// <summary>
    /// A new selector starts as the end of its chain, with no combinator.
    /// </summary>
    public Selector()
    {
        this.combinator = Combinator.NONE;
    }

    public override string ToString()
    {
        List<Selector> reverse = new ArrayList<Selector>();
        // next points outward, from the key compound toward the rest of the chain, so the links
        // are collected first and then printed in reverse so the text reads left to right.
        for (Selector? s = this; s != null; s = s.next)
        {
            reverse.Add(s);
        }
        StringBuilder sb = new StringBuilder();
        // chain from innermost (this) back to outermost
        for (int i = reverse.Size() - 1; i >= 0; i--)
        {
            Selector sl = reverse.Get(i);
            sb.Append(sl.key);
            if (i > 0)
            {
                // The combinator between two printed compounds is stored on the inner one (index i
                // - 1), because a Selector's combinator joins its key to its next link.
                Combinator? c = reverse.Get(i - 1).combinator;
                switch (c)
                {
                    case Combinator.CHILD: sb.Append(" > "); break;
                    case Combinator.ADJACENT: sb.Append(" + "); break;
                    case Combinator.SIBLING: sb.Append(" ~ "); break;
                    // DESCENDANT, NONE and null all print as a single space.
                    default: sb.Append(' '); break;
                }
            }
        }
        // Only the pseudoElement of this (innermost) selector is printed; pseudoElement values on
        // the outer links are ignored.
        if (pseudoElement != null)
        {
            sb.Append("::").Append(pseudoElement);
        }
        return sb.ToString();
    }
}
