/*
 * Exercises the PDF engine from its object model up: names, dictionaries, numbers and streams at
 * the COS level, filters and lexer tokens in the parser, and document-level helpers such as
 * unreachable-object sweeping, page scoping, XFDF flag parsing and predictor decoding. Tests build
 * their inputs in memory as Latin-1 bytes and assert what comes back. Some tests reach private
 * members by reflection or set fields directly before calling the method under test.
 */
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using RallaLix.Engine.Pdf;
using RallaLix.Engine.Pdf.Cos;
using RallaLix.Engine.Pdf.Cos.Filter;
using RallaLix.Engine.Pdf.Merge.Internal;
using RallaLix.Engine.Pdf.Parser;
using RallaLix.Engine.Pdf.Parser.Obj;
using RallaLix.Engine.Pdf.Parser.Stream;
using RallaLix.Engine.Pdf.Xfdf.Internal;
using Xunit;

namespace RallaLix.Tests
{
    public class PdfEngineTests
    {
        /// <summary>
        /// Latin-1 maps each byte 0 to 255 to the char with the same code, so strings round-trip
        /// byte for byte; the cast through object lets the CLR hand the byte[] over as sbyte[]
        /// without a copy.
        /// </summary>
        private static sbyte[] Bytes(string s) => (sbyte[])(object)Encoding.Latin1.GetBytes(s);

        /// <summary>
        /// Inverse of Bytes: reinterprets the sbyte[] as byte[] and decodes it as Latin-1, so every
        /// byte value comes back as one char.
        /// </summary>
        private static string Text(sbyte[] b) => Encoding.Latin1.GetString((byte[])(object)b);

        [Fact]
        public void NamesAreSharedAndKeyDictionariesByText()
        {
            // Names are interned: looking up "Type" yields the very instance held in COSName.TYPE.
            Assert.Same(COSName.TYPE, COSName.GetPDFName("Type"));
            COSDictionary dict = new COSDictionary();
            // SetInt with the string key and GetInt with COSName.COUNT meet on one entry; -1 is
            // only the default for an absent key.
            dict.SetInt("Count", 3);
            Assert.Equal(3, dict.GetInt(COSName.COUNT, -1));
            // Storing null removes the key instead of keeping a null entry.
            dict.SetItem(COSName.COUNT, null);
            Assert.False(dict.ContainsKey("Count"));
        }

        [Fact]
        public void DictionaryObjectResolvesReferencesAndTreatsNullAsMissing()
        {
            COSDocument doc = new COSDocument();
            COSObject pages = doc.CreateNewIndirectObject(new COSDictionary());
            COSDictionary catalog = new COSDictionary();
            catalog.SetItem(COSName.PAGES, pages);
            // An explicit COSNull differs from a missing key: GetDictionaryObject reports it as
            // null, while GetItem still returns the stored COSNull.
            catalog.SetItem(COSName.OUTLINES, COSNull.NULL);
            // GetDictionary follows the indirect COSObject to the dictionary it wraps.
            Assert.Same(pages.GetObject(), catalog.GetDictionary(COSName.PAGES));
            Assert.Null(catalog.GetDictionaryObject(COSName.OUTLINES));
            Assert.NotNull(catalog.GetItem(COSName.OUTLINES));
        }

        [Fact]
        public void EqualDictionariesHashAlikeWhateverTheEntryOrder()
        {
            COSDictionary a = new COSDictionary();
            a.SetName(COSName.TYPE, "Page");
            a.SetFloat("UserUnit", 2.5f);
            COSDictionary b = new COSDictionary();
            b.SetFloat("UserUnit", 2.5f);
            b.SetName(COSName.TYPE, "Page");
            // Entries are set in opposite orders, so equality and hash must not depend on
            // insertion order.
            Assert.Equal(a, b);
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            // Equality also compares the number type: integer 1 and real 1.0 are not equal.
            Assert.NotEqual<object>(COSInteger.Get(1), new COSFloat(1f));
        }

        [Fact]
        public void NumbersParseAsIntegersOrReals()
        {
            // Text without a decimal point gives a COSInteger; "-.5" shows a real may start with a
            // sign and no leading digit, and trailing junk as in "1x" throws COSException.
            Assert.Equal(COSInteger.Get(-12), COSNumber.Get("-12"));
            Assert.Equal(-0.5f, COSNumber.Get("-.5").FloatValue());
            Assert.Throws<COSException>(() => COSNumber.Get("1x"));
        }

        [Fact]
        public void StreamDecodesFlateData()
        {
            byte[] plain = Encoding.ASCII.GetBytes("BT /F1 12 Tf (Hello) Tj ET");
            MemoryStream deflated = new MemoryStream();
            // The third argument leaves the MemoryStream open after the ZLibStream is disposed,
            // and disposing writes out the zlib header, deflate data and checksum the Flate filter
            // reads.
            using (ZLibStream z = new ZLibStream(deflated, CompressionLevel.Optimal, true))
            {
                z.Write(plain, 0, plain.Length);
            }
            COSStream stream = new COSStream();
            // The /Filter name selects the decoder that GetDecodedBytes applies to the raw data
            // set next.
            stream.SetItem(COSName.FILTER, COSName.FLATE_DECODE);
            stream.SetRawData((sbyte[])(object)deflated.ToArray());
            Assert.Equal("BT /F1 12 Tf (Hello) Tj ET", Text(stream.GetDecodedBytes()));
        }

