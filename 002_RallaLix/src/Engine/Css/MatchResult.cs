namespace RallaLix.Engine.Css;

/// <summary>
/// The result of a match: ALWAYS for a plain match, a result naming a pseudo-element when the
/// match is for that pseudo-element of the element, and BLOCKED for an element a negation shuts
/// out, which counts as no match.
/// </summary>
public class MatchResult
{
    public static readonly MatchResult ALWAYS = new MatchResult(null);

    public static readonly MatchResult BLOCKED = new MatchResult(null);

    private string pseudoElement;

    public MatchResult(string pseudoElement)
    {
        this.pseudoElement = pseudoElement;
    }

    public virtual string GetPseudoElement()
    {
        return pseudoElement;
    }

    /// <summary>
    /// True for a result that is a match, that is neither null nor BLOCKED.
    /// </summary>
    public static bool Matched(MatchResult result)
    {
        return result != null && result != BLOCKED;
    }

    public override string ToString()
    {
        return pseudoElement == null ? "" : "::" + pseudoElement;
    }
}
