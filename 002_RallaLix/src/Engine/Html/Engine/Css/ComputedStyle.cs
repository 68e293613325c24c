#pragma warning disable SYSLIB0050
namespace RallaLix.Engine.Html.Engine.Css
{
	using RallaLix.Engine.Html.Engine.Dom;
	using RallaLix.Java.Lang;
	using RallaLix.Java.Util;
	using RallaLix.Java.Util.Concurrent.Atomic;
	using RallaLix.Awt;
	/// <summary>
	/// The computed style of an element: every property resolved to a value, with inherited
	/// properties inheriting through the parent's computed style.
	/// </summary>
	/// <seealso cref="RallaLix.Engine.Html.Engine.Css.CssValue"/>
	public class ComputedStyle
	{
		/// <summary>Bumped whenever the own values of any style change; invalidates the hot-slot caches.</summary>
		private static readonly AtomicInteger styleVersion = new ();

		/// <summary>The degenerate all-zero color.</summary>
		public static readonly Color TRANSPARENT = new (0, 0, 0, 0);

		/// <summary>Upper bound of a resolved length in pixels.</summary>
		public const float MAX_LENGTH = 100000f;

		/// <summary>
		/// Property name read from the own values alone; the leading dash keeps it apart from
		/// standard property names.
		/// </summary>
		public const string LEGACY_TABLE_BORDER_COLOR = "-pd4ml-table-border-color";

		/// <summary>
		/// Null only at the root of a style tree, which makes Get fall back to the registry's
		/// initial values.
		/// </summary>
		private readonly ComputedStyle parentStyle;

		private readonly Map<string, CssValue> values;

		private readonly Element owner;

		/// <summary>
		/// Font sizes start at 16px and the constructor overwrites them from the parent, so a new
		/// style begins with the parent's font size until SetFontSizePx is called.
		/// </summary>
		private float fontSizePx = 16f;

		private float rootFontSizePx = 16f;

		private bool keywordFontSize = true;

		private float unscaledFontSize = 16f;

		public bool uaMarginTop;

		public bool uaMarginBottom;

		public bool rootOverflowVisible;

		/// <summary>
		/// A negative value means unset, and LineHeight then uses 1.2 times the font size for
		/// normal.
		/// </summary>
		private float normalLineHeight = -1f;

		/// <summary>
		/// Both caches are cleared by Put when a font property changes; awtFont is also cleared by
		/// SetFontSizePx.
		/// </summary>
		private Font awtFont;

		private List<string> fontFamilies;

		/// <summary>Depth in the parent chain, <c>0</c> at the root.</summary>
		private readonly int depth;

		/// <summary>Every this many levels a style caches the inherited hot-slot values.</summary>
		private const int HotStride = 8;

		/// <summary>The inherited hot-slot values already resolved through this style.</summary>
		private CssValue[] hotValues;

		/// <summary>The style version <see cref="hotValues"/> was resolved at.</summary>
		private int hotValuesVersion;

		public virtual bool IsKeywordFontSize()
		{
			return keywordFontSize;
		}

		public virtual float GetUnscaledFontSize()
		{
			return unscaledFontSize;
		}

		public virtual void SetKeywordFontSize(bool keyword, float unscaledPx)
		{
			this.keywordFontSize = keyword;
			this.unscaledFontSize = unscaledPx;
		}

		/// <summary>
		/// Builds a style with no element that inherits the parent's font sizes and always has
		/// display set to block.
		/// </summary>
		public static RallaLix.Engine.Html.Engine.Css.ComputedStyle Anonymous(RallaLix.Engine.Html.Engine.Css.ComputedStyle parent)
		{
			RallaLix.Engine.Html.Engine.Css.ComputedStyle s = new RallaLix.Engine.Html.Engine.Css.ComputedStyle(parent, null);
			s.fontSizePx = parent == null ? 16f : parent.fontSizePx;
			s.rootFontSizePx = parent == null ? 16f : parent.rootFontSizePx;
			if (parent != null)
			{
				s.keywordFontSize = parent.keywordFontSize;
				s.unscaledFontSize = parent.unscaledFontSize;
			}

			s.Put(PropertyNames.display, CssValue.Keyword_(Ident.block));
			return s;
		}

