/*
 * Turns the presentational attributes of one HTML tag into CSS property assignments by calling
 * cascadeEngine.ApplyHtmlAttribute, once or several times per attribute, with names and values
 * chosen by tag. ApplyHtmlAttributes walks the attribute map and routes each entry through a long
 * if/else chain. Branches that end in continue stop all further handling, while others fall
 * through to later checks, so the order of the chain decides which property names an attribute
 * reaches. Attribute text that needs CSS meaning is parsed by getValue, which uses the properties
 * map as a cache keyed by the raw text. Small static helpers at the end classify parsed values and
 * build a calc expression.
 */
namespace RallaLix.Engine.Html.Doc.Css;

using RallaLix.Java.Util;
using RallaLix.Java.Lang;
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Parser;



public sealed partial class CssRuntime : CssConstants
{
    /// <summary>
    /// Parses one attribute value into a CSS value object, reusing an earlier result for the same
    /// text. Unparseable text becomes a quoted string, a name under one of three attribute names
    /// becomes a lowercased shared name, and anything else goes through FlattenValue. Parse errors
    /// are logged only on the first, uncached parse of a given text.
    /// </summary>
    private object getValue(string name, string value, bool lineHeight)
    {
        // The cache key is the value text alone, not the attribute name. A text first parsed under
        // one name returns that same result when later requested under another name, so
        // lowercasing or flattening done for the first name carries over.
        object result = properties.Get(value);
        if (result != null)
        {
            return result;
        }

        // A null result from parserScreen means the text could not be read as any CSS value.
        CSSValue parsed = parserScreen.ParseValue(value);

        if (parsed == null)
        {
            // Wrapping the raw text as a quoted string means unparseable input still yields a
            // non-null object, so the attribute is not lost.
            result = new CSSQuotedString(value);
        }
        else if (parsed is CSSName && (baa.bgq.asD().Equals(name) || baa.bgq.asa().Equals(name) || baa.bgq.aHf().Equals(name)))
        {
            // This branch applies only to the names from asD(), asa() and aHf(). The name text is
            // lowercased with Locale.ROOT, so the result does not depend on the platform language,
            // and interned before lookup. For example, "Center" and "center" yield the same
            // CSSName instance, which keeps comparisons such as align == CSSName.CENTER in
            // ApplyHtmlAttributes working.
            result = CSSName.GetCSSName(JString.Intern(JString.ToLowerCase(parsed.ToString(), Locale.ROOT)));
        }
        else
        {
            // FlattenValue receives the attribute name as well, so the same parsed text may
            // flatten differently per name; the cache above ignores that difference.
            result = FlattenValue(name, parsed);
        }

        // Parser errors are read and logged only when debugLevel is above zero, and a null
        // iterator means there is nothing to report.
        if (debugLevel > 0)
        {
            Iterator<object> errors = Errors();
            if (errors != null)
            {
                while (errors.HasNext())
                {
                    // Each entry is cast to CSSParsingError, so Errors() must yield only that type
                    // or the cast throws.
                    CSSParsingError error = (CSSParsingError) errors.Next();
                    if (result == null)
                    {
                        // The message names the attribute. When a result exists, it also embeds
                        // the result text between two fixed fragments. Both forms go to Log2 at
                        // level 64.
                        Log2(64, error.GetMessage(baa.bgq.BUl() + name));
                    }
                    else
                    {
                        Log2(64,
                              error.GetMessage(baa.bgq.BUl()  + name +  baa.bgq.Kv() + result +   baa.bgq.Ci()));
                    }
                }
            }
        }
        // The result is stored under the interned text after parsing, including quoted-string
        // fallbacks, so later attributes with the same text skip the parser and its logging.
        properties.Put(JString.Intern(value), result);

        return result;
    }

