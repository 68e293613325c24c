/*
 * Exposes XFDF annotations, documents, export options and the exporter as thin wrappers around
 * engine objects in RallaLix.Engine.Pdf.Xfdf. Each wrapper keeps the engine object as an untyped
 * field and casts it back in a private Target() helper before every call. Each public member
 * builds a delegate and hands it to bhb, and the delegate does the engine work. Where an engine
 * call returns an engine object or a sequence, the result is also passed through bhb and cast to
 * the matching wrapper type. The exporter turns .NET files, streams and byte arrays into engine
 * inputs before calling the engine.
 */
using System.IO;
using RallaLix.Java.Io;
using static A.A;

namespace RallaLix
{
    /// <summary>
    /// Wraps one engine XfdfAnnotation, and every getter and setter forwards to it.
    /// </summary>
    public class XfdfAnnotation
    {
        /// <summary>
        /// Typed as object, so nothing checks the engine type when the wrapper is built; a wrong
        /// type only fails later, as an InvalidCastException in Target().
        /// </summary>
        internal readonly object wrapped;

        /// <summary>
        /// The marker argument is ignored and only selects this internal overload; code outside the
        /// assembly cannot wrap an arbitrary object through it.
        /// </summary>
        internal XfdfAnnotation(object target, global::A.A.bab marker) => wrapped = target;
        public override string ToString() => RallaLix.Java.Lang.JObject.ToString(wrapped);
        /// <summary>
        /// Uses the static object.Equals on the wrapped values, so two wrappers around the same
        /// engine object compare equal, and two null targets compare equal as well.
        /// </summary>
        public override bool Equals(object obj) => obj is XfdfAnnotation other && Equals(wrapped, other.wrapped);
        public override int GetHashCode() => RallaLix.Java.Lang.JObject.HashCode(wrapped);
        /// <summary>
        /// Every instance member goes through this cast, so it is where a wrapped object of the
        /// wrong type would throw.
        /// </summary>
        private global::RallaLix.Engine.Pdf.Xfdf.XfdfAnnotation Target() => (global::RallaLix.Engine.Pdf.Xfdf.XfdfAnnotation)wrapped;

        /// <summary>
        /// Getters come in pairs: the public method passes the private Read* method to bhb as a
        /// delegate, and the Read* method makes the engine call.
        /// </summary>
        public XfdfAnnotation GetPopup() => bhb(new System.Func<XfdfAnnotation>(ReadPopup));

        /// <summary>
        /// The engine returns its own annotation type, so the result goes through bhb and is then
        /// cast to the wrapper; that cast requires bhb to give back an XfdfAnnotation for this
        /// input.
        /// </summary>
        private XfdfAnnotation ReadPopup() => (XfdfAnnotation)bhb((object)this.Target().GetPopup());

        public System.Collections.Generic.IReadOnlyDictionary<string, string> GetAttributes() => bhb(new System.Func<System.Collections.Generic.IReadOnlyDictionary<string, string>>(ReadAttributes));

        private System.Collections.Generic.IReadOnlyDictionary<string, string> ReadAttributes() => bhb(this.Target().GetAttributes());

        public System.Collections.Generic.IReadOnlyList<float[]> GetInkList() => bhb(new System.Func<System.Collections.Generic.IReadOnlyList<float[]>>(ReadInkList));

        /// <summary>
        /// The projection points =&gt; points passes each float array through as the same
        /// reference, so only the list around them is produced by bhb.
        /// </summary>
        private System.Collections.Generic.IReadOnlyList<float[]> ReadInkList() => bhb<float[], float[]>((System.Collections.Generic.IEnumerable<float[]>)this.Target().GetInkList(), new System.Func<float[], float[]>(points => points));

        public float[] GetQuadPoints() => bhb(new System.Func<float[]>(ReadQuadPoints));

        private float[] ReadQuadPoints() => this.Target().GetQuadPoints();

        public float[] GetRect() => bhb(new System.Func<float[]>(ReadRect));

        private float[] ReadRect() => this.Target().GetRect();

        public float[] GetVertices() => bhb(new System.Func<float[]>(ReadVertices));

        private float[] ReadVertices() => this.Target().GetVertices();

        public int GetPage() => bhb(new System.Func<int>(ReadPage));

        private int ReadPage() => this.Target().GetPage();

        /// <summary>
        /// Static helpers need no wrapped instance, so the lambda captures the arguments and calls
        /// the engine's static methods directly.
        /// </summary>
        public static float[] ParseFloatList(string csv, int expectedLength) => bhb(new System.Func<float[]>(() => global::RallaLix.Engine.Pdf.Xfdf.XfdfAnnotation.ParseFloatList(csv, expectedLength)));

