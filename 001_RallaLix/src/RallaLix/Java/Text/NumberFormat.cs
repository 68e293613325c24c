namespace RallaLix.Java.Text;

/// <summary>
/// Factory facade matching <c>java.text.NumberFormat</c>. Returns concrete
/// pattern-driven formatters; the grouping / decimal symbols are pulled from
/// <see cref="DecimalFormatSymbols"/> for the given locale.
/// </summary>
public static class NumberFormat
{
    /// <summary>Returns a default-pattern (<c>"#,##0.###"</c>) decimal formatter.</summary>
    public static DecimalFormat GetInstance() => new DecimalFormat();

    /// <summary>Returns a default-pattern formatter for the given <see cref="global::RallaLix.Java.Util.Locale"/>.</summary>
    public static DecimalFormat GetInstance(global::RallaLix.Java.Util.Locale locale) => new DecimalFormat("#,##0.###", new DecimalFormatSymbols(locale));

    /// <summary>Returns a default-pattern formatter for the given <see cref="global::RallaLix.Java.Util.Locale"/>.</summary>
    public static DecimalFormat GetNumberInstance(global::RallaLix.Java.Util.Locale locale) => GetInstance(locale);

    /// <summary>Returns a zero-fraction-digit integer formatter.</summary>
    public static DecimalFormat GetIntegerInstance() => new DecimalFormat("#,##0");
}
