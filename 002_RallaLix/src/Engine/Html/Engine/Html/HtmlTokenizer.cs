/*
 * Turns an HTML string into tokens for a caller that calls NextToken repeatedly until it gets an
 * EOF token. The input is first normalized so that each CR or CRLF becomes a single LF, and a
 * single cursor, pos, then moves forward through it. Each call returns raw text after SetRawText,
 * a tag, comment or doctype token when '<' begins one, or a run of characters with entities
 * decoded. Start tags for svg, configured custom names, script and style may take their whole
 * content at once, store it raw on the token and leave pos after the matching end tag.
 */
using System;
using RallaLix.Engine.Html.Engine.Pd4ml;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Html
{
	public class HtmlTokenizer
	{
		// ---------- fields ----------
		private readonly string input;
		/// <summary>
		/// Index of the next unread character; it moves back only when a '&lt;' turns out not to
		/// begin a tag.
		/// </summary>
		private int pos;
		private readonly int len;

		// raw-text mode (script/style/textarea)
		private string rawTagName;
		/// <summary>
		/// While rawTagName is set, the next NextToken call returns everything up to the matching
		/// end tag as one character token; rawIsEscapable decides whether entities in it are
		/// decoded.
		/// </summary>
		private bool rawIsEscapable;

		public HtmlTokenizer(string input) : this(input, null)
		{
		}

		public HtmlTokenizer(string input, Set<string> customTagNames)
		{
			// Null input becomes an empty string, so the first NextToken call returns EOF.
			this.input = input == null ? "" : Preprocess(input);
			this.len = JString.Length(this.input);
			this.customTagNames = customTagNames;
		}

		private static string Preprocess(string @in)
		{
			// Input with no CR is returned unchanged, with no copy made.
			if (JString.IndexOf(@in, '\r') < 0)
			{
				return @in;
			}
			StringBuilder sb = new StringBuilder(JString.Length(@in));
			for (int i = 0; i < JString.Length(@in); i++)
			{
				char c = JString.CharAt(@in, i);
				if (c == '\r')
				{
					// A CR followed by LF is dropped so that the LF alone remains, and a lone CR
					// becomes LF; for example, "a\r\nb\rc" becomes "a\nb\nc".
					if (i + 1 >= JString.Length(@in) || JString.CharAt(@in, i + 1) != '\n')
					{
						sb.Append('\n');
					}
				}
				else
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}

		// ---------- raw-text handoff ----------
		public virtual void SetRawText(string tag, bool escapable)
		{
			// Raw mode lasts for a single NextToken call, because NextRawText clears rawTagName
			// whatever it finds.
			this.rawTagName = tag;
			this.rawIsEscapable = escapable;
		}

		// ---------- public API ----------
		public virtual bool IsEof()
		{
			return pos >= len;
		}

		private readonly Set<string> customTagNames;

		// ---------- main dispatch ----------
		public virtual Token NextToken()
		{
			if (rawTagName != null)
			{
				return NextRawText();
			}
			if (pos >= len)
			{
				return new Token(Token.Type.EOF);
			}
			if (pos < len && JString.CharAt(input, pos) == '<')
			{
				Token t = TryParseTag();
				if (t != null)
				{
					return t;
				}
			}
			// A '<' that does not begin a recognized construct is read as character text.
			return NextCharacters();
		}

		private Token NextCharacters()
		{
			int start = pos;
			while (pos < len)
			{
				// The run stops only at a '<' that can begin a tag, so "a < b" stays one run.
				if (JString.CharAt(input, pos) == '<' && IsTagStart(pos))
				{
					break;
				}
				pos++;
			}
			// An empty run means pos sits on a '<' that TryParseTag rejected, such as "<%" with no
			// closing "%>"; one character is taken so the cursor always advances.
			if (pos == start)
			{
				pos++;
			}
			// Entities are decoded with the second argument false; attribute values pass true
			// instead.
			return Token.Characters(Entities.Decode(JString.Substring(input, start, pos), false));
		}

		private bool IsTagStart(int i)
		{
			if (i + 1 >= len)
			{
				return false;
			}
			char n = JString.CharAt(input, i + 1);
			return JCharacter.IsLetter(n) || n == '/' || n == '!' || n == '?' || n == '%';
		}

		private Token NextRawText()
		{
			string endMark = "</" + rawTagName;
			// The end tag is matched case-insensitively and only when whitespace, '>', '/' or the
			// end of input follows it; without one, the rest of the input is the content.
			int idx = IndexOfIgnoreCase(input, endMark, pos);
			int end;
			if (idx < 0)
			{
				end = len;
			}
			else
			{
				end = idx;
			}
			string content = JString.Substring(input, pos, end);
			pos = end;
			rawTagName = null;
			// Empty content produces no token, and the call goes on to read the end tag itself.
			if (JString.Length(content) == 0)
			{
				return NextToken();
			}
			return Token.Characters(rawIsEscapable ? Entities.Decode(content, false) : content);
		}

		private static int IndexOfIgnoreCase(string hay, string needle, int from)
		{
			int hlen = JString.Length(hay);
			int nlen = JString.Length(needle);
			// Brute-force scan that returns the first case-insensitive match at or after from
			// whose next character is whitespace, '>', '/' or the end of input, and -1 otherwise;
			// searching "</style" in "</styles></style>" skips index 0 and returns 9.
			for (int i = from; i <= hlen - nlen; i++)
			{
				int j = 0;
				for (; j < nlen; j++)
				{
					char h = JString.CharAt(hay, i + j);
					char n = JString.CharAt(needle, j);
					if (JCharacter.ToLowerCase(h) != JCharacter.ToLowerCase(n))
					{
						break;
					}
				}
				if (j == nlen)
				{
					int after = i + nlen;
					// must be followed by whitespace or '>' or '/'
					if (after >= hlen)
					{
						return i;
					}
					char c = JString.CharAt(hay, after);
					if (IsSpace(c) || c == '>' || c == '/')
					{
						return i;
					}
				}
			}
			return -1;
		}

		// ---------- tags ----------
		private Token TryParseTag()
		{
			int start = pos;
			pos++; // consume '<'
			if (pos >= len)
			{
				// A lone '<' at the end of input is not a tag; pos is restored so that
				// NextCharacters takes it as text.
				pos = start;
				return null;
			}
			char c = JString.CharAt(input, pos);
			if (c == '!')
			{
				return ParseBang();
			}
			if (c == '/')
			{
				pos++;
				if (pos < len && JCharacter.IsLetter(JString.CharAt(input, pos)))
				{
					return ParseTag(true);
				}
				// "</>" becomes an empty comment, while other forms such as "</1>" become a
				// comment holding the text up to '>', here "1".
				if (pos < len && JString.CharAt(input, pos) == '>')
				{
					pos++;
					return Token.Comment("");
				}
				return HandleProcessingInstruction();
			}
			if (c == '?')
			{
				// Text from the '?' up to the next '>' becomes a comment token.
				return HandleProcessingInstruction();
			}
			if (c == '%')
			{
				return HandleJspTag(start);
			}
			if (JCharacter.IsLetter(c))
			{
				Token t = ParseTag(false);
				// Checks run in order (svg, custom names, script with a stylesheet rel, then plain
				// script or style), so at most one capture applies; names are compared after
				// canonicalization.
				if ("svg".Equals(t.name))
				{
					CaptureSvgContent(t, start);
				}
				else if (customTagNames != null && customTagNames.Contains(t.name))
				{
					CaptureCustomTagContent(t, start);
				}
				else if ("script".Equals(t.name) && IsStylesheetLink(t))
				{
					HandleStylesheetLink(t);
				}
				else if ("script".Equals(t.name) || "style".Equals(t.name))
				{
					HandleRawTextContent(t);
				}
				return t;
			}
			// A digit, space or other character after '<' does not begin a tag, so pos is
			// restored.
			pos = start;
			return null;
		}

		private void CaptureSvgContent(Token t, int contentStart)
		{
			// A self-closing svg keeps only its own start tag as svgRaw.
			if (t.selfClosing)
			{
				t.svgRaw = JString.Substring(input, contentStart, pos);
				return;
			}
			int depth = 1;
			int i = pos;
			string endNeedle = "</svg";
			string startNeedle = "<svg";
			// Depth counts nested svg elements: a start tag found before the next end tag raises
			// it unless that tag ends in "/>", and an end tag lowers it; for
			// "<svg><svg></svg></svg>" depth goes 1, 2, 1, 0 and svgRaw spans the whole string.
			while (depth > 0)
			{
				int end = IndexOfIgnoreCase(input, endNeedle, i);
				if (end < 0)
				{
					// An unclosed svg takes the rest of the input, and tokenizing ends.
					t.svgRaw = JString.Substring(input, contentStart, len);
					pos = len;
					return;
				}
				int next = IndexOfIgnoreCase(input, startNeedle, i);
				if (next >= 0 && next < end)
				{
					int gtNext = FindTagEnd(next);
					// gtNext points just past '>', so gtNext - 2 is the character before it; for
					// "<svg/>" that is '/'.
					bool selfClose = gtNext >= 2 && JString.CharAt(input, gtNext - 2) == '/';
					i = gtNext;
					if (!selfClose)
					{
						depth++;
					}
				}
				else
				{
					int gt = JString.IndexOf(input, '>', end);
					i = gt < 0 ? len : gt + 1;
					depth--;
				}
			}
			pos = i;
			// svgRaw includes the outer start and end tags, so the caller sees no separate END_TAG
			// token for this svg.
			t.svgRaw = JString.Substring(input, contentStart, i);
		}

		/// Returns true if the first rel attribute of the start-tag token starts with "stylesheet (either quote), case-insensitive
		private bool IsStylesheetLink(Token t)
		{
			for (int ai = 0; ai < t.AttributeCount(); ai++)
			{
				if (JString.EqualsIgnoreCase("rel", t.AttributeName(ai)))
				{
					string rv = JString.ToLowerCase(JString.Trim(t.AttributeValue(ai)), Locale.ENGLISH);
					// Only the first rel attribute is examined, and the decoded, trimmed value
					// must itself begin with a quote character.
					return JString.StartsWith(rv, "\"stylesheet") || JString.StartsWith(rv, "'stylesheet");
				}
			}
			return false;
		}

		/// Captures the raw content up to the closing tag into customTagRaw and moves past that closing tag.
		private void HandleStylesheetLink(Token t)
		{
			if (t.selfClosing)
			{
				return;
			}
			// The end tag is consumed through its '>', so no END_TAG token for this script
			// follows.
			int end = IndexOfIgnoreCase(input, "</script", pos);
			if (end < 0)
			{
				t.customTagRaw = JString.Substring(input, pos, len);
				pos = len;
				return;
			}
			t.customTagRaw = JString.Substring(input, pos, end);
			int gt = JString.IndexOf(input, '>', end);
			pos = gt < 0 ? len : gt + 1;
		}

		/// Captures the raw content of a script or style element into customTagRaw, unless a start tag
		/// of the same name comes before its end tag.
		private void HandleRawTextContent(Token t)
		{
			if (t.selfClosing)
			{
				return;
			}
			int end = IndexOfIgnoreCase(input, "</" + t.name, pos);
			if (end < 0)
			{
				// With no end tag, nothing is captured, customTagRaw stays null and pos remains
				// just after the start tag.
				return;
			}
			int nested = IndexOfIgnoreCase(input, "<" + t.name, pos);
			if (nested >= 0 && nested < end)
			{
				return;
			}
			// A missing '>' after the end tag moves pos to the end of input.
			int gt = JString.IndexOf(input, '>', end);
			t.customTagRaw = JString.Substring(input, pos, end);
			pos = gt < 0 ? len : gt + 1;
		}

		// find the position after the '>' that terminates the tag at 'start' (best effort, returns len if none)
		private int FindTagEnd(int start)
		{
			// Quoted runs are skipped so that a '>' inside an attribute value does not end the
			// tag; an unclosed quote runs to the end and yields len.
			for (int i = start + 1; i < len; i++)
			{
				char ch = JString.CharAt(input, i);
				if (ch == '"' || ch == '\'')
				{
					char q = ch;
					i++;
					while (i < len && JString.CharAt(input, i) != q)
					{
						i++;
					}
				}
				else if (ch == '>')
				{
					return i + 1;
				}
			}
			return len;
		}

		/// Custom-tag content capture: stores the whole raw source of the custom element, nested
		/// elements of the same name included, in customTagRaw of its start-tag token.
		private void CaptureCustomTagContent(Token t, int contentStart)
		{
			if (t.selfClosing)
			{
				t.customTagRaw = JString.Substring(input, contentStart, pos);
				return;
			}
			// Uses the same depth counting as CaptureSvgContent, with needles built from the
			// token's name; the raw text covers the start tag through the outer end tag.
			int depth = 1;
			int i = pos;
			string endNeedle = "</" + t.name;
			string startNeedle = "<" + t.name;
			while (depth > 0)
			{
				int end = IndexOfIgnoreCase(input, endNeedle, i);
				if (end < 0)
				{
					t.customTagRaw = JString.Substring(input, contentStart, len);
					pos = len;
					return;
				}
				int next = IndexOfIgnoreCase(input, startNeedle, i);
				if (next >= 0 && next < end)
				{
					int gtNext = FindTagEnd(next);
					bool selfClose = gtNext >= 2 && JString.CharAt(input, gtNext - 2) == '/';
					i = gtNext;
					if (!selfClose)
					{
						depth++;
					}
				}
				else
				{
					int gt = JString.IndexOf(input, '>', end);
					i = gt < 0 ? len : gt + 1;
					depth--;
				}
			}
			pos = i;
			t.customTagRaw = JString.Substring(input, contentStart, i);
		}

		private Token ParseBang()
		{
			// A comment ends at the first "-->", then at "--!>" if there is none, and otherwise at
			// the end of input; the delimiters are excluded from its text.
			if (JString.StartsWith(input, "!--", pos))
			{
				pos += 3;
				int e = JString.IndexOf(input, "-->", pos);
				if (e < 0)
				{
					e = JString.IndexOf(input, "--!>", pos);
					if (e < 0)
					{
						string s1 = JString.Substring(input, pos);
						pos = len;
						return Token.Comment(s1);
					}
					string s2 = JString.Substring(input, pos, e);
					pos = e + 4;
					return Token.Comment(s2);
				}
				string s3 = JString.Substring(input, pos, e);
				pos = e + 3;
				return Token.Comment(s3);
			}
			else if (RegionMatches(pos, "!DOCTYPE"))
			{
				pos += 8;
				return ParseDoctype();
			}
			else
			{
				// Any other "<!" form becomes a comment holding the text from '!' up to the next
				// '>'.
				return HandleProcessingInstruction();
			}
		}

		private bool RegionMatches(int off, string what)
		{
			// The comparison sets the ignore-case flag, so DOCTYPE, PUBLIC and SYSTEM match in any
			// letter case.
			return JString.RegionMatches(input, true, off, what, 0, JString.Length(what));
		}

		private Token HandleJspTag(int start)
		{
			// The text starts right after "<%", so a JSP comment keeps its leading "--"; when the
			// closing mark is missing, null is returned and the '<' is read as text.
			bool isComment = JString.StartsWith(input, "<%--", start);
			int e = JString.IndexOf(input, isComment ? "--%>" : "%>", start + (isComment ? 4 : 2));
			if (e < 0)
			{
				pos = start;
				return null;
			}
			int eEnd = e + (isComment ? 4 : 2);
			string s = JString.Substring(input, start + 2, e);
			pos = eEnd;
			return Token.Comment(s);
		}

		private Token HandleProcessingInstruction()
		{
			// Everything up to the next '>' becomes comment text, with no handling of quotes; an
			// unterminated run takes the rest of the input.
			int e = JString.IndexOf(input, '>', pos);
			string s;
			if (e < 0)
			{
				s = JString.Substring(input, pos);
				pos = len;
			}
			else
			{
				s = JString.Substring(input, pos, e);
				pos = e + 1;
			}
			return Token.Comment(s);
		}

		private Token ParseDoctype()
		{
			Token t = new Token(Token.Type.DOCTYPE);
			SkipWs();
			// name (up to whitespace or '>')
			int ns = pos;
			while (pos < len && !IsSpace(JString.CharAt(input, pos)) && JString.CharAt(input, pos) != '>')
			{
				pos++;
			}
			// The name is lower-cased; PUBLIC is followed by a public id and an optional system
			// id, and SYSTEM by a system id alone.
			t.name = JString.ToLowerCase(JString.Substring(input, ns, pos), Locale.ENGLISH);
			SkipWs();
			if (RegionMatches(pos, "PUBLIC"))
			{
				pos += 6;
				t.publicId = ParseDoctypeId();
				t.systemId = ParseDoctypeId();
			}
			else if (RegionMatches(pos, "SYSTEM"))
			{
				pos += 6;
				t.systemId = ParseDoctypeId();
			}
			// Anything left before '>' is skipped.
			while (pos < len && JString.CharAt(input, pos) != '>')
			{
				pos++;
			}
			if (pos < len)
			{
				pos++;
			}
			// forceQuirks heuristic (approximate)
			if (JString.Length(t.name) == 0 || !"html".Equals(t.name))
			{
				t.forceQuirks = true;
			}
			return t;
		}

		private string ParseDoctypeId()
		{
			SkipWs();
			if (pos >= len)
			{
				return null;
			}
			char q = JString.CharAt(input, pos);
			if (q != '"' && q != '\'')
			{
				// An id that is not quoted is returned as null, and the cursor stays on it.
				return null;
			}
			pos++;
			int st = pos;
			while (pos < len && JString.CharAt(input, pos) != q)
			{
				pos++;
			}
			// An unclosed quote takes the rest of the input as the id.
			string id = JString.Substring(input, st, Math.Min(pos, len));
			if (pos < len)
			{
				pos++;
			}
			return id;
		}

		private Token ParseTag(bool end)
		{
			int ns = pos;
			while (pos < len && IsTagNameChar(JString.CharAt(input, pos)))
			{
				pos++;
			}
			// The name is lower-cased and then passed through CanonicalTagName, so tokens carry
			// that form.
			string raw = JString.ToLowerCase(JString.Substring(input, ns, pos), Locale.ENGLISH);
			string name = Pd4mlTags.CanonicalTagName(raw);
			Token t = end ? Token.EndTag(name) : Token.StartTag(name);
			// attributes
			while (pos < len)
			{
				SkipWs();
				if (pos >= len)
				{
					break;
				}
				char c = JString.CharAt(input, pos);
				if (c == '>')
				{
					pos++;
					break;
				}
				if (c == '/')
				{
					// A '/' that is not directly followed by '>' is skipped, so "<br/>" is
					// self-closing but "<br / >" is not.
					pos++;
					if (pos < len && JString.CharAt(input, pos) == '>')
					{
						t.selfClosing = true;
						pos++;
						break;
					}
					continue;
				}
				ParseAttr(t);
			}
			return t;
		}

		private static bool IsTagNameChar(char c)
		{
			return JCharacter.IsLetterOrDigit(c) || c == '-' || c == '_' || c == ':' || c == '.';
		}

		private void ParseAttr(Token t)
		{
			int ns = pos;
			while (pos < len)
			{
				char c = JString.CharAt(input, pos);
				if (IsSpace(c) || c == '=' || c == '>' || c == '/')
				{
					break;
				}
				pos++;
			}
			// Reached when an attribute would begin with '=', as in "<a =x>"; after the skip, x is
			// read as an attribute with an empty value.
			if (pos == ns)
			{
				pos++; // avoid infinite loop
				return;
			}
			// Names are lower-cased, and a repeated name is appended again rather than replaced.
			string name = JString.ToLowerCase(JString.Substring(input, ns, pos), Locale.ENGLISH);
			SkipWs();
			string value = "";
			if (pos < len && JString.CharAt(input, pos) == '=')
			{
				pos++;
				SkipWs();
				if (pos < len)
				{
					char q = JString.CharAt(input, pos);
					if (q == '"' || q == '\'')
					{
						pos++;
						int vs = pos;
						while (pos < len && JString.CharAt(input, pos) != q)
						{
							pos++;
						}
						value = JString.Substring(input, vs, Math.Min(pos, len));
						if (pos < len)
						{
							pos++;
						}
					}
					else
					{
						// An unquoted value ends only at whitespace or '>', so "<a href=x/>" gives
						// the value "x/" and the tag is not self-closing.
						int vs = pos;
						while (pos < len && !IsSpace(JString.CharAt(input, pos)) && JString.CharAt(input, pos) != '>')
						{
							pos++;
						}
						value = JString.Substring(input, vs, pos);
					}
				}
				// Only values that follow '=' are entity-decoded; an attribute without '=' gets an
				// empty string.
				value = Entities.Decode(value, true);
			}
			t.AddAttribute(name, value);
		}

		private void SkipWs()
		{
			while (pos < len && IsSpace(JString.CharAt(input, pos)))
			{
				pos++;
			}
		}

		public static bool IsSpace(char c)
		{
			return c == ' ' || c == '\t' || c == '\n' || c == '\f' || c == '\r';
		}
	}
}
