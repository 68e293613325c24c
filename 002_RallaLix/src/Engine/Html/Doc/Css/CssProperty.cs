using RallaLix.Java.Lang;
using RallaLix.Java.Util;
using RallaLix.Java.Util.Concurrent;

namespace RallaLix.Engine.Html.Doc.Css;

/// <summary>An enumeration of CSS properties.</summary>
public sealed class CssProperty
{
    /// <summary>The name of this CSS property.</summary>
    private string name;

    /// <summary>The default value for this CSS property.</summary>
    private string defaultValue;

    /// <summary>The inheritance for this CSS property.</summary>
    private bool inherited;

    /// <summary>Construct for the given name, value, and inherited.</summary>
    /// <param name="name">name of the css property</param>
    /// <param name="defaultValue">default value</param>
    /// <param name="inherited">true to inherit, false, otherwise</param>
    private CssProperty(string name, string defaultValue, bool inherited)
    {
        // The fields are assigned only here and nothing else changes them, so a shared instance
        // never changes after it is published in the map.
        this.name = name;
        this.defaultValue = defaultValue;
        this.inherited = inherited;
    }

    /// <summary>Get an instance of CssProperties identified by the given name.</summary>
    /// <param name="name">the name of the desired CSS property</param>
    /// <returns>an instance of a CssProperties</returns>
    public static CssProperty Get(string name)
    {
        // If the name is not registered yet, this call registers it for good with a null default
        // and no inheritance. A later call that passes real values for the same name then gets
        // back this first instance, not those values.
        return Get(name, null, false);
    }


    /// <summary>Get an instance of CssProperties identified by the given name.</summary>
    /// <param name="name">the name of the desired CSS property</param>
    /// <param name="defaultValue">the default value for this CSS property</param>
    /// <param name="inherited">is this CSS property inherited</param>
    /// <returns>an instance of a CssProperties</returns>
    public static CssProperty Get(string name, string defaultValue, bool inherited)
    {
        // A null name cannot be a map key, so it gets a fresh instance that is never stored. Two
        // null-name lookups therefore return different objects, and ToString returns null for
        // them.
        if (name == null)
        {
            return new CssProperty(null, defaultValue, inherited);
        }

        // PROPERTIES must stay declared above the predefined properties. C# runs static field
        // initializers in textual order, and every predefined property calls this method while the
        // type is being initialized. If the map were declared below them, this lookup would find
        // it still null.
        CssProperty cp = PROPERTIES.Get(name);
        // Fast path for names that are already registered. Whatever default and inheritance are
        // passed in are ignored here, because the first registration of a name fixes them.
        if (cp != null)
        {
            return cp;
        }

        // Two threads may both reach this point for the same unknown name and each build a
        // candidate. Only one candidate ends up in the map.
        CssProperty newCp = new CssProperty(name, defaultValue, inherited);        
        // PutIfAbsent stores the candidate only when the name has no entry yet, and it returns the
        // value already there or null. This keeps the rule of one instance per name under
        // concurrency, so instances of registered names can be compared by reference.
        cp = PROPERTIES.PutIfAbsent(name, newCp);
        // Null means this thread's candidate won and is now the shared instance.
        if (cp == null)
        {
            return newCp;
        }

        // Another thread registered the name first. Its instance is returned, the local candidate
        // is dropped, and its default and inheritance flag are lost.
        return cp;
    }

    /// <summary>Get a String representation of this CSS property.</summary>
    /// <returns>a String representation of this CSS property</returns>
    public override string ToString()
    {
        // This is the property name as registered, and it is null only for instances built from a
        // null name.
        return name;
    }

    /// <summary>Get a string representation of the default value.</summary>
    /// <returns>the default value as a string.</returns>
    public string GetDefaultValue()
    {
        // This can be null for shorthand properties such as margin, padding, border and font,
        // which are registered without a default.
        return defaultValue;
    }

