/*
 * Implements Java-style properties on a Hashtable, with an optional chain of defaults that is
 * consulted when a key has no string value. Load reads a whole byte stream or reader into text,
 * then LoadFromText splits it into lines and joins continuation lines. It then finds each
 * key/value separator and unescapes both sides before Put. Store writes the reverse: an optional
 * comment block, a timestamp comment, then escaped key=value lines, encoded as ISO-8859-1 bytes.
 */
using System.Globalization;
using System.Text;
using Adapters;
using RallaLix.Java.Io;

namespace RallaLix.Java.Util;

// A java.util.Properties backed by a Hashtable<object, object>, inheriting all its methods and fields.

public class Properties : Hashtable<object, object>
{
    /// <summary>
    /// May be null; when set, lookups and StringPropertyNames recurse through it, and through its
    /// own defaults.
    /// </summary>
    private readonly Properties defaults;

    public Properties() { }

    public Properties(Properties defaults)
    {
        this.defaults = defaults;
    }

    public string GetProperty(string key)
    {
        object result = Get(key);
        string value = result as string;
        // A value that is not a string counts as missing, so after Put("a", 5) GetProperty("a")
        // returns the default's value, or null.
        if (value == null && defaults != null)
            return defaults.GetProperty(key);
        return value;
    }

    public string GetProperty(string key, string defaultValue)
    {
        string value = GetProperty(key);
        // defaultValue is used only when neither this table nor any defaults in the chain holds a
        // string.
        return value ?? defaultValue;
    }

    public object SetProperty(string key, string value)
    {
        return Put(key, value);
    }

    // Returns a set of property names that are strings.
    public Set<string> StringPropertyNames()
    {
        // Names from the defaults chain are added first, and names found in both places appear
        // once.
        HashSet<string> names = new HashSet<string>();
        if (defaults != null)
        {
            foreach (string name in defaults.StringPropertyNames()) names.Add(name);
        }
        foreach (object key in KeySet())
        {
            // Keys that are not strings are left out.
            if (key is string) names.Add((string)key);
        }
        return names;
    }

    // Returns an enumeration of this table's property names.
    public RallaLix.Java.Util.Enumeration<object> PropertyNames()
    {
        // Snapshot the keys so callers can iterate while the table changes.
        return new EnumerableIterator<object>(new System.Collections.Generic.List<object>(KeySet()));
    }

    // Loads a property list (.properties format) from an input stream.
    // Reads all bytes, then decodes them as ISO-8859-1 and parses line-by-line.
    public void Load(InputStream inStream)
    {
        // Reads one byte at a time until Read returns a negative value.
        System.Collections.Generic.List<byte> bytes = new System.Collections.Generic.List<byte>();
        int b;
        while ((b = inStream.Read()) >= 0) bytes.Add((byte) b);
        string text = System.Text.Encoding.Latin1.GetString(bytes.ToArray());
        LoadFromText(text);
    }

    // Loads from a character reader.
    public void Load(Reader reader)
    {
        // Reads every char until Read returns a negative value, with no byte decoding.
        StringBuilder sb = new StringBuilder();
        int ch;
        while ((ch = reader.Read()) >= 0) sb.Append((char) ch);
        LoadFromText(sb.ToString());
    }

    // Parses Java properties text and populates the table.
    private void LoadFromText(string text)
    {
        // Normalize line separators to "\n"
        string[] rawLines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        int i = 0;
        while (i < rawLines.Length)
        {
            // Leading spaces, tabs and form feeds are dropped before the blank-line and comment
            // checks.
            string raw = rawLines[i].TrimStart(' ', '\t', '\f');
            if (raw.Length == 0) { i++; continue; }
            // A line starting with # or ! is a comment and is skipped.
            if (raw[0] == '#' || raw[0] == '!') { i++; continue; }

            // Handle line continuations: an unescaped backslash at the end of the line.
            string logical = raw;
            // The trailing backslash is removed and the next line is appended without its leading
            // whitespace, so "a=1\" followed by "   2" becomes "a=12". A backslash on the last
            // line stays in place.
            while (EndsWithBackslash(logical) && i + 1 < rawLines.Length)
            {
                logical = logical.Substring(0, logical.Length - 1) + rawLines[++i].TrimStart(' ', '\t', '\f');
            }

            // The key ends at the first unescaped whitespace, ':' or '='
            int eq = -1;
            for (int k = 0; k < logical.Length; k++)
            {
                // An escaped character is skipped, so "a\:b" keeps its colon inside the key.
                if (logical[k] == '\\') { k++; continue; }
                if (logical[k] == '\t' || logical[k] == '\f' || logical[k] == ' ' || logical[k] == ':' || logical[k] == '=')
                {
                    eq = k; break;
                }
            }
            // With no separator the whole line is the key and the value is empty.
            string key = eq < 0 ? logical : logical.Substring(0, eq);
            string value = "";
            if (eq >= 0)
            {
                // Skip whitespace and at most one : or =
                int v = eq;
                while (v < logical.Length && (logical[v] == '\t' || logical[v] == '\f' || logical[v] == ' ')) v++;
                // For "key  =  value" the separator is the first space; the spaces, then one '=',
                // then more spaces are skipped, leaving "value". For "key:=x" the value is "=x".
                if (v < logical.Length && (logical[v] == ':' || logical[v] == '=')) v++;
                while (v < logical.Length && (logical[v] == '\t' || logical[v] == '\f' || logical[v] == ' ')) v++;
                value = logical.Substring(v);
            }
            // A key that appears again overwrites the earlier value through Put.
            Put(Unescape(key), Unescape(value));
            i++;
        }
    }

