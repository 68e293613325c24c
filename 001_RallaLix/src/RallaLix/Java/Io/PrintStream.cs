using RallaLix.Java.Lang;

namespace RallaLix.Java.Io
{
  /// <summary>
  /// Prints the text form of values as bytes of its encoding (UTF-8 unless named). Values are
  /// written as JObject.ToString gives them, so numbers take Java's form and null prints "null".
  /// </summary>
  public class PrintStream : FilterOutputStream
  {
    private readonly bool autoFlush;
    private readonly System.Text.Encoding encoding;

    public PrintStream(System.IO.Stream output) : this(new OutputStreamToStream(output), true) { }

    public PrintStream(OutputStream output) : this(output, false) { }

    private PrintStream(OutputStream output, bool autoFlush) : base(output)
    {
      this.autoFlush = autoFlush;
      encoding = new System.Text.UTF8Encoding(false);
    }

    /// <summary>
    /// An unknown encoding name throws UnsupportedEncodingException.
    /// </summary>
    public PrintStream(OutputStream output, bool autoFlush, string encoding) : base(output)
    {
      this.autoFlush = autoFlush;
      this.encoding = Adapters.EncodingLookup.GetCachedEncoding(encoding);
    }

    public virtual void Print(string s)
    {
      var bytes = encoding.GetBytes(s ?? JObject.ToString(null));
      Write((sbyte[]) (System.Array) bytes, 0, bytes.Length);
    }

    public virtual void Print(object obj) => Print(JObject.ToString(obj));

    /// <summary>
    /// With autoFlush, each line is flushed as it ends.
    /// </summary>
    public virtual void Println()
    {
      Print(JSystem.LineSeparator());
      if (autoFlush) Flush();
    }

    public virtual void Println(string s)
    {
      Print(s);
      Println();
    }

    public virtual void Println(object obj)
    {
      Print(obj);
      Println();
    }
  }
}
