/*
 * Checks the Java-style I/O and networking types: byte and data streams, buffering and pushback,
 * file access, line reading, URI resolution, text decoding and printing, plus the cookie manager
 * and encoding aliases. Inputs are UTF-8 bytes in memory, except in one test that writes a
 * temporary directory and removes it afterwards.
 */
using System;
using System.Text;
using RallaLix.Java.Io;
using Xunit;

namespace RallaLix.Tests
{
    public class RuntimeIoTests
    {
        /// <summary>
        /// UTF-8 here, so é takes two bytes and € three in the test text.
        /// </summary>
        private static sbyte[] Bytes(string s) => (sbyte[])(object)Encoding.UTF8.GetBytes(s);

        [Fact]
        public void DataStreamsRoundTripBigEndianValues()
        {
            var bos = new ByteArrayOutputStream();
            var dos = new DataOutputStream(bos);
            dos.WriteInt(-2);
            dos.WriteShort(0x1234);
            dos.WriteLong(0x0102030405060708L);
            dos.WriteDouble(1.5);
            // 4 bytes for the int, 2 for the short, 8 for the long and 8 for the double add up to
            // 22.
            Assert.Equal(22, dos.Size());
            sbyte[] data = bos.ToByteArray();
            // Big-endian: -2 as an int is FF FF FF FE, which reads as -1, -1, -1, -2 in signed
            // bytes, then 0x12 and 0x34.
            Assert.Equal(new sbyte[] { -1, -1, -1, -2, 0x12, 0x34 }, data[..6]);

            var dis = new DataInputStream(new ByteArrayInputStream(data));
            Assert.Equal(-2, dis.ReadInt());
            Assert.Equal(0x1234, dis.ReadUnsignedShort());
            Assert.Equal(0x0102030405060708L, dis.ReadLong());
            Assert.Equal(1.5, dis.ReadDouble());
            // Once all 22 bytes are consumed, Read returns -1.
            Assert.Equal(-1, dis.Read());
        }

        [Fact]
        public void BufferedInputStreamReplaysBytesAfterReset()
        {
            var bis = new BufferedInputStream(new ByteArrayInputStream(Bytes("abcdef")));
            Assert.Equal('a', bis.Read());
            // The mark is set after 'a' is read, so Reset returns to 'b'; 10 is the read limit
            // passed with the mark.
            bis.Mark(10);
            var buf = new sbyte[3];
            Assert.Equal(3, bis.Read(buf, 0, 3));
            bis.Reset();
            Assert.Equal("bcdef", Encoding.ASCII.GetString((byte[])(object)bis.ReadAllBytes()));
        }

        [Fact]
        public void PushbackInputStreamReadsUnreadBytesFirstInOrder()
        {
            var pis = new PushbackInputStream(new ByteArrayInputStream(Bytes("xyz")));
            // Unread bytes come before the rest of the stream, in the order given.
            pis.Unread(Bytes("ab"));
            var buf = new sbyte[5];
            Assert.Equal(5, pis.ReadNBytes(buf, 0, 5));
            Assert.Equal("abxyz", Encoding.ASCII.GetString((byte[])(object)buf));
        }

        [Fact]
        public void FileStreamsRoundTripThroughATempFile()
        {
            // A GUID in N form gives a directory name unique to this run.
            var dir = new File(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "r2-" + Guid.NewGuid().ToString("N")));
            Assert.True(dir.Mkdirs());
            var file = new File(dir, "data.bin");
            using (var fos = new FileOutputStream(file))
                fos.Write(Bytes("hello"));
            // true opens in append mode, so the second write follows the first: 5 plus 6 bytes
            // gives 11.
            using (var fos = new FileOutputStream(file, true))
                fos.Write(Bytes(" world"));

            Assert.True(file.Exists());
            Assert.Equal(11L, file.Length());
            Assert.Equal("data.bin", file.GetName());
            Assert.Equal(dir.GetPath(), file.GetParentFile().GetPath());
            Assert.Equal(new[] { "data.bin" }, dir.List());
            using (var fis = new FileInputStream(file))
                Assert.Equal("hello world", Encoding.ASCII.GetString((byte[])(object)fis.ReadAllBytes()));

            // The file is deleted first so the directory is empty for its own Delete.
            Assert.True(file.Delete());
            Assert.False(file.Exists());
            Assert.True(dir.Delete());
        }

        [Fact]
        public void BufferedReaderSplitsLinesAtLfCrAndCrLf()
        {
            // CRLF, CR and LF each end one line; the two LFs after three give an empty line, and
            // end of input gives null.
            var reader = new BufferedReader(new InputStreamReader(new ByteArrayInputStream(Bytes("one\r\ntwo\rthree\n\nfour"))));
            Assert.Equal("one", reader.ReadLine());
            Assert.Equal("two", reader.ReadLine());
            Assert.Equal("three", reader.ReadLine());
            Assert.Equal("", reader.ReadLine());
            Assert.Equal("four", reader.ReadLine());
            Assert.Null(reader.ReadLine());
        }

