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
    private static void Register(string name, bool inherited, CssValue initial)
    {
        dyl.Put(name, new Def(name, inherited, initial));
    }

    /// <summary>
    /// Expands into four side names, e.g. ("border", "-width") gives border-top-width,
    /// border-right-width, border-bottom-width and border-left-width. An empty suffix gives
    /// margin-top and so on.
    /// </summary>
    private static void RegisterSides(string prefix, string suffix, bool inherited, CssValue initial)
    {
        Register(prefix + "-top" + suffix, inherited, initial);
        Register(prefix + "-right" + suffix, inherited, initial);
        Register(prefix + "-bottom" + suffix, inherited, initial);
        Register(prefix + "-left" + suffix, inherited, initial);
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

        Register("filter", false, CssValue.Keyword_("none"));
        Register("background-clip", false, CssValue.Keyword_("padding-box"));
        Register("top", false, a);
        Register("display", false, a);
        Register("z-index", false, a);
        Register("left", false, a);
        Register("float", false, b);
        Register("clear", false, b);
        Register("height", false, a);
        Register("width", false, a);
        Register("page-break-before", false, a);
        Register("page-break-after", false, a);
        Register("position", false, b);
        Register("list-style-type", false, b);
        // This is registered as the keyword "0", not as CssValue.ZERO.
        Register("border-spacing", false, CssValue.Keyword_("0"));
        // The shorthands (margin, padding, border) are not registered themselves; only their four
        // per-side long-hands are.
        RegisterSides("margin", "", false, c);
        RegisterSides("padding", "", false, c);
        RegisterSides("border", "-width", false, CssValue.Keyword_("medium"));
        RegisterSides("border", "-style", false, b);
        RegisterSides("border", "-color", false, e);
        Register("border-top-left-radius", false, c);
        Register("border-top-right-radius", false, c);
        Register("border-bottom-right-radius", false, c);
        Register("border-bottom-left-radius", false, c);
        Register("x-offset-top", false, c);
        Register("x-offset-right", false, c);
        Register("x-offset-bottom", false, c);
        Register("x-offset-left", false, c);
        Register("mix-blend-mode", false, CssValue.Keyword_("normal"));
        Register("background-blend-mode", false, CssValue.Keyword_("normal"));
        Register("font-weight", true, CssValue.Keyword_("normal"));
        Register("opacity", false, CssValue.Number(1f));
        Register("table-layout", false, a);
        Register("box-shadow", false, b);
        Register("outline-width", false, CssValue.Keyword_("medium"));
        Register("outline-style", false, b);
        Register("outline-color", false, e);
        Register("outline-offset", false, c);
        Register("transform", false, b);
        Register("content", false, d);
        Register("background-image", false, b);
        Register("list-style-image", false, b);
        Register("background-color", false, CssValue.TRANSPARENT);
        Register("counter-reset", false, b);
        Register("background-repeat", false, CssValue.Keyword_("repeat"));
        Register("background-position-x", false, CssValue.Percent(0f));
        Register("background-position-y", false, CssValue.Percent(0f));
        Register("background-size", false, a);
        Register("background-attachment", false, CssValue.Keyword_("scroll"));
        Register("box-sizing", false, CssValue.Keyword_("content-box"));
        Register("vertical-align", false, CssValue.Keyword_("baseline"));
        Register("color", true, CssValue.BLACK);
        Register("font-style", true, CssValue.Keyword_("normal"));
        Register("x-font-size", true, CssValue.Px(16f));
        Register("direction", true, d);
        // font-size is registered with the number 400, while x-font-size holds the 16px value.
        Register("font-size", true, CssValue.Number(400f));
        Register("font-variant", true, d);
        Register("visibility", true, d);
        Register("writing-mode", true, d);
        Register("text-orientation", true, d);
        Register("text-transform", true, d);
        Register("hyphenate-limit-chars", true, d);
        Register("font-kerning", true, d);
        Register("hyphenate-character", true, a);
        Register("font-variant-ligatures", true, d);
        Register("hyphenate-limit-lines", true, a);
        Register("hyphens", true, a);
        Register("word-spacing", true, a);
        Register("text-decoration", false, b);
        Register("letter-spacing", true, d);
        Register("x-tr", true, d);
        Register("x-tl", true, d);
        Register("x-blp", true, d);
        Register("x-tt", true, CssValue.Keyword_("start"));
        Register("word-break", true, a);
        Register("text-decoration-line", false, b);
        Register("text-decoration-color", false, e);
        Register("text-decoration-style", false, CssValue.Keyword_("solid"));
        Register("text-underline-offset", false, a);
        Register("text-indent", true, c);
        Register("x-whs", true, b);
        Register("line-height", true, b);
        Register("x-ls", true, d);
        Register("overflow-wrap", true, d);
        Register("white-space", true, d);
        Register("border-collapse", true, CssValue.Keyword_("separate"));
        Register("overflow", false, CssValue.Keyword_("visible"));
        Register("font-family", true, CssValue.Keyword_("serif"));
        Register("unicode-bidi", false, d);
        Register("tab-size", true, CssValue.Number(8f));
        Register("x-fp", true, CssValue.Keyword_("auto"));
        Register("ruby-position", true, CssValue.Keyword_("over"));
        Register("orphans", true, CssValue.Number(2f));
        Register("widows", true, CssValue.Number(2f));
        Register("quotes", true, a);
        Register("break-inside", false, CssValue.Keyword_("auto"));
        Register("empty-cells", true, CssValue.Keyword_("show"));
        Register("list-style-position", true, CssValue.Keyword_("outside"));
        Register("text-shadow", true, b);
        Register("text-align-last", true, CssValue.Keyword_("auto"));
        Register("text-decoration-inset", true, CssValue.Px(2f));
        Register("x-underline-offset", true, CssValue.Px(2f));
        Register("caption-side", true, CssValue.Keyword_("top"));
        Register("cursor", true, CssValue.Keyword_("auto"));
        Register("clip", false, a);
        Register("align-items", false, CssValue.Keyword_("stretch"));
        Register("column-fill", false, CssValue.Keyword_("balance"));
        Register("column-gap", false, d);
        Register("row-gap", false, d);
        Register("column-width", false, a);
        Register("break-before", false, d);
        Register("flex-grow", false, CssValue.Number(0f));
        Register("order", false, CssValue.Number(0f));
        Register("flex-shrink", false, CssValue.Number(1f));
        Register("flex-basis", false, a);
        Register("align-content", false, d);
        Register("justify-content", false, d);
        Register("align-self", false, a);
        Register("column-count", false, a);
        Register("column-rule-width", false, CssValue.Keyword_("medium"));
        Register("column-rule-style", false, b);
        Register("column-rule-color", false, CssValue.Keyword_("transparent"));
        Register("flex-direction", false, CssValue.Keyword_("row"));
        Register("max-height", false, b);
        Register("max-width", false, b);
        Register("grid-template-columns", false, b);
        Register("grid-template-rows", false, b);
        Register("justify-items", false, CssValue.Keyword_("stretch"));
        Register("grid-column-start", false, a);
        Register("grid-column-end", false, a);
        Register("grid-row-start", false, a);
        Register("grid-row-end", false, a);
        Register("grid-auto-rows", false, a);
        Register("grid-auto-columns", false, a);
        Register("gap", false, d);
        Register("min-width", false, a);
        Register("mask-image", false, b);
        Register("object-position-x", false, CssValue.Percent(50f));
        Register("object-position-y", false, CssValue.Percent(50f));
        Register("page", false, d);
        Register("image-rendering", true, a);
        Register("backdrop-filter", false, b);
        Register("clip-path", false, b);
        Register("min-height", false, a);
        Register("transform-style", false, CssValue.Keyword_("flat"));
        Register("transform-origin-x", false, CssValue.Percent(50f));
        Register("transform-origin-y", false, CssValue.Percent(50f));
        Register("x-link", false, CssValue.Keyword_(""));
        // The initial value is the keyword made from an empty string, not NORMAL or another named
        // keyword.
        Register("text-align", true, CssValue.Keyword_(""));
        Register("x-bookmark", false, CssValue.Keyword_("none"));
        Register("x-bookmark-state", false, CssValue.Keyword_("normal"));
        Register("x-anchor", false, CssValue.Keyword_("none"));
        Register("right", false, a);
        Register("bottom", false, a);
        Register("will-change", false, a);
        Register("scrollbar-width", false, a);
        Register("x-break-rtl", false, a);
        Register("accent-color", false, a);
        Register("x-target", false, a);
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
