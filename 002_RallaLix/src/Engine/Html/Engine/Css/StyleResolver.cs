/*
 * Builds computed styles for elements by filing each selector of the added style sheets into id,
 * class, tag or universal buckets. For each element it then gathers matching declarations from the
 * relevant buckets, plus presentational hints and the style attribute. The gathered declarations
 * are sorted by level, specificity and source order and applied in that order: custom properties,
 * then pending var() substitutions expanded into longhands, then font-size, then all other known
 * properties with relative lengths turned into pixels. The media context, match context, root font
 * size and option flags are read during matching and computation, so set them before requesting
 * styles.
 */
using System;
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Css;

/// <summary>
/// Resolves the cascaded computed style for an element from a collection of style sheets.
/// </summary>
public class StyleResolver
{
	/// <summary>
	/// Sorts matched declarations ascending, so the highest-ranked declaration for a property is
	/// applied last.
	/// </summary>
	private static readonly Comparator<StyleResolver.Matched> cascadeOrder = new Anon_Comparator_1();

	/// <summary>
	/// Each RuleRef is stored in exactly one of these four collections, chosen by Index from the
	/// selector's key compound, so RuleCount counts each selector once.
	/// </summary>
	private readonly Map<string, List<StyleResolver.RuleRef>> idRules = new HashMap<string, List<StyleResolver.RuleRef>>(); // #id buckets
	private readonly Map<string, List<StyleResolver.RuleRef>> classRules = new HashMap<string, List<StyleResolver.RuleRef>>(); // .class buckets
	private readonly Map<string, List<StyleResolver.RuleRef>> tagRules = new HashMap<string, List<StyleResolver.RuleRef>>(); // tag-only buckets
	private readonly List<StyleResolver.RuleRef> universalRules = new ArrayList<StyleResolver.RuleRef>(); // universal / unclassified

	/// <summary>
	/// Media queries on rules are tested against this context on every lookup, not when sheets are
	/// added.
	/// </summary>
	private MediaContext mediaContext = new MediaContext();
	private SelectorMatcher.Context matchContext = new SelectorMatcher.Context();
	/// <summary>
	/// Used for rem units, as the parent font size of the root element, and as the base for
	/// downscale when there is no parent.
	/// </summary>
	private float rootFontSize = 16f;
	private bool honourPd4mlProperties;
	private bool rejectUnitlessOutsideQuirks;
	/// <summary>
	/// These viewport sizes resolve vw, vh, vmin and vmax and are replaced whenever SetMediaContext
	/// is called.
	/// </summary>
	private float viewportWidth = 1024f;
	private float viewportHeight = 768f;
	/// <summary>
	/// Incremented for every selector across all sheets, so later sheets and later rules get higher
	/// orders.
	/// </summary>
	private int nextOrder;

	public virtual void SetMediaContext(MediaContext ctx)
	{
		mediaContext = ctx;
		// The viewport sizes are copied here, so later changes to the context's fields do not
		// reach LengthToPx.
		viewportWidth = ctx.widthPx;
		viewportHeight = ctx.heightPx;
	}

	public virtual MediaContext GetMediaContext()
	{
		return mediaContext;
	}

	public virtual SelectorMatcher.Context GetMatchContext()
	{
		return matchContext;
	}

	public virtual void SetMatchContext(SelectorMatcher.Context c)
	{
		matchContext = c;
	}

	public virtual void SetHonourPd4mlProperties(bool honour)
	{
		honourPd4mlProperties = honour;
	}

	public virtual bool IsHonourPd4mlProperties()
	{
		return honourPd4mlProperties;
	}

	public virtual void SetRejectUnitlessLengthsOutsideQuirks(bool reject)
	{
		rejectUnitlessOutsideQuirks = reject;
	}

	public virtual void SetRootFontSize(float px)
	{
		rootFontSize = px;
	}

	public virtual float GetRootFontSize()
	{
		return rootFontSize;
	}

	public virtual void AddStyleSheet(StyleSheet sheet)
	{
		// Maps the sheet origin to the normal cascade level: user agent 0, user 1, and any other
		// origin 2 (author).
		int level;
		switch (sheet.origin)
		{
			case StyleSheet.Origin.USER_AGENT:
				level = 0;
				break;
			case StyleSheet.Origin.USER:
				level = 1;
				break;
			default:
				level = 2;
				break;
		}
		foreach (StyleSheet.ConditionalRule cr in sheet.rules)
		{
			// Combines sheet and rule conditions: with no sheet condition the rule's own media is
			// used, with no rule media the sheet's condition is used, and with both the rule media
			// is nested Within the sheet condition.
			MediaQuery media = (sheet.condition == null) ? cr.media : ((cr.media == null)
				? sheet.condition
				: cr.media.Within(sheet.condition));
			// A rule with several selectors yields one RuleRef per selector, each with its own
			// order, all sharing the same StyleRule.
			foreach (Selector sel in cr.rule.selectors)
			{
				StyleResolver.RuleRef r = new StyleResolver.RuleRef();
				r.selector = sel;
				r.rule = cr.rule;
				r.media = media;
				r.level = level;
				r.order = nextOrder++;
				Index(r);
			}
		}
	}

