/*
 * Static string helpers: a version check on a system property, literal substring replacement,
 * pulling the content part of an HTML document together with certain tags found before it,
 * escaping for PDF literal strings, quoted text, XML tag names and XML content, compact decimal
 * formatting, character-range expansion and a punctuation test. The public methods are independent
 * of each other. DocumentFragment relies on the private Indexof and Nindexof, which search without
 * regard to case. The only shared state is the per-thread DecimalFormat that FormatDouble falls
 * back to.
 */
using System;
using RallaLix.Java.Lang;
using RallaLix.Java.Text;
using RallaLix.Java.Util;
using baa;

namespace RallaLix.Engine.Util
{
	public class Util
	{
		/// <summary>
		/// DecimalFormat instances are not thread-safe, so each thread gets its own; Locale.ROOT
		/// keeps the separators independent of the default locale.
		/// </summary>
		private static readonly ThreadLocal<DecimalFormat> THREAD_LOCAL_DOUBLE_FORMAT = ThreadLocal.WithInitial(()
			 => new DecimalFormat(bgq.BiT(), new DecimalFormatSymbols(Locale.ROOT))
			);

		public static bool IsVersionOlder14()
		{
			return IsVersionOlder(4);
		}

		public static bool IsVersionOlder15()
		{
			return IsVersionOlder(5);
		}

		/// <summary>
		/// Reports "older" when the property is missing or has no tokens, when the second token is
		/// missing or not a number, or when the first token is 1 and the second is below the
		/// argument; a first token above 1 reports "not older". Example: tokens 1 and 4 with
		/// argument 5 give true.
		/// </summary>
		public static bool IsVersionOlder(int minorVersionNumber)
		{
			String version = JSystem.GetProperty(bgq.BZ());
			if (version == null)
			{
				return true;
			}
			StringTokenizer tok = new StringTokenizer(version, bgq.l());
			if (tok.HasMoreTokens())
			{
				if (JInteger.ParseInt(tok.NextToken()) > 1)
				{
					return false;
				}
			}
			else
			{
				return true;
			}
			try
			{
				if (tok.HasMoreTokens())
				{
					if (JInteger.ParseInt(tok.NextToken()) < minorVersionNumber)
					{
						return true;
					}
					return false;
				}
				else
				{
					return true;
				}
			}
			catch (NumberFormatException)
			{
				return true;
			}
		}

		/// <summary>
		/// Null pattern or key returns the pattern unchanged, and a null value is replaced by
		/// bgq.M().
		/// </summary>
		public static String ReplaceString(String patern, String key, String value)
		{
			if (patern == null)
			{
				return patern;
			}
			if (key == null)
			{
				return patern;
			}
			if (value == null)
			{
				value = bgq.M();
			}
			// replace all instances of "key' in 'patern' with 'value'
			for (int i = JString.IndexOf(patern, key); i != -1; i += JString.Length(value), i = JString
				.IndexOf(patern, key, i))
			{
				patern = JString.Substring(patern, 0, i) + value + JString.Substring(patern, i + JString.Length
					(key));
			}
			return patern;
		}

		/// <summary>
		/// If neither opening tag or its closing '&gt;' is found, the input comes back unchanged; j
		/// marks the content start just past that '&gt;', and k marks the closing marker or the end
		/// of the text.
		/// </summary>
		public static String DocumentFragment(String html)
		{
			if (html == null)
			{
				return null;
			}
			int i = Indexof(html, bgq.hn(), 0);
			if (i < 0)
			{
				i = Indexof(html, bgq.hO(), 0);
			}
			if (i < 0)
			{
				return html;
			}
			int j = JString.IndexOf(html, '>', i);
			if (j < 0)
			{
				return html;
			}
			++j;
			int k = Nindexof(html, bgq.ho(), j);
			if (k < 0)
			{
				k = Nindexof(html, bgq.hP(), j);
			}
			if (k < 0)
			{
				k = JString.Length(html);
			}
			int m = Indexof(html, bgq.hp(), j);
			// A third tag counts only if it starts at or before k, and its closing '>' must also
			// lie before k; the content start then moves past it.
			int q = (m >= 0 && m <= k ? Nindexof(html, bgq.hQ(), m) : -1);
			if (q >= 0)
			{
				q = JString.IndexOf(html, '>', q);
				if (q >= 0 && q < k)
				{
					j = q + 1;
				}
			}
			StringBuilder result = new StringBuilder();
			int p = 0;
			// Only tags that close before the content start are copied, from their opening through
			// the '>' of their closing marker; the first one that reaches j stops the scan.
			while ((p = Indexof(html, bgq.hR(), p)) >= 0 && p < j)
			{
				int end = Nindexof(html, bgq.hq(), p);
				end = (end < 0 ? -1 : JString.IndexOf(html, '>', end));
				if (end < 0 || end >= j)
				{
					break;
				}
				result.Append(html, p, end + 1);
				p = end + 1;
			}
			p = 0;
			while ((p = Indexof(html, bgq.hr(), p)) >= 0 && p < j)
			{
				int end = JString.IndexOf(html, '>', p);
				if (end < 0 || end >= j)
				{
					break;
				}
				result.Append(html, p, end + 1);
				p = end + 1;
			}
			// Result is the copied leading tags followed by html from j up to k.
			return ((result.Append(html, j, k)).ToString());
		}