		/// <param name="parent">The parent's computed style (inheritance fallback), or null.</param>
		/// <param name="element">The element this style applies to, or null for anonymous.</param>
		public ComputedStyle(RallaLix.Engine.Html.Engine.Css.ComputedStyle parent, Element element)
		{
			parentStyle = parent;
			owner = element;
			values = new CompactMap<CssValue>();
			// Depth decides which ancestors hold hot-slot caches in Get: 0, 8, 16 and so on.
			depth = parent == null ? 0 : parent.depth + 1;
			if (parent != null)
			{
				fontSizePx = parent.fontSizePx;
				rootFontSizePx = parent.rootFontSizePx;
				keywordFontSize = parent.keywordFontSize;
				unscaledFontSize = parent.unscaledFontSize;
			}
		}

		/// <summary>The parent's computed style this one inherits from, or null for the root/anonymous root.</summary>
		public virtual RallaLix.Engine.Html.Engine.Css.ComputedStyle GetParentStyle()
		{
			return parentStyle;
		}

		/// <summary>The element this style belongs to, or null for an anonymous style.</summary>
		public virtual Element GetElement()
		{
			return owner;
		}

		/// <summary>Sets a computed property (name, already lower case).</summary>
		public virtual void Put(string property, CssValue value)
		{
			values.Put(property, value);
			// Every own-value change, on any style, bumps the shared version, so every hot-slot
			// cache goes stale at once.
			styleVersion.IncrementAndGet();
			// A prefix match, so every property whose name starts with the font shorthand's name
			// also drops the cached font and family list.
			if (JString.StartsWith(property, PropertyNames.FONT_SHORTHAND))
			{
				awtFont = null;
				fontFamilies = null;
			}
		}

		/// <summary>Whether the property was set on this exact style (not inherited).</summary>
		public virtual bool HasOwn(string property)
		{
			return values.ContainsKey(property);
		}

		/// <summary>The raw own-property map (properties which only apply to this element),
		/// including the <c>--custom</c> properties.</summary>
		public virtual Map<string, CssValue> OwnValues()
		{
			return values;
		}

		/// <summary>Absolute font-size of this element in (user-space) pixels.</summary>
		public virtual void SetFontSizePx(float px)
		{
			this.fontSizePx = px;
			this.awtFont = null;
		}

		/// <summary>Absolute font-size of the root element; used for the rem units.</summary>
		public virtual void SetRootFontSizePx(float px)
		{
			this.rootFontSizePx = px;
		}

		/// <summary>Font-size in pixels for em/ex/ch resolution.</summary>
		public virtual float GetFontSize()
		{
			return fontSizePx;
		}

		public virtual float GetRootFontSize()
		{
			return rootFontSizePx;
		}

		/// <summary>The resolved value of a property, inheriting lazily from ancestors when not
		/// set here.</summary>
		public virtual CssValue Get(string property)
		{
			CssValue own = values.Get(property);
			if (own != null)
			{
				return own;
			}

			if (parentStyle == null)
			{
				return PropertyRegistry.Initial(property);
			}

			PropertyRegistry.Def def = PropertyRegistry.Def_(property);
			// Without a registry entry, only custom properties inherit; any other unknown property
			// takes its initial value.
			if (!(def != null ? def.inherited : CssVariables.IsCustomProperty(property)))
			{
				return def == null ? PropertyRegistry.Initial(property) : def.initial;
			}

			// -1 when the property has no hot slot; then the loop walks the whole ancestor chain.
			int slot = def != null ? def.hotSlot : -1;
			for (RallaLix.Engine.Html.Engine.Css.ComputedStyle s = parentStyle; s != null; s = s.parentStyle)
			{
				own = s.values.Get(property);
				if (own != null)
				{
					return own;
				}

				// Stops the walk at an ancestor whose depth is a multiple of HotStride and lets
				// that ancestor answer from its cache. A style 20 levels deep then walks at most
				// to depth 16, not 20. The root (depth 0) is left out because it has no parent to
				// resolve through.
				if (slot >= 0 && s.depth % HotStride == 0 && s.parentStyle != null)
				{
					return s.InheritedFromHotSlot(slot, property);
				}
			}

			return def == null ? PropertyRegistry.Initial(property) : def.initial;
		}