        public static string FormatFloat(float value) => bhb(new System.Func<string>(() => global::RallaLix.Engine.Pdf.Xfdf.XfdfAnnotation.FormatFloat(value)));

        public static string FormatFloatList(float[] values, string separator) => bhb(new System.Func<string>(() => global::RallaLix.Engine.Pdf.Xfdf.XfdfAnnotation.FormatFloatList(values, separator)));

        public string GetAttribute(string name) => bhb(new System.Func<string>(() => this.Target().GetAttribute(name)));

        public string GetContents() => bhb(new System.Func<string>(ReadContents));

        private string ReadContents() => this.Target().GetContents();

        public string GetContentsRichText() => bhb(new System.Func<string>(ReadContentsRichText));

        private string ReadContentsRichText() => this.Target().GetContentsRichText();

        public string GetDefaultAppearance() => bhb(new System.Func<string>(ReadDefaultAppearance));

        private string ReadDefaultAppearance() => this.Target().GetDefaultAppearance();

        public string GetName() => bhb(new System.Func<string>(ReadName));

        private string ReadName() => this.Target().GetName();

        /// <summary>
        /// Declared without new, this hides object.GetType for callers that see the XfdfAnnotation
        /// type and returns the engine's annotation type string; a call through an object reference
        /// still returns the System.Type.
        /// </summary>
        public string GetType() => bhb(new System.Func<string>(ReadType));

        private string ReadType() => this.Target().GetType();

        public void AddGesture(float[] points) => bhb(new System.Action(() => this.Target().AddGesture(points)));

        public void SetAttribute(string name, string value) => bhb(new System.Action(() => this.Target().SetAttribute(name, value)));

        public void SetContents(string contents) => bhb(new System.Action(() => this.Target().SetContents(contents)));

        public void SetContentsRichText(string contentsRichText) => bhb(new System.Action(() => this.Target().SetContentsRichText(contentsRichText)));

        public void SetDefaultAppearance(string defaultAppearance) => bhb(new System.Action(() => this.Target().SetDefaultAppearance(defaultAppearance)));

        public void SetName(string name) => bhb(new System.Action(() => this.Target().SetName(name)));

        public void SetPage(int page) => bhb(new System.Action(() => this.Target().SetPage(page)));

        /// <summary>
        /// A null popup becomes a null engine reference through ?., and any other popup passes its
        /// wrapped engine object rather than the wrapper itself.
        /// </summary>
        public void SetPopup(XfdfAnnotation popup) => bhb(new System.Action(() => this.Target().SetPopup((global::RallaLix.Engine.Pdf.Xfdf.XfdfAnnotation)popup?.wrapped)));

        public void SetQuadPoints(float[] quadPoints) => bhb(new System.Action(() => this.Target().SetQuadPoints(quadPoints)));

        public void SetRect(float[] rect) => bhb(new System.Action(() => this.Target().SetRect(rect)));

        public void SetVertices(float[] vertices) => bhb(new System.Action(() => this.Target().SetVertices(vertices)));
    }

    /// <summary>
    /// Wraps an engine XfdfDocument, exposing its annotations, its fields and the PDF href.
    /// </summary>
    public class XfdfDocument
    {
        internal readonly object wrapped;

        internal XfdfDocument(object target, global::A.A.bab marker) => wrapped = target;
        public override string ToString() => RallaLix.Java.Lang.JObject.ToString(wrapped);
        public override bool Equals(object obj) => obj is XfdfDocument other && Equals(wrapped, other.wrapped);
        public override int GetHashCode() => RallaLix.Java.Lang.JObject.HashCode(wrapped);
        private global::RallaLix.Engine.Pdf.Xfdf.XfdfDocument Target() => (global::RallaLix.Engine.Pdf.Xfdf.XfdfDocument)wrapped;

        /// <summary>
        /// Creates the engine document inside the delegate passed to bhb, then chains to the
        /// internal constructor with a default marker so that the same field is set.
        /// </summary>
        public XfdfDocument() : this((object)bhb(new System.Func<global::RallaLix.Engine.Pdf.Xfdf.XfdfDocument>(() => new global::RallaLix.Engine.Pdf.Xfdf.XfdfDocument())), default(global::A.A.bab))
        {
        }

        public System.Collections.Generic.IReadOnlyList<XfdfAnnotation> GetAnnotations() => bhb(new System.Func<System.Collections.Generic.IReadOnlyList<XfdfAnnotation>>(ReadAnnotations));

