/*
 * Parses CSS into two cascade engines and turns the results into element styles and document
 * settings. One engine holds the built-in default stylesheet and the other holds author sheets and
 * inline rules. The constructor builds two parsers that share one value normalizer, then loads the
 * default sheet. Each ParseStyleSheet call loads @import targets recursively, adds the sheet to
 * the author engine, and sends @page sizes and margins to the file cache and @font-face fonts to
 * the font cache. During layout, Push and Pop walk the element tree on both engines in step, while
 * GetStyle, GetDefaultStyle and GetPseudoElementStyle read the cascaded values.
 */
using RallaLix.Engine.Css;
using RallaLix.Engine.Cache;
using RallaLix.Engine.Css.Util;
using RallaLix.Engine.Fonts;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Html.Doc.Elements;
using RallaLix.Engine.Html.Parser;
using RallaLix.Java.Io;
using RallaLix.Java.Lang;
using RallaLix.Java.Net;
using RallaLix.Java.Nio.Charset;
using RallaLix.Java.Util;
using RallaLix.Org.Xml.Sax;
using System;

namespace RallaLix.Engine.Html.Doc.Css
{
	using CascadeEngine = RallaLix.Engine.Css.CascadeEngine;
	using CSSFormatException = RallaLix.Engine.Css.CSSFormatException;
	using CSSFunction = RallaLix.Engine.Css.CSSFunction;
	using CSSImportant = RallaLix.Engine.Css.CSSImportant;
	using CSSLength = RallaLix.Engine.Css.CSSLength;
	using CSSParser = RallaLix.Engine.Css.CSSParser;
	using CSSParsingError = RallaLix.Engine.Css.CSSParsingError;
	using CSSQuotedString = RallaLix.Engine.Css.CSSQuotedString;
	using CSSStylesheet = RallaLix.Engine.Css.CSSStylesheet;
	using CSSURL = RallaLix.Engine.Css.CSSURL;
	using CSSValue = RallaLix.Engine.Css.CSSValue;
	using CSSValueList = RallaLix.Engine.Css.CSSValueList;
	using ErrorPolicy = Constants.ErrorPolicy;
	using FontCache = RallaLix.Engine.Fonts.FontCache;
	using FontFaceRule = RallaLix.Engine.Css.FontFaceRule;
	using HtmlTag = RallaLix.Engine.Html.Parser.HtmlTag;
	using ImportRule = RallaLix.Engine.Css.ImportRule;
	using InlineRule = RallaLix.Engine.Css.InlineRule;
	using JThrowable = RallaLix.Java.Lang.JThrowable;
	using Length = RallaLix.Engine.Html.Doc.Util.Length;
	using LengthFactory = RallaLix.Engine.Html.Doc.Util.LengthFactory;
	using NumberFormatException = RallaLix.Java.Lang.NumberFormatException;
	using PageRule = RallaLix.Engine.Css.PageRule;
	using SMap = RallaLix.Engine.Css.Util.SMap;
	using SMapAttributesAdapter = RallaLix.Engine.Css.Util.SMapAttributesAdapter;
	using StandardCharsets = RallaLix.Java.Nio.Charset.StandardCharsets;
	using Element = RallaLix.Engine.Html.Doc.Elements.Element;

	/// <summary>
	/// Converts CSS computed values into HTML document element styles.
	/// </summary>
	public sealed partial class CssRuntime : CssConstants
	{
		private const string MS_SUFFIX = "ms]";

		/// <summary>
		/// Css colors.
		/// </summary>
		public static readonly Map<string, int?> COLOR_MAP;

		/// <summary>
		/// Font size steps.
		/// </summary>
		public static readonly Map<int?, Length> FONT_SIZE_STEPS;

		/// <summary>
		/// Font sizes named.
		/// </summary>
		public static readonly Map<string, Length> FONT_SIZE_NAMES;

		private static readonly Set<string> URL_FUNCTIONS;

		/// <summary>
		/// The number of millimeters per inch.
		/// </summary>
		public const double MM_PER_INCH = 25.4;

		/// <summary>
		/// The number of points per millimeter.
		/// </summary>
		public const double POINTS_PER_MM = 2.835;

