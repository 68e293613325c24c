/*
 * Rebuilds a plain SFNT font from a WOFF 1.0 container. ToSfnt checks the signature with IsWoff1,
 * reads 20-byte directory entries starting at offset 44, then copies or inflates each table. It
 * lays the tables out after a new 12-byte header and a 16-byte-per-table directory, padding each
 * to a 4-byte boundary. Inflate, which caps output at 64 MiB, and the big-endian helpers serve
 * that path. IsWoff2 and IsSfnt only test a minimum length and the leading four bytes.
 */
namespace RallaLix.Engine.Html.Engine.Layout;

/// <summary>
/// Converts a WOFF 1.0 container into a plain SFNT (TTF/OTF) byte array.
/// WOFF 2.0 data is only recognised, not converted.
/// </summary>
public sealed class WoffDecoder
{
    public const int WOFF1 = 0x774F4646; // 'wOFF'
    public const int WOFF2 = 0x774F4632; // 'wOF2'

    private WoffDecoder()
    {
    }

    /// <summary>
    /// The directory begins at offset 44, so the data must be longer than that before the signature
    /// counts.
    /// </summary>
    public static bool IsWoff1(sbyte[] data)
    {
        return data != null && data.Length > 44 && BeInt(data, 0) == WOFF1;
    }

    public static bool IsWoff2(sbyte[] data)
    {
        return data != null && data.Length > 48 && BeInt(data, 0) == WOFF2;
    }

    /// <summary>
    /// Compares the first big-endian word with four accepted signature values; only a 4-byte
    /// minimum length is checked.
    /// </summary>
    public static bool IsSfnt(sbyte[] data)
    {
        if (data == null || data.Length < 4)
        {
            return false;
        }
        int v = BeInt(data, 0);
        return v == 0x00010000 || v == 0x74727565
            || v == 0x4F54544F || v == 0x74746366;
    }

    /// <summary>Convert a WOFF 1.0 file into a plain SFNT byte array.</summary>
    public static sbyte[] ToSfnt(sbyte[] woff)
    {
        if (!IsWoff1(woff))
        {
            throw new RallaLix.Java.Lang.IllegalArgumentException("Not a WOFF 1.0 file");
        }
        // flavor is copied unchanged into the output header.
        int flavor = BeInt(woff, 4);
        int numTables = U16(woff, 12);
        // numTables is read as an unsigned 16-bit value, so the lower bound rejects only 0; more
        // than 4096 is rejected too.
        if (numTables <= 0 || numTables > 4096)
        {
            throw new RallaLix.Java.Lang.IllegalArgumentException("Bogus WOFF tables (" + numTables);
        }
        int[] tags = new int[numTables];
        int[] offsets = new int[numTables];
        int[] compLengths = new int[numTables];
        int[] origLengths = new int[numTables];
        int[] checksums = new int[numTables];
        int dir = 44;
        for (int i = 0; i < numTables; i++)
        {
            // Each directory entry is 20 bytes: tag, offset, compressed length, original length
            // and checksum, all big-endian.
            int o = dir + i * 20;
            if (o + 20 > woff.Length)
            {
                throw new RallaLix.Java.Lang.IllegalArgumentException("Bogus WOFF tables");
            }
            tags[i] = BeInt(woff, o);
            offsets[i] = BeInt(woff, o + 4);
            compLengths[i] = BeInt(woff, o + 8);
            origLengths[i] = BeInt(woff, o + 12);
            checksums[i] = BeInt(woff, o + 16);
        }
        // The output header is 12 bytes plus 16 per table; pos then adds each table's padded size
        // to give the total array length.
        int sfntDirSize = 12 + numTables * 16;
        int pos = sfntDirSize;
        sbyte[][] tablesData = RallaLix.Java.Lang.JArray.Array1<sbyte[]>(numTables);
        for (int i = 0; i < numTables; i++)
        {
            // The long addition keeps a large offset plus length from wrapping past int and
            // slipping through the bound.
            if (offsets[i] < 0 || compLengths[i] < 0 || (long)offsets[i] + compLengths[i] > woff.Length)
            {
                throw new RallaLix.Java.Lang.IllegalArgumentException("Bogus WOFF table data");
            }
            sbyte[] table;
            // Equal lengths mean the table is stored uncompressed and is copied as is.
            if (compLengths[i] == origLengths[i])
            {
                table = new sbyte[origLengths[i]];
                RallaLix.Java.Lang.JSystem.Arraycopy((object)woff, offsets[i], (object)table, 0, origLengths[i]);
            }
            else
            {
                table = Inflate(woff, offsets[i], compLengths[i], origLengths[i]);
            }
            tablesData[i] = table;
            pos += Pad4(table.Length);
        }

        // A new array is zero-filled, so the padding between tables stays zero.
        sbyte[] sfnt = new sbyte[pos];
        PutBeInt(sfnt, 0, flavor);
        PutBeShort(sfnt, 4, numTables);
        int searchRange = 0;
        int entryShift = 0;
        // entryShift ends as floor(log2(numTables)); e.g. 12 tables give entryShift 3, searchRange
        // 8 * 16 = 128 and a last field of 12 * 16 - 128 = 64.
        while ((1 << (entryShift + 1)) <= numTables)
        {
            entryShift++;
        }
        searchRange = (1 << entryShift) * 16;
        PutBeShort(sfnt, 6, searchRange);
        PutBeShort(sfnt, 8, entryShift);
        PutBeShort(sfnt, 10, numTables * 16 - searchRange);

        int outPos = sfntDirSize;
        for (int i = 0; i < numTables; i++)
        {
            int entry = 12 + i * 16;
            PutBeInt(sfnt, entry, tags[i]);
            // The checksum is taken from the WOFF directory, not recomputed, and the length
            // written is that of the decoded array.
            PutBeInt(sfnt, entry + 4, checksums[i]);
            PutBeInt(sfnt, entry + 8, outPos);
            PutBeInt(sfnt, entry + 12, tablesData[i].Length);
            RallaLix.Java.Lang.JSystem.Arraycopy((object)tablesData[i], 0, (object)sfnt, outPos, tablesData[i].Length);
            outPos += Pad4(tablesData[i].Length);
        }
        return sfnt;
    }

