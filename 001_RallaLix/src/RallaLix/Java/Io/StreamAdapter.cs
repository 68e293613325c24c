using RallaLix.Java.Io;

namespace Adapters
{
  /// <summary>
  /// A .NET Stream over a Java-style stream: readable over an InputStream, writable over an
  /// OutputStream. It does not seek.
  /// </summary>
  internal sealed class StreamAdapter : System.IO.Stream
  {
    private readonly InputStream input;
    private readonly OutputStream output;

    public StreamAdapter(InputStream input) => this.input = input;

    public StreamAdapter(OutputStream output) => this.output = output;

    public override bool CanRead => input != null;

    public override bool CanSeek => false;

    public override bool CanWrite => output != null;

    public override long Length => throw new System.NotSupportedException();

    public override long Position
    {
      get => throw new System.NotSupportedException();
      set => throw new System.NotSupportedException();
    }

    /// <summary>
    /// The byte array is reinterpreted as sbyte[] without a copy. Java's -1 at end becomes .NET's 0.
    /// </summary>
    public override int Read(byte[] buffer, int offset, int count)
    {
      if (count == 0) return 0;
      int n = input.Read((sbyte[]) (System.Array) buffer, offset, count);
      return n < 0 ? 0 : n;
    }

    public override int ReadByte() => input.Read();

    public override void Write(byte[] buffer, int offset, int count)
      => output.Write((sbyte[]) (System.Array) buffer, offset, count);

    public override void WriteByte(byte value) => output.Write(value);

    public override void Flush() => output?.Flush();

    public override long Seek(long offset, System.IO.SeekOrigin origin) => throw new System.NotSupportedException();

    public override void SetLength(long value) => throw new System.NotSupportedException();

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        input?.Close();
        output?.Close();
      }
      base.Dispose(disposing);
    }
  }
}
