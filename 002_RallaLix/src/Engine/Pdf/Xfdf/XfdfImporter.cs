using RallaLix.Engine.Pdf.Cos;
using RallaLix.Engine.Pdf.Cos.Parser;
using RallaLix.Engine.Pdf.Cos.Security;
using RallaLix.Engine.Pdf.Cos.Util;
using RallaLix.Engine.Pdf.Xfdf.Internal;
using RallaLix.Engine.Pdf.Optimizer;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using baa;

namespace RallaLix.Engine.Pdf.Xfdf {

/// <summary>
/// Imports the XFDF (XML Forms Data Format) document into a pdf document.
/// </summary>
/// <remarks>
/// <para>
/// Files and streams are convenience wrappers which all delegate to the
/// byte-array overload.
/// </para>
/// <para>
/// Outputs (the amended PDF) are raw PDF bytes; inputs are the raw PDF and
/// XFDF bytes respectively.
/// </para>
/// </remarks>
public sealed partial class XfdfImporter
{
    private XfdfImporter()
    {
    }

    /// <summary>
    /// Imports the given XFDF into the given PDF document data with the
    /// default <see cref="XfdfImporter.Options"/>.
    /// </summary>
    /// <param name="pdfBytes">the PDF document as a byte array (raw bytes)</param>
    /// <param name="xfdfBytes">the XFDF document, as a byte array (raw bytes)</param>
    /// <returns>
    /// the amended PDF, together with statistics on what was changed
    /// </returns>
    /// <exception cref="XfdfException">on any parse/IO/Merge error</exception>
    public static XfdfImporter.Result ImportInto(sbyte[] pdfBytes, sbyte[] xfdfBytes)
    {
        return ImportInto(pdfBytes, xfdfBytes, new XfdfImporter.Options());
    }

    /// <summary>
    /// Imports the given XFDF into the given PDF document data.
    /// </summary>
    /// <param name="pdfBytes">the PDF document (raw bytes)</param>
    /// <param name="xfdfBytes">the XFDF document (raw bytes)</param>
    /// <param name="options">import options (password, output options, type/id expression); not null</param>
    /// <returns>the amended PDF with statistics</returns>
    public static XfdfImporter.Result ImportInto(sbyte[] pdfBytes, sbyte[] xfdfBytes, XfdfImporter.Options options)
    {
        COSDocument doc;
        try
        {
            // The password is checked for null again here because the internal field may be
            // assigned without going through Password().
            doc = COSParser.Load(pdfBytes, options.password == null
                ? baa.bgq.M() : options.password);
        }
        catch (COSParseException e)
        {
            throw new XfdfException(baa.bgq.pG(), e);
        }

        // An encrypted document that loaded with an encryption error is rejected before any field
        // or annotation is changed.
        if (doc.IsEncrypted() && doc.GetEncryptionError() != null)
        {
            throw new XfdfException(baa.bgq.pg()
                + JThrowable.GetMessage(doc.GetEncryptionError()));
        }

        COSDictionary catalog = doc.GetCatalog();
        if (catalog == null)
        {
            throw new XfdfException(baa.bgq.pH());
        }

        // The XFDF is parsed only after the PDF has passed its checks, so a bad PDF is reported
        // before any XFDF error.
        XfdfDocument document = XfdfReader.Read(xfdfBytes);
        SelectionFilter selection = options.ToSelectionFilter();

        // Form fields.
        FieldMapper.ApplyResult fieldResult = FieldMapper.ApplyFields(doc, document.GetFields(), selection);
        // Field names from the XFDF that match no field in the PDF are collected and returned to
        // the caller instead of causing a failure.
        List<string> notFound = fieldResult.GetNotFound();
        int fieldsUpdated = fieldResult.GetUpdatedCount();

        // Index the existing annotations by name so that replies can be
        // linked to their parent afterwards.
        Map<string, COSDictionary> annotIndex = IndexAnnotationsByName(catalog);

        // Replies are collected first and linked only after every annotation has been imported, so
        // a reply can point to a parent that appears later in the XFDF.
        List<XfdfImporter.PendingReply> replies = new ArrayList<XfdfImporter.PendingReply>();
        // The array holds two running counts filled in by ImportAnnotation: element 0 is the
        // number of annotations added and element 1 the number updated.
        int[] addedUpdated = new int[2];
        // The updater may be null; in that case nothing is finished after the import.
        StructureTreeUpdater updater = StructureTreeUpdater.ForDocument(doc);
        foreach (XfdfAnnotation xa in document.GetAnnotations())
        {
            if (!selection.Includes(xa.GetType(), xa.GetName()))
            {
                continue;
            }
            ImportAnnotation(xa, doc, catalog, options.updateIfExists, annotIndex, replies, addedUpdated, updater);
        }
        foreach (XfdfImporter.PendingReply pending in replies)
        {
            // A reply whose parent name is not found, or whose parent has no object key, is left
            // without a parent reference and is not reported as an error.
            COSDictionary parent = annotIndex.Get(pending.inReplyToName);
            if (parent != null && parent.GetKey() != null)
            {
                // The parent is stored as an indirect reference by its object key, because a
                // reference needs a key.
                pending.dict.SetItem(baa.bgq.pm(), new COSObject(doc, parent.GetKey()));
            }
        }

        if (updater != null)
        {
            // Finish runs after every annotation has been imported and every reply linked, so it
            // sees the final set of annotations.
            updater.Finish();
        }

        return new XfdfImporter.Result(WritePdf(doc, options), addedUpdated[0], addedUpdated[1], fieldsUpdated, notFound);
    }

