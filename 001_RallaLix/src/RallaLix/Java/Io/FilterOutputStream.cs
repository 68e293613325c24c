namespace RallaLix.Java.Io
{
  /// <summary>
  /// Hands every call on to the wrapped stream; subclasses change what they need.
  /// </summary>
  public class FilterOutputStream : OutputStream
  {
    protected OutputStream @out;

    public FilterOutputStream(OutputStream output) => @out = output;

    public override void Write(int b) => @out.Write(b);

    public override void Write(sbyte[] b, int off, int len) => @out.Write(b, off, len);

    public override void Flush() => @out.Flush();

    /// <summary>
    /// Flushes before closing the wrapped stream.
    /// </summary>
    public override void Close()
    {
      Flush();
      @out.Close();
    }
  }
}
