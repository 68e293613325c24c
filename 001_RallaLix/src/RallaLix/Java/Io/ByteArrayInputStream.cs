/*
 * Reads bytes from an array between a start offset and an end bound; mark and reset simply save
 * and restore the position.
 */
using System;

namespace RallaLix.Java.Io
{
  public class ByteArrayInputStream : InputStream
  {
    protected sbyte[] buf;
    protected int pos;
    protected int count;
    protected int mark;

    public ByteArrayInputStream(sbyte[] buf) : this(buf, 0, buf.Length) { }

    public ByteArrayInputStream(sbyte[] buf, int offset, int length)
    {
      this.buf = buf;
      this.pos = offset;
      // The end is clamped to the array: offset 2 and length 10 on a 5-byte array give count 5.
      this.count = System.Math.Min(offset + length, buf.Length);
      // Reset before any Mark returns to the starting offset.
      this.mark = offset;
    }

    public override int Read()
    {
      if (pos >= count) return -1;
      return buf[pos++] & 0xff;
    }

    public override int Read(sbyte[] b, int off, int len)
    {
      // The end is checked before len, so a len of 0 at the end still returns -1.
      if (pos >= count) return -1;
      int avail = count - pos;
      if (len > avail) len = avail;
      if (len <= 0) return 0;
      Array.Copy(buf, pos, b, off, len);
      pos += len;
      return len;
    }

    public override long Skip(long n)
    {
      // A negative n skips nothing.
      long k = System.Math.Max(0, System.Math.Min(count - pos, n));
      pos += (int) k;
      return k;
    }

    public override int Available() => count - pos;

    public override bool MarkSupported() => true;

    public override void Mark(int readAheadLimit) => mark = pos;

    public override void Reset() => pos = mark;
  }
}
