/*
 * Java-style networking helpers built on .NET types. URLEncoder and URLDecoder convert form
 * encoding through a named charset. Plain holder classes cover proxies, socket addresses and
 * credentials, plus two socket exception subclasses. URLHandlers and Authenticator keep
 * process-wide static state that later calls read. SSLContext and SSLSocketFactory only carry
 * trust managers from Init to the socket factory.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Net.Security;
using Adapters;
using RallaLix.Java.Io;
using RallaLix.Java.Net.Ssl;

namespace RallaLix.Java.Net
{
    public static class URLEncoder
    {
        /// <summary>
        /// The string is first encoded to bytes, then each byte is written as a char. Letters,
        /// digits and . - * _ pass through, a space becomes '+', and every other byte, including
        /// every byte above 127, becomes %XX. Example: "a b&amp;" gives "a+b%26".
        /// </summary>
        public static string Encode(string s, string enc)
        {
            var sb = new StringBuilder();
            foreach (byte b in EncodingLookup.GetCachedEncoding(enc).GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') ||
                    c == '.' || c == '-' || c == '*' || c == '_')
                    sb.Append(c);
                else if (c == ' ')
                    sb.Append('+');
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        public static string Encode(string s, RallaLix.Java.Nio.Charset.Charset charset)
            => Encode(s, charset.Name());
    }

    public static class URLDecoder
    {
        /// <summary>
        /// Runs of consecutive %XX escapes are collected as bytes and decoded together, so a
        /// character spread over several bytes comes back whole. Example: "a%20b+c" gives "a b c".
        /// A non-hex pair makes Convert.ToByte throw a FormatException.
        /// </summary>
        public static string Decode(string s, string enc)
        {
            var bytes = new List<byte>();
            var sb = new StringBuilder();
            System.Text.Encoding encoding = EncodingLookup.GetCachedEncoding(enc);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '%' && i + 2 < s.Length)
                {
                    bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                {
                    // A literal character ends the current escape run, so the pending bytes are
                    // decoded before that character is appended.
                    if (bytes.Count > 0)
                    {
                        sb.Append(encoding.GetString(bytes.ToArray()));
                        bytes.Clear();
                    }
                    sb.Append(c == '+' ? ' ' : c);
                }
            }
            if (bytes.Count > 0)
                sb.Append(encoding.GetString(bytes.ToArray()));
            return sb.ToString();
        }

        public static string Decode(string s, RallaLix.Java.Nio.Charset.Charset charset)
            => Decode(s, charset.Name());
    }

    public abstract class URLStreamHandler
    {
        protected abstract URLConnection OpenConnection(URL u);
        /// <summary>
        /// Lets URL, in the same assembly, reach the protected OpenConnection of a handler supplied
        /// by a factory.
        /// </summary>
        internal URLConnection InvokeOpenConnection(URL u) => OpenConnection(u);
        protected URLStreamHandler() { }
    }

    public class ConnectException : SocketException
    {
        public ConnectException() { }
        public ConnectException(string message) : base(message) { }
    }

    public class NoRouteToHostException : SocketException
    {
        public NoRouteToHostException() { }
        public NoRouteToHostException(string message) : base(message) { }
    }

    public abstract class SocketAddress
    {
        protected SocketAddress() { }
    }

    public class InetSocketAddress : SocketAddress
    {
        private readonly string _hostname;
        private readonly int _port;

        /// <summary>
        /// The host name is stored as given and never resolved, so both host getters return the
        /// same text.
        /// </summary>
        public InetSocketAddress(string hostname, int port)
        {
            _hostname = hostname;
            _port = port;
        }

        public string GetHostString() => _hostname;
        public string GetHostName() => _hostname;
        public int GetPort() => _port;
        public override string ToString() => _hostname + ":" + _port;
    }

    public class Proxy
    {
        public enum Type { DIRECT, HTTP, SOCKS }

        /// <summary>
        /// Shared DIRECT proxy with a null address. HttpTransport sends requests with it straight
        /// through a shared client.
        /// </summary>
        public static readonly Proxy NO_PROXY = new Proxy(Type.DIRECT, null);

        private readonly Type _type;
        private readonly SocketAddress _sa;

        public Proxy(Type type, SocketAddress sa)
        {
            _type = type;
            _sa = sa;
        }

        public Type ProxyType() => _type;
        public SocketAddress Address() => _sa;
        public override string ToString() => _type == Type.DIRECT ? "DIRECT" : (_type + " " + _sa);
    }

    public class UnknownServiceException : IOException
    {
        public UnknownServiceException() { }
        public UnknownServiceException(string message) : base(message) { }
    }

    public static class URLHandlers
    {
        private static URLStreamHandlerFactory _factory;

        /// <summary>
        /// Only one factory may be set per process, and a second call throws even with the same
        /// factory. A null argument leaves the slot empty, so a later call can still set it.
        /// </summary>
        public static void Set(URLStreamHandlerFactory f)
        {
            if (_factory != null) throw new Exception("Factory already defined");
            _factory = f;
        }

        /// <summary>
        /// Returns null when no factory is set or the factory has no handler for the protocol.
        /// URL.OpenConnection then falls back to an HTTP connection.
        /// </summary>
        internal static URLStreamHandler For(string protocol) => _factory?.CreateURLStreamHandler(protocol);
    }

    public sealed class PasswordAuthentication
    {
        private readonly string _userName;
        private readonly char[] _password;

        public PasswordAuthentication(string userName, char[] password)
        {
            _userName = userName;
            // The password array is copied, so later changes to the caller's array do not affect
            // this object.
            _password = (char[])password.Clone();
        }

        public string GetUserName() => _userName;
        public char[] GetPassword() => _password;
    }

    public abstract class Authenticator
    {
        private static Authenticator _default;

        public static void SetDefault(Authenticator a) => _default = a;

        /// <summary>
        /// Returns null when no default is set or when the subclass does not override
        /// GetPasswordAuthentication.
        /// </summary>
        internal static PasswordAuthentication RequestPasswordAuthentication() => _default?.GetInternalAuthentication();

        private PasswordAuthentication GetInternalAuthentication() => GetPasswordAuthentication();

        protected virtual PasswordAuthentication GetPasswordAuthentication() => null;

        protected Authenticator() { }
    }
}

namespace RallaLix.Java.Net.Ssl
{
    public class SSLSocketFactory
    {
        private readonly TrustManager[] _trustManagers;

        /// <summary>
        /// A null trust manager array becomes an empty one, so GetTrustManagers never returns null.
        /// </summary>
        internal SSLSocketFactory(TrustManager[] trustManagers) => _trustManagers = trustManagers ?? Array.Empty<TrustManager>();

        internal TrustManager[] GetTrustManagers() => _trustManagers;

        public static SSLSocketFactory GetDefault() => new SSLSocketFactory(null);
    }

    public class SSLContext
    {
        private TrustManager[] _trustManagers;

        private SSLContext() { }

        public static SSLContext GetInstance(string protocol)
        {
            // The check is a case-insensitive prefix test: "TLSv1.2" and "SSL" are accepted, while
            // "DTLS" throws NoSuchAlgorithmException.
            if (!protocol.StartsWith("SSL", StringComparison.OrdinalIgnoreCase)
                && !protocol.StartsWith("TLS", StringComparison.OrdinalIgnoreCase))
                throw new RallaLix.Java.Security.NoSuchAlgorithmException(protocol + " SSLContext available");
            return new SSLContext();
        }

        public static SSLContext GetDefault() => new SSLContext();

        public void Init(KeyManager[] km, TrustManager[] tm, RallaLix.Java.Security.SecureRandom random)
        {
            // Only the trust managers are stored; the key managers and the random source are not
            // used.
            _trustManagers = tm;
        }

        /// <summary>
        /// Called before Init, this passes null, which gives a factory with no trust managers.
        /// </summary>
        public SSLSocketFactory GetSocketFactory() => new SSLSocketFactory(_trustManagers);
    }
}
