/*
 * Rewrites SVG text before parsing. Named entities become numeric references, and unquoted
 * attribute values are wrapped in double quotes. Normalize runs NumericEntities first, then uses
 * MarkQuotedValues to skip any pattern match that starts inside a value that is already quoted.
 * Both methods return their input unchanged when there is nothing to rewrite.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Util.Regex;

namespace RallaLix.Engine.Html.Engine.Paint
{
	public sealed class SvgSource
	{
		private static readonly Pattern entityPattern = Pattern.Compile(baa.bgq.aKv());

		private static readonly Pattern unquotedAttributePattern = Pattern.Compile(baa.bgq.aKW());

		private SvgSource()
		{
		}

		public static string Normalize(string svg)
		{
			svg = NumericEntities(svg);
			// A null string, or one with no '=', has no attribute to quote.
			if (svg == null || JString.IndexOf(svg, '=') < 0)
			{
				return svg;
			}
			Matcher matcher = unquotedAttributePattern.Matcher(svg);
			if (!matcher.Find())
			{
				return svg;
			}
			bool[] quoted = MarkQuotedValues(svg);
			StringBuilder stringBuilder = new StringBuilder(JString.Length(svg) + 16);
			int last = 0;
			// The earlier Find only checked that a match exists, so Reset starts the scan again
			// from the beginning.
			matcher.Reset();
			while (matcher.Find())
			{
				// A match that starts inside quotes is left as it is, for example the inner x=1 in
				// a="x=1".
				if (!quoted[matcher.Start()])
				{
					stringBuilder.Append(svg, last, matcher.Start());
					stringBuilder.Append(matcher.Group(1)).Append('=').Append('"')
						.Append(matcher.Group(2))
						.Append('"');
					last = matcher.End();
				}
			}
			stringBuilder.Append(svg, last, JString.Length(svg));
			return stringBuilder.ToString();
		}

		public static string NumericEntities(string svg)
		{
			if (svg == null || JString.IndexOf(svg, '&') < 0)
			{
				return svg;
			}
			Matcher matcher = entityPattern.Matcher(svg);
			StringBuilder stringBuilder = null;
			int last = 0;
			while (matcher.Find())
			{
				string name = matcher.Group(1);
				// These five names are kept as written and never converted.
				if (JString.Equals(name, baa.bgq.eT()) || JString.Equals(name, baa.bgq.es()) || JString.Equals(name, baa.bgq.et()) || JString.Equals(name, baa.bgq.eU()) || JString.Equals(name, baa.bgq.eu()))
				{
					continue;
				}
				// An unknown name gives null and stays in the text, because last is not moved past
				// it.
				string replacement = RallaLix.Engine.Html.Engine.Html.Entities.Lookup(name);
				if (replacement != null)
				{
					if (stringBuilder == null)
					{
						stringBuilder = new StringBuilder(JString.Length(svg));
					}
					stringBuilder.Append(svg, last, matcher.Start());
					int i = 0;
					while (i < JString.Length(replacement))
					{
						// The loop steps by code point, not by char, so a surrogate pair becomes
						// one reference: its decimal value between baa.bgq.eS() and ';'.
						int codePoint = JString.CodePointAt(replacement, i);
						stringBuilder.Append(baa.bgq.eS()).Append(codePoint).Append(';');
						i += JCharacter.CharCount(codePoint);
					}
					last = matcher.End();
				}
			}
			// If nothing was replaced, no builder was created, so the original string is returned.
			if (stringBuilder == null)
			{
				return svg;
			}
			return stringBuilder.Append(svg, last, JString.Length(svg)).ToString();
		}

		private static bool[] MarkQuotedValues(string text)
		{
			int length = JString.Length(text);
			bool[] inQuotes = new bool[length];
			int pos = 0;
			while (pos < length)
			{
				if (JString.CharAt(text, pos) == '=' && pos + 1 < length && (JString.CharAt(text, pos + 1) == '"' || JString.CharAt(text, pos + 1) == '\''))
				{
					char quote = JString.CharAt(text, pos + 1);
					int close = JString.IndexOf(text, quote, pos + 2);
					// A quote with no closing quote marks everything up to the end of the text as
					// quoted.
					int end = ((close < 0) ? length : close);
					for (int i = pos + 2; i < end; i++)
					{
						inQuotes[i] = true;
					}
					pos = ((close < 0) ? length : (close + 1));
				}
				else
				{
					pos++;
				}
			}
			return inQuotes;
		}
	}
}