    /// <summary>
    /// Applies every entry of htmlAttributes for the given tag, and a null map does nothing. Keys
    /// and values are cast to string, so the map must hold only strings or the cast throws.
    /// </summary>
    public void ApplyHtmlAttributes(HtmlTag tag, Map<object,object> htmlAttributes)
    {
        if (htmlAttributes == null)
        {
            return;
        }
        Iterator<Map.Entry<object,object>> entries = htmlAttributes.EntrySet().Iterator();
        while (entries.HasNext())
        {
            Map.Entry<object,object> entry = entries.Next();

            string name = (string)entry.GetKey();
            string value = (string)entry.GetValue();
            // GetCachedName maps the attribute name to a CSSName that later branches compare by
            // reference, e.g. against CSSName.BORDER or CSSName.COLOR.
            object cssName = GetCachedName(name);

            // An empty value is passed straight through under its own name, but handling continues
            // afterward, so later branches may apply the same attribute again.
            if (JString.Length(value) == 0)
            {
                cascadeEngine.ApplyHtmlAttribute(name, value);
            }

            // On IMG one parsed border value is copied to four property names, and continue skips
            // every other branch.
            if (tag == HtmlConstants.IMG && cssName == CSSName.BORDER)
            {
                object border = getValue(name, value);
                cascadeEngine.ApplyHtmlAttribute(baa.bgq.ahu(), border);
                cascadeEngine.ApplyHtmlAttribute(baa.bgq.aht(), border);
                cascadeEngine.ApplyHtmlAttribute(baa.bgq.ahV(), border);
                cascadeEngine.ApplyHtmlAttribute(baa.bgq.ahU(), border);
                continue;
            }

            // TABLE gets the same four-way border split, plus one attribute whose value is copied
            // to four other names.
            if (tag == HtmlConstants.TABLE)
            {
                if (cssName == CSSName.BORDER)
                {
                    object border = getValue(name, value);
                    cascadeEngine.ApplyHtmlAttribute(baa.bgq.ahu(), border);
                    cascadeEngine.ApplyHtmlAttribute(baa.bgq.aht(), border);
                    cascadeEngine.ApplyHtmlAttribute(baa.bgq.ahV(), border);
                    cascadeEngine.ApplyHtmlAttribute(baa.bgq.ahU(), border);
                    continue;
                }
                if (baa.bgq.asH().Equals(name))
                {
                    object padding = getValue(name, value);
                    // A length whose text lacks the baa.bgq.ev() prefix is parsed again with that
                    // prefix added in front, and the second result replaces the first. Other parse
                    // results are used as they are. Both parses go through the getValue cache
                    // under their own texts.
                    if (padding is CSSLength && !JString.StartsWith(value, baa.bgq.ev()))
                    {
                        padding = getValue(name, baa.bgq.ev() + value);
                    }
                    cascadeEngine.ApplyHtmlAttribute(baa.bgq.aJP(), padding);
                    cascadeEngine.ApplyHtmlAttribute(baa.bgq.aJM(), padding);
                    cascadeEngine.ApplyHtmlAttribute(baa.bgq.aJO(), padding);
                    cascadeEngine.ApplyHtmlAttribute(baa.bgq.aJo(), padding);
                    continue;
                }
            }

            // For INPUT, the parsed type text is compared without case against thirteen names. A
            // match is recorded as CSSName.TEXT under the same attribute name and ends handling,
            // while a type matching none of them falls through to the general branches below.
            if (tag == HtmlConstants.INPUT && name.Equals(baa.bgq.aal()))
            {
                object inputType = getValue(name, value);
                if (inputType != null)
                {
                    string typeName = inputType.ToString();
                    if (JString.EqualsIgnoreCase(baa.bgq.ahX(), typeName) || JString.EqualsIgnoreCase(baa.bgq.ahx(), typeName) ||
                            JString.EqualsIgnoreCase(baa.bgq.ahY(), typeName) || JString.EqualsIgnoreCase(baa.bgq.ahw(), typeName) ||
                            JString.EqualsIgnoreCase(baa.bgq.Bsp(), typeName) || JString.EqualsIgnoreCase(baa.bgq.qe(), typeName) ||
                            JString.EqualsIgnoreCase(baa.bgq.ahz(), typeName) || JString.EqualsIgnoreCase(baa.bgq.aIA(), typeName) ||
                            JString.EqualsIgnoreCase(baa.bgq.ahy(), typeName) || JString.EqualsIgnoreCase(baa.bgq.ahZ(), typeName) ||
                            JString.EqualsIgnoreCase(baa.bgq.hl(), typeName) || JString.EqualsIgnoreCase(baa.bgq.aKp(), typeName) ||
                            JString.EqualsIgnoreCase(baa.bgq.qf(), typeName))
                    {
                        cascadeEngine.ApplyHtmlAttribute(baa.bgq.aal(), CSSName.TEXT);
                        continue;
                    }
                }
            }

            // BOOKMARK handles only three names, two passed raw and one parsed. Because this is
            // the head of an else-if chain, every other attribute of a bookmark is dropped.
            if (tag == HtmlConstants.BOOKMARK)
            {
                if (baa.bgq.hM().Equals(name))
                {
                    cascadeEngine.ApplyHtmlAttribute(baa.bgq.hM(), value);
                }
                if (baa.bgq.BLv().Equals(name))
                {
                    cascadeEngine.ApplyHtmlAttribute(baa.bgq.BLv(), getValue(name, value));
                }
                if (baa.bgq.jr().Equals(name))
                {
                    cascadeEngine.ApplyHtmlAttribute(baa.bgq.jr(), value);
                }
            }
            else if (tag == HtmlConstants.A || tag == HtmlConstants.SPACER)
            {
                // On A and SPACER three names are copied to other property names; the checks are
                // independent ifs, not else-if.
                if (baa.bgq.jr().Equals(name))
                {
                    cascadeEngine.ApplyHtmlAttribute(baa.bgq.BOK(), value);
                }
                if (baa.bgq.hM().Equals(name))
                {
                    cascadeEngine.ApplyHtmlAttribute(baa.bgq.avd(), value);
                }
                if (baa.bgq.DA().Equals(name))
                {
                    cascadeEngine.ApplyHtmlAttribute(baa.bgq.BOk(), value);
                }
                // Afterwards a COLOR attribute is parsed and stored under the qf() name. Every
                // other attribute, including the renamed ones above unless their cached name is
                // COLOR, is also applied raw under its own name.
                if (cssName == CSSName.COLOR)
                {
                    cascadeEngine.ApplyHtmlAttribute(baa.bgq.qf(), getValue(name, value));
                }
                else
                {
                    cascadeEngine.ApplyHtmlAttribute(name, value);
                }
            }
            else if (baa.bgq.DA().Equals(name))
            {
                // For all remaining tags the DA() attribute is passed through raw with no parsing.
                cascadeEngine.ApplyHtmlAttribute(baa.bgq.DA(), value);
            }
            else if (baa.bgq.hF().Equals(name) && tag != HtmlConstants.LI || baa.bgq.akA().Equals(name) || baa.bgq.Bst().Equals(name) ||
                    baa.bgq.BLl().Equals(name) || baa.bgq.BTa().Equals(name))
            {
                // Because && binds tighter than ||, the LI exclusion applies only to the hF()
                // name; on LI that attribute skips this raw pass-through and can reach the list
                // branch further down, where it is parsed. The other four names pass raw for any
                // tag.
                cascadeEngine.ApplyHtmlAttribute(name, value);
            }
            else if (cssName != CSSName.COLOR || tag == HtmlConstants.FONT)
            {
                // Entry into this block requires the cached name not to be COLOR unless the tag is
                // FONT, so color attributes on other tags that get this far are dropped. The asD()
                // attribute matters only on TD, TH and TR and is dropped on other tags.
                if (baa.bgq.asD().Equals(name))
                {
                    if (tag == HtmlConstants.TD || tag == HtmlConstants.TH || tag == HtmlConstants.TR)
                    {
                        object align = getValue(name, value);
                        // A parsed CENTER becomes MIDDLE before being stored under ahO(); the
                        // reverse mapping is applied to the asa() attribute further down.
                        if (align == CSSName.CENTER)
                        {
                            align = CSSName.MIDDLE;
                        }
                        cascadeEngine.ApplyHtmlAttribute(baa.bgq.ahO(), align);
                    }
                }
                else if (cssName == CSSName.HEIGHT)
                {
                    // A HEIGHT attribute is parsed and stored under jx(), on any tag that reaches
                    // here.
                    cascadeEngine.ApplyHtmlAttribute(baa.bgq.jx(), getValue(name, value));
                }
                else
                {
                    // aSt() is parsed as if it were aar(), so FlattenValue and the cache see that
                    // name. On BODY and the table-family tags the result goes under aar() and ends
                    // handling; on other tags it falls through to the branches below.
                    if (baa.bgq.aSt().Equals(name))
                    {
                        if (tag == HtmlConstants.BODY || tag == HtmlConstants.TABLE || tag == HtmlConstants.TR ||
                                tag == HtmlConstants.TD || tag == HtmlConstants.TH || tag == HtmlConstants.THEAD ||
                                tag == HtmlConstants.TBODY || tag == HtmlConstants.TFOOT)
                        {
                            cascadeEngine.ApplyHtmlAttribute(baa.bgq.aar(), getValue(baa.bgq.aar(), value));
                            continue;
                        }
                    }

                    // On BODY four attributes are trimmed and parsed as integers, each going to
                    // its own property name. Text that is not an integer, e.g. "10px", throws
                    // NumberFormatException, which is swallowed, so that attribute is dropped.
                    // Either way continue prevents the general handling.
                    if (tag == HtmlConstants.BODY)
                    {
                        if (baa.bgq.aSu().Equals(name))
                        {
                            try
                            {
                                cascadeEngine.ApplyHtmlAttribute(baa.bgq.aLc(), JInteger.ValueOf(JString.Trim(value)));
                            }
                            catch (NumberFormatException)
                            {
                                // ignore it
                            }
                            continue;
                        }
                        if (baa.bgq.aSw().Equals(name))
                        {
                            try
                            {
                                cascadeEngine.ApplyHtmlAttribute(baa.bgq.aLD(), JInteger.ValueOf(JString.Trim(value)));
                            }
                            catch (NumberFormatException)
                            {
                                // ignore it
                            }
                            continue;
                        }
                        if (baa.bgq.aSV().Equals(name))
                        {
                            try
                            {
                                cascadeEngine.ApplyHtmlAttribute(baa.bgq.aLd(), JInteger.ValueOf(JString.Trim(value)));
                            }
                            catch (NumberFormatException)
                            {
                                // ignore it
                            }
                            continue;
                        }
                        if (baa.bgq.aSW().Equals(name))
                        {
                            try
                            {
                                cascadeEngine.ApplyHtmlAttribute(baa.bgq.aLE(), JInteger.ValueOf(JString.Trim(value)));
                            }
                            catch (NumberFormatException)
                            {
                                // ignore it
                            }
                            continue;
                        }
                    }

                    if (baa.bgq.asd().Equals(name))
                    {
                        // asd() is passed raw but renamed to aHa().
                        cascadeEngine.ApplyHtmlAttribute(baa.bgq.aHa(), value);
                    }
                    else if (cssName == CSSName.WIDTH)
                    {
                        // WIDTH is parsed and stored under jX().
                        cascadeEngine.ApplyHtmlAttribute(baa.bgq.jX(), getValue(name, value));
                    }
                    else if (baa.bgq.aPU().Equals(name) && tag != HtmlConstants.LI)
                    {
                        // Outside LI the value is lowercased with Locale.ROOT and parsed under the
                        // aHf() name, so mixed-case text shares one cache entry with its lowercase
                        // form, e.g. "ABC" is parsed as "abc".
                        object whiteSpace = getValue(baa.bgq.aHf(), JString.ToLowerCase(value, Locale.ROOT));
                        cascadeEngine.ApplyHtmlAttribute(baa.bgq.aHf(), whiteSpace);
                    }
                    else if (baa.bgq.aSY().Equals(name))
                    {
                        // On APPLET, IMG and SVG one parsed value fills two property names, and on
                        // other tags this attribute is dropped. The next attribute follows the
                        // same pattern with another pair.
                        if (tag == HtmlConstants.APPLET || tag == HtmlConstants.IMG || tag == HtmlConstants.SVG)
                        {
                            object space = getValue(baa.bgq.aLd(), value);
                            cascadeEngine.ApplyHtmlAttribute(baa.bgq.aLd(), space);
                            cascadeEngine.ApplyHtmlAttribute(baa.bgq.aLc(), space);
                        }
                    }
                    else if (baa.bgq.aSx().Equals(name))
                    {
                        if (tag == HtmlConstants.APPLET || tag == HtmlConstants.IMG || tag == HtmlConstants.SVG)
                        {
                            object space = getValue(baa.bgq.aLE(), value);
                            cascadeEngine.ApplyHtmlAttribute(baa.bgq.aLE(), space);
                            cascadeEngine.ApplyHtmlAttribute(baa.bgq.aLD(), space);
                        }
                    }
                    else if (baa.bgq.amC().Equals(name))
                    {
                        // On TD and TH the attribute's own value is ignored, and the fixed text
                        // from amC() is stored under aMt(). Other tags drop it.
                        if (tag == HtmlConstants.TD || tag == HtmlConstants.TH)
                        {
                            cascadeEngine.ApplyHtmlAttribute(baa.bgq.aMt(), baa.bgq.amC());
                        }
                    }
                    else
                    {
                        // On IMG and TABLE, asa() with one of two values (compared without case)
                        // is also stored under akf(). No continue follows, so the branches below
                        // then apply it a second time under its own name.
                        if (baa.bgq.asa().Equals(name))
                        {
                            if (tag == HtmlConstants.IMG || tag == HtmlConstants.TABLE)
                            {
                                if (JString.EqualsIgnoreCase(value, baa.bgq.mb()) || JString.EqualsIgnoreCase(value, baa.bgq.Lg()))
                                {
                                    cascadeEngine.ApplyHtmlAttribute(baa.bgq.akf(), getValue(name, value));
                                }
                            }
                        }

                        // CAPTION maps two value pairs to two different property names. Any other
                        // value is dropped, and the attribute never reaches the general branches.
                        if (baa.bgq.asa().Equals(name) && tag == HtmlConstants.CAPTION)
                        {
                            if (JString.EqualsIgnoreCase(value, baa.bgq.mb()) || JString.EqualsIgnoreCase(value, baa.bgq.Lg()))
                            {
                                cascadeEngine.ApplyHtmlAttribute(baa.bgq.aHA(), getValue(name, value));
                            }
                            if (JString.EqualsIgnoreCase(value, baa.bgq.Mm()) || JString.EqualsIgnoreCase(value, baa.bgq.Mn()))
                            {
                                cascadeEngine.ApplyHtmlAttribute(baa.bgq.ajU(), getValue(name, value));
                            }
                        }
                        else if (tag == HtmlConstants.HR && baa.bgq.RL().Equals(name))
                        {
                            // On HR the RL() attribute is parsed and stored under jx(), the same
                            // target used for HEIGHT above.
                            cascadeEngine.ApplyHtmlAttribute(baa.bgq.jx(), getValue(name, value));
                        }
                        else
                        {
                            // For these four tags asa() and aAZ() are settled here and end
                            // handling. Non-TABLE tags send asa() values other than the two tested
                            // under ahO(). TABLE keeps the Lf() value as fixed text. Remaining
                            // asa() values go under their own name after parsing, and aAZ() passes
                            // raw.
                            if (tag == HtmlConstants.IMG || tag == HtmlConstants.INPUT || tag == HtmlConstants.TABLE || tag == HtmlConstants.PD4ML_INCLUDE)
                            {
                                if (tag != HtmlConstants.TABLE && baa.bgq.asa().Equals(name) && !JString.EqualsIgnoreCase(baa.bgq.mb(), value) &&
                                        !JString.EqualsIgnoreCase(baa.bgq.Lg(), value))
                                {
                                    cascadeEngine.ApplyHtmlAttribute(baa.bgq.ahO(), getValue(name, value));
                                    continue;
                                }
                                else if (tag == HtmlConstants.TABLE && baa.bgq.asa().Equals(name) && JString.EqualsIgnoreCase(baa.bgq.Lf(), value))
                                {
                                    cascadeEngine.ApplyHtmlAttribute(baa.bgq.asa(), baa.bgq.Lf());
                                    continue;
                                }
                                else if (baa.bgq.asa().Equals(name))
                                {
                                    cascadeEngine.ApplyHtmlAttribute(name, getValue(name, value));
                                    continue;
                                }
                                else if (baa.bgq.aAZ().Equals(name))
                                {
                                    cascadeEngine.ApplyHtmlAttribute(name, value);
                                    continue;
                                }
                            }
                            // This TABLE attribute is parsed under the aLd() name and copied to
                            // three names. There is no continue, so it also runs through the chain
                            // below, where it normally ends up applied under its own name as well.
                            if (tag == HtmlConstants.TABLE && baa.bgq.aSZ().Equals(name))
                            {
                                object spacing = getValue(baa.bgq.aLd(), value);
                                cascadeEngine.ApplyHtmlAttribute(baa.bgq.arW(), spacing);
                                cascadeEngine.ApplyHtmlAttribute(baa.bgq.BsC(), spacing);
                                cascadeEngine.ApplyHtmlAttribute(baa.bgq.Bsb(), spacing);
                            }
                            // ATTACHMENT passes every remaining attribute raw under its own name,
                            // as do BUM() and BUm() on any tag.
                            if (tag == HtmlConstants.ATTACHMENT)
                            {
                                cascadeEngine.ApplyHtmlAttribute(name, value);
                            }
                            else if (baa.bgq.BUM().Equals(name) || baa.bgq.BUm().Equals(name))
                            {
                                cascadeEngine.ApplyHtmlAttribute(name, value);
                            }
                            else if (tag == HtmlConstants.FONT)
                            {
                                // FONT handles only family, size and color here, and its other
                                // attributes are dropped.
                                if (baa.bgq.aSX().Equals(name))
                                {
                                    // Splits the list on the baa.bgq.Cn() delimiters. The array is
                                    // sized from CountTokens before reading, and the HasMoreTokens
                                    // guard stops early if fewer tokens arrive.
                                    StringTokenizer tokenizer = new StringTokenizer(value, baa.bgq.Cn());
                                    string[] families = new string[tokenizer.CountTokens()];
                                    for (int i = 0; i < families.Length && tokenizer.HasMoreTokens(); i++)
                                    {
                                        families[i] = Dequote(tokenizer.NextToken());

                                        // Strips leading spaces after dequoting: j finds the first
                                        // non-space character. At j = 0 nothing changes; otherwise
                                        // the text from j is kept, e.g. "  Serif" gives j = 2 and
                                        // "Serif". A token of only spaces is left as is, a null
                                        // from Dequote is skipped by the loop guard, and trailing
                                        // spaces are kept.
                                        for (int j = 0; (families[i] != null) && (j < JString.Length(families[i])); j++)
                                        {
                                            if (JString.CharAt(families[i], j) != ' ')
                                            {
                                                if (j == 0)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    families[i] = JString.Substring(families[i], j);
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    // The whole string array, not a parsed CSS value, is handed to
                                    // the cascade engine.
                                    cascadeEngine.ApplyHtmlAttribute(baa.bgq.jH(), families);
                                }
                                else if (baa.bgq.RL().Equals(name))
                                {
                                    // Text starting with either of two prefixes is looked up whole
                                    // in FONT_SIZE_NAMES. The result is applied without a null
                                    // check, unlike the numeric path below.
                                    if (JString.StartsWith(value, baa.bgq.eY()) || JString.StartsWith(value, baa.bgq.bX()))
                                    {
                                        cascadeEngine.ApplyHtmlAttribute(baa.bgq.jh(), FONT_SIZE_NAMES.Get(value));
                                    }
                                    else
                                    {
                                        object parsed = getValue(name, value);
                                        object fontSize = parsed;
                                        // Only an integer result goes through FONT_SIZE_STEPS; any
                                        // other parsed value is applied as it is.
                                        if (parsed is int?)
                                        {
                                            fontSize = FONT_SIZE_STEPS.Get(parsed);

                                            // When the integer has no step entry it is clamped:
                                            // below 1 uses the entry for 1 and above 7 uses the
                                            // entry for 7, e.g. 9 uses the step for 7. A missing
                                            // key within 1 to 7 leaves null.
                                            if (fontSize == null)
                                            {
                                                int size = JNumber.IntValue(parsed);
                                                if (size < 1)
                                                {
                                                    fontSize = FONT_SIZE_STEPS.Get(JInteger.ValueOf(1));
                                                }
                                                if (size > 7)
                                                {
                                                    fontSize = FONT_SIZE_STEPS.Get(JInteger.ValueOf(7));
                                                }
                                            }
                                        }
                                        // A null size, from a missing in-range step, skips the
                                        // call so no size is set.
                                        if (fontSize != null)
                                        {
                                            cascadeEngine.ApplyHtmlAttribute(baa.bgq.jh(), fontSize);
                                        }
                                    }
                                }
                                else if (cssName == CSSName.COLOR)
                                {
                                    cascadeEngine.ApplyHtmlAttribute(baa.bgq.qf(), getValue(name, value));
                                }
                            }
                            else if (tag == HtmlConstants.BASEFONT)
                            {
                                // BASEFONT reads only RL(), which is parsed and stored under jh()
                                // without the step mapping that FONT uses.
                                if (baa.bgq.RL().Equals(name))
                                {
                                    cascadeEngine.ApplyHtmlAttribute(baa.bgq.jh(), getValue(name, value));
                                }
                            }
                            else if (tag == HtmlConstants.LI || tag == HtmlConstants.OL || tag == HtmlConstants.UL)
                            {
                                // On list tags aal() is parsed and stored under ajo(), while START
                                // and hF() keep their own names but are parsed. Other attributes
                                // of these tags are dropped.
                                if (baa.bgq.aal().Equals(name))
                                {
                                    cascadeEngine.ApplyHtmlAttribute(baa.bgq.ajo(), getValue(name, value));
                                }
                                if (cssName == CSSName.START)
                                {
                                    cascadeEngine.ApplyHtmlAttribute(name, getValue(name, value));
                                }
                                if (baa.bgq.hF().Equals(name))
                                {
                                    cascadeEngine.ApplyHtmlAttribute(name, getValue(name, value));
                                }
                            }
                            else if (baa.bgq.asa().Equals(name))
                            {
                                // For remaining tags asa() maps MIDDLE to CENTER, the opposite of
                                // the table-cell mapping above, and is stored under aHA().
                                object align = getValue(name, value);
                                if (CSSName.MIDDLE == align)
                                {
                                    align = CSSName.CENTER;
                                }
                                cascadeEngine.ApplyHtmlAttribute(baa.bgq.aHA(), align);
                            }
                            else if (baa.bgq.aIr().Equals(name))
                            {
                                cascadeEngine.ApplyHtmlAttribute(name, value);
                            }
                            else if (cssName == CSSName.LINE_HEIGHT)
                            {
                                // Only line-height passes true as the lineHeight flag to getValue.
                                cascadeEngine.ApplyHtmlAttribute(name, getValue(name, value, true));
                            }
                            else if ((tag == HtmlConstants.SVG) && (cssName == CSSName.STYLE_ATTR))
                            {
                                // On SVG the style attribute, and the BUN() attribute below, pass
                                // raw so their text is not parsed as a single CSS value.
                                cascadeEngine.ApplyHtmlAttribute(name, value);
                            }
                            else if (tag == HtmlConstants.SVG && baa.bgq.BUN().Equals(name))
                            {
                                cascadeEngine.ApplyHtmlAttribute(name, value);
                            }
                            else if (baa.bgq.ajD().Equals(name))
                            {
                                cascadeEngine.ApplyHtmlAttribute(name, value);
                            }
                            else if (baa.bgq.aHf().Equals(name))
                            {
                                cascadeEngine.ApplyHtmlAttribute(name, value);
                            }
                            else if (baa.bgq.jr().Equals(name) || baa.bgq.aAZ().Equals(name) || JString.StartsWith(value, baa.bgq.sV()) ||
                                    JString.StartsWith(value, baa.bgq.cy()) || JString.StartsWith(value, baa.bgq.bT()) ||
                                    JString.StartsWith(value, baa.bgq.bs()) || JString.StartsWith(value, baa.bgq.BUn()))
                            {
                                // These two names, and any value beginning with one of five
                                // prefixes, pass raw. The prefix tests apply to every attribute
                                // name that reaches here.
                                cascadeEngine.ApplyHtmlAttribute(name, value);
                            }
                            else if (cssName == CSSName.ID_ATTR || baa.bgq.ahg().Equals(name) || baa.bgq.DA().Equals(name))
                            {
                                // Identifiers and the two other names keep their exact text.
                                cascadeEngine.ApplyHtmlAttribute(name, value);
                            }
                            else
                            {
                                // Every other attribute is parsed by getValue and stored under its
                                // own name.
                                cascadeEngine.ApplyHtmlAttribute(name, getValue(name, value));
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true for plain numbers and lengths; other CSSValue kinds, including null, give
    /// false.
    /// </summary>
    private static bool isNumber(CSSValue value)
    {
        return value is CSSNumber || value is CSSLength;
    }

    /// <summary>
    /// Matches the five names from mb(), Lg(), Mm(), Mn() and Lf() exactly and with case.
    /// </summary>
    private static bool isMarginName(string name)
    {
        return baa.bgq.mb().Equals(name) || baa.bgq.Lg().Equals(name) || baa.bgq.Mm().Equals(name) ||
                baa.bgq.Mn().Equals(name) || baa.bgq.Lf().Equals(name);
    }

    /// <summary>
    /// Same as isMarginName without the Lf() name.
    /// </summary>
    private static bool isMarginNameWOBorder(string name)
    {
        return baa.bgq.mb().Equals(name) || baa.bgq.Lg().Equals(name) || baa.bgq.Mm().Equals(name) ||
                baa.bgq.Mn().Equals(name);
    }

    /// <summary>
    /// Scans adjacent pairs and returns true at the first value whose lowercased text is one of the
    /// four isMarginNameWOBorder names and is followed directly by a number or length. Arrays
    /// shorter than two give false because the loop needs i + 1 &lt; Length. css and every element
    /// except the last must be non-null.
    /// </summary>
    private static bool checkValues(CSSValue[] css)
    {
        for (int i = 0; i + 1 < css.Length; i++)
        {
            if (isMarginNameWOBorder(JString.ToLowerCase(css[i].ToString(),Locale.ROOT)) && isNumber(css[i + 1]))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Builds a calc function from three parts in order: a length of 100 in the unit from Bp(), the
    /// name from bX(), and d. The bX() text is also one of the two font-size prefixes tested in
    /// ApplyHtmlAttributes.
    /// </summary>
    private static CSSValue calcPw(CSSValue d)
    {
        return CSSFunction.Calc(new CSSValue[] {
			new CSSLength(100.0d, baa.bgq.Bp()), CSSName.GetCSSName(baa.bgq.bX()), d});
	}
}
