using RallaLix.Java.Nio.Charset;

namespace RallaLix.Java.Io
{
  /// <summary>
  /// Decodes the bytes of an InputStream through a .NET StreamReader. The default is UTF-8, and a
  /// byte-order mark is not stripped.
  /// </summary>
  public class InputStreamReader : Reader
  {
    private readonly System.IO.StreamReader reader;

    public InputStreamReader(InputStream input) : this(input, new System.Text.UTF8Encoding(false)) { }

    public InputStreamReader(InputStream input, Charset charset) : this(input, charset.GetEncoding()) { }

    /// <summary>
    /// An unknown name throws UnsupportedEncodingException.
    /// </summary>
    public InputStreamReader(InputStream input, string charsetName)
      : this(input, Adapters.EncodingLookup.GetCachedEncoding(charsetName)) { }

    private InputStreamReader(InputStream input, System.Text.Encoding encoding)
      => reader = new System.IO.StreamReader(input.AsStream(), encoding, false);

    /// <summary>
    /// A .NET read of 0 means end, so it maps to -1; a len of 0 returns 0.
    /// </summary>
    public override int Read(char[] cbuf, int off, int len)
    {
      if (len == 0) return 0;
      int n = reader.Read(cbuf, off, len);
      return n != 0 ? n : -1;
    }

    public override int Read() => reader.Read();

    public override void Close() => reader.Dispose();
  }
}