		/// <summary>
		/// The inherited value of <paramref name="property"/> (hot slot <paramref name="slot"/>)
		/// as seen through this style, cached until any style changes.
		/// </summary>
		private CssValue InheritedFromHotSlot(int slot, string property)
		{
			// The version is read before resolving, so a change made while resolving leaves the
			// cache marked stale.
			int version = styleVersion.Get();
			CssValue[] cache = hotValues;
			if (cache != null && hotValuesVersion == version)
			{
				CssValue cached = cache[slot];
				if (cached != null)
				{
					return cached;
				}
			}
			else
			{
				// A stale or missing cache is replaced with a new one, not cleared, so the values
				// from the old version are dropped together.
				cache = new CssValue[PropertyRegistry.HOT_INHERITED.Length];
			}

			// Resolving through the parent may itself reach the next cached ancestor eight levels
			// up, so the cost grows by stride, not by depth.
			CssValue value = parentStyle.Get(property);
			cache[slot] = value;
			hotValues = cache;
			hotValuesVersion = version;
			return value;
		}

		/// <summary>A <code>--custom</code> property set on this element or an ancestor, null otherwise.</summary>
		public virtual CssValue CustomProperty(string name)
		{
			CssValue c = values.Get(name);
			if (c != null)
			{
				return c;
			}

			// Unlike Get, this recurses up every level and skips the hot-slot caches.
			return parentStyle != null ? parentStyle.CustomProperty(name) : null;
		}

		/// <summary>The computed value as a lower cased keyword; empty when it is not a keyword.</summary>
		public virtual string Keyword(string property)
		{
			CssValue v = Get(property);
			// Any value that is not a keyword gives the empty string, so comparing it with a
			// keyword is always false.
			return v is CssValue.Keyword ? ((CssValue.Keyword)v).Lower() : JString.Empty;
		}

		public virtual bool Is_(string property, string keyword)
		{
			return JString.Equals(Keyword(property), keyword);
		}

