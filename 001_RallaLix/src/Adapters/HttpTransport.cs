/*
 * Wraps the shared .NET HttpClient stack for the Java-style networking types. SendRequest picks
 * one of two shared clients (redirects on or off), a cached per-proxy client, or a one-off client
 * when a certificate callback is given. Send then runs the request synchronously under one timeout
 * and turns cancellation and socket failures into the Java-style exception types. Every handler
 * uses ConnectAllAddresses, which opens its own TCP socket to each resolved address in turn.
 * OpenUriStream is the simple path used by URL.OpenStream: it follows redirects, has no timeout
 * and returns the whole body in memory.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using RallaLix.Java.Net;

namespace Adapters
{
    internal static class HttpTransport
    {
        /// <summary>
        /// Shared by every request that needs no proxy and no certificate callback: ShellClient
        /// follows redirects and ManualClient returns 3xx responses as they are.
        /// </summary>
        private static readonly HttpClient ShellClient = new HttpClient(NewHandler(true));
        private static readonly HttpClient ManualClient = new HttpClient(NewHandler(false));
        /// <summary>
        /// One client per proxy type, host, port and redirect mode, keyed like "HTTP proxyhost:8080 True".
        /// Entries are never removed.
        /// </summary>
        private static readonly ConcurrentDictionary<string, HttpClient> ProxyClients = new ConcurrentDictionary<string, HttpClient>();

        private static WebProxy NewWebProxy(RallaLix.Java.Net.Proxy proxy, InetSocketAddress address) =>
            proxy.ProxyType() == RallaLix.Java.Net.Proxy.Type.SOCKS
                ? new WebProxy(new Uri("socks5://" + address.GetHostString() + ":" + address.GetPort()))
                : new WebProxy(address.GetHostString(), address.GetPort());

        private static SocketsHttpHandler NewHandler(bool allowAutoRedirect) => new SocketsHttpHandler
        {
            AllowAutoRedirect = allowAutoRedirect,
            ConnectCallback = ConnectAllAddresses,
        };

        /// <summary>Tries every resolved address in order and returns a stream on the first that accepts the connection.</summary>
        private static async ValueTask<Stream> ConnectAllAddresses(SocketsHttpConnectionContext context, CancellationToken token)
        {
            // An IP literal skips DNS. A host name may resolve to several addresses, for example
            // one IPv6 and one IPv4 address, and each is tried before giving up.
            DnsEndPoint endPoint = context.DnsEndPoint;
            IPAddress[] addresses = IPAddress.TryParse(endPoint.Host, out IPAddress literal)
                ? new[] { literal }
                : await Dns.GetHostAddressesAsync(endPoint.Host, token).ConfigureAwait(false);
            // Only the last SocketException is kept and rethrown. If DNS returns no addresses, a
            // HostNotFound SocketException is thrown instead.
            Exception last = null;
            foreach (IPAddress address in addresses)
            {
                var socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
                try
                {
                    // This runs only for loopback addresses on Windows, so that a closed local
                    // port fails without retries before the next address is tried.
                    if (IPAddress.IsLoopback(address) && OperatingSystem.IsWindows()) DisableSynRetransmissions(socket);
                    await socket.ConnectAsync(new IPEndPoint(address, endPoint.Port), token).ConfigureAwait(false);
                    // The stream owns the socket, so disposing the stream also closes the socket.
                    return new NetworkStream(socket, ownsSocket: true);
                }
                catch (System.Net.Sockets.SocketException e) { socket.Dispose(); last = e; }
                catch { socket.Dispose(); throw; }
            }
            throw last ?? new System.Net.Sockets.SocketException((int)SocketError.HostNotFound);
        }

        /// <summary>Turns off SYN retransmissions (SIO_TCP_INITIAL_RTO) so a refused loopback connection fails at once. Windows only.</summary>
        private static void DisableSynRetransmissions(Socket socket)
        {
            byte[] parameters = { 255, 255, 254, 0 };
            // Errors are ignored, so the connect attempt goes ahead with the default
            // retransmission behaviour.
            try { socket.IOControl(unchecked((int)0x98000011), parameters, null); }
            catch (System.Net.Sockets.SocketException) { /* best effort */ }
        }

        public static Stream OpenUriStream(Uri uri)
        {
            // Zero for both timeouts means Send creates a token without a deadline.
            HttpResponseMessage response = SendRequest(new HttpRequestMessage(HttpMethod.Get, uri), 0, 0, true, null, null);
            // Any 4xx or 5xx status is reported as a missing file. The status itself is not
            // included in the exception.
            if ((int)response.StatusCode >= 400)
                throw new FileNotFoundException(uri.ToString());
            return new MemoryStream(response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult());
        }

        public static HttpResponseMessage SendRequest(HttpRequestMessage request, int connectTimeoutMillis, int readTimeoutMillis, bool followRedirects, RallaLix.Java.Net.Proxy proxy = null, RemoteCertificateValidationCallback certificateCallback = null)
        {
            // A certificate callback needs its own handler, because the SSL options of a shared
            // handler apply to every request sent through it.
            if (certificateCallback != null)
            {
                SocketsHttpHandler handler = NewHandler(followRedirects);
                handler.SslOptions.RemoteCertificateValidationCallback = certificateCallback;
                // A DIRECT proxy, or an address that is not an InetSocketAddress, leaves this
                // handler without a proxy.
                if (proxy != null && proxy.ProxyType() != RallaLix.Java.Net.Proxy.Type.DIRECT
                    && proxy.Address() is InetSocketAddress ip)
                {
                    handler.Proxy = NewWebProxy(proxy, ip);
                    handler.UseProxy = true;
                }
                using (var client = new HttpClient(handler))
                {
                    HttpResponseMessage http = Send(client, request, connectTimeoutMillis, readTimeoutMillis);
                    // The body is buffered before the using block disposes the client and its
                    // handler, so the caller can still read the returned content.
                    http.Content.LoadIntoBufferAsync().GetAwaiter().GetResult();
                    return http;
                }
            }
            HttpClient send = followRedirects ? ShellClient : ManualClient;
            // Proxied requests reuse a cached client with the same proxy and redirect setting, so
            // connections to the proxy can be pooled between calls.
            if (proxy != null && proxy.ProxyType() != RallaLix.Java.Net.Proxy.Type.DIRECT
                && proxy.Address() is InetSocketAddress endpoint)
            {
                string config = proxy.ProxyType() + " " + endpoint.GetHostString() + ":" + endpoint.GetPort() + " " + followRedirects;
                send = ProxyClients.GetOrAdd(config, key =>
                {
                    var handler = NewHandler(followRedirects);
                    handler.Proxy = NewWebProxy(proxy, endpoint);
                    handler.UseProxy = true;
                    return new HttpClient(handler);
                });
            }
            return Send(send, request, connectTimeoutMillis, readTimeoutMillis);
        }

        private static HttpResponseMessage Send(HttpClient client, HttpRequestMessage request, int connectTimeoutMillis, int readTimeoutMillis)
        {
            // One deadline covers the whole SendAsync call, including the body read under the
            // default completion option. Example: connect 5000 and read 30000 gives a single 30000
            // ms limit; 0 and 0 gives no limit of its own.
            int timeout = Math.Max(connectTimeoutMillis, readTimeoutMillis);
            using (CancellationTokenSource cts = timeout > 0 ? new CancellationTokenSource(timeout) : new CancellationTokenSource())
            {
                try
                {
                    return client.SendAsync(request, cts.Token).GetAwaiter().GetResult();
                }
                catch (TaskCanceledException)
                {
                    // Every cancellation ends up here, whether from this deadline or from
                    // HttpClient's own default Timeout, and is reported as a read timeout.
                    throw new RallaLix.Java.Net.SocketTimeoutException("Read timed out");
                }
                catch (HttpRequestException e) when (e.InnerException is System.Net.Sockets.SocketException socket)
                {
                    Exception mapped;
                    // Unreachable network or host maps to NoRouteToHostException, and failed name
                    // lookups map to UnknownHostException. Every other socket error, such as a
                    // refused connection, maps to ConnectException.
                    switch (socket.SocketErrorCode)
                    {
                        case SocketError.NetworkUnreachable:
                        case SocketError.HostUnreachable:
                            mapped = new RallaLix.Java.Net.NoRouteToHostException(e.Message);
                            break;
                        case SocketError.HostNotFound:
                        case SocketError.NoData:
                            mapped = new RallaLix.Java.Net.UnknownHostException(request.RequestUri?.Host);
                            break;
                        default:
                            mapped = new RallaLix.Java.Net.ConnectException(e.Message);
                            break;
                    }
                    throw mapped;
                }
                catch (HttpRequestException e)
                {
                    // HTTP failures not caused by a socket error keep the original exception as
                    // the inner exception.
                    throw new IOException(e.Message, e);
                }
            }
        }
    }
}
