/*
 * Base for character readers in which only bulk Read and Close are abstract; the single-char read
 * and Skip are built on reads, and mark and reset throw unless overridden.
 */
using RallaLix.Java.Lang;
using static ja.Messages;

namespace RallaLix.Java.Io
{
  public abstract class Reader : Closeable
  {
    public abstract int Read(char[] cbuf, int off, int len);

    public abstract void Close();

    public virtual int Read()
    {
      char[] buf = new char[1];
      // -1 from the bulk read means the end; otherwise the one char read is returned.
      return Read(buf, 0, 1) != -1 ? buf[0] : -1;
    }

    public virtual int Read(char[] cbuf) => Read(cbuf, 0, cbuf.Length);

    public virtual long Skip(long n)
    {
      long count = 0;
      while (count < n && Read() >= 0) count++;
      return count;
    }

    public virtual bool Ready() => false;

    public virtual bool MarkSupported() => false;

    public virtual void Mark(int readAheadLimit) => throw new System.IO.IOException(JB());

    public virtual void Reset() => throw new System.IO.IOException(Jb());

    public void Dispose() => Close();
  }
}