		/// <summary>
		/// Accepts a prefixed key only when it is followed by end of text, '&gt;', '/' or
		/// whitespace, so a tag whose name merely starts with the key is skipped and the search
		/// resumes past it.
		/// </summary>
		private static int Indexof(String s, String key, int frm)
		{
			int pos = frm;
			while ((pos = Nindexof(s, bgq.hS() + key, pos)) >= 0)
			{
				int p = pos + JString.Length(key) + 1;
				if (p >= JString.Length(s) || JString.CharAt(s, p) == '>' || JString.CharAt(s, p) == 
					'/' || JCharacter.IsWhitespace(JString.CharAt(s, p)))
				{
					return pos;
				}
				pos = p;
			}
			return -1;
		}

		/// <summary>
		/// Case-insensitive scan starting at max(0, frm); gives -1 when the key is longer than the
		/// remaining text.
		/// </summary>
		private static int Nindexof(String s, String key, int frm)
		{
			for (int k = JMath.Max(0, frm); k <= JString.Length(s) - JString.Length(key); k++)
			{
				if (JString.RegionMatches(s, true, k, key, 0, JString.Length(key)))
				{
					return k;
				}
			}
			return -1;
		}

		public static String EscapePdfString(String text)
		{
			StringBuilder sb = new StringBuilder();
			int len = JString.Length(text);
			for (int k = 0; k < len; ++k)
			{
				char c = JString.CharAt(text, k);
				switch (c)
				{
					case '\t':
					{
						sb.Append(bgq.hs());
						break;
					}

					case '\b':
					{
						sb.Append(bgq.hT());
						break;
					}

					case '\f':
					{
						sb.Append(bgq.ht());
						break;
					}

					case '\n':
					{
						sb.Append(bgq.hU());
						break;
					}

					case '\r':
					{
						sb.Append(bgq.hu());
						break;
					}

					// Unescaped parentheses and backslashes would end or alter a PDF literal
					// string, so each gets a backslash prefix.
					case '(':
					case ')':
					case '\\':
					{
						sb.Append('\\');
						sb.Append(c);
						break;
					}

					default:
					{
						sb.Append(c);
						break;
					}
				}
			}
			return ((sb).ToString());
		}

		public static String FormatDouble(double val)
		{
			// Out-of-range values, NaN and infinities skip the fast path and use the
			// DecimalFormat.
			if (val > -10000000 && val < 10000000)
			{
				double scaled = val * 100000.0;
				double scaledRint = JMath.Rint(scaled);
				//If the double has more then 5 decimal points, use the slow (and exact) algorithm
				if (JMath.Abs(scaled - scaledRint) < 0.499)
				{
					long l = JavaCast.ToLong(scaledRint);
					// Zero after rounding, including -0.0 (1/val is negative infinity) and tiny
					// negatives, picks one of two constants by sign.
					if (l == 0)
					{
						// Check for negative zero
						if (val < 0 || (val == 0 && 1 / val < 0))
						{
							return bgq.hV();
						}
						else
						{
							return bgq.FB();
						}
					}
					StringBuilder buf = new StringBuilder(16);
					if (l < 0)
					{
						buf.Append('-');
						l = -l;
					}
					long intPart = l / 100000;
					int decPart = (int)(l % 100000);
					buf.Append(intPart);
					if (decPart != 0)
					{
						int dec = 5;
						// Trailing zeros are stripped and leading zeros padded back: 0.00012 gives
						// decPart 12 with dec 5, so three zeros are added, giving "0.00012"; 2.5
						// gives 50000, reduced to "5".
						while (decPart % 10 == 0)
						{
							decPart /= 10;
							dec--;
						}
						buf.Append('.');
						String decStr = JInteger.ToString(decPart);
						for (int j = JString.Length(decStr); j < dec; ++j)
						{
							buf.Append('0');
						}
						buf.Append(decStr);
					}
					return ((buf).ToString());
				}
			}
			return THREAD_LOCAL_DOUBLE_FORMAT.Get().Format(val);
		}

