using baa;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using System;

namespace RallaLix.Engine.Pdf.Parser.Stream
{
    public class ASCII85Stream : Stream
    {
        public ASCII85Stream(RallaLix.Engine.Pdf.Parser.Stream.Stream stream)
        {
            parent = stream;
            // A stream without bytes is treated as empty, so length and end start at 0 instead of
            // failing on null.
            bytes = stream.bytes == null ? new sbyte[0] : stream.bytes;
            start = 0;
            pos = 0;
            dict = stream.dict;
            length = bytes.Length;
            end = start + length;
        }

        public override sbyte[] Decode()
        {

            // The parent's output is fetched only on the first call. Later calls return the cached
            // result.
            if (parent != null && !decoded)
            {
                bytes = parent.Decode();
            }
            if (!decoded)
            {
                try
                {
                    bytes = Decode(bytes);
                    length = bytes.Length;
                    end = start + length;
                }
                catch (Exception ex)
                {
                    // On a decoding error the parent's undecoded bytes are kept, and the sizes are
                    // taken from them.
                    length = bytes.Length;
                    end = start + length;
                    JThrowable.PrintStackTrace(ex);
                }
                // This is set even after a failure, so a bad stream is not decoded again on every
                // call.
                decoded = true;
            }
            return bytes;
        }

        /**
         * Decode an ASCII85 buffer.
         *
         * @param input The compressed byte buffer.
         * @param output The stream to write the uncompressed bytes to.
         * @throws IOException If there is an IO problem.
         */
        private static void Decode(sbyte[] input, ByteArrayOutputStream output)
        {
            var c = new int[5];
            int count;
            int pos = 0; // Index of first character to be decoded; updated at end of this method

            /*
             * Each iteration of this loop will read in up to 5 bytes from the input, which can translate to up to 4 decoded
             * bytes to be written into the OutputStream ===> 4/5 ratio. If we find the termination sequence "~>" earlier, we
             * exit early from the loop.
             */
            do
            {
                // group of up to five bytes
                // and the 'z' short cut
                count = 0;

                // This reads one group of up to five characters. Afterwards count is the number of
                // group characters read, or 5 for a 'z' group.
                for (; count < 5; count++)
                {
                    int x = input[pos++] & 0xFF;

                    // space, \n, \r, \f, \t, \0 are allowed but ignored in stream
                    while (Lexer.IsSpace(x))
                    {
                        x = input[pos++] & 0xFF;
                    }

                    c[count] = x;
                    // The end marker may be split by whitespace, as in "~ >". Anything other than
                    // '>' after '~' is an error. The break leaves count as the number of
                    // characters read before '~'.
                    if (c[count] == '~')
                    {
                        x = input[pos++] & 0xFF;
                        while (Lexer.IsSpace(x))
                        {
                            x = input[pos++] & 0xFF;
                        }

                        if (x != '>')
                        {
                            throw new System.IO.IOException(bgq.BKN());
                        }

                        break;
                    }

                    // This maps the digit range '!'..'u' to 0..84; for example, 'u' becomes 84.
                    if (c[count] >= '!' && c[count] <= 'u')
                    {
                        c[count] -= '!';
                    }
                    else if (c[count] == 'z')
                    {
                        // 'z' stands for four zero bytes and is accepted only as the first
                        // character of a group.
                        if (count != 0)
                        {
                            throw new System.IO.IOException(bgq.BKn());
                        }
                        c[count] = 0;
                        c[1] = c[2] = c[3] = c[4] = 0;
                        // The loop's increment turns this 4 into 5, so the group is handled like
                        // five full digits.
                        count = 4; // special short cut
                    }
                    else
                    {
                        throw new System.IO.IOException(
                            bgq.BKO() + pos + bgq.BKo() + c[count]
                            + bgq.jA() + (char)c[count] + bgq.eq());
                    }
                } // for

                // n characters decode to n-1 bytes. A full group gives 4, a final group of 3
                // characters gives 2, and "~>" at the start of a group gives 0.
                if (count > 0)
                {
                    count--; // so we return the number characters decoded in the group of five
                }
                // 84 * 85^4 is larger than int.MaxValue. The product wraps, but only the low 32
                // bits are read below, and those are unaffected.
                int tmp = c[0] * 85 * 85 * 85 * 85 + c[1] * 85 * 85 * 85 + c[2] * 85 * 85 + c[3] * 85 + c[4];
                for (int i = 0; i < count; i++)
                {
                    // Shifts of 24, 16, 8 and 0 write the most significant byte first.
                    int shift = 8 * (3 - i);
                    output.Write((int)(sbyte)((tmp >> shift) & 0xFF));
                }
            }
            while (count == 4); // we do a 5 byte group,
            // count was max, so try for more data
        }

        // Decodes the buffer.
        // @param input The compressed byte buffer.
        // @return The decompressed bytes of the input buffer.
        // @throws IOException If there is an error during decoding.
        private sbyte[] Decode(sbyte[] input)
        {
            ByteArrayOutputStream output = new ByteArrayOutputStream();
            Decode(input, output);
            return output.ToByteArray();
        }
    }
}
