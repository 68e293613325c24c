/*
 * Turns raw MIME data, either a mail message or a saved web archive, into a single HTML document,
 * and can also sniff whether a byte buffer looks like such data. The bytes are read as Latin-1,
 * one char per byte, so header scanning works on a string and the original bytes can be recovered
 * later. ParsePart builds a tree of Part objects: multipart bodies are split by ParseMultipart,
 * and embedded messages are parsed again into Part.nested. HandlePart indexes each message's
 * leaves by content id and location in a Message. RenderPart then picks what to show and writes
 * HTML or plain text into a shared Output and a body builder, turning references between parts
 * into data URIs or inlined text. ToHtml finally wraps the collected doctype, head, title and
 * body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using Pattern = RallaLix.Java.Util.Regex.Pattern;
using Matcher = RallaLix.Java.Util.Regex.Matcher;

namespace RallaLix.Engine.Html.Doc.Util;

/// <summary>Sniffs and extracts HTML from MIME messages and multipart/related web archives.</summary>
public sealed class MimeDocument
{
    /// <summary>Reads of a MIME document that was not detected as such.</summary>
    public const int NOT_MIME = 0;

    /// <summary>Reads of a MIME document that is a message.</summary>
    public const int MESSAGE = 1;

    /// <summary>Reads of a MIME document that is a web page.</summary>
    public const int WEB_PAGE = 2;

    public const int SNIFF_LENGTH = 8192;

    /// <summary>
    /// Caps how deeply ParsePart descends into nested multipart bodies and embedded messages. Parts
    /// at this depth keep their headers but get no children and no nested message, so they render
    /// as leaves.
    /// </summary>
    private const int MaxDepth = 40;

    /// <summary>
    /// Boundaries at least this long are accepted by ParseMultipart even when the delimiter does
    /// not start a line.
    /// </summary>
    private const int LongBoundaryLength = 16;

    /// <summary>
    /// All patterns are compiled once and shared by every call. Their matchers are created per use,
    /// so concurrent conversions share no matcher state.
    /// </summary>
    private static readonly Pattern EncodedWordPattern = Pattern.Compile(baa.bgq.aVT());
    private static readonly Pattern ReferencePattern = Pattern.Compile(baa.bgq.aVt());
    private static readonly Pattern LeadingTagPattern = Pattern.Compile(baa.bgq.aVU());
    private static readonly Pattern MediaPattern = Pattern.Compile(baa.bgq.aVu());
    private static readonly Pattern HrefPattern = Pattern.Compile(baa.bgq.aVV());
    private static readonly Pattern BaseHrefPattern = Pattern.Compile(baa.bgq.aVv());
    private static readonly Pattern MetaCharsetPattern = Pattern.Compile(baa.bgq.aVW());
    private static readonly Pattern HeadCleanupPattern = Pattern.Compile(baa.bgq.aVw());
    private static readonly Pattern TitlePattern = Pattern.Compile(baa.bgq.aVX());
    private static readonly Pattern DoctypePattern = Pattern.Compile(baa.bgq.aVx());
    private static readonly Pattern PrologPattern = Pattern.Compile(baa.bgq.aVY());
    private static readonly Pattern HtmlTagPattern = Pattern.Compile(baa.bgq.aVy());
    private static readonly Pattern HtmlEndPattern = Pattern.Compile(baa.bgq.aVZ());
    private static readonly Pattern HeadStartPattern = Pattern.Compile(baa.bgq.aVz());
    private static readonly Pattern HeadEndPattern = Pattern.Compile(baa.bgq.avA());
    private static readonly Pattern BodyTagPattern = Pattern.Compile(baa.bgq.ava());
    private static readonly Pattern BodyEndPattern = Pattern.Compile(baa.bgq.avB());
    private static readonly Pattern StrippedMarkupPattern = Pattern.Compile(baa.bgq.avb());
    private static readonly Pattern MimeTypePattern = Pattern.Compile(baa.bgq.avC());

    /// <summary>
    /// Only static members are used, so the class is never instantiated.
    /// </summary>
    private MimeDocument()
    {
    }

    /// <summary>Sniffs whether given data is a MIME document.</summary>
    /// <returns>One of the constants <see cref="NOT_MIME"/>, <see cref="MESSAGE"/> or <see cref="WEB_PAGE"/>.</returns>
    public static int Sniff(sbyte[] data, int length)
    {
        // Latin-1 maps each byte 0–255 to the char with the same code, so string indexes equal
        // byte offsets within the sniffed window.
        var text = System.Text.Encoding.Latin1.GetString(System.Array.ConvertAll(data[..length], b => (byte)b));
        // A buffer that begins with "--" is taken to start with a delimiter-like line, and its
        // first three chars are skipped before the leading line breaks are stepped over.
        var i = text.StartsWith("--") ? 3 : 0;
        while (i < length && IsLineBreak(text[i])) i++;
        // A leading "------Webkit" line is treated as a boundary line and skipped whole, so header
        // parsing starts on the next line.
        if (text.AsSpan(i).StartsWith("------Webkit", StringComparison.Ordinal)) i = HeaderEndIndex(text, i, length);
        var headers = new Dictionary<string, string>();
        string? lastName = null;
        while (i < length)
        {
            var e = LineEndIndex(text, i, length);
            // An empty line ends the header block. A line that runs to the end of the window ends
            // the scan once at least one header has been read, because that line may have been cut
            // off by the sniff length.
            if (e == i || (e == length && headers.Count > 0)) break;
            var c = text[i];
            if (c == ' ' || c == '\t')
            {
                // A folded line (leading space or tab) is allowed only after a real header. Its
                // text is not appended to that header, because only header presence and the first
                // line of each value matter here.
                if (lastName == null) return NOT_MIME;
            }
            else
            {
                var s = i;
                while (s < e && IsMimeTokenChar(text[s])) s++;
                // The name must be one or more token chars followed directly by ':'. For example
                // "Subject : x" fails because of the space, and any such line rejects the whole
                // buffer.
                if (s == i || s == e || text[s] != ':') return NOT_MIME;
                lastName = text[i..s].ToLowerInvariant();
                // Names and values are lowercased and the first occurrence wins, so later
                // duplicates cannot change the verdict.
                headers.TryAdd(lastName, text[(s + 1)..e].Trim().ToLowerInvariant());
            }
            i = HeaderEndIndex(text, i, length);
        }
        var contentType = headers.TryGetValue("content-type", out var ct) ? ct : null;
        // Data counts as MIME when it has a mime-version header or a content-type with a slash
        // after its first char. For "Content-Type: text/plain" the slash is at index 4, which is
        // enough.
        var isMime = headers.ContainsKey("mime-version") ||
                     contentType != null && contentType.IndexOf('/') > 0;
        // Without MIME markers, a subject together with one of from, to or date still identifies a
        // mail header block.
        var isHeaders = headers.ContainsKey("subject") && (headers.ContainsKey("from") ||
                                                           headers.ContainsKey("to") ||
                                                           headers.ContainsKey("date"));
        if (!isMime && !isHeaders) return NOT_MIME;
        // Despite its name, this variable holds the subject value and only decides the last
        // web-page rule.
        var type = headers.TryGetValue("subject", out var t) ? t : null;
        // A document is a web page if it has a content-location, if its content-type mentions
        // text/html, or if it has no subject, no x-unknown header and a text/ content-type. For
        // example "Content-Type: text/css" with no subject gives WEB_PAGE, but the same header
        // plus "Subject: hi" gives MESSAGE.
        var isWeb = headers.ContainsKey("content-location") ||
                    (contentType != null && contentType.Contains("text/html", StringComparison.Ordinal)) ||
                    (type == null && !headers.ContainsKey("x-unknown") &&
                     contentType != null && contentType.StartsWith("text/", StringComparison.Ordinal));
        return isWeb ? WEB_PAGE : MESSAGE;
    }

    /// <summary>
    /// Header-name chars accepted by Sniff: ASCII letters, digits, '-' and '_'. Anything else,
    /// including non-ASCII, ends the name.
    /// </summary>
    private static bool IsMimeTokenChar(char c)
    {
        if (c is >= 'a' and <= 'z') return true;
        if (c is >= 'A' and <= 'Z') return true;
        if (c is >= '0' and <= '9') return true;
        return c == '-' || c == '_';
    }

    /// <summary>Converts a MIME document (message or web page) to HTML.</summary>
    /// <param name="data">The document bytes.</param>
    /// <param name="messageHeaders">Whether to include message headers as a table.</param>
    /// <returns>The extracted HTML.</returns>
    public static string ToHtml(sbyte[] data, bool messageHeaders)
    {
        // The whole input is widened byte for byte into chars. Part.Bytes later reverses this with
        // Latin-1 encoding to get the exact original bytes.
        var text = System.Text.Encoding.Latin1.GetString(System.Array.ConvertAll(data, b => (byte)b));
        var i = 0;
        if (text.StartsWith("--", StringComparison.Ordinal)) i = 3;
        while (i < text.Length && IsLineBreak(text[i])) i++;
        // The top part is parsed with isTop set, so a leading marker line may be skipped just as
        // in Sniff.
        var top = ParsePart(text, i, text.Length, 0, isTop: true);
        var output = new Output();
        var body = new StringBuilder();
        // HandlePart fills the shared Output (doctype, attributes, head, title, base) and appends
        // rendered content to body. The document is assembled only after it returns.
        HandlePart(top, messageHeaders, output, body);
        var sb = new StringBuilder(body.Length + output.head.Length + 256);
        // The doctype captured from the first HTML part wins. If HTML parts were seen but had no
        // doctype, none is written. If no HTML part was seen at all, an XHTML Transitional doctype
        // is used.
        sb.Append(output.doctype ?? (output.sawHtml ? "" : "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\"\n\t  \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">"));
        sb.Append('\n');
        sb.Append("<html").Append(output.htmlAttributes).Append(">");
        // The base URL is entity-escaped because it comes from part headers or markup and is
        // placed inside a quoted attribute.
        if (output.base_ != null) sb.Append("<head><base href=\"").Append(CharEntities(output.base_)).Append("\"></head>");
        var title = output.title;
        // A title taken from an HTML title element is already markup and is copied as is. A title
        // taken from the message subject is plain text and gets escaped.
        if (title != null && title.Length > 0)
            sb.Append("<title>")
                .Append(output.titleIsMarkup ? title : CharEntities(title))
                .Append("</title>");
        // The collected head content from every HTML part goes in before the body tag, which
        // carries the first HTML part's body attributes.
        sb.Append(output.head).Append("</head><body").Append(output.bodyAttributes).Append(">");
        sb.Append(body).Append("\n</body></html>\n");
        return sb.ToString();
    }

    private static bool IsLineBreak(char c) => c == '\r' || c == '\n';

    /// <summary>
    /// Returns the index just past the line break that ends the line at start. CRLF counts as one
    /// break, and a lone CR or LF as one. For "ab\r\ncd" from 0 it returns 4; if no break is found
    /// it returns length.
    /// </summary>
    private static int HeaderEndIndex(string s, int start, int length)
    {
        var i = start;
        while (i < length && !IsLineBreak(s[i])) i++;
        if (i < length && s[i] == '\r')
        {
            i++;
            if (i < length && s[i] == '\n') i++;
        }
        else if (i < length)
        {
            i++;
        }
        return i;
    }

    /// <summary>
    /// Returns the index of the first CR or LF at or after start, or length, so the line text is
    /// s[start..result].
    /// </summary>
    private static int LineEndIndex(string s, int start, int length)
    {
        var i = start;
        while (i < length && !IsLineBreak(s[i])) i++;
        return i;
    }

    /// <summary>
    /// True only if a ':' appears after at least one char, and every char before it is printable
    /// ASCII above space. A leading colon, a space in the name or a non-ASCII char makes it false.
    /// </summary>
    private static bool IsHeaderLine(string s, int start, int end)
    {
        var hasName = false;
        for (var i = start; i < end; i++)
        {
            var c = s[i];
            if (c == ':') return hasName;
            if (c <= ' ' || c >= 127) return false;
            hasName = true;
        }
        return false;
    }

    /// <summary>
    /// Strips every char at or below ' ' (controls included) from both ends, unlike string.Trim,
    /// which uses Unicode whitespace.
    /// </summary>
    private static string TrimAscii(string s)
    {
        var start = 0;
        var end = s.Length;
        while (start < end && s[start] <= ' ') start++;
        while (end > start && s[end - 1] <= ' ') end--;
        return s[start..end];
    }

    /// <summary>
    /// Compares the first length chars of both strings ordinally, ignoring case. Either string
    /// being shorter than length gives false instead of a partial match.
    /// </summary>
    private static bool RegionMatchesIgnoreCase(string s, string prefix, int length)
    {
        return s.Length >= length && prefix.Length >= length &&
               string.Compare(s, 0, prefix, 0, length, StringComparison.OrdinalIgnoreCase) == 0;
    }

    /// <summary>
    /// Reinterprets bit patterns without range checks: sbyte -1 becomes byte 255, and ToSigned maps
    /// it back.
    /// </summary>
    private static byte[] ToUnsigned(sbyte[] data) => Array.ConvertAll(data, b => (byte)b);

    private static sbyte[] ToSigned(byte[] data) => Array.ConvertAll(data, b => (sbyte)b);

    /// <summary>
    /// Parses the headers starting at start, records the body range [part.start, end) into the same
    /// source string, then reads the content type and disposition. Depending on type, it recurses
    /// into multipart children or an embedded message.
    /// </summary>
    private static Part ParsePart(string source, int start, int end, int depth, bool isTop)
    {
        var part = new Part { source = source };
        var i = start;
        // Only top-level parses skip a first line beginning with the aug() text, matching the
        // marker-line skip done for whole documents.
        if (isTop && source.AsSpan(i).StartsWith(baa.bgq.aug(), StringComparison.Ordinal)) i = HeaderEndIndex(source, i, end);
        string? name = null;
        StringBuilder? value = null;
        for (; i < end; i = HeaderEndIndex(source, i, end))
        {
            var lineEnd = LineEndIndex(source, i, end);
            // The blank line that separates headers from body is consumed, so part.start points at
            // the first body char.
            if (lineEnd == i)
            {
                i = HeaderEndIndex(source, i, end);
                break;
            }
            var c = source[i];
            // Folded lines are joined onto the current value with one space, after their leading
            // blanks are dropped.
            if ((c == ' ' || c == '\t') && name != null)
            {
                value!.Append(' ').Append(source[i..lineEnd].TrimStart(' ', '\t'));
                continue;
            }
            // A line that is neither folded nor a header ends the header block without being
            // consumed, so it becomes the first body line.
            if (!IsHeaderLine(source, i, lineEnd)) break;
            if (name != null) part.headers.TryAdd(name, TrimAscii(value!.ToString()));
            // IsHeaderLine has just confirmed a colon before lineEnd, so this search finds the
            // colon on the current line.
            var colon = source.IndexOf(':', i);
            name = source[i..colon].ToLowerInvariant();
            value = new StringBuilder().Append(source, colon + 1, lineEnd - colon - 1);
        }
        // The last header is still only buffered when the loop ends, so it is stored here. Like
        // every header, a later duplicate name never replaces the first.
        if (name != null) part.headers.TryAdd(name, TrimAscii(value!.ToString()));
        // Body offsets index into source, which nested and child parts share when no decoding was
        // needed.
        part.start = i;
        part.end = end;

        var contentType = part.Header(baa.bgq.auH());
        if (contentType != null)
        {
            var parameters = new Dictionary<string, string>();
            var type = ParseHeaderValue(contentType, parameters).ToLowerInvariant();
            // A type without a slash after its first char is ignored, keeping the
            // application/octet-stream default, but its parameters are still stored.
            if (type.IndexOf('/') > 0) part.type = type;
            part.params_ = parameters;
        }
        var disposition = part.Header(baa.bgq.auO());
        if (disposition != null)
        {
            var parameters = new Dictionary<string, string>();
            part.disposition = ParseHeaderValue(disposition, parameters).ToLowerInvariant();
            part.dispositionParams = parameters;
        }

        // Past MaxDepth, even multipart and message-typed parts stay leaves, which bounds
        // recursion on deeply nested or self-similar input.
        if (depth < MaxDepth)
        {
            if (part.Is_(baa.bgq.auo()))
            {
                var boundary = part.params_.GetValueOrDefault(baa.bgq.auP());
                // A missing or empty boundary skips the split, and ParseMultipart returns null
                // when no valid delimiter is found.
                var children = string.IsNullOrEmpty(boundary) ? null : ParseMultipart(source, part.start, end, boundary, depth);
                if (children == null)
                {
                    // A multipart that cannot be split is given the aup() type with no parameters,
                    // so the renderer treats its raw body like a plain leaf.
                    part.type = baa.bgq.aup();
                    part.params_ = new Dictionary<string, string>();
                }
                else
                {
                    part.children = children;
                }
            }
            else if (part.type == baa.bgq.auQ() || part.type == baa.bgq.auq())
            {
                var encoding = part.Header(baa.bgq.auR());
                encoding = encoding == null ? "" : TrimAscii(encoding).ToLowerInvariant();
                if (encoding == baa.bgq.aur() || encoding == baa.bgq.auS())
                {
                    // When the embedded message was transfer-encoded, its body is decoded first
                    // and parsed as a new source string starting at offset 0.
                    var decodedText = System.Text.Encoding.Latin1.GetString(ToUnsigned(part.Bytes()));
                    part.nested = ParsePart(decodedText, 0, decodedText.Length, depth + 1, true);
                }
                else
                {
                    // An unencoded embedded message is parsed in place over the same body range,
                    // with no copy of the text.
                    part.nested = ParsePart(source, part.start, end, depth + 1, true);
                }
            }
        }
        return part;
    }

    /// <summary>
    /// Splits [start, end) on delimiter lines and parses each section as a child part. Returns null
    /// when no delimiter line qualifies, so the caller can demote the part. Text before the first
    /// delimiter is discarded.
    /// </summary>
    private static List<Part>? ParseMultipart(string source, int start, int end, string boundary, int depth)
    {
        var delimiter = baa.bgq.aus() + boundary;
        var parts = new List<Part>();
        var i = start;
        var partStart = -1;
        var found = false;
        while (i < end)
        {
            var at = source.IndexOf(delimiter, i, StringComparison.Ordinal);
            if (at < 0 || at >= end) break;
            i = at + delimiter.Length;
            // A delimiter counts only at the range start, right after a line break, or anywhere if
            // the boundary is long. Matches that fail this are skipped, since i has already moved
            // past them.
            if (at <= start || IsLineBreak(source[at - 1]) || boundary.Length >= LongBoundaryLength)
            {
                // The aus() suffix marks the closing delimiter.
                var closing = source.AsSpan(i).StartsWith(baa.bgq.aus(), StringComparison.Ordinal) && !(i + 2 > end);
                var after = closing ? i + 2 : i;
                var lineEnd = LineEndIndex(source, after, end);
                // Only whitespace may follow the delimiter on its line. Otherwise the match may be
                // part of a longer token and is ignored.
                if (TrimAscii(source[after..lineEnd]).Length == 0)
                {
                    found = true;
                    if (partStart >= 0)
                        parts.Add(ParsePart(source, partStart, TrimLineBreak(source, partStart, at), depth + 1, false));
                    if (closing) return parts;
                    // The next section begins on the line after the delimiter.
                    partStart = HeaderEndIndex(source, lineEnd, end);
                    i = partStart;
                }
            }
        }
        // No qualifying delimiter was seen at all.
        if (!found) return null;
        // Without a closing delimiter, the last open section runs to the end of the range.
        if (partStart >= 0 && partStart < end) parts.Add(ParsePart(source, partStart, end, depth + 1, false));
        return parts;
    }

    /// <summary>
    /// Removes at most one trailing LF and then at most one CR, never going below start. With s
    /// "x\r\n", start 0 and end 3, it returns 1.
    /// </summary>
    private static int TrimLineBreak(string s, int start, int end)
    {
        if (end > start && s[end - 1] == '\n') end--;
        if (end > start && s[end - 1] == '\r') end--;
        return end;
    }

    /// <summary>
    /// Returns the value before the first ';', trimmed, and fills parameters with lowercased names.
    /// Plain parameters keep their first occurrence. Names containing '*' are collected into
    /// numbered sections, joined in index order after the loop, decoded, and stored over any plain
    /// value of the same name.
    /// </summary>
    private static string ParseHeaderValue(string value, Dictionary<string, string> parameters)
    {
        var semicolon = value.IndexOf(';');
        var main = TrimAscii(semicolon < 0 ? value : value[..semicolon]);
        var continued = new Dictionary<string, SortedDictionary<int, string[]>>();
        while (semicolon >= 0 && semicolon < value.Length)
        {
            semicolon++;
            var eq = semicolon;
            while (eq < value.Length && value[eq] != '=' && value[eq] != ';') eq++;
            // A segment with no '=' is skipped, such as a stray flag or an empty segment from
            // ";;".
            if (eq >= value.Length || value[eq] == ';')
            {
                semicolon = eq < value.Length ? eq : -1;
                continue;
            }
            var name = TrimAscii(value[semicolon..eq]).ToLowerInvariant();
            var pos = eq + 1;
            while (pos < value.Length && (value[pos] == ' ' || value[pos] == '\t')) pos++;
            var text = new StringBuilder();
            // Quoted values run to the next unescaped '"'. A backslash takes the next char
            // literally, so x="a\"b" yields a"b.
            if (pos < value.Length && value[pos] == '"')
            {
                pos++;
                for (; pos < value.Length && value[pos] != '"'; pos++)
                {
                    var c = value[pos];
                    if (c == '\\' && pos + 1 < value.Length) c = value[++pos];
                    text.Append(c);
                }
                // Anything between the closing quote and the next ';' is discarded. If no ';'
                // follows, pos becomes -1.
                pos = value.IndexOf(';', pos);
            }
            else
            {
                var next = value.IndexOf(';', pos);
                // Unquoted values are trimmed. For example "attachment; filename = a.txt " gives
                // main "attachment" and filename "a.txt".
                text.Append(TrimAscii(next < 0 ? value[pos..] : value[pos..next]));
                pos = next;
            }
            // A negative pos ends the loop, because the while condition needs semicolon >= 0.
            semicolon = pos;

            var star = name.IndexOf('*');
            if (star < 0)
            {
                parameters.TryAdd(name, text.ToString());
                continue;
            }
            var baseName = name[..star];
            var section = name[(star + 1)..];
            // A section name ending in the YH() text, or a bare "name*", marks an extended section
            // that may carry a charset prefix and percent escapes.
            var extended = section.EndsWith(baa.bgq.YH(), StringComparison.Ordinal) || section.Length == 0;
            var number = section.EndsWith(baa.bgq.YH(), StringComparison.Ordinal) ? section[..^1] : section;
            var index = 0;
            // Sections whose number does not parse are dropped. A leading sign is allowed, so a
            // negative index sorts before 0.
            if (number.Length != 0 &&
                !int.TryParse(number, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out index))
                continue;
            if (!continued.TryGetValue(baseName, out var sections))
            {
                sections = new SortedDictionary<int, string[]>();
                continued[baseName] = sections;
            }
            // Sections are keyed by index in a SortedDictionary, so they join in numeric order
            // whatever order they arrived in. A repeated index replaces the earlier section.
            sections[index] = new[] { text.ToString(), extended ? baa.bgq.YH() : "" };
        }

        // Each split parameter is rebuilt as one byte sequence and decoded once, so a multibyte
        // char split across sections survives.
        foreach (var entry in continued)
        {
            string? charset = null;
            var bytes = new MemoryStream();
            foreach (var section in entry.Value.Values)
            {
                var text = section[0];
                if (section[1].Length == 0)
                {
                    // Non-extended sections are copied as their Latin-1 bytes, with no percent
                    // decoding.
                    var raw = System.Text.Encoding.Latin1.GetBytes(text);
                    bytes.Write(raw, 0, raw.Length);
                    continue;
                }
                // Only the first extended section with two apostrophes supplies the charset. Text
                // up to the first apostrophe is the charset, and everything through the second
                // apostrophe is dropped.
                if (charset == null)
                {
                    var first = text.IndexOf('\'');
                    var second = first < 0 ? -1 : text.IndexOf('\'', first + 1);
                    if (second >= 0)
                    {
                        charset = text[..first];
                        text = text[(second + 1)..];
                    }
                }
                for (var k = 0; k < text.Length; k++)
                {
                    var c = text[k];
                    // "%" plus two hex digits becomes one byte, so "%41" writes 65. A '%' without
                    // two valid digits after it is written literally.
                    if (c == '%' && k + 2 < text.Length && HexDigit(text[k + 1]) >= 0 && HexDigit(text[k + 2]) >= 0)
                    {
                        bytes.WriteByte((byte)(HexDigit(text[k + 1]) * 16 + HexDigit(text[k + 2])));
                        k += 2;
                    }
                    else
                    {
                        bytes.WriteByte((byte)c);
                    }
                }
            }
            // Assignment, not TryAdd, so the joined value replaces any plain parameter with the
            // same base name.
            parameters[entry.Key] = DecodeText(bytes.ToArray(), charset);
        }
        return main;
    }

    /// <summary>
    /// Callers treat a negative result as "not a hex digit". Valid digits give 0–15.
    /// </summary>
    private static int HexDigit(char c) => RallaLix.Java.Lang.JCharacter.Digit(c, 16);

    /// <summary>
    /// Keeps only base64 alphabet bytes and maps the URL-safe '-' and '_' to '+' and '/'.
    /// Whitespace, line breaks and '=' are dropped, and the result is re-padded before decoding.
    /// </summary>
    private static byte[] DecodeBase64(byte[] data)
    {
        var buffer = new byte[data.Length + 3];
        var length = 0;
        foreach (var b in data)
        {
            if (b is >= (byte)'A' and <= (byte)'Z' || b is >= (byte)'a' and <= (byte)'z' ||
                b is >= (byte)'0' and <= (byte)'9' || b == '+' || b == '/')
                buffer[length++] = b;
            else if (b == '-' || b == '_')
                buffer[length++] = (byte)(b == '-' ? '+' : '/');
        }
        // One leftover char cannot form a byte, so it is dropped instead of making the decode
        // fail.
        if (length % 4 == 1) length--;
        while (length % 4 != 0) buffer[length++] = (byte)'=';
        return Convert.FromBase64String(System.Text.Encoding.ASCII.GetString(buffer, 0, length));
    }

    /// <summary>
    /// Decodes "=XY" hex escapes and removes soft line breaks ("=" before LF or CRLF). An '=' not
    /// followed by either is kept as is, so the output is never longer than the input.
    /// </summary>
    private static byte[] DecodeQuotedPrintable(byte[] data)
    {
        var result = new byte[data.Length];
        var length = 0;
        for (var i = 0; i < data.Length; i++)
        {
            var b = data[i];
            if (b != '=')
                result[length++] = b;
            else if (i + 1 < data.Length && data[i + 1] == '\n')
                i++;
            else if (i + 2 < data.Length && data[i + 1] == '\r' && data[i + 2] == '\n')
                i += 2;
            else if (i + 2 < data.Length && HexDigit((char)data[i + 1]) >= 0 && HexDigit((char)data[i + 2]) >= 0)
            {
                result[length++] = (byte)(HexDigit((char)data[i + 1]) * 16 + HexDigit((char)data[i + 2]));
                i += 2;
            }
            else
                result[length++] = b;
        }
        // Only the filled prefix of the result buffer is returned.
        return result[..length];
    }

    /// <summary>
    /// A strict decoder (throwOnInvalidBytes) throws on any invalid sequence, which is the signal
    /// for "not UTF-8".
    /// </summary>
    private static bool IsUtf8(byte[] data)
    {
        try
        {
            new UTF8Encoding(false, true).GetString(data);
            return true;
        }
        catch (DecoderFallbackException)
        {
            return false;
        }
    }

    /// <summary>
    /// Picks a charset for data: the given name if it can be resolved, otherwise UTF-8 when the
    /// bytes are valid UTF-8, otherwise the DP() charset. It then decodes with it.
    /// </summary>
    private static string DecodeText(byte[] data, string? charsetName)
    {
        var name = charsetName == null ? "" : TrimAscii(charsetName).ToLowerInvariant();
        var star = name.IndexOf('*');
        // Anything from a '*' after the first char is cut from the charset name.
        if (star > 0) name = name[..star];
        RallaLix.Java.Nio.Charset.Charset? charset = null;
        // The names auT() and aut() are treated like an absent charset, so they go through content
        // sniffing. The names auU() and auu() are mapped to the DP() charset.
        if (name.Length != 0 && name != baa.bgq.auT() && name != baa.bgq.aut())
        {
            if (name == baa.bgq.auU() || name == baa.bgq.auu()) name = baa.bgq.DP();
            try
            {
                charset = RallaLix.Java.Nio.Charset.Charset.ForName(name);
            }
            catch (RallaLix.Java.Lang.IllegalArgumentException)
            {
                charset = null;
            }
        }
        // Reached for a missing name, a treated-as-missing name, or a name whose lookup threw
        // IllegalArgumentException.
        charset ??= IsUtf8(data)
            ? RallaLix.Java.Nio.Charset.StandardCharsets.UTF_8
            : RallaLix.Java.Nio.Charset.Charset.ForName(baa.bgq.DP());
        return RallaLix.Java.Lang.JString.NewString(ToSigned(data), charset);
    }

    /// <summary>Decodes encoded words in a header value.</summary>
    public static string DecodeWords(string? header)
    {
        // A null header returns an empty string instead of null, so callers can trim and append
        // directly.
        if (header == null) return "";
        for (var i = 0; i < header.Length; i++)
        {
            // Raw non-ASCII chars mean the header bytes came in unencoded. They are re-decoded
            // once as a whole, as UTF-8 if valid, before encoded words are handled.
            if (header[i] > 127)
            {
                header = DecodeText(System.Text.Encoding.Latin1.GetBytes(header), null);
                break;
            }
        }
        var matcher = EncodedWordPattern.Matcher(header);
        var sb = new StringBuilder();
        var last = 0;
        string? charset = null;
        var pending = new MemoryStream();
        // Group 1 is the charset, group 2 the encoding letter and group 3 the payload of each
        // encoded word.
        while (matcher.Find())
        {
            var between = header[last..matcher.Start()];
            // Whitespace between two encoded words is dropped and their bytes keep collecting in
            // pending, so a char split across words decodes correctly. Any other text between
            // words first flushes pending and is then copied.
            if (!(pending.Length > 0 && TrimAscii(between).Length == 0))
            {
                if (pending.Length > 0)
                {
                    sb.Append(DecodeText(pending.ToArray(), charset));
                    pending.SetLength(0);
                }
                sb.Append(between);
            }
            else if (!string.Equals(matcher.Group(1), charset, StringComparison.OrdinalIgnoreCase))
            {
                // Adjacent words in different charsets are decoded separately, because their bytes
                // cannot be mixed.
                sb.Append(DecodeText(pending.ToArray(), charset));
                pending.SetLength(0);
            }
            charset = matcher.Group(1);
            var bytes = System.Text.Encoding.Latin1.GetBytes(matcher.Group(3));
            // An encoding matching UU() (case-insensitive) is base64. Any other encoding goes
            // through the quoted-printable path.
            if (string.Equals(matcher.Group(2), baa.bgq.UU(), StringComparison.OrdinalIgnoreCase))
            {
                bytes = DecodeBase64(bytes);
            }
            else
            {
                // In this form '_' stands for a space, so it is replaced before the escapes are
                // decoded.
                for (var i = 0; i < bytes.Length; i++)
                    if (bytes[i] == '_') bytes[i] = (byte)' ';
                bytes = DecodeQuotedPrintable(bytes);
            }
            pending.Write(bytes, 0, bytes.Length);
            last = matcher.End();
        }
        // Flushes words still pending at the end, then copies the trailing text after the last
        // match.
        if (pending.Length > 0) sb.Append(DecodeText(pending.ToArray(), charset));
        sb.Append(header[last..]);
        return sb.ToString();
    }

    /// <summary>
    /// Decodes a leaf's body to text. The charset comes from a byte-order mark, then the aTR()
    /// content-type parameter, then (for auW() parts) a meta declaration in the first 4096 bytes,
    /// and finally DecodeText's own sniffing.
    /// </summary>
    private static string PartText(Part part)
    {
        var data = ToUnsigned(part.Bytes());
        var charset = part.params_.GetValueOrDefault(baa.bgq.aTR());
        var skip = 0;
        // A UTF-8 byte-order mark overrides any declared charset and is cut off before decoding.
        if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
        {
            charset = baa.bgq.auV();
            skip = 3;
        }
        else if (data.Length >= 2 && (data[0] == 0xFF && data[1] == 0xFE || data[0] == 0xFE && data[1] == 0xFF))
        {
            // For either UTF-16 byte-order mark only the charset is set. The mark stays in the
            // data, and the check after decoding can remove a leading auw() char.
            charset = baa.bgq.auv();
        }
        // The meta scan runs only when neither a parameter nor a byte-order mark gave a charset.
        if (charset == null && part.Is_(baa.bgq.auW()))
        {
            var start = System.Text.Encoding.Latin1.GetString(data, 0, Math.Min(data.Length, 4096));
            var meta = MetaCharsetPattern.Matcher(start);
            if (meta.Find()) charset = meta.Group(1);
        }
        if (skip > 0) data = data[skip..];
        var text = DecodeText(data, charset);
        // A leading auw() text has its first char removed.
        return text.StartsWith(baa.bgq.auw(), StringComparison.Ordinal) ? text[1..] : text;
    }

    /// <summary>
    /// Renders one message or top-level document. It builds a fresh Message index, sets the title
    /// from the decoded qD() header if none is set yet, renders into a temporary builder, and
    /// inserts the optional headers table.
    /// </summary>
    private static void HandlePart(Part part, bool messageHeaders, Output output, StringBuilder body)
    {
        var message = new Message();
        var location = part.Header(baa.bgq.auJ());
        // Without an auJ() header on the part itself, the location of the chosen body part serves
        // as the base for resolving relative locations.
        if (location == null)
        {
            var bodyPart = FindBodyPart(part);
            location = bodyPart?.Location();
        }
        IndexParts(part, message, location);
        // The title is set only once. The outermost message's subject wins over nested ones, and
        // over titles found later in HTML parts.
        if (output.title == null)
        {
            var subject = TrimAscii(DecodeWords(part.Header(baa.bgq.qD())));
            if (subject.Length > 0) output.title = subject;
        }
        var content = new StringBuilder();
        RenderPart(part, message, output, content);
        var headers = new StringBuilder();
        if (messageHeaders) AppendHeadersTable(part, message, headers);
        var text = content.ToString();
        // The table goes after a leading tag when HeadersInsertIndex finds that tag named in the
        // head, otherwise at the very start.
        var at = HeadersInsertIndex(text, output.head.ToString());
        body.Append(text, 0, at).Append(headers).Append(text, at, text.Length - at);
    }

    /// <summary>
    /// Returns the end of a tag that opens the body, if the head contains a match for it. Otherwise
    /// returns 0. LookingAt anchors the match at offset 0.
    /// </summary>
    private static int HeadersInsertIndex(string body, string head)
    {
        var leading = LeadingTagPattern.Matcher(body);
        // Pattern.Quote makes the captured text match literally inside the pattern built from
        // auX() and aux().
        if (leading.LookingAt() &&
            Pattern.Compile(baa.bgq.auX() + Pattern.Quote(leading.Group(1)) + baa.bgq.aux()).Matcher(head).Find())
            return leading.End();
        return 0;
    }

    /// <summary>
    /// Builds header rows from five decoded headers plus an attachment row, and appends the table
    /// only if some row is non-empty.
    /// </summary>
    private static void AppendHeadersTable(Part part, Message message, StringBuilder target)
    {
        var rows = new StringBuilder();
        AppendHeaderRow(rows, baa.bgq.auY(), DecodeWords(part.Header(baa.bgq.ajB())));
        AppendHeaderRow(rows, baa.bgq.auy(), DecodeWords(part.Header(baa.bgq.qe())));
        AppendHeaderRow(rows, baa.bgq.auZ(), DecodeWords(part.Header(baa.bgq.aJy())));
        AppendHeaderRow(rows, baa.bgq.auz(), DecodeWords(part.Header(baa.bgq.aVA())));
        AppendHeaderRow(rows, baa.bgq.Dt(), DecodeWords(part.Header(baa.bgq.qD())));
        var files = new StringBuilder();
        foreach (var attachment in message.attachments)
        {
            // Parts already embedded as data URIs or inlined text are not listed again.
            if (message.used.Contains(attachment)) continue;
            var fileName = attachment.FileName();
            if (files.Length > 0) files.Append(baa.bgq.Ba());
            var label = string.IsNullOrEmpty(fileName) ? SafeType(attachment) : fileName;
            // The label is the file name or, without one, the safe type. It is entity-escaped
            // wherever written, and the size comes from the decoded body.
            files.Append(CharEntities(label)).Append(baa.bgq.eo()).Append(FormatSize(attachment.Bytes().Length)).Append(')');
            files.Append(baa.bgq.aVa()).Append(SafeType(attachment)).Append(baa.bgq.aVB())
                .Append(Convert.ToBase64String(ToUnsigned(attachment.Bytes())))
                .Append(baa.bgq.Nu()).Append(CharEntities(label)).Append(baa.bgq.aVb()).Append(CharEntities(label))
                .Append(baa.bgq.Ma());
        }
        AppendRow(rows, baa.bgq.aVC(), files.ToString());
        // A message with no listed headers and no leftover attachments gets no table at all.
        if (rows.Length > 0)
            target.Append(baa.bgq.aVc()).Append(baa.bgq.aVD()).Append(rows).Append(baa.bgq.aVd());
    }

    /// <summary>
    /// Missing headers add no row. Values are trimmed and escaped here, while labels are written as
    /// given.
    /// </summary>
    private static void AppendHeaderRow(StringBuilder rows, string label, string? value)
    {
        if (value != null) AppendRow(rows, label, CharEntities(TrimAscii(value)));
    }

    /// <summary>
    /// Empty values are skipped, so a header that is only whitespace also adds no row.
    /// </summary>
    private static void AppendRow(StringBuilder rows, string label, string value)
    {
        if (value.Length != 0)
            rows.Append(baa.bgq.aVE()).Append(label).Append(baa.bgq.aVe()).Append(value).Append(baa.bgq.aVF());
    }

    /// <summary>
    /// The type is written into markup only if MimeTypePattern matches it completely. Otherwise the
    /// aVf() type is used.
    /// </summary>
    private static string SafeType(Part part)
    {
        return MimeTypePattern.Matcher(part.type).Matches() ? part.type : baa.bgq.aVf();
    }

    /// <summary>
    /// Applies StrippedMarkupPattern until the length stops changing, so a match formed by joining
    /// the text around an earlier removal is also removed. Each repeat shrinks the text, so the
    /// loop ends.
    /// </summary>
    private static string RemoveRepeatedly(string html)
    {
        string previous;
        do
        {
            previous = html;
            html = StrippedMarkupPattern.Matcher(html).ReplaceAll("");
        } while (html.Length != previous.Length);
        return html;
    }

    /// <summary>
    /// Under 1024 bytes the count is exact. Under 1048576 it is rounded to the nearest kilobyte:
    /// 1535 gives (1535+512)/1024 = 1, and 1536 gives 2.
    /// </summary>
    private static string FormatSize(int size)
    {
        if (size < 1024) return size.ToString(CultureInfo.InvariantCulture) + baa.bgq.Fa();
        if (size < 1048576) return ((size + 512) / 1024).ToString(CultureInfo.InvariantCulture) + baa.bgq.ez();
        // Larger sizes are formatted as fractional megabytes with the aVG() pattern. The root
        // locale keeps the decimal separator fixed whatever the host culture.
        return RallaLix.Java.Lang.JString.Format(RallaLix.Java.Util.Locale.ROOT, baa.bgq.aVG(), new object[] { size / 1048576.0 });
    }

    /// <summary>
    /// Finds the part most likely to hold the main body, which HandlePart uses for its location. It
    /// follows the root of auK() multiparts, prefers an auW() leaf over other candidates in other
    /// multiparts, and otherwise accepts only auW() or aup() leaves.
    /// </summary>
    private static Part? FindBodyPart(Part part)
    {
        if (part.Is_(baa.bgq.auo()))
        {
            if (part.Is_(baa.bgq.auK()))
            {
                var root = RootPart(part);
                return root != null ? FindBodyPart(root) : null;
            }
            Part? best = null;
            foreach (var child in part.children)
            {
                var found = FindBodyPart(child);
                // The first candidate found is kept, and it is replaced only when a later one is
                // auW() and the kept one is not.
                if (found != null && (best == null || found.Is_(baa.bgq.auW()) && !best.Is_(baa.bgq.auW())))
                    best = found;
            }
            return best;
        }
        return part.Is_(baa.bgq.auW()) || part.Is_(baa.bgq.aup()) ? part : null;
    }

    /// <summary>
    /// Registers every leaf of the tree under its content id and location. Multipart containers
    /// themselves are never registered.
    /// </summary>
    private static void IndexParts(Part part, Message message, string? baseLocation)
    {
        if (part.Is_(baa.bgq.auo()))
        {
            foreach (var child in part.children) IndexParts(child, message, baseLocation);
            return;
        }
        var id = part.ContentId();
        if (!string.IsNullOrEmpty(id)) message.byId.TryAdd(id, part);
        var location = part.Location();
        if (!string.IsNullOrEmpty(location))
        {
            // A location is stored as written, in normalized form and resolved against the base.
            // TryAdd keeps the first part for any key shared by several parts.
            message.byLocation.TryAdd(location, part);
            message.byLocation.TryAdd(NormalizeUrl(location), part);
            var resolved = ResolveUrl(baseLocation, location);
            if (resolved != null) message.byLocation.TryAdd(resolved, part);
        }
    }

    /// <summary>
    /// A string that does not parse as a URL is returned unchanged, so it can still serve as a
    /// lookup key.
    /// </summary>
    private static string NormalizeUrl(string url)
    {
        try
        {
            return new RallaLix.Java.Net.URL(url).ToExternalForm();
        }
        catch (RallaLix.Java.Net.MalformedURLException)
        {
            return url;
        }
    }

    /// <summary>
    /// Returns null if there is no base or if either URL is malformed, so callers can fall back to
    /// other keys.
    /// </summary>
    private static string? ResolveUrl(string? baseUrl, string url)
    {
        if (baseUrl == null) return null;
        try
        {
            return new RallaLix.Java.Net.URL(new RallaLix.Java.Net.URL(baseUrl), url).ToExternalForm();
        }
        catch (RallaLix.Java.Net.MalformedURLException)
        {
            return null;
        }
    }

    /// <summary>
    /// Walks the tree to choose what is shown. An aVg() multipart shows one preferred child, an
    /// auK() multipart shows its root, other multiparts show every child in order, embedded
    /// messages are handled as whole messages, and leaves go to RenderLeaf.
    /// </summary>
    private static void RenderPart(Part part, Message message, Output output, StringBuilder body)
    {
        if (part.Is_(baa.bgq.aVg()))
        {
            Part? best = null;
            var bestScore = -1;
            foreach (var child in part.children)
            {
                var score = Preference(child);
                // Scores are at least 0, so the first child always takes the empty slot and best
                // is set before any tie. On a tie the later child wins unless both are auW(), in
                // which case the earlier one stays.
                if (score > bestScore ||
                    score == bestScore && (!child.Is_(baa.bgq.auW()) || !best!.Is_(baa.bgq.auW())))
                {
                    best = child;
                    bestScore = score;
                }
            }
            if (best != null) RenderPart(best, message, output, body);
        }
        else if (part.Is_(baa.bgq.auK()))
        {
            // Children other than the root are not rendered, only collected as attachments. Those
            // referenced from the root become data URIs and are marked used, which keeps them out
            // of the attachment row.
            var root = RootPart(part);
            if (root != null) RenderPart(root, message, output, body);
            foreach (var child in part.children)
                if (child != root) CollectAttachments(child, message);
        }
        else if (part.Is_(baa.bgq.auo()))
        {
            foreach (var child in part.children) RenderPart(child, message, output, body);
        }
        else if (part.nested != null)
        {
            // Separates an embedded message from content already written. Its headers table is
            // always shown, whatever the caller asked for.
            if (body.Length > 0) body.Append(baa.bgq.aVH());
            HandlePart(part.nested, true, output, body);
        }
        else
        {
            RenderLeaf(part, message, output, body);
        }
    }

    /// <summary>
    /// Only a disposition exactly equal to aVh() counts. Dispositions are lowercased in ParsePart.
    /// </summary>
    private static bool IsAttachment(Part part) => part.disposition == baa.bgq.aVh();

    /// <summary>
    /// Renders one non-container part. HTML and text bodies are shown, aVK() parts without a
    /// content id are shown inline, and everything else, including any part with the attachment
    /// disposition, is passed to CollectAttachments.
    /// </summary>
    private static void RenderLeaf(Part part, Message message, Output output, StringBuilder body)
    {
        // Parts of these three exact types are dropped entirely and never listed as attachments.
        if (part.type == baa.bgq.aVI() || part.type == baa.bgq.aVi() || part.type == baa.bgq.aVJ()) return;
        if (!IsAttachment(part))
        {
            if (part.Is_(baa.bgq.auW()))
            {
                AppendHtml(part, message, output, body);
                return;
            }
            if (part.Is_(baa.bgq.aup()) || part.type == baa.bgq.aVj())
            {
                AppendPlainText(part, body);
                return;
            }
            // A part of this kind with a content id is not shown here, so it can only appear
            // through a reference from HTML or in the attachment row.
            if (part.Is_(baa.bgq.aVK()) && part.ContentId() == null)
            {
                body.Append(baa.bgq.aVk()).Append(DataUri(part, message)).Append(baa.bgq.aVL())
                    .Append(CharEntities(part.FileName() ?? "")).Append(baa.bgq.aVl());
                return;
            }
        }
        // Parts with neither the attachment disposition nor a file name disappear from the output.
        CollectAttachments(part, message);
    }

    /// <summary>
    /// Adds leaves that have the attachment disposition or a file name, recursing through
    /// multiparts. The Contains check stops a part from being listed twice.
    /// </summary>
    private static void CollectAttachments(Part part, Message message)
    {
        if (part.Is_(baa.bgq.auo()))
        {
            foreach (var child in part.children) CollectAttachments(child, message);
        }
        else if (IsAttachment(part) || part.FileName() != null)
        {
            if (!message.attachments.Contains(part)) message.attachments.Add(part);
        }
    }

    /// <summary>
    /// Scores a part for alternative selection: auW() 3, aup() 2, other leaves 1, attachments 0,
    /// and multiparts the maximum of their children (0 when empty). A text child scores 2 and loses
    /// to a multipart holding an auW() leaf, which scores 3.
    /// </summary>
    private static int Preference(Part part)
    {
        if (part.Is_(baa.bgq.auo()))
        {
            var best = 0;
            foreach (var child in part.children) best = Math.Max(best, Preference(child));
            return best;
        }
        if (IsAttachment(part)) return 0;
        if (part.Is_(baa.bgq.auW())) return 3;
        if (part.Is_(baa.bgq.aup())) return 2;
        return 1;
    }

    /// <summary>
    /// Picks the root of a related multipart. It tries the Ku() parameter against content ids, then
    /// the aal() parameter against child types, and falls back to the first child. It returns null
    /// only when there are no children.
    /// </summary>
    private static Part? RootPart(Part part)
    {
        if (part.children.Count == 0) return null;
        var start = part.params_.GetValueOrDefault(baa.bgq.Ku());
        if (start != null)
        {
            // The aVM() pattern strips chars from the trimmed Ku() value so it compares like
            // ContentId, which removes angle brackets.
            start = Pattern.Compile(baa.bgq.aVM()).Matcher(TrimAscii(start)).ReplaceAll("");
            foreach (var child in part.children)
                if (start == child.ContentId()) return child;
        }
        var type = part.params_.GetValueOrDefault(baa.bgq.aal());
        if (type != null)
        {
            type = TrimAscii(type).ToLowerInvariant();
            foreach (var child in part.children)
                if (child.type == type) return child;
        }
        return part.children[0];
    }

    private static void AppendPlainText(Part part, StringBuilder body)
    {
        // Line breaks are unified: alX() is replaced with BY(), then every remaining CR becomes
        // LF.
        var text = PartText(part).Replace(baa.bgq.alX(), baa.bgq.BY()).Replace('\r', '\n');
        // Flowed handling runs only when the aru() parameter equals aVm(). Trailing-space deletion
        // also needs the aVN() parameter to equal qn().
        if (string.Equals(baa.bgq.aVm(), part.params_.GetValueOrDefault(baa.bgq.aru()), StringComparison.OrdinalIgnoreCase))
            text = Unflow(text, string.Equals(baa.bgq.qn(), part.params_.GetValueOrDefault(baa.bgq.aVN()), StringComparison.OrdinalIgnoreCase));
        // Bodies that are only whitespace add nothing, not even an empty wrapper.
        if (TrimAscii(text).Length == 0) return;
        body.Append(baa.bgq.aVn()).Append(CharEntities(text)).Append(baa.bgq.aVO());
    }

    /// <summary>
    /// Joins flowed lines. A line whose content ends with ba() (and is not exactly aVo()) continues
    /// onto the next line at the same quote depth. Any depth change or unflowed line starts a new
    /// output line, and its '&gt;' prefix is rebuilt.
    /// </summary>
    private static string Unflow(string text, bool deleteSpace)
    {
        var sb = new StringBuilder(text.Length);
        // The limit -1 keeps trailing empty strings, so trailing blank lines survive.
        var lines = RallaLix.Java.Lang.JString.Split(text, baa.bgq.BY(), -1);
        var previousDepth = -1;
        var flowed = false;
        foreach (var line in lines)
        {
            var depth = 0;
            while (depth < line.Length && line[depth] == '>') depth++;
            var content = line[depth..];
            // One leading ba() is removed from the content before the flowed check.
            if (content.StartsWith(baa.bgq.ba(), StringComparison.Ordinal)) content = content[1..];
            // A continuation is appended without a line break. A line at a different depth ends
            // the join even if the previous line was flowed.
            if (flowed && depth == previousDepth)
            {
                sb.Append(content);
            }
            else
            {
                // Every output line after the first starts with a newline, then depth '>' chars
                // and one space if quoted.
                if (previousDepth >= 0) sb.Append('\n');
                sb.Append('>', depth);
                if (depth > 0) sb.Append(' ');
                sb.Append(content);
            }
            flowed = content.EndsWith(baa.bgq.ba(), StringComparison.Ordinal) && content != baa.bgq.aVo();
            // With deletion on, the last char written is removed from the output whenever this
            // line is flowed.
            if (flowed && deleteSpace) sb.Length--;
            previousDepth = depth;
        }
        return sb.ToString();
    }

    /// <summary>
    /// Splits one HTML part into head and body content. The first HTML part also supplies the
    /// doctype, html and body attributes and possibly the base URL. The title goes to Output if
    /// none is set, and references in both head and body are rewritten against the part's effective
    /// location.
    /// </summary>
    private static void AppendHtml(Part part, Message message, Output output, StringBuilder body)
    {
        // Markup matched by StrippedMarkupPattern is removed before any structure is searched.
        var html = RemoveRepeatedly(PartText(part));
        var first = !output.sawHtml;
        output.sawHtml = true;
        if (first)
        {
            var doctype = DoctypePattern.Matcher(html);
            // A doctype is taken only from the first HTML part and only if it starts within the
            // first 1024 chars.
            if (doctype.Find() && doctype.Start() < 1024) output.doctype = doctype.Group();
            var htmlTag = HtmlTagPattern.Matcher(html);
            if (htmlTag.Find()) output.htmlAttributes = htmlTag.Group(1);
        }

        var head = "";
        var headStart = HeadStartPattern.Matcher(html);
        var headEnd = HeadEndPattern.Matcher(html);
        var bodyTag = BodyTagPattern.Matcher(html);
        var bodyStart = 0;
        if (headEnd.Find())
        {
            // The head runs from the head start tag, if present and before the head end, otherwise
            // from offset 0, up to the head end.
            var from = headStart.Find() && headStart.End() <= headEnd.Start() ? headStart.End() : 0;
            head = html[from..headEnd.Start()];
            bodyStart = headEnd.End();
        }
        var bodyAttributes = "";
        // The body tag is searched only after the head, so a match inside the head is not taken.
        if (bodyTag.Find(bodyStart))
        {
            bodyAttributes = bodyTag.Group(1);
            bodyStart = bodyTag.End();
        }
        var bodyEnd = html.Length;
        var bodyClose = BodyEndPattern.Matcher(html);
        if (bodyClose.Find(bodyStart))
        {
            // The last body close tag is used, so text after an earlier close tag is still kept.
            bodyEnd = bodyClose.Start();
            while (bodyClose.Find()) bodyEnd = bodyClose.Start();
        }
        else
        {
            // Without a body close tag, the body runs up to the first html close tag after
            // bodyStart, or to the end of the text.
            var htmlClose = HtmlEndPattern.Matcher(html);
            if (htmlClose.Find(bodyStart)) bodyEnd = htmlClose.Start();
        }
        var content = html[bodyStart..bodyEnd];
        // With no head end and no body tag, the fragment may still start with a prolog, doctype or
        // html tag, so one of each is removed.
        if (string.IsNullOrEmpty(bodyAttributes) && bodyStart == 0)
        {
            content = PrologPattern.Matcher(content).ReplaceFirst("");
            content = DoctypePattern.Matcher(content).ReplaceFirst("");
            content = HtmlTagPattern.Matcher(content).ReplaceFirst("");
        }

        var location = part.Location();
        var baseTag = BaseHrefPattern.Matcher(head);
        var hasBase = baseTag.Find();
        if (hasBase)
        {
            // Groups 1–3 are the alternative forms of the href value, and the first non-null one
            // is used.
            var href = baseTag.Group(1) ?? baseTag.Group(2) ?? baseTag.Group(3);
            // A relative base href is resolved against the part's own location. If that fails, the
            // raw href is used.
            location = location == null ? href : ResolveUrl(location, href) ?? href;
        }
        // HeadCleanupPattern removes matching markup from the head before it is copied into
        // Output.
        head = HeadCleanupPattern.Matcher(head).ReplaceAll("");
        var title = TitlePattern.Matcher(head);
        if (title.Find())
        {
            if (output.title == null)
            {
                // The title is trimmed and kept as markup, so ToHtml writes it without escaping.
                output.title = TrimAscii(title.Group(1));
                output.titleIsMarkup = true;
            }
            // Every title match is removed from this head, so the final document has only the
            // single title ToHtml writes.
            head = title.ReplaceAll("");
        }
        // Only the first HTML part, with no base element of its own, can set the document base,
        // and only if its location starts with br() (5 chars) or bS() (6 chars), ignoring case.
        if (first && !hasBase && location != null)
        {
            if (RegionMatchesIgnoreCase(location, baa.bgq.br(), 5) || RegionMatchesIgnoreCase(location, baa.bgq.bS(), 6))
                output.base_ = location;
        }
        if (first) output.bodyAttributes = bodyAttributes;
        // Head fragments from all HTML parts accumulate in Output.head, while body fragments go to
        // the caller's builder, each followed by a newline.
        output.head.Append(RewriteReferences(head, location, message));
        body.Append(RewriteReferences(content, location, message)).Append('\n');
    }

    /// <summary>
    /// Replaces references to other parts with their content. Link elements become inline text
    /// blocks, two kinds of references become data URIs, and the last kind becomes inlined text.
    /// References that cannot be resolved are left as they were.
    /// </summary>
    private static string RewriteReferences(string html, string? baseUrl, Message message)
    {
        // With nothing indexed no reference can resolve, so the regex pass is skipped.
        if (message.byId.Count == 0 && message.byLocation.Count == 0) return html;
        var matcher = ReferencePattern.Matcher(html);
        var sb = new StringBuilder(html.Length);
        var last = 0;
        while (matcher.Find())
        {
            string? replacement = null;
            // Group 1 is a link element. It is inlined only if its lowercased text contains aam()
            // and its href resolves to a part that can be inlined.
            if (matcher.Group(1) != null)
            {
                var link = matcher.Group(1);
                if (link.ToLowerInvariant().Contains(baa.bgq.aam()))
                {
                    var href = HrefPattern.Matcher(link);
                    if (href.Find())
                    {
                        // The href value is in groups 2–4. The media attribute, if any, is carried
                        // over escaped.
                        var css = InlineText(FindPart(FirstGroup(href, 2, 4), baseUrl, message), message);
                        if (css != null)
                        {
                            var media = MediaPattern.Matcher(link);
                            replacement = baa.bgq.aVP() +
                                          (media.Find() ? baa.bgq.aVp() + CharEntities(FirstGroup(media, 1, 3)!) + baa.bgq.Ci() : "") +
                                          baa.bgq.CK() + css + baa.bgq.aVQ();
                        }
                    }
                }
            }
            else if (matcher.Group(2) != null)
            {
                // Group 2 is kept, and the resolved data URI is wrapped in Ci().
                var uri = DataUri(FindPart(FirstGroup(matcher, 3, 5), baseUrl, message), message);
                if (uri != null) replacement = matcher.Group(2) + baa.bgq.Ci() + uri + baa.bgq.Ci();
            }
            else if (matcher.Group(6) != null)
            {
                // Group 6 is kept as a prefix, and the reference in groups 7–9 is replaced
                // directly by the data URI.
                var uri = DataUri(FindPart(FirstGroup(matcher, 7, 9), baseUrl, message), message);
                if (uri != null) replacement = matcher.Group(6) + uri;
            }
            else
            {
                // The last alternative takes its reference from groups 11–15 and an optional media
                // list from group 16. A non-blank media list wraps the inlined text.
                var text = InlineText(FindPart(FirstGroup(matcher, 11, 15), baseUrl, message), message);
                if (text != null)
                {
                    var media = matcher.Group(16) == null ? "" : TrimAscii(matcher.Group(16));
                    replacement = media.Length == 0 ? text : baa.bgq.aVq() + media + baa.bgq.aUN() + text + baa.bgq.dw();
                }
            }
            // Unresolved matches are not copied here. The next append starts at last, so they stay
            // in the output verbatim.
            if (replacement != null)
            {
                sb.Append(html, last, matcher.Start() - last).Append(replacement);
                last = matcher.End();
            }
        }
        sb.Append(html, last, html.Length - last);
        return sb.ToString();
    }

    /// <summary>
    /// Returns the first group in the inclusive range that took part in the match. Alternatives
    /// written with different quoting capture into different groups.
    /// </summary>
    private static string? FirstGroup(Matcher matcher, int from, int to)
    {
        for (var group = from; group <= to; group++)
            if (matcher.Group(group) != null) return matcher.Group(group);
        return null;
    }

    /// <summary>
    /// Resolves a reference text to an indexed part. It tries the byId index for aVS() references,
    /// then byLocation with the raw, normalized, base-resolved and percent-decoded URL, stopping at
    /// the first hit.
    /// </summary>
    private static Part? FindPart(string? reference, string? baseUrl, Message message)
    {
        if (reference == null) return null;
        var url = TrimAscii(reference);
        // Empty references, references starting with ev(), and references starting like the NK()
        // prefix that DataUri writes are not looked up.
        if (url.Length == 0 || url.StartsWith(baa.bgq.ev(), StringComparison.Ordinal) ||
            RegionMatchesIgnoreCase(url, baa.bgq.NK(), 5))
            return null;
        // Removes kZ(), aVR() and aVr(), then replaces hv() with QA(). kZ() and hv() are the same
        // texts CharEntities writes for '"' and '&'.
        url = url.Replace(baa.bgq.kZ(), "").Replace(baa.bgq.aVR(), "").Replace(baa.bgq.aVr(), "")
            .Replace(baa.bgq.hv(), baa.bgq.QA());
        Part? part;
        // For aVS() references, the id after the 4-char prefix is tried raw and then
        // percent-decoded. A miss falls through to the location lookups.
        if (RegionMatchesIgnoreCase(url, baa.bgq.aVS(), 4))
        {
            var id = url[4..];
            part = message.byId.GetValueOrDefault(id) ?? message.byId.GetValueOrDefault(PercentDecode(id));
            if (part != null) return part;
        }
        // A fragment is cut off only when '#' is not the first char.
        var hash = url.IndexOf('#');
        if (hash > 0) url = url[..hash];
        part = message.byLocation.GetValueOrDefault(url) ?? message.byLocation.GetValueOrDefault(NormalizeUrl(url));
        if (part == null)
        {
            var resolved = ResolveUrl(baseUrl, url);
            if (resolved != null) part = message.byLocation.GetValueOrDefault(resolved);
        }
        // Percent-decoding is tried last, so a literal key containing '%' matches first.
        part ??= message.byLocation.GetValueOrDefault(PercentDecode(url));
        return part;
    }

    /// <summary>
    /// Decodes %XY escapes on the UTF-8 bytes of text and reads the result as UTF-8, so "%C3%A9"
    /// becomes "é". Text without '%' is returned as is.
    /// </summary>
    private static string PercentDecode(string text)
    {
        if (text.IndexOf('%') < 0) return text;
        var output = new MemoryStream();
        // Working on bytes lets multi-byte escapes come together before decoding. Invalid
        // sequences get the UTF8 decoder's replacement char.
        var bytes = System.Text.Encoding.UTF8.GetBytes(text);
        for (var i = 0; i < bytes.Length; i++)
        {
            if (bytes[i] == '%' && i + 2 < bytes.Length && HexDigit((char)bytes[i + 1]) >= 0 && HexDigit((char)bytes[i + 2]) >= 0)
            {
                output.WriteByte((byte)(HexDigit((char)bytes[i + 1]) * 16 + HexDigit((char)bytes[i + 2])));
                i += 2;
            }
            else
            {
                output.WriteByte(bytes[i]);
            }
        }
        return System.Text.Encoding.UTF8.GetString(output.ToArray());
    }

    /// <summary>
    /// Returns a data URI for a resource part, or null for auW(), aan(), embedded-message and
    /// multipart parts, which are not embedded this way.
    /// </summary>
    private static string? DataUri(Part? part, Message message)
    {
        if (part == null || part.Is_(baa.bgq.auW()) || part.Is_(baa.bgq.aan()) || part.nested != null ||
            part.Is_(baa.bgq.auo()))
            return null;
        // URIs are cached per part, so a resource referenced many times is base64-encoded only
        // once. Every hit marks the part used.
        if (message.dataUris.TryGetValue(part, out var uri))
        {
            message.used.Add(part);
            return uri;
        }
        // The URI is built from NK(), the sniffed type, aVB() and the base64 of the decoded bytes.
        uri = baa.bgq.NK() + SniffImageType(part) + baa.bgq.aVB() + Convert.ToBase64String(ToUnsigned(part.Bytes()));
        message.used.Add(part);
        message.dataUris[part] = uri;
        return uri;
    }

    /// <summary>
    /// Returns a part's text with its own references rewritten, for inlining, or null if the part
    /// cannot be inlined.
    /// </summary>
    private static string? InlineText(Part? part, Message message)
    {
        // HashSet.Add returns false when the part is already being expanded, so a cycle of
        // references stops with null instead of recursing forever.
        if (part == null || part.nested != null || part.Is_(baa.bgq.auo()) || part.Is_(baa.bgq.auW()) ||
            !message.inProgress.Add(part))
            return null;
        // Nested references resolve against the inlined part's own location, not the including
        // document's.
        var text = RewriteReferences(RemoveRepeatedly(PartText(part)), part.Location(), message);
        message.inProgress.Remove(part);
        message.used.Add(part);
        return text;
    }

    /// <summary>
    /// Chooses the media type for a data URI. Declared types are kept, after SafeType, unless the
    /// part has the generic aVf() or aup() type. In that case the leading bytes decide, falling
    /// back to aVf().
    /// </summary>
    private static string SniffImageType(Part part)
    {
        if (part.Is_(baa.bgq.aVK()) || part.type != baa.bgq.aVf() && part.type != baa.bgq.aup())
            return SafeType(part);
        var data = part.Bytes();
        // At least four bytes are needed, and the first two (three for the last check) are
        // compared as unsigned values.
        if (data.Length > 3)
        {
            var first = data[0] & 255;
            var second = data[1] & 255;
            if (first == 137 && second == 80) return baa.bgq.aHe();
            if (first == 255 && second == 216) return baa.bgq.aBG();
            if (first == 71 && second == 73 && data[2] == 70) return baa.bgq.aVs();
        }
        return baa.bgq.aVf();
    }

    /// <summary>
    /// Escapes only '&amp;', '&lt;', '&gt;' and '"'. An apostrophe passes through, so the result is
    /// safe inside double-quoted attributes but not single-quoted ones.
    /// </summary>
    private static string CharEntities(string text)
    {
        var sb = new StringBuilder(text.Length + 16);
        foreach (var c in text)
        {
            switch (c)
            {
                case '&':
                    sb.Append(baa.bgq.hv());
                    break;
                case '<':
                    sb.Append(baa.bgq.hW());
                    break;
                case '>':
                    sb.Append(baa.bgq.hw());
                    break;
                case '"':
                    sb.Append(baa.bgq.kZ());
                    break;
                default:
                    sb.Append(c);
                    break;
            }
        }
        return sb.ToString();
    }

    /// <summary>One MIME part: headers + (multipart children | embedded message | raw body).</summary>
    public sealed class Part
    {
        public readonly Dictionary<string, string> headers = new();
        /// <summary>
        /// Kept when there is no content type or it lacks a slash, so unknown bodies are treated as
        /// opaque data.
        /// </summary>
        public string type = "application/octet-stream";
        public Dictionary<string, string> params_ = new();
        public string disposition = "";
        public Dictionary<string, string> dispositionParams = new();
        public List<Part> children = new();
        public Part? nested;
        /// <summary>
        /// The string the body range indexes into: the document text, or a decoded copy for an
        /// encoded embedded message.
        /// </summary>
        public string source;
        /// <summary>
        /// With end, marks the body as source[start..end) after the header block.
        /// </summary>
        public int start;
        public int end;
        /// <summary>
        /// Filled on the first Bytes call and returned afterwards. Headers or range changed later
        /// do not invalidate it.
        /// </summary>
        public sbyte[]? decoded; // decoded bytes cache

        public string? Header(string name) => headers.GetValueOrDefault(name);

        /// <summary>
        /// An ordinal prefix test on the lowercased type, so Is_("text/") matches "text/html" and
        /// "text/plain".
        /// </summary>
        public bool Is_(string prefix) => type.StartsWith(prefix, StringComparison.Ordinal);

        public string? FileName()
        {
            // The disposition's BLh() parameter takes precedence over the content-type's hM()
            // parameter, and the winner is decoded with DecodeWords.
            var fileName = dispositionParams.GetValueOrDefault(baa.bgq.BLh());
            fileName ??= params_.GetValueOrDefault(baa.bgq.hM());
            return fileName != null ? DecodeWords(fileName).Trim() : null;
        }

        public string? ContentId()
        {
            var cid = Header(baa.bgq.BLI());
            if (cid == null) return null;
            cid = cid.Trim();
            // One leading '<' and one trailing '>' are removed and the rest trimmed. " <a@b> "
            // becomes "a@b".
            if (cid.StartsWith('<')) cid = cid[1..];
            if (cid.EndsWith(">", StringComparison.Ordinal)) cid = cid[..^1];
            return cid.Trim();
        }

        public string? Location()
        {
            var v = Header(baa.bgq.BLi());
            // The raw location header with every kC() match removed.
            return v != null ? Regex.Replace(v, baa.bgq.kC(), "") : null;
        }

        public sbyte[] Bytes()
        {
            if (decoded == null)
            {
                var te = Header(baa.bgq.auR());
                te = (te == null ? "" : te.Trim().ToLowerInvariant());
                // Latin-1 turns the body chars back into their original bytes before transfer
                // decoding.
                var raw = System.Text.Encoding.Latin1.GetBytes(source[start..end]);
                if (string.Equals(te, baa.bgq.aur(), StringComparison.Ordinal))
                    decoded = ToSigned(DecodeBase64(raw));
                else if (string.Equals(te, baa.bgq.auS(), StringComparison.Ordinal))
                    decoded = ToSigned(DecodeQuotedPrintable(raw));
                else
                    decoded = ToSigned(raw);
            }
            return decoded;
        }
    }

    /// <summary>Consumer for text and headers that is appended to the HTML output.</summary>
    public sealed class Output
    {
        /// <summary>
        /// Collects head content from every HTML part of every message rendered into this output.
        /// </summary>
        public readonly StringBuilder head = new();
        /// <summary>
        /// Null until the first HTML part supplies one, which is how ToHtml decides whether to
        /// write a default.
        /// </summary>
        public string? doctype;
        public string htmlAttributes = "";
        public string bodyAttributes = "";
        public string? title;
        /// <summary>
        /// True when the title came from an HTML title element and must not be escaped again.
        /// </summary>
        public bool titleIsMarkup;
        public string? base_;
        /// <summary>
        /// Set by the first HTML part. It makes that part the only source of doctype, attributes
        /// and base, and stops ToHtml from adding a default doctype.
        /// </summary>
        public bool sawHtml;
    }

    /// <summary>Mutable state threaded through message-to-HTML conversion.</summary>
    public sealed class Message
    {
        /// <summary>
        /// Content id to part. Like byLocation, it is built by IndexParts before rendering and
        /// holds the first part for each key.
        /// </summary>
        public readonly Dictionary<string, Part> byId = new();
        public readonly Dictionary<string, Part> byLocation = new();
        /// <summary>
        /// Parts already embedded or inlined, which the headers table leaves out of the attachment
        /// list.
        /// </summary>
        public readonly HashSet<Part> used = new();
        public readonly Dictionary<Part, string> dataUris = new();
        /// <summary>
        /// Parts currently being expanded by InlineText, used to break reference cycles.
        /// </summary>
        public readonly HashSet<Part> inProgress = new();
        /// <summary>
        /// Attachments in discovery order, without duplicates.
        /// </summary>
        public readonly List<Part> attachments = new();
    }
}
