/*
 * Lazily inflates the decoded output of a parent stream with an Inflater and caches the result, so
 * only the first Decode call does work. The constructor takes the parent's dictionary and length
 * as provisional values. Decode replaces length and end with the size of the inflated data. When
 * inflating throws, the parent's bytes are kept as the result and the error is only printed.
 */
using baa;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Util.Zip;

namespace RallaLix.Engine.Pdf.Parser.Stream
{
    public class FlateStream : Stream
    {
        public FlateStream(RallaLix.Engine.Pdf.Parser.Stream.Stream stream)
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
                    bytes = Decompress(bytes);
                    length = bytes.Length;
                    end = start + length;
                }
                catch (System.Exception ex)
                {
                    length = bytes.Length;
                    end = start + length;
                    JThrowable.PrintStackTrace(ex);
                }
                decoded = true;
            }
            return bytes;
        }

        /*
         * Decompress the buffer.
         * 
         * @param data The buffer to decompress.
         * 
         * @return The decompressed bytes.
         * 
         * @throws IOException If there is an error while decompressing.
         */

        public static sbyte[] Decompress(sbyte[] data)
        {
            Inflater inflater = new Inflater();
            inflater.SetInput(data);

            // The output buffer starts at the compressed size and grows as needed.
            ByteArrayOutputStream baos = new ByteArrayOutputStream(data.Length);
            sbyte[] buf = new sbyte[1024];
            int count;
            // The loop stops when the end of the deflate data is reached or Inflate returns 0.
            // Input that runs out early therefore yields the bytes inflated so far rather than an
            // exception.
            while (!inflater.Finished() && ((count = inflater.Inflate(buf)) != 0))
            {
                baos.Write(buf, 0, count);
            }
            baos.Close();
            return baos.ToByteArray();
        }
    }
}
