namespace RallaLix.Engine.Pdf.Cos;

/// <summary>
/// Texts of the COS path parser and evaluator and of the standard security handler: dictionary
/// keys and names they read, message pieces and patterns.
/// </summary>
public static class Pdfbox
{
  /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
  private static string[] slots;

  // Keys and names of the encryption dictionary (PDF 32000-1, 7.6).
  public const string Filter = "Filter";
  public const string Standard = "Standard";
  public const string V = "V";
  public const string R = "R";
  public const string O = "O";
  public const string U = "U";
  public const string P = "P";
  public const string Length = "Length";
  public const string EncryptMetadata = "EncryptMetadata";
  /// <summary>The owner and user key strings of revision 6, which hold the wrapped file key.</summary>
  public static string OValidationSalt => slots[0];
  public static string OKeySalt => slots[1];
  public const string StmF = "StmF";
  public const string StrF = "StrF";
  public const string CF = "CF";
  public const string CFM = "CFM";
  public const string Identity = "Identity";
  public const string AESV2 = "AESV2";
  public const string AESV3 = "AESV3";
  public const string None = "None";
  public const string MD5 = "MD5";

  // Path syntax: "trailer/Root/Pages/Kids[0]", "root/...", "r/...", "12 0 R/Contents".
  public const string Trailer = "trailer";
  public const string Root = "Root";
  public const string Root_lower = "root";
  public const string R_lower = "r";
  public static string ObjectRefPattern => slots[2];
  public static string PrefixPattern => slots[3];
  public const string Slash = "/";
  public const string LeftBracket = "[";
  public const string RightBracket = "]";
  public static string RefSeparator => slots[4];
  public static string RefSuffix => slots[5];
  public const string Empty_String = "";
  public const string Null = "null";

  // Message pieces.
  public const string dot = ".";
  public static string Colon => slots[6];
  public const string CloseQuote = "'";
  public static string At => slots[7];
  public static string WalkedStart => slots[8];
  public static string WalkedEnd => slots[9];
  public static string Start_of_path => slots[10];
  public const string Unsupported_security_handler = "Unsupported security handler: ";
  public static string Invalid_user_password => slots[11];
  public const string Security_initialisation_failed = "Security initialisation failed";
  public const string Decryption_failed_for_object = "Decryption failed for object ";
  public const string Path_expression_must_not_be_null = "Path expression must not be null";
  public const string Unexpected_text_at = "Unexpected text at ";
  public const string Unterminated_array_index_at = "Unterminated array index at ";
  public const string Invalid_array_index = "Invalid array index '";
  public const string At_position = "' at position ";
  public static string Expected_a => slots[12];
  public static string Name_but_found_a => slots[13];
  public static string Key => slots[14];
  public static string Expected_an_array => slots[15];
  public const string But_found_a = ", but found a ";
  public const string Index = "Index ";
  public const string Out_of_bounds_for_array_of_size = " out of bounds for array of size ";
  public const string Cannot_resolve_object_reference_without_document = "Cannot resolve an object reference without a document";
  public const string Unsupported_path_segment = "Unsupported path segment";
}
