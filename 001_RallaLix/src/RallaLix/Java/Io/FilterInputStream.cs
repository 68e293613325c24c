namespace RallaLix.Java.Io
{
  /// <summary>
  /// Hands every call on to the wrapped stream; subclasses change what they need.
  /// </summary>
  public class FilterInputStream : InputStream
  {
    protected InputStream @in;

    protected FilterInputStream(InputStream input) => @in = input;

    public override int Read() => @in.Read();

    public override int Read(sbyte[] b, int off, int len) => @in.Read(b, off, len);

    public override long Skip(long n) => @in.Skip(n);

    public override int Available() => @in.Available();

    public override void Close() => @in.Close();

    public override void Mark(int readlimit) => @in.Mark(readlimit);

    public override void Reset() => @in.Reset();

    public override bool MarkSupported() => @in.MarkSupported();
  }
}
