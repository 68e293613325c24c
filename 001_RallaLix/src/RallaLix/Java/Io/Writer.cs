/*
 * Character writing in three parts: Writer, whose helpers all lead into the abstract Write(char[],
 * int, int); StringReader, which reads a string by index; and StringWriter, which collects text in
 * a StringBuilder.
 */
using RallaLix.Java.Lang;
using static ja.Messages;

namespace RallaLix.Java.Io
{
  public abstract class Writer : Closeable, Flushable
  {
    public abstract void Write(char[] cbuf, int off, int len);

    public abstract void Close();

    /// <summary>
    /// The cast keeps the low 16 bits, so 0x10041 is written as 'A'.
    /// </summary>
    public virtual void Write(int c) => Write(new[] {(char) c}, 0, 1);

    public virtual void Write(char[] cbuf) => Write(cbuf, 0, cbuf.Length);

    public virtual void Write(string str) => Write(str.ToCharArray(), 0, str.Length);

    public virtual void Write(string str, int off, int len)
    {
      Write(str.ToCharArray(off, len), 0, len);
    }

    public virtual Writer Append(char c)
    {
      Write(c);
      return this;
    }

    public virtual Writer Append(string s)
    {
      // A null string is replaced by aW() before writing.
      Write(s ?? aW());
      return this;
    }

    public virtual void Flush() { }

    public void Dispose() => Close();
  }

  public class StringReader : Reader
  {
    private readonly string s;
    private int next;
    /// <summary>
    /// Starts at 0, so Reset before any Mark rewinds to the beginning.
    /// </summary>
    private int mark;

    public StringReader(string s) => this.s = s;

    public override int Read()
    {
      if (next >= s.Length) return -1;
      return s[next++];
    }

    /// <summary>
    /// Returns -1 only when len is above zero and the string is used up.
    /// </summary>
    public override int Read(char[] cbuf, int off, int len)
    {
      if (len == 0) return 0;
      if (next >= s.Length) return -1;
      int n = System.Math.Min(s.Length - next, len);
      s.CopyTo(next, cbuf, off, n);
      next += n;
      return n;
    }

    public override bool Ready() => true;

    public override bool MarkSupported() => true;

    public override void Mark(int readAheadLimit) => mark = next;

    public override void Reset() => next = mark;

    public override void Close() { }
  }

  public class StringWriter : Writer
  {
    private readonly global::System.Text.StringBuilder buf = new global::System.Text.StringBuilder();

    public StringWriter() { }

    /// <summary>
    /// initialSize is ignored.
    /// </summary>
    public StringWriter(int initialSize) { }

    public override void Write(char[] cbuf, int off, int len) => buf.Append(cbuf, off, len);

    public override void Write(string str) => buf.Append(str);

    public override void Write(int c) => buf.Append((char) c);

    public RallaLix.Java.Lang.StringBuilder GetBuffer()
    {
      // This is a new builder made from the current text, so later writes to this writer do not
      // show in it.
      return new RallaLix.Java.Lang.StringBuilder(buf.ToString());
    }

    public override string ToString() => buf.ToString();

    public override void Close() { }
  }
}
