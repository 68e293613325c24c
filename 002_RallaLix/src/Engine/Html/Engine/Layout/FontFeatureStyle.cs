/*
 * Builds, from a computed style, a map of OpenType feature tags to integer settings, plus a
 * language system and a kerning mode; Key turns all three into one string. Of first seeds every
 * default feature with 1. The Apply helpers then add or overwrite tags in a fixed order, so a
 * later step wins over an earlier one for the same tag. The explicit feature settings come after
 * the variant helpers, and the kerning-off entry comes after them all. Keywords and
 * FeatureValuesFor prepare the helpers' input, and Lang with OpenTypeLanguage resolves the
 * language through a static table that is built once.
 */
using System;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

#nullable enable
namespace RallaLix.Engine.Html.Engine.Layout
{
	/// <summary>
	/// Resolves the OpenType feature settings of a
	/// <see cref="ComputedStyle"/>
	/// for use with a
	/// <see cref="RallaLix.Engine.Fonts.FeatureFont"/>: the default features, the
	/// <c>font-variant-*</c> properties, <c>font-feature-settings</c>,
	/// <c>font-kerning</c> and the language system.
	/// </summary>
	public sealed class FontFeatureStyle
	{
		/// <summary>Explicit OpenType tag requests: tag to 0/1 or another value.</summary>
		public readonly Map<string, int?> features = new TreeMap<string, int?>();

		/// <summary>An explicit language system, may be null.</summary>
		public string language;

		/// <summary>
		/// 0 for <c>font-kerning: none</c>; otherwise -1: default (on); 1: explicit
		/// <c>normal</c>
		/// </summary>
		public int kerning = -1;

