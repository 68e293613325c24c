/*
 * Gathers shared constants in one place: permission bit flags, string keys for configuration
 * properties, output format tags, alignment and encryption codes, encoding names, log levels, and
 * two small enums. The class derives from Base, so Base's LOG_CACHE, LOG_WARN, LOG_ERROR and
 * LOG_TRACE can be used unqualified in the const initializers below. The internal string
 * properties each read one fixed position of the private slots array, and nothing in the class
 * writes to that array.
 */
using RallaLix.Engine.Util;

#nullable disable
namespace RallaLix.Engine;

/// <summary>
/// Deriving from Base is what lets the level constants below name Base's LOG_* values without a
/// prefix, and const initializers accept only compile-time constants.
/// </summary>
public class Constants : Base
{
  /// <summary>
  /// This is the same millimetre-to-point multiplier that PageMargins and PageSize write inline;
  /// for example, 10 mm * 2.835 = 28.35 pt.
  /// </summary>
  public const double TRANSLATE_FACTOR = 2.835;
  /// <summary>
  /// In two's complement, -1 has every bit set, so a bitwise AND with any Allow flag below returns
  /// that flag, and every permission tests as granted.
  /// </summary>
  public const int DefaultPermissions = -1;
  /// <summary>
  /// Each flag from here through AllowAssembly is a single bit (4, 8, 16, 32, 256, 512, 1024), so
  /// callers combine them with bitwise OR and test them with AND.
  /// </summary>
  public const int AllowDegradedPrint = 4;
  public const int AllowModify = 8;
  public const int AllowCopy = 16 /*0x10*/;
  public const int AllowAnnotate = 32 /*0x20*/;
  public const int AllowFillingForms = 256 /*0x0100*/;
  public const int AllowContentExtraction = 512 /*0x0200*/;
  public const int AllowAssembly = 1024 /*0x0400*/;
  /// <summary>
  /// 2052 is 2048 | 4, so a mask with AllowPrint set also passes a test for AllowDegradedPrint.
  /// </summary>
  public const int AllowPrint = 2052 /*0x0804*/;
  /// <summary>
  /// Each constant's string value is the property key, not the constant's name, so editing a
  /// literal changes which setting is read, while renaming a constant does not.
  /// </summary>
  public const string PD4ML_MAX_CACHE_ENTRIES = "pd4ml.max.cache.entries";
  public const string PD4ML_MAX_CACHE_SIZE = "pd4ml.max.cache.size";
  public const string PD4ML_MAX_CACHE_VOLUME = "pd4ml.max.cache.volume";
  public const string PD4ML_IDS_AS_DESTINATIONS = "pd4ml.ids.as.destinations";
  public const string PD4ML_EXTRA_RESOURCE_LOADERS = "pd4ml.extra.resource.loaders";
  public const string PD4ML_DOCUMENT_VIEW_MODE = "pd4ml.document.view.mode";
  public const string PD4ML_DOCUMENT_DATE = "pd4ml.document.date";
  public const string PD4ML_DOCUMENT_XMP_DATE = "pd4ml.document.xmp.date";
  public const string PD4ML_FAKE_BROWSER = "pd4ml.fake.browser";
  public const string PD4ML_CACHE_ENABLE = "pd4ml.cache.enable";
  public const string PD4ML_SESSIONID_APPEND = "pd4ml.sessionid.append";
  public const string PD4ML_SOCKET_TIMEOUT = "pd4ml.socket.timeout";
  public const string PD4ML_PRINT_DIALOG_POPUP = "pd4ml.print.dialog.popup";
  public const string PD4ML_MEDIA_TYPE_PRINT = "pd4ml.media.type.print";
  public const string PD4ML_CSS_IMPORT_DIRECTIVE = "pd4ml.css.import.directive";
  public const string PD4ML_SESSIONID_VARNAME = "pd4ml.sessionid.varname";
  public const string PD4ML_INITIAL_PAGE_NUMBER = "pd4ml.initial.page.number";
  public const string PD4ML_HTML_IN_DYNAMIC_DATA = "pd4ml.html.in.dynamic.data";
  public const string PD4ML_ALLOWED_RESOURCE_LOCATION = "pd4ml.allowed.resource.location";
  public const string PD4ML_DISABLE_EXTERNAL_ATTACHMENTS =
    "pd4ml.disable.external.attachments";
  public const string PD4ML_GENERATE_TOOLTIPS = "pd4ml.generate.tooltips";
  public const string PD4ML_CACHE_IMAGES_IN_TMP_DIR = "pd4ml.cache.images.in.tmp.dir";
  public const string PD4ML_HTTP_REQUEST_DISPATCHER = "pd4ml.http.request.dispatcher";
  public const string PD4ML_PDFA_STATUS = "pd4ml.pdfa.status";
  public const string PD4ML_DOCUMENT_HEIGHT_PX = "pd4ml.document.height.px";
  public const string PD4ML_RIGHT_EDGE_PX = "pd4ml.right.edge.px";
  public const string PD4ML_TOTAL_PAGES = "pd4ml.total.pages";
  public const string PD4ML_INFO_AUTHOR = "pd4ml.info.author";
  public const string PD4ML_INFO_TITLE = "pd4ml.info.title";
  public const string PD4ML_FORCE_RTL = "pd4ml.force.rtl";
  public const string PD4ML_BACKGROUND_AS_PATTERNS = "pd4ml.background.as.patterns";
  public const string PD4ML_CONFIG_FILE = "pd4ml.config.file";
  public const string PD4ML_CONFIG_HANDLER_CLASS = "pd4ml.config.handler.class";
  public const string PD4ML_IMAGE_REPOSITORY = "pd4ml.image.repository";
  public const string PD4ML_FIX20130116 = "pd4ml.fix.20130116";
  public const string PD4ML_STYLESHEETS_TO_OMIT = "pd4ml.stylesheets.to.omit";
  public const string PD4ML_ENABLE_HTTP_ERRORS = "pd4ml.enable.http.errors";
  public const string PD4ML_OMIT_DEFAULT_STYLE = "pd4ml.omit.default.style";
  public const string PD4ML_DUMP_DEFAULT_STYLE = "pd4ml.dump.no.default.style";
  public const string PD4ML_HEADER_HEIGHT_LIMIT = "pd4ml.header.height.limit";
  public const string PD4ML_KEEP_TRAILING_BLANK_PAGES =
    "pd4ml.keep.trailing.blank.pages";
  public const string PD4ML_DISABLE_WOFF = "pd4ml.disable.woff";
  public const string PD4ML_DISABLE_WOFF2 = "pd4ml.disable.woff2";
  public const string PD4ML_PDF_BROTLI = "pd4ml.pdf.brotli";
  /// <summary>
  /// Output format tags are short lower-case words; PD4ML_DOCX_EMBED_FONTS among them is a property
  /// key, not a format tag.
  /// </summary>
  public const string PDF = "pdf";
  public const string PDFA = "pdfa";
  public const string PDFUA = "pdfua";
  public const string DOCX = "docx";
  public const string PD4ML_DOCX_EMBED_FONTS = "pd4ml.docx.embed.fonts";
  public const string RTF = "rtf";
  public const string RTF_WMF = "rtfwmf";
  public const string PNG8 = "png8";
  public const string PNG24 = "png24";
  public const string TIFF = "tiff";
  public const string TIFF_COMPRESSED = "tiffcomp";
  public const string MULTIPAGE_TIFF = "mpagetiff";
  public const string MULTIPAGE_TIFF_COMPRESSED = "mpagetiffcomp";
  /// <summary>
  /// Alignment codes start at 1, so 0 matches none of them.
  /// </summary>
  public const int LEFT_ALIGN = 1;
  public const int CENTER_ALIGN = 2;
  public const int RIGHT_ALIGN = 3;
  /// <summary>
  /// Encryption codes run from 1 to 4, ordered from 40-bit RC4 to 256-bit AES.
  /// </summary>
  public const int RC4_40BIT = 1;
  public const int RC4_128BIT = 2;
  public const int AES_128BIT = 3;
  public const int AES_256BIT = 4;
  /// <summary>
  /// These are kept exactly as written: ISO8859_1 and UTF8 use Java's historical charset names, and
  /// WINDOWS-1252 uses the hyphenated form.
  /// </summary>
  public const string ISO8859_1 = "ISO8859_1";
  public const string WINDOWS_1252 = "WINDOWS-1252";
  public const string UTF8 = "UTF8";
  public const string PD4ML_CACHE_SIZE = "pd4ml.cache.size";
  public const string PD4ML_CACHE_TIMEOUT = "pd4ml.cache.timeout";
  public const string PD4ML_CACHE_FLUSH = "pd4ml.cache.flush";
  public const string PD4ML_CSS_IGNORE = "pd4ml.css.ignore";
  public const string EMPTY = "";
  public const string empty = "";
  public const string NONE = "none";
  public const string SQRT = "sqrt";
  public const string SIN = "sin";
  public const string COS = "cos";
  public const string TAN = "tan";

