using RallaLix.Engine.Css.Util;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Css;

/// <summary>
/// Tests an attribute of the element: that it is there (operator 0), or that its value is equal
/// ('='), holds the word ('~'), is the value or starts with it and a hyphen ('|'), starts with
/// ('^'), ends with ('$') or contains ('*') the given text. A class selector is '~' on "class" and
/// an id selector '=' on "id"; the specificity is given by the parser.
/// </summary>
public class AttributeSelector : Selector
{
    private string attr;

    private char op;

    private string value;

    private int specificity;

    public AttributeSelector(string attr, char op, string value, int specificity)
    {
        this.attr = attr;
        this.op = op;
        this.value = value;
        this.specificity = specificity;
    }

    public override ElementMatcher GetElementMatcher()
    {
        return new AttributeElementMatcher(this);
    }

    public override int GetSpecificity()
    {
        return specificity;
    }

    public override void Serialize(PrintWriter out_)
    {
        out_.Print('[');
        out_.Print(attr);
        if (op != 0)
        {
            if (op != '=')
            {
                out_.Print(op);
            }
            out_.Print("=\"");
            out_.Print(value);
            out_.Print('"');
        }
        out_.Print(']');
    }

    public virtual bool Matches(string actual)
    {
        if (actual == null)
        {
            return false;
        }
        switch (op)
        {
            case '\0':
                return true;
            case '=':
                return JString.Equals(actual, value);
            case '~':
                StringTokenizer words = new StringTokenizer(actual, " \t\n\r\f");
                while (words.HasMoreTokens())
                {
                    if (JString.Equals(words.NextToken(), value))
                    {
                        return true;
                    }
                }
                return false;
            case '|':
                return JString.Equals(actual, value) || JString.StartsWith(actual, value + "-");
            case '^':
                return JString.Length(value) > 0 && JString.StartsWith(actual, value);
            case '$':
                return JString.Length(value) > 0 && JString.EndsWith(actual, value);
            case '*':
                return JString.Length(value) > 0 && JString.IndexOf(actual, value) >= 0;
        }
        return false;
    }

    private class AttributeElementMatcher : ElementMatcher
    {
        private AttributeSelector selector;

        public AttributeElementMatcher(AttributeSelector selector) : base(selector)
        {
            this.selector = selector;
        }

        public override void PopElement()
        {
        }

        public override MatchResult PushElement(string ns, string name, SMap attrs, int extras)
        {
            if ((extras & 1) != 0 || attrs == null)
            {
                return null;
            }
            object actual = attrs.Get(selector.attr);
            return selector.Matches(actual == null ? null : actual.ToString()) ? MatchResult.ALWAYS : null;
        }
    }
}
