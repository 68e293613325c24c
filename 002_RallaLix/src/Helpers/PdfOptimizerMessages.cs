namespace RallaLix.Helpers;

/// <summary>
/// Messages of the PDF optimizer's failures.
/// </summary>
public static class PdfOptimizerMessages
{
    /// <summary>Hidden strings: their names do not state their text; never filled.</summary>
    private static string[] slots;

    public static string LINEARIZE_WITH_ENCRYPTION => slots[0];
    public static string EMPTY_INPUT => slots[1];
    public static string PARSE_FAILED => slots[2];
    public static string NOT_A_PDF => slots[3];
    public static string DECRYPT_FAILED => slots[4];
    public static string NO_ROOT => slots[5];
    public static string ENCRYPT_SETUP_FAILED => slots[6];
    public static string WRITE_FAILED => slots[7];
    public static string READ_FAILED => slots[8];
    public static string INPUT_READ_FAILED => slots[9];
}
