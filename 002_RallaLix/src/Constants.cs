/*
 * Publishes fixed option values as static read-only properties. Numeric codes are literals here,
 * while key and format names are fetched from StringTable on each read. The numbers form separate
 * groups (encryption strengths, permission flags and alignments) whose values overlap, so a value
 * only means something where its own group is expected. Instances wrap an engine Constants object
 * in _ref, with equality and hashing delegated to it, but no static value depends on that object.
 */
using RallaLix.Java.Lang;
namespace RallaLix;


public class Constants {
    /// <summary>
    /// Set by either constructor; Inner casts it back, so it must be an engine Constants.
    /// </summary>
    internal readonly object _ref;
    internal Constants(object reference, global::A.A.bab marker) {
        this._ref = reference;
    }
    public override string ToString() {
        return JObject.ToString(this._ref);
    }
    public override bool Equals(object? obj) {
        return obj is Constants x && object.Equals(_ref, x._ref);
    }
    public override int GetHashCode() {
        return JObject.HashCode(_ref);
    }
    private RallaLix.Engine.Constants Inner() {
        return (RallaLix.Engine.Constants)_ref;
    }
    /// <summary>
    /// Builds a fresh engine Constants through global::A.A.bhb and passes default for the marker
    /// argument of the internal constructor.
    /// </summary>
    public Constants() : this((object)global::A.A.bhb(() => new RallaLix.Engine.Constants()), default) { }
    /// <summary>
    /// Same value as Dimensions.POINTS_PER_MM but typed double; 72 / 25.4 ≈ 2.8346 rounds to it.
    /// </summary>
    public static double TRANSLATE_FACTOR { get { return 2.835; } }
    /// <summary>
    /// Encryption choices are sequence numbers, not bit flags: RC4_40BIT 1, RC4_128BIT 2,
    /// AES_128BIT 3, AES_256BIT 4, so combining them with | gives a different code, not both.
    /// </summary>
    public static int AES_128BIT { get { return 3; } }
    public static int AES_256BIT { get { return 4; } }
    /// <summary>
    /// Permission values are bit flags meant to be combined with |, for example AllowCopy |
    /// AllowModify = 16 | 8 = 24; each is a single power of two except AllowPrint.
    /// </summary>
    public static int AllowAnnotate { get { return 32; } }
    public static int AllowAssembly { get { return 1024; } }
    public static int AllowContentExtraction { get { return 512; } }
    public static int AllowCopy { get { return 16; } }
    public static int AllowDegradedPrint { get { return 4; } }
    public static int AllowFillingForms { get { return 256; } }
    public static int AllowModify { get { return 8; } }
    /// <summary>
    /// 2052 is 2048 + 4, so AllowPrint also sets the AllowDegradedPrint bit. Clearing AllowPrint
    /// with &amp; ~AllowPrint therefore clears degraded printing too, while AllowDegradedPrint on
    /// its own leaves bit 2048 unset.
    /// </summary>
    public static int AllowPrint { get { return 2052; } }
    /// <summary>
    /// Alignment codes run LEFT_ALIGN 1, CENTER_ALIGN 2, RIGHT_ALIGN 3 and are single choices, not
    /// flags.
    /// </summary>
    public static int CENTER_ALIGN { get { return 2; } }
    /// <summary>
    /// -1 has every bit set in two's complement, so it contains each permission flag above; for
    /// example -1 &amp; AllowCopy == 16.
    /// </summary>
    public static int DefaultPermissions { get { return -1; } }
    public static int LEFT_ALIGN { get { return 1; } }
    public static int RC4_128BIT { get { return 2; } }
    public static int RC4_40BIT { get { return 1; } }
    public static int RIGHT_ALIGN { get { return 3; } }
    /// <summary>
    /// Text values are not cached: each read calls StringTable again. Being properties rather than
    /// const fields, they cannot appear in switch case labels or attribute arguments.
    /// </summary>
    public static string DOCX { get { return StringTable.DOCX(); } }
    public static string ISO8859_1 { get { return StringTable.ISO8859_1(); } }
    public static string MULTIPAGE_TIFF { get { return StringTable.MULTIPAGE_TIFF(); } }
    public static string MULTIPAGE_TIFF_COMPRESSED { get { return StringTable.MULTIPAGE_TIFF_COMPRESSED(); } }
    /// <summary>
    /// The text of these keys, down to PD4ML_TOTAL_PAGES, exists only in StringTable, so code
    /// should read the property rather than repeat the string as a literal.
    /// </summary>
    public static string PD4ML_ALLOWED_RESOURCE_LOCATION { get { return StringTable.PD4ML_ALLOWED_RESOURCE_LOCATION(); } }
    public static string PD4ML_BACKGROUND_AS_PATTERNS { get { return StringTable.PD4ML_BACKGROUND_AS_PATTERNS(); } }
    public static string PD4ML_CACHE_ENABLE { get { return StringTable.PD4ML_CACHE_ENABLE(); } }
    public static string PD4ML_CACHE_IMAGES_IN_TMP_DIR { get { return StringTable.PD4ML_CACHE_IMAGES_IN_TMP_DIR(); } }
    public static string PD4ML_CONFIG_FILE { get { return StringTable.PD4ML_CONFIG_FILE(); } }
    public static string PD4ML_CONFIG_HANDLER_CLASS { get { return StringTable.PD4ML_CONFIG_HANDLER_CLASS(); } }
    public static string PD4ML_CSS_IMPORT_DIRECTIVE { get { return StringTable.PD4ML_CSS_IMPORT_DIRECTIVE(); } }
    public static string PD4ML_DISABLE_EXTERNAL_ATTACHMENTS { get { return StringTable.PD4ML_DISABLE_EXTERNAL_ATTACHMENTS(); } }
    public static string PD4ML_DISABLE_WOFF { get { return StringTable.PD4ML_DISABLE_WOFF(); } }
    public static string PD4ML_DISABLE_WOFF2 { get { return StringTable.PD4ML_DISABLE_WOFF2(); } }
    public static string PD4ML_DOCUMENT_DATE { get { return StringTable.PD4ML_DOCUMENT_DATE(); } }
    public static string PD4ML_DOCUMENT_HEIGHT_PX { get { return StringTable.PD4ML_DOCUMENT_HEIGHT_PX(); } }
    public static string PD4ML_DOCUMENT_VIEW_MODE { get { return StringTable.PD4ML_DOCUMENT_VIEW_MODE(); } }
    public static string PD4ML_DOCUMENT_XMP_DATE { get { return StringTable.PD4ML_DOCUMENT_XMP_DATE(); } }
    public static string PD4ML_DOCX_EMBED_FONTS { get { return StringTable.PD4ML_DOCX_EMBED_FONTS(); } }
    public static string PD4ML_DUMP_DEFAULT_STYLE { get { return StringTable.PD4ML_DUMP_DEFAULT_STYLE(); } }
    public static string PD4ML_ENABLE_HTTP_ERRORS { get { return StringTable.PD4ML_ENABLE_HTTP_ERRORS(); } }
    public static string PD4ML_EXTRA_RESOURCE_LOADERS { get { return StringTable.PD4ML_EXTRA_RESOURCE_LOADERS(); } }
    public static string PD4ML_FAKE_BROWSER { get { return StringTable.PD4ML_FAKE_BROWSER(); } }
    public static string PD4ML_FIX20130116 { get { return StringTable.PD4ML_FIX20130116(); } }
    public static string PD4ML_FORCE_RTL { get { return StringTable.PD4ML_FORCE_RTL(); } }
    public static string PD4ML_GENERATE_TOOLTIPS { get { return StringTable.PD4ML_GENERATE_TOOLTIPS(); } }
    public static string PD4ML_HEADER_HEIGHT_LIMIT { get { return StringTable.PD4ML_HEADER_HEIGHT_LIMIT(); } }
    public static string PD4ML_HTML_IN_DYNAMIC_DATA { get { return StringTable.PD4ML_HTML_IN_DYNAMIC_DATA(); } }
    public static string PD4ML_HTTP_REQUEST_DISPATCHER { get { return StringTable.PD4ML_HTTP_REQUEST_DISPATCHER(); } }
    public static string PD4ML_IDS_AS_DESTINATIONS { get { return StringTable.PD4ML_IDS_AS_DESTINATIONS(); } }
    public static string PD4ML_IMAGE_REPOSITORY { get { return StringTable.PD4ML_IMAGE_REPOSITORY(); } }
    public static string PD4ML_INFO_AUTHOR { get { return StringTable.PD4ML_INFO_AUTHOR(); } }
    public static string PD4ML_INFO_TITLE { get { return StringTable.PD4ML_INFO_TITLE(); } }
    public static string PD4ML_INITIAL_PAGE_NUMBER { get { return StringTable.PD4ML_INITIAL_PAGE_NUMBER(); } }
    public static string PD4ML_KEEP_TRAILING_BLANK_PAGES { get { return StringTable.PD4ML_KEEP_TRAILING_BLANK_PAGES(); } }
    public static string PD4ML_MAX_CACHE_ENTRIES { get { return StringTable.PD4ML_MAX_CACHE_ENTRIES(); } }
    public static string PD4ML_MAX_CACHE_SIZE { get { return StringTable.PD4ML_MAX_CACHE_SIZE(); } }
    public static string PD4ML_MAX_CACHE_VOLUME { get { return StringTable.PD4ML_MAX_CACHE_VOLUME(); } }
    public static string PD4ML_MEDIA_TYPE_PRINT { get { return StringTable.PD4ML_MEDIA_TYPE_PRINT(); } }
    public static string PD4ML_OMIT_DEFAULT_STYLE { get { return StringTable.PD4ML_OMIT_DEFAULT_STYLE(); } }
    public static string PD4ML_PDFA_STATUS { get { return StringTable.PD4ML_PDFA_STATUS(); } }
    public static string PD4ML_PDF_BROTLI { get { return StringTable.PD4ML_PDF_BROTLI(); } }
    public static string PD4ML_PRINT_DIALOG_POPUP { get { return StringTable.PD4ML_PRINT_DIALOG_POPUP(); } }
    public static string PD4ML_RIGHT_EDGE_PX { get { return StringTable.PD4ML_RIGHT_EDGE_PX(); } }
    public static string PD4ML_SESSIONID_APPEND { get { return StringTable.PD4ML_SESSIONID_APPEND(); } }
    public static string PD4ML_SESSIONID_VARNAME { get { return StringTable.PD4ML_SESSIONID_VARNAME(); } }
    public static string PD4ML_SOCKET_TIMEOUT { get { return StringTable.PD4ML_SOCKET_TIMEOUT(); } }
    public static string PD4ML_STYLESHEETS_TO_OMIT { get { return StringTable.PD4ML_STYLESHEETS_TO_OMIT(); } }
    public static string PD4ML_TOTAL_PAGES { get { return StringTable.PD4ML_TOTAL_PAGES(); } }
    /// <summary>
    /// The output format and encoding names from here to the end also come from StringTable on
    /// every read.
    /// </summary>
    public static string PDF { get { return StringTable.PDF(); } }
    public static string PDFA { get { return StringTable.PDFA(); } }
    public static string PDFUA { get { return StringTable.PDFUA(); } }
    public static string PNG24 { get { return StringTable.PNG24(); } }
    public static string PNG8 { get { return StringTable.PNG8(); } }
    public static string RTF { get { return StringTable.RTF(); } }
    public static string RTF_WMF { get { return StringTable.RTF_WMF(); } }
    public static string TIFF { get { return StringTable.TIFF(); } }
    public static string TIFF_COMPRESSED { get { return StringTable.TIFF_COMPRESSED(); } }
    public static string UTF8 { get { return StringTable.UTF8(); } }
    public static string WINDOWS_1252 { get { return StringTable.WINDOWS_1252(); } }
}
