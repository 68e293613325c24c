namespace RallaLix.Engine.Pdf.Sign;

using RallaLix.Engine.Pdf.Sign.Pdf;
using RallaLix.Java.Io;

/// <summary>
/// Signs existing PDF documents with CMS/PKCS#7 digital signatures using an incremental update.
/// </summary>
public sealed class PdfSigner
{
    /// <summary>File convenience.</summary>
    public void Sign(File inputPdf, File outputPdf, CertificateUtils.SigningIdentity identity, SigningOptions options)
    {
        // The whole input is read into memory before signing, and the output file is written only
        // after signing has succeeded.
        sbyte[] inputPdfBytes = ReadAllBytes(inputPdf);
        sbyte[] signedPdfBytes = Sign(inputPdfBytes, identity, options);
        try
        {
            using (OutputStream fos = new FileOutputStream(outputPdf))
            {
                // Output write failures are reported as PdfSigningException with the output file
                // named.
                fos.Write(signedPdfBytes);
            }
        }
        catch (System.IO.IOException e)
        {
            throw new PdfSigningException("Failed to write signed PDF: " + outputPdf, e);
        }
    }

    /// <summary>Stream convenience.</summary>
    public void Sign(InputStream input, OutputStream output, CertificateUtils.SigningIdentity identity, SigningOptions options)
    {
        sbyte[] inputPdfBytes = ReadAllBytes(input);
        sbyte[] signedPdfBytes = Sign(inputPdfBytes, identity, options);
        try
        {
            // The caller's streams are not closed here.
            output.Write(signedPdfBytes);
        }
        catch (System.IO.IOException e)
        {
            throw new PdfSigningException("Failed to write signed PDF", e);
        }
    }

    /// <summary>
    /// Core API: signs the supplied PDF bytes and returns the signed PDF bytes.
    /// </summary>
    public sbyte[] Sign(sbyte[] inputPdfBytes, CertificateUtils.SigningIdentity identity, SigningOptions options)
    {
        return SignForResult(inputPdfBytes, identity, options).GetSignedPdf();
    }

    /// <summary>
    /// Signs the supplied PDF bytes returning a {@link SignResult}, which exposes not only the
    /// signed PDF but also the exact signed byte ranges and the non-signature boundary bytes
    /// (needed for detached-signature / remote workflows and byte-exact boundary validation).
    /// </summary>
    public SignResult SignForResult(sbyte[] inputPdfBytes, CertificateUtils.SigningIdentity identity, SigningOptions options)
    {
        if (identity == null)
        {
            throw new PdfSigningException("A signing identity with a private key and certificate chain is required");
        }
        // A null options value means all defaults apply, as set in SigningOptions.
        SigningOptions o = options != null ? options : new SigningOptions();
        IncrementalPdfSigner pdfSigner = new IncrementalPdfSigner(inputPdfBytes, o);
        CmsSigner cmsSigner = new CmsSigner(identity, o);
        // The PDF-level signer prepares the incremental update and the byte ranges, and the CMS
        // signer produces the signature that fills them.
        return pdfSigner.Sign(cmsSigner);
    }

    private static sbyte[] ReadAllBytes(File file)
    {
        try
        {
            using (InputStream fis = new FileInputStream(file))
            {
                return ReadAllBytes(fis);
            }
        }
        catch (System.IO.IOException e)
        {
            throw new PdfSigningException("Failed to read input PDF: " + file, e);
        }
    }

    private static sbyte[] ReadAllBytes(InputStream input)
    {
        try
        {
            ByteArrayOutputStream baos = new ByteArrayOutputStream();
            sbyte[] buffer = new sbyte[8192];
            int read;
            // Reads until end of stream in 8 KB chunks; an empty stream yields an empty array.
            while ((read = input.Read(buffer)) != -1)
            {
                baos.Write(buffer, 0, read);
            }
            return baos.ToByteArray();
        }
        catch (System.IO.IOException e)
        {
            throw new PdfSigningException("Failed to read input", e);
        }
    }
}
