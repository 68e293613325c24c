using RallaLix.Java.Util.Concurrent;

namespace RallaLix.Engine.Pdf.Cos;

/// <summary>
/// A PDF Name object. Names are shared: GetPDFName gives the same object for the same text.
/// </summary>
public sealed class COSName : COSBase
{
  /// <summary>
  /// All names made so far, keyed by their text. It stands before the constants below, so it is
  /// set when they are made.
  /// </summary>
  private static readonly ConcurrentHashMap<string, COSName> nameMap = new ConcurrentHashMap<string, COSName>();

  /// <summary>
  /// Each constant comes from GetPDFName, so it is the same object any later call with that text
  /// returns.
  /// </summary>
  public static readonly COSName A = GetPDFName("A");
  public static readonly COSName ACRO_FORM = GetPDFName("AcroForm");
  public static readonly COSName ALT = GetPDFName("Alt");
  public static readonly COSName ANNOT = GetPDFName("Annot");
  /// <summary>
  /// A different text from ANNOT, so this is a separate name that is not equal to it.
  /// </summary>
  public static readonly COSName ANNOT_OLD = GetPDFName("Annotation");
  public static readonly COSName ANNOTS = GetPDFName("Annots");
  public static readonly COSName AP = GetPDFName("AP");
  public static readonly COSName AS = GetPDFName("AS");
  public static readonly COSName ASCII85_DECODE = GetPDFName("ASCII85Decode");
  public static readonly COSName ASCII85_DECODE_ABBREVIATION = GetPDFName("A85");
  public static readonly COSName ASCII_HEX_DECODE = GetPDFName("ASCIIHexDecode");
  public static readonly COSName ASCII_HEX_DECODE_ABBREVIATION = GetPDFName("AHx");
  public static readonly COSName BBOX = GetPDFName("BBox");
  public static readonly COSName BITS_PER_COMPONENT = GetPDFName("BitsPerComponent");
  public static readonly COSName BROTLI_DECODE = GetPDFName("BrotliDecode");
  public static readonly COSName CA = GetPDFName("CA");
  /// <summary>
  /// Names are case-sensitive, so this differs from CA and is a separate object.
  /// </summary>
  public static readonly COSName CA_NS = GetPDFName("ca");
  public static readonly COSName CATALOG = GetPDFName("Catalog");
  public static readonly COSName COLORS = GetPDFName("Colors");
  public static readonly COSName COLUMNS = GetPDFName("Columns");
  public static readonly COSName CONTENTS = GetPDFName("Contents");
  public static readonly COSName COUNT = GetPDFName("Count");
  public static readonly COSName D = GetPDFName("D");
  public static readonly COSName DECODE_PARMS = GetPDFName("DecodeParms");
  public static readonly COSName DEST = GetPDFName("Dest");
  public static readonly COSName DESTS = GetPDFName("Dests");
  public static readonly COSName DISPLAY_DOC_TITLE = GetPDFName("DisplayDocTitle");
  public static readonly COSName EMBEDDED_FILES = GetPDFName("EmbeddedFiles");
  public static readonly COSName ENCRYPT = GetPDFName("Encrypt");
  public static readonly COSName EXT_G_STATE = GetPDFName("ExtGState");
  public static readonly COSName F = GetPDFName("F");
  public static readonly COSName FF = GetPDFName("Ff");
  public static readonly COSName FIELDS = GetPDFName("Fields");
  public static readonly COSName FILTER = GetPDFName("Filter");
  public static readonly COSName FIRST = GetPDFName("First");
  public static readonly COSName FIRST_PAGE_OBJECT = GetPDFName("O");
  public static readonly COSName FLATE_DECODE = GetPDFName("FlateDecode");
  public static readonly COSName FLATE_DECODE_ABBREVIATION = GetPDFName("Fl");
  public static readonly COSName FORM = GetPDFName("Form");
  public static readonly COSName FT = GetPDFName("FT");
  public static readonly COSName ID = GetPDFName("ID");
  public static readonly COSName ID_TREE = GetPDFName("IDTree");
  public static readonly COSName INFO = GetPDFName("Info");
  public static readonly COSName K = GetPDFName("K");
  public static readonly COSName KIDS = GetPDFName("Kids");
  public static readonly COSName LANG = GetPDFName("Lang");
  public static readonly COSName LAST = GetPDFName("Last");
  public static readonly COSName LENGTH = GetPDFName("Length");
  public static readonly COSName LIMITS = GetPDFName("Limits");
  public static readonly COSName MARK_INFO = GetPDFName("MarkInfo");
  public static readonly COSName MARKED = GetPDFName("Marked");
  public static readonly COSName MCR = GetPDFName("MCR");
  public static readonly COSName MEDIA_BOX = GetPDFName("MediaBox");
  public static readonly COSName METADATA = GetPDFName("Metadata");
  public static readonly COSName N = GetPDFName("N");
  public static readonly COSName NAMES = GetPDFName("Names");
  public static readonly COSName NEXT = GetPDFName("Next");
  public static readonly COSName NUMS = GetPDFName("Nums");
  public static readonly COSName OBJ = GetPDFName("Obj");
  public static readonly COSName OBJ_STM = GetPDFName("ObjStm");
  public static readonly COSName OBJR = GetPDFName("OBJR");
  public static readonly COSName OUTLINES = GetPDFName("Outlines");
  public static readonly COSName OUTPUT_INTENTS = GetPDFName("OutputIntents");
  public static readonly COSName P = GetPDFName("P");
  public static readonly COSName PAGE = GetPDFName("Page");
  public static readonly COSName PAGES = GetPDFName("Pages");
  public static readonly COSName PARENT = GetPDFName("Parent");
  public static readonly COSName PARENT_TREE = GetPDFName("ParentTree");
  public static readonly COSName PARENT_TREE_NEXT_KEY = GetPDFName("ParentTreeNextKey");
  public static readonly COSName PG = GetPDFName("Pg");
  public static readonly COSName PREDICTOR = GetPDFName("Predictor");
  public static readonly COSName PREV = GetPDFName("Prev");
  public static readonly COSName RESOURCES = GetPDFName("Resources");
  public static readonly COSName ROLE_MAP = GetPDFName("RoleMap");
  public static readonly COSName ROOT = GetPDFName("Root");
  public static readonly COSName S = GetPDFName("S");
  public static readonly COSName SIZE = GetPDFName("Size");
  public static readonly COSName STRUCT_ELEM = GetPDFName("StructElem");
  public static readonly COSName STRUCT_PARENT = GetPDFName("StructParent");
  public static readonly COSName STRUCT_PARENTS = GetPDFName("StructParents");
  public static readonly COSName STRUCT_TREE_ROOT = GetPDFName("StructTreeRoot");
  public static readonly COSName SUBTYPE = GetPDFName("Subtype");
  public static readonly COSName T = GetPDFName("T");
  public static readonly COSName TITLE = GetPDFName("Title");
  public static readonly COSName TYPE = GetPDFName("Type");
  public static readonly COSName V = GetPDFName("V");
  public static readonly COSName VIEWER_PREFERENCES = GetPDFName("ViewerPreferences");
  public static readonly COSName W = GetPDFName("W");
  public static readonly COSName WIDGET = GetPDFName("Widget");
  public static readonly COSName XML = GetPDFName("XML");
  public static readonly COSName XOBJECT = GetPDFName("XObject");
  public static readonly COSName XREF_STM = GetPDFName("XRefStm");

