/*
 * Computes an Adler-32 checksum incrementally: Update folds bytes into two running sums, and
 * GetValue packs them with s2 in the high 16 bits and s1 in the low 16 bits.
 */
namespace RallaLix.Java.Util.Zip;

/// <summary>Adler-32 checksum implementation of Java's java.util.zip.Adler32.</summary>
public class Adler32
{
    private uint _s1 = 1, _s2;
    public void Update(int x) => Update(new sbyte[] { (sbyte)x }, 0, 1);
    public void Update(sbyte[] data) => Update(data, 0, data.Length);
    public void Update(sbyte[] data, int off, int len) {
        // Each sbyte is read as 0..255 before summing, and both sums stay below 65521.
        for (int i = off; i < off + len; i++) { _s1 = (_s1 + (byte)data[i]) % 65521; _s2 = (_s2 + _s1) % 65521; }
    }
    public long GetValue() => (_s2 << 16) | _s1;
    public void Reset() { _s1 = 1; _s2 = 0; }
}
