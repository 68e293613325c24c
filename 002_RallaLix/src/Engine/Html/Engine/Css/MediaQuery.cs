using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Regex;

namespace RallaLix.Engine.Html.Engine.Css
{
	/// <summary>Evaluates a subset of media queries: media types, <c>not</c>/<c>only</c>, min-/max- and range features, orientation, prefers-color-scheme.</summary>
	public class MediaQuery
	{
		/// <summary>A media feature: <c>name</c> with an optional value, or a range form with one ranged operator and operand, or chained like <c>0 &lt; name &lt;= 36em</c> with two.</summary>
		public class Feature
		{
			/// <summary>Feature name, empty for an invalid range.</summary>
			public string name;

			/// <summary>Raw operand, or null for a boolean feature.</summary>
			public string value;

			/// <summary>Range operators.</summary>
			public string[] ops;

			/// <summary>Range operands.</summary>
			public string[] operands;

			public Feature()
			{
			}
		}

		/// <summary>One comma-separated query of the list.</summary>
		public class Query
		{
			public bool not;

			public string type;

			public readonly List<MediaQuery.Feature> features;

			public Query()
			{
				type = Keyword.ALL;
				features = new ArrayList<MediaQuery.Feature>(2);
			}
		}

		private readonly List<MediaQuery.Query> queries;

		private readonly string text;

		private MediaQuery enclosing;

		/// <summary>
		/// These are the value kinds of ranged features. RF_NONE marks any name that range
		/// evaluation does not handle.
		/// </summary>
		private const int RF_NONE = 0;

		private const int RF_WIDTH = 1;

		private const int RF_ASPECT = 2;

		private const int RF_DPPX = 3;

		private const int RF_RESOLUTION = 4;

		/// <summary>Comparison operators of the range syntax.</summary>
		private static readonly Pattern rangePattern = Pattern.Compile("([<>](?:=)?|=)");

		private MediaQuery(string text)
		{
			queries = new ArrayList<MediaQuery.Query>(1);
			this.text = text;
		}

		/// <summary>The trimmed text this query was built from.</summary>
		public virtual string GetText()
		{
			return text;
		}

		/// <summary>Qualifies this query by an enclosing <c>@media</c> query; the result matches only when both do.</summary>
		public virtual MediaQuery Within(MediaQuery outer)
		{
			if (outer == null)
			{
				return this;
			}
			MediaQuery m = new MediaQuery(text);
			m.queries.AddAll(queries);
			// The query list is shared into a new instance, so this object is unchanged. An
			// already-qualified query passes the new outer down its chain, so every level must
			// match.
			m.enclosing = enclosing == null ? outer : enclosing.Within(outer);
			return m;
		}

		/// <summary>Parses a comma-separated media query list; an empty text yields a single query matching all media.</summary>
		public static MediaQuery Parse(string s)
		{
			// The text is trimmed once here, and null is treated as empty.
			MediaQuery q = new MediaQuery(s == null ? string.Empty : JString.Trim(s));
			if (JString.Length(q.text) == 0)
			{
				MediaQuery.Query all = new MediaQuery.Query();
				q.queries.Add(all);
				return q;
			}
			foreach (string part in JString.Split(q.text, ","))
			{
				MediaQuery.Query mq = ParseQuery(JString.Trim(part));
				if (mq != null)
				{
					q.queries.Add(mq);
				}
			}
			return q;
		}

		private static MediaQuery.Query ParseQuery(string s)
		{
			MediaQuery.Query q = new MediaQuery.Query();
			// Lowercasing uses the English locale so that matching does not depend on the current
			// culture.
			string rest = JString.Trim(JString.ToLowerCase(s, Locale.ENGLISH));
			// "not" negates the whole query. "only" is dropped because it does not affect
			// matching.
			if (JString.StartsWith(rest, "not "))
			{
				q.not = true;
				rest = JString.Trim(JString.Substring(rest, 4));
			}
			else
			{
				if (JString.StartsWith(rest, "only "))
				{
					rest = JString.Trim(JString.Substring(rest, 5));
				}
			}
			int p = JString.IndexOf(rest, '(');
			string head = p < 0 ? rest : JString.Trim(JString.Substring(rest, 0, p));
			if (JString.Length(head) > 0)
			{
				string[] ts = JString.Split(head, "\\s+");
				// A leading "not" is never taken as a media type; the type then stays "all".
				if (ts.Length >= 1 && JString.Length(ts[0]) > 0 && !JString.Equals(ts[0], Keyword.NOT))
				{
					q.type = ts[0];
				}
			}
			// Features are read one parenthesis group at a time, and any text between groups, such
			// as "and", is ignored. An unclosed parenthesis stops the scan.
			int i = p;
			while (i >= 0 && i < JString.Length(rest))
			{
				int end = JString.IndexOf(rest, ')', i);
				if (end < 0)
				{
					break;
				}
				string content = JString.Trim(JString.Substring(rest, i + 1, end));
				MediaQuery.Feature f = new MediaQuery.Feature();
				int colon = JString.IndexOf(content, ':');
				// The range syntax is recognised only when there is no colon, so "(min-width:
				// 10px)" keeps the classic form.
				if (colon < 0 && (JString.IndexOf(content, '<') >= 0 || JString.IndexOf(content, '>') >= 0 || JString.IndexOf(content, '=') >= 0))
				{
					ParseRange(content, f);
				}
				else
				{
					if (colon < 0)
					{
						f.name = content;
						f.value = null;
					}
					else
					{
						f.name = JString.Trim(JString.Substring(content, 0, colon));
						f.value = JString.Trim(JString.Substring(content, colon + 1));
					}
				}
				q.features.Add(f);
				i = JString.IndexOf(rest, '(', end);
			}
			return q;
		}

