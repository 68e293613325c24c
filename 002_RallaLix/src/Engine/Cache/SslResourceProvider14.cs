/*
 * Each request runs through fixed steps: a TLS socket factory, rewrites of the URL for the session
 * ID and "/../", a check against the cache's unreachable hosts, then headers and cookies. After
 * that come the response code, the connect, the content type and encoding, and a decompressing
 * stream wrapper. The connection is kept in uc so CloseResourceStream can disconnect it after the
 * caller has read the stream. Network failures add "host:port" to cache.unreachableHosts, which
 * makes later requests to that host fail at once. Termination of the cache is tested between the
 * steps.
 */
using RallaLix.Engine.Fonts.Woff2.Brotli;
using RallaLix.Engine.Util;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Net;
using RallaLix.Java.Net.Ssl;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Security;
using RallaLix.Java.Security.Cert;
using RallaLix.Java.Util.Zip;
using IOException = System.IO.IOException;
using FileNotFoundException = System.IO.FileNotFoundException;

namespace RallaLix.Engine.Cache
{
	/// <summary>
	/// Loads https: resources. It adds the session ID, basic authentication and cookies, handles
	/// redirects and one retry, and decompresses deflate, brotli and gzip bodies.
	/// </summary>
	public class SslResourceProvider14 : ResourceProvider
	{
		public const string OLD_SSL_VERSION = "older ssl version";

