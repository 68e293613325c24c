using System;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Net;

namespace RallaLix.Engine.Html.Engine;

/// <summary>
/// Resource loader with no cache: reads files, URLs and <c>data:</c> addresses directly, and
/// decodes HTML and style sheet bytes by their byte order mark, meta charset or a given charset.
/// </summary>
public class DefaultResourceLoader : ResourceLoader
{
    /// <summary>How many leading bytes are searched for a meta charset.</summary>
    private const int MetaSniffLength = 4096;

    public virtual InputStream Open(string uri)
    {
        if (uri == null || JString.Length(uri) == 0)
        {
            throw new System.IO.IOException("empty resource address");
        }
        if (JString.RegionMatches(uri, true, 0, "data:", 0, 5))
        {
            return new ByteArrayInputStream(DecodeDataUri(uri));
        }
        if (!HasScheme(uri))
        {
            return new FileInputStream(uri);
        }
        URI parsed = new URI(uri);
        if (JString.EqualsIgnoreCase("file", parsed.GetScheme()))
        {
            return new FileInputStream(parsed.GetPath());
        }
        return parsed.ToURL().OpenStream();
    }

    public virtual string Resolve(string baseUri, string href)
    {
        if (href == null)
        {
            return baseUri;
        }
        string reference = JString.Trim(href);
        // An absolute reference, or one with no base to resolve against, stands as written.
        if (baseUri == null || JString.Length(baseUri) == 0 || HasScheme(reference))
        {
            return reference;
        }
        try
        {
            URI @base = HasScheme(baseUri) ? new URI(baseUri) : new File(baseUri).ToURI();
            return @base.Resolve(reference).ToString();
        }
        catch (Exception)
        {
            return reference;
        }
    }

    public virtual string ReadText(string uri, string charset)
    {
        sbyte[] bytes = ReadAll(Open(uri));
        // A byte order mark wins over the given charset; without either the bytes are sniffed.
        string[] bom = Bom(bytes);
        if (bom != null)
        {
            return Decode(bytes, JInteger.ParseInt(bom[1]), bom[0]);
        }
        return Decode(bytes, 0, charset == null || JString.Length(charset) == 0 ? SniffCharset(bytes) : charset);
    }

    /// <summary>
    /// The text of an HTML document: a byte order mark decides first, then (when
    /// <paramref name="sniffMeta"/> is set) a meta charset, then the given charset, then the
    /// default one.
    /// </summary>
    public static string DecodeHtml(sbyte[] bytes, string charset, bool sniffMeta, string defaultCharset)
    {
        string[] bom = Bom(bytes);
        if (bom != null)
        {
            return Decode(bytes, JInteger.ParseInt(bom[1]), bom[0]);
        }
        string sniffed = sniffMeta ? SniffMetaCharset(bytes) : null;
        string chosen = sniffed != null ? sniffed : charset != null && JString.Length(charset) > 0 ? charset : defaultCharset;
        return Decode(bytes, 0, chosen == null || JString.Length(chosen) == 0 ? "UTF-8" : chosen);
    }

    /// <summary>The charset of the bytes by their byte order mark or meta charset, else UTF-8.</summary>
    public static string SniffCharset(sbyte[] bytes)
    {
        string[] bom = Bom(bytes);
        if (bom != null)
        {
            return bom[0];
        }
        string meta = SniffMetaCharset(bytes);
        return meta != null ? meta : "UTF-8";
    }

