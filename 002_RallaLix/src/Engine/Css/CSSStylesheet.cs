using RallaLix.Java.Util;

namespace RallaLix.Engine.Css;

/// <summary>
/// A parsed style sheet: its statements (rules, @media, @page, @font-face, @import and @namespace
/// rules) in source order.
/// </summary>
public class CSSStylesheet
{
    private ArrayList<object> statements = new ArrayList<object>();

    public virtual void Add(object statement)
    {
        statements.Add(statement);
    }

    /// <summary>
    /// The iterator may remove statements from the sheet.
    /// </summary>
    public virtual Iterator<object> Statements()
    {
        return statements.Iterator();
    }
}
