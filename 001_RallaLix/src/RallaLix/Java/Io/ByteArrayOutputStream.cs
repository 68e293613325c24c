/*
 * Collects written bytes in a MemoryStream and returns them either as a signed byte array or as
 * text decoded with a chosen encoding.
 */
using System;
using System.IO;
using System.Text;
using Adapters;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;
using static ja.Messages;

namespace RallaLix.Java.Io
{
  public class ByteArrayOutputStream : OutputStream
  {
    private readonly MemoryStream ms;

    public ByteArrayOutputStream() => ms = new MemoryStream();

    public ByteArrayOutputStream(int size)
    {
      if (size < 0)
        throw new IllegalArgumentException(JL() + size);
      ms = new MemoryStream(size);
    }

    /// <summary>
    /// The cast keeps the low 8 bits, so 0x1FF is stored as 0xFF.
    /// </summary>
    public override void Write(int b) => ms.WriteByte((byte) b);

    public override void Write(sbyte[] b, int off, int len)
      => ms.Write((byte[]) (Array) b, off, len);

    public void WriteBytes(sbyte[] b) => Write(b, 0, b.Length);

    public sbyte[] ToByteArray() => (sbyte[]) (Array) ms.ToArray();

    public int Size() => (int) ms.Length;

    /// <summary>
    /// SetLength(0) also moves the position back to 0, so later writes start over.
    /// </summary>
    public void Reset() => ms.SetLength(0L);

    public void WriteTo(OutputStream o) => o.Write(ToByteArray());

    public override string ToString() => EncodingLookup.Utf8.GetString(ms.ToArray());

    public string ToString(string charsetName)
      => EncodingLookup.GetCachedEncoding(charsetName).GetString(ms.ToArray());

    public string ToString(Charset charset) => charset.GetEncoding().GetString(ms.ToArray());
  }
}
