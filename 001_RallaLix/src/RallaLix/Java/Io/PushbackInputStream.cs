/*
 * Lets callers put bytes back at the front of a stream; the returned bytes sit on a stack and are
 * handed out before anything from the wrapped stream.
 */
using System.Collections.Generic;

namespace RallaLix.Java.Io
{
  public class PushbackInputStream : FilterInputStream
  {
    private readonly Stack<int> buffer = new Stack<int>();

    public PushbackInputStream(InputStream input) : base(input) { }

    public PushbackInputStream(InputStream input, int size) : base(input) { } // size is advisory

    public override int Read() => buffer.Count > 0 ? buffer.Pop() : @in.Read();

    public override int Read(sbyte[] b, int off, int len)
    {
      if (buffer.Count == 0) return @in.Read(b, off, len);
      int count = 0;
      while (count < len && buffer.Count > 0)
        b[off + count++] = (sbyte) buffer.Pop();
      if (count < len)
      {
        int n = @in.Read(b, off + count, len - count);
        if (n > 0) count += n;
      }
      return count;
    }

    public void Unread(int b) => buffer.Push(b & 0xff);

    public void Unread(sbyte[] b) => Unread(b, 0, b.Length);

    public void Unread(sbyte[] b, int off, int len)
    {
      // Pushing in reverse makes b[off] come out first: unreading {1,2,3} pushes 3, 2, 1 and reads
      // return 1, 2, 3.
      for (int i = off + len - 1; i >= off; i--)
        buffer.Push(b[i] & 0xff);
    }

    public override int Available() => buffer.Count + @in.Available();
  }
}