		public virtual bool IsAny(string property, params string[] keywords)
		{
			string value = Keyword(property);
			foreach (string k in keywords)
			{
				if (JString.Equals(value, k))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>The value as a number: a <code>&lt;number&gt;</code> face, or the px
		/// face (for the zoom property's unit-less use).</summary>
		public virtual float Number(string property, float fallback)
		{
			CssValue v = Get(property);
			if (v is CssValue.Num)
			{
				return ((CssValue.Num)v).value;
			}

			// A bare length is taken as its raw value, without unit conversion.
			return v is CssValue.Length ? ((CssValue.Length)v).value : fallback;
		}

		/// <summary>Resolves a length/keyword value to (user-space) pixels. The percentage base
		/// is needed for percentages (and falls back when the base gives none).</summary>
		public virtual float Length(string property, float percentBase, float fallback)
		{
			return Resolve(Get(property), percentBase, fallback);
		}

		/// <summary>A pixel result is clamped into ±<see cref="MAX_LENGTH"/>.</summary>
		public static float ClampLength(float px)
		{
			if (px > MAX_LENGTH)
			{
				return MAX_LENGTH;
			}

			return px < -MAX_LENGTH ? -MAX_LENGTH : px;
		}

		/// <summary>Resolves a value to (user-space) pixels; percentages against
		/// <paramref name="percentBase"/>, keywords to <paramref name="fallback"/>.</summary>
		public static float Resolve(CssValue v, float percentBase, float fallback)
		{
			if (CssVariables.IsMathFunction(v))
			{
				// Math functions are clamped here, like lengths and calc values, but plain numbers
				// below are returned unclamped.
				return ClampLength(CssVariables.ResolveMath((CssValue.Function)v, percentBase,
						fallback));
			}

			if (v is CssValue.Length)
			{
				CssValue.Length len = (CssValue.Length)v;
				if (len.unit.GetValueOrDefault() == Unit.PERCENT)
				{
					// Percentage of the base: 50% with a base of 300 gives 150.
					return ClampLength(len.value / 100f * percentBase);
				}

				// Units that are not absolute are taken as their raw number, with no conversion.
				return ClampLength(UnitMembers.IsAbsolute(len.unit) ? UnitMembers.ToPixels(len.unit,
						len.value) : len.value);
			}

			if (v is CssValue.Calc)
			{
				return ClampLength(((CssValue.Calc)v).Resolve(percentBase));
			}

			return v is CssValue.Num ? ((CssValue.Num)v).value : fallback;
		}

		public static bool IsDefinite(CssValue v)
		{
			return v is CssValue.Length || v is CssValue.Calc || v is CssValue.Num || CssVariables.IsMathFunction
					(v);
		}

		/// <returns>Whether the value contains a percentage.</returns>
		public static bool IsPercentageBased(CssValue v)
		{
			if (v is CssValue.Length)
			{
				CssValue.Length len = (CssValue.Length)v;
				return len.unit.GetValueOrDefault() == Unit.PERCENT;
			}

			if (CssVariables.IsMathFunction(v))
			{
				CssValue.Function f = (CssValue.Function)v;
				for (int i = 0;
					 i < f.ArgCount(); i++)
				{
					if (IsPercentageBased(f.Arg(i)))
					{
						return true;
					}
				}

				return false;
			}

			// A calc value counts as percentage-based when its percentage part is not zero.
			return v is CssValue.Calc && ((CssValue.Calc)v).percent != 0f;
		}

		/// <summary>The colour, falling back for exotic values (currentcolor inheriting).</summary>
		public virtual Color Color(string property)
		{
			CssValue v = Get(property);
			if (v is CssValue.Color)
			{
				return ((CssValue.Color)v).Awt();
			}

			if (v is CssValue.Keyword)
			{
				string kw = ((CssValue.Keyword)v).Lower();
				if (JString.Equals(kw, Ident.currentcolor))
				{
					// currentcolor on the color property itself would recurse forever, so black is
					// used.
					if (JString.Equals(property, PropertyNames.color))
					{
						return RallaLix.Awt.Color.BLACK;
					}

					// The color property is resolved again, so a chain of currentcolor values ends
					// in a real colour or black.
					return Color(PropertyNames.color);
				}

				if (JString.Equals(kw, Ident.canvastext))
				{
					Color c = Color(PropertyNames.color);
					// When the text colour's RGB is black (any alpha), it becomes mid grey with
					// the same alpha.
					if ((c.GetRGB() & unchecked((int)(0x00FFFFFF))) == 0)
					{
						return new Color(128, 128, 128, c.GetAlpha());
					}

					return c;
				}

				if (JString.Equals(kw, Ident.transparent))
				{
					return TRANSPARENT;
				}

				int? named = CssColors.ByName(kw);
				if (named != null)
				{
					return new Color(named.Value, true);
				}
			}

			// Unresolved values give black for the color property and transparent for every other
			// property.
			return JString.Equals(property, PropertyNames.color) ? RallaLix.Awt.Color.BLACK : TRANSPARENT;
		}

		public virtual int Argb(string property)
		{
			Color c = Color(property);
			// Alpha goes in the top byte. An alpha of 255 makes the result negative as an int.
			return (c.GetAlpha() << 24) | (c.GetRed() << 16) | (c.GetGreen() << 8) | c.GetBlue();
		}

		/// <summary>The used aspect-ratio from the <c>aspect-ratio</c> property, width / height.</summary>
		/// <returns>The aspect-ratio; or 0 when the element has none (auto).</returns>
		public virtual float AspectRatio()
		{
			CssValue v = Get(PropertyNames.aspectratio);
			if (v is CssValue.Num)
			{
				float w = ((CssValue.Num)v).value;
				// Zero or a negative single number means no ratio.
				return w > 0f ? w : 0f;
			}

			if (v is CssValue.ValueList)
			{
				CssValue.ValueList l = (CssValue.ValueList)v;
				float ratio = 0f;
				float height = 0f;
				// Counts only the numbers in the list, so a separator item between them is
				// skipped. "16 / 9" gives 16/9, about 1.78.
				int n = 0;
				for (int i = 0;
					 i < l.Size(); i++)
				{
					CssValue p = l.Get(i);
					if (p is CssValue.Num)
					{
						if (n == 0)
						{
							ratio = ((CssValue.Num)p).value;
						}
						else if (n == 1)
						{
							height = ((CssValue.Num)p).value;
						}

						n++;
					}
				}

				if (n == 1 && ratio > 0f)
				{
					return ratio;
				}

				// Both sides must be positive; otherwise the result is 0, as for auto.
				if (n >= 2 && ratio > 0f && height > 0f)
				{
					return ratio / height;
				}
			}

			return 0f;
		}

		public virtual List<string> FontFamilies()
		{
			if (fontFamilies == null)
			{
				List<string> l = new ArrayList<string>(3);
				CollectFamilies(Get(PropertyNames.FONT_FAMILY), l);
				// An empty family list falls back to sans-serif, so callers always get at least
				// one name.
				if (((Collection<string>)l).IsEmpty())
				{
					((Collection<string>)l).Add(Ident.sanserif);
				}

				fontFamilies = l;
			}

			return fontFamilies;
		}

		private static void CollectFamilies(CssValue v, List<string> l)
		{
			if (v is CssValue.ValueList)
			{
				CssValue.ValueList list = (CssValue.ValueList)v;
				// Only a comma-separated list splits into families; a space-separated list is
				// joined into one name, such as a font name with spaces.
				if (list.separator == ',')
				{
					foreach (CssValue item in list.items)
					{
						((Collection<string>)l).Add(Unquote(item));
					}
				}
				else
				{
					((Collection<string>)l).Add(Unquote((CssValue)list));
				}
			}
			else if (v != null)
			{
				((Collection<string>)l).Add(Unquote(v));
			}
		}

		private static string Unquote(CssValue v)
		{
			if (v is CssValue.Str)
			{
				return ((CssValue.Str)v).value;
			}

			if (v is CssValue.ValueList)
			{
				StringBuilder sb = new StringBuilder();
				CssValue.ValueList list = (CssValue.ValueList)v;
				foreach (CssValue item in list.items)
				{
					if (sb.Length() > 0)
					{
						sb.Append(' ');
					}

					sb.Append(Unquote(item));
				}

				return sb.ToString();
			}

			// Colour values keep their CSS text, so a family name that parses as a colour keyword
			// is kept as written.
			return v is CssValue.Color ? v.CssText() : v != null ? v.CssText() : JString.Empty;
		}

		/// <summary>The numeric font weight; honours keyword/relative forms.</summary>
		public virtual int FontWeight()
		{
			CssValue v = Get(PropertyNames.FONT_WEIGHT);
			if (v is CssValue.Num)
			{
				return JMath.Round(((CssValue.Num)v).value);
			}

			string kw = Keyword(PropertyNames.FONT_WEIGHT);
			if (JString.Equals(kw, Ident.bold))
			{
				return 700;
			}

			if (JString.Equals(kw, Ident.bolder))
			{
				// Relative weights step from the parent's resolved weight, recursing up the chain;
				// at the root the base is 400.
				return BolderOf(parentStyle == null ? 400 : parentStyle.FontWeight());
			}

			if (JString.Equals(kw, Ident.lighter))
			{
				return LighterOf(parentStyle == null ? 400 : parentStyle.FontWeight());
			}

			return 400;
		}

		/// <summary>Steps the inherited weight to the next bolder value (CSS weight resolution).</summary>
		public static int BolderOf(int inherited)
		{
			// 300 gives 400, 400 gives 700, and 600 or more gives 900.
			if (inherited < 350)
			{
				return 400;
			}

			return inherited < 550 ? 700 : 900;
		}

		/// <summary>Steps the inherited weight to the next lighter value (CSS weight resolution).</summary>
		public static int LighterOf(int inherited)
		{
			// 400 gives 100, 600 gives 400, and 800 or more gives 700.
			if (inherited < 550)
			{
				return 100;
			}

			return inherited < 750 ? 400 : 700;
		}

		public virtual bool IsBold()
		{
			// Weights from 600 up count as bold.
			return FontWeight() >= 600;
		}

		public virtual bool IsItalic()
		{
			return IsAny(PropertyNames.FONT_STYLE, Ident.italic, Ident.oblique);
		}

		public virtual bool IsSmallCaps()
		{
			return Is_(PropertyNames.fontvariant, Ident.smallcaps);
		}

		/// <summary>The absolute line height in pixels.</summary>
		public virtual float LineHeight()
		{
			CssValue v = Get(PropertyNames.LINE_HEIGHT);
			if (v is CssValue.Num)
			{
				// A unitless number scales with the font size: 1.5 with 16px gives 24px.
				return ClampLength(((CssValue.Num)v).value * fontSizePx);
			}

			if (v is CssValue.Length || v is CssValue.Calc)
			{
				// Percentages and em-like values use the font size as their base.
				return Resolve(v, fontSizePx, fontSizePx * 1.2f);
			}

			return normalLineHeight >= 0f ? normalLineHeight : fontSizePx * 1.2f;
		}

		public virtual bool IsLineHeightNormal()
		{
			CssValue v = Get(PropertyNames.LINE_HEIGHT);
			return !(v is CssValue.Num) && !(v is CssValue.Length) && !(v is CssValue.Calc);
		}

		/// <summary>Sets the line height used for <c>normal</c>.</summary>
		public virtual void SetNormalLineHeight(float px)
		{
			this.normalLineHeight = px;
		}

		public virtual float GetNormalLineHeight()
		{
			return normalLineHeight;
		}

		public virtual Font GetAwtFont()
		{
			return awtFont;
		}

		/// <param name="f">The AWT font derived from these properties, or null to recompute.</param>
		public virtual void SetAwtFont(Font f)
		{
			this.awtFont = f;
		}

		public virtual string Display()
		{
			return Keyword(PropertyNames.display);
		}

		public virtual string Position()
		{
			return Keyword(PropertyNames.position);
		}

		/// <summary>Whether the element is positioned (anything but <code>static</code>).</summary>
		public virtual bool IsPositioned()
		{
			return !JString.Equals(Position(), Ident.@static);
		}

		/// <summary>Whether it is out of the normal flow: absolute/fixed positioning.</summary>
		public virtual bool IsAbsolutelyPositioned()
		{
			string p = Position();
			return JString.Equals(p, Ident.@fixed) || JString.Equals(p, Ident.absolute);
		}

		/// <summary>Whether it floats left or right (and not out of the flow).</summary>
		public virtual bool IsFloating()
		{
			// Absolute or fixed positioning overrides float.
			return !Is_(PropertyNames.STYLE_FLOAT, Ident.none) && !IsAbsolutelyPositioned();
		}

		/// <summary>The opacity in [0,1].</summary>
		public virtual float Opacity()
		{
			CssValue v = Get(PropertyNames.opacity);
			float o = 1f;
			if (v is CssValue.Num)
			{
				o = ((CssValue.Num)v).value;
			}
			else if (v is CssValue.Length && ((CssValue.Length)v).unit.GetValueOrDefault() == Unit.PERCENT)
			{
				// A percentage is also accepted, so 50% gives 0.5; the result is then kept within
				// 0 and 1.
				o = ((CssValue.Length)v).value / 100f;
			}

			return JMath.Max(0f, JMath.Min(1f, o));
		}

		public virtual bool IsVisible()
		{
			return !IsAny(PropertyNames.VISIBILITY, Ident.hidden, Ident.collapse);
		}

		/// <returns>The stacking level, or 0 when <code>auto</code>.</returns>
		public virtual int ZIndex()
		{
			CssValue v = Get(PropertyNames.zindex);
			return v is CssValue.Num ? JMath.Round(((CssValue.Num)v).value) : 0;
		}

		public virtual bool HasAutoZIndex()
		{
			return Get(PropertyNames.zindex).IsAuto();
		}

		/// <returns>Whether this element establishes a stacking context: it is positioned
		/// with a numeric <code>z-index</code>, has an <code>opacity &lt; 1</code>, or has a
		/// non-none <code>transform</code>.</returns>
		public virtual bool CreatesStackingContext()
		{
			if (IsPositioned() && !HasAutoZIndex())
			{
				return true;
			}

			if (Opacity() < 1f)
			{
				return true;
			}

			// A keyword other than none, or a function or list, makes a stacking context; a
			// non-keyword value gives an empty keyword, and the empty check stops that from
			// counting as set.
			if (!Is_(PropertyNames.transform, Ident.none) && !JString.IsEmpty(Keyword(PropertyNames.transform)))
			{
				return true;
			}

			return Get(PropertyNames.transform) is CssValue.Function || Get(PropertyNames.transform) is CssValue.ValueList;
		}

		public virtual RallaLix.Engine.Html.Engine.Css.ComputedStyle Copy(RallaLix.Engine.Html.Engine.Css.ComputedStyle newParent)
		{
			RallaLix.Engine.Html.Engine.Css.ComputedStyle copy = new RallaLix.Engine.Html.Engine.Css.ComputedStyle(newParent, owner);
			// Copied values change what descendants of the copy inherit, so the version is bumped
			// to make the hot-slot caches stale.
			copy.values.PutAll(values);
			styleVersion.IncrementAndGet();
			copy.fontSizePx = fontSizePx;
			copy.rootFontSizePx = rootFontSizePx;
			// The caches, line height and keyword font-size state are not copied; the latter two
			// are taken from newParent through the constructor.
			copy.rootOverflowVisible = rootOverflowVisible;
			return copy;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(JString.Empty);
			foreach (Map.Entry<string, CssValue> e in values.EntrySet())
			{
				sb.Append(e.GetKey()).Append(':').Append(e.GetValue().CssText()).Append(';');
			}

			// Closes with a brace but never opens one.
			return sb.Append('}').ToString();
		}

		public static string Lower(string s)
		{
			// A fixed locale keeps lower-casing from depending on the machine's culture.
			return JString.ToLowerCase(s, Locale.ENGLISH);
		}
	}
}
