/*
 * Mutable holder for signature settings whose setters each store the value as given and return the
 * same instance so calls can be chained. Nothing is validated here: nulls, zero or negative sizes
 * are kept as set. Defaults are SHA-256, no certification, field name Signature1 and a placeholder
 * size of 16 * 1024, which is 16384. PdfSigner creates a fresh default instance when it is given
 * null options.
 */
namespace RallaLix.Engine.Pdf.Sign;


/// <summary>
/// Options controlling the PDF signature dictionary produced by <see cref="PdfSigner"/>.
/// </summary>
public sealed class SigningOptions
{
    /// <summary>
    /// Digests offered for signing.
    /// </summary>
    public enum DigestAlgorithm
    {
        SHA256,
        SHA384,
        SHA512
    }

    /// <summary>
    /// NOT_CERTIFIED is the default set below.
    /// </summary>
    public enum CertificationLevel
    {
        NOT_CERTIFIED,
        NO_CHANGES_ALLOWED,
        FORM_FILLING_ALLOWED,
        FORM_FILLING_AND_ANNOTATIONS_ALLOWED
    }

    private string? reason;
    private string? location;
    private string? contactInfo;
    private string? signerName;
    /// <summary>
    /// Nullable, so SetDigestAlgorithm(null) stores null and no fallback to SHA256 happens in this
    /// class.
    /// </summary>
    private DigestAlgorithm? digestAlgorithm = DigestAlgorithm.SHA256;
    private CertificationLevel? certificationLevel = CertificationLevel.NOT_CERTIFIED;
    /// <summary>
    /// URL and credentials are set separately; username and password are only set together through
    /// SetTsaCredentials.
    /// </summary>
    private string? tsaUrl;
    private string? tsaUsername;
    private string? tsaPassword;
    private VisibleSignatureOptions? visibleSignatureOptions;
    /// <summary>
    /// Default name; SetFieldName(null) clears it even though GetFieldName is declared
    /// non-nullable.
    /// </summary>
    private string? fieldName = "Signature1";
    /// <summary>
    /// 16 * 1024 gives 16384; any int is accepted by the setter.
    /// </summary>
    private int signaturePlaceholderSize = 16 * 1024;

    public string? GetReason()
    {
        return reason;
    }

    public SigningOptions SetReason(string? reason)
    {
        this.reason = reason;
        return this;
    }

    public string? GetLocation()
    {
        return location;
    }

    public SigningOptions SetLocation(string? location)
    {
        this.location = location;
        return this;
    }

    public string? GetContactInfo()
    {
        return contactInfo;
    }

    public SigningOptions SetContactInfo(string? contactInfo)
    {
        this.contactInfo = contactInfo;
        return this;
    }

    public string? GetSignerName()
    {
        return signerName;
    }

    public SigningOptions SetSignerName(string? signerName)
    {
        this.signerName = signerName;
        return this;
    }

    public DigestAlgorithm? GetDigestAlgorithm()
    {
        return digestAlgorithm;
    }

    public SigningOptions SetDigestAlgorithm(DigestAlgorithm? digestAlgorithm)
    {
        this.digestAlgorithm = digestAlgorithm;
        return this;
    }

    public CertificationLevel? GetCertificationLevel()
    {
        return certificationLevel;
    }

    public SigningOptions SetCertificationLevel(CertificationLevel? certificationLevel)
    {
        this.certificationLevel = certificationLevel;
        return this;
    }

    public string? GetTsaUrl()
    {
        return tsaUrl;
    }

    public SigningOptions SetTsaUrl(string? tsaUrl)
    {
        this.tsaUrl = tsaUrl;
        return this;
    }

    public string? GetTsaUsername()
    {
        return tsaUsername;
    }

    public string? GetTsaPassword()
    {
        return tsaPassword;
    }

    /// <summary>
    /// Sets both values in one call, so passing nulls clears both.
    /// </summary>
    public SigningOptions SetTsaCredentials(string? username, string? password)
    {
        this.tsaUsername = username;
        this.tsaPassword = password;
        return this;
    }

    public VisibleSignatureOptions? GetVisibleSignatureOptions()
    {
        return visibleSignatureOptions;
    }

    public SigningOptions SetVisibleSignatureOptions(VisibleSignatureOptions? visibleSignatureOptions)
    {
        this.visibleSignatureOptions = visibleSignatureOptions;
        return this;
    }

    public string GetFieldName()
    {
        // The null-forgiving operator only silences the compiler; a field cleared to null is
        // returned as null.
        return fieldName!;
    }

    public SigningOptions SetFieldName(string? fieldName)
    {
        this.fieldName = fieldName;
        return this;
    }

    public int GetSignaturePlaceholderSize()
    {
        return signaturePlaceholderSize;
    }

    public SigningOptions SetSignaturePlaceholderSize(int signaturePlaceholderSize)
    {
        // Stored unchecked; zero or negative values are kept.
        this.signaturePlaceholderSize = signaturePlaceholderSize;
        return this;
    }
}