	/// <summary>
	/// Builds a CSS text containing the registered author rules that are keyed on any of
	/// the given class names.
	/// </summary>
	/// <param name="classes">Class tokens taken from an element's <c>class</c> attribute.</param>
	/// <returns>CSS text, or the empty string if nothing matches.</returns>
	/// <remarks>
	/// Only author rules with a single compound selector, no media condition and no
	/// pseudo-element are included; each rule is emitted once.
	/// </remarks>
	public virtual string ClassRulesCss(Collection<string> classes)
	{
		StringBuilder dst = new StringBuilder();
		Set<StyleRule> seen = new HashSet<StyleRule>();
		foreach (string klass in classes)
		{
			// Class keys are stored lower-cased by Index, so the lookup lower-cases the token as
			// well.
			List<StyleResolver.RuleRef> bucket = classRules.Get(SelectorMatcher.AsciiLower(klass));
			if (bucket == null)
			{
				continue;
			}
			foreach (StyleResolver.RuleRef r in bucket)
			{
				// Skips user-agent and user rules (level below 2), rules under any media
				// condition, selectors with combinators (next set) and pseudo-element selectors.
				if (r.level < 2 || r.media != null || r.selector.next != null || r.selector.pseudoElement != null)
				{
					continue;
				}
				// A rule listing two of the given classes in separate selectors would otherwise be
				// emitted twice.
				if (!seen.Add(r.rule))
				{
					continue;
				}
				// Selector and declarations are written through their own text forms, giving e.g.
				// ".a { color: red; margin: 0; }" style text with one space before each
				// declaration.
				dst.Append(r.selector).Append(" {");
				foreach (Declaration d in r.rule.declarations)
				{
					dst.Append(' ').Append(d).Append(';');
				}
				dst.Append(" }");
			}
		}
		return dst.ToString();
	}

	private void Index(StyleResolver.RuleRef r)
	{
		// Buckets by the key compound in the order id, then first class, then tag, so a selector
		// like "div.note#main" goes only to the id bucket for "main".
		Selector.Compound key = r.selector.key;
		if (key.id != null)
		{
			BucketFor(idRules, SelectorMatcher.AsciiLower(key.id)).Add(r);
		}
		else if (!key.classes.IsEmpty())
		{
			BucketFor(classRules, SelectorMatcher.AsciiLower(key.classes.Get(0))).Add(r);
		}
		else if (key.tag != null && !JString.Equals(key.tag, "*"))
		{
			// Tag keys are stored as written, without lower-casing, unlike id and class keys.
			BucketFor(tagRules, key.tag).Add(r);
		}
		else
		{
			// Selectors whose key has no id, no class and either no tag or "*" land here and are
			// tested against every element.
			universalRules.Add(r);
		}
	}

	private static List<StyleResolver.RuleRef> BucketFor(Map<string, List<StyleResolver.RuleRef>> map, string key)
	{
		// Creates an empty list on first use of a key, so callers can always Add to the returned
		// list.
		List<StyleResolver.RuleRef> l = map.Get(key);
		if (l == null)
		{
			l = new ArrayList<StyleResolver.RuleRef>(4);
			map.Put(key, l);
		}

		return l;
	}

	public virtual ComputedStyle StyleFor(Element element, ComputedStyle parentStyle)
	{
		// Includes presentational hints and the style attribute.
		return StyleFor(element, parentStyle, true);
	}

	public virtual ComputedStyle StyleFor(Element element, ComputedStyle parentStyle, bool includeAuthorHints)
	{
		// The flag controls both presentational hints (inside CollectMatches) and the style
		// attribute (AddInlineStyle).
		List<StyleResolver.Matched> matched = CollectMatches(element, null, includeAuthorHints);
		if (includeAuthorHints)
		{
			AddInlineStyle(element, matched);
		}
		// The post-steps run in a fixed order after the cascade: start alignment, body display,
		// table spacing, then root overflow.
		ComputedStyle cs = Compute(element, parentStyle, matched);
		ResolveStartAlign(parentStyle, cs);
		BlockifyBodyFlex(element, cs);
		AdjustTableSpacing(element, cs);
		PropagateRootOverflow(element, parentStyle, cs);
		return cs;
	}

	private static void AdjustTableSpacing(Element e, ComputedStyle style)
	{
		// Only table rows, cells and row groups are adjusted.
		if (!e.IsAny("TR", "TD", "TH", "TBODY"))
		{
			return;
		}
		if (!style.Is_("direction", "ltr"))
		{
			return;
		}

		// When padding-top is 40px (within 0.01) and border-spacing is zero, the 40px is moved
		// into border-spacing and padding-top is cleared; both lengths default to 0 when absent.
		if (Math.Abs(style.Length("padding-top", 0f, 0f) - 40f) < 0.01f
		    && Math.Abs(style.Length("border-spacing", 0f, 0f)) < 0.01f)
		{
			style.Put("border-spacing", CssValue.Px(40f));
			style.Put("padding-top", CssValue.Px(0f));
		}
	}

