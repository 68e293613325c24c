using System;
using RallaLix.Engine.Html.Engine.Css;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Paged
{
	/// <summary>
	/// The document's effective <c>@page</c> rules: the <see cref="StyleSheet.PageRule"/>s of its applicable sheets, matched
	/// against a page index, left/right, first page, blank page and page name. <i>All</i> matching rules apply in
	/// <i>specificity then source order</i> - merged into one context for the page <i>plus one per margin box</i> - with an
	/// <c>!important</c> declaration overriding any normal one regardless of precedence. Determines the page size
	/// (<c>size</c>) and the four margins.
	/// </summary>
	public sealed class PageRules
	{
		/// <summary>The rules in cascade order: specificity ascending, then source position.</summary>
		private readonly List<StyleSheet.PageRule> rules;

		private readonly bool hasNamedPages;

		private readonly bool hasMarginBoxes;

		private readonly Map<string, PageRules.Context> contextCache;

		/// <summary>Points per CSS pixel.</summary>
		private const float POINTS_PER_PIXEL = 0.75f;

		/// <summary>Cascades the declarations of one importance (<code>pass</code>) into <code>props</code>.</summary>
		private static void CascadeInto(Map<string, CssValue> props, List<Declaration> declarations, bool pass)
		{
			foreach (Declaration d in declarations)
			{
				// Each pass writes only one importance, so a later put wins within that pass.
				// Running the important pass second lets !important beat any normal value.
				if (d.important == pass && !d.pendingSubstitution)
				{
					// a declaration still awaiting var() substitution is skipped
					props.Put(d.property, d.value);
				}
			}
		}

		/// <summary>The size in points of a named page size keyword, or <code>null</code> when the keyword is not one.</summary>
		private static float[] NamedSize(string keyword)
		{
			string name = JString.ToLowerCase(keyword, Locale.ENGLISH);
			if (JString.Equals(name, "letter"))
			{
				// Letter is handled before PageSize.Parse, and its numbers are used directly as
				// points.
				return new float[] { 612f, 792f };
			}
			PageSize named = PageSize.Parse(JString.Replace(name, '-', '_'));
			// Parse alone is not enough: the keyword must also be a named format, otherwise a
			// value Parse accepts could be taken as a page size.
			if (named == null || !PageSize.IsNamedFormat(JString.Replace(name, '-', '_')))
			{
				return null;
			}
			// PageSize dimensions are in CSS pixels, so they are scaled by 0.75 into points.
			return new float[] { named.GetWidth() * PageRules.POINTS_PER_PIXEL, named.GetHeight() * PageRules.POINTS_PER_PIXEL };
		}

		/// <summary>
		/// <code>v</code> in points, or NaN when it is not an absolute length: <code>0</code> accepted bare, <c>em</c>/<c>rem</c>
		/// taken against 16px, other relative units rejected.
		/// </summary>
		private static float MarginPoints(CssValue v)
		{
			if (v is CssValue.Length)
			{
				CssValue.Length l = (CssValue.Length)v;
				if (UnitMembers.IsAbsolute(l.unit))
				{
					return UnitMembers.ToPixels(l.unit, l.value) * PageRules.POINTS_PER_PIXEL;
				}
				// em and rem have no element context here, so both are taken as 16px. For example,
				// 2em = 32px = 24pt.
				if (l.unit.GetValueOrDefault() == Unit.EM || l.unit.GetValueOrDefault() == Unit.REM)
				{
					return l.value * 16f * PageRules.POINTS_PER_PIXEL;
				}
				return float.NaN;
			}
			// Only a bare zero is accepted as a unitless number; any other number is not a length.
			if (v is CssValue.Num && ((CssValue.Num)v).value == 0f)
			{
				return 0f;
			}
			return float.NaN;
		}

		/// <summary><code>margin</code> in points, <code>reference</code> the relevant page dimension for percentages; NaN when absent or not an absolute length.</summary>
		private static float MarginBoxPoints(CssValue v, float reference)
		{
			if (v == null)
			{
				return float.NaN;
			}
			// Percentages resolve against the page dimension passed in. 10% of a 600pt width is
			// 60pt.
			if (v is CssValue.Length && ((CssValue.Length)v).unit.GetValueOrDefault() == Unit.PERCENT)
			{
				return ((CssValue.Length)v).value * reference / 100f;
			}
			return PageRules.MarginPoints(v);
		}

		/// <summary>
		/// The context's <code>base</code> page box in points - <code>{ width, height, top, right, bottom, left }</code> - with the
		/// size (when permitted by <code>size</code>) and the four margins applied, each left as the caller has it otherwise; a
		/// negative margin clamps to zero.
		/// </summary>
		public static float[] Apply(PageRules.Context c, float[] @base, bool size, bool margins)
		{
			// The input array is cloned so the caller's base values stay unchanged for comparison.
			float[] result = (float[])@base.Clone();
			if (size)
			{
				// The size is applied before the margins, because percentage margins use the
				// resolved width and height.
				float[] sized = PageRules.Size(c.properties.Get("size"), result[0], result[1]);
				if (sized != null)
				{
					result[0] = sized[0];
					result[1] = sized[1];
				}
			}
			if (margins)
			{
				// Top and bottom percentages use the page height; left and right use the width.
				float top = PageRules.MarginBoxPoints(c.properties.Get("margin-top"), result[1]);
				float right = PageRules.MarginBoxPoints(c.properties.Get("margin-right"), result[0]);
				float bottom = PageRules.MarginBoxPoints(c.properties.Get("margin-bottom"), result[1]);
				float left = PageRules.MarginBoxPoints(c.properties.Get("margin-left"), result[0]);
				if (!JFloat.IsNaN(top))
				{
					result[2] = JMath.Max(0f, top);
				}
				if (!JFloat.IsNaN(right))
				{
					result[3] = JMath.Max(0f, right);
				}
				if (!JFloat.IsNaN(bottom))
				{
					result[4] = JMath.Max(0f, bottom);
				}
				if (!JFloat.IsNaN(left))
				{
					result[5] = JMath.Max(0f, left);
				}
			}
			return result;
		}

		/// <summary>Content width of the first (unnamed) page: its width less its left and right margins, or the full width when nothing is left.</summary>
		public float FirstContentWidth(float[] @base, bool size, bool margins)
		{
			float[] p0 = IsEmpty() ? @base : PageRules.Apply(Context_(0, string.Empty, false), @base, size, margins);
			float usable = p0[0] - p0[3] - p0[5];
			// The negated test also catches NaN, so a margin sum that leaves nothing, or an
			// invalid value, falls back to the full width.
			if (!(usable > 0f))
			{
				return p0[0];
			}
			return usable;
		}

		/// <summary>The page size in points that a <c>size</c> value gives (lengths, a named size and/or an orientation); null for <c>auto</c> or a value that is not a recognised size.</summary>
		public static float[] Size(CssValue v, float baseWidth, float baseHeight)
		{
			if (v == null)
			{
				return null;
			}
			List<CssValue> parts = ShorthandExpander.Parts(v);
			// size takes at most two components, such as two lengths or a name plus an
			// orientation; anything more is rejected.
			if (parts.IsEmpty() || parts.Size() > 2)
			{
				return null;
			}
			float size = float.NaN;
			float other = float.NaN;
			string orientation = null;
			float[] named_ = null;
			foreach (CssValue part in parts)
			{
				if (part is CssValue.Keyword)
				{
					string kw = ((CssValue.Keyword)part).Lower();
					if (JString.Equals(kw, "auto"))
					{
						return null;
					}
					if (JString.Equals(kw, "landscape") || JString.Equals(kw, "portrait"))
					{
						// A repeated orientation or a second named size makes the whole value
						// invalid.
						if (orientation != null)
						{
							return null;
						}
						orientation = kw;
					}
					else
					{
						float[] named = PageRules.NamedSize(kw);
						if (named == null || named_ != null)
						{
							return null;
						}
						named_ = named;
						continue;
					}
					continue;
				}
				float pt = PageRules.MarginPoints(part);
				// Lengths must be positive and cannot be mixed with a named size or orientation.
				// Because parts are read in order, a length after a keyword is rejected.
				if (JFloat.IsNaN(pt) || pt <= 0f || named_ != null || orientation != null)
				{
					return null;
				}
				if (JFloat.IsNaN(size))
				{
					size = pt;
				}
				else
				{
					other = pt;
				}
			}
			if (!JFloat.IsNaN(size))
			{
				// A single length gives a square page. "100pt" becomes 100x100.
				return new float[] { size, JFloat.IsNaN(other) ? size : other };
			}
			// the named size, else the base size, turned to the requested orientation
			float[] sized = named_ != null ? named_ : new float[] { baseWidth, baseHeight };
			// A swap happens only when the current shape does not already match. Landscape on a
			// 595x842 box becomes 842x595, and a box that is already landscape stays the same.
			if (orientation != null && JString.Equals(orientation, "landscape") != (sized[0] > sized[1]))
			{
				sized = new float[] { sized[1], sized[0] };
			}
			return sized;
		}

		public static readonly PageRules NONE = new PageRules(Collections.EmptyList<StyleSheet.PageRule>());

		/// <summary>The merged page properties for one <c>@page</c> context.</summary>
		public sealed class Context
		{
			public readonly Map<string, CssValue> properties;

			public readonly Map<string, Map<string, CssValue>> marginBoxes;

			public Context(Map<string, CssValue> properties, Map<string, Map<string, CssValue>> marginBoxes)
			{
				/* margin-box name -> its declarations */
				this.properties = properties;
				this.marginBoxes = marginBoxes;
			}
		}

		public sealed class Anon_Comparator_1 : Comparator<StyleSheet.PageRule>
		{
			public readonly Map<StyleSheet.PageRule, int?> position;

			public Anon_Comparator_1(Map<StyleSheet.PageRule, int?> position)
			{
				this.position = position;
			}

			public int Compare(StyleSheet.PageRule a, StyleSheet.PageRule b)
			{
				int bySpecificity = a.Specificity() - b.Specificity();
				if (bySpecificity == 0)
				{
					// position is built before sorting, so rules of equal specificity keep their
					// document order and the later rule wins.
					return position.Get(a).Value - position.Get(b).Value;
				}
				return bySpecificity;
			}
		}

		private PageRules(List<StyleSheet.PageRule> rules) : base()
		{
			this.contextCache = new HashMap<string, PageRules.Context>(4);
			this.rules = rules;
			bool named = false;
			bool margins = false;
			foreach (StyleSheet.PageRule r in rules)
			{
				named |= r.name != null;
				margins |= !r.marginBoxes.IsEmpty();
			}
			this.hasNamedPages = named;
			this.hasMarginBoxes = margins;
		}

		/// <summary>Every <c>@page</c> rule of <code>sheets</code> that the media context matches (all when it is unknown), in cascade order.</summary>
		public static PageRules Of(List<StyleSheet> sheets, MediaContext media)
		{
			List<StyleSheet.PageRule> rules = new ArrayList<StyleSheet.PageRule>(2);
			foreach (StyleSheet sheet in sheets)
			{
				if (sheet == null || ((sheet.pageRules).IsEmpty()))
				{
					continue;
				}
				if (sheet.condition != null && media != null && !sheet.condition.Matches(media))
				{
					continue;
				}
				foreach (StyleSheet.PageRule r in sheet.pageRules)
				{
					// the rule's own @media gate against the live media
					if (r.media != null && media != null && !r.media.Matches(media))
					{
						continue;
					}
					rules.Add(r);
				}
			}
			if (rules.IsEmpty())
			{
				return PageRules.NONE;
			}
			// An identity map is used so two equal-looking rules still get separate positions.
			Map<StyleSheet.PageRule, int?> position = new IdentityHashMap<StyleSheet.PageRule, int?>();
			for (int i = 0; i < rules.Size(); i++)
			{
				position.Put(rules.Get(i), i);
			}
			// cascade order: specificity ascending, then document position (later wins)
			Collections.Sort(rules, new PageRules.Anon_Comparator_1(position));
			return new PageRules(rules);
		}

		/// <summary>The sheets have no <c>@page</c> rule.</summary>
		public bool IsEmpty()
		{
			return (rules).IsEmpty();
		}

		/// <summary>The page name of a page no <c>page:</c> name selected; <see cref="PageName"/> gives the same for the implicit <c>auto</c>.</summary>
		public static string AnyPage()
		{
			return null;
		}

		/// <summary>The <c>page:</c> name a style selected - the implicit <c>auto</c> keyword (and an absent one) is no name.</summary>
		public static string PageName(ComputedStyle style)
		{
			if (style == null)
			{
				return null;
			}
			string value = style.Keyword("page");
			if (value != null && JString.Length(value) != 0 && !JString.Equals(value, "auto"))
			{
				CssValue page = style.Get("page");
				return page.CssText();
			}
			return null;
		}

		/// <summary>Whether any of the sheets' <c>@page</c> rules is named.</summary>
		public bool HasNamedPages()
		{
			return hasNamedPages;
		}

		/// <summary>Whether any rule carries margin-box content.</summary>
		public bool HasMarginBoxes()
		{
			return hasMarginBoxes;
		}

		/// <summary>Whether <code>rule</code> selects page <code>index</code> (0-based) of the given name and blank state.</summary>
		private static bool Matches(StyleSheet.PageRule rule, int index, string name, bool blank)
		{
			if (rule.name != null && !JString.Equals(rule.name, name))
			{
				return false;
			}
			if (rule.first && index != 0)
			{
				return false;
			}
			// Index is 0-based, so odd indexes are left pages and even indexes are right pages.
			// Page 0, the first page, is a right page.
			if (rule.left && index % 2 != 1)
			{
				return false;
			}
			if (rule.right && index % 2 != 0)
			{
				return false;
			}
			// A rule marked blank matches only blank pages; unmarked rules match both blank and
			// non-blank pages.
			return (!rule.blank | blank);
		}

		/// <summary>The merged context for page <code>index</code> (0-based), with margin-box declarations collected separately; empty when no rule matches.</summary>
		public PageRules.Context Context_(int index, string name, bool blank)
		{
			string pageName = name == null ? string.Empty : name;
			// The key keeps only what Matches reads: whether the page is first, its parity, blank
			// state and name. Pages 2 and 4 with the same name share one cached context.
			string key = (index == 0 ? "f" : string.Empty) + (index % 2).ToString() + (blank ? "b" : string.Empty) + "|" + pageName;
			PageRules.Context context = contextCache.Get(key);
			if (context == null)
			{
				Map<string, CssValue> properties = new LinkedHashMap<string, CssValue>(8);
				Map<string, Map<string, CssValue>> marginBoxes = new LinkedHashMap<string, Map<string, CssValue>>(0);
				// normal declarations first, then !important ones
				for (int pass = 0; pass < 2; pass++)
				{
					bool important = pass == 1;
					foreach (StyleSheet.PageRule rule in rules)
					{
						if (!PageRules.Matches(rule, index, pageName, blank))
						{
							continue;
						}
						PageRules.CascadeInto(properties, rule.declarations, important);
						// Margin-box declarations go through the same two passes, so !important
						// works inside each box as well.
						foreach (Map.Entry<string, List<Declaration>> box in rule.marginBoxes.EntrySet())
						{
							Map<string, CssValue> boxProperties = marginBoxes.Get(box.GetKey());
							if (boxProperties == null)
							{
								boxProperties = new LinkedHashMap<string, CssValue>(4);
								marginBoxes.Put(box.GetKey(), boxProperties);
							}
							PageRules.CascadeInto(boxProperties, box.GetValue(), important);
						}
					}
				}
				context = new PageRules.Context(properties, marginBoxes);
				contextCache.Put(key, context);
			}
			return context;
		}
	}
}
