/*
 * Turns CSS text into a StyleSheet. The text is tokenized once, then a single cursor walks the
 * token list, and every routine reads from the current position and leaves the cursor just past
 * what it consumed. ParseRules sends each top-level or nested item to the at-rule reader or the
 * style-rule reader, and these fill the sheet's rules, imports, font faces, page rules and feature
 * values. For a declaration, the value tokens are first delimited and stripped of a trailing
 * important marker. They are then copied, with an end token, into a child parser that knows the
 * owning property and builds a CssValue tree. Static entry points cover whole sheets, bare
 * declaration lists and single values.
 */
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using System;

namespace RallaLix.Engine.Html.Engine.Css
{
	using Locale = RallaLix.Java.Util.Locale;

	public class CssParser
	{
		/// <summary>
		/// ParseDeclarationBlock flags a declaration with unitlessQuirk when its lowercased
		/// property is in this set and its value holds a non-zero number without a unit.
		/// </summary>
		public static readonly Set<string> UNITLESS_QUIRK_PROPERTIES = new HashSet<string>(Arrays.AsList(Strings.marginLeft, Strings.marginRight, Strings.marginTop, Strings.marginBottom, Strings.paddingLeft, Strings.paddingRight, Strings.paddingTop, Strings.paddingBottom, Strings.top, Strings.bottom, Strings.width, Strings.height, Strings.minWidth, Strings.minHeight, Strings.maxWidth, Strings.maxHeight, Strings.margin, Strings.left, Strings.padding, Strings.borderLeftWidth, Strings.borderRightWidth, Strings.borderTopWidth, Strings.borderBottomWidth, Strings.borderWidth, Strings.letterSpacing, Strings.wordSpacing, Strings.textIndent, Strings.verticalAlign, Strings.outlineWidth, Strings.lineHeight, Strings.baselineShift, Strings.border_spacing, Strings.columnGap, Strings.right, Strings.columnWidth, Strings.gap, Strings.rowGap, Strings.backgroundPosition, Strings.clip));

		/// <summary>
		/// Shared with SelectorParser, which starts at pos and reports the position where it
		/// stopped.
		/// </summary>
		private readonly List<CssToken> tokens;

		/// <summary>
		/// Cursor into tokens. It may run past the end, where Peek reports EOF.
		/// </summary>
		private int pos;

		/// <summary>
		/// Receives rules, imports, font faces, page rules and feature values. Child value parsers
		/// are given the same instance.
		/// </summary>
		private readonly StyleSheet sheet;

		/// <summary>
		/// The property whose value a child parser is reading, or null for rule-level parsers. It
		/// decides whether colour names become colours and whether bracket tokens are kept.
		/// </summary>
		private readonly string ownerProperty;

		/// <summary>
		/// Peek returns this token past the end of the list and WithEof appends it, so scanning
		/// loops that test for EOF always stop.
		/// </summary>
		private static readonly CssToken EOF_TOKEN = new CssToken(CssToken.Type.EOF, Strings.empty);

		/// <summary>
		/// The sixteen margin-box names accepted as nested at-rules inside a page block. Any other
		/// at-keyword found there is skipped.
		/// </summary>
		private static readonly Set<string> MARGIN_BOXES = new HashSet<string>(Arrays.AsList(Strings.topLeftCorner, Strings.topLeft, Strings.topCenter, Strings.topRight, Strings.topRightCorner, Strings.bottomLeftCorner, Strings.bottomLeft, Strings.bottomCenter, Strings.bottomRight, Strings.bottomRightCorner, Strings.leftTop, Strings.leftMiddle, Strings.leftBottom, Strings.rightTop, Strings.rightMiddle, Strings.rightBottom));

