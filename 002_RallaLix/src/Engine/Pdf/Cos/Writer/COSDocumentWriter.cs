/*
 * Serialises an in-memory COSDocument to PDF bytes, using either a classic cross-reference table
 * or compressed object streams indexed by a cross-reference stream. Write picks the mode from the
 * version, the trailer's Encrypt entry and a PDF/A-1b check of the catalog metadata. Both paths
 * start with the header from NewWriter, write objects in the key order returned by
 * GetNonXRefObjectKeys, and record each object's byte offset before writing it. Both paths also
 * set Size on the dictionary returned by GetTrailer and may add an ID digest of the bytes written
 * so far. Existing object and xref streams are dropped and rebuilt.
 */
using System;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Security;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Regex;
using RallaLix.Java.Util.Zip;
using RallaLix.Engine.Pdf.Cos;

namespace RallaLix.Engine.Pdf.Cos.Writer
{

    /// <summary>
    /// Writes COS objects out as a PDF document.
    ///
    /// <para>The writer supports two modes: classic output with an xref table, and PDF 1.5+ output
    /// that packs non-stream objects into FlateDecode compressed object streams indexed by an xref
    /// stream.</para>
    ///
    /// <para>Source xref streams and object streams are not copied; the output is always
    /// regenerated from the in-memory model.</para>
    /// </summary>
    public sealed class COSDocumentWriter
    {
        /// <summary>Objects per generated object stream.</summary>
        private const int OBJECTS_PER_STREAM = 100;

        /// <summary>Charset used to encode the object-stream offset header.</summary>
        private static readonly Charset ISO_8859_1 = Charset.ForName("ISO-8859-1");

        /// <summary>Matches the PDF/A-1 part and conformance entries inside a catalog metadata XMP packet.</summary>
        private static readonly Pattern PDF_A1B_VERSION_PATTERN =
            Pattern.Compile("<pdfaid:part>1</pdfaid:part>\\s+.*<pdfaid:conformance>(b|B)</pdfaid:conformance>");

        private COSDocumentWriter()
        {
        }

        /// <summary>Writes the document, using object streams when the document allows them.</summary>
        public static sbyte[] Write(COSDocument document)
        {
            // The overload below checks Encrypt again, so this computed flag only ever narrows the
            // choice.
            return Write(document, ShouldUseObjectStreams(document));
        }

        /// <summary>
        /// Writes the document, optionally using PDF 1.5+ object streams. The flag is honoured only
        /// when the trailer has no {@code /Encrypt} entry.
        /// </summary>
        public static sbyte[] Write(COSDocument document, bool objectStreams)
        {
            // With an /Encrypt entry the classic table is written even when the caller asks for
            // object streams.
            if (objectStreams && !document.GetTrailer().ContainsKey(COSName.ENCRYPT))
            {
                return WriteWithXrefStream(document);
            }
            return WriteWithXrefTable(document);
        }

        private static bool ShouldUseObjectStreams(COSDocument c)
        {
            // The threshold is slightly below 1.5 so that a version stored as a float close to 1.5
            // still qualifies. For example, 1.4 gives a table, while 1.5 or 1.7 gives object
            // streams unless the file is encrypted or PDF/A-1b.
            return c.GetVersion() >= 1.4999f
                && !c.GetTrailer().ContainsKey(COSName.ENCRYPT)
                && !IsPdfA1(c);
        }

        /// <summary>
        /// Detects whether the catalog metadata advertises {@code <pdfaid:part>1</pdfaid:part> ...
        /// conformance b}. Object streams are disallowed for PDF/A-1b.
        /// </summary>
        public static bool IsPdfA1(COSDocument document)
        {
            try
            {
                COSDictionary catalog = document.GetCatalog();
                // A missing catalog or missing /Metadata gives null. That is not a COSStream, so
                // the method returns false.
                COSBase meta = catalog == null ? null :
                    catalog.GetDictionaryObject(COSName.GetPDFName("Metadata"));
                if (!(meta is COSStream))
                {
                    return false;
                }
                // UTF-8 text decode — the XMP packet is XML defined as UTF-8.
                string xmp = JString.NewString(((COSStream)meta).GetDecodedBytes(), StandardCharsets.UTF_8);
                Matcher matcher = PDF_A1B_VERSION_PATTERN.Matcher(xmp);
                // The group matches b or B, and either case is accepted as conformance b.
                return matcher.Find() && string.Equals("b", matcher.Group(1), StringComparison.OrdinalIgnoreCase);
            }
            catch (System.IO.IOException)
            {
                // Any failure while reading or decoding the metadata counts as "not PDF/A-1b",
                // which leaves object streams allowed.
                return false;
            }
            catch (COSException)
            {
                return false;
            }
            catch (RuntimeException)
            {
                return false;
            }
        }

