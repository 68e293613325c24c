/*
 * Decodes ASCII85 text: every five base-85 digits become four bytes, and a shortened final group
 * is padded before conversion. Write emits the high-order bytes of the accumulated value.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Io;

namespace RallaLix.Engine.Pdf.Cos.Filter
{
    /// <summary>
    /// This is the ASCII85 decode filter.
    /// </summary>
    public class ASCII85DecodeFilter : Filter
    {
        public virtual sbyte[] Decode(sbyte[] encoded, COSDictionary parameters, COSDictionary streamDict)
        {
            ByteArrayOutputStream decoded = new ByteArrayOutputStream(encoded.Length);
            long b = 0;
            int group = 0;
            int j = 0;
            int k = encoded.Length;
            // An optional leading "<~" is skipped, and the first "~" ends decoding, so anything
            // after it is ignored.
            if (k >= 2 && encoded[0] == '<' && encoded[1] == '~')
            {
                j = 2;
            }
            for (; j < k; j++)
            {
                char c = (char) (encoded[j] & 0xff);
                if (c == '~')
                {
                    break;
                }
                if (JCharacter.IsWhitespace(c))
                {
                    continue;
                }
                // "z" stands for four zero bytes and is honored only between groups; in the middle
                // of a group it falls into the out-of-range skip below.
                if (c == 'z' && group == 0)
                {
                    decoded.Write(0);
                    decoded.Write(0);
                    decoded.Write(0);
                    decoded.Write(0);
                    continue;
                }
                if (c < '!' || c > 'u')
                {
                    continue;
                }
                // A long holds the value because five digits can exceed the int range.
                b = b * 85 + (c - '!');
                ++group;
                if (group == 5)
                {
                    Write(decoded, b, 4);
                    b = 0;
                    group = 0;
                }
            }
            if (group > 0)
            {
                // A partial group of g digits is padded with the largest digit value, 84, and
                // yields g-1 bytes. For example, two digits are multiplied up three more times and
                // one byte is written, while a lone digit writes nothing.
                int count = 5 - group;
                for (int i = 0; i < count; i++)
                {
                    b = b * 85 + 84;
                }
                Write(decoded, b, group - 1);
            }
            return decoded.ToByteArray();
        }
        private void Write(ByteArrayOutputStream decoded, long b, int count)
        {
            sbyte[] t = new sbyte[4];
            t[0] = (sbyte) (b >> 24);
            t[1] = (sbyte) (b >> 16);
            t[2] = (sbyte) (b >> 8);
            t[3] = (sbyte) b;
            decoded.Write(t, 0, count);
        }
    }
}
