namespace RallaLix.Engine.Html.Engine.Css;

using RallaLix.Java.Lang;
using RallaLix.Java.Util;

/// <summary>
/// Which properties inherit and what their initial values are.
/// </summary>
public sealed class PropertyRegistry
{
    public class Def
    {
        /// <summary>The long-hand property this describes.</summary>
        public readonly string name;
        /// <summary>Whether this property inherits from its parent.</summary>
        public readonly bool inherited;
        /// <summary>The property's initial (not inherited, not declared) value.</summary>
        public readonly CssValue initial;
        /// <summary>The index of this property in <see cref="HOT_INHERITED"/> if it is inherited and listed there, or
        /// <c>-1</c> otherwise. Computed at registration time.</summary>
        public readonly int hotSlot;

        public Def(string name, bool inherited, CssValue initial)
        {
            this.name = name;
            this.inherited = inherited;
            this.initial = initial;

            // The loop does not stop at the first match, so if a name were listed twice the last
            // index would win; names in HOT_INHERITED are expected to be unique.
            int slot = -1;
            for (int i = 0; i < HOT_INHERITED.Length; i++)
            {
                if (JString.Equals(HOT_INHERITED[i], name))
                {
                    slot = i;
                }
            }
            // A name listed in HOT_INHERITED but registered as not inherited still gets -1, so
            // only inherited properties ever get a dense slot.
            this.hotSlot = inherited ? slot : -1;
        }
    }

    /// <summary>The inherited properties that get a dense slot index in their <see cref="Def"/>.</summary>
    public static readonly string[] HOT_INHERITED =
    {
        "x-ls", "x-tl", "x-whs", "x-blp", "font-weight", "font-size", "x-fp", "x-tr", "font-style", "x-tt",
        "text-align", "font-family", "line-height", "direction", "color", "visibility"
    };

    /// <summary>
    /// Keyed by the lowercase long-hand name; a later registration of the same name replaces the
    /// earlier Def.
    /// </summary>
    private static readonly Map<string, Def> dyl;

    /// <summary>Returns the definition for the (long-hand) property name.</summary>
    public static Def Def_(string property)
    {
        // Returns null for unregistered names, including custom properties, which are never stored
        // here.
        return dyl.Get(property);
    }

    private PropertyRegistry()
    {
    }

    /// <summary>
    /// Registers one property. Def reads HOT_INHERITED while it is being constructed, so that array
    /// must be initialized before the static constructor runs; it is declared above dyl so that it
    /// is.
    /// </summary>
    private static void A(string a, bool b, CssValue c)
    {
        dyl.Put(a, new Def(a, b, c));
    }

    /// <summary>
    /// Expands into four side names, e.g. ("border", "-width") gives border-top-width,
    /// border-right-width, border-bottom-width and border-left-width. An empty suffix gives
    /// margin-top and so on.
    /// </summary>
    private static void A(string a, string b, bool c, CssValue d)
    {
        A(a + "-top" + b, c, d);
        A(a + "-right" + b, c, d);
        A(a + "-bottom" + b, c, d);
        A(a + "-left" + b, c, d);
    }