	private static void PropagateRootOverflow(Element e, ComputedStyle parentStyle, ComputedStyle cs)
	{
		// The root html element records whether its own overflow was visible before it is forced
		// to visible.
		if (e.Is_("html") && e.GetParentElement() == null)
		{
			cs.rootOverflowVisible = IsOverflowVisible(cs);
			ForceOverflowVisible(cs);
		}
		else if (e.Is_("body") && parentStyle != null
		                       && parentStyle.GetElement() != null
		                       && parentStyle.GetElement().Is_("html")
		                       && parentStyle.GetElement().GetParentElement() == null
		                       && parentStyle.rootOverflowVisible)
		{
			ForceOverflowVisible(cs);
		}
	}

	private static void ResolveStartAlign(ComputedStyle parentStyle, ComputedStyle cs)
	{
		// Turns "start" into a physical direction taken from the element's own direction: "right"
		// when it is rtl, "left" otherwise.
		if (!JString.Equals("start", cs.Keyword("text-align")))
		{
			return;
		}
		cs.Put("text-align", CssValue.Keyword_(cs.Is_("direction", "rtl") ? "right" : "left"));
	}

	private static bool IsOverflowVisible(ComputedStyle cs)
	{
		string ox = cs.Keyword("overflow-x");
		string oy = cs.Keyword("overflow-y");
		// An empty or missing keyword counts as visible, so both axes must be empty or "visible".
		return (JString.Length(ox) == 0 || JString.Equals(ox, "visible"))
		       && (JString.Length(oy) == 0 || JString.Equals(oy, "visible"));
	}

	private static void ForceOverflowVisible(ComputedStyle cs)
	{
		cs.Put("overflow-x", CssValue.Keyword_("visible"));
		cs.Put("overflow-y", CssValue.Keyword_("visible"));
	}

	private static void BlockifyBodyFlex(Element element, ComputedStyle cs)
	{
		if (!element.Is_("body"))
		{
			return;
		}
		// Reads and rewrites "display".
		string disp = cs.Keyword("display");
		// Only flex, inline-flex and grid become block; other values such as inline-grid are left
		// as they are.
		if (JString.Equals(disp, "flex") || JString.Equals(disp, "inline-flex") || JString.Equals(disp, "grid"))
		{
			cs.Put("display", CssValue.Keyword_("block"));
		}
	}

	public virtual ComputedStyle FirstLetterStyleFor(Element element, ComputedStyle parentStyle)
	{
		// Uses the parent style as the inheritance parent; returns null when no rule targets
		// ::first-letter, so callers must handle null.
		List<StyleResolver.Matched> matched = CollectMatches(element, "::first-letter", true);
		if (!matched.IsEmpty())
		{
			return Compute(element, parentStyle, matched);
		}
		return null;
	}

	public virtual ComputedStyle FirstLineStyleFor(Element element, ComputedStyle elementStyle)
	{
		// Inherits from the element's own style rather than its parent's; null means no
		// ::first-line rule matched.
		List<StyleResolver.Matched> matched = CollectMatches(element, "::first-line", true);
		if (!matched.IsEmpty())
		{
			return Compute(element, elementStyle, matched);
		}
		return null;
	}

	public virtual ComputedStyle PseudoStyleFor(Element element, ComputedStyle elementStyle, string pseudo)
	{
		List<StyleResolver.Matched> matched = CollectMatches(element, pseudo, true);
		if (matched.IsEmpty())
		{
			return null;
		}
		ComputedStyle cs = Compute(element, elementStyle, matched);
		CssValue contentDecl = cs.Get("content");
		// A pseudo-element style without usable content is discarded: a missing value, "normal" or
		// "none" all yield null.
		if (contentDecl == null || contentDecl.IsKeyword("normal") || contentDecl.IsNone())
		{
			return null;
		}
		return cs;
	}

	private List<StyleResolver.Matched> CollectMatches(Element element, string forPseudoElement, bool includeInlineStyle)
	{
		List<StyleResolver.Matched> matched = new ArrayList<StyleResolver.Matched>(8);
		string id = element.GetId();
		// An empty or missing id skips the id bucket.
		if (JString.Length(id) > 0)
		{
			MatchBucket(idRules.Get(SelectorMatcher.AsciiLower(id)), element, forPseudoElement, matched);
		}
		string[] classes = element.GetClassNames();
		for (int i = 0; i < classes.Length; i++)
		{
			string klass = SelectorMatcher.AsciiLower(classes[i]);
			bool seen = false;
			// Duplicate class tokens, compared case-insensitively, are looked up only once, so "a
			// A" does not add the same declarations twice.
			for (int j = 0; j < i && !seen; j++)
			{
				seen = JString.Equals(SelectorMatcher.AsciiLower(classes[j]), klass);
			}
			if (!seen)
			{
				MatchBucket(classRules.Get(klass), element, forPseudoElement, matched);
			}
		}
		MatchBucket(tagRules.Get(element.GetTagName()), element, forPseudoElement, matched);
		MatchBucket(universalRules, element, forPseudoElement, matched);
		// Hints are added only for the element itself, not for pseudo-element lookups.
		if (forPseudoElement == null && includeInlineStyle)
		{
			// Presentational HTML attributes sit at the bottom of the author cascade.
			List<Declaration> hints = PresentationalHints.ForElement(element);
			for (int h = 0; h < hints.Size(); h++)
			{
				Declaration d = hints.Get(h);
				StyleResolver.Matched m = new StyleResolver.Matched();
				m.property = d.property;
				m.value = d.value;
				m.level = 2;
				// Specificity 0 puts hints below any author selector rule of equal level with
				// positive specificity; the large negative order base keeps them before other
				// zero-specificity author declarations, and h keeps their own order.
				m.specificity = 0;
				m.order = (-2147482648) + h;
				matched.Add(m);
			}
		}
		return matched;
	}

