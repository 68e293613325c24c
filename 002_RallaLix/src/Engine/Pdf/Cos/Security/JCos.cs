namespace RallaLix.Engine.Pdf.Cos.Security;

/// <summary>
/// Keys and names that the encryptor writes into the encryption dictionary and the trailer
/// (PDF 32000-1, 7.6 and ISO 32000-2, 7.6.4).
/// </summary>
public static class JCos
{
  public const string FILTER = "Filter";
  public const string STANDARD = "Standard";
  public const string V = "V";
  public const string R = "R";
  public const string LENGTH = "Length";
  public const string P = "P";
  public const string O = "O";
  public const string U = "U";
  public const string OE = "OE";
  public const string UE = "UE";
  public const string PERMS = "Perms";
  public const string CF = "CF";
  public const string CFM = "CFM";
  public const string AESV3 = "AESV3";
  public const string AUTH_EVENT = "AuthEvent";
  public const string AUTH_DOCOPEN = "DocOpen";
  public const string STD_CF = "StdCF";
  public const string STM_F = "StmF";
  public const string STR_F = "StrF";
  public const string ENCRYPT = "Encrypt";
  public const string ID = "ID";
}