    private static sbyte[] WritePdf(COSDocument doc, XfdfImporter.Options options)
    {
        // When optimizing, the document is first written without encryption and the optimizer
        // applies the encryption itself, so the output is never encrypted twice.
        if (options.optimizeOutput)
        {
            sbyte[] written;
            try
            {
                written = RallaLix.Engine.Pdf.Cos.Writer.COSDocumentWriter.Write(doc);
            }
            catch (COSException e)
            {
                throw new XfdfException(baa.bgq.pN(), e);
            }
            RallaLix.Engine.Pdf.Optimizer.PdfOptimizer.Options optimizerOptions = new RallaLix.Engine.Pdf.Optimizer.PdfOptimizer.Options();
            if (options.encryption != null)
            {
                optimizerOptions.EncryptOutput(options.encryption);
            }
            try
            {
                return RallaLix.Engine.Pdf.Optimizer.PdfOptimizer.Optimize(written, optimizerOptions).GetOptimizedPdf();
            }
            catch (PdfOptimizeException e)
            {
                throw new XfdfException(baa.bgq.pn(), e);
            }
        }
        // Without optimization the encryption is applied to the document in memory just before it
        // is written.
        if (options.encryption != null)
        {
            try
            {
                PdfEncryptor.Encrypt(doc, options.encryption);
            }
            catch (COSSecurityException e)
            {
                throw new XfdfException(baa.bgq.pO(), e);
            }
        }
        try
        {
            return RallaLix.Engine.Pdf.Cos.Writer.COSDocumentWriter.Write(doc);
        }
        catch (COSException e)
        {
            throw new XfdfException(baa.bgq.pN(), e);
        }
    }