		/// <summary>
		/// Recurses through value lists and reports whether any bare number, meaning one with no
		/// unit, is non-zero. Lengths and percentages never count. For example, "10px 5" gives
		/// true, while "0 0" and "3px" both give false.
		/// </summary>
		public static bool HasNonZeroBareNumber(CssValue v)
		{
			if(v is CssValue.Num)
			{
				return !(((CssValue.Num)v).value == 0.0f);
			}
			if(v is CssValue.ValueList)
			{
				List<CssValue> items = ((CssValue.ValueList)v).items;
				for(int i = 0; i < items.Size(); i++)
				{
					if(HasNonZeroBareNumber(items.Get(i)))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Builds a rule-level parser with no owning property, so colour keywords convert to
		/// colours and brackets are dropped.
		/// </summary>
		private CssParser(List<CssToken> tokens, StyleSheet sheet)
			: this(tokens, sheet, null)
		{
		}

		private CssParser(List<CssToken> tokens, StyleSheet sheet, string ownerPropertyForUnits)
		{
			this.tokens = tokens;
			this.sheet = sheet;
			this.ownerProperty = ownerPropertyForUnits;
		}

		/// <summary>
		/// Creates an empty sheet with the given origin and fills it from the text.
		/// </summary>
		public static StyleSheet Parse(string css, StyleSheet.Origin? origin)
		{
			StyleSheet sheet = new StyleSheet(origin);
			ParseInto(css, sheet);
			return sheet;
		}

		/// <summary>
		/// Null text parses as empty. Rules are read at top level with no media condition, so a
		/// stray closing brace is consumed and ignored.
		/// </summary>
		public static void ParseInto(string css, StyleSheet sheet)
		{
			new CssParser(new CssTokenizer((css != null) ? css : Strings.empty).Tokenize(), sheet).ParseRules(null, false);
		}

		/// <summary>
		/// Reads a bare declaration list such as a style attribute. inBlock is false, so a closing
		/// brace ends the list without being consumed. The new author-origin sheet is not returned.
		/// </summary>
		public static List<Declaration> ParseDeclarations(string text)
		{
			CssParser parser = new CssParser(new CssTokenizer((text != null) ? text : Strings.empty).Tokenize(), new StyleSheet(StyleSheet.Origin.AUTHOR));
			return parser.ParseDeclarationBlock(false);
		}

		/// <summary>
		/// ReadValue also stops at the first top-level semicolon, closing brace or unmatched
		/// closing parenthesis, and any text after that point is ignored.
		/// </summary>
		public static CssValue ParseSingleValue(string text)
		{
			return new CssParser(new CssTokenizer((text != null) ? text : Strings.empty).Tokenize(), new StyleSheet(StyleSheet.Origin.AUTHOR)).ReadValue(CssToken.Type.EOF);
		}

		/// <summary>
		/// A position out of range yields the shared EOF token instead of failing, so Advance needs
		/// no bounds check.
		/// </summary>
		private CssToken Peek()
		{
			if(this.pos >= this.tokens.Size())
			{
				return EOF_TOKEN;
			}
			return this.tokens.Get(this.pos);
		}

		private void Advance()
		{
			this.pos++;
		}

		private void SkipWhitespace()
		{
			while(this.Peek().type == CssToken.Type.WHITESPACE)
			{
				this.Advance();
			}
		}

		/// <summary>
		/// Loops until EOF. When nested inside an at-rule block, it instead stops at that block's
		/// closing brace, which it consumes. At top level a stray closing brace is consumed and the
		/// loop goes on. HTML comment markers are dropped at top level. Inside a nested block, the
		/// marker and everything after it up to a brace are discarded, along with the following
		/// block if one opens.
		/// </summary>
		private void ParseRules(MediaQuery media, bool nested)
		{
			while(true)
			{
				this.SkipWhitespace();
				CssToken t = this.Peek();
				if(t.type == CssToken.Type.EOF)
				{
					break;
				}
				else if(t.type == CssToken.Type.RBRACE)
				{
					this.Advance();
					if(nested)
					{
						break;
					}
				}
				else if(t.type == CssToken.Type.CDO || t.type == CssToken.Type.CDC)
				{
					this.Advance();
					if(nested)
					{
						while(this.Peek().type != CssToken.Type.EOF && this.Peek().type != CssToken.Type.LBRACE && this.Peek().type != CssToken.Type.RBRACE)
						{
							this.Advance();
						}
						if(this.Peek().type == CssToken.Type.LBRACE)
						{
							this.Advance();
							this.SkipBlock();
						}
					}
				}
				else if(t.type == CssToken.Type.AT_KEYWORD)
				{
					this.ParseAtRule(media, nested);
				}
				else
				{
					this.ParseStyleRule(media, nested);
				}
			}
		}

		/// <summary>
		/// Reads the lowercased keyword and rebuilds the prelude as text from its tokens, up to a
		/// block, a semicolon or EOF. In statement form only import is acted on. Block forms
		/// dispatch on the keyword, and unknown blocks are skipped whole. If EOF ends the prelude,
		/// nothing is recorded.
		/// </summary>
		private void ParseAtRule(MediaQuery media, bool nested)
		{
			string kw = JString.ToLowerCase(this.Peek().value, Locale.ENGLISH);
			this.Advance();
			StringBuilder prelude = new StringBuilder();
			while(true)
			{
				CssToken t = this.Peek();
				if(t.type == CssToken.Type.EOF || t.type == CssToken.Type.LBRACE || t.type == CssToken.Type.SEMICOLON)
				{
					break;
				}
				prelude.Append(TokenText(t));
				this.Advance();
			}
			string pre = JString.Trim(prelude.ToString());
			if(this.Peek().type == CssToken.Type.SEMICOLON)
			{
				this.Advance();
				if(JString.Equals(kw, Strings.ATRULE_import))
				{
					// The href comes from one of three forms. In the url-opening form, the text
					// from index 4 up to the first ')' is trimmed and unquoted. In the quoted
					// form, the string is cut at the matching quote. In the bare form, the word
					// ends at the first space. Any text after the href is parsed as the import's
					// media list.
					StyleSheet.Import imp = new StyleSheet.Import();
					string s = pre;
					int end = -1;
					if(JString.StartsWith(s, Strings.urlOpen))
					{
						int close = JString.IndexOf(s, ')');
						if(close > 0)
						{
							imp.href = Unquote(JString.Trim(JString.Substring(s, 4, close)));
							end = close + 1;
						}
					}
					else if(JString.StartsWith(s, Strings.doubleQuote) || JString.StartsWith(s, Strings.singleQuote))
					{
						char q = JString.CharAt(s, 0);
						int close = JString.IndexOf(s, q, 1);
						if(close > 0)
						{
							imp.href = JString.Substring(s, 1, close);
							end = close + 1;
						}
					}
					else
					{
						int sp = JString.IndexOf(s, ' ');
						imp.href = Unquote((sp < 0) ? s : JString.Substring(s, 0, sp));
						// For a bare word with no space, sp is -1, so end stays negative and no
						// media list is read.
						end = sp;
					}
					if(end > 0 && end < JString.Length(s))
					{
						imp.media = MediaQuery.Parse(JString.Trim(JString.Substring(s, end)));
					}
					// An import whose href came out empty is dropped.
					if(JString.Length(imp.href) > 0)
					{
						this.sheet.imports.Add(imp);
					}
				}
			}
			else if(this.Peek().type == CssToken.Type.LBRACE)
			{
				this.Advance();
				if(JString.Equals(kw, Strings.ATRULE_media))
				{
					// The new query is combined with the enclosing media through Within, and only
					// then is the body parsed as nested rules.
					MediaQuery inner = MediaQuery.Parse(pre).Within(media);
					this.ParseRules(inner, true);
				}
				else if(JString.Equals(kw, Strings.ATRULE_supports))
				{
					// The condition in the prelude is not consulted. The body is parsed with the
					// current media, as if the condition held.
					this.ParseRules(media, true);
				}
				else if(JString.Equals(kw, Strings.ATRULE_font_DASH_feature_DASH_values))
				{
					this.ParseFeatureValues(pre);
				}
				else if(JString.Equals(kw, Strings.ATRULE_font_DASH_face))
				{
					// Descriptors are read without shorthand expansion. A face is kept only if it
					// has a family and at least one source.
					List<Declaration> d = this.ParseSimpleDeclarations();
					StyleSheet.FontFace ff = new StyleSheet.FontFace();
					ff.baseUri = this.sheet.href;
					foreach(Declaration decl in d)
					{
						if(JString.Equals(decl.property, Strings.font_DASH_family))
						{
							ff.family = ValueText(decl.value);
						}
						else if(JString.Equals(decl.property, Strings.font_DASH_weight))
						{
							ParseFontWeight(decl.value, ff);
						}
						else if(JString.Equals(decl.property, Strings.src))
						{
							ParseFontSources(decl.value, ff);
						}
						else if(JString.Equals(decl.property, Strings.font_DASH_style))
						{
							// The face is marked italic if the lowercased value text contains the
							// Italic or the Oblique constant.
							string vs = JString.ToLowerCase(decl.value.CssText(), Locale.ENGLISH);
							ff.italic = JString.Contains(vs, Strings.Italic) || JString.Contains(vs, Strings.Oblique);
						}
						else if(JString.Equals(decl.property, Strings.unicode_DASH_range))
						{
							ff.unicodeRange = decl.value.CssText();
						}
					}
					if(JString.Length(ff.family) > 0 && !ff.sources.IsEmpty())
					{
						this.sheet.fontFaces.Add(ff);
					}
				}
				else if(JString.Equals(kw, Strings.ATRULE_page))
				{
					this.ParsePageRule(pre, media);
				}
				else
				{
					this.SkipBlock();
				}
			}
		}

		/// <summary>
		/// The declaration block is read first, so the cursor passes the block even when the
		/// prelude turns out to be invalid. The prelude is split on commas and every part must
		/// parse; one bad part drops the whole rule. Each resulting rule receives the same body
		/// declarations, margin boxes and media.
		/// </summary>
		private void ParsePageRule(string preludeText, MediaQuery media)
		{
			Map<string, List<Declaration>> marginBoxes = new LinkedHashMap<string, List<Declaration>>(0);
			List<Declaration> body = this.ParseDeclarationBlock(true, marginBoxes);
			List<StyleSheet.PageRule> parsed = new ArrayList<StyleSheet.PageRule>(1);
			foreach(string part in JString.Split(preludeText, Strings.comma, -1))
			{
				StyleSheet.PageRule r = ParsePagePrelude(JString.Trim(part));
				if(r == null)
				{
					return;
				}
				parsed.Add(r);
			}
			foreach(StyleSheet.PageRule r in parsed)
			{
				r.declarations.AddAll(body);
				r.marginBoxes.PutAll(marginBoxes);
				r.media = media;
				this.sheet.AddPageRule(r);
			}
		}

		/// <summary>
		/// Spaces are removed first. The text before the first colon is the page name and, when
		/// present, must match pageNamePattern. Each colon-separated piece after it must equal one
		/// of the first, left, right or blank constants. An empty piece, as between two adjacent
		/// colons, returns null, and so does an unknown piece. An empty prelude gives a rule with
		/// no name and no flags.
		/// </summary>
		private static StyleSheet.PageRule ParsePagePrelude(string prelude)
		{
			StyleSheet.PageRule r = new StyleSheet.PageRule();
			string s = JString.Replace(prelude, Strings.space, Strings.empty);
			int c = JString.IndexOf(s, ':');
			string name = (c < 0) ? s : JString.Substring(s, 0, c);
			if(JString.Length(name) > 0)
			{
				if(!JString.Matches(name, Strings.pageNamePattern))
				{
					return null;
				}
				r.name = name;
			}
			if(c >= 0)
			{
				string selText = JString.Substring(s, c + 1);
				foreach(string tok in JString.Split(selText, Strings.colon, -1))
				{
					string k = JString.ToLowerCase(tok, Locale.ENGLISH);
					if(JString.Equals(k, Strings.ATRULE_page_DASH_first))
					{
						r.first = true;
					}
					else if(JString.Equals(k, Strings.left))
					{
						r.left = true;
					}
					else if(JString.Equals(k, Strings.right))
					{
						r.right = true;
					}
					else if(JString.Equals(k, Strings.ATRULE_page_DASH_blank))
					{
						r.blank = true;
					}
					else
					{
						return null;
					}
				}
			}
			return r;
		}

		/// <summary>
		/// Expects the opening brace to be consumed already, so depth starts at 1. Nested braces
		/// are counted. The cursor ends just past the matching closing brace, or at EOF if that
		/// brace never comes.
		/// </summary>
		private void SkipBlock()
		{
			int depth = 1;
			while(this.Peek().type != CssToken.Type.EOF)
			{
				CssToken t = this.Peek();
				if(t.type == CssToken.Type.LBRACE)
				{
					depth++;
				}
				else if(t.type == CssToken.Type.RBRACE)
				{
					depth--;
					this.Advance();
					if(depth == 0)
					{
						break;
					}
					continue;
				}
				this.Advance();
			}
		}

		/// <summary>
		/// The selector parser's end position becomes this parser's cursor. If no block follows,
		/// tokens are discarded up to the next opening brace. When nested, a closing brace also
		/// stops that scan, so the enclosing block's end is left for ParseRules. If no brace is
		/// found, the rule is abandoned. Once found, the block is always consumed, but the rule is
		/// added only when both selectors and declarations are non-empty.
		/// </summary>
		private void ParseStyleRule(MediaQuery media, bool nested)
		{
			SelectorParser sp = new SelectorParser(this.tokens, this.pos);
			List<Selector> sels = sp.ParseSelectorList();
			this.pos = sp.Position();
			if(this.Peek().type != CssToken.Type.LBRACE)
			{
				while(this.Peek().type != CssToken.Type.EOF && this.Peek().type != CssToken.Type.LBRACE && (!nested || this.Peek().type != CssToken.Type.RBRACE))
				{
					this.Advance();
				}
				if(this.Peek().type != CssToken.Type.LBRACE)
				{
					return;
				}
			}
			this.Advance();
			List<Declaration> decls = this.ParseDeclarationBlock(true);
			if(sels.IsEmpty() || decls.IsEmpty())
			{
				return;
			}
			StyleRule r = new StyleRule();
			r.selectors.AddAll(sels);
			r.declarations.AddAll(decls);
			this.sheet.Add(r, media);
		}

		private List<Declaration> ParseDeclarationBlock(bool inBlock)
		{
			return this.ParseDeclarationBlock(inBlock, null);
		}

		/// <summary>
		/// Reads declarations until EOF or a closing brace; the brace is consumed only when inBlock
		/// is set. A value that fails to parse drops just that declaration, and the semicolon after
		/// it is still consumed. Margin-box at-rules are collected only when marginBoxesOut is
		/// given. A repeated box appends its declarations to its earlier list.
		/// </summary>
		private List<Declaration> ParseDeclarationBlock(bool inBlock, Map<string, List<Declaration>> marginBoxesOut)
		{
			List<Declaration> list = new ArrayList<Declaration>(6);
			while(true)
			{
				this.SkipWhitespace();
				CssToken t = this.Peek();
				if(t.type == CssToken.Type.EOF)
				{
					break;
				}
				else if(t.type == CssToken.Type.RBRACE)
				{
					if(inBlock)
					{
						this.Advance();
					}
					break;
				}
				else if(t.type == CssToken.Type.SEMICOLON)
				{
					this.Advance();
				}
				else if(t.type == CssToken.Type.AT_KEYWORD)
				{
					string kw = JString.ToLowerCase(t.value, Locale.ENGLISH);
					if(marginBoxesOut != null && MARGIN_BOXES.Contains((object)kw))
					{
						this.Advance();
						this.SkipWhitespace();
						if(this.Peek().type == CssToken.Type.LBRACE)
						{
							this.Advance();
							List<Declaration> box = this.ParseDeclarationBlock(true, null);
							List<Declaration> existing = marginBoxesOut.Get((object)kw);
							if(existing == null)
							{
								marginBoxesOut.Put(kw, box);
								continue;
							}
							else
							{
								existing.AddAll(box);
								continue;
							}
						}
					}
					// Any other at-rule is skipped up to its semicolon, or through its block if
					// one opens.
					this.Advance();
					while(this.Peek().type != CssToken.Type.EOF && this.Peek().type != CssToken.Type.SEMICOLON && this.Peek().type != CssToken.Type.LBRACE)
					{
						this.Advance();
					}
					if(this.Peek().type == CssToken.Type.LBRACE)
					{
						this.Advance();
						this.SkipBlock();
					}
				}
				else if(t.type != CssToken.Type.IDENT)
				{
					// Tokens that cannot start a declaration are discarded up to the next
					// semicolon or closing brace.
					while(this.Peek().type != CssToken.Type.EOF && this.Peek().type != CssToken.Type.SEMICOLON && this.Peek().type != CssToken.Type.RBRACE)
					{
						this.Advance();
					}
				}
				else
				{
					// Custom property names keep their case; every other name is lowercased.
					string prop = CssVariables.IsCustomProperty(t.value) ? t.value : JString.ToLowerCase(t.value, Locale.ENGLISH);
					this.Advance();
					this.SkipWhitespace();
					// A name not followed by a colon discards the rest of its declaration.
					if(this.Peek().type != CssToken.Type.COLON)
					{
						while(this.Peek().type != CssToken.Type.EOF && this.Peek().type != CssToken.Type.SEMICOLON && this.Peek().type != CssToken.Type.RBRACE)
						{
							this.Advance();
						}
					}
					else
					{
						this.Advance();
						bool[] importantOut = new bool[1];
						CssValue value = this.ParseDeclarationValue(prop, importantOut);
						if(value != null)
						{
							// Custom properties, and display inside a page block, are stored
							// unexpanded. A value containing a variable reference is also kept
							// whole, built with the extra true argument.
							if(CssVariables.IsCustomProperty(prop))
							{
								list.Add(new Declaration(prop, value, importantOut[0]));
							}
							else if(marginBoxesOut != null && JString.Equals(prop, Strings.display))
							{
								list.Add(new Declaration(prop, value, importantOut[0]));
							}
							else if(CssVariables.ContainsVar(value))
							{
								list.Add(new Declaration(prop, value, importantOut[0], true));
							}
							else
							{
								// Everything else goes through ShorthandExpander, which may append
								// several declarations. before marks where they start, so the
								// quirk flag reaches each one. For margin "0 5", the bare 5 flags
								// every declaration appended for it, including zero ones, while
								// margin "0" flags none.
								int before = list.Size();
								ShorthandExpander.Expand(prop, value, importantOut[0], list);
								if(UNITLESS_QUIRK_PROPERTIES.Contains((object)prop) && HasNonZeroBareNumber(value))
								{
									for(int k = before; k < list.Size(); k++)
									{
										list.Get(k).unitlessQuirk = true;
									}
								}
							}
						}
						if(this.Peek().type == CssToken.Type.SEMICOLON)
						{
							this.Advance();
						}
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Scans from the cursor to the first semicolon or closing brace outside parentheses, or to
		/// EOF, and leaves the cursor on that stop token. Opening parentheses and function tokens
		/// raise depth. A closing parenthesis with no opener makes the value invalid. So does a
		/// top-level colon, unless the property is custom. Returns null for an invalid value.
		/// </summary>
		private CssValue ParseDeclarationValue(string property, bool[] importantOut)
		{
			int start = this.pos;
			int depth = 0;
			int end = this.pos;
			bool parseError = false;
			bool selectorLike = false;
			while(true)
			{
				CssToken t = this.Peek();
				if(t.type == CssToken.Type.EOF)
				{
					break;
				}
				if(depth == 0 && t.type == CssToken.Type.COLON)
				{
					selectorLike = true;
				}
				if(t.type == CssToken.Type.LPAREN || t.type == CssToken.Type.FUNCTION)
				{
					depth++;
				}
				else if(t.type == CssToken.Type.RPAREN)
				{
					if(depth == 0)
					{
						parseError = true;
					}
					depth = JMath.Max(0, depth - 1);
				}
				else if(depth == 0 && (t.type == CssToken.Type.SEMICOLON || t.type == CssToken.Type.RBRACE))
				{
					break;
				}
				this.Advance();
				end = this.pos;
			}
			if(parseError)
			{
				return null;
			}
			if(selectorLike && !CssVariables.IsCustomProperty(property))
			{
				return null;
			}
			List<CssToken> slice = new ArrayList<CssToken>(this.tokens.SubList(start, end));
			// Walks back over trailing whitespace. If the last real token is the important
			// identifier, in any case, and the real token before it is the '!' delimiter, the flag
			// is set and the slice is cut before the '!'. An important word without a '!' stays
			// part of the value.
			for(int i = slice.Size() - 1; i >= 0; i--)
			{
				CssToken tt = slice.Get(i);
				if(tt.type != CssToken.Type.WHITESPACE)
				{
					if(tt.type != CssToken.Type.IDENT || !JString.EqualsIgnoreCase(tt.value, Strings.important))
					{
						break;
					}
					for(int j = i - 1; j >= 0; j--)
					{
						CssToken tk = slice.Get(j);
						if(tk.type != CssToken.Type.WHITESPACE)
						{
							if(!tk.IsDelim('!'))
							{
								break;
							}
							importantOut[0] = true;
							slice = new ArrayList<CssToken>(slice.SubList(0, j));
							break;
						}
					}
					break;
				}
			}
			// A child parser bound to the property reads the slice, so colour and bracket handling
			// follow that property.
			return new CssParser(WithEof(slice), this.sheet, property).ReadValue(CssToken.Type.EOF);
		}

		/// <summary>
		/// Copies the list and appends the shared EOF token. The input list is left unchanged.
		/// </summary>
		private static List<CssToken> WithEof(List<CssToken> list)
		{
			ArrayList<CssToken> copy = new ArrayList<CssToken>(list);
			copy.Add(EOF_TOKEN);
			return copy;
		}

		/// <summary>
		/// Whitespace-separated components are collected into a space-joined list, and each
		/// top-level comma closes that list as one layer. A single layer is returned as is; several
		/// layers become a comma ValueList, so "a b, c" yields the lists "a b" and "c". Reading
		/// stops, without consuming, at EOF, the given stop type, a semicolon, a closing brace or
		/// any closing parenthesis.
		/// </summary>
		public virtual CssValue ReadValue(CssToken.Type? stop)
		{
			List<CssValue> layers = new ArrayList<CssValue>(1);
			List<CssValue> parts = new ArrayList<CssValue>(4);
			while(true)
			{
				CssToken t = this.Peek();
				if(t.type == CssToken.Type.EOF || t.type == stop || t.type == CssToken.Type.SEMICOLON || t.type == CssToken.Type.RBRACE)
				{
					break;
				}
				else if(t.type == CssToken.Type.WHITESPACE)
				{
					this.Advance();
				}
				else if(t.type == CssToken.Type.COMMA)
				{
					this.Advance();
					layers.Add(CssValue.List(parts, ' '));
					parts = new ArrayList<CssValue>(4);
				}
				else if(t.type == CssToken.Type.RPAREN)
				{
					break;
				}
				else
				{
					CssValue v = this.ReadComponent();
					if(v == null)
					{
						this.Advance();
					}
					else
					{
						parts.Add(v);
					}
				}
			}
			// A trailing comma leaves parts empty and adds no empty layer, so "a," reads like "a".
			// Empty input still yields one layer built from no parts.
			if(!parts.IsEmpty() || layers.IsEmpty())
			{
				layers.Add(CssValue.List(parts, ' '));
			}
			if(layers.Size() == 1)
			{
				return layers.Get(0);
			}
			return new CssValue.ValueList(layers, ',');
		}

		/// <summary>
		/// Returns one value for the token at the cursor, or null for token types it does not
		/// handle. A parenthesised group recurses into ReadValue and consumes its closing
		/// parenthesis if present. A function token goes to ReadFunction.
		/// </summary>
		private CssValue ReadComponent()
		{
			CssToken t = this.Peek();
			CssToken.Type? type = t.type;
			if(type.HasValue)
			{
				switch(type.Value)
				{
					case CssToken.Type.IDENT:
					{
						this.Advance();
						// A colour name becomes a colour only where IsColorKeyword allows it;
						// otherwise it stays a keyword.
						int? col = CssColors.ByName(t.value);
						if(col.HasValue && this.IsColorKeyword(t.value))
						{
							return CssValue.Color_(col.Value);
						}
						return CssValue.Keyword_(t.value);
					}
					case CssToken.Type.HASH:
					{
						this.Advance();
						// A hash that is not valid hex is kept as a keyword, with the hash
						// restored.
						int? col = CssColors.Hex(t.value);
						if(col.HasValue)
						{
							return CssValue.Color_(col.Value);
						}
						return CssValue.Keyword_(Strings.hash + t.value);
					}
					case CssToken.Type.STRING:
					{
						this.Advance();
						return new CssValue.Str(t.value);
					}
					case CssToken.Type.URL:
					{
						this.Advance();
						return new CssValue.Url(t.value);
					}
					case CssToken.Type.NUMBER:
					{
						this.Advance();
						return CssValue.Number(t.number);
					}
					case CssToken.Type.PERCENTAGE:
					{
						this.Advance();
						return new CssValue.Length(t.number, Unit.PERCENT);
					}
					case CssToken.Type.DIMENSION:
					{
						this.Advance();
						return new CssValue.Length(t.number, t.unit);
					}
					case CssToken.Type.FUNCTION:
					{
						return this.ReadFunction();
					}
					case CssToken.Type.DELIM:
					{
						this.Advance();
						return CssValue.Keyword_(t.value);
					}
					case CssToken.Type.LBRACKET:
					case CssToken.Type.RBRACKET:
					{
						this.Advance();
						// Brackets are kept only for properties accepted by AllowsBrackets.
						// Otherwise the token is consumed and null is returned.
						if(!this.AllowsBrackets())
						{
							return null;
						}
						return CssValue.Keyword_((t.type == CssToken.Type.LBRACKET) ? Strings.leftBracket : Strings.rightBracket);
					}
					case CssToken.Type.LPAREN:
					{
						this.Advance();
						CssValue val = this.ReadValue(CssToken.Type.RPAREN);
						if(this.Peek().type == CssToken.Type.RPAREN)
						{
							this.Advance();
						}
						return val;
					}
				}
			}
			return null;
		}

		private bool AllowsBrackets()
		{
			return this.ownerProperty != null && JString.StartsWith(this.ownerProperty, Strings.bracketPropertyPrefix);
		}

		/// <summary>
		/// Colour names stay keywords in font-family, font-size and bracket-accepting properties.
		/// currentColor is a keyword everywhere.
		/// </summary>
		private bool IsColorKeyword(string ident)
		{
			if(JString.Equals(Strings.font_DASH_family, this.ownerProperty) || JString.Equals(Strings.font_DASH_size, this.ownerProperty) || this.AllowsBrackets())
			{
				return false;
			}
			return !JString.EqualsIgnoreCase(ident, Strings.currentColor);
		}

		/// <summary>
		/// Reads arguments after the function token until the closing parenthesis that ends it, or
		/// EOF. A comma closes the current space-joined argument, and so does a slash in any
		/// function except calc. Names matching the rgb, rgba, hsl and hsla constants become colour
		/// values, and url becomes a Url. calc is replaced by the evaluator's result when it
		/// returns one. Any other name, and any calc that cannot be evaluated, becomes a Function
		/// with the lowercased name.
		/// </summary>
		private CssValue ReadFunction()
		{
			string name = JString.ToLowerCase(this.Peek().value, Locale.ENGLISH);
			this.Advance();
			List<CssValue> args = new ArrayList<CssValue>(4);
			List<CssValue> cur = new ArrayList<CssValue>(2);
			int depth = 1;
			while(true)
			{
				CssToken t = this.Peek();
				if(t.type == CssToken.Type.EOF)
				{
					break;
				}
				if(t.type == CssToken.Type.RPAREN)
				{
					this.Advance();
					depth--;
					if(depth != 0)
					{
						continue;
					}
					break;
				}
				if(t.type == CssToken.Type.WHITESPACE)
				{
					this.Advance();
				}
				else if(t.type == CssToken.Type.COMMA)
				{
					this.Advance();
					args.Add(CssValue.List(cur, ' '));
					cur = new ArrayList<CssValue>(2);
				}
				else if(t.type == CssToken.Type.DELIM && JString.Equals(Strings.slash, t.value) && !JString.Equals(name, Strings.calc))
				{
					this.Advance();
					args.Add(CssValue.List(cur, ' '));
					cur = new ArrayList<CssValue>(2);
				}
				else
				{
					CssValue v = this.ReadComponent();
					if(v == null)
					{
						this.Advance();
					}
					else
					{
						cur.Add(v);
					}
				}
			}
			// A final argument is kept only if it is non-empty, so an empty call has no arguments
			// and a trailing comma adds none.
			if(!cur.IsEmpty())
			{
				args.Add(CssValue.List(cur, ' '));
			}
			if(JString.Equals(name, Strings.rgb) || JString.Equals(name, Strings.rgba))
			{
				return ParseRgb(args);
			}
			if(JString.Equals(name, Strings.ATRULE_hsl) || JString.Equals(name, Strings.ATRULE_hsla))
			{
				return ParseHsl(args);
			}
			if(JString.Equals(name, Strings.url))
			{
				// A quoted argument is used as is. Anything else is rendered back to text with
				// surrounding quotes stripped. A call with no arguments gives an empty url.
				if(!args.IsEmpty() && args.Get(0) is CssValue.Str)
				{
					return new CssValue.Url(((CssValue.Str)args.Get(0)).value);
				}
				if(!args.IsEmpty())
				{
					return new CssValue.Url(StripQuotes(args.Get(0).CssText()));
				}
				return new CssValue.Url(Strings.empty);
			}
			if(JString.Equals(name, Strings.calc))
			{
				CssValue.Calc c = CalcEvaluator.Evaluate(args);
				if(c != null)
				{
					return c;
				}
			}
			return new CssValue.Function(name, args);
		}

		/// <summary>
		/// Fills four slots in order: red, green, blue and alpha, with alpha defaulting to 1. A
		/// comma argument fills one slot and a space list fills consecutive slots, so comma, space
		/// and slash forms agree. For rgb(255 0 0 / 50%), the list fills slots 0 to 2, the slash
		/// makes 50% the alpha of 0.5, and the packed alpha is round(127.5) = 128. Values past the
		/// fourth are ignored.
		/// </summary>
		private static CssValue ParseRgb(List<CssValue> args)
		{
			float[] px = new float[4];
			px[3] = 1.0f;
			for(int a = 0, i = 0; a < args.Size() && i < 4; a++, i++)
			{
				CssValue arg = args.Get(a);
				if(arg is CssValue.ValueList)
				{
					CssValue.ValueList list = (CssValue.ValueList)arg;
					for(int j = 0; j < list.Size() && i + j < 4; j++)
					{
						px[i + j] = RgbChannel(list.Get(j), i + j == 3);
					}
					i += list.Size() - 1;
				}
				else
				{
					px[i] = RgbChannel(arg, i == 3);
				}
			}
			return CssValue.Color_(CssColors.Pack(JMath.Round(px[3] * 255.0f), JMath.Round(px[0]), JMath.Round(px[1]), JMath.Round(px[2])));
		}

		/// <summary>
		/// For colour channels, percentages scale to the 0 to 255 range, so 50% gives 127.5; for
		/// alpha they scale to 0 to 1. Bare numbers pass through unchanged, and any other value
		/// gives 0.
		/// </summary>
		private static float RgbChannel(CssValue v, bool alpha)
		{
			if(v is CssValue.Length && ((CssValue.Length)v).unit == Unit.PERCENT)
			{
				float p = ((CssValue.Length)v).value / 100.0f;
				if(!alpha)
				{
					return p * 255.0f;
				}
				return p;
			}
			else if(v is CssValue.Num)
			{
				return ((CssValue.Num)v).value;
			}
			return 0.0f;
		}

		/// <summary>
		/// Uses the same slot filling as ParseRgb, for hue, saturation, lightness and alpha. Angle
		/// units convert to degrees, percentages are divided by 100, and other lengths keep their
		/// number. So hsl(120deg, 50%, 25%) passes 120, 0.5 and 0.25, with alpha 1, to
		/// CssColors.Hsl. Values past the fourth slot are ignored.
		/// </summary>
		private static CssValue ParseHsl(List<CssValue> args)
		{
			float h = 0.0f;
			float s = 0.0f;
			float l = 0.0f;
			float al = 1.0f;
			for(int a = 0, i = 0; a < args.Size(); a++, i++)
			{
				CssValue arg = args.Get(a);
				List<CssValue> flat = new ArrayList<CssValue>();
				if(arg is CssValue.ValueList)
				{
					flat.AddAll(((CssValue.ValueList)arg).items);
				}
				else
				{
					flat.Add(arg);
				}
				for(int j = 0; j < flat.Size(); j++)
				{
					CssValue fa = flat.Get(j);
					// The slot is the slots filled so far plus the item offset, so spaced and comma
					// forms fill the same order of hue, saturation, lightness and alpha.
					int pos = i + j;
					float n = NumberOf(fa, 0.0f);
					if(fa is CssValue.Length)
					{
						CssValue.Length len = (CssValue.Length)fa;
						if(UnitMembers.IsAngle(len.unit))
						{
							n = UnitMembers.ToDegrees(len.unit, len.value);
						}
						else if(len.unit == Unit.PERCENT)
						{
							n = len.value / 100.0f;
						}
						else
						{
							n = len.value;
						}
					}
					switch(pos)
					{
						case 0:
						{
							h = n;
							break;
						}
						case 1:
						{
							s = n;
							break;
						}
						case 2:
						{
							l = n;
							break;
						}
						case 3:
						{
							al = n;
							break;
						}
					}
				}
				i += flat.Size() - 1;
			}
			return CssValue.Color_(CssColors.Hsl(h, s, l, al));
		}

		/// <summary>
		/// Each nested at-keyword names a feature type, and its block maps names to integer lists.
		/// Numbers are converted with JavaCast.ToInt and other parts are ignored. A repeated type
		/// merges with its earlier entries, and a later name replaces an earlier one. Tokens other
		/// than at-keywords are discarded one at a time, and a type with no block ends the scan.
		/// </summary>
		private void ParseFeatureValues(string prelude)
		{
			Map<string, Map<string, int[]>> frames = new HashMap<string, Map<string, int[]>>();
			while(true)
			{
				this.SkipWhitespace();
				CssToken t = this.Peek();
				if(t.type == CssToken.Type.EOF)
				{
					break;
				}
				if(t.type == CssToken.Type.RBRACE)
				{
					this.Advance();
					break;
				}
				if(t.type != CssToken.Type.AT_KEYWORD)
				{
					this.Advance();
					continue;
				}
				else
				{
					string sel = JString.ToLowerCase(t.value, Locale.ENGLISH);
					this.Advance();
					while(this.Peek().type != CssToken.Type.EOF && this.Peek().type != CssToken.Type.LBRACE)
					{
						this.Advance();
					}
					if(this.Peek().type != CssToken.Type.LBRACE)
					{
						break;
					}
					this.Advance();
					Map<string, int[]> decls = frames.Get((object)sel);
					if(decls == null)
					{
						decls = new HashMap<string, int[]>();
						frames.Put(sel, decls);
					}
					foreach(Declaration d in this.ParseSimpleDeclarations())
					{
						List<int?> parts = new ArrayList<int?>(2);
						foreach(CssValue pp in ShorthandExpander.Parts(d.value))
						{
							if(pp is CssValue.Num)
							{
								parts.Add(JavaCast.ToInt(((CssValue.Num)pp).value));
							}
						}
						int[] arr = new int[parts.Size()];
						for(int k = 0; k < arr.Length; k++)
						{
							arr[k] = parts.Get(k).Value;
						}
						decls.Put(d.property, arr);
					}
				}
			}
			// Each comma-separated family in the prelude is unquoted and lowercased, and the
			// collected entries are merged into the sheet's existing ones for it. Empty names are
			// skipped.
			foreach(string raw in JString.Split(prelude, Strings.comma))
			{
				string name = JString.ToLowerCase(Unquote(JString.Trim(raw)), Locale.ENGLISH);
				if(JString.IsEmpty(name))
				{
					continue;
				}
				Map<string, Map<string, int[]>> existing = this.sheet.featureValues.Get((object)name);
				if(existing == null)
				{
					existing = new HashMap<string, Map<string, int[]>>();
					this.sheet.featureValues.Put(name, existing);
				}
				foreach(Map.Entry<string, Map<string, int[]>> e in frames.EntrySet())
				{
					Map<string, int[]> have = existing.Get((object)e.GetKey());
					if(have == null)
					{
						have = new HashMap<string, int[]>();
						existing.Put(e.GetKey(), have);
					}
					have.PutAll(e.GetValue());
				}
			}
		}

		/// <summary>
		/// Reads declarations for at-rule blocks. Names are always lowercased, values are neither
		/// expanded nor flagged, and a closing brace is always consumed. At-keywords count as
		/// non-identifiers and are skipped to the next semicolon or closing brace.
		/// </summary>
		private List<Declaration> ParseSimpleDeclarations()
		{
			List<Declaration> list = new ArrayList<Declaration>(6);
			while(true)
			{
				this.SkipWhitespace();
				CssToken t = this.Peek();
				if(t.type == CssToken.Type.EOF)
				{
					break;
				}
				if(t.type == CssToken.Type.RBRACE)
				{
					this.Advance();
					break;
				}
				if(t.type == CssToken.Type.SEMICOLON)
				{
					this.Advance();
				}
				else if(t.type != CssToken.Type.IDENT)
				{
					while(this.Peek().type != CssToken.Type.EOF && this.Peek().type != CssToken.Type.SEMICOLON && this.Peek().type != CssToken.Type.RBRACE)
					{
						this.Advance();
					}
				}
				else
				{
					string prop = JString.ToLowerCase(t.value, Locale.ENGLISH);
					this.Advance();
					this.SkipWhitespace();
					if(this.Peek().type != CssToken.Type.COLON)
					{
						while(this.Peek().type != CssToken.Type.EOF && this.Peek().type != CssToken.Type.SEMICOLON && this.Peek().type != CssToken.Type.RBRACE)
						{
							this.Advance();
						}
					}
					else
					{
						this.Advance();
						bool[] imp = new bool[1];
						CssValue v = this.ParseDeclarationValue(prop, imp);
						if(v != null)
						{
							list.Add(new Declaration(prop, v, imp[0]));
						}
						if(this.Peek().type == CssToken.Type.SEMICOLON)
						{
							this.Advance();
						}
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Flattens a value to plain text. A string loses its quotes, and a list of any separator
		/// is joined with single spaces, so an unquoted two-word family becomes those two words.
		/// Anything else becomes its CSS text with one pair of matching quotes removed.
		/// </summary>
		private static string ValueText(CssValue v)
		{
			if(v is CssValue.Str)
			{
				return ((CssValue.Str)v).value;
			}
			if(v is CssValue.ValueList)
			{
				StringBuilder sb = new StringBuilder();
				foreach(CssValue part in ((CssValue.ValueList)v).items)
				{
					if(sb.Length() > 0)
					{
						sb.Append(' ');
					}
					sb.Append(ValueText(part));
				}
				return sb.ToString();
			}
			return StripQuotes(v.CssText());
		}

		/// <summary>
		/// Each comma layer of the value becomes one source if it sets a url or a local name. A url
		/// value or a url function sets the url, and the local function sets the local name. The
		/// format function records the lowercased format, but on its own it does not make the layer
		/// count. Within a layer, later parts overwrite earlier ones.
		/// </summary>
		private static void ParseFontSources(CssValue v, StyleSheet.FontFace ff)
		{
			List<CssValue> layers = ShorthandExpander.Layers(v);
			for(int i = 0; i < layers.Size(); i++)
			{
				List<CssValue> parts = ShorthandExpander.Parts(layers.Get(i));
				StyleSheet.FontFace.Source src = new StyleSheet.FontFace.Source();
				bool any = false;
				for(int j = 0; j < parts.Size(); j++)
				{
					CssValue pp = parts.Get(j);
					if(pp is CssValue.Url)
					{
						src.url = ((CssValue.Url)pp).url;
						any = true;
					}
					else if(pp is CssValue.Function)
					{
						CssValue.Function f = (CssValue.Function)pp;
						if(JString.Equals(f.name, Strings.ATRULE_local) && f.ArgCount() > 0)
						{
							src.local = StripQuotes(ValueText(f.Arg(0)));
							any = true;
						}
						else if(JString.Equals(f.name, Strings.ATRULE_format) && f.ArgCount() > 0)
						{
							src.format = JString.ToLowerCase(StripQuotes(f.Arg(0).CssText()), Locale.ENGLISH);
						}
						else if(JString.Equals(f.name, Strings.url) && f.ArgCount() > 0)
						{
							src.url = StripQuotes(ValueText(f.Arg(0)));
							any = true;
						}
					}
				}
				if(any)
				{
					ff.sources.Add(src);
				}
			}
		}

		/// <summary>
		/// Numbers are rounded, the bold constant maps to 700 and the normal one to 400, and other
		/// keywords are skipped. The first and last accepted weights bound the range, ordered by
		/// min and max. So "700 300" gives 300 to 700, and the middle value in "100 500 900" plays
		/// no part. With no accepted weight, the face keeps its previous range.
		/// </summary>
		private static void ParseFontWeight(CssValue v, StyleSheet.FontFace ff)
		{
			List<CssValue> parts = ShorthandExpander.Parts(v);
			int lo = -1;
			int hi = -1;
			for(int i = 0; i < parts.Size(); i++)
			{
				CssValue p = parts.Get(i);
				int w;
				if(p is CssValue.Num)
				{
					w = JMath.Round(((CssValue.Num)p).value);
				}
				else
				{
					string id = JString.ToLowerCase(p.CssText(), Locale.ENGLISH);
					if(JString.Equals(id, Strings.bold))
					{
						w = 700;
					}
					else
					{
						if(!JString.Equals(id, Strings.ATRULE_normal))
						{
							continue;
						}
						w = 400;
					}
				}
				if(lo < 0)
				{
					lo = w;
					hi = w;
				}
				else
				{
					hi = w;
				}
			}
			if(lo >= 0)
			{
				ff.weightMin = JMath.Min(lo, hi);
				ff.weightMax = JMath.Max(lo, hi);
			}
		}

		/// <summary>
		/// Returns the number of a bare number or a length, dropping the unit, so 50% gives 50. Any
		/// other value gives the fallback.
		/// </summary>
		public static float NumberOf(CssValue v, float fallback)
		{
			if(v is CssValue.Num)
			{
				return ((CssValue.Num)v).value;
			}
			if(v is CssValue.Length)
			{
				return ((CssValue.Length)v).value;
			}
			return fallback;
		}

		/// <summary>
		/// Removes one pair of quotes only when the first and last characters are the same quote
		/// mark. Strings shorter than two characters, mismatched ends and unquoted text are
		/// returned unchanged, and a bare pair of quotes gives the empty string.
		/// </summary>
		public static string StripQuotes(string s)
		{
			if(JString.Length(s) >= 2)
			{
				if(JString.CharAt(s, 0) == '"' && JString.EndsWith(s, Strings.doubleQuote) || JString.CharAt(s, 0) == '\'' && JString.EndsWith(s, Strings.singleQuote))
				{
					return JString.Substring(s, 1, JString.Length(s) - 1);
				}
			}
			return s;
		}

		/// <summary>
		/// Trimming first lets quotes be stripped even when whitespace surrounds them.
		/// </summary>
		private static string Unquote(string s)
		{
			return StripQuotes(JString.Trim(s));
		}

		/// <summary>
		/// Renders a token back to approximate source text for at-rule preludes. Strings are always
		/// rewrapped in double quotes, numbers go through CssValue.Trim, and function tokens get
		/// their opening parenthesis back. Types not listed, such as delimiters, fall back to the
		/// token's own value.
		/// </summary>
		private static string TokenText(CssToken t)
		{
			CssToken.Type? type = t.type;
			if(type.HasValue)
			{
				switch(type.Value)
				{
					case CssToken.Type.IDENT:
					case CssToken.Type.URL:
					{
						return t.value;
					}
					case CssToken.Type.STRING:
					{
						return Strings.doubleQuote + t.value + Strings.doubleQuote;
					}
					case CssToken.Type.NUMBER:
					{
						return CssValue.Trim(t.number);
					}
					case CssToken.Type.PERCENTAGE:
					{
						return CssValue.Trim(t.number) + Strings.percent;
					}
					case CssToken.Type.DIMENSION:
					{
						return CssValue.Trim(t.number) + t.value;
					}
					case CssToken.Type.FUNCTION:
					{
						return t.value + Strings.leftParen;
					}
					case CssToken.Type.WHITESPACE:
					{
						return Strings.space;
					}
					case CssToken.Type.HASH:
					{
						return Strings.hash + t.value;
					}
					case CssToken.Type.AT_KEYWORD:
					{
						return Strings.at + t.value;
					}
					case CssToken.Type.COLON:
					{
						return Strings.colon;
					}
					case CssToken.Type.COMMA:
					{
						return Strings.comma;
					}
					case CssToken.Type.LPAREN:
					{
						return Strings.leftParen;
					}
					case CssToken.Type.RPAREN:
					{
						return Strings.rightParen;
					}
					case CssToken.Type.LBRACKET:
					{
						return Strings.leftBracket;
					}
					case CssToken.Type.RBRACKET:
					{
						return Strings.rightBracket;
					}
				}
			}
			return t.value;
		}
	}
}
