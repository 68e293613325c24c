using System;
using RallaLix.Helpers;
using RallaLix.Java.Lang;
using RallaLix.Java.Io;
using RallaLix.Engine.Pdf.Cos;
using RallaLix.Engine.Pdf.Cos.Parser;
using RallaLix.Engine.Pdf.Cos.Security;
using RallaLix.Engine.Pdf.Cos.Util;
using RallaLix.Engine.Pdf.Cos.Writer;
using RallaLix.Engine.Pdf.Optimizer.Internal;

namespace RallaLix.Engine.Pdf.Optimizer
{
    /// <summary>
    /// Efficiency optimization for existing PDFs.
    ///
    /// It parses an existing document with the COS parser, copies every
    /// indirect object reachable from the trailer into a fresh document, and
    /// writes it, optionally as a linearized (optimized) file. Nothing is
    /// interpreted at higher levels, so page appearance and annotations pass
    /// through unchanged.
    ///
    /// Encrypted inputs are decrypted with the empty user password, so a
    /// document protected that way optimizes to a plain document.
    /// </summary>
    public sealed class PdfOptimizer
    {
        private PdfOptimizer()
        {
        }

        /// <summary>
        /// Optimizes a PDF held in memory.
        /// </summary>
        /// <param name="pdfBytes">The input PDF</param>
        /// <returns>the optimization result</returns>
        /// <exception cref="PdfOptimizeException">if the input cannot be parsed or the output
        /// cannot be written</exception>
        public static PdfOptimizeResult Optimize(sbyte[] pdfBytes)
        {
            return Optimize(pdfBytes, new Options());
        }

