/*
 * Gives byte streams a base in which only Read() is abstract; bulk reading, skipping, draining and
 * copying are built on it, and subclasses may override them. Two adapters bridge to
 * System.IO.Stream and map its 0-at-end convention to -1.
 */
using RallaLix.Java.Util;
using System;
using static ja.Messages;

namespace RallaLix.Java.Io
{
  public abstract class InputStream : Closeable
  {
    public abstract int Read();

    public virtual int Read(sbyte[] b) => Read(b, 0, b.Length);

    public virtual int Read(sbyte[] b, int off, int len)
    {
      // The first byte is read on its own, so an immediate end returns -1 while an end later
      // returns the count read so far.
      if (len == 0) return 0;
      int c = Read();
      if (c == -1) return -1;
      b[off] = (sbyte) c;

      int i = 1;
      for (; i < len; i++)
      {
        c = Read();
        if (c == -1) break;
        b[off + i] = (sbyte) c;
      }
      return i;
    }

    public virtual long Skip(long n)
    {
      long remaining = n;
      // The buffer holds between 1 and 2048 bytes: n = 5000 reads 2048, 2048 and 904, and an n of
      // zero or less reads nothing and returns 0.
      var skipBuffer = new sbyte[(int)System.Math.Min(2048L, System.Math.Max(1L, n))];
      while (remaining > 0)
      {
        int readCount = Read(skipBuffer, 0, (int)System.Math.Min(skipBuffer.Length, remaining));
        if (readCount < 0)
          break;
        remaining -= readCount;
      }
      return n - remaining;
    }

    public virtual int Available() => 0;

    public virtual void Close() { }

    /// <summary>
    /// Lets a using block call Close.
    /// </summary>
    public void Dispose() => Close();

    public virtual void Mark(int readlimit) { }

    /// <summary>
    /// Without mark support, Reset always throws.
    /// </summary>
    public virtual void Reset() => throw new System.IO.IOException(Ja());

    public virtual bool MarkSupported() => false;

    public virtual sbyte[] ReadAllBytes()
    {
      var bos = new ByteArrayOutputStream();
      TransferTo(bos);
      return bos.ToByteArray();
    }

    public virtual sbyte[] ReadNBytes(int len)
    {
      var b = new sbyte[len];
      int count = ReadNBytes(b, 0, len);
      // A stream that ends early yields a shorter copy holding only the bytes read.
      return count == len ? b : Arrays.CopyOf(b, count);
    }

    public virtual int ReadNBytes(sbyte[] b, int off, int len)
    {
      int total = 0;
      while (total < len)
      {
        int count = Read(b, off + total, len - total);
        if (count < 0) break;
        total += count;
      }
      return total;
    }

    public virtual long TransferTo(OutputStream o)
    {
      var buffer = new sbyte[8192];
      long transferred = 0;
      int n;
      // The loop ends on -1 and also on a 0-byte read.
      while ((n = Read(buffer, 0, buffer.Length)) > 0)
      {
        o.Write(buffer, 0, n);
        transferred += n;
      }
      return transferred;
    }

    public System.IO.Stream AsStream() => new Adapters.StreamAdapter(this);
  }

  public class InputStreamFromStream : InputStream
  {
    private readonly System.IO.Stream s;
    public InputStreamFromStream(System.IO.Stream s) { this.s = s; }

    public override int Read() => s.ReadByte();

    public override int Read(sbyte[] b, int off, int len)
    {
      if (len == 0) return 0;
      int i = s.Read((byte[]) (Array) b, off, len);
      // Stream.Read returns 0 at the end, which becomes -1 here.
      return i != 0 ? i : -1;
    }

    public override int Available()
      => s.CanSeek ? (int) System.Math.Min(int.MaxValue, s.Length - s.Position) : 0;

    public override void Close() => s.Dispose();

  }

  public class OutputStreamToStream : OutputStream
  {
    private readonly System.IO.Stream s;
    public OutputStreamToStream(System.IO.Stream s) { this.s = s; }

    public override void Write(int b) => s.WriteByte((byte) b);

    public override void Write(sbyte[] b, int off, int len)
      => s.Write((byte[]) (Array) b, off, len);

    public override void Flush() => s.Flush();

    public override void Close() => s.Dispose();
  }
}
