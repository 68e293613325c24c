/*
 * Writes COS objects as PDF syntax bytes into a caller-supplied ByteArrayOutputStream, acting as a
 * visitor. Each VisitFrom method writes one object type. Containers call WriteValue for their
 * members, which writes an indirect or keyed member as an "N G R" reference and otherwise recurses
 * through Accept. Keywords and numbers go out as US-ASCII text, while string and stream contents
 * are written as raw bytes. Position reports the stream's total size, so when the stream already
 * holds earlier content it gives an absolute offset.
 */
using System.Text;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Math;
using RallaLix.Java.Nio.Charset;
using StringBuilder = RallaLix.Java.Lang.StringBuilder;

namespace RallaLix.Engine.Pdf.Cos.Writer;

/// <summary>
/// Сериализует граф COS-объектов в байты PDF. Рекурсивная сериализация словарей и массивов,
/// индирект-ссылки, строки (literal/hex), имена, числа, потоки (данные пишутся без перекодирования),
/// null и boolean. См. PDF 32000-1:2008, §7.3-7.4.
/// </summary>
public sealed class COSWriter : ICOSVisitor<object>
{
    private static readonly Charset US_ASCII = Charset.ForName("US-ASCII");

    /// <summary>The keywords of the PDF syntax, as the lexer reads them back.</summary>
    public const string EOL = "\n";
    public const string OBJ = "obj";
    public const string ENDOBJ = "endobj";
    public const string STREAM = "stream";
    public const string ENDSTREAM = "endstream";
    public const string XREF = "xref";
    public const string TRAILER = "trailer";
    public const string STARTXREF = "startxref";
    public const string COSBOOL_TRUE = "true";
    public const string COSBOOL_FALSE = "false";
    public const string JNULL = "null";

    private readonly ByteArrayOutputStream buffer;

    public COSWriter(ByteArrayOutputStream out_)
    {
        buffer = out_;
    }

    /// <summary>Записать indirect-объект: {@code M G obj ... endobj}. См. PDF 32000-1:2008, §7.3.10.</summary>
    public void WriteIndirectObject(COSObjectKey key, COSBase value)
    {
        // Example: key 12 0 gives "12 0 obj", a newline, the body, then "endobj". The value is
        // visited directly, so it is written in full even though it carries a key.
        WriteAscii(key.GetNumber() + " " + key.GetGeneration() + " obj\n");
        value.Accept(this);
        WriteAscii("\nendobj\n");
    }

    /// <summary>Записать словарь trailer. См. PDF 32000-1:2008, §7.5.5.</summary>
    public void WriteTrailerDictionary(COSDictionary trailer)
    {
        VisitFromDictionary(trailer);
    }

    public object VisitFromDictionary(COSDictionary dict)
    {
        // Example: a dictionary holding /Type /Page writes "<< /Type /Page", a newline and ">>";
        // an empty one gives "<<", a newline and ">>".
        WriteAscii("<<");
        foreach (var entry in dict.EntrySet())
        {
            WriteAscii(" ");
            WriteName(entry.GetKey().GetName());
            WriteAscii(" ");
            WriteValue(entry.GetValue());
        }

        WriteAscii("\n>>");
        return null;
    }

    public object VisitFromArray(COSArray array)
    {
        WriteAscii("[");
        var first = true;
        // Members are separated by single spaces, with none at either end, so an array of 1 and 2
        // gives "[1 2]".
        foreach (var item in array)
        {
            if (!first)
            {
                WriteAscii(" ");
            }

            first = false;
            WriteValue(item);
        }

        WriteAscii("]");
        return null;
    }

    public object VisitFromStream(COSStream stream)
    {
        // Поток пишется как есть: словарь, затем «сырые» данные без перекодирования.
        VisitFromDictionary(stream);
        WriteAscii("\nstream\n");
        // The data bytes are copied as they are, and the dictionary written above is not changed
        // to match them.
        WriteBytes(stream.GetRawData());
        WriteAscii("\nendstream");
        return null;
    }

    public object VisitFromName(COSName name)
    {
        WriteName(name.GetName());
        return null;
    }

    public object VisitFromInteger(COSInteger number)
    {
        WriteAscii(JLong.ToString(number.LongValue()));
        return null;
    }

    public object VisitFromFloat(COSFloat number)
    {
        WriteAscii(FormatFloat(number.FloatValue()));
        return null;
    }

    public object VisitFromBoolean(COSBoolean bool_)
    {
        WriteAscii(bool_.GetValue() ? "true" : "false");
        return null;
    }

    public object VisitFromNull(COSNull nul)
    {
        WriteAscii("null");
        return null;
    }

    public object VisitFromString(COSString string_)
    {
        WriteString(string_);
        return null;
    }

