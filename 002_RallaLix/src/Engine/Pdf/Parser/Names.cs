namespace RallaLix.Engine.Pdf.Parser;

/// <summary>
/// Keys and names of the PDF objects that PdfDoc reads and writes. WIDGET is compared with the
/// written form of a name, so it carries its slash.
/// </summary>
public static class Names
{
    /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
    private static string[] slots;

    /// <summary>
    /// Except for WIDGET, these values are bare names without a slash. They are used as dictionary
    /// keys. PDF names are case sensitive, so the spelling must match the standard exactly.
    /// </summary>
    public const string A = "A";
    public const string ADBE = "ADBE";
    public const string ANNOTS = "Annots";
    /// <summary>
    /// Members backed by slots are properties, not constants. They cannot be used in switch case
    /// labels or attribute arguments, while the const members can.
    /// </summary>
    public static string ARRAY => slots[0];
    public const string ART_BOX = "ArtBox";
    public const string BASE_VERSION = "BaseVersion";
    public const string BLEED_BOX = "BleedBox";
    public static string BLEND_MODE => slots[1];
    public static string BLEND_MODES => slots[2];
    public const string BOUNDS = "Bounds";
    public const string CALGRAY = "CalGray";
    public const string CATALOG = "Catalog";
    public const string CLASS_MAP = "ClassMap";
    public const string COLORSPACE = "ColorSpace";
    public const string CONTENTS = "Contents";
    public const string COUNT = "Count";
    public const string CREATION_DATE = "CreationDate";
    public const string CROP_BOX = "CropBox";
    /// <summary>
    /// Single-letter keys such as D, K and P are spelled as the PDF dictionaries define them. A
    /// lowercase form would name a different key.
    /// </summary>
    public const string D = "D";
    public const string DEFAULT_CMYK = "DefaultCMYK";
    public const string DEFAULT_GRAY = "DefaultGray";
    public const string DEFAULT_RGB = "DefaultRGB";
    public const string DEST = "Dest";
    public const string DESTS = "Dests";
    public const string DISPLAY_DOC_TITLE = "DisplayDocTitle";
    public const string ENCRYPT = "Encrypt";
    public const string EXTENSIONS = "Extensions";
    public const string EXTENSION_LEVEL = "ExtensionLevel";
    public const string EXTGSTATE = "ExtGState";
    public const string FIRST = "First";
    public const string FONT = "Font";
    public const string FORMER_PAGE = "FormerPage";
    public const string GAMMA = "Gamma";
    public const string ID = "ID";
    public const string ID_TREE = "IDTree";
    public const string INFO = "Info";
    public const string K = "K";
    public const string KIDS = "Kids";
    public const string LANG = "Lang";
    public const string LAST = "Last";
    /// <summary>
    /// A const value is compiled into every caller, so changing one of these values only takes
    /// effect once the callers are rebuilt.
    /// </summary>
    public const string LENGTH = "Length";
    public const string LINK = "Link";
    public const string MATRIX = "Matrix";
    public const string MEDIA_BOX = "MediaBox";
    public const string METADATA = "Metadata";
    public const string MOD_DATE = "ModDate";
    public static string MULTIPLY => slots[3];
    public const string NAMES = "Names";
    public const string NEXT = "Next";
    public static string NON_STROKING_MODE => slots[4];
    public static string NON_STROKING_OPACITY => slots[5];
    public static string NORMAL => slots[6];
    public const string NUMS = "Nums";
    public static string OC => slots[7];
    public const string OUTLINES = "Outlines";
    /// <summary>
    /// Names.P and PdfName.P hold the same text. They are separate members, so changing one does
    /// not change the other.
    /// </summary>
    public const string P = "P";
    public const string PAGE = "Page";
    public const string PAGES = "Pages";
    public const string PAGE_MODE = "PageMode";
    public const string PARENT = "Parent";
    public const string PARENT_TREE = "ParentTree";
    public const string PARENT_TREE_NEXT_KEY = "ParentTreeNextKey";
    public const string PATTERN = "Pattern";
    public const string PREV = "Prev";
    public const string PRODUCER = "Producer";
    /// <summary>
    /// REMOVED is lowercase, unlike the other entries. Since names are compared exactly, it never
    /// matches a capitalised form.
    /// </summary>
    public const string REMOVED = "removed";
    public const string RESOURCES = "Resources";
    public const string ROLE_MAP = "RoleMap";
    public const string ROOT = "Root";
    public const string SHADING = "Shading";
    public static string STROKING_OPACITY => slots[8];
    public const string STRUCT_PARENT = "StructParent";
    public const string STRUCT_PARENTS = "StructParents";
    public const string STRUCT_TREE_ROOT = "StructTreeRoot";
    public const string SUBTYPE = "Subtype";
    public const string TITLE = "Title";
    public const string TRIM_BOX = "TrimBox";
    public const string TYPE = "Type";
    public const string VIEWER_PREFERENCES = "ViewerPreferences";
    public const string WHITE_POINT = "WhitePoint";
    /// <summary>
    /// Because of its leading slash, WIDGET cannot be swapped for the bare names here when it is
    /// used as a dictionary key.
    /// </summary>
    public const string WIDGET = "/Widget";
    public const string XOBJECT = "XObject";
    public static string XYZ => slots[9];
}
