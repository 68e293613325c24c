using RallaLix.Java.Lang;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace RallaLix
{
    /// <summary>
    /// Simple facade for converting HTML to PDF and for parsing and
    /// manipulating PDF documents.
    /// </summary>
    public static class Pdf
    {
        /// <summary>
        /// Converts an HTML document into PDF.
        /// </summary>
        /// <param name="pathOrUrl">A path to an HTML file or an URL.</param>
        /// <param name="pageSize">The page size. If not given, a default page size will be used.</param>
        /// <param name="margins">The page margins. If not given, default margins will be used.</param>
        /// <param name="spec">The PdfSpec, or null.</param>
        /// <returns>The resulting PDF file as a byte array</returns>
        public static byte[] HtmlToPdf(string pathOrUrl, PageSize pageSize = null, PageMargins margins = null, PdfSpec spec = null)
        {
            var template = CreatePd4ml(pageSize, margins);
            // A null encoding is passed, so the engine picks how the HTML is decoded.
            template.ReadHTML(pathOrUrl, (string)null);
            // Without a spec, the engine's default WritePDF settings apply.
            return spec != null ? template.WritePDF(spec) : template.WritePDF();
        }

        /// <summary>
        /// Converts an HTML document into PDF.
        /// </summary>
        /// <param name="html">The HTML document as a byte array.</param>
        /// <param name="baseUrl">base url of the HTML document.</param>
        /// <param name="pageSize">The page size. If not given, a default page size will be used.</param>
        /// <param name="margins">The page margins. If not given, default margins will be used.</param>
        /// <param name="spec">The PdfSpec, or null.</param>
        /// <returns>The resulting PDF file as a byte array</returns>
        public static byte[] HtmlToPdf(byte[] html, string baseUrl = null, PageSize pageSize = null, PageMargins margins = null, PdfSpec spec = null)
        {
            var template = CreatePd4ml(pageSize, margins);
            template.ReadHTML(html, baseUrl, (string)null);
            return spec != null ? template.WritePDF(spec) : template.WritePDF();
        }
        /// <summary>
        /// Creates a fresh converter per call; page size and margins are set only when given,
        /// otherwise engine defaults stay.
        /// </summary>
        static RallaLix.PD4ML CreatePd4ml(PageSize pageSize, PageMargins margins)
        {
            var template = new RallaLix.PD4ML();
            if (pageSize != null)
            {
                template.SetPageSize(pageSize);
            }
            if (margins != null)
            {
                template.SetPageMargins(margins);
            }
            return template;
        }

        /// <summary>
        /// Parses an existing PDF document.
        /// </summary>
        /// <param name="pdf">The PDF document as a byte array</param>
        /// <param name="password">Document password or null</param>
        public static RallaLix.PdfDocument Open(byte[] pdf, string password = null) => new PdfDocument(pdf, password);

        /// <summary>
        /// Parses an existing PDF document represented by the input stream.
        /// </summary>
        /// <param name="pdf">The PDF document as an input stream</param>
        /// <param name="password">Document password or null</param>
        public static RallaLix.PdfDocument Open(System.IO.Stream pdf, string password = null) => new PdfDocument(pdf, password);

        /// <summary>
        /// Parses an existing PDF document from a path or URL.
        /// </summary>
        /// <param name="pathOrUrl">A local file path or an URL.</param>
        /// <param name="password">Document password or null</param>
        public static RallaLix.PdfDocument Open(string pathOrUrl, string password = null)
        {
            if (System.Text.RegularExpressions.Regex.IsMatch(pathOrUrl, @"^[a-z]+://"))
            {
                return new PdfDocument(new System.Uri(pathOrUrl), password);
            }
            return new PdfDocument(System.IO.File.ReadAllBytes(pathOrUrl), password);
        }

        /// <summary>
        /// Serializes a PDF document as a byte array.
        /// <code>PdfDocument doc = Pdf.Open(...);   // existing document
        /// byte[] pdf = Pdf.Write(doc);             // modified pdf</code>
        /// </summary>
        /// <param name="document">PDF document</param>
        /// <param name="password">Document password or null</param>
        /// <param name="permissions">Document permissions or null</param>
        public static byte[] Write(RallaLix.PdfDocument document, string password = null, int? permissions = default)
        {
            // Rejects null here because document.native is read before the bridge call.
            System.ArgumentNullException.ThrowIfNull(document, "document");
            var outs = new Java.Io.ByteArrayOutputStream();
            var doc = (RallaLix.Engine.Pdf.PdfDocumentBase)document.native;
            global::A.A.bhb(() => {
                // Encryption is used only when a password is given; permissions without a password
                // are ignored.
                if (password != null)
                {
                    // Falls back to Constants.DefaultPermissions when permissions is null.
                    doc.Write(outs, password, permissions ?? Constants.DefaultPermissions);
                }
                else
                {
                    doc.Write(outs);
                }
            });
            // The engine buffer is reinterpreted as byte[] without a further copy.
            return (byte[])(object)outs.ToByteArray();
        }

        /// <summary>
        /// Saves the document into a file.
        /// </summary>
        /// <param name="document">PDF document</param>
        /// <param name="path">The target path</param>
        /// <param name="password">Document password or null</param>
        /// <param name="permissions">Document permissions or null</param>
        public static void Save(RallaLix.PdfDocument document, string path, string password = null, int? permissions = default)
        {
            // The PDF is fully built in memory before the file is written, so a failed write
            // leaves no partial file.
            System.IO.File.WriteAllBytes(path, Write(document, password, permissions));
        }

        /// <summary>
        /// Merges two PDF documents into one.
        /// </summary>
        /// <param name="first">The first document to be merged</param>
        /// <param name="second">The second document to be merged</param>
        /// <returns>The merged PDF as a byte[]</returns>
        public static byte[] Merge(byte[] first, byte[] second)
        {
            var result = new Java.Io.ByteArrayOutputStream();
            global::A.A.bhb(() => {
                // Both inputs are read from the caller's arrays without copying; the merged output
                // goes to the in-memory result stream.
                RallaLix.Engine.PdfDocument.MergePDFs(new Java.Io.ByteArrayInputStream((sbyte[])(object)first), new Java.Io.ByteArrayInputStream((sbyte[])(object)second), result);
            });
            return (byte[])(object)result.ToByteArray();
        }
    }
}