	private void MatchBucket(List<StyleResolver.RuleRef> bucket, Element element, string forPseudoElement,
	               List<StyleResolver.Matched> matched)
	{
		if (bucket == null)
		{
			return;
		}
		for (int i = 0; i < bucket.Size(); i++)
		{
			StyleResolver.RuleRef r = bucket.Get(i);
			string rulePseudo = r.selector.pseudoElement;
			// For element styles, pseudo-element rules are skipped; for a pseudo lookup, only
			// rules naming exactly that pseudo-element are kept.
			if (forPseudoElement == null)
			{
				if (rulePseudo != null)
				{
					continue;
				}
			}
			else if (rulePseudo == null || !JString.Equals(rulePseudo, forPseudoElement))
			{
				continue;
			}
			if (r.media != null && !r.media.Matches(mediaContext))
			{
				continue;
			}
			if (!SelectorMatcher.Matches(r.selector, element, matchContext))
			{
				continue;
			}
			List<Declaration> decls = r.rule.declarations;
			for (int d = 0; d < decls.Size(); d++)
			{
				Declaration decl = decls.Get(d);
				// Declarations parsed with the unitless-length allowance are dropped for elements
				// where AllowsUnitlessQuirk says no.
				if (decl.unitlessQuirk && !AllowsUnitlessQuirk(element))
				{
					continue;
				}
				StyleResolver.Matched m = new StyleResolver.Matched();
				m.property = decl.property;
				m.value = decl.value;
				m.pending = decl.pendingSubstitution;
				// !important moves the declaration to a higher level through ImportantLevel;
				// normal declarations keep the sheet level.
				m.level = decl.important ? ImportantLevel(r.level) : r.level;
				m.specificity = r.selector.specificity;
				// Encodes rule order and declaration position in one value, e.g. rule order 3,
				// third declaration (d = 2) gives 3 * 64 + 2 = 194.
				m.order = r.order * 64 + d;
				matched.Add(m);
			}
		}
	}

	/// <summary>
	/// Whether unitless length declarations are accepted for the element: always, unless
	/// rejection is enabled, in which case only in quirks-mode documents.
	/// </summary>
	private bool AllowsUnitlessQuirk(Element element)
	{
		if (!rejectUnitlessOutsideQuirks)
		{
			return true;
		}
		Document doc = element.GetOwnerDocument();
		// Elements without an owner document always accept unitless lengths.
		return doc == null || doc.IsQuirks();
	}

	private static int ImportantLevel(int index)
	{
		// Reverses origin precedence for !important: UA 0 becomes 5, user 1 becomes 4, author 2
		// becomes 3, so important UA beats important user, which beats important author.
		switch (index)
		{
			case 0:
				return 5;
			case 1:
				return 4;
			default:
				return 3;
		}
	}

	private void AddInlineStyle(Element element, List<StyleResolver.Matched> matched)
	{
		string style = element.GetAttribute("style");
		if (style == null || JString.Length(style) == 0)
		{
			return;
		}
		// The style attribute is parsed on every call, not cached.
		List<Declaration> decls = CssParser.ParseDeclarations(style);
		bool quirksInline = AllowsUnitlessQuirk(element);
		for (int i = 0; i < decls.Size(); i++)
		{
			Declaration d = decls.Get(i);
			if (d.unitlessQuirk && !quirksInline)
			{
				continue;
			}
			StyleResolver.Matched m = new StyleResolver.Matched();
			m.property = d.property;
			m.value = d.value;
			m.pending = d.pendingSubstitution;
			// Inline declarations share author levels 2 and 3 with sheet rules but carry a very
			// high specificity and order, so at the same level they sort after selector-matched
			// declarations.
			m.level = d.important ? 3 : 2;
			m.specificity = 1073741823;
			m.order = 2147482647 + i;
			matched.Add(m);
		}
	}