        /// <summary>
        /// Inserts an {@code /ID} entry into the trailer if one isn't already present. The id array
        /// holds the MD5 digest of {@code bytes} twice. If MD5 is unavailable the trailer is left
        /// without an id.
        /// </summary>
        private static void GenerateFileIdentifier(COSDictionary c, sbyte[] bytes)
        {
            // An existing /ID is kept unchanged, so rewriting a document preserves its identifier.
            if (c.ContainsKey(COSName.ID))
            {
                return;
            }
            sbyte[] digest;
            try
            {
                // Callers pass the output written so far, so the digest covers the header, the
                // objects and the xref data, but not the trailer that will hold it.
                digest = MessageDigest.GetInstance("MD5").Digest(bytes);
            }
            catch (NoSuchAlgorithmException)
            {
                return;
            }
            COSArray idArray = new COSArray();
            // Both slots of the /ID array receive the same digest.
            idArray.Add(new COSString(digest));
            idArray.Add(new COSString(digest));
            c.SetItem(COSName.ID, idArray);
        }

        private static COSWriter NewWriter(COSDocument document, ByteArrayOutputStream output)
        {
            COSWriter writer = new COSWriter(output);
            // For example, version 1.7f gives "%PDF-1.7".
            writer.WriteAscii("%PDF-" + FormatVersion(document.GetVersion()) + "\n");
            // The second line is a '%' followed by four bytes above 127, which marks the file as
            // binary content for tools that inspect its opening lines.
            output.Write('%');
            output.Write(0xE2);
            output.Write(0xE3);
            output.Write(0xCF);
            output.Write(0xD3);
            writer.WriteAscii("\n");
            return writer;
        }

        /// <summary>
        /// Returns the document's object keys, excluding any {@code /XRef} or {@code /ObjStm}
        /// stream — those are regenerated by the writer. Sorted ascending.
        /// </summary>
        private static List<COSObjectKey> GetNonXRefObjectKeys(COSDocument c)
        {
            List<COSObjectKey> keys = new ArrayList<COSObjectKey>();
            foreach (COSObjectKey key in c.GetObjectKeys())
            {
                // Keys whose value is an /XRef or /ObjStm stream are skipped, because the writer
                // builds its own streams and the old ones describe the source layout.
                if (!IsXrefStreamFor(c.GetObject(key)))
                {
                    keys.Add(key);
                }
            }
            // COSObjectKey.CompareTo orders keys by object number, then by generation, for example
            // 3 0, 3 1, 7 0. Objects are therefore written in ascending order.
            Collections.Sort(keys);
            return keys;
        }

        private static bool IsXrefStreamFor(COSBase value)
        {
            if (!(value is COSStream))
            {
                return false;
            }
            COSBase type = ((COSStream)value).GetItem(COSName.TYPE);
            // Only a /Type entry stored directly as a name counts. A stream whose /Type is an
            // indirect reference is kept.
            return type is COSName
                && (JString.Equals("ObjStm", ((COSName)type).GetName())
                    || JString.Equals("XRef", ((COSName)type).GetName()));
        }

        // -------------------------------------------------------------------
        // Classic xref-table writer
        // -------------------------------------------------------------------

