using RallaLix.Engine.Pdf.Parser.Obj;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Zip;
using RallaLix.Java.Nio.Charset;
using baa;

namespace RallaLix.Engine.Pdf.Parser;

/// <summary>
/// Packs indirect objects into Flate-compressed object streams (PDF 1.5) and emits a cross-reference stream,
/// instead of writing every object with its own classic <c>xref</c> entry.
/// </summary>
/// <remarks>
/// <h3>What gets packed (and what does not)</h3>
/// <para>Eligible objects are objects with a real number and generation 0 that serialize to a plain dictionary.
/// Cross-reference streams, object streams and anything that cannot live inside an object stream are written
/// directly, because PDF forbids nesting streams in streams and requires object streams to be generation 0.</para>
/// <para>Each object is written into a throwaway in-memory buffer first so that the exact body is known and so that a
/// self-closing container such as <c>&lt;&lt;...&gt;&gt;endstream</c> is detected and rejected. Only objects that are
/// just <c>N 0 &lt;&lt; ...body... &gt;&gt;</c> (i.e. the buffered bytes minus that envelope remain self delimiting)
/// are moved into a stream.</para>
/// </remarks>
public sealed class ObjectStreamPacker
{
    /// <summary>Objects are packed this many per object stream.</summary>
    private const int ObjectsPerStream = 200;

    /// <summary>The destination of the file (the offset-tracking <see cref="CountingStream"/>).</summary>
    private readonly CountingStream output;

    /// <summary>Packed objects in insertion order: object number to the object body, e.g. <c>&lt;&lt;/P 3 0 R/Type/Page&gt;&gt;</c>.</summary>
    private readonly Map<int?, sbyte[]> packedObjects;

    /// <summary>Object number to (containing object stream number, index inside it) for the cross-reference stream.</summary>
    private readonly Map<int?, int[]> packedLocations;

    public ObjectStreamPacker(CountingStream out_)
    {
        /*
         * Packed objects keep the order in which they were written.
         */
        packedObjects = new LinkedHashMap<int?, sbyte[]>();
        packedLocations = new HashMap<int?, int[]>();
        this.output = out_;
    }

    /// <summary>
    /// Write an object either inline (exactly like <see cref="RallaLix.Engine.Pdf.Parser.Obj.PdfObject.Write(CountingStream, PdfDoc, RallaLix.Java.Util.HashMap{int?, long?}, int, int)"/>) or
    /// into the current object stream.
    /// </summary>
    public void Write(PdfObject o, PdfDoc doc, HashMap<int?, long?> offsets, int num, int gen)
    {
        // Streams cannot be nested inside an object stream and packed objects must be generation
        // 0, so these objects, and those without a real number, are written inline.
        if (o.GetType() == Obj.Obj.STREAM || o.GetType() == Obj.Obj.NEWSTREAM || o.id == null || o.id.newNum <= 0 || o.id.newGen != 0)
        {
            o.Write(output, doc, offsets, num, gen);
            return;
        }

        /*
         * Serialize it as usual into memory so we know the exact body.
         * The probe gets its own offsets map; the caller's must only ever contain objects that end up in the file.
         */
        var tmp = new ByteArrayOutputStream();
        var probeOffsets = new HashMap<int?, long?>();
        // The probe map receives the object's offset during the trial write; exactly one entry
        // shows that a single object was produced.
        o.Write(new CountingStream(tmp), doc, probeOffsets, num, gen);
        var raw = JString.NewString(tmp.ToByteArray(), StandardCharsets.ISO_8859_1);
        var open = o.id.newNum + bgq.tE();
        /*
         * The object is packable only if it is literally "N 0 <<...>>" with nothing else in the buffered bytes - a
         * plain dictionary. This also rejects self-closing containers like "N 0 <<...>>stream\n...\nendstream" in one go.
         */
        if (probeOffsets.Size() != 1 || !JString.StartsWith(raw, open) || !JString.EndsWith(raw, bgq.te()))
        {
            /* Not a plain dictionary - write it normally. */
            offsets.Put(o.id.newNum, output.GetCount());
            output.Write(tmp.ToByteArray());
            return;
        }

        // Strips the "N 0 " opening and the closing marker so only the self-delimiting dictionary
        // body is kept; trimming drops the surrounding whitespace.
        packedObjects.Put(o.id.newNum, JString.GetBytes(JString.Trim(JString.Substring(raw, JString.Length(open), JString.Length(raw) - JString.Length(bgq.te()))), StandardCharsets.ISO_8859_1));
    }