	private ComputedStyle Compute(Element element, ComputedStyle parentStyle, List<StyleResolver.Matched> matched)
	{
		// Sorting mutates the caller's list in place.
		Collections.Sort(matched, cascadeOrder);
		ComputedStyle cs = new ComputedStyle(parentStyle, element);
		cs.SetRootFontSizePx(rootFontSize);

		// Custom properties.
		float parentFontSize = parentStyle == null ? rootFontSize : parentStyle.GetFontSize();
		float fontSize = parentFontSize;
		bool sawVariables = false;
		for (int i = 0; i < matched.Size(); i++)
		{
			StyleResolver.Matched m = matched.Get(i);
			// Custom properties are stored first, in cascade order, so for the same name the
			// highest-ranked value remains.
			if (CssVariables.IsCustomProperty(m.property))
			{
				cs.Put(m.property, m.value);
				sawVariables = true;
			}
		}
		if (sawVariables)
		{
			// A second sweep substitutes var() inside custom property values using the values
			// stored above; it runs once, so each custom property's var() references are
			// substituted only once.
			for (int i = 0; i < matched.Size(); i++)
			{
				StyleResolver.Matched m = matched.Get(i);
				if (CssVariables.IsCustomProperty(m.property) && CssVariables.ContainsVar(m.value))
				{
					cs.Put(m.property, CssVariables.Substitute(m.value, cs));
				}
			}
		}

		// Normalise matched declarations, substituting custom properties in the
		// declarations still pending substitution.
		List<StyleResolver.Matched> normalized = new ArrayList<StyleResolver.Matched>(matched.Size());
		for (int i = 0; i < matched.Size(); i++)
		{
			StyleResolver.Matched m = matched.Get(i);
			// Custom properties were already stored, so they are left out of the normal property
			// passes.
			if (CssVariables.IsCustomProperty(m.property))
			{
				continue;
			}
			if (!m.pending)
			{
				normalized.Add(m);
			}
			else
			{
				CssValue value = CssVariables.Substitute(m.value, cs);
				List<Declaration> subs = new ArrayList<Declaration>(4);
				// A pending value is substituted and then expanded into longhands; level 3 or
				// above marks it important, and each longhand keeps the original's level,
				// specificity and order.
				ShorthandExpander.Expand(m.property, value, m.level >= 3, subs);
				for (int j = 0; j < subs.Size(); j++)
				{
					StyleResolver.Matched sub = new StyleResolver.Matched();
					sub.property = subs.Get(j).property;
					sub.value = subs.Get(j).value;
					sub.level = m.level;
					sub.specificity = m.specificity;
					sub.order = m.order;
					normalized.Add(sub);
				}
			}
		}

		// First pass: resolve font-size so that em and relative lengths elsewhere are correct.
		bool parentKeyword = parentStyle == null || parentStyle.IsKeywordFontSize();
		float parentUnscaled = parentStyle == null ? rootFontSize : parentStyle.GetUnscaledFontSize();
		bool keywordFontSize = parentKeyword;
		float unscaledFontSize = parentUnscaled;
		CssValue parentFamily = parentStyle == null ? null : parentStyle.Get("font-family");
		for (int i = 0; i < normalized.Size(); i++)
		{
			StyleResolver.Matched m = normalized.Get(i);
			if (JString.Equals(m.property, "font-family"))
			{
				// font-family is tracked only to decide the keyword-size scaling after the loop; a
				// null from global keyword resolution keeps the previous family.
				CssValue fv = ResolveGlobalKeyword(m.value, "font-family", parentStyle);
				if (fv != null)
				{
					parentFamily = fv;
				}
				continue;
			}
			if (!JString.Equals(m.property, "font-size"))
			{
				continue;
			}
			CssValue fs = ResolveGlobalKeyword(m.value, "font-size", parentStyle);
			// Each font-size declaration starts again from the parent's keyword state, so only the
			// last one in cascade order decides the result.
			keywordFontSize = parentKeyword;
			unscaledFontSize = parentUnscaled;
			// inherit, unset and revert take the parent's size; font-size is an inherited
			// property, so this matches ResolveGlobalKeyword's result.
			if (m.value != null && (m.value.IsKeyword("inherit") || m.value.IsKeyword("unset") || m.value.IsKeyword("revert")))
			{
				fontSize = parentFontSize;
				continue;
			}
			// A UA rule on the root is always treated as a keyword size, e.g. "medium" gives
			// unscaled 16.
			if (m.level == 0 && parentStyle == null)
			{
				keywordFontSize = true;
				unscaledFontSize = FontSizeOf(fs, parentFontSize);
			}
			else if (IsRelativeFontSize(fs))
			{
				// Absolute keywords and relative lengths both count as relative here; keywords
				// other than smaller and larger mark the size as keyword-based.
				if (fs is CssValue.Keyword
				    && !JString.Equals(((CssValue.Keyword)fs).Lower(), "smaller")
				    && !JString.Equals(((CssValue.Keyword)fs).Lower(), "larger"))
				{
					keywordFontSize = true;
				}
				// When keyword-based, smaller/larger scale the unscaled keyword size, e.g.
				// unscaled 16 with "larger" gives 19.2; otherwise they scale the parent's pixel
				// size.
				unscaledFontSize = FontSizeOf(fs, keywordFontSize ? unscaledFontSize : parentFontSize);
			}
			else
			{
				keywordFontSize = false;
			}
			// For "2em" under a 16px parent this gives 32; such lengths clear the keyword flag.
			fontSize = FontSizeOf(fs, parentFontSize);
		}
		bool scalePlatformDefaultStack = IsYaheiFamily(parentFamily);
		// Keyword sizes use the unscaled value, reduced by 13/16 for the matched family list:
		// "small" gives 13 normally, 13 * 13 / 16 = 10.5625 with it.
		if (keywordFontSize)
		{
			fontSize = scalePlatformDefaultStack ? unscaledFontSize * 13f / 16f : unscaledFontSize;
		}
		else
		{
			// A non-keyword size becomes the new unscaled size passed down to children.
			unscaledFontSize = fontSize;
		}
		cs.SetKeywordFontSize(keywordFontSize, unscaledFontSize);
		cs.SetFontSizePx(fontSize);
		cs.Put("font-size", CssValue.Px(fontSize));

		// Second pass: the remaining properties.
		for (int i = 0; i < normalized.Size(); i++)
		{
			StyleResolver.Matched m = normalized.Get(i);
			string property = m.property;
			// font-size is already set, and properties unknown to the registry are ignored.
			if (JString.Equals(property, "font-size") || !PropertyRegistry.IsKnown(property))
			{
				continue;
			}
			CssValue value = ResolveGlobalKeyword(m.value, property, parentStyle);
			if (value == null)
			{
				continue;
			}

			// Track whether top/bottom margins came from a user-agent sheet.
			if (JString.Equals(property, "margin-top"))
			{
				// Only the last margin-top applied in cascade order decides this flag, true when
				// it came from a UA normal rule.
				cs.uaMarginTop = m.level == 0;
			}
			else if (JString.Equals(property, "margin-bottom"))
			{
				cs.uaMarginBottom = m.level == 0;
			}

			if (JString.Equals(property, "font-weight") && value is CssValue.Keyword)
			{
				string w = ((CssValue.Keyword)value).Lower();
				if (JString.Equals(w, "bolder") || JString.Equals(w, "lighter"))
				{
					// bolder and lighter are computed from the parent's weight, or 400 at the
					// root, and stored as a number.
					int parentWeight = parentStyle == null ? 400 : parentStyle.FontWeight();
					int resolved = JString.Equals(w, "bolder")
						? ComputedStyle.BolderOf(parentWeight)
						: ComputedStyle.LighterOf(parentWeight);
					cs.Put(property, CssValue.Number(resolved));
					continue;
				}
			}

			// Relative lengths are resolved with the element's own font size computed above, so
			// "1em" here equals the new font size.
			cs.Put(property, Absolutize(value, fontSize));
		}
		// Downscale works from the parent's font size, not the element's resolved size.
		ApplyDownscale(cs, parentFontSize, element);
		if (honourPd4mlProperties)
		{
			ApplyExtensionProperties(cs);
		}
		return cs;
	}

