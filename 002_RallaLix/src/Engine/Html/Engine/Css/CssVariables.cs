using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Engine.Css
{
	/// <summary><c>var()</c> substitution - CSS Custom Properties, Level 1. A <c>var()</c> reference degrades to its fallback or, when that is absent,
	/// an empty keyword.</summary>
	public sealed class CssVariables
	{
		/// <summary>
		/// The class holds only static members and is never instantiated.
		/// </summary>
		private CssVariables()
		{
		}

		/// <summary>
		/// A name counts as custom only with at least one character after the leading "--", so "--"
		/// alone is rejected.
		/// </summary>
		public static bool IsCustomProperty(string name)
		{
			return JString.Length(name) > 2 && JString.CharAt(name, 0) == '-' && JString.CharAt(name, 1) == '-';
		}

		/// <summary>Whether the value (recursing into list members) contains a <c>var()</c> reference.</summary>
		public static bool ContainsVar(CssValue v)
		{
			if (v is CssValue.Function f)
			{
				if (JString.Equals(f.name, "var"))
				{
					return true;
				}
				for (int i = 0; i < f.ArgCount(); i++)
				{
					if (ContainsVar(f.Arg(i)))
					{
						return true;
					}
				}
				return false;
			}
			if (v is CssValue.ValueList vl)
			{
				List<CssValue> items = vl.items;
				for (int i = 0; i < items.Size(); i++)
				{
					if (ContainsVar(items.Get(i)))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>Replaces every <c>var()</c> reference, resolving fallbacks and the style's custom properties; substitution stops after a bounded
		/// nesting depth.</summary>
		public static CssValue Substitute(CssValue v, ComputedStyle style)
		{
			return Resolve(v, style, 0);
		}

		private static CssValue Resolve(CssValue v, ComputedStyle style, int depth)
		{
			// The depth cap of 12 bounds the recursion. A custom property that refers to itself,
			// directly or through others, comes back partly unresolved instead of recursing
			// without end.
			if (depth > 12 || v == null)
			{
				return v;
			}
			if (v is CssValue.Function f)
			{
				if (JString.Equals(f.name, "var"))
				{
					return ResolveVar(f, style, depth);
				}
				List<CssValue> args = new ArrayList<CssValue>(f.ArgCount());
				bool changed = false;
				for (int i = 0; i < f.ArgCount(); i++)
				{
					CssValue a = f.Arg(i);
					CssValue r = Resolve(a, style, depth + 1);
					// Change is tracked by identity, not equality, so an untouched subtree can be
					// handed back as the very same instance.
					changed |= !ReferenceEquals(a, r);
					args.Add(r);
				}
				// With nothing substituted, the original instance is returned and no copy is
				// allocated.
				if (!changed)
				{
					return v;
				}
				// Only calc() is folded after substitution. When evaluation yields null, the
				// rebuilt function is kept instead.
				if (JString.Equals(f.name, "calc"))
				{
					CssValue c = CalcEvaluator.Evaluate(args);
					if (c != null)
					{
						return c;
					}
				}
				return new CssValue.Function(f.name, args);
			}
			if (v is CssValue.ValueList vl)
			{
				List<CssValue> items = new ArrayList<CssValue>(vl.Size());
				bool changed = false;
				for (int i = 0; i < vl.Size(); i++)
				{
					CssValue it = vl.Get(i);
					CssValue r = Resolve(it, style, depth + 1);
					changed |= !ReferenceEquals(it, r);
					// A var() that expands to a list with the same separator is spliced in flat.
					// For example, "a var(--x) d" with --x = "b c" gives four members rather than
					// three with one nested list.
					if (r is CssValue.ValueList nested && nested.separator == vl.separator)
					{
						items.AddAll(nested.items);
					}
					else
					{
						items.Add(r);
					}
				}
				if (!changed)
				{
					return v;
				}
				return new CssValue.ValueList(items, vl.separator);
			}
			return v;
		}

		private static CssValue ResolveVar(CssValue.Function f, ComputedStyle style, int depth)
		{
			// The custom property is looked up first. The fallback applies only when the name
			// cannot be read, there is no style, or the property is absent.
			string name = Name(f.Arg(0));
			CssValue val = null;
			if (name != null && style != null)
			{
				val = style.CustomProperty(name);
			}
			if (val == null && f.ArgCount() > 1)
			{
				val = f.Arg(1);
			}
			// With neither a value nor a fallback, the reference becomes an empty keyword, never
			// null.
			if (val == null)
			{
				return CssValue.Keyword_(string.Empty);
			}
			// The substituted value is resolved again because it may itself contain var()
			// references.
			return Resolve(val, style, depth + 1);
		}

		/// <summary>The custom-property name of a <c>var()</c> argument - a keyword, the first member of a list, or a color's text.</summary>
		private static string Name(CssValue a)
		{
			if (a is CssValue.Keyword k)
			{
				return k.value;
			}
			if (a is CssValue.ValueList vl && vl.Size() > 0)
			{
				return Name(vl.Get(0));
			}
			if (a is CssValue.Color c)
			{
				return c.CssText();
			}
			return null;
		}

		/// <summary><c>true</c> for the math functions <c>min()</c>, <c>max()</c> and <c>clamp()</c>.</summary>
		public static bool IsMathFunction(CssValue v)
		{
			if (!(v is CssValue.Function f))
			{
				return false;
			}
			string n = f.name;
			return JString.Equals(n, "min") || JString.Equals(n, "max") || JString.Equals(n, "clamp");
		}

		/// <summary>Evaluates a math function against a percentage basis and an em fallback basis. Returns <paramref name="fallback"/> when it cannot be evaluated.</summary>
		public static float ResolveMath(CssValue.Function f, float percentBase, float fallback)
		{
			int n = f.ArgCount();
			if (n == 0)
			{
				return fallback;
			}
			if (JString.Equals(f.name, "clamp"))
			{
				// The result is max(lo, min(hi, mid)). For example, lo=10, mid=30, hi=20 gives 20.
				// When lo exceeds hi, lo wins.
				float lo = ComputedStyle.Resolve(f.Arg(0), percentBase, fallback);
				// Missing arguments collapse onto earlier ones, so a one-argument clamp returns
				// that argument.
				float mid = n > 1 ? ComputedStyle.Resolve(f.Arg(1), percentBase, fallback) : lo;
				// The upper bound falls back to mid, not to the caller's fallback, so an
				// unreadable hi leaves mid unclamped from above.
				float hi = n > 2 ? ComputedStyle.Resolve(f.Arg(2), percentBase, mid) : mid;
				return JMath.Max(lo, JMath.Min(hi, mid));
			}
			bool isMin = JString.Equals(f.name, "min");
			// Each argument that cannot be resolved contributes the fallback to the min or max.
			float v = ComputedStyle.Resolve(f.Arg(0), percentBase, fallback);
			for (int i = 1; i < n; i++)
			{
				float a = ComputedStyle.Resolve(f.Arg(i), percentBase, fallback);
				v = isMin ? JMath.Min(v, a) : JMath.Max(v, a);
			}
			return v;
		}
	}
}
