namespace RallaLix;

/// <summary>
/// Texts of the public API: the engine's string constants and the argument names and messages of
/// its checks. The messages whose names do not state them are hidden strings in slots never filled.
/// </summary>
internal static class StringTable {
    private static string[] slots;
    /// <summary>
    /// Most entries forward to engine constants. The text is defined once there, and this table
    /// only routes callers to it.
    /// </summary>
    internal static string DOCX() => RallaLix.Engine.Constants.DOCX;
    /// <summary>
    /// The slot-backed entries use indices 0 to 3 in declaration order: EmptyChain,
    /// MissingPrivateKey, UnknownCertificationLevel, UnknownDigestAlgorithm. Adding an entry means
    /// taking the next free index, never reusing one.
    /// </summary>
    internal static string EmptyChain() => slots[0];
    internal static string ISO8859_1() => RallaLix.Engine.Constants.ISO8859_1;
    internal static string MULTIPAGE_TIFF() => RallaLix.Engine.Constants.MULTIPAGE_TIFF;
    internal static string MULTIPAGE_TIFF_COMPRESSED() => RallaLix.Engine.Constants.MULTIPAGE_TIFF_COMPRESSED;
    internal static string MissingPrivateKey() => slots[1];
    internal static string PD4ML_ALLOWED_RESOURCE_LOCATION() => RallaLix.Engine.Constants.PD4ML_ALLOWED_RESOURCE_LOCATION;
    internal static string PD4ML_BACKGROUND_AS_PATTERNS() => RallaLix.Engine.Constants.PD4ML_BACKGROUND_AS_PATTERNS;
    internal static string PD4ML_CACHE_ENABLE() => RallaLix.Engine.Constants.PD4ML_CACHE_ENABLE;
    internal static string PD4ML_CACHE_IMAGES_IN_TMP_DIR() => RallaLix.Engine.Constants.PD4ML_CACHE_IMAGES_IN_TMP_DIR;
    internal static string PD4ML_CONFIG_FILE() => RallaLix.Engine.Constants.PD4ML_CONFIG_FILE;
    internal static string PD4ML_CONFIG_HANDLER_CLASS() => RallaLix.Engine.Constants.PD4ML_CONFIG_HANDLER_CLASS;
    internal static string PD4ML_CSS_IMPORT_DIRECTIVE() => RallaLix.Engine.Constants.PD4ML_CSS_IMPORT_DIRECTIVE;
    internal static string PD4ML_DISABLE_EXTERNAL_ATTACHMENTS() => RallaLix.Engine.Constants.PD4ML_DISABLE_EXTERNAL_ATTACHMENTS;
    internal static string PD4ML_DISABLE_WOFF() => RallaLix.Engine.Constants.PD4ML_DISABLE_WOFF;
    internal static string PD4ML_DISABLE_WOFF2() => RallaLix.Engine.Constants.PD4ML_DISABLE_WOFF2;
    internal static string PD4ML_DOCUMENT_DATE() => RallaLix.Engine.Constants.PD4ML_DOCUMENT_DATE;
    internal static string PD4ML_DOCUMENT_HEIGHT_PX() => RallaLix.Engine.Constants.PD4ML_DOCUMENT_HEIGHT_PX;
    internal static string PD4ML_DOCUMENT_VIEW_MODE() => RallaLix.Engine.Constants.PD4ML_DOCUMENT_VIEW_MODE;
    internal static string PD4ML_DOCUMENT_XMP_DATE() => RallaLix.Engine.Constants.PD4ML_DOCUMENT_XMP_DATE;
    internal static string PD4ML_DOCX_EMBED_FONTS() => RallaLix.Engine.Constants.PD4ML_DOCX_EMBED_FONTS;
    internal static string PD4ML_DUMP_DEFAULT_STYLE() => RallaLix.Engine.Constants.PD4ML_DUMP_DEFAULT_STYLE;
    internal static string PD4ML_ENABLE_HTTP_ERRORS() => RallaLix.Engine.Constants.PD4ML_ENABLE_HTTP_ERRORS;
    internal static string PD4ML_EXTRA_RESOURCE_LOADERS() => RallaLix.Engine.Constants.PD4ML_EXTRA_RESOURCE_LOADERS;
    internal static string PD4ML_FAKE_BROWSER() => RallaLix.Engine.Constants.PD4ML_FAKE_BROWSER;
    internal static string PD4ML_FIX20130116() => RallaLix.Engine.Constants.PD4ML_FIX20130116;
    internal static string PD4ML_FORCE_RTL() => RallaLix.Engine.Constants.PD4ML_FORCE_RTL;
    internal static string PD4ML_GENERATE_TOOLTIPS() => RallaLix.Engine.Constants.PD4ML_GENERATE_TOOLTIPS;
    internal static string PD4ML_HEADER_HEIGHT_LIMIT() => RallaLix.Engine.Constants.PD4ML_HEADER_HEIGHT_LIMIT;
    internal static string PD4ML_HTML_IN_DYNAMIC_DATA() => RallaLix.Engine.Constants.PD4ML_HTML_IN_DYNAMIC_DATA;
    internal static string PD4ML_HTTP_REQUEST_DISPATCHER() => RallaLix.Engine.Constants.PD4ML_HTTP_REQUEST_DISPATCHER;
    internal static string PD4ML_IDS_AS_DESTINATIONS() => RallaLix.Engine.Constants.PD4ML_IDS_AS_DESTINATIONS;
    internal static string PD4ML_IMAGE_REPOSITORY() => RallaLix.Engine.Constants.PD4ML_IMAGE_REPOSITORY;
    internal static string PD4ML_INFO_AUTHOR() => RallaLix.Engine.Constants.PD4ML_INFO_AUTHOR;
    internal static string PD4ML_INFO_TITLE() => RallaLix.Engine.Constants.PD4ML_INFO_TITLE;
    internal static string PD4ML_INITIAL_PAGE_NUMBER() => RallaLix.Engine.Constants.PD4ML_INITIAL_PAGE_NUMBER;
    internal static string PD4ML_KEEP_TRAILING_BLANK_PAGES() => RallaLix.Engine.Constants.PD4ML_KEEP_TRAILING_BLANK_PAGES;
    internal static string PD4ML_MAX_CACHE_ENTRIES() => RallaLix.Engine.Constants.PD4ML_MAX_CACHE_ENTRIES;
    internal static string PD4ML_MAX_CACHE_SIZE() => RallaLix.Engine.Constants.PD4ML_MAX_CACHE_SIZE;
    internal static string PD4ML_MAX_CACHE_VOLUME() => RallaLix.Engine.Constants.PD4ML_MAX_CACHE_VOLUME;
    internal static string PD4ML_MEDIA_TYPE_PRINT() => RallaLix.Engine.Constants.PD4ML_MEDIA_TYPE_PRINT;
    internal static string PD4ML_OMIT_DEFAULT_STYLE() => RallaLix.Engine.Constants.PD4ML_OMIT_DEFAULT_STYLE;
    internal static string PD4ML_PDFA_STATUS() => RallaLix.Engine.Constants.PD4ML_PDFA_STATUS;
    internal static string PD4ML_PDF_BROTLI() => RallaLix.Engine.Constants.PD4ML_PDF_BROTLI;
    internal static string PD4ML_PRINT_DIALOG_POPUP() => RallaLix.Engine.Constants.PD4ML_PRINT_DIALOG_POPUP;
    internal static string PD4ML_RIGHT_EDGE_PX() => RallaLix.Engine.Constants.PD4ML_RIGHT_EDGE_PX;
    internal static string PD4ML_SESSIONID_APPEND() => RallaLix.Engine.Constants.PD4ML_SESSIONID_APPEND;
    internal static string PD4ML_SESSIONID_VARNAME() => RallaLix.Engine.Constants.PD4ML_SESSIONID_VARNAME;
    internal static string PD4ML_SOCKET_TIMEOUT() => RallaLix.Engine.Constants.PD4ML_SOCKET_TIMEOUT;
    internal static string PD4ML_STYLESHEETS_TO_OMIT() => RallaLix.Engine.Constants.PD4ML_STYLESHEETS_TO_OMIT;
    internal static string PD4ML_TOTAL_PAGES() => RallaLix.Engine.Constants.PD4ML_TOTAL_PAGES;
    internal static string PDF() => RallaLix.Engine.Constants.PDF;
    internal static string PDFA() => RallaLix.Engine.Constants.PDFA;
    internal static string PDFUA() => RallaLix.Engine.Constants.PDFUA;
    internal static string PNG24() => RallaLix.Engine.Constants.PNG24;
    internal static string PNG8() => RallaLix.Engine.Constants.PNG8;
    /// <summary>
    /// The argument names of the signing checks are written out here instead of coming from the
    /// engine constants. Renaming one changes the name the checks report, so they must stay the
    /// same as the parameter names.
    /// </summary>
    internal static string ParamCertificate() => "certificate";
    internal static string ParamChain() => "chain";
    internal static string ParamSign() => "sign";
    internal static string RTF() => RallaLix.Engine.Constants.RTF;
    internal static string RTF_WMF() => RallaLix.Engine.Constants.RTF_WMF;
    internal static string TIFF() => RallaLix.Engine.Constants.TIFF;
    internal static string TIFF_COMPRESSED() => RallaLix.Engine.Constants.TIFF_COMPRESSED;
    internal static string UTF8() => RallaLix.Engine.Constants.UTF8;
    /// <summary>
    /// Index 2 must follow MissingPrivateKey's 1; the hidden messages are numbered in the order
    /// they appear here.
    /// </summary>
    internal static string UnknownCertificationLevel() => slots[2];
    internal static string UnknownDigestAlgorithm() => slots[3];
    internal static string WINDOWS_1252() => RallaLix.Engine.Constants.WINDOWS_1252;
}
