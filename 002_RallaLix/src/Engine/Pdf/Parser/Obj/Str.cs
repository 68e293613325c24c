using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;

namespace RallaLix.Engine.Pdf.Parser.Obj;

/// <summary>
/// String object with type code 3. Holds the raw bytes; text is kept as ISO-8859-1 when every
/// character fits, otherwise as UTF-16BE behind a byte order mark.
/// </summary>
public sealed class Str : PdfObject
{
    private readonly sbyte[] bytes;

    /// <summary>
    /// Whether the string is written in its hex form.
    /// </summary>
    private readonly bool hex;

    public Str(string text) : this(text, false)
    {
    }

    /// <summary>
    /// With unicode set the text is always stored as UTF-16BE with a byte order mark.
    /// </summary>
    public Str(string text, bool unicode)
    {
        if (text == null)
        {
            text = PdfTokens.EMPTYSTR;
        }
        bool latin = !unicode;
        for (int i = 0; latin && i < text.Length; i++)
        {
            latin = text[i] <= 255;
        }
        if (latin)
        {
            bytes = JString.GetBytes(text, StandardCharsets.ISO_8859_1);
        }
        else
        {
            sbyte[] utf16 = JString.GetBytes(text, StandardCharsets.UTF_16BE);
            bytes = new sbyte[utf16.Length + 2];
            bytes[0] = unchecked((sbyte)0xFE);
            bytes[1] = unchecked((sbyte)0xFF);
            JSystem.Arraycopy(utf16, 0, bytes, 2, utf16.Length);
        }
    }

    /// <summary>
    /// Wraps bytes as they are, e.g. as read from a file; hex selects the written form.
    /// </summary>
    public Str(sbyte[] bytes, bool hex)
    {
        this.bytes = bytes != null ? bytes : new sbyte[0];
        this.hex = hex;
    }

    public sbyte[] GetBytes()
    {
        return bytes;
    }

    /// <summary>
    /// The text of the string: UTF-16BE after a FE FF mark, UTF-8 after an EF BB BF mark, else one
    /// character per byte.
    /// </summary>
    public string GetString()
    {
        if (bytes.Length >= 2 && (bytes[0] & 0xFF) == 0xFE && (bytes[1] & 0xFF) == 0xFF)
        {
            return JString.NewString(bytes, 2, bytes.Length - 2, StandardCharsets.UTF_16BE);
        }
        if (bytes.Length >= 3 && (bytes[0] & 0xFF) == 0xEF && (bytes[1] & 0xFF) == 0xBB && (bytes[2] & 0xFF) == 0xBF)
        {
            return JString.NewString(bytes, 3, bytes.Length - 3, StandardCharsets.UTF_8);
        }
        return JString.NewString(bytes, StandardCharsets.ISO_8859_1);
    }

    /// <summary>
    /// The string in PDF syntax, e.g. (a\(b\)) or &lt;48656C&gt;.
    /// </summary>
    public override string ToString()
    {
        return hex ? ToHex(bytes) : ToLiteral(bytes);
    }

    private static string ToHex(sbyte[] data)
    {
        StringBuilder sb = new StringBuilder(data.Length * 2 + 2);
        sb.Append('<');
        foreach (sbyte b in data)
        {
            sb.Append(JString.Format("%02X", b & 0xFF));
        }
        return sb.Append('>').ToString();
    }

    private static string ToLiteral(sbyte[] data)
    {
        StringBuilder sb = new StringBuilder(data.Length + 2);
        sb.Append('(');
        foreach (sbyte b in data)
        {
            char c = (char)(b & 0xFF);
            // Parentheses and backslash are escaped; line ends are escaped because a raw one reads
            // back as a single LF.
            switch (c)
            {
                case '(':
                case ')':
                case '\\':
                    sb.Append('\\').Append(c);
                    break;
                case '\r':
                    sb.Append("\\r");
                    break;
                case '\n':
                    sb.Append("\\n");
                    break;
                default:
                    sb.Append(c);
                    break;
            }
        }
        return sb.Append(')').ToString();
    }

    /// <summary>
    /// Inside an object written under a security handler the bytes are encrypted with that
    /// object's number and written in hex form.
    /// </summary>
    public override void Write(CountingStream out_, PdfDoc doc, RallaLix.Java.Util.HashMap<int?, long?> objects, int num, int gen)
    {
        if (doc == null || doc.xref == null || doc.xref.newEncrypt == null || num <= 0)
        {
            base.Write(out_, doc, objects, num, gen);
            return;
        }
        if (this.id != null && this.id.newNum > 0)
        {
            StoreOffset(this.id.newNum, out_, objects);
            out_.Write(JString.GetBytes(this.id.ToString() + PdfTokens.OBJ_OPEN, StandardCharsets.ISO_8859_1));
        }
        sbyte[] encrypted = doc.xref.newEncrypt.DecryptBuffer(num, gen, bytes);
        out_.Write(JString.GetBytes(ToHex(encrypted) + PdfTokens.SPACE, StandardCharsets.ISO_8859_1));
        if (this.id != null && this.id.newNum > 0)
        {
            out_.Write(JString.GetBytes(PdfTokens.ENDOBJ_NL, StandardCharsets.ISO_8859_1));
        }
    }

    public override bool Equals(object? o)
    {
        return o is Str && RallaLix.Java.Util.Arrays.Equals<sbyte>(bytes, ((Str)o).bytes);
    }

    public override int GetHashCode()
    {
        return RallaLix.Java.Util.Arrays.GetHashCode<sbyte>(bytes);
    }

    public override int GetType()
    {
        return 3;
    }
}