    private static void ImportAnnotation(XfdfAnnotation xa, COSDocument doc, COSDictionary catalog, bool updateIfExists,
        Map<string, COSDictionary> annotIndex, List<XfdfImporter.PendingReply> replies, int[] addedUpdated,
        StructureTreeUpdater updater)
    {
        // An annotation on a page the document does not have is skipped.
        COSDictionary page = PageTree.FindPage(catalog, xa.GetPage());
        if (page == null)
        {
            return;
        }
        string name = xa.GetName();
        COSDictionary annotation = name != null ? annotIndex.Get(name) : null;
        if (annotation != null)
        {
            // An annotation that is already there changes only when the caller asked for updates.
            if (!updateIfExists)
            {
                return;
            }
            AnnotationMapper.ApplyToCOS(xa, annotation, doc);
            addedUpdated[1]++;
        }
        else
        {
            annotation = new COSDictionary();
            AnnotationMapper.ApplyToCOS(xa, annotation, doc);
            // An element with no PDF subtype leaves the dictionary empty and is not added.
            if (annotation.Size() == 0)
            {
                return;
            }
            doc.CreateNewIndirectObject(annotation);
            AttachToPage(page, annotation, doc);
            addedUpdated[0]++;
            if (name != null)
            {
                annotIndex.Put(name, annotation);
            }
            if (updater != null)
            {
                updater.TagNewAnnotation(page, annotation);
            }
            XfdfAnnotation popup = xa.GetPopup();
            if (popup != null)
            {
                COSDictionary popupDict = new COSDictionary();
                AnnotationMapper.ApplyToCOS(popup, popupDict, doc);
                if (popupDict.Size() != 0)
                {
                    doc.CreateNewIndirectObject(popupDict);
                    popupDict.SetItem(COSName.PARENT, new COSObject(doc, annotation.GetKey()));
                    annotation.SetItem(baa.bgq.pJ(), new COSObject(doc, popupDict.GetKey()));
                    AttachToPage(page, popupDict, doc);
                }
            }
        }
        // A reply is linked to its parent once every annotation is in the index.
        string inReplyTo = xa.GetAttribute(baa.bgq.po());
        if (inReplyTo != null)
        {
            replies.Add(new XfdfImporter.PendingReply(annotation, inReplyTo));
        }
    }

    private static void AttachToPage(COSDictionary page, COSDictionary annotation, COSDocument doc)
    {
        COSArray annots = page.GetArray(baa.bgq.ph());
        if (annots == null)
        {
            annots = new COSArray();
            page.SetItem(baa.bgq.ph(), annots);
        }
        // The array is searched by object identity after resolving each entry, so an annotation
        // that is already attached is not added a second time.
        bool found = false;
        foreach (COSBase entry in annots)
        {
            if (object.ReferenceEquals(entry.Resolve(), annotation))
            {
                found = true;
                break;
            }
        }
        if (!found)
        {
            // The annotation is added as an indirect reference, so it must already have an object
            // key.
            annots.Add(new COSObject(doc, annotation.GetKey()));
        }
        COSObjectKey pageKey = page.GetKey();
        // The back-reference to the page is set only when the page has an object key, because an
        // indirect reference needs one.
        if (pageKey != null)
        {
            annotation.SetItem(baa.bgq.Pw(), new COSObject(doc, pageKey));
        }
    }

    private static Map<string, COSDictionary> IndexAnnotationsByName(COSDictionary catalog)
    {
        Map<string, COSDictionary> index = new HashMap<string, COSDictionary>();
        int pageCount = PageTree.CountPages(catalog);
        for (int p = 0; p < pageCount; p++)
        {
            COSDictionary page = PageTree.FindPage(catalog, p);
            if (page == null)
            {
                continue;
            }
            COSArray annots = page.GetArray(baa.bgq.ph());
            if (annots == null)
            {
                continue;
            }
            foreach (COSBase entry in annots)
            {
                COSBase resolved = entry.Resolve();
                if (!(resolved is COSDictionary))
                {
                    continue;
                }
                // Annotations without a name cannot be found by a reply, so they are left out of
                // the index.
                string name = ((COSDictionary) resolved).GetString(baa.bgq.pj());
                if (name != null)
                {
                    // When two annotations share a name the later one in page order replaces the
                    // earlier one, so a reply links to the last annotation with that name.
                    index.Put(name, (COSDictionary) resolved);
                }
            }
        }
        return index;
    }

    /// <summary>
    /// Imports the given XFDF file into the given PDF file with default
    /// options.
    /// </summary>
    /// <exception cref="XfdfException">on any parse/IO/Merge error</exception>
    public static XfdfImporter.Result ImportInto(File pdfFile, File xfdfFile)
    {
        return ImportInto(pdfFile, xfdfFile, new XfdfImporter.Options());
    }

    /// <summary>
    /// Imports the given XFDF file into the given PDF file.
    /// </summary>
    /// <exception cref="XfdfException">on any parse/IO/Merge error</exception>
    public static XfdfImporter.Result ImportInto(File pdfFile, File xfdfFile, XfdfImporter.Options options)
    {
        // Both files are read completely into memory before the import starts.
        return ImportInto(ReadFile(pdfFile), ReadFile(xfdfFile), options);
    }