    public object VisitFromObject(COSObject object_)
    {
        WriteIndirectRef(object_.GetIndirectKey());
        return null;
    }

    /// <summary>Записать значение, сериализуя индирект-ссылки там, где требуется.</summary>
    public void WriteValue(COSBase value)
    {
        // Both a null member and COSNull become the keyword null.
        if (value == null || value is COSNull)
        {
            WriteAscii("null");
            return;
        }

        if (value is COSObject)
        {
            WriteIndirectRef(((COSObject)value).GetIndirectKey());
            return;
        }

        // A direct object that carries a key is written as a reference rather than inline, so an
        // object already written with WriteIndirectObject is referenced, not duplicated.
        COSObjectKey key = value.GetKey();
        if (key != null)
        {
            WriteIndirectRef(key);
            return;
        }

        value.Accept(this);
    }

    private void WriteIndirectRef(COSObjectKey key)
    {
        WriteAscii(key.GetNumber() + " " + key.GetGeneration() + " R");
    }

    /// <summary>Записать имя с #xx-эскейпингом (PDF 32000-1:2008, §7.3.5): не-ASCII, пробелы, regular delimiters, % и #.</summary>
    public void WriteName(string name)
    {
        StringBuilder sb = new StringBuilder("/");
        for (var i = 0; i < name.Length; i++)
        {
            var c = name[i];
            // Every character outside '!'..'~', the delimiters and '#' itself are escaped so the
            // name reads back as one token. Example: "A B" becomes "/A#20B".
            if (c <= ' ' || c > '~'
                || c == '(' || c == ')' || c == '<' || c == '>'
                || c == '[' || c == ']' || c == '{' || c == '}'
                || c == '/' || c == '%' || c == '#')
            {
                // Prints the hex code of the UTF-16 unit; for example, "#" itself becomes #23.
                // Escaping non-ASCII characters keeps the name within WriteAscii's encoding.
                sb.Append('#').Append(JString.Format("%02X", (int)c));
            }
            else
            {
                sb.Append(c);
            }
        }

        WriteAscii(sb.ToString());
    }

    public void WriteString(COSString string_)
    {
        // The hex form writes "<", two digits per byte, then ">"; every other string takes the
        // literal form below.
        if (string_.IsForceHexForm())
        {
            WriteAscii("<");
            WriteHex(string_.GetBytes());
            WriteAscii(">");
            return;
        }

        var bytes = string_.GetBytes();
        // Parentheses and backslashes are always escaped, so the data cannot end the string early;
        // for example, the bytes a ( b become "(a\(b)". CR and LF are escaped because a reader
        // turns a raw line end inside a literal string into a single line feed.
        buffer.Write('(');
        foreach (var b in bytes)
        {
            switch (b)
            {
                case 40: // (
                    WriteAscii("\\(");
                    break;
                case 41: // )
                    WriteAscii("\\)");
                    break;
                case 92: // \
                    WriteAscii("\\\\");
                    break;
                case 13: // \r
                    WriteAscii("\\r");
                    break;
                case 10: // \n
                    WriteAscii("\\n");
                    break;
                default:
                    buffer.Write(b);
                    break;
            }
        }

        buffer.Write(')');
    }

    public void WriteHex(sbyte[] bytes)
    {
        StringBuilder sb = new StringBuilder(bytes.Length * 2);
        foreach (var b in bytes)
        {
            // Masking turns the signed byte into 0..255, so -1 prints as FF rather than a negative
            // number.
            sb.Append(JString.Format("%02X", b & 0xFF));
        }

        WriteAscii(sb.ToString());
    }

    /// <summary>
    /// Форматирование вещественного без экспоненты (BigDecimal.StripTrailingZeros + ToPlainString);
    /// к значению без десятичной точки дописывается ".0". NaN и бесконечности дают "0".
    /// </summary>
    public static string FormatFloat(float value)
    {
        if (JFloat.IsNaN(value) || JFloat.IsInfinite(value))
        {
            return "0";
        }

        // Example: 2f prints "2.0", is stripped to "2", then becomes "2.0" below. 100f strips to
        // 1E+2 but prints as "100", then "100.0". 1.0E-5f prints as "0.00001", never in exponent
        // form.
        var plain = new BigDecimal(JFloat.ToString(value)).StripTrailingZeros()
            .ToPlainString();
        if (JString.IndexOf(plain, '.') < 0)
        {
            plain += ".0";
        }

        if ("0".Equals(plain))
        {
            plain = "0";
        }

        return plain;
    }

    public void WriteAscii(string s)
    {
        WriteBytes(JString.GetBytes(s, US_ASCII));
    }

    public void WriteBytes(sbyte[] bytes)
    {
        buffer.Write(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// Total bytes in the buffer, counting any it already held before this writer was created.
    /// </summary>
    public int Position()
    {
        return buffer.Size();
    }
}
