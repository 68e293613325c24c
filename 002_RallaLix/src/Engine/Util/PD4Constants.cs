/*
 * Gathers shared constants: page sizes as Dimension values, obsolete permission bit flags, dotted
 * key strings and output format names. The class holds no logic beyond these values and one
 * message property read from a private string array.
 */
#nullable disable
using RallaLix.Awt;

namespace RallaLix.Engine.Util
{
	public class PD4Constants
	{
		/// <summary>Hidden strings: their names do not state their text; never filled.</summary>
		private static string[] slots;

		/// <summary>
		/// Both operands are double literals, so this evaluates to 2.835 rather than the integer
		/// quotient 2.
		/// </summary>
		public const double TRANSLATE_FACTOR = 2835.0 / 1000.0;

		/// <summary>
		/// Each paper size is width by height in points of 1/72 inch. For A4, 210 by 297 mm gives
		/// 210 / 25.4 * 72 = 595.3 by 841.9, stored rounded as 595 by 842.
		/// </summary>
		public static readonly Dimension A10 = new Dimension(74, 105);

		/// <summary>
		/// Down the A series, each size's width equals the next smaller size's height, since
		/// halving the long side gives the next size: A9 is 105 wide, and A10 is 105 tall.
		/// </summary>
		public static readonly Dimension A9 = new Dimension(105, 148);

		public static readonly Dimension A8 = new Dimension(148, 210);

		public static readonly Dimension A7 = new Dimension(210, 297);

		public static readonly Dimension A6 = new Dimension(297, 421);

		public static readonly Dimension A5 = new Dimension(421, 595);

		public static readonly Dimension A4 = new Dimension(595, 842);

		public static readonly Dimension A3 = new Dimension(842, 1190);

		public static readonly Dimension A2 = new Dimension(1190, 1684);

		public static readonly Dimension A1 = new Dimension(1684, 2384);

		public static readonly Dimension A0 = new Dimension(2384, 3370);

		/// <summary>
		/// The ISO B sizes use the same points; B5 at 501 by 709 lies between A5 and A4.
		/// </summary>
		public static readonly Dimension ISOB5 = new Dimension(501, 709);

		public static readonly Dimension ISOB4 = new Dimension(709, 1002);

		public static readonly Dimension ISOB3 = new Dimension(1002, 1418);

		public static readonly Dimension ISOB2 = new Dimension(1418, 2004);

		public static readonly Dimension ISOB1 = new Dimension(2004, 2836);

		public static readonly Dimension ISOB0 = new Dimension(2836, 4008);

		/// <summary>
		/// HALFLETTER is LETTER folded: its height 612 equals LETTER's width, and its width 396 is
		/// half of LETTER's 792 height.
		/// </summary>
		public static readonly Dimension HALFLETTER = new Dimension(396, 612);

		public static readonly Dimension LETTER = new Dimension(612, 792);

		public static readonly Dimension TABLOID = new Dimension(792, 1224);

		/// <summary>
		/// LEDGER holds TABLOID's two values swapped, a landscape 1224 by 792.
		/// </summary>
		public static readonly Dimension LEDGER = new Dimension(1224, 792);

		public static readonly Dimension NOTE = new Dimension(540, 720);

		public static readonly Dimension LEGAL = new Dimension(612, 1008);

		/// <summary>
		/// ArchA to ArchE double one side at each step, from ArchA 648 by 864 to ArchB 864 by 1296
		/// and on to ArchE; ArchE1 stands outside that chain.
		/// </summary>
		public static readonly Dimension ArchA = new Dimension(648, 864);

		public static readonly Dimension ArchB = new Dimension(864, 1296);

		public static readonly Dimension ArchC = new Dimension(1296, 1728);

		public static readonly Dimension ArchD = new Dimension(1728, 2592);

		public static readonly Dimension ArchE = new Dimension(2592, 3456);

		public static readonly Dimension ArchE1 = new Dimension(2160, 3024);