    /// <summary>
    /// Imports the XFDF from the given stream into the PDF from the
    /// given stream.
    /// </summary>
    public static XfdfImporter.Result ImportInto(InputStream pdfIn, InputStream xfdfIn, XfdfImporter.Options options)
    {
        return ImportInto(ReadAll(pdfIn), ReadAll(xfdfIn), options);
    }

    /// <summary>
    /// Imports the given XFDF document into the given PDF document and
    /// writes the resulting PDF document to the given output stream.
    /// The output stream is not closed.
    /// </summary>
    /// <returns>the <see cref="XfdfImporter.Result"/>; the amended PDF bytes are also written to <paramref name="out_"/></returns>
    /// <exception cref="XfdfException">on any parse/IO/Merge error</exception>
    public static XfdfImporter.Result ImportInto(sbyte[] pdfBytes, sbyte[] xfdfBytes, XfdfImporter.Options options, OutputStream out_)
    {
        // The import finishes completely before anything is written, so a failed import writes
        // nothing to the stream.
        XfdfImporter.Result result = ImportInto(pdfBytes, xfdfBytes, options);
        try
        {
            out_.Write(result.GetPdf());
        }
        catch (System.IO.IOException e)
        {
            throw new XfdfException(baa.bgq.pN(), e);
        }
        return result;
    }

    /// <summary>
    /// Imports the given XFDF file into the given PDF file and
    /// writes the resulting PDF document to the given output file.
    /// </summary>
    /// <returns>the <see cref="XfdfImporter.Result"/>; the amended PDF bytes are also written to <paramref name="outputFile"/></returns>
    /// <exception cref="XfdfException">on any parse/IO/Merge error</exception>
    public static XfdfImporter.Result ImportInto(File pdfFile, File xfdfFile, XfdfImporter.Options options, File outputFile)
    {
        // The output file is opened only after a successful import, so a failed import leaves any
        // existing file unchanged.
        XfdfImporter.Result result = ImportInto(pdfFile, xfdfFile, options);
        try
        {
            using (OutputStream @out = new FileOutputStream(outputFile))
            {
                @out.Write(result.GetPdf());
            }
        }
        catch (System.IO.IOException e)
        {
            throw new XfdfException(baa.bgq.pL() + outputFile, e);
        }
        return result;
    }

    private static sbyte[] ReadFile(File file)
    {
        try
        {
            using (InputStream @in = new FileInputStream(file))
            {
                return ReadAll(@in);
            }
        }
        catch (System.IO.IOException e)
        {
            throw new XfdfException(baa.bgq.pK() + file, e);
        }
    }

    /// <summary>
    /// This duplicates the exporter's reader but reports errors with the importer's own message.
    /// </summary>
    private static sbyte[] ReadAll(InputStream input)
    {
        try
        {
            ByteArrayOutputStream output = new ByteArrayOutputStream();
            sbyte[] buffer = new sbyte[8192];
            int count;
            while ((count = input.Read(buffer)) != -1)
            {
                output.Write(buffer, 0, count);
            }
            return output.ToByteArray();
        }
        catch (System.IO.IOException e)
        {
            throw new XfdfException(baa.bgq.pP(), e);
        }
    }

    /// <summary>
    /// Import-side options.
    /// </summary>
    /// <remarks>
    /// <para>Defaults: the default password; no in-place update of
    /// existing annotations; no type/id filter; no optimization and no
    /// encryption of the output.</para>
    /// </remarks>
    public sealed class Options
    {
        internal string password;

        internal bool updateIfExists;

        internal string types;

        internal string ids;

        internal bool optimizeOutput;

        internal PdfEncryptor.Options encryption;

        /// <summary>
        /// Creates options with the defaults.
        /// </summary>
        public Options()
        {
            password = baa.bgq.M();
            // With updateIfExists false, the caller must opt in before existing annotations can be
            // changed.
            updateIfExists = false;
            optimizeOutput = false;
        }

        /// <summary>
        /// Sets the decryption password; null is replaced by the default.
        /// </summary>
        public XfdfImporter.Options Password(string password)
        {
            this.password = password == null ? baa.bgq.M() : password;
            return this;
        }

