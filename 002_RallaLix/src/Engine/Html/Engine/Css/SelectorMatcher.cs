/*
 * Tests whether a DOM element matches a parsed CSS selector. A selector is a chain of compound
 * nodes read from the rightmost (key) node leftward through next links. Matches checks the key
 * compound against the element first. MatchesHelper then follows each combinator toward parents or
 * earlier siblings, backtracking across candidates until the rest of the chain fits.
 * MatchesCompound applies tag, id, class, attribute and pseudo-class tests, and some
 * pseudo-classes recurse into Matches or into the relative search behind MatchesHas. Nothing is
 * kept between calls; page state such as hover, focus, target and visited links comes in through a
 * Context.
 */
using RallaLix.Engine.Html.Engine.Dom;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;
namespace RallaLix.Engine.Html.Engine.Css
{
	public sealed class SelectorMatcher
	{
		/// <summary>
		/// Attribute names whose values are compared ignoring case. Lookup lowercases the queried
		/// name with English rules first, so only lowercase entries in this set can ever be found.
		/// </summary>
		private static readonly Set<string> caseInsensitiveAttributes = new HashSet<string>(Arrays.AsList(new string[] { baa.bgq.aTp(), baa.bgq.aTQ(), baa.bgq.asa(), baa.bgq.asf(), baa.bgq.aTq(), baa.bgq.aSt(), baa.bgq.aTR(), baa.bgq.aHH(), baa.bgq.ald(), baa.bgq.aTr(), baa.bgq.qf(), baa.bgq.aTS(), baa.bgq.aTs(), baa.bgq.aTT(), baa.bgq.aPU(), baa.bgq.aHf(), baa.bgq.aTl(), baa.bgq.aTt(), baa.bgq.aSX(), baa.bgq.aQu(), baa.bgq.aTU(), baa.bgq.aTu(), baa.bgq.HD(), baa.bgq.aTV(), baa.bgq.hr(), baa.bgq.Df(), baa.bgq.aTv(), baa.bgq.apT(), baa.bgq.aTW(), baa.bgq.aTw(), baa.bgq.asg(), baa.bgq.amC(), baa.bgq.RY(), baa.bgq.aaM(), baa.bgq.xv(), baa.bgq.asA(), baa.bgq.aIr(), baa.bgq.aTX(), baa.bgq.apr(), baa.bgq.aTx(), baa.bgq.aTL(), baa.bgq.KF(), baa.bgq.aal(), baa.bgq.asD(), baa.bgq.aTY(), baa.bgq.ase() }));
		/// <summary>
		/// Page state read by state-dependent pseudo-classes. Any field may be null, and a null
		/// field makes its check fail; with visitedLinks null, no link counts as visited.
		/// </summary>
		public class Context
		{
			/// <summary>
			/// Has every field null, so hover, focus and target identity checks never match when
			/// this context is used.
			/// </summary>
			public static readonly SelectorMatcher.Context DEFAULT = new SelectorMatcher.Context();
			public Element target;
			public Set<string> visitedLinks;
			public Element hover;
			public Element focus;
		}
		/// <summary>
		/// Private constructor: the class is only a holder for static methods.
		/// </summary>
		private SelectorMatcher()
		{
		}
		/// <summary>
		/// Matches with the shared default context, so state-dependent pseudo-classes behave as if
		/// nothing is hovered, focused, targeted or visited.
		/// </summary>
		public static bool Matches(Selector sel, Element e)
		{
			return SelectorMatcher.Matches(sel, e, SelectorMatcher.Context.DEFAULT);
		}

		/// <summary>
		/// A null selector or element gives false. Null subject and outbound arguments mean plain
		/// matching rather than a relative search.
		/// </summary>
		public static bool Matches(Selector sel, Element e, SelectorMatcher.Context ctx)
		{
			if (sel == null || e == null)
			{
				return false;
			}
			if (!SelectorMatcher.MatchesCompound(sel.key, e, ctx))
			{
				return false;
			}
			return SelectorMatcher.MatchesHelper(sel, e, ctx, null, null);
		}

