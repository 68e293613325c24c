namespace RallaLix.Java.Text;

/// <summary>
/// Static facade matching <c>java.text.Normalizer</c>. Uses the .NET
/// <see cref="System.Text.NormalizationForm"/> enum to deliver Unicode
/// normalization, so we don't carry the ICU normalizer tables ourselves.
/// </summary>
public static class Normalizer
{
    /// <summary>Unicode normalization forms accepted by <see cref="Normalize"/>.</summary>
    public enum Form
    {
        /// <summary>Canonical decomposition (NFD).</summary>
        NFD,
        /// <summary>Canonical decomposition followed by canonical composition (NFC).</summary>
        NFC,
        /// <summary>Compatibility decomposition (NFKD).</summary>
        NFKD,
        /// <summary>Compatibility decomposition followed by canonical composition (NFKC).</summary>
        NFKC
    }

    /// <summary>
    /// NFKC is the default arm, so an undefined Form cast from an int normalizes as NFKC instead of
    /// throwing. Normalize and IsNormalized both use this mapping, so they always agree.
    /// </summary>
    private static System.Text.NormalizationForm ToSystem(Form f) => f switch
    {
        Form.NFD => System.Text.NormalizationForm.FormD,
        Form.NFC => System.Text.NormalizationForm.FormC,
        Form.NFKD => System.Text.NormalizationForm.FormKD,
        _ => System.Text.NormalizationForm.FormKC,
    };

    /// <summary>Normalizes <paramref name="src"/> to the requested form.</summary>
    /// <param name="src">Source string.</param>
    /// <param name="form">Target normalization form.</param>
    /// <returns>Normalized string.</returns>
    public static string Normalize(string src, Form form) => src.Normalize(ToSystem(form));

    /// <summary>Returns true when <paramref name="src"/> is already in the requested normalization form.</summary>
    /// <param name="src">Source string.</param>
    /// <param name="form">Normalization form to test against.</param>
    /// <returns>True if already normalized.</returns>
    public static bool IsNormalized(string src, Form form) => src.IsNormalized(ToSystem(form));
}