        /// <summary>
        /// Sets whether annotations in the input XFDF may update existing
        /// annotations in the target PDF.
        /// </summary>
        public XfdfImporter.Options UpdateIfExists(bool updateIfExists)
        {
            this.updateIfExists = updateIfExists;
            return this;
        }

        /// <summary>
        /// Sets the type expression. If null (the default), no type
        /// expression is applied.
        /// </summary>
        public XfdfImporter.Options Types(string typesCsv)
        {
            types = typesCsv;
            return this;
        }

        /// <summary>
        /// Sets the id expression; null means no id expression.
        /// </summary>
        public XfdfImporter.Options Ids(string idsCsv)
        {
            ids = idsCsv;
            return this;
        }

        /// <summary>
        /// When true, the output PDF is passed through
        /// <see cref="PdfOptimizer"/>, which also applies the encryption.
        /// </summary>
        public XfdfImporter.Options OptimizeOutput(bool optimizeOutput)
        {
            this.optimizeOutput = optimizeOutput;
            return this;
        }

        /// <summary>
        /// Encrypts the output PDF with the given user and owner passwords.
        /// </summary>
        public XfdfImporter.Options EncryptOutput(string userPassword, string ownerPassword)
        {
            return EncryptOutput(new PdfEncryptor.Options().UserPassword(userPassword)
                .OwnerPassword(ownerPassword));
        }

        /// <summary>
        /// Encrypts the output PDF with <paramref name="options"/>.
        /// </summary>
        public XfdfImporter.Options EncryptOutput(PdfEncryptor.Options options)
        {
            // Passing null switches output encryption off again.
            encryption = options;
            return this;
        }

        /// <summary>
        /// Builds the selection filter from the type and id expressions.
        /// </summary>
        internal SelectionFilter ToSelectionFilter()
        {
            return SelectionFilter.Of(types, ids);
        }
    }

    /// <summary>
    /// Statistics about an import performed by <see cref="XfdfImporter"/>.
    /// </summary>
    public sealed class Result
    {
        internal readonly sbyte[] pdf;

        internal readonly int annotationsAdded;

        internal readonly int annotationsUpdated;

        internal readonly int fieldsUpdated;

        internal readonly RallaLix.Java.Util.List<string> fieldsNotFound;

        /// <summary>
        /// Constructs the <see cref="XfdfImporter.Result"/> object.
        /// </summary>
        public Result(
            sbyte[] pdf, int annotationsAdded, int annotationsUpdated,
            int fieldsUpdated, RallaLix.Java.Util.List<string> fieldsNotFound
        )
        {
            this.pdf = pdf;
            this.annotationsAdded = annotationsAdded;
            this.annotationsUpdated = annotationsUpdated;
            this.fieldsUpdated = fieldsUpdated;
            this.fieldsNotFound = fieldsNotFound;
        }

        /// <summary>
        /// Returns the resulting PDF.
        /// </summary>
        public sbyte[] GetPdf()
        {
            return pdf;
        }

        /// <summary>
        /// Returns the number of newly added annotations.
        /// </summary>
        public int GetAnnotationsAdded()
        {
            return annotationsAdded;
        }

        /// <summary>
        /// Returns the number of annotations which have been updated.
        /// </summary>
        public int GetAnnotationsUpdated()
        {
            return annotationsUpdated;
        }

        /// <summary>
        /// Returns the number of fields which have been updated.
        /// </summary>
        public int GetFieldsUpdated()
        {
            return fieldsUpdated;
        }

        /// <summary>
        /// Returns the list of field names which have been not found in the PDF.
        /// </summary>
        public RallaLix.Java.Util.List<string> GetFieldsNotFound()
        {
            return fieldsNotFound;
        }
    }

    // A reply whose parent reference is set once all annotations have
    // been imported.
    public sealed class PendingReply
    {
        public readonly COSDictionary dict;

        public readonly string inReplyToName;

        public PendingReply(COSDictionary dict, string inReplyToName)
        {
            this.dict = dict;
            this.inReplyToName = inReplyToName;
        }
    }
}

}