        /// <summary>
        /// Optimizes a PDF held in memory.
        /// </summary>
        /// <param name="pdfBytes">The input PDF</param>
        /// <param name="options">the optimization
        ///            options</param>
        /// <returns>the optimization result</returns>
        /// <exception cref="PdfOptimizeException">if the input cannot be parsed, encryption is
        /// requested together with linearization, or the output cannot be written</exception>
        public static PdfOptimizeResult Optimize(sbyte[] pdfBytes, Options options)
        {
            // Encryption and linearization are mutually exclusive, and the check runs before any
            // parsing, so a bad combination fails fast even for input that would not parse.
            if (options.linearize && options.encryption != null)
            {
                throw new PdfOptimizeException(PdfOptimizerMessages.LINEARIZE_WITH_ENCRYPTION);
            }
            // Null and zero-length input are rejected here rather than handed to the parser, so
            // the caller gets the specific empty-input message instead of a parse error.
            if (pdfBytes == null || pdfBytes.Length == 0)
            {
                throw new PdfOptimizeException(PdfOptimizerMessages.EMPTY_INPUT);
            }

            COSDocument source;
            try
            {
                source = COSParser.Load(pdfBytes, options.password);
            }
            catch (COSParseException e)
            {
                // A parse failure is reported as a damaged PDF only when a "%PDF-" header appears
                // near the start; otherwise the input is reported as not being a PDF at all.
                throw new PdfOptimizeException(
                    LooksLikePdf(pdfBytes) ? PdfOptimizerMessages.PARSE_FAILED : PdfOptimizerMessages.NOT_A_PDF, e);
            }
            // The document can load yet fail to decrypt, for example with a wrong password. That
            // case must stop here, because copying undecrypted objects would produce unreadable
            // output.
            if (source.IsEncrypted() && source.GetEncryptionError() != null)
            {
                throw new PdfOptimizeException(PdfOptimizerMessages.DECRYPT_FAILED +
                    JThrowable.GetMessage(source.GetEncryptionError()));
            }

            COSDictionary trailer = source.GetTrailer();
            COSBase root = trailer.GetItem(COSName.ROOT);
            // Without a Root entry there is nothing reachable to copy, so the output would be an
            // empty document.
            if (root == null)
            {
                throw new PdfOptimizeException(LooksLikePdf(pdfBytes) ? PdfOptimizerMessages.NO_ROOT : PdfOptimizerMessages.NOT_A_PDF);
            }

            // Only objects reachable from Root, Info and ID are imported into this fresh document,
            // which is how unused objects of the input are dropped.
            COSDocument target = new COSDocument();
            target.SetVersion(source.GetVersion());
            // One importer for all three trailer values keeps object identity:
            // a Root that is also the Info dictionary is copied once.
            COSObjectImporter importer = new COSObjectImporter(target);
            target.GetTrailer().SetItem(COSName.ROOT, importer.ImportValue(source, root));
            COSBase info = trailer.GetItem(COSName.INFO);
            if (info != null)
            {
                target.GetTrailer().SetItem(COSName.INFO, importer.ImportValue(source, info));
            }
            // ID is looked up through its dictionary object, so an indirect reference is resolved
            // first; anything that is not an array is left out of the output trailer.
            COSBase id = trailer.GetDictionaryObject(COSName.ID);
            if (id is COSArray)
            {
                target.GetTrailer().SetItem(COSName.ID, importer.ImportValue(source, id));
            }

            int duplicateCount = 0;
            if (options.deduplicateContent)
            {
                // Deduplication rewrites references inside the target in place. The source is
                // untouched, so its object count stays valid for the result.
                duplicateCount = ContentDeduplicator.Deduplicate(target);
                if (duplicateCount > 0)
                {
                    // Vacuum the redirected duplicates away: only objects
                    // reachable from the trailer survive the re-import.
                    COSDocument vacuumed = new COSDocument();
                    vacuumed.SetVersion(target.GetVersion());
                    COSObjectImporter vacuum = new COSObjectImporter(vacuumed);
                    vacuumed.GetTrailer().SetItem(COSName.ROOT,
                        vacuum.ImportValue(target, target.GetTrailer().GetItem(COSName.ROOT)));
                    COSBase vacuumedInfo = target.GetTrailer().GetItem(COSName.INFO);
                    if (vacuumedInfo != null)
                    {
                        vacuumed.GetTrailer().SetItem(COSName.INFO, vacuum.ImportValue(target, vacuumedInfo));
                    }
                    COSBase vacuumedId = target.GetTrailer().GetItem(COSName.ID);
                    if (vacuumedId != null)
                    {
                        vacuumed.GetTrailer().SetItem(COSName.ID, vacuum.ImportValue(target, vacuumedId));
                    }
                    // From here on the vacuumed document replaces the target, so encryption, the
                    // object count and writing all see the smaller document.
                    target = vacuumed;
                }
            }

            if (options.encryption != null)
            {
                try
                {
                    // Encryption is applied to the finished object graph, after deduplication, so
                    // the identical plain objects that were hashed and merged are the ones that
                    // get encrypted.
                    PdfEncryptor.Encrypt(target, options.encryption);
                }
                catch (COSSecurityException e)
                {
                    throw new PdfOptimizeException(PdfOptimizerMessages.ENCRYPT_SETUP_FAILED, e);
                }
            }

            // The count is taken before writing, so it covers the document's objects and not
            // anything the writer adds.
            int outputObjectCount = target.Size();
            sbyte[] optimized;
            try
            {
                optimized = options.linearize ? Linearizer.Write(target) : COSDocumentWriter.Write(target);
            }
            catch (COSException e)
            {
                throw new PdfOptimizeException(PdfOptimizerMessages.WRITE_FAILED, e);
            }
            // The input count comes from the parsed source. With the default options the output
            // count is never higher, but the result type does not enforce this.
            return new PdfOptimizeResult(optimized, pdfBytes.Length, optimized.Length, source.Size(),
                outputObjectCount, duplicateCount);
        }