    /// <summary>Emit the remaining object streams, the cross-reference stream and <c>startxref</c>.</summary>
    public void Finish(HashMap<int?, long?> offsets, string trailer, PdfDoc doc)
    {
        // Next free object number.
        int num = 1
            ;
        // The next free number is one past the highest number used either inline or packed, so new
        // object streams never collide with existing objects.
        foreach (var i in offsets.KeySet())
        {
            num = JMath.Max(num, i.Value + 1);
        }

        foreach (var j in packedObjects.KeySet())
        {
            num = JMath.Max(num, j.Value + 1);
        }

        var arrayList = new ArrayList<int?>(packedObjects.KeySet());
        for (int k = 0; k < arrayList.Size(); k += ObjectsPerStream)
        {
            var ab = arrayList.SubList(k, JMath.Min(arrayList.Size(), k + ObjectsPerStream));
            // Each object stream takes the next free number, so these numbers follow all existing
            // objects.
            int num2 = num++;
            var stringBuilder = new RallaLix.Java.Lang.StringBuilder();
            var byteArrayOutputStream = new ByteArrayOutputStream();
            for (int l = 0; l < ab.Size(); l++)
            {
                int value = ab.Get(l).Value;
                // The header lists pairs of object number and byte offset, measured from the start
                // of the data that follows the header; for example "5 0 7 42 " means object 5
                // starts at offset 0 and object 7 at offset 42.
                stringBuilder.Append(value).Append(' ').Append(byteArrayOutputStream.Size()).Append(' ');
                sbyte[] arr = packedObjects.Get(value);
                byteArrayOutputStream.Write(arr);
                // A newline separates the bodies, so each offset includes the previous body's
                // length plus one.
                byteArrayOutputStream.Write(10);
                // Records the stream number and zero-based index inside it for the type 2
                // cross-reference entry.
                packedLocations.Put(value, new int[]
{
                    num2,
                    l
                });
            }

            var bytes = JString.GetBytes(stringBuilder.ToString(), StandardCharsets.ISO_8859_1);
            var byteArrayOutputStream2 = new ByteArrayOutputStream();
            byteArrayOutputStream2.Write(bytes);
            byteArrayOutputStream2.Write(byteArrayOutputStream.ToByteArray());
            var data = Compress(byteArrayOutputStream2.ToByteArray());
            // Object streams are written inline, so they get classic offsets and type 1 entries.
            offsets.Put(num2, output.GetCount());
            WriteAscii(num2 + bgq.tF() + JInteger.ToString(ab.Size()) + bgq.tf() + bytes.Length + bgq.tG() + data.Length + bgq.tg());
            output.Write(data);
            WriteAscii(bgq.tH());
        }

        packedObjects.Clear();
        int num3 = num;
        // Entries run from 0 through the cross-reference stream's own number, so the size is one
        // more than that number.
        int num4 = num3 + 1;
        long count = output.GetCount();
        /*
         * The cross-reference stream is an object too and gets its own entry.
         */
        offsets.Put(num3, count);
        var byteArrayOutputStream3 = new ByteArrayOutputStream();
        // Packed locations are checked before offsets, so a packed object is written as type 2
        // even if it also has an offset.
        for (int m = 0; m < num4; m++)
        {
            int[] array = packedLocations.Get(m);
            long? num5 = offsets.Get(m);
            if (array != null)
            {
                WriteEntry(byteArrayOutputStream3, 2, array[0], array[1]);
            }
            else if (num5 != null)
            {
                WriteEntry(byteArrayOutputStream3, 1, num5.Value, 0);
            }
            else
            {
                // Object 0 heads the free list with generation 65535; every other unused number is
                // written as free with generation 0.
                WriteEntry(byteArrayOutputStream3, 0, 0, (m == 0) ? 65535 : 0);
            }
        }

        var data2 = Compress(byteArrayOutputStream3.ToByteArray());
        WriteAscii(num3 + bgq.th() + JInteger.ToString(num4) + bgq.tI() + trailer + bgq.tG() + data2.Length + bgq.tg());
        output.Write(data2);
        WriteAscii(bgq.ti() + JLong.ToString(count) + bgq.tJ());
    }

