/*
 * Gathers settings from many setter calls, loads one HTML, MHT or EML document into a DOM through
 * an HtmlEngine, and writes it out as PDF, RTF, DOCX or raster images. Most settings must be made
 * before a ReadHTML, ReadMHT or ReadEML call: LoadDocument applies cookies, proxy, queued HTML
 * snippets and dynamic data while it parses, and it throws if this instance already holds a DOM.
 * Queued header, footer, background and watermark snippets are spliced into the HTML text before
 * parsing; the output methods then turn the scoped page sizes and margins into paging options and
 * render. A FontCache created on first use owns the FileCache that fetches resources, and the
 * output methods shut down that cache's thread pool in a finally block. A RenderProgress object
 * lets Terminate cancel work from another thread, and callLog accumulates a text trace of
 * configuration calls.
 */
using RallaLix.Awt;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Net;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Time.Format;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Regex;

namespace RallaLix.Engine
{
	using RallaLix.Engine.Cache;
	using RallaLix.Engine.Fonts;
	using RallaLix.Engine.Html.Doc.Render.To;
	using RallaLix.Engine.Html.Engine;
	using RallaLix.Engine.Html.Engine.Debug;
	using RallaLix.Engine.Html.Engine.Paged;
	using RallaLix.Engine.Html.Engine.Word;
	using RallaLix.Engine.Pdf.Merge;
	using RallaLix.Engine.Util;
	using RallaLix.Engine.Util.GOST;

	/// <summary>
	/// This is the central class of PD4ML, represents a facade to all services provided.
	/// </summary>
	public class PD4ML
	{
		/// <summary>
		/// Capacity of additionalStyles; AddStyle throws once all 40 slots are filled.
		/// </summary>
		private const int MaxAdditionalStyles = 40;

		/// <summary>
		/// Disable Batik completely - neither SVG rendering nor Batik connectivity is possible.
		/// </summary>
		public static bool disableBatik;

		/// <summary>
		/// Disable MathML completely - no MathML rendering available
		/// </summary>
		public static bool disableMathML;

		/// <summary>
		/// Layout engine choice, replaced by UseHtmlRenderer, including with null.
		/// </summary>
		public Constants.LayoutEngine? renderer = Constants.LayoutEngine.v40;

		/// <summary>
		/// Optional overrides read by ApplyRendererParams into the EngineConfig while a document
		/// loads; null skips that step.
		/// </summary>
		public Map<string, string> extraRendererParams;

		private InputStream inputStream;
		private URL baseUrl;
		private URL[] sourceUrls;
		/// <summary>
		/// Marks input already known to be MIME; once set, ReadHTML does not sniff again, which
		/// ends the recursion through ReadMime.
		/// </summary>
		private bool mimeInput;
		private bool emlInput;
		/// <summary>
		/// Target layout width in pixels; -1 means unset, and then GetPixelsPerPoint returns 1.
		/// </summary>
		private int htmlWidthPx = -1;
		private bool adjustHtmlWidth;
		private short fitPageVerticalAlign;
		private string authorName;
		private string documentTitle;
		/// <summary>
		/// Snippets queued by InjectHtml and the header, footer, watermark and background setters,
		/// spliced into the source text by ApplyHtmlIncludes during loading.
		/// </summary>
		private ArrayList<HtmlInclude> htmlIncludes;
		/// <summary>
		/// Page sizes keyed by page scope expression; null until the first SetPageSize, and the key
		/// Ch() stands in for a null scope.
		/// </summary>
		private HashMap<string, PageSize> pageSizesByScope;
		/// <summary>
		/// Page margins keyed by scope, filled in the same way as pageSizesByScope.
		/// </summary>
		private HashMap<string, PageMargins> pageMarginsByScope;
		private string pdfPassword;
		private int pdfPermissions;
		private int pdfEncryptionMethod;
		private Map<string, string> actionHandlers;
		private bool formsEnabled;
		private string formFont;
		private string formFontCharRange;
		/// <summary>
		/// Running trace of configuration calls, started in the constructor with version and system
		/// property values.
		/// </summary>
		private StringBuilder callLog = new StringBuilder();
		private short logLevel;
		/// <summary>
		/// Nullable: code that tests for STRICT calls GetValueOrDefault, so a null policy behaves
		/// as not strict.
		/// </summary>
		private Constants.ErrorPolicy? errorPolicy = Constants.ErrorPolicy.RELAXED;
		/// <summary>
		/// Charset used when decoding input; ReadHTML overwrites it, and a null value leaves the
		/// engine's default charset untouched.
		/// </summary>
		private string documentEncoding = baa.bgq.r();
		private bool bookmarksFromHeadings;
		private bool bookmarksFromAnchors;
		private bool hyperlinksDisabled;
		private bool encodingOverridden;
		/// <summary>
		/// Fixed-size slot array filled front to back by AddStyle.
		/// </summary>
		private RallaLix.Engine.Html.Doc.DocBuilder.AdditionalStyle[] additionalStyles = new RallaLix.Engine.Html.Doc.DocBuilder.AdditionalStyle[MaxAdditionalStyles];
		/// <summary>
		/// Parameters stored by SetParam and AddAllowedResourceLocation; SetParam resets it to null
		/// when it ends up empty, so readers check for null first.
		/// </summary>
		private Properties parameters;
		private Map<string, string> dynamicData;
		private HashMap<string, string> metadata;
		private HashMap<string, string> cookies;
		private string pageRange;
		/// <summary>
		/// Page count of the last output, set by the PDF and image paths and corrected by the merge
		/// step.
		/// </summary>
		private int pageCount;
		private int lastRenderMetric;
		/// <summary>
		/// Width found when AdjustHtmlWidth widened the layout, or measured lazily by
		/// GetLastRenderInfo while still zero.
		/// </summary>
		private int actualHtmlWidth;
		/// <summary>
		/// Status messages gathered across calls and returned as an array by GetLastRenderInfo.
		/// </summary>
		private Vector<StatusMessage> statusMessages;
		private RallaLix.Engine.Html.Doc.Document legacyDocument;
		/// <summary>
		/// Parsed document; non-null after a successful load, and output methods throw while it is
		/// null.
		/// </summary>
		private RallaLix.Engine.Html.Engine.Dom.Document dom;
		private HtmlEngine engine;
		/// <summary>
		/// Last paged result, reused by DumpDocument; cleared after a new parse or a PDF render.
		/// </summary>
		private PagedDocument pagedDocument;
		private object httpRequest;
		private object httpResponse;
		private List<string> customResourceProviders;
		private Map<string, CustomTag> customTagHandlers;
		private int initialPageNumber = 1;
		private Vector<string> fontDirs;
		private bool embedFonts;
		private bool embedAllGlyphs;
		private string sessionId;
		/// <summary>
		/// Multicolumn settings; RenderPdf and Layout apply them only when columns exceeds 1, width
		/// adjustment is off and vertical fitting is zero.
		/// </summary>
		private int columns = 1;
		private float columnSpan = 0f;
		/// <summary>
		/// Document merged with the rendered PDF in RenderPdf; a negative mergeToPage is replaced
		/// there by the document's page count.
		/// </summary>
		private PdfDocument mergeDocument;
		private int mergeFromPage;
		private int mergeToPage;
		private bool mergeAppend;
		private ProgressMeter progressMeter;
		private bool paramOptionEnabled;
		private Auth auth;
		private bool kerning;
		/// <summary>
		/// Distinguishes "never set" from an explicit false, so that kerning defaults to enabled.
		/// </summary>
		private bool kerningSet;
		private bool complexScripts;
		private Map<object, object> renderingHints;
		/// <summary>
		/// Shared font cache; its fileCache field is the resource loader reused by every later
		/// GetFileCache call on this instance.
		/// </summary>
		private FontCache fontCache;
		private string httpProxy;
		private string httpBasicAuthentication;
		/// <summary>
		/// Set by Terminate, cleared at the start of each load, and polled by TestTermination and
		/// by the word model builder.
		/// </summary>
		private bool terminationRequested;
		/// <summary>
		/// Volatile so that Terminate, possibly on another thread, sees the RenderProgress created
		/// by the latest load.
		/// </summary>
		private volatile RenderProgress progress;
		/// <summary>
		/// Thread pool size handed to the FileCache only when GetFileCache first creates it.
		/// </summary>
		private int threadPoolSize;
		private bool keepPhysicalUnitDimensions;
		/// <summary>
		/// Guards ApplyDemoWatermark so repeated Layout or GetDocument calls insert the stamp into
		/// the DOM once.
		/// </summary>
		private bool demoWatermarkApplied;
		private bool mimeWatermarkApplied;
		/// <summary>
		/// Highest progress group reported so far; OnProgress drops updates from lower groups, and
		/// RenderPaged resets it to -1.
		/// </summary>
		private int progressGroup = -1;

		/// <summary>
		/// Namespace prefixes refused by the four-argument AddMetadata; filled once in the static
		/// constructor.
		/// </summary>
		private static Set<string> reservedPrefixes;

		/// <summary>
		/// Runs once per process: it installs the protocol handler factory and builds the reserved
		/// prefix set.
		/// </summary>
		static PD4ML()
		{
			// The platform accepts a URL stream handler factory once per process; a second attempt
			// raises an Error, caught here so the class still initializes.
			try
			{
				URL.SetURLStreamHandlerFactory(new InternalProtocolHandlerFactory());
			}
			catch (RallaLix.Java.Lang.Error)
			{
				// already set
			}
			// Sixteen constant prefixes; Contains compares them with exact case.
			reservedPrefixes = new HashSet<string>((System.Collections.Generic.IEnumerable<string>) Arrays.AsList(new string[] {baa.bgq.BQ(), baa.bgq.Bq(), baa.bgq.BR(), baa.bgq.Br(), baa.bgq.BS(), baa.bgq.Bs(), baa.bgq.ap(), baa.bgq.BT(), baa.bgq.Bt(), baa.bgq.BU(), baa.bgq.Bu(), baa.bgq.BV(), baa.bgq.Bv(), baa.bgq.BW(), baa.bgq.Bw(), baa.bgq.BX()}));
		}

		/// <summary>
		/// Uses the constant M() as the license and log level 0, so the license branch in the main
		/// constructor decides what happens.
		/// </summary>
		public PD4ML() : this(baa.bgq.M(), 0)
		{
		}

		/// <summary>
		/// Records version and system properties into callLog, then chooses how to set up the
		/// license; fonts are embedded by default.
		/// </summary>
		public PD4ML(string license, int loglevel)
		{
			this.logLevel = (short) loglevel;
			this.callLog.Append(baa.bgq.Bx() + GetVersion() + baa.bgq.BY());
			this.callLog.Append(baa.bgq.By() + JSystem.GetProperty(baa.bgq.BZ()) + baa.bgq.BY());
			this.callLog.Append(baa.bgq.Bz() + JSystem.GetProperty(baa.bgq.bA()) + baa.bgq.ba());
			this.callLog.Append(JSystem.GetProperty(baa.bgq.bB()) + baa.bgq.BY());
			this.statusMessages = new Vector<StatusMessage>();
			// Reading this property can throw, and a failure only leaves the line out of the call
			// log.
			try
			{
				this.callLog.Append(baa.bgq.bb() + JSystem.GetProperty(baa.bgq.bC()) + baa.bgq.BY());
			}
			catch (System.Exception)
			{
			}
			// A non-empty license is applied directly; a null license leaves auth null, so
			// IsDemoMode reports true; any other value applies bd() when the file bD() exists, and
			// bE() otherwise.
			if (license != null && JString.Length(license) > 0)
			{
				this.ApplyLicense(license);
			}
			else if (license == null)
			{
				this.callLog.Append(baa.bgq.bc());
			}
			else if (new File(baa.bgq.bD()).Exists())
			{
				this.ApplyLicense(baa.bgq.bd());
			}
			else
			{
				this.ApplyLicense(baa.bgq.bE());
			}
			this.embedFonts = true;
		}

		public PD4ML(int loglevel) : this(baa.bgq.M(), loglevel)
		{
		}

		public PD4ML(string license) : this(license, 0)
		{
		}

		/// <summary>
		/// Builds an Auth from the license text; if that is invalid, the text is tried as a
		/// resource location whose bytes, read as UTF-8, form a second license. Returns true when
		/// the resulting Auth is valid.
		/// </summary>
		public bool ApplyLicense(string license)
		{
			this.auth = new Auth(license);
			if (this.auth.invalid)
			{
				// maybe it is cached...
				try
				{
					// A throwaway FileCache with thread pool size 0 serves only this lookup; it
					// uses the base URL if one has already been set.
					FileCache cache = new FileCache(this, baseUrl == null ? baa.bgq.be() : baseUrl.ToString(), customResourceProviders, httpRequest, httpResponse, parameters, 0, logLevel, errorPolicy);
					this.Log(256, baa.bgq.bF());
					// The license string itself is the key fetched; an empty or null result keeps
					// the first invalid Auth, and an IOException is swallowed.
					sbyte[] v = cache.GetBytes(license, false);
					if (v != null && v.Length != 0)
					{
						this.auth = new Auth(JString.NewString(v, StandardCharsets.UTF_8));
					}
				}
				catch (System.IO.IOException)
				{
					// ignore
				}
			}
			// Log lines carry at most the first 25 characters of the license, so a 60-character
			// license shows 25 of them.
			if (this.auth.invalid)
			{
				string message;
				if (license != null)
				{
					message = baa.bgq.bf() + JString.Substring(license, 0, JMath.Min(JString.Length(license), 25)) + baa.bgq.bG();
				}
				else
				{
					message = baa.bgq.bg();
				}
				this.Log(8, message);
				this.callLog.Append(message);
			}
			else
			{
				// A valid license logs each permission flag from Auth so that the granted features
				// appear in the call log.
				string message = baa.bgq.bf() + JString.Substring(license, 0, JMath.Min(JString.Length(license), 25)) + baa.bgq.bH() + JString.ValueOf(this.auth.IsVersionPermitted()) + baa.bgq.bh() + JString.ValueOf(this.auth.AllowsImage()) + baa.bgq.bI() + JString.ValueOf(this.auth.AllowsPdf()) + baa.bgq.bi() + JString.ValueOf(this.auth.AllowsPdfA1a()) + baa.bgq.bJ() + JString.ValueOf(this.auth.AllowsPdfA1b()) + baa.bgq.bj() + JString.ValueOf(this.auth.AllowsProFeatures()) + baa.bgq.bK() + JString.ValueOf(this.auth.AllowsRtf()) + baa.bgq.BY();
				this.callLog.Append(message);
				this.Log(32, message);
			}
			return !this.auth.invalid;
		}

		/// <summary>
		/// Asks if PD4ML is in demo mode because provided license is invalid.
		/// </summary>
		/// <returns> true, provided license is not valid and PD4ML will run in DEMO mode </returns>
		public bool IsDemoMode()
		{
			// A null auth, from the constructor's null license, counts as demo mode just like an
			// invalid one.
			return auth == null || auth.invalid;
		}

		/// <returns>true if the license allows PRO features and false otherwise</returns>
		public bool IsPro()
		{
			return auth != null && auth.AllowsProFeatures();
		}

		/// <returns> PD4ML version as string. </returns>
		public static string GetVersion()
		{
			// When the version constant ends with bL(), its last eight characters are replaced by
			// bl(); otherwise it is returned unchanged.
			if (JString.EndsWith(baa.bgq.bk(), baa.bgq.bL()))
			{
				return JString.Substring(baa.bgq.bk(), 0, JString.Length(baa.bgq.bk()) - 8) + baa.bgq.bl();
			}
			return baa.bgq.bk();
		}

		/// <returns> Build date of this PD4ML version </returns>
		public static Date GetVersionBuildDate()
		{
			RallaLix.Java.Text.SimpleDateFormat format = new RallaLix.Java.Text.SimpleDateFormat(baa.bgq.bM());
			try
			{
				// Parses the build date constant with the pattern constant bM(); a ParseException
				// leads to the null return below.
				return format.Parse(baa.bgq.bm());
			}
			catch (RallaLix.Java.Text.ParseException)
			{
			}
			return null;
		}

		/// <summary>
		/// Passes width -1, which keeps the current HTML width, and clears any extra renderer
		/// parameters.
		/// </summary>
		public virtual void UseHtmlRenderer(Constants.LayoutEngine? renderer)
		{
			this.UseHtmlRenderer(renderer, -1, null);
		}

		public virtual void UseHtmlRenderer(Constants.LayoutEngine? renderer, int htmlWidth)
		{
			this.UseHtmlRenderer(renderer, htmlWidth, null);
		}

		public virtual void UseHtmlRenderer(Constants.LayoutEngine? renderer, int htmlWidth, Map<string, string> extraRendererParams)
		{
			this.renderer = renderer;
			// A non-positive width leaves htmlWidthPx unchanged instead of letting SetHtmlWidth
			// throw.
			if (htmlWidth > 0)
			{
				this.SetHtmlWidth(htmlWidth);
			}
			// Replaced even with null, which makes ApplyRendererParams skip its overrides on the
			// next load.
			this.extraRendererParams = extraRendererParams;
		}

		/// <summary>
		/// Only records what to merge; RenderPdf does the merging. Without PRO features a status
		/// message is added, and the settings are stored regardless.
		/// </summary>
		public virtual void Merge(PdfDocument pdf, int fromPage, int toPage, bool append)
		{
			if (!this.IsPro())
			{
				this.statusMessages.Add(StatusMessage.GetMessage(6, null));
				if (logLevel > 0)
				{
					JSystem.err.Println(baa.bgq.bN());
				}
			}
			this.mergeDocument = pdf;
			this.mergeFromPage = fromPage;
			this.mergeToPage = toPage;
			this.mergeAppend = append;
		}

		/// <summary>
		/// Can be called from another thread: it flags termination, cancels the current
		/// RenderProgress and clears the font cache, ignoring IO failures there.
		/// </summary>
		public virtual void Terminate()
		{
			terminationRequested = true;
			// Reads the volatile field once into a local, so the null check and the Cancel call
			// act on the same object.
			RenderProgress p = progress;
			if (p != null)
			{
				p.Cancel();
			}
			if (fontCache != null)
			{
				try
				{
					this.fontCache.ClearCache();
				}
				catch (System.IO.IOException)
				{
					// ignore
				}
			}
		}

