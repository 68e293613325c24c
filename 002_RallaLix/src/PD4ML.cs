using RallaLix.Dom;
using RallaLix.Java.Io;
using RallaLix.Java.Net;
using RallaLix.Java.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace RallaLix {
    public partial class PD4ML {

        /// <summary>
        /// Typed as object, so Wrapped() must cast it; the internal constructor accepts any object,
        /// and the cast throws InvalidCastException when the stored value is not a
        /// RallaLix.Engine.PD4ML.
        /// </summary>
        internal readonly object wrapped;
        public const string DefaultEngine = "v42";

        /// <summary>
        /// Backing field for Engine. It stays null after the parameterless constructor and the
        /// internal one. The LayoutEngine constructor first sets it from baa.bgq.M(), and
        /// UseHtmlRenderer then overwrites it with engine.ToString().
        /// </summary>
        private string engineName;
        /// <summary>
        /// The token argument is not stored and engineName is not set here, so instances created
        /// directly through this constructor report a null Engine.
        /// </summary>
        internal PD4ML(object wrapped, global::A.A.bab token) {
            this.wrapped = wrapped;
        }
        /// <summary>
        /// Wraps the given engine object, or a new engine converter when none is given, and records
        /// the engine name.
        /// </summary>
        private PD4ML(object wrapped, global::A.A.bab token, string engine) : this(wrapped ?? global::A.A.bhb<RallaLix.Engine.PD4ML>(() => new RallaLix.Engine.PD4ML()), token) {
            engineName = engine;
        }
        public override string ToString() {
            return RallaLix.Java.Lang.JObject.ToString(wrapped);
        }
        public override bool Equals(object obj) {
            PD4ML other = obj as PD4ML;
            // Equality depends only on the wrapped engine objects through object.Equals, so two
            // wrappers around the same engine compare equal; engineName plays no part.
            return other != null && object.Equals(wrapped, other.wrapped);
        }
        public override int GetHashCode() {
            return RallaLix.Java.Lang.JObject.HashCode(wrapped);
        }
        [SpecialName]
        private RallaLix.Engine.PD4ML Wrapped() {
            return (RallaLix.Engine.PD4ML)wrapped;
        }
        public PD4ML() : this(null, null, null) { }
        /// <summary>
        /// The constructor chain runs first, creating a new engine and storing the name from
        /// baa.bgq.M(). UseHtmlRenderer then replaces that name and throws ArgumentNullException
        /// for a null engine.
        /// </summary>
        public PD4ML(LayoutEngine engine) : this(null, null, baa.bgq.M()) {
            UseHtmlRenderer(engine);
        }
        public string Engine { get { return engineName; } private set { engineName = value; } }
        public Document GetDocument() {
            return global::A.A.bhb((System.Func<Document>)GetDocumentCore);
        }
        public Layout Layout() {
            return global::A.A.bhb((System.Func<Layout>)LayoutCore);
        }
        public void UseHtmlRenderer(string engine, int? htmlWidth = null, IDictionary<string, string> parameters = null) {
            // The string is resolved through LayoutEngine.ValueOf, and the null check and the
            // engine call are done by the LayoutEngine overload.
            UseHtmlRenderer(LayoutEngine.ValueOf(engine), htmlWidth, parameters);
        }
        public void UseHtmlRenderer(LayoutEngine engine, int? htmlWidth = null, IDictionary<string, string> parameters = null) {
            ArgumentNullException.ThrowIfNull(engine, baa.bgq.aX());
            // Three engine overloads are chosen from what was supplied. If parameters is non-null,
            // the full overload is used, with a missing width sent as -1 and the dictionary
            // converted through A.A.bhb. Otherwise a width selects the two-argument overload, and
            // with neither the one-argument form is used. For example, htmlWidth 800 and no
            // parameters calls UseHtmlRenderer(engine, 800), while parameters with no width sends
            // -1.
            global::A.A.bhb((System.Action)delegate {
                if (parameters != null) {
                    Wrapped().UseHtmlRenderer(engine._layout_engine, htmlWidth ?? -1, global::A.A.bhb(parameters));
                } else if (htmlWidth.HasValue) {
                    Wrapped().UseHtmlRenderer(engine._layout_engine, htmlWidth.GetValueOrDefault());
                } else {
                    Wrapped().UseHtmlRenderer(engine._layout_engine);
                }
            });
            // Engine is assigned only after the delegated call has returned, so it records the
            // engine most recently passed through this method.
            Engine = engine.ToString();
        }
        public void ReadHTML(string pathOrUrl, string encoding = null) {
            // The location is converted before the delegate is built, so Runtime.ToUrl runs
            // outside the A.A.bhb wrapper.
            URL location = Runtime.ToUrl(pathOrUrl);
            global::A.A.bhb((System.Action)delegate {
                // A null encoding selects the engine overload without an encoding argument rather
                // than passing null through.
                if (encoding == null) {
                    Wrapped().ReadHTML(location);
                } else {
                    Wrapped().ReadHTML(location, encoding);
                }
            });
        }
        public void ReadHTML(Uri url, string encoding = null) {
            // An absolute Uri is sent as its escaped AbsoluteUri, and a relative one as its
            // OriginalString, which Runtime.ToUrl then resolves. A null url throws
            // NullReferenceException here.
            ReadHTML(url.IsAbsoluteUri ? url.AbsoluteUri : url.OriginalString, encoding);
        }
        public void ReadHTML(FileInfo file, string encoding = null) {
            ReadHTML(file.FullName, encoding);
        }
        public void ReadHTML(byte[] html, string baseUrl = null, string encoding = null) {
            // The base URL is converted only when given, and this conversion also runs outside the
            // wrapper.
            URL baseLocation = baseUrl == null ? null : Runtime.ToUrl(baseUrl);
            // The cast through object reinterprets the byte[] as sbyte[], which the runtime
            // permits for same-sized element types. The stream therefore reads the caller's array,
            // and the caller should not change it before the engine has read it.
            ByteArrayInputStream stream = new ByteArrayInputStream((sbyte[])(object)html);
            global::A.A.bhb((System.Action)delegate {
                // Supplying only an encoding still takes the third branch with a null base
                // location. For example, baseUrl null and encoding set calls ReadHTML(stream,
                // null, encoding).
                if (baseUrl == null && encoding == null) {
                    Wrapped().ReadHTML(stream);
                } else if (encoding == null) {
                    Wrapped().ReadHTML(stream, baseLocation);
                } else {
                    Wrapped().ReadHTML(stream, baseLocation, encoding);
                }
            });
        }
        public void ReadHTML(Stream html, string baseUrl = null, string encoding = null) {
            // The whole stream is read into memory from its current position to the end before
            // parsing starts. The caller's stream is not closed.
            ReadHTML(ReadAllBytes(html), baseUrl, encoding);
        }
        public void ReadHtmlString(string html, string baseUrl = null) {
            // The string is always encoded as UTF-8 bytes and passed with the encoding name from
            // baa.bgq.ax(), so any charset declared inside the HTML is not what selects these
            // bytes.
            ReadHTML(System.Text.Encoding.UTF8.GetBytes(html), baseUrl, baa.bgq.ax());
        }
        public void ReadEML(string pathOrUrl) {
            URL location = Runtime.ToUrl(pathOrUrl);
            global::A.A.bhb((System.Action)delegate {
                Wrapped().ReadEML(location);
            });
        }
        public void ReadEML(Uri url) {
            ReadEML(url.IsAbsoluteUri ? url.AbsoluteUri : url.OriginalString);
        }
        public void ReadEML(FileInfo file) {
            ReadEML(file.FullName);
        }
        public void ReadEML(byte[] message) {
            // Unlike ReadHTML(byte[]), the input stream is created inside the wrapped delegate,
            // with the same sbyte[] reinterpretation.
            global::A.A.bhb((System.Action)delegate {
                Wrapped().ReadEML(new ByteArrayInputStream((sbyte[])(object)message));
            });
        }
        public void ReadEML(Stream message) {
            // Same buffering as ReadHTML(Stream): the message is read fully from the stream's
            // current position before the engine sees it.
            ReadEML(ReadAllBytes(message));
        }
        public void ReadMHT(string pathOrUrl) {
            URL location = Runtime.ToUrl(pathOrUrl);
            global::A.A.bhb((System.Action)delegate {
                Wrapped().ReadMHT(location);
            });
        }
        public void ReadMHT(Uri url) {
            ReadMHT(url.IsAbsoluteUri ? url.AbsoluteUri : url.OriginalString);
        }
        public void ReadMHT(FileInfo file) {
            ReadMHT(file.FullName);
        }
        public void ReadMHT(byte[] page) {
            global::A.A.bhb((System.Action)delegate {
                // The page bytes are passed as sbyte[] without a conversion loop, like the EML and
                // HTML byte-array readers.
                Wrapped().ReadMHT(new ByteArrayInputStream((sbyte[])(object)page));
            });
        }
        public void ReadMHT(Stream page) {
            ReadMHT(ReadAllBytes(page));
        }
        public void AddStyle(Uri stylesheet, bool overrideDocumentStyles) {
            // The Uri is reduced to a string in the same absolute-or-original way as the readers,
            // then converted with Runtime.ToUrl outside the wrapper.
            URL location = Runtime.ToUrl(stylesheet.IsAbsoluteUri ? stylesheet.AbsoluteUri : stylesheet.OriginalString);
            global::A.A.bhb((System.Action)delegate {
                Wrapped().AddStyle(location, overrideDocumentStyles);
            });
        }
        /// <summary>
        /// Copies from the current position to the end; an empty or exhausted stream yields an
        /// empty array. Only the temporary buffer is disposed, never the input.
        /// </summary>
        internal static byte[] ReadAllBytes(Stream input) {
            using (MemoryStream buffer = new MemoryStream()) {
                input.CopyTo(buffer);
                return buffer.ToArray();
            }
        }
        public byte[] WritePDF() {
            // The engine writes the PDF into an in-memory buffer through WritePdfTo, and the
            // complete document is returned as one array.
            return Capture(WritePdfTo);
        }
        public byte[] WritePDF(PdfSpec spec) {
            return Capture((System.Action<OutputStream>)delegate (OutputStream output) {
                // A null spec is forwarded to the engine as null. The file and stream overloads
                // avoid this path for null by calling WritePDF() instead.
                Wrapped().WritePDF(output, (RallaLix.Engine.PdfSpec)spec?.wrapped);
            });
        }
        public void WritePDF(string path, PdfSpec spec = null) {
            // Rendering finishes in memory before File.WriteAllBytes creates or overwrites the
            // file, so the file is not touched until the bytes exist.
            System.IO.File.WriteAllBytes(path, spec == null ? WritePDF() : WritePDF(spec));
        }
        public void WritePDF(System.IO.Stream target, PdfSpec spec = null) {
            // The buffered bytes go to the stream in one Write call; the stream is neither flushed
            // nor closed here.
            target.Write(spec == null ? WritePDF() : WritePDF(spec));
        }
        public byte[] WriteDOCX() {
            // Same capture pattern as WritePDF(), with WriteDocxTo as the writer.
            return Capture(WriteDocxTo);
        }
        public void WriteDOCX(string path) {
            System.IO.File.WriteAllBytes(path, WriteDOCX());
        }
        public void WriteDOCX(System.IO.Stream target) {
            target.Write(WriteDOCX());
        }
        public byte[] WriteRTF(bool rtfWmf = false) {
            return Capture((System.Action<OutputStream>)delegate (OutputStream output) {
                // rtfWmf is forwarded unchanged to the engine's RTF writer, and the output is
                // captured in memory like the other formats.
                Wrapped().WriteRTF(output, rtfWmf);
            });
        }
        public void WriteRTF(string path, bool rtfWmf = false) {
            System.IO.File.WriteAllBytes(path, WriteRTF(rtfWmf));
        }
        public void WriteRTF(System.IO.Stream target, bool rtfWmf = false) {
            target.Write(WriteRTF(rtfWmf));
        }
        public byte[][] RenderAsImages(string format) {
            return global::A.A.bhb((System.Func<byte[][]>)delegate {
                // A null result from the engine becomes an empty array. Each page image is
                // reinterpreted as byte[] while a new outer array is built.
                return Array.ConvertAll<sbyte[], byte[]>(Wrapped().RenderAsImages(format) ?? Array.Empty<sbyte[]>(), (sbyte[] image) => (byte[])(object)image);
            });
        }
        public DirectoryInfo RenderAsImages(string directory, string name, string format) {
            // Path.GetFullPath resolves a relative directory against the process's current
            // directory before the engine sees it.
            RallaLix.Java.Io.File target = new RallaLix.Java.Io.File(Path.GetFullPath(directory));
            return new DirectoryInfo
            ((global::A.A.bhb((System.Func<RallaLix.Java.Io.File>)delegate {
                return Wrapped().RenderAsImages(target, name, format);
            }) ?? target).GetPath()
            );
        }
        public byte[][] RenderPng() {
            // Delegates to RenderAsImages with the Constants.PNG24 format, so it returns the same
            // per-page byte arrays.
            return RenderAsImages(Constants.PNG24);
        }
        /// <summary>
        /// Shared by the WritePDF, WriteDOCX and WriteRTF methods. It runs the given writer against
        /// a fresh ByteArrayOutputStream inside A.A.bhb and then hands back the collected bytes, so
        /// each result is held fully in memory.
        /// </summary>
        private static byte[] Capture(System.Action<OutputStream> write) {
            ByteArrayOutputStream buffer = new ByteArrayOutputStream();
            global::A.A.bhb((System.Action)delegate {
                write(buffer);
            });
            // The engine's sbyte[] is returned as byte[] through the same reinterpreting cast used
            // for input.
            return (byte[])(object)buffer.ToByteArray();
        }
        public void SetDynamicData(IDictionary<string, string> map) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().SetDynamicData(global::A.A.bhb(map));
            });
        }
        public void SetRenderingHints(IDictionary<string, string> hints) {
            // A null dictionary stays null for the engine, while an empty one becomes an empty
            // HashMap. Keys and values are boxed as objects because the engine takes
            // HashMap<object, object>. The copy is made before the delegate runs.
            HashMap<object, object> converted = null;
            if (hints != null) {
                converted = new HashMap<object, object>();
                foreach (KeyValuePair<string, string> hint in hints) {
                    converted.Put((object)hint.Key, (object)hint.Value);
                }
            }
            global::A.A.bhb((System.Action)delegate {
                Wrapped().SetRenderingHints(converted);
            });
        }
        public void MonitorProgressWith(System.Action<int, int, string, long> listener) {
            global::A.A.bhb((System.Action)delegate {
                // A null listener is forwarded as null. Otherwise the callback is wrapped in
                // ProgressListenerAdapter so the engine can call it through its own listener
                // interface.
                Wrapped().MonitorProgressWith(listener == null ? null : new ProgressListenerAdapter(listener));
            });
        }
        public PageMargins GetPageMargins(int pageNum, bool imageGeneration) {
            return global::A.A.bhb((System.Func<PageMargins>)delegate {
                // The engine result passes through A.A.bhb and is then cast to the wrapper type; a
                // result of any other type throws InvalidCastException.
                return (PageMargins)global::A.A.bhb((object)Wrapped().GetPageMargins(pageNum, imageGeneration));
            });
        }
        public PageSize GetPageSize(int pageNum) {
            return global::A.A.bhb((System.Func<PageSize>)delegate {
                return (PageSize)global::A.A.bhb((object)Wrapped().GetPageSize(pageNum));
            });
        }
        public bool ApplyLicense(string license) {
            // The license text is forwarded as is, and the engine's boolean answer is returned
            // unchanged.
            return global::A.A.bhb((System.Func<bool>)delegate {
                return Wrapped().ApplyLicense(license);
            });
        }
        public bool GenerateBookmarksFromAnchors() {
            return global::A.A.bhb((System.Func<bool>)GenerateBookmarksFromAnchorsCore);
        }
        public bool GenerateBookmarksFromHeadings() {
            return global::A.A.bhb((System.Func<bool>)GenerateBookmarksFromHeadingsCore);
        }
        public bool IsDemoMode() {
            return global::A.A.bhb((System.Func<bool>)IsDemoModeCore);
        }
        public bool IsGenerateForms() {
            return global::A.A.bhb((System.Func<bool>)IsGenerateFormsCore);
        }
        public bool IsGenerateTooltips() {
            return global::A.A.bhb((System.Func<bool>)IsGenerateTooltipsCore);
        }
        public bool IsHyperlinksDisabled() {
            return global::A.A.bhb((System.Func<bool>)IsHyperlinksDisabledCore);
        }
        public bool IsKeepTrailingBlankPages() {
            return global::A.A.bhb((System.Func<bool>)IsKeepTrailingBlankPagesCore);
        }
        public bool IsPro() {
            return global::A.A.bhb((System.Func<bool>)IsProCore);
        }
        public int GetHeight(int width) {
            // The width goes to the engine unchanged, and the returned height is whatever the
            // engine computes for it.
            return global::A.A.bhb((System.Func<int>)delegate {
                return Wrapped().GetHeight(width);
            });
        }
        public object GetCache() {
            return global::A.A.bhb((System.Func<object>)GetCacheCore);
        }
        public object GetLastRenderInfo(string key) {
            return global::A.A.bhb((System.Func<object>)delegate {
                return global::A.A.B(Wrapped().GetLastRenderInfo(key));
            });
        }
        public short GetFitPageVertically() {
            return global::A.A.bhb((System.Func<short>)GetFitPageVerticallyCore);
        }
        /// <summary>
        /// Static and independent of any instance. Null margins or size are passed to the engine as
        /// null through the ?. access.
        /// </summary>
        public static float PredictScale(PageMargins pageMargins, PageSize pageSize, int userSpace) {
            return global::A.A.bhb((System.Func<float>)delegate {
                return RallaLix.Engine.PD4ML.PredictScale((RallaLix.Engine.PageMargins)pageMargins?._nativeInterface, (RallaLix.Engine.PageSize)pageSize?._nativeInterface, userSpace);
            });
        }
        public static float TranslateToPt(float mm) {
            return global::A.A.bhb((System.Func<float>)delegate {
                return RallaLix.Engine.PD4ML.TranslateToPt(mm);
            });
        }
        public static int PredictPageHeight(PageMargins pageMargins, PageSize pageSize, int userSpace) {
            return global::A.A.bhb((System.Func<int>)delegate {
                return RallaLix.Engine.PD4ML.PredictPageHeight((RallaLix.Engine.PageMargins)pageMargins?._nativeInterface, (RallaLix.Engine.PageSize)pageSize?._nativeInterface, userSpace);
            });
        }
        public static string GetVersion() {
            return global::A.A.bhb((System.Func<string>)delegate {
                return RallaLix.Engine.PD4ML.GetVersion();
            });
        }
        public string Dump(int mode) {
            return global::A.A.bhb((System.Func<string>)delegate {
                return Wrapped().Dump(mode);
            });
        }
        public string GetDocumentTitle() {
            return global::A.A.bhb((System.Func<string>)GetDocumentTitleCore);
        }
        public string GetFormFont() {
            return global::A.A.bhb((System.Func<string>)GetFormFontCore);
        }
        public string GetFormFontCharRange() {
            return global::A.A.bhb((System.Func<string>)GetFormFontCharRangeCore);
        }
        public void AddAllowedResourceLocation(string locations) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().AddAllowedResourceLocation(locations);
            });
        }
        public void AddCustomResourceProvider(string customProviderClassName) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().AddCustomResourceProvider(customProviderClassName);
            });
        }
        public void AddCustomTagHandler(string customTagName, CustomTag implementation) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().AddCustomTagHandler(customTagName, (RallaLix.Engine.CustomTag)implementation?._ref);
            });
        }
        public void AddDocumentActionHandler(string actionType, string javaScript) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().AddDocumentActionHandler(actionType, javaScript);
            });
        }
        public void AddMetadata(string key, string value, bool hide) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().AddMetadata(key, value, hide);
            });
        }
        public void AddMetadata(string namespaceURI, string prefix, string key, string value) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().AddMetadata(namespaceURI, prefix, key, value);
            });
        }
        public void AddStyle(string stylesheet, bool overrideDocumentStyles) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().AddStyle(stylesheet, overrideDocumentStyles);
            });
        }
        public void AdjustHtmlWidth(bool adjust) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().AdjustHtmlWidth(adjust);
            });
        }
        public void ApplyKerning(bool enable) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().ApplyKerning(enable);
            });
        }
        public void AsyncResourceLoader(int threadPoolSize) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().AsyncResourceLoader(threadPoolSize);
            });
        }
        public void EmbedTTFs(bool embed, bool allGlyphs) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().EmbedTTFs(embed, allGlyphs);
            });
        }
        public void EnableHyperlinks(bool enable) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().EnableHyperlinks(enable);
            });
        }
        public void EnableLigatures(bool enable) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().EnableLigatures(enable);
            });
        }
        public void FitPageVertically(int align) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().FitPageVertically(align);
            });
        }
        public void GenerateBookmarksFromAnchors(bool enable) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().GenerateBookmarksFromAnchors(enable);
            });
        }
        public void GenerateBookmarksFromHeadings(bool enable) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().GenerateBookmarksFromHeadings(enable);
            });
        }
        public void GenerateForms(bool enable, string useTtfFont) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().GenerateForms(enable, useTtfFont);
            });
        }
        public void GenerateForms(bool enable, string useTtfFont, string formFontCharRange) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().GenerateForms(enable, useTtfFont, formFontCharRange);
            });
        }
        public void GenerateMulticolumn(int columns, int span, bool millimeters) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().GenerateMulticolumn(columns, span, millimeters);
            });
        }
        public void InjectHtml(string htmlSnippet, bool prependBodyContent) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().InjectHtml(htmlSnippet, prependBodyContent);
            });
        }
        /// <summary>
        /// A null pdf is sent to the engine as null. The page range and the append flag are
        /// forwarded without checks.
        /// </summary>
        public void Merge(PdfDocument pdf, int fromPage, int toPage, bool append) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().Merge((RallaLix.Engine.PdfDocument)pdf?.native, fromPage, toPage, append);
            });
        }
        public void OutputRange(string description) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().OutputRange(description);
            });
        }
        public void OverrideDocumentEncoding(string encoding) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().OverrideDocumentEncoding(encoding);
            });
        }
        public void ProtectPhysicalUnitDimensions(bool keepPhysicalUnitDimensions) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().ProtectPhysicalUnitDimensions(keepPhysicalUnitDimensions);
            });
        }
        public void SetAuthorName(string name) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().SetAuthorName(name);
            });
        }
        public void SetCache(object fontCache) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().SetCache(fontCache);
            });
        }
        public void SetCookie(string name, string value) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().SetCookie(name, value);
            });
        }
        public void SetDocumentTitle(string title) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().SetDocumentTitle(title);
            });
        }
        public void SetErrorPolicy(ErrorPolicy policy) {
            global::A.A.bhb((System.Action)delegate {
                // Only the inner _error_policy value reaches the engine, and a null policy is
                // forwarded as null.
                Wrapped().SetErrorPolicy(policy?._error_policy);
            });
        }
        public void SetHtmlWidth(int width) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().SetHtmlWidth(width);
            });
        }
        public void SetHttpOptions(string proxy, string basicAuthentication) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().SetHttpOptions(proxy, basicAuthentication);
            });
        }
        public void SetInitialPageNumber(int initialPageNumber) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().SetInitialPageNumber(initialPageNumber);
            });
        }
        public void SetLogLevel(int level) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().SetLogLevel(level);
            });
        }
        public void SetPageBackground(string htmlCode) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().SetPageBackground(htmlCode);
            });
        }
        public void SetPageBackground(string htmlCode, string scope) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().SetPageBackground(htmlCode, scope);
            });
        }
        public void SetPageFooter(string htmlCode, int heightPx) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().SetPageFooter(htmlCode, heightPx);
            });
        }
        public void SetPageFooter(string htmlCode, int heightPx, string scope) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().SetPageFooter(htmlCode, heightPx, scope);
            });
        }
        public void SetPageHeader(string htmlCode, int heightPx) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().SetPageHeader(htmlCode, heightPx);
            });
        }
        public void SetPageHeader(string htmlCode, int heightPx, string scope) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().SetPageHeader(htmlCode, heightPx, scope);
            });
        }
        public void SetPageMargins(PageMargins margins) {
            global::A.A.bhb((System.Action)delegate {
                // The wrapper's _nativeInterface is cast to the engine's PageMargins, so a value
                // of another type throws InvalidCastException inside the delegate.
                Wrapped().SetPageMargins((RallaLix.Engine.PageMargins)margins?._nativeInterface);
            });
        }
        public void SetPageMargins(PageMargins margins, string scope) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().SetPageMargins((RallaLix.Engine.PageMargins)margins?._nativeInterface, scope);
            });
        }
        public void SetPageSize(PageSize d) {
            global::A.A.bhb((System.Action)delegate {
                // PageSize follows the same unwrapping as PageMargins, with null forwarded as
                // null.
                Wrapped().SetPageSize((RallaLix.Engine.PageSize)d?._nativeInterface);
            });
        }
        public void SetPageSize(PageSize d, string scope) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().SetPageSize((RallaLix.Engine.PageSize)d?._nativeInterface, scope);
            });
        }
        public void SetParam(string key, string value) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().SetParam(key, value);
            });
        }
        public void SetPermissions(string password, int permissions) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().SetPermissions(password, permissions);
            });
        }
        public void SetPermissions(string password, int permissions, int encryptionMethod) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().SetPermissions(password, permissions, encryptionMethod);
            });
        }
        public void SetSessionID(string sessionID) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().SetSessionID(sessionID);
            });
        }
        public void SetWatermark(string htmlCode, float left, float top, float opacity, float angle, float scale, bool screen, bool print, string scope) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().SetWatermark(htmlCode, left, top, opacity, angle, scale, screen, print, scope);
            });
        }
        public void Terminate() {
            // Goes through the TerminateCore method group rather than an inline delegate; the
            // effect on a running conversion is left to the engine.
            global::A.A.bhb((System.Action)TerminateCore);
        }
        public void TestTermination() {
            global::A.A.bhb((System.Action)TestTerminationCore);
        }
        public void UseHttpRequest(object httpRequest, object httpResponse) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().UseHttpRequest(httpRequest, httpResponse);
            });
        }
        public void UseTTF(string pathToFontDirs) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().UseTTF(pathToFontDirs);
            });
        }
        public void UseTTF(string pathToFontDirs, bool generateFontMappingFileIfMissing) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().UseTTF(pathToFontDirs, generateFontMappingFileIfMissing);
            });
        }
        public void UseTTF(string pathToFontDirs, string fontFileNameFilter) {
            global::A.A.bhb((System.Action)delegate {
                Wrapped().UseTTF(pathToFontDirs, fontFileNameFilter);
            });
        }
        /// <summary>
        /// Adapts a .NET callback to the engine's ProgressListener interface. It keeps the delegate
        /// given to MonitorProgressWith and calls it with the engine's four progress arguments
        /// unchanged.
        /// </summary>
        private class ProgressListenerAdapter : RallaLix.Engine.ProgressListener {
            private readonly Action<int, int, string, long> listener;
            public ProgressListenerAdapter(Action<int, int, string, long> listener) {
                this.listener = listener;
            }
            public void ProgressUpdate(int messageID, int progress, string message, long msec) {
                // When the argument-less A.A.bhb() returns true, the update is dropped and the
                // listener is not called.
                if (global::A.A.bhb())
                    return;
                try {
                    listener(messageID, progress, message, msec);
                } catch (Exception ex) {
                    global::A.A.bhb(ex);
                }
            }
        }
        /// <summary>
        /// Both properties read and write static fields of the engine class, so a change affects
        /// every instance in the process, not just one wrapper.
        /// </summary>
        public static bool disableBatik { get { return RallaLix.Engine.PD4ML.disableBatik; } set { RallaLix.Engine.PD4ML.disableBatik = value; } }
        public static bool disableMathML { get { return RallaLix.Engine.PD4ML.disableMathML; } set { RallaLix.Engine.PD4ML.disableMathML = value; } }
        /// <summary>
        /// The *Core members are bodies for the method-group delegates passed to A.A.bhb by the
        /// public getters above. Each one only calls Wrapped(), so a wrong engine type fails here
        /// with InvalidCastException.
        /// </summary>
        private Document GetDocumentCore() => (Document)global::A.A.bhb((object)Wrapped().GetDocument());
        private Layout LayoutCore() => (Layout)global::A.A.bhb((object)Wrapped().Layout());
        private bool GenerateBookmarksFromAnchorsCore() => Wrapped().GenerateBookmarksFromAnchors();
        private bool GenerateBookmarksFromHeadingsCore() => Wrapped().GenerateBookmarksFromHeadings();
        private bool IsDemoModeCore() => Wrapped().IsDemoMode();
        private bool IsGenerateFormsCore() => Wrapped().IsGenerateForms();
        private bool IsGenerateTooltipsCore() => Wrapped().IsGenerateTooltips();
        private bool IsHyperlinksDisabledCore() => Wrapped().IsHyperlinksDisabled();
        private bool IsKeepTrailingBlankPagesCore() => Wrapped().IsKeepTrailingBlankPages();
        private bool IsProCore() => Wrapped().IsPro();
        private object GetCacheCore() => global::A.A.B(Wrapped().GetCache());
        private short GetFitPageVerticallyCore() => Wrapped().GetFitPageVertically();
        private string GetDocumentTitleCore() => Wrapped().GetDocumentTitle();
        private string GetFormFontCore() => Wrapped().GetFormFont();
        private string GetFormFontCharRangeCore() => Wrapped().GetFormFontCharRange();
        private void TerminateCore() {
            Wrapped().Terminate();
        }
        private void TestTerminationCore() {
            Wrapped().TestTermination();
        }
        /// <summary>
        /// Passed as a method group to Capture by WritePDF(). It writes to the buffer Capture
        /// supplies, never to a caller's stream.
        /// </summary>
        private void WritePdfTo(OutputStream output) {
            Wrapped().WritePDF(output);
        }
        /// <summary>
        /// WriteDOCX() uses this as its Capture callback in the same way.
        /// </summary>
        private void WriteDocxTo(OutputStream output) {
            Wrapped().WriteDOCX(output);
        }
    }
}