		private static void ParseRange(string content, MediaQuery.Feature f)
		{
			Matcher m0 = rangePattern.Matcher(content);
			List<string> parts = new ArrayList<string>(5);
			int prev = 0;
			while (m0.Find())
			{
				parts.Add(JString.Trim(JString.Substring(content, prev, m0.Start())));
				parts.Add(m0.Group(1));
				prev = m0.End();
			}
			parts.Add(JString.Trim(JString.Substring(content, prev)));
			// An empty name marks an invalid range. Kind("") is RF_NONE, so such a feature never
			// matches.
			f.name = string.Empty;
			// For three parts, either "width >= 600px" or "600px <= width" is accepted. In the
			// reversed form the operator is flipped so the feature always sits on the left: "600px
			// < width" is stored as width > 600px.
			if (parts.Size() == 3)
			{
				if (IsFeatureName(parts.Get(0)))
				{
					f.name = parts.Get(0);
					f.ops = new string[] { parts.Get(1) };
					f.operands = new string[] { parts.Get(2) };
				}
				else
				{
					if (IsFeatureName(parts.Get(2)))
					{
						f.name = parts.Get(2);
						f.ops = new string[] { FlipOp(parts.Get(1)) };
						f.operands = new string[] { parts.Get(0) };
					}
				}
			}
			else
			{
				// For five parts, both operators must point the same way and neither may be "=".
				// "0 < width <= 36em" is stored as width > 0 and width <= 36em.
				if (parts.Size() == 5 && IsFeatureName(parts.Get(2)) && !JString.Equals(parts.Get(1), "=") && !JString.Equals(parts.Get(3), "=") && JString.CharAt(parts.Get(1), 0) == JString.CharAt(parts.Get(3), 0))
				{
					f.name = parts.Get(2);
					f.ops = new string[] { FlipOp(parts.Get(1)), parts.Get(3) };
					f.operands = new string[] { parts.Get(0), parts.Get(4) };
				}
			}
			if (f.operands != null)
			{
				// Operands are checked at parse time against a current value of 0. One unreadable
				// operand invalidates the whole feature.
				int kind = Kind(f.name);
				for (int i = 0; i < f.operands.Length; i++)
				{
					if (kind == RF_NONE || JDouble.IsNaN(Value(kind, f.operands[i], 0.0)))
					{
						f.name = string.Empty;
						f.ops = null;
						f.operands = null;
						return;
					}
				}
			}
		}

		/// <summary>Whether a token is a feature name - a letter start, where an operator, bracket or number is not.</summary>
		private static bool IsFeatureName(string s)
		{
			return JString.Length(s) > 0 && JCharacter.IsLetter(JString.CharAt(s, 0));
		}

		/// <summary><c>a op b</c> holds iff <c>b</c> flipop <c>a</c>.</summary>
		private static string FlipOp(string op)
		{
			if (JString.Equals(op, "<"))
			{
				return ">";
			}
			if (JString.Equals(op, ">"))
			{
				return "<";
			}
			if (JString.Equals(op, "<="))
			{
				return ">=";
			}
			if (JString.Equals(op, ">="))
			{
				return "<=";
			}
			return op;
		}

