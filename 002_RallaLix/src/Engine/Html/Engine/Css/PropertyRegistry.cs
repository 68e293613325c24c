/*
 * Builds a static table of CSS long-hand properties, recording for each whether it inherits and
 * its initial value, and answers lookups from it. The static constructor fills the table once
 * through Register and RegisterSides, and each Def works out its own slot in HOT_INHERITED as it
 * is built. Because of that, the array must be set up before the table is filled. The query
 * methods (IsKnown, IsInherited, Initial, Normalize) also accept custom properties with the --
 * prefix, which are never stored in the table. Normalize turns raw or vendor-prefixed names into
 * the keys the table uses.
 */
namespace RallaLix.Engine.Html.Engine.Css;

using RallaLix.Java.Lang;
using RallaLix.Java.Util;

/// <summary>
/// Which properties inherit and what their initial values are.
/// </summary>
public sealed class PropertyRegistry
{
    /// <summary>
    /// Immutable record for one registered property, built only by Register, so every Def sits in
    /// the definitions map under its own name.
    /// </summary>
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

        /// <summary>
        /// Scans all of HOT_INHERITED for an exact name match to set hotSlot. For example, "color"
        /// matches index 14 and gets hotSlot 14. "x-font-size" is inherited but not listed, so it
        /// gets -1. A non-inherited property gets -1 even if its name is listed.
        /// </summary>
        public Def(string name, bool inherited, CssValue initial)
        {
            this.name = name;
            this.inherited = inherited;
            this.initial = initial;

            int slot = -1;
            // There is no break, so with repeated names the last index would win; the array holds
            // none, so at most one index matches.
            for (int i = 0; i < HOT_INHERITED.Length; i++)
            {
                if (JString.Equals(HOT_INHERITED[i], name))
                {
                    slot = i;
                }
            }
            // Every name in HOT_INHERITED is registered as inherited, so slots 0 to 15 each belong
            // to exactly one Def.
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
    /// Keyed by lowercase long-hand names only; shorthands and custom properties are never added,
    /// and the map is written only during static construction.
    /// </summary>
    private static readonly Map<string, Def> definitions;

    /// <summary>Returns the definition for the (long-hand) property name.</summary>
    public static Def Def_(string property)
    {
        // Does the same lookup as Get.
        return definitions.Get(property);
    }

    /// <summary>
    /// Private so the class cannot be instantiated; every member is static.
    /// </summary>
    private PropertyRegistry()
    {
    }

    /// <summary>
    /// Registers one property. Def reads HOT_INHERITED while it is being constructed, so that array
    /// must be initialized before the static constructor runs; it is declared above definitions so
    /// that it is.
    /// </summary>
    private static void Register(string name, bool inherited, CssValue initial)
    {
        definitions.Put(name, new Def(name, inherited, initial));
    }

    private static void RegisterSides(string prefix, string suffix, bool inherited, CssValue initial)
    {
        Register(prefix + "-top" + suffix, inherited, initial);
        Register(prefix + "-right" + suffix, inherited, initial);
        Register(prefix + "-bottom" + suffix, inherited, initial);
        Register(prefix + "-left" + suffix, inherited, initial);
    }

    static PropertyRegistry()
    {
        // The initial capacity of 256 is above the number of properties registered below, which is
        // fewer than 200 once each RegisterSides call counts as four.
        definitions = new HashMap<string, Def>(256);
        // Shared value instances are reused across many properties instead of building a new value
        // for each registration.
        CssValue auto = CssValue.AUTO;
        CssValue none = CssValue.NONE_KW;
        CssValue zero = CssValue.ZERO;
        CssValue normal = CssValue.NORMAL;
        CssValue transparent = CssValue.Keyword_("transparent");

        Register("filter", false, CssValue.Keyword_("none"));
        Register("background-clip", false, CssValue.Keyword_("padding-box"));
        Register("top", false, auto);
        Register("display", false, auto);
        Register("z-index", false, auto);
        Register("left", false, auto);
        Register("float", false, none);
        Register("clear", false, none);
        Register("height", false, auto);
        Register("width", false, auto);
        Register("page-break-before", false, auto);
        Register("page-break-after", false, auto);
        Register("position", false, none);
        Register("list-style-type", false, none);
        Register("border-spacing", false, CssValue.Keyword_("0"));
        // Each RegisterSides call adds four names in top, right, bottom, left order. For example,
        // ("border", "-width") yields border-top-width through border-left-width, all with the
        // same initial value.
        RegisterSides("margin", "", false, zero);
        RegisterSides("padding", "", false, zero);
        RegisterSides("border", "-width", false, CssValue.Keyword_("medium"));
        RegisterSides("border", "-style", false, none);
        RegisterSides("border", "-color", false, transparent);
        Register("border-top-left-radius", false, zero);
        Register("border-top-right-radius", false, zero);
        Register("border-bottom-right-radius", false, zero);
        Register("border-bottom-left-radius", false, zero);
        Register("x-offset-top", false, zero);
        Register("x-offset-right", false, zero);
        Register("x-offset-bottom", false, zero);
        Register("x-offset-left", false, zero);
        Register("mix-blend-mode", false, CssValue.Keyword_("normal"));
        Register("background-blend-mode", false, CssValue.Keyword_("normal"));
        // Registered as inherited and listed at index 4 of HOT_INHERITED, so its Def gets hotSlot
        // 4.
        Register("font-weight", true, CssValue.Keyword_("normal"));
        Register("opacity", false, CssValue.Number(1f));
        Register("table-layout", false, auto);
        Register("box-shadow", false, none);
        Register("outline-width", false, CssValue.Keyword_("medium"));
        Register("outline-style", false, none);
        Register("outline-color", false, transparent);
        Register("outline-offset", false, zero);
        Register("transform", false, none);
        Register("content", false, normal);
        Register("background-image", false, none);
        Register("list-style-image", false, none);
        Register("background-color", false, CssValue.TRANSPARENT);
        Register("counter-reset", false, none);
        Register("background-repeat", false, CssValue.Keyword_("repeat"));
        Register("background-position-x", false, CssValue.Percent(0f));
        Register("background-position-y", false, CssValue.Percent(0f));
        Register("background-size", false, auto);
        Register("background-attachment", false, CssValue.Keyword_("scroll"));
        Register("box-sizing", false, CssValue.Keyword_("content-box"));
        Register("vertical-align", false, CssValue.Keyword_("baseline"));
        Register("color", true, CssValue.BLACK);
        Register("font-style", true, CssValue.Keyword_("normal"));
        Register("x-font-size", true, CssValue.Px(16f));
        Register("direction", true, normal);
        Register("font-size", true, CssValue.Number(400f));
        Register("font-variant", true, normal);
        Register("visibility", true, normal);
        Register("writing-mode", true, normal);
        Register("text-orientation", true, normal);
        Register("text-transform", true, normal);
        Register("hyphenate-limit-chars", true, normal);
        Register("font-kerning", true, normal);
        Register("hyphenate-character", true, auto);
        Register("font-variant-ligatures", true, normal);
        Register("hyphenate-limit-lines", true, auto);
        Register("hyphens", true, auto);
        Register("word-spacing", true, auto);
        Register("text-decoration", false, none);
        Register("letter-spacing", true, normal);
        // The x- properties registered as inherited here and below are the ones listed in
        // HOT_INHERITED, so each receives a dense slot.
        Register("x-tr", true, normal);
        Register("x-tl", true, normal);
        Register("x-blp", true, normal);
        Register("x-tt", true, CssValue.Keyword_("start"));
        Register("word-break", true, auto);
        Register("text-decoration-line", false, none);
        Register("text-decoration-color", false, transparent);
        Register("text-decoration-style", false, CssValue.Keyword_("solid"));
        Register("text-underline-offset", false, auto);
        Register("text-indent", true, zero);
        Register("x-whs", true, none);
        Register("line-height", true, none);
        Register("x-ls", true, normal);
        Register("overflow-wrap", true, normal);
        Register("white-space", true, normal);
        Register("border-collapse", true, CssValue.Keyword_("separate"));
        Register("overflow", false, CssValue.Keyword_("visible"));
        Register("font-family", true, CssValue.Keyword_("serif"));
        Register("unicode-bidi", false, normal);
        Register("tab-size", true, CssValue.Number(8f));
        Register("x-fp", true, CssValue.Keyword_("auto"));
        Register("ruby-position", true, CssValue.Keyword_("over"));
        Register("orphans", true, CssValue.Number(2f));
        Register("widows", true, CssValue.Number(2f));
        Register("quotes", true, auto);
        Register("break-inside", false, CssValue.Keyword_("auto"));
        Register("empty-cells", true, CssValue.Keyword_("show"));
        Register("list-style-position", true, CssValue.Keyword_("outside"));
        Register("text-shadow", true, none);
        Register("text-align-last", true, CssValue.Keyword_("auto"));
        Register("text-decoration-inset", true, CssValue.Px(2f));
        Register("x-underline-offset", true, CssValue.Px(2f));
        Register("caption-side", true, CssValue.Keyword_("top"));
        Register("cursor", true, CssValue.Keyword_("auto"));
        Register("clip", false, auto);
        Register("align-items", false, CssValue.Keyword_("stretch"));
        Register("column-fill", false, CssValue.Keyword_("balance"));
        Register("column-gap", false, normal);
        Register("row-gap", false, normal);
        Register("column-width", false, auto);
        Register("break-before", false, normal);
        Register("flex-grow", false, CssValue.Number(0f));
        Register("order", false, CssValue.Number(0f));
        Register("flex-shrink", false, CssValue.Number(1f));
        Register("flex-basis", false, auto);
        Register("align-content", false, normal);
        Register("justify-content", false, normal);
        Register("align-self", false, auto);
        Register("column-count", false, auto);
        Register("column-rule-width", false, CssValue.Keyword_("medium"));
        Register("column-rule-style", false, none);
        Register("column-rule-color", false, CssValue.Keyword_("transparent"));
        Register("flex-direction", false, CssValue.Keyword_("row"));
        Register("max-height", false, none);
        Register("max-width", false, none);
        Register("grid-template-columns", false, none);
        Register("grid-template-rows", false, none);
        Register("justify-items", false, CssValue.Keyword_("stretch"));
        Register("grid-column-start", false, auto);
        Register("grid-column-end", false, auto);
        Register("grid-row-start", false, auto);
        Register("grid-row-end", false, auto);
        Register("grid-auto-rows", false, auto);
        Register("grid-auto-columns", false, auto);
        Register("gap", false, normal);
        Register("min-width", false, auto);
        Register("mask-image", false, none);
        Register("object-position-x", false, CssValue.Percent(50f));
        Register("object-position-y", false, CssValue.Percent(50f));
        Register("page", false, normal);
        Register("image-rendering", true, auto);
        Register("backdrop-filter", false, none);
        Register("clip-path", false, none);
        Register("min-height", false, auto);
        Register("transform-style", false, CssValue.Keyword_("flat"));
        Register("transform-origin-x", false, CssValue.Percent(50f));
        Register("transform-origin-y", false, CssValue.Percent(50f));
        Register("x-link", false, CssValue.Keyword_(""));
        Register("text-align", true, CssValue.Keyword_(""));
        Register("x-bookmark", false, CssValue.Keyword_("none"));
        Register("x-bookmark-state", false, CssValue.Keyword_("normal"));
        Register("x-anchor", false, CssValue.Keyword_("none"));
        Register("right", false, auto);
        Register("bottom", false, auto);
        Register("will-change", false, auto);
        Register("scrollbar-width", false, auto);
        Register("x-break-rtl", false, auto);
        Register("accent-color", false, auto);
        Register("x-target", false, auto);
    }
    /// <summary>Is this property known to the registry?</summary>
    public static bool IsKnown(string property)
    {
        // A custom property counts as known without a table entry. Shorthand names are not counted
        // here, although Normalize does accept them.
        return definitions.ContainsKey(property) || CssVariables.IsCustomProperty(property);
    }

    /// <summary>The definition for the (long-hand) property name, or <c>null</c> if it isn't registered.</summary>
    public static Def? Get(string property)
    {
        return definitions.Get(property);
    }

    /// <summary>Does the property inherit? Custom CSS properties (the <c>--</c> prefix) always inherit.</summary>
    public static bool IsInherited(string property)
    {
        Def? def = definitions.Get(property);
        // A registered property returns its own flag. For an unregistered name, the result falls
        // back to the custom-property check, so "--gap" gives true and an unknown "foo" gives
        // false.
        return def != null ? def.inherited : CssVariables.IsCustomProperty(property);
    }

    /// <summary>The initial value of the property, or <c>NONE_KW</c> if unknown.</summary>
    public static CssValue Initial(string property)
    {
        Def? def = definitions.Get(property);
        // Custom properties have no Def, so they also fall back to NONE_KW here even though
        // IsInherited treats them as inherited.
        return def != null ? def.initial : CssValue.NONE_KW;
    }

    /// <summary>All long-hand property names the registry knows. The returned set is unmodifiable.</summary>
    public static RallaLix.Java.Util.Set<string> Names()
    {
        // Wrapped so callers cannot add or remove keys of the shared static map through the
        // returned set.
        return Collections.UnmodifiableSet(definitions.KeySet());
    }

    /// <summary>
    /// Normalizes a CSS property name: lowercase, and resolve vendor-prefixed forms to their unprefixed form.
    /// Returns the lowercased name when there's no recognized prefix or the unprefixed form isn't registered.
    /// </summary>
    public static string Normalize(string property)
    {
        // Checked before lowercasing, so custom property names keep their case and any prefix-like
        // text is left untouched.
        if (CssVariables.IsCustomProperty(property))
        {
            // CSS Custom Properties (--foo) are stored verbatim — case-sensitive, no vendor-prefix stripping.
            return property;
        }
        // A fixed English locale keeps the lowercasing the same regardless of the machine's
        // default locale.
        string s = JString.ToLowerCase(property, Locale.ENGLISH);
        if (JString.StartsWith(s, "-x-")
            || JString.StartsWith(s, "-o-")
            || JString.StartsWith(s, "-w-")
            || JString.StartsWith(s, "-x/"))
        {
            // Cuts after the first '-' found from index 1. For "-w-Transform", lowercased to
            // "-w-transform", that '-' is at index 2, so the result is "transform". For a "-x/"
            // name, the cut falls after the next '-' later in the string, and if there is none,
            // IndexOf gives -1 and the whole string is kept.
            string unprefixed = JString.Substring(s, JString.IndexOf(s, '-', 1) + 1);
            // The stripped name is used only if it is a registered long-hand or a shorthand.
            // "-o-unknownprop" fails this test and is returned whole, still prefixed.
            if (definitions.ContainsKey(unprefixed) || ShorthandExpander.IsShorthand(unprefixed))
            {
                return unprefixed;
            }
        }
        // Names without a recognized prefix, and prefixed names whose remainder is unknown, come
        // back only lowercased.
        return s;
    }
}
