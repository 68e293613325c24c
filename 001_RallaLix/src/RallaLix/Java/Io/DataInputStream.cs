/*
 * Reads big-endian primitive values and length-prefixed modified UTF-8 strings from the wrapped
 * stream. Each multi-byte value is built from single bytes taken through RequireByte, which turns
 * end of stream into EndOfStreamException, so a half-read value is never returned. ReadLine works
 * byte by byte and may wrap the inner stream in a PushbackInputStream to give one byte back.
 */
using System;
using System.IO;
using System.Text;
using RallaLix.Java.Util;

namespace RallaLix.Java.Io
{
  public class DataInputStream : FilterInputStream, DataInput
  {
    public DataInputStream(InputStream input) : base(input) { }

    public void ReadFully(sbyte[] b) => ReadFully(b, 0, b.Length);

    public void ReadFully(sbyte[] b, int off, int len)
    {
      int total = 0;
      while (total < len)
      {
        // A short read is allowed; the loop keeps going until len bytes arrive or the stream ends.
        int count = @in.Read(b, off + total, len - total);
        if (count < 0) throw new EndOfStreamException();
        total += count;
      }
    }

    private int RequireByte()
    {
      int c = @in.Read();
      if (c < 0) throw new EndOfStreamException();
      return c;
    }

    public bool ReadBoolean() => RequireByte() != 0;

    public sbyte ReadByte() => (sbyte) RequireByte();

    public int ReadUnsignedByte() => RequireByte();

    /// <summary>
    /// C# evaluates operands left to right, so the first byte is the high one: 0xFF 0xFE gives
    /// 0xFFFE, which the cast turns into -2.
    /// </summary>
    public short ReadShort() => (short) ((RequireByte() << 8) | RequireByte());

    public int ReadUnsignedShort() => (RequireByte() << 8) | RequireByte();

    public char ReadChar() => (char) ReadUnsignedShort();

    public string ReadUTF() => ReadUTF(this);

    /// <summary>
    /// Each byte becomes one char without decoding. A CR ends the line, and an LF right after it
    /// is read with it.
    /// </summary>
    public string ReadLine()
    {
      var sb = new StringBuilder();
      int c = Read();
      if (c < 0) return null;
      while (c >= 0 && c != 10)
      {
        if (c == 13)
        {
          // A byte other than LF after the CR is pushed back for the next read.
          int next = Read();
          if (next != 10 && next >= 0)
          {
            // Replacing @in keeps the pushed-back byte in front of every later read from the inner
            // stream.
            if (!(@in is PushbackInputStream)) @in = new PushbackInputStream(@in);
            ((PushbackInputStream) @in).Unread(next);
          }
          break;
        }
        sb.Append((char) c);
        c = Read();
      }
      return sb.ToString();
    }

    public static string ReadUTF(DataInput input)
    {
      // The string is stored as a two-byte unsigned length followed by that many encoded bytes.
      int utflen = input.ReadUnsignedShort();
      var bytes = new sbyte[utflen];
      input.ReadFully(bytes);
      return DecodeMutf8(bytes, utflen);
    }

    private static string DecodeMutf8(sbyte[] bytes, int utflen)
    {
      var sb = new StringBuilder(utflen);
      int pos = 0;
      while (pos < utflen)
      {
        int c = bytes[pos++] & 0xff;
        if (c < 0x80)
        {
          sb.Append((char) c);
        }
        else if ((c & 0xe0) == 0xc0 && pos < utflen)
        {
          // The two-byte form works like this: C3 A9 gives (0x03 << 6) | 0x29 = 0xE9.
          sb.Append((char) (((c & 0x1f) << 6) | (bytes[pos++] & 0x3f)));
        }
        else if ((c & 0xf0) == 0xe0 && pos + 1 < utflen)
        {
          int c2 = bytes[pos++] & 0xff;
          int c3 = bytes[pos++] & 0xff;
          sb.Append((char) (((c & 0x0f) << 12) | ((c2 & 0x3f) << 6) | (c3 & 0x3f)));
        }
        else throw new UTFDataFormatException(ja.Messages.JV() + pos);
      }
      return sb.ToString();
    }

    public int ReadInt()
      => (RequireByte() << 24) | (RequireByte() << 16) | (RequireByte() << 8) | RequireByte();

    /// <summary>
    /// The low half is masked so that its sign bit does not spread into the high half.
    /// </summary>
    public long ReadLong() => ((long) ReadInt() << 32) | (ReadInt() & 0xFFFFFFFFL);

    public float ReadFloat() => BitConverter.Int32BitsToSingle(ReadInt());

    public double ReadDouble() => BitConverter.Int64BitsToDouble(ReadLong());

    public int SkipBytes(int n) => (int) Skip(n);
  }
}
