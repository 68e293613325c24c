namespace RallaLix.Engine.Pdf.Cos.Security;

/// <summary>
/// Algorithm names for the digests and ciphers of the standard security handler, and its messages.
/// </summary>
public static class JCrypto
{
  /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
  private static string[] slots;

  public const string MD5 = "MD5";
  public const string SHA256 = "SHA-256";
  public const string SHA384 = "SHA-384";
  public const string SHA512 = "SHA-512";
  public const string AES_ALGORITHM = "AES";
  public const string AES_CBC_NO_PADDING = "AES/CBC/NoPadding";
  public const string AESV2 = "AESV2";

  public const string ERR_PDF_ENCRYPTION_FAILED = "PDF encryption failed";
  public const string ERR_MD5_DIGEST_UNAVAILABLE = "MD5 digest is not available";
  public static string ERR_AES256_VALUE_TOO_SHORT => slots[0];
  public static string ERR_AES256_INVALID_PASSWORD => slots[1];
  public static string ERR_AES256_INVALID_PASSWORD_TAIL => slots[2];
}
