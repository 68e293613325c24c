/*
 * Decodes hexadecimal text two digits per byte, stopping at ">" and skipping any character that is
 * not a hex digit, such as whitespace.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Io;

namespace RallaLix.Engine.Pdf.Cos.Filter
{
    /// <summary>
    /// This is the ASCII hex decode filter.
    /// </summary>
    public class ASCIIHexDecodeFilter : Filter
    {
		public virtual sbyte[] Decode(sbyte[] encoded, COSDictionary parameters, COSDictionary streamDict)
		{
			ByteArrayOutputStream outputStream = new ByteArrayOutputStream(encoded.Length / 2);
			// A value of -1 means no high nibble is pending.
			int firstByte = -1;
			foreach (sbyte encodedByte in encoded)
			{
				char c = (char)(encodedByte & 0xFF);
				if (c == '>')
				{
					break;
				}

				int x = JCharacter.Digit(c, 16);
				if (x >= 0)
				{
					if (firstByte < 0)
					{
						// first nibble
						firstByte = x;
					}
					else
					{
						// second nibble
						outputStream.Write((firstByte << 4) | x);
						firstByte = -1;
					}
				}
			}
			// odd number of bytes?
			if (firstByte >= 0)
			{
				// An odd trailing digit is treated as if followed by 0, so "A>" yields 0xA0.
				outputStream.Write(firstByte << 4);
			}
			return outputStream.ToByteArray();
		}
	}
}