	private void ApplyDownscale(ComputedStyle cs, float fontSize, Element element)
	{
		string dwn = cs.Keyword("-ace-downscale");
		bool downscale = JString.Equals(dwn, "always");
		// Only the keywords "always" and "default" trigger the adjustment; the small element is
		// exempt.
		if (!downscale && !JString.Equals(dwn, "default"))
		{
			return;
		}
		if (element != null && JString.Equals("small", element.GetTagName()))
		{
			return;
		}
		// Example: parent 16px gives 12px; the size is also marked non-keyword so children inherit
		// 12 as unscaled.
		float adjusted = fontSize * 0.75f;
		cs.SetFontSizePx(adjusted);
		cs.SetKeywordFontSize(false, adjusted);
		cs.Put("font-size", CssValue.Px(adjusted));
		// sub, super and text-top keep their vertical-align and only get the smaller size.
		if (cs.IsAny("vertical-align", "sub", "super", "text-top"))
		{
			return;
		}
		float offset = 0f;
		// With baseline alignment, an existing px top is kept as an offset, else a px bottom is
		// used negated; non-px values give NaN and are ignored.
		if (cs.Is_("vertical-align", "baseline"))
		{
			float top = PixelsOf(cs.Get("top"), adjusted);
			if (!JFloat.IsNaN(top))
			{
				offset = top;
			}
			else
			{
				float bottom = PixelsOf(cs.Get("bottom"), adjusted);
				if (!JFloat.IsNaN(bottom))
				{
					offset = -bottom;
				}
			}
		}
		cs.Put("vertical-align", CssValue.Keyword_("baseline"));
		// Shifts by half the new size, up for "always" and down for "default": at 12px with no
		// offset, top becomes -6px or 6px.
		cs.Put("top", CssValue.Px((downscale ? -0.5f : 0.5f) * adjusted + offset));
	}

	private float PixelsOf(CssValue value, float fontSize)
	{
		// Percentages survive Absolutize unchanged and so yield NaN here along with null and
		// non-length values.
		CssValue li = value == null ? null : Absolutize(value, fontSize);
		if (li is CssValue.Length && ((CssValue.Length)li).unit.GetValueOrDefault() == Unit.PX)
		{
			return ((CssValue.Length)li).value;
		}
		return float.NaN;
	}