        private static bool LooksLikePdf(sbyte[] b)
        {
            // Only the first 1024 bytes are searched, and the last start index leaves room for the
            // 5-byte marker. For a 3-byte input the limit is -2 and the loop never runs.
            int limit = Math.Min(b.Length, 1024) - 5;
            for (int i = 0; i <= limit; i++)
            {
                if (b[i] == '%' && b[i + 1] == 'P' && b[i + 2] == 'D' && b[i + 3] == 'F' && b[i + 4] == '-')
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Optimizes a PDF file.
        /// </summary>
        /// <param name="pdfFile">The input PDF</param>
        /// <returns>the optimization result</returns>
        /// <exception cref="PdfOptimizeException">if the file cannot be read or the input cannot be parsed</exception>
        public static PdfOptimizeResult Optimize(File pdfFile)
        {
            return Optimize(pdfFile, new Options());
        }

        /// <summary>
        /// Optimizes a PDF file.
        /// </summary>
        /// <param name="pdfFile">The input PDF</param>
        /// <param name="options">the optimization
        ///            options</param>
        /// <returns>the optimization result</returns>
        /// <exception cref="PdfOptimizeException">if the file cannot be read, the input cannot be parsed, encryption is
        /// requested together with linearization, or the output cannot be written</exception>
        public static PdfOptimizeResult Optimize(File pdfFile, Options options)
        {
            try
            {
                // The using block closes the file even when optimization throws. Parse and write
                // failures come out as PdfOptimizeException and are not wrapped as read errors.
                using (InputStream @is = new FileInputStream(pdfFile))
                {
                    return Optimize(ReadAll(@is), options);
                }
            }
            catch (System.IO.IOException e)
            {
                // Only I/O failures while opening or reading the file get the read-failure
                // message, with the file path appended.
                throw new PdfOptimizeException(PdfOptimizerMessages.READ_FAILED + pdfFile, e);
            }
        }

        /// <summary>
        /// Optimizes a PDF read from a stream, using the default
        /// <see cref="Options"/>. The stream is read fully; it is the
        /// caller's responsibility to close it.
        /// </summary>
        /// <param name="in">The PDF stream</param>
        /// <returns>the optimization result</returns>
        /// <exception cref="PdfOptimizeException">if the stream cannot be read or the input cannot be parsed</exception>
        public static PdfOptimizeResult Optimize(InputStream @in)
        {
            return Optimize(ReadAll(@in), new Options());
        }

        /// <summary>
        /// Optimizes a PDF read from a stream. The stream is read fully; it
        /// is the caller's responsibility to close it.
        /// </summary>
        /// <param name="in">The PDF stream</param>
        /// <param name="options">the optimization
        ///            options</param>
        /// <returns>the optimization result</returns>
        /// <exception cref="PdfOptimizeException">if the stream cannot be read, the input cannot be parsed, encryption is
        /// requested together with linearization, or the output cannot be written</exception>
        public static PdfOptimizeResult Optimize(InputStream @in, Options options)
        {
            return Optimize(ReadAll(@in), options);
        }

        /// <summary>
        /// Optimizes a PDF and writes the optimized file. The output stream is
        /// not closed.
        /// </summary>
        /// <param name="pdfBytes">The input PDF</param>
        /// <param name="options">the optimization
        ///            options</param>
        /// <param name="out">The output stream</param>
        /// <returns>the optimization result</returns>
        /// <exception cref="PdfOptimizeException">if the input cannot be parsed, encryption is
        /// requested together with linearization, or the output cannot be written</exception>
        public static PdfOptimizeResult Optimize(sbyte[] pdfBytes, Options options, OutputStream @out)
        {
            PdfOptimizeResult result = Optimize(pdfBytes, options);
            try
            {
                // The whole result is built before anything is written, so a failed optimization
                // never leaves partial output in the stream.
                @out.Write(result.GetOptimizedPdf());
            }
            catch (System.IO.IOException e)
            {
                throw new PdfOptimizeException(PdfOptimizerMessages.WRITE_FAILED, e);
            }
            return result;
        }

        /// <summary>
        /// Optimizes a PDF file and writes the optimized file.
        /// </summary>
        /// <param name="inputFile">The input PDF</param>
        /// <param name="options">the optimization
        ///            options</param>
        /// <param name="outputFile">The destination file</param>
        /// <returns>the optimization result</returns>
        /// <exception cref="PdfOptimizeException">if the file cannot be read or written, the input cannot be parsed,
        /// or encryption is requested together with linearization</exception>
        public static PdfOptimizeResult Optimize(File inputFile, Options options, File outputFile)
        {
            PdfOptimizeResult result = Optimize(inputFile, options);
            try
            {
                // The output file is opened only after optimization succeeds, so a failed run does
                // not create or truncate the destination.
                using (OutputStream o = new FileOutputStream(outputFile))
                {
                    o.Write(result.GetOptimizedPdf());
                }
            }
            catch (System.IO.IOException e)
            {
                throw new PdfOptimizeException(PdfOptimizerMessages.WRITE_FAILED + outputFile, e);
            }
            return result;
        }

        private static sbyte[] ReadAll(InputStream @in)
        {
            try
            {
                ByteArrayOutputStream bytes = new ByteArrayOutputStream();
                sbyte[] buffer = new sbyte[8192];
                int read;
                // Read returns -1 at end of stream. A zero-length read only repeats the loop, so
                // reading stops only at end of stream.
                while ((read = @in.Read(buffer)) != -1)
                {
                    bytes.Write(buffer, 0, read);
                }
                return bytes.ToByteArray();
            }
            catch (System.IO.IOException e)
            {
                throw new PdfOptimizeException(PdfOptimizerMessages.INPUT_READ_FAILED, e);
            }
        }

        /// <summary>
        /// Options for PDF optimization. By default the input is read with
        /// the empty password, identical objects are deduplicated, and the
        /// output is neither encrypted nor linearized.
        /// </summary>
        public sealed class Options
        {
            internal string password;
            internal PdfEncryptor.Options encryption;
            internal bool deduplicateContent;
            internal bool linearize;

            public Options()
            {
                // The empty password is the default, so inputs encrypted with only an owner
                // password open without configuration.
                password = "";
                deduplicateContent = true;
            }

            /// <summary>
            /// The password for reading an encrypted input with a non-empty
            /// user password.
            /// </summary>
            /// <param name="password">The password, empty for none</param>
            public Options Password(string password)
            {
                // Null is stored as the empty password, so the parser never receives null.
                this.password = password == null ? "" : password;
                return this;
            }

            /// <summary>
            /// Write the optimized file encrypted with these passwords
            /// (either may be empty).
            /// </summary>
            /// <param name="userPassword">The user password, empty for none</param>
            /// <param name="ownerPassword">The owner password, empty for none</param>
            public Options EncryptOutput(string userPassword, string ownerPassword)
            {
                return EncryptOutput(new PdfEncryptor.Options()
                    .UserPassword(userPassword).OwnerPassword(ownerPassword));
            }

            /// <summary>
            /// Write the optimized file encrypted with these options.
            /// </summary>
            /// <param name="options">The encryption options</param>
            public Options EncryptOutput(PdfEncryptor.Options options)
            {
                // A non-null value here turns encryption on, and Optimize then rejects it if
                // linearization is also set.
                this.encryption = options;
                return this;
            }

            /// <summary>
            /// Whether structurally identical objects are collapsed into one
            /// copy. Defaults to true.
            /// </summary>
            /// <param name="deduplicateContent">true to deduplicate identical objects</param>
            public Options DeduplicateContent(bool deduplicateContent)
            {
                this.deduplicateContent = deduplicateContent;
                return this;
            }

            /// <summary>
            /// Whether the output is linearized for fast web view.
            /// Incompatible with encryption.
            /// </summary>
            /// <param name="linearize">true to linearize the output</param>
            public Options Linearize(bool linearize)
            {
                this.linearize = linearize;
                return this;
            }
        }
    }
}
