/*
 * Keeps bytes in memory only while a mark is active, so that Reset can replay them; with no mark,
 * reads go straight to the wrapped stream. Read() hands out replayed bytes first and then records
 * fresh ones until the mark's limit is reached. Read(b, off, len) goes through Read() whenever
 * buffering matters.
 */
using System;
using System.Collections.Generic;
using static ja.Messages;

namespace RallaLix.Java.Io
{
  public class BufferedInputStream : FilterInputStream
  {
    private readonly List<sbyte> buffer = new List<sbyte>();
    /// <summary>
    /// -1 means nothing to replay; otherwise this is the index of the next buffered byte to return.
    /// </summary>
    private int readPos = -1;
    /// <summary>
    /// -1 means no mark is active.
    /// </summary>
    private int markLimit = -1;

    public BufferedInputStream(InputStream input) : base(input) { }

    public BufferedInputStream(InputStream input, int size) : base(input) { } // size is advisory

    public override int Read()
    {
      if (readPos >= 0 && readPos < buffer.Count)
        return buffer[readPos++] & 0xff;

      int b = @in.Read();
      if (b >= 0 && markLimit >= 0)
      {
        // Example: after Mark(2), the first two new bytes are recorded and the third drops the
        // mark, so a later Reset throws.
        if (buffer.Count < markLimit)
        {
          buffer.Add((sbyte) b);
          readPos = buffer.Count;
        }
        else
        {
          markLimit = -1;
          buffer.Clear();
          readPos = -1;
        }
      }
      return b;
    }

    public override int Read(sbyte[] b, int off, int len)
    {
      if (markLimit < 0 && (readPos < 0 || readPos >= buffer.Count))
        return @in.Read(b, off, len);
      if (len == 0) return 0;
      int pos = 0;
      while (pos < len)
      {
        int next = Read();
        if (next < 0) break;
        b[off + pos++] = (sbyte) next;
      }
      return pos != 0 ? pos : -1;
    }

    public override bool MarkSupported() => true;

    public override void Mark(int readlimit)
    {
      // Bytes already returned are dropped, but unread buffered bytes stay at the front and can
      // still be replayed.
      if (readPos >= 0 && readPos < buffer.Count)
        buffer.RemoveRange(0, readPos);
      else buffer.Clear();
      readPos = 0;
      markLimit = readlimit;
    }

    public override void Reset()
    {
      if (markLimit < 0)
        throw new System.IO.IOException(Ju());
      readPos = 0;
    }

    public override int Available()
      => (readPos >= 0 ? buffer.Count - readPos : 0) + @in.Available();
  }
}
