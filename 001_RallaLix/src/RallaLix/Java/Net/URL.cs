/*
 * Java-style URL built on System.Uri. It also keeps an external form text that is used for
 * ToString, equality and file paths. Specs such as "file:data/a.txt" are treated as paths relative
 * to the current directory: the text keeps the relative form while the Uri holds the full path.
 * The context constructor runs a chain of rules to resolve relative specs. OpenStream and
 * OpenConnection pass work to the file system, HttpTransport or a registered handler factory.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Security;
using Adapters;
using RallaLix.Java.Io;
using RallaLix.Java.Net.Ssl;
using RallaLix.Java.Security;
using RallaLix.Java.Security.Cert;

namespace RallaLix.Java.Net
{
    public sealed class URL
    {
        private readonly Uri _uri;
        private readonly string _external;

        public URL(string spec)
        {
            // A relative file spec skips Uri parsing entirely. Every other spec must parse as
            // absolute and contain ':'.
            if (IsLikelyFileUri(spec)) { _uri = ToFileUri(spec); _external = spec; return; }
            if (spec == null || !UriHelper.TryParseAbsolute(spec, out Uri? u) || !spec.Contains(':')) throw new MalformedURLException("Bad URL: " + spec);
            _uri = u;
            _external = ExternalFor(spec);
        }

        private static string ExternalFor(string spec)
        {
            if (!spec.StartsWith(Uri.UriSchemeFile + "://", StringComparison.OrdinalIgnoreCase)) return spec;
            return Uri.UriSchemeFile + ":///" + spec.Substring(7);
        }

        private static string ExternalFor(Uri uri)
        {
            // Local file URIs are rebuilt from their unescaped path, query and fragment, while
            // non-file and UNC URIs use Uri.ToString.
            if (!uri.IsFile || uri.IsUnc) return uri.ToString();
            return Uri.UriSchemeFile + ":///"
                + uri.GetComponents(UriComponents.Path | UriComponents.KeepDelimiter, UriFormat.Unescaped)
                + uri.GetComponents(UriComponents.Query | UriComponents.KeepDelimiter, UriFormat.Unescaped)
                + uri.GetComponents(UriComponents.Fragment | UriComponents.KeepDelimiter, UriFormat.Unescaped);
        }

        private static bool IsLikelyFileUri(string spec)
        {
            if (spec == null || !spec.StartsWith(Uri.UriSchemeFile + ":", StringComparison.OrdinalIgnoreCase)) return false;
            // True for "file:" followed by nothing, or by a path that does not start with '/' and
            // is not a drive. Examples: "file:data/a.txt" is true, "file:/tmp/a" is false,
            // "file:C:/a" is false.
            if (spec.Length == 5 || spec[5] != '/') return spec.Length <= 6 || !char.IsAsciiLetter(spec[5]) || spec[6] != ':';
            return false;
        }

        private static bool IsAbsoluteSpec(string spec)
        {
            int scheme = spec.IndexOf(':');
            return scheme > 1 && spec.AsSpan(0, scheme).IndexOfAny("/\\.") < 0;
        }

        private static Uri ToFileUri(string spec)
        {
            string path = PathOf(spec);
            // An empty path means the current directory. Escapes are decoded before the path is
            // resolved against the current directory. Example: "file:data/a%20b.txt" gives the
            // full path of "data/a b.txt".
            return new Uri(Path.GetFullPath(path.Length == 0 ? "." : Uri.UnescapeDataString(path)));
        }

        public URL(URL context, string spec)
        {
            // A relative file spec stands on its own unless the context is an absolute file URL.
            if (IsLikelyFileUri(spec) && (context == null || IsLikelyFileUri(context._external) || !context._uri.IsFile)) { _external = spec; _uri = ToFileUri(spec); return; }

            // This resolves against the directory of a relative file context. Example: context
            // "file:data/a.txt" with spec "b.txt" keeps "data/" and gives "file:data/b.txt".
            if (context != null && IsLikelyFileUri(context._external) && spec != null && !spec.StartsWith('/') && !IsAbsoluteSpec(spec))
            {
                string path = PathOf(context._external);
                _external = Uri.UriSchemeFile + ":" + path.Substring(0, path.LastIndexOf('/') + 1) + spec;
                _uri = ToFileUri(_external);
                return;
            }

            if (IsLikelyFileUri(spec))
            {
                string fileSpec = spec;
                // Against an absolute file context, the "file:" prefix is dropped so the rest
                // resolves relative to that context. Example: "file:b.txt" becomes "b.txt".
                spec = fileSpec.Substring(5, fileSpec.Length - 5);
            }
            if (UriHelper.TryParseAbsolute(spec, out Uri? absolute) && spec.Contains(':'))
            {
                _uri = absolute;
                _external = ExternalFor(spec);
                return;
            }

            if (context != null && context._uri.IsFile && spec.StartsWith('/') && !spec.StartsWith("///"))
            {
                _external = Uri.UriSchemeFile + ":///" + spec;
                // A path starting with a single '/' under a file context is taken as rooted and
                // does not use the context's directory.
                _uri = new Uri(Uri.UriSchemeFile + "://" + spec);
                return;
            }
            if (context != null)
            {
                _uri = new Uri(context._uri, spec);
                _external = ExternalFor(_uri);
                return;
            }
            throw new MalformedURLException("Bad URL: " + spec);
        }

        public URL(string protocol, string host, int port, string file)
            : this(protocol + "://" + host + (port >= 0 ? ":" + port : "") + file) { }

        public URL(string protocol, string host, string file)
            : this(protocol, host, -1, file) { }

        public string GetProtocol() => _uri.Scheme;

        public string GetHost()
        {
            if (!_uri.IsFile || _uri.IsUnc) return _uri.Host;
            return "";
        }

        /// <summary>
        /// The scheme's default port, such as 443 for https, is reported as -1.
        /// </summary>
        public int GetPort() => _uri.IsDefaultPort ? -1 : _uri.Port;

        public int GetDefaultPort() => _uri.Scheme switch
        {
            "http" => 80,
            "https" => 443,
            "ftp" => 21,
            _ => -1,
        };

        public string GetPath()
        {
            if (!_uri.IsFile) return _uri.AbsolutePath;

            // File URLs take their path from the external text, so a relative path stays relative
            // and escapes stay as written.
            if (!_external.StartsWith(Uri.UriSchemeFile, StringComparison.OrdinalIgnoreCase)) return _uri.AbsolutePath;
            return PathOf(_external);
        }

        private static string PathOf(string external)
        {
            string rest = external.Substring(5);
            int cut = rest.IndexOfAny(new[] { '?', '#' });
            rest = cut < 0 ? rest : rest.Substring(0, cut);
            if (rest.StartsWith("//", StringComparison.Ordinal))
            {
                int slash = rest.IndexOf('/', 2);
                rest = slash < 0 ? "" : rest.Substring(slash, rest.Length - slash);
            }
            return rest;
        }

        public string GetFile() => GetPath() + (string.IsNullOrEmpty(_uri.Query) ? "" : _uri.Query);

        public string GetQuery()
        {
            // The leading '?' is removed, and an empty query gives null; GetRef does the same with
            // '#'.
            if (!string.IsNullOrEmpty(_uri.Query)) { string q = _uri.Query; return q.Substring(1, q.Length - 1); }
            return null;
        }

        public string GetRef()
        {
            if (!string.IsNullOrEmpty(_uri.Fragment)) { string f = _uri.Fragment; return f.Substring(1, f.Length - 1); }
            return null;
        }

        public string GetAuthority() => _uri.Authority;

        public string GetUserInfo()
        {
            if (!string.IsNullOrEmpty(_uri.UserInfo)) return _uri.UserInfo;
            return null;
        }

        public URI ToURI() => new URI(_external);

        public string ToExternalForm() => _external;

        internal Uri GetSystemUri() => _uri;

        public InputStream OpenStream()
        {
            if (_uri.IsFile) return new FileInputStream(_uri.LocalPath);
            // The whole response is downloaded into memory first. Any 4xx or 5xx status throws
            // FileNotFoundException.
            return new InputStreamFromStream(HttpTransport.OpenUriStream(_uri));
        }

        public URLConnection OpenConnection()
            => URLHandlers.For(GetProtocol())?.InvokeOpenConnection(this) ?? OpenHttpConnection();

        private HttpURLConnection OpenHttpConnection()
            => _uri.Scheme == Uri.UriSchemeHttps ? new HttpsURLConnection(this) : new HttpURLConnection(this);

        /// <summary>
        /// This always builds an HTTP connection and does not consult the factory.
        /// </summary>
        public URLConnection OpenConnection(Proxy proxy)
        {
            HttpURLConnection c = OpenHttpConnection();
            c.proxy = proxy;
            return c;
        }

        public static void SetURLStreamHandlerFactory(URLStreamHandlerFactory factory)
            => URLHandlers.Set(factory);

        public override string ToString() => _external;
        /// <summary>
        /// Equality compares the external text exactly. So "file:x" and the full file URL of the
        /// same file are not equal, and neither are two specs that differ only in case.
        /// </summary>
        public override bool Equals(object obj) => obj is URL u && u._external == _external;
        public override int GetHashCode() => RallaLix.Java.Lang.JString.GetHashCode(_external);
    }
}
