using RallaLix.Engine.Pdf.Cos;
using RallaLix.Engine.Pdf.Cos.Parser;
using RallaLix.Engine.Pdf.Cos.Util;
using RallaLix.Engine.Pdf.Xfdf.Internal;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using baa;

namespace RallaLix.Engine.Pdf.Xfdf {

/// <summary>
/// Exports the form data and annotations of a PDF as XFDF (XML Forms Data Format).
/// </summary>
/// <remarks>
/// <para>
/// Files and streams are convenience wrappers which all delegate to the
/// byte-array overload.
/// </para>
/// <para>
/// Outputs returned by <see cref="Export(sbyte[])"/> and
/// <see cref="Export(sbyte[], XfdfExporter.Options)"/> are raw XML bytes;
/// inputs are the raw PDF bytes.
/// </para>
/// </remarks>
public sealed class XfdfExporter
{
    private XfdfExporter()
    {
    }

    /// <summary>
    /// Exports the form of the given PDF document data as XFDF, using
    /// the default <see cref="XfdfExporter.Options"/>.
    /// </summary>
    /// <param name="pdfBytes">the PDF document as a byte array</param>
    /// <returns>the XFDF representation of the PDF, as a byte array</returns>
    /// <exception cref="XfdfException">on any parse/IO error</exception>
    public static sbyte[] Export(sbyte[] pdfBytes)
    {
        return Export(pdfBytes, new XfdfExporter.Options());
    }

    /// <summary>
    /// Exports the form of the given PDF document data as XFDF, decrypting
    /// an encrypted document with the given password.
    /// </summary>
    public static sbyte[] Export(sbyte[] pdfBytes, string password)
    {
        return Export(pdfBytes, new XfdfExporter.Options().Password(password));
    }

    /// <summary>
    /// Exports the form of the given PDF document data as XFDF.
    /// </summary>
    /// <param name="pdfBytes">the PDF document (raw bytes)</param>
    /// <param name="options">export options (password, type/id expression); not null</param>
    /// <returns>the XFDF representation of the PDF, as a byte array</returns>
    /// <exception cref="XfdfException">on any parse/IO error</exception>
    public static sbyte[] Export(sbyte[] pdfBytes, XfdfExporter.Options options)
    {
        // Loading, the encryption check and the catalog check run in this order because each later
        // step needs the result of the one before it; every failure is turned into an
        // XfdfException.
        COSDocument doc;
        try
        {
            // A null password is replaced by the default here as well, because the password field
            // is internal and can be set without going through Password().
            doc = COSParser.Load(pdfBytes, options.password == null
                ? baa.bgq.M() : options.password);
        }
        catch (COSParseException e)
        {
            throw new XfdfException(baa.bgq.pG(), e);
        }

        // An encrypted document can load but still carry an encryption error, for example after a
        // wrong password; that case is rejected here so that no field or annotation is read from
        // undecrypted data.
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
        // One filter serves both the field export and the annotation loop, so the same type and id
        // expressions select fields and annotations alike.
        SelectionFilter selection = options.ToSelectionFilter();

        XfdfDocument xfdfDoc = new XfdfDocument();

        // Form fields.
        xfdfDoc.GetFields().AddAll(FieldMapper.ExportFields(doc, selection));

        // Annotations of every page, in page order.
        int pageCount = PageTree.CountPages(catalog);
        // Page indices start at zero; the same index p is passed to AnnotationMapper.ToXfdf, so
        // exported annotations carry the page position they were found on.
        for (int p = 0; p < pageCount; p++)
        {
            COSDictionary page = PageTree.FindPage(catalog, p);
            // A page index that cannot be resolved is skipped rather than treated as an error, so
            // the rest of the document still exports.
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
                // Entries of the annotation array may be indirect references; only entries that
                // resolve to a dictionary count as annotations.
                COSBase resolved = entry.Resolve();
                if (!(resolved is COSDictionary))
                {
                    continue;
                }
                COSDictionary ann = (COSDictionary) resolved;
                string subtype = ann.GetNameAsString(baa.bgq.pI());
                // Two subtypes are skipped before the support check, so they are never exported
                // even when AnnotationMapper supports them.
                if (JString.Equals(baa.bgq.pi(), subtype)
                    || JString.Equals(baa.bgq.pJ(), subtype))
                {
                    continue;
                }
                if (!AnnotationMapper.IsSupportedSubtype(subtype))
                {
                    continue;
                }
                // The filter is matched against the lowercase subtype, so type expressions must
                // use lowercase names.
                string xfdfType = ToXfdfType(subtype);
                // The value passed to the filter as the annotation's name may be null when the
                // entry is absent; SelectionFilter decides how a missing name is matched.
                if (!selection.Includes(xfdfType, ann.GetString(baa.bgq.pj())))
                {
                    continue;
                }
                XfdfAnnotation xfdfAnn = AnnotationMapper.ToXfdf(ann, p);
                // The mapper may return null for an annotation it cannot convert; such entries are
                // dropped quietly.
                if (xfdfAnn != null)
                {
                    xfdfDoc.GetAnnotations().Add(xfdfAnn);
                }
            }
        }

        return XfdfWriter.Write(xfdfDoc);
    }

    /// <summary>
    /// Lowercasing with the root locale gives the same result on every machine, so the XFDF type
    /// never depends on the current culture.
    /// </summary>
    private static string ToXfdfType(string subtype)
    {
        // Root locale, so the result does not depend on the current culture.
        return JString.ToLowerCase(subtype, RallaLix.Java.Util.Locale.ROOT);
    }