    static PropertyRegistry()
    {
        // Sized at 256 so that the roughly two hundred registrations below can fit without
        // resizing.
        dyl = new HashMap<string, Def>(256);
        // Short local aliases for the initial values used most often in the table below.
        CssValue a = CssValue.AUTO;
        CssValue b = CssValue.NONE_KW;
        CssValue c = CssValue.ZERO;
        CssValue d = CssValue.NORMAL;
        CssValue e = CssValue.Keyword_("transparent");

        A("filter", false, CssValue.Keyword_("none"));
        A("background-clip", false, CssValue.Keyword_("padding-box"));
        A("top", false, a);
        A("display", false, a);
        A("z-index", false, a);
        A("left", false, a);
        A("float", false, b);
        A("clear", false, b);
        A("height", false, a);
        A("width", false, a);
        A("page-break-before", false, a);
        A("page-break-after", false, a);
        A("position", false, b);
        A("list-style-type", false, b);
        // This is registered as the keyword "0", not as CssValue.ZERO.
        A("border-spacing", false, CssValue.Keyword_("0"));
        // The shorthands (margin, padding, border) are not registered themselves; only their four
        // per-side long-hands are.
        A("margin", "", false, c);
        A("padding", "", false, c);
        A("border", "-width", false, CssValue.Keyword_("medium"));
        A("border", "-style", false, b);
        A("border", "-color", false, e);
        A("border-top-left-radius", false, c);
        A("border-top-right-radius", false, c);
        A("border-bottom-right-radius", false, c);
        A("border-bottom-left-radius", false, c);
        A("x-offset-top", false, c);
        A("x-offset-right", false, c);
        A("x-offset-bottom", false, c);
        A("x-offset-left", false, c);
        A("mix-blend-mode", false, CssValue.Keyword_("normal"));
        A("background-blend-mode", false, CssValue.Keyword_("normal"));
        A("font-weight", true, CssValue.Keyword_("normal"));
        A("opacity", false, CssValue.Number(1f));
        A("table-layout", false, a);
        A("box-shadow", false, b);
        A("outline-width", false, CssValue.Keyword_("medium"));
        A("outline-style", false, b);
        A("outline-color", false, e);
        A("outline-offset", false, c);
        A("transform", false, b);
        A("content", false, d);
        A("background-image", false, b);
        A("list-style-image", false, b);
        A("background-color", false, CssValue.TRANSPARENT);
        A("counter-reset", false, b);
        A("background-repeat", false, CssValue.Keyword_("repeat"));
        A("background-position-x", false, CssValue.Percent(0f));
        A("background-position-y", false, CssValue.Percent(0f));
        A("background-size", false, a);
        A("background-attachment", false, CssValue.Keyword_("scroll"));
        A("box-sizing", false, CssValue.Keyword_("content-box"));
        A("vertical-align", false, CssValue.Keyword_("baseline"));
        A("color", true, CssValue.BLACK);
        A("font-style", true, CssValue.Keyword_("normal"));
        A("x-font-size", true, CssValue.Px(16f));
        A("direction", true, d);
        // font-size is registered with the number 400, while x-font-size holds the 16px value.
        A("font-size", true, CssValue.Number(400f));
        A("font-variant", true, d);
        A("visibility", true, d);
        A("writing-mode", true, d);
        A("text-orientation", true, d);
        A("text-transform", true, d);
        A("hyphenate-limit-chars", true, d);
        A("font-kerning", true, d);
        A("hyphenate-character", true, a);
        A("font-variant-ligatures", true, d);
        A("hyphenate-limit-lines", true, a);
        A("hyphens", true, a);
        A("word-spacing", true, a);
        A("text-decoration", false, b);
        A("letter-spacing", true, d);
        A("x-tr", true, d);
        A("x-tl", true, d);
        A("x-blp", true, d);
        A("x-tt", true, CssValue.Keyword_("start"));
        A("word-break", true, a);
        A("text-decoration-line", false, b);
        A("text-decoration-color", false, e);
        A("text-decoration-style", false, CssValue.Keyword_("solid"));
        A("text-underline-offset", false, a);
        A("text-indent", true, c);
        A("x-whs", true, b);
        A("line-height", true, b);
        A("x-ls", true, d);
        A("overflow-wrap", true, d);
        A("white-space", true, d);
        A("border-collapse", true, CssValue.Keyword_("separate"));
        A("overflow", false, CssValue.Keyword_("visible"));
        A("font-family", true, CssValue.Keyword_("serif"));
        A("unicode-bidi", false, d);
        A("tab-size", true, CssValue.Number(8f));
        A("x-fp", true, CssValue.Keyword_("auto"));
        A("ruby-position", true, CssValue.Keyword_("over"));
        A("orphans", true, CssValue.Number(2f));
        A("widows", true, CssValue.Number(2f));
        A("quotes", true, a);
        A("break-inside", false, CssValue.Keyword_("auto"));
        A("empty-cells", true, CssValue.Keyword_("show"));
        A("list-style-position", true, CssValue.Keyword_("outside"));
        A("text-shadow", true, b);
        A("text-align-last", true, CssValue.Keyword_("auto"));
        A("text-decoration-inset", true, CssValue.Px(2f));
        A("x-underline-offset", true, CssValue.Px(2f));
        A("caption-side", true, CssValue.Keyword_("top"));
        A("cursor", true, CssValue.Keyword_("auto"));
        A("clip", false, a);
        A("align-items", false, CssValue.Keyword_("stretch"));
        A("column-fill", false, CssValue.Keyword_("balance"));
        A("column-gap", false, d);
        A("row-gap", false, d);
        A("column-width", false, a);
        A("break-before", false, d);
        A("flex-grow", false, CssValue.Number(0f));
        A("order", false, CssValue.Number(0f));
        A("flex-shrink", false, CssValue.Number(1f));
        A("flex-basis", false, a);
        A("align-content", false, d);
        A("justify-content", false, d);
        A("align-self", false, a);
        A("column-count", false, a);
        A("column-rule-width", false, CssValue.Keyword_("medium"));
        A("column-rule-style", false, b);
        A("column-rule-color", false, CssValue.Keyword_("transparent"));
        A("flex-direction", false, CssValue.Keyword_("row"));
        A("max-height", false, b);
        A("max-width", false, b);
        A("grid-template-columns", false, b);
        A("grid-template-rows", false, b);
        A("justify-items", false, CssValue.Keyword_("stretch"));
        A("grid-column-start", false, a);
        A("grid-column-end", false, a);
        A("grid-row-start", false, a);
        A("grid-row-end", false, a);
        A("grid-auto-rows", false, a);
        A("grid-auto-columns", false, a);
        A("gap", false, d);
        A("min-width", false, a);
        A("mask-image", false, b);
        A("object-position-x", false, CssValue.Percent(50f));
        A("object-position-y", false, CssValue.Percent(50f));
        A("page", false, d);
        A("image-rendering", true, a);
        A("backdrop-filter", false, b);
        A("clip-path", false, b);
        A("min-height", false, a);
        A("transform-style", false, CssValue.Keyword_("flat"));
        A("transform-origin-x", false, CssValue.Percent(50f));
        A("transform-origin-y", false, CssValue.Percent(50f));
        A("x-link", false, CssValue.Keyword_(""));
        // The initial value is the keyword made from an empty string, not NORMAL or another named
        // keyword.
        A("text-align", true, CssValue.Keyword_(""));
        A("x-bookmark", false, CssValue.Keyword_("none"));
        A("x-bookmark-state", false, CssValue.Keyword_("normal"));
        A("x-anchor", false, CssValue.Keyword_("none"));
        A("right", false, a);
        A("bottom", false, a);
        A("will-change", false, a);
        A("scrollbar-width", false, a);
        A("x-break-rtl", false, a);
        A("accent-color", false, a);
        A("x-target", false, a);
    }
    /// <summary>Is this property known to the registry?</summary>
    public static bool IsKnown(string property)
    {
        // Custom properties count as known even though they have no Def, so Get and Def_ can still
        // return null for a name this accepts.
        return dyl.ContainsKey(property) || CssVariables.IsCustomProperty(property);
    }