    /// <summary>
    /// Each entry is seven bytes: a one-byte type, four bytes big-endian for field 2 and two bytes
    /// for field 3. Only the low 32 bits of an offset are kept, and the third field must fit in 16
    /// bits.
    /// </summary>
    private static void WriteEntry(ByteArrayOutputStream bos, int type, long field2, int field3)
    {
        bos.Write(type);
        bos.Write((int)(field2 >> 24));
        bos.Write((int)(field2 >> 16));
        bos.Write((int)(field2 >> 8));
        bos.Write((int)field2);
        bos.Write(field3 >> 8);
        bos.Write(field3);
    }

    private void WriteAscii(string text)
    {
        output.Write(JString.GetBytes(text, StandardCharsets.ISO_8859_1));
    }

    private static sbyte[] Compress(sbyte[] data)
    {
        var deflater = new Deflater(9);

        sbyte[] result;
        try
        {
            deflater.SetInput(data);
            deflater.Finish();
            // Initial capacity is only a size hint; the buffer grows as needed.
            var byteArrayOutputStream = new ByteArrayOutputStream(data.Length / 2 + 64);
            var array = new sbyte[65536];
            // Deflate is called until all output is drained, because a single call returns at most
            // the 64 KiB chunk size.
            while (!deflater.Finished())
            {
                byteArrayOutputStream.Write(array, 0, deflater.Deflate(array));
            }

            result = byteArrayOutputStream.ToByteArray();
        }
        finally
        {
            // Releases the deflater's native resources even if compression throws.
            deflater.End();
        }

        return result;
    }

    /// <summary>Whether object streams (PDF 1.5) are allowed for this document.</summary>
    /// <param name="doc"/>
    /// <param name="encryptionDict">The encryption dictionary the way the existing streams are handled (<see langword="null"/> when there is none)</param>
    public static bool Applies(PdfDoc doc, object encryptionDict)
    {
        // Packing is skipped when compression is off, when encryption is present either way, when
        // no format is set, or when the format is PDF/A-1, which predates object streams.
        if (!ENABLED || doc.noCompress || encryptionDict != null || doc.xref.newEncrypt != null || doc.pdfFormat == null || doc.pdfFormat.IsPdfa1())
        {
            return false;
        }

        /*
         * Object streams require PDF 1.5 or later.
         */
        var pdfFormatVersion = doc.GetPdfFormatVersion();
        try
        {
            // A version that does not parse as a number disables packing instead of failing; for
            // example "1.4" gives false and "1.7" gives true.
            return JDouble.ParseDouble(pdfFormatVersion) >= 1.5;
        }
        catch (NumberFormatException)
        {
            return false;
        }
    }

    /// <summary>Object streams are on by default. Set the corresponding system property to <c>false</c> to fall back to writing objects as usual.</summary>
    public static readonly bool ENABLED = !JString.EqualsIgnoreCase(bgq.dN(), JSystem.GetProperty(bgq.tj()));
}