		/// <summary>
		/// A null encoding and no base URL: documentEncoding becomes null and the charset comes
		/// from a byte order mark or meta sniffing.
		/// </summary>
		public virtual void ReadHTML(InputStream isr)
		{
			this.ReadHTML(isr, null, null);
		}

		/// <summary>
		/// Passes bn(), which ReadHTML answers by taking the charset from system property bC().
		/// </summary>
		public virtual void ReadHTML(InputStream isr, URL base_)
		{
			this.ReadHTML(isr, base_, baa.bgq.bn());
		}

		/// <summary>
		/// Unless the input is already known to be MIME, sniffs up to 8192 leading bytes without
		/// consuming them and diverts MHT or EML input to ReadMime; otherwise stores the stream,
		/// encoding and base URL and loads the document.
		/// </summary>
		public virtual void ReadHTML(InputStream isr, URL base_, string encoding)
		{
			if (isr == null)
			{
				throw new InvokeException(baa.bgq.bO());
			}
			if (!mimeInput)
			{
				// auto detect
				sbyte[] di = new sbyte[8192];
				int n;
				// A markable stream is rewound with Reset; otherwise a PushbackInputStream of the
				// same capacity takes the bytes back and replaces the caller's stream.
				if (isr.MarkSupported())
				{
					isr.Mark(di.Length);
					n = ReadFully(isr, di);
					isr.Reset();
				}
				else
				{
					PushbackInputStream pbis = new PushbackInputStream(isr, di.Length);
					n = ReadFully(pbis, di);
					pbis.Unread(di, 0, n);
					isr = pbis;
				}
				// Sniff returns 0 for plain HTML; 1 means EML, and any other non-zero value is
				// handled as MHT.
				int kind = RallaLix.Engine.Html.Doc.Util.MimeDocument.Sniff(di, n);
				if (kind != 0)
				{
					this.ReadMime(isr, base_, kind == 1);
					return;
				}
			}
			inputStream = isr;
			// With the bn() marker the charset comes from system property bC(), defaulting to r();
			// a failure falls back to r(). A non-null explicit charset also sets
			// encodingOverridden, which turns off meta sniffing.
			if (JString.EqualsIgnoreCase(baa.bgq.bn(), encoding))
			{
				try
				{
					documentEncoding = JSystem.GetProperty(baa.bgq.bC(), baa.bgq.r());
				}
				catch (System.Exception)
				{
					documentEncoding = baa.bgq.r();
				}
			}
			else
			{
				documentEncoding = encoding;
				if (encoding != null)
				{
					encodingOverridden = true;
				}
			}
			baseUrl = base_;
			try
			{
				// A cancellation from Terminate during loading surfaces as
				// ForcedTerminationException.
				LoadDocument();
			}
			catch (RenderProgress.Cancelled)
			{
				throw new ForcedTerminationException();
			}
		}

		public virtual void ReadEML(InputStream isr)
		{
			this.ReadMime(isr, null, true);
		}

		/// <summary>
		/// Presets both MIME flags, so ReadHTML(URL) skips its suffix test and LoadDocument
		/// converts the fetched bytes as EML.
		/// </summary>
		public virtual void ReadEML(URL url)
		{
			mimeInput = true;
			emlInput = true;
			this.ReadHTML(url, null);
		}

		public virtual void ReadMHT(InputStream isr)
		{
			this.ReadMime(isr, null, false);
		}

		/// <summary>
		/// Same as ReadEML(URL) but with emlInput false, so the bytes are converted as MHT.
		/// </summary>
		public virtual void ReadMHT(URL url)
		{
			mimeInput = true;
			emlInput = false;
			this.ReadHTML(url, null);
		}

		/// <summary>
		/// Fills the buffer until it is full or a read returns 0 or less, and returns the number of
		/// bytes read, which is shorter than the buffer for a small stream; for example, a
		/// 3000-byte stream returns 3000 with an 8192-byte buffer.
		/// </summary>
		private static int ReadFully(InputStream @is, sbyte[] buf)
		{
			int @off = 0;
			int n;
			while (@off < buf.Length && (n = @is.Read(buf, @off, buf.Length - @off)) > 0)
			{
				@off += n;
			}
			return @off;
		}

		private string MimeToHtml(sbyte[] t, bool eml)
		{
			return RallaLix.Engine.Html.Doc.Util.MimeDocument.ToHtml(t, eml);
		}

		/// <summary>
		/// Sniffs at most the first 8192 bytes and sets both MIME flags from the result, 1 meaning
		/// EML.
		/// </summary>
		private void DetectMime(sbyte[] t)
		{
			int kind = RallaLix.Engine.Html.Doc.Util.MimeDocument.Sniff(t, JMath.Min(t.Length, 8192));
			this.mimeInput = kind != 0;
			this.emlInput = kind == 1;
		}

		/// <summary>
		/// Reads the whole stream, converts the MIME message to HTML text, and feeds it back to
		/// ReadHTML as UTF-8 bytes with the base URL passed in.
		/// </summary>
		private void ReadMime(InputStream r, URL u, bool eml)
		{
			if (r == null)
			{
				throw new InvokeException(baa.bgq.bO());
			}
			ByteArrayOutputStream b = new ByteArrayOutputStream();
			sbyte[] buf = new sbyte[65536];
			int n;
			while ((n = r.Read(buf)) > 0)
			{
				b.Write(buf, 0, n);
			}
			// Set before the recursive ReadHTML call so that call does not sniff the converted
			// HTML again.
			mimeInput = true;
			string html = this.MimeToHtml(b.ToByteArray(), eml);
			this.ReadHTML(new ByteArrayInputStream(JString.GetBytes(html, StandardCharsets.UTF_8)), u, baa.bgq.ax());
		}

		public virtual void ReadHTML(URL url)
		{
			this.ReadHTML(url, null);
		}

		/// <summary>
		/// Guesses MIME input from the lowercased path suffix unless a flag is already set, applies
		/// the charset rules of the stream overload, and makes the URL both the source and the
		/// base.
		/// </summary>
		public virtual void ReadHTML(URL url, string encoding)
		{
			if (url == null)
			{
				throw new InvokeException(baa.bgq.bo());
			}
			if (!mimeInput)
			{
				// A URL without a path is compared as the constant M().
				string urlPath = url.GetPath() == null ? baa.bgq.M() : JString.ToLowerCase(url.GetPath(), Locale.ROOT);
				emlInput = JString.EndsWith(urlPath, baa.bgq.bP());
				// The bP() suffix marks EML; it and two more suffixes mark MIME input in general.
				mimeInput = emlInput || JString.EndsWith(urlPath, baa.bgq.bp()) || JString.EndsWith(urlPath, baa.bgq.bQ());
			}
			if (JString.EqualsIgnoreCase(baa.bgq.bn(), encoding))
			{
				try
				{
					documentEncoding = JSystem.GetProperty(baa.bgq.bC(), baa.bgq.r());
				}
				catch (System.Exception)
				{
					documentEncoding = baa.bgq.r();
				}
			}
			else
			{
				documentEncoding = encoding;
				if (encoding != null)
				{
					encodingOverridden = true;
				}
			}

			// A non-empty sourceUrls tells LoadDocument to fetch the bytes through the resource
			// loader rather than from inputStream.
			sourceUrls = new URL[1];
			sourceUrls[0] = url;
			baseUrl = url;
			try
			{
				LoadDocument();
			}
			catch (RenderProgress.Cancelled)
			{
				throw new ForcedTerminationException();
			}
		}

		/// <summary>
		/// Sets the logging level. If not invoked, the default level is 0 (zero) and no logging occurs.
		/// </summary>
		/// <param name="level"> </param>
		public virtual void SetLogLevel(int level)
		{
			this.logLevel = (short) level;
		}

		public virtual void SetErrorPolicy(Constants.ErrorPolicy? policy)
		{
			this.errorPolicy = policy;
		}

		/// <summary>
		/// Checks that a local or file-style font location exists and appends it to fontDirs;
		/// locations starting with br(), bS() or bs() are appended without a file system check. A
		/// null argument or M() only logs.
		/// </summary>
		public virtual void UseTTF(string pathToFontDirs)
		{
			if (pathToFontDirs == null || baa.bgq.M().Equals(pathToFontDirs))
			{
				this.Log(16, baa.bgq.bq());
				return;
			}
			if (logLevel > 0 && !this.IsPro())
			{
				this.Log(16, baa.bgq.bR());
			}
			string pl = JString.ToLowerCase(pathToFontDirs, Locale.ROOT);
			// Comparing against the lowercased copy makes the prefix test case-insensitive, while
			// the original text is what gets stored.
			if (!JString.StartsWith(pl, baa.bgq.br()) && !JString.StartsWith(pl, baa.bgq.bS()) && !JString.StartsWith(pl, baa.bgq.bs()))
			{
				if (JString.StartsWith(pl, baa.bgq.bT()))
				{
					try
					{
						// For the bT() form the text is parsed as a URL and its path must exist; a
						// malformed URL is reported as FileNotFoundException.
						URL url = new URL(pathToFontDirs);
						if (!new File(url.GetPath()).Exists())
						{
							throw new System.IO.FileNotFoundException(url.GetPath() + baa.bgq.bt());
						}
					}
					catch (MalformedURLException mue)
					{
						throw new System.IO.FileNotFoundException(JThrowable.GetMessage(mue));
					}
				}
				else
				{
					File ff = new File(pathToFontDirs);
					if (!ff.Exists())
					{
						throw new System.IO.FileNotFoundException(ff.GetAbsolutePath() + baa.bgq.bt());
					}
					// Local paths are stored in absolute form, so a relative path is resolved
					// against the current directory here.
					pathToFontDirs = ff.GetAbsolutePath();
				}
			}
			this.callLog.Append(baa.bgq.bU() + pathToFontDirs + baa.bgq.BY());
			// fontDirs only reaches a FontCache when GetFileCache creates one, so a directory
			// added after that point does not affect the existing cache.
			if (this.fontDirs == null)
			{
				this.fontDirs = new Vector<string>();
			}
			this.fontDirs.AddElement(pathToFontDirs);
		}

		/// <summary>
		/// Same checks as the one-argument form; a directory lacking the bu() properties file can
		/// have it generated in place, and generation errors become FileNotFoundException.
		/// </summary>
		public virtual void UseTTF(string pathToFontDirs, bool generateFontMappingFileIfMissing)
		{
			if (pathToFontDirs == null || baa.bgq.M().Equals(pathToFontDirs))
			{
				this.Log(16, baa.bgq.bq());
				return;
			}
			if (logLevel > 0 && !this.IsPro())
			{
				this.Log(16, baa.bgq.bR());
			}
			string pl = JString.ToLowerCase(pathToFontDirs, Locale.ROOT);
			if (!JString.StartsWith(pl, baa.bgq.br()) && !JString.StartsWith(pl, baa.bgq.bS()) && !JString.StartsWith(pl, baa.bgq.bs()))
			{
				if (JString.StartsWith(pl, baa.bgq.bT()))
				{
					try
					{
						URL url = new URL(pathToFontDirs);
						File ff = new File(url.GetPath());
						if (!ff.Exists())
						{
							throw new System.IO.FileNotFoundException(url.GetPath() + baa.bgq.bt());
						}
						if (generateFontMappingFileIfMissing && ff.IsDirectory() && !(new File(ff, baa.bgq.bu())).Exists())
						{
							try
							{
								FontCache.GenerateFontPropertiesFile(ff.GetAbsolutePath(), ff.GetAbsolutePath(), null, logLevel, false);
							}
							catch (System.IO.IOException ioe)
							{
								throw new System.IO.FileNotFoundException(JThrowable.GetMessage(ioe));
							}
						}
					}
					catch (MalformedURLException mue)
					{
						throw new System.IO.FileNotFoundException(JThrowable.GetMessage(mue));
					}
				}
				else
				{
					File ff = new File(pathToFontDirs);
					if (!ff.Exists())
					{
						throw new System.IO.FileNotFoundException(pathToFontDirs + baa.bgq.bt());
					}
					if (generateFontMappingFileIfMissing && ff.IsDirectory() && !(new File(ff, baa.bgq.bu())).Exists())
					{
						try
						{
							FontCache.GenerateFontPropertiesFile(ff.GetAbsolutePath(), ff.GetAbsolutePath(), null, logLevel, false);
						}
						catch (System.IO.IOException ioe)
						{
							throw new System.IO.FileNotFoundException(JThrowable.GetMessage(ioe));
						}
					}
					pathToFontDirs = ff.GetAbsolutePath();
				}
			}
			this.callLog.Append(baa.bgq.bV() + pathToFontDirs + baa.bgq.BY());
			if (this.fontDirs == null)
			{
				this.fontDirs = new Vector<string>();
			}
			this.fontDirs.AddElement(pathToFontDirs);
		}

		/// <summary>
		/// Builds a font mapping file for the given file name filter in the directory named by
		/// system property bw() and appends that file, rather than the font directory, to fontDirs.
		/// </summary>
		public virtual void UseTTF(string pathToFontDirs, string fontFileNameFilter)
		{
			if (pathToFontDirs == null || baa.bgq.M().Equals(pathToFontDirs))
			{
				this.Log(16, baa.bgq.bq());
				return;
			}
			if (logLevel > 0 && !this.IsPro())
			{
				this.Log(16, baa.bgq.bR());
			}
			this.callLog.Append(baa.bgq.bU() + pathToFontDirs + baa.bgq.bv() + fontFileNameFilter + baa.bgq.bW());
			File fileMappingFile = null;
			// Lowercased without Locale.ROOT, unlike the other two overloads.
			string pl = JString.ToLowerCase(pathToFontDirs);
			if (!JString.StartsWith(pl, baa.bgq.br()) && !JString.StartsWith(pl, baa.bgq.bS()) && !JString.StartsWith(pl, baa.bgq.bs()))
			{
				if (JString.StartsWith(pl, baa.bgq.bT()))
				{
					try
					{
						URL url = new URL(pathToFontDirs);
						File ff = new File(url.GetPath());
						if (!ff.Exists())
						{
							throw new System.IO.FileNotFoundException(url.GetPath() + baa.bgq.bt());
						}
						if (ff.IsDirectory())
						{
							// The file name joins the filter with the hash code of the lowercased
							// path, so the same filter on two directories yields two different
							// mapping files; an existing file is reused and not regenerated.
							fileMappingFile = new File(new File(JSystem.GetProperty(baa.bgq.bw())), fontFileNameFilter + baa.bgq.bX() + JObject.HashCodeOf((object) JString.ToLowerCase(url.GetPath(), Locale.ROOT)).ToString() + baa.bgq.bx());
							if (!fileMappingFile.Exists())
							{
								try
								{
									FontCache.GenerateFontPropertiesFile(ff.GetAbsolutePath(), fileMappingFile.GetAbsolutePath(), fontFileNameFilter, logLevel, false);
								}
								catch (System.IO.IOException ioe)
								{
									throw new System.IO.FileNotFoundException(JThrowable.GetMessage(ioe));
								}
							}
						}
					}
					catch (MalformedURLException mue)
					{
						throw new System.IO.FileNotFoundException(JThrowable.GetMessage(mue));
					}
				}
				else
				{
					File ff = new File(pathToFontDirs);
					if (!ff.Exists())
					{
						throw new System.IO.FileNotFoundException(pathToFontDirs + baa.bgq.bt());
					}
					if (ff.IsDirectory())
					{
						fileMappingFile = new File(new File(JSystem.GetProperty(baa.bgq.bw())), fontFileNameFilter + baa.bgq.bX() + JObject.HashCodeOf((object) JString.ToLowerCase(ff.GetPath(), Locale.ROOT)).ToString() + baa.bgq.bx());
						if (!fileMappingFile.Exists())
						{
							try
							{
								FontCache.GenerateFontPropertiesFile(ff.GetAbsolutePath(), fileMappingFile.GetAbsolutePath(), fontFileNameFilter, logLevel, false);
							}
							catch (System.IO.IOException ioe)
							{
								throw new System.IO.FileNotFoundException(JThrowable.GetMessage(ioe));
							}
						}
					}
				}
			}
			// When the location matched one of the prefix constants, or was not a directory, no
			// mapping file exists and nothing is added.
			if (fileMappingFile != null && fileMappingFile.Exists())
			{
				if (this.fontDirs == null)
				{
					this.fontDirs = new Vector<string>();
				}
				this.fontDirs.AddElement(fileMappingFile.GetPath());
			}
		}

		/// <param name="embed"> if true, TTF fonts found in the declared directories are embedded into output PDF </param>
		/// <param name="allGlyphs"> when enabled, all glyphs are embedded instead of a subset </param>
		public virtual void EmbedTTFs(bool embed, bool allGlyphs)
		{
			// Both flags reach the FontCache only when GetFileCache creates it.
			this.callLog.Append(baa.bgq.bY() + JString.ValueOf(embed) + baa.bgq.Ba() + JString.ValueOf(allGlyphs) + baa.bgq.BY());
			this.embedFonts = embed;
			this.embedAllGlyphs = allGlyphs;
		}

		/// <summary>
		/// Enables or disables form generation.
		/// </summary>
		/// <param name="enable"> </param>
		/// <param name="useTtfFont"> </param>
		public virtual void GenerateForms(bool enable, string useTtfFont)
		{
			// Without PRO features a warning goes to standard error when logging is on; the
			// settings are stored either way.
			this.callLog.Append(baa.bgq.by() + JString.ValueOf(enable) + baa.bgq.Ba() + useTtfFont + baa.bgq.BY());
			if (logLevel > 0 && !this.IsPro())
			{
				JSystem.err.Println(baa.bgq.bZ());
			}
			this.formsEnabled = enable;
			this.formFont = useTtfFont;
		}

		/// <param name="enable"> </param>
		/// <param name="useTtfFont"> </param>
		/// <param name="formFontCharRange"> </param>
		public virtual void GenerateForms(bool enable, string useTtfFont, string formFontCharRange)
		{
			this.callLog.Append(baa.bgq.by() + JString.ValueOf(enable) + baa.bgq.Ba() + useTtfFont + baa.bgq.bv() + formFontCharRange + baa.bgq.bW());
			if (logLevel > 0 && !this.IsPro())
			{
				JSystem.err.Println(baa.bgq.bZ());
			}
			this.formsEnabled = enable;
			this.formFont = useTtfFont;
			this.formFontCharRange = formFontCharRange;
		}