    /// <summary>The definition for the (long-hand) property name, or <c>null</c> if it isn't registered.</summary>
    public static Def? Get(string property)
    {
        return dyl.Get(property);
    }

    /// <summary>Does the property inherit? Custom CSS properties (the <c>--</c> prefix) always inherit.</summary>
    public static bool IsInherited(string property)
    {
        Def? def = dyl.Get(property);
        // An unregistered name inherits only if it is a custom property; any other unknown name is
        // treated as not inherited.
        return def != null ? def.inherited : CssVariables.IsCustomProperty(property);
    }

    /// <summary>The initial value of the property, or <c>NONE_KW</c> if unknown.</summary>
    public static CssValue Initial(string property)
    {
        Def? def = dyl.Get(property);
        // Unknown names, custom properties included, fall back to NONE_KW instead of null.
        return def != null ? def.initial : CssValue.NONE_KW;
    }

    /// <summary>All long-hand property names the registry knows. The returned set is unmodifiable.</summary>
    public static RallaLix.Java.Util.Set<string> Names()
    {
        // The result is a read-only view over the registry's keys, so callers cannot add or remove
        // definitions through it.
        return Collections.UnmodifiableSet(dyl.KeySet());
    }

    /// <summary>
    /// Normalizes a CSS property name: lowercase, and resolve vendor-prefixed forms to their unprefixed form.
    /// Returns the lowercased name when there's no recognized prefix or the unprefixed form isn't registered.
    /// </summary>
    public static string Normalize(string property)
    {
        // This check runs before lowercasing, so custom property names keep their original case.
        if (CssVariables.IsCustomProperty(property))
        {
            // CSS Custom Properties (--foo) are stored verbatim — case-sensitive, no vendor-prefix stripping.
            return property;
        }
        // The English locale keeps lowercasing independent of the current culture.
        string s = JString.ToLowerCase(property, Locale.ENGLISH);
        if (JString.StartsWith(s, "-x-")
            || JString.StartsWith(s, "-o-")
            || JString.StartsWith(s, "-w-")
            || JString.StartsWith(s, "-x/"))
        {
            // The prefix is cut at the second '-', so "-o-transform" becomes "transform". For
            // "-x/", the cut is at the next '-' after position 1, wherever that falls in the name.
            string unprefixed = JString.Substring(s, JString.IndexOf(s, '-', 1) + 1);
            // The prefix is stripped only when the result is a registered long-hand or a
            // shorthand; otherwise the lowercased name is returned with its prefix still on.
            if (dyl.ContainsKey(unprefixed) || ShorthandExpander.IsShorthand(unprefixed))
            {
                return unprefixed;
            }
        }
        return s;
    }
}