		/// <summary>
		/// Matches the rest of the chain once sel's own compound has matched e. In a relative
		/// search, subject is the chain node standing for the anchor and outbound is the anchor
		/// element itself. At the end of the chain the result is true when there is no anchor, or
		/// when a subject node was used (its identity was already enforced). Otherwise the leftmost
		/// matched element must lie strictly inside outbound.
		/// </summary>
		private static bool MatchesHelper(Selector sel, Element e, SelectorMatcher.Context ctx, Selector subject, Element outbound)
		{
			Selector next = sel.next;
			if (next == null)
			{
				return outbound == null || subject != null || SelectorMatcher.IsAncestor(e, outbound);
			}
			Selector.Combinator? c = sel.combinator;
			// A following node with a null combinator, or an unlisted combinator value, ends here
			// with true and next is not checked.
			if (c.HasValue)
			{
				Selector.Combinator combinatorValue = c.GetValueOrDefault();
				switch (combinatorValue)
				{
					case Selector.Combinator.CHILD:
					{
						Element p = e.GetParentElement();
						return p != null && SelectorMatcher.MatchesSubject(next, p, ctx, subject, outbound) && SelectorMatcher.MatchesHelper(next, p, ctx, subject, outbound);
					}

					// Tries ancestors nearest first and backtracks: if the rest of the chain fails
					// from one ancestor, a farther one is tried, so the result is true if any
					// ancestor works.
					case Selector.Combinator.DESCENDANT:
					{
						for (Element a = e.GetParentElement(); a != null; a = a.GetParentElement())
						{
							if (SelectorMatcher.MatchesSubject(next, a, ctx, subject, outbound) && SelectorMatcher.MatchesHelper(next, a, ctx, subject, outbound))
							{
								return true;
							}
						}
						return false;
					}

					case Selector.Combinator.ADJACENT:
					{
						Element prev = e.GetPreviousElementSibling();
						return prev != null && SelectorMatcher.MatchesSubject(next, prev, ctx, subject, outbound) && SelectorMatcher.MatchesHelper(next, prev, ctx, subject, outbound);
					}

					// Same backtracking as DESCENDANT, but over earlier siblings, nearest first.
					case Selector.Combinator.SIBLING:
					{
						for (Element sibling = e.GetPreviousElementSibling(); sibling != null; sibling = sibling.GetPreviousElementSibling())
						{
							if (SelectorMatcher.MatchesSubject(next, sibling, ctx, subject, outbound) && SelectorMatcher.MatchesHelper(next, sibling, ctx, subject, outbound))
							{
								return true;
							}
						}
						return false;
					}

					default:
						break;
				}
			}
			return true;
		}

		/// <summary>
		/// For the subject node the compound is not tested at all. The candidate only has to be the
		/// anchor element, compared by reference.
		/// </summary>
		private static bool MatchesSubject(Selector s, Element e, SelectorMatcher.Context ctx, Selector subject, Element outbound)
		{
			return (object)s != (object)subject ? SelectorMatcher.MatchesCompound(s.key, e, ctx) : (object)e == (object)outbound;
		}

