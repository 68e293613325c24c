using RallaLix.Engine;
using RallaLix.Engine.Cache;
using RallaLix.Engine.Pdf;
using RallaLix.Engine.Pdf.Cos.Parser;
using RallaLix.Engine.Pdf.Encryption;
using RallaLix.Engine.Pdf.Merge;
using RallaLix.Engine.Pdf.Parser;
using RallaLix.Engine.Util;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Net;
using RallaLix.Java.Util;
namespace RallaLix.Engine
{
    /// <summary>
    /// Represents a PDF document.
    /// </summary>
    /// <remarks>
    /// It can be loaded from a byte array, an input stream or a URL, or produced by a writer.
    /// </remarks>
    public class PdfDocument : Pdf.PdfDocumentBase
    {
        /// <summary>Constructs a new PdfDocument from a byte array as source.</summary>
        /// <param name="bytes">a byte array that contains the PDF</param>
        /// <param name="password">the password necessary to access this PDF</param>
        public PdfDocument(sbyte[] bytes, string password) : base(bytes, password)
        {
        }

        /// <summary>Constructs a new PdfDocument from an InputStream.</summary>
        /// <param name="stream">the InputStream that provides the bytes</param>
        /// <param name="password">the password necessary to access this PDF</param>
        public PdfDocument(InputStream stream, string password) : base(stream, password)
        {
        }

        /// <summary>Constructs a new PdfDocument from a URL.</summary>
        /// <param name="url">the URL of the PDF</param>
        /// <param name="password">the password necessary to access this PDF</param>
        public PdfDocument(URL url, string password) : base(url, password)
        {
        }

        /// <summary>Creates a new PDF document based on Writer implementation.</summary>
        /// <param name="writer">the PdfDoc</param>
        public PdfDocument(PdfDoc writer)
        {
            // Renders the writer's output fully into memory, so the document holds only bytes and
            // needs no stream or URL when it is read.
            try
            {
                ByteArrayOutputStream bos = new ByteArrayOutputStream();
                writer.Write(bos);
                this.bytes = bos.ToByteArray();
            }
            catch (global::System.IO.IOException e)
            {
                throw new InvokeException(e);
            }
            catch (CryptographyException e)
            {
                throw new InvokeException(e);
            }
            // Set only after the bytes exist; an IOException or CryptographyException from the
            // writer is rethrown as InvokeException, leaving no half-built new document.
            newDocument = true;
        }

        /// <summary>
        /// An utility procedure for merging
        /// two PDF documents together, adding all pages
        /// of the second document AFTER all the existing
        /// pages of the first one.
        /// </summary>
        /// <param name="pdf1">InputStream of a document to be added to</param>
        /// <param name="pdf2">InputStream of a document to be added to the end of the first one</param>
        /// <param name="result">OutputStream to download/store the resultant PDF to</param>
        /// <exception cref="System.IO.IOException"/>
        public static void MergePDFs(InputStream pdf1, InputStream pdf2, OutputStream result)
        {
            // Both inputs are read to the end before merging, so neither stream is touched once
            // the merge starts.
            sbyte[] bytes1 = RallaLix.Engine.Util.Commons.GetBytesFromInputStream(pdf1);
            sbyte[] bytes2 = RallaLix.Engine.Util.Commons.GetBytesFromInputStream(pdf2);
            Pdf.Merge.PdfMerger merger = new Pdf.Merge.PdfMerger();
            try
            {
                // The first source added comes first in the output; swapping these two lines would
                // put the second document's pages in front.
                merger.AddSource(bytes1);
                merger.AddSource(bytes2);
                result.Write(merger.MergeToBytes());
            }
            catch (PdfMergeException e)
            {
                // A merge failure is surfaced as IOException so the method keeps the single
                // exception type it declares.
                throw new global::System.IO.IOException(JThrowable.MessageOf(e), e);
            }
            // Closed only after a successful write; when the merge throws, the result stream is
            // left open for the caller.
            result.Close();
        }

        /// <summary>
        /// Read a PDF from the resource provided on construction, generating logical structures from PDF data provided.
        /// </summary>
        /// <param name="objectCounter">the counter used to assign object ids to constructed objects</param>
        protected internal override void Read(int objectCounter)
        {
            // A stream source is consumed once and then dropped, so a later call falls through to
            // the bytes already held.
            if (this.stream != null)
            {
                bytes = RallaLix.Engine.Util.Commons.GetBytesFromInputStream(this.stream);
                stream.Close();
                this.stream = null;
            }
            else
            {
                if (this.url != null)
                {
                    // The URL fetch uses the relaxed error policy, so logging inside the cache
                    // does not raise; a failed fetch shows up as null bytes below.
                    FileCache cache = new FileCache(null, null, null, null, debug, Constants.ErrorPolicy.RELAXED);
                    bytes = cache.GetBytes(url.ToString(), false);
                }
            }
            if (bytes == null)
            {
                // Reached when no source gave bytes, for example a document built without bytes,
                // stream or URL.
                throw new InvokeException(Res.BytesOfPdfAreNullForUnknownReason);
            }
            try
            {
                // A null password is passed as an empty string.
                cosDoc = COSParser.Load(bytes, password == null ? string.Empty : password);
            }
            catch (COSParseException e)
            {
                throw new InvalidPdfFileFormatException(Res.ParsingOfCOSDocumentFailed, e);
            }
            //Now, the document should have been parsed correctly.
            //If there was encryption error, report it.
            if (cosDoc.IsEncrypted() && cosDoc.GetEncryptionError() != null)
            {
                // Parsing can succeed on an encrypted file whose decryption failed; that case is
                // reported here as a password error, not as a format error.
                throw new InvalidPasswordException(JThrowable.GetMessage(cosDoc.GetEncryptionError()));
            }
        }
    }
}
