/*
 * Java-style URL connections on top of HttpTransport. A caller sets timeouts, headers and a
 * method, may write a request body, and then reads the status, headers or body. Each reader calls
 * Connect first. Connect sends the request only once and keeps the response and the fully read
 * body for every later call. For file URLs no request is ever made, and the results come from
 * URL.OpenStream or fixed values.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using Adapters;
using RallaLix.Java.Io;
using RallaLix.Java.Net.Ssl;

namespace RallaLix.Java.Net
{
    // ---- URLConnection ----------------------------------------------------

    public abstract class URLConnection
    {
        protected URL url;
        protected int connectTimeout;
        protected int readTimeout;
        /// <summary>
        /// Header names are matched without regard to case, so two calls that differ only in case
        /// set the same header.
        /// </summary>
        protected readonly Dictionary<string, string> requestProperties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        protected URLConnection(URL url) { this.url = url; }

        public URL GetURL() => url;
        public void SetConnectTimeout(int timeout) => connectTimeout = timeout;
        public void SetReadTimeout(int timeout) => readTimeout = timeout;
        public int GetConnectTimeout() => connectTimeout;
        public int GetReadTimeout() => readTimeout;
        public void SetRequestProperty(string key, string value) => requestProperties[key] = value;
        /// <summary>
        /// This replaces the stored value, as SetRequestProperty does, so only the last value for
        /// each name is sent.
        /// </summary>
        public void AddRequestProperty(string key, string value) => requestProperties[key] = value;
        /// <summary>
        /// These setters accept their argument and change nothing.
        /// </summary>
        public void SetUseCaches(bool useCaches) { }
        public void SetDoOutput(bool doOutput) { }
        public void SetDoInput(bool doInput) { }
        public void SetAllowUserInteraction(bool allow) { }

        public abstract void Connect();

        public virtual InputStream GetInputStream()
            => throw new UnknownServiceException("Input not supported for this connection");

        public virtual string GetContentType() => null;
        public virtual string GetContentEncoding() => null;
        public virtual int GetContentLength() => -1;
        public virtual string GetHeaderField(string name) => null;
        public virtual string GetHeaderFieldKey(int n) => null;
        public virtual string GetHeaderField(int n) => null;
        public virtual long GetLastModified() => 0;
    }

    // ---- HTTP connection ---------------------------------------------------

    public class HttpURLConnection : URLConnection
    {
        public const int HTTP_OK = 200;
        public const int HTTP_FORBIDDEN = 403;
        public const int HTTP_MOVED_PERM = 301;
        public const int HTTP_MOVED_TEMP = 302;
        public const int HTTP_SEE_OTHER = 303;
        public const int HTTP_NOT_MODIFIED = 304;
        public const int HTTP_NOT_FOUND = 404;
        public const int HTTP_UNAUTHORIZED = 401;
        public const int HTTP_PROXY_AUTH = 407;

        internal Proxy proxy;
        private string method = "GET";
        private bool instanceFollowRedirects = true;
        /// <summary>
        /// Set by the first network Connect and reused afterwards. It stays null for file URLs.
        /// </summary>
        private HttpResponseMessage response;
        private byte[] body;
        private ByteArrayOutputStream outputBuffer;

        public HttpURLConnection(URL url) : base(url) { }

        public void SetRequestMethod(string m) => method = m;
        public void SetInstanceFollowRedirects(bool follow) => instanceFollowRedirects = follow;

        public virtual OutputStream GetOutputStream()
        {
            // Only GET is switched to POST, so a method such as PUT set earlier is kept. Repeated
            // calls return the same buffer.
            if (method == "GET") method = "POST";
            return outputBuffer ?? (outputBuffer = new ByteArrayOutputStream());
        }

        public override void Connect()
        {
            // Connect is idempotent, and for file URLs it never sends anything.
            if (response != null || url.GetSystemUri().IsFile) return;
            var request = new HttpRequestMessage(new HttpMethod(method), url.GetSystemUri());
            // The buffer holds signed bytes, and the array cast reinterprets them as bytes without
            // copying.
            if (outputBuffer != null) request.Content = new ByteArrayContent((byte[])(Array)outputBuffer.ToByteArray());
            foreach (KeyValuePair<string, string> header in requestProperties)
            {
                // Headers rejected by the request collection, such as Content-Type, go to the
                // content headers. Without a request body there is no content, so such a header is
                // dropped.
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value)) request.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            response = HttpTransport.SendRequest(request, connectTimeout, readTimeout, instanceFollowRedirects, proxy, GetServerCertificateCallback());
            body = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Returning null keeps requests on the shared clients. An override that returns a callback
        /// makes HttpTransport build a separate handler for the request.
        /// </summary>
        internal virtual RemoteCertificateValidationCallback GetServerCertificateCallback() => null;

        public int GetResponseCode()
        {
            Connect();
            // A file URL reports 200 without any request being sent.
            return url.GetSystemUri().IsFile ? HTTP_OK : (int)response.StatusCode;
        }

        public string GetResponseMessage()
        {
            Connect();
            return response?.ReasonPhrase;
        }

        public override InputStream GetInputStream()
        {
            if (url.GetSystemUri().IsFile) return url.OpenStream();
            Connect();
            // Error responses throw here, and their body is available only through GetErrorStream.
            if ((int)response.StatusCode >= 400)
                throw new IOException("Server returned HTTP response code: " + (int)response.StatusCode + " from: " + url);
            return new ByteArrayInputStream((sbyte[])(Array)body);
        }

        public InputStream GetErrorStream()
        {
            // This does not call Connect, so before a request or on a successful status it returns
            // null.
            if (body != null && (int)response.StatusCode >= 400)
                return new ByteArrayInputStream((sbyte[])(Array)body);
            return null;
        }

        public override string GetContentType()
        {
            Connect();
            return response?.Content.Headers.ContentType?.ToString();
        }

        public override string GetContentEncoding()
        {
            Connect();
            return response?.Content.Headers.ContentEncoding.FirstOrDefault();
        }

        public override int GetContentLength()
        {
            Connect();
            // This is the size of the buffered body, not the Content-Length header. It is -1 for
            // file URLs, where no body is read.
            return body?.Length ?? -1;
        }

        public override string GetHeaderField(string name)
        {
            Connect();
            if (response == null) return null;
            // Response headers are checked before content headers. Several values for one name are
            // joined, as in "a, b".
            if (response.Headers.TryGetValues(name, out IEnumerable<string> values) ||
                response.Content.Headers.TryGetValues(name, out values))
                return string.Join(", ", values);
            return null;
        }

        /// <summary>
        /// Only the response is disposed; the buffered body bytes stay in the object.
        /// </summary>
        public void Disconnect() => response?.Dispose();
    }
}
