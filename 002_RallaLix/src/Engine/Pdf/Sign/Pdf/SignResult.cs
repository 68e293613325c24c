/*
 * An immutable pair of the signed output bytes and the CMS signature. The constructor and both
 * getters copy the arrays, so no caller can change the stored data, and a null array stays null.
 */
namespace RallaLix.Engine.Pdf.Sign.Pdf
{
    public sealed class SignResult
    {
        private readonly sbyte[] signedPdf;
        private readonly sbyte[] cmsSignature;
        public SignResult(sbyte[] signedPdf, sbyte[] cmsSignature)
        {
            this.signedPdf = signedPdf == null ? null : (sbyte[])signedPdf.Clone();
            this.cmsSignature = cmsSignature == null ? null : (sbyte[])cmsSignature.Clone();
        }

        public sbyte[] GetSignedPdf()
        {
            return signedPdf != null ? (sbyte[])signedPdf.Clone() : null;
        }

        public sbyte[] GetCmsSignature()
        {
            return cmsSignature != null ? (sbyte[])cmsSignature.Clone() : null;
        }
    }
}