		public override bool CanLoad(string resource, FileCache cache)
		{
			if (resource != null && JString.StartsWith(resource, "https:"))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Disconnects the connection of the last request; does nothing before the first request.
		/// </summary>
		public override void CloseResourceStream()
		{
			if (uc != null)
			{
				uc.Disconnect();
			}
		}

		/// <summary>
		/// The first attempt runs with retry false, which allows one retry after a 403.
		/// </summary>
		public override RallaLix.Java.Io.BufferedInputStream GetResourceAsStream(string resource, FileCache cache)
		{
			return GetResourceAsStream(resource, cache, false);
		}

		private BufferedInputStream GetResourceAsStream(string resource, FileCache cache, bool retry)
		{
			string org_resource = resource;
			debugLevel = cache.GetLogLevel();
			long start = JSystem.CurrentTimeMillis();
			cache.TestTermination();
			SSLSocketFactory factory;
			try
			{
				// Null key and trust managers make the context use the platform defaults; its
				// factory is set on the connection below.
				SSLContext ctx = SSLContext.GetInstance("TLS");
				ctx.Init(null, null, new SecureRandom());
				factory = ctx.GetSocketFactory();
			}
			catch (KeyManagementException e)
			{
				Log(Constants.DebugOption.FILES, cache.errorPolicy, null, "Couldn't create SSLContext: " + JThrowable.GetMessage(e));
				throw new IOException(JThrowable.GetMessage(e));
			}
			catch (NoSuchAlgorithmException e)
			{
				Log(Constants.DebugOption.FILES, cache.errorPolicy, null, "Couldn't create SSLContext: " + JThrowable.GetMessage(e));
				throw new IOException(JThrowable.GetMessage(e));
			}
			cache.TestTermination();
			if (!cache.suppressSessionID && cache.appendSessionID && cache.sessionID != null && JString.IndexOf(resource, ";" + cache.sessionIDVariable) < 0)
			{
				int i = JString.IndexOf(resource, '?');
				if (i >= 0)
				{
					resource = JString.Substring(resource, 0, i) + ';' + cache.sessionIDVariable + '=' + cache.sessionID + JString.Substring(resource, i);
				}
				else
				{
					resource = resource + ';' + cache.sessionIDVariable + '=' + cache.sessionID;
				}
			}
			URL url = new URL(resource);
			string path = url.GetPath();
			bool repathed = false;
			// Leading "/../" segments are removed three characters at a time, so "/../../a"
			// becomes "/../a" and then "/a". The URL is then rebuilt from host, port and the new
			// path.
			while (JString.StartsWith(path, "/../"))
			{
				path = JString.Substring(path, 3);
				repathed = true;
			}
			if (repathed)
			{
				url = new URL("https://" + url.GetHost() + ":" + url.GetPort().ToString() + path);
			}
			cache.TestTermination();
			string urlHost = url.GetHost() + ":" + url.GetPort().ToString();
			// The key is host and port, the same form the catch blocks below add.
			if (cache.unreachableHosts.Contains(urlHost))
			{
				throw new IOException(url.GetHost() + " unreachable, not attempting to load " + resource);
			}
			// A connection that is not an HttpsURLConnection ends in an IOException in the else
			// branch.
			object tCon = url.OpenConnection();
			cache.TestTermination();
			bool deflated = false;
			bool brotli = false;
			bool gzipped = false;
			InputStream resInStream = null;
			if (tCon is HttpsURLConnection)
			{
				uc = (HttpsURLConnection) tCon;
				if (cache.basicAuthentication != null)
				{
					// The credential string is taken as ISO-8859-1 bytes, Base64-encoded and sent
					// as a Basic Authorization header.
					string encoded = RallaLix.Engine.Util.Base64.EncodeBytes(JString.GetBytes(cache.basicAuthentication, StandardCharsets.ISO_8859_1));
					uc.AddRequestProperty("Authorization", "Basic " + encoded);
					uc.SetAllowUserInteraction(false);
				}
				uc.SetSSLSocketFactory(factory);
				uc.SetDoOutput(true);
				if (cache.connectionTimeout > 0)
				{
					uc.SetConnectTimeout(cache.connectionTimeout);
					uc.SetReadTimeout(cache.connectionTimeout);
				}
				// On the retry after a 403, caches on the way are asked not to answer from stored
				// copies.
				if (retry)
				{
					uc.SetRequestProperty("Cache-Control", "no-cache, max-age=0");
				}
				cache.cm.SetCookies(uc);
				// With automatic redirects off, a 3xx reply reaches the code below, which turns it
				// into a RedirectException carrying the target.
				if (cache.RestrictsResourceLocations())
				{
					uc.SetInstanceFollowRedirects(false);
				}
				cache.TestTermination();
				try
				{
					int response = uc.GetResponseCode();
					if (response != 200)
					{
						// A 403 is retried once: the connection is closed and the original
						// resource string is loaded again with retry true. A second 403 falls
						// through to the steps below.
						if (response == 403 && !retry)
						{
							uc.Disconnect();
							return GetResourceAsStream(org_resource, cache, true);
						}
						if (response == 302 || response == 301 || response == 303 || response == 307 || response == 308)
						{
							string h = uc.GetHeaderField("Location");
							if (h != null && !JString.Equals("N", JString.Trim(h)))
							{
								throw new RedirectException(new URL(url, JString.Trim(h)).ToString());
							}
						}
						// 401 returns null; any other non-200 code goes on to the connect and read
						// steps.
						if (response == 401)
						{
							Log(Constants.DebugOption.FILES, cache.errorPolicy, Constants.ErrorPolicy.NORMAL, "Access unauthorized for " + url.ToString());
							return null;
						}
					}
				}
				catch (RuntimeException e)
				{
					Log(Constants.DebugOption.FILES, cache.errorPolicy, Constants.ErrorPolicy.NORMAL, "Could not get response code of web server request " + JThrowable.GetMessage(e));
					return null;
				}
				catch (SocketTimeoutException)
				{
					cache.unreachableHosts.Add(urlHost);
					throw;
				}
				catch (ConnectException)
				{
					cache.unreachableHosts.Add(urlHost);
					throw;
				}
				catch (UnknownHostException)
				{
					cache.unreachableHosts.Add(urlHost);
					throw;
				}
				catch (NoRouteToHostException)
				{
					cache.unreachableHosts.Add(urlHost);
					throw;
				}
				cache.TestTermination();
				try
				{
					uc.Connect();
				}
				catch (System.Exception e)
				{
					if (debugLevel >= Constants.DebugOption.PERF)
						Stats(resource, start);
					if (JString.IndexOf(JThrowable.GetMessage(e), "Failed to read server certificate") >= 0)
						Log(4, cache.errorPolicy, Constants.ErrorPolicy.NORMAL, "Possible network disconnection");
					else if (cache.httpRequest == null)
						Log(32, cache.errorPolicy, Constants.ErrorPolicy.NORMAL, "TIMEOUT with connecting in UniJettyResourceFetcher, url=" + resource + ", trying again...");
					Log(16, cache.errorPolicy, null,
						 JThrowable.GetMessage(e) + " Web server request failed: " + url + (RallaLix.Engine.Util.Util.IsVersionOlder15() ? "N" : ", connectTimeout for UniConnection=" + uc.GetConnectTimeout().ToString() + ", consider increasing the setting of the connection timeout connection timeout."));
					// With enabled404 the failure is raised as an IOException; otherwise it is
					// only logged and null is returned.
					if (cache.enabled404)
					{
						Log(32, cache.errorPolicy, null, "UniJettyResourceFetcher 404 error for url=" + JThrowable.GetMessage(e));
						throw new IOException("Web server request failed: " + JThrowable.GetMessage(e));
					}
					return null;
				}
				// Cookies from the server are stored only after a successful connect.
				cache.cm.StoreCookies(uc);
				cache.TestTermination();
				// Content-Encoding selects at most one decompressor. Each match clears enc so that
				// the Content-Type is read next.
				string enc = uc.GetContentEncoding();
				// The "deflate", "br" and "gzip" matches ignore case.
				if (JString.EqualsIgnoreCase("DEFLATE", enc))
				{
					deflated = true;
					enc = null;
				}
				else if (JString.EqualsIgnoreCase("br", enc))
				{
					brotli = true;
					enc = null;
				}
				else if (JString.EqualsIgnoreCase("gzip", enc) || JString.EqualsIgnoreCase("x-gzip", enc))
				{
					gzipped = true;
					enc = null;
				}
				if (enc == null)
				{
					enc = uc.GetContentType();
					if (enc != null)
					{
						// A Content-Type of "text/html; charset=UTF-8" sets encoding to "UTF-8"
						// and enc to "text/html", which then becomes mime.
						int ch = JString.IndexOf(enc, "charset=");
						if (ch > 0)
						{
							encoding = JString.Substring(enc, ch + 8);
							ch = JString.IndexOf(enc, ';');
							enc = JString.Substring(enc, 0, ch);
						}
					}
				}
				if (enc != null)
				{
					mime = enc;
				}
				// If the connection followed redirects itself, its final URL differs from the
				// requested one and is kept in redirected.
				URL redir = uc.GetURL();
				if (!JString.Equals(url.ToExternalForm(), redir.ToExternalForm()))
				{
					redirected = redir;
				}
				// A FileNotFoundException while opening the body gives a null result instead of an
				// exception.
				try
				{
					resInStream = uc.GetInputStream();
					cache.TestTermination();
				}
				catch (FileNotFoundException)
				{
					return null;
				}
			}
			else
			{
				throw new IOException("Unknown HTTPS url connection type");
			}
			// Deflate bodies are unwrapped only when IsVersionOlder14 reports false; otherwise the
			// raw bytes are returned.
			if (deflated && !RallaLix.Engine.Util.Util.IsVersionOlder14())
			{
				// Deflate is read as zlib data here.
				resInStream = new InflaterInputStream(resInStream);
			}
			if (brotli)
			{
				resInStream = new BrotliInputStream(resInStream);
			}
			if (gzipped)
			{
				resInStream = new GZIPInputStream(resInStream);
			}
			return new BufferedInputStream(resInStream);
		}

		/// <summary>
		/// Turns a local path into a file URL; if that fails, the stack trace is printed and null
		/// is returned.
		/// </summary>
		public virtual URL GetResource(string resource)
		{
			try
			{
				return new File(resource).ToURL();
			}
			catch (MalformedURLException e)
			{
				JThrowable.PrintStackTrace(e);
			}
			return null;
		}

		/// <summary>
		/// HTTPS resources have no local file.
		/// </summary>
		public override File LocalFile()
		{
			return null;
		}

		/// <summary>
		/// Connection of the most recent request; a 403 retry replaces it.
		/// </summary>
		private HttpsURLConnection uc;

		public class DummyTrustManager : X509TrustManager
		{
			public virtual bool IsClientTrusted(X509Certificate[] cert)
			{
				return true;
			}

			public virtual bool IsServerTrusted(X509Certificate[] cert)
			{
				return true;
			}

			public virtual X509Certificate[] GetAcceptedIssuers()
			{
				return new X509Certificate[0];
			}

			public virtual void CheckClientTrusted(X509Certificate[] arg0, string arg1)
			{
			}

			public virtual void CheckServerTrusted(X509Certificate[] arg0, string arg1)
			{
			}
		}

		public class DummyHostnameVerifier : HostnameVerifier
		{
			public virtual bool Verify(string urlHostname, string certHostname)
			{
				return true;
			}

			public virtual bool Verify(string arg0, SSLSession arg1)
			{
				return true;
			}
		}
	}
}
