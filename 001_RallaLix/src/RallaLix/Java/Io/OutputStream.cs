namespace RallaLix.Java.Io
{
  /// <summary>
  /// Java-style byte sink. Bytes are sbyte, and Write(int) keeps only the low 8 bits.
  /// </summary>
  public abstract class OutputStream : Closeable, Flushable
  {
    public abstract void Write(int b);

    public virtual void Write(sbyte[] b) => Write(b, 0, b.Length);

    /// <summary>
    /// Pushes one byte at a time; subclasses over a buffer or a .NET stream write the range at once.
    /// </summary>
    public virtual void Write(sbyte[] b, int off, int len)
    {
      for (int i = 0; i < len; i++)
        Write(b[off + i]);
    }

    public virtual void Flush() { }

    public virtual void Close() { }

    public void Dispose() => Close();

    public System.IO.Stream AsStream() => new Adapters.StreamAdapter(this);
  }
}