  /// <summary>
  /// The text without the leading slash, such as "Type" for /Type.
  /// </summary>
  private readonly string name;

  /// <summary>
  /// Private, so every name comes from GetPDFName and there is at most one object for each text.
  /// </summary>
  private COSName(string name)
  {
    this.name = name;
  }

  /// <summary>
  /// This will get a COSName object with that name.
  /// </summary>
  /// <param name="aName">The name of the object.</param>
  /// <returns>A COSName with the specified name.</returns>
  public static COSName GetPDFName(string aName)
  {
    // A null text gives null rather than a name.
    if (aName == null)
    {
      return null;
    }
    // The map only ever grows: every distinct text asked for stays stored, and later calls return
    // that stored object.
    return nameMap.ComputeIfAbsent(aName, n => new COSName(n));
  }

  /// <summary>
  /// This will get the name of this COSName object.
  /// </summary>
  /// <returns>The name of the object, without the leading slash.</returns>
  public string GetName() => name;

  /// <summary>
  /// Shared objects stand for themselves everywhere, so they take no object key.
  /// </summary>
  public override void SetKey(COSObjectKey key)
  {
  }

  /// <summary>
  /// A name stands for its text where a key or value is given as a string.
  /// </summary>
  public static implicit operator string(COSName name) => name?.GetName();

  /// <inheritdoc />
  public override bool Equals(object? other)
  {
    // Ordinal text comparison, so "CA" and "ca" are not equal. It agrees with reference equality,
    // since there is one object per text.
    return other is COSName && ((COSName)other).name.Equals(name);
  }

  /// <inheritdoc />
  public override int GetHashCode()
  {
    // Hashes by text, matching Equals, so a name can serve as a dictionary key.
    return name.GetHashCode();
  }

  /// <inheritdoc />
  public override string ToString()
  {
    return "COSName{" + name + "}";
  }

  /// <inheritdoc />
  public override T Accept<T>(ICOSVisitor<T> visitor)
  {
    return visitor.VisitFromName(this);
  }
}