		/// <summary>
		/// The number of points per inch.
		/// </summary>
		public const double POINTS_PER_INCH = 72.0;

		/// <summary>
		/// The number of pixels per point.
		/// </summary>
		public const double PIXELS_PER_POINT = 1.350;

		/// <summary>
		/// The number of pixels per pica.
		/// </summary>
		public const double PIXELS_PER_PICA = 16.200000000000003;

		public const int MAX_LEXICAL_UNITS_CACHED = 10000;

		private static readonly CSSValue INITIAL_BACKGROUND_COLOR;

		private Map<string, object> properties;

		/// <summary>
		/// Built with both media flags set to true and used to read the built-in default
		/// stylesheet, so its rules apply whatever media the caller enabled.
		/// </summary>
		private CSSParser parser;

		/// <summary>
		/// Built with the configured screen and print flags and used for author stylesheets and
		/// inline styles; its base URL is reset before each sheet so relative references resolve
		/// against that sheet.
		/// </summary>
		private CSSParser parserScreen;

		/// <summary>
		/// Receives the default stylesheet with null media; it is pushed and popped together with
		/// cascadeEngine so both element stacks always describe the same element.
		/// </summary>
		public CascadeEngine cascadeEngineDefaults;

		/// <summary>
		/// Receives author stylesheets, imported sheets and inline rules.
		/// </summary>
		public CascadeEngine cascadeEngine;

		private FontCache fontCache;

		private double scale;

		/// <summary>
		/// URLs of sheets already parsed through the circular-reference check; created lazily on
		/// the first such call and never cleared here, so parsing the same URL a second time
		/// returns false.
		/// </summary>
		private Set<string> parsedStyles;

		/// <summary>
		/// Stored from the constructor; it also decides which media the screen parser accepts.
		/// </summary>
		private bool screenMediaEnabled;

		private bool printMediaEnabled;

		private URL baseURL;

		/// <summary>
		/// Assigned by the five-argument ParseStyleSheet; the three-argument overload passes the
		/// current value through.
		/// </summary>
		private int userSpaceWidth;

		private bool omitDefaultStyle;

		private bool keepPhysicalUnits;

		private bool inQuirksMode = false;

		/// <summary>
		/// Evaluated on every Push, so quirks handling can change between elements.
		/// </summary>
		private Func<bool> quirksMode;

		private static string[] nameTable;

