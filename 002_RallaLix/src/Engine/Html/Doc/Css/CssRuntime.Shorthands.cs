/*
 * Turns CSS keyword and shorthand values into the separate values the runtime stores per property.
 * Each expander first flattens its input into an array, using a CSSValueList's items or wrapping
 * any other value as a one-item array. It then sorts the items into slots by type or keyword and
 * returns a new HashMap holding the slots it filled. The image, border and box expanders write
 * under property names the caller passes in a fixed slot order, while the flex expander writes the
 * fixed FLEX_GROW, FLEX_SHRINK and FLEX_BASIS keys. The border expander relies on IsColor to
 * recognise named colours.
 */
using RallaLix.Engine.Css;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Doc.Css;

public sealed partial class CssRuntime : CssConstants
{
    /// <summary>
    /// Maps the THIN, MEDIUM and THICK keywords, compared case-insensitively, to CSSNumber 2, 4 and
    /// 6, and returns any other value as the same object. The checks are separate ifs rather than
    /// else-ifs, so if two constants were equal the later one would win.
    /// </summary>
    public static CSSValue TranslateBorderWidth(CSSValue value)
    {
        CSSValue result = value;
        string text = value.ToString();
        if (JString.EqualsIgnoreCase(THIN, text))
        {
            result = new CSSNumber(2);
        }
        if (JString.EqualsIgnoreCase(MEDIUM, text))
        {
            result = new CSSNumber(4);
        }
        if (JString.EqualsIgnoreCase(THICK, text))
        {
            result = new CSSNumber(6);
        }
        return result;
    }
    /// <summary>
    /// Produces one trimmed string per list item, in list order, and a one-element array for a
    /// single value. Quotes and case are left as they are.
    /// </summary>
    public static string[] ParseFontFamilies(CSSValue value)
    {
        CSSValue[] values;
        if (value is CSSValueList)
        {
            values = ((CSSValueList)value).values;
        }
        else
        {
            values = new CSSValue[]
            {value};
        }
        string[] families = new string[values.Length];
        for (int i = 0; i < values.Length; i++)
        {
            families[i] = JString.Trim(values[i].ToString());
        }
        return families;
    }
    private static Map<string, CSSValue> ExpandImageShorthand(string[] names, CSSValue value)
    {
        Map<string, CSSValue> result = new HashMap<string, CSSValue>();
        CSSValue[] values;
        if (value is CSSValueList)
        {
            values = ((CSSValueList)value).values;
        }
        else
        {
            values = new CSSValue[]
            {value};
        }
        // An empty list yields an empty map, so callers must cope with none of the names being
        // set.
        if (values.Length == 0)
        {
            return result;
        }
        CSSValue mainValue = null;
        CSSValue stateValue = null;
        CSSValue imageValue = null;
        // Slots are names[0] for the main value, names[1] for INHERIT or TRANSPARENT, and names[2]
        // for the image, so names needs at least three entries. For "none url(a)", NONE lands in
        // names[0] and the URL in names[2].
        foreach (CSSValue item in values)
        {
            string lower = JString.ToLowerCase(item.ToString(), Locale.ROOT);
            if (JString.Equals(INHERIT, lower) || JString.Equals(TRANSPARENT, lower))
            {
                stateValue = item;
            }
            else if (JString.Equals(NONE, lower))
            {
                // The first NONE fills the main slot and any later NONE goes to the image slot, so
                // "none none" sets both names[0] and names[2].
                if (mainValue == null)
                    mainValue = item;
                else
                    imageValue = item;
            }
            else if (item is CSSURL)
            {
                imageValue = item;
            }
            else
            {
                // Every other item overwrites the main slot, so among several such items the last
                // one wins.
                mainValue = item;
            }
        }
        if (mainValue != null)
        {
            result.Put(names[0], mainValue);
        }
        if (stateValue != null)
        {
            result.Put(names[1], stateValue);
        }
        if (imageValue != null)
        {
            result.Put(names[2], imageValue);
        }
        return result;
    }
    private static Map<string, CSSValue> ExpandBorderShorthand(string[] names, CSSValue value)
    {
        // INITIAL_BACKGROUND_COLOR marks "no width seen yet" and is compared by identity below. If
        // nothing replaces it, that same object is what gets stored under names[0].
        CSSValue width = INITIAL_BACKGROUND_COLOR;
        Map<string, CSSValue> result = new HashMap<string, CSSValue>();
        CSSValue[] values;
        if (value is CSSValueList)
        {
            values = ((CSSValueList)value).values;
        }
        else
        {
            values = new CSSValue[]
            {value};
        }
        if (values.Length == 0)
        {
            return result;
        }
        CSSValue style = null;
        CSSValue color = null;
        foreach (CSSValue item in values)
        {
            string lower = JString.ToLowerCase(item.ToString(), Locale.ROOT);
            // Colour is tested first, so a colour keyword never reaches the width or style
            // branches.
            if (item is CSSRGBColor || item is CSSFunction || IsColor(lower))
            {
                color = item;
            }
            else if (JString.Equals(THIN, lower) || JString.Equals(MEDIUM, lower) || JString.Equals(THICK, lower))
            {
                // Only the first THIN, MEDIUM or THICK is kept, and only while no other width has
                // been set.
                if (width == INITIAL_BACKGROUND_COLOR)
                {
                    width = item;
                }
            }
            else
            {
                // NONE with no width yet sets width to 0. For "none thin", width becomes 0 first,
                // so THIN is then ignored. For "thin none", width stays THIN and NONE becomes the
                // style.
                if (JString.Equals(NONE, lower) && width == INITIAL_BACKGROUND_COLOR)
                {
                    width = new CSSNumber(0);
                }
                if (JString.Equals(NONE, lower) || JString.Equals(SOLID, lower) || JString.Equals(DOTTED, lower) || JString.Equals(DASHED, lower) || JString.Equals(DOUBLE, lower) || JString.Equals(GROOVE, lower) || JString.Equals(INSET, lower) || JString.Equals(RIDGE, lower) || JString.Equals(OUTSET, lower))
                {
                    if (style == null)
                    {
                        style = item;
                    }
                }
                else
                {
                    // Any item that is not a colour, width keyword or style keyword replaces the
                    // width, even a keyword width set earlier. For "1px solid red" the result is
                    // width 1px, style SOLID and colour red.
                    width = item;
                }
            }
        }
        if (width != null)
        {
            result.Put(names[0], width);
        }
        if (style != null)
        {
            result.Put(names[1], style);
        }
        if (color != null)
        {
            result.Put(names[2], color);
        }
        return result;
    }
    private static Map<string, CSSValue> ExpandBoxShorthand(string[] names, CSSValue value)
    {
        Map<string, CSSValue> result = new HashMap<string, CSSValue>();
        CSSValue[] values;
        if (value is CSSValueList)
        {
            values = ((CSSValueList)value).values;
        }
        else
        {
            values = new CSSValue[]
            {value};
        }
        if (values.Length == 0)
        {
            return result;
        }
        // A CSSName containing INHERIT anywhere in the list cancels the whole expansion and
        // returns an empty map.
        foreach (CSSValue item in values)
        {
            if (item is CSSName && JString.Contains(item.ToString(), INHERIT))
            {
                return result;
            }
        }
        // Values are copied by position until they run out, and the missing sides are then
        // mirrored. When fewer values than names are given, names must have at least four entries.
        // Values beyond names.Length are ignored.
        for (int i = 0; i < names.Length; i++)
        {
            if (i < values.Length)
            {
                result.Put(names[i], values[i]);
            }
            else
            {
                // Only i == 1 can reach this branch, since an empty list returned earlier. With
                // one value, all four names take values[0].
                if (i < 2)
                {
                    result.Put(names[1], values[0]);
                    result.Put(names[2], values[0]);
                    result.Put(names[3], values[0]);
                    break;
                }
                else if (i < 3)
                {
                    result.Put(names[2], values[0]);
                }
                // With two values, "1 2" gives 1, 2, 1, 2. With three values, "1 2 3" gives 1, 2,
                // 3, 2, with names[3] copying values[1].
                result.Put(names[3], values[1]);
                break;
            }
        }
        return result;
    }
    private static Map<string, CSSValue> ExpandFlexShorthand(CSSValue value)
    {
        Map<string, CSSValue> result = new HashMap<string, CSSValue>();
        CSSValue[] values;
        if (value is CSSValueList)
        {
            values = ((CSSValueList)value).values;
        }
        else
        {
            values = new CSSValue[]
            {value};
        }
        if (values.Length == 0)
        {
            return result;
        }
        // Lists of more than three values match no case and return an empty map.
        switch (values.Length)
        {
            case 1:
                // A lone number n gives FLEX_GROW=n, FLEX_SHRINK=1 and FLEX_BASIS=ORIGIN. So "2" means 2, 1, ORIGIN.
                if (values[0] is CSSNumber)
                {
                    result.Put(FLEX_GROW, values[0]);
                    result.Put(FLEX_SHRINK, (CSSValue)new CSSNumber(1));
                    result.Put(FLEX_BASIS, (CSSValue)CSSName.GetCSSName(ORIGIN));
                }
                else if (values[0] == CSSName.AUTO)
                {
                    // AUTO expands to grow 1, shrink 1 and basis ORIGIN.
                    result.Put(FLEX_GROW, (CSSValue)new CSSNumber(1));
                    result.Put(FLEX_SHRINK, (CSSValue)new CSSNumber(1));
                    result.Put(FLEX_BASIS, (CSSValue)CSSName.GetCSSName(ORIGIN));
                }
                else if (values[0] == CSSName.NONE)
                {
                    // NONE expands to grow 0, shrink 0 and basis ORIGIN.
                    result.Put(FLEX_GROW, (CSSValue)new CSSNumber(0));
                    result.Put(FLEX_SHRINK, (CSSValue)new CSSNumber(0));
                    result.Put(FLEX_BASIS, (CSSValue)CSSName.GetCSSName(ORIGIN));
                }
                else
                {
                    // Any other single value, such as a length, goes to FLEX_BASIS with FLEX_GROW=0 and FLEX_SHRINK=1.
                    result.Put(FLEX_GROW, (CSSValue)new CSSNumber(0));
                    result.Put(FLEX_SHRINK, (CSSValue)new CSSNumber(1));
                    result.Put(FLEX_BASIS, values[0]);
                }
                break;
            case 2:
                // Two numbers give grow and shrink, with basis ORIGIN. For "2 3" the result is 2,
                // 3, ORIGIN.
                if (values[0] is CSSNumber && values[1] is CSSNumber)
                {
                    result.Put(FLEX_GROW, values[0]);
                    result.Put(FLEX_SHRINK, values[1]);
                    result.Put(FLEX_BASIS, (CSSValue)CSSName.GetCSSName(ORIGIN));
                }
                else if (values[0] is CSSNumber)
                {
                    // A leading number followed by anything else gives grow and basis, with shrink
                    // 1. For "2 10px" the result is 2, 1, 10px.
                    result.Put(FLEX_GROW, values[0]);
                    result.Put(FLEX_SHRINK, (CSSValue)new CSSNumber(1));
                    result.Put(FLEX_BASIS, values[1]);
                }
                else
                {
                    // Otherwise the order is taken as reversed: values[1] goes to FLEX_GROW and values[0]
                    // to FLEX_BASIS.
                    result.Put(FLEX_GROW, values[1]);
                    result.Put(FLEX_SHRINK, (CSSValue)new CSSNumber(1));
                    result.Put(FLEX_BASIS, values[0]);
                }
                break;
            case 3:
                // Three values are assigned by position without any type checks.
                result.Put(FLEX_GROW, values[0]);
                result.Put(FLEX_SHRINK, values[1]);
                result.Put(FLEX_BASIS, values[2]);
                break;
        }
        return result;
    }
    /// <summary>
    /// Returns true only for an exact case-insensitive match against nameTable, and false for null.
    /// </summary>
    public static bool IsColor(string color)
    {
        if (color == null)
        {
            return false;
        }
        string lower = JString.ToLowerCase(color, Locale.ROOT);
        // Only the input is lowercased, so a nameTable entry with uppercase letters can never
        // match. The scan is linear over the whole table on every call.
        foreach (string name in nameTable)
        {
            if (JString.Equals(name, lower))
            {
                return true;
            }
        }
        return false;
    }
}