		/// <summary>
		/// Each permission value below is a power of two, apart from AllowPrint; this -1 has every
		/// bit set in two's complement. Using any of these obsolete constants compiles with a
		/// warning that names a replacement.
		/// </summary>
		[System.Obsolete(@"legacy code to preserve backward-compatibility:.
Use PD4ML.NO_ENCRYPTION instead")]
		public const int DefaultPermissions = -1;

		[System.Obsolete(@"legacy code to preserve backward-compatibility: .
Use PD4ML.ENCRYPTION_ALLOW_PRINT_DEGRADED_ONLY instead")]
		public const int AllowDegradedPrint = 4;

		[System.Obsolete(@"legacy code to preserve backward-compatibility: .
Use PD4ML.ENCRYPTION_ALLOW_EDIT instead")]
		public const int AllowModify = 8;

		[System.Obsolete(@"legacy code to preserve backward-compatibility: .
Use PD4ML.ENCRYPTION_ALLOW_COPY_MOVE  instead")]
		public const int AllowCopy = 16;

		[System.Obsolete(@"legacy code to preserve backward-compatibility:.
Use PD4ML.ENCRYPTION_ALLOW_EDIT_NOTES_FORMS instead")]
		public const int AllowAnnotate = 32;

		[System.Obsolete(@"legacy code to preserve backward-compatibility:.
Use PD4ML.ENCRYPTION_ALLOW_FILL_IN_FORMS instead")]
		public const int AllowFillingForms = 256;

		[System.Obsolete(@"legacy code to preserve backward-compatibility:.
Use PD4ML.ENCRYPTION_ALLOW_SCREENREADERS instead")]
		public const int AllowContentExtraction = 512;

		[System.Obsolete(@"legacy code to preserve backward-compatibility: .
Use PD4ML.ENCRYPTION_ALLOW_EDIT instead")]
		public const int AllowAssembly = 1024;

		/// <summary>
		/// AllowPrint is 2048 + 4 = 2052, so it includes the AllowDegradedPrint bit; AllowPrint |
		/// AllowCopy gives 2052 | 16 = 2068.
		/// </summary>
		[System.Obsolete(@"legacy code to preserve backward-compatibility: .
Use PD4ML.ENCRYPTION_ALLOW_PRINTING instead")]
		public const int AllowPrint = 2048 + 4;

		/// <summary>
		/// From here down to the format names, each constant is a dotted lowercase key with one
		/// shared prefix; only the text matters at runtime, and it need not match the constant's
		/// name word for word.
		/// </summary>
		public const string PD4ML_MAX_CACHE_ENTRIES = "pd4ml.max.cache.entries";

		public const string PD4ML_MAX_CACHE_SIZE = "pd4ml.max.cache.size";

		public const string PD4ML_MAX_CACHE_VOLUME = "pd4ml.max.cache.volume";

		public const string PD4ML_IDS_AS_DESTINATIONS = "pd4ml.ids.as.destinations";

		public const string PD4ML_MOBILE_DEVICE_WIDTH = "pd4ml.mobile.device.width";

		public const string PD4ML_MOBILE_DEVICE_OPTIMIZE = "pd4ml.mobile.device.optimize";

		public const string PD4ML_EXTRA_RESOURCE_LOADERS = "pd4ml.extra.resource.loaders";

		public const string PD4ML_DOCUMENT_VIEW_MODE = "pd4ml.document.view.mode";

		public const string PD4ML_DOCUMENT_DATE = "pd4ml.document.date";

		public const string PD4ML_FAKE_BROWSER = "pd4ml.fake.browser";

		public const string PD4ML_CACHE_ENABLE = "pd4ml.cache.enable";

		public const string PD4ML_SESSIONID_APPEND = "pd4ml.sessionid.append";

		public const string PD4ML_HTTP_PROXY = "pd4ml.http.proxy";

		public const string PD4ML_SOCKET_TIMEOUT = "pd4ml.socket.timeout";

		public const string PD4ML_PRINT_DIALOG_POPUP = "pd4ml.print.dialog.popup";

		public const string PD4ML_MEDIA_TYPE_PRINT = "pd4ml.media.type.print";

		public const string PD4ML_CSS_IMPORT_DIRECTIVE = "pd4ml.css.import.directive";

		public const string PD4ML_BASIC_AUTHENTICATION = "pd4ml.basic.authentication";

		public const string PD4ML_SESSIONID_VARNAME = "pd4ml.sessionid.varname";

		public const string PD4ML_INITIAL_PAGE_NUMBER = "pd4ml.initial.page.number";

		public const string PD4ML_ALLOWED_RESOURCE_LOCATION = "pd4ml.allowed.resource.location";

		public const string PD4ML_DISABLE_EXTERNAL_ATTACHMENTS = "pd4ml.disable.external.attachments";

		public const string PD4ML_GENERATE_TOOLTIPS = "pd4ml.generate.tooltips";

		public const string PD4ML_ABSOLUTE_ADDRESS_SPACE = "pd4ml.absolute.address.space";

		public const string PD4ML_CACHE_IMAGES_IN_TMP_DIR = "pd4ml.cache.images.in.tmp.dir";

		public const string PD4ML_HTTP_REQUEST_DISPATCHER = "pd4ml.http.request.dispatcher";

		public const string PD4ML_PDFA_STATUS = "pd4ml.pdfa.status";

		public const string PD4ML_DOCUMENT_HEIGHT_PX = "pd4ml.document.height.px";

		public const string PD4ML_RIGHT_EDGE_PX = "pd4ml.right.edge.px";

		public const string PD4ML_TOTAL_PAGES = "pd4ml.total.pages";

		public const string PD4ML_INFO_AUTHOR = "pd4ml.info.author";

		public const string PD4ML_INFO_TITLE = "pd4ml.info.title";

		public const string PD4ML_LEGACY_RTL_MODE = "pd4ml.legacy.rtl.mode";

		public const string PD4ML_FORCE_RTL = "pd4ml.force.rtl";

		public const string PD4ML_BACKGROUND_AS_PATTERNS = "pd4ml.background.as.patterns";

		public const string PD4ML_CONFIG_FILE = "pd4ml.config.file";

		public const string PD4ML_CONFIG_HANDLER_CLASS = "pd4ml.config.handler.class";

		public const string PD4ML_IMAGE_REPOSITORY = "pd4ml.image.repository";

		public const string PD4ML_FIX20130116 = "pd4ml.fix.20130116";

		public const string PD4ML_STYLESHEETS_TO_OMIT = "pd4ml.stylesheets.to.omit";

		public const string PD4ML_ENABLE_HTTP_ERRORS = "pd4ml.enable.http.errors";

		public const string PD4ML_OMIT_DEFAULT_STYLE = "pd4ml.omit.default.style";

		/// <summary>
		/// The key text adds the word "no", which the constant's name lacks.
		/// </summary>
		public const string PD4ML_DUMP_DEFAULT_STYLE = "pd4ml.dump.no.default.style";

		public const string PD4ML_HEADER_HEIGHT_LIMIT = "pd4ml.header.height.limit";

		/// <summary>
		/// Output format names as lowercase text; the "png8" of PNG8 is one of the two names
		/// ImageProcessor.EncodeImage writes as PNG.
		/// </summary>
		public const string PDF = "pdf";

		public const string PDFA = "pdfa";

		public const string RTF = "rtf";

		public const string RTF_WMF = "rtfwmf";

		public const string PNG8 = "png8";

		public const string PNG24 = "png24";

		public const string TIFF = "tiff";

		/// <summary>
		/// TIFF_COMPRESSED differs from TIFF only in its text; EncodeImage itself takes compression
		/// from a separate bool, not from this name.
		/// </summary>
		public const string TIFF_COMPRESSED = "tiffcomp";

		/// <summary>Log message prefix for an image that cannot be read, followed by its address.</summary>
		public static string MSG_IMAGE_PARSING_FAIL => slots[0];
	}
}
