using System;
using System.Text;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Pdf.Cos {
    /// <summary>
    /// A COS string. Holds either raw bytes (PDFDocEncoding-decoded text or arbitrary binary) or a
    /// hex form preference that the writer can enable independently.
    ///
    /// <para>The {@link #GetString} rendering decodes UTF-16BE when a byte order mark is present and
    /// falls back to <c>ISO-8859-1</c> otherwise.</para>
    /// </summary>
    public sealed class COSString : COSBase
    {
        private sbyte[] bytes;

        /// <summary>Whether the writer should emit this string in its hex form.</summary>
        private bool forceHexForm = false;

        /// <summary>Wraps already-parsed bytes (literal form, e.g., <c>(...)</c>).</summary>
        public COSString(sbyte[] bytes)
        {
            // A null array throws here; the clone keeps the caller's array separate from this
            // string.
            this.bytes = (sbyte[])bytes.Clone();
        }

        /// <summary>
        /// Builds a string from arbitrary text. If the text can be represented in ISO-8859-1 we
        /// store it as Latin-1 bytes; otherwise we promote to UTF-16BE with a BOM (PDF 32000-1
        /// §7.9.2.2).
        /// </summary>
        public COSString(string text)
        {
            bool ascii = true;
            for (int i = 0; i < JString.Length(text); i++)
            {
                // Any character above 255 forces UTF-16BE for the whole string, e.g. "a€" becomes
                // FE FF 00 61 20 AC.
                if (JString.CharAt(text, i) > 255)
                {
                    ascii = false;
                    break;
                }
            }
            if (ascii)
            {
                this.bytes = JString.GetBytes(text, Charset.ForName("ISO-8859-1"));
            }
            else
            {
                sbyte[] utf16 = JString.GetBytes(text, Charset.ForName("UTF-16BE"));
                sbyte[] result = new sbyte[utf16.Length + 2];
                result[0] = unchecked((sbyte)0xFE);
                result[1] = unchecked((sbyte)0xFF);
                JSystem.Arraycopy(utf16, 0, result, 2, utf16.Length);
                this.bytes = result;
            }
        }

        /// <summary>Constructs a literal string from already-unescaped bytes.</summary>
        public static COSString ParseLiteral(sbyte[] rawBytes)
        {
            return new COSString(rawBytes);
        }

        /// <summary>
        /// Parses a hex-encoded PDF string, converting whitespace and padding odd-length input with a
        /// single trailing zero nibble per spec.
        /// </summary>
        public static COSString ParseHex(string hex)
        {
            // All whitespace is removed first, so "48 65" and "4865" give the same bytes.
            string trimmed = JString.ReplaceAll(hex, "\\s", "");
            if (JString.Length(trimmed) % 2 != 0)
            {
                // An odd digit count is padded, so "ABC" reads as "ABC0", giving the bytes AB C0.
                trimmed = trimmed + "0";
            }
            ByteArrayOutputStream output = new ByteArrayOutputStream(JString.Length(trimmed) / 2);
            for (int i = 0; i < JString.Length(trimmed); i += 2)
            {
                string hexByte = JString.Substring(trimmed, i, i + 2);
                try
                {
                    output.Write(JInteger.ParseInt(hexByte, 16));
                }
                catch (NumberFormatException e)
                {
                    // Non-hex digits fail here with the offending pair in the message.
                    throw new COSException("Invalid hex string: " + hexByte, e);
                }
            }
            COSString result = new COSString(output.ToByteArray());
            result.forceHexForm = true;
            return result;
        }

        /// <returns>A defensive copy of the raw bytes.</returns>
        public sbyte[] GetBytes()
        {
            return (sbyte[])bytes.Clone();
        }

        /// <summary>
        /// Requests the writer emit this string in its hex form (<c>&lt;48 65 6C...&gt;</c>) instead
        /// of literal parentheses.
        /// </summary>
        public void SetForceHexForm(bool forceHexForm)
        {
            this.forceHexForm = forceHexForm;
        }

        /// <returns><c>true</c> if the writer should use the hex form when serialising this string.</returns>
        public bool IsForceHexForm()
        {
            return forceHexForm;
        }

        /// <returns>The text inside the string. ISO-8859-1 by default, UTF-16BE if the BOM prefix is present.</returns>
        public string GetString()
        {
            // Without the FE FF prefix every byte maps straight to one character, so UTF-8 text
            // shows up as mojibake.
            if (bytes.Length >= 2
                && (bytes[0] & 0xFF) == 0xFE
                && (bytes[1] & 0xFF) == 0xFF)
            {
                return JString.NewString(bytes, 2, bytes.Length - 2, Charset.ForName("UTF-16BE"));
            }
            return JString.NewString(bytes, Charset.ForName("ISO-8859-1"));
        }

        public override bool Equals(object other)
        {
            return other is COSString && RallaLix.Java.Util.Arrays.Equals(((COSString)other).bytes, this.bytes);
        }

        public override int GetHashCode()
        {
            return RallaLix.Java.Util.Arrays.GetHashCode(this.bytes);
        }

        public override string ToString()
        {
            return "COSString{" + GetString() + "}";
        }

        public override T Accept<T>(ICOSVisitor<T> visitor)
        {
            return visitor.VisitFromString(this);
        }
    }
}
