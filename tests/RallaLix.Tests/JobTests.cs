using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Xunit;

namespace RallaLix.Tests
{
    /// <summary>
    /// Each job called through the public API the way a caller does. The string tables hold no data
    /// in this source, so most jobs stop there; those tests check exactly where.
    /// </summary>
    public class JobTests
    {
        static readonly byte[] Html = Encoding.UTF8.GetBytes("<p>Hi</p>");
        static readonly byte[] Xfdf = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
            + "<xfdf xmlns=\"http://ns.adobe.com/xfdf/\"><fields><field name=\"a\"><value>1</value></field></fields></xfdf>");

        /// <summary>One page PDF with a correct xref table.</summary>
        static byte[] MinimalPdf()
        {
            // Object numbers 1 to 3 follow array order: the catalog (1) points to the pages node
            // (2), which lists page 3.
            string[] objs = { "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 100] >>" };
            var sb = new StringBuilder("%PDF-1.4\n");
            // Entry 0 is the head of the free list with generation 65535, so the table has
            // objs.Length + 1 entries.
            var xref = new StringBuilder($"xref\n0 {objs.Length + 1}\n0000000000 65535 f \n");
            for (int i = 0; i < objs.Length; i++)
            {
                // Each offset is read before its object is appended, so it is that object's byte
                // position. It is padded to ten digits as xref entries require.
                xref.Append($"{sb.Length:D10} 00000 n \n");
                sb.Append($"{i + 1} 0 obj\n{objs[i]}\nendobj\n");
            }
            // startxref must hold the byte offset of the "xref" keyword.
            int start = sb.Length;
            sb.Append(xref).Append($"trailer\n<< /Size {objs.Length + 1} /Root 1 0 R >>\nstartxref\n{start}\n%%EOF\n");
            // ASCII encodes one byte per char, so StringBuilder lengths equal byte offsets.
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        static X509Certificate2 SelfSigned()
        {
            using RSA rsa = RSA.Create(2048);
            var req = new CertificateRequest("CN=Job Signer", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // The validity period runs from a day back to a day ahead, so the certificate is
            // current when the test runs.
            return req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        }

        /// <summary>
        /// The call fails through the public API with a JavaException whose innermost exception is a
        /// NullReferenceException thrown by a string table accessor, reached from <paramref name="from"/>.
        /// </summary>
        static void StopsAtStringTables(Action call, string from)
        {
            // The walk goes down to the innermost exception, whose top frame must belong to one of
            // the table types.
            Exception inner = Assert.Throws<JavaException>(call);
            while (inner.InnerException != null) inner = inner.InnerException;
            Assert.IsType<NullReferenceException>(inner);
            string table = new StackTrace(inner).GetFrame(0).GetMethod().DeclaringType.FullName;
            Assert.Contains(table, new[] { "baa.bgq", "ja.Messages" });
            // Appending "(" matches a frame of exactly that method, not one whose name merely
            // begins with it.
            Assert.Contains(from + "(", inner.StackTrace);
        }

        [Fact]
        public void HtmlJobsAndVersionStopInTheConverterStaticConstructor()
        {
            // A type name followed by ".cctor" is the frame name of its static constructor.
            const string cctor = "RallaLix.Engine.PD4ML..cctor";
            StopsAtStringTables(() => Pdf.HtmlToPdf(Html), cctor);
            StopsAtStringTables(() => new PD4ML().ReadEML(Html), cctor);
            StopsAtStringTables(() => _ = Runtime.Version, cctor);
        }

        [Fact]
        public void OpenEditAndSaveStopAtTheParserVersionCheck()
        {
            byte[] pdf = MinimalPdf();
            StopsAtStringTables(() => Pdf.Open(pdf).GetNumberOfPages(), "COSParser.ParseFileVersion");
            StopsAtStringTables(() => Pdf.Open(pdf).SetTitle("T"), "COSParser.ParseFileVersion");
            StopsAtStringTables(() => Pdf.Save(Pdf.Open(pdf), Path.Combine(Path.GetTempPath(), "jobs.pdf"), "pw"), "PdfDocumentBase.Write");
        }

        [Fact]
        public void MergeStopsAtTheTables()
        {
            StopsAtStringTables(() => new PdfMerger().AddSource(MinimalPdf()), "Merge.PdfMerger.Parse");
            StopsAtStringTables(() => Pdf.Merge(MinimalPdf(), MinimalPdf()), "RallaLix.Engine.Util.Commons..cctor");
        }

        [Fact]
        public void OptimizeStopsAtTheParserVersionCheck()
        {
            StopsAtStringTables(() => PdfOptimizer.Optimize(MinimalPdf(), new PdfOptimizerOptions().Linearize(true)), "PdfOptimizer.Optimize");
        }

        [Fact]
        public void SigningIdentityComesFromTheCertificateSigningStopsAtTheParser()
        {
            SigningIdentity identity = CertificateUtils.FromCertificate(SelfSigned());
            Assert.Equal("CN=Job Signer", identity.GetSigningCertificate().Subject);
            Assert.Single(identity.GetCertificateChain());
            var visible = new VisibleSignatureOptions().SetPage(1).SetRectangle(10, 20, 30, 40);
            SigningOptions options = new SigningOptions().SetReason("r").SetDigestAlgorithm(DigestAlgorithm.SHA512).SetVisibleSignatureOptions(visible);
            StopsAtStringTables(() => new PdfSigner().Sign(MinimalPdf(), identity, options), "IncrementalPdfSigner..ctor");
        }

        [Fact]
        public void LtvStopsAtTheParser()
        {
            var options = new LtvOptions().SetFetchCrl(false).SetFetchOcsp(false);
            StopsAtStringTables(() => LtvUpdater.AddLtv(MinimalPdf(), new byte[] { 0x30, 0 }, new[] { SelfSigned() }, options), "LtvUpdater.AddLtvToSignedPdf");
        }

        [Fact]
        public void XfdfReadWriteAndImportStopAtTheTables()
        {
            var doc = new XfdfDocument();
            doc.SetPdfHref("form.pdf");
            StopsAtStringTables(() => XfdfReader.Read(Xfdf), "XfdfReader.ParseXml");
            StopsAtStringTables(() => XfdfWriter.Write(doc), "Xfdf.XfdfWriter.Write");
            StopsAtStringTables(() => XfdfImporter.ImportInto(MinimalPdf(), Xfdf), "XfdfImporter.Options..ctor");
        }

        [Fact]
        public void PdfSpecLookupFindsTheSharedSpecs()
        {
            Assert.Same(PdfSpec.PDFA_2B, PdfSpec.GetInstance("PDFA2B"));
            Assert.Same(PdfSpec.PDF_1_5, PdfSpec.GetByLabel("1.5"));
            Assert.Equal("1.7", PdfSpec.PDF_1_7_3.GetPdfVersionLabel());
            Assert.Same(PdfSpec.PDFA_1B, Runtime.PdfSpecFor("pdfa1b"));
            Assert.Same(PdfSpec.FacturX, Runtime.PdfSpecFor("factur-x"));
            // The message for an unknown name lists the accepted names.
            Assert.Contains("pdfa1b, ", Assert.Throws<ArgumentException>(() => Runtime.PdfSpecFor("pdfa5")).Message);
        }

        [Fact]
        public void PageSizeInMillimetres()
        {
            Assert.Equal(210, PageSize.A4.MmWidth(), 0);
            Assert.Equal(297, PageSize.A4.MmHeight(), 0);
            Assert.Equal(176, PageSize.B5.MmWidth(), 1);
        }

        [Fact]
        public void PdfSpecCombineAgreesWithAreCompatibleInBothOrders()
        {
            PdfSpec pdf20 = PdfSpec.PDF_2_0;
            Assert.False(PdfSpec.AreCompatible(null, PdfSpec.PDFUA_2, PdfSpec.PDFA_2A));
            // PDF/UA-2 and PDF/A-2a are incompatible, and Combine must reject them in either
            // order, matching AreCompatible.
            Assert.ThrowsAny<Exception>(() => pdf20.Combine(PdfSpec.PDFA_2A).Combine(PdfSpec.PDFUA_2));
            Assert.ThrowsAny<Exception>(() => pdf20.Combine(PdfSpec.PDFUA_2).Combine(PdfSpec.PDFA_2A));
            Assert.True(PdfSpec.AreCompatible(pdf20, PdfSpec.PDFA_4, PdfSpec.PDFUA_2));
            // Compatible specs combine in either order and keep both conformance flags.
            Assert.True(pdf20.Combine(PdfSpec.PDFA_4).Combine(PdfSpec.PDFUA_2).IsPdfua2());
            Assert.True(pdf20.Combine(PdfSpec.PDFUA_2).Combine(PdfSpec.PDFA_4).IsPdfa4());
            Assert.False(PdfSpec.AreCompatible(PdfSpec.PDF_1_7, PdfSpec.PDFA_4, null));
            Assert.ThrowsAny<Exception>(() => PdfSpec.PDF_1_7.Combine(PdfSpec.PDFA_4));
            // The message names the 'b' level as the reason.
            Assert.Contains("'b' level", Assert.ThrowsAny<Exception>(() => PdfSpec.PDFA_1B.Combine(PdfSpec.PDFUA_1)).Message);
        }
    }
}