		/// <summary>
		/// Strict check that starts at desc's parent, so desc is never its own ancestor.
		/// </summary>
		private static bool IsAncestor(Element desc, Element anc)
		{
			for (Element p = desc.GetParentElement(); p != null; p = p.GetParentElement())
			{
				if ((object)p == (object)anc)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Tests run in a fixed order and the first failure returns false. The tag is compared
		/// exactly against GetTagName, unless it is null or one fixed wildcard value, which accept
		/// any element.
		/// </summary>
		private static bool MatchesCompound(Selector.Compound c, Element e, SelectorMatcher.Context ctx)
		{
			if (c.tag != null && !JString.Equals(c.tag, baa.bgq.YH()) && !JString.Equals(c.tag, e.GetTagName()))
			{
				return false;
			}
			// The owner document is consulted only when there is an id or class to compare, since
			// only those comparisons change in quirks mode.
			bool quirksCase = c.id != null || !c.classes.IsEmpty() ? SelectorMatcher.IsQuirks(e) : false;
			if (c.id != null)
			{
				// In quirks mode the id comparison ignores ASCII case; otherwise it is exact.
				if (!(quirksCase ? SelectorMatcher.AsciiEqualsIgnoreCase(c.id, e.GetId()) : JString.Equals(c.id, e.GetId())))
				{
					return false;
				}
			}
			for (int i = 0; i < c.classes.Size(); i++)
			{
				if (!(quirksCase ? SelectorMatcher.HasClassIgnoringCase(e, c.classes.Get(i)) : e.HasClass(c.classes.Get(i))))
				{
					return false;
				}
			}
			for (int i = 0; i < c.attributes.Size(); i++)
			{
				if (!SelectorMatcher.MatchesAttribute(c.attributes.Get(i), e))
				{
					return false;
				}
			}
			for (int i = 0; i < c.pseudoClasses.Size(); i++)
			{
				if (!SelectorMatcher.MatchesPseudo(c.pseudoClasses.Get(i), e, ctx))
				{
					return false;
				}
			}
			return true;
		}

		private static bool IsQuirks(Element e)
		{
			Document doc = e.GetOwnerDocument();
			return doc != null && doc.IsQuirks();
		}

		/// <summary>
		/// True if any of the element's class names equals expected ignoring ASCII case.
		/// </summary>
		private static bool HasClassIgnoringCase(Element e, string expected)
		{
			foreach (string c in e.GetClassNames())
			{
				if (SelectorMatcher.AsciiEqualsIgnoreCase(c, expected))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Compares length first, then char by char, folding only A–Z. Example: "Foo" and "fOO"
		/// match because 'F' (70) and 'O' (79) lower to 102 and 111.
		/// </summary>
		public static bool AsciiEqualsIgnoreCase(string a, string b)
		{
			if (JString.Length(a) != JString.Length(b))
			{
				return false;
			}
			for (int i = 0; i < JString.Length(a); i++)
			{
				char x = JString.CharAt(a, i);
				char y = JString.CharAt(b, i);
				if (x != y && SelectorMatcher.AsciiLower(x) != SelectorMatcher.AsciiLower(y))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Only 65–90 ('A'–'Z') shift by 32, e.g. 'Q' (81) becomes 'q' (113). Every other char,
		/// including non-ASCII letters, is returned unchanged.
		/// </summary>
		public static char AsciiLower(char c)
		{
			return c < (char)65 || c > (char)90 ? c : (char)(c + 32);
		}

		/// <summary>
		/// Returns s itself if it has no A–Z. Otherwise it copies and lowers from the first
		/// uppercase char onward, since earlier chars are already known not to need it.
		/// </summary>
		public static string AsciiLower(string s)
		{
			for (int i = 0; i < JString.Length(s); i++)
			{
				char c = JString.CharAt(s, i);
				if (c >= (char)65 && c <= (char)90)
				{
					char[] chars = JString.ToCharArray(s);
					for (int j = i; j < chars.Length; j++)
					{
						chars[j] = SelectorMatcher.AsciiLower(chars[j]);
					}
					return JString.NewString(chars);
				}
			}
			return s;
		}

		/// <summary>
		/// Null gives false. English lowercasing keeps locale-specific case rules out of the
		/// lookup.
		/// </summary>
		public static bool IsCaseInsensitiveHtmlAttribute(string name)
		{
			return name != null && SelectorMatcher.caseInsensitiveAttributes.Contains(JString.ToLowerCase(name, Locale.ENGLISH));
		}

		/// <summary>
		/// A missing attribute fails every operator, EXISTS included.
		/// </summary>
		private static bool MatchesAttribute(Selector.AttributeTest a, Element e)
		{
			string actual = e.GetAttribute(a.name);
			if (actual == null)
			{
				return false;
			}
			Selector.AttributeTest.Op? op = a.op;
			Selector.AttributeTest.Op opValue = RallaLix.Engine.Html.Engine.Css.Selector.AttributeTest.Op.EXISTS;
			if (op.GetValueOrDefault() == opValue && op.HasValue)
			{
				return true;
			}
			// A null test value is replaced by a fixed default string.
			string expected = a.value == null ? baa.bgq.M() : a.value;
			string actualCmp = actual;
			// Case folding applies when the selector asks for it or the attribute name is in the
			// insensitive set. Both sides are lowercased, so the comparisons below stay exact.
			if (a.caseInsensitive || SelectorMatcher.IsCaseInsensitiveHtmlAttribute(a.name))
			{
				expected = JString.ToLowerCase(expected, Locale.ENGLISH);
				actualCmp = JString.ToLowerCase(actualCmp, Locale.ENGLISH);
			}
			op = a.op;
			if (op.HasValue)
			{
				switch (op.GetValueOrDefault())
				{
					case Selector.AttributeTest.Op.EQUALS:
						return JString.Equals(actualCmp, expected);

					case Selector.AttributeTest.Op.INCLUDES:
						// An empty expected value never matches. Otherwise one whole token must
						// equal expected; a partial token does not count.
						if (JString.Length(expected) == 0)
						{
							return false;
						}
						string[] tokens = JString.Split(actualCmp, baa.bgq.kC());
						string[] array = tokens;
						for (int i = 0; i < array.Length; i++)
						{
							string tok = array[i];
							if (JString.Equals(tok, expected))
							{
								return true;
							}
						}
						return false;

					case Selector.AttributeTest.Op.DASH_MATCH:
						// Matches the exact value, or expected followed by a fixed separator at
						// the start of the value.
						return JString.Equals(actualCmp, expected) || JString.StartsWith(actualCmp, expected + baa.bgq.bX());

					// This and the next two operators reject an empty expected value before
					// testing prefix, suffix or containment.
					case Selector.AttributeTest.Op.PREFIX:

						return JString.Length(expected) > 0 && JString.StartsWith(actualCmp, expected);

					case Selector.AttributeTest.Op.SUFFIX:

						return JString.Length(expected) > 0 && JString.EndsWith(actualCmp, expected);

					case Selector.AttributeTest.Op.SUBSTRING:

						return JString.Length(expected) > 0 && JString.Contains(actualCmp, expected);

					default:
						break;
				}
			}
			// A null operator or an unlisted one fails.
			return false;
		}

		/// <summary>
		/// Dispatches on the pseudo-class name, with each branch compared exactly and in order.
		/// Names that match no branch return false.
		/// </summary>
		private static bool MatchesPseudo(Selector.PseudoClass p, Element e, SelectorMatcher.Context ctx)
		{
			string name = p.name;
			if (JString.Equals(name, baa.bgq.zD()))
			{
				// Requires a parentless element with one specific tag.
				return e.GetParentElement() == null && e.Is_(baa.bgq.hO());
			}
			if (JString.Equals(name, baa.bgq.aTB()))
			{
				return e.GetPreviousElementSibling() == null;
			}
			if (JString.Equals(name, baa.bgq.aTb()))
			{
				return e.GetNextElementSibling() == null;
			}
			if (JString.Equals(name, baa.bgq.aTC()))
			{
				return e.GetPreviousElementSibling() == null && e.GetNextElementSibling() == null;
			}
			// TypeIndex counts only siblings sharing the element's tag: a forward index of 1 means
			// first of its type, a reverse index of 1 means last.
			if (JString.Equals(name, baa.bgq.aTc()))
			{
				return SelectorMatcher.TypeIndex(e, false) == 1;
			}
			if (JString.Equals(name, baa.bgq.aTD()))
			{
				return SelectorMatcher.TypeIndex(e, true) == 1;
			}
			if (JString.Equals(name, baa.bgq.aTd()))
			{
				return SelectorMatcher.TypeIndex(e, false) == 1 && SelectorMatcher.TypeIndex(e, true) == 1;
			}
			// These four branches apply the a/b formula to the position among all siblings or
			// among same-tag siblings, counted from the front or the back.
			if (JString.Equals(name, baa.bgq.aTE()))
			{
				return SelectorMatcher.MatchesNth(p, SelectorMatcher.SiblingIndex(e, false));
			}
			if (JString.Equals(name, baa.bgq.aTe()))
			{
				return SelectorMatcher.MatchesNth(p, SelectorMatcher.SiblingIndex(e, true));
			}
			if (JString.Equals(name, baa.bgq.aTF()))
			{
				return SelectorMatcher.MatchesNth(p, SelectorMatcher.TypeIndex(e, false));
			}
			if (JString.Equals(name, baa.bgq.aTf()))
			{
				return SelectorMatcher.MatchesNth(p, SelectorMatcher.TypeIndex(e, true));
			}
			if (JString.Equals(name, baa.bgq.Dw()))
			{
				// Any element child fails, as does any text child with length above zero. Other
				// node kinds are ignored.
				foreach (Node child in e.GetChildNodes())
				{
					if (child is Element)
					{
						return false;
					}
					if (child is TextNode && ((TextNode)child).Length() > 0)
					{
						return false;
					}
				}
				return true;
			}
			if (JString.Equals(name, baa.bgq.Fh()))
			{
				// A null argument gives true, and an empty list also gives true because the loop
				// never runs. Otherwise true only if no argument selector matches.
				if (p.argument == null)
				{
					return true;
				}
				foreach (Selector arg in p.argument)
				{
					if (SelectorMatcher.Matches(arg, e, ctx))
					{
						return false;
					}
				}
				return true;
			}
			// These four names share one rule: true if any argument selector matches. A null or
			// empty argument gives false.
			if (JString.Equals(name, baa.bgq.anr()) || JString.Equals(name, baa.bgq.aTG()) || JString.Equals(name, baa.bgq.aTg()) || JString.Equals(name, baa.bgq.aTH()))
			{
				if (p.argument == null || p.argument.IsEmpty())
				{
					return false;
				}
				foreach (Selector arg in p.argument)
				{
					if (SelectorMatcher.Matches(arg, e, ctx))
					{
						return true;
					}
				}
				return false;
			}
			if (JString.Equals(name, baa.bgq.aTh()))
			{
				return SelectorMatcher.MatchesHas(p.argument, e, ctx);
			}
			if (JString.Equals(name, baa.bgq.hr()))
			{
				// The visited-state lookup uses the element's attribute value as the key, with a
				// fixed default when absent. A null visitedLinks set means no link is visited.
				return SelectorMatcher.IsLink(e) && (ctx.visitedLinks == null || !ctx.visitedLinks.Contains(e.GetAttribute(baa.bgq.jr(), baa.bgq.M())));
			}
			if (JString.Equals(name, baa.bgq.aTI()))
			{
				return SelectorMatcher.IsLink(e) && ctx.visitedLinks != null && ctx.visitedLinks.Contains(e.GetAttribute(baa.bgq.jr(), baa.bgq.M()));
			}
			if (JString.Equals(name, baa.bgq.aTi()))
			{
				return SelectorMatcher.IsLink(e);
			}
			// Reference comparison with the context's hover element. With a null field this never
			// matches.
			if (JString.Equals(name, baa.bgq.aSl()))
			{
				return (object)ctx.hover == (object)e;
			}
			if (JString.Equals(name, baa.bgq.aTJ()) || JString.Equals(name, baa.bgq.aTj()) || JString.Equals(name, baa.bgq.aTK()))
			{
				return (object)ctx.focus == (object)e;
			}
			// This branch and one below return false for every element.
			if (JString.Equals(name, baa.bgq.aTk()))
			{
				return false;
			}
			if (JString.Equals(name, baa.bgq.aTL()))
			{
				return (object)ctx.target == (object)e;
			}
			// True when either of two attributes is present.
			if (JString.Equals(name, baa.bgq.aHH()))
			{
				return e.HasAttribute(baa.bgq.aHH()) || e.HasAttribute(baa.bgq.apr());
			}
			if (JString.Equals(name, baa.bgq.aTl()))
			{
				return e.HasAttribute(baa.bgq.aTl());
			}
			// True only for an element with one of the listed tags that lacks the attribute tested
			// in the branch above.
			if (JString.Equals(name, baa.bgq.aTM()))
			{
				return !e.HasAttribute(baa.bgq.aTl()) && e.IsAny(new string[] { baa.bgq.aaL(), baa.bgq.aKE(), baa.bgq.aHi(), baa.bgq.aHI(), baa.bgq.apR(), baa.bgq.apS(), baa.bgq.agZ() });
			}
			if (JString.Equals(name, baa.bgq.aTm()))
			{
				return e.HasAttribute(baa.bgq.aTm());
			}
			if (JString.Equals(name, baa.bgq.aTN()))
			{
				return e.IsAny(new string[] { baa.bgq.aaL(), baa.bgq.aHi(), baa.bgq.aHI() }) && !e.HasAttribute(baa.bgq.aTm());
			}
			if (JString.Equals(name, baa.bgq.aTn()))
			{
				return e.HasAttribute(baa.bgq.RY()) || !e.IsAny(new string[] { baa.bgq.aaL(), baa.bgq.aHI() });
			}
			if (JString.Equals(name, baa.bgq.aTO()))
			{
				return e.IsAny(new string[] { baa.bgq.aaL(), baa.bgq.aHI() }) && !e.HasAttribute(baa.bgq.RY());
			}
			if (JString.Equals(name, baa.bgq.aTo()))
			{
				return e.HasAttribute(baa.bgq.alV()) && JString.Length(e.GetAttribute(baa.bgq.hF(), baa.bgq.M())) == 0;
			}
			if (JString.Equals(name, baa.bgq.aTP()))
			{
				return false;
			}
			if (JString.Equals(name, baa.bgq.bn()))
			{
				return e.HasAttribute(baa.bgq.aHH()) || e.HasAttribute(baa.bgq.apr());
			}
			if (JString.Equals(name, baa.bgq.HD()))
			{
				// The argument has every occurrence of one fixed substring removed; a null
				// argument becomes the default string.
				string argLc = p.stringArgument == null ? baa.bgq.M() : JString.Replace(p.stringArgument, baa.bgq.Ci(), baa.bgq.M());
				// The nearest element, self included, with a non-empty value decides; farther
				// ancestors are never consulted. Empty values are skipped and the walk continues
				// upward.
				for (Element cur = e; cur != null; cur = cur.GetParentElement())
				{
					string val = cur.GetAttribute(baa.bgq.HD());
					if (val != null && JString.Length(val) > 0)
					{
						// Matches if the value equals the argument ignoring case, or starts with
						// the argument plus a separator once both are lowercased with English
						// rules.
						return JString.EqualsIgnoreCase(val, argLc) || JString.StartsWith(JString.ToLowerCase(val, Locale.ENGLISH), JString.ToLowerCase(argLc, Locale.ENGLISH) + baa.bgq.bX());
					}
				}
				return false;
			}
			if (JString.Equals(name, baa.bgq.aIr()))
			{
				return e.GetParentElement() == null;
			}
			return false;
		}

		/// <summary>
		/// True if any relative selector in the list matches from scope. A null or empty list gives
		/// false.
		/// </summary>
		private static bool MatchesHas(List<Selector> argument, Element scope, SelectorMatcher.Context ctx)
		{
			if (argument == null || argument.IsEmpty())
			{
				return false;
			}
			foreach (Selector rel in argument)
			{
				if (SelectorMatcher.MatchesHasRelative(rel, scope, ctx))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The chain's last node, if it is a tagless universal compound, stands for the anchor. The
		/// combinator linking it to the node before it picks the search direction, and DESCENDANT
		/// is used when no such node exists.
		/// </summary>
		private static bool MatchesHasRelative(Selector rel, Element anchor, SelectorMatcher.Context ctx)
		{
			Selector remainder = null;
			Selector.Combinator? firstComb = Selector.Combinator.DESCENDANT;
			for (Selector cur = rel; cur.next != null; cur = cur.next)
			{
				Selector.Compound c = cur.next.key;
				if (cur.next.next == null && c.tag == null && c.IsUniversal())
				{
					remainder = cur.next;
					firstComb = cur.combinator;
				}
			}
			// A relative selector made of one bare universal compound is rejected.
			if (rel.key.tag == null && rel.key.IsUniversal() && rel.next == null)
			{
				return false;
			}
			// For sibling combinators, each later sibling of the anchor and each of its
			// descendants is tried. MatchesHelper then enforces the exact relation to the anchor
			// through MatchesSubject. Otherwise only the anchor's subtree is searched.
			if (firstComb.GetValueOrDefault() == Selector.Combinator.ADJACENT || firstComb.GetValueOrDefault() == Selector.Combinator.SIBLING)
			{
				for (Element sib = anchor.GetNextElementSibling(); sib != null; sib = sib.GetNextElementSibling())
				{
					if (SelectorMatcher.HasMatchesSelfOrDescendant(rel, sib, ctx, remainder, anchor) || SelectorMatcher.HasSearchDescendant(sib, rel, ctx, remainder, anchor))
					{
						return true;
					}
				}
				return false;
			}
			return SelectorMatcher.HasSearchDescendant(anchor, rel, ctx, remainder, anchor);
		}

		/// <summary>
		/// Same two steps as Matches, but with the anchor placeholder and anchor element passed
		/// through.
		/// </summary>
		private static bool HasMatchesSelfOrDescendant(Selector rel, Element e, SelectorMatcher.Context ctx, Selector remainder, Element outbound)
		{
			return SelectorMatcher.MatchesCompound(rel.key, e, ctx) && SelectorMatcher.MatchesHelper(rel, e, ctx, remainder, outbound);
		}

		/// <summary>
		/// Recursive depth-first search over element children. Non-element nodes are skipped, scope
		/// itself is not tested, and recursion depth follows tree depth.
		/// </summary>
		private static bool HasSearchDescendant(Element scope, Selector rel, SelectorMatcher.Context ctx, Selector remainder, Element outbound)
		{
			foreach (Node cn in scope.GetChildNodes())
			{
				if (cn is Element)
				{
					Element child = (Element)cn;
					if (SelectorMatcher.HasMatchesSelfOrDescendant(rel, child, ctx, remainder, outbound) || SelectorMatcher.HasSearchDescendant(child, rel, ctx, remainder, outbound))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// An element counts as a link only if it has one of three tags and carries the reference
		/// attribute.
		/// </summary>
		private static bool IsLink(Element e)
		{
			return (e.Is_(baa.bgq.Ut()) || e.Is_(baa.bgq.aIp()) || e.Is_(baa.bgq.hr())) && e.HasAttribute(baa.bgq.jr());
		}

		/// <summary>
		/// Checks whether i = a·n + b for some n ≥ 0. Example: a=2, b=1, i=5 gives diff 4, and 4 %
		/// 2 == 0, so true. With a=-1, b=3: i=2 gives diff -1 and matches, while i=4 gives diff 1
		/// &gt; 0 and fails.
		/// </summary>
		private static bool MatchesNth(Selector.PseudoClass p, int i)
		{
			int a = p.a;
			int b = p.b;
			if (a == 0)
			{
				return i == b;
			}
			int diff = i - b;
			if (a > 0)
			{
				return diff >= 0 && diff % a == 0;
			}
			return diff <= 0 && diff % a == 0;
		}

		/// <summary>
		/// Gives a 1-based position, or 1 with no parent. Example: four children with e at index 1
		/// give 2 forward and 3 reversed.
		/// </summary>
		private static int SiblingIndex(Element e, bool reverse)
		{
			Element p = e.GetParentElement();
			if (p == null)
			{
				return 1;
			}
			List<Element> siblings = p.GetChildElements();
			int index = siblings.IndexOf(e);
			if (index < 0)
			{
				return 1;
			}
			return reverse ? siblings.Size() - index : index + 1;
		}

		/// <summary>
		/// Counts same-tag siblings up to and including e. Example: children p, div, p, p with e
		/// the second p gives 2 both forward and reversed.
		/// </summary>
		private static int TypeIndex(Element e, bool reverse)
		{
			Element p = e.GetParentElement();
			if (p == null)
			{
				return 1;
			}
			string tag = e.GetTagName();
			List<Element> siblings = p.GetChildElements();
			int count = 0;
			if (!reverse)
			{
				for (int i = 0; i < siblings.Size(); i++)
				{
					Element s = siblings.Get(i);
					if (JString.Equals(s.GetTagName(), tag))
					{
						count++;
						if ((object)s == (object)e)
						{
							return count;
						}
					}
				}
			}
			else
			{
				for (int i = siblings.Size() - 1; i >= 0; i--)
				{
					Element s = siblings.Get(i);
					if (JString.Equals(s.GetTagName(), tag))
					{
						count++;
						if ((object)s == (object)e)
						{
							return count;
						}
					}
				}
			}
			// Reached only if e is not among its parent's children, which gives 1.
			return 1;
		}
	}
}
