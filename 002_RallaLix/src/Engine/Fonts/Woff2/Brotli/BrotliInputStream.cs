using System.IO.Compression;
using RallaLix.Java.Io;

namespace RallaLix.Engine.Fonts.Woff2.Brotli
{
    /// <summary>Reads the Brotli-decompressed (RFC 7932) content of a stream.</summary>
    public class BrotliInputStream : InputStreamFromStream
    {
        public BrotliInputStream(InputStream source)
            : base(new BrotliStream(source.AsStream(), CompressionMode.Decompress))
        {
        }
    }
}
