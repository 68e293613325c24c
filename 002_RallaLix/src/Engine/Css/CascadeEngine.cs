using RallaLix.Engine.Css.Util;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Css;

/// <summary>
/// Applies style sheets to a document that is walked element by element: PushElement at each
/// element start, PopElement at its end. For each pushed element the matching rules are applied in
/// cascade order (normal declarations by specificity and then source order, then the !important
/// ones the same way); inline styles and HTML attributes are applied to the current element
/// afterwards.
/// </summary>
public class CascadeEngine
{
    private ArrayList<Entry> entries = new ArrayList<Entry>();

    /// <summary>
    /// The open elements as pushed, so that a rule added in the middle of the walk can catch up.
    /// </summary>
    private ArrayList<object[]> open = new ArrayList<object[]>();

    private Stack<CascadeResult> results = new Stack<CascadeResult>();

    private HashMap<string, InlineRule> cachedStyles = new HashMap<string, InlineRule>();

    /// <summary>
    /// Adds the rules of a sheet, including those in its @media blocks. The media set is the one
    /// the sheet was given for; the caller has already found it served.
    /// </summary>
    public virtual void Add(CSSStylesheet sheet, Set<object> media)
    {
        Iterator<object> it = sheet.Statements();
        while (it.HasNext())
        {
            AddStatement(it.Next());
        }
    }

    private void AddStatement(object statement)
    {
        if (statement is SelectorRule)
        {
            SelectorRule rule = (SelectorRule)statement;
            for (int i = 0; rule.selectors != null && i < rule.selectors.Length; i++)
            {
                Entry entry = new Entry(rule.selectors[i].GetElementMatcher(), rule, rule.selectors[i].GetSpecificity());
                for (int k = 0; k < open.Size(); k++)
                {
                    object[] e = open.Get(k);
                    entry.matcher.PushElement((string)e[0], (string)e[1], (SMap)e[2], (int)e[3]);
                }
                entries.Add(entry);
            }
        }
        else if (statement is MediaRule)
        {
            Iterator<object> it = ((MediaRule)statement).statements.Iterator();
            while (it.HasNext())
            {
                AddStatement(it.Next());
            }
        }
    }

    public virtual void PushElement(string ns, string name, SMap attrs, int extras)
    {
        open.Add(new object[] { ns, name, attrs, extras });
        ArrayList<Entry> matched = new ArrayList<Entry>();
        ArrayList<string> pseudo = new ArrayList<string>();
        for (int i = 0; i < entries.Size(); i++)
        {
            Entry entry = entries.Get(i);
            MatchResult r = entry.matcher.PushElement(ns, name, attrs, extras);
            if (MatchResult.Matched(r))
            {
                // Insertion keeps the list sorted by specificity; equal ones stay in source order.
                int at = matched.Size();
                while (at > 0 && matched.Get(at - 1).specificity > entry.specificity)
                {
                    at--;
                }
                matched.Add(at, entry);
                pseudo.Add(at, r.GetPseudoElement());
            }
        }
        CascadeResult result = new CascadeResult();
        for (int pass = 0; pass < 2; pass++)
        {
            for (int i = 0; i < matched.Size(); i++)
            {
                SelectorRule rule = matched.Get(i).rule;
                ElementProperties props = result.GetProperties();
                InlineRule set = pseudo.Get(i) == null ? props.GetPropertySet() : props.GetPropertySetForPseudoElement(pseudo.Get(i));
                Iterator<object> names = rule.Properties();
                while (names.HasNext())
                {
                    string property = (string)names.Next();
                    object value = rule.Get(property);
                    if ((value is CSSImportant) == (pass == 1))
                    {
                        set.Set(property, value);
                    }
                }
            }
        }
        results.Push(result);
    }

    public virtual void PopElement()
    {
        for (int i = 0; i < entries.Size(); i++)
        {
            entries.Get(i).matcher.PopElement();
        }
        if (!results.IsEmpty())
        {
            results.Pop();
            open.Remove(open.Size() - 1);
        }
    }

    /// <summary>
    /// The result for the element pushed last; an empty one when no element is open.
    /// </summary>
    public virtual CascadeResult GetCascadeResult()
    {
        return results.IsEmpty() ? new CascadeResult() : results.Peek();
    }

    /// <summary>
    /// Applies a style attribute to the current element. It overrides what the sheets set, except
    /// !important declarations, which only an !important inline declaration overrides.
    /// </summary>
    public virtual void ApplyInlineRule(InlineRule rule)
    {
        if (rule == null)
        {
            return;
        }
        InlineRule set = GetCascadeResult().GetProperties().GetPropertySet();
        Iterator<object> names = rule.Properties();
        while (names.HasNext())
        {
            string property = (string)names.Next();
            object value = rule.Get(property);
            if (!(set.Get(property) is CSSImportant) || value is CSSImportant)
            {
                set.Set(property, value);
            }
        }
    }

    /// <summary>
    /// Applies a presentational HTML attribute to the current element: any style rule that set
    /// the property wins over it.
    /// </summary>
    public virtual void ApplyHtmlAttribute(string name, object value)
    {
        InlineRule set = GetCascadeResult().GetProperties().GetPropertySet();
        if (set.Get(name) == null)
        {
            set.Set(name, value);
        }
    }

    public virtual InlineRule GetCachedStyle(string style)
    {
        return cachedStyles.Get(style);
    }

    public virtual void AddCachedStyle(string style, InlineRule rule)
    {
        cachedStyles.Put(style, rule);
    }

    public virtual void ResetCachedStyles()
    {
        cachedStyles.Clear();
    }

    private class Entry
    {
        public ElementMatcher matcher;

        public SelectorRule rule;

        public int specificity;

        public Entry(ElementMatcher matcher, SelectorRule rule, int specificity)
        {
            this.matcher = matcher;
            this.rule = rule;
            this.specificity = specificity;
        }
    }
}