    /// <summary>Return the boolean whether this is an inherited value or not.</summary>
    /// <returns>the boolean whether this is an inherited value</returns>
    public bool IsInherited()
    {
        // The flag is fixed by whichever call first registered the name, not by the caller asking
        // now.
        return inherited;
    }

    /// <summary>The properties map.</summary>
    private static readonly Map<string, CssProperty> PROPERTIES = new ConcurrentHashMap<string, CssProperty>();

    /// <summary>Background property</summary>
    public static readonly CssProperty BACKGROUND = Get(CssConstants.BACKGROUND, null, false);

    /// <summary>Background property</summary>
    public static readonly CssProperty BACKGROUND_ATTACHMENT = Get(
            CssConstants.BACKGROUND_ATTACHMENT, CssConstants.SCROLL, false);

    /// <summary>Background property</summary>
    public static readonly CssProperty BACKGROUND_COLOR = Get(
            CssConstants.BACKGROUND_COLOR, CssConstants.TRANSPARENT, false);

    /// <summary>Background property</summary>
    public static readonly CssProperty BACKGROUND_IMAGE = Get(CssConstants
            .BACKGROUND_IMAGE, CssConstants.NONE, false);

    /// <summary>Background property</summary>
    public static readonly CssProperty BACKGROUND_POSITION = Get(
            CssConstants.BACKGROUND_POSITION, null, false);

    /// <summary>Background property</summary>
    public static readonly CssProperty BACKGROUND_REPEAT = Get(
            CssConstants.BACKGROUND_REPEAT, CssConstants.REPEAT, false);

    /// <summary>Border property</summary>
    public static readonly CssProperty BORDER = Get(CssConstants.BORDER, null, false);

    /// <summary>Border property</summary>
    public static readonly CssProperty BORDER_BOTTOM = Get(CssConstants.BORDER_BOTTOM, null, false);

    /// <summary>Border property</summary>
    public static readonly CssProperty BORDER_BOTTOM_WIDTH = Get(CssConstants.BORDER_BOTTOM_WIDTH, CssConstants
            .MEDIUM, false);

    /// <summary>Border property</summary>
    public static readonly CssProperty BORDER_COLOR = Get(CssConstants.BORDER_COLOR, CssConstants.BLACK, false);

    /// <summary>Border property</summary>
    public static readonly CssProperty BORDER_LEFT = Get(CssConstants.BORDER_LEFT, null, false);

    /// <summary>Border property</summary>
    public static readonly CssProperty BORDER_LEFT_WIDTH = Get(CssConstants.BORDER_LEFT_WIDTH, CssConstants.MEDIUM,
            false);

    /// <summary>Border property</summary>
    public static readonly CssProperty BORDER_RIGHT = Get(CssConstants.BORDER_RIGHT, null, false);

    /// <summary>Border property</summary>
    public static readonly CssProperty BORDER_RIGHT_WIDTH = Get(CssConstants.BORDER_RIGHT_WIDTH, CssConstants.MEDIUM,
            false);

    /// <summary>Border property</summary>
    public static readonly CssProperty BORDER_TOP = Get(CssConstants.BORDER_TOP, null, false);

    /// <summary>Border property</summary>
    public static readonly CssProperty BORDER_TOP_WIDTH = Get(CssConstants.BORDER_TOP_WIDTH, CssConstants.MEDIUM,
            false);

    /// <summary>Border property</summary>
    public static readonly CssProperty BORDER_STYLE = Get(CssConstants.BORDER_STYLE, CssConstants.NONE, false);

    /// <summary>Border property</summary>
    public static readonly CssProperty BORDER_LEFT_STYLE = Get(CssConstants.BORDER_LEFT_STYLE, CssConstants.NONE,
            false);

    /// <summary>Border property</summary>
    public static readonly CssProperty BORDER_TOP_STYLE = Get(CssConstants.BORDER_TOP_STYLE, CssConstants.NONE,
            false);

    /// <summary>Border property</summary>
    public static readonly CssProperty BORDER_RIGHT_STYLE = Get(CssConstants.BORDER_RIGHT_STYLE, CssConstants.NONE,
            false);

