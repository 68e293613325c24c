/*
 * Wraps a compiled .NET Regex taken from Pattern and keeps Java-style match state over one input
 * string: the last match, the next search position, an optional region and the append position
 * used while building replacements. Matches, LookingAt and Find each set _match, which Group,
 * Start and End then read through CurrentMatch, throwing IllegalStateException when there is none.
 * Reset clears all of this state, and Region and Find(int) call it first, so they discard earlier
 * progress. Replacement strings pass through Pattern.EscapeReplacement before .NET sees them.
 */
namespace RallaLix.Java.Util.Regex;
using Lang;

/// <summary>
/// Performs match and pattern substitution operations against a given input,
/// using the .NET System.Text.RegularExpressions.Match class internally.
/// </summary>
public sealed class Matcher
{
    readonly Pattern _pattern;
    string _input;
    System.Text.RegularExpressions.Match? _match;
    int _appendPos;   // position for AppendReplacement
    int _searchPos;   // next position for Find()
    int _regionStart;
    int _regionEnd = -1; // -1 means end-of-input

    /// <summary>
    /// Resolves the -1 sentinel: with input length 10 and no region set, this yields 10.
    /// </summary>
    int RegionEnd_ => _regionEnd >= 0 ? _regionEnd : _input.Length;

    internal Matcher(Pattern p, string input) { _pattern = p; _input = input; }

    public Pattern Pattern() => _pattern;

    public bool Matches()
    {
        // Search all matches; take first that covers the whole input
        var m = _pattern.GetCompiledRegex().Match(_input);
        // Walks the unanchored matches until one starts at 0 and spans the whole input, because an
        // earlier shorter match could otherwise hide a full one.
        while (m.Success && (m.Index != 0 || m.Length != _input.Length))
            m = m.NextMatch();
        if (!m.Success)
        {
            // Retry with full anchors outside the top-level pattern
            var anchored = new System.Text.RegularExpressions.Regex(@"\A(?:" + _pattern.GetCompiledRegex() + @")\z", _pattern.GetCompiledRegex().Options);
            // The \A...\z wrapper forces backtracking into a full-length match that the scan did
            // not find; for example, pattern a|ab on "ab" finds only "a" unanchored, but matches
            // here.
            m = anchored.Match(_input);
        }
        _match = m.Success ? m : null;
        return m.Success;
    }

    public bool LookingAt()
    {
        var anchored = new System.Text.RegularExpressions.Regex(@"\A(?:" + _pattern.GetCompiledRegex() + @")", _pattern.GetCompiledRegex().Options);
        // The substring overload bounds the search to the region, so \A anchors at the region
        // start rather than at index 0.
        var m = anchored.Match(_input, _regionStart, RegionEnd_ - _regionStart);
        _match = m.Success ? m : null;
        return m.Success;
    }

    public bool Find()
    {
        // Java: after zero-length match at position P, next search starts at P+1
        if (_searchPos > RegionEnd_) { _match = null; return false; }
        var regex = _pattern.GetCompiledRegex();
        // Within a region the span is searched from the region start; earlier matches are skipped.
        var m = _regionStart == 0 && RegionEnd_ == _input.Length
            ? regex.Match(_input, _searchPos)
            : regex.Match(_input, _regionStart, RegionEnd_ - _regionStart);
        while (m.Success && m.Index < _searchPos) m = m.NextMatch();
        if (!m.Success) { _match = null; _searchPos = _input.Length + 1; return false; }
        _match = m;
        // Example: an empty match at index 3 sets the next search to 4, so Find advances instead
        // of returning the same empty match forever.
        _searchPos = m.Length == 0 ? m.Index + 1 : m.Index + m.Length;
        return true;
    }

    public bool Find(int start)
    {
        if (start < 0 || start > _input.Length)
            throw new System.IndexOutOfRangeException("Looking at position ");
        // Reset also drops any region, so this search runs over the whole input from start.
        Reset();
        _searchPos = start;
        return Find();
    }

    System.Text.RegularExpressions.Match CurrentMatch()
        => _match ?? throw new IllegalStateException("No match found");

    public string Group() => CurrentMatch().Value;

    public string? Group(int group)
    {
        var g = CurrentMatch().Groups[group];
        return g.Success ? g.Value : null;
    }

    public string? Group(string name)
    {
        var g = CurrentMatch().Groups[name];
        return g.Success ? g.Value : null;
    }

    /// <summary>
    /// GetGroupNumbers includes group 0, the whole match, hence the minus one.
    /// </summary>
    public int GroupCount() => _pattern.GetCompiledRegex().GetGroupNumbers().Length - 1;

    public int Start() => CurrentMatch().Index;

    public int Start(int group)
    {
        // Returns -1 for a group that did not take part in the match.
        if (!CurrentMatch().Groups[group].Success) return -1;
        return CurrentMatch().Groups[group].Index;
    }

    public int End() { var m = CurrentMatch(); return m.Index + m.Length; }

    public int End(int group)
    {
        if (!CurrentMatch().Groups[group].Success) return -1;
        return CurrentMatch().Groups[group].Index + CurrentMatch().Groups[group].Length;
    }

    public string ReplaceAll(string replacement)
        => _pattern.GetCompiledRegex().Replace(_input, RallaLix.Java.Util.Regex.Pattern.EscapeReplacement(replacement));

    public string ReplaceFirst(string replacement)
        => _pattern.GetCompiledRegex().Replace(_input, RallaLix.Java.Util.Regex.Pattern.EscapeReplacement(replacement), 1);

    public Matcher Reset() { _match = null; _appendPos = 0; _searchPos = 0; _regionStart = 0; _regionEnd = -1; return this; }

    public Matcher Region(int start, int end)
    {
        if (start < 0 || end < start || end > _input.Length)
            throw new System.IndexOutOfRangeException(
                "Region out of range");
        Reset();
        _regionStart = start;
        _regionEnd = end;
        return this;
    }

    public int RegionStart() => _regionStart;
    public int RegionEnd() => RegionEnd_;

    public Matcher Reset(string newInput) { _input = newInput; return Reset(); }

    public bool HitEnd()
        => _match == null || _match.Index + _match.Length == _input.Length;

    public Matcher AppendReplacement(Lang.StringBuilder sb, string replacement)
    {
        var m = CurrentMatch();
        // Copies the input between the previous append position and this match's start, then adds
        // the replacement, expanded by Match.Result against this match's groups.
        sb.Append(_input, _appendPos, m.Index);
        sb.Append(m.Result(RallaLix.Java.Util.Regex.Pattern.EscapeReplacement(replacement)));
        // The next AppendReplacement or AppendTail continues right after this match.
        _appendPos = m.Index + m.Length;
        return this;
    }

    public Lang.StringBuilder AppendTail(Lang.StringBuilder sb)
    {
        sb.Append(_input, _appendPos, _input.Length);
        return sb;
    }

    public static string QuoteReplacement(string s)
    {
        // Returns the same string when there is nothing to escape.
        if (s.IndexOf('\\') < 0 && s.IndexOf('$') < 0) return s;
        var sb = new System.Text.StringBuilder();
        // Example: $1\ becomes \$1\\, so neither character is read as a group reference or escape.
        foreach (char c in s) { if (c == '$' || c == '\\') sb.Append('\\'); sb.Append(c); }
        return sb.ToString();
    }
}
