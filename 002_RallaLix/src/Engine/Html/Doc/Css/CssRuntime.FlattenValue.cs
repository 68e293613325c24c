/*
 * Turns one parsed CSS value into the object form the runtime keeps for a property, and also
 * strips quotes from a parameter and caches CSSName instances. FlattenValue picks a branch by the
 * runtime type of the value, then by the property key or function ident. Lengths are built by
 * fontCache's length factory and use this.scale and keepPhysicalUnits. Names and strings can
 * become Color objects through COLOR_MAP, and URLs are resolved against baseURL. GetCachedName
 * reads and writes the shared properties map.
 */
using System;
using System.Globalization;
using RallaLix.Awt;
using RallaLix.Engine.Css;
using RallaLix.Engine.Html.Doc.Util;
using RallaLix.Engine.Util;
using RallaLix.Java.Lang;
using RallaLix.Java.Net;

namespace RallaLix.Engine.Html.Doc.Css
{
    public sealed partial class CssRuntime : CssConstants
    {
        /// <summary>
        /// The result is a Length, LengthCalc, Color, string, boxed number or CSSName when a rule
        /// matches. Otherwise the value is returned unchanged at the end, so callers must accept
        /// the raw CSSValue as well.
        /// </summary>
        public object FlattenValue(string key, CSSValue lvalue)
        {
            // A null value returns null before the key is used at all.
            if (lvalue == null)
            {
                return null;
            }

            // Factor from points to output units when a physical unit is turned into a fixed
            // length. It is 1.35 unless this.scale is positive, in which case it is 1/this.scale. For example,
            // this.scale = 2 gives 0.5, so 10pt becomes 5.
            double scale = 1.35;
            if (this.scale > 0)
            {
                scale = 1.0d / this.scale;
            }

            // Any key with the "border-" prefix has its value passed through TranslateBorderWidth
            // first, and the type checks below then look at the returned value rather than the
            // original.
            if (key.StartsWith("border-", StringComparison.Ordinal))
            {
                lvalue = TranslateBorderWidth(lvalue);
            }