    /// <summary>Exports the form of the given PDF file as XFDF.</summary>
    public static sbyte[] Export(File pdfFile)
    {
        return Export(pdfFile, new XfdfExporter.Options());
    }

    /// <summary>
    /// Exports the form of the given PDF file as XFDF, with decryption
    /// password.
    /// </summary>
    public static sbyte[] Export(File pdfFile, string password)
    {
        return Export(pdfFile, new XfdfExporter.Options().Password(password));
    }

    /// <summary>Exports the form of the given PDF file as XFDF with options.</summary>
    public static sbyte[] Export(File pdfFile, XfdfExporter.Options options)
    {
        try
        {
            using (InputStream @in = new FileInputStream(pdfFile))
            {
                // The whole file is read into memory before parsing, because the byte-array
                // overload needs the complete document.
                return Export(ReadAll(@in), options);
            }
        }
        catch (System.IO.IOException e)
        {
            // The file name is added to the message so the caller can tell which file failed to
            // read.
            throw new XfdfException(baa.bgq.pK() + pdfFile, e);
        }
    }

    /// <summary>Exports the form of the PDF from the given stream as XFDF.</summary>
    public static sbyte[] Export(InputStream in_)
    {
        return Export(in_, new XfdfExporter.Options());
    }

    /// <summary>
    /// Exports the form of the PDF from the given stream as XFDF, with
    /// decryption password.
    /// </summary>
    public static sbyte[] Export(InputStream in_, string password)
    {
        return Export(in_, new XfdfExporter.Options().Password(password));
    }

    /// <summary>Exports the form of the PDF from the given stream as XFDF with options.</summary>
    public static sbyte[] Export(InputStream in_, XfdfExporter.Options options)
    {
        return Export(ReadAll(in_), options);
    }

    /// <summary>
    /// Exports the form of the given PDF document data as XFDF and writes
    /// the XFDF to the given output stream. The output stream is not closed.
    /// </summary>
    public static void Export(sbyte[] pdfBytes, XfdfExporter.Options options, OutputStream out_)
    {
        // The XFDF is built completely before anything is written, so a failed export writes
        // nothing to the stream.
        sbyte[] xfdfBytes = Export(pdfBytes, options);
        try
        {
            out_.Write(xfdfBytes);
        }
        catch (System.IO.IOException e)
        {
            throw new XfdfException(baa.bgq.pk(), e);
        }
    }

    /// <summary>Exports the form of the given PDF file as XFDF into an XFDF file.</summary>
    /// <exception cref="XfdfException">on parse, IO or encryption problems</exception>
    public static void Export(File pdfFile, XfdfExporter.Options options, File xfdfOutputFile)
    {
        // The export runs before the output file is opened, so a failed export does not create or
        // truncate that file.
        sbyte[] xfdfBytes = Export(pdfFile, options);
        try
        {
            using (OutputStream @out = new FileOutputStream(xfdfOutputFile))
            {
                @out.Write(xfdfBytes);
            }
        }
        catch (System.IO.IOException e)
        {
            throw new XfdfException(baa.bgq.pL() + xfdfOutputFile, e);
        }
    }

    private static sbyte[] ReadAll(InputStream input)
    {
        try
        {
            ByteArrayOutputStream output = new ByteArrayOutputStream();
            // The buffer size only sets the chunk size of each read; the whole stream is still
            // read into memory.
            sbyte[] buffer = new sbyte[8192];
            int count;
            // Read returns -1 at end of stream; a count of zero does not end the loop.
            while ((count = input.Read(buffer)) != -1)
            {
                output.Write(buffer, 0, count);
            }
            return output.ToByteArray();
        }
        catch (System.IO.IOException e)
        {
            throw new XfdfException(baa.bgq.pl(), e);
        }
    }

    /// <summary>
    /// Export-side options: decryption password, and the type/id expressions
    /// that select the exported fields and annotations.
    /// </summary>
    public sealed class Options
    {
        internal string password;
        internal string types;
        internal string ids;

        /// <summary>
        /// Creates options with the default password and no type/id expressions.
        /// </summary>
        public Options()
        {
            // The password starts as the default rather than null, so options that are never
            // configured can still open documents that need no password.
            password = baa.bgq.M();
        }

        /// <summary>
        /// Sets the decryption password; null is replaced by the default.
        /// </summary>
        public XfdfExporter.Options Password(string password)
        {
            // A null password is replaced by the default, so the field never becomes null through
            // this setter.
            this.password = password == null ? baa.bgq.M() : password;
            return this;
        }

        /// <summary>
        /// Sets the type expression. If null (the default), no type
        /// expression is applied.
        /// </summary>
        public XfdfExporter.Options Types(string typesCsv)
        {
            types = typesCsv;
            return this;
        }

        /// <summary>
        /// Sets the id expression. If null (the default), no id
        /// expression is applied.
        /// </summary>
        public XfdfExporter.Options Ids(string idsCsv)
        {
            ids = idsCsv;
            return this;
        }

        /// <summary>
        /// Builds the selection filter from the type and id expressions.
        /// </summary>
        internal SelectionFilter ToSelectionFilter()
        {
            // A null types or ids value means that criterion is not applied.
            return SelectionFilter.Of(types, ids);
        }
    }
}

}