        [Fact]
        public void Ascii85FilterDecodesItsExample()
        {
            // Decode takes the encoded bytes plus two dictionaries, here empty; "~>" marks the end
            // of the ASCII85 data.
            sbyte[] decoded = new ASCII85DecodeFilter().Decode(Bytes("87cURD]i,\"Ebo80~>"), new COSDictionary(), new COSDictionary());
            Assert.Equal("Hello World!", Text(decoded));
        }

        [Fact]
        public void SweeperDropsOnlyUnreachableObjects()
        {
            COSDocument doc = new COSDocument();
            COSDictionary catalog = new COSDictionary();
            // Reachability starts at the trailer's /Root: the catalog and the pages dictionary it
            // references are kept, and the orphan nothing refers to is removed, leaving 2 of 3
            // objects.
            doc.GetTrailer().SetItem(COSName.ROOT, doc.CreateNewIndirectObject(catalog));
            catalog.SetItem(COSName.PAGES, doc.CreateNewIndirectObject(new COSDictionary()));
            COSObject orphan = doc.CreateNewIndirectObject(new COSDictionary());
            UnreachableObjectSweeper.Sweep(doc);
            Assert.Equal(2, doc.Size());
            Assert.False(doc.HasObject(orphan.GetIndirectKey()));
        }

        [Fact]
        public void LexerReadsDictionaryTokens()
        {
            // Input covers a #xx escape in a name (#70 is 'p', giving Type), a negative integer, a
            // real, an escaped parenthesis in a literal string, a hex string with an odd digit
            // count, and a % comment running to the line end.
            Lexer lexer = new Lexer(new RallaLix.Engine.Pdf.Parser.Stream.Stream(Bytes("<</Ty#70e/Page/N -3 /R 1.5/S(a\\)b)/H<414>>> % c\nendobj")));
            Assert.Same(Cmd.Get("<<"), lexer.GetObj());
            Assert.Equal(new Name(Bytes("Type")), lexer.GetObj());
            Assert.Equal(new Name(Bytes("Page")), lexer.GetObj());
            // Each unchecked call consumes the next key name, /N, /R, /S and /H in turn.
            lexer.GetObj();
            Assert.Equal(-3, ((Int)lexer.GetObj()).value);
            lexer.GetObj();
            Assert.Equal(1.5, ((Real)lexer.GetObj()).value);
            lexer.GetObj();
            Assert.Equal("a)b", Text(((Str)lexer.GetObj()).GetBytes()));
            lexer.GetObj();
            // Hex string <414> has an odd digit count, so the last digit is padded with 0 and the
            // pairs 41 and 40 give "A@".
            Assert.Equal("A@", Text(((Str)lexer.GetObj()).GetBytes()));
            Assert.Same(Cmd.Get(">>"), lexer.GetObj());
            Assert.Same(Cmd.Get("endobj"), lexer.GetObj());
            // After the last token the lexer returns the shared EOF.OBJ rather than throwing.
            Assert.Same(EOF.OBJ, lexer.GetObj());
        }

        [Fact]
        public void LexerReadsLineEndsInLiteralStringsAsOneLineFeed()
        {
            // CR LF, a lone CR and a lone LF inside a literal string each come out as a single LF.
            Lexer lexer = new Lexer(new RallaLix.Engine.Pdf.Parser.Stream.Stream(Bytes("(a\r\nb\rc\nd)")));
            Assert.Equal("a\nb\nc\nd", Text(((Str)lexer.GetObj()).GetBytes()));
        }

        [Fact]
        public void XfdfImportParsesFlagsAndSetsTheShownCheckboxState()
        {
            // Flag words combine by bit: hidden is 2 and print is 4, giving 6; 68 (64 plus 4) must
            // survive conversion to a string and back.
            Assert.Equal(6, FlagsUtil.ParseFlags("hidden,print"));
            Assert.Equal(1, FlagsUtil.ParseFlags("invisible"));
            Assert.Equal(68, FlagsUtil.ParseFlags(FlagsUtil.ToFlagsString(68)));
            COSDictionary states = new COSDictionary();
            states.SetItem("Yes", new COSDictionary());
            states.SetItem("Off", new COSDictionary());
            COSDictionary widget = new COSDictionary();
            widget.SetName(COSName.TYPE, "Annot");
            widget.SetName(COSName.SUBTYPE, "Widget");
            widget.SetItem(COSName.AP, new COSDictionary());
            widget.GetDictionary(COSName.AP).SetItem(COSName.N, states);
            widget.SetName(COSName.AS, "Off");
            COSDictionary box = new COSDictionary();
            box.SetItem(COSName.KIDS, new COSArray());
            box.GetArray(COSName.KIDS).Add(widget);
            // UpdateButtonState is private and static, so it is invoked by reflection with the
            // field dictionary and the new value; it must find the widget under /Kids and set its
            // /AS to the matching /AP /N state.
            typeof(FieldMapper).GetMethod("UpdateButtonState", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { box, "Yes" });
            Assert.Equal("Yes", widget.GetNameAsString(COSName.AS));
        }

