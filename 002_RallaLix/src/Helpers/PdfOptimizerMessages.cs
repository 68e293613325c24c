namespace RallaLix.Helpers;

/// <summary>
/// Messages of the PDF optimizer's failures.
/// </summary>
public static class PdfOptimizerMessages
{
    public const string LINEARIZE_WITH_ENCRYPTION = "Linearization and encryption cannot be combined";
    public const string EMPTY_INPUT = "The input PDF is empty";
    public const string PARSE_FAILED = "The input PDF is damaged and cannot be parsed";
    public const string NOT_A_PDF = "The input is not a PDF";
    public const string DECRYPT_FAILED = "The input PDF cannot be decrypted: ";
    public const string NO_ROOT = "The input PDF has no document catalog";
    public const string ENCRYPT_SETUP_FAILED = "The output encryption cannot be set up";
    public const string WRITE_FAILED = "Cannot write the optimized PDF ";
    public const string READ_FAILED = "Cannot read the input PDF ";
    public const string INPUT_READ_FAILED = "The input stream cannot be read";
}
