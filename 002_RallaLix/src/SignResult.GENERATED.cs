namespace RallaLix
{
    public partial class SignResult
    {
        /// Gets the constructed CMS signature.
        ///
        /// @param       | none.
        /// @return      | the CMS signature.
        public byte[] GetCmsSignature() => global::A.A.bhb<byte[]>(() =>
        {
            // The engine array is reinterpreted as byte[] through object, not converted.
            return (byte[])(object)this.AsRaw().GetCmsSignature();
        });

        /// Gets the signed PDF.
        ///
        /// @param       | none.
        /// @return      | the signed PDF.
        public byte[] GetSignedPdf() => global::A.A.bhb<byte[]>(() =>
        {
            // Same reinterpreting cast as the CMS signature.
            return (byte[])(object)this.AsRaw().GetSignedPdf();
        });
    }
}
