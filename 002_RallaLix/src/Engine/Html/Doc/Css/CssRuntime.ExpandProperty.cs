/*
 * Turns one CSS shorthand declaration into a map from longhand property names to the values that
 * belong to them. ExpandProperty compares the property name against an ordered chain of shorthand
 * constants and runs the first branch that matches. Margin, padding, the border parts, list-style,
 * flex, outline and column-rule are handed to helper methods. Font, border-radius,
 * text-decoration, background, background-position and background-size are parsed token by token
 * here. The background branch calls ExpandProperty again with the position and size names, so
 * those tokens follow the same rules as the standalone properties, and a name that matches nothing
 * comes back as the original CSSValue, so callers receive either a map or the untouched value.
 */
using RallaLix.Engine.Css;
using RallaLix.Java.Lang;
using RallaLix.Java.Util;

namespace RallaLix.Engine.Html.Doc.Css
{
    public sealed partial class CssRuntime : CssConstants
    {
        /// <summary>
        ///  A utility to convert compound CSS properties into their respective components
        /// </summary>
        public object ExpandProperty(string name, CSSValue value)
        {
            // Most branches return at once. The BORDERCOLOR branch is the exception: it may
            // rewrite name and value and then let control continue, so that the later BORDER_COLOR
            // check picks up the rewritten pair. That check must stay below this one for the
            // rewrite to take effect.
            if (JString.Equals(MARGIN, name))
            {
                // Margin expands through ExpandBoxShorthand with the four side names in top,
                // right, bottom, left order. The same helper and ordering serve padding,
                // border-width, border-color and border-style further down.
                return ExpandBoxShorthand(new string[] { MARGIN_TOP, MARGIN_RIGHT, MARGIN_BOTTOM, MARGIN_LEFT }, value);
            }
            if (JString.Equals(LIST_STYLE, name))
            {
                // List-style goes to ExpandImageShorthand with the type, position and image names,
                // in that order.
                return ExpandImageShorthand(new string[] { LIST_STYLE_TYPE, LIST_STYLE_POSITION, LIST_STYLE_IMAGE }, value);
            }
            if (JString.Equals(PADDING, name))
            {
                // Padding follows the margin pattern with its own four side names.
                return ExpandBoxShorthand(new string[] { PADDING_TOP, PADDING_RIGHT, PADDING_BOTTOM, PADDING_LEFT }, value);
            }
            if (JString.Equals(FLEX, name))
            {
                // ExpandFlexShorthand receives only the value; no target names are passed from
                // here.
                return ExpandFlexShorthand(value);
            }
            if (JString.Equals(BORDERCOLOR, name))
            {
                // A single value is renamed to BORDER_COLOR only when it is an RGB color, a
                // function, or text that IsColor accepts. Otherwise name stays unchanged and the
                // value continues down the remaining checks as it is.
                if (!(value is CSSValueList))
                {
                    if (value is CSSRGBColor || value is CSSFunction || IsColor(value.ToString()))
                    {
                        name = BORDER_COLOR;
                    }
                }
                else
                {
                    // For a list, a null or empty values array leaves both name and value
                    // unchanged.
                    CSSValue[] expandedValues = ((CSSValueList)value).values;
                    if (expandedValues != null && expandedValues.Length > 0)
                    {
                        for (int i = 0; i < expandedValues.Length; i++)
                        {
                            if (expandedValues[i] is CSSValueList)
                            {
                                // A nested list restarts the scan from index zero on the nested
                                // list's values.
                                expandedValues = ((CSSValueList)expandedValues[i]).values;
                                i = -1;
                            }
                            else
                            {
                                // The first color-like token ends the scan and replaces value.
                                // Only that one token is handed on to the BORDER_COLOR expansion,
                                // and any other tokens in the list are dropped.
                                if (expandedValues[i] is CSSRGBColor || expandedValues[i] is CSSFunction || IsColor(expandedValues[i].ToString()))
                                {
                                    name = BORDER_COLOR;
                                    value = expandedValues[i];
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            if (JString.Equals(FLEX_FLOW, name))
            {
                // A bare value is wrapped in a one-element array, so a single token and a list
                // share the loop below.
                CSSValue[] values;
                if (value is CSSValueList)
                {
                    values = ((CSSValueList)value).values;
                }
                else
                {
                    values = new CSSValue[] { value };
                }
                Map<string, CSSValue> styles = new HashMap<string, CSSValue>();
                foreach (CSSValue v in values)
                {
                    // The test is a substring match on the lowercase text, using Locale.ROOT. Any
                    // token whose text contains WRAP, including a longer keyword that contains it,
                    // becomes FLEX_WRAP, and every other token becomes FLEX_DIRECTION. Because Put
                    // replaces an existing entry, the last token of each kind wins.
                    if (-1 < JString.IndexOf(JString.ToLowerCase(v.ToString(), Locale.ROOT), WRAP))
                    {
                        styles.Put(FLEX_WRAP, v);
                    }
                    else
                    {
                        styles.Put(FLEX_DIRECTION, v);
                    }
                }
                return styles;
            }
            if (JString.Equals(BORDER_WIDTH, name))
            {
                return ExpandBoxShorthand(new string[] { BORDER_TOP_WIDTH, BORDER_RIGHT_WIDTH, BORDER_BOTTOM_WIDTH, BORDER_LEFT_WIDTH }, value);
            }
            // Reached for a name that was BORDER_COLOR from the start and also for the renamed
            // BORDERCOLOR case above. In the renamed case, value is the single color token found
            // there.
            if (JString.Equals(BORDER_COLOR, name))
            {
                return ExpandBoxShorthand(new string[] { BORDER_TOP_COLOR, BORDER_RIGHT_COLOR, BORDER_BOTTOM_COLOR, BORDER_LEFT_COLOR }, value);
            }
            if (JString.Equals(BORDER_STYLE, name))
            {
                return ExpandBoxShorthand(new string[] { BORDER_TOP_STYLE, BORDER_RIGHT_STYLE, BORDER_BOTTOM_STYLE, BORDER_LEFT_STYLE }, value);
            }
            // Each side shorthand goes to ExpandBorderShorthand with that side's width, style and
            // color names, in that order.
            if (JString.Equals(BORDER_TOP, name))
            {
                return ExpandBorderShorthand(new string[] { BORDER_TOP_WIDTH, BORDER_TOP_STYLE, BORDER_TOP_COLOR }, value);
            }
            if (JString.Equals(BORDER_RIGHT, name))
            {
                return ExpandBorderShorthand(new string[] { BORDER_RIGHT_WIDTH, BORDER_RIGHT_STYLE, BORDER_RIGHT_COLOR }, value);
            }
            if (JString.Equals(BORDER_BOTTOM, name))
            {
                return ExpandBorderShorthand(new string[] { BORDER_BOTTOM_WIDTH, BORDER_BOTTOM_STYLE, BORDER_BOTTOM_COLOR }, value);
            }
            if (JString.Equals(BORDER_LEFT, name))
            {
                return ExpandBorderShorthand(new string[] { BORDER_LEFT_WIDTH, BORDER_LEFT_STYLE, BORDER_LEFT_COLOR }, value);
            }
            if (JString.Equals(BORDER, name))
            {
                // Border applies the same value to all four sides. It runs the side expansion once
                // per side and merges the four results into one map.
                Map<string, CSSValue> props = new HashMap<string, CSSValue>();
                props.PutAll(ExpandBorderShorthand(new string[] { BORDER_TOP_WIDTH, BORDER_TOP_STYLE, BORDER_TOP_COLOR }, value));
                props.PutAll(ExpandBorderShorthand(new string[] { BORDER_RIGHT_WIDTH, BORDER_RIGHT_STYLE, BORDER_RIGHT_COLOR }, value));
                props.PutAll(ExpandBorderShorthand(new string[] { BORDER_BOTTOM_WIDTH, BORDER_BOTTOM_STYLE, BORDER_BOTTOM_COLOR }, value));
                props.PutAll(ExpandBorderShorthand(new string[] { BORDER_LEFT_WIDTH, BORDER_LEFT_STYLE, BORDER_LEFT_COLOR }, value));
                return props;
            }
            if (JString.Equals(BORDER_SPACING, name))
            {
                // A list with two or more values maps the first to the horizontal spacing and the
                // second to the vertical, ignoring the rest. A single value is used for both axes.
                // A list holding fewer than two values adds no axis entries.
                Map<string, CSSValue> props = new HashMap<string, CSSValue>();
                if (value is CSSValueList)
                {
                    CSSValue[] values = ((CSSValueList)value).values;
                    if (values.Length > 1)
                    {
                        props.Put(BORDER_SPACING_HORIZONTAL, values[0]);
                        props.Put(BORDER_SPACING_VERTICAL, values[1]);
                    }
                }
                else
                {
                    props.Put(BORDER_SPACING_HORIZONTAL, value);
                    props.Put(BORDER_SPACING_VERTICAL, value);
                }
                // The unexpanded value is also kept under BORDER_SPACING itself, so the result
                // always holds at least that entry.
                props.Put(BORDER_SPACING, value);
                return props;
            }
            if (JString.Equals(OUTLINE, name))
            {
                // Outline and column-rule use the border helper with their own width, style and
                // color names.
                return ExpandBorderShorthand(new string[] { OUTLINE_WIDTH, OUTLINE_STYLE, OUTLINE_COLOR }, value);
            }
            if (JString.Equals(COLUMN_RULE, name))
            {
                return ExpandBorderShorthand(new string[] { COLUMN_RULE_WIDTH, COLUMN_RULE_STYLE, COLUMN_RULE_COLOR }, value);
            }
            if (JString.Equals(FONT, name))
            {
                Map<string, CSSValue> props = new HashMap<string, CSSValue>();
                // Holds the family tokens. Only tokens seen after a size has been settled are
                // added, so an unrecognized token before the size is dropped.
                List<CSSValue> family = new ArrayList<CSSValue>();
                CSSValue[] values;
                if (value is CSSValueList)
                {
                    values = ((CSSValueList)value).values;
                }
                else
                {
                    values = new CSSValue[] { value };
                }
                // An empty list yields an empty map.
                if (values.Length == 0)
                {
                    return props;
                }
                // lineHeightNext marks that the token after a slash is the line height;
                // weightFound and sizeFound record whether the weight and size slots are filled. A
                // numeric token is first held as the weight. It moves to size when a slash or a
                // family name shows it was really the size.
                bool lineHeightNext = false;
                bool weightFound = false;
                bool sizeFound = false;
                CSSValue style = null;
                CSSValue variant = null;
                CSSValue weight = null;
                CSSValue size = null;
                CSSValue lineHeight = null;
                foreach (CSSValue v in values)
                {
                    CSSValue[] innerValues = null;
                    string strValue = null;
                    if (v is CSSValueList)
                    {
                        innerValues = ((CSSValueList)v).values;
                    }
                    else
                    {
                        strValue = JString.ToLowerCase(v.ToString(), Locale.ROOT);
                    }
                    if (innerValues != null)
                    {
                        // A nested list is read as a size paired with a line height. Its first
                        // element becomes the size and its second, if present, the line height.
                        if (innerValues.Length > 0)
                        {
                            size = innerValues[0];
                            sizeFound = true;
                        }
                        if (innerValues.Length > 1)
                        {
                            lineHeight = innerValues[1];
                        }
                    }
                    else if (lineHeightNext)
                    {
                        // Takes the token flagged by a preceding slash as the line height,
                        // whatever its kind.
                        lineHeightNext = false;
                        lineHeight = v;
                    }
                    else if (null != strValue)
                    {
                        // Size keywords settle the size only while no size is set yet, and
                        // continue skips the other checks. Once a size exists, a later size
                        // keyword falls through to the final branch and is added as a family
                        // token.
                        if (!sizeFound && (JString.Equals(XX_SMALL, strValue) ||
                            JString.Equals(X_SMALL, strValue) ||
                            JString.Equals(SMALL, strValue) ||
                            JString.Equals(MEDIUM, strValue) ||
                            JString.Equals(LARGE, strValue) ||
                            JString.Equals(X_LARGE, strValue) ||
                            JString.Equals(XX_LARGE, strValue) ||
                            JString.Equals(SMALLER, strValue) ||
                            JString.Equals(LARGER, strValue)))
                        {
                            size = v;
                            sizeFound = true;
                            continue;
                        }
                        if (JString.Equals(SLASH, strValue))
                        {
                            // A slash after a numeric token that was provisionally held as weight
                            // proves that token was the size. It is moved from weight to size
                            // before the line height is expected next.
                            if (weightFound && !sizeFound)
                            {
                                size = weight;
                                weight = null;
                                weightFound = false;
                                sizeFound = true;
                            }
                            lineHeightNext = true;
                        }
                        else if (v is CSSLength || v is CSSNumber)
                        {
                            // The first number or length becomes the weight provisionally, and a
                            // second one becomes the size while none is set. Once size is set,
                            // further numbers are ignored. For tokens ITALIC, BOLD, 12px, SLASH,
                            // 1.5 and a family name, the result is: style italic, weight BOLD,
                            // size 12px (a weight already exists), line height 1.5 (flagged by the
                            // slash), and the family name in the family list.
                            if (!weightFound && !sizeFound)
                            {
                                weight = v;
                                weightFound = true;
                            }
                            else if (!sizeFound)
                            {
                                size = v;
                                sizeFound = true;
                            }
                        }
                        else if (JString.Equals(SMALL_CAPS, strValue))
                        {
                            variant = v;
                        }
                        else if (JString.Equals(ITALIC, strValue) || JString.Equals(OBLIQUE, strValue))
                        {
                            style = v;
                        }
                        else if (JString.Equals(BOLD, strValue) || JString.Equals(BOLDER, strValue) || JString.Equals(LIGHTER, strValue))
                        {
                            weight = v;
                            weightFound = true;
                        }
                        else if (JString.Equals(NORMAL, strValue))
                        {
                            // NORMAL fills the first empty slot among style, variant and weight,
                            // in that order. Repeated NORMAL tokens fill those slots one by one,
                            // and a fourth is ignored.
                            if (style == null)
                            {
                                style = v;
                            }
                            else if (variant == null)
                            {
                                variant = v;
                            }
                            else if (weight == null)
                            {
                                weight = v;
                                weightFound = true;
                            }
                        }
                        else
                        {
                            // A non-numeric, unrecognized token after a provisional weight shows
                            // that the weight was the size. For 12px followed by a family name,
                            // 12px first lands in weight; the name then moves it to size and is
                            // added to the family list.
                            if (weightFound && !sizeFound && !(v is CSSLength) && !(v is CSSNumber))
                            {
                                size = weight;
                                weight = null;
                                sizeFound = true;
                                weightFound = false;
                            }
                            if (sizeFound)
                            {
                                family.Add(v);
                            }
                        }
                    }
                }
                // Only slots that were filled are emitted; unset parts get no default entry.
                if (size != null)
                {
                    props.Put(FONT_SIZE, size);
                }
                if (style != null)
                {
                    props.Put(FONT_STYLE, style);
                }
                if (variant != null)
                {
                    props.Put(FONT_VARIANT, variant);
                }
                if (weight != null)
                {
                    props.Put(FONT_WEIGHT, weight);
                }
                if (lineHeight != null)
                {
                    props.Put(LINE_HEIGHT, lineHeight);
                }
                if (!family.IsEmpty())
                {
                    // The family tokens are joined into one space-separated list value.
                    CSSValue[] large = new CSSValue[family.Size()];
                    family.ToArray(large);
                    props.Put(FONT_FAMILY, new CSSValueList(' ', large));
                }
                return props;
            }
            // A corner radius given as a list splits in two: the first value goes under the
            // corner's own name and the second under the _2 name. The branch reads both indexes,
            // so it expects at least two values. A single value skips this branch.
            if (JString.Equals(BORDER_TOP_LEFT_RADIUS, name) && value is CSSValueList)
            {
                Map<string, CSSValue> props = new HashMap<string, CSSValue>();
                props.Put(BORDER_TOP_LEFT_RADIUS, ((CSSValueList)value).values[0]);
                props.Put(BORDER_TOP_LEFT_RADIUS_2, ((CSSValueList)value).values[1]);
                return props;
            }
            // Same split for the top-right corner.
            if (JString.Equals(BORDER_TOP_RIGHT_RADIUS, name) && value is CSSValueList)
            {
                Map<string, CSSValue> props = new HashMap<string, CSSValue>();
                props.Put(BORDER_TOP_RIGHT_RADIUS, ((CSSValueList)value).values[0]);
                props.Put(BORDER_TOP_RIGHT_RADIUS_2, ((CSSValueList)value).values[1]);
                return props;
            }
            // Same split for the bottom-left corner.
            if (JString.Equals(BORDER_BOTTOM_LEFT_RADIUS, name) && value is CSSValueList)
            {
                Map<string, CSSValue> props = new HashMap<string, CSSValue>();
                props.Put(BORDER_BOTTOM_LEFT_RADIUS, ((CSSValueList)value).values[0]);
                props.Put(BORDER_BOTTOM_LEFT_RADIUS_2, ((CSSValueList)value).values[1]);
                return props;
            }
            // Same split for the bottom-right corner.
            if (JString.Equals(BORDER_BOTTOM_RIGHT_RADIUS, name) && value is CSSValueList)
            {
                Map<string, CSSValue> props = new HashMap<string, CSSValue>();
                props.Put(BORDER_BOTTOM_RIGHT_RADIUS, ((CSSValueList)value).values[0]);
                props.Put(BORDER_BOTTOM_RIGHT_RADIUS_2, ((CSSValueList)value).values[1]);
                return props;
            }
            if (JString.Equals(BORDER_RADIUS, name))
            {
                Map<string, CSSValue> props = new HashMap<string, CSSValue>();
                // A single value sets the first radius of all four corners and adds no _2 entries.
                if (!(value is CSSValueList))
                {
                    props.Put(BORDER_TOP_LEFT_RADIUS, value);
                    props.Put(BORDER_BOTTOM_LEFT_RADIUS, value);
                    props.Put(BORDER_TOP_RIGHT_RADIUS, value);
                    props.Put(BORDER_BOTTOM_RIGHT_RADIUS, value);
                    return props;
                }
                List<CSSValue> horizontal = new ArrayList<CSSValue>();
                List<CSSValue> vertical = new ArrayList<CSSValue>();
                CSSValue[] values = ((CSSValueList)value).values;
                if (values.Length == 0)
                {
                    return props;
                }
                // Values are sorted into horizontal and vertical lists. The first value always
                // goes to horizontal, so horizontal is never empty below. A nested pair adds its
                // first element to the current list, switches to vertical when its separator is
                // '/', then adds its second. For 10px followed by a nested pair 20px/5px,
                // horizontal becomes 10px, 20px and vertical becomes 5px.
                List<CSSValue> current = horizontal;
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] is CSSValueList)
                    {
                        CSSValueList pair = (CSSValueList)values[i];
                        current.Add(pair.values[0]);
                        if (pair.GetSeparator() == '/')
                        {
                            current = vertical;
                        }
                        current.Add(pair.values[1]);
                    }
                    else
                    {
                        current.Add(values[i]);
                        // When the outer list itself is separated by '/', the switch to vertical
                        // happens after its first plain element, so every later plain element is
                        // vertical.
                        if (((CSSValueList)value).GetSeparator() == '/')
                        {
                            current = vertical;
                        }
                    }
                }
                // Index 0 of each corner array holds the horizontal radius and index 1 the
                // vertical one.
                CSSValue[] topLeft = new CSSValue[2];
                CSSValue[] bottomLeft = new CSSValue[2];
                CSSValue[] topRight = new CSSValue[2];
                CSSValue[] bottomRight = new CSSValue[2];
                // Counts map to corners in the order top-left, top-right, bottom-right,
                // bottom-left. One value sets all four corners. Two pair top-left with
                // bottom-right and top-right with bottom-left. Three give the middle value to both
                // top-right and bottom-left. Four are taken in order, and values past the fourth
                // are ignored.
                if (horizontal.Size() == 1)
                {
                    CSSValue all = horizontal.Get(0);
                    topLeft[0] = all;
                    bottomLeft[0] = all;
                    topRight[0] = all;
                    bottomRight[0] = all;
                }
                else if (horizontal.Size() == 2)
                {
                    // With 10px and 20px, top-left and bottom-right get 10px, and top-right and
                    // bottom-left get 20px.
                    CSSValue first = horizontal.Get(0);
                    CSSValue second = horizontal.Get(1);
                    topLeft[0] = first;
                    bottomLeft[0] = second;
                    topRight[0] = second;
                    bottomRight[0] = first;
                }
                else if (horizontal.Size() == 3)
                {
                    // With three values, the third goes only to bottom-right, while the second is
                    // shared by the top-right and bottom-left corners.
                    CSSValue first = horizontal.Get(0);
                    CSSValue second = horizontal.Get(1);
                    CSSValue third = horizontal.Get(2);
                    topLeft[0] = first;
                    bottomLeft[0] = second;
                    topRight[0] = second;
                    bottomRight[0] = third;
                }
                else
                {
                    CSSValue first = horizontal.Get(0);
                    CSSValue second = horizontal.Get(1);
                    CSSValue third = horizontal.Get(2);
                    CSSValue fourth = horizontal.Get(3);
                    topLeft[0] = first;
                    bottomLeft[0] = fourth;
                    topRight[0] = second;
                    bottomRight[0] = third;
                }
                props.Put(BORDER_TOP_LEFT_RADIUS, topLeft[0]);
                props.Put(BORDER_BOTTOM_LEFT_RADIUS, bottomLeft[0]);
                props.Put(BORDER_TOP_RIGHT_RADIUS, topRight[0]);
                props.Put(BORDER_BOTTOM_RIGHT_RADIUS, bottomRight[0]);
                // With no vertical values, only the first radius of each corner is emitted and the
                // _2 entries are left out.
                if (vertical.Size() == 0)
                {
                    return props;
                }
                // Vertical values follow the same count rules and are stored under the _2 names.
                if (vertical.Size() == 1)
                {
                    CSSValue all = vertical.Get(0);
                    topLeft[1] = all;
                    bottomLeft[1] = all;
                    topRight[1] = all;
                    bottomRight[1] = all;
                }
                else if (vertical.Size() == 2)
                {
                    CSSValue first = vertical.Get(0);
                    CSSValue second = vertical.Get(1);
                    topLeft[1] = first;
                    bottomLeft[1] = second;
                    topRight[1] = second;
                    bottomRight[1] = first;
                }
                else if (vertical.Size() == 3)
                {
                    CSSValue first = vertical.Get(0);
                    CSSValue second = vertical.Get(1);
                    CSSValue third = vertical.Get(2);
                    topLeft[1] = first;
                    bottomLeft[1] = second;
                    topRight[1] = second;
                    bottomRight[1] = third;
                }
                else
                {
                    CSSValue first = vertical.Get(0);
                    CSSValue second = vertical.Get(1);
                    CSSValue third = vertical.Get(2);
                    CSSValue fourth = vertical.Get(3);
                    topLeft[1] = first;
                    bottomLeft[1] = fourth;
                    topRight[1] = second;
                    bottomRight[1] = third;
                }
                props.Put(BORDER_TOP_LEFT_RADIUS_2, topLeft[1]);
                props.Put(BORDER_BOTTOM_LEFT_RADIUS_2, bottomLeft[1]);
                props.Put(BORDER_TOP_RIGHT_RADIUS_2, topRight[1]);
                props.Put(BORDER_BOTTOM_RIGHT_RADIUS_2, bottomRight[1]);
                return props;
            }
            if (JString.Equals(TEXT_DECORATION, name))
            {
                Map<string, CSSValue> props = new HashMap<string, CSSValue>();
                CSSValue[] values;
                if (value is CSSValueList)
                {
                    values = ((CSSValueList)value).values;
                }
                else
                {
                    values = new CSSValue[] { value };
                }
                if (values.Length == 0)
                {
                    return props;
                }
                // Each line keyword fills its own slot, and NONE fills all three with the NONE
                // token. Later tokens overwrite earlier ones: NONE then UNDERLINE gives underline
                // from the second token and overline and line-through from NONE. Unrecognized
                // tokens are ignored.
                CSSValue underline = null;
                CSSValue lineThrough = null;
                CSSValue overline = null;
                foreach (CSSValue v in values)
                {
                    string strValue = JString.ToLowerCase(v.ToString(), Locale.ROOT);
                    if (JString.Equals(UNDERLINE, strValue))
                    {
                        underline = v;
                    }
                    else if (JString.Equals(OVERLINE, strValue))
                    {
                        overline = v;
                    }
                    else if (JString.Equals(LINE_THROUGH, strValue))
                    {
                        lineThrough = v;
                    }
                    else if (JString.Equals(NONE, strValue))
                    {
                        underline = v;
                        overline = v;
                        lineThrough = v;
                    }
                }
                // Slots left null produce no entry, so a value holding only UNDERLINE sets just
                // TEXT_DECORATION_U.
                if (underline != null)
                {
                    props.Put(TEXT_DECORATION_U, underline);
                }
                if (overline != null)
                {
                    props.Put(TEXT_DECORATION_O, overline);
                }
                if (lineThrough != null)
                {
                    props.Put(TEXT_DECORATION_S, lineThrough);
                }
                return props;
            }
            if (JString.Equals(BACKGROUND, name))
            {
                Map<string, CSSValue> props = new HashMap<string, CSSValue>();
                CSSValue[] values;
                if (value is CSSValueList)
                {
                    values = ((CSSValueList)value).values;
                }
                else
                {
                    values = new CSSValue[] { value };
                }
                if (values.Length == 0)
                {
                    return props;
                }
                // There is one slot per background part, plus position and size token lists that
                // are expanded after the loop. nextLayer is set when a second image-like token
                // appears; after that, position and size tokens are no longer collected.
                CSSValue color = null;
                CSSValue image = null;
                CSSValue repeat = null;
                CSSValue attachment = null;
                CSSValue positionX = null;
                CSSValue positionY = null;
                List<CSSValue> positions = new ArrayList<CSSValue>();
                List<CSSValue> sizes = null;
                bool nextLayer = false;
                foreach (CSSValue v in values)
                {
                    string strValue = JString.ToLowerCase(v.ToString(), Locale.ROOT);
                    // A two-value list separated by '/' splits position from size: its first value
                    // is appended to positions, and its second starts the sizes list. This happens
                    // only once, and only before a second layer.
                    if (v is CSSValueList && ((CSSValueList)v).separator == '/' && ((CSSValueList)v).values.Length == 2)
                    {
                        if (!nextLayer && sizes == null)
                        {
                            positions.Add(((CSSValueList)v).values[0]);
                            sizes = new ArrayList<CSSValue>();
                            sizes.Add(((CSSValueList)v).values[1]);
                        }
                    }
                    else if (isNumber(v) || IsPositionKeyword(strValue) || sizes != null && IsMatchingKeyword(strValue))
                    {
                        // Numbers and position keywords go to positions until a slash pair has
                        // started the sizes list, and to sizes after that. Keywords accepted by
                        // IsMatchingKeyword count here only once sizes exists. In a second layer
                        // these tokens are dropped.
                        if (!nextLayer)
                        {
                            if (sizes != null)
                            {
                                sizes.Add(v);
                            }
                            else
                            {
                                positions.Add(v);
                            }
                        }
                    }
                    else
                    {
                        // A URL or gradient arriving when an image is already set marks the start
                        // of another layer. The token is still checked by the branches below.
                        if (image != null)
                        {
                            if (v is CSSURL || v is CSSFunction && JString.EndsWith(JString.ToLowerCase(((CSSFunction)v).ident, Locale.ROOT), GRADIENT))
                            {
                                nextLayer = true;
                            }
                        }
                        // NONE sets the image. If no color was seen before it, NONE also defaults
                        // the color to the TRANSPARENT name, and a color token later in the list
                        // still replaces that default.
                        if (JString.Equals(NONE, strValue))
                        {
                            image = v;
                            if (color == null)
                            {
                                color = CSSName.GetCSSName(TRANSPARENT);
                            }
                        }
                        else if (JString.Equals(REPEAT, strValue) ||
                            JString.Equals(REPEAT_X, strValue) ||
                            JString.Equals(REPEAT_Y, strValue) ||
                            JString.Equals(NO_REPEAT, strValue) ||
                            JString.Equals(ROUND, strValue))
                        {
                            repeat = v;
                        }
                        else if (JString.Equals(SCROLL, strValue) || JString.Equals(FIXED, strValue))
                        {
                            attachment = v;
                        }
                        else if (JString.Equals(TRANSPARENT, strValue))
                        {
                            color = v;
                        }
                        else if (IsColor(strValue))
                        {
                            color = v;
                        }
                        else if (v is CSSFunction && JString.EndsWith(JString.ToLowerCase(((CSSFunction)v).ident, Locale.ROOT), GRADIENT))
                        {
                            // A gradient is taken only as the first image; later gradients do not
                            // replace it.
                            if (image == null)
                            {
                                image = v;
                            }
                        }
                        else if (v is CSSRGBColor || v is CSSFunction)
                        {
                            // Any other function, or an RGB color, is read as the color. Functions
                            // whose ident ends with GRADIENT have already been claimed by the
                            // check above.
                            color = v;
                        }
                        else if (JString.Equals(NONE, strValue) || v is CSSURL)
                        {
                            // A URL replaces the current image unless that image is a function,
                            // such as an earlier gradient.
                            if (!(image is CSSFunction))
                            {
                                image = v;
                            }
                        }
                        else if (JString.Equals(INHERIT, strValue))
                        {
                            // INHERIT fills only the slots that are still empty, so parts given
                            // earlier keep their values.
                            if (image == null)
                            {
                                image = v;
                            }
                            if (color == null)
                            {
                                color = v;
                            }
                            if (repeat == null)
                            {
                                repeat = v;
                            }
                            if (attachment == null)
                            {
                                attachment = v;
                            }
                        }
                        else
                        {
                            // A number or length reaching this point ends the loop and leaves
                            // later tokens unread. Other unrecognized keywords fill positionX and
                            // then positionY, and a third one overwrites positionY.
                            if (v is CSSNumber || v is CSSLength)
                            {
                                break;
                            }
                            if (positionX != null)
                            {
                                positionY = v;
                            }
                            else
                            {
                                positionX = v;
                            }
                        }
                    }
                }
                if (!positions.IsEmpty())
                {
                    // Collected positions are re-expanded through the BACKGROUND_POSITION branch:
                    // a single token is passed alone, several are wrapped in a space-separated
                    // list. Its X and Y results override keyword positions set in the loop, and an
                    // axis missing from the result keeps the loop's value.
                    object expanded = ExpandProperty(BACKGROUND_POSITION, positions.Size() == 1 ? positions.Get(0) : new CSSValueList(' ', positions.ToArray(new CSSValue[0])));
                    if (expanded is Map<string, CSSValue> expandedPosition)
                    {
                        positionX = expandedPosition.Get(BACKGROUND_POSITION_X) != null ? expandedPosition.Get(BACKGROUND_POSITION_X) : positionX;
                        positionY = expandedPosition.Get(BACKGROUND_POSITION_Y) != null ? expandedPosition.Get(BACKGROUND_POSITION_Y) : positionY;
                    }
                }
                if (sizes != null && !sizes.IsEmpty())
                {
                    // Sizes go through the BACKGROUND_SIZE branch, and its entries are merged
                    // straight into the result.
                    object expanded = ExpandProperty(BACKGROUND_SIZE, sizes.Size() == 1 ? sizes.Get(0) : new CSSValueList(' ', sizes.ToArray(new CSSValue[0])));
                    if (expanded is Map<string, CSSValue> expandedSize)
                    {
                        props.PutAll(expandedSize);
                    }
                }
                // Parts left null are omitted. Apart from the NONE color default and the INHERIT
                // fill, no defaults are added.
                if (color != null)
                {
                    props.Put(BACKGROUND_COLOR, color);
                }
                if (image != null)
                {
                    props.Put(BACKGROUND_IMAGE, image);
                }
                if (repeat != null)
                {
                    props.Put(BACKGROUND_REPEAT, repeat);
                }
                if (attachment != null)
                {
                    props.Put(BACKGROUND_ATTACHMENT, attachment);
                }
                if (positionX != null)
                {
                    props.Put(BACKGROUND_POSITION_X, positionX);
                }
                if (positionY != null)
                {
                    props.Put(BACKGROUND_POSITION_Y, positionY);
                }
                return props;
            }
            if (JString.Equals(BACKGROUND_POSITION, name))
            {
                Map<string, CSSValue> props = new HashMap<string, CSSValue>();
                CSSValue[] values;
                if (value is CSSValueList)
                {
                    values = ((CSSValueList)value).values;
                }
                else
                {
                    values = new CSSValue[] { value };
                }
                if (values.Length == 0)
                {
                    return props;
                }
                CSSValue xvalue = null;
                CSSValue yvalue = null;
                // UsesEdgeOffsets selects the edge-offset form, in which a keyword may carry a
                // following offset. Otherwise tokens are read as plain x and y values in the loop
                // further down.
                if (UsesEdgeOffsets(values))
                {
                    CSSValue value0 = null;
                    for (int i = 0; i < values.Length; i++)
                    {
                        string strValue = JString.ToLowerCase(values[i].ToString(), Locale.ROOT);
                        // An edge keyword takes the following length or number as its offset, and
                        // the pre-increment consumes that value so the loop does not read it again
                        // as a separate token. For example, "right 10px bottom 5px" gives x =
                        // calcPw(10px) and y = calcPw(5px).
                        CSSValue size = IsEdgeKeyword(strValue) && i + 1 < values.Length && isNumber(values[i + 1]) ? values[++i] : null;
                        // A bare number offset is turned into a pixel length, so the assignments
                        // below only see lengths.
                        if (size is CSSNumber)
                        {
                            size = new CSSLength(JNumber.DoubleValue(((CSSNumber)size).GetNumber()), CSS_PX);
                        }
                        if (JString.Equals(LEFT, strValue))
                        {
                            // Left and top keep the offset as given. A keyword without an offset
                            // stores the matching CSSName keyword instead.
                            xvalue = size != null ? size : CSSName.LEFT;
                        }
                        else
                        {
                            if (JString.Equals(RIGHT, strValue))
                            {
                                // For right and bottom offsets the length is passed through
                                // calcPw(), so the offset is measured from the far edge rather
                                // than the left or top edge.
                                xvalue = size != null ? calcPw(size) : CSSName.RIGHT;
                            }
                            else
                            {
                                if (JString.Equals(TOP, strValue))
                                {
                                    yvalue = size != null ? size : CSSName.TOP;
                                }
                                else
                                {
                                    if (JString.Equals(BOTTOM, strValue))
                                    {
                                        yvalue = size != null ? calcPw(size) : CSSName.BOTTOM;
                                    }
                                    else
                                    {
                                        if (JString.Equals(CENTER, strValue))
                                        {
                                            // CENTER is kept only as a fallback for x, used when
                                            // no LEFT or RIGHT keyword set it.
                                            value0 = values[i];
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Missing axes default to CENTER for x and MIDDLE for y. For example, TOP with
                    // an offset sets y and leaves x as CENTER.
                    props.Put(BACKGROUND_POSITION_X, xvalue != null ? xvalue : value0 != null ? value0 : CSSName.CENTER);
                    props.Put(BACKGROUND_POSITION_Y, yvalue != null ? yvalue : CSSName.MIDDLE);
                    return props;
                }
                foreach (CSSValue v in values)
                {
                    string strValue = JString.ToLowerCase(v.ToString(), Locale.ROOT);
                    bool assigned = false;
                    // INHERIT stops reading, so when it comes first the result is empty.
                    if (JString.Equals(INHERIT, strValue))
                    {
                        break;
                    }
                    // A number or non-percentage length fills x first. The next numeric token
                    // fills y and ends the loop, so tokens after the second numeric value are not
                    // read. Percentages follow the same rule in the branch below.
                    if (v is CSSNumber || v is CSSLength && !JString.Equals(CSS_PERCENTAGE, ((CSSLength)v).GetUnit()))
                    {
                        assigned = true;
                        if (xvalue != null)
                        {
                            if (yvalue != null)
                            {
                                break;
                            }
                            yvalue = v;
                            break;
                        }
                        xvalue = v;
                    }
                    else
                    {
                        if (v is CSSLength && JString.Equals(CSS_PERCENTAGE, ((CSSLength)v).GetUnit()))
                        {
                            assigned = true;
                            if (xvalue != null)
                            {
                                if (yvalue != null)
                                {
                                    break;
                                }
                                yvalue = v;
                                break;
                            }
                            xvalue = v;
                        }
                        else
                        {
                            if (!assigned)
                            {
                                // TOP and BOTTOM set y and LEFT and RIGHT set x wherever they
                                // appear, so BOTTOM followed by LEFT still puts LEFT on x. Any
                                // other keyword fills x first and then y.
                                if (JString.Equals(TOP, strValue))
                                {
                                    yvalue = v;
                                }
                                else
                                {
                                    if (JString.Equals(BOTTOM, strValue))
                                    {
                                        yvalue = v;
                                    }
                                    else
                                    {
                                        if (JString.Equals(LEFT, strValue))
                                        {
                                            xvalue = v;
                                        }
                                        else
                                        {
                                            if (JString.Equals(RIGHT, strValue))
                                            {
                                                xvalue = v;
                                            }
                                            else
                                            {
                                                if (xvalue == null)
                                                {
                                                    xvalue = v;
                                                }
                                                else
                                                {
                                                    yvalue = v;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // A lone axis gets the other one defaulted: x alone adds MIDDLE for y, and y alone
                // adds CENTER for x. For 10px alone the result is x 10px and y MIDDLE; for TOP
                // alone it is x CENTER and y TOP.
                if (xvalue != null)
                {
                    props.Put(BACKGROUND_POSITION_X, xvalue);
                    if (yvalue == null)
                    {
                        props.Put(BACKGROUND_POSITION_Y, (CSSValue)CSSName.MIDDLE);
                    }
                }
                if (yvalue != null)
                {
                    props.Put(BACKGROUND_POSITION_Y, yvalue);
                    if (xvalue == null)
                    {
                        props.Put(BACKGROUND_POSITION_X, (CSSValue)CSSName.CENTER);
                    }
                }
                return props;
            }
            if (JString.Equals(BACKGROUND_SIZE, name))
            {
                Map<string, CSSValue> props = new HashMap<string, CSSValue>();
                CSSValue[] values;
                if (value is CSSValueList)
                {
                    values = ((CSSValueList)value).values;
                }
                else
                {
                    values = new CSSValue[] { value };
                }
                if (values.Length == 0)
                {
                    return props;
                }
                CSSValue width = null;
                CSSValue height = null;
                for (int i = 0; i < values.Length; i++)
                {
                    string strValue = JString.ToLowerCase(values[i].ToString(), Locale.ROOT);
                    // INHERIT stops reading, and any width or height set before it is kept.
                    if (JString.Equals(INHERIT, strValue))
                    {
                        break;
                    }
                    bool assigned = false;
                    // Numbers and lengths fill width and then height, and the second one ends the
                    // loop. For AUTO followed by 50%, AUTO at index 0 becomes the width and 50%
                    // becomes the height.
                    if (values[i] is CSSNumber || values[i] is CSSLength)
                    {
                        assigned = true;
                        if (width != null)
                        {
                            if (height != null)
                            {
                                break;
                            }
                            height = values[i];
                            break;
                        }
                        width = values[i];
                    }
                    else
                    {
                        if (!assigned)
                        {
                            // AUTO is taken only at index 0 for width or at index 1 for height; at
                            // any later index it is ignored.
                            if (JString.Equals(AUTO, strValue))
                            {
                                if (i == 0)
                                {
                                    width = values[i];
                                }
                                if (i == 1)
                                {
                                    height = values[i];
                                }
                            }
                            else
                            {
                                // COVER and CONTAIN set both axes to the keyword and stop reading.
                                if (JString.Equals(COVER, strValue))
                                {
                                    width = values[i];
                                    height = values[i];
                                    break;
                                }
                                if (JString.Equals(CONTAIN, strValue))
                                {
                                    width = values[i];
                                    height = values[i];
                                    break;
                                }
                                // Any other keyword fills width first, then height, and a later
                                // one overwrites height.
                                if (width == null)
                                {
                                    width = values[i];
                                }
                                else
                                {
                                    height = values[i];
                                }
                            }
                        }
                    }
                }
                // No default is added for a missing axis, so a width alone yields only
                // BACKGROUND_SIZE_X.
                if (width != null)
                {
                    props.Put(BACKGROUND_SIZE_X, width);
                }
                if (height != null)
                {
                    props.Put(BACKGROUND_SIZE_Y, height);
                }
                return props;
            }
            // Returned unchanged as the original CSSValue, not a map, in three cases: a name that
            // matches no branch, a corner radius given as one value, and a BORDERCOLOR value with
            // no color token.
            return value;
        }
    }
}