  /// <summary>
  /// Log levels of the file cache and its resource providers, on the flags of Base.
  /// </summary>
  public const short NOTE = LOG_CACHE;
  /// <summary>
  /// WARN, ERROR and TRACE each equal the Base level of the same name, whereas NOTE reuses the
  /// cache level.
  /// </summary>
  public const short WARN = LOG_WARN;
  public const short ERROR = LOG_ERROR;
  public const short TRACE = LOG_TRACE;

  /// <summary>
  /// HTTP and FILES hold the same value, LOG_CACHE, so a test on one is always true for the other.
  /// </summary>
  public static class DebugOption
  {
    public const short HTTP = LOG_CACHE;
    public const short FILES = LOG_CACHE;
    /// <summary>Retrieval times are logged at the trace level, as ResourceProvider does.</summary>
    public const short PERF = LOG_TRACE;
  }

  /// <summary>
  /// Resource-load messages are reported at the warning level, the same value as WARN.
  /// </summary>
  public static class FileCacheMessageType
  {
    /// <summary>An inaccessible resource, the warning level.</summary>
    public const short RESOURCE_LOAD = LOG_WARN;
  }

  /// <summary>Hidden strings: their names do not state their text, and the slots are never filled.</summary>
  private static string[] slots;

  /// <summary>
  /// Each property reads one fixed index, 0 through 24, so slots is read at 25 positions;
  /// reordering its entries would change the text each name returns.
  /// </summary>
  internal static string PATH => slots[0];
  internal static string PD4ML_SESSION_ID => slots[1];
  internal static string BASE_LOGGER => slots[2];
  internal static string UNKNOWN_FUNCTION => slots[3];
  internal static string PAGE_PLACEHOLDER => slots[4];
  internal static string TOTAL_PAGES_PLACEHOLDER => slots[5];
  internal static string ToolId => slots[6];
  internal static string _1342 => slots[7];
  internal static string logLogFonts => slots[8];
  internal static string logCachedFonts => slots[9];
  internal static string prefixSpace => slots[10];
  internal static string prefixFonts => slots[11];
  internal static string prefixContaining => slots[12];
  internal static string prefixReportBug => slots[13];
  internal static string msgTrueTypeLoadFailed => slots[14];
  internal static string msgFontWithoutUri => slots[15];
  internal static string msgFontCreateFailed => slots[16];
  internal static string markerConvertible => slots[17];
  internal static string markerConvertibleVariant => slots[18];
  internal static string propConvertFonts => slots[19];
  internal static string propConvertFontsVariant => slots[20];
  internal static string propEnabled => slots[21];
  internal static string fallbackFontFace => slots[22];
  internal static string hexEncoding => slots[23];
  internal static string hexPadding => slots[24];

  /// <summary>
  /// Members take the ordinals 0 to 4 in declaration order, so NONE is the value of
  /// default(ErrorPolicy).
  /// </summary>
  public enum ErrorPolicy
  {
    NONE,
    RELAXED,
    NORMAL,
    PEDANTIC,
    STRICT,
  }

  /// <summary>
  /// v40 has ordinal 0, so it is the default value of a LayoutEngine field.
  /// </summary>
  public enum LayoutEngine
  {
    v40,
    v42,
  }
}