		/// <summary>Whether these media queries (comma-separated list) apply in the given media context - one nested inside the other match when both do.</summary>
		public virtual bool Matches(MediaContext ctx)
		{
			// A failing enclosing query rejects the match before this list is even looked at.
			if (enclosing != null && !enclosing.Matches(ctx))
			{
				return false;
			}
			// A list with no queries matches every context.
			if (queries.IsEmpty())
			{
				return true;
			}
			for (int i = 0; i < queries.Size(); i++)
			{
				if (Matches(queries.Get(i), ctx))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>Evaluates one query of the list: its media type and all its features must match, negated by <c>not</c>.</summary>
		private static bool Matches(MediaQuery.Query q, MediaContext ctx)
		{
			bool typeOk = JString.Equals(q.type, Keyword.ALL) || JString.Equals(q.type, ctx.type) || ctx.additionalTypes.Contains(q.type);
			if (typeOk)
			{
				for (int i = 0; i < q.features.Size(); i++)
				{
					if (!Matches(q.features.Get(i), ctx))
					{
						typeOk = false;
						break;
					}
				}
			}
			// "not" inverts the combined type-and-features result, so "not print" matches a screen
			// context.
			return q.not != typeOk;
		}

		/// <summary>Evaluates a single feature: the legacy <c>min-</c>/<c>max-</c> form, a boolean or keyword feature, or the range form.</summary>
		private static bool Matches(MediaQuery.Feature fe, MediaContext ctx)
		{
			string name = fe.name;
			if (fe.ops != null)
			{
				return MatchesRange(fe, ctx);
			}
			string prefix = JString.StartsWith(name, "min-") || JString.StartsWith(name, "max-") ? JString.Substring(name, 4) : name;
			if (JString.StartsWith(name, "device-") || JString.StartsWith(name, "device_"))
			{
				prefix = "device-" + JString.Substring(name, 7);
			}
			int kind = Kind(prefix);
			if (kind != RF_NONE)
			{
				if (fe.value == null)
				{
					// A bare "(width)" is true when the value is nonzero. A bare "(min-width)" is
					// always false because its name differs from the prefix.
					return JString.Equals(name, prefix) && Value(kind, prefix, ctx) != 0.0;
				}
				double cur = Value(kind, prefix, ctx);
				// A percentage operand resolves against the context's current value of the
				// feature.
				double cand = Value(kind, fe.value, cur);
				if (JDouble.IsNaN(cand))
				{
					return false;
				}
				string op = JString.StartsWith(name, "min-") ? ">=" : (JString.StartsWith(name, "max-") ? "<=" : "=");
				return Apply(kind, Value(kind, prefix, ctx), op, cand);
			}
			if (JString.Equals(name, "orientation"))
			{
				return fe.value != null && JString.Equals(fe.value, ctx.orientation);
			}
			if (JString.Equals(name, "prefers-color-scheme"))
			{
				if (fe.value != null)
				{
					return JString.Equals(fe.value, ctx.darkMode ? Keyword.DARK : "light");
				}
				else
				{
					return false;
				}
			}
			if (JString.Equals(name, "overflow-block"))
			{
				return fe.value == null || JString.Equals(fe.value, "paged") || JString.Equals(fe.value, "none");
			}
			if (JString.Equals(name, "inverted-colors"))
			{
				return ctx.monochrome;
			}
			if (JString.Equals(name, "color") || JString.Equals(name, "color-index"))
			{
				return !ctx.monochrome;
			}
			if (JString.Equals(name, "overflow-inline") || JString.Equals(name, "noscript"))
			{
				return fe.value == null || JString.Equals(fe.value, "noscript");
			}
			if (JString.Equals(name, "scripting") || JString.Equals(name, "scan"))
			{
				return fe.value == null || JString.Equals(fe.value, "scan");
			}
			return false;
		}

		/// <summary>Evaluates a range-form feature; with two comparisons both must hold.</summary>
		private static bool MatchesRange(MediaQuery.Feature fe, MediaContext ctx)
		{
			int kind = Kind(fe.name);
			if (kind == RF_NONE)
			{
				return false;
			}
			double val = Value(kind, fe.name, ctx);
			for (int i = 0; i < fe.ops.Length; i++)
			{
				// Each operand's percentage resolves against the feature's current value, and an
				// unreadable operand fails the whole range.
				double cand = Value(kind, fe.operands[i], val);
				if (JDouble.IsNaN(cand) || !Apply(kind, val, fe.ops[i], cand))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>The value kind of a ranged feature name, <c>RF_NONE</c> for any other.</summary>
		private static int Kind(string name)
		{
			if (JString.Equals(name, "width") || JString.Equals(name, "height") || JString.Equals(name, "device-width") || JString.Equals(name, "device-height"))
			{
				return RF_WIDTH;
			}
			if (JString.Equals(name, "aspect-ratio") || JString.Equals(name, "device-aspect-ratio"))
			{
				return RF_ASPECT;
			}
			if (JString.Equals(name, "device-pixel-ratio"))
			{
				return RF_RESOLUTION;
			}
			if (JString.Equals(name, "resolution"))
			{
				return RF_DPPX;
			}
			return 0;
		}

		/// <summary>The current value of a feature in the given media context.</summary>
		private static double Value(int kind, string value, MediaContext ctx)
		{
			switch(kind)
			{
				case RF_WIDTH:
				{
					return JString.EndsWith(value, "width") ? ctx.widthPx : ctx.heightPx;
				}

				case RF_ASPECT:
				{
					// A zero, negative or NaN height yields a ratio of 0 instead of dividing.
					if (!(ctx.heightPx > 0f))
					{
						return 0.0;
					}
					return (double)ctx.widthPx / (double)ctx.heightPx;
				}

				default:
				{
					return ctx.dpi / 96.0;
				}
			}
		}

		/// <summary>Converts a feature operand to the feature's number: a length or number, a ratio, a pixel ratio with its unit, or a plain number; NaN when it cannot be read.</summary>
		private static double Value(int kind, string value, double cur)
		{
			string v0 = JString.Trim(value);
			switch(kind)
			{
				case RF_WIDTH:
				{
					CssValue v1 = CssParser.ParseSingleValue(v0);
					if (v1 is CssValue.Length || v1 is CssValue.Num)
					{
						return ToPt(v1, (float)cur);
					}
					return double.NaN;
				}

				case RF_ASPECT:
				{
					int slash = JString.IndexOf(v0, '/');
					double w = Num(slash < 0 ? v0 : JString.Substring(v0, 0, slash));
					double h = slash < 0 ? 1.0 : Num(JString.Substring(v0, slash + 1));
					// "16/9" gives about 1.778, and a single number has an implied denominator of
					// 1. A negative numerator or a zero denominator is rejected as NaN.
					if (!(w >= 0.0) || !(h > 0.0))
					{
						return double.NaN;
					}
					return w / h;
				}

				case RF_DPPX:
				{
					int num = 0;
					int len = JString.Length(v0);
					// The number is the leading run of digits and dots, and the rest is the unit.
					// For example, "2dppx" gives 2 and "192dpi" gives 2.
					while (num < len && (JCharacter.IsDigit(JString.CharAt(v0, num)) || JString.CharAt(v0, num) == '.'))
					{
						num++;
					}
					double a = Num(JString.Substring(v0, 0, num));
					if (JDouble.IsNaN(a))
					{
						return double.NaN;
					}
					string unit = JString.Trim(JString.Substring(v0, num));
					if (JString.Equals(unit, "dppx") || JString.Equals(unit, "x"))
					{
						return a;
					}
					if (JString.Equals(unit, "dpi"))
					{
						return a / 96.0;
					}
					if (JString.Equals(unit, "dpcm"))
					{
						// The conversion is a * 2.54 / 96. For example, 37.8dpcm gives about 1.0.
						return a * 2.54 / 96.0;
					}
					return double.NaN;
				}

				case RF_RESOLUTION:
				{
					return Num(v0);
				}

				default:
				{
					return double.NaN;
				}
			}
		}

		private static double Num(string s)
		{
			s = JString.Trim(s);
			if (JString.Length(s) == 0)
			{
				return double.NaN;
			}
			try
			{
				return JDouble.ParseDouble(s);
			}
			catch (NumberFormatException)
			{
				return double.NaN;
			}
		}

		/// <summary>Applies a comparison to a left value and a right value; equality of widths and heights holds within half a pixel, of the rest within a small relative tolerance.</summary>
		private static bool Apply(int kind, double left, string op, double right)
		{
			if (JString.Equals(op, "<"))
			{
				return left < right;
			}
			if (JString.Equals(op, ">="))
			{
				return left >= right;
			}
			if (JString.Equals(op, ">"))
			{
				return left > right;
			}
			if (JString.Equals(op, "<="))
			{
				return left <= right;
			}
			// "=", and any operator not matched above, falls through to the equality test.
			if (kind == RF_WIDTH)
			{
				// Width and height equality holds within half a pixel. Other kinds use a 0.1%
				// relative tolerance, so 1.7778 equals 16/9.
				return JMath.Abs(left - right) < 0.5;
			}
			return JMath.Abs(left - right) <= JMath.Abs(right) * 0.001;
		}

		/// <summary>Resolves a length or number operand to pixels; percentages against the basis, em and rem at 16px, anything else 0.</summary>
		private static float ToPt(CssValue v2, float basePt)
		{
			if (v2 is CssValue.Length)
			{
				CssValue.Length l = (CssValue.Length)v2;
				if (l.unit == Unit.PERCENT)
				{
					// A percentage is taken of the basis: 50% of 800 gives 400.
					return l.value / 100f * basePt;
				}
				if (UnitMembers.IsAbsolute(l.unit))
				{
					return UnitMembers.ToPixels(l.unit, l.value);
				}
				if (l.unit == Unit.EM || l.unit == Unit.REM)
				{
					// em and rem use a fixed 16px, with no element font taken into account.
					return l.value * 16f;
				}
				// Any other unit is returned as its bare number.
				return l.value;
			}
			if (v2 is CssValue.Num)
			{
				return ((CssValue.Num)v2).value;
			}
			return 0f;
		}

		public override string ToString()
		{
			return text;
		}
	}
}
