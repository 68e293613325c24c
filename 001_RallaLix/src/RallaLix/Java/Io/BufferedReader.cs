namespace RallaLix.Java.Io
{
  /// <summary>
  /// Reads ahead from a Reader in blocks, and splits lines at LF, CR or CR LF.
  /// </summary>
  public class BufferedReader : Reader
  {
    private readonly Reader @in;
    private readonly char[] buf;
    private int pos;
    private int count;
    /// <summary>
    /// Set after a line that ended in CR, so a LF that follows is skipped.
    /// </summary>
    private bool skipLF;

    public BufferedReader(Reader input)
    {
      @in = input;
      buf = new char[8192];
    }

    /// <summary>
    /// Returns false at end.
    /// </summary>
    private bool Fill()
    {
      int n;
      do n = @in.Read(buf, 0, buf.Length); while (n == 0);
      if (n < 0) return false;
      pos = 0;
      count = n;
      return true;
    }

    public override int Read()
    {
      if (pos >= count && !Fill()) return -1;
      if (skipLF)
      {
        skipLF = false;
        if (buf[pos] == '\n' && ++pos >= count && !Fill()) return -1;
      }
      return buf[pos++];
    }

    public override int Read(char[] cbuf, int off, int len)
    {
      if (len == 0) return 0;
      int first = Read();
      if (first < 0) return -1;
      cbuf[off] = (char) first;
      // Only what is already buffered is added, so a read never waits for more input.
      int n = System.Math.Min(len - 1, count - pos);
      System.Array.Copy(buf, pos, cbuf, off + 1, n);
      pos += n;
      return n + 1;
    }

    /// <summary>
    /// The line without its terminator, or null at end. A last line without a terminator is still
    /// returned.
    /// </summary>
    public string ReadLine()
    {
      var sb = new System.Text.StringBuilder();
      int c = Read();
      if (c < 0) return null;
      while (c >= 0 && c != '\n')
      {
        if (c == '\r')
        {
          skipLF = true;
          break;
        }
        sb.Append((char) c);
        c = Read();
      }
      return sb.ToString();
    }

    public override bool Ready() => pos < count || @in.Ready();

    public override void Close() => @in.Close();
  }
}
