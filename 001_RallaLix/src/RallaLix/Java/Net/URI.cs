using System.Text;

namespace RallaLix.Java.Net;
using Lang;

/// <summary>
/// Minimal java.net.URI implementation.
/// Throws URISyntaxException only for control characters and other illegal characters.
/// </summary>
public sealed class URI: Comparable<URI>
{
    /// <summary>
    /// C0 controls, space, DEL and the listed delimiters; the constructor rejects any of them, and
    /// Escape percent-encodes them.
    /// </summary>
    static readonly char[] _illegalChars =
        Enumerable.Range(0, 0x20).Select(i => (char)i).Concat(
        new[] { ' ', '<', '>', '"', '{', '}', '|', '^', '`', '\\', '\u007F' }).ToArray();

    /// <summary>
    /// _str is the exact input and drives ToString, equality, hashing and query and fragment
    /// extraction; _uri stays null for relative or unparsable strings.
    /// </summary>
    readonly string _str;
    readonly global::System.Uri? _uri;

    /// <summary>
    /// Creates a URI by parsing a string.
    /// Illegal characters raise URISyntaxException.
    /// </summary>
    public URI(string str)
    {
        // Null input throws NullReferenceException rather than ArgumentNullException.
        _str = str ?? throw new System.NullReferenceException();
        int bad = str.IndexOfAny(_illegalChars);
        // Reports the first offending index, e.g. "a b" fails at index 1.
        if (bad >= 0) throw new URISyntaxException("Illegal character at index " + bad + ": " + str);
        // Try to parse as absolute URI (file: URIs are normalised first)
        if (global::Adapters.UriHelper.TryParseAbsolute(str, out var parsed) && str.Contains(':'))
            _uri = parsed;
    }

    /// <summary>Constructs a URI from individually provided components.</summary>
    public URI(string scheme, string? ssp, string? fragment)
        : this(scheme + ":" + Escape(ssp) + (fragment == null ? "" : "#" + Escape(fragment))) { }

    /// <summary>
    /// Each illegal character becomes '%' plus its code as two hex digits, e.g. space becomes
    /// "%20"; null and clean strings are returned unchanged.
    /// </summary>
    static string? Escape(string? a)
    {
        if (a == null || a.IndexOfAny(_illegalChars) < 0) return a;
        var sb = new System.Text.StringBuilder(a.Length + 16);
        foreach (char c in a)
            if (Array.IndexOf(_illegalChars, c) >= 0)
            {
                sb.Append('%');
                sb.Append(((int)c).ToString("X2"));
            }
            else sb.Append(c);
        return sb.ToString();
    }

    /// <summary>Creates a URI by parsing a string; throws <see cref="IllegalArgumentException"/> on error.</summary>
    public static URI Create(string str)
    {
        // Rewraps the syntax error as IllegalArgumentException, keeping its message and the
        // original as cause.
        try { return new URI(str); }
        catch (URISyntaxException e) { throw new IllegalArgumentException(e.Message, e); }
    }

    /// <summary>Tells whether or not this URI is absolute.</summary>
    public bool IsAbsolute() => _uri != null;

    /// <summary>Returns the scheme of this URI.</summary>
    public string? GetScheme() => _uri?.Scheme;

    /// <summary>Returns the host component of this URI.</summary>
    public string? GetHost() => _uri != null && _uri.HostNameType != UriHostNameType.Unknown
        ? _uri.Host : null;

    /// <summary>Returns the port component of this URI.</summary>
    public int GetPort() => _uri is { IsDefaultPort: false }
        ? _uri.Port : -1;

    /// <summary>Returns the decoded path component.</summary>
    public string? GetPath() => _uri is null
        ? global::System.Uri.UnescapeDataString(_str.Split('?', '#')[0])
        : global::System.Uri.UnescapeDataString(_uri.AbsolutePath);

    /// <summary>Returns the raw (percent-encoded) path component.</summary>
    public string? GetRawPath() => _uri is null
        ? _str.Split('?', '#')[0]
        : _uri.AbsolutePath;

    /// <summary>Returns the raw (percent-encoded) query component.</summary>
    public string? GetRawQuery()
    {
        // Taken from _str, so relative URIs have a query too: from the first '?' to the next '#',
        // e.g. "a?x=1#f" gives "x=1".
        int q = _str.IndexOf('?');
        if (q < 0) return null;
        int f = _str.IndexOf('#', q);
        return f >= 0 ? _str[(q+1)..f] : _str[(q+1)..];
    }

