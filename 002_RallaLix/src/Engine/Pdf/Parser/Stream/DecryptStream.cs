/*
 * Decrypts a parent stream's raw bytes with the security handler, keyed by this object's number
 * and generation, and caches the plaintext after the first call. GetRawBytes is overridden to
 * return the decrypted data, so a filter stream wrapped around this one reads plaintext when it
 * asks for raw bytes. If decryption throws, the raw bytes are used unchanged. Only non-IO
 * exceptions are printed.
 */
using baa;
using RallaLix.Engine.Pdf.Encryption;
using RallaLix.Engine.Pdf.Parser.Stream;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Pdf.Parser.Stream
{
    public class DecryptStream : Stream
    {
        public long objectNumber = 0;
        public long genNumber = 0;
        public SecurityHandler<Pdf.Encryption.ProtectionPolicy> cipherHandler;

        public DecryptStream(RallaLix.Engine.Pdf.Parser.Stream.Stream stream, long objectNumber, long genNumber,
            SecurityHandler<Pdf.Encryption.ProtectionPolicy> cipherHandler)
        {
            this.objectNumber = objectNumber;
            this.genNumber = genNumber;
            this.cipherHandler = cipherHandler;
            parent = stream;
            bytes = null;
            start = 0;
            pos = 0;
            dict = parent.dict;
            length = parent.length;
            end = start + length;
        }

        public override sbyte[] Decode()
        {
            if (!decoded)
            {
                sbyte[] raw = new sbyte[0];
                if (parent != null)
                {
                    // GetRawBytes is used rather than Decode, so decryption sees the stored bytes
                    // before any filter of the parent is applied.
                    raw = parent.GetRawBytes();
                }

                try
                {
                    bytes = DecryptStream_(raw, true);
                }
                catch (System.IO.IOException)
                {
                    bytes = raw;
                }
                catch (System.Exception ex)
                {
                    bytes = raw;
                    JThrowable.PrintStackTrace(ex);
                }
                length = bytes.Length;
                end = start + length;
                decoded = true;
            }
            return bytes;
        }

        public override sbyte[] GetRawBytes()
        {
            // Decryption is forced first, so callers never get the encrypted bytes from this
            // method.
            Decode();
            return bytes;
        }

        public virtual sbyte[] DecryptStream_(sbyte[] data, bool finalize)
        {
            return cipherHandler.DecryptBuffer(objectNumber, genNumber, data);
        }
    }
}
