namespace RallaLix;

/// <summary>
/// Font names and messages of the layout's font lookup. Only SansSerif states its text; the
/// others are hidden strings whose slots are never filled.
/// </summary>
internal static class SystemPolyfill
{
    private static string[] slots;

    internal const string SansSerif = RallaLix.Awt.Font.SANS_SERIF;
    internal static string FontMetricsSerif => slots[0];
    internal static string FontMetricsSans => slots[1];
    internal static string FontMetricsMono => slots[2];
    internal static string CreateFontMethodName => slots[3];
    internal static string FontCacheLocation => slots[4];
    internal static string FontAsMetrics => slots[5];
    internal static string MakeCompatible => slots[6];
}
