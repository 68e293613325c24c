/*
 * Turns an href into the string used for a link, given the document's base URL, and turns a
 * base-URI string into a URL. Resolve trims the href and returns it unchanged in its early cases.
 * It resolves text that does not match absoluteUriPattern against the base, reduces links that
 * point back at the base document to their '#' fragment, and keeps the original relative text when
 * the base protocol is not one of the two that IsRemoteProtocol accepts.
 */
using RallaLix.Java.Net;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Regex;

namespace RallaLix.Engine.Html.Doc.Util
{
	public sealed class LinkTarget
	{
		private static readonly Pattern absoluteUriPattern = Pattern.Compile(baa.bgq.auf(), 32);

		private LinkTarget()
		{
		}

		public static string Resolve(URL base_, string href)
		{
			if (href == null)
			{
				return null;
			}
			string text = JString.Trim(href);
			if (!IsResolvableBase(base_) || JString.Length(text) == 0 || JString.StartsWith(text, baa.bgq.ev()))
			{
				return text;
			}
			// flag marks text that must be resolved against the base; it is checked again at the
			// end.
			bool flag = !absoluteUriPattern.Matcher(text).Matches();
			string text2 = text;
			if (flag)
			{
				try
				{
					string text3 = JString.Replace(text, baa.bgq.ba(), baa.bgq.aud());
					URL uRL = ((!JString.StartsWith(text3, baa.bgq.nV())) ? new URL(base_, text3) : new URL(StripQueryAndFragment(base_.ToExternalForm()) + text3));
					string text4 = uRL.GetFile();
					if (JString.StartsWith(text4, baa.bgq.auE()))
					{
						// Drops the first three characters for as long as the file part keeps that
						// prefix, then rebuilds the URL from protocol, host, port, the trimmed
						// path and any ref.
						while (JString.StartsWith(text4, baa.bgq.auE()))
						{
							text4 = JString.Substring(text4, 3);
						}
						uRL = new URL(uRL.GetProtocol(), uRL.GetHost(), uRL.GetPort(), (uRL.GetRef() == null) ? text4 : (text4 + baa.bgq.ev() + uRL.GetRef()));
					}
					text2 = uRL.ToExternalForm();
				}
				catch (MalformedURLException)
				{
					// An unparseable result falls back to the trimmed href.
					return text;
				}
			}
			// Example: if the base without its fragment is P and the result is P#sec, compared
			// ignoring case, only #sec is returned; the num > 0 test leaves a leading '#' alone.
			int num = JString.IndexOf(text2, '#');
			if (num > 0 && JString.EqualsIgnoreCase(JString.Substring(text2, 0, num), StripFragment(base_.ToExternalForm())))
			{
				return JString.Substring(text2, num);
			}
			if (flag && !IsRemoteProtocol(base_))
			{
				return text;
			}
			return text2;
		}

		public static URL ToUrl(string baseUri, URL fallback)
		{
			if (baseUri == null || JString.Length(JString.Trim(baseUri)) == 0)
			{
				return fallback;
			}
			try
			{
				return new URL(JString.Trim(baseUri));
			}
			catch (MalformedURLException)
			{
				// A string that is not a URL is tried as a file path; if that conversion also
				// fails, fallback is returned.
				try
				{
					return new File(JString.Trim(baseUri)).ToURI().ToURL();
				}
				catch (MalformedURLException)
				{
					return fallback;
				}
				catch (IllegalArgumentException)
				{
					return fallback;
				}
			}
		}

		private static bool IsResolvableBase(URL url)
		{
			return url != null && (!JString.EqualsIgnoreCase(baa.bgq.Rh(), url.GetProtocol()) || JString.StartsWith(url.GetPath(), baa.bgq.KV()));
		}

		private static bool IsRemoteProtocol(URL url)
		{
			if (!JString.EqualsIgnoreCase(baa.bgq.aue(), url.GetProtocol()))
			{
				return JString.EqualsIgnoreCase(baa.bgq.auF(), url.GetProtocol());
			}
			return true;
		}

		private static string StripFragment(string value)
		{
			int num = JString.IndexOf(value, '#');
			if (num >= 0)
			{
				return JString.Substring(value, 0, num);
			}
			return value;
		}

		private static string StripQueryAndFragment(string value)
		{
			string text = StripFragment(value);
			int num = JString.IndexOf(text, '?');
			if (num >= 0)
			{
				return JString.Substring(text, 0, num);
			}
			return text;
		}
	}
}