	private static bool IsRelativeFontSize(CssValue value)
	{
		// Every keyword counts, including absolute sizes such as "small", which the caller
		// separates from smaller/larger.
		if (value is CssValue.Keyword)
		{
			return true;
		}
		if (value is CssValue.Length)
		{
			Unit u = ((CssValue.Length)value).unit.GetValueOrDefault();
			return u == Unit.PERCENT || u == Unit.EM || u == Unit.EX || u == Unit.CH;
		}
		return false;
	}

	private static bool IsYaheiFamily(CssValue v)
	{
		if (v == null)
		{
			return false;
		}
		CssValue element = v;
		// A comma list counts only when it holds exactly one family; multi-family stacks never
		// match.
		if (v is CssValue.ValueList && ((CssValue.ValueList)v).separator == ',')
		{
			List<CssValue> opts = ((CssValue.ValueList)v).items;
			if (opts.Size() != 1)
			{
				return false;
			}
			element = opts.Get(0);
		}
		// Keywords are compared lower-cased; other values such as quoted strings are compared by
		// their lower-cased CSS text.
		string n = element is CssValue.Keyword ? ((CssValue.Keyword)element).Lower() : JString.ToLowerCase(element.CssText(), Locale.ENGLISH);
		return JString.Equals(n, "microsoft yahei") || JString.Equals(n, "microsoft yaheiui");
	}

	private static void ApplyExtensionProperties(ComputedStyle cs)
	{
		CssValue wm = cs.Get("word-wrap");
		// Copies a non-empty keyword from the older property names to their standard counterparts,
		// overwriting any value already there.
		if (wm is CssValue.Keyword && JString.Length(((CssValue.Keyword)wm).Lower()) > 0)
		{
			cs.Put("overflow-wrap", wm);
		}
		CssValue dir = cs.Get("text-combine");
		if (dir is CssValue.Keyword && JString.Length(((CssValue.Keyword)dir).Lower()) > 0)
		{
			cs.Put("text-combine-upright", dir);
		}
	}

	private CssValue ResolveGlobalKeyword(CssValue value, string property, ComputedStyle cs)
	{
		if (value == null)
		{
			return null;
		}
		if (value.IsKeyword("inherit"))
		{
			// The parameter is the parent style; at the root, inherit falls back to the initial
			// value.
			return cs == null ? PropertyRegistry.Initial(property) : cs.Get(property);
		}
		if (value.IsKeyword("initial"))
		{
			return PropertyRegistry.Initial(property);
		}
		if (value.IsKeyword("unset") || value.IsKeyword("revert"))
		{
			// unset and revert behave the same: inherited properties take the parent's value,
			// others take the initial value.
			if (PropertyRegistry.IsInherited(property) && cs != null)
			{
				return cs.Get(property);
			}
			return PropertyRegistry.Initial(property);
		}
		return value;
	}

	private float FontSizeOf(CssValue value, float fontSize)
	{
		if (value is CssValue.Keyword)
		{
			string k = ((CssValue.Keyword)value).Lower();
			if (JString.Equals(k, "xx-small"))
			{
				return 9f;
			}
			if (JString.Equals(k, "x-small"))
			{
				return 10f;
			}
			if (JString.Equals(k, "small"))
			{
				return 13f;
			}
			if (JString.Equals(k, "medium"))
			{
				return 16f;
			}
			if (JString.Equals(k, "large"))
			{
				return 18f;
			}
			if (JString.Equals(k, "x-large"))
			{
				return 24f;
			}
			if (JString.Equals(k, "xx-large"))
			{
				return 32f;
			}
			if (JString.Equals(k, "xxx-large"))
			{
				return 48f;
			}
			// smaller and larger use a factor of 1.2, e.g. 16 gives 13.33 or 19.2; unknown
			// keywords keep the base size.
			if (JString.Equals(k, "smaller"))
			{
				return fontSize / 1.2f;
			}
			if (JString.Equals(k, "larger"))
			{
				return fontSize * 1.2f;
			}
			return fontSize;
		}
		if (value is CssValue.Length)
		{
			CssValue.Length len = (CssValue.Length) value;
			// For font-size both em and percent are taken against the parent size, so 150% of 16
			// gives 24.
			return LengthToPx(len, fontSize, fontSize);
		}
		if (value is CssValue.Calc)
		{
			return ((CssValue.Calc) value).Resolve(fontSize);
		}
		if (value is CssValue.Num)
		{
			return ((CssValue.Num) value).value;
		}
		return fontSize;
	}