		public virtual bool IsGenerateForms()
		{
			return formsEnabled;
		}

		public virtual string GetFormFont()
		{
			return formFont;
		}

		public virtual string GetFormFontCharRange()
		{
			return formFontCharRange;
		}

		/// <param name="columns"> number of columns to generate on each output page </param>
		/// <param name="span"> span between each two columns, measured in mm or pt (if millimeters == false) </param>
		/// <param name="millimeters"> when false, span will be treated as a pt, otherwise mm value used </param>
		public virtual void GenerateMulticolumn(int columns, int span, bool millimeters)
		{
			// The span is logged in its raw unit, with a suffix constant choosing between the two
			// unit labels.
			this.callLog.Append(baa.bgq.bz() + columns.ToString() + baa.bgq.Ba() + span.ToString() + (millimeters ? baa.bgq.BH() : baa.bgq.Bi()) + baa.bgq.BY());
			if (logLevel > 0 && !this.IsPro())
			{
				JSystem.err.Println(baa.bgq.CA());
			}
			// A column count below 1 is raised to 1, so 0 or -3 means a single column, which
			// RenderPdf treats as no multicolumn layout.
			this.columns = JMath.Max(1, columns);
			// Millimetres are converted through TranslateToPt, so a span of 5 mm becomes about
			// 14.2 pt.
			if (millimeters)
			{
				this.columnSpan = TranslateToPt(span);
			}
			else
			{
				this.columnSpan = span;
			}
		}

		/// <summary>
		/// Both objects are only handed to the FileCache when it is created, so they have to be set
		/// before the first load.
		/// </summary>
		public virtual void UseHttpRequest(object httpRequest, object httpResponse)
		{
			this.callLog.Append(baa.bgq.Ca());
			this.httpRequest = httpRequest;
			this.httpResponse = httpResponse;
		}

		/// <summary>
		/// Class names are kept in order and passed to the FileCache when it is created.
		/// </summary>
		public virtual void AddCustomResourceProvider(string customProviderClassName)
		{
			this.callLog.Append(baa.bgq.CB() + customProviderClassName + baa.bgq.BY());
			if (this.customResourceProviders == null)
			{
				this.customResourceProviders = new ArrayList<string>();
			}
			this.customResourceProviders.Add(customProviderClassName);
		}

		public virtual void AddCustomTagHandler(string customTagName, CustomTag implementation)
		{
			this.callLog.Append(baa.bgq.Cb() + customTagName + baa.bgq.BY());
			if (this.customTagHandlers == null)
			{
				this.customTagHandlers = new HashMap<string, CustomTag>();
			}
			// A later handler for the same tag name replaces the earlier one, and LoadDocument
			// lets these handlers replace the built-in tags.
			this.customTagHandlers.Put(customTagName, implementation);
		}

		/// <summary>
		/// Headings and anchors are mutually exclusive sources: enabling one disables the other,
		/// and disabling headings turns anchors on.
		/// </summary>
		public virtual void GenerateBookmarksFromHeadings(bool enable)
		{
			this.callLog.Append(baa.bgq.CC() + JString.ValueOf(enable) + baa.bgq.BY());
			this.bookmarksFromHeadings = enable;
			this.bookmarksFromAnchors = !enable;
		}

		/// <summary>
		/// Mirror of the heading setter: GenerateBookmarksFromAnchors(false) turns heading
		/// bookmarks on.
		/// </summary>
		public virtual void GenerateBookmarksFromAnchors(bool enable)
		{
			this.callLog.Append(baa.bgq.Cc() + JString.ValueOf(enable) + baa.bgq.BY());
			this.bookmarksFromAnchors = enable;
			this.bookmarksFromHeadings = !enable;
		}

		public virtual bool GenerateBookmarksFromHeadings()
		{
			return bookmarksFromHeadings;
		}

		public virtual bool GenerateBookmarksFromAnchors()
		{
			return bookmarksFromAnchors;
		}

		public virtual void SetSessionID(string sessionID)
		{
			// Rejects the call when legacyDocument is set.
			if (this.legacyDocument != null)
			{
				throw new InvokeException(baa.bgq.CD());
			}
			this.callLog.Append(baa.bgq.Cd() + sessionID + baa.bgq.BY());
			this.sessionId = sessionID;
		}

		public virtual void OverrideDocumentEncoding(string encoding)
		{
			if (this.legacyDocument != null)
			{
				throw new InvokeException(baa.bgq.CD());
			}
			this.callLog.Append(baa.bgq.CE() + encoding + baa.bgq.BY());
			this.documentEncoding = encoding;
			// Marks the encoding as explicit, which suppresses meta sniffing and the FileCache
			// charset lookup during loading.
			this.encodingOverridden = true;
		}

		public virtual void EnableHyperlinks(bool enable)
		{
			this.callLog.Append(baa.bgq.Ce() + JString.ValueOf(enable) + baa.bgq.BY());
			this.hyperlinksDisabled = !enable;
		}

		public virtual bool IsHyperlinksDisabled()
		{
			return hyperlinksDisabled;
		}

		public virtual bool IsGenerateTooltips()
		{
			// True only when parameter ad() holds exactly the constant CF().
			return this.parameters != null && baa.bgq.CF().Equals(this.parameters.GetProperty(baa.bgq.ad()));
		}

		public virtual void SetPageHeader(string htmlCode, int heightPx)
		{
			this.SetPageHeader(htmlCode, heightPx, null);
		}

		/// <summary>
		/// Wraps the fragment in header markup built from constants, the scope and the height, and
		/// queues it as prepended body content.
		/// </summary>
		public virtual void SetPageHeader(string htmlCode, int heightPx, string scope)
		{
			if (htmlCode == null)
			{
				throw new InvokeException(baa.bgq.Cf());
			}
			if (this.legacyDocument != null)
			{
				throw new InvokeException(baa.bgq.CD());
			}
			this.callLog.Append(baa.bgq.CG() + JString.Length(htmlCode).ToString() + baa.bgq.Cg() + heightPx.ToString() + baa.bgq.CH() + scope + baa.bgq.bW());
			// A null scope becomes the default scope constant Ch().
			if (scope == null)
			{
				scope = baa.bgq.Ch();
			}
			// DocumentFragment processes the snippet before it is embedded in the wrapper markup.
			htmlCode = RallaLix.Engine.Util.Util.DocumentFragment(htmlCode);
			// The height part is emitted only for a positive height, so 0 leaves the header height
			// to the layout.
			string harness = baa.bgq.CI() + scope + baa.bgq.Ci() + (heightPx > 0 ? baa.bgq.CJ() + heightPx.ToString() + baa.bgq.Cj() : baa.bgq.M()) + baa.bgq.CK() + htmlCode + baa.bgq.Ck();
			// Queued snippets are applied only while LoadDocument runs, so this has to happen
			// before the document is read.
			this.InjectHtml(harness, true);
		}

		public virtual void SetPageFooter(string htmlCode, int heightPx)
		{
			this.SetPageFooter(htmlCode, heightPx, null);
		}

		/// <summary>
		/// Footer counterpart of SetPageHeader, with its own opening and closing constants around
		/// the same scope and height handling.
		/// </summary>
		public virtual void SetPageFooter(string htmlCode, int heightPx, string scope)
		{
			if (htmlCode == null)
			{
				throw new InvokeException(baa.bgq.Cf());
			}
			if (this.legacyDocument != null)
			{
				throw new InvokeException(baa.bgq.CD());
			}
			this.callLog.Append(baa.bgq.CL() + JString.Length(htmlCode).ToString() + baa.bgq.Cg() + heightPx.ToString() + baa.bgq.CH() + scope + baa.bgq.bW());
			if (scope == null)
			{
				scope = baa.bgq.Ch();
			}
			htmlCode = RallaLix.Engine.Util.Util.DocumentFragment(htmlCode);
			string harness = baa.bgq.Cl() + scope + baa.bgq.Ci() + (heightPx > 0 ? baa.bgq.CJ() + heightPx.ToString() + baa.bgq.Cj() : baa.bgq.M()) + baa.bgq.CK() + htmlCode + baa.bgq.CM();
			this.InjectHtml(harness, true);
		}

		/// <summary>
		/// Logs every argument, then queues the wrapped watermark as prepended content; with both
		/// screen and print false it queues nothing.
		/// </summary>
		public virtual void SetWatermark(string htmlCode, float left, float top, float opacity, float angle, float scale, bool screen, bool print, string scope)
		{
			if (htmlCode == null)
			{
				throw new InvokeException(baa.bgq.Cm());
			}
			if (this.legacyDocument != null)
			{
				throw new InvokeException(baa.bgq.CD());
			}
			this.callLog.Append(baa.bgq.CN() + JString.Length(htmlCode).ToString() + baa.bgq.Cn() + JString.ValueOf(left) + baa.bgq.Cn() + JString.ValueOf(top) + baa.bgq.Cn() + JString.ValueOf(opacity) + baa.bgq.Cn() + JString.ValueOf(angle) + baa.bgq.Cn() + JString.ValueOf(scale) + baa.bgq.Cn() + JString.ValueOf(screen) + baa.bgq.Cn() + JString.ValueOf(print) + baa.bgq.Cn() + scope + baa.bgq.BY());
			if (!print && !screen)
			{
				return;
			}
			this.InjectHtml(Wrap(htmlCode, left, top, opacity, angle, scale, screen, print, scope), true);
		}

		/// <summary>
		/// Builds the watermark wrapper markup; opacity and scale are written as percentages, so
		/// opacity 0.2 and scale 2 become 20 and 200.
		/// </summary>
		private static string Wrap(string htmlCode, float left, float top, float opacity, float angle, float scale, bool screen, bool print, string scope)
		{
			if (scope == null)
			{
				scope = baa.bgq.Ch();
			}
			htmlCode = RallaLix.Engine.Util.Util.DocumentFragment(htmlCode);
			// The separator Cn() appears only when both screen and print are true, between their
			// two markers.
			return baa.bgq.CO() + JString.ValueOf(100f * opacity) + baa.bgq.Co() + JString.ValueOf(left) + baa.bgq.CP() + JString.ValueOf(top) + baa.bgq.Cp() + JString.ValueOf(100f * scale) + baa.bgq.CQ() + JString.ValueOf(angle) + baa.bgq.Cq() + (screen ? baa.bgq.CR() : baa.bgq.M()) + (screen & print ? baa.bgq.Cn() : baa.bgq.M()) + (print ? baa.bgq.Cr() : baa.bgq.M()) + baa.bgq.CS() + scope + baa.bgq.Cs() + htmlCode + baa.bgq.CT();
		}

		public virtual void SetPageBackground(string htmlCode)
		{
			this.SetPageBackground(htmlCode, null);
		}

		/// <summary>
		/// Wraps the fragment between Cu() and Cv() with the scope (Ch() when null) and queues it
		/// as prepended content.
		/// </summary>
		public virtual void SetPageBackground(string htmlCode, string scope)
		{
			if (htmlCode == null)
			{
				throw new InvokeException(baa.bgq.Ct());
			}
			if (this.legacyDocument != null)
			{
				throw new InvokeException(baa.bgq.CD());
			}
			this.callLog.Append(baa.bgq.CU() + JString.Length(htmlCode).ToString() + baa.bgq.ba() + scope + baa.bgq.BY());
			if (scope == null)
			{
				scope = baa.bgq.Ch();
			}
			htmlCode = RallaLix.Engine.Util.Util.DocumentFragment(htmlCode);
			string harness = baa.bgq.Cu() + scope + baa.bgq.CV() + htmlCode + baa.bgq.Cv();
			this.InjectHtml(harness, true);
		}

		public virtual void SetPermissions(string password, int permissions)
		{
			this.SetPermissions(password, permissions, 3);
		}

		/// <summary>
		/// A password that is empty after trimming is stored as null; the encryption method is
		/// applied at render time only when it is greater than 0.
		/// </summary>
		public virtual void SetPermissions(string password, int permissions, int encryptionMethod)
		{
			if (password != null && JString.Length(JString.Trim(password)) == 0)
			{
				this.pdfPassword = null;
			}
			else
			{
				this.pdfPassword = password;
			}
			this.callLog.Append(baa.bgq.CW() + permissions.ToString() + baa.bgq.BY());
			this.pdfEncryptionMethod = encryptionMethod;
			this.pdfPermissions = permissions;
		}

		/// <summary>
		/// Names or values that are null or blank after trimming are ignored; a repeated name
		/// replaces its value. LoadDocument hands the cookies to the FileCache cookie manager.
		/// </summary>
		public virtual void SetCookie(string name, string value)
		{
			if (name == null || value == null || JString.Length(JString.Trim(name)) == 0 || JString.Length(JString.Trim(value)) == 0)
			{
				return;
			}
			this.callLog.Append(baa.bgq.Cw() + name + baa.bgq.BY());
			if (this.cookies == null)
			{
				this.cookies = new HashMap<string, string>();
			}
			this.cookies.Put(name, value);
		}

		/// <summary>
		/// Only whether authentication is present goes into the call log, never its value; both
		/// settings are applied to the FileCache during loading.
		/// </summary>
		public virtual void SetHttpOptions(string proxy, string basicAuthentication)
		{
			if (this.legacyDocument != null)
			{
				throw new InvokeException(baa.bgq.CD());
			}
			this.callLog.Append(baa.bgq.CX() + proxy + baa.bgq.Cx() + (basicAuthentication == null ? baa.bgq.Cy() : baa.bgq.CY()) + baa.bgq.BY());
			this.httpProxy = proxy;
			this.httpBasicAuthentication = basicAuthentication;
		}

		/// <summary>
		/// Accepts only the eight action type constants listed below; any other type returns
		/// without storing. A later script for the same type replaces the earlier one.
		/// </summary>
		public virtual void AddDocumentActionHandler(string actionType, string javaScript)
		{
			this.callLog.Append(baa.bgq.CZ() + actionType + baa.bgq.BY());
			if (!JString.Equals(actionType, (object) baa.bgq.Cz()) && !JString.Equals(actionType, (object) baa.bgq.cA()) && !JString.Equals(actionType, (object) baa.bgq.ca()) && !JString.Equals(actionType, (object) baa.bgq.cB()) && !JString.Equals(actionType, (object) baa.bgq.cb()) && !JString.Equals(actionType, (object) baa.bgq.cC()) && !JString.Equals(actionType, (object) baa.bgq.cc()) && !JString.Equals(actionType, (object) baa.bgq.cD()))
			{
				return;
			}
			if (this.actionHandlers == null)
			{
				this.actionHandlers = new HashMap<string, string>();
			}
			this.actionHandlers.Put(actionType, javaScript);
		}

		public virtual Map<string, string> GetActionHandlers()
		{
			return actionHandlers;
		}

		/// <summary>
		/// Rejects a null size or a non-positive width or height, then stores the size under its
		/// scope, Ch() when null, replacing an earlier size for that scope.
		/// </summary>
		public virtual void SetPageSize(PageSize d, string scope)
		{
			if (d == null)
			{
				throw new InvokeException(baa.bgq.cd());
			}
			else if (d.width <= 0)
			{
				throw new InvokeException(baa.bgq.cE());
			}
			else if (d.height <= 0)
			{
				throw new InvokeException(baa.bgq.ce());
			}
			this.callLog.Append(baa.bgq.cF() + scope + baa.bgq.Cn() + d.ToString() + baa.bgq.BY());
			if (this.pageSizesByScope == null)
			{
				this.pageSizesByScope = new HashMap<string, PageSize>();
			}
			if (scope == null)
			{
				scope = baa.bgq.Ch();
			}
			this.pageSizesByScope.Put(scope, d);
		}

		public virtual void SetPageSize(PageSize d)
		{
			this.SetPageSize(d, null);
		}

		/// <summary>
		/// Resolves a page's size from the scoped map through TargetRenderer, handling a null map
		/// there.
		/// </summary>
		public virtual PageSize GetPageSize(int pageNum)
		{
			return TargetRenderer.GetPageFormat(pageNum, pageNum, pageSizesByScope);
		}

		public virtual void SetPageMargins(PageMargins margins)
		{
			this.SetPageMargins(margins, null);
		}

		/// <summary>
		/// Rejects null margins or any negative side and stores them by scope as SetPageSize does.
		/// </summary>
		public virtual void SetPageMargins(PageMargins margins, string scope)
		{
			if (margins == null)
			{
				throw new InvokeException(baa.bgq.cf());
			}
			else if (margins.top < 0 || margins.bottom < 0 || margins.right < 0 || margins.left < 0)
			{
				throw new InvokeException(baa.bgq.cG());
			}
			this.callLog.Append(baa.bgq.cg() + scope + baa.bgq.cH() + margins.ToString() + baa.bgq.BY());
			if (this.pageMarginsByScope == null)
			{
				this.pageMarginsByScope = new HashMap<string, PageMargins>();
			}
			if (scope == null)
			{
				scope = baa.bgq.Ch();
			}
			this.pageMarginsByScope.Put(scope, margins);
		}

		/// <summary>
		/// Image output starts from zero margins, PDF output from DEFAULT_PAGE_MARGINS; the first
		/// scope entry whose range contains the page number replaces that default.
		/// </summary>
		public virtual PageMargins GetPageMargins(int pageNum, bool imageGeneration)
		{
			PageMargins results = imageGeneration ? new PageMargins(0, 0, 0, 0) : PageMargins.DEFAULT_PAGE_MARGINS;
			if (this.pageMarginsByScope == null)
			{
				return results;
			}
			foreach (Map.Entry<string, PageMargins> entry in this.pageMarginsByScope.EntrySet())
			{
				if (RallaLix.Engine.Util.Commons.PageInRange(pageNum, pageNum, entry.GetKey()))
				{
					return entry.GetValue();
				}
			}
			return results;
		}