        [Fact]
        public void ComputeScopeKeywordsSelectAllOddAndLastPages()
        {
            Assert.Equal(new[] { true, true, true, true, true }, PdfDocumentBase.ComputeScope("all", 5));
            Assert.Equal(new[] { false, false, false, false, true }, PdfDocumentBase.ComputeScope("last", 5));
            // Combining keywords narrows the set: "all,odd" keeps only pages 1, 3 and 5, index 0
            // being page 1; zero pages give an empty array.
            Assert.Equal(new[] { true, false, true, false, true }, PdfDocumentBase.ComputeScope("all,odd", 5));
            Assert.Empty(PdfDocumentBase.ComputeScope("last", 0));
        }

        [Fact]
        public void PageContentOfPageOneIsTheFirstPage()
        {
            COSDocument cos = new COSDocument();
            COSDictionary catalog = new COSDictionary();
            cos.GetTrailer().SetItem(COSName.ROOT, catalog);
            COSDictionary pages = new COSDictionary();
            catalog.SetItem(COSName.PAGES, pages);
            COSDictionary page = new COSDictionary();
            page.SetItem(COSName.CONTENTS, new COSArray());
            pages.SetItem(COSName.KIDS, new COSArray());
            pages.GetArray(COSName.KIDS).Add(page);
            // The parser reads the hidden string tables, so the parsed document is set directly.
            var doc = new RallaLix.Engine.PdfDocument(new sbyte[50], null);
            doc.cosDoc = cos;
            // Pages are numbered from 1, and a page whose /Contents array is empty yields an empty
            // string.
            Assert.Equal("", doc.GetPageContent(1));
        }

        [Fact]
        public void CombinedSpecGivesItsPdfuaVersion()
        {
            // Combining a PDF 2.0 spec with PDF/UA-2 keeps the UA part, so the version read back
            // is 2.
            Assert.Equal(2, PdfSpec.PDF_2_0.Combine(PdfSpec.PDFUA_2).GetPdfuaVersion());
        }

        [Fact]
        public void ParserStreamsReadOnlyTheirViewAndKeepDecodedData()
        {
            // The view starts at offset 2 and is 4 bytes long; asking for 10 bytes returns just
            // those 4, "abcd", never the surrounding x and y bytes.
            Assert.Equal("abcd", Text(new RallaLix.Engine.Pdf.Parser.Stream.Stream(Bytes("xxabcdyy"), 2, 4, null).GetBytes(10)));
            MemoryStream deflated = new MemoryStream();
            using (ZLibStream z = new ZLibStream(deflated, CompressionLevel.Optimal, true))
            {
                z.Write(Encoding.ASCII.GetBytes("Hello"), 0, 5);
            }
            FlateStream flate = new FlateStream(new RallaLix.Engine.Pdf.Parser.Stream.Stream((sbyte[])(object)deflated.ToArray()));
            // Decode is called twice; the second call must still return the full text, showing the
            // decoded data is kept.
            flate.Decode();
            Assert.Equal("Hello", Text(flate.Decode()));
            ASCII85Stream a85 = new ASCII85Stream(new RallaLix.Engine.Pdf.Parser.Stream.Stream(Bytes("87cURD]i,\"Ebo80~>")));
            a85.Decode();
            Assert.Equal("Hello World!", Text(a85.Decode()));
        }

        [Fact]
        public void PredictorStreamKeepsUnpredictedBytesAndUndoesTiffPrediction()
        {
            // The constructor reads the hidden string tables, so the fields it would set are set directly.
            foreach (var (predictor, input) in new (int, string)[] { (1, "abcd"), (2, "a\u0001\u0001\u0001") })
            {
                // GetUninitializedObject creates the instance without running any constructor, so
                // each field stays at its default until set below.
                PredictorStream predicted = (PredictorStream)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(PredictorStream));
                // One color, 8 bits per component and 4 columns make each row exactly 4 bytes, the
                // length of each input.
                foreach (var (field, value) in new (string, int)[] { ("predictor", predictor), ("colors", 1), ("bitsPerComponent", 8), ("columns", 4) })
                {
                    typeof(PredictorStream).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(predicted, value);
                }
                // parent is declared on the base Stream class, so it is looked up there; it holds
                // the bytes Decompress reads.
                typeof(RallaLix.Engine.Pdf.Parser.Stream.Stream).GetField("parent", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(predicted, new RallaLix.Engine.Pdf.Parser.Stream.Stream(Bytes(input)));
                // Predictor 1 passes bytes through unchanged; predictor 2 adds each byte to the
                // one before it in the row, so 'a' followed by three 1s rebuilds b, c and d.
                Assert.Equal("abcd", Text(predicted.Decompress()));
            }
        }

    }
}