        /// <summary>
        /// Each engine annotation in the list is wrapped on its own through bhb and a cast, and the
        /// outer bhb call builds the read-only list from those results.
        /// </summary>
        private System.Collections.Generic.IReadOnlyList<XfdfAnnotation> ReadAnnotations() => bhb<global::RallaLix.Engine.Pdf.Xfdf.XfdfAnnotation, XfdfAnnotation>((System.Collections.Generic.IEnumerable<global::RallaLix.Engine.Pdf.Xfdf.XfdfAnnotation>)this.Target().GetAnnotations(), new System.Func<global::RallaLix.Engine.Pdf.Xfdf.XfdfAnnotation, XfdfAnnotation>(annotation => (XfdfAnnotation)bhb((object)annotation)));

        public System.Collections.Generic.IReadOnlyList<XfdfField> GetFields() => bhb(new System.Func<System.Collections.Generic.IReadOnlyList<XfdfField>>(ReadFields));

        /// <summary>
        /// Follows the same per-item pattern as ReadAnnotations, but casts each engine field to
        /// XfdfField.
        /// </summary>
        private System.Collections.Generic.IReadOnlyList<XfdfField> ReadFields() => bhb<global::RallaLix.Engine.Pdf.Xfdf.XfdfField, XfdfField>((System.Collections.Generic.IEnumerable<global::RallaLix.Engine.Pdf.Xfdf.XfdfField>)this.Target().GetFields(), new System.Func<global::RallaLix.Engine.Pdf.Xfdf.XfdfField, XfdfField>(field => (XfdfField)bhb((object)field)));

        public string GetPdfHref() => bhb(new System.Func<string>(ReadPdfHref));

        private string ReadPdfHref() => this.Target().GetPdfHref();

        public void SetPdfHref(string pdfHref) => bhb(new System.Action(() => this.Target().SetPdfHref(pdfHref)));
    }

    /// <summary>
    /// Has only static methods; the instance members follow the common wrapper pattern, but none of
    /// the Export overloads use them.
    /// </summary>
    public class XfdfExporter
    {
        internal readonly object wrapped;

        internal XfdfExporter(object target, global::A.A.bab marker) => wrapped = target;
        public override string ToString() => RallaLix.Java.Lang.JObject.ToString(wrapped);
        public override bool Equals(object obj) => obj is XfdfExporter other && Equals(wrapped, other.wrapped);
        public override int GetHashCode() => RallaLix.Java.Lang.JObject.HashCode(wrapped);
        private global::RallaLix.Engine.Pdf.Xfdf.XfdfExporter Target() => (global::RallaLix.Engine.Pdf.Xfdf.XfdfExporter)wrapped;

        /// <summary>
        /// A FileInfo is passed to the engine as a new File built from its FullName, and a null
        /// FileInfo is passed on as null.
        /// </summary>
        public static byte[] Export(FileInfo pdfFile) => bhb(new System.Func<byte[]>(() => (byte[])(object)global::RallaLix.Engine.Pdf.Xfdf.XfdfExporter.Export(pdfFile is null ? null : new global::RallaLix.Java.Io.File(pdfFile.FullName))));

        public static byte[] Export(FileInfo pdfFile, XfdfExportOptions options) => bhb(new System.Func<byte[]>(() => (byte[])(object)global::RallaLix.Engine.Pdf.Xfdf.XfdfExporter.Export(pdfFile is null ? null : new global::RallaLix.Java.Io.File(pdfFile.FullName), (global::RallaLix.Engine.Pdf.Xfdf.XfdfExporter.Options)options?.wrapped)));

        public static byte[] Export(FileInfo pdfFile, string password) => bhb(new System.Func<byte[]>(() => (byte[])(object)global::RallaLix.Engine.Pdf.Xfdf.XfdfExporter.Export(pdfFile is null ? null : new global::RallaLix.Java.Io.File(pdfFile.FullName), password)));

        /// <summary>
        /// A .NET Stream is adapted by InputStreamFromStream, and a null stream is passed as a
        /// typed null InputStream so that the call stays unambiguous.
        /// </summary>
        public static byte[] Export(Stream @in) => bhb(new System.Func<byte[]>(() => (byte[])(object)global::RallaLix.Engine.Pdf.Xfdf.XfdfExporter.Export(@in is null ? (InputStream)null : new InputStreamFromStream(@in))));

        public static byte[] Export(Stream @in, XfdfExportOptions options) => bhb(new System.Func<byte[]>(() => (byte[])(object)global::RallaLix.Engine.Pdf.Xfdf.XfdfExporter.Export(@in is null ? (InputStream)null : new InputStreamFromStream(@in), (global::RallaLix.Engine.Pdf.Xfdf.XfdfExporter.Options)options?.wrapped)));

        public static byte[] Export(Stream @in, string password) => bhb(new System.Func<byte[]>(() => (byte[])(object)global::RallaLix.Engine.Pdf.Xfdf.XfdfExporter.Export(@in is null ? (InputStream)null : new InputStreamFromStream(@in), password)));