    private static bool EndsWithBackslash(string s)
    {
        int count = 0;
        for (int k = s.Length - 1; k >= 0 && s[k] == '\\'; k--) count++;
        // An odd count means the last backslash is unescaped: "x\" continues the line, while "x\\"
        // ends in an escaped backslash and does not.
        return (count % 2) == 1;
    }

    // Converts escape sequences per Java properties rules:
    // \t, \n, \r, \f and \uXXXX; any other escaped character stands for itself.
    private static string Unescape(string s)
    {
        StringBuilder sb = new StringBuilder(s.Length);
        for (int k = 0; k < s.Length; k++)
        {
            char c = s[k];
            // A lone backslash at the end of the string is kept as is.
            if (c != '\\' || k + 1 >= s.Length) { sb.Append(c); continue; }
            char next = s[++k];
            switch ((int)next)
            {
                case 't': sb.Append('\t'); break;
                case 'n': sb.Append('\n'); break;
                case 'r': sb.Append('\r'); break;
                case 'f': sb.Append('\f'); break;
                case 'u':
                    if (k + 4 < s.Length)
                    {
                        sb.Append((char) System.Convert.ToInt32(s.Substring(k + 1, 4), 16));
                        k += 4;
                    }
                    else sb.Append(next);
                    break;
                default: sb.Append(next); break;
            }
        }
        return sb.ToString();
    }

    // Stores the properties to an output stream in .properties format.
    public void Store(OutputStream o, string comments)
    {
        StringBuilder sb = new StringBuilder();
        if (comments != null) AppendComment(sb, comments);
        // The timestamp comment is always written, in UTC with an invariant-culture format.
        sb.Append('#').Append(System.DateTime.UtcNow.ToString("ddd MMM dd HH:mm:ss 'UTC' yyyy", System.Globalization.CultureInfo.InvariantCulture)).Append('\n');

        // Entries are written in EntrySet order.
        foreach (Map.Entry<object, object> e in EntrySet())
        {
            // A null key or value is written as an empty string.
            string key = EscapeKeyValue(e.GetKey()?.ToString() ?? "", true);
            string val = EscapeKeyValue(e.GetValue()?.ToString() ?? "", false);
            sb.Append(key).Append('=').Append(val).Append('\n');
        }
        // The text is written as ISO-8859-1 bytes.
        byte[] bytes = System.Text.Encoding.Latin1.GetBytes(sb.ToString());
        foreach (byte b in bytes) o.Write(b);
    }

    private static void AppendComment(StringBuilder sb, string comment)
    {
        sb.Append('#');
        for (int i = 0; i < comment.Length; i++)
        {
            char ch = comment[i];
            if (ch == '\n' || ch == '\r')
            {
                // CRLF is treated as a single line break.
                if (ch == '\r' && i + 1 < comment.Length && comment[i + 1] == '\n') i++;
                sb.Append('\n');
                // The next comment line is given '#' unless it already starts with ! or #; a break
                // at the very end adds none.
                if (i + 1 < comment.Length && comment[i + 1] != '!' && comment[i + 1] != '#') sb.Append('#');
            }
            else if (ch > 255)
            {
                sb.Append("\\u").Append(((int) ch).ToString("x4"));
            }
            else sb.Append(ch);
        }
        sb.Append('\n');
    }

    private static string EscapeKeyValue(string s, bool key)
    {
        StringBuilder sb = new StringBuilder(s.Length * 2);
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            switch (c)
            {
                // Keys escape every space so that none ends the key on load. Values escape only a
                // leading space, since the loader strips leading whitespace from values.
                case ' ': sb.Append((i == 0 || key) ? "\\ " : " "); break;
                case '\t': sb.Append("\\t"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\f': sb.Append("\\f"); break;
                case '!':
                case '#':
                case ':':
                case '=':
                case '\\':
                    sb.Append('\\').Append(c); break;
                default:
                    if (c < 32 || c > 126) sb.Append("\\u").Append(((int) c).ToString("x4"));
                    else sb.Append(c);
                    break;
            }
        }
        return sb.ToString();
    }
}