    /// <summary>
    /// Inflates len bytes at offset; a longer result is cut to expectedSize, a shorter one is
    /// returned as is.
    /// </summary>
    private static sbyte[] Inflate(sbyte[] data, int offset, int len, int expectedSize)
    {
        RallaLix.Java.Util.Zip.Inflater inflater = new RallaLix.Java.Util.Zip.Inflater();
        try
        {
            inflater.SetInput(data, offset, len);
            // The buffer starts at the expected size, with a floor of 64 bytes and a ceiling of the
            // 64 MiB output cap, so a zero or tiny length still gets a usable buffer.
            RallaLix.Java.Io.ByteArrayOutputStream bos = new RallaLix.Java.Io.ByteArrayOutputStream(RallaLix.Java.Lang.JMath.Min(RallaLix.Java.Lang.JMath.Max(expectedSize, 64), 64 * 1024 * 1024));
            sbyte[] buf = new sbyte[8192];
            while (!inflater.Finished())
            {
                int n;
                try
                {
                    n = inflater.Inflate(buf);
                }
                catch (RallaLix.Java.Util.Zip.DataFormatException e)
                {
                    throw new RallaLix.Java.Lang.IllegalArgumentException("Bad compressed WOFF table", e);
                }
                // No output while input or a dictionary is missing means the stream cannot
                // progress, so the loop stops instead of spinning.
                if (n == 0 && (inflater.NeedsInput() || inflater.NeedsDictionary()))
                {
                    break;
                }
                bos.Write(buf, 0, n);
                // The 64 MiB cap is checked after each write, so output can pass it by at most one
                // 8192-byte chunk before failing.
                if (bos.Size() > 64 * 1024 * 1024)
                {
                    throw new RallaLix.Java.Lang.IllegalArgumentException("Excessive WOFF table size");
                }
            }
            sbyte[] result = bos.ToByteArray();
            // An expectedSize of 0 or less disables trimming.
            if (expectedSize > 0 && result.Length != expectedSize)
            {
                if (result.Length > expectedSize)
                {
                    sbyte[] copy = new sbyte[expectedSize];
                    RallaLix.Java.Lang.JSystem.Arraycopy((object)result, 0, (object)copy, 0, expectedSize);
                    return copy;
                }
            }
            return result;
        }
        finally
        {
            // Runs on success and on any exception, so the inflater's resources are released
            // either way.
            inflater.End();
        }
    }

    private static int Pad4(int n)
    {
        // Rounds up to a multiple of 4, e.g. 13 becomes 16 and 16 stays 16.
        return ((n + 3) & ~3);
    }

    private static int BeInt(sbyte[] b, int o)
    {
        // Masking each sbyte with 0xff stops sign extension from spilling into the higher bytes.
        return ((b[o] & 0xff) << 24) | ((b[o + 1] & 0xff) << 16) | ((b[o + 2] & 0xff) << 8) | (b[o + 3] & 0xff);
    }

    private static int U16(sbyte[] b, int o)
    {
        // The result is unsigned, 0 to 65535.
        return ((b[o] & 0xff) << 8) | (b[o + 1] & 0xff);
    }

    private static void PutBeInt(sbyte[] b, int o, int v)
    {
        // The unsigned shift and the sbyte cast keep only the 8 bits for each byte position.
        b[o] = (sbyte)(v >>> 24);
        b[o + 1] = (sbyte)(v >>> 16);
        b[o + 2] = (sbyte)(v >>> 8);
        b[o + 3] = (sbyte)v;
    }

    private static void PutBeShort(sbyte[] b, int o, int v)
    {
        b[o] = (sbyte)(v >>> 8);
        b[o + 1] = (sbyte)v;
    }
}
