/*
 * Lazily decompresses the decoded output of a parent stream through BrotliDecodeFilter.Decompress
 * and caches it, so only the first Decode call does work and later calls return the stored bytes.
 * The constructor takes the parent's dictionary and length as provisional values. Decode replaces
 * length and end with the size of the result.
 */
using baa;
using RallaLix.Engine.Pdf.Cos.Filter;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;

namespace RallaLix.Engine.Pdf.Parser.Stream
{
    public class BrotliStream : Stream
    {
        public BrotliStream(RallaLix.Engine.Pdf.Parser.Stream.Stream stream)
        {
            parent = stream;
            bytes = null;
            start = 0;
            pos = 0;
            dict = parent.dict;
            length = parent.length;
            end = start + length;
        }

        public override string ToString()
        {
            return JString.NewString(bytes, StandardCharsets.ISO_8859_1);
        }

        /** decode the buffer */
        public override sbyte[] Decode()
        {

            if (parent != null && !decoded)
            {
                bytes = parent.Decode();
            }
            if (!decoded)
            {
                try
                {
                    bytes = BrotliDecodeFilter.Decompress(bytes);
                }
                catch (System.Exception ex)
                {
                    JThrowable.PrintStackTrace(ex);
                }
                // This also runs when decompression throws, and then it measures the parent's
                // bytes, which are kept as they are.
                length = bytes.Length;
                end = start + length;
                decoded = true;
            }
            return bytes;
        }
    }
}