		public static String Escape(String data)
		{
			if (data == null || JString.Length(data) == 0)
			{
				return bgq.M();
			}
			else
			{
				StringBuilder buf = new StringBuilder();
				for (int i = 0; i < JString.Length(data); ++i)
				{
					char c = JString.CharAt(data, i);
					if (c == '"')
					{
						buf.Append('\\').Append(c);
					}
					else
					{
						// Only 0x20–0x7F and newline pass through; other chars, including tab, are
						// written as their signed 16-bit code between two markers, so chars above
						// 0x7FFF come out negative.
						if (c > 0x1f && c < 0x80 || c == '\n')
						{
							buf.Append(c);
						}
						else
						{
							buf.Append(bgq.eS() + ((short)c).ToString() + bgq.cP());
						}
					}
				}
				return ((buf).ToString());
			}
		}

		/// <summary>Escapes an XML tag name.</summary>
		/// <param name="text">the text to escape</param>
		/// <returns>the escaped text</returns>
		public static String EscapeXmlTagName(String text)
		{
			if (text == null)
			{
				return text;
			}
			StringBuilder buf = new StringBuilder();
			for (int i = 0; i < JString.Length(text); ++i)
			{
				char c = JString.CharAt(text, i);
				// A non-letter first char gets an extra leading '_' and is still kept or replaced
				// itself. Chars outside '0'..'~' become '_', so "1a-b" gives "_1a_b".
				if (i == 0 && !JCharacter.IsLetter(c))
				{
					buf.Append('_');
				}
				if (c < 48 || c > 126)
				{
					buf.Append('_');
				}
				else
				{
					buf.Append(c);
				}
			}
			return ((buf).ToString());
		}

		/// <summary>Prepares a string for inclusion in an XML document.</summary>
		/// <remarks>
		/// Prepares a string for inclusion in an XML document.
		/// Escapes &lt;, &gt; and &amp;
		/// </remarks>
		/// <param name="string_">the text to escape</param>
		/// <returns>the same text is inclusion in an XML document</returns>
		public static String PrepareForXML(String string_)
		{
			if (string_ == null)
			{
				return bgq.M();
			}
			char[] chars = JString.ToCharArray(string_);
			StringBuilder @out = new StringBuilder();
			foreach (char c in chars)
			{
				if (c == '&')
				{
					@out.Append(bgq.hv());
				}
				else
				{
					if (c == '<')
					{
						@out.Append(bgq.hW());
					}
					else
					{
						if (c == '>')
						{
							@out.Append(bgq.hw());
						}
						else
						{
							// Each char above 127 becomes a numeric reference built from a prefix,
							// a formatted code and a closing ';'.
							if (c > 127)
							{
								@out.Append(bgq.hX()).Append(JString.Format(bgq.hx(), new object[] { (int)c })).Append(';');
							}
							else
							{
								@out.Append(c);
							}
						}
					}
				}
			}
			return ((@out).ToString());
		}

		public static String ExpandCharRange(String formFontCharRange)
		{
			// Strings shorter than 3 chars are returned as is.
			if (JString.Length(formFontCharRange) < 3)
			{
				return formFontCharRange;
			}
			StringBuilder charSequence = new StringBuilder();
			char[] cha = JString.ToCharArray(formFontCharRange);
			char cOld = cha[0];
			charSequence.Append(cha[0]);
			for (int i = 1; i < cha.Length; i++)
			{
				// A '-' between two chars is filled in: "a-d" gives "abcd". A descending or equal
				// end such as "d-a" keeps "-a" literally, and a trailing '-' is copied as is.
				if (cha[i] == '-' && i < cha.Length - 1)
				{
					i++;
					char cFinal = cha[i];
					if (cFinal < cOld + 1)
					{
						charSequence.Append('-');
						charSequence.Append(cFinal);
						cOld = cFinal;
						continue;
					}
					for (int k = cOld + 1; k < cFinal; k++)
					{
						charSequence.Append((char)k);
					}
				}
				cOld = cha[i];
				charSequence.Append(cha[i]);
			}
			return ((charSequence).ToString());
		}

		public static bool IsPunctuation(char ch)
		{
			// ASCII punctuation, excluding parentheses, brackets, braces, '-' and backquote.
			if (ch == '!' || ch == '"' || ch == '#' || ch == '$' || ch == '%' || ch == '&' || ch ==
				 '\'' || ch == '*' || ch == '+' || ch == ',' || ch == '.' || ch == '/' || ch == ':' || 
				ch == ';' || ch == '<' || ch == '=' || ch == '>' || ch == '?' || ch == '@' || ch == 
				'\\' || ch == '^' || ch == '_' || ch == '|' || ch == '~')
			{
				return true;
			}
			return false;
		}
	}
}