        private static sbyte[] WriteWithXrefTable(COSDocument document)
        {
            ByteArrayOutputStream output = new ByteArrayOutputStream();
            COSWriter writer = NewWriter(document, output);

            // One slot per object number from 0 to the highest. For example, a highest object
            // number of 4 gives arrays of 5, and slot 0 is the free-list head.
            long highest = document.GetHighestObjectNumber() + 1;
            long[] positions = new long[(int)highest];
            bool[] isInUse = new bool[(int)highest];
            int[] generations = new int[(int)highest];

            foreach (COSObjectKey key in GetNonXRefObjectKeys(document))
            {
                long num = key.GetNumber();
                // Object 0 and numbers outside the array are neither written nor given an xref
                // entry.
                if (num <= 0 || num >= highest)
                {
                    continue;
                }
                // The position is read before writing, so the offset points at the object's "n g
                // obj" line.
                positions[(int)num] = writer.Position();
                isInUse[(int)num] = true;
                generations[(int)num] = key.GetGeneration();
                writer.WriteIndirectObject(key, document.GetObject(key));
                writer.WriteAscii("\n");
            }

            long startXref = writer.Position();
            writer.WriteAscii("xref\n0 " + highest + "\n");
            // Entry 0 is always free, with generation 65535.
            writer.WriteAscii(JString.Format("%010d %05d f \n", 0, 65535 /* NUL_GENERATION */));
            for (int i = 1; i < highest; ++i)
            {
                if (isInUse[i])
                {
                    // The generation is written as recorded for the key.
                    writer.WriteAscii(JString.Format("%010d %05d n \n", positions[i], generations[i]));
                }
                else
                {
                    // Numbers that have no object become free entries with offset 0 and generation
                    // 65535.
                    writer.WriteAscii(JString.Format("%010d %05d f \n", 0, 65535));
                }
            }

            COSDictionary trailer = document.GetTrailer();
            trailer.SetInt("Size", highest);
            // Size is set before the digest is taken, and the ID is inserted before the trailer is
            // written, so the /ID that was just computed appears in the output.
            GenerateFileIdentifier(trailer, output.ToByteArray());

            writer.WriteAscii("trailer\n");
            writer.WriteTrailerDictionary(trailer);
            writer.WriteAscii("startxref\n" + startXref + "\n%%EOF\n");
            return output.ToByteArray();
        }

        // -------------------------------------------------------------------
        // PDF 1.5+ object-stream / xref-stream writer
        // -------------------------------------------------------------------

