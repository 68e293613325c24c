/*
 * Runs the whole underlying stream through one Cipher.DoFinal on the first read, then serves the
 * cached result. The Cipher must already be initialised, and no byte is returned until the source
 * has been read to its end.
 */
using RallaLix.Java.Io;

namespace RallaLix.Java.Crypto;

/// <summary>
/// Port of class javax.crypto.CipherInputStream
/// </summary>
public class CipherInputStream(InputStream input, Cipher cipher) : InputStream
{
    private readonly InputStream input = input;
    private readonly Cipher      cipher = cipher;
    private          sbyte[]     data;
    private          int         index;

    /// <summary>
    /// Runs only once: data is non-null afterwards, so later reads never touch the source or the
    /// cipher again.
    /// </summary>
    private void Update()
    {
        if (data == null)
        {
            var buffer = new MemoryStream();
            input.AsStream().CopyTo(buffer);
            data = cipher.DoFinal((sbyte[])(object)buffer.ToArray());
        }
    }
        
    public override int Read()
    {
        Update();
        if (index >= data.Length)
        {
            return -1;
        }
        // The byte cast turns a signed -1 into 255, so data bytes never collide with the -1 end
        // marker.
        return (byte)data[index++];
    }

    public override int Read(sbyte[] b, int off, int len)
    {
        Update();
        if (index >= data.Length)
        {
            return -1;
        }
        // Copies at most len bytes: with 10 left and len 4, it copies 4 and advances index by 4.
        var length = System.Math.Min(len, data.Length - index);
        Array.Copy(data, index, b, off, length);
        index += length;
        return length;
    }

    public override void Close() => input.Close();
}