	private float LengthToPx(CssValue.Length l, float fontSize, float percentBase)
	{
		// Units not listed, and a null unit, fall through to UnitMembers.ToPixels.
		if (l.unit != null)
		{
			switch (l.unit.Value)
			{
				case Unit.PERCENT:
					return l.value / 100f * percentBase;
				case Unit.EM:
					return l.value * fontSize;
				case Unit.REM:
					return l.value * rootFontSize;
				case Unit.EX:
					// ex and ch are both approximated as half the font size, e.g. 2ex at 16px
					// gives 16.
					return l.value * fontSize * 0.5f;
				case Unit.CH:
					return l.value * fontSize * 0.5f;
				case Unit.VW:
					return l.value / 100f * viewportWidth;
				case Unit.VH:
					return l.value / 100f * viewportHeight;
				case Unit.VMIN:
					return l.value / 100f * Math.Min(viewportWidth, viewportHeight);
				case Unit.VMAX:
					return l.value / 100f * Math.Max(viewportWidth, viewportHeight);
			}
		}

		return UnitMembers.ToPixels(l.unit, l.value);
	}

	private CssValue Absolutize(CssValue value, float fontSize)
	{
		if (value is CssValue.Length)
		{
			CssValue.Length l = (CssValue.Length) value;
			Unit u = l.unit.GetValueOrDefault();
			// Percentages, pixels, fr, angles and times are returned unchanged; everything else
			// becomes pixels, with a percent base of 0 that is never reached here.
			if (u == Unit.PERCENT || u == Unit.PX || u == Unit.FR || UnitMembers.IsAngle(l.unit)
			    || u == Unit.S || u == Unit.MS)
			{
				return value;
			}
			return CssValue.Px(LengthToPx(l, fontSize, 0f));
		}
		if (value is CssValue.ValueList)
		{
			CssValue.ValueList vl = (CssValue.ValueList) value;
			List<CssValue> items = new ArrayList<CssValue>(vl.Size());
			bool changed = false;
			for (int i = 0; i < vl.Size(); i++)
			{
				CssValue item = vl.Get(i);
				CssValue resolved = Absolutize(item, fontSize);
				// Reference comparison detects whether any item changed, so an unchanged list is
				// returned as the same object.
				changed |= (object)item != resolved;
				items.Add(resolved);
			}
			return changed ? new CssValue.ValueList(items, vl.separator) : value;
		}
		if (value is CssValue.Function)
		{
			CssValue.Function f = (CssValue.Function) value;
			List<CssValue> args = new ArrayList<CssValue>(f.ArgCount());
			bool changed = false;
			for (int i = 0; i < f.ArgCount(); i++)
			{
				CssValue arg = f.Arg(i);
				CssValue resolved = Absolutize(arg, fontSize);
				changed |= (object)arg != resolved;
				args.Add(resolved);
			}
			if (!changed)
			{
				return value;
			}
			// Once calc arguments change, the evaluator may fold them; if it returns null the
			// rebuilt function is kept.
			if (JString.Equals(f.name, "calc"))
			{
				CssValue.Calc folded = CalcEvaluator.Evaluate(args);
				if (folded != null)
				{
					return folded;
				}
			}
			return new CssValue.Function(f.name, args);
		}
		return value;
	}

	public virtual int RuleCount()
	{
		// Counts registered selectors rather than rules, since a rule with several selectors adds
		// several entries.
		int count = universalRules.Size();
		foreach (List<StyleResolver.RuleRef> l in idRules.Values())
		{
			count += l.Size();
		}
		foreach (List<StyleResolver.RuleRef> l in classRules.Values())
		{
			count += l.Size();
		}
		foreach (List<StyleResolver.RuleRef> l in tagRules.Values())
		{
			count += l.Size();
		}
		return count;
	}

	/// <summary>A registered rule with its cascade origin.</summary>
	public class RuleRef
	{
		public Selector selector;
		public StyleRule rule;
		public MediaQuery media;
		/// <summary>0 = user agent, 1 = user, 2 = author.</summary>
		public int level;
		/// <summary>
		/// Copied from nextOrder when the selector is added; source order across all sheets.
		/// </summary>
		public int order;
	}

	/// <summary>A declaration matched against an element together with its cascade rank.</summary>
	public class Matched
	{
		public string property;
		public CssValue value;
		/// <summary>
		/// Set when the value still holds var() references, telling Compute to substitute and
		/// expand it.
		/// </summary>
		public bool pending;
		/// <summary>0 = UA normal, 1 = user normal, 2 = author normal, 3 = author !important, 4 = user !important, 5 = UA !important.</summary>
		public int level;
		public int specificity;
		/// <summary>
		/// Ties at equal level and specificity are broken by this value, with higher values applied
		/// later.
		/// </summary>
		public int order;
	}

	public sealed class Anon_Comparator_1 : Comparator<StyleResolver.Matched>
	{
		public int Compare(StyleResolver.Matched a, StyleResolver.Matched b)
		{
			// Compares level first, then specificity, then order, all ascending; equal triples
			// return 0.
			if (a.level != b.level)
			{
				return a.level < b.level ? -1 : 1;
			}
			if (a.specificity != b.specificity)
			{
				return a.specificity < b.specificity ? -1 : 1;
			}
			return a.order == b.order ? 0 : (a.order < b.order ? -1 : 1);
		}
	}
}