    /// <summary>Returns the raw (percent-encoded) authority component.</summary>
    public string? GetRawAuthority()
    {
        // An empty authority, as in an opaque URI, is reported as null.
        if (_uri is null || _uri.Authority.Length <= 0) return null;
        return _uri.Authority;
    }

    /// <summary>Returns the decoded query component.</summary>
    public string? GetQuery()
    {
        int q = _str.IndexOf('?');
        if (q < 0) return null;
        int f = _str.IndexOf('#', q);
        string rawQ = f >= 0 ? _str[(q+1)..f] : _str[(q+1)..];
        return global::System.Uri.UnescapeDataString(rawQ);
    }

    /// <summary>Returns the decoded fragment component.</summary>
    public string? GetFragment()
    {
        int f = _str.IndexOf('#');
        return f >= 0 ? global::System.Uri.UnescapeDataString(_str[(f+1)..]) : null;
    }

    /// <summary>Returns the scheme-specific part of this URI.</summary>
    public string GetSchemeSpecificPart()
    {
        // Text after the first colon before any '#', cut at the first '#'; with no such colon the
        // whole string up to '#'.
        int frag = _str.IndexOf('#');
        string head = frag >= 0 ? _str[..frag] : _str;
        int colon = head.IndexOf(':');
        return colon >= 0 ? head[(colon+1)..] : head;
    }

    /// <summary>Resolves the given string against this URI as a base.</summary>
    public URI Resolve(string str) => Resolve(new URI(str));

    /// <summary>Resolves the given URI against this URI as a base.</summary>
    public URI Resolve(URI uri)
    {
        // An absolute reference, or a relative base, returns the argument itself.
        if (uri.IsAbsolute() || _uri == null) return uri;
        if (uri._str.StartsWith("//"))
            return new URI(_uri.Scheme + ":" + uri._str);
        if (uri._str.StartsWith('/'))
        {
            string? auth = GetRawAuthority();
            return new URI(_uri.Scheme + ":" + (auth != null ? "//" + auth : "") + uri._str);
        }
        // Other relative references use System.Uri resolution for merging and dot segments.
        var resolved = new global::System.Uri(_uri, uri._str);
        // For a base written "file:/..." the result keeps that form: base "file:/tmp/a.html" with
        // "b.css" gives "file:/tmp/b.css".
        if (resolved.IsFile && !resolved.IsUnc
            && _str.StartsWith("file:", System.StringComparison.OrdinalIgnoreCase)
            && !_str.StartsWith("file://", System.StringComparison.OrdinalIgnoreCase))
            return new URI("file:" + resolved.GetComponents(UriComponents.Path | UriComponents.KeepDelimiter, UriFormat.UriEscaped)
                + resolved.GetComponents(UriComponents.Query | UriComponents.KeepDelimiter, UriFormat.UriEscaped)
                + resolved.GetComponents(UriComponents.Fragment | UriComponents.KeepDelimiter, UriFormat.UriEscaped));
        // Keeps the reference's own text when System.Uri leaves it unchanged; otherwise uses the
        // resolved string form.
        return new URI(resolved.OriginalString == uri._str ? uri._str : resolved.AbsoluteUri);
    }

    /// <summary>Normalizes this URI's path.</summary>
    public URI Normalize() => _uri != null ? new URI(_uri.AbsoluteUri) : this;

    /// <summary>Constructs a URL from this URI.</summary>
    public URL ToURL()
    {
        // Only absolute URIs convert; the URL is built from the original string.
        if (_uri == null) throw new IllegalArgumentException("URI is not absolute.");
        return new URL(_str);
    }

    /// <summary>Returns the content of this URI as a US-ASCII string.</summary>
    public string ToASCIIString() => _uri?.AbsoluteUri ?? _str;

    /// <summary>Compares the string forms of this URI and another.</summary>
    public int CompareTo(URI o) => JString.CompareTo(_str, o._str);

    /// <summary>Returns the content of this URI as a String.</summary>
    public override string ToString() => _str;

    /// <summary>Tests this URI for equality with another object.</summary>
    public override bool Equals(object? obj) => obj is URI u && u._str == _str;

    /// <summary>Returns a hashcode for this URI.</summary>
    public override int GetHashCode() => JString.GetHashCode(_str);
}