		/// <summary>
		/// Must be positive; a later call replaces the width, and AdjustHtmlWidth may still widen
		/// it during output.
		/// </summary>
		public virtual void SetHtmlWidth(int width)
		{
			if (width <= 0)
			{
				throw new InvokeException(baa.bgq.ch());
			}
			this.callLog.Append(baa.bgq.cI() + width.ToString() + baa.bgq.BY());
			this.htmlWidthPx = width;
		}

		public virtual void AdjustHtmlWidth(bool adjust)
		{
			this.callLog.Append(baa.bgq.ci() + JString.ValueOf(adjust) + baa.bgq.BY());
			this.adjustHtmlWidth = adjust;
		}

		/// <summary>
		/// Any non-zero value disables multicolumn output in RenderPdf and Layout.
		/// </summary>
		public virtual void FitPageVertically(int align)
		{
			this.callLog.Append(baa.bgq.cJ() + align.ToString() + baa.bgq.BY());
			this.fitPageVerticalAlign = (short) align;
		}

		public virtual short GetFitPageVertically()
		{
			return fitPageVerticalAlign;
		}

		/// <summary>
		/// Logs only the length of the name, so the text stays out of the call log.
		/// </summary>
		public void SetAuthorName(string name)
		{
			if (name != null)
			{
				this.callLog.Append(baa.bgq.cj() + JString.Length(name).ToString() + baa.bgq.BY());
			}
			this.authorName = name;
		}

		public void SetDocumentTitle(string title)
		{
			if (title != null)
			{
				this.callLog.Append(baa.bgq.cK() + JString.Length(title).ToString() + baa.bgq.BY());
			}
			this.documentTitle = title;
		}

		/// <summary>
		/// RenderPdf adds the merged page count to this value when a merged document is placed in
		/// front.
		/// </summary>
		public virtual void SetInitialPageNumber(int initialPageNumber)
		{
			this.callLog.Append(baa.bgq.ck() + initialPageNumber.ToString() + baa.bgq.BY());
			this.initialPageNumber = initialPageNumber;
		}

		/// <param name="stylesheet"> </param>
		/// <param name="overrideDocumentStyles"> </param>
		public void AddStyle(URL stylesheet, bool overrideDocumentStyles)
		{
			// Without PRO features a warning goes to standard error when logging is on; the style
			// is stored either way.
			if (logLevel > 0 && !this.IsPro())
			{
				JSystem.err.Println(baa.bgq.cL());
			}

			this.callLog.Append(baa.bgq.cl() + stylesheet.ToString() + baa.bgq.ba() + JString.ValueOf(overrideDocumentStyles) + baa.bgq.BY());

			RallaLix.Engine.Html.Doc.DocBuilder.AdditionalStyle d = new RallaLix.Engine.Html.Doc.DocBuilder.AdditionalStyle(stylesheet, overrideDocumentStyles);
			// Takes the first empty slot of the 40; the forty-first style throws.
			for (int i = 0; i < MaxAdditionalStyles; i++)
			{
				if (additionalStyles[i] == null)
				{
					additionalStyles[i] = d;
					return;
				}
			}
			throw new InvokeException(baa.bgq.cM() + MaxAdditionalStyles.ToString());
		}

		/// <param name="stylesheet"> style sheet text </param>
		/// <param name="overrideDocumentStyles"> </param>
		public void AddStyle(string stylesheet, bool overrideDocumentStyles)
		{
			// A stylesheet equal to the constant cm() is ignored without logging.
			if (baa.bgq.cm().Equals(stylesheet))
			{
				return;
			}
			if (logLevel > 0 && !this.IsPro())
			{
				JSystem.err.Println(baa.bgq.cL());
			}
			this.callLog.Append(baa.bgq.cN() + (stylesheet != null ? JString.Length(stylesheet).ToString() : baa.bgq.cn()) + baa.bgq.ba() + overrideDocumentStyles + baa.bgq.BY());
			RallaLix.Engine.Html.Doc.DocBuilder.AdditionalStyle d = new RallaLix.Engine.Html.Doc.DocBuilder.AdditionalStyle(stylesheet, overrideDocumentStyles);
			for (int i = 0; i < MaxAdditionalStyles; i++)
			{
				if (additionalStyles[i] == null)
				{
					additionalStyles[i] = d;
					return;
				}
			}
			throw new InvokeException(baa.bgq.cM() + MaxAdditionalStyles.ToString());
		}

		/// <summary>
		/// Queues the snippet together with its position flag; a null snippet is logged but not
		/// queued. LoadDocument applies the queue once, when it loads the document.
		/// </summary>
		public virtual void InjectHtml(string htmlSnippet, bool prependBodyContent)
		{
			if (this.legacyDocument != null)
			{
				throw new InvokeException(baa.bgq.CD());
			}
			this.callLog.Append(baa.bgq.cO() + (htmlSnippet != null ? JString.Length(htmlSnippet).ToString() : baa.bgq.cn()) + baa.bgq.ba() + prependBodyContent + baa.bgq.BY());

			if (htmlSnippet != null)
			{
				if (this.htmlIncludes == null)
				{
					this.htmlIncludes = new ArrayList<HtmlInclude>();
				}
				this.htmlIncludes.Add(new HtmlInclude(htmlSnippet, prependBodyContent));
			}
		}

		/// <summary>
		/// Builds a stamp whose path length is 1.5 times the longer page side, repeating the cp()
		/// piece once per started 250 units of that side.
		/// </summary>
		private static string GetWatermarkStamp(PageSize pageSize)
		{
			string pathString = baa.bgq.co() + JString.ValueOf(JMath.Max(pageSize.height, pageSize.width) * 1.5) + baa.bgq.cP();
			StringBuilder middle = new StringBuilder();
			// For an 800 by 600 page, 800 / 250 = 3.2, so the loop runs for i = 0 to 3 and adds
			// four pieces.
			for (int i = 0; i < JMath.Max(pageSize.height, pageSize.width) / 250f; i++)
			{
				middle.Append(baa.bgq.cp());
			}
			return baa.bgq.cQ() + pathString + baa.bgq.cq() + middle.ToString() + baa.bgq.cR();
		}

		/// <summary>
		/// Adds a stamp pair for MIME input when the license is valid and allows PDF but not
		/// PDF/A-1b; the flag keeps repeated calls from queueing it twice.
		/// </summary>
		private void ApplyMimeWatermark()
		{
			if (!this.mimeInput || this.mimeWatermarkApplied || this.auth == null || this.auth.invalid || !this.auth.AllowsPdf() || this.auth.AllowsPdfA1b())
			{
				return;
			}
			this.mimeWatermarkApplied = true;
			this.statusMessages.Add(StatusMessage.GetMessage(9, null));
			if (logLevel > 0)
			{
				JSystem.err.Println(baa.bgq.cr());
			}
			// The stamp is sized from page 1 and applied to every page through the Ch() scope.
			PageSize pageSize = TargetRenderer.GetPageFormat(1, 1, pageSizesByScope);
			string watermarkCode = GetWatermarkStamp(pageSize);
			// One copy sits at the top-right corner (x = page width, y = 1) rotated 90 degrees and
			// the other at the bottom-left (x = 0, y = height - 1) rotated -90, both at opacity
			// 0.2 and scale 2.
			SetWatermark(watermarkCode, pageSize.width, 1, 0.2f, 90, 2, true, true, baa.bgq.Ch());
			SetWatermark(watermarkCode, 0, pageSize.height - 1, 0.2f, -90, 2, true, true, baa.bgq.Ch());
		}

		/// <summary>
		/// Runs after parsing, so the queued-snippet route is closed; it builds the stamp markup
		/// and inserts the resulting nodes at the start of the DOM body instead, once per instance,
		/// under the same license conditions as the MIME stamp.
		/// </summary>
		private void ApplyDemoWatermark()
		{
			if (this.demoWatermarkApplied || this.auth == null || this.auth.invalid || !this.auth.AllowsPdf() || this.auth.AllowsPdfA1b())
			{
				return;
			}
			this.demoWatermarkApplied = true;
			this.statusMessages.Add(StatusMessage.GetMessage(8, null));
			if (logLevel > 0)
			{
				JSystem.err.Println(baa.bgq.cS());
			}
			PageSize pageSize = TargetRenderer.GetPageFormat(1, 1, pageSizesByScope);
			string watermarkCode = GetWatermarkStamp(pageSize);
			string demoCode = Wrap(watermarkCode, pageSize.width, 1, 0.2f, 90, 2, true, true, baa.bgq.Ch()) + Wrap(watermarkCode, 0, pageSize.height - 1, 0.2f, -90, 2, true, true, baa.bgq.Ch());
			RallaLix.Engine.Dom.Document doc = RallaLix.Engine.Dom.Document.Of(dom);
			RallaLix.Engine.Dom.Element body = doc.GetBody();
			// A document without a body gets no stamp, and the flag stays set, so later calls do
			// not retry.
			if (body == null)
			{
				return;
			}
			RallaLix.Engine.Dom.Element fragment = doc.CreateElement(baa.bgq.cs());
			fragment.SetInnerHTML(demoCode);
			RallaLix.Engine.Dom.Node first = body.GetFirstChild();
			// Iterates over a copy because moving each node into the body removes it from the
			// fragment's live child list; inserting each before the original first child keeps
			// their order.
			foreach (RallaLix.Engine.Dom.Node n in new ArrayList<RallaLix.Engine.Dom.Node>((System.Collections.Generic.IEnumerable<RallaLix.Engine.Dom.Node>) fragment.GetChildNodes()))
			{
				body.InsertBefore(n, first);
			}
		}

		/// <summary>
		/// Queues edge stamps whose form depends on the license: one kind for an invalid or missing
		/// license, another when PDF output is not allowed, a third when PDF/A-1a or PDF/A-1b is
		/// not allowed, and none otherwise.
		/// </summary>
		private void PrepareWatermarks()
		{
			// Sized from the page-1 format, whatever size was actually set for that page.
			PageSize a4 = TargetRenderer.GetPageFormat(1, 1, pageSizesByScope);
			string watermarkCode = baa.bgq.co() + JString.ValueOf(JMath.Max(a4.height, a4.width) * 1.5) + baa.bgq.cP();
			if (this.auth == null || this.auth.invalid)
			{
				StringBuilder fragment = new StringBuilder();
				// One cT() piece per started 150 units of the longer side, so an 800-unit side
				// gives six pieces.
				for (int i = 0; i < JMath.Max(a4.height, a4.width) / 150f; i++)
				{
					fragment.Append(baa.bgq.cT());
				}
				string urlString = fragment.ToString();
				SetWatermark(baa.bgq.ct() + watermarkCode + baa.bgq.cq() + urlString + baa.bgq.cR(), a4.width, 1, 0.7f, 90, 2, true, true, baa.bgq.Ch());
				SetWatermark(baa.bgq.ct() + watermarkCode + baa.bgq.cq() + urlString + baa.bgq.cR(), 0, a4.height - 1, 0.7f, -90, 2, true, true, baa.bgq.Ch());
			}
			else
			{
				if (!this.auth.AllowsPdf())
				{
					string stamp = GetWatermarkStamp(a4);
					SetWatermark(stamp, a4.width, 1, 0.2f, 90, 2, true, true, baa.bgq.Ch());
					SetWatermark(stamp, 0, a4.height - 1, 0.2f, -90, 2, true, true, baa.bgq.Ch());
				}
				else
				{
					if (!this.auth.AllowsPdfA1a() || !this.auth.AllowsPdfA1b())
					{
						StringBuilder fragment = new StringBuilder();
						// One cU() piece per started 200 units, so an 800-unit side gives four
						// pieces; these stamps are fully opaque.
						for (int i = 0; i < JMath.Max(a4.height, a4.width) / 200f; i++)
						{
							fragment.Append(baa.bgq.cU());
						}
						string urlString = fragment.ToString();
						SetWatermark(baa.bgq.cu() + watermarkCode + baa.bgq.cV() + urlString + baa.bgq.cR(), a4.width, 1, 1, 90, 2, true, true, baa.bgq.Ch());
						SetWatermark(baa.bgq.cu() + watermarkCode + baa.bgq.cV() + urlString + baa.bgq.cR(), 0, a4.height - 1, 1, -90, 2, true, true, baa.bgq.Ch());
					}
				}
			}
		}

		/// <summary>
		/// Configures a new HtmlEngine from this instance's settings, obtains the HTML text from
		/// the source URL or the stored stream, splices in queued snippets, registers custom tags
		/// and parses; afterwards the title variable is filled in.
		/// </summary>
		private void LoadDocument()
		{
			terminationRequested = false;
			// One document per instance: a second load throws instead of replacing the DOM.
			if (this.legacyDocument != null || this.dom != null)
			{
				throw new InvokeException(baa.bgq.cv());
			}
			// Watermarks go in before the snippets are applied, because they travel as queued
			// snippets.
			this.PrepareWatermarks();
			this.ApplyMimeWatermark();
			this.engine = new HtmlEngine();
			this.progress = new RenderProgress();
			this.engine.SetProgress(progress);
			// Progress events are forwarded through OnProgress only when a meter was registered
			// before loading.
			if (progressMeter != null)
			{
				progressMeter.Update(5, null);
				ProgressMeter meter = progressMeter;
				progress.SetListener(new ProgressForwarder(this, meter));
			}
			EngineConfig config = this.engine.GetConfig();
			if (documentEncoding != null)
			{
				config.defaultCharset = documentEncoding;
			}
			config.honourPd4mlProperties = true;
			string mediaParam = parameters == null ? null : parameters.GetProperty(baa.bgq.aK());
			// Parameter aK() chooses the primary media type: cX() when it equals cW(), cw()
			// otherwise.
			config.mediaType = baa.bgq.cW().Equals(mediaParam) ? baa.bgq.cX() : baa.bgq.cw();
			// When the same parameter equals cx(), cX() also joins the additional media types.
			config.additionalMediaTypes = baa.bgq.cx().Equals(mediaParam) ? new string[] {baa.bgq.ap(), baa.bgq.BX(), baa.bgq.cX()} : new string[] {baa.bgq.ap(), baa.bgq.BX()};
			// Renderer parameters run after the media defaults, so a media override there wins.
			this.ApplyRendererParams(config);
			// The first source URL wins; otherwise the base URL; with neither, the resource cache
			// is keyed by be().
			string url = sourceUrls != null && sourceUrls.Length != 0 && sourceUrls[0] != null ? sourceUrls[0].ToString() : baseUrl != null ? baseUrl.ToString() : null;
			FileCache fileCache = this.GetFileCache(url == null ? baa.bgq.be() : url);
			// Cleared here and set again below, once the MIME decision is known.
			fileCache.SetDefaultResourceLocations(null);
			if (this.cookies != null)
			{
				foreach (Map.Entry<string, string> entry in this.cookies.EntrySet())
				{
					fileCache.GetCookieManager().AddCookie(entry.GetKey(), entry.GetValue());
				}
			}
			fileCache.SetProxy(this.httpProxy);
			fileCache.SetBasicAuthentication(this.httpBasicAuthentication);
			fileCache.SetSessionID(sessionId);
			this.engine.SetResourceLoader(new FileCacheResourceLoader(fileCache));
			// Under the STRICT policy the font resolver flags missing font families, which
			// RenderPdf then turns into an exception.
			this.engine.GetFontResolver().SetStrictMissing(errorPolicy.GetValueOrDefault() == Constants.ErrorPolicy.STRICT);
			this.engine.SetComplexScripts(complexScripts);
			this.engine.SetKerning(IsKerningEnabled());

			if (this.dynamicData != null)
			{
				this.engine.SetVariables(this.dynamicData);
			}
			string html;
			// URL input is fetched through the resource loader, so cookies, proxy and
			// authentication apply to the main document as well.
			if (sourceUrls != null && sourceUrls.Length != 0 && sourceUrls[0] != null)
			{
				sbyte[] htmlBytes = ReadAll(this.engine.GetResourceLoader().Open(url));
				string charset = this.documentEncoding;
				// With no explicit or preset charset the cache's charset for the URL is used; an
				// IOException leaves it null for DecodeHtml to resolve.
				if (charset == null && !this.encodingOverridden)
				{
					try
					{
						charset = fileCache.GetEncoding(url);
					}
					catch (System.IO.IOException)
					{
						charset = null;
					}
				}
				html = DefaultResourceLoader.DecodeHtml(htmlBytes, charset, !this.encodingOverridden, config.defaultCharset);
				// URL input with an unrecognized suffix can still be identified as MIME from its
				// bytes.
				if (!this.mimeInput)
				{
					this.DetectMime(htmlBytes);
				}
				if (this.mimeInput)
				{
					// MIME input discards the decoded text and converts the raw bytes, so the
					// charset choice above plays no part for it.
					html = this.MimeToHtml(htmlBytes, this.emlInput);
					this.ApplyMimeWatermark();
				}
				// When the fetch was redirected, the final location becomes the cache base and the
				// base URL, so relative links resolve against it.
				try
				{
					CachedItem item = fileCache.GetItem(url);
					if (item != null && item.GetRedirected() != null)
					{
						url = item.GetRedirected();
						fileCache.SetBase(url);
						baseUrl = new URL(url);
					}
				}
				catch (System.IO.IOException)
				{
					// ignore
				}
			}
			else
			{
				if (inputStream == null)
				{
					throw new InvokeException(baa.bgq.cY());
				}
				html = DecodeStream(inputStream, this.documentEncoding, !this.encodingOverridden);
			}
			// For MIME input resource lookup gets the locations constant cy(); otherwise none are
			// set.
			fileCache.SetDefaultResourceLocations(this.mimeInput ? baa.bgq.cy() : null);
			html = this.ApplyHtmlIncludes(html);
			Map<string, CustomTag> customTags = new HashMap<string, CustomTag>();
			try
			{
				// Two built-in tags are registered first; if building the QR code handler throws,
				// a plain CustomTag stands in so parsing can continue.
				customTags.Put(baa.bgq.cZ(), new CustomTag());
			}
			catch (System.Exception)
			{
				customTags.Put(baa.bgq.cZ(), new CustomTag());
			}
			try
			{
				customTags.Put(baa.bgq.cz(), new RallaLix.Engine.Html.Engine.Paint.QRCodeCustomTag42());
			}
			catch (System.Exception)
			{
				customTags.Put(baa.bgq.cz(), new CustomTag());
			}
			// Added last, so a user handler with a built-in tag's name replaces it.
			if (this.customTagHandlers != null)
			{
				customTags.PutAll(this.customTagHandlers);
			}
			engine.SetCustomTags(customTags, fontCache);
			this.dom = engine.Parse(html, url);
			// Drops any earlier pagination, which belonged to the previous DOM.
			pagedDocument = null;
			if (progressMeter != null)
			{
				progressMeter.Update(10, null);
			}
			// An explicit title set before loading takes priority over the document's own title.
			if (documentTitle == null)
			{
				documentTitle = dom.GetTitle();
			}
			// Fills the DA() template variable with the title, or M() without one; SetDynamicData
			// removes that key so user data cannot override it.
			Map<string, string> titleVars = new HashMap<string, string>(1);
			titleVars.Put(baa.bgq.DA(), documentTitle == null ? baa.bgq.M() : documentTitle);
			TemplateVariables.Apply(dom, titleVars, false);
		}

