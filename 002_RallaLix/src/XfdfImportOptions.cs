using RallaLix.Java.Lang;
using System;

namespace RallaLix
{
    /// <summary>
    /// <para>
    /// Options for importing XFDF data into a PDF document.
    /// </para>
    /// </summary>
    public class XfdfImportOptions
    {
        /// <summary>
        /// The engine Options object that this wrapper configures; its setters return the wrapper
        /// for chaining.
        /// </summary>
        internal readonly object self;
        internal XfdfImportOptions(object self, global::A.A.bab token) { this.self = self; }
        public override string ToString() => JObject.ToString(self);
        public override bool Equals(object obj) => obj is XfdfImportOptions other && object.Equals(self, other.self);
        public override int GetHashCode() => JObject.HashCode(self);
        private RallaLix.Engine.Pdf.Xfdf.XfdfImporter.Options Inner => (RallaLix.Engine.Pdf.Xfdf.XfdfImporter.Options)self;
        /// <summary>
        /// Creates engine options holding the engine defaults; the default Token only satisfies the
        /// internal constructor.
        /// </summary>
        public XfdfImportOptions() : this(global::A.A.bhb<RallaLix.Engine.Pdf.Xfdf.XfdfImporter.Options>(() => new RallaLix.Engine.Pdf.Xfdf.XfdfImporter.Options()), default) {}

        /// <summary>
        /// <para>
        /// If set, the imported PDF is written encrypted using the given
        /// encryption options.
        /// </para></summary>
        /// <returns> self </returns>
        public XfdfImportOptions EncryptOutput(PdfEncryptorOptions options) => global::A.A.bhb(() => 
            (XfdfImportOptions)global::A.A.bhb(this.Inner.EncryptOutput((RallaLix.Engine.Pdf.Cos.Security.PdfEncryptor.Options)options?.native)));

        /// <summary>
        /// <para>
        /// If set, the imported PDF is written encrypted, using the given user
        /// and owner password.
        /// </para></summary>
        /// <returns> self </returns>
        public XfdfImportOptions EncryptOutput(System.String userPassword, System.String ownerPassword) => global::A.A.bhb(() => 
            (XfdfImportOptions)global::A.A.bhb(this.Inner.EncryptOutput(userPassword, ownerPassword)));

        /// <summary>
        /// <para>
        /// Only the fields (ids) given in the CSV will be updated.
        /// </para></summary>
        /// <returns> self </returns>
        public XfdfImportOptions Ids(System.String idsCsv) => global::A.A.bhb(() => 
            (XfdfImportOptions)global::A.A.bhb(this.Inner.Ids(idsCsv)));

        /// <summary>
        /// <para>
        /// Whether the result PDF should be optimized.
        /// </para></summary>
        /// <returns> self </returns>
        public XfdfImportOptions OptimizeOutput(System.Boolean optimizeOutput) => global::A.A.bhb(() => 
            (XfdfImportOptions)global::A.A.bhb(this.Inner.OptimizeOutput(optimizeOutput)));

        /// <summary>
        /// <para>
        /// The password used to open the input PDF document if it is encrypted.
        /// </para></summary>
        /// <returns> self </returns>
        public XfdfImportOptions Password(System.String password) => global::A.A.bhb(() => 
            (XfdfImportOptions)global::A.A.bhb(this.Inner.Password(password)));

        /// <summary>
        /// <para>
        /// Only the fields of the given types will be updated.
        /// </para></summary>
        /// <returns> self </returns>
        public XfdfImportOptions Types(System.String typesCsv) => global::A.A.bhb(() => 
            (XfdfImportOptions)global::A.A.bhb(this.Inner.Types(typesCsv)));

        /// <summary>
        /// <para>
        /// Whether existing entries are updated by the imported data.
        /// </para></summary>
        /// <returns> self </returns>
        public XfdfImportOptions UpdateIfExists(System.Boolean updateIfExists) => global::A.A.bhb(() => 
            (XfdfImportOptions)global::A.A.bhb(this.Inner.UpdateIfExists(updateIfExists)));
    }
}
