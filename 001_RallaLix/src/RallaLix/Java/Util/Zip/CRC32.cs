/*
 * Computes a CRC-32 incrementally using a 256-entry table that is built once per process. Update
 * may be called any number of times, and GetValue returns the checksum of all bytes seen since the
 * last Reset.
 */
namespace RallaLix.Java.Util.Zip;

/// <summary>CRC32 implementation of Java's java.util.zip.CRC32.</summary>
public class CRC32
{
    private uint _value;
    static readonly uint[]
    _table = Enumerable.Range(0, 256).Select(i =>
        { uint n = (uint)i;
            for (int k = 0; k < 8; k++) n = (n & 1) != 0 ? 0xEDB88320 ^ (n >> 1) : n >> 1;
            return n; }).ToArray();
    public void Update(int b) => Update(new sbyte[] { (sbyte)b }, 0, 1);
    public void Update(sbyte[] b) => Update(b, 0, b.Length);
    public void Update(sbyte[] b, int off, int len) {
        // Undoes the final inversion stored in _value so that successive Update calls continue one
        // CRC; a stored zero therefore starts a fresh one.
        uint c = _value ^ 0xFFFFFFFFu;
        for (int i = off; i < off + len; i++) c = _table[(c ^ (byte)b[i]) & 0xFF] ^ (c >> 8);
        _value = c ^ 0xFFFFFFFFu;
    }
    public long GetValue() => _value;
    public void Reset() => _value = 0;
}