        [Fact]
        public void DataInputStreamReadLineTakesCrLfAsOneLineEnd()
        {
            var dis = new DataInputStream(new ByteArrayInputStream(Bytes("a\r\nb\r\nc\rd")));
            Assert.Equal("a", dis.ReadLine());
            Assert.Equal("b", dis.ReadLine());
            // Reading 'c' directly leaves CR next, so the following ReadLine returns an empty line
            // before "d".
            Assert.Equal('c', dis.Read());
            Assert.Equal("", dis.ReadLine());
            Assert.Equal("d", dis.ReadLine());
            Assert.Null(dis.ReadLine());
        }

        [Fact]
        public void UriResolvesEncodedSpacesAndCutsFragmentsWithColons()
        {
            var @base = new RallaLix.Java.Net.URI("http://host/dir/page.html");
            // Resolution keeps %20 encoded instead of turning it into a space.
            Assert.Equal("http://host/dir/b%20c.png", @base.Resolve("b%20c.png").ToString());
            Assert.Equal("http://host/a%20b.png", new RallaLix.Java.Net.URI("http://host/x/../a%20b.png").Normalize().ToString());
            // The colon in the fragment is not taken as a scheme separator; the fragment is cut,
            // leaving "page.html".
            Assert.Equal("page.html", new RallaLix.Java.Net.URI("page.html#note:1").GetSchemeSpecificPart());
        }

        [Fact]
        public void InputStreamReaderDecodesUtf8AcrossReads()
        {
            var reader = new InputStreamReader(new ByteArrayInputStream(Bytes("h\u00e9\u20ac")));
            var buf = new char[8];
            // Six bytes decode to three chars in one read; the next read returns -1 at end of
            // stream.
            int n = reader.Read(buf, 0, buf.Length);
            Assert.Equal("h\u00e9\u20ac", new string(buf, 0, n));
            Assert.Equal(-1, reader.Read(buf, 0, buf.Length));
        }

        [Fact]
        public void PrintStreamWritesJavaTextFormsAsUtf8()
        {
            var bos = new ByteArrayOutputStream();
            var ps = new PrintStream(bos);
            ps.Print(1.0f);
            ps.Print((object)null);
            ps.Print("\u00e9");
            ps.Flush();
            // The float prints in Java form as "1.0", null as "null", and é as its two UTF-8
            // bytes.
            Assert.Equal("1.0null\u00e9", Encoding.UTF8.GetString((byte[])(object)bos.ToByteArray()));
        }

        [Fact]
        public void PrintWriterWritesToItsWriter()
        {
            var sw = new StringWriter();
            var pw = new PrintWriter(sw);
            pw.Print("a");
            pw.Print(2.5);
            pw.Println();
            // Println ends the line with Environment.NewLine.
            Assert.Equal("a2.5" + Environment.NewLine, sw.ToString());
        }

        private sealed class CookieConnection : RallaLix.Java.Net.URLConnection
        {
            private readonly string setCookie;
            public CookieConnection(string url, string setCookie) : base(new RallaLix.Java.Net.URL(url)) { this.setCookie = setCookie; }
            public override void Connect() { }
            /// <summary>
            /// Only header index 1 carries Set-Cookie, and only when a cookie value was given.
            /// </summary>
            public override string GetHeaderFieldKey(int n) => n == 1 && setCookie != null ? "Set-Cookie" : null;
            public override string GetHeaderField(int n) => n == 1 ? setCookie : null;
            /// <summary>
            /// Reads back the Cookie request property that SetCookies wrote, or null when none was
            /// set.
            /// </summary>
            public string SentCookie => requestProperties.TryGetValue("Cookie", out var v) ? v : null;
        }

        [Fact]
        public void CookiesStayWithTheirSiteUnderTwoLabelSuffixesAndNumericHosts()
        {
            var cm = new RallaLix.Engine.Cache.CookieManager();
            cm.StoreCookies(new CookieConnection("http://a.co.uk/", "id=a"));
            cm.StoreCookies(new CookieConnection("http://10.0.0.1/", "id=ip"));
            foreach (var other in new[] { "http://b.co.uk/", "http://11.0.0.1/" })
            {
                var conn = new CookieConnection(other, null);
                cm.SetCookies(conn);
                Assert.Null(conn.SentCookie);
            }
            var same = new CookieConnection("http://a.co.uk/x", null);
            cm.SetCookies(same);
            // A different path on the same host gets the stored cookie back.
            Assert.Equal("id=a", same.SentCookie);
        }

        [Fact]
        public void EncodingAliasesResolveWhateverTheirCase()
        {
            Assert.Equal("ISO-8859-1", RallaLix.Engine.Cache.Util.Encodings.GetEncodingName("latin1"));
            Assert.Equal("UTF-16", RallaLix.Engine.Cache.Util.Encodings.GetEncodingName("Unicode"));
            // Aliases compare equal whatever their case.
            Assert.True(RallaLix.Engine.Cache.Util.Encodings.CharsetsEqual("Windows-1252", "cp1252"));
            // An unknown name comes back unchanged.
            Assert.Equal("unknown-x", RallaLix.Engine.Cache.Util.Encodings.GetEncodingName("unknown-x"));
        }

        [Fact]
        public void StreamAdaptersCarryBytesBothWays()
        {
            var bos = new ByteArrayOutputStream();
            using (var s = new ByteArrayInputStream(Bytes("stream")).AsStream())
                s.CopyTo(bos.AsStream());
            Assert.Equal("stream", Encoding.ASCII.GetString((byte[])(object)bos.ToByteArray()));
        }
    }
}
