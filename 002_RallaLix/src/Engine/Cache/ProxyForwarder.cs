/*
 * Opens a URL connection through the HTTP proxy named in cache.proxy, and returns null when the
 * setting is unusable or the connection cannot be opened.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Net;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Cache
{
	public class ProxyForwarder
	{
		public static URLConnection OpenConnection(URL src, FileCache cache)
		{
			// cache.proxy must split on ':' into exactly two tokens, host and port. "host:8080"
			// works, while a value without a port or with more colons returns null.
			StringTokenizer st = new StringTokenizer(cache.proxy, ":");
			if (st.CountTokens() == 2)
			{
				string proxyHost = st.NextToken();
				int proxyPort = -1;
				try
				{
					proxyPort = JInteger.ParseInt(st.NextToken());
					// A port of 0 or less is thrown as NumberFormatException so it reaches the
					// same invalid-port log as unparsable text.
					if (proxyPort <= 0)
					{
						throw new NumberFormatException("Proxy port cannot be 0 or less");
					}
					Proxy proxy = new Proxy(Proxy.Type.HTTP, new InetSocketAddress(proxyHost, proxyPort));
					cache.Log(Constants.DebugOption.HTTP, cache.errorPolicy, null, ("Fetching " + cache.proxy + ": proxy forwarding..."));
					return src.OpenConnection(proxy);
				}
				catch (System.IO.IOException)
				{
					cache.Log(Constants.DebugOption.HTTP, cache.errorPolicy, Constants.ErrorPolicy.NORMAL, "Could open connection through proxy " + cache.proxy + ": proxy forwarding...");
				}
				catch (NumberFormatException)
				{
					cache.Log(Constants.DebugOption.HTTP, cache.errorPolicy, Constants.ErrorPolicy.NORMAL, "Could open connection through proxy " + cache.proxy + " - invalid port number");
				}
			}
			return null;
		}
	}
}