        /// <summary>
        /// The cast through object reinterprets the same byte[] as sbyte[] without copying, which
        /// the CLR allows between these element types; the returned sbyte[] is reinterpreted back
        /// to byte[] in the same way.
        /// </summary>
        public static byte[] Export(byte[] pdfBytes) => bhb(new System.Func<byte[]>(() => (byte[])(object)global::RallaLix.Engine.Pdf.Xfdf.XfdfExporter.Export((sbyte[])(object)pdfBytes)));

        public static byte[] Export(byte[] pdfBytes, XfdfExportOptions options) => bhb(new System.Func<byte[]>(() => (byte[])(object)global::RallaLix.Engine.Pdf.Xfdf.XfdfExporter.Export((sbyte[])(object)pdfBytes, (global::RallaLix.Engine.Pdf.Xfdf.XfdfExporter.Options)options?.wrapped)));

        public static byte[] Export(byte[] pdfBytes, string password) => bhb(new System.Func<byte[]>(() => (byte[])(object)global::RallaLix.Engine.Pdf.Xfdf.XfdfExporter.Export((sbyte[])(object)pdfBytes, password)));

        /// <summary>
        /// Unlike the overloads that return byte[], this one gives the engine an output File built
        /// from xfdfOutputFile.FullName, and the method returns nothing.
        /// </summary>
        public static void Export(FileInfo pdfFile, XfdfExportOptions options, FileInfo xfdfOutputFile) => bhb(new System.Action(() => global::RallaLix.Engine.Pdf.Xfdf.XfdfExporter.Export(pdfFile is null ? null : new global::RallaLix.Java.Io.File(pdfFile.FullName), (global::RallaLix.Engine.Pdf.Xfdf.XfdfExporter.Options)options?.wrapped, xfdfOutputFile is null ? null : new global::RallaLix.Java.Io.File(xfdfOutputFile.FullName))));

        /// <summary>
        /// The caller's Stream is adapted by OutputStreamToStream, so the engine writes into it; a
        /// null stream is passed as a typed null OutputStream.
        /// </summary>
        public static void Export(byte[] pdfBytes, XfdfExportOptions options, Stream @out) => bhb(new System.Action(() => global::RallaLix.Engine.Pdf.Xfdf.XfdfExporter.Export((sbyte[])(object)pdfBytes, (global::RallaLix.Engine.Pdf.Xfdf.XfdfExporter.Options)options?.wrapped, @out is null ? (OutputStream)null : new OutputStreamToStream(@out))));
    }

    /// <summary>
    /// Wraps the engine's XfdfExporter.Options; Export unwraps it through options?.wrapped, so a
    /// null options object reaches the engine as null.
    /// </summary>
    public class XfdfExportOptions
    {
        internal readonly object wrapped;

        internal XfdfExportOptions(object target, global::A.A.bab marker) => wrapped = target;
        public override string ToString() => RallaLix.Java.Lang.JObject.ToString(wrapped);
        public override bool Equals(object obj) => obj is XfdfExportOptions other && Equals(wrapped, other.wrapped);
        public override int GetHashCode() => RallaLix.Java.Lang.JObject.HashCode(wrapped);
        private global::RallaLix.Engine.Pdf.Xfdf.XfdfExporter.Options Target() => (global::RallaLix.Engine.Pdf.Xfdf.XfdfExporter.Options)wrapped;

        /// <summary>
        /// Builds a fresh engine Options object through bhb and wraps it, just as the XfdfDocument
        /// constructor builds its document.
        /// </summary>
        public XfdfExportOptions() : this((object)bhb(new System.Func<global::RallaLix.Engine.Pdf.Xfdf.XfdfExporter.Options>(() => new global::RallaLix.Engine.Pdf.Xfdf.XfdfExporter.Options())), default(global::A.A.bab))
        {
        }

        /// <summary>
        /// Fluent setters: the engine returns an Options object, which is converted to a wrapper
        /// through bhb and a cast, so callers can chain Ids, Password and Types.
        /// </summary>
        public XfdfExportOptions Ids(string idsCsv) => bhb(new System.Func<XfdfExportOptions>(() => (XfdfExportOptions)bhb((object)this.Target().Ids(idsCsv))));

        public XfdfExportOptions Password(string password) => bhb(new System.Func<XfdfExportOptions>(() => (XfdfExportOptions)bhb((object)this.Target().Password(password))));

        public XfdfExportOptions Types(string typesCsv) => bhb(new System.Func<XfdfExportOptions>(() => (XfdfExportOptions)bhb((object)this.Target().Types(typesCsv))));
    }
}