		/// <summary>
		/// Joins all prepend snippets into one head string and all append snippets into one tail
		/// string, keeping their queue order, and splices each into the text once.
		/// </summary>
		private string ApplyHtmlIncludes(string x)
		{
			// With nothing queued or no text, the input comes back unchanged.
			if (htmlIncludes == null || htmlIncludes.IsEmpty() || x == null)
			{
				return x;
			}
			StringBuilder sbHead = new StringBuilder();
			StringBuilder sbTail = new StringBuilder();
			foreach (HtmlInclude inclusion in htmlIncludes)
			{
				if (inclusion.htmlCode == null)
				{
					continue;
				}
				if (inclusion.prependContent)
				{
					sbHead.Append(inclusion.htmlCode);
				}
				else
				{
					sbTail.Append(inclusion.htmlCode);
				}
			}
			if (sbHead.Length() > 0)
			{
				x = PrependContent(x, sbHead.ToString());
			}
			if (sbTail.Length() > 0)
			{
				x = AppendContent(x, sbTail.ToString());
			}
			return x;
		}

		/// <summary>
		/// Inserts the snippet right after the first match of the first of three markers that
		/// occurs outside the excluded ranges; if none matches, the snippet is put in front of the
		/// whole text.
		/// </summary>
		private static string PrependContent(string t, string s)
		{
			// Excluded ranges are computed once and shared by the three marker searches.
			int[] pd4Ranges = FindPd4Ranges(t);
			foreach (string marker in new string[] {baa.bgq.Da(), baa.bgq.DB(), baa.bgq.Db()})
			{
				int p = FindFirstMarkerEnd(t, marker, pd4Ranges);
				if (p >= 0)
				{
					return JString.Substring(t, 0, p) + s + JString.Substring(t, p);
				}
			}
			return s + t;
		}

		/// <summary>
		/// Collects the spans from each DC() opener to the end of the next Dc() closer, as flat
		/// start/end pairs, so marker matches inside them can be skipped.
		/// </summary>
		private static int[] FindPd4Ranges(string t)
		{
			List<int?> ranges = new ArrayList<int?>();
			int ptr = 0;
			while (true)
			{
				int i = JString.IndexOf(t, baa.bgq.DC(), ptr);
				if (i < 0)
				{
					break;
				}
				// The closer is searched from four characters after the opener; an opener with no
				// closer makes the span run to the end of the text.
				int j = JString.IndexOf(t, baa.bgq.Dc(), i + 4);
				// The span ends three characters after where the closer starts: an opener at 10
				// and a closer at 30 give the pair (10, 33).
				j = j < 0 ? JString.Length(t) : j + 3;
				ranges.Add(i);
				ranges.Add(j);
				// The next search starts at this span's end, so spans never overlap.
				ptr = j;
			}
			int[] arr = new int[ranges.Size()];
			for (int k = 0; k < arr.Length; k++)
			{
				arr[k] = ranges.Get(k).Value;
			}
			return arr;
		}

