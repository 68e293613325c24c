using RallaLix.Java.Lang;
using System;
using System.Collections.Generic;

namespace RallaLix
{
    /// <summary>
    /// <para>
    /// Result of an XFDF import.
    /// </para>
    /// </summary>
    public class XfdfImportResult
    {
        /// <summary>
        /// The engine Result; each getter reads it through the bridge.
        /// </summary>
        internal readonly object self;
        internal XfdfImportResult(object self, global::A.A.bab token) { this.self = self; }
        public override string ToString() => JObject.ToString(self);
        public override bool Equals(object obj) => obj is XfdfImportResult other && object.Equals(self, other.self);
        public override int GetHashCode() => JObject.HashCode(self);
        private RallaLix.Engine.Pdf.Xfdf.XfdfImporter.Result Inner => (RallaLix.Engine.Pdf.Xfdf.XfdfImporter.Result)self;

        /// <summary>
        /// <para>
        /// The fields mentioned in the XFDF file, but missing in the target PDF.
        /// </para></summary>
        /// <returns> the list of missing field names </returns>
        public System.Collections.Generic.IReadOnlyList<string> GetFieldsNotFound() => global::A.A.bhb(() => 
            global::A.A.bhb<string, string>((IEnumerable<string>)this.Inner.GetFieldsNotFound(), b => b));

        /// <summary>
        /// <para>
        /// The PDF file with the annotations and form fields updated.
        /// </para></summary>
        /// <returns> the PDF file's content </returns>
        public byte[] GetPdf() => global::A.A.bhb(() => 
            (byte[])(object)this.Inner.GetPdf());

        /// <summary>
        /// <para>
        /// Returns the number of annotations added into the PDF document.
        /// </para></summary>
        /// <returns> number of annotations added </returns>
        public System.Int32 GetAnnotationsAdded() => global::A.A.bhb(() => 
            this.Inner.GetAnnotationsAdded());

        /// <summary>
        /// <para>
        /// Returns the number of annotations updated in the PDF document.
        /// </para></summary>
        /// <returns> number of annotations updated </returns>
        public System.Int32 GetAnnotationsUpdated() => global::A.A.bhb(() => 
            this.Inner.GetAnnotationsUpdated());

        /// <summary>
        /// <para>
        /// Returns the number of AcroForm fields updated in the PDF.
        /// </para></summary>
        /// <returns> number of fields updated </returns>
        public System.Int32 GetFieldsUpdated() => global::A.A.bhb(() => 
            this.Inner.GetFieldsUpdated());
    }
}
