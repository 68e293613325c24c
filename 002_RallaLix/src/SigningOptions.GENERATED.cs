namespace RallaLix
{
    public partial class SigningOptions
    {
        /// Gets the certification level.
        ///
        /// @param       | none.
        /// @return      | the certification level.
        public CertificationLevel GetCertificationLevel() => global::A.A.bhb<CertificationLevel>(() =>
        {
            // Maps the engine enum to the shared wrapper instance for that level.
            return CertificationLevel.ofInner(this.AsRaw().GetCertificationLevel());
        });

        /// Gets the digest algorithm.
        ///
        /// @param       | none.
        /// @return      | the digest algorithm.
        public DigestAlgorithm GetDigestAlgorithm() => global::A.A.bhb<DigestAlgorithm>(() =>
        {
            return DigestAlgorithm.ofInner(this.AsRaw().GetDigestAlgorithm());
        });

        /// Sets the certification level.
        ///
        /// @param certificationLevel | the certification level.
        /// @return                   | `this` to enable method chaining.
        /// 
        /// `certificationLevel` must not be `null`.
        public SigningOptions SetCertificationLevel(CertificationLevel certificationLevel) => global::A.A.bhb<SigningOptions>(() =>
        {
            // A null level reaches the engine as null despite the non-null rule; the engine's
            // reply is rewrapped as a SigningOptions.
            return (SigningOptions)global::A.A.bhb(this.AsRaw().SetCertificationLevel(certificationLevel?._ref));
        });

        /// Sets the optional contactInfo embedded in the signature dictionary.
        ///
        /// @param contactInfo | the contact info.
        /// @return            | `this` to enable method chaining.
        public SigningOptions SetContactInfo(string? contactInfo) => global::A.A.bhb<SigningOptions>(() =>
        {
            return (SigningOptions)global::A.A.bhb(this.AsRaw().SetContactInfo(contactInfo));
        });

        /// Sets the digest algorithm.
        ///
        /// @param digestAlgorithm | The digest algorithm.
        /// @return                 | `this` to enable method chaining.
        /// 
        /// `digestAlgorithm` must not be `null`.
        public SigningOptions SetDigestAlgorithm(DigestAlgorithm digestAlgorithm) => global::A.A.bhb<SigningOptions>(() =>
        {
            // A null algorithm is passed through as null; the returned engine object is rewrapped
            // for chaining.
            return (SigningOptions)global::A.A.bhb(this.AsRaw().SetDigestAlgorithm(digestAlgorithm?._ref));
        });

        /// Sets the AcroForm field to sign. If not set, an available one will be used. 
        ///           
        /// @param fieldName | the name of the Forms field.
        /// @return          | `this` to enable method chaining.
        public SigningOptions SetFieldName(string? fieldName) => global::A.A.bhb<SigningOptions>(() =>
        {
            // Null leaves the choice of field to the engine.
            return (SigningOptions)global::A.A.bhb(this.AsRaw().SetFieldName(fieldName));
        });

        /// Sets the optional location embedded in the signature dictionary.
        ///
        /// @param location | the location.
        /// @return         | `this` to enable method chaining.
        public SigningOptions SetLocation(string? location) => global::A.A.bhb<SigningOptions>(() =>
        {
            return (SigningOptions)global::A.A.bhb(this.AsRaw().SetLocation(location));
        });

        /// Sets the optional reason embedded in the signature dictionary.
        ///
        /// @param reason | the reason.
        /// @return       | `this` to enable method chaining.
        public SigningOptions SetReason(string? reason) => global::A.A.bhb<SigningOptions>(() =>
        {
            return (SigningOptions)global::A.A.bhb(this.AsRaw().SetReason(reason));
        });

        /// Sets the signature placeholder size.
        ///           
        /// @param signaturePlaceholderSize | the size in bytes.
        /// @return                         | `this` to enable method chaining.
        public SigningOptions SetSignaturePlaceholderSize(int signaturePlaceholderSize) => global::A.A.bhb<SigningOptions>(() =>
        {
            // The size is passed unchecked; any range rule is the engine's.
            return (SigningOptions)global::A.A.bhb(this.AsRaw().SetSignaturePlaceholderSize(signaturePlaceholderSize));
        });

        /// Sets the optional signerName embedded in the signature dictionary.
        ///
        /// @param signerName | the signer name.
        /// @return           | `this` to enable method chaining.
        public SigningOptions SetSignerName(string? signerName) => global::A.A.bhb<SigningOptions>(() =>
        {
            return (SigningOptions)global::A.A.bhb(this.AsRaw().SetSignerName(signerName));
        });

        /// Sets the TSA credentials.
        ///
        /// @param username | the username.
        /// @param password  | the password.
        /// @return           | `this` to enable method chaining.
        public SigningOptions SetTsaCredentials(string? username, string? password) => global::A.A.bhb<SigningOptions>(() =>
        {
            // Username and password are stored together in one call; each can later be read back
            // separately.
            return (SigningOptions)global::A.A.bhb(this.AsRaw().SetTsaCredentials(username, password));
        });

        /// Sets the URL of the TSA instance.
        ///              
        /// @param tsaUrl |  the TSA instance url.
        /// @return       | `this` to enable method chaining.
        public SigningOptions SetTsaUrl(string? tsaUrl) => global::A.A.bhb<SigningOptions>(() =>
        {
            return (SigningOptions)global::A.A.bhb(this.AsRaw().SetTsaUrl(tsaUrl));
        });

        /// Sets the visible signature options.
        ///              
        /// @param visibleSignatureOptions | the signature options.
        /// @return                        | `this` to enable method chaining.
        public SigningOptions SetVisibleSignatureOptions(VisibleSignatureOptions? visibleSignatureOptions) => global::A.A.bhb<SigningOptions>(() =>
        {
            // Passes the inner engine object; null clears or omits visible signature options.
            return (SigningOptions)global::A.A.bhb(this.AsRaw().SetVisibleSignatureOptions((RallaLix.Engine.Pdf.Sign.VisibleSignatureOptions?)visibleSignatureOptions?._wrapped));
        });

        /// Gets the visible signature options.
        ///                   
        /// @param       | none.
        /// @return      | the signature options.
        public VisibleSignatureOptions? GetVisibleSignatureOptions() => global::A.A.bhb<VisibleSignatureOptions?>(() =>
        {
            // A null engine value comes back as null; otherwise it is wrapped afresh, so equality,
            // not reference identity, should be used.
            return (VisibleSignatureOptions?)global::A.A.bhb(this.AsRaw().GetVisibleSignatureOptions());
        });

        /// Gets the signature placeholder size.
        ///
        /// @param       | none.
        /// @return      | the signature placeholder size.
        public int GetSignaturePlaceholderSize() => global::A.A.bhb<int>(() =>
        {
            return this.AsRaw().GetSignaturePlaceholderSize();
        });

        /// Gets the optional contactInfo embedded in the signature dictionary.
        ///
        /// @param       | none.
        /// @return      | the contact info.
        public string? GetContactInfo() => global::A.A.bhb<string?>(() =>
        {
            return this.AsRaw().GetContactInfo();
        });

        /// Gets the AcroForm field to sign.
        ///
        /// @param       | none.
        /// @return      | the AcroForm field to sign.
        public string? GetFieldName() => global::A.A.bhb<string?>(() =>
        {
            return this.AsRaw().GetFieldName();
        });

        /// Gets the optional location embedded in the signature dictionary.
        ///
        /// @param       | none.
        /// @return      | the location.
        public string? GetLocation() => global::A.A.bhb<string?>(() =>
        {
            return this.AsRaw().GetLocation();
        });

        /// Gets the optional reason embedded in the signature dictionary.
        ///
        /// @param       | none.
        /// @return      | the reason.
        public string? GetReason() => global::A.A.bhb<string?>(() =>
        {
            return this.AsRaw().GetReason();
        });

        /// Gets the optional signerName embedded in the signature dictionary.
        ///
        /// @param       | none.
        /// @return      | the signer name.
        public string? GetSignerName() => global::A.A.bhb<string?>(() =>
        {
            return this.AsRaw().GetSignerName();
        });

        /// Gets the TSA password.
        ///
        /// @param       | none.
        /// @return      | the password.
        public string? GetTsaPassword() => global::A.A.bhb<string?>(() =>
        {
            // Returns the stored TSA password in plain text.
            return this.AsRaw().GetTsaPassword();
        });

        /// Gets the URL of the TSA.
        ///
        /// @param       | none.
        /// @return      | the TSA url.
        public string? GetTsaUrl() => global::A.A.bhb<string?>(() =>
        {
            return this.AsRaw().GetTsaUrl();
        });

        /// Gets the TSA username.
        ///
        /// @param       | none.
        /// @return      | the username.
        public string? GetTsaUsername() => global::A.A.bhb<string?>(() =>
        {
            return this.AsRaw().GetTsaUsername();
        });
    }
}
