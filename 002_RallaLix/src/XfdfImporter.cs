using RallaLix.Java.Lang;
using System;
using System.IO;

namespace RallaLix
{
    /// <summary>
    /// <para>Imports XFDF data into a PDF document.</para>
    /// </summary>
    public class XfdfImporter
    {
        /// <summary>
        /// Holds the engine importer; every public member is static, so Inner is unused by the
        /// shown members.
        /// </summary>
        internal readonly object self;
        internal XfdfImporter(object self, global::A.A.bab token) { this.self = self; }
        public override string ToString() => JObject.ToString(self);
        public override bool Equals(object obj) => obj is XfdfImporter other && object.Equals(self, other.self);
        public override int GetHashCode() => JObject.HashCode(self);
        private RallaLix.Engine.Pdf.Xfdf.XfdfImporter Inner => (RallaLix.Engine.Pdf.Xfdf.XfdfImporter)self;

        /// <summary>
        /// <para>
        /// Convenience method that imports the given XFDF into a PDF document using the
        /// default options.
        /// </para></summary>
        /// <returns> the importer result holding the updated PDF </returns>
        public static XfdfImportResult ImportInto(System.IO.FileInfo pdfFile, System.IO.FileInfo xfdfFile) => global::A.A.bhb(() => 
            (XfdfImportResult)global::A.A.bhb(global::RallaLix.Engine.Pdf.Xfdf.XfdfImporter.ImportInto(pdfFile == null ? null : new Java.Io.File(pdfFile.FullName), xfdfFile == null ? null : new Java.Io.File(xfdfFile.FullName))));

        /// <summary>
        /// <para>
        /// Convenience method that imports the given XFDF into a PDF document.
        /// </para></summary>
        /// <returns> the importer result holding the updated PDF </returns>
        public static XfdfImportResult ImportInto(System.IO.FileInfo pdfFile, System.IO.FileInfo xfdfFile, XfdfImportOptions options) => global::A.A.bhb(() => {
            // A null FileInfo becomes a null engine file, and null options become a null engine
            // Options, so the engine decides how missing arguments are handled.
            var a = global::RallaLix.Engine.Pdf.Xfdf.XfdfImporter.ImportInto(pdfFile == null ? null : new Java.Io.File(pdfFile.FullName), xfdfFile == null ? null : new Java.Io.File(xfdfFile.FullName), (RallaLix.Engine.Pdf.Xfdf.XfdfImporter.Options)options?.self);
            return (XfdfImportResult)global::A.A.bhb(a);
        });

        /// <summary>
        /// <para>
        /// Convenience method that imports the given XFDF into a PDF document and writes the
        /// result to <code>outputFile</code>.
        /// </para></summary>
        /// <returns> the importer result </returns>
        public static XfdfImportResult ImportInto(System.IO.FileInfo pdfFile, System.IO.FileInfo xfdfFile, XfdfImportOptions options, System.IO.FileInfo outputFile) => global::A.A.bhb(() => {
            // The outputFile variant passes its target to the engine; a null outputFile is
            // forwarded as null rather than rejected here.
            var a = global::RallaLix.Engine.Pdf.Xfdf.XfdfImporter.ImportInto(pdfFile == null ? null : new Java.Io.File(pdfFile.FullName), xfdfFile == null ? null : new Java.Io.File(xfdfFile.FullName), (RallaLix.Engine.Pdf.Xfdf.XfdfImporter.Options)options?.self, outputFile == null ? null : new Java.Io.File(outputFile.FullName));
            return (XfdfImportResult)global::A.A.bhb(a);
        });

        /// <summary>
        /// <para>
        /// Convenience method that imports the given XFDF into a PDF document, given as
        /// streams.
        /// </para></summary>
        /// <returns> the importer result holding the updated PDF </returns>
        public static XfdfImportResult ImportInto(System.IO.Stream pdfIn, System.IO.Stream xfdfIn, XfdfImportOptions options) => global::A.A.bhb(() => {
            // The .NET streams are adapted, not copied; the caller keeps ownership and must keep
            // them open until the call returns.
            var a = global::RallaLix.Engine.Pdf.Xfdf.XfdfImporter.ImportInto(pdfIn == null ? null : new Java.Io.InputStreamFromStream(pdfIn), xfdfIn == null ? null : new Java.Io.InputStreamFromStream(xfdfIn), (RallaLix.Engine.Pdf.Xfdf.XfdfImporter.Options)options?.self);
            return (XfdfImportResult)global::A.A.bhb(a);
        });

        /// <summary>
        /// <para>
        /// Convenience method that imports the given XFDF into a PDF document, given as
        /// byte arrays.
        /// </para></summary>
        /// <returns> the importer result holding the updated PDF </returns>
        public static XfdfImportResult ImportInto(byte[] pdfBytes, byte[] xfdfBytes) => global::A.A.bhb(() => 
            (XfdfImportResult)global::A.A.bhb(global::RallaLix.Engine.Pdf.Xfdf.XfdfImporter.ImportInto((sbyte[])(object)pdfBytes, (sbyte[])(object)xfdfBytes)));

        /// <summary>
        /// <para>
        /// Convenience method that imports the given XFDF into a PDF document, given as
        /// byte arrays.
        /// </para></summary>
        /// <returns> the importer result holding the updated PDF </returns>
        public static XfdfImportResult ImportInto(byte[] pdfBytes, byte[] xfdfBytes, XfdfImportOptions options) => global::A.A.bhb(() => {
            // Reinterprets byte[] as sbyte[] through object without copying, so the engine reads
            // the caller's array directly.
            var a = global::RallaLix.Engine.Pdf.Xfdf.XfdfImporter.ImportInto((sbyte[])(object)pdfBytes, (sbyte[])(object)xfdfBytes, (RallaLix.Engine.Pdf.Xfdf.XfdfImporter.Options)options?.self);
            return (XfdfImportResult)global::A.A.bhb(a);
        });

        /// <summary>
        /// <para>
        /// Convenience method that imports the given XFDF into a PDF document, given as
        /// byte arrays, and writes the result to the given output stream.
        /// </para></summary>
        /// <returns> the importer result </returns>
        public static XfdfImportResult ImportInto(byte[] pdfBytes, byte[] xfdfBytes, XfdfImportOptions options, System.IO.Stream @out) => global::A.A.bhb(() => {
            // The result is written to @out through an adapter; @out is not closed here.
            var a = global::RallaLix.Engine.Pdf.Xfdf.XfdfImporter.ImportInto((sbyte[])(object)pdfBytes, (sbyte[])(object)xfdfBytes, (RallaLix.Engine.Pdf.Xfdf.XfdfImporter.Options)options?.self, @out == null ? null : new Java.Io.OutputStreamToStream(@out));
            return (XfdfImportResult)global::A.A.bhb(a);
        });
    }
}