		/// <summary>
		/// Creates the parsers and engines and then, unless omitDefaultStyle is set, loads the
		/// bundled default stylesheet; the steps must run in this order because
		/// ParseDefaultStyleSheet uses parser and cascadeEngineDefaults.
		/// </summary>
		public CssRuntime(FontCache fontCache, short debugOn, int userSpaceWidth, double scaleFactor, bool screenMediaEnabled, bool printMediaEnabled, bool omitDefaultStyle, bool keepPhysicalUnits)
		{
			// Holder for generic runtime properties.
			properties = new HashMap<string, object>();
			this.scale = scaleFactor;
			this.debugLevel = debugOn;
			this.fontCache = fontCache;
			this.screenMediaEnabled = screenMediaEnabled;
			this.printMediaEnabled = printMediaEnabled;
			this.omitDefaultStyle = omitDefaultStyle;
			this.keepPhysicalUnits = keepPhysicalUnits;

			// Check quirks mode
			if (fontCache != null && fontCache.fileCache != null && fontCache.fileCache.runtimeProperties != null)
			{
				// A missing property falls back to the off value, so quirks mode is on only when
				// the property equals the on value exactly.
				string modeProp = fontCache.fileCache.runtimeProperties.GetProperty(FileCache.PROP_QUIRKS_MODE, FileCache.QUIRKS_MODE_OFF);
				if (JString.Equals(FileCache.QUIRKS_MODE_ON, modeProp))
				{
					inQuirksMode = true;
				}
			}

			// Failures during setup or default-sheet loading are logged and not rethrown; fields
			// assigned before the failure keep their values and later ones stay null.
			try
			{
				CSSValueNormalizerImpl normalizer = new CSSValueNormalizerImpl(this);
				// Bit 2048 of debugOn is passed as the parser's last argument; the same normalizer
				// instance is shared by both parsers.
				parser = new CSSParser(true, true, userSpaceWidth, (debugOn & 2048) != 0);
				parser.SetValueNormalizer(normalizer);
				parserScreen = new CSSParser(screenMediaEnabled, printMediaEnabled, userSpaceWidth, (debugOn & 2048) != 0);
				parserScreen.SetValueNormalizer(normalizer);
				this.cascadeEngineDefaults = new CascadeEngine();
				this.cascadeEngine = new CascadeEngine();
				// The resource is copied in 1024-byte chunks into memory and decoded as UTF-8
				// before parsing.
				if (!omitDefaultStyle)
				{
					ByteArrayOutputStream bos = new ByteArrayOutputStream();
					sbyte[] buffer = new sbyte[1024];
					int length;
					using (InputStream inputStream = JClass.GetResourceAsStream(typeof(CssRuntime), "html_stylesheet.css"))
					{
						while ((length = inputStream.Read(buffer)) != -1)
						{
							bos.Write(buffer, 0, length);
						}
					}
					string style = JString.NewString(bos.ToByteArray(), StandardCharsets.UTF_8);
					ParseDefaultStyleSheet(style);
					// Parse errors are collected from the default parser only after the sheet is
					// read, and each message is formatted against the same source text.
					if (debugLevel > 0)
					{
						Iterator<object> it = parser.Errors();
						if (it != null && it.HasNext())
						{
							while (it.HasNext())
							{
								CSSParsingError sae = (CSSParsingError)it.Next();
								Log2(8, sae.GetMessage(style));
							}
							Log(8, fontCache.fileCache.errorPolicy, ErrorPolicy.STRICT, "Parsing default CSS error: ");
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log(8, fontCache.fileCache.errorPolicy, ErrorPolicy.NORMAL, JThrowable.GetMessage(ex));
				JThrowable.PrintStackTrace(ex);
			}
		}

		/// <summary>Parse the default CSS stylesheet and cache the results.</summary>
		/// <param name="style">the source text of the style sheet in CSS format.</param>
		public bool ParseDefaultStyleSheet(string style)
		{
			// Checks for termination before parsing, adds the sheet with null media, and returns
			// true whenever no exception escapes.
			fontCache.fileCache.TestTermination();
			long timer = JSystem.CurrentTimeMillis();
			CSSStylesheet result = parser.ReadStylesheet(new StringReader(style));
			cascadeEngineDefaults.Add(result, null);
			if (debugLevel > 0)
			{
				Log2(32, "Parsing default style time=" + (JSystem.CurrentTimeMillis() - timer).ToString() + "ms\n");
			}
			return true;
		}

		public void SetBase(URL base_)
		{
			this.baseURL = base_;
		}

		// ===== Style parsing =====
		/// <summary>Parse a CSS stylesheet and cache the results.</summary>
		/// <param name="style">the source text of the style sheet in CSS format.</param>
		/// <param name="url">the URL of the source for relative references, or {@code null}.</param>
		/// <param name="ind">the inheritance depth code for imported style sheets, or {@code null} if not imported.</param>
		public bool ParseStyleSheet(string style, URL url, string ind)
		{
			// Passes null media, so the resulting rules are added to cascadeEngine without a media
			// restriction.
			return ParseStyleSheet(style, url, null, ind, userSpaceWidth);
		}

		/// <summary>Parse a CSS stylesheet and cache the results.</summary>
		/// <param name="style">the source text of the style sheet in CSS format.</param>
		/// <param name="url">the URL of the source for relative references, or {@code null}.</param>
		/// <param name="media">the collection of media, or {@code null} if not imported.</param>
		/// <param name="ind">the inheritance depth code for imported style sheets, or {@code null} if not imported.</param>
		/// <param name="userSpaceWidth">the user space width.</param>
		/// <returns>false if a circular reference was found, otherwise true.</returns>
		public bool ParseStyleSheet(string style, URL url, Set<object> media, string ind, int userSpaceWidth)
		{
			fontCache.fileCache.TestTermination();
			// Overwrites the stored width, so later calls to the three-argument overload reuse
			// this value.
			this.userSpaceWidth = userSpaceWidth;
			long timer = JSystem.CurrentTimeMillis();
			// Only calls with a null ind take part in the circular check. Imports recurse through
			// the three-argument overload with a null ind, so they are checked too. For example,
			// if A imports B and B imports A, the nested call for A returns false and A is
			// skipped.
			if (ind == null)
			{
				if (parsedStyles == null)
				{
					parsedStyles = new HashSet<string>();
				}
				if (url != null)
				{
					if (parsedStyles.Contains(url.ToString()))
					{
						Log(16, fontCache.fileCache.errorPolicy, ErrorPolicy.STRICT, "Circular reference found to style sheet " + url.ToString());
						return false;
					}
					parsedStyles.Add(url.ToString());
				}
			}
			// The parser's base must match this sheet before reading, because relative url()
			// values are resolved while parsing.
			parserScreen.SetBase(url);
			CSSStylesheet result = parserScreen.ReadStylesheet(new StringReader(style));
			Iterator<object> it = result.Statements();
			// First pass, which is skipped entirely in quirks mode; it removes each handled
			// @import so that the later cascadeEngine.Add sees only the sheet's own rules.
			while (!inQuirksMode && it.HasNext())
			{
				object item = it.Next();
				if (item is ImportRule)
				{
					ImportRule rule = (ImportRule)item;
					Log2(256, "Found @import url = " + rule.url + " media= " + rule.mediaList);
					// An @import without a media list is dropped without being loaded.
					if (rule.mediaList == null)
					{
						it.Remove();
					}
					else
					{
						// The file cache can veto an import URL; a vetoed rule is left in the
						// statement list.
						if (!fontCache.fileCache.IgnoreCSS(rule.url, debugLevel))
						{
							Log2(32, "Detected include url: " + rule.url);
							try
							{
								URL baseURL_bak = this.baseURL;
								URL impURL = null;
								string abs;
								try
								{
									// Resolved against the file cache's base; if resolution
									// throws, the raw rule text is fetched, impURL stays null and
									// baseURL is not changed.
									impURL = new URL(new URL(fontCache.fileCache.base_), rule.url);
									SetBase(impURL);
									abs = impURL.ToString();
								}
								catch (Exception)
								{
									abs = rule.url;
								}
								sbyte[] buffer = fontCache.fileCache.GetBytes(abs, false);
								// A missing or empty resource is logged, the rule is removed, and
								// the loop continues with the next statement.
								if (buffer == null || buffer.Length == 0)
								{
									Log(8, fontCache.fileCache.errorPolicy, ErrorPolicy.NORMAL, "Cannot find stylesheet: " + rule.url);
									it.Remove();
									continue;
								}
								string s = JString.NewString(buffer, StandardCharsets.UTF_8);
								// The import is parsed and added to cascadeEngine with null media
								// before the importing sheet is added, so its rules precede the
								// importer's rules.
								ParseStyleSheet(s, impURL, null);
								SetBase(baseURL_bak);
								it.Remove();
							}
							catch (Exception ex)
							{
								if (debugLevel > 0)
								{
									Log2(32, "Exception when processing style include url = " + rule.url + "\t t=" + (JSystem.CurrentTimeMillis() - timer).ToString() + "ms\n");
									Log(32, fontCache.fileCache.errorPolicy, ErrorPolicy.NORMAL, JThrowable.GetMessage(ex));
								}
							}
							continue;
						}
					}
				}
			}
			// Added only after all imports have been processed, together with the caller's media
			// set.
			cascadeEngine.Add(result, media);
			if (debugLevel > 0 && url != null && JString.IndexOf(url.ToString(), "Java Carte Pd4ml runtime") < 0)
			{
				if (JString.Equals("/", url.GetPath()))
				{
					Log2(32, "Parsing default style time=" + (JSystem.CurrentTimeMillis() - timer).ToString() + "ms\n");
				}
				else
				{
					Log2(32, "Parsing included CSS url = " + url.ToString() + (ind == null ? "" : ind) + "\t t=" + (JSystem.CurrentTimeMillis() - timer).ToString() + "ms\n");
				}
			}
			// Second pass over the same statement list, now without the removed imports, that
			// handles @page and @font-face rules.
			it = result.Statements();
			while (it.HasNext())
			{
				object item = it.Next();
				if (item is PageRule)
				{
					PageRule pageRule = (PageRule)item;
					string selectorType = null;
					// Maps the page pseudo-class to the selector key used by the file cache;
					// @blank keeps its at-sign, and any other or absent pseudo leaves null,
					// meaning a plain @page.
					if (JString.Equals("@first", pageRule.pseudo))
					{
						selectorType = ":first";
					}
					else if (JString.Equals("@left", pageRule.pseudo))
					{
						selectorType = ":left";
					}
					else if (JString.Equals("@right", pageRule.pseudo))
					{
						selectorType = ":right";
					}
					else if (JString.Equals("@blank", pageRule.pseudo))
					{
						selectorType = "@blank";
					}
					PageSize pageFormat = null;
					PageMargins pageMargins = null;
					Iterator<object> props = pageRule.Properties();
					while (props.HasNext())
					{
						string propertyName = (string)props.Next();
						object value = pageRule.Get(propertyName);
						if (JString.Equals(SIZE, propertyName))
						{
							// size property
							CSSValue[] values;
							// size may hold one value or a list; both cases are normalised to an
							// array so values[0] is always the first token.
							if (value is CSSValueList)
							{
								values = ((CSSValueList)value).values;
							}
							else
							{
								values = new CSSValue[1] { (CSSValue)value };
							}
							Type pageSizeClass = typeof(PageSize);
							try
							{
								// The first token is upper-cased with the root locale and hyphens
								// become underscores; for example a-b becomes A_B, and the result
								// is read by reflection as a field of PageSize.
								string constant = JString.ToUpperCase(values[0].ToString(), Locale.ROOT);
								constant = JString.Replace(constant, '-', '_');
								pageFormat = (PageSize)JClass.GetField(pageSizeClass, constant).Get(this);
								// Only a second value of "LANDSCAPE", in any letter case, rotates
								// the size. The comparison is made against the raw value
								// text.
								if (values.Length > 1 && JString.EqualsIgnoreCase("LANDSCAPE", values[1].ToString()))
								{
									pageFormat = pageFormat.Rotate();
								}
							}
							catch (Exception ex)
							{
								// Probable dimensions
								float dimW = 0f;
								float dimH = 0f;
								if (values[0] is CSSLength)
								{
									object output = FlattenValue(null, values[0]);
									if (output is Length)
									{
										dimW = ((Length)output).ComputeValue(1f, null);
										dimH = dimW;
									}
								}
								if (values.Length > 1 && values[1] is CSSLength)
								{
									object output = FlattenValue(null, values[1]);
									if (output is Length)
									{
										dimH = ((Length)output).ComputeValue(1f, null);
									}
								}
								// Lengths are computed with a base of 1 and the result is always
								// tagged as pixels.
								pageFormat = new PageSize(dimW, dimH, Dimensions.Units.PX);
							}
						}
						// Page margins
						else if (JString.Equals("margin-left", propertyName))
						{
							// The first margin side seen creates PageMargins with zero for the
							// other sides; the constructor order is left, top, right, bottom. A
							// value that is not a Length counts as 0.
							float marg = value is Length ? ((Length)value).ComputeValue(1f, null) : 0f;
							if (pageMargins == null)
							{
								pageMargins = new PageMargins(marg, 0f, 0f, 0f);
							}
							else
							{
								pageMargins.left = marg;
							}
						}
						else if (JString.Equals("margin-right", propertyName))
						{
							float marg = value is Length ? ((Length)value).ComputeValue(1f, null) : 0f;
							if (pageMargins == null)
							{
								pageMargins = new PageMargins(0f, 0f, marg, 0f);
							}
							else
							{
								pageMargins.right = marg;
							}
						}
						else if (JString.Equals("margin-top", propertyName))
						{
							float marg = value is Length ? ((Length)value).ComputeValue(1f, null) : 0f;
							if (pageMargins == null)
							{
								pageMargins = new PageMargins(0f, marg, 0f, 0f);
							}
							else
							{
								pageMargins.top = marg;
							}
						}
						else if (JString.Equals("margin-bottom", propertyName))
						{
							float marg = value is Length ? ((Length)value).ComputeValue(1f, null) : 0f;
							if (pageMargins == null)
							{
								pageMargins = new PageMargins(0f, 0f, 0f, marg);
							}
							else
							{
								pageMargins.bottom = marg;
							}
						}
					}
					// Size and margins are registered separately under the same selector key, and
					// only when the rule declared them.
					if (pageFormat != null)
					{
						fontCache.fileCache.AddPageFormatFromCSS(pageFormat, selectorType);
					}
					if (pageMargins != null)
					{
						fontCache.fileCache.AddPageMarginsFromCSS(pageMargins, selectorType);
					}
				}
				else if (item is FontFaceRule)
				{
					FontFaceRule fontRule = (FontFaceRule)item;
					string family = null;
					string source = null;
					bool bold = false;
					bool italic = false;
					// Defaults to 400 when font-weight is absent; bold and italic stay false
					// unless declared.
					int weight = 400;
					string fallback = null;
					string fileName = null;
					string script = null;
					string[] urlFunctions = null;
					Iterator<object> props = fontRule.Properties();
					while (props.HasNext())
					{
						string propertyName = (string)props.Next();
						object value = fontRule.Get(propertyName);
						if (JString.Equals(FONT_FAMILY, propertyName))
						{
							family = value.ToString();
						}
						else if (JString.Equals(FONT_WEIGHT, propertyName))
						{
							// bold or bolder sets weight 700. A numeric weight sets bold only when
							// it is a multiple of 100 above 500: 600 is bold, while 500 and 550
							// keep only the number. A non-numeric value other than normal gives
							// weight 0.
							if (JString.Equals(BOLD, value) || JString.Equals(BOLDER, value))
							{
								bold = true;
								weight = 700;
							}
							else if (value != null)
							{
								try
								{
									int tyWeight = JavaCast.ToInt(JFloat.ParseFloat(value.ToString()));
									if (tyWeight % 100 == 0 && tyWeight > 500)
									{
										bold = true;
									}
									weight = tyWeight;
								}
								catch (NumberFormatException)
								{
									weight = JString.Equals(NORMAL, value.ToString()) ? 400 : 0;
								}
							}
						}
						else if (JString.Equals(FONT_STYLE, propertyName))
						{
							if (JString.Equals(ITALIC, value) || JString.Equals(OBLIQUE, value))
							{
								italic = true;
							}
						}
						else if (JString.Equals("fallback", propertyName))
						{
							fallback = value.ToString();
						}
						else if (JString.Equals("font-filename", propertyName))
						{
							fileName = value.ToString();
						}
						else if (JString.Equals(SRC, propertyName))
						{
							// A single url() becomes the source. A bare string is used only when
							// it does not end in .ttf, .otf or .woff. local() names accumulate
							// into script, separated by commas. A list is split into triplets by
							// GetURLfunctions.
							object ty = fontRule.Get(propertyName);
							if (ty is CSSURL)
							{
								source = ((CSSURL)ty).GetURI();
							}
							else if (ty is string)
							{
								string srcString = (string)ty;
								if (!IsARecognizedFontType(srcString))
								{
									source = srcString;
								}
							}
							else if (ty is CSSFunction)
							{
								CSSFunction srcDecl = (CSSFunction)ty;
								if (JString.EqualsIgnoreCase("local", srcDecl.ident))
								{
									if (srcDecl.params_ != null)
									{
										StringBuilder scriptStr = new StringBuilder(script == null ? "" : script + ", ");
										foreach (CSSValue value2 in srcDecl.params_)
										{
											scriptStr.Append(value2.ToString()).Append(' ');
										}
										script = scriptStr.ToString();
									}
								}
							}
							else if (ty is CSSValueList)
							{
								urlFunctions = GetURLfunctions((CSSValueList)ty);
							}
						}
					}
					// The array holds triplets of source, local names and format. Each triplet
					// whose format is null or TrueType-like registers the font, then clears source
					// and script so the final block below does not add the last one again.
					if (urlFunctions != null)
					{
						int i = 0;
						while (urlFunctions != null && i < urlFunctions.Length)
						{
							source = urlFunctions[i++];
							script = urlFunctions[i++];
							string fm = urlFunctions[i++];
							if (fm == null || IsARecognizedTrueTypeFontType(fm))
							{
								if (family != null)
								{
									if (source != null || script != null)
									{
										string fontUrl = source == null ? null : new URL(baseURL, source).ToString();
										Log2(32, "Add downloadable font-family: " + family + " with src: " + fontUrl);
										fontCache.AddFont(family, script, bold, italic, fontUrl, fallback, fileName, weight);
										source = null;
										script = null;
									}
								}
							}
						}
					}
					// Covers single-valued src declarations and any triplet left unregistered,
					// such as one skipped because no family was set.
					if (family != null)
					{
						if (source != null || script != null)
						{
							string fontUrl = source == null ? null : new URL(baseURL, source).ToString();
							Log2(32, "Add downloadable font-family: " + family + " with src: " + fontUrl);
							fontCache.AddFont(family, script, bold, italic, fontUrl, fallback, fileName, weight);
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Lower-cases the text, cuts it at the first '?' or '#', and checks the extension; for
		/// example Font.TTF?v=2#x becomes font.ttf and is recognised.
		/// </summary>
		private static bool IsARecognizedFontType(string d)
		{
			string f = JString.ToLowerCase(d, Locale.ROOT);
			int end = JString.Length(f);
			foreach (char c in new char[2] { '?', '#' })
			{
				if (JString.IndexOf(f, c) >= 0)
				{
					end = JMath.Min(end, JString.IndexOf(f, c));
				}
			}
			f = JString.Substring(f, 0, end);
			return JString.EndsWith(f, ".ttf") || JString.EndsWith(f, ".otf") || JString.EndsWith(f, ".woff");
		}

		private bool IsARecognizedTrueTypeFontType(string d)
		{
			// Six format names compared without regard to case; woff is not among them.
			return JString.EqualsIgnoreCase("truetype", d) || JString.EqualsIgnoreCase("ttf", d) || JString.EqualsIgnoreCase("opentype", d) || JString.EqualsIgnoreCase("otf", d) || JString.EqualsIgnoreCase("truetype-aat", d) || JString.EqualsIgnoreCase("aat", d);
		}

		/// <summary>
		/// Walks the values left to right while keeping the current URL, local names and format. A
		/// quoted string flushes the current triplet if a URL is set. A format() outside the
		/// TrueType family clears the URL. A nested list contributes only the first triplet of its
		/// own result. The current state is always appended at the end, so the length is a multiple
		/// of three.
		/// </summary>
		private string[] GetURLfunctions(CSSValueList value)
		{
			string e = null;
			string f = null;
			string g = null;
			CSSValue[] f1 = value.values;
			List<string> array = new ArrayList<string>();
			foreach (CSSValue v in f1)
			{
				if (v is CSSURL)
				{
					// For example, url(a.ttf) format(truetype) gives the URL here and the format
					// below, and the final append returns [a.ttf, null, truetype].
					e = ((CSSURL)v).GetURI();
				}
				else if (v is CSSQuotedString)
				{
					if (e != null)
					{
						array.Add(e);
						array.Add(f);
						array.Add(g);
					}
				}
				else if (v is CSSFunction)
				{
					CSSFunction srcDecl = (CSSFunction)v;
					if (JString.EqualsIgnoreCase("local", srcDecl.ident))
					{
						if (srcDecl.params_ != null)
						{
							StringBuilder scriptStr = new StringBuilder(f == null ? "" : f + ", ");
							foreach (CSSValue value2 in srcDecl.params_)
							{
								scriptStr.Append(value2.ToString()).Append(' ');
							}
							f = scriptStr.ToString();
						}
					}
					else if (JString.EqualsIgnoreCase("format", srcDecl.ident))
					{
						if (srcDecl.params_ != null)
						{
							StringBuilder scriptStr = new StringBuilder();
							foreach (CSSValue value2 in srcDecl.params_)
							{
								scriptStr.Append(value2.ToString()).Append(' ');
							}
							g = JString.Trim(scriptStr.ToString());
							if (!IsARecognizedTrueTypeFontType(g))
							{
								e = null;
							}
						}
					}
				}
				else if (v is CSSValueList)
				{
					string[] valueArray = GetURLfunctions((CSSValueList)v);
					e = valueArray[0];
					// The nested URL and format replace the current ones, while its local names
					// are appended after a comma.
					f = valueArray[1] == null ? f : f + ", " + valueArray[1];
					g = valueArray[2];
				}
			}
			array.Add(e);
			array.Add(f);
			array.Add(g);
			return array.ToArray(new string[array.Size()]);
		}

		// ===== Inline style parsing =====
		public bool ReadInlineStyle(string style, CascadeEngine engine)
		{
			// Null or blank text is accepted without effect. The trimmed, interned text is the
			// cache key in the given engine, so identical style attributes are parsed only once.
			// The rule is always applied to cascadeEngine.
			if (style == null)
			{
				return true;
			}
			string s = JString.Intern(JString.Trim(style));
			if (JString.Equals("", s))
			{
				return true;
			}
			InlineRule rule = engine.GetCachedStyle(s);
			if (rule == null)
			{
				rule = parserScreen.ReadInlineStyle(s);
				engine.AddCachedStyle(s, rule);
			}
			cascadeEngine.ApplyInlineRule(rule);
			return true;
		}

		// ===== Quirks mode =====
		public void SetQuirksMode(Func<bool> quirksMode)
		{
			this.quirksMode = quirksMode;
		}

		// ===== Tag push/pop =====
		public void Push(HtmlTag tag, Attributes htmlAttributes)
		{
			Push(tag, htmlAttributes, false);
		}

		public void Push(HtmlTag tag, Attributes htmlAttributes, bool detached)
		{
			// Bit 2 marks a detached element and bit 4 marks quirks handling; for example, a
			// detached element in quirks mode gives 6.
			int handling = (detached ? 2 : 0) | (quirksMode != null && Functional.GetAsBoolean(quirksMode) ? 4 : 0);
			SMap attributes;
			// Elements without attributes get an empty map, so the engines never receive null.
			if (htmlAttributes == null)
			{
				attributes = new SMap();
			}
			else
			{
				attributes = new SMapAttributesAdapter(htmlAttributes);
			}
			try
			{
				// The element is pushed on both engines so their stacks stay aligned; each Push
				// must be matched by one Pop.
				cascadeEngineDefaults.PushElement("", tag.ToString(), attributes, handling);
				cascadeEngine.PushElement("", tag.ToString(), attributes, handling);
			}
			catch (CSSFormatException e)
			{
				// Shouldn't happen
			}
		}

		public void Pop()
		{
			// Pops both engines, the same pair that Push fills.
			cascadeEngineDefaults.PopElement();
			cascadeEngine.PopElement();
		}

		public HashMap<string, object> GetStyle(string localStyle)
		{
			// Reads from the author engine; GetDefaultStyle passes a null inline style to the
			// defaults engine.
			return GetInlineStyleProperties(localStyle, cascadeEngine);
		}

		public HashMap<string, object> GetDefaultStyle()
		{
			return GetInlineStyleProperties(null, cascadeEngineDefaults);
		}

		public void ResetStyleCaches()
		{
			// Clears the cached styles of both engines so later lookups parse again.
			cascadeEngineDefaults.ResetCachedStyles();
			cascadeEngine.ResetCachedStyles();
		}

		// ===== Values and units =====
		private LengthFactory GetLengthFactory()
		{
			return fontCache.GetLengthFactory();
		}

		public Map<string, object> GetPseudoElementStyle(string name)
		{
			return GetPseudoElementStyle(name, cascadeEngine);
		}

		private Map<string, object> GetPseudoElementStyle(string name, CascadeEngine ce)
		{
			// Reads the cascaded property set for the named pseudo-element on the current element.
			// Only values wrapped in CSSImportant are unwrapped, and they are flattened only when
			// the unwrapped value is a CSSValue; all other values are copied as they are.
			InlineRule map = ce.GetCascadeResult().GetProperties().GetPropertySetForPseudoElement(name);
			Map<string, object> result = new HashMap<string, object>();
			Iterator<object> it = map.Properties();
			while (it.HasNext())
			{
				string prop = (string)it.Next();
				object value = map.Get(prop);
				if (value is CSSImportant)
				{
					value = ((CSSImportant)value).GetValue();
					if (value is CSSValue)
					{
						value = FlattenValue(name, (CSSValue)value);
					}
				}
				result.Put(prop, value);
			}
			return result;
		}
	}
}