    /// <summary>Border property</summary>
    public static readonly CssProperty BORDER_BOTTOM_STYLE = Get(CssConstants.BORDER_BOTTOM_STYLE, CssConstants.NONE,
            false);

    /// <summary>Border property</summary>
    public static readonly CssProperty BORDER_WIDTH = Get(CssConstants.BORDER_WIDTH, CssConstants.MEDIUM, false);

    /// <summary>Border property with inheritance</summary>
    public static readonly CssProperty BORDER_SPACING = Get(CssConstants.BORDER_SPACING, CssConstants.ZERO, true);

    /// <summary>Caption property with inheritance</summary>
    public static readonly CssProperty CAPTION_SIDE = Get(CssConstants.CAPTION_SIDE, CssConstants.TOP, true);

    /// <summary>Clear property</summary>
    public static readonly CssProperty CLEAR = Get(CssConstants.CLEAR, CssConstants.NONE, false);

    /// <summary>Color property with inheritance</summary>
    public static readonly CssProperty COLOR = Get(CssConstants.COLOR, CssConstants.BLACK, true);

    /// <summary>Display property</summary>
    public static readonly CssProperty DISPLAY = Get(CssConstants.DISPLAY, CssConstants.INLINE, false);

    /// <summary>Direction property with inheritance</summary>
    public static readonly CssProperty DIRECTION = Get(CssConstants.DIRECTION, CssConstants.LTR, true);

    /// <summary>Emptycells property with inheritance</summary>
    public static readonly CssProperty EMPTY_CELLS = Get(CssConstants.EMPTY_CELLS, CssConstants.SHOW, true);

    /// <summary>Float property</summary>
    public static readonly CssProperty FLOAT = Get(CssConstants.FLOAT, CssConstants.NONE, false);

    /// <summary>Font property with inheritance</summary>
    public static readonly CssProperty FONT = Get(CssConstants.FONT, null, true);

    /// <summary>Font property with inheritance</summary>
    public static readonly CssProperty FONT_FAMILY = Get(CssConstants.FONT_FAMILY, null, true);

    /// <summary>Font property with inheritance</summary>
    public static readonly CssProperty FONT_SIZE = Get(CssConstants.FONT_SIZE, CssConstants.MEDIUM, true);

    /// <summary>Font property with inheritance</summary>
    public static readonly CssProperty FONT_SIZE_ADJUST = Get(CssConstants.FONT_SIZE_ADJUST, CssConstants.NONE,
            true);

    /// <summary>Font property with inheritance</summary>
    public static readonly CssProperty FONT_STRETCH = Get(CssConstants.FONT_STRETCH, CssConstants.NORMAL, true);

    /// <summary>Font property with inheritance</summary>
    public static readonly CssProperty FONT_STYLE = Get(CssConstants.FONT_STYLE, CssConstants.NORMAL, true);

    /// <summary>Font property with inheritance</summary>
    public static readonly CssProperty FONT_VARIANT = Get(CssConstants.FONT_VARIANT, CssConstants.NORMAL, true);

    /// <summary>Font property with inheritance</summary>
    public static readonly CssProperty FONT_WEIGHT = Get(CssConstants.FONT_WEIGHT, CssConstants.NORMAL, true);

    /// <summary>Hanging punctuation property with inheritance</summary>
    public static readonly CssProperty HANGING_PUNCTUATION = Get(CssConstants.HANGING_PUNCTUATION, CssConstants
            .NONE, true);

    /// <summary>Height property</summary>
    public static readonly CssProperty HEIGHT = Get(CssConstants.HEIGHT, CssConstants.AUTO, false);

    /// <summary>Letter spacing property with inheritance</summary>
    public static readonly CssProperty LETTER_SPACING = Get(CssConstants.LETTER_SPACING, CssConstants.NORMAL, true);

    /// <summary>Line height property with inheritance</summary>
    public static readonly CssProperty LINE_HEIGHT = Get(CssConstants.LINE_HEIGHT, CssConstants.NORMAL, true);