        private static sbyte[] WriteWithXrefStream(COSDocument document)
        {
            ByteArrayOutputStream output = new ByteArrayOutputStream();
            COSWriter writer = NewWriter(document, output);

            long lastObjectNumber = document.GetHighestObjectNumber();
            List<COSObjectKey> keys = GetNonXRefObjectKeys(document);
            List<COSObjectKey> streamObjects = new ArrayList<COSObjectKey>();
            Set<COSObjectKey> compressed = new HashSet<COSObjectKey>();

            foreach (COSObjectKey key in keys)
            {
                long num = key.GetNumber();
                // Only generation-0, non-stream objects numbered from 1 to the highest go into
                // object streams. Streams and objects with other generations are written as
                // ordinary indirect objects below.
                if (num > 0 && num <= lastObjectNumber
                    && key.GetGeneration() == 0
                    && !(document.GetObject(key) is COSStream))
                {
                    streamObjects.Add(key);
                    compressed.Add(key);
                }
            }

            // Ceiling division: 0 eligible objects give 0 streams, 100 give 1, and 250 give 3.
            int objectStreamCount = (streamObjects.Size() + OBJECTS_PER_STREAM - 1) / OBJECTS_PER_STREAM;
            // Object streams take the numbers after the highest existing one, and the xref stream
            // takes the next. For example, highest 10 with 3 object streams uses 11, 12 and 13,
            // puts the xref stream at 14, and gives an xrefSize of 15.
            long xrefStreamNumber = lastObjectNumber + objectStreamCount + 1;
            int xrefSize = (int)xrefStreamNumber + 1; // the xref stream object counts too

            int[] objectType = new int[xrefSize];
            long[] objectOffset = new long[xrefSize];
            int[] objectNumber = new int[xrefSize];
            // Entry 0 keeps type 0 (free) with generation 0xFFFF. Any other slot never filled also
            // stays type 0 with zero fields.
            objectNumber[0] = 0xFFFF; /* NUL_GENERATION */

            foreach (COSObjectKey key in keys)
            {
                long num = key.GetNumber();
                // For type-1 rows the third column holds the generation. For type-2 rows, filled
                // later, it holds the index inside the object stream.
                if (num > 0 && num <= lastObjectNumber && !compressed.Contains(key))
                {
                    objectType[(int)num] = 1;
                    objectOffset[(int)num] = writer.Position();
                    objectNumber[(int)num] = key.GetGeneration();
                    writer.WriteIndirectObject(key, document.GetObject(key));
                    writer.WriteAscii("\n");
                }
            }

            for (int part = 0; part < objectStreamCount; part++)
            {
                long objectStreamObjectNumber = lastObjectNumber + 1 + part;
                // Each slice holds up to 100 keys. For example, part 2 of 250 objects covers list
                // indices 200 to 249.
                List<COSObjectKey> objectsInStream = streamObjects.SubList(
                    part * OBJECTS_PER_STREAM,
                    JMath.Min(streamObjects.Size(), (part + 1) * OBJECTS_PER_STREAM));

                ByteArrayOutputStream headerBytes = new ByteArrayOutputStream();
                COSWriter headerWriter = new COSWriter(headerBytes);
                StringBuilder embeds = new StringBuilder();
                for (int objectNr = 0; objectNr < objectsInStream.Size(); objectNr++)
                {
                    COSObjectKey key = objectsInStream.Get(objectNr);
                    // Each pair gives the object number and its offset relative to the start of
                    // the object data, read before the object is serialised. The first object
                    // therefore always has offset 0.
                    embeds.Append(key.GetNumber()).Append(' ').Append(headerWriter.Position()).Append(' ');
                    document.GetObject(key).Accept(headerWriter);
                    headerWriter.WriteAscii("\n");
                    objectType[(int)key.GetNumber()] = 2;
                    // For compressed objects the offset column holds the number of the containing
                    // object stream rather than a byte position.
                    objectOffset[(int)key.GetNumber()] = objectStreamObjectNumber;
                    objectNumber[(int)key.GetNumber()] = objectNr;
                }
                sbyte[] headerData = JString.GetBytes(embeds.ToString(), ISO_8859_1);

                ByteArrayOutputStream xrefStreamWrapper = new ByteArrayOutputStream();
                xrefStreamWrapper.Write(headerData, 0, headerData.Length);
                sbyte[] objectData = headerBytes.ToByteArray();
                xrefStreamWrapper.Write(objectData, 0, objectData.Length);

                COSStream objectStream = new COSStream();
                objectStream.SetName("Type", "ObjStm");
                objectStream.SetInt("N", objectsInStream.Size());
                // /First is the length of the pairs header, which is where the object data starts
                // once the stream is decompressed.
                objectStream.SetInt("First", headerData.Length);
                objectStream.SetItem(COSName.FILTER, COSName.FLATE_DECODE);
                // SetRawData also sets /Length to the compressed size.
                objectStream.SetRawData(FlateRaw(xrefStreamWrapper.ToByteArray()));

                // The object stream itself is an ordinary type-1 entry located at its file offset.
                objectType[(int)objectStreamObjectNumber] = 1;
                objectOffset[(int)objectStreamObjectNumber] = writer.Position();
                writer.WriteIndirectObject(new COSObjectKey(objectStreamObjectNumber, 0), objectStream);
                writer.WriteAscii("\n");
            }

            // The xref stream's own offset is recorded before its bytes exist, so it can appear in
            // its own table.
            long startxref = writer.Position();
            objectType[(int)xrefStreamNumber] = 1;
            objectOffset[(int)xrefStreamNumber] = startxref;

            // Pick the smallest field width that fits every offset value, including the xref-stream
            // object itself.
            long offsetBytes = startxref;
            // The maximum also covers type-2 rows, whose offset column holds object-stream
            // numbers.
            for (int i = 0; i < xrefSize; i++)
            {
                offsetBytes = JMath.Max(offsetBytes, objectOffset[i]);
            }
            int fieldWidth = 1;
            // This finds the fewest bytes that hold the maximum value. For example, 70000 needs 3
            // bytes: shifting by 16 still leaves 1, and shifting by 24 leaves 0. The width never
            // exceeds 8.
            while (fieldWidth < 8 && (long)((ulong)offsetBytes >> (8 * fieldWidth)) != 0)
            {
                fieldWidth++;
            }

            // [type:1][offset:fieldWidth][generation:2] per PDF 32000-1 §7.5.6.3.
            sbyte[] xrefData = new sbyte[xrefSize * (1 + fieldWidth + 2)];
            int xrefIdx = 0;
            for (int i = 0; i < xrefSize; i++)
            {
                // Each row is the type byte followed by the offset in big-endian order, most
                // significant byte first.
                xrefData[xrefIdx++] = (sbyte)objectType[i];
                for (int byteIdx = fieldWidth - 1; byteIdx >= 0; byteIdx--)
                {
                    xrefData[xrefIdx++] = (sbyte)(objectOffset[i] >> (8 * byteIdx));
                }
                // The third column is two bytes, big-endian. For example, 0xFFFF is written as FF
                // FF.
                xrefData[xrefIdx++] = (sbyte)(objectNumber[i] >> 8);
                xrefData[xrefIdx++] = (sbyte)objectNumber[i];
            }

            // This runs before the trailer entries are copied, so a newly generated /ID is carried
            // into the xref stream. The digest covers everything written before the xref stream.
            GenerateFileIdentifier(document.GetTrailer(), output.ToByteArray());

            COSStream xrefStream = new COSStream();
            foreach (COSName entry in document.GetTrailer().KeySet())
            {
                string entryName = entry.GetName();
                // Only the entries the document needs are carried over; Size, Prev, XRefStm and a
                // source xref stream's own keys (W, Index, DecodeParms...) describe the old layout.
                if (JString.Equals(entryName, "Root") || JString.Equals(entryName, "Info")
                    || JString.Equals(entryName, "ID") || JString.Equals(entryName, "Encrypt"))
                {
                    xrefStream.SetItem(entry, document.GetTrailer().GetItem(entry));
                }
            }
            // /W [1 width 2] matches the row layout above. /Size counts entries 0 through the xref
            // stream itself, and with no /Index entry the rows run from object 0.
            xrefStream.SetName("Type", "XRef");
            xrefStream.SetInt("Size", xrefSize);
            COSArray wArray = new COSArray();
            wArray.Add(COSInteger.Get(1));
            wArray.Add(COSInteger.Get(fieldWidth));
            wArray.Add(COSInteger.Get(2));
            xrefStream.SetItem(COSName.W, wArray);
            xrefStream.SetItem(COSName.FILTER, COSName.FLATE_DECODE);
            xrefStream.SetRawData(FlateRaw(xrefData));

            writer.WriteIndirectObject(new COSObjectKey(xrefStreamNumber, 0), xrefStream);
            // No "trailer" keyword is written, because the xref stream dictionary carries the
            // trailer entries.
            writer.WriteAscii("startxref\n" + startxref + "\n%%EOF\n");

            // This updates the dictionary returned by GetTrailer after the output is complete. The
            // written stream took its /Size from xrefSize directly.
            document.GetTrailer().SetInt("Size", xrefSize);
            return output.ToByteArray();
        }

        /// <summary>
        /// Plain zlib FLATE compression of a raw binary payload.
        /// </summary>
        private static sbyte[] FlateRaw(sbyte[] data)
        {
            // The capacity is only a starting size, and the buffer grows as needed.
            ByteArrayOutputStream bout = new ByteArrayOutputStream(data.Length / 2 + 64);
            try
            {
                // Disposing the deflater finishes the compressed stream, so bout is read only
                // after the using block ends.
                using (DeflaterOutputStream dos = new DeflaterOutputStream(bout))
                {
                    dos.Write(data);
                }
            }
            catch (System.IO.IOException e)
            {
                // Compression I/O failures are rethrown as COSException carrying the original
                // cause.
                throw new COSException("Flate deflate failed", e);
            }
            return bout.ToByteArray();
        }

        private static string FormatVersion(float version)
        {
            // The version is written with one decimal, so 1.4f gives "1.4".
            return JString.Format("%.1f", version);
        }
    }
}
