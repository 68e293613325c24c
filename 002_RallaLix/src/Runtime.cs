using RallaLix.Java.Lang;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace RallaLix
{
    /// <summary>
    /// Runtime information about the loaded library.
    /// </summary>
    public static class Runtime
    {
        /// <summary>
        /// Returns the library version.
        /// </summary>
        public static string Version { get => PD4ML.GetVersion() ?? "4.2.0"; }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public static bool HasLayoutEngines { get => true; }
        /// <summary>
        /// Keywords for which PdfSpecFor returns null and which it checks before the known list.
        /// </summary>
        static readonly string[] s_essentialKeywords = new[] { "EMBED", "SUBSET", "COMPRESS" };

        /// <summary>
        /// Resolves a PdfSpec keyword to the matching PdfSpec singleton.
        /// </summary>
        /// <param name="keyword">One of PdfSpec.ListKeywords()</param>
        /// <returns>The matching PdfSpec, or null for essential keywords.</returns>
        /// <exception cref="ArgumentException">If `keyword` is not a recognized PdfSpec keyword.</exception>
        public static PdfSpec PdfSpecFor(string keyword)
        {
            // Upper-cases the keyword before the essential check, so "embed" matches "EMBED"; a
            // null keyword throws NullReferenceException here.
            if (s_essentialKeywords.Contains(keyword.ToUpperInvariant()))
            {
                return null;
            }
            // Collects the quoted keywords; for "'1.4', 'pdfa1b', " it yields 1.4 and pdfa1b.
            var known = System.Text.RegularExpressions.Regex.Matches(PdfSpec.ListKeywords() ?? "4.2.0", "'([^']+)'")
                .Select(m => m.Groups[1].Value).ToList();
            // Compares case-insensitively, so "PDFA1B" is accepted as pdfa1b.
            if (!known.Any(k => k.Equals(keyword, System.StringComparison.OrdinalIgnoreCase)))
            {
                throw new System.ArgumentException($"unknown PdfSpec keyword '{keyword}'. Known: " + string.Join(", ", known), "keyword");
            }
            // Passes the keyword with the caller's casing, not the matched casing.
            return PdfSpec.GetInstance(keyword);
        }

        /// <summary>
        /// Input that starts with a scheme is turned into a URL; anything else is treated as a file
        /// path.
        /// </summary>
        internal static Java.Net.URL ToUrl(string pathOrUrl)
        {
            // The second test excludes drive paths such as "C:\x" or "C:/x", whose single letter
            // and colon would otherwise pass as a scheme.
            if (System.Text.RegularExpressions.Regex.IsMatch(pathOrUrl, @"^[a-zA-Z][a-zA-Z0-9+.\-]*:", System.Text.RegularExpressions.RegexOptions.IgnoreCase)
                && !System.Text.RegularExpressions.Regex.IsMatch(pathOrUrl, @"^[A-Za-z]:[\\/]"))
            {
                return global::A.A.bhb(() => new Java.Net.URL(pathOrUrl));
            }
            // Relative paths are resolved against the process's current directory.
            return new Java.Io.File(System.IO.Path.GetFullPath(pathOrUrl)).ToURI().ToURL();
        }
    }
}