    /// <summary>List style property with inheritance</summary>
    public static readonly CssProperty LIST_STYLE = Get(CssConstants.LIST_STYLE, null, true);

    /// <summary>List style property with inheritance</summary>
    public static readonly CssProperty LIST_STYLE_IMAGE = Get(CssConstants.LIST_STYLE_IMAGE, CssConstants.NONE,
            true);

    /// <summary>List style property with inheritance</summary>
    public static readonly CssProperty LIST_STYLE_POSITION = Get(CssConstants.LIST_STYLE_POSITION, CssConstants
            .OUTSIDE, true);

    /// <summary>List style property with inheritance</summary>
    public static readonly CssProperty LIST_STYLE_TYPE = Get(CssConstants.LIST_STYLE_TYPE, CssConstants.DISC,
            true);

    /// <summary>Margin property</summary>
    public static readonly CssProperty MARGIN = Get(CssConstants.MARGIN, null, false);

    /// <summary>Margin property</summary>
    public static readonly CssProperty MARGIN_BOTTOM = Get(CssConstants.MARGIN_BOTTOM, CssConstants.ZERO, false);

    /// <summary>Margin property</summary>
    public static readonly CssProperty MARGIN_LEFT = Get(CssConstants.MARGIN_LEFT, CssConstants.ZERO, false);

    /// <summary>Margin property</summary>
    public static readonly CssProperty MARGIN_RIGHT = Get(CssConstants.MARGIN_RIGHT, CssConstants.ZERO, false);

    /// <summary>Margin property</summary>
    public static readonly CssProperty MARGIN_TOP = Get(CssConstants.MARGIN_TOP, CssConstants.ZERO, false);

    /// <summary>Padding property</summary>
    public static readonly CssProperty PADDING = Get(CssConstants.PADDING, null, false);

    /// <summary>Padding property</summary>
    public static readonly CssProperty PADDING_BOTTOM = Get(CssConstants.PADDING_BOTTOM, CssConstants.ZERO, false);

    /// <summary>Padding property</summary>
    public static readonly CssProperty PADDING_LEFT = Get(CssConstants.PADDING_LEFT, CssConstants.ZERO, false);

    /// <summary>Padding property</summary>
    public static readonly CssProperty PADDING_RIGHT = Get(CssConstants.PADDING_RIGHT, CssConstants.ZERO, false);

    /// <summary>Padding property</summary>
    public static readonly CssProperty PADDING_TOP = Get(CssConstants.PADDING_TOP, CssConstants.ZERO, false);

    /// <summary>Padding property</summary>
    public static readonly CssProperty PADDING_BLOCK_START = Get(CssConstants.PADDING_BLOCK_START, CssConstants
            .ZERO, false);

    /// <summary>Padding property</summary>
    public static readonly CssProperty PADDING_BLOCK_END = Get(CssConstants.PADDING_BLOCK_END, CssConstants.ZERO,
            false);

    /// <summary>Quotes property with inheritance</summary>
    public static readonly CssProperty QUOTES = Get(CssConstants.QUOTES, null, true);

    /// <summary>Tab size property</summary>
    public static readonly CssProperty TAB_SIZE = Get(CssConstants.TAB_SIZE, CssConstants.EIGHT, true);

    /// <summary>Text property</summary>
    public static readonly CssProperty TEXT_ALIGN = Get(CssConstants.TEXT_ALIGN, null, true);

    /// <summary>Text property</summary>
    public static readonly CssProperty TEXT_ALIGN_LAST = Get(CssConstants.TEXT_ALIGN_LAST, null, true);

    /// <summary>Text property</summary>
    public static readonly CssProperty TEXT_DECORATION = Get(CssConstants.TEXT_DECORATION, CssConstants.NONE, true);

    /// <summary>Text property</summary>
    public static readonly CssProperty TEXT_INDENT = Get(CssConstants.TEXT_INDENT, CssConstants.ZERO, true);

    /// <summary>Text property</summary>
    public static readonly CssProperty TEXT_JUSTIFY = Get(CssConstants.TEXT_JUSTIFY, CssConstants.NONE, true);