		/// <summary>Whether the style leaves the font's default shaping unchanged.</summary>
		/// <returns>true if only the default features are on and neither a language nor disabled kerning is set</returns>
		public bool IsDefault()
		{
			// An explicit language or disabled kerning changes shaping, so either one makes the
			// style non-default before any feature is checked; kerning of 1 alone does not.
			if (language != null || kerning == 0)
			{
				return false;
			}
			// Every entry must match its default: default features must be 1 and any other tag
			// must be 0. A default feature switched off, or any added tag set to 1, makes the
			// style non-default.
			foreach (Map.Entry<string, int?> entry in features.EntrySet())
			{
				if (IsDefaultFeature(entry.GetKey()) ? entry.GetValue().Value != 1 : entry.GetValue().Value != 0)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Linear search, by string equality, through the font's default feature list.
		/// </summary>
		private static bool IsDefaultFeature(string tag)
		{
			foreach (string name in RallaLix.Engine.Fonts.FeatureFont.DEFAULT_FEATURES)
			{
				if (JString.Equals(name, tag))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>Cache key which includes all styling aspects of the resolver.</summary>
		/// <returns>cache key which includes all styling aspects of the resolver.</returns>
		public string Key()
		{
			// features is a TreeMap, so entries come out sorted by tag and equal settings give the
			// same text whatever order they were put in; for example {a=1, b=0} always starts the
			// key with "a=1,b=0,".
			StringBuilder key = new StringBuilder();
			foreach (Map.Entry<string, int?> entry in features.EntrySet())
			{
				key.Append(entry.GetKey()).Append('=').Append(entry.GetValue()).Append(',');
			}
			// The two fixed separators keep the language and the kerning parts apart from the
			// feature list and from each other.
			return key.Append(baa.bgq.amk()).Append(language).Append(baa.bgq.amL()).Append(kerning)
				.ToString();
		}

		/// <summary>Gets the feature settings of the given text style.</summary>
		/// <param name="s">a text style</param>
		/// <param name="featureValues">the document's feature values by lower-case font family, may be null</param>
		public static RallaLix.Engine.Html.Engine.Layout.FontFeatureStyle Of(RallaLix.Engine.Html.Engine.Css.ComputedStyle s, Map<string, Map<string, Map<string, int[]>>> featureValues)
		{
			FontFeatureStyle style = new FontFeatureStyle();
			// Seeding every default feature with 1 means later helpers only need to override or
			// add tags.
			foreach (string name in RallaLix.Engine.Fonts.FeatureFont.DEFAULT_FEATURES)
			{
				style.features.Put(name, 1);
			}
			// The helpers below all write into the same map and Put replaces an existing tag, so
			// the order of these calls decides which setting wins.
			ApplyLigatures(style, Keywords(s.Get(baa.bgq.aml())));
			ApplyCaps(style, s.Keyword(baa.bgq.aMg()));
			ApplyNumeric(style, Keywords(s.Get(baa.bgq.amM())));
			// One position keyword turns on one tag and another turns on a different tag; any
			// other value adds nothing.
			string position = s.Keyword(baa.bgq.amm());
			if (JString.Equals(position, baa.bgq.gw()))
			{
				style.features.Put(baa.bgq.ahe(), 1);
			}
			else
			{
				if (JString.Equals(position, baa.bgq.mU()))
				{
					style.features.Put(baa.bgq.ahE(), 1);
				}
			}
			ApplyEastAsian(style, Keywords(s.Get(baa.bgq.amN())));
			// The alternate value tables come from the first font family that has any; without
			// tables, named alternates resolve to nothing.
			ApplyAlternates(style, s.Get(baa.bgq.amn()), FeatureValuesFor(s, featureValues));
			ApplyFeatureSettings(style, s.Get(baa.bgq.amO()));
			string kerningKeyword = s.Keyword(baa.bgq.amo());
			// Kerning becomes 0 or 1 when one of two keywords matches, and stays -1 (default on)
			// for anything else.
			style.kerning = JString.Equals(kerningKeyword, baa.bgq.jB()) ? 0 : JString.Equals(kerningKeyword, baa.bgq.akc()) ? 1 : -1;
			// Disabled kerning is also written into the map as a tag set to 0. This runs after
			// ApplyFeatureSettings, so it overrides an explicit setting of that tag.
			if (style.kerning == 0)
			{
				style.features.Put(baa.bgq.amP(), 0);
			}
			string languageKeyword = s.Keyword(baa.bgq.amp());
			CssValue languageValue = s.Get(baa.bgq.amp());
			// A string value is used directly: a fixed suffix is appended and the result is cut to
			// its first four characters, so a five-character value loses its last character.
			if (languageValue is CssValue.Str str)
			{
				string tag = str.value;
				style.language = JString.Substring(tag + baa.bgq.amQ(), 0, 4);
			}
			else
			{
				// An empty keyword, or the one matching keyword, falls back to the document
				// language found by Lang; other keywords leave language null.
				if (JString.IsEmpty(languageKeyword) || JString.Equals(languageKeyword, baa.bgq.akc()))
				{
					// the document language
					style.language = OpenTypeLanguage(Lang(s));
				}
			}
			return style;
		}

		/// <summary>
		/// Keywords are applied in list order, so a later keyword can undo an earlier one for the
		/// same tag.
		/// </summary>
		private static void ApplyLigatures(RallaLix.Engine.Html.Engine.Layout.FontFeatureStyle style, List<string> keywords)
		{
			foreach (string keyword in keywords)
			{
				if (JString.Equals(keyword, baa.bgq.jB()))
				{
					// One keyword switches all five ligature tags off at once.
					foreach (string tag in new string[]
						{
							baa.bgq.aHS(), baa.bgq.aHs(), baa.bgq.aHu(), baa.bgq.aHt(), baa.bgq.ahb()
						})
					{
						style.features.Put(tag, 0);
					}
				}
				else
				{
					if (JString.Equals(keyword, baa.bgq.amq()) || JString.Equals(keyword, baa.bgq.amR()))
					{
						// Each pair holds an on form and an off form. The off form is recognised
						// by a shared prefix and gives 0, otherwise 1, and both tags of the pair
						// get that value.
						int value = !JString.StartsWith(keyword, baa.bgq.amr()) ? 1 : 0;
						style.features.Put(baa.bgq.aHS(), value);
						style.features.Put(baa.bgq.aHs(), value);
					}
					else
					{
						if (JString.Equals(keyword, baa.bgq.amS()) || JString.Equals(keyword, baa.bgq.ams()))
						{
							style.features.Put(baa.bgq.aHu(), JString.StartsWith(keyword, baa.bgq.amr()) ? 0 : 1);
						}
						else
						{
							if (JString.Equals(keyword, baa.bgq.amT()) || JString.Equals(keyword, baa.bgq.amt()))
							{
								style.features.Put(baa.bgq.aHt(), JString.StartsWith(keyword, baa.bgq.amr()) ? 0 : 1);
							}
							else
							{
								if (JString.Equals(keyword, baa.bgq.amU()) || JString.Equals(keyword, baa.bgq.amu()))
								{
									style.features.Put(baa.bgq.ahb(), JString.StartsWith(keyword, baa.bgq.amr()) ? 0 : 1);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Takes a single keyword. The first match sets one or two tags to 1 and returns, so at
		/// most one branch applies; a keyword matching none adds nothing.
		/// </summary>
		private static void ApplyCaps(RallaLix.Engine.Html.Engine.Layout.FontFeatureStyle style, string keyword)
		{
			if (JString.Equals(keyword, baa.bgq.aMh()))
			{
				style.features.Put(baa.bgq.ahC(), 1);
				return;
			}
			if (JString.Equals(keyword, baa.bgq.aMI()))
			{
				style.features.Put(baa.bgq.ahC(), 1);
				style.features.Put(baa.bgq.ahD(), 1);
				return;
			}
			if (JString.Equals(keyword, baa.bgq.aMi()))
			{
				style.features.Put(baa.bgq.ahc(), 1);
				return;
			}
			if (JString.Equals(keyword, baa.bgq.aMJ()))
			{
				style.features.Put(baa.bgq.ahc(), 1);
				style.features.Put(baa.bgq.ahd(), 1);
				return;
			}
			if (JString.Equals(keyword, baa.bgq.aMj()))
			{
				style.features.Put(baa.bgq.aMK(), 1);
				return;
			}
			if (JString.Equals(keyword, baa.bgq.aMH()))
			{
				style.features.Put(baa.bgq.amV(), 1);
			}
		}

		/// <summary>
		/// Each recognised keyword maps to exactly one tag set to 1, and unrecognised keywords are
		/// skipped. Nothing is set to 0, so two opposing keywords in the list would both be turned
		/// on.
		/// </summary>
		private static void ApplyNumeric(RallaLix.Engine.Html.Engine.Layout.FontFeatureStyle style, List<string> keywords)
		{
			foreach (string keyword in keywords)
			{
				string tag = JString.Equals(keyword, baa.bgq.amv()) ? baa.bgq.aHX()
					: JString.Equals(keyword, baa.bgq.amW()) ? baa.bgq.aHw()
					: JString.Equals(keyword, baa.bgq.amw()) ? baa.bgq.aHZ()
					: JString.Equals(keyword, baa.bgq.amX()) ? baa.bgq.aHy()
					: JString.Equals(keyword, baa.bgq.amx()) ? baa.bgq.aNa()
					: JString.Equals(keyword, baa.bgq.amY()) ? baa.bgq.aNA()
					: JString.Equals(keyword, baa.bgq.amy()) ? baa.bgq.amz()
					: JString.Equals(keyword, baa.bgq.amZ()) ? baa.bgq.Uf()
					: null;
				if (tag != null)
				{
					style.features.Put(tag, 1);
				}
			}
		}

		/// <summary>
		/// Same pattern as ApplyNumeric: each recognised keyword sets one tag to 1, and the rest
		/// are skipped.
		/// </summary>
		private static void ApplyEastAsian(RallaLix.Engine.Html.Engine.Layout.FontFeatureStyle style, List<string> keywords)
		{
			foreach (string keyword in keywords)
			{
				string tag = JString.Equals(keyword, baa.bgq.aNB()) ? baa.bgq.aNJ()
					: JString.Equals(keyword, baa.bgq.aNb()) ? baa.bgq.aNi()
					: JString.Equals(keyword, baa.bgq.aNC()) ? baa.bgq.aNI()
					: JString.Equals(keyword, baa.bgq.aNc()) ? baa.bgq.aNh()
					: JString.Equals(keyword, baa.bgq.aND()) ? baa.bgq.aNH()
					: JString.Equals(keyword, baa.bgq.aNd()) ? baa.bgq.aNg()
					: JString.Equals(keyword, baa.bgq.aNE()) ? baa.bgq.aNG()
					: JString.Equals(keyword, baa.bgq.aNe()) ? baa.bgq.aNf()
					: JString.Equals(keyword, baa.bgq.aNF()) ? baa.bgq.aNF()
					: null;
				if (tag != null)
				{
					style.features.Put(tag, 1);
				}
			}
		}

		/// <summary>
		/// Bare keywords are compared ignoring case. Functions resolve their arguments through the
		/// family's named value tables, and an argument whose name is not in the table adds
		/// nothing.
		/// </summary>
		private static void ApplyAlternates(RallaLix.Engine.Html.Engine.Layout.FontFeatureStyle style, RallaLix.Engine.Html.Engine.Css.CssValue value, Map<string, Map<string, int[]>> valueTables)
		{
			foreach (CssValue part in global::RallaLix.Engine.Html.Engine.Css.ShorthandExpander.Parts(value))
			{
				if (part is CssValue.Keyword keyword)
				{
					if (JString.EqualsIgnoreCase(keyword.value, baa.bgq.aNj()))
					{
						style.features.Put(baa.bgq.aNK(), 1);
					}
				}
				else
				{
					if (part is CssValue.Function function)
					{
						string tableName = JString.Equals(function.name, baa.bgq.aNk())
							? baa.bgq.aNk() : JString.Equals(function.name, baa.bgq.aNL()) ? baa.bgq.aNL() : function.name;
						// The table is looked up under the function's name; with no tables, or no
						// table of that name, the whole function is skipped.
						Map<string, int[]> table = valueTables == null ? null : valueTables.Get(tableName);
						if (table != null)
						{
							foreach (CssValue arg in function.args)
							{
								// Only keyword and string arguments carry a name. Names are
								// lower-cased with the English locale, so table keys must be lower
								// case to match.
								string valueName = arg is CssValue.Keyword ? ((CssValue.Keyword)arg).value :
									arg is CssValue.Str ? ((CssValue.Str)arg).value : null;
								int[] codes = valueName == null ? null : table.Get(JString.ToLowerCase(valueName, Locale.ENGLISH));
								if (codes != null && codes.Length > 0)
								{
									if (JString.Equals(function.name, baa.bgq.aNk()))
									{
										// This function turns every code from 1 to 20 into its own
										// formatted tag set to 1, and drops other codes; codes {2,
										// 25} yield only the tag built from 2.
										foreach (int code in codes)
										{
											if (code >= 1 && code <= 20)
											{
												style.features.Put(JString.Format(Locale.ROOT, baa.bgq.aNl(), code), 1);
											}
										}
									}
									else
									{
										if (JString.Equals(function.name, baa.bgq.aNL()))
										{
											// Here only the first code, if it lies between 1 and
											// 99, picks the formatted tag, and the second code, if
											// any, is its setting; codes {3, 2} set the tag for 3
											// to 2, while {3} sets it to 1.
											if (codes[0] >= 1 && codes[0] <= 99)
											{
												style.features.Put(JString.Format(Locale.ROOT, baa.bgq.aNM(), codes[0]), codes.Length > 1 ? codes[1] : 1);
											}
										}
										else
										{
											// The remaining known functions each map to one fixed
											// tag set to the first code; unknown function names
											// are ignored.
											string tag = JString.Equals(function.name, baa.bgq.aNm()) ? baa.bgq.aNQ()
												: JString.Equals(function.name, baa.bgq.aNN()) ? baa.bgq.aNp()
												: JString.Equals(function.name, baa.bgq.aNn()) ? baa.bgq.aNP()
												: JString.Equals(function.name, baa.bgq.aNO()) ? baa.bgq.aNo()
												: null;
											if (tag != null)
											{
												style.features.Put(tag, codes[0]);
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		private static void ApplyFeatureSettings(RallaLix.Engine.Html.Engine.Layout.FontFeatureStyle style, RallaLix.Engine.Html.Engine.Css.CssValue value)
		{
			// Each layer is one setting. Its first part must be a string of exactly four
			// characters, otherwise the layer is skipped.
			foreach (CssValue layer in global::RallaLix.Engine.Html.Engine.Css.ShorthandExpander.Layers(value))
			{
				List<CssValue> parts = global::RallaLix.Engine.Html.Engine.Css.ShorthandExpander.Parts(layer);
				if (!parts.IsEmpty() && parts.Get(0) is CssValue.Str tagValue)
				{
					string tag = tagValue.value;
					if (JString.Length(tag) == 4)
					{
						// The setting defaults to 1. A number is converted to int and clamped at
						// 0, so -3 gives 0. A keyword gives 0 when it matches one keyword ignoring
						// case, and 1 otherwise.
						int setting = 1;
						if (parts.Size() > 1)
						{
							CssValue second = parts.Get(1);
							if (second is CssValue.Num num)
							{
								setting = JMath.Max(0, JavaCast.ToInt(num.value));
							}
							else
							{
								if (second is CssValue.Keyword keyword)
								{
									setting = !JString.EqualsIgnoreCase(keyword.value, baa.bgq.aNq()) ? 1 : 0;
								}
							}
						}
						style.features.Put(tag, setting);
					}
				}
			}
		}

		/// <summary>
		/// Non-keyword parts are dropped, and keywords are lower-cased with the English locale so
		/// the source's letter case does not affect matching.
		/// </summary>
		private static List<string> Keywords(RallaLix.Engine.Html.Engine.Css.CssValue value)
		{
			List<string> keywords = new ArrayList<string>(2);
			foreach (CssValue part in global::RallaLix.Engine.Html.Engine.Css.ShorthandExpander.Parts(value))
			{
				if (part is CssValue.Keyword keyword)
				{
					keywords.Add(JString.ToLowerCase(keyword.value, Locale.ENGLISH));
				}
			}
			return keywords;
		}

		private static Map<string, Map<string, int[]>> FeatureValuesFor(RallaLix.Engine.Html.Engine.Css.ComputedStyle style,
			Map<string, Map<string, Map<string, int[]>>> featureValues)
		{
			// Returns null early for no tables. Otherwise the style's families are tried in order,
			// lower-cased, and the first family with tables wins.
			if (featureValues == null || featureValues.IsEmpty())
			{
				return null;
			}
			foreach (string family in style.FontFamilies())
			{
				Map<string, Map<string, int[]>> tables = featureValues.Get(JString.ToLowerCase(family, Locale.ENGLISH));
				if (tables != null)
				{
					return tables;
				}
			}
			return null;
		}

		/// <summary>
		/// The
		/// <c>lang</c>
		/// attribute of the element or one of its ancestors, null if none.
		/// </summary>
		/// <param name="s">a style</param>
		public static string Lang(RallaLix.Engine.Html.Engine.Css.ComputedStyle s)
		{
			// Starts at the element itself and moves up to ancestors. On each element one
			// attribute is tried before another, and an empty value counts as missing; with no
			// element at all the result is null.
			for (RallaLix.Engine.Html.Engine.Dom.Element e = s.GetElement(); e != null; e = e.GetParentElement())
			{
				string value = e.GetAttribute(baa.bgq.HD());
				if (value == null || JString.IsEmpty(value))
				{
					value = e.GetAttribute(baa.bgq.aNR());
				}
				if (value != null && !JString.IsEmpty(value))
				{
					return value;
				}
			}
			return null;
		}

		/// <summary>A language tag mapped to a four letter OpenType language system tag.</summary>
		/// <param name="lang">
		/// a
		/// <c>lang</c>
		/// value
		/// </param>
		/// <returns>four letter OpenType language system tag</returns>
		public static string OpenTypeLanguage(string lang)
		{
			// A null language maps to null, which leaves the style without a language system.
			if (lang == null)
			{
				return null;
			}
			// Lower-casing and turning underscores into hyphens lets both separator styles match
			// the same rules.
			string tag = JString.Replace(JString.ToLowerCase(lang, Locale.ENGLISH), '_', '-');
			// Tags with one particular prefix are resolved from their later subtags to one of
			// three fixed results instead of through the table.
			if (JString.StartsWith(tag, baa.bgq.aCd()))
			{
				if (JString.Contains(tag, baa.bgq.aNr()) || JString.EndsWith(tag, baa.bgq.aNS()) || JString.EndsWith(tag, baa.bgq.aNs()) || JString.EndsWith(tag, baa.bgq.aNT()))
				{
					return (JString.EndsWith(tag, baa.bgq.aNs()) || JString.EndsWith(tag, baa.bgq.aNT())) ? baa.bgq.aNU() : baa.bgq.aNt();
				}
				return baa.bgq.aNu();
			}
			// Otherwise only the primary subtag before the first hyphen is looked up, so "xx-yy"
			// uses "xx"; a subtag missing from the table gives null.
			int dash = JString.IndexOf(tag, '-');
			string primary = dash < 0 ? tag : JString.Substring(tag, 0, dash);
			return openTypeLanguages.Get(primary);
		}

		/// <summary>
		/// Maps a primary language subtag to an OpenType language system tag; it is filled once, by
		/// the static constructor.
		/// </summary>
		private static readonly Map<string, string> openTypeLanguages;

		static FontFeatureStyle()
		{
			openTypeLanguages = new HashMap<string, string>();
			// A flat array of key, value, key, value; the loop below reads i + 1, so the array
			// must have an even length.
			string[] pairs = new string[]
				{
					baa.bgq.aNV(), baa.bgq.aNv(), baa.bgq.aCl(), baa.bgq.aNW(), baa.bgq.aNw(), baa.bgq.aNX(),
					baa.bgq.aNx(), baa.bgq.aNY(), baa.bgq.aNy(), baa.bgq.aNZ(), baa.bgq.aNz(), baa.bgq.anA(),
					baa.bgq.ana(), baa.bgq.anB(), baa.bgq.wZ(), baa.bgq.anb(), baa.bgq.aAa(), baa.bgq.anC(),
					baa.bgq.jo(), baa.bgq.anc(), baa.bgq.aCI(), baa.bgq.anD(), baa.bgq.aCh(), baa.bgq.@and(),
					baa.bgq.aCH(), baa.bgq.anE(), baa.bgq.aCG(), baa.bgq.ane(), baa.bgq.anF(), baa.bgq.anf(),
					baa.bgq.aCg(), baa.bgq.anG(), baa.bgq.ang(), baa.bgq.anH(), baa.bgq.anh(), baa.bgq.anI(),
					baa.bgq.ani(), baa.bgq.anJ(), baa.bgq.uK(), baa.bgq.anj(), baa.bgq.Bl(), baa.bgq.anK(),
					baa.bgq.ank(), baa.bgq.anL(), baa.bgq.anl(), baa.bgq.anM(), baa.bgq.anm(), baa.bgq.anN(),
					baa.bgq.aCM(), baa.bgq.ann(), baa.bgq.anO(), baa.bgq.ano(), baa.bgq.ale(), baa.bgq.anP(),
					baa.bgq.aCm(), baa.bgq.anp(), baa.bgq.anQ(), baa.bgq.anq(), baa.bgq.jl(), baa.bgq.anR(),
					baa.bgq.anr(), baa.bgq.anS(), baa.bgq.aCi(), baa.bgq.ans(), baa.bgq.aCD(), baa.bgq.anT(),
					baa.bgq.ant(), baa.bgq.anU(), baa.bgq.anu(), baa.bgq.anV(), baa.bgq.anv(), baa.bgq.anW(),
					baa.bgq.anw(), baa.bgq.anX(), baa.bgq.aCE(), baa.bgq.anx(), baa.bgq.anY(), baa.bgq.any(),
					baa.bgq.es(), baa.bgq.anZ(), baa.bgq.anz(), baa.bgq.aOA(), baa.bgq.aOa(), baa.bgq.aOB(),
					baa.bgq.aOb(), baa.bgq.aOC(), baa.bgq.aOc(), baa.bgq.aOD(), baa.bgq.aOd(), baa.bgq.aOE(),
					baa.bgq.BL(), baa.bgq.aOe(), baa.bgq.aOF(), baa.bgq.aOf(), baa.bgq.aCj(), baa.bgq.aOG(),
					baa.bgq.gu(), baa.bgq.aOg(), baa.bgq.aCJ(), baa.bgq.aOH(), baa.bgq.aOh(), baa.bgq.aOI(),
					baa.bgq.qN(), baa.bgq.aOG(), baa.bgq.Bj(), baa.bgq.aOi(), baa.bgq.aCK(), baa.bgq.aOJ(),
					baa.bgq.Bi(), baa.bgq.aOj(), baa.bgq.aOK(), baa.bgq.aOk(), baa.bgq.aCk(), baa.bgq.aOL(),
					baa.bgq.aOl(), baa.bgq.aOM(), baa.bgq.aOm(), baa.bgq.aON(), baa.bgq.aOn(), baa.bgq.aOO(),
					baa.bgq.aOo(), baa.bgq.aOP(), baa.bgq.aCL(), baa.bgq.aOp(), baa.bgq.aOQ(), baa.bgq.aOq(),
					baa.bgq.aOR(), baa.bgq.aOr(), baa.bgq.aOS(), baa.bgq.aOs(), baa.bgq.agr(), baa.bgq.aOT(),
					baa.bgq.aOt(), baa.bgq.aOU(), baa.bgq.aCN(), baa.bgq.aOu(), baa.bgq.aOV(), baa.bgq.aOv(),
					baa.bgq.aOW(), baa.bgq.aOw(), baa.bgq.aOX(), baa.bgq.aOx(), baa.bgq.aOY(), baa.bgq.aOy(),
					baa.bgq.aOZ(), baa.bgq.aOz(), baa.bgq.aoA(), baa.bgq.aoa(), baa.bgq.aoB(), baa.bgq.aob(),
					baa.bgq.zo(), baa.bgq.aOP(), baa.bgq.aoC(), baa.bgq.aoc(), baa.bgq.aoD(), baa.bgq.aod(),
					baa.bgq.aoE(), baa.bgq.aod(), baa.bgq.aoe(), baa.bgq.aoF(), baa.bgq.aof(), baa.bgq.aoG(),
					baa.bgq.aog(), baa.bgq.aoH(), baa.bgq.aoh(), baa.bgq.aoI(), baa.bgq.aoi(), baa.bgq.aoJ(),
					baa.bgq.aoj(), baa.bgq.aoK(), baa.bgq.aok(), baa.bgq.aoL(), baa.bgq.aol(), baa.bgq.aoM(),
					baa.bgq.aom(), baa.bgq.aoN(), baa.bgq.aon(), baa.bgq.aoO(), baa.bgq.anY(), baa.bgq.any(),
					baa.bgq.aoo(), baa.bgq.aoP()
				};
			// Put replaces earlier entries, so if a key repeats, its later value is the one kept.
			for (int i = 0; i < pairs.Length; i += 2)
			{
				openTypeLanguages.Put(pairs[i], pairs[i + 1]);
			}
		}

		/// <summary>
		/// Private, so instances exist only through Of, which always seeds the default features.
		/// </summary>
		private FontFeatureStyle()
		{
		}
	}
}
