namespace Adapters
{
    /// <summary>Utility helpers for URI parsing.</summary>
    static class UriHelper
    {
        /// <summary>
        /// Tries to create an absolute <see cref="Uri"/> from a string.
        /// A "file:" string without a "//" authority marker is rewritten to the "file://" form before parsing.
        /// </summary>
        public static bool TryParseAbsolute(string? s, out global::System.Uri t)
        {
            if (s is { Length: > 6 }
                && s.StartsWith("file:", StringComparison.OrdinalIgnoreCase)
                && s[6] != '/')
                return global::System.Uri.TryCreate("file://" + s[5..], UriKind.Absolute, out t);
            return global::System.Uri.TryCreate(s, UriKind.Absolute, out t);
        }
    }
}