            // Only the two keys named by baa.bgq.jH() and baa.bgq.aqD() turn a list into font
            // families; any other list is returned unchanged.
            if (lvalue is CSSValueList)
            {
                if (baa.bgq.jH().Equals(key) || baa.bgq.aqD().Equals(key))
                {
                    return ParseFontFamilies(lvalue);
                }
            }
            else if (lvalue is CSSFunction)
            {
                CSSFunction function = (CSSFunction)lvalue;
                // A function whose ident equals baa.bgq.ars() always returns a LengthCalc with one
                // slot per parameter, kept in parameter order, whatever the parameters are.
                if (baa.bgq.ars().Equals(function.ident))
                {
                    Length[] lengths = new Length[function.params_.Length];

                    for (int i = 0; i < function.params_.Length; ++i)
                    {
                        CSSValue param = function.params_[i];
                        if (param is CSSName)
                        {
                            // A name parameter becomes an operator entry built from its text.
                            lengths[i] = new LengthCalc.LengthCalcOp(param.ToString());
                        }
                        else if (param is CSSNumber)
                        {
                            // A bare number becomes a Fixed length with no unit conversion or
                            // scaling.
                            lengths[i] = fontCache.GetLengthFactory().Instance(Length.Type.Fixed, JNumber.FloatValue(((CSSNumber)param).GetNumber()));
                        }
                        else if (param is CSSLength)
                        {
                            CSSLength length = (CSSLength)param;
                            string unit = length.GetUnit();
                            // The unit matched by baa.bgq.BF() is kept as a Fixed value with no
                            // scale factor, unlike pt, which is multiplied by scale.
                            if (baa.bgq.BF().Equals(unit))
                            {
                                lengths[i] = fontCache.GetLengthFactory().Instance(Length.Type.Fixed, length.GetValue());
                            }
                            else if ("em".Equals(unit))
                            {
                                lengths[i] = fontCache.GetLengthFactory().Instance(Length.Type.Relative, length.GetValue());
                            }
                            else if ("rem".Equals(unit))
                            {
                                lengths[i] = fontCache.GetLengthFactory().Instance(Length.Type.RootRelative, length.GetValue());
                            }
                            else if ("ex".Equals(unit))
                            {
                                // An ex value is half an em: 2ex becomes Relative 1.0, the same
                                // type that em uses.
                                lengths[i] = fontCache.GetLengthFactory().Instance(Length.Type.Relative, length.GetValue() / 2.0D);
                            }
                            else if ("%".Equals(unit))
                            {
                                // A percentage is stored as a fraction, so 50% becomes Percent
                                // 0.5.
                                lengths[i] = fontCache.GetLengthFactory().Instance(Length.Type.Percent, length.GetValue() / 100.0D);
                            }
                            else if ("cm".Equals(unit))
                            {
                                // When keepPhysicalUnits is set, the physical unit is kept and conversion is
                                // left to the Length. Otherwise the value is converted to points
                                // and scaled here.
                                if (keepPhysicalUnits)
                                {
                                    lengths[i] = fontCache.GetLengthFactory().Instance(Length.Type.Fixed, length.GetValue(), Length.PhysicalUnit.CM);
                                }
                                else
                                {
                                    // A cm value is converted to mm and then to points at 2.835
                                    // per mm, then scaled. With the default factor, 2cm gives 2 ×
                                    // 10 × 2.835 × 1.35 = 76.545.
                                    lengths[i] = fontCache.GetLengthFactory().Instance(Length.Type.Fixed, length.GetValue() * 10.0D * 2.835D * scale);
                                }
                            }
                            else if ("mm".Equals(unit))
                            {
                                if (keepPhysicalUnits)
                                {
                                    lengths[i] = fontCache.GetLengthFactory().Instance(Length.Type.Fixed, length.GetValue(), Length.PhysicalUnit.MM);
                                }
                                else
                                {
                                    // An mm value uses 2.835 points per mm, so 10mm with the
                                    // default factor gives 28.35 × 1.35 = 38.2725.
                                    lengths[i] = fontCache.GetLengthFactory().Instance(Length.Type.Fixed, length.GetValue() * 2.835D * scale);
                                }
                            }
                            else if ("in".Equals(unit))
                            {
                                if (keepPhysicalUnits)
                                {
                                    lengths[i] = fontCache.GetLengthFactory().Instance(Length.Type.Fixed, length.GetValue(), Length.PhysicalUnit.IN);
                                }
                                else
                                {
                                    // An inch is 72 points, so 1in gives 72 × 1.35 = 97.2 by
                                    // default, or 36 when this.scale is 2.
                                    lengths[i] = fontCache.GetLengthFactory().Instance(Length.Type.Fixed, length.GetValue() * 72.0D * scale);
                                }
                            }
                            else if ("pt".Equals(unit))
                            {
                                if (keepPhysicalUnits)
                                {
                                    lengths[i] = fontCache.GetLengthFactory().Instance(Length.Type.Fixed, length.GetValue(), Length.PhysicalUnit.PT);
                                }
                                else
                                {
                                    // A point value only needs the scale factor: 10pt gives 13.5
                                    // by default.
                                    lengths[i] = fontCache.GetLengthFactory().Instance(Length.Type.Fixed, length.GetValue() * scale);
                                }
                            }
                            else if ("pc".Equals(unit) || "pica".Equals(unit))
                            {
                                if (keepPhysicalUnits)
                                {
                                    lengths[i] = fontCache.GetLengthFactory().Instance(Length.Type.Fixed, length.GetValue(), Length.PhysicalUnit.PA);
                                }
                                else
                                {
                                    // pc and pica both count as 12 points, so 1pc gives 12 × 1.35
                                    // = 16.2 by default.
                                    lengths[i] = fontCache.GetLengthFactory().Instance(Length.Type.Fixed, length.GetValue() * 12.0D * scale);
                                }
                            }
                            else if ("fr".Equals(unit))
                            {
                                // An fr value keeps its number unchanged as a Fraction length.
                                lengths[i] = fontCache.GetLengthFactory().Instance(Length.Type.Fraction, length.GetValue());
                            }
                        }
                    }

                    return new LengthCalc(lengths);
                }

                // The two idents baa.bgq.arT() and baa.bgq.art() share this HSL path. It runs only
                // with 3 or 4 parameters; any other count falls through to the final return of the
                // unchanged function value.
                if (baa.bgq.arT().Equals(function.ident) || baa.bgq.art().Equals(function.ident))
                {
                    if (function.params_.Length == 3 || function.params_.Length == 4)
                    {
                        double[] hsl = new double[3];

                        CSSValue value = function.params_[0];
                        if (value is CSSNumber)
                        {
                            double hue = JNumber.DoubleValue(((CSSNumber)value).GetNumber());
                            // A plain number is read as degrees and wrapped into one turn, then
                            // made a fraction: 450 gives 90, then 0.25.
                            hsl[0] = hue % 360.0 / 360.0;
                        }
                        else if (value is CSSLength)
                        {
                            CSSLength angle = (CSSLength)value;
                            string angleUnit = angle.GetUnit();
                            if ("deg".Equals(angleUnit))
                            {
                                hsl[0] = angle.GetValue() % 360.0 / 360.0;
                            }
                            else if ("rad".Equals(angleUnit))
                            {
                                // Radians wrap at 2π, so π rad gives 0.5.
                                hsl[0] = angle.GetValue() % (Math.PI * 2) / (Math.PI * 2);
                            }
                            else if ("grad".Equals(angleUnit))
                            {
                                // Gradians wrap at 400, so 100grad gives 0.25.
                                hsl[0] = angle.GetValue() % 400.0 / 400.0;
                            }
                            else if ("turn".Equals(angleUnit))
                            {
                                // A turn value is used as it is, with no wrapping; the clamp
                                // further down limits it, so 1.5turn ends as 1.0.
                                hsl[0] = angle.GetValue();
                            }
                        }
                        else
                        {
                            // A hue that is neither a number nor a length counts as 0.
                            hsl[0] = 0.0D;
                        }

                        // Indices 1 and 2 hold saturation and lightness.
                        for (int i = 1; i < 3; ++i)
                        {
                            value = function.params_[i];
                            if (value is CSSNumber)
                            {
                                // A plain number is made an int and clamped to 0..100 before
                                // division, so 120 gives 1.0.
                                int percent = JNumber.IntValue(((CSSNumber)value).GetNumber());
                                percent = JMath.Min(JMath.Max(0, percent), 100);
                                hsl[i] = percent / 100.0D;
                            }
                            else if (value is CSSLength)
                            {
                                CSSLength percentLength = (CSSLength)value;
                                // A length, typically a percentage, is divided without clamping
                                // here: 150% gives 1.5, which the clamp below brings back to 1.0.
                                hsl[i] = percentLength.GetValue() / 100.0D;
                            }
                            else
                            {
                                hsl[i] = 0.0D;
                            }
                        }

                        // All three components are forced into 0..1 before HslToRgb gets them as
                        // floats.
                        hsl[0] = JMath.Max(JMath.Min(hsl[0], 1.0D), 0.0D);
                        hsl[1] = JMath.Max(JMath.Min(hsl[1], 1.0D), 0.0D);
                        hsl[2] = JMath.Max(JMath.Min(hsl[2], 1.0D), 0.0D);
                        // Indices 0, 1 and 2 of the returned array are used as the red, green and
                        // blue channels.
                        int[] rgb = RallaLix.Engine.Util.Commons.HslToRgb((float)hsl[0], (float)hsl[1], (float)hsl[2]);
                        if (function.params_.Length == 4)
                        {
                            // The fourth parameter is alpha on a 0..255 scale.
                            value = function.params_[3];
                            int alpha;
                            if (value is CSSNumber)
                            {
                                int alphaValue = JNumber.IntValue(((CSSNumber)value).GetNumber());
                                // A plain number is taken as a 0..255 alpha and clamped, so 300
                                // gives 255.
                                alpha = JMath.Min(JMath.Max(0, alphaValue), 255);
                            }
                            else if (value is CSSLength)
                            {
                                // A length is read as a percentage of 255 and truncated, so 50%
                                // gives 127.
                                alpha = JMath.Min(JMath.Max(0, (int)(((CSSLength)value).GetValue() * 255.0D / 100.0D)), 255);
                            }
                            else
                            {
                                // An alpha of any other type gives the full value 255.
                                alpha = 255;
                            }

                            return new Color(rgb[0], rgb[1], rgb[2], alpha);
                        }

                        return new Color(rgb[0], rgb[1], rgb[2]);
                    }
                }
                else if (baa.bgq.ja().Equals(function.ident))
                {
                    // The ident baa.bgq.ja() needs exactly three parameters; other counts fall
                    // through and return the function unchanged.
                    if (function.params_.Length == 3)
                    {
                        int[] components = new int[3];

                        for (int i = 0; i < 3; ++i)
                        {
                            CSSValue component = function.params_[i];
                            if (component is CSSNumber)
                            {
                                int channel = JNumber.IntValue(((CSSNumber)component).GetNumber());
                                // Each channel is made an int and clamped: 300 gives 255 and -5
                                // gives 0. Non-number channels become 0.
                                channel = JMath.Min(JMath.Max(0, channel), 255);
                                components[i] = channel;
                            }
                            else
                            {
                                components[i] = 0;
                            }
                        }

                        return new Color(components[0], components[1], components[2]);
                    }
                }
                else if (baa.bgq.Jz().Equals(function.ident) && function.params_.Length == 4)
                {
                    int[] components = new int[4];

                    for (int i = 0; i < 4; ++i)
                    {
                        CSSValue component = function.params_[i];
                        if (component is CSSNumber)
                        {
                            float fraction = JNumber.FloatValue(((CSSNumber)component).GetNumber());
                            int channel = JNumber.IntValue(((CSSNumber)component).GetNumber());
                            // A number in (0, 1] is scaled to 0..255 when it is the alpha, or when
                            // it has a fractional part. Alpha 0.5 gives 127, alpha 1 gives 255,
                            // red 0.5 gives 127, but red 1 stays 1 because it is whole. Alpha 0
                            // stays 0.
                            if ((i == 3 || fraction != channel) && fraction > 0.0F && fraction <= 1.0F)
                            {
                                channel = (int)(fraction * 255.0F);
                            }

                            // Whole numbers outside 0..255 are clamped here, so 400 gives 255.
                            channel = JMath.Min(JMath.Max(0, channel), 255);
                            components[i] = channel;
                        }
                        else
                        {
                            components[i] = 0;
                        }
                    }

                    return new Color(components[0], components[1], components[2], components[3]);
                }
            }
            else if (!(lvalue is CSSImpliedValue))
            {
                // A lone length uses the same unit mapping as the calc parameters above but is
                // returned directly. An unknown unit falls through and returns the CSSLength
                // unchanged.
                if (lvalue is CSSLength)
                {
                    CSSLength lengthVal = (CSSLength)lvalue;
                    string lengthUnit = lengthVal.GetUnit();
                    if (baa.bgq.BF().Equals(lengthUnit))
                    {
                        return fontCache.GetLengthFactory().Instance(Length.Type.Fixed, lengthVal.GetValue());
                    }
                    else if ("em".Equals(lengthUnit))
                    {
                        return fontCache.GetLengthFactory().Instance(Length.Type.Relative, lengthVal.GetValue());
                    }
                    else if ("rem".Equals(lengthUnit))
                    {
                        return fontCache.GetLengthFactory().Instance(Length.Type.RootRelative, lengthVal.GetValue());
                    }
                    else if ("ex".Equals(lengthUnit))
                    {
                        return fontCache.GetLengthFactory().Instance(Length.Type.Relative, lengthVal.GetValue() / 2.0D);
                    }
                    else if ("%".Equals(lengthUnit))
                    {
                        return fontCache.GetLengthFactory().Instance(Length.Type.Percent, lengthVal.GetValue() / 100.0D);
                    }
                    else if ("cm".Equals(lengthUnit))
                    {
                        if (keepPhysicalUnits)
                        {
                            return fontCache.GetLengthFactory().Instance(Length.Type.Fixed, lengthVal.GetValue(), Length.PhysicalUnit.CM);
                        }
                        else
                        {
                            // When this.scale is 2 the factor is 0.5, so 1cm gives 10 × 2.835 ×
                            // 0.5 = 14.175.
                            return fontCache.GetLengthFactory().Instance(Length.Type.Fixed, lengthVal.GetValue() * 10.0D * 2.835D * scale);
                        }
                    }
                    else if ("mm".Equals(lengthUnit))
                    {
                        if (keepPhysicalUnits)
                        {
                            return fontCache.GetLengthFactory().Instance(Length.Type.Fixed, lengthVal.GetValue(), Length.PhysicalUnit.MM);
                        }
                        else
                        {
                            return fontCache.GetLengthFactory().Instance(Length.Type.Fixed, lengthVal.GetValue() * 2.835D * scale);
                        }
                    }
                    else if ("in".Equals(lengthUnit))
                    {
                        if (keepPhysicalUnits)
                        {
                            return fontCache.GetLengthFactory().Instance(Length.Type.Fixed, lengthVal.GetValue(), Length.PhysicalUnit.IN);
                        }
                        else
                        {
                            return fontCache.GetLengthFactory().Instance(Length.Type.Fixed, lengthVal.GetValue() * 72.0D * scale);
                        }
                    }
                    else if ("pt".Equals(lengthUnit))
                    {
                        if (keepPhysicalUnits)
                        {
                            return fontCache.GetLengthFactory().Instance(Length.Type.Fixed, lengthVal.GetValue(), Length.PhysicalUnit.PT);
                        }
                        else
                        {
                            return fontCache.GetLengthFactory().Instance(Length.Type.Fixed, lengthVal.GetValue() * scale);
                        }
                    }
                    else if ("pc".Equals(lengthUnit) || "pica".Equals(lengthUnit))
                    {
                        if (keepPhysicalUnits)
                        {
                            return fontCache.GetLengthFactory().Instance(Length.Type.Fixed, lengthVal.GetValue(), Length.PhysicalUnit.PA);
                        }
                        else
                        {
                            return fontCache.GetLengthFactory().Instance(Length.Type.Fixed, lengthVal.GetValue() * 12.0D * scale);
                        }
                    }
                    else if ("fr".Equals(lengthUnit))
                    {
                        return fontCache.GetLengthFactory().Instance(Length.Type.Fraction, lengthVal.GetValue());
                    }
                }
                else if (lvalue is CSSName)
                {
                    CSSName cssName = (CSSName)lvalue;
                    // The colour lookup runs before any key check, so a name found in COLOR_MAP
                    // becomes a Color for every property. The name is lowercased, so matching
                    // ignores case.
                    int? namedColor = COLOR_MAP.Get(string.Intern(cssName.ToString().ToLowerInvariant()));
                    if (namedColor.HasValue)
                    {
                        // Only the low 24 bits of the map value reach the Color constructor.
                        return new Color(namedColor.Value & 16777215);
                    }

                    // For the key baa.bgq.jh(), only the nine listed size names go to
                    // FONT_SIZE_NAMES; any other name goes on to the checks below.
                    if (baa.bgq.jh().Equals(key))
                    {
                        string sizeName = cssName.ToString().ToLowerInvariant();
                        if (baa.bgq.aUd().Equals(sizeName) || baa.bgq.aUE().Equals(sizeName) ||
                                baa.bgq.aqE().Equals(sizeName) ||
                                baa.bgq.amF().Equals(sizeName) || baa.bgq.aUe().Equals(sizeName) ||
                                baa.bgq.aUF().Equals(sizeName) ||
                                baa.bgq.aUf().Equals(sizeName) || baa.bgq.aUH().Equals(sizeName) ||
                                baa.bgq.aUg().Equals(sizeName))
                        {
                            return FONT_SIZE_NAMES.Get(sizeName);
                        }
                    }

                    // The key baa.bgq.jI() always returns here. The name matched by baa.bgq.arD()
                    // (ignoring case) maps to baa.bgq.Kx(), the same token that numeric weight 700
                    // gives below, and any other name is returned lowercased.
                    if (baa.bgq.jI().Equals(key))
                    {
                        string weight = string.Intern(cssName.ToString().ToLowerInvariant());
                        if (string.Equals(baa.bgq.arD(), weight, StringComparison.OrdinalIgnoreCase))
                        {
                            return baa.bgq.Kx();
                        }
                        else
                        {
                            return weight;
                        }
                    }

                    // These four keys store the name as a lowercased interned string instead of a
                    // CSSName.
                    if (baa.bgq.ji().Equals(key) || baa.bgq.asa().Equals(key) || baa.bgq.asD().Equals(key) || baa.bgq.aHf().Equals(key))
                    {
                        return string.Intern(cssName.ToString().ToLowerInvariant());
                    }

                    if (baa.bgq.akA().Equals(key))
                    {
                        // This key keeps the name's original case but still interns it.
                        return string.Intern(cssName.ToString());
                    }

                    // For keys in URL_FUNCTIONS, a mixed-case name is replaced by a lowercased
                    // CSSName. A name that is already lowercase keeps its original instance.
                    if (URL_FUNCTIONS.Contains(key))
                    {
                        string name = cssName.ToString();
                        string lowerName = name.ToLowerInvariant();
                        if (!lowerName.Equals(name))
                        {
                            return CSSName.GetCSSName(lowerName);
                        }
                    }

                    // Any other name is returned as the same CSSName object.
                    return cssName;
                }
                else if (lvalue is CSSNumber)
                {
                    object number = ((CSSNumber)lvalue).GetNumber();
                    if (baa.bgq.aMG().Equals(key))
                    {
                        // For the key baa.bgq.aMG(), a bare number becomes a Relative length, so
                        // 1.5 gives Relative 1.5.
                        return fontCache.GetLengthFactory().Instance(Length.Type.Relative, JNumber.FloatValue(number));
                    }
                    else if (baa.bgq.Jy().Equals(key))
                    {
                        // The key baa.bgq.Jy() always gets a double, even for whole numbers.
                        return JDouble.ValueOf(JNumber.DoubleValue(number));
                    }
                    else if (baa.bgq.jI().Equals(key))
                    {
                        // Weights 400 and 700 map to the two baa.bgq tokens. Any other weight is
                        // clamped to 1..1000 and returned as an interned invariant-culture string:
                        // 1200 gives "1000" and 0 gives "1".
                        int weight = JNumber.IntValue(number);
                        if (weight == 400)
                        {
                            return baa.bgq.akc();
                        }
                        else
                        {
                            return weight == 700 ? baa.bgq.Kx() :
                                    string.Intern(JMath.Max(1, JMath.Min(1000, weight)).ToString(CultureInfo.InvariantCulture));
                        }
                    }
                    else
                    {
                        // A whole number is returned as an integer and anything else as a double,
                        // so 3.0 gives 3 and 2.5 gives 2.5.
                        if (JNumber.IntValue(number) == JNumber.DoubleValue(number))
                        {
                            return JInteger.ValueOf(JNumber.IntValue(number));
                        }

                        return JDouble.ValueOf(JNumber.DoubleValue(number));
                    }
                }
                else if (lvalue is CSSQuotedString)
                {
                    CSSQuotedString quoted = (CSSQuotedString)lvalue;
                    // A quoted string is also checked against COLOR_MAP, lowercased. Text that is
                    // null is looked up by baa.bgq.M() instead.
                    int? colorValue = COLOR_MAP.Get(quoted.GetText() == null ? baa.bgq.M() :
                            string.Intern(quoted.GetText().ToLowerInvariant()));
                    if (colorValue.HasValue)
                    {
                        return new Color(colorValue.Value & 16777215);
                    }
                    else
                    {
                        // Text that is not a colour name is returned with its original case.
                        return quoted.GetText();
                    }
                }
                else if (lvalue is CSSRGBColor)
                {
                    // An RGB colour value is wrapped from its packed rgb field with no masking.
                    return new Color(((CSSRGBColor)lvalue).rgb);
                }
                else if (lvalue is CSSURL)
                {
                    CSSURL url = (CSSURL)lvalue;

                    try
                    {
                        // The link is resolved against its own base when it has one, and otherwise
                        // against baseURL. If the result is malformed, the raw URI text is returned
                        // instead of failing.
                        return new URL(url.GetBase() != null ? url.GetBase() : baseURL,
                                url.GetURI()).ToExternalForm();
                    }
                    catch (MalformedURLException)
                    {
                        return url.GetURI();
                    }
                }
                else
                {
                    // A CSSValue of any other class is logged under the cache's error policy, and
                    // then falls through to be returned unchanged.
                    Log(64, fontCache.fileCache.errorPolicy, Constants.ErrorPolicy.STRICT,
                            "invalid class for CSS value -> " + JClass.GetName(JObject.GetType(lvalue)));
                }
            }