    /// <summary>
    /// The charset a <c>&lt;meta charset&gt;</c> or <c>content="...; charset=..."</c> declaration
    /// names in the first bytes of the document, or null.
    /// </summary>
    public static string SniffMetaCharset(sbyte[] data)
    {
        if (data == null)
        {
            return null;
        }
        int n = Math.Min(data.Length, MetaSniffLength);
        char[] chars = new char[n];
        for (int i = 0; i < n; i++)
        {
            chars[i] = char.ToLowerInvariant((char)(data[i] & 0xFF));
        }
        string head = new string(chars);
        int meta = head.IndexOf("<meta", StringComparison.Ordinal);
        while (meta >= 0)
        {
            int end = head.IndexOf('>', meta);
            string tag = end < 0 ? head.Substring(meta) : head.Substring(meta, end - meta);
            int at = tag.IndexOf("charset", StringComparison.Ordinal);
            if (at >= 0)
            {
                int p = at + 7;
                while (p < tag.Length && (tag[p] == ' ' || tag[p] == '='))
                {
                    p++;
                }
                while (p < tag.Length && (tag[p] == '"' || tag[p] == '\''))
                {
                    p++;
                }
                int start = p;
                while (p < tag.Length && (char.IsLetterOrDigit(tag[p]) || tag[p] == '-' || tag[p] == '_' || tag[p] == ':' || tag[p] == '.'))
                {
                    p++;
                }
                if (p > start)
                {
                    return tag.Substring(start, p - start);
                }
            }
            if (end < 0)
            {
                break;
            }
            meta = head.IndexOf("<meta", end, StringComparison.Ordinal);
        }
        return null;
    }

    /// <summary>The charset and length of a leading byte order mark, or null.</summary>
    private static string[] Bom(sbyte[] data)
    {
        if (data.Length >= 3 && (data[0] & 0xFF) == 0xEF && (data[1] & 0xFF) == 0xBB && (data[2] & 0xFF) == 0xBF)
        {
            return new string[] { "UTF-8", "3" };
        }
        if (data.Length >= 2 && (data[0] & 0xFF) == 0xFE && (data[1] & 0xFF) == 0xFF)
        {
            return new string[] { "UTF-16BE", "2" };
        }
        if (data.Length >= 2 && (data[0] & 0xFF) == 0xFF && (data[1] & 0xFF) == 0xFE)
        {
            return new string[] { "UTF-16LE", "2" };
        }
        return null;
    }

    private static string Decode(sbyte[] bytes, int offset, string charset)
    {
        try
        {
            return JString.NewString(bytes, offset, bytes.Length - offset, charset);
        }
        catch (Exception)
        {
            // A charset the platform does not know falls back to UTF-8.
            return JString.NewString(bytes, offset, bytes.Length - offset, "UTF-8");
        }
    }

    /// <summary>Whether the text starts with a URI scheme of two or more characters (so a drive letter is not one).</summary>
    private static bool HasScheme(string s)
    {
        int colon = JString.IndexOf(s, ':');
        if (colon < 2)
        {
            return false;
        }
        for (int i = 0; i < colon; i++)
        {
            char c = JString.CharAt(s, i);
            if (!(char.IsLetterOrDigit(c) || c == '+' || c == '-' || c == '.'))
            {
                return false;
            }
        }
        return char.IsLetter(JString.CharAt(s, 0));
    }

    /// <summary>The bytes of a <c>data:</c> address, base64 or percent-encoded.</summary>
    private static sbyte[] DecodeDataUri(string uri)
    {
        int comma = JString.IndexOf(uri, ',');
        if (comma < 0)
        {
            throw new System.IO.IOException("malformed data address");
        }
        string header = JString.Substring(uri, 5, comma);
        string payload = JString.Substring(uri, comma + 1);
        byte[] bytes = JString.EndsWith(JString.ToLowerCase(header), ";base64")
            ? Convert.FromBase64String(Uri.UnescapeDataString(payload))
            : System.Text.Encoding.UTF8.GetBytes(Uri.UnescapeDataString(payload));
        return (sbyte[])(object)bytes;
    }

    private static sbyte[] ReadAll(InputStream input)
    {
        ByteArrayOutputStream @out = new ByteArrayOutputStream();
        try
        {
            sbyte[] buffer = new sbyte[8192];
            int n;
            while ((n = input.Read(buffer)) != -1)
            {
                @out.Write(buffer, 0, n);
            }
        }
        finally
        {
            input.Close();
        }
        return @out.ToByteArray();
    }
}