		/// <summary>
		/// Pairs are half-open: a start equal to a range's end lies outside it.
		/// </summary>
		private static bool InRanges(int val, int[] pd4Ranges)
		{
			for (int k = 0; k < pd4Ranges.Length; k += 2)
			{
				if (val >= pd4Ranges[k] && val < pd4Ranges[k + 1])
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The marker text is compiled as a case-insensitive regular expression; returns the end of
		/// the first match that begins outside every excluded range, or -1.
		/// </summary>
		private static int FindFirstMarkerEnd(string x, string marker, int[] pd4Ranges)
		{
			Matcher m = Pattern.Compile(marker, Pattern.CASE_INSENSITIVE).Matcher(x);
			while (m.Find())
			{
				if (!InRanges(m.Start(), pd4Ranges))
				{
					return m.End();
				}
			}
			return -1;
		}

		/// <summary>
		/// Inserts the snippet just before the last match of DD() outside excluded ranges, falling
		/// back to Dd(), and finally to the end of the text.
		/// </summary>
		private static string AppendContent(string t, string s)
		{
			int[] pd4Ranges = FindPd4Ranges(t);
			int x = FindLastMarkerStart(t, baa.bgq.DD(), pd4Ranges);
			if (x < 0)
			{
				x = FindLastMarkerStart(t, baa.bgq.Dd(), pd4Ranges);
			}
			if (x < 0)
			{
				return t + s;
			}
			return JString.Substring(t, 0, x) + s + JString.Substring(t, x);
		}

		/// <summary>
		/// Scans all matches and keeps the start of the last one outside the excluded ranges, or
		/// -1.
		/// </summary>
		private static int FindLastMarkerStart(string x, string marker, int[] pd4Ranges)
		{
			Matcher m = Pattern.Compile(marker, Pattern.CASE_INSENSITIVE).Matcher(x);
			int lastGood = -1;
			while (m.Find())
			{
				if (!InRanges(m.Start(), pd4Ranges))
				{
					lastGood = m.Start();
				}
			}
			return lastGood;
		}

		private PagedDocument RenderPagedForImages()
		{
			return this.RenderPaged(true);
		}

		/// <summary>
		/// Maps engine phases to progress percentages and reports them only in forward group order:
		/// phase DE() gives 15 (group 0) below 0.9, 25 (group 2) from 0.9 on, and 20 (group 1) for
		/// a negative fraction; phase De() gives 30 (group 3). Other phases are ignored.
		/// </summary>
		private void OnProgress(ProgressMeter meter, string phase, float fraction)
		{
			int group;
			int pct;
			if (baa.bgq.DE().Equals(phase))
			{
				if (fraction < 0)
				{
					group = 1;
					pct = 20;
				}
				else
				{
					if (fraction < 0.9f)
					{
						group = 0;
						pct = 15;
					}
					else
					{
						group = 2;
						pct = 25;
					}
				}
			}
			else
			{
				if (baa.bgq.De().Equals(phase))
				{
					group = 3;
					pct = 30;
				}
				else
				{
					return;
				}
			}
			// Updates from a lower group are dropped, and a repeat of the current group passes
			// only for the 20 percent case; after group 2 has reported, a group 0 update at 0.5 is
			// discarded.
			if (group < progressGroup || group == progressGroup && pct != 20)
			{
				return;
			}
			progressGroup = group;
			meter.Update(pct, null);
		}

		/// <summary>
		/// Paginates the DOM with options for either image or document output and remembers the
		/// result for DumpDocument.
		/// </summary>
		private PagedDocument RenderPaged(bool imageGeneration)
		{
			if (this.dom == null)
			{
				throw new InvokeException(baa.bgq.DF());
			}
			// Reset so progress reporting starts afresh for this pagination.
			progressGroup = -1;
			PageOptions options = this.CreatePageOptions(imageGeneration);
			pagedDocument = engine.RenderPaged(dom, options);
			return pagedDocument;
		}

		/// <summary>
		/// Copies the recognized keys from extraRendererParams onto the engine configuration;
		/// missing keys leave the defaults.
		/// </summary>
		private void ApplyRendererParams(EngineConfig config)
		{
			if (this.extraRendererParams == null)
			{
				return;
			}
			// A media type override replaces the value chosen from the aK() parameter.
			string value = extraRendererParams.Get(baa.bgq.Df());
			if (value != null)
			{
				config.mediaType = value;
			}
			value = extraRendererParams.Get(baa.bgq.DG());
			if (value != null)
			{
				config.darkMode = (JBoolean.ParseBoolean(value));
			}
			value = extraRendererParams.Get(baa.bgq.Dg());
			if (value != null)
			{
				config.loadExternalResources = (JBoolean.ParseBoolean(value));
			}
			value = extraRendererParams.Get(baa.bgq.DH());
			if (value != null)
			{
				config.loadWebFonts = (JBoolean.ParseBoolean(value));
			}
			value = extraRendererParams.Get(baa.bgq.Dh());
			if (value != null)
			{
				config.rejectUnitlessLengthsOutsideQuirks = (JBoolean.ParseBoolean(value));
			}
			value = extraRendererParams.Get(baa.bgq.DI());
			if (value != null)
			{
				// True only for either of two accepted values compared without case; any other
				// value sets false.
				config.useBrowserAccurateBevelColors = (JString.EqualsIgnoreCase(baa.bgq.Di(), value) || JString.EqualsIgnoreCase(baa.bgq.DJ(), value));
			}
		}

		/// <summary>
		/// Reads the stream to the end into memory and closes it even on failure.
		/// </summary>
		private static sbyte[] ReadAll(InputStream r)
		{
			ByteArrayOutputStream w = new ByteArrayOutputStream();
			try
			{
				sbyte[] b = new sbyte[8192];
				int n;
				while ((n = r.Read(b)) != -1)
				{
					w.Write(b, 0, n);
				}
			}
			finally
			{
				r.Close();
			}
			return w.ToByteArray();
		}

		/// <summary>
		/// Reads the whole stream, closes it, and decodes it with a charset chosen in order: byte
		/// order mark, meta sniffing when allowed, the given charset, then r().
		/// </summary>
		private static string DecodeStream(InputStream isr, string contentType, bool sniffMeta)
		{
			ByteArrayOutputStream w = new ByteArrayOutputStream();
			try
			{
				sbyte[] b = new sbyte[8192];
				int n;
				while ((n = isr.Read(b)) != -1)
				{
					w.Write(b, 0, n);
				}
			}
			finally
			{
				isr.Close();
			}
			sbyte[] data = w.ToByteArray();
			// a byte order mark overrides both the sniffed and the given charset
			string bomCharset = null;
			int bomLen = 0;
			// These are the standard UTF-8, UTF-16 big-endian and UTF-16 little-endian byte order
			// marks; bomLen records their length so they are left out of the decoded text.
			if (data.Length >= 3 && (data[0] & 0xFF) == 0xEF && (data[1] & 0xFF) == 0xBB && (data[2] & 0xFF) == 0xBF)
			{
				bomCharset = baa.bgq.ax();
				bomLen = 3;
			}
			else
			{
				if (data.Length >= 2 && (data[0] & 0xFF) == 0xFE && (data[1] & 0xFF) == 0xFF)
				{
					bomCharset = baa.bgq.Dj();
					bomLen = 2;
				}
				else
				{
					if (data.Length >= 2 && (data[0] & 0xFF) == 0xFF && (data[1] & 0xFF) == 0xFE)
					{
						bomCharset = baa.bgq.DK();
						bomLen = 2;
					}
				}
			}
			// Meta sniffing runs only without a byte order mark and only when the charset was not
			// overridden.
			string sniffed = bomCharset == null && sniffMeta ? DefaultResourceLoader.SniffMetaCharset(data) : null;
			string charset = bomCharset != null ? bomCharset : sniffed != null ? sniffed : (contentType != null ? contentType : baa.bgq.r());
			return JString.NewString(data, bomLen, data.Length - bomLen, charset);
		}

		/// <summary>
		/// True when parameter aI() equals CF(), ignoring case.
		/// </summary>
		public virtual bool IsKeepTrailingBlankPages()
		{
			return this.parameters != null && JString.EqualsIgnoreCase(baa.bgq.CF(), this.parameters.GetProperty(baa.bgq.aI()));
		}

		/// <summary>
		/// Builds the paging options: scale, a default page box, and explicit sizes for pages whose
		/// scoped size or margins differ from that default.
		/// </summary>
		private PageOptions CreatePageOptions(bool imageGeneration)
		{
			PageOptions @out = new PageOptions();
			// A cap of one million pages; the same number serves below as a page beyond ordinary
			// explicit ranges when the default box is computed.
			@out.SetMaxPages(1000000);
			@out.SetPaintPageBackground(true);
			@out.SetKeepTrailingBlankPages(this.IsKeepTrailingBlankPages());
			float pixelsPerPoint = this.GetPixelsPerPoint(imageGeneration);
			// The engine scale is 1.35 times the pixels per point from GetPixelsPerPoint, matching
			// the factor GetPagedSize uses.
			@out.SetPixelsPerPoint(1.35f * pixelsPerPoint);
			RallaLix.Engine.Html.Engine.Paged.PageSize defaultSize = this.GetPagedSize(1000000, pixelsPerPoint, imageGeneration);
			@out.SetDefaultSize(defaultSize);
			// Sizes and margins declared in CSS apply only where the matching API map is empty.
			@out.SetCssPageBox(this.pageSizesByScope == null || this.pageSizesByScope.IsEmpty(), this.pageMarginsByScope == null || this.pageMarginsByScope.IsEmpty());
			// With scoped sizes or margins set, pages up to the probe limit derived from their
			// scope expressions are checked one by one.
			if (this.pageSizesByScope != null && !this.pageSizesByScope.IsEmpty() || this.pageMarginsByScope != null && !this.pageMarginsByScope.IsEmpty())
			{
				List<string> expressions = new ArrayList<string>();
				if (this.pageSizesByScope != null)
				{
					expressions.AddAll((System.Collections.Generic.IEnumerable<string>) this.pageSizesByScope.KeySet());
				}
				if (this.pageMarginsByScope != null)
				{
					expressions.AddAll((System.Collections.Generic.IEnumerable<string>) this.pageMarginsByScope.KeySet());
				}
				int last = RallaLix.Engine.Util.Commons.PageScopeProbeLimit(expressions, @out.GetMaxPages());
				for (int i = 1; i <= last; i++)
				{
					RallaLix.Engine.Html.Engine.Paged.PageSize dim = this.GetPagedSize(i, pixelsPerPoint, imageGeneration);
					if (!dim.Equals(defaultSize))
					{
						// Page numbers are 1-based but the option index is 0-based, so page 3 is
						// stored at index 2, and only when it differs from the default.
						@out.SetPageSize(i - 1, dim);
					}
				}
			}
			return @out;
		}

		/// <summary>
		/// Scales layout so that htmlWidthPx pixels fill the page-1 content width; with no width
		/// set the factor is 1.
		/// </summary>
		private float GetPixelsPerPoint(bool imageGeneration)
		{
			if (htmlWidthPx <= 0)
			{
				return 1;
			}
			PageSize a4 = TargetRenderer.GetPageFormat(1, 1, pageSizesByScope);
			PageMargins mgs = GetPageMargins(1, imageGeneration);
			float w = a4.width - mgs.left - mgs.right; // default content width in pt for page 1
			// When the parsed document carries page rules, their first content width replaces the
			// API-derived width.
			PageRules rules = dom == null || engine == null ? null : engine.PageRules(dom);
			if (rules != null && !rules.IsEmpty())
			{
				w = rules.FirstContentWidth(new float[] {a4.width, a4.height, mgs.top, mgs.right, mgs.bottom, mgs.left}, this.pageSizesByScope == null || this.pageSizesByScope.IsEmpty(), this.pageMarginsByScope == null || this.pageMarginsByScope.IsEmpty());
			}
			// A non-positive content width, from margins wider than the page, falls back to the
			// full page width.
			if (w <= 0)
			{
				w = a4.width;
			}
			// A 600 pt page with 50 pt side margins leaves 500 pt; an HTML width of 1000 px gives
			// 1000 / (500 × 1.35) ≈ 1.481, and with the engine's 1.35 factor that is 2 px per pt.
			return htmlWidthPx / ((w) * 1.35f);
		}

		/// <summary>
		/// Converts a page's scoped size and margins from points into engine pixels with pixels per
		/// point times 1.35.
		/// </summary>
		private RallaLix.Engine.Html.Engine.Paged.PageSize GetPagedSize(int pageNum, float pixelsPerPoint, bool imageGeneration)
		{
			PageSize rd = TargetRenderer.GetPageFormat(pageNum, pageNum, pageSizesByScope);
			PageMargins mgs = GetPageMargins(pageNum, imageGeneration);
			float top = mgs.top * pixelsPerPoint * 1.35f;
			float right = mgs.right * pixelsPerPoint * 1.35f;
			float bottom = mgs.bottom * pixelsPerPoint * 1.35f;
			float left = mgs.left * pixelsPerPoint * 1.35f;
			// At 2 px per pt overall, a 600 pt wide page with 50 pt margins becomes 1200 px with
			// 100 px margins, leaving exactly the 1000 px HTML width.
			float w = ((rd.width) * pixelsPerPoint) * 1.35f;
			float h = ((rd.height) * pixelsPerPoint) * 1.35f;
			return new RallaLix.Engine.Html.Engine.Paged.PageSize(w, h, top, right, bottom, left);
		}

		/// <summary>
		/// Creates the FileCache and the FontCache around it on the first call; later calls reuse
		/// the cache's FileCache and ignore the url argument.
		/// </summary>
		private FileCache GetFileCache(string url)
		{
			FileCache fileCache;
			// Font directories, embedding flags, the request objects, providers and thread pool
			// size are read only at this point.
			if (this.fontCache == null)
			{
				fileCache = new FileCache(this, url, customResourceProviders, httpRequest, httpResponse, parameters, threadPoolSize, logLevel, errorPolicy);
				this.fontCache = new FontCache(fileCache, fontDirs == null ? null : fontDirs.ToArray(new string[fontDirs.Size()]), embedFonts, embedAllGlyphs, IsKerningEnabled());
			}
			else
			{
				this.Log(32, baa.bgq.Dk());
				fileCache = this.fontCache.fileCache;
			}
			// Kerning and complex script settings are pushed on every call, so changes made after
			// creation still apply.
			this.fontCache.SetApplyKerning(IsKerningEnabled());
			this.fontCache.SupportComplexScripts(complexScripts);
			return fileCache;
		}

		/// <summary>
		/// Lets long-running code poll for a Terminate request and unwind with
		/// ForcedTerminationException.
		/// </summary>
		public virtual void TestTermination()
		{
			if (terminationRequested)
			{
				throw new ForcedTerminationException();
			}
		}

		private void Log(int level, string message)
		{
			// A message is printed only when its level is at or below the configured level, so
			// level 0 prints nothing.
			if (level <= logLevel)
			{
				Base.PrintLog(level, logLevel, baa.bgq.DL(), message);
			}
		}

		public virtual int GetHeight(int width)
		{
			return this.MeasureHeight(width);
		}

		/// <summary>
		/// Lays out the DOM at the given width and returns the height rounded to whole pixels; the
		/// second width argument is at least 1.
		/// </summary>
		private int MeasureHeight(int width)
		{
			if (this.dom == null)
			{
				throw new InvokeException(baa.bgq.DF());
			}
			return JMath.Round(engine.Render(dom, (float) width, JMath.Max(1f, (float) width)).GetHeight());
		}

		public virtual string GetDocumentTitle()
		{
			if (this.legacyDocument == null && dom == null)
			{
				throw new InvokeException(baa.bgq.DF());
			}
			return documentTitle;
		}

		/// <summary>
		/// Returns the layout that the PDF renderer would produce, without writing output; width
		/// adjustment here is local and does not change htmlWidthPx.
		/// </summary>
		public virtual RallaLix.Engine.Dom.Layout Layout()
		{
			if (dom == null)
			{
				// A legacy document and a missing document are told apart by different messages.
				throw new IllegalStateException(legacyDocument != null ? baa.bgq.Dl() : baa.bgq.DF());
			}
			// The stamp goes into the DOM itself, so it is present in the returned layout.
			this.ApplyDemoWatermark();
			GetFileCache(baseUrl == null ? baa.bgq.be() : baseUrl.ToString());
			int width = htmlWidthPx;
			if (adjustHtmlWidth)
			{
				// The measured width is used only when it is wider than the set width and below
				// 16383.
				float w = MeasureWidth();
				if (w > width && w < 16383f)
				{
					width = (int) w;
				}
			}
			PdfTargetRenderer42 r = new PdfTargetRenderer42(pageRange, PdfSpec.PDF_1_7, errorPolicy, statusMessages);
			if (columns > 1 && !adjustHtmlWidth && fitPageVerticalAlign == 0)
			{
				r.SetMulticolumn(columns, columnSpan);
			}
			r.SetInitialPageNumber(initialPageNumber);
			r.SetPageFormats(pageSizesByScope);
			r.SetPageMargins(pageMarginsByScope);
			// The resource loader thread pool is shut down even when layout fails.
			try
			{
				return RallaLix.Engine.Dom.Layout.Of(r.Layout42(engine, dom, this, width), r.GetLayoutScale());
			}
			finally
			{
				this.ShutdownResourceLoader();
			}
		}

		/// <summary>
		/// Returns the DOM wrapped for callers after inserting the demo stamp where it applies;
		/// edits to it affect later output from this instance.
		/// </summary>
		public virtual RallaLix.Engine.Dom.Document GetDocument()
		{
			if (dom == null)
			{
				throw new IllegalStateException(legacyDocument != null ? baa.bgq.DM() : baa.bgq.DF());
			}
			this.ApplyDemoWatermark();
			return RallaLix.Engine.Dom.Document.Of(dom);
		}

		public virtual void WritePDF(OutputStream os)
		{
			this.WritePDF(os, baa.bgq.ap());
		}

		/// <summary>
		/// Maps a format name to a PDF spec: aq() adds PDF/UA-1 and PDF/A-2a, aQ() adds PDF/A-1b,
		/// ap() keeps plain PDF 1.7, and any other name throws.
		/// </summary>
		public virtual void WritePDF(OutputStream os, string pdfFormat)
		{
			PdfSpec format = PdfSpec.PDF_1_7;
			if (baa.bgq.aq().Equals(pdfFormat))
			{
				format = format.Combine(PdfSpec.PDFUA_1).Combine(PdfSpec.PDFA_2A);
			}
			else
			{
				if (baa.bgq.aQ().Equals(pdfFormat))
				{
					format = format.Combine(PdfSpec.PDFA_1B);
				}
				else
				{
					if (!baa.bgq.ap().Equals(pdfFormat))
					{
						throw new InvokeException(baa.bgq.Dm() + pdfFormat + baa.bgq.DN());
					}
				}
			}
			this.WritePDF(os, format);
		}

		/// <summary>
		/// Gives the spec a PDF version when it has none, records a status message when the license
		/// does not cover the requested PDF/A or PDF/UA level, and renders, mapping cancellation to
		/// ForcedTerminationException.
		/// </summary>
		public virtual void WritePDF(OutputStream os, PdfSpec pdfFormat)
		{
			ReportOutputStart();
			if (!pdfFormat.HasPdfVersion())
			{
				pdfFormat = new PdfSpec(pdfFormat);
			}
			if (pdfFormat.IsPdfa() && (this.auth == null || !this.auth.AllowsPdfA1b()) || (pdfFormat.IsPdfua() || pdfFormat.IsPdfa123a()) && (this.auth == null || !this.auth.AllowsPdfA1a()))
			{
				this.statusMessages.Add(StatusMessage.GetMessage(4, pdfFormat + baa.bgq.Dn()));
			}
			try
			{
				this.WritePdfChecked(os, pdfFormat);
			}
			catch (RenderProgress.Cancelled)
			{
				throw new ForcedTerminationException();
			}
			finally
			{
				this.ShutdownResourceLoader();
			}
		}

		/// <summary>
		/// Stops the FileCache worker threads; called in the finally blocks of the output methods.
		/// </summary>
		private void ShutdownResourceLoader()
		{
			if (fontCache != null && fontCache.fileCache != null)
			{
				this.fontCache.fileCache.ShutdownThreadPool();
			}
		}

		/// <summary>
		/// Sets a DOM user-data flag for the duration of the render when the license does not cover
		/// the requested conformance level, and resets it to FALSE afterwards, on success or
		/// failure.
		/// </summary>
		private void WritePdfChecked(OutputStream os, PdfSpec pdfFormat)
		{
			if (this.dom == null)
			{
				throw new InvokeException(baa.bgq.DF());
			}
			bool legacyPdfa1a = pdfFormat != null && (pdfFormat.IsPdfa() && (this.auth == null || !this.auth.AllowsPdfA1b()) || (pdfFormat.IsPdfua() || pdfFormat.IsPdfa123a()) && (this.auth == null || !this.auth.AllowsPdfA1a()));
			dom.SetUserData(baa.bgq.DO(), JBoolean.ValueOf(legacyPdfa1a));
			try
			{
				this.RenderPdf(os, pdfFormat);
			}
			finally
			{
				dom.SetUserData(baa.bgq.DO(), JBoolean.FALSE);
			}
		}

		/// <summary>
		/// Reports whether any text needs glyphs from the builtin font that the charset DP() cannot
		/// encode; a missing document or font gives false.
		/// </summary>
		private static bool UsesBuiltinFontGlyphs(RallaLix.Engine.Html.Engine.Dom.Document d)
		{
			RallaLix.Awt.Font gyre = BuiltinFonts.Font(baa.bgq.Do(), RallaLix.Awt.Font.PLAIN);
			if (d == null || gyre == null)
			{
				return false;
			}
			CharsetEncoder winAnsi = Charset.ForName(baa.bgq.DP()).NewEncoder();
			// A one-element array lets the visitor hand its result back through the Traverse call.
			bool[] found = new bool[] {false};
			d.Traverse(new WinAnsiTextVisitor(found, winAnsi, gyre));
			return found[0];
		}

		/// <summary>
		/// Renders the DOM to PDF through PdfTargetRenderer42 with encryption, metadata and
		/// multicolumn settings, checks for font and image errors, and then, when a merge was
		/// requested, combines the result with the other document.
		/// </summary>
		private void RenderPdf(OutputStream os, PdfSpec pdfFormat)
		{
			// Ensures the font cache, and with it the resource loader, exists before fonts are
			// inspected.
			GetFileCache(baseUrl == null ? baa.bgq.be() : baseUrl.ToString());
			// Both branches only log; the builtin font check runs only when the format is not
			// PDF/A-2 or -3 with builtin font files.
			if (pdfFormat != null && pdfFormat.IsPdfa23() && fontCache.UseBuiltinFontFiles())
			{
				this.Log(32, baa.bgq.Dp());
			}
			else
			{
				if (UsesBuiltinFontGlyphs(dom) && fontCache.UseBuiltinFontFiles())
				{
					this.Log(32, baa.bgq.DQ());
				}
			}
			// Unlike Layout, a wider measured width is kept in htmlWidthPx and recorded in
			// actualHtmlWidth; 800 px set and 1024 px measured leaves 1024 for this render and
			// later ones.
			if (this.adjustHtmlWidth)
			{
				float w = MeasureWidth();
				if (w > htmlWidthPx && w < 16383f)
				{
					this.htmlWidthPx = (int) w;
					this.actualHtmlWidth = htmlWidthPx;
				}
			}
			PdfTargetRenderer42 r = new PdfTargetRenderer42(pageRange, pdfFormat, errorPolicy, statusMessages);
			r.SetPassword(pdfPassword);
			// Permissions are passed only for a positive encryption method; the password is always
			// set, possibly null.
			if (pdfEncryptionMethod > 0)
			{
				r.SetPermissions(pdfPermissions, pdfEncryptionMethod);
			}
			r.SetAuthorName(authorName);
			r.SetDocumentTitle(documentTitle);
			r.SetCustomMetadataRecords(metadata);
			r.MonitorProgressWith(progressMeter);
			if (columns > 1 && !adjustHtmlWidth && fitPageVerticalAlign == 0)
			{
				r.SetMulticolumn(columns, columnSpan);
			}
			OutputStream orig = null;
			// When merging, the renderer writes into a memory buffer, and the caller's stream
			// receives the merged bytes later.
			if (mergeDocument != null)
			{
				orig = os;
				os = new ByteArrayOutputStream();
				if (mergeToPage < 0)
				{
					mergeToPage = mergeDocument.GetNumberOfPages();
				}
				int range = mergeToPage - mergeFromPage + 1;
				// With the other document in front, numbering continues after its selected pages:
				// pages 3 to 7 give a range of 5, so numbering starting at 1 becomes 6.
				if (!mergeAppend)
				{
					initialPageNumber += range; // put on first page after document
				}
			}
			r.SetInitialPageNumber(initialPageNumber);
			r.SetPageFormats(pageSizesByScope);
			r.SetPageMargins(pageMarginsByScope);
			RStatus status = r.Render42(engine, dom, this, htmlWidthPx, fontCache, baseUrl, os);
			pagedDocument = null;
			// The page count is updated only when rendering reports OK.
			if (status == RStatus.OK)
			{
				this.pageCount = r.actualNumberOfPages;
			}
			// Image loading errors are held by the image store and raised here, after rendering
			// has finished.
			System.IO.IOException pe = engine.GetImageStore().TakePendingError();
			if (pe != null)
			{
				throw pe;
			}
			// Missing font families always fail the call; missing glyphs fail only under STRICT
			// and are otherwise logged.
			string missingFamilies = engine.GetFontResolver().TakeMissingFamilies();
			if (missingFamilies != null)
			{
				throw new System.IO.IOException(baa.bgq.Dq() + missingFamilies + baa.bgq.DR());
			}
			string missingGlyphs = engine.GetFontResolver().TakeMissingGlyphs();
			if (missingGlyphs != null)
			{
				// The hint DS() is added only when no font directories were configured.
				string msg = baa.bgq.Dr() + missingGlyphs + (this.fontDirs == null ? baa.bgq.DS() : baa.bgq.M());
				if (errorPolicy.GetValueOrDefault() == Constants.ErrorPolicy.STRICT)
				{
					throw new System.IO.IOException(msg);
				}
				else
				{
					Log(16, msg);
				}
			}
			// Closes either the caller's stream or, when merging, the memory buffer.
			os.Close();
			if (mergeDocument != null)
			{
				if (orig != null)
				{
					try
					{
						// The rendered bytes are parsed back so their metadata can be combined
						// with the other document's.
						sbyte[] source = ((ByteArrayOutputStream) os).ToByteArray();
						PdfDocument rendered = new PdfDocument(source, null);
						rendered.Read();

						PdfDocument added = mergeDocument;
						// Counts all pages of the other document, then subtracts one for each page
						// deleted below.
						pageCount += added.GetNumberOfPages();
						if (mergeFromPage != 1 || mergeToPage > 0)
						{
							// Pages above mergeToPage are deleted from the end first, then page 1
							// is deleted mergeFromPage - 1 times: from 10 pages with range 3 to 7,
							// pages 10, 9, 8 go and then two front pages, leaving 5.
							for (int pg = added.GetNumberOfPages(); mergeToPage > 0 && pg > mergeToPage; pg--)
							{
								added.DeletePage(pg);
								pageCount--;
							}
							for (int pg = 1; pg < mergeFromPage; pg++)
							{
								added.DeletePage(1);
								pageCount--;
							}
						}
						// Author and title set on this instance win; otherwise the other
						// document's values are taken when it has them.
						if (authorName == null)
						{
							string author = added.GetAuthor();
							if (author != null)
							{
								rendered.SetAuthor(author);
							}
						}
						else
						{
							rendered.SetAuthor(authorName);
						}
						if (documentTitle == null)
						{
							string value = added.GetTitle();
							if (value != null)
							{
								rendered.SetTitle(value);
							}
						}
						else
						{
							rendered.SetTitle(documentTitle);
						}
						// Subject and keywords only fill gaps in the rendered document.
						if (rendered.GetSubject() == null)
						{
							string value = added.GetSubject();
							if (value != null)
							{
								rendered.SetSubject(value);
							}
						}
						if (rendered.GetKeywords() == null)
						{
							string value = added.GetKeywords();
							if (value != null)
							{
								rendered.SetKeywords(value);
							}
						}
						// The trimmed document is written out again so the merger receives its
						// current pages.
						ByteArrayOutputStream addedOutput = new ByteArrayOutputStream();
						added.Write(addedOutput);
						sbyte[] enc = addedOutput.ToByteArray();
						PdfMerger merger = new PdfMerger();
						// append puts the rendered pages first; otherwise the other document comes
						// first, matching the numbering shift made earlier.
						if (mergeAppend)
						{
							merger.AddSource(source).SelectPages(baa.bgq.Ch());
							merger.AddSource(enc).SelectPages(baa.bgq.Ch());
						}
						else
						{
							merger.AddSource(enc).SelectPages(baa.bgq.Ch());
							merger.AddSource(source).SelectPages(baa.bgq.Ch());
						}
						// Document info is taken from the rendered document, which by now carries
						// the combined metadata.
						merger.MergeOutlines(true);
						merger.Info(baa.bgq.Ds(), rendered.GetTitle());
						merger.Info(baa.bgq.DT(), rendered.GetAuthor());
						merger.Info(baa.bgq.Dt(), rendered.GetSubject());
						merger.Info(baa.bgq.DU(), rendered.GetKeywords());
						merger.Info(baa.bgq.Du(), rendered.GetCreator());
						merger.Info(baa.bgq.DV(), rendered.GetProducer());
						merger.Info(baa.bgq.Dv(), rendered.GetCreationDate());
						merger.Info(baa.bgq.DW(), rendered.GetModDate());
						string passw = null;
						int perms = -1;
						// When the password equals Dw() no password is applied, but the
						// permissions still are.
						if (pdfEncryptionMethod > 0)
						{
							passw = baa.bgq.Dw().Equals(pdfPassword) ? null : pdfPassword;
							perms = pdfPermissions;
						}
						if (passw != null || perms > 0)
						{
							// Encryption is applied only when the output format allows it;
							// otherwise the merged file is written unencrypted.
							if (pdfFormat.AllowsEncryption())
							{
								RallaLix.Engine.Pdf.Cos.Security.PdfEncryptor.Options o = new RallaLix.Engine.Pdf.Cos.Security.PdfEncryptor.Options().UserPassword(passw).OwnerPassword(passw);
								if (perms > 0)
								{
									o.Permissions(perms);
								}
								merger.EncryptOutput(o);
							}
						}
						orig.Write(merger.MergeToBytes());
						orig.Close();
					}
					catch (System.Exception t)
					{
						// Any failure during merging is printed and rethrown as an IOException
						// carrying the original message.
						JThrowable.PrintStackTrace(t);
						throw new System.IO.IOException(baa.bgq.DX() + JThrowable.GetMessage(t));
					}
				}
			}
		}

		/// <summary>
		/// Lays out at the current HTML width and returns the resulting content width; the second
		/// argument is at least 1.
		/// </summary>
		private float MeasureWidth()
		{
			return engine.Render(dom, (float) htmlWidthPx, JMath.Max(1f, (float) htmlWidthPx)).GetWidth();
		}

		/// <summary>
		/// Writes RTF, adding a status message when the license does not allow RTF; the WMF flag
		/// chooses between two option constants.
		/// </summary>
		public virtual void WriteRTF(OutputStream os, bool convertImagesToWMF)
		{
			ReportOutputStart();
			if (this.auth == null || !this.auth.AllowsRtf())
			{
				this.statusMessages.Add(StatusMessage.GetMessage(3, null));
			}
			string opts = baa.bgq.aS();
			if (convertImagesToWMF)
			{
				opts = baa.bgq.@as();
			}
			try
			{
				this.WriteRtf(os, opts);
			}
			catch (RenderProgress.Cancelled)
			{
				throw new ForcedTerminationException();
			}
			finally
			{
				this.ShutdownResourceLoader();
			}
		}

		/// <summary>
		/// Writes DOCX with the same license check and cleanup as WriteRTF.
		/// </summary>
		public virtual void WriteDOCX(OutputStream os)
		{
			ReportOutputStart();
			if (this.auth == null || !this.auth.AllowsRtf())
			{
				this.statusMessages.Add(StatusMessage.GetMessage(3, null));
			}
			try
			{
				this.WriteDocx(os);
			}
			catch (RenderProgress.Cancelled)
			{
				throw new ForcedTerminationException();
			}
			finally
			{
				this.ShutdownResourceLoader();
			}
		}

		/// <summary>
		/// Builds the word model from a fresh pagination and writes RTF with the creation date,
		/// closing the stream afterwards.
		/// </summary>
		private void WriteRtf(OutputStream os, string opts)
		{
			if (this.dom == null)
			{
				throw new InvokeException(baa.bgq.DF());
			}
			this.GetFileCache(baseUrl == null ? baa.bgq.be() : baseUrl.ToString());
			// As in RenderPdf, a wider measured width is kept for this and later output.
			if (this.adjustHtmlWidth)
			{
				float w = MeasureWidth();
				if (w > htmlWidthPx && w < 16383f)
				{
					this.htmlWidthPx = (int) w;
					this.actualHtmlWidth = htmlWidthPx;
				}
			}
			RallaLix.Engine.Html.Engine.Word.WordModel.Document document = this.BuildWordModel();
			if (progressMeter != null)
			{
				progressMeter.Update(55, null);
				progressMeter.Update(45, null);
			}
			new RtfWriter(document, GetCreationDate()).Write(os);
			os.Close();
			if (progressMeter != null)
			{
				progressMeter.Update(50, null);
			}
		}

		/// <summary>
		/// DOCX counterpart of WriteRtf, sharing the width adjustment and model building.
		/// </summary>
		private void WriteDocx(OutputStream os)
		{
			if (this.dom == null)
			{
				throw new InvokeException(baa.bgq.DF());
			}
			this.GetFileCache(baseUrl == null ? baa.bgq.be() : baseUrl.ToString());
			if (this.adjustHtmlWidth)
			{
				float w = MeasureWidth();
				if (w > htmlWidthPx && w < 16383f)
				{
					this.htmlWidthPx = (int) w;
					this.actualHtmlWidth = htmlWidthPx;
				}
			}
			RallaLix.Engine.Html.Engine.Word.WordModel.Document document = this.BuildWordModel();
			if (progressMeter != null)
			{
				progressMeter.Update(56, null);
				progressMeter.Update(45, null);
			}
			new DocxWriter(document, GetCreationDate()).Write(os);
			os.Close();
			if (progressMeter != null)
			{
				progressMeter.Update(50, null);
			}
		}

		/// <summary>
		/// Paginates in document mode and converts pages into a word processing model, adding a
		/// demo footer when the license does not cover RTF.
		/// </summary>
		private RallaLix.Engine.Html.Engine.Word.WordModel.Document BuildWordModel()
		{
			PagedDocument paged = this.RenderPaged(false);
			// Points per pixel, the inverse of the paging scale: at 2 px per pt overall, ppp is
			// 0.5.
			float ppp = 1 / (GetPixelsPerPoint(false) * 1.35f);
			WordModelBuilder builder = new WordModelBuilder(paged, engine, ppp);
			// The builder polls the termination flag and signals with Terminated, which is mapped
			// to ForcedTerminationException.
			builder.CheckTerminationWith(IsTerminationRequested);
			bool accessible = this.auth != null && !this.auth.invalid && this.auth.AllowsPdfA1a();
			builder.SetAccessible(accessible);
			RallaLix.Engine.Html.Engine.Word.WordModel.Document model;
			try
			{
				model = builder.Build();
			}
			catch (WordModelBuilder.Terminated)
			{
				throw new ForcedTerminationException();
			}
			model.author = authorName;
			// The model's own title is kept unless it is null or empty, in which case the document
			// title is used.
			if (model.title == null || JString.Length(model.title) == 0)
			{
				model.title = documentTitle;
			}
			// The title survives only when the license allows accessible output.
			if (!accessible)
			{
				model.title = null;
			}
			if (this.auth == null || this.auth.invalid || !this.auth.AllowsRtf())
			{
				AddDemoFooter(model);
			}
			return model;
		}

		/// <summary>
		/// Adds to every section a footer paragraph of text followed by an underlined link,
		/// creating the footer list if absent.
		/// </summary>
		private static void AddDemoFooter(RallaLix.Engine.Html.Engine.Word.WordModel.Document docx)
		{
			foreach (RallaLix.Engine.Html.Engine.Word.WordModel.Section section in docx.sections)
			{
				RallaLix.Engine.Html.Engine.Word.WordModel.RunProps runProps = new RallaLix.Engine.Html.Engine.Word.WordModel.RunProps();
				runProps.font = baa.bgq.Dx();
				runProps.size = 12;
				// The link style copies the text style, so both use the same font and size.
				RallaLix.Engine.Html.Engine.Word.WordModel.RunProps docLinkProps = runProps.Copy();
				docLinkProps.href = baa.bgq.DY();
				docLinkProps.underline = true;
				RallaLix.Engine.Html.Engine.Word.WordModel.Line line = new RallaLix.Engine.Html.Engine.Word.WordModel.Line();
				line.items.Add(new RallaLix.Engine.Html.Engine.Word.WordModel.Text(baa.bgq.Dy(), runProps));
				line.items.Add(new RallaLix.Engine.Html.Engine.Word.WordModel.Text(baa.bgq.DY(), docLinkProps));
				RallaLix.Engine.Html.Engine.Word.WordModel.Paragraph para = new RallaLix.Engine.Html.Engine.Word.WordModel.Paragraph();
				para.lines.Add(line);
				if (section.footer == null)
				{
					section.footer = new ArrayList<RallaLix.Engine.Html.Engine.Word.WordModel.Block>();
				}
				section.footer.Add(para);
				// A footer distance of zero or less becomes 360.
				if (section.footerDistance <= 0)
				{
					section.footerDistance = 360;
				}
			}
		}

		/// <summary>
		/// Takes the date from parameter Y() or else system property Y(), accepts a PDF-style date
		/// or an ISO-style string, and otherwise formats the current UTC time with pattern db().
		/// </summary>
		private string GetCreationDate()
		{
			// prefer per-instance date, fall back to the system property
			string iso = this.parameters == null ? null : this.parameters.GetProperty(baa.bgq.Y());
			if (iso == null)
			{
				iso = JSystem.GetProperty(baa.bgq.Y());
			}
			// Needs the DZ() prefix and at least 16 characters, so the two prefix characters are
			// followed by 14 date and time digits.
			if (iso != null && JString.StartsWith(iso, baa.bgq.DZ()) && JString.Length(iso) >= 16)
			{
				string pdfPfx = JString.Substring(iso, 2);
				// Splits those digits as 4+2+2 and 2+2+2 and joins the parts with separator
				// constants.
				string date = JString.Substring(pdfPfx, 0, 4) + baa.bgq.bX() + JString.Substring(pdfPfx, 4, 6) + baa.bgq.bX() + JString.Substring(pdfPfx, 6, 8) + baa.bgq.Dz() + JString.Substring(pdfPfx, 8, 10) + baa.bgq.dA() + JString.Substring(pdfPfx, 10, 12) + baa.bgq.dA() + JString.Substring(pdfPfx, 12, 14);
				// Text after the 14 digits, with dB() removed, is the zone; without it the zone is
				// da().
				string tz = JString.Length(pdfPfx) > 14 ? JString.Replace(JString.Substring(pdfPfx, 14), baa.bgq.dB(), baa.bgq.M()) : baa.bgq.da();
				// A five-character zone such as +0100 is split after its third character with dA()
				// between the two parts.
				if (JString.Length(tz) == 5)
				{
					tz = JString.Substring(tz, 0, 3) + baa.bgq.dA() + JString.Substring(tz, 3);
				}
				return date + tz;
			}
			// A string of at least 19 characters with a dash at index 4 is passed through
			// unchanged.
			if (iso != null && JString.Length(iso) >= 19 && JString.CharAt(iso, 4) == '-')
			{
				return iso;
			}
			return RallaLix.Java.Time.OffsetDateTime.Now(RallaLix.Java.Time.ZoneOffset.UTC).Format(DateTimeFormatter.OfPattern(baa.bgq.db()));
		}

		public virtual void SetRenderingHints(Map<object, object> hints)
		{
			this.callLog.Append(baa.bgq.dC());
			// The hints are copied, so later changes to the caller's map do not affect rendering.
			this.renderingHints = hints == null ? null : new HashMap<object, object>(hints);
		}

		/// <summary>
		/// Writes one image file per selected page and returns a File built from the prefix and
		/// dc() in the target directory.
		/// </summary>
		public virtual File RenderAsImages(File dir, string fileNamePrefix, string format)
		{
			ReportOutputStart();
			format = NormalizeImageFormat(format);
			// With no directory but a prefix, files go to the directory named by system property
			// bw().
			if (dir == null && fileNamePrefix != null)
			{
				dir = new File(JSystem.GetProperty(baa.bgq.bw()));
			}
			try
			{
				this.WriteImageFiles(dir, fileNamePrefix, format);
			}
			finally
			{
				this.ShutdownResourceLoader();
			}
			return new File(dir, fileNamePrefix + baa.bgq.dc());
		}

		/// <summary>
		/// Trims and lowercases the name; dD() is an alias for aR(); six names are accepted and any
		/// other throws.
		/// </summary>
		private static string NormalizeImageFormat(string format)
		{
			string fx = format == null ? baa.bgq.M() : JString.ToLowerCase(JString.Trim(format), Locale.ROOT);
			if (baa.bgq.dD().Equals(fx))
			{
				return baa.bgq.aR();
			}
			foreach (string k in new string[] {baa.bgq.aR(), baa.bgq.ar(), baa.bgq.aT(), baa.bgq.at(), baa.bgq.S(), baa.bgq.s()})
			{
				if (k.Equals(fx))
				{
					return k;
				}
			}
			throw new InvokeException(baa.bgq.dd() + format + baa.bgq.dE());
		}

		public virtual sbyte[][] RenderAsImages(string format)
		{
			ReportOutputStart();
			format = NormalizeImageFormat(format);
			// Without image rights the call still renders and only records a status message.
			if (this.auth == null || !this.auth.AllowsImage())
			{
				this.statusMessages.Add(StatusMessage.GetMessage(5, null));
			}
			try
			{
				return this.RenderImageBytes(format);
			}
			finally
			{
				this.ShutdownResourceLoader();
			}
		}

		public virtual BufferedImage[] RenderAsImages()
		{
			ReportOutputStart();
			if (this.auth == null || !this.auth.AllowsImage())
			{
				this.statusMessages.Add(StatusMessage.GetMessage(5, null));
			}
			try
			{
				return this.RenderImages();
			}
			finally
			{
				this.ShutdownResourceLoader();
			}
		}

		/// <summary>
		/// Paints each selected page into an ARGB image, reporting progress per page.
		/// </summary>
		private BufferedImage[] RenderImages()
		{
			PagedDocument imager = RenderPagedForImages();
			int[] indices = this.GetPageIndices(imager);
			BufferedImage[] results = new BufferedImage[indices.Length];
			this.SetProgressSubSteps(indices.Length);
			for (int i = 0; i < indices.Length; i++)
			{
				results[i] = this.PaintPage(imager, indices[i], BufferedImage.TYPE_INT_ARGB);
				this.ReportSegment(i, indices.Length);
			}
			// The page count covers the whole pagination, not just the selected pages.
			pageCount = imager.GetPageCount();
			ReportImagesDone();
			return results;
		}

		private sbyte[][] RenderImageBytes(string format)
		{
			// The S() and s() formats pass normalization but cannot be produced as bytes and are
			// rejected here.
			if (baa.bgq.S().Equals(format) || baa.bgq.s().Equals(format))
			{
				throw new InvokeException(baa.bgq.de());
			}
			if (!baa.bgq.aR().Equals(format) && !baa.bgq.ar().Equals(format) && !baa.bgq.aT().Equals(format) && !baa.bgq.at().Equals(format))
			{
				throw new InvokeException(baa.bgq.dF() + format);
			}
			PagedDocument imager = RenderPagedForImages();
			int[] indices = this.GetPageIndices(imager);
			// The encoder flag is set only for at(), and only aR() keeps an alpha channel.
			bool encodeBoolean = baa.bgq.at().Equals(format);
			int imageType = baa.bgq.aR().Equals(format) ? BufferedImage.TYPE_INT_ARGB : BufferedImage.TYPE_INT_RGB;
			sbyte[][] iba = JArray.Array1<sbyte[]>(indices.Length);
			this.SetProgressSubSteps(indices.Length);
			for (int i = 0; i < indices.Length; i++)
			{
				BufferedImage image = this.PaintPage(imager, indices[i], imageType);
				iba[i] = ImageProcessor.EncodeImage(null, format, encodeBoolean, false, image);
				this.ReportSegment(i, indices.Length);
			}
			pageCount = imager.GetPageCount();
			ReportImagesDone();
			return iba;
		}

		/// <summary>
		/// Paginates, ensures the target directory exists, then encodes each selected page and
		/// writes it to its own file.
		/// </summary>
		private void WriteImageFiles(File dir, string fileNamePrefix, string format)
		{
			PagedDocument imager = RenderPagedForImages();
			int[] indices = this.GetPageIndices(imager);
			// An existing directory is used as is; a missing one is created, and failing to create
			// it throws.
			if (dir != null && !dir.IsDirectory() && !dir.Mkdirs())
			{
				throw new System.IO.IOException(baa.bgq.df() + dir);
			}
			if (baa.bgq.S().Equals(format) || baa.bgq.s().Equals(format))
			{
				throw new InvokeException(baa.bgq.de());
			}
			if (!baa.bgq.aR().Equals(format) && !baa.bgq.ar().Equals(format) && !baa.bgq.aT().Equals(format) && !baa.bgq.at().Equals(format))
			{
				throw new InvokeException(baa.bgq.dF() + format);
			}
			bool encodeBoolean = baa.bgq.at().Equals(format);
			int imageType = baa.bgq.aR().Equals(format) ? BufferedImage.TYPE_INT_ARGB : BufferedImage.TYPE_INT_RGB;
			string extension = GetImageExtension(format);
			this.SetProgressSubSteps(indices.Length);
			for (int i = 0; i < indices.Length; i++)
			{
				int pageIndex = indices[i];
				BufferedImage image = this.PaintPage(imager, pageIndex, imageType);
				sbyte[] ba = ImageProcessor.EncodeImage(null, format, encodeBoolean, false, image);
				// Page index 0 gets no numbered suffix; index 2 gets dG() followed by 2, before
				// l() and the extension.
				string segmentSuffix = pageIndex == 0 ? baa.bgq.M() : baa.bgq.dG() + pageIndex.ToString();
				FileOutputStream fileOut = new FileOutputStream(new File(dir, fileNamePrefix + segmentSuffix + baa.bgq.l() + extension));
				try
				{
					fileOut.Write(ba);
				}
				finally
				{
					fileOut.Close();
				}
				ReportSegment(i, indices.Length);
			}
			pageCount = imager.GetPageCount();
			ReportImagesDone();
		}

		private void SetProgressSubSteps(int segments)
		{
			if (this.progressMeter != null)
			{
				this.progressMeter.SetSubSteps(segments);
			}
		}

		/// <summary>
		/// Reports a 1-based segment number against the total, so the first of five pages shows 1
		/// of 5.
		/// </summary>
		private void ReportSegment(int segment, int segments)
		{
			if (this.progressMeter != null)
			{
				this.progressMeter.Update(40, (segment + 1).ToString() + baa.bgq.dg() + segments.ToString());
			}
		}

		private void ReportImagesDone()
		{
			if (progressMeter != null)
			{
				this.progressMeter.Update(50, null);
			}
		}

		/// <summary>
		/// aT() and at() share the extension dH(); every other format uses dD().
		/// </summary>
		private static string GetImageExtension(string format)
		{
			if (baa.bgq.aT().Equals(format) || baa.bgq.at().Equals(format))
			{
				return baa.bgq.dH();
			}
			return baa.bgq.dD();
		}

		/// <summary>
		/// Returns 0-based indices of pages in the output range, or all pages when no range is set;
		/// with 5 pages and a range covering pages 2 and 3 the result is [1, 2].
		/// </summary>
		private int[] GetPageIndices(PagedDocument imager)
		{
			int pages = imager.GetPageCount();
			if (pageRange == null || JString.Length(JString.Trim(pageRange)) == 0)
			{
				int[] allIndices = new int[pages];
				for (int ip = 0; ip < pages; ip++)
				{
					allIndices[ip] = ip;
				}
				return allIndices;
			}
			ArrayList<int?> indexList = new ArrayList<int?>();
			for (int ip = 0; ip < pages; ip++)
			{
				if (RallaLix.Engine.Util.Commons.PageInRange(ip + 1, pages, pageRange))
				{
					indexList.Add(JInteger.ValueOf(ip));
				}
			}
			int[] indices = new int[indexList.Size()];
			for (int i = 0; i < indices.Length; i++)
			{
				indices[i] = JNumber.IntValue(indexList.Get(i));
			}
			return indices;
		}

		/// <summary>
		/// Paints one page into a new image of at least 1 by 1 pixels, applying rendering hints and
		/// the page's stretch factor.
		/// </summary>
		private BufferedImage PaintPage(PagedDocument imager, int pageIndex, int type)
		{
			Page p = imager.GetPage(pageIndex);
			int width = JMath.Max(1, p.GetPixelWidth());
			int height = JMath.Max(1, p.GetPixelHeight());
			BufferedImage image = new BufferedImage(width, height, type);
			Graphics2D g = image.CreateGraphics();
			try
			{
				if (renderingHints != null)
				{
					g.SetRenderingHints(renderingHints);
				}
				float stretch = imager.SegmentStretch(p);
				// A stretch within 0.0001 of 1 is treated as no scaling.
				if (JMath.Abs(stretch - 1f) > 0.0001f)
				{
					g.Scale(stretch, stretch);
				}
				imager.PaintPage(g, pageIndex);
			}
			finally
			{
				g.Dispose();
			}
			return image;
		}

		/// <summary>
		/// Mode -1024 returns a license description, with the Auth email field when present,
		/// instead of a document dump.
		/// </summary>
		public virtual string Dump(int mode)
		{
			if (mode == -1024)
			{
				if (auth != null && !auth.invalid)
				{
					if (auth.email == null)
					{
						return baa.bgq.dh();
					}
					return baa.bgq.dI() + auth.email;
				}
				return baa.bgq.di();
			}
			return this.DumpDocument(mode);
		}

		private string DumpDocument(int mode)
		{
			if (this.dom == null)
			{
				throw new InvokeException(baa.bgq.DF());
			}
			// Without bit 1 a cached pagination is reused; with bit 1 or no cache the document is
			// paginated again.
			RenderedDocument doc = ((mode & 1) == 0 && pagedDocument != null ? pagedDocument : RenderPagedForImages()).GetDocument();
			string msg = null;
			// Bit 1 adds a DOM dump and bit 8 a layout dump, appended after a BY() separator when
			// both are present; neither bit yields M().
			if ((mode & 1) != 0)
			{
				msg = DocumentDump.DumpDom(doc, engine.GetConfig());
			}
			if ((mode & 8) != 0)
			{
				string debugDoc = DocumentDump.DumpLayout(doc);
				msg = (msg == null ? baa.bgq.M() : msg + baa.bgq.BY()) + debugDoc;
			}
			if (msg != null)
			{
				return msg;
			}
			return baa.bgq.M();
		}

		public virtual void ProtectPhysicalUnitDimensions(bool keepPhysicalUnitDimensions)
		{
			this.callLog.Append(baa.bgq.dJ());
			this.keepPhysicalUnitDimensions = keepPhysicalUnitDimensions;
		}

		public static float TranslateToPt(float mm)
		{
			double MM_IN_UNITS = 2.835; // 1mm = 2.835pt
			// Multiplies by 2.835. For example, 10 mm gives 28.35.
			return (float) (mm * MM_IN_UNITS);
		}

		/// <summary>
		/// Returns points per user-space unit for the content width, which is clamped to at least
		/// 1: 600 pt less 50 pt margins each side over 1000 units gives 0.5.
		/// </summary>
		public static float PredictScale(PageMargins pageMargins, PageSize pageSize, int userSpace)
		{
			float w = pageSize.width - pageMargins.left - pageMargins.right;
			if (w < 1)
			{
				w = 1;
			}
			return w / userSpace;
		}

		/// <summary>
		/// Divides the content height, clamped to at least 1, by that scale: 720 pt of content at
		/// scale 0.5 gives 1440 user units.
		/// </summary>
		public static int PredictPageHeight(PageMargins pageMargins, PageSize pageSize, int userSpace)
		{
			float h = pageSize.height - pageMargins.top - pageMargins.bottom;
			if (h < 1)
			{
				h = 1;
			}
			float s = PredictScale(pageMargins, pageSize, userSpace);
			if (s != 0)
			{
				return (int) (h / s);
			}
			return 0;
		}

		/// <summary>
		/// Stores a copy of the map, or an empty map for null, so later changes to the caller's map
		/// have no effect; three reserved keys are removed.
		/// </summary>
		public virtual void SetDynamicData(Map<string, string> map)
		{
			this.callLog.Append(baa.bgq.dj() + (map != null ? map.Size().ToString() : baa.bgq.cn()) + baa.bgq.dK());
			this.dynamicData = map == null ? new HashMap<string, string>() : new HashMap<string, string>(map);
			this.dynamicData.Remove(baa.bgq.dk());
			this.dynamicData.Remove(baa.bgq.dL());
			// DA() is the title variable that LoadDocument fills in, so user data cannot replace
			// it.
			this.dynamicData.Remove(baa.bgq.DA());
		}

		/// <summary>
		/// Trimmed locations are appended to parameter T() with Cn() between entries; null or blank
		/// input is ignored.
		/// </summary>
		public virtual void AddAllowedResourceLocation(string locations)
		{
			this.callLog.Append(baa.bgq.dl() + locations + baa.bgq.BY());
			if (locations == null || JString.IsEmpty(JString.Trim(locations)))
			{
				return;
			}
			if (parameters == null)
			{
				parameters = new Properties();
			}
			string resources = this.parameters.GetProperty(baa.bgq.T());
			parameters.Put(baa.bgq.T(), resources == null || JString.IsEmpty(JString.Trim(resources)) ? JString.Trim(locations) : resources + baa.bgq.Cn() + JString.Trim(locations));
		}

		/// <summary>
		/// Stores only recognized keys; several keys act directly instead, and unrecognized keys
		/// are dropped. If no parameter remains, the property set is set back to null.
		/// </summary>
		public virtual void SetParam(string key, string value)
		{
			if (this.parameters == null)
			{
				this.parameters = new Properties();
			}
			this.callLog.Append(baa.bgq.dM() + key + baa.bgq.dm() + value + baa.bgq.BY());
			if (baa.bgq.aN().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			else if (baa.bgq.aO().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			else if (baa.bgq.ao().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			else if (baa.bgq.U().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			else if (baa.bgq.aJ().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			else if (baa.bgq.aj().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			else if (baa.bgq.aC().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			else if (baa.bgq.Y().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			else if (baa.bgq.z().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			else if (baa.bgq.Z().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			else if (baa.bgq.ae().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			else if (baa.bgq.ab().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			else if (baa.bgq.aM().Equals(key))
			{
			}
			else if (baa.bgq.ak().Equals(key))
			{
				// This key only switches a flag and stores nothing; the empty branch above ignores
				// aM() entirely.
				this.paramOptionEnabled = true;
			}
			else if (baa.bgq.aa().Equals(key) && baa.bgq.dN().Equals(value))
			{
				// Sets a static flag on Style, which affects every instance in the process.
				RallaLix.Engine.Html.Doc.Style.doNotDumpDefaultStyle = true;
			}
			else if (baa.bgq.w().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			else if (baa.bgq.T().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			else if (baa.bgq.ad().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			else if (baa.bgq.ah().Equals(key))
			{
				try
				{
					// Parsed into the initial page number; a value that does not parse is logged
					// and the number stays unchanged.
					this.initialPageNumber = JInteger.ParseInt(value);
				}
				catch (System.Exception t)
				{
					this.Log(256, baa.bgq.dn() + value + baa.bgq.dO() + t);
				}
			}
			else if (baa.bgq.aF().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			else if (baa.bgq.aG().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			else if (baa.bgq.u().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			else if (baa.bgq.aK().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			else if (baa.bgq.aD().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			else if (baa.bgq.aI().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			else if (baa.bgq.X().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			else if (baa.bgq.x().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			else if (baa.bgq.aA().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			else if (baa.bgq.al().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			else if (baa.bgq.@do().Equals(key))
			{
				this.parameters.Put(key, value);
			}
			// A first call with an unrecognized key leaves parameters null again.
			if (this.parameters.Size() == 0)
			{
				this.parameters = null;
			}
		}

		/// <summary>
		/// Returns page count, actual HTML width, last render metric or a copy of the status
		/// messages as the key selects, and null for any other key.
		/// </summary>
		public virtual object GetLastRenderInfo(string key)
		{
			if (baa.bgq.aP().Equals(key))
			{
				return JLong.ValueOf((long) pageCount);
			}
			if (baa.bgq.am().Equals(key))
			{
				// When no width was recorded yet, one is measured now and kept only if it is below
				// 16383.
				if (actualHtmlWidth == 0 && this.dom != null)
				{
					float w = MeasureWidth();
					if (w < 16383f)
					{
						actualHtmlWidth = (int) w;
					}
				}
				return JLong.ValueOf((long) actualHtmlWidth);
			}
			if (baa.bgq.y().Equals(key))
			{
				return JLong.ValueOf((long) lastRenderMetric);
			}
			if (baa.bgq.aL().Equals(key))
			{
				StatusMessage[] result = new StatusMessage[this.statusMessages.Size()];
				for (int i = 0; i < statusMessages.Size(); i++)
				{
					result[i] = statusMessages.Get(i);
				}
				return result;
			}
			return null;
		}

		/// <param name="description"> </param>
		public virtual void OutputRange(string description)
		{
			// The range expression is used by the PDF renderer and by GetPageIndices for image
			// output.
			this.callLog.Append(baa.bgq.dP() + description + baa.bgq.bW());
			this.pageRange = description;
		}

		private void ReportOutputStart()
		{
			if (this.progressMeter != null)
			{
				// Progress at 10 percent is reported only when a document has been loaded.
				if (this.legacyDocument != null || this.dom != null)
				{
					this.progressMeter.Update(10, null);
				}
			}
		}

		public virtual void MonitorProgressWith(ProgressListener listener)
		{
			// The meter must exist before loading, because LoadDocument connects it to the
			// engine's progress.
			if (this.legacyDocument != null || this.dom != null)
			{
				throw new InvokeException(baa.bgq.CD());
			}
			this.progressMeter = new ProgressMeter(listener);
		}

		/// <summary>
		/// Stores a metadata entry; a hidden entry gets the dp() prefix on its key, and the same
		/// key replaces an earlier value.
		/// </summary>
		public virtual void AddMetadata(string key, string value, bool hide)
		{
			if (this.metadata == null)
			{
				this.metadata = new HashMap<string, string>();
			}
			if (hide)
			{
				key = baa.bgq.dp() + key;
			}
			this.callLog.Append(baa.bgq.dQ() + key + baa.bgq.dm() + value + baa.bgq.BY());
			this.metadata.Put(key, value);
		}

		/// <summary>
		/// Routes two namespace constants to the simple form (dR() visible, dr() hidden) and stores
		/// any other namespace under a composite key after checking the prefix.
		/// </summary>
		public virtual void AddMetadata(string namespaceURI, string prefix, string key, string value)
		{
			if (namespaceURI == null || JString.IsEmpty(JString.Trim(namespaceURI)))
			{
				throw new IllegalArgumentException(baa.bgq.dq());
			}
			namespaceURI = JString.Trim(namespaceURI);
			if (baa.bgq.dR().Equals(namespaceURI))
			{
				AddMetadata(key, value, false);
			}
			else
			{
				if (baa.bgq.dr().Equals(namespaceURI))
				{
					AddMetadata(key, value, true);
				}
				else
				{
					// The prefix must match pattern dS(), must not start with Bq() when
					// lowercased, and must not be one of the reserved prefixes.
					if (prefix == null || !JString.Matches(prefix, baa.bgq.dS()) || JString.StartsWith(JString.ToLowerCase(prefix), baa.bgq.Bq()))
					{
						throw new IllegalArgumentException(baa.bgq.ds() + prefix + baa.bgq.Ci());
					}
					else
					{
						if (reservedPrefixes.Contains(prefix))
						{
							throw new IllegalArgumentException(baa.bgq.dT() + prefix + baa.bgq.dt());
						}
					}
					// Stored keys are parsed up to the first '}', so a namespace containing one
					// would be read back wrongly.
					if (JString.IndexOf(namespaceURI, '}') >= 0)
					{
						throw new IllegalArgumentException(baa.bgq.dU() + namespaceURI + baa.bgq.Ci());
					}
					if (this.metadata != null)
					{
						foreach (string q in this.metadata.KeySet())
						{
							if (JString.StartsWith(q, baa.bgq.du()))
							{
								int b = JString.IndexOf(q, '}');
								string ns = JString.Substring(q, 1, b);
								// Reads back the namespace from index 1 to the first '}' and the
								// prefix from there to the next ':'.
								string pf = JString.Substring(q, b + 1, JString.IndexOf(q, ':', b));
								// A namespace must keep its prefix and a prefix its namespace:
								// with ns A bound to p, A with q fails, B with p fails, and A with
								// p passes.
								if (ns.Equals(namespaceURI) != pf.Equals(prefix))
								{
									throw new IllegalArgumentException(baa.bgq.dV() + ns + baa.bgq.dv() + pf + baa.bgq.dW());
								}
							}
						}
					}
					else
					{
						this.metadata = new HashMap<string, string>();
					}
					// The composite key holds namespace, prefix and key, in the layout the check
					// above reads back.
					key = baa.bgq.du() + namespaceURI + baa.bgq.dw() + prefix + baa.bgq.dA() + key;
					this.callLog.Append(baa.bgq.dQ() + key + baa.bgq.dm() + value + baa.bgq.BY());
					metadata.Put(key, value);
				}
			}
		}

		/// <summary>
		/// Also updates an existing font cache immediately, since the flag is otherwise read only
		/// when caches are prepared.
		/// </summary>
		public virtual void ApplyKerning(bool enable)
		{
			this.callLog.Append(baa.bgq.dX() + JString.ValueOf(enable) + baa.bgq.BY());
			this.kerning = enable;
			this.kerningSet = true;
			if (fontCache != null)
			{
				this.fontCache.SetApplyKerning(enable);
			}
		}

		private bool IsKerningEnabled()
		{
			// Until ApplyKerning is called, kerning counts as enabled.
			if (!this.kerningSet)
			{
				return true; // default preference taken
			}
			return this.kerning;
		}

		/// <summary>
		/// Turns complex script support on or off, passing it to an existing font cache at once.
		/// </summary>
		public virtual void EnableLigatures(bool enable)
		{
			this.callLog.Append(baa.bgq.dx() + JString.ValueOf(enable) + baa.bgq.BY());
			this.complexScripts = enable;
			if (fontCache != null)
			{
				this.fontCache.SupportComplexScripts(enable);
			}
		}

		public virtual object GetCache()
		{
			return fontCache;
		}

		/// <summary>
		/// Only a FontCache is accepted; null or any other object leaves the current cache in
		/// place.
		/// </summary>
		public virtual void SetCache(object fontCache)
		{
			this.callLog.Append(baa.bgq.dY() + (fontCache == null ? baa.bgq.cn() : baa.bgq.dy()) + baa.bgq.BY());
			if (fontCache is FontCache)
			{
				this.fontCache = (FontCache) fontCache;
			}
		}

		/// <summary>
		/// Takes effect only if the FileCache has not been created yet.
		/// </summary>
		public virtual void AsyncResourceLoader(int threadPoolSize)
		{
			this.callLog.Append(baa.bgq.dZ() + threadPoolSize.ToString() + baa.bgq.BY());
			this.threadPoolSize = threadPoolSize;
		}

		private bool IsTerminationRequested()
		{
			return terminationRequested;
		}

		/// <summary>
		/// Installed process-wide by the static constructor; serves only the protocol named by
		/// BiG() and returns null for every other protocol, so those use the default handlers.
		/// </summary>
		public sealed class InternalProtocolHandlerFactory : URLStreamHandlerFactory
		{
			public InternalProtocolHandlerFactory()
			{
			}

			public URLStreamHandler CreateURLStreamHandler(string protocol)
			{
				if (!baa.bgq.BiG().Equals(protocol))
				{
					return null;
				}
				return new InternalProtocolHandler(this);
			}

			public sealed class InternalProtocolHandler : URLStreamHandler
			{
				public readonly InternalProtocolHandlerFactory factory;

				public InternalProtocolHandler(InternalProtocolHandlerFactory factory)
				{
					this.factory = factory;
				}

				/// <summary>
				/// Opens a connection object that is bound to the URL only.
				/// </summary>
				protected override URLConnection OpenConnection(URL url)
				{
					return new InternalConnection(this, url);
				}

				public sealed class InternalConnection : URLConnection
				{
					public readonly InternalProtocolHandler handler;

					public InternalConnection(InternalProtocolHandler handler, URL url) : base(url)
					{
						this.handler = handler;
					}

					/// <summary>
					/// Connecting does nothing, so no data source is attached here.
					/// </summary>
					public override void Connect()
					{
					}
				}
			}
		}

		/// <summary>
		/// Adapts engine progress callbacks to OnProgress, which filters and scales them for the
		/// meter.
		/// </summary>
		public sealed class ProgressForwarder : RenderProgress.Listener
		{
			public readonly PD4ML owner;
			public readonly ProgressMeter meter;

			public ProgressForwarder(PD4ML owner, ProgressMeter meter)
			{
				this.owner = owner;
				this.meter = meter;
			}

			public void Progress(string phase, float fraction)
			{
				owner.OnProgress(meter, phase, fraction);
			}
		}

		/// <summary>
		/// Node visitor that sets found[0] on the first text character needing the builtin font and
		/// skips the remaining nodes once set.
		/// </summary>
		public sealed class WinAnsiTextVisitor : RallaLix.Engine.Html.Engine.Dom.NodeVisitor
		{
			public readonly bool[] found;
			public readonly CharsetEncoder winAnsi;
			public readonly RallaLix.Awt.Font gyre;

			public WinAnsiTextVisitor(bool[] found, CharsetEncoder winAnsi, RallaLix.Awt.Font gyre)
			{
				this.found = found;
				this.winAnsi = winAnsi;
				this.gyre = gyre;
			}

			public void Head(RallaLix.Engine.Html.Engine.Dom.Node node)
			{
				if (found[0] || !(node is RallaLix.Engine.Html.Engine.Dom.TextNode))
				{
					return;
				}
				RallaLix.Engine.Html.Engine.Dom.Element el = node.GetParentElement();
				if (el != null)
				{
					// Text whose parent is an hR() or aHQ() element is not checked.
					if (el.Is_(baa.bgq.hR()) || el.Is_(baa.bgq.aHQ()))
					{
						return;
					}
				}
				string text = ((RallaLix.Engine.Html.Engine.Dom.TextNode) node).GetData();
				// Steps by code point, so a surrogate pair advances two chars at once.
				for (int i = 0; i < JString.Length(text); i += JCharacter.CharCount(JString.CodePointAt(text, i)))
				{
					int cp = JString.CodePointAt(text, i);
					// Counts a character that lies above 255, is not U+2010 or U+2011 (hyphen and
					// non-breaking hyphen), lies in the Basic Multilingual Plane, cannot be
					// encoded by winAnsi and can be drawn by the builtin font.
					if (cp > 255 && cp != 0x2010 && cp != 0x2011 && !JCharacter.IsSupplementaryCodePoint(cp) && !winAnsi.CanEncode((char) cp) && gyre.CanDisplay(cp))
					{
						found[0] = true;
						return;
					}
				}
			}

			public void Tail(RallaLix.Engine.Html.Engine.Dom.Node node)
			{
			}
		}
	}
}
