using System.IO;
using System.IO.Compression;

namespace RallaLix.Engine.Fonts.Woff2.Brotli
{
    /// <summary>Brotli compression (RFC 7932).</summary>
    public static class Encoder
    {
        public static sbyte[] Compress(sbyte[] input)
        {
            using MemoryStream output = new MemoryStream();
            // Disposing the Brotli stream writes its final block; leaveOpen keeps output readable
            // for ToArray.
            using (BrotliStream brotli = new BrotliStream(output, CompressionLevel.Optimal, true))
            {
                brotli.Write((byte[])(object)input, 0, input.Length);
            }
            return (sbyte[])(object)output.ToArray();
        }
    }
}
