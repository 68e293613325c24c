/*
 * Writes primitive values as big-endian bytes to the wrapped stream and counts every byte for
 * Size.
 */
using System;

namespace RallaLix.Java.Io
{
  public class DataOutputStream : FilterOutputStream
  {
    private int count;

    public DataOutputStream(OutputStream output) : base(output) { }

    /// <summary>
    /// Every helper below goes through these two overrides, so count covers their bytes too.
    /// </summary>
    public override void Write(int b) { @out.Write(b); count++; }

    public override void Write(sbyte[] b, int off, int len) { @out.Write(b, off, len); count += len; }

    public void WriteBoolean(bool v) => Write(v ? 1 : 0);

    public void WriteByte(int v) => Write(v);

    /// <summary>
    /// Example: 0x1234 goes out as 0x12 and then 0x34.
    /// </summary>
    public void WriteShort(int v) { Write((v >> 8) & 0xff); Write(v & 0xff); }

    public void WriteChar(int v) => WriteShort(v);

    public void WriteInt(int v)
    {
      Write((v >> 24) & 0xff);
      Write((v >> 16) & 0xff);
      Write((v >> 8) & 0xff);
      Write(v & 0xff);
    }

    public void WriteLong(long v) { WriteInt((int) (v >> 32)); WriteInt((int) v); }

    /// <summary>
    /// The float's IEEE bit pattern is written as an int.
    /// </summary>
    public void WriteFloat(float v) => WriteInt(BitConverter.SingleToInt32Bits(v));

    public void WriteDouble(double v) => WriteLong(BitConverter.DoubleToInt64Bits(v));

    public void WriteBytes(string s)
    {
      // Only the low 8 bits of each char are written.
      foreach (char c in s) Write((byte) c);
    }

    public int Size() => count;
  }
}