            // This return is reached for implied values, unmatched lists, functions with an
            // unhandled ident or parameter count, and lengths with unknown units.
            return lvalue;
        }

        /// <summary>
        /// Strips one pair of double quotes, but only when nothing except whitespace comes before
        /// the first quote. Text after the closing quote is dropped, so `  "Arial" bold` gives
        /// Arial. Single quotes are not handled.
        /// </summary>
        public static string Dequote(string cssParam)
        {
            string result = cssParam;
            int start = result.IndexOf('"');
            if (start >= 0)
            {
                // Any non-whitespace before the quote, as in a"b", returns the input untouched.
                for (int i = 0; i < start; ++i)
                {
                    if (!JCharacter.IsWhitespace(result[i]))
                    {
                        return result;
                    }
                }

                // The search starts after the opening quote. With no closing quote, as in "abc,
                // the input is returned unchanged.
                int end = result.IndexOf('"', start + 1);
                if (end > 0)
                {
                    result = result.Substring(start + 1, end - start - 1);
                }
            }

            return result;
        }

        /// <summary>
        /// Passes false as the third argument of getValue.
        /// </summary>
        private object getValue(string cssName, string cssParam)
        {
            // The result of the three-argument overload is returned as is.
            return getValue(cssName, cssParam, false);
        }

        /// <summary>
        /// Looks up a name in properties. A cache entry that is not a CSSName is replaced by a new CSSName
        /// stored under the interned key, so later calls return the same instance.
        /// </summary>
        private CSSName GetCachedName(string name)
        {
            // A key that maps to a value of another type is overwritten by the new CSSName.
            object cached = properties.Get(name);
            if (cached is CSSName)
            {
                return (CSSName)cached;
            }
            else
            {
                CSSName cssName = CSSName.GetCSSName(name);
                properties.Put(string.Intern(name), cssName);
                return cssName;
            }
        }
    }
}