    /// <summary>Text property</summary>
    public static readonly CssProperty TEXT_SHADOW = Get(CssConstants.TEXT_SHADOW, CssConstants.NONE, true);

    /// <summary>Text property</summary>
    public static readonly CssProperty TEXT_TRANSFORM = Get(CssConstants.TEXT_TRANSFORM, CssConstants.NONE, true);

    /// <summary>Vertical align property</summary>
    public static readonly CssProperty VERTICAL_ALIGN = Get(CssConstants.VERTICAL_ALIGN, CssConstants.BASELINE,
            false);

    /// <summary>Unicode bidi property with inheritance</summary>
    public static readonly CssProperty UNICODE_BIDI = Get(CssConstants.UNICODE_BIDI, CssConstants.NORMAL, true);

    /// <summary>Visibility property with inheritance</summary>
    public static readonly CssProperty VISIBILITY = Get(CssConstants.VISIBILITY, CssConstants.VISIBLE, true);

    /// <summary>White space property with inheritance</summary>
    public static readonly CssProperty WHITE_SPACE = Get(CssConstants.WHITE_SPACE, CssConstants.NORMAL, true);

    /// <summary>Word break property with inheritance</summary>
    public static readonly CssProperty WORD_BREAK = Get(CssConstants.WORD_BREAK, CssConstants.NORMAL, true);

    /// <summary>Word spacing property with inheritance</summary>
    public static readonly CssProperty WORD_SPACING = Get(CssConstants.WORD_SPACING, CssConstants.NORMAL, true);

    /// <summary>Word wrap property with inheritance</summary>
    public static readonly CssProperty WORD_WRAP = Get(CssConstants.WORD_WRAP, CssConstants.NORMAL, true);

    /// <summary>Overflow wrap property with inheritance</summary>
    public static readonly CssProperty OVERFLOW_WRAP = Get(CssConstants.OVERFLOW_WRAP, CssConstants.NORMAL, true);

    /// <summary>Width property</summary>
    public static readonly CssProperty WIDTH = Get(CssConstants.WIDTH, CssConstants.AUTO, false);

    /// <summary>Left margin property for an LTR element.</summary>
    public static readonly CssProperty MARGIN_LEFT_LTR = Get(CssConstants.MARGIN_LEFT_LTR, JInteger.ToString(
            int.MinValue), false);

    /// <summary>Left margin property for an RTL element.</summary>
    public static readonly CssProperty MARGIN_LEFT_RTL = Get(CssConstants.MARGIN_LEFT_RTL, JInteger.ToString(
            int.MinValue), false);

    /// <summary>Right margin property for an LTR element.</summary>
    public static readonly CssProperty MARGIN_RIGHT_LTR = Get(CssConstants.MARGIN_RIGHT_LTR, JInteger.ToString(
            int.MinValue), false);

    /// <summary>Right margin property for an RTL element.</summary>
    public static readonly CssProperty MARGIN_RIGHT_RTL = Get(CssConstants.MARGIN_RIGHT_RTL, JInteger.ToString(
            int.MinValue), false);

    /// <summary>An array of all four margins.</summary>
    public static readonly CssProperty[] ALL_MARGINS = new CssProperty[]
    {
        MARGIN_TOP, MARGIN_RIGHT, MARGIN_BOTTOM, MARGIN_LEFT
    };

    /// <summary>An array of all four paddings.</summary>
    public static readonly CssProperty[] ALL_PADDING = new CssProperty[]
    {
        PADDING_TOP, PADDING_RIGHT, PADDING_BOTTOM, PADDING_LEFT
    };

    /// <summary>An array of all four border widths.</summary>
    public static readonly CssProperty[] ALL_BORDER_WIDTHS = new CssProperty[]
    {
        BORDER_TOP_WIDTH, BORDER_RIGHT_WIDTH, BORDER_BOTTOM_WIDTH, BORDER_LEFT_WIDTH
    };
}
